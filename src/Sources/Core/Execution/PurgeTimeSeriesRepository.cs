/*
 * Runs purge deletions against the SQL Server store named by the DefaultEm2sRepository connection
 * string. Both public methods delete in batches, re-running a command until it reports zero
 * affected rows, with a command timeout of half the connection timeout but at least 10 seconds.
 * PurgeDataContainer clears all sample and forecast tables for one data container. Purge executes
 * the command chains built from a PurgeRequest, stops a chain at its first failing command and
 * throws once the caller's shared error counter exceeds the cap.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;

[ExcludeFromCodeCoverage]
public class PurgeTimeSeriesRepository : IPurgeTimeSeriesRepository
{
    /// <summary>
    /// The check is strictly greater than, so the sixth counted error throws.
    /// </summary>
    private const int MaxErrorsCount = 5;
    /// <summary>
    /// Batch size has been divided by 10 wrt the nominal value 2000 recommended.
    /// Because of the quantity of data to delete in our case.
    /// See https://www.sqlshack.com/a-performance-tuning-case-study-on-deleting-large-table-using-batch-size/
    /// </summary>
    private const int BlockSizeDeletionParameter = 200;

    private readonly string connectionString;

    public PurgeTimeSeriesRepository()
    {
        // Read once at construction; each call then opens its own connection with this string.
        connectionString = SqlConfiguration.GetConnectionString("DefaultEm2sRepository", InfluxEnvironment.ConfigurationRoot);
    }

    public void PurgeDataContainer(TimeSeriesDataContainer dataContainer, CancellationToken token = default)
    {
        using var connection = new SqlConnection(connectionString);
        // ReSharper disable once StringLiteralTypo
        var tableNames = new[]
        {
            "TimeSeriesDataSampleDouble",
            "TimeSeriesDataSampleBinary",
            "TimeSeriesDataSampleHistoryDouble",
            "TimeSeriesDataSampleHistoryBinary",

            "TimeSeriesForecastDouble",
            "TimeSeriesForecastBinary",
            "TimeSeriesForecastDataSampleHistoryBinary",
            "TimeSeriesForecastDataSampleHistoryDouble",
        };
        connection.Open();
        foreach (var tableName in tableNames)
        {
            var sqlBuilder = new StringBuilder();
            // Each statement removes at most 200 matching rows, joined through TimeSeriesInstance
            // by data container; the loop below repeats it until nothing is left.
            sqlBuilder.Append($"DELETE TOP ({BlockSizeDeletionParameter}) TSD FROM {tableName} TSD INNER JOIN TimeSeriesInstance TSI ON TSD.InstanceId = TSI.Id");
            sqlBuilder.Append(" WHERE TSI.DataContainerId = @DataContainerId");
            using var command = new SqlCommand(sqlBuilder.ToString(), connection);
            // Integer division: a 15 second connection timeout gives 7, raised to the 10 second
            // floor; 30 gives 15.
            var halvedTimeOut = Convert.ToInt32(connection.ConnectionTimeout / 2);
            var commandTimeout = Math.Max(halvedTimeOut, 10);
            command.CommandTimeout = commandTimeout;
            // The parameter is added once and the same command is re-executed for every batch of
            // this table.
            command.Parameters.Add(new SqlParameter("DataContainerId", dataContainer.Id));
            int deletedRowCount;
            do
            {
                // Cancellation is only checked between batches; a running statement is not
                // interrupted.
                token.ThrowIfCancellationRequested();
                deletedRowCount = command.ExecuteNonQuery();
            } while (deletedRowCount > 0);
        }
    }

    public List<PurgeExecutionResult> Purge(PurgeRequest purgeRequest, IInfluxTaskExecutionContext context, ILogger logger, ref int purgeExecutionErrorsCount)
    {
        var purgeExecutionResults = new List<PurgeExecutionResult>();
        // Chains are built from the unrounded current time; each chain's commands run in array
        // order.
        List<PurgeSqlInfoChain> purgeSqlInfoChains = purgeRequest.PurgeActionsByTable.GetSqlCommands(purgeRequest.DataContainerIdsToIgnore, context.CurrentTime);
        using (var connection = new SqlConnection(this.connectionString))
        {
            connection.Open();
            logger.LogTrace("[Purge] {purgeType} ongoing...", purgeRequest.PurgeActionsByTable.Type);
            // foreach chain execute it until failure
            foreach (PurgeSqlInfoChain purgeSqlInfoChain in purgeSqlInfoChains)
            {
                var errorEncountered = false;

                for (int purgeSqlInfoIndex = 0; purgeSqlInfoIndex < purgeSqlInfoChain.OrderedPurgeSqlInfo.Length; purgeSqlInfoIndex++)
                {
                    // After a failure the remaining commands of this chain are skipped, but the
                    // next chain still runs.
                    if (errorEncountered) break;
                    PurgeSqlCommand commandInfo = purgeSqlInfoChain.OrderedPurgeSqlInfo[purgeSqlInfoIndex];

                    PurgeExecutionResult purgeExecutionResult = Execute(commandInfo, connection, purgeRequest.PurgeActionsByTable.Type, purgeSqlInfoIndex, logger, context.CancellationToken);
                    logger.LogTrace("[Purge] Deleted '{purgeCount}' row(s) for '{purgeType} sql command {commandIndex}'", purgeExecutionResult.PurgedCount, purgeRequest.PurgeActionsByTable.Type, purgeSqlInfoIndex);
                    purgeExecutionResults.Add(purgeExecutionResult);

                    errorEncountered = purgeExecutionResult.Error;
                    if (errorEncountered) purgeExecutionErrorsCount++;
                    // Checked after every command, so the exception can end the run mid-chain, and
                    // the caller then receives none of the results collected so far.
                    ValidateMaxErrorCount(purgeExecutionErrorsCount);
                }
            }
        }

        return purgeExecutionResults;
    }

    /// <summary>
    /// Repeats the command until a run deletes zero rows, summing affected counts. A SQL failure is
    /// caught and returned as an error result carrying the rows deleted before it. A cancellation
    /// is thrown outside the try and propagates.
    /// </summary>
    private PurgeExecutionResult Execute(PurgeSqlCommand command, SqlConnection connection, string purgeType, int commandIndexInChain, ILogger logger, CancellationToken cancellationToken)
    {
        var purgeCount = 0;
        int deletedRowCount = 0;
        using var cmd = new SqlCommand(command.SqlCommandText, connection);
        var halvedTimeOut = Convert.ToInt32(connection.ConnectionTimeout / 2);
        var commandTimeout = Math.Max(halvedTimeOut, 10);
        cmd.CommandTimeout = commandTimeout;

        do
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                deletedRowCount = cmd.ExecuteNonQuery();
                // Running total across batches; for example, batches of 200, 200 and 37 rows, then
                // 0, return 437.
                purgeCount = purgeCount + deletedRowCount;
                logger.LogDebug("[Purge] purgeType : '{purgeType}', Query successfully executed.", purgeType);
            }
            catch (Exception exception)
            {
                logger.LogError("[Purge] purgeType : '{purgeType}', Query failed due to '{errorMessage}'.", purgeType, exception.Message);
                return new PurgeExecutionResult
                {
                    CommandIndex = commandIndexInChain,
                    PurgeType = purgeType,
                    PurgedCount = purgeCount,
                    Error = true,
                    ErrorMessage = exception.Message
                };

            }

        } while (deletedRowCount > 0);

        return new PurgeExecutionResult
        {
            CommandIndex = commandIndexInChain,
            PurgeType = purgeType,
            PurgedCount = purgeCount,
            Error = false
        };
    }

    private static void ValidateMaxErrorCount(int errorCount)
    {
        if (errorCount > MaxErrorsCount) throw new Exception($"[Purge] Purging has reached too many errors : {errorCount}.");
    }
}
