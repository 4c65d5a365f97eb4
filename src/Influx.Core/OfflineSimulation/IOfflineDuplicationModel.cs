using FendaVia.Influx.Entities;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.OfflineSimulation
{
    /// <summary>
    ///     Describe an entity that can duplicate a time series
    /// </summary>
    public interface IOfflineDuplicationModel<T> : IVersionableObject
    {
        /// <summary>
        /// Returns series of the same value type T as the model; the caller supplies the repository
        /// and metadata.
        /// </summary>
        TimeSeriesBase<T>[] GetExtraSeries(IConfigurationRepository repository, IModelMetadata modelMetadata);
    }
}
