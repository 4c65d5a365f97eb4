/*
 * Stack panel direction values, fixed at 0 and 1 and marked EnumMember so data-contract
 * serialization includes them.
 */
using FendaVia.Em2s;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    public enum StackPanelDisplayConfigurationDirection
    {
        [EnumMember]
        Horizontal = 0,
        [EnumMember]
        Vertical = 1
    }
}
