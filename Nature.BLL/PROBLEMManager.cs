/*
 * Static business-layer calls for problems: fetching, searching, paging, adding, deleting,
 * modifying, copying, moving and locking. Most methods pass their arguments straight to
 * PROBLEMService and return its result. The exceptions are the overloads that fill in defaults,
 * the AddProblem overload that can rebuild the search indexes, and GetCloudProblemStat, which
 * reads from CacheManager. No state is kept and no checks are added, so empty or null input is
 * handled however the service handles it.
 */
namespace Nature.BLL
{
    using Nature.Common;
    using Nature.DAL;
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using System.Data.SqlClient;
    using System.Timers;
    using System.Web;

    public class PROBLEMManager
    {
        #region Public methods

        /// <summary>
        /// This overload passes false as the flag, so it matches GetAllProblems(false).
        /// </summary>
        public static List<PROBLEM> GetAllProblems()
        {
            return PROBLEMService.GetAllProblems(false);
        }

        public static List<PROBLEM> GetAllProblems(bool flag)
        {
            return PROBLEMService.GetAllProblems(flag);
        }

        public static int GetCourseByProblemID(int problemID)
        {
            return PROBLEMService.GetCourseByProblemID(problemID);
       }
        
        public static List <PROBLEM > GetProblemByFavoriteID(int favoriteID)
        {
            return PROBLEMService.GetProblemByFavoriteID(favoriteID);
        }

        /// <summary>
        /// 根据试题组ID获取随机试题
        /// </summary>
        /// <param name="groupids">试题组ID</param>
        /// <param name="ProblemID">试题组中当前试题的ID</param>
        /// <returns></returns>
        public static PROBLEM GetGroupProblemRandom(string groupids, int ProblemID)
        {
            // The group IDs are passed as one string, unparsed. ProblemID is forwarded with them.
            return PROBLEMService.GetGroupProblemRandom(groupids, ProblemID);
        }

        public static PROBLEM GetProblem(int id)
        {
            return PROBLEMService.GetProblem(id);
        }

        
        /// <summary>
        /// Obsolete, and the message points to GetProblemDetails.
        /// </summary>
        [Obsolete("请使用方法：GetProblemDetails")]
        public static List<PROBLEM> GetProblemList(string keyword)
        {
            return PROBLEMService.GetProblemList(keyword);
        }

        public static PROBLEM GetGroupProblem(int groupID, string problemids)
        {
            return PROBLEMService.GetGroupProblem(groupID, problemids);
        }

        /// <summary>
        /// PROBLEMInput.SyncProblems stores the returned int as the new problem's ID.
        /// </summary>
        public static int AddProblem(PROBLEM problem)
        {
            return PROBLEMService.AddProblem(problem);
            
        }

        /// <summary>
        /// 不推荐执行AddProblemIndex
        /// </summary>
        /// <param name="problem"></param>
        /// <param name="bIndex"></param>
        /// <returns></returns>
        [Obsolete("暂时屏蔽")]
        public static int AddProblem(PROBLEM problem, bool bIndex)
        {
            // The problem is inserted first. The index rebuild below runs afterwards and covers
            // all indexes under GetIndexesPath(), not just this problem.
            int id = PROBLEMService.AddProblem(problem);

            if (bIndex)
            {
                try
                {
                    ProblemIndexManager.BuildAllIndexes(ProblemIndexManager.GetIndexesPath());
                }
                catch (Exception ex)
                {
                    // Errors in the rebuild are logged at ERROR level with message and stack trace
                    // and then swallowed. The insert is not undone, and id is still returned.
                    Logger.Log(Logger.LEVEL.ERROR, "AddProblemIndex", ex.Message + ex.StackTrace);
                }
            }

            return id;
        }

        public static bool DelProblem(int problemId)
        {
            return PROBLEMService.DelProblem(problemId);
        }

        /// <summary>
        /// The two DelProblems overloads take the IDs either as one string or as an array, and both
        /// go straight to the service.
        /// </summary>
        public static bool DelProblems(String problemIds)
        {
            return PROBLEMService.DelProblems(problemIds);
        }

        public static bool DelProblems(String[] problemIDs)
        {
            return PROBLEMService.DelProblems(problemIDs);
        }

