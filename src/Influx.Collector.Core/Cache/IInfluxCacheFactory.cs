/*
 * Creates a cache of double samples over a given time series manager.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    public interface IInfluxCacheFactory
    {
        IDataSampleCacheService<double> CreateObservedDoubleCache(ITimeSeriesManager timeSeriesManager);
    }
}
