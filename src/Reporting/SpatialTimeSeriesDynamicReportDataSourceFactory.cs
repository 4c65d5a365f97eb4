using System;
using System.Threading;
using System.Threading.Tasks;

using Lordetro.Em2s.Application.Reporting.Dynamic;

namespace FendaVia.Influx.Reporting
{
    /// <summary>
    /// Factory to create report data source adapters for spatial time series.
    /// </summary>
    /// <seealso cref="Lordetro.Em2s.Application.Reporting.Dynamic.IDynamicReportDataSourceFactory" />
    public class SpatialTimeSeriesDynamicReportDataSourceFactory : IDynamicReportDataSourceFactory
    {
        #region Fields

        /// <summary>
        /// Passed unchanged to every data source this factory creates.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialTimeSeriesDynamicReportDataSourceFactory"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        public SpatialTimeSeriesDynamicReportDataSourceFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates this new instance.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        public Task<object> CreateAsync(DynamicReportGenerationParameters parameters, CancellationToken cancellationToken = default)
        {
            // The cast is required because Task<T> is not covariant: without it FromResult yields
            // a task of the concrete type, which does not convert to Task<object>. Completes
            // synchronously, and the token is not observed.
            return Task.FromResult((object)new SpatialTimeSeriesDynamicReportDataSource(parameters, serviceProvider));
        }

        #endregion
    }
}
