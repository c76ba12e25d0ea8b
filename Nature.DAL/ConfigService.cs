/*
 * Stores string settings as name/value rows at three scopes: system-wide in systemconfig, per user
 * in UserConfig and per branch group in BranchConfig. Readers either load a whole scope into a
 * dictionary keyed by ItemName or fetch one value with an empty-string fallback. Writers send an
 * if exists update, else insert batch, so a name is updated in place when present and added
 * otherwise. The public static string fields hold item names to pass as configName, and every
 * method gets its helper from DBUtil.GetInstance without keeping state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class ConfigService
    {
        /// <summary>
        /// 获取所有配置项
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDicSystemConfig()
        {
            Dictionary<string, string> dicConfig = new Dictionary<string, string>();
            string cmdText = "select * from systemconfig";
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, cmdText);

            foreach (DataRow row in dt.Rows)
            {
                dicConfig.Add(row["ItemName"].ToString(), row["Value"].ToString());
            }

            return dicConfig;
        }

        /// <summary>
        /// 获取配置项
        /// </summary>
        /// <returns></returns>
        public static string GetConfig(string configName)
        {
            string cmdText = "select value from systemconfig where ItemName=@name";
            IDBHelper db = DBUtil.GetInstance();
            object value = db.ExecuteScalar(cmdText, db.MakeInParam("name", configName));

            if (value == null)
            {
                return string.Empty;
            }

            return DBUtil.DB2Value(value, string.Empty).ToString();
        }
        /// <summary>
        /// 保存配置项
        /// </summary>
        /// <param name="configName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SaveConfig(string configName, string value)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("if exists (select value from systemconfig where ItemName=@name)");
            sqlBuilder.AppendLine("    update systemconfig set value=@value where ItemName=@name");
            sqlBuilder.AppendLine("else");
            sqlBuilder.AppendLine("insert into systemconfig (ItemName,Value) values(@name,@value)");

            IDBHelper db = DBUtil.GetInstance();
            db.ExecuteScalar(sqlBuilder.ToString(), db.MakeInParam("name", configName),
                db.MakeInParam("value", value));

            return true;
        }

        //用户配置项

        public static string DBVersion = "DBVersion";

        /// <summary>
        /// Item names to pass as configName to the methods in this class; each string equals its
        /// field name, and the trailing comments name the feature each setting covers.
        /// </summary>
        public static string Test_PrepareExamMinitues = "Test_PrepareExamMinitues";
        public static string IndividualCenter_OpenRegistration = "IndividualCenter_OpenRegistration";              //个人中心开放注册
        public static string Practice_ShowAnswerForFree = "Practice_ShowAnswerForFree";                             //练兵场免费看答案
        public static string Practice_ShowPracticeBeforeExam = "Practice_ShowPracticeBeforeExam";                   //模拟考试显示练兵场
        public static string IndividualCenter_CurrentCourse = "IndividualCenter_CurrentCourse";                     //个人中心当前课程
        public static string IndividualCenter_ExercisePractice = "IndividualCenter_ExercisePractice";               //个人中心练兵场
        public static string IndividualCenter_FavoritesQuestions = "IndividualCenter_FavoritesQuestions";           //个人中心我的收藏
        public static string IndividualCenter_HistoryCourse = "IndividualCenter_HistoryCourse";                     //个人中心历史课程
        public static string IndividualCenter_HistoryPaper = "IndividualCenter_HistoryPaper";                       //个人中心历史试卷
        public static string IndividualCenter_ModifyInformation = "IndividualCenter_ModifyInformation";             //个人中心修改信息
        public static string IndividualCenter_ModifyPassword = "IndividualCenter_ModifyPassword";                   //个人中心修改密码
        public static string IndividualCenter_NotTestPaper = "IndividualCenter_NotTestPaper";                       //个人中心未交试卷
        public static string IndividualCenter_PracticeRecord = "IndividualCenter_PracticeRecord";                   //个人中心练习记录
        public static string IndividualCenter_RandomPractice = "IndividualCenter_RandomPractice";                   //个人中心随机练习
        public static string IndividualCenter_SimulationPractice = "IndividualCenter_SimulationPractice";           //个人中心模拟练习
        public static string IndividualCenter_StatisticsAnalysis = "IndividualCenter_StatisticsAnalysis";           //个人中心统计分析
        public static string IndividualCenter_StatisticsEvaluate = "IndividualCenter_StatisticsEvaluate";           //个人中心统计分析(课程评测)
        public static string IndividualCenter_TopicsPractice = "IndividualCenter_TopicsPractice";                   //个人中心专题练习
        public static string IndividualCenter_UnselectCourse = "IndividualCenter_UnselectCourse";                   //个人中心退选课程
        public static string IndividualCenter_WrongRedo = "IndividualCenter_WrongRedo";                             //个人中心我的错题
        public static string Practice_IsSelectCourse = "Practice_IsSelectCourse";                                   //练兵场我已选课程
        public static string Practice_IsShowAnswer = "Practice_IsShowAnswer";                                       //练兵场展示答案
        public static string Practice_isShowCoursePrice = "Practice_isShowCoursePrice";                             //练兵场课程列表课程价格
        public static string Practice_showMyPractice = "Practice_showMyPractice";                                   //练兵场显示我的练兵
        public static string Practice_TotalScore = "Practice_TotalScore";                                           //练兵场模拟考试分数

        /// <summary>
        /// User-scoped lookup matched on ItemName and userID together. Unlike the system overload
        /// it has no separate null check and passes the scalar straight to DBUtil.DB2Value with an
        /// empty-string fallback.
        /// </summary>
        public static string GetConfig(int userID, string configName)
        {
            string cmdText = "select value from UserConfig where ItemName=@name and userID=@userID";
            IDBHelper db = DBUtil.GetInstance();

            return DBUtil.DB2Value(db.ExecuteScalar(cmdText, db.MakeInParam("name", configName), db.MakeInParam("userID", userID)), string.Empty).ToString();
        }

        /// <summary>
        /// Removes only the system-wide row for the name; UserConfig and BranchConfig rows with the
        /// same ItemName stay. True is returned whatever the number of rows removed, including
        /// none.
        /// </summary>
        public static bool Delete(string configName)
        {
            string cmdText = "delete from SystemConfig where ItemName=@name";
            IDBHelper db = DBUtil.GetInstance();
            db.ExecuteScalar(cmdText, db.MakeInParam("name", configName));
            return true;
        }
        /// <summary>
        /// Same update-or-insert batch as the system SaveConfig, but the existence check and the
        /// update are keyed on UserID and ItemName together, so each user keeps a separate value
        /// per name.
        /// </summary>
        public static bool SaveConfig(int userID, string configName, string value)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("if exists (select value from UserConfig where UserID=@userid and  ItemName=@name)");
            sqlBuilder.AppendLine("    Update UserConfig set value=@value where UserID=@userid and ItemName=@name");
            sqlBuilder.AppendLine("else");
            sqlBuilder.AppendLine("insert into UserConfig (UserID,ItemName,Value) values(@userid,@name,@value)");

            IDBHelper db = DBUtil.GetInstance();
            db.ExecuteScalar(sqlBuilder.ToString(), db.MakeInParam("userid", userID), db.MakeInParam("name", configName), db.MakeInParam("value", value));

            return true;
        }

        /// <summary>
        /// Branch-scoped save keyed on BranchGroupID and ItemName. The group ID arrives as object
        /// and is passed to MakeInParam unchanged, so the parameter carries whatever type the
        /// caller supplies.
        /// </summary>
        public static bool SaveBranchConifg(object branchgroupid, string configName, string value)
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("if exists (select value from BranchConfig where BranchGroupID=@BranchGroupID and  ItemName=@name)");
            sqlBuilder.AppendLine("    Update BranchConfig set value=@value where BranchGroupID=@BranchGroupID and ItemName=@name");
            sqlBuilder.AppendLine("else");
            sqlBuilder.AppendLine("insert into BranchConfig (BranchGroupID,ItemName,Value) values(@BranchGroupID,@name,@value)");

            IDBHelper db = DBUtil.GetInstance();
            db.ExecuteScalar(sqlBuilder.ToString(), db.MakeInParam("BranchGroupID", branchgroupid), db.MakeInParam("name", configName), db.MakeInParam("value", value));

            return true;
        }


        /// <summary>
        /// Loads every BranchConfig row of one branch group; a group with no rows gives an empty
        /// dictionary, and duplicate ItemName values within the group make Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetDicBranchConfig(int branchGroupID)
        {
            Dictionary<string, string> dicConfig = new Dictionary<string, string>();
            string cmdText = "select * from BranchConfig where branchGroupID=@branchGroupID";
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, cmdText, db.MakeInParam("branchGroupID", branchGroupID));

            foreach (DataRow row in dt.Rows)
            {
                dicConfig.Add(row["ItemName"].ToString(), row["Value"].ToString());
            }

            return dicConfig;
        }
    }
}
