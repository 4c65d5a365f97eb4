#region Using directives

using System;

#endregion

namespace FendaVia.Influx.SpecializedRepositories
{
  /// <summary>
  /// A rerouting.
  /// </summary>
  public class Rerouting
  {
    /// <summary>
    /// Identifier.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Start date.
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>
    /// End date.
    /// </summary>
    public DateTime EndDate { get; set; }
    
    /// <summary>
    /// ReroutedSubModel.
    /// </summary>
    public string ReroutedSubModel { get; set; }

    /// <summary>
    /// ReroutedNode.
    /// </summary>
    public string ReroutedNode { get; set; }

    /// <summary>
    /// DestinationSubModel.
    /// </summary>
    public string DestinationSubModel { get; set; }

    /// <summary>
    /// DestinationNode.
    /// </summary>
    public string DestinationNode { get; set; }

    /// <summary>
    /// Mode.
    /// </summary>
    public int Mode { get; set; }

    /// <summary>
    /// Value.
    /// </summary>
    public decimal Value { get; set; }
  }
}
