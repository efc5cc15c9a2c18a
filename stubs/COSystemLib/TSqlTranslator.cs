// Stand-in for SQL Server (part of the COSystemLib stand-in): turns one T-SQL statement into SQLite's SQL.
using System;
using System.Collections.Generic;
using System.Text;

namespace COSystemLib
{
    internal class Variable
    {
        public string Type = "";
        public int Length;
        public object Value;
    }

    internal enum Ty { Unk, Num, Str }

    internal class TSqlTranslator
    {
        List<Token> t;
        readonly Func<string, Variable> vars;
        readonly Dictionary<int, Ty> plusType = new Dictionary<int, Ty>();
        readonly HashSet<int> concat = new HashSet<int>();
        readonly HashSet<int> castOpen = new HashSet<int>(), castClose = new HashSet<int>();
        public readonly Dictionary<string, object> Bindings = new Dictionary<string, object>();

        static readonly HashSet<string> StrFuncs = new HashSet<string> { "SUBSTRING", "TSQL_SUBSTRING", "RIGHT", "LEFT", "TSQL_RIGHT", "TSQL_LEFT", "LTRIM", "RTRIM", "UPPER", "LOWER", "REPLACE", "STUFF", "CHAR", "NCHAR" };
        static readonly HashSet<string> NumFuncs = new HashSet<string> { "COUNT", "SUM", "AVG", "LEN", "LENGTH", "CHARINDEX", "DATEDIFF", "ISNUMERIC", "ABS", "ROUND", "FLOOR", "CEILING" };
        static readonly HashSet<string> Comparisons = new HashSet<string> { "=", "<>", "!=", "<", ">", "<=", ">=" };
        static readonly HashSet<string> NotFuncs = new HashSet<string> { "IN", "EXISTS", "AND", "OR", "NOT", "ON", "WHERE", "VALUES", "AS", "FROM", "JOIN", "SELECT", "THEN", "ELSE", "WHEN", "INTO", "BY", "IS" };

        public TSqlTranslator(Func<string, Variable> lookup) { vars = lookup; }

        public static Ty TypeOf(string type)
        {
            switch ((type ?? "").ToLowerInvariant())
            {
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                    return Ty.Str;
                case "int": case "bigint": case "smallint": case "tinyint": case "bit": case "decimal": case "numeric":
                case "float": case "real": case "money":
                    return Ty.Num;
            }
            return Ty.Unk;
        }

