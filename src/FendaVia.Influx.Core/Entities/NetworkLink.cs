/*
 * Base for links that join two nodes of an urban stormwater network, storing a length and
 * references to the upstream and downstream nodes. The public node properties read and write the
 * Instance of protected EntityReference properties, which are serialized under the names
 * UpstreamNode and DownstreamNode. Validation adds a check that both references are set, on top of
 * the base checks.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Defines a base class for links in Urban stormwater network
    /// </summary>
    [DataContract(Name = "NetworkLink", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class NetworkLink : InfluxEntity
    {
        protected NetworkLink()
        {
            // Both references exist from construction, so the node properties can be read or set
            // before any node has been assigned.
            this.UpstreamNodeReference = new EntityReference<NetworkNode>();
            this.DownstreamNodeReference = new EntityReference<NetworkNode>();
        }

        /// <summary>
        /// Link length
        /// </summary>
        [ConfigurationPersistable]
        public double Length { get; set; }

        /// <summary>
        /// Upstream node in the Urban Stormwater Network
        /// </summary>
        public NetworkNode UpstreamNode
        {
            get => this.UpstreamNodeReference.Instance;
            set => this.UpstreamNodeReference.Instance = value;
        }

        /// <summary>
        /// Downstream node in the Urban Stormwater Network
        /// </summary>
        public NetworkNode DownstreamNode
        {
            get => this.DownstreamNodeReference.Instance;
            set => this.DownstreamNodeReference.Instance = value;
        }

        [DataMember(Name = "UpstreamNode")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "UpstreamNode")]
        protected EntityReference<NetworkNode> UpstreamNodeReference { get; set; }

        [DataMember(Name = "DownstreamNode")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "DownstreamNode")]
        protected EntityReference<NetworkNode> DownstreamNodeReference { get; set; }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Runs after base validation and checks both node references in a single call,
            // downstream first.
            context.CheckEntityReferenceIsNotNull(this, this.DownstreamNodeReference, this.UpstreamNodeReference);
        }

    }
}
