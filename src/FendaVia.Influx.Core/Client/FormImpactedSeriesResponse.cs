using System;
using System.Collections.Generic;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// The values a change in a data edit form sets on another time series.
    /// </summary>
    public class FormImpactedSeriesResponse
    {
        /// <summary>Gets or sets the id of the impacted time series.</summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Starts as an empty list, so an unset response has no values rather than null.
        /// </summary>
        public List<FormDataResponse> Data { get; set; } = new List<FormDataResponse>();
    }
}
