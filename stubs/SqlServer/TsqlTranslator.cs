// Stand-in for SQL Server (a loopback TDS endpoint handing the statements to SQLite): the T-SQL the module, the
// stand-ins and EF Core send, split into statements and rewritten for SQLite with a small tokenizer.
using System.Text;
using System.Text.RegularExpressions;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>Kinds of T-SQL tokens: words (keywords, bare names), quoted names, strings, numbers, @variables, symbols.</summary>
    internal enum TokenKind
    {
        Word,
        Name,
        String,
        Number,
        Variable,
        Symbol,
    }

    /// <summary>A T-SQL token; <see cref="Text"/> holds a quoted name unquoted and a string literal unescaped.</summary>
    internal sealed class Token
    {
        public Token(TokenKind kind, string text)
        {
            Kind = kind;
            Text = text;
        }

        public TokenKind Kind { get; }

        public string Text { get; }

        public bool IsName => Kind == TokenKind.Word || Kind == TokenKind.Name;

        public bool Is(string word) => Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);

        public bool IsSymbol(string symbol) => Kind == TokenKind.Symbol && Text == symbol;

        public override string ToString() => Kind switch
        {
            TokenKind.Name => "[" + Text.Replace("]", "]]") + "]",
            TokenKind.String => "'" + Text.Replace("'", "''") + "'",
            _ => Text,
        };
    }

    /// <summary>What a statement is, for running it and for its DONE token.</summary>
    internal enum StatementKind
    {
        Query,
        Insert,
        Update,
        Delete,
        Merge,
        SetOption,
        Exec,
        CreateTable,
        CreateProcedure,
        Savepoint,
        Other,
        None,
    }

    /// <summary>One T-SQL statement and what SQLite runs for it.</summary>
    internal sealed class Statement
    {
        public StatementKind Kind { get; set; }

        /// <summary>The SQLite statements (several for a MERGE: one INSERT per row, one result set).</summary>
        public List<string> Sql { get; } = new List<string>();

        /// <summary>The T-SQL tokens (schema-qualified names joined), where the typing looks for tables.</summary>
        public List<Token> Source { get; set; }

        /// <summary>The T-SQL expressions of the result columns (select list, OUTPUT list), for typing; null if unknown.</summary>
        public List<List<Token>> Outputs { get; set; }

        /// <summary>The table written (INSERT, UPDATE, DELETE, MERGE, CREATE TABLE).</summary>
        public string Table { get; set; }

        /// <summary>
        /// SET: option and value; EXEC: procedure; CREATE PROCEDURE: name and body (T-SQL);
        /// SAVE / ROLLBACK TRANSACTION: savepoint and verb.
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>CREATE TABLE columns and their SQL Server types.</summary>
        public List<KeyValuePair<string, SqlType>> Columns { get; } = new List<KeyValuePair<string, SqlType>>();
    }

    /// <summary>Rewrites T-SQL into SQLite statements.</summary>
    internal static class TsqlTranslator
    {
        private static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK",
            "PAGLOCK", "NOWAIT", "SERIALIZABLE", "READCOMMITTED", "REPEATABLEREAD", "INDEX",
        };

        private static readonly Regex GoLine = new Regex(@"^\s*GO\s*(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        /// <summary>The batches of a schema file (separated by lines holding only GO).</summary>
        public static IEnumerable<string> SplitGo(string script) => GoLine.Split(script).Where(b => b.Trim().Length > 0);

        /// <summary>The statements of a batch, translated. <paramref name="schemas"/> names the known schemas; CREATE SCHEMA adds to it.</summary>
        public static List<Statement> Translate(string batch, ISet<string> schemas)
        {
            var statements = new List<Statement>();
            foreach (List<Token> tokens in Split(Tokenize(batch)))
            {
                statements.Add(TranslateStatement(JoinSchemaNames(tokens, schemas), schemas));
            }
            return statements;
        }

        /// <summary>The tokens of T-SQL text (comments dropped, <c>N'…'</c> read as a plain string).</summary>
        public static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '-' && next == '-')
                {
                    while (i < sql.Length && sql[i] != '\n')
                    {
                        i++;
                    }
                }
                else if (c == '/' && next == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    tokens.Add(new Token(TokenKind.Name, ReadQuoted(sql, ref i, close)));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && next == '\''))
                {
                    // N'…' gives the same String token as '…', so the nvarchar/varchar distinction
                    // SQL Server draws between the two literals is lost.
                    i += c == '\'' ? 0 : 1;
                    tokens.Add(new Token(TokenKind.String, ReadQuoted(sql, ref i, '\'')));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(next)))
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.' || ((sql[i] == '+' || sql[i] == '-') && (sql[i - 1] == 'e' || sql[i - 1] == 'E'))))
                    {
                        i++;
                    }
                    tokens.Add(new Token(TokenKind.Number, sql.Substring(start, i - start)));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int start = i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
                    {
                        i++;
                    }
                    tokens.Add(new Token(c == '@' ? TokenKind.Variable : TokenKind.Word, sql.Substring(start, i - start)));
                }
                else
                {
                    string two = sql.Substring(i, Math.Min(2, sql.Length - i));
                    int length = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" ? 2 : 1;
                    tokens.Add(new Token(TokenKind.Symbol, sql.Substring(i, length)));
                    i += length;
                }
            }
            return tokens;
        }

        /// <summary>SQL text of tokens: spaces between them, none around dots, before commas and inside parentheses.</summary>
        public static string Render(IEnumerable<Token> tokens)
        {
            var text = new StringBuilder();
            Token previous = null;
            foreach (Token token in tokens)
            {
                if (previous != null && !previous.IsSymbol(".") && !previous.IsSymbol("(") && !token.IsSymbol(".") && !token.IsSymbol(",") && !token.IsSymbol(")"))
                {
                    text.Append(' ');
                }
                text.Append(token);
                previous = token;
            }
            return text.ToString();
        }

        /// <summary>Index of the parenthesis closing the one at <paramref name="open"/> (or the end).</summary>
        public static int Close(List<Token> tokens, int open)
        {
            int depth = 0;
            for (int i = open; i < tokens.Count; i++)
            {
                depth += tokens[i].IsSymbol("(") ? 1 : tokens[i].IsSymbol(")") ? -1 : 0;
                if (depth == 0)
                {
                    return i;
                }
            }
            return tokens.Count;
        }

        /// <summary>Index of the first token at depth 0 (from <paramref name="start"/>) matching, or -1.</summary>
        public static int Find(List<Token> tokens, int start, Func<Token, bool> match, int end = int.MaxValue)
        {
            int depth = 0;
            for (int i = start; i < Math.Min(end, tokens.Count); i++)
            {
                if (depth == 0 && match(tokens[i]))
                {
                    return i;
                }
                depth += tokens[i].IsSymbol("(") ? 1 : tokens[i].IsSymbol(")") ? -1 : 0;
                if (depth < 0)
                {
                    return -1;
                }
            }
            return -1;
        }

        /// <summary>Splits at depth-0 commas.</summary>
        public static List<List<Token>> SplitList(List<Token> tokens)
        {
            var items = new List<List<Token>>();
            int start = 0;
            while (start <= tokens.Count)
            {
                int comma = Find(tokens, start, t => t.IsSymbol(","));
                int end = comma < 0 ? tokens.Count : comma;
                if (end > start)
                {
                    items.Add(tokens.GetRange(start, end - start));
                }
                start = end + 1;
            }
            return items;
        }

        private static string ReadQuoted(string sql, ref int i, char close)
        {
            var text = new StringBuilder();
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close)
                    {
                        text.Append(close);
                        i += 2;
                        continue;
                    }
                    i++;
                    break;
                }
                text.Append(sql[i++]);
            }
            return text.ToString();
        }

        /// <summary>Statements separated by depth-0 semicolons; CREATE PROCEDURE takes the rest of the batch.</summary>
        private static IEnumerable<List<Token>> Split(List<Token> tokens)
        {
            var statement = new List<Token>();
            int depth = 0;
            foreach (Token token in tokens)
            {
                bool procedure = statement.Count >= 2 && statement[0].Is("CREATE") && statement.Take(4).Any(t => t.Is("PROC") || t.Is("PROCEDURE"));
                // Statements are split only at depth-0 semicolons, while SQL Server also ends
                // statements that have no semicolon, so two statements with no semicolon between
                // them become one statement here and are translated together.
                if (depth == 0 && token.IsSymbol(";") && !procedure)
                {
                    if (statement.Count > 0)
                    {
                        yield return statement;
                    }
                    statement = new List<Token>();
                    continue;
                }
                depth += token.IsSymbol("(") ? 1 : token.IsSymbol(")") ? -1 : 0;
                statement.Add(token);
            }
            if (statement.Count > 0)
            {
                yield return statement;
            }
        }

        /// <summary><c>[dbo].[T]</c> → <c>[T]</c>, <c>[em2s].[T]</c> → <c>[em2s.T]</c> (a distinct SQLite table).</summary>
        private static List<Token> JoinSchemaNames(List<Token> tokens, ISet<string> schemas)
        {
            var result = new List<Token>();
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].IsName && i + 2 < tokens.Count && tokens[i + 1].IsSymbol(".") && tokens[i + 2].IsName
                    && (string.Equals(tokens[i].Text, "dbo", StringComparison.OrdinalIgnoreCase) || schemas.Contains(tokens[i].Text)))
                {
                    bool dbo = string.Equals(tokens[i].Text, "dbo", StringComparison.OrdinalIgnoreCase);
                    result.Add(new Token(TokenKind.Name, dbo ? tokens[i + 2].Text : tokens[i].Text + "." + tokens[i + 2].Text));
                    i += 2;
                }
                else
                {
                    result.Add(tokens[i]);
                }
            }
            return result;
        }

        private static Statement TranslateStatement(List<Token> tokens, ISet<string> schemas)
        {
            var statement = new Statement { Source = tokens, Kind = StatementKind.Other };
            Token first = tokens[0];
            if (first.Is("SET"))
            {
                statement.Kind = StatementKind.SetOption;
                statement.Name = tokens.Count > 1 ? tokens[1].Text.ToUpperInvariant() : string.Empty;
                statement.Value = Render(tokens.Skip(2)).ToUpperInvariant();
            }
            else if ((first.Is("SAVE") || first.Is("ROLLBACK")) && tokens.Count == 3 && (tokens[1].Is("TRAN") || tokens[1].Is("TRANSACTION")))
            {
                statement.Kind = StatementKind.Savepoint;
                statement.Name = tokens[2].Text;
                statement.Value = first.Text.ToUpperInvariant();
            }
            else if (first.Is("EXEC") || first.Is("EXECUTE"))
            {
                statement.Kind = StatementKind.Exec;
                statement.Name = tokens.Count > 1 ? tokens[1].Text : string.Empty;
            }
            else if (first.Is("IF") && tokens.Count > 3 && tokens[1].Is("SCHEMA_ID") && tokens[3].Kind == TokenKind.String)
            {
                // The IF is not evaluated: the schema name is recorded and the whole statement is
                // skipped, including the body SQL Server would run when the condition holds.
                statement.Kind = StatementKind.None;
                schemas.Add(tokens[3].Text);
            }
            else if (first.Is("CREATE") && tokens.Count > 2 && tokens[1].Is("SCHEMA"))
            {
                statement.Kind = StatementKind.None;
                schemas.Add(tokens[2].Text);
            }
            else if (first.Is("CREATE") && tokens.Count > 2 && tokens[1].Is("TABLE"))
            {
                TranslateCreateTable(statement, tokens);
            }
            else if (first.Is("CREATE") && tokens.Take(4).Any(t => t.Is("PROC") || t.Is("PROCEDURE")))
            {
                int name = tokens.FindIndex(t => t.Is("PROC") || t.Is("PROCEDURE")) + 1;
                int body = Find(tokens, name, t => t.Is("AS")) + 1;
                int end = tokens.Count;
                if (body < tokens.Count && tokens[body].Is("BEGIN") && tokens.FindLastIndex(t => t.Is("END")) > body)
                {
                    end = tokens.FindLastIndex(t => t.Is("END"));
                    body++;
                }
                statement.Kind = StatementKind.CreateProcedure;
                statement.Name = tokens[name].Text;
                statement.Value = Render(tokens.GetRange(body, end - body));
            }
            else if (first.Is("CREATE") && tokens.Take(4).Any(t => t.Is("INDEX")))
            {
                statement.Sql.Add(Render(TranslateCreateIndex(tokens)));
            }
            else if (first.Is("MERGE"))
            {
                TranslateMerge(statement, tokens);
            }
            else
            {
                statement.Kind = first.Is("SELECT") || first.Is("WITH") ? StatementKind.Query
                    : first.Is("INSERT") ? StatementKind.Insert
                    : first.Is("UPDATE") ? StatementKind.Update
                    : first.Is("DELETE") ? StatementKind.Delete
                    : StatementKind.Other;
                statement.Outputs = statement.Kind == StatementKind.Query ? SelectList(tokens) : null;
                statement.Table = TargetTable(statement.Kind, tokens);
                statement.Sql.Add(Render(TranslateDml(statement, tokens)));
            }
            return statement;
        }

        private static string TargetTable(StatementKind kind, List<Token> tokens)
        {
            int index = kind switch
            {
                StatementKind.Insert => tokens.FindIndex(t => t.Is("INTO")) + 1,
                StatementKind.Update => 1,
                StatementKind.Delete => tokens.FindIndex(t => t.Is("FROM")) + 1,
                _ => 0,
            };
            return index > 0 && index < tokens.Count && tokens[index].IsName ? tokens[index].Text : null;
        }

        /// <summary>The select list of the statement's top-level SELECT, aliases removed.</summary>
        private static List<List<Token>> SelectList(List<Token> tokens)
        {
            int select = Find(tokens, 0, t => t.Is("SELECT"));
            if (select < 0)
            {
                return null;
            }
            int start = select + 1;
            if (start < tokens.Count && (tokens[start].Is("DISTINCT") || tokens[start].Is("ALL")))
            {
                start++;
            }
            if (start < tokens.Count && tokens[start].Is("TOP"))
            {
                start = tokens[start + 1].IsSymbol("(") ? Close(tokens, start + 1) + 1 : start + 2;
            }
            int end = Find(tokens, start, t => t.Is("FROM") || t.Is("WHERE") || t.Is("GROUP") || t.Is("ORDER") || t.Is("UNION") || t.Is("INTO"));
            return SplitList(tokens.GetRange(start, (end < 0 ? tokens.Count : end) - start)).Select(WithoutAlias).ToList();
        }

        private static List<Token> WithoutAlias(List<Token> item)
        {
            if (item.Count >= 3 && item[item.Count - 2].Is("AS"))
            {
                return item.GetRange(0, item.Count - 2);
            }
            Token last = item[item.Count - 1];
            Token before = item.Count >= 2 ? item[item.Count - 2] : null;
            bool alias = before != null && last.IsName && !last.Is("END") && (before.IsName || before.IsSymbol(")") || before.Kind == TokenKind.Number || before.Kind == TokenKind.String);
            return alias ? item.GetRange(0, item.Count - 1) : item;
        }

        /// <summary>The rewrites of SELECT / INSERT / UPDATE / DELETE.</summary>
        private static List<Token> TranslateDml(Statement statement, List<Token> source)
        {
            var tokens = new List<Token>(source);
            RemoveTableHints(tokens);
            MapFunctionsAndCasts(tokens);
            OffsetFetchToLimit(tokens);
            TopToLimit(tokens);
            if (statement.Kind is StatementKind.Insert or StatementKind.Update or StatementKind.Delete)
            {
                OutputToReturning(statement, tokens);
            }
            if (statement.Kind == StatementKind.Delete)
            {
                tokens = RewriteDeleteTopJoin(statement, tokens);
            }
            return tokens;
        }

        private static void RemoveTableHints(List<Token> tokens)
        {
            for (int i = 0; i + 2 < tokens.Count; i++)
            {
                if (tokens[i].Is("WITH") && tokens[i + 1].IsSymbol("(") && tokens[i + 2].Kind == TokenKind.Word && TableHints.Contains(tokens[i + 2].Text))
                {
                    tokens.RemoveRange(i, Close(tokens, i + 1) - i + 1);
                }
            }
        }

        /// <summary>SCOPE_IDENTITY() → last_insert_rowid(); CAST(x AS sqlservertype) → CAST(x AS sqlitetype).</summary>
        private static void MapFunctionsAndCasts(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (tokens[i].Is("SCOPE_IDENTITY"))
                {
                    tokens[i] = new Token(TokenKind.Word, "last_insert_rowid");
                }
                else if (tokens[i].Is("CAST") && i + 1 < tokens.Count && tokens[i + 1].IsSymbol("("))
                {
                    int close = Close(tokens, i + 1);
                    int type = -1;
                    for (int a = Find(tokens, i + 2, t => t.Is("AS"), close); a >= 0; a = Find(tokens, a + 1, t => t.Is("AS"), close))
                    {
                        type = a + 1;
                    }
                    SqlType sqlType = type > 0 ? SqlType.Parse(Render(tokens.GetRange(type, close - type))) : null;
                    if (sqlType != null)
                    {
                        tokens.RemoveRange(type, close - type);
                        tokens.Insert(type, new Token(TokenKind.Word, sqlType.SqliteCastType));
                    }
                }
            }
        }

        /// <summary><c>OFFSET s ROWS [FETCH NEXT m ROWS ONLY]</c> → <c>LIMIT m OFFSET s</c> / <c>LIMIT -1 OFFSET s</c>.</summary>
        private static void OffsetFetchToLimit(List<Token> tokens)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                int rows = tokens[i].Is("OFFSET") ? Find(tokens, i + 1, t => t.Is("ROWS") || t.Is("ROW")) : -1;
                if (rows < 0)
                {
                    continue;
                }
                List<Token> skip = tokens.GetRange(i + 1, rows - i - 1);
                List<Token> take = new List<Token> { new Token(TokenKind.Number, "-1") };
                int end = rows + 1;
                if (end + 1 < tokens.Count && tokens[end].Is("FETCH"))
                {
                    int fetchRows = Find(tokens, end + 2, t => t.Is("ROWS") || t.Is("ROW"));
                    take = tokens.GetRange(end + 2, fetchRows - end - 2);
                    end = fetchRows + 2;
                }
                tokens.RemoveRange(i, end - i);
                var limit = new List<Token> { new Token(TokenKind.Word, "LIMIT") };
                limit.AddRange(take);
                limit.Add(new Token(TokenKind.Word, "OFFSET"));
                limit.AddRange(skip);
                tokens.InsertRange(i, limit);
                i += limit.Count - 1;
            }
        }

        /// <summary><c>SELECT TOP n</c> / <c>TOP (n)</c> → <c>LIMIT n</c> at the end of that SELECT (also in derived tables).</summary>
        private static void TopToLimit(List<Token> tokens)
        {
            for (int i = tokens.Count - 2; i >= 0; i--)
            {
                int top = i + 1;
                if (!tokens[i].Is("SELECT"))
                {
                    continue;
                }
                if (tokens[top].Is("DISTINCT"))
                {
                    top++;
                }
                if (top >= tokens.Count || !tokens[top].Is("TOP"))
                {
                    continue;
                }
                List<Token> count = TakeCount(tokens, top);
                int end = EndOfSelect(tokens, top);
                tokens.Insert(end, new Token(TokenKind.Word, "LIMIT"));
                tokens.InsertRange(end + 1, count);
            }
        }

        /// <summary>Removes <c>TOP n</c> / <c>TOP (n)</c> at <paramref name="top"/> and returns n.</summary>
        private static List<Token> TakeCount(List<Token> tokens, int top)
        {
            // Only the n or (n) after TOP is taken, so a following PERCENT or WITH TIES stays in
            // the token list instead of widening or scaling the row count as it does in SQL
            // Server.
            int last = tokens[top + 1].IsSymbol("(") ? Close(tokens, top + 1) : top + 1;
            List<Token> count = tokens.GetRange(top + 1, last - top);
            tokens.RemoveRange(top, last - top + 1);
            return count;
        }

        /// <summary>Where the SELECT containing <paramref name="start"/> ends: the parenthesis closing it, or the end.</summary>
        private static int EndOfSelect(List<Token> tokens, int start)
        {
            int depth = 0;
            for (int i = start; i < tokens.Count; i++)
            {
                depth += tokens[i].IsSymbol("(") ? 1 : tokens[i].IsSymbol(")") ? -1 : 0;
                if (depth < 0)
                {
                    return i;
                }
            }
            return tokens.Count;
        }

        /// <summary><c>OUTPUT INSERTED.x, 1</c> → <c>RETURNING x, 1</c> at the end of the statement.</summary>
        private static void OutputToReturning(Statement statement, List<Token> tokens)
        {
            int output = Find(tokens, 0, t => t.Is("OUTPUT"));
            if (output < 0)
            {
                return;
            }
            int end = Find(tokens, output + 1, t => t.Is("VALUES") || t.Is("SELECT") || t.Is("DEFAULT") || t.Is("WHERE") || t.Is("FROM"));
            end = end < 0 ? tokens.Count : end;
            List<Token> list = WithoutPseudoTables(tokens.GetRange(output + 1, end - output - 1));
            tokens.RemoveRange(output, end - output);
            tokens.Add(new Token(TokenKind.Word, "RETURNING"));
            tokens.AddRange(list);
            statement.Outputs = SplitList(list).Select(WithoutAlias).ToList();
        }

        private static List<Token> WithoutPseudoTables(List<Token> list)
        {
            var result = new List<Token>();
            for (int i = 0; i < list.Count; i++)
            {
                if ((list[i].Is("INSERTED") || list[i].Is("DELETED")) && i + 1 < list.Count && list[i + 1].IsSymbol("."))
                {
                    i++;
                    continue;
                }
                result.Add(list[i]);
            }
            return result;
        }

        /// <summary>
        /// <c>DELETE TOP (n) a FROM t a JOIN … WHERE …</c> and <c>DELETE TOP (n) FROM t WHERE …</c> →
        /// <c>DELETE FROM t WHERE rowid IN (SELECT a.rowid FROM t a JOIN … WHERE … LIMIT n)</c>.
        /// </summary>
        private static List<Token> RewriteDeleteTopJoin(Statement statement, List<Token> tokens)
        {
            int at = 1;
            List<Token> count = tokens.Count > 2 && tokens[1].Is("TOP") ? TakeCount(tokens, 1) : null;
            Token alias = null;
            if (!tokens[at].Is("FROM"))
            {
                alias = tokens[at++];
            }
            if (at >= tokens.Count || !tokens[at].Is("FROM") || (alias == null && count == null))
            {
                return tokens;
            }
            List<Token> from = tokens.GetRange(at + 1, tokens.Count - at - 1);
            string table = from[0].Text;
            if (alias != null)
            {
                for (int i = 0; i + 1 < from.Count; i++)
                {
                    int aliasAt = from[i + 1].Is("AS") ? i + 2 : i + 1;
                    bool isTable = (i == 0 || from[i - 1].Is("JOIN")) && from[i].IsName;
                    if (isTable && (string.Equals(from[i].Text, alias.Text, StringComparison.OrdinalIgnoreCase)
                        || (aliasAt < from.Count && string.Equals(from[aliasAt].Text, alias.Text, StringComparison.OrdinalIgnoreCase))))
                    {
                        table = from[i].Text;
                        break;
                    }
                }
            }
            statement.Table = table;
            var result = Tokenize($"DELETE FROM [{table.Replace("]", "]]")}] WHERE rowid IN ( SELECT");
            if (alias != null)
            {
                result.Add(alias);
                result.Add(new Token(TokenKind.Symbol, "."));
            }
            result.Add(new Token(TokenKind.Word, "rowid"));
            result.Add(new Token(TokenKind.Word, "FROM"));
            result.AddRange(from);
            if (count != null)
            {
                result.Add(new Token(TokenKind.Word, "LIMIT"));
                result.AddRange(count);
            }
            result.Add(new Token(TokenKind.Symbol, ")"));
            return result;
        }

        /// <summary>
        /// EF Core's <c>MERGE [t] USING (VALUES (…, 0), …) AS i (…, _Position) ON 1=0 WHEN NOT MATCHED THEN INSERT (…) VALUES (i.…)
        /// OUTPUT INSERTED.[Id], i._Position</c> → one <c>INSERT … RETURNING</c> per row.
        /// </summary>
        private static void TranslateMerge(Statement statement, List<Token> tokens)
        {
            // The ON condition and any WHEN MATCHED or BY SOURCE branches are not evaluated: each
            // source row becomes an INSERT, where SQL Server inserts only the rows the ON
            // condition leaves unmatched and runs the other branches for the rest.
            statement.Kind = StatementKind.Merge;
            int target = tokens[1].Is("INTO") ? 2 : 1;
            statement.Table = tokens[target].Text;
            int values = tokens.FindIndex(t => t.Is("VALUES"));
            int usingClose = Close(tokens, values - 1);
            List<List<Token>> rows = SplitList(tokens.GetRange(values + 1, usingClose - values - 1))
                .Select(r => r.GetRange(1, r.Count - 2)).ToList();
            int aliasAt = tokens[usingClose + 1].Is("AS") ? usingClose + 2 : usingClose + 1;
            string alias = tokens[aliasAt].Text;
            int columnsClose = Close(tokens, aliasAt + 1);
            List<string> sourceColumns = SplitList(tokens.GetRange(aliasAt + 2, columnsClose - aliasAt - 2)).Select(c => c[0].Text).ToList();
            int insert = Find(tokens, columnsClose + 1, t => t.Is("INSERT"));
            int insertColumnsClose = Close(tokens, insert + 1);
            List<Token> insertColumns = tokens.GetRange(insert + 1, insertColumnsClose - insert);
            int valuesOpen = insertColumnsClose + 2;
            int valuesClose = Close(tokens, valuesOpen);
            List<Token> insertValues = tokens.GetRange(valuesOpen, valuesClose - valuesOpen + 1);
            int output = Find(tokens, valuesClose + 1, t => t.Is("OUTPUT"));
            List<Token> outputList = output < 0 ? new List<Token>() : WithoutPseudoTables(tokens.GetRange(output + 1, tokens.Count - output - 1));
            foreach (List<Token> row in rows)
            {
                List<List<Token>> rowValues = SplitList(row);
                List<Token> Substitute(List<Token> expression)
                {
                    var result = new List<Token>();
                    for (int i = 0; i < expression.Count; i++)
                    {
                        int column = i + 2 < expression.Count && string.Equals(expression[i].Text, alias, StringComparison.OrdinalIgnoreCase) && expression[i + 1].IsSymbol(".")
                            ? sourceColumns.FindIndex(c => string.Equals(c, expression[i + 2].Text, StringComparison.OrdinalIgnoreCase))
                            : -1;
                        if (column >= 0)
                        {
                            result.Add(new Token(TokenKind.Symbol, "("));
                            result.AddRange(rowValues[column]);
                            result.Add(new Token(TokenKind.Symbol, ")"));
                            i += 2;
                        }
                        else
                        {
                            result.Add(expression[i]);
                        }
                    }
                    return result;
                }
                var insertTokens = new List<Token> { new Token(TokenKind.Word, "INSERT"), new Token(TokenKind.Word, "INTO"), tokens[target] };
                insertTokens.AddRange(insertColumns);
                insertTokens.Add(new Token(TokenKind.Word, "VALUES"));
                insertTokens.AddRange(Substitute(insertValues));
                var insertStatement = new Statement { Kind = StatementKind.Insert };
                List<Token> translated = TranslateDml(insertStatement, insertTokens);
                if (outputList.Count > 0)
                {
                    List<Token> returning = Substitute(outputList);
                    translated.Add(new Token(TokenKind.Word, "RETURNING"));
                    translated.AddRange(returning);
                    statement.Outputs ??= SplitList(returning).Select(WithoutAlias).ToList();
                }
                statement.Sql.Add(Render(translated));
            }
        }

        /// <summary>CREATE TABLE: IDENTITY primary key → INTEGER PRIMARY KEY AUTOINCREMENT, types → SQLite affinities.</summary>
        private static void TranslateCreateTable(Statement statement, List<Token> tokens)
        {
            statement.Kind = StatementKind.CreateTable;
            statement.Table = tokens[2].Text;
            int open = tokens.FindIndex(t => t.IsSymbol("("));
            List<List<Token>> items = SplitList(tokens.GetRange(open + 1, Close(tokens, open) - open - 1));
            var definitions = new List<string>();
            string identity = null;
            var primaryKey = new List<string>();
            foreach (List<Token> item in items)
            {
                int keyword = item.FindIndex(t => t.Is("PRIMARY"));
                if ((item[0].Is("CONSTRAINT") || item[0].Is("PRIMARY")) && keyword >= 0 && item[keyword + 1].Is("KEY"))
                {
                    int columns = item.FindIndex(t => t.IsSymbol("("));
                    primaryKey = SplitList(item.GetRange(columns + 1, Close(item, columns) - columns - 1)).Select(c => c[0].Text).ToList();
                }
                else if (!item[0].Is("CONSTRAINT") && item[0].IsName && !item[0].Is("PRIMARY") && !item[0].Is("FOREIGN") && !item[0].Is("UNIQUE") && !item[0].Is("CHECK"))
                {
                    int typeEnd = 2;
                    if (typeEnd < item.Count && item[typeEnd].IsSymbol("("))
                    {
                        typeEnd = Close(item, typeEnd) + 1;
                    }
                    SqlType type = SqlType.Parse(Render(item.GetRange(1, typeEnd - 1))) ?? SqlType.NVarChar;
                    statement.Columns.Add(new KeyValuePair<string, SqlType>(item[0].Text, type));
                    if (item.Any(t => t.Is("IDENTITY")))
                    {
                        identity = item[0].Text;
                    }
                }
            }
            bool identityKey = identity != null && (primaryKey.Count == 0 || (primaryKey.Count == 1 && string.Equals(primaryKey[0], identity, StringComparison.OrdinalIgnoreCase)));
            int column = 0;
            foreach (List<Token> item in items)
            {
                bool isConstraint = item[0].Is("CONSTRAINT") || item[0].Is("PRIMARY") || item[0].Is("FOREIGN") || item[0].Is("UNIQUE") || item[0].Is("CHECK");
                if (isConstraint)
                {
                    bool isPrimaryKey = item.Any(t => t.Is("PRIMARY"));
                    if (!(isPrimaryKey && identityKey))
                    {
                        definitions.Add(Render(item.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED"))));
                    }
                    continue;
                }
                KeyValuePair<string, SqlType> definition = statement.Columns[column++];
                string name = new Token(TokenKind.Name, definition.Key).ToString();
                if (identityKey && string.Equals(definition.Key, identity, StringComparison.OrdinalIgnoreCase))
                {
                    definitions.Add(name + " INTEGER PRIMARY KEY AUTOINCREMENT");
                    continue;
                }
                var text = new StringBuilder(name + " " + definition.Value.SqliteDeclaration);
                int typeEnd = item.Count > 2 && item[2].IsSymbol("(") ? Close(item, 2) + 1 : 2;
                for (int i = typeEnd; i < item.Count; i++)
                {
                    if (item[i].Is("IDENTITY"))
                    {
                        // The IDENTITY seed and increment are dropped. The sole-key identity
                        // column becomes AUTOINCREMENT, which SQLite numbers from 1 in steps of 1
                        // on an empty table. An IDENTITY column that is not the sole primary key
                        // gets no generated values at all. SQL Server numbers both kinds of column
                        // from the given seed by the given increment.
                        i = i + 1 < item.Count && item[i + 1].IsSymbol("(") ? Close(item, i + 1) : i;
                    }
                    else if (item[i].Is("DEFAULT"))
                    {
                        int end = i + 1 < item.Count && item[i + 1].IsSymbol("(") ? Close(item, i + 1)
                            : i + 2 < item.Count && item[i + 2].IsSymbol("(") ? Close(item, i + 2)
                            : i + 1 < item.Count && item[i + 1].IsSymbol("-") ? i + 2 : i + 1;
                        List<Token> value = item.GetRange(i + 1, end - i);
                        MapFunctionsAndCasts(value);
                        text.Append(" DEFAULT (").Append(Render(value)).Append(')');
                        i = end;
                    }
                    else
                    {
                        text.Append(' ').Append(item[i]);
                    }
                }
                definitions.Add(text.ToString());
            }
            statement.Sql.Add($"CREATE TABLE {tokens[2]} (\n    {string.Join(",\n    ", definitions)}\n)");
        }

        /// <summary>CREATE [UNIQUE] [NONCLUSTERED] INDEX … ON t (…) [INCLUDE (…)] [WHERE …] [WITH (…)].</summary>
        private static List<Token> TranslateCreateIndex(List<Token> tokens)
        {
            var result = tokens.Where(t => !t.Is("CLUSTERED") && !t.Is("NONCLUSTERED")).ToList();
            // INCLUDE columns and WITH index options are removed, so the index holds only its key
            // columns, unlike SQL Server, which also stores the included columns in the index.
            foreach (string clause in new[] { "INCLUDE", "WITH" })
            {
                int at = result.FindIndex(t => t.Is(clause));
                if (at >= 0 && at + 1 < result.Count && result[at + 1].IsSymbol("("))
                {
                    result.RemoveRange(at, Close(result, at + 1) - at + 1);
                }
            }
            return result;
        }
    }
}
