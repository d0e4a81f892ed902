using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Application.Handlers;

/// <summary>Answers a <typeparamref name="TQuery"/> with a stream.</summary>
/// <typeparam name="TQuery">The query answered.</typeparam>
/// <typeparam name="TItem">What the stream carries.</typeparam>
public interface IStreamQueryHandler<in TQuery, out TItem>
    where TQuery : IStreamQuery<TItem>
{
    /// <summary>The stream that answers the query; it runs as it is read.</summary>
    IAsyncEnumerable<TItem> Handle(TQuery query, CancellationToken cancellationToken);
}
