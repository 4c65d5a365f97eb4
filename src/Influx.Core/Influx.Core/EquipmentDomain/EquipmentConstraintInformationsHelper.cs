/*
 * Adds tags and attributes to entities from their equipment constraints, when an
 * IEquipmentConstraintManager is available. Both public methods go through
 * ProcessEquipmentContraints, which fetches the constraints for all context entities in one query,
 * drops those without an entity, groups them by entity and hands each group to a lambda; entities
 * with no constraints are never visited. The lambdas then keep only constraints active at the
 * context's query time. The tag path marks entities with any active constraint, while the
 * attribute path takes the first active one and, for gates, turns valve constraints into position
 * and percentage values.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Services;
using FendaVia.Influx.Tags;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Client;
using IServiceProvider = FendaVia.Em2s.IServiceProvider;

#endregion

namespace FendaVia.Influx.SpecializedRepositories;

/// <summary>
/// Helper class that manages equipment related constraint informations. 
/// </summary>
public static class EquipmentConstraintInformationsHelper
{
  /// <summary>
  /// Append tag.
  /// </summary>
  /// <param name="context">Context.</param>
  public static void AppendActiveConstraintTag(TagContext context)
  {
    ProcessEquipmentContraints(context.ServiceProvider, context.Entities, (entity, constraints) =>
    {
      // The range check is inclusive, e.g. a constraint from 08:00 to 10:00 still counts as active
      // at exactly 10:00.
      var constraintsArray = constraints.Where(constraint => IsConstraintActive(context.TimeContext.QueryTime, constraint)).ToArray();
      if (!constraintsArray.Any())
      {
        return;
      }
      
      // One tag per entity: the priority-over-model tag wins if any active constraint has an
      // override priority, otherwise the plain tag is used.
      string tag = constraintsArray.Any(constraint => PrioritiesOverModel.Contains(constraint.Priority)) ? HasActiveConstraintWithPriorityOverModelTag : HasActiveConstraintTag; 
      context.AddTag(entity, tag);
    });
  }

  /// <summary>
  /// Append attribute.
  /// </summary>
  /// <param name="context">Context.</param>
  public static void AppendActiveConstraintAttribute(AttributeContext context)
  {
    // Quantities are looked up once, before the per-entity loop, and shared by every gate.
    IQuantityService quantityService = context.ServiceProvider.GetService<IQuantityService>();
    var gatePositionQuantity = quantityService.GetQuantity(StandardQuantities.GatePosition);
    var percentQuantity = quantityService.GetQuantity(StandardQuantities.Percent);
    
    ProcessEquipmentContraints(context.ServiceProvider, context.Entities, (entity, constraints) =>
    {
      // If several constraints are active, only the first in the order returned by the manager is
      // used.
      var activeEquipementConstraints = constraints.FirstOrDefault(constraint => IsConstraintActive(context.TimeContext.QueryTime, constraint));
      if (activeEquipementConstraints != null)
      {
        // Gates get valve-specific attributes only; the raw Value attribute below is never written
        // for them.
        if (entity is Gate gate)
        {
          AddGateAttribute(context, gate, activeEquipementConstraints, gatePositionQuantity, percentQuantity);
        }
        else
        {
          if (activeEquipementConstraints.Value != null)
          {
            // Invariant culture keeps the decimal separator a dot whatever the server culture,
            // e.g. 2.5 rather than 2,5.
            context.AddAttribute(entity, ActiveConstraintValueAttribute, activeEquipementConstraints.Value.Value.ToString(CultureInfo.InvariantCulture));
          }
        }
      }
    });
  }
  
  private static void AddGateAttribute(AttributeContext context, Gate gate, EquipmentConstraint constraint, Quantity gatePositionQuantity, Quantity percentQuantity)
  {
    // Stays null for constraint types other than the three valve types, so such constraints add no
    // gate attribute.
    double? openingPercentage = null;
    //Valve
    if (constraint.ConstraintType == ConstraintType.ValveClosed)
    {
      // The opening is a fraction: 0 when closed, 1 when fully open.
      openingPercentage = 0;
    }
    else if (constraint.ConstraintType == ConstraintType.ValveOpened)
    {
      openingPercentage = 1;
    }
    else if (constraint.ConstraintType == ConstraintType.ValveFixedPosition)
    {
      if (constraint.Value == null)
      {
        // A fixed-position constraint without a value adds neither attribute.
        return;
      }
      
      var c = constraint.Value.Value;
      // The constraint value is a gate position; the gate converts it into the opening fraction
      // used for the percentage attribute.
      openingPercentage = gate.ComputeOpeningPercentage(c);
      
      var gatePositionq = gatePositionQuantity;
      // When the gate's own position time series has a quantity, it is used for display formatting
      // instead of the standard gate position quantity.
      if (gate.GatePositionTimeSeries?.Quantity != null)
      {
        gatePositionq = gate.GatePositionTimeSeries.Quantity;  
      }
      var clientFormattedDoubleValue = gatePositionq.ConvertAndFormatToDisplayUnit(c);      
      context.AddAttribute(gate, ValvePositionConstraintValueAttribute, clientFormattedDoubleValue);
    }

    if (openingPercentage.HasValue)
    {
      var formatterRegistrationService = context.ServiceProvider.GetService<IFormatterRegistrationService>();
      // The formatter service may map the stored fraction to a display value for this gate's
      // percent series; a null result falls back to the raw fraction.
      var resultPercentage = formatterRegistrationService.TransformStorageToDisplay(gate.GatePercentPositionTimeSeries, openingPercentage.Value) ?? openingPercentage;
      var clientFormattedDoubleValue = percentQuantity.ConvertAndFormatToDisplayUnit(resultPercentage.Value);            
      context.AddAttribute(gate, ValvePositionPercentageConstraintValueAttribute, clientFormattedDoubleValue);
    }
  }
  
  private static void ProcessEquipmentContraints(IServiceProvider serviceProvider, IEntityBase[] entities, Action<IEntityBase, IEnumerable<EquipmentConstraint>> action)
  {
    var constraints = GetEquipmentConstraints(serviceProvider, entities);
    if (!constraints.Any())
    {
      return;
    }

    // Grouping uses the Entity value as the key, so all constraints for the same entity reach the
    // action together.
    foreach (var group in constraints.GroupBy(constraint => constraint.Entity, (entity, constraints) => new { Entity = entity, Constraints = constraints }))
    {
      action(group.Entity, group.Constraints);
    }
  }

  private static IEnumerable<EquipmentConstraint> GetEquipmentConstraints(IServiceProvider serviceProvider, IEntityBase[] entities)
  {
    IEquipmentConstraintManager service = serviceProvider.TryGetService<IEquipmentConstraintManager>();
    // With no manager registered, the helper adds nothing.
    if (service == null)
    {
      return Array.Empty<EquipmentConstraint>();
    }
    
    // Only EntityIds is set; the check against the query time is done later by the callers through
    // IsConstraintActive.
    var query = new EquipmentConstraintQuery();
    query.EntityIds.AddRange(entities.Select(entity => entity.Id));
    // Materialized once, so the Any check and the grouping read the same array; constraints
    // without an entity cannot be grouped and are dropped.
    return service.Get(query).Where(constraint => constraint.Entity != null).ToArray();
  }

  private static bool IsConstraintActive(DateTime time, EquipmentConstraint ec)
  {
    return time >= ec.StartDate && time <= ec.EndDate;
  }
  
  /// <summary>
  /// Priorities that earn the priority-over-model tag.
  /// </summary>
  private static readonly HashSet<EquipmentConstraintPriority> PrioritiesOverModel = new HashSet<EquipmentConstraintPriority>
  {
    EquipmentConstraintPriority.OverrideForecast,
    EquipmentConstraintPriority.OverrideObservedAndForecast
  };
  
  private const string HasActiveConstraintTag = "HasActiveConstraint";
  private const string HasActiveConstraintWithPriorityOverModelTag = "HasActiveConstraintWithPriorityOverModel";
  private const string ActiveConstraintValueAttribute = "ActiveConstraintValueAttribute";
  
  private const string ValvePositionPercentageConstraintValueAttribute = "ValvePositionPercentageConstraintValueAttribute";
  private const string ValvePositionConstraintValueAttribute = "ValvePositionConstraintValueAttribute";
}
