// Stand-in for COSystemLib's flow engine: entities mapped to their tables, the object factory, and the
// Flow, Step, Action, Progress and Activity that the library starts and moves work orders with.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using COSystemLib.Ado;
using COSystemLib.Base;
using COSystemLib.Entities;
using COSystemLib.Entities.Workflow;

namespace COSystemLib.Entities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name;
        public TableAttribute(string name) { Name = name; }
    }

    public class EInformation { }
}

namespace COSystemLib.Entities.Workflow
{
    [Table("WF_Flow")]
    public class EFlow
    {
        public long ID { get; set; }
        public long FlowID { get; set; }
        public string FlowName { get; set; }
        public string FlowCatalog { get; set; }
    }

    [Table("WF_FlowStep")]
    public class EFlowStep
    {
        public long ID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public string StepName { get; set; }
        public string StepFlag { get; set; }
    }

    [Table("WF_StepAction")]
    public class EStepAction
    {
        public long ID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public long ActionID { get; set; }
        public string ActionName { get; set; }
        public string ActionFlag { get; set; }
        public long JumpStep { get; set; }
    }

    [Table("WF_MainProgress")]
    public class EMainProgress
    {
        public long ID { get; set; }
        public long ProgressID { get; set; }
        public long FlowID { get; set; }
        public long BusinessID { get; set; }
        public string Title { get; set; }
        public long Writer { get; set; }
        public int ProgressStatus { get; set; }
        public long CurrentStep { get; set; }
        public string BeginDate { get; set; }
        public string EndDate { get; set; }
    }

    [Table("WF_SubProgress")]
    public class ESubProgress
    {
        public long ID { get; set; }
        public long ProgressID { get; set; }
        public long SubProgressID { get; set; }
        public long FlowID { get; set; }
        public long StepID { get; set; }
        public long UserID { get; set; }
        public int OperatorStatus { get; set; }
        public DateTime StartDate { get; set; }
        public string DealDate { get; set; }
        public string Advice { get; set; }
    }
}

namespace COSystemLib.Business.Faces
{
    public class Runtime
    {
        static readonly ObjectFactory factory = new ObjectFactory();
        public static ObjectFactory GetFactory() { return factory; }
    }

    // an entity maps to its table, columns to properties by name
    public class ObjectFactory
    {
        public ArrayList GetObjectSet(Type type, string condition)
        {
            return GetObjectSet(type, condition, null);
        }

        public ArrayList GetObjectSet(Type type, string condition, string sort)
        {
            string sql = "SELECT * FROM " + Table(type) + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition)
                + (string.IsNullOrEmpty(sort) ? "" : " ORDER BY " + sort);
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, null, dt);
            if (rc.Code < 0) throw new DataException(rc.Summary);
            ArrayList list = new ArrayList();
            foreach (DataRow row in dt.Rows)
            {
                object entity = Activator.CreateInstance(type);
                foreach (PropertyInfo p in type.GetProperties())
                    if (dt.Columns.Contains(p.Name) && !(row[p.Name] is DBNull))
                        p.SetValue(entity, To(p.PropertyType, row[p.Name]), null);
                list.Add(entity);
            }
            return list;
        }

        public object GetObject(Type type, string condition)
        {
            return GetObject(type, condition, null);
        }

        public object GetObject(Type type, string condition, string sort)
        {
            ArrayList list = GetObjectSet(type, condition, sort);
            return list.Count > 0 ? list[0] : null;
        }

        static object To(Type type, object value)
        {
            if (type == typeof(DateTime)) return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            return Convert.ChangeType(PublicFuction.CNullToInt64(value), type);
        }

        internal static string Table(Type type)
        {
            return ((TableAttribute)type.GetCustomAttributes(typeof(TableAttribute), false)[0]).Name;
        }

        // inserts the entity (its ID then read back) or updates its row by ID
        internal void Save(object entity)
        {
            Type type = entity.GetType();
            PropertyInfo id = type.GetProperty("ID");
            ParameterList pl = new ParameterList();
            string columns = "", values = "", sets = "";
            foreach (PropertyInfo p in type.GetProperties())
            {
                if (p.Name == "ID") continue;
                object v = p.GetValue(entity, null);
                if (v is DateTime) v = (DateTime)v == default(DateTime) ? null : PublicFuction.CDateToStr((DateTime)v);
                pl.addParameter("@" + p.Name, v is string || v == null ? SqlDbType.VarChar : SqlDbType.BigInt, 0, v);
                columns += (columns == "" ? "" : ",") + p.Name;
                values += (values == "" ? "" : ",") + "@" + p.Name;
                sets += (sets == "" ? "" : ",") + p.Name + "=@" + p.Name;
            }
            long key = (long)id.GetValue(entity, null);
            string sql = key == 0
                ? "INSERT INTO " + Table(type) + " (" + columns + ") VALUES (" + values + ") SELECT @@IDENTITY"
                : "UPDATE " + Table(type) + " SET " + sets + " WHERE ID = " + key;
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.Query(sql, pl, dt);
            if (rc.Code < 0) throw new DataException(rc.Summary);
            if (key == 0) id.SetValue(entity, PublicFuction.CNullToInt64(dt.Rows[0][0]), null);
        }

        internal long Max(string column, string table, string condition)
        {
            DataTable dt = new DataTable();
            DataSource.Query("SELECT ISNULL(MAX(" + column + "),0) FROM " + table + " WHERE " + condition, null, dt);
            return dt.Rows.Count > 0 ? PublicFuction.CNullToInt64(dt.Rows[0][0]) : 0;
        }
    }
}

