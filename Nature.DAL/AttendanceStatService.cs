/*
 * Returns attendance statistics as a raw DataTable by joining AttendanceStat to userinfo. It
 * filters with the user conditions from USERService.GetSQLSearchUserWhere plus optional begin and
 * end bounds on AttendanceDate. Unlike the record search it applies no paging or ordering, and
 * callers read the columns by name from the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class AttendanceStatService
    {
        /// <summary>
        /// 取考勤统计
        /// </summary>
        /// <param name="dic_para"></param>
        /// <returns></returns>
        public static DataTable GetAttendanceStat(Dictionary<String, String> dic_para)
        {
            IDBHelper db = DBUtil.GetInstance();

            // UserID and CreateID are qualified with a, and UserID appears in both joined tables
            // as the join condition shows.
            String sql = "select a.[UserID],[AttendanceDate],[AttendanceType],[StartTime],[EndTime],[DutyHour],[TotalLate],[TotalDeparture],a.[CreateID] from  AttendanceStat a inner join userinfo u on a.userid=u.userid ";

            String where_add_fields = string.Empty;//其他条件。

            String tables = string.Empty;

            #region 根据页面传入的参数动态生成其他查询条件。
            where_add_fields = USERService.GetSQLSearchUserWhere(dic_para, out tables);
            List<DbParameter> paras = new List<DbParameter>();
            // Both bounds are inclusive; Convert.ToDateTime throws FormatException for a value
            // that is not a date, before any query runs.
            foreach (KeyValuePair<String, String> pair in dic_para)
            {
                if ("begin".Equals(pair.Key))
                {
                    where_add_fields += " and AttendanceDate>=@begintime";
                    paras.Add(db.MakeInParam("begintime", Convert.ToDateTime(pair.Value)));
                }
                else if ("end".Equals(pair.Key))
                {
                    where_add_fields += " and AttendanceDate<=@endtime";
                    paras.Add(db.MakeInParam("endtime", Convert.ToDateTime(pair.Value)));
                }
            }
            #endregion

            // where 1=1 lets each appended condition begin with and; with no filters every joined
            // row is returned.
            sql += tables + " where 1=1 " + where_add_fields;

            DataTable dt = new DataTable();

            db.Fill(dt, sql, paras.ToArray());

            return dt;
        }
    }
}
