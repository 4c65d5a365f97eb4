using Newtonsoft.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.Execution;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// An attached property that holds an arbitrary set of properties
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExtendedStaticParameters")]
    public class ExtendedStaticParameters : AttachedProperty<InfluxEntity>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ExtendedStaticParameters()
        {
            // Constructed instances start with an empty collection. DataContractSerializer does
            // not run constructors, so a deserialized instance gets whatever the serialized member
            // holds.
            Parameters = new Collection<StaticParameter>();
        }

        /// <summary>
        /// Additional static parameters
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "StaticParameters")]
        public Collection<StaticParameter> Parameters { get; set; }
    }
}