namespace COSystemLib.Business.Workflow
{
    using COSystemLib.Business.Faces;

    public class Flow
    {
        public EFlow Info;
        public Flow(EFlow info) { Info = info; }

        // the flow's step with StepFlag '1'
        public Step BeginStep
        {
            get
            {
                EFlowStep step = Runtime.GetFactory().GetObject(typeof(EFlowStep), "FlowID=" + Info.FlowID + " AND StepFlag='1'", "StepID") as EFlowStep;
                return step == null ? null : new Step(step);
            }
        }

        public override bool Equals(object obj)
        {
            Flow other = obj as Flow;
            return other != null && other.Info.FlowID == Info.FlowID;
        }

        public override int GetHashCode() { return Info.FlowID.GetHashCode(); }
    }

    public class Step
    {
        public EFlowStep Info;
        public Step(EFlowStep info) { Info = info; }

        // the step's WF_StepAction rows
        public Action[] OutActions
        {
            get
            {
                ArrayList rows = Runtime.GetFactory().GetObjectSet(typeof(EStepAction), "FlowID=" + Info.FlowID + " AND StepID=" + Info.StepID, "ActionID");
                Action[] actions = new Action[rows.Count];
                for (int i = 0; i < rows.Count; i++) actions[i] = new Action((EStepAction)rows[i]);
                return actions;
            }
        }
    }

    public class Action
    {
        public EStepAction Info;
        public Action(EStepAction info) { Info = info; }
    }

    public class Progress
    {
        public EMainProgress Info;
        public Progress(EMainProgress info) { Info = info; }

        public Flow CurrFlow
        {
            get { return new Flow((EFlow)Runtime.GetFactory().GetObject(typeof(EFlow), "FlowID=" + Info.FlowID)); }
        }

        // its sub progress at the begin step
        public Activity BeginActivity
        {
            get
            {
                ESubProgress sub = Runtime.GetFactory().GetObject(typeof(ESubProgress),
                    "ProgressID=" + Info.ProgressID + " AND StepID=" + CurrFlow.BeginStep.Info.StepID, "SubProgressID") as ESubProgress;
                return sub == null ? null : new Activity(sub);
            }
        }

        public void save()
        {
            if (Info.ID == 0)
            {
                Info.ProgressID = Runtime.GetFactory().Max("ProgressID", "WF_MainProgress", "1=1") + 1;
                Info.BeginDate = PublicFuction.CDateToStr(DateTime.Now);
            }
            Runtime.GetFactory().Save(Info);
        }

        // what WorkFlow.forward does in SQL, steered by the action
        public bool doAction(Activity activity, Action action, EInformation info)
        {
            try
            {
                activity.Info.OperatorStatus = 5;
                activity.Info.DealDate = PublicFuction.CDateToStr(DateTime.Now);
                activity.save();
                long target = action.Info.ActionFlag == "4" ? CurrFlow.BeginStep.Info.StepID : action.Info.JumpStep;
                object step = Runtime.GetFactory().GetObject(typeof(EFlowStep), "FlowID=" + Info.FlowID + " AND StepID=" + target);
                if (target > 0 && step != null)
                {
                    ESubProgress next = new ESubProgress { ProgressID = Info.ProgressID, FlowID = Info.FlowID, StepID = target, OperatorStatus = 0 };
                    new Activity(next).save();
                    Info.CurrentStep = target;
                    Info.ProgressStatus = 2;
                }
                else
                {
                    Info.ProgressStatus = 9;
                    Info.EndDate = PublicFuction.CDateToStr(DateTime.Now);
                }
                save();
                return true;
            }
            catch (DataException)
            {
                return false;
            }
        }
    }

    public class Activity
    {
        public ESubProgress Info;
        public Activity(ESubProgress info) { Info = info; }

        public Step CurrStep
        {
            get { return new Step((EFlowStep)Runtime.GetFactory().GetObject(typeof(EFlowStep), "FlowID=" + Info.FlowID + " AND StepID=" + Info.StepID)); }
        }

        public void save()
        {
            if (Info.ID == 0)
            {
                Info.SubProgressID = Runtime.GetFactory().Max("SubProgressID", "WF_SubProgress", "ProgressID=" + Info.ProgressID) + 1;
                if (Info.StartDate == default(DateTime)) Info.StartDate = DateTime.Now;
            }
            Runtime.GetFactory().Save(Info);
        }

        // a System_Message about the work order to each listed user
        public void setMessage(string userIds)
        {
            foreach (string id in userIds.Split(','))
            {
                if (PublicFuction.CNullToInt64(id) <= 0) continue;
                DataSource.Execute("INSERT INTO System_Message (MessageID, SendUserID, Content, ToUserID, [DateTime], IsRead) "
                    + "SELECT (SELECT ISNULL(MAX(MessageID),0)+1 FROM System_Message), " + SystemUsers.UserID + ", Title, "
                    + PublicFuction.CNullToInt64(id) + ", getdate(), '0' FROM WF_MainProgress WHERE ProgressID = " + Info.ProgressID, null);
            }
        }
    }
}
