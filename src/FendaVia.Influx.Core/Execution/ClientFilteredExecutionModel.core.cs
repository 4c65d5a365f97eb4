using System;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Model execution as shown to the client.
    /// </summary>
    public class ClientFilteredExecutionModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientFilteredExecutionModel"/> class.
        /// </summary>
        public ClientFilteredExecutionModel()
        {
        }

        /// <summary>
        /// Id 
        /// </summary>
        public int Id { get; internal set; }

        /// <summary>
        /// Id of the model.
        /// </summary>
        public Guid ModelId { get; internal set; }

        /// <summary>
        /// Name of the model.
        /// </summary>
        public string ModelName { get; internal set; }

        /// <summary>
        /// Scenario name of the execution
        /// </summary>
        public string Scenario { get; internal set; }

        /// <summary>
        /// Id of the simulation.
        /// </summary>
        public int SimulationId { get; internal set; }

        /// <summary>
        /// Name of the simulation.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Type of hind-cast simulation. Absolute time.
        /// </summary>
        public DateTime ForecastTime { get; internal set; }
        /// <summary>
        /// Time Span of the actual simulation (0 if not a forecast).
        /// </summary>
        public TimeSpan Forecast { get; internal set; }
        /// <summary>
        /// Time Span of the hind-cast upon forecast time simulation (0 if not a hindcast).
        /// </summary>
        public TimeSpan Hindcast { get; internal set; }

        /// <summary>
        /// Start of execution
        /// </summary>
        public DateTime SystemStartTime { get; internal set; }

        /// <summary>
        /// End of execution
        /// </summary>
        public DateTime? SystemEndTime { get; internal set; }

        /// <summary>
        /// Status request
        /// </summary>
        public string IconColor { get; internal set; }

        /// <summary>
        /// Status request
        /// </summary>
        public string IconClass { get; internal set; }

        /// <summary>
        /// Status request
        /// </summary>
        public string StatusForExport { get; internal set; }
    }
}
