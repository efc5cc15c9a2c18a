// Stand-in for SQL Server (part of the COSystemLib stand-in): runs T-SQL batches and procedures on SQLite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Mono.Data.Sqlite;

namespace COSystemLib
{
    internal class TSqlEngine
    {
        readonly SqliteConnection conn;
        readonly Dictionary<string, Variable> vars;
        public readonly List<DataTable> Results;
        public int? ReturnValue;
        bool returned;

        public TSqlEngine(SqliteConnection connection, Dictionary<string, Variable> variables, List<DataTable> results)
        {
            conn = connection;
            vars = variables;
            Results = results;
        }

        public static Dictionary<string, Variable> NewScope()
        {
            return new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        }

        public void RunBatch(string sql)
        {
            List<Token> toks = TSqlLexer.Tokenize(sql);
            if (toks.Count > 2 && toks[0].Is("CREATE") && (toks[1].Is("PROCEDURE") || toks[1].Is("PROC")))
            {
                Sql("CREATE TABLE IF NOT EXISTS __Procedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Source TEXT)", null);
                // A procedure of the same name is replaced without error here, where SQL Server's
                // CREATE PROCEDURE fails.
                Sql("INSERT OR REPLACE INTO __Procedures (Name, Source) VALUES (@n, @s)", new Dictionary<string, object> { { "@n", toks[2].Text.Trim('"') }, { "@s", sql } });
                return;
            }
            Run(TSqlParser.Parse(toks));
        }

        // runs a procedure that CREATE PROCEDURE stored, with the caller's values for its parameters
        public void RunProc(string name, Dictionary<string, Variable> given)
        {
            DataTable src = Sql("SELECT Source FROM __Procedures WHERE Name = @n", new Dictionary<string, object> { { "@n", name } });
            if (src == null || src.Rows.Count == 0) throw new Exception("Could not find stored procedure '" + name + "'.");
            List<Token> toks = TSqlLexer.Tokenize((string)src.Rows[0][0]);
            int i = 3;
            while (i < toks.Count && !toks[i].Is("AS"))
            {
                if (toks[i].Kind != TokKind.Var) { i++; continue; }
                Variable v = new Variable { Type = toks[i + 1].Text.ToLowerInvariant() };
                string pname = toks[i].Text;
                i += 2;
                if (toks[i].Is("(")) { int.TryParse(toks[i + 1].Text, out v.Length); while (!toks[i].Is(")")) i++; i++; }
                if (toks[i].Is("=")) { v.Value = toks[i + 1].Is("NULL") ? null : (object)toks[i + 1].Text; i += 2; }
                // A parameter with no default that the caller leaves out stays NULL here, where
                // SQL Server raises an error.
                Variable g;
                if (given.TryGetValue(pname, out g)) v.Value = g.Value;
                v.Value = Convert(v, v.Value);
                vars[pname] = v;
            }
            Run(TSqlParser.Parse(toks.GetRange(i + 1, toks.Count - i - 1)));
        }

        void Run(Stmt s)
        {
            if (returned) return;
            if (s is BlockStmt) { foreach (Stmt c in ((BlockStmt)s).Body) Run(c); }
            else if (s is SqlStmt) Statement(((SqlStmt)s).Toks);
            else if (s is IfStmt)
            {
                IfStmt f = (IfStmt)s;
                if (Cond(f.Cond)) Run(f.Then);
                else if (f.Else != null) Run(f.Else);
            }
            else if (s is WhileStmt)
            {
                WhileStmt w = (WhileStmt)s;
                // Stops after a million passes, a cap that SQL Server's WHILE does not have.
                for (int n = 0; n < 1000000 && !returned && Cond(w.Cond); n++) Run(w.Body);
            }
            else if (s is DeclareStmt) Declare(((DeclareStmt)s).Toks);
            else if (s is SetStmt) Assign(((SetStmt)s).Name, Eval(((SetStmt)s).Expr));
            else if (s is ReturnStmt)
            {
                // A bare RETURN leaves ReturnValue null here, while a SQL Server procedure returns
                // 0.
                List<Token> e = ((ReturnStmt)s).Expr;
                if (e != null) ReturnValue = System.Convert.ToInt32(Eval(e), CultureInfo.InvariantCulture);
                returned = true;
            }
            else if (s is ExecStmt)
            {
                List<Token> e = ((ExecStmt)s).Expr;
                if (e.Count > 0 && e[0].Is("("))
                {
                    new TSqlEngine(conn, NewScope(), Results).RunBatch(System.Convert.ToString(Eval(e), CultureInfo.InvariantCulture));
                    return;
                }
                // EXEC name @param = value, ...
                Dictionary<string, Variable> given = NewScope();
                // Only named arguments (@param = value) reach the procedure and positional ones
                // are dropped. OUTPUT parameters are never copied back either, unlike SQL Server.
                foreach (List<Token> arg in Split(e, 1, e.Count))
                    if (arg.Count > 2 && arg[0].Kind == TokKind.Var && arg[1].Is("="))
                        given[arg[0].Text] = new Variable { Value = Eval(arg.GetRange(2, arg.Count - 2)) };
                new TSqlEngine(conn, NewScope(), Results).RunProc(e[0].Text.Trim('"'), given);
            }
        }

        Variable Lookup(string name)
        {
            Variable v;
            return vars.TryGetValue(name, out v) ? v : null;
        }

