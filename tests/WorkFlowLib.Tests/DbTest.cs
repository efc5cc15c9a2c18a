using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkFlowLib.Tests
{
    // each test gets a new database with WorkFlow.sql installed and a request whose session has user 1 signed in
    public abstract class DbTest
    {
        protected readonly StringWriter Response = new StringWriter();

        protected DbTest()
        {
            File.Delete("workflow-tests.db");
            var rc = DataSource.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkFlow.sql")), null);
            Assert.True(rc.Code == 100, rc.Summary);
            var ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Response));
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = ctx;
            SignIn(1);
            Exec("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (1, '张三', 'zhang', 10)");
            Exec("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (2, '李四', 'li', 10)");
            Exec("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (3, '王五', 'wang', 20)");
        }

        protected static void SignIn(long userId)
        {
            HttpContext.Current.Session["UserID"] = userId;
        }

        protected static void Exec(string sql)
        {
            var rc = DataSource.Execute(sql, null);
            Assert.True(rc.Code == 100, rc.Summary + "\n" + sql);
        }

        protected static DataTable Rows(string sql)
        {
            var dt = new DataTable();
            var rc = DataSource.Query(sql, null, dt);
            Assert.True(rc.Code == 100, rc.Summary + "\n" + sql);
            return dt;
        }

        protected static string Scalar(string sql)
        {
            var dt = Rows(sql);
            return dt.Rows.Count == 0 ? null : Convert.ToString(dt.Rows[0][0]);
        }
    }
}
