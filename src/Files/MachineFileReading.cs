using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>Reports the machine's answer to a query naming one of its files: its content, or its refusal to
/// serve it with the error that refusal is reported through.</summary>
/// <typeparam name="T">The kind of the content served.</typeparam>
public sealed class MachineFileReading<T> where T : class
{
    /// <summary>
    /// The constructor is private, so only Read and Refused build one. Content is non-null exactly
    /// when Refusal is null and Outcome is a success.
    /// </summary>
    private MachineFileReading(T? content, MachineFileRefusal? refusal, Result outcome)
    {
        Content = content;
        Refusal = refusal;
        Outcome = outcome;
    }

    /// <summary>The content served, or none when the query was refused.</summary>
    public T? Content { get; }

    /// <summary>The way the query was refused, or none when it was served.</summary>
    public MachineFileRefusal? Refusal { get; }

    /// <summary>A successful outcome when served; otherwise the error a refusal is reported through.</summary>
    public Result Outcome { get; }

    /// <summary>
    /// A serving of the content it carries.
    /// </summary>
    /// <param name="content">The content the query is served with; must not be <see langword="null"/>.</param>
    /// <returns>A serving of the content.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="content"/> is <see langword="null"/>.</exception>
    public static MachineFileReading<T> Read(T content)
    {
        // Null content is refused, so a null Content always means a refusal.
        ArgumentNullException.ThrowIfNull(content);

        return new MachineFileReading<T>(content, null, Result.Success());
    }

    /// <summary>
    /// A refusal to serve the query, with the error the refusal is reported through.
    /// </summary>
    /// <param name="refusal">The way the query was refused.</param>
    /// <returns>A refusal to serve the query.</returns>
    public static MachineFileReading<T> Refused(MachineFileRefusal refusal) =>
        new(null, refusal, Result.Failure(MachineFileErrors.Of(refusal)));
}
