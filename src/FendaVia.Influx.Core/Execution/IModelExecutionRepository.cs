using System;
using FendaVia.Em2s;
using FendaVia.Influx.Entities.Models;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Repository to manage the persistence of model executions
    /// </summary>
    public interface IModelExecutionRepository
    {
        /// <summary>
        /// Creates a new modelExecution.
        /// </summary>
        /// <param name="model">The model used for simulation.</param>
        /// <param name="name">name of the dimension.</param>
        /// <param name="forecastTime">Timestamp used for modelExecution creation</param>
        /// <returns>The new model forecast instance.</returns>
        T CreateNewModelExecution<T>(Influx.Entities.Model model, string name, DateTime forecastTime) where T : ModelExecution;

        /// <summary>
        /// Creates a new modelExecution.
        /// </summary>
        /// <param name="model">The model used for simulation.</param>
        /// <param name="scenario">A scenario to get dynamic inputs from.</param>
        /// <param name="name">name of the dimension.</param>
        /// <param name="forecastTime">Timestamp used for modelExecution creation</param>
        /// <returns>The new model forecast instance.</returns>
        T CreateNewModelExecution<T>(Influx.Entities.Model model, Influx.Entities.HydraulicScenario scenario, string name, DateTime forecastTime) where T : ModelExecution;

        /// <summary>
        /// Save the current state of a model simulation.
        /// </summary>
        /// <param name="modelExecution">The model execution to save.</param>
        void Save(ModelExecution modelExecution);

        /// <summary>
        /// Gets a list of model execution matching model execution criteria.
        /// </summary>
        /// <typeparam name="T">The type of ModelExecution must to extend from <see cref="ModelExecution"/>.</typeparam>
        /// <param name="criteria">The criteria to match.</param>
        /// <returns>The model execution matching criteria.</returns>
        T[] GetModelExecution<T>(ModelExecutionCriteria criteria) where T : ModelExecution;

        /// <summary>
        /// Gets a list of model execution matching model execution criteria.
        /// </summary>
        /// <param name="id">The id of the model execution</param>
        /// <returns>The model execution matching criteria.</returns>
        ModelExecution GetModelExecutionFromId(long id);

        /// <summary>
        /// Gets a list of model execution history matching model execution history criteria.
        /// </summary>
        /// <param name="criteria">The criteria to match.</param>
        /// <returns>The model execution history matching criteria.</returns>
        ModelExecutionInformation[] GetModelExecutionHistory(ModelExecutionHistoryCriteria criteria);

        /// <summary>
        /// Delete all the modelExecution before the defined timeStamp.
        /// </summary>
        /// <param name="time">The timestamp value.</param>
        /// <typeparam name="T">Specific model type of ModelExecution to delete.</typeparam>
        void DeleteHistory<T>(DateTime time) where T : ModelExecution;

        /// <summary>
        /// Delete all the modelExecution before the defined timeStamp.
        /// </summary>
        /// <param name="time">The timestamp value.</param>
        /// <param name="model">Model linked to the historical run.</param>
        /// <typeparam name="T">Specific model type of ModelExecution to delete.</typeparam>
        void DeleteHistory<T>(DateTime time, IEntityBase model) where T : ModelExecution;

        /// <summary>
        /// Delete all the modelExecution present in the database
        /// </summary>
        void DeleteAllHistory();
    }
}
