namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Why the machine refused to serve one of its files.</summary>
public enum MachineFileRefusal
{
    /// <summary>No file lies at the path.</summary>
    NotFound,

    /// <summary>The system does not let the file be read.</summary>
    Denied,

    /// <summary>The file cannot be read on this host.</summary>
    Unavailable,
}