        public string Translate(List<Token> statement)
        {
            t = new List<Token>(statement);
            ForXmlPath();
            Top();
            if (t.Count > 0 && t[0].Is("SELECT")) Aliases();
            if (t.Count > 1 && t[0].Is("DELETE") && !t[1].Is("FROM")) t.Insert(1, new Token(TokKind.Word, "FROM"));
            Functions();
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("+") && IsBinary(i)) PlusResult(i, 0);
                if (t[i].Kind == TokKind.Op && Comparisons.Contains(t[i].Text) && i > 0) Compare(i);
                if (t[i].Is("IN") && i + 2 < t.Count && t[i + 1].Is("(") && t[i + 2].Is(")")) throw new Exception("Incorrect syntax near ')'.");
            }
            return Emit();
        }

        int Match(int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth == 0) return i;
            }
            return t.Count - 1;
        }

        int MatchBack(int close)
        {
            int depth = 0;
            for (int i = close; i >= 0; i--)
            {
                if (t[i].Is(")")) depth++;
                else if (t[i].Is("(") && --depth == 0) return i;
            }
            return 0;
        }

        // the end of the level that i is in: its closing parenthesis or the end
        int LevelEnd(int i)
        {
            int depth = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth < 0) return i;
            }
            return t.Count;
        }

        // (SELECT a + b FROM ... FOR XML PATH('')) becomes (SELECT group_concat(a || b, '') FROM ...)
        void ForXmlPath()
        {
            for (int i = 0; i + 5 < t.Count; i++)
            {
                if (!(t[i].Is("FOR") && t[i + 1].Is("XML") && t[i + 2].Is("PATH"))) continue;
                int close = Match(i + 3);
                t.RemoveRange(i, close - i + 1);
                int depth = 0, open = -1, from = -1;
                for (int k = i - 1; k >= 0; k--)
                {
                    if (t[k].Is(")")) depth++;
                    else if (t[k].Is("(") && --depth < 0) { open = k; break; }
                    else if (depth == 0 && t[k].Is("FROM")) from = k;
                }
                if (from < 0) from = i;
                t.Insert(from, new Token(TokKind.Op, ")"));
                t.Insert(from, new Token(TokKind.Str, ""));
                t.Insert(from, new Token(TokKind.Op, ","));
                t.Insert(open + 2, new Token(TokKind.Op, "("));
                t.Insert(open + 2, new Token(TokKind.Word, "group_concat"));
            }
        }

        // SELECT TOP n / TOP(n) becomes LIMIT n at the end of that SELECT
        void Top()
        {
            for (int i = 1; i < t.Count; i++)
            {
                if (!t[i].Is("TOP") || !(t[i - 1].Is("SELECT") || t[i - 1].Is("DISTINCT"))) continue;
                List<Token> n;
                if (t[i + 1].Is("(")) { int c = Match(i + 1); n = t.GetRange(i + 2, c - i - 2); t.RemoveRange(i, c - i + 1); }
                else { n = t.GetRange(i + 1, 1); t.RemoveRange(i, 2); }
                int end = LevelEnd(i);
                n.Insert(0, new Token(TokKind.Word, "LIMIT"));
                t.InsertRange(end, n);
            }
        }

        // SELECT name = expr becomes SELECT expr AS "name"
        void Aliases()
        {
            int i = 1;
            if (i < t.Count && (t[i].Is("DISTINCT") || t[i].Is("ALL"))) i++;
            int start = i, depth = 0;
            List<Token> result = t.GetRange(0, i);
            for (; i <= t.Count; i++)
            {
                bool end = i == t.Count;
                if (!end)
                {
                    if (t[i].Is("(")) depth++;
                    else if (t[i].Is(")")) depth--;
                    if (depth != 0 || !(t[i].Is(",") || t[i].Is("FROM") || t[i].Is("INTO") || t[i].Is("UNION") || t[i].Is("WHERE") || t[i].Is("ORDER") || t[i].Is("LIMIT"))) continue;
                }
                if (i - start > 2 && t[start].Kind == TokKind.Word && t[start + 1].Is("="))
                {
                    result.AddRange(t.GetRange(start + 2, i - start - 2));
                    result.Add(new Token(TokKind.Word, "AS"));
                    result.Add(new Token(TokKind.Word, "\"" + t[start].Text.Trim('"') + "\""));
                }
                else result.AddRange(t.GetRange(start, i - start));
                if (end || !t[i].Is(","))
                {
                    result.AddRange(t.GetRange(i, t.Count - i));
                    break;
                }
                result.Add(t[i]);
                start = i + 1;
            }
            t = result;
        }

        void Functions()
        {
            for (int i = 0; i < t.Count; i++)
            {
                Token k = t[i];
                // Inside a CREATE statement, a datetime or date column type becomes TEXT, so such
                // columns hold text, unlike SQL Server, which stores them as date types.
                if (t[0].Is("CREATE") && i > 1 && (k.Is("datetime") || k.Is("date")) && t[i - 1].Kind == TokKind.Word && (t[i - 2].Is(",") || t[i - 2].Is("(")))
                    t[i] = new Token(TokKind.Word, "TEXT");
                if (k.Kind != TokKind.Word || i + 1 >= t.Count || !t[i + 1].Is("(")) continue;
                switch (k.Upper)
                {
                    case "CONVERT":
                        {
                            string type = t[i + 2].Text;
                            int j = i + 3;
                            string len = "-1";
                            if (t[j].Is("(")) { len = t[j + 1].Kind == TokKind.Num ? t[j + 1].Text : "-1"; j = Match(j) + 1; }
                            t.RemoveRange(i, j - i);
                            t.InsertRange(i, new[] { new Token(TokKind.Word, "tsql_convert"), new Token(TokKind.Op, "("), new Token(TokKind.Str, type), new Token(TokKind.Op, ","), new Token(TokKind.Num, len) });
                            break;
                        }
                    case "DATEDIFF":
                    case "DATEADD":
                        t[i + 2] = new Token(TokKind.Str, t[i + 2].Text);
                        break;
                    case "RIGHT": t[i] = new Token(TokKind.Word, "tsql_right"); break;
                    case "LEFT": t[i] = new Token(TokKind.Word, "tsql_left"); break;
                    case "SUBSTRING": t[i] = new Token(TokKind.Word, "tsql_substring"); break;
                    case "ISNULL": t[i] = new Token(TokKind.Word, "ifnull"); break;
                    case "LEN": t[i] = new Token(TokKind.Word, "length"); break;
                    // IDENTITY(seed, increment) is removed with its arguments and the column type
                    // before it is replaced by INTEGER, so seed and increment are ignored, unlike
                    // SQL Server, which starts at the seed and steps by the increment.
                    case "IDENTITY":
                        t.RemoveRange(i, Match(i + 1) - i + 1);
                        t[i - 1] = new Token(TokKind.Word, "INTEGER");
                        if (i + 1 < t.Count && t[i].Is("PRIMARY") && t[i + 1].Is("KEY"))
                            t.Insert(i + 2, new Token(TokKind.Word, "AUTOINCREMENT"));
                        break;
                }
            }
        }

        bool IsBinary(int i)
        {
            if (i == 0) return false;
            Token p = t[i - 1];
            if (p.Kind == TokKind.Op) return p.Is(")");
            return p.Kind != TokKind.Word || p.Upper == "END" || !NotFuncs.Contains(p.Upper) && !TSqlParserKeyword(p.Upper);
        }

        static bool TSqlParserKeyword(string u)
        {
            return u == "SELECT" || u == "SET" || u == "RETURN" || u == "CASE" || u == "WHEN" || u == "THEN" || u == "ELSE";
        }

        // SQL Server's rule: + joins where neither side is a number and a side is a string
        Ty PlusResult(int i, int lo)
        {
            Ty memo;
            if (plusType.TryGetValue(i, out memo)) return memo;
            Ty l = TypeEndingAt(i - 1, lo);
            int end;
            Ty r = OperandType(i + 1, out end);
            // A column name alone is typed Unk by OperandRange, so a + b over two string columns
            // stays a numeric + here, unlike SQL Server, which concatenates them; only string
            // literals, typed variables and known string functions make + become ||.
            bool c = l != Ty.Num && r != Ty.Num && (l == Ty.Str || r == Ty.Str);
            if (c) concat.Add(i);
            return plusType[i] = c ? Ty.Str : (l == Ty.Num || r == Ty.Num ? Ty.Num : Ty.Unk);
        }

        // SQL Server's rule: a string compared with a number is compared as a number
        void Compare(int i)
        {
            int start = OperandStart(i - 1, 0), end;
            Ty l = start > 0 && IsArithmetic(start - 1) ? Ty.Unk : OperandRange(start, i - 1);
            Ty r = OperandType(i + 1, out end);
            if (end + 1 < t.Count && IsArithmetic(end + 1)) r = Ty.Unk;
            // The string side is wrapped in CAST(... AS NUMERIC), and in SQLite a string that is
            // not a number converts to 0 or to its numeric prefix, unlike SQL Server, which raises
            // a conversion error.
            if (l == Ty.Str && r == Ty.Num) { castOpen.Add(start); castClose.Add(i - 1); }
            if (l == Ty.Num && r == Ty.Str) { castOpen.Add(i + 1); castClose.Add(end); }
        }

        bool IsArithmetic(int i)
        {
            return t[i].Is("+") || t[i].Is("-") || t[i].Is("*") || t[i].Is("/") || t[i].Is("%");
        }

        Ty TypeEndingAt(int j, int lo)
        {
            if (j < lo) return Ty.Unk;
            int start = OperandStart(j, lo);
            Ty ty = OperandRange(start, j);
            if (start - 1 >= lo && t[start - 1].Is("+") && IsBinary(start - 1)) return PlusResult(start - 1, lo);
            if (start - 1 >= lo && (t[start - 1].Is("-") || t[start - 1].Is("*") || t[start - 1].Is("/") || t[start - 1].Is("%"))) return Ty.Num;
            return ty;
        }

        int OperandStart(int j, int lo)
        {
            if (t[j].Is(")"))
            {
                int p = MatchBack(j);
                if (p - 1 >= lo && t[p - 1].Kind == TokKind.Word && !NotFuncs.Contains(t[p - 1].Upper)) return p - 1;
                return p;
            }
            if (j - 2 >= lo && t[j - 1].Is(".") && t[j - 2].Kind == TokKind.Word) return j - 2;
            return j;
        }

        Ty OperandType(int i, out int end)
        {
            end = i;
            if (i >= t.Count) return Ty.Unk;
            if (t[i].Is("-") || t[i].Is("+")) { OperandType(i + 1, out end); return Ty.Num; }
            if (t[i].Is("(")) end = Match(i);
            else if (t[i].Kind == TokKind.Word && i + 1 < t.Count && t[i + 1].Is("(")) end = Match(i + 1);
            else if (t[i].Kind == TokKind.Word && i + 2 < t.Count && t[i + 1].Is(".")) end = i + 2;
            return OperandRange(i, end);
        }

        Ty OperandRange(int s, int e)
        {
            Token k = t[s];
            if (s == e)
            {
                if (k.Kind == TokKind.Str) return Ty.Str;
                if (k.Kind == TokKind.Num) return Ty.Num;
                if (k.Kind == TokKind.Var && !k.Text.StartsWith("@@")) { Variable v = vars(k.Text); return v == null ? Ty.Unk : TypeOf(v.Type); }
                return Ty.Unk;
            }
            if (k.Is("("))
            {
                if (s + 1 < e && t[s + 1].Is("SELECT")) return Ty.Unk;
                return TypeEndingAt(e - 1, s + 1);
            }
            if (k.Kind == TokKind.Word && t[s + 1].Is("("))
            {
                string u = k.Upper;
                List<int[]> args = Args(s + 1, e);
                if (u == "TSQL_CONVERT") return TypeOf(t[s + 2].Text);
                if (u == "CAST")
                {
                    for (int a = s + 2; a < e; a++) if (t[a].Is("AS")) return TypeOf(t[a + 1].Text);
                    return Ty.Unk;
                }
                if (StrFuncs.Contains(u)) return Ty.Str;
                if (NumFuncs.Contains(u)) return Ty.Num;
                if (u == "IFNULL" || u == "COALESCE" || u == "MAX" || u == "MIN")
                {
                    foreach (int[] a in args)
                    {
                        Ty ty = TypeEndingAt(a[1] - 1, a[0]);
                        if (ty != Ty.Unk) return ty;
                        if (u == "MAX" || u == "MIN") break;
                    }
                }
            }
            return Ty.Unk;
        }

        List<int[]> Args(int open, int close)
        {
            List<int[]> args = new List<int[]>();
            int depth = 0, start = open + 1;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && t[i].Is(",")) { args.Add(new[] { start, i }); start = i + 1; }
            }
            if (close > start) args.Add(new[] { start, close });
            return args;
        }

        string Emit()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < t.Count; i++)
            {
                Token k = t[i];
                bool tight = k.Is(".") || (i > 0 && t[i - 1].Is("."));
                if (sb.Length > 0 && !tight) sb.Append(' ');
                if (castOpen.Contains(i)) sb.Append("CAST(");
                if (k.Kind == TokKind.Str) sb.Append('\'').Append(k.Text.Replace("'", "''")).Append('\'');
                else if (k.Kind == TokKind.Var) sb.Append(Bind(k.Text));
                else if (concat.Contains(i)) sb.Append("||");
                else sb.Append(k.Text);
                if (castClose.Contains(i)) sb.Append(" AS NUMERIC)");
            }
            return sb.ToString();
        }

        string Bind(string name)
        {
            string u = name.ToUpperInvariant();
            if (u == "@@IDENTITY") return "last_insert_rowid()";
            if (u == "@@ROWCOUNT") return "changes()";
            Variable v = vars(name);
            if (v == null) throw new Exception("Must declare the scalar variable \"" + name + "\".");
            string p = "@__v_" + name.Substring(1).ToLowerInvariant();
            Bindings[p] = v.Value ?? DBNull.Value;
            return p;
        }
    }
}
