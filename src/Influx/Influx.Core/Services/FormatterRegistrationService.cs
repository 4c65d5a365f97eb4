using System;
using System.Collections.Concurrent;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Services
{
    /// <summary>
    /// Records, per time series, how its stored values are shown and how shown values are stored back
    /// (e.g. a gate position stored as an opening and shown as a closing percentage).
    /// </summary>
    public class FormatterRegistrationService : IFormatterRegistrationService
    {
        private readonly ConcurrentDictionary<Guid, Formatter> formatters = new ConcurrentDictionary<Guid, Formatter>();

        public void Register(ScalarTimeSeries timeSeries, Func<double, double> storageToDisplay, Func<double, double> displayToStorage)
        {
            if (timeSeries == null)
            {
                return;
            }

            if (storageToDisplay == null)
            {
                throw new ArgumentNullException(nameof(storageToDisplay));
            }

            if (displayToStorage == null)
            {
                throw new ArgumentNullException(nameof(displayToStorage));
            }

            formatters[timeSeries.Id] = new Formatter(storageToDisplay, displayToStorage);
        }

        /// <summary>
        /// Gets the stored value of a shown value; <c>null</c> when no formatter is registered for the time series.
        /// </summary>
        public double? TransformDisplayToStorage(TimeSeriesBase timeSeries, double value)
        {
            return timeSeries != null && formatters.TryGetValue(timeSeries.Id, out var formatter)
                ? formatter.DisplayToStorage(value)
                : (double?)null;
        }

        /// <summary>
        /// Gets the shown value of a stored value; <c>null</c> when no formatter is registered for the time series.
        /// </summary>
        public double? TransformStorageToDisplay(TimeSeriesBase timeSeries, double value)
        {
            return timeSeries != null && formatters.TryGetValue(timeSeries.Id, out var formatter)
                ? formatter.StorageToDisplay(value)
                : (double?)null;
        }

        private sealed class Formatter
        {
            public Formatter(Func<double, double> storageToDisplay, Func<double, double> displayToStorage)
            {
                StorageToDisplay = storageToDisplay;
                DisplayToStorage = displayToStorage;
            }

            public Func<double, double> StorageToDisplay { get; }

            public Func<double, double> DisplayToStorage { get; }
        }
    }
}
