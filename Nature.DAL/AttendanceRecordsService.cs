/*
 * Reads and writes attendance check-in rows in the AttendanceRecords table through the DBUtil
 * helper and parameterised SQL. Records are inserted one at a time. They are read back by user, by
 * user within a time window, or through a filtered, paged search that joins userinfo. The search
 * reuses USERService.GetSQLSearchUserWhere for user-related conditions and extra table text, adds
 * its own date-range conditions, and emulates paging with a NOT IN subquery over the same filters.
 * Each read maps rows with near-identical conversions and returns an empty list when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Nature.DAL.Util;
using Nature.Model;

namespace Nature.DAL
{
    public class AttendanceRecordsService
    {
        /// <summary>
        /// 添加考勤记录。
        /// </summary>
        /// <param name="record">考勤记录</param>
        /// <returns></returns>
        public static Boolean AddAttendanceRecord(AttendanceRecords record)
        { 
            IDBHelper db = DBUtil.GetInstance();
            // Created comes from the record here, unlike AttendancePlace where the server stamps
            // it; parameters are bound by name, so their order in the array need not match the
            // column list.
            String sql = "insert into AttendanceRecords (UserID,DeviceID,DeviceModel,Longitude,Latitude,[Flag],[Type],[INFO],Created) values(@UserID,@DeviceID,@DeviceModel,@Longitude,@Latitude,@Flag,@Type,@Info,@Created)";

            DbParameter[] paras = new DbParameter[]
            {
                db.MakeInParam("UserID",record.UserID),
                db.MakeInParam("DeviceID",record.DeviceID),
                db.MakeInParam("DeviceModel",record.DeviceModel),
                db.MakeInParam("Longitude",record.Longitude),
                db.MakeInParam("Latitude",record.Latitude),
                db.MakeInParam("Flag",record.Flag),
                db.MakeInParam("Info",record.Info),
                db.MakeInParam("Type",record.Type),
                db.MakeInParam("Created",record.Created)
            };
            // True only when the insert affected at least one row.
            if (db.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///  考勤记录
        /// </summary>
        /// <returns></returns>
        public static List<AttendanceRecords> GetAttendanceRecordList(int userID)
        {
            // Returns all of the user's records with no ordering or limit; Type is not selected,
            // so it keeps its default on each returned record.
            String sql = "select AttendanceRecordID,UserID,DeviceID,DeviceModel,Longitude,Latitude,Created,Flag,Info from AttendanceRecords where userID=@userID";

            IDBHelper db = DBUtil.GetInstance();
            List<AttendanceRecords> list = new List<AttendanceRecords>();
            DataTable dt = new DataTable();
            db.Fill(dt, sql, db.MakeInParam("userID",userID));
            foreach (DataRow dr in dt.Rows)
            {
                AttendanceRecords record = new AttendanceRecords();
                record.AttendanceRecordID = Convert.ToInt32(dr["AttendanceRecordID"]);
                // AttendanceRecordID, UserID, Longitude, Latitude and Created are converted
                // directly, so a DBNull in any of them throws InvalidCastException.
                record.UserID = Convert.ToInt32(dr["UserID"]);
                record.DeviceModel = Convert.ToString(DBUtil.DB2Value(dr["DeviceModel"], ""));
                record.DeviceID = Convert.ToString(DBUtil.DB2Value(dr["DeviceID"], ""));
                record.Longitude = Convert.ToDouble(dr["Longitude"]);
                record.Latitude = Convert.ToDouble(dr["Latitude"]);
                record.Created = Convert.ToDateTime(dr["Created"]);
                record.Flag = Convert.ToInt32(DBUtil.DB2Value(dr["Flag"],0));
                // The column is selected as Info but read as INFO; DataRow name lookup is
                // case-insensitive when no two columns differ only by case, so it resolves.
                record.Info = Convert.ToString(DBUtil.DB2Value(dr["INFO"],""));
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// 根据用户取当天的记录
        /// </summary>
        /// <returns></returns>
        public static List<AttendanceRecords> GetTodayAttendanceRecordList(int userID, String beginTime, String endTime)
        {
            // BETWEEN includes both ends, so a record stamped exactly at endTime is returned.
            String sql = "select  AttendanceRecordID,UserID,DeviceID,DeviceModel,Longitude,Latitude,Created,Flag,Info from AttendanceRecords where userID=@userID and Created between @beginTime and @endTime";

            IDBHelper db = DBUtil.GetInstance();
            List<AttendanceRecords> list = new List<AttendanceRecords>();
            DataTable dt = new DataTable();
            // beginTime and endTime are bound as strings with no parsing in this method.
            DbParameter[] parm ={ 
                                  db.MakeInParam("UserID",userID),
                                  db.MakeInParam("beginTime",beginTime),
                                  db.MakeInParam("endTime",endTime)
                              };
            db.Fill(dt, sql, parm);
            foreach (DataRow dr in dt.Rows)
            {
                AttendanceRecords record = new AttendanceRecords();
                record.AttendanceRecordID = Convert.ToInt32(dr["AttendanceRecordID"]);
                record.UserID = Convert.ToInt32(dr["UserID"]);
                record.DeviceModel = Convert.ToString(DBUtil.DB2Value(dr["DeviceModel"], ""));
                record.DeviceID = Convert.ToString(DBUtil.DB2Value(dr["DeviceID"], ""));
                record.Longitude = Convert.ToDouble(dr["Longitude"]);
                record.Latitude = Convert.ToDouble(dr["Latitude"]);
                record.Created = Convert.ToDateTime(dr["Created"]);
                record.Flag = Convert.ToInt32(DBUtil.DB2Value(dr["Flag"],0));
                record.Info = Convert.ToString(DBUtil.DB2Value(dr["INFO"],""));
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// start is the number of newest matching records to skip and limit the page size; a limit
        /// of zero or less drops the TOP clause and returns every remaining row.
        /// </summary>
        public static List<AttendanceRecords> GetAttendanceRecordList(int start, int limit, Dictionary<string, string> dic_para)
        {


            IDBHelper db = DBUtil.GetInstance();
            // With limit 10 this produces select top 10 followed by the column list; with limit 0
            // the TOP clause is omitted.
            String sql = "select " 
                    + (limit > 0 ? " top " + limit.ToString() : "")
                    + " ar.AttendanceRecordID,ar.UserID,ar.DeviceID,ar.DeviceModel,ar.Longitude,ar.Latitude,ar.Created,ar.Flag,ar.Type,ar.Info from AttendanceRecords ar inner join userinfo u on ar.userid=u.userid ";

            String where_add_fields = string.Empty;//其他条件。

            String tables = string.Empty;

            #region 根据页面传入的参数动态生成其他查询条件。
            // Seeds the where text from USERService and receives, through tables, extra SQL placed
            // after the userinfo join; both go into the main query and again into the paging
            // subquery, so they must be valid in both places.
            where_add_fields = USERService.GetSQLSearchUserWhere(dic_para, out tables);
            List<DbParameter> paras = new List<DbParameter>();
            // Only the begin and end keys are handled here, each bound at most once since
            // dictionary keys are unique; Convert.ToDateTime throws FormatException for a value
            // that is not a date, before any query runs.
            foreach (KeyValuePair<String, String> pair in dic_para)
            {
                if ("begin".Equals(pair.Key))
                {
                    where_add_fields += " and ar.Created>=@begintime";
                    paras.Add(db.MakeInParam("begintime", Convert.ToDateTime(pair.Value)));
                }
                else if ("end".Equals(pair.Key))
                {
                    where_add_fields += " and ar.Created<=@endtime";
                    paras.Add(db.MakeInParam("endtime", Convert.ToDateTime(pair.Value)));
                }
            }
            #endregion

            List<AttendanceRecords> list = new List<AttendanceRecords>();
            DataTable dt = new DataTable();

            String orderby = " order by ar.AttendanceRecordID desc";

            #region 模拟逻辑分页
            // where 1=1 lets every appended condition start with and, even when there are none.
            sql += tables + " where 1=1 " + where_add_fields;
            String page_sql = "";
            if (start > 0)
            {
                // Excludes the first start IDs of the same filtered, ID-descending result; for
                // example start 20 and limit 10 skips the 20 newest matching IDs and the outer TOP
                // 10 returns rows 21 to 30. The subquery reuses the same parameter names, so one
                // parameter set serves both.
                page_sql = " and AttendanceRecordID not in ( select top " + start + " AttendanceRecordID from AttendanceRecords ar inner join userinfo u on ar.userid=u.userid " + tables + " where 1=1 " + where_add_fields + orderby + ")";
            }
            // The outer order must match the subquery's order by ar.AttendanceRecordID desc,
            // otherwise the skipped set and the returned page would not line up.
            sql += page_sql + orderby;
            #endregion
            db.Fill(dt, sql, paras.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                AttendanceRecords record = new AttendanceRecords();
                record.AttendanceRecordID = Convert.ToInt32(dr["AttendanceRecordID"]);
                record.UserID = Convert.ToInt32(dr["UserID"]);
                record.DeviceModel = Convert.ToString(DBUtil.DB2Value(dr["DeviceModel"], ""));
                record.DeviceID = Convert.ToString(DBUtil.DB2Value(dr["DeviceID"], ""));
                record.Longitude = Convert.ToDouble(dr["Longitude"]);
                record.Latitude = Convert.ToDouble(dr["Latitude"]);
                record.Created = Convert.ToDateTime(dr["Created"]);
                record.Flag = Convert.ToInt32(DBUtil.DB2Value(dr["Flag"], 0));
                // Type is read only by this search method.
                record.Type = Convert.ToString(DBUtil.DB2Value(dr["Type"], ""));
                record.Info = Convert.ToString(DBUtil.DB2Value(dr["INFO"], ""));
                list.Add(record);
            }
            return list;
        }
         
    }
}
