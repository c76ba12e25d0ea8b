/*
 * Reads, grants and removes per-course rights for users in the UserCoursePermissions table, joined
 * to RightItem for each right's name. Each method builds its own helper and statement, and the two
 * writers report success from the affected row count.
 */
using System;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Model;
using System.Data;
using System.Data.OracleClient;

namespace Nature.DAL
{
    public class UserCoursePermissionsService
    {
        /// <summary>
        /// 获取所有
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllUserCoursePermissions(int userID)
        {
            // A userID of 0 or less skips the filter and returns every user's course rights; the
            // parameter is still passed but the SQL does not use it.
            string strSql = @"select userID,CourseID,ucp.rightID,ri.Name from UserCoursePermissions ucp inner join RightItem ri on ri.RightID=ucp.rightID";
            if (userID > 0)
                strSql += " where userID=@userID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable data = new DataTable();
            dbHelper.Fill(data, strSql, dbHelper.MakeInParam("userID", userID));

            return data;

        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="CourseID"></param>
        /// <returns></returns>
        public static bool DelUserCoursePermissions(int userID, int CourseID)
        {
            // Removes every right the user holds on the course, not only one rightID.
            string strSql = "delete from UserCoursePermissions where UserID = @userID and CourseID = @CourseID";
            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("userID",userID),
                dbHelper.MakeInParam("CourseID",CourseID)
            };
            if (dbHelper.ExecuteNonQuery(strSql, parameters) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="CourseID"></param>
        /// <param name="rightID"></param>
        /// <returns></returns>
        public static bool AddUserCoursePermissions(int userID, int CourseID, int rightID)
        {
            string strSql = " insert into UserCoursePermissions (UserID,CourseID,rightID) values (@UserID,@CourseID,@rightID) ";
                                   
            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters = new DbParameter[] 
            {
                dbHelper.MakeInParam("UserID",userID),
                dbHelper.MakeInParam("CourseID",CourseID),
                dbHelper.MakeInParam("rightID",rightID)
            };
            // Convert.ToBoolean on the affected row count gives true for one inserted row and
            // false for zero.
            return Convert.ToBoolean(dbHelper.ExecuteNonQuery(strSql, parameters));
        }
    }
}
