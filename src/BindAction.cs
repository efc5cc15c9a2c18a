/*
 * Manages step actions in wf_stepAction and renders a flow's step progress as HTML. DrarFPP takes
 * the flow's steps from WorkFlowBase and the users assigned to each step from WorkFlowStepUser.
 * When a progress ID is given, it also takes the recorded progress rows from
 * WorkFlow.findSubProgress. It then pairs steps and progress rows by position and builds one table
 * cell per step. The query methods join ActionFlag to system_paramvalue entries of type 2034 to
 * get a flag name, while add and delete write through Parameters and submit with
 * LoggerType.LocalAndRemote.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Web;
using COSystemLib;
using COSystemLib.Base;
namespace WorkFlowLib
{
    /// <summary>
    /// 操作请求步骤链接操作类
    /// </summary>
    public class BindAction : BusinessBase
    {
        /// <summary>
        /// 操作请求步骤链接操作类 构来函数
        /// </summary>
        public BindAction()
            : base("wf_stepAction")
        {

        }

        /// <summary>
        /// 将值转为SQL字符串常量
        /// </summary>
        private static string Quote(string value)
        {
            // Doubles single quotes and wraps the value in quotes; null becomes '', so a null key
            // in delete matches empty values.
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// 生成流程步骤进度的HTML
        /// </summary>
        public string DrarFPP(long flowid, long progressID, string IPATH)
        {
            System.Text.StringBuilder sbdraw = new System.Text.StringBuilder();
            DataTable datacol = new DataTable();
            // Without a positive progress ID, datacol stays an empty table with no columns. Every
            // later branch checks Rows.Count first, so no column is read and all steps render in
            // the not-reached style.
            if (progressID > 0)
            {
                datacol = new WorkFlow().findSubProgress(progressID.ToString());

            }

            WorkFlowStepUser userstep = new WorkFlowStepUser();
            WorkFlowBase wfb = new WorkFlowBase();
            wfb.find("FlowID=" + flowid);
            DataTable dt = wfb.getSteps(flowid.ToString()).Datatable;
            int count = 0;
            if (dt != null)
            {
                for (count = 0; count < dt.Rows.Count; count++)
                {
                    DataTable dtUser = userstep.findUser(flowid.ToString(), dt.Rows[count]["StepID"].ToString());
                    sbdraw.Append("<td width=123px>");
                    sbdraw.Append("<table style='WIDTH: 123px; HEIGHT: 79px'cellSpacing=1 cellPadding=1>");

                    sbdraw.Append("<tr>");
                    // Step i is paired with progress row i. With 3 progress rows and 5 steps,
                    // steps 0 and 1 come before the last progress row and get #0079a4 without
                    // bold. Step 2 matches the last row and gets #005979 in bold. Steps 3 and 4,
                    // or every step when there is no progress, get #00bdff in bold.
                    if (datacol.Rows.Count > 0 && count < datacol.Rows.Count - 1)
                    {
                        sbdraw.Append("<td style='BORDER-RIGHT: black 1px solid; BORDER-TOP: black 1px solid; PADDING-LEFT: 2px; BORDER-LEFT: black 1px solid;COLOR: white; BORDER-BOTTOM: black 1px solid; BACKGROUND-COLOR: #0079a4' vAlign=top align=center>");
                        sbdraw.Append(HttpUtility.HtmlEncode(dt.Rows[count]["StepName"].ToString()));
                        sbdraw.Append("</td>");
                    }
                    else
                        if (datacol.Rows.Count > 0 && count == datacol.Rows.Count - 1)
                        {
                            sbdraw.Append("<td style='BORDER-RIGHT: black 1px solid; BORDER-TOP: black 1px solid; PADDING-LEFT: 2px; BORDER-LEFT: black 1px solid;COLOR: white; BORDER-BOTTOM: black 1px solid; BACKGROUND-COLOR: #005979' vAlign=top align=center><b>" + HttpUtility.HtmlEncode(dt.Rows[count]["StepName"].ToString()) + "</b></td>");

                        }
                        else
                        {
                            sbdraw.Append("<td style='BORDER-RIGHT: black 1px solid; BORDER-TOP: black 1px solid; PADDING-LEFT: 2px; BORDER-LEFT: black 1px solid;COLOR: white; BORDER-BOTTOM: black 1px solid; BACKGROUND-COLOR: #00bdff' vAlign=top align=center><b>" + HttpUtility.HtmlEncode(dt.Rows[count]["StepName"].ToString()) + "</b></td>");
                        }
                    sbdraw.Append("</tr>");
                    sbdraw.Append("<tr>");
                    string statusName = "";
                    string Advice = "";

                    // Status and advice come from the progress row at the same index and stay
                    // empty for steps beyond the recorded progress.
                    if (datacol.Rows.Count > 0 && count < datacol.Rows.Count)
                    {
                        statusName = HttpUtility.HtmlEncode(datacol.Rows[count]["StatusName"].ToString());
                        // The text is HTML-encoded first and only then given markup. Newlines
                        // become <br>, and each ordinary space and each U+3000 ideographic space
                        // becomes two non-breaking spaces, so the layout survives in the popup.
                        Advice = HttpUtility.HtmlEncode(datacol.Rows[count]["Advice"].ToString()).Replace("\n", "<br>").Replace(" ", "&nbsp;&nbsp;").Replace("\u3000", "&nbsp;&nbsp;");

                    }
                    else
                    {
                        statusName = "";
                        Advice = "";
                    }


                    // The red 4px border marks the step whose StepID equals that of the last
                    // progress row, unless that row's OperatorStatus is "5". The match is by
                    // StepID, not by index.
                    if (datacol.Rows.Count > 0 && dt.Rows[count]["StepID"].ToString() == datacol.Rows[datacol.Rows.Count - 1]["StepID"].ToString() &&
                        !(datacol.Rows[datacol.Rows.Count - 1]["OperatorStatus"].ToString().Equals("5")))
                    {
                        // The dypop attribute holds the status and advice text with its own <br>
                        // markup, attribute-encoded so quotes and ampersands cannot end the
                        // attribute.
                        sbdraw.Append("<td style='BORDER-RIGHT: red 4px solid; BORDER-TOP: red 4px solid; PADDING-LEFT: 2px; BORDER-LEFT: red 4px solid; BORDER-BOTTOM: red 4px solid; BACKGROUND-COLOR: #f5f5f5' vAlign=top align=left dypop='" + HttpUtility.HtmlAttributeEncode("步骤状态:" + statusName + "<br>处理意见:" + Advice) + "'>");
                    }
                    else
                    {
                        sbdraw.Append("<td style='BORDER-RIGHT: black 1px solid; BORDER-TOP: black 1px solid; PADDING-LEFT: 2px; BORDER-LEFT: black 1px solid; BORDER-BOTTOM: black 1px solid; BACKGROUND-COLOR: #f5f5f5' vAlign=top align=left dypop='" + HttpUtility.HtmlAttributeEncode("步骤状态:" + statusName + "<br>处理意见:" + Advice) + "'>");

                    }
                    sbdraw.Append("<img src='../../images/OfficeManagement/person.jpg'>");
                    // Every user assigned to this step is listed by encoded name, with &nbsp
                    // padding on each side.
                    for (int i = 0; i < dtUser.Rows.Count; i++)
                    { sbdraw.Append("&nbsp" + HttpUtility.HtmlEncode(dtUser.Rows[i]["UserName"].ToString()) + "&nbsp"); }
                    sbdraw.Append("<BR>&nbsp;<BR>");
                    sbdraw.Append("<DIV align=right>&gt;&gt;&gt;</DIV>");
                    sbdraw.Append("</td>");
                    sbdraw.Append("</tr>");

                    sbdraw.Append("</table>");
                    sbdraw.Append("</td>");
                    // An arrow cell goes between consecutive steps, so n steps produce n−1 arrows
                    // and none after the last.
                    if (count != dt.Rows.Count - 1)
                    {
                        sbdraw.Append("<td vAlign=middle width=25px><img src='../../images/OfficeManagement/arrow_foward.jpg'>");
                        sbdraw.Append("</td>");
                    }


                }

            }
            // When getSteps yields no table, the result is an empty string.
            return sbdraw.ToString();
        }

        /// <summary>
        /// 返回请求状态码
        /// </summary>
        public DataTable getActionFlag()
        {
            // Lists the id and name of every parameter value of type 2034, the same set the
            // queries below join to name ActionFlag.
            String SQLString = " select paramvalueid,paramvaluename from system_paramvalue   WITH(NOLOCK) where paramtypeid=2034 \n";
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }

        /// <summary>
        /// 加载初始数
        /// </summary>
        public DataTable getInitData(string flowId, string stepId)
        {
            // DISTINCT collapses rows that are equal on the selected columns, such as one action
            // stored with several jumpStep values. The paramtypeid test sits in the ON clause, so
            // an action with no matching flag name still appears, with ActionFlagName null.
            String SQLString = @"select distinct A.flowId,A.stepId,A.ActionId,A.ActionName,
 A.ActionType,A.ActionFlag,B.paramvaluename as ActionFlagName, 
 A.Relationship from wf_stepAction a    WITH(NOLOCK) 
 left join system_paramvalue b   WITH(NOLOCK) on a.ActionFlag = b.paramvalueid and b.paramtypeid=2034 
 where 1=1 
";
            if (flowId != null)
            {
                SQLString = SQLString + "  AND a.flowId = " + Quote(flowId) + "\n";
            }
            if (stepId != null)
            {
                SQLString = SQLString + "  AND a.stepId = " + Quote(stepId) + "\n";
            }
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// actionId 查询 如为空 则返回所有对等的数据返回
        /// </summary>
        public DataTable findByActionId(string flowId, string stepId, string actionId)
        {
            // Returns all columns of each matching action plus its flag name. Each null argument
            // drops its filter, so three nulls return every action.
            String SQLString = @"select A.*,B.paramvaluename as ActionFlagName from wf_stepAction a   WITH(NOLOCK)  
 left join system_paramvalue b   WITH(NOLOCK) on a.ActionFlag = b.paramvalueid and b.paramtypeid=2034 
 where 1=1 
";
            if (flowId != null)
            {
                SQLString = SQLString + "  AND a.flowId = " + Quote(flowId) + "\n";
            }
            if (stepId != null)
            {
                SQLString = SQLString + "  AND a.stepId = " + Quote(stepId) + "\n";
            }
            if (actionId != null)
            {
                SQLString = SQLString + "  AND a.actionId = " + Quote(actionId) + "\n";
            }
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// 删除操作 按flow,step,action删除，jumpStep不为空时一并作为条件
        /// </summary>
        public int delete(string flowId, string stepId, string actionId, string jumpStep)
        {

            // All three keys are always conditions, and a null key is quoted as '' rather than
            // skipped, unlike in the find methods.
            Parameters.addConditions("AND", "flowId=" + Quote(flowId));
            Parameters.addConditions("AND", "stepId=" + Quote(stepId));
            Parameters.addConditions("AND", "actionId=" + Quote(actionId));
            // Without jumpStep, every row for the action is deleted whatever step it jumps to;
            // with it, only that jump row is deleted.
            if (jumpStep != null)
            {
                Parameters.addConditions("AND", "jumpStep=" + Quote(jumpStep));
            }
            return submit(BusinessBase.OperatorType.delete, BusinessBase.LoggerType.LocalAndRemote);

        }
        /// <summary>
        /// Inserts one action row, sending all nine values even when null, and submits with
        /// LoggerType.LocalAndRemote like delete.
        /// </summary>
        public int add(string flowId, string stepId, string actionId, string actionname, string actiontype, string actionflag, string relationship, string jumpStep, string businessstatus)
        {
            Parameters.addParameter("@flowId", flowId);
            Parameters.addParameter("@stepId", stepId);
            Parameters.addParameter("@actionId", actionId);
            Parameters.addParameter("@actionname", actionname);
            Parameters.addParameter("@actiontype", actiontype);
            Parameters.addParameter("@actionflag", actionflag);
            Parameters.addParameter("@relationship", relationship);
            Parameters.addParameter("@jumpStep", jumpStep);
            Parameters.addParameter("@businessstatus", businessstatus);
            return submit(BusinessBase.OperatorType.add, BusinessBase.LoggerType.LocalAndRemote);
        }

    }
}
