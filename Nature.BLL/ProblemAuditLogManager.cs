/*
 * Problem audit logs are added and listed through static methods that forward each call unchanged
 * to ProblemAuditLogService, adding no validation or caching of their own.
 */
using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 审计日志操作
    /// </summary>
    public class ProblemAuditLogManager
    {
        /// <summary>
        /// 添加审计日志
        /// </summary>
        /// <param name="auditLog">日志内容</param>
        public static bool AddProblemAuditLog(ProblemAuditLog auditLog)
        {
            // The success flag comes straight from the service call, and auditLog is passed on
            // without checks.
            return ProblemAuditLogService.AddProblemAuditLog(auditLog);
        }

        /// <summary>
        /// 获取审计日志列表
        /// </summary>
        /// <param name="problemID">问题ID</param>
        public static List<Nature.Model.ProblemAuditLog> GetProblemAuditLogList(int problemID)
        {
            // Returns whatever list the service builds for problemID, with no filtering or sorting
            // here.
            return ProblemAuditLogService.GetProblemAuditLogList(problemID);
        }
    }
}
