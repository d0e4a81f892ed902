using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Application.DependencyInjection;

/// <summary>An assembly's list of handlers, as a generator writes it.</summary>
[AttributeUsage(AttributeTargets.Assembly)]
public abstract class ApplicationHandlersAttribute : Attribute
{
    /// <summary>Registers the handlers of the list.</summary>
    public abstract void Register(IServiceCollection services);
}
