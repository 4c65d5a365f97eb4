using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using System;

namespace FendaVia.Influx.Execution
{
    using Simulation = FendaVia.Em2s.Execution.Simulation;

    /// <summary>
    /// Influx implementation of <see cref="FendaVia.Em2s.Execution.Simulation"/>
    /// </summary>
    public sealed class InfluxExecutionSimulation
    {
        /// <summary>
        /// Gets the Simulation
        /// </summary>
        public Simulation Simulation { get; private set; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public int Id
        {
            get { return this.Simulation.Id; }
        }
        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return this.Simulation.Name; }
        }
        /// <summary>
        /// Gets the version id.
        /// </summary>
        public int VersionId
        {
            get { return this.Simulation.VersionId; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is online.
        /// </summary>
        public bool IsOnline { get; private set; }

        DateTime startTime;
        /// <summary>
        /// Gets the start time.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                this.startTime.IsUtc();
                // Start and end times exist only offline, so online instances throw here.
                this.CheckIfOffline();
                return this.startTime;
            }
        }

        DateTime endTime;
        /// <summary>
        /// Gets the end time.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                this.endTime.IsUtc();
                this.CheckIfOffline();
                return this.endTime;
            }
        }

        /// <summary>
        /// A private constructor forces use of the factories, so IsOnline always matches whether
        /// times were supplied.
        /// </summary>
        InfluxExecutionSimulation()
        { }

        /// <summary>
        /// Create an environement for execution.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        public static InfluxExecutionSimulation CreateOnline(Simulation simulation)
        {
            // Online instances leave startTime and endTime at their defaults, which is why their
            // getters refuse to return them.
            return new InfluxExecutionSimulation { Simulation = simulation, IsOnline = true };
        }
        /// <summary>
        /// Create an environement for simulation.
        /// </summary>
        /// <param name="simulation">The simulation.</param>
        /// <param name="startTime">The simulation start time in UTC.</param>
        /// <param name="endTime">The simulation end time in UTC.</param>
        public static InfluxExecutionSimulation CreateOffline(Simulation simulation, DateTime startTime, DateTime endTime)
        {
            // The times are stored as given. Their Kind and order are not checked here.
            return new InfluxExecutionSimulation { Simulation = simulation, IsOnline = false, startTime = startTime, endTime= endTime };
        }

        /// <summary>
        /// Gets the current UTC time or simulation start time when in simulation mode.
        /// </summary>
        /// <returns>Current UTC time if online otherwise start time in UTC.</returns>
        public DateTime GetCurrentUtcTimeOrSimulationStartTime()
        {
            // Offline runs always return the fixed start time, so repeated calls give the same
            // value for the whole run.
            if (this.IsOnline)
                return DateTimeHelper.UtcNowInSeconds;
            else
                return this.startTime;
        }

        void CheckIfOffline()
        {
            if (this.IsOnline)
                throw new InvalidOperationException("This method is not allowed on online simulation");
        }
    }
}
