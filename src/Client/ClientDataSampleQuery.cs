/*
 * Describes a request for client data samples: the time window and forecast time, which sample
 * type to read, optional aggregation, scale and offset, time shift and status.
 */
using System;

namespace FendaVia.Influx.Client
{
    public class ClientDataSampleQuery
    {
        // Constructors

        public ClientDataSampleQuery()
        {
            // Defaults give an observed query with no aggregation, scale 1, offset 0,
            // simplification enabled and final status; the times stay DateTime.MinValue, and
            // AggregationPeriod and TimeShift stay TimeSpan.Zero.
            Aggregation = AggregationFunction.None;
            DataSamplesType = DataSamplesTypes.Observed;
            DataOffset = 0;
            DataScale = 1;
            DisableSimplification = false;
            Status = ClientDataSampleStatus.Final;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the defaults above hold unless they are
        /// changed afterwards.
        /// </summary>
        public ClientDataSampleQuery(DateTime startTime, DateTime endTime, DateTime forecastTime)
            : this()
        {
            StartTime = startTime;
            EndTime = endTime;
            ForecastTime = forecastTime;
        }

        // Properties

        public DateTime StartTime
        {
            get;
            set;
        }

        public DateTime EndTime
        {
            get;
            set;
        }

        public DateTime ForecastTime
        {
            get;
            set;
        }

        public DataSamplesTypes DataSamplesType
        {
            get;
            set;
        }

        public AggregationFunction Aggregation
        {
            get;
            set;
        }

        /// <summary>
        /// Both constructors leave this at TimeSpan.Zero even when Aggregation is set later, and
        /// nothing here ties the two together.
        /// </summary>
        public TimeSpan AggregationPeriod
        {
            get;
            set;
        }

        public bool DisableSimplification
        {
            get;
            set;
        }

        public double DataScale
        {
            get;
            set;
        }

        public double DataOffset
        {
            get;
            set;
        }

        public TimeSpan TimeShift
        {
            get;
            set;
        }

        public ClientDataSampleStatus Status
        {
            get;
            set;
        }
    }
}
