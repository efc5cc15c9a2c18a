/*
 * Tests for flow definitions, steps and jumps: adding and numbering, partial updates, copying,
 * guarded disable and delete, lookups and list binding. Ids passed as long are the row ID column,
 * while strings are usually FlowID or StepID or a raw where-clause fragment. Null arguments to an
 * update leave those columns as they were, which the joined-column assertions check after several
 * updates in a row.
 */
using System;
using System.Web.UI.WebControls;
using Xunit;

namespace WorkFlowLib.Tests
{
    public class FlowTests : DbTest
    {
        /// <summary>
        /// The row ID differs from FlowID, and the long overloads of update, delete and CopyFlow
        /// take it.
        /// </summary>
        static string FlowRowId(int flowId) { return Scalar("SELECT ID FROM WF_Flow WHERE FlowID = " + flowId); }

        [Fact]
        public void AddNumbersFlowsAndEachUpdateChangesItsColumns()
        {
            var flows = new WorkFlowBase();
            // Flows get FlowID 1 and 2 in insert order, so the first flow created becomes flow 1.
            Assert.Equal(100, flows.add("报修", "1", "11", "5", null, "HR$YC", "1"));
            Assert.Equal(100, flows.add("投诉", "1", "11", "5", "s", null, "0", "10", "3", "A", "1", "0", 7, 0));
            Assert.Equal("投诉", Scalar("SELECT FlowName FROM WF_Flow WHERE FlowID = 2"));
            long id1 = long.Parse(FlowRowId(1)), id2 = long.Parse(FlowRowId(2));

            Assert.Equal(100, flows.update("报修单", null, null, null, null, null, id1));
            // A string last argument is a where clause, so only flow 2's FlowType becomes "2".
            Assert.Equal(100, flows.update(null, "2", null, null, null, null, "FlowID=2"));
            // This two-argument update sets flow 1's BeginNum to 100.
            Assert.Equal(100, flows.update("100", "1"));
            // Here "5" lands in RemindDays, and 8 and 9 in PrecinctID and GroupHouseId, while
            // FlowType keeps the "2" set earlier because its argument is null.
            Assert.Equal(100, flows.update("投诉单", null, null, null, null, null, null, null, "5", "B", null, 8, 9, id2));
            Assert.Equal("报修单|1|100", Scalar("SELECT FlowName || '|' || FlowType || '|' || BeginNum FROM WF_Flow WHERE FlowID = 1"));
            Assert.Equal("投诉单|2|8|9|5", Scalar("SELECT FlowName || '|' || FlowType || '|' || PrecinctID || '|' || GroupHouseId || '|' || RemindDays FROM WF_Flow WHERE FlowID = 2"));

            Assert.Single(flows.find("1").Rows);
            // An empty FlowID and a null FlowID both drop the filter.
            Assert.Equal(2, flows.find("").Rows.Count);
            Assert.Equal(100, flows.delete("FlowID=2"));
            Assert.Single(flows.find(null).Rows);
        }

