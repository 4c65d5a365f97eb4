/*
 * Imports a sequence of entities of any element type into a configuration repository, using model
 * metadata.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using System.Collections.Generic;

namespace FendaVia.Influx.Configuration.Providers;

public interface IConfigurationProvider<T>
{
    void Import<T0>(IConfigurationRepository repository, IModelMetadata modelMetadata, IEnumerable<T0> entities);
}
