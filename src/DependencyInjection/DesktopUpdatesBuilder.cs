/*
 * Bundles the service collection, update options and configuration, all required and set only at
 * construction.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public sealed class DesktopUpdatesBuilder
{
	public required IServiceCollection Services
	{
		get;
		init;
	}

	public required DesktopUpdatesOptions Options
	{
		get;
		init;
	}

	public required IConfiguration Configuration
	{
		get;
		init;
	}
}
