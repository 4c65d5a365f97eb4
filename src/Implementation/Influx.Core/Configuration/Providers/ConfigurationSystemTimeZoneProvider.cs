/*
 * Provides the same UTC time zone default as an import source. It adds each given SystemTimeZone
 * to the repository unless its mnemonic is already stored, and ignores items in entities of other
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;

namespace FendaVia.Influx.Configuration.Providers
{
    public class ConfigurationSystemTimeZoneProvider : IConfigurationProvider<SystemTimeZone>
    {
        public static SystemTimeZone GetDefaultToImport()
        {
            var tz = TimeZoneInfo.FindSystemTimeZoneById("UTC");
            return new SystemTimeZone(tz.Id) { Mnemonic = tz.Id, Description = tz.ToString() };
        }

        public void Import<T>(IConfigurationRepository repository, IModelMetadata modelMetadata, IEnumerable<T> entities)
        {
            // The existing list is read only once, so two input zones with the same mnemonic are
            // both added.
            var existingSystemTimeZones = repository.GetEntities<SystemTimeZone>(modelMetadata).ToList();

            foreach (var systemTimeZone in entities.OfType<SystemTimeZone>())
            {
                Import(repository, existingSystemTimeZones, systemTimeZone);
            }
        }

        private void Import(IConfigurationRepository repository, IEnumerable<SystemTimeZone> existingSystemTimeZones,
            SystemTimeZone systemTimeZone)
        {
            if (!existingSystemTimeZones.Any(tz => tz.Mnemonic == systemTimeZone.Mnemonic))
            {
                repository.Add(systemTimeZone);
            }
        }
    }
}
