// Stand-in for the Em2s platform's tracing helpers (FendaVia.Em2s.TraceSourceExtensions and the
// FendaVia.Em2s.Diagnostics registry of trace sources): creates named trace sources and writes
// verbose / warning / error / exception traces through them.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using FendaVia.Em2s.Diagnostics;

namespace FendaVia.Em2s
{
    public static class TraceSourceExtensions
    {
        /// <summary>Creates (or returns the already created) trace source of the given name.</summary>
        public static TraceSource Create(string name)
        {
            return TraceSources.GetOrCreate(name);
        }

        public static void TraceVerbose(this TraceSource traceSource, string message)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, message);
        }

        public static void TraceVerbose(this TraceSource traceSource, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, Format(format, args));
        }

        public static void TraceWarning(this TraceSource traceSource, string message)
        {
            traceSource.TraceEvent(TraceEventType.Warning, 0, message);
        }

        public static void TraceWarning(this TraceSource traceSource, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Warning, 0, Format(format, args));
        }

        public static void TraceError(this TraceSource traceSource, string message)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, message);
        }

        public static void TraceError(this TraceSource traceSource, string format, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, Format(format, args));
        }

        /// <summary>Traces an exception (with its inner exceptions and stack) as an error.</summary>
        public static void TraceException(this TraceSource traceSource, Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            traceSource.TraceEvent(TraceEventType.Error, 0, exception.ToString());
        }

        public static void TraceException(this TraceSource traceSource, Exception exception, string message)
        {
            traceSource.TraceEvent(TraceEventType.Error, 0, exception == null ? message : message + Environment.NewLine + exception);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
        }
    }
}

namespace FendaVia.Em2s.Diagnostics
{
    /// <summary>The trace sources created through <see cref="TraceSourceExtensions.Create"/>, by name; the host
    /// sets their level and listeners here.</summary>
    public static class TraceSources
    {
        private static readonly ConcurrentDictionary<string, TraceSource> Sources = new ConcurrentDictionary<string, TraceSource>(StringComparer.Ordinal);

        /// <summary>Level given to the trace sources created from now on.</summary>
        public static SourceLevels DefaultLevel { get; set; } = SourceLevels.Warning;

        public static IReadOnlyCollection<TraceSource> All => Sources.Values.ToList();

        public static TraceSource GetOrCreate(string name)
        {
            return Sources.GetOrAdd(name ?? string.Empty, n => new TraceSource(n, DefaultLevel));
        }

        /// <summary>Sets the level of all the created trace sources.</summary>
        public static void SetLevel(SourceLevels level)
        {
            DefaultLevel = level;
            foreach (var source in Sources.Values)
            {
                source.Switch.Level = level;
            }
        }

        /// <summary>Adds a listener to all the created trace sources.</summary>
        public static void AddListener(TraceListener listener)
        {
            foreach (var source in Sources.Values)
            {
                source.Listeners.Add(listener);
            }
        }
    }
}

namespace FendaVia.Diagnostics
{
    /// <summary>Stand-in for the maker's FendaVia.Diagnostics library. The module imports the namespace;
    /// it calls nothing of it beyond the trace sources of <see cref="FendaVia.Em2s.Diagnostics.TraceSources"/>.</summary>
    public static class DiagnosticsLibrary
    {
        public static System.Diagnostics.TraceSource GetTraceSource(string name) => FendaVia.Em2s.Diagnostics.TraceSources.GetOrCreate(name);
    }
}
