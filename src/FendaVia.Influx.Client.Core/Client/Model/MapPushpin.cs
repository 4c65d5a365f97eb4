/*
 * Pushpin status levels, with explicit values that rise from None at 0 to Critical at 3.
 */
namespace FendaVia.Influx.Client
{
    public enum MapPushpinStatus
    {
        None = 0,
        Normal = 1,
        Warning = 2,
        Critical = 3
    }
}
