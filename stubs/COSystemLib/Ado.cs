// Stand-in for COSystemLib.Ado: the signed-in user, system parameters, the operation log, files and the company.
using System;
using System.Data;
using System.Web;
using COSystemLib.Base;

namespace COSystemLib.Ado
{
    public class SystemUsers
    {
        public static long UserID
        {
            get
            {
                HttpContext ctx = HttpContext.Current;
                return ctx == null || ctx.Session == null ? 0 : PublicFuction.CNullToInt64(ctx.Session["UserID"]);
            }
        }

        public static long DepartmentID
        {
            get { return PublicFuction.CNullToInt64(Scalar("SELECT DepartmentID FROM System_Users WHERE UserID = " + UserID)); }
        }

        internal static object Scalar(string sql)
        {
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
        }
    }

    public class SystemParamValue
    {
        public string getParamValue(string paramTypeId, string paramValueId)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@type", paramTypeId);
            pl.addParameter("@value", paramValueId);
            DataTable dt = new DataTable();
            DataSource.Query("SELECT ParamValue FROM System_ParamValue WHERE ParamTypeID = @type AND ParamValueID = @value", pl, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToStr(dt.Rows[0][0]) : "";
        }
    }

    public class SystemOperationLog
    {
        public void add(string content)
        {
            ParameterList pl = new ParameterList();
            pl.addParameter("@content", content);
            DataSource.Execute("INSERT INTO System_OperationLog (UserID, Content, OperateDate) VALUES (" + SystemUsers.UserID + ", @content, getdate())", pl);
        }
    }

    public class SystemFile
    {
        public long getFileId()
        {
            DataTable dt = new DataTable();
            DataSource.Query("DECLARE @FileID bigint SELECT @FileID = ISNULL(MAX(FileID),0)+1 FROM System_File INSERT INTO System_File (FileID) VALUES (@FileID) SELECT @FileID", null, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : -1;
        }
    }

    public class SystemCompany
    {
        public int CompanyID;

        public static SystemCompany Company
        {
            get { return new SystemCompany { CompanyID = PublicFuction.CNullToInt(Settings.AppSetting("CompanyID")) }; }
        }
    }
}
