/*
 * Declares the kinds of user data validation rule as a data contract in the influx schema
 * namespace.
 */
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Execution
{
    [DataContract(Name = "UserDataValidationRuleType", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public enum UserDataValidationRuleType
    {
        /// <summary>
        /// Implicitly 0, so it is the enum's default value.
        /// </summary>
        [EnumMember] ForceInvalid,
        [EnumMember] ForceValid,
        [EnumMember] ForceValidWithReplaceValue
    }
}
