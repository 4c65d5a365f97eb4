/*
 * Defines the abstract base for report configurations, each of which supplies its renderer through
 * GetReportRender, plus a plain query object holding the render format, forecast time, hindcast
 * span and forecast span.
 */
using FendaVia.Em2s;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents the base of a report configuration
    /// </summary>
    [DataContract(Name = "ReportBase", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), "ReportBase")]
    public abstract class ReportBase : InfluxEntity
    {
        protected ReportBase()
        {

        }

        /// <summary>
        /// Report configurations are hidden unless a subclass overrides this again.
        /// </summary>
        public override bool IsHidden => true;

        public abstract IReportRender GetReportRender();
    }

    public class ReportRenderQuery
    {
        public ReportRenderFormat RenderFormat { get; set; }

        public DateTime TimeOfForecast { get; set; }

        public TimeSpan Hindcast { get; set; }

        public TimeSpan Forecast { get; set; }
    }
}
