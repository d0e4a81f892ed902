namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>The state of the offer of an update of the desktop app, shared with every view of the desktop app.</summary>
public sealed record class DesktopUpdateOfferState
{
	/// <summary>The version of the desktop app in use.</summary>
	public required string CurrentVersion { get; init; }

	/// <summary>The update of the desktop app being offered, or <see langword="null"/> when there is none.</summary>
	/// <remarks>A mandatory update stays offered after being dismissed.</remarks>
	public required OfferedDesktopUpdate? Offered { get; init; }

	/// <summary>When an update of the desktop app was last checked for, or <see langword="null"/> when it has not yet been.</summary>
	public required DateTimeOffset? LastChecked { get; init; }
}
