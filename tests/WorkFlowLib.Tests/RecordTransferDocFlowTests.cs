/*
 * Tests for the records a running work order leaves: the main progress row, its numbered
 * sub-progress history, handler records and logs, transfers to other users, and document
 * cancellation. Work orders are created with WorkFlow.start or quickStart on SeedFlow's flow 1,
 * and the tests then read and change the rows they produce. Concurrent adds check that
 * per-work-order numbering gives distinct ids.
 */
using System.Collections.Generic;
using Xunit;

namespace WorkFlowLib.Tests
{
    public class RecordTests : DbTest
    {
        public RecordTests() { SeedFlow(); }

        [Fact]
        public void MainProgressRecordsAreFoundUpdatedAndDeleted()
        {
            // quickStart opens work order 1 for business 50 and moves it on to step 2, so the
            // current step is the second step.
            new WorkFlow().quickStart("1", "50", "1", "漏水");
            var main = new WorkFlowMainProgress();
            Assert.Equal(100, main.find("1", "50"));
            Assert.Equal("派工", main.Datatable.Rows[0]["CurrentStepName"]);
            // findj lists the user who started the work order, the signed-in user 1.
            Assert.Equal("张三", main.findj("1").Rows[0]["UserName"]);
            Assert.Equal("1", main.getProgressId("1", "50"));
            // A business with no work order gives null rather than an id.
            Assert.Null(main.getProgressId("1", "99"));
            Assert.Equal("50", main.getBusinessID("1"));
            Assert.Equal("1", main.getStartStep("1"));
            Assert.Equal("2", main.getCurrStep("1"));
            Assert.Equal(100, main.setStatus("1", "4"));
            long id = long.Parse(Scalar("SELECT ID FROM WF_MainProgress"));
            // The fourth argument of seven is "3" for PassDays and the sixth is "3" for
            // CurrentStep; nulls keep the other columns.
            Assert.Equal(100, main.update(null, null, "3", null, "3", null, id));
            // This overload finds the row by progress id and business id and changes its title.
            Assert.Equal(100, main.update("漏水急修", "1", "50"));
            Assert.Equal("漏水急修|4|3|3", Scalar("SELECT Title || '|' || ProgressStatus || '|' || PassDays || '|' || CurrentStep FROM WF_MainProgress"));
            Assert.Equal(100, main.delete(id));
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM WF_MainProgress"));
        }

        [Fact]
        public void SubProgressHistoryIsNumberedWithinTheWorkOrder()
        {
            // start records sub-progress 1, so the next one added is numbered 2.
            new WorkFlow().start("1", "50", "1", "漏水");
            var subs = new WorkFlowSubProgress();
            Assert.Equal(100, subs.add("1", "1", "2", "2", "1", "2026-12-01", null, null, null));
            Assert.Equal("2", Scalar("SELECT MAX(SubProgressID) FROM WF_SubProgress"));
            long id = long.Parse(Scalar("SELECT ID FROM WF_SubProgress WHERE SubProgressID = 2"));
            // Null arguments keep their columns, so only status, date and advice change.
            Assert.Equal(100, subs.update("4", null, "2026-12-02", "已修", null, id));
            Assert.Equal("4|已修", Scalar("SELECT OperatorStatus || '|' || Advice FROM WF_SubProgress WHERE ID = " + id));
            Assert.True(subs.IsAttend(1, 2));
            Assert.False(subs.IsAttend(1, 1));
            Assert.Equal(100, subs.find("1"));
            Assert.Equal(2, subs.Datatable.Rows.Count);
            // An empty progress id returns 100 with no rows.
            Assert.Equal(100, subs.find(""));
            Assert.Empty(subs.Datatable.Rows);
            // The fragment is appended to a query where the sub-progress table has alias A.
            Assert.Equal("派工|李四", subs.Query(" AND A.UserID = 2 ").Rows[0]["StepName"] + "|" + subs.Query(" AND A.UserID = 2 ").Rows[0]["UserName"]);
            Assert.Equal("受理", subs.queryHistory(1).Rows[0]["StepName"]);
            // The two-argument overload still lists both history rows, step 1 first and step 2
            // second.
            Assert.Equal("派工", subs.queryHistory(1, 2).Rows[1]["StepName"]);
            Assert.Single(subs.getInfo("1", "2", "2").Rows);
            Assert.Equal(100, subs.delete(id));
            Assert.Single(subs.queryHistory(1).Rows);
            // Eight concurrent adds on top of sub-progress 1 give 9 distinct numbers only if each
            // gets its own SubProgressID.
            AtOnce(8, i => new WorkFlowSubProgress().add("1", "1", "2", "3", "1", "2026-12-01", null, null, null));
            Assert.Equal("9", Scalar("SELECT COUNT(DISTINCT SubProgressID) FROM WF_SubProgress"));
        }

