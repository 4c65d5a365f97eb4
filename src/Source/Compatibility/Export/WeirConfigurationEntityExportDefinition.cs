/*
 * Turns weir entities into a single configuration export. The constructor registers header texts,
 * each paired with a function that reads one value from a weir: common identity fields, the weir
 * type, the overflow-inclusion flag, the elevation and a set of linked time series. Export filters
 * a mixed entity collection down to weirs and passes them through that behavior. The behavior is
 * created once per instance and only read afterwards, and the export name is resolved from a
 * localized resource at export time.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration.Export.Definitions;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Configuration.Export
{
    public sealed class WeirConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
    {
        /// <summary>
        /// Set only in the constructor and reused unchanged by every Export call.
        /// </summary>
        private readonly DefaultConfigurationEntityExportBehavior<Weir> exportBehavior;

        /// <summary>
        /// Recomputed on each read, so the name follows the culture current when Export runs.
        /// </summary>
        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelWeir);

        /// <summary>
        /// Fixed English header texts, unlike the localized file name.
        /// </summary>
        internal static string HeaderIncludeInAreaOverflowVolume => "Include in area overflow volume";

        internal static string HeaderElevation => "Elevation";

        internal static string HeaderOverflowTimeSeries => "TS Overflow";

        internal static string HeaderIntrustionStateTimeSeries => "TS intrusion";

        internal static string HeaderNetworkLevelMeasurementTimeSeries => "TS Level network";

        internal static string HeaderRiverLevelMeasurementTimeSeries => "TS Level river";

        internal static string HeaderModelOverflowStateTimeSeries => "TS Modeled overflow";

        /// <summary>
        /// Always yields a one-element list, even when the input holds no weirs.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
        {
            return new List<ConfigurationExport>
            {
                new ConfigurationExport(exportBehavior.Export(FilterEntities(entities)), FileName)
            };
        }

        /// <summary>
        /// Lazily keeps only non-null Weir instances; enumeration happens when the behavior reads
        /// the sequence.
        /// </summary>
        private static IEnumerable<Weir> FilterEntities(IEnumerable<EntityBase> entities)
        {
            return entities.OfType<Weir>();
        }

        /// <summary>
        /// Static and taking a Weir, so it overloads object.GetType() rather than replacing it. The
        /// method group passed in the constructor binds here because only this overload takes one
        /// argument.
        /// </summary>
        private static string GetType(Weir entity)
        {
            return entity.Type.ToString();
        }

        /// <summary>
        /// Exports IncludeInOverflowCalculation under the include-in-area-overflow header. The
        /// property and header names differ, so searching by either alone will not find the other.
        /// </summary>
        private static string GetIncludeInAreaOverflowVolume(Weir entity)
        {
            return entity.IncludeInOverflowCalculation.ToString();
        }

        public WeirConfigurationEntityExportDefinition()
        {
            // Weir-specific headers sit between the common ones. Type and the inclusion flag use
            // the named helper methods, the elevation goes through
            // ConfigurationExportHelper.Format, and every time series link is reduced to its
            // identifier, ending with the shared fault series.
            exportBehavior = new DefaultConfigurationEntityExportBehavior<Weir>()
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, weir => weir.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderExternalIdentifier, weir => weir.ExternalId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderMnemonic, weir => weir.Mnemonic)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderCoordinates,
                    ConfigurationExportHelper.GetCoordinates)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderType, GetType)
                .RegisterExportDefinition(HeaderIncludeInAreaOverflowVolume, GetIncludeInAreaOverflowVolume)
                .RegisterExportDefinition(HeaderElevation, weir => ConfigurationExportHelper.Format(weir.WeirElevation))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFlowTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.FlowTimeSeries))
                .RegisterExportDefinition(HeaderOverflowTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.OverflowTimeSeries))
                .RegisterExportDefinition(HeaderIntrustionStateTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.IntrusionStateTimeSeries))
                .RegisterExportDefinition(HeaderNetworkLevelMeasurementTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.NetworkLevelMeasurementTimeSeries))
                .RegisterExportDefinition(HeaderRiverLevelMeasurementTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.RiverLevelMeasurementTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderModelFlowTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.ModelFlowTimeSeries))
                .RegisterExportDefinition(HeaderModelOverflowStateTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.ModelOverFlowStateTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFaultTimeSeries,
                    weir => ConfigurationExportHelper.GetTimeSeriesId(weir.FaultTimeSeries));
        }
    }
}
