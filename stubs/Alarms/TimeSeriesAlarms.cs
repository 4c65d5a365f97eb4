// Stand-in for the Em2s platform's alarm definitions on scalar time series (FendaVia.Em2s.TimeSeries):
// an alarm raised when its conditions on the series' values are met, evaluated when samples are saved.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Execution;
using Lordetro.Em2s.Bus;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A condition of an alarm on the values of a scalar series.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public abstract partial class AlarmCondition
    {
        /// <summary>True when the value meets the condition.</summary>
        public abstract bool IsVerified(double value);
    }

    /// <summary>Met when the value goes above (upper threshold) or below (lower threshold) a threshold.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class ThresholdAlarmCondition : AlarmCondition
    {
        [DataMember]
        public double Threshold { get; set; }

        /// <summary>True: met above the threshold; false: met below it.</summary>
        [DataMember]
        public bool IsUpperThreshold { get; set; } = true;

        public override bool IsVerified(double value) =>
            !double.IsNaN(value) && (IsUpperThreshold ? value > Threshold : value < Threshold);
    }

    /// <summary>An alarm on a scalar time series: raised while all its conditions are met.</summary>
    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class ScalarTimeSeriesAlarm : IAlarm
    {
        [DataMember(Name = "GroupName", EmitDefaultValue = false)]
        private string groupName;

        [DataMember]
        public Guid Id { get; set; } = Guid.NewGuid();

        [DataMember]
        public string Name { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Mnemonic { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Description { get; set; }

        public LocalizableString GroupName
        {
            get => string.IsNullOrEmpty(groupName) ? LocalizableString.Empty : LocalizableString.FromString(groupName);
            set => groupName = value?.Value;
        }

        [DataMember]
        public AlarmLevel Level { get; set; }

        [DataMember]
        public Collection<AlarmCondition> Conditions { get; set; } = new Collection<AlarmCondition>();

        /// <summary>True when the value meets every condition (and there is at least one).</summary>
        public bool IsVerified(double value) => Conditions?.Count > 0 && Conditions.All(c => c != null && c.IsVerified(value));
    }

    /// <summary>
    /// Evaluates the alarms of the scalar series whose samples were saved in the default data container: from the first
    /// saved time on, each valid sample that meets an alarm's conditions raises it (at that sample's time) and each one that
    /// does not ends it.
    /// </summary>
    public partial class TimeSeriesAlarmEvaluator : IInternalEventHandler<IScalarTimeSeriesDataSamplesSaved>
    {
        private readonly IEntityStore entityStore;
        private readonly AlarmManager alarmManager;

        public TimeSeriesAlarmEvaluator(IEntityStore entityStore, AlarmManager alarmManager)
        {
            this.entityStore = entityStore;
            this.alarmManager = alarmManager;
        }

        public async Task HandleAsync(IInternalEventReceptionContext<IScalarTimeSeriesDataSamplesSaved> context, CancellationToken cancellationToken = default)
        {
            if (context.Event.TimeSeriesDataContainerInfo != null && context.Event.TimeSeriesDataContainerInfo.Id != TimeSeriesDataContainer.DefaultId)
            {
                return;
            }
            foreach (SavedTimeSeriesDataSamplesInfo saved in context.Event.SavedDataSamples.Where(s => s.Times.Count > 0))
            {
                if (entityStore.FindEntity(saved.TimeSeriesId) is not TimeSeriesBase<double> series || series.Alarms.Count == 0)
                {
                    continue;
                }
                IReadOnlyList<DataSample<double>> samples = await series
                    .GetDataSamplesAsync(new IntervalTimeSeriesQuery(saved.Times.Min(), DateTimeHelper.UtcMaxValueInSeconds), cancellationToken).ConfigureAwait(false);
                foreach (DataSample<double> sample in samples.Where(s => !s.IsMissing && s.IsValid))
                {
                    foreach (ScalarTimeSeriesAlarm alarm in series.Alarms.Where(a => a != null))
                    {
                        if (alarm.IsVerified(sample.Value))
                        {
                            alarmManager.Raise(alarm, sample.Time);
                        }
                        else
                        {
                            alarmManager.End(alarm, sample.Time);
                        }
                    }
                }
            }
        }
    }
}
