/*
 * Reads and cancels workflow document progress records. findProgress builds one SQL query that
 * joins the main progress, document, sub-progress and flow tables, and returns the rows in a
 * DataTable. cancel first looks up the document row tied to a progress. It then calls the
 * inherited delete for that progress, and only if that returns 100 does it delete the document
 * through WorkFlowDocument.
 */
namespace WorkFlowLib
{
    public class DocFlow:WorkFlow
    {
        private WorkFlowDocument business = new WorkFlowDocument();

        public DocFlow() {
        }

        public System.Data.DataTable findProgress(string condition)
        {
            // DISTINCT is used because the LEFT JOIN to WF_SubProgress can repeat a main progress
            // row once for each sub-progress. StatusName maps ProgressStatus 1, 2 and 9 to New, In
            // progress and Completed; any other value gives NULL, because the CASE has no ELSE.
            string sql = @"SELECT DISTINCT WF_MainProgress.*,WF_Document.*,CASE WHEN ProgressStatus='1' THEN '新建' WHEN ProgressStatus='2' THEN '处理中' WHEN ProgressStatus='9' THEN '已完成' END AS 'StatusName'  FROM WF_MainProgress   WITH(NOLOCK) 
 LEFT JOIN WF_Document   WITH(NOLOCK) ON WF_MainProgress.FlowId=WF_Document.FlowId AND WF_MainProgress.businessId=WF_Document.DocumentID
 LEFT JOIN WF_SubProgress    WITH(NOLOCK) ON WF_MainProgress.ProgressId = WF_SubProgress.ProgressId 
 LEFT JOIN WF_Flow   WITH(NOLOCK)  ON WF_MainProgress.FlowId = WF_Flow.FlowId 
 WHERE 1=1 ";

            // The condition is appended as raw SQL after WHERE 1=1, so it must begin with AND or
            // OR; null adds no filter. The newline keeps it apart from ORDER BY.
            if (condition != null)
                sql = sql + condition + "\n";

            sql += " ORDER BY WF_MainProgress.businessId ";
            System.Data.DataTable t = new System.Data.DataTable();
            COSystemLib.DataSource.Query(sql, null, t);
            return t;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="progressId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int cancel(string progressId, string userId)
        {
            int returnValues = -100;

            long documentId = 0;

            string sql = " SELECT A.Id FROM WF_Document A   WITH(NOLOCK) \n LEFT JOIN WF_Mainprogress B   WITH(NOLOCK) ON A.FlowId = B.FlowId And A.DocumentId = B.BusinessId  WHERE B.ProgressId = @ProgressId";

            COSystemLib.Base.ParameterList para = new COSystemLib.Base.ParameterList();
            para.addParameter("@ProgressId", System.Data.SqlDbType.VarChar, 50, progressId);

            System.Data.DataTable t = new System.Data.DataTable();
            COSystemLib.Base.ReturnCode ret = COSystemLib.DataSource.Query(sql, para, t);

            // 100 counts as success at each step. A failed lookup returns its own code, and a
            // failed progress delete returns that code. Otherwise the document delete's result is
            // returned: if delete gives 100 and the document delete gives 100, cancel returns 100.
            if (ret.Code == 100)
            {
                // The document Id is read before the progress is deleted, because the lookup
                // reaches the document through WF_Mainprogress.
                documentId = COSystemLib.Base.PublicFuction.CNullToInt64(t.Rows[0]["Id"]);

                returnValues = delete(progressId, userId);

                WorkFlowDocument business = new WorkFlowDocument();
                if (returnValues == 100) returnValues = business.delete(documentId);
            }
            else
                returnValues = ret.Code;

            return returnValues;
        }

    }
}
