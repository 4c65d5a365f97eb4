/*
 * Builds compute dispatchers that all share the tracker manager and compute manager given to the
 * constructor. Every overload funnels into the one taking a logger, name, delete flag and
 * container, filling in defaults: delete flag false, container null, and an empty name when none
 * is given. Each call returns a new dispatcher. The logger argument is accepted by the overloads
 * but is not handed to the dispatcher.
 */
using System;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <inheritdoc cref="IComputeDispatcherFactory" />
    public class ComputeDispatcherFactory : IComputeDispatcherFactory, IComputeDispatcherSessionFactory
    {
        private readonly IComputeManager computeManager;
        private readonly ITimeSeriesTrackerManager trackerManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputeDispatcherFactory" /> class.
        /// </summary>
        /// <param name="trackerManager">tracker manager</param>
        /// <param name="computeManager">compute manager.</param>
        public ComputeDispatcherFactory(ITimeSeriesTrackerManager trackerManager, IComputeManager computeManager)
        {
            this.trackerManager = trackerManager;
            this.computeManager = computeManager;
        }

        /// <inheritdoc />
        public IComputeDispatcher Create(ILogger logger, string computationName, bool deleteExistingDataSamples,TimeSeriesDataContainer timeSeriesDataContainer = null)
        {
            // The dispatcher reads the shared static compute options and real-time flag when
            // constructed, so options set afterwards only affect dispatchers created later.
            return new ComputeDispatcher(this.computeManager, this.trackerManager, deleteExistingDataSamples, computationName, timeSeriesDataContainer);
        }

        /// <inheritdoc />
        public IComputeDispatcher Create(ILogger logger, string computationName, TimeSeriesDataContainer timeSeriesDataContainer = null)
        {
            return this.Create(logger, computationName, false,timeSeriesDataContainer);
        }

        /// <inheritdoc />
        public IComputeDispatcher Create(string computationName)
        {
            // Resolves to the logger-and-name overload with a null logger, so existing samples are
            // kept and no container is set.
            return this.Create(null, computationName);
        }

        /// <inheritdoc />
        public IComputeDispatcher Create(string computationName, bool deleteExistingDataSamples)
        {
            return this.Create(null, computationName, deleteExistingDataSamples);
        }

        /// <inheritdoc />
        public IComputeDispatcher Create(ILogger logger, bool deleteExistingDataSamples, TimeSeriesDataContainer timeSeriesDataContainer = null)
        {
            // Passes an empty string rather than null as the computation name.
            return this.Create(logger, String.Empty, deleteExistingDataSamples,timeSeriesDataContainer);
        }
    }
}
