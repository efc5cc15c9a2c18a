/*
 * Tracks running workflow instances in WF_MainProgress. add allocates the next ProgressID as the
 * table maximum plus one inside a static lock, and sets the current step to the flow's first step
 * by OrderID; update and setStatus then move the instance along. Most lookup helpers run literal
 * SQL through DataSource.Query into a fresh DataTable and return the first cell, or null when no
 * row comes back.
 */
using System;
using System.Data;
using COSystemLib.Base;
using COSystemLib;

namespace WorkFlowLib
{
    public class WorkFlowMainProgress : BusinessBase
    {
        public WorkFlowMainProgress()
            : base("WF_MainProgress")
        {
        }

        override public long getMaxBusinessId()
        {
            // ISNULL turns an empty table into 0, so the first instance gets ProgressID 1.
            string sql = " SELECT ISNULL(MAX(ProgressID),0) AS MaxID FROM " + this.TableName + "  WITH(NOLOCK) ";
            //创建一个DataTable
            DataTable dt = new DataTable();

            //查询并赋值给DT
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            // Reached only when the query returns no row; the base implementation supplies the
            // value then.
            return base.getMaxBusinessId();
        }

        //取最大号到插入之间不让另一个创建插进来
        private static readonly object addLock = new object();

        /// <summary>
        /// 创建新的流程信息，其中明细表的maxid自动加参
        /// </summary>
        /// <param name="flowId">流程编号</param>
        /// <param name="businessID">关联业务ID</param>
        /// <param name="title">标题</param>
        /// <param name="writer">填单人</param>
        /// <returns></returns>
        public int add(string flowId, string businessID, string title, string writer)
        {
            // The start step is looked up before taking the lock, which keeps the locked section
            // to the max read and the insert.
            string stepId = getStartStep(flowId);
            lock (addLock)
            {
                // Example: if the largest ProgressID is 41, this instance gets 42. The lock is
                // held until submit returns, so a concurrent add cannot also read 41.
                Int64 progressId = getMaxBusinessId() + 1;
                this.Parameters.addParameter("@progressId", COSystemLib.Base.PublicFuction.CNullToStr(progressId));
                this.Parameters.addParameter("@flowId", flowId);
                this.Parameters.addParameter("@businessID", businessID);
                this.Parameters.addParameter("@title", title);
                this.Parameters.addParameter("@writer", writer);
                // New instances start with zero elapsed days and status "1"; endDate is not set
                // here.
                this.Parameters.addParameter("@passDays", "0");
                this.Parameters.addParameter("@progressStatus", "1");
                this.Parameters.addParameter("@currentStep", stepId);
                this.Parameters.addParameter("@beginDate", COSystemLib.Base.PublicFuction.CDateToStr(DateTime.Now));
                return this.submit(OperatorType.Add, LoggerType.AddLogger);
            }
        }

        //删除
        public int delete(long Id)
        {
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.Del);
        }

        //修改
        public int update(
            string title,//标题
            string writer,//填单人
            string passDays,//经过天数
            string progressStatus,//流程状态
            string currentStep,//当前步骤
            string endDate,//结束时间
            long id)
        {
            // Only non-null arguments are queued, so a caller passes null for each field it leaves
            // unchanged; the row is chosen by ID.
            if (title != null) this.Parameters.addParameter("@title", title);
            if (writer != null) this.Parameters.addParameter("@writer", writer);
            if (passDays != null) this.Parameters.addParameter("@passDays", passDays);
            if (progressStatus != null) this.Parameters.addParameter("@progressStatus", progressStatus);
            if (currentStep != null) this.Parameters.addParameter("@currentStep", currentStep);
            if (endDate != null) this.Parameters.addParameter("@endDate", endDate);
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return this.submit(OperatorType.Edit, LoggerType.AddLogger);
        }
        public int update(
            string title,//标题
            string flowid,
            string businessID)
        {
            // Every row matching both flowid and businessID gets the new title. Both values go
            // through Number, so numeric ids stay unquoted.
            this.Parameters.addParameter("@title", title);
            this.Parameters.addConditions("AND", "flowid=" + SqlText.Number(flowid));
            this.Parameters.addConditions("AND", "businessID=" + SqlText.Number(businessID));
            return this.submit(OperatorType.Edit, LoggerType.AddLogger);
        }

