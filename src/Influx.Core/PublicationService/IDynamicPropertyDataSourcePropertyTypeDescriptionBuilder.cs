using FendaVia.Em2s;

// ReSharper disable once CheckNamespace

namespace FendaVia.Influx.PublicationService
{
    /// <summary>
    ///     Describes an object that build DynamicPropertyDataSource property type description
    /// </summary>
    public interface IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder
    {
        /// <summary>
        ///     Set description type property
        /// </summary>
        /// <param name="description">Description</param>
        /// <returns>Builder instance</returns>
        IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder WithDescription(LocalizableString description);

        /// <summary>
        ///     Set name type property
        /// </summary>
        /// <param name="summary">Name</param>
        /// <returns>Builder instance</returns>
        IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder WithSummary(LocalizableString summary);

        /// <summary>
        ///     Set operation
        /// </summary>
        /// <param name="operationName">Operation name</param>
        /// <returns></returns>
        IDynamicPropertyDataSourcePropertyTypeDescriptionBuilder WithOperationName(string operationName);
    }
}
