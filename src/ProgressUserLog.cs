/*
 * Inserts log rows into WF_ProgressUserLog through BusinessBase, using the same parameter rules as
 * ProgressUser.add.
 */
using System;
using COSystemLib;
using System.Web;


namespace WorkFlowLib
{
    public class ProgressUserLog : BusinessBase
    {
        public ProgressUserLog()
            : base("WF_ProgressUserLog")
        {

        }
        /// <summary>
        /// 增加
        /// </summary>
        public long add(string ProgressID, string SubProgressID, string StepID, string Remark)
        {
            Parameters.addParameter("@ProgressID", ProgressID);
            // Null or blank sub-progress and step ids and a null remark are left out. The time is
            // DateTime.Now in the current culture's format, and UserID needs a current HTTP
            // session that holds UserID.
            if (SubProgressID != null && !SubProgressID.Trim().Equals(""))
                Parameters.addParameter("@SubProgressID", SubProgressID);
            if (StepID != null && !StepID.Trim().Equals(""))
                Parameters.addParameter("@StepID", StepID);
            if (Remark != null)
                Parameters.addParameter("@Remark", Remark);
            Parameters.addParameter("@DateTime", System.DateTime.Now.ToString());
            Parameters.addParameter("@UserID", HttpContext.Current.Session["UserID"].ToString());

            return submit(OperatorType.New, LoggerType.LogAll);
        }

    }
}
