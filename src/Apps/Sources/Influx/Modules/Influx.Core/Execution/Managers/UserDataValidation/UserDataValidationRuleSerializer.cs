/*
 * Wraps a rule list in a data contract root whose list element is named Rules, so the whole set
 * can be written to and read back from one XML string through SerializationHelper. The private
 * constructor means instances are only made inside Serialize or by deserialization.
 */
namespace FendaVia.Influx.Execution
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    [DataContract(Namespace = XmlNamespace.Influx1)]
    public class UserDataValidationRuleSerializer
    {
        [DataMember(Name = "Rules")]
        private List<UserDataValidationRule> rules;

        private UserDataValidationRuleSerializer()
        {
        }

        public static string Serialize(IEnumerable<UserDataValidationRule> rules)
        {
            // The given sequence is copied into a new list here, so it is enumerated once, at call
            // time.
            return SerializationHelper.SerializeWithDataContract(
                new UserDataValidationRuleSerializer { rules = new List<UserDataValidationRule>(rules) });
        }

        public static IEnumerable<UserDataValidationRule> Deserialize(string xml)
        {
            return SerializationHelper.DeserializeWithDataContract<UserDataValidationRuleSerializer>(
                xml, new[] { typeof(UserDataValidationRuleSerializer), typeof(UserDataValidationRuleSerializer) })
                .rules;
        }
    }
}
