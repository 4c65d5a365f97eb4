using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.EquipmentConstraint;

/// <summary>
/// Constraint mapping options.
/// </summary>
public class EquipmentConstraintMappingOptions
{
    /// <summary>
    /// Key in configuration for the builder.
    /// </summary>
    public const string Key = "EquipmentConstraints";

    /// <summary>
    /// Constraint types (local to remote).
    /// </summary>
    public Dictionary<string, ConstraintType> Types { get; set; } = new();
    
    /// <summary>
    /// Worksite asset states.
    /// </summary>
    public string[] Status { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Worksite patrimony mapping file path.
    /// </summary>
    public string EquipmentConstraintMappingFilePath { get; set; } = "worksite-asset-mapping.json";
}
