// Stand-in for the Em2s application's compute dispatcher contracts (Lordetro.Em2s.Application.TimeSeries):
// a session that collects what must be recomputed after samples changed, then has the compute manager run
// it on Flush.
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using Microsoft.Extensions.Logging;

namespace Lordetro.Em2s.Application.TimeSeries
{
    public partial interface IComputeDispatcher : IDisposable
    {
        /// <summary>Deletes the computed series' samples over the intervals before saving the new ones.</summary>
        bool DeleteExistingDataSamples { get; set; }

        /// <summary>Asks for the observed computation of the series between two times.</summary>
        void AppendObservedCompute(DateTime startTime, DateTime endTime, IEnumerable<ITimeSeriesBase> timeSeries);

        /// <summary>Asks for the computation of the series as the forecast made at <paramref name="outputForecastTime"/>.</summary>
        void AppendForecastCompute(DateTime startTime, DateTime endTime, DateTime outputForecastTime, IEnumerable<ITimeSeriesBase> timeSeries);

        /// <summary>Runs what was asked and returns the results.</summary>
        ComputeResults[] Flush();
    }

    /// <summary>Opens compute dispatcher sessions.</summary>
    public partial interface IComputeDispatcherSessionFactory
    {
        IComputeDispatcher Create(ILogger logger, bool deleteExistingDataSamples, TimeSeriesDataContainer timeSeriesDataContainer = null);
    }
}

namespace FendaVia.Em2s.TimeSeries
{
    using Lordetro.Em2s.Application.TimeSeries;

    public static partial class ComputeDispatcherExtensions
    {
        public static void AppendObservedCompute(this IComputeDispatcher dispatcher, DateTime startTime, DateTime endTime, params ITimeSeriesBase[] timeSeries)
            => dispatcher.AppendObservedCompute(startTime, endTime, (IEnumerable<ITimeSeriesBase>)timeSeries.Where(t => t != null).ToList());

        public static void AppendForecastCompute(this IComputeDispatcher dispatcher, DateTime startTime, DateTime endTime, DateTime outputForecastTime, params ITimeSeriesBase[] timeSeries)
            => dispatcher.AppendForecastCompute(startTime, endTime, outputForecastTime, (IEnumerable<ITimeSeriesBase>)timeSeries.Where(t => t != null).ToList());

        /// <summary>Asks for the computation of the series over the span of the given (saved) samples.</summary>
        public static void AppendObservedCompute<T>(this IComputeDispatcher dispatcher, IEnumerable<DataSample<T>> dataSamples, ITimeSeriesBase timeSeries)
        {
            List<DataSample<T>> samples = dataSamples?.Where(s => s != null).ToList() ?? new List<DataSample<T>>();
            if (samples.Count == 0 || timeSeries == null)
            {
                return;
            }
            dispatcher.AppendObservedCompute(samples.Min(s => s.Time), samples.Max(s => s.Time), new[] { timeSeries });
        }

        /// <summary>
        /// Asks for the observed computation over the samples up to <paramref name="forecastTime"/> and the forecast
        /// computation (as the forecast made at that time) over the samples after it.
        /// </summary>
        public static void AppendObservedAndForecastCompute<T>(this IComputeDispatcher dispatcher, IEnumerable<DataSample<T>> dataSamples, DateTime forecastTime, ITimeSeriesBase timeSeries)
        {
            List<DataSample<T>> samples = dataSamples?.Where(s => s != null).ToList() ?? new List<DataSample<T>>();
            if (timeSeries == null)
            {
                return;
            }
            List<DataSample<T>> observed = samples.Where(s => s.Time <= forecastTime).ToList();
            List<DataSample<T>> forecast = samples.Where(s => s.Time > forecastTime).ToList();
            if (observed.Count > 0)
            {
                dispatcher.AppendObservedCompute(observed.Min(s => s.Time), observed.Max(s => s.Time), new[] { timeSeries });
            }
            if (forecast.Count > 0)
            {
                dispatcher.AppendForecastCompute(forecastTime, forecast.Max(s => s.Time), forecastTime, new[] { timeSeries });
            }
        }
    }
}
