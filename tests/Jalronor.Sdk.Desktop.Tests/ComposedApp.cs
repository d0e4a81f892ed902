using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Tests;

/// <summary>An app composed as its author would, with the dispatcher of one scope.</summary>
public sealed class ComposedApp : IAsyncDisposable
{
    public ComposedApp(Action<IServiceCollection> compose)
    {
        var services = new ServiceCollection();
        compose(services);
        Provider = services.BuildServiceProvider();
        Scope = Provider.CreateScope();
        Dispatcher = Scope.ServiceProvider.GetService<IDispatcher>()!;
    }

    /// <summary>The console machine of an app whose process is recorded, and what else <paramref name="compose"/> adds.</summary>
    public static ComposedApp OnConsole(Action<IServiceCollection> compose, RecordingConsoleProcess? process = null) => new(services =>
    {
        services.AddSingleton<IConsoleProcess>(process ?? new RecordingConsoleProcess());
        Jalronor.Sdk.Desktop.DependencyInjection.ServiceCollectionExtensions.AddDesktopConsoleMachine(services, "jobs");
        compose(services);
    });

    public ServiceProvider Provider { get; }
    public IServiceScope Scope { get; }
    public IDispatcher Dispatcher { get; }
    public string DataPath => Provider.GetRequiredService<IAppDataFolder>().Path;
    public T Get<T>() where T : notnull => Scope.ServiceProvider.GetRequiredService<T>();

    public async ValueTask DisposeAsync()
    {
        Scope.Dispose();
        await Provider.DisposeAsync();
    }
}
