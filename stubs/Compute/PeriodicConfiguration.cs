// Stand-in for the Em2s platform's periodic compute configuration (FendaVia.Em2s.TimeSeries): the period
// of a periodic compute method, whether it is cut in local time, and the window of samples taken from
// each input around a period.
namespace FendaVia.Em2s.TimeSeries
{
    public partial interface IPeriodicComputeMethodConfiguration
    {
        FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

        IPeriodicComputeMethodConfigurationPeriod SetupPeriod(TimeSpan period);

        IPeriodicComputeMethodConfigurationInputWindow SetupInputWindow(TimeSeriesBase input);

        IPeriodicComputeMethodConfigurationInputWindow SetupInputWindow(IEnumerable<TimeSeriesBase> inputs);
    }

    public partial interface IPeriodicComputeMethodConfigurationPeriod
    {
        TimeSpan Period { get; }

        /// <summary>Periods start at local-time boundaries (days, hours) of the time service's zone.</summary>
        IPeriodicComputeMethodConfigurationPeriod InLocalTime(ITimeService timeService);
    }

    public partial interface IPeriodicComputeMethodConfigurationInputWindow
    {
        /// <summary>Takes the input samples from the period start up to this duration after it (the period by default).</summary>
        IPeriodicComputeMethodConfigurationInputWindow TakeAfter(TimeSpan duration);

        /// <summary>Takes the input samples from this duration before the period start up to the period start.</summary>
        IPeriodicComputeMethodConfigurationInputWindow TakeBefore(TimeSpan duration);

        /// <summary>Adds the last sample at or before the window start.</summary>
        IPeriodicComputeMethodConfigurationInputWindow IncludeBeginningDataSample();

        /// <summary>Adds the first sample at or after the window end.</summary>
        IPeriodicComputeMethodConfigurationInputWindow IncludeEndingDataSample();
    }

    /// <summary>The period and windows a periodic compute method set up.</summary>
    public partial class PeriodicComputeMethodConfiguration : IPeriodicComputeMethodConfiguration, IPeriodicComputeMethodConfigurationPeriod
    {
        private readonly List<InputWindow> windows = new List<InputWindow>();

        public PeriodicComputeMethodConfiguration(FendaVia.Em2s.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public FendaVia.Em2s.IServiceProvider ServiceProvider { get; }

        /// <summary>The period (one hour when the method sets none).</summary>
        public TimeSpan Period { get; private set; } = TimeSpan.FromHours(1);

        /// <summary>The zone the periods are cut in; null for UTC.</summary>
        public TimeZoneInfo LocalTimeZone { get; private set; }

        public IReadOnlyList<InputWindow> InputWindows => windows;

        public IPeriodicComputeMethodConfigurationPeriod SetupPeriod(TimeSpan period)
        {
            if (period <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(period), period, "The period of a periodic compute method must be positive.");
            }
            Period = period;
            return this;
        }

        public IPeriodicComputeMethodConfigurationPeriod InLocalTime(ITimeService timeService)
        {
            LocalTimeZone = timeService?.TimeZone ?? TimeZoneInfo.Utc;
            return this;
        }

        public IPeriodicComputeMethodConfigurationInputWindow SetupInputWindow(TimeSeriesBase input)
            => SetupInputWindow(new[] { input });

        public IPeriodicComputeMethodConfigurationInputWindow SetupInputWindow(IEnumerable<TimeSeriesBase> inputs)
        {
            var window = new InputWindow(this, (inputs ?? Enumerable.Empty<TimeSeriesBase>()).Where(i => i != null).ToList());
            windows.Add(window);
            return window;
        }

