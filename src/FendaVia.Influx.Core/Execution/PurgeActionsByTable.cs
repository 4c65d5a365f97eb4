using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// The purge actions that delete rows of one table of the time series repository, and the SQL commands that
    /// carry them out (one chain per retention and block of time series, deleting by blocks of rows).
    /// </summary>
    public class PurgeActionsByTable
    {
        /// <summary>
        /// Number of rows deleted by one run of a command (commands are run until they delete nothing).
        /// </summary>
        public const int BlockSize = 200;

        /// <summary>
        /// Number of time series named in one command.
        /// </summary>
        public const int TimeSeriesPerCommand = 500;

        private const string InstanceTable = "TimeSeriesInstance";

        private readonly List<PurgeAction> actions = new List<PurgeAction>();

        /// <param name="tableName">The table whose rows are deleted (rows with InstanceId and time columns; for a table of
        /// forecasts, time is the forecast time and the forecast's samples go with it).</param>
        public PurgeActionsByTable(string tableName)
        {
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            TableName = tableName;
        }

        /// <summary>
        /// Gets the purge type: the table purged.
        /// </summary>
        public string Type => TableName;

        public string TableName { get; }

        public IReadOnlyList<PurgeAction> Actions => actions;

        public void Add(PurgeAction action)
        {
            actions.Add(action ?? throw new ArgumentNullException(nameof(action)));
        }

        public int GetActionsCount() => actions.Count;

        /// <summary>
        /// Builds the purge commands at <paramref name="currentTime"/>, leaving the data of the data containers
        /// <paramref name="dataContainerIdsToIgnore"/> untouched.
        /// </summary>
        public List<PurgeSqlInfoChain> GetSqlCommands(int[] dataContainerIdsToIgnore, DateTime currentTime)
        {
            var chains = new List<PurgeSqlInfoChain>();
            foreach (var byDeletionTime in actions.GroupBy(a => a.GetDeletionTime(currentTime)).OrderBy(g => g.Key))
            {
                if (byDeletionTime.Key == DateTime.MinValue)
                {
                    continue;
                }

                var timeSeriesIds = byDeletionTime.Select(a => a.TimeSeries.Id).Distinct().ToList();
                for (int start = 0; start < timeSeriesIds.Count; start += TimeSeriesPerCommand)
                {
                    var block = timeSeriesIds.Skip(start).Take(TimeSeriesPerCommand).ToList();
                    string where = BuildWhere(block, byDeletionTime.Key, dataContainerIdsToIgnore);
                    chains.Add(new PurgeSqlInfoChain(new PurgeSqlCommand(
                        $"DELETE TOP ({BlockSize}) T FROM {TableName} T INNER JOIN {InstanceTable} TSI ON T.InstanceId = TSI.Id WHERE {where}")));
                }
            }

            return chains;
        }

        private static string BuildWhere(IEnumerable<Guid> timeSeriesIds, DateTime deletionTime, int[] dataContainerIdsToIgnore)
        {
            var where = new StringBuilder();
            where.Append("TSI.TimeSeriesId IN (");
            where.Append(string.Join(", ", timeSeriesIds.Select(id => "'" + id.ToString("D") + "'")));
            where.Append(") AND T.time < '");
            where.Append(deletionTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture));
            where.Append('\'');
            if (dataContainerIdsToIgnore != null && dataContainerIdsToIgnore.Length > 0)
            {
                where.Append(" AND TSI.DataContainerId NOT IN (");
                where.Append(string.Join(", ", dataContainerIdsToIgnore.Select(id => id.ToString(CultureInfo.InvariantCulture))));
                where.Append(')');
            }

            return where.ToString();
        }
    }
}