        /// <summary>
        /// 修改试题
        /// </summary>
        /// <param name="problem"></param>
        public static bool ModifyProblem(PROBLEM problem)
        {
            // This calls the three-argument overload with modifyUserID 0 and an empty reason.
            return ModifyProblem(problem, 0, "");
        }

        public static bool SaveProblemsMedia(int problemid, List<String> image_list)
        {
            return PROBLEMService.SaveProblemsMedia(problemid, image_list);
        }

        /// <summary>
        /// 修改试题，带修改的用户id和修改原因，需要时使用
        /// </summary>
        /// <param name="problem"></param>
        /// <param name="modifyUserID"></param>
        /// <param name="modifyReason"></param>
        public static bool ModifyProblem(PROBLEM problem, int modifyUserID, string modifyReason)
        {
            DateTime modifyTime = DateTime.Now;
            // The user ID and reason are passed to the service together with the problem.
            return PROBLEMService.ModifyProblem(problem, modifyUserID, modifyReason);
        }

        /// <summary>
        /// 修改题目内容
        /// </summary>
        /// <param name="Details"></param>
        /// <param name="ProblemCode"></param>
        [Obsolete("请使用ModifyProblem方法")]
        public static bool ModifyDetails(string Details, string ProblemCode)
        {
            // This is keyed by a ProblemCode string rather than a numeric ID. It is obsolete in
            // favour of ModifyProblem.
            return PROBLEMService.ModifyDetails(Details, ProblemCode);
        }

        /// <summary>
        /// 修改题目二进制信息
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="ProblemID"></param>
        public static bool ModifyData(byte[] Data, int ProblemID)
        {
            // The byte array is forwarded as given. ModifyHash below follows the same pattern for
            // the hash.
            return PROBLEMService.ModifyData(Data, ProblemID);
        }

        /// <summary>
        /// 修改Hash值
        /// </summary>
        /// <param name="Hash"></param>
        /// <param name="ProblemID"></param>
        public static bool ModifyHash(byte[] Hash, int ProblemID)
        {
            return PROBLEMService.ModifyHash(Hash, ProblemID);
        }

        public static int GetTotalCount(string contentid, string courseid)
        {
            return PROBLEMService.GetTotalCount(contentid, courseid);
        }

        public static List<PROBLEM> GetSearchInfo(string str, string contentid, string courseid, int limit, int start, int subid, string author, DateTime? startTime, DateTime? lastTime)
        {
            // All nine arguments are forwarded in order. Note that limit comes before start here,
            // while GetErrorProblems takes start before limit.
            return PROBLEMService.GetSearchInfo(str, contentid, courseid, limit, start, subid, author, startTime, lastTime);
        }

        public static List<int> GetSearchedProblemIDs(string str, string contentIDs, string courseid, int subid, string author, DateTime? startTime, DateTime? lastTime, string problemkeywords)
        {
            // Passes -1 as reviseState, placed before problemkeywords, because the service expects
            // reviseState there even though this overload takes keywords last.
            return PROBLEMService.GetSearchedProblemIDs(str, contentIDs, courseid, subid, author, startTime, lastTime, -1, problemkeywords);
        }


        public static List<int> GetSearchedProblemIDs(string str, string contentIDs, string courseid, int subid, string author, DateTime? startTime, DateTime? lastTime, int reviseState, string problemkeywords)
        {
            return PROBLEMService.GetSearchedProblemIDs(str, contentIDs, courseid, subid, author, startTime, lastTime, reviseState, problemkeywords);
        }

        public static List<int> GetSearchedProblemIDs(string str, string contentIDs, string courseid, int subid, string author, DateTime? startTime, DateTime? lastTime, string problemkeywords, string PluginName)
        {
            // Same defaulting of reviseState to -1, with PluginName forwarded after the keywords.
            return PROBLEMService.GetSearchedProblemIDs(str, contentIDs, courseid, subid, author, startTime, lastTime, -1, problemkeywords, PluginName);
        }

        public static List<int> GetSearchedProblemIDs(string str, string contentIDs, string courseid, int subid, string author, DateTime? startTime, DateTime? lastTime, int reviseState, string problemkeywords, string PluginName)
        {
            return PROBLEMService.GetSearchedProblemIDs(str, contentIDs, courseid, subid, author, startTime, lastTime, reviseState, problemkeywords, PluginName);
        }

