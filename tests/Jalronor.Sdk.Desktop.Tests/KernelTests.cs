/*
 * Tests the dispatcher and the domain event publisher as resolved from a ServiceCollection.
 * Commands, queries and stream queries are routed to their handlers by message type, and each
 * message is handled by the test handlers defined here. The dialog-size handler is backed by a
 * JSON file in a temporary folder, so a kept size can be read back by a later query. The publisher
 * is expected to deliver an aggregate's pending events once and then clear them.
 */
using System.Runtime.CompilerServices;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Dialogs;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Domain;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class KernelTests
{
    sealed record Twice(int Value) : ICommand<int?>;
    sealed record Count(int To) : IStreamQuery<int>;
    sealed record Unhandled : ICommand;

    sealed class TwiceHandler : ICommandHandler<Twice, int?>
    {
        /// <summary>
        /// The handler returns double the value, null for 0, and throws for negatives before any
        /// task exists. For example, 4 gives 8, 0 gives null and -1 throws.
        /// </summary>
        public Task<int?> HandleAsync(Twice command, CancellationToken cancellationToken) =>
            command.Value < 0 ? throw new ArgumentOutOfRangeException(nameof(command)) : Task.FromResult<int?>(command.Value == 0 ? null : command.Value * 2);
    }

    sealed class CountHandler : IStreamQueryHandler<Count, int>
    {
        /// <summary>
        /// Set only when enumeration begins, because an iterator body does not run until the first
        /// MoveNext.
        /// </summary>
        public bool Started;

        /// <summary>
        /// EnumeratorCancellation makes a token passed through WithCancellation arrive in this
        /// parameter.
        /// </summary>
        public async IAsyncEnumerable<int> Handle(Count query, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            Started = true;
            for (var i = 1; i <= query.To; i++)
            {
                // The yield makes each item complete asynchronously, and the cancellation check
                // then runs before every item.
                await Task.Yield();
                cancellationToken.ThrowIfCancellationRequested();
                yield return i;
            }
        }
    }

    sealed record Happened(DateTimeOffset OccurredOn) : IDomainEvent;

    sealed class Thing : AggregateRoot<int>
    {
        /// <summary>
        /// A fixed timestamp keeps the event value deterministic.
        /// </summary>
        public void Happen() => AddDomainEvent(new Happened(DateTimeOffset.UnixEpoch));
    }

    sealed class Heard : IDomainEventHandler<Happened>
    {
        public List<Happened> Events { get; } = [];

        public Task HandleAsync(Happened domainEvent, CancellationToken cancellationToken)
        {
            Events.Add(domainEvent);
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task Dispatcher_runs_each_kind_of_message_through_its_handler()
    {
        using var folder = new TemporaryAppDataFolder("kernel");
        var count = new CountHandler();
        // The dialog-size handler is registered both as a query handler and as a command handler.
        // It is backed by a JSON file in the temporary folder, with Empty as the starting record.
        var services = new ServiceCollection()
            .AddSingleton<IAppDataFolder>(folder)
            .AddSingleton(new DesktopJsonFile<DialogSizesRecord>(folder, DialogSizesHandler.FileName,
                DialogSizesJsonContext.Default.DialogSizesRecord, DialogSizesRecord.Empty, TimeProvider.System, NullLogger.Instance))
            .AddScoped<IDispatcher, Dispatcher>()
            .AddTransient<IQueryHandler<GetDialogSize, DesktopDialogSize>, DialogSizesHandler>()
            .AddTransient<ICommandHandler<KeepDialogSize>, DialogSizesHandler>()
            .AddTransient<ICommandHandler<Twice, int?>, TwiceHandler>()
            .AddSingleton<IStreamQueryHandler<Count, int>>(count);
        await using var provider = services.BuildServiceProvider();
        // The dispatcher is scoped, so it is resolved from a scope.
        using var scope = provider.CreateScope();
        var dispatcher = scope.ServiceProvider.GetRequiredService<IDispatcher>();

        // Nothing has been kept for "find" yet, so the query returns null.
        Assert.Null(await dispatcher.QueryAsync(new GetDialogSize("find")));
        await dispatcher.SendAsync(new KeepDialogSize("find", new DesktopDialogSize { Width = 300, Height = 200 }));
        Assert.Equal(300, (await dispatcher.QueryAsync(new GetDialogSize("find")))!.Width);
        // A whitespace-only dialog name is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => dispatcher.QueryAsync(new GetDialogSize(" ")));

        Assert.Equal(8, await dispatcher.SendAsync(new Twice(4)));
        Assert.Null(await dispatcher.SendAsync(new Twice(0)));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => dispatcher.SendAsync(new Twice(-1)));

        var stream = dispatcher.StreamAsync(new Count(3));
        // Getting the stream does not start the handler. It runs only when the stream is
        // enumerated.
        Assert.False(count.Started);
        Assert.Equal([1, 2, 3], await stream.ToListAsync());

        // A command with no registered handler fails with InvalidOperationException, and the
        // message names the command type.
        var missing = await Assert.ThrowsAsync<InvalidOperationException>(() => dispatcher.SendAsync(new Unhandled()));
        Assert.Contains(nameof(Unhandled), missing.Message);
        await Assert.ThrowsAsync<ArgumentNullException>(() => dispatcher.SendAsync((ICommand)null!));
    }

    [Fact]
    public async Task Domain_events_reach_the_registered_handlers_and_are_cleared()
    {
        var heard = new Heard();
        await using var provider = new ServiceCollection()
            .AddScoped<IDomainEventPublisher, DomainEventPublisher>()
            .AddSingleton<IDomainEventHandler<Happened>>(heard)
            .BuildServiceProvider();
        var publisher = provider.CreateScope().ServiceProvider.GetRequiredService<IDomainEventPublisher>();
        var thing = new Thing { Id = 1 };
        thing.Happen();

        await publisher.PublishAsync(thing, CancellationToken.None);
        // The second publish finds nothing to deliver, because the first one cleared the
        // aggregate's events.
        await publisher.PublishAsync(thing, CancellationToken.None);

        Assert.Single(heard.Events);
        Assert.Empty(thing.DomainEvents);
    }
}
