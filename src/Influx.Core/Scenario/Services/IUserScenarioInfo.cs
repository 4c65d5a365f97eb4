using System;
using FendaVia.Influx.Simulation;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Scenario.Services
{
    /// <summary>
    ///     Contains info about an user simulation.
    /// </summary>
    public interface IUserScenarioInfo
    {
        /// <summary>
        /// Most members are init-only, so they can be assigned only during object initialization.
        /// StartTime and EndTime are get-only in this interface, so implementations provide them
        /// without an init accessor.
        /// </summary>
        string Name { get; init; }

        /// <summary>
        ///     Gets identifier of the simulation.
        /// </summary>
        int SimulationId { get; init; }

        /// <summary>
        ///     Gets the identifier of the scenario template associated with this simulation
        /// </summary>
        Guid TemplateId { get; init; }

        /// <summary>
        ///     Gets the name of the scenario template associated with this simulation
        /// </summary>
        string TemplateName { get; init; }

        /// <summary>
        ///     Gets the time of the forecast used by this simulation
        /// </summary>
        DateTime ForecastTime { get; init; }

        /// <summary>
        ///     Gets the start time used for this simulation
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        ///     Gets the end time used for this simulation
        /// </summary>
        DateTime EndTime { get; }

        /// <summary>
        ///     Gets the full name (firstname + lastname) or empty string of the user associated with this simulation
        /// </summary>
        string UserFullName { get; init; }

    }
}
