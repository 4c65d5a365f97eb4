/*
 * Metadata for an attached time series, where the property name is used both as PropertyName and
 * as the display name.
 */
namespace FendaVia.Influx.Execution
{
    using System.Runtime.Serialization;

    public class EntityDataMetadataAttachedTimeSeries : EntityDataMetadata
    {
        public EntityDataMetadataAttachedTimeSeries(string propertyName)
            : base(propertyName)
        {
            this.PropertyName = propertyName;
        }

        [DataMember]
        public string PropertyName { get; set; }
    }
}
