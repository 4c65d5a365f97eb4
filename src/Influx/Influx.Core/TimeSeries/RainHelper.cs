/*
 * Builds fixed-step rain series: RainAccumulation sums samples into each timeStep bucket between
 * startTime and endTime and fills empty buckets with 0, and RainIntensity rescales those sums to
 * an hourly rate.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

public static class RainHelper
{
    public static DataSample<double>[] RainAccumulation(DateTime startTime, DateTime endTime, TimeSpan timeStep, IList<DataSample<double>> dataSamples)
    {
        var replacedDataSamples = InfluxDataSampleHelper.AggregateDataSamples<double>(startTime, endTime, timeStep, AggregationFunction.Sum, dataSamples);
        var dataSamplesDealed = InfluxDataSampleHelper.ReplaceMissing<double>(replacedDataSamples, 0);

        return dataSamplesDealed;
    }

    public static DataSample<double>[] RainIntensity(DateTime startTime, DateTime endTime, TimeSpan timeStep, IList<DataSample<double>> dataSamples)
    {
        // Hourly factor: a 5-minute step gives 3600 / 300 = 12, so 0.5 in a bucket becomes 6.
        var ratio = 3600 / timeStep.TotalSeconds;

        return [.. from s in RainAccumulation(startTime, endTime, timeStep, dataSamples)
           select InfluxDataSampleHelper.CreateRaw<double>(s.Time, s.Value * ratio, isValid: true, quality: DataSampleQuality.NotEvaluated)];
    }
}
