/*
 * Exports the flow meters among a set of configuration entities as one named table. The
 * constructor chains header-to-selector registrations onto a
 * DefaultConfigurationEntityExportBehavior for FlowMeter, and Export passes only FlowMeter
 * instances to it. Columns cover name, id, type, coordinates and five linked time series ids, each
 * turned into an id by ConfigurationExportHelper.GetTimeSeriesId; unlike the level meter export
 * there is no parent name column.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration.Export.Definitions;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Configuration.Export
{
    public sealed class FlowmeterConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
    {
        private readonly DefaultConfigurationEntityExportBehavior<FlowMeter> exportBehavior;

        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelFlowMeter);

        /// <summary>
        /// Always returns a one-element list, even when no flow meters are found.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities) => new List<ConfigurationExport> { new ConfigurationExport(exportBehavior.Export(FilterEntities(entities)), FileName) };

        /// <summary>
        /// OfType drops entities of other types and any null entries.
        /// </summary>
        private static IEnumerable<FlowMeter> FilterEntities(IEnumerable<EntityBase> entities) => entities.OfType<FlowMeter>();

        /// <summary>
        /// Bound by the method-group reference in the constructor because its FlowMeter parameter
        /// sets it apart from object.GetType.
        /// </summary>
        private static string GetType(FlowMeter entity) => entity.Type.ToString();

        public FlowmeterConfigurationEntityExportDefinition()
        {
            // The blank line in the chain splits the descriptive columns from the time series
            // columns; each time series selector passes its property through GetTimeSeriesId.
            exportBehavior = new DefaultConfigurationEntityExportBehavior<FlowMeter>()
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, fm => fm.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderExternalIdentifier, fm => fm.ExternalId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderMnemonic, fm => fm.Mnemonic)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderType, GetType)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderCoordinates, ConfigurationExportHelper.GetCoordinates)

                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFlowTimeSeries, fm => ConfigurationExportHelper.GetTimeSeriesId(fm.FlowTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderModelFlowTimeSeries, fm => ConfigurationExportHelper.GetTimeSeriesId(fm.ModelFlowTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderLevelTimeSeries, fm => ConfigurationExportHelper.GetTimeSeriesId(fm.LevelTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderModelLevelTimeSeries, fm => ConfigurationExportHelper.GetTimeSeriesId(fm.ModelLevelTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFaultTimeSeries, fm => ConfigurationExportHelper.GetTimeSeriesId(fm.FaultTimeSeries));
        }
    }
}
