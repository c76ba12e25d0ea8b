/*
 * Imports problems from plain text, or from Word HTML after Html2Text has flattened it to text, in
 * two stages. LoadFileV3 splits the lines into partition, group and problem records keyed by line
 * number in LegacyObjects, and cuts each problem into stem, answer, explanation and feature lines.
 * Parse then walks LegacyObjects in order, carrying the current partition and group forward, reads
 * each partition's MapPartitionID, and builds GroupModel and ProblemModel entries in ModelObjects.
 * Both stages collect errors in ErrMessage by line number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Nature.Common;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 文本（txt、由 Word 导出的 html）导入试题：LoadFileV3 按 TextSettings 把文本分成题型、组题和试题，
    /// 题型对应到题库的题型后 Parse 生成 GroupModel、ProblemModel。
    /// </summary>
    public partial class TextLoader
    {
        /// <summary>
        /// Shared by both stages and mutable: LoadQuestionnaire sets IgnoreAnswers on it, and
        /// SetTextSettings can swap it between LoadFileV3 and Parse.
        /// </summary>
        private TextSettings mSettings;
        /// <summary>
        /// 按行号存放 LegacyPartition、LegacyGroup、LegacyProblem，次序同文本
        /// </summary>
        public Dictionary<int, object> LegacyObjects = new Dictionary<int, object>();
        /// <summary>
        /// Parse 的结果：组题行号为 GroupModel，试题行号为 ProblemModel
        /// </summary>
        public Dictionary<int, object> ModelObjects = new Dictionary<int, object>();
        /// <summary>
        /// 格式错误：行号 - 说明
        /// </summary>
        public Dictionary<int, string> ErrMessage = new Dictionary<int, string>();
        /// <summary>
        /// 文本中的图片地址（相对于文本所在目录）
        /// </summary>
        public List<string> ImgUrls = new List<string>();
        /// <summary>
        /// Word 公式的图片地址 - 公式脚本
        /// </summary>
        public Dictionary<string, string> DicWordEquation = new Dictionary<string, string>();
        /// <summary>
        /// Reset by LoadFileV3 and counted only in Parse, one per problem whether or not it has
        /// errors.
        /// </summary>
        public int ProblemCount;

        public TextLoader(TextSettings settings)
        {
            this.mSettings = settings;
        }

        public void SetTextSettings(TextSettings settings)
        {
            this.mSettings = settings;
        }

        #region html 转文本
        /// <summary>
        /// 把 html 转成文本文件（htmlPath + ".txt"）：段落、换行成行，图片保留为 img 标记，表格、上下标、下划线保留为 html。
        /// dicImages 为 Word 中按次序编号的图片和公式（如“3-公式”），公式的图片地址记入 DicWordEquation。
        /// </summary>
        public string Html2Text(string htmlPath, Dictionary<string, string> dicImages)
        {
            HtmlDocument doc = new HtmlDocument();
            // Reads with the file's detected encoding; the whole document is used when there is no
            // body element.
            doc.Load(htmlPath, FileUtil.GetFileEncoding(htmlPath));
            HtmlNode body = doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode;
            StringBuilder sb = new StringBuilder();
            int imageIndex = 0;
            // imageIndex is passed by reference, so images are numbered 1, 2, 3 and so on in
            // document order across every nesting level, the numbering used for the dicImages
            // keys.
            AppendText(body, sb, dicImages ?? new Dictionary<string, string>(), ref imageIndex);

            string txtPath = htmlPath + ".txt";
            // Removes spaces and tabs left before each newline and writes UTF-8 with a byte order
            // mark beside the HTML.
            File.WriteAllText(txtPath, Regex.Replace(sb.ToString(), @"[ \t]+\n", "\n"), new UTF8Encoding(true));
            return txtPath;
        }

        private void AppendText(HtmlNode node, StringBuilder sb, Dictionary<string, string> dicImages, ref int imageIndex)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                if (child.NodeType == HtmlNodeType.Text)
                {
                    // Line breaks in HTML source are only whitespace, so they become spaces;
                    // entities are decoded and non-breaking spaces become plain spaces.
                    sb.Append(HtmlEntity.DeEntitize(Regex.Replace(child.InnerText, @"[\r\n]+", " ")).Replace('\u00a0', ' '));
                    continue;
                }
                if (child.NodeType != HtmlNodeType.Element)
                {
                    continue;
                }
                string name = child.Name.ToLower();
                switch (name)
                {
                    case "script":
                    case "style":
                    case "head":
                    case "title":
                        // These elements are dropped together with their contents.
                        break;
                    case "br":
                        sb.Append("\n");
                        break;
                    case "img":
                        imageIndex++;
                        string src = Uri.UnescapeDataString(child.GetAttributeValue("src", ""));
                        string script;
                        // The image's 1-based position selects a Word equation under the key n-公式
                        // or n-公式2003; a match stores the equation script under the image's
                        // unescaped src.
                        if (dicImages.TryGetValue(imageIndex + "-公式", out script) || dicImages.TryGetValue(imageIndex + "-公式2003", out script))
                        {
                            DicWordEquation[src] = script;
                        }
                        // The img tag is rebuilt with only src, width and height.
                        sb.Append("<img src='").Append(src).Append("'");
                        foreach (string attr in new string[] { "width", "height" })
                        {
                            if (child.Attributes[attr] != null)
                            {
                                sb.Append(" ").Append(attr).Append("='").Append(child.Attributes[attr].Value).Append("'");
                            }
                        }
                        sb.Append(">");
                        break;
                    case "table":
                        sb.Append("<table border='1' cellspacing='0' cellpadding='0'>");
                        AppendText(child, sb, dicImages, ref imageIndex);
                        sb.Append("</table>\n");
                        break;
                    case "tr":
                        sb.Append("<tr>");
                        AppendText(child, sb, dicImages, ref imageIndex);
                        sb.Append("</tr>");
                        break;
                    case "td":
                    case "th":
                        // Cell content is gathered separately so its line breaks can become br,
                        // keeping the whole table on one text line; e.g. a cell with paragraphs a
                        // and b becomes <td>a<br>b</td>, and th is written as td.
                        StringBuilder cell = new StringBuilder();
                        AppendText(child, cell, dicImages, ref imageIndex);
                        sb.Append("<td>").Append(cell.ToString().Trim('\n').Replace("\n", "<br>")).Append("</td>");
                        break;
                    case "sub":
                    case "sup":
                    case "u":
                        // Subscript, superscript and underline keep their tags; underline also
                        // lets ConvertKey count blanks written as underlined spaces.
                        sb.Append("<").Append(name).Append(">");
                        AppendText(child, sb, dicImages, ref imageIndex);
                        sb.Append("</").Append(name).Append(">");
                        break;
                    case "p":
                    case "div":
                    case "li":
                    case "h1":
                    case "h2":
                    case "h3":
                    case "h4":
                    case "h5":
                    case "h6":
                        AppendText(child, sb, dicImages, ref imageIndex);
                        // Block elements end a text line.
                        sb.Append("\n");
                        break;
                    default:
                        // Other elements, such as span or b, are unwrapped and only their content
                        // is kept.
                        AppendText(child, sb, dicImages, ref imageIndex);
                        break;
                }
            }
        }
        #endregion

        #region 读取文本
        /// <summary>
        /// 问卷：没有答案
        /// </summary>
        public bool LoadQuestionnaire(string fileName)
        {
            // The flag stays set on the shared settings object for later loads and for Parse,
            // where a missing answer then raises no error.
            mSettings.IgnoreAnswers = true;
            return LoadFileV3(fileName);
        }

        /// <summary>
        /// 读取文本，按行分出题型（PartitionStart 或 [题型] 开头）、组题（GroupStart）和试题（ProblemStart），
        /// 试题再分出题干、答案、解析和属性行；有答案区域时答案按题号取自答案区域。没有格式错误返回 true。
        /// </summary>
        public bool LoadFileV3(string fileName)
        {
            // DicWordEquation is not cleared here, so equations recorded by Html2Text survive the
            // load.
            LegacyObjects.Clear();
            ModelObjects.Clear();
            ErrMessage.Clear();
            ImgUrls.Clear();
            ProblemCount = 0;

            string text = File.ReadAllText(fileName, FileUtil.GetFileEncoding(fileName));
            // Collects each distinct src of img, embed, video and audio tags, quoted or unquoted,
            // in order of first appearance.
            foreach (Match m in Regex.Matches(text, @"<(img|embed|video|audio)\b[^<>]*?\bsrc\s*=\s*[""']?(?<src>[^""'\s<>]*)", RegexOptions.IgnoreCase))
            {
                if (!ImgUrls.Contains(m.Groups["src"].Value))
                {
                    ImgUrls.Add(m.Groups["src"].Value);
                }
            }
            // CRLF and lone CR both become LF before splitting.
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

            //答案区域
            int areaStart = lines.Length;
            Dictionary<string, Queue<string>> areaKeys = null;
            // With an answer-area pattern, the first matching line ends the problem text and
            // answers are read from the lines after it; if no line matches, areaStart stays at the
            // line count, ReadAnswerArea starts past the end, and the map comes back empty.
            if (!string.IsNullOrEmpty(mSettings.AnswerAREA_SPLIT))
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    if (Regex.IsMatch(lines[i], mSettings.AnswerAREA_SPLIT))
                    {
                        areaStart = i;
                        break;
                    }
                }
                areaKeys = ReadAnswerArea(lines, areaStart + 1);
            }

            LegacyPartition partition = null;
            LegacyGroup group = null;
            LegacyProblem problem = null;
            List<LegacyProblem> problems = new List<LegacyProblem>();
            for (int i = 0; i < areaStart; i++)
            {
                int lineNum = i + 1;
                string line = lines[i];
                Match m;
                // Partition lines are tested first, then group, then problem, so a line matching
                // several patterns takes the earliest kind. A new partition closes the current
                // group and problem.
                if (line.TrimStart().StartsWith("[题型]") || Regex.IsMatch(line, mSettings.PartitionStart))
                {
                    partition = new LegacyPartition();
                    partition.StartLine = lineNum;
                    partition.LegacyPartitionID = lineNum;
                    partition.PartitionText = line.Replace("[题型]", "").Trim();
                    LegacyObjects.Add(lineNum, partition);
                    group = null;
                    problem = null;
                }
                else if ((m = Regex.Match(line, mSettings.GroupStart)).Success)
                {
                    group = new LegacyGroup();
                    group.StartLine = lineNum;
                    // Group text starts after the matched marker; continuation lines join the
                    // group only until the first problem starts.
                    group.GroupRaw = line.Substring(m.Index + m.Length);
                    LegacyObjects.Add(lineNum, group);
                    problem = null;
                }
                else if ((m = Regex.Match(line, mSettings.ProblemStart)).Success)
                {
                    if (partition == null)
                    {
                        AppendErrMessage(lineNum, "试题前没有题型，如：一、单选题");
                    }
                    problem = new LegacyProblem();
                    problem.startLine = lineNum;
                    problem.LegacyProblemID = lineNum;
                    // The problem number is the first run of digits in the matched marker, e.g. 12
                    // for a marker reading 12.; it is the key for answer-area lookup.
                    problem.ProblemNumber = Regex.Match(m.Value, @"\d+").Value;
                    // The partition and group are referenced by their start line numbers, or 0
                    // when absent.
                    problem.partitionID = partition == null ? 0 : partition.LegacyPartitionID;
                    problem.PartitionNumber = problem.partitionID.ToString();
                    problem.LegacyGroupID = group == null ? 0 : group.StartLine;
                    problem.Question = line.Substring(m.Index + m.Length);
                    LegacyObjects.Add(lineNum, problem);
                    problems.Add(problem);
                }
                else if (problem != null)
                {
                    // Lines after a problem marker belong to that problem until the next marker of
                    // any kind.
                    problem.Question += "\n" + line;
                }
                else if (group != null)
                {
                    group.GroupRaw += "\n" + line;
                    group.endLine = lineNum;
                }
                //题型、试题之前的文字（如标题）不导入
            }

            foreach (LegacyProblem p in problems)
            {
                // Splitting waits until every line has been read, when each problem's full text is
                // known.
                SplitProblem(p, areaKeys);
            }
            if (problems.Count == 0)
            {
                AppendErrMessage(0, "没有找到试题，请检查试题编号的格式");
            }
            return ErrMessage.Count == 0;
        }

        //答案区域：每道题的答案以题号开头，按题号依次取用
        private Dictionary<string, Queue<string>> ReadAnswerArea(string[] lines, int start)
        {
            Dictionary<string, Queue<string>> keys = new Dictionary<string, Queue<string>>();
            string number = null;
            StringBuilder key = new StringBuilder();
            // i runs one past the last line so the final answer is flushed, and lines before the
            // first numbered line are ignored; e.g. if ProblemStart matches the numbered lines, 1.
            // A / 2. B / more / 1. C give 1 → [A, C] and 2 → [B\nmore].
            for (int i = start; i <= lines.Length; i++)
            {
                Match m = i < lines.Length ? Regex.Match(lines[i], mSettings.ProblemStart) : Match.Empty;
                if (i == lines.Length || m.Success)
                {
                    if (number != null)
                    {
                        if (!keys.ContainsKey(number))
                        {
                            keys.Add(number, new Queue<string>());
                        }
                        // Answers are queued per number, so problems sharing a number in different
                        // partitions take them in order.
                        keys[number].Enqueue(key.ToString().Trim());
                    }
                    if (i < lines.Length)
                    {
                        number = Regex.Match(m.Value, @"\d+").Value;
                        key = new StringBuilder(lines[i].Substring(m.Index + m.Length));
                    }
                }
                else if (number != null)
                {
                    key.Append("\n").Append(lines[i]);
                }
            }
            return keys;
        }

        //分出题干、答案、解析和属性行
        private void SplitProblem(LegacyProblem problem, Dictionary<string, Queue<string>> areaKeys)
        {
            string text = problem.Question;
            if (mSettings.HasFeatureLine)
            {
                //属性行：【名称】值
                text = Regex.Replace(text, @"^[ \t]*【(?<name>[^】]+)】[：:]?(?<value>[^\n]*)(\n|$)", delegate (Match m)
                {
                    problem.LegacyFeatures[m.Groups["name"].Value.Trim()] = m.Groups["value"].Value.Trim();
                    return string.Empty;
                }, RegexOptions.Multiline);
            }
            // The answer marker is matched line by line (Multiline); the explanation marker is
            // matched without that option.
            Match answer = Regex.Match(text, mSettings.AnswerStart, RegexOptions.Multiline);
            Match description = Regex.Match(text, mSettings.DescriptionStart);
            int questionEnd = text.Length;
            if (answer.Success)
            {
                // Each section ends where the other marker begins if that comes later, else at the
                // end of the text, and the stem ends at whichever marker comes first; e.g.
                // stem\n答案：A\n解析：because gives stem, key A and explanation because when the
                // markers match those labels.
                int end = description.Success && description.Index > answer.Index ? description.Index : text.Length;
                problem.Key = text.Substring(answer.Index + answer.Length, end - answer.Index - answer.Length).Trim();
                questionEnd = answer.Index;
            }
            if (description.Success)
            {
                int end = answer.Success && answer.Index > description.Index ? answer.Index : text.Length;
                problem.Description = text.Substring(description.Index + description.Length, end - description.Index - description.Length).Trim();
                questionEnd = Math.Min(questionEnd, description.Index);
            }
            problem.Question = text.Substring(0, questionEnd).Trim();
            Queue<string> keys;
            // The answer area is used only when the problem has no inline answer; each use
            // dequeues one answer for that number.
            if (!answer.Success && areaKeys != null && areaKeys.TryGetValue(problem.ProblemNumber, out keys) && keys.Count > 0)
            {
                problem.Key = keys.Dequeue();
            }
            // Key is never left null, since ParseProblem trims it.
            if (problem.Key == null)
            {
                problem.Key = string.Empty;
            }
        }
        #endregion

        #region 解析
        /// <summary>
        /// 按题型（LegacyPartition.MapPartitionID）的扩展属性解析各组题、试题，结果在 ModelObjects；没有错误返回 true
        /// </summary>
        public bool Parse()
        {
            ErrMessage.Clear();
            ModelObjects.Clear();
            ProblemCount = 0;
            // ToHtml depends on mFormatter, so it is rebuilt here from the current settings before
            // anything is converted.
            mFormatter = new ExcelLoad(mSettings);
            LegacyPartition partition = null;
            FEATUREPARTITION fp = null;
            ExtObject ext = null;
            GroupModel group = null;
            foreach (KeyValuePair<int, object> kv in LegacyObjects)
            {
                if (kv.Value is LegacyPartition)
                {
                    partition = (LegacyPartition)kv.Value;
                    group = null;
                    // When MapPartitionID is not positive or the lookup returns null, fp and ext
                    // stay null and the partition's problems are flagged without a repeated
                    // message.
                    fp = partition.MapPartitionID > 0 ? FEATUREPARTITIONManager.GetFeaturePartitons(partition.MapPartitionID) : null;
                    ext = fp == null ? null : new ExtObject(fp.ExtProperties);
                    if (fp == null)
                    {
                        AppendErrMessage(kv.Key, "题型“" + partition.PartitionText + "”没有对应题库中的题型");
                    }
                }
                else if (kv.Value is LegacyGroup)
                {
                    LegacyGroup legacyGroup = (LegacyGroup)kv.Value;
                    group = new GroupModel();
                    group.StartLine = kv.Key;
                    group.FeaturePartitionID = partition == null ? 0 : partition.MapPartitionID;
                    string main = legacyGroup.GroupRaw;
                    // Types marked ShareGroup take their options from the group text, and the
                    // options are cut out of the group stem.
                    if (ext != null && ext.ShareGroup)
                    {
                        List<string> subs = SplitOptions(ref main, ext.Numchoices);
                        group.Subs = subs.ConvertAll(ToHtml).ToArray();
                    }
                    group.groupMain = ToHtml(main);
                    ModelObjects.Add(kv.Key, group);
                }
                else if (kv.Value is LegacyProblem)
                {
                    // Each problem uses the latest partition and group seen before it, so
                    // LegacyObjects has to be walked in text order.
                    ModelObjects.Add(kv.Key, ParseProblem(kv.Key, (LegacyProblem)kv.Value, partition, fp, ext, group));
                    ProblemCount++;
                }
            }
            return ErrMessage.Count == 0;
        }

        private ProblemModel ParseProblem(int line, LegacyProblem legacy, LegacyPartition partition, FEATUREPARTITION fp, ExtObject ext, GroupModel group)
        {
            ProblemModel problem = new ProblemModel();
            problem.LegacyProblemID = line;
            if (!string.IsNullOrEmpty(legacy.Description))
            {
                problem.Description = ToHtml(legacy.Description);
            }
            string main = legacy.Question;
            string answer = legacy.Key.Trim();
            problem.Keys = new string[] { answer };
            problem.key = answer;
            if (ext == null)
            {
                // Without a type there is nothing to check against; the partition line already
                // carries the unmapped-type error, so only problems with no partition at all get
                // their own message.
                if (partition == null)
                {
                    AppendErrMessage(line, "试题前没有题型，如：一、单选题");
                }
                problem.ExistError = true;
                problem.Main = ToHtml(main);
                return problem;
            }
            // Feature 1 is the type partition's Minimum and feature 2 the partition's
            // DefaultPoint.
            problem.featureValues[1] = fp.Minimum;
            problem.featureValues[2] = partition.DefaultPoint;
            // Group membership is kept only when the type allows groups.
            if (ext.Group && group != null)
            {
                problem.GroupStartLine = group.StartLine;
            }

            //选项
            int optionCount = 0;
            // Basic types 4 and 5 split their own options unless the group shares them or
            // Definechoices fixes them; the cap is Numchoices when positive, else the settings'
            // OptionCount.
            if ((ext.BasicType == 4 || ext.BasicType == 5) && !ext.ShareGroup && string.IsNullOrEmpty(ext.Definechoices))
            {
                List<string> subs = SplitOptions(ref main, ext.Numchoices > 0 ? ext.Numchoices : mSettings.OptionCount);
                problem.Subs = subs.ConvertAll(ToHtml).ToArray();
                optionCount = subs.Count;
                for (int i = 0; i < problem.Subs.Length; i++)
                {
                    for (int j = i + 1; j < problem.Subs.Length; j++)
                    {
                        // Options are compared after HTML conversion and every duplicate pair is
                        // reported, e.g. indexes 0 and 2 as 选项A与选项C.
                        if (problem.Subs[i] == problem.Subs[j])
                        {
                            AppendError(problem, line, "选项" + Convert.ToChar(65 + i) + "与选项" + Convert.ToChar(65 + j) + "重复；");
                        }
                    }
                }
                if (ext.Numchoices != 0 && optionCount != ext.Numchoices)
                {
                    AppendError(problem, line, "题型设定为" + ext.Numchoices + "个备选项，实际发现" + optionCount + "个备选项。");
                }
            }
            else if (ext.ShareGroup && group != null && group.Subs != null)
            {
                optionCount = group.Subs.Length;
            }
            else if (!string.IsNullOrEmpty(ext.Definechoices))
            {
                // Fixed choices count as comma-separated items, e.g. two for a list containing one
                // comma.
                optionCount = ext.Definechoices.Split(',').Length;
            }
            problem.Main = ToHtml(main);

            //答案
            if (string.IsNullOrEmpty(answer))
            {
                // A missing answer is an error unless answers are ignored; either way the problem
                // keeps an empty key.
                if (!mSettings.IgnoreAnswers)
                {
                    AppendError(problem, line, "没有找到答案");
                }
                return problem;
            }
            List<string> errors = new List<string>();
            // main has had its options removed by this point, and ConvertKey counts blanks in it.
            int limit = ext.Numchoices != 0 ? ext.Numchoices : optionCount;
            string key = ConvertKey(answer, ext.BasicType, limit, main, mSettings, errors);
            foreach (string error in errors)
            {
                AppendError(problem, line, error);
            }
            if (Array.IndexOf(new int[] { 2, 3, 4, 5, 7 }, ext.BasicType) < 0)
            {
                // Types outside 2, 3, 4, 5 and 7 keep the answer as HTML, the same rule the Excel
                // parser applies.
                key = ToHtml(answer);
            }
            problem.key = key;
            problem.Keys = new string[] { key };
            return problem;
        }

        private ExcelLoad mFormatter;

        //文本转为题目的 html（换行为 <br>）
        private string ToHtml(string text)
        {
            // Text is trimmed and LF becomes CRLF before Txt2HtmlFormat; works only after Parse
            // has created mFormatter.
            return mFormatter.Txt2HtmlFormat(text.Trim().Replace("\n", "\r\n"));
        }

        /// <summary>
        /// 答案转为题库的格式：单选、多选为选项序号（0 起，逗号分隔），判断为 1/0，辨析为“1/0,理由”，
        /// 填空各空以 &lt;br&gt; 分隔；其他题型原样返回。limit 为选项个数，main 用来数填空题的空，不合格式的说明加入 errors
        /// </summary>
        internal static string ConvertKey(string answer, int basicType, int limit, string main, TextSettings settings, List<string> errors)
        {
            // Shared with the Excel parser. Errors go into the caller's list, and the key is
            // returned even after errors were added.
            string key = string.Empty;
            if (basicType == 4 || basicType == 5)
            {
                // Letters map to 0-based indexes; e.g. B、D normalises to BD and yields 1,3.
                string letters = ProcessOptionKey(answer);
                if (basicType == 4 && letters.Length != 1)
                {
                    errors.Add("单选题答案数量不正确");
                }
                foreach (char c in letters)
                {
                    // Letters must lie from A up to the limit, e.g. limit 4 allows A to D; at the
                    // first bad letter the error is added and the key stays as built so far.
                    if (c < 'A' || c - 'A' >= limit)
                    {
                        errors.Add("答案仅限字母A-" + Convert.ToChar(64 + limit));
                        break;
                    }
                    key += (key.Length == 0 ? "" : ",") + (c - 'A');
                }
            }
            else if (basicType == 2)
            {
                // The yes pattern is replaced before the no pattern, and the result must be
                // exactly 0 or 1.
                key = Regex.Replace(answer, settings.AnswerYN_Y, "1");
                key = Regex.Replace(key, settings.AnswerYN_N, "0").Trim();
                if (!key.Equals("0") && !key.Equals("1"))
                {
                    errors.Add("无法识别是非题的答案格式：" + answer);
                }
            }
            else if (basicType == 3)
            {
                // Each part produced by AnswerFB is one blank; the stem's blanks are runs of three
                // or more underscores, or an underline tag holding three or more spaces, and the
                // two counts must agree.
                string[] keys = Regex.Split(answer, settings.AnswerFB);
                key = string.Join("<br>", keys);
                if (Regex.Matches(main, @"[_]{3,}|<u> {3,}</u>", RegexOptions.IgnoreCase).Count != keys.Length)
                {
                    errors.Add("填空题空格数与答案数不一致");
                }
            }
            else if (basicType == 7)
            {
                // The no pattern is applied before the yes pattern, and the first split match
                // becomes a comma; accepted results start with 0, or 1, or are 1 alone.
                key = Regex.Replace(answer, settings.AnswerYNR_N, "0");
                key = Regex.Replace(key, settings.AnswerYNR_Y, "1");
                Match m = Regex.Match(key, settings.AnswerYNR_SPLIT);
                if (m.Success)
                {
                    key = key.Substring(0, m.Index).Trim() + "," + key.Substring(m.Index + m.Length).Trim();
                }
                if (!(key.StartsWith("0,") || key.StartsWith("1,") || key.Trim() == "1"))
                {
                    errors.Add("辨析题答案格式不正确");
                }
            }
            else
            {
                key = answer;
            }
            return key;
        }

        //按 OptionStart 从文本中分出选项（A 之后依次找 B、C…），text 留下选项之前的题干
        private List<string> SplitOptions(ref string text, int maxCount)
        {
            List<string> subs = new List<string>();
            string optionStart = mSettings.OptionStart;
            // The first option must match OptionStart; without a match no options are taken and
            // text is left unchanged.
            Match m = Regex.Match(text, optionStart, RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return subs;
            }
            string rest = text.Substring(m.Index + m.Length);
            text = text.Substring(0, m.Index);
            char letter = 'A';
            while (true)
            {
                // Once the cap is reached, the rest becomes the last option without further
                // search; e.g. with cap 4, after A, B and C are found, everything after the D
                // marker is option D. A cap of 0 or less means no cap.
                if (maxCount > 0 && subs.Count + 1 >= maxCount)
                {
                    subs.Add(rest);
                    break;
                }
                // Every occurrence of the current letter in the pattern becomes the next letter,
                // so the pattern should contain that letter only where the option letter goes.
                optionStart = optionStart.Replace(letter, (char)(letter + 1));
                Match next = Regex.Match(rest, optionStart, RegexOptions.IgnoreCase);
                if (!next.Success)
                {
                    subs.Add(rest);
                    break;
                }
                subs.Add(rest.Substring(0, next.Index));
                rest = rest.Substring(next.Index + next.Length);
                letter++;
            }
            return subs;
        }

        //处理选项符号
        private static string ProcessOptionKey(string key)
        {
            // Removes spaces and the separators 、 , ， and ., uppercases, then maps full-width Ａ to
            // Ｚ onto ASCII letters.
            key = key.Replace(" ", "").ToUpper().Trim();
            key = key.Replace("、", "").Replace(",", "").Replace("，", "").Replace(".", "");
            for (char c = 'A'; c <= 'Z'; c++)
            {
                key = key.Replace((char)(c - 'A' + 'Ａ'), c);
            }
            return key;
        }

        private void AppendError(ProblemModel problem, int line, string message)
        {
            // Marks the problem as having an error and records the message on its line.
            problem.ExistError = true;
            AppendErrMessage(line, message);
        }

        private void AppendErrMessage(int line, string message)
        {
            // A further message on the same line is appended after a newline instead of replacing
            // the first.
            if (this.ErrMessage.ContainsKey(line))
            {
                this.ErrMessage[line] = this.ErrMessage[line] + "\n" + message;
            }
            else
            {
                this.ErrMessage.Add(line, message);
            }
        }
        #endregion
    }
}
