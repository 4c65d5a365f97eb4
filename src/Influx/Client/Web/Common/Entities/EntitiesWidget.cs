namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Widget list of time series widget
    /// </summary>
    public class EntitiesWidget : Widget
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EntitiesWidget"/> class.
        /// </summary>
        /// <param name="context">The client entities context.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="entities">The entities.</param>
        public EntitiesWidget(IClientCompositionContext context, EntityBase parent, IEnumerable<EntityBase> entities) : base(context)
        {
            // ToString gives the namespace-qualified runtime type name of the parent. The parent
            // must not be null.
            this.EntityType = parent.GetType().ToString();
            this.EntityId = parent.Id;
            // This query is deferred. Each enumeration of Entities rebuilds the EntityWidget
            // objects and sorts them again. OrderBy keeps the input order among equal names.
            this.Entities = entities
                                .Select(entity => new EntityWidget(entity))
                                .OrderBy(e => e.Name);
        }

        /// <summary>
        /// Gets the entity parent type.
        /// </summary>
        /// <value>
        /// The type of the root.
        /// </value>
        public String EntityType
        {
            get; private set;
        }

        /// <summary>
        /// Gets the entity parent identifier.
        /// </summary>
        /// <value>
        /// The root identifier.
        /// </value>
        public Guid EntityId
        {
            get; private set;
        }

        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <value>
        /// The entities.
        /// </value>
        public IEnumerable<EntityWidget> Entities
        {
            get; private set;
        }
    }
}
