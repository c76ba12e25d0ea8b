/*
 * Passes practice-result reads, writes and statistics from callers down to PracticeResultService,
 * and answers two cached lookups from CacheManager instead. No method here validates, reshapes or
 * stores anything, so return values, out parameters and exceptions from those classes reach the
 * caller unchanged. The class holds no state and every member is static, so calls can be made in
 * any order. Several operations come in overloads that differ only by paging (start, limit, out
 * count) or by an extra partition filter.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

using Newtonsoft.Json;

using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class PracticeResultManager
    {
        public static List<PracticeResult> GetAllPracticeResults()
        {
            // Unpaged and unfiltered at this layer: the list comes back from the service as it is.
            return PracticeResultService.GetAllPracticeResults();
        }

        //查询某一个practice下的result,包括problem的信息
        public static List<PracticeResult> GetPracticeResultsByPracticeID(int practiceID, int start, int limit, out int count)
        {
            // Paged overload: start and limit go to the service untouched, and count is set by the
            // service call rather than here.
            return PracticeResultService.GetPracticeResultsByPracticeID(practiceID, start, limit, out count);
        }
        /// <summary>
        /// Unpaged overload of the lookup above: no start, limit or count are passed, so the
        /// service decides the whole result for the practice.
        /// </summary>
        public static List<PracticeResult> GetPracticeResultsByPracticeID(int practiceID)
        {
            return PracticeResultService.GetPracticeResultsByPracticeID(practiceID);
        }
        public static Dictionary<int, string> GetFeatureNameByPracticeID(int practiceID)
        {
            return PracticeResultService.GetFeatureNameByPracticeID(practiceID);
        }
        public static Dictionary<int, int> GetPracticeProblemIDs(int practiceID)
        {
            return PracticeResultService.GetPracticeProblemIDs(practiceID);
        }
        public static Dictionary<int, int> GetNextOrPreProblemIDs(int practiceID)
        {
            return PracticeResultService.GetNextOrPreProblemIDs(practiceID);
        }
        public static DataTable GetPracticeFeaturePartitionByPracticeID(int practiceID)
        {
            return PracticeResultService.GetPracticeFeaturePartitionByPracticeID(practiceID);
        }
        /// <summary>
        /// Narrows the same practice lookup by partitionID; the one-argument overload queries the
        /// practice without a partition.
        /// </summary>
        public static List<PracticeResult> GetPracticeResultsByPracticeID(int practiceID, int partitionID)
        {
            return PracticeResultService.GetPracticeResultsByPracticeID(practiceID, partitionID);
        }
        //查询某一个content，某一个用户的所有problemResult结果
        public static List<PracticeResult> GetPracticeResultsByContentID(int userID, int contentID)
        {
            return PracticeResultService.GetPracticeResultsByContentID(userID, contentID);
        }
        public static PracticeResult GetPracticeResultByID(int practiceID, int problemID)
        {
            // Both keys are passed through as given; there is no handling here for a missing row,
            // so whatever the service returns for an unknown pair reaches the caller.
            return PracticeResultService.GetPracticeResultByID(practiceID, problemID);
            
        }
        public static int AddPracticeResult(PracticeResult result)
        {
            return PracticeResultService.AddPracticeResult(result);
        }
        /// <summary>
        /// Takes the same PracticeResult as AddPracticeResult and likewise returns the service's
        /// int unchanged; which rows either one writes is decided in the service.
        /// </summary>
        public static int SavePracticeResult(PracticeResult result)
        {
            return PracticeResultService.SavePracticeResult(result);   

        }

        /// <summary>
        /// 将本次练习的临时结果，合并到结果表中去
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns>失败返回false</returns>
        public static bool MergePracticeResults(int practiceID)
        {
            // The boolean comes straight from the service; this layer adds no retry or rollback,
            // so a false result is left for the caller to handle.
            return PracticeResultService.MergePracticeResults(practiceID);
        }

        public static int UpdatePracticeResult(PracticeResult result)
        {
            return PracticeResultService.UpdatePracticeResult(result);
        }
        /// <summary>
        /// Marked Obsolete: uses still build, with a warning, and still forward. It passes only the
        /// answer text, while the seven-argument overload below also carries scoring, correctness
        /// and time spent.
        /// </summary>
        [Obsolete]
        public static int UpdatePracticeResult(int practiceID, int problemID, string result)
        {
            return PracticeResultService.UpdatePracticeResult(practiceID,problemID,result);
            
        }

        public static int UpdatePracticeResult(int practiceID, int problemID, string result, bool scored, double score, bool right, int timeSpend)
        {
            // scored, score, right and timeSpend are forwarded exactly as given; nothing here
            // checks that score or timeSpend are in range, so negative values reach the service.
            return PracticeResultService.UpdatePracticeResult(practiceID, problemID, result, scored, score, right, timeSpend);
        }
        /// <summary>
        /// 保存课程完成信息
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userID"></param>
        /// <param name="totalProblem"></param>
        /// <param name="finshProblem"></param>
        /// <returns></returns>
        public static bool saveCoursesUsersStat(int courseID, int userID, int totalProblem, int finshProblem)
        {
            // Nothing here checks that finshProblem lies between 0 and totalProblem; both counts
            // go to the service as given.
            return PracticeResultService.saveCoursesUsersStat(courseID, userID, totalProblem, finshProblem);
        }
        /// <summary>
        /// Obsolete, and unlike most methods in this class it reads through CacheManager rather
        /// than PracticeResultService; QueryCoursesUsersStat below asks the service for one user's
        /// rows instead.
        /// </summary>
        [Obsolete]
        public static DataTable getAllCoursesUsersStat()
        {
            return CacheManager.GetCache_AllCoursesUsersStat();
        }
        public static DataTable QueryCoursesUsersStat(int userID)
        {
            return PracticeResultService.QueryCoursesUsersStat(userID);
        }
        public static DataTable getAllCoursesFinish()
        {
            return PracticeResultService.getAllCoursesFinish();
        }
        public static int getCoursesProblemsFinishCount(int courseID, int userID)
        {
            return PracticeResultService.getCoursesProblemsFinishCount(courseID, userID);
        }

        /// <summary>
        /// 获取本次练习中错误列表
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static List<int> GetErrorPracticeResults(int practiceID)
        {
            // Only the ID list comes back, not PracticeResult objects, so callers that need the
            // results must look them up again by ID.
            return PracticeResultService.GetErrorPracticeResults(practiceID);
        }

        /// <summary>
        /// 根据组合条件进行查询试题结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="noAnswer">未作答</param>
        /// <param name="markID">标对标错</param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultByCondition(int practiceID, bool noAnswer, int markID, int start, int limit, out int count)
        {
            // noAnswer and markID are combined by the service; this layer forwards the full filter
            // set, the paging values and the out count without change.
            return PracticeResultService.GetPracticeResultByCondition(practiceID, noAnswer, markID, start, limit, out count);
        }

        /// <summary>
        /// 根据组合条件进行查询试题结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="noAnswer">未作答</param>
        /// <param name="markID">标对标错</param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultByCondition(int practiceID, bool noAnswer, int markID, int partitionID, int start, int limit, out int count)
        {
            // Same as the overload above plus partitionID, which is passed in the position right
            // after markID.
            return PracticeResultService.GetPracticeResultByCondition(practiceID, noAnswer, markID, partitionID, start, limit, out count);
        }

        public static System.Collections.ArrayList GetHistoryAnswer(int problemid)
        {
            return PracticeResultService.GetHistoryAnswer(problemid);
        }

        public static Dictionary<int, string> GetAnswersByPracticeID(int practiceID)
        {
            return PracticeResultService.GetAnswersByPracticeID(practiceID);
        }

        public static string GetAnswerByID(int practiceID, int problemID)
        {
            // Returns just the stored answer string for one practice/problem pair;
            // GetAnswersByPracticeID above returns the same kind of string for every problem in a
            // practice, keyed by int.
            return PracticeResultService.GetAnswerByID(practiceID, problemID);
        }

        public static Dictionary<int, double> GetPracticePercentage(List<int> contentidList, out Dictionary<int, bool> contentDoneDic, int userID)
        {
            // contentDoneDic is an out argument set by the service, so the caller gets two maps
            // from one call; userID comes last, after the out argument.
            return PracticeResultService.GetPracticePercentage(contentidList, out contentDoneDic, userID);
        }

        public static Dictionary<int, int> GetProblemsCourseStatus(int practiceID)
        {
            return PracticeResultService.GetProblemsCourseStatus(practiceID);
        }

        /// <summary>
        /// Obsolete single-problem form; GetProblemsCourseStatus and GetUserCourseStatus return int
        /// maps for a whole practice or a whole user.
        /// </summary>
        [Obsolete]
        public static int GetProblemCourseStatus(int userID, int problemID)
        {
            return PracticeResultService.GetProblemCourseStatus(userID, problemID);
        }

        public static Dictionary<int, int> GetUserCourseStatus(int userID)
        {
            return PracticeResultService.GetUserCourseStatus(userID);
        }
        /// <summary>
        /// 获取月度统计
        /// </summary>
        /// <param name="years"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetPracticesMonthly(string years, int userID)
        {
            // Obsolete; years is a string forwarded without parsing, so its accepted format is set
            // by the service.
            return PracticeResultService.GetPracticesMonthly(years, userID);
        }
        /// <summary>
        /// 获取周度统计
        /// </summary>
        /// <param name="years"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetPracticesMonthly(string years, string month, int userID)
        {
            // Adds month, also a string passed on without parsing.
            return PracticeResultService.GetPracticesMonthly(years, month, userID);
        }

        /// <summary>
        /// 获取月度统计(回答正确)
        /// </summary>
        /// <param name="years"></param>
        /// <returns></returns>
        public static DataTable GetPracticesMonthlyTrueNum(string years, int userID)
        {
            // Non-obsolete counterpart of GetPracticesMonthly that takes the same string arguments
            // and forwards them unparsed.
            return PracticeResultService.GetPracticesMonthlyTrueNum(years, userID);
        }
        /// <summary>
        /// 获取周度统计(回答正确)
        /// </summary>
        /// <param name="years"></param>
        /// <returns></returns>
        public static DataTable GetPracticesMonthlyTrueNum(string years, string month, int userID)
        {
            return PracticeResultService.GetPracticesMonthlyTrueNum(years, month, userID);
        }

        /// <summary>
        /// 查询一次练习中题目的作答情况，包括总题数，作答数，正确数
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<string, object> StatCountsByPracticeID(int practiceID)
        {
            // Values come back boxed as object under string keys set by the service, so callers
            // must cast each entry.
            return PracticeResultService.StatCountsByPracticeID(practiceID);
        }

        public static DataTable StatFinishedCount(int userid)
        {
            return PracticeResultService.StatFinishedCount(userid);
        }

        [Obsolete]
        public static DataTable StatCourseTotal(int userid)
        {
            return PracticeResultService.StatCourseTotal(userid);
        }

        public static Dictionary<int, int> GetCourseProblemTotal()
        {
            // Read from CacheManager rather than PracticeResultService, and takes no filter
            // argument.
            return CacheManager.GetCache_CourseProblemTotal();
        }

        public static DataTable StatPracticeCourses(int courseID)
        {
            // Builds a single filter; for example, courseID 12 gives {"courseid": "12"}. The keys
            // are plain strings, so a typo is not caught at build time.
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                {"courseid", courseID.ToString()}
            };
            return PracticeResultService.StatPracticeCourses(dic);
        }

        public static DataTable StatPracticeCourses(int loginUserID, int subID)
        {
            // Builds two filters; for example, loginUserID 5 and subID 3 give {"userid": "5",
            // "subjectid": "3"}. This goes to the same service method as the courseID overload.
            Dictionary<string, string> dic = new Dictionary<string, string>()
            {
                {"userid", loginUserID.ToString()},
                {"subjectid", subID.ToString()}
            };
            return PracticeResultService.StatPracticeCourses(dic);
        }


        public static DataTable StatPracticeCourses(Dictionary<string, string> para)
        {
            // Raw form: the caller's dictionary is passed as it is, so any key set, empty or null,
            // reaches the service.
            return PracticeResultService.StatPracticeCourses(para);
        }

        public static DataTable StatPracticeContents(int loginUserID, int courseID)
        {
            return PracticeResultService.StatPracticeContents(loginUserID, courseID);
        }

        public static DataTable StatPracticePartitions(int userID, int courseID)
        {
            return PracticeResultService.StatPracticePartitions(userID, courseID);
        }

        /// <summary>
        /// StatPracticeContents, StatPracticePartitions and this method all take a (user, course)
        /// pair but call separate service methods that return separate tables.
        /// </summary>
        public static DataTable StatPracticeContentsPartitions(int userID, int courseID)
        {
            return PracticeResultService.StatPracticeContentsPartitions(userID, courseID);
        }

        /// <summary>
        ///查询某一个练习下，题目对应的课程
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetProblemCourseIDs(int practiceID)
        {
            return PracticeResultService.GetProblemCourseIDs(practiceID);
        }

        /// <summary>
        /// 保存老师视角的结果集
        /// </summary>
        public static void MergePracticeResultsByUserID(int studentUserID)
        {
            // Returns void, so a failure inside the service can only surface as an exception;
            // there is no status value to check.
            PracticeResultService.MergePracticeResultsByUserID(studentUserID);
        }

        public static DataTable GetStatisticsByStudentUserID(int studentUserID)
        {
            return PracticeResultService.GetStatisticsByStudentUserID(studentUserID);
        }
    }
}
