/*
 * Adds an Influx save hook to attached properties. After the base save runs, OnSave gets an Influx
 * save context from the saving context's services and passes it to the overridable
 * OnSaveInfluxEntity, which does nothing unless a subclass overrides it.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
    [DataContract(Name = "InfluxAttachedPropertyOf{0}", Namespace = Constants.SchemaNamespace)]
    public abstract class InfluxAttachedProperty<TEntity> : AttachedProperty<TEntity>
        where TEntity : class
    {
        protected override void OnSave(IEntitySavingContext context)
        {
            base.OnSave(context);
            var influxContext = context.GetService<IInfluxEntitySaveChangesContextFactory>().GetContext(context);
            OnSaveInfluxEntity(influxContext);
        }

        protected virtual void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
        }
    }
}
