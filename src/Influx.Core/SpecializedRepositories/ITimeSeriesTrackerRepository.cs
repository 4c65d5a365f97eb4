/*
 * Declares storage for time series data tracker records. It reads all stored records and saves a
 * batch of changes.
 */
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;

namespace FendaVia.Influx.SpecializedRepositories
{
    public interface ITimeSeriesTrackerRepository
    {
        IEnumerable<TimeSeriesDataTrackerDatabase> GetValues();
        void Save(IEnumerable<TimeSeriesDataTrackerDatabase> changes);
    }
}
