/*
 * Supplies container criteria made of one name, the default container name that the base
 * constructor reads from the time series configuration section.
 */
using FendaVia.Influx.Execution.Containers.DataContainerCriteria;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Default influx dataContainer criteria provider
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class DefaultInfluxTimeSeriesDataContainerCriteriaProvider : InfluxTimeSeriesDataContainerCriteriaProviderBase
    {
        /// <inheritdoc />
        public override InfluxTimeSeriesDataContainerCriteria GetDataContainerCriteria()
        {
            // A new criteria object with a new one-item list is built on every call.
            return new InfluxTimeSeriesDataContainerCriteria
            {
                ContainersNames = new List<string>
                {
                    DefaultContainerName
                }
            };
        }
    }
}
