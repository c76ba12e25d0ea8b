/*
 * Static business-layer wrapper around TestSettingService for per-paper test settings, plus fixed
 * lookup tables for the UI. GetTestSetting and GetTaskSetting fall back to an in-memory
 * TestSetting built from GetDefaultSettings when the service returns null. Most UpdateTestSetting
 * overloads and SaveRegSetting call CacheManager.Remove_TestSetting for the paper before
 * delegating, while SaveTestSetting removes it after saving. The Insert overloads and several
 * other writes do not touch the cache. The category dictionary comes from the "TestCategory"
 * config entry parsed as JSON, or else from hard-coded enum-to-label pairs.
 */
using System;
using System.Collections.Generic;
using Nature.Common;
using System.Data;
using Nature.DAL;
using Nature.Model;
namespace Nature.BLL
{
    /// <summary>
    /// Holds no fields; every member is static.
    /// </summary>
    public class TestSettingManager
    {
        /// <summary>
        /// 返回默认考试设置XML
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultSettings()
        {
            // Default settings XML with one element per option. The three limits carry
            // Used='false', problem order is randomised but partition and option order are not,
            // full screen is off and logging in again is allowed. GetTestSetting and
            // GetTaskSetting put this string in TestSetting.settings when no stored row exists.
            return "<TESTSETTING><DelayLimit Used='false'>15</DelayLimit><SubmitLimit Used='false'>30</SubmitLimit><SwitchingTimes Used='false'>5</SwitchingTimes><ProblemDisplay RandomPartition='false' RandomProblem='true' RandomOption='false'></ProblemDisplay><QuestionnaireDisplay AnonymityDisplay='false'></QuestionnaireDisplay><PaperDisplay ShowType='0' ></PaperDisplay><AnswerPublish Type='1' PublishDate='2010-11-21'></AnswerPublish><ScorePublish Type='1' PublishDate ='2010-11-21'></ScorePublish><FullScreen value='false' /><AllowLoginAgain value='true' /></TESTSETTING>";
        }
        /// <summary>
        /// 获取某个试卷的设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static TestSetting GetTestSetting(int paperid)
        {
            TestSetting ts = null;
                ts = TestSettingService.GetTestSetting(paperid);
            // A null from the service means no stored row. The fallback carries this paper ID,
            // TestMode 0 and the default XML, and it is only returned, never inserted, so each
            // such call builds a new object.
            if (ts == null)
            { 
                ts = new TestSetting();
                ts.PaperID = paperid;
                ts.TestMode = 0;
                ts.settings = GetDefaultSettings();
            }
            return ts;
        }
        /// <summary>
        /// 获取任务考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static TestSetting GetTaskSetting(int paperid)
        {
            TestSetting ts = null;
            ts = TestSettingService.GetTaskSetting(paperid);
            // Same fallback as GetTestSetting, but the stored lookup goes through GetTaskSetting.
            if (ts == null)
            {
                ts = new TestSetting();
                ts.PaperID = paperid;
                ts.TestMode = 0;
                ts.settings = GetDefaultSettings();
            }
            return ts;
        }
        
        /// <summary>
        /// 新建考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="isInRandomGroup"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, bool isInRandomGroup, string settings)
        {
            // The Insert overloads differ in whether the mode is a bool isInRandomGroup or an int
            // testMode, and in whether they also carry a category or a paperIDs string. None of
            // them clears the cached setting.
            return TestSettingService.InsertTestSetting(paperid, status, isInRandomGroup, settings);
        }

        /// <summary>
        /// 设置考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="isInRandomGroup"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, bool isInRandomGroup, string settings,int category)
        {
            return TestSettingService.InsertTestSetting(paperid, status, isInRandomGroup, settings, category);
        }

        /// <summary>
        /// 新建考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="testMode"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, int testMode, string settings)
        {
            return TestSettingService.InsertTestSetting(paperid, status, testMode, settings);
        }

        /// <summary>
        /// 新建考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="testMode"></param>
        /// <param name="settings"></param>
        /// <param name="paperIDs"></param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, int testMode, string settings, string paperIDs)
        {
            return TestSettingService.InsertTestSetting(paperid, status, testMode, settings,paperIDs);
        }

        /// <summary>
        /// 新建考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="testMode"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, int testMode, string settings, int category)
        {
            return TestSettingService.InsertTestSetting(paperid, status, testMode, settings,category);
        }

        /// <summary>
        /// 更新考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="isInRandomGroup"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, bool isInRandomGroup, string settings)
        {
            // Passing -1 as the status leaves the status unchanged in the service call, and this
            // overload removes the cached setting first.
            CacheManager.Remove_TestSetting(paperid);
            return TestSettingService.UpdateTestSetting(paperid, -1, isInRandomGroup, settings);
        }

