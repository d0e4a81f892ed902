/*
 * Turns a project's Guid into an IdentityColor by hashing its invariant text form and taking the
 * result modulo the number of enum values.
 */
using System.Text;

namespace Jalronor.Sdk.Desktop.Projects;

public static class IdentityColorChoice
{
    private const uint Basis = 2166136261;
    private const uint Prime = 16777619;

    public static IdentityColor Of(Guid id)
    {
        var hash = Basis;
        // Each byte is XORed in and then multiplied; unchecked lets the product wrap at 32 bits.
        foreach (var value in Encoding.UTF8.GetBytes(id.ToString("D", System.Globalization.CultureInfo.InvariantCulture)))
            hash = unchecked((hash ^ value) * Prime);
        return (IdentityColor)(hash % (uint)Enum.GetValues<IdentityColor>().Length);
    }
}
