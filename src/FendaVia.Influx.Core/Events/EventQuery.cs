/*
 * Holds the filter, sorting and paging settings for an event search, with each setter checking its
 * value before storing it. Filter lists are exposed as live collections that callers fill with
 * Add. The id, paging and enum settings are checked on their own. The two time windows, the
 * overall event span and the last-occurrence span, each check the new bound against the other
 * bound's current value, so the order in which bounds are set matters.
 */
using System;
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Collections;

namespace FendaVia.Influx.Events
{
    public sealed class EventQuery
    {
        /// <summary>
        /// The definition, entity and status filters use NonNullItemCollection, while severities
        /// and event types use a plain Collection.
        /// </summary>
        private readonly Collection<EventDefinition> definitions;
        private readonly Collection<EntityBase> entities;
        private readonly Collection<EventStatus> status;
        private readonly Collection<EventSeverity> severities;
        private readonly Collection<StandardEventTypes> eventTypes;

        public EventQuery()
        {
            definitions = new NonNullItemCollection<EventDefinition>();
            entities = new NonNullItemCollection<EntityBase>();
            status = new NonNullItemCollection<EventStatus>();
            severities = new Collection<EventSeverity>();
            eventTypes = new Collection<StandardEventTypes>();
        }

        private long? id;

        /// <summary>
        /// An unset id stays null; a set value goes through ValidationHelper.IsValidId before it is
        /// stored.
        /// </summary>
        public long? Id
        {
            get { return id; }
            set
            {
                ValidationHelper.IsValidId(value);
                id = value;
            }
        }

        /// <summary>
        /// The getter returns the same collection instance every time, so items added by a caller
        /// change this query directly.
        /// </summary>
        public Collection<EntityBase> Entities
        {
            get { return entities; }
        }

        public Collection<EventDefinition> Definitions
        {
            get { return definitions; }
        }

        public Collection<EventStatus> Status
        {
            get { return status; }
        }

        public Collection<EventSeverity> Severities
        {
            get { return severities; }
        }

        public Collection<StandardEventTypes> EventTypes
        {
            get { return eventTypes; }
        }

        /// <summary>
        /// Left unchecked; null means this setting is unspecified.
        /// </summary>
        public bool? IsManuallyChanged { get; set; }

        private DateTime? startTime;
        /// <summary>
        /// Besides the helper checks, a start later than the current EndTime throws
        /// ArgumentException. To move a window from 10:00–11:00 to 12:00–13:00, set EndTime to
        /// 13:00 first; setting StartTime to 12:00 first fails because 12:00 &gt; 11:00.
        /// </summary>
        public DateTime? StartTime
        {
            get { return startTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);
                // Null on either side skips the ordering check, so clearing a bound always passes
                // it; equal start and end are allowed.
                ContractUtils.Requires<ArgumentException>(!value.HasValue || !EndTime.HasValue || value.Value <= EndTime.Value);
                startTime = value;
            }
        }

        private DateTime? endTime;
        /// <summary>
        /// Mirrors StartTime: an end earlier than the current start throws, so moving a window
        /// earlier needs StartTime set first.
        /// </summary>
        public DateTime? EndTime
        {
            get { return endTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);
                ContractUtils.Requires<ArgumentException>(!value.HasValue || !StartTime.HasValue || StartTime.Value <= value.Value);
                endTime = value;
            }
        }

        private DateTime? lastOccurrenceStartTime;
        /// <summary>
        /// Same ordering rule as StartTime, but checked against LastOccurrenceEndTime, so this pair
        /// is independent of the StartTime and EndTime pair.
        /// </summary>
        public DateTime? LastOccurrenceStartTime
        {
            get { return lastOccurrenceStartTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);
                ContractUtils.Requires<ArgumentException>(!value.HasValue || !LastOccurrenceEndTime.HasValue || value.Value <= LastOccurrenceEndTime.Value);
                lastOccurrenceStartTime = value;
            }
        }

        private DateTime? lastOccurrenceEndTime;
        public DateTime? LastOccurrenceEndTime
        {
            get { return lastOccurrenceEndTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value);
                ValidationHelper.HasNoMillisecond(value);
                ContractUtils.Requires<ArgumentException>(!value.HasValue || !LastOccurrenceStartTime.HasValue || LastOccurrenceStartTime.Value <= value.Value);
                lastOccurrenceEndTime = value;
            }
        }

        private EventQuerySortCriteria sortCriteria;
        /// <summary>
        /// Only values passing ValidationHelper.IsDefined are stored; before any set, the field
        /// keeps the enum's zero value without being checked.
        /// </summary>
        public EventQuerySortCriteria SortCriteria
        {
            get { return sortCriteria; }
            set
            {
                ValidationHelper.IsDefined(value);
                sortCriteria = value;
            }
        }

        private SortOrder sortOrder;
        public SortOrder SortOrder
        {
            get { return sortOrder; }
            set
            {
                ValidationHelper.IsDefined(value);
                sortOrder = value;
            }
        }

        private int? maxResults;
        /// <summary>
        /// Null means no limit; zero or a negative count throws ArgumentException, so 1 is the
        /// smallest page.
        /// </summary>
        public int? MaxResults
        {
            get { return maxResults; }
            set
            {
                ContractUtils.Requires<ArgumentException>(!value.HasValue || value.Value > 0);
                maxResults = value;
            }
        }

        private int startResults;
        /// <summary>
        /// Defaults to 0; negative offsets are rejected by the helper.
        /// </summary>
        public int StartResults
        {
            get { return startResults; }
            set
            {
                ValidationHelper.IsGreaterOrEqualThan(value, 0);
                startResults = value;
            }
        }

        /// <summary>
        /// Despite the name, this replaces rather than appends: any statuses already added are
        /// cleared, leaving exactly New, Confirmed and Over, so statuses such as Closed are left
        /// out.
        /// </summary>
        public void AppendOpenEventStatuses()
        {
            Status.Clear();
            Status.Add(EventStatus.New);
            Status.Add(EventStatus.Confirmed);
            Status.Add(EventStatus.Over);
        }
    }
}