        /// <summary>
        /// 更新考试设置
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="isInRandomGroup"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperID, bool isInRandomGroup, string settings, int category)
        {
            // Exceptions from the cache removal or the update are caught and reported as false.
            // The service's own return value is not read, so any call that does not throw returns
            // true.
            try
            {
                CacheManager.Remove_TestSetting(paperID);
                TestSettingService.UpdateTestSetting(paperID, -1, isInRandomGroup, settings, category);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 更新考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="isInRandomGroup"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, int status, bool isInRandomGroup, string settings)
        {
            // Unlike the overloads above, the caller's status is forwarded instead of -1.
            CacheManager.Remove_TestSetting(paperid);
            return TestSettingService.UpdateTestSetting(paperid, status, isInRandomGroup, settings);
        }

        /// <summary>
        /// 更新考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="testMode"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, int status, int testMode, string settings)
        {
            CacheManager.Remove_TestSetting(paperid);
            // The int testMode variant; it clears the cache first, like the bool forms.
            return TestSettingService.UpdateTestSetting(paperid, status, testMode, settings);
        }

        /// <summary>
        /// 更新考试设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="status"></param>
        /// <param name="testMode"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTestSetting( int paperid, int status, int testMode, string settings,string paperids)
        {
            CacheManager.Remove_TestSetting(paperid);
            // Also forwards a paperids string together with the mode.
            return TestSettingService.UpdateTestSetting(paperid, status, testMode, settings, paperids );
        }

        /// <summary>
        /// Does not clear the cached setting, unlike the UpdateTestSetting overloads.
        /// </summary>
        public static bool UpdateTestCategory(int paperid, int category)
        {
            return TestSettingService.UpdateTestCategory(paperid, category);
        }

        /// <summary>
        /// 保存考试的审核报名的设置
        /// </summary>
        /// <param name="paperID">试卷标识ID</param>
        /// <param name="openReg">是否启用报名</param>
        /// <param name="isRegCheck">是否需要审核</param>
        /// <param name="regFee">报名费用</param>
        /// <param name="startTime">报名开始时间</param>
        /// <param name="endTime">报名结束时间</param>
        /// <returns>是否成功</returns>
        public static bool SaveRegSetting(int paperID, bool openReg, bool isRegCheck, decimal regFee, DateTime startTime, DateTime endTime)
        {
            // Clears the cached setting before saving, like the UpdateTestSetting overloads; the
            // result is the service's bool.
            CacheManager.Remove_TestSetting(paperID);
            return TestSettingService.SaveRegSetting(paperID, openReg, isRegCheck,regFee, startTime, endTime);
        }

        /// <summary>
        /// 重新加载考试的审核报名的设置
        /// </summary>
        public static bool ReLoadRegSetting(int paperID, TestSetting ts)
        {
            // Passes the caller's TestSetting object to the service together with the paper ID;
            // the cache is not touched.
            return TestSettingService.ReLoadRegSetting(paperID, ts);
        }
        
        /// <summary>
        /// 查询指定试卷的考试设置是否存在
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool IsExistSetting(int paperid)
        {
            return TestSettingService.IsExistSetting(paperid);
        }

        /// <summary>
        /// 返回满足查询指定试卷试卷的考试的信息
        /// </summary>
        /// <param name="PaperID"></param>
        /// <returns></returns>
        public static PAPER SelectIsExist(int PaperID)
        {
            return TestSettingService.SelectIsExist(PaperID);
        }

        /// <summary>
        /// 从Setting中查询出序列Problems
        /// </summary>
        /// <param name="PaperId"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetProblemsInfo(int PaperId)
        {
            return TestSettingService.GetProblemsInfo(PaperId);
        }

        /// <summary>
        /// 设置是否随机考试
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="randomTest"></param>
        /// <returns></returns>
        public static bool SetRandomTest_(int paperID, bool randomTest)
        {
            // No cache removal here.
            return TestSettingService.SetRandomTest_(paperID, randomTest);
        }

       [Obsolete]
        public static int AddTestSetting( TestSetting ts)
        {
            return TestSettingService.AddTestSetting(ts);
        }

       /// <summary>
       /// 返回考试类型的字典，用来给考试类型下拉菜单赋初值
       /// </summary>
       /// <returns></returns>
       public static Dictionary<int, string> getTestSettingCategory()
       {
           Dictionary<int, string> categories = new Dictionary<int, string>();
           // When present, the TestCategory config value must be a JSON array of objects with id
           // and name; each id becomes an int key through Convert.ToInt32. Example:
           // [{"id":1,"name":"Quiz"}] gives {1: "Quiz"}.
           string category = ConfigManager.GetConfig("TestCategory");
           if (!string.IsNullOrEmpty(category))
           {
               Nature.Common.Json.JsonArray jsonArray = (Nature.Common.Json.JsonArray)Nature.Common.Json.JsonTextParser.ParseText(category);
               foreach (Nature.Common.Json.JsonObject jObj in jsonArray.Items)
               {
                   // Dictionary.Add throws on a repeated id, and the explicit casts to JsonArray
                   // and JsonObject throw if the text holds another shape. A malformed config
                   // value therefore makes the call fail rather than fall back to the built-in
                   // list.
                   categories.Add(Convert.ToInt32(jObj.getAttribute("id")), jObj.getAttribute("name").ToString());
               }
           }
           else
           { 
               // Only a null or empty config value reaches these five built-in categories; when
               // the JSON list is present, it replaces them entirely.
               categories.Add(Convert.ToInt32(TestCategory.NormalTest), "平时测验");
               categories.Add(Convert.ToInt32(TestCategory.MiddleTest), "期中考试");
               categories.Add(Convert.ToInt32(TestCategory.FinalTest), "期末考试");
               categories.Add(Convert.ToInt32(TestCategory.AdditionTest), "补考");
               categories.Add(Convert.ToInt32(TestCategory.GraduationTest), "毕业考试");
           }
           return categories;
       }
       /// <summary>
       /// 返回考试终端字典
       /// </summary>
       /// <returns></returns>
       public static Dictionary<int, string> getExamTerminal()
       {
           Dictionary<int, string> terminals = new Dictionary<int, string>();
           // Fixed five-entry map from ExamTerminal values to display labels; no configuration is
           // read.
           terminals.Add(Convert.ToInt32(ExamTerminal.NoAstrictTerminal), "不限制");
           terminals.Add(Convert.ToInt32(ExamTerminal.APP), "APP");
           terminals.Add(Convert.ToInt32(ExamTerminal.WEB), "电脑网页");
           terminals.Add(Convert.ToInt32(ExamTerminal.WinClient), "电脑全屏(需下载客户端)");
           terminals.Add(Convert.ToInt32(ExamTerminal.APP_And_Client), "APP和全屏客户端");
           return terminals;
       }
       /// <summary>
       /// 返回考试类型的字典，用来给考试类型下拉菜单赋初值,只供查询界面使用
       /// </summary>
       /// <returns></returns>
       [Obsolete]
       public static Dictionary<string, int> getTestSettingCategory2()
       {
           // Maps in the reverse direction, label to value, and has two more entries than the
           // built-in list in getTestSettingCategory: Calc_OperationScore and Calc_PaperScore. The
           // labels must stay unique, or Add throws.
           Dictionary<string, int> categories = new Dictionary<string, int>();
           categories.Add("平时测验", Convert.ToInt32(TestCategory.NormalTest));
           categories.Add("期中考试", Convert.ToInt32(TestCategory.MiddleTest));
           categories.Add("期末考试", Convert.ToInt32(TestCategory.FinalTest));
           categories.Add("补考", Convert.ToInt32(TestCategory.AdditionTest));
           categories.Add("毕业考试", Convert.ToInt32(TestCategory.GraduationTest));
           categories.Add("实践成绩", Convert.ToInt32(TestCategory.Calc_OperationScore));
           categories.Add("卷面成绩", Convert.ToInt32(TestCategory.Calc_PaperScore));
           return categories;
       }

       /// <summary>
       /// 查询测验设置，以DataTable返回
       /// </summary>
       public static DataTable GetTestSettingTable()
       {
           return TestSettingService.GetTestSettingTable();
       }

       /// <summary>
       /// 更新测验设置中是否使用密码登录
       /// </summary>
      public static bool UpdateTestSetting_IsPasswordLogin(int paperid, bool isPasswordLogin)
       {
           // No cache removal here either.
           return TestSettingService.UpdateTestSetting_IsPasswordLogin(paperid, isPasswordLogin);
       }

       /// <summary>
       /// 保存考试设置
       /// </summary>
       /// <param name="setting"></param>
       /// <returns></returns>
       public static bool SaveTestSetting(TestSetting setting)
       {
           // Saves first, then clears the cache entry whatever the result, the reverse of the
           // order used by the UpdateTestSetting overloads.
           bool saved=  TestSettingService.SaveTestSetting(setting);
           CacheManager.Remove_TestSetting(setting.PaperID);
           return saved;
       }

    }
}
