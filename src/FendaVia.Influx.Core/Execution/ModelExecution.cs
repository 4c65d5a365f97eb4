using FendaVia.Influx.Entities;
using System;
using System.IO;
using System.Globalization;
using System.Xml.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Information of the state and result of a model execution on the server.
    /// </summary>
    public class ModelExecution
    {
        /// <summary>
        /// Gets the id of the execution.
        /// </summary>
        public int Id { get; set; }

        Model model;
        /// <summary>
        /// Gets the model.
        /// </summary>
        public Model Model 
        {
            get { return this.model; }
            internal set { this.model = value; } 
        }

        /// <summary>
        /// Gets the execution scenario.
        /// </summary>
        public HydraulicScenario Scenario { get; internal set; }

        /// <summary>
        /// Gets the simulation name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets the simulation start time. This value could differ from the system start time because of calculation hindcast.
        /// </summary>
        public DateTime ForecastTime { get; set; }
        /// <summary>
        /// Gets the duration of the forecast part. Is <see cref="TimeSpan.Zero"/> if not set.
        /// </summary>
        public TimeSpan Forecast { get; set; }
        /// <summary>
        /// Gets the duration of the hindcast part. Is <see cref="TimeSpan.Zero"/> if not set
        /// </summary>
        public TimeSpan Hindcast { get; set; }
        /// <summary>
        /// Gets the model version.
        /// </summary>
        public string ModelVersion { get; internal set; }
        /// <summary>
        /// Gets the system start time of the simulation. It is the timestamp of the start of the execution.
        /// </summary>
        public DateTime SystemStartTime { get; internal set; }
        /// <summary>
        /// Gets the system end time of the simulation. It is the timestamp of the end of the execution.
        /// </summary>
        public DateTime? SystemEndTime { get; internal set; }
        /// <summary>
        /// Gets a value indicating whether the simulation run has succeeded.
        /// </summary>
        public bool Success { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether files from this model execution are accessible publicly
        /// </summary>
        public virtual bool PublicAccess => false;

        /// <summary>
        /// Gets or sets the messages produced during the execution.
        /// </summary>
        public string Messages { get; set; }

        /// <summary>
        /// Gets or sets the errors messages produced during the execution.
        /// </summary>
        public string Errors { get; set; }

        /// <summary>
        /// Run used to start this run with persistant state.
        /// </summary>
        public int? PreviousRunId { get; set; }

        /// <summary>
        /// Gets a value indicating wether this instance uses the file storage or not.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods", Justification = "Used when setting row informations")]
        public virtual bool UseFileStorage
        {
            // A null, empty or whitespace subdirectory means no file storage. The parameterless
            // constructor therefore always gives false.
            get { return !string.IsNullOrWhiteSpace(this.subDirectoryName); }
        }
        
        readonly string subDirectoryName;
        /// <summary>
        /// Gets the run directory.
        /// </summary>
        /// <exception cref="NotSupportedException">Thrown when the instance doesn't use the file storage: <see cref="UseFileStorage"/>.</exception>
        public virtual string RunDirectory
        {
            get
            {
                if (!this.UseFileStorage)
                    throw new NotSupportedException();

                // Id is zero-padded to at least 8 digits: Id 42 gives "00000042" under
                // DataDirectory/subDirectoryName. Longer Ids keep all their digits. The path
                // follows Id, so Id must be set before reading this.
                return Path.Combine(InfluxEnvironment.DataDirectory, this.subDirectoryName, string.Format(CultureInfo.InvariantCulture, "{0:00000000}", Id));
            }
        }

        /// <summary>
        /// The parameterless constructor runs first, then the subdirectory is stored. The field is
        /// readonly, so storage use is fixed at construction.
        /// </summary>
        public ModelExecution(string subDirectoryName):this()
        {
            this.subDirectoryName = subDirectoryName;
        }

        public ModelExecution()
        {

        }

        /// <summary>
        /// Serialize extra information.
        /// </summary>
        /// <param name="element">The element.</param>
        public virtual void SerializeExtraInformation(XElement element)
        {
            // Subclasses overriding PublicAccess change the value written here. An override that
            // skips the base call omits this attribute.
            element.AddAttribute(PublicAccessName, PublicAccess);
        }
        /// <summary>
        /// Deserializes the extra information.
        /// </summary>
        /// <param name="element">The element.</param>
        public virtual void DeserializeExtraInformation(XElement element)
        {
        }

        public void ExecutionEnd(bool success)
        {
            // This uses the full-precision UtcNow. A second call overwrites both the end time and
            // the success flag.
            this.SystemEndTime = DateTime.UtcNow;
            this.Success = success;
        }

        /// <summary>
        /// This is the attribute name used in serialized XML, so renaming it changes what is
        /// written.
        /// </summary>
        public const string PublicAccessName = "PublicAccess";
    }

    /// <summary>
    /// Declares the criteria that will retrieve model executions from repositories in 
    /// <see cref="InfluxEntityStore"/>
    /// </summary>
    public class ModelExecutionCriteria
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionCriteria"/> class.
        /// </summary>
        public ModelExecutionCriteria(Model model, DateTime startTime, DateTime endTime)
        {
            // Both times must have Kind Utc, so Local and Unspecified are rejected. Their order is
            // not checked.
            if (startTime.Kind != DateTimeKind.Utc || endTime.Kind != DateTimeKind.Utc)
                throw new ArgumentException(ModelsExecution.ModelsExecutionResources.NoUtcTime);

            // A null model throws NullReferenceException here.
            this.ModelId = model.Id;
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionCriteria"/> class.
        /// </summary>
        public ModelExecutionCriteria(Model model, HydraulicScenario scenario, DateTime startTime, DateTime endTime)
        : this(model, startTime, endTime)
        {
            // The chained constructor runs first, so a non-UTC time is reported before a missing
            // scenario.
            if (scenario != null)
            {
                this.ScenarioId = scenario.Id;
            }
            else
            {
                // A null scenario is rejected rather than treated as "any scenario".
                throw new NotSupportedException(ModelsExecution.ModelsExecutionResources.ScenarioIsMissing.FormatInvariantCulture());
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionCriteria"/> class.
        /// </summary>
        public ModelExecutionCriteria(Model model, DateTime startTime, DateTime endTime, bool success)
        : this(model, startTime, endTime)
        {
            // Success stays null in the constructors that do not take it.
            this.Success = success;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelExecutionCriteria"/> class.
        /// </summary>
        public ModelExecutionCriteria(Model model, HydraulicScenario scenario, DateTime startTime, DateTime endTime, bool success)
        : this(model, startTime, endTime, success)
        {
            // Times are validated and Success is set by the chained constructors before the
            // scenario is checked.
            if (scenario != null)
            {
                this.ScenarioId = scenario.Id;
            }
            else
            {
                throw new NotSupportedException(ModelsExecution.ModelsExecutionResources.ScenarioIsMissing.FormatInvariantCulture());
            }
        }

        /// <summary>
        /// Gets the repositories' start time in UTC filter.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Gets the repositories' end time in UTC filter.
        /// </summary>
        public DateTime EndTime { get; private set; }

        /// <summary>
        /// Id of associated Model to the execution
        /// </summary>
        public Guid? ModelId { get; set; }

        /// <summary>
        /// Id of associated scenario to the execution
        /// </summary>
        public Guid? ScenarioId { get; set; }

        /// <summary>
        /// Success of execution
        /// </summary>
        public bool? Success { get; set; }
    }
}
