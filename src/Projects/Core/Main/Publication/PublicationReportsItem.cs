/*
 * Describes one report of a report publication: the report, persisted as an entity reference, its
 * hindcast and forecast durations and its render format. PublicationReports copies these into a
 * ReportRenderQuery at each run.
 */
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
    /// <summary>
    /// A report a <see cref="PublicationReports"/> renders at each run: the report, its period around the run time and
    /// its format.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationReportsItem))]
    public class PublicationReportsItem : IContextualValidatableObject
    {
        /// <summary>
        /// The reference is created empty so that Report can be read and set right after
        /// construction. Until an instance is assigned, Report gives whatever the empty reference
        /// holds.
        /// </summary>
        public PublicationReportsItem()
        {
            ReportReference = new EntityReference<ReportBase>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "HindcastDuration")]
        [PositiveValue(true)]
        public TimeSpan HindcastDuration { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "ForecastDuration")]
        [PositiveValue(true)]
        public TimeSpan ForecastDuration { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Format")]
        public ReportRenderFormat Format { get; set; }

        /// <summary>
        /// Report is not serialized itself. It reads and writes through ReportReference, which is
        /// the member persisted under the data member name "Report".
        /// </summary>
        public ReportBase Report
        {
            get => ReportReference.Instance;
            set => ReportReference.Instance = value;
        }

        [DataMember(Name = "Report")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Report")]
        private EntityReference<ReportBase> ReportReference { get; set; }

        /// <summary>
        /// Only the report reference is checked here; the durations and format get no check in this
        /// method.
        /// </summary>
        public void Validate(IObjectValidationContext context)
        {
            context.CheckEntityReferenceIsNotNull(this, ReportReference);
        }
    }
}
