// Stand-in for SQL Server (a loopback TDS endpoint handing the statements to SQLite): a session's SQLite
// connection, running translated statements and typing their result columns as SQL Server would.
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>An error SQL Server would report (number, message).</summary>
    internal sealed class SqlServerError : Exception
    {
        public SqlServerError(int number, string message)
            : base(message)
        {
            Number = number;
        }

        public int Number { get; }
    }

    /// <summary>A parameter value as stored by SQLite, with the SQL Server type it came with.</summary>
    internal sealed class SqlParameterValue
    {
        public SqlParameterValue(SqlType type, object value)
        {
            Type = type;
            Value = SqlType.ToStorage(value);
        }

        public SqlType Type { get; }

        public object Value { get; }
    }

    /// <summary>What one statement gave: its result set (if any, values already of the column types) and row count.</summary>
    internal sealed class StatementResult
    {
        public StatementKind Kind { get; set; }

        public List<KeyValuePair<string, SqlType>> Columns { get; set; }

        public List<object[]> Rows { get; set; } = new List<object[]>();

        public long Count { get; set; }

        /// <summary>False under SET NOCOUNT ON, and for statements that count nothing.</summary>
        public bool ShowCount { get; set; }
    }

    /// <summary>A session: one SQLite connection, its SET NOCOUNT state and its transaction.</summary>
    internal sealed class SqlSession : IDisposable
    {
        /// <summary>How long a statement waits for another session's write lock (SQLite waits 100 ms at a time; an attention stops the wait).</summary>
        private static readonly TimeSpan LockWait = TimeSpan.FromSeconds(60);

        private readonly SqlDatabase database;
        private readonly SqliteConnection connection;
        private readonly sqlite3 db;
        private volatile bool cancelled;

        public SqlSession(SqlDatabase database)
        {
            this.database = database;
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = database.Path, Pooling = false }.ToString());
            connection.Open();
            db = connection.Handle;
            raw.sqlite3_busy_timeout(db, 100);
            Exec("PRAGMA foreign_keys = ON; PRAGMA synchronous = NORMAL;");
        }

        public SqlDatabase Database => database;

        public SqliteConnection Connection => connection;

        /// <summary>SET NOCOUNT ON in force (scoped like SQL Server's: a procedure's or an RPC's own setting ends with it).</summary>
        public bool NoCount { get; set; }

        public bool InTransaction { get; private set; }

        /// <summary>Set when SQLite rolled the open transaction back itself (after an error); the client is to be told.</summary>
        public bool TransactionLost { get; set; }

        /// <summary>Runs a T-SQL batch, handing each statement's result on; throws <see cref="SqlServerError"/> at the first error.</summary>
        public void Execute(string batch, IReadOnlyDictionary<string, SqlParameterValue> parameters, Action<StatementResult> onResult)
        {
            HashSet<string> schemas = database.Schemas();
            List<Statement> statements;
            try
            {
                statements = TsqlTranslator.Translate(batch, schemas);
            }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException or IndexOutOfRangeException)
            {
                // Anything the translator cannot take becomes error 102, even a batch SQL Server
                // would accept or would reject under another number.
                throw new SqlServerError(102, "Incorrect syntax (the SQL Server replacement cannot read this statement): " + e.Message);
            }
            database.AddSchemas(schemas);
            // The first failing statement ends the whole batch here. SQL Server ends only the
            // statement on errors such as a key violation (2627) or a foreign key conflict (547),
            // and runs the rest of the batch unless XACT_ABORT is on.
            foreach (Statement statement in statements)
            {
                onResult(Run(statement, parameters, onResult));
            }
        }

        public void Cancel()
        {
            cancelled = true;
            raw.sqlite3_interrupt(db);
        }

        public void ClearCancel() => cancelled = false;

        public void Begin()
        {
            // BEGIN TRANSACTION inside an open transaction is an error here. SQL Server allows it
            // and raises @@TRANCOUNT, so a nested COMMIT there only lowers the count.
            if (InTransaction)
            {
                throw new SqlServerError(50000, "A transaction is already open in this session.");
            }
            // BEGIN IMMEDIATE takes SQLite's database write lock at once, so a second session's
            // transaction waits here even when the two would touch different rows. SQL Server
            // takes row and page locks only as statements run.
            Exec("BEGIN IMMEDIATE");
            InTransaction = true;
        }

        public void Commit()
        {
            if (!InTransaction)
            {
                throw new SqlServerError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            try
            {
                Exec("COMMIT");
            }
            finally
            {
                InTransaction = raw.sqlite3_get_autocommit(db) == 0;
            }
        }

        public void Rollback(string savepoint = null)
        {
            if (!InTransaction)
            {
                throw new SqlServerError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }
            if (!string.IsNullOrEmpty(savepoint))
            {
                Exec("ROLLBACK TO " + new Token(TokenKind.Name, savepoint));
                return;
            }
            if (raw.sqlite3_get_autocommit(db) == 0)
            {
                Exec("ROLLBACK");
            }
            InTransaction = false;
        }

        public void Save(string savepoint)
        {
            if (!InTransaction)
            {
                throw new SqlServerError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
            }
            Exec("SAVEPOINT " + new Token(TokenKind.Name, savepoint));
        }

        /// <summary>The session state back to a fresh login's (a pooled connection reused); the transaction too unless kept.</summary>
        public void Reset(bool keepTransaction)
        {
            // Only NOCOUNT is put back. SQL Server's sp_reset_connection restores every SET option
            // of the login and drops the session's temporary tables.
            NoCount = false;
            if (!keepTransaction && InTransaction)
            {
                Rollback();
            }
        }

        /// <summary>Runs SQLite text as is (several statements allowed), waiting while the database is locked.</summary>
        public void Exec(string sql)
        {
            // A lock wait gives up after 60 seconds with error 1222. SQL Server's default
            // LOCK_TIMEOUT of -1 waits until the lock is granted or the request is cancelled.
            DateTime deadline = DateTime.UtcNow + LockWait;
            int rc;
            while ((rc = raw.sqlite3_exec(db, sql)) == raw.SQLITE_BUSY && !cancelled && DateTime.UtcNow < deadline)
            {
            }
            if (rc != raw.SQLITE_OK)
            {
                throw Error(rc);
            }
        }

        public void Dispose() => connection.Dispose();

        private StatementResult Run(Statement statement, IReadOnlyDictionary<string, SqlParameterValue> parameters, Action<StatementResult> onResult)
        {
            var result = new StatementResult { Kind = statement.Kind };
            switch (statement.Kind)
            {
                case StatementKind.SetOption:
                    // Only NOCOUNT takes effect; any other option of this kind is accepted and
                    // ignored.
                    if (statement.Name == "NOCOUNT")
                    {
                        NoCount = statement.Value == "ON";
                    }
                    return result;
                case StatementKind.None:
                    return result;
                case StatementKind.Savepoint:
                    if (statement.Value == "SAVE")
                    {
                        Save(statement.Name);
                    }
                    else
                    {
                        Rollback(statement.Name);
                    }
                    return result;
                case StatementKind.Exec:
                    string body = database.Procedure(statement.Name)
                        ?? throw new SqlServerError(2812, $"Could not find stored procedure '{statement.Name}'.");
                    bool noCount = NoCount;
                    try
                    {
                        Execute(body, parameters, onResult);
                    }
                    finally
                    {
                        NoCount = noCount;
                    }
                    return result;
                case StatementKind.CreateProcedure:
                    database.AddProcedure(connection, statement.Name, statement.Value);
                    return result;
                case StatementKind.Merge:
                    Exec("SAVEPOINT merge_rows");
                    try
                    {
                        foreach (string sql in statement.Sql)
                        {
                            StatementResult row = Query(sql, statement, parameters);
                            result.Columns ??= row.Columns;
                            result.Rows.AddRange(row.Rows);
                            result.Count += row.Count;
                        }
                        Exec("RELEASE merge_rows");
                    }
                    catch
                    {
                        Exec("ROLLBACK TO merge_rows; RELEASE merge_rows");
                        throw;
                    }
                    result.ShowCount = !NoCount;
                    return result;
                default:
                    result = Query(statement.Sql[0], statement, parameters);
                    if (statement.Kind == StatementKind.CreateTable)
                    {
                        database.AddTable(connection, statement.Table, statement.Columns);
                    }
                    return result;
            }
        }

        private StatementResult Query(string sql, Statement statement, IReadOnlyDictionary<string, SqlParameterValue> parameters)
        {
            int rc = raw.sqlite3_prepare_v2(db, sql, out sqlite3_stmt stmt);
            if (rc != raw.SQLITE_OK)
            {
                throw Error(rc);
            }
            using (stmt)
            {
                for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                    if (parameters == null || !parameters.TryGetValue(name, out SqlParameterValue parameter))
                    {
                        throw new SqlServerError(137, $"Must declare the scalar variable \"{name}\".");
                    }
                    _ = parameter.Value switch
                    {
                        null => raw.sqlite3_bind_null(stmt, i),
                        long l => raw.sqlite3_bind_int64(stmt, i, l),
                        double d => raw.sqlite3_bind_double(stmt, i, d),
                        byte[] b => raw.sqlite3_bind_blob(stmt, i, b),
                        object o => raw.sqlite3_bind_text(stmt, i, Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture)),
                    };
                }
                int count = raw.sqlite3_column_count(stmt);
                var result = new StatementResult { Kind = statement.Kind };
                DateTime deadline = DateTime.UtcNow + LockWait;
                while ((rc = raw.sqlite3_step(stmt)) == raw.SQLITE_ROW || (rc == raw.SQLITE_BUSY && result.Rows.Count == 0 && !cancelled && DateTime.UtcNow < deadline))
                {
                    if (rc == raw.SQLITE_BUSY)
                    {
                        raw.sqlite3_reset(stmt);
                        continue;
                    }
                    var row = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        row[i] = raw.sqlite3_column_type(stmt, i) switch
                        {
                            raw.SQLITE_INTEGER => raw.sqlite3_column_int64(stmt, i),
                            raw.SQLITE_FLOAT => raw.sqlite3_column_double(stmt, i),
                            raw.SQLITE_TEXT => raw.sqlite3_column_text(stmt, i).utf8_to_string(),
                            raw.SQLITE_BLOB => raw.sqlite3_column_blob(stmt, i).ToArray(),
                            _ => null,
                        };
                    }
                    result.Rows.Add(row);
                }
                if (rc != raw.SQLITE_DONE)
                {
                    throw Error(rc);
                }
                bool writes = statement.Kind is StatementKind.Insert or StatementKind.Update or StatementKind.Delete or StatementKind.Merge;
                result.Count = writes ? raw.sqlite3_changes(db) : result.Rows.Count;
                result.ShowCount = !NoCount && (writes || statement.Kind == StatementKind.Query);
                if (count > 0)
                {
                    result.Columns = Describe(stmt, count, statement, parameters, result.Rows);
                }
                return result;
            }
        }

        /// <summary>Types the result columns (schema type of the source column, else from the expression, else from the values) and converts the values.</summary>
        private List<KeyValuePair<string, SqlType>> Describe(sqlite3_stmt stmt, int count, Statement statement, IReadOnlyDictionary<string, SqlParameterValue> parameters, List<object[]> rows)
        {
            var columns = new List<KeyValuePair<string, SqlType>>();
            for (int i = 0; i < count; i++)
            {
                string table = raw.sqlite3_column_table_name(stmt, i).utf8_to_string();
                string origin = raw.sqlite3_column_origin_name(stmt, i).utf8_to_string();
                SqlType type = table != null && origin != null ? database.ColumnType(table, origin) : null;
                if (type == null && statement.Outputs != null && statement.Outputs.Count == count)
                {
                    type = Infer(statement.Outputs[i], statement, parameters);
                }
                type ??= rows.Select(r => SqlType.FromValue(r[i])).FirstOrDefault(t => t != null);
                string declared = raw.sqlite3_column_decltype(stmt, i).utf8_to_string()?.ToUpperInvariant() ?? string.Empty;
                type ??= declared.Contains("INT") ? SqlType.BigInt
                    : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? SqlType.Float
                    : declared.Contains("BLOB") ? SqlType.VarBinary
                    : declared.Length > 0 ? SqlType.NVarChar : SqlType.Int;
                string name = raw.sqlite3_column_name(stmt, i).utf8_to_string() ?? string.Empty;
                columns.Add(new KeyValuePair<string, SqlType>(name.Length > 128 ? name.Substring(0, 128) : name, type));
                foreach (object[] row in rows)
                {
                    try
                    {
                        row[i] = type.FromStorage(row[i]);
                    }
                    catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
                    {
                        throw new SqlServerError(245, $"Conversion failed when converting the value '{row[i]}' to data type {type}.");
                    }
                }
            }
            return columns;
        }

        /// <summary>The type of a T-SQL result expression: literal, parameter, column, COUNT, SUM/MIN/MAX/AVG, CAST, SCOPE_IDENTITY, CASE.</summary>
        private SqlType Infer(List<Token> expression, Statement statement, IReadOnlyDictionary<string, SqlParameterValue> parameters)
        {
            while (expression.Count > 2 && expression[0].IsSymbol("(") && TsqlTranslator.Close(expression, 0) == expression.Count - 1)
            {
                expression = expression.GetRange(1, expression.Count - 2);
            }
            if (expression.Count == 0)
            {
                return null;
            }
            Token first = expression[0];
            if (expression.Count == 1)
            {
                return first.Kind switch
                {
                    TokenKind.Number => first.Text.Contains('.') || first.Text.Contains('e') || first.Text.Contains('E') ? SqlType.Float
                        : long.TryParse(first.Text, out long n) && n <= int.MaxValue ? SqlType.Int : SqlType.BigInt,
                    TokenKind.String => SqlType.NVarChar,
                    TokenKind.Variable => parameters != null && parameters.TryGetValue(first.Text, out SqlParameterValue p) ? p.Type : null,
                    TokenKind.Word or TokenKind.Name => first.Is("NULL") ? null : ColumnOfStatement(first.Text, statement),
                    _ => null,
                };
            }
            if (expression.Count == 3 && expression[1].IsSymbol(".") && expression[2].IsName)
            {
                return ColumnOfStatement(expression[2].Text, statement);
            }
            if (first.Is("CASE"))
            {
                int then = TsqlTranslator.Find(expression, 1, t => t.Is("THEN"));
                int end = then < 0 ? -1 : TsqlTranslator.Find(expression, then + 1, t => t.Is("WHEN") || t.Is("ELSE") || t.Is("END"));
                // The type comes from the first THEN branch alone. SQL Server types a CASE by the
                // highest-precedence type among all its THEN and ELSE results.
                return end < 0 ? null : Infer(expression.GetRange(then + 1, end - then - 1), statement, parameters);
            }
            if (first.Kind != TokenKind.Word || !expression[1].IsSymbol("(") || TsqlTranslator.Close(expression, 1) != expression.Count - 1)
            {
                return null;
            }
            List<Token> inner = expression.GetRange(2, expression.Count - 3);
            switch (first.Text.ToUpperInvariant())
            {
                case "COUNT":
                    return SqlType.Int;
                case "COUNT_BIG":
                    return SqlType.BigInt;
                case "SCOPE_IDENTITY":
                    return SqlType.Identity;
                case "SUM":
                case "MIN":
                case "MAX":
                case "AVG":
                case "ISNULL":
                case "COALESCE":
                    // The result takes the first argument's type, as ISNULL does in SQL Server.
                    // There, SUM over a decimal(p,s) is decimal(38,s), SUM and AVG over tinyint or
                    // smallint give int, and COALESCE takes the highest-precedence type of its
                    // arguments.
                    return Infer(TsqlTranslator.SplitList(inner).FirstOrDefault() ?? inner, statement, parameters);
                case "CAST":
                    int type = inner.FindLastIndex(t => t.Is("AS"));
                    return type < 0 ? null : SqlType.Parse(TsqlTranslator.Render(inner.Skip(type + 1)));
                default:
                    return null;
            }
        }

        /// <summary>The type of a column named in a statement: of the written table, else of the one table the statement names that has it.</summary>
        private SqlType ColumnOfStatement(string column, Statement statement)
        {
            SqlType type = database.ColumnType(statement.Table, column);
            if (type != null || statement.Source == null)
            {
                return type;
            }
            List<SqlType> types = statement.Source.Where(t => t.IsName && database.HasTable(t.Text)).Select(t => t.Text).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(t => database.ColumnType(t, column)).Where(t => t != null).ToList();
            return types.Count > 0 && types.All(t => t.Kind == types[0].Kind) ? types[0] : null;
        }

        private SqlServerError Error(int rc)
        {
            string message = raw.sqlite3_errmsg(db).utf8_to_string();
            int extended = raw.sqlite3_extended_errcode(db);
            if (InTransaction && raw.sqlite3_get_autocommit(db) != 0)
            {
                InTransaction = false;
                TransactionLost = true;
            }
            // SQLite errors not matched below keep SQLite's own message under number 50000, where
            // SQL Server would give a specific number.
            int number = cancelled || rc == raw.SQLITE_INTERRUPT ? 3617
                : message.StartsWith("no such table", StringComparison.Ordinal) ? 208
                : message.StartsWith("no such column", StringComparison.Ordinal) ? 207
                : extended == raw.SQLITE_CONSTRAINT_PRIMARYKEY ? 2627
                : extended == raw.SQLITE_CONSTRAINT_UNIQUE ? 2601
                : extended == raw.SQLITE_CONSTRAINT_FOREIGNKEY ? 547
                : extended == raw.SQLITE_CONSTRAINT_NOTNULL ? 515
                : message.Contains("syntax error", StringComparison.Ordinal) || message.Contains("incomplete input", StringComparison.Ordinal) ? 102
                : rc == raw.SQLITE_BUSY ? 1222
                : 50000;
            return new SqlServerError(number, message);
        }
    }
}
