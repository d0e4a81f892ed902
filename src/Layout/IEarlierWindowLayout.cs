namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>The window arrangements an earlier version of the app kept, asked once when no file holds them; the app hands it in.</summary>
public interface IEarlierWindowLayout
{
    /// <summary>The arrangements kept earlier, over the <paramref name="declared"/> one; null when there are none.</summary>
    ValueTask<WindowArrangements?> ReadAsync(WindowArrangement declared, CancellationToken cancellationToken);
}
