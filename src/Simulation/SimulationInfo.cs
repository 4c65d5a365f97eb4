using System;

namespace FendaVia.Influx.Simulation
{
    /// <summary>
    /// Information about a ready to launch simulation. It's purpose is to facilitate static informations access
    /// </summary>
    public class SimulationInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationInfo" /> class.
        /// </summary>
        /// <param name="simulation">The simulation this instance describes</param>
        public SimulationInfo(IInfluxSimulation simulation)
        {
            // Values are read from the simulation once, so later changes to it are not seen here.
            // StartDate, EndDate and EntityId are not set by this constructor and stay null or
            // Guid.Empty until a caller assigns them.
            this.Id = simulation.Id;
            this.Name = simulation.DisplayName;
            // IsDefault is fixed at construction. Assigning SimulationType afterwards does not
            // update it.
            this.IsDefault = simulation.SimulationType == InfluxSimulationType.Default;
            this.SnapshotTime = simulation.SnapshotTime;
            this.SimulationType = simulation.SimulationType;
        }

        /// <summary>
        /// Gets the simulation id
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the simulation name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a value indicating whether this simulation is the default one
        /// </summary>
        public bool IsDefault { get; }

        /// <summary>
        /// Gets the snapshot moment. Null if there is no snapshot, in this case simulation is launched with end user input
        /// </summary>
        public DateTime? SnapshotTime { get; }

        /// <summary>
        /// Gets or sets the simulation start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Gets or sets the simulation end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Gets or sets the entity identifier.
        /// </summary>
        /// <value>
        /// The entity identifier.
        /// </value>
        public Guid EntityId { get; set; }

        /// <summary>
        /// Gets or sets the type of the simulation
        /// </summary>
        public InfluxSimulationType SimulationType { get; set; }
    }
}
