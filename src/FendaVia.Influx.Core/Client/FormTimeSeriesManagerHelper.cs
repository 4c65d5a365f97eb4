using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using FendaVia.Influx.DataServices;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.Client
{
	public static class FormTimeSeriesManagerHelper
	{
		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

		/// <summary>
		/// Observed samples come first and forecast samples after, with no sorting. A forecast
		/// sample at timeOfReference is dropped only when an observed sample exists at exactly that
		/// time, so the observed value wins.
		/// </summary>
		public static IReadOnlyList<DataSample<T>> AggregateDataSamplesFromObservedAndForecastDataSamples<T>(IReadOnlyList<DataSample<T>> observedDataSamples, ForecastDataSamples<T> forecastDataSamples, DateTime timeOfReference)
		{
			var allDataSample = new List<DataSample<T>>();

			if (observedDataSamples != null && observedDataSamples.Count > 0)
			{
				allDataSample.AddRange(observedDataSamples);
			}

			if (forecastDataSamples?.DataSamples != null)
			{
				bool observedDataSamplesCountMoreThanZero = observedDataSamples != null && observedDataSamples.Any(ods => ods.Time == timeOfReference );

				foreach (var forecastDataSample in forecastDataSamples.DataSamples)
				{
					if ((observedDataSamplesCountMoreThanZero && forecastDataSample.Time != timeOfReference) || !observedDataSamplesCountMoreThanZero)
					{
						allDataSample.Add(forecastDataSample);
					}
				}
			}

			return allDataSample;
		}

		/// <summary>
		/// Each row is the offset in seconds and the value scaled to display units. Both tabValues
		/// and quantity are read without null checks.
		/// </summary>
		public static TableField GetFormattedTableFieldFromTabValues(IReadOnlyList<FormTableDataSampleResponse> tabValues, Quantity quantity)
		{
			var timeSpanColumn = new TableTimeSeriesColumn("Offset", TableTimeSeriesColumnDataType.Double);
			var valueColumn = new TableTimeSeriesColumn("Value", TableTimeSeriesColumnDataType.Double);
			var formattedTableField = new TableField(new List<TableTimeSeriesColumn> { timeSpanColumn, valueColumn }.ToArray());

			foreach (var valueByOffset in tabValues)
			{
				var finalValue = quantity.ScaleToDisplayUnit(valueByOffset.Value);

				formattedTableField.AddRow(valueByOffset.TimeSpan.TotalSeconds, finalValue);
			}

			return formattedTableField;
		}

		/// <summary>
		/// Only FormDoubleDataSampleResponse items are used, and other responses are skipped.
		/// Values arrive in display units and are scaled to storage units before the bounds check,
		/// because GetMinAndMax returns unscaled validator bounds.
		/// </summary>
		public static TimeSeriesObservedAndForecastDataSamples<double> CreateDoubleTimeSeriesObservedAndForecastDataSamples(ScalarTimeSeries scalarTimeSeries, IEnumerable<FormDataResponse> formDataList, FormItemsTimeContextRequest formTimeContext, DataEditFormItem dataEditFormItem = null, CancellationToken cancellationToken = default)
		{
			var observedData = new List<DataSample<double>>();
			var forecastData = new List<DataSample<double>>();

			foreach (var formData in formDataList)
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (formData is FormDoubleDataSampleResponse doubleDataSampleResponse)
				{
					var (min, max) = DataEditTimeSeriesManagerHelper.GetMinAndMax(dataEditFormItem, scalarTimeSeries);

					var scaledTimeSeriesValue = scalarTimeSeries.Quantity.ScaleToStorageUnit(doubleDataSampleResponse.Value);

					// A rejected sample is only traced and left out. The rest of the batch is
					// still returned.
					if (!IsDoubleDataSampleResponseValid(doubleDataSampleResponse, scaledTimeSeriesValue, min, max))
					{
						TraceSource.TraceWarning($"[DataEditController] [UpdateTimeSeries] Value {doubleDataSampleResponse.Value} for timeSeries {scalarTimeSeries.Id} was out of bounds and haven't been saved.");
						continue;
					}

					//This check is in place to handle display from form selected timestamp.
					//In Data edit after saving values we indicate the values were saved by 'User' (you can see the changes directly in application).
					//Why define values twice ? Client table isn't same as server table, client table is model from 'form' but server table is from 'selectedEntites'.
					//Those might be different so we let the datahandler decide on values to use.
					var dataSampleStatus = formData.IsUpdated ? DataSampleStatus.User : ClientDataLoader.ConvertClientDataSampleStatus(doubleDataSampleResponse.Status);

					//The condition of db data has two differents cases :
					//	1- With arrival time -> we fetch (alway the same data) arrival time indicating before the timestamp of value
					//	2- Without arrival time -> we need to prevent to get future value from "latest" by using queryTime (it rounds the current minutes to the start of minute)
					if (doubleDataSampleResponse.Time <= formTimeContext.TimeContext.QueryTime)
					{
						// With UseMostRecentValues the observed sample is stamped with QueryTime
						// rather than its own time.
						observedData.Add(new DataSample<double>(GetDataSampleDateTime(formTimeContext.TimeContext, doubleDataSampleResponse), scaledTimeSeriesValue, dataSampleStatus));

					}
					else
					{
						forecastData.Add(new DataSample<double>(doubleDataSampleResponse.Time, scaledTimeSeriesValue, dataSampleStatus));
					}
				}
			}

			// Stays null when no sample lies after QueryTime, rather than wrapping an empty list.
			ForecastDataSamples<double> forecastDataSamples = null;
			if (forecastData.Count > 0)
			{
				forecastDataSamples = new ForecastDataSamples<double>(new Forecast(formTimeContext.TimeContext.QueryTime), forecastData);
			}

			return new TimeSeriesObservedAndForecastDataSamples<double>(scalarTimeSeries, observedData, forecastDataSamples);
		}

		/// <summary>
		/// Only samples the user changed (IsUpdated) are checked, so unchanged values pass even if
		/// out of range. Both bounds are inclusive and a null bound is not enforced.
		/// </summary>
		private static bool IsDoubleDataSampleResponseValid(FormDataResponse doubleDataSampleResponse, double doubleValue, double? min, double? max)
		{
			if (doubleDataSampleResponse.IsUpdated)
			{
				if (min.HasValue && doubleValue < min)
				{
					return false;
				}
				if (max.HasValue && doubleValue > max)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Same observed/forecast split as the double variant, but with no min/max check. Only
		/// FormTableTimeSeriesResponse items are used.
		/// </summary>
		public static TimeSeriesObservedAndForecastDataSamples<TableField> CreateTableValueTimeSeriesObservedAndForecastDataSamples(ScalarTablePatternTimeSeries tablePatternTimeSeries, IEnumerable<FormDataResponse> formDataList, FormItemsTimeContextRequest formTimeContext, CancellationToken cancellationToken = default)
		{
			var observedDataTail = new List<DataSample<TableField>>();
			var forecastData = new List<DataSample<TableField>>();

			foreach (var formData in formDataList)
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (formData is FormTableTimeSeriesResponse tableValues)
				{
					var formattedTableField = GetFormattedTableFieldFromTabValues(tableValues.TabValues, tablePatternTimeSeries.Quantity);

					var dataSampleStatus = formData.IsUpdated ? DataSampleStatus.User : ClientDataLoader.ConvertClientDataSampleStatus(tableValues.Status);

					//The condition of db data has two differents cases :
					//	1- With arrivel time -> Arrival time indicate before query time so database don't return data after query time.
					//	2- Not with arrival time -> Arrival time indicate value of time.
					if (tableValues.Time <= formTimeContext.TimeContext.QueryTime)
					{
						observedDataTail.Add(new DataSample<TableField>(GetDataSampleDateTime(formTimeContext.TimeContext, tableValues), formattedTableField, dataSampleStatus));
					}
					else
					{
						forecastData.Add(new DataSample<TableField>(tableValues.Time, formattedTableField, dataSampleStatus));
					}
				}
			}

			ForecastDataSamples<TableField> forecastDataSamples = null;
			if (forecastData.Count > 0)
			{
				forecastDataSamples = new ForecastDataSamples<TableField>(new Forecast(formTimeContext.TimeContext.QueryTime), forecastData);
			}

			return new TimeSeriesObservedAndForecastDataSamples<TableField>(tablePatternTimeSeries, observedDataTail, forecastDataSamples);
		}

		/// <summary>
		/// Picks the timestamp for observed samples only. Forecast samples keep their own time.
		/// </summary>
		private static DateTime GetDataSampleDateTime(TimeContext timeContext, FormDataResponse formDataResponse)
		{
			return (timeContext.UseMostRecentValues) ? timeContext.QueryTime : formDataResponse.Time;
		}
	}
}
