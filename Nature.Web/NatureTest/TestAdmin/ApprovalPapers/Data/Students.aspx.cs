/*
 * Serves the AJAX requests of a teacher's marking page for one paper. Page_Load reads the posted
 * "action" field and hands off to one handler, and each handler writes its own JSON-like text or
 * file to the response. GetStudentsByPaperID builds the student list; on the first page (start 0)
 * it refreshes the answer sheets and caches the filter parameters, the result table and the
 * ordered student IDs in Session. GetUserInfo, the score export and later pages read those Session
 * entries back, so that first-page request must come first in a session. GetStudentAnswsheet and
 * GetViewScorePaper join the paper's problem XML with a student's answer-sheet XML, turn stored
 * option indexes into letters or marks, and render HTML for each question. The remaining helpers
 * flatten table markup, rewrite media URLs, write base64 attachments under ~/Temp, parse tag
 * attributes and copy the best historical answer sheets back into the live tables.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data.Common;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Export;
using Nature.Common.Json;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Model.Test;

public partial class NatureTest_TestAdmin_ApprovalPapers_Data_Students : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Runs on every request, and what it writes depends only on the posted "action" value; an
    /// unknown or missing action writes nothing at all.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // When the timeout check fails, the method returns before any handler runs, so the
            // response body stays empty and the client gets no success flag.
            if (!CheckUser.checkUserTimeOut())
            {
                return;
            }

            // Each branch below matches the action text exactly and case-sensitively; for example
            // "loadStudentList" with a lower-case first letter matches no branch.
            string action = Request.Form["action"];

            if (action == "getStudentsByPaperID")
            {
                // Unlike the other handlers, this one returns its JsonObject, and the write
                // happens here.
                JsonObject json = GetStudentsByPaperID();
                Response.Write(json);
            }
            else if (action == "getPaperProblems")
            {
                //后台进行数据整合：
                //1、恢复成绩：如果部分学生的成绩丢失，则从历史成绩表里面恢复该成绩（选择考试启动时间评分为最高分的那一次成绩）
                int paperID = Convert.ToInt32(Request.Form["paperID"]);

                // Recovery runs before GetStudentAnswsheet, so whatever RecoverExamData writes for
                // this paper is already in place when the student's answer sheet is read.
                DateRecover dr = new DateRecover();
                dr.RecoverExamData(paperID);
                GetStudentAnswsheet();
            }
            else if (action == "checkSinglePaper")
            {
                int paperID = Convert.ToInt32(Request.Form["paperID"]);

                //首先判断是否是单卷分科模式 如果是单卷分科模式而且是传统考试
                TestSetting testSetting = TestSettingManager.GetTestSetting(paperID);
                // A missing setting, or TestMode 0 or -1, counts as single-paper mode; any other
                // mode, such as 2, gives single:false. The same two mode values make
                // GetStudentAnswsheet use the shared paper XML, while other modes load each
                // student's own problem XML.
                if (null != testSetting && (testSetting.TestMode != 0 && testSetting.TestMode != -1))
                {
                    // The reply is a literal with unquoted keys, so the client has to parse it
                    // leniently rather than as strict JSON.
                    Response.Write("{success:true,single:false}");
                }
                else
                {
                    Response.Write("{success:true,single:true}");
                }
            }
            else if (action == "exportStudentScore")
            {
                GetStudentscoreExport();
            }
            else if (action == "getUserInfo")
            {
                GetUserInfo();
            }
            else if (action == "viewStudentSourcePaper")
            {
                GetViewScorePaper();
            }
            else if (action == "LoadStudentPaper")
            {
                LoadStudentPaper();
            }
            else if (action == "LoadStudentList")
            {
                LoadStudentList();
            }
        }

        catch (Exception ex)
        {
            // Any exception thrown by a handler ends up here. The custom "Error" header lets the
            // client tell a failure from a normal body, the message and stack trace are logged,
            // and the message text is written out. Anything a handler wrote before throwing stays
            // in the response ahead of that text.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.DEBUG, "Students.aspx", ex.Message + '\n' + ex.StackTrace);

            Response.Write("错误信息：" + ex.Message);
        }
    }
    private void LoadStudentList()
    {
        if (Session["AnswerSheetDataTable"] != null)
        {
            DataTable dtAnswerSheet = Session["AnswerSheetDataTable"] as DataTable;
        }

        Response.Write("{success:true}");
    }

    /// <summary>
    /// Returns one JSON record per non-group question of a student's paper, in question order. Each
    /// record combines the cached problem data with the student's answer XML, and the answer,
    /// score, scored flag and comments come from PaperPreviewManager.GetAnswerCacheFromXmlNode.
    /// </summary>
    private void LoadStudentPaper()
    {
        int teacherUserID = LoginChecker.GetUserID();

        int studentUserID = Convert.ToInt32(Request.Form["userID"]);
        int paperID = Convert.ToInt32(Request.Form["paperID"]);

        TestSetting testSetting = CacheManager.GetCache_TestSetting(paperID);
        Nature.Model.USERINFO student = CacheManager.GetCache_UserInfo(studentUserID);
        string studentAnswerPaperXML = string.Empty;

        // Answer sheets are looked up by the student's login name, not by user ID, so the cached
        // user record must resolve first.
        Answersheet answersheet = AnswerSheetManager.GetAnswerSheet(paperID, student.Name);

        // An empty Results field falls back to TestController.GetAnswerSheetResults. Either way
        // the text must be well-formed XML, or LoadXml throws and Page_Load reports the error.
        if (string.IsNullOrEmpty(answersheet.Results))
        {
            studentAnswerPaperXML = TestController.GetAnswerSheetResults(paperID, studentUserID);
        }
        else
        {
            studentAnswerPaperXML = answersheet.Results;
        }

        XmlDocument xmlStudentAnswerPaperXML = new XmlDocument();
        xmlStudentAnswerPaperXML.LoadXml(studentAnswerPaperXML);

        //添加页面可编辑的内容
        Dictionary<int, ProblemCache> dictPaperProblems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);

        // Maps each question's Index to its ProblemID. Group entries are left out because they are
        // headers, not answerable questions, and a repeated Index makes Add throw.
        Dictionary<int, int> dictQuestionOrder = new Dictionary<int, int>();

        foreach (ProblemCache p in dictPaperProblems.Values)
        {
            if (!p.IsGroup)
            {
                dictQuestionOrder.Add(p.Index, p.ProblemID);
            }
        }

        List<JsonObject> listJsonResults = new List<JsonObject>();

        // Walks indexes 1..Count, so the non-group Index values must be exactly 1 to N with no
        // gaps. With indexes 1, 2 and 4, for example, the loop asks for 3 and throws
        // KeyNotFoundException.
        for (int i = 0; i < dictQuestionOrder.Count; i++)
        {
            ProblemCache probem = dictPaperProblems[dictQuestionOrder[i + 1]];

            // The XPath picks the PR element whose PID equals this problem's ID. An answer XML
            // without that PR yields a null node here, and that null is passed on to
            // GetAnswerCacheFromXmlNode.
            XmlNode xmlAnswerProblemNode = xmlStudentAnswerPaperXML.DocumentElement.SelectSingleNode("/PRESULT/PR[@PID=" + probem.ProblemID + "]");

            JsonObject jsonProblem = new JsonObject();

            jsonProblem.setAttribute("problemid", (double)probem.ProblemID);
            jsonProblem.setAttribute("index", (double)probem.Index);
            jsonProblem.setAttribute("mark", Convert.ToDouble(probem.Mark));
            jsonProblem.setAttribute("partitionID", (double)probem.PartitionID);
            jsonProblem.setAttribute("partitionName", probem.PartitionName);
            jsonProblem.setAttribute("main", probem.Main);

            // Group headers live in the same dictionary under the negated group ID, so a question
            // in group 5 reads its shared stem from key -5.
            if (probem.GroupID > 0)
            {
                string strGroupMain = dictPaperProblems[-1 * probem.GroupID].Main;
                jsonProblem.setAttribute("groupMain", strGroupMain);
            }

            JsonArray arraySubs = new JsonArray();
            foreach (string strSub in probem.Subs)
            {
                arraySubs.Add(strSub);
            }
            // The subs attribute is left out when the problem has no sub-items, so the client must
            // treat it as optional.
            if (arraySubs.Count > 0)
            {
                jsonProblem.setAttribute("subs", arraySubs);
            }

            jsonProblem.setAttribute("key", PaperPreviewManager.GetKeyView(probem, ""));
            jsonProblem.setAttribute("description", "");
            jsonProblem.setAttribute("scorepoints", probem.ScorePoints);



            // The student's answer, score, scored flag and marker comments all come from this one
            // AnswerCache, built from the PR node and the student ID.
            AnswerCache ac = PaperPreviewManager.GetAnswerCacheFromXmlNode(studentUserID, xmlAnswerProblemNode);
            jsonProblem.setAttribute("answer", ac.Value);
            jsonProblem.setAttribute("score", ac.Score);

            // Questions of the three machine-marked types are sent as not editable; every other
            // type can be scored by hand on the page.
            bool blEditable = !(probem.Type == (int)QuestionType.TrueOrFalse
                            || probem.Type == (int)QuestionType.MultipleChoice
                            || probem.Type == (int)QuestionType.MultipleCorrection);

            jsonProblem.setAttribute("editable", blEditable);
            jsonProblem.setAttribute("scored", (double)ac.Scored);
            string comments = string.Empty;

            jsonProblem.setAttribute("comments", ac.Comments);

            listJsonResults.Add(jsonProblem);
        }


        //添加总分
        JsonObject jo = new JsonObject();
        jo.setAttribute("success", true);
        jo.setAttribute("data", listJsonResults.ToArray());
        // ClearContent discards anything buffered earlier in this request, so the body holds only
        // this JSON.
        Response.ClearContent();

        Response.Charset = "utf-8";
        Response.Write(jo.ToString());

        JsonObject reparsed = (JsonObject)JsonTextParser.ParseText(jo.ToString());
    }

    /// <summary>
    /// Builds one HTML string that shows, question by question, the student's answer next to the
    /// standard answer and the mark, with a partition heading wherever the partition changes; the
    /// result is sent as paperList. The paper XML supplies keys, marks and partitions, and the
    /// answer sheet supplies the answers and their order.
    /// </summary>
    private void GetViewScorePaper()
    {
        int studentUserID = Convert.ToInt32(Request.Form["userID"]);
        int paperID = Convert.ToInt32(Request.Form["paperID"]);

        //获取一套试卷中的所有问题的答案


        Dictionary<int, string> dictProblemAnswer = new Dictionary<int, string>();
        // The answer and score maps are keyed by problem ID and the partition map by partition ID,
        // all filled in one pass over the paper XML. The answer loop indexes them directly, so an
        // answered problem that is missing from the paper makes the lookup throw.
        Dictionary<int, string> dictProblemScore = new Dictionary<int, string>();
        Dictionary<int, string> dictProblemPartitions = new Dictionary<int, string>();

        XmlDocument xmlPaper = new XmlDocument();
        string strPaper = PaperManager.GetPaper(paperID).Problems;
        xmlPaper.LoadXml(strPaper);

        XmlNode node = xmlPaper.DocumentElement.SelectSingleNode("//PROBLEMS");
        int featurepartitionid = -1;

        // Option indexes are stored from zero, so adding the code of 'A' turns them into letters:
        // 0 becomes A and 2 becomes C.
        int iA = (int)'A';

        foreach (XmlNode nodeProblem in node.ChildNodes)
        {
            XmlElement xmlProblem = nodeProblem as XmlElement;
            //判断题型，是否选择题
            string strType = Convert.ToString((nodeProblem.SelectSingleNode("./TYPE") as XmlElement).InnerText);
            string strKey = xmlProblem.SelectSingleNode("./KEY").InnerText;
            int intKey = Convert.ToInt32(xmlProblem.GetAttribute("ID"));
            string score = xmlProblem.GetAttribute("MARK").ToString();

            //获取特征分区编号
            if (string.IsNullOrEmpty((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionID").ToString()))
            {
                // When the problem's EXT element has no FeaturePartitionID, the partition is
                // looked up from the problem ID; otherwise the attribute value is parsed.
                featurepartitionid = Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(int.Parse(nodeProblem.Attributes["ID"].Value)).FeaturepartitionID;


            }
            else
            {
                featurepartitionid = Convert.ToInt32((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionID"));

            }

            // Each partition's name is fetched once and kept by ID, so a paper of twenty problems
            // in three partitions makes three name lookups.
            if (!dictProblemPartitions.ContainsKey(featurepartitionid))
            {
                string name = Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitons(featurepartitionid).Name;
                dictProblemPartitions.Add(featurepartitionid, name);
            }


            // Converts the stored key into the text a teacher reads. A true/false key becomes ×
            // for "0" and √ for any other value, and choice keys become letters.
            if (strType.Trim() == Convert.ToString((int)QuestionType.TrueOrFalse))
            {
                if (strKey.Trim() == "0")
                {
                    strKey = "×";
                }
                else
                {
                    strKey = "√";
                }
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.MultipleChoice))
            {
                strKey = Convert.ToString(Convert.ToChar(iA + int.Parse(strKey)));
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.MultipleCorrection))
            {
                // Multi-select keys are comma lists of zero-based indexes. Empty pieces are
                // skipped, so "0,2," becomes "AC".
                string strKeyString = string.Empty;
                string[] strKeys = strKey.Trim().Split(',');
                for (int m = 0; m < strKeys.Length; m++)
                {
                    if (!string.IsNullOrEmpty(strKeys[m]))
                    {
                        strKeyString += Convert.ToString(Convert.ToChar(iA + int.Parse(strKeys[m])));
                    }
                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.FillBlank))
            {
                // Fill-blank keys use the same index-to-letter mapping but without the empty-piece
                // check, so every comma-separated piece must parse as an integer.
                string strKeyString = string.Empty;

                if (strKey.Contains(","))
                {
                    string[] strKeys = strKey.Trim().Split(',');
                    for (int m = 0; m < strKeys.Length; m++)
                    {
                        strKeyString += Convert.ToString(Convert.ToChar(iA + int.Parse(strKeys[m])));
                    }
                }
                else
                {
                    strKeyString = Convert.ToString(Convert.ToChar(iA + int.Parse(strKey)));
                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.ImageOption))
            {
                string strKeyString = string.Empty;

                // For image-option keys with a comma, only the first piece is translated: "0"
                // becomes 错, any other value becomes 对, and the rest is kept, so "1,pic" becomes
                // "对,pic". An empty first piece leaves the key unchanged.
                if (strKey.Contains(","))
                {
                    string standardValue = string.Empty;
                    if (strKey.Trim().Split(',')[0].Trim() == "0")
                    {
                        standardValue = "错";
                    }
                    else
                    {
                        standardValue = "对";
                    }

                    if (strKey.Trim().Split(',')[0].Trim() == "")
                    {
                        strKeyString = strKey;
                    }
                    else
                    {
                        strKeyString = strKey.Substring(0, strKey.IndexOf(',')).Replace(strKey.Trim().Split(',')[0], standardValue) + strKey.Substring(strKey.IndexOf(','));
                    }

                }
                else
                {
                    // Without a comma, an integer key is shown as 错 for zero and 对 otherwise, and
                    // any other text passes through as written.
                    if (isInt(strKey))
                    {
                        if (strKey.Trim() == "0")
                        {
                            strKeyString = "错";
                        }
                        else
                        {
                            strKeyString = "对";
                        }
                    }
                    else
                    {
                        strKeyString = strKey;
                    }

                }
                strKey = strKeyString;
            }
            // Add throws if the paper lists the same problem ID twice.
            dictProblemAnswer.Add(intKey, strKey);
            dictProblemScore.Add(intKey, score);
        }

        string strProblemList = string.Empty;


        // The answer sheet is fetched by the student's login name. When there is none, the whole
        // list is replaced by a no-record message.
        Nature.Model.Answersheet answer = PaperAnalyseManager.GetAnswer(paperID, USERManager.GetUserById(studentUserID).Name);
        string partitionName = string.Empty;
        string preName = string.Empty; //前言

        if (null != answer)
        {
            string strResults = answer.Results;

            XmlDocument xmlResults = new XmlDocument();
            xmlResults.LoadXml(strResults);

            // PRESULT's child nodes are the per-question answers in answer-sheet order, and that
            // order sets the numbering shown to the teacher.
            XmlNode resultNode = xmlResults.DocumentElement.SelectSingleNode("//PRESULT");

            string strResultText = resultNode.InnerText;


            int smallNum = 1; //小题序号 子问题小题自动累加 子问题小题是1.a，1.b
            int group = 1;    //组题小题序号
            foreach (XmlNode p in resultNode.ChildNodes)
            {

                // Only the first Count-1 child nodes are rendered. smallNum starts at 1 and rises
                // only after a question is written, so with five PR children the loop renders four
                // and skips the last.
                if (smallNum < resultNode.ChildNodes.Count)
                {

                    XmlElement problemElem = p as XmlElement;

                    string type = problemElem.GetAttribute("TYPE").Trim();

                    //学生答案   
                    string strAnswerValue = problemElem.InnerText;
                    // Student answers are translated the same way as the keys, except that empty
                    // answers stay empty and true/false marks carry a trailing line break.
                    if (type == Convert.ToString((int)QuestionType.TrueOrFalse))
                    {

                        if (!string.IsNullOrEmpty(strAnswerValue))
                        {
                            if (strAnswerValue.Trim() == "0")
                            {
                                strAnswerValue = "×<br/>";
                            }
                            else
                            {
                                strAnswerValue = "√<br/>";
                            }
                        }
                        else
                        {
                            strAnswerValue = "";
                        }



                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.MultipleChoice))
                    {
                        if (strAnswerValue.Trim() == "")
                        {
                            strAnswerValue = "";
                        }
                        else
                        {
                            strAnswerValue = Convert.ToString(Convert.ToChar(iA + int.Parse(strAnswerValue)));
                        }
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.MultipleCorrection))
                    {
                        if (!string.IsNullOrEmpty(strAnswerValue))
                        {
                            string strKeyString = string.Empty;
                            string[] strKeys = strAnswerValue.Trim().Split(',');

                            for (int m = 0; m < strKeys.Length; m++)
                            {
                                if (!string.IsNullOrEmpty(strKeys[m]))
                                {
                                    strKeyString += Convert.ToString(Convert.ToChar(iA + int.Parse(strKeys[m])));
                                }
                            }

                            strAnswerValue = strKeyString;

                        }
                        else
                        {
                            strAnswerValue = "";
                        }
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.FillBlank))
                    {
                        string strKeyString = string.Empty;

                        if (strAnswerValue.Contains(","))
                        {
                            string[] strKeys = strAnswerValue.Trim().Split(',');

                            for (int m = 0; m < strKeys.Length; m++)
                            {
                                strKeyString += Convert.ToString(Convert.ToChar(iA + int.Parse(strKeys[m])));
                            }
                        }
                        else
                        {
                            if (strAnswerValue.Trim() == "")
                            {
                                strKeyString = "";
                            }
                            else
                            {
                                strKeyString = Convert.ToString(Convert.ToChar(iA + int.Parse(strAnswerValue)));
                            }
                        }

                        strAnswerValue = strKeyString;
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.ImageOption))
                    {
                        string strKeyString = string.Empty;

                        if (strAnswerValue.Contains(","))
                        {
                            string standardValue = string.Empty;
                            if (strAnswerValue.Trim().Split(',')[0].Trim() == "0")
                            {
                                standardValue = "错";
                            }
                            else
                            {
                                standardValue = "对";
                            }

                            strKeyString = strAnswerValue.Substring(0, strAnswerValue.IndexOf(',')).Replace(strAnswerValue.Trim().Split(',')[0], standardValue) + strAnswerValue.Substring(strAnswerValue.IndexOf(','));

                        }
                        else
                        {
                            if (isInt(strAnswerValue))
                            {
                                if (strAnswerValue.Trim() == "0")
                                {
                                    strKeyString = "错";
                                }
                                else
                                {
                                    strKeyString = "对";
                                }
                            }
                            else
                            {
                                strKeyString = strAnswerValue;
                            }

                        }
                        strAnswerValue = strKeyString;
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.ReadComplete)
                             || type.Trim() == Convert.ToString((int)QuestionType.CompletionOfTheProgram))
                    {
                        // For these two types the displayed answer is the MAIN text inside ANSWER,
                        // not the whole element text.
                        strAnswerValue = problemElem.SelectSingleNode("ANSWER/MAIN").InnerText;
                    }

                    //获得小问题所属的特征分区和大题的名称
                    int problemID = Convert.ToInt32(problemElem.GetAttribute("PID"));

                    // A problem whose Problemgroupid is above zero belongs to a group, and that
                    // group's preamble is rendered through PROBLEMLoader.
                    Nature.Model.PROBLEM problems = PROBLEMManager.GetProblem(problemID);

                    string preProblem = string.Empty;

                    if (null != problems && (problems.Problemgroupid > 0))
                    {
                        string preamble = PROBLEMGROUPManager.GetProblemGroup(problems.Problemgroupid).Preamble;
                        preProblem = PROBLEMLoader.GetGroupExamPreview(preamble);
                        // group starts at 1 and drops by one for each grouped question. The first
                        // grouped question brings it to 0 and still shows the preamble; the second
                        // brings it to -1, and from then on no preamble is shown.
                        group--;
                    }

                    string pre = string.Empty;
                    if (!string.IsNullOrEmpty(preProblem) && group > -1)
                    {
                        pre = preProblem + "<br />";
                    }

                    //题目  本文件PROBLEM表中的题目
                    string titleProblem = PROBLEMLoader.GetProblemHtmlOutLine(problemID);

                    //标准答案
                    string standardValue1 = dictProblemAnswer[problemID];

                    //分值
                    string scoreValue = dictProblemScore[problemID];

                    int featurepartitionid1 = 0;


                    // The paper XML is searched again for this problem to read its cautions text
                    // and its partition; both need an EXT element with a HELP child.
                    XmlElement problemNode = xmlPaper.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + problemID + "]") as XmlElement;

                    string strcautions = problemNode["EXT"].SelectSingleNode("HELP").InnerText;  //注意事项

                    string strFeaturePartitionID1 = problemNode["EXT"].GetAttribute("FeaturePartitionID");
                    featurepartitionid1 = string.IsNullOrEmpty(strFeaturePartitionID1) ? Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(problemID).FeaturepartitionID : Convert.ToInt32(strFeaturePartitionID1);  //特征分区


                    // A heading with the partition name and cautions is emitted only when the
                    // partition differs from the previous question's, so consecutive questions of
                    // one partition share one heading.
                    if (dictProblemPartitions[featurepartitionid1] != partitionName)
                    {
                        partitionName = dictProblemPartitions[featurepartitionid1];
                        preName = "【题型】<b> " + dictProblemPartitions[featurepartitionid1] + " " + strcautions + "</b><br />";

                    }
                    else if (dictProblemPartitions[featurepartitionid1] == partitionName)
                    {
                        preName = string.Empty;
                    }

                    // When the partition ID equals one of these QuestionType values, an empty
                    // answer is shown as 没有作答 in red, and an answer whose trimmed text differs
                    // from the trimmed key is wrapped in red. Other answers are left as they are.
                    if (featurepartitionid1 == (int)QuestionType.MultipleChoice
                        || featurepartitionid1 == (int)QuestionType.MultipleCorrection
                        || featurepartitionid1 == (int)QuestionType.FillBlank
                        || featurepartitionid1 == (int)QuestionType.ImageOption
                        || featurepartitionid1 == (int)QuestionType.ReadComplete
                        || featurepartitionid1 == (int)QuestionType.CompletionOfTheProgram)
                    {
                        if (string.IsNullOrEmpty(strAnswerValue))
                        {
                            strAnswerValue = "<div style='color:#B13009;'>没有作答</div>";
                        }
                        else if (strAnswerValue.Trim() != standardValue1.Trim())
                        {
                            strAnswerValue = "<div style='color:#B13009;'>" + strAnswerValue + "</div>";
                        }
                    }

                    // Each question becomes one div holding, in order: the heading if any, the
                    // group preamble if any, the number, the problem outline, the mark, the
                    // student's answer and the standard answer.
                    strProblemList += "<div style=\"margin:10px 0 0 0;\" id=\"_Cautions\">" + preName + "" + pre + smallNum + "、" + titleProblem + "&nbsp;&nbsp;(" + scoreValue + "分)<br />【考生答案】<br />" + strAnswerValue + "<br />【标准答案】<br />&nbsp;" + standardValue1 + "</div><br />";

                    smallNum++;
                }

            }
        }
        else
        {
            strProblemList = "该考生暂无答题记录";
        }

        JsonObject jo = new JsonObject();
        jo.setAttribute("success", true);
        jo.setAttribute("paperList", strProblemList);
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// Works as a two-step exchange. A normal request builds the Excel file and sets
    /// Session["flag"] to "true", and a "requestLoadInfo" request polls that flag.
    /// </summary>
    private void GetStudentscoreExport()
    {
        string type = Request.Form["type"];
        if (type == "requestLoadInfo")
        {
            try
            {
                // The flag is removed once it has been reported as true, so each finished export
                // is announced once. When no flag exists, ToString throws on null and the catch
                // answers {flag:false}; a poll sent before the export finishes gets the same
                // answer.
                Response.Write("{flag:" + Session["flag"].ToString() + "}");
                if (Session["flag"].ToString() == "true")
                {
                    Session.Remove("flag");
                }
            }
            catch (Exception er)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "Students.GetStudentscoreExport", er.Message + er.StackTrace);
                Response.Write("{flag:false}");
            }
        }
        else
        {
            int paperid = Convert.ToInt32(Request.Form["paperID"]);
            // The filters saved by the first-page student-list request are reused, so the export
            // matches the list the teacher saw; before that request, this Session entry is null.
            Dictionary<string, string> parameters = (Dictionary<string, string>)Session["AnswerSheetDicParam"];
            DataTable dtAnswer = null;
            int loginUserID = Convert.ToInt32(Session["LoginUserID"]);
            string fileName = string.Empty;
            // When IsAllStudents returns -1, -1 is passed to the query; any other value passes 0.
            // In GetStudentListByMarkTeacherUserID the same -1 selects all students instead of
            // only the assigned ones.
            int isTeacher = BatcVolumeSetManager.IsAllStudents(loginUserID, paperid);
            int getTotalCount = 0;
            if (isTeacher == -1)
            {
                dtAnswer = AnswerSheetManager.GetStudentAnswerInfo(paperid, 0, 0, parameters, loginUserID,-1, out getTotalCount);
            }
            else
            {
                dtAnswer = AnswerSheetManager.GetStudentAnswerInfo(paperid, 0, 0, parameters, loginUserID,0, out getTotalCount);
            }

            ExcelBuilder excel = new ExcelBuilder();
            excel.InsertSheet("成绩单");
            excel.InsertRow("登录名", "姓名", "学号", "得分", "批改状态");

            // Each row holds the login name, real name, student code, score and a mark for the
            // scored flag. A DBNull score or scored value makes Convert throw.
            foreach (DataRow dr in dtAnswer.Rows)
            {
                excel.InsertRow(
                dr["name"].ToString(),
                dr["truename"].ToString(),
                dr["usercode"].ToString(),
                Convert.ToDouble(dr["score"]),
                Convert.ToBoolean(dr["scored"]) ? "√" : "×"
                );
            }

            // The file is saved under ~/Temp, named from the paper name passed through
            // FilterFileName plus a fixed suffix. The flag is set only after SaveAs returns, so a
            // failure leaves the poll answering false.
            excel.SaveAs(Server.MapPath("~/Temp"), ExportUtil.FilterFileName(PaperManager.GetPaper(paperid, false).Name) + "_成绩单.xls", true);
            Session["flag"] = "true";
        }
    }

    /// <summary>
    /// Returns the header data for marking one student: display names, position in the cached list,
    /// previous and next student IDs, exam arrangement and marked state.
    /// </summary>
    private void GetUserInfo()
    {
        int curUserID = Convert.ToInt32(Request.Form["curUserID"]);
        int paperID = Convert.ToInt32(Request.Form["paperID"]);

        // The ID list comes from Session and is filled only by a first-page GetStudentsByPaperID
        // call. Without it, IndexOf throws a NullReferenceException that Page_Load reports.
        List<int> studentids = (Session["AnswerSheetStudentids"] as List<int>);

        int preUserID = 0;
        int nextUserID = 0;
        int curindex = 0;
        #region 获取当前学生位置
        string position = "1/1";
        // A student who is not in the list gives index -1. The position then reads "0/N", the
        // previous ID stays 0, and the next ID becomes the first student's.
        curindex = studentids.IndexOf(curUserID);
        position = (curindex + 1) + "/" + studentids.Count;
        #endregion

        #region 获取上一个和下一个学生的ID
        // Zero stands for no neighbour: the first student gets preUserID 0 and the last one gets
        // nextUserID 0.
        if (curindex - 1 >= 0 && studentids.Count > 1)
        {
            preUserID = studentids[curindex - 1];
        }
        if (curindex + 1 < studentids.Count)
        {
            nextUserID = studentids[curindex + 1];
        }
        #endregion



        DataTable dt = (DataTable)Session["AnswerSheetDataTable"];
        // The filter uses the numeric ID directly. The arrangement fields are filled only when
        // exactly one row matches; otherwise they stay 0 and empty.
        DataRow[] rs = dt.Select("studentUserID=" + curUserID);
        int arrangeID = 0;
        string arrangeName = string.Empty;
        if (rs.Length == 1)
        {
            arrangeID = Convert.ToInt32(rs[0]["testarrangeid"]);
            arrangeName = rs[0]["testarrangename"].ToString();
        }
        Nature.Model.USERINFO student = CacheManager.GetCache_UserInfo(curUserID);
        string studentUserName = student.Name;
        string studentTrueName = student.ChineseName;
        string studentUserCode = student.UserCode;

        Nature.Model.Answersheet answer = PaperAnalyseManager.GetAnswer(paperID, studentUserName);
        // The marked state comes from the answer sheet found by login name; a missing sheet makes
        // this line throw.
        string testState = answer.Scored ? "已批改" : "未批改";

        JsonObject jo = new JsonObject();

        bool isHideStudentName = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EXAM_MarkPaper_HideStudentName"), false);
        if (isHideStudentName)
        {
            // Anonymous labels use the zero-based index, so the first student is shown as *匿名0
            // while curPosition reads 1/N.
            studentUserName = "*匿名" + curindex;
            studentTrueName = "*匿名" + curindex;
            studentUserCode = "*匿名" + curindex;
        }

        jo.setAttribute("success", true);
        jo.setAttribute("userName", studentUserName);
        jo.setAttribute("trueName", studentTrueName);
        jo.setAttribute("userCode", studentUserCode);
        jo.setAttribute("preUserID", (double)preUserID);
        jo.setAttribute("nextUserID", (double)nextUserID);
        jo.setAttribute("curPosition", position);
        jo.setAttribute("arrangeID", (double)arrangeID);
        jo.setAttribute("arrangeName", arrangeName);
        jo.setAttribute("testState", testState);
        Response.Write(jo.ToString());
    }

    private void GetStudentAnswsheetV2()
    {

    }

    /// <summary>
    /// Computes a display key and lettered question text for each problem, in the same way as
    /// GetStudentAnswsheet. It then writes the contents of groupProblems together with the number
    /// of PR nodes in the student's answer sheet.
    /// </summary>
    private void GetStudentAnswsheet_newOrder()
    {
        int studentUserID = Convert.ToInt32((Request.Form["curUserID"]));
        int paperID = Convert.ToInt32((Request.Form["paperID"]));

        TestSetting testSetting = CacheManager.GetCache_TestSetting(paperID);

        string problems = string.Empty;

        // A TestMode other than 0 and -1 means each student has their own problem set, so the
        // student's cached problem XML is read; otherwise the shared paper XML is read.
        if (testSetting.TestMode != 0 && testSetting.TestMode != -1)
        {
            problems = CacheManager.GetCache_StudentPaperProblemsXML(paperID, studentUserID);
        }
        else
        {
            problems = CacheManager.GetCache_PaperProblemsXML(paperID);
        }

        XmlDocument xmlPaper = new XmlDocument();
        xmlPaper.LoadXml(problems);

        XmlNode node = xmlPaper.DocumentElement.SelectSingleNode("//PROBLEMS");

        Dictionary<int, List<JsonObject>> groupProblems = new Dictionary<int, List<JsonObject>>(); //模块对象

        int problemIndex = 0;  // 题序
        foreach (XmlNode nodeProblem in node.ChildNodes)
        {
            problemIndex++;
            XmlElement xmlProblem = nodeProblem as XmlElement;

            //题目类型
            string strType = Convert.ToString((nodeProblem.SelectSingleNode("./TYPE") as XmlElement).InnerText);

            //题目标准答案
            string strKey = xmlProblem.SelectSingleNode("./KEY").InnerText;

            //题目id
            int intKey = Convert.ToInt32(xmlProblem.GetAttribute("ID"));

            //FeaturePartitionID特征分区   FeaturePartitionName特征分区名称
            int featurepartitionid = -1;
            string featurepartityname = string.Empty;
            if (string.IsNullOrEmpty((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionID").ToString()))
            {
                featurepartitionid = Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(int.Parse(nodeProblem.Attributes["ID"].Value)).FeaturepartitionID;
                featurepartityname = Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitons(featurepartitionid).Name;
            }
            else
            {
                featurepartitionid = Convert.ToInt32((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionID"));
                featurepartityname = Convert.ToString((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionName"));
            }

            if (strType.Trim() == Convert.ToString((int)QuestionType.TrueOrFalse))
            {
                if (strKey.Trim() == "0")
                {
                    strKey = "×";
                }
                else
                {
                    strKey = "√";
                }
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.Diagram))
            {
                // A Diagram key is the text of each child of the KEY element, with a line break
                // after each one.
                strKey = "";
                XmlElement xc = (XmlElement)xmlProblem.SelectSingleNode("KEY");

                foreach (XmlElement ele in xc.ChildNodes)
                {
                    strKey = strKey + ele.InnerText + "<br/>";
                }
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.MultipleChoice))
            {
                // 65 is the character code of 'A', so key "1" becomes B.
                strKey = Convert.ToString(Convert.ToChar(65 + int.Parse(strKey)));
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.MultipleCorrection))
            {
                string strKeyString = string.Empty;
                string[] strKeys = strKey.Trim().Split(',');
                for (int m = 0; m < strKeys.Length; m++)
                {
                    if (!string.IsNullOrEmpty(strKeys[m]))
                    {
                        strKeyString += Convert.ToString(Convert.ToChar(65 + int.Parse(strKeys[m])));
                    }
                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.FillBlank))
            {
                string strKeyString = string.Empty;

                if (strKey.Contains(","))
                {
                    string[] strKeys = strKey.Trim().Split(',');
                    for (int m = 0; m < strKeys.Length; m++)
                    {
                        strKeyString += Convert.ToString(Convert.ToChar(65 + int.Parse(strKeys[m])));
                    }
                }
                else
                {
                    strKeyString = Convert.ToString(Convert.ToChar(65 + int.Parse(strKey)));
                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.ImageOption))
            {
                string strKeyString = string.Empty;

                if (strKey.Contains(","))
                {
                    string standardValue = string.Empty;
                    if (strKey.Trim().Split(',')[0].Trim() == "0")
                    {
                        standardValue = "错";
                    }
                    else
                    {
                        standardValue = "对";
                    }

                    strKeyString = strKey.Substring(0, strKey.IndexOf(',')).Replace(strKey.Trim().Split(',')[0], standardValue) + strKey.Substring(strKey.IndexOf(','));
                }
                else
                {
                    if (isInt(strKey))
                    {
                        if (strKey.Trim() == "0")
                        {
                            strKeyString = "错";
                        }
                        else
                        {
                            strKeyString = "对";
                        }
                    }
                    else
                    {
                        strKeyString = strKey;
                    }
                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.SpecialProblem))
            {
                if (nodeProblem.SelectSingleNode("QSCOREPOINTS") != null)
                {
                    string strScorePoint = nodeProblem.SelectSingleNode("QSCOREPOINTS").InnerText;
                    if (!string.IsNullOrEmpty(strScorePoint))
                    {
                        strKey = strKey + "<br><span style='color:green'>采分点：</span>" + strScorePoint;
                    }
                }
            }

            strKey = StrReplaceTable(strKey);

            XmlElement problemTitlesEle = (XmlElement)xmlProblem.SelectSingleNode("QUESTION/MAIN");
            XmlElement problemTitlesElems = (XmlElement)xmlProblem.SelectSingleNode("QUESTION/SUBS");

            string strProblem = problemIndex + "." + problemTitlesEle.InnerText;
            int su = 0;
            string optionsText = string.Empty;
            // Options are lettered by position even when a slot is empty, so a blank second option
            // leaves B unused and the third option is still C.
            foreach (XmlNode optionNode in problemTitlesElems.ChildNodes)
            {
                if (!string.IsNullOrEmpty(optionNode.InnerText.Trim()))
                {
                    optionsText = optionsText + ((char)(65 + su)) + ":" + optionNode.InnerText + " &nbsp; ";
                }
                su++;
            }
            if (!string.IsNullOrEmpty(optionsText))
            {
                strProblem = strProblem + "<br>" + optionsText;
            }

            JsonObject jsonProblem = new JsonObject();
            jsonProblem.setAttribute("problemID", (double)intKey);
            jsonProblem.setAttribute("problemMain", strProblem);
            jsonProblem.setAttribute("standardAnswer", strKey);
            jsonProblem.setAttribute("disabled", strType == ((int)QuestionType.TrueOrFalse).ToString()
                                              || strType == ((int)QuestionType.MultipleChoice).ToString()
                                              || strType == ((int)QuestionType.MultipleCorrection).ToString());
        }

        string studentName = Nature.BLL.USERManager.GetUserById(studentUserID).Name;

        // 学生答案
        Nature.Model.Answersheet answer = PaperAnalyseManager.GetAnswer(paperID, studentName);

        XmlDocument xmlResults = new XmlDocument();
        xmlResults.LoadXml(answer.Results);

        XmlNode resultNode = xmlResults.DocumentElement.SelectSingleNode("//PRESULT");

        JsonObject jo = new JsonObject();
        jo.setAttribute("success", true);

        List<JsonObject> data = new List<JsonObject>();

        foreach (List<JsonObject> items in groupProblems.Values)
        {
            foreach (JsonObject jsonItem in items)
            {
                data.Add(jsonItem);
            }
        }
        jo.setAttribute("totalCount", resultNode.ChildNodes.Count);
        jo.setAttribute("data", data.ToArray());
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// Builds the marking view for one student: one JSON record per answered question, grouped by
    /// feature partition, each carrying the question HTML, the standard answer, the student's
    /// answer, the full mark and the score state. True/false, single-choice and multi-choice
    /// answers are judged here against the raw key; other types take their score and marked flag
    /// from the answer sheet's RESULT element.
    /// </summary>
    private void GetStudentAnswsheet()
    {


        int studentUserID = Convert.ToInt32((Request.Form["curUserID"]));
        int paperID = Convert.ToInt32((Request.Form["paperID"]));

        TestSetting testSetting = CacheManager.GetCache_TestSetting(paperID);

        string problems = string.Empty;

        // Mode selection matches the checkSinglePaper action: modes 0 and -1 read the shared paper
        // XML, and other modes read this student's own problem XML.
        if (testSetting.TestMode != 0 && testSetting.TestMode != -1)
        {
            problems = CacheManager.GetCache_StudentPaperProblemsXML(paperID, studentUserID);
        }
        else
        {
            problems = CacheManager.GetCache_PaperProblemsXML(paperID);
        }

        XmlDocument xmlPaper = new XmlDocument();
        xmlPaper.LoadXml(problems);

        XmlNode node = xmlPaper.DocumentElement.SelectSingleNode("//PROBLEMS");

        // featurePartitionGroupID maps a partition ID to a group number assigned in order of first
        // appearance. groupProblems holds the records of each group, and keys holds the display
        // key for each problem ID.
        Dictionary<int, int> featurePartitionGroupID = new Dictionary<int, int>();  //特征分区
        Dictionary<int, string> keys = new Dictionary<int, string>();               //标准答案
        Dictionary<int, List<JsonObject>> groupProblems = new Dictionary<int, List<JsonObject>>(); //模块对象


        // Worked example: partitions 7, 7, 3, 7, 9 in paper order give 7→1, 3→2 and 9→3, and
        // groupNum ends at 4.
        int groupNum = 1;  // 大题组题  组恒为1 
        foreach (XmlNode nodeProblem in node.ChildNodes)
        {

            XmlElement xmlProblem = nodeProblem as XmlElement;

            //题目类型
            string strType = Convert.ToString((nodeProblem.SelectSingleNode("./TYPE") as XmlElement).InnerText);

            //题目标准答案

            string strKey = xmlProblem.SelectSingleNode("./KEY").InnerText;

            //题目id

            int intKey = Convert.ToInt32(xmlProblem.GetAttribute("ID"));

            //题目id


            int intKeys = Convert.ToInt32(xmlProblem.GetAttribute("ID"));

            //FeaturePartitionID特征分区   FeaturePartitionName特征分区名称

            int featurepartitionid = -1;
            string featurepartityname = string.Empty;
            // When EXT carries FeaturePartitionID, the name is read from FeaturePartitionName on
            // the same element; otherwise both the ID and the name come from
            // FEATUREPARTITIONManager by problem ID.
            if (string.IsNullOrEmpty((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionID").ToString()))
            {
                featurepartitionid = Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(int.Parse(nodeProblem.Attributes["ID"].Value)).FeaturepartitionID;


                featurepartityname = Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitons(featurepartitionid).Name;

            }
            else
            {
                featurepartitionid = Convert.ToInt32((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionID"));
                featurepartityname = Convert.ToString((nodeProblem.SelectSingleNode("./EXT") as XmlElement).GetAttribute("FeaturePartitionName"));
            }

            //大题内容
            string content = xmlProblem.InnerText;
            //问题赋分
            string score = xmlProblem.GetAttribute("MARK").ToString();

            if (strType.Trim() == Convert.ToString((int)QuestionType.TrueOrFalse))
            {

                if (strKey.Trim() == "0")
                {
                    strKey = "×";
                }
                else
                {
                    strKey = "√";
                }
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.Diagram))
            {
                strKey = "";
                XmlElement xc = (XmlElement)nodeProblem.SelectSingleNode("KEY");


                foreach (XmlElement ele in xc.ChildNodes)
                {

                    strKey = strKey + ele.InnerText + "<br/>";
                }
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.MultipleChoice))
            {
                strKey = Convert.ToString(Convert.ToChar(65 + int.Parse(strKey)));
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.MultipleCorrection))
            {
                string strKeyString = string.Empty;
                string[] strKeys = strKey.Trim().Split(',');
                for (int m = 0; m < strKeys.Length; m++)
                {
                    if (!string.IsNullOrEmpty(strKeys[m]))
                    {
                        strKeyString += Convert.ToString(Convert.ToChar(65 + int.Parse(strKeys[m])));
                    }
                }
                strKey = strKeyString;

            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.FillBlank))
            {
                string strKeyString = string.Empty;

                if (strKey.Contains(","))
                {
                    string[] strKeys = strKey.Trim().Split(',');
                    for (int m = 0; m < strKeys.Length; m++)
                    {
                        strKeyString += Convert.ToString(Convert.ToChar(65 + int.Parse(strKeys[m])));
                    }
                }
                else
                {
                    strKeyString = Convert.ToString(Convert.ToChar(65 + int.Parse(strKey)));
                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.ImageOption))
            {
                string strKeyString = string.Empty;

                if (strKey.Contains(","))
                {
                    string standardValue = string.Empty;
                    if (strKey.Trim().Split(',')[0].Trim() == "0")
                    {
                        standardValue = "错";
                    }
                    else
                    {
                        standardValue = "对";
                    }

                    strKeyString = strKey.Substring(0, strKey.IndexOf(',')).Replace(strKey.Trim().Split(',')[0], standardValue) + strKey.Substring(strKey.IndexOf(','));

                }
                else
                {
                    if (isInt(strKey))
                    {
                        if (strKey.Trim() == "0")
                        {
                            strKeyString = "错";
                        }
                        else
                        {
                            strKeyString = "对";
                        }
                    }
                    else
                    {
                        strKeyString = strKey;
                    }

                }
                strKey = strKeyString;
            }
            else if (strType.Trim() == Convert.ToString((int)QuestionType.SpecialProblem))
            {
                // For special problems, non-empty score points are appended to the key after a
                // green label, so the marker sees both together.
                if (nodeProblem.SelectSingleNode("QSCOREPOINTS") != null)
                {
                    string strScorePoint = nodeProblem.SelectSingleNode("QSCOREPOINTS").InnerText;
                    if (!string.IsNullOrEmpty(strScorePoint))
                    {
                        strKey = strKey + "<br><span style='color:green'>采分点：</span>" + strScorePoint;
                    }
                }
            }

            // Table markup in the key is flattened: each row ends with <br> and each cell with |.
            strKey = StrReplaceTable(strKey);
            #region 作答问题集合
            // Add throws ArgumentException if the same problem ID appears twice in the paper XML.
            keys.Add(intKey, strKey);
            if (!featurePartitionGroupID.ContainsKey(featurepartitionid))
            {
                //  创建特征分区，类似于模块
                featurePartitionGroupID.Add(featurepartitionid, groupNum);

                //创建每题对象（题序）
                groupProblems.Add(groupNum, new List<JsonObject>());
                groupNum++;
            }

            #endregion
        }


        #region 学生答题情况
        string studentName = Nature.BLL.USERManager.GetUserById(studentUserID).Name;

        // 学生答案
        Nature.Model.Answersheet answer = PaperAnalyseManager.GetAnswer(paperID, studentName);


        // An empty Results field ends the request with success:false and a message instead of the
        // question list.
        if (string.IsNullOrEmpty(answer.Results))
        {
            Response.Write("{success:false,msg:\"学生未作答！\"}");
        }
        else
        {
            // ValidXmlString runs on the stored results before parsing, and its output is what
            // LoadXml reads.
            string result = PaperPreviewManager.ValidXmlString(answer.Results);

            bool showScoreLog = ConfigManager.GetBoolean("Score_IsShowScoreLog", false);

            XmlDocument xmlResults = new XmlDocument();
            xmlResults.LoadXml(result);

            XmlNode resultNode = xmlResults.DocumentElement.SelectSingleNode("//PRESULT");

            string strResults = resultNode.InnerText;


            int studentSmallNum = 1; //小题序号 子问题小题自动累加 子问题小题是1.a，1.b

            int averageScore = 1; //平均分

            double totleScore = 0;

            bool isReadComplate = true;

            List<JsonObject> jsonObjects = new List<JsonObject>();

            // curGroupID and pgroupNum carry state across iterations: the group currently being
            // numbered and the count of its members seen so far.
            int curGroupID = 0;

            int pgroupNum = 0; //大题小序号
            //加载答案问题和题目集合
            foreach (XmlNode p in resultNode.ChildNodes)
            {
                // The same limit as in GetViewScorePaper applies: only the first Count-1 PR nodes
                // become records, because studentSmallNum starts at 1 and rises only per rendered
                // question.
                if (studentSmallNum < resultNode.ChildNodes.Count)
                {
                    XmlElement problemElem = p as XmlElement;


                    //问题iD
                    int problemID0 = Convert.ToInt32(problemElem.GetAttribute("PID"));

                    //教师问答题批改页面布局，主要获取批改特征分区布局
                    XmlElement problemNode = xmlPaper.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + problemID0 + "]") as XmlElement;
                    XmlElement problemExt = null;
                    int groupID0 = 0;
                    // A problem that was answered but is missing from the paper XML is rebuilt
                    // from the problem table. Its Details XML becomes the problem node, and an EXT
                    // element is made from the partition's ExtProperties with FeaturePartitionID
                    // and FeaturePartitionName set, so the partition lookup further down finds
                    // them.
                    if (null == problemNode)
                    {
                        PROBLEM p1 = PROBLEMManager.GetProblem(problemID0);
                        XmlDocument xmldaz = new XmlDocument();
                        xmldaz.LoadXml(p1.Details);
                        problemNode = xmldaz.DocumentElement;
                        FEATUREPARTITION featurePartitions = FEATUREPARTITIONService.GetFeaturepartitionByProID(p1.Problemid, true);
                        XmlDocument xmlExtSource = new XmlDocument();
                        xmlExtSource.LoadXml(featurePartitions.ExtProperties);
                        problemExt = xmlExtSource.DocumentElement;
                        problemExt.SetAttribute("FeaturePartitionID", featurePartitions.FeaturepartitionID.ToString());
                        problemExt.SetAttribute("FeaturePartitionName", featurePartitions.Name);
                        groupID0 = p1.Problemgroupid;
                    }
                    else
                    {
                        problemExt = problemNode["EXT"];
                        groupID0 = Convert.ToInt32(problemNode.GetAttribute("GROUPID"));
                    }
                    // strProblemKey is the raw key text, such as "2" or "0,3". The objective
                    // checks below compare the student's raw answer with it before either one is
                    // turned into letters.
                    string strProblemKey = problemNode.SelectSingleNode("./KEY").InnerText;
           

                    //判断题型
                    string type = problemElem.GetAttribute("TYPE").Trim();
                    //学生答案



                    string strAnswerValue = problemElem.SelectSingleNode("ANSWER/MAIN").InnerText;



                    string strProblem = string.Empty;
                    string groupProblem = string.Empty;
                    string groupAnswerProblem = string.Empty;
                    //是否为组题的判断 批阅主观题用到
                    if (groupID0 > 0)
                    {
                        // Grouped questions look up their group in the paper's GROUPS section. The
                        // group's stem and options are emitted only for the first question of each
                        // run, tracked by curGroupID, and pgroupNum numbers the members 【1】, 【2】
                        // and so on.
                        XmlElement groupNode = (XmlElement)xmlPaper.DocumentElement.SelectSingleNode("//GROUPS/GROUP[@ID=" + groupID0 + "]");

                        XmlElement main = (XmlElement)groupNode.SelectSingleNode("PROBLEM/QUESTION/MAIN");
                        XmlElement subs = (XmlElement)groupNode.SelectSingleNode("PROBLEM/QUESTION/SUBS");
                        if (curGroupID != groupID0)
                        {
                            pgroupNum = 0;

                            curGroupID = groupID0;
                            groupProblem = main.InnerText;

                            // For choice types a line break separates the group stem from the
                            // lettered options.
                            if (type.Equals(((int)QuestionType.MultipleChoice).ToString()) || type.Equals(((int)QuestionType.MultipleCorrection).ToString()))
                            {
                                groupProblem += "<br>";
                            }
                           
                            int empty = 0;
                            foreach (XmlNode optionNode in subs.ChildNodes)
                            {
                                if (!string.IsNullOrEmpty(optionNode.InnerText.Trim()))
                                {
                                    groupProblem = groupProblem + ((char)(65 + empty)) + ":" + optionNode.InnerText + " &nbsp; ";
                                }
                                empty++;
                            }
                        }

                        pgroupNum++;

                        // Worked example: in a three-question group, the first question gets the
                        // stem, the options and <br/>【1】. The second and third get only 【2】 and
                        // 【3】, because groupProblem starts empty for them.
                        groupProblem = groupProblem + (string.IsNullOrEmpty(groupProblem) ? "" : "<br/>") + "【" + (pgroupNum) + "】";

                        groupProblem = PROBLEMLoader.ProcessImageURL(groupProblem, groupNode["PROBLEM"].OuterXml);
                    }
                    XmlElement problemTitlesEle = (XmlElement)problemNode.SelectSingleNode("QUESTION/MAIN");
                    XmlElement problemTitlesElems = (XmlElement)problemNode.SelectSingleNode("QUESTION/SUBS");



                    // The question number is studentSmallNum, the running count of rendered
                    // questions, not the problem's position in the paper.
                    strProblem = studentSmallNum + "." + problemTitlesEle.InnerText;
                    int su = 0;
                    string optionsText = string.Empty;
                    foreach (XmlNode optionNode in problemTitlesElems.ChildNodes)
                    {
                        if (!string.IsNullOrEmpty(optionNode.InnerText.Trim()))
                        {
                            optionsText = optionsText + ((char)(65 + su)) + ":" + optionNode.InnerText + " &nbsp; ";
                        }
                        su++;
                    }
                    if (!string.IsNullOrEmpty(optionsText))
                    {
                        strProblem = strProblem + "<br>" + optionsText;
                    }
                    strProblem = PROBLEMLoader.ProcessImageURL(strProblem, problemNode.OuterXml);
                    // A group's text is appended after the question's own text, followed by a line
                    // break.
                    if (!string.IsNullOrEmpty(groupProblem))
                    {
                        strProblem = strProblem +groupProblem + "<br>";
                    }
                    //题目答案

                    bool isCorrect = false;
                    if (type == ((int)QuestionType.TrueOrFalse).ToString())
                    {
                        if (!string.IsNullOrEmpty(strAnswerValue))
                        {
                            // A true/false answer is correct when the trimmed answer equals the
                            // trimmed raw key. An empty answer shows 未作 and is never correct.
                            if (strAnswerValue.Trim() == strProblemKey.Trim())
                            {
                                isCorrect = true;
                            }
                            if (strAnswerValue.Trim() == "0")
                            {
                                strAnswerValue = "×<br/>";
                            }
                            else
                            {
                                strAnswerValue = "√<br/>";
                            }
                        }
                        else
                        {
                            strAnswerValue = "未作";
                        }
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.Diagram))
                    {
                        strAnswerValue = "";
                        XmlElement xc = (XmlElement)problemElem.SelectSingleNode("ANSWER/SUBS");
                        foreach (XmlElement ele in xc.ChildNodes)
                        {

                            strAnswerValue = strAnswerValue + ele.InnerText + "<br/>";
                        }
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.MultipleChoice))
                    {
                        // The literal text "undefined" is treated as no answer, so it shows 未作
                        // instead of reaching int.Parse.
                        if (strAnswerValue == "undefined")
                        {
                            strAnswerValue = "";
                        }
                        if (strAnswerValue.Trim() == "")
                        {
                            strAnswerValue = "未作";
                        }
                        else
                        {
                            if (strAnswerValue.Trim() == strProblemKey.Trim())
                            {
                                isCorrect = true;
                            }
                            // A correct pick such as "2" matches key "2" and is then displayed as
                            // C. A non-numeric answer other than "undefined" makes int.Parse
                            // throw.
                            strAnswerValue = Convert.ToString(Convert.ToChar(65 + int.Parse(strAnswerValue)));
                        }
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.MultipleCorrection))
                    {
                        if (!string.IsNullOrEmpty(strAnswerValue))
                        {
                            string strKeyString1 = string.Empty;
                            string[] strKeys = strAnswerValue.Trim().Split(',');

                            // The picked indexes are parsed, sorted in ascending order and joined
                            // with Util.Join before the comparison, so the order in which options
                            // were ticked does not matter: "3,0" is sorted to 0 and 3 and displays
                            // as AD.
                            List<int> strIDLlist = new List<int>();
                            foreach (string stra in strKeys)
                            {
                                if (!string.IsNullOrEmpty(stra))
                                {
                                    strIDLlist.Add(Convert.ToInt32(stra));
                                }
                            }
                            strIDLlist.Sort();

                            strAnswerValue = Util.Join(strIDLlist);

                            if (strAnswerValue.Trim() == strProblemKey.Trim())
                            {
                                isCorrect = true;
                            }

                            for (int m = 0; m < strIDLlist.Count; m++)
                            {
                                strKeyString1 += Convert.ToString(Convert.ToChar(65 + strIDLlist[m]));
                            }

                            strAnswerValue = strKeyString1;
                        }
                        else
                        {
                            strAnswerValue = "未作";
                        }
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.FillBlank))
                    {
                        string strKeyString = string.Empty;

                        // Fill-blank answers are only turned into letters here, not judged. A
                        // piece that is not an integer makes int.Parse throw.
                        if (strAnswerValue.Contains(","))
                        {
                            string[] strKeys = strAnswerValue.Trim().Split(',');

                            for (int m = 0; m < strKeys.Length; m++)
                            {
                                strKeyString += Convert.ToString(Convert.ToChar(65 + int.Parse(strKeys[m])));
                            }
                        }
                        else
                        {
                            if (strAnswerValue.Trim() == "")
                            {
                                strKeyString = "未作";
                            }
                            else
                            {
                                strKeyString = Convert.ToString(Convert.ToChar(65 + int.Parse(strAnswerValue)));
                            }
                        }

                        strAnswerValue = strKeyString;
                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.ImageOption))
                    {
                        string strKeyString = string.Empty;

                        // Image-option answers get the same 错/对 translation as the keys, and an
                        // answer whose first comma piece is empty is kept unchanged.
                        if (strAnswerValue.Contains(","))
                        {
                            string standardValue = string.Empty;
                            if (strAnswerValue.Trim().Split(',')[0].Trim() == "0")
                            {
                                standardValue = "错";
                            }
                            else
                            {
                                standardValue = "对";
                            }

                            if (strAnswerValue.Trim().Split(',')[0].Trim() == "")
                            {
                                strKeyString = strAnswerValue;
                            }
                            else
                            {
                                strKeyString = strAnswerValue.Substring(0, strAnswerValue.IndexOf(',')).Replace(strAnswerValue.Trim().Split(',')[0], standardValue) + strAnswerValue.Substring(strAnswerValue.IndexOf(','));
                            }

                        }
                        else
                        {
                            if (isInt(strAnswerValue))
                            {
                                if (strAnswerValue.Trim() == "0")
                                {
                                    strKeyString = "错";
                                }
                                else
                                {
                                    strKeyString = "对";
                                }
                            }
                            else
                            {
                                strKeyString = strAnswerValue;
                            }
                        }
                        strAnswerValue = strKeyString;
                    }

                    else if (type.Trim() == Convert.ToString((int)QuestionType.ReadComplete)
                             || type.Trim() == Convert.ToString((int)QuestionType.CompletionOfTheProgram)
                             || type.Trim() == Convert.ToString((int)QuestionType.Custom))
                    {
                        // For reading, program-completion and custom questions, the MAIN text
                        // names files. With a comma, the first piece is the student's file and the
                        // second the standard-answer file, and both become links under the site's
                        // StudentCenter/Exam path. Without a comma, only the student link is made
                        // and the standard answer shows 略.
                        strAnswerValue = problemElem.SelectSingleNode("ANSWER/MAIN").InnerText;
                        string strStandardKey = strAnswerValue;
                        //读完成题型，显示文件名
                        if (!string.IsNullOrEmpty(strAnswerValue))
                        {
                            //得到当前网站根目录
                            string appUrl = "http://" + System.Web.HttpContext.Current.Request.Url.Host.ToString();
                            if (!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Url.Port.ToString()))
                            {
                                appUrl += ":" + System.Web.HttpContext.Current.Request.Url.Port.ToString();
                            }
                            appUrl += HttpRuntime.AppDomainAppVirtualPath;
                            string appPath = appUrl + "/StudentCenter/Exam/";

                            if (strAnswerValue.Split(',').Length > 1)
                            {
                                strAnswerValue = strAnswerValue.Split(',')[0];
                                strStandardKey = strStandardKey.Split(',')[1];
                                strAnswerValue = "<a href=\"" + appPath + HttpUtility.HtmlAttributeEncode(strAnswerValue) + "\">考生答案</a>";
                                strStandardKey = "<a href=\"" + appPath + HttpUtility.HtmlAttributeEncode(strStandardKey) + "\">标准答案</a>";
                            }
                            else
                            {
                                strAnswerValue = "<a href=\"" + appPath + HttpUtility.HtmlAttributeEncode(strAnswerValue) + "\">考生答案</a>";
                                strStandardKey = "略";
                            }

                        }
                        else
                        {
                            // With no MAIN text, attachments are written out instead: the
                            // student's files under ~/Temp/s{userID} and the key's files under
                            // ~/Temp/p{problemID}. Each file is listed as a link relative to the
                            // page, and the folders are created when missing.
                            List<string> fileList0 = new List<string>();
                            XmlNode attachments0 = problemElem.SelectSingleNode("ANSWER/ATTACHMENTS");
                            string curPath0 = System.IO.Path.Combine(Server.MapPath("~/Temp"), "s" + studentUserID);
                            if (attachments0 != null)
                            {
                                if (!System.IO.Directory.Exists(curPath0))
                                {
                                    System.IO.Directory.CreateDirectory(curPath0);
                                }
                                OutputAttachment(attachments0.ChildNodes, fileList0, curPath0);
                            }
                            foreach (var file in fileList0)
                            {
                                string name = Path.GetFileName(file);
                                strAnswerValue = strAnswerValue + "<a href=\"temp/s" + studentUserID.ToString() + "/" + name + "\" target=\"_blank\">" + name + "</a><br>";
                            }
                            XmlNode pkattachments = problemNode.SelectSingleNode("KEYATTACHMENTS");
                            List<string> kefilelist = new List<string>();
                            string curPath1 = System.IO.Path.Combine(Server.MapPath("~/Temp"), "p" + problemID0);
                            //读完成题型有附件的情况
                            if (pkattachments != null)
                            {

                                if (!System.IO.Directory.Exists(curPath1))
                                {
                                    System.IO.Directory.CreateDirectory(curPath1);
                                }
                                OutputAttachment(pkattachments.ChildNodes, kefilelist, curPath1);
                            }

                            foreach (var file in kefilelist)
                            {
                                string name = Path.GetFileName(file);
                                strStandardKey = strStandardKey + "<a href=\"temp/p" + problemID0.ToString() + "/" + name + "\"  target=\"_blank\">" + name + "</a><br>";
                            }
                        }
                        // For these types the standard key is replaced with the link text built
                        // here, overwriting the keys entry from the paper pass.
                        if (keys.ContainsKey(problemID0))
                        {
                            keys[problemID0] = strStandardKey;
                        }
                        else
                        {
                            keys.Add(problemID0, strStandardKey);
                        }


                    }
                    else if (type.Trim() == Convert.ToString((int)QuestionType.SpecialProblem))
                    {
                        // Special problems highlight the student's answer using the score points
                        // stored in the paper XML for this problem.
                        XmlElement exte = (XmlElement)(xmlPaper.DocumentElement.SelectSingleNode("PROBLEMS/PROBLEM[@ID=" + problemID0 + "]/QSCOREPOINTS"));

                        if (exte != null)
                        {
                            if (!string.IsNullOrEmpty(exte.InnerText.Trim()))
                            {
                                Dictionary<string, double> dict = new Dictionary<string, double>();
                                double total = 0;
                                double score = 0;
                                string text = exte.InnerText;

                                // The pattern finds score markers such as (3分) or （ 3 分 ）, with
                                // half- or full-width parentheses, and captures the number as
                                // score.
                                string pattern = "[\\(（]{1}[\\s]*(?<score>[\\d]+)[\\s]*分[\\s]*[\\)）]{1}";

                                MatchCollection mc = Regex.Matches(text, pattern);

                                int pos = 0;
                                foreach (Match m in mc)
                                {
                                    // The text between the previous marker and this one is the
                                    // score point; HTML is trimmed and &amp; and paragraph tags
                                    // are removed. Worked example: "光合作用|叶绿素(3分)" yields the
                                    // keywords 光合作用 and 叶绿素 worth 3, and each occurrence of a
                                    // keyword in the answer is wrapped in a blue span.
                                    string pointText = text.Substring(pos, m.Index - pos);
                                    pointText = PROBLEMBuilder.TrimHtml(pointText);
                                    pointText = pointText.Replace("&amp;", "&");
                                    pointText = pointText.Replace("<p>", "");
                                    pointText = pointText.Replace("</p>", "");
                                    pos = m.Index + m.Length;

                                    score = Convert.ToInt32(m.Groups["score"].Value);

                                    total += score;
                                    // dict.Add throws if two score points have the same text.
                                    dict.Add(pointText, score);

                                    string wrapTemplate = "<span style='color:blue'>{0}</span>";
                                    string[] keyTexts = pointText.Split(new char[] { '&', '|' });
                                    foreach (string key in keyTexts)
                                    {
                                        strAnswerValue = strAnswerValue.Replace(key, string.Format(wrapTemplate, key));
                                    }
                                }
                            }
                        }
                    }


                    #region 答案获取判断是否正确，获取答案分数
                    // Each PR is expected to contain a RESULT element; without one, the attribute
                    // reads below throw.
                    XmlElement resultNodeEle = (XmlElement)problemElem.SelectSingleNode("./RESULT");
                    string studenScore = resultNodeEle.GetAttribute("SCORE");       //学生答题分数
                    string score2 = resultNodeEle.GetAttribute("SCORED");   //是否阅卷判断已批改阅  1 已阅   0 未阅

                    //学生答案判断
                    if (score2.Trim() != "1"
                        && type != ((int)QuestionType.TrueOrFalse).ToString()
                        && type != ((int)QuestionType.MultipleChoice).ToString()
                        && type != ((int)QuestionType.MultipleCorrection).ToString()
                        && type != ((int)QuestionType.FillBlank).ToString())
                    {
                        isReadComplate = false;
                    }

                    // markScore stays empty when the problem node has no MARK attribute, and
                    // fullScore is then sent empty.
                    string markScore = string.Empty;
                    if (problemNode.HasAttribute("MARK"))
                    {
                        markScore = problemNode.GetAttribute("MARK").ToString();
                    }

                    int featurepartitionid1 = 0;
                    string featurepartityname1 = string.Empty;
                    // Partition ID and name come from the EXT element when it carries an ID, and
                    // otherwise from FEATUREPARTITIONManager by problem ID. This ID decides which
                    // group the record is filed under.
                    if (string.IsNullOrEmpty(problemExt.GetAttribute("FeaturePartitionID").ToString()))
                    {
                        FEATUREPARTITION featurePartition = Nature.BLL.FEATUREPARTITIONManager.GetFeaturepartitionByProID(problemID0);
                        featurepartitionid1 = featurePartition.FeaturepartitionID;
                        featurepartityname1 = featurePartition.Name;
                    }
                    else
                    {
                        featurepartitionid1 = Convert.ToInt32(problemExt.GetAttribute("FeaturePartitionID"));
                        featurepartityname1 = problemExt.GetAttribute("FeaturePartitionName");
                    }
                    JsonObject jsonProblem = new JsonObject();
                    jsonProblem.setAttribute("problemID", problemID0.ToString());
                    // Objective types are locked on the page and re-scored here. The RESULT
                    // element gets the full mark when the answer is correct and 0 otherwise, and
                    // SCORED is set to 1; these edits change only the in-memory results document.
                    if (type == ((int)QuestionType.TrueOrFalse).ToString() || type == ((int)QuestionType.MultipleChoice).ToString() || type == ((int)QuestionType.MultipleCorrection).ToString())
                    {
                        jsonProblem.setAttribute("disabled", true);


                        if (isCorrect)
                        {
                            resultNodeEle.SetAttribute("SCORE", markScore);
                        }
                        else
                        {
                            resultNodeEle.SetAttribute("SCORE", "0");
                        }
                        resultNodeEle.SetAttribute("SCORED", "1");
                    }
                    else
                    {
                        jsonProblem.setAttribute("disabled", false);
                    }
                    if (isCorrect)
                    {
                        totleScore += Convert.ToDouble(markScore);
                    }
                    else
                    {
                        totleScore += Convert.ToDouble(studenScore);
                    }
                    jsonProblem.setAttribute("smallNum", studentSmallNum);
                    // bigNum is the partition's group number from the first pass, so a partition
                    // that never appeared in the paper XML makes this lookup throw.
                    jsonProblem.setAttribute("bigNum", featurePartitionGroupID[featurepartitionid1]);
                    jsonProblem.setAttribute("problemType", featurepartityname1);

                    strProblem = StrReplaceTable(strProblem);
                    strAnswerValue = StrReplaceTable(strAnswerValue);
                    // Media tags in the student answer go through ProcessImages with
                    // isStudentAnswer false, so only equation-image sources are rewritten and
                    // other tags are kept.
                    strAnswerValue = ProcessImages(strAnswerValue, false);

                    jsonProblem.setAttribute("studentAnswer", strAnswerValue);
                    jsonProblem.setAttribute("fullScore", markScore);

                    string strScoreLog = string.Empty;
                    if (type == ((int)QuestionType.TrueOrFalse).ToString() ||
                      type == ((int)QuestionType.MultipleChoice).ToString() ||
                      type == ((int)QuestionType.MultipleCorrection).ToString())
                    {
                        if (isCorrect)
                        {
                            jsonProblem.setAttribute("allRight", true);
                            jsonProblem.setAttribute("allWrong", false);
                            jsonProblem.setAttribute("getScore", markScore);
                        }
                        else
                        {
                            jsonProblem.setAttribute("allRight", false);
                            jsonProblem.setAttribute("allWrong", true);
                            jsonProblem.setAttribute("getScore", "0");
                        }
                    }
                    else
                    {
                        // For hand-marked types, allRight and allWrong are set only once SCORED is
                        // "1": a score of "0" is all wrong, and a score whose text equals the MARK
                        // text is all right. The comparison is on strings, so a score of "5.0"
                        // against a mark of "5" counts as neither.
                        if (score2.Equals("1") && studenScore.Trim() == "0")  //如果阅卷和学生分数都为0
                        {
                            jsonProblem.setAttribute("allRight", false);
                            jsonProblem.setAttribute("allWrong", true);
                        }
                        else if (score2.Equals("1") && studenScore.Trim() == markScore.Trim())
                        {
                            jsonProblem.setAttribute("allRight", true);
                            jsonProblem.setAttribute("allWrong", false);
                        }
                        else
                        {
                            jsonProblem.setAttribute("allRight", false);
                            jsonProblem.setAttribute("allWrong", false);
                        }
                        if (score2.Equals("1"))
                        {
                            strScoreLog = "2024-8-8 20:23:05 教师demo为小题打分，得<span class='layui-badge-rim layui-border-red'>" + studenScore + "</span>分。";
                        }

                        // Unmarked hand-scored questions send an empty getScore instead of the
                        // stored SCORE.
                        jsonProblem.setAttribute("getScore", score2.Equals("1") ? studenScore : "");
                    }

                    // Problems seen only in the answer sheet get their raw key, with tables
                    // flattened, as the standard answer.
                    if (!keys.ContainsKey(problemID0))
                    {
                        keys.Add(problemID0, StrReplaceTable(strProblemKey));
                    }
                    jsonProblem.setAttribute("standardAnswer", keys[problemID0]);

                    string strEditorContent = strProblem;
                    // problemMain bundles the question, the standard answer and the student's
                    // answer into one HTML block. Objective answers are coloured green when
                    // correct and red otherwise.
                    strEditorContent += "<br/><span class='layui-border-green' style='padding:2px 5px;border-radius:2px'>标准答案</span>&ensp;" + PROBLEMLoader.ProcessImageURL(keys[problemID0], problemNode.OuterXml) + "&ensp;";

                    if (type == ((int)QuestionType.TrueOrFalse).ToString() || type == ((int)QuestionType.MultipleChoice).ToString() || type == ((int)QuestionType.MultipleCorrection).ToString())
                    {
                        strEditorContent += "<span class='layui-border-blue' style='padding:2px 5px;border-radius:2px'>学生答案</span>&ensp;";
                        if (isCorrect)
                        {
                            strEditorContent = strEditorContent + "<span style='color:darkgreen'>" + strAnswerValue + "</span>";
                        }
                        else
                        {
                            strEditorContent = strEditorContent + "<span style='color:red'>" + strAnswerValue + "</span>";
                        }
                    }
                    else
                    {
                        strEditorContent += "<br/>";
                        strEditorContent += "<span class='layui-bg-blue' style='padding:2px 5px;border-radius:2px'>学生答案</span>&ensp;&ensp;" + strAnswerValue;
                    }
                    // A score-log line is appended only when the Score_IsShowScoreLog setting is
                    // on and the question has been marked.
                    if (showScoreLog && !string.IsNullOrEmpty(strScoreLog))
                    {
                        strEditorContent = strEditorContent + "<br><span class='layui-bg-red' style='padding:2px 5px;border-radius:2px'>打分记录</span>&ensp;&ensp;" + strScoreLog;
                    }
                    jsonProblem.setAttribute("problemMain", strEditorContent);

                    // Records are filed under their partition's group, and the output below
                    // concatenates the groups, so questions come out grouped by partition rather
                    // than in answer-sheet order.
                    groupProblems[featurePartitionGroupID[featurepartitionid1]].Add(jsonProblem);
                    studentSmallNum++;
                }
            }

            strResults = xmlResults.OuterXml;
            #endregion

            JsonObject jo = new JsonObject();     //一个学生问题集合对象 Json对象再输出
            jo.setAttribute("success", true);

            List<JsonObject> data = new List<JsonObject>();

            foreach (List<JsonObject> items in groupProblems.Values)
            {
                foreach (JsonObject jsonItem in items)
                {
                    data.Add(jsonItem);
                }
            }
            // totalCount is the number of PR nodes in the results, including the last one, which
            // the loop does not render.
            jo.setAttribute("totalCount", resultNode.ChildNodes.Count);
            jo.setAttribute("data", data.ToArray());
            Response.Write(jo.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Flattens HTML tables into plain text: opening table, tbody, tr and td tags are dropped,
    /// &lt;/tr&gt; becomes &lt;br&gt; and &lt;/td&gt; becomes |. Worked example:
    /// &lt;table&gt;&lt;tr&gt;&lt;td&gt;a&lt;/td&gt;&lt;td&gt;b&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;
    /// becomes a|b|&lt;br&gt;. Strings of five characters or fewer are returned unchanged, and a
    /// null key throws on Length.
    /// </summary>
    public string StrReplaceTable(string key)
    {
        if (key.Length > 5)
        {
            // (?is) makes each pattern case-insensitive and lets . match newlines; attributes
            // inside the opening tags are removed along with the tag.
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)<table[^>]*>", "");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)<tbody[^>]*>", "");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)</tbody[^>]*>", "");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)</table>", "");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)<tr[^>]*>", "");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)</tr>", "<br>");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)<td[^>]*>", "");
            key = System.Text.RegularExpressions.Regex.Replace(key, @"(?is)</td>", "|");
        }
        return key;
    }

    /// <summary>
    /// Overload that treats the content as not being a student answer.
    /// </summary>
    public string ProcessImages(string strContent)
    {
        return ProcessImages(strContent, false);
    }

    /// <summary>
    /// Rebuilds the content with its media tags (img, embed, video, audio, bgsound, object) handled
    /// one by one. The text between tags is copied as is, and each tag goes through the branch
    /// below that matches its src.
    /// </summary>
    public string ProcessImages(string strContent, bool isStudentAnswer)
    {
        System.Text.RegularExpressions.Regex objReg = new System.Text.RegularExpressions.Regex(@"<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);

        System.Text.RegularExpressions.MatchCollection mc = objReg.Matches(strContent);
        // Content without any media tag is returned untouched.
        if (mc.Count == 0)
        {
            return strContent;
        }

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        int index = 0;

        foreach (Match m in mc)
        {
            // Copies the text between the end of the previous tag and the start of this one.
            sb.Append(strContent.Substring(index, m.Index - index));
            index = m.Index + m.Length;

            string htmlTag = m.Value;

            //获取id和name
            string objId = GetHtmlNodeAttributeValue(htmlTag, "id");
            string objName = GetHtmlNodeAttributeValue(htmlTag, "name");

            //获取src值，并替换链接地址
            int iStart = 0, iEnd = 0;
            string src = GetHtmlNodeAttributeValue(htmlTag, "src", out iStart, out iEnd);

            // ApplicationPath is "/" for a site at the root. Trimming the slash gives an empty
            // prefix, so paths become /Common/... rather than //Common/....
            string appUrl = System.Web.HttpContext.Current.Request.ApplicationPath;
            if (appUrl.EndsWith("/"))
            {
                appUrl = appUrl.TrimEnd('/');
            }

            if (src.IndexOf("ShowEq.ashx") >= 0)
            {
                // Everything after Common/ShowEq.ashx? is kept as the query and placed behind this
                // application's path. The tag is rebuilt from the text before src, the new quoted
                // src, and the text after the old value's closing character as found by
                // GetHtmlNodeAttributeValue.
                string query = src.Substring(src.IndexOf("Common/ShowEq.ashx?") + "Common/ShowEq.ashx?".Length);
                string newSrc = appUrl + "/Common/ShowEq.ashx?" + query;

                if (iStart > 0)
                {
                    sb.Append(htmlTag.Substring(0, iStart));
                    sb.Append("src='" + newSrc + "'");
                    sb.Append(htmlTag.Substring(iEnd + 1));
                }
            }
            else if (isStudentAnswer)
            {
                // For student answers, only sources containing Cache/ are rewritten to the
                // StudentCenter/Exam folder. When isStudentAnswer is true and the source has no
                // Cache/, nothing is appended for this tag.
                if (src.IndexOf("Cache/") >= 0)
                {
                    string newSrc = appUrl + "/StudentCenter/Exam/" + src.Substring(src.IndexOf("Cache/"));
                    sb.Append(htmlTag.Substring(0, iStart));
                    sb.Append("src='" + newSrc + "'");
                    sb.Append(htmlTag.Substring(iEnd + 1));
                }
            }
            else
            {
                sb.Append(htmlTag);
            }
        }

        // Appends the text after the last tag; the earlier return means this condition is always
        // true at this point.
        if (mc.Count > 0)
        {
            Match last = mc[mc.Count - 1];
            sb.Append(strContent.Substring(last.Index + last.Length));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Writes an attachment tree from XML to disk. FILE elements carry base64 content, decoded into
    /// a file named by their NAME attribute under curPath, and each written path is added to
    /// fileList. FOLD elements create a directory and have their children processed recursively.
    /// </summary>
    public void OutputAttachment(XmlNodeList nodes, List<string> fileList, string curPath)
    {
        foreach (XmlNode node in nodes)
        {
            XmlElement ele = (XmlElement)node;
            if (ele.Name == "FOLD")
            {
                string newPath = System.IO.Path.Combine(curPath, ele.GetAttribute("NAME"));
                // Entries whose NAME resolves outside curPath, such as names containing ../, are
                // skipped without an error.
                if (!IsUnderFolder(curPath, newPath))
                {
                    continue;
                }
                if (!System.IO.Directory.Exists(newPath))
                {
                    System.IO.Directory.CreateDirectory(newPath);
                }
                OutputAttachment(ele.ChildNodes, fileList, curPath);
            }
            else if (ele.Name == "FILE")
            {
                string fullPath = System.IO.Path.Combine(curPath, ele.GetAttribute("NAME"));
                if (!IsUnderFolder(curPath, fullPath))
                {
                    continue;
                }
                // An existing file of the same name is deleted and then recreated, so opening the
                // marking page again overwrites the earlier copy.
                if (System.IO.File.Exists(fullPath))
                {
                    System.IO.File.Delete(fullPath);
                }

                System.IO.FileStream fs = System.IO.File.Create(fullPath);
                // Content that is not valid base64 makes FromBase64String throw FormatException
                // after the file has already been created.
                byte[] data = Convert.FromBase64String(ele.InnerText);
                fs.Write(data, 0, data.Length);
                fs.Close();
                fileList.Add(fullPath);
            }
        }
    }

    /// <summary>
    /// Normalises both paths and checks, ignoring case, that the target starts with the folder plus
    /// one separator. Worked example: folder C:\Temp\s5 and path C:\Temp\s5\..\x.doc resolve to
    /// C:\Temp\s5\ and C:\Temp\x.doc, so the result is false. The trailing separator also keeps
    /// C:\Temp\s55\a from counting as inside C:\Temp\s5.
    /// </summary>
    private static bool IsUnderFolder(string folder, string path)
    {
        string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Queries the answer sheets of one paper together with each student's user row, test-student
    /// record and arrangement, ordered by user ID. When IsAllStudents returns -1 every student of
    /// the paper is listed; otherwise an extra join on paperteacherStudent keeps only students
    /// assigned to this teacher. Both queries pass their values as parameters.
    /// </summary>
    private DataTable GetStudentListByMarkTeacherUserID(int paperID,int teacherUserID)
    {
        int isTeacher = BatcVolumeSetManager.IsAllStudents(teacherUserID, paperID);
        IDBHelper db = DBUtil.GetInstance();
        DataTable dt = new DataTable();

        if (isTeacher == -1)
        {
            // Answer sheets link to users through the login name (NAME = STUDENTID), and the inner
            // joins drop any sheet without a matching user, test-student row or arrangement.
            string strSQL = @"select ts.testarrangeid,ts.studentuserid,an.score,an.scored,an.studentname,an.paperid,u.usercode,u.name,u.chinesename as truename,ta.testarrangeName
                 from ANSWERSHEET an inner join userinfo u on u.NAME = an.STUDENTID
                inner join TESTSTUDENT ts on ts.paperid = an.paperid and ts.StudentUserID = u.userid
                inner join TESTARRANGE ta on ta.TestArrangeID = ts.TestArrangeID
                where an.paperid = @paperID
                order by u.USERID
                 ";
            db.Fill(dt, strSQL, db.MakeInParam("paperID", paperID));
        }
        else
        {
            string strSQL = @"select ts.testarrangeid,ts.studentuserid,an.score,an.scored,an.studentname,an.paperid,u.usercode,u.name,u.chinesename as truename,ta.testarrangeName
                 from ANSWERSHEET an inner join userinfo u on u.NAME = an.STUDENTID
                inner join TESTSTUDENT ts on ts.paperid = an.paperid and ts.StudentUserID = u.userid
                inner join paperteacherStudent pts on pts.paperid=ts.paperid and pts.studentuserid=ts.studentuserid
                inner join TESTARRANGE ta on ta.TestArrangeID = ts.TestArrangeID
                where an.paperid = @paperID	 and pts.TeacherUserID=@teacherUserID
                order by u.USERID
                 ";
            db.Fill(dt, strSQL, db.MakeInParam("paperID", paperID), db.MakeInParam("teacherUserID", teacherUserID));
        }

        return dt;
    }

    /// <summary>
    /// Returns one page of the student list as JSON. Filters come from the "param" JSON object,
    /// with empty values dropped, and from the "userParam" search text stored under UserLike; a key
    /// named UserLike in both makes Add throw. The first page (start 0) refreshes the data and
    /// caches it in Session, and later pages only slice the cached table.
    /// </summary>
    private JsonObject GetStudentsByPaperID()
    {
        int totalCount;

        string userParam = Request.Form["param"];
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        string userLike = Request.Form["userParam"];
        // Missing limit or start values convert to 0, and a start of 0 is what triggers the
        // refresh below.
        int limit = Convert.ToInt32(Request.Form["limit"]);
        int start = Convert.ToInt32(Request.Form["start"]);

        int teacherUserID = LoginChecker.GetUserID();

        Dictionary<string, string> parameters = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(userParam))
        {
            JsonObject jo = (JsonObject)JsonTextParser.ParseText(userParam);
            foreach (KeyValuePair<string, object> param in jo.Attributes)
            {
                if (!string.IsNullOrEmpty(param.Value.ToString()))
                {
                    parameters.Add(param.Key, param.Value.ToString());
                }
            }
        }


        if (!string.IsNullOrEmpty(userLike))
        {
            parameters.Add("UserLike", userLike);
        }

        DataTable dtAnswerSheet = null;
        if (start == 0)
        {
            // On the first page, the answer sheets are rebuilt and exam data is recycled before
            // the query. History is restored only when no arrangement of the paper ends after the
            // current time, so a single arrangement still running blocks ResumeFirstAnswersheets.
            TestController.BuildAnswerSheet(paperID);
            MultiServerControlManager.RecycleExamData(paperID, false);

            //补充数据
            //最后一场结束时间 大于等于 当前考务管理时间 回收【尚未回收的作答数据】
            List<TestArrange> listArrange = Nature.BLL.TestArrangeManager.GetTestArranges(paperID);
            bool recycle = true;
            foreach (var item in listArrange)
            {
                if (item.TestEndTime > System.DateTime.Now)
                {
                    recycle = false;
                    break;
                }
            }

            if (recycle)
            {
                ResumeFirstAnswersheets(paperID);
            }

            int isTeacher = BatcVolumeSetManager.IsAllStudents(teacherUserID, paperID);
            if (isTeacher == -1)
            {
                dtAnswerSheet = AnswerSheetManager.GetStudentAnswerInfo(paperID, 0, 0, parameters, teacherUserID, -1, out totalCount);
            }
            else
            {
                dtAnswerSheet = AnswerSheetManager.GetStudentAnswerInfo(paperID, 0, 0, parameters, teacherUserID, 0, out totalCount);
            }
            //存放只学生ID集合数据

            List<int> list = new List<int>();
            // The ID list keeps the table's row order, which is the order GetUserInfo uses for the
            // previous and next IDs and the position.
            foreach (DataRow item in dtAnswerSheet.Rows)
            {
                list.Add(Convert.ToInt32(item["studentUserID"]));
            }

            // These three Session entries are what GetUserInfo, the score export and later pages
            // read back.
            Session["AnswerSheetDicParam"] = parameters;
            Session["AnswerSheetDataTable"] = dtAnswerSheet;
            Session["AnswerSheetStudentids"] = list;
        }
        else
        {
            // Later pages read the cached table. If no first-page request ran in this session, it
            // is null and the row count below throws.
            dtAnswerSheet = Session["AnswerSheetDataTable"] as DataTable;
        }



        #region 后台去除学生名字匿名
        // The anonymity switch is read once per request and applied to every row of this page.
        bool IsHideStudentName = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EXAM_MarkPaper_HideStudentName"), false);
        Logger.Log(Logger.LEVEL.DEBUG, "调试1", ConfigManager.GetConfig("EXAM_MarkPaper_HideStudentName"));

        //获取Branch组ID
        int branchGroupID = LoginChecker.GetBranchGroupID();
        Logger.Log(Logger.LEVEL.DEBUG, "调试2", "Branch:" + branchGroupID + "值：" + ConfigManager.GetBranchConfig(branchGroupID, "EXAM_MarkPaper_HideStudentName"));
        #endregion


        List<JsonObject> dataResults = new List<JsonObject>();

        // Takes rows start..start+limit-1 and stops at the end of the table: start 20, limit 10
        // and 25 rows give rows 20 to 24. A limit of 0 gives an empty page.
        for (int i = start; i < (start + limit) && i < dtAnswerSheet.Rows.Count; i++)
        {
            DataRow dataRow = dtAnswerSheet.Rows[i];
            JsonObject jsonRow = new JsonObject();

            jsonRow.setAttribute("userID", dataRow["studentuserid"].ToString());
            string strUserName = dataRow["name"].ToString().Trim();
            string strTrueName = dataRow["truename"].ToString().Trim();
            string strUserCode = dataRow["usercode"].ToString().Trim();

            #region 修改学生名字为匿名
            // Anonymous rows all read *匿名 here, without the index suffix that GetUserInfo adds.
            if (IsHideStudentName)
            {
                strUserName = "*匿名";
                strTrueName = "*匿名";
                strUserCode = "*匿名";
            }
            #endregion
            jsonRow.setAttribute("userName", strUserName);
            jsonRow.setAttribute("trueName", strTrueName);
            jsonRow.setAttribute("userCode", strUserCode);
            jsonRow.setAttribute("getScore", Convert.ToDouble(dataRow["score"]));
            jsonRow.setAttribute("arrangeID", dataRow["testarrangeid"].ToString());
            jsonRow.setAttribute("arrangeName", dataRow["testarrangeName"].ToString());
            jsonRow.setAttribute("markState", Convert.ToBoolean(dataRow["scored"]) ? "√" : "×");

            dataResults.Add(jsonRow);
        }

        JsonObject jo1 = new JsonObject();
        jo1.setAttribute("success", true);
        // totalCount is the row count of the whole table, not of the page, so the client can page
        // through it.
        jo1.setAttribute("totalCount", dtAnswerSheet.Rows.Count);
        jo1.setAttribute("data", dataResults.ToArray());
        return jo1;
    }

    /// <summary>
    /// Restores answer sheets for this paper from ANSWERSHEET_HISTORY in four statements. Any
    /// failure is logged and swallowed, so the student list still loads.
    /// </summary>
    private void ResumeFirstAnswersheets(int paperID)
    {
        try
        {
            Logger.Log(Logger.LEVEL.DEBUG, "开始处理历史成绩", "ResumeFirstAnswersheets" + paperID);

            //恢复一个部分
            IDBHelper db = DBUtil.GetInstance();
            // First statement: for students who have history but neither an answer sheet nor a
            // cache entry, the test-student row takes PrivatePaper and the begin, commit and
            // time-spent values from the history submission whose date matches their
            // highest-scoring history row. It must run before the insert below, because after the
            // insert those students have answer sheets and would no longer match.
            string strSQL = @"update TESTSTUDENT set PrivatePaper=ah.PrivatePaper,BeginTime=ah.BeginTime,CommitTime=ah.CommitTime,TimeSpell=ah.TimeSpell
                        from TESTSTUDENT ts inner join ANSWERSHEET_HISTORY ah
                        on ts.PaperID=ah.PAPERID and ts.StudentUserID=(select userid from userinfo where name=ah.STUDENTID)
                        where  ah.paperid=@paperid and ah.studentid not in (select studentid from answersheet where paperid=@paperid)
                        and ah.studentid not in (select studentusername from ANSWERSHEET_CACHE where paperid=@paperid)
                        and ah.DATESUBMITTED=( select top 1 DATESUBMITTED from ANSWERSHEET_HISTORY ah2 where ah2.paperid=ah.paperid and ah2.STUDENTID=ah.studentid
                        order by score desc)

                        ";
            db.ExecuteNonQuery(strSQL, db.MakeInParam("paperid", paperID));
            // Second statement: answer sheets with null RESULTS take the results of a history row
            // with the same paper, student and score.
            strSQL = @"update answersheet set  RESULTS=ah.results
                        from ANSWERSHEET an inner join ANSWERSHEET_HISTORY ah on an.PAPERID=ah.PAPERID and an.STUDENTID=ah.STUDENTID and an.SCORE=ah.SCORE
                        where an.RESULTs is null and ah.RESULTS is not null
                         and an.PAPERID=@paperid";
            db.ExecuteNonQuery(strSQL, db.MakeInParam("paperid", paperID));

            // Third statement: students with no answer sheet at all get their highest-scoring
            // history submission copied in as a new answer sheet.
            strSQL = @"insert into [ANSWERSHEET]([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])
                        SELECT [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode]
                          FROM [dbo].[ANSWERSHEET_History] ah where 1=1 and  paperid=@paperid and not exists (select * from ANSWERSHEET where PAPERID=ah.paperid and STUDENTID =ah.studentid)
                        and ah.DATESUBMITTED=( select top 1 DATESUBMITTED from ANSWERSHEET_HISTORY ah2 where ah2.paperid=ah.paperid and ah2.STUDENTID=ah.studentid
                        order by score desc)
                        ";
            db.ExecuteNonQuery(strSQL, db.MakeInParam("paperid", paperID));
            //删除历史表中相同成绩信息
            strSQL = @"delete ANSWERSHEET_HISTORY
                         from ANSWERSHEET_HISTORY ah inner join ANSWERSHEET an 
                        on  ah.PAPERID=an.PAPERID and ah.STUDENTID=an.STUDENTID and ah.SCORE=an.SCORE and ah.DATESUBMITTED=an.DATESUBMITTED
                        where an.RESULTS is not null
                        ";
            // Fourth statement: history rows that match an answer sheet on paper, student, score
            // and submission date, where that sheet has results, are deleted, so a restored
            // submission is not kept in both tables.
            db.ExecuteNonQuery(strSQL, db.MakeInParam("paperid", paperID));

            Logger.Log(Logger.LEVEL.DEBUG, "Student.aspx.cs", "ResumeFirstAnswerSheets恢复首次考试成绩。");
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.DEBUG, "Students.aspx>ResumeFirstAnswersheets", "异常" + ex.Message + ex.StackTrace);

        }
    }

    #region  辅助方法

    /// <summary>
    /// Returns the ID just before userID in the array, or an empty string when userID is first or
    /// absent. The loop runs to the end, so with duplicate IDs the last match decides.
    /// </summary>
    private string GetPreviousUserID(string[] userIDs, string userID)
    {
        string strResults = string.Empty;

        for (int i = 0; i < userIDs.Length; i++)
        {
            if (userIDs[i] == userID)
            {
                if (i > 0)
                {
                    strResults = userIDs[i - 1];
                }
            }
        }

        return strResults;
    }

    /// <summary>
    /// Returns the ID just after userID, or an empty string when it is last or absent; with
    /// duplicate IDs the last match decides.
    /// </summary>
    private string GetNextUserID(string[] userIDs, string userID)
    {
        string strResults = string.Empty;

        for (int i = 0; i < userIDs.Length; i++)
        {
            if (userIDs[i] == userID)
            {
                if (i < userIDs.Length - 1)
                {
                    strResults = userIDs[i + 1];
                }
            }
        }
        return strResults;
    }


    /// <summary>
    /// Returns the one-based position of userID, so the first element gives 1 and an absent ID
    /// gives 0; with duplicate IDs the last match counts.
    /// </summary>
    private int GetIndexOf(string[] userIDs, string userID)
    {
        int index = 0;

        for (int i = 0; i < userIDs.Length; i++)
        {
            if (userIDs[i] == userID)
            {
                index = i + 1;
            }
        }
        return index;
    }

    /// <summary>
    /// 是否是数字
    /// </summary>
    /// <param name="num"></param>
    /// <returns></returns>
    public bool isInt(string num)
    {
        // int.Parse accepts surrounding whitespace and a sign, so " 12 " and "-3" give true.
        // "1.5", an empty string, null and values beyond the int range all give false through the
        // catch.
        try
        {
            int.Parse(num);
        }
        catch
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Extracts an attribute value from a single tag by scanning the characters after name=.
    /// Leading whitespace is skipped; a first quote opens a quoted value that keeps spaces and ends
    /// at the next quote of either kind; an unquoted value ends at whitespace or &gt;. iStart is
    /// the index of the attribute name and iEnd the index of the character that ended the value, so
    /// callers resume at iEnd + 1. When the attribute is absent, the result is an empty string and
    /// both indexes are 0.
    /// </summary>
    private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName, out int iStart, out int iEnd)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        iStart = 0;
        iEnd = 0;

        // \b keeps the name from matching in the middle of a word such as imgsrc, and whitespace
        // is allowed before the equals sign.
        Match mAttrStart = Regex.Match(htmlTag, @"\b" + attrName + @"[\s]*=", RegexOptions.IgnoreCase);
        if (mAttrStart.Success)
        {
            iStart = mAttrStart.Index;

            string htmlRemainText = htmlTag.Substring(mAttrStart.Index + mAttrStart.Value.Length);
            bool isSpacingPossible = true; //是否允许有空格
            string tagBeginChar = string.Empty;
            for (int i = 0; i < htmlRemainText.Length; i++)
            {
                if (Char.IsWhiteSpace(htmlRemainText, i))
                {
                    if (isSpacingPossible)
                    {
                        continue;
                    }

                    if (tagBeginChar == "'" || tagBeginChar == "\"")
                    {
                        sb.Append(htmlRemainText[i]);
                    }
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else if (htmlRemainText[i] == '\'')
                {
                    if (isSpacingPossible)
                    {
                        tagBeginChar = "'";
                    }
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else if (htmlRemainText[i] == '\"')
                {
                    if (isSpacingPossible)
                    {
                        tagBeginChar = "\"";
                    }
                    else
                    {
                        iEnd = i;
                        break;
                    }
                }
                else if (htmlRemainText[i] == '>' && tagBeginChar == string.Empty)
                {
                    iEnd = i;
                    break;
                }
                else
                {
                    sb.Append(htmlRemainText[i]);
                }

                isSpacingPossible = false;
            }

            // Worked example: in <img src="a.png"> the name starts at 5, the matched src= is 4
            // characters long and the closing quote is at 6 in the remainder, so iEnd = 5 + 4 + 6
            // = 15, the index of that quote in the tag.
            iEnd = iStart + mAttrStart.Length + iEnd;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Overload for callers that need only the value, not its position.
    /// </summary>
    private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
    {
        int iStart = 0, iEnd = 0;
        return GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
    }

    /// <summary>
    /// Sends the writer's text as a download. The content type follows type (Excel or Word), and
    /// the file name is URL-encoded as UTF-8 unless brower is "FF". The response is then flushed,
    /// the file at fileName is deleted from disk, and Response.End stops the request.
    /// </summary>
    private void Export(string fileName, StringWriter sw, string type, string brower)
    {
        Response.ClearContent();

        if (type == "Excel")
        {
            Response.ContentType = "application/vnd.ms-excel";
        }
        else if (type == "Word")
        {
            Response.ContentType = "application/ms-word";
        }

        if (brower == "FF")
        {
            Response.AddHeader("content-disposition", "attachment; filename=" + fileName);
        }
        else
        {
            Response.AddHeader("content-disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8));
        }

        Response.Write(sw);
        Response.Flush();
        System.IO.File.Delete(fileName);
        Response.End();
    }

    #endregion
}
