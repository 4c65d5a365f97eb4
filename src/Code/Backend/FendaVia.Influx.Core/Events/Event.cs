/*
 * Models one detected event for an entity and event definition. It holds a UTC, whole-second time
 * window, a severity, a quantification, a status and a start-ordered list of non-overlapping
 * occurrences. An event is either rebuilt from stored IEventPersistenceInfo values or created
 * fresh with explicit times, and both paths run through the private constructor that builds the
 * occurrence collection and default state. Occurrences change only through internal methods, while
 * outside code sees a read-only view. Status changes go through ChangeStatus, which also appends
 * each new status to a history list that the persistence side empties through the interface.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Influx.Events
{
    public sealed class Event : IEventPersistenceInfo
    {
        private readonly EventDefinition definition;
        private readonly IEventDataGenerator dataGenerator;
        private readonly IEntityBase entity;
        private readonly DateTime detectedTime;
        /// <summary>
        /// Backed by EventOccurrenceCollection, so every insert is checked for overlap and sets the
        /// occurrence's back-reference to this event.
        /// </summary>
        private readonly IList<EventOccurrence> occurrences;
        /// <summary>
        /// ChangeStatus appends each status it sets here, in order; the list is emptied only
        /// through IEventPersistenceInfo.ClearStatusHistory.
        /// </summary>
        private readonly List<EventStatus> newStatusValues = new List<EventStatus>();
        /// <summary>
        /// Read-only wrapper over the same occurrences list, handed out by Occurrences, so outside
        /// code sees later changes but cannot edit the list.
        /// </summary>
        private readonly ReadOnlyCollection<EventOccurrence> occurrencesCollection;
        private long id;
        private EventSeverity severity;
        private IntervalTime intervalTime;
        private EventStatus status;


        /// <summary>
        /// Rebuilds a stored event. The private constructor first sets Critical severity and
        /// DetectionInProgress status, then the stored id, times, quantification, severity, flag
        /// and status overwrite those defaults. Occurrences are not loaded here and start empty.
        /// </summary>
        internal Event(IEventPersistenceInfo eventInfo, EventDefinition definition, IEventDataGenerator dataGenerator, IEntityBase entity) :
            this(definition, dataGenerator, entity)
        {
            ValidationHelper.IsNotNull(eventInfo);
            ValidationHelper.IsNotNull(definition);
            ValidationHelper.IsNotNull(dataGenerator);
            ValidationHelper.IsNotNull(entity);

            this.id = eventInfo.Id;
            this.detectedTime = eventInfo.DetectedTime;
            this.intervalTime = new IntervalTime(eventInfo.StartTime, eventInfo.EndTime);
            this.Quantification = eventInfo.Quantification;
            this.Severity = eventInfo.Severity;
            this.ManuallyChanged = eventInfo.ManuallyChanged;
            this.status = EventStatus.FromId(eventInfo.StatusId);
        }

        /// <summary>
        /// Creates a new event; all three times must be UTC with no milliseconds. Severity stays
        /// Critical and status stays DetectionInProgress from the private constructor, and the id
        /// stays zero until it is assigned.
        /// </summary>
        internal Event(EventDefinition definition, IEventDataGenerator dataGenerator, IEntityBase entity, DateTime detectedTime, DateTime startTime, DateTime endTime) :
            this(definition, dataGenerator, entity)
        {
            ValidationHelper.IsNotNull(definition);
            ValidationHelper.IsNotNull(dataGenerator);
            ValidationHelper.IsNotNull(entity);
            ValidationHelper.IsUtcDateTime(detectedTime);
            ValidationHelper.HasNoMillisecond(detectedTime);
            ValidationHelper.IsUtcDateTime(startTime);
            ValidationHelper.HasNoMillisecond(startTime);
            ValidationHelper.IsUtcDateTime(endTime);
            ValidationHelper.HasNoMillisecond(endTime);

            this.definition = definition;
            this.dataGenerator = dataGenerator;
            this.entity = entity;
            this.detectedTime = detectedTime;
            this.intervalTime = new IntervalTime(startTime, endTime);
        }

        /// <summary>
        /// Shared setup for both other constructors; it runs before their bodies, so the occurrence
        /// collection exists before any property is assigned.
        /// </summary>
        private Event(EventDefinition definition, IEventDataGenerator dataGenerator, IEntityBase entity)
        {
            ValidationHelper.IsNotNull(definition);
            ValidationHelper.IsNotNull(dataGenerator);
            ValidationHelper.IsNotNull(entity);

            this.definition = definition;
            this.dataGenerator = dataGenerator;
            this.entity = entity;

            this.severity = EventSeverity.Critical;
            this.occurrences = new EventOccurrenceCollection(this);
            this.occurrencesCollection = new ReadOnlyCollection<EventOccurrence>(occurrences);
            this.status = EventStatus.DetectionInProgress;
        }

        public EventDefinition Definition
        {
            get { return this.definition; }
        }

        public IEventDataGenerator DataGenerator
        {
            get { return this.dataGenerator; }
        }

        public IEntityBase Entity
        {
            get { return this.entity; }
        }

        public DateTime DetectedTime
        {
            get { return this.detectedTime; }
        }

        public DateTime StartTime
        {
            get { return this.intervalTime.Start.Value; }
            internal set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);

                // Rejected only when it would pass the current end time, so an equal start and end
                // is allowed.
                if (value > this.EndTime)
                    throw new ArgumentOutOfRangeException(nameof(value), value, EventsResources.EventStartTimeShouldBeBeforeEndTime);

                // The start may not move past the start of any occurrence, which keeps every
                // occurrence inside the event window. Example: with an occurrence starting at
                // 10:00, setting 09:00 or 10:00 is accepted and 10:05 throws.
                if (occurrences.Any(occ => occ.StartTime < value))
                    throw new ArgumentOutOfRangeException(nameof(value), value, EventsResources.EventOccurenceStartTimeGreaterEventStartTime);


                this.intervalTime = new IntervalTime(value, this.EndTime);
            }
        }

        public DateTime EndTime
        {
            get { return this.intervalTime.End.Value; }
            internal set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);

                // Only the start time is checked here; the new end is not compared with the
                // occurrences.
                if (this.StartTime > value)
                    throw new ArgumentOutOfRangeException(nameof(value), value, EventsResources.EventEndTimeShouldBeGreaterThanStartTime);

                this.intervalTime = new IntervalTime(this.StartTime, value);
            }
        }

        public EventSeverity Severity
        {
            get { return this.severity; }
            internal set
            {
                ValidationHelper.IsDefined(value);
                this.severity = value;
            }
        }

        public bool ManuallyChanged { get; set; }

        public double Quantification { get; internal set; }

        public EventStatus Status
        {
            get { return this.status; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers can both read and change the pending
        /// status history.
        /// </summary>
        public List<EventStatus> NewStatusValues
        {
            get { return newStatusValues; }
        }

        public long Id
        {
            get { return this.id; }
            internal set
            {
                ValidationHelper.IsValidId(value);
                this.id = value;
            }
        }

        public ReadOnlyCollection<EventOccurrence> Occurrences
        {
            get { return this.occurrencesCollection; }
        }

        /// <summary>
        /// AddOccurrence keeps occurrences sorted by start time, so these two properties give the
        /// latest- and earliest-starting occurrence, or null when there are none.
        /// </summary>
        public EventOccurrence LastOccurrence
        {
            get { return this.occurrences.LastOrDefault(); }
        }

        public EventOccurrence FirstOccurrence
        {
            get { return this.occurrences.FirstOrDefault(); }
        }

        public TimeSpan OccurencesTotalDuration
        {
            // Adds the durations in seconds and converts back. With occurrences of 90 s and 30 s
            // the total is 120 s; with no occurrences it is zero.
            get { return TimeSpan.FromSeconds(this.occurrences.Select(o => o.Interval.Duration.TotalSeconds).Sum()); }
        }

        long IEventPersistenceInfo.Id
        {
            get { return this.Id; }
            // The interface setter goes through Id, so a stored id is still checked by
            // ValidationHelper.IsValidId.
            set { this.Id = value; }
        }

        Guid IEventPersistenceInfo.DefinitionId
        {
            get { return this.Definition.Id; }
        }

        Guid IEventPersistenceInfo.DataGeneratorId
        {
            get { return this.DataGenerator.Id; }
        }

        Guid IEventPersistenceInfo.EntityId
        {
            get { return this.Entity.Id; }
        }

        byte IEventPersistenceInfo.StatusId
        {
            // Persisted as the status's numeric id; the stored-event constructor maps it back with
            // EventStatus.FromId.
            get { return this.Status.Id; }
        }

        void IEventPersistenceInfo.ClearStatusHistory()
        {
            this.newStatusValues.Clear();
        }

        public void ChangeStatus(EventStatus status)
        {
            // Statuses are compared by reference, so setting the current status again does nothing
            // and adds nothing to the history.
            if (!ReferenceEquals(status, this.status))
            {
                // For Closed, Rejected and Over, the window end snaps to the last occurrence's end
                // and the quantification is recomputed from all occurrences. With no occurrences
                // the end time is left as it is, but the quantification is still recomputed.
                if (ReferenceEquals(status, EventStatus.Closed) || ReferenceEquals(status, EventStatus.Rejected) || ReferenceEquals(status, EventStatus.Over))
                {
                    var lastOccurrence = this.LastOccurrence;
                    if (lastOccurrence != null)
                        this.EndTime = lastOccurrence.EndTime;

                    this.Quantification = this.Definition.EventQuantificationMethod.Compute(this.Occurrences);
                }

                // Status is set after the recalculation, so if the end-time assignment throws,
                // both the status and the history stay unchanged.
                this.status = status;
                this.newStatusValues.Add(status);
            }
        }

        public override int GetHashCode()
        {
            // Uses a subset of the fields that Equals compares, so equal events still get equal
            // hash codes.
            return HashCode.Combine(this.StartTime, this.EndTime, this.Status, this.Quantification);
        }
        /// <summary>
        /// Compares the window, the status reference, the quantification and the occurrences pair
        /// by pair on their times. EventComputeManager uses this to skip saving a recomputed event
        /// that matches the stored one. Id, severity and entity play no part in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            Event other = (Event)obj;

            if (other.StartTime != StartTime)
                return false;
            if (other.EndTime != EndTime)
                return false;
            if (!ReferenceEquals(other.Status, Status))
                return false;
            if (other.Occurrences.Count != this.Occurrences.Count)
                return false;
            if (other.Quantification != Quantification)
                return false;

            // Comparing by index works because AddOccurrence keeps both lists in start-time order.
            for (int i = 0; i < this.Occurrences.Count; i++)
            {
                if (other.Occurrences[i].StartTime != this.Occurrences[i].StartTime)
                    return false;

                if (other.Occurrences[i].EndTime != this.Occurrences[i].EndTime)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts before the first occurrence that starts strictly later, which keeps start-time
        /// order. Example: with starts at 10:00 and 12:00, an 11:00 occurrence lands at index 1 and
        /// a 13:00 one goes at the end.
        /// </summary>
        internal void AddOccurrence(EventOccurrence occurrence)
        {
            ValidationHelper.IsNotNull(occurrence);

            int index = 0;
            for (; index < this.occurrences.Count; index++)
            {
                if (this.occurrences[index].StartTime > occurrence.StartTime)
                    break;
            }

            this.occurrences.Insert(index, occurrence);
        }

        internal void RemoveOccurence(EventOccurrence occurrence)
        {
            ValidationHelper.IsNotNull(occurrence);

            // Throws if the occurrence is not held by this event; membership uses the occurrence
            // type's equality.
            if (!this.occurrences.Contains(occurrence))
                throw new ArgumentException(EventsResources.EventRepositoryRemoveOccurrenceException);

            this.occurrences.Remove(occurrence);
        }

        internal void ClearOccurrences()
        {
            // Goes through the collection's ClearItems, which also detaches each occurrence from
            // this event.
            this.occurrences.Clear();
        }

        /// <summary>
        /// Collection subclass over a ThreadSafeList that enforces the non-overlap rule and keeps
        /// each occurrence's Event reference in step with its membership.
        /// </summary>
        private sealed class EventOccurrenceCollection : Collection<EventOccurrence>
        {
            private readonly Event @event;

            internal EventOccurrenceCollection(Event @event) :
                base(new ThreadSafeList<EventOccurrence>(new List<EventOccurrence>()))
            {
                ValidationHelper.IsNotNull(@event);
                this.@event = @event;
            }

            protected override void InsertItem(int index, EventOccurrence item)
            {
                // Checked against every stored occurrence before inserting, so an overlapping
                // occurrence throws and leaves the list unchanged.
                if (this.Any(occurrence => occurrence.Interval.OverlapsWith(item.Interval)))
                    throw new InvalidOperationException(EventsResources.UnableToOverlapsEventOccurrence);

                base.InsertItem(index, item);
                // The back-reference is set only after the insert succeeds.
                item.Event = this.@event;
            }

            protected override void ClearItems()
            {
                // Each item's Event is nulled while the items can still be enumerated, before the
                // base class empties the list.
                foreach (var item in this.Items)
                {
                    item.Event = null;
                }

                base.ClearItems();
            }
        }
    }
}
