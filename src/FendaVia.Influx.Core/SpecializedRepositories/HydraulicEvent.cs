/*
 * Carries one hydraulic event between storage and callers. The constructor taking a
 * HydraulicEventDatabase copies a stored row into it, and HydraulicEventRepository copies it back
 * field by field when saving. The date setters run checks on every assignment, so stored dates are
 * re-tagged as UTC before they reach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Represents a hydraulic event.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class HydraulicEvent
    {
        #region Constructors

        public HydraulicEvent(HydraulicEventDatabase hydraulicEventDatabase)
        {
            Id = hydraulicEventDatabase.Id;
            ParentId = hydraulicEventDatabase.ParentId;
            // SpecifyKind only re-tags the kind and does not shift the clock. A stored 10:00 read
            // back with Unspecified kind becomes 10:00 UTC, which lets the StartDate setter's UTC
            // check accept it.
            StartDate = DateTime.SpecifyKind(hydraulicEventDatabase.StartDate, DateTimeKind.Utc);
            EndDate = hydraulicEventDatabase.EndDate.HasValue
                ? DateTime.SpecifyKind(hydraulicEventDatabase.EndDate.Value, DateTimeKind.Utc)
                : (DateTime?)null;
            SimulationId = hydraulicEventDatabase.SimulationId;
            // A row loaded without its values yields an empty list rather than null, so code
            // looping over ReferenceValues needs no null check.
            ReferenceValues = hydraulicEventDatabase.ReferenceValues != null
                ? hydraulicEventDatabase.ReferenceValues.Select(x => new HydraulicEventValue(x)).ToList()
                : new List<HydraulicEventValue>();
            DefinitionId = hydraulicEventDatabase.DefinitionId;
            AreaId = hydraulicEventDatabase.AreaId;
        }

        public HydraulicEvent()
        {
            // Starting with an empty list lets the repository loop over ReferenceValues of a
            // freshly built event.
            ReferenceValues = new List<HydraulicEventValue>();
        }

        #endregion Constructors

        #region Readable and Writary Properties

        public Guid Id { get; set; }

        public Guid? ParentId { get; set; }

        private DateTime startDate;
        public DateTime StartDate
        {
            get => startDate;
            set
            {
                // Every assignment, including the one in the database constructor, runs these two
                // checks first.
                value.HasNoMillisecond();
                value.IsUtcDateTime();
                startDate = value;
            }
        }

        private DateTime? endDate;
        public DateTime? EndDate
        {
            get => endDate;
            set
            {
                value.HasNoMillisecond();
                value.IsUtcDateTime();
                endDate = value;
            }
        }

        public int? SimulationId { get; set; }

        public IList<HydraulicEventValue> ReferenceValues { get; set; }

        public Guid? DefinitionId { get; set; }

        public Guid AreaId { get; set; }

        #endregion Readable and Writary Properties
    }
}
