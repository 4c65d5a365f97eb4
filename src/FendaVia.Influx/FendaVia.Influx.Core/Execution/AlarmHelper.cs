/*
 * Reports alarm state and closes open alarms. PushNotification reads the current alarm samples
 * from an IAlarmManager and sends their total and unacknowledged counts on the "System" channel.
 * ClearAllAlarms bypasses the manager and ends a simulation's open samples with a direct SQL
 * update, using the connection string configured under AlarmRepository.
 */
using Microsoft.Data.SqlClient;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Data.Sql;

namespace FendaVia.Influx.Execution;

internal static class AlarmHelper
{
    private const string ConnectionStringName = "AlarmRepository";
    
    public static void PushNotification(IAlarmManager alarmManager, INotificationManager notificationManager)
    {
        // Example: three current samples, one of which has an AcknowledgeTime, give
        // ActiveAlarmsCount 3 and NonAcknoledgedAlarmsCount 2.
        var alarms = alarmManager.Get(new AlarmSampleQuery { Status = AlarmStatusFilter.Current});

        notificationManager.Notify("System", new AlarmNotification
        {
            ActiveAlarmsCount = alarms.Length,
            NonAcknoledgedAlarmsCount = alarms.Count(a => !a.AcknowledgeTime.HasValue)
        });
    }

    public static void ClearAllAlarms(int simulationId)
    {
        var connectionString = SqlConfiguration.GetConnectionString(ConnectionStringName, InfluxEnvironment.ConfigurationRoot);

        if (connectionString == null)
        {
            throw new InvalidOperationException(ExecutionResources.InvalidConnectionString.FormatCurrentCulture(ConnectionStringName));
        }

        // Only samples of this simulation that are still open and started before the shared
        // timestamp are closed; their EndTime becomes that timestamp.
        var queryString = @"update [em2s].[AlarmSample] set EndTime=@EndTime where EndTime is null and SimulationId=@SimulationId And StartTime<@EndTime";

        using var connection = new SqlConnection(connectionString);
        connection.Open();

        using var command = new SqlCommand();
        command.Connection = connection;
        command.CommandType = System.Data.CommandType.Text;
        command.CommandText = queryString;

        command.Parameters.Add(new SqlParameter("EndTime", DateTimeHelper.UtcNowInSeconds));
        command.Parameters.Add(new SqlParameter("SimulationId", simulationId));

        command.ExecuteNonQuery();
    }
}
