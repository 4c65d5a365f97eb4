using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Holds the validity and quality that every sample created for this context carries.
    /// Subclasses supply the timestamp.
    /// </summary>
    public abstract class BaseIndicatorComputeContext
    {
        /// <summary>Gets the TimeForSamples which is used for associated result</summary>
        public abstract DateTime TimeForSamples { get; }

        /// <summary>Gets or sets a value indicating whether the validated samples are valid or not</summary>
        protected bool IsValid { get; set; }

        /// <summary>Gets or sets the data sample quality</summary>
        protected DataSampleQuality Quality { get; set; }

        /// <summary>
        /// Create a data sample for this indicator based on the value and validation status for the computing context
        /// </summary>
        /// <returns>The created data sample</returns>
        public DataSample<double> CreateSample(double? value)
        {
            // A null value yields a missing sample at the same timestamp, so IsValid and Quality
            // are not carried into it.
            return value.HasValue ? InfluxDataSampleHelper.CreateRaw(this.TimeForSamples, value.Value, this.IsValid, this.Quality)
                                  : InfluxDataSampleHelper.CreateMissing<double>(this.TimeForSamples);
        }

        /// <summary>
        /// Validate the post processing conditions for the validation status of the computing context
        /// </summary>
        /// <param name="isPostProcessingValid">Whether or not the post-processing conditions are valid</param>
        public void ValidatePostProcessing(bool isPostProcessingValid = true)
        {
            // The flag is combined with AND, so once it is false no later call sets it back to
            // true. Calling with no argument leaves it unchanged.
            this.IsValid &= isPostProcessingValid;
        }
    }
}
