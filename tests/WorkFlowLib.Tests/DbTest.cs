/*
 * Base fixture for the workflow tests: each test object rebuilds the database from WorkFlow.sql,
 * signs user 1 into an in-process HTTP session and seeds three users. Library code reads the
 * signed-in user through HttpContext.Current, and what it writes to the response is captured in
 * Response. Exec, Rows and Scalar run raw SQL through DataSource and fail the test with the
 * summary and the statement when the code is not 100. HttpContext.Current and the database file
 * are shared process-wide, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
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
        /// <summary>
        /// The HttpResponse writes into this writer, so tests can check messages such as the count
        /// of users set.
        /// </summary>
        protected readonly StringWriter Response = new StringWriter();

        protected DbTest()
        {
            // The file left by the previous test is removed before the schema script rebuilds the
            // database.
            File.Delete("workflow-tests.db");
            // The script is read from the test output folder, so it has to be copied there with
            // the build.
            var rc = DataSource.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkFlow.sql")), null);
            Assert.True(rc.Code == 100, rc.Summary);
            // The request has an empty file name and query string, which is enough for HttpContext
            // to be built outside a web server.
            var ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(Response));
            // An in-process session with a 20-minute timeout is attached by hand, because outside
            // IIS HttpContext gets no session state.
            SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = ctx;
            // Session UserID has to be set before any library call that stamps the acting user.
            SignIn(1);
            // Users 1 and 2 share department 10 and user 3 is in department 20, which the
            // department filters in the tests depend on.
            Exec("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (1, '张三', 'zhang', 10)");
            Exec("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (2, '李四', 'li', 10)");
            Exec("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (3, '王五', 'wang', 20)");
        }

        // flow 1 "报修": steps 1 受理 (begin, user 1), 2 派工 (user 2), 3 完工 (end, user 3); actions 1→2 and 2→3
        protected static void SeedFlow()
        {
            // Parameter type 2033 holds the step-flag names, 2034 holds the action-flag name, and
            // type 2 names flow catalog '11'.
            Exec(@"INSERT INTO System_Style (StyleID, StyleName, ContentID, StyleCatalog) VALUES (5, '维修单', 12, 'W')
INSERT INTO WF_CatalogUrl (StyleCatalog, TableName, DBTableName, Url) VALUES ('W', '维修', 'SR_Services', 'w.aspx')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, ParamValueName) VALUES (2, '11', '11', '维修类')
INSERT INTO System_ParamType (ParamTypeID, ParamTypeFlag) VALUES (2033, 'StepFlag')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, ParamValueName) VALUES (2033, '1', 'Begin', '开始')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, ParamValueName) VALUES (2033, '2', 'Deal', '处理')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, ParamValueName) VALUES (2034, '3', '3', '转办')
INSERT INTO WF_Flow (FlowID, FlowName, FlowType, FlowCatalog, StyleID, CodeRegular) VALUES (1, '报修', '1', '11', 5, 'HR$YC')
INSERT INTO WF_FlowStep (FlowID, StepID, StepName, StepFlag, OrderID, InterfaceID) VALUES (1, 1, '受理', '1', 1, 'P1')
INSERT INTO WF_FlowStep (FlowID, StepID, StepName, StepFlag, OrderID, WakeStatus) VALUES (1, 2, '派工', '2', 2, '1')
INSERT INTO WF_FlowStep (FlowID, StepID, StepName, StepFlag, OrderID, IsEnd) VALUES (1, 3, '完工', '2', 3, '1')
INSERT INTO WF_StepAction (FlowID, StepID, ActionID, ActionName, ActionFlag, JumpStep) VALUES (1, 1, 1, '派单', '3', 2)
INSERT INTO WF_StepAction (FlowID, StepID, ActionID, ActionName, ActionFlag, JumpStep) VALUES (1, 2, 1, '完成', '3', 3)
INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 1, 1, 0)
INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 2, 2, 0)
INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 3, 3, 0)");
        }

        // runs work(0..n-1) on n threads that start together, as n users at the same moment
        protected static void AtOnce(int n, Action<int> work)
        {
            // Each thread blocks at the barrier until all n have arrived, so the n calls of work
            // begin together rather than one after another.
            var start = new Barrier(n);
            var threads = Enumerable.Range(0, n).Select(i => new Thread(() => { start.SignalAndWait(); work(i); })).ToList();
            threads.ForEach(t => t.Start());
            // Join waits for every thread, so the caller's assertions see the finished effects of
            // all n calls.
            threads.ForEach(t => t.Join());
        }

        protected static void SignIn(long userId)
        {
            // The id is stored as a long, and a later call switches the acting user for the rest
            // of the test.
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
            // An empty result gives null, and a DBNull first cell gives an empty string from
            // Convert.ToString.
            return dt.Rows.Count == 0 ? null : Convert.ToString(dt.Rows[0][0]);
        }
    }
}
