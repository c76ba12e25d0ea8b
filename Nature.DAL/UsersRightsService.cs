/*
 * Reads and edits the UsersRights table, whose rows pair a UserID with a RightID. Each static
 * method runs one statement through a helper from DBUtil.GetInstance. The reads return the whole
 * table, the right IDs of one user, one pair, or just whether a user has any row, and the RightID
 * column lands in the RightItemID property. AddUserPermission and DelUserPermission change one
 * pair at a time and return true when at least one row is affected.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;

namespace Nature.DAL
{
   public class UsersRightsService
    {
       /// <summary>
       /// 获取权限表的所有内容
       /// </summary>
       public static List<UsersRights> GetAllUserPermission()
       {
           // Unfiltered, so every pair in the table is loaded at once. An empty table gives an
           // empty list.
           string Sql = "select UserID,RightID from UsersRights";
           IDBHelper dbHelper = DBUtil.GetInstance();
           DataTable dt = new DataTable();
           dbHelper.Fill(dt, Sql);
           List<Nature.Model.UsersRights> ulist = new List<UsersRights>();
           foreach (DataRow row in dt.Rows)
           {
               UsersRights uRights = new UsersRights();
               uRights.UserID = Convert.ToInt32(row[0]);
               uRights.RightItemID = Convert.ToInt32(row[1]);
               ulist.Add(uRights);
           }
           return ulist;
       }
       /// <summary>
       /// 检查用户是否存在于表中
       /// </summary>
       /// <param name="userID">用户ID</param>
       /// <returns>存在返回true,否则为false</returns>
       public static bool checkUserRights(int userID)
       {
           // Counts the user's rows. A user holding rights 3 and 7 gives a count of 2 and true,
           // and a user with no rows gives 0 and false.
           string Sql = "select count(*) from UsersRights where UserID=@UserID";        
           IDBHelper dbHelper = DBUtil.GetInstance();
           int count =Convert.ToInt32(dbHelper.ExecuteScalar(Sql, dbHelper.MakeParameters("UserID", userID)));
           if (count > 0)
               return true;
           return false;
       }
       /// <summary>
       /// 通过userid获取权限List;
       /// </summary>
       public static List<int> GetPermissionIDsByuserID(int userID)
       {
           // Returns only the right IDs, in the order the database returns them. A user with no
           // rows gives an empty list, not null.
           string Sql = "select RightID from UsersRights where UserID = @UserID";
           List<int> listPermissions = new List<int>();
           IDBHelper dbHelper = DBUtil.GetInstance();
           DataTable dt = new DataTable();
           dbHelper.Fill(dt, Sql, dbHelper.MakeParameters("UserID", userID));
           foreach (DataRow row in dt.Rows)
           {
               listPermissions.Add(Convert.ToInt32(row[0]));
           }
           return listPermissions;
       }
        /// <summary>
        /// 通过userID和permissionID查询
        /// </summary>
        /// <param name="userID">userID</param>
        /// <param name="permissionID">permissionID</param>
        /// <returns>UsersRights对象</returns>
        public static UsersRights GetUserPermission(int userID, int permissionID)
       {
           // Works as an existence test for one pair. It returns an object echoing both IDs when
           // the pair is stored, otherwise null, and reads only the first row if the pair appears
           // more than once.
           string Sql = "select UserID,RightID from UsersRights where UserID = @UserID and RightID = @RightID";
           IDBHelper dbHelper = DBUtil.GetInstance();
           DbParameter[] dbs=new DbParameter[]{
               dbHelper.MakeInParam("UserID",userID),
               dbHelper.MakeInParam("RightID",permissionID)
           };
           using (IDataReader reader = dbHelper.ExecuteReader(Sql, dbs))
           {
               if (reader.Read())
               {
                   UsersRights uRights = new UsersRights();
                   uRights.UserID = Convert.ToInt32(reader[0]);
                   uRights.RightItemID = Convert.ToInt32(reader[1]);
                   reader.Close();
                   reader.Dispose();
                   return uRights;
               }
               reader.Close();
               reader.Dispose();
               return null;
           }
       }
       /// <summary>
       /// 添加权限
       /// </summary>
       /// <param name="userID">用户ID</param>
       /// <param name="rightID">权限ID</param>
       /// <returns>添加成功放回true,否则为false</returns>
       public static bool AddUserPermission(int userID,int rightID)
       {
           // There is no existence guard here, unlike BillService.AddBill, so a repeated pair is
           // sent to the table as is. GetUserPermission can be called first to test for it.
           string Sql = "insert into UsersRights (UserID,RightID) values (@UserID,@RightID)";
           IDBHelper dbHelper = DBUtil.GetInstance();
           DbParameter[] dbs = new DbParameter[]{
               dbHelper.MakeInParam("UserID",userID),
                dbHelper.MakeInParam("RightID",rightID)
           };
           if (dbHelper.ExecuteNonQuery(Sql, dbs) > 0)
               return true;
           return false;
       }
       /// <summary>
       /// 删除权限
       /// </summary>
       /// <param name="userID">用户ID</param>
       /// <param name="rightID">权限ID</param>
       /// <returns>删除成功放回true,否则为false</returns>
       public static bool  DelUserPermission(int userID, int rightID)
       {
           // Removes every row matching the pair, so duplicates go together. Returns false when
           // the pair was not present.
           string Sql = "delete from UsersRights where UserID = @userID and RightID = @RightID";
           IDBHelper dbHelper = DBUtil.GetInstance();
           DbParameter[] dbs = new DbParameter[]{
               dbHelper.MakeInParam("userID",userID),
               dbHelper.MakeInParam("RightID",rightID)
                
           };
           if (dbHelper.ExecuteNonQuery(Sql, dbs) > 0)
               return true;
           return false;
       }
    }
}
