/*
 * Tests for flow monitor users, step tools, the tool catalog, catalog URLs and form styles, each
 * run on a fresh database without the SeedFlow data unless a test inserts its own rows. The string
 * counts and the DataTables returned are checked against the rows each test adds. CatalogUrlTests
 * seeds catalogs, a style, a flow and service levels in its constructor, and each of its tests
 * gets its own fixture instance.
 */
using System.Collections;
using System.Web.UI.WebControls;
using Xunit;

namespace WorkFlowLib.Tests
{
    public class FlowMonitorTests : DbTest
    {
        [Fact]
        public void BatchSetReplacesMonitorsFindAndDelete()
        {
            var users = new WorkFlowUser();
            // This first set is replaced by the next call, so user 3 no longer counts.
            users.batchSet("7", new ArrayList { "3" });
            // The empty id in the list is skipped, so the message reports two users set.
            Assert.Equal(100, users.batchSet("7", new ArrayList { "1", "", "2" }));
            Assert.Contains("成功设置2个人员!", Response.ToString());
            Assert.Equal(100, users.find("7"));
            Assert.Equal(2, users.Datatable.Rows.Count);
            // The monitors come back in user id order, user 1 then user 2.
            Assert.Equal("张三", users.Datatable.Rows[0]["UserName"]);
            Assert.Equal("李四", users.Datatable.Rows[1]["UserName"]);
            Assert.Equal(100, users.DeleteUser(7, 1).Code);
            Assert.Equal("2", Scalar("SELECT UserID FROM WF_FlowUser"));
        }
    }

    public class AffixToolTests : DbTest
    {
        [Fact]
        public void AddUpdateFindCountDelete()
        {
            var tools = new AffixTool();
            // Flow 1 gets tools T1 and T2 on steps 1 and 2, and flow 2 gets T1 on step 1.
            Assert.Equal(100, tools.add("1", "1", "T1", "打印", "1", "print.aspx", "1", null, null, null, null, null, null));
            Assert.Equal(100, tools.add("1", "2", "T2", "附件", "1", "file.aspx", "1", "m", "s", "a", null, null, null));
            Assert.Equal(100, tools.add("2", "1", "T1", "打印", "1", "print.aspx", "1", null, null, null, null, null, null));
            // count returns a string, and each null argument drops that filter.
            Assert.Equal("3", tools.count(null, null, null));
            Assert.Equal("2", tools.count("1", null, null));
            Assert.Equal("1", tools.count("1", "2", "T2"));
            // Tool T1 is matched across both flows when flow and step are null.
            Assert.Equal(2, tools.find(null, null, "T1").Rows.Count);
            Assert.Equal(1, tools.find("1", "1", null).Rows.Count);
            Assert.Equal(3, tools.findtool(null, null).Rows.Count);
            Assert.Equal(1, tools.findtool("2", "1").Rows.Count);

            string id = tools.find("1", "2", null).Rows[0]["ID"].ToString();
            // Message is passed as null, so it keeps the "m" stored by the add.
            Assert.Equal(100, tools.update("T9", "导出", "2", "export.aspx", "0", null, null, null, null, null, null, id));
            var row = tools.find("1", "2", null).Rows[0];
            Assert.Equal("T9", row["ToolID"]);
            Assert.Equal("m", row["Message"]);
            Assert.Equal(100, tools.delete(id));
            Assert.Equal("2", tools.count(null, null, null));
        }

        [Fact]
        public void AffixCatalogFindsAll()
        {
            Exec("INSERT INTO WF_AffixCatalog (ToolID, ToolName) VALUES ('T1', '打印') INSERT INTO WF_AffixCatalog (ToolID, ToolName) VALUES ('T2', '附件')");
            Assert.Equal(2, new AffixCatalog().find().Rows.Count);
        }
    }