        /// <summary>The starts of the periods that meet [startTime, endTime], in UTC.</summary>
        public IReadOnlyList<DateTime> GetPeriodStarts(DateTime startTime, DateTime endTime)
        {
            TimeZoneInfo zone = LocalTimeZone ?? TimeZoneInfo.Utc;
            DateTime localStart = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(startTime, DateTimeKind.Utc), zone);
            long ticks = localStart.Ticks - localStart.Ticks % Period.Ticks;
            var local = new DateTime(ticks, DateTimeKind.Unspecified);
            var result = new List<DateTime>();
            while (true)
            {
                DateTime utc = zone.IsInvalidTime(local) ? DateTime.SpecifyKind(local - zone.BaseUtcOffset, DateTimeKind.Utc) : TimeZoneInfo.ConvertTimeToUtc(local, zone);
                if (utc > endTime)
                {
                    break;
                }
                if (utc + Period > startTime && (result.Count == 0 || result[result.Count - 1] != utc))
                {
                    result.Add(utc);
                }
                local = local.Add(Period);
            }
            return result;
        }

        /// <summary>The window of samples taken from some inputs.</summary>
        public sealed class InputWindow : IPeriodicComputeMethodConfigurationInputWindow
        {
            private readonly PeriodicComputeMethodConfiguration owner;

            internal InputWindow(PeriodicComputeMethodConfiguration owner, IReadOnlyList<TimeSeriesBase> inputs)
            {
                this.owner = owner;
                Inputs = inputs;
            }

            public IReadOnlyList<TimeSeriesBase> Inputs { get; }

            /// <summary>Duration after the period start (null: the period).</summary>
            public TimeSpan? After { get; private set; }

            /// <summary>Duration before the period start (null: none).</summary>
            public TimeSpan? Before { get; private set; }

            public bool IncludesBeginning { get; private set; }

            public bool IncludesEnding { get; private set; }

            public IPeriodicComputeMethodConfigurationInputWindow TakeAfter(TimeSpan duration)
            {
                After = duration;
                return this;
            }

            public IPeriodicComputeMethodConfigurationInputWindow TakeBefore(TimeSpan duration)
            {
                Before = duration;
                return this;
            }

            public IPeriodicComputeMethodConfigurationInputWindow IncludeBeginningDataSample()
            {
                IncludesBeginning = true;
                return this;
            }

            public IPeriodicComputeMethodConfigurationInputWindow IncludeEndingDataSample()
            {
                IncludesEnding = true;
                return this;
            }

            /// <summary>The window [start, end] for the period starting at <paramref name="periodStart"/>.</summary>
            public (DateTime Start, DateTime End) GetWindow(DateTime periodStart)
            {
                if (Before.HasValue && !After.HasValue)
                {
                    return (periodStart - Before.Value, periodStart);
                }
                TimeSpan after = After ?? owner.Period - TimeSpan.FromSeconds(1);
                return (periodStart - (Before ?? TimeSpan.Zero), periodStart + after);
            }
        }
    }
}

namespace FendaVia.Em2s
{
    /// <summary>The application's clock and time zone.</summary>
    public partial interface ITimeService
    {
        TimeZoneInfo TimeZone { get; }

        DateTime GetCurrentUtcTime();

        DateTime GetCurrentLocalTime();

        DateTime ConvertTimeToLocal(DateTime utcTime);

        DateTime ConvertTimeToUtc(DateTime localTime);
    }

    /// <summary>The system clock, in the configured zone (UTC by default).</summary>
    public partial class TimeService : ITimeService
    {
        public TimeService()
            : this(TimeZoneInfo.Utc)
        {
        }

        public TimeService(TimeZoneInfo timeZone)
        {
            TimeZone = timeZone ?? TimeZoneInfo.Utc;
        }

        public TimeZoneInfo TimeZone { get; set; }

        /// <summary>The current UTC time, rounded down to the second.</summary>
        public DateTime GetCurrentUtcTime()
        {
            DateTime now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        public DateTime GetCurrentLocalTime() => ConvertTimeToLocal(GetCurrentUtcTime());

        public DateTime ConvertTimeToLocal(DateTime utcTime)
            => TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), TimeZone);

        public DateTime ConvertTimeToUtc(DateTime localTime)
            => TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), TimeZone);
    }
}
