/*
 * Tests the to-do, search and lookup queries of WorkFlow over the four work orders that the
 * constructor sets up. The queries count and find orders per catalog code and return detail lists
 * that include transfers and agents. They also cover step history, buttons, monitoring, creatable
 * flows, actions and bound users. The constructor adds a second flow in a new style catalog 'K'
 * with its own category, so queries can be checked across two flows and two catalogs.
 */
using System.Linq;
using COSystemLib.Business.Workflow;
using Xunit;

namespace WorkFlowLib.Tests
{
    // work orders: 1 (flow 1, at step 2, handled by user 2), 2 (flow 1, just started), 3 (flow 2, open), 4 (flow 1, closed); all written by user 1
    public class ToDoListTests : DbTest
    {
        public ToDoListTests()
        {
            SeedFlow();
            // Flow 2 gets a single step with user 1 bound to it, so user 1 can start it.
            Exec(@"INSERT INTO System_Style (StyleID, StyleName, StyleCatalog) VALUES (6, '咨询单', 'K')
INSERT INTO WF_CatalogUrl (StyleCatalog, TableName, DBTableName, Url) VALUES ('K', '咨询', 'SR_Services', 'k.aspx')
INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue, ParamValueName) VALUES (2, '5', '5', '咨询类')
INSERT INTO WF_Flow (FlowID, FlowName, FlowCatalog, StyleID) VALUES (2, '咨询', '5', 6)
INSERT INTO WF_FlowStep (FlowID, StepID, StepName, StepFlag, OrderID) VALUES (2, 1, '登记', '1', 1)
INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (2, 1, 1, 0)");
            var flow = new WorkFlow();
            flow.quickStart("1", "50", "1", "漏水");
            flow.start("1", "51", "1", "停电");
            flow.start("2", "52", "1", "咨询");
            flow.start("1", "53", "1", "旧单");
            Exec("UPDATE WF_MainProgress SET ProgressStatus = '2' WHERE ProgressID = 3 UPDATE WF_MainProgress SET ProgressStatus = '5' WHERE ProgressID = 4");
        }

        [Fact]
        public void SearchesDecodeTheCatalog()
        {
            var flow = new WorkFlow();
            // Catalog 0 lists flows 1 and 2 in that order and 100000 reverses them; user 2 gets
            // null rather than an empty list.
            Assert.Equal(new long[] { 1, 2 }, flow.getFlow("1", "0").Select(f => f.Info.FlowID));
            Assert.Equal(new long[] { 2, 1 }, flow.getFlow("1", "100000").Select(f => f.Info.FlowID));
            Assert.Null(flow.getFlow("2", "100000"));
            Assert.Equal("4", flow.countProgress(null, "1", "0"));
            // Catalog 100000 counts three of user 1's four orders and leaves out order 4.
            Assert.Equal("3", flow.countProgress(null, "1", "100000"));
            Assert.Equal("1", flow.countProgress("1", "1", "200000"));
            Assert.Equal("0", flow.countProgress(null, "1", "500000"));
            Exec("INSERT INTO WF_SubTransfer (ProgressID, SubProgressID, FlowID, UserID) VALUES (2, 1, 1, 3)");
            // Once order 2 is transferred to user 3, catalog 400000 counts it for user 3.
            Assert.Equal("1", flow.countProgress(null, "3", "400000"));
            SignIn(2);
            flow.forward("1", "2", "派工");
            // After user 2 forwards order 1, catalog 301001 counts it for user 2 but not for user
            // 1.
            Assert.Equal("1", flow.countProgress(null, "2", "301001"));
            Assert.Equal("0", flow.countProgress(null, "1", "301001"));

            // The extra SQL is appended to the query and uses the alias A.
            var found = flow.findProgress(null, "1", "100000", " AND A.FlowID = 1");
            Assert.Equal(2, found.Rows.Count);
            // Rows carry the flow name and the writer's user name.
            Assert.Equal("报修|张三", found.Rows[0]["FlowName"] + "|" + found.Rows[0]["UserName"]);
            Assert.Empty(flow.findProgress(null, "2", "100000", "").Rows);
        }

