namespace FendaVia.Influx
{
    /// <summary>
    /// An area of the network (catchment, geographic area...): an Influx entity under which the hierarchies place the
    /// entities it holds, and whose attached properties give its event workflow and steady flow settings.
    /// </summary>
    public interface IArea : IInfluxEntity
    {
    }
}
