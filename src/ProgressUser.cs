/*
 * Reads and inserts rows of WF_ProgressUser through BusinessBase. Query returns progress-user rows
 * joined with the user name and department, ordered by sub-progress and Id. add fills the
 * inherited Parameters with the given values plus the current time and the session user, then
 * submits a new record with full logging.
 */
using System;
using System.Linq;
using COSystemLib;
using System.Data;
using System.Web;

namespace WorkFlowLib
{
    public class ProgressUser : BusinessBase
    {
        public ProgressUser()
            : base("WF_ProgressUser")
        {

        }
        /// <summary>
        /// 根据查询条件返回数据源支持分页的参数
        /// </summary>
        /// <param name="Condition">查询语句</param>
        /// <returns></returns>
        public DataTable Query(string Condition)
        {
            string sql = @"
Select A.*,U.UserName ,D.DepartmentName,D.AncestorName from WF_ProgressUser A
Left Join WF_FlowStep FS   WITH(NOLOCK) On A.FlowID=FS.FlowID And A.StepID=FS.StepID 
Left Join System_Users U   WITH(NOLOCK) On A.UserID=U.UserID 
Left Join System_Department D   WITH(NOLOCK) On U.DepartmentID=D.DepartmentID 
Where 1=1 
";
            // Condition is appended as raw SQL with only Order By after it, so it should begin
            // with AND and end with whitespace.
            if (!string.IsNullOrEmpty(Condition))
                sql += Condition;

            sql += "Order By A.SubProgressID,A.ID ";

            DataTable t = new DataTable();
            DataSource.Query(sql, null, t);
            return t;
        }

        /// <summary>
        /// 增加
        /// </summary>
        public long add(string ProgressID,string SubProgressID,string StepID,string Remark)
        {
            Parameters.addParameter("@ProgressID", ProgressID);
            // Null or blank sub-progress and step ids are left out of the insert. Remark is left
            // out only when null, so an empty remark is still written.
            if (SubProgressID!=null && !SubProgressID.Trim().Equals(""))
                Parameters.addParameter("@SubProgressID", SubProgressID);
            if (StepID != null && !StepID.Trim().Equals(""))
                Parameters.addParameter("@StepID", StepID);
            if (Remark != null)
                Parameters.addParameter("@Remark", Remark);
            Parameters.addParameter("@DateTime", System.DateTime.Now.ToString());
            // UserID is read from the ASP.NET session, so add needs a current request whose
            // session holds UserID.
            Parameters.addParameter("@UserID", HttpContext.Current.Session["UserID"].ToString());

            return submit(OperatorType.New, LoggerType.LogAll);
        }

    }
}
