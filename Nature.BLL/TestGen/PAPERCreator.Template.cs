/*
 * Chooses how a paper design's rules become a map from problem ID to points. Chapter IDs come from
 * ContentsUsed; a JSON array of rules goes to a count-based draw, a JSON object goes straight to
 * the percentage draw, and anything else is read as XML and first turned into that JSON object by
 * GetFeaturePercentFromRules.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Nature.Common.Json;
using Nature.Model;

namespace Nature.BLL.TestGen
{
    public partial class PAPERCreator
    {
        /// <summary>
        /// 按试卷设计（模板）出题，返回 题目ID → 分值。章节取自 ContentsUsed 的 CONTENT 节点；
        /// JSON 数组规则按题型题量（类型6按章节题型）抽题，其他规则按指标比例（CreatePaperByFeaturePercent）抽题。
        /// </summary>
        public static Dictionary<int, double> CreatePaperByTemplate(PAPERDESIGN pd)
        {
            XmlDocument contentsDoc = new XmlDocument();
            // ContentsUsed must be well-formed XML, as LoadXml throws otherwise; CONTENT elements
            // are taken at any depth in document order.
            contentsDoc.LoadXml(pd.ContentsUsed);
            List<string> ids = new List<string>();
            foreach (XmlElement content in contentsDoc.DocumentElement.SelectNodes("//CONTENT"))
            {
                ids.Add(content.GetAttribute("ID"));
            }
            string contentIDs = string.Join(",", ids.ToArray());
            // Empty rules start with neither bracket and so reach LoadXml in
            // GetFeaturePercentFromRules, which throws on an empty string.
            string rules = (pd.RulesUsed ?? string.Empty).Trim();
            if (rules.StartsWith("["))
            {
                return pd.PaperType == (int)PAPERDESIGN.enumPaperType.章节题型
                    ? CreatePaperByContentPartitionCount(contentIDs, rules)
                    : CreatePaperByPartitionCount(contentIDs, rules);
            }
            string jsonFeaturePercent = rules.StartsWith("{") ? rules : GetFeaturePercentFromRules(rules);
            // Weight falls back to Score when it is zero or negative.
            return CreatePaperByFeaturePercent(contentIDs, pd.Score, pd.Weight > 0 ? pd.Weight : pd.Score, jsonFeaturePercent);
        }

        /// <summary>
        /// 把 XML 出题规则 &lt;DEFAULT&gt; 转成按比例出题的 JSON {contents:[{contentID,percent}],features:[{featureid,partitions:[{fpid,percent}]}]}。
        /// 章节比例取 CONTENTS/CONTENT 的 VALUE；指标分区比例取 FEATURE/FEATUREPARTITION 的 VALUE，
        /// 或按 FEATURE/NODE（章节、分区、分值）的分值合计折算，此时章节比例由第一个指标的 NODE 合计。
        /// </summary>
        private static string GetFeaturePercentFromRules(string rules)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(rules);
            JsonArray contents = new JsonArray();
            foreach (XmlElement c in doc.DocumentElement.SelectNodes("CONTENTS/CONTENT"))
            {
                contents.Add(NewPercent("contentID", c.GetAttribute("ID"), Convert.ToDouble(c.GetAttribute("VALUE"))));
            }
            JsonArray features = new JsonArray();
            foreach (XmlElement f in doc.DocumentElement.SelectNodes("FEATURE"))
            {
                JsonArray partitions = new JsonArray();
                foreach (XmlElement p in f.SelectNodes("FEATUREPARTITION"))
                {
                    partitions.Add(NewPercent("fpid", p.GetAttribute("ID"), Convert.ToDouble(p.GetAttribute("VALUE"))));
                }
                // NODE entries carry a value per chapter and partition; their sums become shares
                // of the feature's NODE total.
                Dictionary<string, double> fpSums = new Dictionary<string, double>();
                Dictionary<string, double> contentSums = new Dictionary<string, double>();
                double total = 0;
                foreach (XmlElement node in f.SelectNodes("NODE"))
                {
                    double value = Convert.ToDouble(node.GetAttribute("VALUE"));
                    AddSum(fpSums, node.GetAttribute("FEATUREPARTITION"), value);
                    AddSum(contentSums, node.GetAttribute("CONTENT"), value);
                    total += value;
                }
                // Example: NODE values 6 for partition 11 and 4 for partition 12, both in chapter
                // 1, give a total of 10, partition shares 0.6 and 0.4, and chapter 1 at 1.0. With
                // no NODE or a zero total, nothing is added.
                if (total > 0)
                {
                    foreach (KeyValuePair<string, double> pair in fpSums)
                    {
                        partitions.Add(NewPercent("fpid", pair.Key, pair.Value / total));
                    }
                    // Chapter shares come from NODE sums only for the first FEATURE, and only when
                    // the rules have no CONTENTS element.
                    if (features.Items.Count == 0 && doc.DocumentElement.SelectSingleNode("CONTENTS") == null)
                    {
                        foreach (KeyValuePair<string, double> pair in contentSums)
                        {
                            contents.Add(NewPercent("contentID", pair.Key, pair.Value / total));
                        }
                    }
                }
                JsonObject feature = new JsonObject();
                feature.setAttribute("featureid", f.GetAttribute("ID"));
                feature.setAttribute("partitions", partitions);
                features.Add(feature);
            }
            JsonObject json = new JsonObject();
            json.setAttribute("contents", contents);
            json.setAttribute("features", features);
            return json.ToString();
        }

        private static JsonObject NewPercent(string idName, string id, double percent)
        {
            JsonObject item = new JsonObject();
            item.setAttribute(idName, id);
            item.setAttribute("percent", percent);
            return item;
        }

        private static void AddSum(Dictionary<string, double> sums, string key, double value)
        {
            double sum;
            // TryGetValue leaves sum at 0 for a new key, so the first value starts the total.
            sums.TryGetValue(key, out sum);
            sums[key] = sum + value;
        }
    }
}
