using System;
using System.Collections.Generic;
using System.Linq;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
	/// <summary>
    /// Class Integral : Integral Math function
    /// </summary>
    public static class IntegralMathMethod
    {
		/// <summary>
		/// Computes the integral for a given time period.
		/// </summary>
		/// <param name="startTime">The start time.</param>
		/// <param name="endTime">The end time.</param>
		/// <param name="dataSamples">The samples.</param>
		/// <param name="continuityThreshold">The continuity threshold.</param>
		/// <param name="order">The order.</param>
		/// <param name="forceCompute">if set to <c>true</c> [force compute].</param>
		/// <returns></returns>
		public static double? Compute(DateTime startTime, DateTime endTime, IEnumerable<DataSample<double>> dataSamples, TimeSpan continuityThreshold = default, IntegralOrder order = IntegralOrder.Rectangle, bool forceCompute = true)
		{
			// STEP 1 : Remove the missing samples and sort the remaining ones by time
			DataSample<double>[] rawSamples = [.. dataSamples.Where(e => e.IsNotMissing()).OrderBy(e => e.Time)];

			// STEP 2 : Adding, when necessary, the missing samples at supposed begining and end of series
			DataSample<double>[] allSamples = Resampler.Resample(new ResamplingContext(startTime, endTime, continuityThreshold), rawSamples);

			// STEP 3 : Compute
			return Compute(new ComputationContext(startTime, endTime, order, forceCompute), allSamples);
		}

		internal static double? Compute(ComputationContext context, DataSample<double>[] samples)
		{
			// No samples, or none before EndTime, means there is nothing to integrate, so null
			// rather than 0.
			if(samples.Length == 0 || samples[0].Time >= context.EndTime)
				return null;

			// Without ForceCompute, any missing sample, including gap markers added by the
			// resampler, or no sample at or before StartTime, gives null.
			if(!context.ForceCompute && (samples.Any(sample => sample.IsMissing) || !samples.Any(sample => sample.Time <= context.StartTime)))
				return null;

			DataSample<double>[] computeSamples = BindSamplesToComputationPeriod(context, samples);

			return ComputeIntegral(context, computeSamples);
		}

		internal static DataSample<double>[] BindSamplesToComputationPeriod(ComputationContext context, DataSample<double>[] samples)
		{
			List<DataSample<double>> list = [.. samples];

			DataSample<double> firstSample = list[0];
			// A sample before StartTime is replaced by one at StartTime, so nothing before the
			// period is integrated. Trapezis example: 9:55 = 10 and 10:05 = 20 give 15 at 10:00.
			if(firstSample.Time < context.StartTime && !firstSample.IsMissing)
			{
				var value = firstSample.Value;
				if(list.Count > 1)
				{
					DataSample<double> nextSample = list[1];
					value = context.Computer.InterpolateAtTime(firstSample, nextSample, context.StartTime);
				}

				list.Remove(firstSample);
				list.Insert(0, InfluxDataSampleHelper.CreateRaw(context.StartTime, value, true, DataSampleQuality.Raw));
			}

			// This indexes with the original length. That stays valid because the step above
			// removes one sample and inserts one, keeping the count unchanged.
			DataSample<double> lastSample = list[samples.Length - 1];
			if(lastSample.Time > context.EndTime && samples.Length > 1)
			{
				DataSample<double> previousSample = list[samples.Length - 2];
				// If the sample before the end is missing, nothing is added at EndTime; the sample
				// past the end is dropped in both cases.
				if(!previousSample.IsMissing)
				{
					var value = context.Computer.InterpolateAtTime(previousSample, lastSample, context.EndTime);
					list.Add(InfluxDataSampleHelper.CreateRaw(context.EndTime, value, true, DataSampleQuality.Raw));
				}
				list.Remove(lastSample);
			}

			return list.ToArray();
		}

		private static double ComputeIntegral(ComputationContext context, DataSample<double>[] allSamples)
		{
			double result = 0;
			var cur = allSamples[0];

			// The first pass pairs allSamples[0] with itself over a zero period and adds nothing.
			// Non-empty input is guaranteed by the check in Compute.
			foreach(DataSample<double> next in allSamples)
			{
				// A missing sample opens a gap: the interval from it to the next sample is not
				// integrated.
				if(cur.IsMissing)
				{
					cur = next;
					continue;
				}

				TimeSpan integrationPeriod = (next.Time > context.EndTime ? context.EndTime : next.Time) - cur.Time;
				// An interval ending on a missing marker uses the current value at both ends, so
				// it holds flat up to the gap.
				var nextValue = next.IsMissing ? cur.Value : next.Value;
				result += context.Computer.Compute(cur.Value, nextValue, integrationPeriod);

				cur = next;
			}

			// The last non-missing sample is held flat to EndTime. Example: 4 at 10:58 with end
			// 11:00 adds 4 * 120 = 480.
			if(cur.Time < context.EndTime && !cur.IsMissing)
			{
				TimeSpan integrationPeriod = context.EndTime - cur.Time;
				result += context.Computer.Compute(cur.Value, cur.Value, integrationPeriod);
			}
			return result;
		}
	}
}
