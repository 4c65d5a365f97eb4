/*
 * Splits data samples at a forecast time and scales raw connector values. Samples at or before the
 * forecast time are saved as ordinary data samples, and later ones as a forecast stamped with that
 * time. Each save call is made only for a non-empty group. ScaleAndSaveDataSamples converts units
 * and applies scale and offset, then reuses that split. ValueConversion applies the same
 * arithmetic to a single value.
 */
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Em2s.TimeSeries;

public static class TimeSeriesSourceExtension
{
    public static void SaveDataSamples<T>(
        this TimeSeriesSource<T> source,
        IEnumerable<DataSample<T>> values,
        DateTime forecastTime)
    {
        // values is enumerated twice, once per filter, and a sample exactly at forecastTime counts
        // as observed. With a forecast time of 12:00, samples at 11:00 and 12:00 are saved
        // directly and one at 13:00 goes into the forecast.
        List<DataSample<T>> considerValues = values.Where(ds => ds.Time <= forecastTime).ToList();
        List<DataSample<T>> forecastDataSamples = values.Where(ds => ds.Time > forecastTime).ToList();

        if (considerValues.Count > 0)
            source.SaveDataSamples(considerValues);

        if (forecastDataSamples.Count > 0)
        {
            ForecastDataSamples<T> forecastDataSamplesToSave =
                new ForecastDataSamples<T>(new Forecast(forecastTime), forecastDataSamples);

            source.SaveForecastDataSamples(forecastDataSamplesToSave);
        }
    }

    public static async Task<IReadOnlyList<SavedDataSample<T>>> SaveDataSamplesAsync<T>(
        this TimeSeriesSource<T> source,
        IEnumerable<DataSample<T>> values,
        DateTime forecastTime)
    {
        // The result lists the saved observed samples first and the forecast ones after them, not
        // in the input order.
        List<SavedDataSample<T>> finalSamples = new List<SavedDataSample<T>>();

        List<DataSample<T>> considerValues = values.Where(ds => ds.Time <= forecastTime).ToList();
        List<DataSample<T>> forecastDataSamples = values.Where(ds => ds.Time > forecastTime).ToList();

        if (considerValues.Count > 0)
            finalSamples.AddRange(await source.SaveDataSamplesAsync(considerValues));

        if (forecastDataSamples.Count > 0)
        {
            ForecastDataSamples<T> forecastDataSamplesToSave =
                new ForecastDataSamples<T>(new Forecast(forecastTime), forecastDataSamples);

            finalSamples.AddRange(await source.SaveForecastDataSamplesAsync(forecastDataSamplesToSave));
        }

        return finalSamples.ToReadOnlyCollection();
    }

    public static void ScaleAndSaveDataSamples(this
        InfluxTimeSeriesDataConnectorSource<double> source,
        IEnumerable<DataSample<double>> dataSamples, DateTime forecastTime)
    {
        List<DataSampleBuilder<double>> scaledDataSamples = dataSamples.Select(d => new DataSampleBuilder<double>(d))
            .ToList();

        // Unit conversion runs before scaling, and only when both the connector unit and the
        // series quantity unit exist. For example, a converted value of 2 with scale 10 and offset
        // 1 becomes 2 * 10 + 1 = 21.
        scaledDataSamples.ForEach(v =>
        {
            if (source.DataUnit != null && source.TimeSeries.Quantity?.Unit != null)
            {
                v.Value = source.DataUnit.ConvertTo(v.Value, source.TimeSeries.Quantity.Unit);
            }

            v.Value = v.Value * source.DataScale + source.DataOffset;
        });

        List<DataSample<double>> finalValues = scaledDataSamples.Select(d => d.Build()).ToList();

        SaveDataSamples(source, finalValues, forecastTime);
    }

    public static double ValueConversion(this
        InfluxTimeSeriesDataConnectorSource<double> source, double value)
    {
        ValidationHelper.IsNotNull(source);

        if (source.DataUnit != null && source.TimeSeries.Quantity?.Unit != null)
        {
            value = source.DataUnit.ConvertTo(value, source.TimeSeries.Quantity.Unit);
        }

        return value * source.DataScale + source.DataOffset;
    }

    public static IReadOnlyList<SavedDataSample<T>> SaveForecastDataSamples<T>(
        this TimeSeriesSource<T> source,
        ForecastDataSamples<T> forecastDataSamples)
    {
        // Blocks the calling thread until the asynchronous save completes, then returns its
        // result.
        return source.SaveForecastDataSamplesAsync(forecastDataSamples).GetAwaiter().GetResult();
    }
}
