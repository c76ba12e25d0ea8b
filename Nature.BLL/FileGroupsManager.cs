using System.Collections.Generic;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 文件和用户组信息管理
    /// </summary>
    public class FileGroupsManager
    {
        /// <summary>
        /// 根据文件ID获取用户组ID集合
        /// </summary>
        /// <param name="fileIDs"></param>
        /// <returns></returns>
        public static List<FileGroups> GetFileGroupsByfileIDs(string fileIDs)
        {
            return FileGroupsService.GetFileGroupsByfileIDs(fileIDs);
        }
    
        /// <summary>
        /// 根据文件id获取相关用户组集合
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static List<int> GetGroupsByFileID(int fileID)
        {
            return FileGroupsService.GetGroupsByFileID(fileID);
        }

        /// <summary>
        /// 为题库分配用户组
        /// </summary>
        /// <param name="groupID">用户组id</param>
        /// <param name="fileID">题库id</param>
        /// <param name="categoryID">题库类型</param>
        /// <returns></returns>
        public static bool AddFileGroup(int groupID, int fileID, int categoryID)
        {
            return FileGroupsService.AddFileGroup(groupID, fileID, categoryID);
        }

        /// <summary>
        /// 删除题目文件相关文件组分配
        /// </summary>
        /// <param name="fileID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static bool DelFileGroupByFileID(int fileID, int groupID)
        {
            return FileGroupsService.DelFileGroupByFileID(fileID, groupID);
        }
        /// <summary>
        /// 按照题目文件ID删除用户组分配信息
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public static bool DelFileGroupByFileID(int fileID)
        {
            return FileGroupsService.DelFileGroupByFileID(fileID);
        }
        /// <summary>
        /// 按照题目文件分类ID删除文件组分配信息
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public static bool DelFileGroupByCategoryID(int categoryID)
        {
            return FileGroupsService.DelFileGroupByCategoryID(categoryID);
        }
    }
}