        public static List<PROBLEM> GetProblemDetails(string problemIDs)
        {
            return PROBLEMService.GetProblemDetails(problemIDs);
        }

        public static List<PROBLEM> GetProblemDetails(string problemIDs, bool isAudit)
        {
            return PROBLEMService.GetProblemDetails(problemIDs, isAudit);
        }

        public static List<PROBLEM> GetProblemDetailsByPluginName(string problemIDs, bool isAudit)
        {
            return PROBLEMService.GetProblemDetailsByPluginName(problemIDs, isAudit);
        }

        public static List<PROBLEM> GetProblemByGroupIDs(string groupIDs)
        {
            return PROBLEMService.GetProblemByGroupIDs(groupIDs);
        }

        //获得要收藏试题的信息
        public static List<PROBLEM> GetMarkProblems(int favoriteID, int userID, string partitionIDs, string contentIDs, int limit, int start, Dictionary<int, double> feature1)
        {
            // favoriteID, userID, the ID strings, paging and the feature dictionary are all
            // forwarded unchanged.
            return PROBLEMService.GetMarkProblems(favoriteID, userID, partitionIDs, contentIDs, limit, start, feature1);
        }

        //按章节获得试题列表
        public static List<PROBLEM> GetProblemsByContentID(int contentID, Dictionary<int, double> feature1, Dictionary<int, double> feature2)
        {
            // The two feature dictionaries are passed in the same order they are received.
            return PROBLEMService.GetProblemsByContentID(contentID, feature1, feature2);
        }

        //按搜索条件搜索试题列表
        public static List<PROBLEM> GetProblemsBySearch(string contentIDs, string partitionIDs, Dictionary<int, double> feature1, Dictionary<int, double> feature2)
        {
            return PROBLEMService.GetProblemsBySearch(contentIDs, partitionIDs, feature1, feature2);
        }

        //按问题ID串获得要返回的试题列表
        public static List<PROBLEM> GetProblemsByProblemIDs(string problemIDs)
        {
            return PROBLEMService.GetProblemsByProblemIDs(problemIDs);
        }

        //按问题ID串获得要返回的试题列表
        public static List<PROBLEM> GetProblemsByProblemIDs(string problemIDs, Dictionary<int, double> feature1, Dictionary<int, double> feature2)
        {
            return PROBLEMService.GetProblemsByProblemIDs(problemIDs, feature1, feature2);
        }


        public static int GetPageCount(string str, string contentid, string courseid,string problemkeywords)
        {
            // Takes the same text, content, course and keyword filters as the search methods, but
            // no paging arguments.
            return PROBLEMService.GetPageCount(str, contentid, courseid, problemkeywords);
        }



        public static List<int> GetProblemIDsByContentID(int contentID)
        {
            return PROBLEMService.GetProblemIDsByContentID(contentID);
        }

        public static List<int> GetProblemIDsByContentID(int contentID, string filterSetting)
        {
            // filterSetting is forwarded as an extra string, unparsed. GetProblemIDsBySearch below
            // has the same shape.
            return PROBLEMService.GetProblemIDsByContentID(contentID, filterSetting);
        }


        /// <summary>
        /// 根据课程ID批量获取试题编号
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static List<int> GetProblemIDsByCourseID(int courseID)
        {
            return PROBLEMService.GetProblemIDsByCourseID(courseID);
        }

       
        public static List<PROBLEM> GetProblemsByContentID(int contentID)
        {
            return PROBLEMService.GetProblemsByContentID(contentID);
        }


        public static List<int> GetProblemIDsBySearch(string contentIDs, string partitionIDs)
        {
            return PROBLEMService.GetProblemIDsBySearch(contentIDs, partitionIDs);
        }
        
        
        /// <summary>
        /// 根据章节信息和分区信息获取试题编号
        /// </summary>
        /// <param name="contentIDs"></param>
        /// <param name="partitionIDs"></param>
        /// <returns></returns>
        public static List<int> GetProblemIDsBySearch(string contentIDs, string partitionIDs, string filterSetting)
        {
            return PROBLEMService.GetProblemIDsBySearch(contentIDs, partitionIDs, filterSetting);
        }

