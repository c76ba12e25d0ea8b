/*
 * Serves the logged-in user's configuration and menu data as JSON for the client-side HTML pages.
 * ProcessRequest stores the request objects in instance fields and dispatches on the "action"
 * parameter: "getconsole" goes to SettingsHandler, and "GetConfig" goes to GetConfig. GetConfig
 * reads site settings, branch module overrides, audit levels and the user's rights into a single
 * JSON object. GetConsole and its helpers (GetRecentPapers, GetRecentExams, GetRecentCourses,
 * GetLogs, GetChartExamData) build console dashboard data, each scoped by the session user's
 * branch group and roles. Every method reads the login user ID from Session, so ProcessRequest
 * must fill the fields before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL.Util;
using Nature.BLL;
using Nature.Model;
using System.Data;
using System.Text.RegularExpressions;
using Nature.Common.Security;
using Nature.Plugin.Login;

/// <summary>
/// 返回用户菜单的JSON数据,为客户端的HTML使用
/// </summary>
[Obsolete]
public class MenuHandler : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// Per-request context objects, assigned at the top of ProcessRequest. Every private method
    /// reads Session, Request or Response through these fields rather than taking a context
    /// parameter.
    /// </summary>
    HttpSessionState Session = null;
    HttpApplicationState Application = null;
    HttpRequest Request = null;
    HttpResponse Response = null;
    HttpServerUtility Server = null;

    /// <summary>
    /// Assigns the context fields first, then dispatches. The action name is matched
    /// case-sensitively, so "getconfig" or an unknown action writes an empty response.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        Session = context.Session;
        Application = context.Application;
        Request = context.Request;
        Response = context.Response;
        Server = context.Server;
        try
        {
            // Request["action"] searches the query string, form, cookies and server variables in
            // turn, so the action can arrive by GET or POST.
            string action = Request["action"];
            if ("getconsole".Equals(action))
            {
                new SettingsHandler().ProcessRequest(context);
            }
            //get the configurement for login users.
            else if ("GetConfig".Equals(action))
            {
                GetConfig();
            }
        }
        catch (Exception ex)
        {
            // Any exception thrown below, such as an invalid cast of the Modules JSON or a null
            // user, ends up here. It is logged under the "menu.ashx" tag and the client receives
            // no body at all.
            Logger.Log(Logger.LEVEL.ERROR, "menu.ashx", ex.Message+ex.StackTrace);
        }
    }
    [Obsolete]
    private void GetConfig()
    {
        JsonObject result;
        // An anonymous session gets {success:false, url:<login page>} and nothing else, so the
        // client can redirect. The UI_LoginPage setting overrides the "Login.html" fallback.
        if (Session[SessionList.LoginUserID] == null)
        {
            result = new JsonObject();
            result.setAttribute("success", false);
            string LoginPage = ConfigManager.GetConfig("UI_LoginPage");
            if (String.IsNullOrEmpty(LoginPage))
            {
                LoginPage = "Login.html";
            }
            result.setAttribute("url", LoginPage);
            Response.Write(result.ToString());
            return;
        }
        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        USERINFO user= CacheManager.GetCache_UserInfo(userID);
        // Starts from the user's cached BranchGroupID, but a "BranchGroupID" value in the session
        // wins. For example, cached 0 with session 7 gives branchID 7. This value drives the
        // branch module override, the AllStudentAdmin lookup and the emitted BranchGroupID.
        int branchID = Convert.ToInt32(user.BranchGroupID);
        if (Session["BranchGroupID"]!=null)
        {
            branchID = Convert.ToInt32(Session["BranchGroupID"]);
        }

        //总管理员可选择二级机构
        string AdminSubGroup = ConfigManager.GetConfig(ConfigManager.AdminSubGroup);
        JsonObject configJson = new JsonObject();
        configJson.setAttribute("success", true);
        // Only the exact strings "1" or "true" count as on; "True" or "yes" give false.
        // ProblemRevise and UserAdmin_ReadOnly below follow the same rule.
        configJson.setAttribute("AdminSubGroup", ("1".Equals(AdminSubGroup) || "true".Equals(AdminSubGroup)));

        JsonObject userinfo = new JsonObject();

        userinfo.setAttribute("userid", user.UserID);
        userinfo.setAttribute("name", user.Name);
        userinfo.setAttribute("chinesename", user.ChineseName);
        configJson.setAttribute("user", userinfo);

        //课程导出只能导出课程名,方便导入、导出
        bool IsCourseNameOnly = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsCourseNameOnly"), true);
        configJson.setAttribute("IsCourseNameOnly",IsCourseNameOnly);

        //问题修订
        bool Problem_isRevise = false;
        string ProblemRevise = ConfigManager.GetConfig(ConfigManager.ProblemRevise);
        if (!string.IsNullOrEmpty(ProblemRevise))
        {
            Problem_isRevise = "1".Equals(ProblemRevise) || "true".Equals(ProblemRevise);
        }
        configJson.setAttribute("ProblemRevise", Problem_isRevise);
        
        string strModules = ConfigManager.GetConfig(ConfigManager.Modules);
        bool ProblemAdmin = false;
        bool StudyAdmin = false;
        // Module defaults that apply when the Modules setting is empty or omits a key: exam on,
        // and problem admin, study and multi-server off.
        bool ExamAdmin = true;
        bool MultiServer = false;
        string uiType = "";
        //菜单功能配置
        if (!string.IsNullOrEmpty(strModules))
        {
            // The Modules setting must be a JSON object text. The shared result variable is reused
            // here for the parsed settings, and a non-object value throws into ProcessRequest's
            // catch.
            result = (JsonObject)JsonTextParser.ParseText(strModules);
            if (result.ContainsKey("ProblemAdmin"))
            {
                // Convert.ToBoolean accepts a bool or the strings "true"/"false" in any case. Any
                // other string throws and aborts the whole response.
                ProblemAdmin = Convert.ToBoolean(result.getAttribute("ProblemAdmin"));
            }
            //学习模块
            if (result.ContainsKey("Study"))
            {
                StudyAdmin = Convert.ToBoolean(result.getAttribute("Study"));
            }
            //考试模块
            if (result.ContainsKey("Exam"))
            {
                ExamAdmin = Convert.ToBoolean(result.getAttribute("Exam"));
            }
            //站点群模块
            if (result.ContainsKey("MultiServer"))
            {
                MultiServer = Convert.ToBoolean(result.getAttribute("MultiServer"));
            }
            //界面类型
            if (result.ContainsKey("uitype"))
            {
                uiType = result.getAttribute("uitype").ToString();
            }
            //当前站点功能单独配置
            if(branchID>0)
            {
                Branch_Modules bm = BranchModulesManager.GetBranchModules(branchID);
                if (bm != null)
                {
                    ProblemAdmin = Convert.ToBoolean(bm.Problem);
                    StudyAdmin = Convert.ToBoolean(bm.Study);
                }
            }
        }
       
        configJson.setAttribute("ProblemAdmin", ProblemAdmin);
        configJson.setAttribute("ExamAdmin", ExamAdmin);
        //强制改密码
        bool ExamMonitor_ResetPD = ConfigManager.GetBoolean("ExamMonitor_ResetPD", true);
        configJson.setAttribute("ExamMonitor_ResetPD", ExamMonitor_ResetPD);
        configJson.setAttribute("StudyAdmin", StudyAdmin);
        // PaperAnalyse has no setting of its own and always mirrors ProblemAdmin.
        configJson.setAttribute("PaperAnalyse", ProblemAdmin);
        configJson.setAttribute("MultiServer", MultiServer);
        configJson.setAttribute("UIType", uiType);

        //当前平台，没有TY306插件时则为空
        string PluginName = ConfigManager.GetConfig("PluginName");
        configJson.setAttribute("PluginName", PluginName);

        //是否能修改账号
        string UserAdmin_ReadOnly = ConfigManager.GetConfig(ConfigManager.UserAdmin_SyncUsers_ReadOnly);
        bool IsReadonly = false;
        if (!string.IsNullOrEmpty(UserAdmin_ReadOnly))
        {
            IsReadonly = "1".Equals(UserAdmin_ReadOnly) || "true".Equals(UserAdmin_ReadOnly);
        }
        configJson.setAttribute("UserAdmin_ReadOnly", IsReadonly);


        //学员管理员是否具有所有学员的管理权限
        string UserAdmin_AllStudentAdmin = string.Empty;
        // A user with a branch reads this flag from the branch's settings. Users at the top level
        // (branchID 0) read the global setting. An empty result falls back to true.
        if (branchID > 0)
        {
            UserAdmin_AllStudentAdmin = ConfigManager.GetBranchConfig(branchID, "UserAdmin_AllStudentAdmin");
        }
        else
        {
            UserAdmin_AllStudentAdmin = ConfigManager.GetConfig(ConfigManager.UserAdmin_AllStudentAdmin);
        }
        
        bool IsAdminAllStudents = ConfigManager.Convert2Boolean(UserAdmin_AllStudentAdmin, true);
        configJson.setAttribute("UserAdmin_AllStudentAdmin", IsAdminAllStudents);
        
        bool EnableAddALLStudents = ConfigManager.GetBoolean("EnableAddALLStudents",true);

        configJson.setAttribute("EnableAddALLStudents", EnableAddALLStudents);

        //试卷审核
        bool Paper_isCheck = ConfigManager.GetBoolean("Audit_isOpenCheck", false);
        configJson.setAttribute("Paper_isCheck", Paper_isCheck);
        //--------------------试卷审核级别------------------------------------------
        int MaxAuditValue = 0;

        // The paper audit levels are listed in the order the manager returns them. The same data
        // feeds both the PaperAuditSettings block and PAPERAUDIT_VALUE.
        List<PaperAuditSetting> list = PaperAuditSettingManage.GetPaperAuditSettingList();

        JsonObject paperAudit = new JsonObject();

        bool IsCheck = ConfigManager.GetBoolean("Audit_isOpenCheck", false);

        string CheckType = ConfigManager.GetConfig("Audit_checkType");

        bool ShowCheckTab = ConfigManager.GetBoolean("Audit_ShowCheckTab", false);

        bool ShowWaitCheck = ConfigManager.GetBoolean("Audit_ShowWaitCheck", false);

        paperAudit.setAttribute("IsCheck", IsCheck);
        paperAudit.setAttribute("CheckType", CheckType);
        paperAudit.setAttribute("ShowCheckTab", ShowCheckTab);
        paperAudit.setAttribute("ShowWaitCheck", ShowWaitCheck);

        List<JsonObject> dataItem = new List<JsonObject>();
        foreach (PaperAuditSetting item in list)
        {
            JsonObject data = new JsonObject();
            data.setAttribute("name", item.Name);
            data.setAttribute("value", item.AuditID);
            dataItem.Add(data);

            // MaxAuditValue ends as the AuditID of the last entry returned; with AuditIDs 1, 2, 3
            // in that order it is 3. With no entries it stays 0.
            MaxAuditValue = item.AuditID;
        }

        paperAudit.setAttribute("data", dataItem);
        paperAudit.setAttribute("MaxAuditValue",MaxAuditValue);

        // The audit block is serialized and then Base64-encoded as UTF-8, so the client must
        // decode it before parsing. PAPERAUDIT_VALUE repeats MaxAuditValue as a plain number.
        configJson.setAttribute("PaperAuditSettings", Util.EncodeBase64("utf-8", paperAudit.ToString()));
        configJson.setAttribute("PAPERAUDIT_VALUE", MaxAuditValue);
        //--------------------试卷审核级别------------------------------------------


        //问题审核
        bool Problem_isCheck = ConfigManager.GetBoolean("ProblemAudit_isOpenCheck", false);
        configJson.setAttribute("Problem_isCheck", Problem_isCheck);
        
        bool ShowBlankType = ConfigManager.GetBoolean("ShowBlankType",true);
        configJson.setAttribute("ShowBlankType", ShowBlankType);

        bool OpenStrongPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStrongPassword"),false);

        configJson.setAttribute("OpenStrongPassword", OpenStrongPassword);

        bool OpenStudentStrongPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStudentStrongPassword"), false);
        configJson.setAttribute("OpenStudentStrongPassword", OpenStudentStrongPassword);

        bool IsShowRepeatScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ScoreAdmin_IsShowRepeatScore"), true);
        configJson.setAttribute("IsShowRepeatScore", IsShowRepeatScore);

        //信呼
        bool XinKaoShow = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("XinKaoShow"), false);
        configJson.setAttribute("XinKaoShow", XinKaoShow);

        string XinKaoServerUrl = ConfigManager.GetConfig("XinKaoServerUrl");
        configJson.setAttribute("XinKaoServerUrl", XinKaoServerUrl);

        //左上角LOGO
        configJson.setAttribute("logo", "Images/leaf-small.png");
        //系统标题
        string title = ConfigManager.GetConfig("UI_Title");
        //版权，界面底部的版权字样
        string CopyRight = ConfigManager.GetConfig("UI_CopyRight");
        // Empty UI_Title or UI_CopyRight settings fall back to built-in defaults before the
        // host-prefix check below can replace them.
        if (string.IsNullOrEmpty(title))
        {
            title = "在线考试系统N5版";
        }
        if (string.IsNullOrEmpty(CopyRight))
        {
            CopyRight = "Copyright 1995-2022&nbsp;<a href='http://www.examvendor.example'>示例电子有限公司</a>";
        }
        string requestUrl = Request.Url.ToString();
        string prefix = "";
        if (PluginName.Contains("ValleVelPlugin"))
        {
            // Unnamed groups are numbered before named ones in .NET regexes, so group 3 is the
            // named "prefix" group: the first host label before the first dot. The result is
            // lower-cased, so an upper-case host label still matches the comparison below.
            Match m = Regex.Match(requestUrl, "(http://|https://)(?<prefix>[^.]+).(examvendor|examonline).example", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                prefix = m.Groups[3].ToString().ToLower();
            }
        }
        if ("demo2".Equals(prefix))
        {
            title = "考试学习系统";
            CopyRight = "  ";
        }
        configJson.setAttribute("SystemTitle", title);

        //管理员是否能够调整学员成绩
        bool EnabledAdjustScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EnabledAdjustScore"), false);
        //指导老师是否具有调整学员成绩的审批权限。
        bool EnabledApprovalAdjustScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EnabledApprovalAdjustScore"), false);

        configJson.setAttribute("EnabledAdjustScore", EnabledAdjustScore);
        configJson.setAttribute("EnabledApprovalAdjustScore", EnabledApprovalAdjustScore);

        configJson.setAttribute("BranchGroupID", branchID);
        //系统标题图片, 界面顶部
        string UI_TitleImage = ConfigManager.GetConfig("UI_TitleImage");
        if (string.IsNullOrEmpty(UI_TitleImage))
        {
            UI_TitleImage = "default_titles.png";
        }
        // The client always receives a path under images/login/; the setting supplies only the
        // file name, with a default when empty.
        configJson.setAttribute("UI_TitleImage", "images/login/" + UI_TitleImage);
        configJson.setAttribute("CopyRight", CopyRight);

        string VersionNum=ConfigManager.GetConfig("DBVersion");
        configJson.setAttribute("VersionNum", VersionNum);

        configJson.setAttribute("CustomerNumber", ConfigManager.GetConfig("CustomerNumber"));

        
        //检查当前用户的权限
        JsonObject jsRights = new JsonObject();

        // RightItems holds per-feature booleans that are checked live through Right.GetRightItem.
        // IsProblemAdmin is also copied to the top level of the config.
        bool IsProblemAdmin = Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_ADMIN);
        bool IsProblemImport = Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_IMPORT);
        bool IsProblemExport = Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_EXPORT);

        configJson.setAttribute("IsProblemAdmin", IsProblemAdmin);
        jsRights.setAttribute("Problem_Admin",IsProblemAdmin );
        jsRights.setAttribute("Problem_Import", IsProblemImport);
        jsRights.setAttribute("Problem_Export", Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_EXPORT));

        jsRights.setAttribute("Course_Content", Right.GetRightItem(userID, (int)RIGHTITEM.COURSE_ADMIN));
        jsRights.setAttribute("Course_User", Right.GetRightItem(userID, (int)RIGHTITEM.COURSE_USERADMIN));
        jsRights.setAttribute("Course_Feature", Right.GetRightItem(userID, (int)RIGHTITEM.COURSE_RANDOMADMIN));

        jsRights.setAttribute("Paper_Import", Right.GetRightItem(userID, (int)RIGHTITEM.PAPERIMPORT));
        jsRights.setAttribute("Paper_Export", Right.GetRightItem(userID, (int)RIGHTITEM.PAPEREXPORT));

        jsRights.setAttribute("Exam_Arrange", Right.GetRightItem(userID, (int)RIGHTITEM.TESTARRANGE_ADMIN));

        jsRights.setAttribute("User_Admin", Right.GetRightItem(userID, (int)RIGHTITEM.USER_ADMIN));

        // Score adjustment is reported as allowed only when the feature switch is on and the user
        // also holds SCORE_ADJUST. When the switch is off, the right is not consulted.
        if (EnabledAdjustScore)
        {
            jsRights.setAttribute("Exam_AdjustScore", Right.GetRightItem(userID, (int)RIGHTITEM.SCORE_ADJUST));
        }
        else
        {
            jsRights.setAttribute("Exam_AdjustScore", false);
        }

        configJson.setAttribute("RightItems", jsRights);

        // Rights is a second view built from the cached right IDs. Each held right maps to a short
        // menu token that the client matches against menu entries.
        List<int> rights = CacheManager.GetCache_UserRights(userID);

        JsonArray Right_list = new JsonArray();

        
        if (rights.Contains((int)RIGHTITEM.PROBLEM_ADMIN))
        {
            Right_list.Add("problem");
        }
        if (rights.Contains((int)RIGHTITEM.PROBLEM_AUDIT))
        {
            //问题审核权限
            Right_list.Add("problem_amd");
        }
        if (rights.Contains((int)RIGHTITEM.PROBLEM_IMPORT))
        {
            //问题导入权限
            Right_list.Add("problem_import");
        }
        if (rights.Contains((int)RIGHTITEM.PROBLEM_EXPORT))
        {
            //问题导出权限
            Right_list.Add("problem_export");
        }
        if (rights.Contains((int)RIGHTITEM.PROBLEM_SEARCH))
        {
            Right_list.Add("problem_search");
        }
        if (rights.Contains((int)RIGHTITEM.PROBLEM_STATISTICS))
        {
            Right_list.Add("problem_static");
        }
        
        if (rights.Contains((int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            Right_list.Add("exam_arrange");
        }

        if (rights.Contains((int)RIGHTITEM.TESTMANAGE))
        {
            Right_list.Add("exam_manage");
        }
        if (rights.Contains((int)RIGHTITEM.PAPEROPTION))
        {
            Right_list.Add("exam_mark");
        }
        if (rights.Contains((int)RIGHTITEM.SCORE_QUERY))
        {
            Right_list.Add("exam_queryscore");
        }
        if (rights.Contains((int)RIGHTITEM.SCORE_ADJUST))
        {
            Right_list.Add("exam_adjustscore");
        }
        if (rights.Contains((int)RIGHTITEM.WORK_ARRANGE))
        {
            Right_list.Add("work_arrange");
        }
        bool IsExamWeb = false;
        // Either the study-affair arrange right or the query-result right is enough to show the
        // study arrangement menu.
        IsExamWeb = rights.Contains((int)RIGHTITEM.STUDYAFFAIR_ARRANGE) || rights.Contains((int)RIGHTITEM.STUDYAFFAIR_QUERYRESULT);
        if (IsExamWeb)
        {
            Right_list.Add("study_arrange");
        }
        // Encoded the same way as PaperAuditSettings: the JSON array text is Base64-encoded as
        // UTF-8.
        configJson.setAttribute("Rights", Util.EncodeBase64("utf-8", Right_list.ToString()));

        //判断是否显示排序菜单
        bool showOrderBtn = false;
        List<int> roles = USERROLEManager.GetRoles(userID);
        // This test compares the full plugin name exactly, whereas the host-prefix check above
        // only needs PluginName to contain the shorter name. Without that plugin, the order button
        // depends solely on the Admin role.
        if ("Nature.Plugin.ValleVelPlugin".Equals(PluginName))
        {
            //如果是班主任用户（手机号为用户名的600人都通过这个算法判断出是班主任），就可以显示 考生录入 排序 功能。
            if (roles.Contains((int)ROLEINFO.ROLE.BanZhuRen) || roles.Contains((int)ROLEINFO.ROLE.BanZhuRen_ZhengZhi))
            {
                // The pattern is unanchored, so any run of ten digits inside UserCode matches. For
                // example, "13800001234" passes, while "abc123" and "u12345678" fail.
                if (Regex.IsMatch(user.UserCode, "[0-9]{10}"))
                {
                    showOrderBtn = true;
                }
            }
        }
        else
        {
            showOrderBtn = roles.Contains((int)ROLEINFO.ROLE.Admin);
        }

        bool ShowSyncMenu = false;
        //软考平台N5需要显示的菜单，Sync
        if ("TY306Plugin".Equals(PluginName))
        {
            ShowSyncMenu = true;
            configJson.setAttribute("ShowSyncMenu", ShowSyncMenu);
        }

        //重置密码
        bool IsResetPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsUserAdminResetPassword"), true);
        configJson.setAttribute("IsResetPassword", IsResetPassword);

        configJson.setAttribute("IsShowOrder", showOrderBtn);
        configJson.setAttribute("success", true);

        //加密json数据
        JsonObject encryptResult = new JsonObject();
        encryptResult.setAttribute("success", true);
        encryptResult.setAttribute("code", 0);

        string AESKey = ConfigManager.GetConfig("ServerSN");
        string AESIv = "nature" + ConfigManager.GetConfig("CustomerNumber");
        string enc = AESHelper.AESEncrypt(configJson.ToString(), AESKey, AESIv);
        encryptResult.setAttribute("data", enc);




        // The response body is the plain JSON of configJson.
        Response.Write(configJson.ToString());
    }

    //取控制台首页数据
    private void GetConsole()
    {
        // Builds the dashboard object: fixed stat counts, then optional sections chosen by rights,
        // then the log list. Each section is added only if the user holds the matching right.
        int userID = Convert.ToInt32(Session["LoginUserID"]);

        bool isLinkMenu = Right.GetRightItem(userID, (int)RIGHTITEM.LINKMENU);

        

        JsonObject js = new JsonObject();

        JsonObject stat = new JsonObject();
        //暂时数据
        stat.setAttribute("problem_count", 1235000);
        stat.setAttribute("paper_count", 1405);
        stat.setAttribute("answer_count", 65403);

        js.setAttribute("stat", stat);

        bool findExam = Right.GetRightItem(userID, (int)RIGHTITEM.TESTSTAT);

        bool findArrange = Right.GetRightItem(userID, (int)RIGHTITEM.TESTARRANGE_ADMIN);

        // Holding any one of the five problem rights is enough to include the recent courses list.
        bool findCourse = Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_AUDIT)||Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_IMPORT)||Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_EXPORT)||Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_SEARCH)||Right.GetRightItem(userID, (int)RIGHTITEM.PROBLEM_STATISTICS);
       

        bool findPaper = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERCREATE);

        if (findExam)
        {
            js.setAttribute("chart_exam", GetChartExamData());
        }
        if (findArrange)
        {
            js.setAttribute("arranges", GetRecentExams());
        }
        if (findCourse)
        {
            js.setAttribute("courses", GetRecentCourses());
        }
        if (findPaper)
        {
            js.setAttribute("papers", GetRecentPapers());
        }

        js.setAttribute("logs", GetLogs());

        Response.Write(js.ToString());
        
    }

    private List<JsonObject> GetRecentPapers()
    {
        // Scopes the paper search by branch and by rights. PAPERADMIN searches as administrator,
        // and PAPERCREATE alone limits the search to papers the user created.
        int userID = Convert.ToInt32(Session["LoginUserID"]);
        Dictionary<string, string> args = new Dictionary<string, string>();

        int branchGroupID = CacheManager.GetCache_UserInfo(userID).BranchGroupID;
        if (branchGroupID > 0)
        {
            args.Add("BranchGroupID", branchGroupID.ToString());
        }
        bool isAdmin = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERADMIN);
        if (isAdmin)
        {
            //管理员
            args.Add("AdminUserID", userID.ToString());
        }
        else
        {
            bool CreateClick = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERCREATE);
            if (CreateClick)
            {
                //有创建试卷的权限，只能搜索自己建的试卷
                args.Add("CreateID", userID.ToString());
            }
            else
            {
                //ERROR的非法请求
                Logger.Log(Logger.LEVEL.ERROR, "papers.ashx>GetPaperList", "权限不足的非法请求，FORM:" + Request.Form.ToString());
                // A user with neither paper right gets null, which is logged with the posted form.
                // The "papers" attribute is then set to null in the console JSON.
                return null;
            }
        }
        // Asks the paper search for at most six papers, matching the six-item lists of the other
        // console sections.
        args.Add("limit", "6");
        List<PAPER> papers = PaperManager.SearchPapers(args);

        List<JsonObject> result = new List<JsonObject>();
        foreach (PAPER paper in papers)
        {
            JsonObject papernode = new JsonObject();
            papernode.setAttribute("paperID", paper.PaperID);
            string pname = paper.Name;
            // A paper with a non-empty password gets an inline lock icon appended to its display
            // name. The name field therefore carries HTML, not plain text.
            if (!String.IsNullOrEmpty(paper.Pwd))
            {
                pname += "<i class=\"layui-icon layui-icon-password\" style=\"color:blue\"></i>";
            }
            papernode.setAttribute("name", pname);
            papernode.setAttribute("created",((DateTime)(paper.Created)).ToString("yyyy-MM-dd"));
            papernode.setAttribute("status", "");

            result.Add(papernode);
        }

        return result;
    }
    private List<JsonObject> GetRecentExams()
    {
        // Reads the latest six test arrangements. Users in the Admin role go through the overload
        // without a user ID; everyone else passes their own ID, so they only see their own
        // arrangements. Both calls are filtered by branch when the user has one.
        IDBHelper db = DBUtil.GetInstance();
        List<JsonObject> result = new List<JsonObject>();
        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
        USERINFO loginUser = USERManager.GetUserById(userID);
        int nGroupID = loginUser.BranchGroupID;

        Dictionary<string, string> dicArgs = new Dictionary<string, string>();

        //查看当前登录用户的角色，如果为管理员则查询所屋的机构的考试安排
        List<int> roles = USERROLEManager.GetRoles(userID);

        if (nGroupID > 0)
        {
            dicArgs.Add("BranchGroupID", nGroupID.ToString());
        }
        int roleID = 0;
        DataTable data = null;
        if (roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            data = TestArrangeManager.GetTestArrangeInfoByAdminID(0, 6, out roleID, dicArgs);
        }
        else
        {
            data = TestArrangeManager.GetTestArrangeInfoByAdminID(
                 userID, 0, 6, out roleID, dicArgs);
        }


        foreach (DataRow row in data.Rows)
        {
            JsonObject node = new JsonObject();
            node.setAttribute("arrangeID", Convert.ToInt32(row["TestArrangeID"]));
            node.setAttribute("paperID", Convert.ToInt32(row["PaperID"]));
            node.setAttribute("name", row["PaperName"].ToString() + "-" + row["TestArrangeName"].ToString());
            node.setAttribute("totalScore", row["SCORE"].ToString());
            node.setAttribute("passingScore", row["PassingScore"].ToString());
            node.setAttribute("StudentCount", row["StudentCount"].ToString());
            DateTime beg = Convert.ToDateTime(row["TestBeginTime"]);
            DateTime end = Convert.ToDateTime(row["TestEndTime"]);
            node.setAttribute("TestBeginTime", beg.ToString("yyyy-MM-dd HH:mm:ss"));
            node.setAttribute("TestEndTime", end.ToString("yyyy-MM-dd HH:mm:ss"));
            // IsFreeTimeStart is read as 0 when the column is null, and 1 is added. A stored 0
            // becomes timeType 1 and a stored 1 becomes 2.
            node.setAttribute("timeType", Convert.ToInt32(DBUtil.DB2Value(row["IsFreeTimeStart"], 0))+1);
            node.setAttribute("TimeAllocated", row["TIMEALLOCATED"].ToString());

            string status = "";

            // Compares against the server clock. The arrangement is "not started" only if it
            // begins strictly in the future and "ended" only if it ended strictly in the past, so
            // exactly at either boundary it counts as in progress.
            if (beg > DateTime.Now)
            {
                status = "<span class=\"layui-badge layui-bg-gray\">未开始</span>";//未开始
            }
            else if (end < DateTime.Now)
            {
                status =status= "<span class=\"layui-badge layui-bg-green\" style=''>已结束</span>"; //已结束
            }
            else
            {
                status = "<span class=\"layui-badge-rim layui-bg-blue\" style=''>进行中</span>";//进行中
            }

            node.setAttribute("status", status);
            result.Add(node);
        }
        return result;
    }
    private List<JsonObject> GetRecentCourses()
    {
        // The user ID comes from LoginCreator for the branch lookup, but from Session for the
        // course query and role check. subID and searchStr come from the posted form.
        int userID = LoginCreator.GetLoginUserID();
        int branchGroupID = Convert.ToInt32(CacheManager.GetCache_UserInfo(userID).BranchGroupID);

        Dictionary<string, string> args = new Dictionary<string, string>();

        int loginUserID = Convert.ToInt32(Session["LoginUserID"]);

        // Convert.ToInt32 on a missing form value yields 0, so SubjectID is always present in
        // args, as "0" when no subject was posted.
        int subID = Convert.ToInt32(Request.Form["subID"]);
        args.Add("SubjectID", subID.ToString());
        string searchStr = Request.Form["searchStr"];

        if (!string.IsNullOrEmpty(searchStr))
        {
            args.Add("searchStr", searchStr);
        }




        //根据当前用户的机构配置，已只显示本机构下的课程！
        if (branchGroupID > 0)
        {
            //查询当前登录用户是否为指定的机构管理员，如果是，则为指定机构的课程，否则为本机构下课程
            if (IsBranchAdmin(branchGroupID, loginUserID))
            {
                // The branch filter is added only when the user is that branch's admin account.
                // Other branch users are queried by their own user ID with no branch filter.
                args.Add("BranchGroupID", branchGroupID.ToString());
            }
        }


        List<int> roles = USERROLEManager.GetRoles(loginUserID);
        // A top-level administrator (Admin role and branch 0) is queried with user ID 0 instead of
        // their own ID.
        if (roles.Contains((int)ROLEINFO.ROLE.Admin) && branchGroupID==0)
        {
            loginUserID = 0;
        }


        List<COURSE> AllCourses = COURSEManager.GetAllCourses();

        List<COURSE> courses = COURSEManager.GetCoursesByUserID(loginUserID, args);
        // Sorts ascending by Lastupdated, so the loop below takes the six courses with the
        // earliest Lastupdated values.
        courses.Sort(delegate(COURSE c1, COURSE c2)
             {
                 return c1.Lastupdated.CompareTo(c2.Lastupdated);
             }
        );
        List<JsonObject> result = new List<JsonObject>();

        int rowcnt = 0;
        foreach (COURSE c in courses)
        {
            if (rowcnt >= 6)
                break;
            rowcnt++;
            JsonObject node = new JsonObject();
            // Problem counts come from the full course list, matched by CourseID. A course missing
            // from that list reports a count of 0.
            COURSE fullCourse = AllCourses.Find(c_temp => c_temp.CourseID == c.CourseID);


            node.setAttribute("courseID", c.CourseID);
            node.setAttribute("name", c.Name);

            int problemCount = 0;

            if (fullCourse != null)
            {
                problemCount = fullCourse.ProblemCount;
            }


            node.setAttribute("count", problemCount);
            node.setAttribute("handler", "add|stat");
            result.Add(node);
        }
        return result;

    }

    /// <summary>
    /// '判断当前user是否为机构管理员账号（机构用户名与账号名相同）
    /// </summary>
    /// <param name="userID">用户ID</param>
    /// <returns></returns>
    private bool IsBranchAdmin(int branchGroupID, int userID)
    {
        // Treats a user as the branch admin when their UserCode equals the group's GroupCode,
        // using C# string equality, so case matters. If the group or the user is not in the cache,
        // the result is false.
        List<GROUPINFO> allGroup = CacheManager.GetCache_Groups();

        GROUPINFO selGroup = allGroup.Find(g1 => g1.GroupID == branchGroupID);

        USERINFO user = CacheManager.GetCache_UserInfo(userID);
        if (user != null && selGroup != null)
        {
            return user.UserCode == selGroup.GroupCode;
        }
        return false;
    }
    private List<JsonObject> GetLogs()
    {
        // Builds a query for the six newest log entries (ordered by logid descending), excluding
        // login and logout actions. It is filtered by branch, and for non-administrators also by
        // who the user manages.
        USERINFO me = CacheManager.GetCache_UserInfo(Convert.ToInt32(Session[SessionList.LoginUserID]));

        List<JsonObject> logs = new List<JsonObject>();
        string sql = @"select  top 6 actiontime,description  from userlog ul 
inner join userinfo u on u.userid=ul.userid
where [action] not in ('User_Login','User_Logout')
";
        if (me.BranchGroupID > 0)
        {
            sql += " and u.branchgroupid=" + me.BranchGroupID;
        }
        List<int> roles = USERROLEManager.GetRoles(me.UserID);

        // Admin-role users see the branch-wide logs. Non-admins with USER_ADMIN see logs of users
        // in their own groups, and non-admins without it see only their own actions.
        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            //不是管理员的话，则看当前管理员下属用户的日志，如果只管自己的日志，则只能看自己的日志
            if (Right.GetRightItem(me.UserID, (int)RIGHTITEM.USER_ADMIN))
            {
                List<GROUPINFO> selGroups = CacheManager.GetCache_Groups();
                //递归取树下级菜单
                List<int> listGroups = GROUPUSERManager.GetGroupsByUserID(me.UserID);
                List<int> listAllGroups = new List<int>();

                // When AdminSubGroup is on, each group the user belongs to also brings in its tree
                // children. The call receives the accumulating list and the cached groups, so the
                // IN list can reach beyond direct memberships.
                bool AdminSubGroup = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.AdminSubGroup), false);

                foreach (int groupID in listGroups)
                {
                    listAllGroups.Add(groupID);
                    if (AdminSubGroup)
                    {
                        //父子共用
                        GROUPROLEManager.GetTreeChildren(groupID, selGroups, listAllGroups);
                    }

                }


                //查询当前用户分配到的机构
                sql += "and u.UserID in (select userid from groupuser where groupid in (" + Util.Join(listAllGroups) + "))";
            }
            else
            {
                //查询当前用户的
                sql += "and u.UserID =" + me.UserID;
            }

        }
        sql += " order by logid desc";
        DataTable data = new DataTable();
        IDBHelper db = DBUtil.GetInstance();
        db.Fill(data, sql);

        foreach (DataRow row in data.Rows)
        {
            JsonObject log = new JsonObject();
            log.setAttribute("desc", row["description"]);
            // The year is dropped from the time shown on the console, which displays it as
            // month-day hour:minute.
            log.setAttribute("actiontime", Convert.ToDateTime(row["actiontime"]).ToString("MM-dd HH:mm"));
            logs.Add(log);
        }
        return logs;
    }
    private JsonObject GetChartExamData()
    {
        // Counts test-student records per calendar day of begintime; SQL Server style 23 gives
        // yyyy-mm-dd strings. The window runs from eight days before now to one day ahead, and it
        // is narrowed to the user's branch when they have one.
        string sql = @"select  CONVERT(varchar(100), begintime, 23) as D,count(*) as CNT from teststudent ts inner join userinfo u on u.userid=ts.studentuserid where begintime >=DateAdd(day,-8,getdate()) and BeginTime<DateAdd(day,1,getdate())";

        USERINFO user = CacheManager.GetCache_UserInfo(Convert.ToInt32(Session[SessionList.LoginUserID]));

        if (user.BranchGroupID > 0)
        {
            sql += " and u.branchgroupid=" + user.BranchGroupID;
        }
        sql += "group by  CONVERT(varchar(100), begintime, 23)";


        IDBHelper db = DBUtil.GetInstance();

        DataTable data = new DataTable();
        db.Fill(data, sql);

        JsonObject jsChart = new JsonObject();
        JsonObject xAxis = new JsonObject();
        xAxis.setAttribute("type", "category");

        JsonArray dateRangeArray = new JsonArray();
        xAxis.setAttribute("name", "日期");

        JsonObject yAxis = new JsonObject();
        yAxis.setAttribute("type", "value");

        JsonArray CntArray = new JsonArray();

        // Walks i from 8 down to 0, producing nine days from oldest to today. Days without a
        // matching row get a count of 0, so both arrays always have nine entries.
        for (int i = 8; !(i < 0); i--)//共9天数据
        {
            DateTime time = DateTime.Now.AddDays(-1 * i);

            string day = (DateTime.Now.AddDays(-1 * i)).ToString("yyyy-MM-dd");

            // The filter and the row indexer use "d" and "Cnt" while the query aliases are D and
            // CNT. DataTable column lookup falls back to a case-insensitive match, so these still
            // resolve.
            DataRow[] rows = data.Select("d='" + day + "'");
            int cnt = 0;
            if (rows.Length > 0)
            {
                cnt = Convert.ToInt32(rows[0]["Cnt"]);
            }


            // Each axis label is the month-day followed by the weekday text in brackets. That text
            // comes from Util.DayOfWeek_Chinese for the numeric DayOfWeek, where Sunday is 0.
            string dateRange = time.ToString("MM-dd");
            int week = Convert.ToInt32(time.DayOfWeek);
            string strweek = Util.DayOfWeek_Chinese(week);
            dateRange += "[" + strweek + "]";

            dateRangeArray.Add(dateRange);
            CntArray.Add(cnt);
        }


        xAxis.setAttribute("data", dateRangeArray);
        jsChart.setAttribute("xAxis", xAxis);

        // A single bar series of the daily counts. Its labels show the category name, rotated 90
        // degrees at the bar end, and the tooltip triggers on the axis.
        JsonObject jsonSeriesData = new JsonObject();
        jsonSeriesData.setAttribute("data", CntArray);
        jsonSeriesData.setAttribute("type", "bar");

        JsonObject jsonSeriesItemLabel = new JsonObject();
        jsonSeriesItemLabel.setAttribute("show", true);
        jsonSeriesItemLabel.setAttribute("position", "end");
        jsonSeriesItemLabel.setAttribute("formatter", "{b}");
        jsonSeriesItemLabel.setAttribute("rotate", 90);

        jsonSeriesData.setAttribute("label", jsonSeriesItemLabel);

        jsonSeriesData.setAttribute("labelLine", true);

        JsonArray jsonSeriesArray = new JsonArray();
        jsonSeriesArray.Add(jsonSeriesData);


        jsChart.setAttribute("xAxis", xAxis);
        jsChart.setAttribute("yAxis", yAxis);
        jsChart.setAttribute("series", jsonSeriesArray);

        JsonObject jsonTooltip = new JsonObject();
        jsonTooltip.setAttribute("trigger", "axis");

        jsChart.setAttribute("tooltip", jsonTooltip);



        return jsChart;
    }
    /// <summary>
    /// Returning false means the handler is not pooled: each request gets its own instance, so the
    /// instance fields filled in ProcessRequest are never shared between requests.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
