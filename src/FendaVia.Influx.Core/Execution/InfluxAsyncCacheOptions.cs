using System;
using System.Threading;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Whether the caches that may be used for the current work are enabled; the setting flows with the
    /// asynchronous calls (compare <see cref="InfluxAsyncQueryOptions"/>) and lasts until the scope returned by
    /// <see cref="EnableCache"/> is disposed.
    /// </summary>
    public static class InfluxAsyncCacheOptions
    {
        private static readonly AsyncLocal<bool> CurrentIsCacheEnabled = new AsyncLocal<bool>();

        /// <summary>
        /// Gets whether caching is enabled for the current work.
        /// </summary>
        public static bool IsCacheEnabled => CurrentIsCacheEnabled.Value;

        /// <summary>
        /// Enables caching until the returned scope is disposed, which gives back the previous setting.
        /// </summary>
        public static IDisposable EnableCache()
        {
            bool previous = CurrentIsCacheEnabled.Value;
            CurrentIsCacheEnabled.Value = true;
            return new Scope(previous);
        }

        private sealed class Scope : IDisposable
        {
            private readonly bool previous;
            private bool disposed;

            public Scope(bool previous)
            {
                this.previous = previous;
            }

            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }

                disposed = true;
                CurrentIsCacheEnabled.Value = previous;
            }
        }
    }
}
