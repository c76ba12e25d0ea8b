/*
 * Answers the exam-monitor page's AJAX calls. Page_Load picks a private handler from the "action"
 * value, and that handler writes JSON, JSONP or plain text straight to Response. The student-list
 * handlers merge three views of each student: the arrangement roster cache, a Redis-loaded copy,
 * and records pulled over HTTP from each enabled mirror server. They then page, filter and count
 * students by status. GetTeacherUnResponedMessage stores unanswered student requests in session,
 * and the list handlers read that list back to give per-student message counts. Any exception that
 * escapes a handler is caught in Page_Load, logged, and returned as an "Error" header plus the
 * message text.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.DAL.Util;
using Nature.Common.Json;
using System.IO;
/// <summary>
///输出考生的基本信息（是否开考、当前坐标、已登录次数、最后更新时间等）
/// </summary>
public partial class TestMonitor_Data_TestStudent : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Holds two independent if-chains. The second chain is tested even after a handler in the
    /// first chain has run, but each branch compares against a different action string, so one
    /// action value selects at most one handler per chain. The whole dispatch sits in one try
    /// block, so a missing cache key, a bad number or a failed remote call in any handler ends up
    /// in the catch below.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        { 
            // Logs the raw posted form of every request at INFO level before dispatching, so each
            // monitor poll adds one log line.
            Logger.Log(Logger.LEVEL.INFO, "TestStudent.调试", "调试从主服务器请求:"+Request.Form.ToString());

            // The HttpRequest indexer searches the query string first, then the form, then cookies
            // and server variables. If the query string carries "action", that value wins over a
            // posted one. queryaction holds only the query-string value.
            string action = Request["action"];
            string queryaction = Request.QueryString["action"];
            // getList can arrive as a GET, with its parameters in the query string, or as a POST,
            // handled by the branch below. Both routes call the same GetStudentList; only the
            // source of arrangeID and studentState differs.
            if ("getList".Equals(queryaction))
            {
                // Convert.ToInt32 returns 0 for a null string, so a request without arrangeID asks
                // for arrangement 0 rather than failing here. A non-numeric value throws
                // FormatException, which is reported by the outer catch.
                int arrangeID = Convert.ToInt32(Request.QueryString["arrangeID"]);
                string studentState = Request.QueryString["studentState"];
                GetStudentList(arrangeID, studentState);
            }
            else if ("getList".Equals(action))
            {//获取基本信息列表
                int arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
                string studentState = Request.Form["studentState"];
                GetStudentList(arrangeID, studentState);
            }
            else if ("GetOsceStudentList".Equals(action))
            {//获取封闭机考的基本信息列表
                GetOsceTestStudentList();
            }
            else if ("refreshVideoMonitor".Equals(action))
            {
                // Drops the cached user-to-device bindings so that the next video request rebuilds
                // them. The reply is the bare text success:true, not a quoted JSON object, so
                // callers must match the text.
                CacheManager.Remove_UserDeviceBind();
                Response.Write ("success:true");
            }
            else if ("getStudentStream".Equals(action))
            {
                GetStudentStream();
            }
            else if(queryaction== "getUnStartExamStudents")
            {
                GetTeacherUnResponedMessage();
            }
            else if (action == "getUnStartExamStudents")
            {
                GetTeacherUnResponedMessage();
            }

            if ("getTeacherEnterMoniterTime".Equals(action))
            {
                // Returns the server's current local time as yyyy-MM-dd HH:mm:ss inside a small
                // object with an unquoted key. The client gets one clock reference from the server
                // instead of relying on its own.
                Response.Write("{enterTime:\""+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")+"\"}");
            }
            else if ("getProcessList".Equals(action))
            {//获取考生打开的进程列表
                GetProcessList();
            }
            else if ("getStudentAnswerTime".Equals(action))
            {
                GetStudentAnswerTime();
            }
            else if ("GetCommonMessages".Equals(action))
            {
                GetCommonMessages();
            }
            else if ("AddCommonMessage".Equals(action))
            {
                AddCommonMessage();
            }
            else if ("DeleteCommonMessage".Equals(action))
            {
                DeleteCommonMessage();
            }
            else if ("GetSnapshotList".Equals(action))
            {
                GetSnapshotList();
            }else if ("GetStudentExamLogList".Equals(action))
            {
                GetStudentExamLogList();
            }          
        }
        catch (Exception ex)
        {
            // The custom Error header lets client script tell a failure apart from a normal body,
            // because the body is still written with status 200 unless something else changed it.
            // The full stack trace goes only to the log; the client sees just the message.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// Builds the event-log table for one student in one arrangement. If this server runs without a
    /// ServerMode setting and the student is bound to another server, the same action is posted to
    /// that server and its reply is relayed unchanged. Otherwise the local log is read, each event
    /// is decorated with comparison photos, the teacher's response state and action buttons, and
    /// per-kind counters are added.
    /// </summary>
    private void GetStudentExamLogList()
    {
        int userID = Convert.ToInt32(Request["userID"]);
        int arrangeID = Convert.ToInt32(Request["arrangeID"]);
        // The roster cache is a Dictionary keyed by user id, so a user who is not in this
        // arrangement throws KeyNotFoundException before any work is done, and Page_Load reports
        // it.
        TestStudent student = CacheManager.GetCache_TestStudents(arrangeID)[userID];
        string ServerMode = ConfigManager.GetConfig("ServerMode");
        try
        {
            // An empty ServerMode is what allows proxying. A student with no ServerName or with
            // "localhost" is served from local data. Any exception during the proxy attempt is
            // logged and the method falls back to the local path below.
            if (string.IsNullOrEmpty(ServerMode))
            {
                if (!string.IsNullOrEmpty(student.ServerName) && !"localhost".Equals(student.ServerName))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "GetStudentExamLogList", "尝试从支线获得ExamLog数据。");
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    // ServerName must already hold scheme and host, because only this page's path
                    // and a trailing "?" are appended. The action and ids travel as form fields
                    // through HttpUtil.Post, not in the query string.
                    string post_url = student.ServerName + "/NatureTest/TestAdmin/TestMonitor/Data/TestStudent.aspx?";
                    para.Add("action", "GetStudentExamLogList");
                    para.Add("userID", userID.ToString());
                    para.Add("arrangeID", arrangeID.ToString());

                    string result = HttpUtil.Post(post_url, para);
                    Logger.Log(Logger.LEVEL.ERROR, "GetStudentExamLogList", "尝试从支线获得ExamLog数据。结果：" + result);
                    JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
                    // The remote reply is written as-is and the method returns, so none of the
                    // local decoration below runs for students on another server.
                    Response.Write(result);
                    return;
                }
            }
        }
        catch(Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "GetStudentExamLogList", "从支线获得数据GetStudentExamLogList异常！" + ex.Message);
        }


       
        List<ExamLog> logs = new List<ExamLog>();
        // The list created on the line above is replaced at once by the manager's result. The logs
        // come back in whatever order GetExamLogsByUserID returns them, and the table keeps that
        // order.
        logs = ExamControlManager.GetExamLogsByUserID(arrangeID, userID);

        // Teacher responses live in a separate per-arrangement message cache. Each log event is
        // paired with its message by EventID further down.
        List<ExamMessage> myMsg = CacheManager.GetCache_ExamMessage(arrangeID);
        List<JsonObject> lstJson = new List<JsonObject>();
        // Only the keys of this dictionary are read. An event type listed here gets photo lookup,
        // response buttons and counting; every other event is output with an empty response field.
        Dictionary<string, string> dicLogResponse = new Dictionary<string, string>();
        dicLogResponse.Add(ExamLog.EnumType.FaceverifyNotified.ToString(), "许可|拒绝");
        dicLogResponse.Add(ExamLog.EnumType.ExamNameChanged.ToString(), "许可|拒绝");
        dicLogResponse.Add(ExamLog.EnumType.FaceVerifyFail.ToString(), "许可|拒绝");
        dicLogResponse.Add(ExamLog.EnumType.CutWindow.ToString(), "许可|拒绝");
        dicLogResponse.Add(ExamLog.EnumType.WindowChanged.ToString(), "许可|拒绝");
     
        // Leading slashes are removed so that the client can resolve the photo relative to its own
        // base path. For example, "/upload/p.jpg" becomes "upload/p.jpg".
        string studentPhotoUrl = USERManager.GetUserPhotoURL(userID);
        studentPhotoUrl=studentPhotoUrl.TrimStart('/');
        // face_count counts FaceVerifyFail events. pass_count counts FaceVerifyFail events that
        // have no matching message. unResponedCount counts messages that have neither an extended
        // response nor a Response value.
        int face_count=0;
        int pass_count = 0;
        int unResponedCount = 0;

        // These are physical folders. Snapshot and face-compare files are grouped in one subfolder
        // per arrangement and student, named T{arrangeID}_S{userID}.
        string faceComparePath = Server.MapPath("~/StudentCenter/faceCollect/Cache");
        string screenshotPath = Server.MapPath("~/StudentCenter/Snapshot/Cache");
        foreach (ExamLog log in logs)
        {
            JsonObject json = new JsonObject();
            json["eventID"] = log.EventID;
            json["eventType"] = log.EventType;
            json["eventTypeName"] = ExamLog.GetEventTypeName(log.EventType,"");
            json.setAttribute("response", "");
      
            if (dicLogResponse.ContainsKey(log.EventType))
            {
                if (log.EventType == ExamLog.EnumType.FaceVerifyFail.ToString())
                {
                    face_count++;
                    // For arrangement 12 and student 345 the folder name is "T12_S345". The same
                    // name is reused below to build the relative URL that the client loads.
                    string photoPath = string.Format("T{0}_S{1}", log.TestArrangeID, log.StudentUserIDs);
                    string photoCompareFloder = Path.Combine(faceComparePath, photoPath);
                    if (Directory.Exists(photoCompareFloder))
                    {
                        String[] files = Directory.GetFiles(photoCompareFloder);
                        foreach (String file in files)
                        {
                            string path = file;

                            FileInfo fileInfo = new System.IO.FileInfo(path);
                            // A face-compare file matches when its last-write time is less than 30
                            // seconds after the event. No lower bound is applied, so a file
                            // written before the event also matches. For an event at 10:00:00, a
                            // file written at 10:00:20 gives 20 and matches, and one written at
                            // 09:50:00 gives -600 and matches too. When several files match, the
                            // last one in GetFiles order sets photo2.
                            TimeSpan ts = (fileInfo.LastWriteTime - log.EventTime);
                            if (ts.TotalSeconds < 30)
                            {
                                // photo1 is the registered student photo and photo2 is the
                                // captured face image, so the client can show them side by side.
                                json["photo1"] = studentPhotoUrl;
                                json["photo2"] = "StudentCenter/faceCollect/Cache/" + photoPath + "/" + fileInfo.Name;
                            }
                        }
                    }
                }

                if(log.EventType== ExamLog.EnumType.WindowChanged.ToString())
                {
                    string photoPath = string.Format("T{0}_S{1}", log.TestArrangeID, log.StudentUserIDs);
                    string photoSnapshotFloder = Path.Combine(screenshotPath, photoPath);
                    if(Directory.Exists(photoSnapshotFloder))
                    {
                        String[] files = Directory.GetFiles(photoSnapshotFloder);
                        foreach (String file in files)
                        {
                            string path = file;

                            FileInfo fileInfo = new System.IO.FileInfo(path);
                            // Window-change screenshots are matched on last-access time within 30
                            // seconds on either side of the event, so the range is -30 to +30. The
                            // first match fills photo1, and each later match overwrites photo2.
                            TimeSpan ts = (fileInfo.LastAccessTime - log.EventTime);
                            if (ts.TotalSeconds < 30 && ts.TotalSeconds>-30)
                            {
                                if (json.ContainsKey("photo1"))
                                {
                                    json["photo2"] = "StudentCenter/Snapshot/Cache/" + photoPath + "/" + fileInfo.Name;
                                }
                                else
                                {
                                    json["photo1"] = "StudentCenter/Snapshot/Cache/" + photoPath + "/" + fileInfo.Name;
                                }
                            }
                        }
                    }
                }

                // Find returns the first message with the same EventID, or null when the teacher
                // side never created one for this event.
                ExamMessage msg = myMsg.Find(msg1 => msg1.EventID == log.EventID);
                string msgOpt = "";
                if (msg != null)
                {
                    // A non-empty ResponseExt means the teacher already answered: "1" shows 已许可
                    // and "0" shows 已拒绝. Any other non-empty value leaves the response cell blank.
                    if (!string.IsNullOrEmpty(msg.ResponseExt))
                    {
                        if (msg.ResponseExt == "1")
                        {
                            msgOpt = "已许可";
                        }
                        if (msg.ResponseExt == "0")
                        {
                            msgOpt = "已拒绝";
                        }
                    }
                    else
                    {
                        // With no extended response and Response still 0, the event is waiting for
                        // the teacher. It is counted, and the cell receives accept/reject buttons
                        // whose lay-event names the client table handles.
                        if (msg.Response == 0)
                        {
                            unResponedCount++;
                            msgOpt = "<button class='layui-btn layui-btn-xs layui-btn-primary layui-border-blue' lay-event='accept'>许可</button><button class='layui-btn layui-btn-xs layui-btn-primary layui-border-red' lay-event='reject'>拒绝</button>";
                        }
                    }
                }
                else
                {
                    // A failed face check with no message at all is counted in pass_count. That
                    // counter is kept separately from face_count, which counts every failed face
                    // check.
                    if (log.EventType.Equals(ExamLog.EnumType.FaceVerifyFail.ToString()))
                    {
                        pass_count++;
                    }
                }
                // Only face and window events have images worth comparing, so only they get the
                // comparison button.
                if (log.EventType.Equals(ExamLog.EnumType.FaceVerifyFail.ToString()) || log.EventType.Equals(ExamLog.EnumType.WindowChanged.ToString()))
                {
                    string snapOpt = "<button class='layui-btn layui-btn-xs layui-btn-primary ' lay-event='ImageCompare'>对比图</button>";
                    json.setAttribute("snap", snapOpt);
                }
                // This overwrites the empty response set when the row was created. Events not in
                // dicLogResponse never reach this line and keep "".
                json.setAttribute("response", msgOpt);
            }
            json["eventInfo"] = log.EventInfo;
            json["eventTime"] = log.EventTime.ToString("yyyy-MM-dd HH:mm:ss");
            lstJson.Add(json);
        }

        // The result carries code 0 and a data array, which is the row format the client table
        // reads. The counters sit beside them so the page can show totals without a second
        // request.
        JsonObject jsonRes = new JsonObject();
        jsonRes["success"] = true;
        jsonRes.setAttribute("data", lstJson);
        jsonRes.setAttribute("code", 0);
        jsonRes.setAttribute("photoUrl", studentPhotoUrl);
        jsonRes.setAttribute("faceverify_count", face_count);
        jsonRes.setAttribute("facepass_count", pass_count);
        jsonRes.setAttribute("unresponsed_count", unResponedCount);
        jsonRes.setAttribute("msg_count", lstJson.Count);
        try
        {
            
            // snap_count is the number of files in the student's snapshot folder. If the folder
            // does not exist, GetFiles throws, the empty catch swallows it, and snap_count is
            // simply left out of the reply instead of being 0.
            string snapshotPath = Server.MapPath("~/StudentCenter");
            snapshotPath = Path.Combine(snapshotPath, "Snapshot\\Cache\\T" + arrangeID + "_S" + userID);
            String[] files = System.IO.Directory.GetFiles(snapshotPath);
            String currentURL = HttpContext.Current.Request.ApplicationPath;
            if (currentURL.Equals("/"))
            {
                currentURL = "";
            }
            string snapshotUrl = currentURL + "/StudentCenter/Snapshot/Cache/T" + arrangeID + "_S" + userID;
            jsonRes.setAttribute("snap_count", files.Length);
        }
        catch (Exception)
        {
        }
        Response.Write(jsonRes.ToString());
    }

    /// <summary>
    /// 获得考生信息列表，封闭机考的需求
    /// </summary>
    private void GetOsceTestStudentList()
    {
        // Produces the same monitor list as GetStudentList, with the same permission check,
        // paging, filters, mirror sync and status counts. The difference is that rows are built as
        // JsonObject instances, and each row carries an exam_token for re-login on the closed-exam
        // client. The reply is never wrapped in a JSONP callback.
        Logger.Log(Logger.LEVEL.ERROR, "调试TestStudent.GetOsceTestStudentList", "Form:" + Request.Form.ToString());
        // deviceid is forced to a non-null string because it goes into every row's token. A
        // request without it produces tokens with an empty device id.
        string deviceid = Request["deviceid"];
        if (string.IsNullOrEmpty(deviceid))
        {
            deviceid = "";
        }
        int arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
        string studentState = Request.Form["studentState"];
        // The login user id decides access. Admins skip the check. Everyone else must be in the
        // arrangement's monitor-teacher list or be its AdminUserID, where 0 means no admin is set.
        // Otherwise a failure object is written and the method returns.
        int UserID = LoginChecker.GetUserID();

        //非管理员权限
        List<int> roles = USERROLEManager.GetRoles(UserID);
        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            List<int> teachers = TestArrangeManager.GetMonitorTeacherList(arrangeID);
            TestArrange testArrange = CacheManager.GetCache_TestArrange(arrangeID);
            if (testArrange.AdminUserID != 0)
            {
                teachers.Add(testArrange.AdminUserID);
            }
            if (!teachers.Contains(UserID))
            {
                Response.Write("{\"success\":false,\"msg\":\"非法请求！没有考试监控权限！\"}");
                Logger.Log(Logger.LEVEL.ERROR, "GetStudentList", "非法请求，loginUserID:" + UserID + ",Form:" + Request.Form.ToString());
                return;
            }
        }

        // Paging defaults to the first 100 students. start and limit are positions in the roster's
        // enumeration order, not user ids. A non-numeric value throws and is reported by
        // Page_Load.
        int start = 0;
        int limit = 100;
        if (!string.IsNullOrEmpty(Request["start"]))
        {
            start = Convert.ToInt32(Request["start"]);
        }
        if (!string.IsNullOrEmpty(Request["limit"]))
        {
            limit = Convert.ToInt32(Request["limit"]);
        }
     
        string param = Request["param"];
        // The TestStudentModify session flag is cleared on every call and set to true again only
        // when a filter param is supplied. After this call, the flag tells whether the last list
        // request was filtered.
        bool isModify=Convert.ToBoolean(Session["TestStudentModify"]);
       
        Session["TestStudentModify"] = false;
        Dictionary<string, string> conditions = new Dictionary<string, string>();
        // param is a JSON object of filter fields, and fields with empty values are ignored. A
        // userGroupID other than "root" becomes a comma list holding the group itself plus, when
        // the AdminSubGroup setting is on, its descendant groups. For example, group 5 with
        // children 7 and 9 gives "5,7,9", in whatever order GetTreeChildren adds them. Any other
        // field is passed to the search unchanged.
        if (!string.IsNullOrEmpty(param))
        {
            JsonObject json = (JsonObject)JsonTextParser.ParseText(param);

            foreach (KeyValuePair<string, object> kv in json.Attributes)
            {
                if (!string.IsNullOrEmpty(kv.Value.ToString()))
                {
                    if (kv.Key.ToString().Equals("userGroupID") && !kv.Value.ToString().Equals("root"))
                    {//查询考生所在组别
                        List<int> ids = new List<int>();
                        int parentID = Convert.ToInt32(kv.Value.ToString());
                        ids.Add(parentID);
                        bool isInSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);
                        if (isInSubGroup)
                        {
                            List<GROUPINFO> cacheGroups = CacheManager.GetCache_Groups();
                            GROUPROLEManager.GetTreeChildren(parentID, cacheGroups, ids);
                        }
                        string groupIDs = string.Empty;
                        foreach (int groupID in ids)
                        {
                            groupIDs += groupID + ",";
                        }
                        conditions.Add(kv.Key, groupIDs.TrimEnd(','));

                    }
                    else
                    {
                        conditions.Add(kv.Key, kv.Value.ToString());
                    }
                 
                }
            }
            Session["TestStudentModify"] = true;
            isModify = Convert.ToBoolean(Session["TestStudentModify"]);
        }

        // Two views of the same students, both keyed by StudentUserID. local_TestStudent is loaded
        // from Redis and receives the mirror updates below. dicStudent is the arrangement cache,
        // which decides enumeration order, paging and the status tally. A row shows the Redis
        // record only when that record is newer.
        Dictionary<int, TestStudent> local_TestStudent = CacheManager.LoadRedisTestStudents(arrangeID);
        Dictionary<int, TestStudent> dicStudent = CacheManager.GetCache_TestStudents(arrangeID);

        Dictionary<int, TestStudent> dicstudentConditions = null;
        if (conditions != null && conditions.Count > 0)
        {//获得与搜索条件一致的考生
            // dicstudentConditions is null when no filter was given. Otherwise it holds only the
            // students that match, and rows are produced only for ids found in it.
            dicstudentConditions = TestController.LoadTestStudent(arrangeID, conditions);
        }
        int paperID = 0;
        // The paper id for the tokens is taken from the first cached student only. An empty
        // arrangement leaves it at 0.
        foreach (TestStudent student in dicStudent.Values)
        {
            paperID = student.PaperID;
            break;
        }

        // count_Status1 to count_Status5 follow the meanings noted where they are written into the
        // reply. count_EveryStatus is replaced by the roster size at the end.
        int count_EveryStatus = 0;
        int count_Status1 = 0;
        int count_Status2 = 0;
        int count_Status3 = 0;
        int count_Status4 = 0;
        int count_Status5 = 0;

        List<JsonObject> lstRows = new List<JsonObject>();
        int pageIndex = 0;
        #region 从子服务器同步考试数据
        bool module_MultiServer = false;
        // The Modules setting is a JSON object. MultiServer is read only when that key is present;
        // otherwise the flag stays false.
        string ModulesConfig = ConfigManager.GetConfig("Modules");
        if (!string.IsNullOrEmpty(ModulesConfig))
        {
            JsonObject jsonModule = (JsonObject)JsonTextParser.ParseText(ModulesConfig);

            if(jsonModule.ContainsKey("MultiServer"))
            {
                module_MultiServer = Convert.ToBoolean(jsonModule.getAttribute("MultiServer"));
            }
        }
        Logger.Log(Logger.LEVEL.DEBUG, "GetStudentList", "module_MultiServer:" + module_MultiServer);
        //如果有多线路，则需要从其他线路同步考试数据
        bool reload = false;
        // reload comes only from the form and is forwarded to each mirror as "True" or "False",
        // which is what Convert.ToString gives for a bool.
        string queryReload = Request.Form["reload"];
        if (!string.IsNullOrEmpty(queryReload))
        {
            reload = Convert.ToBoolean(queryReload);
        }

        Dictionary<string, string> para = new Dictionary<string, string>();

        // These fields form the body posted to every mirror's MultiServer.aspx. The server serial
        // number and the master token identify this server to the mirror, and teacherUserID tells
        // the mirror who is monitoring.
        para.Add("action", "GetMoniterStudentList");
        para.Add("arrangeID", arrangeID.ToString());
        para.Add("serversn", BLLUtil.GetServerSN());
		para.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
        para.Add("teacherUserID", UserID.ToString());
        para.Add("reload", Convert.ToString(reload));

		List<int> userIDs = new List<int>();
		int indexUserID = 0;
		// Collects the user ids in the current page window by plain position in dicStudent, so the
		// mirrors return data only for those students. With start 100 and limit 100, positions 100
		// to 199 are sent. This window ignores the filter and the state choice, which only affect
		// the rows built later. A repeated id is logged and sent once.
		foreach (TestStudent student in dicStudent.Values)
		{//绘制考生列表
			if (indexUserID >= start && indexUserID < start + limit)
			{
				if (!userIDs.Contains(student.StudentUserID))
					userIDs.Add(student.StudentUserID);
				else
				{
					Logger.Log(Logger.LEVEL.ERROR, "GetStudentList", student.StudentUserID + "userID已经存在.");
				}

			}
			indexUserID++;
		}
		para.Add("StudentUserIDs", Util.Join(",", userIDs));

        Logger.Log(Logger.LEVEL.INFO, "TestStdudent调试", "testState:" + studentState);
        para.Add("testState", studentState);
        para.Add("start", start.ToString());

        //可同时访问多个镜像服务器

        int Multi_counK_online = 0;
        int Multi_counK_offline = 0;
        int Multi_count_logined = 0;
        int Multi_count_submitted =0;

        List<ServerConfig> servers = ServerConfigManager.GetServerConfig();
        // Mirrors are queried only when more than one server is configured. Servers that are
        // disabled, have no type, are of type master or data, or have Status "0" are skipped, so
        // only active mirror-type entries are asked. Each server is queried in turn, one after
        // another.
        if (servers.Count > 1)
        {
            foreach (ServerConfig server in servers)
            {
                if (Convert.ToBoolean(server.Enabled))
                {
                    if(string.IsNullOrEmpty(server.Type))
                    {
                        continue;
                    }
                    if (ServerConfig.Enum_ServerMode.master.ToString().Equals(server.Type,StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    if (ServerConfig.Enum_ServerMode.data.ToString().Equals(server.Type, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    DateTime start_time = DateTime.Now;
                    if (server.Status == "0")
                    {
                        continue;
                    }

                    try
                    {
                        // InnerUrl, when set, takes precedence over Url for this call. Elsewhere
                        // in the page, the student's ServerName is compared with server.Url, not
                        // with InnerUrl.
                        string url = server.Url;
                        if (!string.IsNullOrEmpty(server.InnerUrl))
                        {
                            url = server.InnerUrl;
                        }
                        string post_url = url + "/CommonService/MultiServer.aspx";
                        string result = HttpUtil.Post(post_url, para);

                        // A reply that does not start with "{" is treated as a failure and logged,
                        // and that server contributes nothing. The same happens when the reply's
                        // success field is false.
                        if (result.StartsWith("{"))
                        {
                            JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
                            bool isSuccess = Convert.ToBoolean(json.getAttribute("success"));
                            if (isSuccess)
                            {
                                JsonArray data = json.getAttribute("data") as JsonArray;

                                Logger.Log(Logger.LEVEL.INFO, "调试GetMoniterStudentList", "请求：Mirror_url:" + post_url + "，获得学员数量：" + data.Items.Count);
                                //循环数据，更新相应的值
                                foreach (var item in data.Items)
                                {
                                    JsonObject info = item as JsonObject;
                                    int userID = Convert.ToInt32(info.getAttribute("StudentUserID"));
                                    // Both dictionaries are indexed directly. A mirror id missing
                                    // from either one throws, which ends this server's loop in the
                                    // catch below and marks the server as offline.
                                    TestStudent student_multi = local_TestStudent[userID];
                                    TestStudent student = dicStudent[userID];
                                    string strLastUpdated = info.getAttribute("LastUpdated").ToString();
                                    DateTime dtLastUpdated = Convert.ToDateTime(strLastUpdated);

                                    // Freshness rule: a mirror record is dropped only when its
                                    // LastUpdated is older than the Redis copy, unless the Redis
                                    // copy has CommitStatus above 0, no BeginTime and TimeSpell at
                                    // most 0, in which case it is applied anyway. Equal timestamps
                                    // are applied. For example, a mirror record stamped 10:05
                                    // against a Redis copy stamped 10:06 is skipped unless that
                                    // special state holds.
                                    if (dtLastUpdated > student_multi.LastUpdated)
                                    {
                                        //新版本
                                    }
                                    else if ((student_multi.CommitStatus > 0 && student_multi.BeginTime.HasValue==false) && student_multi.TimeSpell <= 0)
                                    {
                                        //这种情况计算超时交卷时，主服务器下发一次，然后子服务器请求刷新
                                    }else if(dtLastUpdated<student_multi.LastUpdated)
                                    {//时间老的放弃

                                        continue;
                                    }
                                    // The Redis copy always takes the mirror's Url. The cache
                                    // record and the database are updated only when the bound
                                    // server changes, so repeated polls do not rewrite the same
                                    // ServerName.
                                    student_multi.ServerName = server.Url;

                                    if(student.ServerName!=server.Url)
                                    {
                                        TestPaperStudents.UpdateStudentServerName(student.TestArrangeID, server.Url, student.StudentUserID.ToString());
                                        student.ServerName = server.Url;
                                    }

                                    // The fields below are copied only when the mirror sent a
                                    // non-empty value, so a blank field from the mirror never
                                    // clears what is already known.
                                    if (info.ContainsKey("snapcount"))
                                    {
                                        student_multi.SnapCount = Convert.ToInt32(info.getAttribute("snapcount"));
                                    }          
                                    if (!string.IsNullOrEmpty(strLastUpdated))
                                    {
                                        student_multi.LastUpdated = Convert.ToDateTime(strLastUpdated);
                                    }
                                    Logger.Log(Logger.LEVEL.DEBUG, "调试", "写CurrentServer,studentname::" + student.UserName + "server.Url:" + server.Url + "写LastUpdated:" + strLastUpdated);

                                    if (info.getAttribute("LoginTime") != null)
                                    {
                                        student_multi.LoginTime = Convert.ToDateTime(info.getAttribute("LoginTime"));
                                    }
                                    string strLoginTimes = info.getAttribute("LoginTimes").ToString();
                                    if (!string.IsNullOrEmpty(strLoginTimes))
                                    {
                                        student_multi.LoginTimes = Convert.ToInt32(strLoginTimes);
                                    }
                                    string strCurPosition = info.getAttribute("CurPosition").ToString();
                                    if (!string.IsNullOrEmpty(strCurPosition))
                                    {
                                        student_multi.CurPosition = strCurPosition;
                                    }
                                    string strFinishedProblems = info.getAttribute("FinishedProblems").ToString();
                                    if (!string.IsNullOrEmpty(strFinishedProblems))
                                    {
                                        student_multi.FinishedProblems = Convert.ToInt32(strFinishedProblems);
                                    }
                                    string strStatus = info.getAttribute("Status").ToString();
                                    if (!string.IsNullOrEmpty(strStatus))
                                    {
                                        student_multi.Status = strStatus;
                                    }
                                    if (info.getAttribute("BeginTime") != null)
                                    {
                                        string strBeginTime = info.getAttribute("BeginTime").ToString();
                                        if (!string.IsNullOrEmpty(strBeginTime))
                                        {
                                            student_multi.BeginTime = Convert.ToDateTime(strBeginTime);
                                        }
                                    }
                                    if (info.getAttribute("CommitTime") != null)
                                    {
                                        student_multi.CommitTime = Convert.ToDateTime(info.getAttribute("CommitTime"));
                                    }
                                    string strCommitStatus = info.getAttribute("CommitStatus").ToString();
                                    if (!string.IsNullOrEmpty(strCommitStatus))
                                    {
                                        // CommitStatus is taken from the mirror only while the
                                        // Redis copy still shows 0, so the first submit seen wins.
                                        // The cache record stores it plus 1000, so a mirror status
                                        // of 1 becomes 1001. That keeps mirror submissions out of
                                        // the local submitted tally, which requires CommitStatus
                                        // below 100; they are counted through the mirror totals
                                        // instead. The result is saved through
                                        // UpdateStudentCommitInfo.
                                        if (student_multi.CommitStatus == 0)
                                        {
                                            student_multi.CommitStatus = Convert.ToInt32(strCommitStatus);
                                            if (student_multi.CommitStatus > 0)
                                            {
                                                student.CommitStatus = student_multi.CommitStatus+1000;
                                                student.CommitTime = student_multi.CommitTime;
                                                ExamControlManager.UpdateStudentCommitInfo(student_multi.TestArrangeID, student_multi.StudentUserID,student.CommitStatus,student_multi.Status);
                                            }
                                        }
                                    }
                                    string strTimeSpell = info.getAttribute("TimeSpell").ToString();
                                    if (!string.IsNullOrEmpty(strTimeSpell))
                                    {
                                        student_multi.TimeSpell = Convert.ToInt32(strTimeSpell);
                                    }
                                }

                                // Each mirror sends its own per-status totals. They are summed
                                // across mirrors and added to the local tallies at the end. Note
                                // that count_online feeds Multi_counK_online, and count_logined
                                // feeds Multi_count_logined.
                                if (json.ContainsKey("count_online"))
                                {
                                    int count_logined = Convert.ToInt32(json.getAttribute("count_online"));
                                    int count_offline = Convert.ToInt32(json.getAttribute("count_offline"));
                                    int count_logined2 = Convert.ToInt32(json.getAttribute("count_logined"));
                                    int count_submited = Convert.ToInt32(json.getAttribute("count_submitted"));
                                    Multi_counK_online += count_logined;
                                    Multi_counK_offline += count_offline;
                                    Multi_count_logined += count_logined2;
                                    Multi_count_submitted += count_submited;
                                    Logger.Log(Logger.LEVEL.INFO, "调试GetStudentList_Mirror", "线路：" + server.Name + ",在线：" + count_logined + ",离线:"+count_offline+",登录:"+ count_logined2 +",交卷:"+ count_submited);
                                }
                            }
                            else
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx>GetStudentList", "从子服务器同步考试数据访问异常：result:" + result);
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx>GetStudentList", "从子服务器同步考试数据访问异常：result:" + result);
                        }
                
                    }
                    catch(Exception exa)
                    {
                        // Any failure with this mirror, including a bad reply or a missing student
                        // id, disables it in memory and sets its Status to '0' in serverconfig by
                        // url. Later list requests then skip it at the Status check until
                        // something sets the status back.
                        server.Enabled = 0;
                        const string update_student_sql = "update  serverconfig set [Status]='0' where [url]=@url";
                        IDBHelper helper = DBUtil.GetInstance();
                        helper.ExecuteNonQuery(update_student_sql, helper.MakeInParam("url", server.Url));
                        Logger.Log(Logger.LEVEL.ERROR, "GetStudentList", server.Url + "访问异常，" + exa.Message + exa.StackTrace);
                    }
                    
                    // The time is measured from just before the Status check, so it covers the
                    // request, parsing and updates for this one mirror.
                    TimeSpan tsi = DateTime.Now - start_time;
                    Logger.Log(Logger.LEVEL.DEBUG, "GetStudentListFromSubServer", "从子服务器同步考生列表，总计用时:" + tsi.TotalMilliseconds + "毫秒。");
                }
            }
        }
        #endregion

        //获得主服务器监管信息

        List<JsonObject> Exam_UnResponseMessage_Files = new List<JsonObject>();
        // GetTeacherUnResponedMessage stores this list under Exam_UnResponseMessage_{arrangeID}.
        // Until that handler has run in this session, the list is empty and every msgcount is 0.
        if (Session["Exam_UnResponseMessage_" + arrangeID] != null)
        {
            Exam_UnResponseMessage_Files = Session["Exam_UnResponseMessage_" + arrangeID] as List<JsonObject>;
        }

        foreach (var studentKV in  dicStudent.Values)
        {
            //在salve服务器上查找到考生考试信息
            TestStudent student_local = studentKV;
            TestStudent student_multi = null;
            if (local_TestStudent.ContainsKey(student_local.StudentUserID))
            {
                student_multi = local_TestStudent[student_local.StudentUserID];
            }

            // A row is built only inside the window [start, start+limit). Students outside the
            // window are still counted in the status tally at the bottom of the loop.
            if (pageIndex >= start && pageIndex < start + limit)
            {
                JsonObject json = new JsonObject();
                if (dicstudentConditions != null && !dicstudentConditions.ContainsKey(student_local.StudentUserID))
                {
                    // continue skips the pageIndex increment and the status tally for this
                    // student. A filtered-out student inside the window therefore does not use up
                    // a window slot, and the window reaches further into the roster. For example,
                    // with start 0 and limit 100, if the first 10 students fail the filter, rows
                    // can come from positions up to 109.
                    continue;
                }

                // The Redis record is shown only when it has a real status other than 未登录 and is
                // newer than the cache record. Otherwise the cache record is shown by the else
                // branch.
                if (student_multi != null && !string.IsNullOrEmpty(student_multi.Status) && student_multi.Status != "未登录"&&student_multi.LastUpdated>student_local.LastUpdated)
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "GetStudentList输出", "student_multi信息:StudentUserID:" + student_multi.StudentUserID + ",ServerName:" + student_multi.ServerName + ",Status:" + student_multi.Status + ",TimeSpell:" + student_multi.TimeSpell);
                    json.setAttribute("userID", student_multi.StudentUserID);
                    json.setAttribute("userName", USERManager.RemoveBranchCodePrefix(student_multi.UserName));
                    json.setAttribute("trueName", student_multi.ChineseName);
                    // Backslashes in group names are doubled before the value is stored in the
                    // row.
                    json.setAttribute("groupName", student_multi.GroupNames.Replace("\\", "\\\\"));
                    json.setAttribute("haveAnswerCount", student_multi.FinishedProblems.ToString());
                    int unAnswerCount = student_multi.TotalProblems - student_multi.FinishedProblems;
                    json.setAttribute("totalProblems", student_multi.TotalProblems.ToString());
                    json.setAttribute("unAnswerCount", unAnswerCount.ToString());
                    json.setAttribute("destriPosition", student_multi.Position);
                    // PositionInfo is an HTML fragment for the position column. It starts with the
                    // assigned seat, Position, in grey; then comes a device icon, then the current
                    // seat, then a server badge.
                    string PositionInfo = "";
                    if (!string.IsNullOrEmpty(student_local.Position))
                    {
                        PositionInfo = "<span style='color:#C2C2C2;'>限:" + student_local.Position + "</span>";
                    }

                    // Device is a JSON string with type and ver fields. Only type "app3" gets the
                    // phone icon, and other types get an icon element with no icon class. The
                    // version is kept as an attribute on the element.
                    if (!string.IsNullOrEmpty(student_multi.Device))
                    {
                        if (!string.IsNullOrEmpty(student_multi.Device) && student_multi.Device.StartsWith("{"))
                        {
                            JsonObject jsonDev = JsonTextParser.ParseText(student_multi.Device) as JsonObject;

                            string devType = jsonDev.getAttribute("type").ToString();
                            string devIcon = "";
                            string devVer = jsonDev.getAttribute("ver").ToString();
                            if ("app3".Equals(devType))
                                devIcon = "layui-icon-cellphone";
                            string devStr = "<i class=\"layui-icon " + devIcon + "\" ver=\"" + devVer + "\"></i>";
                            PositionInfo = PositionInfo + (devStr);
                        }
                    }
                    // When an assigned seat exists and differs from the current seat, the current
                    // seat is shown in red, so the teacher can see a student sitting elsewhere.
                    // The current seat is HTML-encoded in the red and no-assignment cases.
                    if (!string.IsNullOrEmpty(student_multi.CurPosition))
                    {
                        if (!string.IsNullOrEmpty(student_local.Position))
                        {
                            if (student_local.Position.Equals(student_multi.CurPosition))
                            {
                                PositionInfo = PositionInfo + student_multi.CurPosition + "|" + PositionInfo;
                            }
                            else
                            {
                                PositionInfo = PositionInfo + "<span style='color:red'>" + HttpUtility.HtmlEncode(student_multi.CurPosition) + "</span>|" + PositionInfo;
                            }
                        }
                        else
                        {
                            PositionInfo = PositionInfo + HttpUtility.HtmlEncode(student_multi.CurPosition);
                        }

                        // A badge with the server's name is added when the student's server is
                        // found in the server list and is not named "master". Students on the
                        // master server therefore show no badge.
                        string curServerUrl = student_multi.ServerName;
                        ServerConfig targetServer = servers.Find(server => server.Url == curServerUrl);
                        if (targetServer != null)
                        {
                            if (targetServer.Name != "master")
                            {
                                PositionInfo = PositionInfo + "|<span class='layui-badge-rim'>" + targetServer.Name + "</span>";
                            }
                        }
                    }
                    json.setAttribute("PositionInfo", PositionInfo);
                    json.setAttribute("curPosition", student_multi.CurPosition);
                    json.setAttribute("loginTimes", student_multi.LoginTimes);
                    json.setAttribute("addTime", student_multi.AddTime);
                    json.setAttribute("snapcount", student_multi.SnapCount);
                    int IssueCount = 0;

                    // msgcount is the number of cached unanswered requests whose userID equals
                    // this student. The session list can hold entries for other students and other
                    // sources, so the filter is needed.
                    List<JsonObject> userIssue = Exam_UnResponseMessage_Files.FindAll(js => Convert.ToInt32(js.getAttribute("userID")) == student_multi.StudentUserID);
                    IssueCount = userIssue.Count;
                    json.setAttribute("msgcount", IssueCount);

                    string StartExamTime = string.Empty;
                    if (student_multi.BeginTime.HasValue)
                    {
                        StartExamTime = student_multi.BeginTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.setAttribute("startExamTime", StartExamTime);
                    string CommitExamTime = string.Empty;
                    if (student_multi.CommitTime.HasValue)
                    {
                        CommitExamTime = student_multi.CommitTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.setAttribute("commitTime", CommitExamTime);
                    // TimeSpell is a count of seconds shown as day, hour, minute and second parts,
                    // with zero parts left out. For example, 3725 becomes 1时2分5秒, 3600 becomes 1时,
                    // and 0 becomes "0".
                    TimeSpan ts = TimeSpan.FromSeconds(student_multi.TimeSpell);
                    string TimeSpell = string.Empty;
                    TimeSpell = TimeSpell + (ts.Days > 0 ? ts.Days + "天" : "");
                    TimeSpell = TimeSpell + (ts.Hours > 0 ? ts.Hours + "时" : "");
                    TimeSpell = TimeSpell + (ts.Minutes > 0 ? ts.Minutes + "分" : "");
                    TimeSpell = TimeSpell + (ts.Seconds > 0 ? ts.Seconds + "秒" : "");
                    if (string.IsNullOrEmpty(TimeSpell))
                    {
                        TimeSpell = "0";
                    }
                    json.setAttribute("timeSpell", TimeSpell);

                    // Liveness is judged from LastUpdated with a 100-second limit. 考试中 with no
                    // update for more than 100 seconds is shown as 离线. 离线 with an update less than
                    // 100 seconds ago is shown as 考试中. Exactly 100 seconds leaves the status
                    // unchanged. The record object itself is changed, not just the output.
                    if ("考试中".Equals(student_multi.Status))
                    {
                        ts = DateTime.Now - student_multi.LastUpdated;
                        if (ts.TotalSeconds > 100)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "调试", ",Status变更：" + student_multi.Status + "离线");
                            student_multi.Status = "离线";
                        }
                    }
                    if ("离线".Equals(student_multi.Status))
                    {
                        ts = DateTime.Now - student_multi.LastUpdated;
                        if (ts.TotalSeconds < 100)
                        {
                            student_multi.Status = "考试中";
                        }
                    }

                    // An empty status is shown as 未登录, which matches the value the tally and the
                    // state filter compare against.
                    if (string.IsNullOrEmpty(student_multi.Status))
                    {
                        student_multi.Status = "未登录";
                    }
                    json.setAttribute("studentState", student_multi.Status);

                    bool isUseClient = false;
                    if (!string.IsNullOrEmpty(student_multi.UseClient))
                    {
                        isUseClient = true;
                    }
                    json.setAttribute("isUseClient", isUseClient);

                    json.setAttribute("score", student_multi.Score);
                    
                    json.setAttribute("userPic", GetUserPic(student_local.StudentUserID));

                    // The exam_token is a JWT carrying the paper, arrangement, student and device
                    // ids. It is made fresh for every row on every request.
                    Dictionary<string, object> tokenDic = new Dictionary<string, object>();
                    tokenDic.Add("paperid", paperID);
                    tokenDic.Add("arrangeid", arrangeID);
                    tokenDic.Add("userid", student_local.StudentUserID);
                    tokenDic.Add("deviceid", deviceid);
                    Nature.Token.JWTToken token = new Nature.Token.JWTToken();
                    string str_token = token.CreateToken(tokenDic);
                    json.setAttribute("exam_token", str_token);

                    // The state filter ignores full-width colons around the value, so "：考试中"
                    // matches 考试中. A null value or "全部" keeps every row; otherwise the row is
                    // added only when the trimmed status matches exactly.
                    if (((studentState == null) || (studentState.Trim('：') == "全部")))
                    {
                        lstRows.Add(json);
                    }
                    else
                    {
                        if (studentState.Trim('：') == student_multi.Status.Trim())
                        {
                            lstRows.Add(json);
                        }
                    }

                }
                else
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "GetStudentList输出", "student_local信息:StudentUserID:" + student_local.StudentUserID + ",ServerName:" + student_local.ServerName + ",Status:" + student_local.Status + ",TimeSpell:" + student_local.TimeSpell);
                    json.setAttribute("userID", student_local.StudentUserID);
                    json.setAttribute("userName", USERManager.RemoveBranchCodePrefix(student_local.UserName));
                    json.setAttribute("trueName", student_local.ChineseName);
                    json.setAttribute("groupName", student_local.GroupNames.Replace("\\", "\\\\"));
                    json.setAttribute("haveAnswerCount", student_local.FinishedProblems.ToString());
                    int unAnswerCount = student_local.TotalProblems - student_local.FinishedProblems;
                    json.setAttribute("totalProblems", student_local.TotalProblems.ToString());
                    json.setAttribute("unAnswerCount", unAnswerCount.ToString());
                    json.setAttribute("destriPosition", student_local.Position);

                    // The cache branch recounts snapshots from the student's folder on disk. If
                    // the folder does not exist, the SnapCount already stored on the record is
                    // sent.
                    string snapshotPath = Server.MapPath("~/StudentCenter");
                    snapshotPath = Path.Combine(snapshotPath, "Snapshot\\Cache\\T" + arrangeID + "_S" + student_local.StudentUserID);
                    if (Directory.Exists(snapshotPath))
                    {
                        String[] files = System.IO.Directory.GetFiles(snapshotPath);
                        student_local.SnapCount = files.Length;
                    }
                    json.setAttribute("snapcount", student_local.SnapCount);

                    int IssueCount = 0;
                    List<JsonObject> userIssue = Exam_UnResponseMessage_Files.FindAll(js=>Convert.ToInt32(js.getAttribute("userID"))==student_local.StudentUserID);
                    IssueCount = userIssue.Count;
                    json.setAttribute("msgcount", IssueCount);

                    json.setAttribute("destriPosition", student_local.Position);
                    string PositionInfo = "";
                    if (!string.IsNullOrEmpty(student_local.Position))
                    {
                        PositionInfo = "<span style='color:#C2C2C2;'>限:" + student_local.Position + "</span>";
                    }
                    if (!string.IsNullOrEmpty(student_local.Device))
                    {
                        if (!string.IsNullOrEmpty(student_local.Device) && student_local.Device.StartsWith("{"))
                        {
                            JsonObject jsonDev = JsonTextParser.ParseText(student_local.Device) as JsonObject;

                            string devType = jsonDev.getAttribute("type").ToString();
                            string devIcon = "";
                            string devVer = jsonDev.getAttribute("ver").ToString();
                            if ("app3".Equals(devType))
                                devIcon = "layui-icon-cellphone";
                            string devStr = "<i class='layui-icon " + devIcon + "' ver='" + devVer + "'></i>";
                            PositionInfo = PositionInfo + (devStr);
                        }
                    }
                    if (!string.IsNullOrEmpty(student_local.CurPosition))
                    {

                        if (!string.IsNullOrEmpty(student_local.Position))
                        {
                            if (student_local.Position.Equals(student_local.CurPosition))
                            {
                                PositionInfo = PositionInfo + student_local.CurPosition + "|" + PositionInfo;
                            }
                            else
                            {
                                PositionInfo = PositionInfo + "<span style='color:red'>" + HttpUtility.HtmlEncode(student_local.CurPosition) + "</span>|" + PositionInfo;
                            }
                        }
                        else
                        {
                            PositionInfo = PositionInfo + HttpUtility.HtmlEncode(student_local.CurPosition);
                        }

                        if (!string.IsNullOrEmpty(student_local.CurPosition))
                        {
                            string curServerUrl = student_local.ServerName;
                            ServerConfig targetServer = servers.Find(server => server.Url == curServerUrl);
                            if (targetServer != null)
                            {
                                if (targetServer.Name != "master")
                                {
                                    PositionInfo = PositionInfo + "|<span class='layui-badge-rim'>" + targetServer.Name + "</span>";
                                }
                            }
                        }
                    }
                    json.setAttribute("PositionInfo", PositionInfo);
                    json.setAttribute("curPosition", student_local.CurPosition);
                    json.setAttribute("loginTimes", student_local.LoginTimes);
                    json.setAttribute("addTime", student_local.AddTime);

                    string StartExamTime = string.Empty;
                    if (student_local.BeginTime.HasValue)
                    {
                        StartExamTime = student_local.BeginTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.setAttribute("startExamTime", StartExamTime);

                    string CommitExamTime = string.Empty;
                    if (student_local.CommitTime.HasValue)
                    {
                        CommitExamTime = student_local.CommitTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.setAttribute("commitTime", CommitExamTime);
                    TimeSpan ts = TimeSpan.FromSeconds(student_local.TimeSpell);
                    string TimeSpell = string.Empty;
                    TimeSpell = TimeSpell + (ts.Days > 0 ? ts.Days + "天" : "");
                    TimeSpell = TimeSpell + (ts.Hours > 0 ? ts.Hours + "时" : "");
                    TimeSpell = TimeSpell + (ts.Minutes > 0 ? ts.Minutes + "分" : "");
                    TimeSpell = TimeSpell + (ts.Seconds > 0 ? ts.Seconds + "秒" : "");
                    if (string.IsNullOrEmpty(TimeSpell))
                    {
                        TimeSpell = "0";
                    }
                    json.setAttribute("timeSpell", TimeSpell);

                    if ("考试中".Equals(student_local.Status))
                    {
                        ts = DateTime.Now - student_local.LastUpdated;
                        if (ts.TotalSeconds > 100)
                        {
                            student_local.Status = "离线";
                        }
                    }
                    if ("离线".Equals(student_local.Status))
                    {
                        ts = DateTime.Now - student_local.LastUpdated;
                        if (ts.TotalSeconds < 100)
                        {
                            student_local.Status = "考试中";
                        }
                    }
                    if (string.IsNullOrEmpty(student_local.Status))
                    {
                        student_local.Status = "未登录";
                    }
                    // The shown state can differ from Status. 已交卷 with CommitStatus 5 is shown as
                    // 扫码交卷, and CommitStatus 2 is shown as 违纪 whatever the status. The state
                    // filter below still compares the raw Status.
                    string Status = student_local.Status;
                    if ("已交卷".Equals(student_local.Status))
                    {
                        if(student_local.CommitStatus==5)
                        {
                            Status = "扫码交卷";
                        }
                    }
                    if (student_local.CommitStatus == 2)
                    {
                        Status = "违纪";
                    }
                    json.setAttribute("studentState", Status);

                    bool isUseClient = false;
                    if (!string.IsNullOrEmpty(student_local.UseClient))
                    {
                        isUseClient = true;
                    }
                    // In this branch isUseClient is sent as the string "true" or "false", while
                    // the Redis branch sends a boolean. Client code must accept both forms.
                    json.setAttribute("isUseClient", isUseClient.ToString().ToLower());

                    json.setAttribute("score", student_local.Score);
                    json.setAttribute("userPic", GetUserPic(student_local.StudentUserID));

                    Dictionary<string, object> tokenDic = new Dictionary<string, object>();
                    tokenDic.Add("paperid", paperID);
                    tokenDic.Add("arrangeid", arrangeID);
                    tokenDic.Add("userid", student_local.StudentUserID);
                    tokenDic.Add("deviceid", deviceid);
                    Nature.Token.JWTToken token = new Nature.Token.JWTToken();
                    string str_token = token.CreateToken(tokenDic);
                    json.setAttribute("exam_token", str_token);

                    if (((studentState == null) || (studentState.Trim('：') == "全部")))
                    {
                        lstRows.Add(json);
                    }
                    else
                    {
                        if (studentState.Trim('：') == student_local.Status.Trim())
                        {
                            lstRows.Add(json);
                        }
                    }
                }
            }
            // pageIndex counts the students that take a window slot. Without a state filter, every
            // student reaching this line counts. With one, a student counts only when the newer of
            // its two records has the wanted status, and only when a Redis record exists. For
            // example, filtering 考试中, a student with no Redis record never moves the window
            // forward.
            if (((studentState == null) || (studentState.Trim('：') == "全部")))
            {
                pageIndex++;
            }
            else
            {
                if (student_multi != null && student_local!=null)
                {
                    if (student_multi.LastUpdated > student_local.LastUpdated)
                    {
                        if (studentState.Trim('：') == student_multi.Status.Trim())
                        {
                            pageIndex++;
                        }
                    }
                    else
                    {
                        if (studentState.Trim('：') == student_local.Status.Trim())
                        {
                            pageIndex++;
                        }
                    }
                }
            }
            // Status is normalized from null to empty so that the Trim calls in the tally cannot
            // throw.
            if (string.IsNullOrEmpty(student_local.Status))
            {
                student_local.Status = string.Empty;
            }

            //统计主服务器数据，
            if (("未登录".Equals(student_local.Status.Trim())))
            {
                count_Status1++;
            }
            else if ((student_local.Status.Trim() == "已登录"))
            {
                if (string.IsNullOrEmpty(student_local.ServerName) || student_local.ServerName == "localhost")
                {
                    Logger.Log(Logger.LEVEL.INFO, "GetStudentList", "调试已登录：serverName:" + student_local.ServerName + "|curposition:" + student_local.CurPosition);
                    count_Status2 ++;
                }
            }
            else if ((student_local.Status.Trim() == "离线"))
            {
                count_Status3 ++;
            }
            else if ((student_local.Status.Trim() == "考试中"))
            {
                count_Status4 ++;
            }
            else if ((student_local.CommitStatus >0 && student_local.TimeSpell > 0 && student_local.BeginTime.HasValue && (string.IsNullOrEmpty(student_local.ServerName) || student_local.ServerName == "localhost") && student_local.CommitStatus < 100))
            {
                count_Status5 ++;
            }
        }
        //用实际统计结果替换
        count_EveryStatus = dicStudent.Count;
        count_Status2 = count_Status2 + Multi_count_logined;
        count_Status3 = count_Status3 + Multi_counK_offline;
        count_Status4 = count_Status4 + Multi_counK_online;
        count_Status5 = count_Status5 + Multi_count_submitted;
        count_Status1 = count_EveryStatus - count_Status2- count_Status3- count_Status4- count_Status5;

        JsonObject jsonRow = new JsonObject();
        jsonRow.setAttribute("success", true);
        jsonRow.setAttribute("totalCount", count_EveryStatus);
        jsonRow.setAttribute("totalCountStatus1", count_Status1);//代表未登录
        jsonRow.setAttribute("totalCountStatus2", count_Status2);//已登录
        jsonRow.setAttribute("totalCountStatus3", count_Status3);//离线
        jsonRow.setAttribute("totalCountStatus4", count_Status4);//考试中
        jsonRow.setAttribute("totalCountStatus5", count_Status5);//已交卷
        jsonRow.setAttribute("totalCountStatus5", count_Status5);
        // Only the rows for the current window that passed the filters are sent. The counts above
        // always describe the whole arrangement.
        jsonRow.setAttribute("data", lstRows.ToArray());

        //写响应
        Response.Write(jsonRow.ToString());
    }

    /// <summary>
    /// 获得考生视频监控
    /// </summary>
    private void GetStudentStream()
    {
        //获取数据
        int arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
        // The teacher id is read from the session value here, while the list handlers use
        // LoginChecker.GetUserID. Both feed the same admin and monitor-teacher check.
        int UserID = Convert.ToInt32(Session[SessionList.LoginUserID]);

        List<int> roles = USERROLEManager.GetRoles(UserID);
        //如果不是超管
        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            List<int> teachers = TestArrangeManager.GetMonitorTeacherList(arrangeID);
            TestArrange testArrange = CacheManager.GetCache_TestArrange(arrangeID);
            if (testArrange.AdminUserID != 0)
            {
                teachers.Add(testArrange.AdminUserID);
            }
            if (!teachers.Contains(UserID))
            {
                // The refusal body uses unquoted keys, unlike the quoted failure object in the
                // list handlers, so a client parsing it strictly must allow for that.
                Response.Write ("{success:false,msg:\"非法请求！没有考试监控权限！\"}");
                Logger.Log(Logger.LEVEL.ERROR, "GetStudentStream", "非法请求，loginUserID:" + UserID + ",Form:" + Request.Form.ToString());
                return;
            }
        }

        string studentName = Request.Form["name"];
        string studentTrueName = Request.Form["trueName"];
        string studentStatus = Request.Form["studentStatus"];

        Dictionary<int, TestStudent> dicStudent = CacheManager.GetCache_TestStudents(arrangeID);

        // conditions always holds the trueName and userName entries, even when the form values are
        // null. LoadTestStudent is therefore always called, and the handling of empty search
        // values is left to it.
        Dictionary<string, string> conditions = new Dictionary<string, string>();

        conditions.Add("trueName", studentTrueName);
        conditions.Add("userName", studentName);

        Dictionary<int, TestStudent> dicstudentConditions = null;
        if (conditions != null && conditions.Count > 0)
        {//获得与搜索条件一致的考生
            dicstudentConditions = TestController.LoadTestStudent(arrangeID, conditions);
        }
        List<int> userIDs = new List<int>();

        int start = 0;
        int limit = 100;
        if (!string.IsNullOrEmpty(Request["start"]))
        {
            start = Convert.ToInt32(Request["start"]);
        }
        if (!string.IsNullOrEmpty(Request["limit"]))
        {
            limit = Convert.ToInt32(Request["limit"]);
        }

        Dictionary<string, string> cacheUserDevice = CacheManager.GetCache_UserDeviceDic();



        string webroot = Request.ApplicationPath;
        // Cuts the request URL at this page's own path, matched case-insensitively, leaving the
        // scheme, host and any prefix in front of it, which becomes the base for snapshot links.
        // If the page is reached under a different path, IndexOf returns -1 and Remove throws.
        string webURL = Request.Url.ToString().Remove(Request.Url.ToString().IndexOf("/NatureTest/TestAdmin/TestMonitor/data/teststudent.aspx", StringComparison.CurrentCultureIgnoreCase));

        List<JsonObject> lstRows = new List<JsonObject>();
        int pageIndex = 0;

        string liveURL = string.Empty;

        foreach (TestStudent studentKV in dicStudent.Values)
        {
            //在salve服务器上查找到考生考试信息
            liveURL = string.Empty;
            // This loop has no state filter, so pageIndex advances for every student except those
            // skipped by the search filter, where continue jumps past the increment.
            if (pageIndex >= start && pageIndex < start + limit)
            {
                if (dicstudentConditions != null && !dicstudentConditions.ContainsKey(studentKV.StudentUserID))
                {
                    continue;
                }
               
                
                // A student with a Device value gets a live stream URL of the form camera server +
                // "/live/" + device id. The camera server comes from the browserCameraServer
                // setting, with a built-in default. The device id is read only when Device is a
                // JSON object; otherwise the URL ends in "/live/".
                if (!string.IsNullOrEmpty(studentKV.Device))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "调试", "读取arrangeID" + arrangeID + ",StudentUserID:" + studentKV.StudentUserID + ",Device:" + studentKV.Device);
                    string device_id = string.Empty;
                    if (studentKV.Device.StartsWith("{"))
                    {
                        JsonObject str_device = (JsonObject)(JsonTextParser.ParseText(studentKV.Device));
                        device_id = str_device.getAttribute("id").ToString();
                    }
                    string cameraServer = ConfigManager.GetConfig("browserCameraServer");
                    if (string.IsNullOrEmpty(cameraServer))
                    {
                        cameraServer = "rtmp://live-camera.example";
                    }
                    cameraServer += "/live";
                    liveURL = cameraServer + "/" + device_id;
                }

                //绘制考生列表
                JsonObject jo = new JsonObject();
                jo.setAttribute("userID", studentKV.StudentUserID);
                jo.setAttribute("userName", USERManager.RemoveBranchCodePrefix(studentKV.UserName));
                jo.setAttribute("trueName", studentKV.ChineseName);
                jo.setAttribute("liveStream", liveURL);

                // Snapshot files are turned into absolute URLs. The physical path is cut at its
                // first "Cache" and backslashes become slashes, so a file
                // ...\Snapshot\Cache\T12_S345\a.jpg is listed as webURL +
                // /StudentCenter/Snapshot/Cache/T12_S345/a.jpg.
                string cameraPath = string.Format("T{0}_S{1}", arrangeID, studentKV.StudentUserID);

                string snapshotPath = Server.MapPath("~/StudentCenter/Snapshot/Cache/" + cameraPath + "/");
                List<JsonObject> snapshotFiles = new List<JsonObject>();
                if(Directory.Exists(snapshotPath) )
                {
                    string[] files = System.IO.Directory.GetFiles(snapshotPath);

                    foreach (string f in files)
                    {
                        string filename = f;
                        filename = webURL + "/StudentCenter/Snapshot/" + filename.Substring(filename.IndexOf("Cache")).Replace('\\','/');
                        JsonObject jof = new JsonObject();
                        jof.setAttribute("filename", filename);
                        snapshotFiles.Add(jof);
                    }
                }
                jo.setAttribute("files", snapshotFiles.ToArray());

                // Applies the same 100-second liveness rule as the list handlers and changes the
                // cached record's Status in the same way.
                if ("考试中".Equals(studentKV.Status))
                {
                    TimeSpan ts = DateTime.Now - studentKV.LastUpdated;
                    if (ts.TotalSeconds > 100)
                    {
                        studentKV.Status = "离线";
                    }
                }
                if ("离线".Equals(studentKV.Status))
                {
                    TimeSpan ts = DateTime.Now - studentKV.LastUpdated;
                    if (ts.TotalSeconds < 100)
                    {
                        studentKV.Status = "考试中";
                    }
                }
                if (string.IsNullOrEmpty(studentKV.Status))
                {
                    studentKV.Status = "未登录";
                }
                // online is computed separately from the status, so a student whose status is 已交卷
                // can still report online when its last update was under 100 seconds ago.
                TimeSpan sinceLastUpdate = DateTime.Now - studentKV.LastUpdated;
                jo.setAttribute("online", (sinceLastUpdate.TotalSeconds<100));
                jo.setAttribute("status", studentKV.Status);


                lstRows.Add(jo);
            }
            pageIndex++;
        }

        //写响应
        JsonObject jsonRow = new JsonObject();
        jsonRow.setAttribute("success", true);
        jsonRow.setAttribute("data", lstRows.ToArray());
        
        Response.Write(jsonRow.ToString());
    }

    /// <summary>
    /// The canned messages are stored as a JSON array of strings in the Monitor_CommomMessages
    /// setting. Newlines become &lt;br&gt; for display. An empty setting yields code 0 with an
    /// empty data array.
    /// </summary>
    private void GetCommonMessages()
    {
        string CommonMessage = ConfigManager.GetConfig("Monitor_CommomMessages");
        JsonObject json = new JsonObject();
        List<JsonObject> lstJson = new List<JsonObject>();
        if (!string.IsNullOrEmpty(CommonMessage))
        {
            JsonArray jsonArr = JsonTextParser.ParseText(CommonMessage) as JsonArray;
            foreach (var item in jsonArr.Items)
            {
                JsonObject subjson = new JsonObject();
                subjson.setAttribute("text", item.ToString().Replace("\n", "<br>"));
                lstJson.Add(subjson);
            }
        }
        json.setAttribute("code", 0);
        json.setAttribute("data", lstJson.ToArray());
        //写响应
        Response.Write(json.ToString());
    }

    /// <summary>
    /// The posted text is HTML-decoded before comparison and storage. A message equal to an
    /// existing entry is not added again. The setting is rewritten every time, and the reply
    /// reports success either way.
    /// </summary>
    private void AddCommonMessage()
    {
        string newMessage = System.Web.HttpUtility.HtmlDecode(Request.Form["message"]);
        string CommonMessage = ConfigManager.GetConfig("Monitor_CommomMessages");
        JsonArray jsonArr = new JsonArray();
       if(!string.IsNullOrEmpty(CommonMessage))
        {
            jsonArr = JsonTextParser.ParseText(CommonMessage) as JsonArray;
        }
        bool isExists = false;
        foreach (var item in jsonArr.Items)
        {
            string eMessage = item.ToString();
            if (eMessage.Equals(newMessage))
            {
                isExists = true;
            }
        }
        if (!isExists)
        {
            jsonArr.Add(newMessage);
        }
        ConfigManager.SaveConfig("Monitor_CommomMessages", jsonArr.ToString());
        Response.Write(" { \"success\":true }");
    }

    /// <summary>
    /// Removes the entry that equals the HTML-decoded text. The whole array is saved back even when
    /// nothing matched, and the reply reports success in both cases.
    /// </summary>
    private void DeleteCommonMessage()
    {
        string deleteMessage = System.Web.HttpUtility.HtmlDecode(Request.Form["message"]);
        string CommonMessage = ConfigManager.GetConfig("Monitor_CommomMessages");
        JsonArray jsonArr = new JsonArray();
        if (!string.IsNullOrEmpty(CommonMessage))
        {
            jsonArr = JsonTextParser.ParseText(CommonMessage) as JsonArray;
        }
        bool isExists = false;
        foreach (var item in jsonArr.Items)
        {
            string eMessage = item.ToString();
            if (eMessage.Equals(deleteMessage))
            {
                isExists = true;
            }
        }
        if (isExists)
        {
            jsonArr.Remove(deleteMessage);
        }
        ConfigManager.SaveConfig("Monitor_CommomMessages", jsonArr.ToString());
        Response.Write(" { \"success\":true }");
    }

    #region 代处理信息列表 私有方法

    /// <summary>
    /// Answers a student client's poll for pending teacher instructions. If the teacher has
    /// answered, the raw ResponseExt text is written and the message is marked as received.
    /// Otherwise a per-arrangement application counter is advanced, and an empty list is returned
    /// along with a hint when the student is not taking the exam.
    /// </summary>
    private void GetProcessList()
    {
        string userName = Request.Form["userName"];
        int arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
        int loginID = Convert.ToInt32(Session[SessionList.LoginUserID]);

        string hostAddress = Request.UserHostAddress;
        // The student is identified by the posted userName, which is converted to an id. The
        // monitoring teacher is the session user, and the caller's host address is passed to the
        // manager along with them.
        int unResponsedMessageStartStudentExam = USERManager.GetUserID(userName);
        ExamMessage myPro = ExamControlManager.GetStudentProccessList(loginID, hostAddress, arrangeID, unResponsedMessageStartStudentExam, userName);
        if (myPro != null)
            Logger.Log(Logger.LEVEL.DEBUG, this, DateTime.Now.ToString() + "，EventID: " + myPro.EventID + ",Message:" + myPro.ResponseExt + ",Response:" + myPro.Response);

        string ResponseExt = string.Empty;
        if (myPro != null)
        {
            ResponseExt = myPro.ResponseExt;
        }
        if (string.IsNullOrEmpty(ResponseExt))
        {
            int messageArrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
            // The counter key is ExamMessage_{arrangeID}. The first poll without an answer stores
            // 0 and each later one adds 1, so the third such poll leaves it at 2. The value lives
            // in Application state and is shared by all sessions.
            if (Application["ExamMessage_" + messageArrangeID] == null)
            {
                Application["ExamMessage_" + messageArrangeID] = 0;
            }
            else
            {
                Application["ExamMessage_" + messageArrangeID] = (int)Application["ExamMessage_" + messageArrangeID] + 1;
            }
        }
        else
        {
            // When an answer exists, the reply is only the ResponseExt text, not JSON. The message
            // is marked as received so that the same answer is not delivered again.
            Response.Write(ResponseExt);
            ExamControlManager.UpdateExamMessageRecieved(myPro.EventID, unResponsedMessageStartStudentExam, myPro.Type);
            return;
        }
        TestStudent student = ExamControlManager.GetStudentUserByID(arrangeID, unResponsedMessageStartStudentExam);

        // Applies the 100-second staleness rule before choosing the reply, so a student whose 考试中
        // status has gone stale is reported as not logged in.
        if ("考试中".Equals(student.Status))
        {
            TimeSpan ts = DateTime.Now - student.LastUpdated;
            if (ts.TotalSeconds > 100)
            {
                student.Status = "离线";
            }
        }

        if (student.Status.Trim() == "未登录" || student.Status.Trim() == "已交卷" || student.Status == "离线")
        {
           
            string responseText = "{\"success\":true,\"errorInfo\":\"考生还未登录！\",\"totalCount\":0,\"data\":[]}";
            Response.Write(responseText);
        }
        else
        {
            
            string responseText = "{\"success\":true,\"totalCount\":0,\"data\":[]}";
            Response.Write(responseText);
        }
    }

    #endregion
    /// <summary>
    /// Builds the monitor list as hand-written JSON text. It applies the same permission check,
    /// paging window, filters, mirror sync, freshness rule and status counting as
    /// GetOsceTestStudentList. The differences are that there is no exam_token, string escaping is
    /// done inline, and the reply can be wrapped in a JSONP callback.
    /// </summary>
    private void GetStudentList(int arrangeID,string testState)
    {
        int UserID = LoginChecker.GetUserID();

        //非管理员权限
        List<int> roles = USERROLEManager.GetRoles(UserID);
        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            List<int> teachers = TestArrangeManager.GetMonitorTeacherList(arrangeID);
            TestArrange testArrange = CacheManager.GetCache_TestArrange(arrangeID);
            if (testArrange.AdminUserID != 0)
            {
                teachers.Add(testArrange.AdminUserID);
            }
            if (!teachers.Contains(UserID))
            {

                Response.Write("{\"success\":false,\"msg\":\"非法请求！没有考试监控权限！\"}");
                Logger.Log(Logger.LEVEL.ERROR, "GetStudentList", "非法请求，loginUserID:" + UserID + ",Form:" + Request.Form.ToString());
                return;
            }
        }

        int start = 0;
        int limit = 100;
        if (!string.IsNullOrEmpty(Request["start"]))
        {
            start = Convert.ToInt32(Request["start"]);
        }
        if (!string.IsNullOrEmpty(Request["limit"]))
        {
            limit = Convert.ToInt32(Request["limit"]);
        }

        string param = Request["param"];
        // The TestStudentModify session flag is reset and set exactly as in
        // GetOsceTestStudentList: after this call it tells whether a filter param was supplied.
        bool isModify = Convert.ToBoolean(Session["TestStudentModify"]);

        Session["TestStudentModify"] = false;
        Dictionary<string, string> conditions = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(param))
        {
            JsonObject json = (JsonObject)JsonTextParser.ParseText(param);

            foreach (KeyValuePair<string, object> kv in json.Attributes)
            {
                if (!string.IsNullOrEmpty(kv.Value.ToString()))
                {
                    if (kv.Key.ToString().Equals("userGroupID") && !kv.Value.ToString().Equals("root"))
                    {//查询考生所在组别
                        List<int> ids = new List<int>();
                        int parentID = Convert.ToInt32(kv.Value.ToString());
                        ids.Add(parentID);
                        bool isInSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);
                        if (isInSubGroup)
                        {
                            List<GROUPINFO> cacheGroups = CacheManager.GetCache_Groups();
                            GROUPROLEManager.GetTreeChildren(parentID, cacheGroups, ids);
                        }
                        string groupIDs = string.Empty;
                        foreach (int groupID in ids)
                        {
                            // Group ids are joined with trailing commas and the last comma is
                            // trimmed, so [5, 7, 9] becomes "5,7,9".
                            groupIDs += groupID + ",";
                        }
                        conditions.Add(kv.Key, groupIDs.TrimEnd(','));

                    }
                    else
                    {
                        conditions.Add(kv.Key, kv.Value.ToString());
                    }

                }
            }
            Session["TestStudentModify"] = true;
            isModify = Convert.ToBoolean(Session["TestStudentModify"]);
        }

        // Redis copy and roster cache play the same roles as in GetOsceTestStudentList. Rows
        // prefer the Redis record only when it is newer, while the tally reads only the roster
        // record.
        Dictionary<int, TestStudent> local_TestStudent = CacheManager.LoadRedisTestStudents(arrangeID);
        Dictionary<int, TestStudent> dicStudent = CacheManager.GetCache_TestStudents(arrangeID);

        Dictionary<int, TestStudent> dicstudentConditions = null;
        if (conditions != null && conditions.Count > 0)
        {//获得与搜索条件一致的考生
            dicstudentConditions = TestController.LoadTestStudent(arrangeID, conditions);
        }
        int paperID = 0;
        foreach (TestStudent student in dicStudent.Values)
        {
            paperID = student.PaperID;
            break;
        }

        int count_EveryStatus = 0;
        int count_Status1 = 0;
        int count_Status2 = 0;
        int count_Status3 = 0;
        int count_Status4 = 0;
        int count_Status5 = 0;

        // Each finished row is appended with a leading comma. The first comma is stripped when the
        // data array is assembled, so the rows form a valid comma-separated list.
        StringBuilder sb = new System.Text.StringBuilder();
        int pageIndex = 0;
        #region 从子服务器同步考试数据
        bool module_MultiServer = false;
        string ModulesConfig = ConfigManager.GetConfig("Modules");
        if (!string.IsNullOrEmpty(ModulesConfig))
        {
            JsonObject jsonModule = (JsonObject)JsonTextParser.ParseText(ModulesConfig);

            if (jsonModule.ContainsKey("MultiServer"))
            {
                module_MultiServer = Convert.ToBoolean(jsonModule.getAttribute("MultiServer"));
            }
        }
        Logger.Log(Logger.LEVEL.DEBUG, "GetStudentList", "module_MultiServer:" + module_MultiServer);
        //如果有多线路，则需要从其他线路同步考试数据
        bool reload = false;
        string queryReload = Request.Form["reload"];
        if (!string.IsNullOrEmpty(queryReload))
        {
            reload = Convert.ToBoolean(queryReload);
        }

        Dictionary<string, string> para = new Dictionary<string, string>();

        para.Add("action", "GetMoniterStudentList");
        para.Add("arrangeID", arrangeID.ToString());
        para.Add("serversn", BLLUtil.GetServerSN());
        para.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
        para.Add("teacherUserID", UserID.ToString());
        para.Add("reload", Convert.ToString(reload));

        List<int> userIDs = new List<int>();
        int indexUserID = 0;
        foreach (TestStudent student in dicStudent.Values)
        {//绘制考生列表
            // The ids sent to the mirrors cover positions start to start+limit-1 of the roster.
            // The filter and state choice play no part here.
            if (indexUserID >= start && indexUserID < start + limit)
            {
                if (!userIDs.Contains(student.StudentUserID))
                    userIDs.Add(student.StudentUserID);
                else
                {
                    Logger.Log(Logger.LEVEL.ERROR, "GetStudentList", student.StudentUserID + "userID已经存在.");
                }

            }
            indexUserID++;
        }
        para.Add("StudentUserIDs", Util.Join(",", userIDs));

        Logger.Log(Logger.LEVEL.INFO, "TestStdudent调试", "testState:" + testState);
        para.Add("testState", testState);
        para.Add("start", start.ToString());

        //可同时访问多个镜像服务器

        int Multi_counK_online = 0;
        int Multi_counK_offline = 0;
        int Multi_count_logined = 0;
        int Multi_count_submitted = 0;

        List<ServerConfig> servers = ServerConfigManager.GetServerConfig();
        // Same mirror selection as the object-building list: more than one server configured,
        // enabled, a type other than master or data, and Status not "0".
        if (servers.Count > 1)
        {
            foreach (ServerConfig server in servers)
            {
                if (Convert.ToBoolean(server.Enabled))
                {
                    if (string.IsNullOrEmpty(server.Type))
                    {
                        continue;
                    }
                    if (ServerConfig.Enum_ServerMode.master.ToString().Equals(server.Type, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    if (ServerConfig.Enum_ServerMode.data.ToString().Equals(server.Type, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }
                    DateTime start_time = DateTime.Now;
                    if (server.Status == "0")
                    {
                        continue;
                    }

                    try
                    {
                        string url = server.Url;
                        if (!string.IsNullOrEmpty(server.InnerUrl))
                        {
                            url = server.InnerUrl;
                        }
                        string post_url = url + "/CommonService/MultiServer.aspx";
                        string result = HttpUtil.Post(post_url, para);

                        if (result.StartsWith("{"))
                        {
                            JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
                            bool isSuccess = Convert.ToBoolean(json.getAttribute("success"));
                            if (isSuccess)
                            {
                                JsonArray data = json.getAttribute("data") as JsonArray;

                                Logger.Log(Logger.LEVEL.INFO, "调试GetMoniterStudentList", "请求：Mirror_url:" + post_url + "，获得学员数量：" + data.Items.Count);
                                //循环数据，更新相应的值
                                foreach (var item in data.Items)
                                {
                                    JsonObject info = item as JsonObject;
                                    int userID = Convert.ToInt32(info.getAttribute("StudentUserID"));
                                    TestStudent student_multi = local_TestStudent[userID];
                                    TestStudent student = dicStudent[userID];
                                    string strLastUpdated = info.getAttribute("LastUpdated").ToString();
                                    DateTime dtLastUpdated = Convert.ToDateTime(strLastUpdated);

                                    // Same freshness rule: only a mirror record older than the
                                    // Redis copy is dropped, except when the Redis copy has a
                                    // submit status with no begin time and no time spent.
                                    if (dtLastUpdated > student_multi.LastUpdated)
                                    {
                                        //新版本
                                    }
                                    else if ((student_multi.CommitStatus > 0 && student_multi.BeginTime.HasValue == false) && student_multi.TimeSpell <= 0)
                                    {
                                        //这种情况计算超时交卷时，主服务器下发一次，然后子服务器请求刷新
                                    }
                                    else if (dtLastUpdated < student_multi.LastUpdated)
                                    {//时间老的放弃

                                        continue;
                                    }
                                    student_multi.ServerName = server.Url;

                                    if (student.ServerName != server.Url)
                                    {
                                        TestPaperStudents.UpdateStudentServerName(student.TestArrangeID, server.Url, student.StudentUserID.ToString());
                                        student.ServerName = server.Url;
                                    }

                                    if (info.ContainsKey("snapcount"))
                                    {
                                        student_multi.SnapCount = Convert.ToInt32(info.getAttribute("snapcount"));
                                    }
                                    if (!string.IsNullOrEmpty(strLastUpdated))
                                    {
                                        student_multi.LastUpdated = Convert.ToDateTime(strLastUpdated);
                                    }
                                    Logger.Log(Logger.LEVEL.DEBUG, "调试", "写CurrentServer,studentname::" + student.UserName + "server.Url:" + server.Url + "写LastUpdated:" + strLastUpdated);

                                    if (info.getAttribute("LoginTime") != null)
                                    {
                                        student_multi.LoginTime = Convert.ToDateTime(info.getAttribute("LoginTime"));
                                    }
                                    string strLoginTimes = info.getAttribute("LoginTimes").ToString();
                                    if (!string.IsNullOrEmpty(strLoginTimes))
                                    {
                                        student_multi.LoginTimes = Convert.ToInt32(strLoginTimes);
                                    }
                                    string strCurPosition = info.getAttribute("CurPosition").ToString();
                                    if (!string.IsNullOrEmpty(strCurPosition))
                                    {
                                        student_multi.CurPosition = strCurPosition;
                                    }
                                    string strFinishedProblems = info.getAttribute("FinishedProblems").ToString();
                                    if (!string.IsNullOrEmpty(strFinishedProblems))
                                    {
                                        student_multi.FinishedProblems = Convert.ToInt32(strFinishedProblems);
                                    }
                                    string strStatus = info.getAttribute("Status").ToString();
                                    if (!string.IsNullOrEmpty(strStatus))
                                    {
                                        student_multi.Status = strStatus;
                                    }
                                    if (info.getAttribute("BeginTime") != null)
                                    {
                                        string strBeginTime = info.getAttribute("BeginTime").ToString();
                                        if (!string.IsNullOrEmpty(strBeginTime))
                                        {
                                            student_multi.BeginTime = Convert.ToDateTime(strBeginTime);
                                        }
                                    }
                                    if (info.getAttribute("CommitTime") != null)
                                    {
                                        student_multi.CommitTime = Convert.ToDateTime(info.getAttribute("CommitTime"));
                                    }
                                    string strCommitStatus = info.getAttribute("CommitStatus").ToString();
                                    if (!string.IsNullOrEmpty(strCommitStatus))
                                    {
                                        // Same first-submit-wins rule: the cache record gets the
                                        // mirror's CommitStatus plus 1000, which keeps it out of
                                        // the local submitted tally.
                                        if (student_multi.CommitStatus == 0)
                                        {
                                            student_multi.CommitStatus = Convert.ToInt32(strCommitStatus);
                                            if (student_multi.CommitStatus > 0)
                                            {
                                                student.CommitStatus = student_multi.CommitStatus + 1000;
                                                student.CommitTime = student_multi.CommitTime;
                                                ExamControlManager.UpdateStudentCommitInfo(student_multi.TestArrangeID, student_multi.StudentUserID, student.CommitStatus, student_multi.Status);
                                            }
                                        }
                                    }
                                    string strTimeSpell = info.getAttribute("TimeSpell").ToString();
                                    if (!string.IsNullOrEmpty(strTimeSpell))
                                    {
                                        student_multi.TimeSpell = Convert.ToInt32(strTimeSpell);
                                    }
                                }

                                if (json.ContainsKey("count_online"))
                                {
                                    int count_logined = Convert.ToInt32(json.getAttribute("count_online"));
                                    int count_offline = Convert.ToInt32(json.getAttribute("count_offline"));
                                    int count_logined2 = Convert.ToInt32(json.getAttribute("count_logined"));
                                    int count_submited = Convert.ToInt32(json.getAttribute("count_submitted"));
                                    Multi_counK_online += count_logined;
                                    Multi_counK_offline += count_offline;
                                    Multi_count_logined += count_logined2;
                                    Multi_count_submitted += count_submited;
                                    Logger.Log(Logger.LEVEL.INFO, "调试GetStudentList_Mirror", "线路：" + server.Name + ",在线：" + count_logined + ",离线:" + count_offline + ",登录:" + count_logined2 + ",交卷:" + count_submited);
                                }
                            }
                            else
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx>GetStudentList", "从子服务器同步考试数据访问异常：result:" + result);
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx>GetStudentList", "从子服务器同步考试数据访问异常：result:" + result);
                        }

                    }
                    catch (Exception exa)
                    {
                        // A failing mirror is disabled in memory and marked with Status '0' in the
                        // database, exactly as in the object-building list.
                        server.Enabled = 0;
                        const string update_student_sql = "update  serverconfig set [Status]='0' where [url]=@url";
                        IDBHelper helper = DBUtil.GetInstance();
                        helper.ExecuteNonQuery(update_student_sql, helper.MakeInParam("url", server.Url));
                        Logger.Log(Logger.LEVEL.ERROR, "GetStudentList", server.Url + "访问异常，" + exa.Message + exa.StackTrace);
                    }

                    TimeSpan tsi = DateTime.Now - start_time;
                    Logger.Log(Logger.LEVEL.DEBUG, "GetStudentListFromSubServer", "从子服务器同步考生列表，总计用时:" + tsi.TotalMilliseconds + "毫秒。");
                }
            }
        }
        #endregion

        //获得主服务器监管信息

        List<JsonObject> Exam_UnResponseMessage_Files = new List<JsonObject>();
        if (Session["Exam_UnResponseMessage_" + arrangeID] != null)
        {
            Exam_UnResponseMessage_Files = Session["Exam_UnResponseMessage_" + arrangeID] as List<JsonObject>;
        }

        foreach (var studentKV in dicStudent.Values)
        {
            //在salve服务器上查找到考生考试信息
            TestStudent student_local = studentKV;
            TestStudent student_multi = null;
            if (local_TestStudent.ContainsKey(student_local.StudentUserID))
            {
                student_multi = local_TestStudent[student_local.StudentUserID];
            }

            if (pageIndex >= start && pageIndex < start + limit)
            {
                StringBuilder json = new System.Text.StringBuilder();
                // continue skips pageIndex and the tally for filtered-out students inside the
                // window, so the window reaches further into the roster.
                if (dicstudentConditions != null && !dicstudentConditions.ContainsKey(student_local.StudentUserID))
                {
                    continue;
                }

                // The Redis record is used only when it has a status other than empty or 未登录 and a
                // newer LastUpdated than the roster record.
                if (student_multi != null && !string.IsNullOrEmpty(student_multi.Status) && student_multi.Status != "未登录" && student_multi.LastUpdated > student_local.LastUpdated)
                {
                   
                    Logger.Log(Logger.LEVEL.DEBUG, "GetStudentList输出", "student_multi信息:StudentUserID:" + student_multi.StudentUserID + ",ServerName:" + student_multi.ServerName + ",Status:" + student_multi.Status + ",TimeSpell:" + student_multi.TimeSpell);
                    json.Append("{");
                    // Values are placed straight into the JSON text. Only groupName, PositionInfo
                    // and curPosition get backslash or quote escaping here.
                    json.Append("\"userID\":" + student_multi.StudentUserID + "");
                    json.Append(",\"userName\":\"" + USERManager.RemoveBranchCodePrefix(student_multi.UserName) + "\"");
                    json.Append(",\"trueName\":\"" + student_multi.ChineseName + "\"");
                    json.Append(",\"groupName\":\"" + student_multi.GroupNames.Replace("\\", "\\\\") + "\"");
                    json.Append(",\"haveAnswerCount\":\"" + student_multi.FinishedProblems.ToString() + "\"");
                    int unAnswerCount = student_multi.TotalProblems - student_multi.FinishedProblems;
                    json.Append(",\"totalProblems\":\"" + student_multi.TotalProblems.ToString() + "\"");
                    json.Append(",\"unAnswerCount\":\"" + unAnswerCount.ToString() + "\"");
                    json.Append(",\"destriPosition\":\"" + student_multi.Position + "\"");
                    string PositionInfo = "";
                    if (!string.IsNullOrEmpty(student_local.Position))
                    {
                        PositionInfo = "<span style='color:#C2C2C2;'>限:" + student_local.Position + "</span>";
                    }

                    if (!string.IsNullOrEmpty(student_multi.Device))
                    {
                        if (!string.IsNullOrEmpty(student_multi.Device) && student_multi.Device.StartsWith("{"))
                        {
                            JsonObject jsonDev = JsonTextParser.ParseText(student_multi.Device) as JsonObject;

                            string devType = jsonDev.getAttribute("type").ToString();
                            string devIcon = "";
                            string devVer = jsonDev.getAttribute("ver").ToString();
                            if ("app3".Equals(devType))
                                devIcon = "layui-icon-cellphone";
                            string devStr = "<i class=\"layui-icon " + devIcon + "\" ver=\"" + devVer + "\"></i>";
                            PositionInfo = PositionInfo + (devStr);
                        }
                    }
                    if (!string.IsNullOrEmpty(student_multi.CurPosition))
                    {
                        if (!string.IsNullOrEmpty(student_local.Position))
                        {
                            if (student_local.Position.Equals(student_multi.CurPosition))
                            {
                                PositionInfo = PositionInfo + student_multi.CurPosition + "|" + PositionInfo;
                            }
                            else
                            {
                                PositionInfo = PositionInfo + "<span style='color:red'>" + HttpUtility.HtmlEncode(student_multi.CurPosition) + "</span>|" + PositionInfo;
                            }
                        }
                        else
                        {
                            PositionInfo = PositionInfo + HttpUtility.HtmlEncode(student_multi.CurPosition);
                        }

                        string curServerUrl = student_multi.ServerName;
                        ServerConfig targetServer = servers.Find(server => server.Url == curServerUrl);
                        if (targetServer != null)
                        {
                            if (targetServer.Name != "master")
                            {
                                PositionInfo = PositionInfo + "|<span class='layui-badge-rim'>" + targetServer.Name + "</span>";
                            }
                        }
                    }
                    // PositionInfo holds HTML with double-quoted attributes from the device icon,
                    // so backslashes and double quotes are escaped before the value is placed
                    // inside a JSON string.
                    json.Append(",\"PositionInfo\":\"" + PositionInfo.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                    json.Append(",\"curPosition\":\"" + student_multi.CurPosition.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                    json.Append(",\"loginTimes\":\"" + student_multi.LoginTimes + "\"");
                    json.Append(",\"addTime\":\"" + student_multi.AddTime + "\"");
                    json.Append(",\"snapcount\":" + student_multi.SnapCount + "");
                    int IssueCount = 0;

                    List<JsonObject> userIssue = Exam_UnResponseMessage_Files.FindAll(js => Convert.ToInt32(js.getAttribute("userID")) == student_multi.StudentUserID);
                    IssueCount = userIssue.Count;
                    json.Append(",\"msgcount\":" + IssueCount + "");

                    string StartExamTime = string.Empty;
                    if (student_multi.BeginTime.HasValue)
                    {
                        StartExamTime = student_multi.BeginTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.Append(",\"startExamTime\":\"" + StartExamTime + "\"");
                    string CommitExamTime = string.Empty;
                    if (student_multi.CommitTime.HasValue)
                    {
                        CommitExamTime = student_multi.CommitTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.Append(",\"commitTime\":\"" + CommitExamTime + "\"");
                    // Seconds become 天, 时, 分 and 秒 parts with zero parts left out. For example,
                    // 125 becomes 2分5秒, and 0 becomes "0".
                    TimeSpan ts = TimeSpan.FromSeconds(student_multi.TimeSpell);
                    string TimeSpell = string.Empty;
                    TimeSpell = TimeSpell + (ts.Days > 0 ? ts.Days + "天" : "");
                    TimeSpell = TimeSpell + (ts.Hours > 0 ? ts.Hours + "时" : "");
                    TimeSpell = TimeSpell + (ts.Minutes > 0 ? ts.Minutes + "分" : "");
                    TimeSpell = TimeSpell + (ts.Seconds > 0 ? ts.Seconds + "秒" : "");
                    if (string.IsNullOrEmpty(TimeSpell))
                    {
                        TimeSpell = "0";
                    }
                    json.Append(",\"timeSpell\":\"" + TimeSpell + "\"");

                    // Same 100-second liveness rule, changing the Redis record's Status before it
                    // is written.
                    if ("考试中".Equals(student_multi.Status))
                    {
                        ts = DateTime.Now - student_multi.LastUpdated;
                        if (ts.TotalSeconds > 100)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "调试", ",Status变更：" + student_multi.Status + "离线");
                            student_multi.Status = "离线";
                        }
                    }
                    if ("离线".Equals(student_multi.Status))
                    {
                        ts = DateTime.Now - student_multi.LastUpdated;
                        if (ts.TotalSeconds < 100)
                        {
                            student_multi.Status = "考试中";
                        }
                    }

                    if (string.IsNullOrEmpty(student_multi.Status))
                    {
                        student_multi.Status = "未登录";
                    }
                    json.Append(",\"studentState\":\"" + student_multi.Status + "\"");

                    bool isUseClient = false;
                    if (!string.IsNullOrEmpty(student_multi.UseClient))
                    {
                        isUseClient = true;
                    }
                    // isUseClient is written as a bare true or false literal. ToLower turns the
                    // .NET "True" into the JSON form.
                    json.Append(",\"isUseClient\":" + isUseClient.ToString().ToLower() + "");

                    json.Append(",\"score\":" + student_multi.Score + "");

                    json.Append(",\"userPic\":\"" + GetUserPic(student_local.StudentUserID) + "\"");
                    json.Append("}");

                    // The state filter trims full-width colons and compares against the Redis
                    // status after the liveness rule has been applied.
                    if (((testState == null) || (testState.Trim('：') == "全部")))
                    {
                        sb.AppendLine("," + json.ToString());
                    }
                    else
                    {
                        if (testState.Trim('：') == student_multi.Status.Trim())
                        {
                            sb.AppendLine("," + json.ToString());
                        }
                    }

                }
                else
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "GetStudentList输出", "student_local信息:StudentUserID:" + student_local.StudentUserID + ",ServerName:" + student_local.ServerName + ",Status:" + student_local.Status + ",TimeSpell:" + student_local.TimeSpell);
                    json.Append("{");
                    json.Append("\"userID\":" + student_local.StudentUserID + "");
                    json.Append(",\"userName\":\"" + USERManager.RemoveBranchCodePrefix(student_local.UserName) + "\"");
                    json.Append(",\"trueName\":\"" + student_local.ChineseName + "\"");
                    json.Append(",\"groupName\":\"" + student_local.GroupNames.Replace("\\", "\\\\") + "\"");
                    json.Append(",\"haveAnswerCount\":\"" + student_local.FinishedProblems.ToString() + "\"");
                    int unAnswerCount = student_local.TotalProblems - student_local.FinishedProblems;
                    json.Append(",\"totalProblems\":\"" + student_local.TotalProblems.ToString() + "\"");
                    json.Append(",\"unAnswerCount\":\"" + unAnswerCount.ToString() + "\"");
                    json.Append(",\"destriPosition\":\"" + student_local.Position + "\"");

                    // Snapshot count comes from the student's folder when it exists; otherwise the
                    // record's stored count is used.
                    string snapshotPath = Server.MapPath("~/StudentCenter");
                    snapshotPath = Path.Combine(snapshotPath, "Snapshot\\Cache\\T" + arrangeID + "_S" + student_local.StudentUserID);
                    if (Directory.Exists(snapshotPath))
                    {
                        String[] files = System.IO.Directory.GetFiles(snapshotPath);
                        student_local.SnapCount = files.Length;
                    }
                    json.Append(",\"snapcount\":" + student_local.SnapCount + "");

                    int IssueCount = 0;
                    List<JsonObject> userIssue = Exam_UnResponseMessage_Files.FindAll(js => Convert.ToInt32(js.getAttribute("userID")) == student_local.StudentUserID);
                    IssueCount = userIssue.Count;
                    json.Append(",\"msgcount\":" + IssueCount + "");

                    json.Append(",\"destriPosition\":\"" + student_local.Position + "\"");
                    string PositionInfo = "";
                    if (!string.IsNullOrEmpty(student_local.Position))
                    {
                        PositionInfo = "<span style='color:#C2C2C2;'>限:" + student_local.Position + "</span>";
                    }
                    if (!string.IsNullOrEmpty(student_local.Device))
                    {
                        if (!string.IsNullOrEmpty(student_local.Device) && student_local.Device.StartsWith("{"))
                        {
                            JsonObject jsonDev = JsonTextParser.ParseText(student_local.Device) as JsonObject;

                            string devType = jsonDev.getAttribute("type").ToString();
                            string devIcon = "";
                            string devVer = jsonDev.getAttribute("ver").ToString();
                            if ("app3".Equals(devType))
                                devIcon = "layui-icon-cellphone";
                            // This device icon uses single-quoted attributes, so it can sit inside
                            // the double-quoted JSON string that follows.
                            string devStr = "<i class='layui-icon " + devIcon + "' ver='" + devVer + "'></i>";
                            PositionInfo = PositionInfo + (devStr);
                        }
                    }
                    if (!string.IsNullOrEmpty(student_local.CurPosition))
                    {

                        if (!string.IsNullOrEmpty(student_local.Position))
                        {
                            if (student_local.Position.Equals(student_local.CurPosition))
                            {
                                PositionInfo = PositionInfo + student_local.CurPosition + "|" + PositionInfo;
                            }
                            else
                            {
                                PositionInfo = PositionInfo + "<span style='color:red'>" + HttpUtility.HtmlEncode(student_local.CurPosition) + "</span>|" + PositionInfo;
                            }
                        }
                        else
                        {
                            PositionInfo = PositionInfo + HttpUtility.HtmlEncode(student_local.CurPosition);
                        }

                        if (!string.IsNullOrEmpty(student_local.CurPosition))
                        {
                            string curServerUrl = student_local.ServerName;
                            ServerConfig targetServer = servers.Find(server => server.Url == curServerUrl);
                            if (targetServer != null)
                            {
                                if (targetServer.Name != "master")
                                {
                                    PositionInfo = PositionInfo + "|<span class='layui-badge-rim'>" + targetServer.Name + "</span>";
                                }
                            }
                        }
                    }
                    json.Append(",PositionInfo:\"" + PositionInfo + "\"");
                    json.Append(",curPosition:\"" + student_local.CurPosition + "\"");
                    json.Append(",\"loginTimes\":\"" + student_local.LoginTimes + "\"");
                    json.Append(",\"addTime\":\"" + student_local.AddTime + "\"");

                    string StartExamTime = string.Empty;
                    if (student_local.BeginTime.HasValue)
                    {
                        StartExamTime = student_local.BeginTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.Append(",\"startExamTime\":\"" + StartExamTime + "\"");

                    string CommitExamTime = string.Empty;
                    if (student_local.CommitTime.HasValue)
                    {
                        CommitExamTime = student_local.CommitTime.Value.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    json.Append(",\"commitTime\":\"" + CommitExamTime + "\"");
                    TimeSpan ts = TimeSpan.FromSeconds(student_local.TimeSpell);
                    string TimeSpell = string.Empty;
                    TimeSpell = TimeSpell + (ts.Days > 0 ? ts.Days + "天" : "");
                    TimeSpell = TimeSpell + (ts.Hours > 0 ? ts.Hours + "时" : "");
                    TimeSpell = TimeSpell + (ts.Minutes > 0 ? ts.Minutes + "分" : "");
                    TimeSpell = TimeSpell + (ts.Seconds > 0 ? ts.Seconds + "秒" : "");
                    if (string.IsNullOrEmpty(TimeSpell))
                    {
                        TimeSpell = "0";
                    }
                    json.Append(",\"timeSpell\":\"" + TimeSpell + "\"");

                    if ("考试中".Equals(student_local.Status))
                    {
                        ts = DateTime.Now - student_local.LastUpdated;
                        if (ts.TotalSeconds > 100)
                        {
                            student_local.Status = "离线";
                        }
                    }
                    if ("离线".Equals(student_local.Status))
                    {
                        ts = DateTime.Now - student_local.LastUpdated;
                        if (ts.TotalSeconds < 100)
                        {
                            student_local.Status = "考试中";
                        }
                    }

                    if (string.IsNullOrEmpty(student_local.Status))
                    {
                        student_local.Status = "未登录";
                    }
                    // The shown state follows the same overrides as the object-building list, 扫码交卷
                    // for CommitStatus 5 after submitting and 违纪 for CommitStatus 2, while the
                    // filter compares the raw Status.
                    string Status = student_local.Status;
                    if ("已交卷".Equals(student_local.Status))
                    {
                        if (student_local.CommitStatus == 5)
                        {
                            Status = "扫码交卷";
                        }
                    }
                    if (student_local.CommitStatus == 2)
                    {
                        Status = "违纪";
                    }
                    json.Append(",\"studentState\":\"" + Status + "\"");

                    bool isUseClient = false;
                    if (!string.IsNullOrEmpty(student_local.UseClient))
                    {
                        isUseClient = true;
                    }
                    json.Append(",\"isUseClient\":" + isUseClient.ToString().ToLower() + "");

                    json.Append(",\"score\":" + student_local.Score + "");
                    json.Append(",\"userPic\":\"" + GetUserPic(student_local.StudentUserID) + "\"");
                    json.Append("}");

                    if (((testState == null) || (testState.Trim('：') == "全部")))
                    {
                        sb.AppendLine("," + json.ToString());
                    }
                    else
                    {
                        if (testState.Trim('：') == student_local.Status.Trim())
                        {
                            sb.AppendLine("," + json.ToString());
                        }
                    }
                }
            }
            // Same window-advance rule: every student counts when there is no state filter. With a
            // filter, a student counts only when a Redis record exists and the newer record's
            // status matches.
            if (((testState == null) || (testState.Trim('：') == "全部")))
            {
                pageIndex++;
            }
            else
            {
                if (student_multi != null && student_local != null)
                {
                    if (student_multi.LastUpdated > student_local.LastUpdated)
                    {
                        if (testState.Trim('：') == student_multi.Status.Trim())
                        {
                            pageIndex++;
                        }
                    }
                    else
                    {
                        if (testState.Trim('：') == student_local.Status.Trim())
                        {
                            pageIndex++;
                        }
                    }
                }
            }
            // Keeps Status non-null for the Trim calls in the tally below.
            if (string.IsNullOrEmpty(student_local.Status))
            {
                student_local.Status = string.Empty;
            }

            //统计主服务器数据，
            if (("未登录".Equals(student_local.Status.Trim())))
            {
                count_Status1++;
            }
            else if ((student_local.Status.Trim() == "已登录"))
            {
                if (string.IsNullOrEmpty(student_local.ServerName) || student_local.ServerName == "localhost")
                {
                    Logger.Log(Logger.LEVEL.INFO, "GetStudentList", "调试已登录：serverName:" + student_local.ServerName + "|curposition:" + student_local.CurPosition);
                    count_Status2++;
                }
            }
            else if ((student_local.Status.Trim() == "离线"))
            {
                count_Status3++;
            }
            else if ((student_local.Status.Trim() == "考试中"))
            {
                count_Status4++;
            }
            else if ((student_local.CommitStatus > 0 && student_local.TimeSpell > 0 && student_local.BeginTime.HasValue && (string.IsNullOrEmpty(student_local.ServerName) || student_local.ServerName == "localhost") && student_local.CommitStatus < 100))
            {
                count_Status5++;
            }
        }
        //用实际统计结果替换
        count_EveryStatus = dicStudent.Count;
        // The mirror totals are added to states 2 to 5, and state 1 becomes the roster size minus
        // those four. For example, a roster of 40 with states 2 to 5 at 5, 1, 20 and 6 gives state
        // 1 a value of 8.
        count_Status2 = count_Status2 + Multi_count_logined;
        count_Status3 = count_Status3 + Multi_counK_offline;
        count_Status4 = count_Status4 + Multi_counK_online;
        count_Status5 = count_Status5 + Multi_count_submitted;
        count_Status1 = count_EveryStatus - count_Status2 - count_Status3 - count_Status4 - count_Status5;
        string responseText = string.Empty;
        string dataText = sb.ToString();

        // Removes the leading comma of the first row. An empty page leaves dataText empty, and
        // data becomes [].
        if (dataText.StartsWith(","))
        {
            dataText = dataText.Substring(1);
        }
        responseText = "{\"success\":true,\"totalCount\":" + count_EveryStatus + ",\"totalCountStatus1\":" + (count_Status1) + ",\"totalCountStatus2\":" + (count_Status2) + ",\"totalCountStatus3\":" + (count_Status3) + ",\"totalCountStatus4\":" + (count_Status4) + ",\"totalCountStatus5\":" + (count_Status5) + ",\"data\":[" + dataText + "]}";

        bool useCallBack = false;
        string callback = Request.QueryString["callback"];
        if (callback != null && IsCallbackName(callback))
        {
            useCallBack = true;
            Response.ContentType = "text/javascript";
        }
        else
        {
            Response.ContentType = "application/x-json";
        }
        string returnStr = "";

        if (useCallBack)
        {
            returnStr = "/**/" + System.Environment.NewLine + callback + System.Environment.NewLine + "( ";
        }
        returnStr += responseText;

        if (useCallBack)
        {
            returnStr += ");";
        }

        //写响应
        Response.Write(returnStr);
    }

    /// <summary>
    /// Returns the user's photo URL with all leading slashes removed, so "//up/p.jpg" becomes
    /// "up/p.jpg" and the client can resolve it relative to its base path.
    /// </summary>
    private string GetUserPic(int userID)
    {

        string userPhoto = USERManager.GetUserPhotoURL(userID);
        userPhoto = userPhoto.TrimStart('/');
        return userPhoto;
    }

    /// <summary>
    /// A callback name must be one or more dotted identifiers made of letters, digits, "_" and "$",
    /// each starting with a non-digit. \z anchors the true end of the string, so a trailing newline
    /// does not pass. For example, "jQuery12.cb" passes, while "1cb", "a-b" and "cb()" fail.
    /// </summary>
    private static bool IsCallbackName(string name)
    {
        return Regex.IsMatch(name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*\z");
    }

    #region 获取指定考生的试卷交卷时间 私有方法

    /// <summary>
    /// Reports how long one student has spent on the exam. It records that the session teacher
    /// viewed the student's answers, then formats the cached TimeSpell seconds. Unlike the list
    /// handlers, zero seconds gives an empty usedTime instead of "0".
    /// </summary>
    private void GetStudentAnswerTime()
    {

        int arrangeID = Convert.ToInt32(Request.Form["arrangeID"]);
        int userID = Convert.ToInt32(Request.Form["userID"]);
        string userName = Request.Form["userName"];

        string hostAddress = Request.UserHostAddress;
        int LoginID = Convert.ToInt32(Session[SessionList.LoginUserID]);


        // A user id that is not in the arrangement's roster cache throws KeyNotFoundException,
        // which Page_Load reports.
        TestStudent st = CacheManager.GetCache_TestStudents(arrangeID)[userID];
        ExamControlManager.ViewStudentAnswer(LoginID, userName, hostAddress, arrangeID);
        TimeSpan ts = TimeSpan.FromSeconds(st.TimeSpell);
        string TimeSpell = string.Empty;

        TimeSpell = TimeSpell + (ts.Days > 0 ? ts.Days + "天" : "");
        TimeSpell = TimeSpell + (ts.Hours > 0 ? ts.Hours + "时" : "");
        TimeSpell = TimeSpell + (ts.Minutes > 0 ? ts.Minutes + "分" : "");
        TimeSpell = TimeSpell + (ts.Seconds > 0 ? ts.Seconds + "秒" : "");

        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("usedTime", TimeSpell);
        //写响应
        Response.Write(json.ToString());

    }

    #endregion
    /// <summary>
    /// Lists a student's snapshot images with display times. When this server runs without a
    /// ServerMode setting and the student is bound to another server, the missing images are first
    /// copied from that server into the local folder. After that, the local folder is the only
    /// source of the reply.
    /// </summary>
    private void GetSnapshotList()
    {
        int userID = Convert.ToInt32(Request["userID"]);
        int arrangeID = Convert.ToInt32(Request["arrangeID"]);
        USERINFO userInfo = CacheManager.GetCache_UserInfo(userID);
        // An unknown user gets a failure object with unquoted keys. The display name is needed
        // further down to read times from file names.
        if (userInfo == null)
        {
            Response.Write("{success:false,data:[],msg:'找不到用户！'}");
            return;
        }

        string snapshotPath = Server.MapPath("~/StudentCenter");
        snapshotPath = Path.Combine(snapshotPath, "Snapshot\\Cache\\T" + arrangeID + "_S" + userID);
        TestStudent student = CacheManager.GetCache_TestStudents(arrangeID)[userID];
        string ServerMode = ConfigManager.GetConfig("ServerMode");
        try
        {
            if (string.IsNullOrEmpty(ServerMode))
            {
                if (!string.IsNullOrEmpty(student.ServerName) && !"localhost".Equals(student.ServerName))
                {
                    //尝试读取下载的文件信息。
                 
                    string get_snapshot_url = student.ServerName + "/NatureTest/TestAdmin/TestMonitor/Data/TestStudent.aspx?";
                    // Asks the student's server for its own snapshot list using a GET with the
                    // action and ids in the query string. Its reply must be a JSON object whose
                    // data array has a src field per image.
                    get_snapshot_url = get_snapshot_url + "action=GetSnapshotList&arrangeID=" + arrangeID + "&userID=" + userID;
                    string result = HttpUtil.Get(get_snapshot_url);

    
                    JsonObject jsonResult = JsonTextParser.ParseText(result) as JsonObject;

                    JsonArray dataArray = jsonResult["data"] as JsonArray;
                    foreach(object item in dataArray.Items)
                    {
                        JsonObject subitem = item as JsonObject;
                        string srcUrl = subitem.getAttribute("src").ToString();

                        // Only the last path segment of src is kept as the local file name. Files
                        // already present are not downloaded again, so repeated calls copy only
                        // new images.
                        string targetFilename = srcUrl.Substring(srcUrl.LastIndexOf("/") + 1);
                        string targetPath = Path.Combine(snapshotPath, targetFilename.Replace("/", "\\"));
                        if(!File.Exists(targetPath))
                        {
                            //在主服务器不存在时，尝试从子服务器下载文件，如果异常则放弃
                            string sourcePath = student.ServerName + srcUrl;

                            FileInfo fi = new FileInfo(targetPath);
                            if(!Directory.Exists(fi.DirectoryName))
                            {
                                // The local folder is created on the first copy, so the
                                // Directory.Exists check further down passes for a student whose
                                // images so far exist only on the remote server.
                                Directory.CreateDirectory(fi.DirectoryName);
                            }
                            
                            Logger.Log(Logger.LEVEL.ERROR, "调试GetSnapshotList", "目标文件位置:" + targetPath + ",源文件：" + sourcePath);
                            byte[] filebyte = HttpUtil.Down(sourcePath);
                            Logger.Log(Logger.LEVEL.ERROR, "调试GetSnapshotList", "文件长度:"+ filebyte.Length);
                            FileUtil.SaveFile(targetPath, filebyte, true);
                            Logger.Log(Logger.LEVEL.INFO, "GetSnapshotList", "从" + student.ServerName + "下载快照文件" + srcUrl);
                            
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "GetSnapshotlist", "文件已存在！");
                        }
                    }
                }
            }
        }catch(Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "GetSnapshotList", "获得快照列表时异常：" + ex.Message + ex.StackTrace);
        }

        if (!Directory.Exists(snapshotPath))
        {
            Logger.Log(Logger.LEVEL.ERROR, "GetSnapshotList", snapshotPath);
            // With no local folder, even after the copy attempt, a failure object is returned with
            // an empty data array.
            Response.Write("{\"success\":false,\"data\":[],\"msg\":'还没有快照照片！'}");
            return;
        }

        String[] files = System.IO.Directory.GetFiles(snapshotPath);
        string currentURL = HttpContext.Current.Request.ApplicationPath;//获取本应用程序虚拟目录。
        // A site-root application reports "/", which is cleared so that the built URL does not
        // start with a double slash.
        if (currentURL.Equals("/"))
        {
            currentURL = "";
        }

        string snapshotUrl = currentURL + "/StudentCenter/Snapshot/Cache/T" + arrangeID + "_S" + userID;

        JsonObject json = new JsonObject();

        List<JsonObject> lstJson = new List<JsonObject>();
        // Files are listed in the sort order of their full path strings, so the file naming
        // decides the display order.
        List<string> filenames = new List<string>(files);
        filenames.Sort();
        foreach (string f in filenames)
        {
            JsonObject jsonItem = new JsonObject();
            string strfilename = new System.IO.FileInfo(f).Name;
            string strfiletime= new System.IO.FileInfo(f).CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
            string filetime = "";
            // When the file name contains the user's login name, the text after the first
            // underscore is used as the display time. For example, "stu01_120501.jpg" shows
            // "120501.jpg". Other files show their creation time.
            if(strfilename.Contains(userInfo.Name))
            {
                 filetime = strfilename.Substring(strfilename.IndexOf('_')+1);
            }
            else
            {
                 filetime = strfiletime;
            }
            jsonItem.setAttribute("filetime", filetime);
            jsonItem.setAttribute("src", snapshotUrl + "/" + strfilename);
            lstJson.Add(jsonItem);
        }
        json.setAttribute("success", true);
        json.setAttribute("data", lstJson.ToArray());
        json.setAttribute("name", userInfo.Name);
        json.setAttribute("chinesename", userInfo.ChineseName);
        string photo_url = USERManager.GetUserPhotoURL(userID);
        json.setAttribute("photo",  photo_url );
        Response.Write(json.ToString());
    }

    /// <summary>
    /// Probes a mirror only when its Status is "0", posting action=version to its DataService.aspx.
    /// If that call and the parse succeed, the server is set back to "1", in memory and through
    /// ModifyServerConfigStatus by name, and the method returns true. A server not marked "0"
    /// returns true without any request. If the probe throws, the method logs and returns false.
    /// </summary>
    private bool TestMirrorServerStatus(ServerConfig server)
    {
        try
        {
            if (server.Status == "0")
            {
                string post_url = server.Url + "/CommonService/DataService.aspx";

                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("action", "version");

                string result = HttpUtil.Post(post_url, para);

               
                JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
                if (server.Status == "0")
                {
                    server.Status = "1";
                    ServerConfigManager.ModifyServerConfigStatus(server.Name, "1");
                }
                Logger.Log(Logger.LEVEL.ERROR, "UpdateTestArrange.aspx", "恢复服务器" + server.Name + "为在线状态！");
                return true;
            }
            return true;
        }
        catch (Exception ex)
        {
            if (server.Status == "1")
            {
                server.Status = "0";
                ServerConfigManager.ModifyServerConfigStatus(server.Name, "0");
            }
            Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx>getStduentList", "服务器状态异常！" + ex.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// Turns one score row into four display values: [0] the main score, [1] a second score, [2] a
    /// status label that may contain HTML, and [3] a pass flag. Defaults are "", "", "" and false,
    /// and an examtimes value below 0 keeps them. A CommitStatus of 2 finally replaces [0] and [2]
    /// with the cheating labels.
    /// </summary>
    private object[] GetScoreAndStatus(DataRow dr, decimal passScore)
    {
        List<object> objs = new List<object>();
        objs.Add("");
        objs.Add("");
        objs.Add("");
        objs.Add(false);

        string pluginName = ConfigManager.GetConfig("PluginName");

        // Each column goes through DBUtil.DB2Value with a default of 0, so a NULL is treated as
        // zero attempts or a zero score.
        int examtimes = Convert.ToInt32(DBUtil.DB2Value(dr["examtimes"], 0));
        decimal firstScore = Convert.ToDecimal(DBUtil.DB2Value(dr["firstScore"], 0));
        decimal lastScore = Convert.ToDecimal(DBUtil.DB2Value(dr["lastScore"], 0));
        decimal maxScore = Convert.ToDecimal(DBUtil.DB2Value(dr["maxScore"], 0));

        // The XT3 plugin shows first and last scores, and it passes only when lastScore is
        // strictly above passScore. For example, with passScore 60, a lastScore of 60 is a fail
        // here, while the other branches pass on maxScore >= passScore.
        if ("Nature.Plugin.XT3Plugin".Equals(pluginName))
        {
            if (examtimes > 1)
            {
                objs[0] = System.Math.Round(firstScore, 2);
                objs[1] = System.Math.Round(lastScore, 2);
                objs[2] = "补考";
                objs[3] = lastScore > passScore;
            }
            else if (examtimes == 1)
            {
                objs[0] = System.Math.Round(firstScore, 2);
                objs[3] = lastScore > passScore;
                objs[2] = "正常";
            }
            else if (examtimes == 0)
            {
                if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                {
                    objs[0] = "";
                    objs[2] = "考试中";
                }
                else
                {
                    objs[0] = "";
                    objs[2] = "缺考";
                }
            }
        }
        else
        {
            // ScoreAdmin_IsShowRepeatScore defaults to true. When it is on, repeat takers show the
            // first score plus the best score. When it is off, they show only the best score in
            // [0].
            bool showRepeatScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ScoreAdmin_IsShowRepeatScore"), true);

            if (showRepeatScore)
            {
                if (examtimes > 1)
                {
                    objs[0] = System.Math.Round(firstScore, 2);
                    objs[1] = System.Math.Round(maxScore, 2);
                    objs[2] = "补考";
                    objs[3] = (maxScore>= passScore);
                    // The Scored column decides the label colour: 1 gives a coloured label, and 0
                    // replaces the label with 未批改. For example, examtimes 2, firstScore 58.456,
                    // maxScore 75, passScore 60 and Scored 1 give 58.46, 75, a blue 补考 and true.
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                        objs[2] = "<span style='color:blue'>补考</span>";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                        objs[2] = "<span style='color:red'>未批改</span>";
                }
                else if (examtimes == 1)
                {
                    objs[0] = System.Math.Round(firstScore, 2);
                    objs[2] = "正常";
                    objs[3] = (maxScore >= passScore);
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                        objs[2] = "<span style='color:green'>正常</span>";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                        objs[2] = "<span style='color:red'>未批改</span>";
                }
                else if (examtimes == 0)
                {
                    // With no recorded attempt, time spent above 0 means the exam is still
                    // running; otherwise the student is marked absent.
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {

                        objs[0] = "";
                        objs[2] = "考试中";
                    }
                    else
                    {
                        objs[0] = "";
                        objs[2] = "<span style='color:gray'>缺考</span>";
                    }
                }
            }
            else
            {
                //多次考试时不显示多次成绩
                if (examtimes > 1)
                {
                    objs[0] = System.Math.Round(maxScore, 2);
                    objs[2] = "补考";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                        objs[2] = "<span style='color:blue'>补考</span>";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                        objs[2] = "<span style='color:red'>未批改</span>";
                    objs[3] = (maxScore >= passScore);
                }
                else if (examtimes == 1)
                {
                    objs[0] = System.Math.Round(firstScore, 2);
                    objs[2] = "正常";
                    objs[3] = (maxScore >= passScore);
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                        objs[2] = "<span style='color:green'>正常</span>";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                        objs[2] = "<span style='color:red'>未批改</span>";
                }
                else if (examtimes == 0)
                {
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {
                        objs[0] = "";
                        objs[2] = "考试中";
                    }
                    else
                    {
                        objs[0] = "";
                        objs[2] = "<span style='color:gray'>缺考</span>";
                    }
                }
            }
        }
        if (!DBNull.Value.Equals(dr["CommitStatus"]) && Convert.ToInt16(dr["CommitStatus"]) == 2)
        {
            objs[0] = "<span style='color:red'>违纪</span>";
            objs[2] = "<span style='color:red'>作弊</span>";
        }
        return objs.ToArray();
    }

    /// <summary>
    /// Lists scores for one paper. The query result is kept in session between pages and is rebuilt
    /// on the first page or when the filters change. Each row carries the score values from
    /// GetScoreAndStatus, the live status from the roster cache, the user's display fields,
    /// adjustment data and an exam token.
    /// </summary>
    private void GetOsceTestStudentListV1()
    {
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        int start = Convert.ToInt32(Request.Form["start"]);
        // Form values are not defaulted here, so a missing limit converts to 0 and the page comes
        // back with no rows.
        int limit = Convert.ToInt32(Request.Form["limit"]);
        string param = Request.Form["param"];
        string sort = Request.Form["sort"];
        string dir = Request.Form["dir"];

        bool needReloadAnswer = true;

        List<int> notGetStudents = new List<int>();
        string msg = string.Empty;
        string deviceid = string.Empty;
        deviceid = Request["deviceid"];
        if (string.IsNullOrEmpty(deviceid))
        {
            deviceid = "";
        }

        // The first page rebuilds the answer sheet and probes every configured server other than
        // localhost, so offline mirrors can come back before the data is read.
        if (start == 0)//start 0 为第一次读取，强制重建正确答案，以免翻页重新计算分数导致损失
        {
            needReloadAnswer = TestController.BuildAnswerSheet(paperID);


            List<ServerConfig> servers = ServerConfigManager.GetServerConfig();
            foreach (ServerConfig server in servers)
            {
                if ("localhost".Equals(server.Url))
                    continue;

                bool result = TestMirrorServerStatus(server);
            }
        }

        //成绩汇总中，有考生信息筛选时点击成绩页，成绩页左上角条件显示不匹配  
        Session["PaperAnalyze_FilterArrangeIDs"] = "";
        Session["PaperAnalyze_FilterGroupIDs"] = "";
        //统计参数是否有变化，以便节约资源
        string paraKey = paperID + sort + dir;         

        // The cache key for the stored table starts as paper id, sort and dir, and each non-empty
        // filter value is appended to it. For example, paper 7 sorted by score DESC with arrangeID
        // 3 gives "7scoreDESC3".
        Dictionary<string, string> conditions = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(param))
        {
            JsonObject json = (JsonObject)JsonTextParser.ParseText(param);

            foreach (KeyValuePair<string, object> kv in json.Attributes)
            {
                if (!string.IsNullOrEmpty(kv.Value.ToString()))
                {
                    if (kv.Key.ToString().Equals("userGroupID") && !kv.Value.ToString().Equals("root"))
                    {//查询考生所在组别
                        List<int> ids = new List<int>();
                        int parentID = Convert.ToInt32(kv.Value.ToString());
                        ids.Add(parentID);
                        bool isInSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);
                        if (isInSubGroup)
                        {
                            List<GROUPINFO> cacheGroups = CacheManager.GetCache_Groups();
                            GROUPROLEManager.GetTreeChildren(parentID, cacheGroups, ids);
                        }
                        string groupIDs = string.Empty;
                        foreach (int groupID in ids)
                        {
                            groupIDs += groupID + ",";
                        }
                        groupIDs = groupIDs.TrimEnd(',');
                        conditions.Add(kv.Key, groupIDs);

                        // The chosen group and arrangement filters are also stored in session.
                        // This keeps the score page's filter display consistent when the user
                        // follows through from here.
                        Session["PaperAnalyze_FilterGroupIDs"] = groupIDs;
                    }
                    else
                    {
                        if("arrangeID".Equals(kv.Key.ToString()))
                        {
                            Session["PaperAnalyze_FilterArrangeIDs"] = kv.Value;
                        }
                        conditions.Add(kv.Key, kv.Value.ToString());
                    }
                    paraKey += kv.Value.ToString();
                }
            }
        }

        int UserID = LoginChecker.GetUserID();//LoginUserID
        string isTeacherType = BatcVolumeSetManager.IsTeacherRole(paperID, UserID);
        // A teacher role found for this paper, or GroupAdmin mode, adds a TeacherRole condition of
        // the form "{type}-{userID}", which limits the query to that teacher's students.
        if (Request.Form["mode"] == "GroupAdmin")
        {
            isTeacherType = "UserAdmin";
        }


        if (!string.IsNullOrEmpty(isTeacherType))//是老师的需要按照老师规则查询
        {
            conditions.Add("TeacherRole", isTeacherType + "-"+ UserID.ToString());
        }
        else
        {
            // Otherwise the role ids are found by role name, with -2 meaning not found. A user
            // holding the role named 部门管理员 is limited as "UserAdmin-{userID}".
            int roleSystemID = -2;
            int roleGroupID = -2;
            List<ROLEADMIN> roles = ROLEADMINManger.GetAllRoles();
            foreach(ROLEADMIN role in roles)
            {
                if (role.RoleName.Equals("系统管理员"))
                {
                    roleSystemID = role.RoleID;
                }
                else if (role.RoleName.Equals("部门管理员"))
                {
                    roleGroupID = role.RoleID;
                }
            }

            List<int> roles_user = USERROLEManager.GetRoles(UserID);
            if(roles_user.Contains(roleGroupID))
            {
                conditions.Add("TeacherRole", "UserAdmin-" + UserID);
            }
        }

        System.Data.DataTable StudentScoreTable = null;
        // The stored table is reused only when start is not 0 and the key matches the last one
        // stored. Any filter or sort change forces a new query.
        if (start == 0 || Session["PaperStudentScorePar_ParamSave"] == null || Session["PaperStudentScorePar_ParamSave"].ToString() != paraKey)
        {
            Session["PaperStudentScorePar_ParamSave"] = paraKey;

            StudentScoreTable = ScoreAdminMessage.QueryPaperStudentScoreTable(paperID, sort, dir, conditions);
            //先只检查考场，再加上班级筛选条件来查询考生
            System.Data.DataTable temp_table = ScoreAdminMessage.QueryPaperStudentScoreTable_Filed(paperID, sort, dir, conditions);

            // When the arrangement-plus-class query finds nobody but the arrangement-only query
            // does, the arrangement-only result is used.
            if(temp_table.Rows.Count>0 && StudentScoreTable.Rows.Count==0)
            {//bug修改：班级条件筛选时，考场对应的班级集合不满足，则退回考场集合
                StudentScoreTable = temp_table;
            }

            Session["PaperStudentScore_Table"] = StudentScoreTable;
        }
        else
        {
            StudentScoreTable = Session["PaperStudentScore_Table"] as DataTable;
        }
        PAPER paper = CacheManager.GetCache_Paper(paperID);
        decimal passScore = new decimal(0);
        // The pass mark is read from the paper only when there are rows. With no rows the table is
        // empty and the pass mark is never used.
        if (StudentScoreTable.Rows.Count > 0)
        {
            passScore = paper.PassingScore;
        }

        List<int> studentsID = new List<int>();
        string singnStr = string.Empty;
        foreach (DataRow dr in StudentScoreTable.Rows)
        {
            studentsID.Add(Convert.ToInt32(dr["StudentUserID"]));
            singnStr = singnStr + dr["StudentUserID"].ToString() + ",";
        }
        // All user ids in the table, not just the current page, are stored in session as a comma
        // list for the paper-analysis pages.
        Session["scoreAdmin_paperAnalyse_userIDs"]= singnStr.TrimEnd(',');

        DataTable scoreTbl = USERManager.GetUserDisplayFieldsByUserIDs(studentsID);

        int curUserID = LoginChecker.GetUserID();
        USERINFO userInfo = CacheManager.GetCache_UserInfo(curUserID);
        Int32 branchGroupID = userInfo.BranchGroupID;

        List<UserDetailFields> lstUserDetailFields = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(branchGroupID);

        List<JsonObject> lstRows = new List<JsonObject>();
        // The page is rows start to start+limit-1, stopping at the end of the table. For example,
        // start 20 and limit 10 on 25 rows gives rows 20 to 24.
        for (int i = start; i < start + limit && i < StudentScoreTable.Rows.Count; i++)
        {
            #region 内容

            DataRow dr = StudentScoreTable.Rows[i];
            int arrangeID = Convert.ToInt32(dr["testarrangeid"]);
            int studentUserid = Convert.ToInt32(dr["studentuserid"]);


            JsonObject jo = new JsonObject();
            jo.setAttribute("userID", studentUserid);
            jo.setAttribute("userName", USERManager.RemoveBranchCodePrefix(dr["username"].ToString()));


            string status = string.Empty;

            // The live status comes from the arrangement's roster cache. A student missing from it
            // makes the lookup throw, and the empty catch leaves status as "".
            try
            {
                TestStudent testStudent = CacheManager.GetCache_TestStudents(arrangeID)[studentUserid];
                if (testStudent != null)
                {
                    status = testStudent.Status;
                }
            }
            catch (Exception)
            {
            }

            // The status is shown in brackets after the name, for example "Name[考试中]", or "Name[]"
            // when none was found.
            jo.setAttribute("trueName", dr["truename"].ToString() + "["+ status + "]");
            jo.setAttribute("userCode", USERManager.RemoveBranchCodePrefix(dr["usercode"].ToString()));

            //生成二次登录的Token，方便监考端进行重新生成考试标准。
            Dictionary<string, object> tokenDic = new Dictionary<string, object>();
            tokenDic.Add("paperid", paperID);
            tokenDic.Add("arrangeid", arrangeID);
            tokenDic.Add("userid", studentUserid);
            tokenDic.Add("deviceid", deviceid);
            Nature.Token.JWTToken tokenObj = new Nature.Token.JWTToken();
            string str_token = tokenObj.CreateToken(tokenDic);
            jo.setAttribute("exam_token", str_token);


            jo.setAttribute("arrangeName", dr["TestArrangeName"].ToString());

            //根据人工阅卷分数对应的状态
            Object[] objs = GetScoreAndStatus(dr, passScore);
            string passExt = Convert.ToString(objs[2]);
            jo.setAttribute("getScore", objs[0]);
            jo.setAttribute("lastScore", objs[1]);
            jo.setAttribute("status", status);
            jo.setAttribute("isPass", objs[3]);


           
            // A non-empty TimeSpell in seconds is turned into a time string by Util.SecToTime.
            // NULL is shown as empty.
            string usedTime = DBUtil.DB2Value(dr["TimeSpell"], "").ToString();
            if (!string.IsNullOrEmpty(usedTime))
            {
                usedTime = Util.SecToTime(Convert.ToInt32(usedTime));
            }
            jo.setAttribute("usedTime", usedTime);
            jo.setAttribute("postTime", DBUtil.DB2Value(dr["CommitTime"], "").ToString());
            jo.setAttribute("loginTime", DBUtil.DB2Value(dr["LoginTime"], "").ToString());
            jo.setAttribute("curPosition", DBUtil.DB2Value(dr["CurPosition"], "").ToString());
            
            // The display-field table is matched by UserID. When a match is found, each configured
            // user field is copied as field_{FieldID} and the group ids are resolved to names.
            DataRow[] students = scoreTbl.Select("UserID=" + Convert.ToInt32(dr["StudentUserid"]));
            if (students.Length > 0)
            {
                foreach (UserDetailFields udf in lstUserDetailFields)
                {
                    jo.setAttribute("field_" + udf.FieldID, DBUtil.DB2Value(students[0]["Field_" + udf.FieldID], "").ToString());
                }
                string groupIDs = DBUtil.DB2Value(students[0]["groupIDs"], "").ToString();
                string groupNames = GROUPUSERManager.GetGroupNames(groupIDs, true);
                jo.setAttribute("groupNames", groupNames);
            }

            string adjustScore = DBUtil.DB2Value(dr["adjustScore"], "").ToString();
            jo.setAttribute("adjustScore", adjustScore);
            jo.setAttribute("adjustReason", DBUtil.DB2Value(dr["adjustReason"], "").ToString());
            double finalScore = Convert.ToDouble(DBUtil.DB2Value(dr["finalScore"], -1));//最终得分
            jo.setAttribute("finalScore", DBUtil.DB2Value(dr["finalScore"], "").ToString());
            int applyAdjustStatus = Convert.ToInt32(DBUtil.DB2Value(dr["ApplyAdjust"], 0));
            // ApplyAdjustStatus is -2 when no adjusted score exists. Otherwise, a value other than
            // 1 becomes -1 when the user holds right item 79, and everything else keeps the stored
            // value. For example, an adjusted score with ApplyAdjust 0 and the right gives -1, and
            // ApplyAdjust 1 stays 1.
            if (string.IsNullOrEmpty(adjustScore))
            {//如果没有调整过分数，则表示没有申请过调整
                applyAdjustStatus = -2;//没有申请过调整
            }
            else
            {
                bool hasRight = Right.GetRightItem(UserID, 79);
                if (applyAdjustStatus != 1)
                {
                    if (hasRight)
                    {
                        applyAdjustStatus = -1;//可以申请调整
                    }
                }
            }
            jo.setAttribute("ApplyAdjustStatus", applyAdjustStatus);
            #endregion
            lstRows.Add(jo);
        }
      

        JsonObject jsonRow = new JsonObject();
        
        jsonRow.setAttribute("totalCount", StudentScoreTable.Rows.Count);
        // When some students are noted as not yet collected, a line with their count is added to
        // msg, after a <br> if msg already has text.
        if(notGetStudents.Count>0)
        {
            if(!string.IsNullOrEmpty(msg))
            {
                msg = msg + "<br>";
            }
            msg =msg + "还有" + notGetStudents.Count + "考生数据未回收，请2小时稍后再次查询。";

        }
        if(!string.IsNullOrEmpty(msg))
        {
            jsonRow.setAttribute("msg", msg);
        }
        jsonRow.setAttribute("success", true);
        
        jsonRow.setAttribute("data", lstRows.ToArray());

        Response.Write(jsonRow.ToString());
        Logger.Log(Logger.LEVEL.ERROR, "调试TestStudent.aspx>GetOsceTestStudentList.aspx", "输出：" + jsonRow.ToString());
    }

    private void GetTeacherUnResponedMessage()
    {
        // Gathers unanswered student requests for the teacher: from the local database for master
        // or untyped servers, and from each mirror-type server over HTTP. Local requests about
        // window changes may be approved automatically when the last two snapshots match. The list
        // is stored in session for the monitor list handlers and returned as JSON or JSONP.
        Logger.Log(Logger.LEVEL.DEBUG, "调试GetTeacherUnResponedMessage", "1.start");
        bool module_MultiServer = false;
        string ModulesConfig = ConfigManager.GetConfig("Modules");
        if (!string.IsNullOrEmpty(ModulesConfig))
        {
            JsonObject jsonModule = (JsonObject)JsonTextParser.ParseText(ModulesConfig);

            if (jsonModule.ContainsKey("MultiServer"))
            {
                module_MultiServer = Convert.ToBoolean(jsonModule.getAttribute("MultiServer"));
            }
        }
        int arrangeID = 0;
        // arrangeID is optional and stays 0 when absent. Both the local query and the mirror
        // request receive it as given.
        string queryarrangeID = Request["arrangeID"];
        if(!string.IsNullOrEmpty(queryarrangeID))
        {
            arrangeID = Convert.ToInt32(queryarrangeID);
        }
        int UserID = LoginChecker.GetUserID();
        USERINFO userInfo = CacheManager.GetCache_UserInfo(UserID);
        int branchGroupID = userInfo.BranchGroupID;

        // Right item 73 is required. Without it the request ends with status 403 and an empty
        // body.
        if (!Right.GetRightItem(UserID, 73))
        {
            Logger.Log(Logger.LEVEL.INFO, "调试GetTeacherUnResponedMessage", "2.arrangeID："+arrangeID+"用户没有考试监控权限，疑似非法请求!\n UserAgent:" + Request.UserAgent);             
            Response.StatusCode = 403;
            return;
        }        

        Dictionary<int, string> dicPapers = new Dictionary<int, string>();
        Dictionary<int, string> dicArrange = new Dictionary<int, string>();

        List<JsonObject> lstRows = new List<JsonObject>();

        string strArrangeID = arrangeID.ToString();
        //先查询考试模式，获得从服务器列表
        List<ServerConfig> servers = ServerConfigManager.GetServerConfig();
        StringBuilder sbConn = new StringBuilder();
        // Each configured server is handled by type. "master" or an empty type means a local
        // database query, and "mirror" means a remote query. Other types are ignored. Connection
        // errors are collected in sbConn and returned in msg.
        foreach (ServerConfig server in servers)
        {
            if (server.Type == "master" || server.Type=="")
            {

                // The query is limited by arrangement, the session teacher and the teacher's
                // branch group.
                List<ExamLog> messages = ExamControlManager.GetUnResponsedExamLogByTeacherID(arrangeID, Convert.ToInt32(Session[SessionList.LoginUserID]), branchGroupID);
                Logger.Log(Logger.LEVEL.DEBUG, "调试GetTeacherUnResponedMessage", "3.查询主服务器数据，记录数：" + messages.Count);

                List<int> userids = new List<int>();
                // Paper and arrangement names are looked up once per id and kept in dictionaries,
                // because every row below needs them.
                foreach (ExamLog message in messages)
                {
                    ExamLog myMessage = message;
                    int paperID = myMessage.PaperID;
                    int pArrangeID = myMessage.TestArrangeID;
                    if (!dicPapers.ContainsKey(paperID))
                    {
                        string paperName = CacheManager.GetCache_Paper(paperID).Name;
                        dicPapers.Add(paperID, paperName);
                    }
                    if (!dicArrange.ContainsKey(pArrangeID))
                    {
                        string arrangeName = CacheManager.GetCache_TestArrange(pArrangeID).TestArrangeName;
                        dicArrange.Add(pArrangeID, arrangeName);
                    }
                    userids.Add(Convert.ToInt32(myMessage.StudentUserIDs));
                }
                foreach (ExamLog message in messages)
                {
                    ExamLog myMessage = message;
                    bool isExit = false;
                    JsonObject js = new JsonObject();

                    string exam_url = server.Url;
                    js.setAttribute("examServerUrl", exam_url);
                    js.setAttribute("logID", myMessage.EventID);
                    int pArrangeID = Convert.ToInt32(myMessage.TestArrangeID);
                    int myPaperID = Convert.ToInt32(myMessage.PaperID);
                    // When the requested arrangement's roster cache is not empty, only requests
                    // from students in it are kept, and names come from that cache. When it is
                    // empty, names come from the user cache, and a user missing from that cache
                    // leaves the name fields out.
                    Dictionary<int, TestStudent> testStudents = CacheManager.GetCache_TestStudents(arrangeID);
                    if (testStudents.Count > 0)
                    {
                        int userID = Convert.ToInt32(myMessage.StudentUserIDs);
                        js.setAttribute("userID", userID);
                        if (!testStudents.ContainsKey(userID))
                        {
                            continue;
                        }
                        js.setAttribute("userName", USERManager.RemoveBranchCodePrefix(testStudents[userID].UserName));
                        js.setAttribute("trueName", testStudents[userID].ChineseName);
                        js.setAttribute("groupName", testStudents[userID].GroupNames);
                    }
                    else
                    {
                        USERINFO user = CacheManager.GetCache_UserInfo(Convert.ToInt32(myMessage.StudentUserIDs));
                        if (user != null)
                        {
                            js.setAttribute("userID", user.UserID);
                            js.setAttribute("userName", user.Name);
                            js.setAttribute("trueName", user.ChineseName);
                            js.setAttribute("groupName", GROUPUSERManager.GetGroupNames(user.UserID));
                        }
                    }

                    string eventType = myMessage.EventType;
                    // Each event type is mapped to a label and an actionName that the client uses
                    // to send the teacher's decision back. Types not listed get neither field.
                    if (eventType == ExamLog.EnumType.FaceverifyNotified.ToString())
                    {
                        js.setAttribute("category", "许可再次登陆");
                        js.setAttribute("actionName", "updateStudentStartExam");
                    }
                    else if (eventType == ExamLog.EnumType.ExamNameChanged.ToString())
                    {
                        js.setAttribute("category", "许可当前座位");
                        js.setAttribute("actionName", "updateStudentPosition");
                    }
                    else if (eventType == ExamLog.EnumType.CutWindow.ToString())
                    {
                        js.setAttribute("category", "解除切屏锁定");
                        js.setAttribute("actionName", "updateStudentScreenLockStatus");
                    }
                    else if (eventType == ExamLog.EnumType.WindowChanged.ToString())
                    {
                        js.setAttribute("category", "解除浮窗锁屏");
                        js.setAttribute("actionName", "updateStudentTopWinLockStatus");

                        bool ifDisk = ConfigManager.GetBoolean("EXAM_CompareCheatingImagesOnServer", false);
                        bool ifMonitor = false;
                        if(!ifDisk)
                        {
                            ifMonitor = ConfigManager.GetBoolean("EXAM_CompareCheatingImagesOnMonitor", true);
                        }
                        // With EnabedCheatImageAutoHandler on, window-change requests are checked
                        // automatically. The two most recent snapshots are compared, and a latest
                        // image already in the per-arrangement handled list in Application state
                        // is not checked again.
                        if (ConfigManager.GetBoolean("EnabedCheatImageAutoHandler",false))
                        {//如果存在浮窗截图，则自动处理解除锁定

                            List<string> handlers = (List<string>)Application["HandlerSnapshot_" + arrangeID];
                            if (handlers == null)
                            {
                                handlers = new List<string>();
                                Application.Lock();
                                Application["HandlerSnapshot_" + arrangeID] = handlers;
                                Application.UnLock();
                            }

                            string latestImage = "";
                            string nextImage = "";
                            string userHostAddress = Request.UserHostAddress;
                            try
                            {
                                GetSnapshotFiles(Convert.ToInt32(myMessage.StudentUserIDs), arrangeID, out latestImage, out nextImage);
                                if(!string.IsNullOrEmpty(latestImage) && !handlers.Contains(latestImage))
                                {
                                    //对两张图进行对比，如果相同则自动处理浮窗截屏事件
                                    double value = ImageUtil.compareImage(latestImage, nextImage, true);
                                    // A similarity of 0.98 or more counts as no change on screen.
                                    // The request is then approved as if a teacher allowed it, the
                                    // approval is pushed to the other servers, and the row is left
                                    // out of the list. For example, 0.995 is handled
                                    // automatically, 0.9 is shown to the teacher, and -1 means the
                                    // images differ in size.
                                    if (value < 0.98)
                                    {
                                        if (value == -1)
                                        {
                                            Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx.cs", "图片大小不同，无法比较");
                                        }
                                    }
                                    else
                                    {
                                        string ResponseExt = "1";

                                        isExit = true;
                                        Logger.Log(Logger.LEVEL.ERROR, "TestStudent.aspx", "浮窗检测截屏，已在后台自动处理!图片："+latestImage+ "相识度：" + value);
                                        ExamControlManager.UpdateStudentExamMessage(arrangeID, Convert.ToInt32(myMessage.StudentUserIDs), ExamLog.EnumType.WindowChanged.ToString());
                                        Logger.Log(Logger.LEVEL.DEBUG, "调试GetTeacherUnResponedMessage", "浮窗判定没有作弊，后台自动处理解除锁屏，相识度：" + value);
                                        Dictionary<string, string> paraMirror = new Dictionary<string, string>();
                                        paraMirror.Add("action", "UpdateStudentExamMessageResponseExt");
                                        paraMirror.Add("arrangeID", arrangeID.ToString());
                                        paraMirror.Add("studentID", myMessage.StudentUserIDs );                                        
                                        paraMirror.Add("messageType", ExamLog.EnumType.WindowChanged.ToString());
                                        paraMirror.Add("responseExt", ResponseExt);
                                        paraMirror.Add("position", userHostAddress);
                                        string strUrl = "/CommonService/MultiServer.aspx";
                                        PostData_MultiServer(strUrl, paraMirror);//将数据推送到镜像服务器
                                    }
                                    // The latest image is recorded whether or not it was approved,
                                    // so the same pair is compared only once. A new snapshot is
                                    // needed before another automatic check.
                                    handlers.Add(latestImage);
                                }
                            }
                            catch(Exception exa)
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "调试GetTeacherUnResponedMessage,自动处理解除锁屏异常", exa.Message + exa.StackTrace);
                            }                            
                        }
                    }
                    else if (eventType == ExamLog.EnumType.FaceVerifyFail.ToString())
                    {
                        js.setAttribute("category", "解除人脸锁定");
                        js.setAttribute("actionName", "updateStudentFaceVerifyLockStatus");
                    }

                    js.setAttribute("TestArrangeID", pArrangeID);
                    // Both name lookups use dictionaries filled from every message earlier in this
                    // branch, so each key is present.
                    js.setAttribute("paperName", dicPapers[myPaperID]);
                    js.setAttribute("arrangeName", dicArrange[pArrangeID]);
                    js.setAttribute("reason", myMessage.EventInfo);
                    js.setAttribute("requestTime", myMessage.EventTime.ToString("yyyy-MM-dd HH:mm:ss"));

                    // isExit marks a request that was handled automatically. Such a row is dropped
                    // and the flag is reset for the next message.
                    if (isExit)
                    {
                        isExit = false;
                    }
                    else
                    {
                        lstRows.Add(js);
                    }
                }
            }
            else if ("mirror".Equals(server.Type))
            {
                Logger.Log(Logger.LEVEL.DEBUG, "调试GetTeacherUnResponedMessage", "4.开始查询mirror子服务器服务器数据");
                try
                {
                    // A mirror marked offline is handled through a timestamp in the runtime cache.
                    // The first time it is seen, the time is stored and the server is skipped.
                    // Later, once more than 300 seconds have passed, the time is reset and
                    // TestMirrorServerStatus probes the server, and the server is skipped when the
                    // probe fails.
                    if (server.Status=="0")
                    {
                        //离线服务器等待5分钟再自动尝试上线。
                        string mirroServer_updateTime = "MirrorServer_OfflineTime_" + server.Name;
                        if (HttpRuntime.Cache.Get(mirroServer_updateTime) == null)
                        {
                            //第一次
                            Cache.Insert(mirroServer_updateTime, DateTime.Now);
                            continue;
                        }
                        else
                        {
                            Object time = Cache.Get(mirroServer_updateTime);

                            DateTime weihu_datatime = System.Convert.ToDateTime(time);
                           
                            
                            if ((DateTime.Now - weihu_datatime).TotalSeconds>300)//5分钟
                            {
                                Cache[mirroServer_updateTime] = DateTime.Now;

                                bool ValidServer = TestMirrorServerStatus(server);
                                if(!ValidServer)
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    // The mirror receives the same kind of identification as in the list sync:
                    // server serial, master token and the session teacher id.
                    Dictionary<string, string> para = new Dictionary<string, string>();

                    para.Add("action", "GetTeacherUnResponedMessage");
                    Logger.Log(Logger.LEVEL.DEBUG, "调试:", "请求镜像服务器：arrangeID:" + arrangeID);
                    para.Add("arrangeID", arrangeID.ToString());
                    para.Add("serversn", BLLUtil.GetServerSN());
                    para.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
                    para.Add("teacherUserID", Session[SessionList.LoginUserID].ToString());
                    string url = server.Url;
                    if (!string.IsNullOrEmpty(server.InnerUrl))
                    {
                        url = server.InnerUrl;
                    }
                    string post_url = url + "/CommonService/MultiServer.aspx";
                    string result = HttpUtil.Post(post_url, para);

                    // Mirror rows are added as they arrive, with the mirror's Url attached so that
                    // the teacher's answer can be sent to the right server. Paper and arrangement
                    // names are left blank.
                    JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
                    JsonArray data = json.getAttribute("data") as JsonArray;
                    //循环数据，更新相应的值
                    foreach (var item in data.Items)
                    {
                        JsonObject info = item as JsonObject;
                        info.setAttribute("examServerUrl", server.Url);
                        info.setAttribute("paperName", "");
                        info.setAttribute("arrangeName", "");
                        lstRows.Add(info);
                    }    
                }catch(Exception exa)
                {
                    // A mirror is marked offline only when the error message contains 超时. Other
                    // errors are just reported in msg.
                    if(exa.Message.Contains("超时"))
                    {
                        server.Status = "0";
                        ServerConfigManager.ModifyServerConfigStatus(server.Name, "0");
                        Logger.Log(Logger.LEVEL.ERROR, "请求UnResponedMessage时异常!", exa.Message + exa.StackTrace + "服务暂时离线");
                    }
                    sbConn.AppendLine("线路" + server.Name + "，" + exa.Message);
                }
              
            }
        }
        JsonObject jsonRow = new JsonObject();
        jsonRow.setAttribute("success", true);
        jsonRow.setAttribute("code", 0);
        jsonRow.setAttribute("totalCount", lstRows.Count);
        jsonRow.setAttribute("data", lstRows.ToArray());
        jsonRow.setAttribute("msg", sbConn.ToString());
        bool useCallBack = false;
        string callback = Request.QueryString["callback"];
        if (callback != null && IsCallbackName(callback))
        {
            useCallBack = true;
            Response.ContentType = "text/javascript";
        }
        else
        {
            Response.ContentType = "application/x-json";
        }
        string returnStr = "";

        if (useCallBack)
        {
            // The JSONP wrapper here puts the callback and "( " on one line, with no newline
            // between them as in GetStudentList.
            returnStr = "/**/" + System.Environment.NewLine + callback + "( ";
        }
        returnStr += jsonRow.ToString();

        if (useCallBack)
        {
            returnStr += ");";
        }

        //写响应
        Session["Exam_UnResponseMessage_" + arrangeID] = lstRows;
        Response.Write(returnStr);
        
    }

    /// <summary>
    /// Finds the two snapshot files that come first after sorting with FileInfoComparer, and the
    /// caller treats the first one as the latest. The files come from the folder
    /// T{arrangeID}_S{userID}. When the folder is missing or holds fewer than two files, both
    /// outputs are "".
    /// </summary>
    public void GetSnapshotFiles(int userID, int arrangeID, out string latestImage, out string nextImage)
    {
        Dictionary<string, string> para = new Dictionary<string, string>();     
        string path = Server.MapPath("~/StudentCenter");
        path = System.IO.Path.Combine(path, "Snapshot\\Cache\\T" + arrangeID + "_S" + userID);
        if (!Directory.Exists(path))
        {
            Logger.Log(Logger.LEVEL.ERROR, "GetSnapshotFiles", "还没有快照照片");
            latestImage = "";
            nextImage = "";
           
        }
        else
        {
            //按照时间顺序进行排列
            DirectoryInfo dir = new DirectoryInfo(path);
            FileInfo[] dirInfo = dir.GetFiles();
            List<FileInfo> lstFiles = new List<FileInfo>(dir.GetFiles());
            //按快照的命名规则而言，需要把时间最近的两个图片先列出来
            if (lstFiles.Count > 1 )
            {
                lstFiles.Sort(new FileInfoComparer());
                FileInfo fileLatest = lstFiles[0];
                FileInfo fileNext = lstFiles[1];
                // The paths are physical folder paths joined with "/", suitable for image
                // comparison on this server but not for use as URLs.
                latestImage = path + "/" + fileLatest.Name;
                nextImage = path + "/" + fileNext.Name;
            }
            else
            {
                latestImage = "";
                nextImage = "";
            }
        }
    }
    /// <summary>
    /// 镜像服务器专用，向多服务器推数据。调用服务器。
    /// </summary>
    /// <param name="url">相对路径，如‘/mirror/MirrorForMaster.aspx’</param>
    /// <param name="para">参数集合，参数一律按软件服务器的名称来传递，在镜像服务器上再进行解析</param>
    /// <returns></returns>
    private string PostData_MultiServer(string url, Dictionary<string, string> para)
    {
        bool module_MultiServer = false;
        string ModulesConfig = ConfigManager.GetConfig("Modules");
        if (!string.IsNullOrEmpty(ModulesConfig))
        {
            JsonObject jsonModule = (JsonObject)JsonTextParser.ParseText(ModulesConfig);

            if (jsonModule.ContainsKey("MultiServer"))
            {
                module_MultiServer = Convert.ToBoolean(jsonModule.getAttribute("MultiServer"));
            }
        }

        JsonObject json = new JsonObject();
        JsonArray data = new JsonArray();

        // The caller's dictionary is changed in place. A dictionary that already holds serversn,
        // token or teacherUserID makes Add throw, so a fresh dictionary is needed for each call.
        para.Add("serversn", BLLUtil.GetServerSN());
        para.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
        para.Add("teacherUserID", Session[SessionList.LoginUserID].ToString());

        // The log copy leaves out the token, so the master token is not written to the log.
        Dictionary<string, string> logPara = new Dictionary<string, string>(para);
        logPara.Remove("token");

        List<ServerConfig> servers = ServerConfigManager.GetServerConfig();

        foreach(ServerConfig server in servers)
        {
            if (!"master".Equals(server.Type, StringComparison.CurrentCultureIgnoreCase) && Convert.ToBoolean(server.Enabled))
            {
                try
                {
                    string result = HttpUtil.Post(server.Url + url, para);
                    data.Add(result);
                    Logger.Log(Logger.LEVEL.INFO, "向服务器推送指令", "server:" + server.Url + ",para:" + Util.ToString(logPara) + ",结果：" + result);
                }
                catch (Exception exa)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "CacheManager.Remove", server.Url + "访问异常，" + exa.Message);
                    data.Add(server.Url+"访问异常，" + exa.Message);
                }
            }
        }
        json.setAttribute("success", true);
        json.setAttribute("data", data);
        return json.ToString();

    }

    /// <summary>
    /// Returns true when int.Parse succeeds. Null, non-numeric text and values outside the int
    /// range all give false, while surrounding whitespace such as " 12 " is accepted.
    /// </summary>
    public bool isInt(string num)
    {
        try
        {
            int n = int.Parse(num);
        }
        catch
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns the index of the last '/' in the string, or 0 when there is none. For example,
    /// "a/b/c" gives 3. A string whose only '/' is at position 0 also gives 0.
    /// </summary>
    private int indexOf(string str)
    {
        int number = 0;
        for (int i = 0; i < str.Length; i++)
        {
            if (str[i].Equals('/'))
            {
                number = i;
            }
        }
        return number;
    }
}
