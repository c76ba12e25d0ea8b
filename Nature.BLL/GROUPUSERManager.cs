/*
 * Tracks which users belong to which groups and turns group IDs into display names. A user's
 * groups are read first from the comma-separated GroupIDs column of the cached users DataTable,
 * and from GROUPUSERService only when the user row is not cached. AddGroupUser writes through the
 * service and then rewrites that cached column, which keeps the cache-first read in step. The
 * GetGroupNames overloads map IDs to '|'-joined names or paths using the cached group list.
 * GetAdminGroupsByUserID picks the groups a user may administer from roles and a right item.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using System.Data;
using Nature.DAL.Util;
using Nature.Common;

namespace Nature.BLL
{
	public class GROUPUSERManager
	{

        #region 组织机构用户关系函数

        public static List<GROUPUSER> GetAllGroupUsers()
        {
            return GROUPUSERService.GetAllGroupUsers();
        }

        /// <summary>
        /// [Obsolete]
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetAllGroupUsersTable()
        {
            return GROUPUSERService.GetAllGroupUsersTable();
        }

        public static string GetGroupNames(int userID)
        {
            // Goes through the [Obsolete] (int, bool) overload with hasPath false.
            return GetGroupNames(userID, false);
        }
        public static string GetGroupNames(string groupIDs,bool hasPath)
        {
            List<int> gids = new List<int>();
            // A null or empty string gives an empty ID list and so an empty result;
            // Convert.ToInt32 throws on a non-numeric entry.
            if (!string.IsNullOrEmpty(groupIDs))
            {
                string[] idTexts = groupIDs.Split(',');
                foreach (string s in idTexts)
                {
                    gids.Add(Convert.ToInt32(s));
                }
            }
            return GetGroupNames(gids, hasPath);
        }
        [Obsolete]
        public static string GetGroupNames(int userID,bool hasPath)
        {           
            List<int> gids = GetGroupsByUserID(userID);
            return GetGroupNames(gids, hasPath);
 
        }
        public static string GetGroupNames(List<int>gids, bool hasPath)
        {
            string groupName = "";
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            // A null ID list or a null cached group list is logged at INFO and gives "" instead of
            // throwing.
            if (gids == null || groups == null)
            {
                Logger.Log(Logger.LEVEL.INFO, "GetGroupNames", "调试 gids is:" + (gids == null).ToString() + ",groups is " + (groups == null).ToString());
                return groupName;
            }
            
            foreach (int groupid in gids)
            {
                // With paths, an unknown ID still adds "|" after an empty path; without paths,
                // unknown IDs are skipped. Example with 9 unknown and hasPath true: [2, 9] builds
                // "Root\B||", trimmed to "Root\B", while [9, 2] builds "|Root\B|", trimmed to
                // "|Root\B".
                if (hasPath)
                {
                    groupName += GetGroupPath(groupid, groups) + "|";
                } else
                {
                    GROUPINFO g = groups.Find(delegate(GROUPINFO g_temp)
                    {
                        return g_temp.GroupID == groupid;
                    });
                    if (g != null)
                    {
                        groupName += g.Name + "|";
                    }
                }
            }
            groupName = groupName.TrimEnd('|');
            return groupName;
        }
        public static string GetGroupPath(int groupid, List<GROUPINFO> groups)
        {
            // Builds the same backslash path as GROUPINFOManager.GetGroupPath and also logs a WARN
            // for each ID it cannot find, missing ancestors included.
            GROUPINFO g = groups.Find(delegate(GROUPINFO g_temp)
            {
                return g_temp.GroupID == groupid;
            });
            if (g != null)
            {
                if (g.ParentGroupID > 0)
                {
                    string parentPath = GetGroupPath(g.ParentGroupID, groups);
                    return (string.IsNullOrEmpty(parentPath) ? "" : parentPath + "\\") + g.Name;
                }
                else
                {
                    return g.Name;
                }
            }
            else
            {
                Logger.Log(Logger.LEVEL.WARN, "找不到组", groupid.ToString());
                return "";
            }
        }
        public static List<int> GetUsersByGroupID(int GroupID)
        {
            // Passes locked = 0 to the service.
            return GROUPUSERService.GetUsersByGroupID(GroupID, 0);
        }

        public static List<int> GetUsersByGroupID(int GroupID,int locked)
        {
            return GROUPUSERService.GetUsersByGroupID(GroupID, locked);
        }

        public static List<int> GetGroupsByUserID(int userID)
        {
            

            // The filter is built from an int, so it is always a numeric comparison; only the
            // first matching row is used.
            DataRow[] dr = CacheManager.GetCache_USERS().Select("userID=" + userID);
            if (dr.Length > 0)
            {

                string groupIDs = DBUtil.DB2Value(dr[0]["GroupIDs"], "").ToString();
                List<int> list_groupIDs= new List<int>();
                // An empty GroupIDs value in a cached row gives an empty list without asking the
                // service; only a missing row falls back to GROUPUSERService.
                if (!string.IsNullOrEmpty(groupIDs))
                {
                    string[] idTexts = groupIDs.Split(',');
                    foreach (string s in idTexts)
                    {
                        list_groupIDs.Add(Convert.ToInt32(s));
                    }
                    Logger.Log(Logger.LEVEL.DEBUG, "GROUPUSERManager.GetGroupsByUserID", "从USERS_Cache中获得用户" + userID + "的GroupIDs");
                }
                return list_groupIDs;                
            }
            else
            {
                return GROUPUSERService.GetGroupsByUserID(userID);
            }
        }

        /// <summary>
        /// 返回教师具有指定权限的所有组
        /// </summary>
        /// <param name="teacherUserID"></param>
        /// <returns></returns>
        public static List<int> GetAdminGroupsByUserID(int teacherUserID)
        {            
            List<int> myRoles = USERROLEManager.GetRoles(teacherUserID);
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            // Holders of the Admin role get every cached group ID.
            if (myRoles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                List <int > groupIDs=new List<int>();
                foreach (GROUPINFO g in groups)
                {
                    groupIDs.Add(g.GroupID);                    
                }
                return groupIDs;
            }
            else
            {
                // Other users start from their own memberships, read from the service rather than
                // the users cache; with the USER_ADMIN right, every descendant of those groups is
                // added.
                List<int> groupIDs = GROUPUSERService.GetGroupsByUserID(teacherUserID);
                if (Right.GetRightItem(teacherUserID, (int)RIGHTITEM.USER_ADMIN))
                {
                    // Copies first so the loop below can add to withChildren while reading the original
                    // list. Overlapping subtrees can leave duplicate IDs.
                    List<int> withChildren = new List<int>();
                    foreach (int gid in groupIDs)
                    {
                        withChildren.Add(gid);
                    }
                    foreach (int gid in groupIDs)
                    {
                        ListAddChildren(gid, withChildren, groups);
                    }
                    groupIDs = withChildren;
                }                
                return groupIDs;
            }
        }

        private static void ListAddChildren(int gid, List<int> userGroupsAndChild, List<GROUPINFO> groups)
        {
            // Post-order: a child's descendants are added before the child itself, with no
            // duplicate check. Example: a user in 2, with 5 under 2 and 8 under 5, gives [2, 8,
            // 5].
            foreach (GROUPINFO g in groups)
            {
                if (g.ParentGroupID == gid)
                {
                    ListAddChildren(g.GroupID, userGroupsAndChild, groups);
                    userGroupsAndChild.Add(g.GroupID);
                }
            }
        }
        /// <summary>
        /// [Obsolete]
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<GROUPINFO> GetAllGroupsByUserID(int userID)
        {
            return GROUPUSERService.GetAllGroupsByUserID(userID);
        }

        public static bool AddGroupUser(int groupID, int userID)
        {
            bool added = GROUPUSERService.AddGroupUser(groupID, userID);
            // The cached row is refreshed from the service whether or not the add succeeded, and
            // Util.Join must produce the comma-separated form that GetGroupsByUserID splits.
            DataRow[] dr = CacheManager.GetCache_USERS().Select("userID=" + userID);
            if (dr.Length > 0)
            {
                List<int> groupIDs = GROUPUSERService.GetGroupsByUserID(userID);
                dr[0]["GroupIDs"] = Util.Join(groupIDs);
            }
            return added;
        }
        public static bool DelGroupUserByUserID(int userID)
        {
            // Sends the single ID as a string to the same service call that DelGroupUser(string)
            // uses.
            return GROUPUSERService.DelGroupUser(userID.ToString());
        }
        public static bool DelGroupUser(string userIDs)
        {
            return GROUPUSERService.DelGroupUser(userIDs);
        }



        public static bool DelGroupUser2(string userIDs)
        {
            return GROUPUSERService.DelGroupUser2(userIDs);
        }

        public static bool checkGroupUsers(int groupID, int userID)
        {
            return GROUPUSERService.checkGroupUsers(groupID, userID);
        }

        public static bool DelGroupUser(int groupID, int edit_userID)
        {
            return GROUPUSERService.DelGroupUser(groupID, edit_userID);
        }
        #endregion 组织机构用户关系函数
	}
}
