/*
 * Stores display styles in System_Style through BusinessBase and finds the style catalog for a
 * workflow. add takes a static lock shared by all instances, reads the highest styleId through
 * getMaxBusinessId and inserts the next number, so the read and the insert run as one step for
 * callers in the same process. update and delete pick their row by the ID column through
 * Parameters conditions. GetStyleCatalog joins styles to WF_Flow by styleID and returns the
 * catalog of the first match.
 */
using System;
using System.Linq;
using COSystemLib;
using System.Data;
using COSystemLib.Ado;

namespace WorkFlowLib
{
    public class SystemStyle:BusinessBase
    {
        public SystemStyle() 
            :base("System_Style") 
        {
        
        }

        public override int findAll() {
            return this.submit(COSystemLib.BusinessBase.OperatorType.Query);
        }

        public int findByContentId(String contentId) {
            string sql = " SELECT * From System_Style A   WITH(NOLOCK) Where contentID = @contentId";
            // contentId is bound as VarChar(20) and matched exactly.
            Parameters.addParameter("@contentId", SqlDbType.VarChar, 20, contentId);
            return this.submit(sql, OperatorType.Query);
        }

        /// <summary>
        /// 根据流程id获取相应的样式
        /// </summary>
        /// <param name="flowID"></param>
        /// <returns></returns>
        public string GetStyleCatalog(string flowID) 
        {
            try
            {
                string sql = " select a.* from System_Style a   WITH(NOLOCK) \n left join WF_Flow b   WITH(NOLOCK) on a.StyleID=b.styleID \n where FloWID= @FlowID";

                COSystemLib.Base.ParameterList para = new COSystemLib.Base.ParameterList();
                para.addParameter("@FlowID", SqlDbType.VarChar, 50, flowID);

                DataTable dt = new DataTable();
                DataSource.Query(sql, para, dt);

                // With no matching flow, Rows[0] throws. The catch below rethrows any error as a
                // plain Exception that carries only the original message.
                return dt.Rows[0]["StyleCatalog"].ToString();
            }
            catch (Exception exp) {
                throw (new Exception(exp.Message));
            }
        }

        public override long getMaxBusinessId()
        {
            // ISNULL turns an empty table into 0, so the first style gets id 1. MAX always yields
            // one row, so the base fallback runs only if Query leaves the table empty.
            string sql = " SELECT ISNULL(MAX(styleId),0) AS MaxID FROM " + base.TableName + "  WITH(NOLOCK) ";

            DataTable t = new DataTable();

            COSystemLib.DataSource.Query(sql, null, t);

            if (t != null && t.Rows.Count > 0)
            {
                return Convert.ToInt64(t.Rows[0].ItemArray[0]);
            }
            else
                return base.getMaxBusinessId();
        }

        //取最大号到插入之间不让另一个增加插进来
        private static readonly object addLock = new object();

        public int add(string styleName, String styleRemark, String contentId, string styleCatalog)
        {
            lock (addLock)
            {
                long styleId = getMaxBusinessId() + 1;
                Parameters.addParameter("@styleId", Convert.ToString(styleId));
                Parameters.addParameter("@styleName", styleName);
                Parameters.addParameter("@styleRemark", styleRemark);
                // Only an empty contentId is skipped; null is still added as a parameter. update
                // follows the same rule.
                if (contentId!="") Parameters.addParameter("@contentId", contentId);
                Parameters.addParameter("@styleCatalog", styleCatalog);

                return this.submit(OperatorType.New);
            }
        }

        public int delete(long Id)
        {
            // Deletes by the ID column, not by styleId, with the long written into the condition
            // as digits.
            Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.Delete);
        }


        public int update(string styleName,string styleRemark ,  String contentId, string styleCatalog,long id)
        {
            Parameters.addParameter("@styleName", styleName);
            Parameters.addParameter("@styleRemark", styleRemark);
            if (contentId != "") Parameters.addParameter("@contentId", contentId);
            Parameters.addParameter("@styleCatalog", styleCatalog);
            Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return this.submit(OperatorType.Update);
        }
    }
}
