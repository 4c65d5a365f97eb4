/*
 * Summarises an entity with its element type and its counts of critical and warning events.
 * Because the Obsolete attribute has error set to true, any reference to this class is a compile
 * error.
 */
namespace FendaVia.Influx.Client
{
    using System;

    using FendaVia.Em2s;

    /// <summary>
    /// Previous web API
    /// </summary>
    [Obsolete("Previous web API", true)]
    public class ElementEvent
    {
        public ElementEvent(IEntityBase entity, ElementDataType elementType)
        {
            this.EntityId = ((IObjectBase)entity).Id;
            this.Name = entity.Name;
            // Type holds the full runtime type name including its namespace, as returned by
            // Type.ToString.
            this.Type = entity.GetType().ToString();
            this.ElementType = elementType.ToString();
        }

        public Guid EntityId { get; set; }

        public string ElementType { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// The event counts are not set by the constructor and start at zero.
        /// </summary>
        public int CriticalEvents { get; set; }

        public int WarningEvents { get; set; }
    }
}
