/*
 * Records and reads the history rows of a running workflow in WF_SubProgress. Each row is numbered
 * within its ProgressID by a SubProgressID, which add assigns as one more than the current
 * maximum. Readers join WF_FlowStep for the step name and interface, and Query also joins the user
 * and department. Writes stage values on the inherited Parameters and call submit, while reads run
 * SQL through DataSource.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;
using System.Data.SqlClient;

namespace WorkFlowLib
{
    public class WorkFlowSubProgress : BusinessBase
    {
        public WorkFlowSubProgress()
            : base("WF_SubProgress")
        {

        }
        /// <summary>
        /// Returns every row of the progress in SubProgressID order. ProgressID is a long, so the
        /// value placed into the SQL is a plain number.
        /// </summary>
        public DataTable queryHistory(long ProgressID)
        {
            string sql = "Select S.*,FS.InterfaceID,Fs.StepName from WF_SubProgress S  WITH(NOLOCK) \nLeft Join WF_FlowStep FS   WITH(NOLOCK) On S.FlowID=FS.FlowID And S.StepID=FS.StepID \nWhere S.ProgressID =" + ProgressID.ToString() + "\nOrder By S.SubProgressID ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// Returns true when the user has at least one row with OperatorStatus 4 under this
        /// progress.
        /// </summary>
        public Boolean IsAttend(long ProgressID, long UserID)
        {
            //判断流程是否在执行中，参加工作一次
            string sql = "Select S.* from WF_SubProgress S   WITH(NOLOCK) \n" +
                        " Where S.ProgressID=@ProgressID And UserID=@UserID And OperatorStatus=4 ";
            ParameterList pars = new ParameterList();
            pars.addParameter("@ProgressID", SqlDbType.BigInt, 0, ProgressID);
            pars.addParameter("@UserID", SqlDbType.BigInt, 0, UserID);
            DataTable dt = new DataTable();
            DataSource.Query(sql, pars, dt);
            pars.clareParameters();
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Condition is appended verbatim after Where 1=1, so it should start with AND. It should
        /// also end with whitespace or a newline, because Order By follows directly; for example "
        /// And A.UserID=5 ". A null or empty Condition returns all rows.
        /// </summary>
        public DataTable Query(string Condition)
        {
            string sql = "Select A.*,FS.InterfaceID,FS.StepName,U.UserName ,D.DepartmentName,D.AncestorName from WF_SubProgress A  WITH(NOLOCK) \n" +
                         "Left Join WF_FlowStep FS   WITH(NOLOCK) On A.FlowID=FS.FlowID And A.StepID=FS.StepID \n" +
                         "Left Join System_Users U   WITH(NOLOCK) On A.UserID=U.UserID \n" +
                         "Left Join System_Department D   WITH(NOLOCK) On U.DepartmentID=D.DepartmentID \n" +
                         "Where 1=1 \n";
            if (!string.IsNullOrEmpty(Condition)) sql += Condition;
            sql += "Order By A.SubProgressID ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }

        /// <summary>
        /// 操作历史JS
        /// </summary>
        public DataTable queryHistory(long ProgressID, long SubProgressID)
        {
            string sql = "Select S.*,FS.InterfaceID,Fs.StepName from WF_SubProgress S  WITH(NOLOCK) \n" +
                         "Left Join WF_FlowStep FS   WITH(NOLOCK) On S.FlowID=FS.FlowID And S.StepID=FS.StepID \n" +
                         "Where S.ProgressID =" + ProgressID.ToString() + " \n" +
                         "Order By S.SubProgressID ";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 返回每个progressID下,子表中最大Id值
        /// </summary>
        public long getMaxBusinessId(string progressID)
        {

            // ISNULL turns an empty progress into 0, so add's first row there gets SubProgressID
            // 1. The return-1 branch applies only if the query yields no row at all.
            string sql = " SELECT ISNULL(MAX(SubProgressID),0) AS MaxID FROM " + this.TableName + "   WITH(NOLOCK) WHERE ProgressID = @ProgressID";
            ParameterList pars = new ParameterList();
            pars.addParameter("@ProgressID", SqlDbType.VarChar, 20, progressID);

            DataTable dt = new DataTable();

            DataSource.Query(sql, pars, dt);

            if (dt == null || dt.Rows.Count <= 0)
                return 1;
            else
                return Convert.ToInt64(dt.Rows[0].ItemArray[0]);
        }
        //取最大号到插入之间不让另一个增加插进来
        private static readonly object addLock = new object();

        /// <summary>
        /// 增加
        /// </summary>
        public int add(string progressId,
                            string flowId,
                            string stepId,
                            string userId,
                            string operatorStatus,
                            string startDate,
                            string dealDate,
                            string advice,
                            string messageId)
        {
            //ID是标识字段,为了显示相当于Progress_DetailID
            lock (addLock)
            {
                // The lock is static, so the max lookup and the insert run as one step across all
                // instances in this process. For example, with SubProgressIDs 1 to 3 present, Id
                // becomes 4.
                long Id = getMaxBusinessId(progressId) + 1;
                this.Parameters.addParameter("@subProgressId", PublicFuction.CNullToStr(Id));
                this.Parameters.addParameter("@progressID", progressId);
                this.Parameters.addParameter("@flowId", flowId);
                this.Parameters.addParameter("@stepId", stepId);
                this.Parameters.addParameter("@userId", userId);
                this.Parameters.addParameter("@operatorStatus", operatorStatus);
                this.Parameters.addParameter("@startDate", startDate);
                // A null dealDate, advice or messageId is simply not staged as a parameter. An
                // empty string is staged.
                if (dealDate != null) this.Parameters.addParameter("@dealDate", dealDate);
                if (advice != null) this.Parameters.addParameter("@advice", advice);
                if (messageId != null) this.Parameters.addParameter("@messageId", messageId);
                return this.submit(OperatorType.Insert, LoggerType.Log);
            }

        }
        /// <summary>
        /// 删除
        /// </summary>
        public int delete(long Id)
        {
            // Deletes by the ID column, not by SubProgressID.
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));
            return this.submit(OperatorType.Delete);

        }
        /// <summary>
        /// 修改
        /// </summary>
        public int update(string operatorStatus,
                            string startDate,
                            string dealDate,
                            string advice,
                            string messageId,
                            long id)
        {
            // Only non-null arguments are staged, so passing null keeps that column out of the
            // update, while an empty string is still written. The row is chosen by ID.
            if (operatorStatus != null) this.Parameters.addParameter("@operatorStatus", operatorStatus);
            if (startDate != null) this.Parameters.addParameter("@startDate", startDate);
            if (dealDate != null) this.Parameters.addParameter("@dealDate", dealDate);
            if (advice != null) this.Parameters.addParameter("@advice", advice);
            if (messageId != null) this.Parameters.addParameter("@messageId", messageId);
            this.Parameters.addConditions("AND", "ID=" + Convert.ToString(id));

            return this.submit(OperatorType.Update, LoggerType.Log);
        }

        public int find(string progressID)
        {
            string condStr = "";
            // A null progressID leaves only 1 = 1, so the query covers the whole table. Like the
            // other find, it returns submit's integer result.
            if (progressID != null)
            {
                condStr += "  AND progressID = @progressID\n";
                this.Parameters.addParameter("@progressID", SqlDbType.VarChar, 20, progressID);
            }

            string sql = "SELECT * FROM " + this.TableName + "\n  WHERE " +
                        "\t1 = 1 " + condStr;

            return this.submit(sql, OperatorType.Query);
        }
        /// <summary>
        /// 根据流程实例id 子流程实例id 用户id
        /// 查找相应的操作人信息
        /// </summary>
        public DataTable getInfo(string progressId, string subProgressId, string userId)
        {
            // All three keys must match, and an empty table is returned when none do.
            string sql = "SELECT * FROM WF_SubProgress   WITH(NOLOCK) WHERE progressId = @progressId" +
                          " AND subProgressId = @subProgressId AND userId = @userId";
            ParameterList pars = new ParameterList();
            pars.addParameter("@progressId", SqlDbType.VarChar, 20, progressId);
            pars.addParameter("@subProgressId", SqlDbType.VarChar, 20, subProgressId);
            pars.addParameter("@userId", SqlDbType.VarChar, 20, userId);

            DataTable tDataTable = new DataTable();
            DataSource.Query(sql, pars, tDataTable);
            return tDataTable;
        }
    }
}
