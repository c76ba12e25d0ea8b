/*
 * Exposes exam-arrangement operations to callers, mostly by forwarding to TestArrangeService, and
 * keeps cached copies in step around writes. Depending on the method, an update drops the
 * arrangement's CacheManager entry after the database call, drops it before, or sets fields on the
 * cached model before writing. Deletion and the three-argument registration clear the shared
 * exam_student_list entry in HttpRuntime.Cache. The timed UpdateArrange overload also pushes the
 * arrangement read back from CacheManager, serialized and compressed, to MultiServer.aspx when the
 * Modules setting turns MultiServer on. SyncTESTARRANGE makes sure the admin user exists locally
 * before the arrangement is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Nature.DAL;
using Nature.Common;
namespace Nature.BLL
{
    /// <summary>
    /// 考试安排管理类
    /// </summary>
    public class TestArrangeManager
    {
        /// <summary>
        /// 根据试卷编号获取考试安排
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<Nature.Model.TestArrange> GetTestArranges(int paperid)
        {
            // This runs the same service query as the three-argument overload, called with an
            // empty type and a zero admin id instead of caller-supplied filters.
            return TestArrangeService.GetTestArranges(paperid, string.Empty, 0);
        }

        /// <summary>
        /// 根据试卷编号获取指定管理员的考试安排
        /// </summary>
        /// <param name="paperid">试卷编号</param>
        /// <param name="type">类型</param>
        /// <param name="userID">管理员ID</param>
        /// <returns>考试安排列表</returns>
        public static List<Nature.Model.TestArrange> GetTestArranges(int paperid, string type, int userID)
        {
            return TestArrangeService.GetTestArranges(paperid, type, userID);
        }

        /// <summary>
        /// 通过考试安排编号获取试卷编号
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <returns>试卷编号,若找不到试卷或其他关联，返回零</returns>
        [Obsolete]
        public static int GetPaperIDByTestArrangeID(int arrangeID)
        {
            return TestArrangeService.GetPaperIDByTestArrangeID(arrangeID);
        }

        /// <summary>
        /// 根据paperid 查找该试卷下所有的考试安排
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static List<Nature.Model.TestArrange> GetArrangeNameList(int paperid)
        {
            return TestArrangeService.GetArrangeNameList(paperid);
        }

        /// <summary>
        /// 获取监考老师列表
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static List<int> GetMonitorTeacherList(int arrangeID)
        {
            return TestArrangeService.GetMonitorTeacherList(arrangeID);
        }

        /// <summary>
        /// 获取指定管理员指定的考试安排
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <param name="userID">管理员ID</param>
        /// <returns>考试安排Model（可能为空）</returns>
        public static Nature.Model.TestArrange GetArrangeByAdminUserID(int arrangeID, int userID)
        {
            return TestArrangeService.GetArrangeByAdminUserID(arrangeID, userID);
        }

        /// <summary>
        /// 添加考试安排
        /// </summary>
        /// <param name="paperid">试卷Id</param>
        /// <param name="arrangenname">名称</param>
        /// <param name="startime">开始</param>
        /// <param name="endtime">结束</param>
        /// <param name="IsFreeTimeStart">是否可提前进入考试</param>
        /// <param name="adminuserid">管理老师ID</param>
        /// <returns>主键值</returns>
        public static int AddArrange(int paperid, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminuserid)
        {
            return TestArrangeService.AddArrange(paperid, arrangenname, startime, endtime, IsFreeTimeStart, adminuserid);
        }

        /// <summary>
        /// 添加考试安排
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <param name="arrangenname">名称</param>
        /// <param name="startime">开始时间</param>
        /// <param name="endtime">结束时间</param>
        /// <param name="IsFreeTimeStart">是否可提前进入考试</param>
        /// <param name="adminuserid">管理老师ID</param>
        /// <param name="timeAllocated">考试持续时长</param>
        /// <returns>主键值</returns>
        public static int AddArrange(int paperid, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminuserid, int timeAllocated)
        {
            // This variant also hands the exam duration in timeAllocated to the service; both
            // overloads return the service's key value as is.
            return TestArrangeService.AddArrange(paperid, arrangenname, startime, endtime, IsFreeTimeStart, adminuserid, timeAllocated);
        }

        /// <summary>
        /// Fills a missing SN before insert: a null or empty SN becomes a fresh GUID in its default
        /// hyphenated 36-character form, written back onto the caller's object, so the stored row
        /// can later be found through GetTestArrange(sn). A non-empty SN is kept as given.
        /// </summary>
        public static int AddArrange(Nature.Model.TestArrange ta)
        {
            if (string.IsNullOrEmpty(ta.SN))
                ta.SN = Guid.NewGuid().ToString();
            return TestArrangeService.AddArrange(ta);
        }

        /// <summary>
        /// 更新考试安排
        /// </summary>
        /// <param name="testarrangeid">编号</param>
        /// <param name="arrangenname">名称</param>
        /// <param name="startime">开始</param>
        /// <param name="endtime">结束</param>
        /// <param name="IsFreeTimeStart">是否可提前进入考试</param>
        /// <returns>更新状态</returns>
        public static bool UpdateArrange(int testarrangeid, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminUserID, int paperid)
        {
            // The database write comes first, and the cache entry for this arrangement is removed
            // on the next line whatever the result, so a failed update still discards the cached
            // copy.
            bool isSuccess = TestArrangeService.UpdateArrange(testarrangeid, arrangenname, startime, endtime, IsFreeTimeStart, adminUserID, paperid);
            CacheManager.Remove_TestArrange(testarrangeid);
            return isSuccess;
        }
        /// <summary>
        /// 更新考试安排
        /// </summary>
        /// <param name="testArrangeID">编号</param>
        /// <param name="arrangenname">名称</param>
        /// <param name="startime">开始</param>
        /// <param name="endtime">结束</param>
        /// <param name="IsFreeTimeStart">是否可提前进入考试</param>
        /// <param name="timeAllocated">考试持续时长</param>
        /// <returns>更新状态</returns>
        public static bool UpdateArrange(int testArrangeID, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminUserID, int timeAllocated, int paperid)
        {
            // Everything below, including the multi-server push, runs inside this try. An
            // exception anywhere is logged and turns the result into false, even when the database
            // update before it has already gone through.
            try
            {
                bool isSuccess = TestArrangeService.UpdateArrange(testArrangeID, arrangenname, startime, endtime, IsFreeTimeStart, adminUserID, timeAllocated, paperid);
                // Removal precedes the multi-server block, so the model sent there is fetched from
                // CacheManager after the old entry is gone.
                CacheManager.Remove_TestArrange(testArrangeID);

                #region MultiServer
                // The push stays off unless the Modules setting is present, parses as a JSON
                // object and holds a MultiServer key whose value Convert.ToBoolean reads as true;
                // an empty setting or a missing key leaves it false.
                bool isMultiServer = false;
                string strModules = ConfigManager.GetConfig("Modules");
                if (!string.IsNullOrEmpty(strModules))
                {
                    // A setting that does not parse to a JsonObject gives null from the as-cast,
                    // so ContainsKey throws and the catch below returns false.
                    Common.Json.JsonObject modules = Common.Json.JsonTextParser.ParseText(strModules) as Common.Json.JsonObject;
                    if (modules.ContainsKey("MultiServer"))
                        isMultiServer = Convert.ToBoolean(modules.getAttribute("MultiServer"));
                }
                if (isMultiServer)
                {
                    var model = CacheManager.GetCache_TestArrange(testArrangeID);
                    // The post body carries three fields: action SaveTestArrange, the arrangement
                    // id as text, and data. Data is the model serialized to JSON with Newtonsoft,
                    // compressed by Common.Util.Compress and Base64-encoded, so a receiver has to
                    // undo these steps in reverse order.
                    Dictionary<string, string> dicPostPara = new Dictionary<string, string>();
                    dicPostPara.Add("action", "SaveTestArrange");
                    dicPostPara.Add("arrangeID", testArrangeID.ToString());
                    var serializer = new Newtonsoft.Json.JsonSerializer();
                    System.IO.StringWriter sw = new System.IO.StringWriter();
                    serializer.Serialize(sw, model);
                    var packedModel = Convert.ToBase64String(Common.Util.Compress(sw.ToString()));
                    dicPostPara.Add("data", packedModel);
                    sw.Close();
                    // The return value of PushData is not used, so only an exception from it
                    // changes what this method returns.
                    MultiServerControlManager.PushData("/CommonService/MultiServer.aspx", dicPostPara);
                }
                #endregion
                return isSuccess;
            }
            catch (Exception ex)
            {
                // Failure details go to the error log tagged TestArrangeManager>UpdateArrange,
                // with the stack trace appended straight after the message.
                Common.Logger.Log(Common.Logger.LEVEL.ERR, "TestArrangeManager>UpdateArrange", ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 删除考试安排
        /// </summary>
        /// <param name="testArrangeID">编号</param>
        /// <returns>删除状态</returns>
        public static bool DeleteArrange(int testArrangeID)
        {
            //删除考试安排之后，相关人员资料可删除，也可保存，因为不影响功能
            bool isDeleted = TestArrangeService.DeleteArrange(testArrangeID);
            // Deletion drops the shared exam_student_list entry from the ASP.NET cache whether or
            // not the delete succeeded; the per-arrangement CacheManager entry is not touched
            // here.
            System.Web.HttpRuntime.Cache.Remove("exam_student_list");
            return isDeleted;
        }

        /// <summary>
        /// 删除某考试安排的全部人员
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <returns></returns>
        public static bool DeleteStudentPerson(int testArrangeID)
        {
            return TestArrangeService.DeleteStudentPerson(testArrangeID);
        }

        /// <summary>
        /// 通过试卷编号获取持续时长
        /// </summary>
        /// <param name="paperid">试卷编号</param>
        /// <returns>持续时长</returns>
        [Obsolete]
        public static Nature.Model.PAPERDESIGN GetPaperTotalTime(int paperid)
        {
            return TestArrangeService.GetPaperTotalTime(paperid);
        }

        /// <summary>
        /// 获取考试安排
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetTestArrangeId(int paperid)
        {
            return TestArrangeService.GetTestArrangeId(paperid);
        }

        /// <summary>
        /// 根据试卷ID获取试卷
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetPaperBypaperdesignid(int paperid)
        {
            return TestArrangeService.GetPaperBypaperdesignid(paperid);
        }

        /// <summary>
        /// 修改试卷持续时长
        /// </summary>
        /// <param name="paperdesignid"></param>
        /// <param name="timeallocated"></param>
        /// <returns></returns>
        public static bool UpdatePaperBypaperdesignid(int paperdesignid, int timeallocated)
        {
            return TestArrangeService.UpdatePaperBypaperdesignid(paperdesignid, timeallocated);
        }

        /// <summary>
        /// 获取持续时长
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetTimellocated(int paperid)
        {
            return TestArrangeService.GetTimellocated(paperid);
        }

        /// <summary>
        /// 获取试卷下的考试安排
        /// <param name="Num">区分安排人员数</param> 
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static int GetArrangeCount(int paperid, int Num)
        {
            // Num is handed on untouched; the service's GetArrangeOrStudentsCount uses it to
            // choose what is counted for the paper.
            return TestArrangeService.GetArrangeOrStudentsCount(paperid, Num);
        }

        /// <summary>
        /// 原函数已弃用，请使用FORM中带字典的GetTestArrangeInfoByAdminID
        /// </summary>
        /// <param name="adminUserID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetTestArrangeInfoByAdminID(int adminUserID, int start, int limit, out int count, Dictionary<string, string> dicPara)
        {
            // Adds AdminUserID to the caller's own dictionary only when absent, so an existing
            // entry wins. With dicPara holding AdminUserID "7" and adminUserID 9, the query
            // filters on 7 and the dictionary is left unchanged. With no entry, the dictionary
            // gains AdminUserID "9" and keeps it after the call.
            if (!dicPara.ContainsKey("AdminUserID"))
            {
                dicPara.Add("AdminUserID", adminUserID.ToString());
            }
            return TestArrangeService.GetTestArrangeInfoByAdminID(start, limit, out count, dicPara);
        }

        /// <summary>
        /// 通过管理者ID获取考试安排
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetTestArrangeInfoByAdminID(int start, int limit, out int count, Dictionary<string, string> dicPara)
        {
            // No admin id is added here, so any admin filter has to arrive already inside dicPara.
            return TestArrangeService.GetTestArrangeInfoByAdminID(start, limit, out count, dicPara);
        }

        /// <summary>
        /// 查询考试安排表中所有的数据
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetAlltestArrageTable()
        {
            return TestArrangeService.GetAlltestArrageTable();
        }

        /// <summary>
        /// 根据arrangeID获取考试安排
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static Nature.Model.TestArrange GetTestArrangeByID(int arrangeID)
        {
            return TestArrangeService.GetTestArrangeByID(arrangeID);
        }

        /// <summary>
        /// 更新考试安排IP范围
        /// </summary>
        /// <param name="IPRange"></param>
        /// <param name="IPRangeDirection"></param>
        /// <returns></returns>
        public static bool UpdateArrangeIPRange(int testArrangeID, string IPRange, int IPRangeDirection)
        {
            // Sets fields on the model returned by GetCache_TestArrange before the database write,
            // whatever that write's result. Saving a range always sets IPLimitType to 1 as well.
            Nature.Model.TestArrange arrange = CacheManager.GetCache_TestArrange(testArrangeID);
            arrange.IPLimitType = 1;
            arrange.IPRange = IPRange;
            arrange.IPRangeDirection = IPRangeDirection;
            return TestArrangeService.UpdateArrangeIPRange(testArrangeID, IPRange, IPRangeDirection);
        }

        /// <summary>
        /// 更新考试安排IP限制类型
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="limitType"></param>
        /// <returns></returns>
        public static bool UpdateArrangeIPLimitType(int testArrangeID, int limitType)
        {
            // This follows the same pattern for the limit type alone: the model from
            // GetCache_TestArrange is set first, then the database is written, with no cache
            // removal.
            CacheManager.GetCache_TestArrange(testArrangeID).IPLimitType = limitType;
            return TestArrangeService.UpdateArrangeIPLimitType(testArrangeID, limitType);
        }

        [Obsolete]
        public static bool UpdateArrangeIsInRandomGroupByPaperID(int paperid, bool bRandomGroup)
        {
            return TestArrangeService.UpdateArrangeIsInRandomGroupByPaperID(paperid, bRandomGroup);
        }

        public static bool UpdateArrangeMaxStudentCount(int arrangeID, int maxStudentCount)
        {
            // Here the cache entry is removed before the database write, the reverse of the order
            // UpdateArrange uses.
            CacheManager.Remove_TestArrange(arrangeID);
            return TestArrangeService.UpdateArrangeMaxStudentCount(arrangeID, maxStudentCount);
        }

        /// <summary>
        /// 考生报名参加考试
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool RegTestArrange(int testArrangeID, int userID)
        {
            // Registers with totalProblem 0 and, unlike the three-argument overload, leaves the
            // exam_student_list cache entry in place.
            return TestArrangeService.RegTestArrange(testArrangeID, userID, 0);
        }

        /// <summary>
        /// 考生报名参加成绩饱和试卷的考试
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool RegTestArrange(int testArrangeID, int userID, int totalProblem)
        {
            bool isOk = TestArrangeService.RegTestArrange(testArrangeID, userID, totalProblem);
            // The entry is cleared after every call, including calls where registration returned
            // false.
            System.Web.HttpRuntime.Cache.Remove("exam_student_list");
            return isOk;
        }

        /// <summary>
        /// 获取考试安排的考试人员列表
        /// </summary>
        /// <param name="testArrangeID">考试安排ID</param>
        /// <param name="start">起始行</param>
        /// <param name="limit">行数</param>
        /// <param name="status">0=未报名，1=已报名，其他=全部</param>
        /// <param name="count">输出表中数据条数</param>
        /// <returns>表中数据第start行开始，共limit行</returns>
        public static DataTable GetArrangeRegStudents(int testArrangeID, int start, int limit, int status, out int count)
        {
            return TestArrangeService.GetArrangeRegStudents(testArrangeID, start, limit, status, out count);
        }

        /// <summary>
        /// 修改考生报名状态
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <param name="userIDs">考生ID,以逗号分割</param>
        /// <param name="regStatus">报名状态， 0表示取消报名， 1表示报名</param>
        /// <returns></returns>
        public static bool UpdateTestStudentRegStatus(int arrangeID, string userIDs, int regStatus)
        {
            return TestArrangeService.UpdateTestStudentRegStatus(arrangeID, userIDs, regStatus);
        }

        /// <summary>
        /// 修改考试安排考场
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="examPlace"></param>
        /// <returns></returns>
        public static bool UpdateArrange_ExamPlace(int testArrangeID, string examPlace)
        {
            return TestArrangeService.UpdateArrange_ExamPlace(testArrangeID, examPlace);
        }
        /// <summary>
        /// 获取考试安排
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static Nature.Model.TestArrange GetTestArrange(string sn)
        {
            return TestArrangeService.GetTestArrange(sn);
        }

        public static bool SyncTESTARRANGE(Model.TestArrange arrange)
        {
            // Only an arrangement carrying an admin name triggers the user check; with no name,
            // AdminUserID is passed on without confirming that the user exists.
            if(!string.IsNullOrEmpty(arrange.AdminUserName)  )
            {
                var user = USERManager.GetUserById(arrange.AdminUserID);
                // A missing admin is created as a stub under the same UserID, with Name, UserCode
                // and ChineseName all set to AdminUserName; an existing user is left as it is.
                if (user == null)
                    USERManager.SyncUSERINFO(new Model.USERINFO()
                    {
                        UserID = arrange.AdminUserID,
                        Name = arrange.AdminUserName,
                        UserCode = arrange.AdminUserName,
                        ChineseName = arrange.AdminUserName,
                    }
                    );
            }
            // The arrangement is saved only after the user step, and its CacheManager entry is
            // dropped afterwards whatever the sync result.
            bool isSync= TestArrangeService.SyncTESTARRANGE(arrange);
            CacheManager.Remove_TestArrange(arrange.TestArrangeID);
            return isSync;
        }
    }
}
