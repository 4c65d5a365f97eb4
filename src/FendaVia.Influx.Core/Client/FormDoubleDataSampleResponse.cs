using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A scalar value of a data edit form, in the display unit.
    /// </summary>
    public class FormDoubleDataSampleResponse : FormDataResponse
    {
        public FormDoubleDataSampleResponse()
        {
        }

        /// <summary>
        /// Copies time and the three forms of the value; Status and IsUpdated keep their defaults
        /// for the caller to set.
        /// </summary>
        public FormDoubleDataSampleResponse(FormattedDataSample<double> dataSample)
        {
            if (dataSample == null)
            {
                throw new ArgumentNullException(nameof(dataSample));
            }

            Time = dataSample.Time;
            Value = dataSample.Value;
            FormattedValue = dataSample.FormattedValue;
            DisplayValue = dataSample.DisplayValue;
        }

        public double Value { get; set; }

        public string FormattedValue { get; set; }

        public string DisplayValue { get; set; }
    }
}
