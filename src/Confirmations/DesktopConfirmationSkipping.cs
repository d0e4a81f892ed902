namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>Whether the person may ask a confirmation not to be asked again.</summary>
public enum DesktopConfirmationSkipping
{
    /// <summary>The person may skip it.</summary>
    Skippable,

    /// <summary>It is always asked: the action deletes or discards data.</summary>
    AlwaysAsked,
}
