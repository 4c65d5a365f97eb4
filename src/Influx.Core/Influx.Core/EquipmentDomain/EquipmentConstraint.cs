#region Using directives

using System;
using FendaVia.Em2s;

#endregion

namespace FendaVia.Influx.SpecializedRepositories
{
  /// <summary>
  /// A equipement constraint.
  /// </summary>
  public class EquipmentConstraint
  {
    /// <summary>
    /// Identifier.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// The constrained entity.
    /// </summary>
    public EntityBase Entity { get; set; }

    /// <summary>
    /// Start date.
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>
    /// End date.
    /// </summary>
    public DateTime EndDate { get; set; }

    /// <summary>
    /// Type of the constraint.
    /// </summary>
    public ConstraintType ConstraintType { get; set; }
    
    /// <summary>
    /// Optional. For a ValveFixedPosition constraint on a gate it is the raw gate position,
    /// converted to the display unit. For other entities it is written as text. When null, no value
    /// attribute is added.
    /// </summary>
    public double? Value { get; set; }

    /// <summary>
    /// The priority.
    /// </summary>
    public EquipmentConstraintPriority Priority { get; set; }

    /// <summary>
    /// The name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The label.
    /// </summary>
    public string Label { get; set; }
  }
}
