/*
 * Abstract base for metadata describing entity data, holding a serializable display name that each
 * subclass constructor supplies.
 */
namespace FendaVia.Influx.Execution
{
    using System.Runtime.Serialization;

    public abstract  class EntityDataMetadata
    {
        public EntityDataMetadata(string displayName)
        {
            this.DisplayName = displayName;
        }

        [DataMember]
        public string DisplayName { get; set; }
    }
}
