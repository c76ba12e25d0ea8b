using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 文件和用户关联信息
    /// </summary>
    public class FileUsersManager
    {
        /// <summary>
        /// 为题库分配用户
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="fileID">题库ID</param>
        /// <param name="categoryID">题目分类</param>
        /// <returns></returns>
        public static bool AddFileUser(int userID, int fileID, int categoryID)
        {
            return FileUsersService.AddFileUser(userID, fileID, categoryID);
        }


        /// <summary>
        /// 删除文件分配的用户
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static bool DelFileUser(int userID, int fileID)
        {
            return FileUsersService.DelFileUser(userID, fileID);
        }

        /// <summary>
        /// 按照文件ID删除关联信息
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static bool DelFileUser(int fileID)
        {
            return FileUsersService.DelFileUser(fileID);
        }

        /// <summary>
        /// Removes every user link that has this category.
        /// </summary>
        public static bool DelFileUserByCategoyID(int categoryID)
        {
            return FileUsersService.DelFileUserByCategoyID(categoryID);
        }

        /// <summary>
        /// 获取尚未授权的用户ID
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedFileUsersList(Dictionary<string, string> searchParams)
        {
            return FileUsersService.GetUnAuthorizedFileUsersList(searchParams);
        }

        /// <summary>
        /// 获取尚未授权的用户ID
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedFileUsersList(int fileID, Dictionary<string, string> searchParams)
        {
            return FileUsersService.GetUnAuthorizedFileUsersList(fileID, searchParams);
        }

        /// <summary>
        /// 按照题库分配查询对应用户
        /// </summary>
        /// <param name="fileID">题库ID</param>
        /// <param name="searchParams">查询参数，用户名</param>
        /// <param name="start">开始位置</param>
        /// <param name="limit">分页大小</param>
        /// <param name="count">总条数</param>
        /// <returns></returns>
        public static List<USERINFO> GetUnAuthorizedFileUsers(int fileID, Dictionary<string, string> searchParams, int start, int limit, out int count)
        {
            return FileUsersService.GetUnAuthorizedFileUsers(fileID, searchParams, start, limit, out count);
        }
        /// <summary>
        /// 分页查询用户信息集合
        /// </summary>
        /// <param name="searchParams">查询条件</param>
        /// <param name="start">开始位置</param>
        /// <param name="limit">分页大小</param>
        /// <param name="count">数据总数</param>
        /// <returns>用户信息集合</returns>
        public static List<USERINFO> GetUnAuthorizedFileUsers(Dictionary<string, string> searchParams, int start, int limit, out int count)
        {
            return FileUsersService.GetUnAuthorizedFileUsers( searchParams, start, limit, out count);
        }
    }
}
