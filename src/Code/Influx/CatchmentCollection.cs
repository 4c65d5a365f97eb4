/*
 * Abstract rain area whose sub-catchments are Catchment entities parented to it. They are found
 * either by filtering an entity list on Parent or through the save context by Id.
 */
namespace FendaVia.Influx.Entities
{
    using FendaVia.Influx.Execution;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    /// <summary>
    /// Represents a collection of catchments.
    /// </summary>
    [DataContract(Name = "CatchmentCollection", Namespace = "http://schemas.vendor.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Catchment))]
    public abstract class CatchmentCollection : RainArea
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CatchmentCollection"/> class.
        /// </summary>
        protected CatchmentCollection()
        { }

        public Catchment[] GetSubCatchments(IEnumerable<IEntityBase> entities)
            => entities.OfType<Catchment>().Where(o => o.Parent == this).ToArray();

        public TEntity[] GetEntitiesInsideArea<TEntity>(IExecutionEntityStore store)
            where TEntity : ILocalizableEntity
            => GetSubCatchments(store.Entities).SelectMany(c => store.GetEntitiesInsideArea<TEntity>(c)).ToArray();

        internal Catchment[] GetCatchments(IInfluxEntitySaveChangesContext context)
            => context.GetChildren<Catchment>(Id);
    }
}
