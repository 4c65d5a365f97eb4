/*
 * Base Influx entity: a settable parent, attached-property lookup by type, and scalar time series
 * fetched by tag name.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx
{
    public interface IInfluxEntity : IEntityBase
    {
        EntityBase Parent { get; set; }

        T GetAttachedProperty<T>() 
            where T : AttachedProperty;

        Em2s.TimeSeries.ScalarTimeSeries GetAttachedScalarTimeSeries(string tagname);
    }
}
