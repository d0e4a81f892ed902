using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>TLS material read from files: its content, or the refusal to read it with the error it is reported through.</summary>
/// <typeparam name="T">The kind of the content.</typeparam>
public sealed class TlsMaterialReading<T> where T : class
{
    private TlsMaterialReading(T? content, TlsRefusal? refusal, Result outcome)
    {
        Content = content;
        Refusal = refusal;
        Outcome = outcome;
    }

    /// <summary>The content read, or none when refused.</summary>
    public T? Content { get; }

    /// <summary>The refusal, or none when read.</summary>
    public TlsRefusal? Refusal { get; }

    /// <summary>A success when read; otherwise the error of the refusal.</summary>
    public Result Outcome { get; }

    /// <summary>A reading of <paramref name="content"/>.</summary>
    public static TlsMaterialReading<T> Read(T content)
    {
        ArgumentNullException.ThrowIfNull(content);
        return new(content, null, Result.Success());
    }

    /// <summary>A refusal to read <paramref name="file"/>.</summary>
    public static TlsMaterialReading<T> Refused(TlsRefusal refusal, string file)
    {
        ArgumentNullException.ThrowIfNull(refusal);
        return new(null, refusal, Result.Failure(new Error
        {
            Code = "tls." + refusal.Reason,
            Message = $"The TLS material of {refusal.Field} could not be read from '{file}': {refusal.Reason}.",
            Subjects = [refusal.Field.ToString(), file],
        }));
    }
}
