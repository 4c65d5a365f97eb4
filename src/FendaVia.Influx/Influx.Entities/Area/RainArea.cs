/*
 * An empty abstract base that joins the base RainArea type with the IRainArea interface.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.APIModel;

namespace FendaVia.Influx.Entities
{
    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class RainArea : FendaVia.Influx.RainArea, IRainArea
    {
    }
}
