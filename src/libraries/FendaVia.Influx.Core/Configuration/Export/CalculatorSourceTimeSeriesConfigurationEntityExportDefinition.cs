/*
 * Exports, as one named table, the scalar time series whose compute method is an instant or
 * periodic mathematical expression calculator. Export filters the entities first, then the
 * behavior built in the constructor writes name, id, formula and a list of argument-to-series
 * links for each series. The formula and input selectors depend on that filter having run, since
 * they assume one of the two calculator types.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Configuration.Export.Definitions;

namespace FendaVia.Influx.Configuration.Export
{
    internal class CalculatorSourceTimeSeriesConfigurationEntityExportDefinition : IConfigurationEntityExportDefinition
    {
        private readonly DefaultConfigurationEntityExportBehavior<ScalarTimeSeries> defaultExportBehavior;

        internal static string FileName => (string)LocalizableString.FromFormatCurrentCulture(ConfigurationResources.ExportDefinitionLabelCalculatorSourceTimeSeries);

        /// <summary>
        /// A literal header here, while the id column uses the shared ConfigurationExportHelper
        /// header.
        /// </summary>
        internal static string HeaderName => "Name";

        internal static string HeaderFormula => "Formula";

        // Input series ids
        internal static string HeaderInputSeriesIds => "Input series ids";

        /// <summary>
        /// Filtering happens before the behavior sees any entity, which is what lets GetFormula
        /// read Expression without its own type check.
        /// </summary>
        public List<ConfigurationExport> Export(IEnumerable<EntityBase> entities) => new List<ConfigurationExport> { new ConfigurationExport(defaultExportBehavior.Export(FilterEntities(entities)), FileName) };

        /// <summary>
        /// Reads Expression through IMathematicalExpressionCalculator, so one selector serves both
        /// calculator types.
        /// </summary>
        private static string GetFormula(ScalarTimeSeries series) => (series.ComputeMethod as IMathematicalExpressionCalculator).Expression;

        /// <summary>
        /// The pattern tests bind the compute method to its concrete type so the matching overload
        /// below is chosen; any other compute method gives an empty cell.
        /// </summary>
        private static string GetInputSeriesIds(ScalarTimeSeries series)
        {
            if (series.ComputeMethod is InstantMathematicalExpressionCalculator calculator) return GetInputSeriesIds(calculator);
            if (series.ComputeMethod is PeriodicMathematicalExpressionCalculator periodicCalculator) return GetInputSeriesIds(periodicCalculator);
            return string.Empty;
        }

        /// <summary>
        /// One entry per input: with inputs x on series A and y on series B the cell is x,
        /// KeyValueLink, A, then ObjectsInCollectionSeparator, then y, KeyValueLink, B. No inputs
        /// give an empty string.
        /// </summary>
        private static string GetInputSeriesIds(InstantMathematicalExpressionCalculator calculator) =>
            string.Join(ConfigurationExportHelper.ObjectsInCollectionSeparator, calculator.Inputs.Select(input => $"{input.Argument}{ConfigurationExportHelper.KeyValueLink}{ConfigurationExportHelper.GetTimeSeriesId(input.Input)}"));

        /// <summary>
        /// Same format as the instant overload, reached through the periodic calculator's own
        /// Inputs.
        /// </summary>
        private static string GetInputSeriesIds(PeriodicMathematicalExpressionCalculator calculator) =>
            string.Join(ConfigurationExportHelper.ObjectsInCollectionSeparator, calculator.Inputs.Select(input => $"{input.Argument}{ConfigurationExportHelper.KeyValueLink}{ConfigurationExportHelper.GetTimeSeriesId(input.Input)}"));

        private static IEnumerable<ScalarTimeSeries> FilterEntities(IEnumerable<EntityBase> entities) => entities.OfType<ScalarTimeSeries>().Where(ts => ts.ComputeMethod is InstantMathematicalExpressionCalculator || ts.ComputeMethod is PeriodicMathematicalExpressionCalculator);

        public CalculatorSourceTimeSeriesConfigurationEntityExportDefinition()
        {
            defaultExportBehavior = new DefaultConfigurationEntityExportBehavior<ScalarTimeSeries>()
                .RegisterExportDefinition(HeaderName, ts => ts.Name)
                .RegisterExportDefinition(ConfigurationExportHelper.HeaderGuid, ConfigurationExportHelper.GetId)
                .RegisterExportDefinition(HeaderFormula, GetFormula)
                .RegisterExportDefinition(HeaderInputSeriesIds, GetInputSeriesIds);
        }
    }
}