        [Fact]
        public void CopyFlowCopiesStepsActionsToolsAndMonitors()
        {
            SeedFlow();
            // One tool and one monitor user are added so the copy has every child table to copy.
            Exec("INSERT INTO WF_AffixTool (FlowID, StepID, ToolID) VALUES (1, 1, 'T1') INSERT INTO WF_FlowUser (FlowID, UserID) VALUES (1, 2)");
            Assert.Equal(100, new WorkFlowBase().CopyFlow(long.Parse(FlowRowId(1))));
            // The copy takes the next FlowID, 2, and a suffix on the name.
            Assert.Equal("报修[复制]", Scalar("SELECT FlowName FROM WF_Flow WHERE FlowID = 2"));
            // Three steps, two actions, one tool and one monitor are copied to flow 2.
            Assert.Equal("3|2|1|1", Scalar(@"SELECT (SELECT COUNT(*) FROM WF_FlowStep WHERE FlowID = 2) || '|' || (SELECT COUNT(*) FROM WF_StepAction WHERE FlowID = 2)
 || '|' || (SELECT COUNT(*) FROM WF_AffixTool WHERE FlowID = 2) || '|' || (SELECT COUNT(*) FROM WF_FlowUser WHERE FlowID = 2)"));
        }

        [Fact]
        public void DisablingIsRefusedWhileServiceTypesUseTheFlow()
        {
            SeedFlow();
            long id = long.Parse(FlowRowId(1));
            Exec("INSERT INTO SR_ServiceType (ServiceTypeName, FlowID) VALUES ('维修', 1) INSERT INTO SR_ServiceType (ServiceTypeName, FlowID) VALUES ('投诉', 1)");
            var flows = new WorkFlowBase();
            // A disable request is refused with code 0 while any service type points at the flow,
            // and the summary lists their names joined by the Chinese list comma.
            var rc = flows.ChangeStatus(id, 1);
            Assert.Equal(0, rc.Code);
            Assert.Equal("事务分类【维修、投诉】关联了该流程！", rc.Summary);
            Assert.Equal("1", Scalar("SELECT IsUsing FROM WF_Flow"));

            Exec("DELETE FROM SR_ServiceType");
            // Argument 1 sets IsUsing to "0" and argument 0 sets it back to "1".
            Assert.Equal(100, flows.ChangeStatus(id, 1).Code);
            Assert.Equal("0", Scalar("SELECT IsUsing FROM WF_Flow"));
            Assert.Equal(100, flows.ChangeStatus(id, 0).Code);
            Assert.Equal("1", Scalar("SELECT IsUsing FROM WF_Flow"));
        }

        [Fact]
        public void DeleteIsRefusedWhileAWorkOrderUsesTheFlow()
        {
            SeedFlow();
            long id = long.Parse(FlowRowId(1));
            Exec("INSERT INTO WF_AffixTool (FlowID, StepID, ToolID) VALUES (1, 1, 'T1') INSERT INTO WF_FlowUser (FlowID, UserID) VALUES (1, 2)");
            Exec("INSERT INTO WF_MainProgress (ProgressID, FlowID) VALUES (1, 1)");
            var flows = new WorkFlowBase();
            // A work order on the flow makes delete return 0 and leave the flow in place.
            Assert.Equal(0, flows.delete(id));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM WF_Flow"));

            Exec("DELETE FROM WF_MainProgress");
            Assert.Equal(100, flows.delete(id));
            // Deleting the flow also removes its steps, actions, step users, tools and monitors,
            // so the sum of counts is 0.
            Assert.Equal("0", Scalar(@"SELECT (SELECT COUNT(*) FROM WF_Flow) + (SELECT COUNT(*) FROM WF_FlowStep) + (SELECT COUNT(*) FROM WF_StepAction)
 + (SELECT COUNT(*) FROM WF_StepUser) + (SELECT COUNT(*) FROM WF_AffixTool) + (SELECT COUNT(*) FROM WF_FlowUser)"));
        }

        [Fact]
        public void QueriesNameTheStyleCatalogAndTitle()
        {
            SeedFlow();
            var flows = new WorkFlowBase();
            // The fragment is appended to a query where the flow table has alias A, so it has to
            // start with AND.
            Assert.Equal("维修单", flows.findFlow(" AND A.FlowID = 1").Rows[0]["StyleName"]);
            var all = flows.findAll(null);
            Assert.Equal("维修类", all.Rows[0]["FlowCatalogName"]);
            // No WF_FlowUser rows exist, so the monitor count shows as zero in brackets.
            Assert.Equal("绑定[0]", all.Rows[0]["UserCount"]);
            // The overload without arguments returns a code and fills Datatable instead of
            // returning the table.
            Assert.Equal(100, flows.findAll());
            Assert.Equal("维修单", flows.Datatable.Rows[0]["StyleName"]);
            // Flow 1 uses style 5, whose ContentID is 12.
            Assert.Equal("12", flows.getStyleContent("1"));
            Assert.Equal("投诉", flows.getflowTitle("8"));
            // The long overload goes from flow 1 through its style's catalog 'W' to that catalog's
            // table name.
            Assert.Equal("维修", flows.getflowTitle(1));
            // A flow id with no row throws a plain Exception carrying this message.
            Assert.Equal("查询工作流信息失败！", Assert.Throws<Exception>(() => flows.getflowTitle(9)).Message);
            Assert.Equal(3, flows.getSteps("1").Datatable.Rows.Count);
        }

        [Fact]
        public void BindWorkFlowListsTheFlowsTheUserMayCreate()
        {
            SeedFlow();
            var flows = new WorkFlowBase();
            var list = new DropDownList();
            // The flows open to user 1, bound to begin step 1 of flow 1, come first, followed by a
            // placeholder item with value "0" that is selected when no value is passed.
            flows.BindWorkFlow(list, "W", null);
            Assert.Equal(new[] { "报修", "---请选择---" }, new[] { list.Items[0].Text, list.Items[1].Text });
            Assert.Equal("0", list.SelectedValue);
            flows.BindWorkFlow(list, "W", "1");
            Assert.Equal("1", list.SelectedValue);
            var radios = new RadioButtonList();
            flows.BindWorkFlow(radios, "W", null);
            // A radio list with no value passed selects the first flow.
            Assert.Equal("1", radios.SelectedValue);

            // User 2 is bound only to step 2, not to a begin step, so no flow is listed.
            SignIn(2);
            flows.BindWorkFlow(radios, "W", null);
            Assert.Empty(radios.Items);
        }
    }

    public class StepAndJumpTests : DbTest
    {
        [Fact]
        public void StepsAreNumberedWithinTheirFlowAndFoundWithCounts()
        {
            SeedFlow();
            var steps = new WorkFlowStep();
            // StepID is numbered within each flow, so the first step of flow 2 gets 1.
            Assert.Equal(100, steps.add("2", "开始", "1", null, null, null, null, "", null, "1"));
            // In flow 1 the new step follows the seeded steps 1 to 3 and gets StepID 4.
            Assert.Equal(100, steps.add("1", "回访", "2", "1", "3", "0", "s", "P4", "1", "4"));
            Assert.Equal("1|4", Scalar("SELECT (SELECT StepID FROM WF_FlowStep WHERE FlowID = 2) || '|' || (SELECT StepID FROM WF_FlowStep WHERE StepName = '回访')"));

            Assert.Equal(100, steps.find("1"));
            var first = steps.Datatable.Rows[0];
            // Step 1's binding, jump and action counts come back formatted as text with the count
            // in brackets.
            Assert.Equal("受理|开始|绑定[1]|后续[1]|绑定[1]", string.Join("|", first["StepName"], first["stepFlagName"], first["UserCount"], first["JumpCount"], first["ActionCount"]));

            long id = long.Parse(Scalar("SELECT ID FROM WF_FlowStep WHERE StepName = '回访'"));
            // Null arguments keep their columns, so only the name, WakeStatus and InterfaceID
            // change.
            Assert.Equal(100, steps.update("回访2", null, "0", null, null, null, "P5", null, id, null));
            Assert.Equal("回访2|0|P5", Scalar("SELECT StepName || '|' || WakeStatus || '|' || InterfaceID FROM WF_FlowStep WHERE ID = " + id));
            Assert.Equal("1", steps.findStatus("1", "2"));
            Assert.Single(steps.findStepAction("1", "1").Rows);
            // findPanel returns the step's InterfaceID, which is "P1" on step 1.
            Assert.Equal("P1", steps.findPanel("1", "1"));
            // The four steps of flow 1 are counted now that step 4 exists.
            Assert.Equal(4, steps.findFlowPanel(1).Rows.Count);
            Assert.Equal(100, steps.delete(id));
            // The string overload deletes by where clause, removing flow 2's only step and leaving
            // the three seeded ones.
            Assert.Equal(100, steps.delete("FlowID=2"));
            Assert.Equal("3", Scalar("SELECT COUNT(*) FROM WF_FlowStep"));
        }

        [Fact]
        public void JumpsCarryTheirConditionCodeAndStepNames()
        {
            SeedFlow();
            var jumps = new WorkFlowJump();
            Assert.Equal(100, jumps.add("1", "1", "2"));
            // The condition code is built from flow 1, step 1 and target step 2.
            Assert.Equal("J_F1S1T2", Scalar("SELECT ConditionCode FROM WF_FlowJump"));
            var found = new WorkFlowStep().getJumps("1", "1").Datatable;
            Assert.Equal("受理|派工", found.Rows[0]["stepname"] + "|" + found.Rows[0]["tostepname"]);

            long id = long.Parse(Scalar("SELECT ID FROM WF_FlowJump"));
            // The long overload changes only ToStepID and leaves ConditionCode as it was.
            Assert.Equal(100, jumps.update("3", id));
            Assert.Equal("3", Scalar("SELECT ToStepID FROM WF_FlowJump"));
            // getConditionCode gives the same code for the same triple, so restoring target step 2
            // restores its code.
            Assert.Equal(100, jumps.update("2", jumps.getConditionCode("1", "1", "2"), "ID=" + id));
            Assert.Equal("2|J_F1S1T2", Scalar("SELECT ToStepID || '|' || ConditionCode FROM WF_FlowJump"));

            Exec("INSERT INTO System_Condition (ConditionCode) VALUES ('J_F1S1T2')");
            Assert.Single(jumps.getConditions("J_F1S1T2").Datatable.Rows);
            // A where clause that matches no jump still returns 100.
            Assert.Equal(100, jumps.delete("StepID=9"));
            Assert.Equal(100, jumps.delete(id));
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM WF_FlowJump"));
        }
    }
}
