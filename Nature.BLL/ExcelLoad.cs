/*
 * Turns one worksheet of an Excel question bank into problem and group models for the current
 * course, and collects error messages for each row along the way. LoadExcel must run first. It
 * reads the sheet through Aspose.Cells into ProblemTable, using the header row as column names and
 * each cell as HTML with FONT tags removed, and it keeps the worksheet in CurSheet so that
 * ReadImages can render pictures anchored to cells. The caller then fills TypeMapping, TypePoints
 * and curCourseid and calls Parse, which walks the rows, resolves each question type to a feature
 * partition and hands the row to ParseProblem to split stems, options and answers. Results land in
 * ModelObjects (positive keys for problems, negative keys for shared groups) and in ErrMessage,
 * and CheckSimilarProblems later compares the parsed problems with stored ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using Nature.Model;
using System.Xml;
using System.IO;
using Aspose.Cells;
using System.Web;
using Aspose.Cells.Drawing;
using Aspose.Cells.Rendering;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// Keeps state across calls. Parse clears ModelObjects and ErrMessage when it starts, but
    /// ImgUrls, ProblemTable and CurSheet persist until they are replaced, so repeated Parse calls
    /// on one instance keep adding image names.
    /// </summary>
    public class ExcelLoad
    {
        /// <summary>
        /// Static, so the course hierarchy XML that Parse loads here is shared by every ExcelLoad
        /// instance. Each Parse call replaces its content when the course is found.
        /// </summary>
        static XmlDocument doc = new XmlDocument();
        public string FileName = string.Empty;
        /// <summary>
        /// Filled by LoadExcel, with one problem per row. The 1-based position of a row is the
        /// problem number used as the key in ModelObjects and ErrMessage.
        /// </summary>
        public DataTable ProblemTable = new DataTable();
        /// <summary>
        /// The worksheet last opened by LoadExcel. ReadImages looks up shapes here, and
        /// ParseProblem calls ReadImages for most rows, so this must be set before Parse runs.
        /// </summary>
        public Worksheet CurSheet;
        public int curCourseid;
        /// <summary>
        /// Supplies OptionStart, the AnswerYN_*, AnswerFB and AnswerYNR_* patterns, and the
        /// IgnoreWrap flag read by Txt2HtmlFormat. It is replaced through SetTextSettings, and the
        /// change applies to the next parse.
        /// </summary>
        private TextSettings mSettings;
        /// <summary>
        /// Maps the trimmed 题型 cell text to a feature partition ID. A row whose type is absent here
        /// is rejected in Parse, and ParseProblem reads the map again for group rows.
        /// </summary>
        public Dictionary<string, int> TypeMapping = new Dictionary<string, int>();
        /// <summary>
        /// Default points per feature partition ID, used when the sheet has no 分值单位 column. Parse
        /// reads it with the indexer, so every ID reachable through TypeMapping needs an entry or a
        /// KeyNotFoundException is thrown.
        /// </summary>
        public Dictionary<int, double> TypePoints = new Dictionary<int, double>();
        public List<string> TargetList = new List<string>();
        /// <summary>
        /// Holds a ProblemModel under its 1-based row number, and a GroupModel under the negated
        /// number of the row that first introduced that shared stem. For example, row 3 starting a
        /// group gives keys -3 and 3. Rows rejected for their type still get an empty ProblemModel
        /// here.
        /// </summary>
        public Dictionary<int, object> ModelObjects = new Dictionary<int, object>();
        /// <summary>
        /// Error text per 1-based row number. AppendErrMessage joins several messages for the same
        /// row with a newline.
        /// </summary>
        public Dictionary<int, string> ErrMessage = new Dictionary<int, string>();
        public int GroupCount;
        public int ProblemCount;
        /// <summary>
        /// Collects media sources found by CheckImage and the file names of pictures rendered by
        /// ReadImages. CheckImage skips duplicates; ReadImages adds every name it renders.
        /// </summary>
        public List<string> ImgUrls = new List<string>();

        public Dictionary<int, object> LegacyObjects = new Dictionary<int, object>();

        public ExcelLoad(TextSettings settings)
        {
            this.mSettings = settings;
        }

        public void SetTextSettings(TextSettings settings)
        {
            this.mSettings = settings;
        }

        //判断试题难度是否为小数或数字
        private bool IsDouble(string num)
        {
            // Uses Double.Parse with the current culture, and any exception yields false. So "3.5"
            // gives true, while "abc", "" and null give false.
            try
            {
                Double.Parse(num);
            }
            catch
            {
                return false;
            }
            return true;
        }

        //获取题目列名列表
        public List<string> TagNameList()
        {
            // Columns are listed in sheet order, so IndexOf on this list gives the sheet column
            // index that ReadImages compares with shape anchors.
            List<string> tagList = new List<string>();
            foreach (DataColumn c in this.ProblemTable.Columns)
            {
                tagList.Add(c.ColumnName);
            }
            return tagList;
        }

        //解析试题
        private DataTable partitionTable;            //指标分类表
        /// <summary>
        /// Set by each Parse call from the session course ID. It is null when no course matches,
        /// and the hierarchy load is then skipped.
        /// </summary>
        private COURSE course = null;   //课程

        public void Parse()
        {
            // Both result dictionaries are cleared first because rows are added with Add, which
            // throws on a key left over from an earlier run.
            this.ErrMessage.Clear();
            this.ModelObjects.Clear();
            // Loaded once per call and kept in a field so that ParseProblem can check feature
            // values against partition names.
            partitionTable = FEATUREPARTITIONManager.GetFeaturePartitionTable();
            // 1-based counter of visited rows. It becomes the row key in ModelObjects and
            // ErrMessage, and it advances for rejected rows as well.
            int currentProblem = 0;
            ProblemCount = 0;

            // The course comes from the session value z_curCourseID, which becomes 0 when missing
            // because Convert.ToInt32 of null returns 0. The feature list below uses curCourseid
            // instead, so the caller has to keep both pointing at the same course.
            course = COURSEManager.GetCourseById(Convert.ToInt32(HttpContext.Current.Session["z_curCourseID"]));
            if (course != null) { doc.LoadXml(course.Contenthieyarchy.ToString()); }

            List<FEATURE> featureList =  Course_FeaManager.GetFeaturesByCouID(this.curCourseid);

            // A cache for this call, so each partition is fetched from the database once however
            // many rows share its type.
            Dictionary<int, FEATUREPARTITION> featureparitions = new Dictionary<int, FEATUREPARTITION>();

            foreach (DataRow problemRow in ProblemTable.Rows)
            {
                // Media sources in the stem, the answer and the optional shared stem are recorded
                // in ImgUrls before any validation, so rows that fail later still contribute their
                // images.
                CheckImage(problemRow["题干"].ToString());
                CheckImage(problemRow["答案"].ToString());
                if (this.ProblemTable.Columns.Contains("共享题干")) { CheckImage(problemRow["共享题干"].ToString()); }
                
                currentProblem++;
                ProblemModel problem = new ProblemModel();
                GroupModel group = new GroupModel();

                //题型
                string type = problemRow["题型"].ToString().Trim();
                // A blank type rejects the row. An empty ProblemModel is stored under the row
                // number so that ModelObjects still has an entry for this row, and ParseProblem is
                // skipped.
                if (string.IsNullOrEmpty(type))
                {
                    group.ExistError = true;
                    AppendErrMessage(currentProblem, "题型不能为空");
                    this.ModelObjects.Add(currentProblem, problem);
                    continue;
                }
                //属性组
                int featurePartitionID;
                // A type text missing from TypeMapping is handled the same way as a blank one.
                if (!this.TypeMapping.TryGetValue(type, out featurePartitionID))
                {
                    group.ExistError = true;
                    AppendErrMessage(currentProblem, "题型不存在");
                    this.ModelObjects.Add(currentProblem, problem);
                    continue;
                }
                if (!featureparitions.ContainsKey(featurePartitionID))
                {
                    FEATUREPARTITION featurepartition =  FEATUREPARTITIONManager.GetFeaturePartitons(featurePartitionID);
                    featureparitions.Add(featurePartitionID, featurepartition);
                }
                FEATUREPARTITION fp = featureparitions[featurePartitionID];
                //扩展属性
                ExtObject ext = new ExtObject(fp.ExtProperties);

                // ParseProblem adds the problem, and any new group, to ModelObjects itself.
                ProblemModel model = this.ParseProblem(currentProblem, ext, problemRow, featureList);
                //指示值
                if (model.featureValues == null) { model.featureValues = new Dictionary<int, double>(); }
                if (model.featureValues.ContainsKey(1)) { model.featureValues[1] = fp.Minimum; }
                else { model.featureValues.Add(1, fp.Minimum); }
                // Key 2 holds the points. They come from the 分值单位 cell when that column exists,
                // and otherwise from TypePoints for the partition.
                if (ProblemTable.Columns.Contains("分值单位"))
                {
                    group.ExistError = true;
                    string point = problemRow["分值单位"].ToString().Trim();
                    // Accepts digits with at most one decimal point among them, such as "5", "2.5"
                    // or ".5". An empty cell fails because the middle group needs one character,
                    // and "1.2.3" fails too.
                    string regex = "^([0-9]*)([.0-9][0-9]*)$";
                    if (!Regex.IsMatch(point, regex))
                    {
                        group.ExistError = true;
                        AppendErrMessage(currentProblem, "分值单位不是有效数字！");
                    }
                    else
                    {
                        if (model.featureValues.ContainsKey(2)) { model.featureValues[2] = Convert.ToDouble(point); }
                        else { model.featureValues.Add(2, Convert.ToDouble(point)); }
                    }

                }
                else
                {
                    double defaultPoint = this.TypePoints[featurePartitionID];
                    if (model.featureValues.ContainsKey(2)) { model.featureValues[2] = defaultPoint; }
                    else { model.featureValues.Add(2, defaultPoint); }
                }

                // Counts every row that passed the type checks, even if ParseProblem recorded
                // errors for it.
                ProblemCount++;
            }
        }

        //查找或创建章节
        public static bool FindContentFromCourse(int courseID, string strContent, out int contentID, out string contentName, bool isAutoCreate)
        {
            // The course hierarchy XML is cached under COURSE_HIERARCHY_ followed by the course
            // ID. On a cache miss it is read from the course record and then cached.
            string courseStr = HttpRuntime.Cache.Get("COURSE_HIERARCHY_" + courseID) as string;
            if (string.IsNullOrEmpty(courseStr))
            {
                courseStr = COURSEManager.GetCourseById(courseID).Contenthieyarchy;
                HttpRuntime.Cache.Insert("COURSE_HIERARCHY_" + courseID, courseStr);
            }
            
            XmlDocument xdoc = new XmlDocument();
            // Parsed into a new document on each call. Changes are written back below as a fresh
            // string through the course record and the cache.
            xdoc.LoadXml(courseStr);
            // The path is split on backslashes and walked one CONTENT level per segment, starting
            // at the root. For example, "Ch1\Sec2" first finds CONTENT[@name="Ch1"] under the
            // root, then CONTENT[@name="Sec2"] under that node.
            string[] contents = strContent.Split('\\');
            XmlNode node = xdoc.DocumentElement;
            for (int i = 0; i < contents.Length; i++)
            {
                string content = contents[i];
                XmlElement el = (XmlElement)node;
                // Only direct CONTENT children of the current node are searched, and they must
                // match the name attribute exactly.
                node = el.SelectSingleNode("CONTENT[@name=\"" + content + "\"]");
                if (node == null)
                {
                    //如果指定是添加 则，添加后继续赋值node
                    if (isAutoCreate)
                    {
                        // When auto-creating, the missing level is inserted into the database
                        // first, so that its new ID can be written into the ID attribute of the
                        // XML element.
                        CONTENT newContent = new CONTENT();
                        newContent.CourseID = courseID;
                        newContent.Name = content;
                        newContent.Description = "";
                        //数据库添加
                        int newID = CONTENTManager.AddContent(newContent);
                        //修改结构
                        XmlElement newCon = xdoc.CreateElement("CONTENT");
                        newCon.SetAttribute("ID", newID.ToString());
                        newCon.SetAttribute("name", content);
                        el.AppendChild(newCon);
                        //修改课程
                        COURSEManager.ModifyCourseXml(courseID, xdoc.InnerXml);
                        // The updated XML is saved to the course and refreshed in the cache after
                        // every created level, so a path with two missing levels is saved twice.
                        HttpRuntime.Cache.Insert("COURSE_HIERARCHY_" + courseID, xdoc.InnerXml);
                        // The walk continues from the new element, so deeper segments are created
                        // beneath it.
                        el = newCon;
                        node = newCon;
                    }
                    else
                    {
                        // Without auto-create, the first missing segment ends the search with ID 0
                        // and an empty name.
                        contentID = 0;
                        contentName = string.Empty;
                        return false;
                    }
                }
            }
            // Returns the ID and name attribute of the last node reached, which is the leaf
            // segment's name and not the full path.
            contentID = Convert.ToInt32(node.Attributes["ID"].Value);
            contentName = node.Attributes["name"].Value;
            return true;
        }

        //解析当行试题
        private ProblemModel ParseProblem(int iRow, ExtObject ext, DataRow problemRow, List<FEATURE> featureList)
        {
            // Because auto-create is on, chapters named in 章节 are created when they are missing.
            bool isAutoCreate = true;
            string errMessage = string.Empty;
            ProblemModel problem = new ProblemModel();

            //章节
            string contentName = string.Empty;
            // A sheet without a 章节 column leaves contentName empty. The lookup still runs, but its
            // result is applied only when the name is non-empty and the lookup succeeded.
            if (problemRow.Table.Columns.Contains("章节"))
            {
                contentName = problemRow["章节"].ToString().Trim();
            }
            // The course is read from the session again rather than from curCourseid, and the
            // lookup below goes through TextLoader's FindContentFromCourse.
            int courseID = Convert.ToInt32(HttpContext.Current.Session["z_curCourseID"]);
            int contentID = 0;
            string contentPath = string.Empty;
            bool success = TextLoader.FindContentFromCourse(courseID, contentName, out contentID, out contentPath, isAutoCreate);
            if (!string.IsNullOrEmpty(contentName) & success)
            {
                problem.ContentID = contentID;
                problem.ContentName = contentPath;
            }

            // A local group model. It reaches ModelObjects only for a group type with a new shared
            // stem, but its Subs are also checked for duplicate options further down.
            GroupModel group = new GroupModel();

            // Column names in sheet order. Both the Contains checks and the column indexes passed
            // to ReadImages come from this list.
            List<string> tagNames = this.TagNameList();
            //添加属性
            foreach (FEATURE f in featureList)
            {
                // Only features that appear as columns are checked. 题型 and 分值单位 are skipped here
                // because Parse handles them.
                if (!tagNames.Contains(f.Name)) { continue; }
                bool isnum = IsDouble(problemRow[f.Name].ToString().Trim());
                if (f.Name.Trim() == "题型") { continue; }
                if (f.Name.Trim() == "分值单位") { continue; }
                // For features of Type 1 the cell must be empty, a number, or the name of a row in
                // the partition table. Single quotes are doubled because that is the quote escape
                // in DataTable.Select filters, so a'b becomes name='a''b'.
                if (f.Type == 1)
                {
                    DataRow[] rows = partitionTable.Select("name='" + problemRow[f.Name].ToString().Trim().Replace("'", "''") + "'");
                    if (rows.Length == 0 && !isnum && problemRow[f.Name].ToString().Trim() != "")
                    {
                        group.ExistError = true;
                        AppendErrMessage(iRow, "指标格式或指标名称不正确");
                    }
                }
            }


            //大题
            if (tagNames.Contains("共享题干"))
            {
                // Stays 0 when this row starts a new group. It takes the earlier group's negative
                // StartLine when an identical shared stem was already imported.
                int lastStartLine = 0;
                // Group types take their shared stem from 共享题干. For ShareGroup types that text
                // also carries options shared by the group, and they are split out below the same
                // way choice options are split from 题干.
                if (ext.Group)
                {
                    string strShareText = Convert.ToString(problemRow["共享题干"]);
                    group.groupMain = strShareText;
                    if (ext.ShareGroup)
                    {
                        // noOptionStart becomes true when the shared text contains inline options.
                        // quit marks that the last option has been taken, so any later option is
                        // an error. currentOption is the letter being read as a character code,
                        // starting at 65 for A.
                        bool noOptionStart = false;
                        bool quit = false;
                        int currentOption = 65; //A
                        string optionStart = mSettings.OptionStart;
                        // The first match of the option pattern splits the stem from the options.
                        // A failed match has Index and Length 0, so the whole text becomes
                        // remainingText and the options are read from the 选项A, 选项B and following
                        // columns instead.
                        Match m = Regex.Match(Convert.ToString(problemRow["共享题干"]), optionStart, RegexOptions.IgnoreCase);
                        if (m.Success)
                        {
                            group.groupMain = Txt2HtmlFormat(Convert.ToString(problemRow["共享题干"]).Substring(0, m.Index));
                            noOptionStart = true;
                        }
                        string remainingText = Convert.ToString(problemRow["共享题干"]).Substring(m.Index + m.Length);
                        List<string> sub = new List<string>();
                        while (true)
                        {
                            string optionText;
                            // With a fixed option count, the loop ends once the letter passes the
                            // last allowed one. This exit also follows a complete read: with 4
                            // choices the loop stops at E, and the log entry is written then as
                            // well.
                            if (currentOption >= 65 + ext.Numchoices && ext.Numchoices != 0) //当备选项大于最大
                            {
                                //除非最后一个没有找到开始符？
                                Logger.Log(Logger.LEVEL.ERROR, "ExcelLoad", "最后一个选项无法识别的时候？");
                                break;
                            }
                            else
                            {
                                // A zero-length match at index 0 means there is no usable next
                                // marker, either because the pattern failed or because the text
                                // had no inline options at all.
                                if (m.Index == 0 && m.Length < 1)
                                {
                                    //没有发现下一个选项字母
                                    if (!m.Success)
                                    {
                                        // With no inline options, the option columns are read one
                                        // at a time, and a missing column ends the list.
                                        if (!noOptionStart)
                                        {
                                            //找列
                                            if (!tagNames.Contains("选项" + Convert.ToChar(currentOption)))
                                            {
                                                quit = true;
                                                break;
                                            }
                                            optionText = Convert.ToString(problemRow["选项" + Convert.ToChar(currentOption)]);
                                            CheckImage(optionText);
                                            // An empty option cell is an error when the option
                                            // count is fixed. Otherwise the first empty cell is
                                            // tolerated, a second consecutive empty cell ends the
                                            // list, and a non-empty cell after an empty one is
                                            // reported with the stored message.
                                            if (optionText == null || optionText == string.Empty)
                                            {
                                                if (ext.Numchoices != 0)
                                                {
                                                    problem.ExistError = true;
                                                    errMessage = "缺少备选项" + Convert.ToChar(currentOption);
                                                    AppendErrMessage(iRow, errMessage);
                                                    break;
                                                }
                                                else
                                                {
                                                    if (quit) { break; }
                                                    quit = true;
                                                    errMessage = "缺少备选项" + Convert.ToChar(currentOption);
                                                }
                                            }
                                            else
                                            {
                                                if (quit)
                                                {
                                                    group.ExistError = true;
                                                    AppendErrMessage(iRow, errMessage);
                                                    break;
                                                }
                                                // A picture anchored in the option's own cell is
                                                // appended as an img tag. ReadImages receives the
                                                // row number minus 1 and adds the 1 back itself.
                                                string imgUrl1 = this.ReadImages(iRow - 1, tagNames.IndexOf("选项" + Convert.ToChar(currentOption)));
                                                if (!string.IsNullOrEmpty(imgUrl1))
                                                {
                                                    optionText += "<img src='" + imgUrl1 + "'>";
                                                }
                                                sub.Add(Txt2HtmlFormat(optionText));
                                            }
                                        }
                                        else
                                        {
                                            // Inline options exist but the next marker was not
                                            // found. The rest of the text becomes the final
                                            // option, and the next pass ends the loop.
                                            if (quit) { break; }
                                            errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption + 1)) + "！";
                                            sub.Add(Txt2HtmlFormat(remainingText));
                                            quit = true;
                                        }
                                    }
                                    else
                                    {
                                        //包含下一个选项字母
                                        if (quit)
                                        {
                                            problem.ExistError = true;
                                            AppendErrMessage(iRow, errMessage);
                                            break;
                                        }
                                        // The text before the next marker is the current option,
                                        // and reading resumes after that marker.
                                        string option = remainingText.Substring(0, m.Index);
                                        sub.Add(Txt2HtmlFormat(option));
                                        remainingText = remainingText.Substring(m.Index + m.Length);
                                    }
                                }
                                else
                                {
                                    //因为有可能重复，匹配第2位置起
                                    optionStart = optionStart.Replace(Convert.ToChar(currentOption), Convert.ToChar(currentOption + 1));
                                    // Every occurrence of the current letter in the pattern is
                                    // replaced by the next letter before searching, so the search
                                    // finds the following option's marker. The replacement is
                                    // case-sensitive, and lowercase letters in the pattern stay as
                                    // they are.
                                    m = Regex.Match(remainingText, optionStart, RegexOptions.IgnoreCase);
                                    //确实没有找到第2选项
                                    if (!m.Success)
                                    {
                                        //如果没有超过配置
                                        if (ext.Numchoices > 0 && currentOption < 65 + ext.Numchoices - 1)
                                        {
                                            // Missing the next marker before the configured last
                                            // letter is an error. For example, with 4 choices, a
                                            // miss while reading C (67 < 68) reports D as missing.
                                            problem.ExistError = true;
                                            errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption + 1));
                                            AppendErrMessage(iRow, errMessage);
                                            break;
                                        }
                                        else
                                        {
                                            // Otherwise the rest of the text is the last option.
                                            // remainingText stays unchanged because the failed
                                            // match has index and length 0, and quit makes the
                                            // next pass stop.
                                            quit = true;
                                            string option = remainingText;
                                            sub.Add(Txt2HtmlFormat(option));
                                            remainingText = remainingText.Substring(m.Index + m.Length);
                                            errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption));
                                        }
                                    }
                                    else
                                    {
                                        // A marker found after the list was already closed is an
                                        // error.
                                        if (quit)
                                        {
                                            problem.ExistError = true;
                                            errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption));
                                            AppendErrMessage(iRow, errMessage);
                                            break;
                                        }
                                        else
                                        {
                                            string option = remainingText.Substring(0, m.Index);
                                            sub.Add(Txt2HtmlFormat(option));
                                            remainingText = remainingText.Substring(m.Index + m.Length);
                                        }
                                    }
                                }
                            }
                            currentOption++;
                        }
                        group.Subs = sub.ToArray();
                    }
                    // Groups are keyed and identified by the negated number of the row that
                    // introduced them.
                    group.StartLine = -iRow;
                    //判断与已经导入的大题是否相同
                    foreach (KeyValuePair<int, object> kv in this.ModelObjects)
                    {
                        // Only negative keys hold groups. A group counts as the same when its
                        // shared stem matches and, for ShareGroup types, its options match one by
                        // one; the last matching group found decides lastStartLine.
                        if (kv.Key < 0)
                        {
                            GroupModel model = (GroupModel)kv.Value;
                            bool isSame = true;
                            if (model.groupMain == group.groupMain)
                            {
                                if (ext.ShareGroup)
                                {
                                    if (group.Subs != null && group.Subs.Length == model.Subs.Length)
                                    {
                                        for (int i = 0; i < group.Subs.Length; i++)
                                        {
                                            if (group.Subs[i] != model.Subs[i]) { isSame = false; }
                                        }
                                    }
                                    else
                                    {
                                        isSame = false;
                                    }
                                }
                            }
                            else
                            {
                                isSame = false;
                            }
                            if (isSame)
                            {
                                lastStartLine = model.StartLine;
                            }
                        }
                    }
                    // A shared stem seen for the first time is stored as a new group with this
                    // row's partition. Rows that repeat it only point back to it through
                    // GroupStartLine.
                    if (lastStartLine == 0)
                    {
                        group.FeaturePartitionID = this.TypeMapping[Convert.ToString(problemRow["题型"]).Trim()];
                        this.ModelObjects.Add(-iRow, group);
                    }
                }
                // For group types, GroupStartLine is 0 for the row that created the group, and it
                // is the earlier group's negative start line for rows that reuse that group.
                if (ext.Group) { problem.GroupStartLine = lastStartLine; }
            }

             //试题
            int blanks = 0;
            // The row number also serves as LegacyProblemID, tying the model to its sheet row and
            // to its entry in ErrMessage.
            problem.LegacyProblemID = iRow;
            string main = problemRow["题干"].ToString();
            // Only single and multiple choice may have an empty 题干, because their options can come
            // from option columns. Every other type needs a stem.
            if (!(ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC) && string.IsNullOrEmpty(main))
            {
                problem.ExistError = true;
                errMessage = "题干不能为空";
                AppendErrMessage(iRow, errMessage);
            }
            else
            {
                problem.Main = main;
                // Options are split from the stem only for single or multiple choice that is not a
                // shared group and has no Definechoices. The loop mirrors the shared-stem loop
                // above, with isnoSecond taking the role of quit.
                if ((ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC) && !ext.ShareGroup && string.IsNullOrEmpty(ext.Definechoices))
                {
                    bool noOptionStart = false;
                    int currentOption = 65; //A
                    string optionStart = mSettings.OptionStart;
                    // As above, a failed first match leaves Index and Length at 0. The whole stem
                    // is then kept unformatted in problem.Main, and the options come from the 选项
                    // columns.
                    Match m = Regex.Match(Convert.ToString(problemRow["题干"]), optionStart, RegexOptions.IgnoreCase); 
                    if (m.Success)
                    {
                        problem.Main = Txt2HtmlFormat(Convert.ToString(problemRow["题干"]).Substring(0, m.Index));
                        noOptionStart = true;
                    }
                    // A picture anchored in the 题干 cell is appended to the stem as an img tag,
                    // using the rendered file name as src.
                    string imgUrl = this.ReadImages(iRow - 1, tagNames.IndexOf("题干"));
                    if (!string.IsNullOrEmpty(imgUrl))
                    {
                        problem.Main = problem.Main + "<img src='" + imgUrl + "'>";
                    }
                    string remainingText = Convert.ToString(problemRow["题干"]).Substring(m.Index + m.Length);
                    List<string> sub = new List<string>();
                    bool isnoSecond = false;
                    while (true)
                    {
                        string optionText;
                        if (currentOption >= 65 + ext.Numchoices && ext.Numchoices!=0) //当备选项大于最大
                        {
                            //除非最后一个没有找到开始符？
                            Logger.Log(Logger.LEVEL.ERROR, "ExcelLoad", "最后一个选项无法识别的时候？");
                            break;
                        }
                        else
                        {
                            if (m.Index == 0 && m.Length < 1)
                            {
                                //没有发现下一个选项字母
                                if (!m.Success)
                                {
                                    if (!noOptionStart)
                                    {
                                        //找列
                                        if (!tagNames.Contains("选项" + Convert.ToChar(currentOption)))
                                        {
                                            isnoSecond = true;
                                            break;
                                        }
                                        optionText = Convert.ToString(problemRow["选项" + Convert.ToChar(currentOption)]);
                                        CheckImage(optionText);
                                        if (optionText == null || optionText == string.Empty)
                                        {
                                            if (ext.Numchoices != 0)
                                            {
                                                problem.ExistError = true;
                                                errMessage = "缺少备选项" + Convert.ToChar(currentOption);
                                                AppendErrMessage(iRow, errMessage);
                                                break;
                                            }
                                            else
                                            {
                                                if (isnoSecond) { break; }
                                                isnoSecond = true;
                                                errMessage = "缺少备选项" + Convert.ToChar(currentOption);
                                            }
                                        }
                                        else
                                        {
                                            if (isnoSecond)
                                            {
                                                problem.ExistError = true;
                                                AppendErrMessage(iRow, errMessage);
                                                break;
                                            }
                                            string imgUrl1 = this.ReadImages(iRow - 1, tagNames.IndexOf("选项" + Convert.ToChar(currentOption)));
                                            if (!string.IsNullOrEmpty(imgUrl1))
                                            {
                                                optionText += "<img src='" + imgUrl1 + "'>";
                                            }
                                            sub.Add(Txt2HtmlFormat(optionText));
                                        }
                                    }
                                    else
                                    {
                                        if (isnoSecond) { break; }
                                        errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption + 1)) + "！";
                                        sub.Add(Txt2HtmlFormat(remainingText));
                                        isnoSecond = true;
                                    }
                                }
                                else
                                {
                                    //包含下一个选项字母
                                    if (isnoSecond)
                                    {
                                        problem.ExistError = true;
                                        AppendErrMessage(iRow, errMessage);
                                        break;
                                    }
                                    string option = remainingText.Substring(0, m.Index);
                                    sub.Add(Txt2HtmlFormat(option));
                                    remainingText = remainingText.Substring(m.Index + m.Length);
                                }
                            }
                            else
                            {
                                //因为有可能重复，匹配第2位置起
                                optionStart = optionStart.Replace(Convert.ToChar(currentOption), Convert.ToChar(currentOption + 1));
                                // Worked example, assuming the pattern matched the literal "A."
                                // and there is no fixed count. "Stem A.x B.y C.z" gives the stem
                                // "Stem " and remaining text "x B.y C.z". At A, B is found and "x
                                // " is taken. At B, C is found and "y " is taken. At C, D is not
                                // found, so "z" becomes the last option. At D, the loop stops.
                                m = Regex.Match(remainingText, optionStart, RegexOptions.IgnoreCase);
                                //确实没有找到第2选项
                                if (!m.Success)
                                {
                                    //如果没有超过配置
                                    if (ext.Numchoices > 0 && currentOption<65 + ext.Numchoices-1)
                                    {
                                        // With a fixed count, a miss before the last letter is an
                                        // error. For example, with Numchoices 4 and the current
                                        // letter C (67 < 68), D is reported as missing.
                                        problem.ExistError = true;
                                        errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption + 1));
                                        AppendErrMessage(iRow, errMessage);
                                        break;
                                    }
                                    else
                                    {
                                        // With no fixed count, or at the last letter, the rest of
                                        // the text becomes the final option and the next pass ends
                                        // the loop.
                                        isnoSecond = true;
                                        string option = remainingText;
                                        sub.Add(Txt2HtmlFormat(option));
                                        remainingText = remainingText.Substring(m.Index + m.Length);
                                        errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption));
                                    }
                                }
                                else
                                {
                                    if (isnoSecond)
                                    {
                                        problem.ExistError = true;
                                        errMessage = "没有找到备选项" + Convert.ToString(Convert.ToChar(currentOption));
                                        AppendErrMessage(iRow, errMessage);
                                        break;
                                    }
                                    else
                                    {
                                        string option = remainingText.Substring(0, m.Index);
                                        sub.Add(Txt2HtmlFormat(option));
                                        remainingText = remainingText.Substring(m.Index + m.Length);
                                    }
                                }
                            }
                        }
                        currentOption++;
                    }
                    problem.Subs = sub.ToArray();
                }
                else if (ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_FB)
                {
                    // The blank count for fill-in questions, checked later against the number of
                    // answer parts.
                    blanks = this.CountBlank(main);
                    string imgUrl = this.ReadImages(iRow - 1, tagNames.IndexOf("题干"));
                    if (!string.IsNullOrEmpty(imgUrl))
                    {
                        problem.Main = problem.Main + "<img src='" + imgUrl + "'>";
                    }
                }
                else
                {
                    // Other types keep the stem as written and only gain an anchored picture.
                    string imgUrl = this.ReadImages(iRow - 1, tagNames.IndexOf("题干"));
                    if (!string.IsNullOrEmpty(imgUrl))
                    {
                        problem.Main = problem.Main + "<img src='" + imgUrl + "'>";
                    }
                }
            }

            //答案
            string answer = problemRow["答案"].ToString().Trim();
            // key collects the normalized answer: zero-based option indexes for choice types and 0
            // or 1 for true/false types.
            string key = string.Empty;
            int OptionCount = 0;
            // OptionCount is the larger of the group's and the problem's option counts, so a
            // shared-group row is measured by its group options. Each pair of equal options is
            // reported; for example, identical first and third options give 选项A与选项C重复；.
            if (group.Subs != null)
            {
                OptionCount = group.Subs.Length;
                for (int i = 0; i < group.Subs.Length; i++)
                {
                    for (int j = i + 1; j < group.Subs.Length; j++)
                    {
                        if (group.Subs[i] == group.Subs[j])
                        {
                            problem.ExistError = true;
                            errMessage = "选项" + Convert.ToChar(65 + i) + "与选项" + Convert.ToChar(65 + j) + "重复；";
                            AppendErrMessage(iRow, errMessage);
                        }
                    }
                }
            }
            if (problem.Subs != null)
            {
                if (problem.Subs.Length > OptionCount) { OptionCount = problem.Subs.Length; }
                for (int i = 0; i < problem.Subs.Length; i++)
                {
                    for (int j = i + 1; j < problem.Subs.Length; j++)
                    {
                        if (problem.Subs[i] == problem.Subs[j])
                        {
                            problem.ExistError = true;
                            errMessage = "选项" + Convert.ToChar(65 + i) + "与选项" + Convert.ToChar(65 + j) + "重复；";
                            AppendErrMessage(iRow, errMessage);
                        }
                    }
                }
            }
            // With a fixed count, the number of options found must match it exactly, so 3 options
            // for a 4-choice type is an error.
            if (ext.Numchoices != 0 && OptionCount != ext.Numchoices)
            {
                problem.ExistError = true;
                errMessage = "题型设定为" + ext.Numchoices + "个备选项，实际发现" + OptionCount + "个备选型。";
                AppendErrMessage(iRow, errMessage);
            }
            if (string.IsNullOrEmpty(answer))
            {
                problem.ExistError = true;
                errMessage = "答案不能为空";
                AppendErrMessage(iRow, errMessage);
            }
            else
            {
                if (ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC)
                {
                    
                    // The letters are normalized first, then A maps to 0, B to 1 and so on, so "b"
                    // becomes "B" and gives key "1". The subtraction is unsigned, so a character
                    // below A wraps to a huge value and fails the range check.
                    answer = this.ProcessOptionKey(answer);
                    if (answer.Length != 1) { problem.ExistError = true; errMessage = "单选题答案数量不正确"; AppendErrMessage(iRow, errMessage); }
                    // The allowed range is the fixed count when one is set, and otherwise the
                    // number of options actually found.
                    if (ext.Numchoices != 0 && Convert.ToUInt32(answer.ToUpper()[0]) - 65 < ext.Numchoices)
                    {
                        key = Convert.ToString(Convert.ToUInt32(answer.ToUpper()[0]) - 65u);
                    }
                    else if (ext.Numchoices == 0 && Convert.ToUInt32(answer.ToUpper()[0]) - 65 < OptionCount)
                    {
                        key = Convert.ToString(Convert.ToUInt32(answer.ToUpper()[0]) - 65u);
                    }
                    else
                    {
                        problem.ExistError = true;
                        // The message names the last valid letter, so 4 options give D.
                        errMessage = "答案仅限字母A-" + Convert.ToChar(64 + OptionCount);
                        AppendErrMessage(iRow, errMessage);
                    }
                    problem.key = key;
                    problem.Keys = new string[] { key };
                }
                else if (ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                {
                    // Each letter becomes its zero-based index, and the indexes are joined with
                    // commas, so "A、C" becomes "AC" and then "0,2". The first letter out of range
                    // stops the scan with an error, and the indexes built so far are kept.
                    answer = this.ProcessOptionKey(answer);
                    foreach (char an in answer)
                    {
                        if (ext.Numchoices != 0 && Convert.ToUInt32(an) - 65 < ext.Numchoices) 
                        { 
                            key += ((string.IsNullOrEmpty(key)) ? "" : ",") + Convert.ToString(Convert.ToUInt32(an)-65u);
                        }
                        else if (ext.Numchoices == 0 && Convert.ToUInt32(an) - 65 < OptionCount) 
                        { 
                            key += ((string.IsNullOrEmpty(key)) ? "" : ",") + Convert.ToString(Convert.ToUInt32(an) - 65u);
                        }
                        else
                        {
                            problem.ExistError = true;
                            errMessage = "答案仅限字母A-" + Convert.ToChar(64 + OptionCount);
                            AppendErrMessage(iRow, errMessage);
                            break;
                        }
                    }
                    problem.key = key;
                    problem.Keys = new string[] { key };
                }
                else if (ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN)
                {
                    key = answer;
                    // The yes pattern is replaced by 1 and then the no pattern by 0. The result
                    // must be exactly "0" or "1", so any text left around the match fails.
                    key = Regex.Replace(answer, mSettings.AnswerYN_Y, "1");
                    key = Regex.Replace(key, mSettings.AnswerYN_N, "0");
                    problem.key = key;
                    problem.Keys = new string[] { key };
                    if (!key.Equals("0") && !key.Equals("1"))
                    {
                        problem.ExistError = true;
                        errMessage = "无法识别是非题的答案格式："+answer;
                        AppendErrMessage(iRow, errMessage);
                    }
                }
                else if (ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_FB)
                {
                    //br整体替换
                    answer = answer.Replace("<br>", "\n\r");
                    answer = answer.Replace("<BR>", "\n\r");
                    answer = answer.Replace("<Br>", "\n\r");
                    // After the br forms are turned into \n\r, the answer is split by the AnswerFB
                    // pattern and rejoined with <br> into a single key. The number of parts must
                    // equal the blank count, so two blanks need two parts.
                    string[] keys = Regex.Split(answer,mSettings.AnswerFB);
                    problem.Keys = new string[] { string.Join("<br>",keys) };
                    problem.key = problem.Keys[0];
                    if (blanks!=keys.Length) { problem.ExistError = true; errMessage = "填空题空格数与答案数不一致"; AppendErrMessage(iRow, errMessage); }
                }
                else if (ext.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YNR)
                {
                    // Here the no pattern is replaced before the yes pattern. When the split
                    // pattern matches, the key becomes the trimmed left part, a comma and the
                    // trimmed right part, and it must start with 0 or 1; for example, a left part
                    // reading 0 and a right part "reason" give "0,reason". Without a split, only a
                    // bare "1" is accepted.
                    key = Regex.Replace(answer, mSettings.AnswerYNR_N, "0");
                    key = Regex.Replace(key, mSettings.AnswerYNR_Y, "1");
                    Match m = Regex.Match(key, mSettings.AnswerYNR_SPLIT);
                    if (m.Success)
                    {
                        key = key.Substring(0,m.Index).Trim()+","+key.Substring(m.Index+m.Length).Trim();
                        if (key.Substring(0, 1) == "0" || (key.Substring(0, 1) == "1"))
                        {
                            problem.key = key;
                            problem.Keys = new string[] { key };
                            
                        }
                        else { problem.ExistError = true; errMessage = "辨析题答案格式不正确"; AppendErrMessage(iRow, errMessage);  }
                    }
                    else if (key.Trim() == "1")
                    {
                        problem.key = key;
                        problem.Keys = new string[] { key };
                    }
                    else { problem.ExistError = true; errMessage = "辨析题答案格式不正确"; AppendErrMessage(iRow, errMessage); }
                }
                else
                {
                    // Other types keep the answer text and gain any picture anchored in the 答案
                    // cell.
                    string imgUrl = this.ReadImages(iRow - 1, tagNames.IndexOf("答案"));
                    if (!string.IsNullOrEmpty(imgUrl))
                    {
                        answer = answer + "<img src='" + imgUrl + "'>";
                    }
                    problem.key = answer;
                    problem.Keys = new string[] { answer };
                }
            }
            //解析
            if (tagNames.Contains("解析"))
            {
                // The 解析 text is stored raw, without Txt2HtmlFormat.
                problem.Description = Convert.ToString(problemRow["解析"]);
            }
            //图片
            if (tagNames.Contains("图片"))
            {
                // A picture anchored in the 图片 column is appended to the stem.
                string imgUrl1 = this.ReadImages(iRow - 1, tagNames.IndexOf("图片"));
                if (!string.IsNullOrEmpty(imgUrl1))
                {
                    problem.Main = problem.Main + "<img src='" + imgUrl1 + "'>";
                }
            }

            // Dictionary.Add throws if the row number is already present, which is why Parse
            // clears ModelObjects first.
            this.ModelObjects.Add(iRow, problem);
            return problem;
        }

        //处理选项符号
        private string ProcessOptionKey(string key)
        {
            // Removes spaces, uppercases the text, drops 、 , and . separators, and turns
            // full-width A–E into ASCII. For example, "a、ｃ" becomes "AC", since ToUpper turns ｃ
            // into Ｃ before the replace.
            key = key.Replace(" ","").ToUpper().Trim();
            key = key.Replace("、", "").Replace(",", "").Replace(".", "");
            key = key.Replace("Ａ", "A");
            key = key.Replace("Ｂ", "B");
            key = key.Replace("Ｃ", "C");
            key = key.Replace("Ｄ", "D");
            key = key.Replace("Ｅ", "E");
            return key;
        }

        //相似题目检查
        public DataTable CheckSimilarProblems()
        {
            // The result columns hold the sheet-side position and outline, the matched stored
            // problem's ID and outline, and the similarity rate.
            DataTable dt = new DataTable();
            dt.Columns.Add("ProblemID1");
            dt.Columns.Add("Outline1");
            dt.Columns.Add("ProblemID2");
            dt.Columns.Add("Outline2");
            dt.Columns.Add("rate");
            GroupModel currentGroup = null;
            // Counts every ModelObjects entry, groups included, so ProblemID1 is the 1-based
            // position in the enumeration and not the sheet row.
            int currentRowNum = 1;
            string IndexPath = ConfigManager.GetConfig("IndexPath");
            Logger.Log(Logger.LEVEL.INFO, "CheckSimilarProblems.IndexPath", IndexPath);
            foreach (KeyValuePair<int, Object> kv in this.ModelObjects)
            {
                PROBLEMBuilder pb = new PROBLEMBuilder();
                // Group entries contribute no rows; only ProblemModel entries are searched.
                if (kv.Value.GetType() == typeof(GroupModel))
                {
                    currentGroup = (GroupModel)kv.Value;
                    pb.GroupMain = currentGroup.groupMain;
                }
                else if (kv.Value.GetType() == typeof(ProblemModel))
                {
                    ProblemModel problem = (ProblemModel)this.ModelObjects[kv.Key];
                    pb.Main = problem.Main;
                    if (problem.Subs != null)
                    {
                        for (int i = 0; i < problem.Subs.Length; i++)
                        {
                            pb.Subs.Add(problem.Subs[i]);
                        }
                    }

                    // The outline built from the stem and options is both the text sent to the
                    // index and the text compared.
                    string outline = PROBLEMLoader.GetProblemHtmlOutLine(pb.Main, pb.Subs);
                    //同一问题中提取题干和选项用GetProblemHtmlOutLine，
                    //向indexsearch提交检索后，取得匹配的docid，进行以下处理：
                    //从detail中提取题干和选项，用GetProblemHtmlOutLine转换同前提取内容
                    //计算两个样本内容的相似度，将超出阀值的内容报出
                    List<int> sim_ids = ProblemIndexManager.SearchSimilar(IndexPath, outline);
                    foreach (int sim_problemID in sim_ids)
                    {
                        PROBLEM inDb_problem = PROBLEMManager.GetProblem(sim_problemID);
                        
                        if (inDb_problem != null)
                        {
                            string strDetail = inDb_problem.Details;
                            XmlDocument xdoc = new XmlDocument();
                            // Stored problems keep their stem at QUESTION/MAIN and their options
                            // at QUESTION/SUBS/SUB in the Details XML, and they are reduced to an
                            // outline the same way.
                            xdoc.LoadXml(strDetail);
                            string main2 = xdoc.DocumentElement.SelectSingleNode("QUESTION/MAIN").InnerText;
                            XmlNodeList subs2 = xdoc.DocumentElement.SelectNodes("QUESTION/SUBS/SUB");
                            List<string> subslist = new List<string>();
                            foreach (XmlNode subNode in subs2) 
                            { 
                                subslist.Add(subNode.InnerText); }
                            string outline2 = PROBLEMLoader.GetProblemHtmlOutLine(main2, subslist);
                            double rate=0.0;
                            //对比两个样本内容
                            int distance= SimilarityScanUtility.EditDistance(outline, outline2);
                            //若大于阀值，报出，并确认相似度结果
                            rate= 1-Convert.ToDouble(distance)/Math.Max(outline.Length,outline2.Length);
                            // The rate is 1 minus the edit distance divided by the longer
                            // outline's length. For example, distance 10 with lengths 40 and 50
                            // gives 0.8, which is reported; only rates above 0.5 are kept.
                            if (rate > 0.5)
                            {
                                dt.Rows.Add(currentRowNum, outline, sim_problemID, outline2, rate);
                            }
                        }
                        
                    }
                }
                currentRowNum++;
            }

            return dt;
        }

        //Excel文件错误处理
        private void AppendErrMessage(int line, string errMessage)
        {
            // Several messages for the same row are joined with newlines, so row 4 failing twice
            // holds "题干不能为空\n答案不能为空".
            if (this.ErrMessage.ContainsKey(line))
            {
                this.ErrMessage[line] = this.ErrMessage[line] + "\n" + errMessage;
            }
            else
            {
                this.ErrMessage.Add(line, errMessage);
            }
            
        }

        //检查图片，加入列表
        private void CheckImage(string strText)
        {
            // Matches img, embed, video, audio, bgsound and object tags, and captures the src
            // value, quoted or not, up to whitespace, a quote or an angle bracket.
            string pattern =@"<(img|embed|video|audio|bgsound|object)\b[^<>]*?\bsrc[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<imgUrl>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>";
            Regex r = new Regex(pattern, RegexOptions.IgnoreCase);

            foreach (Match m in r.Matches(strText))
            {
                string strImgUrl = m.Groups["imgUrl"].Value.ToString();
                // Each distinct source is added only once.
                if (!ImgUrls.Contains(strImgUrl))
                {
                    ImgUrls.Add(m.Groups["imgUrl"].Value.ToString());
                }
            }
        }

        //数空格数
        private int CountBlank(string strText)
        {
            // Counts blanks as runs of three or more underscores, or u tags holding three or more
            // spaces, so "a___b_____c" gives 2.
            return Regex.Matches(strText, @"[_]{3,}|<u> {3,}</u>", RegexOptions.IgnoreCase).Count;
        }

        //Html精确控制 phrase scanner 检测短语
        public string Txt2HtmlFormat(string strText)
        {
            // With IgnoreWrap, all CR and LF characters are removed first, so no <br> is produced
            // below.
            if (mSettings.IgnoreWrap)
            {
                strText = strText.Replace("\n", "").Replace("\r", "");
            }
            // Pairs of spaces become &nbsp;&nbsp; so that runs of spaces survive in HTML. "\n\r",
            // "\r\n" and a lone "\r" become <br>, while a lone "\n" is left as it is.
            strText = strText.Replace("  ", "&nbsp;&nbsp;");
            strText = strText.Replace("\n\r", "<br>");
            strText = strText.Replace("\r\n", "<br>");
            strText = strText.Replace("\r", "<br>");

            // Inside recognised tags, the &nbsp; inserted above is turned back into a space, so
            // "<img  src=...>" keeps its form.
            Regex reg = new Regex(@"(?i)<(img|embed|video|audio|obj|table|tr|td|tbody|tfoot|thead|th|sub|sup|b|i|u|s|strong|strike)[^>]*>");
            strText = reg.Replace(strText, new MatchEvaluator(delegate(Match m) { return m.Value.Replace("&nbsp;", " "); }));

            // In the first pass, every < that starts a recognised tag is kept and any other <
            // becomes &lt;. inTag then decides whether the following > is kept or becomes &gt;, so
            // "1<2 and 3>2" becomes "1&lt;2 and 3&gt;2".
            bool inTag = false;  //如果未插入任何标记
            StringBuilder html = new StringBuilder();
            for (int i = 0; i < strText.Length; i++)
            {
                char c = strText[i];
                if (c == '<')
                {
                    //对于单标签标记，可以即时跳过
                    Regex tagRegex = new Regex(@"(?i)^</?(img|embed|video|audio|object|br|obj|table|tr|td|tbody|tfoot|thead|th|sub|sup|b|u|i|s|strong|em|strike)[/b]*[^>]*>");
                    Match m = tagRegex.Match(strText.Substring(i));
                    if (m.Success)
                    {
                        string tag = m.Groups[1].Value;
                        // Closing tags are kept as they are; only opening b, u, i and s tags get
                        // the extra check.
                        if (!strText.Substring(i + 1, 1).Equals("/", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (tag.ToLower().Equals("b") || tag.ToLower().Equals("u") || tag.ToLower().Equals("i") || tag.ToLower().Equals("s"))
                            {
                                //<p>asdq<b>         b的孩子节点数是0
                                int start = strText.IndexOf("<", i + 1, StringComparison.CurrentCultureIgnoreCase);
                                // An opening b, u, i or s tag is kept only when the next < after
                                // it starts its own closing tag; otherwise it is escaped. So
                                // "<b>x</b>" stays, while in "<b>x<i>y</i></b>" the <b> becomes
                                // &lt;b&gt; and the i tags remain.
                                int end = strText.IndexOf("</" + tag + ">", i + 1, StringComparison.CurrentCultureIgnoreCase);
                                if (start != end)
                                {
                                    inTag = false;
                                    html.Append("&lt;");
                                    continue;
                                }
                                inTag = true;
                                html.Append(c);
                                continue;
                            }
                        }
                        inTag = true;
                        html.Append(c);
                    }
                    else
                    {
                        inTag = false;
                        html.Append("&lt;");
                    }
                }
                else if (c == '>')
                {
                    if (inTag)
                    {
                        html.Append(c);
                    }
                    else
                    {
                        html.Append("&gt;");
                    }
                }
                else
                {
                    html.Append(c);
                }
            }

            strText = html.ToString();
            html = new StringBuilder();
            // In the second pass, inside a table but outside any td cell, each &nbsp; is dropped
            // by skipping its six characters. So "<table>&nbsp;&nbsp;<tr>" becomes "<table><tr>",
            // while &nbsp; inside a cell is kept.
            bool intable = false;
            bool incell = false;
            for (int i = 0; i < strText.Length; i++)
            {
                char c = strText[i];
                string sub = strText.Substring(i);
                if (intable)
                {
                    if (sub.StartsWith("</table>", StringComparison.CurrentCultureIgnoreCase))
                    {
                        intable = false;
                    }
                }
                else
                {
                    if (sub.StartsWith("<table", StringComparison.CurrentCultureIgnoreCase))
                    {
                        intable = true;
                    }
                }
                if (intable)
                {
                    if (sub.StartsWith("<td", StringComparison.CurrentCultureIgnoreCase))
                    {
                        incell = true;
                    }
                    if (sub.StartsWith("</td>", StringComparison.CurrentCultureIgnoreCase))
                    {
                        incell = false;
                    }
                    if (!incell && sub.StartsWith("&nbsp;", StringComparison.CurrentCultureIgnoreCase))
                    {
                        i = i + 5;
                        continue;
                    }
                }
                html.Append(c);
            }
            return html.ToString();
        }

        //读取Excel表格
        [Obsolete]
        public static DataTable GetExcel(string SheetName, string filePath)
        {
            // Row 0 supplies the column names, and rows 1 to MaxDataRow are read as HTML with FONT
            // tags stripped and stored by header name. A repeated header name makes Columns.Add
            // throw a DuplicateNameException. Unlike LoadExcel, this sets no instance state.
            DataTable dt = new DataTable();
            Workbook wk = new Workbook(filePath);
            //select sheet
            Cells cells = wk.Worksheets[SheetName].Cells;
            //Get Head text
            for (int i = 0; i < cells.MaxDataColumn + 1; i++)
            {

                string top = cells[0, i].StringValue.Trim();
                dt.Columns.Add(top);

            }
            //Get Data
            for (int j = 1; j < cells.MaxDataRow + 1; j++)
            {
                DataRow dr = dt.NewRow();

                for (int n = 0; n < cells.MaxDataColumn + 1; n++)
                {
                    string cellValue = TrimHtmlFont(cells[j, n].HtmlString);
                    dr[cells[0, n].StringValue.Trim()] = cellValue;

                }

                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// Reads the sheet the same way as GetExcel, and also keeps the worksheet in CurSheet and
        /// the result in ProblemTable and FileName. Parse, TagNameList and ReadImages rely on
        /// these, so this has to run before Parse.
        /// </summary>
        public DataTable LoadExcel(string SheetName, string filePath)
        {
            DataTable dt = new DataTable();
            Workbook wk = new Workbook(filePath);
            this.CurSheet = wk.Worksheets[SheetName];
            Cells cells = this.CurSheet.Cells;
            for (int i = 0; i < cells.MaxDataColumn + 1; i++)
            {
                string top = cells[0, i].StringValue.Trim();
                dt.Columns.Add(top);

            }
            for (int j = 1; j < cells.MaxDataRow + 1; j++)
            {
                DataRow dr = dt.NewRow();
                for (int n = 0; n < cells.MaxDataColumn + 1; n++)
                {
                    // After the FONT tags are stripped, a self-closing <Sub /> in the cell HTML is
                    // turned into a closing </Sub> tag.
                    string cellValue = TrimHtmlFont(cells[j, n].HtmlString);
                    //避免word excel插入图片时碎片化？
                    cellValue = cellValue.Replace("<Sub />", "</Sub>");
                    dr[cells[0, n].StringValue.Trim()] = cellValue;
                }
                dt.Rows.Add(dr);
            }
            this.FileName = filePath;
            this.ProblemTable = dt;
            return dt;
        }

        //格式化
        public static string TrimHtmlFont(string str)
        {
            // Removes opening and closing FONT tags in any case and across line breaks, keeping
            // their text, so "<font color=red>x</font>" becomes "x".
            Regex reg = new Regex(@"(?is)</?FONT[^>]*>");
            return reg.Replace(str, "");

        }

        //读取图片
        public string ReadImages(int iRow, int pictureColumn)
        {

            // Collects shapes whose upper-left anchor is exactly the given column and sheet row
            // iRow + 1. Callers pass the 1-based problem number minus 1, so problem 1 looks at
            // sheet row 1, the first row under the header. A column index of -1 matches no shape.
            List<Aspose.Cells.Drawing.Shape> shapes = new List<Shape>();
            foreach (Shape sh in this.CurSheet.Shapes)
            {
                if (sh.UpperLeftColumn == pictureColumn && sh.UpperLeftRow == iRow + 1)
                {
                    shapes.Add(sh);
                }
            }
            Shape image = null;
            // With several shapes, the one with the largest width × height wins, and the first one
            // wins a tie. If all of them have zero area, none is chosen and the empty string is
            // returned.
            if (shapes.Count > 1)
            {
                double largestArea = 0.0;
                foreach (Shape sh in shapes)
                {
                    double area = Convert.ToDouble(sh.Width) * Convert.ToDouble(sh.Height);
                    if (largestArea < area)
                    {
                        largestArea = area;
                        image = sh;
                    }
                }
            }
            else if (shapes.Count == 1)
            {
                image = shapes[0];
            }
            if (image != null)
            {
                // Renders only the shape, as a transparent PNG, into the site's ~/temp folder.
                ImageOrPrintOptions options = new ImageOrPrintOptions();
                options.Transparent = true;
                options.AllColumnsInOnePagePerSheet = true;
                options.IsCellAutoFit = true;
                options.OnlyArea = true;
                options.ImageFormat = System.Drawing.Imaging.ImageFormat.Png;
                // The file name is the anchor row, an underscore and the shape name with invalid
                // characters replaced, so row 3 and shape "Picture 2" give "3_Picture 2.png".
                // Rendering the same shape again overwrites that file.
                string filename = image.UpperLeftRow + "_" + ToFileNamePart(image.Name) + ".png";
                
                string imagePath = HttpContext.Current.Server.MapPath("~/temp") + "\\" + filename;
                image.ToImage(imagePath, options);
                Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
                FileStream fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                byte[] contents = new byte[fs.Length];
                fs.Read(contents, 0, Convert.ToInt32(fs.Length));
                fs.Close();
                // The bare file name, not the full path, is recorded in ImgUrls and returned for
                // use as the img src.
                ImgUrls.Add(filename);
                return filename;
            }
            return string.Empty;
        }

        //图片名称转为文件名
        private static string ToFileNamePart(string name)
        {
            // Null or empty names are returned unchanged, so such a shape yields a file name like
            // "3_.png".
            if (string.IsNullOrEmpty(name)) { return name; }
            // Each character that the platform forbids in file names becomes '_', so "a/b" becomes
            // "a_b".
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char ch in name)
            {
                sb.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
            }
            return sb.ToString();
        }
    }
}
