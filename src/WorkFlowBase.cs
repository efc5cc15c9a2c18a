/*
 * Manages workflow definitions in WF_Flow together with their dependent rows. It fills list
 * controls with the flows the session user may create, copies and deletes a flow along with its
 * steps, actions, affix tools and monitoring users, and adds, updates, enables or disables flows.
 * Reads build SQL text and run it through COSystemLib.DataSource. The add, update and
 * condition-based delete methods instead stage values in base.Parameters and then call
 * base.submit, so every parameter and condition must be staged on the same instance before submit
 * runs. A new flow gets FlowID = current maximum + 1, and flowIdLock serializes CopyFlow and both
 * add overloads within the process so two of them cannot read the same maximum.
 */
#region
using System;
using COSystemLib.Ado;
using WorkFlowLib;
using System.Data;
using System.Web.UI.WebControls;
#endregion
namespace WorkFlowLib
{
    public class WorkFlowBase:COSystemLib.BusinessBase
    {
        /// <summary>
        /// The base class is given the WF_Flow table name, which is what TableName resolves to in
        /// the queries below.
        /// </summary>
        public WorkFlowBase()
            : base("WF_Flow")  
        { }

        /// <summary>
        /// Fills the list control with the flows the current session user can create for FlowType
        /// and then sets a default selection. When General is non-empty and matches an item value,
        /// it replaces that default.
        /// </summary>
        public void BindWorkFlow(ListControl ddlTmp, string FlowType, string General)
        {
            WorkFlow workFlow = new WorkFlow();
            // A missing UserID in the session becomes 0, and that 0 is still passed to
            // GetCanCreateFlow instead of skipping the lookup.
            long AskUserid = System.Web.HttpContext.Current.Session["UserID"] != null ? COSystemLib.Base.PublicFuction.CNullToInt64(System.Web.HttpContext.Current.Session["UserID"]) : 0;
            // FlowType is wrapped in single quotes here, so GetCanCreateFlow receives a quoted
            // literal; for example, A becomes 'A'.
            DataTable dtTmp = workFlow.GetCanCreateFlow(AskUserid, "'" + FlowType + "'");

            // Clearing first keeps repeated binds on the same control from piling up duplicate
            // items.
            ddlTmp.Items.Clear();
            foreach (DataRow row in dtTmp.Rows)
            {
                string tmpFlowID = row["flowid"].ToString();
                string tmpFlowName = row["flowname"].ToString();

                ListItem li = new ListItem(tmpFlowName, tmpFlowID);
                ddlTmp.Items.Add(li);
            }

            // Drop-down lists get a trailing placeholder item with value "0", selected by default;
            // for example, 3 flows give 4 items with index 3 selected.
            if (ddlTmp is DropDownList)
            {
                ddlTmp.Items.Add(new ListItem("---请选择---", "0"));
                ddlTmp.SelectedIndex = ddlTmp.Items.Count - 1;
            }
            // Radio lists get no placeholder, so the first flow is preselected when any exist; an
            // empty list is left with no selection.
            if (ddlTmp is RadioButtonList && ddlTmp.Items.Count > 0)
            {
                ddlTmp.SelectedIndex = 0;
            }

            // ClearSelection is needed because the default chosen above is already selected. If
            // General matches no item value, that default stays.
            if (General != null && General != "")
            {
                ListItem liCom = ddlTmp.Items.FindByValue(General);
                if (liCom != null)
                {
                    ddlTmp.ClearSelection();
                    liCom.Selected = true;
                }
            }
        }

        //复制与添加都取最大FlowID，逐个进行以免重号
        private static readonly object flowIdLock = new object();

