using System.Runtime.Serialization;

namespace FendaVia.Influx.Client.Data;

/// <summary>
/// Scalar table pattern value class
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
public class ScalarTablePatternValue
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTablePatternValue"/> class.
    /// </summary>
    /// <param name="offset">The offset.</param>
    /// <param name="value">The value.</param>
    public ScalarTablePatternValue(double offset, double value)
    {
        // TimeOffset and Value are the only data members, so renaming them changes the serialized
        // contract.
        TimeOffset = offset;
        Value = value;
    }

    /// <summary>
    /// Gets or sets the time offset.
    /// </summary>
    /// <value>The time offset.</value>
    [DataMember]
    public double TimeOffset { get; set; }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    [DataMember]
    public double Value { get; set; }
}
