using System.Threading;

namespace FendaVia.Influx
{
    /// <summary>
    /// The offline simulation the current work runs in, if any: while <see cref="UseOffLineOptions"/> is set and a
    /// provider is given, the time-series reads of <see cref="TimeSeriesExtensionAsync"/> are answered by the
    /// <see cref="OfflineSimulationProvider"/> (the simulation's own data) instead of the stored data. Both flow with
    /// the asynchronous calls, so each simulation run sees its own.
    /// </summary>
    public static class TimeSeriesOfflineSimulationContext
    {
        /// <summary>
        /// AsyncLocal values flow into the asynchronous calls started after they are set. A value
        /// set inside such a call does not flow back to its caller. Unset values read as false and
        /// null.
        /// </summary>
        private static readonly AsyncLocal<bool> CurrentUseOffLineOptions = new AsyncLocal<bool>();
        private static readonly AsyncLocal<ITimeSeriesOfflineSimulationProvider> CurrentProvider = new AsyncLocal<ITimeSeriesOfflineSimulationProvider>();

        /// <summary>
        /// Gets or sets whether the reads of the current work go to the offline simulation provider.
        /// </summary>
        public static bool UseOffLineOptions
        {
            get => CurrentUseOffLineOptions.Value;
            set => CurrentUseOffLineOptions.Value = value;
        }

        /// <summary>
        /// Gets or sets the provider of the offline simulation's data for the current work.
        /// </summary>
        public static ITimeSeriesOfflineSimulationProvider OfflineSimulationProvider
        {
            get => CurrentProvider.Value;
            set => CurrentProvider.Value = value;
        }
    }
}