        [Fact]
        public void HandlerRecordsKeepTheSignedInUser()
        {
            SignIn(2);
            // The user of each record comes from the session, here user 2.
            Assert.Equal(100, new ProgressUser().add("1", "2", "2", "接单"));
            // Empty and null step and remark arguments are still accepted with 100.
            Assert.Equal(100, new ProgressUser().add("1", "", null, null));
            Assert.Equal(100, new ProgressUserLog().add("1", "2", "2", "接单"));
            var rows = new ProgressUser().Query(" AND A.ProgressID = 1 ");
            Assert.Equal("李四|接单", rows.Rows[1]["UserName"] + "|" + rows.Rows[1]["Remark"]);
            // The log row keeps user 2 and the remark and is stamped with a time.
            Assert.Equal("2|接单|1", Scalar("SELECT UserID || '|' || Remark || '|' || (DateTime IS NOT NULL) FROM WF_ProgressUserLog"));
        }
    }

    public class TransferTests : DbTest
    {
        public TransferTests()
        {
            SeedFlow();
            // Each test starts with work order 1 already at step 2, which has SubProgressID 2.
            new WorkFlow().quickStart("1", "50", "1", "漏水");
        }

        [Fact]
        public void TransfersAreAddedOnceReadAndDeleted()
        {
            var transfers = new WorkFlowSubTransfer();
            Assert.False(transfers.IsTransfer("1", "2"));
            Assert.Equal(100, transfers.add("1", "2", "1", "3", "请协助"));
            // Adding the same transfer again returns 0, so one sub-progress step and user pair
            // holds at most one transfer.
            Assert.Equal(0, transfers.add("1", "2", "1", "3", "请协助"));
            Assert.True(transfers.IsTransfer("1", "2"));
            Assert.Equal(100, transfers.update("已协助", "1", "2", "3"));
            // read marks the transfer to user 3 as read, which shows as IsRead 1.
            Assert.Equal(100, transfers.read("1", "3"));
            var row = transfers.find("1", "2", "3").Rows[0];
            Assert.Equal("王五|已协助|1", row["UserName"] + "|" + row["Advice"] + "|" + row["IsRead"]);
            // The id list "1,,2" skips its empty entry, adding users 1 and 2 next to user 3 for
            // three transfers.
            Assert.Equal(100, transfers.WF_WorkFlowTransfer(1, 2, 1, "1,,2"));
            Assert.Equal(3, transfers.find("1", "2", null).Rows.Count);
            Assert.Equal(100, transfers.delete("1", "2", "3"));
            Assert.Equal(100, transfers.delete(long.Parse(Scalar("SELECT MIN(ID) FROM WF_SubTransfer"))));
            Assert.Single(transfers.find("1", "2", null).Rows);
        }

