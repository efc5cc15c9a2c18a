// Stand-in for the maker's framework COSystemLib (COSystemLib.Base): return codes, parameter lists and helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace COSystemLib.Base
{
    public class ReturnCode
    {
        public int Code;
        public string Summary;
    }

    internal class Parameter
    {
        public string Name;
        public SqlDbType Type;
        public int Size;
        public object Value;
    }

    public class ParameterList
    {
        internal readonly List<Parameter> Items = new List<Parameter>();
        internal readonly List<string> Conditions = new List<string>();

        public void addParameter(string name, SqlDbType type, int size, object value)
        {
            Items.Add(new Parameter { Name = name, Type = type, Size = size, Value = value });
        }

        public void addParameter(string name, string value)
        {
            addParameter(name, SqlDbType.VarChar, 0, value);
        }

        public void addConditions(string andOr, string condition)
        {
            Conditions.Add(" " + andOr + " " + condition);
        }

        public void clareParameters()
        {
            Items.Clear();
            Conditions.Clear();
        }
    }

    public class PublicFuction
    {
        public static string CNullToStr(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        public static int CNullToInt(object value)
        {
            return (int)CNullToInt64(value);
        }

        public static long CNullToInt64(object value)
        {
            decimal number;
            return decimal.TryParse(CNullToStr(value).Trim(), out number) ? (long)number : 0;
        }

        public static string CDateToStr(DateTime value)
        {
            return value.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static void PopMsg(ReturnCode rc)
        {
            PopMsg(!string.IsNullOrEmpty(rc.Summary) ? rc.Summary : (rc.Code > 0 ? "操作成功!" : "操作失败!(" + rc.Code + ")"));
        }

        public static void PopMsg(string message)
        {
            if (HttpContext.Current != null)
                HttpContext.Current.Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(message) + "');</script>");
        }
    }

    public class PublicFunction
    {
        public static ParameterList Hashtable2PlNoTrans(Hashtable table)
        {
            ParameterList pl = new ParameterList();
            foreach (DictionaryEntry entry in table)
                pl.addParameter(entry.Key.ToString(), SqlDbType.VarChar, 0, entry.Value);
            return pl;
        }
    }
}
