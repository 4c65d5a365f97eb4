/*
 * Async extension methods on TimeSeriesBase<T> that build instant and interval queries, send them
 * to the series, and reshape the results. They pad a range with a valid sample at its start or
 * end, join observed samples with samples from the latest forecast, and fill a range from several
 * overlapping forecasts. The public overloads mostly forward to four private helpers, passing a
 * nullable validity filter (null means no filter, true means valid only) and a set of option
 * flags, which AppendOptionsToQuery copies onto each query. Three of the helpers first check the
 * static TimeSeriesOfflineSimulationContext: when it is switched on and has a provider, the whole
 * call goes to that provider and no query is sent to the series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx
{
	public static class TimeSeriesExtensionAsync
	{
		/// <summary>
		/// Rounds the time to seconds and queries with no validity filter. A non-missing sample is
		/// returned at once. If a sample came back but is missing, it queries again for valid and
		/// for invalid samples and returns the non-missing one with the later Time. If neither is
		/// usable, or the first call returned null, the result is null.
		/// </summary>
		public static async Task<DataSample<T>> GetDataSampleAsync<T>(this TimeSeriesBase<T> timeSeries, DateTime time, DateTime? snapshotTime = null, CancellationToken cancellationToken = new CancellationToken())
		{
			var query = new InstantTimeSeriesQuery(DateTimeHelper.RoundToSeconds(time));
			query.SnapshotTime = snapshotTime;
			// This first call leaves IsValid unset, so the series applies no validity filter.
			var sample = await timeSeries.GetDataSampleAsync(query, cancellationToken).ConfigureAwait(false);
			if (DataSampleHelper.IsNotMissing(sample))
			{
				return sample;
			}

			// Retries happen only when the series returned a sample marked as missing; a null
			// first result goes straight to the final return null.
			if(sample != null)
			{
				// The same query object is reused for both calls, with IsValid switched between
				// them, so each call must finish before the flag changes; the sequential awaits
				// make sure of this.
				query.IsValid = true;
				var validSample = await timeSeries.GetDataSampleAsync(query, cancellationToken).ConfigureAwait(false);
				query.IsValid = false;
				var invalidSample = await timeSeries.GetDataSampleAsync(query, cancellationToken).ConfigureAwait(false);
				if (DataSampleHelper.IsNotMissing(validSample) && DataSampleHelper.IsNotMissing(invalidSample))
				{
					// The comparison is strict, so on equal times the invalid sample wins. For
					// example, valid at 10:00:00 and invalid at 10:00:05 returns the invalid one;
					// both at 10:00:00 also returns the invalid one.
					return (validSample.Time > invalidSample.Time) ? validSample : invalidSample;
				}

				if (DataSampleHelper.IsNotMissing(validSample))
				{
					return validSample;
				}

				if (DataSampleHelper.IsNotMissing(invalidSample))
				{
					return invalidSample;
				}
			}

			return null;
		}

		/// <summary>
		/// Rounds the time to seconds and asks only for a valid sample; a missing result becomes
		/// null. No cancellation token is passed to the series here.
		/// </summary>
		public static async Task<DataSample<T>> GetValidDataSampleAsync<T>(this TimeSeriesBase<T> timeSeries, DateTime time, DateTime? snapshotTime = null)
		{
			var query = new InstantTimeSeriesQuery(DateTimeHelper.RoundToSeconds(time));
			query.IsValid = true;
			query.SnapshotTime = snapshotTime;

			var instantResult = await timeSeries.GetDataSampleAsync(query).ConfigureAwait(false);
			if (DataSampleHelper.IsNotMissing(instantResult))
			{
				return instantResult;
			}

			return null;
		}

		/// <summary>
		/// Loads the range [start, end] with the chosen tag setting. If the range does not open
		/// with a usable sample exactly at start, it fetches a valid, non-missing sample for start
		/// and puts it in front. Times are used as given and are not rounded.
		/// </summary>
		public static async Task<DataSample<T>[]> GetDataSamplesWithPreviousValidAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime start,
			DateTime end,
			bool includeTags,
			CancellationToken cancellationToken,
			DateTime? snapshotTime = null)
		{
			var query = new IntervalTimeSeriesQuery(start, end);
			query.IncludeTags = includeTags;
			query.SnapshotTime = snapshotTime;

			var resultSamples = await timeSeries.GetDataSamplesAsync(query, cancellationToken).ConfigureAwait(false);
			// A List is needed so that a sample can be inserted at index 0.
			var samples = resultSamples.ToList();

			// if missing previous add it.
			if (!samples.Any() || samples[0].Time != start || DataSampleHelper.IsInvalidOrMissing(samples[0]))
			{
				var instantQuery = new InstantTimeSeriesQuery(start);
				instantQuery.IsValid = true;
				instantQuery.IsMissing = false;
				instantQuery.IncludeTags = includeTags;
				instantQuery.SnapshotTime = snapshotTime;

				var instantResult = await timeSeries.GetDataSampleAsync(instantQuery, cancellationToken).ConfigureAwait(false);
				// A null result leaves the interval samples unchanged, so the array may still lack
				// a start sample.
				if(instantResult != null)
				{
					samples.Insert(0, instantResult);
				}				
			}

			return samples.ToArray();
		}

		/// <summary>
		/// Same as the overload above, but IncludeTags is never set, so both queries use the query
		/// type's default for tags.
		/// </summary>
		public static async Task<DataSample<T>[]> GetDataSamplesWithPreviousValidAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime start,
			DateTime end,
			CancellationToken cancellationToken,
			DateTime? snapshotTime = null)
		{
			var query = new IntervalTimeSeriesQuery(start, end);
			query.SnapshotTime = snapshotTime;
			var resultSamples = await timeSeries.GetDataSamplesAsync(query, cancellationToken).ConfigureAwait(false);
			var samples = resultSamples.ToList();

			// if missing previous add it.
			if (!samples.Any() || samples[0].Time != start || DataSampleHelper.IsInvalidOrMissing(samples[0]))
			{
				var instantQuery = new InstantTimeSeriesQuery(start);
				instantQuery.IsValid = true;
				instantQuery.IsMissing = false;
				instantQuery.SnapshotTime = snapshotTime;

				var instantResult = await timeSeries.GetDataSampleAsync(instantQuery, cancellationToken).ConfigureAwait(false);
				if(instantResult != null)
				{
					samples.Insert(0, instantResult);
				}				
			}

			return samples.ToArray();
		}

		/// <summary>
		/// Runs the start padding above first. Then, if the last sample is absent, not exactly at
		/// end, or invalid or missing, it appends a valid, non-missing sample found with AfterTime
		/// set. The start padding must come first, because an empty interval result can already
		/// have gained a start sample before the end check runs.
		/// </summary>
		public static async Task<DataSample<T>[]> GetDataSamplesWithPreviousAndNextValidAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime start,
			DateTime end,
			bool includeTags,
			CancellationToken cancellationToken,
			DateTime? snapshotTime = null)
		{
			var result = await GetDataSamplesWithPreviousValidAsync(timeSeries, start, end, includeTags, cancellationToken, snapshotTime).ConfigureAwait(false);
			var samples = result.ToList();

			// if missing the last add it too.
			if (samples.Count == 0 || samples.Last().Time != end || DataSampleHelper.IsInvalidOrMissing(samples.Last()))
			{
				var instantQuery = new InstantTimeSeriesQuery(end);
				instantQuery.IsValid = true;
				instantQuery.IsMissing = false;
				// AfterTime makes this lookup search from end onward, unlike the start lookup,
				// which leaves it unset.
				instantQuery.AfterTime = true;
				instantQuery.IncludeTags = includeTags;
				instantQuery.SnapshotTime = snapshotTime;

				var instantResult = await timeSeries.GetDataSampleAsync(instantQuery, cancellationToken).ConfigureAwait(false);
				if(instantResult != null)
				{
					samples.Add(instantResult);
				}
				
			}

			return samples.ToArray();
		}

		/// <summary>
		/// Same as the overload above without a tag setting, so IncludeTags keeps its default on
		/// every query.
		/// </summary>
		public static async Task<DataSample<T>[]> GetDataSamplesWithPreviousAndNextValidAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime start,
			DateTime end,
			CancellationToken cancellationToken,
			DateTime? snapshotTime = null)
		{
			var result = await GetDataSamplesWithPreviousValidAsync(timeSeries, start, end, cancellationToken, snapshotTime).ConfigureAwait(false);
			var samples = result.ToList();

			// if missing the last add it too.
			if (samples.Count == 0 || samples.Last().Time != end || DataSampleHelper.IsInvalidOrMissing(samples.Last()))
			{
				var instantQuery = new InstantTimeSeriesQuery(end);
				instantQuery.IsValid = true;
				instantQuery.IsMissing = false;
				instantQuery.AfterTime = true;
				instantQuery.SnapshotTime = snapshotTime;

				var instantResult = await timeSeries.GetDataSampleAsync(instantQuery, cancellationToken).ConfigureAwait(false);
				if(instantResult != null)
				{
					samples.Add(instantResult);
				}
				
			}

			return samples.ToArray();
		}

		public static async Task<DataSample<T>[]> GetDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious = false,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			// A null validity means samples of any validity are returned, missing ones included.
			return await GetDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetValidDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious = false,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			// Passing true filters the query on validity and also drops missing samples afterward.
			return await GetDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, true, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime forecastTime,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			// Uses the whole range from UtcMinValueInSeconds to UtcMaxValueInSeconds, so every
			// sample of the forecast issued at forecastTime is returned.
			return await GetForecastDataSamplesUsingValidityAsync(timeSeries, DateTimeHelper.UtcMinValueInSeconds, DateTimeHelper.UtcMaxValueInSeconds, forecastTime, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetForecastDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, forecastTime, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetValidForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetForecastDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, forecastTime, true, options, snapshotTime).ConfigureAwait(false);
		}

		/// <summary>
		/// Does not need a forecast issued exactly at forecastTime; the private helper searches
		/// backward for the latest one over the full time range.
		/// </summary>
		public static async Task<DataSample<T>[]> GetLastForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime forecastTime,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetLastForecastDataSamplesUsingValidityAsync(timeSeries, DateTimeHelper.UtcMinValueInSeconds, DateTimeHelper.UtcMaxValueInSeconds, forecastTime, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetLastForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetLastForecastDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, forecastTime, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetValidLastForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetLastForecastDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, forecastTime, true, options, snapshotTime).ConfigureAwait(false);
		}

		/// <summary>
		/// Uses the one-day DefaultMaximumLookupPeriod and no multi-forecast filling, so when
		/// observations are old or absent the result can be empty.
		/// </summary>
		public static async Task<DataSample<T>[]> GetBestDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetBestDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, false, DefaultMaximumLookupPeriod, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetBestDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			bool loadMultipleForecasts,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetBestDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, loadMultipleForecasts, DefaultMaximumLookupPeriod, null, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetBestValidDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetBestDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, false, DefaultMaximumLookupPeriod, true, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetBestValidDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			bool loadMultipleForecasts,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetBestDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, loadMultipleForecasts, DefaultMaximumLookupPeriod, true, options, snapshotTime).ConfigureAwait(false);
		}

		public static async Task<DataSample<T>[]> GetBestValidDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			bool loadMultipleForecasts,
			TimeSpan maximumLookupPeriod,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			return await GetBestDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, loadMultipleForecasts, maximumLookupPeriod, true, options, snapshotTime).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns the issue Time of each forecast in the window, in the order the series gives
		/// them; GetLastForecastDataSamplesUsingValidityAsync takes the last element as the latest.
		/// </summary>
		public static async Task<DateTime[]> GetForecastTimesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime)
		{
			var forecasts = await timeSeries.GetForecastsAsync(
				new ForecastIntervalQuery(startTime, endTime)).ConfigureAwait(false);
			return forecasts.Select(f => f.Time).ToArray();
		}

		/// <summary>
		/// Valid observed samples from startTime up to forecastTime, followed by valid samples from
		/// the latest forecast that lie after the last observation. If no observed samples exist,
		/// only the forecast samples are returned.
		/// </summary>
		public static async Task<DataSample<T>[]> GetValidHindcastAndForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			bool inclurePrevious,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			// Clamps forecastTime into [startTime, endTime]. For example, a start of 00:00, an end
			// of 12:00 and a forecastTime of 15:00 become a forecastTime of 12:00, so observed
			// samples are taken from 00:00 to 12:00.
			if (forecastTime > endTime)
			{
				forecastTime = endTime;
			}
			else if (forecastTime < startTime)
			{
				forecastTime = startTime;
			}

			var hindcastSamples = await GetValidDataSamplesAsync(timeSeries, startTime, forecastTime, inclurePrevious, options, snapshotTime).ConfigureAwait(false);

			if (hindcastSamples.Length != 0)
			{
				var results = hindcastSamples.ToList();

				var lastObservedTime = hindcastSamples.Last().Time;
				var forecastSamples = await GetValidLastForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, options, snapshotTime).ConfigureAwait(false);
				// Strictly later times only, so a forecast sample that shares the last observed
				// timestamp never duplicates it.
				results.AddRange(forecastSamples.Where(d => d.Time > lastObservedTime));

				return results.ToArray();
			}
			else
			{
				return await GetValidLastForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, options, snapshotTime).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Same procedure as the valid version above, but with no validity filter on either the
		/// observed or the forecast part.
		/// </summary>
		public static async Task<DataSample<T>[]> GetHindcastAndForecastDataSamplesAsync<T>(
			this TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			bool inclurePrevious,
			TimeSeriesExtensionQueryFlags options = TimeSeriesExtensionQueryFlags.Empty,
			DateTime? snapshotTime = null)
		{
			if (forecastTime > endTime)
			{
				forecastTime = endTime;
			}
			else if (forecastTime < startTime)
			{
				forecastTime = startTime;
			}

			var hindcastSamples = await GetDataSamplesAsync(timeSeries, startTime, forecastTime, inclurePrevious, options, snapshotTime).ConfigureAwait(false);

			if (hindcastSamples.Length != 0)
			{
				var results = hindcastSamples.ToList();

				var lastObservedTime = hindcastSamples.Last().Time;
				var forecastSamples = await GetLastForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, options, snapshotTime).ConfigureAwait(false);
				results.AddRange(forecastSamples.Where(d => d.Time > lastObservedTime));

				return results.ToArray();
			}
			else
			{
				return await GetLastForecastDataSamplesAsync(timeSeries, startTime, endTime, forecastTime, options, snapshotTime).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Core interval read shared by the observed-value overloads. It rounds both ends to
		/// seconds, applies the options, and can put the sample for the rounded start in front when
		/// includePrevious is set and the range does not already open exactly at that time.
		/// </summary>
		private static async Task<DataSample<T>[]> GetDataSamplesUsingValidityAsync<T>(
			TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			bool? isValid,
			TimeSeriesExtensionQueryFlags options,
			DateTime? snapshotTime = null)
		{
			if(TimeSeriesOfflineSimulationContext.UseOffLineOptions  && TimeSeriesOfflineSimulationContext.OfflineSimulationProvider != null)
			{
				// With offline simulation on, the provider's result is returned as is, and none of
				// the rounding, filtering or prefix logic below runs.
				return await TimeSeriesOfflineSimulationContext.OfflineSimulationProvider.GetDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, isValid, options, snapshotTime);
			}

			var query = new IntervalTimeSeriesQuery(DateTimeHelper.RoundToSeconds(startTime), DateTimeHelper.RoundToSeconds(endTime));
			AppendOptionsToQuery(query, isValid, options);
			query.SnapshotTime = snapshotTime;

			var intervalResults = await timeSeries.GetDataSamplesAsync(query).ConfigureAwait(false);
			// A null result from the series becomes an empty array, so callers can read Length
			// without a null check.
			if (intervalResults == null)
			{
				return new DataSample<T>[0];
			}

			// Missing samples are dropped only when validity is true; with null they are kept.
			if (isValid ?? false)
			{
				intervalResults = intervalResults.Where(d => !d.IsMissing).ToList();
			}

			// The prefix lookup is skipped when the first sample already sits at the rounded
			// start. Example: includePrevious is true and the start is 10:00:00; a first sample at
			// 10:00:00 returns the list unchanged, while a first sample at 10:00:10 (or an empty
			// list) triggers the instant query for 10:00:00.
			if (!includePrevious || (intervalResults.Count > 0 && intervalResults[0].Time == query.StartTime))
			{
				return intervalResults.ToArray();
			}
			else
			{
				// Uses the rounded StartTime stored in the interval query, so both lookups use the
				// same start time.
				var startQuery = new InstantTimeSeriesQuery(query.StartTime);
				startQuery.SnapshotTime = snapshotTime;

				AppendOptionsToQuery(startQuery, isValid, options);
				var startResult = await timeSeries.GetDataSampleAsync(startQuery).ConfigureAwait(false);
				// A null or missing start sample is not added, and the interval samples are
				// returned without it.
				if (startResult == null || startResult.IsMissing)
				{
					return intervalResults.ToArray();
				}

				// One extra slot at the front; the interval samples are copied in after it,
				// keeping their order.
				var resultsWithPrefix = new DataSample<T>[intervalResults.Count + 1];
				resultsWithPrefix[0] = startResult;
				Array.Copy(intervalResults.ToArray(), 0, resultsWithPrefix, 1, intervalResults.Count);
				return resultsWithPrefix;
			}
		}

		/// <summary>
		/// Collects the samples of the forecast issued at forecastTime within [startTime, endTime].
		/// It starts with the series' own sample at forecastTime, when one exists at exactly that
		/// time, and then adds the forecast values wrapped as ForecastDataSample. When a validity
		/// is given, it filters the combined list on it.
		/// </summary>
		private static async Task<DataSample<T>[]> GetForecastDataSamplesUsingValidityAsync<T>(
			TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			bool? isValid,
			TimeSeriesExtensionQueryFlags options,
			DateTime? snapshotTime)
		{
			var dataSamples = new List<DataSample<T>>();

			var instantQuery = new InstantTimeSeriesQuery(forecastTime);

			AppendOptionsToQuery(instantQuery, isValid, options);
			instantQuery.SnapshotTime = snapshotTime;

			var forecastSample = await timeSeries.GetDataSampleAsync(instantQuery).ConfigureAwait(false);
			// An instant query can return a sample at a different time, so only an exact,
			// non-missing match at forecastTime is kept as the leading sample.
			if (forecastSample != null && forecastSample.Time == forecastTime && DataSampleHelper.IsNotMissing(forecastSample))
			{
				dataSamples.Add(forecastSample);
			}

			var query = new IntervalTimeSeriesQuery(startTime, endTime);
			AppendOptionsToQuery(query, isValid, options);
			query.SnapshotTime = snapshotTime;
			// The forecast query wraps the interval query, so the range, validity, flags and
			// snapshot set above also apply to the forecast read.
			var timeSeriesQuery = new TimeSeriesForecastDataIntervalQuery(forecastTime, query);

			var forecastResult = await timeSeries.GetForecastDataSamplesAsync(timeSeriesQuery).ConfigureAwait(false);
			if (forecastResult != null)
			{
				dataSamples.AddRange(ConvertToForecastDataSample(forecastResult));
			}

			if (isValid.HasValue)
			{
				// Keeps non-missing samples whose IsValid equals the requested value; with false,
				// only invalid samples would remain. Every caller in this class passes null or
				// true.
				dataSamples = dataSamples.Where(d => DataSampleHelper.IsNotMissing(d) && d.IsValid == isValid.Value).ToList();
			}

			return dataSamples.ToArray();
		}

		/// <summary>
		/// Finds the most recent forecast issued in a window ending at forecastTime, widening the
		/// window step by step, then loads that forecast's samples for [startTime, endTime].
		/// </summary>
		private static async Task<DataSample<T>[]> GetLastForecastDataSamplesUsingValidityAsync<T>(
			TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			DateTime forecastTime,
			bool? isValid,
			TimeSeriesExtensionQueryFlags options,
			DateTime? snapshotTime)
		{
			if(TimeSeriesOfflineSimulationContext.UseOffLineOptions  && TimeSeriesOfflineSimulationContext.OfflineSimulationProvider != null)
			{
				return await TimeSeriesOfflineSimulationContext.OfflineSimulationProvider.GetLastForecastDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, forecastTime, isValid, options, snapshotTime);
			}

			// Windows are tried from narrowest to widest, and the first window that holds any
			// forecast wins. For example, if the latest forecast was issued three days before
			// forecastTime, the 1-day window is empty and the 7-day window finds it. With no
			// forecast within 3650 days, all seven lookups run and the result is empty.
			var forecastLookupPeriods = new[]
			{
				TimeSpan.FromDays(1),
				TimeSpan.FromDays(7),
				TimeSpan.FromDays(30),
				TimeSpan.FromDays(90),
				TimeSpan.FromDays(180),
				TimeSpan.FromDays(365),
				TimeSpan.FromDays(3650)
			};

			foreach (var forecastLookupPeriod in forecastLookupPeriods)
			{
				var forecastTimes = await GetForecastTimesAsync(timeSeries, forecastTime - forecastLookupPeriod, forecastTime).ConfigureAwait(false);
				if (forecastTimes.Length != 0)
				{
					var lastForecastTime = forecastTimes.Last();
					// The forecast is chosen by forecastTime, but its samples are limited to
					// startTime and endTime, which can differ from the search window.
					return await GetForecastDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, lastForecastTime, isValid, options, snapshotTime).ConfigureAwait(false);
				}
			}

			return new DataSample<T>[0];
		}

		/// <summary>
		/// Look-back used by the Best overloads that take no maximumLookupPeriod.
		/// </summary>
		private static readonly TimeSpan DefaultMaximumLookupPeriod = TimeSpan.FromDays(1);

		/// <summary>
		/// Prefers observed samples and fills the gap up to endTime from forecasts. If observations
		/// reach endTime, they are returned alone. If the last observation is recent enough, it is
		/// extended by the latest forecast. Otherwise, when multiple forecasts are allowed, it
		/// joins several forecasts from newest to oldest; if they are not allowed, it returns
		/// nothing.
		/// </summary>
		private static async Task<DataSample<T>[]> GetBestDataSamplesUsingValidityAsync<T>(
			TimeSeriesBase<T> timeSeries,
			DateTime startTime,
			DateTime endTime,
			bool includePrevious,
			bool loadMultipleForecasts,
			TimeSpan maximumLookupPeriod,
			bool? isValid,
			TimeSeriesExtensionQueryFlags options,
			DateTime? snapshotTime = null)
		{
			if(TimeSeriesOfflineSimulationContext.UseOffLineOptions  && TimeSeriesOfflineSimulationContext.OfflineSimulationProvider != null)
			{
				return await TimeSeriesOfflineSimulationContext.OfflineSimulationProvider.GetBestDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, loadMultipleForecasts, maximumLookupPeriod, isValid, options, snapshotTime);
			}

			// try and get observed values
			var observedValues = await GetDataSamplesUsingValidityAsync(timeSeries, startTime, endTime, includePrevious, isValid, options, snapshotTime).ConfigureAwait(false); ;
			// The comparison is >=, so a last sample exactly at endTime counts as full coverage.
			if (observedValues.Length != 0 && observedValues.Last().Time >= endTime)
			{
				// if we've got some -observed- values that go all the way up to the end of the time series query
				// then return those
				return observedValues;
			}

			// okay, from this point on we need forecast values...

			var maxLookupTime = startTime - maximumLookupPeriod;

			// maxLookupTime is measured back from startTime, not from the last observation.
			// Example: a start of 10:00 with the one-day default gives a limit of 10:00 the
			// previous day, so a last observation at 08:00 on the start day qualifies.
			if (observedValues.Length != 0 && observedValues.Last().Time >= maxLookupTime)
			{
				// If there's something there, and it was found within the maximumLookupPeriod, then
				// complete the observed values with the last forecast after the last observed time.
				var results = observedValues.ToList();
				var lastObservedTime = observedValues.Last().Time;
				// lastObservedTime serves both as the start of the range and as the point the
				// forecast search looks back from, so the forecast used is the latest one found in
				// windows ending at the last observation.
				var forecastSamples = await GetLastForecastDataSamplesUsingValidityAsync(timeSeries, lastObservedTime, endTime, lastObservedTime, isValid, options, snapshotTime).ConfigureAwait(false);
				results.AddRange(forecastSamples.Where(d => d.Time > lastObservedTime));
				return results.ToArray();
			}

			if (loadMultipleForecasts)
			{
				// Load multiple forecasts to cover the query time range.	

				var results = new List<DataSample<T>>();
				// Forecasts issued from maxLookupTime through endTime are candidates; the observed
				// samples themselves play no part in this branch.
				var forecastTimes = await GetForecastTimesAsync(timeSeries, maxLookupTime, endTime).ConfigureAwait(false);

				var queryEndTime = endTime; // go backwards in time
				foreach (var forecastTime in forecastTimes.OrderByDescending(d => d))
				{
					var forecastSamples = await GetForecastDataSamplesUsingValidityAsync(timeSeries, startTime, queryEndTime, forecastTime, isValid, options, snapshotTime).ConfigureAwait(false);
					if (forecastSamples.Length != 0)
					{
						// Each forecast fills only the time still uncovered before the newer
						// forecasts. Example: for a query from 00:00 to 12:00, a newer forecast
						// giving 06:00 to 12:00 is added and queryEndTime becomes 05:59:59. The
						// older forecast is then read only up to 05:59:59, and if it starts at
						// 00:00, queryEndTime drops below startTime and the loop ends.
						var min = forecastSamples.Min(d => d.Time).AddSeconds(-1);
						results.AddRange(forecastSamples.Where(d => d.Time <= queryEndTime));
						queryEndTime = min < queryEndTime ? min : queryEndTime;									// <<< This is necessary to deal with the fact that forecasts overlap
						if (queryEndTime < startTime)
						{
							break;
						}
					}
				}

				// When no forecast produced samples, the observed samples are used, even though
				// they do not reach endTime.
				if (results.Count == 0)
				{
					// use observed values (which will probably be nothing)
					results.AddRange(observedValues);
				}

				// Samples were gathered newest forecast first, so the final sort puts them in
				// ascending time order.
				return results.OrderBy(d => d.Time).ToArray();
			}

			// Observed samples older than maxLookupTime are discarded here, so the result is empty
			// even when some observations exist.
			return new DataSample<T>[0];
		}

		/// <summary>
		/// Always overwrites IsValid, including with null. The Status and Tags flags only ever
		/// switch their query properties on and never clear a value set earlier, as with the
		/// IncludeTags assignments above. The query is returned for chaining; callers in this class
		/// ignore the return value.
		/// </summary>
		private static TQuery AppendOptionsToQuery<TQuery>(TQuery query, bool? isValid, TimeSeriesExtensionQueryFlags options)
			where TQuery : TimeSeriesQueryBase
		{
			query.IsValid = isValid;

			if ((options & TimeSeriesExtensionQueryFlags.Status) != 0)
			{
				query.IncludeRecordByStatus = true;
			}

			if ((options & TimeSeriesExtensionQueryFlags.Tags) != 0)
			{
				query.IncludeTags = true;
			}

			return query;
		}

		private static ForecastDataSample<TValue>[] ConvertToForecastDataSample<TValue>(this ForecastDataSamples<TValue> forecastResult)
		{
			// Missing values are dropped before wrapping, and every kept sample is paired with the
			// same Forecast from the result.
			return forecastResult.DataSamples.Where(ds => !ds.IsMissing).Select(ds => new ForecastDataSample<TValue>(forecastResult.Forecast, ds)).ToArray();
		}
	}
}
