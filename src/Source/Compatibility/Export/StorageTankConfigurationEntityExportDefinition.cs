/*
 * Builds the storage tank configuration export. The constructor registers header texts with
 * functions that read each tank's name, identifiers, coordinates, maximum volume and linked time
 * series. Export then sends the tanks found in a mixed entity collection through that behavior,
 * under a culture-dependent name, as a single export.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration.Export.Definitions;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Configuration.Export
{
    public class StorageTankConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
    {
        private readonly DefaultConfigurationEntityExportBehavior<StorageTank> exportBehavior;

        /// <summary>
        /// Evaluated on each read, so it reflects the culture current when Export runs.
        /// </summary>
        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelStorageTank);

        internal static string HeaderMaxVolume => "Max volume";

        internal static string HeaderVolumeTimeSeries => "TS Volume";

        internal static string HeaderModelVolumeTimeSeries => "TS Model volume";

        internal static string HeaderHasMajorFaultTimeSeries => "TS Has major fault";

        /// <summary>
        /// Public, unlike the private filters in the gate and weir definitions. OfType skips nulls
        /// and non-tank entities and yields results lazily.
        /// </summary>
        public IEnumerable<StorageTank> GetEntities(IEnumerable<EntityBase> entities)
        {
            return entities.OfType<StorageTank>();
        }

        /// <summary>
        /// Produces exactly one export per call; with no tanks, the behavior is still called with
        /// an empty sequence.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
        {
            return new List<ConfigurationExport>
            {
                new ConfigurationExport(exportBehavior.Export(GetEntities(entities)), FileName)
            };
        }

        public StorageTankConfigurationEntityExportDefinition()
        {
            // Common headers are registered first, then the tank headers. The maximum volume goes
            // through ConfigurationExportHelper.Format, and each time series link is reduced to
            // its identifier.
            exportBehavior = new DefaultConfigurationEntityExportBehavior<StorageTank>()
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, fm => fm.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderExternalIdentifier, st => st.ExternalId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderMnemonic, st => st.Mnemonic)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderCoordinates,
                    ConfigurationExportHelper.GetCoordinates)
                .RegisterExportDefinition(HeaderMaxVolume,
                    st => ConfigurationExportHelper.Format(st.MaximumVolume))
                .RegisterExportDefinition(HeaderVolumeTimeSeries,
                    st => ConfigurationExportHelper.GetTimeSeriesId(st.VolumeTimeSeries))
                .RegisterExportDefinition(HeaderModelVolumeTimeSeries,
                    st => ConfigurationExportHelper.GetTimeSeriesId(st.ModelVolumeTimeSeries))
                .RegisterExportDefinition(HeaderHasMajorFaultTimeSeries,
                    st => ConfigurationExportHelper.GetTimeSeriesId(st.HasMajorFaultsTimeSeries));
        }
    }
}
