/*
 * Runs one alert pass. It fetches all active alarms once, lets every Alert entity update its
 * raised state against them, and saves, in one batch, the alerts whose state flipped.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Execution;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FendaVia.Influx
{

    internal class AlertTask : ITask
    {
        #region Private member

        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        #endregion Private member

        public void Execute(IInfluxTaskExecutionContext context)
        {
            ValidationHelper.IsNotNull(context);

            var alarmManager = context.ServiceProvider.GetService<IAlarmManager>();
            var entityStore = context.ServiceProvider.GetService<IEntityStore>();

            var query = new AlarmSampleQuery
            {
                Status = AlarmStatusFilter.Active
            };
            // A single snapshot of active alarms is shared by every alert in the pass.
            var alarms = alarmManager.Get(query);

            List<Alert> raisedAlerts = new List<Alert>();

            foreach (var alert in context.EntityStore.Entities.OfType<Alert>())
            {
                // A failure in one alert is logged with that alert's name, and the loop moves on
                // to the next alert.
                try
                {
                    var previousIsAlertRaised = alert.IsAlertRaised;

                    alert.ProcessAlert(context, alarms);
                    // Comparing the state before and after catches both raising and clearing;
                    // alerts whose state did not change are not saved.
                    if (previousIsAlertRaised != alert.IsAlertRaised) raisedAlerts.Add(alert);
                }
                catch (Exception e)
                {
                    TraceSource.TraceError(StringHelper.FormatCurrentCulture(SystemResources.ErrorProcessingAlert, alert.Name, e.Message));
                    TraceSource.TraceException(e);
                }
            }

            // When an alert is raised or cleared, we need to save it
            if (raisedAlerts.Count > 0)
            {
                // Saves the changed alerts through the execution repository in one call.
                entityStore.ExecutionRepository.Save(raisedAlerts);
            }
        }
    }
}
