/*
 * Metadata holding an instant indicator, built like EntityDataMetadataInstantIndicator, with the
 * display name taken from the indicator's localizable title value.
 */
namespace FendaVia.Influx.Execution
{
    using FendaVia.Influx.Indicators;

    public class EntityDataMetadataInstantIntervalIndicator : EntityDataMetadata
    {
       public EntityDataMetadataInstantIntervalIndicator(InstantIndicator indicator)
            : base(indicator.LocalizableTitle.Value)
        {
            this.Indicator = indicator;
        }

        public InstantIndicator Indicator { get; private set; }
    }
}
