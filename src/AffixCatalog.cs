/*
 * Reads the WF_AffixCatalog table through BusinessBase: the constructor passes the table name to
 * the base class, and find returns every row as a DataTable.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
namespace WorkFlowLib
{
    /// <summary>
    /// 附件维护
    /// </summary>
    public class AffixCatalog : BusinessBase
    {
        /// <summary>
        /// 附件维护初始化
        /// </summary>
        public AffixCatalog()
            : base("WF_AffixCatalog")
        {

        }
        /// <summary>
        /// 查找所有附件信息。
        /// </summary>

        public DataTable find()
        {
            // The NOLOCK hint reads without taking shared locks, and the bare WHERE 1=1 returns
            // all rows.
            String SQLString = "SELECT * From " + TableName + "  WITH(NOLOCK)  WHERE 1=1 ";
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }


       
    }
}
