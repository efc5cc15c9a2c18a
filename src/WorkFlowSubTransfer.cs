using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;

namespace WorkFlowLib
{
	/// <summary>
	/// WorkFlowSubTransfer 流程步骤转办
	/// </summary>
	public class WorkFlowSubTransfer:BusinessBase
	{
		/// <summary>
		/// Data access for WF_SubTransfer, the users a progress step has been transferred to.
		/// </summary>
		public WorkFlowSubTransfer():base("WF_SubTransfer")
		{
		}
		#region 查找&设置&读取流程步骤转办
		/// <summary>
		/// 获得指流程步骤转办的用户记录
		/// </summary>
		/// <param name="progressId"></param>
		/// <param name="subProgressId"></param>
		/// <param name="userId">userId为空时,取当前转办步骤的所有用户</param>
		/// <returns></returns>
		public DataTable find(string progressId,string subProgressId,string userId)
		{
			// A null userId returns all users for the step. An empty string is not null and
			// filters on userId = ''.
			DataTable dt=new DataTable();
			string sql="SELECT A.* ,B.UserName FROM "+TableName+" A   WITH(NOLOCK)  LEFT JOIN System_Users B   WITH(NOLOCK) ON A.UserId = B.UserId " 
						+" where A.progressId = " + Quote(progressId) + " and A.subProgressId = " + Quote(subProgressId);
			if(userId!=null)
				sql+=" and A.userId = " + Quote(userId);
			DataSource.Query(sql,null,dt);
			return dt;
		}
		/// <summary>
		/// 判断流程步骤是否被设置转办
		/// </summary>
		/// <param name="progressId"></param>
		/// <param name="subProgressId"></param>
		/// <returns></returns>
		public bool IsTransfer(string progressId,string subProgressId)
		{
			DataTable dt=new DataTable();
			string sql="SELECT Count(A.ID) " 
						+" FROM "+TableName+" A  WITH(NOLOCK)   where A.progressId = " + Quote(progressId) + " and A.subProgressId = " + Quote(subProgressId);
			DataSource.Query(sql,null,dt);
			// COUNT always returns exactly one row, so Rows[0] exists.
			if(PublicFuction.CNullToInt64(dt.Rows[0][0])>0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// 添加一个流程步骤转办
		/// </summary>
		/// <param name="advice"></param>
		/// <param name="progressId"></param>
		/// <param name="subId"></param>
		/// <param name="flowId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public int add(string progressId,string subId,string flowId,string userId,string advice)
		{
			DataTable dt=new DataTable();
			string strSql=" select * from "+TableName+"  WITH(NOLOCK)  Where progressId="+Quote(progressId)+" and subProgressId="+Quote(subId)+" and userId="+Quote(userId)+" \n";
			DataSource.Query(strSql,null,dt);	//查询是否有相同记录
			// An existing row for the same progress, step and user is not inserted again, and 0 is
			// returned in that case.
			if(dt.Rows.Count<=0)		//此次转办记录尚未存在
			{			
				Parameters.addParameter("@progressID", progressId);
				Parameters.addParameter("@subProgressId", subId);
				Parameters.addParameter("@flowId",flowId);
				Parameters.addParameter("@userId", userId);
				// "1900-01-01" together with isRead 0 marks a transfer that has not been dealt
				// with yet. update and read later overwrite dealDate with the current time.
				Parameters.addParameter("@dealDate", "1900-01-01");
				if(advice!=null) Parameters.addParameter("@advice", advice);
				Parameters.addParameter("@isRead", "0");
				return submit(OperatorType.Insert,LoggerType.Own);
			}
			return 0;
		}
		/// <summary>
		/// 删除流程步骤转办
		/// </summary>
		/// <param name="progressId"></param>
		/// <param name="subId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public int delete(string progressId,string subId,string userId)
		{
			Parameters.addConditions("AND","progressId="+Quote(progressId));
			Parameters.addConditions("AND","subProgressId="+Quote(subId));
			Parameters.addConditions("AND","userId="+Quote(userId));
			return submit(OperatorType.Delete,LoggerType.Own);
		}
		/// <summary>
		/// 删除一条流程步骤转办
		/// </summary>
		/// <param name="Id"></param>
		/// <returns></returns>
		public int delete(long Id)
		{
			Parameters.addConditions("AND","ID="+System.Convert.ToString(Id));
			return submit(OperatorType.Delete);
		}
		/// <summary>
		/// 设置|更新流程步骤转办
		/// </summary>
		/// <param name="advice"></param>
		/// <param name="progressId"></param>
		/// <param name="subId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public int update(string advice,string progressId,string subId,string userId)
		{
			// The timestamp is built from the current culture's short date and long time strings,
			// so its format follows the server's culture.
			Parameters.addParameter("@dealDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToLongTimeString()));
			if(advice!=null) Parameters.addParameter("@advice", advice);
			Parameters.addConditions("AND","progressId="+Quote(progressId));
			Parameters.addConditions("AND","subProgressId="+Quote(subId));
			Parameters.addConditions("AND","userId="+Quote(userId));
			return submit(OperatorType.Update);
		}
		/// <summary>
		/// 读取流程步骤转办的意见&已读
		/// </summary>
		/// <param name="progressId"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public int read(string progressId,string userId)
		{
			// Marks every transfer row for this user in the progress as read, whatever its
			// subProgressId.
			Parameters.addParameter("@dealDate", PublicFuction.CNullToStr(DateTime.Now.ToShortDateString()+" "+DateTime.Now.ToLongTimeString()));
			Parameters.addParameter("@isRead", "1");
			Parameters.addConditions("AND","progressId="+Quote(progressId));
			Parameters.addConditions("AND","userId="+Quote(userId));
			return submit(OperatorType.Update,LoggerType.Own);
		}

		/// <summary>
		/// 执行转办动作！
		/// </summary>
		/// <param name="progressid"></param>
		/// <param name="subprogressid"></param>
		/// <param name="flowid"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		public int WF_WorkFlowTransfer(long progressid,long subprogressid,long flowid,string userId)
		{
			ReturnCode RC=new ReturnCode();
			string strSql=" insert into WF_SubTransfer( progressid,subprogressid,flowid,userid,isRead,DealDate) \n " +
					" values ( " + progressid.ToString() + ", " + subprogressid.ToString() + 
					"," + flowid.ToString() + ", " ;

			// userId is a comma-separated list, and empty entries are skipped. Unlike add, this
			// method does no duplicate check. It stops at the first failing insert and returns
			// that code; rows inserted before the failure remain.
			string [] arrUserID=userId.Split(',');
			for(int i=0;i<arrUserID.Length;i++)
			{
				if(arrUserID[i]!=null && !arrUserID[i].Equals(""))
				{
					RC=DataSource.Execute(strSql+Quote(arrUserID[i])+ " ,'0','1900-01-01') ",null);	//转办
					if(RC.Code<0)
					{
						return RC.Code;
					}
				}
			}
			return(RC.Code);
		}

		/// <summary>
		/// Wraps the value in single quotes and doubles any embedded quote. Null becomes ''.
		/// </summary>
		private static string Quote(string value)
		{
			return "'" + (value ?? "").Replace("'", "''") + "'";
		}
		#endregion

		#region 判断当前用户有任务的事务
		/// <summary>
		/// 判断当前用户上级是否有转办的记录
		/// </summary>
		public string GetTransferSql
		{
			// The fragment refers to @UserID, which the caller must declare first. It ends inside
			// the WHERE clause, so callers can append further AND conditions. Only progress
			// statuses 1 to 4 count. The UserType codes are listed in the inline SQL comments.
			get
			{
				return " \n select distinct ST.progressid "+
					" from WF_SubTransfer ST    WITH(NOLOCK) \n"+
					"\t Left Join WF_MainProgress MP   WITH(NOLOCK) On ST.ProgressID=MP.ProgressID \n"+
					"\t Left Join System_UserPermission UP   WITH(NOLOCK) ON MP.Writer=UP.UserID\t--步骤发起人的领导 \n"+
					"\t Left Join WF_SubProgress SP   WITH(NOLOCK) ON MP.ProgressID=SP.ProgressID And SP.OperatorStatus Not IN('3','4') --当前操作步骤 \n"+
					"\t Left Join System_UserPermission UPON  WITH(NOLOCK)  ON SP.UserID>0 And SP.UserID=UPON.UserID --当前步骤已经有接收人的领导 \n"+
					"\t Left Join WF_ProgressUser PU   WITH(NOLOCK) \n"+
					"\t\tON IsNull(SP.UserID,0)=0 And SP.ProgressID=PU.ProgressID \n"+
					"\t\t\tAnd SP.FlowID=PU.FlowID And SP.StepID=PU.StepID --当前步骤的应操作人\n"+
					"\t Left Join System_UserPermission PUON   WITH(NOLOCK) ON IsNull(SP.UserID,0)=0 And  PU.UserID=PUON.UserID --当前步骤应接收人的领导\n"+
					" Left Join System_Users U3   WITH(NOLOCK) ON MP.Writer=U3.UserID Left Join System_Department D3 On U3.DepartmentID=D3.DepartmentID \t--事务发起人所在部门领导 \n"+
					" Left Join System_Users U4   WITH(NOLOCK) ON SP.UserID=U4.UserID Left Join System_Department D4 On U4.DepartmentID=D4.DepartmentID\t--当前步骤应操作人所在部门领导 \n"+
					"\t\twhere  MP.ProgressStatus in ('1','2','3','4')\n"+
					"\t\t\tand \n"+
					"\t\t\t( \n"+
					"\t\t\tST.UserType='0'\t--所有人\n"+
					"\t\t\t\tOR ( --指定接收人\n"+
					"\t\t\t\t\tIsNull(ST.UserType,'1')='1' And ST.userid IN(@UserID)\n"+
					"\t\t\t\t\t) \n"+
					"\t\t\t\tOR ( --指定接收部门 \n"+
					"\t\t\t\t\tST.UserType='2' And ST.userid IN(\n"+
					"\t\t\t\t\t\tSelect DepartmentID From System_Users Where UserID IN(@UserID)\n"+
					"\t\t\t\t\t\t)\n"+
					"\t\t\t\t\t)\t\n"+
					"\t\t\t\tOR (\t--指定接收角色\n"+
					"\t\t\t\t\tST.UserType='3' And ST.userid IN(\n"+
					"\t\t\t\t\t\tSelect RoleID From System_RoleUser Where UserID IN(@UserID)\n"+
					"\t\t\t\t\t\t)\n"+
					"\t\t\t\t\t)\n"+
					"\t\t\t\tOR (\t--事务发起人领导\n"+
					"\t\t\t\t\tST.UserType='A1' And UP.DirectSupervisor IN(@UserID) \n"+
					"\t\t\t\t\t)\n"+
					"\t\t\t\tOR (\t--当前步骤应操作人的领导\n"+
					"\t\t\t\t\tST.UserType='A2' And PUON.DirectSupervisor IN(@UserID) \n"+
					"\t\t\t\t\t)\n"+
					"\t\t\t\tOR (\t--事务发起人所在部门领导\n"+
					"\t\t\t\t\tST.UserType='A3' And D3.UserID IN(@UserID) \n"+
					"\t\t\t\t\t)\n"+
					"\t\t\t\tOR (\t--当前步骤应操作人所在部门领导\n"+
					"\t\t\t\t\tST.UserType='A4' And D4.UserID IN(@UserID) \n"+
					"\t\t\t\t\t)\n"+
					"\t\t\t)\n"+
					" \n" ;
			}
		}
		/// <summary>
		/// 当前用户是否有转办的事务
		/// </summary>
		/// <param name="UserID"></param>
		/// <param name="ProgressID"></param>
		/// <returns></returns>
		public bool WF_TransferUser(long UserID,long ProgressID)
		{
			// Declares and sets @UserID for the shared fragment, then limits the result to the
			// single given ProgressID.
			string strSql="Declare @UserID bigint\n"
				+" Set @UserID="+UserID+" \n"
				+GetTransferSql
				+" \n And ST.ProgressID IN("+ProgressID+") \n"
				;
			DataTable dt=new DataTable();
			DataSource.Query(strSql,null,dt);
			if(dt!=null && dt.Rows.Count>0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	//End Class;
		#endregion
	}
}
