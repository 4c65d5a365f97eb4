using System.Net;
using System.Net.Sockets;
using FendaVia.Influx.Example;
using Microsoft.Extensions.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaVia.Influx.Tests
{
    /// <summary>Starts the module the way the example does, on a configuration file.</summary>
    internal static class ModuleHostRun
    {
        private static readonly Lazy<IConfiguration> TestSettings = new Lazy<IConfiguration>(CreateSettings);

        public static string ShippedConfiguration => Path.Combine(AppContext.BaseDirectory, "Configuration.xml");

        /// <summary>The example's settings, with the SQL Server replacement on a free port and a fresh database for this run.</summary>
        public static IConfiguration Settings => TestSettings.Value;

        public static async Task<ModuleHost> StartAsync(string configurationFile, Action<string> log = null)
        {
            var host = new ModuleHost(Settings, log ?? (_ => { }));
            await host.StartAsync(configurationFile);
            return host;
        }

        private static IConfiguration CreateSettings()
        {
            IConfiguration example = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            var overrides = new Dictionary<string, string>
            {
                ["SqlServerReplacement:Port"] = port,
                ["SqlServerReplacement:DatabaseDirectory"] = Directory.CreateTempSubdirectory("influx-tests-").FullName,
            };
            foreach (IConfigurationSection connectionString in example.GetSection("ConnectionStrings").GetChildren())
            {
                overrides[connectionString.Path] = connectionString.Value.Replace("," + example["SqlServerReplacement:Port"] + ";", "," + port + ";");
            }
            return new ConfigurationBuilder().AddConfiguration(example).AddInMemoryCollection(overrides).Build();
        }
    }
}
