/*
 * Returns the threshold color-scale definition for a time series chosen by name.
 */
namespace FendaVia.Influx.Entities;

public interface IThresholdColorScalable
{
    TimeSeriesThresholdColorScaleDefinition GetTimeSeriesThresholdColorScaleDefinition(string timeSeriesName);
}
