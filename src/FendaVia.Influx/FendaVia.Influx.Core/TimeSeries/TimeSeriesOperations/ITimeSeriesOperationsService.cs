/*
 * Declares an asynchronous save of a double sample query. deleteExistingSample is false unless the
 * caller passes true.
 */
using System.Threading;
using System.Threading.Tasks;

namespace FendaVia.Influx.TimeSeries
{
    public interface ITimeSeriesOperationsService
    {
        Task SaveSampleAsync(SaveDoubleSampleQuery saveSampleQuery, bool deleteExistingSample = false, CancellationToken cancellationToken = default);
    }
}
