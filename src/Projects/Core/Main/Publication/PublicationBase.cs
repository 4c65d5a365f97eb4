using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx
{
    /// <summary>
    /// A scheduled publication: at each run it writes its files (see <see cref="Publish"/>) and a manifest
    /// ("Publication" XML element naming them) in a fresh directory, then hands the directory to its repository
    /// (local directory, FTP, SFTP, mail...). Its execution time and faults are recorded in its performance and
    /// execution fault time series.
    /// </summary>
    [DataContract(Name = "PublicationBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Publication))]
    public abstract class PublicationBase : InfluxEntityTask, IScheduledTask
    {
        public const string TimeStampFormat = "yyyyMMddHHmmss";

        protected PublicationBase()
        {
            InfluxScheduler = new InfluxSchedulerConfiguration();
        }

        /// <summary>
        /// Gets or sets when the publication runs.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Gets or sets where the publication is sent.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationRepository))]
        [Required]
        public PublicationRepository Repository { get; set; }

        /// <summary>
        /// Gets or sets the name of the published files and directory; <c>{0}</c> stands for the run time, formatted as
        /// the template says (e.g. <c>{0:yyyyMMdd}</c>). The publication's name followed by the run time (yyyyMMddHHmmss)
        /// when empty.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationNameTemplate))]
        public string PublicationNameTemplate { get; set; }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            this.ExecuteModelAndSaveExecutionAndFaultTimeSeries(context, Run);
        }

        /// <summary>
        /// Gets the name of the run at <paramref name="time"/>, usable as a file name.
        /// </summary>
        public string GetPublicationName(DateTime time)
        {
            string name = string.IsNullOrWhiteSpace(PublicationNameTemplate)
                ? (Name ?? GetType().Name) + "_" + time.ToString(TimeStampFormat, CultureInfo.InvariantCulture)
                : StringHelper.FormatCurrentUICulture(PublicationNameTemplate, time);
            return PathHelper.GetValidStringForFileName(name);
        }

        /// <summary>
        /// Writes the publication's files in <see cref="IPublicationExecutionContext.PublicationDirectory"/> and
        /// describes them in <paramref name="element"/>.
        /// </summary>
        protected abstract void Publish(IPublicationExecutionContext context, XElement element);

        private void Run(IInfluxTaskExecutionContext context)
        {
            ILogger<PublicationBase> logger = (context.ServiceProvider?.TryGetService(typeof(ILoggerFactory)) as ILoggerFactory)?.CreateLogger<PublicationBase>()
                                              ?? NullLogger<PublicationBase>.Instance;

            string publicationName = GetPublicationName(context.CurrentTime);
            string runDirectory = Path.Combine(InfluxEnvironment.TempDirectory, "Publications", Guid.NewGuid().ToString("N"));
            string publicationDirectory = Path.Combine(runDirectory, publicationName);
            Directory.CreateDirectory(publicationDirectory);

            try
            {
                var publicationContext = new PublicationExecutionContext(context, publicationDirectory, publicationName);
                var element = new XElement(XName.Get("Publication"),
                    new XAttribute("Name", Name ?? string.Empty),
                    new XAttribute("Time", context.CurrentTime.ToString("o", CultureInfo.InvariantCulture)));

                Publish(publicationContext, element);
                element.Save(publicationContext.GetFileName());

                if (Repository == null)
                {
                    logger.LogWarning("Publication {name} has no repository: nothing is sent.", Name);
                }
                else
                {
                    Repository.SavePublication(this, publicationDirectory, publicationName, logger);
                }
            }
            finally
            {
                if (Directory.Exists(runDirectory))
                {
                    Directory.Delete(runDirectory, true);
                }
            }
        }

        private sealed class PublicationExecutionContext : IPublicationExecutionContext
        {
            public PublicationExecutionContext(IInfluxTaskExecutionContext context, string publicationDirectory, string publicationName)
            {
                EntityStore = context.EntityStore;
                ServiceProvider = context.ServiceProvider;
                CancellationToken = context.CancellationToken;
                Progress = context.Progress;
                CurrentTime = context.CurrentTime;
                PublicationDirectory = publicationDirectory;
                PublicationName = publicationName;
            }

            public IExecutionEntityStore EntityStore { get; }

            public Em2s.IServiceProvider ServiceProvider { get; }

            public CancellationToken CancellationToken { get; }

            public TaskProgress Progress { get; }

            public DateTime CurrentTime { get; }

            public string PublicationDirectory { get; }

            public string PublicationName { get; }

            /// <summary>
            /// Gets the path of the publication's manifest.
            /// </summary>
            public string GetFileName() => Path.Combine(PublicationDirectory, PublicationName + ".xml");
        }
    }
}
