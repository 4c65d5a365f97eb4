// Stand-in for the Em2s platform's period span: a schedule period (value and unit) with the offset of
// the runs within the period.
using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s
{
    public enum PeriodSpanUnit
    {
        Second,
        Minute,
        Hour,
        Day,
        Week,
        Month,

        /// <summary>Same as <see cref="Day"/>.</summary>
        Days = Day,
    }

    [DataContract(Namespace = Em2sDataContract.Namespace)]
    public partial class PeriodSpan
    {
        public PeriodSpan()
            : this(1, PeriodSpanUnit.Hour)
        {
        }

        public PeriodSpan(int value, PeriodSpanUnit unit)
        {
            ValidationHelper.IsGreaterThan(value, 0);
            Value = value;
            Unit = unit;
        }

        [DataMember]
        [ConfigurationPersistable]
        public int Value { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        public PeriodSpanUnit Unit { get; set; }

        /// <summary>The offset of the runs within the period (e.g. 5 minutes past each hour).</summary>
        [DataMember]
        [ConfigurationPersistable]
        public TimeSpan Offset { get; set; }

        /// <summary>The length of the period (a month counts 30 days).</summary>
        public TimeSpan TimeSpan => Unit switch
        {
            PeriodSpanUnit.Second => TimeSpan.FromSeconds(Value),
            PeriodSpanUnit.Minute => TimeSpan.FromMinutes(Value),
            PeriodSpanUnit.Hour => TimeSpan.FromHours(Value),
            PeriodSpanUnit.Day => TimeSpan.FromDays(Value),
            PeriodSpanUnit.Week => TimeSpan.FromDays(7 * Value),
            PeriodSpanUnit.Month => TimeSpan.FromDays(30 * Value),
            _ => throw new InvalidOperationException($"Unknown period unit {Unit}."),
        };

        public override string ToString() => Offset == TimeSpan.Zero ? $"{Value} {Unit}" : $"{Value} {Unit} + {Offset}";
    }
}
