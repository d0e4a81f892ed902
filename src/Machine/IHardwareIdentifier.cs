namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>Reads the identifier the system gives the hardware.</summary>
public interface IHardwareIdentifier
{
    /// <summary>Reads the identifier of the hardware of the machine, none when it names it not.</summary>
    string? Read();
}
