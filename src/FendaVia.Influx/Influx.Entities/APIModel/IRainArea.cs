namespace FendaVia.Influx.Entities.APIModel
{
    /// <summary>
    /// An area that receives rain: the rain of its gauges or radar is aggregated on it (rain indicators, rain
    /// hierarchy, rain settings).
    /// </summary>
    public interface IRainArea : IInfluxEntity
    {
    }
}