        [Fact]
        public void TransferUserFollowsEachUserTypeRule()
        {
            // User 4 is in department 40, has role 30, is the direct supervisor of users 1 and 2,
            // and heads department 10.
            Exec(@"INSERT INTO System_Users (UserID, UserName, DepartmentID) VALUES (4, '赵六', 40)
INSERT INTO System_RoleUser (RoleID, UserID) VALUES (30, 4)
INSERT INTO System_UserPermission (UserID, DirectSupervisor) VALUES (1, 4)
INSERT INTO System_UserPermission (UserID, DirectSupervisor) VALUES (2, 4)
INSERT INTO System_Department (DepartmentID, DepartmentName, UserID) VALUES (10, '工程部', 4)");
            var transfers = new WorkFlowSubTransfer();
            // Each key is a transfer user type and each value is the UserID stored with it, chosen
            // so that user 4 satisfies the rule.
            var rules = new Dictionary<string, string> { { "0", "0" }, { "1", "4" }, { "2", "40" }, { "3", "30" }, { "A1", "0" }, { "A2", "0" }, { "A3", "0" } };
            foreach (var rule in rules)
            {
                Exec("DELETE FROM WF_SubTransfer INSERT INTO WF_SubTransfer (ProgressID, SubProgressID, FlowID, UserID, UserType) VALUES (1, 2, 1, " + rule.Value + ", '" + rule.Key + "')");
                Assert.True(transfers.WF_TransferUser(4, 1), rule.Key);
                // User 3 is accepted only under type "0", which the test expects to admit any
                // user.
                Assert.Equal(rule.Key == "0", transfers.WF_TransferUser(3, 1));
            }
            // The step is now handled by user 2 of department 10, and type A4 accepts user 4 as
            // that department's head.
            Exec("UPDATE WF_SubProgress SET UserID = 2 WHERE SubProgressID = 2 UPDATE WF_SubTransfer SET UserType = 'A4'");
            Assert.True(transfers.WF_TransferUser(4, 1));
            // Moving the head of department 10 to user 3 makes user 4 fail A4.
            Exec("UPDATE System_Department SET UserID = 3 WHERE DepartmentID = 10");
            Assert.False(transfers.WF_TransferUser(4, 1));
        }
    }

    public class DocFlowTests : DbTest
    {
        public DocFlowTests()
        {
            SeedFlow();
            long fileId;
            // Document 1 is created and then used as the business of work order 1, started by user
            // 1.
            new WorkFlowDocument().add("HR001", "1", "请假单", "", null, null, null, "1", "10", null, null, null, null, null, out fileId);
            new WorkFlow().start("1", "1", "1", "请假单");
        }

        [Fact]
        public void TheWriterCancelsAWorkOrderThatHasNotMovedOn()
        {
            var docs = new DocFlow();
            Assert.Equal("新建|请假单", docs.findProgress(" AND WF_MainProgress.ProgressID = 1").Rows[0]["StatusName"] + "|" + docs.findProgress(null).Rows[0]["Title"]);
            // The writer, user 1, cancels before the work order moves on, and the work order, its
            // history and the document are all removed.
            Assert.Equal(100, docs.cancel("1", "1"));
            Assert.Equal("0", Scalar("SELECT (SELECT COUNT(*) FROM WF_MainProgress) + (SELECT COUNT(*) FROM WF_SubProgress) + (SELECT COUNT(*) FROM WF_Document)"));
        }

        [Fact]
        public void AnotherUserOrAMovedWorkOrderCannotBeCancelled()
        {
            var docs = new DocFlow();
            // A user other than the writer gets -1002.
            Assert.Equal(-1002, docs.cancel("1", "2"));
            Exec("INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID) VALUES (1, 2, 1, 2)");
            // Once a step-2 sub-progress exists the writer gets -1001, and nothing is removed.
            Assert.Equal(-1001, docs.cancel("1", "1"));
            Assert.Equal("1|2|1", Scalar("SELECT (SELECT COUNT(*) FROM WF_MainProgress) || '|' || (SELECT COUNT(*) FROM WF_SubProgress) || '|' || (SELECT COUNT(*) FROM WF_Document)"));
        }
    }
}