        [Fact]
        public void ProgressFiltersDecodeTheCatalog()
        {
            var flow = new WorkFlow();
            Assert.Equal(3, flow.FindProgressDetail(null, "1", "100000", "").Rows.Count);
            Assert.Equal("旧单", flow.FindProgressDetail("1", "1", "200000", "").Rows[0]["Title"]);
            Exec("INSERT INTO WF_SubTransfer (ProgressID, SubProgressID, FlowID, UserID) VALUES (2, 1, 1, 3)");
            Assert.Equal("停电", flow.FindProgressDetail(null, "3", "400000", "").Rows[0]["Title"]);
            Exec("UPDATE WF_SubProgress SET AgentID = 3 WHERE ProgressID = 3 INSERT INTO System_Agent (AgentID, UserID) VALUES (3, 1)");
            // Order 3's step has AgentID 3 and user 3 is agent for user 1, so catalog 500000 lists
            // order 3 for user 3 but not order 1.
            var agentOf1 = flow.FindProgressDetail(null, "3", "500000", "").Rows.Cast<System.Data.DataRow>().Select(r => r["Title"]).ToList();
            Assert.Contains("咨询", agentOf1);
            Assert.DoesNotContain("漏水", agentOf1);
            Exec("INSERT INTO System_Agent (AgentID, UserID) VALUES (3, 2)");
            // Once user 3 is also agent for user 2, order 1 appears too.
            Assert.Contains("漏水", flow.FindProgressDetail(null, "3", "500000", "").Rows.Cast<System.Data.DataRow>().Select(r => r["Title"]));
            SignIn(2);
            flow.forward("1", "2", "派工");
            Assert.Equal("漏水", flow.FindProgressDetail(null, "2", "301001", "").Rows.Cast<System.Data.DataRow>().Single()["Title"]);
            Exec("UPDATE WF_SubProgress SET AgentID = 3 WHERE ProgressID = 1 AND SubProgressID = 2");
            // With AgentID 3 on order 1's step-2 row, catalog 600000 lists the order for user 3.
            Assert.Equal("漏水", flow.FindProgressDetail(null, "3", "600000", "").Rows[0]["Title"]);

            Assert.Equal(2, flow.FindProgressDetailByStyleCatalog("'W'", "1", "100000", " AND 1=1", 0).Rows.Count);
            // A last argument of 1 narrows the two-catalog search to a single row.
            Assert.Single(flow.FindProgressDetailByStyleCatalog("'W','K'", "1", "100000", "", 1).Rows);
            var sums = flow.SumProgress("", "1", "100000");
            // Sums are grouped by flow catalog: two orders on flow 1 and one on flow 2.
            Assert.Equal("维修类:2:1,咨询类:1:2", string.Join(",", sums.Rows.Cast<System.Data.DataRow>().Select(r => r["flowcatalog"] + ":" + r["count"] + ":" + r["flowid"])));
        }

