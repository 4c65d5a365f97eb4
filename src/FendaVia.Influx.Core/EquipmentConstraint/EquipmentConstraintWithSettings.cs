using System;
using System.Runtime.Serialization;
using FendaVia.Influx.EquipmentConstraint.Client;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.EquipmentConstraint;

/// <summary>
/// Equipment constraint with its settings.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class EquipmentConstraintWithSettings
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public EquipmentConstraintWithSettings(EquipmentConstraintWithEntity equipmentConstraintWithEntity)
    {
        // Only the entity is set here; every other property stays at its default until the caller
        // assigns it.
        EquipmentConstraintWithEntity = equipmentConstraintWithEntity;
    }

    /// <summary>
    /// Contains equipment constraint data
    /// </summary>
    public EquipmentConstraintWithEntity EquipmentConstraintWithEntity { get; }

    /// <summary>
    /// Consistency status.
    /// </summary>
    public ConsistencyStatus ConsistencyStatus { get; set; }
    
    /// <summary>
    /// Entity sensor status
    /// </summary>
    public FormattedDataSample<double> SensorValue { get; set; }

    /// <summary>
    /// Equipment location.
    /// </summary>
    public Location Location { get; set; }
    
    /// <summary>
    /// Type of the entity
    /// </summary>
    public Type EntityType { get; set; }
    
    /// <summary>
    ///  Get the quantity of the sensor value
    /// </summary>
    public Quantity Quantity { get; set; }

    /// <summary>
    /// Path to the timeseries on which we took the data
    /// </summary>
    public string TimeSeriesPath { get; set; }
}
