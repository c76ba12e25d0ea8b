/*
 * Serves a desktop exam and practice client over SOAP; its web methods mostly return hand-built
 * JSON or XML strings. Many methods first check the SOAP header through myHeader, and most
 * re-authenticate from the user name and password that the client resends on every call. An exam
 * session runs in this order: login, then EnterTestArrange (which stores prior time spent in
 * session), then SaveStudentEnterExamTime (which stores the start time), then answer saves that
 * read both values, and finally a commit. Answers sit in per-paper, per-student CacheManager
 * dictionaries that are changed in place and written through AnswerSheetManager. Application-wide
 * tables hold login tokens and exam message counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Web.Security;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Configuration;
using System.Web.Management;
using System.Web.UI;

using Nature.Common;
using Nature.Common.Json;
using Nature.Common.Kit;
using Nature.Model;
using Nature.Plugin;
using Nature.Token;
using Nature.BLL;
using Nature.BLL.Service;
using ThoughtWorks.QRCode.Codec;
using Nature.Model.Test;

[WebService(Namespace = "ObraVioExamClient")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ExamClientService : System.Web.Services.WebService {
    /// <summary>
    /// Filled from the incoming SOAP header for each method marked [SoapHeader("myHeader")].
    /// IsValid reports whether the header passes and hands back a message. The string-returning
    /// methods return that message to the client as-is, in place of their normal result.
    /// </summary>
    public ServiceSoapHeader myHeader = new ServiceSoapHeader();

    [WebMethod]
    public string HelloWorld()
    {
        return "Hello World";
    }

    /// <summary>
    /// 验证学生登陆
    /// </summary>
    /// <param name="pUserName"></param>
    /// <param name="pPwd"></param>
    /// <param name="pIP"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string ValidateStudent(string pUserName, string pPwd,string pIP)
    {
        string retMessage="";
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else {
            // CheckLogin returns null for an unknown name or a wrong password. Both inputs are
            // trimmed first, so spaces typed around them in the client don't cause a failed login.
            USERINFO user = LoginChecker.GetInstance().CheckLogin(pUserName.Trim(), pPwd.Trim());

            JsonObject loginResult = new JsonObject();

            if (user != null)
            {
                // A valid login is not enough: the user must also hold right item 71 through
                // Right.GetRightItem. Otherwise the reply is isValid false with a no-permission
                // message, and no token is issued or recorded.
                if (Right.GetRightItem(user.UserID, 71))
                {

                    //jsonData
                    loginResult.setAttribute("isValid", true);
                    loginResult.setAttribute("isValid", true);
                    loginResult.setAttribute("sex", "");
                    loginResult.setAttribute("userID", user.UserID.ToString());
                    loginResult.setAttribute("userName", user.Name);
                    List<int> groups = GROUPUSERManager.GetGroupsByUserID(user.UserID);
                    string groupNames = GROUPINFOManager.GetGroupNamesByUserID(user.UserID);
                    loginResult.setAttribute("groupName", groupNames);
                    loginResult.setAttribute("message", "登陆成功");
                    loginResult.setAttribute("trueName", user.ChineseName);
                    loginResult.setAttribute("userPhoto", "");
                    //生成token
                    JWTToken tk = new JWTToken();
                    // The token issued here goes back to the client twice, under both "oauth" and
                    // "token". It is also registered in the application-wide token table below.
                    string token = tk.CreateToken(user.UserID, user.Name);
                   
                    loginResult.setAttribute("oauth", token);
                    loginResult.setAttribute("loginCode", user.UserCode);

                    // Application.Lock serialises requests that touch the shared Application
                    // tables, so two simultaneous logins can't both create a new table and lose
                    // one of them. The finally block releases the lock even if a cast or Add
                    // throws.
                    Application.Lock();
                    try
                    {
                        System.Collections.Hashtable htUserIDs = (System.Collections.Hashtable)Application["Online"];
                        //如果没有建立哈希表所有用户标识的表 就创建一张存放所有用户标识的哈希表
                        if (htUserIDs == null)
                        {
                            htUserIDs = new Hashtable();
                            Application["Online"] = htUserIDs;
                        }

                        //token与用户ID绑定
                        System.Collections.Hashtable htTokens=null;
                        try
                        {
                            htTokens = (System.Collections.Hashtable)Application["tokenOnline"];
                        }
                        catch (Exception e)
                        {
                        
                        }
                    
                        //如果没有建立哈希表所有用户标识的表 就创建一张存放所有用户标识的哈希表
                        if (htTokens == null)
                        {
                            htTokens = new Hashtable();
                            Application["tokenOnline"] = htTokens;
                        }
                        // Each user ID maps to one token, so a later login overwrites the earlier
                        // entry. If one user logs in from two clients, the table keeps only the
                        // token from the second login.
                        if (htTokens.ContainsKey(user.UserID))
                        {
                            htTokens[user.UserID] = token;
                        }
                        else
                        { 
                        
                            htTokens.Add(user.UserID, token);
                        }
                    }
                    finally
                    {
                        Application.UnLock();
                    }
                       
                    loginResult.setAttribute("token", token);
                    // Stores the requesting host address as the user's last login position. It
                    // then puts the user ID in session under the practice login key, for requests
                    // that rely on the session.
                    USERManager.ModifyLoginPosition(user.UserID, HttpContext.Current.Request.UserHostAddress);
                    Session[SessionList.Practice_LoginUserID] = user.UserID;
                }
                else
                {
                    //jsonData
                    
                    loginResult.setAttribute("isValid", false);
                    loginResult.setAttribute("message", "没有相关的考试权限！");
                }
            }
            else 
            {
                //jsonData
                loginResult.setAttribute("isValid", false);
                loginResult.setAttribute("message", "用户名或密码错误！");
                // Failed logins are logged at FATAL level with the submitted user name only; the
                // password is not part of the log text.
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "ValidateStudent", string.Format("用户名[{0}]或密码错误", pUserName));

            }
           
            // Every path past the header check reaches this single return, so the client always
            // gets a JSON object carrying at least isValid and message.
            return loginResult.ToString();
        }




    }

    /// <summary>
    /// 校验新版本试卷练习客户端
    /// </summary>
    /// <param name="curVersion">当前客户端的版本号</param>
    /// <returns>新版本的信息</returns> 
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CheckNewClient(string curVersion)
    {
        //retjsonData
        JsonObject versionInfo = new JsonObject();
        // The version string comes from the ExamClientVersion setting and falls back to "2.5" when
        // that setting is missing or empty. The update path is a fixed relative path.
        string serverVersion = ConfigManager.GetConfig("ExamClientVersion");
        if(string.IsNullOrEmpty(serverVersion))
        {
            serverVersion = "2.5";
        }
        versionInfo.setAttribute("Version", serverVersion);
        versionInfo.setAttribute("UpdateUrl", "Components/PatchClient.exe");//备用
        return versionInfo.ToString();
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string EditStudentPwd(string userName, string userOldPwd, string pUserNewPwd)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else {
            // getUserID returns a value below 1 when the name and old password don't match, so the
            // old password serves as proof of identity. Both replies are literal JSON strings with
            // isValid and msg.
            int userID = USERManager.getUserID(userName, userOldPwd);
            if (userID < 1)
            {
                return "{\"isValid\":false,\"msg\":\"用户名或密码错误！\"}";
            }
            else
            {
                USERManager.ModifyPwd(userID, pUserNewPwd);
                return "{\"isValid\":true,\"msg\":\"密码修改成功！\"}";
            }
        }
        
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CheckExamManagerPassword(string userName, string userPwd, int arrangeID, string teacherName, string password)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            // The arrangement is read from cache before the teacher is checked. Because ||
            // short-circuits, a user with the Admin role succeeds without arrange being
            // dereferenced. Any other user needs arrange.AdminUserID to equal their own ID.
            TestArrange arrange=CacheManager.GetCache_TestArrange(arrangeID);

            USERINFO user = USERManager.GetUser(teacherName, password);
            if (null != user)
            {
                List<int> roles = USERROLEManager.GetRoles(user.UserID);
                if (roles.Contains((int)ROLEINFO.ROLE.Admin) || arrange.AdminUserID == user.UserID)
                {
                    return "{\"success\":true}";
                }
                else
                {
                    return "{\"success\":false}";
                }
            }
            else
            {
                return "{\"success\":false}";
            }
        }
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string ValidateAdminTeacherPwd(int arrangeID,string pAdminUserName, string pAdminPwd)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);

            // Differs from CheckExamManagerPassword in two ways: it authenticates through
            // LoginChecker, and it rejects users whose Locked flag is true. The arrangement's own
            // administrator is accepted before roles are looked up, so the role query runs only
            // for other users.
            USERINFO user = LoginChecker.GetInstance().CheckLogin(pAdminUserName, pAdminPwd);
            if (null != user && user.Locked!=true)
            {
                if (user.UserID == arrange.AdminUserID)
                {
                    return "{\"isValid\":true}";
                }
                else
                {
                    List<int> roles = USERROLEManager.GetRoles(user.UserID);
                    if (roles.Contains((int)ROLEINFO.ROLE.Admin))
                    {
                        return "{\"isValid\":true}";
                    }
                    else
                    {
                        return "{\"isValid\":false}";
                    }
                }                
            }
            else
            {
                return "{\"isValid\":false}";
            }
        }
    }

    /// <summary>
    /// 取得指定班级的考试列表
    /// </summary>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string GetPaperLists(string userName, string password)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            // Bad credentials raise an exception, which reaches the client as a SOAP fault instead
            // of a JSON reply. Most of the exam methods below follow the same convention.
            int userID = USERManager.getUserID(userName, password);
            if (userID > 0)
            {
                JsonObject json = ExamJsonService.GetExamListByStudentID(userID);
                return json.ToString();
            }
            else
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
    }


    /// <summary>
    /// 进入考试
    /// </summary>
    /// <param name="arrangeID"></param>
    /// <returns></returns>
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string EnterTestArrange(string userName, string password, int arrangeID, string position,string clientVer)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            int userID = USERManager.getUserID(userName, password);
            if (userID > 0)
            {
                //retjsonData
                JsonObject examSettings = ExamJsonService.GetExamSettingsByArrangeID(arrangeID);

                // Records this entry (host address, the position reported by the client, and the
                // client version) and returns the student's updated login count for this
                // arrangement.
                int loginTimes = ExamControlManager.UpdateStudentLoginInfo(arrangeID, userID, HttpContext.Current.Request.UserHostAddress, position, clientVer);
                examSettings.setAttribute("loginTimes", loginTimes);

                // The student's assigned position from TestPaperStudents is added to the reply
                // only when the arrangement's bindingIPType is 0.
                if (Convert.ToInt32(examSettings.getAttribute("bindingIPType")) == 0)
                {
                    examSettings.setAttribute("position", TestPaperStudents.GetSudentPosition(arrangeID, userID));
                }

                //消耗的附加时间
                int addTime = ExamControlManager.GetTotalAddTimeByStudentID(arrangeID, userID);
                examSettings.setAttribute("totalUsedAddTime", addTime);

                //是否非法登录
                List<ExamMessage> a = ExamControlManager.GetExamMessageByStudentID(arrangeID, userID, ExamLog.EnumType.IllegalEnterExam);
                List<ExamMessage> b = ExamControlManager.GetExamMessageByStudentID(arrangeID, userID, ExamLog.EnumType.EnterClientCountError);

                if (a.Count > 0 || b.Count > 0)
                {
                    // The reason text starts with the combined message count, followed directly by
                    // each message and a newline, with no separator after the count. For example,
                    // one illegal-entry message "X" and none of the other type gives "1X\n".
                    string reason = Convert.ToString(a.Count + b.Count);
                    foreach (ExamMessage ex in a)
                    {
                        reason += ex.Message + "\n";
                    }
                    foreach (ExamMessage ex in b)
                    {
                        reason += ex.Message + "\n";
                    }

                    examSettings.setAttribute("IllegalEnterExam", true);
                    examSettings.setAttribute("IllegalEnterExamReason", reason);
                }
                else
                {
                    examSettings.setAttribute("IllegalEnterExam", false);
                }

                //更新session里面的数据
                TestStudent enabledUser = CacheManager.GetCache_TestStudents(arrangeID)[userID];
                enabledUser.LoginTimes = loginTimes;
                enabledUser.LoginTime = DateTime.Now;
                enabledUser.CurPosition = HttpContext.Current.Request.UserHostAddress;
                enabledUser.Status = "已登录";

                // Test_TimeSpell holds the time already spent before this entry. The save methods
                // add the seconds since Test_BeginTime to it to get the total time spent.
                Session["Test_TimeSpell"] = enabledUser.TimeSpell;

                //查找是否缓存了试卷和学生答案，没有则加载
                TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
                Dictionary<int, TestStudent> students = CacheManager.GetCache_TestStudents(arrangeID);
                TestStudent student = students[userID];
                int paperID = TestArrangeManager.GetPaperIDByTestArrangeID(arrangeID);


                Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, userID);

                return examSettings.ToString();
            }
            else
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
    }

    /// <summary>
    /// 取得试卷的问题列表
    /// </summary>
    /// <param name="pPaperID"></param>
    /// <returns></returns>
    [WebMethod]
    [SoapHeader("myHeader")]
    public string GetCurTestPaperProblems(int pPaperID)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            //retjsonData
            PAPER paper = PaperManager.GetPaper(pPaperID,true);
            // Returns the paper's Problems string as stored, the same for every student.
            // GetStudentPaperProblems is the variant that honours random test modes.
            return paper.Problems;
        }
    }

    [WebMethod]
    [SoapHeader("myHeader")]
    public string GetStudentPaperProblems(int arrangeID, string userName, string password)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            int userID = USERManager.getUserID(userName, password);
            if (userID > 0)
            {
                int paperID = TestArrangeManager.GetPaperIDByTestArrangeID(arrangeID);

                TestSetting setting = CacheManager.GetCache_TestSetting(paperID);
                // With TestMode above 0, each student gets a private paper. The first request
                // builds and returns a random one through StudentPaperCreator, and later requests
                // return that student's cached XML. With TestMode 0, everyone gets the one shared
                // paper XML.
                if (setting.TestMode > 0)
                {
                    bool has = TestPaperStudents.HasPrivatePaper(paperID, userID);

                    if (!has)
                    {
                        return StudentPaperCreator.CreateRandomPaper(paperID, userID, setting);
                    }
                    else
                    {
                        return CacheManager.GetCache_StudentPaperProblemsXML(paperID, userID);
                    }
                }
                else
                {
                    return CacheManager.GetCache_PaperProblemsXML(paperID);
                }
            }
            else
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
    }


    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CreateAnswerSheet(string userName, string password, int paperID, string answerSheet)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            USERINFO user = USERManager.GetUser(userName, password);
            if (null != user)
            {
                int userID = user.UserID;
                // Deleting before adding keeps one answer sheet per paper and student from this
                // call. StudentId is filled with the login name rather than the numeric user ID,
                // and Results stores the client's string unchanged.
                AnswerSheetManager.DeleteAnswerSheet(paperID, userID);
                AnswerSheetManager.AddAnswerSheet(new Answersheet()
                {
                    PaperID = paperID,
                    StudentId = user.Name,
                    StudentName = user.ChineseName,
                    Results = answerSheet
                });
                return JsonUtil.JSONTRUE;
            }
            else
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string GetExamAnswersheet(string userName, string password, int paperID, int arrangeID)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            int userID = USERManager.getUserID(userName, password);
            if (userID > 0)
            {
                // Builds {success:true, data:[...]} with one item per cached answer, in the
                // dictionary's enumeration order. A student with no cached answers gets an empty
                // data array.
                Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, userID);
                List<JsonObject> data = new List<JsonObject>();
                JsonObject json = new JsonObject();
                json.setAttribute("success", true);
                foreach (AnswerCache answer in answers.Values)
                {
                    JsonObject item = new JsonObject();
                    item.setAttribute("problemID", answer.ProblemID);
                    item.setAttribute("answer", answer.ValueText);
                    item.setAttribute("index", answer.Index);
                    item.setAttribute("value", answer.Value);
                    item.setAttribute("type", answer.Type);
                    item.setAttribute("marked", answer.Marked);
                    item.setAttribute("timespend", answer.Timespend);
                    data.Add(item);
                }

                json.setAttribute("data", data.ToArray());
                return json.ToString();
            }
            else 
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string SaveAnswer(string userName, string password, int paperID, int arrangeID, int problemid, string answer)
    {
        // Forwards to SaveAnswer2 with flag set to false.
        return SaveAnswer2(userName, password, paperID, arrangeID, problemid, answer, false);
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string SaveAnswer2(string userName, string password, int paperID, int arrangeID, int problemid, string answer, bool flag)
    {
        // The whole body, header check included, runs inside the try. Any exception is therefore
        // logged with its stack trace before being rethrown to the client.
        try
        {
            
            string retMessage;
            if (!myHeader.IsValid(out retMessage))
            {
                return retMessage;
            }
            int userID = USERManager.getUserID(userName, password);

            if (userID > 0)
            {
                Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, userID);
                // Problem types come from the student's own paper, so problems[problemid] throws
                // KeyNotFoundException for a problem ID that isn't on that paper.
                Dictionary<int, ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "答案输出" + problemid, answer);
                //retjsonData
                JsonObject json = (JsonObject)JsonTextParser.ParseText(answer);
                int type = problems[problemid].Type;

                // A missing cache entry is created with zero mark and time and added to the shared
                // dictionary at once. The later answers[problemid] reads therefore hit this same
                // object, whose old Value and ValueText start out null.
                Nature.Model.Test.AnswerCache answerCache = null;
                if (answers.ContainsKey(problemid))
                {
                    answerCache = answers[problemid];
                }
                if (null == answerCache)
                {
                    answerCache = new AnswerCache();
                    answerCache.PaperID = paperID;
                    answerCache.StudentUserID = userID;
                    answerCache.StudentUserName = userName;
                    answerCache.ProblemID = problemid;
                    answerCache.Marked = 0;
                    answerCache.Timespend = 0;
                    answerCache.Type = type;
                    answers.Add(answerCache.ProblemID, answerCache);
                }

                string value = string.Empty;

                bool isdirty = false;

                // The previous mark is captured before it is overwritten, so the change test can
                // compare the old and new marks.
                int oldmarked = answerCache.Marked;

                string newValue = json.getAttribute("ANSWER").ToString();
                string marked = json.getAttribute("MARKED").ToString();

                int markedValue = Convert.ToInt32(marked);
                answerCache.Marked = markedValue;

                // Time on this problem grows by the seconds since the previous save in this
                // session: if that save was 45 seconds ago, Timespend rises by 45 and the clock
                // restarts. Test_LastTime must already hold a DateTime, because unboxing an absent
                // value throws.
                TimeSpan ts = DateTime.Now - (DateTime)Session["Test_LastTime"];
                answerCache.Timespend += (int)ts.TotalSeconds;
                Session["Test_LastTime"] = DateTime.Now;

                // Objective answers go into Value, and the write counts as a change only if the
                // mark or the value differs. Resubmitting the same choice with the same mark skips
                // the database write. The old value is read before assignment because
                // answers[problemid] is the same object as answerCache.
                if (type == (int)QuestionType.TrueOrFalse || type == (int)QuestionType.MultipleChoice || type == (int)QuestionType.MultipleCorrection)
                {
                    string old = answers[problemid].Value;
                    value = newValue;
                    answerCache.Value = value;
                    isdirty = (oldmarked != markedValue || old != value);
                }
                else if (type == (int)QuestionType.FillBlank)
                {
                    // Fill-blank answers go into ValueText, with the same change test as objective
                    // answers.
                    string old = answers[problemid].ValueText;
                    value = newValue;
                    answerCache.ValueText = value;
                    isdirty = oldmarked != markedValue || old != value;
                }
                else if (type == (int)QuestionType.Diagram || type == (int)QuestionType.CompletionOfTheProgram)
                {
                    // Diagram and program-completion answers are wrapped in a fresh ANSWER
                    // document, with the text as CDATA in MAIN. An answer "x" with no extras
                    // becomes "<ANSWER><MAIN><![CDATA[x]]></MAIN><SUBS /></ANSWER>". These two
                    // types are always treated as changed.
                    XmlDocument answerDoc = new XmlDocument();
                    answerDoc.LoadXml("<ANSWER><MAIN></MAIN><SUBS /></ANSWER>");
                    answerDoc.DocumentElement.SelectSingleNode("MAIN").RemoveAll();
                    answerDoc.DocumentElement.SelectSingleNode("MAIN").AppendChild(answerDoc.CreateCDataSection(newValue));

                    // When ATTACHMENTS or RULES is present and non-empty, it must be a well-formed
                    // XML string; its root element is imported and appended as a child of ANSWER.
                    // LoadXml throws on malformed input, which fails the whole save.
                    if (json.ContainsKey("ATTACHMENTS"))
                    {
                        string attachments = json.getAttribute("ATTACHMENTS").ToString();
                        if (!string.IsNullOrEmpty(attachments))
                        {
                            XmlDocument docAttach = new XmlDocument();
                            docAttach.LoadXml(attachments);

                            XmlNode node = answerDoc.DocumentElement.SelectSingleNode("ATTACHMENTS");
                            if (null != node)
                            {
                                answerDoc.DocumentElement.RemoveChild(node);
                            }
                            answerDoc.DocumentElement.AppendChild(answerDoc.ImportNode(docAttach.DocumentElement, true));
                        }

                    }

                    if (json.ContainsKey("RULES"))
                    {
                        string rules = json.getAttribute("RULES").ToString();
                        if (!string.IsNullOrEmpty(rules))
                        {
                            XmlDocument docStartClassRule = new XmlDocument();
                            docStartClassRule.LoadXml(rules);

                            XmlNode node = answerDoc.DocumentElement.SelectSingleNode("RULES");
                            if (null != node)
                            {
                                answerDoc.DocumentElement.RemoveChild(node);
                            }
                            answerDoc.DocumentElement.AppendChild(answerDoc.ImportNode(docStartClassRule.DocumentElement, true));
                        }
                    }
                    answerCache.ValueText = answerDoc.OuterXml;
                    isdirty = true;
                }
                else
                {
                    string old = answers[problemid].ValueText;
                    value = newValue;
                    answerCache.ValueText = value;
                    isdirty = oldmarked != markedValue || old != value;
                    
                }

                // A changed answer is flagged unsaved and written to the database straight away
                // through AnswerSheetManager.SaveAnswer.
                if (isdirty)
                {
                    //标识为未保存 后台线程集中保存
                    answers[problemid].IsSaved = false;

                    //保存到数据库
                    AnswerSheetManager.SaveAnswer(answerCache);
                }

                int finishedCount = 0;
                foreach (KeyValuePair<int, Nature.Model.Test.AnswerCache> kv in answers)
                {

                    if (string.IsNullOrEmpty(kv.Value.Value) && string.IsNullOrEmpty(kv.Value.ValueText))
                    {
                        finishedCount++;
                    }
                }

                //计算已经作答的时间
                TimeSpan elapsed = DateTime.Now - (DateTime)Session["Test_BeginTime"];
                int timeSpell = Convert.ToInt32(Session["Test_TimeSpell"]) + (int)elapsed.TotalSeconds;


                bool needSync = false;
                // Test_LastSaveTime is seeded only by the first save in the session.
                if (null == Session["Test_LastSaveTime"])
                {
                    Session["Test_LastSaveTime"] = DateTime.Now;
                }

                needSync = false;

                if (needSync)
                {
                    int answeredCount = 0;
                    foreach (AnswerCache ac in answers.Values)
                    {
                        if (!string.IsNullOrEmpty(ac.Value) || !string.IsNullOrEmpty(ac.ValueText))
                        {
                            answeredCount++;
                        }
                    }

                   
                    //标记最后一次同步时间
                    Session["Test_LastSaveTime"] = DateTime.Now;

                    //异步线程 更新状态
                    TestController.UpdateStudentState(paperID,arrangeID,userID, answeredCount, timeSpell, needSync);
                }

                return JsonUtil.JSONTRUE;
            }
            else
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "ExamClientService.SaveAnswer2", ex.Message + "\n" + ex.StackTrace);
            throw ex;
        }
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string SaveExamAnswers(string userName, string Password, int paperID, int arrangeID, string jsAnswers, bool flag)
    {
        try
        {
            // Batch counterpart of SaveAnswer2. It authenticates through LoginChecker and saves
            // every answer in the data array of jsAnswers.
            USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
            if (user != null)
            {
                int userID = user.UserID;
                Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, userID);
                Dictionary<int, ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
                // The arrangement's student cache supplies the user name for new answer entries,
                // so the student must be listed there or the indexer throws.
                Dictionary<int, TestStudent> students = CacheManager.GetCache_TestStudents(arrangeID);
                //retjsonData
                JsonObject json = (JsonObject)JsonTextParser.ParseText(jsAnswers);

                // Without a data key nothing is saved, and the method still returns true.
                if (json.ContainsKey("data"))
                {
                    JsonArray items = (JsonArray)json.getAttribute("data");
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "SaveExamAnswers", "开始保存" + items.Count + "个题目答案！");

                    // Each item must carry problemid, score, scored, marked, answer and timespend.
                    // Every item is also logged in full at FATAL level.
                    foreach (object item in items.Items)
                    {
                        JsonObject itemObj = (JsonObject)item;
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "保存答案", itemObj.ToString());

                        int problemid = Convert.ToInt32(itemObj.getAttribute("problemid"));
                        double score = Convert.ToDouble(itemObj.getAttribute("score"));
                        bool scored = Convert.ToBoolean(itemObj.getAttribute("scored"));
                        int marked = Convert.ToInt32(itemObj.getAttribute("marked"));
                        string newValue = itemObj.getAttribute("answer").ToString();

                        ProblemCache problem = problems[problemid];
                        int type = problem.Type;

                        bool isdirty = false;

                        int oldmarked = 0;
                        string oldValue = string.Empty;

                        AnswerCache answerCache = null;
                        // oldValue joins Value and ValueText, and concatenating null yields empty
                        // text, so it equals whichever field is set. For example, Value null and
                        // ValueText "<ANSWER>...</ANSWER>" give the XML alone. It serves both as
                        // the baseline for the change test and as the base document for diagram
                        // answers.
                        if (answers.ContainsKey(problemid))
                        {
                            answerCache = answers[problemid];
                            oldmarked = answerCache.Marked;
                            oldValue = answerCache.Value + answerCache.ValueText;
                        }

                        // New entries take FullScore from the problem's Mark, plus the client's
                        // mark, score and scored flag. Existing entries get only mark, score and
                        // scored updated.
                        if (null == answerCache)
                        {
                            answerCache = new AnswerCache();
                            answerCache.PaperID = paperID;
                            answerCache.StudentUserID = userID;
                            answerCache.StudentUserName = students[userID].UserName;
                            answerCache.ProblemID = problemid;
                            answerCache.Marked = marked;
                            answerCache.Score = score;
                            answerCache.Scored = scored ? 1 : 0;
                            answerCache.FullScore = Convert.ToDouble(problem.Mark);
                            answerCache.Timespend = 0;
                            answerCache.Type = type;
                            answers.Add(answerCache.ProblemID, answerCache);
                        }
                        else
                        {
                            answerCache.Marked = marked;
                            answerCache.Score = score;
                            answerCache.Scored = scored ? 1 : 0;
                        }

                        string value = string.Empty;
                        // Timespend is replaced by the client's total for the problem.
                        // SaveAnswer2, by contrast, accumulates seconds measured on the server.
                        answerCache.Timespend = Convert.ToInt32(itemObj.getAttribute("timespend"));

                        if (type == (int)QuestionType.TrueOrFalse || type == (int)QuestionType.MultipleChoice || type == (int)QuestionType.MultipleCorrection)
                        {
                            string old = answers[problemid].Value;
                            answerCache.Value = newValue;
                        }
                        else if (type == (int)QuestionType.FillBlank)
                        {
                            answerCache.ValueText = newValue;
                        }
                        else if (type == (int)QuestionType.Diagram || type == (int)QuestionType.CompletionOfTheProgram)
                        {
                            string rules = string.Empty;
                            string attachments = string.Empty;
                            if (itemObj.ContainsKey("answer"))
                            {
                                newValue = itemObj.getAttribute("answer").ToString();
                            }
                            if (itemObj.ContainsKey("rules"))
                            {
                                rules = itemObj.getAttribute("rules").ToString();
                            }
                            if (itemObj.ContainsKey("attachments"))
                            {
                                attachments = itemObj.getAttribute("attachments").ToString();
                            }
                            // When rules or attachments arrive, they are merged into the stored
                            // answer document. A stored value that isn't an ANSWER document is
                            // replaced by an empty template; MAIN text changes only if a new
                            // answer was sent; ATTACHMENTS and RULES are replaced wholesale.
                            // Without either, the plain answer text is stored as sent.
                            if (!string.IsNullOrEmpty(attachments) || !string.IsNullOrEmpty(rules))
                            {
                                if (!oldValue.StartsWith("<ANSWER>"))
                                {
                                    oldValue = "<ANSWER><MAIN /><SUBS /></ANSWER>";
                                }
                                XmlDocument docAnswer = new XmlDocument();
                                docAnswer.LoadXml(oldValue);
                                if (!string.IsNullOrEmpty(newValue))
                                {
                                    // InnerText stores the text escaped, whereas SaveAnswer2 uses
                                    // a CDATA section; both read back as the same text.
                                    docAnswer.DocumentElement["MAIN"].InnerText = newValue;
                                }
                                if (!string.IsNullOrEmpty(attachments))
                                {
                                    XmlNode oldAttachmentsNode = docAnswer.DocumentElement.SelectSingleNode("ATTACHMENTS");
                                    if (null != oldAttachmentsNode)
                                    {
                                        docAnswer.DocumentElement.RemoveChild(oldAttachmentsNode);
                                    }

                                    XmlDocument attachDoc = new XmlDocument();
                                    attachDoc.LoadXml(attachments);
                                    docAnswer.DocumentElement.AppendChild(docAnswer.ImportNode(attachDoc.DocumentElement, true));
                                }
                                if (!string.IsNullOrEmpty(rules))
                                {
                                    XmlNode oldRulesNode = docAnswer.DocumentElement.SelectSingleNode("RULES");
                                    if (null != oldRulesNode)
                                    {
                                        docAnswer.DocumentElement.RemoveChild(oldRulesNode);
                                    }
                                    XmlDocument rulesDoc = new XmlDocument();
                                    rulesDoc.LoadXml(rules);
                                    docAnswer.DocumentElement.AppendChild(docAnswer.ImportNode(rulesDoc.DocumentElement, true));
                                }

                                newValue = docAnswer.OuterXml;

                            }

                            answerCache.ValueText = newValue;

                        }
                        else
                        {
                            answerCache.ValueText = newValue;
                        }

                        // The change test compares the joined old fields with the single new
                        // value. A stored Value "A" and a new answer "A" with an unchanged mark
                        // gives no database write.
                        isdirty = oldmarked != marked || oldValue != newValue;

                        if (isdirty)
                        {
                            //标识为未保存 后台线程集中保存
                            answers[problemid].IsSaved = false;

                            //保存到数据库
                            AnswerSheetManager.SaveAnswer(answerCache);


                        }

                        int finishedCount = 0;
                        foreach (KeyValuePair<int, Nature.Model.Test.AnswerCache> kv in answers)
                        {

                            if (string.IsNullOrEmpty(kv.Value.Value) && string.IsNullOrEmpty(kv.Value.ValueText))
                            {
                                finishedCount++;
                            }
                        }

                        //计算已经作答的时间
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "输出Test_BeginTime", Convert.ToString(Session["Test_BeginTime"]));
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "输出Test_TimeSpell", Convert.ToString(Session["Test_TimeSpell"]));
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "输出Test_LastSaveTime", Convert.ToString(Session["Test_LastSaveTime"]));
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.FATAL, "SessionID", Session.SessionID);
                        TimeSpan elapsed = DateTime.Now - (DateTime)Session["Test_BeginTime"];
                        int timeSpell =Convert.ToInt32(Session["Test_TimeSpell"]) + (int)elapsed.TotalSeconds;

                        // With needSync fixed to true, UpdateStudentState runs once per saved
                        // item, so a batch of three answers triggers three status updates. Each
                        // update carries the current count of entries whose Value or ValueText is
                        // non-empty, and the total time computed as in SaveAnswer2.
                        bool needSync = true;
                        if (null == Session["Test_LastSaveTime"])
                        {
                            Session["Test_LastSaveTime"] = DateTime.Now;
                        }

                        if (needSync)
                        {
                            int answeredCount = 0;
                            foreach (AnswerCache ac in answers.Values)
                            {
                                if (!string.IsNullOrEmpty(ac.Value) || !string.IsNullOrEmpty(ac.ValueText))
                                {
                                    answeredCount++;
                                }
                            }

                            //标记最后一次同步时间
                            Session["Test_LastSaveTime"] = DateTime.Now;

                            //异步线程 更新状态
                           TestController.UpdateStudentState(paperID, arrangeID, userID, answeredCount, timeSpell, needSync);
                        }
                    }
                }


                return JsonUtil.JSONTRUE;
            }
            else
            {
                throw new Exception("用户名密码错误！请重新连接！");
            }
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "ExamClientService.SaveExamAnswer", ex.Message + "\n" + ex.StackTrace);
            throw ex;
        }
    }


    /// <summary>
    /// Returns the first partition whose Minimum lies within 0.01 of value, or null if none does: a
    /// Minimum of 60 matches 60.005 but not 60.02. LoadPraticeProblems dereferences the result, so
    /// every value it passes needs a matching partition.
    /// </summary>
    private static FEATUREPARTITION GetPartition(List<FEATUREPARTITION> partitions, double value)
    {
        foreach (FEATUREPARTITION item in partitions)
        {
            if (Math.Abs(item.Minimum - value) < 0.01)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Converts one problem's XML into a JSON object with type, main, subs, keys and description.
    /// It adds attachments and keyattachments as raw XML when those elements exist. TYPE and
    /// QUESTION/MAIN must exist, and so must KEY for types other than "3"; otherwise
    /// SelectSingleNode returns null and the access throws.
    /// </summary>
    private static JsonObject ProblemConvertToJson(string problemXML)
    {
        JsonObject json = new JsonObject();

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(problemXML);

        string type = doc.DocumentElement.SelectSingleNode("TYPE").InnerText;
        json.setAttribute("type", type);

        json.setAttribute("main", doc.DocumentElement.SelectSingleNode("QUESTION/MAIN").InnerText);

        XmlNode subNode = doc.DocumentElement.SelectSingleNode("QUESTION/SUBS");
        JsonArray subItems = new JsonArray();

        // Each child of QUESTION/SUBS contributes its inner text, in document order. Without SUBS,
        // subs is an empty array.
        if (subNode != null)
        {
            foreach (var item in subNode.ChildNodes)
            {
                XmlNode subItem = (XmlNode)item;
                subItems.Add(subItem.InnerText);
            }
        }
        json.setAttribute("subs", subItems);

        JsonArray keys = new JsonArray();
        XmlNode keyNode = doc.DocumentElement.SelectSingleNode("KEY");
        if (type.Equals("3"))
        {
            // For type "3", every KEY/FKEY text becomes a separate key.
            XmlNodeList fkeys = doc.DocumentElement.SelectNodes("KEY/FKEY");
            foreach (var fkey in fkeys)
            {
                XmlNode fk = (XmlNode)fkey;
                keys.Add(fk.InnerText);
            }
        }
        else if (type.Equals("7"))
        {
            // For type "7", the key text is split around its second character: "A,xyz" gives "A"
            // and "xyz", and the character at index 1 is dropped. An empty key adds nothing, and a
            // one-character key makes Substring throw.
            string tmy = keyNode.InnerText;
            if (!string.IsNullOrEmpty(tmy))
            {
                keys.Add(tmy.Substring(0, 1));
                keys.Add(tmy.Substring(2, tmy.Length - 2));
            }
        }
        else
        {
            keys.Add(keyNode.InnerText);
        }

        json.setAttribute("keys", keys);

        XmlNode desNode = doc.DocumentElement.SelectSingleNode("DESCRIPTION");
        string description =string.Empty;
        if (null != desNode )
        {
            description = desNode.InnerText;
        }
        json.setAttribute("description", description);


        XmlElement attachments = (XmlElement)doc.DocumentElement.SelectSingleNode("ATTACHMENTS");
        if (null != attachments)
        {
            json.setAttribute("attachments", attachments.OuterXml);
        }

        XmlElement keyAttachments = (XmlElement)doc.DocumentElement.SelectSingleNode("KEYATTACHMENTS");
        if (null != keyAttachments)
        {
            json.setAttribute("keyattachments", keyAttachments.OuterXml);
        }

        return json;
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CommitPaper(string userName, string password, int paperID, int arrangeID, string scoreSheet, int commitType)
    {
        try
        {


            string retMessage;
            if (!myHeader.IsValid(out retMessage))
            {
                return retMessage;
            }
            int userID = USERManager.getUserID(userName, password);
            if (userID > 0)
            {
                Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, userID);
                Dictionary<int, ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperID);

                XmlDocument docScoreSheet = new XmlDocument();
                // scoreSheet is an XML document whose root children each carry a PID attribute and
                // a RESULT child with RIGHT, SCORED and SCORE attributes.
                docScoreSheet.LoadXml(scoreSheet);

                double score = 0;
                bool isright = true;
                foreach (XmlNode node in docScoreSheet.DocumentElement.ChildNodes)
                {
                    XmlElement ele = (XmlElement)node;
                    int pid = Convert.ToInt32(ele.GetAttribute("PID"));

                    int right = 0;
                    int scored = 0;
                    double problemScore = 0;
                    // Parsing stops at the first missing or unparsable value and leaves the rest
                    // at 0. An element without RESULT therefore records 0 for right, scored and
                    // score without failing the commit.
                    try
                    {
                        right = Convert.ToInt32(ele["RESULT"].GetAttribute("RIGHT"));
                        scored = Convert.ToInt32(ele["RESULT"].GetAttribute("SCORED"));
                        problemScore = Convert.ToDouble(ele["RESULT"].GetAttribute("SCORE"));
                    }
                    catch
                    { }

                    // answers[pid] must already exist in the student's cache, or the indexer
                    // throws and the commit fails. Each entry is flagged unsaved so that
                    // SaveAnswers writes it.
                    answers[pid].Score = problemScore;
                    answers[pid].Right = right;
                    answers[pid].Scored = scored;
                    answers[pid].IsSaved = false;

                    isright &= problemScore == 1;
                    score += problemScore;
                }

                // The loop finishes before anything is written, so an exception on a later PID
                // prevents any of the scores from being saved.
                AnswerSheetManager.SaveAnswers(answers);

                //保存Score 到Answer主表
                Answersheet answerSheet = new Answersheet();
                // The sheet score is the plain sum of the per-problem scores: problems scored 2
                // and 3.5 give 5.5. The student's name fields come from the arrangement's student
                // cache.
                answerSheet.PaperID = paperID;
                Dictionary<int, TestStudent> userList = CacheManager.GetCache_TestStudents(arrangeID);
                answerSheet.StudentId = userList[userID].UserName;

                answerSheet.StudentName = userList[userID].ChineseName;
                answerSheet.DataSubmitted = DateTime.Now;
                answerSheet.Score = Convert.ToDouble(score);
                answerSheet.Scored = isright;
                AnswerSheetManager.SaveAnswerSheetScore(answerSheet);

                //更新学生状态
                ExamControlManager.UpdateStudentCommitInfo(arrangeID, userID, commitType);

                return JsonUtil.JSONTRUE;
            }
            else
            {
                throw new Exception("用户名密码不正确，请重新连接！");
            }
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "ExamClientService.CommitPaper", ex.Message + "\n" + ex.StackTrace);
            throw ex;
        }
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CommitExam(string userName, string password, int paperID, int arrangeID, int commitType)
    {
        USERINFO user = USERManager.GetUser(userName, password);
        if (null != user)
        {
            int userID = user.UserID;

            // Submission is left to TestController.CommitTest2. Its result dictionary is not
            // inspected, so any valid user gets JSONTRUE back unless the call throws.
            Dictionary<string, string> commitResult = TestController.CommitTest2(paperID, arrangeID, userID, commitType, string.Empty);

            return JsonUtil.JSONTRUE;
        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }

    [WebMethod(EnableSession = true)]
    public string CommitPractice(string userName,string Password,int practiceID, string scoreList)
    {
        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        // Both valid credentials and access to the practice are required. Failing either raises an
        // exception carrying a session-timeout message.
        if (user != null && AccessController.CheckAccess(user.UserID, "practice", practiceID))
        {
            int  practiceUserID = user.UserID;


            JsonObject json = (JsonObject)JsonTextParser.ParseText(scoreList);
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "", json.ToString());
            // The practice record is updated with the client's totalGetScore before the
            // per-problem results are written.
            PracticeManager.ModifyPractice(practiceID, "1",0, Convert.ToDouble(json.getAttribute("totalGetScore")));
            JsonArray scorelist = (JsonArray)json.getAttribute("scorelist");
            if (scorelist != null)
            {
                foreach (Object item in scorelist.Items)
                {
                    JsonObject jsitem = (JsonObject)item;
                    int pid = Convert.ToInt32(jsitem.getAttribute("pid"));
                    int time = Convert.ToInt32(jsitem.getAttribute("time"));
                    double score = Convert.ToDouble(jsitem.getAttribute("score"));
                    // Each problem result gets a fixed placeholder answer text, scored true, and
                    // the client's score and time.
                    string answer = "未上传";
                    PracticeResultManager.UpdatePracticeResult(practiceID, pid, answer, true, score, false, time);
                 }
            }
            return "{success:true} ";
        }
        else
        {
            throw new Exception("Session超时！");
        }

    }

    [WebMethod(EnableSession = true)]
    public string CommitExam2(string userName, string Password, int paperID, int arrangeID, int commitType,string scoreList)
    {
        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        if (user != null)
        {
            int userID = user.UserID;


            // scoreList is a JSON object with a scorelist array of {pid, time, score}. Without
            // that array no answers are touched, but the exam is still committed.
            JsonObject json = (JsonObject)JsonTextParser.ParseText(scoreList);

            
           

            JsonArray scorelist = (JsonArray)json.getAttribute("scorelist");
            if (scorelist != null)
            {
                Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, userID);
                Dictionary<int, ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
                foreach (Object item in scorelist.Items)
                {
                    JsonObject jsitem = (JsonObject)item;
                    int pid = Convert.ToInt32(jsitem.getAttribute("pid"));
                    int time = Convert.ToInt32(jsitem.getAttribute("time"));
                    double score = Convert.ToDouble(jsitem.getAttribute("score"));

                    Nature.Model.Test.AnswerCache answerCache = null;
                    if (answers.ContainsKey(pid))
                    {
                        answerCache = answers[pid];
                    }
                    // New entries get the client's time, the problem's Mark as FullScore, and its
                    // type. Existing entries keep their Timespend, but their answer text is
                    // replaced by a placeholder, their mark is cleared and their score is set.
                    if (null == answerCache)
                    {
                        answerCache = new AnswerCache();
                        answerCache.PaperID = paperID;
                        answerCache.StudentUserID = userID;
                        answerCache.StudentUserName = user.Name;
                        answerCache.ProblemID = pid;
                        answerCache.Marked = 0;
                        answerCache.Score = score;
                        answerCache.Scored = 1;
                        answerCache.FullScore = Convert.ToDouble(problems[pid].Mark);
                        answerCache.ValueText = "答案未上传";
                        answerCache.Timespend =time;
                        answerCache.Type = problems[pid].Type;
                        answers.Add(answerCache.ProblemID, answerCache);
                    }
                    else
                    {
                        answerCache.Marked = 0;
                        answerCache.Score = score;
                        answerCache.Scored = 1;
                        answerCache.ValueText = "答案未上传";
                    }

                    // Each entry is written individually as it is processed.
                    AnswerSheetManager.SaveAnswer(answerCache);
                }





            }
            double totalGetScore = Convert.ToDouble(json.getAttribute("totalGetScore"));

            // The commit runs only after every per-problem write in the loop has finished.
            TestController.CommitTestClient(paperID, arrangeID, userID,  commitType, string.Empty);

            return "{success:true} ";

        }
        else
        {
            throw new Exception("Session超时！");
        }

    }

    [WebMethod(EnableSession = true)]
    public string GetExamMessage(string userName, string password, int arrangeID, string ip)
    {
       
        int userID = USERManager.getUserID(userName, password);
        if (userID > 0)
        {
            

            // The application counter ExamMessage_<arrangeID> is shared by all students of the
            // arrangement, while the session copy records the value this client last handled. The
            // session starts at -1 and the application at 0, so the first poll always rebuilds the
            // message data.
            int appMsgUuid = 0;
            int sessionMsgUuid = -1;
            //判断是否有cache有跳转索引
            if (Application["ExamMessage_" + arrangeID] != null)
            {
                appMsgUuid = (int)Application["ExamMessage_" + arrangeID];
            }
            else
            {
                Application["ExamMessage_" + arrangeID]=0;
            }

            //判断是否有session有跳转索引
            if (Session["ExamMessage_" + arrangeID] != null)
            {
                sessionMsgUuid = (int)Session["ExamMessage_" + arrangeID];
            }
            else
            {
                Session["ExamMessage_" + arrangeID] = -1;
            }


            JsonObject retJsonData = new JsonObject();
            retJsonData.setAttribute("success", true);
            retJsonData.setAttribute("appMsg",(int)Application["ExamMessage_" + arrangeID]);
            retJsonData.setAttribute("sessionid", Session.SessionID);
            //app 和session相同就不刷新
            if (appMsgUuid != sessionMsgUuid)
            {
                // Messages are rescanned only when the two counters differ. With the application
                // at 4 and the session at 3, the scan runs and the session becomes 4. A following
                // poll with both at 4 returns only success, appMsg and sessionid.
                int addTimeSum = 0;
                string msgStr = string.Empty;
                List<ExamMessage> messages = ExamControlManager.GetExamMessageByStudentID(arrangeID, userID);
                foreach (ExamMessage em in messages)
                {
                    // Backup, ForceSubmit, Message and CurProcess messages each set a flag named
                    // after their type; their texts are not returned.
                    if (em.Type.Equals(ExamLog.EnumType.Backup.ToString()))
                    {
                        retJsonData.setAttribute(em.Type, true);
                        
                    }
                    else if (em.Type.Equals(ExamLog.EnumType.AddTime.ToString()))
                    {
                        // AddTime and StudentAddTime texts are integers summed into lastAddTime:
                        // messages "5" and "10" give 15. A non-numeric text throws.
                        addTimeSum += Convert.ToInt32(em.Message);
                    }
                    else if (em.Type.Equals(ExamLog.EnumType.StudentAddTime.ToString()))
                    {
                        addTimeSum += Convert.ToInt32(em.Message);
                    }

                    else if (em.Type.Equals(ExamLog.EnumType.ForceSubmit.ToString()))
                    {

                        retJsonData.setAttribute(em.Type, true);

                    }
                    else if (em.Type.Equals(ExamLog.EnumType.Message.ToString()))
                    {
                        retJsonData.setAttribute(em.Type, true);

                    }
                    else if (em.Type.Equals(ExamLog.EnumType.IllegalEnterExam.ToString()))
                    {
                        // For both illegal-entry types, an empty ResponseExt reports 0; otherwise
                        // the number is returned and that message is marked received. With several
                        // such messages, the last one in the list sets the value.
                        if (string.IsNullOrEmpty(em.ResponseExt))
                        {
                            retJsonData.setAttribute("IllegalEnterExamResponse", 0);
                        }
                        else
                        {
                            retJsonData.setAttribute("IllegalEnterExamResponse", Convert.ToInt32(em.ResponseExt));
                            ExamControlManager.UpdateExamMessageRecieved(em.EventID, em.StudentUserID, em.Type);
                        }
                    }
                    else if (em.Type.Equals(ExamLog.EnumType.EnterClientCountError.ToString()))
                    {
                        if (string.IsNullOrEmpty(em.ResponseExt))
                        {
                            retJsonData.setAttribute("IllegalEnterExamResponse", 0);
                        }
                        else
                        {
                            retJsonData.setAttribute("IllegalEnterExamResponse", Convert.ToInt32(em.ResponseExt));
                            ExamControlManager.UpdateExamMessageRecieved(em.EventID, em.StudentUserID, em.Type);
                        }
                    }
                    else if (em.Type.Equals(ExamLog.EnumType.CurProcess.ToString()))
                    {

                        retJsonData.setAttribute(em.Type, true);

                    }
                    else if (em.Type.Equals(ExamLog.EnumType.SameTimeClient.ToString()))
                    {

                        // SameTimeClient messages are joined into msg, each followed by a newline.
                        msgStr += em.Message + "\n";

                    }
                }

                // After the scan, all of the student's messages in the arrangement are marked
                // received.
                ExamControlManager.UpdateExamMessageRecieved(arrangeID, userID);
                retJsonData.setAttribute("lastAddTime", addTimeSum);
                retJsonData.setAttribute("msg", msgStr);
                //session
                Session["ExamMessage_" + arrangeID] = appMsgUuid;
            }

            //添加自动刷新次数
            ExamControlManager.UpdateStudentFinishedProblems(arrangeID, userID, 0);

            return retJsonData.ToString(); ;
        }

        // Failed credentials return a failure reply here instead of throwing, unlike the exam
        // methods above.
        return "{success:false}";
        
       


    }

    //保存学生进入考试的时间 控制考生在规定时间后能进入考试
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public void SaveStudentEnterExamTime(string userName, string password, int pArrangeID)
    {
        string retMessage;
        myHeader.IsValid(out retMessage);

        int userID = USERManager.getUserID(userName, password);
        if (userID > 0)
        {
            // Test_BeginTime is the start mark that SaveAnswer2 and SaveExamAnswers subtract from
            // the current time. This call must therefore come before any answer save in the
            // session.
            Session["Test_BeginTime"] = DateTime.Now;
            TestController.BeginExam(pArrangeID, userID);

        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }


    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public void SaveCurStudentProcess(string userName, string password, int pArrangeID, string pProcessInfo)
    {
        string retMessage;
        myHeader.IsValid(out retMessage);

        int userID = USERManager.getUserID(userName, password);
        if (userID > 0)
        {

            // Writes the client's process info into the ResponseExt of the student's first
            // CurProcess message. The method relies on such a message existing for the
            // arrangement.
            ExamMessage message = ExamControlManager.GetFirstExamMessageByStudentID(pArrangeID, userID, ExamLog.EnumType.CurProcess);
            ExamControlManager.UpdateExamMessageResponseExt(message.EventID, message.Type, pProcessInfo);

        }
        else
        {
            throw new Exception("用户名密码不正确，请重新连接！");
        }
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string GetPartionIDAndName(string userName, string password, int pProblemID)
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }
        else
        {
            // Looks up the problem's partition, then that partition's name by ID, and returns both
            // in a JSON string built by concatenation.
            int partitionID = FEATUREPARTITIONManager.GetFeaturepartitionByProID(pProblemID).FeaturepartitionID;
            string partitionName = FEATUREPARTITIONManager.GetFeaturePartitons(partitionID).Name;
            return "{\"partitionID\":" + partitionID + ",\"partitionName\":\"" + partitionName + "\"}";
            
        }
    }

    //考试管理客户端
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public bool InitTest(int paperID, int testArrangeID)
    {
        try
        {
             
            string retMessage;
            // A failed header check yields false rather than a message string. Otherwise the
            // result of TestController.InitTest is returned, and exceptions are logged and
            // rethrown.
            if (!myHeader.IsValid(out retMessage))
            {
                return false;
            }
            //更新状态
            TestController controller = new TestController();
            bool initialized = TestController.InitTest(paperID, testArrangeID);
            if (!initialized)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "", ex.Message + "\n" + ex.StackTrace);
            throw ex;
        }

    }


    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string LoadBook()
    {
        string retMessage;
        if (!myHeader.IsValid(out retMessage))
        {
            return retMessage;
        }

        // The site's physical root is stored in the serverPath attribute of the course element in
        // Customization/Book.xml. The file is rewritten only when the stored path differs, so
        // later calls only read it. The root must be a course element, or GetAttribute is called
        // on null and throws.
        string serverPath = HttpContext.Current.Server.MapPath("~");
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(Server.MapPath("~/Customization/Book.xml"));
        XmlElement root = (XmlElement)xmlDoc.SelectSingleNode("course");
        if (root.GetAttribute("serverPath") != serverPath)
        {
            root.SetAttribute("serverPath", serverPath);
            xmlDoc.Save(Server.MapPath("~/Customization/Book.xml"));
        }
        StringBuilder sb = new StringBuilder();
        sb.Append(xmlDoc.OuterXml);
      
        return sb.ToString();
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CreateContentPractice(string userName, string Password, int contentID)
    {
        // Without valid credentials, the reply is a JSON object with no attributes set. With them,
        // a null practice from CreateContentPractice is reported as practiceID 0 with an empty
        // title and zero problems.
        JsonObject retJsonData = new JsonObject();

        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        if (user != null)
        {
            Practice practice = PracticeManager.CreateContentPractice(contentID, user.UserID);
            
            if (practice != null)
            {
                List<int> problemIDs = PracticeManager.GetProblemIDsByPracticeID(practice.PracticeID);

                retJsonData.setAttribute("practiceID", practice.PracticeID);

                retJsonData.setAttribute("practiceTitle", practice.PracticeTitle);
                // Finished is exposed as a boolean: 0 maps to false and any other value to true.
                retJsonData.setAttribute("isFinished", practice.Finished == 0 ? false : true);
                retJsonData.setAttribute("during", practice.During);
                retJsonData.setAttribute("contentID", contentID);

                JsonArray problemjsonAry = new JsonArray();
                foreach (int pid in problemIDs)
                {
                    problemjsonAry.Add(pid);
                }
                retJsonData.setAttribute("problemIDs", problemjsonAry);
                retJsonData.setAttribute("ProblemCount", practice.TotalCount);
                retJsonData.setAttribute("finishedCount", practice.FinishedCount);
                retJsonData.setAttribute("fullScore", practice.FullScore);
                retJsonData.setAttribute("score", practice.Score);
            }
            else
            {
                retJsonData.setAttribute("practiceID", 0);
                retJsonData.setAttribute("practiceTitle", "");
                retJsonData.setAttribute("ProblemCount", 0);
            }

        }
        return retJsonData.ToString();
    }
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CreateRandomPractice(string userName, string Password, int courseID)
    {
        JsonObject retJsonData = new JsonObject();

        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        if (user != null)
        {
            // An unfinished practice of type 7 for this user is resumed. A new random practice is
            // created for the course only when none exists or the existing one is finished.
            Practice practice = PracticeManager.GetPracticeByTypeID(user.UserID, 7);
            if (null != practice && practice.Finished == 0)
            { 
            
            }
            else
            {
                practice = PracticeManager.CreateRandomPractice(courseID.ToString(), user.UserID);
            }

            List<int> problemIDs = PracticeManager.GetProblemIDsByPracticeID(practice.PracticeID);

            retJsonData.setAttribute("practiceID", practice.PracticeID);

            retJsonData.setAttribute("practiceTitle", practice.PracticeTitle);
            retJsonData.setAttribute("isFinished", practice.Finished == 0 ? false : true);
            retJsonData.setAttribute("during", practice.During);
            JsonArray problemjsonAry = new JsonArray();
            foreach (int pid in problemIDs)
            {
                problemjsonAry.Add(pid);
            }
            retJsonData.setAttribute("problemIDs", problemjsonAry);
        }

        return retJsonData.ToString();
    }


    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string GetDefaultCoursePaperDesign(string userName, string password, int courseID)
    {
        // Returns the course's default paper design string from COURSEManager unchanged.
        string designSetting = COURSEManager.GetCourseDefaultPaperDesign(courseID);
        return designSetting;
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CreateSimulationPractice(string userName, string Password, string contentIDs,string configParams)
    {
        JsonObject retJsonData = new JsonObject();

        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        if (user != null)
        {
            // Follows the same resume-or-create rule as CreateRandomPractice, but with practice
            // type 4. contentIDs and configParams are passed through to CreateSimulationPractice.
            Practice practice = PracticeManager.GetPracticeByTypeID(user.UserID, 4);
            if (null != practice && practice.Finished == 0)
            {

            }
            else
            {
                practice = PracticeManager.CreateSimulationPractice(contentIDs, configParams, user.UserID);
            }

            List<int> problemIDs = PracticeManager.GetProblemIDsByPracticeID(practice.PracticeID);

            retJsonData.setAttribute("practiceID", practice.PracticeID);

            retJsonData.setAttribute("practiceTitle", practice.PracticeTitle);
            retJsonData.setAttribute("isFinished", practice.Finished == 0 ? false : true);
            retJsonData.setAttribute("during", practice.During);
            JsonArray problemjsonAry = new JsonArray();
            foreach (int pid in problemIDs)
            {
                problemjsonAry.Add(pid);
            }
            retJsonData.setAttribute("problemIDs", problemjsonAry);
        }

        return retJsonData.ToString();
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string LoadPraticeProblems(string userName, string Password, int practiceID, List<int> problemIDs)
    {
        JsonObject retJsonData = new JsonObject();

        List<JsonObject> problemJsonAry = new List<JsonObject>();
        Dictionary<int, JsonObject> groupJsonDict = new Dictionary<int, JsonObject>();
        Dictionary<int, JsonObject> partitionJsonDict = new Dictionary<int, JsonObject>();

        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        if (user != null)
        {
            Dictionary<int, double> partitionIDDict = new Dictionary<int, double>();
            Dictionary<int, double> markDict = new Dictionary<int, double>();

            //取得问题分数范围 
            List<FEATUREPARTITION> partitions = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(1, true);
            //取得所有问题
            List<PROBLEM> problems = PROBLEMManager.GetProblemsByProblemIDs(BLLUtil.ListToString(problemIDs), partitionIDDict, markDict);
            // GetProblemsByProblemIDs fills partitionIDDict and markDict, keyed by problem ID,
            // while returning the problems. Each problem's double value is matched against
            // partition minimums by GetPartition, and its mark is copied into the problem's JSON.
            foreach (PROBLEM problem in problems)
            {
                JsonObject problemJson = new JsonObject();

                //问题json对象
                problemJson.setAttribute("problemid", problem.Problemid);
                problemJson.setAttribute("problemgroupid", problem.Problemgroupid);

                FEATUREPARTITION partition = GetPartition(partitions, partitionIDDict[problem.Problemid]);
                problemJson.setAttribute("partitionid", partition.FeaturepartitionID);
                problemJson.setAttribute("mark", markDict[problem.Problemid]);

                problemJson.setAttribute("details", problem.Details);


                problemJsonAry.Add(problemJson);

                //分数区间对象
                if (!partitionJsonDict.ContainsKey(partition.FeaturepartitionID))
                {
                    // Partitions are collected once per ID, so ten problems in the same partition
                    // add only one partition object to the reply.
                    JsonObject partitionJson = new JsonObject();
                    partitionJson.setAttribute("partitionid", partition.FeaturepartitionID);
                    partitionJson.setAttribute("name", partition.Name);
                    partitionJson.setAttribute("ext", partition.ExtProperties);
                    partitionJsonDict.Add(partition.FeaturepartitionID, partitionJson);
                }

                //问题组对象 排除
                if (problem.Problemgroupid > 0)
                {
                    PROBLEMGROUP group = PROBLEMGROUPManager.GetProblemGroup(problem.Problemgroupid);
                    JsonObject groupJson = ProblemConvertToJson(group.Preamble);
                }
            }

            retJsonData.setAttribute("problems", problemJsonAry.ToArray());
            JsonObject[] groupArray = new JsonObject[groupJsonDict.Values.Count];
            groupJsonDict.Values.CopyTo(groupArray, 0);
            retJsonData.setAttribute("groups", groupArray);
            JsonObject[] partitionArray = new JsonObject[partitionJsonDict.Values.Count];
            partitionJsonDict.Values.CopyTo(partitionArray, 0);
            retJsonData.setAttribute("partitions", partitionArray);


            //已经完成的问题判断数据库是否包含答案记录
            List<PracticeResult> practiceResults = PracticeResultManager.GetPracticeResultsByPracticeID(practiceID);
            // Every stored result of the practice is returned, so the client can restore answers,
            // scores and time for problems already attempted.
            List<JsonObject> answerList = new List<JsonObject>();
            foreach (PracticeResult result in practiceResults)
            {
                JsonObject answerJson = new JsonObject();

                answerJson.setAttribute("problemid", result.ProblemID);
                answerJson.setAttribute("result", result.Result);
                answerJson.setAttribute("fullscore", result.FullScore);
                answerJson.setAttribute("getscore", result.Score);
                answerJson.setAttribute("scored", result.Scored);
                answerJson.setAttribute("timespend", result.TimeSpend);
                answerList.Add(answerJson);
            }
            retJsonData.setAttribute("answers", answerList.ToArray());


            retJsonData.setAttribute("success", true);
        }
        else
        {
            retJsonData.setAttribute("success", false);
        }

        return retJsonData.ToString();
    }

    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string SavePracticeAnswer(string userName, string Password, int practiceID, string answers)
    {
        try
        {
            USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
            if (user == null || !AccessController.CheckAccess(user.UserID, "practice", practiceID))
            {
                // Returns {success:false} unless the user logs in and has access to this practice.
                return "{success:false}";
            }
            // answers is a JSON object with a data array of items and a top-level during value.
            // Each item needs problemid, score, scored and timespend, while answer, rules and
            // attachments are optional.
            JsonObject json = JsonTextParser.ParseText(answers) as JsonObject;
            JsonArray answerItems = json.getAttribute("data") as JsonArray;
            foreach (Object item in answerItems.Items)
            {
                JsonObject jsitem = (JsonObject)item;
                int pid = Convert.ToInt32(jsitem.getAttribute("problemid"));
                double score = Convert.ToDouble(jsitem.getAttribute("score"));
                bool scored = Convert.ToBoolean(jsitem.getAttribute("scored"));
                string value = string.Empty;
                string rules = string.Empty;
                string attachments = string.Empty;
                if (jsitem.ContainsKey("answer"))
                {
                    value = jsitem.getAttribute("answer").ToString();
                }
                if (jsitem.ContainsKey("rules"))
                {
                    rules = jsitem.getAttribute("rules").ToString();
                }
                if (jsitem.ContainsKey("attachments"))
                {
                    attachments = jsitem.getAttribute("attachments").ToString();
                }
                if (!string.IsNullOrEmpty(attachments) || !string.IsNullOrEmpty(rules))
                {
                    // Rules or attachments trigger the same merge into the stored result XML as in
                    // SaveExamAnswers. The practice result already recorded for this problem
                    // serves as the base document.
                    PracticeResult pr=PracticeResultManager.GetPracticeResultByID(practiceID, pid);
                   string oldValue=pr.Result;
                    if (!oldValue.StartsWith("<ANSWER>"))
                    {
                        oldValue = "<ANSWER><MAIN /><SUBS /></ANSWER>";
                    }
                    XmlDocument docAnswer = new XmlDocument();
                    docAnswer.LoadXml(oldValue);
                    if (!string.IsNullOrEmpty(value))
                    {
                        docAnswer.DocumentElement["MAIN"].InnerText = value;
                    }
                    if (!string.IsNullOrEmpty(attachments))
                    {
                        XmlNode oldAttachmentsNode = docAnswer.DocumentElement.SelectSingleNode("ATTACHMENTS");
                        if (null != oldAttachmentsNode)
                        {
                            docAnswer.DocumentElement.RemoveChild(oldAttachmentsNode);
                        }

                        XmlDocument attachDoc = new XmlDocument();
                        attachDoc.LoadXml(attachments);
                        docAnswer.DocumentElement.AppendChild(docAnswer.ImportNode(attachDoc.DocumentElement, true));
                    }
                    if (!string.IsNullOrEmpty(rules))
                    {
                        XmlNode oldRulesNode = docAnswer.DocumentElement.SelectSingleNode("RULES");
                        if (null != oldRulesNode)
                        {
                            docAnswer.DocumentElement.RemoveChild(oldRulesNode);
                        }
                        XmlDocument rulesDoc = new XmlDocument();
                        rulesDoc.LoadXml(rules);
                        docAnswer.DocumentElement.AppendChild(docAnswer.ImportNode(rulesDoc.DocumentElement, true));
                    }

                    value = docAnswer.OuterXml;
                }
                int timespend = Convert.ToInt32(jsitem.getAttribute("timespend"));
                PracticeResultManager.UpdatePracticeResult(practiceID, pid, value, scored, score, false, timespend);
            }

            int during = 0;
            double getscore = 0;

            during = Convert.ToInt32(json.getAttribute("during"));

            // After all items are written, the practice is updated with the client's during value.
            PracticeManager.ModifyPractice(practiceID, "",during, getscore);


            return "{success:true}";
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "ExamClientService.SavePracticeProblems", ex.Message + "\n" + ex.StackTrace);
            // Unlike the exam methods, errors are caught and returned as a failure JSON carrying
            // the exception message, instead of being raised as a SOAP fault.
            return "{success:false,msg:\""+ex.Message+"\"}";
        }
    
    }


    //上下课签到
    [WebMethod(EnableSession = true)]
    [SoapHeader("myHeader")]
    public string CourseSign(string userName, string Password, int courseID,int status)
    {
        USERINFO user = LoginChecker.GetInstance().CheckLogin(userName, Password);
        if (user != null)
        {
            string retMessage = "";
            // status 1 logs a sign-in and any other value logs a sign-out. Each log entry carries
            // the server's current time and has the course ID in its text.
            if (status == 1)
            {
                USERLOGManager.InsertUserLog(user.UserID, DateTime.Now, "", new Nature.BLL.Action("CourseSignIn", "签到", 0), string.Format("课程{0}上课签到",courseID));
            }
            else
            {
                USERLOGManager.InsertUserLog(user.UserID, DateTime.Now, "", new Nature.BLL.Action("CourseSignOut", "签退", 0), string.Format("课程{0}上课签退",courseID));
            }
            return "{success:true}";
        }
        else
        {
            return "{success:false}";
        }
    }


    #region 判断是否师整数方法
    /// <summary>
    /// Reports whether str converts to an Int32: "12" gives true, while "1.5", "" and a value
    /// beyond the Int32 range give false. Convert.ToInt32 maps a null string to 0, so null gives
    /// true.
    /// </summary>
    private static bool isNum(string str)
    {
        try
        {
            Convert.ToInt32(str);
        }
        catch
        {
            return false;
        }
        return true;
    }
    #endregion

}