    public class CatalogUrlTests : DbTest
    {
        public CatalogUrlTests()
        {
            // The last line adds two service-level rows for style catalog 'W', which later give
            // its count C of 2.
            Exec(@"INSERT INTO WF_CatalogUrl (StyleCatalog, TableName, DBTableName, Url) VALUES ('W', '维修', 'SR_Services', 'w.aspx')
INSERT INTO WF_CatalogUrl (StyleCatalog, TableName, DBTableName, Url) VALUES ('K', '咨询', 'SR_Services', 'k.aspx')
INSERT INTO WF_CatalogUrl (StyleCatalog, TableName, DBTableName, Url) VALUES ('8', '公文', 'WF_Document', 'd.aspx')
INSERT INTO System_Style (StyleID, StyleName, StyleCatalog) VALUES (5, '维修单', 'W')
INSERT INTO WF_Flow (FlowID, FlowName, FlowCatalog, StyleID) VALUES (3, '维修流程', '11', 5)
INSERT INTO SR_ServiceLevel (StyleID) VALUES ('W') INSERT INTO SR_ServiceLevel (StyleID) VALUES ('W')");
        }

        [Fact]
        public void FindsByFlowCatalogAndTable()
        {
            var urls = new CatalogUrl();
            Assert.Equal(3, urls.find().Rows.Count);
            // Flow catalog '11' belongs to flow 3, whose style 5 is in catalog 'W', so W's URL is
            // returned; '12' matches no flow.
            Assert.Equal("w.aspx", urls.findCode("11").Rows[0]["Url"]);
            Assert.Empty(urls.findCode("12").Rows);
            // The argument is a FlowID: flow 3 leads to style 5 and catalog 'W'.
            Assert.Equal("W", urls.findCatalog1("3").Rows[0]["StyleCatalog"]);
            Assert.Equal(3, urls.findCatalog(null).Rows.Count);
            var services = urls.findCatalog("SR_Services");
            // Only catalogs stored against SR_Services come back, ordered K before W.
            Assert.Equal(new object[] { "K", "W" }, new[] { services.Rows[0]["StyleCatalog"], services.Rows[1]["StyleCatalog"] });
            Assert.Equal("2", services.Rows[1]["C"].ToString());
        }

        [Fact]
        public void BandCatalogSelectsTheValueOrTheFirstItem()
        {
            var list = new DropDownList();
            // The list gets the two items K and W, selects the given value, and writes all item
            // values, comma-separated, into the value attribute.
            new CatalogUrl().BandCatalog(list, "W");
            Assert.Equal(2, list.Items.Count);
            Assert.Equal("W", list.SelectedValue);
            Assert.Equal("K,W", list.Attributes["value"]);
            // A value that is not in the list selects the first item instead.
            new CatalogUrl().BandCatalog(list, "X");
            Assert.Equal("K", list.SelectedValue);
        }
    }

    public class SystemStyleTests : DbTest
    {
        [Fact]
        public void AddUpdateFindDelete()
        {
            var styles = new SystemStyle();
            Assert.Equal(100, styles.add("维修单", "备注", "12", "W"));
            Assert.Equal(100, styles.add("咨询单", "", "", "K"));
            // StyleID is assigned in insert order, so the second style gets 2.
            Assert.Equal("2", Scalar("SELECT StyleID FROM System_Style WHERE StyleName = '咨询单'"));
            Assert.Equal(100, styles.findAll());
            Assert.Equal(2, styles.Datatable.Rows.Count);
            Assert.Equal(100, styles.findByContentId("12"));
            Assert.Equal("维修单", styles.Datatable.Rows[0]["StyleName"]);
            // An empty content id returns 100 with no rows.
            Assert.Equal(100, styles.findByContentId(""));
            Assert.Empty(styles.Datatable.Rows);

            long id = long.Parse(Scalar("SELECT ID FROM System_Style WHERE StyleID = 2"));
            Assert.Equal(100, styles.update("咨询", "r", "13", "K", id));
            Assert.Equal("13", Scalar("SELECT ContentID FROM System_Style WHERE ID = " + id));
            // Flow 4 uses style 2, which leads to its catalog 'K'.
            Exec("INSERT INTO WF_Flow (FlowID, StyleID) VALUES (4, 2)");
            Assert.Equal("K", styles.GetStyleCatalog("4"));
            Assert.Equal(100, styles.delete(id));
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM System_Style"));
        }
    }
}
