/*
 * Looks up the series attached to a rain area under the fixed names "Raw Rain" and "WetWeather".
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    public static class RainExtensions
    {
        public static ScalarTimeSeries GetRawRainTimeSeries(this FendaVia.Influx.RainArea area)
        {
            return area.GetAttachedScalarTimeSeries("Raw Rain");
        }

        public static ScalarTimeSeries GetWeatherTimeSeries(this FendaVia.Influx.RainArea area)
        {
            return area.GetAttachedScalarTimeSeries("WetWeather");
        }
    }
}
