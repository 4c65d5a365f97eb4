// Stand-in for the Em2s platform's conversion element: an item of a quantity's conversion list, edited as a
// row of a table in the configuration forms.
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
    /// <summary>An element of a conversion list (shown as a table row in the configuration forms).</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class ConversionElement
    {
    }
}
