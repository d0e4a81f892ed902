/*
 * Holds remembered dialog sizes by ordinal key as an immutable record whose With and Without
 * return copies and leave the original unchanged. Accepts rejects a record with null sizes, a
 * blank key, or a null, zero or negative dimension. An empty dictionary passes.
 */
using System.Linq;
using System.Collections.Generic;

namespace Jalronor.Sdk.Desktop.Dialogs;

internal sealed record DialogSizesRecord
{
	public static readonly DialogSizesRecord Empty = new()
	{
		Sizes = new Dictionary<string, DesktopDialogSize>(System.StringComparer.Ordinal)
	};

	public static bool Accepts(DialogSizesRecord record) => record.Sizes != null && record.Sizes.All(entry =>
	{
		if (!string.IsNullOrWhiteSpace(entry.Key))
		{
			var size = entry.Value;

			return size != null && size.Width > 0 && size.Height > 0;
		}

		return false;
	});

	public required IReadOnlyDictionary<string, DesktopDialogSize> Sizes
	{
		get;
		init;
	}

	public DialogSizesRecord With(string key, DesktopDialogSize size) => new()
	{
		Sizes = new Dictionary<string, DesktopDialogSize>(Sizes, System.StringComparer.Ordinal) { [key] = size }
	};

	public DialogSizesRecord Without(string key)
	{
		if (!Sizes.ContainsKey(key))
		{
			// Returning the same instance for an absent key avoids a needless copy.
			return this;
		}

		var sizes = new Dictionary<string, DesktopDialogSize>(Sizes, System.StringComparer.Ordinal);

		sizes.Remove(key);

		return new DialogSizesRecord
		{
			Sizes = sizes
		};
	}
}
