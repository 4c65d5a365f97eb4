namespace FendaVia.Influx.Events
{
    using FendaVia.Em2s;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Define the event type to detect.
    /// </summary>
    public sealed class EventDefinition
    {
        /// <summary>
        /// Registered definitions are shared process-wide. Their settings are frozen once Register
        /// has run, except EventType, which has an internal setter.
        /// </summary>
        private readonly Guid id;
        private readonly EventCategory category;
        private readonly IEventQuantificationMethod eventQuantificationMethod;
        private readonly IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod;

        /// <summary>
        /// Set only by the EventType constructor or the internal setter. It stays null for a
        /// definition built from a StandardEventTypes value, and FromEventType skips such
        /// definitions.
        /// </summary>
        private EventType eventType;

        /// <summary>
        /// Set only by the StandardEventTypes constructor. It is null for definitions built from an
        /// EventType, so FromStandardEventType never returns those.
        /// </summary>
        private readonly StandardEventTypes? standardEventType;

        private bool isRelativeQuantification;
        /// <summary>
        /// Set by Register and never cleared, not even when the registry is cleared. After that,
        /// every With... method throws.
        /// </summary>
        private bool isRegistered;

        private IEventSeverityMethod severityMethod;
        private readonly LocalizableString name;
        /// <summary>
        /// Stays null unless WithQuantificationUnit is called before registration.
        /// </summary>
        private StandardQuantities? quantificationUnit;

        /// <summary>
        /// Colletion of registered event definitions.
        /// </summary>
        private static readonly IDictionary<Guid, EventDefinition> registeredDefinitions = new Dictionary<Guid, EventDefinition>();

        #region ' Constructors '

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDefinition" /> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="category">The category.</param>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="eventQuantificationMethod">The event quantification method.</param>
        /// <param name="occurrenceQuantificationMethod">The occurrence quantification method.</param>
        private EventDefinition(Guid id, EventCategory category, EventType type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            // The constructor checks its arguments itself, so it rejects bad input whichever path
            // reaches it.
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsDefined(category);
            ValidationHelper.IsNotNull(type);
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            ValidationHelper.IsNotNull(eventQuantificationMethod);
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod);

            this.id = id;
            this.category = category;
            this.eventType = type;
            this.name = name;
            this.eventQuantificationMethod = eventQuantificationMethod;
            this.occurrenceQuantificationMethod = occurrenceQuantificationMethod;

            // Defaults until changed through WithSeverityMethod or WithRelativeQuantification,
            // which is only allowed before Register.
            this.severityMethod = StandardEventSeverityMethods.Warning;
            this.isRelativeQuantification = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDefinition" /> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="category">The category.</param>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="eventQuantificationMethod">The event quantification method.</param>
        /// <param name="occurrenceQuantificationMethod">The occurrence quantification method.</param>
        private EventDefinition(Guid id, EventCategory category, StandardEventTypes type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsDefined(category);
            // StandardEventTypes is a value type, so there is no null check for type here.
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            ValidationHelper.IsNotNull(eventQuantificationMethod);
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod);

            this.id = id;
            this.category = category;
            // eventType is left null here. Only the internal EventType setter can give this
            // definition one later.
            this.standardEventType = type;
            this.name = name;
            this.eventQuantificationMethod = eventQuantificationMethod;
            this.occurrenceQuantificationMethod = occurrenceQuantificationMethod;

            this.severityMethod = StandardEventSeverityMethods.Warning;
            this.isRelativeQuantification = false;
        }

        #endregion

        #region ' Public properties '

        /// <summary>
        /// Gets the id of this instance
        /// </summary>
        /// <value>The id.</value>
        public Guid Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Gets the category of this instance.
        /// </summary>
        /// <value>The category.</value>
        public EventCategory Category
        {
            get { return this.category; }
        }

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        /// <value>The name.</value>
        public LocalizableString Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the type of alarm attached to this definition.
        /// </summary>
        /// <value>The type of the alarm.</value>
        public EventType EventType
        {
            get { return this.eventType; }
            // This setter does not call CheckNotRegistered, so it can reassign the type after
            // registration.
            internal set { this.eventType = value; }
        }

        /// <summary>
        /// Gets the event quantification method.
        /// </summary>
        public IEventQuantificationMethod EventQuantificationMethod
        {
            get { return this.eventQuantificationMethod; }
        }

        /// <summary>
        /// Gets the quantification unit for events registered with this definition.
        /// </summary>
        public StandardQuantities? QuantificationUnit
        {
            get { return this.quantificationUnit; }
        }

        /// <summary>
        /// Gets the occurrence quantification method.
        /// </summary>
        public IEventOccurrenceQuantificationMethod OccurrenceQuantificationMethod
        {
            get { return this.occurrenceQuantificationMethod; }
        }

        /// <summary>
        /// Gets the criticity methods for events registered with this definition.
        /// </summary>
        public IEventSeverityMethod SeverityMethod
        {
            get { return this.severityMethod; }
        }

        /// <summary>
        /// Gets a value indicating whether event detection based on this generator is computed in relative mode.
        /// </summary>
        /// <value><c>true</c> if this instance is relative quantification; otherwise, <c>false</c>.</value>
        public bool IsRelativeQuantification
        {
            get { return this.isRelativeQuantification; }
        }

        /// <summary>
        /// Get the stanard event type affected to this instance.
        /// <returns>Could be null</returns>
        /// </summary>
        public StandardEventTypes? StandardEventType
        {
            get { return standardEventType; }
        }

        /// <summary>
        /// Gets the registered.
        /// </summary>
        /// <value>The registered.</value>
        internal static EventDefinition[] Registered
        {
            get
            {
                // The result is copied into an array while the lock is held. Callers can enumerate
                // it without the lock and without seeing later registrations.
                lock (EventDefinition.registeredDefinitions)
                {
                    // The result is sorted by localized name value. GetAll returns the same
                    // definitions without sorting.
                    return EventDefinition.registeredDefinitions.Values.OrderBy(definition => definition.Name.Value).ToArray();
                }
            }
        }

        #endregion

        #region ' Public methods '

        /// <summary>
        /// Create a new event.
        /// </summary>
        /// <param name="id">Unique id for this event type.</param>
        /// <param name="category">Category of the event type.</param>
        /// <param name="type">Event type.</param>
        /// <param name="name">Name of the event type (in multiple languages).</param>
        /// <param name="eventQuantificationMethod">Quantification event process method.</param>
        /// <param name="occurrenceQuantificationMethod">Occurrence quantification method.</param>
        /// <returns>An <see cref="EventDefinition"/> instance.</returns>
        public static EventDefinition Create(Guid id, EventCategory category, EventType type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsDefined(category);
            ValidationHelper.IsNotNull(type);
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            ValidationHelper.IsNotNull(eventQuantificationMethod);
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod);

            return new EventDefinition(id, category, type, name, eventQuantificationMethod, occurrenceQuantificationMethod);
        }

        /// <summary>
        /// Create a new event.
        /// </summary>
        /// <param name="id">Unique id for this event type.</param>
        /// <param name="category">Category of the event type.</param>
        /// <param name="type">Event type.</param>
        /// <param name="name">Name of the event type (in multiple languages).</param>
        /// <param name="eventQuantificationMethod">Quantification event process method.</param>
        /// <param name="occurrenceQuantificationMethod">Occurrence quantification method.</param>
        /// <returns>An <see cref="EventDefinition"/> instance.</returns>
        public static EventDefinition Create(Guid id, EventCategory category, StandardEventTypes type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsDefined(category);
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            ValidationHelper.IsNotNull(eventQuantificationMethod);
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod);

            return new EventDefinition(id, category, type, name, eventQuantificationMethod, occurrenceQuantificationMethod);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This relies on LocalizableString converting to string.
            return this.Name;
        }

        /// <summary>
        /// Registers this instance.
        /// </summary>
        /// <returns>The <see cref="EventDefinition"/> of this instance for chaining purpose.</returns>
        public EventDefinition Register()
        {
            // An id can be stored only once. In Simulation mode a duplicate id is silently
            // accepted. The instance registered first stays in the registry, yet this instance is
            // still marked registered and returned.
            lock (EventDefinition.registeredDefinitions)
            {
                if (EventDefinition.registeredDefinitions.ContainsKey(this.Id))
                {
                    if (InfluxEnvironment.InstanceMode != ApplicationInstanceMode.Simulation)
                    {
                        throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventDefinitionAlreadyRegistered, this.Id));
                    }
                }
                else
                {
                    EventDefinition.registeredDefinitions.Add(this.Id, this);
                }
            }

            // This is set even when the instance was not stored, so it becomes frozen either way.
            this.isRegistered = true;
            return this;
        }

        /// <summary>
        /// Changes the severity method.
        /// </summary>
        /// <param name="severityMethod">The severity method.</param>
        /// <returns>The <see cref="EventDefinition"/> of this instance for chaining purpose.</returns>
        /// <exception cref="System.InvalidOperationException">Cannot change definition of a registered instance.</exception>
        public EventDefinition WithSeverityMethod(IEventSeverityMethod severityMethod)
        {
            // Throws InvalidOperationException once the definition is registered. Settings must be
            // chained before Register.
            this.CheckNotRegistered();
            this.severityMethod = severityMethod;
            return this;
        }

        /// <summary>
        /// Uses the relative quantification mode for this event type.
        /// </summary>
        /// <returns>The <see cref="EventDefinition"/> of this instance for chaining purpose.</returns>
        /// <exception cref="System.InvalidOperationException">Cannot change definition of a registered instance.</exception>
        public EventDefinition WithRelativeQuantification()
        {
            this.CheckNotRegistered();
            this.isRelativeQuantification = true;
            return this;
        }

        /// <summary>
        /// Changes the Quantification Unit.
        /// </summary>
        /// <param name="quantity">The quantification unit.</param>
        /// <returns>The <see cref="EventDefinition"/> of this instance for chaining purpose.</returns>
        public EventDefinition WithQuantificationUnit(StandardQuantities quantity)
        {
            this.CheckNotRegistered();
            this.quantificationUnit = quantity;
            return this;
        }

        /// <summary>
        /// Returns <see cref="EventDefinition"/> details according the specified id.
        /// </summary>
        /// <param name="id">Unique Id of the definition.</param>
        /// <returns>An instance of <see cref="EventDefinition"/>.</returns>
        public static EventDefinition FromId(Guid id)
        {
            // Throws when the id is not registered. TryGet returns null for the same case.
            ValidationHelper.IsValidId(id);

            lock (EventDefinition.registeredDefinitions)
            {
                EventDefinition definition;
                if (!EventDefinition.registeredDefinitions.TryGetValue(id, out definition))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventDefinitionNotFound, id));
                }

                return definition;
            }
        }

        /// <summary>
        /// Try load <see cref="EventDefinition"/> instance.
        /// </summary>
        /// <param name="id">Unique Id of the definition.</param>
        /// <returns>Returns <see cref="EventDefinition"/> instance or <see langword="null" /> if the event definition type is not registered.</returns>
        public static EventDefinition TryGet(Guid id)
        {
            ValidationHelper.IsValidId(id);

            lock (EventDefinition.registeredDefinitions)
            {
                EventDefinition eventDefinition;
                if (EventDefinition.registeredDefinitions.TryGetValue(id, out eventDefinition))
                {
                    return eventDefinition;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the list of <see cref="EventDefinition"/> having the specified event type identifier.
        /// </summary>
        /// <param name="eventTypeIdentifier">Identifier of the event type to find.</param>
        /// <returns>An array of <see cref="EventDefinition"/> instances, empty
        /// if no event definition instance uses the event type identifier.</returns>
        public static EventDefinition[] FromEventType(Guid eventTypeIdentifier)
        {
            lock (EventDefinition.registeredDefinitions)
            {
                // Definitions created from a StandardEventTypes value have a null eventType and
                // never match here.
                return EventDefinition.registeredDefinitions.Values.Where(e => e.eventType != null && e.eventType.Id == eventTypeIdentifier).ToArray();
            }
        }

        /// <summary>
        /// Returns the list of <see cref="EventDefinition"/> that use the specified standard event type.
        /// </summary>
        /// <param name="eventType">Event type to lookup.</param>
        /// <returns>List of <see cref="EventDefinition"/> that use the specified standard event type.</returns>
        public static EventDefinition[] FromStandardEventType(StandardEventTypes eventType)
        {
            lock (EventDefinition.registeredDefinitions)
            {
                // This is a lifted nullable comparison. Definitions without a standard type
                // compare unequal and are skipped.
                return EventDefinition.registeredDefinitions.Values.Where(e => e.standardEventType == eventType).ToArray();
            }
        }

        /// <summary>
        /// Gets the all.
        /// </summary>
        /// <returns>An array of registered <see cref="EventDefinition"/>.</returns>
        public static EventDefinition[] GetAll()
        {
            lock (EventDefinition.registeredDefinitions)
            {
                // Registration order is not kept, since the values come from a dictionary. Use
                // Registered for a name-sorted list.
                return EventDefinition.registeredDefinitions.Values.ToArray();
            }
        }

        /// <summary>
        /// Clear custom event definitions from collection of registered definitions.
        /// </summary>
        /// <param name="customEventDefinitions">The custom event definitions.</param>
        public static void ClearCustomEventDefinitionRegistration(List<Guid> customEventDefinitions)
        {
            lock (EventDefinition.registeredDefinitions)
            {
                // Ids that are not registered are skipped. The list itself must not be null, or
                // the foreach throws.
                foreach (Guid customEventTypeId in customEventDefinitions)
                {
                    if (EventDefinition.registeredDefinitions.ContainsKey(customEventTypeId))
                    {
                        EventDefinition.registeredDefinitions.Remove(customEventTypeId);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all registered definition.
        /// </summary>
        public static void ClearAllRegisteredDefinition()
        {
            lock (EventDefinition.registeredDefinitions)
            {
                // Instances already registered stay frozen. Because their ids are gone from the
                // registry, they can be registered again.
                EventDefinition.registeredDefinitions.Clear();
            }
        }

        /// <summary>
        /// Guards every mutator against changes to a definition that is already shared through the
        /// registry.
        /// </summary>
        private void CheckNotRegistered()
        {
            if (this.isRegistered)
            {
                throw new InvalidOperationException(EventsResources.EventDefinitionChangeNotAllowed);
            }
        }

        #endregion
    }
}
