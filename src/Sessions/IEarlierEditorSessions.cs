namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>The editor sessions an earlier version of the app kept, asked once when no file holds them; the app hands it in.</summary>
/// <typeparam name="TSession">The session of one scope.</typeparam>
public interface IEarlierEditorSessions<TSession>
    where TSession : class
{
    /// <summary>The sessions kept earlier, by scope; null when there are none.</summary>
    ValueTask<IReadOnlyDictionary<string, TSession>?> ReadAsync(CancellationToken cancellationToken);
}
