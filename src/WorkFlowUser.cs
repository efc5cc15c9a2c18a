/*
 * Manages workflow user assignments in the WF_FlowUser table: find loads a flow's rows with user
 * names, batchSet replaces a flow's whole user list, and DeleteUser removes one user. The latter
 * two add conditions to the shared Parameters object, which the next submit call then uses.
 */
using System;
using COSystemLib;
using COSystemLib.Base;

namespace WorkFlowLib
{
	/// <summary>
	/// WorkFlowUser 工作流层
	/// </summary>
	public class WorkFlowUser:BusinessBase
	{
		public WorkFlowUser():base("WF_FlowUser")
		{
		}
		#region 查找流程执行人
		/// <summary>
		/// 查找流程执行人
		/// </summary>
		/// <param name="flowID">流程ID</param>
		/// <returns></returns>
		public int find(string flowID)
		{
			//查找流程下有哪些人员。
			string strSql = "SELECT A.* ,B.UserName FROM "+TableName+" A   WITH(NOLOCK)  LEFT JOIN System_Users B   WITH(NOLOCK) ON A.UserId = B.UserId " 
							+" WHERE A.FlowId = " +Quote(flowID);
			return submit(strSql,OperatorType.Retrieve);
		}
		#endregion

		#region 批量设置流程用户接口
		/// <summary>
		/// 批量设置流程用户接口
		/// </summary>
		/// <param name="flowID">流程ID</param>
		/// <param name="userList">用户数组</param>
		/// <returns></returns>
		public int batchSet(string flowID,System.Collections.ArrayList userList)
		{
			int addnum = 0;	  //成功备添加用户的个数
			// Deletes all of the flow's existing assignments first, so that only the IDs from
			// userList remain afterwards.
			Parameters.addConditions("AND","flowID="+Quote(flowID));			
			submit(OperatorType.Delete,LoggerType.Own);

			for (int i=0;i<userList.Count;i++)
			{
				string userID = ((string)userList[i]);
				// Null and empty IDs are skipped and not counted. A non-string entry would already
				// have failed the cast above.
				if (userID != null && userID != "")
				{
					Parameters.addParameter("@flowID", flowID);
					Parameters.addParameter("@userID", userID);
					if (submit(OperatorType.Insert,LoggerType.Own)>0)
						addnum++;
				}
			}
			PublicFuction.PopMsg("成功设置"+addnum+"个人员!");
			return 100;
		}		
		#endregion
		#region 删除流程执行人
		/// <summary>
		/// 删除流程执行人
		/// </summary>
		/// <param name="flowID"></param>
		/// <param name="userID"></param>
		/// <returns></returns>
		public ReturnCode DeleteUser(long flowID,long userID)
		{
			ReturnCode returnCode=new ReturnCode();
			returnCode.Code=100;
			Parameters.addConditions("AND","flowID="+flowID);
			Parameters.addConditions("AND","UserID="+userID);
			// Only a negative result counts as failure, so deleting zero rows still returns 100.
			if (this.submit(OperatorType.Delete,LoggerType.Own)<0)
			{
				returnCode.Code=-1;
				returnCode.Summary="删除失败,数据库异常";
			}
			return returnCode;

		}
		#endregion

		private static string Quote(string value)
		{
			// Doubles each single quote so the value stays one SQL literal, e.g. O'Brien becomes
			// 'O''Brien'; null becomes ''.
			return "'" + (value ?? "").Replace("'", "''") + "'";
		}
		//End Class
	}
}
