using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.EquipmentConstraint.Client;

namespace FendaVia.Influx.EquipmentConstraint;

using SpecializedRepositories;

/// <summary>
/// Equipment constraint with entity property
/// </summary>
public abstract class EquipmentConstraintWithEntity
{
    /// <summary>
    /// Both fields are filled on first access through the properties below; a null result is not
    /// cached, so the getter runs again on the next access.
    /// </summary>
    private ScalarTimeSeries? constraintTimeSeries;
    private double? constraintThreshold;

    /// <summary>
    /// Constructor of the object.
    /// </summary>
    /// <param name="globalSettings">Influx settings entity.</param>
    /// <param name="equipmentConstraint">Data of the current equipment</param>
    protected EquipmentConstraintWithEntity(InfluxSettingsEntity globalSettings, EquipmentConstraint equipmentConstraint)
    {
        EquipmentConstraint = equipmentConstraint;
        GlobalSettings = globalSettings;
        // Reading ConstraintTimeSeries here runs the derived GetConstraintTimeSeries during base
        // construction, before the derived constructor body has run. The quantity is captured once
        // and does not follow later changes to the series.
        SensorValueQuantity = ConstraintTimeSeries?.Quantity;
    }

    /// <summary>
    ///  Get the equipment constraint
    /// </summary>
    public EquipmentConstraint EquipmentConstraint { get; }

    /// <summary>
    ///  Get the Influx settings entity.
    /// </summary>
    public InfluxSettingsEntity GlobalSettings { get; }
    
    ///<summary>
    /// ConstraintTimeSeries.Quantity
    /// </summary>
    public Quantity? SensorValueQuantity { get; }

    /// <summary>
    /// Time series containing data about the constraint
    /// </summary>
    public ScalarTimeSeries ConstraintTimeSeries => constraintTimeSeries ??= GetConstraintTimeSeries();

    /// <summary>
    /// Threshold value. If null, threshold doesn't exist.
    /// </summary>
    public double? ConstraintThreshold => constraintThreshold ??= GetConstraintThreshold();

    /// <summary>
    /// Get the consistency status.
    /// </summary>
    public abstract ConsistencyStatus CalculateConsistencyStatus(double sensorValue);

    /// <summary>
    /// Get constraint time series in entity constraint.
    /// </summary>
    protected abstract ScalarTimeSeries? GetConstraintTimeSeries();

    /// <summary>
    /// Get constraint threshold in entity constraint. Can be null.
    /// </summary>
    protected abstract double? GetConstraintThreshold();
}
