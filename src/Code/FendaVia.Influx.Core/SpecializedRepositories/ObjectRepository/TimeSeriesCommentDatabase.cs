/*
 * Row of the TimeSeriesComment table: a comment on one series over a StartDate to EndDate span,
 * optionally tied to a simulation. No key is configured, so EF uses Id by convention.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    using System;

    public class TimeSeriesCommentDatabase
    {
        public int Id { get; set; }
        public Guid TimeSeriesId { get; set; }
        public int? SimulationId { get; set; }
        public string? Comment { get; set; }
        public string? CommentDetails { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ChangeDate { get; set; }
        public string UserName { get; set; } = null!;
    }
}
