/*
 * Turns the test-rule XML kept in TestSetting.settings into typed properties. The constructor sets
 * defaults first, then reads each known child of the root: DelayLimit, SubmitLimit, RepeatCount
 * and ExamNotice from inner text, ProblemDisplay, PaperDisplay, AnswerPublish and ScorePublish
 * from attributes, and the switch-like settings from a value attribute through Value. The ToInt,
 * ToBool and ToDate helpers never throw, so an unreadable value keeps the default instead of
 * failing the parse.
 */
using System;
using System.Xml;

namespace Nature.Model
{
    /// <summary>
    /// 考试规则：从 TestSetting.settings 的 XML 读出的各项设置
    /// </summary>
    public class TestSettingObject
    {
        public TestSettingObject(string settings)
        {
            // Defaults are set before the empty check so they hold both for empty settings and for
            // elements the XML leaves out.
            DelayLimit = 15;
            SubmitLimit = 30;
            ProblemDisplay_RandomProblem = true;
            AnswerPublish_Type = 1;
            ScorePublish_Type = 1;
            examTerminal = 1;
            ExamNotice = string.Empty;
            if (string.IsNullOrEmpty(settings))
            {
                return;
            }
            XmlDocument doc = new XmlDocument();
            // Malformed XML throws from LoadXml and is not caught here.
            doc.LoadXml(settings);
            XmlElement root = doc.DocumentElement;

            XmlElement node = root.SelectSingleNode("DelayLimit") as XmlElement;
            if (node != null)
            {
                // The current value is the fallback, so non-numeric text keeps 15; e.g.
                // <DelayLimit Used="true">x</DelayLimit> gives DelayLimit 15 and DelayLimit_Used
                // true.
                DelayLimit = ToInt(node.InnerText, DelayLimit);
                // GetAttribute returns an empty string when Used is absent, which ToBool turns
                // into false.
                DelayLimit_Used = ToBool(node.GetAttribute("Used"), false);
            }
            node = root.SelectSingleNode("SubmitLimit") as XmlElement;
            if (node != null)
            {
                SubmitLimit = ToInt(node.InnerText, SubmitLimit);
                SubmitLimit_Used = ToBool(node.GetAttribute("Used"), false);
            }
            node = root.SelectSingleNode("ProblemDisplay") as XmlElement;
            if (node != null)
            {
                ProblemDisplay_RandomPartition = ToBool(node.GetAttribute("RandomPartition"), false);
                // RandomProblem falls back to true, the same as the constructor default, while the
                // other two fall back to false.
                ProblemDisplay_RandomProblem = ToBool(node.GetAttribute("RandomProblem"), true);
                ProblemDisplay_RandomOption = ToBool(node.GetAttribute("RandomOption"), false);
            }
            node = root.SelectSingleNode("PaperDisplay") as XmlElement;
            if (node != null)
            {
                PaperDisplay_Type = ToInt(node.GetAttribute("ShowType"), 0);
            }
            node = root.SelectSingleNode("AnswerPublish") as XmlElement;
            if (node != null)
            {
                AnswerPublish_Type = ToInt(node.GetAttribute("Type"), AnswerPublish_Type);
                // A missing or unparsable PublishDate becomes DateTime.MinValue.
                AnswerPublish_Date = ToDate(node.GetAttribute("PublishDate"));
            }
            node = root.SelectSingleNode("ScorePublish") as XmlElement;
            if (node != null)
            {
                ScorePublish_Type = ToInt(node.GetAttribute("Type"), ScorePublish_Type);
                ScorePublish_Date = ToDate(node.GetAttribute("PublishDate"));
            }
            // These settings come from the element's value attribute, e.g. <FullScreen
            // value="true"/>, not from its inner text.
            FullScreen_Value = ToBool(Value(root, "FullScreen"), false);
            // examTerminal keeps 1 unless ExamTerminal has a numeric value attribute.
            examTerminal = ToInt(Value(root, "ExamTerminal"), examTerminal);
            enableExamSign = ToBool(Value(root, "EnableExamSign"), false);
            OpenRevise = ToBool(Value(root, "OpenRevise"), false);
            cheatAfterVerdict = ToBool(Value(root, "CheatAfterVerdict"), false);
            DisbledRepeatAnswer = ToBool(Value(root, "DisbledRepeatAnswer"), false);
            XmlNode textNode = root.SelectSingleNode("RepeatCount");
            if (textNode != null)
            {
                // RepeatCount is read from inner text; a missing element leaves it 0 and
                // non-numeric text sets it to 0.
                RepeatCount = ToInt(textNode.InnerText, 0);
            }
            textNode = root.SelectSingleNode("ExamNotice");
            if (textNode != null)
            {
                // ExamNotice is taken untrimmed; without the element it stays the empty string set
                // above.
                ExamNotice = textNode.InnerText;
            }
        }

