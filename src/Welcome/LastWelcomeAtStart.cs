namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// The sdk's <see cref="ILastWelcomeAtStart"/>: read at start up, then handed out once.
/// </summary>
internal sealed class LastWelcomeAtStart : ILastWelcomeAtStart
{
    private LastWelcome? _read;
    private int _asked;

    /// <inheritdoc/>
    public void Read(LastWelcome welcome)
    {
        ArgumentNullException.ThrowIfNull(welcome);
        // The welcome is stored before `_asked` is checked. If `Take` already ran, whichever of
        // the two runs last sees the other's write, so the welcome never lingers after the one
        // hand-out.
        // The exchange is a full fence, so the read of `_asked` below is not moved before it.
        Interlocked.Exchange(ref _read, welcome);
        if (Volatile.Read(in _asked) == 1)
        {
            Volatile.Write(ref _read, null);
        }
    }

    /// <inheritdoc/>
    public LastWelcome? Take() =>
        Interlocked.Exchange(ref _asked, 1) == 1 ? null : Interlocked.Exchange(ref _read, null);
}
