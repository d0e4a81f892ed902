namespace Jalronor.Sdk.Desktop.History;

/// <summary>A history composed under a name, keeping the name distinguishable while the history type is shared</summary>
/// <param name="Name">The name the history was composed as</param>
/// <param name="Item">The type of the composed history</param>
internal sealed record HistoryComposed(string Name, Type Item);
