/*
 * Loads and saves a user's text-import settings through TextSettingsService, and turns the saved
 * XML into the regular expressions a TextSettings object carries. GetCurrentSettings reads the
 * stored record and falls back to TextSettings.GetDefaultTextSettings when there is none.
 * Otherwise it takes each node's trimmed text, with a default per node. The helpers Colon, Dot and
 * Choices then rewrite those raw markers into regex fragments: colons of either width, the
 * separator after a number, and true/false mark alternations that keep the defaults.
 */
using System;
using System.Xml;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 用户的文本导入设置（XML 存于 UserTextSettings）
    /// </summary>
    public class TextSettingsManager
    {
        /// <summary>
        /// 读取用户的设置，没有时返回 null
        /// </summary>
        public static UserTextSetting LoadTextSettings(int userID)
        {
            return TextSettingsService.LoadTextSettings(userID);
        }

        /// <summary>
        /// 保存设置：rand 大于 0 修改，否则添加
        /// </summary>
        public static bool UpdateOrInsertTextSetting(int userID, string xml, int rand)
        {
            return TextSettingsService.UpdateOrInsertTextSetting(userID, xml, rand);
        }

        /// <summary>
        /// 用户当前的文本识别设置：没有保存过则用默认设置，否则由保存的 XML 生成正则表达式（与保存格式时相同）
        /// </summary>
        public static TextSettings GetCurrentSettings(int userID)
        {
            UserTextSetting userSetting = LoadTextSettings(userID);
            if (userSetting == null || string.IsNullOrEmpty(userSetting.Settings))
            {
                return TextSettings.GetDefaultTextSettings();
            }
            XmlDocument doc = new XmlDocument();
            // If the stored XML is malformed, LoadXml throws XmlException, and it is not caught
            // here.
            doc.LoadXml(userSetting.Settings);

            string groupSetting = NodeText(doc, "groupData", "组题:");
            string problemNumSetting = NodeText(doc, "problemNumData", "");
            string subsSetting = NodeText(doc, "subsData", "");
            string keySetting = NodeText(doc, "keyData", "答案:");
            string analysisSetting = NodeText(doc, "analysisData", "解析:");
            string blankSplitSetting = NodeText(doc, "blankData", ";");
            string analysisSplitSetting = NodeText(doc, "analysisSplitData", ";");
            string analysisRightSetting = NodeText(doc, "analysisRightData", "√");
            string analysisWrongSetting = NodeText(doc, "analysisWrongData", "×");
            string judgeRightSetting = NodeText(doc, "judgeRightData", "√");
            string judgeWrongSetting = NodeText(doc, "judgeWrongData", "×");
            string answerSplitSetting = NodeText(doc, "answerSplitData", "");
            // The answerSplitData node is read twice: its text gives the marker, and its
            // hasAnswerArea attribute must be exactly lowercase "true" to turn the marker on.
            XmlElement answerSplitNode = (XmlElement)doc.DocumentElement.SelectSingleNode("//answerSplitData");
            bool hasAnswerArea = answerSplitNode != null && "true".Equals(answerSplitNode.GetAttribute("hasAnswerArea"));

            TextSettings setting = new TextSettings();
            //章节和试卷部分的正则表达式
            setting.PartitionStart = @"^[\s]*[一二三四五六七八九十百零]{1,5}、";
            setting.GroupStart = @"^[\s]*" + Colon(groupSetting);
            // Example: a problem number setting of "1、" makes Dot return "、", giving
            // ^[\s]*[1-9][0-9]{0,4}[、], which matches numbers 1 to 99999 followed by 、.
            setting.ProblemStart = @"^[\s]*[1-9][0-9]{0,4}[" + Dot(problemNumSetting) + "]";
            setting.AnswerStart = @"^[\s]*" + Colon(keySetting);
            // Only the first option is looked for: a word boundary, then A, then the option
            // separator.
            setting.OptionStart = @"\b[A][" + Dot(subsSetting) + "]";
            string optionCount = NodeText(doc, "OptionCount", "");
            if (!string.IsNullOrEmpty(optionCount))
            {
                // Convert.ToInt32 throws FormatException on non-numeric text; an empty node leaves
                // OptionCount at its default.
                setting.OptionCount = Convert.ToInt32(optionCount);
            }
            // Each character of the setting is its own separator, and "&nbsp;" becomes \s. For
            // example ";" gives [;]+, so a run of separators counts as one split.
            setting.AnswerFB = @"[" + blankSplitSetting.Replace("&nbsp;", "\\s") + "]+";
            setting.AnswerYN_Y = @"^(\s)*(" + Choices(judgeRightSetting, "对|√") + ")";
            setting.AnswerYN_N = @"^(\s)*(" + Choices(judgeWrongSetting, "错|×") + ")";
            setting.AnswerYNR_Y = @"^(\s)*(" + Choices(analysisRightSetting, "对|√") + ")";
            setting.AnswerYNR_N = @"^(\s)*(" + Choices(analysisWrongSetting, "错|×") + ")";
            setting.AnswerYNR_SPLIT = "[" + analysisSplitSetting + "]";
            setting.DescriptionStart = @"\n[\s\t]*" + Colon(analysisSetting);
            // Without an answer area this pattern is the empty string, not null.
            setting.AnswerAREA_SPLIT = hasAnswerArea ? @"^[\s]*" + Colon(answerSplitSetting) : string.Empty;
            // These three flags are on only for the exact text "true"; any other text, or a
            // missing node, leaves them false.
            setting.IgnoreWrap = "true".Equals(NodeText(doc, "IsIgnoreWrap", "false"));
            setting.HasFeatureLine = "true".Equals(NodeText(doc, "HasFeatureLine", "false"));
            setting.CheckRepeatPro = "true".Equals(NodeText(doc, "CheckRepeatPro", "false"));
            return setting;
        }

        private static string NodeText(XmlDocument doc, string name, string defaultValue)
        {
            // The // search covers the whole document and takes the first node with that name,
            // wherever it sits.
            XmlNode node = doc.DocumentElement.SelectSingleNode("//" + name);
            // Text made only of whitespace counts as missing and gets the default.
            if (node == null || string.IsNullOrEmpty(node.InnerText.Trim()))
            {
                return defaultValue;
            }
            return node.InnerText.Trim();
        }

        //冒号全角半角都可
        private static string Colon(string setting)
        {
            // Example: "答案：" first becomes "答案:" and then "答案[：:]", so either colon width matches.
            return setting.Replace("：", ":").Replace(":", "[：:]");
        }

        //“1、”、“A.” 等取编号后的符号
        private static string Dot(string setting)
        {
            string dot = ".";
            if (!string.IsNullOrEmpty(setting))
            {
                // The first character, the sample number, is dropped. "1、" becomes "、", and "A."
                // becomes ".", which is then widened to match the full-width dot too.
                dot = setting.Substring(1);
                if (".".Equals(dot))
                {
                    dot = @".．";
                }
            }
            return dot;
        }

        //判断题的对错标记，总是包含默认的两种
        private static string Choices(string setting, string defaults)
        {
            // Example: "√" already appears in "对√", so "对|√" is kept as it is. "正确" does not, so
            // the result is "正确|对|√".
            return defaults.Replace("|", "").Contains(setting) ? defaults : setting + "|" + defaults;
        }
    }
}
