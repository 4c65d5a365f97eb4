using System;
using System.Linq;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
	/// <summary>
	/// <see cref="PeriodicComputeMethodBase{T}"/> implementation returning the value of the integral of an input timeseries during a given period
	/// </summary>
	[Obsolete("Periodic compute method deprecated")]
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.IntegralName))]
	[MetadataTag("em2s.hidden-type")]
	[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]

	public class Integral : IntegralAndWeightedMeanBaseMethod
	{
		/// <summary>
		/// The continuity threshold.
		/// Used to replace time samples with the missing status when the measure is artificial
		/// Ex : you make a query from 10h to 11h with minute timebase and the resulting timeseries after the call of <see cref="ITimeSeriesMethod.Read(System.DateTime,System.DateTime)"/> has 2 samples
		/// 10h01 - 10h02 because a line conditions only returns changed values if you are not using a precise list of technical variable.
		/// Time threshold had been invented to replace this result by a timeseries like that : 10h01 - 10h02 - 10h03 (missing status) - ... - 10h59 (missing status) - 11h00 (missing status)
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ContinuityThreshold))]
		public TimeSpan ContinuityThreshold { get; set; }

		/// <summary>
		/// Determines whether the use of the <see cref="ContinuityThreshold"/> is required.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.UseContinuityThreshold))]
		public bool UseContinuityThreshold { get; set; }

		/// <inheritdoc cref="IntegralAndWeightedMeanBaseMethod.ComputeValue"/>
		protected override double? ComputeValue(DateTime startTime, DateTime endTime, DataSample<double>[] data) =>
			ScalarMathMethods.Integral(startTime, endTime, data, UseContinuityThreshold ? ContinuityThreshold : TimeSpan.Zero, IntegralOrder.Trapezis, true);

		/// <inheritdoc />
		public override void Validate(IObjectValidationContext context)
		{
			// Base checks run first, so a missing input reference is reported alongside the
			// threshold error.
			base.Validate(context);

			// The threshold only matters when enabled, because ComputeValue passes TimeSpan.Zero
			// otherwise; an enabled threshold of zero is rejected here.
			if(UseContinuityThreshold && (ContinuityThreshold == TimeSpan.Zero || ContinuityThreshold.TotalSeconds == 0D))
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Configuration, string.Format(TimeSeriesResourcesUI.MissingContinuityThreshold, nameof(Integral))));

			// This warning is added on every validation, whatever the configuration.
			context.AddWarning(TimeSeriesResourcesUI.IntegralWarning.FormatCurrentCulture());
		}
	}
}
