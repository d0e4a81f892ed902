namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>The culture the application uses, what was chosen and what is in force.</summary>
public sealed record CultureChoice
{
    /// <summary>
    /// The tag the application is asked to use.
    /// </summary>
    public required string Chosen { get; init; }

    /// <summary>
    /// The tag the application uses.
    /// </summary>
    public required string InForce { get; init; }

    /// <summary>The tags the program translates, to offer among them.</summary>
    public required IReadOnlyList<string> Offered { get; init; }
}
