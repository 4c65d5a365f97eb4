/*
 * Registers form metadata for configuration entity types: which properties each form shows or
 * hides, which types render as drop-down lists, which arrays render as tables, and which
 * properties sit in an advanced section. Configure checks the service argument first. It then
 * registers the time series types through a helper, followed by the location, alarm, period,
 * connector, dimension, unit, quantity and conversion types. Every ForType call starts from
 * AllFieldsBehavior.ShowAll and then adjusts single properties in a fluent chain.
 */
using Lordetro.Em2s.Configuration.Services;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
	public class Em2sEntitiesConfigurationFormBuilder : IFormMetadataBuilder
	{
        public void Configure(IFormMetadataService metadataService)
        {
            ValidationHelper.IsNotNull(metadataService, null);

            ConfigureTimeSeriesMetadatas(metadataService);


            // Location arrays render as table rows; Location3D adds only Altitude to its explicit
            // list.
            metadataService.ForType<Location>(AllFieldsBehavior.ShowAll)
                           .UseTableModeInArray()
                           .Show(p => p.Latitude)
                           .Show(p => p.Longitude);

            metadataService.ForType<Location3D>(AllFieldsBehavior.ShowAll)
                .UseTableModeInArray()
                .Show(p => p.Altitude);

            // Alarm forms list the identifying fields together with Conditions and Level.
            metadataService.ForType<ScalarTimeSeriesAlarm>(AllFieldsBehavior.ShowAll)

                .Show(p => p.Conditions)
                .Show(p => p.Description)
                .Show(p => p.GroupName)
                .Show(p => p.Level)
                .Show(p => p.Mnemonic)
                .Show(p => p.Name);

            metadataService.ForType<PeriodSpan>(AllFieldsBehavior.ShowAll)
                .Show(e => e.Value)
                .Show(e => e.Unit)
                .Show(e => e.Offset);

            // Hide data connector scheduler :
            metadataService.ForType<DataConnector>(AllFieldsBehavior.ShowAll)
                .Hide(e => e.Scheduler);


            metadataService.ForType<Dimension>(AllFieldsBehavior.ShowAll)
                .Show(p => p.Name)
                .Show(p => p.Description)
                .Show(p => p.Mnemonic)
                .Show(p => p.Parent);

            // Unit and Quantity are the two types rendered as drop-down lists.
            metadataService.ForType<Unit>(AllFieldsBehavior.ShowAll)
               .AsDropDownList()
               .Show(p => p.Name)
               .Show(p => p.Description)
               .Show(p => p.Mnemonic)
               .Show(p => p.Parent)
               .Show(p => p.DefaultUnit)
               .Show(p => p.Offset)
               .Show(p => p.Scale)
               .Show(p => p.Symbol);

            
            // Quantity hides Parent and DisplayedSymbol while showing Unit, ValueNames, Symbol and
            // DisplayConfiguration.
            metadataService.ForType<Quantity>(AllFieldsBehavior.ShowAll)
                .AsDropDownList()
                .Show(p => p.Name)
                .Show(p => p.Description)
                .Show(p => p.Mnemonic)

                .Hide(p => p.Parent)

                .Show(p => p.DisplayConfiguration)
                .Hide(p => p.DisplayedSymbol)
                .Show(p => p.Unit)
                .Show(p => p.ValueNames)
                .Show(p => p.Symbol)
                ;
            
            // ValueName and ConversionElement arrays both render in table mode.
            metadataService.ForType<ValueName>(AllFieldsBehavior.ShowAll)
                .UseTableModeInArray();

            metadataService.ForType<ConversionElement>(AllFieldsBehavior.ShowAll)
                .UseTableModeInArray();
        }

        /// <summary>
        /// For TimeSeriesBase, Quantity and Source appear in the main section, while Alarms and
        /// IsDisabled sit between BeginAdvancedSection and EndAdvancedSection.
        /// </summary>
        private static void ConfigureTimeSeriesMetadatas(IFormMetadataService metadataService)
        {
            metadataService.ForType<TimeSeriesBase>(AllFieldsBehavior.ShowAll)
                .Show(p => p.Quantity)
                .Show(p => p.Source)
                .BeginAdvancedSection()
                .Show(p => p.Alarms)
                .Show(p => p.IsDisabled)
                .EndAdvancedSection();


            // Each of the four derived series types shows Validators and puts GapFiller in an
            // advanced section; only the two spatial types also show SpatialGrid. Every
            // BeginAdvancedSection in this method is closed by an EndAdvancedSection in the same
            // chain.
            metadataService.ForType<SpatialTimeSeries>(AllFieldsBehavior.ShowAll)
                .Show(e => e.SpatialGrid)

                .Show(p => p.Validators)
                .BeginAdvancedSection()

                .Show(p => p.GapFiller)
            .EndAdvancedSection();

            metadataService.ForType<Vector2DTimeSeries>(AllFieldsBehavior.ShowAll)
                .Show(p => p.Validators)
                .BeginAdvancedSection()

                .Show(p => p.GapFiller)
            .EndAdvancedSection();

            metadataService.ForType<SpatialVector2DTimeSeries>(AllFieldsBehavior.ShowAll)
                .Show(e => e.SpatialGrid)

                .Show(p => p.Validators)
                .BeginAdvancedSection()

                .Show(p => p.GapFiller)
                .EndAdvancedSection();

            metadataService.ForType<TableTimeSeries>(AllFieldsBehavior.ShowAll)
                .Show(p => p.Validators)
                .BeginAdvancedSection()

                .Show(p => p.GapFiller)
            .EndAdvancedSection();

        }
    }
}
