/*
 * Implements IEquipmentConstraintManager with no backing store. Both query methods return a new
 * empty list, and every container and injection method returns without doing anything. Callers
 * therefore never receive constraints or settings, and no state is kept between calls, so the
 * order of calls does not matter.
 */
using System.Diagnostics.CodeAnalysis;
using Lordetro.Aquadvanced.Worksites.Application.Management;

namespace FendaVia.Influx.EquipmentConstraint;

using SpecializedRepositories;

/// <summary>
/// Default Equipment constraint manager.
/// </summary>
[ExcludeFromCodeCoverage]
public class DefaultEquipmentConstraintManager: IEquipmentConstraintManager
{
    /// <inheritdoc />
    public IEnumerable<EquipmentConstraint> Get(EquipmentConstraintQuery query, params EquipmentConstraintExtender[] extenders)
    {
        // Neither the query nor the extenders are read, so each call yields nothing to enumerate,
        // whatever filters are passed.
        return new List<EquipmentConstraint>();
    }
    
    /// <inheritdoc />
    public IEnumerable<EquipmentConstraintWithSettings> GetWithSettings(IEnumerable<EquipmentConstraint> equipmentConstraints, DateTime time)
    {
        // The supplied constraints and time are ignored, so no settings are produced even when
        // constraints are given.
        return new List<EquipmentConstraintWithSettings>();
    }

    /// <inheritdoc />
    public void CloneWorksiteDataContainer(int sourceSimulationId, int destSimulationId)
    {
    }

    /// <inheritdoc />
    public void DeleteWorksiteDataContainer(int simulationId)
    {
    }

    /// <inheritdoc />
    public void CreateWorksiteDataContainer(int simulationId, DateTime? minDate = null, DateTime? maxDate = null)
    {
    }

    /// <inheritdoc />
    public void InjectPatrimony()
    {
    }

    /// <inheritdoc />
    public void InjectConfiguration(WorksiteConfiguration moduleConfiguration)
    {
    }
}
