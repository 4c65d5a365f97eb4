/*
 * An operation on a network element, with planning, attendance, finish and cancellation dates, a
 * task and an inspection classification, blockage states and free-text observations, exchanged as
 * a data contract. Description is derived from the two observation texts rather than stored.
 * Equality and hashing are based on a chosen set of dates, identifiers, states and texts, with
 * Description included.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Operation
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class Operation
    {
        public Operation()
        {
            // Date defaults to the current UTC time. Because it is a data member and the
            // serializer does not run this constructor, a deserialized operation takes Date from
            // the data instead.
            Date = DateTime.UtcNow;
        }

		[DataMember]
        public DateTime Date { get; set; }

		[DataMember]
        public DateTime? PlanningDate { get; set; }

        [DataMember]
        public DateTime? PlanningEndDate { get; set; }

        [DataMember]
        public DateTime? AttendedDate { get; set; }

		[DataMember]
        public DateTime? FinishDate { get; set; }

		[DataMember]
        public DateTime? CancelledDate { get; set; }

        /// <summary>
        /// Joins the two observation texts, so "Cleaned" and "Blocked" give "Cleaned - Blocked".
        /// When only one is non-empty it is returned alone, and when both are null or empty the
        /// result is an empty string, never null.
        /// </summary>
        public string Description {
            get
            {
	            if (string.IsNullOrEmpty(this.ObservationsIntervention))
                {
                    if (!string.IsNullOrEmpty(this.ObservationsOperation))
                    {
                        return this.ObservationsOperation;
                    }

                    return string.Empty;
                }

                if (!string.IsNullOrEmpty(this.ObservationsOperation))
                {
                    return $"{this.ObservationsIntervention} - {this.ObservationsOperation}";
                }

                return this.ObservationsIntervention;
            }
        }

		[DataMember]
        public string ElementId { get; set; }

		[DataMember]
        public string EntityId { get; set; }

        /// <summary>
        /// Geometry is not a data member, so it is lost when an operation is serialized.
        /// </summary>
        public IGeometry Geometry { get; set; }

		[DataMember]
        public int Id { get; set; }

        [DataMember]
        public InspectionCategory InspectionCategory { get; set; }

        [DataMember]
        public string InspectionCategoryOriginal { get; set; }

        [DataMember]
        public string ExternalId { get; set; }

		[DataMember]
        public Decimal Length { get; set; }

        [DataMember]
        public TaskType Task { get; set; }

		[DataMember]
        public string TaskOriginal { get; set; }

		[DataMember]
        public string ObservationsIntervention { get; set; }

		[DataMember]
        public string ObservationsOperation { get; set; }

        [DataMember]
        public BlockageState? InitialBlockage { get; set; }

        [DataMember]
        public BlockageState? FinalBlockage { get; set; }

        [DataMember]
        public Dictionary<string, string> OtherInfo { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public long? InterventionId { get; set; }

        /// <summary>
        /// Id, Date, EntityId, Length, Geometry, OtherInfo and InspectionCategoryOriginal take no
        /// part in the comparison, so operations that differ only in these are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Operation operation)
            {
                return PlanningDate == operation.PlanningDate &&
                       PlanningEndDate == operation.PlanningEndDate &&
                       FinishDate == operation.FinishDate &&
                       ExternalId == operation.ExternalId &&
                       ObservationsIntervention == operation.ObservationsIntervention &&
                       ObservationsOperation == operation.ObservationsOperation &&
                       Status == operation.Status &&
                       ElementId == operation.ElementId &&
                       CancelledDate == operation.CancelledDate &&
                       InterventionId == operation.InterventionId &&
                       FinalBlockage == operation.FinalBlockage &&
                       AttendedDate == operation.AttendedDate && 
                       CancelledDate == operation.CancelledDate && 
                       InitialBlockage == operation.InitialBlockage &&
                       InspectionCategory == operation.InspectionCategory &&
                       Task == operation.Task &&
                       TaskOriginal == operation.TaskOriginal &&
                       Description == operation.Description;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // String.Join renders null values as empty text, so the remaining fields fold into one
            // semicolon-separated string. Every field hashed here also takes part in Equals, so
            // equal operations get equal hashes.
            var supplementaryInstanceFields = string.Join(';', ExternalId, ObservationsIntervention,
                ObservationsOperation, Status, ElementId, InterventionId, FinalBlockage, InitialBlockage,
                InspectionCategory, Task, TaskOriginal, Description);

            return HashCode.Combine(PlanningDate, PlanningDate, FinishDate, CancelledDate, AttendedDate, supplementaryInstanceFields);
        }
    }
}
