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

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }
    }
}
