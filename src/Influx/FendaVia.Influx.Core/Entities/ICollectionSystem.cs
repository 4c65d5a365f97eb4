/*
 * Collection-system entity exposing its weather context and its global control state.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities;

public interface ICollectionSystem : IEntityBase
{
    IWeatherContext WeatherContext { get; }
    IGlobalControlState GlobalControlState { get; }
}
