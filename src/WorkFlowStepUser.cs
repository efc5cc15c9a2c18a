/*
 * Reads and maintains the step handler assignments in WF_StepUser, where each row links a flow
 * step either to a single user (UserType 0) or to a parameter value (UserType 1), with a range
 * flag. The queries join System_Users for type-0 rows and System_ParamValue for type-1 rows, so
 * every result carries one UserName column whatever the row's type. Writes and some reads stage
 * parameters and conditions on the inherited this.Parameters and then call submit. Other reads
 * build a local ParameterList and run SQL through DataSource. BindUser and BindHouseUser choose
 * among several row sources, falling back to the next when the earlier one yields nothing.
 */
using System;
using System.Collections;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Data.SqlClient;



namespace WorkFlowLib
{
    public class WorkFlowStepUser : BusinessBase
    {
        /// <summary>
        /// Passes the table name WF_StepUser to the base, and the SELECT statements in find and
        /// findUser read this.TableName for their FROM clause.
        /// </summary>
        public WorkFlowStepUser()
            : base("WF_StepUser")
        {
        }
        /// <summary>
        /// Returns submit's integer result rather than the rows themselves, so callers get the data
        /// through whatever the base class keeps after a query.
        /// </summary>
        public int find(string flowID, string stepID)
        {
            // Each join carries an A.UserType test, so a row is matched only in the lookup table
            // of its own type. For example, a row with UserType 1 and UserId 5 finds nothing
            // through B and takes its UserName from the System_ParamValue row whose ParamValue is
            // 5 under the fixed ParamTypeID. UserRangeName is filled only for type-1 rows with
            // range 0 or 1. UserStatus and Isdifficulty come from the user row only for type 0 and
            // are empty otherwise.
            string sql = "SELECT A.* ,case A.UserType when 0  then '特定处理人' when 1 then '特定职位' else '' end as UserTypeName, " +
                         " case when A.UserRange=0 and A.UserType=1  then '仅当前项目范围下' " +
                         " when A.UserRange=1 and A.UserType=1  then '全部' else '' end as UserRangeName, " +
                         " case A.UserType when 0  then B.UserName when 1 then P.ParamValueName else '' end as UserName, " +
                         " case A.UserType when 0 then b.UserStatus when 1 then '' else '' end as UserStatus," +
                         " case A.UserType when 0 then b.Isdifficulty  when 1 then '' else '' end as Isdifficulty,B2.UserName as CreateUserName" +
                         " FROM " + this.TableName + " A  WITH(NOLOCK)   LEFT JOIN System_Users B   WITH(NOLOCK) ON A.UserId = B.UserId and A.UserType=0 " +
                         " LEFT JOIN System_Users B2   WITH(NOLOCK) ON A.CreateUserID = B2.UserId  " +
                         " LEFT JOIN System_ParamValue p   WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1" +
                         " WHERE A.FlowId = @FlowId AND A.StepId = @StepId";
            this.Parameters.addParameter("@FlowId", SqlDbType.VarChar, 20, flowID);
            this.Parameters.addParameter("@StepId", SqlDbType.VarChar, 20, stepID);

            this.Parameters.addConditions("AND", "flowID=" + flowID);
            this.Parameters.addConditions("AND", "stepID=" + stepID);
            return this.submit(sql, OperatorType.Query);
        }
        /// <summary>
        /// Uses the same projection as find, but appends each optional filter only when its
        /// argument is non-empty. A userType of "-1" is treated as no type filter. Because it uses
        /// a local ParameterList and DataSource.Query, nothing is left on the instance's
        /// Parameters, and the rows are returned directly.
        /// </summary>
        public DataTable BindUserfind(string flowID, string stepID, string userType, string userId, string userRange)
        {


            string sql = "SELECT A.* ,case A.UserType when 0  then '特定处理人' when 1 then '特定职位' else '' end as UserTypeName, " +
                         " case when A.UserRange=0 and A.UserType=1  then '仅当前项目范围下' " +
                         " when A.UserRange=1 and A.UserType=1  then '全部' else '' end as UserRangeName, " +
                         " case A.UserType when 0  then B.UserName when 1 then P.ParamValueName else '' end as UserName, " +
                         " case A.UserType when 0 then b.UserStatus when 1 then '' else '' end as UserStatus," +
                         " case A.UserType when 0 then b.Isdifficulty  when 1 then '' else '' end as Isdifficulty,B2.UserName as CreateUserName" +
                         " FROM " + this.TableName + " A  WITH(NOLOCK)   LEFT JOIN System_Users B   WITH(NOLOCK) ON A.UserId = B.UserId and A.UserType=0 " +
                         " LEFT JOIN System_Users B2   WITH(NOLOCK) ON A.CreateUserID = B2.UserId  " +
                         " LEFT JOIN System_ParamValue p   WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1" +
                         " WHERE A.FlowId = @FlowId AND A.StepId = @StepId";
            ParameterList pars = new ParameterList();
            pars.addParameter("@FlowId", SqlDbType.VarChar, 20, flowID);
            pars.addParameter("@StepId", SqlDbType.VarChar, 20, stepID);
            if (!string.IsNullOrEmpty(userType))
            {
                if (userType != "-1")
                {
                    sql += " AND A.UserType=@UserType";
                    pars.addParameter("@UserType", SqlDbType.VarChar, 20, userType);
                }
            }

            if (!string.IsNullOrEmpty(userId))
            {
                // userId may hold several ids. SqlText.InList receives pars, the @UserId prefix
                // and the raw text, and its result is placed between the parentheses of IN.
                sql += " AND A.UserId in(" + SqlText.InList(pars, "@UserId", userId) + ")";
            }

            if (!string.IsNullOrEmpty(userRange))
            {
                sql += " AND A.UserRange=@UserRange";
                pars.addParameter("@UserRange", SqlDbType.VarChar, 20, userRange);
            }

            DataTable tDataTable = new DataTable();
            DataSource.Query(sql, pars, tDataTable);
            return tDataTable;
        }
        /// <summary>
        /// A narrower form of find that returns only A.* plus the resolved UserName, using the same
        /// type-gated joins.
        /// </summary>
        public DataTable findUser(string flowID, string stepID)
        {
            string sql = "SELECT A.* , case A.UserType when 0  then B.UserName when 1 then P.ParamValueName else '' end as UserName" +
                         " FROM " + this.TableName + " A   WITH(NOLOCK)  LEFT JOIN System_Users B   WITH(NOLOCK) ON A.UserId = B.UserId and A.UserType=0 " +
                         " LEFT JOIN System_ParamValue p   WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1" +
                         " WHERE A.FlowId = @FlowId AND A.StepId = @StepId ";
            this.Parameters.addConditions("AND", "flowID=" + flowID);
            this.Parameters.addConditions("AND", "stepID=" + stepID);
            ParameterList pars = new ParameterList();
            pars.addParameter("@FlowId", SqlDbType.VarChar, 20, flowID);
            pars.addParameter("@StepId", SqlDbType.VarChar, 20, stepID);
            DataTable tDataTable = new DataTable();
            DataSource.Query(sql, pars, tDataTable);
            return tDataTable;
        }
        /// <summary>
        /// Returns the handler rows for a step of a running progress, with the choice made inside
        /// one SQL batch. If WF_SubProgress has any row with a positive UserID for this progress
        /// and step, it returns sub-progress rows. Otherwise, if WF_ProgressUser has no rows for
        /// them, it returns the configured WF_StepUser rows for FlowID and StepID. Otherwise it
        /// returns the WF_ProgressUser entries. The column set differs by branch.
        /// </summary>
        public DataTable BindUser(string ProgressID, string FlowID, string StepID)
        {
            // In the first branch, the union returns all sub-progress rows of the step once any
            // positive UserID exists. Rows with a positive UserID take their user directly, and
            // rows with a null or non-positive UserID take it from the matching WF_ProgressUser
            // row. UNION removes duplicates across both halves, and the result is ordered by
            // SubProgressID. In the step-user branch, IsNull(UserStatus,1) Not IN(2) drops
            // status-2 rows but keeps rows whose status is null. In the last branch, GROUP BY
            // collapses repeated progress-user rows.
            string sql = " IF  EXISTS(SELECT * FROM WF_SubProgress  WITH(NOLOCK)  WHERE UserID>0  and ProgressID=@ProgressID and StepID=@StepID)" +
                " \n BEGIN\n" +
                " select * from (\t\t" +
                "SELECT a.ProgressID,a.FlowID,a.StepID,a.UserID,D.UserName,a.SubProgressID\n\t\t" +
                "FROM WF_SubProgress A   WITH(NOLOCK) \n\t\t\t" +
                 "LEFT JOIN System_Users D   WITH(NOLOCK) ON A.UserID = D.UserID \n\t\t\t" +
                 "LEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.FlowId = B.FlowId AND A.StepId = B.StepId  \n\t\t" +
                 "WHERE A.progressId = @ProgressID  and a.StepID=@StepID and A.UserID>0 \n\t    " +
                 "union \n\t    SELECT a.ProgressID,a.FlowID,a.StepID,a.UserID,D.UserName,a.SubProgressID \n\t    " +
                 "FROM WF_SubProgress A   WITH(NOLOCK)  \n\t    " +
                 "left join WF_ProgressUser c with(nolock) on  a.ProgressID=c.ProgressID and a.SubProgressID=c.SubProgressID and  A.FlowId = c.FlowId AND A.StepId = c.StepId " +
                 "\n\t    LEFT JOIN System_Users D   WITH(NOLOCK) ON c.UserID = D.UserID " +
                 "\n\t    LEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.FlowId = B.FlowId AND A.StepId = B.StepId \n\t    " +
                 "WHERE A.progressId = @ProgressID  and a.StepID=@StepID and isnull(A.UserID,0)<=0 \n\t\t) as t \n\t    " +
                 "ORDER BY t.SubProgressID \n\tEND\n\t" +
                 "ELSE" +
                 " \n\tBEGIN\t\t" +
                "if not exists(select * from WF_ProgressUser   WITH(NOLOCK) where ProgressID=@ProgressID and StepID=@StepID)" +
                " \n\t\t\tbegin" +
                " \n\t\t\t\tselect a.*," +
                " case A.UserType when 0  then b.UserName when 1 then P.ParamValueName else '' end as UserName " +
                "from wf_stepuser a  WITH(NOLOCK)  \n\t\t\t\t" +
                    "\tleft join System_Users b   WITH(NOLOCK) on a.UserID=b.UserID and A.UserType=0 \n" +
                    "                 LEFT JOIN System_ParamValue p   WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1 " +
                "\t\t\t\twhere a.FlowID=@FlowID and a.StepID=@StepID And IsNull(UserStatus,1) Not IN(2) " +
                " \n\t\t\tend \n\t\t" +
                "else \n\t\t\tbegin \n\t\t\t\t" +
                "select a.ProgressID,a.FlowID,a.StepID,a.UserID, b.UserName" +
                "  from WF_ProgressUser a  WITH(NOLOCK)  \n\t\t\t\t\tleft join System_Users b   WITH(NOLOCK) on a.UserID=b.UserID \n\t\t\t\t" +
                "where a.ProgressID=@ProgressID and a.StepID=@StepID " +
                "\n\t\t\t\tgroup by a.ProgressID,a.FlowID,a.StepID,a.UserID,b.UserName \n\t\t\t" +
                "end" +
                " \nEND \n";
            ParameterList pars = new ParameterList();
            pars.addParameter("@ProgressID", SqlDbType.VarChar, 20, ProgressID);
            pars.addParameter("@FlowID", SqlDbType.VarChar, 20, FlowID);
            pars.addParameter("@StepID", SqlDbType.VarChar, 20, StepID);
            DataTable tDataTable = new DataTable();
            DataSource.Query(sql, pars, tDataTable);
            return tDataTable;

        }

