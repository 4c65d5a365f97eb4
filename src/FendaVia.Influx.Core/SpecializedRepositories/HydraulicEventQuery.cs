/*
 * Filters read by HydraulicEventRepository.Get. The dates and AreaId apply only when set, while
 * ParentId and DefinitionId always apply, so a null there matches only rows where that column is
 * null.
 */
using System;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Query to filter on hydraulic events.
    /// </summary>
    public class HydraulicEventQuery
    {
        #region Readable and Writary Properties

        public Guid? ParentId { get; set; }

        public Guid? DefinitionId { get; set; }

        public Guid? AreaId { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        #endregion Readable and Writary Properties
    }

}
