namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>
/// The machine identity of a machine: the one given.
/// </summary>
public sealed class FixedMachineIdentity : IMachineIdentity
{
    private readonly string _machine;

    /// <summary>Initializes a new instance of the <see cref="FixedMachineIdentity"/> class.</summary>
    /// <param name="machine">The id of the machine, not blank.</param>
    public FixedMachineIdentity(string machine)
    {
        // A blank id is refused here, so MachineAsync never returns a blank one.
        ArgumentException.ThrowIfNullOrWhiteSpace(machine);
        _machine = machine;
    }

    /// <inheritdoc cref="IMachineIdentity.MachineAsync"/>
    public Task<string> MachineAsync(CancellationToken cancellationToken)
    {
        // Honours a cancelled token even though the answer is already known.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_machine);
    }
}
