/*
 * Captures one connector source for a system view: the caller supplies the display name and parent
 * path, and the source supplies its last received time and status.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.DataServices;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class SystemViewConnectorSource
{
    public SystemViewConnectorSource(string name, IInfluxConnectorSource source, string parentPath)
    {
        Name = name;
        TimeOfLastReceivedValue = source.TimeOfLastReceivedValue;
        Status = source.Status;
        ParentPath = parentPath;
    }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string ParentPath { get; set; }

    /// <summary>
    /// Nullable and copied as-is from the source, so readers must handle a missing time.
    /// </summary>
    [DataMember]
    public DateTime? TimeOfLastReceivedValue { get; set; }

    [DataMember]
    public ConnectorStatus Status { get; set; }
}
