/*
 * Serializable named value carrying an optional double and an optional standard quantity. It can
 * be built from a raw nullable value or from a data sample. In the data-sample form, a missing
 * sample leaves Value null instead of copying its content. The static Create overloads set the
 * quantity through an object initializer after construction.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// The namespace is part of the serialized data contract, so changing it changes what consumers
    /// must match.
    /// </summary>
    [DataContract(Namespace = "http://schemas.vendor.example/influx/client/1.0.0")]
    public class DoubleNamedValue : NamedValue
    {
        public DoubleNamedValue(string name)
            : base(name)
        {
        }
        public DoubleNamedValue(
            string name,
            double? value,
            StandardQuantities? standardQuantity = null )
            : base( name )
        {
            Value = value;
            StandardQuantity = standardQuantity;
        }
        public DoubleNamedValue(
            string name,
            DataSample<double> dataSample,
            StandardQuantities? standardQuantity = null )
            : base(name, dataSample)
        {
            // Only a present sample sets Value, so a missing sample serializes with a null Value.
            if (dataSample.IsNotMissing())
                Value = dataSample.Value;

            StandardQuantity = standardQuantity;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        [DataMember]
        public double? Value { get; private set; }

        public static DoubleNamedValue Create(
            string name,
            DataSample<double> dataSample,
            StandardQuantities? standardQuantity = null)
        {
            // The quantity is set by the initializer after the constructor runs, which gives the
            // same result as passing it to the constructor.
            return new DoubleNamedValue(name, dataSample)
            {
                StandardQuantity = standardQuantity
            };
        }

        public static DoubleNamedValue Create(
            string name,
            double? value,
            StandardQuantities? standardQuantity = null )
        {
            return new DoubleNamedValue( name, value )
            {
                StandardQuantity = standardQuantity
            };
        }
    }
}
