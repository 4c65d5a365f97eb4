/*
 * Extends the interval query with a settable array of area identifiers.
 */
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Em2sExtensions.Queries
{
    public class AreaDataSourceIntervalQuery : DataSourceIntervalQuery
    {
        public AreaDataSourceIntervalQuery()
        {
        }
        public string[] AreasIds { get; set; }
    }
}