        /// <summary>
        /// 迟到限制（分钟）
        /// </summary>
        public int DelayLimit { get; set; }

        /// <summary>
        /// 是否启用迟到限制
        /// </summary>
        public bool DelayLimit_Used { get; set; }

        /// <summary>
        /// 交卷限制（分钟）
        /// </summary>
        public int SubmitLimit { get; set; }

        /// <summary>
        /// 是否启用交卷限制
        /// </summary>
        public bool SubmitLimit_Used { get; set; }

        /// <summary>
        /// 题型顺序随机
        /// </summary>
        public bool ProblemDisplay_RandomPartition { get; set; }

        /// <summary>
        /// 题目顺序随机
        /// </summary>
        public bool ProblemDisplay_RandomProblem { get; set; }

        /// <summary>
        /// 选项顺序随机
        /// </summary>
        public bool ProblemDisplay_RandomOption { get; set; }

        /// <summary>
        /// 试卷显示样式
        /// </summary>
        public int PaperDisplay_Type { get; set; }

        /// <summary>
        /// 答案公布方式
        /// </summary>
        public int AnswerPublish_Type { get; set; }

        /// <summary>
        /// 答案公布时间
        /// </summary>
        public DateTime AnswerPublish_Date { get; set; }

        /// <summary>
        /// 成绩公布方式
        /// </summary>
        public int ScorePublish_Type { get; set; }

        /// <summary>
        /// 成绩公布时间
        /// </summary>
        public DateTime ScorePublish_Date { get; set; }

        /// <summary>
        /// 是否全屏
        /// </summary>
        public bool FullScreen_Value { get; set; }

        /// <summary>
        /// 可重复考试的次数
        /// </summary>
        public int RepeatCount { get; set; }

        /// <summary>
        /// 考试终端（1 不限制，2 APP，3 电脑网页，4 全屏客户端，5 APP和全屏客户端）
        /// </summary>
        public int examTerminal { get; set; }

        /// <summary>
        /// 是否启用考试签到
        /// </summary>
        public bool enableExamSign { get; set; }

        /// <summary>
        /// 是否开放订正
        /// </summary>
        public bool OpenRevise { get; set; }

        /// <summary>
        /// 作弊在考后判定
        /// </summary>
        public bool cheatAfterVerdict { get; set; }

        /// <summary>
        /// 考试须知
        /// </summary>
        public string ExamNotice { get; set; }

        /// <summary>
        /// 禁止重复作答
        /// </summary>
        public bool DisbledRepeatAnswer { get; set; }

        /// <summary>
        /// Returns null when the element is missing and an empty string when it lacks a value
        /// attribute; the To helpers map both to their default.
        /// </summary>
        private static string Value(XmlElement root, string name)
        {
            XmlElement node = root.SelectSingleNode(name) as XmlElement;
            return node == null ? null : node.GetAttribute("value");
        }

        private static int ToInt(string s, int defaultValue)
        {
            int i;
            // int.TryParse fails on null or empty text, so missing attributes give defaultValue.
            return int.TryParse(s, out i) ? i : defaultValue;
        }

        private static bool ToBool(string s, bool defaultValue)
        {
            bool b;
            // bool.TryParse accepts only true or false in any letter case, so "1" or "yes" yields
            // defaultValue.
            return bool.TryParse(s, out b) ? b : defaultValue;
        }

        private static DateTime ToDate(string s)
        {
            DateTime d;
            // Parses with the current culture; anything it cannot read becomes DateTime.MinValue,
            // so MinValue stands for no date.
            return DateTime.TryParse(s, out d) ? d : DateTime.MinValue;
        }
    }
}
