/*
 * Base types for one time series entry of a publication. The non-generic base holds the hindcast
 * and forecast durations and the choice of observed or best data. The generic subclass binds a
 * typed time series through an EntityReference. Its GetDataSamples reads samples over a window
 * around the execution's current time.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx;

[DataContract(Name = "PublicationTimeSeriesItemBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class PublicationTimeSeriesItemBase
{
    #region con/destructor

    protected PublicationTimeSeriesItemBase() { }

    #endregion con/destructor

    #region properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.HindcastDuration))]
    [PositiveValue(true)]
    public TimeSpan HindcastDuration { get; set; }

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ForecastDuration))]
    [PositiveValue(true)]
    public TimeSpan ForecastDuration { get; set; }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.InputDataType))]
    public ModelInputDataSamplesTypes InputDataType { get; set; }

    #endregion properties
}

[DataContract(Name = "PublicationTimeSeriesItemBase{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class PublicationTimeSeriesItemBase<TValue> : PublicationTimeSeriesItemBase
{
    #region con/destructor

    protected PublicationTimeSeriesItemBase()
    {
        // The reference is created empty so the TimeSeries property can read and set its instance
        // at once.
        TimeSeriesReference = new EntityReference<TimeSeriesBase<TValue>>();
    }

    #endregion con/destructor

    #region properties

    public TimeSeriesBase<TValue> TimeSeries
    {
        get => TimeSeriesReference.Instance;
        set => TimeSeriesReference.Instance = value;
    }

    /// <summary>
    /// Only the reference is serialised; being internal, its Id is readable by code in the same
    /// assembly during validation.
    /// </summary>
    [DataMember(Name = "TimeSeries")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.TimeSeries))]
    [RequiredEntityReference]
    internal EntityReference<TimeSeriesBase<TValue>> TimeSeriesReference { get; set; }

    #endregion properties

    #region Protected methods

    public virtual DataSample<TValue>[] GetDataSamples(IPublicationExecutionContext context)
    {
        // The window spans from CurrentTime minus HindcastDuration to CurrentTime plus
        // ForecastDuration; with 12:00, 6 h and 48 h it runs from 06:00 to 12:00 two days later.
        var startTime = context.CurrentTime - HindcastDuration;
        var endTime = context.CurrentTime + ForecastDuration;

        // Observed reads the stored samples and Best reads the best samples over the same window;
        // any other enum value throws InvalidOperationException.
        switch (InputDataType)
        {
            case ModelInputDataSamplesTypes.Observed:
                return TimeSeries.GetDataSamples(startTime, endTime);
            case ModelInputDataSamplesTypes.Best:
                return TimeSeries.GetBestDataSamples(startTime, endTime);
            default:
                throw new InvalidOperationException();
        }
    }
    #endregion Protected methods
}
