using System;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// The <see cref="InfluxAsyncQueryOptions"/> captured by <see cref="InfluxAsyncQueryOptions.Capture"/>; disposing
    /// the scope gives the captured options back.
    /// </summary>
    public sealed class InfluxAsyncQueryOptionsScope : IDisposable
    {
        private readonly int? simulationId;
        private readonly DataFilteringOptions dataFilteringOptions;
        private bool disposed;

        internal InfluxAsyncQueryOptionsScope(int? simulationId, DataFilteringOptions dataFilteringOptions)
        {
            this.simulationId = simulationId;
            this.dataFilteringOptions = dataFilteringOptions;
        }

        /// <summary>
        /// Gets the simulation id captured.
        /// </summary>
        public int? SimulationId => simulationId;

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            InfluxAsyncQueryOptions.Restore(simulationId, dataFilteringOptions);
        }
    }
}
