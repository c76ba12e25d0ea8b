/*
 * Holds one problem while an import builds it, and serialises it into a PROBLEM XML element.
 * BuildProblemXML starts from a fixed skeleton and fills TYPE, MAIN, SUBS and QIMGS from Problem,
 * PartitionExt and ImageDic; the other skeleton elements stay as created. Problem and its Subs
 * list must be set before the call, since both are read without a null check.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Nature.Model.Problems;
using Nature.Model.Test;

namespace Nature.BLL.Problems
{
    /// <summary>
    /// 导入过程中正在构建的一道试题
    /// </summary>
    public class BuildingProblem
    {
        /// <summary>
        /// 原始数据中的行号
        /// </summary>
        public int RawID;
        /// <summary>
        /// 导入后在试卷中的题号
        /// </summary>
        public int ProblemID;
        /// <summary>
        /// 所属组题的 ProblemID，-1 表示不属于组题
        /// </summary>
        public int ProblemGroupID = -1;
        /// <summary>
        /// 题型（指标1）的分区ID
        /// </summary>
        public int TypePartitionID;
        /// <summary>
        /// Source of MAIN, each SUB and its POINTS; must be non-null with a non-null Subs list when
        /// BuildProblemXML runs.
        /// </summary>
        public Problem Problem;
        /// <summary>
        /// Supplies BasicType for the TYPE element; when it is null, TYPE is written as 0.
        /// </summary>
        public PartitionExt PartitionExt;
        /// <summary>
        /// 指标ID → 指标值（1 题型，2 分值）
        /// </summary>
        public Dictionary<int, double> FeatureValues = new Dictionary<int, double>();
        /// <summary>
        /// 图片：文件名（MD5.扩展名）→ 内容
        /// </summary>
        public Dictionary<string, byte[]> ImageDic = new Dictionary<string, byte[]>();
        /// <summary>
        /// 选项序号 → 选中后显示的原始题号（逗号分隔）
        /// </summary>
        public Dictionary<int, string> RawJumps = new Dictionary<int, string>();

        /// <summary>
        /// 生成试题的 PROBLEM 节点 XML
        /// </summary>
        public string BuildProblemXML()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<PROBLEM SID='0'><TYPE/><QUESTION><MAIN/><SUBS/></QUESTION><KEY/><DESCRIPTION/><QIMGS/><EQUS/></PROBLEM>");
            XmlElement root = doc.DocumentElement;
            int basicType = PartitionExt == null ? 0 : PartitionExt.BasicType;
            root["TYPE"].AppendChild(doc.CreateCDataSection(basicType.ToString()));
            root["QUESTION"]["MAIN"].AppendChild(doc.CreateCDataSection(Problem.Main ?? string.Empty));
            XmlElement subs = root["QUESTION"]["SUBS"];
            for (int i = 0; i < Problem.Subs.Count; i++)
            {
                XmlElement sub = doc.CreateElement("SUB");
                // SubPoints may be null or shorter than Subs; options past its end get no POINTS
                // attribute.
                if (Problem.SubPoints != null && i < Problem.SubPoints.Count)
                {
                    sub.SetAttribute("POINTS", Problem.SubPoints[i].ToString());
                }
                sub.AppendChild(doc.CreateCDataSection(Problem.Subs[i]));
                subs.AppendChild(sub);
            }
            foreach (KeyValuePair<string, byte[]> pair in ImageDic)
            {
                // Splits the key at its last dot into NAME and FTYPE, e.g. abc.jpg gives NAME abc
                // and FTYPE jpg. A key with no dot, or whose only dot is its first character,
                // keeps the whole key as NAME and gets FTYPE png.
                int dot = pair.Key.LastIndexOf('.');
                XmlElement img = doc.CreateElement("QIMG");
                img.SetAttribute("NAME", dot > 0 ? pair.Key.Substring(0, dot) : pair.Key);
                img.SetAttribute("FTYPE", dot > 0 ? pair.Key.Substring(dot + 1) : "png");
                // Image bytes are stored as Base64 text inside CDATA.
                img.AppendChild(doc.CreateCDataSection(Convert.ToBase64String(pair.Value)));
                root["QIMGS"].AppendChild(img);
            }
            // Returns only the PROBLEM element's markup, with no XML declaration.
            return root.OuterXml;
        }
    }
}
