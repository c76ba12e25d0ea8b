/*
 * Returns the stored revision history of one problem from ProblemHistory as ProblemReviseHistory
 * objects, highest revision first.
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
    /// 题库 题目修订历史操作类 
    /// </summary>
    public class ProblemReviseHistoryService
    {
        /// <summary>
        /// 获取题目的修改历史信息
        /// </summary>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static List<ProblemReviseHistory> GetProblemHistory(int problemID)
        {
            // select * brings back every column but only six are mapped. An empty list is returned
            // when the problem has no history.
            string sql = " select * from ProblemHistory where ProblemID=@ProblemID order by revision desc";
            IDBHelper impl = DBUtil.GetInstance();

            List<ProblemReviseHistory> prhs = new List<ProblemReviseHistory>();

            DataTable dt = new DataTable();
            impl.Fill(dt, sql, impl.MakeInParam("ProblemID", problemID));
            foreach (DataRow dr in dt.Rows)
            {
                ProblemReviseHistory prh = new ProblemReviseHistory();
                prh.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                prh.Revision = Convert.ToInt32(dr["Revision"]);
                // A NULL ModifyUserID or ModifyDate makes Convert throw, while NULL text columns
                // such as BeforeDetails become empty strings.
                prh.ModifyUserID = Convert.ToInt32(dr["ModifyUserID"]);
                prh.ModifyDate = Convert.ToDateTime(dr["ModifyDate"]);
                prh.ModifyReason = Convert.ToString(dr["ModifyReason"]);
                prh.BeforeDetails = Convert.ToString(dr["BeforeDetails"]);
                prhs.Add(prh);
            }
            return prhs;
        }
    }
}