        //按搜索条件搜索试题组ID
        public static List<int> GetProblemGroupIDsBySearch(string contentIDs, string partitionIDs)
        {
            // Returns group IDs rather than problem IDs for the same content and partition
            // filters.
            return PROBLEMService.GetProblemGroupIDsBySearch(contentIDs, partitionIDs);
        }


        public static List<PROBLEM> GetErrorProblems(int userID, string contentIDs, string partitionIDs, int start, int limit, string greaterThan, string lessThan, Dictionary<int, int> feature1, Dictionary<int, double> feature2)
        {
            // feature1 is keyed int to int while feature2 is int to double. start comes before
            // limit, the reverse of GetSearchInfo.
            return PROBLEMService.GetErrorProblems(userID, contentIDs, partitionIDs, start, limit, greaterThan, lessThan, feature1, feature2);
        }

        public static List<int> GetErrorProblemIDs(int userID)
        {
            return PROBLEMService.GetErrorProblemIDs(userID);
        }

        public static List<int> GetErrorProblemIDs(int userID, string contentIDs)
        {
            return PROBLEMService.GetErrorProblemIDs(userID, contentIDs);
        }

        public static int GetErrorCount(int userID, string contentIDs, string partitionIDs, string greaterThan, string lessThan)
        {
            return PROBLEMService.GetErrorCount(userID, contentIDs, partitionIDs, greaterThan, lessThan);
        }

        /// <summary>
        /// 批量复制试题
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <param name="contentID"></param>
        /// <returns></returns>
        public static bool CopyProblems(string problemIDs, int contentID)
        {
            // The problem IDs arrive as one string. The target content is a single ID.
            return PROBLEMService.CopyProblems(problemIDs, contentID);
        }

        /// <summary>
        /// 批量移动试题
        /// </summary>
        /// <param name="strProblemIDs"></param>
        /// <param name="contentID"></param>
        /// <returns></returns>
        public static bool MoveProblems(string strProblemIDs, int contentID)
        {
            return PROBLEMService.MoveProblems(strProblemIDs, contentID);
        }

        public static bool MoveProblems(int sourceContentID, int targetContentID)
        {
            // This overload moves by content (source to target) instead of by an ID list; the two
            // are told apart only by parameter types.
            return PROBLEMService.MoveProblems(sourceContentID, targetContentID);
        }

        //锁定试题
        public static bool LockProblem(int problemID, int subjectID, DateTime lockToDate)
        {
            // problemID, subjectID and the lock end date go to the service unchanged.
            return PROBLEMService.LockProblem(problemID, subjectID, lockToDate);
        }

        //根据试题IDs获取它们所属的课程IDs
        public static string GetCourseIDsByProblemIDs(string problemIDsStr)
        {
            return PROBLEMService.GetCourseIDsByProblemIDs(problemIDsStr);
        }

        public static DataTable GetProblemInfoBySearch(string contentIDs, string partitionIDs, string SearchStr)
        {
            // Always passes the fixed list {3, 4} as the fourth argument, so callers cannot choose
            // it.
            return PROBLEMService.GetProblemInfoBySearch(contentIDs, partitionIDs, SearchStr, new List<int>() { 3, 4 });
        }

        public static DataTable GetCloudProblemStat()
        {
            // The data comes from CacheManager rather than PROBLEMService, so it is only as
            // current as that cache.
            return CacheManager.GetCache_CloudProblemStat();
        }

        /// <summary>
        /// 设置排序
        /// </summary>
        /// <param name="problemID"></param>
        /// <param name="problemGroupID"></param>
        /// <param name="sort"></param>
        /// <returns></returns>
        public static bool ModifyProblemGroupSort(int problemID, int problemGroupID, int sort)
        {
            // Calls PROBLEMService.ModifyProblemGroup with problemID, problemGroupID and sort in
            // that order. Despite the name, this is a service method, not
            // PROBLEMGROUPManager.ModifyProblemGroup.
            return PROBLEMService.ModifyProblemGroup(problemID, problemGroupID, sort);
        }
        #endregion
    }
}
