using FendaVia.Em2s.TimeSeries;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Decribes a named value, eg. time between first and second flood.
    /// </summary>
   [DataContract(Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
   [KnownType(typeof(DoubleNamedValue))]
    public abstract class NamedValue
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="name">The value name.</param>
        protected NamedValue(string name)
        {
            // Name is the only value taken without a sample. Time defaults to the moment of
            // creation.
            this.Name = name;
            this.Time = Em2s.DateTimeHelper.UtcNowInSeconds;
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="name">The value name.</param>
        /// <param name="dataSample">The data sample.</param>
        protected NamedValue(string name, DataSample dataSample)
            : this(name)
        {
            // The chained constructor runs first, so these lines overwrite its default time.
            // Validity and quality are copied from the sample.
            this.Time = dataSample.Time;
            this.Quality = dataSample.Quality;
            this.IsValid = dataSample.IsValid;
        }

        /// <summary>
        /// Gets the name of the value.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }
        /// <summary>
        /// IsValid defaults to true for values that were not built from a data sample.
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// Gets the optional time of the value.
        /// </summary>
        /// <remarks>Based on the result of the computation.</remarks>
        [DataMember]
        public DateTime Time { get; private set; }

        /// <summary>
        /// Gets the optional standard quantity.
        /// </summary>
        public StandardQuantities? StandardQuantity { get; set; }

        /// <summary>
        /// Gets the Quality of the value
        /// </summary>
        /// <remarks>Inherits the DataSample Quality</remarks>
        #nullable enable
        [DataMember]
        public DataSampleQuality? Quality { get; set; }
    }
}
