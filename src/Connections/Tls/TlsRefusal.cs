namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>One refusal of TLS settings or material: the field and why.</summary>
public sealed record TlsRefusal
{
    /// <summary>The field refused.</summary>
    public required TlsField Field { get; init; }

    /// <summary>Why it was refused.</summary>
    public required TlsRefusalReason Reason { get; init; }
}
