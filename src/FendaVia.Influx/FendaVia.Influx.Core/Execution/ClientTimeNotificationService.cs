/*
 * Runs a background loop that every five seconds rounds the current time by the GUI time-slider
 * step. When that value changes, it pushes a ClientTimeNotification on the "System" channel. Start
 * reads GuiSettings once and launches the loop, and Stop cancels it and blocks until it ends. One
 * notification object is reused and changed in place between pushes.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.Diagnostics;

namespace FendaVia.Influx.Execution
{
    public class ClientTimeNotificationService : IClientTimeNotificationService
    {
        private readonly IExecutionEntityStore entityStore;
        private readonly INotificationManager notificationManager;
        private Task task;
        private GuiSettings guiSettings;
        private readonly int detectionLoopDelay = 5000;
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starting at DateTime.MinValue makes the first rounded time differ, so the first pass
        /// sends a notification.
        /// </summary>
        private readonly ClientTimeNotification currentNotifification = new ClientTimeNotification
        {
            Time = DateTime.MinValue,
        };
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public ClientTimeNotificationService(IExecutionEntityStore entityStore, INotificationManager notificationManager)
        {
            this.entityStore = entityStore;
            this.notificationManager = notificationManager;
        }
        
        public void Start()
        {
            guiSettings = entityStore.GetSingleton<GuiSettings>();

            task = Task.Factory.StartNew(() =>
            {
                // WaitOne waits the full delay first and returns true only on cancellation, so the
                // first check comes about five seconds after Start. If Stop is called before
                // Start, the token is already cancelled and this loop exits at once.
                while (!cancellationTokenSource.Token.WaitHandle.WaitOne(detectionLoopDelay))
                {
                    try
                    {
                        var dateTime = DateTimeHelper.Round(DateTimeHelper.UtcNowInSeconds, guiSettings.TimeSliderSmallChange);

                        if (dateTime != currentNotifification.Time)
                        {
                            currentNotifification.Time = dateTime;
                            currentNotifification.SimulationStartTime = DateTime.UtcNow.Date.AddYears(-10);
                            currentNotifification.SimulationEndTime = dateTime;
                            TraceSource.TraceInformation(ExecutionResources.PushNewClientTime.FormatCurrentCulture(dateTime));
                            notificationManager.Notify("System", currentNotifification);
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception is traced and the loop keeps running on the next tick.
                        TraceSource.TraceException(e);
                    }
                }
            });
        }

        public void Stop()
        {
            cancellationTokenSource.Cancel();

            if (task != null)
            {
                task.Wait();
            }
        }
    }
}
