using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace FendaVia.Influx
{
    /// <summary>
    /// Represents a sequential scheduler that executes its subtasks one by one. Useful for exemple to respect task dependencies.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.SequentialScheduler))]
    public class SequentialScheduler : InfluxEntityTask, ITaskWithUserOptions, ITriggeredTask
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Initializes a new instance of the <see cref="SequentialScheduler"/> class.
        /// </summary>
        public SequentialScheduler()
        {
            TasksCollection = new EntityCollection<EntityBase>();
            InfluxScheduler = new InfluxSchedulerConfiguration();
            // By default the first failing sub-task stops the sequence and the exception
            // propagates.
            ContinueExecutionOnErrors = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to execute the task immediately after Influx startup.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.RunImmediatelyAfterStartup))]
        public bool RunImmediatelyAfterStartup { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to continue execution my sequential scheduler on errors.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.ContinueExecutionOnErrors))]
        public bool ContinueExecutionOnErrors { get; set; }

        /// <summary>
        /// Gets or sets the determination of the loggin process scheduler allowing temporisation, periodicity, etc
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Gets or sets the determination of the loggin process at event trigger
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TimeSeriesTrigger))]
        public TimeSeriesTriggerConfiguration TimeSeriesTrigger { get; set; }

        /// <summary>
        /// Gets the task collection.
        /// </summary>
        public IList<EntityBase> Tasks => TasksCollection.Collection;

        /// <summary>
        /// The private backing collection is persisted under the name "Tasks".
        /// </summary>
        [DataMember(Name = nameof(Tasks))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Tasks")]
        private EntityCollection<EntityBase> TasksCollection { get; set; }

        /// <inherit />
        public TaskUserParameters GetUserRunDefaultOptions()
        {
            var taskOptions = new SequentialSchedulerTaskOptions();
            // Identifier is the 1-based position in Tasks. Every entry is counted, even one
            // without options. Execute looks options up by the same position.
            int i = 0;

            foreach (var task in Tasks)
            {
                i++;
                if (task is ITaskWithUserOptions taskWithUserOptions)
                {
                    TaskUserParameters taskUserOptions = taskWithUserOptions.GetUserRunDefaultOptions();
                    if (taskUserOptions != null)
                    {
                        var taskOptionItem = new SequentialSchedulerTaskOptionsItem();
                        taskOptionItem.Name = task.Name;
                        taskOptionItem.Options = taskUserOptions;
                        taskOptionItem.Identifier = i;
                        taskOptions.Items.Add(taskOptionItem);
                    }
                }
            }

            // Null when no sub-task supplies default options, rather than an empty options object.
            return taskOptions.Items.Count > 0 ? taskOptions : null;
        }

        /// <inheritdoc/>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            bool errorOccurred = false;
            ITaskRunnerLauncher taskRunner = GetTaskRunnerService(context.ServiceProvider);
            try
            {
                using (PerformanceTimeSeriesScope performanceTimeSeriesScope = new PerformanceTimeSeriesScope(PerformanceTimeSeries))
                {
                    // One progress sub-task per entry in Tasks, each with weight 1.0, created
                    // before any sub-task runs.
                    TaskProgress[] subTasksProgress = Tasks.Select(task => context.Progress.CreateSubTask(task.Name, 1.0)).ToArray();

                    // Positions in tasksToRun match Identifier and subTasksProgress only while
                    // every entry of Tasks yields a task. OnValidate reports entries that are
                    // neither ITask nor RunConfigurationBase.
                    List<ITask> tasksToRun = Tasks.SelectNonNull(task => GetTaskToRun(task)).ToList();
                    SequentialSchedulerTaskOptions options = context.Parameters as SequentialSchedulerTaskOptions;
                    int taskIndex = 0;
                    foreach (var task in tasksToRun)
                    {
                        taskIndex++;
                        // Cancellation is checked only between sub-tasks; the runner itself
                        // receives CancellationToken.None.
                        context.CancellationToken.ThrowIfCancellationRequested();
                        object taskOptions = GetTaskOptionsFromTask(task, options, taskIndex);
                        var taskProgress = subTasksProgress[taskIndex - 1];
                        taskProgress.ReportProgress(0d);
                        var taskContext = new TaskExecutionContext(context, taskOptions, taskProgress);
                        try
                        {
                            // Blocks synchronously so the sub-tasks run strictly one after
                            // another.
                            taskRunner.RunTaskAsync(task, taskContext, CancellationToken.None).GetAwaiter().GetResult();
                        }
                        catch (Exception exception)
                        {
                            // Recorded even when execution continues, so the fault series reflects
                            // any failure in the run.
                            errorOccurred = true;
                            TraceSource.TraceError(StringHelper.FormatCurrentCulture(SystemResources.TaskExecutionError, ((IEntityBase)task).Name, exception.Message));
                            TraceSource.TraceException(exception);
                            if (!ContinueExecutionOnErrors)
                            {
                                // The rethrow skips ReportEnd for this sub-task, and the outer
                                // catch then saves the fault series.
                                throw;
                            }
                        }
                        // Reached after success, or after a failure when ContinueExecutionOnErrors
                        // is true.
                        taskProgress.ReportEnd();
                    }

                    SaveModelFaultTimeSeries(context.CurrentTime, errorOccurred, context.ComputeDispatcherFactory);
                    performanceTimeSeriesScope.SaveExecutionTime();
                }
            }
            catch (Exception exception)
            {
                // Also runs on cancellation. errorOccurred is then false unless an earlier
                // sub-task failed.
                SaveModelFaultTimeSeries(context.CurrentTime, errorOccurred, context.ComputeDispatcherFactory);
                TraceSource.TraceError("{0} : {1}", Name, exception);
                TraceSource.TraceError(exception.ToString());
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
        {
            base.OnValidate(context);

            // assert that all sub tasks are compatible with OnDemandTask
            foreach (var task in Tasks)
            {
                // Accepts the same two kinds that GetTaskToRun can turn into a runnable task.
                if (!(task is ITask) && !(task is Entities.Models.RunConfigurationBase))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Undefined,
                      StringHelper.FormatCurrentCulture(SystemResources.EntityMustBeATask, task.Name)));
                }
            }
        }

        /// <summary>
        /// Creates the task instance to run
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private ITask GetTaskToRun(EntityBase entity)
        {
            if (entity is ITask task)
            {
                return task;
            }

            if (entity is Entities.Models.RunConfigurationBase modelTask)
            {
                // A new task instance is created on every Execute.
                return modelTask.CreateAssociatedTask();
            }

            return null;
        }

        /// <summary>
        /// Gets the task runner service to run individual tasks
        /// If a user has specified a task runner, that one is used, otherwise the default module is returned
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        private ITaskRunnerLauncher GetTaskRunnerService(Em2s.IServiceProvider serviceProvider)
        {
            var taskRunner = serviceProvider.TryGetService<ITaskRunnerLauncher>();

            // DefaultTaskRunner is used when no ITaskRunnerLauncher is registered.
            return taskRunner ?? new DefaultTaskRunner();
        }

        /// <summary>
        /// Retrieve user task options for a specific task in the generic <see cref="SequentialSchedulerTaskOptions"/> object, based on the task type.
        /// Multiple items with the same options type may exist, so the only way to filter them is the index, because names can also be the same.
        /// </summary>
        /// <returns></returns>
        private object GetTaskOptionsFromTask(object task, SequentialSchedulerTaskOptions options, int taskIndex)
        {
            // Options are passed only to tasks that accept user options. Otherwise the sub-task
            // gets null.
            if (task is ITaskWithUserOptions && options != null)
            {
                // SingleOrDefault throws if two items share the same Identifier.
                var taskOptionItem = options.Items.SingleOrDefault(i => i.Identifier == taskIndex);
                if (taskOptionItem != null)
                {
                    return taskOptionItem.Options;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Represents a task options for sequential scheduler
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class SequentialSchedulerTaskOptions : TaskUserParameters
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="SequentialSchedulerTaskOptions"/> class.
        /// </summary>
        public SequentialSchedulerTaskOptions()
        {
            Items = new System.Collections.ObjectModel.Collection<SequentialSchedulerTaskOptionsItem>();
        }

        /// <summary>
        /// Represents the list of user task options for individiual tasks
        /// </summary>
        [DataMember]
        public System.Collections.ObjectModel.Collection<SequentialSchedulerTaskOptionsItem> Items { get; set; }
    }
}
