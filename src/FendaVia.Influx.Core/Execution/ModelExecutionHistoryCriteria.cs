using System;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Parameters, that determine range of Model executions that will be returned by GetModelExecutionHistory methods.
    /// </summary>
    /// <seealso cref="FendaVia.Influx.Execution.IModelExecutionRepository" />
    public class ModelExecutionHistoryCriteria
    {
        /// <summary>
        /// Gets or sets the repositories' start time in UTC filter.
        /// </summary>
        /// <value>
        /// The start time.
        /// </value>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Gets or sets the repositories' end time in UTC filter.
        /// </summary>
        /// <value>
        /// The end time.
        /// </value>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to load all simulations or only the last simulations of every <see cref="FendaVia.Influx.Entities.Model"/> and <see cref="FendaVia.Influx.Entities.HydraulicScenario"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> to [load all simulations]; otherwise, only last.<c>false</c>.
        /// </value>
        public bool LoadAllSimulations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to display execution models visible to user set (use with load all simulations = false) <see cref="FendaVia.Influx.Execution.IModelExecutionRepository.GetLastCompleteModelExecutionHistory(ModelExecutionHistoryCriteria)"/>
        /// </summary>
        public bool DisplayOnlyModelsVisibleToUser { get; set; }
    }
}
