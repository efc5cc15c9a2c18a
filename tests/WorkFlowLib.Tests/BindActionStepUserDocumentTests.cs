/*
 * Tests for step actions, the flow chart HTML, the handlers bound to a step and numbered
 * documents, each run against a fresh database seeded by DbTest. Each test calls SeedFlow first,
 * so flow 1 has steps 1 to 3, one action on each of steps 1 and 2, and one bound user per step.
 * Most library calls return 100 on success and leave their query result in Datatable or return a
 * DataTable, and the assertions read both.
 */
using System;
using System.Collections;
using Xunit;

namespace WorkFlowLib.Tests
{
    public class BindActionTests : DbTest
    {
        [Fact]
        public void ActionsAreAddedFoundAndDeletedByJumpStep()
        {
            SeedFlow();
            // Flow 1 and step 3 get a new action with ActionID 1, so three actions now share that
            // ActionID across steps 1, 2 and 3.
            var actions = new BindAction();
            Assert.Equal(100, actions.add("1", "3", "1", "归档", "1", "3", "0", "0", "9"));
            var init = actions.getInitData("1", "3");
            // The flag "3" on the new action is turned into the name seeded under parameter type
            // 2034, which is the only action-flag row SeedFlow inserts.
            Assert.Equal("归档|转办", init.Rows[0]["ActionName"] + "|" + init.Rows[0]["ActionFlagName"]);
            // Null flow and step drop both filters, so the two seeded actions and the new one make
            // three rows.
            Assert.Equal(3, actions.getInitData(null, null).Rows.Count);
            Assert.Equal(3, actions.findByActionId("1", null, "1").Rows.Count);
            // A null flow with step "3" matches only the action just added.
            Assert.Single(actions.findByActionId(null, "3", null).Rows);
            Assert.Single(actions.getActionFlag().Rows);

            // The fourth argument narrows the delete, and "5" matches no row, so the call still
            // returns 100 while the action survives.
            Assert.Equal(100, actions.delete("1", "3", "1", "5"));
            Assert.Single(actions.findByActionId("1", "3", "1").Rows);
            // With the fourth argument null the same action is removed.
            Assert.Equal(100, actions.delete("1", "3", "1", null));
            Assert.Empty(actions.findByActionId("1", "3", "1").Rows);
        }

