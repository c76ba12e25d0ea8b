/*
 * Serves score and exam-candidate queries to the pages. Each method forwards its paging values,
 * sort settings and search dictionary to ScoreAdminService and returns the table, list or string
 * that comes back. Methods marked Obsolete are still forwarded in the same way. Paged variants
 * return their row count through an out parameter filled by the service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// Holds only static pass-through methods and keeps no state of its own, so calls can be made
    /// in any order.
    /// </summary>
    public class ScoreAdminMessage
    {
        /// <summary>
        /// 获取每张试卷的考试学生数
        /// </summary>
        [Obsolete]
        public static DataTable GetPaperStudentTotalCount()
        {
            return ScoreAdminService.GetPaperStudentTotalCount();
        }

        /// <summary>
        /// 获取每张试卷中是否有没有考试的学生数
        /// </summary>
        [Obsolete]
        public static DataTable GeTactuallyStudentCount()
        {
            return ScoreAdminService.GeTactuallyStudentCount();
        }
        /// <summary>
        /// 获取每次测试客观题的考试学生数
        /// </summary>
        [Obsolete]
        public static DataTable GetTaskStudentTotalCount()
        {
            return ScoreAdminService.GetTaskStudentTotalCount();
        }
        /// <summary>
        /// 获取每次测试客观题中是否有没有考试的学生数
        /// </summary>
        [Obsolete]
        public static DataTable GetTaskTactuallyStudentCount()
        {
            return ScoreAdminService.GetTaskTactuallyStudentCount();
        }    
        /// <summary>
        ///  获取客观/主观题考试的所有学生（staus=2的考试考生）
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static List<TestStudent> GetPaperStudents(int start, int limit, Dictionary<string, string> dicParam, out int count)
        {
            // start and limit select the page, and count is set by the service call before this
            // method returns.
            return ScoreAdminService.GetPaperStudents(start, limit, dicParam, out count);
        }

        /// <summary>
        ///  获取考试考分课程的考生列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllExamStudentList(int start, int limit, Dictionary<string, string> dicParam, out int count)
        {
            // The exam and practice lists share one service method, and the literal "exam" selects
            // which kind of record it queries.
            return ScoreAdminService.GetAllStudentList(start, limit, dicParam, "exam", out count);
        }

        /// <summary>
        ///  获取练习考分课程的考生列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAllTaskStudentList(int start, int limit, Dictionary<string, string> dicParam, out int count)
        {
            // Same call as the exam list with "task" as the kind. Paging and search parameters are
            // forwarded unchanged.
            return ScoreAdminService.GetAllStudentList(start, limit, dicParam, "task", out count);
        }

        /// <summary>
        /// 无分页的考生成绩调用；
        /// </summary>
        /// <param name="PaperID"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable QueryPaperStudentScoreTable(int PaperID, string sort, string dir, Dictionary<string, string> searchParams)
        {
            // This overload has no start or limit, so the service is asked for every matching row
            // in the chosen sort order.
            return ScoreAdminService.QueryPaperStudentScoreTable(PaperID, sort, dir, searchParams);
        }

        /// <summary>
        /// 根据条件查询考务管理中简单排序后的数据
        /// </summary>
        /// <param name="PaperID"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable QueryFiledAnswerSheetTable(int PaperID, string sort, string dir, Dictionary<string, string> searchParams)
        {
            return ScoreAdminService.QueryFiledAnswerSheetTable(PaperID, sort, dir, searchParams);
        }

        /// <summary>
        /// 根据试卷学生获取某张考试试卷考试学生成绩，已废除
        /// </summary>
        /// <param name="PaperID"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable QueryPaperStudentScoreTable(int PaperID, int start, int limit, string sort, string dir, Dictionary<string, string> dicParam, out int count)
        {
            // This is the paged counterpart of the overload above, with the same paper, sort and
            // search arguments plus start, limit and the out count.
            return ScoreAdminService.QueryPaperStudentScoreTable(PaperID, start, limit, sort, dir, dicParam, out count);
        }

        /// <summary>
        /// 根据filed表论文ID查找对应的学生成绩
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static DataTable QueryPaperStudentScoreTable_Filed(int paperID, string sort, string dir, Dictionary<string, string> dicParam)
        {
            // This reads from the filed records instead, using the same sort and search arguments
            // as the live query.
            return ScoreAdminService.QueryPaperStudentScoreTable_Filed(paperID, sort, dir, dicParam);
        }

        /// <summary>
        /// 根据试卷学生获取某张考试试卷考试学生id数据
        /// </summary>
        /// <param name="PaperID"></param>
        /// <returns></returns>
        public static string QueryPaperStudentIDs(int PaperID, int start, int limit, string sort, string dir, Dictionary<string, string> dicParam)
        {
            // The matching student IDs come back as a single string rather than a table. Paging
            // and sort are applied by the service.
            return ScoreAdminService.QueryPaperStudentIDs(PaperID, start, limit, sort, dir, dicParam);
        }
        /// <summary>
        /// 获得每张考试试卷中考试学生的成绩
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static DataTable getScoreTable(int paperid)
        {
            return ScoreAdminService.getScoreTable(paperid);
        }

        /// <summary>
        /// 获取成绩高级查询返回的数据集
        /// </summary>
        /// <returns></returns>
        public static DataTable GetScoreAdvancedSearch(int start, int limit, Dictionary<string, string> searchParams, string type, out int count)
        {
            // type is passed through untouched, so the service decides how each value narrows the
            // search.
            return ScoreAdminService.GetScoreAdvancedSearch(start, limit, searchParams, type, out count);
        }

        /// <summary>
        /// 获取成绩平均分高级查询返回的数据集
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAVGScoreAdvancedSearch(int start, int limit, Dictionary<string, string> searchParams, string type, out int count)
        {
            // This works like the score search, with the same paging, search and type arguments,
            // but returns the average-score data set instead.
            return ScoreAdminService.GetAVGScoreAdvancedSearch(start, limit, searchParams, type, out count);
        }

        /// <summary>
        /// 获取高级查询返回的平均分成绩的DATATABLE数据集
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable ExportAVGScoreAdvancedSearch(Dictionary<string, string> searchParams)
        {
            return ScoreAdminService.ExportAVGScoreAdvancedSearch(searchParams);
        }

        /// <summary>
        /// 获取高级查询返回的分数的DATATABLE数据集
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable ExportAdvancedSearch(Dictionary<string, string> searchParams)
        {
            // This takes the same search dictionary without paging, so the whole result set is
            // returned for export.
            return ScoreAdminService.ExportAdvancedSearch(searchParams);
        }
        
        /// <summary>
        /// 根据学生从paper表中获取所有其参加过的考试信息
        /// </summary>
        /// <param name="studentid"></param>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static DataTable GetAllPaperbyStudentTable(int studentid, string subID, int star, int limit, string courseID, string beginScore, string endScore, string paperName, string testFromTime, string testToTime, string type, out int count)
        {
            // star is the page offset. Score bounds, dates and IDs arrive as strings and are
            // forwarded unparsed in the same order, so any conversion happens in the service.
            return ScoreAdminService.GetAllPaperbyStudentTable(studentid, subID, star, limit, courseID, beginScore, endScore, paperName, testFromTime,  testToTime, type, out count);
        }

        /// <summary>
        /// 导出学生成绩
        /// </summary>
        /// <param name="studentid"></param>
        /// <param name="subID"></param>
        /// <param name="courseID"></param>
        /// <param name="beginScore"></param>
        /// <param name="endScore"></param>
        /// <param name="paperName"></param>
        /// <param name="testFromTime"></param>
        /// <param name="testToTime"></param>
        /// <returns></returns>
        public static DataTable GetAllPaperbyStudentExportTable(int studentid, string subID, string courseID, string beginScore, string endScore, string paperName, string testFromTime, string testToTime)
        {
            // This uses the same filters as the paged student query, but with no paging or type
            // and no out count, so every matching paper row is returned.
            return ScoreAdminService.GetAllPaperbyStudentExportTable(studentid, subID, courseID, beginScore, endScore, paperName, testFromTime, testToTime);
        }

        /// <summary>
        /// 根据试卷编号获取该试卷下的学生注册信息，电脑，用户名，姓名
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static DataTable GetPaperStudentMesg(int paperID)
        {
            // Returns registration details for the students of one paper. The columns are whatever
            // the service selects.
            return ScoreAdminService.GetPaperStudentMesg(paperID);
        }

        /// <summary>
        /// 查询课程,添加所有的合作伙伴及其数量
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetUserdetailsTable()
        {
            return ScoreAdminService.GetUserdetailsTable();
        }

        #region ALL IN ONE 成绩查询
        /// <summary>
        /// 考试成绩 查询课程总分
        /// </summary>
        /// <param name="dicParam"></param>
        /// <returns></returns>
        public static DataTable GetCourseTotalScoreTable(Dictionary<string, string> dicParam)
        {
            // Every filter for the course total-score query travels in the dictionary. This layer
            // adds no keys and does not check any.
            return ScoreAdminService.GetCourseTotalScoreTable(dicParam);
        }
        #endregion
    }
}
