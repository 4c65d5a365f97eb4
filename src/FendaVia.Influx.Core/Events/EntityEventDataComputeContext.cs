using System;
using System.Threading;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// The period an entity's event data is detected over, and the cancellation of the detection.
    /// </summary>
    public class EntityEventDataComputeContext
    {
        public EntityEventDataComputeContext(CancellationToken cancellationToken, DateTime startTime, DateTime endTime)
        {
            CancellationToken = cancellationToken;
            StartTime = startTime;
            EndTime = endTime;
        }

        public CancellationToken CancellationToken { get; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        /// <summary>
        /// Widens the detection period so that it covers the given period (no end time: only the start is widened).
        /// </summary>
        public void ExtendPeriod(DateTime startTime, DateTime? endTime)
        {
            if (startTime < StartTime)
            {
                StartTime = startTime;
            }

            if (endTime.HasValue && endTime.Value > EndTime)
            {
                EndTime = endTime.Value;
            }
        }
    }
}
