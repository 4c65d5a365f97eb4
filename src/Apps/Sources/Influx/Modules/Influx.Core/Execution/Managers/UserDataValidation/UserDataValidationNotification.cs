/*
 * Notification carrying how many forcing rules are active; UserDataValidationManager sends it from
 * every call to SaveRules.
 */
namespace FendaVia.Influx.Execution
{
    using System.Runtime.Serialization;
    using FendaVia.Em2s;

    [DataContract(Namespace = XmlNamespace.Influx1)]
    public class UserDataValidationNotification : Notification
    {
        [DataMember]
        public int ActiveRulesCount { get; set; }
    }
}
