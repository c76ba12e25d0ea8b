/*
 * Serves the exam client's AJAX calls: Page_Load reads the action parameter, dispatches to one
 * handler, and that handler writes a JSON-style reply to the response. The load, reload, save and
 * simulateExamLogin actions run before the session-timeout check, and every other known action
 * runs only after CheckUser.checkUserTimeOut passes. Most handlers read the paper, arrangement and
 * user IDs from Session keys that SimulateExamLogin, SimulateExamLoginV2 or RepeatExam fill in.
 * They then combine cached paper, arrangement, setting, student, message and answer-sheet data
 * from CacheManager. Per-request counters and objective/subjective mark totals are kept in
 * instance fields that helpers fill and later steps of the same request read.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using Nature.DAL.Util;
using System.Xml;
using System.Collections.Generic;
using Nature.DAL.Util;
using Nature.BLL;
using Nature.Token;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model;
using Nature.Model.Test;
using System.Web.Hosting;


public partial class Exam_ajax_Paper : System.Web.UI.Page
{     
    /// <summary>
    /// Counts exams that CheckExamClient turned away because they need the PC full-screen client
    /// (examTerminal 4) or the app or client (examTerminal 5). GetCurrentExamList reports this
    /// count and builds terminalMsg from it. ASP.NET creates a new Page instance for each request,
    /// so the count starts at zero on every call.
    /// </summary>
    int Client_ExamCount = 0;
    /// <summary>
    /// Counts exams that CheckExamClient turned away because they need the app terminal
    /// (examTerminal 2). GetCurrentExamList reports it as app_exam_count.
    /// </summary>
    int APP_ExamCount = 0;
    /// <summary>
    /// Full-mark total of the true/false, multiple-choice and multiple-correction problems.
    /// GetPartitionFullScore adds to it, and markPaper shows it as the full score of the objective
    /// total row. Each call of GetPartitionFullScore adds again, so the field holds the right total
    /// only after exactly one call in a request.
    /// </summary>
    double keguan = 0;
    /// <summary>
    /// Full-mark total of every other problem type. GetPartitionFullScore accumulates it, and
    /// markPaper shows it as the full score of the subjective total row.
    /// </summary>
    double zhuguan = 0;
    protected void Page_Load(object sender, EventArgs e)
    {
        // The wildcard CORS header lets pages served from other origins, such as an app or a
        // separate exam server, call this endpoint and read its replies.
        this.Response.AppendHeader("Access-Control-Allow-Origin", "*");
        try
        {
            DateTime start = DateTime.Now;
            // Request's indexer looks in the query string, form, cookies and server variables in
            // that order. The action can therefore come from either a GET or a POST.
            String action = Request["action"];

            // These four actions are dispatched without the timeout check. load and reload rebuild
            // the exam session from values posted in the form (see SimulateExamLoginV2), and
            // simulateExamLogin compares the posted user against the session's login user itself.
            if ("simulateExamLogin".Equals(action))
            {
                SimulateExamLogin();
            }
            else if ("reload".Equals(action))
            {
                LoadProblems(true) ;
            }
            else if ("load".Equals(action))
            {
                LoadProblems(false);
            }
            else if ("save".Equals(action))
            {
                SaveAnswers();
            }
            else
            {
                // Every remaining action needs a live login. If checkUserTimeOut returns false, or
                // the action matches none of the names below, this page itself writes no body.
                if (CheckUser.checkUserTimeOut())
                {
                    if (action == "markPaper")
                    {
                        markPaper(true);
                    }
                    else if (action == "getNotice")
                    {
                        GetNotice();
                    }
                    else if (action == "getNoticeList")
                    {
                        GetNoticeList();
                    }
                    else if (action == "switchProblemList")
                    {
                        SwitchProblemList();
                    }
                    else if (action == "checkAnswer")
                    {
                        CheckAnswer();
                    }
                    else if (action == "LoadAllProblems")
                    {
                        LoadAllProblems();
                    }
                    else if (action == "countUnDoneProblems")
                    {
                        GetUnDoneProblemsCount();
                    }
                    else if (action == "validTestInfo")
                    {
                        // Writes the result of GetValidTestInfo as it stands: success plus the
                        // server's current time in two formats and any approval or rejection text.
                        this.Response.Write(this.GetValidTestInfo().ToString());
                    }
                    else if (action == "createTest" || "CreateTest".Equals(action))
                    {
                        CreateTest();
                    }
                    else if ("BeginExam".Equals(action))
                    {
                        BeginExam();
                    }
                    else if (action == "LoadExamInfo")
                    {
                        LoadExamInfo();
                    }
                    else if (action == "GetCurrentExamList")
                    {
                        GetCurrentExamList();
                    }
                    else if ("GetCurrentPracticeTestList".Equals(action))
                    {
                        GetOsceTestList();
                    }
                    else if (action == "ReturnProblemList")
                    {
                        ReturnProblemList();
                    }
                    else if (action == "SavePaperComments")
                    {
                        // The comment is attached to the paper and student kept in the session by
                        // the login steps. The posted message is stored only when it is present.
                        String message = Request["message"];
                        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
                        String userName = string.Empty;
                        // Both branches read Session Test_StudentUserName, so the posted userName
                        // only decides which branch runs. If that session key is missing, ToString
                        // throws and the outer catch writes the error reply.
                        if (!string.IsNullOrEmpty(Request.Form["userName"]))
                        {
                            userName = Session["Test_StudentUserName"].ToString();
                        }
                        else
                        {
                            userName = Session["Test_StudentUserName"].ToString();
                        }
                        // A missing message skips the update, but the reply still reports success.
                        if (message != null)
                        {
                            AnswerSheetManager.ModifyAnswerSheet_StudentComments(paperID, userName, message);
                        }
                        JsonObject result = new JsonObject();
                        result.setAttribute("success", true);
                        this.Response.Write(result.ToString());
                    }         
                    else if(action == "CheckExamPassword")
                    {
                        // The arrangement ID is parsed here but only the paper, the session user
                        // and the password go to the check. A non-numeric arrangeID still throws
                        // in Convert.ToInt32 and ends in the error reply.
                        int arrangeID =  Convert.ToInt32(Request["arrangeID"]);
                        int paperID = Convert.ToInt32(Request["paperID"]);
                        string pwd = Request["password"];
                        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                        // CheckTestPassword returns a USERINFO when the password matches and null
                        // otherwise. That null/non-null result alone decides the reply, which is
                        // written as a literal string with an unquoted key.
                        Nature.Model.USERINFO userInfo = ExamControlManager.CheckTestPassword(paperID, userID, pwd);
                        if (userInfo != null)
                        {
                            Response.Write("{success:true } ");
                        }
                        else
                        {
                            Response.Write("{success:false  }");
                        }
                     
                    }
                    else if (action == "CommitPaper")
                    {
                        // CommitPaper passes false, so markPaper skips building the answer-preview
                        // HTML. The markPaper action passes true and gets answerContent as well.
                        markPaper(false);
                    }
                    else if ("UploadSnapshot".Equals(action))
                    {
                        UploadShapshot();
                    }
                    else if ("RepeatExam".Equals(action))
                    {
                        RepeatExam();
                    }
                    else if("answerPreview".Equals(action))
                    {
                        answerPreview();
                    }
                }
            }
            // Requests slower than 10 ms are logged at INFO with the whole form. For example, a 25
            // ms call is logged as "spell:25,Form:...".
            TimeSpan span = DateTime.Now - start;
            if (span.TotalMilliseconds > 10)
            {
                Logger.Log(Logger.LEVEL.INFO, "exam.ajax.paper.aspx", "spell:" + span.TotalMilliseconds + ",Form:" + Request.Form.ToString());
            }
        }
        catch (Exception ex)
        {
            // Any exception from a handler ends here. The reply gets an Error: exception header,
            // and the message and stack trace are written after whatever the handler had already
            // written. The same text goes to the log with the posted form.
            this.Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "Paper.aspx", "Form:" + Request.Form.ToString() + "\n" + ex.Message + "\n" + ex.StackTrace);
            this.Response.Write("错误信息：" + ex.Message + ex.StackTrace);
        }
    }

    /// <summary>
    /// Lists practice arrangements (category -100) that the current user may run, each with a
    /// signed exam token. Admins see all of them in their branch group; other users see only
    /// arrangements whose AdminUserID is theirs.
    /// </summary>
    private void GetOsceTestList()
    {
        int branch_groupID = LoginChecker.GetBranchGroupID();
        int curUserID = LoginChecker.GetUserID();
        Dictionary<String, String> filters = new Dictionary<string, string>();
        // The branch group filter is added only for a positive ID, so users with no branch group
        // are not restricted by branch.
        if (branch_groupID > 0)
        {
            filters.Add("BranchGroupID", branch_groupID.ToString());
        }
        List<int> userRoles = USERROLEManager.GetRoles(curUserID);
        
        filters.Add("category", "-100");
        DataTable dt = null;
        int totalCount = 0;

        // The Admin role bypasses the AdminUserID filter. Any other role list, including an empty
        // one, limits the result to arrangements this user administers.
        if (!userRoles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            filters.Add("AdminUserID", curUserID.ToString());
        }

        // Paging arguments 0 and 100 are passed as given. The rows in dt drive the loop, and
        // totalCount is filled by the call.
        dt = TestArrangeManager.GetTestArrangeInfoByAdminID(0, 100, out totalCount, filters);
        List<JsonObject> list = new List<JsonObject>();
        foreach (DataRow row in dt.Rows)
        {
            int paper_ID = Convert.ToInt32(row["PaperID"]);
            int arrange_ID = Convert.ToInt32(row["TestArrangeID"]);
            // All three lookups come from CacheManager keyed by paper or arrangement ID. Their
            // properties are read below without null checks, so a missing entry throws and
            // produces the error reply.
            TestSetting setting = CacheManager.GetCache_TestSetting(paper_ID);
            TestArrange arrange = CacheManager.GetCache_TestArrange(arrange_ID);
            PAPER paper = CacheManager.GetCache_Paper(paper_ID);

            String answerPath = String.Empty;
            JsonObject json_data = new JsonObject();

            // SimulateExamLoginV2 reads paperid, arrangeid and userid back from this token's
            // payload when it is posted as exam_token. The device id is left empty for practice
            // entries.
            Dictionary<string, object> Payload = new Dictionary<string, object>();
            Payload.Add("paperid", paper_ID);
            Payload.Add("arrangeid", arrange_ID);
            Payload.Add("userid", curUserID);
            Payload.Add("deviceid", "");
            JWTToken jwt = new JWTToken();
            string token = jwt.CreateToken(Payload);

            JsonObject arange_Json = new JsonObject();
            arange_Json.setAttribute("PaperID", paper_ID);
            arange_Json.setAttribute("TestArrangeID", arrange_ID);
            arange_Json.setAttribute("exam_token", token);
            arange_Json.setAttribute("TestMode", setting.TestMode );           //考试模式

            arange_Json.setAttribute("enableExamSign", setting.SettingObject.enableExamSign);
            arange_Json.setAttribute("PaperDisplayType", setting.SettingObject.PaperDisplay_Type);       //试卷显示样式
            String testType = String.Empty;

            // Practice entries are sent with IsEnterExam true, AddTime and TimeSpell 0 and an
            // empty Status. None of these values depends on the student's record.
            arange_Json.setAttribute("IsEnterExam", true);
            arange_Json.setAttribute("PaperName", paper.Name);
            arange_Json.setAttribute("TestArrangeName", arrange.TestArrangeName);
            arange_Json.setAttribute("PassingScore", paper.PassingScore);
            arange_Json.setAttribute("TotalScore", paper.TotalScore);
            arange_Json.setAttribute("TestBeginTime", arrange.TestBeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
            arange_Json.setAttribute("TestEndTime", arrange.TestEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            arange_Json.setAttribute("TimeAllocated", arrange.TimeAllocated);
            arange_Json.setAttribute("AddTime", 0);
            String Status = "";
            arange_Json.setAttribute("TimeSpell", 0);
            arange_Json.setAttribute("Status", "");

            list.Add(arange_Json);
        }

        JsonObject resJson = new JsonObject();
        resJson.setAttribute("success", true);
        resJson.setAttribute("data", list.ToArray());
        this.Response.Write(resJson.ToString());
        Logger.Log(Logger.LEVEL.DEBUG,  "Paper.aspx>GetOsceTestList",  "output:" + resJson.ToString());
    }
    /// <summary>
    /// 回看试卷（重考）
    /// </summary>
    private void RepeatExam()
    {
        // Starts a repeat attempt: it points the session at the exam, refreshes the student's name
        // and group in the session, and tells TestController. In plugin mode it also logs the
        // student into the test at once so the client can skip the wait.
        Logger.Log(Logger.LEVEL.INFO, "Paper.aspx.cs>调用RepeatExam", "调用RepeatExam,FORM:"+Request.Form.ToString());
        int paperID = 0;
        int curUserID = 0;
        int arrangeID = 0;
        // When paperid is posted, the form's paper and arrangement IDs replace the session's exam
        // keys. Otherwise the values from an earlier call are reused. In both cases the user comes
        // from Session LoginUserID and never from the form.
        if (!String.IsNullOrEmpty(Request.Form["paperid"]))
        {
            paperID = Convert.ToInt32(Request.Form["paperid"]);
            curUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
            arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
            Session["Exam_paperID"] = paperID;
            Session["Exam_userID"] = curUserID;
            Session["Exam_arrangeID"] = arrangeID;
        }
        else 
        {
            paperID = Convert.ToInt32(Session["Exam_paperID"]);
            arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
            curUserID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        }
        
        // GetCache_UserInfo's result is used without a null check, so an unknown user throws here.
        USERINFO userInfo = CacheManager.GetCache_UserInfo(curUserID);
        // A null Test_LoginTime makes CreateTest treat the login as older than 20 seconds and call
        // TestController.LoginTest again. The fast-enter branch below sets the value back to now.
        Session["Test_LoginTime"] = null;       //清空考试登录时间
        Session["Test_StudentUserName"] = userInfo.Name;
        Session["Test_StudentTrueName"] = userInfo.ChineseName;
        Session["Test_StudentGroupName"] = GROUPINFOManager.GetGroupNamesByUserID(curUserID);
        string serverURL = ConfigManager.GetConfig("ServerURL");

        // When ServerURL is configured, a SelectServer.aspx address is built with a base64 state.
        // For paper 12, arrangement 34 and user 56, the state before encoding is {P:12,E:34,U:56}.
        String url = "CreateTest.aspx";
        if (!String.IsNullOrEmpty(serverURL))
        {
            String state = "{" + String.Format("P:{0},E:{1},U:{2}", paperID, arrangeID, curUserID) + "}";
            state = Util.EncodeBase64("utf-8", state);
            url = serverURL + "/StudentCenter/Exam/SelectServer.aspx?testType=InitTestInSubServer&data=" + state;
            Logger.Log(Logger.LEVEL.INFO, "SelectServer调试：", "url:" + url);
        }

        // The session keeps the configured main-server URL, which may be empty or null.
        Session["Exam_mainServerUrl"] = serverURL;
        // Called after the session keys are set and before any fast-enter login, so TestController
        // starts the repeat attempt for this arrangement and user first.
        TestController.RepeatExam( arrangeID, curUserID);

        JsonObject obj = new JsonObject();
        obj.setAttribute("success", true);
        // The client is sent to CreateTest.aspx, where the CreateTest action waits for
        // initialization and logs the student in.
        obj.setAttribute("url", "CreateTest.aspx");

        // Plugin mode enables fast enter: TestController.LoginTest runs now with the client
        // position. Test_LoginTime is then stamped so a CreateTest call within 20 seconds does not
        // log in a second time.
        String plugin_name = ConfigManager.GetConfig("PluginName");
        bool flag_fastEnter = false;
        if ("TALNOZAPlugin".Equals(plugin_name))
        {
            flag_fastEnter = true;//启用快速进入模式
            // A position stored earlier in Session Exam_ClientPosition takes precedence over the
            // request's host address. The same value is passed for both position arguments of
            // LoginTest.
            String curPosition = Request.UserHostAddress;
            if(Session["Exam_ClientPosition"] !=  null)
            {
                curPosition = Convert.ToString(Session["Exam_ClientPosition"]);
            }
            TestController.LoginTest(paperID, arrangeID, curUserID, curPosition, curPosition, string.Empty);

            Session["Test_LoginTime"] = DateTime.Now;//将登录时间转换为考试时间
        }
        obj.setAttribute("FastEnter", flag_fastEnter);
        

        this.Response.Write(obj.ToString());
        Logger.Log(Logger.LEVEL.INFO, "Paper.aspx.cs>调用RepeatExam", "调用RepeatExam,Results:" + obj.ToString());
    }

    /// <summary>
    /// Chooses the exam server for a student in a multi-server setup; an empty string means "stay
    /// on this server". MultiServer (default true) must be on and more than one server must be
    /// configured. A stored ServerName that still matches a configured Url is kept. Otherwise one
    /// server is drawn at random and saved for the student.
    /// </summary>
    public String SelectServer(int paperID, int testArrangeID, int curUserID)
    {
        //判断是否多服务器
        bool multiserver = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("MultiServer"),true);
        // Convert2Boolean is given true as its default, so a missing MultiServer setting still
        // enables the multi-server path.
        if (!multiserver)
        {
            return "";
        }
        //检测服务器个数
        List<ServerConfig> List = ServerConfigManager.GetServerConfig();
        // With zero or one configured server there is nothing to choose, so the student stays
        // local.
        if (List.Count <= 1)
        {
            return "";
        }
        //找当前学生的服务器配置 
        Dictionary<int, TestStudent> cache_students = CacheManager.GetCache_TestStudents(testArrangeID);
        // serverURL stays empty unless the stored ServerName matches a configured server's Url
        // exactly. That empty value sends the code into the random pick below.
        String serverURL = "";
        // A student missing from the arrangement's cached roster is logged as a data error and
        // gets the empty result.
        if (cache_students.ContainsKey(curUserID))
        {
            TestStudent ts = cache_students[curUserID];
            if (!String.IsNullOrEmpty(ts.ServerName))
            {
                Logger.Log(Logger.LEVEL.INFO, "SelectServer.aspx", "调试,ts.ServerName:" + ts.ServerName);
                // ServerName is compared with each config's Url rather than its Name. A server
                // removed from configuration therefore no longer matches and a new one is drawn.
                ServerConfig sc = List.Find(config => config.Url == ts.ServerName);
                if (sc != null)
                {
                    serverURL = ts.ServerName;
                }
            }

            // This branch runs both when the student had no server yet and when the stored one is
            // no longer configured.
            if (String.IsNullOrEmpty(serverURL))
            {
                //重置ServerName
                List<ServerConfig> serverConfigs = ServerConfigManager.GetServerConfig();
                //随机抽取
                Random r = new Random();
                // Next(0, Count) returns an index from 0 to Count-1; with three servers it yields
                // 0, 1 or 2. The list is fetched again here, and this copy's count bounds the
                // index.
                int index = r.Next(0, serverConfigs.Count);
                ServerConfig sc = serverConfigs[index] as ServerConfig;
                serverURL = sc.Url;

                Logger.Log(Logger.LEVEL.INFO, "SelectServer.aspx", "arrangeID:" + testArrangeID + ",随机抽取服务器"+sc.Name+",url:"+sc.Url);
                // The pick is written to both the cached roster and the database, so later calls
                // for this student return the same server through the match above.
                cache_students[curUserID].ServerName = serverURL;
                TestPaperStudents.UpdateStudentServerName(testArrangeID, serverURL, curUserID.ToString());

            }
            // A server configured as localhost is turned into the empty "stay here" result after
            // it has been stored.
            if ("localhost".Equals(serverURL))
            {
                serverURL = "";
            }
            return serverURL;
        }
        else
        {
            // The earlier branch already returned, so only the missing-student case reaches this
            // log line before the empty return.
            Logger.Log(Logger.LEVEL.ERROR, "SelectServer.students", "数据异常，在TestStudents_" + testArrangeID + "中，无法找到考生" + curUserID +"的数据。");
        }

        return "";
    }

    /// <summary>
    /// Stores one base64 camera snapshot for a student. The file goes in
    /// StudentCenter/Snapshot/Cache/T{arrangeID}_S{userID}/u{userID}_{yyyyMMddHHmmss}.jpg under the
    /// site root. For arrangement 7 and user 42 the folder is T7_S42. The IDs come from the posted
    /// exam_uuid, not from the session.
    /// </summary>
    private void UploadShapshot()
    {        
        // MapPath needs the current HTTP context. The base Cache folder is created on first use so
        // the per-student subfolder below can be created inside it.
        string SnapshotFolder = HttpContext.Current.Server.MapPath("~/StudentCenter");
        SnapshotFolder = Path.Combine(SnapshotFolder, "Snapshot\\Cache");
        if (!Directory.Exists(SnapshotFolder))
        {
            Directory.CreateDirectory(SnapshotFolder);
        }
        // Convert.FromBase64String throws FormatException for text that is not base64, and a
        // missing data field throws ArgumentNullException. Either one ends in Page_Load's error
        // reply before anything is written to disk.
        byte[] bytesImage = Convert.FromBase64String(Request.Form["data"]);

        // exam_uuid is base64 of a JSON object with userid, paperid and arrangeid, the same shape
        // SimulateExamLoginV2 reads.
        String exam_uuid = Util.DecodeBase64("utf-8", Request.Form["exam_uuid"]);
        JsonObject json = new JsonObject(exam_uuid);
        int userid = Convert.ToInt32(json.getAttribute("userid"));
        int paperID = Convert.ToInt32(json.getAttribute("paperid"));
        int arrangeID = Convert.ToInt32(json.getAttribute("arrangeid"));
        // The folder name pairs the arrangement with the student, so each student's snapshots for
        // one exam sit in one folder.
        String arrangeFolderName = String.Format("T{0}_S{1}", arrangeID, userid);
        // The timestamp has one-second resolution, so two uploads from the same student in the
        // same second produce the same file name.
        String FileName = "u" + userid + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";

        SnapshotFolder = Path.Combine(SnapshotFolder, arrangeFolderName);
        if (!Directory.Exists(SnapshotFolder))
        {
            Directory.CreateDirectory(SnapshotFolder);
        }
        String fullname = Path.Combine(SnapshotFolder, FileName);
        // Nature.Common.FileUtil.SaveFile writes the bytes. The reply reports success once it
        // returns.
        Nature.Common.FileUtil.SaveFile(fullname, bytesImage);
        JsonObject resJson = new JsonObject();
        resJson.setAttribute("success", true);
        this.Response.Write(resJson.ToString());
    }

    /// <summary>
    /// Sets up the exam session for the logged-in user from posted userID, TestArrangeID and
    /// PaperID. The posted user must equal Session LoginUserID, otherwise the reply is
    /// {success:false} and the session is left untouched.
    /// </summary>
    public void SimulateExamLogin()
    {
        int userID = Convert.ToInt32(Request.Form["userID"]);
        int arrangeID = Convert.ToInt32(Request.Form["TestArrangeID"]);
        int paperID = Convert.ToInt32(Request.Form["PaperID"]);
        // A missing login session also fails here because of the null check. Without it,
        // Convert.ToInt32(null) would return 0 and would match a posted userID of 0.
        if (Session[SessionList.LoginUserID] == null || Convert.ToInt32(Session[SessionList.LoginUserID]) != userID)
        {
            Response.Write("{success:false}");
            return;
        }
        
        Session["Test_LoginTime"] = DateTime.Now;            //登录时间，用于检测中途何时进入考试，已经开始使用剩余时间的计时器，否则不检查。

        // LoginUserID and Practice_LoginUserID are both set. Most handlers read
        // Practice_LoginUserID, while some checks read LoginUserID.
        Session[SessionList.LoginUserID] = userID;
        Session[SessionList.Practice_LoginUserID] = userID;
        Nature.Model.USERINFO userInfo = CacheManager.GetCache_UserInfo(userID);
        Session["Test_StudentUserName"] = userInfo.Name;
        Session["Test_StudentTrueName"] = userInfo.ChineseName;
        Session["Test_StudentGroupName"] = GROUPUSERManager.GetGroupNames(userID);
        Session["Exam_paperID"] = paperID;
        Session["Exam_userID"] = userID;
        Session["Exam_arrangeID"] = arrangeID;
        // Indexing the roster throws KeyNotFoundException when the student is not in the
        // arrangement. At that point the session keys above are already set, and Page_Load writes
        // the error reply.
        Dictionary<int, Nature.Model.TestStudent> cache_students = CacheManager.GetCache_TestStudents(arrangeID);
        Nature.Model.TestStudent ts = cache_students[userID];
        // The timer keys are seeded only once per session, so another simulated login does not
        // restart the clock. Test_TimeSpell starts from the seconds the student had already used,
        // as stored on the roster entry.
        if (Session["Test_BeginTime"] == null)
        {
            Session["Test_BeginTime"] = DateTime.Now;
            Session["Test_LastTime"] = DateTime.Now;
            Session["Test_TimeSpell"] = ts.TimeSpell;
        }
        Response.Write("{success:true}");
    }
    private void SaveAnswers()
    {
        Logger.Log(Logger.LEVEL.ERROR, "新版本SaveAnswers", "data:"+Request.Form["data"]);
        Response.Write("{success:true}");
    }
    /// <summary>
    /// Returns every problem of the student's paper in the student's order, with options, stored
    /// answers, blank counts and jump scripts. The session must first be bound to the exam, which
    /// SimulateExamLoginV2 does or refuses at the start. reload forces that rebinding from the
    /// posted credentials.
    /// </summary>
    private void LoadProblems(bool reload)
    {
        Logger.Log(Logger.LEVEL.INFO, "调试0:", "LoadProblems:" + reload);
        // If SimulateExamLoginV2 rejects the request, it writes its own error and ends the
        // response, so the loading below never runs.
        SimulateExamLoginV2(reload);
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        Logger.Log(Logger.LEVEL.INFO, "调试1:", "userID:" + userID);
        PAPER paper = CacheManager.GetCache_Paper(paperID);
        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        // Before the arrangement's start time the reply is success false with a message, and no
        // problems are sent.
        if (arrange.TestBeginTime > DateTime.Now)
        {
            JsonObject resJson = new JsonObject();
            resJson.setAttribute("success", false);
            resJson.setAttribute("msg", "考试尚未开始!");
            this.Response.Write(resJson.ToString());
            return;
        }
        // The answer sheet is keyed by paper and user and maps problem ID to the stored answer.
        // Problems with no entry are treated as unanswered below.
        Dictionary<int, AnswerCache> cache_answersheet = CacheManager.GetCache_AnswerSheet(paperID, userID);
        Dictionary<int, ProblemCache> cache_problems = null; 
        TestSetting setting = CacheManager.GetCache_TestSetting(paperID);
        // TestMode 0 and task mode share one problem set per paper. Every other mode uses a
        // per-student copy, which can hold a different selection of problems.
        if (setting.TestMode == 0 || setting.TestMode == TestSetting.MODE_TASK)
        {
            cache_problems = CacheManager.GetCache_PaperProblems(paperID);
        }
        else
        {
            cache_problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
        }
        
        List<JsonObject> list = new List<JsonObject>();
        // The student's problem order decides which problems are listed and the 1-based index sent
        // for each.
        List<int> problemIDs = CacheManager.GetCache_ProblemOrder(arrangeID, userID);
        
        for (int i = 0; i < problemIDs.Count; i++)
        {
            //Increase performance: 从Cache获取试题时直接关联了分类信息。
            int pro_id = problemIDs[i];
            // Every ID in the order must also be in the problem cache, because the indexer throws
            // KeyNotFoundException for a missing one.
            ProblemCache pro = cache_problems[pro_id];                
            AnswerCache answer = null;
            if(cache_answersheet.ContainsKey(pro_id))
            {
                answer = cache_answersheet[pro_id];
            } else
            {
                // An unanswered problem gets an empty AnswerCache carrying the problem's type, so
                // the type checks on answer.Type below still pick the right branch.
                answer = new AnswerCache();
                answer.Type =pro.Type;
            }
            //x:如果是组合题目，程序会从父题目中取得主题，子题目取得个项Main.
            String main = string.Empty;
            JsonArray options = new JsonArray();
            // Option precedence: a comma-separated Definechoices list wins; otherwise a group
            // member takes its options and groupMain from the parent; otherwise the problem's own
            // Subs are used. "A,B,C" becomes three options.
            String dfChoices = pro.PartitionExt.Definechoices;
            if (!string.IsNullOrEmpty(dfChoices))
            {
                foreach (String choice in dfChoices.Split(','))
                {
                    options.Add((String)choice);
                }
            } else if (pro.GroupID > 0)
            {
                foreach (String subMain in pro.Subs)
                {
                    options.Add(subMain);
                }

                // Group parents are cached under the negated group ID, so a problem with GroupID
                // 15 reads its parent from key -15.
                ProblemCache groupPro = cache_problems[pro.GroupID * -1];
                main = groupPro.Main;
                // When the parent has its own Subs they replace the child's options built just
                // above. Children of parents without Subs keep their own.
                if(groupPro.Subs.Count > 0)
                {
                    options = new JsonArray();
                    foreach (String subMain in groupPro.Subs)
                    {
                        options.Add(subMain);
                    }
                }
                String[] groupHierarchys = groupPro.GroupHierarchy.Split(',');
                int index = 1;
                for (int j = 0; j < groupHierarchys.Length; j++)
                {
                    if (groupHierarchys[j].Equals(pro.ProblemID.ToString()))
                    {
                        index = j;
                        break;
                    }
                }
            } else
            {
                foreach (String subMain in pro.Subs)
                {
                    options.Add(subMain);
                }
            }

             
            // basictype carries the numeric problem type, while type carries the partition's
            // display name.
            JsonObject json = new JsonObject();
            json.setAttribute("problemid", pro_id);
            json.setAttribute("basictype", pro.Type);           //-用于在APP或WED数据录入端影响录入界面
           
            json.setAttribute("index", (i + 1).ToString());
            json.setAttribute("main", pro.Main );
            json.setAttribute("mark", pro.Mark);
            json.setAttribute("help", pro.PartitionExt.Help);
            json.setAttribute("type", pro.PartitionName);
            json.setAttribute("groupMain", main);
            json.setAttribute("limitTime", pro.LimitedTime);//题目限时
            json.setAttribute("Numsel", pro.PartitionExt.Numsel);
            json.setAttribute("timespend", answer.Timespend);
            String main_answer = String.Empty;
            String subs_answer = String.Empty;
           
            // Value is preferred and ValueText is the fallback, so choice answers show their
            // stored value and text answers show their text.
            String answerMain = answer.Value;
            String answerMain2 = answer.ValueText;
            if (String.IsNullOrEmpty(answerMain))
            {
                main_answer = answerMain2;
            }
            else
            {
                main_answer = answerMain;
            }

            // For fill-blank and multiple-choice/correction answers, ValueText holds XML with a
            // SUBS root. Each child element's text becomes one entry, so a SUBS root with children
            // "x" and "y" gives ["x","y"]. LoadXml throws on malformed text and the whole request
            // fails.
            JsonArray answer_subs = new JsonArray();
            if (answer.Type == (int)QuestionType.FillBlank && !String.IsNullOrEmpty(answer.ValueText))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(answer.ValueText);
                XmlNode rootNode = doc.SelectSingleNode("SUBS");
                foreach (XmlElement element in rootNode.ChildNodes)
                {
                    answer_subs.Add(element.InnerText);
                }
            }
            else if ((answer.Type == (int)QuestionType.MultipleChoice || answer.Type == (int)QuestionType.MultipleCorrection) && String.IsNullOrEmpty(answer.ValueText) == false)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(answer.ValueText);
                XmlNode rootNode = doc.SelectSingleNode("SUBS");
                foreach (XmlElement element in rootNode.ChildNodes)
                {
                    answer_subs.Add(element.InnerText);
                }
            }
            
            // blankCount is the number of answer keys for fill-blank problems and 0 for other
            // types.
            int blankCount = 0;
            if (answer.Type == (int)QuestionType.FillBlank)
            {
                blankCount = pro.Keys.Count;
            }

            // The options array is attached as subs only for multiple-choice and
            // multiple-correction problems, so other types reach the client without a subs key.
            if (pro.Type == (int)QuestionType.MultipleChoice || pro.Type == (int)QuestionType.MultipleCorrection)
            {
                List<int> nodeXml = new List<int>();
                if(!string.IsNullOrEmpty(answer.Value))
                {
                    foreach (String nodeValue in answer.Value.Split(','))
                    {
                        nodeXml.Add(Convert.ToInt32(nodeValue));
                    }
                }
                json.setAttribute("subs", options);

            }
           
            //处理试题脚本
            if (pro.Scripts != null && pro.Scripts.Count > 0)
            {
                // Each script is an XML document whose root TYPE attribute names it. A JUMPS
                // script's inner text is parsed as a JSON array and sent as jumps. With several
                // JUMPS scripts, the last one wins.
                foreach (String problemScript in pro.Scripts)
                {
                    XmlDocument xmlScriptDoc = new XmlDocument();
                    xmlScriptDoc.LoadXml(problemScript);
                    // GetAttribute returns an empty string when TYPE is absent, so such scripts
                    // are skipped.
                    String type = xmlScriptDoc.DocumentElement.GetAttribute("TYPE");
                    if ("JUMPS".Equals(type))
                    {
                        // The as-cast gives null when the text is not a JSON array, and jumps is
                        // then sent as null.
                        JsonArray jumps = JsonTextParser.ParseText(xmlScriptDoc.InnerText) as JsonArray;
                        json.setAttribute("jumps", jumps);
                    }
                }
            }

            // The answer object always has both main and subs, with subs possibly empty, so the
            // client can read it the same way for every type.
            JsonObject answerJson = new JsonObject();
            answerJson.setAttribute("main", main_answer);
            answerJson.setAttribute("subs", answer_subs);
            json.setAttribute("answer", answerJson);


            json.setAttribute("blankCount", blankCount.ToString());
            json.setAttribute("marked",answer.Marked.ToString());
            list.Add(json);
        }

        // The paper name goes out as title beside the problem list.
        JsonObject resultJson = new JsonObject();
        resultJson.setAttribute("success", true);
        resultJson.setAttribute("title", paper.Name);
        resultJson.setAttribute("data", list.ToArray());
        this.Response.Write(resultJson.ToString());
        Logger.Log(Logger.LEVEL.INFO, "调试5:", "jsonChild:" + resultJson.ToString());
    }

    /// <summary>
    /// Binds the session to an exam when it lacks a user or paper, or when reload is true. Sources
    /// are tried in order: a signed exam_token, a base64 exam_uuid, then plain form fields. The
    /// last two must match Session LoginUserID. If all fail, or a check fails, an error is written
    /// and the response is ended.
    /// </summary>
    public void SimulateExamLoginV2(bool reload)
    {

        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        String deviceid = "";
        
        Logger.Log(Logger.LEVEL.DEBUG, "调试SimulateExamLoginV2", "exam_uuid:" + Request.Form["exam_uuid"]);
        // Zeroing both IDs forces the rebinding branch even when the session already holds an
        // exam.
        if (reload)
        {
            //如果是调用reload，为了避免考试登录了a账号，利用reload参数重载为b账号的考题
            userID = 0;
            paperID = 0;
        }
        // A session that already has a user and a paper, without reload, is left as it is, and the
        // method does nothing.
        if (userID == 0 || paperID ==0)
        {                      
            // The token's payload must carry userid, paperid and arrangeid, as created in
            // GetCurrentExamList and GetOsceTestList. Those values are used once TokenValidVerify
            // accepts the token.
            if (!String.IsNullOrEmpty(Request.Form["exam_token"]))
            {
                String exam_token = Request.Form["exam_token"];
                JWTToken jwt = new JWTToken();
                if (!jwt.TokenValidVerify(exam_token))
                {
                    Response.Write("{success:false;msg:\"当前状态过期，请重新登陆考试系统！\"}");
                    Response.End();
                    return;
                }
                // The device id is not taken from the token, so deviceid stays empty on this path.
                JsonObject json = jwt.PayloadByToken(exam_token);
                userID = Convert.ToInt32(json.getAttribute("userid"));
                paperID = Convert.ToInt32(json.getAttribute("paperid"));
                arrangeID = Convert.ToInt32(json.getAttribute("arrangeid"));

                Logger.Log(Logger.LEVEL.INFO, "从exam_uuid恢复考试状态", "userID:" + userID + ",paperID:" + paperID);
            }            
            else if (!String.IsNullOrEmpty(Request.Form["exam_uuid"]))
            {
                // exam_uuid is base64 of a JSON object. Only this path also supplies a device id,
                // which is stored on the roster entry when the timer is first seeded.
                String exam_uuid = Util.DecodeBase64("utf-8", Request.Form["exam_uuid"]);
                JsonObject json = new JsonObject(exam_uuid);
                userID = Convert.ToInt32(json.getAttribute("userid"));
                paperID = Convert.ToInt32(json.getAttribute("paperid"));
                arrangeID = Convert.ToInt32(json.getAttribute("arrangeid"));
                deviceid = ((String)json.getAttribute("deviceid"));
                // The decoded user must already be the logged-in user. A missing login makes
                // Convert return 0 and fails unless the uuid also says 0.
                if (Convert.ToInt32(Session[SessionList.LoginUserID]) != userID)
                {
                    Response.Write("{success:false;msg:\"当前状态过期，请重新登陆考试系统！\"}");
                    Response.End();
                    return;
                }
                Logger.Log(Logger.LEVEL.INFO, "从exam_uuid恢复考试状态", "userID:" + userID + ",paperID:" + paperID);
            }
            else if (!String.IsNullOrEmpty(Request.Form["arrangeID"]))
            {
                // With plain form fields the posted userID must also match the login user, so a
                // caller can only bind its own account.
                userID = Convert.ToInt32(Request.Form["userID"]);
                arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
                paperID = Convert.ToInt32(Request.Form["paperID"]);
                if (Convert.ToInt32(Session[SessionList.LoginUserID]) != userID)
                {
                    Response.Write("{success:false;msg:\"当前状态过期，请重新登陆考试系统！\"}");
                    Response.End();
                    return;
                }
            }
            else
            {
                // With no usable credentials the reply is the same expired-state error, and the
                // request ends.
                Response.Write("{success:false;msg:\"当前状态过期，请重新登陆考试系统！\"}");
                Response.End();
                return;
            }
                                         
            Session["Test_LoginTime"] = DateTime.Now;            //登录时间，用于检测中途何时进入考试，已经开始使用剩余时间的计时器，否则不检查。
            // Both user keys are overwritten with the resolved user, so later handlers see the
            // same ID whichever key they read.
            Session[SessionList.LoginUserID] = userID;
            Session[SessionList.Practice_LoginUserID] = userID;
            USERINFO userInfo = CacheManager.GetCache_UserInfo(userID);
            Session["Test_StudentUserName"] = userInfo.Name;
            Session["Test_StudentTrueName"] = userInfo.ChineseName;
            Session["Test_StudentGroupName"] =GROUPINFOManager.GetGroupNamesByUserID(userID); 
            Session["Exam_paperID"] = paperID;
            Session["Exam_userID"] = userID;
            Session["Exam_arrangeID"] = arrangeID;
            // The roster indexer throws KeyNotFoundException if the student is not registered in
            // the arrangement.
            Dictionary<int, Nature.Model.TestStudent> cache_students = CacheManager.GetCache_TestStudents(arrangeID);
            Nature.Model.TestStudent ts = cache_students[userID];
            // The timer and device are set only on the first binding in a session, so a reload
            // does not reset Test_BeginTime or the spent time.
            if (Session["Test_BeginTime"] == null)
            {
                Session["Test_BeginTime"] = DateTime.Now;
                Session["Test_LastTime"] = DateTime.Now;
                Session["Test_TimeSpell"] = ts.TimeSpell;
                ts.Device = deviceid;
            }
            Logger.Log(Logger.LEVEL.ERROR, "saveAnswer", String.Format("恢复考试！paperID:{0},arrangeID:{1}", paperID, arrangeID));
        }
    }
    
    /// <summary>
    /// Stores a student's comment on one problem, tagging the source as paper_ plus the paper ID,
    /// for example paper_12. IDs come from the form, and no reply body is written.
    /// </summary>
    public void ReturnProblemList()
    {
        int problemID = Convert.ToInt32(Request.Form["problemID"]);
        int userID = Convert.ToInt32(Request.Form["userID"]);
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        String content = Request.Form["content"];
        // A missing content field skips the save.
        if (content != null)
        {
            ProblemCommentManager.AddProblemComment(new ProblemComment { ProblemID = problemID, UserID = userID, FromJob="paper_"+paperID.ToString(), Comments = content });
        }

    }

    /// <summary>
    /// Builds the student's current exam list. In type "all" or plugin mode, a first pass adds
    /// open-registration arrangements the student is not on yet. A second pass goes over the
    /// student's own rows and may auto-collect overdue free-start papers. Each entry carries a
    /// signed exam_token. Summary counts and user details are appended.
    /// </summary>
    public void GetCurrentExamList()
    {
        String paperName = Request.Form["paperName"];
        String platform = Request.Form["platform"];
        String type = Request.Form["type"];
        String uuid = Request.Form["uuid"];
        String deviceid = Request.Form["deviceid"];
        int examCount = 0;

        // uuid and deviceid are made equal, and uuid wins when both are set: uuid "A" with
        // deviceid "B" gives "A" for both.
        if (!String.IsNullOrEmpty(uuid))
        {
            deviceid = uuid;
        }
        if (!String.IsNullOrEmpty(deviceid))
        {
            uuid = deviceid;
        }

        // LoginChecker supplies the user, not the exam session, because this list is shown before
        // any exam is chosen.
        int userID = LoginChecker.GetUserID();
        // minitues defaults to 40 and is only reported as beforMinitues. The time filters below
        // use maxMinitues, which is read separately with the same default.
        String config_PrePareExamTimes = ConfigManager.GetConfig("Test_PrepareExamMinitues");
        int minitues = 40;
        if (!String.IsNullOrEmpty(config_PrePareExamTimes))
        {
            minitues = Convert.ToInt32(config_PrePareExamTimes);
        }
                
        // exams holds every current arrangement. dt_stus holds every student-arrangement row, and
        // is narrowed to this user next.
        DataTable exams = PaperManager.GetALLCurrentExamList();
        DataTable dt_stus = PaperManager.GetALLCurrentExamStudentList();        
        List<JsonObject> list = new List<JsonObject>();
        DataRow[] rows_stus = null;
        // The paper-name filter applies only when the column exists and a name was posted. Single
        // quotes are doubled because DataTable.Select parses a string expression, so O'Neil is
        // matched as O''Neil inside LIKE '%...%'.
        if (dt_stus.Columns.Contains("paperName") && !String.IsNullOrEmpty(paperName))
        {

            rows_stus = dt_stus.Select(String.Format( "studentuserID={0} and paperName like '%{1}%'" ,userID,paperName.Replace("'", "''") ));
        } else
        {
            rows_stus = dt_stus.Select("studentuserID=" + userID);
        }
        // examCount counts the student's rows before any of the mode, type or time filters below.
        examCount = rows_stus.Length;

        USERINFO userInfo = CacheManager.GetCache_UserInfo(userID);
        // The branch group comes from the cached user record, unlike GetOsceTestList, which asks
        // LoginChecker.
        int branch_groupID =userInfo.BranchGroupID;

        // Only arrangements with OpenReg=1, and within the user's branch group when one is set,
        // can appear in the registration pass.
        String strFilter = "OpenReg=1";
        if (branch_groupID > 0)
        {
            strFilter += " and BranchGroupID=" + branch_groupID;
        }
        DataRow[] rows_arrange = exams.Select(strFilter);

        // The collected paper IDs go into the debug log line below.
        List<String> paperIDs = new List<string>();
        paperIDs.Add("0");//增加虚拟paperID，避免join时出错
        foreach (DataRow row in rows_stus)
        {
            paperIDs.Add(row["paperid"].ToString());
        }


        Logger.Log(Logger.LEVEL.INFO, "paper.aspx>GetCurrentExamList", "调试考试数量:" + rows_stus.Length+",paperIDs:"+ Util.Join(",",paperIDs));

        // exammode can come from any request source. In plugin mode it falls back to the exammode
        // cookie and is stored in the session.
        String exammode = Request["exammode"];
        string plugin_name = ConfigManager.GetConfig("PluginName");
        if ("TALNOZAPlugin".Equals(plugin_name))
        {
            if (String.IsNullOrEmpty(exammode))
            {
                if (Request.Cookies["exammode"] != null)
                {
                    exammode = Request.Cookies["exammode"].Value;
                }
            }
            Session["exammode"] = exammode;
        }

        // hasCommittedExam is set when a committed entry is met. isInExaming is reported to the
        // client.
        bool hasCommittedExam = false;
        bool isInExaming = false;      

        // Arrangements that start within this many minutes count as current for the in-exam flags.
        // When IsShowExamBefore is off, later ones are hidden.
        int maxMinitues = Convert.ToInt32(ConfigManager.GetNumber(ConfigManager.Test_PrepareExamMinitues, 40));

        // The registration pass runs only for type "all" or in plugin mode.
        if("all".Equals(type) || "TALNOZAPlugin".Equals(plugin_name))
        {
            foreach (DataRow dr_arrange in rows_arrange)
            {
                int paper_ID = Convert.ToInt32(dr_arrange["paperid"]);
                int arrange_ID = Convert.ToInt32(dr_arrange["TestArrangeID"]);
                TestSetting setting = CacheManager.GetCache_TestSetting(paper_ID);
                TestArrange arrange = CacheManager.GetCache_TestArrange(arrange_ID);
                // A negative TestMode marks a simulated exam, and those are not offered for
                // registration.
                if (setting.TestMode < 0)
                {
                    //排除掉模拟考试
                    continue;
                }
                // exammode "exam" keeps only category 802 and "test" keeps only category 800. Any
                // other value, including none, drops both categories. The second pass applies the
                // same rule.
                if ("exam".Equals(exammode))
                {
                    if(setting.Category != 802)
                    {
                        continue;
                    }
                }else if ("test".Equals(exammode))
                {
                    if (setting.Category != 800)
                    {
                        continue;
                    }
                }
                else {
                    if (setting.Category == 802 || setting.Category ==800)
                    {
                        continue;
                    }
                }

                // type filter: empty keeps non-negative modes, "task" keeps only task mode and
                // "questionnaire" keeps only questionnaire mode. Any other value, such as "all",
                // applies no mode filter.
                if (String.IsNullOrEmpty(type))
                {
                    if(setting.TestMode <0)
                    {
                        continue;
                    }
                }
                else if ("task".Equals(type))
                {
                    if (setting.TestMode != TestSetting.MODE_TASK)
                    {
                        continue;
                    }
                }
                else if ("questionnaire".Equals(type))
                {
                    if (setting.TestMode != TestSetting.MODE_QUESTIONNAIRE)
                    {
                        Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "TestMode"+setting.TestMode);
                        continue;
                    }

                }
                
                TestSettingObject settingObject = setting.SettingObject;
                bool isEnterExam = true;
                // When full screen is required or the terminal must be the PC client, the entry is
                // listed but IsEnterExam is false until the session has a non-empty
                // Test_ExamClient.
                if (settingObject.FullScreen_Value || settingObject.examTerminal == 4) //强制客户端
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "settingObject.FullScreen_Value" + settingObject.FullScreen_Value);
                    Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "settingObject.examTerminal" + settingObject.examTerminal);
                    //Session["Test_ExamClient"] 在登录并成功验证后，设定的一个session
                    if (Session["Test_ExamClient"] == null)
                    {
                        isEnterExam = false;
                    }
                    else
                    {
                        String examClientName = Session["Test_ExamClient"].ToString();
                        isEnterExam = !String.IsNullOrEmpty(examClientName);
                    }
                }
                
                // CheckExamClient may also raise the APP or client counters reported at the end.
                bool terminalFlag = CheckExamClient(setting, platform, uuid);
                if (!terminalFlag)
                {
                    continue;
                }
                
                // A student already on this roster is not offered for registration here; only the
                // device is recorded, and the second pass lists that row. For anyone else
                // FixTestStudents tries to reload a record into the cache.
                Dictionary<int, TestStudent> cache_students = CacheManager.GetCache_TestStudents(arrange_ID);
                TestStudent ts;
                if (!cache_students.ContainsKey(userID))
                {
                    ts = FixTestStudents(cache_students, arrange_ID, userID);
                }
                else
                {
                    cache_students[userID].Device = deviceid;
                    continue;//已经考过的不再防治在考试列表中
                }

                //过期不显示
                int totalMitues = arrange.TimeAllocated + arrange.AddTime ;
                DateTime endTime = arrange.TestEndTime;//不考虑加时
                // Here only the arrangement's own end time counts, with no per-student extra time;
                // one that has ended is skipped.
                if (endTime < DateTime.Now)
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "arrangeID:" + arrange.TestArrangeID + "endTime:" + endTime);
                    continue;
                }
                // IsShowExamBefore defaults to true. When it is off, arrangements starting more
                // than maxMinitues ahead are hidden: with 40 minutes, one starting in 60 minutes
                // is hidden and one starting in 30 is shown.
                bool IsShowExamBefore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsShowExamBefore"),true);
                if (!IsShowExamBefore)
                {
                    if (arrange.TestBeginTime > DateTime.Now.AddMinutes(maxMinitues))
                    {
                        continue; 
                    }
                }

                
                bool isFreeStart = false;
                if (setting.Status < 0)     // 模拟考试默认为是自由进入
                    isFreeStart = true;
                else
                    isFreeStart = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("FreeStart_ByTimeSpell"), false);
                String status = string.Empty;
                JsonObject json_data = new JsonObject();

                // The token payload carries the device id as well as paper, arrangement and user.
                Dictionary<string, object> Payload = new Dictionary<string, object>();
                Payload.Add("paperid", paper_ID);
                Payload.Add("arrangeid", arrange_ID);
                Payload.Add("userid", userID);
                Payload.Add("deviceid", deviceid);
                JWTToken jwt = new JWTToken();
                string token = jwt.CreateToken(Payload);

                json_data.setAttribute("PaperID",paper_ID);
                json_data.setAttribute("TestArrangeID", arrange_ID);
                json_data.setAttribute("exam_token", token);
                json_data.setAttribute("TestMode",setting.TestMode);           //考试模式
                json_data.setAttribute("enableExamSign", settingObject.enableExamSign);

                json_data.setAttribute("PaperDisplayType",settingObject.PaperDisplay_Type);       //试卷显示样式

                // RegExam true marks entries that come from the open-registration pass.
                json_data.setAttribute("RegExam", true);
                String testType = String.Empty;
                double passingScore = Convert.ToDouble(dr_arrange["passingscore"].ToString());

                json_data.setAttribute("IsEnterExam", isEnterExam);
                json_data.setAttribute("PaperName", dr_arrange["Name"].ToString());
                json_data.setAttribute("TestArrangeName", dr_arrange["TestArrangeName"].ToString());
                json_data.setAttribute("PassingScore", dr_arrange["passingscore"].ToString());
                json_data.setAttribute("TotalScore", dr_arrange["score"].ToString());
                json_data.setAttribute("TestBeginTime", arrange.TestBeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
                json_data.setAttribute("TestEndTime", arrange.TestEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                json_data.setAttribute("TimeAllocated", arrange.TimeAllocated);
                json_data.setAttribute("AddTime", 0);
                json_data.setAttribute("TimeSpell", 0);
                json_data.setAttribute("Status", "");
                //考试次数
                int examTimes = 0;
                // The student has no attempts yet in this pass. lastRepeatCount is therefore 1 for
                // RepeatCount 1, RepeatCount itself for larger values, and 999 (unlimited) for
                // zero or less. This always leaves it positive, so the entry is added.
                double maxScore = 0;
                int lastRepeatCount = 0;
                if(setting.SettingObject.RepeatCount> 0)
                {
                    if (setting.SettingObject.RepeatCount == 1)
                    {
                        lastRepeatCount = 1;
                    } else
                    {
                        lastRepeatCount = setting.SettingObject.RepeatCount - examTimes;
                    }
                } else
                {
                    lastRepeatCount = 999;
                }

                // examTimes is fixed at 0 in this pass, so examTimes and maxScore are both sent as
                // 0.
                if (examTimes > 0)
                {
                    json_data.setAttribute("examTimes", examTimes);
                    json_data.setAttribute("maxScore", maxScore);
                } else
                {
                    json_data.setAttribute("examTimes", 0);
                    json_data.setAttribute("maxScore", 0);
                }
               
                json_data.setAttribute("ScorePublishType", settingObject.ScorePublish_Type);
                json_data.setAttribute("ScorePublishDate", settingObject.ScorePublish_Date);
                json_data.setAttribute("RepeatCount", lastRepeatCount);
                json_data.setAttribute("IsTestPassword", "");
                json_data.setAttribute("TestPassword", "");
                Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "arrangeID:" + arrange.TestArrangeID + ",lastRepeatCount:" + lastRepeatCount);
                // With lastRepeatCount at least 1 here, every entry that got this far is added.
                if (lastRepeatCount > 0)
                {
                    list.Add(json_data);
                }
            }
        }
        // Counters for this pass. taskCount and questionnaireCount are raised before any
        // filtering, so they also count expired or filtered rows.
        int taskCount = 0;
        int questionnaireCount = 0;
        bool ExistFreeStart = false;
        // Main pass over the student's own arrangement rows. Every row is filtered by mode,
        // category, terminal and time before an entry is built.
        foreach (DataRow dr_ts in rows_stus)
        {
            int paper_ID = Convert.ToInt32(dr_ts["paperid"]);
            int arrange_ID = Convert.ToInt32(dr_ts["TestArrangeID"]);
            String status = string.Empty;
            JsonObject json_data = new JsonObject();

            Dictionary<string, object> Payload = new Dictionary<string, object>();
            Payload.Add("paperid", paper_ID);
            Payload.Add("arrangeid", arrange_ID);
            Payload.Add("userid", userID);
            Payload.Add("deviceid", deviceid);
            JWTToken jwt = new JWTToken();
            string token = jwt.CreateToken(Payload);



            // Setting, arrangement and roster come from the cache. testArrange is the same cached
            // arrangement read a second time.
            TestSetting setting = CacheManager.GetCache_TestSetting(paper_ID);
            TestArrange arrange = CacheManager.GetCache_TestArrange(arrange_ID);
            Dictionary<int, TestStudent> cache_students = CacheManager.GetCache_TestStudents(arrange_ID);
           
            TestArrange testArrange = CacheManager.GetCache_TestArrange(arrange_ID);
            // These totals count every row of the student, whatever the filters below decide.
            if(setting.TestMode==TestSetting.MODE_TASK)
            {
                taskCount++;
            }
            if(setting.TestMode == TestSetting.MODE_QUESTIONNAIRE)
            {
                questionnaireCount++;
            }
            // Task and questionnaire lists may include negative TestMode rows. Other types drop
            // simulated exams here.
            if ("task".Equals(type) || "questionnaire".Equals(type))
            {

            }else
            {
                // A negative TestMode marks a simulated exam.
                if (setting.TestMode < 0)
                {
                    //排除掉模拟考试
                    continue;
                }
            }
            // Same category rule as the first pass: "exam" keeps 802, "test" keeps 800, and
            // anything else drops both.
            if ("exam".Equals(exammode))
            {
                if (setting.Category != 802)
                {
                    continue;
                }
            }
            else if ("test".Equals(exammode))
            {
                if (setting.Category != 800)
                {
                    continue;
                }
            }
            else
            {
                if (setting.Category == 800 || setting.Category == 802)
                {
                    continue;
                }
            }
            // With no type, a negative Category is also excluded, which the first pass does not
            // check.
            if (String.IsNullOrEmpty(type))
            {
                if (setting.TestMode < 0 || setting.Category < 0)
                {
                    continue;
                }
            }
            else if ("task".Equals(type))
            {
                if (setting.TestMode != TestSetting.MODE_TASK)
                {
                    continue;
                }
            }else if ("questionnaire".Equals(type))
            {
                if (setting.TestMode != TestSetting.MODE_QUESTIONNAIRE)
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "TestMode" + setting.TestMode);
                    continue;
                }
            }

     
            TestSettingObject settingObject = setting.SettingObject;

            //检测客户端
            bool terminalFlag = CheckExamClient(setting, platform, uuid);
            // Rows that need a different terminal are skipped. CheckExamClient has already raised
            // the relevant counter.
            if (!terminalFlag)
            {
                Logger.Log(Logger.LEVEL.INFO, "调试", "不合适的终端，退出！");
                continue;
            }

            // The roster is read again. A missing student is repaired through FixTestStudents, and
            // if that repair returns null, the ts member reads below throw.
            Dictionary<int, TestStudent> cache_students2 = CacheManager.GetCache_TestStudents(arrange_ID);
            TestStudent ts =null;
            // A student found on the roster gets the current uuid recorded as the device when one
            // is posted.
            if (!cache_students2.ContainsKey(userID))
            {
                ts = FixTestStudents(cache_students2, arrange_ID, userID);
            }
            else
            {
                ts = cache_students2[userID];
                if (!String.IsNullOrEmpty(uuid))
                {
                    ts.Device = uuid;
                }
            }

            //TestMode <0代表模拟考试
            if (setting.TestMode >= 0)
            {
                // isInExaming applies to a fixed-time arrangement that starts within maxMinitues
                // and has not ended, counting the student's extra minutes, while the student has
                // not committed. It does not apply to simulated exams.
                if (arrange.IsFreeTimeStart == 0 && arrange.TestBeginTime < DateTime.Now.AddMinutes(maxMinitues) &&
                    DateTime.Now <= arrange.TestEndTime.AddMinutes(ts.AddTime))
                {
                    if (ts.CommitStatus == 0)
                    {
                        isInExaming = true;//有正在进行中的考试
                    }
                }
            }


            //过期不显示
            int totalMitues = arrange.TimeAllocated + arrange.AddTime + ts.AddTime;
            // For fixed-time arrangements the end moves by the student's extra minutes: an end at
            // 10:00 with AddTime 15 becomes 10:15. Free-start arrangements use TestEndTime
            // unchanged.
            DateTime endTime = arrange.TestEndTime;
            if (arrange.IsFreeTimeStart == 0)
            {
                endTime = endTime.AddMinutes(ts.AddTime);
            }
            if (endTime < DateTime.Now)
            {
                continue;
            }

            // Same early-visibility rule as the first pass, using maxMinitues.
            bool IsShowExamBefore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsShowExamBefore"), true);
            if (!IsShowExamBefore)
            {
                if (arrange.TestBeginTime > DateTime.Now.AddMinutes(maxMinitues))
                {
                    continue;
                }
            }

            //TestMode <0代表模拟考试
            if (setting.TestMode >= 0)
            {
                // Examing follows the same time window as isInExaming but ignores the commit
                // status, so a committed student's open exam still sets it.
                if (testArrange.IsFreeTimeStart == 0 && testArrange.TestBeginTime < DateTime.Now.AddMinutes(maxMinitues) && DateTime.Now <= testArrange.TestEndTime.AddMinutes(cache_students[userID].AddTime))
                {
                    ExistFreeStart = true;
                }
            }

            // Automatic collection applies only to uncommitted students.
            if(ts.CommitStatus==0)
            {
                // Simulated exams (negative Status) count as free start. Otherwise the
                // FreeStart_ByTimeSpell setting decides, and collection below happens only when it
                // is false.
                bool isFreeStart = false;
                if (setting.Status < 0)     // 模拟考试默认为是自由进入
                {
                    isFreeStart = true;
                }
                else
                {
                    isFreeStart = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("FreeStart_ByTimeSpell"), false);
                }

                // Only free-start arrangements with a time limit are collected this way.
                // Fixed-time ones end by the clock.
                if (arrange.IsFreeTimeStart == 1 && isFreeStart==false)
                {
                    if (arrange.TimeAllocated > 0)
                    {
                        // The deadline is the student's begin time plus TimeAllocated, the
                        // arrangement's AddTime and the student's AddTime. Begin 9:00 with 60+5+10
                        // minutes gives 10:15, and the paper is collected after that. Students in
                        // status 订正中 or with no begin time are skipped.
                        if ((ts.Status != "订正中") && ts.BeginTime.HasValue && ts.BeginTime.Value.AddMinutes(arrange.TimeAllocated + arrange.AddTime + ts.AddTime) < DateTime.Now)
                        {
                            //强制提交 
                            bool forced = true;
                            Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>CetCurrentExamList", "考试过期，对PaperID:" + arrange.PaperID + "的学员"+ts.StudentUserID+"强制收卷。");
                            // RecyleAnswerSheetCache scores the cached answer sheet. The returned
                            // score is used for the database update below.
                            decimal score = TestController.RecyleAnswerSheetCache(ts, forced);

                            // The roster entry is marked as collected (CommitStatus 3) in the
                            // cache before the database update, so this same pass already shows it
                            // as committed.
                            if (ts.CommitStatus < 1 && forced)
                            {
                                //更新答卷状态                              
                                ts.CommitStatus = 3;            //3代表已收卷
                                ts.Status = "已收卷";
                                String clinetIP = "";
                                if (System.Web.HttpContext.Current != null)
                                {
                                    clinetIP = System.Web.HttpContext.Current.Request.UserHostAddress;
                                }
                                // A negative score is stored as 0. The client IP is recorded when
                                // an HTTP context exists.
                                ExamControlManager.UpdateStudentCommitInfo_Recyle(ts.TestArrangeID, ts.StudentUserID, clinetIP, 3, Convert.ToDouble(score < 0 ? 0 : score), "考试已超时，系统自动回收试卷！");
                            }
                        }                        
                    }
                }
            }
           
            json_data.setAttribute("PaperID", paper_ID);
            json_data.setAttribute("TestArrangeID", arrange_ID);
            json_data.setAttribute("TestMode", setting.TestMode);           //考试模式
            json_data.setAttribute("enableExamSign", settingObject.enableExamSign);
            json_data.setAttribute("exam_token",  token);
            json_data.setAttribute("PaperDisplayType", settingObject.PaperDisplay_Type);       //试卷显示样式
            String testType = String.Empty;

            // Same entry rule as the first pass: full-screen or PC-client-only exams need a
            // non-empty Test_ExamClient in the session.
            bool isEnterExam = true;
            if (settingObject.FullScreen_Value || settingObject.examTerminal == 4)
            {
                Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "settingObject.FullScreen_Value" + settingObject.FullScreen_Value);
                Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "settingObject.examTerminal" + settingObject.examTerminal);
                //Session["Test_ExamClient"] 在登录并成功验证后，设定的一个session
                if (Session["Test_ExamClient"] == null)
                {
                    isEnterExam = false;
                }
                else
                {
                    String examClientName = Session["Test_ExamClient"].ToString();
                    isEnterExam = !String.IsNullOrEmpty(examClientName);
                }
            }

            // Paper name and scores come from the arrangement row in exams. When the row is
            // missing, the exam_list runtime cache entry is removed and the list is queried once
            // more.
            rows_arrange = exams.Select("TestArrangeID=" + arrange_ID);
            if (rows_arrange.Length == 0)
            {
                // Removing exam_list and querying again handles a newly created arrangement that
                // the list did not show yet.
                HttpRuntime.Cache.Remove("exam_list");
                exams = PaperManager.GetALLCurrentExamList();
                rows_arrange = exams.Select("TestArrangeID=" + arrange_ID);
                Logger.Log(Logger.LEVEL.INFO, "paper.aspx", "exam_list缓存不同步，清除缓存重新加载！寻找TestArrangeID:" + arrange_ID + "，rows_arrange.Length:" + rows_arrange.Length);
            }
            // If the row is still missing, only a log line is written, and this arrangement gets
            // no entry in the list.
            if (rows_arrange.Length == 0)
            {                
                Logger.Log(Logger.LEVEL.INFO, "paper.aspx", "exam_list中找不到TestArrangeID:" + arrange_ID + "，rows_arrange.Length:" + rows_arrange.Length);
            }
            else
            {
                DataRow dr_arrange = rows_arrange[0];
                double passingScore = Convert.ToDouble(dr_arrange["passingscore"].ToString());

                json_data.setAttribute("IsEnterExam", isEnterExam);
                json_data.setAttribute("PaperName", dr_arrange["Name"].ToString());
                json_data.setAttribute("TestArrangeName", dr_arrange["TestArrangeName"].ToString());
                json_data.setAttribute("PassingScore", dr_arrange["passingscore"].ToString());
                json_data.setAttribute("TotalScore", dr_arrange["score"].ToString());
                json_data.setAttribute("TestBeginTime", arrange.TestBeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
                json_data.setAttribute("TestEndTime", arrange.TestEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                json_data.setAttribute("TimeAllocated", arrange.TimeAllocated);
                // DB2Value turns a database null into 0, so rows with no extra time send 0.
                json_data.setAttribute("AddTime", Convert.ToInt32(DBUtil.DB2Value(dr_ts["AddTime"], 0)));
                String Status = ts.Status;
                json_data.setAttribute("TimeSpell", ts.TimeSpell);


                // Any CommitStatus of 1 or more, including 2 and 3, is shown as 已交卷 whatever the
                // stored status text is.
                int commitStatus = ts.CommitStatus;
                if (commitStatus >= 1)
                {
                    Status = "已交卷";
                    hasCommittedExam = true;
                }
                json_data.setAttribute("Status", Status);

                //考试次数
                int examTimes = 0;
                double maxScore = 0;
                // Attempts and best score come from the roster entry.
                examTimes = ts.ExamTimes;
                maxScore = ts.MaxScore;

                // An attempt in progress is not counted against the limit. With RepeatCount 3,
                // examTimes 3 and status 考试中, examTimes becomes 2 and one attempt remains.
                if(setting.SettingObject.RepeatCount == examTimes && Status=="考试中")
                {
                    examTimes--;
                }

                int lastRepeatCount = 0;
                // A single-attempt exam stays listed only while uncommitted; afterwards
                // lastRepeatCount stays 0 and the entry is hidden. For more attempts the remainder
                // is RepeatCount - examTimes: 3 and 1 give 2. Zero or less means unlimited (999).
                if (setting.SettingObject.RepeatCount > 0)
                {
                    if (setting.SettingObject.RepeatCount == 1)
                    {
                        if (commitStatus < 1)
                        {
                            lastRepeatCount = 1;
                            Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>GetCurrentExamList", "调试跟踪：单次考试，因为CommitStatus=" + commitStatus + ",认定仍在考试中，认定剩余考试次数为：" + lastRepeatCount);
                        }
                    }else
                    {
                        lastRepeatCount = setting.SettingObject.RepeatCount - examTimes;
                    }
                }else
                {
                    lastRepeatCount =999;
                }

                // The best score is shown only after at least one attempt and once scores are
                // published. Type 2 publishes at once and type 3 after ScorePublish_Date; other
                // types send no maxScore.
                if (examTimes > 0)
                {
                    json_data.setAttribute("examTimes", examTimes);
                    bool flag_publish = false;
                    if (setting.SettingObject.ScorePublish_Type == 2)
                    {
                        flag_publish = true;
                    }
                    else if (setting.SettingObject.ScorePublish_Type == 3)
                    {
                        if (System.DateTime.Now > setting.SettingObject.ScorePublish_Date)
                        {
                            flag_publish = true;
                        }
                    }
                    if (flag_publish)
                        json_data.setAttribute("maxScore", maxScore);
                }
                else
                {
                    json_data.setAttribute("examTimes", 0);
                    json_data.setAttribute("maxScore", 0);
                }

                json_data.setAttribute("ScorePublishType", settingObject.ScorePublish_Type);
                json_data.setAttribute("ScorePublishDate", settingObject.ScorePublish_Date);
                if (Status == "已交卷")
                {
                    Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>GetCurrentExamList调试", String.Format("paperID:{4},status:{0},CommitStatus:{1},RepeatCount:{2},LastRepeatCount:{3}", ts.Status, ts.CommitStatus, setting.SettingObject.RepeatCount, lastRepeatCount, paper_ID));
                }
                json_data.setAttribute("RepeatCount", lastRepeatCount);
                // IsTestPassword tells the client to ask for a password (see CheckExamPassword)
                // when the student row holds a non-empty TestPassword.
                json_data.setAttribute("IsTestPassword", !String.IsNullOrEmpty(DBUtil.DB2Value(dr_ts["TestPassword"], "").ToString()));


                // A negative RegStatus hides the entry on the mobile platform. Other platforms
                // receive the status with RegExam true.
                int para_RegStatus = Convert.ToInt32(DBUtil.DB2Value(dr_ts["RegStatus"], 0));
                if (para_RegStatus < 0)
                {
                    if ("mobile".Equals(platform))
                    {
                        continue;
                    }
              
                    json_data.setAttribute("RegStatus", para_RegStatus);
                    json_data.setAttribute("RegExam", true);
                }

                Logger.Log(Logger.LEVEL.DEBUG, "GetCurrentExamList调试", "准备输出arrangeID:" + arrange.TestArrangeID + ",lastRepeatCount:" + lastRepeatCount);
                // Entries with no remaining attempts are built and then dropped here.
                if (lastRepeatCount > 0)
                {
                    list.Add(json_data);
                    if (ts.CommitStatus >=1)
                    {
                        Logger.Log(Logger.LEVEL.INFO, "GetCurrentExamList调试", "调试RepeatExam状态，输出TestStudent,CommitStatus:" + ts.CommitStatus + ",lastRepeatCount:" + lastRepeatCount + ",examTimes:" + examTimes + ",CommitTime" + (ts.CommitTime == null ? "null" : ts.CommitTime.ToString()));
                    }
                }

                //输出订正标记
                bool needRevisal = true;
                // A revision is offered when the setting allows it, the student has at least one
                // attempt and the best score is below the paper's full score: 85 of 100 gives
                // revisal true, 100 of 100 does not.
                needRevisal = setting.SettingObject.OpenRevise;
                if (needRevisal)
                {
                    
                    if (examTimes > 0)
                    {
                        double fullScore = Convert.ToDouble(dr_arrange["score"]);

                        if (maxScore < fullScore)
                        {
                            needRevisal = true;
                        }
                        else
                        {
                            needRevisal = false;
                        }
                    }
                    else
                    {
                        needRevisal = false;
                    }
                }
               
                if (needRevisal)
                {
                    json_data.setAttribute("revisal", needRevisal);
                    Logger.Log(Logger.LEVEL.INFO, "GetCurrentExamList", "试卷" + paper_ID + "需要订正！");
                }
            }
        }

        

        // The terminal notice is built only when some exams need the PC client or the
        // app-or-client combination.
        String Client_ExamCount_message="";
        if(Client_ExamCount>0)
        {
            Client_ExamCount_message = "您有"+Client_ExamCount+"门考试不在APP终端上考，如有疑问请联系管理员";
        }
        // Counts and flags gathered by both passes go at the top level beside the entry list.
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("beforMinitues", minitues);      //提前x分钟
        // totalCount is the number of listed entries, while examCount is the student's row count
        // before filtering.
        json.setAttribute("totalCount",list.Count); 
        json.setAttribute("app_exam_count", APP_ExamCount);
        json.setAttribute("client_exam_count", Client_ExamCount);
        json.setAttribute("terminalMsg", Client_ExamCount_message);
        json.setAttribute("isInExaming", isInExaming);        
        json.setAttribute("examCount", examCount);
        json.setAttribute("Examing",ExistFreeStart);//是否含有正在进行的考试
        json.setAttribute("tastCount", taskCount);
        json.setAttribute("questionnaireCount", questionnaireCount);
        json.setAttribute("data", list.ToArray());

        JsonObject json_userinfo = new JsonObject();
        json_userinfo.setAttribute("userID", userInfo.UserID);
        // Branch code prefixes are removed from the name and user code before display.
        json_userinfo.setAttribute("userName", USERManager.RemoveBranchCodePrefix(userInfo.Name));
        json_userinfo.setAttribute("trueName", userInfo.ChineseName);
        json_userinfo.setAttribute("userCode", USERManager.RemoveBranchCodePrefix(userInfo.UserCode));

         
        // A position saved earlier in Session Exam_ClientPosition replaces the request's host
        // address.
        String ipAddress =Request.UserHostAddress;
        if(Session["Exam_ClientPosition"] !=  null)
        {
            ipAddress = Convert.ToString(Session["Exam_ClientPosition"]);
        }
        json_userinfo.setAttribute("curPosition",ipAddress);
        json_userinfo.setAttribute("userGroup", GROUPINFOManager.GetGroupNamesByUserID(userInfo.UserID));
        json.setAttribute("userInfo", json_userinfo);
     
        Logger.Log(Logger.LEVEL.DEBUG, "Paper.aspx>GetCurrentExamList调试", "学生的试卷列表：" + json.ToString());
        this.Response.Write(json.ToString());
    }

    /// <summary>
    /// Finds a student in an arrangement roster and repairs a cache miss from the database. The
    /// loaded record gets name and code from the user record and is added to the passed dictionary.
    /// If either lookup gives null the dictionary is left alone and the GetTestStudent result,
    /// possibly null, is returned.
    /// </summary>
    TestStudent FixTestStudents(Dictionary<int, TestStudent> cache_students, int arrangeID, int userID)
    {
        TestStudent ts = null;
        // A cache hit is returned as it is, with no database access.
        if (cache_students.ContainsKey(userID))
        {
            ts = cache_students[userID];

        }
        else
        {
            Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>FixTestStudents", String.Format("arrangeID:{0},userID{1}", arrangeID, userID));
            // Both the roster row and the user must exist before the cache is patched, because the
            // name and code are copied from the user.
            ts = TestPaperStudents.GetTestStudent(arrangeID, userID);
            USERINFO userInfo = Nature.BLL.USERManager.GetUserById(userID);
            // Adding to the passed dictionary also changes the cached roster when the caller
            // passed the cached instance, as both callers here do.
            if (ts != null && userInfo != null)
            {
                ts.UserName = userInfo.Name;
                ts.UserCode = userInfo.UserCode;

                cache_students.Add(userID, ts);
                Logger.Log(Logger.LEVEL.ERROR, "Paper.aspx", "修复TestStudent,疑似缓存不同步，重新加载TestStudent_" + arrangeID + "_" + userID + "");
            } else
            {
                // On failure the value from GetTestStudent is still returned. A non-null student
                // with no user record comes back without being cached.
                Logger.Log(Logger.LEVEL.ERROR, "Paper.aspx>FixTestStudents", "TestStudents修复失败，" + String.Format("arrangeID:{0},userID{1}", arrangeID, userID));
            }

        }
        return ts;
    }
    
    /// <summary>
    /// Decides whether the current terminal may take an exam whose examTerminal value is above 1.
    /// It returns true for any other value. Failed checks for values 2, 4 and 5 raise the
    /// per-request counters reported in GetCurrentExamList.
    /// </summary>
    bool CheckExamClient(TestSetting setting,String platform,String deviceid)
    {
        //只考虑移动客户端和网页端
        String Terminal = "web";
        bool isClient = false;
        // Terminal classes: platform mobile or app gives app; h5 or any other non-empty platform
        // gives web_mobile. With no platform, a session with Test_ExamClient counts as client and
        // one without counts as web_pc.
        if (setting.SettingObject.examTerminal > 1)
        {
            if (!String.IsNullOrEmpty(platform))
            {
                Terminal = "web_mobile";
                if ("mobile".Equals(platform) || "app".Equals(platform))
                {
                    Terminal = "app";
                }
                else if ("h5".Equals(platform))
                {
                    Terminal = "web_mobile";
                }
            }else
            {
                if(Session["Test_ExamClient"] ==null)
                {
                    Terminal = "web_pc";
                }else
                {
                    isClient = true;
                    Terminal = "client";
                }
            }
            // examTerminal 2 accepts only the app terminal, and failures count toward
            // APP_ExamCount.
            if (setting.SettingObject.examTerminal == 2)  //强制Mobilev
            {
                if ("app".Equals(Terminal))
                {
                    return true;
                }
                Logger.Log(Logger.LEVEL.INFO, "CheckExamClient", "当前客户端类型" + Terminal + ",考试PaperID:" + setting.PaperID
                                  + ",要求客户端类型：APP");
                APP_ExamCount++;
                return false;

            }
            else if (setting.SettingObject.examTerminal == 3)  //强制网页端PC
            {
                // examTerminal 3 accepts any request without a platform field, which covers web_pc
                // and the PC client. Its failures raise no counter.
                if (String.IsNullOrEmpty(platform) )//只要不是APP客户端访问
                {
                    return true;
                }
                Logger.Log(Logger.LEVEL.DEBUG, "CheckExamClient", "当前客户端类型" + Terminal + ",考试PaperID:" + setting.PaperID
                                   + ",要求客户端类型：PC网页端web_pc");
                return false;
            }
            else if (setting.SettingObject.examTerminal == 4)  //强制PC全屏客户端
            {
                // examTerminal 4 accepts only a session marked with Test_ExamClient.
                if (isClient)
                {
                    return true;
                }
                Logger.Log(Logger.LEVEL.DEBUG, "CheckExamClient", "当前客户端类型" + Terminal + ",考试PaperID:" + setting.PaperID
                                   + ",要求客户端类型：PC全屏客户端client_pc");
                Client_ExamCount++;
                return false;

            }
            else if (setting.SettingObject.examTerminal == 5)  //强制手机端或PC客户端
            {
                // examTerminal 5 accepts the PC client or the app. Failures raise
                // Client_ExamCount, the same counter as value 4.
                if ("client".Equals(Terminal) || "app".Equals(Terminal))
                {
                    return true;
                }
                Logger.Log(Logger.LEVEL.DEBUG, "CheckExamClient", "当前客户端类型" + Terminal + ",考试PaperID:" + setting.PaperID
                                   + ",要求客户端类型：APP或WinClient");
                Client_ExamCount++;
                return false;

            }
        }
       
        // examTerminal values of 1 or less, or above 5, place no terminal restriction.
        return true;
    }
    /// <summary>
    /// Returns every problem of the session's exam as a flat record with string fields,
    /// previous/next problem IDs and 1-based progress. The problem set and answers are chosen the
    /// same way as in LoadProblems, but the session must already be bound, since this method does
    /// not call SimulateExamLoginV2.
    /// </summary>
    private void LoadAllProblems()
    {
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        //考试节点处理
        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        // Before the start time, the reply is a failure with a message and no problems.
        if (arrange.TestBeginTime > DateTime.Now)
        {
            JsonObject notStartedJson = new JsonObject();
            notStartedJson.setAttribute("success", false);
            notStartedJson.setAttribute("msg", "考试尚未开始!");
            this.Response.Write(notStartedJson.ToString());
            return;
        }      
        Dictionary<int, AnswerCache> cache_answersheet = CacheManager.GetCache_AnswerSheet(paperID, userID);
        Dictionary<int, ProblemCache> cache_problems = null;
         TestSetting setting = CacheManager.GetCache_TestSetting(paperID);
         // TestMode 0 and task mode use the shared paper problems, and other modes use the
         // per-student copy.
         if (setting.TestMode == 0 || setting.TestMode == TestSetting.MODE_TASK)
        {
            cache_problems = CacheManager.GetCache_PaperProblems(paperID);
        }
        else
        {
            cache_problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
        }        

        List<JsonObject> list = new List<JsonObject>();
        List<int> problemIDs = CacheManager.GetCache_ProblemOrder(arrangeID, userID);
        // pre_pid and next_pid carry values across iterations. For order [5,9,3], index 1 gets
        // previous 5 and next 3. The first problem keeps previous 0.
        int cur_progress = 0;
        int pre_pid = 0;
        int next_pid = 0;
        for (int i = 0; i < problemIDs.Count; i++)
        {
            //Increase performance: 从Cache获取试题时直接关联了分类信息。
            int pro_id = problemIDs[i];
            cur_progress = i;
            // A next ID is assigned only when a later problem exists.
            if (cur_progress < problemIDs.Count - 1)
            {
                next_pid = problemIDs[cur_progress + 1];
            }
            // A previous ID is assigned only after the first problem.
            if (cur_progress > 0)
            {
                pre_pid = problemIDs[cur_progress - 1];
            }
            // Every ordered ID must exist in the problem cache, or the indexer throws.
            ProblemCache pro = cache_problems[pro_id];
            AnswerCache answer = null;
            if(cache_answersheet.ContainsKey(pro_id))
            {
                answer = cache_answersheet[pro_id];
            } else
            {
                answer = new AnswerCache();
                answer.Type = pro.Type;
            }
            //x:如果是组合题目，程序会从父题目中取得主题，子题目取得个项Main.
            String main = string.Empty;
            JsonArray options = new JsonArray();
            String dfChoices = pro.PartitionExt.Definechoices;
            // Same option precedence as LoadProblems: Definechoices, then the group parent's Subs,
            // then the problem's own Subs.
            if (!string.IsNullOrEmpty(dfChoices))
            {
                foreach (String choice in dfChoices.Split(','))
                {
                    options.Add((String)choice);
                }
            } else if (pro.GroupID > 0)
            {
                foreach (String subMain in pro.Subs)
                {
                    options.Add(subMain);
                }

                // Group parents live under the negated group ID, as in LoadProblems.
                ProblemCache groupPro = cache_problems[pro.GroupID * -1];           
                main = groupPro.Main;
                if (groupPro.Subs.Count > 0)
                {
                    options = new JsonArray();
                    foreach (String subMain in groupPro.Subs)
                    {
                        options.Add(subMain);
                    }
                }
                String[] groupHierarchys = groupPro.GroupHierarchy.Split(',');
                int index = 1;
                for (int j = 0; j < groupHierarchys.Length; j++)
                {
                    if (groupHierarchys[j].Equals(pro.ProblemID.ToString()))
                    {
                        index = j;
                        break;
                    }
                }
                
            } else
            {
                foreach (String subMain in pro.Subs)
                {
                    options.Add(subMain);
                }
            }


            // Each record repeats success true, because it carries the fields of a single-problem
            // reply.
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);

            json.setAttribute("problemScore", pro.Mark.ToString());
            json.setAttribute("problemHelp", pro.PartitionExt.Help);
            json.setAttribute("problemType", pro.PartitionName);
            json.setAttribute("groupMain", main);
            json.setAttribute("limitTime", pro.LimitedTime);//题目限时
            json.setAttribute("Numsel", pro.PartitionExt.Numsel);//题目Numsel
            json.setAttribute("usedTime", answer.Timespend);
            // Options and answer subs go out as JSON text strings, not as nested arrays.
            json.setAttribute("subs", options.ToString());
            String main_answer = String.Empty;
            String subs_answer = String.Empty;

            // The stored Value is preferred, with ValueText as the fallback.
            String answerMain = answer.Value;
            String answerMain2 = answer.ValueText;
            if (String.IsNullOrEmpty(answerMain))
            {
                main_answer = answerMain2;
            } else
            {
                main_answer = answerMain; 
            }
            JsonArray answer_subs = new JsonArray();
            // Only fill-blank answers produce answerSubs, taken from the child elements of the
            // SUBS XML.
            if (answer.Type == (int)QuestionType.FillBlank && !String.IsNullOrEmpty(answer.ValueText))
            {
                
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(answer.ValueText);
                XmlNode rootNode = doc.SelectSingleNode("SUBS");
                foreach (XmlElement element in rootNode.ChildNodes)
                {
                    answer_subs.Add(element.InnerText);
                }
            }
            int blankCount = 0;
            
           
            // blankCount is the problem's key count for fill-blank answers and 0 otherwise.
            if (answer.Type == (int)QuestionType.FillBlank)
            {
                blankCount = pro.Keys.Count;
            }
            json.setAttribute("answerMain", main_answer);
            json.setAttribute("answerSubs", answer_subs.ToString());
            json.setAttribute("blankCount", blankCount.ToString());
            json.setAttribute("marked", answer.Marked.ToString());

            // IDs and progress are sent as strings, with progress counted from 1.
            json.setAttribute("preProblemID", pre_pid.ToString());
            json.setAttribute("nextProblemID", next_pid.ToString());
            json.setAttribute("pID", pro_id.ToString());
            json.setAttribute("basicType", pro.Type.ToString());   //用于区分客观题和主观题
            json.setAttribute("curProgress", (cur_progress + 1).ToString());

            json.setAttribute("problemMain", pro.Main);

            list.Add(json);

        }

        JsonObject resJson = new JsonObject();
        resJson.setAttribute("success", true);
        resJson.setAttribute("data", list.ToArray());
        this.Response.Write(resJson.ToString());
    }

    /// <summary>
    /// Replies with the number of unanswered problems: the length of the student's problem order
    /// minus the answer-sheet entries that hold a Value or ValueText. With 50 problems and 42
    /// answered the reply is count:8.
    /// </summary>
    private void GetUnDoneProblemsCount()
    {
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        Dictionary<int, AnswerCache> cache_answersheet = CacheManager.GetCache_AnswerSheet(paperID, userID);
        int doneCount = 0;
        foreach (AnswerCache answer in cache_answersheet.Values)
        {
            // An entry counts as done when either field is non-empty, so a fill-blank answer with
            // only some blanks filled counts as done here.
            if (!string.IsNullOrEmpty(answer.Value) || !string.IsNullOrEmpty(answer.ValueText))
            {
                doneCount++;
            }
        }
        // The total comes from the problem order, not from the answer sheet, so problems never
        // opened are still counted.
        int totalCount = CacheManager.GetCache_ProblemOrder(arrangeID, userID).Count;
        this.Response.Write("{success:true,count:"+(totalCount-doneCount)+"}");
    }

    /// <summary>
    /// Coordinates one-time paper initialization per arrangement and then lets the student in. The
    /// Application keys TestAlreadyInit_ and TestAlreadyInitStart_ and the runtime-cache key
    /// InitTest_Progress_ are read here. Without the flag, initialization starts and the reply is
    /// success false. With the flag false, progress is reported and a stalled run is restarted.
    /// With it true, committed students are refused and others are logged in if their last login is
    /// older than 20 seconds.
    /// </summary>
    private void CreateTest()
    {
        //参考2.5，添加了初始化完成的判断，如果已经开始考试不在初始化。
        Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>CreateTest", "1初始化考试");
        // IDs come from the session, which the login steps or RepeatExam must have filled.
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        //包含重考时候的初始化问题。
        Session["curIndex"] = 0;
        BLLUtil.CurrentContext = HttpContext.Current;

        // The arrangement's roster size is reported as the total while initialization is in
        // progress.
        Dictionary<int, TestStudent> cache_students = CacheManager.GetCache_TestStudents(arrangeID);
        Session["totalCount"] = cache_students.Count;

        bool isInit = false;
        int totalCount = Convert.ToInt32(Session["totalCount"]);
        // read in the progress reply is the finished count stored under InitTest_Progress_ plus
        // the arrangement ID, or 0 when absent.
        object progress_obj = HttpRuntime.Cache.Get("InitTest_Progress_" + arrangeID);
        int finishCount = 0;
        if (progress_obj != null)
        {
            finishCount = Convert.ToInt32(HttpRuntime.Cache.Get("InitTest_Progress_" + arrangeID));
        }

        // The flag's presence means initialization has been started for this arrangement. Its
        // value says whether it finished.
        if (Application["TestAlreadyInit_" + arrangeID] != null)
        {
            Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>CreateTest", "2初始化考试");
            isInit = Convert.ToBoolean(Application["TestAlreadyInit_" + arrangeID]);
            // The start time is cast without a check, so the flag must always be paired with
            // TestAlreadyInitStart_.
            DateTime TestAlreadyInitStart = (DateTime)Application["TestAlreadyInitStart_" + arrangeID];
            TimeSpan span = DateTime.Now - TestAlreadyInitStart;
            // Clearing Test_CurUserIndexs and Test_CurIndex resets per-session navigation before
            // the student enters.
            if (isInit)
            {
                Logger.Log(Logger.LEVEL.INFO, "DEBUG", "初始化完成,不需要等待！");
                Session["Test_CurUserIndexs"] = null;
                Session["Test_CurIndex"] = null;
                Dictionary<int, TestStudent> cache_ts = CacheManager.GetCache_TestStudents(arrangeID);
                TestStudent ts = cache_ts[userID];
                // A student whose CommitStatus is above 0 is told the exam is over and is not
                // logged in again.
                if (ts.CommitStatus > 0)
                {
                    Response.Write("{success:false,msg:\"你的考试已经结束！\"}");
                    return;
                }
            } else
            {
                // A run marked as unfinished for more than 180 seconds is started again from this
                // request.
                if (span.TotalSeconds > 180)
                {
                    Logger.Log(Logger.LEVEL.INFO, "Paper.aspx>CreateTest", "预期超时，重新触发初始化....");
                    InitializePaper( arrangeID, paperID);
                }
                Logger.Log(Logger.LEVEL.INFO, "DEBUG", "初始化中....！");
                // While waiting, the reply reports progress as total and read. For example, 120
                // students with 80 done gives {success:false,total:120,read:80}.
                Response.Write("{success:" + isInit.ToString().ToLower() + ",total:" + totalCount.ToString() + ",read:" + finishCount.ToString() + "}");
                return;
            }

            // Only the ready path reaches this point, since the waiting path returned above.
            if (isInit)
            {
                //解决以下问题：少量考生在入场提示后登录成功，但是无法进入考试
                int Test_LoginTime = 999;
                if (Session["Test_LoginTime"] != null)
                {
                    DateTime loginTime = (DateTime)Session["Test_LoginTime"];
                    TimeSpan sinceLogin = DateTime.Now - loginTime;
                    Test_LoginTime = Convert.ToInt32(sinceLogin.TotalSeconds);
                }
                // A login that is missing or more than 20 seconds old triggers
                // TestController.LoginTest. A missing login time counts as 999 seconds, so a
                // session cleared by RepeatExam always logs in here.
                if (Test_LoginTime > 20)
                {
                    String curIP = Request.UserHostAddress;
                    if (Session["Exam_ClientPosition"] != null)
                    {
                        curIP = Convert.ToString(Session["Exam_ClientPosition"]);
                    }
                    // The saved client position, when present, is used in place of the request
                    // address for both position arguments.
                    TestController.LoginTest(paperID, arrangeID, userID, curIP, curIP, string.Empty);

                    Session["Test_LoginTime"] = DateTime.Now;//将登录时间转换为考试时间
                }                
            }
        }
        else
        {                      
                // The first caller for an arrangement starts initialization and gets success
                // false. The client keeps calling and receives progress until the flag becomes
                // true.
                InitializePaper(arrangeID, paperID);                          
        }

        // The progress counter is reset to 0 for the next run. Both the first-start path and the
        // ready path reach this line.
        HttpRuntime.Cache.Insert("InitTest_Progress_" + arrangeID, 0);
        Response.Write("{success:" + isInit.ToString().ToLower() + "}");
    }

    /// <summary>
    /// Runs TestController.InitTest and logs any exception's stack trace instead of rethrowing, so
    /// the caller's reply is still written.
    /// </summary>
    private void InitializePaper(int arrangeID,int paperID)
    {
        try
        {
            TestController.InitTest( paperID, arrangeID);     
        }catch(Exception e)
        {
            Logger.Log(Logger.LEVEL.ERROR, "初始化", e.StackTrace);
        }
    }
    /// <summary>
    /// Starts the student's timed exam after the session checks pass. It refuses before the start
    /// time and while an unanswered re-login, illegal-position or archive-summary message is
    /// pending. Revision mode only refreshes Test_LastTime. Otherwise Test_LastTime is set and
    /// TestController.BeginExam is called.
    /// </summary>
    private void BeginExam()
    {
        String exam_token = Request["exam_token"];

        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        // Before the start time the reply is the library's false constant.
        if (arrange.TestBeginTime > DateTime.Now ) 
        {
            this.Response.Write(JsonUtil.JSONFALSE);
            return;
        }

        //解决回看及越权访问问题
        if (Session["Exam_Mode"] != null)
        {
            
            // In revision mode the timer is only refreshed and the exam is not started again.
            String examMode = Session["Exam_Mode"].ToString();
            //复查时无需check
            if ("revisal".Equals(examMode))
            {
                Session["Test_LastTime"] = DateTime.Now;
                JsonObject json = new JsonObject();
                json.setAttribute("success", true);
                this.Response.Write(json.ToString());
                return;
            }
        }
       
        // Only this student's messages in the arrangement's message list are checked, and the
        // first blocking one returns at once.
        List<ExamMessage> event_list = CacheManager.GetCache_ExamMessage(arrangeID);
        foreach (ExamMessage e_m in event_list)
        {
            if (e_m.StudentUserID == userID)
            {
                // A re-login request blocks the start only while it has no admin answer in
                // ResponseExt.
                if ((e_m.Type == ExamLog.EnumType.AgainLogin.ToString()) && e_m.Response ==0) 
                {                   
                    if(string.IsNullOrEmpty(e_m.ResponseExt))
                    {
                        this.Response.Write(JsonUtil.JSONFALSE);
                        return;
                    }
                }

                // An unanswered illegal-position message blocks the start whatever ResponseExt
                // holds.
                if ((e_m.Type == ExamLog.EnumType.IllegalPosition.ToString()) && e_m.Response == 0)
                {

                    if (e_m.Response == 0)
                    {
                        this.Response.Write(JsonUtil.JSONFALSE);
                        return;
                    }
                }
                // An unanswered archive-summary message also blocks the start.
                if ((e_m.Type == ExamLog.EnumType.ArchiveSummary.ToString()) && e_m.Response == 0)
                {

                    if (e_m.Response == 0)
                    {
                        this.Response.Write(JsonUtil.JSONFALSE);
                        return;
                    }
                }
            }
            
        }

        
        JsonObject resultJson = new JsonObject();
        if (arrange.TestBeginTime > DateTime.Now.AddSeconds(5.0))//有些客户端时间不准确，设置一个误差
        {
            Logger.Log(Logger.LEVEL.ERROR, "Paper.aspx->BeginExam", "时间未到，禁止开始考试。");
            this.Response.Write(JsonUtil.JSONTRUE);
            return;
        }
        // Test_LastTime is stamped before TestController.BeginExam runs.
        Session["Test_LastTime"] = DateTime.Now;
        TestController.BeginExam(arrangeID, userID);
        resultJson.setAttribute("success", true);
        this.Response.Write(resultJson.ToString());
    }

    /// <summary>
    /// Checks whether the bound student may enter. It looks at this student's unanswered re-login
    /// and illegal-position messages and at whether the paper is already committed. It returns
    /// success, an HTML list of reasons and the server time. Approvals found here are marked as
    /// received in the cache and the database.
    /// </summary>
    private JsonObject GetValidTestInfo()
    {
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        String errmsg = "";

        List<ExamMessage> event_list = CacheManager.GetCache_ExamMessage(arrangeID);
        // success is 1 (allowed) unless a message or a commit sets it otherwise. Only the value 1
        // becomes true in the returned JSON.
        int success = 1;
        string position = string.Empty;

        // Messages are handled in list order, and a later one can overwrite the success and text
        // set by an earlier one.
        foreach (ExamMessage e_m in event_list)
        {
            if (e_m.StudentUserID == userID)
            {
                if (e_m.Response == 0)
                {
                    // The type is compared with the literal names AgainLogin and IllegalPosition.
                    if (e_m.Type=="AgainLogin")
                    {
                        // No admin answer yet: two list items are added and entry is refused while
                        // waiting.
                        if (string.IsNullOrEmpty(e_m.ResponseExt))
                        {
                            errmsg += "<LI>" + e_m.Message + "</LI>";
                            errmsg += "<LI>请等待管理员批准才能进入考试</LI>";
                            success = 0;
                            Logger.Log(Logger.LEVEL.INFO, "exam-before.ashx.GetValidTestInfo", "msg.Response:" + e_m.Response + ",msg.ResponseExt：" + e_m.ResponseExt);
                        }
                        else
                        {

                            // ResponseExt holds the admin's decision as an integer, and 1 means
                            // approved. Other values, such as 0, refuse entry. A non-numeric value
                            // throws in Convert.ToInt32.
                            success = Convert.ToInt32(e_m.ResponseExt);
                            errmsg += "<LI>" + e_m.Message + "</LI>";
                            // On approval the text is replaced, not appended. The message is
                            // marked as answered so that later calls stop showing it.
                            if (success == 1)
                            {
                                errmsg = "<li>管理员已经批准了你的登录请求！</li>";
                                e_m.Response = 1;
                                ExamControlManager.UpdateExamMessageRecieved(e_m.EventID, e_m.StudentUserID, e_m.Type);
                            }
                            else
                            {
                                errmsg = "<li>管理员已经<b>拒绝</b>了你的登录请求！</li>";
                            }
                        }
                    }
                    // Illegal-position messages follow the same waiting, approval and rejection
                    // rules as re-login messages.
                    if (e_m.Type == "IllegalPosition")
                    {
                        if (string.IsNullOrEmpty(e_m.ResponseExt))
                        {
                            errmsg += "<LI>" + e_m.Message + "</LI>";
                            errmsg += "<LI>请等待管理员批准才能进入考试</LI>";
                            success = 0;
                        }
                        else
                        {

                            success = Convert.ToInt32(e_m.ResponseExt);
                            errmsg += "<LI>" + e_m.Message + "</LI>";
                            if (success == 1)
                            {
                                errmsg = "<li>管理员已经批准了你的登录请求！</li>";
                                e_m.Response = 1;
                                ExamControlManager.UpdateExamMessageRecieved(e_m.EventID, e_m.StudentUserID, e_m.Type);
                            }
                            else
                            {
                                errmsg = "<li>管理员已经<b>拒绝</b>了你的登录请求！</li>";
                            }
                        }
                    }
                }
            }
        }

        // A student missing from the cached roster causes the whole roster to be dropped so the
        // next read reloads it from storage.
        Dictionary<int, TestStudent> dic_students = CacheManager.GetCache_TestStudents(arrangeID);

        if (!dic_students.ContainsKey(userID))
        {
            CacheManager.Remove_TestStudents(arrangeID);

        }

        // The indexer throws if the student is still missing after the reload.
        TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[userID];

        // A committed paper overrides every message outcome and replaces the text with the
        // finished notice.
        if (ts.CommitStatus > 0)
        {
            success = 0;
            errmsg = "您的考试已经结束，请关闭页面，离开考场！";
        }

        DateTime cur_Time = DateTime.Now;
        // curTime is a comma-separated year, month, day, hour, minute, second list with no zero
        // padding, meant for building a date in the client.
        string str_format = String.Format("{0},{1},{2},{3},{4},{5}", cur_Time.Year, cur_Time.Month, cur_Time.Day, cur_Time.Hour, cur_Time.Minute, cur_Time.Second);

        JsonObject json = new JsonObject();
        json.setAttribute("success", (success == 1) ? true : false);

        // currentTime uses the unpadded yyyy-M-d H:m:s pattern, unlike the padded format used
        // elsewhere in this page.
        json.setAttribute("currentTime", cur_Time.ToString("yyyy-M-d H:m:s"));
        json.setAttribute("curTime", str_format);
        json.setAttribute("errMsg", errmsg);

        return json;
        
    }
    
    /// <summary>
    /// Lists every problem in the student's order with its text, mark flag and the student's answer
    /// as display HTML, for the review before submitting. Problems with no answer-sheet entry get
    /// an empty answer and mark false.
    /// </summary>
    private void CheckAnswer()
    {
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);

        Dictionary<int, AnswerCache> cache_answersheet = CacheManager.GetCache_AnswerSheet(paperID, userID);
        Dictionary<int, ProblemCache> cache_problems = null;
        TestSetting setting = CacheManager.GetCache_TestSetting(paperID);
        // Same problem-set choice as LoadProblems: shared for TestMode 0 and task mode,
        // per-student otherwise.
        if (setting.TestMode == 0 || setting.TestMode == TestSetting.MODE_TASK)
        {
            cache_problems = CacheManager.GetCache_PaperProblems(paperID);
        }
        else
        {
            cache_problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
        }
        List<JsonObject> list = new List<JsonObject>();
        List<int> problemIDs = CacheManager.GetCache_ProblemOrder(arrangeID, userID);
       
        for (int i = 0; i < problemIDs.Count; i++)
        {
            //Increase performance: 从Cache获取试题时直接关联了分类信息。
            int pro_id = problemIDs[i];
            // answer stays null for problems the student never touched, and the answer block below
            // is skipped.
            AnswerCache answer =null;
            if(cache_answersheet.ContainsKey(pro_id))
            {
                answer = cache_answersheet[pro_id];
            }
            // The problem must be in the cache, or the indexer throws.
            ProblemCache pro = cache_problems[pro_id];            

            JsonObject json = new JsonObject();
            json.setAttribute("problemID", pro.ProblemID.ToString());
            json.setAttribute("basicType",pro.Type);//检验答案也即批阅试卷需要先根据试题类型

            // The partition name is put in front of the problem text as a bold paragraph.
            String problemMain = "<p style='font-weight:700;'>" + pro.PartitionName + "</p>" + pro.Main;
            json.setAttribute("problemMain", problemMain);
            // Marked is converted with Convert.ToBoolean, so a non-zero stored mark shows as true.
            bool marked = false;
            if(answer != null)
            {
                marked = Convert.ToBoolean(answer.Marked);
            }
            json.setAttribute("mark", marked);

            String userAnswer = string.Empty;
            if (answer != null)
            {
                // Choice and true/false answers show the raw stored Value.
                if (answer.Type == (int)QuestionType.MultipleChoice || answer.Type == (int)QuestionType.MultipleCorrection || answer.Type==(int)QuestionType.TrueOrFalse)
                {
                    userAnswer = answer.Value;
                }
                else if (answer.Type == (int)QuestionType.FillBlank && !string.IsNullOrEmpty(answer.ValueText))
                {
                    // Each blank's text is followed by <br/>, so two blanks x and y show as
                    // x<br/>y<br/>.
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(answer.ValueText);
                    XmlNode rootNode = doc.SelectSingleNode("SUBS");
                    foreach (XmlElement element in rootNode.ChildNodes)
                    {
                        userAnswer = userAnswer + element.InnerText + "<br/>";
                    }
                }
                else if (answer.Type ==(int)QuestionType.ImageOption)
                {
                    // For image-option answers the first comma-separated field decides the label:
                    // "1,a,b" shows as 正确,a,b and "0,a,b" as 错误,a,b. The rest of the text is kept
                    // from its leading comma.
                    try
                    {
                        // A non-numeric first field or a null ValueText throws, and the catch
                        // shows the whole text after 错误.
                        if (Convert.ToInt32(answer.ValueText.Split(',')[0]) > 0)
                        {
                            userAnswer =  "正确" + answer.ValueText.Substring(answer.ValueText.Split(',')[0].Length);
                        }
                        else
                        {
                            userAnswer = "错误" + answer.ValueText.Substring(answer.ValueText.Split(',')[0].Length);
                        }

                    }
                    catch
                    {
                        userAnswer = "错误 " + answer.ValueText;
                    }
                }
                else
                {
                    // Other types show ValueText as it stands.
                    userAnswer = answer.ValueText;
                }
                // An answer-sheet entry with both fields empty gets 未做 appended.
                if (String.IsNullOrEmpty(answer.Value) && String.IsNullOrEmpty(answer.ValueText))
                {
                    userAnswer = userAnswer + "未做";
                }
            }
            json.setAttribute("userAnswer", userAnswer);
            list.Add(json);
        }

        JsonObject resJson = new JsonObject();
        resJson.setAttribute("success", true);
        resJson.setAttribute("data", list.ToArray());
        this.Response.Write(resJson.ToString());
    }

    /// <summary>
    /// Builds the problem navigation list with the mark flag and done state of each problem. In
    /// revision mode only the problems in the revision list are included, but each keeps its
    /// position from the full order.
    /// </summary>
    private void SwitchProblemList()
    {
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);

        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        if (arrange.TestBeginTime > DateTime.Now) 
        {
            JsonObject notStartedJson = new JsonObject();
            notStartedJson.setAttribute("success", false);
            notStartedJson.setAttribute("msg", "考试尚未开始!");
            this.Response.Write(notStartedJson.ToString());
            return;
        }
       
        Dictionary<int, AnswerCache> cache_answersheet = CacheManager.GetCache_AnswerSheet(paperID, userID);
        List<JsonObject> list = new List<JsonObject>();
        List<int> problemIDs = CacheManager.GetCache_ProblemOrder(arrangeID, userID);

        Dictionary<int, ProblemCache> cache_problems = null;
        TestSetting setting = CacheManager.GetCache_TestSetting(paperID);
        if (setting.TestMode == 0 || setting.TestMode == TestSetting.MODE_TASK)
        {
            cache_problems = CacheManager.GetCache_PaperProblems(paperID);
        }
        else
        {
            cache_problems = CacheManager.GetCache_StudentPaperProblems(paperID, userID);
        }

        // Exam_Mode is read from the session; an absent value means the normal exam.
        String mode = string.Empty;
        if (Session["Exam_Mode"] != null)
        {
            mode = Session["Exam_Mode"].ToString();
        }
        
        List<int> pendingList = new List<int>();
        // Revision mode takes the IDs from GetCache_ProblemRevisal for this arrangement and user.
        if ("revisal".Equals(mode))
        {
            List<int> Cache_ProblemRevisal = CacheManager.GetCache_ProblemRevisal(arrangeID, userID);
            pendingList = Cache_ProblemRevisal;
        }else
        {
            pendingList = problemIDs;
        }

        // The loop runs over the pending list, while positions come from the full problem order.
        for (int i = 0; i < pendingList.Count; i++)
        {
            AnswerCache answer = null;
            JsonObject json = new JsonObject();
            int pro_id = pendingList[i];
            int mark = 0;//0代表没有标记
            bool isDone = false;
            if (cache_answersheet.ContainsKey(pro_id))
            {
                answer = cache_answersheet[pro_id];
            }
           
            
            json.setAttribute("problemID", pro_id);
            
            // IndexOf plus one gives the 1-based position in the full order. An ID missing from
            // the order is sent as 0.
            int index = problemIDs.IndexOf(pro_id);

            json.setAttribute("index", index +1);
            if (answer != null)
            {
                // The problem type is looked up only for problems with an answer entry. Those
                // problems must exist in the problem cache.
                mark = Convert.ToInt32(answer.Marked);
                //判断作答状态
                isDone =( !string.IsNullOrEmpty(answer.Value) || !String.IsNullOrEmpty(answer.ValueText)) ;
                ProblemCache cache_problem = cache_problems[pro_id];
                // A fill-blank answer counts as done only when every SUBS child has text. One
                // empty blank makes isDone false.
                if(cache_problem.Type==(int)QuestionType.FillBlank)
                {
                    XmlDocument doc = new XmlDocument();
                    if (!string.IsNullOrEmpty(answer.ValueText))
                    {
                        doc.LoadXml(answer.ValueText);
                        XmlNode rootNode = doc.SelectSingleNode("SUBS");
                        foreach (XmlElement element in rootNode.ChildNodes)
                        {
                            String value = element.InnerText;
                            if (string.IsNullOrEmpty(value))
                            {
                                isDone = false;
                                break;
                            }
                        }
                    }
                }                
            }
                        
            json.setAttribute("mark", mark);
            json.setAttribute("isDone", isDone);
            list.Add(json);
        }

        JsonObject resJson = new JsonObject();
        resJson.setAttribute("success", true);
        resJson.setAttribute("data", list.ToArray());
        this.Response.Write(resJson.ToString());

        
    }

    /// <summary>
    /// Lists this student's exam messages that have already been delivered (Response 1) as notice
    /// history with dates. Only extend-time, add-time, message, pause and resume types are listed;
    /// other types are left out.
    /// </summary>
    private void GetNoticeList()
    {
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);

        List<JsonObject> list = new List<JsonObject>();
        // Messages come from the cached list for the session's arrangement and are filtered to
        // this user.
        List<ExamMessage> event_list = CacheManager.GetCache_ExamMessage(arrangeID);
        foreach (ExamMessage e_m in event_list)
        {
            String notice = string.Empty;
            bool isLogged = true;
            // Only messages already delivered by GetNotice or marked elsewhere appear in the
            // history.
            if (e_m.Response == 1 && e_m.StudentUserID == userID)
            {
                JsonObject json = new JsonObject();
                
                // Extend and add notices use Message as a number of minutes in the text.
                if (e_m.Type.Equals(ExamLog.EnumType.EXTEND_TIME.ToString()))//指令3
                {
                    notice = notice + "延长考试时间" + e_m.Message + "分钟<br>";
                    e_m.Response = 1;
                    json.setAttribute("content", notice);
                    json.setAttribute("date", e_m.EventTime.ToString());
                }
                else if (e_m.Type.Equals(ExamLog.EnumType.ADD_TIME.ToString()))//指令2
                {
                    notice = notice + "考试管理员给你增加了" + e_m.Message + "分钟答题时间<br>";
                    json.setAttribute("content", notice);
                    json.setAttribute("date", e_m.EventTime.ToString());
                }
                else if (e_m.Type.Equals(ExamLog.EnumType.MESSAGE.ToString()))//指令8
                {
                    json.setAttribute("content", e_m.Message.ToString() );
                    json.setAttribute("date", e_m.EventTime.ToString());
                }
                else if(e_m.Type.Equals(ExamLog.EnumType.PAUSE.ToString()))//暂停考试
                {
                     notice += "监考老师暂停了考试<br>";
                     json.setAttribute("content", notice);
                     json.setAttribute("date", e_m.EventTime.ToString());
                }
                else if(e_m.Type.Equals(ExamLog.EnumType.RESUME.ToString()))//恢复考试
                {
                    string returnMin = string.Empty;
                    // Resume's Message holds the paused minutes. 0 is shown as 不足1, and a
                    // non-numeric value throws.
                    if(System.Convert.ToInt32(e_m.Message)==0)
                    {
                        returnMin="不足1";
                    }else{
                        returnMin=e_m.Message;
                    }
                     notice += "监考老师恢复了考试，本次考试暂停" + returnMin + "分钟<br>";
                     json.setAttribute("content", notice);
                     json.setAttribute("date", e_m.EventTime.ToString());
                }
                else
                {
                    // Types with no text here are left out of the list.
                    isLogged = false;
                }
                if (isLogged)
                {
                    list.Add(json);
                }
            }
        }
        
        JsonObject resJson = new JsonObject();
        resJson.setAttribute("success", true);
        resJson.setAttribute("data", list.ToArray());
        this.Response.Write(resJson.ToString());
    }

    /// <summary>
    /// Polling endpoint during the exam. It delivers new messages, extra seconds, pause/resume and
    /// forced-submit flags, the remaining and elapsed time for the arrangement's timing model, and
    /// whether this session is still the user's only login. It also starts the exam on the server
    /// once the start time has passed and no begin time is recorded.
    /// </summary>
    private void GetNotice()
    {
        //验证机制，防止交了卷的人还收到消息框

        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        // A posted device id is recorded on the roster entry after the messages are handled.
        String deviceID = Request.Form["deviceid"];
        
        String notice = string.Empty;
        // Forced submit is raised on every poll while the message stays unanswered, since its
        // Response is not changed here.
        bool forceSubmit = false;

        List<ExamMessage> event_list = CacheManager.GetCache_ExamMessage(arrangeID);
        String Process_list = string.Empty;
        Int32 addTime = 0;
        int msgCount = 0;

        // Pause and resume state is kept in two session flags so it survives across polls after
        // the messages themselves have been answered.
        bool pauseTest = false;
        bool ResumeTest = false;
        string Prfix = string.Empty;
        // Exam_Mode from the session; revision mode clears the results later.
        if (Session["Exam_Mode"] != null)
        {
            Prfix = Session["Exam_Mode"].ToString();
        }
        // Every message of the arrangement is examined, and those for other students are passed
        // over by the user checks.
        foreach (ExamMessage e_m in event_list)
        {
            // Only unanswered messages for this student produce new notices or time.
            if (e_m.Response == 0 && e_m.StudentUserID == userID)
            {
                // FORCE_SUBMIT sets the flag, and READ_PAPER produces no output.
                if (e_m.Type.Equals(ExamLog.EnumType.FORCE_SUBMIT.ToString()))//指令7
                {
                    forceSubmit = true;
                }
                else if (e_m.Type.Equals(ExamLog.EnumType.READ_PAPER.ToString()))//指令1
                {
                }
                else if (e_m.Type.Equals(ExamLog.EnumType.EXTEND_TIME.ToString()))//指令3
                {
                    // Extra time arrives in minutes and is returned in seconds. An extend of 5
                    // plus an add of 10 gives addTime 900.
                    addTime += Convert.ToInt32(e_m.Message) * 60;
                    e_m.Response = 1;
                    Process_list += e_m.EventID + ",";
                }
                else if (e_m.Type.Equals(ExamLog.EnumType.ADD_TIME.ToString()))//指令2
                {
                    e_m.Response = 1;
                    Process_list += e_m.EventID + ",";
                    addTime += Convert.ToInt32(e_m.Message) * 60;
                }
                else if (e_m.Type.Equals(ExamLog.EnumType.MESSAGE.ToString()))//指令8
                {
                    // Text messages are joined with <br>, and each one is marked answered and
                    // queued for the database update.
                    notice = notice + "" + e_m.Message + "<br>";
                    e_m.Response = 1;
                    Process_list += e_m.EventID + ",";
                }
                else if(e_m.Type.Equals(ExamLog.EnumType.PAUSE.ToString()))//暂停考试
                {
                    // Pause is marked answered in the cache only, since it is not added to
                    // Process_list.
                    e_m.Response = 1;
                    pauseTest=true;
                    Session["ispause_msg_Response"]="1";
                    Session["RestoreTest_msg_Response"]="0";
                }
                else if(e_m.Type.Equals(ExamLog.EnumType.RESUME.ToString()))//恢复考试
                {
                    // Resume adds a notice, is queued for the database, and flips the session
                    // flags so resume wins on later polls.
                    notice +="注意！监考老师已经恢复了考试<br>";
                    e_m.Response = 1;
                    Process_list += e_m.EventID + ",";
                    ResumeTest=true;
                    Session["RestoreTest_msg_Response"]="1";
                    Session["ispause_msg_Response"]="0";
                }
            }
            // For each of this student's messages the session flags are reapplied, so the flag
            // state wins over what the loop set. Missing keys make ToString throw, and the empty
            // catch ignores that.
            if (e_m.StudentUserID == userID)
            {
                #region 表示解决后台强退前台继续答题状态去掉弹窗
                try
                {
                    // A stored pause flag of 1 forces pauseTest true and resume false.
                    if(Session["ispause_msg_Response"].ToString()=="1")
                    {
                        ResumeTest = false;
                        pauseTest=true;
                    }
                }catch
                {
                }

                try
                {
                    // This check runs second, so a resume flag of 1 overrides the pause result.
                    if(Session["RestoreTest_msg_Response"].ToString()=="1")
                    {
                        pauseTest = false;
                        ResumeTest=true;
                    }
                }catch
                {
                }
                #endregion
            }
            // msgCount counts this student's answered messages other than re-login, including
            // those marked answered earlier in this same loop.
            if (e_m.Response == 1 && e_m.StudentUserID == userID && !e_m.Type.Equals(ExamLog.EnumType.AgainLogin.ToString()))
            {
                msgCount++;

            }
        }

        // Answered IDs are sent as a comma list with the trailing comma trimmed, for example
        // 12,15. The database is called only when at least one ID was collected.
        Process_list = Process_list.TrimEnd(new char[]{','});
        if(!string.IsNullOrEmpty(Process_list))
        {
            ExamControlManager.UpdateExamMessageRecieved(userID, Process_list);
        }
        // In revision mode notices, forced submit, pause and the message count are all cleared.
        // Time added here still goes out.
        if ("revisal".Equals(Prfix))
        {
            notice = "";
            forceSubmit = false;
            pauseTest = false;
            msgCount = 0;
        }

        

        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("addTime", addTime.ToString());
        json.setAttribute("notice", notice.Trim());
        json.setAttribute("forceSubmit", forceSubmit);
        json.setAttribute("pauseTest", pauseTest);
        json.setAttribute("resume", ResumeTest);
        json.setAttribute("msgCount",msgCount.ToString());

        // The roster indexer throws if the student is not in the arrangement.
        TestArrange ta = CacheManager.GetCache_TestArrange(arrangeID);
        TestStudent ts= CacheManager.GetCache_TestStudents(arrangeID)[userID];
        // A posted device id overwrites the one stored on the roster entry.
        if (!String.IsNullOrEmpty(deviceID))
        {
            ts.Device = deviceID;
            Logger.Log(Logger.LEVEL.DEBUG, "调试", "记录arrangeID"+arrangeID+",StudentUserID:"+userID+",Device:"+ deviceID);
        }
        // Once the start time has passed, a student with no begin time is started by
        // TestController.BeginExam on this poll.
        if(ta.TestBeginTime <= DateTime.Now && !ts.BeginTime.HasValue)
        {
            TestController.BeginExam(arrangeID, userID);
        }
        
        // Total minutes are the allocation plus the arrangement's and the student's extra time:
        // 60+5+10 gives 75.
        int totalCost = ta.TimeAllocated + ta.AddTime + ts.AddTime;   //要考试持续的总分钟数

        // Free-start arrangements time each student individually. Otherwise everyone counts down
        // to TestEndTime plus their own extra minutes.
        if (ta.IsFreeTimeStart == 1)
        {
            // A free-start arrangement with no allocation runs until TestEndTime plus the
            // student's extra minutes. Remaining time never goes below 0.
            if (ta.TimeAllocated == 0)
            {
                TimeSpan remaining = ta.TestEndTime.AddMinutes(ts.AddTime) - DateTime.Now;
                if (remaining.TotalSeconds <= 0)
                {
                    json.setAttribute("remainSeconds", "0");
                }
                else
                {
                    json.setAttribute("remainSeconds", remaining.TotalSeconds.ToString("0"));
                }
                // timeSpell is the seconds since Session Test_BeginTime plus the roster's stored
                // time. The cast throws if Test_BeginTime was never set.
                TimeSpan spentSinceBegin = DateTime.Now - (DateTime)Session["Test_BeginTime"];
                json.setAttribute("timeSpell", (Int32)spentSinceBegin.TotalSeconds + ts.TimeSpell);
                json.setAttribute("ElapsedSeconds", 0);
            } else
            {
                int ElapsedSeconds = 0;
                //服务器高级设置项目
                String FreeStart_ByTimeSpell = ConfigManager.GetConfig("FreeStart_ByTimeSpell");
                // With FreeStart_ByTimeSpell "1" or "true" the remaining time is total seconds
                // minus the session's elapsed seconds minus the time already used. For 75 minutes,
                // 600 s elapsed and 300 s used, the result is 4500-600-300=3600. It can be
                // negative.
                if ("1".Equals(FreeStart_ByTimeSpell) || "true".Equals(FreeStart_ByTimeSpell)) //意即按照动态下发的timeSpell
                {
                    TimeSpan sinceBegin = DateTime.Now - (DateTime)Session["Test_BeginTime"];
                    // Test_TimeSpell holds the seconds used before this session, as seeded at
                    // login.
                    int remainSeconds = totalCost * 60 - (int)sinceBegin.TotalSeconds - Convert.ToInt32(Session["Test_TimeSpell"]);
                    json.setAttribute("remainSeconds", remainSeconds.ToString());//客户端收到消息

                    ElapsedSeconds = (int)sinceBegin.TotalSeconds + Convert.ToInt32(Session["Test_TimeSpell"]);

                }
                else//意即按照服务器时钟，不用timeSpell
                {
                    // Otherwise the server clock is used from the student's recorded begin time,
                    // and the result is never below 0.
                    DateTime stuBeginTime = (DateTime)ts.BeginTime;
                    TimeSpan remaining = stuBeginTime.AddMinutes(totalCost) - DateTime.Now;
                    if (remaining.TotalSeconds <= 0)
                    {
                        json.setAttribute("remainSeconds", "0");
                    }
                    else
                    {
                        json.setAttribute("remainSeconds", remaining.TotalSeconds.ToString("0"));
                    }
                    TimeSpan elapsed = DateTime.Now - (DateTime)ts.BeginTime;
                    ElapsedSeconds = (int)elapsed.TotalSeconds;
                }
                json.setAttribute("ElapsedSeconds", ElapsedSeconds);
            }
            
        }
        else
        {
            // Fixed-time arrangements count down to TestEndTime plus the student's extra minutes,
            // and elapsed time is measured from TestBeginTime.
            TimeSpan remaining = ta.TestEndTime.AddMinutes( ts.AddTime) - DateTime.Now;
            if (remaining.TotalSeconds <= 0)
            {
                json.setAttribute("remainSeconds", "0");
            }
            else
            {
                json.setAttribute("remainSeconds", remaining.TotalSeconds.ToString("0"));
            }
            TimeSpan elapsed = DateTime.Now - ta.TestBeginTime;
            json.setAttribute("ElapsedSeconds", elapsed.TotalSeconds.ToString("0"));
        }
        
        // Revision mode always shows 10000 remaining seconds, so the client timer does not expire.
        if ("revisal".Equals(Prfix))
        {
            json.setAttribute("remainSeconds", 10000);
        }
       
        // isSingleLogin stays true unless the Application Online table maps this user to a
        // different session ID.
        bool isSingleLogin = true;

        int curUserId = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        // When the Online table is absent, the single-login check is skipped.
        Hashtable onlineList = (Hashtable)Application["Online"];
        if (onlineList != null)
        {
            if (onlineList.ContainsKey(curUserId))
            {
                // A different session ID for this user means a newer login elsewhere. This session
                // is cleared and the client is told through isSingleLogin false.
                if (!onlineList[curUserId].Equals(Session.SessionID.ToString()))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "Paper.aspx>GetNotice", "异地登录：");
                    isSingleLogin = false;
                    Session.Clear();
                }
            }
        }
        json.setAttribute("isSingleLogin", isSingleLogin);
        this.Response.Write(json.ToString());
    }

    /// <summary>
    /// Submits or re-reports the student's paper and returns a score breakdown by partition with
    /// objective and subjective totals. The first submission records state and scores through
    /// TestController and caches the score table in the session. Later calls reuse that table.
    /// isReturnAnswer adds the answer-preview HTML.
    /// </summary>
    private void markPaper(bool isReturnAnswer)
    {
        String exammode = string.Empty;
        if (Session["Exam_Mode"] != null)
        {
            exammode = Session["Exam_Mode"].ToString();
        }
        // submitType autoSubmit marks the submission as automatic (code 3).
        String submitType = Request.Form["submitType"];       //autosubmit or commit
        Logger.Log(Logger.LEVEL.ERROR, "调试markPaper", "submitType:" + submitType);
        int paperID = Convert.ToInt32(Session["Exam_paperID"]);
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        // The roster indexer throws for a student who is not registered.
        TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[userID];//ts.Status  --考试中 --已登录 --已收卷
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        TestSetting testsetting = CacheManager.GetCache_TestSetting(paperID);
        PAPER paper = CacheManager.GetCache_Paper(paperID);
        // A submission before the start time is refused and logged with the request details, and
        // the paper view is recorded through PaperPreviewManager.
        if (arrange.TestBeginTime > DateTime.Now)
        {
            this.Response.Write("{success:false,msg:\"非法操作,考试还未开始！\"}");
            Logger.Log(Logger.LEVEL.ERROR, "exam-after.markPaper", "非法交卷操作！,IP:" + Request.UserHostAddress + ",form:" + Request.Form.ToString() + ",request:" + Request.UserAgent.ToString());

            Uri uri = Request.UrlReferrer;
            Logger.Log(Logger.LEVEL.INFO, "_ExportSingleStudentPaper.ExportStudentPaper", "查阅试卷IP:" + Request.UserHostAddress + Request.UserHostName + "reffer:" + (uri != null ? uri.ToString() : "null"));
            // The returned paper ID replaces the local value. No score reply is written on this
            // path.
            paperID = PaperPreviewManager.RecordViewPaper(arrangeID, userID);
        }
        else
        {
            Dictionary<string, string> dic_scoretable = null;

            // A paper already committed is not scored again. The score table saved in the session
            // is reused, or an empty one, and isFraud reflects CommitStatus 2.
            if (ts != null && ts.CommitStatus > 0)
            {
                json.setAttribute("isFraud", ts.CommitStatus == 2);
                // Test_ScoreTable holds the score dictionary stored by the first commit in this
                // session.
                dic_scoretable = (Dictionary<string, string>)System.Web.HttpContext.Current.Session["Test_ScoreTable"];
                if (dic_scoretable == null)
                {
                    dic_scoretable = new Dictionary<string, string>();
                }
            }
            else
            {

                // The fraud flag and reason are read from Application keys built from the
                // student's trimmed user name.
                bool IsTestIsFraud = false;
                string Test_ForceReason = string.Empty;
                // The reason key is read whenever the fraud key exists, so both must be set
                // together.
                if (Application["TestIsFraud_" + Nature.BLL.CacheManager.GetCache_UserInfo(userID).Name.Trim()] != null)
                {
                    IsTestIsFraud = System.Convert.ToBoolean(Application["TestIsFraud_" + Nature.BLL.CacheManager.GetCache_UserInfo(userID).Name.Trim()].ToString());
                    Test_ForceReason = System.Convert.ToString(Application["ForceReason_" +Nature.BLL.CacheManager.GetCache_UserInfo(userID).Name.Trim()].ToString());
                }
                // Commit codes: 1 normal, 3 automatic, 2 fraud. Fraud overrides automatic.
                int Test_IsTestIsFraud = 1;

                Logger.Log(Logger.LEVEL.ERROR, "调试markPaper", "submitType:" + submitType);
                if ("autoSubmit".Equals(submitType))
                {
                    Test_IsTestIsFraud = 3;//自动提交 3
                }
                if (IsTestIsFraud == true)
                {
                    Test_IsTestIsFraud = 2;//是作弊
                }
                int usedCount = 0;

                // Total spent seconds are Test_TimeSpell plus the time since Session
                // Test_BeginTime: 300+1200 gives 1500. The cast throws if the session timer was
                // never seeded.
                TimeSpan sinceBegin = DateTime.Now - (DateTime)Session["Test_BeginTime"];
                int tScore = Convert.ToInt32(Session["Test_TimeSpell"]) + (int)sinceBegin.TotalSeconds;

                // usedCount counts answer-sheet entries with a Value or ValueText, as
                // GetUnDoneProblemsCount does.
                Dictionary<int, AnswerCache> cache_answersheet = CacheManager.GetCache_AnswerSheet(paperID, userID);
                foreach (AnswerCache answer in cache_answersheet.Values)
                {
                    if (!string.IsNullOrEmpty(answer.Value) || !string.IsNullOrEmpty(answer.ValueText))
                    {
                        usedCount++;
                    }
                }
                // Student state is updated with the answered count and spent seconds before
                // scoring.
                TestController.UpdateStudentState(paperID, arrangeID, userID, usedCount, tScore, true);
                //阅卷
                if ("revisal".Equals(exammode))
                {
                    // Revision mode scores through CommitRevisal; other modes use CommitTest2 with
                    // the force reason. Both return the score table used below.
                    dic_scoretable = TestController.CommitRevisal(paperID, arrangeID, userID, Test_IsTestIsFraud);
                }
                else
                {
                    dic_scoretable = TestController.CommitTest2(paperID, arrangeID, userID, Test_IsTestIsFraud, Test_ForceReason);
                }
                
                // The table is kept in the session, so a later call for a committed paper takes
                // the reuse path above.
                System.Web.HttpContext.Current.Session["Test_ScoreTable"] = dic_scoretable;
                json.setAttribute("isFraud", Test_IsTestIsFraud == 2);
                json.setAttribute("ForceReason", Test_ForceReason);//是作弊的原因
            }
            // Time spent, full score and passing score come from the roster entry and the cached
            // paper.
            json.setAttribute("timespell", ts.TimeSpell);
            json.setAttribute("totalScore", paper.TotalScore);
            json.setAttribute("passingScore", paper.PassingScore);



            // array_score collects one row per score-table entry. GetScore sums only the partition
            // rows that are shown.
            List<JsonObject> array_score = new List<JsonObject>();
            double GetScore = 0;

            // In plugin mode subjective rows and the grand total are hidden.
            String plugin_name = ConfigManager.GetConfig("PluginName");


                //按照题型统计
                Dictionary<String, double> Dic_PartFullMark = GetPartitionFullScore(paperID, userID);
                // Score-table keys are ObjectiveTotalScore, SubjectiveTotalScore or partition
                // names; values are score strings. The two totals take their full marks from the
                // fields that GetPartitionFullScore filled.
                foreach (KeyValuePair<string, string> kv in dic_scoretable)
                {
                    JsonObject for_return_score = new JsonObject();
                    // The objective total row is shown but is not added to GetScore, so partition
                    // scores are not counted twice.
                    if ("ObjectiveTotalScore" == kv.Key)
                    {
                        for_return_score.setAttribute("type", "客观题总分");
                        for_return_score.setAttribute("getScore", kv.Value);
                        for_return_score.setAttribute("fullscore", keguan);
                    }
                    else if ("SubjectiveTotalScore" == kv.Key)
                    {
                        // The subjective total row is also left out of GetScore. In plugin mode it
                        // is dropped from the output.
                        for_return_score.setAttribute("type", "主观题总分");
                        for_return_score.setAttribute("getScore", kv.Value);
                        for_return_score.setAttribute("fullscore", zhuguan);
                        //继续并且不加总
                        if ("TALNOZAPlugin".Equals(plugin_name))
                        {
                            // continue skips the row's addition to array_score.
                            continue;
                        }
                    }
                    else
                    {
                        // In plugin mode a partition row is kept only when its partition's basic
                        // type is true/false, single choice or multiple choice. A partition name
                        // not found in the cache is kept.
                        if ("TALNOZAPlugin".Equals(plugin_name))
                        {
                            //这个题型是不是主观的题型
                            bool isSubject = false;
                            // The partition list comes from the cache and is matched by name
                            // against the score-table key.
                            List<FEATUREPARTITION> ALL_FEATUREPARTITION = CacheManager.GetCache_TYPE_PARTITIONS();
                            // Find returns null when no partition has this name, and the row then
                            // passes through.
                            FEATUREPARTITION fp_temp = ALL_FEATUREPARTITION.Find(fp => fp.Name == kv.Key);
                            if (fp_temp != null)
                            {
                                PartitionExt pa_extlog = new PartitionExt(fp_temp.ExtProperties);
                                // Kept rows take the empty branch, and other basic types skip the
                                // row.
                                if (pa_extlog.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN || pa_extlog.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || pa_extlog.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                                {
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                        // A row's full score is sent only when GetPartitionFullScore has the
                        // partition.
                        for_return_score.setAttribute("type", kv.Key);
                        for_return_score.setAttribute("getScore", kv.Value);
                        //总分得分问题－有一些题型会在缓存中没有
                        if (Dic_PartFullMark.ContainsKey(kv.Key))
                        {
                            for_return_score.setAttribute("fullscore", Dic_PartFullMark[kv.Key]);
                        }
                        // Partition scores add up to the displayed total: 30 and 25.5 give 55.5. A
                        // non-numeric value throws.
                        GetScore = GetScore + Convert.ToDouble(kv.Value);
                    }
                    array_score.Add(for_return_score);
                }
            // Plugin mode hides the score total, and other modes add a total row.
            if ("TALNOZAPlugin".Equals(plugin_name))
            {
                json.setAttribute("showGetScore", false);
            }
            else
            {//得分
                // The "#.##" format drops trailing zeros and gives an empty string for 0, so 55.5
                // shows as 55.5 and 0 shows as "".
                json.setAttribute("showGetScore", true);
                JsonObject aa = new JsonObject();
                aa.setAttribute("type", "总计得分");
                aa.setAttribute("getScore", GetScore.ToString("#.##"));
                aa.setAttribute("fullscore", paper.TotalScore);
                array_score.Add(aa);
            }
            
            

            // Rows are sent as one JSON text string, not as a nested array.
            json.setAttribute("scores", JsonUtil.JsonObjectArrayToString(array_score.ToArray()));
            json.setAttribute("getScore", Convert.ToDecimal(GetScore));
            // Passing needs a score above PassingScore, so 60 with a passing score of 60 is false.
            json.setAttribute("isPassing", Convert.ToDecimal(GetScore) > paper.PassingScore);
            json.setAttribute("scorePublishType", testsetting.SettingObject.ScorePublish_Type);
            json.setAttribute("scorePublishDate", testsetting.SettingObject.ScorePublish_Date.ToString("yyyy-MM-dd HH:mm:ss"));

            json.setAttribute("answerPublishType", testsetting.SettingObject.AnswerPublish_Type);
            json.setAttribute("answerPublishDate", testsetting.SettingObject.AnswerPublish_Date.ToString("yyyy-MM-dd HH:mm:ss"));

            USERINFO stu_user = CacheManager.GetCache_UserInfo(userID);
            // Only the markPaper action asks for the preview HTML; CommitPaper passes false and
            // skips it.
            if (isReturnAnswer)
            {
                string answerContent = GetAsnwerResult(paperID, arrangeID, userID, stu_user.Name);
                json.setAttribute("answerContent", answerContent);
            }
            json.setAttribute("userName", stu_user.Name);
            json.setAttribute("trueName", stu_user.ChineseName);
            json.setAttribute("userGroup", GROUPUSERManager.GetGroupNames(stu_user.UserID));
            this.Response.Write(json.ToString());
        }
    }

    

    /// <summary>
    /// 学生提交得分统计
    /// </summary>
    /// <param name="paperid"></param>
    /// <param name="studentUserID"></param>
    public Dictionary<String, double> GetPartitionFullScore(int paperid, int studentUserID)
    {
        // Sums the full marks per partition name over the student's paper copy and adds every
        // problem's mark to the objective or subjective field. Partition A with marks 2, 2 and 3
        // gives 7. The per-student problem cache is used whatever the test mode.
        Dictionary<String, double> PartFullMark = new Dictionary<string, double>();
        // Problem IDs are not used here, only each problem's partition, type and mark.
        Dictionary<int, ProblemCache> cache_problems = CacheManager.GetCache_StudentPaperProblems(paperid, studentUserID);
       

        foreach (ProblemCache pro in cache_problems.Values)
        {
            // The first problem of a partition creates its entry, and later ones add to it.
            if(!PartFullMark.ContainsKey(pro.PartitionName))
            {
                PartFullMark.Add(pro.PartitionName,Convert.ToDouble(pro.Mark));
                
            }else
            {
                double pre_sum = Convert.ToDouble(PartFullMark[pro.PartitionName]);
                pre_sum += Convert.ToDouble(pro.Mark);
                PartFullMark[pro.PartitionName] =pre_sum;
            }

            // True/false, multiple-choice and multiple-correction marks go to the objective total,
            // and all other types go to the subjective one.
            if (pro.Type == (int)QuestionType.TrueOrFalse || pro.Type == (int)QuestionType.MultipleChoice || pro.Type == (int)QuestionType.MultipleCorrection)
            {
                keguan =keguan +Convert.ToDouble(pro.Mark);
            }else
            {
                zhuguan = zhuguan +Convert.ToDouble(pro.Mark);
            }
        }
        return PartFullMark;
    }

    /// <summary>
    /// Builds the student's paper preview HTML and rewrites the option-letter image references so
    /// they point at hourly-named copies under temp/images/problems. Whether answers and scores
    /// appear depends on the publish settings. Questionnaires never show either.
    /// </summary>
    public string GetAsnwerResult(int paperID,int arrangeID,int userID,String userName)
    {
        // The answer sheet and analyser are created before the preview is built.
        Answersheet markedsheet = PaperAnalyseManager.GetAnswer(paperID, userName);
        PaperAnalyse paperAnalyse = new PaperAnalyse();
        TestSetting ts = CacheManager.GetCache_TestSetting(paperID);
        //显示答案
        bool displayAnswer = ts.TestMode != TestSetting.MODE_QUESTIONNAIRE;
        // Answer publishing: type 1 never shows answers. Type 2 shows them after TestEndTime for
        // fixed-time arrangements and without a date check for free-start ones. Type 3 shows them
        // after AnswerPublish_Date. Other values keep the questionnaire-only rule.
        int AnswerPublish_Type = ts.SettingObject.AnswerPublish_Type;
        if (AnswerPublish_Type == 1)
        {
            displayAnswer = false;
        }
        else if (AnswerPublish_Type == 2)
        {
            // Free-start arrangements skip the end-time check and keep the default.
            TestArrange testarrangebj = CacheManager.GetCache_TestArrange(arrangeID);
            if (testarrangebj.IsFreeTimeStart ==0)
            {
                displayAnswer = (displayAnswer && DateTime.Now > testarrangebj.TestEndTime);
            }
        }
        else if (AnswerPublish_Type == 3)
        {
            // Answers appear only once AnswerPublish_Date has passed.
            displayAnswer = (displayAnswer && DateTime.Now > ts.SettingObject.AnswerPublish_Date);
        }

        //显示得分
        bool showscore = true;

        // Score publishing: 1 hides, 2 shows, 3 shows after ScorePublish_Date, and any other value
        // shows. Questionnaires hide scores in every case.
        if (ts.SettingObject.ScorePublish_Type ==1)
        {
            showscore = false ;
        }
        else if (ts.SettingObject.ScorePublish_Type==2)
        {
            showscore = true;
        }
        else if (ts.SettingObject.ScorePublish_Type==3)
        {
            showscore = (DateTime.Now > ts.SettingObject.ScorePublish_Date);
        }
        // The questionnaire check is applied last, so it overrides every publish type.
        showscore = showscore && !(ts.TestMode == TestSetting.MODE_QUESTIONNAIRE);

        // The app platform gets the decrypt option passed through to the preview builder.
        string platform = Request["platform"];
        string platOptions = "";
        if("app".Equals(platform))
        {
            platOptions = "decrypt";
        }

        // The preview is built for this paper and student with the flags above. The false argument
        // is passed as it stands.
        string answer_contents = PaperPreviewManager.CreatePaperPreview(paperID, userID, userName, displayAnswer, showscore, false,platOptions);

        //替换客观题字母图片
        string extname = ".svg";
        // Handles the letters A to H. For each one an SVG copy is made and every reference to
        // images/letters/X.wmf in the HTML is replaced with the copy's path.
        for (int i = 0; i < 8; i++)
        {
            // 0x41 is the character code of A, so i from 0 to 7 gives A to H.
            char letter = (char)(0x41 + i);
            // Both Random instances are seeded from the day of year, the hour and the letter
            // index. Within the same hour each letter gets the same two bytes, and so the same
            // file name.
            Random random1 = new Random(DateTime.Now.DayOfYear + i);
            int randomByte1 = random1.Next(256);
            Random random2 = new Random(i * 20 + DateTime.Now.Hour);
            int randomByte2 = random2.Next(256);
            // j counts hours since the start of the year and is written as 4 hex digits: day 10 at
            // hour 14 gives 254, shown as 00FE.
            int j = DateTime.Now.DayOfYear * 24 + DateTime.Now.Hour;
            // The name is the two-digit year, those 4 hex digits, the hex text of the two random
            // bytes and .svg.
            string fileName = DateTime.Now.ToString("yy") + j.ToString("X4") + Util.Convert2Hexstring(new byte[] { (byte)randomByte1, (byte)randomByte2 }) + extname;
            try
            {
                string serverPath = HttpContext.Current.Server.MapPath("~/");
                string FileDir = serverPath + "\\temp\\images\\problems";
                string targetPath = System.IO.Path.Combine(FileDir, fileName);
                if (!Directory.Exists(FileDir))
                {
                    Directory.CreateDirectory(FileDir);
                }
                // A copy that already exists for this hour is reused, so repeated previews within
                // the hour do not copy again.
                if (!System.IO.File.Exists(targetPath))
                {
                    // The source is Images/letters/X.svg under the site root.
                    System.IO.File.Copy(System.IO.Path.Combine(serverPath, "Images\\letters\\" + Convert.ToChar(0x41 + i) + extname), targetPath);
                }
            }
            catch (Exception ex)
            {
                // Copy errors are logged, and the reference is still rewritten.
                Logger.Log(Logger.LEVEL.ERROR, "_Paper.ReplaceLetterImages", ex.Message + ex.StackTrace + "");
            }
            // References to the letter's .wmf image point at the .svg copy from here on.
            answer_contents =answer_contents.Replace("images/letters/" + letter + ".wmf", "temp/images/problems/" + fileName);
        }
        return answer_contents;
       
    }

    /// <summary>
    /// Returns the exam-screen start-up data: paper and arrangement details, the settings the
    /// client enforces, and the student's identity, timer and entry status. It also records the
    /// device, seeds the session timer on first entry and updates the camera-monitor roster.
    /// </summary>
    private void LoadExamInfo()
    {
        // The posted web_uuid is stored as the device on the roster entry even when it is empty.
        string platform_web_uuid = Request.Form["web_uuid"];

        int paperID = Convert.ToInt32(Session["Exam_paperID"]);   
        int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        int arrangeID = Convert.ToInt32(Session["Exam_arrangeID"]);
        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        Dictionary<int, TestStudent> cache_students = CacheManager.GetCache_TestStudents(arrangeID);
        TestStudent ts = cache_students[userID];
        // The roster indexer throws for a student who is not registered.
        ts.Device = platform_web_uuid;

        // As in the login steps, the session timer is seeded only once, from the student's stored
        // TimeSpell.
        if (Session["Test_BeginTime"] == null)
        {
            Session["Test_BeginTime"] = DateTime.Now;
            Session["Test_LastTime"] = DateTime.Now;
            Session["Test_TimeSpell"] = ts.TimeSpell;
        }

        USERINFO userInfo = CacheManager.GetCache_UserInfo(userID);

        // A configured browserCameraServer allows up to 100 monitored students.
        String browserCameraServer = ConfigManager.GetConfig("browserCameraServer");

        int maxMonitorCount = 0;
        //是否启用监考摄像头
         bool isOpenCameraMonitor = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsOpenCameraMonitor"), false);
        // isOverrun tells the client that the camera limit for this paper and arrangement has been
        // passed.
        bool isOverrun = false;
        bool isFullScreen = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.Practice_isFullScreen), false);
        // Camera monitoring is off unless IsOpenCameraMonitor is set.
        if (isOpenCameraMonitor)
        {
            // A configured camera server uses the fixed limit of 100 and skips the per-arrangement
            // roster.
            if (!String.IsNullOrEmpty(browserCameraServer))
            {
                maxMonitorCount = 100;
            }
            else
            {
                // With no configured server a built-in stream address is used, and the limit comes
                // from the cache.
                browserCameraServer = "rtmp://push.streaming.example/live";
                // GetMaxCameraMonitorCount returns the limit for this paper and arrangement.
                maxMonitorCount = CacheManager.GetMaxCameraMonitorCount(paperID, arrangeID);
                List<int> List_StudentID = new List<int>();
                // The Application list keyed by paper and arrangement holds the distinct students
                // who have opened the exam screen. A student is added once.
                if (Application["CurrCameraMonitorCount_" + paperID + "_" + arrangeID] == null)
                {
                    List_StudentID.Add(userID);
                    Application["CurrCameraMonitorCount_" + paperID + "_" + arrangeID] = List_StudentID;
                }
                else
                {
                    List_StudentID = Application["CurrCameraMonitorCount_" + paperID + "_" + arrangeID] as List<int>;
                    if (!List_StudentID.Contains(userID))
                    {
                        List_StudentID.Add(userID);
                    }
                    Application["CurrCameraMonitorCount_" + paperID + "_" + arrangeID] = List_StudentID;
                }

                // The limit is exceeded once more distinct students than the maximum are listed:
                // with 30 allowed, the 31st student gets isOverrun true. A limit of 0 means no
                // limit.
                if (maxMonitorCount > 0 && List_StudentID.Count > maxMonitorCount)
                {
                    isOverrun = true;
                }
            }
        }

        string test_ExamClient = string.Empty;
        // Test_ExamClient names the desktop or mobile client that logged in, if any.
        if (Session["Test_ExamClient"] != null)
        {
            test_ExamClient = Convert.ToString(Session["Test_ExamClient"]);
        }

        
        bool isMobileClient = false;
        if (!String.IsNullOrEmpty(test_ExamClient))
        {
            ts.UseClient = test_ExamClient;
            // A client name starting with 3. marks a mobile client.
            if (test_ExamClient.StartsWith("3."))
            {
                isMobileClient = true;
            }
        }

        // For mobile clients commas in the posted device id become dots, so a,b is stored as a.b.
        if (isMobileClient)
        {
            Dictionary<string, string> dicDeviceInfo = CacheManager.GetCache_UserDeviceDic();
            if (!String.IsNullOrEmpty(platform_web_uuid))
            {
                // The replaced id is stored only when a uuid was posted.
                String deviceID = platform_web_uuid.Replace(',', '.');
                ts.Device = deviceID;
            }
        }

        // Exam_Mode from the session; revision mode changes the timing fields below.
        String Prfix = string.Empty;
        if (Session["Exam_Mode"] != null)
        {
            Prfix = Session["Exam_Mode"].ToString();
        }

        PAPER paper = CacheManager.GetCache_Paper(paperID);//在Portal模式下未获取到。
        JsonObject jsonPaperInfo = new JsonObject();
        jsonPaperInfo.setAttribute("paperID", paperID);
        jsonPaperInfo.setAttribute("arrangeID", arrangeID);
        jsonPaperInfo.setAttribute("paperName",  paper.Name);
        jsonPaperInfo.setAttribute("arrangeName", arrange.TestArrangeName);
        jsonPaperInfo.setAttribute("testBeginTime", arrange.TestBeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
        jsonPaperInfo.setAttribute("testEndTime", arrange.TestEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
        jsonPaperInfo.setAttribute("addtime", arrange.AddTime + ts.AddTime);
        jsonPaperInfo.setAttribute("totalScore", paper.TotalScore);
        jsonPaperInfo.setAttribute("passingScore", paper.PassingScore);

        // In revision mode timeAllocated is 0 and IsFreeTimeStart is 1, which removes the time
        // limit on the client.
        if ("revisal".Equals(Prfix))//复查时不限制时间
        {
            jsonPaperInfo.setAttribute("timeAllocated",0);
            jsonPaperInfo.setAttribute("IsFreeTimeStart", 1);
        } else
        {
            jsonPaperInfo.setAttribute("timeAllocated", arrange.TimeAllocated);
            jsonPaperInfo.setAttribute("IsFreeTimeStart", arrange.IsFreeTimeStart);
        }

        TestSetting ts2 = CacheManager.GetCache_TestSetting(paperID);

        JsonObject jsonSettingInfo = new JsonObject();
        // The submit and delay limits are sent only when their _Used switches are on; otherwise
        // they are sent as 0.
        jsonSettingInfo.setAttribute("SubmitLimit", (ts2.SettingObject.SubmitLimit_Used)==true?ts2.SettingObject.SubmitLimit:0);
        jsonSettingInfo.setAttribute("DelayLimit",  (ts2.SettingObject.DelayLimit_Used)==true? ts2.SettingObject.DelayLimit:0 );
        jsonSettingInfo.setAttribute("ProblemDisplay_RandomOption", ts2.SettingObject.ProblemDisplay_RandomOption);
        jsonSettingInfo.setAttribute("DisbledRepeatAnswer", ts2.SettingObject.DisbledRepeatAnswer);
        jsonSettingInfo.setAttribute("ExamNotice", ts2.SettingObject.ExamNotice);
        jsonSettingInfo.setAttribute("TestMode", ts2.TestMode);
        jsonSettingInfo.setAttribute("PaperDisplay_Type", ts2.SettingObject.PaperDisplay_Type);

        //===个人信息
        JsonObject jsonUserInfo = new JsonObject();
        
        jsonUserInfo.setAttribute("userID", userInfo.UserID);
        jsonUserInfo.setAttribute("userName", userInfo.Name);
        jsonUserInfo.setAttribute("trueName", userInfo.ChineseName);
        jsonUserInfo.setAttribute("userCode", userInfo.UserCode);
        jsonUserInfo.setAttribute("userGroup", GROUPUSERManager.GetGroupNames(userInfo.UserID));
        jsonUserInfo.setAttribute("curPosition", ts.CurPosition);
        // A login count of -1 is shown as 1.
        jsonUserInfo.setAttribute("loginCount", ts.LoginTimes.ToString().Replace("-1", "1"));
        
        String photoUrl = USERManager.GetUserPhotoURL(userID);
       
        // When the application is not at the site root, its virtual path is put in front of the
        // photo URL: /exam with /photo.jpg gives /exam/photo.jpg.
        String virPath = HttpContext.Current.Request.ApplicationPath;
        if (!String.IsNullOrEmpty(virPath) && !"/".Equals(virPath))
        {
            photoUrl = virPath + photoUrl;
        }
        jsonUserInfo.setAttribute("userPic", photoUrl);

        jsonUserInfo.setAttribute("timeSpell", ts.TimeSpell);
        jsonUserInfo.setAttribute("TotalProblems", ts.TotalProblems);
        jsonUserInfo.setAttribute("FinishedProblems", ts.FinishedProblems);

        // Total minutes are the allocation plus the arrangement's and the student's extra time.
        int totalCost = arrange.TimeAllocated + arrange.AddTime + ts.AddTime;   //要考试持续的总分钟数
        // Free-start timing depends on whether a time allocation exists. Fixed-time arrangements
        // are timed from TestBeginTime in the final branch.
        if (arrange.IsFreeTimeStart == 1)
        {
            // With no allocation, or a negative one, remaining time runs to TestEndTime plus the
            // student's extra minutes, is never below 0, and elapsed is 0.
            if (arrange.TimeAllocated <= 0)
            {
                DateTime endtime = arrange.TestEndTime;
                TimeSpan remaining = endtime.AddMinutes(ts.AddTime) - DateTime.Now;
                if (remaining.TotalSeconds <= 0)
                {
                    jsonUserInfo.setAttribute("remainSeconds", 0);
                }
                else
                {
                    jsonUserInfo.setAttribute("remainSeconds", Convert.ToInt32(remaining.TotalSeconds));
                }
                jsonUserInfo.setAttribute("ElapsedSeconds", 0);
            }
            else
            {
                //服务器高级设置项目
                String FreeStart_ByTimeSpell = ConfigManager.GetConfig("FreeStart_ByTimeSpell");
                // With FreeStart_ByTimeSpell "1" or "true", remaining seconds are the total minus
                // the session's elapsed seconds minus the time used before. The value can be
                // negative.
                if ("1".Equals(FreeStart_ByTimeSpell) || "true".Equals(FreeStart_ByTimeSpell)) //意即按照动态下发的timeSpell
                {
                    TimeSpan sinceBegin = DateTime.Now - (DateTime)Session["Test_BeginTime"];
                    int remainSeconds = totalCost * 60 - (int)sinceBegin.TotalSeconds - Convert.ToInt32(Session["Test_TimeSpell"]);
                    jsonUserInfo.setAttribute("remainSeconds", remainSeconds);
                }
                else//意即按照服务器时钟，不用timeSpell
                {
                    // A student who has not begun is shown the full duration, and the end time is
                    // given as now plus that duration.
                    if (!ts.BeginTime.HasValue)
                    {
                        jsonUserInfo.setAttribute("stuBeginTime", "");
                        jsonUserInfo.setAttribute("remainSeconds", (totalCost * 60).ToString());
                        jsonUserInfo.setAttribute("totalEndTime", (DateTime.Now.AddSeconds(totalCost * 60)).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                        DateTime stuBeginTime = ts.BeginTime.Value;
                        // Otherwise remaining time runs from the recorded begin time plus the
                        // total minutes. 9:00 plus 75 minutes gives 10:15, and the value is never
                        // below 0.
                        TimeSpan remaining = stuBeginTime.AddMinutes(totalCost) - DateTime.Now;
                        if (remaining.TotalSeconds <= 0)
                        {
                            jsonUserInfo.setAttribute("remainSeconds", "0");
                            jsonUserInfo.setAttribute("totalEndTime", DateTime.Now);
                        }
                        else
                        {
                            jsonUserInfo.setAttribute("remainSeconds", remaining.TotalSeconds.ToString("0"));
                            jsonUserInfo.setAttribute("totalEndTime", DateTime.Now.AddSeconds(remaining.TotalSeconds).ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                        jsonUserInfo.setAttribute("stuBeginTime", ts.BeginTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }

                // Elapsed seconds are measured from the arrangement's start time even for
                // free-start students.
                TimeSpan elapsed = DateTime.Now - arrange.TestBeginTime;
                jsonUserInfo.setAttribute("ElapsedSeconds", elapsed.TotalSeconds.ToString("0"));
            }
        } else//从考试开始计时
        {
            // Fixed-time arrangements run from TestBeginTime plus the total minutes: a 9:00 start
            // with 90+0+10 minutes gives 10:40. Remaining seconds never go below 0.
            DateTime endtime = arrange.TestBeginTime;
            TimeSpan remaining = endtime.AddMinutes(totalCost) - DateTime.Now;
            if (remaining.TotalSeconds <= 0)
            {
                jsonUserInfo.setAttribute("remainSeconds", "0");
            }
            else
            {
                jsonUserInfo.setAttribute("remainSeconds", remaining.TotalSeconds.ToString("0"));
            }
            TimeSpan elapsed = DateTime.Now - arrange.TestBeginTime;
            jsonUserInfo.setAttribute("ElapsedSeconds", elapsed.TotalSeconds.ToString("0"));
        }

        // Only students in status 已登录 are checked for pending re-login or position approvals
        // before entering.
        if (ts.Status == "已登录")
        {
            JsonObject json = GetValidTestInfo();
            // IllegalEnterExam is the inverse of GetValidTestInfo's success, and its errMsg is
            // sent as the reason.
            jsonUserInfo.setAttribute("IllegalEnterExam", !Convert.ToBoolean(json.getAttribute("success")));
            jsonUserInfo.setAttribute("IllegalEnterExamReason", ((String)json.getAttribute("errMsg")));
        }
        jsonUserInfo.setAttribute("currentTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

        JsonObject resultJson = new JsonObject();
        resultJson.setAttribute("success", true);
        resultJson.setAttribute("MaxCameraMonitorCount", maxMonitorCount);
        resultJson.setAttribute("browserCameraServer", browserCameraServer);
        resultJson.setAttribute("isFullScreen", isFullScreen);
        resultJson.setAttribute("isOverrun", isOverrun);
        resultJson.setAttribute("paperInfo", jsonPaperInfo);
        resultJson.setAttribute("userInfo", jsonUserInfo);
        resultJson.setAttribute("settingInfo", jsonSettingInfo);
        
        this.Response.Write(resultJson.ToString());
    }
    /// <summary>
    /// OSCE等
    /// </summary>
    /// <returns></returns>
    public int GetUserID()
    {
        // Resolves the user in order: a posted oauth JWT, the posted userID, Session LoginUserID,
        // then Session Practice_LoginUserID. An oauth token that fails verification gives 0
        // without trying the later sources.
        int g = 0;
        // The oauth payload is read with the key userID, which differs in case from the userid key
        // of exam tokens.
        String oauth = Request.Form["oauth"];
        //获取登录学生ID
        if (!String.IsNullOrEmpty(oauth))
        {
            JWTToken jWTToken = new JWTToken();
            bool valid = jWTToken.TokenValidVerify(oauth);
            // Only a verified token's payload is used.
            if (valid)
            {
                JsonObject pad = jWTToken.PayloadByToken(oauth);
                g = Convert.ToInt32(pad.getAttribute("userID"));
            }
        }
        else if (!String.IsNullOrEmpty(Request.Form["userID"]))
        {
            // A posted userID is used directly when there is no oauth field.
            g = Convert.ToInt32(Request.Form["userID"]);
        }
        else if (Session[SessionList.LoginUserID] != null)
        {
            g = Convert.ToInt32(Session[SessionList.LoginUserID]);
        }
        else
        {
            // Convert.ToInt32 of a missing session value gives 0, so with no source the result is
            // 0.
            g = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
        }

        return g;
    }
    /// <summary>
    /// Returns a student's answer preview and the publish settings for the mobile app. Paper and
    /// arrangement come from the form and the user from LoginChecker. The session is not bound to
    /// the exam.
    /// </summary>
    private void answerPreview()
    {

        Logger.Log(Logger.LEVEL.INFO, "_Paper.aspx>answerPreview", "手机端预览学生试卷" + Request.Form.ToString());


        // paperID and arrangeID must be numeric, or Convert throws.
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        int userID = LoginChecker.GetUserID();
        int arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
        // The roster indexer throws when the user is not registered in the arrangement.
        TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[userID];
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        PAPER paper = CacheManager.GetCache_Paper(paperID);
        TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
        TestSetting testsetting = CacheManager.GetCache_TestSetting(paperID);
        // isFraud is sent only for committed papers, and is true when CommitStatus is 2.
        if (ts != null && ts.CommitStatus > 0)
        {
            json.setAttribute("isFraud", ts.CommitStatus == 2);
        }
        PAPERDESIGN pd = CacheManager.GetCache_PAPERDESIGN(paperID);

        json.setAttribute("timespell", ts.TimeSpell);
        json.setAttribute("totalScore", paper.TotalScore);
        json.setAttribute("passingScore", paper.PassingScore);

        json.setAttribute("scorePublishType", testsetting.SettingObject.ScorePublish_Type);
        json.setAttribute("scorePublishDate", testsetting.SettingObject.ScorePublish_Date.ToString("yyyy-MM-dd HH:mm:ss"));

        json.setAttribute("answerPublishType", testsetting.SettingObject.AnswerPublish_Type);
        json.setAttribute("answerPublishDate", testsetting.SettingObject.AnswerPublish_Date.ToString("yyyy-MM-dd HH:mm:ss"));
        
        USERINFO stu_user = CacheManager.GetCache_UserInfo(userID);
        // The same publish rules as in markPaper decide whether the preview shows answers and
        // scores.
        string answerContent = GetAsnwerResult(paperID, arrangeID, userID, stu_user.Name);
        json.setAttribute("answerContent", answerContent);

        json.setAttribute("userName", stu_user.Name);
        json.setAttribute("trueName", stu_user.ChineseName);
        json.setAttribute("userGroup", GROUPUSERManager.GetGroupNames(stu_user.UserID));
        json.setAttribute("TestMode", testsetting.TestMode);  

        
        
        this.Response.Write(json.ToString());

    }
}
