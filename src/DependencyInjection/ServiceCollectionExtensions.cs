using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Application.DomainEvents;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Console;
using Jalronor.Sdk.Desktop.Dialogs;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Projects.Exchange;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Storage;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Desktop.Usage;
using Jalronor.Sdk.Desktop.Welcome;
using Jalronor.Sdk.Desktop.Window;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Dispatcher = Jalronor.Sdk.Application.Dispatching.Dispatcher;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// Registrations of the desktop services of an app.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>The key of the settings section the confirmations are kept under.</summary>
    public const string ConfirmationsSection = "confirmations";

    /// <summary>The key of the settings section the reopening is kept under.</summary>
    public const string ReopeningSection = "reopening";

    /// <summary>Registers the watch options and the <see cref="Lifetime.DesktopMainThreadWatch"/> hosted service, once.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopMainThreadWatch(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddOptions<DesktopMainThreadWatchOptions>();

        // TryAddEnumerable matches on both service and implementation type. A second call
        // therefore adds no second watch, while other hosted services are kept.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IHostedService, DesktopMainThreadWatch>());

        return services;
    }

    /// <summary>Registers the desktop updates of the app: the options bound from the <c>DesktopUpdates</c> section of the
    /// configuration and validated on start, the update offer and the handlers over it, and the source of the updates —
    /// none where the options name no feed address, otherwise the manifest source with the <c>Jalronor.Sdk.Desktop.Updates</c>
    /// named HTTP client.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="configuration">The configuration of the app.</param>
    /// <returns>A builder over the services, the options read and the configuration.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> or <paramref name="configuration"/> is <see langword="null"/>.</exception>
    public static DesktopUpdatesBuilder AddDesktopUpdates(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        var section = configuration.GetSection("DesktopUpdates");
        // The options are read here, at registration, only to choose the update source further
        // down. The running app reads the bound options through IOptions, so a change to the
        // configuration after this call does not change which source was registered.
        var options = section.Get<DesktopUpdatesOptions>() ?? new DesktopUpdatesOptions();

        // The binding and the eager read above use the same section. The value that picked the
        // source and the value that is validated on start come from one place.
        services.AddOptions<DesktopUpdatesOptions>()
            .Bind(section)
            .ValidateOnStart();

        // TryAddEnumerable keeps the validator to one registration when AddDesktopUpdates is
        // called more than once. Otherwise each failure would be reported twice.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IValidateOptions<DesktopUpdatesOptions>, DesktopUpdatesOptionsValidator>());

        services.AddLogging();

        // This is a TryAdd. AddDesktopSettings registers its settings-backed channel source with a
        // plain AddSingleton. If settings are added first, this line adds nothing. If they are
        // added after, their registration comes last and wins on resolution. Either way the
        // settings source is resolved.
        services.TryAddSingleton<IDesktopUpdateChannelSource, ConfiguredDesktopUpdateChannel>();
        // The offer is a singleton that every update handler below shares. The guarded end is
        // picked when the offer is first resolved, not at this call.
        services.TryAddSingleton(provider => new DesktopUpdateOffer(
            provider.GetRequiredService<IDesktopUpdates>(),
            provider.GetRequiredService<IExternalLinks>(),
            provider.GetRequiredService<IOptions<DesktopUpdatesOptions>>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<DesktopUpdateOffer>>(),
            GuardedEndOfTheProcess(services, provider)));
        // TryAddScoped leaves in place any dispatcher the app or another Add call registered
        // first. The same guard appears in every other Add method here.
        services.TryAddScoped<IDispatcher, Dispatcher>();
        // Each handler is transient and is a new DesktopUpdateHandler over the one singleton
        // offer. The handlers hold no state of their own between dispatches.
        services.TryAddTransient<IStreamQueryHandler<WatchDesktopUpdateOffer, DesktopUpdateOfferState>>(provider =>
            new WatchDesktopUpdateOfferHandler(provider.GetRequiredService<DesktopUpdateOffer>(), provider.GetService<TimeProvider>() ?? TimeProvider.System));
        services.TryAddTransient<IQueryHandler<GetDesktopVersionRunning, string?>>(provider =>
            new DesktopUpdateHandler(provider.GetRequiredService<DesktopUpdateOffer>()));
        services.TryAddTransient<ICommandHandler<CheckForDesktopUpdate, DesktopUpdateCheck>>(provider =>
            new DesktopUpdateHandler(provider.GetRequiredService<DesktopUpdateOffer>()));
        services.TryAddTransient<ICommandHandler<DownloadDesktopUpdate>>(provider =>
            new DesktopUpdateHandler(provider.GetRequiredService<DesktopUpdateOffer>()));
        services.TryAddTransient<ICommandHandler<ApplyDesktopUpdate>>(provider =>
            new DesktopUpdateHandler(provider.GetRequiredService<DesktopUpdateOffer>()));
        services.TryAddTransient<ICommandHandler<DismissDesktopUpdate>>(provider =>
            new DesktopUpdateHandler(provider.GetRequiredService<DesktopUpdateOffer>()));
        services.TryAddTransient<ICommandHandler<StartDesktopUpdateChecks>>(provider =>
            new DesktopUpdateHandler(provider.GetRequiredService<DesktopUpdateOffer>()));

        // Without a feed address there is nothing to fetch. The named HTTP client is then not
        // registered at all, and NoDesktopUpdates answers the offer.
        if (options.FeedAddress() is null)
        {
            services.TryAddSingleton<IDesktopUpdates, NoDesktopUpdates>();
        }
        else
        {
            // The manifest source is expected to ask the HTTP client factory for this exact name.
            // Renaming it on one side only would leave the source with an unconfigured client.
            services.AddHttpClient("Jalronor.Sdk.Desktop.Updates");
            services.TryAddSingleton<IDesktopUpdates, ManifestDesktopUpdates>();
        }

        // The builder carries the options as read at registration, the same values that chose the
        // source above.
        return new DesktopUpdatesBuilder
        {
            Services = services,
            Options = options,
            Configuration = configuration
        };
    }

    /// <summary>Picks the guarded end of the process for the update offer: the registered one where its last registration
    /// is a singleton; <c>null</c> otherwise.</summary>
    private static IDesktopGuardedEnd? GuardedEndOfTheProcess(IServiceCollection services, IServiceProvider provider)
    {
        // The last registration is the one GetService resolves, so that is the one whose lifetime
        // is checked. AddDesktopPreviewMachine registers IDesktopGuardedEnd as scoped. Resolving a
        // scoped service from this singleton factory would tie it to the root provider, so the
        // offer gets null in that case. With no registration at all, LastOrDefault yields null and
        // the result is null as well.
        return services.LastOrDefault(service => service.ServiceType == typeof(IDesktopGuardedEnd))?.Lifetime == ServiceLifetime.Singleton
            ? provider.GetService<IDesktopGuardedEnd>()
            : null;
    }

    /// <summary>Registers the preview desktop machine of an app: the preview host kind, a temporary application data folder
    /// named after the app, an in-memory secret store, the preview external links, file dialogs and file viewer, the
    /// desktop machine I/O, the preview desktop lifetime services, and the browser page window.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="appName">The name of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="appName"/> is empty or blank.</exception>
    public static IServiceCollection AddDesktopPreviewMachine(this IServiceCollection services, string appName)
    {
        ArgumentNullException.ThrowIfNull(services);
        // ThrowIfNullOrWhiteSpace throws ArgumentNullException for null and ArgumentException for
        // "" or "  ". The name is used for the temporary folder.
        ArgumentException.ThrowIfNullOrWhiteSpace(appName);

        services.AddDesktopHostKind(DesktopHostKind.Preview);

        // Unlike the console machine, the preview folder is registered only under its interface.
        // Nothing here disposes it when the preview lifetime ends.
        services.AddSingleton<IAppDataFolder>(_ => new TemporaryAppDataFolder(appName));
        services.AddSingleton<ISecretStore, InMemorySecretStore>();
        services.AddSingleton<IExternalLinks, ShellExternalLinks>();
        // Without a registered configuration, the dialogs get an empty one built on the spot. An
        // IConfiguration is therefore not a precondition of the preview.
        services.AddSingleton<IFileDialogs>(provider =>
            new PreviewFileDialogs(
                provider.GetService<IConfiguration>()
                    ?? new ConfigurationBuilder().Build(),
                provider.GetRequiredService<IAppDataFolder>()));
        services.AddSingleton<IFileViewer, ShellFileViewer>();

        services.AddDesktopMachineIo();

        // The preview lifetime is scoped because it depends on NavigationManager, which the
        // component host provides per scope. This is also why the guarded end of the update offer
        // is null under the preview.
        services.AddScoped(provider => new PreviewDesktopLifetime(
            provider.GetRequiredService<NavigationManager>(),
            provider.GetService<ILogger<PreviewDesktopLifetime>>() ?? NullLogger<PreviewDesktopLifetime>.Instance));
        // The three interfaces forward to the one concrete registration. Within a scope, lifetime,
        // relaunch and guarded end are the same instance, and state set through one is seen
        // through the others.
        services.AddScoped<IDesktopLifetime>(provider => provider.GetRequiredService<PreviewDesktopLifetime>());
        services.AddScoped<IDesktopRelaunch>(provider => provider.GetRequiredService<PreviewDesktopLifetime>());
        services.AddScoped<IDesktopGuardedEnd>(provider => provider.GetRequiredService<PreviewDesktopLifetime>());

        // One shared instance is handed in, so every scope and the root see the same window.
        services.AddSingleton<IDesktopWindow>(BrowserPageDesktopWindow.Instance);

        return services;
    }

    /// <summary>Registers the console desktop machine of an app: the console host kind, the console process where missing,
    /// a temporary application data folder named after the app, an in-memory secret store, the console external links and
    /// file dialogs, the desktop machine I/O, and the console desktop lifetime, which disposes the data folder once it
    /// ends.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="appName">The name of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="appName"/> is empty or blank.</exception>
    public static IServiceCollection AddDesktopConsoleMachine(this IServiceCollection services, string appName)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(appName);

        // The host kind is registered first, before the machine services that follow it.
        services.AddDesktopHostKind(DesktopHostKind.Console);

        // This is a TryAdd, so a console process registered before this call, for example by a
        // test, is kept.
        services.TryAddSingleton<IConsoleProcess, SystemConsoleProcess>();

        // The concrete folder is registered by itself, so the lifetime below can reach its
        // Dispose. The "console" argument sets this folder apart from one made for the same app
        // name by the preview.
        services.AddSingleton(_ => new TemporaryAppDataFolder(appName, "console"));
        // This forwards to the concrete registration, so the folder handed out as IAppDataFolder
        // is the same instance the lifetime disposes.
        services.AddSingleton<IAppDataFolder>(provider => provider.GetRequiredService<TemporaryAppDataFolder>());
        services.AddSingleton<ISecretStore, InMemorySecretStore>();
        services.AddSingleton<IExternalLinks, ConsoleExternalLinks>();
        services.AddSingleton<IFileDialogs>(provider => new ConsoleFileDialogs(provider.GetService<ILogger<ConsoleFileDialogs>>() ?? NullLogger<ConsoleFileDialogs>.Instance));

        services.AddDesktopMachineIo();

        services.AddSingleton(provider => new ConsoleDesktopLifetime(
            provider.GetRequiredService<IConsoleProcess>(),
            provider.GetService<ILogger<ConsoleDesktopLifetime>>() ?? NullLogger<ConsoleDesktopLifetime>.Instance,
            provider.GetRequiredService<TemporaryAppDataFolder>().Dispose));
        services.AddSingleton<IDesktopLifetime>(provider => provider.GetRequiredService<ConsoleDesktopLifetime>());

        return services;
    }

    /// <summary>Registers the TLS material of the desktop machine over its files, and, where they are still missing, the
    /// dispatcher and the handler of <see cref="ReadTrustedCertificateAuthorities"/>.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopTlsMaterial(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // TlsMaterial reads through IMachineFiles, which this method does not register.
        // AddDesktopMachineIo, called by both machine registrations, is expected to provide it.
        // Without it, resolving TlsMaterial throws.
        services.TryAddSingleton<TlsMaterial>(provider => new TlsMaterial(provider.GetRequiredService<IMachineFiles>()));
        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.TryAddTransient<IQueryHandler<ReadTrustedCertificateAuthorities, TlsMaterialReading<IReadOnlyList<TlsAuthority>>>, ReadTrustedCertificateAuthoritiesHandler>();

        return services;
    }

    /// <summary>Registers a connector and the connection lifecycle over it, as singletons, where they are still missing.</summary>
    /// <typeparam name="TTarget">Where the connector dials.</typeparam>
    /// <typeparam name="TOpen">The opened connection.</typeparam>
    /// <typeparam name="TConnector">The connector.</typeparam>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopConnections<TTarget, TOpen, TConnector>(this IServiceCollection services)
        where TTarget : IConnectionTarget
        where TOpen : class, IAsyncDisposable
        where TConnector : class, IConnector<TTarget, TOpen>
    {
        ArgumentNullException.ThrowIfNull(services);

        // Both registrations are TryAdds, so a connector the app registered earlier for the same
        // target and connection types wins. The lifecycle is built over whichever connector is
        // registered.
        services.TryAddSingleton<IConnector<TTarget, TOpen>, TConnector>();
        services.TryAddSingleton<ConnectionLifecycle<TTarget, TOpen>>();

        return services;
    }

    /// <summary>Registers the machine identity computed from the hardware of the machine.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddHardwareMachineIdentity(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The identifier is created in the factory, so the hardware is not read until the identity
        // is first resolved. The data folder must be registered by then.
        services.AddSingleton<IMachineIdentity>(provider => new HardwareMachineIdentity(
            new SystemHardwareIdentifier(),
            provider.GetRequiredService<IAppDataFolder>(),
            provider.GetService<ILogger<HardwareMachineIdentity>>() ?? NullLogger<HardwareMachineIdentity>.Instance));

        return services;
    }

    /// <summary>Registers a fixed machine identity.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="machine">The identity of the machine.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddFixedMachineIdentity(this IServiceCollection services, string machine)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The value is passed as given; this method checks only the collection for null.
        services.AddSingleton<IMachineIdentity>(new FixedMachineIdentity(machine));

        return services;
    }

    /// <summary>Registers the desktop settings of an app, kept in <c>settings.json</c> of the application data folder, where
    /// a file moved aside is kept by the settings set-aside, and the handlers around them.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopSettings(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddLogging();

        services.AddSingleton<IDesktopSettingsStore>(provider =>
        {
            // The file starts from an empty JsonObject when there is none on disk. Its logger is
            // typed by DesktopSettingsFile, so its messages are grouped under the settings file.
            var file = new DesktopJsonFile<JsonObject>(
                provider.GetRequiredService<IAppDataFolder>(),
                DesktopSettingsFile.FileName,
                DesktopSettingsJsonContext.Default.JsonObject,
                new JsonObject(),
                provider.GetService<TimeProvider>() ?? TimeProvider.System,
                provider.GetRequiredService<ILogger<DesktopSettingsFile>>());

            // DesktopSettingsSetAside comes from AddDesktopSettingsAround below. It is registered
            // after this factory, but it resolves because resolution happens only once the
            // container is built.
            var setAside = provider.GetRequiredService<DesktopSettingsSetAside>();

            // The handler is attached before the file is handed out, so a move-aside caused by the
            // first read reaches the set-aside and is not lost.
            file.MovedAside += setAside.Keep;

            return new DesktopSettingsFile(file);
        });

        // AddDesktopSettings and AddInMemoryDesktopSettings share the same surroundings. If both
        // are called, both stores are registered and the last one is the store resolved.
        return services.AddDesktopSettingsAround();
    }

    /// <summary>Registers desktop settings kept in memory, and the handlers around them.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddInMemoryDesktopSettings(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // This is a plain AddSingleton, as in AddDesktopSettings. The later of the two calls
        // decides the store.
        services.AddSingleton<IDesktopSettingsStore, InMemoryDesktopSettingsStore>();

        return services.AddDesktopSettingsAround();
    }

    /// <summary>Registers a typed settings section under a key of the settings, its state, and the handlers that get, save
    /// and watch its value.</summary>
    /// <typeparam name="T">The type of the section.</typeparam>
    /// <param name="services">The services of the app.</param>
    /// <param name="name">The key of the section under the object of the settings of the app.</param>
    /// <param name="typeInfo">The source generated serialization contract of <typeparamref name="T"/>.</param>
    /// <param name="defaultValue">The default value of the section.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/>, <paramref name="typeInfo"/> or <paramref name="defaultValue"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="name"/> is empty or blank.</exception>
    public static IServiceCollection AddDesktopSettingsSection<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                           DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                           DynamicallyAccessedMemberTypes.PublicConstructors)] T>(
        this IServiceCollection services,
        string name,
        JsonTypeInfo<T> typeInfo,
        T defaultValue)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(typeInfo);
        ArgumentNullException.ThrowIfNull(defaultValue);

        // The section and its state are built once, here, and registered as instances. Every
        // resolution in the app shares them.
        var section = new DesktopSettingsSection<T>
        {
            Name = name,
            TypeInfo = typeInfo,
            Default = defaultValue
        };

        var state = new DesktopSettingsSectionState<T>(section);

        // Calling this twice for the same T registers two sections. The last is resolved for
        // IDesktopSettingsSection<T>, while both states stay in the enumerable of
        // IDesktopSettingsSectionReading.
        services.AddSingleton<IDesktopSettingsSection<T>>(section);
        services.AddSingleton(state);
        // The state is registered both under its own type and as a reading. Enumerating the
        // readings reaches the state of every section registered.
        services.AddSingleton<IDesktopSettingsSectionReading>(state);
        services.AddTransient<IQueryHandler<GetDesktopSettingsSection<T>, T>, GetDesktopSettingsSectionHandler<T>>();
        services.AddTransient<ICommandHandler<SaveDesktopSettingsSection<T>>, SaveDesktopSettingsSectionHandler<T>>();
        services.AddTransient<IStreamQueryHandler<WatchDesktopSettingsSection<T>, T>, WatchDesktopSettingsSectionHandler<T>>();

        return services;
    }

    /// <summary>Registers the confirmations of the app: the skippable confirmations declared on the builder, the settings
    /// section under the <c>confirmations</c> key they are kept in, and the confirmations over both.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="confirmations">Declares the skippable confirmations of the app on the builder.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> or <paramref name="confirmations"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">When the confirmations of the app are registered already.</exception>
    public static IServiceCollection AddDesktopConfirmations(this IServiceCollection services, Action<DesktopConfirmationsBuilder> confirmations)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(confirmations);

        // A second call would register a second section under the same key and a second set of
        // confirmations. The check is made before the builder runs, so nothing is registered when
        // it throws.
        if (services.Any(service => service.ServiceType == typeof(DesktopConfirmations)))
        {
            throw new InvalidOperationException("The confirmations of the app are already registered.");
        }

        var builder = new DesktopConfirmationsBuilder();
        confirmations(builder);

        // The declared confirmations are copied out of the builder, so the builder is no longer
        // read once this method returns.
        var skippable = builder.Registered.ToArray();

        // The section is registered under the public constant, so settings readers can find the
        // kept confirmations by the same key. KeptConfirmations.None is the value while nothing is
        // kept.
        services.AddDesktopSettingsSection(
            ConfirmationsSection,
            ConfirmationsJsonContext.Default.KeptConfirmations,
            KeptConfirmations.None);
        // The confirmations read the store, the section and its state from the container, so
        // AddDesktopSettings or AddInMemoryDesktopSettings must also be called. Otherwise the
        // first resolution throws.
        services.AddSingleton(provider => new DesktopConfirmations(
            skippable,
            provider.GetRequiredService<IDesktopSettingsStore>(),
            provider.GetRequiredService<IDesktopSettingsSection<KeptConfirmations>>(),
            provider.GetRequiredService<DesktopSettingsSectionState<KeptConfirmations>>()));

        return services;
    }

    /// <summary>Registers the reopening of the app: the settings section under the <c>reopening</c> key and the reopening at
    /// start.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">When the reopening of the app is registered already.</exception>
    public static IServiceCollection AddDesktopReopening(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // This is the same rule as for confirmations. ReopeningAtStart marks that the reopening
        // was registered, and a second call would add a second "reopening" section.
        if (services.Any(service => service.ServiceType == typeof(ReopeningAtStart)))
        {
            throw new InvalidOperationException("The reopening of the app is already registered.");
        }

        services.AddLogging();

        // DesktopReopening.Default is the value while the settings hold nothing under the key.
        services.AddDesktopSettingsSection(ReopeningSection, ReopeningJsonContext.Default.DesktopReopening, DesktopReopening.Default);
        services.AddSingleton<ReopeningAtStart>();

        return services;
    }

    /// <summary>Registers the last welcome of the app: its file <c>last-welcome.json</c> in the application data folder, its
    /// store, the decision at start, the startup work reading it, and the handlers that keep and forget it.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopLastWelcome(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddLogging();
        services.AddOptions();
        // The welcome file is given the pending writers, so the pending writes must be registered
        // before the file is resolved.
        services.AddDesktopPendingWrites();

        // This is a TryAdd, so calling AddDesktopLastWelcome again keeps one file. Files that are
        // not accepted by LastWelcomeStore.Accepts are not taken as the last welcome, and
        // LastWelcomeStore.Nothing stands in when there is none.
        services.TryAddSingleton(provider => new DesktopJsonFile<LastWelcome>(
            provider.GetRequiredService<IAppDataFolder>(),
            LastWelcomeStore.FileName,
            LastWelcomeJsonContext.Default.LastWelcome,
            LastWelcomeStore.Nothing,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<LastWelcomeStore>>(),
            LastWelcomeStore.Accepts,
            provider.GetRequiredService<IDesktopPendingWriters>()));
        services.TryAddSingleton<LastWelcomeStore>();
        services.TryAddSingleton<LastWelcomeAtStart>();
        // This forwards to the concrete registration, so the interface and the class share one
        // decision.
        services.TryAddSingleton<ILastWelcomeAtStart>(provider => provider.GetRequiredService<LastWelcomeAtStart>());
        // TryAddEnumerable adds the reading to the startup work once. Other startup work
        // registered by the app is kept.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IDesktopStartupWork, LastWelcomeReading>());

        // The handlers are TryAdds, and AddDesktopSettingsAround registers the same ones. Calling
        // both leaves one handler of each.
        return services.AddLastWelcomeHandlers();
    }

    /// <summary>Registers the window layout of the app, kept in <c>window-layout.json</c> of the application data folder and
    /// starting from the screens the app declares, and the handlers over it.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="declare">Declares the screens of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> or <paramref name="declare"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopWindowLayout(this IServiceCollection services, Action<WindowLayoutDefaults> declare)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The declared screens are built once, at registration. A null declare throws here, before
        // anything is registered.
        var declared = Declared(declare);

        services.AddLogging();

        // The store is signed up with the pending writers as soon as it is resolved. Its writes
        // then count among those the app waits for.
        services.AddSingleton<IWindowArrangementStore>(provider => provider.SignedUp(new WindowArrangementFile(
            new DesktopJsonFile<WindowLayoutRecord>(
                provider.GetRequiredService<IAppDataFolder>(),
                WindowArrangementFile.FileName,
                WindowLayoutJsonContext.Default.WindowLayoutRecord,
                WindowLayoutRecords.Write(WindowArrangements.Of(declared, null)),
                provider.GetService<TimeProvider>() ?? TimeProvider.System,
                provider.GetRequiredService<ILogger<WindowArrangementFile>>(),
                WindowLayoutRecords.Accepts),
            declared,
            provider.GetService<IEarlierWindowLayout>(),
            WindowLayoutRecords.Scope,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<WindowArrangementFile>>())));

        return services.AddDesktopWindowLayoutAround();
    }

    /// <summary>Registers a window layout kept in memory, starting from the screens the app declares, and the handlers over
    /// it.</summary>
    /// <param name="services">The services of the app.</param>
    /// <param name="declare">Declares the screens of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> or <paramref name="declare"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddInMemoryDesktopWindowLayout(this IServiceCollection services, Action<WindowLayoutDefaults> declare)
    {
        ArgumentNullException.ThrowIfNull(services);

        var declared = Declared(declare);

        // The in-memory store starts from the same declared arrangement as the file store. The
        // choice between the two changes only where the layout is kept.
        services.AddSingleton<IWindowArrangementStore>(_ => new InMemoryWindowArrangementStore(declared));

        return services.AddDesktopWindowLayoutAround();
    }

    /// <summary>Registers the editor sessions of the app, kept in <c>editor-sessions.json</c> of the application data folder,
    /// and the handlers over them.</summary>
    /// <typeparam name="TSession">The content of a session.</typeparam>
    /// <param name="services">The services of the app.</param>
    /// <param name="typeInfo">The source generated serialization contract of <typeparamref name="TSession"/>.</param>
    /// <param name="fresh">The session of an instance that has none saved.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/>, <paramref name="typeInfo"/> or <paramref name="fresh"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">When the sessions of the app are registered already.</exception>
    public static IServiceCollection AddDesktopEditorSessions<TSession>(
        this IServiceCollection services,
        JsonTypeInfo<TSession> typeInfo,
        TSession fresh)
        where TSession : class
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(typeInfo);
        ArgumentNullException.ThrowIfNull(fresh);

        // The check runs before the first registration, so a second call leaves the collection as
        // it was.
        RefuseEditorSessionsComposedAgain(services);

        services.AddLogging();

        // The file is registered by its concrete type and is signed up with the pending writers
        // when it is resolved. The two forwarding registrations below share that one instance.
        services.AddSingleton(provider => provider.SignedUp(new EditorSessionsFile<TSession>(
            new DesktopJsonFile<EditorSessionsRecord>(
                provider.GetRequiredService<IAppDataFolder>(),
                EditorSessionsFile<TSession>.FileName,
                EditorSessionsJsonContext.Default.EditorSessionsRecord,
                EditorSessionsRecord.Empty,
                provider.GetService<TimeProvider>() ?? TimeProvider.System,
                provider.GetRequiredService<ILogger<EditorSessionsFile<TSession>>>(),
                record => record.Scopes != null),
            typeInfo,
            fresh,
            provider.GetService<IEarlierEditorSessions<TSession>>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<EditorSessionsFile<TSession>>>())));
        services.AddSingleton<IEditorSessionStore<TSession>>(provider => provider.GetRequiredService<EditorSessionsFile<TSession>>());
        services.AddSingleton<IEditorSessionForgetting>(provider => provider.GetRequiredService<EditorSessionsFile<TSession>>());

        return services.AddDesktopEditorSessionsAround<TSession>();
    }

    /// <summary>Registers editor sessions kept in memory, starting from the given sessions, and the handlers over them.</summary>
    /// <typeparam name="TSession">The content of a session.</typeparam>
    /// <param name="services">The services of the app.</param>
    /// <param name="fresh">The session of an instance that has none kept.</param>
    /// <param name="kept">The sessions the store starts with.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">When the sessions of the app are registered already.</exception>
    public static IServiceCollection AddInMemoryDesktopEditorSessions<TSession>(
        this IServiceCollection services,
        TSession fresh,
        IReadOnlyDictionary<string, TSession>? kept = null)
        where TSession : class
    {
        ArgumentNullException.ThrowIfNull(services);

        // The initial sessions are built before the duplicate check, so an argument that
        // EditorSessions.Of refuses throws first.
        var initial = EditorSessions<TSession>.Of(fresh, kept);

        RefuseEditorSessionsComposedAgain(services);

        services.AddSingleton(_ => new InMemoryEditorSessionStore<TSession>(initial));
        services.AddSingleton<IEditorSessionStore<TSession>>(provider => provider.GetRequiredService<InMemoryEditorSessionStore<TSession>>());
        services.AddSingleton<IEditorSessionForgetting>(provider => provider.GetRequiredService<InMemoryEditorSessionStore<TSession>>());

        return services.AddDesktopEditorSessionsAround<TSession>();
    }

    private static void RefuseEditorSessionsComposedAgain(IServiceCollection services)
    {
        // IEditorSessionForgetting is registered by both variants and is not generic. This catches
        // a second call even for another TSession.
        if (services.Any(descriptor => descriptor.ServiceType == typeof(IEditorSessionForgetting)))
        {
            throw new InvalidOperationException("The sessions of the editors are composed once for the app: AddDesktopEditorSessions or AddInMemoryDesktopEditorSessions was called already, and a second composition would keep editor-sessions.json apart from the first.");
        }
    }

    private static IServiceCollection AddDesktopEditorSessionsAround<TSession>(this IServiceCollection services)
        where TSession : class
    {
        services.AddDesktopPendingWrites();

        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.AddTransient<IQueryHandler<GetEditorSession<TSession>, TSession>, GetEditorSessionHandler<TSession>>();
        services.AddTransient<ICommandHandler<SaveEditorSession<TSession>>, SaveEditorSessionHandler<TSession>>();
        // Forgetting is not generic, so its handler is a TryAdd. The typed get and save handlers
        // are registered per TSession.
        services.TryAddTransient<ICommandHandler<ForgetEditorSession>, ForgetEditorSessionHandler>();

        return services;
    }

    /// <summary>Registers a history under a name, kept in files of the application data folder, and the handlers that record,
    /// read, forget and clear it.</summary>
    /// <typeparam name="T">The entries of the history.</typeparam>
    /// <param name="services">The services of the app.</param>
    /// <param name="name">The name of the history.</param>
    /// <param name="options">The rules of the history.</param>
    /// <param name="typeInfo">The source generated serialization contract of <typeparamref name="T"/>.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/>, <paramref name="options"/> or <paramref name="typeInfo"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="options"/> keeps fewer than one entry per scope or has no
    /// search text.</exception>
    /// <exception cref="InvalidOperationException">When a history of the same name or of <typeparamref name="T"/> is registered
    /// already.</exception>
    public static IServiceCollection AddDesktopHistory<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                   DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                   DynamicallyAccessedMemberTypes.PublicConstructors)] T>(
        this IServiceCollection services,
        string name,
        HistoryOptions<T> options,
        JsonTypeInfo<T> typeInfo)
    {
        // The collection and the options are checked in RefuseHistoryComposedAgain, and the
        // contract is checked here first.
        ArgumentNullException.ThrowIfNull(typeInfo);

        // From here on, the canonical name is used for the files, the marker and the
        // registrations. Two names that canonicalize alike count as the same history.
        name = services.RefuseHistoryComposedAgain(name, options);
        services.AddLogging();

        services.AddSingleton(provider =>
        {
            // One clock is taken for both the history and its files, so their times agree.
            var clock = provider.GetService<TimeProvider>() ?? TimeProvider.System;

            return new ExecutionHistory<T>(
                name,
                options,
                new HistoryFiles<T>(provider.GetRequiredService<IAppDataFolder>(), name, typeInfo, clock, provider.GetRequiredService<ILogger<ExecutionHistory<T>>>()),
                clock);
        });

        return services.AddDesktopHistoryAround<T>(name);
    }

    /// <summary>Registers a history under a name kept in memory, and the handlers that record, read, forget and clear it.</summary>
    /// <typeparam name="T">The entries of the history.</typeparam>
    /// <param name="services">The services of the app.</param>
    /// <param name="name">The name of the history.</param>
    /// <param name="options">The rules of the history.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> or <paramref name="options"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException">When <paramref name="options"/> keeps fewer than one entry per scope or has no
    /// search text.</exception>
    /// <exception cref="InvalidOperationException">When a history of the same name or of <typeparamref name="T"/> is registered
    /// already.</exception>
    public static IServiceCollection AddInMemoryDesktopHistory<T>(this IServiceCollection services, string name, HistoryOptions<T> options)
    {
        name = services.RefuseHistoryComposedAgain(name, options);

        // The in-memory history goes through the same checks and surroundings as the file history.
        // Only the store differs.
        services.AddSingleton(provider => new ExecutionHistory<T>(name, options, new InMemoryHistoryStore<T>(), provider.GetService<TimeProvider>() ?? TimeProvider.System));

        return services.AddDesktopHistoryAround<T>(name);
    }

    private static string RefuseHistoryComposedAgain<T>(this IServiceCollection services, string name, HistoryOptions<T> options)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(options);

        // The name is made canonical before the other checks. An unfit name is reported under the
        // parameter "name".
        var canonical = HistoryScopeName.Canonical(name, nameof(name));

        // At least one entry per scope is kept: MaxPerScope 0 throws, while 1 is accepted.
        ArgumentOutOfRangeException.ThrowIfLessThan(options.MaxPerScope, 1, nameof(options));
        ArgumentNullException.ThrowIfNull(options.SearchText, nameof(options));

        // The markers are registered as instances by AddDesktopHistoryAround. Looking them up at
        // registration time finds any earlier history with the same canonical name or the same
        // entry type, whichever variant added it.
        var composed = services.Select(descriptor => descriptor.ImplementationInstance).OfType<HistoryComposed>().FirstOrDefault(history => history.Name == canonical || history.Item == typeof(T));

        if (composed is not null)
        {
            throw new InvalidOperationException($"The history '{name}' of {typeof(T).Name} cannot be composed: the history '{composed.Name}' of {composed.Item.Name} is composed already, and each history has a name and an item of its own.");
        }

        return canonical;
    }

    private static IServiceCollection AddDesktopHistoryAround<T>(this IServiceCollection services, string name)
    {
        // The marker is registered before the history's services, so a later call for the same
        // name or type is refused by RefuseHistoryComposedAgain.
        services.AddSingleton(new HistoryComposed(name, typeof(T)));

        // Each history adds its own IHistoryScopes, so the enumerable holds one per history.
        // HistoryByName is a TryAdd and is shared by all of them.
        services.AddSingleton<IHistoryScopes>(provider => provider.GetRequiredService<ExecutionHistory<T>>());
        services.TryAddSingleton<HistoryByName>();

        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.AddTransient<ICommandHandler<RecordHistory<T>, HistoryEntry<T>>, RecordHistoryHandler<T>>();
        services.AddTransient<IQueryHandler<GetHistory<T>, HistoryListing<T>>, GetHistoryHandler<T>>();
        services.AddTransient<IQueryHandler<GetHistoryEntry<T>, HistoryEntry<T>>, GetHistoryEntryHandler<T>>();
        // The handlers whose messages are not generic serve every history, so they are TryAdds.
        // The typed record and read handlers are added per T.
        services.TryAddTransient<ICommandHandler<ForgetHistoryEntry>, ForgetHistoryEntryHandler>();
        services.TryAddTransient<ICommandHandler<ClearHistory>, ClearHistoryHandler>();
        services.TryAddTransient<ICommandHandler<ForgetHistoryScope>, ForgetHistoryScopeHandler>();
        services.TryAddTransient<IQueryHandler<GetHistoryAttachment, byte[]>, GetHistoryAttachmentHandler>();
        services.TryAddTransient<ICommandHandler<DismissHistorySetAside>, DismissHistorySetAsideHandler>();

        return services;
    }

    /// <summary>Registers the saved projects of the app, kept in a file of the application data folder with their secrets
    /// under a key prefix of their own, and the handlers that list, get, add, replace, rename, organize, duplicate and
    /// remove them.</summary>
    /// <typeparam name="TDetails">The tool specific details of a project.</typeparam>
    /// <param name="services">The services to register on.</param>
    /// <param name="fileName">The name of the file of the projects.</param>
    /// <param name="secretKeyPrefix">The prefix of the keys of the projects in the secrets of the machine, <c>"foo/saved-projects/"</c> for
    /// example, so they cannot collide with the other secrets of the app.</param>
    /// <param name="details">The source generated contract of the details class.</param>
    /// <param name="earlier">A reader of the projects an earlier version of the app saved.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    public static IServiceCollection AddDesktopSavedProjects<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                         DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                         DynamicallyAccessedMemberTypes.PublicConstructors)] TDetails>(
        this IServiceCollection services,
        string fileName,
        string secretKeyPrefix,
        JsonTypeInfo<TDetails> details,
        ISavedProjectsLegacyReader<TDetails>? earlier = null)
        where TDetails : ISavedProjectDetails
    {
        // The file name is checked before the composition rule, so a blank name throws
        // ArgumentException even if saved projects were already composed.
        ArgumentException.ThrowIfNullOrWhiteSpace(fileName);
        ArgumentNullException.ThrowIfNull(details);

        // The prefix is checked and a second composition is refused before any registration, so a
        // failing call leaves the collection unchanged.
        services.RefuseSavedProjectsComposedAgain(secretKeyPrefix);
        services.AddLogging();

        // The file is signed up with the pending writers when it is first resolved.
        services.AddSingleton<ISavedProjectsStore<TDetails>>(provider => provider.SignedUp(new SavedProjectsFile<TDetails>(
            provider.GetRequiredService<IAppDataFolder>(),
            fileName,
            details,
            earlier,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<SavedProjectsFile<TDetails>>>())));

        return services.AddDesktopSavedProjectsAround<TDetails>(secretKeyPrefix);
    }

    /// <summary>Registers an in-memory store of the saved projects, for a preview or a test, starting from the seed given,
    /// and the handlers over it.</summary>
    /// <typeparam name="TDetails">The tool specific details of a project.</typeparam>
    /// <param name="services">The services to register on.</param>
    /// <param name="secretKeyPrefix">The prefix of the keys of the projects in the secrets of the machine, <c>"foo/saved-projects/"</c> for
    /// example, so they cannot collide with the other secrets of the app.</param>
    /// <param name="seed">The projects the store opens with.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    public static IServiceCollection AddInMemoryDesktopSavedProjects<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                                 DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                                 DynamicallyAccessedMemberTypes.PublicConstructors)] TDetails>(
        this IServiceCollection services,
        string secretKeyPrefix,
        IEnumerable<SavedProject<TDetails>>? seed = null)
        where TDetails : ISavedProjectDetails
    {
        // For this overload the seed is copied and checked now, so a null project or a repeated id
        // throws at registration.
        var initial = SeedOf<TDetails>(seed, nameof(seed));

        services.RefuseSavedProjectsComposedAgain(secretKeyPrefix);

        // One store instance is created here and shared for the life of the container.
        services.AddSingleton<ISavedProjectsStore<TDetails>>(new InMemorySavedProjectsStore<TDetails>(initial));

        return services.AddDesktopSavedProjectsAround<TDetails>(secretKeyPrefix);
    }

    /// <summary>Registers an in-memory store of the saved projects, for a preview or a test, starting from the seed its
    /// factory builds from the services, and the handlers over it.</summary>
    /// <remarks>The factory is called when the store is first resolved.</remarks>
    /// <typeparam name="TDetails">The tool specific details of a project.</typeparam>
    /// <param name="services">The services to register on.</param>
    /// <param name="secretKeyPrefix">The prefix of the keys of the projects in the secrets of the machine, <c>"foo/saved-projects/"</c> for
    /// example, so they cannot collide with the other secrets of the app.</param>
    /// <param name="seed">A factory of the projects the store opens with, from the services resolved.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    public static IServiceCollection AddInMemoryDesktopSavedProjects<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                                 DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                                 DynamicallyAccessedMemberTypes.PublicConstructors)] TDetails>(
        this IServiceCollection services,
        string secretKeyPrefix,
        Func<IServiceProvider, IEnumerable<SavedProject<TDetails>>> seed)
        where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(seed);

        services.RefuseSavedProjectsComposedAgain(secretKeyPrefix);

        // For this overload the factory and its checks run when the store is first resolved. A
        // null project or a repeated id then throws at that resolution, not at registration.
        services.AddSingleton<ISavedProjectsStore<TDetails>>(provider => new InMemorySavedProjectsStore<TDetails>(SeedOf<TDetails>(seed(provider), nameof(seed))));

        return services.AddDesktopSavedProjectsAround<TDetails>(secretKeyPrefix);
    }

    /// <summary>Registers the import of saved projects of <typeparamref name="TDetails"/>: the exchange rules, the imports,
    /// the dispatcher, and the handlers that read the connections a file holds and import them, where they are still
    /// missing.</summary>
    /// <typeparam name="TDetails">The tool specific details of a project.</typeparam>
    /// <param name="services">The services to register on.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    public static IServiceCollection AddDesktopSavedProjectsImports<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                                DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                                DynamicallyAccessedMemberTypes.PublicConstructors)] TDetails>(
        this IServiceCollection services)
        where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(services);

        // Everything here is a TryAdd. AddDesktopSavedProjectsExchange calls this method again,
        // and repeating it for the same TDetails adds nothing.
        services.TryAddSingleton<SavedProjectExchangeRules<TDetails>>();
        services.TryAddSingleton<SavedProjectImports<TDetails>>();

        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.TryAddTransient<IQueryHandler<ReadConnectionsToImport<TDetails>, ConnectionsToImport>, ReadConnectionsToImportHandler<TDetails>>();
        services.TryAddTransient<ICommandHandler<ImportSavedProjects<TDetails>, ImportSavedProjectsAnswer>, ImportSavedProjectsHandler<TDetails>>();

        return services;
    }

    /// <summary>Registers the export and the import of the saved projects of <typeparamref name="TDetails"/> in the exchange
    /// file: the exchange file as an importer, the handler that exports the picked projects, and the imports.</summary>
    /// <typeparam name="TDetails">The tool specific details of a project.</typeparam>
    /// <param name="services">The services to register on.</param>
    /// <param name="product">The key of the format, the product of the tool.</param>
    /// <param name="productName">The name of the format as the dialogs name it.</param>
    /// <param name="details">The source generated contract of the details class.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    public static IServiceCollection AddDesktopSavedProjectsExchange<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
                                                                                                  DynamicallyAccessedMemberTypes.PublicProperties |
                                                                                                  DynamicallyAccessedMemberTypes.PublicConstructors)] TDetails>(
        this IServiceCollection services,
        string product,
        string productName,
        JsonTypeInfo<TDetails> details)
        where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(services);

        // The exchange file is built now, at registration, from the arguments as given.
        var importer = new SavedProjectsExchangeFile<TDetails>(product, productName, details);

        // TryAddSingleton keeps the first exchange file for a TDetails. A second call with another
        // product changes nothing.
        services.TryAddSingleton(importer);
        // The importer forwards to the singleton above, so the enumerable of importers and the
        // exchange file are one instance. TryAddEnumerable keeps it to one entry per
        // implementation type.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IConnectionImporter<TDetails>, SavedProjectsExchangeFile<TDetails>>(provider => provider.GetRequiredService<SavedProjectsExchangeFile<TDetails>>()));

        services.TryAddTransient<ICommandHandler<ExportSavedProjects<TDetails>, ExportSavedProjectsAnswer>, ExportSavedProjectsHandler<TDetails>>();
        // The imports are added after the exchange file, and the handlers they register can then
        // find it among the importers.
        services.AddDesktopSavedProjectsImports<TDetails>();

        return services;
    }

    private static IReadOnlyList<SavedProject<TDetails>> SeedOf<TDetails>(IEnumerable<SavedProject<TDetails>>? seed, string parameter)
        where TDetails : ISavedProjectDetails
    {
        // The seed is copied, so later changes to the caller's sequence do not reach the store. A
        // null seed gives an empty store.
        var projects = new List<SavedProject<TDetails>>(seed ?? []).AsReadOnly();

        // A null entry is refused with ArgumentNullException under the name of the seed parameter.
        if (projects.Any(project => project is null))
        {
            throw new ArgumentNullException(parameter, "Every project the demo opens with is a project.");
        }

        // Ids must be unique. For ids a, b and a there are 2 distinct ids against 3 projects, so
        // the seed is refused.
        if (projects.DistinctBy(project => project.Id).Count() != projects.Count)
        {
            throw new ArgumentException("Every project the demo opens with has an id of its own.", parameter);
        }

        return projects;
    }

    private static void RefuseSavedProjectsComposedAgain(this IServiceCollection services, string secretKeyPrefix)
    {
        ArgumentNullException.ThrowIfNull(services);

        // constructed only to validate the prefix before anything is registered
        _ = new SavedProjectSecrets(new InMemorySecretStore(), secretKeyPrefix);

        // Only one saved projects composition is allowed per app, whatever TDetails is. The marker
        // found names the details type of the first one in the message.
        var composed = services.Select(descriptor => descriptor.ImplementationInstance).OfType<SavedProjectsComposed>().FirstOrDefault();

        if (composed is not null)
        {
            throw new InvalidOperationException("The saved projects are composed once for the app: AddDesktopSavedProjects or AddInMemoryDesktopSavedProjects was called already, for " + composed.Details.Name + ".");
        }
    }

    private static IServiceCollection AddDesktopSavedProjectsAround<TDetails>(this IServiceCollection services, string secretKeyPrefix)
        where TDetails : ISavedProjectDetails
    {
        services.AddLogging();
        services.AddDesktopPendingWrites();

        // The marker is registered as an instance, so RefuseSavedProjectsComposedAgain can find it
        // through ImplementationInstance.
        services.AddSingleton(new SavedProjectsComposed(typeof(TDetails)));
        // The secrets use the store of the machine with the prefix that was already checked at
        // registration.
        services.AddSingleton(provider => new SavedProjectSecrets(provider.GetRequiredService<ISecretStore>(), secretKeyPrefix));

        services.TryAddScoped<IDispatcher, Dispatcher>();
        // RemoveSavedProjectHandler publishes through this publisher. A TryAdd keeps one the app
        // registered first.
        services.TryAddScoped<IDomainEventPublisher, DomainEventPublisher>();
        services.AddTransient<IQueryHandler<ListSavedProjects<TDetails>, SavedProjectsReading<TDetails>>, ListSavedProjectsHandler<TDetails>>();
        services.AddTransient<IQueryHandler<GetSavedProject<TDetails>, SavedProject<TDetails>>, GetSavedProjectHandler<TDetails>>();
        services.AddTransient<ICommandHandler<AddSavedProject<TDetails>>>(provider => new AddSavedProjectHandler<TDetails>(
            provider.GetRequiredService<ISavedProjectsStore<TDetails>>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System));
        services.AddTransient<ICommandHandler<ReplaceSavedProject<TDetails>, ProjectOrganizeAnswer>, ReplaceSavedProjectHandler<TDetails>>();
        services.AddTransient<ICommandHandler<RenameSavedProject<TDetails>, ProjectOrganizeAnswer>, RenameSavedProjectHandler<TDetails>>();
        services.AddTransient<ICommandHandler<SetSavedProjectFavorite<TDetails>, ProjectOrganizeAnswer>, SetSavedProjectFavoriteHandler<TDetails>>();
        services.AddTransient<ICommandHandler<RecolorSavedProject<TDetails>, ProjectOrganizeAnswer>, RecolorSavedProjectHandler<TDetails>>();
        services.AddTransient<ICommandHandler<MoveSavedProjectToFolder<TDetails>, ProjectOrganizeAnswer>, MoveSavedProjectToFolderHandler<TDetails>>();
        services.AddTransient<ICommandHandler<MoveSavedProjectsToFolder<TDetails>, ProjectOrganizeAnswer>, MoveSavedProjectsToFolderHandler<TDetails>>();
        services.AddTransient<ICommandHandler<RenameProjectFolder<TDetails>, ProjectOrganizeAnswer>, RenameProjectFolderHandler<TDetails>>();
        services.AddTransient<ICommandHandler<DissolveProjectFolder<TDetails>>, DissolveProjectFolderHandler<TDetails>>();
        services.AddTransient<ICommandHandler<DuplicateSavedProject<TDetails>, SavedProject<TDetails>>>(provider => new DuplicateSavedProjectHandler<TDetails>(
            provider.GetRequiredService<ISavedProjectsStore<TDetails>>(),
            provider.GetRequiredService<SavedProjectSecrets>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System));
        services.AddTransient<ICommandHandler<RemoveSavedProject<TDetails>>>(provider => new RemoveSavedProjectHandler<TDetails>(
            provider.GetRequiredService<ISavedProjectsStore<TDetails>>(),
            provider.GetRequiredService<SavedProjectSecrets>(),
            provider.GetRequiredService<IDomainEventPublisher>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<RemoveSavedProjectHandler<TDetails>>>()));

        return services;
    }

    /// <summary>Registers the pending writes of the desktop, as themselves, as <see cref="IDesktopPendingWrites"/> and as
    /// <see cref="IDesktopPendingWriters"/>, where they are still missing.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    /// <exception cref="ArgumentNullException">When <paramref name="services"/> is <see langword="null"/>.</exception>
    public static IServiceCollection AddDesktopPendingWrites(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The pending writes are one singleton, exposed as itself and under both interfaces.
        // Stores signing up and code waiting on the writes then share it. The TryAdds make
        // repeated calls harmless.
        services.TryAddSingleton<DesktopPendingWrites>();
        services.TryAddSingleton<IDesktopPendingWrites>(provider => provider.GetRequiredService<DesktopPendingWrites>());
        services.TryAddSingleton<IDesktopPendingWriters>(provider => provider.GetRequiredService<DesktopPendingWrites>());

        return services;
    }

    /// <summary>Signs a store up with the pending writers of the app, and returns the store.</summary>
    /// <typeparam name="TStore">The store.</typeparam>
    /// <param name="provider">The services of the app.</param>
    /// <param name="store">The store.</param>
    /// <returns>The store, signed up.</returns>
    private static TStore SignedUp<TStore>(this IServiceProvider provider, TStore store)
        where TStore : IDesktopPendingWriter
    {
        // A store is signed up only when it is resolved. A store that is never resolved is never
        // counted among the pending writers.
        provider.GetRequiredService<IDesktopPendingWriters>().SignUp(store);

        return store;
    }

    /// <summary>Registers the pending writes, the dispatcher where it is still missing, and the handlers that get, save and
    /// forget the window arrangement.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    private static IServiceCollection AddDesktopWindowLayoutAround(this IServiceCollection services)
    {
        services.AddDesktopPendingWrites();

        // The handlers are plain AddTransient, so calling both layout variants registers each
        // handler twice. The last registration is the one resolved.
        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.AddTransient<IQueryHandler<GetWindowArrangement, WindowArrangement>, GetWindowArrangementHandler>();
        services.AddTransient<ICommandHandler<SaveWindowArrangement>, SaveWindowArrangementHandler>();
        services.AddTransient<ICommandHandler<ForgetWindowArrangement>, ForgetWindowArrangementHandler>();

        return services;
    }

    /// <summary>Builds the arrangement of the screens the app declares.</summary>
    /// <param name="declare">Declares the screens of the app.</param>
    /// <returns>The arrangement of the declared screens.</returns>
    private static WindowArrangement Declared(Action<WindowLayoutDefaults> declare)
    {
        ArgumentNullException.ThrowIfNull(declare);

        // A fresh defaults object is used on each call, so two registrations do not share
        // declarations.
        var defaults = new WindowLayoutDefaults();

        declare(defaults);

        return defaults.ToArrangement();
    }

    /// <summary>Registers the handlers around the settings store: the settings, the settings set aside, the confirmations,
    /// the reopening, the culture choice and the usage sharing, the culture store and the update channel source over the
    /// settings, the last welcome handlers, and the dispatcher where it is still missing.</summary>
    /// <param name="services">The services of the app.</param>
    /// <returns>The services of the app, so registrations chain.</returns>
    private static IServiceCollection AddDesktopSettingsAround(this IServiceCollection services)
    {
        // These are TryAdds, so calling both settings variants keeps one settings state and one
        // set-aside.
        services.TryAddSingleton<DesktopSettingsState>();
        services.TryAddSingleton<DesktopSettingsSetAside>();

        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.AddTransient<IQueryHandler<GetDesktopSettings, DesktopSettings>, GetDesktopSettingsHandler>();
        services.AddTransient<ICommandHandler<SaveDesktopSettings>, SaveDesktopSettingsHandler>();
        services.AddTransient<IStreamQueryHandler<WatchDesktopSettings, DesktopSettings>, WatchDesktopSettingsHandler>();
        // One handler type answers both the query and the dismissal of the settings set aside.
        // Each resolution builds a new instance.
        services.AddTransient<IQueryHandler<GetSetAsideSettings, string>, SetAsideSettingsHandler>();
        services.AddTransient<ICommandHandler<DismissSetAsideSettings>, SetAsideSettingsHandler>();
        services.AddTransient<IStreamQueryHandler<WatchSetAsideSettings, string>, WatchSetAsideSettingsHandler>();

        // The confirmations handlers are registered even without AddDesktopConfirmations.
        // ConfirmationsOf then passes them null.
        services.AddTransient<IQueryHandler<GetConfirmations, DesktopConfirmationChoices>>(ConfirmationsOf);
        services.AddTransient<ICommandHandler<SkipConfirmation>>(ConfirmationsOf);
        services.AddTransient<ICommandHandler<AskConfirmationAgain>>(ConfirmationsOf);

        // As with confirmations, ReopeningOf passes null when AddDesktopReopening was not called.
        services.AddTransient<IQueryHandler<GetReopening, ReopeningChoice>>(ReopeningOf);
        services.AddTransient<IQueryHandler<TakeProjectToReopen, string?>>(ReopeningOf);
        services.AddTransient<ICommandHandler<ChooseReopening>>(ReopeningOf);
        services.AddTransient<ICommandHandler<KeepReopenedProject>>(ReopeningOf);
        services.AddTransient<ICommandHandler<ForgetReopenedProject>>(ReopeningOf);

        services.AddTransient<IQueryHandler<GetCultureChoice, CultureChoice>>(CultureChoiceOf);
        services.AddTransient<ICommandHandler<ChooseCulture>>(CultureChoiceOf);
        // Usage sharing is optional. Without an IDesktopUsageSharing, the handler is given null.
        services.AddTransient<IQueryHandler<GetUsageSharing, bool?>>(provider => new UsageSharingHandler(provider.GetService<IDesktopUsageSharing>()));
        services.AddTransient<ICommandHandler<SetUsageSharing>>(provider => new UsageSharingHandler(provider.GetService<IDesktopUsageSharing>()));
        // These are plain AddSingleton calls, so they come after and win over any culture store or
        // update channel source registered earlier. They also win over the one AddDesktopUpdates
        // adds with TryAdd.
        services.AddSingleton<Localization.Cultures.ICultureStore, DesktopSettingsCultureStore>();
        services.AddSingleton<IDesktopUpdateChannelSource, DesktopSettingsUpdateChannelSource>();

        return services.AddLastWelcomeHandlers();
    }

    /// <summary>Registers the handlers of <see cref="KeepLastWelcome"/> and <see cref="ForgetLastWelcome"/>, and the
    /// dispatcher, where they are still missing.</summary>
    /// <param name="services">The services to register on.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    private static IServiceCollection AddLastWelcomeHandlers(this IServiceCollection services)
    {
        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.TryAddTransient<ICommandHandler<KeepLastWelcome>>(LastWelcomeOf);
        services.TryAddTransient<ICommandHandler<ForgetLastWelcome>>(LastWelcomeOf);

        return services;
    }

    private static LastWelcomeHandler LastWelcomeOf(IServiceProvider provider)
    {
        // GetService gives null when AddDesktopLastWelcome was not called, and the handler is
        // built with no store.
        return new LastWelcomeHandler(provider.GetService<LastWelcomeStore>());
    }

    private static ConfirmationsHandler ConfirmationsOf(IServiceProvider provider)
    {
        return new ConfirmationsHandler(provider.GetService<DesktopConfirmations>());
    }

    private static ReopeningHandler ReopeningOf(IServiceProvider provider)
    {
        return new ReopeningHandler(provider.GetService<ReopeningAtStart>());
    }

    private static CultureChoiceHandler CultureChoiceOf(IServiceProvider provider)
    {
        // The store and the settings state must be registered, since both are required. The
        // culture selections and the localization options are optional and come through as null
        // when missing.
        return new CultureChoiceHandler(
            provider.GetRequiredService<IDesktopSettingsStore>(),
            provider.GetRequiredService<DesktopSettingsState>(),
            provider.GetService<Localization.Cultures.ICultureSelection>(),
            provider.GetService<Localization.Cultures.StoredCultureSelection>(),
            provider.GetService<IOptionsMonitor<Localization.LocalizationOptions>>());
    }

    /// <summary>Registers the dialog sizes of the app, kept in <c>dialog-sizes.json</c> of the application data folder, and,
    /// where they are still missing, the dispatcher and the handlers that get, keep and forget a dialog size.</summary>
    /// <param name="services">The services to register on.</param>
    /// <returns>The services, so the registrations remain chained.</returns>
    public static IServiceCollection AddDesktopDialogSizesFile(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddLogging();

        // This is a TryAdd, so repeated calls share one file. Content not accepted by
        // DialogSizesRecord.Accepts is replaced by DialogSizesRecord.Empty.
        services.TryAddSingleton(provider => new DesktopJsonFile<DialogSizesRecord>(
            provider.GetRequiredService<IAppDataFolder>(),
            DialogSizesHandler.FileName,
            DialogSizesJsonContext.Default.DialogSizesRecord,
            DialogSizesRecord.Empty,
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetRequiredService<ILogger<DialogSizesHandler>>(),
            DialogSizesRecord.Accepts));

        services.TryAddScoped<IDispatcher, Dispatcher>();
        // One handler type serves get, keep and forget. Each resolution makes a new instance over
        // the shared file.
        services.TryAddTransient<IQueryHandler<GetDialogSize, DesktopDialogSize>, DialogSizesHandler>();
        services.TryAddTransient<ICommandHandler<KeepDialogSize>, DialogSizesHandler>();
        services.TryAddTransient<ICommandHandler<ForgetDialogSize>, DialogSizesHandler>();

        return services;
    }
}
