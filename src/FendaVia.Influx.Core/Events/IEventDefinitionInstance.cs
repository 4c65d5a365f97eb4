using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Represents an event definition instance
    /// </summary>
    public interface IEventDefinitionInstance
    {
        /// <summary>
        /// Gets the entity linked to the instance
        /// </summary>
        IEntityBase Entity { get; }

        /// <summary>
        /// Gets the entity computed linked to the instance
        /// </summary>
        IEntityBase ComputedEntity { get; }

        /// <summary>
        /// The event definition
        /// </summary>
        EventDefinition Definition { get; }

        /// <summary>
        /// Gets the minimal detection duration
        /// </summary>
        TimeSpan MinimalDetectionDuration { get; }

        /// <summary>
        /// Gets the close duration
        /// </summary>
        TimeSpan CloseDuration { get; }

        /// <summary>
        /// Default time delay for DetectionSource settings 'MinimalDetectionDuration'
        /// </summary>
        IEventDefinitionInstance SetMinimalDetectionDuration(TimeSpan duration);

        /// <summary>
        /// Default time delay for DetectionSource settings 'CloseDuration'
        /// </summary>
        IEventDefinitionInstance SetCloseDuration(TimeSpan duration);

        /// <summary>
        /// Changes the decail entity of the event instance
        /// </summary>
        /// <param name="entity">The entity</param>
        IEventDefinitionInstance ChangeAttachedEntity(IEntityBase entity);
    }
}
