using FendaVia.Em2s;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a model to simulate hydraulic and quality of flow in an Urban Stormwater network.
    /// </summary>
    [DataContract(Name = "NetworkModel", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class NetworkModel : Model
    {
        /// <summary>
        /// Gets a list of all links used by this model.
        /// </summary>
        public abstract NetworkLink[] GetLinks(IEnumerable<IEntityBase> entities);

        /// <summary>
        /// Gets a list of all nodes used by this model.
        /// </summary>
        public abstract NetworkNode[] GetNodes(IEnumerable<IEntityBase> entities);
    }
}
