using FendaVia.Em2s.Metadata;

namespace FendaVia.Influx.Client.DataSources;

/// <summary>
/// Type name helper class
/// </summary>
internal static class TypeNameHelper
{
    /// <summary>
    /// Gets the types and subtypes from a list of type names
    /// </summary>
    /// <param name="typeNames">The type names.</param>
    /// <param name="modelMetadata">The model metadata.</param>
    /// <returns>A list of a types and their subtypes</returns>
    internal static Type[] GetTypesAndSubtypesFromTypeNames(IEnumerable<string> typeNames, IModelMetadata modelMetadata)
    {
        // Distinct collapses types reached through several names, for example the short and full
        // name of the same type.
        return typeNames.SelectMany(typeName => GetTypesAndSubtypesFromTypeName(typeName, modelMetadata)).Distinct().ToArray();
    }

    /// <summary>
    /// Gets the types and subtypes from a type name
    /// </summary>
    /// <param name="typeName">The type name.</param>
    /// <param name="modelMetadata">The model metadata.</param>
    /// <returns>A list of a types and their subtypes</returns>
    private static Type[] GetTypesAndSubtypesFromTypeName(string typeName, IModelMetadata modelMetadata)
    {
        // An unknown name yields an empty result rather than an error.
        return modelMetadata.Types
            .Where(type => type.Name == typeName || type.ClrType.FullName == typeName)
            .SelectMany(GetTypeAndSubtypes)
            .ToArray();
    }

    /// <summary>
    /// Gets the type and its subtypes
    /// </summary>
    /// <param name="type">The type metadata.</param>
    /// <returns>A list of a types and their subtypes</returns>
    private static Type[] GetTypeAndSubtypes(TypeMetadataBase type)
    {
        // Union also drops duplicates and adds the type itself after its derived types.
        return type.GetAllDerivedTypes()
            .Select(typeMetadata => typeMetadata.ClrType)
            .Union(new List<Type> { type.ClrType })
            .ToArray();
    }
}
