using System.Net;
using System.Net.Sockets;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration.Options;
using FendaVia.Em2s.Metadata;
using FendaVia.Influx.Example;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaVia.Influx.Tests
{
    /// <summary>Starts the module the way the example does, on a configuration file.</summary>
    internal static class ModuleHostRun
    {
        /// <summary>
        /// Built once per test run, so all tests share one port and one database directory.
        /// </summary>
        private static readonly Lazy<IConfiguration> TestSettings = new Lazy<IConfiguration>(CreateSettings);

        /// <summary>The model's known types (those a configuration file is saved with), from a host started once a run with no configuration.</summary>
        private static readonly Lazy<Task<IReadOnlyList<Type>>> KnownTypes = new Lazy<Task<IReadOnlyList<Type>>>(GetKnownTypesAsync);

        /// <summary>
        /// The configuration copied next to the test assembly.
        /// </summary>
        public static string ShippedConfiguration => Path.Combine(AppContext.BaseDirectory, "Configuration.xml");

        /// <summary>The example's settings, with the SQL Server replacement on a free port and a fresh database for this run.</summary>
        public static IConfiguration Settings => TestSettings.Value;

        public static async Task<ModuleHost> StartAsync(string configurationFile, Action<string> log = null)
        {
            // With no log given, log lines are discarded.
            var host = new ModuleHost(Settings, log ?? (_ => { }));
            await host.StartAsync(configurationFile);
            return host;
        }

        /// <summary>Starts the module on a configuration file holding the entities.</summary>
        public static Task<ModuleHost> StartOnAsync(params EntityBase[] entities) => StartOnAsync(Settings, entities);

        /// <summary>Starts the module, with <paramref name="settings"/>, on a configuration file holding the entities (deleted once loaded).</summary>
        public static async Task<ModuleHost> StartOnAsync(IConfiguration settings, params EntityBase[] entities)
        {
            string file = await SaveConfigurationAsync(entities);
            try
            {
                var host = new ModuleHost(settings, _ => { });
                await host.StartAsync(file);
                return host;
            }
            finally
            {
                // The file is deleted whether or not the start succeeds. Once StartAsync returns,
                // the file has been loaded.
                File.Delete(file);
            }
        }

        /// <summary>A new temporary configuration file holding the entities (saved with the model's known types).</summary>
        public static async Task<string> SaveConfigurationAsync(params EntityBase[] entities)
        {
            // GetTempFileName creates an empty file that Save then fills.
            string file = Path.GetTempFileName();
            // The first call starts and closes a whole host to learn the known types. The Lazy
            // keeps that task, so a failure repeats for every later call.
            ConfigurationFile.Save(new ConfigurationFileOptions { FilePath = file, KnownTypes = (await KnownTypes.Value).ToList() }, entities);
            return file;
        }

        /// <summary>A loopback port nothing listens on.</summary>
        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. Stopping the listener releases the port for
            // whoever binds it next.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Asks <paramref name="done"/> every 100 ms until it is true, for <paramref name="timeout"/> at most (30 s by default); tells whether it became true.</summary>
        public static Task<bool> WaitUntilAsync(Func<bool> done, TimeSpan? timeout = null) => WaitUntilAsync(() => Task.FromResult(done()), timeout);

        /// <summary>Calls <paramref name="read"/> until it gives a result (not null), for 30 s at most, then throws a <see cref="TimeoutException"/>.</summary>
        public static Task<T> PollAsync<T>(Func<T> read) where T : class => PollAsync(() => Task.FromResult(read()));

        /// <inheritdoc cref="PollAsync{T}(Func{T})"/>
        public static async Task<T> PollAsync<T>(Func<Task<T>> read) where T : class
        {
            T result = null;
            // The closure keeps the last value read, which is returned once it is non-null.
            return await WaitUntilAsync(async () => (result = await read()) != null) ? result : throw new TimeoutException();
        }

        private static async Task<bool> WaitUntilAsync(Func<Task<bool>> done, TimeSpan? timeout = null)
        {
            // The condition is checked before each 100 ms delay. A timeout of zero or less returns
            // false without checking.
            for (DateTime end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30)); DateTime.UtcNow < end; await Task.Delay(100))
            {
                if (await done())
                {
                    return true;
                }
            }
            return false;
        }

        private static async Task<IReadOnlyList<Type>> GetKnownTypesAsync()
        {
            // A host started with no configuration file, used only to read the model metadata.
            ModuleHost host = await StartAsync(null);
            try
            {
                return ConfigurationFile.GetKnownTypes(host.ServiceProvider.GetRequiredService<IModelMetadata>()).ToList();
            }
            finally
            {
                host.Close();
            }
        }

        private static IConfiguration CreateSettings()
        {
            // appsettings.json must be in the output directory, or Build throws.
            IConfiguration example = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            string port = FreePort().ToString();
            var overrides = new Dictionary<string, string>
            {
                ["SqlServerReplacement:Port"] = port,
                ["SqlServerReplacement:DatabaseDirectory"] = Directory.CreateTempSubdirectory("influx-tests-").FullName,
            };
            foreach (IConfigurationSection connectionString in example.GetSection("ConnectionStrings").GetChildren())
            {
                // Only the example port written as ",port;" is replaced. A connection string with
                // "…,P;…" becomes "…,N;…" for the new port N; any other form is kept unchanged.
                overrides[connectionString.Path] = connectionString.Value.Replace("," + example["SqlServerReplacement:Port"] + ";", "," + port + ";");
            }
            // Added after the JSON so that the overrides win.
            return new ConfigurationBuilder().AddConfiguration(example).AddInMemoryCollection(overrides).Build();
        }
    }
}
