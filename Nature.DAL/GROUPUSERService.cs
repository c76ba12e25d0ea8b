/*
 * Manages the GroupUser membership table, where each row pairs a GroupID with a UserID. Reads look
 * up memberships by user or by group, and GetUsersByGroupID can filter on the userinfo locked
 * column. Writes add or remove links; the string overloads splice an id list passed through
 * DALUtil.CheckIntArray into an IN clause. GetGroupUserByUserIDs handles a long list of ids by
 * bulk copying them into a temporary table, so its create, copy, query, drop and commit must run
 * in that order on one connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;
namespace Nature.DAL
{
    public class GROUPUSERService
    {
        /// <summary>
        /// 读开所有用户组和用户对应信息
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static List<GROUPUSER> GetAllGroupUsers()
        {
            // Marked Obsolete; it loads every membership as GROUPUSER objects.
            string strSQL = @"select GroupID,UserID from GROUPUSER";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPUSER> GROUPUSERList = new List<GROUPUSER>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL);
            foreach (DataRow row in dt.Rows)
            {
                GROUPUSER groupUser = new GROUPUSER();
                groupUser.GroupID = Convert.ToInt32(row[0]);
                groupUser.UserID = Convert.ToInt32(row[1]);
                GROUPUSERList.Add(groupUser);
            }
            return GROUPUSERList;
        }

        /// <summary>
        /// 读取所有组所有人
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllGroupsUsers()
        {
            // Returns the raw two-column table instead of mapping rows to objects.
            IDBHelper accessor = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            string sql = "select GroupID,UserID from GroupUser";
            accessor.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 读开所有用户组和用户组名称对应信息
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetAllGroupUsersTable()
        {
            // The left join keeps memberships whose group row is gone, with a null Name for those
            // rows.
            string strSQL = @"select gu.GroupID,UserID,gi.Name from GROUPUSER gu left join GroupInfo gi on gu.GroupID=gi.GroupID";
            IDBHelper accessor = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL);
            return dt;
        }

        /// <summary>
        /// 根据用户ID拿到该用户所在的所有分组
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<GROUPINFO> GetAllGroupsByUserID(int userID)
        {
            string strSQL = @"select GroupID from GROUPUSER where UserID = @userID";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPINFO> groupList = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            accessor.Fill(dt,strSQL, accessor.MakeParameters("userID", userID));
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO groupInfo = new GROUPINFO();
                // Runs a separate GetGroupByID query for each membership. When the group row no
                // longer exists, GetGroupByID returns null and that null is added to the list.
                groupInfo = GROUPINFOService.GetGroupByID(Convert.ToInt32(row[0]));
                groupList.Add(groupInfo);
            }
            return groupList;
        }
        
        /// <summary>
        /// 通过用户获取用户组
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<int> GetGroupsByUserID(int userID)
        {
            // Returns only the group ids, without loading the group rows.
            string strSQL = @"select GroupID from GROUPUSER where UserID = @userID";
            IDBHelper accessor = DBUtil.GetInstance();
            List<int> groupids = new List<int>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL, accessor.MakeParameters("userID", userID));
            foreach (DataRow row in dt.Rows)
            {
                groupids.Add(Convert.ToInt32(row[0]));
            }
            return groupids;
        }
        

        /// <summary>
        /// 通过组别获取用户
        /// </summary>
        /// <param name="GroupID"></param>
        /// <param name="locked">传入0或1为取得被锁定或未被锁定的用户，传入其他值则取出所有用户。</param>
        /// <returns></returns>
        public static List<int> GetUsersByGroupID(int GroupID, int locked)
        {
            string strSQL = @"select UserID from GROUPUSER where GroupID = @GroupID";
            // A locked value of 0 or above adds the filter, and any negative value returns every
            // member. Example: locked = 1 appends "and userID in (select UserID from userinfo
            // where locked=1)".
            if (locked >= 0)
            {
                strSQL += " and userID in (select UserID from userinfo where locked=" + locked + ")";
            }
            IDBHelper accessor = DBUtil.GetInstance();
            List<int> userids = new List<int>();
            DataTable dt = new DataTable();
            // GroupID 0 means all memberships. It replaces the SQL, keeping the locked filter,
            // and a user in several groups appears once.
            if(GroupID == 0)
            {
                strSQL = @"select distinct UserID from GROUPUSER ";
                if (locked >= 0)
                {
                    // With no GroupID condition, the lock filter has to begin with where instead
                    // of and.
                    strSQL += " where userID in (select UserID from userinfo where locked=" + locked + ")";
                }
                accessor.Fill(dt, strSQL);
            }
            else
            {
                // The GroupID parameter is bound only on this path, because the GroupID 0 query
                // has no @GroupID in it.
                accessor.Fill(dt, strSQL, accessor.MakeParameters("GroupID", GroupID));
            }
            foreach (DataRow row in dt.Rows)
            {
                // Reads by column name, so both queries must return the column as UserID.
                userids.Add(Convert.ToInt32(row["UserID"]));
            }
            return userids;
        }

        /// <summary>
        /// 新增用户和用户组对应关系
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool AddGroupUser(int groupID, int userID)
        {
            // The existence check is part of the same statement, so adding a membership that
            // already exists inserts nothing and the method returns false.
            string strSQL =
                                @"if not exists (select * from groupuser where GROUPID=@GroupID and USERID=@UserID) insert into GROUPUSER (GroupID,UserID) values (@GroupID,@UserID)";
            IDBHelper accessor = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                accessor.MakeInParam("GroupID",groupID),
                accessor.MakeInParam("UserID",userID)
            };
            if (accessor.ExecuteNonQuery(strSQL, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据用户ID删除用户与用户组之间的关联
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool DelGroupUserByUserID(int userID)
        {
            string strSQL = @"delete from GROUPUSER where UserID = @UserID";
            IDBHelper accessor = DBUtil.GetInstance();
            // Removes the user from every group; false means the user had no memberships.
            if (accessor.ExecuteNonQuery(strSQL, 
                accessor.MakeInParam("UserID", userID)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据用户ID删除一些用户与用户组之间的关联
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public static bool DelGroupUser(string userIDs)
        {
            // userIDs is a comma-separated id list that passes through DALUtil.CheckIntArray
            // before it is placed inside the IN clause.
            string strSQL = @"delete from GROUPUSER where UserID in (" + DALUtil.CheckIntArray(userIDs) + ")";
            IDBHelper accessor = DBUtil.GetInstance();
            if (accessor.ExecuteNonQuery(strSQL) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据用户ID删除一些用户与用户组之间的关联(除开用户组由用户自己维护的情况
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public static bool DelGroupUser2(string userIDs)
        {
            // Like DelGroupUser(string), but memberships in groups with a CreateID above 0 are
            // kept. Example: a user in group 4 (CreateID 0) and group 9 (CreateID 15) loses only
            // the group 4 link.
            string strSQL = @"delete from GROUPUSER where UserID in (" + DALUtil.CheckIntArray(userIDs) + ") and GroupID not in (select GroupID from GroupInfo where CreateID>0)";
            IDBHelper accessor = DBUtil.GetInstance();
            if (accessor.ExecuteNonQuery(strSQL) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断某用户是否属于某用户组
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool checkGroupUsers(int groupID, int userID)
        {
            // Counts the matching pair, so any count above 0 means the user belongs to the group.
            string strSQL = @"select count(*) from GROUPUSER where UserID = @userID and GroupID = @groupID";
            IDBHelper accessor = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                accessor.MakeInParam("groupID",groupID),
                accessor.MakeInParam("userID",userID)
            };
            if (Convert.ToInt32(accessor.ExecuteScalar(strSQL, parameters)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除用户组与用户对应关系
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool DelGroupUser(int groupID, int userID)
        {
            // Removes one membership; false means that pair was not linked.
            string strSQL = @"delete from GROUPUSER where groupID=@groupID and userID=@userID";
            IDBHelper accessor = DBUtil.GetInstance();
            if (accessor.ExecuteNonQuery(strSQL, accessor.MakeInParam("groupID", groupID), accessor.MakeInParam("userID", userID)) > 0)
            {
                return true;
            }
            return false;
        }

        //为了高效查询
        public static DataTable GetGroupUserByUserIDs(List<int> userIDs)
        {
            DataTable dt = new DataTable();
            IDBHelper accessor = DBUtil.GetInstance();
            // The transaction is begun first because the temporary table #UserIDs exists only on
            // the session that created it, so the create, bulk copy, select and drop must all
            // share the accessor's connection.
            IDbTransaction dbTran = accessor.BeginTransaction();
            accessor.ExecuteNonQuery("create table #UserIDs(UserID int not null)");
            IDbConnection conn = accessor.GetDbConnection();
            DataTable usetbl = new DataTable();
            // A one-column table with one row per id feeds the bulk copy. An empty list leaves
            // #UserIDs empty, and the query then returns no rows.
            usetbl.Columns.Add("UserID", typeof(int));
            foreach (int n in userIDs)
                usetbl.Rows.Add(new object[] { n });

            // The casts to SqlConnection and SqlTransaction assume the accessor is backed by
            // SqlClient. BatchSize 100 sends the rows in groups of 100, so 250 ids go over in 3
            // batches.
            System.Data.SqlClient.SqlBulkCopy fasttbcopy = new System.Data.SqlClient.SqlBulkCopy(conn as System.Data.SqlClient.SqlConnection, System.Data.SqlClient.SqlBulkCopyOptions.Default, dbTran as System.Data.SqlClient.SqlTransaction)
            {
                DestinationTableName = "#UserIDs",
                BatchSize = 100,
            };
            // Maps the source UserID column to the UserID column of #UserIDs by name.
            System.Data.SqlClient.SqlBulkCopyColumnMapping sqlstrpMapping = new System.Data.SqlClient.SqlBulkCopyColumnMapping("UserID", "UserID");
            fasttbcopy.ColumnMappings.Add(sqlstrpMapping);
            fasttbcopy.WriteToServer(usetbl);

            string strSQL = @"select GroupID,UserID from groupuser where userid in (select userid from #UserIDs)";  //第一张表,自身字段

            // Returns GroupID and UserID for every membership of the listed users; a user who is
            // in several groups appears once per group.
            accessor.Fill(dt, strSQL);
            // The temporary table is dropped before the commit, so the connection is left without
            // #UserIDs.
            accessor.ExecuteNonQuery("drop table #UserIDs");
            accessor.CommitTransaction();
            return dt;
        }
    }
}
