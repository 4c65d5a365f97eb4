/*
 * Declares permission tag strings, one for each report, view or event area, to be used on
 * hierarchy nodes.
 */
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Em2sExtensions.Hierarchies
{
    [ExcludeFromCodeCoverage]
    public static class NodePermissionTags
    {
        /// <summary>
        /// Each value equals its own field name through nameof, so CanManageReports holds
        /// "CanManageReports", and renaming a field also changes the tag text it produces.
        /// </summary>
        public static readonly string CanManageReports = nameof(CanManageReports);
        public static readonly string CanViewRainFall = nameof(CanViewRainFall);
        public static readonly string CanViewInfiltration = nameof(CanViewInfiltration);
        public static readonly string CanViewOperation = nameof(CanViewOperation);
        public static readonly string CanViewSandre = nameof(CanViewSandre);
        public static readonly string CanViewSynoptic = nameof(CanViewSynoptic);
        public static readonly string CanViewFluxDiagram = nameof(CanViewFluxDiagram);
        public static readonly string CanViewDataImport = nameof(CanViewDataImport);
        public static readonly string CanViewWorksiteConstraints = nameof(CanViewWorksiteConstraints);
        public static readonly string CanViewEvents = nameof(CanViewEvents);
        public static readonly string CanManageEvents = nameof(CanManageEvents);
    }
}
