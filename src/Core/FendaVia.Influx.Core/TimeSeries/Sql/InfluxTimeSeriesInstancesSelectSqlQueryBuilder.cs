using FendaVia.Em2s.TimeSeries;
using System;
using System.Data;
using System.Data.Common;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Em2s.TimeSeries.Sql
{
  /// <summary>
  /// <see cref="InfluxTimeSeriesInstance"/> instances Sql query creation helper class
  /// </summary>
  internal sealed class InfluxTimeSeriesInstancesSelectSqlQueryBuilder : IDisposable
  {
    /// <summary>
    /// (instance) <see cref="TimeSeriesDataContainer"/> id command parameter name
    /// </summary>
    private const String DataContainerIdParameter = "dataContainerId";

    /// <summary>
    /// (instance) Query <see cref="TimeSeriesDataContainer"/>
    /// </summary>
    private readonly TimeSeriesDataContainer dataContainer;

    /// <summary>
    /// (instance) Query <see cref="SqlCommandBuilder"/>
    /// </summary>
    private SqlCommandBuilder commandBuilder;

    /// <summary>
    /// Initialize an <see cref="InfluxTimeSeriesInstancesSelectSqlQueryBuilder"/> instance
    /// </summary>
    /// <param name="provider"><see cref="DbProviderFactory"/></param>
    /// <param name="dataContainer">Query <see cref="TimeSeriesDataContainer"/></param>
    /// <exception cref="ArgumentNullException">Exception raised when an argument is null</exception>
    private InfluxTimeSeriesInstancesSelectSqlQueryBuilder(DbProviderFactory provider, TimeSeriesDataContainer dataContainer)
    {
      // The constructor is private, so instances exist only inside Build, which disposes them
      // after producing the command.
      ValidationHelper.IsNotNull(provider);
      ValidationHelper.IsNotNull(dataContainer);

      commandBuilder = new SqlCommandBuilder(provider);
      this.dataContainer = dataContainer;
    }

    /// <summary>
    /// Build a <see cref="DbCommand"/>
    /// </summary>
    /// <param name="provider"><see cref="DbProviderFactory"/></param>
    /// <param name="dataContainer">Query <see cref="TimeSeriesDataContainer"/></param>
    /// <returns><see cref="DbCommand}"/></returns>
    /// <exception cref="ArgumentNullException">Exception raised when an argument is null</exception>
    public static DbCommand Build(DbProviderFactory provider, TimeSeriesDataContainer dataContainer)
    {
      ValidationHelper.IsNotNull(provider);
      ValidationHelper.IsNotNull(dataContainer);

      // The clauses must be written in SELECT, FROM, WHERE order, because each one is appended to
      // the same builder in sequence.
      using (var instance = new InfluxTimeSeriesInstancesSelectSqlQueryBuilder(provider, dataContainer))
      {
        instance.BuildSelectClause();
        instance.BuildFromClause();
        instance.BuildWhereClause();

        // The command must be built inside the using block; Dispose nulls commandBuilder, so it
        // cannot be reached afterwards.
        return instance.commandBuilder.Build();
      }
    }

    /// <summary>
    /// Dispose method
    /// </summary>
    public void Dispose()
    {
      // Clearing the field makes a second Dispose call do nothing.
      if (commandBuilder != null)
      {
        commandBuilder.Dispose();
        commandBuilder = null;
      }
    }

    /// <summary>
    /// Build <see cref="DbCommand"/> Select clause
    /// </summary>
    private void BuildSelectClause()
    {
      commandBuilder.WriteKeyword("SELECT");
      commandBuilder.WriteLine();
      commandBuilder.Indent();

      // TimeSeriesId is selected first and Id second, matching TimeSeriesIdColumnindex 0 and
      // InstanceIdColumnindex 1 in the table description.
      commandBuilder.WriteColumn(InfluxTimeSeriesInstancesSqlTableDescription.Instance.TimeSeriesIdColumnName,
        InfluxTimeSeriesInstancesSqlTableDescription.Instance.Name);

      commandBuilder.WriteColumnSeparator();
      commandBuilder.WriteLine();

      commandBuilder.WriteColumn(InfluxTimeSeriesInstancesSqlTableDescription.Instance.InstanceIdColumnName,
        InfluxTimeSeriesInstancesSqlTableDescription.Instance.Name);

      commandBuilder.WriteLine();
    }

    /// <summary>
    /// Build <see cref="DbCommand"/> From clause
    /// </summary>
    private void BuildFromClause()
    {
      commandBuilder.WriteKeyword("FROM");
      commandBuilder.WriteLine();
      commandBuilder.Indent();

      commandBuilder.WriteTable(InfluxTimeSeriesInstancesSqlTableDescription.Instance.Name);
      // NOLOCK is a SQL Server table hint: the read takes no shared locks and can return rows from
      // uncommitted transactions.
      commandBuilder.WriteKeyword("WITH (NOLOCK)");

      commandBuilder.Unindent();
      commandBuilder.WriteLine();
    }

    /// <summary>
    /// Build <see cref="DbCommand"/> Where clause
    /// </summary>
    private void BuildWhereClause()
    {
      commandBuilder.WriteKeyword("WHERE");
      commandBuilder.WriteLine();
      commandBuilder.Indent();

      commandBuilder.WriteColumn(InfluxTimeSeriesInstancesSqlTableDescription.Instance.DataContainerIdColumnName,
        InfluxTimeSeriesInstancesSqlTableDescription.Instance.Name);

      commandBuilder.WriteOperator("=");
      // The container id is sent as an Int32 command parameter, not written into the SQL text.
      commandBuilder.WriteParameter(DataContainerIdParameter, DbType.Int32, dataContainer.Id);

      commandBuilder.Unindent();
      commandBuilder.WriteLine();
    }
  }
}
