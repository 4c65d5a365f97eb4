/*
 * Builds a whole-day computation period: it checks the dates, floors the start to local midnight,
 * caps the end at now, stretches a partial past day to its end, and returns the interval in UTC.
 */
using FendaVia.Em2s;
using System;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    public static class DailyModelExtension
    {
        public static InfluxPeriodInterval GetComputationPeriod(this DateTime startDate, DateTime endDate)
        {
            // Parameter consistency verification
            endDate.IsValidInterval(startDate);

            // Set period bound
            var beginning = startDate.ToLocalTime().RoundToBeginningOfDay();
            var now = DateTime.UtcNow;

            // Cap the end date to current date
            if (endDate > now)
            {
                endDate = now;
            }

            // Automatically include the last incomplete day
            if (endDate.Date < now.Date && endDate.ToLocalTime().RoundToBeginningOfDay() != endDate.ToLocalTime())
            {
                // For example, an end at 14:00 on an earlier day moves to 14:00 the next day, so
                // flooring below yields that next midnight and the partial day is covered.
                endDate = endDate.AddDays(1);
            }

            var end = endDate.ToLocalTime().RoundToBeginningOfDay();

            return new InfluxPeriodInterval(beginning, end).ToUniversalTime();
        }
    }
}
