/*
 * Describes an instance record that pairs a settable integer Id with the Guid of a time series.
 */
using System;

namespace FendaVia.Influx.TimeSeries
{
    public interface ITimeSeriesInstance
    {
        int Id { get; set; }
        Guid TimeSeriesId { get; set; }
    }
}
