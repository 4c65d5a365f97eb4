using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

/// <summary>
/// The periodic schedule of an Influx task: whether it runs, and its period (with the offset of the runs in the period).
/// </summary>
[DataContract(Namespace = Consts.DataContractNamespace)]
[LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Scheduler")]
public class InfluxSchedulerConfiguration
{
    /// <summary>
    /// Defaults apply to instances created in code: enabled, one run per hour.
    /// DataContractSerializer does not run this constructor, so members absent from stored data
    /// stay false and null.
    /// </summary>
    public InfluxSchedulerConfiguration()
    {
        Enable = true;
        Period = new PeriodSpan(1, PeriodSpanUnit.Hour);
    }

    /// <summary>
    /// Gets or sets whether the task is scheduled.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Enable")]
    public bool Enable { get; set; }

    /// <summary>
    /// Gets or sets the period of the runs.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "Period")]
    public PeriodSpan Period { get; set; }
}