        /// <summary>
        /// 复制工作流
        /// </summary>
        public int CopyFlow(long FlowID)
        {
            // The parameter is matched against the ID column, not FlowID: the script reads that
            // row's FlowID and computes MAX(FlowID)+1 as the new FlowID. It then copies the flow
            // (name suffixed with [复制]), its steps, actions, affix tools and monitoring users
            // inside one transaction. Step users sit in a SQL comment, so they are not copied.
            string strSQL = @" 
begin transaction 
 Declare @FlowID bigint,@FID bigint 
Select @FID=FlowID From WF_Flow Where ID=" + FlowID.ToString() + @"
Select @FlowID=IsNull(max(FlowID),0)+1 From WF_Flow 

--流程
Insert Into WF_Flow(FlowID,FlowName,FlowType,Summary,FlowCatalog,StyleID,CodeRegular,BeginNum,ArchivesDir,DepartmentID,IsCustomer,RemindDays)
Select @FlowID,
FlowName+'[复制]',FlowType,Summary,FlowCatalog,StyleID,CodeRegular,BeginNum,ArchivesDir,DepartmentID,IsCustomer,RemindDays
From WF_Flow   WITH(NOLOCK)  
Where FlowID =@FID

--流程步骤
Insert Into WF_FlowStep(FlowID,StepID,StepName,StepFlag,WakeStatus,ExpireDays,Summary,IsFeedBack,InterfaceID )
Select 
@FlowID,
StepID,StepName,StepFlag,WakeStatus,ExpireDays,Summary,IsFeedBack,InterfaceID 
From WF_FlowStep  WITH(NOLOCK)  
Where FlowID=@FID

/*--步骤用户
Insert Into WF_StepUser(FlowID,StepID,UserID)
Select @FlowID,StepID,UserID From WF_StepUser  WITH(NOLOCK) 
Where FlowID=@FID
*/
--步骤操作
Insert Into WF_StepAction(FlowID,StepID,ActionID,ActionName,ActionType,ActionFlag,RelationShip,JumpStep,BusinessStatus)
Select @FlowID,StepID,ActionID,ActionName,ActionType,ActionFlag,RelationShip,JumpStep,BusinessStatus From WF_StepAction  WITH(NOLOCK) 
Where FlowID=@FID
--附加功能
Insert Into WF_AffixTool(FlowID,StepID,ToolID,ToolName,ToolType,Portal,ToolFlag,Message,Summary,Param1,Param2,Param3,Param4)
Select @FlowID,StepID,ToolID,ToolName,ToolType,Portal,ToolFlag,Message,Summary,Param1,Param2,Param3,Param4 
From WF_AffixTool  WITH(NOLOCK) 
Where FlowID=@FID

--流程监控
Insert Into WF_FlowUser(FlowID,UserID)
Select @FlowID,UserID From WF_FlowUser  WITH(NOLOCK) 
Where FlowID=@FID
 commit transaction 

";
           // The lock covers the whole script, so within this process no add or other copy can
           // compute the same MAX(FlowID)+1 at the same time. The method returns only the Code of
           // the execution result.
           lock (flowIdLock) return COSystemLib.DataSource.Execute(strSQL, null).Code;
        }

        /// <summary>
        /// 获取所有步骤信息
        /// </summary>
        /// <returns></returns>
        public WorkFlowStep getSteps(string flowId)
        {
            // Loads the steps for flowId into a new WorkFlowStep through find and returns that
            // object; find's own return value is not used.
            WorkFlowStep workStep = new WorkFlowStep();
            workStep.find(flowId);

            return workStep;
        }

        /// <summary>
        /// 获取最大的流程ID
        /// </summary>
        /// <returns></returns>
        public override long getMaxBusinessId()
        {
            // Overrides the base lookup to use MAX(flowId) rather than the row ID. ISNULL makes an
            // empty table yield 0, so the first flow gets FlowID 1.
            string sql = " SELECT ISNULL(MAX(flowId),0) AS MaxID FROM " + TableName;
            System.Data.DataTable dt = new System.Data.DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);

