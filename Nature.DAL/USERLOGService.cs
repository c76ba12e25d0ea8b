/*
 * Reads, filters, inserts and archives-then-deletes rows of the USERLOG table, mapping result rows
 * onto USERLOG objects. Each method gets its own helper from DBUtil.GetInstance() and runs a
 * single SQL statement or batch through it, so no state is shared between calls. The filtered
 * queries grow a "where 1=1" clause one condition at a time and add a matching named parameter for
 * each value. Group-id lists are passed through DALUtil.CheckIntArray and written straight into IN
 * clauses. The usual flow is that GetLogIDs finds matching ids, and GetUserLogsByIDs then loads
 * those rows joined with user names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Nature.Model;
using System.Data.SqlClient;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class USERLOGService
    {
        /// <summary>
        /// Loads every row of USERLOG with no filter or ordering. Convert.ToInt32 and
        /// Convert.ToDateTime throw on a DBNull column, while DBNull.ToString() yields an empty
        /// string, so a NULL IP, ACTION or Description becomes "".
        /// </summary>
        public static List<USERLOG> GetUserLogs()
        {
            string strSQL = "select LogID,USERID,ACTIONTIME,IP, [ACTION],Description from USERLOG";
            List<USERLOG> userLogs = new List<USERLOG>();

            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, strSQL);
            foreach (DataRow dr in dt.Rows)
            {
                USERLOG userLog = new USERLOG();
                userLog.LogID = Convert.ToInt32(dr["LogID"]);
                userLog.UserID = Convert.ToInt32(dr["USERID"]);
                userLog.ActionTime = Convert.ToDateTime(dr["ACTIONTIME"]);
                userLog.Ip = dr["IP"].ToString();
                userLog.Action = dr["ACTION"].ToString();
                userLog.Description = dr["Description"].ToString();
                userLogs.Add(userLog);
            }
            return userLogs;
        }
        /// <summary>
        /// 得到某个用户登陆日志
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static USERLOG GetUserLoginLog(int userID)
        {
            // Picks the single newest 'User_Login' row for the user, where newest means the
            // highest LogID rather than the latest ACTIONTIME.
            string strSQL = "select top 1 * from UserLog where USERID=@USERID and ACTION='User_Login' order by LogID desc";
            IDBHelper db = DBUtil.GetInstance();
            using (IDataReader dr = db.ExecuteReader(strSQL, db.MakeInParam("USERID",userID)))
            { 
                // No matching row leaves the reader empty, and the method falls through to return
                // null instead of throwing.
                if (dr.Read())
                { 
                     USERLOG userLog = new USERLOG();
                    userLog.LogID = Convert.ToInt32(dr["LogID"]);
                    userLog.UserID = Convert.ToInt32(dr["USERID"]);
                    userLog.ActionTime = Convert.ToDateTime(dr["ACTIONTIME"]);
                    userLog.Ip = dr["IP"].ToString();
                    userLog.Action = dr["ACTION"].ToString();
                    userLog.Description = dr["Description"].ToString();
                    dr.Close();
                    dr.Dispose();
                    return userLog;
                }
                dr.Close();
                dr.Dispose();
            }

            return null;
        }

        public static List<USERLOG> GetUserLogsByIDs(int[] logIDs)
        {
            // The ids are joined into one string and go through the string overload, so both
            // overloads build the same query.
            return  GetUserLogsByIDs(DALUtil.Join(logIDs));        
        }

        public static List<USERLOG> GetUserLogsByIDs(string strLogIDs)
        {
            // The inner join with UserInfo adds Name and ChineseName, and it drops any log whose
            // UserID has no UserInfo row.
            string strSQL = "select ul.LogID,ul.USERID,ui.Name, ui.ChineseName,ul.ACTIONTIME,ul.IP, ul.[ACTION],ul.Description from USERLOG ul,UserInfo ui  where ul.UserID=ui.UserID ";
            
            // A null or empty list becomes "0" so the IN clause stays valid SQL; it returns
            // whatever matches LogID 0, normally nothing.
            if (string.IsNullOrEmpty(strLogIDs))
            {
                strLogIDs = "0";
            }
            strSQL += " and LogID in (" + DALUtil.CheckIntArray(strLogIDs) + ")";
            // Rows come back newest ActionTime first, not in the order of the ids passed in.
            strSQL += " order by ul.ActionTime desc";
            List<USERLOG> userLogs = new List<USERLOG>();

            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, strSQL);
            foreach (DataRow dr in dt.Rows)
            {
                USERLOG userLog = new USERLOG();
                userLog.LogID = Convert.ToInt32(dr["LogID"]);
                userLog.UserID = Convert.ToInt32(dr["USERID"]);
                userLog.ActionTime = Convert.ToDateTime(dr["ACTIONTIME"]);
                userLog.Ip = dr["IP"].ToString();
                userLog.Action = dr["ACTION"].ToString();

                userLog.Name = dr["Name"].ToString();
                userLog.ChineseName = dr["ChineseName"].ToString();
                userLog.Description = dr["Description"].ToString();
                userLogs.Add(userLog);
            }
            return userLogs;
        }

        public static List<int> GetLogIDs()
        {
            // Passing 0 and two nulls skips every condition, so this returns every LogID, newest
            // ActionTime first.
            return GetLogIDs(0, null, null);
        }

        public static List<int> GetLogIDs(int userID, DateTime? actionTimeBegin, DateTime? actionTimeEnd)
        {
            IDBHelper db = DBUtil.GetInstance();
            List<int> outLogIDs = new List<int>();
            string strSQL = "select LogID from USERLOG where 1=1 ";
            List<DbParameter> Parameters = new List<DbParameter>();
            // Only a positive userID filters, so 0 or any negative value means all users; both
            // time bounds are inclusive.
            if (userID > 0)
            {
                strSQL += " and UserID=@userid";
                Parameters.Add(db.MakeInParam("userid", userID));
            }
            if (actionTimeBegin.HasValue)
            {
                strSQL += " and Actiontime>=@actionTimeBegin";
                Parameters.Add(db.MakeInParam("actionTimeBegin", actionTimeBegin));
            }
            if (actionTimeEnd.HasValue)
            {
                strSQL += " and Actiontime<=@actionTimeEnd";
                Parameters.Add(db.MakeInParam("actionTimeEnd", actionTimeEnd));
            }
            strSQL += " order by ActionTime desc";
            DataTable dt = new DataTable(); ;
            db.Fill(dt, strSQL, Parameters.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                outLogIDs.Add(Convert.ToInt32(dr["LogID"]));
            }
            return outLogIDs;
        }

        public static List<int> GetLogIDs(string groupIDs, int userID, string action, DateTime? actionTimeBegin, DateTime? actionTimeEnd, Dictionary<string, string> dicParam)
        {
            IDBHelper db = DBUtil.GetInstance();
            List<int> outLogIDs = new List<int>();
            string strSQL = "select LogID from USERLOG where 1=1 ";
            List<DbParameter> Parameters = new List<DbParameter>();
            // Unlike the other overload, -1 is also used as a filter, matching rows whose UserID
            // is exactly -1; 0 and other negatives apply no user filter.
            if (userID > 0 || userID == -1)
            {
                strSQL += " and UserID=@userid";
                Parameters.Add(db.MakeInParam("userid", userID));
            }
            // The string "0" means no group filter; any other value is written into the IN list
            // after CheckIntArray.
            if (groupIDs != "0")
            {
                strSQL += " and UserID in (select userID from GroupUser where GroupID in(" + DALUtil.CheckIntArray(groupIDs) + "))";
            }

            // dicParam must not be null, because ContainsKey is called on it. Missing or empty
            // keys simply add no condition.
            if (dicParam.ContainsKey("AdminGroupIDs") && !string.IsNullOrEmpty(dicParam["AdminGroupIDs"]))
            {
                strSQL += " and UserID in (select userid from groupuser where groupid in(" + DALUtil.CheckIntArray(dicParam["AdminGroupIDs"]) + ")) ";
            }

            if (dicParam.ContainsKey("BranchGroupID") && !string.IsNullOrEmpty(dicParam["BranchGroupID"]))
            {
                strSQL += " and UserID in (select userid from userinfo where branchgroupid=@branchGroupID) ";
                Parameters.Add(db.MakeInParam("branchGroupID", dicParam["BranchGroupID"]));
            }

            if (!string.IsNullOrEmpty(action))
            {
                strSQL += " and Action=@action";
                Parameters.Add(db.MakeInParam("action", action));
            }
            if (actionTimeBegin.HasValue)
            {
                strSQL += " and Actiontime>=@actionTimeBegin";
                Parameters.Add(db.MakeInParam("actionTimeBegin", actionTimeBegin));
            }
            if (actionTimeEnd.HasValue)
            {
                strSQL += " and Actiontime<=@actionTimeEnd";
                Parameters.Add(db.MakeInParam("actionTimeEnd", actionTimeEnd));
            }
            // This overload orders by LogID descending, while the two-argument form orders by
            // ActionTime.
            strSQL += " order by logid desc";
            try
            {
                DataTable dt = new DataTable();
                db.Fill(dt, strSQL, Parameters.ToArray());
                foreach (DataRow dr in dt.Rows)
                {
                    outLogIDs.Add(Convert.ToInt32(dr["LogID"]));
                }
                return outLogIDs;
            }
            catch (Exception ex)
            {
                // The generated SQL is logged before the exception is rethrown, so a failing query
                // can be rebuilt from the log.
                Nature.Common.Logger.Log(Common.Logger.LEVEL.ERROR, "USERLOGService.GetLogIDs", "异常,sql:" + strSQL);
                throw ex;
            }
        }

        public static bool WriteUserLog(int userID, DateTime actionTime, string IP, string action, string description, string parameters)
        {
            string strSQL = "insert into USERLOG (USERID,ACTIONTIME,IP,[ACTION],Description,Parameters) " +
                "values (@USERID,@ACTIONTIME,@IP,@ACTION,@Description,@parameters)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] Parameters = {
                                              db.MakeInParam("USERID", userID),
                                              db.MakeInParam("ACTIONTIME", actionTime),
                                              db.MakeInParam("IP",IP),
                                              db.MakeInParam("ACTION",action),
                                              db.MakeInParam("Description",description),
                                              db.MakeInParam("parameters",parameters)
                                          };
            // Returns true when the insert affected at least one row and false when it affected
            // none.
            if (db.ExecuteNonQuery(strSQL, Parameters) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
     
        /// <summary>
        /// Archives matching rows into UserLog_History and then deletes them. Filters follow
        /// GetLogIDs: a positive userID, groupIDs other than "0", a non-empty action, and inclusive
        /// time bounds; with no filters the whole table is moved.
        /// </summary>
        public static bool DeleteUserLogs(string groupIDs, int userID, string action, DateTime? actionTimeBegin, DateTime? actionTimeEnd)
        {
            IDBHelper db = DBUtil.GetInstance();

            string strSQL = "delete from USERLOG  where 1=1 ";
            // The conditions are collected separately so that the same text can be appended to
            // both the copy and the delete.
            string strWhere = "";

            List<DbParameter> Parameters = new List<DbParameter>();

            if (userID > 0)
            {
                strWhere += " and UserID=@userid";
                Parameters.Add(db.MakeInParam("userid", userID));
            }
            if (groupIDs != "0")
            {
                strWhere += " and UserID in (select userID from GroupUser where GroupID in(" + DALUtil.CheckIntArray(groupIDs) + "))";
            }
            if (!string.IsNullOrEmpty(action))
            {
                strWhere += " and Action=@action";
                Parameters.Add(db.MakeInParam("action", action));
            }
            if (actionTimeBegin.HasValue)
            {
                strWhere += " and Actiontime>=@actionTimeBegin";
                Parameters.Add(db.MakeInParam("actionTimeBegin", actionTimeBegin));
            }
            if (actionTimeEnd.HasValue)
            {
                strWhere += " and Actiontime<=@actionTimeEnd";
                Parameters.Add(db.MakeInParam("actionTimeEnd", actionTimeEnd));
            }

            strSQL += "\n" + strWhere;

            // The INSERT ... SELECT is placed before the DELETE in one batch, so rows are copied
            // while they still exist, and both statements use the same parameter list.
            strSQL = "INSERT INTO [dbo].[UserLog_History]([LogID],[USERID],[ACTIONTIME],[IP],[ACTION],[Description],[Parameters])\n" +
                " select[LogID],[USERID],[ACTIONTIME],[IP],[ACTION],[Description],[Parameters]  from UserLog where 1=1 " + strWhere + "\n" + "\n" + strSQL;

            // The affected-row count is ignored, so the method returns true even when nothing
            // matched.
            db.ExecuteNonQuery(strSQL, Parameters.ToArray());
            return true;
        }
    }
}
