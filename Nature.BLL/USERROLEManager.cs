/*
 * Gives the business layer access to user-role links. Most methods pass their arguments straight
 * to USERROLEService and return its result. GetRoles is the exception: it first tries the cached
 * users table from CacheManager, and falls back to the data layer when the cache has nothing
 * usable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.DAL;
using Nature.Model;
using Nature.DAL.Util;
using Nature.Common;

namespace Nature.BLL
{
    public class USERROLEManager
    {
        public static List<Nature.Model.USERROLE> GetAllGroupUsers()
        {
            return Nature.DAL.USERROLEService.GetAllGroupUsers();
        }

        public static Nature.Model.USERROLE GetUserRole(int userID, int roleID)
        {
            return Nature.DAL.USERROLEService.GetUserRole(userID, roleID);
        }

        public static List<int> GetRolessByUserID(int userID)
        {
            return Nature.DAL.USERROLEService.GetRolessByUserID(userID);
        }

        /// <summary>
        /// Reads the role IDs from the comma-separated RoleIDs column of the first cached users row
        /// whose userID matches. For example, "3,7" gives [3, 7]. When no row matches, or the
        /// column comes back empty, the roles are read from USERROLEService.GetRoles instead.
        /// </summary>
        public static List<int> GetRoles(int userID)
        {
            // userID is an int, so joining it into the DataTable.Select filter gives a plain
            // numeric comparison on the cached table.
            DataRow[] rows = CacheManager.GetCache_USERS().Select("userID=" + userID);
            if (rows.Length>0)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "USERROLEManager.GetRoles", "正在尝试从USERS_Cache中获得用户" +userID + "的RoleIDs");
                string roleIDStr = DBUtil.DB2Value(rows[0]["RoleIDs"], "").ToString();
                if (!String.IsNullOrEmpty(roleIDStr))
                {
                    string[] roleIDs = roleIDStr.Split(',');
                    List<int> roleIDsInt = new List<int>();
                    foreach (string roleID in roleIDs)
                    {
                        // Each piece must parse as an integer. A blank or non-numeric piece, such
                        // as one left by a trailing comma, makes Convert.ToInt32 throw instead of
                        // reaching the fallback.
                        roleIDsInt.Add(Convert.ToInt32(roleID));
                    }
                    Logger.Log(Logger.LEVEL.DEBUG, "USERROLEManager.GetRoles", "从USERS_Cache中获得用户" + userID + "的RoleIDs");
                    return roleIDsInt;
                } 
                Logger.Log(Logger.LEVEL.DEBUG, "USERROLEManager.GetRoles", "未能从USERS_Cache中获得用户" + userID + "的RoleIDs");
                // A cached row with an empty RoleIDs value is not taken to mean "no roles"; the
                // data layer is asked as well.
                return Nature.DAL.USERROLEService.GetRoles(userID);
            }
            return Nature.DAL.USERROLEService.GetRoles(userID);
        }

        public static bool AddUserRole(int userid, int roleid)
        {
            return Nature.DAL.USERROLEService.AddUserRole(userid, roleid);
        }

        public static bool DelUserRole(int userid, int roleid)
        {
            return Nature.DAL.USERROLEService.DelUserRole(userid, roleid);
        }

        public static bool DelUserRoleByUserID(int userID)
        {
            return USERROLEService.DelUserRoleByUserID(userID);
        }
    }
}
