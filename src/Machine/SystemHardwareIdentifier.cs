using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>
/// The hardware identifier of the machine: the IOPlatformUUID of IOKit on macOS, and the MachineGuid of the registry on Windows.
///
/// As far as the read does not answer, none is given.
/// </summary>
public sealed class SystemHardwareIdentifier : IHardwareIdentifier
{
    /// <summary>The hardware framework of macOS.</summary>
    private const string IOKit = "/System/Library/Frameworks/IOKit.framework/IOKit";

    /// <summary>The basic framework of macOS.</summary>
    private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

    /// <summary>The UTF-8 encoding of CoreFoundation strings.</summary>
    private const uint Utf8Encoding = 0x08000100;

    /// <summary>Reads the identifier of the hardware of the machine, none when it names it not.</summary>
    public string? Read()
    {
        try
        {
            // Only Windows and macOS are read; every other platform falls through to null.
            if (OperatingSystem.IsWindows())
            {
                return ReadWindows();
            }

            if (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst())
            {
                return ReadMac();
            }
        }
        catch (Exception error) when (error is not OutOfMemoryException)
        {
            return null;
        }

        return null;
    }

    /// <summary>The MachineGuid of the registry of Windows, when it is there and a text at all; a value of another type gives none.</summary>
    [SupportedOSPlatform("windows")]
    private static string? ReadWindows()
    {
        // Registry64 reads the 64-bit view, so a 32-bit process sees the same MachineGuid as a
        // 64-bit one.
        using var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
        using var values = hive.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        // A missing key, missing value or non-string value all give null.
        return values?.GetValue("MachineGuid") as string;
    }

    /// <summary>The IOPlatformUUID of the platform expert device, read off IOKit itself, with no shell and no tool.</summary>
    private static string? ReadMac()
    {
        // The matching dictionary is not released here, because IOServiceGetMatchingService
        // consumes its reference.
        var matching = IOServiceMatching(CString("IOPlatformExpertDevice"));
        if (matching == nint.Zero)
        {
            return null;
        }

        // Port 0 asks IOKit to use its default main port.
        var expert = IOServiceGetMatchingService(0, matching);
        if (expert == 0)
        {
            return null;
        }

        var name = nint.Zero;
        var value = nint.Zero;
        try
        {
            name = CFStringCreateWithCString(nint.Zero, CString("IOPlatformUUID"), Utf8Encoding);
            if (name == nint.Zero)
            {
                return null;
            }

            // A Create function, so the returned value is owned and released in finally.
            value = IORegistryEntryCreateCFProperty(expert, name, nint.Zero, 0);
            // A property of any type other than a string is refused before it is read as one.
            if (value == nint.Zero || CFGetTypeID(value) != CFStringGetTypeID())
            {
                return null;
            }

            // 128 bytes holds the UUID with room to spare; a longer value makes CFStringGetCString
            // fail and gives null.
            var buffer = new byte[128];
            if (!CFStringGetCString(value, buffer, buffer.Length, Utf8Encoding))
            {
                return null;
            }

            // The text stops at the first zero byte the call wrote; with none, the whole buffer is
            // taken.
            var end = Array.IndexOf(buffer, (byte)0);
            return Encoding.UTF8.GetString(buffer, 0, end >= 0 ? end : buffer.Length);
        }
        finally
        {
            if (value != nint.Zero)
            {
                CFRelease(value);
            }

            if (name != nint.Zero)
            {
                CFRelease(name);
            }

            // The matched service was checked non-zero above, so it is always released here, after
            // the CF objects.
            IOObjectRelease(expert);
        }
    }

    /// <summary>The null-terminated UTF-8 encoding of a text.</summary>
    private static byte[] CString(string text) => Encoding.UTF8.GetBytes(text + "\0");

    [DllImport(IOKit, EntryPoint = "IOServiceMatching")]
    private static extern nint IOServiceMatching(byte[] name);

    [DllImport(IOKit, EntryPoint = "IOServiceGetMatchingService")]
    private static extern uint IOServiceGetMatchingService(uint mainPort, nint matching);

    [DllImport(IOKit, EntryPoint = "IORegistryEntryCreateCFProperty")]
    private static extern nint IORegistryEntryCreateCFProperty(uint entry, nint key, nint allocator, uint options);

    [DllImport(IOKit, EntryPoint = "IOObjectRelease")]
    private static extern int IOObjectRelease(uint entry);

    [DllImport(CoreFoundation, EntryPoint = "CFStringCreateWithCString")]
    private static extern nint CFStringCreateWithCString(nint allocator, byte[] text, uint encoding);

    [DllImport(CoreFoundation, EntryPoint = "CFStringGetCString")]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CFStringGetCString(nint text, byte[] buffer, nint size, uint encoding);

    [DllImport(CoreFoundation, EntryPoint = "CFGetTypeID")]
    private static extern nuint CFGetTypeID(nint value);

    [DllImport(CoreFoundation, EntryPoint = "CFStringGetTypeID")]
    private static extern nuint CFStringGetTypeID();

    [DllImport(CoreFoundation, EntryPoint = "CFRelease")]
    private static extern void CFRelease(nint value);
}
