using System;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;


namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Contains helper methods to handle the precipitation weather item.
    /// </summary>
    public static class WeatherParser
    {
        /// <summary>
        /// Parses the specified weather state to an integer.
        /// </summary>
        /// <param name="value">The weather state.</param>
        /// <returns>The weather state value.</returns>
        public static int ToInt(WeatherState value)
        {
            return (int)value;
        }

        /// <summary>
        /// Parses the specified value to a weather state.
        /// </summary>
        /// <param name="value">The value to parse.</param>
        /// <returns>The weather state.</returns>
        public static WeatherState ToWeather(int value)
        {
            // Any integer is accepted; a value with no matching WeatherState member is returned
            // unchanged, with no exception.
            return (WeatherState)value;
        }

        /// <summary>
        /// Parses the specified data sample to a weather state.
        /// </summary>
        /// <param name="dataSample">The data sample to parse.</param>
        /// <returns>The weather state.</returns>
        public static WeatherState ToWeather(DataSample<double> dataSample)
        {
            // Missing samples map to Unknow before their value is read.
            if (dataSample.IsMissing)
            {
                return WeatherState.Unknow;
            }

            // Convert.ToInt32 rounds to the nearest integer, ties to even, so 2.5 becomes 2 and
            // 3.5 becomes 4. It throws for NaN or values outside the int range.
            return ToWeather(Convert.ToInt32(dataSample.Value));
        }
    }
}
