/*
 * Keeps a fixed, process-wide set of event statuses, each a byte id paired with a localizable
 * display name. The static fields register every instance into one shared list as the type
 * initializes, and the public properties hand back those same instances, so statuses can be
 * compared by reference. Lookups by id and the id/name listing read that list under a lock on the
 * list itself. Serialization writes the id and the current name text, but deserializing into this
 * type throws, so a stored status has to be rebuilt from its id with FromId.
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
    public sealed class EventStatus
    {
        /// <summary>
        /// Must stay declared before the fields below: static initializers run in textual order,
        /// and each Register call locks and reads this list, which would still be null if it were
        /// declared later.
        /// </summary>
        private static readonly IList<EventStatus> registeredStatus = new List<EventStatus>();

        /// <summary>
        /// Ids 1 to 7 are assigned in this order; registering any of them again throws
        /// InvalidOperationException.
        /// </summary>
        private static readonly EventStatus detectionInProgress = Register(1, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusDetectionInProgress));

        private static readonly EventStatus @new = Register(2, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusNew));

        private static readonly EventStatus confirmed = Register(3, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusConfirmed));

        private static readonly EventStatus rejected = Register(4, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusRejected));

        private static readonly EventStatus closed = Register(5, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusClosed));

        private static readonly EventStatus over = Register(6, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusOver));

        private static readonly EventStatus deleted = Register(7, LocalizableString.FromResource(() => EventsResourcesUI.EventStatusDeleted));

        [DataMember(Name = "Id")]
        public readonly byte id;

        private readonly LocalizableString name;

        private EventStatus(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsNotNullOrWhiteSpace(name);
            this.id = id;
            this.name = name;
        }

        public static EventStatus DetectionInProgress
        {
            get
            {
                return detectionInProgress;
            }
        }

        public static EventStatus New
        {
            get
            {
                return @new;
            }
        }

        public static EventStatus Rejected
        {
            get
            {
                return rejected;
            }
        }

        public static EventStatus Confirmed
        {
            get
            {
                return confirmed;
            }
        }

        public static EventStatus Closed
        {
            get
            {
                return closed;
            }
        }

        public static EventStatus Over
        {
            get
            {
                return over;
            }
        }

        public static EventStatus Deleted
        {
            get
            {
                return deleted;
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
            // The setter exists only for the serializer and throws, as OnDeserializing does, so a
            // status is never built from incoming data.
            private set { throw new NotSupportedException(); }
        }
        public override string ToString()
        {
            // Compiles through an implicit conversion from LocalizableString to string.
            return this.Name;
        }

        internal static EventStatus Register(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id);
            ValidationHelper.IsNotNull(name);
            lock (registeredStatus)
            {
                // The duplicate check and the Add happen under the same lock, so two concurrent
                // registrations of one id cannot both pass.
                if (registeredStatus.Any(s => s.Id == id))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusAlreadyRegistered, id));
                }

                var result = new EventStatus(id, name);
                registeredStatus.Add(result);
                return result;
            }
        }

        /// <summary>
        /// Convert an Id to a <see cref="EventStatus"/> instance.
        /// </summary>
        /// <param name="id">The id of the <see cref="EventStatus"/>.</param>
        /// <returns><see cref="EventStatus"/> instance.</returns>
        public static EventStatus FromId(int id)
        {
            ValidationHelper.IsValidId(id);
            // Example: FromId(3) returns Confirmed, while FromId(8) finds nothing and throws the
            // not-found error instead of returning null.
            var status = EventStatus.TryFromId(id);

            if (status == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusNotFound, id));
            }

            return status;
        }

        public static ObjectValueDescription[] GetRegisteredStatuses()
        {
            lock (registeredStatus)
            {
                // Copies into an array while locked, so callers get a snapshot in registration
                // order (ids 1 to 7) and never touch the shared list.
                return registeredStatus.Select(e => new ObjectValueDescription(e.id, e.Name)).ToArray();
            }
        }

        internal static EventStatus TryFromId(int id)
        {
            ValidationHelper.IsValidId(id);
            lock (registeredStatus)
            {
                // SingleOrDefault never meets two matches because Register refuses duplicate ids;
                // an int outside the byte range, such as 300, never matches and yields null.
                return registeredStatus.SingleOrDefault(s => s.Id == id);
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            throw new NotSupportedException();
        }
    }
}
