/*
 * Handles form posts from the paper-marking screens. Page_Load checks the login session, logs the
 * request, reads an "action" field and dispatches it to a scoring routine. Each marking routine
 * loads the student's answer sheet XML from the business layer, writes a problem's SCORE and
 * SCORED attributes under its RESULT node, rebuilds the paper total and a fully-marked flag from
 * the PRESULT children, and saves the document through AnswerSheetManager.ModifyAnswerSheet.
 * Short-answer marking also keeps one teacher_score entry per teacher and replaces the problem
 * score with their average. Final-score adjustment and its approval depend on configuration
 * switches and right item 79.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nature.Common.Json;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Xml;
using Nature.BLL;
using Nature.Common;

public partial class NatureTest_TestAdmin_MarkPapers_Url_MarkPaperSave : System.Web.UI.Page
{
    /// <summary>
    /// Nothing is written when the session check fails, so the caller gets an empty response.
    /// Actions are matched by exact, case-sensitive comparison, and an unknown action also produces
    /// no output.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Every action runs inside this try, so a failure while parsing form values, JSON or XML
        // ends in the catch below, which sets an Error header and writes the message.
        try
        {
            //判断权限用
            if (CheckUser.checkUserTimeOut())
            {
                //1.得到操作类型
                string Action = Request.Form["action"];
                // The session user ID is the operator recorded in audit logs. Convert.ToInt32 on a
                // null session object gives 0.
                int loginuserID = Convert.ToInt32(Session[SessionList.LoginUserID]);

                // The whole posted form goes to the log before dispatch, so submitted scores and
                // comments appear there.
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFORMATION, "MarkPaperSave", "action:" + Action + "Forms:" + Request.Form.ToString());
                //点击评分
                if (Action == "saveEditProblemMarkByStudent")
                {
                    // Convert.ToInt32 throws on non-numeric text, which sends control to the catch
                    // block.
                    int userID = Convert.ToInt32(Request.Form["userID"]);
                    int paperID = Convert.ToInt32(Request.Form["paperID"]);
                    string scores = Request.Form["scores"];
                    double oldScore = 0, newScore = 0;
                    // scores is a JSON array of objects with problemID and getScore. The out
                    // values report the paper total before and after this save.
                    SaveMultiProblemMarkScore(paperID, userID, scores, out oldScore, out newScore);

                    //批阅试卷记录日志
                    Nature.BLL.ActionParams ap = new Nature.BLL.ActionParams(2);
                    // The student's login name is used both in the audit entry and in the JSON
                    // reply.
                    string userName = Nature.BLL.USERManager.GetUserById(userID).Name;
                    // Both audit parameters use ParamType.TESTUSER: one carries the paper ID and
                    // name, the other the student ID and name.
                    ap.AddParam(new Nature.BLL.ActionParam(ParamType.TESTUSER, paperID, Nature.BLL.PaperManager.GetPaper(paperID).Name));
                    ap.AddParam(new Nature.BLL.ActionParam(ParamType.TESTUSER, userID, userName));
                    // The audit entry is written only after the save returns, so a save that
                    // throws leaves no Mark_Stu record.
                    Nature.BLL.USERLOGManager.InsertUserLog(Convert.ToInt32(loginuserID), DateTime.Now, Request.UserHostAddress, UserLogAction.Mark_Stu, ap);

                    // Example reply: a total moving from 60 to 72.5 gives success true, the
                    // student name, oldScore 60 and newScore 72.5.
                    JsonObject res = new JsonObject();
                    res.setAttribute("success", true);
                    res.setAttribute("studentName", userName);
                    res.setAttribute("oldScore", oldScore);
                    res.setAttribute("newScore", newScore);
                    Response.Write(res);
                }
                else if (Action == "saveEditProblemMarkByProblem")
                {
                    //根据小题批阅试卷
                    int paperID = Convert.ToInt32(Request.Form["paperID"]);
                    int problemID = Convert.ToInt32(Request.Form["problemID"]);
                    string scores = Request.Form["scores"];
                    //反序列化
                    JsonArray vjson = (JsonArray)JsonTextParser.ParseText(scores);
                    foreach (var v in vjson.Items)
                    {
                        JsonObject vObj = (JsonObject)v;
                        int userID = Convert.ToInt32(vObj.getAttribute("userID"));
                        // An empty getScore makes the save routine store the problem as unscored
                        // (-1) with a score of 0.
                        string getScore = vObj.getAttribute("getScore").ToString();
                        // Each student is saved separately, and each call re-reads and re-saves
                        // that student's whole answer sheet. This overload writes no reply, so the
                        // branch writes its own success text after the loop.
                        SaveSingleProblemMarkScore(getScore, userID, paperID, problemID);
                    }
                    //批阅试卷记录日志
                    Nature.BLL.ActionParams ap = new Nature.BLL.ActionParams(2);
                    // Both parameters are typed PAPERPROBLEM. The problem has no name lookup, so
                    // its ID text serves as its label.
                    ap.AddParam(new Nature.BLL.ActionParam(ParamType.PAPERPROBLEM, paperID, Nature.BLL.PaperManager.GetPaper(paperID).Name));
                    ap.AddParam(new Nature.BLL.ActionParam(ParamType.PAPERPROBLEM, problemID, problemID.ToString()));
                    Nature.BLL.USERLOGManager.InsertUserLog(Convert.ToInt32(loginuserID), DateTime.Now, Request.UserHostAddress, UserLogAction.Mark_Pro, ap);

                    //5.输出JSON格式的成功函数{"success":true}
                    Response.Write("{success:true}");
                }
                else if (Action == "SaveProblemScore")
                {
                    //批阅简答题
                    int paperID = Convert.ToInt32(Request.Form["paperID"]);
                    int userID = Convert.ToInt32(Request.Form["userID"]);
                    int problemID = Convert.ToInt32(Request.Form["problemID"]);
                    // A negative score is passed through unchanged, and the save routine treats it
                    // as unmarked.
                    double score = Convert.ToDouble(Request.Form["score"]);
                    string comments = Convert.ToString(Request.Form["comments"]); 
                    // This overload writes its own JSON reply, so this branch adds no response
                    // text and no audit entry.
                    SaveSingleProblemMarkScore(score, comments, userID, paperID, problemID);
                }
                else if ("ApplyAdjustScore".Equals(Action))
                {
                    ApplyAdjustScore();
                }
                else if ("adjustFinalScore".Equals(Action))
                {
                    //调整总分
                    AdjustFinalScore();
                }
                else if ("StartAIMarkPaper".Equals(Action))
                {
                    StartAIMarkPaper();
                }
                else if ("GetAIMarkPaperProgreass".Equals(Action))
                {
                    GetAIMarkPaperProgreass();
                }
            }
        }
        catch (Exception ex)
        {
            Response.AddHeader("Error", "exception");
            //记录错误
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "MarkPaperSave.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }

    private void StartAIMarkPaper()
    {
    }

    /// <summary>
    /// 调整总分
    /// </summary>
    private void AdjustFinalScore()
    {
        // Both switches come from configuration, with false as the fallback passed to
        // Convert2Boolean.
        int loginuserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        bool isEnabledAdjustScore = Nature.BLL.ConfigManager.Convert2Boolean(Nature.BLL.ConfigManager.GetConfig("EnabledAdjustScore"),false);
        bool isEnabledApprovalAdjustScore = Nature.BLL.ConfigManager.Convert2Boolean(Nature.BLL.ConfigManager.GetConfig("EnabledApprovalAdjustScore"), false);
        // When adjustment is disabled, the request is only logged and no reply is written.
        if (!isEnabledAdjustScore)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "adjustFinalSocre", "非法请求。未开启修改分值功能");
        }
        else
        {
            int paperID = Convert.ToInt32(Request.Form["paperID"]);
            int userID = Convert.ToInt32(Request.Form["userID"]);
            // The value is shown in the log with a leading + when positive. For example, 5 prints
            // as +5 and -3 as -3.
            double adjustScore = Convert.ToDouble(Request.Form["adjustScore"]);
            string reason = Request.Form["adjustReason"].ToString();
            // isAdjust starts as true, so when approval is not enabled every adjustment is passed
            // with true.
            bool isAdjust = true;

            // With approval enabled, only holders of right item 79 keep isAdjust true. Everyone
            // else passes false to the manager.
            if (isEnabledApprovalAdjustScore)
            {
                //判断是否有修改权限
                bool hasRight = Nature.BLL.Right.GetRightItem(loginuserID, 79);
                if (hasRight)
                {
                    isAdjust = true;
                }
                else
                {
                    isAdjust = false;
                }
            }

            // This call runs in every enabled case. Only the isAdjust flag computed above differs
            // between operators.
            Nature.BLL.AnswerSheetManager.AdjustStudentFinalScore(paperID, userID, adjustScore, reason, isAdjust);
            //记录操作日志
            string msg = string.Format("调整学员{0}的{1}考试得分，{2}分",
                Nature.BLL.USERManager.GetUserById(userID).Name,
                Nature.BLL.PaperManager.GetPaperName(paperID),
                ( adjustScore>0? "+":"" )+ adjustScore.ToString());
            // The log message is passed here as formatted text, unlike the parameter lists used
            // for the marking entries.
            Nature.BLL.USERLOGManager.InsertUserLog(Convert.ToInt32(loginuserID), DateTime.Now, Request.UserHostAddress, UserLogAction.ScoreAdmin_AdjustScore, msg);
            Response.Write("{success:true }");
        }
    }
    /// <summary>
    /// Request[...] is used instead of Request.Form, so these values may also come from the query
    /// string. The logged-in user is passed as the approver together with the student and the
    /// isApprove decision.
    /// </summary>
    private void ApplyAdjustScore()
    {
        //调整总分
        int paperID = Convert.ToInt32(Request["paperID"]);
        int studentUserID = Convert.ToInt32(Request["studentUserID"]);
        // Convert.ToBoolean on a string accepts only "true" or "false", ignoring case. A null
        // value gives false, and any other text throws.
        bool isApprove = Convert.ToBoolean(Request["isApprove"]);
        int loginuserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        bool hasRight = Nature.BLL.Right.GetRightItem(loginuserID, 79);
        // Neither branch writes a reply. A refusal shows up only in the log.
        if (hasRight)
        {
            //批准请求
            Nature.BLL.AnswerSheetManager.ApplyAdjustStudentFinalScore(paperID, loginuserID, studentUserID, isApprove);


        }
        else
        {
            //拒绝请求
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "adjustFinalSocre", "非法请求。没有权限修改考试最终成绩。");
        }

    }
    /// <summary>
    /// 保存简单题批阅结果
    /// </summary>
    /// <param name="score"></param>
    /// <param name="comments"></param>
    /// <param name="pUserID"></param>
    /// <param name="pPaperID"></param>
    /// <param name="pProblemID"></param>
    private void SaveSingleProblemMarkScore(double score, string comments, int pUserID, int pPaperID, int pProblemID)
    {
        //已评分标识
        string strScored = "1";
        // A negative score means unmarked: SCORED becomes -1 and the score 0, and the per-teacher
        // averaging below is skipped.
        if(score<0)
        {
            //未评分标识
            strScored = "-1";
            score = 0;
        }
        //获得作答信息
        string strUserName = Nature.BLL.USERManager.GetUserById(pUserID).Name;
        Nature.Model.Answersheet answer = Nature.BLL.PaperAnalyseManager.GetAnswer(pPaperID, strUserName);
        // The stored results text goes through ValidXmlString before LoadXml. The loaded document
        // is then changed in place and saved back whole.
        string preResults = Nature.BLL.PaperPreviewManager.ValidXmlString(answer.Results);
        XmlDocument xmlResult = new XmlDocument();
        xmlResult.LoadXml(preResults);
        //找到带批阅的小题
        XmlElement xmlProblem = (XmlElement)xmlResult.DocumentElement.SelectSingleNode("PR[@PID=" + pProblemID + "]");
        if (xmlProblem == null)
        {
            return;
        }

        bool isSimpProblem = false;
        // Only TYPE 1 problems take part in the per-teacher score list. Other problems keep the
        // posted score as it is.
        isSimpProblem = xmlProblem.GetAttribute("TYPE") == "1";
        int teacherUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        //保存评分数据
        StringBuilder sbMarkRecords = new StringBuilder();

        if (isSimpProblem && strScored == "1")
        {
            //保存评分和评论
            XmlNode nodeMultiScores = xmlProblem.SelectSingleNode("multiscores");
            // multiscores holds one teacher_score per teacher ID. An existing entry for the
            // current teacher is overwritten; otherwise a new one is appended. Re-marking
            // therefore never adds a second entry for the same teacher.
            if (nodeMultiScores != null)
            {
                XmlNode nodeScore = nodeMultiScores.SelectSingleNode(string.Format("teacher_score[@teacherid={0}]", teacherUserID));
                XmlElement elScore = null;
                if (nodeScore != null)
                {
                    elScore = (XmlElement)nodeScore;
                }
                else
                {
                    elScore = xmlResult.CreateElement("teacher_score");
                    nodeMultiScores.AppendChild(elScore);
                }
                elScore.SetAttribute("teacherid", teacherUserID.ToString());
                elScore.SetAttribute("getscore", score.ToString());
                elScore.SetAttribute("lastupdated", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            }
            else
            {
                // On the first mark for this problem, the multiscores container is built with this
                // teacher's entry. nodeMultiScores is pointed at it for the table read below.
                XmlElement ele = xmlResult.CreateElement("multiscores");
                XmlElement elScore = xmlResult.CreateElement("teacher_score");
                elScore.SetAttribute("teacherid", teacherUserID.ToString());
                elScore.SetAttribute("getscore", score.ToString());
                elScore.SetAttribute("lastupdated", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                ele.AppendChild(elScore);

                xmlProblem.AppendChild(ele);
                nodeMultiScores = ele;
            }
            //计算最终平均分数
            double finalScore = 0;
            double scoreSum = 0;
            // Example: teachers scoring 8 and 7 give a sum of 15 over 2 entries, so the problem
            // score becomes 7.5. Scores of 1, 2 and 2 give 5/3, which rounds to 1.67.
            XmlNodeList teacherScores = xmlProblem.SelectNodes("multiscores/teacher_score");
            foreach (XmlNode nodeTheScore in teacherScores)
            {
                XmlElement elScore = nodeTheScore as XmlElement;
                scoreSum += Convert.ToDouble(elScore.GetAttribute("getscore"));
            }
            if (teacherScores.Count > 0)
            {
                // The guard avoids dividing by zero. The entry written above means at least one
                // score is present at this point.
                finalScore = Math.Round(scoreSum / teacherScores.Count, 2);
            }
            //更新分数为平均分数
            score = finalScore;
            //转换老师批阅为字符串格式
            DataTable tableTeacherScore = this.ReadTeacherScoreTable(nodeMultiScores);
            foreach (DataRow row in tableTeacherScore.Rows)
            {
                // Each row looks up the teacher's user record to show the Chinese name alongside
                // the login name.
                Nature.Model.USERINFO info = USERManager.GetUserById(Convert.ToInt32(row["teacherid"]));
                sbMarkRecords.AppendLine(string.Format("<p><span class='layui-badge-rim' style='color:blue'>{0}</span> {1}给此小题打了{2}分。</p>",
                    Convert.ToDateTime(row["lastupdated"]).ToString("yyyy-MM-dd HH:mm:ss"),
                    info.ChineseName+"["+info.Name+"]", 
                    Convert.ToDouble(row["getscore"])));
            }
        }


        //更新单个小题的答题结果
        XmlElement xmlResultProblem = (XmlElement)xmlProblem.SelectSingleNode("./RESULT");
        // RESULT holds the value that the total calculation reads. For TYPE 1 problems this is the
        // averaged score, not the posted one.
        xmlResultProblem.SetAttribute("SCORE", score.ToString());
        xmlResultProblem.SetAttribute("SCORED", strScored);
        ////更新小题的评语
        XmlNode commentsNode = xmlProblem.SelectSingleNode("COMMENTS");
        if(commentsNode != null)
        {
            // RemoveAll clears both the children and the attributes of COMMENTS before the new
            // CDATA is added.
            commentsNode.RemoveAll();
            commentsNode.AppendChild(xmlResult.CreateCDataSection(comments));
        }
        else
        {
            commentsNode = xmlResult.CreateElement("COMMENTS");
            //兼容老版本回写批阅内容
            commentsNode.AppendChild(xmlResult.CreateCDataSection(comments));

            xmlProblem.AppendChild(commentsNode);
        }

        //序列化和保存数据
        preResults = xmlResult.OuterXml;
        
       
        // The paper total is rebuilt from the PR results rather than adjusted by a difference, so
        // earlier marks on other problems are included.
        bool isScored = true;
        int index = 1;
        int i = 1;
        double totalScore = 0;
        // //PRESULT is searched anywhere in the document, and each of its children is cast to an
        // element as a problem node.
        XmlNode nodeResult = xmlResult.DocumentElement.SelectSingleNode("//PRESULT");
        foreach (XmlNode questionNode in nodeResult.ChildNodes)
        {
            //所有小题的分数之和
            double theProblemScore = 0;
            // index starts at 1 and must stay below the child count, so with N children only the
            // first N-1 are read. For example, with 5 children the first 4 are summed, and the
            // last is left out of both the total and the marked check.
            if (index < nodeResult.ChildNodes.Count)
            {
                XmlElement questionElement = (XmlElement)questionNode;
                XmlElement resultElement = (XmlElement)questionElement.SelectSingleNode("./RESULT");
                string problemScore = resultElement.GetAttribute("SCORE");
                string scored = resultElement.GetAttribute("SCORED");

                // An empty SCORE adds nothing to the total. Any SCORED value other than "1" after
                // trimming marks the whole paper as not fully scored.
                if (!string.IsNullOrEmpty(problemScore))
                {
                    totalScore += Convert.ToDouble(problemScore);
                }
                if (scored.Trim() != "1")
                {
                    isScored = false;
                }

                index++;
            }
        }

        //dynamically create the answer sheet and store it

        Nature.BLL.AnswerSheetManager.ModifyAnswerSheet(preResults, strUserName, pPaperID, totalScore, isScored);
        //保存成功
        JsonObject retData = new JsonObject();
        // The reply gives the new paper total as text, the fully-marked flag and the HTML mark
        // records. The records stay empty for non-TYPE 1 problems and for unmarked saves.
        retData.setAttribute("success", true);
        retData.setAttribute("getScore", totalScore.ToString());
        retData.setAttribute("isScored", isScored);
        retData.setAttribute("mark_records", sbMarkRecords.ToString());
        Response.Write(retData.ToString());
    }
    /// <summary>
    /// Reads each teacher_score child into a row of teacherid, getscore and lastupdated. A null
    /// node gives an empty table that still has the three columns. Values are converted strictly,
    /// so a missing or malformed attribute (GetAttribute returns an empty string) throws.
    /// </summary>
    private DataTable ReadTeacherScoreTable(XmlNode nodeMultiScores)
    {
        DataTable table = new DataTable();

        table.Columns.Add("teacherid", typeof(System.Int32));
        table.Columns.Add("getscore", typeof(System.Double));
        table.Columns.Add("lastupdated", typeof(System.DateTime));
        if (nodeMultiScores != null)
        {
            XmlNodeList teacherScores = nodeMultiScores.SelectNodes("teacher_score");
            foreach (XmlNode nodeTheScore in teacherScores)
            {
                XmlElement elScore = nodeTheScore as XmlElement;
                table.Rows.Add(new object[]{
                   Convert.ToInt32(elScore.GetAttribute("teacherid")),
                   Convert.ToDouble(elScore.GetAttribute("getscore")),
                   Convert.ToDateTime(elScore.GetAttribute("lastupdated")),
               });
            }


        }
        return table;
    }

    /// <summary>
    /// 保存多个小题的批阅结果到数据库
    /// </summary>
    ///<param name="paperID"></param> 
    ///<param name="studentUserID"></param> 
    ///<param name="scores"></param> 
    private void SaveMultiProblemMarkScore(int paperID, int studentUserID, string scores, out double oldScore, out double newGetScore)
    {
        //获得作答信息
        string strUserName = Nature.BLL.USERManager.GetUserById(studentUserID).Name;
        Nature.Model.Answersheet answer = Nature.BLL.PaperAnalyseManager.GetAnswer(paperID, strUserName);
        // oldScore is taken from the stored sheet before any change, so the caller can report both
        // the before and after totals.
        oldScore = answer.Score;
        // With no stored results there is nothing to mark: the method logs, sets the new score to
        // 0 and returns without saving.
        if (string.IsNullOrEmpty(answer.Results))
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "SaveMultiProblemMarkScore", "学生没有作答，无法批改试卷。");
            newGetScore = 0;
            return;
        }
        string preResults = Nature.BLL.PaperPreviewManager.ValidXmlString(answer.Results);
        XmlDocument xmlResult = new XmlDocument();
        xmlResult.LoadXml(preResults);

        // All posted items are applied to the one loaded document, which is saved once after the
        // loop.
        JsonArray vjson = (JsonArray)JsonTextParser.ParseText(scores);
        //保存老师输入的分数到数据库，先保存分数后计算总分数，有的题可能是综合题，获得小题得分
        foreach (var v in vjson.Items)
        {
            JsonObject vObj = (JsonObject)v;
            int problemID = Convert.ToInt32(vObj.getAttribute("problemID"));
            string getScore = vObj.getAttribute("getScore").ToString();
            //已评分标识
            string strScored = "1";
            // An empty score stores that problem as unscored (-1) with a value of 0.
            if (string.IsNullOrEmpty(getScore))
            {
                //未评分标识
                strScored = "-1";
                getScore = "0";
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "SaveMuiltiProblemMarkScore", "例外空分值："+getScore+"|"+studentUserID+"||"+paperID+"|"+problemID);
            }
            // Each problem's mark is sent to ModifyTestResult with the teacher's ID and an empty
            // comment before the XML is updated.
            int teacherUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
            string comments = string.Empty;

            //老师批阅
            Nature.BLL.AnswerSheetManager.ModifyTestResult(paperID, teacherUserID, studentUserID, problemID, Convert.ToDouble(getScore), comments);

            //为了计算最终要用到分数和批阅状态
            XmlElement xmlProblem = (XmlElement)xmlResult.DocumentElement.SelectSingleNode("PR[@PID=" + problemID + "]");
            // A problem ID not found in the XML is skipped only after the ModifyTestResult call,
            // so it still reaches that store but not the totals.
            if (xmlProblem == null)
            {
                continue;
            }
            XmlElement xmlResultProblem = (XmlElement)xmlProblem.SelectSingleNode("./RESULT");
            xmlResultProblem.SetAttribute("SCORE", getScore);
            xmlResultProblem.SetAttribute("SCORED", strScored);

        }
        //序列化和保存数据
        preResults = xmlResult.OuterXml;
        //初始化总成绩
        //只有试卷所有小题都已经批阅，那么整个试卷便可以认为批阅完毕
        //是否已经批阅了所有的小题
        //已经批阅了的小题数，已经批阅后，批阅状态为“1”
        bool isScored = true;
        int index = 1;
        int i = 1;
        double totalScore = 0;
        //所有小题的分数之和
        XmlNode nodeResult = xmlResult.DocumentElement.SelectSingleNode("//PRESULT");

        // The same summation as in the other save routines applies: only the first N-1 PRESULT
        // children count toward the total and the marked flag.
        foreach (XmlNode questionNode in nodeResult.ChildNodes)
        {
            if (index < nodeResult.ChildNodes.Count)
            {
                XmlElement questionElement = (XmlElement)questionNode;
                XmlElement resultElement = (XmlElement)questionElement.SelectSingleNode("./RESULT");
                string problemScore = resultElement.GetAttribute("SCORE");
                string scored = resultElement.GetAttribute("SCORED");

                if (!string.IsNullOrEmpty(problemScore))
                {
                    totalScore += Convert.ToDouble(problemScore);

                }
                if (scored.Trim() != "1")
                {
                    isScored = false;
                }

                index++;
            }
        }

        //动态生成答题信息并保存
        newGetScore = totalScore;
        Nature.BLL.AnswerSheetManager.ModifyAnswerSheet(preResults, strUserName, paperID, newGetScore, isScored);
        // The before and after totals are logged at error level, for example a total moving from
        // 60 to 72.5.
        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "MarkPaperSave.SaveMultiProblemMarkScore", "批改试卷调试：" + string.Format("试卷:{0}|学员:{1}|总分数从{2}到{3}", paperID, studentUserID, oldScore, newGetScore));
    }

    /// <summary>
    /// 保存单个小题的批阅结果到数据库，小题本身应该是批阅状态
    /// </summary>
    ///<param name="pValue"></param> 
    ///<param name="pUserID"></param> 
    ///<param name="pPaperID"></param> 
    ///<param name="pProblemID"></param> 
    private void SaveSingleProblemMarkScore(string pValue, int pUserID, int pPaperID, int pProblemID)
    {
        //已评分标识
        string strScored = "1";
        // An empty value stores the problem as unscored (-1) with 0.
        if (string.IsNullOrEmpty(pValue))
        {
            //未评分标识
            strScored = "-1";
            pValue = "0";
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "SaveSingleProblemMarkScore", "例外空分值：" + pValue + "|" + pUserID + "||" + pPaperID + "|" + pProblemID);
        }
        //初始化总分数
        double oldScore = 0, newGetScore = 0;
        // Unlike the other overloads, this one calls ModifyTestResult before loading the sheet. It
        // also loads the raw Results text without passing it through ValidXmlString.
        int teacherUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        string comments = string.Empty;
        //老师批阅
        Nature.BLL.AnswerSheetManager.ModifyTestResult(pPaperID,   teacherUserID, pUserID, pProblemID, Convert.ToDouble(pValue), comments);
        string strUserName = Nature.BLL.USERManager.GetUserById(pUserID).Name;
        Nature.Model.Answersheet answer = Nature.BLL.PaperAnalyseManager.GetAnswer(pPaperID, strUserName);
        oldScore = answer.Score;
        string preResults = answer.Results;
        XmlDocument xmlResult = new XmlDocument();
        xmlResult.LoadXml(preResults);
        //找到带批阅的小题
        XmlElement xmlProblem = (XmlElement)xmlResult.DocumentElement.SelectSingleNode("PR[@PID=" + pProblemID + "]");
        // If the problem is missing, the method returns after ModifyTestResult has already run,
        // leaving the sheet and its total unchanged.
        if (xmlProblem == null)
        {
            return;
        }
        XmlElement xmlResultProblem = (XmlElement)xmlProblem.SelectSingleNode("./RESULT");
        xmlResultProblem.SetAttribute("SCORE", pValue);
        xmlResultProblem.SetAttribute("SCORED", strScored);


        //序列化和保存数据
        preResults = xmlResult.OuterXml;
        //初始化总成绩
        //只有试卷所有小题都已经批阅，那么整个试卷便可以认为批阅完毕
        //是否已经批阅了所有的小题
        //已经批阅了的小题数，已经批阅后，批阅状态为“1”
        bool isScored = true;
        int index = 1;
        int i = 1;
        double totalScore = 0;
        //所有小题的分数之和
        XmlNode nodeResult = xmlResult.DocumentElement.SelectSingleNode("//PRESULT");

        // The totals loop matches the other routines, so the last PRESULT child is not read.
        foreach (XmlNode questionNode in nodeResult.ChildNodes)
        {
            //所有小题的分数之和
            double theProblemScore = 0;
            if (index < nodeResult.ChildNodes.Count)
            {
                XmlElement questionElement = (XmlElement)questionNode;
                XmlElement resultElement = (XmlElement)questionElement.SelectSingleNode("./RESULT");
                string problemScore = resultElement.GetAttribute("SCORE");
                string scored = resultElement.GetAttribute("SCORED");

                if (!string.IsNullOrEmpty(problemScore))
                {
                    totalScore += Convert.ToDouble(problemScore);

                }
                if (scored.Trim() != "1")
                {
                    isScored = false;
                }

                index++;
            }
        }

        //动态生成答题信息并保存
        Nature.BLL.AnswerSheetManager.ModifyAnswerSheet(preResults, strUserName, pPaperID, totalScore, isScored);
        // newGetScore only feeds the log lines below. This overload writes no response and leaves
        // the reply to its caller.
        newGetScore = totalScore;
        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "MarkPaperSave.aspx.cs", "批改试卷调试：" + string.Format("TeacherID:{0}PaperID:{1},StudentID:{2},ProblemID{3},ProblemScore:{4}", teacherUserID, pPaperID, pUserID, pProblemID, pValue));
        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "MarkPaperSave.aspx.cs", "批改试卷调试：" + string.Format("试卷:{0}|学员:{1}|总分数从{2}到{3}", pPaperID, pUserID, oldScore, newGetScore));
    }
}
