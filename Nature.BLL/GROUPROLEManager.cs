/*
 * Passes reads, inserts and deletes of group-to-role links to GROUPROLEService unchanged;
 * GetTreeChildren is the one method with its own logic, walking a group list supplied by the
 * caller.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
	public class GROUPROLEManager
	{
        #region 组织机构角色关系函数

        public static List<GROUPROLE> GetAllGroupRoles()
        {
            return GROUPROLEService.GetAllGroupRoles();
        }

        public static GROUPROLE GetGrouRole(int groupID, int roleID)
        {
            return GROUPROLEService.GetGrouRole(groupID, roleID);
        }

        public static List<int> GetGroupRoleByGroupID(int groupID)
        {
            return GROUPROLEService.GetGroupRoleByGroupID(groupID);
        }

        public static List<int> GetGroupRoleByRoleID(int roleID)
        {
            return GROUPROLEService.GetGroupRoleByRoleID(roleID);
        }

        public static List<int> GetRoleIDsByUserID(int userID)
        {
            return GROUPROLEService.GetRoleIDsByUserID(userID);
        }

        public static bool AddGroupRole(int groupID, int roleID)
        {
            return GROUPROLEService.AddGroupRole(groupID, roleID);
        }

        public static bool DelGroupRole(int groupID, int roleID)
        {
            return GROUPROLEService.DelGroupRole(groupID, roleID);
        }

        public static bool DelGroupRoleByRoleID(int roleID)
        {
            return GROUPROLEService.DelGroupRoleByRoleID(roleID);
        }

        public static bool DelGroupRoleByGroupID(int groupID)
        {
            return GROUPROLEService.DelGroupRoleByGroupID(groupID);
        }

        /// <summary>
        /// Appends every descendant of groupID, but not groupID itself, to groupIDList depth-first
        /// and skips IDs already present. It still recurses into a child already in the list, so a
        /// shared list avoids duplicates but not repeated walks. Example: with 5 under 2 and 8
        /// under 5, groupID 2 gives [5, 8].
        /// </summary>
        public static void GetTreeChildren(int groupID,List<GROUPINFO> groups, List<int> groupIDList)
        {
            foreach (GROUPINFO group in groups)
            {  
                if (group.ParentGroupID == groupID)
                {
                    if (!groupIDList.Contains(group.GroupID))
                    {
                        groupIDList.Add(group.GroupID);
                    }
                   GetTreeChildren(group.GroupID, groups,groupIDList);
                }
            }
        }
        #endregion 组织机构角色关系函数
	}
}
