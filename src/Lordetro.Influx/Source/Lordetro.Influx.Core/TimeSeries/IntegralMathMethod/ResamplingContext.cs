using System;
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    public class ResamplingContext
    {
		#region Constructors

		public ResamplingContext(DateTime startTime, DateTime endTime, TimeSpan continuityThreshold)
		{
			StartTime = startTime;
			EndTime = endTime;
			ContinuityThreshold = continuityThreshold;
		}

		#endregion


		#region Public properties

		public DateTime StartTime { get; }
		public DateTime EndTime { get; }

		/// <summary>
		/// The continuity threshold.
		/// Used to replace time samples with the missing status when the measure is artificial
		/// Ex : you make a query from 10h to 11h with minute timebase and the resulting timeseries after the call of <see cref="ITimeSeriesMethod.Read(System.DateTime,System.DateTime)"/> has 2 samples
		/// 10h01 - 10h02 because a line conditions only returns changed values if you are not using a precise list of technical variable.
		/// Time threshold had been invented to replace this result by a timeseries like that : 10h01 - 10h02 - 10h03 (missing status) - ... - 10h59 (missing status) - 11h00 (missing status)
		/// </summary>
		public TimeSpan ContinuityThreshold { get; }

		/// <summary>
		/// A zero or negative threshold disables all gap handling.
		/// </summary>
		public bool UseContinuityThreshold => ContinuityThreshold.TotalSeconds > 0;

		#endregion


		#region Internal methods

		internal DataSample<double>? GetFirstAvailableSampleOrDefault(DataSample<double>[] samples)
		{
			ValidationHelper.IsNotNull(samples, null);

			// This takes the latest sample strictly before StartTime, relying on time order. With
			// a threshold, the sample is kept only if it still covers the start.
			DataSample<double>? dataSample = samples.LastOrDefault(sample => sample.Time < StartTime);

			if(!UseContinuityThreshold)
				return dataSample;

			return !IsSampleAvailableBeforeStartTime(dataSample) ? (DataSample<double>?)null : dataSample;
		}

		internal DataSample<double>? GetLastAvailableSampleOrDefault(DataSample<double>[] samples)
		{
			ValidationHelper.IsNotNull(samples, null);

			// This takes the earliest sample strictly after EndTime. With a threshold, it is kept
			// only if it lies before EndTime + threshold.
			var dataSample = samples.FirstOrDefault(sample => sample.Time > EndTime);

			if(!UseContinuityThreshold)
				return dataSample;

			return !IsSampleAvailableAfterEndTime(dataSample) ? null : dataSample;
		}

		#endregion


		#region Private methods

		private bool IsSampleAvailableBeforeStartTime(DataSample<double>? dataSample)
		{
			// Example: sample at 9:58, start at 10:00. A 5 min threshold gives 10:03 > 10:00, so
			// it is kept; a 1 min threshold drops it.
			DateTime? sampleDateWithContinuity = dataSample?.Time.Add(ContinuityThreshold);
			DateTime computationStartTime = StartTime;
			return (sampleDateWithContinuity.HasValue) && sampleDateWithContinuity > computationStartTime;
		}

		private bool IsSampleAvailableAfterEndTime(DataSample<double>? dataSample)
		{
			DateTime sampleDateWithContinuity = EndTime.Add(ContinuityThreshold);
			return (dataSample?.Time).HasValue && sampleDateWithContinuity > dataSample?.Time;
		}

		#endregion
	}
}
