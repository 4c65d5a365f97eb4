using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// A sample to save in a scalar time series: its time (whole seconds) and its value (none: a missing sample).
    /// </summary>
    public class SaveDoubleSampleQuery
    {
        public TimeSeriesBase<double> TimeSeries { get; set; }

        public DateTime Time { get; set; }

        public double? Value { get; set; }
    }
}
