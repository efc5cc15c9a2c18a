/*
 * Serves page modules with workflow data and actions over SQL Server tables. It lists the flows a
 * user may start, lists and counts main progresses and their sub-progress rows for a user, and
 * moves a progress through actions such as read, save, send, forward, archive, back and press.
 * Most methods build a SQL string or a ParameterList and pass it to DataSource.Query or
 * DataSource.RunProc. The list methods share a six-digit catalog number whose decimal digits pick
 * filter clauses, decoded by GetProgressFilter into SQL text and by seach into a condition for
 * loading Progress entities.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlTypes;
using System.Text;
using COSystemLib.Base;
using COSystemLib;
using COSystemLib.Business;
using COSystemLib.Business.Faces;
using COSystemLib.Business.Workflow;
using COSystemLib.Ado;
using COSystemLib.Log;

namespace WorkFlowLib 
{
	/// <summary>
	/// 该类提供一些已经定义了的工作流服务。主要是配合前台页面模块执行。调用时须注意：
	/// 1、其中dealAction一节用于处理流转动作，金额审批的页面模块应使用这一节的内容。
	/// 2、findXXXX一节用于提供界面查询列表使用。
	/// </summary>
	public class WorkFlow
	{
		/// <summary>
		/// Values are cast to short and written into the SQL below as quoted digit strings, so Save
		/// becomes '4' and is compared as text against the operatorStatus column.
		/// </summary>
		public enum OperatorStatus : short 
		{
			None		= 0,	//空白
			Creat		= 1,	//新建
			Read		= 2,	//读取
			Back		= 3,	//回退
			Save		= 4,	//保存
			Forward		= 5,	//转办
			Send		= 6,	//发送
			Archive		= 7,	//存档
			Press		= 8,	//催办
			Other		= 9,	//其他
		}

		/// <summary>
		/// read moves a progress to Underway only while it is not Finished (9). back, unAgree and
		/// the end-of-flow branches of forward, send and archive set Finished.
		/// </summary>
		public enum ProgressStatus : short 
		{
			Initializtion = 1,	//流程初始化
			Underway	  = 2,  //流程进行中
			Finished	  = 9,	//流程结束
		}
		public WorkFlow()
		{
		}

		#region 内部调用
		//用户可以创建的流程类型
		private Flow[] getCanCreateFlow(long userId)
		{
			// Takes flows where the user is bound to any step, not only the first one, with the
			// numeric userId inlined into the subquery.
			string condition = "flowid in (select distinct flowid from wf_stepuser   WITH(NOLOCK) where userid=" + userId + ")";
			ArrayList aList = Runtime.GetFactory().GetObjectSet(typeof(COSystemLib.Entities.Workflow.EFlow), condition);
			
			// Returns null rather than an empty array when no flow matches, so callers must test
			// for null.
			if (aList!=null && aList.Count>0)
			{
				Flow[] flows = new Flow[aList.Count];
				for(int i=0;i<aList.Count;i++)
				{
					flows[i] = new Flow(aList[i] as COSystemLib.Entities.Workflow.EFlow);
				}
				return flows;
			}
			else
				return null;
		}
		/// <summary>
		/// Has two paths. A catalog that converts to 0 lists flows whose step 1 has the user bound,
		/// sorted by catalog and then id. Any other catalog collects the distinct flows of the
		/// progresses that seach finds for that catalog and user. Both paths return null when
		/// nothing is found.
		/// </summary>
		public Flow[] getFlow(string userId,string catalog)
		{
			if (PublicFuction.CNullToInt(catalog)==0)
			{
				//只查找最初始的步骤流程
				string condition = "flowId in (select distinct flowId from wf_stepuser  WITH(NOLOCK)  where stepid=1 and userId=" + PublicFuction.CNullToInt64(userId) + ")";
				string sort = "flowcatalog,flowid";

				ArrayList aList = Runtime.GetFactory().GetObjectSet(typeof(COSystemLib.Entities.Workflow.EFlow), condition, sort);
				if (aList!=null && aList.Count>0)
				{
					Flow[] flows = new Flow[aList.Count];
					for(int i=0;i<aList.Count;i++)
					{
						flows[i] = new Flow(aList[i] as COSystemLib.Entities.Workflow.EFlow);
					}
					return flows;
				}
				else
					return null;
			}
			else
			{
				ArrayList flowAL = new ArrayList();
				// A null or empty string becomes 0, so an empty userId reaches seach as user 0.
				int iCatalog=((catalog!=null)&&(catalog!=""))?PublicFuction.CNullToInt(catalog):0;
				long iUserID=((userId!=null)&&(userId!=""))?PublicFuction.CNullToInt(userId):0;

				// This two-argument seach passes flowId 0, so no single-flow restriction applies.
				Progress[] progresses = seach(iUserID,iCatalog);

				for (int i=0;progresses!=null&&i<progresses.Length;i++)
				{
					Flow temp=progresses[i].CurrFlow;
					// ArrayList.Contains compares with Equals, so flows taken from different
					// progresses are merged only when Flow's Equals treats them as equal.
					if (!flowAL.Contains(temp))//去除重复项
						flowAL.Add(temp);
				}
				if (flowAL!=null && flowAL.Count>0)
				{
					// Sorts on flow catalog alone, and ArrayList.Sort is not stable, so flows
					// within one catalog have no guaranteed order.
					flowAL.Sort(new mySortClass());//排序
					return (Flow[])flowAL.ToArray(typeof(Flow));
				}
				
				return null;
			}
		}
		
		/// <summary>
		/// Orders Flow objects by the numeric value of Info.FlowCatalog. It returns 1 when x's
		/// converted catalog is larger, 0 when the two raw catalog values are equal, and -1
		/// otherwise. Any pair that is not two Flows compares as equal.
		/// </summary>
		class mySortClass:IComparer
		{
			#region IComparer 成员

			int IComparer.Compare(object x, object y)
			{
				if (x is Flow && y is Flow)				
					return PublicFuction.CNullToInt((x as Flow).Info.FlowCatalog)>PublicFuction.CNullToInt((y as Flow).Info.FlowCatalog)?1:(((x as Flow).Info.FlowCatalog==(y as Flow).Info.FlowCatalog)?0:-1);				
				else
					return 0;
			}
			#endregion
		}
		/// <summary>
		/// Loads the matching progresses through seach, then queries WF_MainProgress again, limited
		/// to their ids, to add flow name, writer name and a status label as columns. For example,
		/// ids 7 and 9 add 'and A.ProgressID in (7,9)'.
		/// </summary>
		public DataTable findProgress(string flowId,string userId,string catalog,string condition)
		{
			int iCatalog=((catalog!=null)&&(catalog!=""))?PublicFuction.CNullToInt(catalog):0;
			long iFlowID=((flowId!=null)&&(flowId!=""))?PublicFuction.CNullToInt(flowId):0;
			long iUserID=((userId!=null)&&(userId!=""))?PublicFuction.CNullToInt(userId):0;
			
			Progress[] progresses = seach(iFlowID,iUserID,iCatalog);

			string sql ="SELECT A.*,C.FlowName,D.UserName," +
						"CASE " + 
						" WHEN ProgressStatus='1' THEN '新建' " +
						" WHEN ProgressStatus='2' THEN '暂停' " +
						" WHEN ProgressStatus='3' THEN '处理' " +
						" WHEN ProgressStatus='4' THEN '催办' " +
						" WHEN ProgressStatus='5' THEN '完成' " +
						" WHEN ProgressStatus='6' THEN '撤销' " +
						" WHEN ProgressStatus='0' THEN '异常' END AS 'StatusName' " + 
						" FROM WF_MainProgress A   WITH(NOLOCK) \n" +
						" LEFT JOIN WF_Flow C   WITH(NOLOCK) ON A.FlowId=C.FlowId \n" +
						" LEFT JOIN System_Users D   WITH(NOLOCK) ON D.UserID= A.Writer\n" +
						" WHERE 1=1 ";

			// Each id is followed by a comma, and the last comma is cut off before the list is
			// closed.
			string userFilter="";
			if (progresses!=null&&progresses.Length>0)
			{
				foreach (Progress temp in progresses)
				{
					userFilter+=temp.Info.ProgressID+",";
				}
			}
														
			if(!userFilter.Equals(""))
			{
				userFilter=" and A.ProgressID in ("+userFilter.Substring(0,userFilter.Length-1) + ")\n";
				sql +=userFilter;
			}
			else
			{
				// When no progress is found, 'and 1<>1' forces an empty table instead of listing
				// every progress.
				userFilter=" and 1<>1\n";
				sql +=userFilter;
			}
			// The caller's condition is appended verbatim after the WHERE clauses, so it must
			// begin with a connective such as 'and'. A null condition passes this test and
			// concatenates as an empty string.
			if (condition!="")
			{
				sql += condition + "\n";
			}
			
			sql +=" ORDER BY A.BeginDate desc ";
		
			DataTable rsFlow = new DataTable();
			DataSource.Query(sql,null,rsFlow);
			return rsFlow;
		}

		/// <summary>
		/// Returns every sub-progress row of one progress in subprogressId order. Each row carries
		/// the step name, handler name, a status label, the photo id and a head-picture URL looked
		/// up from System_File.
		/// </summary>
		public DataTable findSubProgress(string progressId)
		{
			string sql="";
            // For company id 229 the handler column shows the user name followed by the account in
            // parentheses. Other companies get the name alone. The chosen fragment fills {0} in
            // the query below.
            if (COSystemLib.Ado.SystemCompany.Company.CompanyID == 229)
                sql = "D.UserName+'('+D.Account+')' UserName";
            else
                sql = "D.UserName";
			// Rows with StepId 99 get a fixed label in place of the joined step name.
			sql=string.Format(@"SELECT A.*,
Case When A.StepId='99' Then '作废' Else B.StepName End As StepName,
{0},CASE WHEN OperatorStatus='1' THEN '等待' WHEN OperatorStatus='2' THEN '暂停' 
                WHEN OperatorStatus='3' THEN '处理' WHEN OperatorStatus='4' THEN '完成' WHEN OperatorStatus='5' THEN '中止'
                WHEN OperatorStatus='6' THEN '重起' END AS 'StatusName',D.PhotoID,(SELECT URL FROM dbo.System_File WHERE FileID =D.HeadPicID) AS HeadPicUrl 
                FROM WF_SubProgress A  WITH(NOLOCK) 
               LEFT JOIN System_Users D   WITH(NOLOCK) ON A.UserID = D.UserID
              LEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.FlowId = B.FlowId AND A.StepId = B.StepId
            WHERE A.progressId = @progressId
           ORDER BY A.subprogressId ", sql);

			DataTable rsSub = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@progressId", SqlDbType.BigInt, 0, progressId);
			DataSource.Query(sql, pl, rsSub);
			return rsSub;
		}

        /// <summary>
        /// 通过ProgressID查找最后处理人的subProgressID
        /// </summary>
        /// <param name="ProgressID">流程ID</param>
        /// <returns></returns>
        public long getSubProgressID(string ProgressID)
        {
            // Picks the row with the largest ID column for the progress, not the largest
            // SubProgressID, and returns its SubProgressID. Returns 0 when the progress has no
            // rows.
            string sql = @"SELECT A.SubProgressID 
 FROM ( Select Max(ID) As ID From WF_SubProgress   WITH(NOLOCK) WHERE ProgressID = @ProgressID ) T " + "\n" +
" Inner Join WF_SubProgress A   WITH(NOLOCK) ON T.ID=A.ID \n";
            DataTable rsSub = new DataTable();
            ParameterList pl = new ParameterList();
            pl.addParameter("@ProgressID", SqlDbType.VarChar, 50, ProgressID);
            DataSource.Query(sql, pl, rsSub);
            if (rsSub.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(rsSub.Rows[0][0]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 事务回退
        /// </summary>
        /// <param name="ProgressID"></param>
        /// <returns></returns>
        public ReturnCode doBackFlowProgress(long ProgressID)
        {
            // Hands the rollback to the stored procedure Services_BackFlowProgress, passing the
            // progress id and the current user from SystemUsers.UserID.
            ParameterList pl = new ParameterList();
            pl.addParameter("@ProgressID", SqlDbType.Int, 8, ProgressID);
            pl.addParameter("@UserID", SqlDbType.VarChar, 200, SystemUsers.UserID);

            ReturnCode rc = DataSource.RunProc("Services_BackFlowProgress", pl);
            // A positive code adds an operation-log entry naming the progress. A code of -1
            // replaces the summary with a message saying the user is not the current handler. Any
            // other code is returned unchanged.
            if (rc.Code > 0)
            {
                SystemOperationLog SysOpLog = new SystemOperationLog();
                SysOpLog.add("事务" + ProgressID.ToString() + "进行了回退操作。");
            }
            if (rc.Code == -1) rc.Summary = "您不是当前处理人不能回退！";
            return rc;
        }

		/// <summary>
		/// Each filter is added only when its argument is non-null. Passing null for both returns
		/// sub-progress rows of every progress. An empty string is still added as a filter value.
		/// </summary>
		public DataTable findSubProgress(string progressId,string subprogressId)
		{
			string sql = "SELECT A.*,B.StepName,D.UserName,CASE WHEN OperatorStatus='1' THEN '等待' WHEN OperatorStatus='2' THEN '暂停' \n" +
			           "  WHEN OperatorStatus='3' THEN '处理' WHEN OperatorStatus='4' THEN '完成' WHEN OperatorStatus='5' THEN '中止'\n" +
				       "  WHEN OperatorStatus='6' THEN '重起' END AS 'StatusName'\n" + 
				       "  FROM WF_SubProgress A   WITH(NOLOCK) \n" +
					   "  LEFT JOIN System_Users D   WITH(NOLOCK) ON A.UserID = D.UserID \n" +
					   "  LEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.FlowId = B.FlowId AND A.StepId = B.StepId  where 1=1 ";

			ParameterList pl = new ParameterList();
			if(progressId!=null)
			{
				sql = sql + "  and A.progressId = @progressId\n";
				pl.addParameter("@progressId", SqlDbType.VarChar, 50, progressId);
			}
			if(subprogressId!=null)
			{
				sql = sql + "  and A.subprogressId = @subprogressId\n";
				pl.addParameter("@subprogressId", SqlDbType.VarChar, 50, subprogressId);
			}
			sql +=" ORDER BY A.subprogressId ";
			DataTable rsSub = new DataTable();
			DataSource.Query(sql,pl,rsSub);
			return rsSub;
		}

        /// <summary>
        /// 认领流程可以创建的流程
        /// </summary>
        /// <param name="userid">用户ID</param>
        /// <param name="stylecatalog">界面列表字符段，如:"'1000102','9900005'"</param>
        /// <returns></returns>
        public DataTable GetCanCreateFlow(long userid, string stylecatalog)
        {
            // Lists flows whose start step (stepflag '1') has the user bound, joined to style,
            // catalog URL and catalog name. stylecatalog is placed inside IN ( ) as raw text.
            string sql =
                "select a.flowcatalog,f.ParamValueName,a.flowid,a.flowname,e.url,e.url2  from wf_flow a ,wf_flowstep b , wf_stepuser c , System_Style d , wf_catalogurl e ,System_ParamValue f   WITH(NOLOCK)  \n" +
                " where  c.userid = " + userid + " \n" +
                " and b.flowid = c.flowid and b.stepid = c.stepid and b.stepflag = '1'  \n" +
                " and a.flowid = b.flowid  \n" +
                " and a.styleid = d.styleid  \n" +
                " and e.stylecatalog = d.stylecatalog and   d.stylecatalog in (  " + stylecatalog + " )  \n" +
                " and a.flowcatalog = f.ParamValue and f.ParamTypeID='2'  \n" +
                " order by a.flowid,f.ParamValue,d.stylecatalog ";
            DataTable rsCanCreateFlow = new DataTable();
            DataSource.Query(sql, null, rsCanCreateFlow);
            // If the user has no start-step binding of their own, the same query runs again using
            // the Business column of that user's System_Users row as the user id. The second
            // result is returned even if it is also empty.
            if (rsCanCreateFlow == null || rsCanCreateFlow.Rows.Count == 0)
            {
                //如果用户此时拥有的服务流程为空，则查看经办角色
                sql =
                    "select a.flowcatalog,f.ParamValueName,a.flowid,a.flowname,e.url,e.url2  from wf_flow a ,wf_flowstep b , wf_stepuser c , System_Style d , wf_catalogurl e ,System_ParamValue f   WITH(NOLOCK)  \n" +
                    " where  c.userid = (select Business from System_Users WITH(NOLOCK)  where userid=" + userid + ")\n" +
                    " and b.flowid = c.flowid and b.stepid = c.stepid and b.stepflag = '1'  \n" +
                    " and a.flowid = b.flowid  \n" +
                    " and a.styleid = d.styleid  \n" +
                    " and e.stylecatalog = d.stylecatalog and   d.stylecatalog in (  " + stylecatalog + " )  \n" +
                    " and a.flowcatalog = f.ParamValue and f.ParamTypeID='2'  \n" +
                    " order by a.flowid,f.ParamValue,d.stylecatalog ";
                rsCanCreateFlow = new DataTable();
                DataSource.Query(sql, null, rsCanCreateFlow);
            }
            return rsCanCreateFlow;
        }


        /// <summary>
        /// 带当前单ID的认领菜单
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="stylecatalog"></param>
        /// <param name="RecordID"></param>
        /// <returns></returns>
        public DataTable GetCanCreateFlow(long userid, string stylecatalog, string RecordID)
        {
            string sql =
            "select a.flowcatalog,f.ParamValueName,a.flowid,a.flowname,e.url,e.url2  from wf_flow a ,wf_flowstep b , wf_stepuser c , System_Style d , wf_catalogurl e ,System_ParamValue f   WITH(NOLOCK)  \n" +
            " where  c.userid = " + userid + " \n" +
            " and b.flowid = c.flowid and b.stepid = c.stepid and b.stepflag = '1'  \n" +
            " and a.flowid = b.flowid  \n" +
            " and a.styleid = d.styleid  \n" +
            " and e.stylecatalog = d.stylecatalog and   d.stylecatalog in (  " + stylecatalog + " )  \n" +
            " and a.flowcatalog = f.ParamValue and f.ParamTypeID='2'  \n";

            // Unlike the two-argument version, this one has no fallback to the Business user. With
            // a RecordID, flows are limited to the record's precinct or to flows whose PrecinctID
            // is null, 0 or -1.
            ParameterList pl = null;
            if (!string.IsNullOrEmpty(RecordID))
            {
                // Sorting PrecinctID descending puts higher precinct ids first and 0 and -1 after
                // them. SQL Server sorts NULL lowest, so null-precinct flows come last.
                sql += " and (a.PrecinctID IN (SELECT PrecinctID FROM CRM_Record   WITH(NOLOCK) WHERE ID = @RecordID) OR a.PrecinctID IS NULL OR a.PrecinctID in (0, -1))  \n" +
                       " order by a.PrecinctID desc,a.flowid,f.ParamValue,d.stylecatalog ";
                pl = new ParameterList();
                pl.addParameter("@RecordID", SqlDbType.VarChar, 50, RecordID);
            }
            else
            {
                sql += " order by a.flowid,f.ParamValue,d.stylecatalog ";
            }
            DataTable rsCanCreateFlow = new DataTable();
            DataSource.Query(sql, pl, rsCanCreateFlow);
            return rsCanCreateFlow;
        }

        
        /// <summary>
        /// 查找以后的步骤 name= userid ; values = username  
        /// </summary>
        /// <param name="progressid"></param>
        /// <param name="flowid"></param>
        /// <param name="stepid"></param>
        /// <param name="actionid"></param>
        /// <returns></returns>
        public DataTable GetAfterFlowUsers(long progressid,long flowid , long stepid , long actionid)
        {
            // One T-SQL batch reads the action's flag and jump step for the flow, step and action.
            // Flags 2 and 3 return the users bound to the jump step. Flag 4 returns the progress
            // writer paired with each step of the flow whose stepflag is '1'. Any other flag runs
            // no SELECT, including the -1 default when no action row exists.
            string sql =
                "declare @actionflag int ,@jumpstep int\n" +
                " set @actionflag = -1\n" +
                " set @jumpstep = -1 \n" +
                " select @actionflag = actionflag ,@jumpstep = jumpstep  from wf_stepaction a  WITH(NOLOCK) \n" +
                " where  a.flowid = " + flowid + " and a.stepid = " + stepid + " and a.actionid= " + actionid + "\n" +
                " if (@actionflag in (2,3))\n" +
                " begin\t\n" +
                " \tselect a.userid,b.username ,a.stepid from  wf_stepuser a,system_users b  WITH(NOLOCK) \n" +
                " \twhere a.flowid = " + flowid + " and a.stepid = @jumpstep \n" +
                "           and a.userid = b.userid \n" +
                " end\n" +
                " else if ( @actionflag = 4 )  \n" +
                " begin\n" +
                " \tselect   a.writer  userid,b.username ,c.stepid   from wf_mainprogress a  WITH(NOLOCK) ,system_users b   WITH(NOLOCK) , wf_flowstep c   WITH(NOLOCK) \n" +
                " \twhere a.progressid = " + progressid + "\n" +
                "           and a.writer = b.userid  and a.flowid = c.flowid and c.stepflag = '1' \n" +
                " end\n";

            DataTable rsc = new DataTable();
            DataSource.Query(sql, null, rsc);
            return rsc;
        }

        /// <summary>
        /// 查找指定步骤绑定的用户 name= userid ; values = username  
        /// </summary>
        public DataTable GetStepBindUsers(long flowid , long stepid)
        {
            // Returns one row per bound user with user id, name and step id. The comma join is an
            // inner join, so bindings without a system_users row drop out.
            string sql =
            " select a.userid,b.username ,a.stepid from  wf_stepuser a  WITH(NOLOCK) ,system_users b  WITH(NOLOCK) \n" +
            " \twhere a.flowid = " + flowid + " and a.stepid = " + stepid + "\n" +
            "           and a.userid = b.userid \n";
            DataTable rsc = new DataTable();
            DataSource.Query(sql, null, rsc);
            return rsc;
        }

        /// <summary>
        /// 对指定流程，进行 用户的更新
        /// </summary>
        /// <param name="progressid"></param>
        /// <param name="flowid"></param>
        /// <param name="stepid"></param>
        /// <param name="usersid">页面获得的 ','分割的 userid</param>
        /// <returns>代码  -1为异常 ，1为成功</returns>
        public int WF_ProgressUserInsert(long progressid, long flowid, long stepid, string usersid)
        {
            // Registers users as handlers of a step in one transaction batch. Each user gets a
            // WF_ProgressUser row, a workload summary row if missing, and an increment of
            // WaitProcessCount. If the batch succeeds and the highest SubProgressID is not 1, it
            // also notifies the activity, may run an accept procedure, may request a dispatch URL,
            // and adds personal reminders.
            StringBuilder sb = new StringBuilder();
            StringBuilder sbWaitProcessCountInsert = new StringBuilder(@"insert into SR_UserWorkload_Summary(UserID,CreateDateTime,UpdateDateTime)
	                select u.UserID,getdate(),GETDATE() from  System_Users u   WITH(NOLOCK) left join SR_UserWorkload_Summary b  WITH(NOLOCK) 
	                on u.UserID = b.UserID
	                where b.UserID  is null and u.UserID in(
                ");
            StringBuilder sbWaitProcessCountUpdate = new StringBuilder(@"
                update SR_UserWorkload_Summary
                set WaitProcessCount = WaitProcessCount+1
                where UserID in(
            ");
            // Every insert reuses this prefix with the numeric ids inlined. SubProgressID comes
            // from the T-SQL variable set at the start of the batch, falling back to 1.
            string command = " insert into WF_ProgressUser ( progressid,flowid,stepid,SubProgressID,userid) \n" +
                             " values ( " + progressid + ", " + flowid + ", " + stepid + ", IsNull(@SubProgressID,1), ";
            // Empty entries from doubled or trailing commas are skipped, and each id passes
            // through CNullToInt64 before being inlined. For example, '12,,15' gives inserts for
            // 12 and 15 and IN lists ending '12,15,0)'.
            string[] userids = usersid.Split(',');
            for (int i = 0; i < userids.Length; i++)
            {
                if (!userids[i].Equals(""))
                {
                    string userIdValue = PublicFuction.CNullToInt64(userids[i]).ToString();
                    sb.Append(command + userIdValue + " ) \n");
                    sbWaitProcessCountUpdate.Append(userIdValue + ",");
                    sbWaitProcessCountInsert.Append(userIdValue + ",");
                }
            }
            // The trailing 0 closes each IN list after its last comma and keeps the SQL valid when
            // no id was supplied.
            sbWaitProcessCountUpdate.Append("0)");
            sbWaitProcessCountInsert.Append("0)");

            DataTable rsc = new DataTable();

            // The workload insert runs before the update, so users without a summary row get one
            // and are then incremented in the same batch.
            ReturnCode rc = DataSource.Query("Begin Transaction \n Declare @SubProgressID int  \n" + 
"SELECT @SubProgressID=ISNULL(MAX(SubProgressID),1) FROM WF_SubProgress  WITH(NOLOCK)  WHERE ProgressID = " + progressid + " \n" +
sbWaitProcessCountInsert.ToString() + " \n " +
sbWaitProcessCountUpdate.ToString() + " \n " +
sb.ToString() + " \n " +
" Commit Transaction", null, rsc);

            // FindSubProgressID returns the highest SubProgressID, or 0 when there is none. The
            // follow-up work below is skipped only when that value is exactly 1.
            if (rc.Code > 0 && FindSubProgressID(progressid) != 1)
            {
                // GetActivity gives the newest sub-progress on this step, or an unsaved new one.
                // setMessage receives the whole comma-separated user string.
                Activity atvt = GetActivity(progressid, flowid, stepid);
                atvt.setMessage(usersid);


                // The accept procedure runs only when parameter 60203006 reads '0' and the split
                // produced exactly one entry. '12,' splits into two entries, so it does not
                // qualify. The whole usersid string is bound as the BigInt user id.
                if (new SystemParamValue().getParamValue("60203006", "2").Equals("0")
                    && userids.Length == 1)
                {
                    ParameterList pl = new ParameterList();
                    pl.addParameter("@MinProgressId", SqlDbType.BigInt, 0, progressid);
                    pl.addParameter("@UserID", SqlDbType.BigInt, 0, usersid);
                    DataTable companyTable = new System.Data.DataTable();
                    DataSource.RunProc("PROC_SR_OperatorLog_Accept", pl, companyTable);
                }
                SystemParamValue sysParamValue = new SystemParamValue();
                //是否开启程序派工
                if (sysParamValue.getParamValue("10000102", "1").Equals("1"))
                {
                    //如果操作权传派向下一步是指派步骤时，推送工单接口
                    if (stepid == 2 && usersid != "")
                    {
                        // Runs only when the dispatch parameter is on and the target step id is 2
                        // with a non-empty user list. It posts with an empty first argument to a
                        // URL built from the progress's BusinessID, which GetServiceID reads.
                        COSystemLib.Service.DoPostHttps dphttps = new COSystemLib.Service.DoPostHttps();
                        COSystemLib.Service.DoPostHttps.DoHttpPost("", dphttps.GetAcceptMaintainOrderUrl(PublicFuction.CNullToStr(GetServiceID(progressid))));
                    }
                }

                // A reminder failure is logged through logger_Err and does not change the return
                // value, so the handler rows stay committed.
                try
                {
                    SetMessageAdd(progressid);
                }
                catch (Exception ex)
                {
                    logger_Err.LogException("工单PC端消息提醒异常:", ex);
                }
            }

            // The caller gets the batch's status code. Exceptions from the follow-up calls before
            // the try block propagate to the caller.
            return rc.Code;
        }

        /// <summary>
        /// 通过流程Id获取ServiceMainID
        /// </summary>
        /// <param name="progressid"></param>
        /// <returns></returns>
        public long GetServiceID(long progressid)
        {
            // Reads the BusinessID of the main progress and returns 0 when the progress does not
            // exist.
            var sql = "select  BusinessID  from  WF_MainProgress   WITH(NOLOCK)  WHERE ProgressID= " + progressid;
            DataTable rsc = new DataTable();
            DataSource.Query(sql, null, rsc);
            if (rsc.Rows.Count>0)
            {
                return PublicFuction.CNullToInt64(rsc.Rows[0]["BusinessID"]);
            }
            else
            {
                return 0;
            }
        }
        

        public long FindSubProgressID(long progressid)
        {

            // ISNULL turns the aggregate into 0 for a progress with no sub-progress rows, so the
            // query always yields one row.
            var sql = "SELECT ISNULL(MAX(SubProgressID),0) as SubProgressID FROM WF_SubProgress  WITH(NOLOCK)  WHERE ProgressID= " + progressid;
            DataTable rsc = new DataTable();
            DataSource.Query(sql, null, rsc);
            if (rsc.Rows.Count > 0)
            {
                return PublicFuction.CNullToInt64(rsc.Rows[0]["SubProgressID"]);
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Finds the newest sub-progress of the progress on that flow step by sorting subProgressID
        /// descending. If none exists, it builds a new unsaved entity with status Creat, the
        /// current time and the current user. Callers therefore always get an Activity.
        /// </summary>
        public static Activity GetActivity(long ProgressID, long FlowID, long StepID)
        {
            string condition = "ProgressID=" + ProgressID + " and FlowID=" + FlowID + " and StepID=" + StepID;
            string sort = "ProgressID,subProgressID DESC";

            COSystemLib.Entities.Workflow.ESubProgress subProgress
                = Runtime.GetFactory().GetObject(typeof(COSystemLib.Entities.Workflow.ESubProgress), condition, sort) as COSystemLib.Entities.Workflow.ESubProgress;
            if (subProgress == null)
            {
                subProgress = new COSystemLib.Entities.Workflow.ESubProgress();
                subProgress.ProgressID = ProgressID;
                subProgress.FlowID = FlowID;
                subProgress.StepID = StepID;
                subProgress.StartDate = DateTime.Now;
                subProgress.OperatorStatus = (short)OperatorStatus.Creat;
                subProgress.UserID = PublicFuction.CNullToInt64(SystemUsers.UserID);
            }
            Activity atvt = new Activity(subProgress);

            return atvt;
        }

        /// <summary>
        /// 对流程绑定的默认用户管理用户执行权限
        /// </summary>
        /// <param name="progressid">流程id</param>
        /// <param name="flowid">流程绑定的指定流程</param>
        /// <param name="stepid">当前处理列表</param>
        /// <returns>-1为异常 1为正常</returns>
        public int WF_ProgressUserInsert(long progressid , long flowid , long stepid )
        {
            // 当前处理人绑定步骤所有用户
            DataTable rsc = GetStepBindUsers(flowid, stepid);

            // Joins every user bound to the step with commas and delegates to the four-argument
            // overload. With no bound users an empty string is passed on, so no handler row is
            // inserted but the batch and its follow-up checks still run.
            string usersid = "";
            if (rsc != null && rsc.Rows.Count>0)
            {
                foreach (DataRow dr in rsc.Rows)
                {
                    usersid += PublicFuction.CNullToStr(dr["userid"]) + ",";
                }
                usersid = usersid.Substring(0, usersid.Length - 1);
            }

            return this.WF_ProgressUserInsert(progressid , flowid , stepid , usersid);
            
        }

        /// <summary>
        /// 根据ID号检索
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable FindProgressDetailByStyleCatalog(string StyleCatalog, string userId,string catalog,string condition, int TopNum)
        {
            // Lists main progresses whose flow style belongs to StyleCatalog, an IN list inlined
            // as text, optionally capped at TopNum rows. Rows are filtered by GetProgressFilter
            // with flow id "0", so no single-flow restriction applies.
            int iCatalog=((catalog!=null)&&(catalog!=""))?PublicFuction.CNullToInt(catalog):0;

            //默认查询选项
            string sql = string.Empty;
            // The two branches differ only in TOP n. A TopNum of 0 or less returns all rows.
            if (TopNum > 0)
            {
                sql = "SELECT TOP " + TopNum.ToString() + "  A.*,C.FlowName,D.UserName,CASE " 
                    + " WHEN ProgressStatus='1' THEN '新建' "
                    + " WHEN ProgressStatus='2' THEN '暂停' "
                    + " WHEN ProgressStatus='3' THEN '处理' "
                    + " WHEN ProgressStatus='4' THEN '催办' "
                    + " WHEN ProgressStatus='5' THEN '完成' "
                    + " WHEN ProgressStatus='6' THEN '撤销' "
                    + " WHEN ProgressStatus='0' THEN '异常' END AS 'StatusName' " 
                    + " FROM WF_MainProgress A \n" +
                    " LEFT JOIN WF_Flow C   WITH(NOLOCK) ON A.FlowId=C.FlowId \n" +
                    " LEFT JOIN System_Users D   WITH(NOLOCK) ON D.UserID= A.Writer\n" +
                    " INNER JOIN System_Style E   WITH(NOLOCK) ON C.StyleID= E.StyleID AND E.stylecatalog in ( " + StyleCatalog+ " ) \n" +
                    " WHERE 1=1 \n";
            }
            else
            {
                sql = "SELECT A.*,C.FlowName,D.UserName,CASE " 
                    + " WHEN ProgressStatus='1' THEN '新建' "
                    + " WHEN ProgressStatus='2' THEN '暂停' "
                    + " WHEN ProgressStatus='3' THEN '处理' "
                    + " WHEN ProgressStatus='4' THEN '催办' "
                    + " WHEN ProgressStatus='5' THEN '完成' "
                    + " WHEN ProgressStatus='6' THEN '撤销' "
                    + " WHEN ProgressStatus='0' THEN '异常' END AS 'StatusName' "
                    + " FROM WF_MainProgress A \n" +
                    " LEFT JOIN WF_Flow C   WITH(NOLOCK) ON A.FlowId=C.FlowId \n" +
                    " LEFT JOIN System_Users D   WITH(NOLOCK) ON D.UserID= A.Writer\n" +
                    " INNER JOIN System_Style E   WITH(NOLOCK) ON C.StyleID= E.StyleID AND E.stylecatalog in ( " + StyleCatalog + " ) \n" +
                    " WHERE 1=1 \n";
            }

            // The ORDER BY follows the caller's condition. The condition must therefore be a WHERE
            // fragment that begins with a connective and has no ORDER BY of its own.
            string condition1=condition + " ORDER BY A.BeginDate desc ";
            
            //思路：按组织使用功能权控制
            string condition2 = GetProgressFilter("0", userId, iCatalog);
            DataTable rsProgress = new DataTable();
            DataSource.Query(sql + condition2 + condition1, null, rsProgress);
            return rsProgress;
        }

        /// <summary>
        /// 根据ID号检索--优化sql执行效果
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable FindServiceDetailByStyleCatalog(string StyleCatalog, string userId, string catalog, string condition, int TopNum)
        {
            // Passes a fresh Hashtable, so the six-argument version adds no extra procedure
            // parameters.
            Hashtable o_ht = new Hashtable();
            return FindServiceDetailByStyleCatalog(StyleCatalog, userId, catalog, condition, TopNum, o_ht);
        }

        public DataTable FindServiceDetailByStyleCatalog(string StyleCatalog, string userId, string catalog, string condition, int TopNum,Hashtable ht)
        {
            // Takes the same inputs as FindProgressDetailByStyleCatalog, but the query runs inside
            // the stored procedure Services_ToMe_Chuli. The user filter is sent as @Condition1,
            // and the caller's condition plus ORDER BY as @Condition2.
            int iCatalog = ((catalog != null) && (catalog != "")) ? PublicFuction.CNullToInt(catalog) : 0;
            // When parameter 60200018 reads '1', rows are ordered by F.ServicesID first. F must be
            // an alias inside the procedure's query.
            string condition1 = condition + (new SystemParamValue().getParamValue("60200018","1").Equals("1")?" ORDER BY F.ServicesID desc, A.BeginDate desc ":" ORDER BY A.BeginDate desc ");
            string condition2 = GetProgressFilter("0", userId, iCatalog);
            DataTable rsServices = new DataTable();
            // Hashtable.Add throws ArgumentException if the caller's table already holds one of
            // these keys. The caller's table keeps them afterwards, so the same table can't be
            // passed to a second call.
            ht.Add("@AllStyleCatalog", StyleCatalog);
            ht.Add("@TopNum", TopNum.ToString());
            ht.Add("@Condition1", condition2);
            ht.Add("@Condition2", condition1);
            ParameterList pl = PublicFunction.Hashtable2PlNoTrans(ht);
            DataSource.RunProc("Services_ToMe_Chuli", pl, rsServices);

            return rsServices;
        }

		/// <summary>
		/// 根据ID号检索
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public DataTable FindProgressDetail(string flowId,string userId,string catalog,string condition)
		{
			// Uses the same filter scheme as the StyleCatalog version without the style join or
			// TOP. It is restricted to flowId when that converts to a positive number.
			int iCatalog=((catalog!=null)&&(catalog!=""))?PublicFuction.CNullToInt(catalog):0;

            //默认查询选项
            string sql = "SELECT A.*,C.FlowName,D.UserName,CASE " + 
						" WHEN ProgressStatus='1' THEN '新建' " +
						" WHEN ProgressStatus='2' THEN '暂停' " +
						" WHEN ProgressStatus='3' THEN '处理' " +
						" WHEN ProgressStatus='4' THEN '催办' " +
						" WHEN ProgressStatus='5' THEN '完成' " +
						" WHEN ProgressStatus='6' THEN '撤销' " +
						" WHEN ProgressStatus='0' THEN '异常' END AS 'StatusName' " + 
						" FROM WF_MainProgress A   WITH(NOLOCK) \n" +
						" LEFT JOIN WF_Flow C   WITH(NOLOCK) ON A.FlowId=C.FlowId \n" +
						" LEFT JOIN System_Users D   WITH(NOLOCK) ON D.UserID= A.Writer\n" +
						" WHERE 1=1 \n";
            
			string condition1=condition+" ORDER BY A.BeginDate desc ";
			
			//思路：按组织使用功能权控制
			string condition2 = GetProgressFilter(flowId,userId,iCatalog);
														
			DataTable rsProgress = new DataTable();
			DataSource.Query(sql + condition2 + condition1,null,rsProgress);

			return rsProgress;
			
		}
		/// <summary>
		/// Counts progresses per flow. The filter text goes inside the derived table right after
		/// its WHERE 1=1, so its 'a.' references bind to wf_mainprogress there. The outer query
		/// then adds flow name, catalog name, style catalog and URL columns.
		/// </summary>
		public DataTable SumProgress(string flowId,string userId,string catalog)
		{
			int iCatalog=((catalog!=null)&&(catalog!=""))?PublicFuction.CNullToInt(catalog):0;

            //默认查询选项
            string sql = " select e.ParamValueName flowcatalog ,b.count,b.flowid,a.flowname,c.StyleCatalog,c.url,c.url2  \n " + 	
						" from wf_flow a  WITH(NOLOCK) ,wf_catalogurl c  WITH(NOLOCK) ,system_style d  WITH(NOLOCK) " +
						" ,System_ParamValue e  WITH(NOLOCK) ,  \n " +
						" ( SELECT count(*) count,flowid  FROM [wf_mainprogress] a WHERE 1=1 \n " 
						;

			// A flow gets a row only if some progress of it passed the filter, because the outer
			// join starts from the grouped counts.
			string condition1=" group by flowid \n" +
						") b \n" +
						" where b.flowid = a.flowid and a.styleid=d.styleid and d.stylecatalog=c.stylecatalog and a.flowcatalog = e.ParamValue and e.ParamTypeID='2'   \n" +
                        "  order by e.ParamValue,d.stylecatalog ";
			
			//思路：按组织使用功能权控制
			string condition2 = GetProgressFilter(flowId,userId,iCatalog);

			DataTable rsProgress = new DataTable();
			DataSource.Query(sql + condition2 + condition1,null,rsProgress);

			return rsProgress;		
		}

		/// <summary>
		/// Turns the catalog number into SQL text appended after a WHERE that already ends in 1=1.
		/// Every clause starts with 'and' and uses alias a for the main progress table. The
		/// hundred-thousands digit picks the family, and in family 3 each lower digit adds one more
		/// clause. Example: 310110 gives family 3 with digits 1, 0, 1, 1 and 0.
		/// </summary>
		private String GetProgressFilter(string flowID,string userId,int catalog)
		{
			long iFlowID=((flowID!=null)&&(flowID!=""))?PublicFuction.CNullToInt(flowID):0;
			// userId is normalized through CNullToInt64 before it is inlined into the clauses.
			userId = PublicFuction.CNullToInt64(userId).ToString();

			// A flow id that converts to 0 or less adds no flow restriction.
			string result = (iFlowID>0)?"  and a.flowID="+iFlowID+"\n":"\n";
            
            switch (catalog / 100000)
			{
					//待办工单 创建
					case 1:
						result +=
							"and not a.progressstatus in ('5','6')\n" +		
							"and a.writer = " + userId + "\n";
						break;
						//已办工单
					case 2:
						result +=
							"and a.progressstatus in ('5','6')\n" +		
							"and a.writer = " + userId + "\n";
						break;
						//车间页
					case 3:
                        // Digit 0 adds nothing here, whereas seach excludes progresses with a
                        // status-'6' sub-progress for the same digit.
                        switch (catalog % 100000 / 10000)
                        {
                            case 0:
                                break;
                            //包含已作废的工单
                            case 1:
                                result +=
                                    " and a.progressid in (\n" +
                                    "select distinct progressid from wf_subprogress   WITH(NOLOCK) \n" +
                                    "where operatorstatus='6'\n" +
                                    ")\n";
                                break;
                        }

                        switch (catalog % 10000 / 1000)
						{

                            //自己受理的工单
						    case 0:
							// Matches progresses with a sub-progress not in Save, Forward or Send
							// status. That row must either be assigned to the user, or be
							// unassigned (userid 0) with the user listed in WF_ProgressUser for
							// the same progress, flow and step.
							result += " and ( a.progressid in (\n" +
										"select distinct wsp.progressid  from wf_subprogress wsp   WITH(NOLOCK) , WF_ProgressUser wsu   WITH(NOLOCK) \n" +
										"where  wsp.operatorstatus not in ('" + ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "','" + ((short)OperatorStatus.Send).ToString() + "')  \n" +
										"and wsp.userid=" + userId + "\n" +
										" )  \n or a.progressid in (\n" + 
										"select distinct wsp.progressid  from wf_subprogress wsp  WITH(NOLOCK)  , WF_ProgressUser wsu   WITH(NOLOCK) \n" +
										"where  wsp.operatorstatus not in ('" +  ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "','" + ((short)OperatorStatus.Send).ToString() + "')  \n" +
										"and ( wsp.userid=0 and wsp.progressid = wsu.progressid and wsu.stepid=wsp.stepid and wsu.flowid=wsp.flowid and wsu.userid =" + userId.ToString() + " ) \n" +
										") " +
										") \n";
							break;
								//自己处理过的工单，包括自己提交的新建状态但未接单的工单

						    case 1:
							// Only the user's Save and Forward rows on steps whose stepflag is not
							// '1' count, so work done on the start step is excluded.
							result +=
								"and a.progressid in (\n" +
								"select distinct wsp.progressid " +
								"from wf_subprogress wsp\n" +
								"left join wf_flowstep wfs   WITH(NOLOCK) " +
								"on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
								"where " +
                                "wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" +
								((short)OperatorStatus.Forward).ToString() + "') \n" +//已办才可见
								"and wsp.userid=" + userId + "\n" +
								"and wfs.stepflag<>'1')\n" ;
							break;
						}

                        // A digit other than 0 or 1 in this or any of the lower positions adds no
                        // clause.
                        switch (catalog % 1000 / 100)
                        {
                            //尚未完成的工单
                            case 0:
							result +=
								"and not a.progressstatus in ('5','6')\n";
							break;
							//已完结的工单
                            case 1:
							result +=
								"and a.progressstatus in ('5','6')\n";
							break;
						}

                        switch (catalog % 100 / 10)
						{
							//不含已评价的工单
                            case 0:
							// The subquery finds progresses whose linked document, planning,
							// conclusion or meeting record has closeflag 1 under the matching flow
							// catalog 1 to 4. Digit 0 excludes them and digit 1 below keeps only
							// them.
							result +=
								"and not a.progressid in (\n" +
								"select distinct wmp.progressid from wf_mainprogress wmp  WITH(NOLOCK) \n" +
								"left join wf_flow wf   WITH(NOLOCK) on wf.flowid=wmp.flowid\n" +
								"left join wf_document wd   WITH(NOLOCK) on wd.flowid=wmp.flowid and wd.documentid=wmp.businessid\n" +
								"left join project_depplanning pdp   WITH(NOLOCK) on pdp.flowid=wmp.flowid and pdp.planningid=wmp.businessid\n" +
								"left join project_depconclude pdc   WITH(NOLOCK) on pdc.flowid=wmp.flowid and pdc.concludeid=wmp.businessid\n" +
								"left join meeting_meeting mm   WITH(NOLOCK) on mm.flowid=wmp.flowid and mm.meetingid=wmp.businessid\n" +
								"where 1=1 and\n" +
								"((wd.closeflag=1 and wf.flowcatalog=1)\n" +
								"or (pdp.closeflag=1 and wf.flowcatalog=2)\n" +
								"or (pdc.closeflag=1 and wf.flowcatalog=3)\n" +
								"or (mm.closeflag=1 and wf.flowcatalog=4))\n" +
								")\n";
							break;
							//已满意的工单
                            case 1:
							result +=
								"and a.progressid in (\n" +
								"select distinct wmp.progressid from wf_mainprogress wmp  WITH(NOLOCK) \n" +
								"left join wf_flow wf   WITH(NOLOCK) on wf.flowid=wmp.flowid\n" +
								"left join wf_document wd   WITH(NOLOCK) on wd.flowid=wmp.flowid and wd.documentid=wmp.businessid\n" +
								"left join project_depplanning pdp   WITH(NOLOCK) on pdp.flowid=wmp.flowid and pdp.planningid=wmp.businessid\n" +
								"left join project_depconclude pdc   WITH(NOLOCK) on pdc.flowid=wmp.flowid and pdc.concludeid=wmp.businessid\n" +
								"left join meeting_meeting mm   WITH(NOLOCK) on mm.flowid=wmp.flowid and mm.meetingid=wmp.businessid\n" +
								"where 1=1 and\n" +
								"((wd.closeflag=1 and wf.flowcatalog=1)\n" +
								"or (pdp.closeflag=1 and wf.flowcatalog=2)\n" +
								"or (pdc.closeflag=1 and wf.flowcatalog=3)\n" +
								"or (mm.closeflag=1 and wf.flowcatalog=4))\n" +
								")\n";
							break;
						}

                        switch (catalog % 10)
						{
							//自己撤回的工单
                            case 0:
							// Digits 0 and 1 split the user's non-start-step Save and Forward rows
							// by whether the jump action matched on operatorstatus has actiontype
							// 3. A missing action counts as 0 through ISNULL.
							result +=
								"and a.progressid in (\n" +
								"select distinct wsp.progressid from wf_subprogress wsp   WITH(NOLOCK) \n" +
								"left join wf_flowstep wfs   WITH(NOLOCK) on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
								"left join wf_stepaction wsa   WITH(NOLOCK) on wsa.flowid=wsp.flowid and wsa.jumpStep = wsp.operatorstatus and wsa.actionflag=1\n" +
								"where wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "') \n" +		
								"and wsp.userid=" + userId + "\n" +
								"and wfs.stepflag<>'1'and isnull(wsa.actiontype,0)=3\n" +
								")\n";
							break;
							//处理并转走的工单
                            case 1:
							result +=
								"and a.progressid in (\n" +
								"select distinct wsp.progressid from wf_subprogress wsp   WITH(NOLOCK) \n" +
								"left join wf_flowstep wfs   WITH(NOLOCK) on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
								"left join wf_stepaction wsa   WITH(NOLOCK) on wsa.flowid=wsp.flowid and wsa.jumpStep = wsp.operatorstatus and wsa.actionflag=1\n" +
								"where wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "') \n" +		
								"and wsp.userid=" + userId + "\n" +
								"and wfs.stepflag<>'1'and isnull(wsa.actiontype,0)<>3\n" +
								")\n";
							break;
						}
                        break;
					//转办给自己的工单
					case 4:
						// Family 4 keeps progresses that WF_SubTransfer lists for the user.
						result += 
							"and a.progressid in ( select wfst.progressid from WF_SubTransfer wfst  WITH(NOLOCK)  where wfst.userId = " + userId + "\n" +
							")\n";
						break;
					//经办工单，包括直接挂在经办人的单，跟自己刚挂的单
					case 5:
						// Family 5 mirrors the own-accepted clause for an agent. It matches
						// sub-progresses whose AgentID is the user, or unassigned ones whose
						// WF_ProgressUser user has the caller as agent in System_Agent.
						result += " and ( a.progressid in (\n" +
							"select distinct wsp.progressid  from wf_subprogress wsp   WITH(NOLOCK) , WF_ProgressUser wsu  WITH(NOLOCK) ,System_Agent b  WITH(NOLOCK)  \n" +
							"where  wsp.operatorstatus not in ('" +  ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "','" + ((short)OperatorStatus.Send).ToString() + "')  \n" +
							"and wsp.AgentID=" + userId + "\n" +
							" ) \n or a.progressid in (\n" +
							"select distinct wsp.progressid  from wf_subprogress wsp   WITH(NOLOCK) , WF_ProgressUser wsu  WITH(NOLOCK) ,System_Agent b   WITH(NOLOCK) \n" +
							"where  wsp.operatorstatus not in ('" +  ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "','" + ((short)OperatorStatus.Send).ToString() + "')  \n" +
							"and ( wsp.userid=0 and wsp.progressid = wsu.progressid and wsu.stepid=wsp.stepid and wsu.flowid=wsp.flowid and b.userid=wsu.userid and  b.agentid =" + userId.ToString() + " ) \n" +
							") " + 
							") \n";
						break;
					//处理过的代办工单
					case 6:
						// Family 6 mirrors the handled clause of family 3 but matches on AgentID
						// instead of userid.
						result +=
							"and a.progressid in (\n" +
							"select distinct wsp.progressid " +
							"from wf_subprogress wsp  WITH(NOLOCK) \n" +
							"left join wf_flowstep wfs   WITH(NOLOCK) " +
							"on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
							"where " +
							"wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" +
							((short)OperatorStatus.Forward).ToString() + "') \n" +//已办才可见
							"and wsp.AgentID=" + userId + "\n" +
							"and wfs.stepflag<>'1')\n" ;
						break;
						
						default:
						// Any other family, including 0, adds a clause that is always true. The
						// list is then limited only by flow id and the caller's condition.
						result += "and 1=1 ";
						break;
				}

				return result;
		}

		/// <summary>
		/// Passes flowId 0, so no flow restriction applies.
		/// </summary>
		private Progress[] seach(long userId,int catalog)
		{
			return seach(0,userId,catalog);
		}

		/// <summary>
		/// Builds a condition for GetObjectSet on EMainProgress from the same catalog digits as
		/// GetProgressFilter. It uses unaliased columns, adds a family 0 case and has no families 5
		/// or 6. Returns the progresses sorted by progressid, or null when none match.
		/// </summary>
		private Progress[] seach(long flowId,long userId,int catalog)
		{
			string sql = ((flowId>0)?"flowId=" + flowId + "\n":"1=1\n");

            switch (catalog / 100000)
			{
				//待处理
				case 0:
						// Family 0 keeps progresses of flows where the user is bound to a step
						// whose stepflag maps, through System_ParamValue under type flag
						// 'StepFlag', to the value 'Begin'.
						sql +=
							"and flowId in (\n" +
							"select distinct wfsu.flowId from wf_stepuser wfsu  WITH(NOLOCK) \n" +
							"left join wf_flowStep wfs   WITH(NOLOCK) on wfs.flowId=wfsu.flowId and wfs.stepid=wfsu.stepid\n" +
							"left join system_paramvalue spv   WITH(NOLOCK) on spv.paramvalueid=wfs.stepflag\n" +
							"inner join system_paramtype spt   WITH(NOLOCK) on spt.paramtypeid=spv.paramtypeid and spt.paramtypeflag='StepFlag'\n" +
							"where spv.paramvalue='Begin'\n" +//受理员只有‘接单’这一个岗位
							"and wfsu.userId=" + userId + "\n" +
							")";
						break;
						//待办工单 创建
				case 1:
						sql +=
							"and not progressstatus in ('5','6')\n" +					
							"and writer = " + userId + "\n";
						break;
						//已办工单
				case 2:
						sql +=
							"and progressstatus in ('5','6')\n" +		
							"and writer = " + userId + "\n";
						break;
						//车间页
                case 3:
                        // Digit 0 excludes progresses that have any sub-progress in status '6',
                        // and digit 1 keeps only those.
                        switch (catalog % 100000 / 10000)
                        {
                            //不含已作废的
                            case 0:
                                sql += "and not progressid in (\n" +
                                    "select distinct progressid from wf_subprogress   WITH(NOLOCK) \n" +
                                    "where operatorstatus='6'\n" +
                                    ")\n";
                                break;
                            //包含已作废的
                            case 1:
                                sql += "and progressid in (\n" +
                                    "select distinct progressid from wf_subprogress   WITH(NOLOCK) \n" +
                                    "where operatorstatus='6'\n" +
                                    ")\n";
                                break;
                        }
                        switch (catalog % 10000 / 1000)
						{

						    case 0:
							// The correlated references to wf_mainprogress.Writer need the outer
							// query to read that table under its own name. A row counts when it is
							// assigned to the user, or when it is unassigned and the user is bound
							// to the step, either as the writer or while the writer is not bound
							// there.
							sql += "and progressid in (\n" +
								"select distinct wsp.progressid from wf_subprogress wsp   WITH(NOLOCK) \n" +
								"left join wf_stepuser wsu   WITH(NOLOCK) on wsu.flowid=wsp.flowid and wsu.stepid=wsp.stepid \n" +
								"where not wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" +
								((short)OperatorStatus.Forward).ToString() + "','" + ((short)OperatorStatus.Send).ToString() + "') \n" +
								"and (wsp.userid=" + userId +
								" or (wsp.userid=0 and ((wsu.userid=" + userId + " and wf_mainprogress.Writer=wsu.userid)" +
								"or(wsu.userid=" + userId + " and wf_mainprogress.Writer<>wsu.userid and not wf_mainprogress.Writer in (select userid from wf_stepuser where flowid=wsp.flowid and stepid=wsp.stepid))))) \n" +
								")\n";
							break;

						
						    case 1:
							sql +=
								"and progressid in (\n" +
								"select distinct wsp.progressid from wf_subprogress wsp  WITH(NOLOCK) \n" +
								"left join wf_flowstep wfs   WITH(NOLOCK) on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
								"where wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "') \n" +		
								"and wsp.userid=" + userId + "\n" +
								"and wfs.stepflag<>'1')\n" ;
							break;
						}
                        switch (catalog % 1000 / 100)
                        {
                            //尚未完成的工单
                            case 0:
							sql +=
								"and not progressstatus in ('5','6')\n";
							break;
							//已完结的工单
                            case 1:
							sql +=
								"and progressstatus in ('5','6')\n";
							break;
						}
                        switch (catalog % 100 / 10)
						{
							//不含已评价的工单
                            case 0:
							sql +=
								"and not progressid in (\n" +
								"select distinct wmp.progressid from wf_mainprogress wmp  WITH(NOLOCK) \n" +
								"left join wf_flow wf   WITH(NOLOCK) on wf.flowid=wmp.flowid\n" +
								"left join wf_document wd   WITH(NOLOCK) on wd.flowid=wmp.flowid and wd.documentid=wmp.businessid\n" +
								"left join project_depplanning pdp   WITH(NOLOCK) on pdp.flowid=wmp.flowid and pdp.planningid=wmp.businessid\n" +
								"left join project_depconclude pdc   WITH(NOLOCK) on pdc.flowid=wmp.flowid and pdc.concludeid=wmp.businessid\n" +
								"left join meeting_meeting mm   WITH(NOLOCK) on mm.flowid=wmp.flowid and mm.meetingid=wmp.businessid\n" +
								"where 1=1 and\n" +
								"((wd.closeflag=1 and wf.flowcatalog=1)\n" +
								"or (pdp.closeflag=1 and wf.flowcatalog=2)\n" +
								"or (pdc.closeflag=1 and wf.flowcatalog=3)\n" +
								"or (mm.closeflag=1 and wf.flowcatalog=4))\n" +
								")\n";
							break;
							//已满意的工单
                            case 1:
							sql +=
								"and progressid in (\n" +
								"select distinct wmp.progressid from wf_mainprogress wmp  WITH(NOLOCK) \n" +
								"left join wf_flow wf   WITH(NOLOCK) on wf.flowid=wmp.flowid\n" +
								"left join wf_document wd   WITH(NOLOCK) on wd.flowid=wmp.flowid and wd.documentid=wmp.businessid\n" +
								"left join project_depplanning pdp   WITH(NOLOCK) on pdp.flowid=wmp.flowid and pdp.planningid=wmp.businessid\n" +
								"left join project_depconclude pdc   WITH(NOLOCK) on pdc.flowid=wmp.flowid and pdc.concludeid=wmp.businessid\n" +
								"left join meeting_meeting mm   WITH(NOLOCK) on mm.flowid=wmp.flowid and mm.meetingid=wmp.businessid\n" +
								"where 1=1 and\n" +
								"((wd.closeflag=1 and wf.flowcatalog=1)\n" +
								"or (pdp.closeflag=1 and wf.flowcatalog=2)\n" +
								"or (pdc.closeflag=1 and wf.flowcatalog=3)\n" +
								"or (mm.closeflag=1 and wf.flowcatalog=4))\n" +
								")\n";
							break;
						}
                        switch (catalog % 10)
						{
							//自己撤回的工单
                            case 0:
							sql +=
								"and progressid in (\n" +
								"select distinct wsp.progressid from wf_subprogress wsp   WITH(NOLOCK) \n" +
								"left join wf_flowstep wfs   WITH(NOLOCK) on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
								"left join wf_stepaction wsa   WITH(NOLOCK) on wsa.flowid=wsp.flowid and wsa.jumpStep = wsp.operatorstatus and wsa.actionflag=1\n" +
								"where wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "') \n" +		
								"and wsp.userid=" + userId + "\n" +
								"and wfs.stepflag<>'1'and isnull(wsa.actiontype,0)=3\n" +
								")\n";
							break;

							//处理并转走的工单
                            case 1:
							sql +=
								"and progressid in (\n" +
								"select distinct wsp.progressid from wf_subprogress wsp  WITH(NOLOCK)  \n" +
								"left join wf_flowstep wfs   WITH(NOLOCK) on wfs.flowid=wsp.flowid and wfs.stepid=wsp.stepid\n" +
								"left join wf_stepaction wsa   WITH(NOLOCK) on wsa.flowid=wsp.flowid and wsa.jumpStep = wsp.operatorstatus and wsa.actionflag=1\n" +
								"where wsp.operatorstatus in ('" + ((short)OperatorStatus.Save).ToString() + "','" + ((short)OperatorStatus.Forward).ToString() + "') \n" +		
								"and wsp.userid=" + userId + "\n" +
								"and wfs.stepflag<>'1'and isnull(wsa.actiontype,0)<>3\n" +
								")\n";
							break;
						}

                        break;
				// Family 4 uses the same WF_SubTransfer lookup as GetProgressFilter.
				case 4:
						//采用转办挂节点的方式实现转办工单浏览
						sql += 
							"and progressid in ( select wfst.progressid from WF_SubTransfer wfst   WITH(NOLOCK) where wfst.userId = " + userId + "\n" +
							")\n";
					break;
					
				default:
					// Any other family yields 'and 1<>1', so seach returns null instead of every
					// progress.
					sql += "and 1<>1";
					break;
			}
			
			ArrayList aList = Runtime.GetFactory().GetObjectSet(typeof(COSystemLib.Entities.Workflow.EMainProgress), sql, "progressid");

			if (aList==null || aList.Count==0)
				return null;

			Progress[] progresses = new Progress[aList.Count];
			for(int i=0;aList!=null && i<aList.Count;i++)
			{
				progresses[i] = new Progress(aList[i] as COSystemLib.Entities.Workflow.EMainProgress);
			}
			return progresses;
		}

		/// <summary>
		/// Counts by loading every matching Progress through seach and returns the length as a
		/// string, or "0" when seach returns null.
		/// </summary>
		public string countProgress(string flowId,string userId,string catalog)
		{			
			int iCatalog=((catalog!=null)&&(catalog!=""))?PublicFuction.CNullToInt(catalog):0;
			long iFlowID=((flowId!=null)&&(flowId!=""))?PublicFuction.CNullToInt(flowId):0;
			long iUserID=((userId!=null)&&(userId!=""))?PublicFuction.CNullToInt(userId):0;

			Progress[] progresses = seach(iFlowID,iUserID,iCatalog);
			if(progresses!=null)
			{				
				return progresses.Length.ToString();
			}
			return "0";
		}
		#endregion

		#region 流转动作
		/// <summary>
		/// 根据流程流向和步骤取动作
		/// </summary>
		/// <param name="FlowID">流程代号</param>
		/// <param name="StepID">步骤代号</param>
		/// <returns>动作集合</returns>
		public DataTable GetActionsByFlowIDAndStepID(int FlowID, int StepID)
		{

			DataTable dt = new DataTable();
			// Returns the actions of one step together with that step's StepFlag and
			// FixStepUserWay. The left join on JumpStep adds the target step's InterfaceID, which
			// is null when the jump step has no WF_FlowStep row.
			string sql = "select a.*, b.StepFlag,b.FixStepUserWay,w.InterfaceID from WF_StepAction a  WITH(NOLOCK) \r\n" +
			" inner join WF_FlowStep b   WITH(NOLOCK) on b.FlowID = a.FlowID and b.StepID = a.StepID \r\n" +
            " left join WF_FlowStep w   WITH(NOLOCK) on w.FlowID=a.FlowId and w.StepID=a.JumpStep \r\n" +
			"where a.FlowID = " + FlowID + " and a.StepID = " + StepID;

			DataSource.Query(sql, null, dt);
			return dt;
		}

		/// <summary>
		/// 指定流程步骤动作，判断选择流转人，还是通知接口更新任务
		/// </summary>
		/// <param name="StepFlag">步骤类型</param>
		/// <param name="ActionFlag">动作类型</param>
		/// <returns></returns>
		public int IsMakeChoiceForOperator(string StepFlag, string ActionFlag)
		{
			// Returns 1 only when step flag '1' or '2' meets action flag '2', '3' or '4'; every
			// other pair gives 0. For example, ("2","3") gives 1 and ("3","2") gives 0. A null
			// StepFlag throws NullReferenceException because Equals is called on it.
			bool result = false;
			//和系统参数表进行比对
			//步骤类型选为开始或处理
			if (StepFlag.Equals("1")||StepFlag.Equals("2"))
			{
				//动作类型选为转办、退回或催办
				if (ActionFlag.Equals("2")||ActionFlag.Equals("3")||ActionFlag.Equals("4"))
				{
					result = true;
				}
			}
			if (result)
			{
				//选择操作员
				return 1;
			}
			else
			{
				return 0;
			}
		}
		#endregion

		#region 处理人
		/// <summary>
		/// 根据流程步骤取处理人,以'§'分隔
		/// </summary>
		/// <param name="FlowID">流程代号</param>
		/// <param name="StepID">步骤代号</param>
		/// <returns>名称集合</returns>
		public string GetBindUsersByFlowIDAndStepID(int FlowID, int StepID)
		{
			// Joins the step's user ids with '§' and trims the final separator, so users 5 and 8
			// give '5§8'. Returns an empty string when no user is bound.
			string result = string.Empty;
			DataTable dt = new DataTable();
			string sql = "select * from WF_StepUser   WITH(NOLOCK) where FlowID = " + FlowID + " and StepID = " + StepID;

			DataSource.Query(sql, null, dt);

			foreach(DataRow dr in dt.Rows)
			{
				result += dr["UserID"].ToString() + "§";
			}
			if (result.Length > 0)
			{
				result = result.Substring(0,result.Length - 1);
			}
			return result;
		}
		#endregion

		#region 业务操作
			#region 业务开始
			/// <summary>
			/// 启动流程(重载方法)
			/// </summary>
			/// <param name="flowId">流程Id</param>
			/// <param name="businessId">业务流水号</param>
			/// <param name="userId">操作员</param>
			/// <param name="title">流程标题</param>
			/// <returns>返回值</returns>
			public int start(string flowId, string businessId, string userId, string title)
			{
				//准备数据（AL.MainProgress, AL.SubProgress）
				COSystemLib.Entities.Workflow.EMainProgress pe = new COSystemLib.Entities.Workflow.EMainProgress();
				// The main progress starts at step 1 with status Initializtion. flowId, businessId
				// and userId go through CNullToInt64 first.
				pe.FlowID = PublicFuction.CNullToInt64(flowId);
				pe.BusinessID = PublicFuction.CNullToInt64(businessId);
				pe.Writer = PublicFuction.CNullToInt64(userId);
				pe.Title = title;
				pe.ProgressStatus = (short)ProgressStatus.Initializtion;
				pe.CurrentStep = 1L;

				COSystemLib.Business.Workflow.Progress p = new Progress(pe);
				try
				{
					// The sub-progress below takes its ProgressID from p.Info after this save, so
					// the main row is written first.
					p.save();
                    
					COSystemLib.Entities.Workflow.ESubProgress spe = new COSystemLib.Entities.Workflow.ESubProgress();
					spe.ProgressID = p.Info.ProgressID;
					spe.FlowID = p.Info.FlowID;
					// The first sub-progress is placed on the flow's begin step with status 3 and
					// the writer as handler.
					spe.StepID = p.CurrFlow.BeginStep.Info.StepID;
					spe.OperatorStatus = 3;
					spe.UserID = p.Info.Writer;

					Activity atvt = new Activity(spe);
					atvt.save();

					// Returns 100 on success and -100 if any step throws. The exception is
					// discarded, and a main progress saved before the failure is not removed here.
					return 100;
				}
				catch
				{
					return -100;
				}
			}
			/// <summary>
			/// 启动流程(重载方法)
			/// </summary>
			/// <param name="flowId">流程Id</param>
			/// <param name="businessId">业务流水号</param>
			/// <param name="userId">操作员</param>
			/// <param name="title">流程标题</param>
			/// <returns>返回值</returns>
			public int start2(string flowId, string businessId, string userId, string title)
			{
				//准备数据（AL.MainProgress, AL.SubProgress）
				COSystemLib.Entities.Workflow.EMainProgress pe = new COSystemLib.Entities.Workflow.EMainProgress();
				pe.FlowID = PublicFuction.CNullToInt64(flowId);
				pe.BusinessID = PublicFuction.CNullToInt64(businessId);
				pe.Writer = PublicFuction.CNullToInt64(userId);
				pe.Title = title;
				pe.ProgressStatus = (short)ProgressStatus.Initializtion;
				pe.CurrentStep = 1L;

				COSystemLib.Business.Workflow.Progress p = new Progress(pe);
				try
				{
					p.save();

					COSystemLib.Entities.Workflow.ESubProgress spe = new COSystemLib.Entities.Workflow.ESubProgress();
					spe.ProgressID = p.Info.ProgressID;
					spe.FlowID = p.Info.FlowID;
					spe.StepID = p.CurrFlow.BeginStep.Info.StepID;
					spe.OperatorStatus = 3;
					spe.UserID = p.Info.Writer;

					Activity atvt = new Activity(spe);
					atvt.save();

					// Unlike start, returns the new ProgressID cast to int on success. The failure
					// value is still -100.
					return (int)p.Info.ProgressID;
				}
				catch
				{
					return -100;
				}
			}
			/// <summary>
			/// 启动流程（创建并执行步骤）(重载方法)
			/// </summary>
			/// <param name="flowId">流程Id</param>
			/// <param name="businessId">业务流水号</param>
			/// <param name="userId">操作员</param>
			/// <param name="title">流程标题</param>
			/// <returns>返回值</returns>
			public int quickStart(string flowId, string businessId, string userId, string title)
			{
				//开始流程进行后续工作
				int progressId = start(flowId, businessId, userId, title);
				// progressId holds start's result, which is 100 on success, so the new progress is
				// fetched again by flow, business id and writer.
				if (progressId > 0)
				{
					string condition = "flowId=" + PublicFuction.CNullToInt64(flowId) + " and businessId=" + PublicFuction.CNullToInt64(businessId) + " and writer=" + PublicFuction.CNullToInt64(userId);

					COSystemLib.Entities.Workflow.EMainProgress pe
						= Runtime.GetFactory().GetObject(typeof(COSystemLib.Entities.Workflow.EMainProgress), condition) as COSystemLib.Entities.Workflow.EMainProgress;
					Progress atProgress = new Progress(pe);

					// The begin activity's current step supplies the actions leaving it. A null
					// array skips both the loop and the handler assignment.
					Activity atvt = atProgress.BeginActivity;
					COSystemLib.Business.Workflow.Action[] acts = atvt.CurrStep.OutActions;
					// Runs each out-action in order and stops at the first failure, setting -100.
					// Actions that already ran are not undone.
					for(int i=0; acts!=null && i<acts.Length; i++)
					{
						COSystemLib.Entities.EInformation info = new COSystemLib.Entities.EInformation();
						if(!atProgress.doAction(atvt, acts[i], info))
						{
							progressId = -100;
							break;
						}
					}
					//设定下一步操作员
					if(progressId > 0 && acts != null && acts.Length > 0)
					{
						// Next handlers are assigned from step 1 using only the first action.
						// Int64.Parse throws FormatException for a non-numeric flowId.
						SetNextProgressUser(atProgress.Info.ProgressID, Int64.Parse(flowId), 1, acts[0].Info.ActionID, userId, 1);
					}
				}				
				return progressId;
			}
		
		/// <summary>
		/// Collects the users that GetAfterFlowUsers returns for the action and registers them
		/// through WF_ProgressUserInsert. The step comes from the last row read. Example: rows (5,
		/// step 3) and (8, step 3) register '5,8' on step 3.
		/// </summary>
		public void SetNextProgressUser(long ProgressID, long FlowID, long StepID, long ActionID, string userId,long SubProgressID) 
		{
			string usersId = "";
			string stepId = "";
			// WorkFlow has no instance fields, so a new instance behaves the same as this one.
			WorkFlow wf = new WorkFlow();
			DataTable dt = wf.GetAfterFlowUsers(ProgressID,FlowID,StepID,ActionID);
			foreach(DataRow dr in dt.Rows)
			{
				usersId += dr["UserID"].ToString() + ",";
				stepId = dr["StepID"].ToString();
			}
			if (usersId.Length > 0)
			{
				usersId = usersId.Substring(0,usersId.Length - 1);
			}
			// With no next users found, the given userId is registered instead, together with step
			// 1 when no row supplied a step.
			if (usersId.Length == 0)
			{
				usersId = userId;
			}
			if (stepId.Length == 0)
			{
				stepId = "1";
			}
			wf.WF_ProgressUserInsert(ProgressID,FlowID,Int64.Parse(stepId),usersId);
		}
			#endregion

			#region 实际业务处理过程
			/// <summary>
			/// 生成流程操作语句所用的参数
			/// </summary>
			private static ParameterList createActionParameters(string progressId, string userId, string advice)
			{
				// Supplies @pProgressId, @pUserId and @pAdvice for the action batches, which copy
				// them into local variables. A null advice becomes an empty string.
				ParameterList pl = new ParameterList();
				pl.addParameter("@pProgressId", SqlDbType.VarChar, 50, progressId);
				pl.addParameter("@pUserId", SqlDbType.VarChar, 50, userId);
				pl.addParameter("@pAdvice", SqlDbType.VarChar, 500, advice ?? "");
				return pl;
			}

			#region read
			/// <summary>
			/// 在流程中，进行阅读操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <returns></returns>
			public int read(string progressId, string userId)
			{
				// Marks the progress Underway unless it is already Finished. It then sets the
				// latest sub-progress to Read with a new StartDate, but only when that row's
				// status is 0 or 1. Returns 100 in that case and -1000 otherwise, even though the
				// main-progress update has already run.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @count int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @progressStatus VARCHAR(2) \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @tempStatus VARCHAR(4) \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@returncode = -1000\n" +
					" SELECT @progressStatus = '" + ((short)ProgressStatus.Underway).ToString()  + "',@operatorStatus = '" + ((short)OperatorStatus.Read).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress WHERE progressId = @progressId \n" +
					" SELECT @count = COUNT(*) FROM WF_SubProgress WHERE progressId = @progressId \n" +
					" UPDATE WF_MainProgress SET progressStatus = @progressStatus\n" +
					" WHERE progressId = @progressId AND progressStatus<>'" + ((short)ProgressStatus.Finished).ToString() + "'\n" +
					" SELECT @tempStatus=operatorStatus FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" IF (CONVERT(int,@tempStatus)<=1) BEGIN \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus ,StartDate = getdate()\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @returncode=100 \n" +
					" END " +
					" SELECT returncode=@returncode";

				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, null),rsc);
				if (rc.Code > 0)
				{
					// On success the batch's final SELECT supplies the business return code,
					// replacing the query status.
					rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());					
				}
				return rc.Code;
				
			}
			#endregion

			#region back
			
			/// <summary>
			/// 在流程中，进行回退操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <param name="advice"></param>
			/// <returns></returns>
			public int back(string progressId, string userId,string advice)
			{
				// Closes the progress. The latest sub-progress gets status Back, the advice, a
				// deal date and the acting user. The main progress is set to Finished with an end
				// date. The batch always selects 100.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @stepId int \n" +
					" DECLARE @flowId bigint \n" +
					" DECLARE @progressStatus VARCHAR(2) \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @advice VARCHAR(500) \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
					" SELECT @progressStatus = '" + ((short)ProgressStatus.Finished).ToString() + "',@operatorStatus = '" + ((short)OperatorStatus.Back).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus,advice = @advice,dealDate=getdate(), userId = @userId\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" UPDATE WF_MainProgress SET progressStatus = @progressStatus,endDate=getdate()\n" +
					" WHERE progressId = @progressId \n" +
					" SELECT @returncode=100 \n" +
					" SELECT returncode=@returncode";
								
				
				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                // PopMsg receives the final code for every outcome here, unlike read, which does
                // not call it.
                PublicFuction.PopMsg(rc);
				return rc.Code;
			}
			#endregion
			
			#region save
			/// <summary>
			/// 在流程中，进行保存操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <param name="advice"></param>
			/// <returns></returns>
			public int save(string progressId, string userId,string advice)
			{
				// Stores the advice and acting user on the latest sub-progress with status Save.
				// It neither moves the flow nor touches the main progress.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @progressStatus VARCHAR(2) \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @advice VARCHAR(500) \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
					" SELECT @progressStatus = '" + ((short)ProgressStatus.Underway).ToString() + "',@operatorStatus = '" + ((short)OperatorStatus.Save).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress  WITH(NOLOCK)  WHERE progressId = @progressId \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus,advice = @advice, userId = @userId\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @returncode=100 \n" +
					" SELECT returncode=@returncode";
				
				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                PublicFuction.PopMsg(rc);
				return rc.Code;
			}
			#endregion

			#region forward
			/// <summary>
			/// 进行转办操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <param name="advice"></param>
			/// <returns></returns>
			public int forward(string progressId, string userId,string advice)
			{
				// Marks the latest sub-progress Forward, adds overdue days, then advances or
				// finishes. When the step's ExpireDays is above 0, overdue days are days since
				// StartDate minus ExpireDays, floored at 0; a start 10 days ago with ExpireDays 3
				// adds 7 to passDays. If IsEnd is '0', it inserts sub-progress SubProgressID+1 on
				// the next higher step id with status None and sets currentStep. Otherwise the
				// progress becomes Finished.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @stepId int \n" +
					" DECLARE @flowId bigint \n" +
					" DECLARE @startDate datetime \n" +
					" DECLARE @progressStatus VARCHAR(2) \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @advice VARCHAR(500) \n" +
					" DECLARE @isEnd CHAR(1) \n" +
					" DECLARE @expireDays int \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
					" SELECT @progressStatus = '" + ((short)ProgressStatus.Underway).ToString() + "',@operatorStatus = '" + ((short)OperatorStatus.Forward).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus,advice = @advice,dealDate = getdate(), userId = @userId\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @flowId = flowId, @stepId = stepId ,@startDate=ISNULL(StartDate,getdate()) FROM WF_SubProgress WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @isEnd = ISNULL(IsEnd,'0'), @expireDays =ISNULL(ExpireDays,0) FROM  WF_FlowStep WHERE flowId = @flowId AND stepId = @stepId \n" +
					" IF  @expireDays>0 BEGIN \n" +
					" SELECT @expireDays = datediff(d,@startDate,getdate()) - @expireDays \n" +
					" IF @expireDays<0 \n" +
					" SELECT @expireDays=0\n" +
					" END \n" +
					" IF @isEnd = '0' BEGIN \n" +
					" SELECT @stepId = MIN(stepId) FROM WF_FlowStep WHERE flowId = @flowId AND stepId > @stepId\n" +
					" SELECT @operatorStatus = '" + ((short)OperatorStatus.None).ToString() + "' \n" +
					" INSERT INTO WF_SubProgress(ProgressID,SubProgressID,FlowID,StepID,OperatorStatus)\n" +
					" VALUES (@progressID,@subProgressID+1,@flowID,@stepID,@operatorStatus)\n" +
					" UPDATE WF_MainProgress SET progressStatus = @progressStatus,endDate=getdate(), passDays= ISNULL(passDays,0)+ISNULL(@expireDays,0) ,currentStep = @stepId\n" +
					" WHERE progressId = @progressId \n" +
					" END ELSE BEGIN \n" +
					" UPDATE WF_MainProgress SET progressStatus = '" + ((short)ProgressStatus.Finished).ToString() + "',endDate=getdate(), passDays= ISNULL(passDays,0)+ISNULL(@expireDays,0) \n" +
					" WHERE progressId = @progressId \n" +
					" END \n" +
					" SELECT @returncode=100 \n" +
					" SELECT returncode=@returncode";
				
				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                PublicFuction.PopMsg(rc);
				return rc.Code;
			}
			#endregion

			#region send
			/// <summary>
			/// 进行发送操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <param name="advice"></param>
			/// <returns></returns>
			public int send(string progressId, string userId,string advice)
			{
				// Runs the same steps as forward. The only difference is that the handled
				// sub-progress records status Send.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @stepId int \n" +
					" DECLARE @flowId bigint \n" +
					" DECLARE @startDate datetime \n" +
					" DECLARE @progressStatus VARCHAR(2) \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @advice VARCHAR(500) \n" +
					" DECLARE @isEnd CHAR(1) \n" +
					" DECLARE @expireDays int \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
					" SELECT @progressStatus = '" + ((short)ProgressStatus.Underway).ToString() + "',@operatorStatus = '" + ((short)OperatorStatus.Send).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus,advice = @advice,dealDate = getdate(), userId = @userId\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @flowId = flowId, @stepId = stepId ,@startDate=ISNULL(StartDate,getdate()) FROM WF_SubProgress WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @isEnd = ISNULL(IsEnd,'0'), @expireDays =ISNULL(ExpireDays,0) FROM  WF_FlowStep WHERE flowId = @flowId AND stepId = @stepId \n" +
					" IF  @expireDays>0 BEGIN \n" +
					" SELECT @expireDays = datediff(d,@startDate,getdate()) - @expireDays \n" +
					" IF @expireDays<0 \n" +
					" SELECT @expireDays=0\n" +
					" END \n" +
					" IF @isEnd = '0' BEGIN \n" +
					" SELECT @stepId = MIN(stepId) FROM WF_FlowStep   WITH(NOLOCK) WHERE flowId = @flowId AND stepId > @stepId\n" +
					" SELECT @operatorStatus = '" + ((short)OperatorStatus.None).ToString() + "' \n" +
					" INSERT INTO WF_SubProgress(ProgressID,SubProgressID,FlowID,StepID,OperatorStatus)\n" +
					" VALUES (@progressID,@subProgressID+1,@flowID,@stepID,@operatorStatus)\n" +
					" UPDATE WF_MainProgress SET progressStatus = @progressStatus,endDate=getdate(), passDays= ISNULL(passDays,0)+ISNULL(@expireDays,0),currentStep = @stepId \n" +
					" WHERE progressId = @progressId \n" +
					" END ELSE BEGIN \n" +
					" UPDATE WF_MainProgress SET progressStatus = '" + ((short)ProgressStatus.Finished).ToString() + "',endDate=getdate(), passDays= ISNULL(passDays,0)+ISNULL(@expireDays,0) \n" +
					" WHERE progressId = @progressId \n" +
					" END \n" +
					" SELECT @returncode=100 \n" +
					" SELECT returncode=@returncode";
				
				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                PublicFuction.PopMsg(rc);
				return rc.Code;
			}
			#endregion
		
			#region archive
			/// <summary>
			/// 进行存档操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <param name="advice"></param>
			/// <returns></returns>
			public int archive(string progressId, string userId,string advice)
			{
				// Runs the same steps as forward with status Archive. The progress is finished
				// only when the current step's IsEnd is something other than '0'.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @stepId int \n" +
					" DECLARE @flowId bigint \n" +
					" DECLARE @startDate datetime \n" +
					" DECLARE @progressStatus VARCHAR(2) \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @advice VARCHAR(500) \n" +
					" DECLARE @isEnd CHAR(1) \n" +
					" DECLARE @expireDays int \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
					" SELECT @progressStatus = '" + ((short)ProgressStatus.Underway).ToString() + "',@operatorStatus = '" + ((short)OperatorStatus.Archive).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress  WITH(NOLOCK)  WHERE progressId = @progressId \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus,advice = @advice,dealDate = getdate(), userId = @userId\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @flowId = flowId, @stepId = stepId ,@startDate=ISNULL(StartDate,getdate()) FROM WF_SubProgress  WITH(NOLOCK)  WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @isEnd = ISNULL(IsEnd,'0'), @expireDays =ISNULL(ExpireDays,0) FROM  WF_FlowStep WHERE flowId = @flowId AND stepId = @stepId \n" +
					" IF  @expireDays>0 BEGIN \n" +
					" SELECT @expireDays = datediff(d,@startDate,getdate()) - @expireDays \n" +
					" IF @expireDays<0 \n" +
					" SELECT @expireDays=0\n" +
					" END \n" +
					" IF @isEnd = '0' BEGIN \n" +
					" SELECT @stepId = MIN(stepId) FROM WF_FlowStep WHERE flowId = @flowId AND stepId > @stepId\n" +
					" SELECT @operatorStatus = '" + ((short)OperatorStatus.None).ToString() + "' \n" +
					" INSERT INTO WF_SubProgress(ProgressID,SubProgressID,FlowID,StepID,OperatorStatus)\n" +
					" VALUES (@progressID,@subProgressID+1,@flowID,@stepID,@operatorStatus)\n" +
					" UPDATE WF_MainProgress SET progressStatus = @progressStatus,endDate=getdate(), passDays= ISNULL(passDays,0)+ISNULL(@expireDays,0),currentStep = @stepId  \n" +
					" WHERE progressId = @progressId \n" +
					" END ELSE BEGIN \n" +
					" UPDATE WF_MainProgress SET progressStatus = '" + ((short)ProgressStatus.Finished).ToString() + "',endDate=getdate(), passDays= ISNULL(passDays,0)+ISNULL(@expireDays,0) \n" +
					" WHERE progressId = @progressId \n" +
					" END \n" +
					" SELECT @returncode=100 \n" +
					" SELECT returncode=@returncode";
				
				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                PublicFuction.PopMsg(rc);
				return rc.Code;
			}
			#endregion

			#region press
			/// <summary>
			/// 进行催办操作（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <param name="advice"></param>
			/// <returns></returns>
			public int press(string progressId, string userId,string advice)
			{
				// Reminds the handler of the latest sub-progress. It sets status Press, appends
				// the caller's id and a comma to WakeUserID, increments WakeCount and stores a new
				// message id, computed as the highest existing one plus 1. It then writes a timed
				// message and a System_Message to that handler with the advice as content.
				string SQL = "" +
					" DECLARE @returncode int \n" +
					" DECLARE @progressId int \n" +
					" DECLARE @subProgressId bigint \n" +
					" DECLARE @userId bigint \n" +
					" DECLARE @toUserId bigint \n" +
					" DECLARE @stepId int \n" +
					" DECLARE @flowId bigint \n" +
					" DECLARE @operatorStatus VARCHAR(4) \n" +
					" DECLARE @advice VARCHAR(500) \n" +
					" DECLARE @messageId bigint \n" +
					" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
					" SELECT @operatorStatus = '" + ((short)OperatorStatus.Press).ToString() + "' \n" +
					" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId \n" +
					" SELECT @messageId = ISNULL(MAX(messageId),0)+1 FROM System_Message  WITH(NOLOCK) \n" +
					" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus, WakeUserID =ISNULL(WakeUserID,'') + CONVERT(VARCHAR(20),@userId)+',',WakeCount=WakeCount+1,MessageID=@messageId\n" +
					" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
					" SELECT @toUserId = userID FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId AND subProgressId=@subProgressId\n" +
					" --abc 即时提醒\n" +
					" INSERT INTO System_TimeMessage (ToUserID,SendUserID,Content,Location,TypeID,WorkID,SendDateTime,WakeDateTime,BusinessDateTime,IsWork,IsRead )\n" +
					" VALUES (@toUserId,@userId,@advice,'javascript:top.ResultFrame.location=\"OfficeManagement/WorkFlow/UserToDoList.aspx\";',0,@progressId,getdate(),getdate(),getdate(),0,0)\n" +
					" INSERT INTO System_Message (MessageID,SendUserID,Content,ToUserId,[DateTime],IsRead )\n" +
					" VALUES (@messageId,@userId,@advice,@toUserId,getdate(),'0')\n" +
					" SELECT @returncode=100 \n" +
					" SELECT returncode=@returncode";
				
				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                PublicFuction.PopMsg(rc);
				return rc.Code;
			}
			#endregion
			/// <summary>
			/// 删除流程及其方案（业务实现）
			/// </summary>
			/// <param name="progressId"></param>
			/// <param name="userId"></param>
			/// <returns></returns>
			protected int delete(string progressId, string userId)
			{
				// Deletes a progress only while it has exactly one sub-progress row and the caller
				// is that row's user. Returns 100 on deletion, -1002 when the user doesn't match,
				// and -1001 when there are zero or several rows.
				string SQL = " DECLARE @count int " +
					" DECLARE @progressID int \n" +	
					" DECLARE @userId bigint \n" +	
					" SELECT @progressId = @pProgressId,@userId=@pUserId\n" +
					" SELECT @count = count(*) FROM  WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId\n" +
					" IF @count=1 " +
					"	IF (@userId IN (select userId from WF_SubProgress  WITH(NOLOCK)  WHERE progressId = @progressId ))" +
					"	BEGIN" +
					"	DELETE WF_SubProgress WHERE progressId = @progressId AND " +
					"	userId =  @userId" +
					"	DELETE WF_MainProgress WHERE progressId = @progressId" +
					"	SELECT returncode = 100" +
					"	END" + 
					"	ELSE" +
					"	SELECT returncode = -1002" +
					"	ELSE" +
					"	SELECT returncode = -1001";

				DataTable rsc = new DataTable();
				ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, null),rsc);
                if (rc.Code > 0)
                {
                    rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
                }
                else
                {
                    // Unlike the other actions, PopMsg runs here only when the query itself fails.
                    PublicFuction.PopMsg(rc);
                }
				return rc.Code;
			}
			#endregion
		#endregion
		
		#region 流程查询
		#region 查询更新配置界面
		/// <summary>
		/// 寻找该流程所有按钮（撤销和保存按钮除外）显示标题
		/// </summary>
		public DataTable findButton(string progressId, string userId)
		{
			// Returns step type and button name for sub-progress rows on the progress's current
			// step, but only when the user is bound to that step. Otherwise the table is empty.
			string SQL = " SELECT B.stepType,B.buttonName FROM WF_SubProgress A   WITH(NOLOCK) " +
				" LEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.flowid=B.flowid AND A.stepid = B.stepid " +
				" INNER JOIN WF_MainProgress C   WITH(NOLOCK) ON A.progressid=C.progressid " +
				" WHERE A.progressId = @progressId" +  
				" AND A.stepId = C.currentStep " + 
				" AND @userId IN ( SELECT userid FROM WF_StepUser D  WHERE D.FlowId = B.FlowId AND D.StepId = B.StepId " +
				" )";
			ParameterList pl = new ParameterList();
			pl.addParameter("@progressId", SqlDbType.VarChar, 50, progressId);
			pl.addParameter("@userId", SqlDbType.VarChar, 50, userId);
			DataTable rsc = new DataTable();
			DataSource.Query(SQL,pl,rsc);
			return rsc;
		}

		/// <summary>
		/// 寻找可以新建的流程种类
		/// </summary>
		public DataTable findFlow(string flowCatalog,string userId)
		{
			// Lists flows of one catalog whose step 1 has the user bound. FlowID comes back with
			// surrounding spaces trimmed.
			string SQL = " SELECT FlowName,RTRIM(LTRIM(FlowID)) AS FlowID FROM WF_Flow A  WITH(NOLOCK)  \n" + 
				" Where FlowCatalog = @flowCatalog" +
				" AND @userId IN ( select userid from wf_stepUser F  where F.FlowID = A.FLowID AND F.stepid=1) \n";
			ParameterList pl = new ParameterList();
			pl.addParameter("@flowCatalog", SqlDbType.VarChar, 50, flowCatalog);
			pl.addParameter("@userId", SqlDbType.VarChar, 50, userId);
			DataTable rsc = new DataTable();
			DataSource.Query(SQL,pl,rsc);
			return rsc;
		}
		#endregion

		#region 流程监控
		/// <summary>
		/// 未确认
		/// </summary>
		/// <param name="progressId"></param>
		/// <param name="userId"></param>
		/// <param name="advice"></param>
		/// <returns></returns>
		public int unAgree(string progressId, string userId,string advice)
		{
			// Works like back, except the sub-progress status is written as '11', a value that
			// OperatorStatus does not define.
			string SQL = "" +
				" DECLARE @returncode int \n" +
				" DECLARE @progressId int \n" +
				" DECLARE @subProgressId bigint \n" +
				" DECLARE @userId bigint \n" +
				" DECLARE @stepId int \n" +
				" DECLARE @flowId bigint \n" +
				" DECLARE @progressStatus VARCHAR(2) \n" +
				" DECLARE @operatorStatus VARCHAR(4) \n" +
				" DECLARE @advice VARCHAR(500) \n" +
				" SELECT @progressId = @pProgressId,@userId = @pUserId,@advice = @pAdvice,@returncode = -1000\n" +
				" SELECT @progressStatus = '" + ((short)ProgressStatus.Finished).ToString() + "',@operatorStatus = '11' \n" +
				" SELECT @subProgressId = MAX(SubProgressID) FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId \n" +
				" UPDATE WF_SubProgress SET operatorStatus = @operatorStatus,advice = @advice,dealDate=getdate(), userId = @userId\n" +
				" WHERE progressId = @progressId AND subProgressId = @subProgressId\n" +
				" UPDATE WF_MainProgress SET progressStatus = @progressStatus,endDate=getdate()\n" +
				" WHERE progressId = @progressId \n" +
				" SELECT @returncode=100 \n" +
				" SELECT returncode=@returncode";
				
			DataTable rsc = new DataTable();
			ReturnCode rc = DataSource.Query(SQL,createActionParameters(progressId, userId, advice),rsc);
            if (rc.Code > 0)
            {
                rc.Code = System.Convert.ToInt32(rsc.Rows[0]["returncode"].ToString());
            }
            PublicFuction.PopMsg(rc);
			return rc.Code;
		}

		/// <summary>
		/// 寻找已有流程方案
		/// </summary>
		/// <param name="condition"></param>
		/// <returns></returns>
		public DataTable monitorProgress(string userId,string condition)
		{
			// Lists every progress whose status is not 1, ordered by businessId. With a userId,
			// only flows that WF_FlowUser lists for that user are included. condition is appended
			// as raw SQL after the WHERE.
			string SQL = "SELECT *,D.UserName,CASE WHEN ProgressStatus='0' THEN '异常' WHEN ProgressStatus='1' THEN '新建' WHEN ProgressStatus='2' THEN '暂停' WHEN ProgressStatus='3' THEN '处理' WHEN ProgressStatus='4' THEN '催办' WHEN ProgressStatus='5' THEN '完成' WHEN ProgressStatus='6' THEN '撤销' END AS 'StatusName' \n" +
				"FROM WF_MainProgress A  WITH(NOLOCK)  \n" +
				"LEFT JOIN System_Users D   WITH(NOLOCK) ON A.Writer = D.UserID \n" +
				"INNER join WF_FLOW C   WITH(NOLOCK) on A.FLowID= C.FLowID \n" +
				"WHERE 1=1 AND A.progressStatus<>1 \n";
			ParameterList pl = new ParameterList();
			if(userId!=null)//根据该用户可以使用的流程类型来选择
			{
				SQL = SQL + "AND A.FlowId IN (SELECT FlowId FROM WF_FlowUser D \n" +
					"WHERE D.UserId = @userId) \n";
				pl.addParameter("@userId", SqlDbType.VarChar, 50, userId);
			}
			if(condition!=null)
			{
				SQL = SQL + condition + "\n";
			}
			SQL +=	"ORDER BY A.businessId ";
			DataTable rsFlow = new DataTable();
			DataSource.Query(SQL,pl,rsFlow);
			return rsFlow;
		}
		#endregion
		#endregion

        /// <summary>
        /// 添加，修改流程时选取可用流程
        /// </summary>
        /// <param name="ServiceTypeID">服务类型ID</param>
        /// <returns>可用流程</returns>
        public DataTable GetFlowByserviceTypeId(long ServiceTypeID)
        {
            // Delegates to the stored procedure Service_GetFlowIdByTypeID, and the columns are
            // whatever that procedure returns.
            ParameterList pl = new ParameterList();
            pl.addParameter("@ServiceTypeID", SqlDbType.Int, 8, ServiceTypeID);

            DataTable rsc = new DataTable();
            DataSource.RunProc("Service_GetFlowIdByTypeID", pl, rsc);
            return rsc;
        }

        /// <summary>
        /// 取过滤的流程
        /// </summary>
        /// <param name="StyleCatalog">界面标识</param>
        /// <returns></returns>
        public DataTable GetFlowByStyle(string StyleCatalog)
        {
            DataTable rsc = new DataTable();
            // The WHERE on StyleCatalog drops flows without a matching style, so the left join
            // acts as an inner join here.
            string sql = @"select  FlowID,FlowName from  WF_Flow a with(nolock) left join System_Style as b with(nolock) on a.StyleID=b.StyleID where StyleCatalog=@StyleCatalog";
            ParameterList pl = new ParameterList();
            pl.addParameter("@StyleCatalog", SqlDbType.VarChar, 50, StyleCatalog);
            DataSource.Query(sql, pl, rsc);
            return rsc;
        }
        /// <summary>
        /// 查找小区下的楼座
        /// </summary>
        /// <param name="PrecinctID">小区ID</param>
        /// <returns></returns>
        public DataTable GetGroupByID(string PrecinctID)
        {
            DataTable rsc = new DataTable();
            // Returns the child house records with ResKind 2 under the given parent id.
            string sql = @"select HouseName,ID from CRM_HouseInfo with(nolock) where ResKind=2 and ParentID=@ParentID";
            ParameterList pl = new ParameterList();
            pl.addParameter("@ParentID", SqlDbType.VarChar, 50, PrecinctID);
            DataSource.Query(sql, pl, rsc);
            return rsc;
        }

        /// <summary>
        /// Shared static logger that WF_ProgressUserInsert uses to record reminder failures.
        /// </summary>
        private static ILogger logger_Err = new Logger();

        #region 个人消息提醒维护
        /// <summary>
        /// 工单个人消息提醒添加
        /// </summary>
        /// <param name="ProgressId">流程ID</param>
        public void SetMessageAdd(long ProgressId)
        {
            // Ids of 0 or less are ignored. Otherwise Sr_ServicesTimeMessageAdd runs with the
            // progress and the current user from SystemUsers.UserID.
            if (ProgressId > 0)
            {
                ParameterList pl = new ParameterList();
                pl.addParameter("@ProgressId", SqlDbType.BigInt, 8, ProgressId);
                pl.addParameter("@UserId", SqlDbType.BigInt, 8, SystemUsers.UserID);

                DataSource.RunProc("Sr_ServicesTimeMessageAdd", pl);
            }
        }
        #endregion



    }
}
