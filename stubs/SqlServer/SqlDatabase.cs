// Stand-in for SQL Server (a loopback TDS endpoint handing the statements to SQLite): one database (a SQLite
// file) with its catalog, the SQL Server type of every column and the stored procedures, kept in the file itself.
using Microsoft.Data.Sqlite;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>A database: its SQLite file, the declared SQL Server column types and the procedures of its schema.</summary>
    internal sealed class SqlDatabase
    {
        private const string CatalogDdl =
            "CREATE TABLE _TdsColumn (TableName TEXT COLLATE NOCASE, ColumnName TEXT COLLATE NOCASE, SqlType TEXT, PRIMARY KEY (TableName, ColumnName));" +
            "CREATE TABLE _TdsProcedure (Name TEXT COLLATE NOCASE PRIMARY KEY, Body TEXT);";

        private readonly object gate = new object();
        private readonly Dictionary<string, Dictionary<string, SqlType>> tables = new Dictionary<string, Dictionary<string, SqlType>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public SqlDatabase(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }

        public string Path { get; }

        /// <summary>Creates the catalog tables in a new database file.</summary>
        public static void CreateCatalog(SqliteConnection connection)
        {
            using var command = new SqliteCommand(CatalogDdl, connection);
            command.ExecuteNonQuery();
        }

        /// <summary>Reads the catalog of an existing database file.</summary>
        public void Load(SqliteConnection connection)
        {
            using (var command = new SqliteCommand("SELECT TableName, ColumnName, SqlType FROM _TdsColumn ORDER BY rowid", connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    AddColumn(reader.GetString(0), reader.GetString(1), SqlType.Parse(reader.GetString(2)));
                }
            }
            using (var command = new SqliteCommand("SELECT Name, Body FROM _TdsProcedure", connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    lock (gate)
                    {
                        procedures[reader.GetString(0)] = reader.GetString(1);
                    }
                }
            }
        }

        /// <summary>A copy of the known schema names (the translator may add to it).</summary>
        public HashSet<string> Schemas()
        {
            lock (gate)
            {
                return new HashSet<string>(schemas, StringComparer.OrdinalIgnoreCase);
            }
        }

        public void AddSchemas(IEnumerable<string> names)
        {
            lock (gate)
            {
                schemas.UnionWith(names);
            }
        }

        public bool HasTable(string table)
        {
            lock (gate)
            {
                return tables.ContainsKey(table);
            }
        }

        /// <summary>The declared type of a column, or null.</summary>
        public SqlType ColumnType(string table, string column)
        {
            lock (gate)
            {
                return table != null && tables.TryGetValue(table, out var columns) && columns.TryGetValue(column, out SqlType type) ? type : null;
            }
        }

        public string Procedure(string name)
        {
            lock (gate)
            {
                return procedures.TryGetValue(name, out string body) ? body : null;
            }
        }

        /// <summary>Records a created table's column types (in memory and in the file).</summary>
        public void AddTable(SqliteConnection connection, string table, IEnumerable<KeyValuePair<string, SqlType>> columns)
        {
            foreach (KeyValuePair<string, SqlType> column in columns)
            {
                using var command = new SqliteCommand("INSERT OR REPLACE INTO _TdsColumn (TableName, ColumnName, SqlType) VALUES ($t, $c, $s)", connection);
                command.Parameters.AddWithValue("$t", table);
                command.Parameters.AddWithValue("$c", column.Key);
                command.Parameters.AddWithValue("$s", column.Value.ToString());
                command.ExecuteNonQuery();
                AddColumn(table, column.Key, column.Value);
            }
        }

        /// <summary>Records a created procedure (its T-SQL body).</summary>
        public void AddProcedure(SqliteConnection connection, string name, string body)
        {
            using var command = new SqliteCommand("INSERT OR REPLACE INTO _TdsProcedure (Name, Body) VALUES ($n, $b)", connection);
            command.Parameters.AddWithValue("$n", name);
            command.Parameters.AddWithValue("$b", body);
            command.ExecuteNonQuery();
            lock (gate)
            {
                procedures[name] = body;
            }
        }

        private void AddColumn(string table, string column, SqlType type)
        {
            lock (gate)
            {
                if (!tables.TryGetValue(table, out var columns))
                {
                    tables[table] = columns = new Dictionary<string, SqlType>(StringComparer.OrdinalIgnoreCase);
                }
                columns[column] = type ?? SqlType.NVarChar;
                int dot = table.IndexOf('.');
                if (dot > 0)
                {
                    schemas.Add(table.Substring(0, dot));
                }
            }
        }
    }
}
