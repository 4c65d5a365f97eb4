using System.Collections.Generic;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A table value (rows of offsets and values) of a data edit form.
    /// </summary>
    public class FormTableTimeSeriesResponse : FormDataResponse
    {
        /// <summary>
        /// Starts empty, so an unset table has no rows rather than null.
        /// </summary>
        public IReadOnlyList<FormTableDataSampleResponse> TabValues { get; set; } = new List<FormTableDataSampleResponse>();
    }
}
