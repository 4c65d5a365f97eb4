using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Class representing a pump
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "FixedSpeedPump")]
    public class FixedSpeedPump : Pump
    {
        /// <summary>
        /// OnSaveInfluxEntity
        /// </summary>
        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // If the flow time series is not configured, it is computed from the run time series
            if (RunTimeSeries != null)
            {
                // A flow series the user configured is kept. A method deriving flow from the run
                // series is assigned only when none is configured and a run series exists.
                FlowTimeSeriesReference.AssignComputeMethodIfNotConfigured(
                    EntitiesResources.FlowTimeSeries,
                    new FixedSpeedPumpFlowMethod()
                    {
                        InputTimeSeries = RunTimeSeries,
                        Pump = this
                    });
            }
            
        }
    }
}
