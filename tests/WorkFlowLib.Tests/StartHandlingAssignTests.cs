/*
 * Tests opening work orders, moving them through their steps and assigning handlers. start,
 * quickStart and WorkFlowMainProgress.add create the main and sub-progress rows. HandlingTests
 * then acts as user 2, the step-2 handler after quickStart, to read, forward, save, send, archive,
 * back, refuse and press. AssignTests covers handler lookup, progress IDs, handler inserts with
 * workload counts and messages, and an HTTP push that a parameter turns on.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace WorkFlowLib.Tests
{
    public class StartTests : DbTest
    {
        public StartTests() { SeedFlow(); }

        [Fact]
        public void StartOpensTheWorkOrderAtTheBeginStepForTheWriter()
        {
            // start returns 100 and leaves one main row with status 1, plus a step-1 sub row for
            // user 1 with status 3.
            Assert.Equal(100, new WorkFlow().start("1", "50", "1", "漏水"));
            Assert.Equal("1|1|50|漏水|1", Scalar("SELECT ProgressID || '|' || FlowID || '|' || BusinessID || '|' || Title || '|' || ProgressStatus FROM WF_MainProgress"));
            Assert.Equal("1|1|3|1", Scalar("SELECT SubProgressID || '|' || StepID || '|' || OperatorStatus || '|' || UserID FROM WF_SubProgress"));
            // start2 returns the new ProgressID instead, here 2, and flow 9 does not exist, so
            // that start gives -100.
            Assert.Equal(2, new WorkFlow().start2("1", "51", "1", "停电"));
            Assert.Equal(-100, new WorkFlow().start("9", "52", "1", "无流程"));
        }

        [Fact]
        public void QuickStartMovesToTheJumpStepAndRecordsItsHandlers()
        {
            // quickStart closes step 1 with status 5 and opens step 2 with status 0. It records
            // user 2 as the handler, with one waiting job and one message.
            Assert.Equal(100, new WorkFlow().quickStart("1", "50", "1", "漏水"));
            Assert.Equal("2|2", Scalar("SELECT ProgressStatus || '|' || CurrentStep FROM WF_MainProgress"));
            Assert.Equal("1:5,2:0", Scalar("SELECT group_concat(StepID || ':' || OperatorStatus) FROM WF_SubProgress"));
            Assert.Equal("1|2|2|2", Scalar("SELECT ProgressID || '|' || StepID || '|' || SubProgressID || '|' || UserID FROM WF_ProgressUser"));
            Assert.Equal("1", Scalar("SELECT WaitProcessCount FROM SR_UserWorkload_Summary WHERE UserID = 2"));
            Assert.Equal("2|漏水", Scalar("SELECT ToUserID || '|' || Content FROM System_Message"));
        }

        [Fact]
        public void MainProgressAddStartsAtTheStepWithTheLowestOrder()
        {
            var steps = new WorkFlowStep();
            // Steps are added out of order, and the second one carries order 1.
            Assert.Equal(100, steps.add("2", "派工", "2", null, null, null, null, null, null, "2"));
            Assert.Equal(100, steps.add("2", "受理", "1", null, null, null, null, null, null, "1"));
            Assert.Equal(100, steps.add("2", "完工", "2", null, null, null, null, null, null, "3"));
            var main = new WorkFlowMainProgress();
            Assert.Equal(100, main.add("2", "60", "报修", "1"));
            Assert.Equal(100, main.add("2", "61", "投诉", "2"));
            Assert.Equal("1,2|2|1,2|2", Scalar("SELECT group_concat(ProgressID) || '|' || max(CurrentStep) || '|' || group_concat(Writer) || '|' || count(*) FROM WF_MainProgress"));
            // The eight adds through AtOnce must each get a ProgressID of their own, so 2 plus 8
            // gives 10 distinct IDs.
            AtOnce(8, i => new WorkFlowMainProgress().add("2", (70 + i).ToString(), "报修", "1"));
            Assert.Equal("10", Scalar("SELECT COUNT(DISTINCT ProgressID) FROM WF_MainProgress"));
        }
    }

    public class HandlingTests : DbTest
    {
        public HandlingTests()
        {
            SeedFlow();
            new WorkFlow().quickStart("1", "50", "1", "漏水");
            SignIn(2);
        }

        /// <summary>
        /// Reads a column of the newest sub-progress row, the one with the highest SubProgressID.
        /// </summary>
        static string Sub(string column) { return Scalar("SELECT " + column + " FROM WF_SubProgress WHERE SubProgressID = (SELECT MAX(SubProgressID) FROM WF_SubProgress)"); }

        [Fact]
        public void ReadMarksTheWaitingStepOnce()
        {
            var flow = new WorkFlow();
            // The first read sets status 2, and a second read on the same step returns -1000.
            Assert.Equal(100, flow.read("1", "2"));
            Assert.Equal("2", Sub("OperatorStatus"));
            Assert.Equal(-1000, flow.read("1", "2"));
        }

        [Fact]
        public void ForwardOpensTheNextStepUntilTheEndStep()
        {
            var flow = new WorkFlow();
            Assert.Equal(100, flow.forward("1", "2", "已派工"));
            // forward also writes a success message to Response.
            Assert.Contains("操作成功!", Response.ToString());
            Assert.Equal("5|已派工|2", Scalar("SELECT OperatorStatus || '|' || Advice || '|' || UserID FROM WF_SubProgress WHERE SubProgressID = 2"));
            Assert.Equal("3|0", Sub("StepID") + "|" + Sub("OperatorStatus"));
            Assert.Equal("2|3", Scalar("SELECT ProgressStatus || '|' || CurrentStep FROM WF_MainProgress"));
            // Registers the step-3 handler, user 3, after which catalog 300002 lists the order for
            // user 3.
            Assert.Equal(100, flow.WF_ProgressUserInsert(1, 1, 3));
            Assert.Equal("漏水", flow.FindProgressDetail(null, "3", "300002", "").Rows[0]["Title"]);
            Assert.Single(flow.findProgress(null, "3", "300002", "").Rows);
            Assert.Equal(100, flow.forward("1", "3", "完工"));
            // Forwarding from the last step ends the order with status 9 and opens no row: the
            // cross join is one main row times three sub rows.
            Assert.Equal("9|3", Scalar("SELECT ProgressStatus || '|' || COUNT(*) FROM WF_MainProgress, WF_SubProgress"));
        }

        [Fact]
        public void SendAndArchiveMoveOnSaveKeepsTheAdvice()
        {
            var flow = new WorkFlow();
            // save sets status 4 and keeps the advice on the same row without moving the order.
            Assert.Equal(100, flow.save("1", "2", "草稿"));
            Assert.Equal("4|草稿", Sub("OperatorStatus") + "|" + Sub("Advice"));
            // send closes row 2 with status 6 and opens row 3, which archive then closes with
            // status 7, ending the order.
            Assert.Equal(100, flow.send("1", "2", "发出"));
            Assert.Equal("6", Scalar("SELECT OperatorStatus FROM WF_SubProgress WHERE SubProgressID = 2"));
            Assert.Equal(100, flow.archive("1", "3", "存档"));
            Assert.Equal("7|9", Scalar("SELECT OperatorStatus FROM WF_SubProgress WHERE SubProgressID = 3") + "|" + Scalar("SELECT ProgressStatus FROM WF_MainProgress"));
        }

        [Fact]
        public void BackAndUnAgreeEndTheWorkOrder()
        {
            // back sets status 3 on the step and ends the order with status 9, and unAgree then
            // sets status 11.
            Assert.Equal(100, new WorkFlow().back("1", "2", "退回"));
            Assert.Equal("3|退回|9", Sub("OperatorStatus") + "|" + Sub("Advice") + "|" + Scalar("SELECT ProgressStatus FROM WF_MainProgress"));
            Assert.Equal(100, new WorkFlow().unAgree("1", "2", "不同意"));
            Assert.Equal("11", Sub("OperatorStatus"));
        }

        [Fact]
        public void PressRemindsTheCurrentHandler()
        {
            Exec("UPDATE WF_SubProgress SET UserID = 2 WHERE SubProgressID = 2");
            SignIn(1);
            // User 1 presses twice, and each press sends user 2 a timed message for work order 1.
            Assert.Equal(100, new WorkFlow().press("1", "1", "请尽快"));
            Assert.Equal(100, new WorkFlow().press("1", "1", "再催"));
            // WakeCount reaches 2, and WakeUserID gains the presser's ID plus a comma on each
            // press.
            Assert.Equal("8|2|1,1,", Sub("OperatorStatus") + "|" + Sub("WakeCount") + "|" + Sub("WakeUserID"));
            Assert.Equal("2|1|1", Scalar("SELECT ToUserID || '|' || SendUserID || '|' || WorkID FROM System_TimeMessage WHERE Content = '请尽快'"));
            // The sub row keeps the MessageID of the latest press.
            Assert.Equal(Sub("MessageID"), Scalar("SELECT MAX(MessageID) FROM System_Message WHERE Content = '再催' AND ToUserId = 2"));
        }
    }

    public class AssignTests : DbTest
    {
        public AssignTests() { SeedFlow(); }

        [Fact]
        public void AfterFlowUsersFollowTheActionFlag()
        {
            new WorkFlow().start("1", "50", "1", "漏水");
            var flow = new WorkFlow();
            // From step 1 the next handler is user 2 at step 2.
            Assert.Equal("2|李四|2", Row(flow.GetAfterFlowUsers(1, 1, 1, 1)));
            Exec("UPDATE WF_StepAction SET ActionFlag = '4' WHERE StepID = 2");
            // With ActionFlag 4 on step 2 the users come from step 1, and with flag 1 none come
            // back.
            Assert.Equal("1|张三|1", Row(flow.GetAfterFlowUsers(1, 1, 2, 1)));
            Exec("UPDATE WF_StepAction SET ActionFlag = '1' WHERE StepID = 2");
            Assert.Empty(flow.GetAfterFlowUsers(1, 1, 2, 1).Rows);
            Assert.Equal("3|王五|3", Row(flow.GetStepBindUsers(1, 3)));
        }

        /// <summary>
        /// Uses lowercase column names, which DataRow lookup matches without regard to case.
        /// </summary>
        static string Row(System.Data.DataTable dt) { return dt.Rows[0]["userid"] + "|" + dt.Rows[0]["username"] + "|" + dt.Rows[0]["stepid"]; }

        [Fact]
        public void ActivitiesAndSubProgressIdsOfAWorkOrder()
        {
            new WorkFlow().quickStart("1", "50", "1", "漏水");
            var flow = new WorkFlow();
            Assert.Equal(2, WorkFlow.GetActivity(1, 1, 2).Info.SubProgressID);
            // Step 3 has no sub-progress yet, so a new activity with ID 0, status 1 and user 1
            // comes back.
            var fresh = WorkFlow.GetActivity(1, 1, 3).Info;
            Assert.Equal("0|1|1", fresh.ID + "|" + fresh.OperatorStatus + "|" + fresh.UserID);
            Assert.Equal(2, flow.FindSubProgressID(1));
            Assert.Equal(2, flow.getSubProgressID("1"));
            // Unknown work orders give 0 instead of failing.
            Assert.Equal(0, flow.getSubProgressID("9"));
            Assert.Equal(50, flow.GetServiceID(1));
            Assert.Equal(0, flow.GetServiceID(9));
        }

        [Fact]
        public void InsertingHandlersTellsThemAndCountsTheirWork()
        {
            new WorkFlow().start("1", "50", "1", "漏水");
            var flow = new WorkFlow();
            Assert.Equal(100, flow.WF_ProgressUserInsert(1, 1, 1));
            // Recording user 1 at step 1 sends no message.
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM System_Message"));
            Exec("INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID, OperatorStatus) VALUES (1, 2, 1, 2, '0')");
            Exec("INSERT INTO SR_UserWorkload_Summary (UserID, WaitProcessCount) VALUES (2, 4)");
            Assert.Equal(100, flow.WF_ProgressUserInsert(1, 1, 2, "2,3"));
            // Users 2 and 3 are recorded at step 2 with sub-progress 2. User 2's count of 4
            // becomes 5, user 3 gets a new row of 1, and both get a message.
            Assert.Equal("1:1:1,2:2:2,3:2:2", Scalar("SELECT group_concat(UserID || ':' || StepID || ':' || SubProgressID) FROM WF_ProgressUser"));
            Assert.Equal("1:1,2:5,3:1", Scalar("SELECT group_concat(UserID || ':' || WaitProcessCount) FROM SR_UserWorkload_Summary"));
            Assert.Equal("2,3", Scalar("SELECT group_concat(ToUserID) FROM System_Message"));
            Exec("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (60203006, '2', '0')");
            // Parameter 60203006 is set for value ID 2, and no user list is passed, so step 3's
            // bound user 3 is taken and one operator log row is written for them.
            Assert.Equal(100, flow.WF_ProgressUserInsert(1, 1, 3));
            Assert.Equal("3|接单", Scalar("SELECT group_concat(UserID) || '|' || group_concat(Content) FROM SR_OperatorLog"));
        }

        [Fact]
        public async Task TheWorkOrderIsPushedWhenProgramDispatchIsOn()
        {
            // Parameter 10000102 set to 1 turns on the push checked below.
            Exec("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (10000102, '1', '1')");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18731/");
                listener.Start();
                // The continuation closes the response so the pushing call can finish, then hands
                // back the context.
                Task<HttpListenerContext> serve = listener.GetContextAsync().ContinueWith(t => { t.Result.Response.Close(); return t.Result; });
                Assert.Equal(100, new WorkFlow().quickStart("1", "50", "1", "漏水"));
                // WhenAny returns the delay task after 10 seconds if no request arrives, so the
                // test fails instead of hanging.
                Assert.Same(serve, await Task.WhenAny(serve, Task.Delay(10000)));
                HttpListenerContext pushed = await serve;
                // The push is a POST that carries service ID 50 in the query string.
                Assert.Equal("50", pushed.Request.QueryString["serviceId"]);
                Assert.Equal("POST", pushed.Request.HttpMethod);
            }
        }
    }
}
