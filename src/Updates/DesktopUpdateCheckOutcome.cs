namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>How a check for an update ended.</summary>
public enum DesktopUpdateCheckOutcome
{
    /// <summary>An update is offered.</summary>
    Available,

    /// <summary>The app is up to date.</summary>
    UpToDate,

    /// <summary>The check failed.</summary>
    Failed,
}
