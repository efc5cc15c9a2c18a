/*
 * Keeps the bindings of tools to flow steps in WF_AffixTool. The query methods start from a WHERE
 * 1=1 base and append one AND clause for each non-null filter, with values passed through Quote.
 * They run the SQL through DataSource.Query into a fresh DataTable. The write methods go another
 * way: add and update load named values into Parameters, delete and update add an ID condition,
 * and then submit runs the operation. Each call's parameters must therefore be set before its
 * submit.
 */
using System;
using System.Data;
using COSystemLib;
using COSystemLib.Base;
namespace WorkFlowLib
{
    /// <summary>
    /// 与工具类绑定操作类
    /// </summary>
    public class AffixTool : BusinessBase
    {
        /// <summary>
        /// 与工具类绑定操作类 构造函数
        /// </summary>
        public AffixTool()
            : base("WF_AffixTool")
        {

        }

        /// <summary>
        /// 将值转为SQL字符串常量
        /// </summary>
        private static string Quote(string value)
        {
            // Doubles each single quote and wraps the value in quotes, so O'Neil becomes
            // 'O''Neil'. A null becomes '', which then matches an empty value instead of being
            // skipped.
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        /// <summary>
        /// 按条件(FlowID,StepID,ToolID)查询，如果为NULL则查所有 
        /// 
        /// </summary>
        public DataTable find(string flowId, string stepId, string toolId)
        {
            DataTable dTable;
            // WHERE 1=1 lets every optional filter be appended the same way as AND clauses. With
            // all three arguments null, the query returns the whole table.
            String SQLString = "SELECT * From " + TableName + "   WITH(NOLOCK) WHERE 1=1 ";
            // The filters are independent, so passing only stepId matches that step in every flow.
            if (flowId != null)
            {
                SQLString = SQLString + "  AND flowId = " + Quote(flowId) + "\n";
            }

            if (stepId != null)
            {
                SQLString = SQLString + "  AND stepId = " + Quote(stepId) + "\n";
            }



            if (toolId != null)
            {
                SQLString = SQLString + "  AND toolId = " + Quote(toolId) + "\n";
            }
            dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// 按条件(FlowID,StepID)查询，如果为NULL则查所有查找绑定工具栏
        /// </summary>
        /// <param name="flowId"></param>
        /// <param name="stepId"></param>
        /// <returns></returns>
        public DataTable findtool(string flowId, string stepId)
        {
            DataTable dTable;
            // Works like find without the toolId filter, so it returns every tool bound to the
            // given flow and step.
            String SQLString = "SELECT * From " + TableName + "   WITH(NOLOCK) WHERE 1=1 ";
            if (flowId != null)
            {
                SQLString = SQLString + "  AND flowId = " + Quote(flowId) + "\n";
            }

            if (stepId != null)
            {
                SQLString = SQLString + "  AND stepId = " + Quote(stepId) + "\n";
            }



            dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            return dTable;
        }
        /// <summary>
        /// 按条件(FlowID,StepID,ToolID)查询，如果为NULL则查所有
        /// 得到记录总数
        /// </summary>
        public string count(string flowId, string stepId, string toolId)
        {
            // ISNULL(count(*),0) with the alias count yields one row with a column named count,
            // which the return reads from Rows[0].
            String SQLString = "SELECT count=ISNULL(count(*),0) From " + TableName + "  WITH(NOLOCK)  WHERE 1=1 ";
            if (flowId != null)
            {
                SQLString = SQLString + "  AND flowId = " + Quote(flowId) + "\n";
            }

            if (stepId != null)
            {
                SQLString = SQLString + "  AND stepId = " + Quote(stepId) + "\n";
            }



            if (toolId != null)
            {
                SQLString = SQLString + "  AND toolId = " + Quote(toolId) + "\n";
            }
            DataTable dTable = new DataTable();
            DataSource.Query(SQLString, null, dTable);
            // Returns the number as text, for example "3", so callers that need an int must parse
            // it.
            return dTable.Rows[0]["count"].ToString();
        }

        /// <summary>
        /// 添加操作
        /// </summary>
        public int add(string flowId, string stepId, string toolId, string toolName, string toolType
            , string portal, string toolFlag, string message, string summary
            , string param1, string param2, string param3, string param4)
        {
            // The seven identifying and display fields are always added as parameters, even when
            // null.
            this.Parameters.addParameter("@flowId", flowId);
            this.Parameters.addParameter("@stepId", stepId);
            this.Parameters.addParameter("@toolId", toolId);
            this.Parameters.addParameter("@toolName", toolName);
            this.Parameters.addParameter("@toolType", toolType);
            this.Parameters.addParameter("@portal", portal);
            this.Parameters.addParameter("@toolFlag", toolFlag);
            // Optional fields are added only when non-null, so a null argument adds no parameter
            // for that field.
            if (message != null)
                this.Parameters.addParameter("@message", message);
            if (summary != null)
                this.Parameters.addParameter("@Summary", summary);
            if (param1 != null)
                this.Parameters.addParameter("@param1", param1);
            if (param2 != null)
                this.Parameters.addParameter("@param2", param2);
            if (param3 != null)
                this.Parameters.addParameter("@param3", param3);
            if (param4 != null)
                this.Parameters.addParameter("@param4", param4);
            // submit works on whatever Parameters holds at this point, so every addParameter call
            // must come before it.
            return this.submit(BusinessBase.OperatorType.add);
        }

        /// <summary>
        /// 删除操作
        /// </summary>

        public int delete(string Id)
        {
            // The row is chosen only by its ID, quoted as text, and a null Id becomes ''.
            this.Parameters.addConditions("AND", "ID=" + Quote(Id));
            return this.submit(BusinessBase.OperatorType.delete);
        }

        /// <summary>
        /// 更新操作
        /// </summary>
        public int update(string toolId, string toolName, string toolType
            , string portal, string toolFlag, string message, string summary, string param1, string param2
            , string param3, string param4, string id)
        {
            // flowId and stepId are not parameters here, so a binding keeps its flow and step and
            // only its tool fields change.
            this.Parameters.addParameter("@toolId", toolId);
            this.Parameters.addParameter("@toolName", toolName);
            this.Parameters.addParameter("@toolType", toolType);
            this.Parameters.addParameter("@portal", portal);
            this.Parameters.addParameter("@toolFlag", toolFlag);
            // As in add, a null optional argument leaves out that field's parameter rather than
            // supplying a null value.
            if (message != null)
                this.Parameters.addParameter("@message", message);
            if (summary != null)
                this.Parameters.addParameter("@Summary", summary);
            if (param1 != null)
                this.Parameters.addParameter("@param1", param1);
            if (param2 != null)
                this.Parameters.addParameter("@param2", param2);
            if (param3 != null)
                this.Parameters.addParameter("@param3", param3);
            if (param4 != null)
                this.Parameters.addParameter("@param4", param4);
            // The ID condition is added after the values and limits the edit to the row with that
            // ID.
            this.Parameters.addConditions("AND", "ID=" + Quote(id));
            return this.submit(BusinessBase.OperatorType.edit);
        }




    }
}
