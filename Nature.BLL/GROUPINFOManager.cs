/*
 * Looks up, creates and builds paths for GROUPINFO records in the organization tree. Most methods
 * pass straight to GROUPINFOService. GetGroup, FindGroup, GetGroupNamesByGroupIDs,
 * GetGroupIDsByParentID and GetGroupPath instead work on the list returned by
 * CacheManager.GetCache_Groups. FindAndCreateGroup splits a path and resolves it one segment at a
 * time through FindGroup, and each found ID becomes the parent for the next segment. FindGroup
 * adds any group it creates to that cached list, so the next segment and later lookups find it
 * without a reload.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class GROUPINFOManager
    {
        public static List<GROUPINFO> GetAllGroups()
        {
            return GROUPINFOService.GetAllGroups();
        }
        public static GROUPINFO GetGroup(int groupID)
        {
            // Reads the cached list rather than the database, unlike GetGroupByID; List.Find gives
            // null when no cached group has this ID.
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            return groups.Find(delegate(GROUPINFO g)
            {
                return g.GroupID == groupID;
            });
        }
        public static GROUPINFO GetGroupByID(int groupid)
        {
            return GROUPINFOService.GetGroupByID(groupid);
        }
        public static List<GROUPINFO> GetGroupParents()
        {
            return GROUPINFOService.GetGroupParents();
        }
        public static List<GROUPINFO> GetGroupChildren(int parentID)
        {
            return GROUPINFOService.GetGroupChildren(parentID);
        }

        public static int AddGroup(GROUPINFO group)
        {
            return GROUPINFOService.AddGroup(group);
        }

        public static bool ModifyContent(GROUPINFO group)
        {
            return GROUPINFOService.ModifyContent(group);
        }

        public static bool DelGroupByID(int groupid)
        {
            return GROUPINFOService.DelGroupByID(groupid, false, 0);
        }
        public static bool DelGroupByID(int groupid, bool check)
        {
            return GROUPINFOService.DelGroupByID(groupid, check, 0);
        }
        public static bool DelGroupByID(int groupid, bool check, int userID)
        {
            return GROUPINFOService.DelGroupByID(groupid, check, userID);
        }
        public static string GetGroupNamesByUserID(int userID)
        {
            // Gives bare group names joined by '|', with no parent paths.
            return GROUPUSERManager.GetGroupNames(userID, false);
        }

        public static List<GROUPINFO> GetGroupByName(string groupName)
        {
            return GROUPINFOService.GetGroupByName(groupName);
        }

        public static GROUPINFO GetGroupByGroupCode(string groupCode)
        {
            return GROUPINFOService.GetGroupByGroupCode(groupCode);
        }

        public static List<GROUPINFO> GetGroupByUserID(int userID)
        {
            return GROUPINFOService.GetGroupByUserID(userID);
        }

        /// <summary>
        /// 根据组名检查是否已存在，如不存在则创建新的GroupInfo保存到数据库并返回新的GroupID
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public static int FindAndCreateGroup(string groupName)
        {
            // Parent 0 makes FindGroup ignore the parent, so the first segment matches a
            // same-named group at any level.
            return FindAndCreateGroup(groupName, 0, true);
        }
        public static int FindGroupByPath(string groupPath)
        {
            // Lookup only: with isCreate false, any segment that does not exist makes the whole
            // call return -1.
            return FindAndCreateGroup(groupPath, 0, false);
        }
        public static int FindAndCreateGroup(string groupPath, int parentGroupID)
        {
            return FindAndCreateGroup(groupPath, parentGroupID, true);
        }
        public static int FindAndCreateGroup(string groupPath, int parentGroupID, bool isCreate)
        {
            // Both separators are accepted, so "A/B\C" gives ["A","B","C"]; an empty path gives
            // one empty segment, which is looked up, and created when isCreate is true, like any
            // other name.
            string[] segments = groupPath.Split('\\', '/');
            int foundID = 0;
            foreach (string strGroupName in segments)
            {
                // Segments are trimmed, so "A / B" resolves "A" then "B"; the loop returns the ID
                // of the last segment.
                foundID = FindGroup(parentGroupID, strGroupName.Trim(), isCreate);
                if (foundID == -1)
                {
                    return -1;
                }
                parentGroupID = foundID;
            }
            return foundID;

        }
        public static int FindGroup(int parentID, string groupName, bool isCreate)
        {
            // Case-sensitive linear scan of the cached groups. When parentID > 0 a match must also
            // have that ParentGroupID; otherwise the first group with the name wins whatever its
            // parent. Example: with 1 "X" under 0 and 5 "X" under 3, FindGroup(0, "X", ...) gives
            // 1 and FindGroup(3, "X", ...) gives 5.
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            foreach (GROUPINFO gTemp in groups)
            {
                if (gTemp.Name.Equals(groupName))
                {
                    if (parentID > 0)
                    {
                        if (gTemp.ParentGroupID != parentID)
                        {
                            continue;
                        }
                        else
                        {
                            return gTemp.GroupID;
                        }
                    }
                    return gTemp.GroupID;
                }
            }
            // Creates the group under parentID, takes its ID from AddGroup and adds it to the
            // cached list so the next path segment can use it as a parent; without isCreate, -1 is
            // the not-found result.
            if (isCreate)
            {
                GROUPINFO g = new GROUPINFO();
                g.Name = groupName;
                g.ParentGroupID = parentID;
                int newID = GROUPINFOService.AddGroup(g);
                g.GroupID = newID;
                groups.Add(g);
                return newID;
            }
            return -1;
        }

        public static bool ModifyGroupPosition(int groupID, int parentID, int preID)
        {
            return GROUPINFOService.ModifyGroupPosition(groupID, parentID, preID);
        }

        public static string GetGroupNamesByGroupIDs(string groupIDs)
        {
            string groupPaths = string.Empty;
            if (!string.IsNullOrEmpty(groupIDs))
            {
                // Each ID becomes its backslash path with "|" before it; Convert.ToInt32 throws on
                // a non-numeric entry, and an unknown ID gives an empty path.
                string[] idTexts = groupIDs.Split(',');
                List<GROUPINFO> groups = CacheManager.GetCache_Groups();
                for (int i = 0; i < idTexts.Length; i++)
                {
                    string groupPath = GetGroupPath(Convert.ToInt32(idTexts[i]), groups);
                    groupPaths += "|" + groupPath;
                }
                if (groupPaths.StartsWith("|"))
                {
                    // TrimStart removes every leading '|', so unknown IDs at the start vanish
                    // while ones in the middle leave "||": "99,7" with 99 unknown builds
                    // "||Root\B", trimmed to "Root\B".
                    groupPaths = groupPaths.TrimStart('|');
                }
                return groupPaths;
            }
            return groupPaths;
        }
        /// <summary>
        /// 根据父ID返回整个家族的列表
        /// </summary>
        /// <returns></returns>
        public static List<int> GetGroupIDsByParentID(int parentID)
        {
            // The result starts with parentID itself, even when no cached group has that ID,
            // followed by all descendants depth-first.
            List<int> list_Family = new List<int>();
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            InsertToFamily(parentID, list_Family, groups);
            return list_Family;
        }
        private static void InsertToFamily(int parentID, List<int> list_Family, List<GROUPINFO> groups)
        {
            // Adds this ID and then recurses into each child found by scanning the whole list;
            // ParentGroupID links must not form a cycle, since nothing stops a revisit.
            list_Family.Add(parentID);
            foreach (GROUPINFO g_temp in groups.FindAll(delegate(GROUPINFO g)
            {
                return g.ParentGroupID == parentID;
            }))
            {
                InsertToFamily(g_temp.GroupID, list_Family, groups);
            }
        }
        public static string GetGroupPath(int groupID, List<GROUPINFO> groups)
        {
            // Climbs ParentGroupID links recursively: with 1 "Root" (parent 0) and 4 "Math"
            // (parent 1), GetGroupPath(4) gives "Root\Math"; an ID not in the list gives "".
            GROUPINFO g = groups.Find(delegate(GROUPINFO g_temp)
            {
                return g_temp.GroupID == groupID;
            });
            string strPath = string.Empty;
            if (g != null)
            {
                if (g.ParentGroupID > 0)
                {
                    strPath = GetGroupPath(g.ParentGroupID, groups);
                }
                // A missing ancestor contributes an empty part, and this check keeps the path from
                // starting with a backslash.
                return (string.IsNullOrEmpty(strPath) ? "" : strPath + "\\") + g.Name;
            }
            else
            {
                return "";
            }
        }
    }
}
