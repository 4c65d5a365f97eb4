/*
 * Turns a client JSON string into filtering options: it fills the event type list and adds one
 * scalar time series filter per valid client entry, each with a single condition picked by a fixed
 * order of checks. ParseFromJson changes this instance and returns it, or returns null and leaves
 * the instance alone when the input is blank. The private client classes only mirror the JSON
 * shape for Json.NET; the time series ids they carry are looked up in the given entity store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using Newtonsoft.Json;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Define filtering options in order to restrict acquisition access to a specific set of time series or events.
    /// This is used to filter acquisition results for specific cases (data visualization and export for instance)
    /// </summary>
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    public class DataFilteringOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataFilteringOptions"/> class.
        /// </summary>
        public DataFilteringOptions()
        {
            this.Sources = new List<DataFilteringSource>();
            this.EventTypes = new List<string>();
        }

        /// <summary>
        /// Gets the filtering sources.
        /// </summary>
        internal List<DataFilteringSource> Sources { get; }

        /// <summary>
        /// Gets the event types allowed to past the filter. Empty if no specific event type is required.
        /// </summary>
        internal List<string> EventTypes { get; set; }
        #region data contract serialization/deserialization

        /// <summary>
        /// Parse data filtering options from a given json string formatted on client side.
        /// </summary>
        /// <param name="value">json value</param>
        /// <param name="store">Store</param>
        /// <returns>DataFilteringOptions</returns>
        public DataFilteringOptions ParseFromJson(string value, IEntityStore store)
        {
            // Null, empty or whitespace-only input leaves both lists as they are and makes the
            // method return null.
            if (!string.IsNullOrWhiteSpace(value))
            {
                var options = JsonConvert.DeserializeObject<DataFilteringOptionsClient>(value);
                if (options.EventTypes != null)
                {
                    // A new list replaces the earlier one instead of merging into it; when the
                    // JSON has no event types, the previous list is kept.
                    this.EventTypes = new List<string>();
                    this.EventTypes.AddRange(options.EventTypes);
                }

                if (options.TimeSeries != null)
                {
                    // Entries that are null or have an empty Guid are dropped without error.
                    // ToList runs every conversion before anything is added, so a bad condition in
                    // any entry leaves Sources unchanged.
                    var clientTimeSeries = options.TimeSeries.Where(ts => ts != null && ts.TimeSeriesId != Guid.Empty).Select(ts =>
                        {
                            DataFilteringScalarTimeSeries filter = new DataFilteringScalarTimeSeries();
                            filter.TimeSeries = store.GetEntity<ScalarTimeSeries>(ts.TimeSeriesId);
                            // The order of checks sets precedence: Value, NotValue, Minimum with
                            // Maximum, Lower with Greater, Lower alone, then Greater alone. For
                            // example {Value: 3, Lower: 5} gives Equals 3 and ignores Lower.
                            if (ts.Value.HasValue)
                            {
                                filter.Condition = new ConfigurationConditionEquals
                                {
                                    Value = ts.Value.Value
                                };
                            }
                            else if (ts.NotValue.HasValue)
                            {
                                filter.Condition = new ConfigurationConditionNotEquals
                                {
                                    Value = ts.NotValue.Value
                                };
                            }
                            else if (ts.Minimum.HasValue && ts.Maximum.HasValue)
                            {
                                // A Minimum without a Maximum (or the reverse) does not match here
                                // and falls through to the Lower and Greater checks.
                                filter.Condition = new ConfigurationConditionBetween
                                {
                                    Minimum = ts.Minimum.Value,
                                    Maximum = ts.Maximum.Value
                                };
                            }
                            else if (ts.Lower.HasValue && ts.Greater.HasValue)
                            {
                                // Lower and Greater given together mean outside the range: {Lower:
                                // 5, Greater: 10} becomes NotBetween with Minimum 5 and Maximum
                                // 10.
                                filter.Condition = new ConfigurationConditionNotBetween
                                {
                                    Minimum = ts.Lower.Value,
                                    Maximum = ts.Greater.Value
                                };
                            }
                            else if(ts.Lower.HasValue)
                            {
                                filter.Condition = new ConfigurationConditionLower
                                {
                                    Threshold = ts.Lower.Value
                                };
                            }
                            else if (ts.Greater.HasValue)
                            {
                                filter.Condition = new ConfigurationConditionGreater
                                {
                                    Threshold = ts.Greater.Value
                                };
                            }
                            else
                            {
                                // An entry with only a TimeSeriesId, or with just one of Minimum
                                // and Maximum, ends up here and aborts the whole parse.
                                throw new ArgumentException("Invalid time series filter condition");
                            }

                            return filter;
                        }).ToList();

                    // Sources is appended to, so parsing twice into the same instance keeps the
                    // filters from both calls.
                    this.Sources.AddRange(clientTimeSeries);
                }

                return this;
            }

            return null;
        }

        #endregion data contract serialization/deserialization

        // client format
        private class DataFilteringOptionsClient
        {
            /// <summary>
            /// Both arrays stay null when the JSON leaves them out, which the parser checks before
            /// use.
            /// </summary>
            public DataFilteringScalarTimeSeriesClient[] TimeSeries { get; set; }

            public string[] EventTypes { get; set; }
        }

        // client format
        private class DataFilteringScalarTimeSeriesClient
        {
            /// <summary>
            /// Left as Guid.Empty when absent, which makes the parser skip the entry.
            /// </summary>
            public Guid TimeSeriesId { get; set; }

            public double? Value { get; set; }

            public double? NotValue { get; set; }

            /// <summary>
            /// Lower and Greater act as single thresholds alone and as the bounds of a not-between
            /// range when both are set.
            /// </summary>
            public double? Lower { get; set; }

            public double? Greater { get; set; }

            /// <summary>
            /// Minimum and Maximum are only used as a pair, for a between range.
            /// </summary>
            public double? Minimum { get; set; }
            public double? Maximum { get; set; }
        }
    }
}
