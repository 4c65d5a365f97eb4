using System;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
	/// <summary>
	/// <see cref="PeriodicComputeMethodBase{T}"/> implementation returning the time-weighted mean of an input time series
	/// during a given period (each value weighs as long as it lasts).
	/// </summary>
	[Obsolete("Periodic compute method deprecated")]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.WeightedMeanName))]
	[MetadataTag("em2s.hidden-type")]
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
	public class WeightedMean : IntegralAndWeightedMeanBaseMethod
	{
		/// <inheritdoc cref="IntegralAndWeightedMeanBaseMethod.ComputeValue"/>
		protected override double? ComputeValue(DateTime startTime, DateTime endTime, DataSample<double>[] data) =>
			ScalarMathMethods.WeightedMean(startTime, endTime, data);

		/// <inheritdoc />
		public override void Validate(IObjectValidationContext context)
		{
			base.Validate(context);

			context.AddWarning(TimeSeriesResourcesUI.WeightedMeanWarning.FormatCurrentCulture());
		}
	}
}
