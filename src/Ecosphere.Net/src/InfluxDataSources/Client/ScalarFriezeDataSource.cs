using System;
using System.Linq;
using System.Xml.Linq;

using FendaVia.Influx.Execution;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Defines an object that Provides a sigle time series data in a tuple with a frieze component id string
    /// </summary>
    /// <remarks>
    /// This descends from <see cref="ScalarTimeSeriesDataSourceLegacy"/> and inherits an implementation of <see cref="IXmlConfigurable"/>, it is serialized With.
    /// </remarks>
    public class ScalarFriezeDataSource
        : ScalarTimeSeriesDataSourceLegacy
    {
        /// <summary>
        /// Specialized constructor
        /// </summary>
        public ScalarFriezeDataSource()
        {
            // Unlike RasterDataSourceBase, Minimum and Maximum both start at 0 and AutoRange
            // starts off.
            this.DataScale = 1.0;
            this.ColorModelName = "Rainbow";
            this.AggregationPeriod = TimeSpan.FromMinutes(5.0);
            this.Aggregation = AggregationFunction.None;
        }

        /// <summary>
        /// Gets or sets the Colormodel name
        /// </summary>
        public string ColorModelName { get; set; }

        /// <summary>
        /// Gets or sets the DiscreteScale flag
        /// </summary>
        public bool DiscreteScale { get; set; }

        /// <summary>
        /// Gets or sets the ReverseScale flag
        /// </summary>
        public bool ReverseScale { get; set; }

        /// <summary>
        /// Gets or sets the MinimumValue for the color model
        /// </summary>
        public double Minimum { get; set; }

        /// <summary>
        /// Gets or sets the MaximumValue for the color model
        /// </summary>
        public double Maximum { get; set; }

        /// <summary>
        /// Gets or sets the AutoRange for the color model. If true, thi setPoois no effect.
        /// </summary>
        public bool AutoRange { get; set; }

        /// <summary>
        /// Gets or sets the IsLogarithmic for the color model
        /// </summary>
        public bool IsLogarithmic { get; set; }

        #region Serialization methods

        /// <summary>
        /// Performs the xml serialization
        /// </summary>
        /// <param name="configuration">The xml element being serialized</param>
        protected override void SerializeConfiguration(XElement configuration)
        {
            base.SerializeConfiguration(configuration);

            // Written as a Guid string and read back with Guid.Parse, which throws on a missing or
            // malformed value.
            configuration.AddAttribute("TimeSeriesId", this.TimeSeriesId.ToString());

            configuration.AddAttribute("ColorModelName", this.ColorModelName);
            configuration.AddAttribute("DiscreteScale", this.DiscreteScale);
            configuration.AddAttribute("Minimum", this.Minimum);
            configuration.AddAttribute("Maximum", this.Maximum);
            configuration.AddAttribute("AutoRange", this.AutoRange);
            configuration.AddAttribute("IsLogarithmic", this.IsLogarithmic);

            // These enums are written as integers and read back through the parsers, so the
            // numeric values of DataSamplesTypes and AggregationFunction must stay stable.
            configuration.AddAttribute("DataSamplesType", (int)this.DataSamplesType);
            configuration.AddAttribute("Aggregation", (int)this.Aggregation);
            configuration.AddAttribute("AggregationPeriod", this.AggregationPeriod);
            configuration.AddAttribute("DataScale", this.DataScale);
            configuration.AddAttribute("DataOffset", this.DataOffset);
        }

        /// <summary>
        /// Performs the more complex deserialization for specialized implementations
        /// </summary>
        /// <param name="configuration">The xml element being deserialized</param>
        protected override void DeserializeConfiguration(XElement configuration)
        {
            base.DeserializeConfiguration(configuration);

            this.TimeSeriesId = Guid.Parse((string)configuration.Attribute("TimeSeriesId"));

            this.ColorModelName = (string)configuration.Attribute("ColorModelName");
            // Explicit XAttribute casts to bool, double and int throw when the attribute is
            // missing, so every one of these attributes is required. Only the string cast yields
            // null instead.
            this.DiscreteScale = (bool)configuration.Attribute("DiscreteScale");
            this.Minimum = (double)configuration.Attribute("Minimum");
            this.Maximum = (double)configuration.Attribute("Maximum");
            this.AutoRange = (bool)configuration.Attribute("AutoRange");
            this.IsLogarithmic = (bool)configuration.Attribute("IsLogarithmic");

            this.AggregationPeriod = configuration.GetTimeSpanAttribute("AggregationPeriod");

            // DataScale and DataOffset have no fallback here, unlike the constructor defaults of 1
            // and 0.
            this.DataScale = (double)configuration.Attribute("DataScale");
            this.DataOffset = (double)configuration.Attribute("DataOffset");

            var dst = (int)configuration.Attribute("DataSamplesType");
            this.DataSamplesType = DataSamplesTypesParser.Parse(dst);

            var ag = (int)configuration.Attribute("Aggregation");
            this.Aggregation = AggregationFunctionParser.Parse(ag);
        }

        [System.Runtime.Serialization.OnDeserializing]
        void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
        {

        }

        #endregion
    }
}
