#region Using Directives

using System;
using FendaVia.Influx.Execution;


#endregion

namespace FendaVia.Influx.OfflineSimulation
{
    /// <summary>
    ///     Describes a context that can perform an offline simulation.
    /// </summary>
    /// <remarks>
    ///     This context provides a service provider that allow services acoording to used hydraulics provider. It also offer
    ///     simulation progress capabilities (i.e report process on or off line).
    /// </remarks>
    public interface IOfflineSimulationExecutionContext : IInfluxTaskExecutionContext
    {
        /// <summary>
        ///     Gets a value indicating whether simulation should be done with a single step (i.e ) or with a full simulation
        ///     period.
        /// </summary>
        bool SingleStepMode { get; }

        TimeSpan TimeStep { get; }

        /// <summary>
        /// Kept apart from StartTime, matching IOfflineSimulationManager, which returns the
        /// simulation period both with and without initialization.
        /// </summary>
        DateTime InitializationStartTime { get; }
        DateTime StartTime { get; }
        DateTime EndTime { get; }
    }
}
