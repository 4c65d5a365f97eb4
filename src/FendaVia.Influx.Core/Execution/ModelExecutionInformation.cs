using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Information of the state and result of a model execution on the server.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class ModelExecutionInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionInformation"/> class.
        /// </summary>
        public ModelExecutionInformation()
        {

        }

        /// <summary>
        /// Id 
        /// </summary>
        [DataMember]
        public int Id { get; internal set; }

        /// <summary>
        /// Id of associated Model to the execution
        /// </summary>
        [DataMember]
        public Guid ModelId { get; internal set; }

        /// <summary>
        /// Model name
        /// </summary>
        [DataMember]
        public string ModelName { get; internal set; }

        /// <summary>
        /// Gets the simulation name.
        /// </summary>
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Gets the simulation start time. This value could differ from the system start time because of calculation hindcast.
        /// </summary>
        [DataMember]
        public DateTime ForecastTime { get; set; }
        /// <summary>
        /// Gets the duration of the forecast part. Is <see cref="TimeSpan.Zero"/> if not set.
        /// </summary>
        [DataMember]
        public TimeSpan Forecast { get; set; }
        /// <summary>
        /// Gets the duration of the hindcast part. Is <see cref="TimeSpan.Zero"/> if not set
        /// </summary>
        [DataMember]
        public TimeSpan Hindcast { get; set; }
        /// <summary>
        /// Gets the system start time of the simulation. It is the timestamp of the start of the execution.
        /// </summary>
        [DataMember]
        public DateTime SystemStartTime { get; internal set; }
        /// <summary>
        /// Gets the system end time of the simulation. It is the timestamp of the end of the execution.
        /// </summary>
        [DataMember]
        public DateTime? SystemEndTime { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether the simulation run has succeeded.
        /// </summary>
        [DataMember]
        public bool Success { get; internal set; }

        /// <summary>
        /// Gets or sets the messages produced during the execution.
        /// </summary>
        [DataMember]
        public string Messages { get; set; }

        /// <summary>
        /// Gets or sets the errors messages produced during the execution.
        /// </summary>
        [DataMember]
        public string Errors { get; set; }

        /// <summary>
        /// scenario name.
        /// </summary>
        [DataMember]
        public string Scenario { get; set; }
    }
    /// <summary>
    /// Extension methods for <see cref="ModelExecutionInformation"/>.
    /// </summary>
    public static class ModelExecutionInformationExtensions
    {
        /// <summary>
        /// Determines whether the execution has ended without success.
        /// </summary>
        public static bool IsInError(this ModelExecutionInformation modelExecutionInformation)
        {
            // Case 1: success
            if (modelExecutionInformation.Success)
                return false;

            // Case 2: run ended but unsuccessful
            if (modelExecutionInformation.SystemEndTime != null)
                return true;

            // Case 3: crashed
            return false;
        }
    }
}
