/*
 * Registers the host's kind as a singleton, a scoped dispatcher, and transient handlers for file
 * dialogs, machine files, the system file viewer, external links, closing and relaunching, the log
 * file, guarding a window's close and listing profile names. Each handler comes from a factory
 * that resolves its service only when the handler is resolved, so those services must be
 * registered by then. TryAdd keeps any earlier registration of the same service type, so a host
 * can replace a handler before this runs.
 */
using System;
using System.Collections.Generic;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Logs;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

internal static class DesktopHostKindRegistration
{
	public static IServiceCollection AddDesktopHostKind(this IServiceCollection services, DesktopHostKind kind)
	{
		// This is AddSingleton rather than TryAdd, so a second call adds another DesktopHostKind
		// registration, and a single resolution returns the one added last.
		services.AddSingleton(typeof(DesktopHostKind), kind);
		services.TryAddScoped<IDispatcher, Dispatcher>();

		services.TryAddTransient<IQueryHandler<PickFileToOpen, string>>((IServiceProvider provider) => new PickFileToOpenHandler(provider.GetRequiredService<IFileDialogs>()));
		services.TryAddTransient<ICommandHandler<SaveToPickedFile, PickedFileSaved>>((IServiceProvider provider) => new SaveToPickedFileHandler(provider.GetRequiredService<IFileDialogs>()));
		services.TryAddTransient<IQueryHandler<GetMachineFileInfo, MachineFileReading<MachineFileInfo>>>((IServiceProvider provider) => new GetMachineFileInfoHandler(provider.GetRequiredService<IMachineFiles>()));
		services.TryAddTransient<IQueryHandler<ReadMachineFile, MachineFileReading<byte[]>>>((IServiceProvider provider) => new ReadMachineFileHandler(provider.GetRequiredService<IMachineFiles>()));

		// FileInSystemHandler serves three contracts; because each is transient, every resolution
		// builds its own instance.
		services.TryAddTransient<ICommandHandler<RevealFileInSystem>>((IServiceProvider provider) => new FileInSystemHandler(provider.GetRequiredService<IFileViewer>()));
		services.TryAddTransient<ICommandHandler<OpenFileInSystem>>((IServiceProvider provider) => new FileInSystemHandler(provider.GetRequiredService<IFileViewer>()));
		services.TryAddTransient<IQueryHandler<GetFileManager, FileManager>>((IServiceProvider provider) => new FileInSystemHandler(provider.GetRequiredService<IFileViewer>()));

		services.TryAddTransient<ICommandHandler<OpenExternalLink>>((IServiceProvider provider) => new OpenExternalLinkHandler(provider.GetRequiredService<IExternalLinks>()));

		// DesktopLifetimeHandler and the close handler receive the whole provider, so they resolve
		// their own dependencies from it.
		services.TryAddTransient<ICommandHandler<RequestDesktopClose, bool>>((IServiceProvider provider) => new DesktopLifetimeHandler(provider));
		services.TryAddTransient<ICommandHandler<RequestDesktopWindowClose, bool>>((IServiceProvider provider) => new RequestDesktopWindowCloseHandler(provider));

		services.TryAddTransient<ICommandHandler<RequestDesktopRelaunch, bool>>((IServiceProvider provider) => new DesktopLifetimeHandler(provider));
		services.TryAddTransient<IQueryHandler<GetDesktopRelaunch, bool>>((IServiceProvider provider) => new DesktopLifetimeHandler(provider));

		services.TryAddTransient<IQueryHandler<GetDesktopLogFile, DesktopLogFile>>((IServiceProvider provider) => new GetDesktopLogFileHandler(provider));

		// IDesktopWindow is scoped, and its factory throws outside a window scope, so this guard
		// can be resolved only within one.
		services.TryAddTransient<ICommandHandler<GuardDesktopWindowClose, IDisposable>>((IServiceProvider provider) => new GuardDesktopWindowCloseHandler(provider.GetRequiredService<IDesktopWindow>()));

		services.TryAddTransient<IQueryHandler<ListAwsProfiles, IReadOnlyList<string>>>((IServiceProvider provider) => new ListAwsProfilesHandler(provider.GetRequiredService<IAwsProfileNames>()));

		return services;
	}
}
