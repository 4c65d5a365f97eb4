using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;


namespace FendaVia.Influx.TimeSeries
{
  /// <summary>
  /// Compute method that calculates the result time series based on several conditions based on comparing single float numeric values of several time series at time instants.
  /// It returns an output value when the conditions are fulfilled.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "ForecastConditionThresholdName")]
  [Obsolete("Periodic compute method deprecated")]
  public class ForecastConditionThreshold : PeriodicComputeMethodBase<double>
  {
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ForecastConditionThreshold"/> class.
    /// </summary>
    public ForecastConditionThreshold()
    {
      // Five minutes is only the default. The same period sets the compute step and how far back
      // each condition input window reaches.
      ComputePeriod = TimeSpan.FromMinutes(5);
      Conditions = [];
    }

    #endregion

    #region Configurable properties

    /// <summary>
    /// Gets or sets the compute period
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ComputePeriod))]
    [PositiveValue(false)]
    public TimeSpan ComputePeriod { get; set; }

    /// <summary>
    /// Gets or sets the default value of the time series
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DefaultValue))]
    public double DefaultValue { get; set; }


    /// <summary>
    /// Gets the collection conditions
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.Conditions))]
    public Collection<ForecastConditionInput> Conditions { get; set; }
    #endregion


    #region Validation

    /// <summary>
    /// Validates the time series method on the specified context.
    /// </summary>
    /// <param name="context">The validation context</param>
    public override void Validate(IObjectValidationContext context)
    {
      base.Validate(context);

      // Without conditions Compute can never find a sample and would always return a missing
      // value.
      if (Conditions.Count == 0)
      {
        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, TimeSeriesResourcesUI.InputsAreRequired));
      }

      // This warning is added on every validation, whatever the configuration.
      context.AddWarning(StringHelper.FormatCurrentCulture(TimeSeriesResourcesUI.ForecastConditionThresholdWarning));
    }

    #endregion

    #region TimeSeriesComputeMethodBase implementation

    /// <summary>
    /// Called when dependencies should be initialized
    /// </summary>
    /// <param name="entities">The entities</param>
    /// <param name="dependencies">The dependencies</param>
    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
      base.OnInitializeDependencies(entities, dependencies);

      // Every condition contributes its own series, whatever its type.
      IEnumerable<ScalarTimeSeries> conditionTimeSeries = Conditions.Select(e => e.TimeSeries);

      // Only threshold-type conditions add a second input, the series holding their threshold.
      IEnumerable<ScalarTimeSeries> conditionTimeSeriesThreshold =
        Conditions
        .OfType<ForecastTimeSeriesConditionThresholdInput>()
        .Select(e => e.ThresholdTimeSeries);

      // Union drops duplicates, so a series used both as a condition input and as a threshold is
      // registered once.
      var allTimeSeries = conditionTimeSeries.Union(conditionTimeSeriesThreshold).ToArray();

      // Register time series dependencies
      dependencies.RegisterInputs(allTimeSeries);
    }

    /// <summary>
    /// Initialize periodic compute method.
    /// </summary>
    protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
    {
      // Configure compute steps
      configuration.
          SetupPeriod(ComputePeriod).
          InLocalTime(configuration.ServiceProvider.GetService<ITimeService>());

      // Distinct makes sure conditions sharing a series set up its input window only once.
      Conditions.
        Select(c => c.TimeSeries).
        Distinct().
        ForEach(c =>
        {
          configuration.
          SetupInputWindow(c).
          TakeAfter(ComputePeriod);
        });
    }

    /// <summary>
    /// Computes the time series data
    /// </summary>
    /// <param name="dataSamples">The data samples</param>
    /// <param name="time">The timestamp</param>
    /// <param name="computeContext">Time series compute context.</param>
    /// <returns>Computed time series data sample</returns>
    public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext computeContext)
    {
      // DefaultValue is returned when some condition had samples but none of them was fulfilled.
      double outputValue = DefaultValue;
      bool anyConditionComputed = false;
      List<DataSample<double>> forecastDataSamples = null;
      List<DataSample<double>> outputDataSamples = null;
      List<DataSample<double>> computedDataSamples = [];

      // Compute output value
      foreach (var condition in Conditions)
      {
        forecastDataSamples =
                 condition.
                 TimeSeries.
                 GetForecastDataSamples(time).
                 Where(d => d.IsValidAndNotMissing() && d.IsForecast()).
                 ToList();

        if (condition.FilterFrom.HasValue)
        {
          // FilterFrom and FilterTo are offsets from the compute time, and both bounds are
          // inclusive. For example, at 10:00 with 1h and 3h only samples from 11:00 to 13:00 are
          // kept.
          forecastDataSamples = forecastDataSamples.Where(e => e.Time >= time.Add(condition.FilterFrom.Value)).ToList();
        }

        if (condition.FilterTo.HasValue)
        {
          forecastDataSamples = forecastDataSamples.Where(e => e.Time <= time.Add(condition.FilterTo.Value)).ToList();
        }

        // A condition left with no samples after filtering is skipped and adds nothing to validity
        // or quality.
        if (forecastDataSamples.Count > 0)
        {
          anyConditionComputed = true;
          computedDataSamples.AddRange(forecastDataSamples);

          // Conditions are checked in collection order. A later fulfilled condition overwrites
          // both the value and the samples of an earlier one, so the last match wins.
          if (condition.DetectThreshold(time, forecastDataSamples))
          {
            // Condition fulfilled
            outputValue = condition.OutputValue;
            outputDataSamples = forecastDataSamples;
          }
        }
      }

      if (anyConditionComputed)
      {
        // Validity and quality come from the winning condition's samples. If none was fulfilled,
        // they come from the samples of every condition that had data.
        return InfluxDataSampleHelper.CreateRaw(
          time,
          outputValue,
          ComputeMethodHelper.GetMergedValidity(outputDataSamples ?? computedDataSamples),
          DataSampleQualityMethod.Compute(outputDataSamples ?? computedDataSamples));
      }
      else
      {
        // No condition was found to compute
        return InfluxDataSampleHelper.CreateMissing<double>(time);
      }
    }

    #endregion
  }
}
