using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Handlers;

/// <summary>Answers a <typeparamref name="TQuery"/>.</summary>
/// <typeparam name="TQuery">The query answered.</typeparam>
/// <typeparam name="TResult">What it answers.</typeparam>
public interface IQueryHandler<in TQuery, TResult>
    where TQuery : IQuery<TResult>
{
    /// <summary>Answers the query.</summary>
    Task<TResult> HandleAsync(TQuery query, CancellationToken cancellationToken);
}
