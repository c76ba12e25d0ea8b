/*
 * Manages the GroupRole link table, where each row pairs a GroupID with a RoleID. Reads return
 * link objects or plain id lists in either direction, and GetRoleIDsByUserID joins through
 * GroupUser to collect the roles a user receives through group membership. Writes add or remove
 * one link, or remove every link for one role or one group. Each method gets its own IDBHelper
 * from DBUtil and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;
namespace Nature.DAL
{
    public class GROUPROLEService
    {
        /// <summary>
        /// 读取所有用户组和角色对应关系
        /// </summary>
        /// <returns></returns>
        [ObsoleteAttribute]
        public static List<GROUPROLE> GetAllGroupRoles()
        {
            // Loads the whole GroupRole table; the method is marked Obsolete, so the compiler
            // warns its callers.
            string strSQL = @"select GroupID,RoleID from GROUPROLE";
            IDBHelper accessor = DBUtil.GetInstance();
            List<GROUPROLE> GROUPROLEList = new List<GROUPROLE>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL);
            foreach (DataRow row in dt.Rows)
            {
                GROUPROLE groupRole = new GROUPROLE();
                groupRole.GroupID = Convert.ToInt32(row[0]);
                groupRole.RoleID = Convert.ToInt32(row[1]);
                GROUPROLEList.Add(groupRole);
            }
            return GROUPROLEList;
        }

        /// <summary>
        /// 读取用户组和角色的对应关系
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static GROUPROLE GetGrouRole(int groupID, int roleID)
        {
            // Returns the link when this exact pair exists and null when it does not, so a
            // non-null result means the group holds the role.
            string strSQL = @"select GroupID,RoleID from GROUPROLE where GroupID = @groupID and RoleID = @roleID";
            IDBHelper accessor = DBUtil.GetInstance();
            using (IDataReader dr = accessor.ExecuteReader(strSQL, 
                accessor.MakeInParam("groupID", groupID), 
                accessor.MakeInParam("roleID", roleID)))
            {
                if (dr.Read())
                {
                    GROUPROLE groupRole = new GROUPROLE();
                    groupRole.GroupID = Convert.ToInt32(dr[0]);
                    groupRole.RoleID = Convert.ToInt32(dr[1]);
                    dr.Close();
                    dr.Dispose();
                    return groupRole;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 根据用户组ID读取指定的权限
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static List<int> GetGroupRoleByGroupID(int groupID)
        {
            // Gives the role ids linked to one group, in the order the database returns them; an
            // empty list means the group has no roles.
            string strSQL = @"select RoleID from GROUPROLE where GroupID = @groupID";
            IDBHelper accessor = DBUtil.GetInstance();
            List<int> GROUPROLEList = new List<int>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL, accessor.MakeParameters("groupID", groupID));
            foreach (DataRow row in dt.Rows)
            {
                GROUPROLEList.Add(Convert.ToInt32(row[0]));
            }
            return GROUPROLEList;
        }
        
        /// <summary>
        /// 根据角色读取指定的用户组
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static List<int> GetGroupRoleByRoleID(int roleID)
        {
            // The reverse of GetGroupRoleByGroupID: the ids of every group linked to the role.
            string strSQL = @"select GroupID from GROUPROLE where RoleID = @roleID";
            IDBHelper accessor = DBUtil.GetInstance();
            List<int> GROUPROLEList = new List<int>();
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL, accessor.MakeParameters("roleID", roleID));
            foreach (DataRow row in dt.Rows)
            {
                GROUPROLEList.Add(Convert.ToInt32(row[0]));
            }
            return GROUPROLEList;
        }

        /// <summary>
        /// 根据用户ID读取所在用户组拥有的菜单权限
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<int> GetRoleIDsByUserID(int userID)
        {
            // distinct makes a role reached through several groups appear once. Example: a user in
            // groups 1 and 2 that both hold role 7 gets [7], not [7, 7].
            string strSQL = @"select distinct RoleID from GroupRole as gr inner join GroupUser as gu on gr.Groupid = gu.Groupid where userid = @userid";
            IDBHelper accessor = DBUtil.GetInstance();
            List<int> roleIDs = new List<int>();
           
            DataTable dt = new DataTable();
            accessor.Fill(dt, strSQL, accessor.MakeParameters("userid", userID));
            foreach (DataRow row in dt.Rows)
            {
                roleIDs.Add(Convert.ToInt32(row[0]));
            }
            return roleIDs;
        }

        /// <summary>
        /// 增加权限菜单与用户组对应关系
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static bool AddGroupRole(int groupID, int roleID)
        {
            // The existence check runs in the same statement as the insert, so adding a pair that
            // already exists inserts nothing.
            string strSQL = @"if not exists(select roleid from GROUPROLE where GroupID=@GroupID and RoleID=@RoleID) insert into GROUPROLE (GroupID,RoleID) values (@GroupID,@RoleID)";
            IDBHelper accessor = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[] { accessor.MakeInParam("GroupID", groupID), accessor.MakeInParam("RoleID", roleID) };
            // A pair that already existed reports 0 affected rows, so the method returns false for
            // it as well as for a failed insert.
            if (accessor.ExecuteNonQuery(strSQL, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除权限菜单与用户组对应关系
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static bool DelGroupRole(int groupID, int roleID)
        {
            string strSQL = @"delete from GROUPROLE where GroupID = @GroupID and RoleID = @RoleID";
            IDBHelper accessor = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                accessor.MakeInParam("GroupID",groupID),
                accessor.MakeInParam("RoleID",roleID)
            };
            // Returns false when the pair was not linked, since nothing was deleted.
            if (accessor.ExecuteNonQuery(strSQL, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除权限菜单与用户组对应关系
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static bool DelGroupRoleByRoleID(int roleID)
        {
            string strSQL = @"delete from GROUPROLE  where RoleID = @RoleID";
            IDBHelper accessor = DBUtil.GetInstance();
            // False means no links with this role existed; it does not by itself signal an error.
            if (accessor.ExecuteNonQuery(strSQL, accessor.MakeParameters("RoleID", roleID)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除权限菜单与用户组对应关系
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static bool DelGroupRoleByGroupID(int groupID)
        {
            string strSQL = @"delete from GROUPROLE  where GroupID = @GroupID";
            IDBHelper accessor = DBUtil.GetInstance();
            // False means the group had no role links to delete.
            if (accessor.ExecuteNonQuery(strSQL, accessor.MakeParameters("GroupID", groupID)) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
