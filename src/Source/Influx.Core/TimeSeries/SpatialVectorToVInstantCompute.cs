using System;
using System.Collections.Generic;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;


namespace FendaVia.Influx.TimeSeries
{
  /// <summary>
  /// Builds a scalar field from the Y component of every cell of a 2D vector field. The output has
  /// the same X, Y and Z dimensions as the input.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialVectorToVInstantMethod")]
  public class SpatialVectorToVInstantMethod : InstantComputeMethodBase<SpatialField>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SpatialVectorToVInstantMethod"/> class.
    /// </summary>
    public SpatialVectorToVInstantMethod()
    {
      // Created here because the InputTimeSeries getter and setter both go through this reference.
      InputTimeSeriesReference = new EntityReference<SpatialVector2DTimeSeries>();
    }

    /// <summary>
    /// Gets or sets the input time series.
    /// </summary>
    public SpatialVector2DTimeSeries InputTimeSeries
    {
      get => InputTimeSeriesReference.Instance;
      set
      {
        InputTimeSeriesReference.Instance = value;
      }
    }

    /// <summary>
    /// Gets or sets the reference entity of the input time series.
    /// </summary>
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.InputTimeSeries))]
    [DataMember(Name = "InputTimeSeries")]
    [ConfigurationPersistable]
    private EntityReference<SpatialVector2DTimeSeries> InputTimeSeriesReference { get; set; }

    /// <summary>
    /// Validates the time series method on the specified context.
    /// </summary>
    /// <param name="context">The validation context</param>
    public override void Validate(IObjectValidationContext context)
    {
      base.Validate(context);

      // Check references
      context.CheckEntityReferenceIsNotNull(this, InputTimeSeriesReference);
    }

    /// <summary>
    /// Called when dependencies should be initialized
    /// </summary>
    /// <param name="entities">The entities</param>
    /// <param name="dependencies">The dependencies</param>
    protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
    {
      base.OnInitializeDependencies(entities, dependencies);

      // Register time series dependencies
      dependencies.RegisterInputs(InputTimeSeries);
    }

    /// <summary>
    /// Computes data sample for the specified timestamp
    /// </summary>
    /// <param name="inputDataSamples">The input data samples</param>
    /// <param name="time">The timestamp</param>
    /// <param name="computeContext">The compute context</param>
    /// <returns>A new data sample representing the time series at the specified timestamp</returns>
    public override DataSample<SpatialField> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
    {
      // A missing input yields a missing output before the sample is read, so Get is only reached
      // with data present.
      if (inputDataSamples.HasMissingValues(time, [InputTimeSeries]))
      {
        return InfluxDataSampleHelper.CreateMissing<SpatialField>(time);
      }

      DataSample<SpatialVector2DField> inputDataSample = inputDataSamples.Get(InputTimeSeries, time);
      var inputValue = inputDataSample.Value;
      var output = new SpatialField(inputValue.XLength, inputValue.YLength, inputValue.ZLength);


      for (int xIndex = 0; xIndex < inputValue.XLength; xIndex++)
      {
        for (int yIndex = 0; yIndex < inputValue.YLength; yIndex++)
        {
          for (int zIndex = 0; zIndex < inputValue.ZLength; zIndex++)
          {
            // Null input cells are skipped, so the matching output cell keeps whatever value the
            // new field starts with.
            if (inputValue[xIndex, yIndex, zIndex] != null)
            {
              output[xIndex, yIndex, zIndex] = inputValue[xIndex, yIndex, zIndex]!.Y;
            }
          }
        }
      }

      // Validity and quality pass through unchanged from the input sample.
      DataSampleQuality dataSampleQuality = inputDataSample.Quality;
      bool isValid = inputDataSample.IsValid;

      return InfluxDataSampleHelper.CreateRaw(time, output, isValid, dataSampleQuality);
    }
  }
}
