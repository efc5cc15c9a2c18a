// Stand-in for SQL Server (part of the COSystemLib stand-in): splits T-SQL text into tokens.
using System;
using System.Collections.Generic;
using System.Text;

namespace COSystemLib
{
    internal enum TokKind { Word, Var, Str, Num, Op }

    internal class Token
    {
        public TokKind Kind;
        public string Text;
        public string Upper { get { return Kind == TokKind.Word ? Text.ToUpperInvariant() : Text; } }
        public Token(TokKind kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) { return (Kind == TokKind.Word || Kind == TokKind.Op) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase); }
    }

    internal static class TSqlLexer
    {
        public static List<Token> Tokenize(string sql)
        {
            List<Token> list = new List<Token>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    list.Add(new Token(TokKind.Str, sb.ToString()));
                    continue;
                }
                if (c == '[' || c == '"')
                {
                    // A doubled ]] inside brackets ends the name here, where SQL Server reads it
                    // as one ].
                    int end = sql.IndexOf(c == '[' ? ']' : '"', i + 1);
                    if (end < 0) end = n - 1;
                    list.Add(new Token(TokKind.Word, "\"" + sql.Substring(i + 1, end - i - 1) + "\""));
                    i = end + 1;
                    continue;
                }
                if (c == '@')
                {
                    int s = i++;
                    while (i < n && (IsWordChar(sql[i]) || sql[i] == '@')) i++;
                    list.Add(new Token(TokKind.Var, sql.Substring(s, i - s)));
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int s = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    list.Add(new Token(TokKind.Num, sql.Substring(s, i - s)));
                    continue;
                }
                if (IsWordChar(c))
                {
                    int s = i;
                    while (i < n && IsWordChar(sql[i])) i++;
                    list.Add(new Token(TokKind.Word, sql.Substring(s, i - s)));
                    continue;
                }
                if (i + 1 < n)
                {
                    string two = sql.Substring(i, 2);
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "||" || two == "!<" || two == "!>")
                    {
                        list.Add(new Token(TokKind.Op, two));
                        i += 2;
                        continue;
                    }
                }
                list.Add(new Token(TokKind.Op, c.ToString()));
                i++;
            }
            return DropHints(list);
        }

        static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
        }

        // WITH(NOLOCK) in every spelling and the dbo. schema are dropped
        static List<Token> DropHints(List<Token> list)
        {
            List<Token> result = new List<Token>();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Is("WITH") && i + 3 < list.Count && list[i + 1].Is("(") && list[i + 2].Is("NOLOCK") && list[i + 3].Is(")"))
                {
                    i += 3;
                    continue;
                }
                if (list[i].Is("dbo") && i + 1 < list.Count && list[i + 1].Is("."))
                {
                    i++;
                    continue;
                }
                result.Add(list[i]);
            }
            return result;
        }
    }
}
