namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>A named refusal, as the file recorded it.</summary>
/// <remarks>
/// <see cref="Subject"/> is copied rather than parsed:
/// <see cref="OtherProduct"/>'s subject is another product's identifier.
/// </remarks>
public sealed record ImportRefusal
{
    /// <summary>The file came from another product.</summary>
    public const string OtherProduct = "other-product";

    /// <summary>Which refusal.</summary>
    public required string Code { get; init; }

    /// <summary>Another product's identifier, or the kind name, as written.</summary>
    public string? Subject { get; init; }
}