        /// <summary>binding房源受理人</summary>
        public DataTable BindHouseUser(string PrecinctID, string CustomerRoomID, string FlowID, string StepID)
        {
            string isLimitDepartment = "";
            SystemParamValue Par = new SystemParamValue();
            // When this system parameter equals "1", every lookup below is narrowed to the current
            // user's department through an extra SQL fragment. For example, with DepartmentID 37
            // the fragment is " and b.DepartmentID=37". Any other value leaves the fragment empty.
            string isLimit = Par.getParamValue("60203006", "12");
            long DepartmentID = SystemUsers.DepartmentID;

            if (isLimit == "1")//部门限制
            {
                isLimitDepartment = " and b.DepartmentID=" + DepartmentID;
            }

            DataTable tData = new DataTable();
            // Today's and tomorrow's dates in yyyy-MM-dd form bound a one-day window, with the end
            // exclusive. Only the per-day workload join in the last fallback uses it directly; the
            // procedures receive it as parameters.
            string startTime = DateTime.Now.ToString("yyyy-MM-dd");
            string EndTime = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            string sql;

            sql = string.Empty;
            // The room-level procedure runs only when CustomerRoomID is neither empty nor "0". A
            // null CustomerRoomID also passes this test, because null differs from both strings.
            if (CustomerRoomID != "" && CustomerRoomID != "0")
            {
                ParameterList pars = new ParameterList();
                pars.addParameter("@CustomerRoomID", SqlDbType.VarChar, 20, CustomerRoomID);
                pars.addParameter("@startTime", SqlDbType.VarChar, 50, startTime);
                pars.addParameter("@EndTime", SqlDbType.VarChar, 50, EndTime);
                pars.addParameter("@FlowID", SqlDbType.VarChar, 20, FlowID);
                pars.addParameter("@StepID", SqlDbType.VarChar, 20, StepID);
                // The department fragment goes to the stored procedure as @sqlwhere text of up to
                // 200 characters, rather than being appended to SQL here.
                pars.addParameter("@sqlwhere", SqlDbType.VarChar, 200, isLimitDepartment);
                DataSource.RunProc("Services_GetBindHouseUserByRoomId", pars, tData);
            }

            // tData is the table the room procedure filled, so the precinct procedure runs only
            // when that call produced no rows or was skipped.
            if (tData == null || tData.Rows.Count == 0)
            {
                ParameterList pars = new ParameterList();
                pars.addParameter("@PrecinctID", SqlDbType.VarChar, 20, PrecinctID);
                pars.addParameter("@startTime", SqlDbType.VarChar, 50, startTime);
                pars.addParameter("@EndTime", SqlDbType.VarChar, 50, EndTime);
                pars.addParameter("@FlowID", SqlDbType.VarChar, 20, FlowID);
                pars.addParameter("@StepID", SqlDbType.VarChar, 20, StepID);
                pars.addParameter("@sqlwhere", SqlDbType.VarChar, 200, isLimitDepartment);
                DataSource.RunProc("Services_GetBindHouseUserByPrecinctID", pars, tData);

                if (tData == null || tData.Rows.Count == 0)
                {
                    // The last fallback covers only individually assigned users (UserType 0) of
                    // the step. It excludes users with IsDifficulty 3 or UserStatus 2 and joins
                    // the overall and same-day workload summaries. Missing counts become 0, and
                    // every row gets BusinessId 0 and the fixed ParamValueName label.
                    sql = " select 0 as BusinessId, B.UserID,B.UserName,B.Asign,A.UserType ,'其他' as ParamValueName, isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName,'' as NameForUserType " +
                            " from    System_Users B   WITH(NOLOCK) " +
                            " inner  Join WF_StepUser A   WITH(NOLOCK) on B.UserID=A.UserID" +
                            " left join System_Department sd   WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                            " left join SR_UserWorkload_Summary sus   WITH(NOLOCK) on sus.UserID=b.UserID" +
                            " left join SR_UserDayWorkload_Summary suds   WITH(NOLOCK) on suds.UserID=b.UserID  and SummaryDateTime>='" + startTime + "' and SummaryDateTime<'" + EndTime + "'" +
                            " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=0  and A.FlowID=@FlowID and A.StepID=@StepID" + isLimitDepartment +
                            " order by A.UserType desc ,A.UserID";

                    pars = new ParameterList();
                    pars.addParameter("@FlowID", SqlDbType.VarChar, 20, FlowID);
                    pars.addParameter("@StepID", SqlDbType.VarChar, 20, StepID);
                    // A fresh table replaces the empty one the procedures returned, so no columns
                    // from their results mix with this query's columns.
                    tData = new DataTable();
                    DataSource.Query(sql, pars, tData);
                }
            }
            return tData;

        }
        /// <summary>
        /// Replaces a step's whole assignment. It deletes the rows matching the flow and step
        /// conditions, then inserts one row per userList entry, paired by index with userTypeList
        /// and stamped with SystemUsers.UserID as creator. An empty userList just clears the step.
        /// If userTypeList is shorter than userList, the indexer throws. The method pops a message
        /// with the count and returns 100 whatever was written.
        /// </summary>
        public int batchSet(string flowID, string stepID, ArrayList userList, ArrayList userTypeList)
        {
            int rowCount = 0;
            string sql = string.Empty;
            this.Parameters.addConditions("AND", "flowID=" + flowID);
            this.Parameters.addConditions("AND", "stepID=" + stepID);
            // The delete runs before any insert so that the listed users end up as the step's only
            // rows.
            this.submit(OperatorType.Delete, LoggerType.Log); //清空原有人员

            for (int i = 0; i < userList.Count; i++)
            {
                sql = "insert into WF_StepUser (flowID,stepID,userID,userType,CreateUserID) values(@flowID,@stepID,@userID,@userType,@CreateUserID)";
                ParameterList pars = new ParameterList();
                pars.addParameter("@flowID", SqlDbType.VarChar, 20, flowID);
                pars.addParameter("@stepID", SqlDbType.VarChar, 20, stepID);
                pars.addParameter("@userID", SqlDbType.VarChar, 50, Convert.ToString(userList[i]));
                pars.addParameter("@userType", SqlDbType.VarChar, 20, Convert.ToString(userTypeList[i]));
                pars.addParameter("@CreateUserID", SqlDbType.VarChar, 20, Convert.ToString(SystemUsers.UserID));
                DataSource.Execute(sql, pars);
                // rowCount counts loop passes, not rows reported by Execute.
                rowCount++;
            }
            PublicFuction.PopMsg("成功设置" + rowCount + "个人员!");
            return 100;
        }
        /// <summary>
        /// Deletes the assignments matching flow, step and user through submit. The code starts at
        /// 100 and becomes -1, with an error summary, only when submit returns a negative value.
        /// Zero rows deleted still reports 100.
        /// </summary>
        public ReturnCode DeleteUser(long flowID, long stepID, long userID)
        {
            ReturnCode rn = new ReturnCode();
            rn.Code = 100;

            this.Parameters.addConditions("AND", "flowID=" + flowID);
            this.Parameters.addConditions("AND", "stepID=" + stepID);
            this.Parameters.addConditions("AND", "UserID=" + userID);
            if (this.submit(OperatorType.Delete, LoggerType.Log) < 0)
            {
                rn.Code = -1;
                rn.Summary = "删除失败,数据库异常";

            }
            return rn;
        }
        public ReturnCode DeleteUserByID(string ID)
        {

            ReturnCode rn = new ReturnCode();
            rn.Code = 100;
            // ID may list several ids. InList is given this.Parameters, the same object the delete
            // is submitted from, and its result fills the IN list. The result code follows the
            // same rule as DeleteUser.
            this.Parameters.addConditions("AND", "ID  in  (" + SqlText.InList(this.Parameters, "@ID", ID) + ") ");

            if (this.submit(OperatorType.Delete, LoggerType.Log) < 0)
            {
                rn.Code = -1;
                rn.Summary = "删除失败,数据库异常";

            }
            return rn;

        }
        /// <summary>
        /// Inserts one assignment with only flow, step and user staged. No type, range or creator
        /// is supplied. A negative submit result gives -1, as in DeleteUser.
        /// </summary>
        public ReturnCode AddUser(long flowID, long stepID, long userID)
        {
            ReturnCode rn = new ReturnCode();
            rn.Code = 100;

            this.Parameters.addParameter("@flowID", flowID.ToString());
            this.Parameters.addParameter("@stepID", stepID.ToString());
            this.Parameters.addParameter("@userID", userID.ToString());
            if (this.submit(OperatorType.Insert, LoggerType.Log) < 0)
            {
                rn.Code = -1;
                rn.Summary = "新增失败,数据库异常";

            }
            return rn;
        }

