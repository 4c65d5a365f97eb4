/*
 * Configures one report to attach to alert mails. It holds which report to use, the forecast and
 * hindcast durations and format used to render it, and whether it goes with the raise mail, the
 * clear mail or both. The report is serialized as an entity reference, not as the report object.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    [LocalizableDisplayName(typeof(SystemResources), "MailAlertReport")]
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class MailAlertReport : IContextualValidatableObject
    {
        #region Datamembers

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "ForecastDuration")]
        [PositiveValue(true)]
        public TimeSpan ForecastDuration { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "HindcastDuration")]
        [PositiveValue(true)]
        public TimeSpan HindcastDuration { get; set; }

        /// <summary>
        /// Selects this report for the mail sent by MailAlert.SendBegin.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "SendOnRaise")]
        public bool SendOnRaise { get; set; }

        /// <summary>
        /// Selects this report for the mail sent by MailAlert.SendEnd; with both flags set, the
        /// report is attached to both mails.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "SendOnClear")]
        public bool SendOnClear { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Format")]
        public ReportRenderFormat Format { get; set; }

        /// <summary>
        /// Reads and writes through ReportReference, so only the reference is persisted, under the
        /// data member name Report.
        /// </summary>
        public ReportBase Report
        {
            get
            {
                return ReportReference.Instance;
            }
            set
            {
                ReportReference.Instance = value;
            }
        }

        [DataMember(Name = "Report")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), "Report")]
        private EntityReference<ReportBase> ReportReference { get; set; }

        #endregion Datamembers

        public MailAlertReport()
        {
            // Created here so the Report accessors always have a reference to work through.
            ReportReference = new EntityReference<ReportBase>();
        }

        #region Validate
        #region Public

        public void Validate(IObjectValidationContext context)
        {
            // Validation fails when no report is referenced.
            context.CheckEntityReferenceIsNotNull(this, ReportReference);
        }

        #endregion Public
        #endregion Validate
    }
}
