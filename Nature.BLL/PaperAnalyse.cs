/*
 * Turns a student's exam paper and answer-sheet results into readable output. It picks the problem
 * XML: the student's own problem set when the test setting's TestMode is above 0 or equals -3,
 * otherwise the paper's shared Problems. CreateDataTableByPaperID flattens each problem into a
 * DataTable row. CreatePreviewTest walks those rows against the result XML and builds one HTML
 * string. ShowProblemAnswerDetails walks the same rows into a JSON object holding per-problem
 * details and per-partition score totals. Both renderers turn stored option indexes into letters
 * (0 → A), print a group's shared preamble when the group ID changes, and use isInt and
 * convertScore when formatting answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Xml;
using System.Data;
using Nature;
using Nature.Common.Json;
using Nature.Model;
using Nature.Model.Test;
using Nature.DAL;
using Nature.Core;
using Nature.Common;

namespace Nature.BLL
{
    /// <summary>
    /// Carries no state that the shown methods share between calls; each method builds its own
    /// XmlDocuments and DataTable from the arguments and cache lookups.
    /// </summary>
    public class PaperAnalyse
    {
        /// <summary>
        /// Absolute XPath of the PROBLEM elements inside a PAPER/PROBLEMS document, kept per
        /// instance.
        /// </summary>
        private string mProblemPath = "/PAPER/PROBLEMS/PROBLEM";
        /// <summary>
        /// Public per-instance map from an int key to a DataTable; it starts empty and the shown
        /// methods neither read nor fill it.
        /// </summary>
        public Dictionary<int, DataTable> ProblemTablekeys = new Dictionary<int, DataTable>();

        #region 数据分析 成绩综合分析
        /// <summary>
        /// 根据试卷ID创建DataTable,获取学生试卷成绩详情
        /// </summary>
        /// <param name="pPaperID">试卷ID</param>
        /// <param name="pPaperName">输出参数为试卷名字</param>
        /// <returns></returns>
        public DataTable CreateDataTableByPaperID(string pPaperID, ref string pPaperName, string userid)
        {
            // Stays 0 when pPaperID is null or empty, so both cache lookups below then run with
            // paper ID 0.
            int _PaperID = 0;
            string _PaperDetails = String.Empty;
            if (!string.IsNullOrEmpty(pPaperID))
            {
                // Convert.ToInt32 throws FormatException for non-numeric text, so pPaperID must be
                // a plain integer when given.
                _PaperID = Convert.ToInt32(pPaperID);
            }
            //根据试卷Id获得学生的试卷
            Nature.Model.PAPER pPaper = Nature.BLL.CacheManager.GetCache_Paper(_PaperID);
            //返回试卷名称
            pPaperName = pPaper.Name;
            // The test setting is fetched with the same paper ID and decides where the problem
            // list comes from.
            Nature.Model.TestSetting pTestSetting = Nature.BLL.CacheManager.GetCache_TestSetting(_PaperID);
            // TestMode above 0 or exactly -3 uses the per-student problem set; for example
            // TestMode 0 or -1 falls through to the paper's shared Problems XML.
            if (pTestSetting.TestMode > 0 || pTestSetting.TestMode == -3)
            {
                // userid is parsed with Convert.ToInt32 here, so it must be numeric on this path;
                // the other path never parses it.
                _PaperDetails = TestPaperStudents.GetStudentPaperProblem(_PaperID, Convert.ToInt32(userid));
            }
            else
            {
                // Shared mode: every student sees the same problem XML stored on the cached paper.
                _PaperDetails = pPaper.Problems;
            }
            // Hands the chosen XML to the single-argument overload, which does all the row
            // building.
            return CreateDataTableByPaperID(_PaperDetails);
        }
        #endregion

        /// <summary>
        /// Parses paper XML and returns one row per child node of the root's PROBLEMS element, in
        /// document order. Each row keeps the whole PROBLEM markup in Details so the renderers can
        /// parse it again per problem. Partition data is read from the problem's EXT element or,
        /// when EXT has no partition ID, looked up by problem ID.
        /// </summary>
        public DataTable CreateDataTableByPaperID(String studentPaperProblems)
        {
            // Column order is not relied on; readers access every column by name.
            DataTable problemTable = new DataTable();
            problemTable.Columns.Add(new DataColumn("ProblemID", typeof(System.Int32)));
            problemTable.Columns.Add(new DataColumn("Index", typeof(System.Int32)));
            problemTable.Columns.Add(new DataColumn("ProblemGroupID", typeof(System.Int32)));
            problemTable.Columns.Add(new DataColumn("FeaturePartitionID", typeof(System.Int32)));
            // A DataColumn built without a type defaults to string, so FeaturePartitionName and
            // PartitionExt hold text.
            problemTable.Columns.Add(new DataColumn("FeaturePartitionName"));
            problemTable.Columns.Add(new DataColumn("PartitionExt"));
            problemTable.Columns.Add(new DataColumn("Mark", typeof(System.Double)));
            problemTable.Columns.Add(new DataColumn("Details", typeof(System.String)));

            // No XmlResolver is set on this document, unlike the result document in the renderers.
            XmlDocument problemDocument = new XmlDocument();
            // LoadXml throws XmlException for empty or malformed input, so callers must pass a
            // complete XML document.
            problemDocument.LoadXml(studentPaperProblems);
            // The path is relative to the document element, so PROBLEMS must be a direct child of
            // the root.
            XmlNode problemsParent = problemDocument.DocumentElement.SelectSingleNode("PROBLEMS");
            int index = 1;
            // With no problem children the loop is skipped and the table is returned with columns
            // but no rows.
            if (problemsParent.ChildNodes.Count > 0)
            {
                foreach (XmlNode mProblem in problemsParent.ChildNodes)
                {
                    index++;
                    DataRow newRow = problemTable.NewRow();
                    // Every row gets Index 0; the local index counter is not copied into the row.
                    newRow["Index"] = 0;
                    // MARK is optional; a problem without it is worth 0 marks.
                    if (mProblem.Attributes.GetNamedItem("MARK") != null)
                    {
                        newRow["Mark"] = Convert.ToDouble(mProblem.Attributes["MARK"].Value);
                    }
                    else
                    {
                        newRow["Mark"] = 0;
                    }
                    // ID is required; the attribute string is converted to the Int32 column type
                    // when stored in the row.
                    newRow["ProblemID"] = mProblem.Attributes["ID"].Value;
                    // The full PROBLEM markup is kept so QUESTION, TYPE, KEY, QIMGS and EQUS can
                    // be read later without going back to the paper.
                    newRow["Details"] = mProblem.OuterXml;
                    // The EXT child must exist because it is cast and used directly; GetAttribute
                    // returns an empty string when FeaturePartitionID is absent, which selects the
                    // lookup branch.
                    if (!string.IsNullOrEmpty(((XmlElement)mProblem.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionID").ToString()))
                    {
                        XmlElement mExt = (XmlElement)mProblem.SelectSingleNode("./EXT");
                        newRow["FeaturePartitionID"] = mExt.GetAttribute("FeaturePartitionID");
                        newRow["FeaturePartitionName"] = mExt.GetAttribute("FeaturePartitionName");
                        // PartitionExt holds the EXT markup, which the renderers later parse for
                        // HELP, DEFINECHOICES and SHAREGROUP.
                        newRow["PartitionExt"] = mExt.OuterXml;
                    }
                    else
                    {
                        // Fallback when the problem itself carries no partition: the partition is
                        // found from the problem's numeric ID, which int.Parse requires to be an
                        // integer.
                        Nature.Model.FEATUREPARTITION mFeaturePartition = FEATUREPARTITIONManager.GetFeaturepartitionByProID(int.Parse(mProblem.Attributes["ID"].Value), true);
                        newRow["FeaturePartitionID"] = mFeaturePartition.FeaturepartitionID;
                        newRow["FeaturePartitionName"] = mFeaturePartition.Name;
                        // ExtProperties fills the same role as the EXT markup above, so it must be
                        // XML the renderers can load.
                        newRow["PartitionExt"] = mFeaturePartition.ExtProperties;
                    }
                    // GROUPID is required; a value of 0 or below means the renderers will not load
                    // a group preamble for this problem.
                    newRow["ProblemGroupID"] = mProblem.Attributes["GROUPID"].Value;
                    problemTable.Rows.Add(newRow);
                }

            }
            // Rows keep the order of the problem nodes, and the renderers number problems by this
            // order.
            return problemTable;
        }

        #region 考试细则
        /// <summary>
        /// 生成考生答题详情
        /// </summary>
        /// <param name="pPaperID"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public String CreatePreviewTest(String pPaperID, String userid, Nature.Model.Answersheet she)
        {
            // Convenience overload that shows both the standard answers and the scores.
            return CreatePreviewTest(pPaperID, userid, she, true, true);
        }

        /// <summary>
        /// Builds one HTML string for the whole paper: a centered title, a numbered heading
        /// whenever the partition changes, and a block for each problem with its text, the
        /// student's answer, and, depending on showKey and showScore, the standard answer and the
        /// full and earned marks. Answers with score 0 or no numeric score are shown in red, others
        /// in green.
        /// </summary>
        public String CreatePreviewTest(String pPaperID, String userid, Nature.Model.Answersheet she,bool showKey,bool showScore)
        {
            String pPaperName = string.Empty;
            // Also fills pPaperName through the ref parameter; it is used in the title.
            System.Data.DataTable _problemTable = CreateDataTableByPaperID(pPaperID, ref pPaperName, userid);
            // The paper name is concatenated into the HTML without encoding.
            string _Content = "<center> " + pPaperName + " </center><br/><br/>";
            // Tracks the last group whose preamble was handled; starting at 0 means group 0 never
            // prints a preamble.
            int preGroupId = 0;

            string _Result = string.Empty;
            // Results already on the given answer sheet take priority.
            if (she != null)
            {
                _Result = she.Results;
            }
            
            // Fallback when there is no sheet or its Results are empty: fetch the stored results
            // by paper ID and user ID, both parsed as integers.
            if(string.IsNullOrEmpty(_Result))
            {
                _Result = TestController.GetAnswerSheetResults(Convert.ToInt32(pPaperID), Convert.ToInt32(userid));
            }

            XmlDocument _ResultDocument = new XmlDocument();
            // A null XmlResolver stops the parser from resolving external resources such as DTDs
            // while loading the result XML.
            _ResultDocument.XmlResolver = null;
            // When no results exist the document stays empty; the lookup at the result check is
            // guarded by the same emptiness test, so it is never queried.
            if (!string.IsNullOrEmpty(_Result))
            {
                _ResultDocument.LoadXml(_Result);
            }
            
            // Holds the partition name plus HELP text of the previous row; a new heading is
            // written whenever the current row's value differs.
            String _stlastPartitionName = string.Empty;

            // Section counter for the partition headings, starting at 1; problem numbers use the
            // loop position instead.
            int index = 1;
            int _ProblemID = 0;
            int _GroupID = 0;
            double _Mark = 0;
            string _Details = string.Empty;
            string _ProblemContent = "";

            // Problems are rendered in table order; each row appends its own HTML block to
            // _Content.
            for (int i = 0; i < _problemTable.Rows.Count; i++)
            {
                // Per-row buffer; cleared each pass so nothing carries over from the previous
                // problem.
                _ProblemContent = "";
                XmlElement groupElement_preamble = null;
                XmlElement groupElement_subs = null;

                #region data get
                XmlElement mQImgsEle = null;
                XmlElement mEqusEle = null;
                XmlElement groupElement_imgs = null;
                XmlElement groupElement_equs = null;
                XmlElement ele_question;
                XmlElement ele_type;
                XmlElement ele_study_node;
                XmlElement ele_main;
                XmlElement ele_subs;
                XmlElement ele_key;
                string _KeyAnswer = string.Empty;
                string _StudentAnswer = string.Empty;
                int order = 0;
                string _FeaturePartitionName = string.Empty;
                // Row values are converted back from the DataTable; Index and FeaturePartitionID
                // are read but not used in the HTML.
                _ProblemID = Convert.ToInt32(_problemTable.Rows[i]["ProblemID"]);

                int _ProblemIndex = Convert.ToInt32(_problemTable.Rows[i]["Index"]);
                _GroupID = Convert.ToInt32(_problemTable.Rows[i]["ProblemGroupID"]);
                int _FeaturePartitionID = Convert.ToInt32(_problemTable.Rows[i]["FeaturePartitionID"]);
                _FeaturePartitionName = _problemTable.Rows[i]["FeaturePartitionName"].ToString();
                _Mark = Convert.ToDouble(_problemTable.Rows[i]["Mark"]);
                _Details = _problemTable.Rows[i]["Details"].ToString();
                XmlDocument _ProblemDocument = new XmlDocument();
                // Re-parses the stored PROBLEM markup so its parts can be selected by element
                // name.
                _ProblemDocument.LoadXml(_Details);
                mQImgsEle = (XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("QIMGS");
                mEqusEle = (XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("EQUS");
                // QUESTION, TYPE and KEY are required children of the problem element, and
                // QUESTION must contain MAIN; SUBS is read but may be missing.
                ele_question = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("QUESTION"));
                ele_type = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("TYPE"));
                ele_key = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("KEY"));
                ele_main = (XmlElement)ele_question.SelectSingleNode("MAIN");
                ele_subs = (XmlElement)ele_question.SelectSingleNode("SUBS");

                XmlDocument partitionDocument = new XmlDocument();
                // PartitionExt must be loadable XML; its root is expected to carry HELP, and for
                // option-based types DEFINECHOICES and SHAREGROUP.
                partitionDocument.LoadXml(_problemTable.Rows[i]["PartitionExt"].ToString());

                // DEFINECHOICES, when it has text, is a comma-separated list of custom option
                // labels that replaces the problem's own options.
                ele_study_node = (XmlElement)partitionDocument.DocumentElement.SelectSingleNode("DEFINECHOICES");
                // SHAREGROUP text decides whether option-based problems take their options from
                // the group instead of the problem.
                XmlElement ele_shareGrp = (XmlElement)partitionDocument.DocumentElement.SelectSingleNode("SHAREGROUP");
                // Only positive group IDs load a group; the group's Preamble is turned into
                // problem XML whose MAIN is the shared stem.
                if (_GroupID > 0)
                {
                    XmlDocument groupsDocument = new XmlDocument();
                    Nature.Model.PROBLEMGROUP mPROBLEMGROUP = PROBLEMGROUPManager.GetProblemGroup(_GroupID);
                    // An unknown group leaves all group elements null, so no shared preamble is
                    // printed and group images are not passed on.
                    if (mPROBLEMGROUP != null)
                    {
                        groupsDocument.LoadXml(PROBLEMBuilder.GetProblemXML(mPROBLEMGROUP.Preamble));
                        XmlElement questionElement = (XmlElement)groupsDocument.DocumentElement.SelectSingleNode("QUESTION");
                        groupElement_preamble = (XmlElement)questionElement.SelectSingleNode("MAIN");
                        groupElement_subs = (XmlElement)questionElement.SelectSingleNode("SUBS");
                        groupElement_imgs = (XmlElement)groupsDocument.DocumentElement.SelectSingleNode("QIMGS");
                        groupElement_equs = (XmlElement)groupsDocument.DocumentElement.SelectSingleNode("EQUS");
                    }
                }
                // Example: three rows with partitions A, A, B and the same HELP text produce
                // headings before rows 1 and 3, built from counters 1 and 2.
                if (!_stlastPartitionName.Equals(_FeaturePartitionName + partitionDocument.DocumentElement.SelectSingleNode("HELP").InnerText))
                {
                    // Heading text is the counter run through Num2Cn.ConvertToZhCN, then the
                    // partition name with its HELP text in parentheses.
                    _ProblemContent = _ProblemContent + Num2Cn.ConvertToZhCN(index.ToString()) + "、" + _FeaturePartitionName + "(" + partitionDocument.DocumentElement.SelectSingleNode("HELP").InnerText + ")<br/><br/>";
                    index++;
                }

                // Stays empty when the problem has no result entry, so the score line then shows
                // nothing after the label.
                string myScore = string.Empty;

                // The problem ID is an integer, so it is placed unquoted in the XPath and compared
                // numerically against the PID attribute of PR under the PRESULT root.
                if (!string.IsNullOrEmpty(_Result) && _ResultDocument.DocumentElement.SelectSingleNode("/PRESULT/PR[@PID=" + _ProblemID + "]") != null)
                {
                    // The same node is selected again for use; it was already known to exist.
                    XmlElement mPrEle = (XmlElement)_ResultDocument.DocumentElement.SelectSingleNode("/PRESULT/PR[@PID=" + _ProblemID + "]");
                    string _Answer_Type = mPrEle.GetAttribute("TYPE").Trim();
                    // Starting answer is the HTML-encoded text of ANSWER/MAIN, so PR must contain
                    // ANSWER with a MAIN child; the type branches below reformat it for display.
                    _StudentAnswer = WebUtility.HtmlEncode(mPrEle["ANSWER"]["MAIN"].InnerText);
                    // The result's own TYPE attribute, not the problem's TYPE element, picks the
                    // answer format. Type 2 is true/false: "0" shows ×, any other non-empty value
                    // √, and empty stays empty.
                    if (_Answer_Type == "2")
                    {
                        if(!string.IsNullOrEmpty(_StudentAnswer))
                        {
                            if (_StudentAnswer.Trim() == "0")
                            {
                                _StudentAnswer = "×<br/>";
                            }
                            else
                            {
                                _StudentAnswer = "√<br/>";
                            }
                        }
                        else{
                        _StudentAnswer ="";
                        }
                    }
                    else if (_Answer_Type.Trim() == "3")
                    {
                        // Type 3 ignores MAIN and lists each ANSWER/SUBS child, encoded, on its
                        // own line; SUBS must exist because it is enumerated directly.
                        _StudentAnswer = "<br/>";
                        foreach (XmlElement itemNode in (XmlElement)mPrEle.SelectSingleNode("ANSWER/SUBS"))
                        {
                            _StudentAnswer = _StudentAnswer + WebUtility.HtmlEncode(itemNode.InnerText) + "<br/>";
                        }
                    }
                    else if (_Answer_Type.Trim() == "4")
                    {
                        // Type 4 is a single choice stored as an option index; empty or the text
                        // "undefined" means no choice was made.
                        if (_StudentAnswer.Trim() == "" || _StudentAnswer.Trim() == "undefined")
                        {
                            _StudentAnswer = "";
                        }
                        else
                        {
                            // Index to letter by adding 65, the code of 'A': "2" becomes "C".
                            _StudentAnswer = Convert.ToString(Convert.ToChar(65 + int.Parse(_StudentAnswer))); ;
                        }

                        // Any fill-in texts under ANSWER/SUBS are appended after a comma, one per
                        // line, for example "B,<br>text<br/>".
                        XmlElement blank = (XmlElement)mPrEle.SelectSingleNode("ANSWER/SUBS");
                        if (blank != null && blank.ChildNodes.Count > 0)
                        {
                            _StudentAnswer += ",<br>";
                            foreach (XmlElement itemNode in blank)
                            {
                                _StudentAnswer = _StudentAnswer + WebUtility.HtmlEncode(itemNode.InnerText) + "<br/>";
                            }
                        }
                    }
                    else if (_Answer_Type.Trim() == "5")
                    {
                        // Type 5 stores several chosen indexes separated by commas.
                        if (string.IsNullOrEmpty(_StudentAnswer))
                        {
                            _StudentAnswer = "";
                        }
                        else
                        {
                            string _formattedAnswer = string.Empty;
                            // Example: "3,0,2" is split, parsed to 3, 0, 2, sorted to 0, 2, 3 and
                            // printed as "ACD"; sorting makes the letters appear in option order
                            // whatever order they were stored in.
                            string[] chosenIndexes = _StudentAnswer.Trim().Split(',');
                            
                            List<int> rg = new List<int>();
                            for (int j = 0; j < chosenIndexes.Length; j++)
                            {
                                rg.Add(Convert.ToInt32(chosenIndexes[j].ToString()));
                            }
                            // Sorting happens before the letter mapping; type 6 below keeps stored
                            // order instead.
                            rg.Sort();
                            foreach(int rgx in rg)
                            {
                                _formattedAnswer += ((char)(65 + rgx)).ToString();
                            }
                            _StudentAnswer = _formattedAnswer;
                        }
                        XmlElement blank = (XmlElement)mPrEle.SelectSingleNode("ANSWER/SUBS");
                        if (blank != null && blank.ChildNodes.Count > 0)
                        {
                            _StudentAnswer += ",<br>";
                            foreach (XmlElement itemNode in blank)
                            {
                                _StudentAnswer = _StudentAnswer + WebUtility.HtmlEncode(itemNode.InnerText) + "<br/>";
                            }
                        }
                    }
                    else if (_Answer_Type.Trim() == "6")
                    {
                        // Type 6 maps indexes to letters without sorting: "2,0" becomes "CA", and
                        // a single "1" becomes "B".
                        string _formattedAnswer = string.Empty;
                        if (_StudentAnswer.Contains(","))
                        {
                            string[] chosenIndexes = _StudentAnswer.Trim().Split(',');
                            for (int j = 0; j < chosenIndexes.Length; j++)
                            {
                                // int.Parse throws on any non-numeric field, so every
                                // comma-separated part must be an integer.
                                _formattedAnswer += Convert.ToString(Convert.ToChar(65 + int.Parse(chosenIndexes[j])));
                            }
                        }
                        else if (_StudentAnswer.Trim() == "")
                        {
                            _formattedAnswer = "";
                        }
                        else
                        {
                            _formattedAnswer = Convert.ToString(Convert.ToChar(65 + int.Parse(_StudentAnswer)));
                        }
                        _StudentAnswer = _formattedAnswer;
                    }
                    else if (_Answer_Type.Trim() == "7")
                    {
                        // Type 7 stores a judgement flag first, optionally followed by more
                        // comma-separated fields.
                        string _formattedAnswer = string.Empty;
                        if (_StudentAnswer.Contains(","))
                        {
                            string judgement = string.Empty;
                            if (_StudentAnswer.Trim().Split(',')[0].Trim() == "0")
                            {
                                judgement = "错";
                            }
                            else
                            {
                                judgement = "对";
                            }
                            // Example: "0,3,1" keeps ",3,1" and replaces the first field "0" with
                            // 错, giving "错,3,1"; a first field "1" gives "对,3,1".
                            _formattedAnswer = _StudentAnswer.Substring(0, _StudentAnswer.IndexOf(',')).Replace(_StudentAnswer.Trim().Split(',')[0], judgement) + _StudentAnswer.Substring(_StudentAnswer.IndexOf(','));
                        }
                        else if (isInt(_StudentAnswer))
                        {
                            if (_StudentAnswer.Trim() == "0")
                            {
                                _formattedAnswer = "错";
                            }
                            else
                            {
                                _formattedAnswer = "对";
                            }
                        }
                        else 
                        {
                            // Non-numeric text without a comma is shown as is; it is already
                            // HTML-encoded.
                            _formattedAnswer = _StudentAnswer;
                        }
                        _StudentAnswer = _formattedAnswer;
                    }
                    else if (_Answer_Type.Trim() == "8" || _Answer_Type.Trim() == "9" || _Answer_Type.Trim() == "10")
                    {
                        // Types 8, 9 and 10 show the encoded ANSWER/MAIN text; any other type,
                        // such as 1, keeps the value read above.
                        _StudentAnswer = WebUtility.HtmlEncode(mPrEle.SelectSingleNode("ANSWER/MAIN").InnerText);
                    }
                    // RESULT must exist under PR; only SCORED equal to "1" exposes the SCORE
                    // attribute.
                    if (((XmlElement)mPrEle.SelectSingleNode("./RESULT")).GetAttribute("SCORED").ToString().Trim() == "1")
                    {
                        myScore = ((XmlElement)mPrEle.SelectSingleNode("./RESULT")).GetAttribute("SCORE").ToString();
                    }
                    else
                    {
                        // Ungraded problems show 未批改 as the score; convertScore cannot parse it,
                        // so such answers are coloured red.
                        myScore = "未批改";
                    }
                }
                #endregion

                // Layout is chosen by the problem's TYPE element: 2 true/false, 3 blanks, 4 and 5
                // choice, 7 ordering, anything else a plain key.
                if (ele_type.InnerText == "2")//判断
                {

                    // The preamble prints when the group differs from the last one handled;
                    // preGroupId is updated even if the preamble is empty. With groups 5, 5, 6, 5
                    // it prints before rows 1, 3 and 4.
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            _ProblemContent = _ProblemContent + "共享题干：" + groupElement_preamble.InnerText + "<br/><br/>";
                        }
                        preGroupId = _GroupID;
                    }
                    // True/false key: "0" shows ×, anything else √, matching the student-answer
                    // format.
                    if (ele_key.InnerText == "0")
                    {
                        _KeyAnswer = "×<br/>";
                    }
                    else
                    {
                        _KeyAnswer = "√<br/>";
                    }

                    // Problem numbers are the row position plus one, so they run on across
                    // partition headings.
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent = _ProblemContent + ele_main.InnerText + "<br/>";
                    _ProblemContent += "<div style='font-weight:500;color:#1F3A87; margin-bottom:18px; font-size:13px;border:1px dashed #5E96C4;background-color:#F9F9F8;'>";
                    // convertScore returns true for a score of 0 or a non-numeric score, including
                    // empty or 未批改; those answers are red, others green.
                    if (convertScore(myScore))
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:red'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    else
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:#008100'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    // showKey hides only the standard-answer line; the student's answer is always
                    // printed.
                    if (showKey)
                    {
                         _ProblemContent = _ProblemContent + "标准答案：" + _KeyAnswer + "<br/>";
                    }
                    if (showScore)
                    {
                        _ProblemContent = _ProblemContent + "满分：" + _Mark + "  得分：" + myScore + "<br/>";

                    }
                    _ProblemContent += "</div>";
                }
                else if (ele_type.InnerText == "3")//多选
                {
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            _ProblemContent = _ProblemContent + "共享题干：" + groupElement_preamble.InnerText + "<br/><br/>";
                        }
                        preGroupId = _GroupID;
                    }

                    // Each FKEY child of KEY is one blank's expected text, joined with four
                    // non-breaking spaces.
                    foreach (XmlElement item in ele_key.SelectNodes("FKEY"))
                    {
                        _KeyAnswer += item.InnerText + "&nbsp;&nbsp;&nbsp;&nbsp;";
                    }

                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent =  _ProblemContent + ele_main.InnerText + "<br/><br/>";
                    _ProblemContent += "<div style='font-weight:500;color:#1F3A87;margin-top:-14px;margin-bottom:18px; font-size:13px;border:1px dashed #5E96C4;background-color:#F9F9F8;'>";

                    if (convertScore(myScore))
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:red'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    else
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:#008100'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    if (showKey)
                    {
                        _ProblemContent = _ProblemContent + "标准答案：" + _KeyAnswer + "<br/>";
                    }
                    if (showScore)
                    {
                        _ProblemContent = _ProblemContent + "满分：" + _Mark + "  得分：" + myScore + " <br/>";
                    }
                    _ProblemContent += "</div>";
                }
                else if (ele_type.InnerText == "4" || ele_type.InnerText == "5")//读
                {
                    if (_GroupID != preGroupId)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            _ProblemContent = _ProblemContent + "共享题干：" + groupElement_preamble.InnerText + "<br/>";
                        }
                        preGroupId = _GroupID;
                    }
                    // Choice key is comma-separated indexes: "1,3" becomes "BD"; an empty key
                    // leaves the standard answer blank.
                    if (!string.IsNullOrEmpty(ele_key.InnerText))
                    {
                        string[] _key = ele_key.InnerText.Split(',');
                        for (int j = 0; j < _key.Length; j++)
                        {
                            _KeyAnswer += ((char)(65 + Convert.ToInt32(_key[j].ToString()))).ToString();
                        }
                    }

                    string _OptionsHtml = string.Empty;

                    // Options come from DEFINECHOICES when it has text; otherwise from the group's
                    // SUBS or the problem's own SUBS, depending on SHAREGROUP.
                    if (string.IsNullOrEmpty(ele_study_node.InnerText))
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case and throws for
                        // other text, so SHAREGROUP must hold one of them here.
                        if (Convert.ToBoolean(ele_shareGrp.InnerText))
                        {
                            // Without a loaded group there are no group options, and the option
                            // list stays empty.
                            if (groupElement_subs != null)
                            {
                                foreach (XmlElement item in groupElement_subs.ChildNodes)
                                {
                                    _OptionsHtml = _OptionsHtml + Convert.ToChar(65 + order).ToString() + ":" + item.InnerText + "<br/>";
                                    order++;
                                }
                            }
                        }
                        else
                        {
                            // Options are lettered from order, which is reset to 0 per row, so
                            // each problem starts at A.
                            foreach (XmlElement item in ele_subs.ChildNodes)
                            {
                                _OptionsHtml = _OptionsHtml + Convert.ToChar(65 + order).ToString() + ":" + item.InnerText + "<br/>";
                                order++;
                            }
                        }
                            
                    }
                    else
                    {
                        // Example: DEFINECHOICES "Yes,No,Maybe" lists A:Yes, B:No, C:Maybe
                        // regardless of the problem's SUBS.
                        string[] mdsStr = ele_study_node.InnerText.Split(',');
                        for (int j = 0; j < mdsStr.Length; j++)
                        {
                             _OptionsHtml = _OptionsHtml + Convert.ToChar(65 + order).ToString() + ":" + mdsStr[j] + "<br/>";
                             order++;
                        }
                    }

                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent += ele_main.InnerText + _OptionsHtml;
                    _ProblemContent += "<div style='font-weight:500;color:#1F3A87; margin-bottom:14px; font-size:13px;border:1px dashed #5E96C4;background-color:#F9F9F8;'>";
                    if (convertScore(myScore))
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:red'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    else
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:#008100'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    if (showKey)
                    {
                        _ProblemContent = _ProblemContent + "标准答案：" + _KeyAnswer + "<br/>";
                    }
                    if (showScore){
                        _ProblemContent = _ProblemContent + "满分：" + _Mark + "  得分：" + myScore + " <br/>";
                    }
                    _ProblemContent += "</div>";
                }
                else if (ele_type.InnerText == "7")//排序
                {
                    // Same preamble rule as the other types; only the 4 and 5 branch omits the
                    // check that the group ID is above -1.
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            _ProblemContent = _ProblemContent + "共享题干：" + groupElement_preamble.InnerText + "<br/>";
                        }
                        preGroupId = _GroupID;
                    }
                    // For ordering-type problems, a key whose first field is "0" shows as 错误 and
                    // any other value as 正确.
                    _KeyAnswer = ele_key.InnerText.Split(',')[0] == "0" ? "错误" + ele_key.InnerText.Substring(ele_key.InnerText.Split(',')[0].Length) :"正确" + ele_key.InnerText.Substring(ele_key.InnerText.Split(',')[0].Length)+ "<br/>";
                    // The ordering key was already converted so its first field reads 错误 or 正确 and
                    // the rest of the key follows unchanged.
                    _ProblemContent =  _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent = _ProblemContent + ele_main.InnerText + "<br/>";
                    _ProblemContent += "<div style='font-weight:500;color:#1F3A87; margin-bottom:14px; font-size:13px;border:1px dashed #5E96C4;background-color:#F9F9F8;'>";
                    if (convertScore(myScore))
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:red'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    else
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:#008100'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                   
                    if (showKey)
                    {
                        _ProblemContent = _ProblemContent + "标准答案：" + _KeyAnswer + "<br/>";
                    }
                    
                    if (showScore)
                    {
                        _ProblemContent = _ProblemContent + "满分：" + _Mark + "  得分：" + myScore + " <br/>";
                    }
                    _ProblemContent += "</div>";
                }
                else
                {
                    // Covers type 1 and any type not handled above; the key text is shown as
                    // stored.
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            _ProblemContent = _ProblemContent + "共享题干：" + groupElement_preamble.InnerText + "<br/><br/>";
                        }
                        preGroupId = _GroupID;
                    }
                    // The key is used as raw markup, so any HTML or image references in it are
                    // kept for the image step below.
                    _KeyAnswer = ele_key.InnerText + "<br/>";
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent = _ProblemContent + ele_main.InnerText + "<br/><br/>";
                    _ProblemContent += "<div style='font-weight:500;color:#1F3A87; margin-bottom:18px; font-size:13px;border:1px dashed #5E96C4;background-color:#F9F9F8;'>";
                    if (convertScore(myScore))
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:red'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    else
                    {
                        _ProblemContent = _ProblemContent + "考生答案：" + "<span style='color:#008100'; >" + _StudentAnswer + "</span>" + "<br/>";
                    }
                    if (showKey)
                    {
                        _ProblemContent = _ProblemContent + "标准答案：" + _KeyAnswer + "<br/>";
                    }
                    if (showScore)
                    {
                        _ProblemContent = _ProblemContent + "满分：" + _Mark + "  得分：" + myScore + "<br/> ";
                    }
                    _ProblemContent += "</div>";
                }

                // Recorded after the block is built, so the next row's heading check compares
                // against this row.
                _stlastPartitionName = _FeaturePartitionName + partitionDocument.DocumentElement.SelectSingleNode("HELP").InnerText;

                // Image and equation references in the block are resolved from the problem's QIMGS
                // and EQUS and from the group's, which may be null.
                _ProblemContent = PROBLEMLoader.ProcessImageURL(_ProblemContent, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                _Content += _ProblemContent;
            }
            // Returns the title plus all problem blocks; with no rows it is only the title.
            return _Content;
        }
        #endregion

        /// <summary>
        /// Marked obsolete. Builds a JSON object with one entry per problem (text, options, student
        /// and standard answers, marks) and a gradingSheet that sums full and earned marks per
        /// partition name, plus a 总分 entry. When a stored best answer sheet outscores the given
        /// sheet, its problems and results are used instead.
        /// </summary>
        [Obsolete]
        public JsonObject ShowProblemAnswerDetails(string pPaperID, String userid, Nature.Model.Answersheet sheet)
        {
            string _PaperDetails = "";
            // The student's name, not the ID, is what the best-sheet lookup below uses, so userid
            // must resolve to cached user info.
            string _StudentName = Nature.BLL.CacheManager.GetCache_UserInfo(Convert.ToInt32( userid)).Name;
            int _PaperID = 0;
                if (!string.IsNullOrEmpty(pPaperID))
                {
                    _PaperID = Convert.ToInt32(pPaperID);
                }
            //根据试卷Id获得学生的试卷
            Nature.Model.PAPER pPaper = Nature.BLL.CacheManager.GetCache_Paper(_PaperID);
            Nature.Model.TestSetting pTestSetting = Nature.BLL.CacheManager.GetCache_TestSetting(_PaperID);
            if (pTestSetting.TestMode > 0 || pTestSetting.TestMode == -3)
            {
                _PaperDetails = Nature.BLL.TestPaperStudents.GetStudentPaperProblem(_PaperID, Convert.ToInt32(userid));
            }
            else
            {
                _PaperDetails = pPaper.Problems;
            }

            string _Result = string.Empty;
            // Unlike CreatePreviewTest, stored results are fetched only when a sheet was passed;
            // with a null sheet results come only from the best sheet.
            if (sheet != null)
            {
                _Result = sheet.Results;
                if(string.IsNullOrEmpty(_Result))
                    _Result = TestController.GetAnswerSheetResults(Convert.ToInt32(pPaperID), Convert.ToInt32(userid));
            }
            
            //取最好的一份试卷
            DataTable _bestSheet = AnswerSheetManager.GetBestAnswerSheet(Convert.ToInt32(pPaperID), _StudentName);
            // Example: given sheet score 60 and best score 75 uses the best sheet; equal scores
            // keep the given sheet.
            if (_bestSheet.Rows.Count > 0)
            {
                // A null sheet always takes the best sheet when one exists.
                if (sheet==null || Convert.ToDouble(_bestSheet.Rows[0]["Score"]) > sheet.Score)
                {
                    // The best sheet's own problem set is used only when PrivatePaper holds data;
                    // it is stored compressed and unpacked by DALUtil.UnCompress.
                    if (!DBNull.Value.Equals(_bestSheet.Rows[0]["PrivatePaper"]))
                    {
                        _PaperDetails = DALUtil.UnCompress((Byte[])(_bestSheet.Rows[0]["PrivatePaper"]));
                    }

                    // Results always come from the best sheet when it is chosen, even if its
                    // problem set was not stored.
                    _Result = _bestSheet.Rows[0]["Results"].ToString();
                }
            }
            // Rows are built from whichever problem XML was finally chosen, so problems and
            // results come from the same sheet when PrivatePaper is present.
            DataTable mTable = CreateDataTableByPaperID(_PaperDetails);
            int preGroupId = 0;
            
            XmlDocument _ResultDocument = new XmlDocument();
            // Blocks resolution of external resources while parsing the result XML.
            _ResultDocument.XmlResolver = null;
            if (!string.IsNullOrEmpty(_Result))
            {
                _ResultDocument.LoadXml(_Result);
            }
            else
            {
                // No results at all: returns an empty list with totalCount 0 and no gradingSheet
                // key.
                JsonObject data = new JsonObject();
                data.setAttribute("totalCount", 0);
                data.setAttribute("data", new JsonArray());
                return data;
            }
            
            // Keyed by partition name, so two partitions with the same name share one total.
            Dictionary<String, Double> paperFullScore = new Dictionary<string, double>();
            Dictionary<String, Double> paperScore = new Dictionary<string, double>();
            
            int _ProblemID = 0;
            int _GroupID = 0;
            int _FeaturePartitionID = 0;
            double _Mark = 0;
            String _Details = string.Empty;
            XmlDocument _ProblemDocument;
            List<JsonObject> datasjson = new List<JsonObject>();
            for (int i = 0; i < mTable.Rows.Count; i++)
            {
                XmlElement groupElement_preamble = null;
                XmlElement groupElement_subs = null;

                #region 
                XmlElement mQImgsEle = null;
                XmlElement mEqusEle = null;
                XmlElement groupElement_imgs = null;
                XmlElement groupElement_equs = null;
                XmlElement ele_question;
                XmlElement ele_type;
                XmlElement ele_study_node;
                XmlElement ele_main;
                XmlElement ele_subs;
                XmlElement ele_key;
                XmlElement ele_description;
                string _KeyAnswer = string.Empty;
                string _StudentAnswer = string.Empty;
                int order = 0;
                string source = "";
                    // Row values are converted back from the DataTable; the partition name is used
                    // for grouping the totals.
                    _ProblemID = Convert.ToInt32(mTable.Rows[i]["ProblemID"]);
                    int _ProblemIndex = Convert.ToInt32(mTable.Rows[i]["Index"]);
                    _GroupID = Convert.ToInt32(mTable.Rows[i]["ProblemGroupID"]);
                    _FeaturePartitionID = Convert.ToInt32(mTable.Rows[i]["FeaturePartitionID"]);
                    string _FeaturePartitionName = mTable.Rows[i]["FeaturePartitionName"].ToString();
                    _Mark = Convert.ToDouble(mTable.Rows[i]["Mark"]);
                    _Details = mTable.Rows[i]["Details"].ToString();
                    _ProblemDocument = new XmlDocument();
                    _ProblemDocument.LoadXml(_Details);
                    mQImgsEle = (XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("QIMGS");
                    mEqusEle = (XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("EQUS");
                    ele_question = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("QUESTION"));
                    ele_type = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("TYPE"));
                    ele_key = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("KEY"));
                    ele_description = ((XmlElement)_ProblemDocument.DocumentElement.SelectSingleNode("DESCRIPTION"));
                    ele_main = ((XmlElement)ele_question.SelectSingleNode("MAIN"));
                    ele_subs = ((XmlElement)ele_question.SelectSingleNode("SUBS"));
                XmlDocument partitionDocument = new XmlDocument();
                partitionDocument.LoadXml(mTable.Rows[i]["PartitionExt"].ToString());

                ele_study_node = (XmlElement)partitionDocument.DocumentElement.SelectSingleNode("DEFINECHOICES");
                XmlElement ele_shareGrp = (XmlElement)partitionDocument.DocumentElement.SelectSingleNode("SHAREGROUP");
                if (_GroupID > 0)
                {
                    XmlDocument groupsDocument = new XmlDocument();
                    Nature.Model.PROBLEMGROUP mPROBLEMGROUP = PROBLEMGROUPManager.GetProblemGroup(_GroupID);
                    if (mPROBLEMGROUP != null)
                    {
                        groupsDocument.LoadXml(Nature.BLL.PROBLEMBuilder.GetProblemXML(mPROBLEMGROUP.Preamble));
                        XmlElement questionElement = (XmlElement)groupsDocument.DocumentElement.SelectSingleNode("QUESTION");
                        groupElement_preamble = (XmlElement)questionElement.SelectSingleNode("MAIN");
                        groupElement_subs = (XmlElement)questionElement.SelectSingleNode("SUBS");
                        groupElement_imgs = (XmlElement)groupsDocument.DocumentElement.SelectSingleNode("QIMGS");
                        groupElement_equs = (XmlElement)groupsDocument.DocumentElement.SelectSingleNode("EQUS");
                    }
                }

                JsonArray _studentAnswers = new JsonArray();

                string myScore = string.Empty;
                if (!string.IsNullOrEmpty(_Result))
                {
                    // Both the original answer (PR) and a REVISAL entry for the same problem ID
                    // are looked up.
                    XmlNode answerResultNode = _ResultDocument.DocumentElement.SelectSingleNode("/PRESULT/PR[@PID=" + _ProblemID + "]");
                    // When a REVISAL exists it replaces the PR entry for display and scoring.
                    XmlNode reAnswerResultNode = _ResultDocument.DocumentElement.SelectSingleNode("/PRESULT/REVISAL[@PID=" + _ProblemID + "]");
                        XmlElement mPrEle = (XmlElement)answerResultNode;
                    // A revision wins even when the original PR entry is present.
                    if (reAnswerResultNode != null)
                    {
                        mPrEle = (XmlElement)reAnswerResultNode;
                    }
                    // With neither entry the answer type defaults to "1", so none of the format
                    // branches below runs.
                    string _Answer_Type = "1";
                    if (mPrEle != null)
                    {
                        _Answer_Type = mPrEle.GetAttribute("TYPE");
                    }
                    else
                    {
                        _Answer_Type = "1";
                    }
                    // No entry gives an empty answer; otherwise ANSWER/MAIN is read and
                    // HTML-encoded as in the preview.
                    _StudentAnswer = mPrEle == null ? "" : WebUtility.HtmlEncode(mPrEle["ANSWER"]["MAIN"].InnerText);
                    if (_Answer_Type == "2")
                    {
                        if (!string.IsNullOrEmpty(_StudentAnswer))
                        {
                            if (_StudentAnswer.Trim() == "0")
                            {
                                _StudentAnswer = "×<br/>";
                            }
                            else
                            {
                                _StudentAnswer = "√<br/>";
                            }
                        }
                        else
                        {
                            _StudentAnswer = "";
                        }
                    }
                    else if (_Answer_Type.Trim() == "3")
                    {
                        _StudentAnswer = "<br/>";
                        // Type 3 answers are built as in the preview, and the raw unencoded texts
                        // also go to StudentBlanks.
                        foreach (XmlElement itemNode in (XmlElement)mPrEle.SelectSingleNode("ANSWER/SUBS"))
                        {
                            _StudentAnswer = _StudentAnswer + WebUtility.HtmlEncode(itemNode.InnerText) + "<br/>";
                            // StudentBlanks lines up with StandardBlanks, which collects the FKEY
                            // texts for type 3 problems.
                            _studentAnswers.Add(itemNode.InnerText);
                        }
                    }
                    else if (_Answer_Type.Trim() == "4")
                    {
                        if (_StudentAnswer.Trim() == "" || _StudentAnswer.Trim() == "undefined")
                        {
                            _StudentAnswer = "";
                        }
                        else
                        {
                            _StudentAnswer = Convert.ToString(Convert.ToChar(65 + int.Parse(_StudentAnswer))); ;
                        }

                        XmlElement blank = (XmlElement)mPrEle.SelectSingleNode("ANSWER/SUBS");
                        if (blank != null && blank.ChildNodes.Count > 0)
                        {
                            _StudentAnswer += ",<br>";
                            foreach (XmlElement itemNode in blank)
                            {
                                _StudentAnswer = _StudentAnswer + WebUtility.HtmlEncode(itemNode.InnerText) + "<br/>";
                            }
                        }
                    }
                    else if (_Answer_Type.Trim() == "5")
                    {
                        if (string.IsNullOrEmpty(_StudentAnswer))
                        {
                            _StudentAnswer = "";
                        }
                        else
                        {
                            string _formattedAnswer = string.Empty;
                            string[] chosenIndexes = _StudentAnswer.Trim().Split(',');

                            List<int> rg = new List<int>();
                            for (int j = 0; j < chosenIndexes.Length; j++)
                            {
                                rg.Add(Convert.ToInt32(chosenIndexes[j].ToString()));
                            }
                            rg.Sort();
                            foreach (int rgx in rg)
                            {
                                _formattedAnswer += ((char)(65 + rgx)).ToString();
                            }
                            _StudentAnswer = _formattedAnswer;
                        }
                        XmlElement blank = (XmlElement)mPrEle.SelectSingleNode("ANSWER/SUBS");
                        if (blank != null && blank.ChildNodes.Count > 0)
                        {
                            _StudentAnswer += ",<br>";
                            foreach (XmlElement itemNode in blank)
                            {
                                _StudentAnswer = _StudentAnswer + WebUtility.HtmlEncode(itemNode.InnerText) + "<br/>";
                            }
                        }
                    }
                    else if (_Answer_Type.Trim() == "6")
                    {
                        string _formattedAnswer = string.Empty;
                        if (_StudentAnswer.Contains(","))
                        {
                            string[] chosenIndexes = _StudentAnswer.Trim().Split(',');
                            for (int j = 0; j < chosenIndexes.Length; j++)
                            {
                                _formattedAnswer += Convert.ToString(Convert.ToChar(65 + int.Parse(chosenIndexes[j])));
                            }
                        }
                        else if (_StudentAnswer.Trim() == "")
                        {
                            _formattedAnswer = "";
                        }
                        else
                        {
                            _formattedAnswer = Convert.ToString(Convert.ToChar(65 + int.Parse(_StudentAnswer)));
                        }
                        _StudentAnswer = _formattedAnswer;
                    }
                    else if (_Answer_Type.Trim() == "7")
                    {
                        string _formattedAnswer = string.Empty;
                        if (_StudentAnswer.Contains(","))
                        {
                            string judgement = string.Empty;
                            if (_StudentAnswer.Trim().Split(',')[0].Trim() == "0")
                            {
                                judgement = "错";
                            }
                            else
                            {
                                judgement = "对";
                            }
                            _formattedAnswer = _StudentAnswer.Substring(0, _StudentAnswer.IndexOf(',')).Replace(_StudentAnswer.Trim().Split(',')[0], judgement) + _StudentAnswer.Substring(_StudentAnswer.IndexOf(','));
                        }
                        else if (isInt(_StudentAnswer))
                        {
                            if (_StudentAnswer.Trim() == "0")
                            {
                                _formattedAnswer = "错";
                            }
                            else
                            {
                                _formattedAnswer = "对";
                            }
                        }
                        else
                        {
                            _formattedAnswer = _StudentAnswer;
                        }
                        _StudentAnswer = _formattedAnswer;
                    }
                    else if (_Answer_Type.Trim() == "8" || _Answer_Type.Trim() == "9" || _Answer_Type.Trim() == "10")
                    {
                        _StudentAnswer = WebUtility.HtmlEncode(mPrEle.SelectSingleNode("ANSWER/MAIN").InnerText);
                    }
                    // A missing entry or SCORED other than "1" shows 未批改.
                    if (mPrEle != null && ((XmlElement)mPrEle.SelectSingleNode("./RESULT")).GetAttribute("SCORED").ToString().Trim() == "1")
                    {
                        myScore = ((XmlElement)mPrEle.SelectSingleNode("./RESULT")).GetAttribute("SCORE").ToString();
                        // Every graded problem is logged at ERROR level with its ID, key,
                        // formatted answer and score.
                        Logger.Log(Logger.LEVEL.ERROR, "调试小题得分", "小题号：" + _ProblemID + ",标答:" + ele_key.InnerText + "学生：" + _StudentAnswer + ",得分：" + myScore);
                    }
                    else
                    {
                        myScore = "未批改";
                    }
                }
                #endregion
                // Per-problem output fields; they are reset for each row.
                string shareProblemMain = "";
                string _ProblemContent = "";
                source = "";
                JsonArray problemSubs = new JsonArray();
                JsonArray standardBlanks = new JsonArray();
                string studentAnswer = "";
                string standardAnswer = "";
                double fullScore = 0;
                string getScore = "";

                // Type 1: the key goes through image processing, but the student's answer does
                // not.
                if (ele_type.InnerText == "1")//问答
                {
                    _KeyAnswer = ele_key.InnerText + "<br/>";
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent += ele_main.InnerText;
                    source = ele_main.InnerText;
                    studentAnswer = _StudentAnswer;
                    // Image references in the key are resolved from the problem's and group's
                    // QIMGS and EQUS.
                    standardAnswer = PROBLEMLoader.ProcessImageURL(_KeyAnswer, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                    fullScore = _Mark;
                    getScore = myScore;
                }
                else if (ele_type.InnerText == "2")//判断
                {

                    // The shared preamble is set only on the row where the group changes; later
                    // rows of the same group send it empty.
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            shareProblemMain = groupElement_preamble.InnerText;
                        }
                        preGroupId = _GroupID;
                    }
                    if (ele_key.InnerText == "0")
                    {
                        _KeyAnswer = "×<br/>";
                    }
                    else
                    {
                        _KeyAnswer = "√<br/>";
                    }
                    
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent = _ProblemContent + ele_main.InnerText + "<br/>";
                    source = ele_main.InnerText;
                    studentAnswer = _StudentAnswer;
                    standardAnswer = _KeyAnswer;
                    fullScore = _Mark;
                    getScore = myScore;
                }
                else if (ele_type.InnerText == "3")//多选
                {
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            shareProblemMain = groupElement_preamble.InnerText;
                        }
                        preGroupId = _GroupID;
                    }
                    // Each FKEY text is added to the HTML key and to StandardBlanks, in document
                    // order.
                    foreach (XmlElement item in ele_key.SelectNodes("FKEY"))
                    {
                        _KeyAnswer = _KeyAnswer + item.InnerText + "&nbsp;&nbsp;&nbsp;&nbsp;";
                        // Raw key texts for client-side matching; the HTML-joined string goes to
                        // StandardAnswer.
                        standardBlanks.Add(item.InnerText);
                    }
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent = _ProblemContent + ele_main.InnerText + "<br/>";
                    source = ele_main.InnerText;
                    // Blank answers may reference images, so the student answer is also processed
                    // for this type.
                    studentAnswer = PROBLEMLoader.ProcessImageURL(_StudentAnswer, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                    standardAnswer = PROBLEMLoader.ProcessImageURL(_KeyAnswer, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                    fullScore = _Mark;
                    getScore = myScore;
                }
                else if (ele_type.InnerText == "4" || ele_type.InnerText == "5")//读
                {
                    if (_GroupID != preGroupId)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            shareProblemMain = groupElement_preamble.InnerText;
                        }
                        preGroupId = _GroupID;
                    }
                    if (!string.IsNullOrEmpty(ele_key.InnerText))
                    {
                        string[] _key = ele_key.InnerText.Split(',');
                        
                        for (int j = 0; j < _key.Length; j++)
                        {
                            _KeyAnswer += ((char)(65 + Convert.ToInt32(_key[j].ToString()))).ToString();
                        }
                    }

                    string _OptionsHtml = string.Empty;

                    // Same option sources as the preview; labels are "A." here instead of "A:".
                    if (string.IsNullOrEmpty(ele_study_node.InnerText))
                    {
                        if (Convert.ToBoolean(ele_shareGrp.InnerText))
                        {
                            if (groupElement_subs != null)
                            {
                                foreach (XmlElement item in groupElement_subs.ChildNodes)
                                {
                                    // Options are wrapped in paragraphs with the problemMain-color
                                    // class for ProblemMain.
                                    _OptionsHtml = _OptionsHtml + " <P class=\"problemMain-color\">" + Convert.ToChar(65 + order).ToString() + '.' + item.InnerText + "</P>";
                                    // The same labelled options go into ProbelmSubs as plain
                                    // strings.
                                    problemSubs.Add(Convert.ToChar(65 + order).ToString() + '.' + item.InnerText);
                                    order++;
                                }
                            }
                        }
                        else
                        {
                            foreach (XmlElement item in ele_subs.ChildNodes)
                            {
                                _OptionsHtml = _OptionsHtml + " <P class=\"problemMain-color\">" + Convert.ToChar(65 + order).ToString() + '.' + item.InnerText + "</P>";
                                problemSubs.Add(Convert.ToChar(65 + order).ToString() + '.' + item.InnerText);
                                order++;
                            }
                        }

                    }
                    else
                    {
                        string[] mdsStr = ele_study_node.InnerText.Split(',');
                        for (int j = 0; j < mdsStr.Length; j++)
                        {
                            _OptionsHtml = _OptionsHtml + " <P class=\"problemMain-color\">" + Convert.ToChar(65 + order).ToString() + "." + mdsStr[j] + "</P>";
                            problemSubs.Add(Convert.ToChar(65 + order).ToString() + "." + mdsStr[j]);
                            order++;
                        }
                    }

                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent += ele_main.InnerText + _OptionsHtml;
                    source = ele_main.InnerText;
                    studentAnswer = _StudentAnswer;
                    standardAnswer = _KeyAnswer;
                    fullScore = _Mark;
                    getScore = myScore;
                }
                else if (ele_type.InnerText == "7")//排序
                {
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            shareProblemMain = groupElement_preamble.InnerText;
                        }
                        preGroupId = _GroupID;
                    }
                    // First field "0" becomes 错误, anything else 正确, keeping the rest: "0,2,1"
                    // gives "错误,2,1".
                    _KeyAnswer = ele_key.InnerText.Split(',')[0] == "0" ? "错误" + ele_key.InnerText.Substring(ele_key.InnerText.Split(',')[0].Length) : "正确" + ele_key.InnerText.Substring(ele_key.InnerText.Split(',')[0].Length) + "<br/>";
                    
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent = _ProblemContent + ele_main.InnerText + "<br/>";
                    source = ele_main.InnerText;
                    studentAnswer = _StudentAnswer;
                    standardAnswer = PROBLEMLoader.ProcessImageURL(_KeyAnswer, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                    fullScore = _Mark;
                    getScore = myScore;
                }
                else
                {
                    if (_GroupID > -1 && preGroupId != _GroupID)
                    {
                        if (groupElement_preamble != null && !string.IsNullOrEmpty(groupElement_preamble.InnerText))
                        {
                            shareProblemMain = groupElement_preamble.InnerText;
                        }
                        preGroupId = _GroupID;
                    }
                    _KeyAnswer = ele_key.InnerText + "<br/>";
                   
                    _ProblemContent = _ProblemContent + Convert.ToString(i + 1) + "、 ";
                    _ProblemContent += ele_main.InnerText;
                    source = ele_main.InnerText;
                    studentAnswer = _StudentAnswer;
                    standardAnswer = PROBLEMLoader.ProcessImageURL(_KeyAnswer, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                    fullScore = _Mark;
                    getScore = myScore;
                }

                #region 图片处理
                // Image references are resolved in the numbered text; source is the bare MAIN text
                // resolved the same way.
                _ProblemContent = PROBLEMLoader.ProcessImageURL(_ProblemContent, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                source = PROBLEMLoader.ProcessImageURL(source, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                #endregion
                // Only non-empty preambles are processed, so later rows of a group keep an empty
                // ShareProblemMain.
                if (!string.IsNullOrEmpty(shareProblemMain))
                {
                    shareProblemMain = PROBLEMLoader.ProcessImageURL(shareProblemMain, mQImgsEle, mEqusEle, groupElement_imgs, groupElement_equs);
                }
                // One JSON entry per problem, in table order.
                JsonObject paramObjLst = new JsonObject();

                paramObjLst.setAttribute("partitionName", _FeaturePartitionName);
                // basicType is the problem's TYPE text parsed as an integer, so TYPE must be
                // numeric here.
                paramObjLst.setAttribute("basicType", Convert.ToInt32(ele_type.InnerText));
                paramObjLst.setAttribute("ProblemMain", _ProblemContent);
                paramObjLst.setAttribute("ProblemMain2", source);
                // The arrays are stored as their string form, not as nested JSON arrays.
                paramObjLst.setAttribute("ProbelmSubs", problemSubs.ToString());
                paramObjLst.setAttribute("StandardBlanks", standardBlanks.ToString());
                paramObjLst.setAttribute("StudentBlanks", _studentAnswers.ToString());
                paramObjLst.setAttribute("ShareProblemMain", shareProblemMain);
                paramObjLst.setAttribute("StudentAnswer", studentAnswer);
                paramObjLst.setAttribute("StandardAnswer", standardAnswer);
                paramObjLst.setAttribute("FullScore", fullScore);
                paramObjLst.setAttribute("GetScore", getScore);
                // DESCRIPTION is optional; a missing element becomes an empty string.
                paramObjLst.setAttribute("Description", ele_description == null ? "" : (ele_description.InnerText));
                datasjson.Add(paramObjLst);

                // Adds this problem's marks to its partition's totals. Example: two problems in
                // partition X worth 5 each, scored "3" and 未批改, give full 10 and earned 3.
                try
                {
                    // First problem of a partition creates the entry; later ones add to it.
                    if (!paperFullScore.ContainsKey(_FeaturePartitionName))
                    {
                        paperFullScore.Add(_FeaturePartitionName, Convert.ToDouble(fullScore));
                    }
                    else
                    {
                        double _score = Convert.ToDouble(paperFullScore[_FeaturePartitionName]);
                        _score += Convert.ToDouble(fullScore);
                        paperFullScore[_FeaturePartitionName] = _score;
                    }

                    // Ungraded problems count as 0 earned marks.
                    getScore = "未批改".Equals(getScore) ? "0" : myScore;
                    if (!paperScore.ContainsKey(_FeaturePartitionName))
                    {
                        paperScore.Add(_FeaturePartitionName, Convert.ToDouble(getScore));
                    }
                    else
                    {
                        double _score = Convert.ToDouble(paperScore[_FeaturePartitionName]);
                        _score += Convert.ToDouble(getScore);
                        paperScore[_FeaturePartitionName] = _score;
                    }
                }
                catch (Exception)
                {
                    // A score that will not parse, such as an empty SCORE attribute, is logged,
                    // and the problem adds nothing to the earned total.
                    Logger.Log(Logger.LEVEL.ERROR, "exam-after.answerPreview", "GetScore:" + getScore);
                    // Ensures the partition has an earned-score entry so the gradingSheet lookup
                    // below finds it.
                    if (!paperScore.ContainsKey(_FeaturePartitionName))
                    {
                        paperScore.Add(_FeaturePartitionName, 0);
                    }
                }
            }

            // totalCount is the number of problem entries in data.
            JsonObject mainJson = new JsonObject();
            mainJson.setAttribute("totalCount", datasjson.Count);
            mainJson.setAttribute("data", datasjson.ToArray());

            List<JsonObject> gradingSheets = new List<JsonObject>();
            double pScore = 0;
            // One gradingSheet entry per partition name, in the dictionary's enumeration order;
            // every key here also exists in paperScore.
            foreach (KeyValuePair<String, Double> item in paperFullScore)
            {
                JsonObject partitionJson = new JsonObject();
                partitionJson.setAttribute("partitionName", item.Key);
                partitionJson.setAttribute("fullScore", item.Value);
                // Earned marks per partition are summed into pScore for the total line.
                partitionJson.setAttribute("getScore", paperScore[item.Key]);
                gradingSheets.Add(partitionJson);
                pScore += paperScore[item.Key];
            }

            // The 总分 line is appended after the partitions.
            JsonObject subJson = new JsonObject();
            subJson.setAttribute("partitionName", "总分");
            // The total's full score is the paper's TotalScore, not the sum of partition marks, so
            // the two can differ.
            subJson.setAttribute("fullScore", pPaper.TotalScore);
            subJson.setAttribute("getScore", pScore);
            gradingSheets.Add(subJson);

            mainJson.setAttribute("gradingSheet", gradingSheets.ToArray());

            return mainJson;

        }

        /// <summary>
        /// True when int.Parse succeeds: "12" and " 7 " are true, "" and "a" are false, and values
        /// beyond the int range throw and return false.
        /// </summary>
        bool isInt(string num)
        {
            try
            {
                // The parsed value is discarded; only success matters.
                int.Parse(num);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when the score is 0 or cannot be parsed, and false for any other number.
        /// The preview uses it to colour answers red. Example: "0" true, "未批改" true, "" true, "2.5"
        /// false.
        /// </summary>
        bool convertScore(string score)
        {
            try
            {
                // float.Parse uses the current culture, so the decimal separator must match it.
                if (float.Parse(score) == 0)
                {
                    return true;
                }
            }
            catch
            {
                // Null, empty and 未批改 scores all land here.
                return true;
            }
            return false;
        }

    }
}
