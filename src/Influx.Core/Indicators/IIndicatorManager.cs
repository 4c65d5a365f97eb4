using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FendaVia.Influx.Client;
using FendaVia.Influx.Services;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    ///     Describes a service that manage indicators.
    /// </summary>
    public interface IIndicatorManager
    {
        /// <summary>
        ///     Gets the definitions of all indicators registered with this manager.
        /// </summary>
        IReadOnlyCollection<Indicator> Store { get; }

        /// <summary>Registers the definition of an indicator on this service manager.</summary>
        /// <param name="definition">The indicator definition.</param>
        void Register(Indicator definition);

        /// <summary>
        /// Unlike Register, which adds one definition, a factory is handed this manager in
        /// IIndicatorFactory.Build together with a service provider. It can therefore add
        /// definitions through Register or work on those already listed in Store, using services
        /// resolved from that provider.
        /// </summary>
        void RegisterFactory(IIndicatorFactory factory);

        /// <summary>Returns the ids of all indicators attached to an entity.</summary>
        /// <param name="entityType">The entity type</param>
        IEnumerable<Indicator> GetIndicators(Type entityType);

        /// <summary>
        ///     Returns the latest values of all indicator attached to an entity period.
        /// </summary>
        /// <param name="entityId">The entity identifier.</param>
        /// <param name="startTime">The start time of the period to retrieve.</param>
        /// <param name="endTime">The end time of the period to retrieve.</param>
        /// <returns>The latest values of all stored indicator values.</returns>
        Task<IEnumerable<DataSample<double>>> GetScalarIndicatorDataAsync(
            string indicatorName,
            Guid entityId,
            DateTime startTime,
            DateTime endTime,
            TimeSpan? aggregationPeriod = null,
            DateTime? snapshotTime = null);

        /// <summary>
        ///     Return the value of the indicator that correspond to a single instant
        /// </summary>
        ///  <param name="entityId">The entity identifier.</param>
        /// <param name="startTime">Optional start time if indicator make result group over time (can be null).</param>
        /// <param name="endTime">The end time for the single instant.</param>
        /// <returns>All value of the indicator</returns>
        Task<IEnumerable<DoubleNamedValue>> GetInstantIndicatorDataAsync(
            string indicatorName,
            Guid entityId,
            DateTime? startTime,
            DateTime endTime, 
            DateTime? snapshotTime = null);

        /// <summary>
        ///     Extract numerical values from a source of tabular data (concatenate some columns of a tabular time series values).
        /// </summary>
        /// <param name="indicatorName">The indicator name for with value should be extracted</param>
        /// <param name="entityId">The id of the entity for which values should be extracted</param>
        /// <param name="time">The time of the value to pick (must be valid for all series)</param>
        /// <returns>Values extracted from selected versioned tabular data at time</returns>
        Task<TableValues> GetTableDataIndicatorAsync(
            string indicatorName,
            Guid entityId,
            DateTime time,
            DateTime? snapshotTime);
    }
}
