/*
 * Thin static layer over AdminObjectsService that returns, as DataTables, the objects a user
 * administers or the administrators of one object within a category.
 */
using System.Data;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    /// <summary>
    /// 管理者对象管理类
    /// </summary>
    public class AdminObjectsManager
    {       
        /// <summary>
        /// 获取管理对象
        /// </summary>
        public static DataTable GetAdminObjects(int userID)
        {
            return AdminObjectsService.GetAdminObjects(userID);
        }
      
        /// <summary>
        /// 获取管理员名单
        /// </summary>
        public static DataTable GetAdminUsers(int objectID, string category)
        {
            return AdminObjectsService.GetAdminUsers(objectID, category);
        }
    }
}
