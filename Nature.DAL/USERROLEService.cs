/*
 * Reads, adds and removes rows of the USERROLE table, which links UserID to RoleID. Each method
 * gets its own helper from DBUtil.GetInstance() and runs a single parameterized statement with no
 * shared state. Rows are read by column position, so each mapping depends on the column order in
 * its select. GetRoles also walks GroupUser and GroupRole to include roles a user gets through
 * group membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class USERROLEService
    {
        /// <summary>
        /// Returns every user-role pair in USERROLE as objects, with UserID taken from column 0 and
        /// RoleID from column 1.
        /// </summary>
        public static List<USERROLE> GetAllGroupUsers()
        {
            string strSQL = "select UserID,RoleID from USERROLE";

            List<USERROLE> userRoles = new List<USERROLE>();

            IDBHelper db = DBUtil.GetInstance();	//创建数据库对象   
            DataTable dt = new DataTable();
            db.Fill(dt, strSQL);
            foreach (DataRow dr in dt.Rows)
            {
                USERROLE userRole = new USERROLE();
                userRole.UserID = Convert.ToInt32(dr[0]);
                userRole.RoleID = Convert.ToInt32(dr[1]);
                userRoles.Add(userRole);
            }
            return userRoles;
        }

        /// <summary>
        /// Looks up one exact user and role pair and returns it, or null when the pair is not
        /// assigned.
        /// </summary>
        public static USERROLE GetUserRole(int userID, int roleID)
        {
            string strSQL = "select UserID,RoleID from USERROLE where UserID = @UserID and RoleID = @RoleID";
            IDBHelper db = DBUtil.GetInstance();	//创建数据库对象     
            var inParams = new DbParameter[]{
                db.MakeInParam("userID", userID),
                db.MakeInParam("roleID", roleID)
            };
            using (IDataReader dr = db.ExecuteReader(strSQL, inParams))
            {
                if (dr.Read())
                {
                    USERROLE outUserRole = new USERROLE();
                    outUserRole.UserID = Convert.ToInt32(dr[0]);
                    outUserRole.RoleID = Convert.ToInt32(dr[1]);
                    dr.Close();
                    dr.Dispose();
                    return outUserRole;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 获取用户指定的角色列表
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<int> GetRolessByUserID(int userID)
        {
            // Returns only roles assigned directly in USERROLE, without any that come through
            // groups; a user with none gives an empty list.
            string strSQL = "select RoleID from USERROLE where UserID = @userID";

            IDBHelper db = DBUtil.GetInstance();	//创建数据库对象   
            List<int> roles = new List<int>();
            DataTable dt = new DataTable();
            db.Fill(dt, strSQL, db.MakeParameters("userID", userID));
            foreach (DataRow dr in dt.Rows)
            {
                roles.Add(Convert.ToInt32(dr[0]));
            }
            return roles;
        }
        /// <summary>
        /// 获取所有的角色(直接分配的,与任意组的角色)
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<int> GetRoles(int userID)
        {
            // UNION merges the direct roles with roles of every group the user belongs to and
            // removes duplicates, so a role held both ways appears once. For example, direct {1,2}
            // and group {2,5} give {1,2,5}, in no guaranteed order.
            string strSQL = "select RoleID from USERROLE where UserID = @userID union ";
            // Both halves use the same @userID parameter, so one parameter serves the whole query.
            strSQL += " (select RoleID from GroupRole where GroupId in (select GroupId from GroupUser where UserID = @userID))";
            IDBHelper db = DBUtil.GetInstance();	//创建数据库对象   
            List<int> roles = new List<int>();
            DataTable dt = new DataTable();
            db.Fill(dt, strSQL, db.MakeParameters("userID", userID));
            foreach (DataRow dr in dt.Rows)
            {
                roles.Add(Convert.ToInt32(dr[0]));
            }
            return roles;
        }
        /// <summary>
        /// 增加用户角色
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public static bool AddUserRole(int userid, int roleid)
        {
            try
            {
                IDBHelper db = DBUtil.GetInstance();	//创建数据库对象   
                DbParameter[] Parameters ={
                                                db.MakeInParam("userid", userid),
                                                db.MakeInParam("roleid", roleid)
                                             };
                // The "if not exists" guard keeps the pair unique: adding an existing pair inserts
                // nothing, affects 0 rows and makes the method return false.
                string strSQL = "if not exists (select * from UserRole where UserID=@userid and RoleID=@roleid) insert into USERROLE (UserID,RoleID) values (@userid,@roleid)";
                if (db.ExecuteNonQuery(strSQL, Parameters) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any database error is printed to the console and reported as false, the same
                // result as a duplicate pair, so callers cannot tell the two apart.
                Console.WriteLine(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 删除用户角色
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="roleid"></param>
        /// <returns></returns>
        public static bool DelUserRole(int userid, int roleid)
        {
            string strSQL = "delete from USERROLE where UserID = @userID and RoleID = @roleID";
            IDBHelper db = DBUtil.GetInstance();	//创建数据库对象 
            DbParameter[] Parameters ={
                                              db.MakeInParam("userID", userid),
                                              db.MakeInParam("roleID", roleid)
                                          };
            // Returns false when the pair was not assigned, since the delete then affects no rows.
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
        /// Removes every direct role of the user; group-based roles in GroupRole are untouched.
        /// </summary>
        public static bool DelUserRoleByUserID(int userID)
        {
            string strSQL = "delete from USERROLE  where UserID = @userID";
            IDBHelper db = DBUtil.GetInstance();	//创建数据库对象 

            // Returns false when the user had no direct roles to delete.
            if (db.ExecuteNonQuery(strSQL, db.MakeParameters("userID", userID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

    }
}
