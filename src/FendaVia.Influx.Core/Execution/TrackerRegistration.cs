/*
 * Immutable registration of one owner: the series it depends on and whether forecast changes
 * should reach them, copied into each tracker built for that owner.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    internal class TrackerRegistration
    {
        #region Constructors

        public TrackerRegistration(Guid ownerId, TimeSeriesBase[] timeSeries, bool includeForecast)
        {
            OwnerId = ownerId;
            TimeSeries = timeSeries;
            IncludeForecast = includeForecast;
        }

        #endregion Constructors

        #region Properties

        public Guid OwnerId { get; }

        public TimeSeriesBase[] TimeSeries { get; }

        public bool IncludeForecast { get; }

        #endregion Properties
    }
}
