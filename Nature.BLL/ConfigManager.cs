/*
 * Reads and writes named settings in layers: per-user, per-branch-group and system-wide values.
 * The public string fields hold the key names that callers pass in. GetConfig finds the branch
 * group from the session, the logged-in user's cached info or the static BranchGroupID. It then
 * checks the cached branch config, then the cached system config, then a few built-in fallbacks.
 * GetUserConfig puts the user's own value in front of that chain. Saves and deletes remove the
 * matching cache entries before writing through ConfigService. GetNumber, GetString and GetBoolean
 * wrap GetConfig and return a default for missing values.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using Nature.DAL;
using Nature.Common;
using System.Web;

namespace Nature.BLL
{
    public class ConfigManager
    {
        //系统数据库版本
        public static string DBVersion = "DBVersion";

        //练习是否能显示答案
        public static string Practice_ShowAnswerForFree = "Practice_ShowAnswerForFree";

        //练习是否能选择全屏模式
        public static string Practice_isFullScreen = "Practice_isFullScreen";

        //是否启用当前用户创建用户时默认为学生
        public static string UserAdmin_DefaultRoleStudent = "UserAdmin_DefaultRoleStudent";

        //是否允许考试前进入练习模式
        public static string Practice_ShowPracticeBeforeExam = "Practice_ShowPracticeBeforeExam";

        //快钱支付Url
        public static string PayUrl_99bill = "PayUrl_99bill";

        //快钱支付ID
        public static string PayID_99bill = "PayID_99bill";

        //学校卡支付类型-考名（深圳）
        public static string PayUrl_SchoolCardKM = "PayUrl_SchoolCardKM";

        //考试准备时间值 分钟
        public static string Test_PrepareExamMinitues = "Test_PrepareExamMinitues";

        //用户登录考试时是否显示验证码
        public static string ShowCheckCode = "ShowCheckCode";

        //是否开启用户自主注册
        public static string OpenUserReg = "OpenUserReg";

        //用户是否需要教师注册
        public static string IsUserRegConfirm = "IsUserRegConfirm";

        //用户是否开启单机唯一登录
        public static string IsSystemSingleLogin = "IsSystemSingleLogin";

        //选做题每做一道扣分
        public static string Download_Problem_Count_Points = "Download_Problem_Count_Points";

        //第一学期开始时间
        public static string Term1_StartTime = "Term1_StartTime";

        //第二学期开始时间
        public static string Term2_StartTime = "Term2_StartTime";

        //统计的对象 是否是课程所分配的管理员
        public static string AdminSubGroup = "AdminSubGroup";

        //移动端是否开启考试模块
        public static string Mobile_Exam = "Mobile_Exam";

        //录题人
        public static string Mobile_Work = "Mobile_Work";

        //成绩查询
        public static string Mobile_ScoreQuery = "Mobile_ScoreQuery";

        //随机练习
        public static string Mobile_RandomPractice = "Mobile_RandomPractice";

        //顺序练习
        public static string Mobile_SequencePractice = "Mobile_SequencePractice";

        //调课换课
        public static string Mobile_CourseExchange = "Mobile_CourseExchange";

        //电子书库浏览
        public static string Mobile_LibraryBrowse = "Mobile_LibraryBrowse";

        //课件浏览
        public static string Mobile_CoursewareBrowse = "Mobile_CoursewareBrowse";

        //调查问卷
        public static string Mobile_Questionnaire = "Mobile_Questionnaire";

        //考试防切屏次数
        public static string APPExam_SwitcherTimes = "APPExam_SwitcherTimes";

        //防切屏次数配置 启用
        public static string APPExam_EnableSwitcherTimes = "EnableSwitcherTimes";

        //导入学生Excel/Access列合集配置
        public static string ImportStudents_ExcelColumns = "ImportStudents_ExcelColumns";

        //学生用户管理根度量列表
        public static string UserAdmin_AllStudentAdmin = "UserAdmin_AllStudentAdmin";

        //app是否可下载
        public static string App_Download = "App_Download";

        //是否启用题目纠错功能
        public static string ProblemRevise = "ProblemRevise";

        public static string DefaultTestTicketFormat = "DefaultTestTicketFormat";

        public static string UserAdmin_SyncUsers_ReadOnly = "UserAdmin_SyncUsers_ReadOnly";

        /// <summary>
        /// 启用答题log
        /// </summary>
        public static string Enable_AnswerLog = "Enable_AnswerLog";

        ///<summary>
        ///启用录题审计
        ///</summary>
        public static string ProblemAudit_isOpenCheck = "ProblemAudit_isOpenCheck";

        ///<summary>
        ///设置录题审核方式1.录题=审核，2.录题!=审核
        ///</summary>
        public static string ProblemAudit_checkType = "ProblemAudit_checkType";

        ///<summary>
        ///服务器维护
        ///</summary>
        public static string ServerMaintain = "ServerMaintain";

        ///<summary>
        ///问卷筛选字段
        ///</summary>
        public static string QuestionnaireFilterFields = "QuestionnaireFilterFields";

        /// <summary>
        /// 模块
        /// </summary>
        public static string Modules = "Modules";

        /// <summary>
        /// 用户账号是否可以修改
        /// </summary>
        public static string UserCodeEditable = "UserCodeEditable";

        /// <summary>
        /// Branch group that GetConfig uses only when there is no HttpContext, such as code running
        /// outside a request. A value of 0 or less means no branch group.
        /// </summary>
        public static int BranchGroupID { get; set; }

        /// <summary>
        /// Resolves configName for the current request. The branch group starts as the session's
        /// BranchGroupID. A logged-in user (LoginUserID above 0) whose info is in the user cache
        /// replaces it with that user's BranchGroupID, even when that value is 0. Example: session
        /// branch 5 and user 7 cached with branch 0 give branch 0, so only system config is read.
        /// Any exception while resolving is logged as a warning, and the lookup goes on with the
        /// branch found so far.
        /// </summary>
        public static string GetConfig(string configName)
        {
            int branchGroupID = 0;
            try
            {
                if (HttpContext.Current != null)
                {
                    if (HttpContext.Current.Session != null)
                    {
                        if (HttpContext.Current.Session["BranchGroupID"] != null)
                        {
                            //将session中的branchid取出来赋值给branchGroupID
                            branchGroupID = Convert.ToInt32(HttpContext.Current.Session["BranchGroupID"]);
                        }
                        //将Session数据处理---取出当前传去的LoginUserID
                        if (HttpContext.Current.Session["LoginUserID"] != null)
                        {
                            //将session中的LoginUserID取出来赋值给userID
                            int userID = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
                            if (userID > 0)
                            {
                                //从分组缓存中  根据考生用户Id获取用户信息
                                Nature.Model.USERINFO userInfo = CacheManager.GetCache_UserInfo(userID);
                                if (userInfo != null)
                                {
                                    //获取了关联组赋值给branchGroupID
                                    branchGroupID = userInfo.BranchGroupID;
                                }
                            }
                        }

                    }
                }
                else if (BranchGroupID > 0)//如果当前的 BranchGroupID（获取当前用户关联的组分组Id）大于0 
                {
                    //将当前的用户关联组分组id 赋值给 branchGroupID
                    branchGroupID = BranchGroupID;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.WARN, "GetConfig.GetBranchGroupID", "异常" + ex.Message + ex.StackTrace);
            }
            //如果获取到的用户关联组id 大于0  
            if (branchGroupID > 0)
            {
                //根据当前传进来的分支id查询BRANCHCONFIG里的配置数据
                Dictionary<string, string> branchConfigEntities = CacheManager.GetCache_BranchConfig(branchGroupID);
                // A branch value wins over the system value for the same key. A branch without the
                // key falls through to system config.
                if (branchConfigEntities.ContainsKey(configName))
                {
                    return branchConfigEntities[configName];
                }

            }
            //做分支判断   可添加分支配置数据
            Dictionary<string, string> entities = CacheManager.GetCache_SystemConfig();
            if (entities.ContainsKey(configName))
            {
                return entities[configName];
            }
            // The built-in fallbacks apply only when neither branch nor system config has the key.
            // ServerMode is read from appSettings and added to the system-config dictionary before
            // it is returned, and Paper_CountLimit defaults to "500".
            if ("ServerMode".Equals(configName))
            {
                string serverMode = System.Configuration.ConfigurationManager.AppSettings["ServerMode"];
                //解决异常bug
                entities.Add("ServerMode", serverMode);
                return serverMode;
            }
            if ("Paper_CountLimit".Equals(configName))
            {
                return "500";
            }
            // Any other missing key yields an empty string, which the typed getters treat as
            // absent.
            return String.Empty;
        }

        /// <summary>
        /// 将配置值转换为布尔值，空值时返回默认值
        /// </summary>
        public static bool Convert2Boolean(string strValue, bool defaultValue)
        {
            // Only "1" or "true" in any letter case give true. Any other non-empty text, such as
            // "yes" or "0", gives false, and null or empty returns defaultValue.
            bool result = defaultValue;
            if (!string.IsNullOrEmpty(strValue))
            {
                result = strValue.Equals("1") || strValue.ToLower().Equals("true");
            }
            return result;

        }

        /// <summary>
        /// Writes to the session's branch group when it is above 0, otherwise to system config. The
        /// system-config cache is cleared on every call, the branch cache only for branch writes.
        /// Without a session the value is saved system-wide and a warning is logged. A session with
        /// no BranchGroupID converts to 0 and also saves system-wide.
        /// </summary>
        public static bool SaveConfig(string configName, string value)
        {
            //更新系统配置缓存
            CacheManager.Remove("SystemConfig");
            int branchGroupID = 0;
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Session != null)
                {
                    branchGroupID = Convert.ToInt32(HttpContext.Current.Session["BranchGroupID"]);
                }
                else
                {
                    Logger.Log(Logger.LEVEL.WARN, "ConfigManage.SaveConfig", "Session is null!");
                }
            }
            if (branchGroupID > 0)
            {
                //更新分组配置缓存
                CacheManager.Remove("BranchConfig_" + branchGroupID);
                return ConfigService.SaveBranchConifg(branchGroupID, configName, value);
            }
            else
            {
                return ConfigService.SaveConfig(configName, value);
            }
        }

        public static bool Delete(string configName)
        {
            // Only the system-config cache is cleared here; branch config caches are not touched.
            CacheManager.Remove("SystemConfig");
            return ConfigService.Delete(configName);
        }

        /// <summary>
        /// Reads only the user's own value from ConfigService, with no branch or system fallback.
        /// GetUserConfig adds those.
        /// </summary>
        public static string GetConfig(int userID, string configName)
        {
            return ConfigService.GetConfig(userID, configName);
        }

        /// <summary>
        /// 从session取user和branch
        /// </summary>
        /// <param name="configName"></param>
        /// <returns></returns>
        public static string GetUserConfig(string configName)
        {
            int userID = 0;
            int branchGroupID = 0;
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Session != null)
                {
                    // Missing session keys convert to 0, which skips the user and branch steps
                    // below.
                    userID = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
                    branchGroupID = Convert.ToInt32(HttpContext.Current.Session["BranchGroupID"]);
                }
                else
                {
                    Logger.Log(Logger.LEVEL.WARN, "GetUserConfig", "Session is null !");
                }
            }
            string value = "";
            // Precedence is the user's own value, then the session branch group through
            // GetBranchConfig, then GetConfig. The last step matters because it resolves the
            // branch again, possibly from the user's cached info, and it supplies the ServerMode
            // and Paper_CountLimit fallbacks that GetBranchConfig lacks.
            if (userID > 0)
            {
                value = ConfigService.GetConfig(userID, configName);
            }
            if (string.IsNullOrEmpty(value))
            {
                //获取分流模式 分支配置
                if (branchGroupID > 0)
                {
                    value = GetBranchConfig(branchGroupID, configName);
                }
                if (string.IsNullOrEmpty(value))
                {
                    value = GetConfig(configName);
                }
            }
            return value;
        }

        /// <summary>
        /// Stores a per-user value, which GetConfig(int, string) and GetUserConfig read back. No
        /// cache is cleared here.
        /// </summary>
        public static bool SaveConfig(int userID, string configName, string value)
        {
            return ConfigService.SaveConfig(userID, configName, value);
        }

        /// <summary>
        /// Does the same branch-then-system lookup as the second half of GetConfig, but for a
        /// branch group the caller supplies and without the built-in fallbacks. A branchGroupID of
        /// 0 or less reads system config only.
        /// </summary>
        public static string GetBranchConfig(int branchGroupID, string configName)
        {
            //查询是否有分组配置
            if (branchGroupID > 0)
            {
                //根据当前传进来的分支id查询BRANCHCONFIG里的配置数据
                Dictionary<string, string> branchConfigEntities = CacheManager.GetCache_BranchConfig(branchGroupID);
                if (branchConfigEntities.ContainsKey(configName))
                {
                    return branchConfigEntities[configName];
                }

            }
            //做分支判断   可添加分支配置数据
            Dictionary<string, string> entities = CacheManager.GetCache_SystemConfig();
            if (entities.ContainsKey(configName))
            {
                return entities[configName];
            }
            return String.Empty;
        }

        /// <summary>
        /// Missing or empty values return defaultValue. Any other value goes through
        /// Convert.ToDecimal, which throws FormatException on text that is not a number in the
        /// current culture.
        /// </summary>
        public static decimal GetNumber(string name, decimal defaultValue)
        {
            string value = GetConfig(name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return Convert.ToDecimal(value);
        }

        public static string GetString(string name, string defaultValue)
        {
            string value = GetConfig(name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return value;
        }

        public static bool GetBoolean(string name, bool defaultValue)
        {
            string value = GetConfig(name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            // Same rule as Convert2Boolean: "1" or case-insensitive "true" is true, anything else
            // is false.
            return value.Equals("1") || value.ToLower().Equals("true");
        }
    }
}
