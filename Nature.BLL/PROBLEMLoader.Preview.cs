/*
 * Builds web previews and edit data for problems stored as details. Most methods parse details
 * through PROBLEMBuilder.GetProblemXML and pull QUESTION/MAIN, QUESTION/SUBS/SUB, KEY, DESCRIPTION
 * and related nodes. They letter the options from A and pass the resulting HTML through
 * ProcessImageURL, so embedded images point at files written under Temp. Group stem previews come
 * from GetGroupExamPreview and are embedded in both the edit JSON and the preview HTML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Nature.Common.Json;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 题目的预览与编辑内容（网页用）
    /// </summary>
    public partial class PROBLEMLoader
    {
        /// <summary>
        /// 按题目编号取题目提纲
        /// </summary>
        public static string GetProblemHtmlOutLine(int problemID)
        {
            PROBLEM problem = PROBLEMManager.GetProblem(problemID);
            // A missing problem gives an empty outline rather than an error.
            return problem == null ? string.Empty : GetProblemHtmlOutLine(problem.Details);
        }

        /// <summary>
        /// 题目所属的章节：课程\章节\…\
        /// </summary>
        public static string GetContentsPreview(int problemID, int subjectID)
        {
            return CONTENTManager.GetConIdNameByproID(problemID);
        }

        /// <summary>
        /// 题目在学科下的各项指标（名称：值&lt;br/&gt;），extend 取得题目题型的扩展属性
        /// </summary>
        public static string GetFeaturesPreview(int subjectID, int problemID, ref string extend)
        {
            StringBuilder sb = new StringBuilder();
            // Each pair is a feature id and this problem's value for it; features that are not
            // found are skipped.
            foreach (KeyValuePair<int, double> kv in Pro_FeaManager.GetProblemFeatures(subjectID, problemID))
            {
                FEATURE feature = FEATUREManager.GetFeature(kv.Key);
                //不存在数值为-1.0
                if (feature == null || kv.Value == -1.0)
                {
                    continue;
                }
                string value = kv.Value.ToString();
                // Type 1 features show the number, e.g. "Score：0.8<br/>"; other types show the
                // name of the partition holding the value, or the number if no partition does.
                if (feature.Type != 1)
                {
                    FEATUREPARTITION partition = FEATUREPARTITIONManager.GetFeaturePartitonByValue(kv.Key, kv.Value);
                    if (partition != null)
                    {
                        value = partition.Name;
                    }
                }
                sb.Append(feature.Name).Append("：").Append(value).Append("<br/>");
            }
            FEATUREPARTITION type = FEATUREPARTITIONManager.GetFeaturepartitionByProID(problemID, true);
            // extend is assigned only when a type partition exists, so otherwise the caller's
            // value is kept.
            if (type != null)
            {
                extend = type.ExtProperties;
            }
            return sb.ToString();
        }

        /// <summary>
        /// 组题（大题）的预览：题干及共享的选项
        /// </summary>
        public static string GetGroupExamPreview(string preamble)
        {
            if (string.IsNullOrEmpty(preamble))
            {
                return string.Empty;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PROBLEMBuilder.GetProblemXML(preamble));
            StringBuilder sb = new StringBuilder(InnerTextOf(doc.DocumentElement, "QUESTION/MAIN"));
            int i = 0;
            foreach (XmlNode sub in doc.DocumentElement.SelectNodes("QUESTION/SUBS/SUB"))
            {
                // Options are lettered from 65 ('A'): the first SUB gets "A.", the second "B.",
                // each on a new line after the stem.
                sb.Append("<br/>").Append((char)(65 + i++)).Append(".").Append(sub.InnerText);
            }
            // Image names are resolved only against the preamble's own QIMGS and EQUS.
            return ProcessImageURL(sb.ToString(), doc.DocumentElement["QIMGS"], doc.DocumentElement["EQUS"]);
        }

        /// <summary>
        /// 试卷中题目的编辑内容：题干、选项、答案、解析、采分点及所在组题，图片地址可直接显示
        /// </summary>
        public static JsonObject GetProblemEditJsonInPaper(int paperID, int problemID, int groupID, string problemXml, string groupName)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PROBLEMBuilder.GetProblemXML(problemXml));
            XmlElement root = doc.DocumentElement;
            XmlElement qimgs = root["QIMGS"];
            XmlElement equs = root["EQUS"];

            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("paperID", (double)paperID);
            json.setAttribute("problemID", (double)problemID);
            json.setAttribute("groupID", (double)groupID);
            json.setAttribute("groupName", groupName ?? string.Empty);
            json.setAttribute("type", InnerTextOf(root, "TYPE"));
            // Stem, options, keys and explanation get their image src rewritten; scorepoints and
            // type are passed as raw text.
            json.setAttribute("main", ProcessImageURL(InnerTextOf(root, "QUESTION/MAIN"), qimgs, equs));
            JsonArray subs = new JsonArray();
            foreach (XmlNode sub in root.SelectNodes("QUESTION/SUBS/SUB"))
            {
                subs.Add(ProcessImageURL(sub.InnerText, qimgs, equs));
            }
            json.setAttribute("subs", subs);
            JsonArray fkeys = new JsonArray();
            foreach (XmlNode fkey in root.SelectNodes("KEY/FKEY"))
            {
                fkeys.Add(ProcessImageURL(fkey.InnerText, qimgs, equs));
            }
            json.setAttribute("keys", fkeys);
            // When KEY has FKEY children the answers are in keys and key is empty; otherwise key
            // is the whole KEY text, e.g. "0,2".
            json.setAttribute("key", fkeys.Count > 0 ? string.Empty : ProcessImageURL(InnerTextOf(root, "KEY"), qimgs, equs));
            json.setAttribute("desc", ProcessImageURL(InnerTextOf(root, "DESCRIPTION"), qimgs, equs));
            json.setAttribute("scorepoints", InnerTextOf(root, "QSCOREPOINTS"));
            XmlElement ext = root["EXT"];
            // Feature partition fields appear only when the details carry an EXT element.
            if (ext != null)
            {
                json.setAttribute("featurePartitionID", ext.GetAttribute("FeaturePartitionID"));
                json.setAttribute("featurePartitionName", ext.GetAttribute("FeaturePartitionName"));
            }
            // groupMain is filled only for a positive groupID whose group exists, and its images
            // come from the group's preamble.
            if (groupID > 0)
            {
                PROBLEMGROUP group = PROBLEMGROUPManager.GetProblemGroup(groupID);
                if (group != null)
                {
                    json.setAttribute("groupMain", GetGroupExamPreview(group.Preamble));
                }
            }
            return json;
        }

        /// <summary>
        /// 题目的预览：html 为组题题干、题干、选项、答案和解析
        /// </summary>
        /// <param name="problemID">题目编号</param>
        /// <param name="sourceID">试卷或学科编号</param>
        /// <param name="groupID">组题编号，无为 -1</param>
        /// <param name="problemXml">题目内容</param>
        /// <param name="groupName">组题名称</param>
        /// <param name="preamble">组题题干</param>
        /// <param name="prefix">放在题干前的文字（如题号）</param>
        public static JsonObject GetProblemPreview(int problemID, int sourceID, int groupID, string problemXml, string groupName, string preamble, string prefix)
        {
            JsonObject json = new JsonObject();
            json.setAttribute("problemID", (double)problemID);
            json.setAttribute("groupID", (double)groupID);
            json.setAttribute("groupName", groupName ?? string.Empty);
            // Empty problemXml falls back to the stored details; if those are empty too, only the
            // ids, group name and success=false are returned.
            if (string.IsNullOrEmpty(problemXml))
            {
                PROBLEM problem = PROBLEMManager.GetProblem(problemID);
                problemXml = problem == null ? string.Empty : problem.Details;
            }
            if (string.IsNullOrEmpty(problemXml))
            {
                json.setAttribute("success", false);
                return json;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PROBLEMBuilder.GetProblemXML(problemXml));
            XmlElement root = doc.DocumentElement;

            StringBuilder sb = new StringBuilder();
            // The group stem is included only for a positive groupID with a preamble; its images
            // are already rewritten, and the later pass leaves unchanged any tag whose name is not
            // in this problem's QIMGS or EQUS.
            if (groupID > 0 && !string.IsNullOrEmpty(preamble))
            {
                sb.Append("<div class='group'>").Append(GetGroupExamPreview(preamble)).Append("</div>");
            }
            // prefix is inserted as raw HTML before the stem, e.g. "1. ".
            sb.Append("<div class='main'>").Append(prefix).Append(InnerTextOf(root, "QUESTION/MAIN")).Append("</div>");
            int i = 0;
            foreach (XmlNode sub in root.SelectNodes("QUESTION/SUBS/SUB"))
            {
                sb.Append("<div class='sub'>").Append((char)(65 + i++)).Append(".").Append(sub.InnerText).Append("</div>");
            }
            sb.Append("<div class='key'>答案：").Append(GetKeyText(root)).Append("</div>");
            string description = InnerTextOf(root, "DESCRIPTION");
            if (!string.IsNullOrEmpty(description))
            {
                sb.Append("<div class='desc'>解析：").Append(description).Append("</div>");
            }
            json.setAttribute("success", true);
            // Images are rewritten in one pass over the whole HTML, using this problem's QIMGS and
            // EQUS.
            json.setAttribute("html", ProcessImageURL(sb.ToString(), root["QIMGS"], root["EQUS"]));
            return json;
        }

        //答案的显示：选择题为字母，判断题为正确/错误，填空题各空以<br/>分开
        private static string GetKeyText(XmlElement root)
        {
            string type = InnerTextOf(root, "TYPE").Trim();
            string key = InnerTextOf(root, "KEY");
            // Type 3 joins each FKEY text with <br/>, one line per blank.
            if (type == "3")
            {
                List<string> keys = new List<string>();
                foreach (XmlNode fkey in root.SelectNodes("KEY/FKEY"))
                {
                    keys.Add(fkey.InnerText);
                }
                return string.Join("<br/>", keys.ToArray());
            }
            // Types 4 and 5 turn each comma-separated index into a letter, e.g. "0,2" gives "AC";
            // parts that are not integers are kept as written.
            if (type == "4" || type == "5")
            {
                string letters = string.Empty;
                foreach (string k in key.Split(','))
                {
                    int index;
                    letters += int.TryParse(k.Trim(), out index) ? ((char)(65 + index)).ToString() : k;
                }
                return letters;
            }
            // Types 2 and 7 split at the first comma only: "0" gives 错误 and anything else 正确,
            // followed by any rest, e.g. "1,see text" gives "正确，see text".
            if (type == "2" || type == "7")
            {
                string[] parts = key.Split(new char[] { ',' }, 2);
                return (parts[0].Trim() == "0" ? "错误" : "正确") + (parts.Length > 1 ? "，" + parts[1] : string.Empty);
            }
            // Any other type shows the KEY text unchanged.
            return key;
        }

        private static string InnerTextOf(XmlElement root, string path)
        {
            // path is relative to root, and a missing node gives an empty string, so callers need
            // no null checks.
            XmlNode node = root.SelectSingleNode(path);
            return node == null ? string.Empty : node.InnerText;
        }
    }
}
