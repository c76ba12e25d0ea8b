/*
 * Turns one question's HTML parts (stem, options, answers, explanation) into an XML document built
 * from a fixed template, or into a JSON object, and gathers the images and equations those parts
 * reference. The usual path runs through the argument-taking BuildProblemXML: it stores the inputs
 * and calls ProcessAllImages. That step runs CheckMedia on each part, which rewrites media tags
 * and fills ImageDic, EquationDic and the per-problem or per-group name lists. The parameterless
 * BuildProblemXML (or BuildProblemGroupXML) then writes the stored text and both dictionaries into
 * the template. SaveProblemMedia or SaveGroupMedia can afterwards persist the same dictionaries,
 * so all of these share one builder instance's state. Ext must be set before any build, because
 * every builder reads BasicType, Group or ShareGroup from it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Nature.Common.Json;
using Nature.Model;
using Nature.Common;
using Nature.DAL;
using Nature.Core;
using System.Data;
namespace Nature.BLL
{
    /// <summary>
    /// 题目的生成器
    /// </summary>
    public class PROBLEMBuilder
    {
        /// <summary>
        /// Skeleton loaded by every XML build. The builders find nodes by the paths TYPE,
        /// QUESTION/MAIN, QUESTION/SUBS, KEY, DESCRIPTION, QIMGS and EQUS, so renaming an element
        /// here makes SelectSingleNode return null and the following RemoveAll throw.
        /// </summary>
        private const string PROBLEM_TEMPLATE = "<PROBLEM SID='0'><TYPE/><QUESTION><MAIN/><SUBS/></QUESTION><KEY/><DESCRIPTION/><QIMGS/><EQUS/></PROBLEM>";
        /// <summary>
        /// Starts empty; BuildProblemXML always appends a QSCOREPOINTS element carrying this text,
        /// even when it is empty.
        /// </summary>
        private string _scoringPoints = string.Empty;
        
        private string imagePath = "";
        /// <summary>
        /// Group stem text. ProcessAllImages rewrites it with isGroup set, so its media hashes go
        /// to groupImageList. BuildProblemGroupXML and BuildProblemGroupJson read it.
        /// </summary>
        string groupMain = string.Empty;
        string description = string.Empty;
        /// <summary>
        /// BuildProblemXML replaces these lists with the caller's own list objects.
        /// ProcessAllImages then overwrites their entries in place, so the caller's lists end up
        /// holding the rewritten HTML.
        /// </summary>
        public List<string> Subs = new List<string>();
        public List<string> Keys = new List<string>();
        /// <summary>
        /// Hash keys collected by CheckMedia, split by whether the HTML belonged to the group or to
        /// the single problem, and kept free of duplicates. The two save methods pass them to
        /// PROBLEMManager.SaveProblemsMedia.
        /// </summary>
        private List<string> problemImageList = new List<string>();
        private List<string> groupImageList = new List<string>();

        /// <summary>
        /// Null until assigned through Ext or the TypePartitionID setter; the build and media
        /// methods dereference it without checking.
        /// </summary>
        private ExtObject mObjExt = null;

        /// <summary>
        /// 记分点
        /// </summary>
        public string ScoringPoints
        {
            get { return _scoringPoints; }
            set { _scoringPoints = value; }
        }

        /// <summary>
        /// 附件路径
        /// </summary>
        public string ImagePath { get { return imagePath; } set { imagePath = value; } }

        private int problemID = 0;
        /// <summary>
        /// 题目编号
        /// </summary>
        public int ProblemID { get { return problemID; } set { problemID = value; } }

        private int problemGroupID = 0;
        /// <summary>
        /// 题组编号
        /// </summary>
        public int ProblemGroupID { get { return problemGroupID; } set { problemGroupID = value; } }

        private int subjectID = -1;
        /// <summary>
        /// 学科编号
        /// </summary>
        public int SubjectID { get { return subjectID; } set { subjectID = value; } }

        /// <summary>
        /// 题目基本属性对象
        /// </summary>
        public ExtObject Ext { get { return mObjExt; } set { mObjExt = value; } }
        
        private int typePartitionID = 0;
        public int TypePartitionID
        {
            get
            {
                return typePartitionID;
            }
            set
            {
                typePartitionID = value;
                // Each assignment reloads the partition record and replaces Ext with a new
                // ExtObject parsed from its ExtProperties, so setting this property discards any
                // Ext assigned earlier.
                string extprop = FEATUREPARTITIONManager.GetFeaturePartitons(Convert.ToInt32(typePartitionID)).ExtProperties;
                mObjExt = new ExtObject(extprop);
            }
        }

        private int contentID = 0;
        public int ContentID
        {
            get { return contentID; }
            set { contentID = value; }
        }

        public string ContentIDs;
        /// <summary>
        /// Feature values keyed by feature id. BuildProblemXML reads key 1 through the indexer, so
        /// a dictionary without key 1 throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<int, double> featurevalues;
        public  Dictionary<int, double> Featurevalues
        {
            get { return featurevalues; }
            set { featurevalues = value; }
        }

        public string GroupMain { get { return groupMain; } set { groupMain = value; } }

        /// <summary>
        /// ProcessAllImages reads and rewrites this backing field directly, so the Main property
        /// returns the rewritten HTML afterwards.
        /// </summary>
        private string main;
        public string Main { 
            get { return main; } 
            set { main = value; } 
        }

        public string Description { get { return description; } set { description = value; } }

        private int totalSub = 0;
        public int TotalSub { get { return totalSub; } set { totalSub = value; } }

        /// <summary>
        /// Both media dictionaries are created once per instance and are never cleared, so building
        /// several problems with one builder accumulates their media.
        /// </summary>
        public PROBLEMBuilder()
        {
            ImageDic = new Dictionary<string, Image>();
            EquationDic = new Dictionary<string, Equation>();
        }

        /// <summary>
        /// 构建题目XML
        /// </summary>
        /// <param name="main"></param>
        /// <param name="subs"></param>
        /// <param name="keys"></param>
        /// <param name="description"></param>
        /// <param name="contentIDs"></param>
        /// <param name="featureValues"></param>
        /// <param name="imgDic"></param>
        /// <param name="equDic"></param>
        /// <returns></returns>
        public string BuildProblemXML(string main, List<string> subs, List<string> keys, string description, string contentIDs, Dictionary<int, double> featureValues, Dictionary<string, byte[]> imgDic,Dictionary<string,string> equDic)
        {
            // Stores every input on the instance before the media pass, because ProcessAllImages
            // and the parameterless overload read only instance state. imgDic maps a media src to
            // its bytes, and equDic maps a src to an equation script.
            Main = main;
            Subs = subs;
            Keys = keys;
            Description = description;
            ContentIDs = contentIDs;
            featurevalues = featureValues;
            // The partition is looked up from the value of feature 1. The field is assigned
            // directly rather than through the property, so the setter that rebuilds Ext from the
            // partition does not run and Ext keeps whatever it already held.
            FEATUREPARTITION be1 = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, featureValues[1]);
            typePartitionID = be1.FeaturepartitionID;
            //1.处理Image
            ProcessAllImages(imgDic,equDic);
            return this.BuildProblemXML();
        }

        /// <summary>
        /// Text starting with "&lt;" is returned unchanged as XML. Anything else is parsed as JSON
        /// of the shape BuildProblemJson writes and poured into the template. No media are filled
        /// in, so QIMGS and EQUS stay empty elements.
        /// </summary>
        public static string GetProblemXML(string problemDetails)
        {
            if (problemDetails.StartsWith("<"))
            {
                return problemDetails;
            }

            else
            {
                // The "as" cast gives null for JSON that is not an object, and the next attribute
                // read then throws.
                JsonObject json = JsonTextParser.ParseText(problemDetails) as JsonObject;

                XmlDocument newXmlDoc = new XmlDocument();
                newXmlDoc.LoadXml(PROBLEM_TEMPLATE);

                XmlElement problemElement = newXmlDoc.DocumentElement;

                XmlElement TEl = (XmlElement)problemElement.SelectSingleNode("TYPE");
                TEl.RemoveAll();
                // The "type" attribute is required. When it is an empty string, TYPE stays empty
                // and bType stays 0, so the keys take the comma-joined branch below.
                string basicType = json.getAttribute("type").ToString();
                int bType = 0;
                if (!string.IsNullOrEmpty(basicType))
                {
                    // BuildProblemJson stores the type as a double. Convert.ToInt32 turns, for
                    // example, 3.0 into 3 so it can be compared with ENUM_BasicType.
                    bType = Convert.ToInt32(json.getAttribute("type"));
                    TEl.AppendChild(newXmlDoc.CreateCDataSection(json.getAttribute("type").ToString()));
                }

                TEl = (XmlElement)problemElement.SelectSingleNode("QUESTION/MAIN");
                // "main" is required and is trimmed of leading and trailing "&nbsp;" and "<br>"
                // before it goes into a CDATA section.
                XmlCDataSection mainCData = newXmlDoc.CreateCDataSection(TrimHtml(json.getAttribute("main").ToString()));
                TEl.RemoveAll();
                TEl.AppendChild(mainCData);

                // Sub-items are optional; without "subs" the SUBS element keeps its empty template
                // content.
                if (json.ContainsKey("subs"))
                {
                    JsonArray subs = json.getAttribute("subs") as JsonArray;
                    TEl = (XmlElement)problemElement.SelectSingleNode("QUESTION/SUBS");
                    TEl.RemoveAll();
                    foreach (object o in subs.Items)
                    {
                        string subMain = o.ToString();
                        XmlElement subEL = newXmlDoc.CreateElement("SUB");
                        subEL.AppendChild(newXmlDoc.CreateCDataSection(TrimHtml(subMain)));
                        TEl.AppendChild(subEL);
                    }
                }

                // KEY is emptied whether or not "keys" exists, so a JSON without keys produces an
                // empty KEY element.
                TEl = (XmlElement)problemElement.SelectSingleNode("KEY");
                TEl.RemoveAll();

                // "desc" and "scorepoints" are read only inside this block, so they are dropped
                // when the JSON has no "keys" attribute.
                if (json.ContainsKey("keys"))
                {
                    JsonArray keys = json.getAttribute("keys") as JsonArray;
                    // Fill-in-the-blank answers each become an FKEY element; empty ones are
                    // skipped, and the text is not passed through TrimHtml.
                    if (bType == (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_FB)
                    {
                        foreach (object o in keys.Items)
                        {
                            string key = o.ToString();
                            if (!string.IsNullOrEmpty(key))
                            {
                                XmlElement subEL = newXmlDoc.CreateElement("FKEY");
                                subEL.AppendChild(newXmlDoc.CreateCDataSection(key));
                                TEl.AppendChild(subEL);
                            }
                        }
                    }
                    else
                    {
                        // Other types join the trimmed keys with commas. The separator is added
                        // only once sKey is non-empty, so ["", "B"] gives "B" and ["A", "<br>C"]
                        // gives "A,C".
                        string sKey = "";
                        foreach (object o in keys.Items)
                        {
                            string key = o.ToString();
                            sKey += (sKey == "" ? "" : ",") + TrimHtml(key);
                        }
                        if (string.IsNullOrEmpty(sKey))
                        {
                            // A fixed placeholder is written when every key is empty or the array
                            // has no items.
                            sKey = "略";
                        }
                        TEl.AppendChild(newXmlDoc.CreateCDataSection(sKey));
                    }

                    if (json.ContainsKey("desc"))
                    {
                        string desc = string.Empty;
                        {
                            object descO = json.getAttribute("desc");
                            if (descO != null) desc = descO.ToString();
                        }
                        if (!string.IsNullOrEmpty(desc))
                        {
                            TEl = (XmlElement)problemElement.SelectSingleNode("DESCRIPTION");
                            TEl.AppendChild(newXmlDoc.CreateCDataSection(TrimHtml(desc)));
                        }
                    }

                    // Appended at the end of the root, after EQUS, which is the same position the
                    // parameterless builder uses.
                    if (json.ContainsKey("scorepoints"))
                    {
                        string scorepoints = json.getAttribute("scorepoints").ToString();
                        XmlElement scoringPoints = newXmlDoc.CreateElement("QSCOREPOINTS");
                        scoringPoints.AppendChild(newXmlDoc.CreateCDataSection(scorepoints));
                        problemElement.AppendChild(scoringPoints);
                    }
                }
                return newXmlDoc.OuterXml;
            }
        }

        /// <summary>
        /// 生成题目XML
        /// </summary>
        public string BuildProblemXML()
        {
            // Fills the template from the instance: Ext.BasicType, Main, Subs, Keys, the
            // description field, ScoringPoints, ImageDic and EquationDic. Ext must not be null.
            // Run ProcessAllImages first if the media dictionaries should be filled.
            XmlDocument newXmlDoc = new XmlDocument();
            newXmlDoc.LoadXml(PROBLEM_TEMPLATE);

            XmlElement problemElement = newXmlDoc.DocumentElement;

            XmlElement TEl = (XmlElement)problemElement.SelectSingleNode("TYPE");
            TEl.RemoveAll();
            // TYPE holds the numeric basic type as text, which GetProblemXML later parses back
            // with Convert.ToInt32.
            TEl.AppendChild(newXmlDoc.CreateCDataSection(
                this.mObjExt.BasicType.ToString()));

            TEl = (XmlElement)problemElement.SelectSingleNode("QUESTION/MAIN");
            XmlCDataSection mainCData = newXmlDoc.CreateCDataSection(TrimHtml(Main));
            TEl.RemoveAll();
            TEl.AppendChild(mainCData);

            //分小题
            if (mObjExt.BasicType == (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_SC || mObjExt.BasicType == (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_MC)
            {
                // Options are written only for single or multiple choice. The condition is false
                // only when Ext is both Group and ShareGroup; in that case the options belong to
                // the group document, which BuildProblemGroupXML writes when ShareGroup is set,
                // and SUBS here keeps its template content.
                if (!this.mObjExt.Group || !this.mObjExt.ShareGroup)
                {
                    TEl = (XmlElement)problemElement.SelectSingleNode("QUESTION/SUBS");
                    TEl.RemoveAll();
                    foreach (string subMain in Subs)
                    {
                        XmlElement subEL = newXmlDoc.CreateElement("SUB");
                        subEL.AppendChild(newXmlDoc.CreateCDataSection(TrimHtml(subMain)));
                        TEl.AppendChild(subEL);
                    }
                }
            }

            //KEY
            //填空题
            TEl = (XmlElement)problemElement.SelectSingleNode("KEY");
            TEl.RemoveAll();
            // Fill-in-the-blank takes only Keys[0] and splits it into lines at br, p and div
            // boundaries. Each non-empty line becomes one FKEY, so Keys needs at least one entry.
            // For example "a<br>b<br/>" yields FKEYs "a" and "b".
            if (mObjExt.BasicType == (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_FB)
            {
                string[] keys = SplitStringWithBR(Keys[0]);
                for (int i = 0; i < keys.Length; i++)
                {
                    if (!string.IsNullOrEmpty(keys[i]))
                    {
                        XmlElement subEL = newXmlDoc.CreateElement("FKEY");
                        subEL.AppendChild(newXmlDoc.CreateCDataSection(keys[i]));
                        TEl.AppendChild(subEL);
                    }
                }
            }
            //其他
            else
            {
                // Non-blank types join trimmed keys with commas. Unlike GetProblemXML, no
                // placeholder is used, so an empty Keys list gives an empty CDATA section.
                string sKey = "";
                foreach (string key in Keys)
                {
                    sKey += (sKey == "" ? "" : ",") + TrimHtml(key);
                }
                TEl.AppendChild(newXmlDoc.CreateCDataSection(sKey));
            }

            // Reads the description field, which ProcessAllImages may already have rewritten.
            if (!string.IsNullOrEmpty(description))
            {
                TEl = (XmlElement)problemElement.SelectSingleNode("DESCRIPTION");
                TEl.AppendChild(newXmlDoc.CreateCDataSection(TrimHtml(description)));
            }

            XmlElement scoringPoints = newXmlDoc.CreateElement("QSCOREPOINTS");
            scoringPoints.AppendChild(newXmlDoc.CreateCDataSection(ScoringPoints));
            problemElement.AppendChild(scoringPoints);

            //QIMGS -- 媒体节点
            TEl = (XmlElement)problemElement.SelectSingleNode("QIMGS");
            TEl.RemoveAll();
            foreach (KeyValuePair<string, Image> pair in ImageDic)
            {
                XmlNode imgEl = newXmlDoc.CreateElement("QIMG");
                XmlAttribute nameAt = newXmlDoc.CreateAttribute("NAME");
                nameAt.Value = pair.Key;
                imgEl.Attributes.Append(nameAt);
                nameAt = newXmlDoc.CreateAttribute("FTYPE");
                nameAt.Value = pair.Value.Type;
                imgEl.Attributes.Append(nameAt);
                imgEl.AppendChild(newXmlDoc.CreateCDataSection(Convert.ToBase64String(pair.Value.data)));
                TEl.AppendChild(imgEl);
            }

            //EQUS --- 公式节点
            TEl = (XmlElement)newXmlDoc.DocumentElement.SelectSingleNode("EQUS");
            TEl.RemoveAll();
            foreach (KeyValuePair<string, Equation> pair in EquationDic)
            {
                Equation input = pair.Value;
                XmlNode equEl = newXmlDoc.CreateElement("EQU");
                XmlAttribute nameAt = newXmlDoc.CreateAttribute("NAME");
                nameAt.Value = pair.Key;
                equEl.Attributes.Append(nameAt);
                nameAt = newXmlDoc.CreateAttribute("FTYPE");
                nameAt.Value = input.Type;
                equEl.Attributes.Append(nameAt);
                // OFFICE2003 scripts are parsed as XML and imported as child elements rather than
                // wrapped in CDATA; a script that is not well-formed XML makes LoadXml throw.
                // LATEX and OFFICE scripts go in as CDATA text.
                if (input.Type == "OFFICE2003")
                {
                    XmlDocument office2003XmlDoc = new XmlDocument();
                    office2003XmlDoc.LoadXml(input.Script);
                    XmlNode office2003XmlNode = newXmlDoc.ImportNode(office2003XmlDoc.DocumentElement, true);
                    equEl.AppendChild(office2003XmlNode);
                }
                else
                    equEl.AppendChild(newXmlDoc.CreateCDataSection(input.Script));
                TEl.AppendChild(equEl);
            }

            return newXmlDoc.OuterXml.ToString();
        }

        /// <summary>
        /// 去掉分段中前后的无用符号
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string TrimHtml(string str)
        {
            // Used on every piece of HTML before it is placed in XML or JSON. A null argument
            // throws at the first StartsWith call.
            string[] fits = new string[] { "&nbsp;", "<br>" };
            bool hasTrimed;
            // Repeats until a pass removes nothing, so stacked leading or trailing "&nbsp;" and
            // "<br>" runs are all stripped. The match is case-sensitive, so "<BR>" is left. For
            // example, "<br>&nbsp; x <br>" becomes "x".
            do
            {
                hasTrimed = false;
                foreach (string fit in fits)
                {
                    if (str.StartsWith(fit))
                    {
                        str = str.Substring(fit.Length);
                        hasTrimed = true;
                    }
                    if (str.EndsWith(fit))
                    {
                        str = str.Substring(0, str.Length - fit.Length);
                        hasTrimed = true;
                    }

                    // Trimming after each marker lets whitespace between markers fall away, so the
                    // next marker can still match at the edge within the same pass.
                    str = str.Trim();
                }
            }
            while (hasTrimed);
            return str;
        }

        /// <summary>
        /// 去掉分段中前该的无用符号--- 已过时
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [Obsolete]
        private string TrimHtmlTop(string str)
        {
            // Scans from the left, skipping whitespace, "&nbsp;", any "<br...>" tag and paragraphs
            // whose inner content itself trims to empty, and returns the text from the first real
            // content onward. A string made only of such markup returns "".
            string result = string.Empty;
            string tmpStr = string.Empty;

            int i = 0;
            while (i < str.Length)
            {
                if (str.Length >= i + 6 && str.Substring(i, 6) == "&nbsp;")
                {
                    tmpStr += "&nbsp;";
                    i += 6;
                    continue;
                }

                // A br tag of any case is skipped up to its next ">". When no ">" follows, the
                // rest of the string is returned from the tag onward.
                if (str.Length >= i + 4 && str.Substring(i, 3).Equals("<br", StringComparison.CurrentCultureIgnoreCase))
                {
                    int nIndex = str.IndexOf(">", i);
                    if (nIndex > 0)
                    {
                        tmpStr = "";
                        i = nIndex + 1;
                        continue;
                    }
                    result = str.Substring(i);
                    break;
                }

                // For a p tag, the inner text up to the first "</p>" is trimmed recursively. If
                // something remains, the open tag, the trimmed inner text and everything after
                // that "</p>" are returned; an empty paragraph is skipped whole.
                if (str.Length >= i + 3 && str.Substring(i, 2).Equals("<p", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (str.Substring(i + 2, 1) == " " ||
                         str.Substring(i + 2, 1) == "\n" ||
                         str.Substring(i + 2, 1) == "\r " ||
                         str.Substring(i + 2, 1) == ">")
                    {
                        int nIndex = str.IndexOf(">", i + 2);
                        int nEndIndex = str.IndexOf("</p>", i + 2, StringComparison.CurrentCultureIgnoreCase);
                        string strTmp = str.Substring(nIndex + 1, nEndIndex - nIndex - 1);
                        strTmp = TrimHtmlTop(strTmp);
                        if (strTmp != "")
                        {
                            result += str.Substring(i, (nIndex + 1 - i)) + strTmp + "</p>" + str.Substring(nEndIndex + 4);
                            break;
                        }
                        else
                        {
                            tmpStr = "";
                            i = nEndIndex + 4;
                            continue;
                        }

                    }
                    result = str.Substring(i);
                    break;
                }

                // Any character other than whitespace, "&nbsp;" or a br or p tag ends the scan and
                // is kept.
                if (str.Substring(i, 1) == " " || str.Substring(i, 1) == "\n" || str.Substring(i, 1) == "\r")
                {
                    i++;
                    continue;
                }

                result = str.Substring(i);
                break;
            }

            return result;

        }

        /// <summary>
        /// 去掉分段中该的无用符号--- 已过
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [Obsolete]
        private string TrimHtmlBottom(string str)
        {
            // Repeats passes until a pass changes nothing. Each pass can drop a trailing "&nbsp;",
            // a trailing br tag and a trailing empty paragraph, provided only whitespace follows
            // them.
            string result;
            do
            {
                result = str;
                int nIndex = 0;

                int nStartIndex = str.LastIndexOf("&nbsp;");
                // Requires the index to be greater than 0, so an "&nbsp;" at the very start is
                // never removed here.
                if (nStartIndex > 0 && str.Substring(nStartIndex + 6).Replace(" ", "").Replace("\n", "").Replace("\r", "") == "")
                    str = str.Substring(0, nStartIndex);

                // RightToLeft makes Match return the last br-like tag, case-insensitively,
                // including "<br/>", "</br>" and "<br />". When nothing matches, Index and Length
                // are 0, so the test covers the whole string and an all-whitespace string is cut
                // to "".
                Regex regex =
    new Regex(@"(?i)<[//]?br[\s\t\r\n]*[//]?[\s\t\r\n]*>", RegexOptions.RightToLeft);

                Match mc = regex.Match(str);
                if (mc != null && str.Substring(mc.Index + mc.Length).Replace(" ", "").Replace("\n", "").Replace("\r", "") == "")
                    str = str.Substring(0, mc.Index);

                // The last "<p" is searched case-sensitively and must sit after the first
                // character. The paragraph is removed only when nothing but whitespace follows its
                // "</p>" and TrimHtmlTop reduces its content to "".
                nIndex = str.LastIndexOf("<p");
                if (nIndex > 0)
                {
                    if (str.Substring(nIndex + 2, 1) == " " ||
                        str.Substring(nIndex + 2, 1) == "\n" ||
                        str.Substring(nIndex + 2, 1) == "\r " ||
                        str.Substring(nIndex + 2, 1) == ">"
                        )
                    {
                        int nStartIndex2 = str.IndexOf(">", nIndex);

                        int nEndIndex = str.IndexOf("</p>", nIndex);

                        if (nIndex > 0 && nStartIndex2 > 0 && nEndIndex > 0 && str.Substring(nEndIndex + 4).Replace(" ", "").Replace("\n", "").Replace("\r", "") == "")
                        {
                            string strTmp = str.Substring(nStartIndex2 + 1, nEndIndex - nStartIndex2 - 1);
                            if (TrimHtmlTop(strTmp) == "")
                            {
                                str = str.Substring(0, nIndex);
                            }
                        }
                    }
                }
            }
            while (result != str);

            return str;
        }

        public bool SaveGroupMedia(int problemgroupid)
        {
            // Persists every image and every equation held by this instance, with equation scripts
            // stored as UTF-8 bytes under their hash keys, then links groupImageList to the given
            // group id. Manager exceptions propagate; otherwise it returns true.
            foreach (KeyValuePair<string, Image> pair in ImageDic)
            {
                MEDIAManager.SaveMedia(pair.Key, pair.Value.Type, pair.Value.data);
            }

            foreach (KeyValuePair<string, Equation> pair in EquationDic)
            {
                byte[] dateBytes = System.Text.UTF8Encoding.UTF8.GetBytes(pair.Value.Script);
                MEDIAManager.SaveMedia(pair.Key, pair.Value.Type, dateBytes);
            }

            PROBLEMManager.SaveProblemsMedia(problemgroupid, groupImageList);
            return true;
        }

        public bool SaveProblemMedia(int problemid)
        {
            // Same as SaveGroupMedia, except that equation scripts are stored under "office_" plus
            // the hash and problemImageList is linked to the given problem id.
            foreach (KeyValuePair<string, Image> pair in ImageDic)
            {
                MEDIAManager.SaveMedia(pair.Key, pair.Value.Type, pair.Value.data);
            }

            foreach (KeyValuePair<string, Equation> pair in EquationDic)
            {
                byte[] dateBytes = System.Text.UTF8Encoding.UTF8.GetBytes(pair.Value.Script);
                MEDIAManager.SaveMedia("office_" + pair.Key, pair.Value.Type, dateBytes);
            }

            PROBLEMManager.SaveProblemsMedia(problemid, problemImageList);
            return true;
        }

        /// <summary>
        /// Compared with Ext.BasicType and the JSON "type" value, and written as a number into
        /// TYPE, so existing values must keep their numbers. BT_GROUP matches the literal 6 used by
        /// BuildProblemGroupJson.
        /// </summary>
        public enum ENUM_BasicType
        {
            /// <summary>
            /// 简单问答题
            /// </summary>
            BT_QA = 1,
            /// <summary>
            /// 判断题
            /// </summary>
            BT_YN = 2,
            /// <summary>
            /// 填空题
            /// </summary>
            BT_FB = 3,
            /// <summary>
            /// 单选择题
            /// </summary>
            BT_SC = 4,
            /// <summary>
            /// 多选题
            /// </summary>
            BT_MC = 5,
            /// <summary>
            /// 组合题
            /// </summary>
            BT_GROUP = 6,
            /// <summary>
            /// 是非判断题
            /// </summary>
            BT_YNR = 7,

            BT_OFFICE = 8,

            BT_SYSTEM = 9,

            BT_TYPEWORDS = 10,
            /// <summary>
            /// 说话题
            /// </summary>
            BT_SPEAK = 11
        }

        public JsonObject BuildProblemJson()
        {
            // JSON form of a single problem, which GetProblemXML can turn back into XML without
            // media. The type is written as a double, and a null ScoringPoints becomes "".
            JsonObject json = new JsonObject();

            json.setAttribute("type", (double)Ext.BasicType);
            json.setAttribute("main", Main);

            JsonArray subList = new JsonArray();
            json.setAttribute("subs", Subs);

            json.setAttribute("keys", Keys);

            json.setAttribute("desc", Description);

            json.setAttribute("scorepoints", string.IsNullOrEmpty(ScoringPoints) ? "" : ScoringPoints);

            return json;
        }

        public JsonObject BuildProblemGroupJson()
        {
            // JSON form of a group: the type is fixed to 6 (BT_GROUP), the stem is GroupMain, and
            // Subs are included only when Ext.ShareGroup is set.
            JsonObject json = new JsonObject();

            json.setAttribute("type", 6d);//组合题
            json.setAttribute("main", GroupMain);//组合题

            if (this.mObjExt.ShareGroup)
            {
                JsonArray subList = new JsonArray();
                json.setAttribute("subs", Subs);
            }

            return json;
        }

        public static string[] SplitStringWithBR(string str)
        {
            // Splits HTML into lines at "<br>", "<br/>", "<br />", "<p>" and "</p>", ignoring
            // case, after div boundaries have been turned into "<br>". For example
            // "<div>x</div><div>y</div>" becomes "<br>x<br>y" after the replacements and trims,
            // and then splits into ["x", "y"]. An empty string gives no elements.
            List<string> result = new List<string>();
            int nStartIndex = 0;

            str = str.Replace("</div><div>", "<br>");
            str = str.Replace("<div>", "<br>");

            if (str.StartsWith("<div>"))
            {
                str = str.Substring("<div>".Length);
            }

            if (str.EndsWith("</div>"))
            {
                str = str.Substring(0, str.Length - "</div>".Length);
            }
            // The leading "<br>" left over from an opening div is dropped once, so the first
            // element is not an empty string.
            if (str.StartsWith("<br>"))
            {
                str = str.Substring("<br>".Length);
            }

            for (int i = 0; i < str.Length; i++)
            {
                if (i + 4 <= str.Length && str.Substring(i, 4).ToLower() == "<br>")
                {
                    result.Add(str.Substring(nStartIndex, i - nStartIndex));
                    nStartIndex = i + "<br>".Length;
                    // Setting i to one before the next start lets the loop's i++ resume right
                    // after the tag. Consecutive breaks such as "a<br><br>b" give ["a", "", "b"];
                    // BuildProblemXML skips the empty entry.
                    i = nStartIndex - 1;
                }
                else if (i + 5 <= str.Length && str.Substring(i, 5).ToLower() == "<br/>")
                {
                    result.Add(str.Substring(nStartIndex, i - nStartIndex));
                    nStartIndex = i + "<br/>".Length;
                    i = nStartIndex - 1;
                }
                else if (i + 6 <= str.Length && str.Substring(i, 6).ToLower() == "<br />")
                {
                    result.Add(str.Substring(nStartIndex, i - nStartIndex));
                    nStartIndex = i + "<br />".Length;
                    i = nStartIndex - 1;
                }
                else if (i + 3 <= str.Length && str.Substring(i, 3).ToLower() == "<p>")
                {
                    // Text before "<p>" is kept only if it is non-empty, so "<p>a</p>" gives just
                    // ["a"]. "</p>" and the br forms add their preceding text even when it is
                    // empty.
                    if (!string.IsNullOrEmpty(str.Substring(nStartIndex, i - nStartIndex)))
                    {
                        result.Add(str.Substring(nStartIndex, i - nStartIndex));
                    }
                    nStartIndex = i + "<p>".Length;
                    i = nStartIndex - 1;
                }
                else if (i + 4 <= str.Length && str.Substring(i, 4).ToLower() == "</p>")
                {
                    result.Add(str.Substring(nStartIndex, i - nStartIndex));
                    nStartIndex = i + "</p>".Length;
                    i = nStartIndex - 1;
                }
                else if (i + 1 == str.Length)
                {
                    result.Add(str.Substring(nStartIndex));
                }
            }

            return result.ToArray();
        }

        public string BuildProblemGroupXML()
        {
            // Group document: only the stem, the shared options (when Ext.ShareGroup), the images
            // and the equations are filled. TYPE, KEY and DESCRIPTION keep their empty template
            // content.
            XmlDocument newXmlDoc = new XmlDocument();
            newXmlDoc.LoadXml(PROBLEM_TEMPLATE);

            XmlElement masterEl = (XmlElement)newXmlDoc.DocumentElement.SelectSingleNode("QUESTION/MAIN");
            XmlCDataSection mainCData = newXmlDoc.CreateCDataSection(TrimHtml(groupMain));
            masterEl.RemoveAll();
            masterEl.AppendChild(mainCData);

            if (this.mObjExt.ShareGroup)
            {
                masterEl = (XmlElement)newXmlDoc.DocumentElement.SelectSingleNode("QUESTION/SUBS");
                masterEl.RemoveAll();
                foreach (string subMain in Subs)
                {
                    XmlElement subEL = newXmlDoc.CreateElement("SUB");
                    subEL.AppendChild(newXmlDoc.CreateCDataSection(TrimHtml(subMain)));
                    masterEl.AppendChild(subEL);
                }
            }

            //QIMGS
            masterEl = (XmlElement)newXmlDoc.DocumentElement.SelectSingleNode("QIMGS");
            masterEl.RemoveAll();
            foreach (KeyValuePair<string, Image> pair in ImageDic)
            {
                XmlNode imgEl = newXmlDoc.CreateElement("QIMG");
                //QIMG Attributes
                XmlAttribute nameAt = newXmlDoc.CreateAttribute("NAME");
                nameAt.Value = pair.Key;
                imgEl.Attributes.Append(nameAt);
                nameAt = newXmlDoc.CreateAttribute("FTYPE");
                nameAt.Value = pair.Value.Type;
                imgEl.Attributes.Append(nameAt);

                imgEl.AppendChild(newXmlDoc.CreateCDataSection(Convert.ToBase64String(pair.Value.data)));
                masterEl.AppendChild(imgEl);
            }
            masterEl = (XmlElement)newXmlDoc.DocumentElement.SelectSingleNode("EQUS");
            masterEl.RemoveAll();
            foreach (KeyValuePair<string, Equation> pair in EquationDic)
            {
                Equation input = pair.Value;
                XmlNode equEl = newXmlDoc.CreateElement("EQU");
                XmlAttribute nameAt = newXmlDoc.CreateAttribute("NAME");
                nameAt.Value = pair.Key;
                equEl.Attributes.Append(nameAt);
                nameAt = newXmlDoc.CreateAttribute("FTYPE");
                nameAt.Value = input.Type;
                equEl.Attributes.Append(nameAt);
                // Every equation, OFFICE2003 included, is written as CDATA here, whereas
                // BuildProblemXML imports OFFICE2003 scripts as XML nodes.
                equEl.AppendChild(newXmlDoc.CreateCDataSection(input.Script));
                masterEl.AppendChild(equEl);
            }
            return newXmlDoc.OuterXml;
        }

        #region　题库化改造新增方法和成员
        /// <summary>
        /// Both dictionaries are keyed by the hash string that CheckMedia computes, either of the
        /// image bytes or of a LaTeX script. An OFFICE equation and its preview image share the
        /// same key.
        /// </summary>
        private Dictionary<string, Image> ImageDic;
        private Dictionary<string, Equation> EquationDic;
        #endregion

        #region 媒体处理
        /// <summary>
        /// 媒体处理
        /// </summary>
        /// <param name="mediaDic"></param>
        /// <param name="equationDic"></param>
        public void ProcessAllImages(Dictionary<string, byte[]> mediaDic, Dictionary<string, string> equationDic)
        {
            // Rewrites each stored HTML part in place through CheckMedia. The group stem counts as
            // group media; the options count as group media only when Ext.ShareGroup is set. Keys
            // are scanned only for types other than multiple choice, single choice and true/false.
            // Ext, Subs and Keys must not be null.
            if (!string.IsNullOrEmpty(groupMain))
            {
                //工作路径 groupMain
                groupMain = this.CheckMedia(groupMain, mediaDic, equationDic, true);
            }

            if (!string.IsNullOrEmpty(main))
            {
                //工作路径 main
                main = this.CheckMedia(main, mediaDic, equationDic);
            }

            //工作路径 sub
            for (int i = 0; i < Subs.Count; i++)
            {
                Subs[i] = CheckMedia(Subs[i], mediaDic, equationDic, Ext.ShareGroup);

            }

            if (Ext.BasicType != (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_MC &&
                Ext.BasicType != (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_SC &&
                Ext.BasicType != (int)Nature.BLL.PROBLEMBuilder.ENUM_BasicType.BT_YN)
            {
                for (int i = 0; i < Keys.Count; i++)
                {
                    Keys[i] = CheckMedia(Keys[i], mediaDic, equationDic);
                }
            }

            if (!string.IsNullOrEmpty(description))
            {
                //工作路径 分析处理
                description = CheckMedia(description, mediaDic, equationDic);
            }
        }

        /// <summary>
        /// 准备为课标语句处理的 修改了媒体的名称
        /// </summary>
        /// <param name="strHtml"></param>
        /// <param name="mediaDic"></param>
        /// <returns></returns>
        [Obsolete]
        private string CheckMedia(string strHtml, Dictionary<string, byte[]> mediaDic)
        {
            // Passes an empty equation dictionary, so no tag in the HTML is treated as an OFFICE
            // equation.
            return CheckMedia(strHtml, mediaDic, new Dictionary<string, string>(), false);
        }

        /// <summary>
        /// 准备为课标语句处理的 修改了媒体的名称
        /// </summary>
        /// <param name="strHtml"></param>
        /// <param name="mediaDic"></param>
        /// <param name="equationDic"></param>
        /// <returns></returns>
        private string CheckMedia(string strHtml, Dictionary<string, byte[]> mediaDic, Dictionary<string, string> equationDic)
        {
            // Convenience form for problem-level HTML: media found here go to problemImageList.
            return CheckMedia(strHtml, mediaDic, equationDic, false);
        }

        /// <summary>
        /// 检查Html的媒体
        /// </summary>
        /// <param name="strHtml"></param>
        /// <param name="mediaDic"></param>
        private string CheckMedia(string strHtml, Dictionary<string, byte[]> mediaDic, Dictionary<string, string> equationDic, bool isGroup)
        {
            // Returns the HTML with each media tag rewritten to carry a hash-based name and src,
            // and records the media in ImageDic, EquationDic and the group or problem name list.
            // Text between tags is copied unchanged.
            if (string.IsNullOrEmpty(strHtml))
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();

            string md5 = string.Empty;
            string mediaTag = string.Empty;
            string src = string.Empty;
            String type = string.Empty;
            string imgTag = string.Empty;
            String imgName = string.Empty;
            // Matches img, embed, video and audio tags, ignoring case and across line breaks, but
            // only when src is in quotes. Tags with an unquoted src are not matched and stay as
            // they are.
            Regex imgReg = new Regex(@"(?is)<(img|embed|video|audio)[^>]*?src[\s]*=[\s]*[\""\'](?<imgSrc>[^\""\']*)[\""\'][^>]*>");
            MatchCollection match = imgReg.Matches(strHtml);

            int startPos = 0;
            foreach (Match mch in match)
            {
                // Copies the text between the previous match and this one; the text after the last
                // match is appended after the loop.
                builder.Append(strHtml.Substring(startPos, (mch.Index - startPos)));
                startPos = mch.Index + mch.Length;

                src = mch.Groups["imgSrc"].Value.ToString();
                // An equation rendered by ShowEq.ashx: the query string after "?" is treated as
                // the LaTeX script. Without a "?", IndexOf returns -1 and the whole src is used.
                // The hash of that script becomes the equation key and the tag's Name.
                if (src.Contains("Common/ShowEq.ashx"))
                {

                    type = "LATEX";
                    imgName = src.Substring(src.IndexOf('?') + 1);
                    md5 = BLLUtil.GetMD5Hash(imgName);
                    imgTag = mch.ToString();
                    Regex regName = new Regex(@"\bname[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<sName>[^\s\t\r\n""'<>]*)", RegexOptions.IgnoreCase);
                    // The first name attribute, matched case-insensitively, gets the hash as its
                    // value; when the tag has none, a Name attribute is inserted before the tag's
                    // closing ">" or "/>".
                    if (regName.Match(imgTag).ToString() != "")
                    {
                        imgTag = regName.Replace(imgTag, "Name=\"" + md5 + "\"", 1);
                    }
                    else
                    {
                        // The tag match ends at its first ">", so this regex finds the tag's own
                        // end.
                        Regex regEnd = new Regex(@"/?[\s\t\r\n]*>");
                        Match mathEnd = regEnd.Match(imgTag);
                        imgTag = imgTag.Substring(0, mathEnd.Index) + "Name=\"" + md5 + "\" " + mathEnd.ToString();
                    }
                    builder.Append(imgTag);
                    if (!EquationDic.ContainsKey(md5))
                    {
                        Equation img = new Equation();
                        img.guid = md5;
                        img.Type = type;
                        img.Script = imgName;
                        EquationDic.Add(md5, img);
                    }

                    //源代码copy下来语句的公式，当EditorMedia为空时，而且公式在媒体库(代码不在)中
                    if (mediaDic == null)
                    {
                        byte[] imgBytes = null;

                        string equationPath = string.Empty;
                        // Inside a web request the folder is resolved under the application root
                        // with MapPath; otherwise it is resolved under the AppDomain base
                        // directory.
                        if (System.Web.HttpContext.Current != null)
                        {
                            equationPath = System.Web.HttpContext.Current.Server.MapPath("~/Common/Temp");
                        }
                        else
                        {
                            equationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common/Temp");
                        }

                        string eqUrl = System.Web.HttpUtility.UrlDecode(imgName).ToLower();
                        eqUrl = System.Web.HttpUtility.UrlEncode(eqUrl);
                        string eqFileName = GetFilePathForCachedEqImage(eqUrl);
                        string eqFilePath = Path.Combine(equationPath, eqFileName);

                        if (File.Exists(eqFilePath))
                        {
                            using (FileStream fs = File.OpenRead(eqFilePath))
                            {
                                imgBytes = new byte[fs.Length];

                                Byte[] bytes = new Byte[1024];
                                UTF8Encoding encoding = new UTF8Encoding(true);
                                int readLen = 0;
                                while (fs.Read(bytes, 0, bytes.Length) > 0)
                                {
                                    // Each 1024-byte chunk is copied at offset readLen × 1024, and
                                    // positions past the file length are skipped. For example, a
                                    // 2500-byte file is read in three chunks at offsets 0, 1024
                                    // and 2048, and only 452 bytes of the last chunk are kept.
                                    for (int kk = 0; kk < 1024; kk++)
                                    {
                                        if ((readLen * 1024 + kk) < imgBytes.Length)
                                        {
                                            imgBytes[readLen * 1024 + kk] = bytes[kk];
                                        }
                                    }
                                    readLen++;
                                }

                                fs.Close();
                                fs.Dispose();
                            }
                        }

                        if (imgBytes != null && imgBytes.Length > 0)
                        {
                            Image img = new Image();
                            img.guid = md5;
                            img.Type = "gif";
                            img.data = imgBytes;
                            if (!ImageDic.ContainsKey(md5))
                            {
                                ImageDic.Add(md5, img);
                            }
                            if (isGroup)
                            {
                                if (!groupImageList.Contains(md5))
                                {
                                    groupImageList.Add(md5);
                                }
                            }
                            else
                            {
                                if (!problemImageList.Contains(md5))
                                {
                                    problemImageList.Add(md5);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The src counts as an OFFICE equation when the equation dictionary has it as
                    // a key; the tag is then that equation's preview image.
                    bool isEquation = false;
                    if (equationDic != null)
                    {
                        if (equationDic.ContainsKey(src))
                        {
                            isEquation = true;
                        }
                    }
                    string fileName = string.Empty;
                    string[] arrName = src.Split('/');
                    byte[] imgBytes = null;
                    fileName = arrName[arrName.Length - 1];
                    //从媒体库中载入  如果媒体真为NULL，则重新载入文件
                    if (mediaDic != null && mediaDic.ContainsKey(src))
                    {
                        imgBytes = mediaDic[src];
                    }
                    else
                    {
                        string newPath = string.Empty;
                        if (System.Web.HttpContext.Current != null)
                        {
                            newPath = System.Web.HttpContext.Current.Server.MapPath("~/Temp");
                        }
                        else
                        {
                            newPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp");
                        }
                        string oldPath = Path.Combine(newPath, Path.GetFileName(fileName));
                        if (File.Exists(oldPath))
                        {
                            using (FileStream oldFile = File.OpenRead(oldPath))
                            {
                                imgBytes = new byte[oldFile.Length];
                                Byte[] bytes = new Byte[1024];
                                UTF8Encoding encoding = new UTF8Encoding(true);
                                int readLen = 0;
                                while (oldFile.Read(bytes, 0, bytes.Length) > 0)
                                {
                                    for (int kk = 0; kk < 1024; kk++)
                                    {
                                        if ((readLen * 1024 + kk) < imgBytes.Length)
                                        {
                                            imgBytes[readLen * 1024 + kk] = bytes[kk];
                                        }
                                    }
                                    readLen++;
                                }
                            }
                        }
                    }

                    if (imgBytes != null && imgBytes.Length > 0)
                    {
                        // Keying by the hash of the bytes merges identical media reached through
                        // different src values into one entry. The type is the text after the last
                        // "." of the file name, or the whole name when there is no dot.
                        string md5Str = BLLUtil.GetMD5Hash(imgBytes);
                        md5 = md5Str;

                        Image img = new Image();
                        img.guid = md5Str;
                        string[] arrFormat = fileName.Split('.');
                        string format = arrFormat[arrFormat.Length - 1];
                        img.Type = format;
                        img.data = imgBytes;



                        if (!ImageDic.ContainsKey(md5Str))
                        {
                            ImageDic.Add(md5Str, img);
                        }
                        if (isGroup)
                        {
                            if (!groupImageList.Contains(md5Str))
                            {
                                groupImageList.Add(md5Str);
                            }
                        }
                        else
                        {
                            if (!problemImageList.Contains(md5Str))
                            {
                                problemImageList.Add(md5Str);
                            }
                        }

                        mediaTag = mch.ToString();
                        // Unlike the LaTeX branch, this pattern is case-sensitive, so only a
                        // lower-case "name" attribute is matched.
                        Regex reg = new Regex(@"\bname[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<sName>[^\s\t\r\n""'<>]*)");
                        // A plain medium that already has a name gets the hash as its value.
                        // Otherwise the tag is cut at its end, a Name attribute is added if none
                        // was there, and for an equation the type and alt markers are appended
                        // before the original closing text is put back.
                        if (reg.Match(mediaTag).ToString() != "" && !isEquation)
                        {
                            mediaTag = reg.Replace(mediaTag, "Name=\"" + md5 + "\"", 1);
                        }
                        else
                        {
                            bool hasName = reg.Match(mediaTag).ToString() != "";
                            if (hasName) mediaTag = reg.Replace(mediaTag, "Name=\"" + md5 + "\"", 1);
                            Regex endReg = new Regex(@"/?[\s\t\r\n]*>");
                            Match endMath = endReg.Match(mediaTag);
                            mediaTag = mediaTag.Substring(0, endMath.Index) + (hasName ? " " : " Name=\"" + md5 + "\" ");
                            if (isEquation)
                            {
                                // Marks the preview tag as an OFFICE equation. Its script is
                                // stored under the same byte hash as the image; scripts starting
                                // with "<office2003" are typed OFFICE2003, and all others OFFICE.
                                mediaTag += " type=\"OFFICE\" alt=\"OFFICE_" + md5 + "\" ";

                                //处理公式
                                Equation img2 = new Equation();
                                img2.guid = md5;
                                img2.Script = equationDic[src];
                                if (img2.Script.StartsWith("<office2003"))
                                {
                                    img2.Type = "OFFICE2003";
                                }
                                else
                                {
                                    img2.Type = "OFFICE";
                                }

                                if (!EquationDic.ContainsKey(md5))
                                {
                                    EquationDic.Add(md5, img2);
                                }
                                if (isGroup)
                                {
                                    if (!groupImageList.Contains(md5))
                                    {
                                        groupImageList.Add(md5);
                                    }
                                }
                                else
                                {
                                    if (!problemImageList.Contains(md5))
                                    {
                                        problemImageList.Add(md5);
                                    }
                                }

                            }
                            mediaTag += endMath.ToString();
                            // Drops an empty alt attribute, but only in its exact double-quoted
                            // form.
                            mediaTag = mediaTag.Replace("alt=\"\"", "");
                        }
                        int iSrcStart, iSrcEnd;
                        string imgId = GetHtmlNodeAttributeValue(mediaTag, "id");
                        string imgName1 = GetHtmlNodeAttributeValue(mediaTag, "name");
                        GetHtmlNodeAttributeValue(mediaTag, "src", out iSrcStart, out iSrcEnd);
                        if (iSrcStart > 0)
                        {
                            // The src value is replaced by the name value plus the extension. For
                            // example, <img src="a/b.png"> whose bytes hash to H becomes <img
                            // src='H.png'  Name="H" >. The replacement is skipped when no src
                            // attribute is found, which leaves iSrcStart at 0.
                            mediaTag = mediaTag.Substring(0, iSrcStart) + "src='" + imgName1 + "." + img.Type + "' " + mediaTag.Substring(iSrcEnd + 1);

                        }
                        builder.Append(mediaTag);
                    }
                    else
                    {
                        // When no bytes were found, the tag is copied unchanged and nothing is
                        // recorded.
                        builder.Append(strHtml.Substring(mch.Index, mch.Length));
                    }
                }
            }
            builder.Append(strHtml.Substring(startPos));

            return builder.ToString();
        }
        #endregion

        internal static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
        {
            int iStart = 0, iEnd = 0;

            // Convenience overload that discards the attribute's position.
            return GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
        }

        internal static string GetHtmlNodeAttributeValue(string htmlTag, string attrName, out int iStart, out int iEnd)
        {
            // Finds the first "attrName=" (ignoring case, with optional spaces before "=") and
            // reads its value. Leading whitespace is skipped, and an opening quote switches on
            // quoted mode. An unquoted value ends at whitespace or ">", a quoted one at the next
            // quote of either kind. attrName is inserted into the regex as is. With no match, ""
            // is returned and both positions stay 0.
            string result = string.Empty;
            iStart = 0;
            iEnd = 0;
            Match mchAttr = (Regex.Match(htmlTag, @"\b" + attrName + "[\\s]*=", RegexOptions.IgnoreCase));

            if (mchAttr.Success) //找到了属性头
            {
                iStart = mchAttr.Index;
                string AttrSecondPart = htmlTag.Substring(mchAttr.Index + mchAttr.Value.Length);
                bool isFirst = true;
                string quotationMarks = string.Empty;
                for (int i = 0; i < AttrSecondPart.Length; i++)
                {
                    if (char.IsWhiteSpace(AttrSecondPart, i))
                    {
                        if (isFirst)
                        {
                            continue;
                        }
                        else
                        {
                            if (quotationMarks == "'" || quotationMarks == "\"")
                            {
                                result += AttrSecondPart[i];
                                continue;
                            }
                            else
                            {
                                iEnd = i;
                                break;
                            }
                        }
                    }
                    if (AttrSecondPart[i] == '\'')
                    {
                        if (isFirst)
                        {
                            quotationMarks = "'";
                            isFirst = false;
                            continue;
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    if (AttrSecondPart[i] == '\"')
                    {
                        if (isFirst)
                        {
                            quotationMarks = "\"";
                            isFirst = false;
                            continue;
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    if (AttrSecondPart[i] == '>' && quotationMarks == string.Empty)
                    {
                        iEnd = i;
                        break;
                    }
                    result += AttrSecondPart[i];
                    isFirst = false;
                }
                // iStart is the index of the attribute name, and iEnd is the index in htmlTag of
                // the character that ended the value. For `<img src="a.png" ...>`, "src=" matches
                // at 5, the closing quote sits at offset 6 of the remainder, so iEnd = 5 + 4 + 6 =
                // 15, the closing quote's index.
                iEnd = iStart + mchAttr.Length + iEnd;
            }
            return result;
        }

        private string HtmlUnicodeEncode(string main)
        {

            // Builds the result one character at a time; characters outside the listed ranges,
            // including surrogate halves, pass through unchanged.
            String outStr = string.Empty;

            string teststr = main;
            for (int j = 0; j < teststr.Length; j++)
            {
                char ch = teststr[j];

                // Writes characters in these ranges (Coptic to CJK, and the Arabic blocks and
                // presentation forms) as decimal numeric character references, for example U+0627
                // becomes "&#1575;".
                if (ch >= '\u2C80' && ch < '\u4e00')
                {
                    outStr = outStr + "&#" + Convert.ToInt32(ch) + ";";
                }
                else if (ch >= '\u0600' && ch <= '\u06FF')
                {
                    outStr = outStr + "&#" + Convert.ToInt32(ch) + ";";
                }
                else if (ch >= '\u0750' && ch <= '\u077F')
                {
                    outStr = outStr + "&#" + Convert.ToInt32(ch) + ";";
                }
                else if (ch >= '\uFB50' && ch <= '\uFDFF')
                {
                    outStr = outStr + "&#" + Convert.ToInt32(ch) + ";";
                }
                else if (ch >= '\uFE70' && ch <= '\uFEFF')
                {
                    outStr = outStr + "&#" + Convert.ToInt32(ch) + ";";
                }
                else
                {
                    outStr += ch.ToString();
                }
            }

            return outStr;
        }


        private string GetEquationHash(string equation)
        {
            // MD5 of the UTF-8 bytes, Base64-encoded with "+" and "/" swapped for "-" and "_" so
            // the result can be used in a file name. The 16-byte hash always gives 24 characters,
            // ending in "==".
            using (MD5 md5 = new MD5CryptoServiceProvider())
            {
                byte[] bytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(equation));
                return Convert.ToBase64String(bytes).Replace("+", "-").Replace("/", "_");
            }
        }

        private string GetFilePathForCachedEqImage(string equation)
        {
            // Builds the cache file name "eq_<hash>.gif" that CheckMedia looks up under
            // Common/Temp for a LaTeX equation.
            return "eq_" + GetEquationHash(equation) + ".gif";
        }
    }
}
