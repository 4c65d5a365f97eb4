/*
 * Tracks progress as a tree: the root is created with the public constructor, and each child comes
 * from CreateSubTask and shares the root's semaphore. Every report on a node recomputes each
 * ancestor in turn from its children, up to the root. The root then raises ProgressChanged, which
 * the task manager turns into notifications. A parent's percentage is the weighted average of its
 * children's, and its state and times are derived from theirs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class TaskProgress
    {
        private readonly TaskProgress parent;
        private readonly SemaphoreSlim rootSemaphore;
        /// <summary>
        /// Relative share of this node in its parent's average; the default is 1.
        /// </summary>
        private double weight = 1d;

        public TaskProgress()
        {
            this.State = TaskProgressState.Pending;
            this.SubTasks = new ConcurrentBag<TaskProgress>();
            // Created only at the root, with a count of int.MaxValue; every descendant reuses this
            // same instance.
            this.rootSemaphore = new SemaphoreSlim(int.MaxValue);
        }

        private TaskProgress(TaskProgress parent)
        {
            this.State = TaskProgressState.Pending;
            this.SubTasks = new ConcurrentBag<TaskProgress>();
            this.parent = parent;
            this.rootSemaphore = parent.rootSemaphore;
        }

        public event EventHandler ProgressChanged;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public ConcurrentBag<TaskProgress> SubTasks { get; set; }

        [DataMember]
        public TaskProgressState State { get; set; }

        [DataMember]
        public double Percentage { get; private set; }

        [DataMember]
        public string Operation { get; set; }

        /// <summary>
        /// Raises an update only if the state, start time or percentage actually changed, so
        /// repeated equal reports cause no notification.
        /// </summary>
        public void ReportProgress(double percentage)
        {
            bool valueChanged = false;

            if (this.State != TaskProgressState.Running)
            {
                this.State = TaskProgressState.Running;
                valueChanged = true;
            }

            if (!this.StartTime.HasValue)
            {
                this.StartTime = DateTime.UtcNow;
                valueChanged = true;
            }

            if (this.Percentage != percentage)
            {
                this.Percentage = percentage;
                valueChanged = true;
            }

            if (valueChanged)
            {
                this.UpdateParentTask();
            }
        }

        /// <summary>
        /// Unlike the single-argument overload, this one always propagates, even when nothing
        /// changed.
        /// </summary>
        public void ReportProgress(double percentage, string operation)
        {
            this.State = TaskProgressState.Running;

            if (!this.StartTime.HasValue)
            {
                this.StartTime = DateTime.UtcNow;
            }

            this.Percentage = percentage;
            this.Operation = operation;
            this.UpdateParentTask();
        }

        public void ReportProgress(int count, int totalCount, string operation)
        {
            // For example, 3 of 12 gives 25. A totalCount of 0 gives Infinity, or NaN when count
            // is also 0, since the division is done in double.
            var percentage = (double)count * 100 / totalCount;

            this.ReportProgress(percentage, operation);
        }

        public void ReportProgress(int count, int totalCount)
        {
            var percentage = (double)count * 100 / totalCount;

            this.ReportProgress(percentage);
        }

        public void ReportOperation(string operation)
        {
            this.State = TaskProgressState.Running;

            if (!this.StartTime.HasValue)
            {
                this.StartTime = DateTime.UtcNow;
            }

            this.Operation = operation;
            this.UpdateParentTask();
        }

        public void ReportEnd()
        {
            this.State = TaskProgressState.Ended;
            // Ending forces the node to 100 percent, so a parent's weighted average counts it as
            // complete.
            this.Percentage = 100;
            this.Operation = string.Empty;
            this.EndTime = DateTime.UtcNow;
            this.UpdateParentTask();
        }

        public TaskProgress CreateSubTask(string name, double weight)
        {
            // Blocks the caller until the async version finishes.
            return this.CreateSubTaskAsync(name, weight).GetAwaiter().GetResult();
        }

        private async Task<TaskProgress> CreateSubTaskAsync(string name, double weight)
        {
            using IDisposable semaphore = await CancellableSemaphore.WaitWithCancellationAsync(this.rootSemaphore);

            // The private constructor links the child to this parent and to the root semaphore,
            // and the initializer sets its weight.
            TaskProgress subTask = new(this) { Name = name, weight = weight };

            this.SubTasks.Add(subTask);

            // Adding a pending child at 0 percent lowers this node's average right away.
            this.UpdateParentTaskNoLock();

            return subTask;
        }

        private void UpdateParentTask()
        {
            this.UpdateParentTaskAsync().GetAwaiter().GetResult();
        }

        private async Task UpdateParentTaskAsync()
        {
            using IDisposable semaphore = await CancellableSemaphore.WaitWithCancellationAsync(this.rootSemaphore);
            // The update runs while the root semaphore handle is held and is released when the
            // using scope ends.
            this.UpdateParentTaskNoLock();
        }

        private void UpdateParentTaskNoLock()
        {
            if (this.parent != null)
            {
                if (this.parent.SubTasks.Count > 0)
                {
                    // Weighted average, for example children at 100 and 0 percent with weights 1
                    // and 3 give (100 + 0) / 4 = 25.
                    var totalWeightedPercentage = this.parent.SubTasks.Sum(t => t.Percentage * t.weight);

                    this.parent.Percentage = totalWeightedPercentage / this.parent.SubTasks.Sum(t => t.weight);

                    // One started child is enough to mark the parent Running. The check below then
                    // turns it to Ended once every child has ended.
                    if (this.parent.SubTasks.Any(s => s.State != TaskProgressState.Pending))
                    {
                        this.parent.State = TaskProgressState.Running;
                    }

                    if (this.parent.SubTasks.All(s => s.State == TaskProgressState.Ended))
                    {
                        this.parent.State = TaskProgressState.Ended;
                    }

                    // Min and Max over nullable dates ignore nulls. The parent therefore starts at
                    // its earliest started child and gets the latest end time of any ended child,
                    // even while other children have not ended.
                    this.parent.StartTime = this.parent.SubTasks.Min(s => s.StartTime);
                    this.parent.EndTime = this.parent.SubTasks.Max(s => s.EndTime);
                }

                // Recursing upward refreshes every ancestor in turn; only the root, with no
                // parent, raises the event.
                this.parent.UpdateParentTaskNoLock();
            }
            else
            {
                this.ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
