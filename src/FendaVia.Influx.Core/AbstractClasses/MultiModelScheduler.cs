using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// Multi model scheduler
    /// </summary>
    public abstract class MultiModelScheduler
    {
        private static readonly System.Diagnostics.TraceSource TraceSource = Consts.CreateTraceSource();
        private readonly ITimeSeriesTrackerManager tracker;
        private readonly IPerformanceModel performanceModel;
        private Guid schedulerId;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiModelScheduler"/> class.
        /// </summary>
        /// <param name="tracker">Time series tracker</param>
        /// <param name="performanceModel">Performance model.</param>
        /// <param name="schedulerId">Id of the scheduler used to initialize the tracker</param>
        public MultiModelScheduler(ITimeSeriesTrackerManager tracker, IPerformanceModel performanceModel, Guid schedulerId)
        {
            this.tracker = tracker;
            this.performanceModel = performanceModel;
            this.schedulerId = schedulerId;
        }

        /// <summary>
        /// Gets the tracker.
        /// </summary>
        public ITimeSeriesTrackerManager Tracker
        {
            get { return this.tracker; }
        }

        /// <summary>
        /// Gets the id of scheduler used to initialize the tracker
        /// </summary>
        public Guid SchedulerId
        {
            get { return this.schedulerId; }
        }

        /// <summary>
        /// Executes the specified context.
        /// </summary>
        /// <param name="context">task execution context.</param>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            // The scope wraps the whole run, and the finally block saves the execution time on
            // every path, including failures.
            using (PerformanceTimeSeriesScope performanceTimeSeriesScope = new(this.performanceModel.PerformanceTimeSeries))
            {
                bool success = true;

                TimeSeriesTrackerChangeSet? changeSet = null;

                PeriodicModelComputationItem[] computeItems = new PeriodicModelComputationItem[0];

                try
                {
                    // Parameters present means a user-requested run. The tracker is not read,
                    // changeSet stays null, and nothing is committed afterwards.
                    if (context.Parameters != null)
                    {
                        computeItems = this.GetUserComputeItems(context);
                    }
                    else
                    {
                        changeSet = this.tracker.GetChanges(this.schedulerId);

                        // With no tracked changes the item array stays empty, Run returns true,
                        // and the empty change set is still committed below.
                        if (changeSet.Changes.Count > 0)
                        {
                            computeItems = this.GetComputeItemsFromTracker(context, changeSet);
                        }
                    }

                    // Run catches each item's errors itself, so one failing model does not stop
                    // the others. A failure only turns the result to false.
                    success = this.Run(context, computeItems);
                }
                catch (Exception ex)
                {
                    // Any exception here, including one from the tracker or item building, marks
                    // the run as failed. Only the message is traced.
                    TraceSource.TraceError(ex.Message);
                    success = false;
                }
                finally
                {
                    // Changes are committed only when every item succeeded, so a failed or
                    // cancelled run leaves its change set uncommitted.
                    if (success && changeSet != null)
                    {
                        this.tracker.CommitChangeSet(changeSet);
                    }

                    performanceTimeSeriesScope.SaveExecutionTime();
                    // The fault series receives the inverse of success at the context time, so a
                    // failed run records a fault.
                    this.performanceModel.SaveModelFaultTimeSeries(context.CurrentTime, !success, context.ComputeDispatcherFactory);
                }
            }
        }


        /// <summary>
        /// Gets or recovers an Array of <see cref="PeriodicModelComputationItem"/> defined by the user
        /// </summary>
        /// <param name="context">The scheduler context</param>
        /// <returns>The item list</returns>
        public virtual PeriodicModelComputationItem[] GetUserComputeItems(IInfluxTaskExecutionContext context)
        {
            // The base returns no items, so a user run does nothing unless a derived scheduler
            // overrides this.
            return new PeriodicModelComputationItem[0];
        }


        /// <summary>
        /// Gets <see cref="PeriodicModelComputationItem"/> list from <see cref="ITimeSeriesTrackerManager"/> 
        /// </summary>
        /// <param name="context">Scheduler context</param>
        /// <param name="changeSet">ts tracker changeset</param>
        /// <returns>The item list</returns>
        public virtual PeriodicModelComputationItem[] GetComputeItemsFromTracker(IInfluxTaskExecutionContext context, TimeSeriesTrackerChangeSet changeSet)
        {
            return new PeriodicModelComputationItem[0];
        }


        /// <summary>
        /// Runs model by periods
        /// </summary>
        /// <param name="context">Scheduler context</param>
        /// <param name="computeItems">List of compute items</param>
        /// <returns>True if all models had been successfully computed</returns>
        public bool Run(IInfluxTaskExecutionContext context, PeriodicModelComputationItem[] computeItems)
        {
            var success = true;
            // One sub-task per item, each with weight 1, is created up front, before any model
            // computes.
            var childTasks = computeItems.Select((PeriodicModelComputationItem item, int index) =>
                                                            context.Progress.CreateSubTask(item.Name, 1)).ToArray();
            var totalProgress = 0.0;
            

            var computeItemIndex = 0;
            foreach (var item in computeItems)
            {
                var currentChildTask = childTasks[computeItemIndex];
                try
                {
                    // Each item adds an equal share. With 4 items the total reaches 25, 50, 75,
                    // 100. The share is added before computing, so a failed item still counts
                    // toward later reports.
                    totalProgress += 100.0 / computeItems.Length;
                    // Cancellation is caught below like any other error. Each remaining item then
                    // throws again, is traced as failed, and the result is false.
                    context.CancellationToken.ThrowIfCancellationRequested();
                    item.Compute(context, currentChildTask);

                    currentChildTask.ReportProgress(totalProgress, item.Name);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceError("Model " + item.Name + " failed with error : " + ex.Message);
                    success = false;
                }
                finally
                {
                    // Every sub-task is ended, even when its item failed or was cancelled.
                    currentChildTask.ReportEnd();
                    computeItemIndex++;
                }
            }

            return success;
        }
    }
}
