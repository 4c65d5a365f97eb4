/*
 * Time-slider settings serialized as a data contract. The type is marked obsolete as an error, so
 * references to it from other code fail to compile.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.AquadvancedEnergy.Execution.Settings;

[DataContract(Namespace = "http://schemas.influx.example/1.0.0")]
[Obsolete("Repalce by GUI settings", true)]
public class TimeSliderSettings
{
    /// <summary>
    /// Private, so new instances come only from Create. DataContractSerializer does not call
    /// constructors when it deserializes.
    /// </summary>
    private TimeSliderSettings()
    {

    }

    [DataMember]
    public DateTime CalendarMinDate { get; set; }

    [DataMember]
    public TimeSpan Step { get; set; }

    [DataMember]
    public TimeSpan Period { get; set; }

    [DataMember]
    public TimeSpan Scale { get; set; }

    [DataMember]
    public string DesynchronizedColor { get; set; }

    [DataMember]
    public string SynchronizedColor { get; set; }

    public static TimeSliderSettings Create(ITimeService timeService)
    {
        var instance = new TimeSliderSettings();
        // .Date drops the time of day, so CalendarMinDate is midnight two years before the current
        // local date. Period defaults to one day, and Scale and Step to five minutes.
        var now = timeService.GetCurrentLocalTime().Date;
        instance.CalendarMinDate = now.AddYears(-2);
        instance.DesynchronizedColor = "#E03800";
        instance.SynchronizedColor = "#1FB9E8";
        instance.Period = TimeSpan.FromDays(1);
        instance.Scale = TimeSpan.FromMinutes(5);
        instance.Step = TimeSpan.FromMinutes(5);

        return instance;
    }
}
