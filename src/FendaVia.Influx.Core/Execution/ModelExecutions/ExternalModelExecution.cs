namespace FendaVia.Influx.Entities
{
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using FendaVia.Influx.Execution;

    /// <summary>
    /// External model execution.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class ExternalModelExecution : ModelExecution<ExternalModel>
    {
        /// <summary>
        /// Gets a value indicating whether to use a file system storage.
        /// </summary>
        /// <value><c>true</c> if use file storage; otherwise, <c>false</c>.</value>
        public override bool UseFileStorage => true;

        /// <summary>
        /// Gets the run directory.
        /// </summary>
        /// <value>The run directory</value>
        public override string RunDirectory
        {
            get
            {
                // Each run gets its own folder under the model's folder, with the id padded to
                // eight digits so folders sort in run order (id 42 gives "00000042"). The model
                // name goes through PathHelper.GetValidStringForFileName before it is used as a
                // path segment.
                return Path.Combine(InfluxEnvironment.DataDirectory, "Others", PathHelper.GetValidStringForFileName(this.Model.Name),
                    string.Format(CultureInfo.InvariantCulture, "{0:00000000}", this.Id));
            }
        }
    }
}
