/*
 * Prepares sorted samples for integration by keeping those inside the window and adding the
 * nearest sample before the start and after the end when the context allows them. When a
 * continuity threshold is set, it also inserts missing samples wherever consecutive samples lie
 * farther apart than that threshold.
 */
using System.Collections.Generic;
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    internal static class Resampler
    {
		public static DataSample<double>[] Resample(ResamplingContext context, DataSample<double>[] samples)
		{
			ValidationHelper.IsNotNull(samples, null);
			ValidationHelper.IsNotNull(context, null);

			if(samples.Length == 0)
				return samples;

			// ajout, via le ContinuityThreshold, des samples de missing dans le cas où la continuité n'est pas assurée
			var resampled = new List<DataSample<double>>();

			// Both bounds are inclusive, and the outer neighbours from the context are put at the
			// ends so the caller can interpolate at StartTime and EndTime.
			var filtered = samples.Where(e => e.Time >= context.StartTime && e.Time <= context.EndTime).ToList();
			var sampleBeforeStartTime = context.GetFirstAvailableSampleOrDefault(samples);
			if(sampleBeforeStartTime != null)
				filtered.Insert(0, sampleBeforeStartTime);

			if(context.UseContinuityThreshold)
			{
				resampled.AddRange(ResampleWithMissingOnContinuityThreshold(context, filtered));
			}
			else
			{
				resampled.AddRange(filtered);
			}

			var lastSample = context.GetLastAvailableSampleOrDefault(samples);
			if(lastSample != null)
				resampled.Add(lastSample);

			return resampled.ToArray();
		}


		private static DataSample<double>[] ResampleWithMissingOnContinuityThreshold(ResamplingContext context, List<DataSample<double>> filteredSamples)
		{
			ValidationHelper.IsNotNull(filteredSamples, null);

			if(filteredSamples.Count == 0)
				return [.. filteredSamples];

			// ajout, via le ContinuityThreshold, des samples de missing dans le cas où la continuité n'est pas assurée
			var resampled = new List<DataSample<double>>();

			DataSample<double> lastSample = filteredSamples[0];
			foreach(DataSample<double> sample in filteredSamples.Skip(1))
			{
				resampled.Add(lastSample);

				// With a 1-minute threshold, samples at 10:01 and 10:05 gain a missing sample at
				// 10:02, so the integral holds the 10:01 value only until 10:02.
				if(sample.Time > lastSample.Time.Add(context.ContinuityThreshold))
				{
					DataSample<double> missingSample = InfluxDataSampleHelper.CreateMissing<double>(lastSample.Time + context.ContinuityThreshold);

					resampled.Add(missingSample);
				}

				lastSample = sample;
			}
			resampled.Add(lastSample);

			// A trailing gap longer than the threshold before EndTime also gets a missing sample,
			// placed one threshold after the last sample.
			if(lastSample.Time + context.ContinuityThreshold < context.EndTime)
				resampled.Add(InfluxDataSampleHelper.CreateMissing<double>(lastSample.Time + context.ContinuityThreshold));

			return resampled.ToArray();
		}
	}
}
