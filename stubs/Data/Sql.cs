// Stand-in for the Em2s platform's SQL helpers (FendaVia.Em2s.Data.Sql): connection strings from the
// configuration, a command text builder with parameters, insert / update builders and the database
// version check, over ADO.NET (Microsoft.Data.SqlClient by default).
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace FendaVia.Em2s.Data.Sql
{
    /// <summary>Reads connection strings from the configuration it is given.</summary>
    public static partial class SqlConfiguration
    {
        public const string DefaultConnectionStringName = "DefaultEm2sRepository";

        /// <summary>The connection string of that name (ConnectionStrings section); throws when there is none.</summary>
        public static string GetConnectionString(string name, IConfiguration configuration)
        {
            string connectionString = TryGetConnectionString(name, configuration);
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new InvalidOperationException($"No connection string named '{name}' is configured (section ConnectionStrings).");
            }
            return connectionString;
        }

        /// <summary>The connection string of that name, else the default one (<see cref="DefaultConnectionStringName"/>).</summary>
        public static string GetConnectionStringWithDefaultFallback(IConfiguration configuration, string name)
        {
            string connectionString = TryGetConnectionString(name, configuration);
            return string.IsNullOrWhiteSpace(connectionString)
                ? GetConnectionString(DefaultConnectionStringName, configuration)
                : connectionString;
        }

        public static string TryGetConnectionString(string name, IConfiguration configuration)
        {
            if (configuration == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            return configuration.GetConnectionString(name) ?? configuration[name];
        }
    }

    /// <summary>A column and the value to write in it.</summary>
    public partial class SqlColumnValue
    {
        public SqlColumnValue(string columnName, DbType type, object value)
        {
            ColumnName = columnName ?? throw new ArgumentNullException(nameof(columnName));
            Type = type;
            Value = value;
        }

        public string ColumnName { get; }

        public DbType Type { get; }

        public object Value { get; }
    }

    /// <summary>Writes the text of a SQL command (with its parameters) and builds the command.</summary>
    public partial class SqlCommandBuilder : IDisposable
    {
        private readonly DbProviderFactory provider;
        private readonly StringBuilder text = new StringBuilder();
        private readonly List<DbParameter> parameters = new List<DbParameter>();
        private int indent;
        private bool atLineStart = true;

        public SqlCommandBuilder()
            : this(SqlClientFactory.Instance)
        {
        }

        public SqlCommandBuilder(DbProviderFactory provider)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        public string CommandText => text.ToString();

        public IReadOnlyList<DbParameter> Parameters => parameters;

        public static string QuoteIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An identifier cannot be empty.", nameof(name));
            }
            return "[" + name.Replace("]", "]]") + "]";
        }

        public void Indent() => indent++;

        public void Unindent() => indent = Math.Max(0, indent - 1);

        public void Write(string value)
        {
            WriteIndent();
            text.Append(value);
        }

        public void Write(int value) => Write(value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void Write(long value) => Write(value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void WriteSpace()
        {
            if (!atLineStart && text.Length > 0 && text[text.Length - 1] != ' ')
            {
                text.Append(' ');
            }
        }

        public void WriteLine()
        {
            text.AppendLine();
            atLineStart = true;
        }

        public void WriteKeyword(string keyword)
        {
            WriteSpace();
            Write(keyword);
            text.Append(' ');
        }

        public void WriteOperator(string op)
        {
            WriteSpace();
            Write(op);
            text.Append(' ');
        }

        public void WriteOpenParenthesis() => Write("(");

        public void WriteCloseParenthesis() => Write(")");

        public void WriteColumnSeparator() => Write(",");

        public void WriteTable(string tableName, string alias = null)
        {
            Write(QuoteIdentifier(tableName));
            if (!string.IsNullOrEmpty(alias))
            {
                text.Append(" AS ").Append(QuoteIdentifier(alias));
            }
            text.Append(' ');
        }

        public void WriteColumn(string columnName, string tableAlias = null)
        {
            Write(string.IsNullOrEmpty(tableAlias) ? QuoteIdentifier(columnName) : QuoteIdentifier(tableAlias) + "." + QuoteIdentifier(columnName));
            text.Append(' ');
        }

        /// <summary>Writes a parameter reference (@name) and adds the parameter with its value.</summary>
        public void WriteParameter(string name, DbType type, object value)
        {
            string parameterName = AddParameter(name, type, value);
            Write(parameterName);
            text.Append(' ');
        }

        /// <summary>Adds a parameter (its name made unique) and returns the name to write.</summary>
        public string AddParameter(string name, DbType type, object value)
        {
            string baseName = "@" + (name ?? "p").TrimStart('@');
            string parameterName = baseName;
            int suffix = 1;
            while (parameters.Any(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)))
            {
                parameterName = baseName + suffix++;
            }
            DbParameter parameter = provider.CreateParameter() ?? throw new InvalidOperationException("The provider cannot create parameters.");
            parameter.ParameterName = parameterName;
            parameter.DbType = type;
            parameter.Value = value ?? DBNull.Value;
            parameters.Add(parameter);
            return parameterName;
        }

        /// <summary>Builds the command (not connected).</summary>
        public DbCommand Build()
        {
            DbCommand command = provider.CreateCommand() ?? throw new InvalidOperationException("The provider cannot create commands.");
            command.CommandText = CommandText;
            command.CommandType = CommandType.Text;
            foreach (DbParameter parameter in parameters)
            {
                command.Parameters.Add(parameter);
            }
            parameters.Clear();
            return command;
        }

        public override string ToString() => CommandText;

        public void Dispose()
        {
            parameters.Clear();
            text.Clear();
        }

        private void WriteIndent()
        {
            if (atLineStart)
            {
                text.Append(' ', indent * 4);
                atLineStart = false;
            }
        }
    }

    /// <summary>Builds an INSERT of one row.</summary>
    public partial class SqlInsertCommandBuilder
    {
        public SqlInsertCommandBuilder(string tableName)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        }

        public string TableName { get; }

        public IList<SqlColumnValue> Values { get; } = new List<SqlColumnValue>();

        /// <summary>
        /// Builds the command. With <paramref name="identityInsert"/> false the table generates its identity, which the
        /// command returns (ExecuteScalar); with true the identity column is among the values and nothing is returned.
        /// </summary>
        public DbCommand Build(DbProviderFactory provider, bool identityInsert = false)
        {
            if (Values.Count == 0)
            {
                throw new InvalidOperationException($"No value to insert into {TableName}.");
            }
            using var builder = new SqlCommandBuilder(provider);
            builder.WriteKeyword("INSERT INTO");
            builder.WriteTable(TableName);
            builder.Write("(" + string.Join(", ", Values.Select(v => SqlCommandBuilder.QuoteIdentifier(v.ColumnName))) + ")");
            builder.WriteLine();
            builder.WriteKeyword("VALUES");
            builder.Write("(" + string.Join(", ", Values.Select(v => builder.AddParameter(v.ColumnName, v.Type, v.Value))) + ")");
            builder.Write(";");
            if (!identityInsert)
            {
                builder.WriteLine();
                builder.Write("SELECT SCOPE_IDENTITY();");
            }
            return builder.Build();
        }
    }

    /// <summary>Builds an UPDATE of the rows matching the <see cref="Where"/> columns.</summary>
    public partial class SqlUpdateCommandBuilder
    {
        public SqlUpdateCommandBuilder(string tableName)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        }

        public string TableName { get; }

        public IList<SqlColumnValue> Values { get; } = new List<SqlColumnValue>();

        public IList<SqlColumnValue> Where { get; } = new List<SqlColumnValue>();

        public DbCommand Build(DbProviderFactory provider)
        {
            if (Values.Count == 0)
            {
                throw new InvalidOperationException($"No value to update in {TableName}.");
            }
            using var builder = new SqlCommandBuilder(provider);
            builder.WriteKeyword("UPDATE");
            builder.WriteTable(TableName);
            builder.WriteKeyword("SET");
            builder.Write(string.Join(", ", Values.Select(v => SqlCommandBuilder.QuoteIdentifier(v.ColumnName) + " = " + builder.AddParameter(v.ColumnName, v.Type, v.Value))));
            if (Where.Count > 0)
            {
                builder.WriteLine();
                builder.WriteKeyword("WHERE");
                builder.Write(string.Join(" AND ", Where.Select(v => SqlCommandBuilder.QuoteIdentifier(v.ColumnName) + " = " + builder.AddParameter("w_" + v.ColumnName, v.Type, v.Value))));
            }
            return builder.Build();
        }
    }

    /// <summary>Builds a DELETE of the rows matching the <see cref="Where"/> columns (all rows when there are none).</summary>
    public partial class SqlDeleteCommandBuilder
    {
        public SqlDeleteCommandBuilder(string tableName)
        {
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        }

        public string TableName { get; }

        public IList<SqlColumnValue> Where { get; } = new List<SqlColumnValue>();

        public DbCommand Build(DbProviderFactory provider)
        {
            using var builder = new SqlCommandBuilder(provider);
            builder.WriteKeyword("DELETE FROM");
            builder.WriteTable(TableName);
            if (Where.Count > 0)
            {
                builder.WriteKeyword("WHERE");
                builder.Write(string.Join(" AND ", Where.Select(v => SqlCommandBuilder.QuoteIdentifier(v.ColumnName) + " = " + builder.AddParameter(v.ColumnName, v.Type, v.Value))));
            }
            return builder.Build();
        }
    }

    /// <summary>The database version check: components record their schema version in the DatabaseVersion table.</summary>
    public static partial class SqlDatabase
    {
        public const string VersionTableName = "DatabaseVersion";

        /// <summary>
        /// Checks that the database holds the schema of <paramref name="componentName"/> at a version at least the
        /// component's assembly version; throws when it is missing or older.
        /// </summary>
        public static void CheckRequiredDatabaseVersion(DbProviderFactory provider, string connectionString, object component, string componentName)
        {
            Version required = component?.GetType().Assembly.GetName().Version ?? new Version(0, 0);
            Version actual = GetDatabaseVersion(provider, connectionString, componentName);
            if (actual == null)
            {
                throw new InvalidOperationException($"The database has no schema for '{componentName}' (no row in {VersionTableName}).");
            }
            if (new Version(actual.Major, actual.Minor) < new Version(required.Major, required.Minor))
            {
                throw new InvalidOperationException($"The database schema of '{componentName}' is {actual}; {required.Major}.{required.Minor} or later is required.");
            }
        }

        /// <summary>The schema version recorded for a component, or null.</summary>
        public static Version GetDatabaseVersion(DbProviderFactory provider, string connectionString, string componentName)
        {
            using DbConnection connection = provider.CreateConnection() ?? throw new InvalidOperationException("The provider cannot create connections.");
            connection.ConnectionString = connectionString;
            using var builder = new SqlCommandBuilder(provider);
            builder.WriteKeyword("SELECT");
            builder.WriteColumn("Version");
            builder.WriteKeyword("FROM");
            builder.WriteTable(VersionTableName);
            builder.WriteKeyword("WHERE");
            builder.WriteColumn("Component");
            builder.WriteOperator("=");
            builder.WriteParameter("component", DbType.String, componentName);
            using DbCommand command = builder.Build();
            command.Connection = connection;
            connection.Open();
            object value = command.ExecuteScalar();
            return value == null || value is DBNull ? null : Version.Parse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
