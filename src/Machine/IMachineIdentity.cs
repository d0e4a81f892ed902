namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>Names the machine the app runs on, the same across runs.</summary>
public interface IMachineIdentity
{
    /// <summary>The identity of the machine, never blank.</summary>
    Task<string> MachineAsync(CancellationToken cancellationToken);
}
