using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Logs;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.Storage;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// Registers the desktop file-system and network implementations of the machine-I/O abstractions.
/// Lives in this project — the desktop composition root — rather than in the web SDK's extension, so the web SDK keeps
/// defaults only and this one decides what the device names.
/// </summary>
internal static class MachineIoRegistration
{
    public static IServiceCollection AddDesktopMachineIo(this IServiceCollection services)
    {
        // Plain AddSingleton, unlike the TryAdd calls below, so a second call adds another
        // registration and the last one wins on resolve.
        services.AddSingleton<IMachineFiles, SystemMachineFiles>();
        services.AddSingleton<ILoopbackListeners, TcpLoopbackListeners>();
        // The factory reads the profile names from the user's configuration files rather than
        // letting the container build AwsProfileNames itself.
        services.AddSingleton<IAwsProfileNames>(_ => new AwsProfileNames(AwsConfigurationFiles.OfTheUser));
        services.AddLogging();
        // The pending-writes services must be registered, since the log writer below requires
        // IDesktopPendingWriters when it is resolved.
        services.AddDesktopPendingWrites();
        // The file logger lands in the application-data folder; its scheduler is pinned to the thread pool here, so
        // nothing here is given the caller's synchronization context.
        services.TryAddSingleton(provider => new DesktopLogWriter(provider.GetRequiredService<IAppDataFolder>(), provider.GetService<TimeProvider>() ?? TimeProvider.System, provider.GetRequiredService<IDesktopPendingWriters>(), TaskScheduler.Default));
        // TryAddEnumerable adds this logger provider only once even if registration runs twice,
        // and it shares the single DesktopLogWriter, so every logger writes through one file
        // writer.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, DesktopLogFileLoggerProvider>(provider => new DesktopLogFileLoggerProvider(provider.GetRequiredService<DesktopLogWriter>(), provider.GetService<TimeProvider>() ?? TimeProvider.System)));
        return services;
    }
}
