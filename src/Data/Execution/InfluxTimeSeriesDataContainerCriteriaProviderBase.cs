using FendaVia.Influx.Execution.Containers.DataContainerCriteria;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Base class to implement influx dataContainer criteria provider
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class InfluxTimeSeriesDataContainerCriteriaProviderBase :
        IInfluxTimeSeriesDataContainerCriteriaProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        protected InfluxTimeSeriesDataContainerCriteriaProviderBase()
        {
            // The section is read once, when the provider is constructed, so later changes to the
            // configured default name only reach providers created afterwards.
            DefaultContainerName = TimeSeriesSection.GetSection().DefaultContainerName;
        }

        /// <summary>
        /// Provider default dataContainer name
        /// </summary>
        protected string DefaultContainerName { get; }

        /// <inheritdoc />
        public abstract InfluxTimeSeriesDataContainerCriteria GetDataContainerCriteria();
    }
}
