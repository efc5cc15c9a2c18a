// Stand-in for SQL Server (part of the COSystemLib stand-in): SQL Server's functions for SQLite.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace COSystemLib
{
    internal static class SqlFunctions
    {
        public static void Register()
        {
            foreach (Type type in typeof(SqlFunctions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                SqliteFunction.RegisterFunction(type);
        }

        static string Str(object o) { return o == null || o is DBNull ? null : Convert.ToString(o, CultureInfo.InvariantCulture); }
        static int Int(object o) { return Convert.ToInt32(o, CultureInfo.InvariantCulture); }

        public static DateTime Date(object o)
        {
            if (o is DateTime) return (DateTime)o;
            return DateTime.Parse(Str(o), CultureInfo.InvariantCulture);
        }

        public static string DateText(DateTime d) { return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture); }

        [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
        public class GetDate : SqliteFunction
        {
            /// <summary>
            /// Gives text in yyyy-MM-dd HH:mm:ss.fff form here, unlike SQL Server's GETDATE, which
            /// returns a datetime.
            /// </summary>
            public override object Invoke(object[] args) { return DateText(DateTime.Now); }
        }

        [SqliteFunction(Name = "charindex", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class CharIndex : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string find = Str(args[0]), s = Str(args[1]);
                if (find == null || s == null) return DBNull.Value;
                int start = args.Length > 2 ? Math.Max(Int(args[2]) - 1, 0) : 0;
                return start > s.Length ? 0 : s.IndexOf(find, start, StringComparison.OrdinalIgnoreCase) + 1;
            }
        }

        [SqliteFunction(Name = "isnumeric", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class IsNumeric : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                decimal d;
                string s = Str(args[0]);
                return s != null && decimal.TryParse(s.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? 1 : 0;
            }
        }

        [SqliteFunction(Name = "tsql_substring", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class Substring : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Str(args[0]);
                if (s == null) return DBNull.Value;
                int start = Int(args[1]), end = start + Int(args[2]);
                start = Math.Max(start, 1);
                end = Math.Min(end, s.Length + 1);
                // A negative length gives an empty string here, where SQL Server's SUBSTRING
                // raises an error.
                return end <= start ? "" : s.Substring(start - 1, end - start);
            }
        }

        [SqliteFunction(Name = "tsql_right", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Right : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Str(args[0]);
                if (s == null) return DBNull.Value;
                int n = Int(args[1]);
                return n >= s.Length ? s : s.Substring(s.Length - n);
            }
        }

        [SqliteFunction(Name = "tsql_left", Arguments = 2, FuncType = FunctionType.Scalar)]
        public class Left : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Str(args[0]);
                if (s == null) return DBNull.Value;
                int n = Int(args[1]);
                return n >= s.Length ? s : s.Substring(0, n);
            }
        }

        [SqliteFunction(Name = "stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
        public class Stuff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                string s = Str(args[0]);
                int start = Int(args[1]) - 1, len = Int(args[2]);
                if (s == null || start < 0 || start >= s.Length) return DBNull.Value;
                // A negative length inserts characters again here, where SQL Server's STUFF gives
                // NULL.
                return s.Substring(0, start) + Str(args[3]) + s.Substring(Math.Min(s.Length, start + len));
            }
        }

        // CONVERT(type(length), value[, style]) as tsql_convert('type', length, value[, style])
        [SqliteFunction(Name = "tsql_convert", Arguments = -1, FuncType = FunctionType.Scalar)]
        public class TsqlConvert : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // The style argument is never read here, unlike SQL Server's CONVERT, which
                // formats by it.
                object value = args[2];
                if (value == null || value is DBNull) return DBNull.Value;
                string type = Str(args[0]).ToLowerInvariant();
                int length = Int(args[1]);
                if (type.StartsWith("date"))
                    return DateText(Date(value));
                return TSqlEngine.Convert(new Variable { Type = type, Length = length }, value);
            }
        }

        [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
        public class DateDiff : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[1] == null || args[1] is DBNull || args[2] == null || args[2] is DBNull) return DBNull.Value;
                DateTime a = Date(args[1]), b = Date(args[2]);
                switch (Str(args[0]).ToLowerInvariant())
                {
                    case "yy": case "yyyy": case "year": return (long)(b.Year - a.Year);
                    case "m": case "mm": case "month": return (long)((b.Year - a.Year) * 12 + b.Month - a.Month);
                    case "hh": case "hour": return (long)(b.Date.AddHours(b.Hour) - a.Date.AddHours(a.Hour)).TotalHours;
                    // Counts whole elapsed minutes or seconds here, not the boundaries crossed as
                    // SQL Server does: 10:00:59 to 10:01:00 gives 0 minutes here and 1 in SQL
                    // Server.
                    case "mi": case "n": case "minute": return (long)(b - a).TotalMinutes;
                    case "ss": case "s": case "second": return (long)(b - a).TotalSeconds;
                    // Any other unit, such as week or quarter, counts days here.
                    default: return (long)(b.Date - a.Date).TotalDays;
                }
            }
        }
    }
}
