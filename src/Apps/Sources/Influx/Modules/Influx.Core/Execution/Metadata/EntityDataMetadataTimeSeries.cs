/*
 * Metadata for a time series that keeps a property name separate from the display name passed to
 * the base. The property name is fixed at construction.
 */
namespace FendaVia.Influx.Execution
{
   public class EntityDataMetadataTimeSeries : EntityDataMetadata
    {
        public EntityDataMetadataTimeSeries(string propertyName, string displayName)
            : base(displayName)
        {
            this.PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }
}
