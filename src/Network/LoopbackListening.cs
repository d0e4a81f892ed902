using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Network;

/// <summary>
/// The reply to a listen of a port of the machine: the listener when one was established; the refusal, with why; and the outcome either way, carrying the error of a refusal.
/// </summary>
/// <remarks>Exactly one of the listener and the refusal is set.</remarks>
public sealed class LoopbackListening
{
    /// <summary>Initializes a new instance of the <see cref="LoopbackListening"/> class; private, so that a listener never comes with a refusal nor the other way round.</summary>
    /// <param name="listener">The listener, or null when the listening was refused.</param>
    /// <param name="refusal">Why it was refused, or null when one was established.</param>
    /// <param name="outcome">The outcome.</param>
    private LoopbackListening(ILoopbackListener? listener, LoopbackRefusal? refusal, Result outcome)
    {
        // Only the two factories below call this, and they set exactly one of Listener and
        // Refusal.
        Listener = listener;
        Refusal = refusal;
        Outcome = outcome;
    }

    /// <summary>The listener; none when the listening was refused.</summary>
    public ILoopbackListener? Listener { get; }

    /// <summary>Why it was refused; none when one was established.</summary>
    public LoopbackRefusal? Refusal { get; }

    /// <summary>The outcome; the failed one of <see cref="LoopbackErrors.Of"/> when it was refused.</summary>
    public Result Outcome { get; }

    /// <summary>The reply of a listening established.</summary>
    /// <param name="listener">The listener established.</param>
    public static LoopbackListening Listening(ILoopbackListener listener)
    {
        ArgumentNullException.ThrowIfNull(listener);
        // An established listening always pairs with a successful outcome and no refusal.
        return new LoopbackListening(listener, null, Result.Success());
    }

    /// <summary>The reply of a listening refused.</summary>
    /// <param name="refusal">Why it was refused.</param>
    public static LoopbackListening Refused(LoopbackRefusal refusal) => new(null, refusal, Result.Failure(LoopbackErrors.Of(refusal)));
}
