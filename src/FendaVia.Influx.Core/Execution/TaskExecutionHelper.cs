using System;
using System.Diagnostics;

namespace FendaVia.Influx.Execution.TasksManagement
{
    /// <summary>
    /// Runs a model's task and records the run in the model's time series: the execution time in its performance
    /// time series and the success or failure in its execution fault time series (0 = success, 1 = fault).
    /// </summary>
    public static class TaskExecutionHelper
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Runs <paramref name="execute"/> for <paramref name="model"/>, then saves its execution time and fault state.
        /// An exception of the run is traced, recorded as a fault and thrown again.
        /// </summary>
        public static void ExecuteModelAndSaveExecutionAndFaultTimeSeries(this InfluxEntityTask model,
            IInfluxTaskExecutionContext context, Action<IInfluxTaskExecutionContext> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            Run(model, context, () => execute(context));
        }

        /// <summary>
        /// Runs <paramref name="execute"/> for <paramref name="model"/> over the period from <paramref name="startTime"/>
        /// to <paramref name="endTime"/> with its own <paramref name="progress"/>, then saves its execution time and fault state.
        /// </summary>
        public static void ExecuteModelAndSaveExecutionAndFaultTimeSeries(this InfluxEntityTask model,
            IInfluxTaskExecutionContext context, TaskProgress progress, DateTime startTime, DateTime endTime,
            Action<IInfluxTaskExecutionContext, TaskProgress, DateTime, DateTime> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException(nameof(execute));
            }

            Run(model, context, () => execute(context, progress, startTime, endTime));
        }

        private static void Run(InfluxEntityTask model, IInfluxTaskExecutionContext context, Action execute)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            bool fault;
            try
            {
                using (var performanceTimeSeriesScope = new PerformanceTimeSeriesScope(model.PerformanceTimeSeries))
                {
                    execute();
                    performanceTimeSeriesScope.SaveExecutionTime();
                }

                fault = false;
            }
            catch (OperationCanceledException)
            {
                // a cancelled run is neither a success nor a fault: nothing is recorded
                throw;
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, model.Name + " : " + exception);
                SaveFault(model, context, true);
                throw;
            }

            SaveFault(model, context, fault);
        }

        private static void SaveFault(InfluxEntityTask model, IInfluxTaskExecutionContext context, bool fault)
        {
            if (model.ExecutionFaultTimeSeries?.Source == null || context.ComputeDispatcherFactory == null)
            {
                return;
            }

            try
            {
                model.SaveModelFaultTimeSeries(context.CurrentTime, fault, context.ComputeDispatcherFactory);
            }
            catch (Exception exception)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, model.Name + " : the execution fault could not be saved: " + exception.Message);
            }
        }
    }
}
