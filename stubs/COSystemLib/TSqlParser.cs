// Stand-in for SQL Server (part of the COSystemLib stand-in): parses a T-SQL batch into statements.
using System;
using System.Collections.Generic;

namespace COSystemLib
{
    internal abstract class Stmt { }
    internal class SqlStmt : Stmt { public List<Token> Toks; }
    internal class BlockStmt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    internal class IfStmt : Stmt { public List<Token> Cond; public Stmt Then, Else; }
    internal class WhileStmt : Stmt { public List<Token> Cond; public Stmt Body; }
    internal class DeclareStmt : Stmt { public List<Token> Toks; }
    internal class SetStmt : Stmt { public string Name; public List<Token> Expr; }
    internal class ReturnStmt : Stmt { public List<Token> Expr; }
    internal class ExecStmt : Stmt { public List<Token> Expr; }
    internal class NoopStmt : Stmt { }

    internal class TSqlParser
    {
        static readonly HashSet<string> Keywords = new HashSet<string> {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN",
            "EXEC", "EXECUTE", "WHILE", "COMMIT", "ROLLBACK", "PRINT", "CREATE", "DROP", "TRUNCATE", "ALTER" };

        readonly List<Token> t;
        int pos;

        public TSqlParser(List<Token> tokens) { t = tokens; }

        public static BlockStmt Parse(List<Token> tokens)
        {
            TSqlParser p = new TSqlParser(tokens);
            BlockStmt block = new BlockStmt();
            while (p.SkipSemicolons() < tokens.Count)
                block.Body.Add(p.Statement());
            return block;
        }

        int SkipSemicolons()
        {
            while (pos < t.Count && t[pos].Is(";")) pos++;
            return pos;
        }

        bool At(string word) { return pos < t.Count && t[pos].Is(word); }

        Stmt Statement()
        {
            SkipSemicolons();
            if (pos >= t.Count) return new NoopStmt();
            Token k = t[pos];
            string u = k.Kind == TokKind.Word ? k.Upper : "";
            switch (u)
            {
                case "IF":
                    {
                        pos++;
                        IfStmt s = new IfStmt { Cond = Take(End(pos, "")) };
                        s.Then = Statement();
                        SkipSemicolons();
                        if (At("ELSE")) { pos++; s.Else = Statement(); }
                        return s;
                    }
                case "WHILE":
                    {
                        pos++;
                        WhileStmt s = new WhileStmt { Cond = Take(End(pos, "")) };
                        s.Body = Statement();
                        return s;
                    }
                case "BEGIN":
                    {
                        pos++;
                        // BEGIN TRAN, COMMIT and ROLLBACK do nothing here, so a ROLLBACK undoes no
                        // change, unlike in SQL Server.
                        if (At("TRAN") || At("TRANSACTION")) { pos++; return new NoopStmt(); }
                        BlockStmt b = new BlockStmt();
                        while (SkipSemicolons() < t.Count && !At("END"))
                            b.Body.Add(Statement());
                        pos++;
                        return b;
                    }
                case "COMMIT":
                case "ROLLBACK":
                    pos++;
                    if (At("TRAN") || At("TRANSACTION")) pos++;
                    return new NoopStmt();
                case "DECLARE":
                    pos++;
                    return new DeclareStmt { Toks = Take(End(pos, "DECLARE")) };
                case "SET":
                    {
                        pos++;
                        List<Token> toks = Take(End(pos, "SET"));
                        // SET options such as NOCOUNT, whose first token is not a variable, are
                        // dropped here.
                        if (toks.Count < 2 || toks[0].Kind != TokKind.Var) return new NoopStmt();
                        return new SetStmt { Name = toks[0].Text, Expr = toks.GetRange(2, toks.Count - 2) };
                    }
                case "RETURN":
                    pos++;
                    if (pos >= t.Count || t[pos].Is(";") || (t[pos].Kind == TokKind.Word && Keywords.Contains(t[pos].Upper)))
                        return new ReturnStmt();
                    return new ReturnStmt { Expr = Take(End(pos, "")) };
                case "EXEC":
                case "EXECUTE":
                    pos++;
                    return new ExecStmt { Expr = Take(End(pos, "EXEC")) };
                case "PRINT":
                    pos++;
                    // PRINT output is discarded here instead of being sent as a message, as SQL
                    // Server does.
                    Take(End(pos, "PRINT"));
                    return new NoopStmt();
                default:
                    {
                        return new SqlStmt { Toks = Take(End(pos + 1, u)) };
                    }
            }
        }

        List<Token> Take(int end)
        {
            List<Token> r = t.GetRange(pos, end - pos);
            pos = end;
            return r;
        }

        // the index where the statement that began with the keyword 'first' ends
        int End(int i, string first)
        {
            int depth = 0, caseDepth = 0;
            bool seenSet = false, seenSource = false;
            for (; i < t.Count; i++)
            {
                Token k = t[i];
                if (k.Is("(")) { depth++; continue; }
                if (k.Is(")")) { depth--; continue; }
                if (depth > 0) continue;
                if (k.Is(";")) return i;
                if (k.Kind != TokKind.Word) continue;
                string u = k.Upper;
                if (u == "CASE") { caseDepth++; continue; }
                if (u == "VALUES") seenSource = true;
                if (!Keywords.Contains(u)) continue;
                if (u == "END" && caseDepth > 0) { caseDepth--; continue; }
                if (u == "ELSE" && caseDepth > 0) continue;
                if (u == "SELECT")
                {
                    if (i > 0 && (t[i - 1].Is("UNION") || t[i - 1].Is("ALL") || t[i - 1].Is("EXCEPT") || t[i - 1].Is("INTERSECT"))) continue;
                    if (first == "INSERT" && !seenSource) { seenSource = true; continue; }
                }
                if (u == "SET" && first == "UPDATE" && !seenSet) { seenSet = true; continue; }
                return i;
            }
            return t.Count;
        }
    }
}
