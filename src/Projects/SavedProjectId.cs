using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Uniquely identifies one of the processing projects a front end stores for its user across runs.</summary>
public readonly record struct SavedProjectId(Guid Value) : IIdentifier<SavedProjectId>
{
    /// <summary>Parses a <see cref="SavedProjectId"/> out of its canonical string.</summary>
    public static SavedProjectId Parse(string s, IFormatProvider? provider) => Identifier.Parse<SavedProjectId>(s);

    /// <inheritdoc cref="Parse(string, IFormatProvider?)" />
    public static bool TryParse(string? s, IFormatProvider? provider, out SavedProjectId result) =>
        Identifier.TryParse(s, out result);

    /// <summary>The canonical form.</summary>
    public override string ToString() => this.ToCanonicalString();
}
