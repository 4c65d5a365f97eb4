/*
 * Client view of a scalar indicator evaluated for one specific entity. It carries the entity id,
 * the indicator's name and localized title, a full path name, and a data source built from the
 * indicator and the entity id.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Indicators;
using Lordetro.Em2s.Application.TimeSeries;
using DataSource = Lordetro.Em2s.Application.TimeSeries.DataSource;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Hierarchies
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class ClientIndicatorHierarchyNode
    {
        public ClientIndicatorHierarchyNode(IEntityBase entity, ScalarIndicator indicator)
        {
            ValidationHelper.IsNotNull(entity);
            ValidationHelper.IsNotNull(indicator);

            EntityId = entity.Id;
            // Identifier keeps the indicator's name, while Name below holds its localized title
            // for display.
            Identifier = indicator.Name;
            Name = indicator.LocalizableTitle.Value;
            // The full name is the entity's full name, then " > ", then the title, for example "X
            // > Flow".
            FullName = (entity as EntityBase).GetInfluxFullName() + " > " + Name;

            DataSource = new ScalarIndicatorDataSource(indicator, entity.Id);
        }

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
    }
}
