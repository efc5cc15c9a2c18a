/*
 * Manages service time settings and queries overdue service requests through stored procedures.
 * Each method builds a fresh ParameterList, so calls share no state. Writes return the ReturnCode
 * from DataSource.RunProc, while list and lookup methods fill and return a DataSet and do not keep
 * that code. List methods turn a zero-based page index and a page size into an inclusive row range
 * for the procedure. SetUserDel is the one method that runs a plain SQL statement instead of a
 * procedure.
 */
using System;
using System.Linq;
using COSystemLib;
using COSystemLib.Base;
using COSystemLib.Ado;

using System.Data;
namespace WorkFlowLib
{
    public class ServiceTimeSet : WorkFlow
    {

        public ServiceTimeSet()
        {

        }


        /// <summary>
        /// 添加
        /// </summary>
        public ReturnCode Add(string SrTimeName, long FlowID, string UserIds, int OverTimeDay)
        {
            // Creates a setting from a name, a flow, an overdue day count and a user id string of
            // up to 2000 characters. The creator id is taken from SystemUsers.UserID rather than
            // passed in.
            ParameterList para = new ParameterList();
            para.addParameter("@SrTimeName", SqlDbType.VarChar, 200, SrTimeName);
            para.addParameter("@FlowID", SqlDbType.BigInt, 8, FlowID);
            para.addParameter("@OverTimeDay", SqlDbType.Int, 4, OverTimeDay);
            para.addParameter("@UserIds", SqlDbType.VarChar, 2000, UserIds);
            para.addParameter("@CreateUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.RunProc("ServiceTimeSetAdd", para, dt);

            return rc;
        }

        /// <summary>
        /// 查询
        /// </summary>
        public DataSet ServiceTimeSetList(long PrecinctID, String TimeName, long FlowID, int pageIndex, int pageSize)
        {
            // The page index is zero-based and the range is inclusive. pageIndex 2 with pageSize
            // 10 gives BeginIndex 21 and EndIndex 30, and pageIndex 0 gives 1 to pageSize.
            int BeginIndex = pageSize * pageIndex + 1;
            int EndIndex = pageSize * (pageIndex + 1);

            ParameterList para = new ParameterList();
            para.addParameter("@PrecinctID", SqlDbType.BigInt, 8, PrecinctID);
            para.addParameter("@FlowID", SqlDbType.BigInt, 8, FlowID);
            para.addParameter("@TimeName", SqlDbType.VarChar, 200, TimeName);
            para.addParameter("@BeginIndex", SqlDbType.Int, 4, BeginIndex);
            para.addParameter("@EndIndex", SqlDbType.Int, 4, EndIndex);
            DataSet ds = new DataSet();
            // The ReturnCode from RunProc is not kept, so callers get only the DataSet.
            DataSource.RunProc("ServiceTimeSetList", para, ds);
            return ds;
        }

        /// <summary>
        /// 明细查询
        /// </summary>
        public DataSet ServiceTimeSetUserList(long ServiceTimeSetID, int pageIndex, int pageSize)
        {
            // Uses the same inclusive row range as ServiceTimeSetList, applied to the users of one
            // setting.
            int BeginIndex = pageSize * pageIndex + 1;
            int EndIndex = pageSize * (pageIndex + 1);

            ParameterList para = new ParameterList();
            para.addParameter("@ServiceTimeSetID", SqlDbType.BigInt, 8, ServiceTimeSetID);
            para.addParameter("@BeginIndex", SqlDbType.Int, 4, BeginIndex);
            para.addParameter("@EndIndex", SqlDbType.Int, 4, EndIndex);
            DataSet ds = new DataSet();
            DataSource.RunProc("ServiceTimeSetUserList", para, ds);
            return ds;
        }
        /// <summary>
        /// 明细删除
        /// </summary>
        public ReturnCode SetUserDel(long Id)
        {
            // Id is a long, so the formatted statement holds only its digits and an optional minus
            // sign.
            string strSQL = string.Format("delete from  SR_ServiceTimeSetUser where id={0}", Id);
            ReturnCode rc = DataSource.Execute(strSQL, null);
            return rc;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public ReturnCode TimeSetDel(long Id)
        {
            // Unlike SetUserDel, which removes one user row, this passes the setting id to the
            // ServiceTimeSetDel procedure.
            ParameterList para = new ParameterList();
            para.addParameter("@Id", SqlDbType.BigInt, 8, Id);
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.RunProc("ServiceTimeSetDel", para, dt);
            return rc;
        }

        /// <summary>
        /// 查询时效表
        /// </summary>
        public DataSet TimeSetGetById(long Id)
        {

            ParameterList para = new ParameterList();
            para.addParameter("@Id", SqlDbType.BigInt, 8, Id);
            DataSet ds = new DataSet();
            DataSource.RunProc("ServiceTimeSetGet", para, ds);
            return ds;
        }

        /// <summary>
        /// 修改
        /// </summary>
        public ReturnCode TimeSetEditByid(long Id, string SrTimeName, long FlowID, string UserIds, int OverTimeDay)
        {
            // Takes the same values as Add plus the row Id, and records SystemUsers.UserID as the
            // updater instead of the creator.
            ParameterList para = new ParameterList();
            para.addParameter("@Id", SqlDbType.BigInt, 8, Id);
            para.addParameter("@SrTimeName", SqlDbType.VarChar, 200, SrTimeName);
            para.addParameter("@FlowID", SqlDbType.BigInt, 8, FlowID);
            para.addParameter("@OverTimeDay", SqlDbType.Int, 4, OverTimeDay);
            para.addParameter("@UserIds", SqlDbType.VarChar, 2000, UserIds);
            para.addParameter("@UpdateUserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            DataTable dt = new DataTable();
            ReturnCode rc = DataSource.RunProc("ServiceTimeSetEditByid", para, dt);
            return rc;

        }

        /// <summary>
        /// 查询SR过时的服务
        /// </summary>
        public DataSet SRserviceTimeSetList(long PrecinctID, String ServicesID, string ContactPhone,
                                           long CustomerRoomID, int ServiceState, string CreateDateBegin, string CreateDateEnd,
                                           int Soures, string Title, long ServiceType, int pageIndex, int pageSize)
        {
            // Uses the same row range as the other lists, but here BeginIndex and EndIndex are
            // sent as NVarChar rather than Int.
            int BeginIndex = pageSize * pageIndex + 1;
            int EndIndex = pageSize * (pageIndex + 1);

            ParameterList para = new ParameterList();
            para.addParameter("@ServicesID", SqlDbType.NVarChar, 200, ServicesID);
            para.addParameter("@ServiceState", SqlDbType.Int, 8, ServiceState);
            // Both creation dates are passed as strings of up to 50 characters, so their format is
            // whatever the caller supplies.
            para.addParameter("@CreateDateBegin", SqlDbType.NVarChar, 50, CreateDateBegin);
            para.addParameter("@BeginIndex", SqlDbType.NVarChar, 200, BeginIndex);
            para.addParameter("@EndIndex", SqlDbType.NVarChar, 200, EndIndex);
            // PrecinctID is sent under the name @HouseID, and ServiceType under @ServiceTypeID.
            para.addParameter("@HouseID", SqlDbType.BigInt, 8, PrecinctID);
            para.addParameter("@CustomerRoomID", SqlDbType.BigInt, 8, CustomerRoomID);
            para.addParameter("@Soures", SqlDbType.Int, 4, Soures);
            para.addParameter("@Title", SqlDbType.NVarChar, 200, Title);
            // The user filter is not a method argument; it is taken from SystemUsers.UserID.
            para.addParameter("@UserID", SqlDbType.BigInt, 8, SystemUsers.UserID);
            para.addParameter("@ContactPhone", SqlDbType.NVarChar, 20, ContactPhone);

            para.addParameter("@CreateDateEnd", SqlDbType.NVarChar, 50, CreateDateEnd);
            para.addParameter("@ServiceTypeID", SqlDbType.BigInt, 8, ServiceType);


            DataSet ds = new DataSet();
            DataSource.RunProc("SR_serviceTimeSetList", para, ds);
            return ds;
        }
    }

}
