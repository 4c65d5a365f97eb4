using System;

namespace FendaVia.Influx.ApplicationConfiguration
{
    /// <summary>
    /// The application cache configuration class: the cache of the recent observed samples of the scalar time series.
    /// </summary>
    public class InfluxCacheConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfluxCacheConfiguration"/> class (cache disabled).
        /// </summary>
        public InfluxCacheConfiguration()
        {
            CacheDepth = TimeSpan.FromDays(2);
            MaxConcurrentRequests = 4;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the recent observed samples are kept in memory.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets how far back from now the samples are kept.
        /// </summary>
        public TimeSpan CacheDepth { get; set; }

        /// <summary>
        /// Gets or sets how many requests may load a data container's cache at once.
        /// </summary>
        public int MaxConcurrentRequests { get; set; }

        /// <summary>
        /// Whether the cache is used: enabled, with a positive depth.
        /// </summary>
        public bool IsEnabled()
        {
            return Enabled && CacheDepth > TimeSpan.Zero && MaxConcurrentRequests > 0;
        }
    }
}
