/*
 * Filter values for querying operations by task type, several date ranges, completion, inspection
 * category, identifiers and status. Areas and EntitiesId are created here and can only be read, so
 * callers fill them in place and they are never null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Operation
{
    public class OperationCriteria
    {
        /// <summary>
        /// The status text is exposed as a constant so that callers share one spelling of the
        /// finished state.
        /// </summary>
        public const string OperationStatusFinished = "Finished";

        public OperationCriteria()
        {
            Areas = new Collection<Polygon>();
            EntitiesId = new List<string>();
        }

        public Collection<Polygon> Areas { get; private set; }

        public List<string> EntitiesId { get; private set; }

        public TaskType? Type { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public bool? IsDone { get; set; }
        public DateTime? FromPlanningDate { get; set; }
        public DateTime? ToPlaningDate { get; set; }
        public DateTime? FromDoneDate { get; set; }
        public DateTime? ToDoneDate { get; set; }
        public InspectionCategory? InspectionCategory { get; set; }
        public string ExternalElementId { get; set; }
        public string EntityId { get; set; }
        public string ExternalId { get; set; }
        public string Status { get; set; }
    }
}
