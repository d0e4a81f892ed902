namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>
/// A request for the AWS profiles the user's files declare, by their bare names.
/// </summary>
public sealed record ListAwsProfiles : Jalronor.Sdk.Application.Queries.IQuery<IReadOnlyList<string>>;

/// <summary>
/// This defers wholly to the registered IAwsProfileNames, so whichever implementation is registered
/// decides what this query returns.
/// </summary>
internal sealed class ListAwsProfilesHandler : Jalronor.Sdk.Application.Handlers.IQueryHandler<ListAwsProfiles, IReadOnlyList<string>>
{
    public ListAwsProfilesHandler(IAwsProfileNames profiles)
    {
        _profiles = profiles;
    }

    public async Task<IReadOnlyList<string>> HandleAsync(ListAwsProfiles query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);

        return await _profiles.ListAsync(cancellationToken).ConfigureAwait(false);
    }

    private IAwsProfileNames _profiles;
}
