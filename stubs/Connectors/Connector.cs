// Stand-in for the Em2s platform's connector entities: the base of every connector of the configuration
// (data connectors), so that they can be listed together, and the keys given to callers of the public web API.
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>A connector of the configuration (the base of the data connectors).</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public abstract partial class Connector : EntityBase
    {
    }

    /// <summary>A key given to a caller of the public web services, kept in the configuration.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class PublicApiKey : EntityBase
    {
    }
}
