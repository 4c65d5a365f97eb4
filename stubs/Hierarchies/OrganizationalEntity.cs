// Stand-in for the Em2s platform's organizational entity (Lordetro.Em2s.Application.Entities): the
// organization at the top of the hierarchies, parent of the module's areas and containers.
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Entities
{
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class OrganizationalEntity : EntityBase
    {
    }
}
