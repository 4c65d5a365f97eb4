/*
 * Turns a connector into a data-contract snapshot of its id, name and status, built from either an
 * IInfluxConnector or an Em2sWebApiDataConnector.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Connectors.Em2sWebApi;

namespace FendaVia.Influx.DataServices;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class SystemViewConnector
{
    /// <summary>
    /// Copies the three values once, so later changes on the connector do not reach this object.
    /// </summary>
    public SystemViewConnector(IInfluxConnector connector)
    {
        Id = connector.Id;
        Name = connector.Name;
        Status = connector.Status;
    }

    public SystemViewConnector(Em2sWebApiDataConnector connector)
    {
        Id = connector.Id;
        Name = connector.Name;
        Status = connector.Status;
    }

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public ConnectorStatus Status { get; set; }
}
