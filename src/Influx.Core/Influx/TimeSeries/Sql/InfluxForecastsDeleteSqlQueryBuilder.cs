/*
 * Builds a parameterized DELETE command that removes a single row from a caller-named forecast
 * table per execution. It joins that table to TimeSeriesInstance so it can filter by a set of data
 * containers, by a time condition and by the time series id. Build creates a private instance that
 * owns a SqlCommandBuilder and writes the DELETE, FROM, INNER JOIN and WHERE clauses in that order
 * into the same builder. It then returns the finished command.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using FendaVia.Em2s.Data.Sql;
using static FendaVia.Em2s.ValidationHelper;
using static System.FormattableString;
using System.Diagnostics.CodeAnalysis;
using System.Data;

namespace FendaVia.Em2s.TimeSeries.Sql;

/// <summary>
/// Instances are created only inside Build and are disposed when it returns.
/// </summary>
public sealed class InfluxForecastsDeleteSqlQueryBuilder : IDisposable
{
    
    private const string DeletionTimeParameterName = "deletionTime";
    private const string DataContainerIdColumnName = "DataContainerId";
    private const string DataContainerIdParameterName = "dataContainerId";
    private const string InstanceIdColumnName = "InstanceId";
    private const string IdColumnName = "Id";
    private const string TimeColumnName = "time";
    private const string TimeSeriesIdColumnName = "TimeSeriesId";
    private const string TimeSeriesForecastTableAlias = "TSF";
    private const string TimeSeriesInstanceTableName = "TimeSeriesInstance";
    private const string TimeSeriesInstanceAlias = "TSI";

    private SqlCommandBuilder? commandBuilder;

    private InfluxForecastsDeleteSqlQueryBuilder(DbProviderFactory provider)
    {
        IsNotNull(provider);

        this.commandBuilder = new SqlCommandBuilder(provider);
    }

    /// <summary>
    /// Only provider and dataContainersId are checked here. The caller must pass a non-null
    /// deletionCriteria and timeSeriesBase, and a tableName that names a table holding the time and
    /// InstanceId columns.
    /// </summary>
    public static DbCommand Build(
        DbProviderFactory provider,
        string tableName,
        ForecastDeletionCriteria deletionCriteria,
        TimeSeriesBase timeSeriesBase,
        IEnumerable<int> dataContainersId)
    {
        IsNotNull(provider);
        IsNotNull(dataContainersId);

        using var builder = new InfluxForecastsDeleteSqlQueryBuilder(provider);

        builder.BuildDeleteClause();
        builder.BuildFromClause(tableName);
        builder.BuildInnerJoinClause();
        builder.BuildWhereClause(deletionCriteria, timeSeriesBase, dataContainersId);

        return builder.commandBuilder!.Build();
    }

    public void Dispose()
    {
        commandBuilder?.Dispose();
        commandBuilder = null;
    }

    private void BuildDeleteClause()
    {
        this.commandBuilder!.WriteKeyword("DELETE");
        this.commandBuilder.WriteKeyword("TOP");

        this.commandBuilder.WriteOpenParenthesis();
        // TOP (1) limits each execution to removing at most one forecast row, even when several
        // rows match.
        this.commandBuilder.Write(1);
        this.commandBuilder.WriteCloseParenthesis();

        this.commandBuilder.WriteSpace();
        this.commandBuilder.Write(TimeSeriesForecastTableAlias);

        this.commandBuilder.WriteLine();
    }

    private void BuildFromClause(string tableName)
    {
        this.commandBuilder!.WriteKeyword("FROM");
        // The table name is written as an identifier, not a parameter. For example, it can be
        // TimeSeriesForecastDouble as produced by InfluxTimeSeriesForecastTableDescription.
        this.commandBuilder.WriteTable(tableName, TimeSeriesForecastTableAlias);
        this.commandBuilder.WriteLine();
    }

    private void BuildInnerJoinClause()
    {
        this.commandBuilder!.WriteKeyword("INNER");
        this.commandBuilder.WriteKeyword("JOIN");
        this.commandBuilder.WriteTable(TimeSeriesInstanceTableName, TimeSeriesInstanceAlias);
        this.commandBuilder.WriteLine();

        this.commandBuilder.Indent();

        this.commandBuilder.WriteKeyword("ON");
        this.commandBuilder.WriteColumn(InstanceIdColumnName, TimeSeriesForecastTableAlias);
        this.commandBuilder.WriteOperator("=");
        this.commandBuilder.WriteColumn(IdColumnName, TimeSeriesInstanceAlias);
        this.commandBuilder.WriteLine();

        this.commandBuilder.Unindent();
    }

    private void BuildWhereClause(
        ForecastDeletionCriteria deletionCriteria,
        TimeSeriesBase timeSeriesBase,
        IEnumerable<int> dataContainersId)
    {
        // The ids are materialized once, so Count and indexing do not enumerate the caller's
        // sequence again.
        var dataContainerIds = dataContainersId.ToList();

        this.commandBuilder!.WriteKeyword("WHERE");

        // With no container ids the filter becomes 1 = 0. That keeps the SQL valid without an
        // empty IN list, and the command matches no rows.
        if (dataContainerIds.Count == 0)
        {
            this.commandBuilder.Write(1);
            this.commandBuilder.WriteOperator("=");
            this.commandBuilder.Write(0);
        }
        else
        {
            this.commandBuilder.WriteColumn(DataContainerIdColumnName, TimeSeriesInstanceAlias);
            this.commandBuilder.WriteKeyword("IN");
            this.commandBuilder.WriteOpenParenthesis();
            // A separator goes before every id except the first. For ids [5, 9] this writes
            // parameters dataContainerId0 = 5 and dataContainerId1 = 9. Duplicate ids still get
            // distinct parameter names.
            for (var i = 0; i < dataContainerIds.Count; i++)
            {
                if (i > 0)
                {
                    this.commandBuilder.WriteColumnSeparator();
                    this.commandBuilder.WriteSpace();
                }

                // Invariant formats the index without culture-specific digits, so parameter names
                // stay stable.
                this.commandBuilder.WriteParameter(
                    Invariant($"{DataContainerIdParameterName}{i}"),
                    DbType.Int32,
                    dataContainerIds[i]);
            }
            this.commandBuilder.WriteCloseParenthesis();
        }
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteOperator("AND");
        this.commandBuilder.WriteColumn(TimeColumnName, TimeSeriesForecastTableAlias);
        
        // Single yields =, which matches only rows at exactly DeletionTime. Any other query type
        // yields <=, which also matches earlier rows. With DeletionTime 12:00, a row at 11:00
        // matches only in the second case.
        this.commandBuilder.WriteOperator(deletionCriteria.DeletionTimeQueryType == ForecastDeletionCriteriaTimeQueryType.Single ? "=" : "<=");
        this.commandBuilder.WriteParameter(
            DeletionTimeParameterName,
            DbType.DateTime2,
            deletionCriteria.DeletionTime);
        this.commandBuilder.WriteLine();

        this.commandBuilder.WriteOperator("AND");
        this.commandBuilder.WriteColumn(TimeSeriesIdColumnName, TimeSeriesInstanceAlias);
        this.commandBuilder.WriteOperator("=");
        // The id comes from timeSeriesBase.Id and is passed as a Guid parameter.
        this.commandBuilder.WriteParameter(
            TimeSeriesIdColumnName,
            DbType.Guid,
            timeSeriesBase.Id);
        this.commandBuilder.WriteLine();
    }
}
