/*
 * A widget built from a client composition context that carries one serialized entity identifier.
 */
using FendaVia.Influx.Client;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Plant.Widgets
{
    public class GateWidget : Widget
    {
        public GateWidget(IClientCompositionContext context)
            : base(context)
        {
        }

        [DataMember]
        public Guid EntityId { get; set; }

    }
}
