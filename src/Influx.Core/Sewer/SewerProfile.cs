using System.Runtime.Serialization;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Sewer
{
    /// <summary>
    /// Longitudinal profile of a sewer.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class SewerProfile
    {
        /// <summary>
        /// Gets or sets the name of the sewer.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating it display or no the bottom sewer line in the graph.
        /// </summary>
        [DataMember(Name = "displayGround")]
        public bool DisplayGround { get; set; }

        /// <summary>
        /// Gets or sets the list of the conduits.
        /// </summary>
        [DataMember(Name = "sections")]
        public SewerConduit[] Sections { get; set; }

        /// <summary>
        /// Gets or sets the list of the gates.
        /// </summary>
        [DataMember(Name = "gates")]
        public SewerGate[] Gates { get; set; }

        /// <summary>
        /// Gets or sets the list of the level-meter annotations.
        /// </summary>
        [DataMember(Name = "annotations")]
        public SewerLevelMeterAnnotation[] Annotations { get; set; }
    }
}
