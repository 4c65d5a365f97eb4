/*
 * Plain holder for one attached scalar time series read from the entity model file, with an
 * optional quantity and default source type.
 */
using System;

namespace FendaVia.Influx.ApplicationConfiguration;

public class EntityModelAttachedTimeSeries
{
    public EntityModelAttachedTimeSeries() { }
    
    public Type EntityType { get; set; }

    public string Tag { get; set; }

    public string Name { get; set; }

    public StandardQuantities? Quantity { get; set; }

    public Type DefaultSourceType { get; set; }
}
