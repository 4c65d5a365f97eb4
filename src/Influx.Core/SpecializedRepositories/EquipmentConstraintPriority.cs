using System.Transactions;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Used to define priority of an equipment constraint over the whole calculation.
    /// </summary>
    public enum EquipmentConstraintPriority
    {
        /// <summary>
        ///     No constraint (by default)
        /// </summary>
        None,

        /// <summary>
        ///     Skip equipment during computation
        /// </summary>
        Skip,

        /// <summary>
        ///     This constraint is prioritary over observed and forecast,
        ///     e.g force a manual operation on the equipment.
        /// </summary>
        OverrideObservedAndForecast,

        /// <summary>
        ///     This constraint is prioritary over forecast,
        ///     e.g force a temporary manual operation on the equipment
        /// </summary>
        OverrideForecast
    }
}
