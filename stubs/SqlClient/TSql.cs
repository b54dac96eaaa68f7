// Stands in for SQL Server's own reading of T-SQL (System.Data.SqlClient carried to PostgreSQL through Npgsql):
// carries the T-SQL that LANREVO sends over to PostgreSQL's dialect. Plain statements become one Npgsql command;
// batches with DECLARE/SET/IF/WHILE are run here statement by statement. Functions and operators are in compat.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;

namespace System.Data.SqlClient
{
    internal class Token
    {
        public string Text;
        public char Kind;     // w word, s string, n number, p punctuation
        public bool Space;    // whitespace before it

        public Token(string text, char kind, bool space) { Text = text; Kind = kind; Space = space; }

        public bool Is(string word) { return Kind == 'w' && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
    }

    internal class Statement
    {
        public string Kind;             // SQL, DECLARE, SET, IF, WHILE, BLOCK
        public List<Token> Tokens = new List<Token>();
        public string Variable;         // SET
        public Statement Then, Else;    // IF, WHILE (Then is the body)
        public List<Statement> Body = new List<Statement>();
    }

    internal static class TSql
    {
        /// <summary>
        /// Only these words begin a new statement: a batch word such as EXEC, CREATE or GOTO is
        /// read as part of the statement before it, and BREAK or CONTINUE inside WHILE is not
        /// treated as loop control.
        /// </summary>
        static readonly string[] StatementWords = { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "WHILE", "BEGIN", "END", "ELSE", "DROP", "RETURN", "PRINT" };

        public static string CallProcedure(string name, SqlParameterCollection parameters)
        {
            // A procedure runs here as a PostgreSQL function call, SELECT * FROM name(a => @a,
            // ...), with each argument named by the lower-cased parameter name; for a parameter
            // @Id this builds id => @Id, where SqlClient would execute the SQL Server procedure
            // itself.
            StringBuilder sb = new StringBuilder("SELECT * FROM " + name.Trim().Trim('[', ']') + "(");
            bool first = true;
            foreach (SqlParameter p in parameters)
            {
                if (!first) sb.Append(", ");
                sb.Append(p.Name.ToLowerInvariant()).Append(" => @").Append(p.Name);
                first = false;
            }
            return sb.Append(")").ToString();
        }

        // The batch as statements; plain is its PostgreSQL text when every statement is plain SQL (run as one command), else null.
        public static List<Statement> Parse(string sql, out string plain)
        {
            List<Token> tokens = Lex(sql);
            int i = 0;
            List<Statement> list = new List<Statement>();
            while (i < tokens.Count)
            {
                Statement s = ParseStatement(tokens, ref i);
                if (s != null) list.Add(s);
            }
            plain = null;
            foreach (Statement s in list)
                if (s.Kind != "SQL") return list;
            StringBuilder sb = new StringBuilder();
            foreach (Statement s in list)
            {
                if (sb.Length > 0) sb.Append(";\n");
                sb.Append(Translate(s.Tokens));
            }
            plain = sb.ToString();
            return list;
        }

        // ---- lexing ----

