/*
 * From one render query, produces the report's file name and its bytes.
 */
namespace FendaVia.Influx
{
    public interface IReportRender
    {
        string GetReportFileName(ReportRenderQuery renderQuery);

        byte[] RenderReport(ReportRenderQuery renderQuery);
    }
}
