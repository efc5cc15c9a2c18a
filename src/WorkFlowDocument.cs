/*
 * Stores and queries documents in WF_Document that belong to a flow. It searches a flow's
 * documents that are not in an active progress and reads the year of the flow's latest document.
 * It also builds a document code from the flow's codeRegular pattern, and adds, updates and
 * deletes documents. add holds addLock while it takes MAX(DocumentID)+1 and a new file id from
 * SystemFile, then returns the new document id instead of the submit code. Other methods either
 * query DataSource directly or stage base.Parameters and then call base.submit.
 */
#region
using System;
using COSystemLib.Ado;
using WorkFlowLib;
using System.Data;
#endregion
namespace WorkFlowLib
{
    public class WorkFlowDocument : COSystemLib.BusinessBase
    {
        /// <summary>
        /// The base class is given the WF_Document table name, which TableName resolves to below.
        /// </summary>
        public WorkFlowDocument()
            : base("WF_Document")
        { }

        /// <summary>
        /// 按照条件查询
        /// </summary>
        /// <param name="documentCode"></param>
        /// <param name="title"></param>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        public int findbyConditon(string documentCode, string title, string keyWord, string flowId, string userId)
        {
            // flowId is always required and bound as a parameter. Each non-null text filter
            // becomes a substring LIKE with single quotes doubled; for example, title O'Neil
            // becomes '%O''Neil%'.
            string sql = "SELECT A.*,B.UserName FROM " + TableName + " A   WITH(NOLOCK) \n";
            sql += " Left Join System_users B   WITH(NOLOCK) on A.writer = B.UserID \n";
            //在草稿箱中增加UserName
            sql += " WHERE 1=1 and A.Flowid= @flowId\n";
            // This one parameter serves both @flowId references, the WHERE clause and the progress
            // subquery, so it is staged only once.
            base.Parameters.addParameter("@flowId", SqlDbType.VarChar, 20, flowId);
            if (documentCode != null)
            {
                sql += " AND A.documentCode LIKE '%" + documentCode.Replace("'", "''") + "%' ";
            }
            if (title != null)
            {
                sql += " AND A.title LIKE '%" + title.Replace("'", "''") + "%' ";
            }
            if (keyWord != null)
            {
                sql += " AND A.keyWord LIKE '%" + keyWord.Replace("'", "''") + "%' ";
            }
            // A non-null userId limits the results to documents whose writer is that user.
            if (userId != null)
            {
                sql += " AND A.writer = @userId";
                base.Parameters.addParameter("@userId", SqlDbType.VarChar, 20, userId);
            }

            //不是在待办的文章
            sql += " AND NOT (A.documentId IN (SELECT businessId AS documentId FROM WF_MainProgress   WITH(NOLOCK) WHERE flowId = @flowId AND ProgressStatus>1))";
            // Excludes documents that are the businessId of a WF_MainProgress row of the same flow
            // with ProgressStatus above 1; documents whose progress status is 0 or 1 are still
            // listed.
            return base.submit(sql, OperatorType.Query);
        }
        //查询最大的年份
        public string findMaxYear(string flowId)
        {
            // Style 120 formats writeDate as yyyy-mm-dd, and substring(…,0,5) yields its first
            // four characters, the year. With a flowId, the row is the flow's highest-ID document;
            // without one there is no filter, and the first row returned is used.
            string sqlYear = " Select substring(convert(char(10),writeDate,120),0,5) as writeDate from " + TableName + "\n";
            if (flowId != null)
            {
                sqlYear += " where id=(select max(id) from wf_Document   WITH(NOLOCK) where flowid= '" + flowId.Replace("'", "''") + "') \n";
            }
            DataTable dtYear = new System.Data.DataTable();
            COSystemLib.DataSource.Query(sqlYear, null, dtYear);
            // Returns null when the flow has no documents.
            if ((dtYear != null) && (dtYear.Rows.Count > 0))
            {
                return dtYear.Rows[0].ItemArray[0].ToString();
            };
            return null;
        }

        /// <summary>
        /// A null documentId adds no filter, so the query covers every document.
        /// </summary>
        public int findByDocId(string documentId)
        {
            string sql = " Select * From " + TableName + " Where 1=1 \n";
            if(documentId!=null)
            {
                sql=sql+" AND documentId = @documentId";
                base.Parameters.addParameter("@documentId", SqlDbType.VarChar, 20, documentId);
            }

            return base.submit(sql, OperatorType.Query);
        }

