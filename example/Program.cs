using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using System.Web.SessionState;
using COSystemLib;
using WorkFlowLib;

// Defines a small repair flow through WorkFlowLib, takes one work order through it and prints what the library returns.
class Program
{
    static void Main()
    {
        // the host's part: a new database with WorkFlow.sql installed, its users, and a request with a signed-in user
        File.Delete("workflow-example.db");
        Check(DataSource.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WorkFlow.sql")), null).Code);
        Check(DataSource.Execute("INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (1, '张三', 'zhang', 10) "
            + "INSERT INTO System_Users (UserID, UserName, Account, DepartmentID) VALUES (2, '李四', 'li', 10)", null).Code);
        var ctx = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
        SessionStateUtility.AddHttpSessionStateToContext(ctx, new HttpSessionStateContainer("example", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = ctx;
        ctx.Session["UserID"] = 1L;

        // the flow: 受理 (张三) -> 维修 (李四) -> 回访 (张三)
        Check(new WorkFlowBase().add("报修流程", "1", "11", "1", null, null, "1"));
        string flowId = new WorkFlowBase().find(null).Rows[0]["FlowID"].ToString();
        var steps = new WorkFlowStep();
        Check(steps.add(flowId, "受理", "1", null, null, null, null, null, null, "1"));
        Check(steps.add(flowId, "维修", "2", null, null, null, null, null, null, "2"));
        Check(steps.add(flowId, "回访", "2", null, null, null, null, null, null, "3"));
        Check(new BindAction().add(flowId, "1", "1", "派单", "1", "3", "0", "2", "1"));
        Check(new BindAction().add(flowId, "2", "1", "完工", "1", "3", "0", "3", "2"));
        var handlers = new WorkFlowStepUser();
        handlers.batchSet(flowId, "1", new ArrayList { "1" }, new ArrayList { "0" });
        handlers.batchSet(flowId, "2", new ArrayList { "2" }, new ArrayList { "0" });
        handlers.batchSet(flowId, "3", new ArrayList { "1" }, new ArrayList { "0" });
        Console.WriteLine("flow " + flowId + " defined");

        // 张三 starts a work order; its first action hands it to 维修
        var flow = new WorkFlow();
        Console.WriteLine("quickStart: " + flow.quickStart(flowId, "1001", "1", "3号楼漏水"));
        string progressId = new WorkFlowMainProgress().getProgressId(flowId, "1001");

        // 李四 reads it, sees it in his to-do list and forwards it
        ctx.Session["UserID"] = 2L;
        Console.WriteLine("read: " + flow.read(progressId, "2"));
        Print("to-do list of 李四", flow.FindProgressDetail(null, "2", "300002", ""), "ProgressID", "Title", "FlowName", "UserName", "StatusName");
        Console.WriteLine("forward: " + flow.forward(progressId, "2", "已修复"));

        Print("step history", flow.findSubProgress(progressId), "SubProgressID", "StepName", "UserName", "StatusName", "Advice");
        Console.WriteLine("chart:");
        Console.WriteLine(new BindAction().DrarFPP(long.Parse(flowId), long.Parse(progressId), ""));
    }

    static void Check(int code)
    {
        if (code < 0) throw new Exception("the library returned " + code);
    }

    static void Print(string title, DataTable rows, params string[] columns)
    {
        Console.WriteLine(title + ":");
        foreach (DataRow row in rows.Rows)
            Console.WriteLine("  " + string.Join(" | ", Array.ConvertAll(columns, c => row[c].ToString())));
    }
}
