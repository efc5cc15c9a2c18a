using System;

namespace WorkFlowLib
{
    internal static class SqlText
    {
        //数字原样返回，其他值作为转义后的字符串常量返回
        public static string Number(string value)
        {
            long number;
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
    }
}
