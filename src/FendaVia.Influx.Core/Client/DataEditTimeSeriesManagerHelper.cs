/*
 * Works out the editing bounds of a time series and builds a one-sample response for an impacted
 * series. The bounds come from the series' ScalarMinMaxValidator limits plus a time-series form
 * item's own limits. They can optionally be scaled to display units. The response is stamped at
 * the context's query time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
	public static class DataEditTimeSeriesManagerHelper
	{
		/// <summary>
		/// Returns the lowest minimum and the highest maximum over all the pooled values. LINQ
		/// Min/Max on nullable values skip nulls and give null for an empty list. Example:
		/// validator minimums 0 and 10 plus an item minimum of 5 give a min of 0.
		/// </summary>
		public static (double? min, double? max) GetMinAndMax(DataEditFormItem dataEditFormItem, TimeSeriesBase timeSeriesBase)
		{
			var (minValues, maxValues) = GetListOfMinAndMaxFromValidators(timeSeriesBase);
			if (dataEditFormItem is DataEditFormTimeSeriesItem dataEditFormTimeSeriesItem)
			{
				minValues.Add(dataEditFormTimeSeriesItem.Minimum);
				maxValues.Add(dataEditFormTimeSeriesItem.Maximum);
			}
			return (minValues.Min(), maxValues.Max());
		}

		public static (double? min, double? max) GetScaledMinAndMax(DataEditFormItem dataEditFormItem, TimeSeriesBase timeSeriesBase)
		{
			var (min, max) = GetMinAndMax(dataEditFormItem, timeSeriesBase);

			return (GetScaledMin(min, timeSeriesBase.Quantity), GetScaledMax(max, timeSeriesBase.Quantity));
		}

		/// <summary>
		/// Only an exact match counts, since epsilon is zero: a sample value of 3.0 against 3 gives
		/// true, and 3.5 gives false. A null sample gives false.
		/// </summary>
		public static bool IsTimeSeriesCurrentParameter(DataSample<double> dataSample, int impactedTimeSeriesValue)
		{
			if (dataSample == null)
			{
				return false;
			}

			const int epsilon = 0;
			return Math.Abs(dataSample.Value - impactedTimeSeriesValue) <= epsilon;
		}

		public static FormImpactedSeriesResponse CreateImpactedSeriesResponse(TimeContext timeContext, ScalarTimeSeries timeSeries, int valueToUse)
		{
			var doubleValueFormatted = ClientFormattedDoubleValue.Create((double?)valueToUse, timeSeries.Quantity);
			var formattableDataSample = new FormattedDataSample<double>(timeContext.QueryTime, (double)doubleValueFormatted.Value.Value, doubleValueFormatted.FormattedValue, doubleValueFormatted.DisplayValue);

			return new FormImpactedSeriesResponse
			{
				Id = timeSeries.Id,
				Data = new List<FormDataResponse>
				{
					new FormDoubleDataSampleResponse(formattableDataSample)
				}
			};
		}

		private static (List<double?> minValues, List<double?> maxValues) GetListOfMinAndMaxFromValidators(TimeSeriesBase timeSeriesBase)
		{
			// Series other than ScalarTimeSeries contribute no bounds, so only the form item can
			// supply them.
			if (!(timeSeriesBase is ScalarTimeSeries scalarTimeSeries))
			{
				return (Enumerable.Empty<double?>().ToList(), Enumerable.Empty<double?>().ToList());
			}

			var validators = scalarTimeSeries.Validators.OfType<ScalarMinMaxValidator>().ToList();
			return
				(
					validators.Select(v => v.MinValue).ToList(),
					validators.Select(v => v.MaxValue).ToList()
				);
		}

		/// <summary>
		/// Leaves the value unscaled when there is no quantity or no value; GetScaledMax follows
		/// the same rule.
		/// </summary>
		private static double? GetScaledMin(double? min, Quantity quantity)
		{
			if (quantity != null && min.HasValue)
			{
				return quantity.ScaleToDisplayUnit(min.Value);
			}
			return min;
		}

		private static double? GetScaledMax(double? max, Quantity quantity)
		{
			if (quantity != null && max.HasValue)
			{
				return quantity.ScaleToDisplayUnit(max.Value);
			}
			return max;
		}
	}
}
