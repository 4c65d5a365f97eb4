/*
 * Renders every configured report into the publication directory during a publication run and adds
 * one Report element per written file to the manifest element that PublicationBase.Run passes in
 * and saves after Publish returns. Each report is rendered for the run time, with its item's
 * hindcast and forecast durations and its format.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
    /// <summary>
    /// A publication of rendered reports: at each run, every report is rendered over its period around the run time,
    /// in its format, into the publication directory.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationReports))]
    public class PublicationReports : PublicationBase
    {
        public PublicationReports()
        {
            Reports = new Collection<PublicationReportsItem>();
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationReports))]
        public Collection<PublicationReportsItem> Reports { get; set; }

        protected override void Publish(IPublicationExecutionContext context, XElement element)
        {
            // Null items and items whose report reference resolves to nothing are dropped before
            // counting, so the progress total counts only the reports actually rendered. A null
            // Reports collection publishes no file and leaves the manifest element without Report
            // children.
            var items = (Reports ?? new Collection<PublicationReportsItem>()).Where(r => r?.Report != null).ToList();
            int index = 0;
            foreach (var item in items)
            {
                // Progress is reported before each render, with the number of reports already
                // done: three reports give (0, 3), (1, 3) and (2, 3), and no final (3, 3) call is
                // made here.
                context.Progress.ReportProgress(index++, items.Count);
                // Cancellation is checked before each render, so a request stops the run before
                // the next report. Files already written go away when PublicationBase.Run deletes
                // the run directory in its finally block.
                context.CancellationToken.ThrowIfCancellationRequested();

                var query = new ReportRenderQuery
                {
                    TimeOfForecast = context.CurrentTime,
                    Hindcast = item.HindcastDuration,
                    Forecast = item.ForecastDuration,
                    RenderFormat = item.Format
                };

                var render = item.Report.GetReportRender();
                byte[] content = render.RenderReport(query);
                // The sanitized name is used both for the file on disk and for the manifest's File
                // attribute, so the two always match.
                string fileName = PathHelper.GetValidStringForFileName(render.GetReportFileName(query));
                File.WriteAllBytes(Path.Combine(context.PublicationDirectory, fileName), content);

                // Each Report element records the report's name (empty when it has none) and the
                // file name relative to the publication directory.
                var reportNode = new XElement(XName.Get("Report"));
                reportNode.Add(new XAttribute("Name", item.Report.Name ?? string.Empty));
                reportNode.Add(new XAttribute("File", fileName));
                element.Add(reportNode);
            }
        }
    }
}
