/*
 * Supplies role records to callers. The full role list comes from the cache and is narrowed to the
 * branch group held in the current session. Single-role lookup, add, delete and modify go straight
 * to ROLEADMINService.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Nature.Model;
using Nature.DAL;
using Nature.Common;

namespace Nature.BLL  
{
    /// <summary>
    /// 角色管理类
    /// </summary>
    public class ROLEADMINManger
    {
        /// <summary>
        /// 获取所有角色，根据【当前登录用户地市编号】过滤
        /// </summary>
        /// <returns></returns>
        public static List<ROLEADMIN> GetAllRoles()
        {
            List<ROLEADMIN> roles = CacheManager.GetCache_Roles();

            int branchGroupID = 0;
            // Outside a web request, without a session, or without a BranchGroupID entry, the
            // value stays 0 and the whole cached list is returned unfiltered.
            if (HttpContext.Current != null &&
                       HttpContext.Current.Session != null)
                branchGroupID = Convert.ToInt32(HttpContext.Current.Session["BranchGroupID"]);

            if (branchGroupID > 0)
            {
                List<ROLEADMIN> branchRoles = new List<ROLEADMIN>();

                foreach (ROLEADMIN role in roles)
                {
                    // Roles with a branch group of zero or less are kept for every branch. With
                    // session value 3, roles marked 0, -1 or 3 are kept and a role marked 4 is
                    // dropped.
                    if (role.BranchGroupID <= 0 || role.BranchGroupID == branchGroupID)
                        branchRoles.Add(role);
                }
                return branchRoles;
            }

            // This is the list object the cache returned, handed back without copying.
            return roles;
        }

        /// <summary>
        /// 根据ID获取满足的角色
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static ROLEADMIN GetRoleByID(int roleID)
        {
            return ROLEADMINService.GetRoleByID(roleID);
        }

        /// <summary>
        /// 添加新的角色
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static int AddRole(ROLEADMIN role)
        {
            return ROLEADMINService.AddRole(role);
        }

        /// <summary>
        /// 删除角色
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public static bool DelRole(int roleID)
        {
            return ROLEADMINService.DelRole(roleID);
        }

        /// <summary>
        /// 修改角色
        /// </summary>
        /// <param name="role"></param>
        /// <returns></returns>
        public static bool ModifyRole(ROLEADMIN role)
        {
            return ROLEADMINService.ModifyRole(role);
        }
    }
}