        [Fact]
        public void DrarFPPDrawsEachStepAndFramesTheCurrentOne()
        {
            SeedFlow();
            // Progress 0 draws the bare flow: three steps joined by two arrow images, in OrderID
            // order, with the bound handler's name padded by &nbsp.
            string chart = new BindAction().DrarFPP(1, 0, "");
            Assert.Equal(2, chart.Split(new[] { "arrow_foward.jpg" }, StringSplitOptions.None).Length - 1);
            Assert.True(chart.IndexOf("受理") < chart.IndexOf("派工") && chart.IndexOf("派工") < chart.IndexOf("完工"));
            Assert.Contains("&nbsp王五&nbsp", chart);
            // With no work order there is no current step, so no cell gets the red frame.
            Assert.DoesNotContain("red 4px", chart);

            // Work order 1 is at step 2, and step 1 has a sub-progress row with status '4' while
            // step 2 has one with status '1' and advice text.
            Exec(@"INSERT INTO WF_MainProgress (ProgressID, FlowID, ProgressStatus, CurrentStep) VALUES (1, 1, '2', 2)
INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID, UserID, OperatorStatus, Advice) VALUES (1, 1, 1, 1, 1, '4', '已受理')
INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID, UserID, OperatorStatus, Advice) VALUES (1, 2, 1, 2, 2, '1', '尽快')");
            chart = new BindAction().DrarFPP(1, 1, "");
            // The chart is cut at the red frame and then at the end of that table cell, so the
            // check only sees the framed step's own text.
            string current = chart.Substring(chart.IndexOf("red 4px"));
            Assert.Contains("步骤状态:等待&lt;br>处理意见:尽快", current.Substring(0, current.IndexOf("</td>")));
            // Step 1, which already has a handled sub-progress row, is drawn with a coloured
            // background.
            Assert.Contains("BACKGROUND-COLOR: #0079a4' vAlign=top align=center>受理", chart);
        }
    }

    public class StepUserTests : DbTest
    {
        [Fact]
        public void BatchSetAddAndDeleteHandlers()
        {
            SeedFlow();
            var users = new WorkFlowStepUser();
            // Users 2 and 3 are bound to step 2, both with user type "0", and the count of users
            // set is written to the response.
            Assert.Equal(100, users.batchSet("1", "2", new ArrayList { "2", "3" }, new ArrayList { "0", "0" }));
            Assert.Contains("成功设置2个人员!", Response.ToString());
            Assert.Equal(100, users.find("1", "2"));
            // The row for user 3 is held past the next find call and read later.
            var row = users.Datatable.Rows[1];
            // An empty step id still returns 100 but leaves Datatable with no rows.
            Assert.Equal(100, users.find("1", ""));
            Assert.Empty(users.Datatable.Rows);
            // The names are joined in: the user's name, the name of user type 0, and the signed-in
            // user 1 as creator.
            Assert.Equal("王五|特定处理人|张三", row["UserName"] + "|" + row["UserTypeName"] + "|" + row["CreateUserName"]);

            Assert.Equal(100, users.AddUser(1, 2, 1).Code);
            // AddUserNew takes parallel lists of user ids, types and ranges, and returns 1 instead
            // of 100.
            Assert.Equal(1, users.AddUserNew("1", "2", "1", new ArrayList { "1", "4" }, new ArrayList { "0", "0" }, new ArrayList { "0", "1" }));
            // Four rows, for users 2, 3, 1 and 4, are expected: user 1 shows once though both
            // calls add it.
            Assert.Equal(4, users.findUser("1", "2").Rows.Count);
            Assert.Equal(100, users.DeleteUser(1, 2, 1).Code);
            // DeleteUserByID takes a comma-terminated id list, here the single row of user 4.
            Assert.Equal(100, users.DeleteUserByID(Scalar("SELECT ID FROM WF_StepUser WHERE UserID = 4") + ",").Code);
            // An empty id list fails with code -1 and a database-error summary, and nothing is
            // removed.
            var empty = users.DeleteUserByID("");
            Assert.Equal("-1|删除失败,数据库异常", empty.Code + "|" + empty.Summary);
            Assert.Equal("2,3", Scalar("SELECT group_concat(UserID) FROM WF_StepUser WHERE StepID = 2"));
        }

        [Fact]
        public void BindUserfindFiltersAndGetUserTypeTellsUsersFromPositions()
        {
            SeedFlow();
            // A second binding on step 2 for user 7 with user type 1 and range 1 lets the type, id
            // and range filters be told apart.
            Exec("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType, UserRange) VALUES (1, 2, 7, 1, 1)");
            var users = new WorkFlowStepUser();
            // Type "-1" turns off the type filter, so both bindings come back, while "0" keeps
            // only user 2.
            Assert.Equal(2, users.BindUserfind("1", "2", "-1", null, null).Rows.Count);
            Assert.Equal("李四", users.BindUserfind("1", "2", "0", null, null).Rows[0]["UserName"]);
            // The id list "7,8," is comma-terminated, and only 7 is bound.
            Assert.Single(users.BindUserfind("1", "2", null, "7,8,", null).Rows);
            Assert.Equal("全部", users.BindUserfind("1", "2", null, null, "1").Rows[0]["UserRangeName"]);
            // Each comma-separated name becomes one flag: the name of seeded user 1 gives 0, and
            // the name that matches no seeded user gives 1.
            Assert.Equal("0,1", users.GetUserType("张三,保洁主管"));
        }

        [Fact]
        public void BindUserPrefersRecordedHandlersThenProgressUsersThenBoundUsers()
        {
            SeedFlow();
            var users = new WorkFlowStepUser();
            // With no work-order records the step's bound user, user 2, is returned.
            Assert.Equal("李四", users.BindUser("1", "1", "2").Rows[0]["UserName"]);
            // A WF_ProgressUser row naming user 3 for step 2 outranks the bound user.
            Exec("INSERT INTO WF_ProgressUser (ProgressID, FlowID, StepID, SubProgressID, UserID) VALUES (1, 1, 2, 2, 3)");
            Assert.Equal("王五", users.BindUser("1", "1", "2").Rows[0]["UserName"]);
            // Once WF_SubProgress records user 1 at step 2, that recorded handler alone is
            // returned.
            Exec("INSERT INTO WF_SubProgress (ProgressID, SubProgressID, FlowID, StepID, UserID) VALUES (1, 2, 1, 2, 1)");
            var recorded = users.BindUser("1", "1", "2");
            Assert.Single(recorded.Rows);
            Assert.Equal("张三", recorded.Rows[0]["UserName"]);
        }

        [Fact]
        public void BindHouseUserFallsBackToTheStepsHandlersWithinTheDepartment()
        {
            SeedFlow();
            // User 3 of department 20 is bound to step 2 next to user 2 of department 10.
            Exec("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 2, 3, 0)");
            var users = new WorkFlowStepUser();
            Assert.Equal(2, users.BindHouseUser("0", "0", "1", "2").Rows.Count);
            // With this parameter row set to '1' the result narrows to user 2, who shares
            // department 10 with the signed-in user 1.
            Exec("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (60203006, '12', '1')");
            var limited = users.BindHouseUser("0", "0", "1", "2");
            Assert.Single(limited.Rows);
            Assert.Equal("李四", limited.Rows[0]["UserName"]);
        }
    }

    public class DocumentTests : DbTest
    {
        [Fact]
        public void DocumentsGetIdsFilesAndNumberedCodes()
        {
            SeedFlow();
            var docs = new WorkFlowDocument();
            string year = DateTime.Now.Year.ToString();
            // Flow 1's code rule gives the prefix, the current year in brackets and a three-digit
            // serial that starts at 001.
            Assert.Equal("HR[" + year + "]001", docs.getCode("1"));
            long fileId;
            // add returns the new DocumentID and also sets the file id through the out parameter,
            // both 1 here.
            Assert.Equal(1, docs.add(docs.getCode("1"), "1", "请假单", "", null, "", null, "1", "10", "请假", null, null, null, null, out fileId));
            Assert.Equal(1, fileId);
            // Once a document is stored, the next code moves to 002.
            Assert.Equal("HR[" + year + "]002", docs.getCode("1"));
            // The eighth argument becomes the document's user, user 2 here, whose name later comes
            // back through findbyConditon.
            Assert.Equal(2, docs.add(docs.getCode("1"), "1", "报销单", "", null, null, null, "2", "10", null, null, null, null, null, out fileId));
            Assert.Equal(2, fileId);
            Assert.Equal(year, docs.findMaxYear("1"));

            long id = long.Parse(Scalar("SELECT ID FROM WF_Document WHERE DocumentID = 2"));
            Assert.Equal(100, docs.update(0, "差旅报销", "", null, null, null, "2", "10", "差旅", null, null, null, null, id));
            Assert.Equal(100, docs.findByDocId("2"));
            Assert.Equal("差旅报销", docs.Datatable.Rows[0]["Title"]);
            // An empty document id returns 100 with no rows.
            Assert.Equal(100, docs.findByDocId(""));
            Assert.Empty(docs.Datatable.Rows);

            Assert.Equal(100, docs.findbyConditon(null, null, null, "1", null));
            Assert.Equal(2, docs.Datatable.Rows.Count);
            // Document 2 matches the serial part, title and keyword filters for flow 1 and user 2.
            docs.findbyConditon("002", "报销", "差旅", "1", "2");
            Assert.Equal("李四", docs.Datatable.Rows[0]["UserName"]);
            // The title filter matches only document 1, which belongs to user 1, so user 2 gets
            // nothing.
            docs.findbyConditon(null, "请假", null, "1", "2");
            Assert.Empty(docs.Datatable.Rows);
            // Empty flow and user ids return 100 with no rows.
            Assert.Equal(100, docs.findbyConditon(null, null, null, "", ""));
            Assert.Empty(docs.Datatable.Rows);
            // Document 1 is now the business of a work order, so only document 2 is still listed.
            Exec("INSERT INTO WF_MainProgress (ProgressID, FlowID, BusinessID, ProgressStatus) VALUES (1, 1, 1, '2')");
            docs.findbyConditon(null, null, null, "1", null);
            Assert.Equal("2", docs.Datatable.Rows[0]["DocumentID"].ToString());
            Assert.Single(docs.Datatable.Rows);

            Assert.Equal(100, docs.delete(id));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM WF_Document"));
            // A document of flow 2 does not move flow 1's serial, which stays at 002.
            docs.add("FW", "2", "发文", "", null, null, null, "1", "10", null, null, null, null, null, out fileId);
            Assert.Equal("HR[" + year + "]002", docs.getCode("1"));
            docs.add("HR", "1", "请假单", "", null, null, null, "1", "10", null, null, null, null, null, out fileId);
            Assert.Equal("HR[" + year + "]001", docs.getCode("1"));
            // Eight threads add at once; the one surviving document, the FW and HR documents and
            // these eight give 11 distinct DocumentIDs only if no two concurrent adds get the same
            // id.
            AtOnce(8, i => new WorkFlowDocument().add("HR", "1", "请假单", "", null, null, null, "1", "10", null, null, null, null, null, out fileId));
            Assert.Equal("11", Scalar("SELECT COUNT(DISTINCT DocumentID) FROM WF_Document"));
        }
    }
}
