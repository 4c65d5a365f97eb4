/*
 * Weather context entity exposing a precipitation context time series.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities;

public interface IWeatherContext : IEntityBase
{
    ScalarTimeSeries PrecipitationContextTimeSeries { get; }
}