        static List<Token> Lex(string s)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            bool space = false;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    while (i < s.Length && s[i] != '\n') i++;
                    space = true;
                    continue;
                }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2);
                    i = end < 0 ? s.Length : end + 2;
                    space = true;
                    continue;
                }
                int start = i;
                Token t;
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    // 'text' with '' inside; N'text' is the same string in PostgreSQL
                    if (c != '\'') { i++; start = i; }
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'' && i + 1 < s.Length && s[i + 1] == '\'') i += 2;
                        else if (s[i] == '\'') { i++; break; }
                        else i++;
                    }
                    t = new Token(s.Substring(start, i - start), 's', space);
                }
                else if (c == '[')
                {
                    // [name] is a plain name; ]] inside stands for ]
                    StringBuilder name = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == ']' && i + 1 < s.Length && s[i + 1] == ']') { name.Append(']'); i += 2; }
                        else if (s[i] == ']') { i++; break; }
                        else name.Append(s[i++]);
                    }
                    // Bracket quoting is dropped, so [Order Date] reaches PostgreSQL as the bare
                    // words Order Date and any bracketed name is read unquoted and folded to lower
                    // case, where SQL Server takes it as one delimited identifier.
                    t = new Token(name.ToString(), 'w', space);
                }
                else if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    t = new Token(s.Substring(start, i - start), 'w', space);
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    t = new Token(s.Substring(start, i - start), 'n', space);
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=") i += 2;
                    else i++;
                    t = new Token(s.Substring(start, i - start), 'p', space);
                }
                list.Add(t);
                space = false;
            }
            return list;
        }

        // ---- splitting a batch into statements ----

        static bool IsStatementWord(Token t)
        {
            if (t.Kind != 'w') return false;
            foreach (string w in StatementWords)
                if (t.Is(w)) return true;
            return false;
        }

        // Tokens from i up to where the next statement begins (at paren depth 0, outside CASE ... END).
        static List<Token> TakeUntilNextStatement(List<Token> tokens, ref int i)
        {
            List<Token> result = new List<Token>();
            int depth = 0, cases = 0;
            string first = null;
            bool values = false;
            while (i < tokens.Count)
            {
                Token t = tokens[i];
                if (depth == 0 && cases == 0)
                {
                    if (t.Text == ";") break;
                    if (result.Count > 0 && IsStatementWord(t))
                    {
                        Token prev = result[result.Count - 1];
                        bool goesOn = false;
                        if (t.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT"))) goesOn = true;
                        if (t.Is("SELECT") && first == "INSERT" && !values) goesOn = true;
                        if (t.Is("SET") && first == "UPDATE") goesOn = true;
                        if (t.Is("IF") && prev.Is("TABLE")) goesOn = true;
                        if (!goesOn) break;
                    }
                }
                if (first == null) first = t.Text.ToUpperInvariant();
                if (t.Is("VALUES")) values = true;
                if (t.Text == "(") depth++;
                if (t.Text == ")") depth--;
                if (t.Is("CASE")) cases++;
                if (t.Is("END") && cases > 0) cases--;
                result.Add(t);
                i++;
            }
            return result;
        }

        static Statement ParseStatement(List<Token> tokens, ref int i)
        {
            Token t = tokens[i];
            Statement s = new Statement();
            if (t.Text == ";") { i++; return null; }
            if (t.Is("BEGIN"))
            {
                i++;
                s.Kind = "BLOCK";
                while (i < tokens.Count && !tokens[i].Is("END"))
                {
                    Statement inner = ParseStatement(tokens, ref i);
                    if (inner != null) s.Body.Add(inner);
                }
                i++;
                return s;
            }
            if (t.Is("IF") || t.Is("WHILE"))
            {
                i++;
                s.Kind = t.Text.ToUpperInvariant();
                s.Tokens = TakeUntilNextStatement(tokens, ref i);
                s.Then = NextStatement(tokens, ref i);
                if (s.Kind == "IF")
                {
                    int j = i;
                    while (j < tokens.Count && tokens[j].Text == ";") j++;
                    if (j < tokens.Count && tokens[j].Is("ELSE"))
                    {
                        i = j + 1;
                        s.Else = NextStatement(tokens, ref i);
                    }
                }
                return s;
            }
            if (t.Is("DECLARE"))
            {
                i++;
                s.Kind = "DECLARE";
                s.Tokens = TakeUntilNextStatement(tokens, ref i);
                return s;
            }
            if (t.Is("SET") && i + 1 < tokens.Count && tokens[i + 1].Text.StartsWith("@"))
            {
                s.Kind = "SET";
                s.Variable = tokens[i + 1].Text;
                i += 3; // SET @x =
                s.Tokens = TakeUntilNextStatement(tokens, ref i);
                return s;
            }
            s.Kind = "SQL";
            s.Tokens = TakeUntilNextStatement(tokens, ref i);
            if (s.Tokens.Count == 0) { i++; return null; }
            // SET options such as SET NOCOUNT ON, and every PRINT, are dropped without running, so
            // row counts are still reported and no message is sent, where SQL Server would apply
            // the option or send the PRINT text.
            if (s.Tokens[0].Is("SET") || s.Tokens[0].Is("PRINT")) return null; // SET NOCOUNT ON and the like
            return s;
        }

        static Statement NextStatement(List<Token> tokens, ref int i)
        {
            while (i < tokens.Count)
            {
                Statement s = ParseStatement(tokens, ref i);
                if (s != null) return s;
            }
            return null;
        }

        // ---- carrying one statement (or expression) over to PostgreSQL ----

        public static string Translate(List<Token> input)
        {
            List<Token> t = new List<Token>(input);
            for (int i = 0; i < t.Count; i++)
            {
                Token k = t[i];
                bool call = i + 1 < t.Count && t[i + 1].Text == "(";
                if (k.Is("ISNULL") && call) t[i] = new Token("COALESCE", 'w', k.Space);
                else if ((k.Is("DATEADD") || k.Is("DATEDIFF")) && call && i + 2 < t.Count && t[i + 2].Kind == 'w')
                    t[i + 2] = new Token("'" + t[i + 2].Text + "'", 's', t[i + 2].Space);
                else if (k.Is("LIKE")) t[i] = new Token("ILIKE", 'w', k.Space);
                else if (k.Kind == 'w' && k.Text.StartsWith("#"))
                {
                    t[i] = new Token(k.Text.TrimStart('#'), 'w', k.Space);
                    // The # is stripped everywhere, so #t and a permanent table t name the same
                    // object here, while SQL Server keeps them apart; SELECT ... INTO #t becomes
                    // SELECT ... INTO TEMP t, a session table in both systems.
                    if (i > 0 && t[i - 1].Is("INTO") && t[0].Is("SELECT")) t.Insert(i, new Token("TEMP", 'w', true));
                }
            }
            MoveTop(t);
            NameSubqueries(t);
            Unqualify(t);
            OrderNulls(t);
            StringBuilder sb = new StringBuilder();
            foreach (Token k in t)
            {
                if (sb.Length > 0 && k.Space) sb.Append(' ');
                sb.Append(k.Text);
            }
            return sb.ToString();
        }

        // SELECT [DISTINCT] TOP n / TOP (n) ... becomes SELECT [DISTINCT] ... LIMIT n at the end of that SELECT.
        static void MoveTop(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int j = i + 1;
                if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL"))) j++;
                if (j >= t.Count || !t[j].Is("TOP")) continue;
                int k = j + 1 < t.Count && t[j + 1].Text == "(" ? Close(t, j + 1) + 1 : j + 2;
                List<Token> count = t.GetRange(j + 1, k - j - 1);
                t.RemoveRange(j, k - j);
                int end = j, d = 0;
                while (end < t.Count)
                {
                    if (t[end].Text == "(") d++;
                    if (t[end].Text == ")") { if (d == 0) break; d--; }
                    end++;
                }
                count[0] = new Token(count[0].Text, count[0].Kind, true);
                count.Insert(0, new Token("LIMIT", 'w', true));
                t.InsertRange(end, count);
            }
        }

        // A select-list item that is only (SELECT ...) has no name in SQL Server; PostgreSQL would take the inner
        // column's name, which can make ORDER BY ambiguous, so it gets PostgreSQL's name for unnamed columns.
        static void NameSubqueries(List<Token> t)
        {
            for (int s = 0; s < t.Count; s++)
            {
                if (!t[s].Is("SELECT")) continue;
                int i = s + 1, start = i, depth = 0;
                if (i < t.Count && t[i].Is("DISTINCT")) start = ++i;
                for (; i <= t.Count; i++)
                {
                    bool end = i == t.Count || (depth == 0 && (t[i].Is("FROM") || t[i].Is("INTO") || t[i].Is("WHERE") || t[i].Is("ORDER") || t[i].Is("GROUP") || t[i].Text == ")"));
                    if (end || (depth == 0 && t[i].Text == ","))
                    {
                        if (i - start > 2 && t[start].Text == "(" && t[start + 1].Is("SELECT") && Close(t, start) == i - 1)
                        {
                            t.Insert(i, new Token("AS \"?column?\"", 'w', true));
                            i++;
                        }
                        if (end) break;
                        start = i + 1;
                        continue;
                    }
                    if (t[i].Text == "(") depth++;
                    if (t[i].Text == ")") depth--;
                }
            }
        }

        // SQL Server orders NULL below every value: each ORDER BY item gets NULLS FIRST, or NULLS LAST when DESC.
        static void OrderNulls(List<Token> t)
        {
            for (int i = 0; i + 1 < t.Count; i++)
            {
                if (!t[i].Is("ORDER") || !t[i + 1].Is("BY")) continue;
                for (int j = i + 2, depth = 0; ; j++)
                {
                    bool end = j == t.Count || (depth == 0 && (t[j].Text == ")" || t[j].Is("LIMIT")));
                    if (end || (depth == 0 && t[j].Text == ","))
                    {
                        string nulls = t[j - 1].Is("DESC") ? "NULLS LAST" : "NULLS FIRST";
                        t.Insert(j++, new Token(nulls, 'w', true));
                        if (end) break;
                        continue;
                    }
                    if (t[j].Text == "(") depth++;
                    if (t[j].Text == ")") depth--;
                }
            }
        }

        static int Close(List<Token> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Text == "(") depth++;
                if (t[i].Text == ")" && --depth == 0) return i;
            }
            return -1;
        }

        // UPDATE t SET t.col = ... and INSERT INTO t (t.col, ...): PostgreSQL takes the target columns unqualified.
        static void Unqualify(List<Token> t)
        {
            int i = 0, stop = t.Count;
            if (t.Count > 0 && t[0].Is("UPDATE"))
            {
                while (i < t.Count && !t[i].Is("SET")) i++;
                for (int depth = 0, j = i; j < t.Count; j++)
                {
                    if (t[j].Text == "(") depth++;
                    if (t[j].Text == ")") depth--;
                    if (depth == 0 && (t[j].Is("WHERE") || t[j].Is("FROM"))) { stop = j; break; }
                }
            }
            else if (t.Count > 0 && t[0].Is("INSERT"))
            {
                while (i < t.Count && t[i].Text != "(") i++;
                stop = i < t.Count ? Close(t, i) : i;
            }
            else return;
            for (; i + 3 < stop; i++)
            {
                bool target = t[i].Is("SET") || t[i].Text == "," || t[i].Text == "(";
                if (target && t[i + 1].Kind == 'w' && t[i + 2].Text == "." && t[i + 3].Kind == 'w')
                {
                    t[i + 3] = new Token(t[i + 3].Text, 'w', t[i + 1].Space);
                    t.RemoveRange(i + 1, 2);
                    stop -= 2;
                }
            }
        }

        // ---- running a batch with variables and control flow, statement by statement ----

        public static SqlDataReader Run(List<Statement> batch, SqlCommand command, out int affected)
        {
            List<SqlParameter> vars = new List<SqlParameter>(command.Parameters);
            List<DataTable> results = new List<DataTable>();
            affected = -1;
            foreach (Statement s in batch)
                Run(s, command, vars, results, ref affected);
            if (results.Count == 0) results.Add(new DataTable());
            // Every statement has run and every result set is held in memory before the reader is
            // returned, so an error in a later statement surfaces here rather than when NextResult
            // reaches it, as it would with SqlClient's streamed results.
            return new SqlDataReader(new DataTableReader(results.ToArray()), null);
        }

        static void Run(Statement s, SqlCommand command, List<SqlParameter> vars, List<DataTable> results, ref int affected)
        {
            if (s == null) return;
            switch (s.Kind)
            {
                case "BLOCK":
                    foreach (Statement inner in s.Body) Run(inner, command, vars, results, ref affected);
                    break;
                case "DECLARE":
                    Declare(s.Tokens, vars);
                    break;
                case "SET":
                    Find(vars, s.Variable).Value = Scalar("SELECT " + Translate(s.Tokens), command, vars);
                    break;
                case "IF":
                    if (Condition(s.Tokens, command, vars)) Run(s.Then, command, vars, results, ref affected);
                    else Run(s.Else, command, vars, results, ref affected);
                    break;
                case "WHILE":
                    while (Condition(s.Tokens, command, vars)) Run(s.Then, command, vars, results, ref affected);
                    break;
                default:
                    using (NpgsqlCommand cmd = Npgsql(Translate(s.Tokens), command, vars))
                    using (NpgsqlDataReader r = cmd.ExecuteReader())
                    {
                        if (r.FieldCount > 0) results.Add(Buffer(r));
                        else if (r.RecordsAffected >= 0) affected = Math.Max(affected, 0) + r.RecordsAffected;
                    }
                    break;
            }
        }

        // DECLARE @a [AS] type[(n)], @b [AS] type ...: each variable is a parameter of the statements that follow.
        static void Declare(List<Token> tokens, List<SqlParameter> vars)
        {
            for (int i = 0; i < tokens.Count; i++)
            {
                if (!tokens[i].Text.StartsWith("@") || (i > 0 && tokens[i - 1].Text != ",")) continue;
                int k = i + 1 < tokens.Count && tokens[i + 1].Is("AS") ? i + 2 : i + 1;
                string type = k < tokens.Count ? tokens[k].Text.ToLowerInvariant() : "";
                // Types map coarsely here: bigint, smallint and tinyint become Int, real becomes
                // Float, and nvarchar, uniqueidentifier and any other type not matched become
                // VarChar.
                SqlDbType t = SqlDbType.VarChar;
                if (type == "bit") t = SqlDbType.Bit;
                else if (type.EndsWith("int")) t = SqlDbType.Int;
                else if (type == "real" || type == "float") t = SqlDbType.Float;
                else if (type == "money" || type == "numeric" || type == "decimal") t = SqlDbType.Decimal;
                else if (type.Contains("date")) t = SqlDbType.DateTime;
                SqlParameter p = new SqlParameter(tokens[i].Text, t);
                // An initial value, as in DECLARE @n int = 5, is skipped: every declared variable
                // starts as NULL here, where SQL Server would start @n at 5.
                p.Value = DBNull.Value;
                vars.Add(p);
            }
        }

        static SqlParameter Find(List<SqlParameter> vars, string name)
        {
            foreach (SqlParameter p in vars)
                if (string.Equals(p.Name, name.TrimStart('@'), StringComparison.OrdinalIgnoreCase)) return p;
            throw new InvalidOperationException("Must declare the scalar variable \"" + name + "\".");
        }

        static bool Condition(List<Token> cond, SqlCommand command, List<SqlParameter> vars)
        {
            object v = Scalar("SELECT CASE WHEN " + Translate(cond) + " THEN 1 ELSE 0 END", command, vars);
            return Convert.ToInt32(v) == 1;
        }

        static object Scalar(string sql, SqlCommand command, List<SqlParameter> vars)
        {
            using (NpgsqlCommand cmd = Npgsql(sql, command, vars))
            using (NpgsqlDataReader r = cmd.ExecuteReader())
                return r.Read() ? r.GetValue(0) : DBNull.Value;
        }

        static NpgsqlCommand Npgsql(string sql, SqlCommand command, List<SqlParameter> vars)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, command.Connection.Inner);
            cmd.CommandTimeout = command.CommandTimeout;
            foreach (SqlParameter p in vars) cmd.Parameters.Add(p.ToNpgsql());
            return cmd;
        }

        static DataTable Buffer(DbDataReader r)
        {
            DataTable table = new DataTable();
            for (int c = 0; c < r.FieldCount; c++)
            {
                string name = r.GetName(c);
                while (table.Columns.Contains(name)) name += "_";
                table.Columns.Add(name, r.GetFieldType(c));
            }
            object[] values = new object[r.FieldCount];
            while (r.Read())
            {
                r.GetValues(values);
                table.Rows.Add(values);
            }
            return table;
        }
    }
}
