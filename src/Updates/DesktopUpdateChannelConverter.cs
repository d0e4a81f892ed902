namespace Jalronor.Sdk.Desktop.Updates;

using System.ComponentModel;
using System.Globalization;
using System.Linq;

/// <summary>
/// Reads <see cref="DesktopUpdateChannel"/> by name. Case and surrounding blanks are ignored. A name that no
/// member has reads as <see cref="Unknown"/>.
/// </summary>
internal sealed class DesktopUpdateChannelConverter : EnumConverter
{
    /// <summary>The value a name that no member has reads as.</summary>
    public const DesktopUpdateChannel Unknown = (DesktopUpdateChannel)(-1);

    public DesktopUpdateChannelConverter() : base(typeof(DesktopUpdateChannel))
    { }

    /// <summary>
    /// Only strings take the lenient name read; any other input goes to the base EnumConverter.
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) =>
        value is string name ? Parse(name) : base.ConvertFrom(context, culture, value);

    /// <summary>
    /// Which value a name stands for. The result is <see cref="Unknown"/> when no name does.
    /// </summary>
    public static DesktopUpdateChannel Parse(string? text)
    {
        var name = text?.Trim();
        var member = Enum.GetNames<DesktopUpdateChannel>().FirstOrDefault(member =>
            string.Equals(member, name, StringComparison.OrdinalIgnoreCase));

        // The member is parsed by its exact declared spelling, so this parse cannot fail. Null,
        // blank or unmatched text reads as Unknown.
        return member is null ? Unknown : Enum.Parse<DesktopUpdateChannel>(member);
    }
}
