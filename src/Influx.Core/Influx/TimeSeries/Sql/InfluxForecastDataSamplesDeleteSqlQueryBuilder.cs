/*
 * Builds a parameterized DELETE command that removes forecast data samples for one time series in
 * one data container, limited to samples of forecasts issued at a given forecast time and stamped
 * at or after a deletion time. Build is the only entry point. It creates a short-lived instance
 * that owns a SqlCommandBuilder, then calls the clause writers in a fixed order: DELETE, FROM, the
 * two INNER JOINs, then WHERE. Each writer appends text to that same builder, so the order is what
 * makes the SQL valid. The table aliases written in one clause are referenced in the others and
 * must stay in step.
 */
using System;
using System.Data.Common;
using FendaVia.Em2s.Data.Sql;
using static FendaVia.Em2s.ValidationHelper;
using static System.FormattableString;
using System.Diagnostics.CodeAnalysis;
using System.Data;

namespace FendaVia.Em2s.TimeSeries.Sql
{
    /// <summary>
    /// Instances are created only inside Build, through the private constructor, and are disposed
    /// when Build returns.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class InfluxForecastDataSamplesDeleteSqlQueryBuilder : IDisposable
    {
        /// <summary>
        /// Written into TOP ( ) as a literal, not as a parameter. Each execution of the command
        /// therefore deletes at most 10000 sample rows.
        /// </summary>
        private const int BlockSizeDeletionParameter = 10000;
        /// <summary>
        /// This and the following parameter names must be unique within one command, because each
        /// becomes a separate command parameter.
        /// </summary>
        private const string DeletionTimeParameterName = "deletionTime";
        private const string ForecastTimeParameterName = "forecastTime";
        private const string DataContainerIdColumnName = "DataContainerId";
        private const string DataContainerIdParameterName = "dataContainerId";
        private const string ForecastIdColumnName = "ForecastId";
        private const string InstanceIdColumnName = "InstanceId";
        private const string IdColumnName = "Id";
        private const string TimeColumnName = "time";
        private const string TimeSeriesIdColumnName = "TimeSeriesId";
        private const string TimeSeriesForecastDoubleTableName = "TimeSeriesForecastDouble";
        /// <summary>
        /// The aliases TSFD, TSFDSD and TSI are written by the join and where clauses. Renaming one
        /// requires every clause that uses it to change as well.
        /// </summary>
        private const string TimeSeriesForecastDoubleTableAlias = "TSFD";
        private const string TimeSeriesForecastDataSampleDoubleTableName = "TimeSeriesForecastDataSampleDouble";
        private const string TimeSeriesForecastDataSampleDoubleTableAlias = "TSFDSD";
        private const string TimeSeriesInstanceTableName = "TimeSeriesInstance";
        private const string TimeSeriesInstanceAlias = "TSI";

        /// <summary>
        /// Nullable because Dispose clears it. The builder methods dereference it with ! and assume
        /// Dispose has not yet run.
        /// </summary>
        private SqlCommandBuilder? commandBuilder;

        private InfluxForecastDataSamplesDeleteSqlQueryBuilder(DbProviderFactory provider)
        {
            IsNotNull(provider);
            this.commandBuilder = new SqlCommandBuilder(provider);
        }

        /// <summary>
        /// Each call yields a new command for exactly one data container. A caller that has several
        /// containers builds and runs one command per container.
        /// </summary>
        internal static DbCommand Build(
            DbProviderFactory provider,
            Guid timeSeriesId,
            int timeSeriesDataContainerId,
            ForecastSamplesDeletionCriteria criteria)
        {
            IsNotNull(provider);

            // The using disposes the builder when Build exits, which is after the command has been
            // built below.
            using var builder = new InfluxForecastDataSamplesDeleteSqlQueryBuilder(provider);

            builder.BuildDeleteClause();
            builder.BuildFromClause();
            builder.BuildInnerJoinClause();
            builder.BuildWhereClause(timeSeriesId, timeSeriesDataContainerId, criteria);

            // commandBuilder is still set at this point, because Dispose runs only when the method
            // exits.
            return builder.commandBuilder!.Build();
        }

        public void Dispose()
        {
            this.commandBuilder?.Dispose();
            // Clearing the field makes a second Dispose call do nothing.
            this.commandBuilder = null;
        }

        private void BuildDeleteClause()
        {
            // Deleting through the sample alias removes rows only from the sample table. The
            // joined forecast and instance rows are used for filtering and are left in place.
            this.commandBuilder!.WriteKeyword("DELETE");
            this.commandBuilder.WriteKeyword("TOP");

            this.commandBuilder.WriteOpenParenthesis();
            this.commandBuilder.Write(BlockSizeDeletionParameter);
            this.commandBuilder.WriteCloseParenthesis();

            this.commandBuilder.WriteSpace();
            this.commandBuilder.Write(TimeSeriesForecastDataSampleDoubleTableAlias);

            this.commandBuilder.WriteLine();
        }

        private void BuildFromClause()
        {
            this.commandBuilder!.WriteKeyword("FROM");
            this.commandBuilder.WriteTable(
                TimeSeriesForecastDataSampleDoubleTableName,
                TimeSeriesForecastDataSampleDoubleTableAlias);
            this.commandBuilder.WriteLine();
        }

        /// <summary>
        /// Sample rows reach their forecast through TSFD.Id = TSFDSD.ForecastId, and the forecast
        /// reaches its instance through TSFD.InstanceId = TSI.Id. Both joins are needed because the
        /// WHERE clause filters on forecast time in TSFD and on container and time series in TSI.
        /// </summary>
        private void BuildInnerJoinClause()
        {
            this.commandBuilder!.WriteKeyword("INNER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.WriteTable(TimeSeriesForecastDoubleTableName, TimeSeriesForecastDoubleTableAlias);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Indent();

            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteColumn(IdColumnName, TimeSeriesForecastDoubleTableAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(ForecastIdColumnName, TimeSeriesForecastDataSampleDoubleTableAlias);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();

            this.commandBuilder.WriteKeyword("INNER");
            this.commandBuilder.WriteKeyword("JOIN");
            this.commandBuilder.WriteTable(TimeSeriesInstanceTableName, TimeSeriesInstanceAlias);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Indent();

            this.commandBuilder.WriteKeyword("ON");
            this.commandBuilder.WriteColumn(InstanceIdColumnName, TimeSeriesForecastDoubleTableAlias);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.WriteColumn(IdColumnName, TimeSeriesInstanceAlias);
            this.commandBuilder.WriteLine();

            this.commandBuilder.Unindent();
        }

        /// <summary>
        /// The four conditions are joined with AND, so a sample row is deleted only when all of
        /// them hold.
        /// </summary>
        private void BuildWhereClause(Guid timeSeriesId, int dataContainerId, ForecastSamplesDeletionCriteria criteria)
        {
            this.commandBuilder!.WriteKeyword("WHERE");

            this.commandBuilder.WriteColumn(DataContainerIdColumnName, TimeSeriesInstanceAlias);
            this.commandBuilder.WriteOperator("=");
            // Typed as Int32 to match the int container id taken by Build.
            this.commandBuilder.WriteParameter(
                DataContainerIdParameterName,
                DbType.Int32,
                dataContainerId);
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(TimeColumnName, TimeSeriesForecastDoubleTableAlias);
            this.commandBuilder.WriteOperator("=");
            // Equality on the forecast's own time column selects only forecasts issued at exactly
            // criteria.ForecastTime.
            this.commandBuilder.WriteParameter(
                ForecastTimeParameterName,
                DbType.DateTime2,
                criteria.ForecastTime);
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(TimeSeriesIdColumnName, TimeSeriesInstanceAlias);
            this.commandBuilder.WriteOperator("=");
            // The parameter reuses the column-name constant TimeSeriesId as its name. That name
            // does not clash with the other three parameter names.
            this.commandBuilder.WriteParameter(
                TimeSeriesIdColumnName,
                DbType.Guid,
                timeSeriesId);
            this.commandBuilder.WriteLine();

            this.commandBuilder.WriteOperator("AND");
            this.commandBuilder.WriteColumn(TimeColumnName, TimeSeriesForecastDataSampleDoubleTableAlias);
            // The comparison is inclusive. With DeletionTime 12:00, a sample at 12:00 or 12:30 is
            // deleted, while one at 11:59 is kept.
            this.commandBuilder.WriteOperator(">=");
            this.commandBuilder.WriteParameter(
                DeletionTimeParameterName,
                DbType.DateTime2,
                criteria.DeletionTime);
            this.commandBuilder.WriteLine();
        }
    }
}
