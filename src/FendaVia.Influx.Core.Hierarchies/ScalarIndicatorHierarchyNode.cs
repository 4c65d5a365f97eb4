/*
 * Represents a scalar indicator as a hierarchy node under its owning entity. The constructor
 * copies the entity id, the indicator name, its title and its quantity. It builds a display unit
 * only when a unit exists, and it attaches a data source for this indicator on this entity.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators;

using Lordetro.Em2s.Application.TimeSeries;

using System;
using System.Runtime.Serialization;

using DataSource = Lordetro.Em2s.Application.TimeSeries.DataSource;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    public class ScalarIndicatorHierarchyNode : HierarchyNode
    {
        public ScalarIndicatorHierarchyNode(IEntityBase entity, ScalarIndicator indicator)
            : base(LocalizableString.FromString(indicator.LocalizableTitle.Value))
        {
            ValidationHelper.IsNotNull(entity);
            ValidationHelper.IsNotNull(indicator);

            this.EntityId = entity.Id;

            this.Identifier = indicator.Name;
            this.Name = indicator.LocalizableTitle.Value;
            // For example, an entity whose Influx full name is "Site A" and an indicator titled
            // "Flow" give "Site A > Flow".
            this.FullName = (entity as EntityBase).GetInfluxFullName() + " > " + this.Name;
            this.Quantity = indicator.Quantity;

            // Without a quantity or a unit, DisplayUnit stays null.
            if (this.Quantity != null && indicator.Quantity.Unit != null)
                this.DisplayUnit = new ClientUnit(indicator.Quantity.Unit);

            ScalarIndicator = indicator;
            DataSource = new ScalarIndicatorDataSource(indicator, entity.Id);
        }

        /// <summary>
        /// This property is not marked DataMember, unlike the properties below.
        /// </summary>
        public ScalarIndicator ScalarIndicator { get; private set; }

        [DataMember]
        public Guid EntityId { get; protected set; }

        [DataMember]
        public DataSource DataSource { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FullName { get; private set; }

        [DataMember]
        public string Identifier { get; set; }

        [DataMember]
        public Quantity Quantity { get; set; }

        [DataMember]
        public ClientUnit DisplayUnit { get; set; }
    }
}
