// Stand-in for COSystemLib's DataSource: runs the library's T-SQL on the SQLite file named by the
// connection string "COSystemLib" in the host's .config, in place of SQL Server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using COSystemLib.Base;
using Mono.Data.Sqlite;

namespace COSystemLib
{
    public static class DataSource
    {
        static DataSource()
        {
            SqlFunctions.Register();
        }

        public static ReturnCode Query(string sql, ParameterList pl, DataTable dt)
        {
            return Run(pl, dt, null, engine => engine.RunBatch(sql));
        }

        public static ReturnCode Query(string sql, DataSet ds)
        {
            return Run(null, null, ds, engine => engine.RunBatch(sql));
        }

        // a script runs its GO batches in turn
        public static ReturnCode Execute(string sql, ParameterList pl)
        {
            return Run(pl, null, null, engine =>
            {
                foreach (string batch in Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim().Length > 0) engine.RunBatch(batch);
            });
        }

        public static ReturnCode RunProc(string name, ParameterList pl)
        {
            return RunProc(name, pl, null, null);
        }

        public static ReturnCode RunProc(string name, ParameterList pl, DataTable dt)
        {
            return RunProc(name, pl, dt, null);
        }

        public static ReturnCode RunProc(string name, ParameterList pl, DataSet ds)
        {
            return RunProc(name, pl, null, ds);
        }

        static ReturnCode RunProc(string name, ParameterList pl, DataTable dt, DataSet ds)
        {
            Dictionary<string, Variable> given = Scope(pl);
            return Run(null, dt, ds, engine => engine.RunProc(name, given));
        }

        static Dictionary<string, Variable> Scope(ParameterList pl)
        {
            Dictionary<string, Variable> vars = TSqlEngine.NewScope();
            if (pl != null)
                foreach (Parameter p in pl.Items)
                {
                    Variable v = new Variable { Type = TypeName(p.Type), Length = p.Size };
                    if (TSqlTranslator.TypeOf(v.Type) == Ty.Num) v.Length = 0;
                    v.Value = TSqlEngine.Convert(v, p.Value);
                    vars[p.Name.StartsWith("@") ? p.Name : "@" + p.Name] = v;
                }
            return vars;
        }

        static string TypeName(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt: case SqlDbType.Int: case SqlDbType.SmallInt: case SqlDbType.TinyInt: case SqlDbType.Bit:
                    return "bigint";
                case SqlDbType.Decimal: case SqlDbType.Float: case SqlDbType.Money: case SqlDbType.Real:
                    return "decimal";
                case SqlDbType.DateTime: case SqlDbType.Date: case SqlDbType.SmallDateTime: case SqlDbType.DateTime2:
                    return "datetime";
            }
            return "varchar";
        }

        static ReturnCode Run(ParameterList pl, DataTable dt, DataSet ds, Action<TSqlEngine> work)
        {
            ReturnCode rc = new ReturnCode();
            List<DataTable> results = new List<DataTable>();
            try
            {
                using (SqliteConnection conn = new SqliteConnection(Settings.ConnectionString))
                {
                    conn.Open();
                    using (SqliteCommand pragma = new SqliteCommand("PRAGMA synchronous = OFF", conn)) pragma.ExecuteNonQuery();
                    using (SqliteTransaction tx = conn.BeginTransaction())
                    {
                        TSqlEngine engine = new TSqlEngine(conn, Scope(pl), results);
                        try
                        {
                            work(engine);
                        }
                        finally
                        {
                            tx.Commit();
                        }
                        rc.Code = engine.ReturnValue ?? 100;
                    }
                }
            }
            catch (Exception ex)
            {
                rc.Code = -100;
                rc.Summary = ex.Message;
            }
            if (dt != null)
            {
                dt.Reset();
                if (results.Count > 0)
                {
                    foreach (DataColumn c in results[0].Columns) dt.Columns.Add(c.ColumnName, c.DataType);
                    foreach (DataRow r in results[0].Rows) dt.Rows.Add(r.ItemArray);
                }
            }
            if (ds != null)
                for (int i = 0; i < results.Count; i++)
                {
                    results[i].TableName = i == 0 ? "Table" : "Table" + i;
                    ds.Tables.Add(results[i]);
                }
            return rc;
        }
    }
}
