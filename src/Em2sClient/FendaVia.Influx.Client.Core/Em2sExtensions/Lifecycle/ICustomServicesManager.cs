using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Em2sExtensions.Lifecycle;

/// <summary>
/// Registration is by type only; T must implement IService.
/// </summary>
public interface ICustomServicesManager
{
    /// <summary>
    /// Registers a custom service
    /// </summary>
    void Register<T>() where T : IService;

    /// <summary>
    /// Starts all registered services
    /// </summary>
    void StartAll();

    /// <summary>
    /// Stops all registered services
    /// </summary>
    void StopAll();
}
