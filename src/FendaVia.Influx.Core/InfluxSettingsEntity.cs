/*
 * Forms the base for settings stored as standalone entities. It adds a configuration-version
 * validation rule that rejects more than one stored entity of this instance's type.
 */
using System.Collections.Immutable;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx;

[DataContract(Name = nameof(InfluxSettingsEntity), Namespace = InfluxEntity.InfluxXmlNamespace)]
public abstract class InfluxSettingsEntity : InfluxEntity
{
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        // The store is queried with GetType() of this instance, so two entities of the same
        // concrete settings type produce the error.
        if(context.EntityStore.GetAll(GetType()).Count > 1)
        {
            context.AddError(GetType().Name + " settings should be unique.");
        }
    }
}
