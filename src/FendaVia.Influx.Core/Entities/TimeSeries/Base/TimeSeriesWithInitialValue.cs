using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
  /// <summary>
  /// Represents a time series given with the value it starts from (the value before its first sample).
  /// </summary>
  [DataContract(Name = "TimeSeriesWithInitialValueOf{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
  public abstract class TimeSeriesWithInitialValue<T> : InfluxEntity
  {
    /// <summary>
    /// Gets or sets the value before the first sample of the time series.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "InitialValue")]
    public T InitialValue { get; set; }

    /// <summary>
    /// Gets the time series the initial value belongs to.
    /// </summary>
    protected abstract TimeSeriesBase<T> TimeSeries { get; }
  }
}
