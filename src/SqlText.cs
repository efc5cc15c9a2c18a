/*
 * Builds SQL text fragments: Number and Escape put raw values into literal SQL text, while InList
 * turns a comma-separated string into bound parameters and returns their names for an IN list.
 */
using System;
using System.Data;
using COSystemLib.Base;

namespace WorkFlowLib
{
    internal static class SqlText
    {
        //数字原样返回，其他值作为转义后的字符串常量返回
        public static string Number(string value)
        {
            long number;
            // Example: "42" comes back as 42, while "a'b" becomes 'a''b'; null is returned
            // unchanged.
            if (value == null || long.TryParse(value, out number))
                return value;
            return "'" + Escape(value) + "'";
        }

        //转义单引号
        public static string Escape(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        //逗号分隔的各值逐个作为参数加入，返回参数名列表
        public static string InList(ParameterList pars, string name, string values)
        {
            // Empty entries are dropped, so "3,,7" with name "@v" adds @v0 and @v1 and returns
            // "@v0,@v1".
            string[] items = values.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                names[i] = name + i;
                pars.addParameter(names[i], SqlDbType.VarChar, 50, items[i]);
            }
            return string.Join(",", names);
        }
    }
}