        /// <summary>
        /// 获取编码
        /// </summary>
        /// <param name="flowId"></param>
        /// <returns></returns>
        public string getCode(string flowId)
        {
            // With a null flowId the script only declares variables and selects no result set, so
            // the method returns null.
            string sqlCode = @" declare @format varchar(20),@id varchar(5),@departmentname varchar(20),@progressid varchar(30),@year VarChar(4) 
select @progressid ='' 
";
            if (flowId != null)
            {
                flowId = flowId.Replace("'", "''");
                // When codeRegular contains $, the text before the first $ becomes the prefix. A Y
                // anywhere in the pattern appends [year], and a C appends a three-digit counter. A
                // pattern without $ is used verbatim, and an empty or null pattern yields an empty
                // code. Example: HR$YC gives HR[year]001 for the flow's first document that year.
                sqlCode += "select @format =codeRegular  from WF_Flow where flowid= '" + flowId + @"' 
 if (@format <> '') begin 
 if ( charindex('$',@format)> 0) begin 
 select @departmentname=substring(codeRegular,0,charindex('$',codeRegular)) 
from WF_Flow   WITH(NOLOCK) where flowid= '" + flowId + @"' 
 select @progressid = @departmentname 
 if ( charindex('Y',@format)> 0) begin 
 select @year = substring((convert(char(10),getdate(),120)),0,5) 
 select @progressid = @progressid+'['+@year+']' 
 end else begin 
 select @progressid =  @progressid 
 end 
 if ( charindex('C',@format)> 0) begin 
 select @id = ISNUMERIC(right(DocumentCode,3)) from WF_Document where flowid= '" + flowId + @"' 
 if @id =0 begin 
 select @id=@id+1 
 select @progressid = @progressid+substring(convert(varchar(5),10000+@id),3,4)
 end else begin 
 select @id = convert(int,ltrim(rtrim(isnull(max(right(DocumentCode,3)),0)+1)))
 from WF_Document where  flowid= '" + flowId + @"' 
 and substring((convert(char(10),getdate(),120)),0,5)=substring((convert(char(10),writedate,120)),0,5) 
 select @progressid = @progressid+substring(convert(varchar(5),10000+@id),3,4)
 end 
 end else begin 
 select @progressid =  @progressid 
 end 
 end else begin 
 select @departmentname = codeRegular from WF_Flow where flowid= '" + flowId + @"' 
 select @progressid = @departmentname 
 end 
 end 
 select @progressid as codeRegular 
";
            }


            DataTable dt = new System.Data.DataTable();
            COSystemLib.DataSource.Query(sqlCode, null, dt);
            // The generated code is the single column of the single row.
            if ((dt != null)&&(dt.Rows.Count>0))
            {
                return dt.Rows[0].ItemArray[0].ToString();
            }

            return null;
        }

        /// <summary>
        /// Declared without override, so it hides the base method: calls through a BusinessBase
        /// reference reach the base version, while add calls this one. An empty table gives 0, so
        /// the first document id is 1.
        /// </summary>
        public Int64 getMaxBusinessId()
        {
            string sql = " SELECT ISNULL(MAX(DocumentID),0) AS MaxID FROM " + TableName;
            DataTable dtTmp = new DataTable();
            COSystemLib.DataSource.Query(sql, null, dtTmp);

            if ((dtTmp != null) && (dtTmp.Rows.Count > 0))
            {
                return Convert.ToInt64(dtTmp.Rows[0].ItemArray[0]);
            }
            else
            {
                return base.getMaxBusinessId();
            }
        }

        //取最大号到插入之间不让另一个添加插进来
        private static readonly object addLock = new object();

