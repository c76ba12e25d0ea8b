/*
 * Wraps CoursewareBrowseRecordService for courseware browsing records. These cover recording that
 * a user opened a file, extending the time spent, counting views, and reading lists, groups and
 * statistics back. Each method forwards to the service method of the same name and returns its
 * result. The only logic of its own is in the unpaged list overload, which supplies fixed paging
 * arguments.
 */
using System.Data;
using System.Collections.Generic;
using Nature.DAL;
using Nature.Common;
using Nature.Model;
using Nature.Core;
namespace Nature.BLL
{
    public class CoursewareBrowseRecordManager
    {
        /// <summary>
        /// 获取课件浏览记录
        /// </summary>
        /// <param name="para">参数容器</param>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordList(Dictionary<string, string> para)
        {
            // count is a local that receives the service's total and is then dropped.
            int count = 0;
            // Passes 0 for both limit and start; what zero paging means is up to the service.
            return CoursewareBrowseRecordService.GetCoursewareBrowseRecordList(para,0,0,out count);
        }

        /// <summary>
        /// The parameter order is limit before start, and the call forwards them in that order.
        /// Callers must not swap them, since CourseScoreSettingManager's paged list takes start
        /// first.
        /// </summary>
        public static DataTable GetCoursewareBrowseRecordList(Dictionary<string, string> para,int limit,int start,out int count)
        {
            return CoursewareBrowseRecordService.GetCoursewareBrowseRecordList(para, limit, start, out count);
        }

        /// <summary>
        /// 记录开始浏览资源的时间
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public static bool StartResourceLearning(int userid, int fileid)
        {
            // The matching UpdateResourceLearning takes the same userid and fileid pair, plus a
            // minute count.
            return CoursewareBrowseRecordService.StartResourceLearning(userid, fileid);
        }

        /// <summary>
        /// 记录用户最近一次浏览资源的结束时间
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="fileid"></param>
        /// <param name="during">比上一次浏览结束时间增加分钟数量</param>
        /// <returns></returns>
        public static bool UpdateResourceLearning(int userid, int fileid, int during)
        {
            // during is forwarded as given; nothing here checks it for zero or negative values.
            return CoursewareBrowseRecordService.UpdateResourceLearning(userid, fileid,during);
        }
        /// <summary>
        /// 获取课件浏览记录
        /// </summary>
        /// <param name="searchname"></param>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordList(string searchname)
        {
            // Searches by a single name string, unlike the dictionary-based list overloads.
            return CoursewareBrowseRecordService.GetCoursewareBrowseRecordList(searchname);
        }

        /// <summary>
        /// 记录课件浏览次数
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="fileid"></param>
        /// <returns></returns>
        public static bool updateCoursewareBrowses(int userid, int fileid)
        {
            // The view count here and the duration below are separate updates, and calling one
            // does not trigger the other.
            return CoursewareBrowseRecordService.updateCoursewareBrowses(userid, fileid);
        }

        /// <summary>
        /// 记录学习浏览时间
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="fileid"></param>
        /// <param name="during"></param>
        /// <returns></returns>
        public static bool updateCoursewareBrowseDuring(int userid, int fileid, int during)
        {
            return CoursewareBrowseRecordService.updateCoursewareBrowseDuring(userid, fileid, during);
        }

        /// <summary>
        /// 获取课件浏览记录分组
        /// </summary>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordsGroup()
        {
            return CoursewareBrowseRecordService.GetCoursewareBrowseRecordsGroup();
        }

        /// <summary>
        /// 课件浏览记录分组信息
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable GetCoursewareBrowseRecordsDetail(int groupID, Dictionary<string, string> searchParams)
        {
            return CoursewareBrowseRecordService.GetCoursewareBrowseRecordsDetail(groupID, searchParams);
        }
        /// <summary>
        /// 统计学习报表
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public static DataTable StatCoursewareBrowseRecord(Dictionary<string, string> para)
        {
            // The statistics come from the service, using the same style of parameter dictionary
            // as the list overloads.
            return CoursewareBrowseRecordService.StatCoursewareBrowseRecord(para);
        }
    }
}
