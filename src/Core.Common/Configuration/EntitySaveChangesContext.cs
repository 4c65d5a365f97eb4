using System;
using FendaVia.Em2s.Configuration;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

namespace FendaVia.Influx;

/// <summary>
/// Dummy implementation that enables the configuration composers to be used outside of an entity composition context.
/// </summary>
public class EntitySaveChangesContext : IEntitySavingContext, IServiceProvider
{
    /// <summary>
    /// This is the Em2s IServiceProvider alias, not System.IServiceProvider.
    /// </summary>
    private readonly IServiceProvider serviceProvider;

    public EntitySaveChangesContext(IServiceProvider serviceProvider, IConfigurationRepository repository)
    {
        this.serviceProvider = serviceProvider;

        Repository = repository;
    }

    public IConfigurationRepository Repository { get; }
    
    /// <summary>
    /// Lookups go straight to the wrapped provider, so Repository is not resolvable as a service
    /// here.
    /// </summary>
    public object TryGetService(Type serviceType)
    {
        return this.serviceProvider.TryGetService(serviceType);
    }
}
