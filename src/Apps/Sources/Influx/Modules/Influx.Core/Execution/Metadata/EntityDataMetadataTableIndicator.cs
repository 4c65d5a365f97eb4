/*
 * Metadata holding a table indicator, with the display name taken from the indicator's localizable
 * title value.
 */
namespace FendaVia.Influx.Execution
{
    using FendaVia.Influx.Indicators;

    public class EntityDataMetadataTableIndicator : EntityDataMetadata
    {
        public EntityDataMetadataTableIndicator(TableIndicator indicator)
            : base(indicator.LocalizableTitle.Value)
        {
            this.Indicator = indicator;
        }

        public TableIndicator Indicator { get; private set; }
    }
}
