using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Search
{
    /// <summary>
    /// Search source of the dashboards' search box: the Influx entities whose name holds the searched text
    ///, best matches first.
    /// </summary>
    public class DashboardSearchSource
    {
        public const int DefaultMaximumResults = 50;

        private readonly IExecutionEntityStore entityStore;

        public DashboardSearchSource(IExecutionEntityStore entityStore)
        {
            this.entityStore = entityStore ?? throw new ArgumentNullException(nameof(entityStore));
        }

        /// <summary>
        /// Finds the entities whose name holds <paramref name="text"/>: names equal to it first, then names starting
        /// with it, then the others, each group in name order.
        /// </summary>
        public IReadOnlyList<EntityBase> Search(string text, int maximumResults = DefaultMaximumResults)
        {
            if (string.IsNullOrWhiteSpace(text) || maximumResults <= 0)
            {
                return Array.Empty<EntityBase>();
            }

            var searched = text.Trim();
            return entityStore.Entities
                .Where(e => e is IInfluxEntity && !string.IsNullOrEmpty(e.Name)
                            && e.Name.Contains(searched, StringComparison.CurrentCultureIgnoreCase))
                .OrderBy(e => string.Equals(e.Name, searched, StringComparison.CurrentCultureIgnoreCase) ? 0
                    : e.Name.StartsWith(searched, StringComparison.CurrentCultureIgnoreCase) ? 1 : 2)
                .ThenBy(e => e.Name, StringComparer.CurrentCultureIgnoreCase)
                .Take(maximumResults)
                .ToList();
        }
    }
}
