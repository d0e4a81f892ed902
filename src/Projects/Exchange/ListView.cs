using System.Collections.ObjectModel;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>A read-only list over the given items.</summary>
/// <typeparam name="T">The items.</typeparam>
internal sealed class ListView<T>(IList<T> items) : ReadOnlyCollection<T>(items);