        [Fact]
        public void StepHistoryButtonsFlowsAndMonitors()
        {
            var flow = new WorkFlow();
            var history = flow.findSubProgress("1");
            // The user name comes with the login in parentheses, and the status comes as its name.
            Assert.Equal("受理|张三(zhang)|中止", history.Rows[0]["StepName"] + "|" + history.Rows[0]["UserName"] + "|" + history.Rows[0]["StatusName"]);
            Assert.Equal("派工", flow.findSubProgress("1", "2").Rows[0]["StepName"]);
            // Without filters, every sub-progress row comes back: two for order 1 and one each for
            // orders 2, 3 and 4.
            Assert.Equal(5, flow.findSubProgress(null, null).Rows.Count);

            Exec("UPDATE WF_FlowStep SET ButtonName = '派工单' WHERE StepID = 2");
            Assert.Equal("派工单", flow.findButton("1", "2").Rows[0]["buttonName"]);
            Assert.Empty(flow.findButton("1", "3").Rows);
            Assert.Equal("1", flow.findFlow("11", "1").Rows[0]["FlowID"]);
            Assert.Empty(flow.findFlow("11", "2").Rows);

            Exec("INSERT INTO WF_FlowUser (FlowID, UserID) VALUES (1, 3)");
            // User 3 monitors flow 1 and sees two orders, including finished order 4; without a
            // user, three rows come back.
            Assert.Equal(2, flow.monitorProgress("3", null).Rows.Count);
            Assert.Equal("完成", flow.monitorProgress("3", " AND A.ProgressID = 4").Rows[0]["StatusName"]);
            Assert.Equal(3, flow.monitorProgress(null, null).Rows.Count);
        }

        [Fact]
        public void CreatableFlowsFallBackToTheBusinessUserAndNarrowByPrecinct()
        {
            var flow = new WorkFlow();
            Assert.Equal("1", flow.GetCanCreateFlow(1, "'W'").Rows[0]["flowid"].ToString());
            // User 3 may create nothing until marked as Business, and then sees both flows.
            Assert.Empty(flow.GetCanCreateFlow(3, "'W'").Rows);
            Exec("UPDATE System_Users SET Business = 1 WHERE UserID = 3");
            Assert.Equal(2, flow.GetCanCreateFlow(3, "'W','K'").Rows.Count);

            // Flow 1 moves to precinct 8 while the only CRM_Record precinct is 9, and with a third
            // argument of "1" only flow 2 remains.
            Exec("UPDATE WF_Flow SET PrecinctID = 8 WHERE FlowID = 1 INSERT INTO CRM_Record (PrecinctID) VALUES (9)");
            Assert.Equal(2, flow.GetCanCreateFlow(1, "'W','K'", "").Rows.Count);
            Assert.Equal("2", flow.GetCanCreateFlow(1, "'W','K'", "1").Rows.Cast<System.Data.DataRow>().Single()["flowid"].ToString());
        }

        [Fact]
        public void ActionsHandlersStylesAndGroups()
        {
            var flow = new WorkFlow();
            var actions = flow.GetActionsByFlowIDAndStepID(1, 1);
            Assert.Equal("派单|1|", actions.Rows[0]["ActionName"] + "|" + actions.Rows[0]["StepFlag"] + "|" + actions.Rows[0]["InterfaceID"]);
            // Only the pair "2", "4" returns 1.
            Assert.Equal(1, flow.IsMakeChoiceForOperator("2", "4"));
            Assert.Equal(0, flow.IsMakeChoiceForOperator("2", "1"));
            Assert.Equal(0, flow.IsMakeChoiceForOperator("3", "3"));
            Exec("INSERT INTO WF_StepUser (FlowID, StepID, UserID) VALUES (1, 2, 3)");
            // Bound user IDs are joined with §, and a step with no bound users gives an empty
            // string.
            Assert.Equal("2§3", flow.GetBindUsersByFlowIDAndStepID(1, 2));
            Assert.Equal("", flow.GetBindUsersByFlowIDAndStepID(1, 9));
            Assert.Equal("报修", flow.GetFlowByStyle("W").Rows[0]["FlowName"]);
            Exec("INSERT INTO CRM_HouseInfo (HouseName, ResKind, ParentID) VALUES ('1号楼', 2, 8) INSERT INTO CRM_HouseInfo (HouseName, ResKind, ParentID) VALUES ('1单元', 3, 8)");
            // Of the two children of house 8, only the ResKind 2 one comes back.
            Assert.Equal("1号楼", flow.GetGroupByID("8").Rows.Cast<System.Data.DataRow>().Single()["HouseName"]);
        }
    }
}
