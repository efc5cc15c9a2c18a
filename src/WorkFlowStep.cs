/*
 * Manages the step definitions of each flow in WF_FlowStep and reads data attached to a step: its
 * jumps, actions, wake status and interface id. Step ids are numbered per flow, so add takes the
 * flow's largest stepId plus one. find lists the steps of one flow with counts of bound users,
 * follow-up actions and distinct actions.
 */
using System;
using System.Data;
using COSystemLib;

namespace WorkFlowLib
{
    public class WorkFlowStep : BusinessBase
    {
        public WorkFlowStep()
            : base("WF_FlowStep")
        {
        }

        public WorkFlowJump getJumps(string flowId, string stepId)
        {
            // find runs on the returned object, so the query result stays with that WorkFlowJump
            // for the caller to read.
            WorkFlowJump jumps = new WorkFlowJump();
            jumps.find(flowId, stepId);
            return jumps;
        }

        public string findStatus(string flowId, string stepid)
        {
            // If the pair matches several rows, ORDER BY OrderID makes the lowest-ordered row's
            // WakeStatus the result.
            String sql = "SELECT WakeStatus FROM WF_FlowStep  WITH(NOLOCK) \n  WHERE \tflowid = " + SqlText.Number(flowId)
                + "  and stepid = " + SqlText.Number(stepid)
                + "\n  ORDER BY OrderID";
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
                return dt.Rows[0].ItemArray[0].ToString();
            return null;
        }

        public DataTable findStepAction(string flowId, string stepid)
        {
            // Returns every action row of the step; the table is empty, not null, when none exist.
            String sql = "SELECT * FROM WF_StepAction  WITH(NOLOCK) \n  WHERE \tflowid = " + SqlText.Number(flowId)
                + "  and stepid = " + SqlText.Number(stepid) + "\n";
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            return dt;
        }

        //查询主面板的ID
        public string findPanel(string flowId, string stepId)
        {
            // Both ids are embedded as quoted, escaped literals rather than through Number. A
            // missing step yields an empty string rather than null.
            String sql = @"select InterfaceID from WF_FlowStep   WITH(NOLOCK) where FlowID='" + SqlText.Escape(flowId) + @"' and stepId='" + SqlText.Escape(stepId) + @"'";
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
                return dt.Rows[0].ItemArray[0].ToString();
            return string.Empty;
        }

        public DataTable findFlowPanel(Int64 flowId)
        {
            // flowId is an Int64, so it is concatenated directly without quoting.
            string sql = "select StepID,InterfaceID from WF_FlowStep  WITH(NOLOCK)  where FlowID=" + flowId;
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            return dt;
        }

        public Int64 getMaxBusinessId(string flowId)
        {
            // Example: a flow with steps 1, 2 and 5 gives 5, so add assigns 6; a flow without
            // steps gives 0, and its first step is 1.
            string sql = " SELECT ISNULL(MAX(stepId),0) AS MaxID FROM " + this.TableName + "   WITH(NOLOCK) WHERE FlowId = " + SqlText.Number(flowId);
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            return base.getMaxBusinessId();
        }

        public int add(string flowId, string stepName, string stepFlag,
            string wakeStatus, string expireDays, string isFeedBack, string summary, string InterFaceID, string FixStepUserWay, string OrderID)
        {
            Int64 stepId = getMaxBusinessId(flowId) + 1;
            this.Parameters.addParameter("@flowId", flowId);
            this.Parameters.addParameter("@stepId", Convert.ToString(stepId));
            this.Parameters.addParameter("@stepName", stepName);
            this.Parameters.addParameter("@stepFlag", stepFlag);
            // Optional fields are added only when non-null. InterFaceID must also be non-empty, so
            // an empty interface id is left out of the insert.
            if (wakeStatus != null) this.Parameters.addParameter("@wakeStatus", wakeStatus);
            if (expireDays != null) this.Parameters.addParameter("@expireDays", expireDays);
            if (isFeedBack != null) this.Parameters.addParameter("@isFeedBack", isFeedBack);
            if (summary != null) this.Parameters.addParameter("@Summary", summary);
            if (InterFaceID != null && InterFaceID != string.Empty && InterFaceID != "") this.Parameters.addParameter("@InterFaceID", InterFaceID);
            if (FixStepUserWay != null) this.Parameters.addParameter("@FixStepUserWay", FixStepUserWay);
            if (OrderID != null) this.Parameters.addParameter("@OrderID", OrderID);
            return this.submit(OperatorType.Add);
        }

