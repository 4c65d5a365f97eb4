using System;
using System.Collections.Generic;
using Lordetro.Aquadvanced.Worksites.Application.Management;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.EquipmentConstraint
{
    /// <summary>
    /// Equipment constraints manager service interface
    /// </summary>
    public interface IEquipmentConstraintManager
    {
        /// <summary>
        /// Obtains equipment constraints for the given criteria
        /// </summary>
        /// <param name="query">Equipment constraints criteria</param>
        /// <param name="extenders">Equipment constraint extenders</param>
        /// <returns>Returns equipment constraints</returns>
        IEnumerable<SpecializedRepositories.EquipmentConstraint> Get(EquipmentConstraintQuery query, params EquipmentConstraintExtender[] extenders);

        /// <summary>
        /// Gets equipment constraints with their applyied settings
        /// </summary>
        /// <param name="equipmentConstraints">Equipment constraints</param>
        /// <param name="time">Time for which to obtain settings</param>
        /// <returns>Returns equipment constraints with their settings</returns>
        IEnumerable<EquipmentConstraintWithSettings> GetWithSettings(IEnumerable<SpecializedRepositories.EquipmentConstraint> equipmentConstraints, DateTime time);

        /// <summary>
        /// Clone the equipment constraint WorksiteDataContainer from a simulation to another
        /// </summary>
        /// <param name="sourceSimulationId">The source simulation id</param>
        /// <param name="destSimulationId">The destination simulation id</param>
        void CloneWorksiteDataContainer(int sourceSimulationId, int destSimulationId);

        /// <summary>
        /// Delete the equipment constraint WorksiteDataContainer for a simulation
        /// </summary>
        /// <param name="simulationId">The simulation id</param>
        void DeleteWorksiteDataContainer(int simulationId);

        /// <summary>
        /// Create the equipment constraint WorksiteDataContainer for a simulation
        /// </summary>
        /// <param name="simulationId">The simulation id</param>
        void CreateWorksiteDataContainer(int simulationId, DateTime? minDate = null, DateTime? maxDate = null);

        /// <summary>
        /// Injects equipment constraint patrimony into the influx execution
        /// </summary>
        void InjectPatrimony();

        /// <summary>
        /// Injects equipment constraint configuration into the influx execution
        /// </summary>
        /// <param name="moduleConfiguration">Execution worksites configuration</param>
        void InjectConfiguration(WorksiteConfiguration moduleConfiguration);
    }
}
