namespace FendaVia.Influx.Events
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Details entity event generator.
    /// </summary>
    public sealed class EventDefinitionInstance : IEventDefinitionInstance
    {
        /// <summary>
        /// Invoked with ComputedEntity, not Entity, whenever detection runs.
        /// </summary>
        private readonly EntityEventDataMethod method;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDefinitionInstance"/> class.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="definition">The definition.</param>
        /// <param name="method">A processing method used to compute event.</param>
        /// <param name="sources">Collections of time series to process.</param>
        public EventDefinitionInstance(IEntityBase entity, EventDefinition definition, EntityEventDataMethod method, params TimeSeriesBase[] sources)
        {
            // No argument is validated. Entity and ComputedEntity begin as the same entity.
            this.Entity = entity;
            this.ComputedEntity = entity;
            this.Definition = definition;
            this.method = method;
            // The params array is stored by reference. Later changes the caller makes to it show
            // through Sources.
            this.Sources = sources;
        }

        #region IEventDefinitionInstance Members

        /// <summary>
        /// Gets the entity to process.
        /// </summary>
        /// <value>The entity.</value>
        public IEntityBase Entity { get; private set; }

        /// <summary>
        /// Gets the computed entity for this instance
        /// </summary>
        /// <value>The computed entity.</value>
        public IEntityBase ComputedEntity { get; private set; }

        /// <summary>
        /// Gets the event definition.
        /// </summary>
        /// <value>The definition.</value>
        public EventDefinition Definition { get; private set; }

        /// <summary>
        /// Gets the sources.
        /// </summary>
        /// <value>The sources.</value>
        public TimeSeriesBase[] Sources { get; private set; }

        /// <summary>
        /// Gets the minimal detection duration.
        /// </summary>
        /// <value>The detection duration.</value>
        public TimeSpan MinimalDetectionDuration { get; private set; }

        /// <summary>
        /// Gets the close duration.
        /// </summary>
        /// <value>The close duration.</value>
        public TimeSpan CloseDuration { get; private set; }

        /// <summary>
        /// Sets the minimal detection duration.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>
        /// This instance is returned for chaining pupose.
        /// </returns>
        public IEventDefinitionInstance SetMinimalDetectionDuration(TimeSpan duration)
        {
            // Until this is called the value is TimeSpan.Zero. Any event with a positive total
            // occurrence duration is then promoted to New and ends Over rather than Deleted.
            this.MinimalDetectionDuration = duration;
            return this;
        }

        /// <summary>
        /// Sets the close duration.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>
        /// This instance is returned for chaining pupose.
        /// </returns>
        public IEventDefinitionInstance SetCloseDuration(TimeSpan duration)
        {
            // Until this is called the value is TimeSpan.Zero. Any non-negative gap then closes
            // the event, so each occurrence becomes its own event unless occurrences overlap.
            this.CloseDuration = duration;
            return this;
        }

        /// <summary>
        /// Changes the attached entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// The <see cref="IEventDefinitionInstance"/> for chaining pupose.
        /// </returns>
        public IEventDefinitionInstance ChangeAttachedEntity(IEntityBase entity)
        {
            // Only Entity changes. Detection still runs on ComputedEntity, while the events
            // produced are attached to the new Entity.
            this.Entity = entity;
            return this;
        }

        /// <summary>
        /// Executes the detection.
        /// </summary>
        /// <param name="context">The context used to compute event data.</param>
        /// <returns>
        /// An enumerable that can be used to enumerate all of the <see cref="EventData"/> stream of events.
        /// </returns>
        public IEnumerable<EventData> ExecuteEventDataDetection(EntityEventDataComputeContext context)
        {
            // ComputedEntity is used so that changing the attached entity does not change which
            // entity is analysed.
            return this.method(this.ComputedEntity, context);
        }

        #endregion
    }
}