        //删除
        public int delete(long Id)
        {
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.Del);
        }

        //删除
        public int delete(string condition)
        {
            // The condition text is appended verbatim under AND, so the caller must supply valid
            // SQL.
            this.Parameters.addConditions("AND", condition);
            return this.submit(OperatorType.Del);
        }

        public int update(string stepName, string stepFlag,
            string wakeStatus, string expireDays, string isFeedBack, string summary, string InterFaceID, string FixStepUserWay, long id, string OrderID)
        {
            // Follows the same skipping rules as add: a null leaves a field out of the edit, and
            // an empty InterFaceID is not written. The row is chosen by ID.
            if (stepName != null) this.Parameters.addParameter("@stepName", stepName);
            if (stepFlag != null) this.Parameters.addParameter("@stepFlag", stepFlag);
            if (wakeStatus != null) this.Parameters.addParameter("@wakeStatus", wakeStatus);
            if (expireDays != null) this.Parameters.addParameter("@expireDays", expireDays);
            if (isFeedBack != null) this.Parameters.addParameter("@isFeedBack", isFeedBack);
            if (summary != null) this.Parameters.addParameter("@Summary", summary);
            if (InterFaceID != null && InterFaceID != string.Empty && InterFaceID != "") this.Parameters.addParameter("@InterFaceID", InterFaceID);
            if (FixStepUserWay != null) this.Parameters.addParameter("@FixStepUserWay", FixStepUserWay);
            if (OrderID != null) this.Parameters.addParameter("@OrderID", OrderID);
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(id));
            return this.submit(OperatorType.Edit);
        }

        public int find(string flowId)
        {
            // Number is applied once and the result is reused in all four places the flow id
            // appears.
            string safeFlowId = SqlText.Number(flowId);
            // Each step row gets three labels built from correlated subqueries; for example, a
            // step with 2 rows in WF_StepUser gets UserCount 绑定[2]. JumpCount counts only actions
            // whose ActionFlag is '3', and ActionCount counts distinct actionId values.
            string sql = "SELECT A.*,B.ParamValueName as stepFlagName,\n"
                + "'绑定['+convert(varchar(8),(SELECT COUNT(*) FROM WF_StepUser WHERE flowid= " + safeFlowId + " AND stepid = A.stepid))+']' AS UserCount,\n"
                + "'后续['+convert(varchar(8),(SELECT COUNT(*) FROM WF_StepAction WHERE flowid= " + safeFlowId + " AND stepid = A.stepid AND ActionFlag = '3'))+']' AS JumpCount,\n"
                + "'绑定['+convert(varchar(8),(SELECT count(distinct actionId) FROM WF_StepAction WHERE flowid= " + safeFlowId + " AND stepid = A.stepid ))+']' AS ActionCount\n"
                + "  FROM WF_FlowStep A  WITH(NOLOCK) \n"
                + "  LEFT JOIN System_ParamValue B   WITH(NOLOCK) ON A.stepFlag=B.ParamValueid AND B.paramtypeid=2033  WHERE \tflowid = " + safeFlowId
                + "\n  ORDER BY stepFlag,A.OrderID,stepid";
            // Rows come back ordered by stepFlag, then OrderID, then stepid. Because the join to
            // System_ParamValue is a LEFT join, stepFlagName is null for a flag with no matching
            // row.
            return this.submit(sql, OperatorType.Select);
        }
    }
}
