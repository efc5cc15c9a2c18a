/*
 * Tests the service time-set API against a seeded workflow database. It covers adding, editing,
 * paging and deleting time sets and their user links, then listing the overdue services that fall
 * under a time set. A second class covers WorkFlow and WorkFlowStepUser calls: rolling back a
 * step, reminding handlers, searching service details, finding the flows of a service type and
 * choosing handlers by house. Each class seeds the flow in its constructor. Tests change rows
 * through Exec and read them back through Scalar, often joining several columns into one string so
 * that one assertion checks them all.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Xunit;

namespace WorkFlowLib.Tests
{
    public class ServiceTimeSetTests : DbTest
    {
        public ServiceTimeSetTests() { SeedFlow(); }

        /// <summary>
        /// Joins one column's values with commas in row order, so an assertion checks both
        /// membership and order; an empty table gives an empty string.
        /// </summary>
        static string Ids(DataTable dt, string column) { return string.Join(",", dt.Rows.Cast<DataRow>().Select(r => r[column])); }

        [Fact]
        public void TimeSetsAreAddedEditedListedAndDeleted()
        {
            var sets = new ServiceTimeSet();
            // The user list "1, 2," holds a space and a trailing comma, yet the lookup below
            // expects exactly two users, so blank entries are skipped.
            Assert.Equal(100, sets.Add("报修时效", 1, "1, 2,", 3).Code);
            Assert.Equal(100, sets.Add("咨询时效", 2, "3", 5).Code);
            // An empty user list is still accepted with code 100.
            Assert.Equal(100, sets.Add("报修加急", 1, "", 1).Code);
            var got = sets.TimeSetGetById(1);
            Assert.Equal("报修时效|报修", got.Tables[0].Rows[0]["SrTimeName"] + "|" + got.Tables[0].Rows[0]["FlowName"]);
            Assert.Equal("张三,李四", Ids(got.Tables[1], "UserName"));

            // Editing with the list "3" replaces the users rather than adding to them, so only
            // user 3 remains afterwards.
            Assert.Equal(100, sets.TimeSetEditByid(1, "报修时限", 1, "3", 4).Code);
            got = sets.TimeSetGetById(1);
            Assert.Equal("报修时限|4|1", got.Tables[0].Rows[0]["SrTimeName"] + "|" + got.Tables[0].Rows[0]["OverTimeDay"] + "|" + got.Tables[0].Rows[0]["UpdateUserID"]);
            Assert.Equal("3", Ids(got.Tables[1], "UserID"));

            // Paging is zero-based: page 1 of size 2 over three sets holds only ID 3, while the
            // second table still carries the full count of 3.
            var page = sets.ServiceTimeSetList(0, "", 0, 1, 2);
            Assert.Equal("3|3", Ids(page.Tables[0], "ID") + "|" + page.Tables[1].Rows[0][0]);
            // The third argument filters by flow, and sets 1 and 3 are on flow 1; a null name
            // filter works like an empty one.
            Assert.Equal("1,3", Ids(sets.ServiceTimeSetList(0, null, 1, 0, 10).Tables[0], "ID"));
            // The name filter matches part of a name.
            Assert.Equal("3", Ids(sets.ServiceTimeSetList(0, "加急", 0, 0, 10).Tables[0], "ID"));
            // After flow 1 moves into precinct 8, the precinct filter counts the two sets on flow
            // 1, so the filter reaches precinct through each set's flow.
            Exec("UPDATE WF_Flow SET PrecinctID = 8 WHERE FlowID = 1");
            Assert.Equal("2", sets.ServiceTimeSetList(8, "", 0, 0, 10).Tables[1].Rows[0][0].ToString());

            sets.Add("全员", 2, "1,2,3", 2);
            // Set 4 links users 1, 2 and 3, so page 1 of size 2 holds only the third user and the
            // count is 3.
            var users = sets.ServiceTimeSetUserList(4, 1, 2);
            Assert.Equal("王五|3", Ids(users.Tables[0], "UserName") + "|" + users.Tables[1].Rows[0][0]);
            // SetUserDel takes the ID of the link row, not a user ID, so that ID is looked up
            // first.
            Assert.Equal(100, sets.SetUserDel(long.Parse(Scalar("SELECT ID FROM SR_ServiceTimeSetUser WHERE ServiceTimeSetID = 4 AND UserID = 2"))).Code);
            Assert.Equal(100, sets.TimeSetDel(1).Code);
            Assert.Equal("2,3,4|1,3", Scalar("SELECT group_concat(ID) FROM SR_ServiceTimeSet") + "|" + Scalar("SELECT group_concat(UserID) FROM SR_ServiceTimeSetUser WHERE ServiceTimeSetID = 4"));
        }

        [Fact]
        public void OverdueServicesAreListedForTheTimeSetsUsers()
        {
            // Services are dated 5 days or 1 day back so that only the older ones pass the 3-day
            // limit of the set added below.
            string old = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd HH:mm:ss"), recent = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
            Exec(@"INSERT INTO SR_Services (ServicesID, Title, ContactPhone, HouseID, CustomerRoomID, ServiceState, Soures, ServiceTypeID, CreateDate) VALUES (50, '漏水', '139', 8, 81, 1, 2, 7, '" + old + @"')
INSERT INTO SR_Services (ServicesID, Title, ContactPhone, HouseID, CustomerRoomID, ServiceState, Soures, ServiceTypeID, CreateDate) VALUES (51, '停电', '138', 9, 91, 2, 1, 7, '" + old + @"')
INSERT INTO SR_Services (ServicesID, Title, ContactPhone, HouseID, CustomerRoomID, ServiceState, Soures, ServiceTypeID, CreateDate) VALUES (52, '新单', '137', 8, 81, 1, 2, 7, '" + recent + @"')
INSERT INTO SR_Services (ServicesID, Title, ContactPhone, HouseID, CustomerRoomID, ServiceState, Soures, ServiceTypeID, CreateDate) VALUES (53, '已完', '136', 8, 81, 1, 2, 7, '" + old + "')");
            var flow = new WorkFlow();
            foreach (var id in new[] { "50", "51", "52", "53" }) flow.start("1", id, "1", "单" + id);
            // Work order 53 gets ProgressStatus 9 and drops out of the overdue list.
            Exec("UPDATE WF_MainProgress SET ProgressStatus = '9' WHERE BusinessID = 53");
            var sets = new ServiceTimeSet();
            sets.Add("报修时效", 1, "1", 3);

            // With no filters, services 50 and 51 are old and open, 52 is only a day old and 53 is
            // finished, which leaves two rows and a count of 2.
            var list = sets.SRserviceTimeSetList(0, "", "", 0, 0, "", "", 0, "", 0, 0, 10);
            Assert.Equal("50,51|2", Ids(list.Tables[0], "ServicesID") + "|" + list.Tables[1].Rows[0][0]);
            // Filtering on 9 keeps only 51, the service with HouseID 9.
            Assert.Equal("51", Ids(sets.SRserviceTimeSetList(9, "", "", 0, 0, "", "", 0, "", 0, 0, 10).Tables[0], "ServicesID"));
            // Every filter at once, including a date range from the old date to today and part of
            // the title, still matches service 50.
            Assert.Equal("50", Ids(sets.SRserviceTimeSetList(0, "50", "139", 81, 1, old.Substring(0, 10), DateTime.Now.ToString("yyyy-MM-dd"), 2, "漏", 7, 0, 10).Tables[0], "ServicesID"));
            Assert.Equal("51", Ids(sets.SRserviceTimeSetList(0, "", "", 0, 0, "", "", 0, "", 0, 1, 1).Tables[0], "ServicesID"));
            // User 2 is in no time set, so nothing is listed for them.
            SignIn(2);
            Assert.Empty(sets.SRserviceTimeSetList(0, "", "", 0, 0, "", "", 0, "", 0, 0, 10).Tables[0].Rows);
        }
    }

    public class ProcedureBackedTests : DbTest
    {
        public ProcedureBackedTests() { SeedFlow(); }

        [Fact]
        public void OnlyTheCurrentHandlerTakesTheWorkOrderBack()
        {
            var flow = new WorkFlow();
            flow.quickStart("1", "50", "1", "漏水");
            SignIn(2);
            // quickStart left the order at step 2 with user 2 as handler, and user 2 saves it
            // without moving it on.
            flow.save("1", "2", "看过");
            SignIn(3);
            var refused = flow.doBackFlowProgress(1);
            // User 3 is refused with code -1, and the sub-progress count is still 2, so nothing
            // was written.
            Assert.Equal("-1|您不是当前处理人不能回退！|2", refused.Code + "|" + refused.Summary + "|" + Scalar("SELECT COUNT(*) FROM WF_SubProgress"));
            SignIn(2);
            Assert.True(flow.doBackFlowProgress(1).Code > 0);
            // The rollback closes step 2 with status 3 and opens a new step-1 row for user 1, the
            // writer, with status 0.
            Assert.Equal("1:5:1,2:3:2,1:0:1", Scalar("SELECT group_concat(StepID || ':' || OperatorStatus || ':' || UserID) FROM WF_SubProgress"));
            Assert.Equal("1", Scalar("SELECT CurrentStep FROM WF_MainProgress"));
            Assert.Equal("事务1进行了回退操作。", Scalar("SELECT Content FROM System_OperationLog WHERE UserID = 2 ORDER BY ID DESC LIMIT 1"));
        }

        [Fact]
        public void HandlersAreRemindedAndTheOnlyHandlerAccepts()
        {
            // Parameter 60203006 set for value ID 2 makes quickStart write one operator log row
            // for the step-2 handler.
            Exec("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (60203006, '2', '0')");
            var flow = new WorkFlow();
            flow.quickStart("1", "50", "1", "漏水");
            Assert.Equal("1|2|接单", Scalar("SELECT ProgressID || '|' || UserID || '|' || Content FROM SR_OperatorLog"));
            Assert.Equal("2:漏水", Scalar("SELECT group_concat(ToUserID || ':' || Content) FROM System_TimeMessage"));
            Exec("INSERT INTO WF_ProgressUser (ProgressID, FlowID, StepID, SubProgressID, UserID) VALUES (1, 1, 2, 2, 3)");
            // With user 3 added as a second step-2 handler, SetMessageAdd sends one reminder to
            // each handler, which gives messages for users 2, 2 and 3.
            flow.SetMessageAdd(1);
            Assert.Equal("2,2,3", Scalar("SELECT group_concat(ToUserID) FROM (SELECT ToUserID FROM System_TimeMessage ORDER BY ToUserID)"));
            // With two handlers in the list, no further operator log row is written.
            flow.WF_ProgressUserInsert(1, 1, 2, "2,3");
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM SR_OperatorLog"));
        }

        [Fact]
        public void ServiceDetailsJoinTheServiceRows()
        {
            Exec(@"INSERT INTO SR_Services (ServicesID, Title, CreateDate) VALUES (51, '停电', '2026-01-01')
INSERT INTO SR_Services (ServicesID, Title, CreateDate) VALUES (50, '漏水', '2026-01-02')");
            var flow = new WorkFlow();
            flow.start("1", "51", "1", "停电");
            flow.start("1", "50", "1", "漏水");
            // Service 51 started first and has ProgressID 1, and 50 has ProgressID 2, so the
            // BeginDate built from ProgressID makes 50's work order the later one.
            Exec("UPDATE WF_MainProgress SET BeginDate = '2026-01-0' || ProgressID");
            var rows = flow.FindServiceDetailByStyleCatalog("'W'", "1", "100000", "", 0);
            Assert.Equal("50,51", string.Join(",", rows.Rows.Cast<DataRow>().Select(r => r["ServicesID"])));
            Exec("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (60200018, '1', '1')");
            // After parameter 60200018 is inserted, a last argument of 1 leaves only service 51.
            rows = flow.FindServiceDetailByStyleCatalog("'W'", "1", "100000", "", 1);
            Assert.Equal("51|停电", rows.Rows.Cast<DataRow>().Single()["ServicesID"] + "|" + rows.Rows[0]["Title"]);
            // The extra condition is appended as SQL that refers to the service table by the alias
            // F.
            Assert.Equal("50", flow.FindServiceDetailByStyleCatalog("'W'", "1", "100000", " AND F.Title = '漏水'", 0, new Hashtable()).Rows.Cast<DataRow>().Single()["ServicesID"].ToString());
            Assert.Empty(flow.FindServiceDetailByStyleCatalog("'W'", "2", "100000", "", 0).Rows);
        }

        [Fact]
        public void FlowsOfAServiceTypeAreThoseInUse()
        {
            // Service type 7 is tied to flow 1 and to flow 2, whose IsUsing is 0, and only flow 1
            // comes back.
            Exec(@"INSERT INTO WF_Flow (FlowID, FlowName, IsUsing) VALUES (2, '停用', 0)
INSERT INTO SR_ServiceType (ServiceTypeID, ServiceTypeName, FlowID) VALUES (7, '维修', 1)
INSERT INTO SR_ServiceType (ServiceTypeID, ServiceTypeName, FlowID) VALUES (7, '维修', 2)");
            var flows = new WorkFlow().GetFlowByserviceTypeId(7);
            Assert.Equal("报修", flows.Rows.Cast<DataRow>().Single()["FlowName"]);
        }

        [Fact]
        public void BindHouseUserTakesTheRoomThenThePrecinctHandlers()
        {
            // User 3 is bound to step 2, operates room 81 and has 4 waiting jobs, while user 2
            // operates house 8.
            Exec(@"INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 2, 3, 0)
INSERT INTO CRM_OperatorHouse (OperatorCode, HouseID) VALUES (3, 81)
INSERT INTO CRM_OperatorHouse (OperatorCode, HouseID) VALUES (2, 8)
INSERT INTO SR_UserWorkload_Summary (UserID, WaitProcessCount) VALUES (3, 4)");
            var users = new WorkFlowStepUser();
            // The room's operator is chosen ahead of the house operator and comes with their
            // WaitProcessCount.
            var room = users.BindHouseUser("8", "81", "1", "2");
            Assert.Equal("王五|4", room.Rows.Cast<DataRow>().Single()["UserName"] + "|" + room.Rows[0]["WaitProcessCount"]);
            // Room 82 has no operator, so the house-8 operator, user 2, is returned.
            Assert.Equal("李四", users.BindHouseUser("8", "82", "1", "2").Rows.Cast<DataRow>().Single()["UserName"]);
            // House 9 has no operator either, and two users come back.
            Assert.Equal(2, users.BindHouseUser("9", "0", "1", "2").Rows.Count);
            Exec("INSERT INTO System_ParamValue (ParamTypeID, ParamValueID, ParamValue) VALUES (60203006, '12', '1')");
            Assert.Equal("李四", users.BindHouseUser("9", "81", "1", "2").Rows.Cast<DataRow>().Single()["UserName"]);
        }
    }
}