        public int find(string flowId, string businessID)
        {
            // Each non-null argument appends one AND clause; with both null, no filter is added.
            string condtion = "";
            if (flowId != null)
            {
                condtion += "  AND a.flowid = " + SqlText.Number(flowId) + "\n";
            }
            if (businessID != null)
            {
                condtion += "  AND a.businessID = " + SqlText.Number(businessID) + "\n";
            }
            // The 1 = 1 lets every optional clause start with AND. The left join supplies
            // CurrentStepName from the step with the same id in the same flow.
            string sql = "SELECT a.*, b.StepName as CurrentStepName FROM " + this.TableName + " a  WITH(NOLOCK)  left join WF_FlowStep b   WITH(NOLOCK) on a.CurrentStep = b.StepID and a.FlowID = b.FlowID\n"
                + "  WHERE \t1 = 1 " + condtion;
            return this.submit(sql, OperatorType.Select);
        }

        public DataTable findj(string progressId)
        {
            // The writer id is joined to System_users to add UserName; an unknown progressId
            // yields an empty table.
            string sql = "SELECT A.*,B.UserName FROM WF_MainProgress A   WITH(NOLOCK) \n";
            sql += " Left Join System_users B   WITH(NOLOCK) on A.Writer = B.UserID \n";
            sql += " WHERE progressId = " + SqlText.Number(progressId);
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            return dt;
        }


        //获取
        public string getProgressId(string flowId, string businessId)
        {
            string sql = "SELECT progressId FROM " + this.TableName + "  WITH(NOLOCK) \n  WHERE \t1 = 1   AND flowId = " + SqlText.Number(flowId)
                + "\n  AND businessId = " + SqlText.Number(businessId) + "\n";
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            // If several instances share the flow and business id, only the first row's ProgressID
            // is returned.
            if ((dt != null) && (dt.Rows.Count > 0))
                return dt.Rows[0].ItemArray[0].ToString();
            return null;
        }

        public string getBusinessID(string ProgressID)
        {
            string sql = "SELECT BusinessID FROM " + this.TableName + "  WITH(NOLOCK) \n  WHERE \t1 = 1   AND ProgressID = " + SqlText.Number(ProgressID) + "\n";
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
                return dt.Rows[0].ItemArray[0].ToString();
            return null;
        }

        //获取
        public string getStartStep(String flowId)
        {
            // The inner query finds the lowest OrderID of the flow. With ties, IN matches several
            // steps and only the first returned row is used; a flow without steps gives null.
            String sql = "SELECT ISNULL(stepId,0) AS stepId FROM WF_flowStep  WITH(NOLOCK)  WHERE flowId = " + SqlText.Number(flowId)
                        + " AND OrderID IN (SELECT MIN(OrderID) FROM WF_flowStep   WITH(NOLOCK) WHERE flowId = " + SqlText.Number(flowId)
                        + " )";

            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);

            if ((dt != null) && (dt.Rows.Count > 0))
                return dt.Rows[0].ItemArray[0].ToString();
            return null;
        }

        //获取
        public string getCurrStep(String progressId)
        {
            String sql = "SELECT CurrentStep FROM WF_MainProgress  WITH(NOLOCK)  WHERE progressId = " + SqlText.Number(progressId);
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
                return dt.Rows[0].ItemArray[0].ToString();
            return null;
        }

        /**更改状态*/
        public int setStatus(String progressId, String statue)
        {
            String sql = "UPDATE WF_MainProgress SET ProgressStatus = " + SqlText.Number(statue) + " WHERE progressId =" + SqlText.Number(progressId);
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            // The UPDATE runs through Query, and 100 is returned whatever the number of rows
            // changed.
            return 100;
        }
    }
}
