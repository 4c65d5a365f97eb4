/*
 * Client-side sample quality levels, numbered from Good 0 to Estimated 3.
 */
namespace FendaVia.Influx.Client
{
    public enum ClientDataSampleQuality
    {
        Good = 0,

        Bad = 1,

        Uncertain = 2,

        Estimated = 3
    }
}
