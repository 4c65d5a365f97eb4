using System;
using System.Linq;

using FendaVia.Influx.Execution;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Defines the base data source class of raster data source
    /// </summary>
    /// <remarks>
    /// This descends from <see cref="DataSource"/> and inherits an implementation of <see cref="IXmlConfigurable"/>, it is serialized With.
    /// </remarks>
    [System.Runtime.Serialization.DataContract(
            Name = "RasterDataSourceBase",
            Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class RasterDataSourceBase
        : DataSource
    {
        /// <summary>
        /// Specialized constructor
        /// </summary>
        protected RasterDataSourceBase()
        {
            // The default display range is 0 to 1 with AutoRange on. DataOffset stays 0 and
            // DataSamplesType stays at its enum's zero value.
            this.DataScale = 1.0;
            this.ColorModelName = "Rainbow";
            this.AggregationPeriod = TimeSpan.FromMinutes(5.0);
            this.Aggregation = AggregationFunction.None;
            this.Minimum = 0.0;
            this.Maximum = 1.0;
            this.AutoRange = true;
        }

        /// <summary>
        /// These members are part of the data contract under their property names. Renaming one
        /// changes the serialized form, and so does changing the contract Name or Namespace.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string ColorModelName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool DiscreteScale { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool ReverseScale { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double Minimum { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double Maximum { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool AutoRange { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool IsLogarithmic { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool HideLowerValues { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool HideUpperValues { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double LowerThreshold { get; set; }

        [System.Runtime.Serialization.DataMember]
        public double UpperThreshold { get; set; }

        // Data selecting properties

        /// <summary>
        /// Gets or sets the DataSamplesType for the time series 2D graph
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public DataSamplesTypes DataSamplesType { get; set; }

        /// <summary>
        /// Gets or sets the Aggregation type
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public AggregationFunction Aggregation { get; set; }

        /// <summary>
        /// Gets or sets the data aggregation period
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public TimeSpan AggregationPeriod { get; set; }

        /// <summary>
        /// Gets or sets the data scale multiplicative factor
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double DataScale { get; set; }

        /// <summary>
        /// Gets or sets the data offset additive factor
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public double DataOffset { get; set; }

        /// <summary>
        /// Builds the range from Minimum and Maximum as stored, then converts it to the display
        /// unit of the given quantity.
        /// </summary>
        protected NumericalExtrema GetDefaultExtrema(Quantity quantity)
        {
            var result = NumericalExtrema.Create(Minimum, Maximum);

            return result.ScaleToDisplayUnit(quantity);
        }

        protected ClientDataSampleQuery ConvertToClientDataSampleQuery(Lordetro.Em2s.Application.TimeSeries.IDataSourceContext context, Lordetro.Em2s.Application.TimeSeries.DataSourceIntervalQuery query)
        {
            // Start and end come from the query, but ForecastTime comes from the context clock.
            // All three are rounded to whole seconds. Scale and offset are rounded to 10 decimals,
            // so 0.30000000000000004 becomes 0.3.
            return new ClientDataSampleQuery()
            {
                StartTime           = query.StartTime.RoundToSeconds(),
                EndTime             = query.EndTime.RoundToSeconds(),
                ForecastTime        = context.Time.RoundToSeconds(),
                DataSamplesType     = this.DataSamplesType,
                Aggregation         = this.Aggregation,
                AggregationPeriod   = this.AggregationPeriod,
                DataScale           = Math.Round(this.DataScale, 10),
                DataOffset          = Math.Round(this.DataOffset, 10)
            };
        }
    }
}
