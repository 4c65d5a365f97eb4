/*
 * Defines combinable query flags. Tags is 2 and Status is 4, so both together give 6, and Empty is
 * 0.
 */
using System;

namespace FendaVia.Influx.TimeSeries
{
    [Flags]
    public enum TimeSeriesExtensionQueryFlags
    {
        Empty = 0,
        Tags = 1 << 1,
        Status = 1 << 2
    }
}
