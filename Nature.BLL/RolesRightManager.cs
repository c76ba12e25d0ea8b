/*
 * Manages the links between roles and permissions. Each method forwards its arguments unchanged to
 * RolesRightsService and returns its result.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using Nature.Model;
using Nature.DAL;


namespace Nature.BLL
{
	/// <summary>
    /// 角色权限操作类
	/// </summary>
    public class RolesRightManager
	{
        /// <summary>
        /// 获取所有的角色权限关系列表
        /// </summary>
        /// <returns></returns>
        public static List<RolesRights> GetAllRolePermission()
        {
            return RolesRightsService.GetAllRolePermission();
        }

        /// <summary>
        ///  根据角色集，获取一组权限。用于后台管理到前台资源关联
        /// </summary>
        /// <param name="roleIDs"></param>
        /// <returns></returns>
        public static List<int> GetPermissionIDsByroleIDs(string roleIDs)
        {
            // The role IDs come as one string and are passed through unparsed. The result is a
            // flat list of permission IDs gathered for all of those roles.
            return RolesRightsService.GetPermissionIDsByroleIDs(roleIDs);
        }
        

        /// <summary>
        /// 根据角色和权限获取一个角色权限
        /// </summary>
        public static RolesRights GetRolePermission(int roleID, int permissionID)
        {
            // A link is identified by the pair of role ID and permission ID. This returns the
            // single record for that pair.
            return RolesRightsService.GetRolePermission(roleID, permissionID);
        }

        /// <summary>
        /// 添加角色权限
        /// </summary>
        /// <returns></returns>
        public static bool AddRolePermission(int roleID, int rightID)
        {
            return RolesRightsService.AddRolePermission(roleID, rightID);
        }

        /// <summary>
        ///  删除角色权限
        /// </summary>
        public static bool DelRolePermission(int roleID, int rightID)
        {
            return RolesRightsService.DelRolePermission(roleID, rightID);
        }
       
        /// <summary>
        /// 根据角色编号删除角色权限记录 
        /// </summary>
        /// <param name="roleID"></param>
        public static bool DelRolePermissionByRoleID(int roleID)
        {
            // Removes every permission link belonging to the role in one call, rather than one
            // pair at a time as DelRolePermission does.
            return RolesRightsService.DelRolePermissionByRoleID(roleID);
        }

    }
}
