using System;
using System.Xml.Linq;

namespace FendaVia.Influx.Execution.ModelsExecution
{
    /// <summary>
    /// A row of the ModelExecution table: one run of a model.
    /// </summary>
    public class ModelExecutionDatabase
    {
        /// <summary>
        /// Gets or sets the run number (the table's key).
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the simulation the run belongs to.
        /// </summary>
        public int SimulationId { get; set; }

        public Guid ModelId { get; set; }

        /// <summary>
        /// Gets or sets the full name of the run's <see cref="ModelExecution"/> type.
        /// </summary>
        public string TypeName { get; set; }

        public string Name { get; set; }

        public DateTime TimeOfForecast { get; set; }

        /// <summary>
        /// Gets or sets the forecast duration, in seconds.
        /// </summary>
        public int Forecast { get; set; }

        /// <summary>
        /// Gets or sets the hindcast duration, in seconds.
        /// </summary>
        public int Hindcast { get; set; }

        public string ModelVersion { get; set; }

        public DateTime SystemStartTime { get; set; }

        public DateTime? SystemEndTime { get; set; }

        /// <summary>
        /// Gets or sets whether the run succeeded (the column keeps its historical spelling).
        /// </summary>
        public bool Sucess { get; set; }

        public string Messages { get; set; }

        public string Errors { get; set; }

        /// <summary>
        /// Gets or sets the run's extra information (XML "Configuration" element).
        /// </summary>
        public string ExtendedProperties { get; set; }

        /// <summary>
        /// Gets or sets the run whose state this run started from.
        /// </summary>
        public int? PreviousRun { get; set; }

        public Guid? ScenarioId { get; set; }

        /// <summary>
        /// Whether the run's files may be seen by every user (the <c>PublicAccess</c> attribute of its extra information).
        /// </summary>
        public bool IsPublicAccess()
        {
            if (string.IsNullOrWhiteSpace(ExtendedProperties))
            {
                return false;
            }

            try
            {
                var attribute = XDocument.Parse(ExtendedProperties).Root?.Attribute(ModelExecution.PublicAccessName);
                return attribute != null && bool.TryParse(attribute.Value, out var publicAccess) && publicAccess;
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
        }
    }
}
