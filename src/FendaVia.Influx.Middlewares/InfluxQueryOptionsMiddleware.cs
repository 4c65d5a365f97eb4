/*
 * On each request, reads the simulation id and the data filtering options from headers into
 * InfluxAsyncQueryOptions, then hands control to the next middleware. A missing header stores
 * null. A malformed header throws from the header reader, so the rest of the pipeline does not
 * run.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Middlewares
{
    [SuppressMessage("Design", "CA1054:Los parámetros de URI no deben ser cadenas", Justification = "Interface signature can't be changed")]
    public class InfluxQueryOptionsMiddleware
    {
        private const string DataFilteringOptionsHeaderKey = "DataFilteringOptions";
        private const string SimulationIdHeaderKey = "UDSimulationId";
        private const string ArrivalTimeHeaderKey = "ArrivalTime";

        /// <summary>
        /// A single options instance is built at construction and parses every request, since
        /// ASP.NET Core creates conventional middleware once.
        /// </summary>
        private readonly DataFilteringOptions dataFilteringOptions;
        private readonly IEntityStore entityStore;
        private readonly RequestDelegate next;

        public InfluxQueryOptionsMiddleware(RequestDelegate next, IEntityStore entityStore)
        {
            this.entityStore = entityStore;
            this.next = next;
            this.dataFilteringOptions = new DataFilteringOptions();
        }

        public Task Invoke(HttpContext context)
        {
            return this.BeginInvoke(context);
        }

        private Task BeginInvoke(HttpContext context)
        {
            var headers = context.Request.Headers;
            // Both values are set before next is invoked, because downstream code reads them while
            // next runs.
            InfluxAsyncQueryOptions.SetSimulation(ReadSimulationIdFromHeaders(headers));
            InfluxAsyncQueryOptions.DataFilteringOptions = ReadDataFilteringOptionsFromHeaders(headers);

            return next.Invoke(context);
        }

        private int? ReadSimulationIdFromHeaders(IHeaderDictionary headers)
        {
            // int.Parse rejects text such as "abc" with FormatException, which the header reader
            // traces and rethrows.
            return HttpHeaderReader.ReadSingleData<int?>(headers, SimulationIdHeaderKey, value => int.Parse(value));
        }

        private DataFilteringOptions ReadDataFilteringOptionsFromHeaders(IHeaderDictionary headers)
        {
            return HttpHeaderReader.ReadSingleData(headers, DataFilteringOptionsHeaderKey, value => dataFilteringOptions.ParseFromJson(value, entityStore));
        }
    }
}
