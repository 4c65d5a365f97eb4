/*
 * Declares each Influx hierarchical permission as a static field named "Influx." plus a suffix,
 * and gathers them all in PermissionsList. Static initializers run in text order, so
 * PermissionsList, placed after the fields, sees them already built; moved above them, it would
 * hold nulls. The list is written by hand: it holds the 21 fields declared here, and a new field
 * is not in it until it is added there too.
 */
using System.Collections.Generic;
using Lordetro.Em2s.Application.Authorization;

namespace FendaVia.Influx.Security
{
    /// <summary>
    /// The permissions Influx declares on the hierarchy nodes (granted to the profiles by the core module).
    /// </summary>
    public static class InfluxHierarchicalPermissions
    {
        /// <summary>
        /// A const, so it is usable in the field initializers whatever its position.
        /// </summary>
        private const string Prefix = "Influx.";

        /// <summary>
        /// nameof takes the field name when compiled, so this permission is "Influx.Alarms", and
        /// renaming a field renames its permission string too.
        /// </summary>
        public static readonly HierarchicalPermission Alarms = new HierarchicalPermission(Prefix + nameof(Alarms));
        public static readonly HierarchicalPermission CatchpitInletViewer = new HierarchicalPermission(Prefix + nameof(CatchpitInletViewer));
        public static readonly HierarchicalPermission EcpView = new HierarchicalPermission(Prefix + nameof(EcpView));
        public static readonly HierarchicalPermission EquipmentConstraintsView = new HierarchicalPermission(Prefix + nameof(EquipmentConstraintsView));
        /// <summary>
        /// Uses a literal rather than nameof, so the permission is "Influx.EventsManager", not
        /// "Influx.EventsManagerPermission", and a field rename leaves it unchanged.
        /// </summary>
        public static readonly HierarchicalPermission EventsManagerPermission = new HierarchicalPermission(Prefix + "EventsManager");
        public static readonly HierarchicalPermission EventsViewer = new HierarchicalPermission(Prefix + nameof(EventsViewer));
        public static readonly HierarchicalPermission FluxDiagramManager = new HierarchicalPermission(Prefix + nameof(FluxDiagramManager));
        public static readonly HierarchicalPermission GlobalControlManager = new HierarchicalPermission(Prefix + nameof(GlobalControlManager));
        public static readonly HierarchicalPermission Operation = new HierarchicalPermission(Prefix + nameof(Operation));
        public static readonly HierarchicalPermission OperatorScenarioApply = new HierarchicalPermission(Prefix + nameof(OperatorScenarioApply));
        public static readonly HierarchicalPermission OperatorScenarioManager = new HierarchicalPermission(Prefix + nameof(OperatorScenarioManager));
        public static readonly HierarchicalPermission PredefinedScenarioApply = new HierarchicalPermission(Prefix + nameof(PredefinedScenarioApply));
        public static readonly HierarchicalPermission PredefinedScenarioManager = new HierarchicalPermission(Prefix + nameof(PredefinedScenarioManager));
        public static readonly HierarchicalPermission RainFallView = new HierarchicalPermission(Prefix + nameof(RainFallView));
        public static readonly HierarchicalPermission ReportsManager = new HierarchicalPermission(Prefix + nameof(ReportsManager));
        public static readonly HierarchicalPermission ReportsViewer = new HierarchicalPermission(Prefix + nameof(ReportsViewer));
        public static readonly HierarchicalPermission SandreExport = new HierarchicalPermission(Prefix + nameof(SandreExport));
        public static readonly HierarchicalPermission ScenarioViewer = new HierarchicalPermission(Prefix + nameof(ScenarioViewer));
        public static readonly HierarchicalPermission SensorsViewer = new HierarchicalPermission(Prefix + nameof(SensorsViewer));
        public static readonly HierarchicalPermission SynopticManager = new HierarchicalPermission(Prefix + nameof(SynopticManager));
        /// <summary>
        /// A permission added after this line must also go into PermissionsList below, or it is
        /// left out of the declared set.
        /// </summary>
        public static readonly HierarchicalPermission Worksites = new HierarchicalPermission(Prefix + nameof(Worksites));

        /// <summary>
        /// Gets all the permissions Influx declares.
        /// </summary>
        public static IReadOnlyList<HierarchicalPermission> PermissionsList { get; } = new[]
        {
            Alarms, CatchpitInletViewer, EcpView, EquipmentConstraintsView, EventsManagerPermission, EventsViewer,
            FluxDiagramManager, GlobalControlManager, Operation, OperatorScenarioApply, OperatorScenarioManager,
            PredefinedScenarioApply, PredefinedScenarioManager, RainFallView, ReportsManager, ReportsViewer,
            SandreExport, ScenarioViewer, SensorsViewer, SynopticManager, Worksites
        };
    }
}
