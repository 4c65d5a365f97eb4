/*
 * Turns rectangular gate entities into a single configuration export. The constructor builds one
 * export behavior by registering header texts, in a fixed sequence, each paired with a function
 * that reads one value from a gate. Export then narrows a mixed entity collection down to gates
 * and hands them to that behavior. The behavior field is built once per instance and is only read
 * after that. The export's name comes from a localized resource, while the gate-specific headers
 * are fixed English strings.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Configuration.Export.Definitions;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Configuration.Export
{
    public class RectangularGateConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
    {
        /// <summary>
        /// Holds the header-to-selector registrations. It is assigned only in the constructor, so
        /// every Export call on the same instance uses the same registrations.
        /// </summary>
        private readonly DefaultConfigurationEntityExportBehavior<RectangularGate> exportBehavior;

        /// <summary>
        /// Evaluated again on every read, so the name follows the culture current when Export runs,
        /// not the culture at construction time.
        /// </summary>
        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelRectangularGate);

        /// <summary>
        /// Fixed header texts that are not localized. Each is paired with a gate value in the
        /// constructor; the shared headers used there come from ConfigurationExportHelper instead.
        /// </summary>
        internal static string HeaderInvertElevation => "Invert elevation";

        internal static string HeaderHeightOrifice => "Height orifice";

        internal static string HeaderOpeningDirection => "Opening direction";

        internal static string HeaderZeroPercentOpeningPosition => "0% opening position";

        internal static string HeaderHundredPercentOpeningPosition => "100% opening position";

        internal static string HeaderGatePositionTimeSeries => "TS Gate position";

        internal static string HeaderClosedLimitSwitchTimeSeries => "TS Close switch";

        internal static string HeaderOpenedLimitSwitchTimeSeries => "TS Opened switch";

        internal static string HeaderModeledGatePositionTimeSeries => "TS modeled gate position";

        internal static string HeaderModeledOpeningPercentageTimeSeries => "TS modeled opening percentage";

        /// <summary>
        /// Always returns a list with exactly one ConfigurationExport. When the input holds no
        /// gates, the behavior still runs, on an empty sequence.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities)
        {
            return new List<ConfigurationExport>
            {
                new ConfigurationExport(exportBehavior.Export(FilterEntities(entities)), FileName)
            };
        }

        /// <summary>
        /// OfType drops null entries and entities of other types, and it is lazy, so filtering
        /// happens only as the behavior enumerates the sequence.
        /// </summary>
        private static IEnumerable<RectangularGate> FilterEntities(IEnumerable<EntityBase> entities)
        {
            return entities.OfType<RectangularGate>();
        }

        /// <summary>
        /// A named method so it can be passed as a method group; the exported text is whatever
        /// ToString yields for the direction value.
        /// </summary>
        private static string GetOpeningDirection(RectangularGate rectangularGate)
        {
            return rectangularGate.OpeningDirection.ToString();
        }

        public RectangularGateConfigurationEntityExportDefinition()
        {
            // Each call adds one header with the function that yields its text for a gate.
            // Elevations and positions pass through ConfigurationExportHelper.Format, and linked
            // time series are reduced to an identifier by GetTimeSeriesId. The result of the chain
            // is what gets stored, so every registration has to stay inside this one expression.
            exportBehavior = new DefaultConfigurationEntityExportBehavior<RectangularGate>()
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderName, fm => fm.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderExternalIdentifier, rg => rg.ExternalId)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderMnemonic, rg => rg.Mnemonic)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderCoordinates,
                    ConfigurationExportHelper.GetCoordinates)
                .RegisterExportDefinition(HeaderInvertElevation,
                    rg => ConfigurationExportHelper.Format(rg.LowInvert))
                .RegisterExportDefinition(HeaderHeightOrifice,
                    rg => ConfigurationExportHelper.Format(rg.OrificeHeight))
                .RegisterExportDefinition(HeaderOpeningDirection, GetOpeningDirection)
                .RegisterExportDefinition(HeaderZeroPercentOpeningPosition,
                    rg => ConfigurationExportHelper.Format(rg.ZeroPercentOpenPosition))
                .RegisterExportDefinition(HeaderHundredPercentOpeningPosition,
                    rg => ConfigurationExportHelper.Format(rg.HundredPercentOpenPosition))
                .RegisterExportDefinition(HeaderGatePositionTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.GatePositionTimeSeries))
                .RegisterExportDefinition(HeaderClosedLimitSwitchTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.ClosedLimitSwitchTimeSeries))
                .RegisterExportDefinition(HeaderOpenedLimitSwitchTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.OpenedLimitSwitchTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFlowTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.FlowTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderModelFlowTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.ModeledFlowTimeSeries))
                .RegisterExportDefinition(HeaderModeledGatePositionTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.ModeledGatePositionTimeSeries))
                .RegisterExportDefinition(HeaderModeledOpeningPercentageTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.ModeledOpeningPercentageTimeSeries))
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderFaultTimeSeries,
                    rg => ConfigurationExportHelper.GetTimeSeriesId(rg.FaultTimeSeries));
        }
    }
}
