/*
 * Builds a hard-coded JSON default for paper print layout once, and passes print-setting and
 * template operations through to DAL.PaperPrintSettingService. GetPaperPrintSetting picks a
 * paper's settings from three sources in turn: the value stored for that paper, then a user config
 * entry, then the built-in default. The default lives in a public static field that is not
 * read-only, so any code that reassigns it changes the fallback for later calls. The other methods
 * hand their arguments to the data layer unchanged and return its result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Nature.BLL
{
    /// <summary>
    /// 试卷打印设置（新加）
    /// </summary>
    public class PaperPrintSettingManager
    {
        /// <summary>
        /// 默认试卷打印设置
        /// </summary>
        public static string DEFAULT_PaperPrintSetting;

        /// <summary>
        /// A static constructor runs once, before the class is first used, so the default is
        /// already filled in when GetPaperPrintSetting falls back to it.
        /// </summary>
        static PaperPrintSettingManager()
        {
            DEFAULT_PaperPrintSetting = "";
            // The JSON is joined from hand-written fragments with no serializer to check it. The
            // trailing commas and closing braces in each fragment must stay balanced, or every
            // reader of the default gets text that does not parse.
            StringBuilder sbSetting = new StringBuilder();
            //标题区设置
            sbSetting.Append("{\"titleRegionSetting\":{");
            // The text between dollar signs is stored literally; nothing in this class replaces
            // it.
            sbSetting.Append("\"loginSetting\":{\"strHtml\":\"班级：_______________姓名：_______________学号：_______________\",\"PottedLine\":\"verticalPottedLine\",\"fontFamily\":\"宋体\",\"fontSize\":\"14\",\"isShow\":true},");
            sbSetting.Append("\"mainTitleSetting\":{\"strHtml\":\"$试卷名称$\",\"fontFamily\":\"宋体\",\"fontSize\":\"16\",\"isShow\":true},");
            sbSetting.Append("\"subTitleSetting\":{\"strHtml\":\"考试总时间：$考试总时间$分钟 \",\"fontFamily\":\"宋体\",\"fontSize\":\"13\",\"isShow\":true},");
            sbSetting.Append("\"totalTableSetting\":{\"fontFamily\":\"黑体\",\"fontSize\":\"14\",\"isShow\":true},");
            sbSetting.Append("\"cautionsSetting\":{\"strHtml\":\"\",\"fontFamily\":\"宋体\",\"fontSize\":\"13\",\"isShow\":true}");
            // The last entry of each region has no trailing comma, and this fragment closes the
            // region and adds the comma before the next top-level key.
            sbSetting.Append("},");
            //大题区设置
            sbSetting.Append("\"partitionRegionSetting\":{");
            sbSetting.Append("\"partitionTableSetting\":{\"fontFamily\":\"黑体\",\"fontSize\":\"14\",\"isShow\":false},");
            sbSetting.Append("\"showSetting\":{\"isPartitionRandom\":false,\"orderNum\":\"1\",\"isShowType\":true,\"isShowScore\":true,\"isShowHelp\":true},");
            sbSetting.Append("\"styleSetting\":{\"fontWeight\":\"bold\",\"fontFamily\":\"宋体\",\"fontSize\":\"14\",\"numSuffix\":\"、\"}");
            sbSetting.Append("},");
            //试题区设置
            sbSetting.Append("\"problemRegionSetting\":{");
            // Numbers such as orderNum, rightAnswerBlanks and maxColumnNum are JSON strings, while
            // the flags are JSON booleans, so readers must expect both kinds.
            sbSetting.Append("\"showSetting\":{\"isProblemRandom\":false,\"orderNum\":\"1\",\"isShowProblem\":true,\"answerShowProblem\":false,\"answerShowPaper\":false,\"isShowGroupNum\":true,\"isShowProblemScore\":false,\"isProblemEndBlank\":false,\"rightAnswerBlanks\":\"1\",\"maxColumnNum\":\"3\"},");
            sbSetting.Append("\"styleSetting\":{\"lineHeight\":\"150%\",\"fontFamily\":\"宋体\",\"fontSize\":\"14\",\"problemNumSuffix\":\".\",\"subNumSuffix\":\".\",\"indentDirec\":\"-\",\"textIndent\":\"24\",\"mainDistance\":\"36\",\"subsDistance\":\"28\",\"answerDistance\":\"28\"}");
            sbSetting.Append("},");
            sbSetting.Append("\"isShowTestPaper\":true");
            sbSetting.Append(",\"modelID\":\"0\"");
            sbSetting.Append("}");
            DEFAULT_PaperPrintSetting = sbSetting.ToString();
        }

        /// <summary>
        /// 获取试卷打印设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static string GetPaperPrintSetting_old(int paperid)
        {
            // Returns the stored value as it comes, with no fallback, so the caller may get null
            // or an empty string.
            return DAL.PaperPrintSettingService.GetPaperPrintSetting(paperid);
        }

        /// <summary>
        /// 获取试卷打印设置
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static string GetPaperPrintSetting(int paperID)
        {
            string strResult = DAL.PaperPrintSettingService.GetPaperPrintSetting(paperID);
            // Both null and "" count as having no stored setting, but a string of only spaces does
            // not and is returned as it is.
            if (string.IsNullOrEmpty(strResult))
            {
                // Example: with no row for paper 5 and no config entry, both checks fail and the
                // caller gets the built-in JSON; if the config entry is set, that text wins over
                // the built-in default.
                strResult = ConfigManager.GetUserConfig("DEFAULT_PaperPrintSetting");
                if (string.IsNullOrEmpty(strResult))
                {
                    strResult = DEFAULT_PaperPrintSetting;
                }
            }
            return strResult;
        }

        /// <summary>
        /// 保存试卷打印设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool SavePaperPrintSetting(int paperid, string settings)
        {
            // The settings text is passed on without any check that it is valid JSON.
            return DAL.PaperPrintSettingService.SavePaperPrintSetting(paperid, settings);
        }

        /// <summary>
        /// 获取试卷模板列表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int, string> GetTemplateList(int UserID)
        {
            return DAL.PaperPrintSettingService.GetTemplateList(UserID);
        }

        /// <summary>
        /// 保存为模板
        /// </summary>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool AddTemplate(string name, string settings, int userID)
        {
            return DAL.PaperPrintSettingService.AddTemplate(name, settings, userID);
        }

        /// <summary>
        /// 更新模板
        /// </summary>
        /// <param name="name"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTemplate(int paperid, string name, string settings)
        {
            return DAL.PaperPrintSettingService.UpdateTemplate(paperid, name, settings);
        }

        /// <summary>
        /// 删除试卷的打印设置
        /// </summary>
        /// <param name="paperid"></param>
        /// <returns></returns>
        public static bool DeletePaperPrintSettings(int paperid)
        {
            return DAL.PaperPrintSettingService.DeletePaperPrintSettings(paperid);
        }

        /// <summary>
        /// 判断的名称是否已存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsOnlyName(string name)
        {
            return DAL.PaperPrintSettingService.IsOnlyName(name);
        }
    }
}
