/*
 * Holds process-wide application state as static properties: instance mode, configuration,
 * directory paths, the real-time flag and the parallelism limit. The static constructor fills in
 * defaults from the assembly location. InitializeConfiguration later overwrites them from the
 * loaded configuration, creates the data and temp directories, and traces system information. The
 * temporary-file helpers and GetParallelOptions read this shared state, so their results depend on
 * whether InitializeConfiguration has already run.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using FendaVia.Em2s;
using FendaVia.Em2s.Core.Common;
using FendaVia.Em2s.Data.Sql;
using FendaVia.Influx.ApplicationConfiguration;
using FendaVia.Influx.Execution;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace FendaVia.Influx
{
  public static class InfluxEnvironment
  {
    private static readonly TraceSource traceSource;

    /// <summary>
    /// These are the defaults used until InitializeConfiguration runs: Data and Data\Temp under the
    /// assembly folder, real-time mode on, and one degree of parallelism; none of these directories
    /// is created here.
    /// </summary>
    static InfluxEnvironment()
    {
      traceSource = Consts.CreateTraceSource();

      InstanceMode = ApplicationInstanceMode.None;
      ExecutingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      DataDirectory = Path.Combine(ExecutingDirectory, "Data");
      TempDirectory = Path.Combine(DataDirectory, "Temp");
      IsRealTimeMode = true;
      MaxDegreeOfParallelism = 1;
      NetShareDataDirectory = string.Format(@"\\{0}\Data", Environment.MachineName);
    }

    #region Get Properties

    public static ApplicationInstanceMode InstanceMode { get; private set; }

    public static InfluxApplicationConfiguration ApplicationConfiguration { get; private set; }

    public static IConfiguration ConfigurationRoot { get; private set; }

    public static string ExecutingDirectory { get; internal set; }

    public static string DataDirectory { get; internal set; }

    public static string NetShareDataDirectory { get; internal set; }

    public static string TempDirectory { get; internal set; }

    public static bool IsRealTimeMode { get; internal set; }

    public static int MaxDegreeOfParallelism { get; private set; }

    /// <summary>
    /// Returns ticks of the local wall clock (100-nanosecond units), not a monotonic counter, so
    /// the value can jump when the system clock or time zone changes.
    /// </summary>
    public static long TickCount => DateTime.Now.Ticks;

    public static TraceSource TraceSource => traceSource;

    #endregion Get Properties

    #region Temporary Files

    /// <summary>
    /// Return a InfluxEnvironment temporary file path in InfluxEnvironment temp directory (with unique name).
    /// </summary>
    public static string GetTemporaryFilePath()
    {
      // The temp directory is created on demand, because the static constructor only sets its path
      // and the directory may not exist yet.
      CreateTempDirectoryIfNotExists();

      return Path.Combine(TempDirectory, GetTemporaryFileName());
    }

    /// <summary>
    /// Return a InfluxEnvironment temporary filename in InfluxEnvironment temp directory (with unique name).
    /// </summary>
    public static string GetTemporaryFileName()
    {
      // Only the name is produced, from a fresh GUID plus ".tmp"; no file is created on disk.
      return Guid.NewGuid().ToString() + ".tmp";
    }

    /// <summary>
    /// Returns the InfluxEnvironment temporary directory (with unique name).
    /// </summary>
    public static string CreateTemporaryDirectory()
    {
      CreateTempDirectoryIfNotExists();

      // Each call makes a new GUID-named subfolder of TempDirectory and returns its full path;
      // nothing here deletes it afterwards.
      var temporaryDirectory = Path.Combine(TempDirectory, Guid.NewGuid().ToString());
      Directory.CreateDirectory(temporaryDirectory);

      return temporaryDirectory;
    }

    #endregion Temporary Files

    #region Checks

    public static void CheckDatabaseVersion(DbProviderFactory provider, string connectionString, object component)
    {
      ValidationHelper.IsNotNull(provider, null);
      ValidationHelper.IsNotNullOrWhiteSpace(connectionString, null);
      ValidationHelper.IsNotNull(component, null);

      // The check is delegated along with the fixed name "Influx"; the arguments are validated
      // first.
      SqlDatabase.CheckRequiredDatabaseVersion(provider, connectionString, component, "Influx");
    }

    #endregion Checks

    #region Executor

    public static ParallelOptions GetParallelOptions(InfluxExecutionSimulation simulation)
    {
      // Offline simulations always run with one degree of parallelism. Online ones use
      // MaxDegreeOfParallelism, which stays 1 until InitializeConfiguration computes it from the
      // processor count.
      if (!simulation.IsOnline)
      {
        return new ParallelOptions
        {
          MaxDegreeOfParallelism = 1,
        };
      }

      return new ParallelOptions
      {
        MaxDegreeOfParallelism = MaxDegreeOfParallelism,
      };
    }

    #endregion Executor

    #region Administration

    /// <summary>
    /// Call this at startup before anything relies on configuration. DisplaySystemInformation at
    /// the end reads ConfigurationRoot, ApplicationConfiguration and the directory properties, so
    /// the assignments must come before it.
    /// </summary>
    public static void InitializeConfiguration(ApplicationInstanceMode instanceMode, InfluxApplicationConfiguration influxConfiguration, IConfiguration configurationRoot)
    {
      // Set member value before method calls:
      var exeDirectory = !string.IsNullOrWhiteSpace(influxConfiguration.ExecutingDirectory) ? influxConfiguration.ExecutingDirectory : Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      // A relative data directory is resolved against the executing directory, e.g. "Data" with
      // C:\App becomes C:\App\Data; a rooted path is used as is.
      var dataDirectory = Path.IsPathRooted(influxConfiguration.DataDirectory) ? influxConfiguration.DataDirectory : Path.Combine(exeDirectory, influxConfiguration.DataDirectory);

      // Set member values:
      InstanceMode = instanceMode;
      ConfigurationRoot = configurationRoot;
      ApplicationConfiguration = influxConfiguration;
      ExecutingDirectory = exeDirectory;
      DataDirectory = dataDirectory;
      TempDirectory = Path.Combine(dataDirectory, "Temp");
      // Only Execution mode counts as real time; every other mode turns off the default of true.
      IsRealTimeMode = instanceMode == ApplicationInstanceMode.Execution;

      if (!Directory.Exists(DataDirectory))
      {
        Directory.CreateDirectory(DataDirectory);
      }

      if (!Directory.Exists(TempDirectory))
      {
        Directory.CreateDirectory(TempDirectory);
      }

      // Unlike the default \\machine\Data, the share name is prefixed with the configuration name
      // after GetValidStringForFileName, e.g. \\SRV1\ProdData if that call leaves "Prod"
      // unchanged.
      NetShareDataDirectory = string.Format(@"\\{0}\{1}Data", Environment.MachineName, influxConfiguration.Name.GetValidStringForFileName());
      // Uses half the processors, rounded up, when there are more than two: 8 cores give 4 and 5
      // give ceil(2.5) = 3, while one or two cores give 1.
      MaxDegreeOfParallelism = Environment.ProcessorCount > 2 ? (int)Math.Ceiling(Environment.ProcessorCount / 2.0) : 1;

      DisplaySystemInformation();
    }

    #endregion Administration

    #region Utilities

    private static void CreateTempDirectoryIfNotExists()
    {
      if (!Directory.Exists(TempDirectory))
      {
        Directory.CreateDirectory(TempDirectory);
      }
    }

    private static void DisplaySystemInformation()
    {
      // Single throws unless the assembly carries exactly one informational version attribute.
      var version = typeof(InfluxEnvironment).Assembly.GetCustomAttributes(false)
                                                      .OfType<AssemblyInformationalVersionAttribute>()
                                                      .Single();
      TraceSource.TraceInformation(ServiceResources.SystemInfoAssemblyVersion.FormatCurrentCulture(version.InformationalVersion));
      TraceSource.TraceInformation(ServiceResources.SystemInformation.FormatCurrentCulture(Environment.OSVersion.VersionString, Environment.ProcessorCount));
      TraceSource.TraceInformation(ServiceResources.SystemInformationCompute.FormatCurrentCulture(MaxDegreeOfParallelism));
      TraceSource.TraceInformation(ServiceResources.SystemInformationDataDirectory.FormatCurrentCulture(DataDirectory));
      TraceSource.TraceInformation(ServiceResources.SystemInformationSetShareDataDirectory.FormatCurrentCulture(NetShareDataDirectory));

      // Only the server and database are traced, so other parts of the connection string, such as
      // credentials, do not reach the log.
      var connectionString = new SqlConnectionStringBuilder(SqlConfiguration.GetConnectionStringWithDefaultFallback(ConfigurationRoot, "Default"));
      TraceSource.TraceInformation("Using SQL connection : Server=" + connectionString.DataSource + ", Database=" + connectionString.InitialCatalog);
      TraceSource.TraceInformation(ServiceResources.SystemInformationPresentTimeOffsetLimit.FormatCurrentCulture(ApplicationConfiguration.ExecutionInstance.ComputeDispatcherOptions.PresentTimeOffsetLimit));

      // Disabled schedulers are reported at error level, so the message shows up even in traces
      // filtered to errors.
      if (ApplicationConfiguration.ExecutionInstance.DisableSchedulers)
      {
        TraceSource.TraceError(ServiceResources.SystemInformationSchedulerDisabled);
      }
    }

    #endregion Utilities
  }
}
