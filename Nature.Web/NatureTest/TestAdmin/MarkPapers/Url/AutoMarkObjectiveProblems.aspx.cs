/*
 * Re-marks every answer sheet of one paper on a background thread and lets the browser poll for
 * progress. Page_Load sends each request one of three ways: action=GetProgress returns a detailed
 * JSON status, startThread=true sets up the session counters and starts MarkProblems on a new
 * thread, and any other request gets a shorter progress report from ResponseExportUsersDetails.
 * MarkProblems reads each sheet's XML, scores every PR element according to its problem type,
 * writes SCORE and SCORED attributes, and saves the sheet with its total. The worker and the
 * polling requests share state only through Session keys: curUserIndex, totalUserIndex,
 * markProblemsThread, markpaper_current_studentname and markpaper_messages. When a poll sees the
 * current count reach the total, it aborts the thread and removes the keys.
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
using System.Collections.Generic;
using Nature.Common;
using Nature.BLL;
using System.Threading;
using System.Text.RegularExpressions;
using System.Web.SessionState;
using Nature.Common.Json;
using System.Text;
using Nature.Model;
using Nature.Model.Test;
using Nature.Plugin;

/// <summary>
/// Implements IRequiresSessionState so that both the polling handlers and the marking thread can
/// read and write the session counters.
/// </summary>
public class NatureTest_TestAdmin_MarkPapers_Url_AutoMarkObjectiveProblems : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Typed access to the request's profile object.
    /// </summary>
    protected new System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }           
    }
    /// <summary>
    /// Typed access to the application instance, used to call CompleteRequest after a progress
    /// response has been flushed.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }
    /// <summary>
    /// The request is handled only when CheckUser.checkUserTimeOut returns true; otherwise nothing
    /// is written to the response.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (CheckUser.checkUserTimeOut())
            {
                string action = Request["action"];
                // Calling Equals on the literal keeps a missing action parameter from throwing;
                // any other action falls through to the startThread check.
                if ("GetProgress".Equals(action))
                {
                    //获取阅卷进度
                    GetProgress();
                    return;
                }

                // Any value other than "true" is treated as a plain progress poll and goes to
                // ResponseExportUsersDetails.
                if (Request["startThread"].ToString() == "true")
                {
                    int paperID = Convert.ToInt32(Request.Form["paperID"]);

                    int curUserIndex = 0;
                    int totalUserIndex = 0;
                    // When both counters already exist, a run has been started in this session
                    // before; equal counters mean that run is finished, for example current 30 and
                    // total 30, so the counters are reset and a new run may start.
                    if (Session["curUserIndex"] != null && Session["totalUserIndex"] != null)
                    {
                        curUserIndex = Convert.ToInt32(Session["curUserIndex"]);
                        totalUserIndex = Convert.ToInt32(Session["totalUserIndex"]);
                        if (curUserIndex == totalUserIndex)
                        {
                            Session["curUserIndex"] = 0;
                            // The total is the row count of GetMarkStudents with an empty filter;
                            // pollers treat the run as finished once curUserIndex reaches this
                            // number.
                            Session["totalUserIndex"] = AnswerSheetManager.GetMarkStudents(paperID, "").Rows.Count;
                        }
                        else
                        {
                            //提示用户正在批卷
                            JsonObject job = new JsonObject();
                            job.setAttribute("success", true);
                            job.setAttribute("current", curUserIndex);
                            job.setAttribute("total", totalUserIndex);
                            job.setAttribute("msg", "正在进行自动批改，请等待。");
                            // While a run is still going, the current counts are returned and no
                            // second thread is started, so the client can simply keep polling.
                            Response.Write(job.ToString());
                            return;
                        }
                    }
                    else
                    {
                        // First run in this session: the counters are created from zero.
                        Session["curUserIndex"] = 0;
                        //获取本次批卷要批全班学生数
                        Session["totalUserIndex"] = AnswerSheetManager.GetMarkStudents(paperID, "").Rows.Count;
                    }
                    
                    
                    bool remarkSubjectiveProblem = false;
                    // Only the exact string "true" turns this option on; a missing or differently
                    // cased value leaves it false.
                    if ("true".Equals(Request.Form["RemarkSubjective"]))
                    {
                        //标记需要重批主观题
                        remarkSubjectiveProblem = true;
                    }
                    bool aiMark = false;
                    if ("true".Equals(Request.Form["aimark"]))
                    {
                        // The AI path clears the previous message log up front; in both paths
                        // MarkProblems overwrites the log with its own messages as it goes.
                        Session["markpaper_messages"] = null;
                        aiMark = true;
                    }
                    // The lambda captures paperID and both flags. A ThreadAbortException is
                    // swallowed because the polling handlers abort the thread once marking is
                    // done. Any other failure is logged and curUserIndex is set to totalUserIndex,
                    // so the next poll reports completion and clears the session state.
                    ThreadStart ts = new ThreadStart(() =>
                    {
                        try
                        {
                            MarkProblems(paperID, remarkSubjectiveProblem, aiMark);
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception tex)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "AutoMarkObjectiveProblems.aspx", tex.Message + "\n" + tex.StackTrace);
                            Session["curUserIndex"] = Session["totalUserIndex"];
                        }
                    });
                    // The thread is kept in Session so that a later polling request can reach it
                    // and abort it.
                    Session["markProblemsThread"] = new System.Threading.Thread(ts);
                    ((Thread)Session["markProblemsThread"]).Start();

                    // The response returns at once, before any marking is done; the client learns
                    // the results by polling.
                    Response.Write("{success:true,start:true}");//线程已经开启
                }
                else
                {
                    ResponseExportUsersDetails();
                }

            }
        }
        catch (Exception ex)
        {
            // The Error header lets the client tell a failure apart from a normal JSON reply,
            // because the body then holds plain text.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "AutoMarkObjectiveProblems.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);

        }
    }


    /// <summary>
    /// 获取答卷自动阅卷进度
    /// </summary>
    private void GetProgress()
    {
        // Clears any buffered output so the reply contains only the JSON.
        Response.Clear();
        Response.ContentType = "application/json";
        // Both session counters must exist; otherwise the ToString call throws into the Page_Load
        // catch. The run counts as finished when current is greater than or equal to total. The
        // worker is then aborted, and its lambda swallows the abort.
        if (Convert.ToInt32(HttpContext.Current.Session["totalUserIndex"].ToString()) <= Convert.ToInt32(HttpContext.Current.Session["curUserIndex"].ToString()))
        {
            ((Thread)Session["markProblemsThread"]).Abort();

            //批卷完成
            string msg = "试卷中的客观题批改完成";
            // A total of zero means no student rows were found, so a different completion message
            // is sent.
            if (HttpContext.Current.Session["totalUserIndex"].ToString() == "0")
                msg = "试卷中没有发现未批改的客观题";
            JsonObject job = new JsonObject();
            job["success"] = true;
            job["msg"] = msg;

            // The completion reply is built by hand as a string with unquoted keys.
            Response.Write("{success:true,msg:\"" + msg + "\"} ");

            // Removing the keys makes the next startThread request take the fresh-start branch in
            // Page_Load.
            Session.Remove("totalUserIndex");
            Session.Remove("curUserIndex");
            Session.Remove("markProblemsThread");
        }
        else
        {
            // The in-progress reply carries the counts, the name of the student being marked and
            // the HTML message log collected by MarkProblems.
            JsonObject job = new JsonObject();
            job["success"] = true;
            job.setAttribute("total", Convert.ToInt32(Session["totalUserIndex"]));
            job.setAttribute("current", Convert.ToInt32(Session["curUserIndex"]));
            job["studentname"] = Util.GetString(Session["markpaper_current_studentname"]);
            job["messages"] = Util.GetString(Session["markpaper_messages"]);
            Response.Write(job.ToString());
            Response.Flush();
            // Returns early, so the shared Flush and CompleteRequest below run only on the
            // completion path.
            ApplicationInstance.CompleteRequest();
            return;
        }
        Response.Flush();
        ApplicationInstance.CompleteRequest();
    }

    /// <summary>
    /// 批阅试题
    /// </summary>
    /// <param name="pPaperID">试卷id</param>
    /// <param name="isRemarkSubjectiveProblem">是否重新批阅主观题</param>
    /// <param name="isAIMarkProblem">是否使用AI批阅简答题</param>
    private void MarkProblems(int pPaperID, bool isRemarkSubjectiveProblem, bool isAIMarkProblem)
    {
        int totalUserIndex = Convert.ToInt32(Session["totalUserIndex"]);
        StringBuilder msg = new StringBuilder();
        int userIndex = 0;
        // Each row supplies STUDENTID, which is used as the user name for lookup and saving, and
        // RESULTS, which holds the answer-sheet XML.
        DataTable dt = AnswerSheetManager.GetStudentAnswerByPidandScored(pPaperID);
        foreach (DataRow r in dt.Rows)
        {
            String studentName = r["STUDENTID"].ToString();
            String xmlAns = r["RESULTS"].ToString();
            // Empty sheets are still counted, so the progress count can reach the total even when
            // there is nothing to mark.
            if (String.IsNullOrEmpty(xmlAns))
            {
                userIndex++;
                Session["curUserIndex"] = userIndex;
                continue;//空卷
            }
            USERINFO user = USERManager.GetUserByName(studentName);
            // A sheet whose user cannot be found is skipped and counted in the same way.
            if (user == null)
            {
                userIndex++;//没检索到人
                Session["curUserIndex"] = userIndex;
                continue;
            }


            int userID = user.UserID;
            // Published for the progress poll so the client can show who is being marked.
            Session["markpaper_current_studentname"] = user.Name + "（" + user.ChineseName + "）";
            // Problem data is keyed by problem ID. Every PID on the sheet must be present; a
            // missing one throws, which ends the thread through its catch.
            Dictionary<int, ProblemCache> pcs = CacheManager.GetCache_StudentPaperProblems(pPaperID,userID);
            XmlDocument xmlAnsDoc = new XmlDocument();
            xmlAnsDoc.LoadXml(xmlAns);
            XmlNode anspn = xmlAnsDoc.DocumentElement.SelectSingleNode("//PRESULT");
            string strOldPresult = anspn.InnerText;
            double totalScore = 0.0;
            // Starts as true and is set to false when an unhandled type is found or an AI call
            // fails. The final value is passed to ModifyAnswerSheet.
            Boolean remarkUser = true;

            // Only PR elements that are direct children of the root are scored.
            XmlNodeList resultNodes = xmlAnsDoc.DocumentElement.SelectNodes("PR");
            //一级遍历，同卷的    

            foreach (XmlNode item in resultNodes)
            {
                double curprscore = 0;
                 XmlElement curpr = (XmlElement)item;
                                        int pid = Convert.ToInt32(curpr.GetAttribute("PID"));
                                        ProblemCache curproblem = pcs[pid];
                double mark = 0.0;
                // The first two branches test the cached problem type, and the later branches test
                // this TYPE attribute, so the cached type takes precedence.
                string realtype = curpr.GetAttribute("TYPE").Trim();
                string problemStudentAnswer = 
                curpr.SelectSingleNode("ANSWER/MAIN").InnerText;//本次考试学生作答
                #region 客观题自动评分
                // The RESULT child receives SCORE and SCORED; problems that are not re-marked read
                // their previous SCORE from it.
                XmlElement point = (XmlElement)curpr.SelectSingleNode("./RESULT");
                if (curproblem.Type== ProblemCache.ProblemType.Fillblank || curproblem.Type== ProblemCache.ProblemType.Judge)
                {
                    // All or nothing: the student answer must equal the first key exactly,
                    // including case and spaces.
                    if (curproblem.Keys[0] == problemStudentAnswer)//curproblem.Keys指标准答案列表
                    {
                        mark = Convert.ToDouble(curproblem.Mark);
                    }
                    else
                    {
                        mark = 0;
                    }
                    // "#0.0" writes one decimal place, for example 2.5 becomes "2.5" and 0 becomes
                    // "0.0".
                    point.SetAttribute("SCORE", mark.ToString("#0.0"));
                    point.SetAttribute("SCORED", "1");
                    totalScore += mark;
                }
                else if (curproblem.Type== ProblemCache.ProblemType.MultiChoice)
                {
                    //stuChoices 学生作答
                    string[] stuChoices = problemStudentAnswer.Split(',');
                    //staAnswereds 标准答案
                    List<String> staAnswereds = new List<string>();
                    // All keys are flattened into one list of choices, so the keys "1,2" and "3"
                    // act like "1,2,3".
                    foreach (String key in curproblem.Keys)//可能有多个标准答案，目前即使是多选题也只有一个标准答案，格式如“1，2，3”
                    {
                        string[] keyChoices = key.Split(',');
                        foreach (string choice in keyChoices)
                        {
                            staAnswereds.Add(choice);
                        }
                    }

                    // errorstaIndex counts student choices that are not in the key. The choices
                    // left in staAnswereds afterwards are key choices the student missed. For
                    // example, key "1,2,3" and answer "1,3,4" give one extra choice and one missed
                    // choice, so the mark is 0. Only an exact set match earns full marks.
                    int errorstaIndex = 0;
                    int errorstuIndex = 0;
                    foreach (string choice in stuChoices)
                    {
                        if (staAnswereds.Contains(choice))
                        {
                            // Remove deletes a single occurrence, so the answer "1,1" against the
                            // key "1" counts the second "1" as an error.
                            staAnswereds.Remove(choice);
                        }
                        else
                        {
                            errorstaIndex++;
                        }
                    }
                    
                    errorstuIndex = staAnswereds.Count;
                    if (errorstaIndex == 0 && errorstuIndex==0)
                    {
                        mark = Convert.ToDouble(curproblem.Mark);
                    }
                    else
                    {
                        mark = 0;
                    }
                    point.SetAttribute("SCORE", mark.ToString("#0.0"));
                    point.SetAttribute("SCORED", "1");
                    totalScore += mark;
                }
                else if (realtype.Trim() == "3")
                {
                    #region 重批判断填空题
                    // Per-item scoring runs only when re-marking is requested; otherwise the
                    // stored SCORE is reused below.
                    if (isRemarkSubjectiveProblem)
                    {
                        List<string> stuAnswereds = new List<string>();//存放学生每项判断填空答案
                        XmlNode subsNode = curpr.SelectSingleNode("ANSWER/SUBS");
                        string strAnsXml = subsNode == null ? string.Empty : subsNode.OuterXml;
                        if (!string.IsNullOrEmpty(strAnsXml))
                        {
                            // Only an outer XML that begins with exactly "<SUBS>" is read as SUB
                            // elements. Any other non-empty SUBS, for example one with attributes,
                            // falls back to splitting MAIN on commas.
                            if (strAnsXml.StartsWith("<SUBS>"))
                            {
                                XmlDocument xmlAnsSubs = new XmlDocument();
                                xmlAnsSubs.LoadXml(strAnsXml);
                                XmlNodeList nodes = xmlAnsSubs.DocumentElement.SelectNodes("SUB");
                                foreach (XmlNode subNode in nodes)
                                {
                                    stuAnswereds.Add(subNode.InnerText);
                                }
                            }
                            else
                            {
                                string[] answerParts = problemStudentAnswer.Split(',');
                                foreach (string answerPart in answerParts)
                                {
                                    stuAnswereds.Add(answerPart);
                                }
                            }
                        }
                        
                        
                        List<string> proResults = new List<string>();//存放有标准答题结果

                        foreach (String key in curproblem.Keys)//每一个答案对应的标准答案可能含可选项，如“A|B”，因此要用循环比较
                        {
                            // NoHTML is applied to the keys only; student answers are compared as
                            // entered, apart from trimming.
                            proResults.Add(PROBLEMLoader.NoHTML(key));
                        }
                        int count = proResults.Count;
                        int markCount = 0;
                        int stuIndex = 0;
                        // Keys and answers are matched by position. Extra student answers are
                        // ignored, and a missing answer counts as wrong for that key.
                        foreach (string problemResult in proResults)//标准答案
                        {
                           
                            if (stuIndex < stuAnswereds.Count)//学生答案
                            {
                                string curResult = problemResult;
                                // A key such as "A|B" accepts either alternative. The student
                                // answer is trimmed but the alternatives are not, so a space
                                // around the bar stops that alternative from matching.
                                string[] curstaAnswereds = curResult.Trim().Split('|');
                                
                                foreach (string curPro in curstaAnswereds)//每个小判断填空可能有可选答案，如“A|B”，因此需要循环
                                {
                                    
                                    if (curPro.Equals(stuAnswereds[stuIndex].Trim()))//注意不需要Nohtml
                                    {
                                        markCount++;
                                        break;
                                    }
                                }

                            }
                            stuIndex++;
                        }



                        // The mark is proportional to the correct items. For example, 2 of 3 items
                        // correct with Mark 6 gives 2/3*6 = 4. Fractions are rounded to two
                        // decimals here but written with one, so 3.33 is stored as "3.3" while the
                        // total adds 3.33.
                        mark = (Math.Round((double)markCount / (double)count * Convert.ToDouble(curproblem.Mark), 2));
                        point.SetAttribute("SCORE", mark.ToString("#0.0"));
                        point.SetAttribute("SCORED", "1");
                        totalScore += mark;
                    }
                    else
                    {
                        // Without re-marking, the existing SCORE is added to the total, or 0 if it
                        // is absent.
                        double tempSorce = 0.0;
                        string tm = point.GetAttribute("SCORE");
                        if (!String.IsNullOrEmpty(tm))
                        {
                            tempSorce = Convert.ToDouble(tm);
                        }
                        totalScore += tempSorce;
                    }
                    #endregion
                }
                else if (realtype.Trim() == "1")
                {
                    #region 重批简答题
                    // Short-answer scoring uses the first method that applies: the AI when
                    // requested, otherwise score points when the problem defines them, otherwise
                    // edit distance to the first key.
                    if (isRemarkSubjectiveProblem)
                    {
                        bool aiFailed = false;
                        // An empty answer scores 0 without calling the AI.
                        if (String.IsNullOrEmpty(problemStudentAnswer))
                        {
                            mark = 0;
                        }
                        else
                        {
                            double curTopicScore = Convert.ToDouble(curproblem.Mark);
                            if (isAIMarkProblem)
                            {
                                string prob = curproblem.Main;
                                string std = curproblem.Keys[0];
                                string stuans = problemStudentAnswer;
                                string aiQuery = string.Empty;
                                //ai批卷
                                aiQuery += "【任务】参考标准答案或评分点给学生的作答进行打分。\n";
                                aiQuery += "【题干】" + prob + "\n";
                                aiQuery += "【答案】" + std + "\n";
                                aiQuery += "【满分】：" + curTopicScore + "分。";
                                aiQuery += "【学生答案】：" + stuans + "\n";
                                aiQuery += "【返回Json格式】{success:true,getscore:5.5,reason:\"评分理由\"}},不要有多余的字符。";
                                try
                                {
                                    string aiResult = AIHandler.Call(aiQuery);
                                    JsonObject aiResponse = JsonTextParser.ParseText(aiResult) as JsonObject;
                                    // The reply is read as a chat-completion response, and the
                                    // text is taken from choices[0].message.content.
                                    JsonArray choices = aiResponse.getAttribute("choices") as JsonArray;
                                    JsonObject firstChoice = choices.Items[0] as JsonObject;
                                    JsonObject message = firstChoice.getAttribute("message") as JsonObject;
                                    string rec_text = message.getAttribute("content").ToString();
                                    // Everything outside the first "{" and the last "}" is cut
                                    // off. If there is no brace, Substring throws and the catch
                                    // below handles it.
                                    rec_text = rec_text.Substring(rec_text.IndexOf("{"), rec_text.LastIndexOf("}") - rec_text.IndexOf("{") + 1);
                                    Logger.Log(Logger.LEVEL.INFO, "MarkProblems.AIMark", "studnet_name;" + studentName + ",ProblemID:" + pid + ",AI阅卷结果" + rec_text);
                                    JsonObject markResult = JsonTextParser.ParseText(rec_text) as JsonObject;
                                    // getscore is used as returned and is not limited to the full
                                    // mark.
                                    mark = Convert.ToDouble(markResult.getAttribute("getscore"));
                                    msg.AppendLine(user.Name + "(" + user.ChineseName + ")第" + curproblem.Index + "题，AI自动评分：" + mark + "分<br>");
                                    Session["markpaper_messages"] = msg.ToString();
                                }
                                catch (Exception e)
                                {
                                    // On any failure the previous SCORE, or 0, goes into the total
                                    // and the RESULT attributes stay unchanged. remarkUser becomes
                                    // false for the whole sheet.
                                    Logger.Log(Logger.LEVEL.ERROR, "MarkProblems.AIMark", "AI阅卷失败！" + e.Message + e.StackTrace);
                                    aiFailed = true;
                                    remarkUser = false;
                                    mark = 0;
                                    string oldScore = point.GetAttribute("SCORE");
                                    if (!String.IsNullOrEmpty(oldScore))
                                    {
                                        mark = Convert.ToDouble(oldScore);
                                    }
                                    msg.AppendLine(user.Name + "(" + user.ChineseName + ")第" + curproblem.Index + "题，AI评分失败，未评分。<br>");
                                    Session["markpaper_messages"] = msg.ToString();
                                }
                            }
                            //存在评分点的情况下
                            else if (!String.IsNullOrEmpty(curproblem.ScorePoints))
                            {
                                double curGetScore = 0;
                                double curTotalScore = 0;
                                #region 计算分值点分
                                // Matches score tags such as "(2分)" or "（1.5 分）" with half- or
                                // full-width brackets. The text before each tag is that point's
                                // description.
                                string scorePointRegex = @"[\(（]{1}[\s]*(?<score>[\d]+[.]{0,1}[\d]*)[\s]*分[\s]*[\)）]{1}";
                                MatchCollection mes = Regex.Matches(curproblem.ScorePoints, scorePointRegex);
                                Dictionary<string, double> proScorePoints = new Dictionary<string, double>();
                                //分割评分描述以及分值
                                int start = 0;
                                foreach (Match me in mes)
                                {
                                    // Each description is the text between the end of the previous
                                    // tag and the start of this one, with HTML stripped.
                                    string scorePoint = curproblem.ScorePoints.Substring(start, me.Index - start);
                                    scorePoint = PROBLEMBuilder.TrimHtml(scorePoint);
                                    // Turning "&amp;" into "&" lets an encoded ampersand act as
                                    // the AND separator when the description is matched below.
                                    scorePoint = scorePoint.Replace("&amp;", "&").Replace("<p>", "").Replace("</p>", "").Replace("</div>", "").Replace("<div>", "");
                                    start = me.Index + me.Length;
                                    double pointScore = Convert.ToDouble(me.Groups["score"].Value);
                                    curTotalScore += pointScore;
                                    // Two points with identical description text make Add throw,
                                    // which ends the thread through its catch.
                                    proScorePoints.Add(scorePoint, pointScore);
                                }
                                #endregion
                                #region 匹配评分点
                                foreach (KeyValuePair<string, double> single in proScorePoints)
                                {
                                    string sing = single.Key;
                                    double value = single.Value;
                                    // In a description, '|' separates alternatives and '&'
                                    // separates terms that must all appear in the answer as
                                    // case-sensitive substrings. The first alternative that fully
                                    // matches earns the point's value once.
                                    string[] ors = sing.Split('|');

                                    foreach (string or in ors)
                                    {
                                        string[] ands = or.Split('&');
                                        bool bl = true;
                                        foreach (string and in ands)
                                        {
                                            if (!problemStudentAnswer.Contains(and))
                                            {
                                                bl = false;
                                                break;
                                            }
                                        }
                                        if (bl)
                                        {
                                            curGetScore += value;
                                            break;
                                        }
                                    }

                                }
                                #endregion
                                // The earned points are scaled to the problem's mark. For example,
                                // points worth 2 and 3 with 3 earned and Mark 10 give 10*3/5 = 6.
                                // If no tags were found, the mark stays 0.
                                if (curTotalScore > 0)
                                    mark = Math.Round((curTopicScore * curGetScore) / curTotalScore, 2);

                            }
                            else
                            {
                                // Similarity is one minus distance over key length. For example,
                                // distance 3 to a 10-character key gives 0.7, which times Mark 5
                                // is 3.5. A distance longer than the key would go negative, so it
                                // is clamped to 0.
                                int distance = SimilarityScanUtility.EditDistance(curproblem.Keys[0], problemStudentAnswer);
                                double tempMark = 1.0 - Convert.ToDouble(distance) / Convert.ToDouble(curproblem.Keys[0].Length);
                                if (tempMark < 0)
                                    tempMark = 0;
                                mark = Math.Round(tempMark * Convert.ToDouble(curproblem.Mark), 2);
                            }

                        }
                        // After an AI failure the old RESULT attributes are kept, so the stored
                        // score matches what was added to the total.
                        if (!aiFailed)
                        {
                            // Short-answer scores are written with two decimals, unlike the
                            // one-decimal format of the other branches.
                            point.SetAttribute("SCORE", mark.ToString("#0.00"));
                            point.SetAttribute("SCORED", "1");
                        }
                        totalScore += mark;
                    }
                    else
                    {
                        double tempSorce = 0.0;
                        string tm = point.GetAttribute("SCORE");
                        if (!String.IsNullOrEmpty(tm))
                        {
                            tempSorce = Convert.ToDouble(tm);
                        }
                        totalScore += tempSorce;
                    }
                    #endregion
                }
                else
                {
                    // Types not handled above keep their old score, and remarkUser becomes false
                    // for the whole sheet.
                    remarkUser = false;
                    double tempSorce = 0.0;
                    string tm = point.GetAttribute("SCORE");
                    if (!String.IsNullOrEmpty(tm))
                    {
                        tempSorce = Convert.ToDouble(tm);
                    }
                    totalScore += tempSorce;
                }
                #endregion
            }
            // The serialized sheet now includes every SCORE and SCORED attribute changed above.
            string studentAnswer = xmlAnsDoc.OuterXml;

            
            msg.AppendLine(user.Name + "(" + user.ChineseName + ")总得分：" + totalScore + "分。<br>");
            Session["markpaper_messages"] = msg.ToString();
            //写入到数据库
            AnswerSheetManager.ModifyAnswerSheet(studentAnswer, studentName, pPaperID, totalScore, remarkUser);
            
            // The counter advances only after the sheet is saved, so a poll never reports a
            // student whose save has not happened yet.
            Session["curUserIndex"] = userIndex + 1;

            // A short pause between students.
            Thread.Sleep(2);
            userIndex++;
        }
    }


    /// <summary>
    /// 获取试卷学生卷答各题目判别关键字答案
    /// </summary>
    /// <param name="pPaperID">试卷ID</param>
    /// <param name="userID">用户ID</param>
    /// <param name="XmlDoc">学生试卷文档</param>
    /// <param name="partitionBignums">试题群体编号</param>
    /// <param name="ProblemByIds">试题所对应的标准答案</param>
    private void GetStudentAnswer(int pPaperID, int userID, out XmlDocument XmlDoc, out Dictionary<int, int> partitionBignums, out Dictionary<int, string> ProblemByIds)
    {
        // Loads the paper XML for one user and fills two maps. One maps each problem ID to a
        // display form of its key. The other numbers each feature partition 1, 2, 3 and so on, in
        // the order the partitions first appear.
        string sql = TestPaperStudents.GetStudentPaperProblem(pPaperID, userID);
        
        XmlDoc = new XmlDocument();
        XmlDoc.LoadXml(sql);
        // Every child of the first PROBLEMS element must have TYPE, KEY and EXT children and an ID
        // attribute.
        XmlNode myNode = XmlDoc.DocumentElement.SelectSingleNode("//PROBLEMS");
        partitionBignums = new Dictionary<int, int>();
        ProblemByIds = new Dictionary<int, string>();
        int i = 1;
        int start = 65;
        foreach (XmlNode xn in myNode.ChildNodes)
        {
            XmlElement xe = (XmlElement)xn;
            string type = Convert.ToString(((XmlElement)xn.SelectSingleNode("./TYPE")).InnerText);
            string problemByID = xe.SelectSingleNode("./KEY").InnerText;
            int proid = Convert.ToInt32(xe.GetAttribute("ID"));
            int bignum = Convert.ToInt32(xe.GetAttribute("ID"));
            int ptid = -1;
            string ptname = string.Empty;
            // When EXT has no FeaturePartitionID, the partition ID and name are looked up by
            // problem ID through FEATUREPARTITIONManager.
            if (string.IsNullOrEmpty(((XmlElement)xn.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionID").ToString()))
            {
                ptid = FEATUREPARTITIONManager.GetFeaturepartitionByProID(int.Parse(xn.Attributes["ID"].Value)).FeaturepartitionID;
                ptname = FEATUREPARTITIONManager.GetFeaturePartitons(ptid).Name;
            }
            else
            {
                ptid = Convert.ToInt32(((XmlElement)xn.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionID"));
                ptname = Convert.ToString(((XmlElement)xn.SelectSingleNode("./EXT")).GetAttribute("FeaturePartitionName"));
            }

            /////试题得分点处理
            string problemScore = xe.InnerText;
            string proscore = xe.GetAttribute("MARK").ToString();
            /////判断题处理

            if (type.Trim() == "2")
            {
                // A key of "0" becomes "×"; any other value becomes "√".
                if (problemByID.Trim() == "0")
                {
                    problemByID = "×";
                }
                else
                {
                    problemByID = "√";
                }
            }
            else if (type.Trim() == "4")
            {
                // An option index becomes a letter by adding it to character code 65, so "2" gives
                // 67, which is "C".
                problemByID = System.Convert.ToString(System.Convert.ToChar(start + int.Parse(problemByID)));
            }
            else if (type.Trim() == "5")
            {
                string pbyid = string.Empty;
                // A comma list is converted item by item, so "0,2" becomes "AC". Empty entries,
                // such as the one after a trailing comma, are skipped.
                string[] rsOptions = problemByID.Trim().Split(',');
                for (int m = 0; m < rsOptions.Length; m++)
                {
                    if (!string.IsNullOrEmpty(rsOptions[m]))
                    {
                        pbyid += System.Convert.ToString(System.Convert.ToChar(start + int.Parse(rsOptions[m])));
                    }
                }
                problemByID = pbyid;
            }
            else if (type.Trim() == "6")
            {
                string pbyid = string.Empty;
                if (problemByID.Contains(","))
                {
                    // Unlike the branch above, empty entries are not skipped, so every
                    // comma-separated part must parse as an integer.
                    string[] rsOptions = problemByID.Trim().Split(',');
                    for (int m = 0; m < rsOptions.Length; m++)
                    {
                        pbyid += System.Convert.ToString(System.Convert.ToChar(start + int.Parse(rsOptions[m])));
                    }
                }
                else
                {
                    pbyid = System.Convert.ToString(System.Convert.ToChar(start + int.Parse(problemByID)));
                }
                problemByID = pbyid;
            }
            else if (type.Trim() == "7")
            {
                string pbyid = string.Empty;
                if (problemByID.Contains(","))
                {
                    string tempValue = string.Empty;
                    // Only the first item of a comma list is rewritten: "0,x" becomes "错,x" and
                    // "1,x" becomes "对,x". The rest of the string is kept unchanged from the comma
                    // onward.
                    if (problemByID.Trim().Split(',')[0].Trim() == "0")
                    {
                        tempValue = "错";
                    }
                    else
                    {
                        tempValue = "对";
                    }
                    pbyid = problemByID.Substring(0, problemByID.IndexOf(',')).Replace(problemByID.Trim().Split(',')[0], tempValue) + problemByID.Substring(problemByID.IndexOf(','));
                }
                else
                {
                    // A single integer value maps "0" to "错" and any other integer to "对"; text
                    // that is not an integer is kept as it is.
                    if (isInt(problemByID))
                    {
                        if (problemByID.Trim() == "0")
                        {
                            pbyid = "错";
                        }
                        else
                        {
                            pbyid = "对";
                        }
                    }
                    else
                    {
                        pbyid = problemByID;
                    }
                }

                problemByID = pbyid;
            }
            // A duplicate problem ID makes Add throw.
            ProblemByIds.Add(proid, problemByID);
            // Partitions are numbered only once each, so the ID sequence 7, 3, 7 produces 7→1 and
            // 3→2.
            if (!partitionBignums.ContainsKey(ptid))
            {
                partitionBignums.Add(ptid, i);
                i++;
            }

        }
    }
    /// <summary>
    /// 响应正在批改用户个数
    /// </summary>
    private void ResponseExportUsersDetails()
    {
        Response.Clear();
        // Uses the same completion rule and cleanup as GetProgress. While marking is in progress,
        // it writes only the total and current counts, as "total" and "read", in a hand-built
        // string.
        if (Convert.ToInt32(HttpContext.Current.Session["totalUserIndex"].ToString()) <= Convert.ToInt32(HttpContext.Current.Session["curUserIndex"].ToString()))
        {
            ((Thread)Session["markProblemsThread"]).Abort();

            //批卷完成
            string msg = "试卷中的客观题批改完成";
            if (HttpContext.Current.Session["totalUserIndex"].ToString() == "0")
                msg = "试卷中没有发现未批改的客观题";
            Response.Write("{success:true,msg:\"" + msg + "\"} ");

            Session.Remove("totalUserIndex");
            Session.Remove("curUserIndex");
            Session.Remove("markProblemsThread");
        }
        else
            Response.Write("{success:true,total:" + Session["totalUserIndex"].ToString() + ",read:" + Session["curUserIndex"].ToString() + "} ");

        Response.Flush();
        ApplicationInstance.CompleteRequest();
    }

    /// <summary>
    /// Returns true when int.Parse succeeds. Null, non-numeric or overflowing text returns false,
    /// and leading or trailing spaces are accepted.
    /// </summary>
    public bool isInt(string num)
    {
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
}
