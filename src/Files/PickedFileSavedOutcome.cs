namespace Jalronor.Sdk.Desktop.Files;

/// <summary>How saving to a picked file ended.</summary>
public enum PickedFileSavedOutcome
{
    /// <summary>The file was saved.</summary>
    Saved,

    /// <summary>The person cancelled the pick.</summary>
    Cancelled,

    /// <summary>The file could not be saved.</summary>
    Refused,
}
