/*
 * Adds a UTC system time zone to a configuration unless one with the same mnemonic already exists.
 * FindSystemTimeZoneById throws TimeZoneNotFoundException if the host has no zone with Id "UTC".
 * The zone's Id serves as both key and mnemonic.
 */
using System;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration.Providers
{
    public class ConfigurationSystemTimeZoneAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public void Configure(IAutoConfigurationVersionContext context)
        {
            var tz = TimeZoneInfo.FindSystemTimeZoneById("UTC");
            var timezoneEntityToImport = new SystemTimeZone(tz.Id)
            {
                Mnemonic = tz.Id,
                Description = tz.ToString()
            };
            var existingSystemTimeZones = context.Entities.OfType<SystemTimeZone>().ToList();
            if (!existingSystemTimeZones.Any(tz => tz.Mnemonic == timezoneEntityToImport.Mnemonic))
            {
                context.AddEntity(timezoneEntityToImport);
            }
        }
    }
}
