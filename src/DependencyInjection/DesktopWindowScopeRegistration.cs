/*
 * Registers per-window scoped services: the DesktopWindowScope, the window taken from it, and a
 * lifetime pairing that scope with the application lifetime. Resolving IDesktopWindow where the
 * scope holds no window throws, so window services work only inside a window's scope.
 */
using System;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

internal static class DesktopWindowScopeRegistration
{
	/// <param name="app">The application's lifetime - resolved whenever a window scope's lifetime is asked, from that window's provider</param>
	public static IServiceCollection AddDesktopWindowScope(this IServiceCollection services, Func<IServiceProvider, IDesktopLifetime> app)
	{
		services.AddScoped<DesktopWindowScope>();
		services.AddScoped<IDesktopWindow>((IServiceProvider provider) => provider.GetRequiredService<DesktopWindowScope>().Window ?? throw new System.InvalidOperationException("No window is attached to this scope: the window of a screen is resolved in the scope of a window only."));
		// The caller's factory runs once per scope, with that scope's provider.
		services.AddScoped<IDesktopLifetime>((IServiceProvider provider) => new DesktopWindowLifetime
		{
			App = app(provider),
			Scope = provider.GetRequiredService<DesktopWindowScope>()
		});

		return services;
	}
}
