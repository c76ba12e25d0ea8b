/*
 * Writes and reads audit records for problems in the ProblemAuditLog table. AddProblemAuditLog
 * inserts one record from the model and reports whether a row was written. GetProblemAuditLogList
 * returns every record for one problem, newest first, as ProblemAuditLog objects.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// 审核日志
    /// </summary>
    public class ProblemAuditLogService
    {
        /// <summary>
        /// 添加一条审核日志
        /// </summary>
        /// <param name="auditLog"></param>
        /// <returns></returns>
        public static bool AddProblemAuditLog(ProblemAuditLog auditLog)
        {
            IDBHelper impl = DBUtil.GetInstance();
            // The insert sets neither AuditID nor AuditDateTime, yet GetProblemAuditLogList reads
            // both back, so neither value is taken from the model.
            string SqlStr = "insert into ProblemAuditLog([UserID], [UserName], [ChineseName], [ProblemID], [AuditStatus]) ";
            SqlStr += " values(@UserID,@UserName,@ChineseName,@ProblemID,@AuditStatus);";
            DbParameter[] dbParam = new DbParameter[]{impl.MakeInParam("UserID", auditLog.UserID)
                                                    ,impl.MakeInParam("UserName", auditLog.UserName)
                                                    ,impl.MakeInParam("ChineseName", auditLog.ChineseName)
                                                    ,impl.MakeInParam("ProblemID", auditLog.ProblemID)
                                                    ,impl.MakeInParam("AuditStatus", auditLog.AuditStatus)                                                  
                                                     };
            // True when the insert affected at least one row.
            if (impl.ExecuteNonQuery(SqlStr, dbParam) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取某题的审核记录
        /// </summary>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static List<ProblemAuditLog> GetProblemAuditLogList(int problemID)
        {
            // Sorted by AuditDateTime descending so the latest audit comes first; a problem with
            // no records yields an empty list.
            string sql = "select AuditID,UserID,userName,chineseName,ProblemID,AuditStatus,AuditDateTime from ProblemAuditLog where ProblemID=@ProblemID order by AuditDateTime desc";
            IDBHelper impl = DBUtil.GetInstance();

            List<ProblemAuditLog> listAuditLog = new List<ProblemAuditLog>();
            DataTable dt = new DataTable();
            impl.Fill(dt, sql, impl.MakeInParam("ProblemID", problemID));
            foreach (DataRow dr in dt.Rows)
            {
                ProblemAuditLog pad = new ProblemAuditLog();
                pad.AuditID = Convert.ToInt32(dr["AuditID"]);
                pad.UserID = Convert.ToInt32(dr["UserID"]);
                pad.UserName = Convert.ToString(dr["userName"]);
                pad.ChineseName = Convert.ToString(dr["chineseName"]);
                pad.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                // AuditStatus is read back as a string, and a NULL AuditDateTime would make
                // Convert.ToDateTime throw.
                pad.AuditStatus = Convert.ToString(dr["AuditStatus"]);
                pad.AuditDateTime = Convert.ToDateTime(dr["AuditDateTime"]);

                listAuditLog.Add(pad);
            }
            return listAuditLog;
        }
    }
}
