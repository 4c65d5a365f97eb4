// Stand-in for SQL Server: a loopback TDS endpoint (the SQL Server wire protocol, TDS 7.4) that
// Microsoft.Data.SqlClient and EF Core connect to, handing the statements to SQLite (Microsoft.Data.Sqlite).
// Each database is a SQLite file created from the T-SQL schema files the first time a login names it.
using System.Net;
using System.Net.Sockets;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>A SQL Server replacement listening on 127.0.0.1, its databases SQLite files in one directory.</summary>
    public sealed class SqlServerReplacement : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string directory;
        private readonly IReadOnlyList<string> schemaFiles;
        private readonly Action<string> log;
        private readonly Dictionary<string, SqlDatabase> databases = new Dictionary<string, SqlDatabase>(StringComparer.OrdinalIgnoreCase);
        private readonly List<TdsConnection> connections = new List<TdsConnection>();
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private int nextSpid = 51;

        private SqlServerReplacement(string directory, int port, IReadOnlyList<string> schemaFiles, Action<string> log)
        {
            this.directory = directory;
            this.schemaFiles = schemaFiles ?? Array.Empty<string>();
            this.log = log;
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>The port listened on.</summary>
        public int Port { get; private set; }

        /// <summary>
        /// Starts listening on 127.0.0.1:<paramref name="port"/> (0 = a free port). Databases live in
        /// <paramref name="databaseDirectory"/> as &lt;DatabaseName&gt;.sqlite (the Database= of the connection string); a
        /// database file that doesn't exist yet is created by running the T-SQL schema files in order. <paramref name="log"/>
        /// gets one line per start and per error (may be null).
        /// </summary>
        public static SqlServerReplacement Start(string databaseDirectory, int port, IReadOnlyList<string> schemaFiles, Action<string> log = null)
        {
            Directory.CreateDirectory(databaseDirectory);
            var server = new SqlServerReplacement(Path.GetFullPath(databaseDirectory), port, schemaFiles, log);
            server.listener.Start();
            server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            new Thread(server.Accept) { IsBackground = true, Name = "TDS listener" }.Start();
            server.Log($"SQL Server replacement listening on 127.0.0.1:{server.Port} (databases in {server.directory})");
            return server;
        }

        /// <summary>Stops listening and closes the sessions.</summary>
        public void Dispose()
        {
            stopping.Cancel();
            listener.Stop();
            TdsConnection[] open;
            lock (connections)
            {
                open = connections.ToArray();
            }
            foreach (TdsConnection connection in open)
            {
                connection.Dispose();
            }
            foreach (TdsConnection connection in open)
            {
                connection.Worker.Join(TimeSpan.FromSeconds(5));
            }
        }

        internal void Log(string line) => log?.Invoke(line);

        /// <summary>The database of that name, its file created from the schema files when missing.</summary>
        internal SqlDatabase OpenDatabase(string name)
        {
            lock (databases)
            {
                if (databases.TryGetValue(name, out SqlDatabase database))
                {
                    return database;
                }
                if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new SqlServerError(4060, $"Cannot open database \"{name}\" requested by the login.");
                }
                string path = Path.Combine(directory, name + ".sqlite");
                if (!File.Exists(path))
                {
                    Create(name, path);
                }
                database = new SqlDatabase(name, path);
                using (var session = new SqlSession(database))
                {
                    database.Load(session.Connection);
                }
                databases[name] = database;
                return database;
            }
        }

        /// <summary>Creates the database file from the schema files (into a side file renamed when complete).</summary>
        private void Create(string name, string path)
        {
            string creating = path + ".creating";
            DeleteFiles(creating);
            string file = null;
            try
            {
                using (var session = new SqlSession(new SqlDatabase(name, creating)))
                {
                    session.Exec("PRAGMA journal_mode = WAL");
                    SqlDatabase.CreateCatalog(session.Connection);
                    session.Begin();
                    foreach (string schemaFile in schemaFiles)
                    {
                        file = schemaFile;
                        foreach (string batch in TsqlTranslator.SplitGo(File.ReadAllText(schemaFile)))
                        {
                            session.Execute(batch, null, _ => { });
                        }
                    }
                    session.Commit();
                }
                File.Move(creating, path);
                Log($"Database {name} created in {path} from {string.Join(", ", schemaFiles.Select(Path.GetFileName))}");
            }
            catch (Exception e) when (e is SqlServerError or IOException or UnauthorizedAccessException)
            {
                DeleteFiles(creating);
                Log($"Database {name} could not be created ({file}): {e.Message}");
                throw new SqlServerError(4060, $"Cannot open database \"{name}\": creating it from {Path.GetFileName(file)} failed: {e.Message}");
            }
        }

        private static void DeleteFiles(string path)
        {
            foreach (string suffix in new[] { string.Empty, "-wal", "-shm" })
            {
                File.Delete(path + suffix);
            }
        }

        private void Accept()
        {
            try
            {
                while (!stopping.IsCancellationRequested)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    var connection = new TdsConnection(this, client, (ushort)Interlocked.Increment(ref nextSpid));
                    lock (connections)
                    {
                        connections.Add(connection);
                    }
                    new Thread(() =>
                    {
                        connection.Run();
                        lock (connections)
                        {
                            connections.Remove(connection);
                        }
                    }) { IsBackground = true, Name = "TDS reader" }.Start();
                }
            }
            catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException or SocketException or InvalidOperationException)
            {
            }
        }
    }
}
