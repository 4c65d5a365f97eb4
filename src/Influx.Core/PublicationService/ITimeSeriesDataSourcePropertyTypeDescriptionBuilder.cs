using FendaVia.Em2s;
// ReSharper disable once CheckNamespace

namespace FendaVia.Influx.PublicationService
{
    /// <summary>
    ///     Describes an object that build TimeSeriesDataSource property type description
    /// </summary>
    public interface ITimeSeriesDataSourcePropertyTypeDescriptionBuilder
    {
        /// <summary>
        ///     Set description type property
        /// </summary>
        /// <param name="description">Description</param>
        /// <returns>Builder instance</returns>
        ITimeSeriesDataSourcePropertyTypeDescriptionBuilder WithDescription(LocalizableString description);

        /// <summary>
        ///     Set name type property
        /// </summary>
        /// <param name="summary">Summary</param>
        /// <returns>Builder instance</returns>
        ITimeSeriesDataSourcePropertyTypeDescriptionBuilder WithSummary(LocalizableString summary);

        /// <summary>
        ///     Set operation
        /// </summary>
        /// <param name="operationName">Operation name</param>
        /// <returns></returns>
        ITimeSeriesDataSourcePropertyTypeDescriptionBuilder WithOperationName(string operationName);
    }
}
