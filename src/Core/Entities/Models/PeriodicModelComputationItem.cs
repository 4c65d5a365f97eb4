using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Model periodic computation item
    /// </summary>
    public class PeriodicModelComputationItem
    {
        private readonly DateTime startTime;
        private readonly DateTime endTime;
        private readonly IPeriodComputeModel model;

        /// <summary>
        /// Create new instance of <see cref="PeriodicModelComputationItem"/>
        /// </summary>
        /// <param name="model">Input model</param>
        /// <param name="start">Computation interval start time</param>
        /// <param name="end">Computation interval end time</param>
        public PeriodicModelComputationItem(IPeriodComputeModel model, DateTime start, DateTime end)
        {
            // All checks run before any field is assigned. Both bounds must be UTC and end must be
            // strictly after start, so an empty or reversed interval is rejected.
            ValidationHelper.IsNotNull(model);
            ValidationHelper.IsNotNull(start);
            ValidationHelper.IsNotNull(end);
            ValidationHelper.IsUtcDateTime(start);
            ValidationHelper.IsUtcDateTime(end);
            ValidationHelper.IsGreaterThan(end, start);

            this.model = model;
            this.startTime = start;
            this.endTime = end;
        }

        /// <summary>
        /// Gets the name of this item.
        /// </summary>
        public string Name
        {
            get { return this.model.Name; }
        }

        /// <summary>
        /// Gets start time
        /// </summary>
        internal DateTime StartTime
        {
            get { return this.startTime; }
        }

        /// <summary>
        /// Gets end time
        /// </summary>
        internal DateTime EndTime
        {
            get { return this.endTime; }
        }

        /// <summary>
        /// Computes models.
        /// </summary>
        /// <param name="context">Task execution context</param>
        /// <param name="task">Parent model progress indicator.</param>
        public void Compute(IInfluxTaskExecutionContext context, TaskProgress task)
        {
            // The period is rebuilt from the stored bounds on each call, so repeated calls hand
            // the model the same interval.
            var interval = this.startTime.GetComputationPeriod(this.endTime);
            this.model.Compute(interval, context, task);
        }
    }
}
