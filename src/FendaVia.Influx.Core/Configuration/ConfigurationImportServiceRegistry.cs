using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Configuration;

/// <summary>
/// The configuration imports (shapefile imports of areas, collection systems, meshes...) registered by name by the
/// modules; an import is created anew for each run.
/// </summary>
public static class ConfigurationImportServiceRegistry
{
    private static readonly ConcurrentDictionary<string, Type> Imports = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Registers the import <typeparamref name="T"/> under <paramref name="name"/> (a later registration of the name wins).
    /// </summary>
    public static void RegisterImportService<T>(string name)
        where T : IConfigurationImport
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        Imports[name] = typeof(T);
    }

    /// <summary>
    /// Gets the registered import names and types.
    /// </summary>
    public static IReadOnlyDictionary<string, Type> GetRegisteredImports()
    {
        return Imports.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Creates the import registered under <paramref name="name"/>; <c>null</c> when none is.
    /// </summary>
    public static IConfigurationImport Create(string name)
    {
        return !string.IsNullOrWhiteSpace(name) && Imports.TryGetValue(name, out var type)
            ? (IConfigurationImport)Activator.CreateInstance(type, nonPublic: true)
            : null;
    }
}
