using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities.APIModel;

namespace FendaVia.Influx.Entities
{
    public abstract class RainArea : FendaVia.Influx.RainArea, IRainArea
    {
    }
}
