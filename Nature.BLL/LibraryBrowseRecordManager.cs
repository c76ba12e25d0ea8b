/*
 * Passes library browse-record requests straight to LibraryBrowseRecordService and returns the
 * results unchanged. These cover paged and unpaged record lists, grouped summaries and per-group
 * details as DataTables, and updates to a user's browse and duration values for one library item.
 */
using System.Data;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class LibraryBrowseRecordManager
    {
        public static DataTable GetLibraryBrowseRecordList(string searchname, int limit, int start, out int count)
        {
            // Takes limit before start, the reverse of LibraryManager.GetLibrary(start, limit, out
            // count); count is whatever the service reports through its out parameter.
            return LibraryBrowseRecordService.GetLibraryBrowseRecordList(searchname, limit, start, out count);
        }
        public static DataTable GetLibraryBrowseRecordList(Dictionary<string, string> para, int limit, int start, out int count)
        {
            return LibraryBrowseRecordService.GetLibraryBrowseRecordList(para, limit, start, out count);
        }
        public static DataTable GetLibraryBrowseRecordList(string searchname)
        {
            return LibraryBrowseRecordService.GetLibraryBrowseRecordList(searchname);
        }

        public static bool updateLibraryBrowses(int userid, int libraryid)
        {
            return LibraryBrowseRecordService.updateLibraryBrowses(userid, libraryid);
        }
        /// <summary>
        /// 修改学习时长
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="libraryid"></param>
        /// <param name="during"></param>
        /// <returns></returns>
        public static bool updateLibraryDuring(int userid, int libraryid, int during)
        {
            // during is handed over as given, with no range check here.
            return LibraryBrowseRecordService.updateLibraryDuring(userid, libraryid, during);
        }
        /// <summary>
        /// 分组查询所有浏览记录
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLibraryBrowseRecordsGroup()
        {
            return LibraryBrowseRecordService.GetLibraryBrowseRecordsGroup();
        }
        /// <summary>
        /// 根据分组获取浏览记录
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable GetLibraryBrowseRecordDetail(int groupID, Dictionary<string, string> searchParams)
        {
            // searchParams goes to the service unchanged, with no null check here.
            return LibraryBrowseRecordService.GetLibraryBrowseRecordDetail(groupID, searchParams);
        }
    }
}
