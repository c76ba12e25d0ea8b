/*
 * Serves exam, paper, student, course, user and configuration data from the shared ASP.NET
 * HttpRuntime.Cache, loading it on demand. Most getters take one of the static lock objects, check
 * whether their key is missing, load the data from a DAL service or a TestController loader, and
 * insert it with a sliding expiration, usually 30 minutes. They then read the key again to return
 * it. The TestController loaders write their own keys, so those getters only trigger the load and
 * read the result. Setters, getters and removers meet only through key strings built from a prefix
 * plus IDs, so all three must build identical strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common;
using System.Data;
using Nature.Common.Json;
using System.Web;
using Nature.Common;
using Nature.Model.Test;

namespace Nature.BLL
{
    public class CacheManager
    {
        /// <summary>
        /// General-purpose lock shared by many unrelated getters (server list, exam list, arrange,
        /// config, sign codes and more). A slow load under it holds up every other getter that uses
        /// it.
        /// </summary>
        private static Object objSync = new Object();
        /// <summary>
        /// The lock objects below split loading by area, so loads in different areas can run in
        /// parallel. Getters that share one object still run their loads one at a time, for example
        /// GetCache_Roles, which also uses objSyncStudents.
        /// </summary>
        private static Object objSyncUsers = new Object();
        private static Object objSyncStudents = new Object();
        private static Object objSyncSetting = new Object();
        private static Object objSyncAnswers = new Object();
        private static Object objSyncPaper = new Object();
        private static Object objSyncExam = new Object();
        private static Object objSyncCourseStat = new Object();
        private static Object objSyncCourses = new Object();
        private static Object objSyncBranch = new Object();

        /// <summary>
        /// Created eagerly during type initialization. All cached state lives in HttpRuntime.Cache
        /// and static fields, so this instance carries no data of its own.
        /// </summary>
        private static CacheManager instance = new CacheManager();

        /// <summary>
        /// The constructor is public, so callers can create more instances. Because every member is
        /// static, extra instances behave exactly like this one.
        /// </summary>
        public CacheManager()
        {
        }

        /// <summary>
        /// 获取缓存管理器的全局唯一实例
        /// </summary>
        /// <returns></returns>
        public static CacheManager GetInstance()
        {
            // Returns the eagerly created instance. Every member is static, so calling through it
            // or through the type gives the same results.
            return instance;
        }


        /// <summary>
        /// 获取全部考生机位绑定信息
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <returns>考生机位信息</returns>
        public static Dictionary<int, TestStudent> GetCache_TestStudents(int arrangeID)
        {
            // Only the check and the load are under the lock. The final read happens after the
            // lock is released and returns whatever the cache holds at that moment, which is null
            // if the loader stored nothing under the key.
            lock (objSyncStudents)
            {
                // Nothing is inserted here. TestController.LoadTestStudent is the step that has to
                // place a Dictionary<int, TestStudent> under "TestStudent_" + arrangeID, for
                // example "TestStudent_5" for arrange 5.
                if (HttpRuntime.Cache.Get("TestStudent_" + arrangeID) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取考生信息，以考生机位号为keyvalue对存储*/
                    TestController.LoadTestStudent(arrangeID);
                    // Elapsed time is measured in wall-clock milliseconds around the loader and
                    // logged at INFO so slow cache builds show up in the log.
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:TestStudent_" + arrangeID + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            // The `as` cast yields null, rather than throwing, when the stored value is missing or
            // of another type.
            return HttpRuntime.Cache.Get("TestStudent_" + arrangeID) as Dictionary<int, TestStudent>;
        }

        /// <summary>
        /// Uses its own key prefix "RedisTestStudents_", separate from GetCache_TestStudents, so
        /// filling one cache never satisfies the other. Both share the objSyncStudents lock.
        /// </summary>
        public static Dictionary<int, TestStudent> LoadRedisTestStudents(int arrangeID)
        {
            lock (objSyncStudents)
            {
                if (HttpRuntime.Cache.Get("RedisTestStudents_" + arrangeID) == null)
                {
                  // As with the database path, the loader stores the dictionary itself; this
                  // method only reads the key afterwards.
                  TestController.LoadTestStudentFromRedis(arrangeID);
                }
            }
            return HttpRuntime.Cache.Get("RedisTestStudents_" + arrangeID) as Dictionary<int, TestStudent>;
        }

        /// <summary>
        /// 获取某张试卷的考生名单
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        internal static List<TestStudent> GetCache_TestStudentsByPaperID(int paperID)
        {
            // The key is built once and reused. For paperID 12 it is "TestStudents_Paper_12",
            // whose plural prefix keeps it apart from the per-arrange "TestStudent_" keys.
            string cacheKey = String.Concat("TestStudents_Paper_", paperID);
            lock (objSyncStudents)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取考生信息*/
                    List<TestStudent> students = TestPaperStudentsService.LoadTestStudentsByPaperID(paperID);
                    // Absolute expiry DateTime.MaxValue combined with a 30-minute sliding window
                    // means the list stays cached as long as something reads it at least every 30
                    // minutes.
                    HttpRuntime.Cache.Insert(cacheKey, students, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<TestStudent>;
        }
        /// <summary>
        /// 获取所有现行考试切屏信息
        /// </summary>
        internal static Dictionary<int,int> GetCache_ArrangeSwitchTimes(int arrangeID)
        {
            // One entry per arrange, e.g. "TestArrange_SwitchTimes_8". It is locked under
            // objSyncExam, so it does not wait on the general objSync getters.
            string cacheKey = "TestArrange_SwitchTimes_" + arrangeID;
            lock (objSyncExam)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取切屏信息*/
                    Dictionary<int, int> arrangeSwitchTimes = ExamControlService.GetArrangeSwitchTimes(arrangeID);
                    HttpRuntime.Cache.Insert(cacheKey, arrangeSwitchTimes, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<int, int>;
        }

        /// <summary>
        /// Builds the list of servers this instance knows about. The list always ends with a local
        /// "master" entry, so it is never empty even when multi-server mode is off.
        /// </summary>
        internal static List<ServerConfig> GetCache_ServerList()
        {
            string cacheKey = "server_list";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    bool MultiServer = false;
                    // The "Modules" config value is a JSON object. An empty or missing value
                    // leaves MultiServer false, and the database server table is not read at all.
                    string moduleFunction = ConfigManager.GetConfig("Modules");
                    if(!string.IsNullOrEmpty(moduleFunction)){
                        // The `as` cast gives a JsonObject. ContainsKey guards the attribute read,
                        // so a Modules object without "MultiServer" also leaves the flag false.
                        JsonObject modules =  JsonTextParser.ParseText(moduleFunction) as JsonObject;
                        if (modules.ContainsKey("MultiServer"))
                        {
                            MultiServer = Convert.ToBoolean(modules.getAttribute("MultiServer"));
                        }
                    }
                    List<ServerConfig> servers = new List<ServerConfig>();
                    // Database server rows are loaded only in multi-server mode; otherwise the
                    // list holds just the master entry added below.
                    if (MultiServer)
                    {
                        /*从数据库中获取服务器信息*/
                        servers = ServerConfigService.GetServerConfig();
                    }
                    //添加一个主服务器代理
                    ServerConfig master = new ServerConfig();
                    // The master entry is appended after any database rows, so it is always the
                    // last element. Its Url is "localhost" and Enabled is 1.
                    master.Name = "master";
                    master.Url = "localhost";
                    master.Type = "master";
                    master.Enabled = 1;
                    servers.Add(master);
                    HttpRuntime.Cache.Insert(cacheKey, servers, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<ServerConfig>;
        }

        /// <summary>
        /// 获取所有现行考试
        /// </summary>
        internal static DataTable GetCache_AllCurrentExam()
        {
            // Remove_TestArrange also removes "exam_list", so changing any arrange forces this
            // table to be rebuilt on the next call.
            string cacheKey = "exam_list";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取考试信息*/
                    DataTable arrangeList = PAPERService.GetAllCurrentExamList();
                    // Stores the DataTable object itself. Callers that change rows change the
                    // cached copy seen by every later caller.
                    HttpRuntime.Cache.Insert(cacheKey, arrangeList, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        /// <summary>
        /// 获取所有现行考试的考生
        /// </summary>
        internal static DataTable GetCache_AllCurrentExamStudentList()
        {
            // This table is the source of the student IDs that GetCache_USERS uses to build
            // "USERS_Cache".
            string cacheKey = "exam_student_list";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取考生信息*/
                    DataTable examStudents = PAPERService.GetAllCurrentExamStudentList();
                    HttpRuntime.Cache.Insert(cacheKey, examStudents, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable; }

        /// <summary>
        /// 获取角色信息
        /// </summary>
        public static List<ROLEADMIN> GetCache_Roles()
        {
            // Roles are loaded under objSyncStudents rather than objSync, so a role load waits
            // behind student loads and not behind general ones.
            lock (objSyncStudents)
            {
                if (HttpRuntime.Cache.Get("Roles") == null)
                {
                    List<ROLEADMIN> roles = ROLEADMINService.GetAllRoles();
                    HttpRuntime.Cache.Insert("Roles", roles, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get("Roles") as List<ROLEADMIN>;
        }

        /// <summary>
        /// 获取摄像头监控申请数量
        /// </summary>
        /// <returns></returns>
        public static int GetMaxCameraMonitorCount(int paperID, int arrangeID)
        {
            // Starts at 0, and 0 is also what gets cached when the remote call fails or returns
            // nothing.
            int count = 0;
            // One entry per paper and arrange pair, e.g. "MaxCameraMonitorCount_3_9" for paper 3
            // and arrange 9.
            string cacheKey = "MaxCameraMonitorCount_" + paperID + "_" + arrangeID;
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {

                    // Any failure in the request or in parsing is caught and logged. The method
                    // then caches 0, so the same pair reports 0 until the entry goes 30 minutes
                    // without a read.
                    try
                    {
                        // The request carries its parameters as headers: the action name plus the
                        // paper and arrange IDs as strings.
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        headers.Add("action", "GetCameraApplyCount");
                        headers.Add("paperID", paperID.ToString());
                        headers.Add("testArrangeID", arrangeID.ToString());
                        string result = HttpUtil.Post("http://camera.example/cameraMonitorApply/cameraMonitor.ashx", headers);
                        // An empty reply skips parsing and leaves count at 0. Otherwise
                        // "CameraApplyCount" is read from the JSON object and converted to int.
                        if (!string.IsNullOrEmpty(result)) {
                            JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
                            count = Convert.ToInt32(json.getAttribute("CameraApplyCount"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "CacheManager.GetMaxCameraMonitorCount", ex.Message + ex.StackTrace);
                    }
                    // The int is boxed into the cache. Unlike the other getters, the return below
                    // is inside the lock.
                    HttpRuntime.Cache.Insert(cacheKey, count, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }

                // Convert.ToInt32 turns a null cache read into 0, so this method never returns
                // null.
                return Convert.ToInt32(HttpRuntime.Cache.Get(cacheKey));
            }
        }
        /// <summary>
        /// Writes under the same "TestStudent_" + arrangeID key that GetCache_TestStudents reads,
        /// but with a 20-minute sliding window instead of 30.
        /// </summary>
        public static void SetCache_TestStudents(int arrangeID, Dictionary<int, TestStudent> dicStudents)
        {
            HttpRuntime.Cache.Insert("TestStudent_" + arrangeID, dicStudents, null, DateTime.MaxValue, TimeSpan.FromMinutes(20));
        }

        /// <summary>
        /// Goes through Remove, so in multi-server mode the slave servers are told to drop the key
        /// as well.
        /// </summary>
        public static void Remove_TestStudents(int arrangeID)
        {
            Remove("TestStudent_" + arrangeID);
        }

        /// <summary>
        /// Targets the per-student key used by GetCache_TestStudent. For arrange 5 and user 7 that
        /// is "TestStudent_5_7", which leaves the whole-arrange "TestStudent_5" in place.
        /// </summary>
        public static void Remove_TestStudent(int arrangeID,int userID)
        {
            Remove("TestStudent_" + arrangeID + "_" + userID);
        }

        /// <summary>
        /// The key matches GetCache_AnswerSheet, so the next read reloads the sheet through
        /// TestController.LoadAnswersheet.
        /// </summary>
        public static void Remove_Answersheet(int paperID, int userID)
        {
            Remove("AnswerSheet_" + paperID + "_" + userID);
        }

        /// <summary>
        /// Drops the single arrange and also the "exam_list" table, because that table lists
        /// current exams and would otherwise keep stale arrange data.
        /// </summary>
        public static void Remove_TestArrange(int arrangeID)
        {
            Remove("TestArrange_" + arrangeID);
            Remove("exam_list");
        }

        /// <summary>
        /// The next GetCache_TestSetting call for this paper reloads it from TestSettingManager.
        /// </summary>
        public static void Remove_TestSetting(int paperID)
        {
            Remove("TestSetting_" + paperID);
        }

        /// <summary>
        /// 获取某张试卷内容
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        public static Dictionary<int,ProblemCache> GetCache_PaperProblems(int paperID)
        {
            // LoadTestPaper is triggered here for the problems key; GetCache_PaperStructure
            // triggers the same loader for its own key.
            lock(objSyncPaper){
                if (HttpRuntime.Cache.Get("PaperProblems_" + paperID) == null)
                {
                                        /*从数据库中获取试卷信息*/
                    TestController.LoadTestPaper(paperID);
                }
            }
            // Returns the problem dictionary keyed by int. Several candidates can receive this
            // same object through GetCache_StudentPaperProblems.
            return HttpRuntime.Cache.Get("PaperProblems_" + paperID) as Dictionary<int,ProblemCache>;
            
        }

        /// <summary>
        /// 设置某张试卷内容
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        public static void SetCache_PaperProblems(int paperID, Dictionary<int, ProblemCache> problems)
        {
            // A 20-minute sliding window, shorter than the 30 minutes used when the structure is
            // set through SetCache_PaperStructure.
            HttpRuntime.Cache.Insert("PaperProblems_" + paperID, problems, null, DateTime.MaxValue, TimeSpan.FromMinutes(20));
        }

        /// <summary>
        /// 获取某张试卷结构
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        public static PaperObject GetCache_PaperStructure(int paperID)
        {
            // Shares objSyncPaper with the problems getter, so loading a paper's structure and
            // loading its problems never run at the same time.
            lock(objSyncPaper){
                if (HttpRuntime.Cache.Get("PaperStructure_" + paperID) == null)
            {
                /*从数据库中获取试卷信息*/
                TestController.LoadTestPaper(paperID);
            }
            }
            return HttpRuntime.Cache.Get("PaperStructure_" + paperID) as PaperObject;
        }

        /// <summary>
        /// 获取考试安排内容
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <returns></returns>
        public static TestArrange GetCache_TestArrange(int arrangeID)
        {
            // The arrange is cached only when the lookup finds one. Cache.Insert does not accept a
            // null value, and an unknown ID is therefore looked up again on every call.
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get("TestArrange_" + arrangeID) == null)
                {
                    /*从数据库中获取考试安排信息*/
                    TestArrange arrange = TestArrangeManager.GetTestArrangeByID(arrangeID);
                    if (arrange != null)
                    {
                        // Remove_TestArrange clears this key, and it also clears "exam_list".
                        HttpRuntime.Cache.Insert("TestArrange_" + arrangeID, arrange, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    }
                }
            }
            return HttpRuntime.Cache.Get("TestArrange_" + arrangeID) as TestArrange;
        }

        /// <summary>
        /// 获取考试设置内容
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        public static TestSetting GetCache_TestSetting(int paperID)
        {
            // Settings have their own lock, so mode checks in the student paper getters do not
            // wait on paper or student loads.
            lock (objSyncSetting)
            {
                if (HttpRuntime.Cache.Get("TestSetting_" + paperID) == null)
                {
                    /*从数据库中获取考试设置信息*/
                    TestSetting setting = TestSettingManager.GetTestSetting(paperID);
                    // The setting is inserted as returned. The student paper getters read TestMode
                    // from it without a null check.
                    HttpRuntime.Cache.Insert("TestSetting_" + paperID, setting, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get("TestSetting_" + paperID) as TestSetting;
        }

        /// <summary>
        /// 设置某张试卷结构
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        public static void SetCache_PaperStructure(int paperID, PaperObject paperStructure)
        {
            HttpRuntime.Cache.Insert("PaperStructure_" + paperID, paperStructure, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
        }

        /// <summary>
        /// 获取考生答卷
        /// </summary>
        public static Dictionary<int, AnswerCache> GetCache_AnswerSheet(int paperID, int studentUserID)
        {
            // No lock is taken here, so two concurrent first calls can both run LoadAnswersheet
            // for the same student.
            string cacheKey = "AnswerSheet_" + paperID + "_" + studentUserID;
            // Uses a type test instead of a null test. A value of any other type stored under this
            // key also triggers a reload, and `as` would turn such a value into null.
            if (!(HttpRuntime.Cache.Get(cacheKey) is Dictionary<int, AnswerCache>))
            {
                TestController.LoadAnswersheet(paperID, studentUserID);
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<int, AnswerCache>;
        }

        /// <summary>
        /// 获取考生安排信息
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        [Obsolete]
        public static TestStudent GetCache_TestStudent(int arrangeID,int userID)
        {
            // No lock is taken. The key combines arrange and user, e.g. "TestStudent_5_7", and
            // Remove_TestStudent clears it.
            if (HttpRuntime.Cache.Get("TestStudent_" + arrangeID + "_" + userID) == null)
            {
                /*从数据库中获取考生安排信息*/
                TestStudent student = TestPaperStudents.GetTestStudent(arrangeID,userID);
                HttpRuntime.Cache.Insert("TestStudent_" + arrangeID + "_" + userID, student, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            return HttpRuntime.Cache.Get("TestStudent_" + arrangeID + "_" + userID) as TestStudent;
        }

        /// <summary>
        /// 获取试卷信息
        /// </summary>
        public static PAPER GetCache_Paper(int paperID)
        {
            // Like the arrange getter, a missing paper is not cached and is queried again on each
            // call.
            lock (objSyncPaper)
            {
                if (HttpRuntime.Cache.Get("Paper_" + paperID) == null)
                {
                    PAPER paper = PaperManager.GetPaper(paperID);
                    if (paper != null)
                    {
                        // Remove_Paper deletes this "Paper_" key along with the paper's problems,
                        // structure, XML and design entries.
                        HttpRuntime.Cache.Insert("Paper_" + paperID, paper, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    }
                }
            }
            return HttpRuntime.Cache.Get("Paper_" + paperID) as PAPER;
        }

        /// <summary>
        /// 获取试卷的考试安排名称列表
        /// </summary>
        public static List<TestArrange> GetCache_ArrangeNameList(int paperID)
        {
            // Not touched by Remove_Paper, so the arrange names for a paper stay cached until 30
            // minutes pass without a read.
            lock (objSyncPaper)
            {
                if (HttpRuntime.Cache.Get("ArrangeNameList_" + paperID) == null)
                {
                    List<TestArrange> arrangeList = TestArrangeManager.GetArrangeNameList(paperID);
                    HttpRuntime.Cache.Insert("ArrangeNameList_" + paperID, arrangeList, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get("ArrangeNameList_" + paperID) as List<TestArrange>;
        }

        public static List<int> GetCache_ProblemRevisal(int arrangeID, int studentUserID)
        {
            // This key uses colons rather than underscores, e.g. "ProblemRevisal:3:42" for arrange
            // 3 and student 42. The loader must write exactly this format.
            string cacheKey = string.Format("ProblemRevisal:{0}:{1}", arrangeID, studentUserID);
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                TestController.LoadProblemRevisal(arrangeID, studentUserID);
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<int>;
        }

        /// <summary>
        /// 获取试题
        /// </summary>
        public static PROBLEM GetCache_Problem(int ProblemID)
        {
            // No lock is taken; concurrent first calls for one problem may each query
            // PROBLEMManager and insert.
            if (HttpRuntime.Cache.Get("Problem_" + ProblemID) == null)
            {
                PROBLEM problem = PROBLEMManager.GetProblem(ProblemID);
                HttpRuntime.Cache.Insert("Problem_" + ProblemID, problem, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            return HttpRuntime.Cache.Get("Problem_" + ProblemID) as PROBLEM;
        }

        /// <summary>
        /// 获取试卷设计
        /// </summary>
        public static PAPERDESIGN GetCache_PAPERDESIGN(int paperID)
        {
            // Loaded under objSync. Remove_Paper clears this key together with the other per-paper
            // entries.
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get("PaperDesign_" + paperID) == null)
                {
                    PAPERDESIGN paperDesign = PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
                    HttpRuntime.Cache.Insert("PaperDesign_" + paperID, paperDesign, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get("PaperDesign_" + paperID) as PAPERDESIGN;
        }

        /// <summary>
        /// 获取课程内容
        /// </summary>
        public static List<CONTENT> GetCache_Contents(int courseID)
        {
            // No lock; the per-course key is "contents_" plus the course ID.
            string cacheKey = "contents_" + courseID;
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                List<CONTENT> contents = CONTENTService.GetContents(courseID);
                HttpRuntime.Cache.Insert(cacheKey, contents, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<CONTENT>;
        }

        /// <summary>
        /// 获取全部课程
        /// </summary>
        internal static List<COURSE> GetCache_Courses()
        {
            // Builds the full course list and fills each course's KeySubjectName before caching.
            // The work runs only when the key is missing.
            string cacheKey = "all_course_list";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    // The subject list loaded here is used only for the name lookup and is not
                    // cached; GetCache_AllSubjects loads and caches its own copy.
                    List<COURSE> courses = COURSEService.GetAllCourses();
                    List<SUBJECT> subjects = SUBJECTService.GetAllSubjects();
                    foreach (COURSE course in courses)
                    {
                        // Courses with KeySubjectID of 0 or less are skipped, and so are courses
                        // whose subject is not found; both keep their existing KeySubjectName. For
                        // KeySubjectID 4, the subject with SubjectID 4 supplies the name.
                        if (course.KeySubjectID > 0)
                        {
                            // List.Find runs at once on the current iteration, so the delegate
                            // compares against the course being processed. Each lookup is a linear
                            // scan of all subjects.
                            SUBJECT subject = subjects.Find(delegate(SUBJECT s) { return s.SubjectID == course.KeySubjectID; });
                            if (subject != null)
                            {
                                course.KeySubjectName = subject.Name;
                            }
                        }
                    }
                    HttpRuntime.Cache.Insert(cacheKey, courses, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<COURSE>;
        }

        /// <summary>
        /// 获取全部学科
        /// </summary>
        public static List<SUBJECT> GetCache_AllSubjects()
        {
            // Shares objSyncCourses with the course getters, so a subject load waits for any
            // course load in progress.
            string cacheKey = "all_subjects_list";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    List<SUBJECT> subjects = SUBJECTService.GetAllSubjects();
                    HttpRuntime.Cache.Insert(cacheKey, subjects, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<SUBJECT>;
        }

        /// <summary>
        /// 获取课程统计
        /// </summary>
        public static DataTable GetCache_CoursesStat()
        {
            // One table for all courses under "all_course_stat", built by
            // COURSEService.GetALLCoursesStat.
            string cacheKey = "all_course_stat";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = COURSEService.GetALLCoursesStat();
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        /// <summary>
        /// 获取课程下试题使用次数
        /// </summary>
        internal static DataTable GetCache_ProblemUsedCount(int courseID)
        {
            // Per-course variant whose key ends in the course ID, e.g.
            // "table_problems_usedcount_6". It is independent of the all-course table below.
            string cacheKey = "table_problems_usedcount_" + courseID;
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = PROBLEMService.GetProblemUseCount(courseID);
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        /// <summary>
        /// 获取全部试题使用次数
        /// </summary>
        internal static DataTable GetCache_ProblemUsedCount()
        {
            // The parameterless overload caches the counts for all problems under a key with no
            // suffix.
            string cacheKey = "table_problems_usedcount";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = PROBLEMService.GetProblemUseCount();
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        /// <summary>
        /// 获取云题库统计
        /// </summary>
        internal static DataTable GetCache_CloudProblemStat()
        {
            // Loaded under objSyncCourses like the other problem statistics.
            string cacheKey = "table_cloud_problemstat";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = PROBLEMService.GetCloudProblemStat();
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        /// <summary>
        /// 获取全部特征
        /// </summary>
        internal static List<FEATURE> GetCache_Features()
        {
            // All features are cached as one list under "all_feature_list".
            string cacheKey = "all_feature_list";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    List<FEATURE> features = FEATUREService.GetAllFeatures();
                    HttpRuntime.Cache.Insert(cacheKey, features, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<FEATURE>;
        }

        /// <summary>
        /// 获取各课程试题总数
        /// </summary>
        internal static Dictionary<int, int> GetCache_CourseProblemTotal()
        {
            string cacheKey = "course_problem_total";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    Dictionary<int, int> problemTotal = PracticeResultService.GetCourseProblemTotal();
                    // Uses a 50-minute sliding window, longer than the 30 minutes used elsewhere
                    // in this class.
                    HttpRuntime.Cache.Insert(cacheKey, problemTotal, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<int, int>;
        }

        /// <summary>
        /// 获取某个用户的缓存区(Session替代缓存)
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static Dictionary<string,object> GetCacheSession(int userID)
        {
            // Keeps a per-user bag of values in the cache in place of session state. The empty
            // dictionary is created on first use, and callers add to it in place.
            lock(objSync){
                if (HttpRuntime.Cache.Get("Session_User_" + userID) == null)
            {
                Dictionary<string, object> userSession = new Dictionary<string, object>();
                // With a 30-minute sliding window, the bag and everything stored in it are dropped
                // once the user's entry goes 30 minutes without a read.
                HttpRuntime.Cache.Insert("Session_User_" + userID, userSession, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            }
            return HttpRuntime.Cache.Get("Session_User_" + userID) as Dictionary<string,object>;
        }

        /// <summary>
        /// 从缓存中移除某个用户
        /// </summary>
        /// <param name="userID">用户ID</param>
        internal static void Remove_USER(int userID)
        {
            // Removes the user from both user caches: the "UserInfo_" entry through Remove
            // (broadcast in multi-server mode) and the matching row in the shared "USERS_Cache"
            // table.
            try
            {
                Remove("UserInfo_" + userID);
                // GetCache_USERS builds the table first if it is missing. The row is then deleted
                // from that cached table in place.
                DataTable dtUsers = GetCache_USERS();
                // The filter is an ADO.NET expression, e.g. "UserID=12". Only the first matching
                // row is removed.
                DataRow[] rows = dtUsers.Select("UserID="+userID);
                if (rows.Length > 0)
                {
                    DataRow dr = rows[0];
                    dtUsers.Rows.Remove(dr);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception is logged with an empty source name and swallowed, so callers get
                // no sign of failure.
                Logger.Log(Logger.LEVEL.ERROR, "", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// 获取课程用户统计
        /// </summary>
        [Obsolete]
        public static DataTable GetCache_AllCoursesUsersStat()
        {
            // Marked obsolete. The key is declared inside the lock, and the return repeats the
            // same literal "Courses_Users_Stat".
            lock (objSyncCourseStat)
            {
                string cacheKey = "Courses_Users_Stat";
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;

                    DataTable dt = PracticeResultService.getAllCoursesUsersStat();
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get("Courses_Users_Stat") as DataTable;
        }


        /// <summary>
        /// 从缓存中取用户信息
        /// </summary>
        public static USERINFO GetCache_UserInfo(int userID)
        {
            // A user ID of 0 returns null at once, without touching any cache or the database.
            if (userID == 0)
            {
                return null;
            }
            // First looks in the "dic_userinfo" dictionary, which GetCache_Users builds; this
            // method only reads it and never creates it. Each hit is logged at INFO.
            if (HttpRuntime.Cache.Get("dic_userinfo") != null)
            {
                Dictionary<int, USERINFO> dic_userinfo = HttpRuntime.Cache.Get("dic_userinfo") as Dictionary<int, USERINFO>;
                if (dic_userinfo.ContainsKey(userID))
                {
                    Logger.Log(Logger.LEVEL.INFO, "GetCache_UserInfo", "从dic_userinfo中获得了用户信息");
                    return dic_userinfo[userID];
                }
            }
            // Lookup order when the dictionary has no match: the per-user "UserInfo_" entry, then
            // the "USERS_Cache" table of current exam students, then the database by ID.
            if (HttpRuntime.Cache.Get("UserInfo_" + userID) == null)
            {
                USERINFO ui = null;
                //从table_user中寻找用户的信息
                DataTable dtUsers = GetCache_USERS();
                // "USERS_Cache" only holds students of current exams, so other users fall through
                // to USERManager.GetUserById.
                DataRow[] rows = dtUsers.Select("userID=" + userID);
                if (rows.Length > 0)
                {
                    ui = USERManager.GetUSER_FromCacheRow(rows[0]);
                }
                else
                {
                    ui = USERManager.GetUserById(userID);
                }
                // An unknown user is logged and null is returned without caching anything, so the
                // next call repeats the lookups.
                if (ui == null)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "GetCache_UserInfo", "查不到用户，疑似用户已经删除。" + userID);
                    return null;
                }

                HttpRuntime.Cache.Insert("UserInfo_" + userID, ui, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            return HttpRuntime.Cache.Get("UserInfo_" + userID) as USERINFO;
        }

        /// <summary>
        /// 获取用户权限
        /// </summary>
        public static List<int> GetCache_UserRights(int userID)
        {
            // No lock; the rights list is cached per user under "user_rights_" plus the ID.
            string cacheKey = "user_rights_" + userID;
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                List<int> rightlist = RightItemService.GetRights(userID);
                HttpRuntime.Cache.Insert(cacheKey, rightlist, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<int>;
        }

        /// <summary>
        /// 获取考试所有在考考生
        /// </summary>
        public static DataTable GetCache_USERS()
        {
            // Builds a table of the users who are students in current exams. It does this by
            // collecting IDs from "exam_student_list" and asking USERService for those users.
            string cacheKey = "USERS_Cache";
            lock (objSyncUsers)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取考生信息*/
                    DataTable examStudents = GetCache_AllCurrentExamStudentList();
                    List<int> userIDsForPaper = new List<int>();
                    // IDs are added as they appear in the table, so a student listed in two exams
                    // adds the same ID twice. The list is passed to USERService.GetUsers as is.
                    foreach (DataRow dr in examStudents.Rows)
                    {
                        userIDsForPaper.Add(Convert.ToInt32(dr["StudentUserID"]));
                    }
                    DataTable dt = USERService.GetUsers(userIDsForPaper);
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        /// <summary>
        /// 获取所有未读消息
        /// </summary>
        internal static DataTable GetCache_AllUnReadMessages()
        {
            // Locked under objSyncUsers, so building this table waits for any "USERS_Cache" build
            // in progress.
            string cacheKey = "messages_unread";
            lock (objSyncUsers)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取未读消息*/
                    DataTable unreadMessages = MessageSend.GetAllUnReadMessages();
                    HttpRuntime.Cache.Insert(cacheKey, unreadMessages, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }
        /// <summary>
        /// 获取学科下所有教学视频
        /// </summary>
        internal static List<ResourcesRecord> GetCache_Resources(int courseID)
        {
            // One resource list per course, keyed "resources_" plus the course ID.
            string cacheKey = "resources_" + courseID;
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取资源信息*/
                    List<ResourcesRecord> resources = ResourcesRecordService.GetResourcesByCourseID(courseID);
                    HttpRuntime.Cache.Insert(cacheKey, resources, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<ResourcesRecord>;
        }

        /// <summary>
        /// Creates the shared "CommitQueue" list and the "CommitUserAlive" dictionary together, but
        /// only when the queue key is missing. It returns just the queue; other code reads the
        /// alive map by its key.
        /// </summary>
        public static List<String> GetCache_CommitQueue()
        {
            lock (objSync)
            {
            if (HttpRuntime.Cache.Get("CommitQueue") == null)
            {
                /* key:queueKey=userID_arrangeID value:queueValue=answers */
                List<String> CommitQueue = new List<string>();
                
                /* key:userID_arrangeID value*/
                Dictionary<String, DateTime> CommitUserAlive = new Dictionary<string, DateTime>();

                // Each of the two entries has its own 30-minute sliding window. The alive map is
                // recreated here only together with a missing queue.
                HttpRuntime.Cache.Insert("CommitQueue", CommitQueue, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                HttpRuntime.Cache.Insert("CommitUserAlive", CommitUserAlive, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            return HttpRuntime.Cache.Get("CommitQueue") as List<String>;
            }
        }

        /// <summary>
        /// The key is built once, but the check repeats the same concatenation.
        /// TestController.LoadExamMessage is the step that stores the list.
        /// </summary>
        public static List<ExamMessage> GetCache_ExamMessage(int arrangeID)
        {
            string cacheKey = "ExamMessage_" + arrangeID;
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get("ExamMessage_" + arrangeID) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取考试消息*/
                     TestController.LoadExamMessage(arrangeID);
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<ExamMessage>;
        }

        /// <summary>
        /// Caches the table from COURSEManager.GetAuthorCourses(0) under "Student_AuthorCourses";
        /// Remove_Student_AuthorCourses clears it.
        /// </summary>
        [Obsolete]
        /// <summary>
        /// 获取学生所有作者课程
        /// </summary>
        public static DataTable GetCache_StudentAuthorCourses()
        {
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get("Student_AuthorCourses") == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = COURSEManager.GetAuthorCourses(0);
                    HttpRuntime.Cache.Insert("Student_AuthorCourses", dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.ERROR, "CacheManager", "构造Cache:key:Student_AuthorCourses,用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get("Student_AuthorCourses") as DataTable;
        }

        /// <summary>
        /// Uses the same key and the same GetAuthorCourses(0) call as
        /// GetCache_StudentAuthorCourses, so both methods return the same cached table.
        /// </summary>
        [Obsolete]
        /// <summary>
        /// 获取学生所有作者课程
        /// </summary>
        public static DataTable GetCache_StudentGroupCourses()
        {
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get("Student_AuthorCourses") == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = COURSEManager.GetAuthorCourses(0);
                    HttpRuntime.Cache.Insert("Student_AuthorCourses", dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:Student_AuthorCourses,用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get("Student_AuthorCourses") as DataTable;
        }
        /// <summary>
        /// 获取视频观看数
        /// </summary>
        public static DataTable GetCache_FinishedCoursewareTotal()
        {
            // One table of watched-courseware totals for all courses, under
            // "FinishedCoursewareTotal".
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get("FinishedCoursewareTotal") == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = ResourcesRecordService.GetALLFinishedCoursewareTotal();
                    HttpRuntime.Cache.Insert("FinishedCoursewareTotal", dt, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:FinishedCoursewareTotal,用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get("FinishedCoursewareTotal") as DataTable;
        }


        /// <summary>
        /// 获取课程关联表
        /// </summary>
        public static DataTable GetCache_CoursesUsers()
        {
            string cacheKey = "table_CoursesUsers";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = CoursesUserService.GetAllCoursesUsers();
                    // Unlike most entries, this one has a fixed 30-minute absolute expiry with no
                    // sliding. It is rebuilt every 30 minutes however often it is read.
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.Now.AddMinutes(30), System.Web.Caching.Cache.NoSlidingExpiration);
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }


        /// <summary>
        /// 获取课程关联表
        /// </summary>
        public static DataTable GetCache_CoursesGroups()
        {
            string cacheKey = "table_CoursesGroups";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = CourseGroupService.GetAllCoursesGroups();
                  
                    // Same fixed 30-minute absolute expiry as the course-user table, so group
                    // assignments refresh on a timer.
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.Now.AddMinutes(30), System.Web.Caching.Cache.NoSlidingExpiration);
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }
       

        /// <summary>
        /// 获取组用户关联表
        /// </summary>
        public static DataTable GetCache_GroupsUsers()
        {
            string cacheKey = "table_GroupsUsers";
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = GROUPUSERService.GetAllGroupsUsers();
                    // Fixed 30-minute absolute expiry; the group-user links reload every half hour
                    // regardless of reads.
                    HttpRuntime.Cache.Insert(cacheKey, dt, null, DateTime.Now.AddMinutes(30), System.Web.Caching.Cache.NoSlidingExpiration);
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as DataTable;
        }

        [Obsolete]
        /// <summary>
        /// 获取教师所有作者课程
        /// </summary>
        public static DataTable GetCache_TeacherAuthorCourses()
        {
            // Built from GetAuthorCourses(1) with a fixed 30-minute expiry.
            // Remove_Teacher_AuthorCourses clears it earlier.
            lock (objSyncCourses)
            {
                if (HttpRuntime.Cache.Get("Teacher_AuthorCourses") == null)
                {
                    DateTime dtStart = DateTime.Now;
                    DataTable dt = COURSEManager.GetAuthorCourses(1);
                    HttpRuntime.Cache.Insert("Teacher_AuthorCourses", dt, null, DateTime.Now.AddMinutes(30), System.Web.Caching.Cache.NoSlidingExpiration);
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:Teacher_AuthorCourses,用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get("Teacher_AuthorCourses") as DataTable;
        }


        /// <summary>
        /// 获取考生试卷内容
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="studentUserID">考生用户ID</param>
        /// <returns></returns>
        public static Dictionary<int,ProblemCache> GetCache_StudentPaperProblems(int paperID,int studentUserID)
        {
            // The paper's TestMode decides where the candidate's problems come from. The setting
            // must exist, because TestMode is read without a null check.
            Nature.Model.TestSetting testSetting = GetCache_TestSetting(paperID);
            // Modes 0, -1, -2, -3 and -100 all share the plain paper cache, so every candidate in these
            // modes gets the same problem dictionary object.
            if (testSetting.TestMode == 0 || testSetting.TestMode==TestSetting.MODE_TASK|| testSetting.TestMode == TestSetting.MODE_QUESTIONNAIRE || testSetting.TestMode == -3 || testSetting.TestMode == -100)
            {
                return GetCache_PaperProblems(paperID);
            }
            else if (testSetting.TestMode == 1)
            {
                // In mode 1 the candidate is given one paper ID chosen by StudentPaperCreator for
                // this paper and student. That paper's shared problem cache is then used.
                int sPaperID = StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID);
                Dictionary<int, ProblemCache> problems = GetCache_PaperProblems(sPaperID);
                if (problems != null)
                {
                    // Loads the chosen paper's structure into the cache as well; the return value
                    // is not needed here.
                    GetCache_PaperStructure(sPaperID);
                    return problems;
                }
            }
            // Reached in any mode not handled above, and in mode 1 when the chosen paper has no
            // problems. For paper 3 and student 42 the key is "StudentPaperProblems_3_42".
            if (HttpRuntime.Cache.Get("StudentPaperProblems_" + paperID + "_" + studentUserID) == null)
            {
                /*从数据库中获取考生试卷信息*/
                TestController.LoadStudentTestPaper(paperID,studentUserID);
            }
            return HttpRuntime.Cache.Get("StudentPaperProblems_" + paperID + "_" + studentUserID) as Dictionary<int,ProblemCache>;
        }

        /// <summary>
        /// This overload handles only mode 1 specially. Modes such as 0 go straight to the
        /// per-student cache, unlike the int overload, and the TestStudent is passed on to the
        /// loader.
        /// </summary>
        public static Dictionary<int,ProblemCache> GetCache_StudentPaperProblems(int paperID, TestStudent ts)
        {
            Nature.Model.TestSetting testSetting = GetCache_TestSetting(paperID);
            if (testSetting.TestMode == 1)
            {
                // Uses the student ID from ts for the random paper choice, so ts must not be null.
                int sPaperID = StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, ts.StudentUserID);
                Dictionary<int, ProblemCache> problems = GetCache_PaperProblems(sPaperID);
                if (problems != null)
                {
                    GetCache_PaperStructure(sPaperID);
                    return problems;
                }
            }
            if (HttpRuntime.Cache.Get("StudentPaperProblems_" + paperID + "_" + ts.StudentUserID) == null)
            {
                /*从数据库中获取考生试卷信息*/
                TestController.LoadStudentTestPaper(paperID,ts.StudentUserID,ts);
            }
            return HttpRuntime.Cache.Get("StudentPaperProblems_" + paperID + "_" + ts.StudentUserID) as Dictionary<int,ProblemCache>;
        }


        /// <summary>
        /// Follows the mode 1 choice used for problems, so a candidate's structure and problems
        /// come from the same chosen paper ID.
        /// </summary>
        public static PaperObject GetCache_StudentPaperStructure(int paperID, int studentUserID)
        {
            Nature.Model.TestSetting testSetting = GetCache_TestSetting(paperID);
            if (testSetting.TestMode == 1)
            {
                int sPaperID =  StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID);
                PaperObject sPaper = GetCache_PaperStructure(sPaperID);
                if (sPaper != null)
                {
                    return sPaper;
                }
            }

            // Non-random modes and mode 1 without a structure read the per-student key. The loader
            // is called with a null TestStudent.
            if (HttpRuntime.Cache.Get("StudentPaperStructure_" + paperID + "_" + studentUserID) == null)
            {
                /*从数据库中获取考生试卷信息*/
                TestController.LoadStudentTestPaper(paperID,studentUserID,null);
            }
            return HttpRuntime.Cache.Get("StudentPaperStructure_" + paperID + "_" + studentUserID) as PaperObject;
        }

        /// <summary>
        /// Skips the mode check entirely and always uses the per-student structure key. It loads
        /// under objSync with the given TestStudent.
        /// </summary>
        public static PaperObject GetCache_StudentPaperStructure(int paperID, TestStudent ts)
        {
            lock(objSync){
                if (HttpRuntime.Cache.Get("StudentPaperStructure_" + paperID + "_" + ts.StudentUserID) == null)
            {
                /*从数据库中获取考生试卷信息*/
                TestController.LoadStudentTestPaper(paperID,ts.StudentUserID,ts);
            }
            }
            return HttpRuntime.Cache.Get("StudentPaperStructure_" + paperID + "_" + ts.StudentUserID) as PaperObject;
        }

        /// <summary>
        /// 从缓存中取用户信息
        /// </summary>
        public static Dictionary<int, USERINFO> GetCache_Users()
        {
            // Builds the "dic_userinfo" dictionary that GetCache_UserInfo checks first. What it
            // builds depends on three switches read from the system config.
            string cacheKey = "dic_userinfo";
            lock (objSyncUsers)
            {
                DateTime dtStart = DateTime.Now;
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    Dictionary<string,string> dicSys = GetCache_SystemConfig();
                    bool encrypted=false;
                    bool refreshUserFromDB = false;
                    string value = "false";
                    // A switch counts as on only when its value is "1" or, ignoring case, "true".
                    // A missing key falls back to "false"; for example, "True" is on and "yes" is
                    // off.
                    if (dicSys.ContainsKey("IsUserEncrypted"))
                    {
                        value = dicSys["IsUserEncrypted"];
                    }
                    encrypted = ("1".Equals(value) || "true".Equals(value.ToLower()));
                    value = "false";
                    if (dicSys.ContainsKey("Login_CheckFromAsyncTask"))
                    {
                        value = dicSys["Login_CheckFromAsyncTask"];
                    }
                    bool refreshFromMaster = ("1".Equals(value) || "true".Equals(value.ToLower()));
                    value = "false";
                    if (dicSys.ContainsKey("User_LoadAllUsersToCache"))
                    {
                        value = dicSys["User_LoadAllUsersToCache"];
                    }
                    refreshUserFromDB = ("1".Equals(value) || "true".Equals(value.ToLower()));
                    // When Login_CheckFromAsyncTask is on, nothing is built here. The method logs
                    // that the dictionary comes from a remote sync and returns whatever is cached,
                    // which is null until it is filled.
                    if (!refreshFromMaster)
                    {
                        Dictionary<int, USERINFO> dic_userinfo = new Dictionary<int, USERINFO>();
                        // With User_LoadAllUsersToCache off, an empty dictionary is still cached.
                        // GetCache_UserInfo then finds no users in it and falls back to its other
                        // sources.
                        if (refreshUserFromDB)
                        {
                            DataTable dt = USERService.GetUserTable();
                            foreach (DataRow dr in dt.Rows)
                            {
                                /*************从数据库的查询结果中取出用户信息****************/
                                USERINFO ui = new USERINFO();
                                ui.UserID = Convert.ToInt32(dr["UserID"]);
                                ui.Name = dr["Name"].ToString();
                                ui.UserCode = DBUtil.DB2Value(dr["UserCode"], "").ToString();
                                ui.ChineseName = DBUtil.DB2Value(dr["ChineseName"], "").ToString();
                                ui.Password = DBUtil.DB2Value(dr["Password"], "").ToString();
                                ui.Mobile = DBUtil.DB2Value(dr["MOBILE"], "").ToString();
                                ui.Mail = DBUtil.DB2Value(dr["MAIL"], "").ToString();
                                // Only UserCode, Mobile and Mail are decrypted; Name, ChineseName
                                // and Password are kept as stored.
                                if (encrypted)
                                {
                                    ui.UserCode = Common.Util.Decrypt(ui.UserCode);
                                    ui.Mobile = Common.Util.Decrypt(ui.Mobile);
                                    ui.Mail = Common.Util.Decrypt(ui.Mail);
                                }
                                ui.OPENID = DBUtil.DB2Value(dr["OPENID"], "").ToString();
                                ui.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(dr["BranchGroupID"], 0));
                                ui.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                                ui.Lastupdated = Convert.ToDateTime(dr["Lastupdated"]);
                                ui.Created = DBUtil.DBDateTime2Null(dr["Created"]);
                                ui.LastContacted = DBUtil.DBDateTime2Null(dr["LastContacted"]);
                                ui.Locked = Convert.ToBoolean(DBUtil.DB2Value(dr["Locked"], false));
                                ui.Lastupdated = Convert.ToDateTime(dr["LastUpdated"]);
                                // Dictionary.Add throws on a repeated UserID, which aborts the
                                // whole build and caches nothing.
                                dic_userinfo.Add(ui.UserID, ui);
                            }
                        }
                        // Writes through HttpContext.Current.Cache, which needs a current HTTP
                        // request. It uses a two-day sliding window instead of the usual 30
                        // minutes.
                        HttpContext.Current.Cache.Insert(cacheKey, dic_userinfo, null, DateTime.MaxValue, TimeSpan.FromDays(2));
                    }
                    else
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "CacheManager.GetCache_Users", "从远程服务器，sync.aspx>LoadUsersFromRedis构建Cache");
                    }
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<int, USERINFO>;
        }

        /// <summary>
        /// 获取某张试卷内容
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <returns></returns>
        public static string GetCache_PaperProblemsXML(int paperID)
        {
            lock (objSyncPaper)
            {
                // Caches the paper's raw Problems string. An unknown paper returns null from
                // inside the lock and caches nothing.
                if (HttpRuntime.Cache.Get("PaperProblemsXML_" + paperID) == null)
                {
                    if (PaperManager.GetPaper(paperID) != null)
                    {
                        string problems = PaperManager.GetPaper(paperID).Problems;

                        HttpRuntime.Cache.Insert("PaperProblemsXML_" + paperID, problems, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            // Convert.ToString turns a missing entry into an empty string, not null, so callers
            // test with string.IsNullOrEmpty.
            return Convert.ToString(HttpRuntime.Cache.Get("PaperProblemsXML_" + paperID));
        }

        /// <summary>
        /// 获取考生试卷内容
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="studentUserID">考生用户ID</param>
        /// <returns></returns>
        public static string GetCache_StudentPaperProblemsXML(int paperID,int studentUserID)
        {
            // Uses the same mode split as the problem dictionary getter: shared paper XML for the
            // listed modes, the random paper's XML for mode 1, and per-student XML otherwise.
            Nature.Model.TestSetting testSetting = GetCache_TestSetting(paperID);
            if (testSetting.TestMode == 0 || testSetting.TestMode==TestSetting.MODE_TASK || testSetting.TestMode == TestSetting.MODE_QUESTIONNAIRE || testSetting.TestMode == -3 || testSetting.TestMode == -100)
            {
                return GetCache_PaperProblemsXML(paperID);
            }
            else if (testSetting.TestMode == 1)
            {
                int sPaperID = StudentPaperCreator.SelectRandomPaperIDFromPaperIDs(paperID, studentUserID);
                string result = GetCache_PaperProblemsXML(sPaperID);
                // An empty result, including the empty string returned for a missing entry, falls
                // through to the per-student XML.
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            string cacheKey = "StudentPaperProblemsXML_" + paperID + "_" + studentUserID;
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                /*从数据库中获取考生试卷信息*/

                string problemForStudent = TestPaperStudentsService.GetStudentPaperProblem(paperID, studentUserID);
                // Per-student XML has a short 5-minute sliding window, much shorter than the 30
                // minutes used for the shared paper XML.
                HttpRuntime.Cache.Insert(cacheKey, problemForStudent, null, DateTime.MaxValue, TimeSpan.FromMinutes(5));
            }
            return Convert.ToString(HttpRuntime.Cache.Get("StudentPaperProblemsXML_" + paperID + "_" + studentUserID));
        }

        public static void Remove_Paper(int paperID)
        {
            // Calls HttpRuntime.Cache.Remove directly rather than Remove, so only this server's
            // copies of the paper entries are dropped; slave servers are not notified.
            HttpRuntime.Cache.Remove("PaperProblems_" + paperID);
            HttpRuntime.Cache.Remove("PaperStructure_" + paperID);
            HttpRuntime.Cache.Remove("PaperProblemsXML_" + paperID);
            HttpRuntime.Cache.Remove("PaperDesign_" + paperID);
            HttpRuntime.Cache.Remove("Paper_" + paperID);
        }

        public static void Remove_StudentPaper(int paperID, int studentUserID)
        {
            // Goes through Remove for all four per-student keys, including the answer sheet, so
            // slave servers are notified of each key.
            Remove("StudentPaperProblems_" + paperID + "_" + studentUserID);
            Remove("StudentPaperStructure_" + paperID + "_" + studentUserID);
            Remove("StudentPaperProblemsXML_" + paperID + "_" + studentUserID);
            Remove("AnswerSheet_" + paperID + "_" + studentUserID);
        }

        public static void Remove_Student_AuthorCourses()
        {
            // Direct local removal with no broadcast to slave servers.
            HttpRuntime.Cache.Remove("Student_AuthorCourses");
        }

        public static void Remove_Teacher_AuthorCourses()
        {
            HttpRuntime.Cache.Remove("Teacher_AuthorCourses");
        }

        public static List<int> GetCache_ProblemOrder(int arrangeID, int studentUserID)
        {
            // The key format must match Remove_ProblemOrder, e.g. "ProblemOrder:8:42" for arrange
            // 8 and student 42.
            string cacheKey = string.Format("ProblemOrder:{0}:{1}", arrangeID, studentUserID);
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                TestController.LoadProblemOrder(arrangeID,studentUserID);
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<int>;
        }

        public static List<int> GetCache_StudentPaperProblemIDs(int paperID, int studentUserID)
        {
            // Keyed by paper rather than arrange, under the "StudentProblemOrder:" prefix, so
            // Remove_ProblemOrder does not clear it.
            string cacheKey = string.Format("StudentProblemOrder:{0}:{1}", paperID, studentUserID);
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                TestController.LoadStudentPaperProblemIDs(paperID, studentUserID);
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<int>;
        }


        public static void Remove_ProblemOrder(int arrangeID, int studentUserID)
        {
            // Rebuilds the same colon-separated key as GetCache_ProblemOrder and removes it
            // through Remove, with broadcast.
            Remove(string.Format("ProblemOrder:{0}:{1}", arrangeID, studentUserID));
        }

        public static Dictionary<string,string> GetCache_SystemConfig()
        {
            lock(objSync){
                if (HttpRuntime.Cache.Get("SystemConfig") == null)
            {
                // Settings come from the database first. "ServerMode" is taken from the
                // application's AppSettings only when the database has no such key, and it is
                // added only when that value is non-empty.
                Dictionary<string, string> dicSystemConfigs = Nature.DAL.ConfigService.GetDicSystemConfig();

                if (!dicSystemConfigs.ContainsKey("ServerMode"))
                {
                    string serverMode = System.Configuration.ConfigurationManager.AppSettings["ServerMode"];
                    if (!string.IsNullOrEmpty(serverMode))
                    {
                        dicSystemConfigs.Add("ServerMode", serverMode);
                    }
                }

                HttpRuntime.Cache.Insert("SystemConfig", dicSystemConfigs, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }
            }
            return HttpRuntime.Cache.Get("SystemConfig") as Dictionary<string,string>;
        }

        internal static Dictionary<string, string> GetCache_BranchConfig(int branchGroupID)
        {
            string cacheKey = "BranchConfig_"+branchGroupID;
            lock(objSync){
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    // One dictionary per branch group, e.g. "BranchConfig_4", cached under the
                    // general objSync lock.
                    Dictionary<string, string> dicBranchConfigs = Nature.DAL.ConfigService.GetDicBranchConfig(branchGroupID);
                    HttpRuntime.Cache.Insert(cacheKey, dicBranchConfigs, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<string, string>;
        }

        public static void SyncCache(string cacheName)
        {
        }

        /// <summary>
        /// 手动移除缓存区
        /// </summary>
        /// <param name="cacheName"></param>
        public static void Remove(string cacheName)
        {
            // Reads the Modules config on every call rather than reusing the cached server list.
            // Without MultiServer, only the local entry is removed.
            string moduleFunction = ConfigManager.GetConfig("Modules");
            bool MultiServer = false;
            if (!string.IsNullOrEmpty(moduleFunction))
            {
                JsonObject modules = JsonTextParser.ParseText(moduleFunction) as JsonObject;
                if (modules.ContainsKey("MultiServer"))
                {
                    MultiServer = Convert.ToBoolean(modules.getAttribute("MultiServer"));
                }
            }
            //只有开启多服务后，在管理后台执行的缓存更新操作才通知Web
            if (MultiServer)
            {
                // The server list is read through ServerConfigManager on each call. Only entries
                // of type "slave" with Enabled nonzero are notified.
                List<ServerConfig> servers = ServerConfigManager.GetServerConfig();
                foreach (ServerConfig server in servers)
                {
                    if (string.Equals(server.Type, "slave") && Convert.ToBoolean(server.Enabled))
                    {
                        // Each slave gets a POST with the key in a "name" header. A failing server
                        // is logged and skipped, so the remaining servers are still notified.
                        try
                        {
                            Logger.Log(Logger.LEVEL.INFO, "CacheManager.Remove", server.Url + "/plugin/RemoveCache.aspx，通知web,处理清理任务");
                            Dictionary<string, string> headers = new Dictionary<string, string>();
                            headers.Add("name", cacheName);
                            HttpUtil.Post(server.Url + "/plugin/RemoveCache.aspx", headers);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "CacheManager.Remove", server.Url + "访问异常，" + ex.Message);
                        }
                    }
                }
            }
            // Local removal happens after the slave notifications, and only when the key exists.
            // The removal is logged at ERROR level.
            if (HttpRuntime.Cache[cacheName] != null)
            { 
                Logger.Log(Logger.LEVEL.ERROR, "CacheManager.Remove", "HttpRuntime.Cache.Remove('"+cacheName+"')!");
                HttpRuntime.Cache.Remove(cacheName); 
            }
            
        }

        /// <summary>
        /// 获取用户关联组信息
        /// </summary>
        public static List<global::Nature.Model.GROUPINFO> GetCache_Groups()
        {
            // All groups are cached in one list under "Groups"; Remove_Groups clears it through
            // Remove.
            lock (objSyncBranch)
            {
                if (HttpRuntime.Cache.Get("Groups") == null)
                {
                    DateTime dtStart = DateTime.Now;
                    List<GROUPINFO> branchGroups = GROUPINFOService.GetAllGroups();
                    HttpRuntime.Cache.Insert("Groups", branchGroups, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:Groups,用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get("Groups") as List<GROUPINFO>;
        }


        public static void Remove_Groups()
        {
            Remove("Groups");
        }
        public static void Remove_UserDeviceBind()
        {
            Remove("UserDeviceBind");
        }


        /// <summary>
        /// 获取题型分区信息
        /// </summary>
        public static List<global::Nature.Model.FEATUREPARTITION> GetCache_TYPE_PARTITIONS()
        {
            lock(objSync){
                if (HttpRuntime.Cache.Get("Type_Partitions") == null)
            {
                // Loads the partitions through FEATUREPARTITIONManager with the arguments 1 and
                // true, and caches them as one list; Remove_Type_Partitions clears it.
                List<FEATUREPARTITION> types = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(1, true);
                HttpRuntime.Cache.Insert("Type_Partitions", types, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }}
            return HttpRuntime.Cache.Get("Type_Partitions") as List<FEATUREPARTITION>;
        }

        public static void Remove_Type_Partitions()
        {
            Remove("Type_Partitions");
        }

        /// <summary>
        /// 获取用户设备绑定信息
        /// </summary>
        public static Dictionary<string, string> GetCache_UserDeviceDic()
        {
            lock(objSync){
                if (HttpRuntime.Cache.Get("UserDeviceBind") == null)
            {
                // The device binding dictionary maps string to string. Remove_UserDeviceBind drops
                // it through Remove, and the next call reloads it.
                Dictionary<string, string> userDeviceDic = USERService.GetUserDeviceDic();
                HttpRuntime.Cache.Insert("UserDeviceBind", userDeviceDic, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            }}
            return HttpRuntime.Cache.Get("UserDeviceBind") as Dictionary<string, string>;
        }

        /// <summary>
        /// 获取全部组信息（用前台,parentID=0的方式这里只存parentID=0的组信息）
        /// </summary>
        public static List<Branch_Modules> GetCache_ALLBranchs()
        {
            lock (objSyncBranch)
            {
                if (HttpRuntime.Cache.Get("ALLBranchs") == null)
                {
                    // Per the summary, only groups with parentID 0 are held here, as returned by
                    // BranchModulesManager.GetALLBranch.
                    List<Branch_Modules> branchs = BranchModulesManager.GetALLBranch();
                    HttpRuntime.Cache.Insert("ALLBranchs", branchs, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get("ALLBranchs") as List<Branch_Modules>;
        }

        /// <summary>
        /// 获取审核规则（对不在规则里的角色，默认不需要审查，在规则里的无审核则没有权限）
        /// </summary>
        internal static List<PaperAuditSetting> GetCache_PaperAuditSettingList()
        {
            string cacheKey = "list_PaperAuditSetting";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    // The rule list is loaded once and shared; applying the rule from the summary
                    // is left to callers.
                    List<PaperAuditSetting> auditSettings = PaperAuditSettingService.GetPaperAuditSettingList();
                    HttpRuntime.Cache.Insert(cacheKey, auditSettings, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<PaperAuditSetting>;
        }


        /// <summary>
        /// 获取考试签到地点
        /// </summary>
        public static List<AttendancePlace> GetCache_AttendancePlace()
        {
            string cacheKey = "list_attendance_place";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    /*从数据库中获取签到地点信息*/
                    List<AttendancePlace> attendancePlace = Nature.DAL.AttendancePlaceService.GetAttendancePlaceList();
                    HttpRuntime.Cache.Insert(cacheKey, attendancePlace, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as List<AttendancePlace>;
        }

        /// <summary>
        /// 获取考试签到设备码
        /// </summary>
        public static List<SignCode> GetCache_ExamSignCodeList()
        {
            string cacheKey = "list_signcode";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    // Starts empty; entries are added only through SetCache_AddSignCode. The
                    // return is inside the lock.
                    List<SignCode> signCodeList = new List<SignCode>();
                    //每个服务器上的缓存，都设置一份
                    HttpRuntime.Cache.Insert(cacheKey, signCodeList, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                }
                return HttpRuntime.Cache.Get(cacheKey) as List<SignCode>;
            }
        }
        /// <summary>
        /// 设置考试签到设备码
        /// </summary>
        public static void SetCache_AddSignCode(SignCode signCode)
        {
            // The list is changed in place under objSync. A null list only happens if the entry
            // expired between insert and read, and then the new code goes into a list that is not
            // cached.
            List<SignCode> signList = GetCache_ExamSignCodeList();
            if (signList == null)
            {
                signList = new List<SignCode>();
            }
            //移除不在使用的机器码

            lock (objSync)
            {
            // Codes older than 65 seconds, measured from CreateTime, are collected and removed
            // before the new one is added. A code created 70 seconds ago is dropped; one created
            // 60 seconds ago stays.
            List<SignCode> expiredList = signList.FindAll(delegate(SignCode code) { return (DateTime.Now - code.CreateTime).TotalSeconds > 65; });
            for (int i = 0; i < expiredList.Count; i++)
            {
                signList.Remove(expiredList[i]);
            }
            // The new code is appended after pruning, so the list only holds codes created within
            // the last 65 seconds plus this one.
            signList.Add(signCode);
            }
        }


        public static Dictionary<string, JsonObject> GetCache_LoginDeviceList()
        {
            string cacheKey = "list_device_online";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    // Starts as an empty dictionary that callers fill. If the entry goes 30
                    // minutes without a read, it expires and a new empty one replaces it.
                    Dictionary<string, JsonObject> devices = new Dictionary<string, JsonObject>();
                    HttpRuntime.Cache.Insert(cacheKey, devices, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<string, JsonObject>;
        }
        public static Dictionary<string, JsonObject> GetCache_UserOnline()
        {
            string cacheKey = "list_user_online";
            lock (objSync)
            {
                if (HttpRuntime.Cache.Get(cacheKey) == null)
                {
                    DateTime dtStart = DateTime.Now;
                    // Same pattern as the device list: an empty shared dictionary filled by
                    // callers, which expires after 30 minutes without a read.
                    Dictionary<string, JsonObject> userOnline = new Dictionary<string, JsonObject>();
                    HttpRuntime.Cache.Insert(cacheKey, userOnline, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                    TimeSpan elapsed = DateTime.Now - dtStart;
                    Logger.Log(Logger.LEVEL.INFO, "CacheManager", "构造Cache:key:" + cacheKey + ",用时:" + elapsed.TotalMilliseconds + "毫秒。");
                }
            }
            return HttpRuntime.Cache.Get(cacheKey) as Dictionary<string, JsonObject>;
        }

        //单例对象
        private static Dictionary<int, PAPER> POOL_PAPERS = new Dictionary<int, PAPER>();

        private static Dictionary<int, Dictionary<int, ProblemCache>> POOL_PAPERPROBLEMS = new Dictionary<int, Dictionary<int, ProblemCache>>();


    }
    
}
