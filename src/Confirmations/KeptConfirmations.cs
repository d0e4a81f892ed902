namespace Jalronor.Sdk.Desktop.Confirmations;

/// <summary>The keys of the confirmations the person asked not to be asked again, in ordinal order; equal by content.</summary>
public sealed record KeptConfirmations
{
    /// <summary>The value while nothing is kept.</summary>
    public static KeptConfirmations None { get; } = new();

    /// <summary>The keys skipped.</summary>
    public IReadOnlyList<string> Skipped { get; init; } = [];

    /// <summary>These kept confirmations with <paramref name="key"/> skipped or asked again.</summary>
    internal KeptConfirmations With(string key, bool skipped) => new()
    {
        Skipped = [.. Skipped.Where(kept => kept != key).Concat(skipped ? [key] : []).Order(StringComparer.Ordinal)],
    };

    /// <inheritdoc />
    public bool Equals(KeptConfirmations? other) => other is not null && Skipped.SequenceEqual(other.Skipped);

    /// <inheritdoc />
    public override int GetHashCode() => Skipped.Aggregate(0, (hash, key) => HashCode.Combine(hash, key));
}
