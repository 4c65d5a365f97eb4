/*
 * Pairs a data sample with its forecast, copying the sample's time, value and status, and keeping
 * the sample's updated time as the arrival time.
 */
using System;

namespace FendaVia.Em2s.TimeSeries.ForecastData
{
    public sealed class ForecastDataSample<TValue> : DataSample<TValue>, IForecastDataSample
    {
        public ForecastDataSample(Forecast forecast, DataSample<TValue> sample) : base(sample.Time, sample.Value, sample.Status)
        {
            Forecast = forecast;
            ArrivalTime = sample.UpdatedTime;
        }

        public Forecast Forecast { get; }
        public DateTime ArrivalTime { get; }
    }
}
