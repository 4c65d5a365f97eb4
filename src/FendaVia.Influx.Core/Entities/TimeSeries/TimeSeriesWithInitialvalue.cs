using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
  /// <summary>
  /// Represents a scalar time series with an initial value.
  /// </summary>
  [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ScalarTimeSeriesWithInitialValue))]
  public class ScalarTimeSeriesWithInitialValue : TimeSeriesWithInitialValue<double>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTimeSeriesWithInitialValue"/> class.
    /// </summary>
    public ScalarTimeSeriesWithInitialValue()
    {
      // Starts from zero, backed by an embedded series fed by a ManualScalarDataSource.
      InitialValue = 0;
      // Create valueTimeSeries with ManualScalarDataSource by default.
      ValueTimeSeriesReference = new ScalarTimeSeriesReference(isEmbedded: true);
      var valueTimeSeries = new ScalarTimeSeries();
      valueTimeSeries.Name = SystemResources.ValueTimeSeries;
      valueTimeSeries.Source = new ManualScalarDataSource();

      // Set through the reference, so the TimeSeries override returns this series.
      ValueTimeSeries = valueTimeSeries;
    }

    /// <summary>
    /// Gets or sets the value time series.
    /// </summary>
    public ScalarTimeSeries ValueTimeSeries
    {
      get => ValueTimeSeriesReference.Instance;
      set => ValueTimeSeriesReference.Instance = value;
    }

    /// <inheritdoc/>
    protected override TimeSeriesBase<double> TimeSeries => ValueTimeSeries;

    /// <summary>
    /// Gets or sets the reference to the value time series
    /// </summary>
    [ConfigurationPersistable]
    [DataMember(Name = nameof(ValueTimeSeries))]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ValueTimeSeries))]
    private ScalarTimeSeriesReference ValueTimeSeriesReference { get; set; }

    /// <inheritdoc/>
    protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
    {
      base.OnSaveInfluxEntity(context);
      // Recreates the value series with a manual source only when it is missing; an existing
      // series and its source are kept.
      ValueTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ManualScalarDataSource());
    }
  }
}
