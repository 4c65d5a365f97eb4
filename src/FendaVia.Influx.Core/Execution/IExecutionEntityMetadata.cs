using System;
using System.Collections;

using FendaVia.Em2s;
using FendaVia.Em2s.Metadata;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Discovers metadata at runtime behavior from Influx Execution.
    /// </summary>
    public interface IExecutionEntityMetadata
    {
        /// <summary>
        /// Gets the type metadata from a defined type.
        /// </summary>
        /// <param name="dataContractFullName">Data contract full name.</param>
        /// <returns>A <see cref="TypeMetadataBase"/>.</returns>
        TypeMetadataBase GetTypeMetadata(string dataContractFullName);

        /// <summary>
        /// Gets the type metadata from a defined type.
        /// </summary>
        /// <param name="clrType">Clr type of the entity.</param>
        /// <returns>A <see cref="TypeMetadataBase"/>.</returns>
        TypeMetadataBase GetTypeMetadata(Type clrType);

        /// <summary>
        /// Get time series contained in an entities.
        /// </summary>
        /// <param name="objectInstance">Object instance to analyse.</param>
        /// <returns>Time series contained in an entity.</returns>
        ScalarTimeSeries[] GetScalarTimeSeries(object objectInstance);

        /// <summary>
        /// Get entities referenced in an entity.
        /// </summary>
        /// <param name="objectInstance">Object instance to analyse.</param>
        /// <returns>Entities contained in an entity.</returns>
        IEntityReference[] GetEntityReferences(object objectInstance);

        /// <summary>
        /// Gets data collections in an entity.
        /// </summary>
        /// <param name="objectInstance">Data collections.</param>
        /// <returns>Returns data collections in an entity.</returns>
        IEnumerable[] GetCollections(object objectInstance);

        /// <summary>
        /// Tries to get the value of a data member from object instance.
        /// </summary>
        /// <typeparam name="TValue">Type of the value to return.</typeparam>                                                   
        /// <param name="objectInstance">Object instance to analyse.</param>
        /// <param name="memberName">The member name in the type to set the value.</param>
        /// <param name="value">The returned value.</param>
        /// <returns>Return false if the value is not available, true if the value is available and sets it in the parameter value.</returns>
        bool TryGetDataMemberValue<TValue>(object objectInstance, string memberName, out TValue value);
    }
}
