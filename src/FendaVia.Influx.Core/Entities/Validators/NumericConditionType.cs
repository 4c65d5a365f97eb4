using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities.Validators
{
    /// <summary>
    /// Enumeration of numeric validator conditions.
    /// </summary>
    [DataContract(Name = "NumericConditionType", Namespace = Em2sInfluxConstants.Namespace)]
    [Em2s.LocalizableDisplayName(typeof(EntitiesResources), "NumericConditionType")]
    public enum NumericConditionType
    {
        /// <summary>
        /// Value equals the condition value.
        /// </summary>
        [EnumMember]
        [Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "NumericConditionEquals")]
        Equals = 0,

        /// <summary>
        /// Value differents of the condition value.
        /// </summary>
        [EnumMember]
        [Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "NumericConditionDifferent")]
        Different = 1,

        /// <summary>
        /// Value is inferior of the condition value.
        /// </summary>
        [EnumMember]
        [Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "NumericConditionInferior")]
        Inferior = 2,

        /// <summary>
        /// Value is superior of the condition value.
        /// </summary>
        [EnumMember]
        [Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "NumericConditionSuperior")]
        Superior = 3,

        /// <summary>
        /// Value is inferior or equals of the condition value.
        /// </summary>
        [EnumMember]
        [Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "NumericConditionInferiorOrEqual")]
        InferiorOrEqual = 4,

        /// <summary>
        /// Value is superior or equals of the condition value.
        /// </summary>
         [EnumMember]
        [Em2s.LocalizableEnumMemberDisplayName(typeof(EntitiesResources), "NumericConditionSuperiorOrEqual")]
        SuperiorOrEqual = 5
    }
}
