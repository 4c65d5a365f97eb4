/*
 * Pairs an entity type with one static parameter read from the entity model file.
 */
using System;

namespace FendaVia.Influx.ApplicationConfiguration;

public class EntityModelStaticParameters
{
    public EntityModelStaticParameters()
    {
    }

    public Type EntityType { get; set; }

    public StaticParameterConfiguration StaticParameter { get; set; }
}
