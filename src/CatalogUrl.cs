/*
 * Reads the WF_CatalogUrl rows that link style catalogs to flows, and fills a list control from
 * them. findCode and findCatalog1 reach a flow's catalog entries through System_Style and WF_Flow.
 * findCatalog adds a per-style count from SR_ServiceLevel and can filter by DBTableName.
 * BandCatalog uses findCatalog to load the list and stores every catalog key on the control.
 */
using System;
using System.Web.UI.WebControls;
using System.Linq;
using System.Data;
using COSystemLib;
using COSystemLib.Base;

namespace WorkFlowLib
{
    /// <summary>
    /// 流程目录链接
    /// </summary>
    public class CatalogUrl : BusinessBase
    {
        /// <summary>
        /// 流程目录链接 构造函数
        /// </summary>
        public CatalogUrl()
            : base("WF_CatalogUrl")
        {

        }

        /// <summary>
        /// 将值转为SQL字符串常量
        /// </summary>
        private static string Quote(string value)
        {
            // Quotes the same way as the other classes here: a'b becomes 'a''b', and null becomes
            // ''.
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        public DataTable find()
        {
            // Unlike the other reads in this class, this query has no NOLOCK hint.
            String SQLString = "SELECT * From " + TableName + " WHERE 1=1 ";
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// 查找流程对应的服务属性，可以查多个服务属性
        /// </summary>
        /// <param name="FlowID"></param>
        /// <returns></returns>
        public DataTable findCode(string FlowID)
        {
            // The WHERE on c.FlowCatalog drops rows with no matching flow, so the left joins act
            // like inner joins. DISTINCT removes repeats when several styles or flows lead to the
            // same catalog row.
            String SQLString = @"select distinct a.* from WF_CatalogURL a   WITH(NOLOCK) 
 left join System_Style b   WITH(NOLOCK) on a.StyleCatalog=b.StyleCatalog 
 left join WF_Flow c   WITH(NOLOCK) on b.StyleID=c.StyleID 
 where c.FlowCatalog=" + Quote(FlowID);
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// 查找流程对应的服务属性，可以查多个服务属性
        /// </summary>
        /// <param name="FlowID"></param>
        /// <returns></returns>
        public DataTable findCatalog1(string FlowID)
        {
            // Matches by FlowID instead of FlowCatalog, and nested IN subqueries select the
            // catalog rows without joining them to the style or flow rows.
            string SQLString = @"select distinct a.* from WF_CatalogURL a   WITH(NOLOCK) 
 Where A.StyleCatalog IN( Select StyleCatalog From System_Style   WITH(NOLOCK) Where 
 StyleID IN( Select StyleID  From  WF_Flow   WITH(NOLOCK) Where FlowID =" + Quote(FlowID) + @" ) 
)
";
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;

        }

        /// <summary>
        /// 用于左列表的绑定
        /// </summary>
        public DataTable findCatalog(string DbName)
        {
            // B.C counts the SR_ServiceLevel rows per StyleID and is null for catalogs with no
            // service levels, because the join is a left join.
            string SQLString = @"Select distinct * from WF_CatalogURL A  WITH(NOLOCK) 
 Left Join ( 
 Select StyleID,Count(*) As C From SR_ServiceLevel   WITH(NOLOCK) Group By StyleID 
 )B On A.StyleCataLog=B.StyleID ";
            if (DbName != null)
            {
                // The filter goes after the join and before ORDER BY, so the SQL stays valid with
                // or without it.
                SQLString = SQLString + " where DBTableName=" + Quote(DbName);
            }
            SQLString += " Order By StyleCataLog ";

            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// 绑定目录
        /// </summary>
        /// <param name="ddlTmp"></param>
        /// <param name="V"></param>
        public void BandCatalog(ListControl ddlTmp, string V)
        {
            // Each list item takes TableName as its text and StyleCataLog as its value, for
            // catalogs whose DBTableName is SR_Services.
            DataTable dtServiceLevels = this.findCatalog("SR_Services");
            ddlTmp.Items.Clear();
            for (int i = 0; i < dtServiceLevels.Rows.Count; i++)
            {
                ddlTmp.Items.Add(new ListItem(dtServiceLevels.Rows[i]["TableName"].ToString(), dtServiceLevels.Rows[i]["StyleCataLog"].ToString()));
            }
            if (ddlTmp.Items.Count > 0)
            {
                try
                {
                    // Selects the item whose value equals V. If V is null or absent, or the
                    // selection throws, the first item is selected instead.
                    if (V != null && ddlTmp.Items.FindByValue(V) != null)
                    {
                        ddlTmp.Items.FindByValue(V).Selected = true;
                    }
                    else
                    {
                        ddlTmp.Items[0].Selected = true;
                    }
                }
                catch
                {
                    ddlTmp.Items[0].Selected = true;
                }

            }
            string styleCatalogs = "";
            for (int i = 0; i < dtServiceLevels.Rows.Count; i++)
            {
                styleCatalogs = styleCatalogs + dtServiceLevels.Rows[i]["StyleCataLog"].ToString() + ",";
            }
            // Joins all keys with commas and trims the trailing one, so keys A, B and C give
            // "A,B,C" and no rows give an empty string.
            ddlTmp.Attributes["value"] = styleCatalogs.Length > 0 ? styleCatalogs.Substring(0, styleCatalogs.Length - 1) : styleCatalogs;
        }
    }
}
