/*
 * Bundles a time series, one of its inputs and the input data samples, so an interpolation method
 * can fetch that input's sample at a given time.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
   public class InterpolationMethodInputs<TValue>
   {
      private readonly TimeSeriesInputsDataSamples timeSeriesInputsDataSample;
      public InterpolationMethodInputs(TimeSeriesInputsDataSamples inputData, TimeSeriesBase<TValue> input, TimeSeriesBase<TValue> timeSeries)
      {
         this.timeSeriesInputsDataSample = inputData;
         this.TimeSeries = timeSeries;
         this.Input = input;
      }

      public TimeSeriesBase<TValue> Input { private set; get; }

      public TimeSeriesBase<TValue> TimeSeries { private set; get; }

      /// <summary>
      /// Looks up the sample of Input, not of TimeSeries, at the given time.
      /// </summary>
      public DataSample<TValue> GetInputData(System.DateTime time)
      {
         return timeSeriesInputsDataSample.Get(Input, time);
      }
   }
}
