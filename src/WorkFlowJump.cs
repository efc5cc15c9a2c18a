/*
 * Maintains jump rows in WF_FlowJump, each linking a step of a flow to a following step. Writes
 * queue values and conditions on the inherited Parameters, then call submit with an OperatorType.
 * add also derives a condition code from the three ids, and getConditions can later look that code
 * up in SystemCondition.
 */
using System;
using System.Data;
using COSystemLib;

namespace WorkFlowLib
{
    public class WorkFlowJump : BusinessBase
    {
        public WorkFlowJump()
            : base("WF_FlowJump")
        {
        }

        public SystemCondition getConditions(string conditionCode)
        {
            SystemCondition Condition = new SystemCondition();
            // The code sits inside a quoted literal, so it goes through Escape rather than Number.
            Condition.find("ConditionCode='" + SqlText.Escape(conditionCode) + "'");
            return Condition;
        }

        public string getConditionCode(string flowId, string stepId, string toStepId)
        {
            // Example: flow 3, step 5 and target 7 give "J_F3S5T7"; add stores the same code, so
            // the jump row and its condition share this key.
            return "J_F" + flowId + "S" + stepId + "T" + toStepId;
        }

        public int add(string flowId, string stepId, string toStepId)
        {
            string conditionCode = getConditionCode(flowId, stepId, toStepId);
            this.Parameters.addParameter("@flowId", flowId);
            this.Parameters.addParameter("@stepId", stepId);
            this.Parameters.addParameter("@toStepId", toStepId);
            this.Parameters.addParameter("@conditionCode", conditionCode);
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

        public int update(string toStepId, long Id)
        {
            // A null target queues nothing and skips submit; the Code of a new ReturnCode is
            // returned instead.
            if (toStepId != null)
            {
                this.Parameters.addParameter("@toStepId", toStepId);
                this.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
                return this.submit(OperatorType.Edit);
            }
            return new COSystemLib.Base.ReturnCode().Code;
        }

        public int update(string toStepId, string conditionCode, string condition)
        {
            if (toStepId != null)
            {
                this.Parameters.addParameter("@toStepId", toStepId);
                // A null conditionCode leaves that column out of the edit, while toStepId is still
                // written.
                if (conditionCode != null) this.Parameters.addParameter("@conditionCode", conditionCode);
                this.Parameters.addConditions("AND", condition);
                return this.submit(OperatorType.Edit);
            }
            return new COSystemLib.Base.ReturnCode().Code;
        }

        public int find(String flowId, String stepId)
        {
            // Step names come from two joins on WF_FlowStep, B for the source step and C for the
            // target. Each join also matches flowid because step ids are numbered per flow, as in
            // WorkFlowStep.getMaxBusinessId.
            string sql = "SELECT A.*,B.stepname as stepname,C.stepname as tostepname FROM WF_FlowJump A  WITH(NOLOCK) " +
            "\n  LEFT JOIN wf_flowstep B   WITH(NOLOCK) on A.stepid=B.stepid and A.flowid=B.flowid" +
            "\n  LEFT JOIN wf_flowstep C   WITH(NOLOCK) on A.tostepid=c.stepid and A.flowid=C.flowid" +
            "\n  WHERE  A.flowId = " + SqlText.Number(flowId) + "  AND A.stepId = " + SqlText.Number(stepId) + "\n";
            return this.submit(sql, OperatorType.Select);
        }
    }
}
