using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
	/// <summary>
	/// <see cref="PeriodicComputeMethodBase{T}"/> implementation returning the value of the integral of an input timeseries during a given period
	/// </summary>
	[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.IntegralAndWeightedMeanBaseMethod))]
	[DataContract(Name = nameof(IntegralAndWeightedMeanBaseMethod), Namespace = "http://schemas.influx.example/influx/1.0.0")]

	public abstract class IntegralAndWeightedMeanBaseMethod : PeriodicComputeMethodBase<double>
	{
		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();
		/// <summary>
		/// With 100, any share of invalid samples still gives Reconstructed quality, never Missing:
		/// (count - valid) * 100 &lt;= count * 100 always holds.
		/// </summary>
		private const byte DefaultValidityThreshold = 100;


		/// <summary>
		/// Computation of integral or ponderated average
		/// </summary>
		/// <param name="startTime">start time of computation</param>
		/// <param name="endTime">end time of computation</param>
		/// <param name="data">Sample data used to compute integral or ponderated average</param>
		protected abstract double? ComputeValue(DateTime startTime, DateTime endTime, DataSample<double>[] data);

		/// <summary>
		/// Initializes a new instance of the <see cref="IntegralAndWeightedMeanBaseMethod" /> class.
		/// </summary>
		public IntegralAndWeightedMeanBaseMethod() : base()
		{
			ValidityThreshold = DefaultValidityThreshold;
			InputTimeSeriesReference = new ScalarTimeSeriesReference();
			// The default period is five minutes; the validity threshold defaults to accepting any
			// share of invalid samples.
			Period = TimeSpan.FromMinutes(5);
			ValidityThreshold = DefaultValidityThreshold;
		}

		/// <summary>
		/// Gets or sets the period on which is applied the integral computation
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[PositiveValue(false)]
		[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Period))]
		public TimeSpan Period { get; set; }

		/// <summary>
		/// Gets or sets the maximum percentage of missing values.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[Range(0, 100)]
		[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ValidityThreshold))]
		public byte ValidityThreshold { get; set; }

		/// <summary>
		/// Gets or sets input time series from which the integral is executed
		/// </summary>
		/// <remarks>
		/// The integral is computed each time a measure is taken from this time series
		/// </remarks>
		[ShowTimeSeriesInHierarchy]
		public ScalarTimeSeries InputTimeSeries
		{
			// Only the reference is serialized, under the member name InputTimeSeries; this
			// property just forwards to its instance.
			get => InputTimeSeriesReference.Instance;
			set => InputTimeSeriesReference.Instance = value;
		}

		[DataMember(Name = nameof(InputTimeSeries))]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputTimeSeries))]
		private ScalarTimeSeriesReference InputTimeSeriesReference { get; set; }

		/// <inheritdoc />
		public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
		{
			// A zero period would give an empty window, so the sample is missing without reading
			// any input.
			if(Period == TimeSpan.Zero)
				return InfluxDataSampleHelper.CreateMissing<double>(time);

			// Missing samples are dropped here, so they count neither as valid nor as invalid in
			// the quality ratio below.
			DataSample<double>[] inputSamples = dataSamples
				.Get(InputTimeSeries)
				.Where(i => i.IsNotMissing())
				.ToArray();

			// One value rejected by MathHelper.IsValidate makes the whole period missing; it is
			// not skipped.
			if(inputSamples.Any(ds => !MathHelper.IsValidate(ds.Value)))
			{
				TraceSource.TraceVerbose(TimeSeriesResources.ValueInputNotValid, string.Empty, TimeSeries.Name);
				return InfluxDataSampleHelper.CreateMissing<double>(time);
			}

			// The window runs forward from the period start, matching TakeAfter(Period) in
			// OnInitialize.
			double? value = ComputeValue(time, time.Add(Period), inputSamples);

			if(!value.HasValue)
				return InfluxDataSampleHelper.CreateMissing<double>(time);

			// Worked example: 10 samples, 3 invalid. With threshold 20, 300 > 200 gives Missing;
			// with threshold 30, 300 <= 300 gives Reconstructed. Cross-multiplying avoids a
			// division, and an empty set gives 0 == 0, so Raw.
			var validCount = (double)inputSamples.Count(d => d.IsValid);
			var count = (double)inputSamples.Length;

			// si on a des samples invalides on calcule le pourcentage de samples valides
			// aucun n'est valide -> à la limite il n'y a qu'un sample Raw sgnifiant que le capteur fonctionne bien mais est en maintenance donc le calcul ne peut pas se faire sans Epsilon et un sample valide
			DataSampleQuality quality;
			if(validCount == count)
				quality = DataSampleQuality.Raw;
			else if((count - validCount) * 100 <= count * ValidityThreshold)
				quality = DataSampleQuality.Reconstructed;
			else
				quality = DataSampleQuality.Missing;

			// A value is still returned when quality is Missing; validity is merged over all
			// non-missing samples.
			return InfluxDataSampleHelper.CreateRaw(time, value.Value, ComputeMethodHelper.GetMergedValidity(inputSamples), quality);
		}

		/// <inheritdoc />
		public override void Validate(IObjectValidationContext context)
		{
			base.Validate(context);
			// Only the reference is checked for null, not the instance it holds.
			context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
		}

		/// <inheritdoc />
		protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
		{
            configuration.SetupPeriod(Period).InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());
            // The input window uses the same Period as the schedule, so each run sees the samples
            // of [time, time + Period].
            configuration.SetupInputWindow(InputTimeSeries).TakeAfter(Period).IncludeBeginningDataSample();
		}

		/// <inheritdoc />
		protected override void OnInitializeDependencies(global::System.Collections.Generic.IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
		{
			base.OnInitializeDependencies(entities, dependencies);
			dependencies.RegisterInputs(InputTimeSeries);
		}
	}
}
