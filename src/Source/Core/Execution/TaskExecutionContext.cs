/*
 * Carries what a running task needs: the entity store, a cancellation token, parameters, progress,
 * a fixed current time and a snapshot of triggers. Both convenience constructors funnel into the
 * full one. One starts a fresh context and the other derives a child from an existing context. The
 * service accessors resolve through the entity store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    public class TaskExecutionContext : IInfluxTaskExecutionContext
    {
        /// <summary>
        /// A fresh context gets a new TaskProgress and takes its time from
        /// DateTimeHelper.UtcNowInSeconds once, here, so CurrentTime stays fixed for the life of
        /// the context.
        /// </summary>
        public TaskExecutionContext(
            IExecutionEntityStore entityStore,
            CancellationToken cancellationToken,
            object taskParameters,
            bool isStartupTask,
            IEnumerable<ITaskTrigger> triggers)
            : this(
                  entityStore,
                  cancellationToken,
                  taskParameters,
                  isStartupTask,
                  new TaskProgress(),
                  DateTimeHelper.UtcNowInSeconds,
                  triggers
                  )
        {
        }
        /// <summary>
        /// The derived context shares the original's store, token, startup flag, time and triggers,
        /// but takes its own parameters and progress, so a sub-step can report progress separately.
        /// </summary>
        public TaskExecutionContext(
            IInfluxTaskExecutionContext originalContext,
            object taskParameters,
            TaskProgress progress)
            : this(
                  originalContext.EntityStore,
                  originalContext.CancellationToken,
                  taskParameters,
                  originalContext.IsStartupTask,
                  progress,
                  originalContext.CurrentTime,
                  originalContext.Triggers
                  )
        {
        }

        public TaskExecutionContext(IExecutionEntityStore entityStore,
            CancellationToken cancellationToken,
            object taskParameters,
            bool isStartupTask,
            TaskProgress progress,
            DateTime currentTime,
            IEnumerable<ITaskTrigger> triggers)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            ValidationHelper.IsNotNull(progress, nameof(progress));
            // taskParameters is not checked and may be null.
            ValidationHelper.IsNotNull(triggers, nameof(triggers));

            EntityStore = entityStore;
            CancellationToken = cancellationToken;
            Progress = progress;
            Parameters = taskParameters;
            IsStartupTask = isStartupTask;
            CurrentTime = currentTime;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // affect this context.
            Triggers = triggers.ToArray();
        }

        public CancellationToken CancellationToken { get; }

        public TaskProgress Progress { get; }

        public object Parameters { get; }

        public bool IsStartupTask { get; }

        /// <summary>
        /// Stays false unless it is set from inside this assembly.
        /// </summary>
        public bool IsUserCancelled { get; internal set; }

        public ITaskTrigger[] Triggers { get; }

        public DateTime CurrentTime { get; private set; }

        public IExecutionEntityStore EntityStore { get; private set; }

        public FendaVia.Em2s.IServiceProvider ServiceProvider => this.EntityStore;

        /// <summary>
        /// These properties query the service provider on every read instead of caching the result.
        /// </summary>
        public InfluxExecutionSimulation Simulation => ServiceProvider.GetService<IInfluxContext>().Simulation;

        public IModelExecutionRepository ModelExecutionRepository => ServiceProvider.GetService<IModelExecutionRepository>();

        public IComputeDispatcherFactory ComputeDispatcherFactory => ServiceProvider.GetService<IComputeDispatcherFactory>();
    }
}
