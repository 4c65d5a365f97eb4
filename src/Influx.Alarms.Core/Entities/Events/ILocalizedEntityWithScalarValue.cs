/*
 * Extends ILocalizableEntity with one read-only scalar time series per entity.
 */
using FendaVia.Em2s;
namespace FendaVia.Influx
{
    public interface ILocalizedEntityWithScalarValue : ILocalizableEntity
    {
        Em2s.TimeSeries.ScalarTimeSeries ScalarValueTimeSeries { get; }
    }
}
