namespace FendaVia.Influx.EquipmentConstraint;

using SpecializedRepositories;

/// <summary>
/// Equipment constraint extender.
/// </summary>
public abstract class EquipmentConstraintExtender
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fieldName">name of the field to find</param>
    protected EquipmentConstraintExtender(string fieldName)
    {
        // FieldName is publicly settable afterwards, so the value given here is only the starting
        // value.
        FieldName = fieldName;
    }

    /// <summary>
    /// Name of the field to find
    /// </summary>
    public string FieldName { get; set; }

    /// <summary>
    /// Extend the constraint with the extender specific infos.
    /// </summary>
    /// <param name="fieldValue">field content</param>
    /// <param name="constraint">constraint to extend</param>
    public abstract void Extend(string fieldValue, EquipmentConstraint constraint);
}
