/*
 * Metadata holding a scalar indicator, with the display name taken from the indicator's
 * localizable title value.
 */
namespace FendaVia.Influx.Execution
{
    using FendaVia.Influx.Indicators;

    public class EntityDataMetadataScalarIndicator : EntityDataMetadata
    {
        public EntityDataMetadataScalarIndicator(ScalarIndicator indicator)
            : base(indicator.LocalizableTitle.Value)
        {
            this.Indicator = indicator;
        }

        public ScalarIndicator Indicator { get; private set; }
    }
}
