using System.Runtime.Serialization;

using FendaVia.Influx.Events;

namespace FendaVia.Influx;

/// <summary>
/// Represents a mail message built from a <see cref="EventDisseminationMessageBody" /> and an <see cref="Event" />.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public class EventMailMessage
{
    #region [ CTor ]

    /// <summary>
    /// Initializes a new instance of the <see cref="EventMailMessage" /> class.
    /// </summary>
    public EventMailMessage()
    {
    }

    #endregion

    #region [ Properties ]

    /// <summary>
    /// Gets or sets the E-mail message subject.
    /// </summary>
    [DataMember]
    public string Subject { get; set; }

    /// <summary>
    /// Gets or sets the E-mail message body.
    /// </summary>
    [DataMember]
    public string Body { get; set; }

    #endregion
}
