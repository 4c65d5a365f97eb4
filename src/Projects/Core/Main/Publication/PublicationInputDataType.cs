using FendaVia.Influx.Entities;

namespace FendaVia.Influx
{
    /// <summary>
    /// The data a published time series item reads (its <c>InputDataType</c>): the observed samples, or the best
    /// samples (observed, then forecast).
    /// </summary>
    public static class PublicationInputDataType
    {
        public const ModelInputDataSamplesTypes Observed = ModelInputDataSamplesTypes.Observed;

        public const ModelInputDataSamplesTypes Best = ModelInputDataSamplesTypes.Best;
    }
}