        /// <summary>新增用户,并进行新增判断</summary>
        public int AddUserNew(string flowID, string stepID, string CreateUserID, ArrayList userList, ArrayList userTypeList, ArrayList userRangeList)
        {
            int rowCount = 0;
            string UserType_;
            string UserRange_;
            for (int i = 0; i < userList.Count; i++)
            {
                string userID_ = (string)userList[i];
                UserType_ = (string)userTypeList[i];
                UserRange_ = (string)userRangeList[i];

                DataTable tDataTable = new DataTable();
                string sql = "select top(1) 1 from WF_StepUser with(nolock) where UserID=@UserID and UserType=@UserType and StepID=@StepID and flowID=@FlowID";
                ParameterList pars = new ParameterList();
                pars.addParameter("@UserID", SqlDbType.VarChar, 50, userID_);
                pars.addParameter("@UserType", SqlDbType.VarChar, 20, UserType_);
                pars.addParameter("@StepID", SqlDbType.VarChar, 20, stepID);
                pars.addParameter("@FlowID", SqlDbType.VarChar, 20, flowID);
                DataSource.Query(sql, pars, tDataTable);
                if (tDataTable != null && tDataTable.Rows.Count <= 0)//去重新增
                {
                    // Parameters are staged on the instance anew for each user, and each insert is
                    // submitted inside the loop.
                    this.Parameters.addParameter("@flowID", flowID);
                    this.Parameters.addParameter("@stepID", stepID);
                    this.Parameters.addParameter("@userID", userID_);
                    this.Parameters.addParameter("@CreateUserID", CreateUserID);
                    this.Parameters.addParameter("@userType", UserType_);
                    this.Parameters.addParameter("@userRange", UserRange_);
                    if (this.submit(OperatorType.Insert, LoggerType.Log) > 0)
                        rowCount++;
                }
            }
            return rowCount;
        }
        /// <summary>根据用户名称, 获取 用户类型  </summary>
        public string GetUserType(string UserNames)
        {
            string newUserType = "";
            string[] UserNameList = UserNames.Split(',');

            for (int i = 0; i < UserNameList.Length; i++)
            {
                DataTable tDataTable = new DataTable();
                string sql = "select UserID from  System_Users with(nolock) where  UserName=@UserName";
                ParameterList pars = new ParameterList();
                pars.addParameter("@UserName", SqlDbType.NVarChar, 100, UserNameList[i]);
                DataSource.Query(sql, pars, tDataTable);
                if (tDataTable != null && tDataTable.Rows.Count > 0 && PublicFuction.CNullToInt64(tDataTable.Rows[0]["UserID"]) > 0)
                {
                    newUserType += 0 + ",";
                }
                else
                {
                    newUserType += 1 + ",";
                }

            }
            // Each pass appends a code and a comma, and the final trailing comma is trimmed here.
            return newUserType.TrimEnd(',');
        }



    }
}
