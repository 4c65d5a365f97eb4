/*
 * Assembles the T-SQL text and parameters that select events matching an EventQuery, either as
 * event rows alone or with every occurrence of each selected event joined in. A public static
 * entry point creates a fresh builder, and Build appends the SELECT, joins, WHERE conditions,
 * ordering and paging to one StringBuilder in a fixed order. Each condition helper adds its text
 * and a matching DbParameter at the same moment, so placeholder names and parameters stay paired.
 * The collected parameters are attached to a provider-created command only at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Generic class for building SQL commands to search for events.
    /// </summary>
    internal sealed class SqlSelectEventCommandBuilder
    {
        /// <summary>
        /// Grows through the whole build; Build reads it once, after every clause has been
        /// appended.
        /// </summary>
        private readonly StringBuilder commandText;
        /// <summary>
        /// Every parameter created during the build is held here and copied into the command at the
        /// end.
        /// </summary>
        private readonly IList<DbParameter> parameters;
        private readonly DbProviderFactory provider;
        /// <summary>
        /// Stays true until the first condition is written, so that condition gets "WHERE" and each
        /// later one gets "AND".
        /// </summary>
        private bool addWhereClause;

        /// <summary>
        /// Each instance holds the state of one command, which is why each public entry point
        /// creates a new instance instead of reusing one.
        /// </summary>
        private SqlSelectEventCommandBuilder(DbProviderFactory provider)
        {
            ValidationHelper.IsNotNull(provider, null);

            this.provider = provider;
            this.commandText = new StringBuilder();
            this.parameters = new List<DbParameter>();
            this.addWhereClause = true;
        }

        /// <summary>
        /// Builds a database command to fetch the events that satisfy the specified criteria. The query only indicates if the last occurrence of each event is within the range. To obtain the real match between the event occurrences and the range, you only need to select the events and get their full range of occurrences using the method BuildToGetOccurrences.
        /// </summary>
        /// <param name="provider">The provider to use in the construction of the database command.</param>
        /// <param name="query">The properties that determine the query.</param>
        /// <returns>The database command to select the events that satify the search criteria.</returns>
        public static DbCommand BuildSelectEvents(DbProviderFactory provider, EventQuery query)
        {
            ValidationHelper.IsNotNull(provider, null);
            ValidationHelper.IsNotNull(query, null);

            var instance = new SqlSelectEventCommandBuilder(provider);
            // False yields event rows only; the filter on last occurrence only tests the latest
            // occurrence start per event.
            return instance.Build(query, false);
        }

        /// <summary>
        /// Builds a database command to fetch the events that satisfy the specified criteria along with all their respective occurrences.
        /// </summary>
        /// <param name="provider">The provider to use in the construction of the database command.</param>
        /// <param name="query">The properties that determine the query.</param>
        /// <returns>The database command to select the events that follow the search criteria along with all their respective occurrences.</returns>
        public static DbCommand BuildSelectEventOccurrences(DbProviderFactory provider, EventQuery query)
        {
            ValidationHelper.IsNotNull(provider, null);
            ValidationHelper.IsNotNull(query, null);

            var instance = new SqlSelectEventCommandBuilder(provider);
            // True wraps the event query in a derived table and joins in all occurrences of each
            // returned event.
            return instance.Build(query, true);
        }

        /// <summary>
        /// Maps a sort criterion to an ORDER BY expression; for example LastOccurrenceStartTime
        /// descending gives "[LastOccurrence].[StartTime] DESC".
        /// </summary>
        private static string GetSqlSortCriteria(EventQuerySortCriteria criteria, SortOrder order)
        {
            StringBuilder sortCriteria = new StringBuilder();

            if (criteria == EventQuerySortCriteria.LastOccurrenceStartTime)
            {
                sortCriteria.Append("[LastOccurrence].[StartTime]");
            }
            else
            {
                // A leading CASE key decides where events with a NULL EndTime go: after closed
                // events when ascending, and before them when descending.
                if (criteria == EventQuerySortCriteria.EndTime)
                {
                    if (order == SortOrder.Ascending)
                    {
                        sortCriteria.Append("CASE WHEN [InfluxEvent].[EndTime] IS NULL THEN 1 ELSE 0 END, ");
                    }
                    else
                    {
                        sortCriteria.Append("CASE WHEN [InfluxEvent].[EndTime] IS NULL THEN 0 ELSE 1 END, ");
                    }
                }

                // DefinitionName has no column on InfluxEvent, so it is sorted by StartTime
                // instead.
                if (criteria == EventQuerySortCriteria.DefinitionName)
                {
                    criteria = EventQuerySortCriteria.StartTime;
                }

                // The enum member name is used as the column name, so EndTime becomes
                // "[InfluxEvent].[EndTime]"; each other criterion needs a column with the same
                // name.
                sortCriteria.AppendFormat("[InfluxEvent].[{0}]", Convert.ToString(criteria, CultureInfo.InvariantCulture));
            }

            if (order == SortOrder.Ascending)
            {
                sortCriteria.Append(" ASC");
            }
            else
            {
                sortCriteria.Append(" DESC");
            }

            return sortCriteria.ToString();
        }

        private DbCommand Build(EventQuery query, bool selectOccurrences)
        {
            if (selectOccurrences)
            {
                this.commandText.AppendLine("SELECT [InfluxEventOccurrence].[Id], [InfluxEventOccurrence].[StartTime], [InfluxEventOccurrence].[EndTime], [InfluxEventOccurrence].[Quantification], [InfluxEventOccurrence].[Source], [InfluxEventOccurrence].[SourceDetail], [InfluxEventOccurrence].[EventId]");
                this.commandText.AppendLine("FROM");
                this.commandText.AppendLine("(");
            }

            this.commandText.Append("SELECT ");

            // TOP is used only for a first page; when rows are skipped, the row limit is written
            // later as FETCH NEXT.
            if (query.StartResults == 0)
            {
                if (query.MaxResults.HasValue)
                {
                    this.commandText.AppendFormat("TOP {0} ", query.MaxResults.Value);
                }
            }

            this.commandText.Append("[InfluxEvent].[Id], [InfluxEventDataGenerator].[GeneratorId], [InfluxEvent].[EntityId], [InfluxEvent].[DefinitionId], [InfluxEvent].[DetectedTime], [InfluxEvent].[Severity], [InfluxEvent].[ManuallyChanged], ");
            this.commandText.Append("[InfluxEvent].[Status], [InfluxEvent].[StartTime], [InfluxEvent].[EndTime], [InfluxEvent].[Quantification]");
            this.commandText.AppendLine();

            this.commandText.AppendLine("FROM [InfluxEvent] INNER JOIN [InfluxEventDataGenerator] ON ([InfluxEvent].[DataGeneratorId] = [InfluxEventDataGenerator].[Id])");

            // The LastOccurrence derived table is needed both by the filters on last occurrence
            // and by that sort; because it is an inner join, events with no occurrence rows drop
            // out.
            if (query.LastOccurrenceStartTime.HasValue || query.LastOccurrenceEndTime.HasValue || query.SortCriteria == EventQuerySortCriteria.LastOccurrenceStartTime)
            {
                this.commandText.AppendLine("INNER JOIN (SELECT [EventId], MAX([StartTime]) AS [StartTime] FROM [InfluxEventOccurrence] GROUP BY [EventId]) AS [LastOccurrence] ON ([InfluxEvent].[Id] = [LastOccurrence].[EventId])");
            }

            // Must run after the FROM and JOIN clauses and before ORDER BY so the WHERE text lands
            // in the right place.
            this.BuildCriteria(query);

            // SQL Server rejects ORDER BY inside a derived table unless TOP or OFFSET is present.
            // An unpaged occurrence query therefore leaves it out, while paging needs it so the
            // chosen page is well defined.
            if (!selectOccurrences || query.StartResults > 0 || query.MaxResults.HasValue)
            {
                commandText.Append("ORDER BY ");
                commandText.Append(GetSqlSortCriteria(query.SortCriteria, query.SortOrder));
                commandText.AppendLine();
            }

            // With StartResults 20 and MaxResults 10, this writes OFFSET @startResults ROWS FETCH
            // NEXT @maxResults ROWS ONLY, returning rows 21 to 30.
            if (query.StartResults > 0)
            {
                this.commandText.AppendLine("OFFSET @startResults ROWS");
                this.AddParameter("startResults", query.StartResults, DbType.Int32);

                if (query.MaxResults.HasValue)
                {
                    this.commandText.AppendLine("FETCH NEXT @maxResults ROWS ONLY");
                    this.AddParameter("maxResults", query.MaxResults.Value, DbType.Int32);
                }
            }

            if (selectOccurrences)
            {
                // The outer query joins the paged event set to InfluxEventOccurrence and sorts by
                // event and then by start time, so the occurrences of one event come back together
                // and in time order.
                this.commandText.Append(") AS [T]");
                this.commandText.Append(" INNER JOIN [InfluxEventOccurrence] ON ([T].[Id] = [InfluxEventOccurrence].[EventId])");
                this.commandText.AppendLine();
                this.commandText.AppendLine("ORDER BY [InfluxEventOccurrence].[EventId] ASC, [InfluxEventOccurrence].[StartTime] ASC");
            }

            // Parameters were created by the same provider, so they match the command type it
            // creates.
            var command = this.provider.CreateCommand();
            command.CommandText = this.commandText.ToString();

            foreach (var parameter in this.parameters)
            {
                command.Parameters.Add(parameter);
            }

            return command;
        }

        private void BuildCriteria(EventQuery query)
        {
            // Every filter is optional; an empty collection or an unset value adds no condition
            // and no parameter.
            if (query.Definitions.Count > 0)
            {
                this.AddCriteria("InfluxEvent", "DefinitionId", query.Definitions.Select(definition => definition.Id).ToArray(), DbType.Guid);
            }

            if (query.Entities.Count > 0)
            {
                this.AddConcatenatedCriteria("InfluxEvent", "EntityId", query.Entities.Select(entity => entity.Id).ToArray(), DbType.Guid);
            }

            if (query.Status.Count > 0)
            {
                this.AddCriteria("InfluxEvent", "Status", query.Status.Select(status => status.Id).ToArray(), DbType.Byte);
            }

            if (query.Severities.Count > 0)
            {
                this.AddCriteria("InfluxEvent", "Severity", query.Severities.Select(severity => Convert.ToByte(severity, CultureInfo.InvariantCulture)).ToArray(), DbType.Byte);
            }

            if (query.IsManuallyChanged != null)
            {
                this.AddCriteria("InfluxEvent", "ManuallyChanged", "=", query.IsManuallyChanged.Value, DbType.Boolean);
            }

            if (query.Id.HasValue)
            {
                this.AddCriteria("InfluxEvent", "Id", "=", query.Id.Value, DbType.Int32);
            }

            // Together with the EndTime filter below, this keeps events whose interval overlaps
            // the queried range. Under SQL NULL rules, an event whose EndTime is NULL fails this
            // comparison.
            if (query.StartTime != null)
            {
                this.AddAndOrWhereClause();
                this.commandText.AppendLine("(@startTime <= [EndTime])");
                this.AddParameter("startTime", query.StartTime.Value, DbType.DateTime2);
            }

            if (query.EndTime != null)
            {
                this.AddCriteria("InfluxEvent", "StartTime", "<=", query.EndTime.Value, "endTime", DbType.DateTime2);
            }

            if (query.LastOccurrenceStartTime != null)
            {
                this.AddCriteria("LastOccurrence", "StartTime", ">=", query.LastOccurrenceStartTime.Value, "lastOccurrenceStartTime", DbType.DateTime2);
            }

            if (query.LastOccurrenceEndTime != null)
            {
                this.AddCriteria("LastOccurrence", "StartTime", "<=", query.LastOccurrenceEndTime.Value, "lastOccurrenceEndTime", DbType.DateTime2);
            }
        }

        /// <summary>
        /// Has to be called before each condition's text is appended.
        /// </summary>
        private void AddAndOrWhereClause()
        {
            if (this.addWhereClause)
            {
                this.commandText.Append("WHERE ");
                this.addWhereClause = false;
            }
            else
            {
                this.commandText.Append("AND ");
            }
        }

        private void AddCriteria<T>(string table, string column, IList<T> values, DbType parameterType)
        {
            if (values.Count == 1)
            {
                this.AddCriteria(table, column, "=", values[0], parameterType);
                return;
            }

            this.AddAndOrWhereClause();

            this.commandText.AppendFormat("([{0}].[{1}] IN (", table, column);

            this.BuildParameter(column.ToLowerFirstLetter() + "0", values[0], parameterType);

            for (int i = 1; i < values.Count; i++)
            {
                this.commandText.Append(", ");
                this.BuildParameter(column.ToLowerFirstLetter() + i.ToString(), values[i], parameterType);
            }

            this.commandText.AppendLine("))");
        }

        private void AddConcatenatedCriteria<T>(string table, string column, IList<T> values, DbType parameterType)
        {
            if (values.Count == 1)
            {
                this.AddCriteria(table, column, "=", values[0], parameterType);
                return;
            }

            this.AddAndOrWhereClause();

            this.commandText.AppendFormat("([{0}].[{1}] IN (", table, column);

            this.commandText.AppendFormat("'{0}'", values[0]);

            for (int i = 1; i < values.Count; i++)
            {
                this.commandText.Append(", ");
                this.commandText.AppendFormat("'{0}'", values[i]);
            }

            this.commandText.AppendLine("))");
        }

        private void AddCriteria(string table, string column, string @operator, object value, DbType parameterType)
        {
            this.AddCriteria(table, column, @operator, value, column.ToLowerFirstLetter(), parameterType);
        }

        /// <summary>
        /// When value is null, only the operator is written and no parameter is added. Otherwise a
        /// space and the parameter placeholder follow the operator.
        /// </summary>
        private void AddCriteria(string table, string column, string @operator, object value, string parameterName, DbType parameterType)
        {
            this.AddAndOrWhereClause();

            this.commandText.AppendFormat("([{0}].[{1}] ", table, column);
            this.commandText.Append(@operator);

            if (value != null)
            {
                this.commandText.Append(" ");
                this.BuildParameter(parameterName, value, parameterType);
            }

            this.commandText.AppendLine(")");
        }

        /// <summary>
        /// Writes the placeholder into the text and registers the parameter, so the name in the SQL
        /// and the DbParameter name are always identical.
        /// </summary>
        private void BuildParameter(string name, object value, DbType type)
        {
            this.commandText.Append("@");
            this.commandText.Append(name);

            this.AddParameter(name, value, type);
        }

        /// <summary>
        /// Also used directly for the OFFSET and FETCH values and the start time, whose
        /// placeholders are written by the caller.
        /// </summary>
        private void AddParameter(string name, object value, DbType type)
        {
            var parameter = provider.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;

            if (value is DateTime)
            {
                parameter.DbType = DbType.DateTime2;
            }

            this.parameters.Add(parameter);
        }
    }
}
