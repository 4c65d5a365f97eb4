/*
 * Keeps a fixed set of status actions, each a byte id and a localizable label, registered into a
 * shared list as the type initializes and exposed through static properties. The ids 2 to 6 line
 * up with the EventStatus ids for New, Confirmed, Rejected, Closed and Over, and there is no
 * action for ids 1 or 7. The list serves only the duplicate check, since nothing here looks an
 * action up by id.
 */
namespace FendaVia.Influx.Events
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Em2s;

    /// <summary>
    /// Defines values for Event Status.
    /// </summary>
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public sealed class EventStatusAction
    {
        /// <summary>
        /// Declared ahead of the RegisterActions fields so it is already set when static
        /// initialization reaches them.
        /// </summary>
        private static readonly IList<EventStatusAction> RegisteredStatusAction = new List<EventStatusAction>();

        private static readonly EventStatusAction NewStatusAction = RegisterActions(2, LocalizableString.FromResource(() => EventsResourcesUI.EventActionStatusNew));

        private static readonly EventStatusAction ConfirmedStatusAction = RegisterActions(3, LocalizableString.FromResource(() => EventsResourcesUI.EventActionStatusConfirmed));

        private static readonly EventStatusAction RejectedStatusAction = RegisterActions(4, LocalizableString.FromResource(() => EventsResourcesUI.EventActionStatusRejected));

        private static readonly EventStatusAction ClosedStatusAction = RegisterActions(5, LocalizableString.FromResource(() => EventsResourcesUI.EventActionStatusClosed));

        private static readonly EventStatusAction OverStatusAction = RegisterActions(6, LocalizableString.FromResource(() => EventsResourcesUI.EventActionStatusOver));

        /// <summary>
        /// Serialized as Id although the field is private; the label goes out as Name through
        /// SerializedName.
        /// </summary>
        [DataMember(Name = "Id")]
        private readonly byte id;

        private readonly LocalizableString name;

        private EventStatusAction(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            this.id = id;
            this.name = name;
        }

        public static EventStatusAction New
        {
            get
            {
                return NewStatusAction;
            }
        }

        public static EventStatusAction Over
        {
            get
            {
                return OverStatusAction;
            }
        }

        public static EventStatusAction Closed
        {
            get
            {
                return ClosedStatusAction;
            }
        }

        public static EventStatusAction Confirmed
        {
            get
            {
                return ConfirmedStatusAction;
            }
        }

        public static EventStatusAction Rejected
        {
            get
            {
                return RejectedStatusAction;
            }
        }

        public LocalizableString Name
        {
            get { return this.name; }
        }

        public byte Id
        {
            get { return this.id; }
        }

        [DataMember(Name = "Name")]
        internal string SerializedName
        {
            get { return this.name.Value; }
            // Throws if the serializer tries to assign the name, so the label only ever comes from
            // the resource passed at registration.
            private set { throw new NotSupportedException(); }
        }

        internal static EventStatusAction RegisterActions(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsNotNull(name);

            lock (RegisteredStatusAction)
            {
                // Checked and added under one lock; a repeated id throws, reusing the EventStatus
                // already-registered message.
                if (RegisteredStatusAction.Any(s => s.id == id))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusAlreadyRegistered, id));
                }

                var result = new EventStatusAction(id, name);
                RegisteredStatusAction.Add(result);
                // The instance returned is the one kept in the list, so the static properties and
                // the list share references.
                return result;
            }
        }
    }
}
