/*
 * Provides static create, read, update and delete operations on the AttendancePlace table. Each
 * operation gets a database helper from DBUtil.GetInstance and runs parameterised SQL through it.
 * Writes report success as a boolean taken from the affected-row count. The list read fills a
 * DataTable and maps each row to an AttendancePlace. No state is kept between calls, so the
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Model;

namespace Nature.DAL
{
    /// <summary>
    /// 考勤点服务类
    /// </summary>
    public class AttendancePlaceService
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="place">点</param>
        /// <returns></returns>
        public static bool AddAttendancePlace(AttendancePlace place)
        {
            IDBHelper db = DBUtil.GetInstance();
            // Created is stamped by the server's getdate() rather than taken from the argument, so
            // any Created value on place is ignored; PlaceID is not supplied and LastUpdated is
            // not written by this statement.
            String sql = "insert into AttendancePlace (CreateID,Name,Longitude,Latitude,Created) values(@CreateID,@Name,@Longitude,@Latitude,getdate())";

            DbParameter[] paras = new DbParameter[]
            {
                db.MakeInParam("CreateID",place.CreateID),
                db.MakeInParam("Name",place.Name),
                db.MakeInParam("Longitude",place.Longitude),
                db.MakeInParam("Latitude",place.Latitude)
            };
            // True only when the insert affected at least one row.
            if (db.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 读取地点
        /// </summary>
        /// <returns></returns>
        public static List<AttendancePlace> GetAttendancePlaceList()
        {
            // No filter or ordering, so every place is returned in whatever order the database
            // yields, and an empty table gives an empty list.
            String sql = "select PlaceID,CreateID,[Name],Longitude,Latitude,Created,LastUpdated from AttendancePlace";

            IDBHelper db = DBUtil.GetInstance();
            List<AttendancePlace> list = new List<Nature.Model.AttendancePlace>();
            DataTable dt = new DataTable();
            db.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                AttendancePlace place = new AttendancePlace();
                // PlaceID, Created and LastUpdated are converted directly, so a DBNull in any of
                // them makes Convert throw InvalidCastException and aborts the whole read;
                // CreateID, Longitude and Latitude are first passed through DBUtil.DB2Value with 0
                // as its second argument.
                place.PlaceID = Convert.ToInt32(dr["PlaceID"]);
                place.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"],0));
                // Convert.ToString turns a DBNull name into an empty string rather than null.
                place.Name = Convert.ToString(dr["Name"]);
                place.Longitude = Convert.ToDouble(DBUtil.DB2Value(dr["Longitude"], 0));
                place.Latitude = Convert.ToDouble(DBUtil.DB2Value(dr["Latitude"], 0));
                place.Created = Convert.ToDateTime(dr["Created"]);
                place.LastUpdated = Convert.ToDateTime(dr["LastUpdated"]);
                list.Add(place);
            }
            return list;
        }

        /// <summary>
        /// 更新考勤点
        /// </summary>
        /// <param name="place">考勤点</param>
        /// <returns></returns>
        public static bool UpdateAttendancePlace(AttendancePlace place)
        {
            // Rows are matched by PlaceID only, and Created and LastUpdated are left as they are.
            String sql = "update AttendancePlace set CreateID=@CreateID, name=@name,Longitude=@Longitude,Latitude=@Latitude where PlaceID=@PlaceID";

            IDBHelper db = DBUtil.GetInstance();

            DbParameter[] paras = new DbParameter[]
            {
                db.MakeInParam("PlaceID",place.PlaceID),
                db.MakeInParam("CreateID",place.CreateID),
                db.MakeInParam("name",place.Name),
                db.MakeInParam("Longitude",place.Longitude),
                db.MakeInParam("Latitude",place.Latitude)
            };
            // A PlaceID that matches no row affects zero rows and yields false rather than an
            // exception.
            if (db.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="placeID">点ID</param>
        /// <returns></returns>
        public static bool DelAttendancePlace(int placeID)
        {
            String sql = "delete from AttendancePlace where  PlaceID=@PlaceID";

            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]
            {
                db.MakeInParam("PlaceID",placeID)
            };
            // As with the update, deleting a PlaceID that no longer exists returns false.
            if (db.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
