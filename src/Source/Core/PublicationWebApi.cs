/*
 * A scheduled task that sends the samples of its configured scalar and spatial time series to a
 * web API repository. Execute wraps the task context in a WebApiPublicationContext, so each item's
 * GetDataSamples gets the current time, store and services it needs. It then handles the scalar
 * series first and the spatial series after them, sending each through Repository.SendPublication.
 * Progress and cancellation are checked after each send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx;

[DataContract(Name = "PublicationWebApi", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationWebApi))]
public class PublicationWebApi : InfluxEntityTask, IScheduledTask
{
    #region con/destructor

    public PublicationWebApi()
    {
        SpatialTimeSeries = new Collection<PublicationSpatialTimeSeriesOutput>();
        ScalarTimeSeries = new Collection<PublicationScalarTimeSeriesOutput>();
    }

    #endregion con/destructor

    #region properties

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Scheduler))]
    [Required]
    public InfluxSchedulerConfiguration InfluxScheduler { get; set; }
    
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationRepository))]
    [Required]
    public PublicationRepositoryWebApi Repository { get; set; }

    /// <summary>
    /// Get the scalar time series list associated to the Auto-publication
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ScalarTimeSeries))]
    public Collection<PublicationScalarTimeSeriesOutput> ScalarTimeSeries { get; set; }

    /// <summary>
    /// Get the spatial time series list associated to the Auto-publication
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SpatialTimeSeries))]
    public Collection<PublicationSpatialTimeSeriesOutput> SpatialTimeSeries { get; set; }

    #endregion // properties

    #region protected method

    public void Execute(IInfluxTaskExecutionContext context)
    {
        // A null collection counts as zero; 3 scalar and 2 spatial series give a total of 5, with
        // reports 0 to 4.
        var totalCount = (ScalarTimeSeries?.Count ?? 0) + (SpatialTimeSeries?.Count ?? 0);
        var i = 0;
        var webApiPublicationContext = new WebApiPublicationContext(context);

        if (ScalarTimeSeries != null)
        {
            foreach (var serie in ScalarTimeSeries)
            {
                var dataSamples = serie.GetDataSamples(webApiPublicationContext);

                // Samples are sent even when the array is empty; nothing here skips such a series.
                Repository.SendPublication(dataSamples, serie);

                context.Progress.ReportProgress(i++, totalCount);
                // Cancellation is checked only after a series has been sent, so the send in
                // progress always completes first.
                context.CancellationToken.ThrowIfCancellationRequested();
            }
        }

        if (SpatialTimeSeries != null)
        {
            foreach (var serie in SpatialTimeSeries)
            {
                var dataSamples = serie.GetDataSamples(webApiPublicationContext);

                Repository.SendPublication(dataSamples, serie);

                context.Progress.ReportProgress(i++, totalCount);
                context.CancellationToken.ThrowIfCancellationRequested();
            }
        }
    }

    #endregion // protected method

    #region OnValidate

    /// <summary>
    /// Adds no checks of its own beyond the base class.
    /// </summary>
    protected override void OnValidate(ICollection<ObjectValidationError> errors)
    {
        base.OnValidate(errors);
    }

    #endregion // OnValidate

    /// <summary>
    /// Adapts the task execution context to IPublicationExecutionContext by copying its time,
    /// cancellation, progress, store and service provider.
    /// </summary>
    private class WebApiPublicationContext : IPublicationExecutionContext
    {
        public WebApiPublicationContext(IInfluxTaskExecutionContext context)
        {
            CancellationToken = context.CancellationToken;
            Progress = context.Progress;
            CurrentTime = context.CurrentTime;
            EntityStore = context.EntityStore;
            ServiceProvider = context.ServiceProvider;
        }

        public System.Threading.CancellationToken CancellationToken { get; private set; }
        public TaskProgress Progress { get; private set; }
        public IExecutionEntityStore EntityStore { get; private set; }
        public DateTime CurrentTime { get; private set; }

        /// <summary>
        /// The file-related members throw NotSupportedException, so an item that needs a
        /// publication directory, name or file name fails under this context.
        /// </summary>
        public string PublicationDirectory
        {
            get { throw new NotSupportedException(); }
        }

        public string PublicationName
        {
            get { throw new NotSupportedException(); }
        }

        public FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

        public string GetFileName()
        {
            throw new NotSupportedException();
        }
    }
}
