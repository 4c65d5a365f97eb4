/*
 * Declares the registration of an observed scalar series paired with a modeled one, and a query
 * that returns CombinedTimeSeries<double> items for a CombinedTimeSeriesQueryContext.
 */
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;

namespace FendaVia.Influx.TimeSeries
{
    public interface ICombinedTimesSeriesRegistrationService
    {
        void Register(ScalarTimeSeries observedTimeSeries, ScalarTimeSeries modeledTimeSeries);
        IReadOnlyCollection<CombinedTimeSeries<double>> GetCombinedTimeSeries(CombinedTimeSeriesQueryContext context);
    }
}
