namespace Jalronor.Sdk.Domain;

/// <summary>The outcome of an operation: a success, or a failure with its <see cref="Error"/>.</summary>
public sealed class Result
{
    private static readonly Result success = new(null);

    private Result(Error? error) => Error = error;

    /// <summary>The error of a failure; null on a success.</summary>
    public Error? Error { get; }

    /// <summary>Whether the operation succeeded.</summary>
    public bool IsSuccess => Error is null;

    /// <summary>A success.</summary>
    public static Result Success() => success;

    /// <summary>A failure with its error.</summary>
    public static Result Failure(Error error)
    {
        ArgumentNullException.ThrowIfNull(error);
        return new(error);
    }
}
