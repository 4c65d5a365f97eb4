/*
 * Turns the level meters among a set of configuration entities into one named export. The
 * constructor chains header-to-selector pairs onto a DefaultConfigurationEntityExportBehavior for
 * LevelMeter, and Export hands it only the LevelMeter instances. The selectors cover name, parent,
 * id, type, coordinates and three linked time series ids, most of them taken from
 * ConfigurationExportHelper.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration.Export.Definitions;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Configuration.Export
{
    public sealed class LevelMeterConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; it holds every header-and-selector
        /// pair, so a new column means a new call in that chain.
        /// </summary>
        private readonly DefaultConfigurationEntityExportBehavior<LevelMeter> exportBehavior;

        /// <summary>
        /// Expression-bodied, so the label is read again from ConfigurationResources on every
        /// access rather than cached.
        /// </summary>
        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelLevelMeter);

        /// <summary>
        /// OfType skips entities of other types and null entries, and the result is always a
        /// one-element list, even when no level meters are present.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities) => new List<ConfigurationExport> { new ConfigurationExport(exportBehavior.Export(entities.OfType<LevelMeter>()), FileName) };

        /// <summary>
        /// Passed below as a method group; its LevelMeter parameter sets it apart from
        /// object.GetType, so this overload is the one bound.
        /// </summary>
        private static string GetType(LevelMeter entity) => entity.Type.ToString();

        public LevelMeterConfigurationEntityExportDefinition()
        {
            exportBehavior = new DefaultConfigurationEntityExportBehavior<LevelMeter>()
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, fm => fm.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderParentName, ConfigurationExportHelper.GetParentName)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderExternalIdentifier, lm => lm.ExternalId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderMnemonic, lm => lm.Mnemonic)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderType, GetType)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderCoordinates, ConfigurationExportHelper.GetCoordinates)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderLevelTimeSeries, lm => ConfigurationExportHelper.GetTimeSeriesId(lm.LevelTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderModelLevelTimeSeries, lm => ConfigurationExportHelper.GetTimeSeriesId(lm.ModelLevelTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFaultTimeSeries, lm => ConfigurationExportHelper.GetTimeSeriesId(lm.FaultTimeSeries));
        }
    }
}
