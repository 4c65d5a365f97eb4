using FendaVia.Em2s;
using FendaVia.Influx.Entities.Models;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents an influx task with a run configuration object and a settings configuration
    /// </summary>
    public interface ITaskWithRunConfiguration : ITask
    {
        /// <summary>
        /// Gets the run configuration linked to this entity.
        /// </summary>
        RunConfigurationBase RunConfiguration { get; }
    }
}