        /// <summary>
        /// 添加新文件资料实体
        /// </summary>
        /// <param name="documentCode"></param> 
        /// <param name="flowID"></param>
        /// <param name="title"></param>
        /// <param name="contentId"></param>
        /// <param name="outFileId"></param> 
        /// <returns></returns>
        public Int64 add(string documentCode, string flowID, string title,string contentId, string secret, string secretTerm, string urgency, string writer, string departmentID, string keyWord, 
            string documentTo, string documentToName, string documentForward, string documentForwardName, out Int64 outFileId)
        {
            // The lock spans reading the maximum DocumentID through the insert, so two adds in
            // this process cannot take the same id.
            lock (addLock)
            {
                //获取新ID
                Int64 id = this.getMaxBusinessId() + 1;

                //获取附件ID
                Int64 fileId = new COSystemLib.Ado.SystemFile().getFileId();
                // outFileId stays -1 unless the insert succeeds.
                outFileId = -1;

                base.Parameters.addParameter("@documentId", COSystemLib.Base.PublicFuction.CNullToStr(id));
                base.Parameters.addParameter("@documentCode", documentCode);
                base.Parameters.addParameter("@flowID", flowID);
                base.Parameters.addParameter("@title", title);
                // Only an empty string skips contentId; a null contentId is still staged.
                if (contentId != "")
                {
                    base.Parameters.addParameter("@contentId", contentId);
                }
                if (secret != null)
                {
                    base.Parameters.addParameter("@secret", secret);
                }
                if (secretTerm != null)
                {
                    // An empty secretTerm is stored as "0"; update does not apply this
                    // substitution.
                    secretTerm = secretTerm.Equals("") ? "0" : secretTerm;
                    base.Parameters.addParameter("@secretTerm", secretTerm);
                }
                if (urgency != null)
                {
                    base.Parameters.addParameter("@urgency", urgency);
                }
                base.Parameters.addParameter("@writer", writer);
                base.Parameters.addParameter("@departmentID", departmentID);
                // writeDate is always the current server time, not a caller value.
                base.Parameters.addParameter("@writeDate", COSystemLib.Base.PublicFuction.CDateToStr(DateTime.Now));
                if (keyWord != null)
                {
                    base.Parameters.addParameter("@keyWord", keyWord);
                }
                if (documentTo != null)
                {
                    base.Parameters.addParameter("@documentTo", documentTo);
                }
                if (documentToName != null)
                {
                    base.Parameters.addParameter("@documentToName", documentToName);
                }
                if (documentForward != null)
                {
                    base.Parameters.addParameter("@documentForward", documentForward);
                }
                if (documentForwardName != null)
                {
                    base.Parameters.addParameter("@documentForwardName", documentForwardName);
                }

                base.Parameters.addParameter("@fileID", COSystemLib.Base.PublicFuction.CNullToStr(fileId));

                Int64 result = base.submit(OperatorType.Add, LoggerType.Operate);

                // A non-negative submit code counts as success, and the method then returns the
                // new document id and the file id. A negative code is returned unchanged.
                if (result >= 0)
                {
                    outFileId = fileId;
                    result = id;
                }

                return result;
            }
        }

        /// <summary>
        /// 删除文档
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int delete(Int64 Id)
        {

            // Deletes by surrogate ID without checking WF_MainProgress, unlike the flow delete.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));

            return base.submit(OperatorType.Delete);
        }

        /// <summary>
        /// 修改文档
        /// </summary>
        /// <param name="FlowID"></param> 
        /// <param name="title"></param> 
        /// <param name="contentId"></param> 
        /// <param name="secret"></param> 
        /// <param name="secretTerm"></param> 
        /// <param name="urgency"></param> 
        /// <param name="writer"></param> 
        /// <param name="departmentID"></param> 
        /// <param name="keyWord"></param> 
        /// <param name="documentTo"></param> 
        /// <param name="documentToName"></param> 
        /// <param name="documentForward"></param> 
        /// <param name="documentForwardName"></param> 
        /// <param name="Id"></param>
        public int update(Int64 FlowID, string title, string contentId, string secret, string secretTerm, string urgency, string writer, string departmentID, string keyWord, 
            string documentTo, string documentToName, string documentForward, string documentForwardName, Int64 Id)
        {
            // FlowID is written only when positive. title, writer and departmentID are always
            // written, even when null, and writeDate is reset to now on every update.
            if (FlowID > 0)
                base.Parameters.addParameter("@FlowID", FlowID.ToString());
           base.Parameters.addParameter("@title", title);
            if (contentId != "")
            {
                base.Parameters.addParameter("@contentId", contentId);
            }
            if (secret != null)
            {
                base.Parameters.addParameter("@secret", secret);
            }
            if (secretTerm != null)
            {
                // Unlike add, an empty secretTerm is written as an empty string.
                base.Parameters.addParameter("@secretTerm", secretTerm);
            }
            if (urgency != null)
            {
                base.Parameters.addParameter("@urgency", urgency);
            }
            base.Parameters.addParameter("@writer", writer);
            base.Parameters.addParameter("@departmentID", departmentID);
            base.Parameters.addParameter("@writeDate", COSystemLib.Base.PublicFuction.CDateToStr(DateTime.Now));
            if (keyWord != null)
            {
                base.Parameters.addParameter("@keyWord", keyWord);
            }
            if (documentTo != null)
            {
                base.Parameters.addParameter("@documentTo", documentTo);
            }
            if (documentToName != null)
            {
                base.Parameters.addParameter("@documentToName", documentToName);
            }
            if (documentForward != null)
            {
                base.Parameters.addParameter("@documentForward", documentForward);
            }
            if (documentForwardName != null)
            {
                base.Parameters.addParameter("@documentForwardName", documentForwardName);
            }
            // The document is matched on its ID column.
            base.Parameters.addConditions("AND", "ID=" + Convert.ToString(Id));

            // Submitted with LoggerType.Operate, the same as add.
            return base.submit(OperatorType.Update, LoggerType.Operate);
        }
    }
}
