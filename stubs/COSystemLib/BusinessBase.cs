// Stand-in for COSystemLib's BusinessBase: builds the statement of a submit on its table from its Parameters.
using System;
using System.Collections.Generic;
using System.Data;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace COSystemLib
{
    public class BusinessBase
    {
        public enum OperatorType { Add, Insert, New, add, Edit, Update, edit, Del, Delete, delete, Select, Query, Retrieve }
        public enum LoggerType { AddLogger, Own, Operate, LocalAndRemote, Log, LogAll }

        public string TableName;
        public ParameterList Parameters = new ParameterList();
        public DataTable Datatable = new DataTable();

        public BusinessBase(string tableName)
        {
            TableName = tableName;
        }

        static string Group(OperatorType type)
        {
            switch (type)
            {
                case OperatorType.Add: case OperatorType.Insert: case OperatorType.New: case OperatorType.add: return "add";
                case OperatorType.Edit: case OperatorType.Update: case OperatorType.edit: return "edit";
                case OperatorType.Del: case OperatorType.Delete: case OperatorType.delete: return "delete";
            }
            return "select";
        }

        public int submit(OperatorType type)
        {
            string where = " WHERE 1=1" + string.Concat(Parameters.Conditions);
            List<string> columns = new List<string>(), names = new List<string>(), sets = new List<string>();
            foreach (Parameter p in Parameters.Items)
            {
                string name = p.Name.StartsWith("@") ? p.Name : "@" + p.Name;
                columns.Add(name.Substring(1));
                names.Add(name);
                sets.Add(name.Substring(1) + " = " + name);
            }
            switch (Group(type))
            {
                case "add": return submit("INSERT INTO " + TableName + " (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", names) + ")", type);
                case "edit": return submit("UPDATE " + TableName + " SET " + string.Join(",", sets) + where, type);
                case "delete": return submit("DELETE FROM " + TableName + where, type);
            }
            return submit("SELECT * FROM " + TableName + where, type);
        }

        public int submit(OperatorType type, LoggerType logger)
        {
            int code = submit(type);
            new SystemOperationLog().add(TableName + " " + type + " " + logger + " " + code);
            return code;
        }

        public int submit(string sql, OperatorType type)
        {
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, Parameters, dt);
            if (Group(type) == "select") Datatable = dt;
            Parameters.clareParameters();
            return rc.Code;
        }

        public int find(string condition)
        {
            return submit("SELECT * FROM " + TableName + " WHERE " + condition, OperatorType.Select);
        }

        public virtual int findAll()
        {
            return submit("SELECT * FROM " + TableName, OperatorType.Select);
        }

        public virtual long getMaxBusinessId()
        {
            DataTable dt = new DataTable();
            DataSource.Query("SELECT ISNULL(MAX(ID),0) FROM " + TableName, null, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 0;
        }
    }

    public class SystemCondition : BusinessBase
    {
        public SystemCondition() : base("System_Condition") { }
    }
}
