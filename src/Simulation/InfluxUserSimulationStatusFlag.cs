using System.Collections.Generic;

namespace FendaVia.Influx.Simulation
{
    /// <summary>
    /// Helpers to handle simulation statuses flags
    /// </summary>
    public static class InfluxUserSimulationStatusFlagsHelper
    {
        /// <summary>
        /// Add a status to a status pack
        /// </summary>
        /// <param name="currentFlag">The current statuses</param>
        /// <param name="flagToSet">The status to add</param>
        /// <returns>The new status pack</returns>
        public static InfluxUserSimulationStatus SetStatus(this InfluxUserSimulationStatus currentFlag, InfluxUserSimulationStatus flagToSet)
        {
            // The parameter is a copy, so the compound assignment changes only the local value;
            // callers must use the return value. Setting a status that is already present leaves
            // the pack unchanged.
            return currentFlag |= flagToSet;
        }

        /// <summary>
        /// Remove statuses from a statuses pack
        /// </summary>
        /// <param name="currentFlag">The current status pack</param>
        /// <param name="flagsToUnSet">The statuses to remove</param>
        /// <returns>The new status pack</returns>
        public static InfluxUserSimulationStatus UnsetStatuses(this InfluxUserSimulationStatus currentFlag, IEnumerable<InfluxUserSimulationStatus> flagsToUnSet)
        {
            // Statuses are cleared one after another. An empty sequence returns the pack
            // unchanged, and duplicates are harmless because clearing an absent bit does nothing.
            foreach (InfluxUserSimulationStatus flagToUnSet in flagsToUnSet)
            {
                currentFlag = UnSetStatus(currentFlag, flagToUnSet);
            }

            return currentFlag;
        }

        /// <summary>
        /// Remove a status from a statuses pack
        /// </summary>
        /// <param name="currentFlag">The current status pack</param>
        /// <param name="flagToUnSet">The status to remove</param>
        /// <returns>The new status pack</returns>
        public static InfluxUserSimulationStatus UnSetStatus(this InfluxUserSimulationStatus currentFlag, InfluxUserSimulationStatus flagToUnSet)
        {
            // Every bit of flagToUnSet is cleared, so passing a combined value removes all of its
            // statuses at once.
            return currentFlag &= ~flagToUnSet;
        }

        /// <summary>
        /// Remove all simulated statuses from a statuses pack
        /// </summary>
        /// <param name="currentFlag">The current statuses pack</param>
        /// <returns>The new statuses back</returns>
        public static InfluxUserSimulationStatus UnSetSimulatedStatus(this InfluxUserSimulationStatus currentFlag)
        {
            // NotYetSimulated is set before the two clears, so any bit it shares with Simulated or
            // AssignedToRealTime ends up cleared. All other bits are kept.
            return UnSetStatus(UnSetStatus(SetStatus(currentFlag, InfluxUserSimulationStatus.NotYetSimulated), InfluxUserSimulationStatus.Simulated), InfluxUserSimulationStatus.AssignedToRealTime);
        }

        /// <summary>
        /// Test if a specified status is contained in a statuses pack
        /// </summary>
        /// <param name="currentFlag">The current statuses pack</param>
        /// <param name="testedFlag">The status to search</param>
        /// <returns>Is this status contained in the statuses pack ?</returns>
        public static bool ContainsFlag(this InfluxUserSimulationStatus currentFlag, InfluxUserSimulationStatus testedFlag)
        {
            // Returns true when any single bit matches, not all of them. A zero testedFlag always
            // gives false.
            return (currentFlag & testedFlag) != 0;
        }
    }
}