        void Declare(List<Token> toks)
        {
            foreach (List<Token> item in Split(toks, 0, toks.Count))
            {
                int i = 1;
                if (item[i].Is("AS")) i++;
                Variable v = new Variable { Type = item[i].Text.ToLowerInvariant() };
                i++;
                // A string type declared without a length is not truncated here, while SQL
                // Server's DECLARE gives varchar or char a length of 1.
                if (i < item.Count && item[i].Is("(")) { int.TryParse(item[i + 1].Text, out v.Length); while (!item[i].Is(")")) i++; i++; }
                vars[item[0].Text] = v;
                if (i < item.Count && item[i].Is("=")) Assign(item[0].Text, Eval(item.GetRange(i + 1, item.Count - i - 1)));
            }
        }

        static List<List<Token>> Split(List<Token> toks, int start, int end)
        {
            List<List<Token>> items = new List<List<Token>>();
            int depth = 0, s = start;
            for (int i = start; i <= end; i++)
            {
                if (i < end)
                {
                    if (toks[i].Is("(")) depth++;
                    else if (toks[i].Is(")")) depth--;
                    if (depth != 0 || !toks[i].Is(",")) continue;
                }
                items.Add(toks.GetRange(s, i - s));
                s = i + 1;
            }
            return items;
        }

        void Assign(string name, object value)
        {
            Variable v = Lookup(name);
            if (v == null) throw new Exception("Must declare the scalar variable \"" + name + "\".");
            v.Value = Convert(v, value);
        }

        public static object Convert(Variable v, object value)
        {
            if (value == null || value is DBNull) return null;
            Ty ty = TSqlTranslator.TypeOf(v.Type);
            string type = v.Type;
            if (ty == Ty.Num)
            {
                bool whole = type != "decimal" && type != "numeric" && type != "float" && type != "real" && type != "money";
                // Decimal, money and float values are held as double here, so they can lose digits
                // that SQL Server keeps.
                if (value is long || value is int || value is short) return whole ? (object)System.Convert.ToInt64(value) : System.Convert.ToDouble(value);
                if (value is double || value is decimal || value is float) return whole ? (object)(long)Math.Truncate(System.Convert.ToDouble(value)) : System.Convert.ToDouble(value);
                string s = System.Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
                long l;
                double d;
                // Text such as '2.7' becomes 2 for a whole-number type here, and text that is not
                // a number is kept as it is. SQL Server raises a conversion error for both.
                if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return whole ? (object)l : (double)l;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return whole ? (object)(long)Math.Truncate(d) : d;
                return value;
            }
            if (ty == Ty.Str || type.StartsWith("date"))
            {
                string s = value is DateTime ? SqlFunctions.DateText((DateTime)value) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
                return v.Length > 0 && s.Length > v.Length ? s.Substring(0, v.Length) : s;
            }
            return value;
        }

        object Eval(List<Token> expr)
        {
            List<Token> toks = new List<Token> { new Token(TokKind.Word, "SELECT") };
            toks.AddRange(expr);
            DataTable dt = Translated(toks);
            return dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
        }

        bool Cond(List<Token> cond)
        {
            List<Token> toks = TSqlLexer.Tokenize("SELECT CASE WHEN (");
            toks.AddRange(cond);
            toks.AddRange(TSqlLexer.Tokenize(") THEN 1 ELSE 0 END"));
            return System.Convert.ToInt64(Translated(toks).Rows[0][0]) == 1;
        }

        void Statement(List<Token> toks)
        {
            if (toks[0].Is("SELECT") && toks.Count > 2 && toks[1].Kind == TokKind.Var && toks[2].Is("="))
            {
                AssignSelect(toks);
                return;
            }
            DataTable dt = Translated(toks);
            if (dt != null) Results.Add(dt);
        }

        // SELECT @a = x, @b = y [FROM ...]: assigns from the last row and gives no result set
        void AssignSelect(List<Token> toks)
        {
            int depth = 0, end = toks.Count;
            for (int i = 1; i < toks.Count; i++)
            {
                if (toks[i].Is("(")) depth++;
                else if (toks[i].Is(")")) depth--;
                else if (depth == 0 && (toks[i].Is("FROM") || toks[i].Is("WHERE") || toks[i].Is("ORDER") || toks[i].Is("GROUP"))) { end = i; break; }
            }
            List<string> names = new List<string>();
            List<Token> select = new List<Token> { toks[0] };
            foreach (List<Token> item in Split(toks, 1, end))
            {
                if (select.Count > 1) select.Add(new Token(TokKind.Op, ","));
                names.Add(item[0].Text);
                select.AddRange(item.GetRange(2, item.Count - 2));
            }
            select.AddRange(toks.GetRange(end, toks.Count - end));
            DataTable dt = Translated(select);
            if (dt.Rows.Count == 0) return;
            DataRow last = dt.Rows[dt.Rows.Count - 1];
            for (int i = 0; i < names.Count; i++) Assign(names[i], last[i]);
        }

        DataTable Translated(List<Token> toks)
        {
            TSqlTranslator tr = new TSqlTranslator(Lookup);
            string sql = tr.Translate(toks);
            return Sql(sql, tr.Bindings);
        }

        // runs one SQLite statement; its rows when it gives a result set, else null
        DataTable Sql(string sql, Dictionary<string, object> bindings)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                if (bindings != null)
                    foreach (KeyValuePair<string, object> b in bindings) cmd.Parameters.Add(new SqliteParameter(b.Key, b.Value ?? DBNull.Value));
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0) return null;
                    DataTable dt = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i), unique = name;
                        for (int n = 1; dt.Columns.Contains(unique); n++) unique = name + n;
                        dt.Columns.Add(unique, typeof(object));
                    }
                    object[] row = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(row);
                        dt.Rows.Add(row);
                    }
                    return dt;
                }
            }
        }
    }
}
