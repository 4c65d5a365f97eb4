/*
 * Lowercase color-name string constants for chart series, internal to this assembly; the member
 * Bule holds blue.
 */
namespace FendaVia.Influx.Client
{
    internal static class ChartSerieColor
    {
        public const string Green = "green";
        public const string Red = "red";
        public const string Orange = "orange";
        public const string Bule = "blue";
        public const string Purple = "purple";
        public const string Darkblue = "darkblue";
        public const string Lightblue = "lightblue";
        public const string Gray = "gray";
    }
}
