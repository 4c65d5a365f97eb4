namespace FendaVia.Influx.TimeSeries
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using FendaVia.Em2s;
   using FendaVia.Em2s.TimeSeries;

   public static class ScalarMathMethods
   {
      /// <summary>
      /// Population standard deviation: it divides by the count, not by count minus one. For 2 and
      /// 4 the mean is 3, the squared deviations sum to 2, and the result is sqrt(2 / 2) = 1.
      /// </summary>
      public static double StandardDeviation(IEnumerable<double> inputValues)
      {
         // The input is enumerated several times here and below, so it must yield the same values
         // on every pass.
         if (inputValues == null || inputValues.Count() == 0)
         {
            throw new InvalidOperationException(TimeSeriesResources.EnumerableCannotBeZero);
         }

         var avg = inputValues.Average();
         var sum = 0.0;
         foreach (var v in inputValues)
         {
            sum += (v - avg) * (v - avg);
         }

         return Math.Sqrt(sum / inputValues.Count());
      }

      public static double Percentile(IEnumerable<DataSample<double>> dataSamples, double percentileThreshold)
      {
         ValidationHelper.IsBetween<double>(percentileThreshold, 0, 1);
         
         double[] orderedValues = dataSamples.Select(d => d.Value).OrderBy(v => v).ToArray();
         // The threshold is a fraction, not a percentage. For 10, 20, 30, 40 and 0.5, rank = 1.5,
         // so the result is 20 * 0.5 + 30 * 0.5 = 25.
         double rank = percentileThreshold * (orderedValues.Length - 1);
         int truncatedRank = Convert.ToInt32(Math.Floor(rank));
         double result;
         double decimalFraction = rank - truncatedRank;
         // At threshold 1 the rank falls on the last index, which has no upper neighbour to
         // interpolate with.
         if (truncatedRank + 1 < orderedValues.Length)
         {
            result = orderedValues[truncatedRank] * (1 - decimalFraction) + orderedValues[truncatedRank + 1] * decimalFraction;
         }
         else
         {
            result = orderedValues[truncatedRank];
         }

         return result;
      }


      public static double Median(IEnumerable<double> inputValues)
      {
         if (inputValues == null || inputValues.Count() == 0)
         {
            throw new InvalidOperationException(TimeSeriesResources.EnumerableCannotBeZero);
         }

         var orderedValues = inputValues.OrderBy(a => a).ToArray();
         if (orderedValues.Length == 1)
         {
            return orderedValues[0];
         }

         // For 1, 3, 5, 7 the middle index is 2, so the median is (3 + 5) / 2 = 4.
         if (orderedValues.Length % 2 == 0)
         {
            var mediumNumberIndex = Convert.ToInt32(orderedValues.Length / 2);
            var v1 = orderedValues[mediumNumberIndex - 1];
            var v2 = orderedValues[mediumNumberIndex];

            return (v1 + v2) / 2;
         }

         // An odd count takes the middle element, so 1, 3, 5 gives index 1 and the value 3.
         return orderedValues[((orderedValues.Length - 1) / 2)];
      }

      public static double ZeroPercentage(IEnumerable<double> inputValues)
      {
         if (inputValues == null || inputValues.Count() == 0)
         {
            throw new InvalidOperationException(TimeSeriesResources.EnumerableCannotBeZero);
         }

         // Returns a fraction between 0 and 1, not a percentage, and the cast avoids integer
         // division. For 0, 5, 0, 2 the result is 0.5.
         return inputValues.Count(e => e == 0) / (double)inputValues.Count();
      }

      public static double? Integral(this DateTime startTime, DateTime endTime, IEnumerable<DataSample<double>> dataSamples, TimeSpan continuityThreshold = default(TimeSpan), IntegralOrder order = IntegralOrder.Rectangle, bool forceCompute = true)
      {
         ValidationHelper.IsGreaterThan(endTime, startTime);

         return IntegralMathMethod.Compute(startTime, endTime, dataSamples, continuityThreshold, order, forceCompute);
      }

      /// <summary>
      /// Time-weighted mean: the rectangle-order integral divided by the period length in seconds.
      /// An integral of 600 over 60 s gives 10.
      /// </summary>
      public static double? WeightedMean(DateTime startTime, DateTime endTime, IEnumerable<DataSample<double>> dataSamples)
      {
         ValidationHelper.IsGreaterThan(endTime, startTime);
         ValidationHelper.IsNotNull(dataSamples);

         var validSamples = dataSamples.Where(d => d.IsNotMissing()).ToList();

         if (validSamples.Count == 0)
         {
            return null;
         }

         // A single sample needs no integration, so its value is returned as is.
         if (validSamples.Count == 1)
         {
            return validSamples[0].Value; // Returned weighted mean is simply the single valid sample
         }

         var i = Integral(startTime, endTime, validSamples);
         if (i.HasValue)
         {
            var d = endTime - startTime;
         
            return i.Value / d.TotalSeconds;
         }

         return null;
      }

      /// <summary>
      /// Net change across the period: the last bound sample value minus the first. Samples are
      /// bound with trapezoidal order and forceCompute off, and fewer than two bound samples give
      /// null.
      /// </summary>
      public static double? Variation(DateTime startTime, DateTime endTime, DataSample<double>[] dataSamples)
      {
         ValidationHelper.IsGreaterThan(endTime, startTime);
         
         if (dataSamples.Length == 0)
         {
            return null;
         }

         var context = new ComputationContext(startTime, endTime, IntegralOrder.Trapezis, false);
         var boundDataSamples = IntegralMathMethod.BindSamplesToComputationPeriod(context, dataSamples);
         
         if (boundDataSamples.Length >= 2)
         {
            return boundDataSamples[boundDataSamples.Length - 1].Value - boundDataSamples[0].Value;
         }

         return null;
      }

      /// <summary>
      /// Computes the total duration of the given signal during the period of time indicated by the startTime and endTime parameters.
      /// Data samples without 'Good' or 'Uncertain' quality are ignored when computing signal duration.
      /// </summary>
      /// <param name="startTime">The start time of the period of time to cover (included).</param>
      /// <param name="endTime">The end time of the period of time to cover (excluded).</param>
      /// <param name="dataSamples">The samples, must be sorted by increasing time.</param>
      /// <param name="signalValue">The value the method has to compute the duration of.</param>
      /// <returns>The total duration during which the signal value is active during the given period of time.</returns>
      public static TimeSpan DurationOfSignal(DateTime startTime, DateTime endTime, DataSample<double>[] dataSamples, double signalValue)
      {
         ValidationHelper.IsNotNull(dataSamples);
         ValidationHelper.AllItemsAreNotNull(dataSamples);
         ValidationHelper.IsGreaterThan(endTime, startTime);

         var duration = TimeSpan.Zero;
         var filteredSortedSamples = dataSamples.Where(d => d.IsNotMissing()).ToList();
         if (filteredSortedSamples.Count == 0)
         {
            return duration;
         }

         // Relies on the samples being sorted, so this is the value in force at startTime. With no
         // sample at or before startTime the starting state is unknown and zero is returned, even
         // if later samples match.
         var previousSample = filteredSortedSamples.LastOrDefault(d => d.Time <= startTime);
         if (previousSample == null)
         {
            return duration; // Cannot compute the signal duration.
         }

         // Ensures the computation is made from 'startTime'.
         if (previousSample.Time != startTime)
         {
            // A synthetic sample at startTime carries the earlier value, so time before startTime
            // is not counted.
            previousSample = InfluxDataSampleHelper.CreateRaw(startTime, previousSample.Value, true, DataSampleQuality.Good);
         }

         // Each interval counts toward the value of the sample at its start. From 0 to 10 s,
         // samples (0 s, 1), (4 s, 0), (7 s, 1) with signal 1 give 4 s + 3 s = 7 s. A sample
         // exactly at startTime adds a zero-length interval.
         foreach (var currentSample in filteredSortedSamples.Where(e => e.Time >= startTime && e.Time < endTime))
         {
            if (previousSample.Value == signalValue)
            {
               duration = duration.Add(currentSample.Time.Subtract(previousSample.Time));
            }

            previousSample = currentSample;
         }

         // The last sample is repeated until 'endTime'.
         if (previousSample.Value == signalValue && previousSample.Time < endTime)
         {
            duration = duration.Add(endTime.Subtract(previousSample.Time));
         }

         return duration;
      }

      /// <summary>
      /// Computes the number of signal's rising edges,
      /// e.g. transitions from a value different than <code>signalValue</code> to a valid value equal to <code>signalValue</code>,
      /// during the period of time indicated by the startTime and endTime parameters.
      /// A rising edge is counted at the beginning of the period given all data samples with 'Good' or 'Uncertain' quality equal to <code>signalValue</code> at that time.
      /// Data samples without 'Good' or 'Uncertain' quality are ignored when computing signal rising edges.
      /// </summary>
      /// <param name="startTime">The start time of the period of time to cover (included).</param>
      /// <param name="endTime">The end time of the period of time to cover (excluded).</param>
      /// <param name="dataSamples">The samples, must be sorted by increasing time.</param>
      /// <param name="signalValue">The signal value whose rising edges are counted.</param>
      public static double CountRiseOfSignal(DateTime startTime, DateTime endTime, DataSample<double>[] dataSamples, double signalValue)
      {
         ValidationHelper.IsNotNull(dataSamples);
         ValidationHelper.AllItemsAreNotNull(dataSamples);
         ValidationHelper.IsGreaterThan(endTime, startTime);

         var riseCount = 0;
         var filteredSortedSamples = dataSamples.Where(d => d.IsNotMissing()).ToList();
         if (filteredSortedSamples.Count == 0)
         {
            return riseCount;
         }

         // A rise at the start is counted only when a sample with the signal value lies exactly at
         // startTime.
         var previousSample = filteredSortedSamples.LastOrDefault(d => d.Time <= startTime);
         if (previousSample != null)
         {
            if (previousSample.Value == signalValue && previousSample.Time == startTime)
            {
               riseCount++;
            }
         }

         // The loop starts strictly after startTime, so the sample at startTime is not counted
         // twice. Consecutive matching samples count once. With no earlier sample, a first match
         // is not counted. From 0 s, samples (0 s, 1), (2 s, 0), (5 s, 1), (6 s, 1) with signal 1
         // give 2.
         foreach (var currentSample in filteredSortedSamples.Where(e => e.Time > startTime && e.Time < endTime))
         {
            if (currentSample.Value == signalValue)
            {
               if (previousSample != null && previousSample.Value != currentSample.Value)
               {
                  riseCount++;
               }
            }

            previousSample = currentSample;
         }

         return riseCount;
      }
   }
}
