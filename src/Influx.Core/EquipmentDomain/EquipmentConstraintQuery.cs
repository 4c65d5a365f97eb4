#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace FendaVia.Influx.SpecializedRepositories;

/// <summary>
/// Represents an equipment constraint query.
/// </summary>
public class EquipmentConstraintQuery
{
  /// <summary>
  /// The query start date.
  /// </summary>
  public DateTime? StartDate { get; set; }

  /// <summary>
  /// The query end date.
  /// </summary>
  public DateTime? EndDate { get; set; }

  /// <summary>
  /// The entity identifiers.
  /// </summary>
  public List<Guid> EntityIds { get; set; } = new List<Guid>();

  /// <summary>
  /// The constraint types.
  /// </summary>
  public IEnumerable<int> ConstraintTypes { get; set; } = new List<int>();
}
