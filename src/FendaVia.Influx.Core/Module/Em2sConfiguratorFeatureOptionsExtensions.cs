/*
 * Registers with the Em2s configurator options every non-abstract type in an assembly that derives
 * from, or is, a chosen base type. The non-generic overload uses Em2s.EntityBase as that base.
 */
using System.Linq;
using System.Reflection;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Module
{
    public static class Em2sConfiguratorFeatureOptionsExtensions
    {
        public static void RegisterObjectEntitiesFromAssembly(this Em2sConfiguratorFeatureOptions options, Assembly assembly)
        {
            RegisterObjectEntitiesFromAssembly<Em2s.EntityBase>(options, assembly);
        }

        public static void RegisterObjectEntitiesFromAssembly<TBaseType>(this Em2sConfiguratorFeatureOptions options, Assembly assembly)
        {
            var baseType = typeof(TBaseType);
            // Interfaces count as abstract, so they are skipped. GetTypes throws
            // ReflectionTypeLoadException if any type in the assembly cannot load.
            var candidateTypes = assembly.GetTypes()
                .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract).ToArray();

            foreach (var structureType in candidateTypes)
            {
                options.RegisterObject(structureType);
            }
        }
    }
}
