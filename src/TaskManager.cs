/*
 * Schedules and runs registered tasks on worker threads and publishes their state through the
 * notification manager. Start splits the registrations into two groups. Trigger-driven definitions
 * are polled by SchedulerLoop, and background tasks are run once by BackgroundTasksManager until
 * Stop cancels the shared token. Each run of a definition becomes a TaskInstance, which
 * PostTaskRun adds to tasksInstances and TaskEnded removes when its runner finishes; that list,
 * locked through sync, drives IsIdle, GetTasks and the concurrency checks. Stop cancels the token
 * and waits for both loops, and the scheduler loop first cancels and drains any running instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using TaskStatus = System.Threading.Tasks.TaskStatus;

namespace FendaVia.Influx.Execution
{
    internal class TaskManager : ITaskManager
    {
        private static readonly System.Diagnostics.TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Single stop signal for the whole manager. Stop cancels it, which ends both loops and is
        /// also the token seen by every background task.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private readonly IExecutionEntityStore entityStore;
        private readonly INotificationManager notificationManager;
        private readonly ITaskRegistrationService taskRegistrationService;
        /// <summary>
        /// Running instances. PostTaskRun adds each one, and TaskEnded removes it when its run
        /// finishes.
        /// </summary>
        private readonly List<TaskInstance> tasksInstances = new List<TaskInstance>();
        private readonly ITaskRunnerLauncher taskRunner;
        private readonly object sync = new object();

        private List<TaskDefinition> tasksDefinitions = new List<TaskDefinition>();
        private List<TaskManagerBackgroundRegistration> backgroundTasksRegistration = new List<TaskManagerBackgroundRegistration>();

        private Task scheduledOperationTask;
        private Task backgroundTasks;
        /// <summary>
        /// Last id handed out to an instance. PostTaskRun wraps it before it can overflow.
        /// </summary>
        private int taskAutoIncrementIndex;
        /// <summary>
        /// Last summary sent on the System channel. It starts empty, so an initial summary with no
        /// running tasks compares equal and is not sent.
        /// </summary>
        private TasksNotification previousNotification = new TasksNotification(new TaskInformation[0]);

        public TaskManager(IExecutionEntityStore entityStore, INotificationManager notificationManager, ITaskRegistrationService taskRegistrationService)
        {
            this.entityStore = entityStore;
            this.notificationManager = notificationManager;
            this.taskRegistrationService = taskRegistrationService;
            // The entity store doubles as the service provider. If it offers no
            // ITaskRunnerLauncher, a DefaultTaskRunner is used.
            this.taskRunner = this.GetTaskRunnerService(entityStore);
            // Polling period of the scheduler loop, in milliseconds.
            this.LoopDelay = 1000;
        }

        public bool IsIdle
        {
            get
            {
                lock (this.sync)
                {
                    return this.tasksInstances.Count == 0;
                }
            }
        }

        internal int LoopDelay { get; set; }

        public void Start()
        {
            // A second Start while the loops are running is refused.
            if (this.scheduledOperationTask != null)
            {
                throw new InvalidOperationException();
            }

            var tasks = this.taskRegistrationService.GetTasks();
            // Registrations are read once here, so tasks registered after Start are not scheduled.
            // Plain registrations become trigger-driven definitions; background registrations are
            // kept as they are.
            this.tasksDefinitions = tasks.OfType<TaskManagerRegistration>().Select(t => new TaskDefinition(t)).ToList();
            this.backgroundTasksRegistration = tasks.OfType<TaskManagerBackgroundRegistration>().ToList();

            // Both loops run for the life of the manager on their own tasks and end when
            // cancellationTokenSource is cancelled.
            this.scheduledOperationTask = Task.Factory.StartNew(() => this.SchedulerLoop());
            this.backgroundTasks = Task.Factory.StartNew(() => this.BackgroundTasksManager());
        }

        public void Stop()
        {
            // Cancelling first lets SchedulerLoop leave its wait and cancel instances, so the
            // following Wait calls can return.
            this.cancellationTokenSource.Cancel();

            if (this.scheduledOperationTask != null)
            {
                this.scheduledOperationTask.Wait();
                this.scheduledOperationTask = null;
            }

            if (this.backgroundTasks != null)
            {
                this.backgroundTasks.Wait();
                this.backgroundTasks = null;
            }
        }

        public TaskInformation[] GetTasks()
        {
            lock (this.sync)
            {
                List<TaskInformation> list = new List<TaskInformation>();
                foreach (var task in this.tasksDefinitions)
                {
                    // Each definition is paired with snapshots of its running instances taken
                    // under the lock. A definition with no running instance gets an empty array.
                    TaskProcessInformation[] runningTasks = this.tasksInstances.Where(t => t.TaskDefinition == task).Select(t => new TaskProcessInformation(t.Id, t.TaskDefinition.Registration, t.StartTime, t.ExecutionContext.Progress)).ToArray();

                    list.Add(new TaskInformation(task.Registration, runningTasks));
                }

                return list.ToArray();
            }
        }

        public TaskProcessInformation[] GetExecutingTasks()
        {
            lock (this.sync)
            {
                return this.tasksInstances.Select(t => new TaskProcessInformation(t.Id, t.TaskDefinition.Registration, t.StartTime, t.ExecutionContext.Progress)).ToArray();
            }
        }

        public TaskServiceExecutionOptions GetTaskExecutionOptions(Guid id)
        {
            lock (this.sync)
            {
                // Single throws if no definition has this id.
                TaskDefinition definition = this.tasksDefinitions.Single(t => t.Id == id);
                var userSchedulable = definition.Registration.TaskInstance as ITaskWithUserOptions;

                // Null is returned for tasks that offer no user options.
                if (userSchedulable != null)
                {
                    return new TaskServiceExecutionOptions { Options = userSchedulable.GetUserRunDefaultOptions() };
                }

                return null;
            }
        }

        public void StartNewTask(Guid id, TaskServiceExecutionOptions options)
        {
            TaskDefinition task = null;

            lock (this.sync)
            {
                task = this.tasksDefinitions.Single(t => t.Id == id);

                // For a definition that forbids concurrent runs, a manual start while an instance
                // is running is silently ignored.
                if (!task.Configuration.AllowConcurrentExecution && this.tasksInstances.Any(t => t.TaskDefinition == task))
                {
                    return;
                }
            }

            // PostTaskRun takes the lock again itself, then creates and starts the instance.
            this.PostTaskRun(task, options.Options, false);
        }

        public void CancelTask(int id)
        {
            lock (this.sync)
            {
                // An unknown or already finished id is ignored.
                TaskInstance taskInstance = this.tasksInstances.FirstOrDefault(t => t.Id == id);

                if (taskInstance != null)
                {
                    // True marks this as a user cancellation in the instance's execution context.
                    taskInstance.CancelTask(true);
                }
            }
        }

        private ITaskRunnerLauncher GetTaskRunnerService(FendaVia.Em2s.IServiceProvider serviceProvider)
        {
            return serviceProvider.TryGetService<ITaskRunnerLauncher>() ?? new DefaultTaskRunner();
        }

        private void SchedulerLoop()
        {
            try
            {
                // Publishes the initial state before any task starts.
                this.SendNotifications();

                // Startup tasks run once here, whatever their triggers, with isStartupTask set so
                // the task can tell.
                foreach (TaskDefinition taskDefinition in this.tasksDefinitions.Where(t => t.Configuration.RunImmediatelyAfterStartup))
                {
                    this.PostTaskRun(taskDefinition, null, true);
                }

                // WaitOne returns false on timeout and true once the token is cancelled. The body
                // therefore runs about every LoopDelay ms until Stop.
                while (!this.cancellationTokenSource.Token.WaitHandle.WaitOne(this.LoopDelay))
                {
                    List<TaskDefinition> tasks = this.tasksDefinitions.Where(t => t.IsTriggered).ToList();

                    if (tasks.Count > 0)
                    {
                        lock (this.sync)
                        {
                            // The ToList copy allows removing from tasks inside the loop.
                            // Non-concurrent definitions that still have a running instance are
                            // dropped, and their triggers stay raised for a later poll.
                            foreach (TaskDefinition nonConcurrent in tasks.Where(t => !t.Configuration.AllowConcurrentExecution).ToList())
                            {
                                if (this.tasksInstances.Any(t => t.TaskDefinition == nonConcurrent))
                                {
                                    tasks.Remove(nonConcurrent);
                                }
                            }
                        }

                        foreach (TaskDefinition t in tasks)
                        {
                            this.PostTaskRun(t, null, false);
                        }
                    }
                }

                // After the loop ends, every running instance is cancelled as a non-user
                // cancellation.
                lock (this.sync)
                {
                    foreach (TaskInstance instance in this.tasksInstances)
                    {
                        instance.CancelTask(false);
                    }
                }

                // Polls every 10 ms until TaskEnded has removed all instances, so Stop only
                // returns after runs finish.
                while (this.tasksInstances.Count > 0)
                {
                    Thread.Sleep(10);
                }
            }
            catch (Exception e)
            {
                // Any failure ends the loop and is only traced.
                TraceSource.TraceError(TasksManagement.TasksResources.GeneralFailure.FormatCurrentCulture(e.Message));
                TraceSource.TraceError(e.ToString());
            }
        }

        private void BackgroundTasksManager()
        {
            try
            {
                var tasks = new List<Task>();

                // All background tasks share one context. It carries the manager token, no
                // parameter, the startup flag and no triggers.
                var executionContext = new TaskExecutionContext(this.entityStore, this.cancellationTokenSource.Token, null, true, Array.Empty<ITaskTrigger>());

                foreach (var registration in this.backgroundTasksRegistration)
                {
                    Task task = Task.Factory.StartNew(
                        () =>
                        {
                            // Without a debugger, a failing background task is traced and ends
                            // alone. With one attached, the exception faults the task, and
                            // task.Wait below rethrows it into the outer catch, which stops
                            // waiting on the rest.
                            if (!Debugger.IsAttached)
                            {
                                try
                                {
                                    registration.TaskInstance.Execute(executionContext);
                                }
                                catch (Exception e)
                                {
                                    TraceSource.TraceError(e.ToString());
                                }
                            }
                            else
                            {
                                registration.TaskInstance.Execute(executionContext);
                            }
                        });

                    tasks.Add(task);
                }

                // Blocks until Stop cancels the token; background tasks are expected to watch that
                // token and return.
                this.cancellationTokenSource.Token.WaitHandle.WaitOne();

                foreach (var task in tasks)
                {
                    task.Wait();
                }
            }
            catch (Exception e)
            {
                TraceSource.TraceError(TasksManagement.TasksResources.GeneralFailure.FormatCurrentCulture(e.Message));
                TraceSource.TraceError(e.ToString());
            }
        }

        private void PostTaskRun(TaskDefinition taskDefinition, object taskParameter, bool isStartupTask)
        {
            lock (this.sync)
            {
                // Keeps ids positive. At int.MaxValue - 2 the counter still advances to
                // int.MaxValue - 1, and the next call resets to 0 and hands out 1.
                if (this.taskAutoIncrementIndex > int.MaxValue - 2)
                {
                    this.taskAutoIncrementIndex = 0;
                }

                this.taskAutoIncrementIndex++;
                taskDefinition.GetInstance();
                // The constructor snapshots the raised triggers into the execution context. It
                // must run before ClearTriggers below, or the task would see no active triggers.
                TaskInstance taskInstance = new TaskInstance(this, this.taskAutoIncrementIndex, taskDefinition, t =>
                    {
                        this.TaskEnded(t);
                    }, taskParameter, isStartupTask, this.taskRunner);

                this.tasksInstances.Add(taskInstance);

                if (taskDefinition.Configuration.DisplayTraceOfStartAndEnd)
                {
                    TraceSource.TraceInformation(TasksManagement.TasksResources.StartingTask.FormatCurrentCulture(taskInstance.Name));
                }

                taskDefinition.ClearTriggers();
                // Execute runs synchronously up to its first incomplete await. If the runner
                // finishes at once, TaskEnded runs here with sync held, which works because
                // Monitor locks are reentrant.
                taskInstance.Execute();
            }

            // Sent outside the lock; GetTasks takes it again.
            this.SendNotifications();
        }

        private void TaskEnded(TaskInstance taskInstance)
        {
            lock (this.sync)
            {
                if (taskInstance.TaskDefinition.Configuration.DisplayTraceOfStartAndEnd)
                {
                    TraceSource.TraceInformation(TasksManagement.TasksResources.TaskEnded.FormatCurrentCulture(taskInstance.Name));
                }

                this.tasksInstances.Remove(taskInstance);
                // Removal comes before the notification so the summary no longer lists this run.
                taskInstance.TaskDefinition.ClearScheduledTrigger();
            }

            this.SendNotifications();
        }

        private void SendNotifications()
        {
            TaskInformation[] tasks = this.GetTasks();
            var notification = new TasksNotification(tasks);

            // The System summary is sent only when the sorted list of running task names changes.
            if (!this.previousNotification.Equals(notification))
            {
                this.notificationManager.Notify("System", new TasksNotification(tasks));
                this.previousNotification = notification;
            }

            // Details go out on every call, including each progress change.
            this.notificationManager.Notify("Tasks", new TasksNotificationDetails(tasks));
        }

        /// <summary>
        /// Scheduling view of one plain registration. Its Id is the registration's Id, so lookups
        /// by id match the registered task.
        /// </summary>
        private class TaskDefinition
        {
            public TaskDefinition(TaskManagerRegistration registration)
            {
                this.Id = registration.Id;
                this.Registration = registration;
            }

            public Guid Id { get; private set; }

            public TaskManagerRegistration Registration { get; private set; }

            public TaskConfiguration Configuration => this.Registration.Configuration;

            public ICollection<ITaskTrigger> Triggers => this.Configuration.Triggers;

            /// <summary>
            /// True when any configured trigger is raised.
            /// </summary>
            public bool IsTriggered => this.Triggers.Count(t => t.IsRaised) > 0;

            public void ClearTriggers()
            {
                this.Registration.Configuration.Triggers.ForEach(t => t.ClearTrigger());
            }

            public ITaskTrigger[] GetActiveTriggers()
            {
                return this.Triggers.Where(t => t.IsRaised).ToArray();
            }

            public void ClearScheduledTrigger()
            {
                this.Registration.Configuration.ClearScheduledTrigger();
            }

            public ITask GetInstance()
            {
                return this.Registration.GetInstance();
            }
        }

        /// <summary>
        /// One run of a definition, with its own cancellation source, so cancelling it leaves other
        /// runs and the manager untouched.
        /// </summary>
        private class TaskInstance
        {
            private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            private readonly ITaskRunnerLauncher taskRunner;
            private readonly List<ITaskTrigger> triggerToClearWhenExecuted = new List<ITaskTrigger>();
            private readonly TaskManager taskManager;
            private readonly Task task;
            private readonly ITask instance;
            private readonly Action<TaskInstance> endAction;

            public TaskInstance(TaskManager taskManager, int id, TaskDefinition taskDefinition, Action<TaskInstance> endAction, object taskParameters, bool isStartupTask, ITaskRunnerLauncher taskRunner)
            {
                this.taskManager = taskManager;
                this.Id = id;
                this.TaskDefinition = taskDefinition;
                this.endAction = endAction;
                this.taskRunner = taskRunner;
                this.StartTime = DateTime.Now;
                this.Name = taskDefinition.Registration.Name;
                this.instance = taskDefinition.GetInstance();
                // Only triggers raised at creation are cleared after the run. A trigger raised
                // during the run stays set, so the scheduler starts the task again.
                this.triggerToClearWhenExecuted = taskDefinition.Triggers.Where(t => t.IsRaised).ToList();
                // The context links the instance's own token, the caller's parameter and the
                // triggers that caused this run.
                this.ExecutionContext = new TaskExecutionContext(taskManager.entityStore, this.cancellationTokenSource.Token, taskParameters, isStartupTask, taskDefinition.GetActiveTriggers());
            }

            public int Id { get; private set; }

            public string Name { get; private set; }

            public TaskDefinition TaskDefinition { get; private set; }

            public TaskExecutionContext ExecutionContext { get; private set; }

            public DateTime StartTime { get; private set; }

            public async Task Execute()
            {
                // Progress on the root TaskProgress re-sends notifications while the task runs.
                this.ExecutionContext.Progress.ProgressChanged += this.Progress_ProgressChanged;

                try
                {
                    // The runner gets no separate token; cancellation reaches the task only
                    // through ExecutionContext.
                    await this.taskRunner.RunTaskAsync(this.instance, this.ExecutionContext, default).ConfigureAwait(true);
                }
                catch (Exception error)
                {
                    // Failures are traced and swallowed so that trigger clearing and endAction
                    // below always run.
                    TraceSource.TraceError(TasksManagement.TasksResources.TaskFailure.FormatCurrentCulture(this.Name, error.Message));
                    TraceSource.TraceError(error.ToString());
                }

                this.triggerToClearWhenExecuted.ForEach(r => r.ClearTrigger());
                // Hands the instance back to the manager, which removes it and notifies.
                this.endAction.Invoke(this);
                this.ExecutionContext.Progress.ProgressChanged -= this.Progress_ProgressChanged;
            }

            public void CancelTask(bool userCancellation)
            {
                // Set before Cancel so code reacting to the token already sees who cancelled.
                this.ExecutionContext.IsUserCancelled = userCancellation;
                this.cancellationTokenSource.Cancel();
            }

            public void Wait()
            {
                if (this.task is { Status: TaskStatus.Running })
                {
                    this.task.Wait();
                }
            }

            private void Progress_ProgressChanged(object sender, EventArgs e)
            {
                this.taskManager.SendNotifications();
            }
        }
    }
}
