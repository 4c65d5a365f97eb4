/*
 * Base type for notifications sent through the data contract serializer; each serialized
 * notification carries its runtime class name as NotificationType.
 */
using FendaVia.Em2s;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [KnownType("get_KnownTypes")]
    public class Notification
    {
        [DataMember]
        public string NotificationType
        {
            get { return GetType().Name; }
        }

        private static Type[] knownTypes;

        /// <summary>
        /// The KnownType attribute names this property's getter, get_KnownTypes, so the serializer
        /// can resolve subclasses; the list is built once, then cached.
        /// </summary>
        public static Type[] KnownTypes
        {
            get
            {
                if (knownTypes == null)
                {
                    knownTypes = TypeLoaderHelper.GetKnownTypes<Notification>();
                }
                return knownTypes;
            }
        }
    }
}
