/*
 * Exposes course score-weight settings and score reports by forwarding each call to
 * CourseScoreSettingService and returning its result unchanged. The one exception is the default
 * weighting, which is a constant string built in this class. Two report methods are marked
 * obsolete and sit beside newer overloads that take DateTime ranges.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Nature.DAL;
using Nature.Model;
using Nature.Common;
using Nature.Core;
namespace Nature.BLL
{
    public class CourseScoreSettingManager
    {
       /// <summary>
        /// 获取课程的成绩百分比设置
       /// </summary>
       /// <param name="courseID">课程ID</param>
       /// <returns>成绩百分比设置</returns>
        public static CourseScoreSetting GetCourseScoreSetting(int courseID)
        {
            return CourseScoreSettingService.GetCourseScoreSetting(courseID);
        }

        public static DataTable GetCourseScoreSettingTable()
        {
            return CourseScoreSettingService.GetCourseScoreSettingTable();
        }

        /// <summary>
        /// 增加成绩百分比
        /// </summary>
        /// <param name="cssetting">课程的成绩百分比设置</param>
        /// <returns></returns>
        public static bool AddCourseScoreSetting(CourseScoreSetting cssetting)
        {
            // Adding and updating are separate calls, and nothing here chooses between them; the
            // caller must know whether a setting already exists.
            return CourseScoreSettingService.AddCourseScoreSetting(cssetting);
        }

        /// <summary>
        /// 更新成绩百分比
        /// </summary>
        /// <param name="cssetting">课程的成绩百分比设置</param>
        /// <returns></returns>
        public static bool UpdateCourseScoreSetting(CourseScoreSetting cssetting)
        {
            return CourseScoreSettingService.UpdateCourseScoreSetting(cssetting);
        }

        /// <summary>
        /// 获取默认的成绩百分比字符串
        /// </summary>
        /// <returns></returns>
        public static String GetDefaultCourseScoreSettingXML()
        {
            // The default splits 100 percent as 30 usual, 20 midterm and 50 final (30 + 20 + 50 =
            // 100). It is a fixed literal, not read from the database, and its root element is
            // spelled FomulaRoot exactly as the readers of this XML must expect it.
            return "<FomulaRoot><Usually>30</Usually><Midterm>20</Midterm><Final>50</Final></FomulaRoot>";
        }

        /// <summary>
        /// Marked obsolete, so every call site gets a build warning; it still forwards the string
        /// dates and the categoy argument unchanged.
        /// </summary>
        [Obsolete]
        public static DataTable GetScoreTable(int courseID, int categoy, string date1, string date2)
        {
            return CourseScoreSettingService.GetScoreTable(courseID, categoy, date1, date2);
        }

        public static DataTable GetCourseScoreStudentCount()
        {
            return CourseScoreSettingService.GetCourseScoreStudentCount();
        }
        /// <summary>
        /// This is the obsolete string-date form; the DateTime overload further down also takes
        /// category and type strings.
        /// </summary>
        [Obsolete]
        public static DataTable GetCourseScoreTable(int courseID, string date1, string date2)
        {
            return CourseScoreSettingService.GetCourseScoreTable(courseID, date1, date2);
        }

        /// <summary>
        /// start, limit, sort, dir and searchParams all go to the service untouched, and the
        /// service alone sets the out count.
        /// </summary>
        public static DataTable GetCourseTotalScoreListTable(int courseID, string date1, string date2, int start, int limit, string sort, string dir, Dictionary<string, string> searchParams, out int count)
        {
            return CourseScoreSettingService.GetCourseTotalScoreListTable(courseID, date1, date2, start, limit, sort, dir, searchParams, out count);
        }

        /// <summary>
        /// Takes DateTime bounds rather than the date strings used by the older report methods.
        /// </summary>
        public static List<int> QueryTotalScorePaperIDs(int courseID, DateTime begintime, DateTime endtime)
        {
            return CourseScoreSettingService.QueryTotalScorePaperIDs(courseID, begintime, endtime);
        }
        public static DataTable GetCourseScoreTable(int courseID, DateTime begintime, DateTime endtime, string category, string type)
        {
            return CourseScoreSettingService.GetCourseScoreTable(courseID, begintime, endtime, category, type);
        }
    }
}