            if ((dt != null) && (dt.Rows.Count > 0))
            {
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
            }
            else
            {
                // Reached only when the query produced no row; the base implementation then
                // supplies the value.
                return base.getMaxBusinessId();
            }
        }
        /// <summary>
        /// 查询流程
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable findFlow(string Condition)
        {
            // Condition is appended verbatim after Where 1=1, so it must start with AND or OR,
            // e.g. " AND A.FlowType='1'". With a null Condition every flow is returned. The LEFT
            // JOIN keeps flows with no matching style, leaving StyleName null.
            string strSQL = @" SELECT A.*,S.StyleName 
 FROM WF_Flow A  WITH(NOLOCK) 
 LEFT JOIN System_Style S   WITH(NOLOCK) ON A.StyleID = S.StyleID 
 Where 1=1 ";
            if (Condition != null)
            {
                strSQL += Condition;
            }
            strSQL += " ORDER BY  FlowCatalog \n";
            DataTable dt = new System.Data.DataTable();
            COSystemLib.DataSource.Query(strSQL, null, dt);

            return dt;
        }

        /// <summary>
        /// 获取流程的样式内容
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        public string getStyleContent(string flowId)
        {
            // flowId is placed unquoted, so it must be numeric text. The method returns the
            // ContentID of the flow's style, or null when the flow or its style has no matching
            // row.
            string sql = @" SELECT A.ContentID FROM System_Style A  WITH(NOLOCK)  " +
                            " INNER JOIN WF_Flow B   WITH(NOLOCK) ON A.StyleID = B.StyleID " +
                            " WHERE B.FlowID = " + flowId;
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                return dt.Rows[0]["ContentID"].ToString();
            }
            return null;

        }

        /// <summary>
        /// 按照条件查询所有流程
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        public DataTable find(string flowId)
        {
            // A null or empty flowId adds no filter, so every WF_Flow row is returned.
            string sql = "SELECT * From " + TableName + " WHERE 1=1 ";

            if ((flowId != null) && (flowId != string.Empty))
            {
                sql += "  AND flowId = " + flowId + "\n";
            }
            DataTable dt = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dt);

            return dt;
        }

        //获取流程标题
        public string getflowTitle(string StyleCatalog)
        {
            try
            {
                string strResult = string.Empty;
                // Maps four catalog codes to fixed titles. Any other code, including null, matches
                // no case and returns an empty string.
                switch (StyleCatalog)
                {
                    case "8":
                        strResult = "投诉";
                        break;
                    case "J":
                        strResult = "服务";
                        break;
                    case "K":
                        strResult = "咨询";
                        break;
                    case "W":
                        strResult = "维修";
                        break;
                }

                return strResult;
            }
            catch (Exception ex)
            {
                // The rethrown exception carries only the original message; the inner exception
                // and its stack trace are not kept.
                throw new Exception(ex.Message);
            }

        }
        /// <summary>
        /// Reads the StyleCatalog of the flow's style and maps it through the string overload.
        /// </summary>
        public string getflowTitle(int flowID)
        {
            try
            {
                string sql = "select StyleCatalog from System_Style a  WITH(NOLOCK)  \n" +
                                 " left join WF_Flow b  WITH(NOLOCK)  on a.StyleID=b.StyleID \n" +
                                 " where b.flowID=" + flowID + " \n";
                System.Data.DataTable dtTmp = new System.Data.DataTable();
                COSystemLib.DataSource.Query(sql, null, dtTmp);
                // Zero rows (unknown flow or no style) and more than one row both raise the same
                // generic exception.
                if (dtTmp.Rows.Count != 1)
                {
                    throw new Exception("查询工作流信息失败！");
                }
                return getflowTitle(dtTmp.Rows[0]["StyleCatalog"].ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }




        /// <summary>
        /// 添加流程
        /// </summary>
        /// <param name="flowName"></param>
        /// <param name="flowType"></param>
        /// <param name="flowCatalog"></param>
        /// <param name="styleID"></param>
        /// <param name="summary"></param>
        /// <param name="codeRegular"></param>
        /// <param name="beginNum"></param>
        /// <returns></returns>
        public int add(string flowName, string flowType, string flowCatalog, string styleID, string summary, string codeRegular, string beginNum)
        {
            // The lock spans reading the maximum FlowID through submitting the insert; releasing
            // it earlier would let another add or copy in this process reuse the same id.
            lock (flowIdLock)
            {
                //获取新ID
                long id = this.getMaxBusinessId() + 1;
                // Summary and codeRegular are staged only when non-null. The other fields are
                // always staged, even when their value is null.
                base.Parameters.addParameter("@FlowName", flowName);
                base.Parameters.addParameter("@FlowType", flowType);
                base.Parameters.addParameter("@FlowCatalog", flowCatalog);
                base.Parameters.addParameter("@styleID", styleID);
                if (summary != null)
                    base.Parameters.addParameter("@Summary", summary);
                if (codeRegular != null)
                    base.Parameters.addParameter("@codeRegular", codeRegular);
                base.Parameters.addParameter("@beginNum", beginNum);
                // The new FlowID is passed as text; for example, a current maximum of 12 gives
                // "13".
                base.Parameters.addParameter("@FlowId", Convert.ToString(id));

                // submit uses every parameter staged above to build the insert and returns its
                // result code.
                return base.submit(OperatorType.Add);
            }
        }

        /// <summary>
        /// 删除流程
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(long Id)
        {
            // Id is the row ID. The check looks up that row's FlowID and looks for any
            // WF_MainProgress record of that flow.
            string sqlCheck = @"declare @flowid bigint
declare @stepid bigint
select @flowid=FlowID from WF_Flow WITH(NOLOCK) Where ID=" + Id.ToString() + @" 
SELECT ID FROM WF_MainProgress with (nolock) WHERE FlowID=@flowid";
            DataSet ds = new DataSet();
            COSystemLib.DataSource.Query(sqlCheck, ds);
            // A return of 0 here means the flow already has progress records and nothing was
            // deleted.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return 0;
            }
            // Child tables are deleted before WF_Flow, all keyed by the FlowID read from the row.
            // Unlike CopyFlow, this also removes WF_StepUser rows.
            string sql = @"Declare @FlowID bigint 
 Select @FlowID=FlowID From WF_Flow   WITH(NOLOCK) Where ID=" + Id.ToString() + @" 
 Delete WF_FlowUser Where FlowID=@FlowID 
  Delete WF_AffixTool Where FlowID=@FlowID 
  Delete WF_StepUser Where FlowID=@FlowID 
  Delete WF_StepAction Where FlowID=@FlowID 
  Delete WF_FlowStep Where FlowID=@FlowID 
  Delete WF_Flow Where FlowID=@FlowID 
 ";
            return COSystemLib.DataSource.Execute(sql, null).Code;

        }
        /// <summary>
        /// 按条件删除记录
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public int delete(string condition)
        {
            // The condition is joined with AND and applies to WF_Flow rows; it must be a complete
            // SQL predicate.
            base.Parameters.addConditions("AND", condition);
            return base.submit(OperatorType.Delete);
        }

        /// <summary>
        /// 修改流程
        /// </summary>
        /// <param name="flowName"></param>
        /// <param name="flowType"></param>
        /// <param name="flowCatalog"></param>
        /// <param name="styleID"></param>
        /// <param name="summary"></param>
        /// <param name="codeRegular"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int update(string flowName, string flowType, string flowCatalog, string styleID, string summary, string codeRegular, Int64 Id)
        {
            // Only non-null arguments are written, so passing null leaves that column unchanged.
            if (flowName != null)
                base.Parameters.addParameter("@FlowName", flowName);
            if (flowType != null)
                base.Parameters.addParameter("@FlowType", flowType);
            if (flowCatalog != null)
                base.Parameters.addParameter("@FlowCatalog", flowCatalog);
            if (styleID != null)
                base.Parameters.addParameter("@styleID", styleID);
            if (summary != null)
                base.Parameters.addParameter("@Summary", summary);
            if (codeRegular != null)
                base.Parameters.addParameter("@codeRegular", codeRegular);

            // The row is matched on the surrogate ID column, not FlowID.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));

            return base.submit(OperatorType.Update);
        }

        /// <summary>
        /// 按条件修改流程
        /// </summary>
        /// <param name="flowName"></param> 
        /// <param name="flowType"></param>
        /// <param name="flowCatalog"></param>
        /// <param name="styleID"></param>
        /// <param name="summary"></param> 
        /// <param name="codeRegular"></param> 
        /// <param name="condition"></param>

        public int update(string flowName, string flowType, string flowCatalog, string styleID, string summary, string codeRegular, string condition)
        {
            if (flowName != null)
                base.Parameters.addParameter("@FlowName", flowName);
            if (flowType != null)
                base.Parameters.addParameter("@FlowType", flowType);
            if (flowCatalog != null)
                base.Parameters.addParameter("@FlowCatalog", flowCatalog);
            if (styleID != null)
                base.Parameters.addParameter("@styleID", styleID);
            if (summary != null)
                base.Parameters.addParameter("@Summary", summary);
            if (codeRegular != null)
                base.Parameters.addParameter("@codeRegular", codeRegular);

            // A null condition adds no AND clause at all; the update then runs with whatever
            // conditions the base already holds.
            if (condition != null)
                base.Parameters.addConditions("AND", condition);

            return base.submit(OperatorType.Update);
        }

        /// <summary>
        /// 修改流程的起始编号
        /// </summary>
        /// <param name="beginNum"></param>
        /// <param name="flowId"></param>
        /// <returns></returns>
        public int update(string beginNum, string flowId)
        {
            // Matches on the FlowID column rather than ID, and submits with LoggerType.Operate,
            // unlike the other update overloads.
            base.Parameters.addParameter("@beginNum", beginNum);
            base.Parameters.addConditions("AND", "flowId=" + flowId);
            return base.submit(OperatorType.Update, LoggerType.Operate);
        }

        /// <summary>
        /// 查询列表
        /// </summary>
        public DataTable findAll(string Condition)
        {
            // Builds the flow listing. It resolves the type and catalog names from
            // System_ParamValue (ParamTypeID 1 and 2), adds the style and house names, and adds
            // UserCount as text such as 绑定[3] from the number of WF_FlowUser rows.
            string sQL = "SELECT A.* ,B.ParamValueName AS FlowTypeName , C.ParamValueName AS FlowCatalogName ,D.StyleName, \n";
            sQL += " '绑定['+convert(varchar(8),(SELECT COUNT(*) FROM WF_FlowUser WHERE flowid = A.flowid))+']' AS UserCount ,HI.HouseName as PrecinctName,f.HouseName as GrupHouseName,A.IsUsing \n";
            // The inner join with T keeps flows with no precinct (null, 0 or -1) plus flows whose
            // precinct is linked to the current SystemUsers.UserID in CRM_OperatorHouse. UNION
            // removes duplicates, so each flow appears once.
            sQL += @" FROM WF_Flow A  WITH(NOLOCK) 
 LEFT JOIN System_ParamValue B   WITH(NOLOCK) ON A.FlowType = B.ParamValue AND B.ParamTypeID = 1
 LEFT JOIN System_ParamValue C   WITH(NOLOCK) ON A.FlowCatalog = C.ParamValue AND C.ParamTypeID = 2
 LEFT JOIN System_Style D   WITH(NOLOCK) ON A.StyleId = D.StyleId 
 LEFT JOIN CRM_HouseInfo HI  WITH(NOLOCK)  ON A.PrecinctID = HI.ID 
 LEFT Join CRM_HouseInfo f   WITH(NOLOCK) On A.GroupHouseId=f.ID
 Inner Join (
Select A.ID From WF_Flow A   WITH(NOLOCK) Where IsNull(A.PrecinctID,0)=0 or A.PrecinctID=-1
Union
Select A.ID From WF_Flow A  WITH(NOLOCK) 
Inner Join CRM_HouseInfo H   WITH(NOLOCK) On A.PrecinctID=H.ID
Inner Join CRM_OperatorHouse c   WITH(NOLOCK) on (H.ID=c.HouseID)
And c.OperatorCode=" + COSystemLib.Ado.SystemUsers.UserID + @"
) T On A.ID=T.ID 
 Where 1=1 ";
            // Condition is appended after Where 1=1 and must start with AND or OR. It can refer to
            // the aliases A, B, C, D, HI and f.
            if (Condition != null)
            {
                sQL += Condition;
            }
            // Enabled flows (IsUsing = 1) sort before disabled ones, then by precinct, catalog,
            // style and FlowID.
            sQL += " ORDER BY  A.IsUsing DESC,HI.ID,A.FlowCatalog,d.StyleID,a.FlowID";
            DataTable dt = new System.Data.DataTable();
            COSystemLib.DataSource.Query(sQL, null, dt);

            return dt;
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        public override int findAll()
        {
            // Uses the same projection without the precinct filter or house names. The rows are
            // handed to base.submit as a query, and only its int result is returned here.
            string sQL = "SELECT A.* ,B.ParamValueName AS FlowTypeName , C.ParamValueName AS FlowCatalogName ,D.StyleName, \n";
            sQL += @" '绑定['+convert(varchar(8),(SELECT COUNT(*) FROM WF_FlowUser WHERE flowid = A.flowid))+']' AS UserCount 
 FROM WF_Flow A  WITH(NOLOCK) 
 LEFT JOIN System_ParamValue B   WITH(NOLOCK) ON A.FlowType = B.ParamValue AND B.ParamTypeID = 1
 LEFT JOIN System_ParamValue C   WITH(NOLOCK) ON A.FlowCatalog = C.ParamValue AND C.ParamTypeID = 2
 LEFT JOIN System_Style D   WITH(NOLOCK) ON A.StyleId = D.StyleId";
            sQL += " ORDER BY  FlowCatalog";

            return base.submit(sQL, OperatorType.Query);
        }

        /// <summary>
        /// 流程添加
        /// </summary>
        /// <param name="flowName"></param>
        /// <param name="flowType"></param>
        /// <param name="flowCatalog"></param>
        /// <param name="styleID"></param>
        /// <param name="summary"></param>
        /// <param name="codeRegular"></param>
        /// <param name="IsCustomer"></param>
        /// <param name="DepartmentID"></param>
        /// <param name="RemindDays"></param>
        /// <param name="DealCorp"></param>
        /// <param name="beginNum"></param>
        /// <param name="RelateFlowID"></param>
        /// <returns></returns>
        public int add(string flowName, string flowType, string flowCatalog, string styleID, string summary, string codeRegular, string IsCustomer, string DepartmentID, string RemindDays, string DealCorp, string beginNum,string RelateFlowID,Int64 precinctID,Int64 GroupHouseId)
        {
            // Same reason for the lock as in the shorter add: the maximum FlowID must not be read
            // twice before an insert.
            lock (flowIdLock)
            {
                //获取新ID
                long id = getMaxBusinessId() + 1;
                base.Parameters.addParameter("@FlowName", flowName);
                base.Parameters.addParameter("@FlowType", flowType);
                base.Parameters.addParameter("@FlowCatalog", flowCatalog);
                base.Parameters.addParameter("@styleID", styleID);
                if (summary != null)
                    base.Parameters.addParameter("@Summary", summary);
                if (codeRegular != null)
                    base.Parameters.addParameter("@codeRegular", codeRegular);
                // IsCustomer, DepartmentID, beginNum, DealCorp and RelateFlowID are always staged,
                // even when null; only Summary, codeRegular and RemindDays are skipped on null.
                base.Parameters.addParameter("@IsCustomer", IsCustomer);
                base.Parameters.addParameter("@DepartmentID",DepartmentID);
                if (RemindDays != null)
                {
                    base.Parameters.addParameter("@RemindDays", RemindDays);
                }
                base.Parameters.addParameter("@beginNum", beginNum);
                base.Parameters.addParameter("@DealCorp", DealCorp);
                base.Parameters.addParameter("@RelateFlowID", RelateFlowID);
                base.Parameters.addParameter("@FlowId", Convert.ToString(id));
                // The numeric precinct and group house ids are passed as text, e.g. 0 becomes "0".
                base.Parameters.addParameter("@PrecinctID", precinctID.ToString());
                base.Parameters.addParameter("@GroupHouseId", GroupHouseId.ToString());


                return base.submit(OperatorType.Add);
            }
        }

        /// <summary>
        /// 流程修改
        /// </summary>
        /// <param name="flowName"></param> 
        /// <param name="flowType"></param>
        /// <param name="flowCatalog"></param>
        /// <param name="styleID"></param>
        /// <param name="summary"></param> 
        /// <param name="codeRegular"></param> 
        /// <param name="IsCustomer"></param>
        /// <param name="DepartmentID"></param>
        /// <param name="RemindDays"></param>
        /// <param name="RelateFlowID"></param>
        /// <param name="precinctID"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int update(string flowName, string flowType, string flowCatalog, string styleID, string summary, string codeRegular, string IsCustomer, string DepartmentID, string RemindDays, string DealCorp,string RelateFlowID,Int64 precinctID,Int64 GroupHouseId,Int64 Id)
        {
            // Null arguments leave their columns unchanged, but PrecinctID, GroupHouseId and
            // DealCorp are always written. Callers must therefore pass their current values to
            // keep them.
            if (flowName != null)
                base.Parameters.addParameter("@FlowName", flowName);
            if (flowType != null)
                base.Parameters.addParameter("@FlowType", flowType);
            if (flowCatalog != null)
                base.Parameters.addParameter("@FlowCatalog", flowCatalog);
            if (styleID != null)
                base.Parameters.addParameter("@styleID", styleID);
            if (summary != null)
                base.Parameters.addParameter("@Summary", summary);
            if (codeRegular != null)
                base.Parameters.addParameter("@codeRegular", codeRegular);
            if (IsCustomer != null)
                base.Parameters.addParameter("@IsCustomer", IsCustomer);
            if (DepartmentID != null)
                base.Parameters.addParameter("@DepartmentID", DepartmentID);
            if (RemindDays != null)
                base.Parameters.addParameter("@RemindDays", RemindDays);
            if (RelateFlowID != null)
                base.Parameters.addParameter("@RelateFlowID", RelateFlowID);
            base.Parameters.addParameter("@PrecinctID",precinctID.ToString());
            base.Parameters.addParameter("@GroupHouseId",GroupHouseId.ToString());
            base.Parameters.addParameter("@DealCorp", DealCorp);
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));

            return base.submit(OperatorType.Update);
        }

        /// <summary>
        /// 禁用启用流程
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public COSystemLib.Base.ReturnCode ChangeStatus(long id, int currentStatus)
        {
            // currentStatus is the flow's present state: 0 enables it and 1 disables it. The
            // initial Code of 100 is only returned when a disable is blocked; otherwise Execute's
            // result replaces rc.
            COSystemLib.Base.ReturnCode rc = new COSystemLib.Base.ReturnCode();
            rc.Code = 100;

            System.Data.DataTable dt = new DataTable();
            // STUFF with FOR XML PATH joins the service type names with 、 and removes the leading
            // separator. When nothing matches, the single row holds NULL, which ToString turns
            // into an empty string.
            COSystemLib.DataSource.Query(@"select STUFF((SELECT '、' + a.ServiceTypeName  FROM SR_ServiceType a with(nolock) join WF_Flow b on a.FlowID = b.FlowID WHERE b.ID = "
                + id + " FOR XML PATH('')),1,1,'') AS ServiceTypeNames", null, dt);

            //判断该流程是否已经关联了事务分类
            string Names = dt.Rows[0]["ServiceTypeNames"].ToString();
            // Only a disable is blocked, and only when at least one service type refers to the
            // flow; enabling is never checked. The summary lists the names, e.g. 事务分类【A、B】….
            if (!string.IsNullOrEmpty(Names) && currentStatus == 1) //只有禁用的时候才需要判断
            {
                rc.Code = 0;
                rc.Summary = "事务分类【" + Names + "】关联了该流程！";
                return rc; //大于等于已经关联一个
            }

            // For a currentStatus other than 0 or 1, strSql stays empty when passed to Execute.
            string strSql = string.Empty;
            if (currentStatus == 0)
                strSql = @"update WF_Flow set IsUsing=1 where ID=" + id;
            if (currentStatus == 1)
                strSql = @"update WF_Flow set IsUsing=0 where ID=" + id;

            rc = COSystemLib.DataSource.Execute(strSql, null);

            return rc;

        }

    }
}
