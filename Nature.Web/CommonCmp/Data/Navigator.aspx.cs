/*
 * Serves the back-office navigation data as JSON. On each request Page_Load checks the login,
 * merges feature switches from the Modules configuration entry and the user's branch limits into
 * the module_* fields, and then dispatches on the posted action. For "LoadMenu", LoadModules turns
 * rights into numeric module ids and LoadMenu writes a layui-style menu of id/pid/router entries
 * from them. "deskNavigator" writes desktop shortcut groups, and the default action writes an icon
 * tree of id/text/iconCls/leaf nodes; ServerMode, ui_type or the Plugin app setting picks which
 * builder runs. All builders check Right.GetRightItem and USERROLEManager.GetRoles per entry, take
 * labels from GetLangString's Lang.json cache in Application state, and read the module fields, so
 * those fields must be set before any builder runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Xml.XPath;


using Nature.Common.Json;
using Nature.Common;
using Nature.BLL;
using Nature.Model;


/// <summary>
/// Implements IRequiresSessionState so Session can be read and written here. The per-request
/// switches are kept in instance fields, which Page_Load fills before any menu, desktop or tree
/// builder reads them.
/// </summary>
public class CommonCmp_Data_Navigator : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Only GetRightJson206 reads this value, and only as a "&gt;= 2" test. With the default 2, the
    /// learning, questionnaire and credit groups there are eligible. Page_Load never assigns it.
    /// </summary>
    private int ProductType = 2;//1:考试 2:平台 3:题库

    /// <summary>
    /// Set first from the Modules key "ProblemAdmin", then overwritten by the branch's Problem flag
    /// when the user belongs to a branch. It gates item-bank extras such as file conversion 44,
    /// paper analysis 55 and the desktop r_1 group.
    /// </summary>
    private bool module_ProblemAdmin = true;
    /// <summary>
    /// Page_Load reads no Modules key for this flag. Builders test it with an OR against
    /// module_Study, so its default true keeps the learning group reachable even when Study is
    /// switched off.
    /// </summary>
    private bool module_Practice = true;
    /// <summary>
    /// Read from the Modules key "Exam", not "ExamAdmin". Only GetDesktopJson consults it, to
    /// decide whether the r_2 exam shortcut group is added.
    /// </summary>
    private bool module_ExamAdmin = true;
    /// <summary>
    /// Read from the Modules key spelled "Bussiness". The points group (ids 91–95) in the tree
    /// builders appears only when this is true and the user also holds the Admin role.
    /// </summary>
    private bool module_Bussiness = false;
    /// <summary>
    /// Read from the Modules key "APP" and then replaced by the branch's App flag. It enables the
    /// study check-in item 107 and, in LoadMenu_NewUI, the training group.
    /// </summary>
    private bool module_APP = false;
    /// <summary>
    /// Read from the Modules key "Study" and replaced by the branch's Study flag. Under a branch it
    /// also becomes the starting value of module_Questionnaire. It gates courseware items 102/104
    /// and, in some builders, the credit group.
    /// </summary>
    private bool module_Study = false;
    /// <summary>
    /// Read from the Modules key "MultiServer". When true it adds the exam-server settings entry
    /// 16; LoadModules also requires mode_study for it, while the tree builders add it for any
    /// Admin.
    /// </summary>
    private bool module_MultiServer = false;
    /// <summary>
    /// Read from the Modules key "ScoreAdmin". It controls the course-score entries 141–143 in
    /// LoadModules and GetRightJson. GetRightJson also forces it true for one plugin.
    /// </summary>
    private bool module_ScoreAdmin = false;
    /// <summary>
    /// Read from the Modules key "Questionnaire". For branch users it is recomputed from the branch
    /// flags, so the configured value may not survive.
    /// </summary>
    private bool module_Questionnaire = false;
    /// <summary>
    /// Page_Load gives this flag no configuration key. GetRightJson shows credit group 130 only
    /// when both this and module_Study are true, so with the default false that group stays hidden
    /// there.
    /// </summary>
    private bool ui_Credit = false;
    /// <summary>
    /// Driven by the Modules key "ZPAdmin". When true, GetRightJson adds group 150 with four fixed
    /// children, without any right check.
    /// </summary>
    private bool module_SoldaZa = false;
    /// <summary>
    /// Read from the Modules key "OSCE". When true, GetRightJson adds group 1600 with six fixed
    /// children, without any right check.
    /// </summary>
    private bool module_OSCE = false;//OSCE实践考试功能
    /// <summary>
    /// Read as text from the Modules key "uitype". Only the exact value "medical" changes
    /// behaviour: it switches both desktop and tree output to the *_medical builders, unless
    /// ServerMode is mirror.
    /// </summary>
    private string ui_type = "";
    /// <summary>
    /// Reloaded from configuration on every request and compared case-sensitively with "mirror". A
    /// match takes precedence over ui_type in both dispatchers.
    /// </summary>
    private string ServerMode = "";//服务器模式 mirror:镜像管理方式
    /// <summary>
    /// Profile properties.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get
        {
            // Casts the request's profile to DefaultProfile. If the configured profile has another
            // type, the cast throws InvalidCastException.
            return ((DefaultProfile)(this.Context.Profile));
        }
    }

    /// <summary>
    /// ApplicationInstance properties.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get
        {
            // Casts the request's HttpApplication to the Global.asax application class. Any other
            // application type makes the cast throw.
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }

    /// <summary>
    /// Runs on every request in this order: authentication gate, module configuration, branch
    /// limits, then dispatch on the posted action. Any exception is logged and reported as plain
    /// text with an Error header instead of JSON.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Processing continues only when checkUserTimeOut returns true. When it returns false
            // and the session has no LoginUserID, the client gets {"success":false,"url":...} so
            // it can redirect. When a user id is still present, the response is left empty.
            if (!CheckUser.checkUserTimeOut())
            {
                // With no user id in session there is nothing to build menus for, so the client
                // receives a redirect hint instead of menu data.
                if (Session[SessionList.LoginUserID] == null)
                {
                    JsonObject jo = new JsonObject();
                    jo.setAttribute("success", false);
                    // UI_LoginPage lets a deployment choose another login page. A missing or empty
                    // value falls back to Login.html, giving {"success":false,"url":"Login.html"}.
                    var loginpage = Nature.BLL.ConfigManager.GetConfig("UI_LoginPage");
                    if (String.IsNullOrEmpty(loginpage))
                    {
                        loginpage = "Login.html";
                    }
                    jo.setAttribute("url", loginpage);
                    Response.Write(jo.ToString());
                    return;
                }
                // The session still holds a user id but the check failed, so the method ends
                // without writing anything and the client receives an empty body.
                return;
            }

            //读取配置
            ServerMode = Nature.BLL.ConfigManager.GetConfig("ServerMode");
            // Modules is a JSON object of feature switches, and only keys that are present
            // override the field defaults. For example, {"Study":true} turns Study on and leaves
            // ProblemAdmin true and Bussiness false.
            var modules = Nature.BLL.ConfigManager.GetConfig("Modules");
            if (!String.IsNullOrEmpty(modules))
            {
                // The cast assumes the entry parses to a JSON object. An array or malformed text
                // throws, the catch below handles it, and the whole request fails.
                JsonObject jo = (JsonObject)JsonTextParser.ParseText(modules);
                if (jo.ContainsKey("ProblemAdmin"))
                {
                    // Convert.ToBoolean accepts a boolean, a number (non-zero means true) or the
                    // strings "true"/"false". Any other string, such as "1", raises
                    // FormatException and aborts the request.
                    module_ProblemAdmin = Convert.ToBoolean(jo.getAttribute("ProblemAdmin"));
                }
                // Keys are matched exactly, including this spelling. A key spelled differently is
                // ignored and the field keeps its default.
                if(jo.ContainsKey("Bussiness"))
                {
                    module_Bussiness = Convert.ToBoolean(jo.getAttribute("Bussiness"));
                }
                if (jo.ContainsKey("Exam"))
                {
                    // The configuration key is "Exam" even though the field is module_ExamAdmin.
                    module_ExamAdmin = Convert.ToBoolean(jo.getAttribute("Exam"));
                }
                if (jo.ContainsKey("APP"))
                {
                    module_APP = Convert.ToBoolean(jo.getAttribute("APP"));
                }
                if (jo.ContainsKey("Study"))
                {
                    module_Study = Convert.ToBoolean(jo.getAttribute("Study"));
                }
                if (jo.ContainsKey("ScoreAdmin"))
                {
                    module_ScoreAdmin = Convert.ToBoolean(jo.getAttribute("ScoreAdmin"));
                }
                if (jo.ContainsKey("Questionnaire"))
                {
                    module_Questionnaire = Convert.ToBoolean(jo.getAttribute("Questionnaire"));
                }
                if (jo.ContainsKey("MultiServer"))
                {
                    module_MultiServer = Convert.ToBoolean(jo.getAttribute("MultiServer"));
                }
                if (jo.ContainsKey("ZPAdmin"))
                {
                    // The "ZPAdmin" key sets module_SoldaZa.
                    module_SoldaZa = Convert.ToBoolean(jo.getAttribute("ZPAdmin"));
                }
                if (jo.ContainsKey("OSCE"))
                {
                    module_OSCE = Convert.ToBoolean(jo.getAttribute("OSCE"));
                }                
                if (jo.ContainsKey("uitype"))
                {
                    // Stored as text. Later code compares it only against "medical".
                    ui_type = jo.getAttribute("uitype").ToString();
                }
            }

            //按分支机构权限限制模块
            int userID = LoginChecker.GetUserID();
            // Branch membership comes from the cached user record. A BranchGroupID of 0 or less
            // means no branch, and the Modules values stay as they are.
            int bid = CacheManager.GetCache_UserInfo(userID).BranchGroupID;
            if (bid > 0)
            {
                // When the branch has a module row, its flags replace the Modules values for
                // Problem, Study and App outright, so a branch can both remove and add these
                // modules. A null result keeps the configured values.
                var bms = BranchModulesManager.GetBranchModules(bid);
                if (bms != null)
                {
                    // Each flag goes through Convert.ToBoolean, so a numeric flag counts as
                    // enabled for any non-zero value.
                    module_ProblemAdmin = Convert.ToBoolean(bms.Problem);
                    module_Study = Convert.ToBoolean(bms.Study);
                    module_APP =Convert.ToBoolean(bms.App);
                    // Questionnaire starts from the Study flag and is then forced on by the
                    // branch's own Questionnaire flag. Study=1/Questionnaire=0 gives true,
                    // Study=0/Questionnaire=1 gives true, and only both 0 gives false.
                    module_Questionnaire = module_Study;//问卷随着培训功能显示
                    if(Convert.ToBoolean(bms.Questionnaire))
                    {
                        module_Questionnaire = true;
                    }
                }
            }

            // The action is read only from POSTed form fields. A GET, or a post without the field,
            // falls through to the tree output in the final else.
            string action = Request.Form["action"];
            var plugin = Nature.BLL.ConfigManager.GetConfig("PluginName");
            // LoadMenu decides what to show almost entirely by list membership, so LoadModules
            // must run first, against the same module fields set above.
            if ("LoadMenu".Equals(action))
            {
                List<int> list_modules = LoadModules();
                LoadMenu(list_modules);
            }
            else if (action == "deskNavigator")
            {
                string json = string.Empty;
                var plugnName = ConfigurationManager.AppSettings["Plugin"];
                // Precedence is mirror ServerMode, then medical ui_type, then the Plugin app
                // setting, then the default desktop. The plugin name here comes from appSettings,
                // not from the PluginName configuration entry that LoadModules reads.
                if ("mirror".Equals(ServerMode))
                {
                    json = JsonUtil.JsonObjectArrayToString(this.GetDesktopJson_Mirror());
                }
                else if ("medical".Equals(ui_type))
                {
                    // Medical deployments get the desktop from GetDesktopJson_medical, which has
                    // relabelled entries and no business_auth gate.
                    json = JsonUtil.JsonObjectArrayToString(this.GetDesktopJson_medical().ToArray());
                }
                else if ("Nature.Plugin.CALMEVOPlugin".Equals(plugnName))
                {
                    // A Plugin app setting of "Nature.Plugin.CALMEVOPlugin" replaces the
                    // rights-driven desktop with Get206DesktopJson's role-based guided workflow
                    // groups.
                    json = JsonUtil.JsonObjectArrayToString(this.Get206DesktopJson().ToArray());
                }
                else
                {
                    // GetDesktopJson returns an empty list for an Admin whose business rights are
                    // disabled, so such users get an empty array here.
                    json = JsonUtil.JsonObjectArrayToString(this.GetDesktopJson().ToArray());
                }
                // Sends a bare JSON array of desktop groups, without a success wrapper.
                Response.Write(json);
            }
            else if (action == "ChangeLanguage")//改变语言版本
            {
                // Request["lang"] searches query string, form, cookies and server variables in
                // turn. The value is stored unchanged; GetLangString later uses it as the key
                // inside each Lang.json entry and falls back to cn when that key is absent. This
                // branch writes no response body.
                Session["language"] = Request["lang"];
            }
            else
            {
                // Any other action, including none, writes the icon tree for the current mode.
                this.GetTreeNatigators();
            }
        }
        catch (System.Exception ex)
        {
            // The Error header lets the caller recognise a failure, because the body written below
            // is plain text rather than JSON.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "_Navigator.aspx", ex.Message + "\n" + ex.StackTrace);
            // The client sees only the message after the prefix; the stack trace goes to the log
            // only.
            Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// Turns configuration, roles and right items into a list of numeric module ids, the same ids
    /// LoadMenu uses for its entries (for example 23 for user management). Each id is added by
    /// exactly one statement, and LoadMenu only tests membership, so the order of the list has no
    /// effect.
    /// </summary>
    List<int> LoadModules()
    {
        // The user id comes from LoginChecker here, whereas most builders below read it straight
        // from Session.
        int uid = LoginChecker.GetUserID();
        // The PluginName configuration entry, compared by exact string, switches plugin-specific
        // modules on and off in this method.
        string plugin = Nature.BLL.ConfigManager.GetConfig("PluginName");

        #region//检测模块是否禁用
        // Under DORTALORPlugin, mode_study becomes false. That removes backup/audit/extension (13,
        // 14, 18), multi-server 16, search/statistics, homework, learning, training, questionnaire
        // and the legacy-UI entry. System settings, user management and the core paper and exam
        // modules are unaffected.
        bool mode_study = true;
        if ("DORTALORPlugin".Equals(plugin))
        {
            mode_study = false;
        }
        #endregion

        List<int> modules = new List<int>();
        List<int> userroles = USERROLEManager.GetRoles(uid);
        bool hasRole = false;
        foreach (var r in userroles)
        {
            if (r >= 0)
            {
                hasRole = true;
                break;
            }
        }

        // Holding the Admin role grants the super-admin modules below without any right-item
        // check.
        bool isSupperAdmin = userroles.Contains((int)ROLEINFO.ROLE.Admin);//超级管理员
        // Right item 5 lets a non-admin see training settings 111 under the training plugin.
        bool hasSystemSettingRight = Right.GetRightItem(uid, 5);
        // Defaults to false when the entry is missing, so super admins normally keep business
        // modules.
        bool SystemAdmin_NoBusinessAuth = ConfigManager.GetBoolean("IsSystemAdmin_NoBusinessAuth", false);//是否设置系统管理员不赋予业务权限

        bool business_auth = true;//业务权限
        // With IsSystemAdmin_NoBusinessAuth on, a super admin keeps settings and user-management
        // modules but loses everything inside the business_auth block below, even where right
        // items would grant it.
        if (isSupperAdmin && SystemAdmin_NoBusinessAuth)
        {
            business_auth = false;
        }

        //自定义模块
        if (Right.GetRightItem(uid, 12))
        {
            modules.Add(11);//功能设置
        }
        // Course settings 12 are granted by any one of the three course-related right groups.
        if (Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserEditDelete) || Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserAuthen) || Right.GetRightItem(uid, (int)RIGHTGROUP.AdminCourseFeature))
        {
            modules.Add(12);//专业设置
        }

        //级别权限

        if (isSupperAdmin)//超级管理员模块
        {
            // Backup, audit and extension modules need both the Admin role and study mode; system
            // settings 17 needs only the role.
            if (mode_study)
            {
                modules.Add(13);//备份数据库
                modules.Add(14);//审核设置
                modules.Add(18);//扩展功能
            }
            modules.Add(17);//系统设置
        }

        // Exam-server settings depend only on the MultiServer switch and study mode, with no right
        // item involved.
        if (module_MultiServer && mode_study)
        {
            modules.Add(16);//考试服务器设置
        }

        // Right item 4 alone grants role management.
        if (Right.GetRightItem(uid, 4))
        {
            modules.Add(21);//角色管理
        }

        // Right item 1 grants both group management (22) and the login log (24).
        if (Right.GetRightItem(uid, 1))
        {
            modules.Add(22);//用户组管理
            modules.Add(24);//用户登录日志
        }

        // Either right item 2 or 3 is enough for user management.
        if (Right.GetRightItem(uid, 2) || Right.GetRightItem(uid, 3))
        {
            modules.Add(23);//用户管理
        }

        // Everything from here to the end of this block is skipped for an Admin whose business
        // rights are disabled by configuration.
        if (business_auth)
        {
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
            {
                modules.Add(31);//智能组卷
            }

            // Paper management 32 is granted by any one of four right items: paper creation, 62,
            // paper import or 64.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE) || Right.GetRightItem(uid, 62) || Right.GetRightItem(uid, (int)RIGHTITEM.PAPERIMPORT) || Right.GetRightItem(uid, 64))
            {
                modules.Add(32);//试卷管理
            }

            // Under TALNOZAPlugin, module 33 appears with the paper-creation right; LoadMenu gives
            // it the plan title for that plugin.
            if ("TALNOZAPlugin".Equals(plugin))
            {
                if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
                {
                    modules.Add(33);//安排考试
                }
            }

            if (module_ProblemAdmin && mode_study)
            {
                // Paper analysis 55 needs the ProblemAdmin module, study mode and right 64
                // together.
                if (Right.GetRightItem(uid, 64))
                {
                    modules.Add(55);//试卷分析
                }
            }

            // Search and statistics need study mode as well as their right items.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) && mode_study)
            {
                modules.Add(41);//试题检索
            }
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS) && mode_study)
            {
                modules.Add(42);//试题统计
            }
            // Item-bank management 43 needs no study mode and is granted by any of five rights. A
            // user with only the search right under DORTALORPlugin therefore loses 41 but keeps
            // 43.
            if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_EXPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
            {
                modules.Add(43);//题库管理
            }
            // File conversion 44 needs the ProblemAdmin module and the import right, but not study
            // mode.
            if (module_ProblemAdmin)
            {
                if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
                {
                    modules.Add(44);//文件转换
                }
            }

            // Arrangement 51, monitoring 52 and marking 54 map to TESTARRANGE_ADMIN, 73 and 74;
            // none of them depends on mode_study.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
            {
                modules.Add(51);//考试安排
            }
            if (Right.GetRightItem(uid, 73))
            {
                modules.Add(52);//考试监考
            }
            if (Right.GetRightItem(uid, 74))
            {
                modules.Add(54);//试卷评分
            }
            // Score management 56 is granted by right 77 or by the course-score query right 203.
            if (Right.GetRightItem(uid, 77) || Right.GetRightItem(uid, 203))
            {
                modules.Add(56);//成绩管理
            }

            if (module_ScoreAdmin && mode_study)
            {
                // These three local ids are the course-score right items reused in the checks
                // below.
                int RIGHT_COURSE_SCORE = 201;//课程成绩权限
                int RIGHT_COURSE_SCORE_QUERY = 203;//课程成绩查询
                int RIGHT_COURSE_SCORE_CONFIG = 204;//课程成绩配置
                // Semester 141 and course score 142 need right 201 or 204 plus the Admin role;
                // query 143 needs 203 or 204. For example, a non-admin holding only 204 gets just
                // 143.
                if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
                {
                    if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
                    {
                        modules.Add(141);//学期管理
                        modules.Add(142);//课程成绩
                    }

                }
                if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE_QUERY) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
                {
                    modules.Add(143);//成绩查询
                }
            }


            if (mode_study)
            {
                // Homework items need study mode, so under DORTALORPlugin they are skipped even
                // when the rights are held.
                if (Right.GetRightItem(uid, (int)RIGHTITEM.WORK_ARRANGE))
                {
                    modules.Add(81);//作业安排
                }
                if (Right.GetRightItem(uid, 112))
                {
                    modules.Add(82);//作业批改
                }
                if (Right.GetRightItem(uid, 113))
                {
                    modules.Add(83);//成绩管理
                }
            }


            //学习
            if ((module_Study || module_Practice) && mode_study)
            {
                // Course practice setup 61 accepts right 126 or 81. Because module_Practice
                // defaults to true, this block runs even when Study is off, but courseware 102/104
                // still require module_Study.
                if (Right.GetRightItem(uid, 126) || Right.GetRightItem(uid, 81))
                {
                    modules.Add(61);//课程练习配置
                }
                // Practice statistics 62 and exercise records 63 are both granted by right 83.
                if (Right.GetRightItem(uid, 83))
                {
                    modules.Add(62);//练习统计
                }
                if (Right.GetRightItem(uid, 83))
                {
                    modules.Add(63);//查看人员练习
                }
                if (module_Study)
                {
                    if (Right.GetRightItem(uid, 122))
                    {
                        modules.Add(102);//课件管理
                    }
                    if (Right.GetRightItem(uid, 124))
                    {
                        modules.Add(104);//课件浏览统计
                    }
                }
            }
            if (module_APP && mode_study)
            {
                // Study check-in 107 needs the APP module, study mode and right 80.
                if (Right.GetRightItem(uid, 80))
                {
                    modules.Add(107);//学习签到
                }
            }

            #region//培训
            if ("WELSAVANPlugin".Equals(plugin) && mode_study)
            {
                // Training settings go to Admins and to holders of right 5. Records 112 and
                // statistics 113 both depend on right 84.
                if (isSupperAdmin || hasSystemSettingRight)
                {
                    modules.Add(111);//培训设置
                }

                if (Right.GetRightItem(uid, 84))
                {
                    modules.Add(112);//考勤记录
                }

                if (Right.GetRightItem(uid, 84))
                {
                    modules.Add(113);//学习统计
                }

            }
            #endregion

            //问卷
            if (module_Questionnaire && mode_study)
            {
                // Questionnaire 121 needs no right item here, only the module switch and study
                // mode.
                modules.Add(121);//问卷调查
            }
        }

        // UI_ShowExtUI defaults to true when absent and adds 9000, the link back to the legacy UI.
        // It sits outside business_auth, so Admins without business rights keep it, but study mode
        // is still required.
        if (ConfigManager.GetBoolean("UI_ShowExtUI", true) == true && mode_study)
        {
            modules.Add(9000);//回到旧版界面
        }
        return modules;
    }

    /// <summary>
    /// Writes the layui admin menu: a fixed header plus _admin_auth_menus_, an array of top-level
    /// groups (pid 0) that each carry a children array. Groups are appended in source order, which
    /// is the order the client receives them. Each group is emitted only when at least one of its
    /// ids is in list_modules; the legacy link is a childless top-level item.
    /// </summary>
    void LoadMenu(List<int> list_modules)
    {
        // Read here only to choose paper and template titles.
        string plugin = Nature.BLL.ConfigManager.GetConfig("PluginName");
        // 前端系统菜单json格式
        JsonObject jo_result = new JsonObject();
        // These header keys are always sent with empty arrays and false flags; only
        // _admin_auth_menus_ varies with the user.
        jo_result.setAttribute("_admin_group_auth", new JsonArray());
        jo_result.setAttribute("_admin_private_auth", new JsonArray());
        jo_result.setAttribute("everycate", false);
        jo_result.setAttribute("privateauth", false);
        jo_result.setAttribute("supersadmin", false);

        //结构
        JsonObject jo = new JsonObject();
        // Top-level groups collect here in the order they are appended.
        var menus_datas = new List<JsonObject>();
        var children = new List<JsonObject>();

        #region//控制面板
        JsonObject consoleChildren = new JsonObject();
        JsonObject consoleParent = new JsonObject();
        // The console group appears only when the id list contains 1001.
        if (list_modules.Contains(1001))
        {
            consoleParent.setAttribute("id", 1000);
            consoleParent.setAttribute("pid", 0);
            consoleParent.setAttribute("title", "控制台");
            consoleParent.setAttribute("router", "#");
            consoleParent.setAttribute("alias", "#");
            consoleParent.setAttribute("type", 0);
            consoleParent.setAttribute("condition", "");
            consoleParent.setAttribute("icons", "layui-icon-home");
            consoleChildren = new JsonObject();
            consoleChildren.setAttribute("id", 1001);
            consoleChildren.setAttribute("pid", 1000);
            consoleChildren.setAttribute("title", "主控面板");
            consoleChildren.setAttribute("router", ("admin/console.html"));
            consoleChildren.setAttribute("alias", "console");
            consoleChildren.setAttribute("type", 0);
            children.Add(consoleChildren);
            // ToArray copies the current children into a new array, and each region assigns a
            // fresh list before adding. Children therefore never leak from one group into the
            // next.
            consoleParent.setAttribute("children", children.ToArray());
            menus_datas.Add(consoleParent);
        }
        #endregion
        #region//设置
        JsonObject dictChildren = new JsonObject();
        JsonObject dictParent = new JsonObject();
        // A fresh list, so the settings children do not include the console child added above.
        children = new List<JsonObject>();
        // The settings parent is filled in up front but appended only at the end of the region,
        // and only if at least one child exists.
        dictParent.setAttribute("id", 1);
        dictParent.setAttribute("pid", 0);
        // Titles from GetLangString follow Session["language"]. Fixed Chinese literals, such as
        // the system settings title, stay the same whatever language is chosen.
        dictParent.setAttribute("title", GetLangString("setup"));
        dictParent.setAttribute("router", "#");
        dictParent.setAttribute("alias", "#");
        dictParent.setAttribute("type", 0);
        dictParent.setAttribute("condition", "");
        dictParent.setAttribute("icons", "layui-icon-set");
        if (list_modules.Contains(11))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 11);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", GetLangString("features"));
            dictChildren.setAttribute("router", "#showgrid:features");
            dictChildren.setAttribute("alias", "nature:features");
            // type is passed through for the client to interpret. In this method, 0 goes with
            // plain page routes and the "#" placeholders of parents, while entries with
            // #showgrid/#showwin routes use 999 or 1000.
            dictChildren.setAttribute("type", 999);
            dictChildren.setAttribute("condition", "features");
            children.Add(dictChildren);
        }
        if (list_modules.Contains(12))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 12);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", GetLangString("courseset"));
            dictChildren.setAttribute("router", "#showgrid:subjectscourses");
            dictChildren.setAttribute("alias", "nature:subjectscourses");
            dictChildren.setAttribute("type", 999);
            dictChildren.setAttribute("condition", "subjectscourses");
            children.Add(dictChildren);
        }
        if (list_modules.Contains(13))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 13);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", GetLangString("backupdatabase"));
            dictChildren.setAttribute("router", "#showgrid:backupdatabase");
            dictChildren.setAttribute("alias", "nature:backupdatabase");
            dictChildren.setAttribute("type", 1000);
            dictChildren.setAttribute("condition", "backupdatabase");
            children.Add(dictChildren);
        }
        if (list_modules.Contains(14))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 14);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", GetLangString("auditsettings"));
            dictChildren.setAttribute("router", "#showgrid:auditsettings");
            dictChildren.setAttribute("alias", "nature:auditsettings");
            dictChildren.setAttribute("type", 999);
            dictChildren.setAttribute("condition", "auditsettings");
            children.Add(dictChildren);
        }


        if (list_modules.Contains(19))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 19);
            dictChildren.setAttribute("id", 1);
            dictChildren.setAttribute("title", "分支机构权限控制");
            dictChildren.setAttribute("router", "#showgrid:branchsettings");
            dictChildren.setAttribute("alias", "nature:branchsettings");
            dictChildren.setAttribute("type", 999);
            dictChildren.setAttribute("condition", "branchsettings");
            children.Add(dictChildren);
        }

        if (list_modules.Contains(16))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 16);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", GetLangString("examinationserversettings"));
            dictChildren.setAttribute("router", "#showgrid:examinationserversettings");
            dictChildren.setAttribute("alias", "nature:examinationserversettings");
            dictChildren.setAttribute("type", 999);
            dictChildren.setAttribute("condition", "examinationserversettings");
            children.Add(dictChildren);

            dictChildren = new JsonObject();
        }


        // The settings route points to branch_settings.html when the user belongs to a branch
        // (BranchGroupID > 0), otherwise to Settings.html. The user record is fetched again here
        // rather than taken from Page_Load.
        if (list_modules.Contains(17))
        {
            string admim_page = "SettingAdmin/Settings.html";
            int nUserId = LoginChecker.GetUserID();
            int bid = CacheManager.GetCache_UserInfo(nUserId).BranchGroupID;
            if (bid > 0)
            {
                admim_page = "SettingAdmin/branch_settings.html";
            }

            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 17);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", ("系统设置"));
            dictChildren.setAttribute("router", (admim_page));
            dictChildren.setAttribute("alias", "nature:settings");
            dictChildren.setAttribute("type", 0);
            dictChildren.setAttribute("condition", "settings");
            // _self opens the settings page in the current frame.
            dictChildren.setAttribute("target", "_self");//_blank,_self
            children.Add(dictChildren);
        }

        if (list_modules.Contains(18))
        {
            dictChildren = new JsonObject();
            dictChildren.setAttribute("id", 18);
            dictChildren.setAttribute("pid", 1);
            dictChildren.setAttribute("title", ("扩展功能"));
            dictChildren.setAttribute("router", "plugin/plugin.aspx");
            dictChildren.setAttribute("alias", "nature:plugin");
            dictChildren.setAttribute("type", 0);
            dictChildren.setAttribute("condition", "plugin");
            // Extension functions open plugin/plugin.aspx in a new window, unlike the settings
            // page.
            dictChildren.setAttribute("target", "_blank");
            children.Add(dictChildren);
        }

        if (children.Count > 0)
        {
            // Attached only when at least one settings child was added, so a user with none of
            // 11–19 gets no settings group at all.
            dictParent.setAttribute("children", children.ToArray());
            menus_datas.Add(dictParent);
        }
        #endregion
        #region//用户管理
        JsonObject userChildren = new JsonObject();
        JsonObject userParent = new JsonObject();
        children = new List<JsonObject>();
        if (list_modules.Contains(21))
        {
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 21);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", GetLangString("rolemanagement"));
            userChildren.setAttribute("router", "#showgrid:rolemanagement");
            userChildren.setAttribute("alias", "nature:rolemanagement");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "rolemanagement");
            children.Add(userChildren);
        }
        if (list_modules.Contains(22))
        {
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 22);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", GetLangString("usergroupmanagement"));
            userChildren.setAttribute("router", "#showgrid:usergroupmanagement");
            userChildren.setAttribute("alias", "nature:usergroupmanagement");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "usergroupmanagement");
            children.Add(userChildren);
        }

        if (list_modules.Contains(23))
        {
            // A non-empty UI_UserManagement_Text replaces the localized title for user management.
            var user_manager_title = GetLangString("usermanagement");
            var cfg_manager_title = ConfigManager.GetConfig("UI_UserManagement_Text");
            if (!string.IsNullOrEmpty(cfg_manager_title))
            {
                user_manager_title = cfg_manager_title;
            }
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 23);
            userChildren.setAttribute("pid", 2);
            // The title carries an HTML span, so the client receives markup inside the text field.
            userChildren.setAttribute("title", ("<span style='color:#a233c6;'>" + user_manager_title + " </span>"));
            userChildren.setAttribute("router", "#showgrid:usermanagement");
            userChildren.setAttribute("alias", "nature:usermanagement");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "usermanagement");
            children.Add(userChildren);
        }
        if (list_modules.Contains(24))
        {
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 24);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", GetLangString("userlog"));
            userChildren.setAttribute("router", "#showgrid:userlog");
            userChildren.setAttribute("alias", "nature:userlog");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "userlog");
            children.Add(userChildren);
        }
        // Unlike settings, the user-management parent object is created only after children are
        // known to exist.
        if (children.Count > 0)
        {
            userParent = new JsonObject();
            userParent.setAttribute("id", 2);
            userParent.setAttribute("pid", 0);
            userParent.setAttribute("title", GetLangString("user"));
            userParent.setAttribute("router", "#");
            userParent.setAttribute("alias", "#");
            userParent.setAttribute("type", 0);
            userParent.setAttribute("condition", "");
            userParent.setAttribute("icons", "layui-icon-user");
            userParent.setAttribute("children", children.ToArray());
            menus_datas.Add(userParent);
        }
        #endregion
        #region//试卷管理
        JsonObject testChildren = new JsonObject();
        JsonObject testParent = new JsonObject();
        children = new List<JsonObject>();
        if (list_modules.Contains(31))
        {
            testChildren = new JsonObject();
            testChildren.setAttribute("id", 31);
            testChildren.setAttribute("pid", 3);
            testChildren.setAttribute("title", ("<span style='color:#a233c6;'>" + GetLangString("intelligent") + "</span>"));
            testChildren.setAttribute("router", ("#showwin:testgen"));
            testChildren.setAttribute("alias", "nature:testgen");
            testChildren.setAttribute("type", 1000);
            testChildren.setAttribute("condition", "");
            children.Add(testChildren);
        }
        // Default titles for paper management 32 and template 33.
        var paperMenuTitle = "试卷管理";
        var templateMenuTitle = "组卷模板";

        // Only the template title changes for TALNOZAPlugin; paperMenuTitle is reassigned to the
        // same text it already had.
        if ("TALNOZAPlugin".Equals(plugin))
        {
            paperMenuTitle = "试卷管理";
            templateMenuTitle = "考试计划";
        }
        if (list_modules.Contains(32))
        {
            testChildren = new JsonObject();
            testChildren.setAttribute("id", 32);
            testChildren.setAttribute("pid", 3);
            testChildren.setAttribute("title", (paperMenuTitle));
            testChildren.setAttribute("router", ("#showwin:papermanagement"));
            testChildren.setAttribute("alias", "nature:papermanagement");
            testChildren.setAttribute("type", 999);
            testChildren.setAttribute("condition", "papermanagement");
            children.Add(testChildren);
        }


        // LoadModules adds 33 only under TALNOZAPlugin, so in practice this entry shows only for
        // that plugin, titled with templateMenuTitle.
        if (list_modules.Contains(33))
        {
            testChildren = new JsonObject();
            testChildren.setAttribute("id", 33);
            testChildren.setAttribute("pid", 3);
            testChildren.setAttribute("title", (templateMenuTitle));
            testChildren.setAttribute("router", ("#showwin:papertemplate"));
            testChildren.setAttribute("alias", "nature:papertemplate");
            testChildren.setAttribute("type", 999);
            testChildren.setAttribute("condition", "papertemplate");
            children.Add(testChildren);
        }
        // Paper analysis has id 55 but is placed in the paper group 3 rather than the exam group
        // 5.
        if (list_modules.Contains(55))
        {
            testChildren = new JsonObject();
            testChildren.setAttribute("id", 55);
            testChildren.setAttribute("pid", 3);
            testChildren.setAttribute("title", GetLangString("analysispaper"));
            testChildren.setAttribute("router", ("#showwin:analysispaper"));
            testChildren.setAttribute("alias", "");
            testChildren.setAttribute("type", 1000);
            testChildren.setAttribute("condition", "");
            children.Add(testChildren);
        }
        if (children.Count > 0)
        {
            testParent = new JsonObject();
            testParent.setAttribute("id", 3);
            testParent.setAttribute("pid", 0);
            testParent.setAttribute("title", GetLangString("testpaper"));
            testParent.setAttribute("router", "#");
            testParent.setAttribute("alias", "#");
            testParent.setAttribute("type", 0);
            testParent.setAttribute("condition", "");
            testParent.setAttribute("icons", "layui-icon-list");
            testParent.setAttribute("children", children.ToArray());
            menus_datas.Add(testParent);
        }
        #endregion

        #region//题库管理
        JsonObject problemChildren = new JsonObject();
        JsonObject problemParent = new JsonObject();
        children = new List<JsonObject>();
        if (list_modules.Contains(41))
        {
            // Item-bank children have no alias or condition keys, and their routes use the
            // #nature.showwin / #nature.showgrid prefixes.
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 41);
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("title", GetLangString("questionretrieval"));
            problemChildren.setAttribute("router", ("#nature.showwin:questionretrieval"));
            problemChildren.setAttribute("type", 1000);
            children.Add(problemChildren);
        }
        if (list_modules.Contains(42))
        {
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 42);
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("title", GetLangString("teststatistics"));
            problemChildren.setAttribute("router", ("#nature.showwin:teststatistics"));
            problemChildren.setAttribute("type", 1000);
            children.Add(problemChildren);
        }
        if (list_modules.Contains(43))
        {
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 43);
            // The yellow span marks item-bank management as the main entry of this group.
            problemChildren.setAttribute("title", ("<span style='color:yellow'>" + GetLangString("questionsmanagement") + "</span>"));
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("router", ("#nature.showgrid:questionsmanagement"));
            problemChildren.setAttribute("type", 999);
            children.Add(problemChildren);
        }
        if (list_modules.Contains(44))
        {
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 44);
            problemChildren.setAttribute("title", GetLangString("texttransfer"));
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("router", ("#nature.showgwin:texttransfer"));
            problemChildren.setAttribute("type", 1000);
            children.Add(problemChildren);
        }
        // Group 4 is emitted only when at least one of 41–44 is present.
        if (children.Count > 0)
        {
            problemParent = new JsonObject();
            problemParent.setAttribute("id", 4);
            problemParent.setAttribute("title", GetLangString("testquestions"));
            problemParent.setAttribute("pid", 0);
            problemParent.setAttribute("router", "#");
            problemParent.setAttribute("alias", "#");
            problemParent.setAttribute("type", 0);
            problemParent.setAttribute("condition", "");
            problemParent.setAttribute("icons", "layui-icon-template-1");
            problemParent.setAttribute("children", children.ToArray());
            menus_datas.Add(problemParent);
        }
        #endregion
        #region//考试管理
        JsonObject testOlChildren = new JsonObject();
        JsonObject testOlParent = new JsonObject();
        children = new List<JsonObject>();
        if (list_modules.Contains(51))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 51);
            // As in the item-bank group, the principal entry of this group gets a coloured span.
            testOlChildren.setAttribute("title", ("<span style='color:yellow'>" + GetLangString("examinationarrangement") + "</span>"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showgrid:examadmin"));
            testOlChildren.setAttribute("type", 999);
            children.Add(testOlChildren);
        }
        if (list_modules.Contains(52))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 52);
            testOlChildren.setAttribute("title", GetLangString("testmonitoring"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showwin:monitor"));
            testOlChildren.setAttribute("type", 1000);
            children.Add(testOlChildren);
        }
        if (list_modules.Contains(54))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 54);
            testOlChildren.setAttribute("title", GetLangString("correctingpapers"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showwin:markpaper"));
            testOlChildren.setAttribute("type", 1000);
            children.Add(testOlChildren);
        }
        if (list_modules.Contains(56))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 56);
            testOlChildren.setAttribute("title", GetLangString("performancemanagement"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showwin:queryscore"));
            testOlChildren.setAttribute("type", 1000);
            children.Add(testOlChildren);
        }

        if (children.Count > 0)
        {
            testOlParent = new JsonObject();
            testOlParent.setAttribute("id", 5);
            // The exam group title is a fixed literal, not a GetLangString key.
            testOlParent.setAttribute("title", "考试");
            testOlParent.setAttribute("pid", 0);
            testOlParent.setAttribute("router", "#");
            testOlParent.setAttribute("alias", "#");
            testOlParent.setAttribute("type", 0);
            testOlParent.setAttribute("condition", "");
            testOlParent.setAttribute("icons", "layui-icon-survey");
            testOlParent.setAttribute("children", children.ToArray());
            menus_datas.Add(testOlParent);
        }
        #endregion


        #region//学期管理
        JsonObject XQChildren = new JsonObject();
        JsonObject XQParent = new JsonObject();
        children = new List<JsonObject>();

        // The score group uses id 140, and its children 141–143 point back to it through pid.
        if (list_modules.Contains(141))
        {
            XQChildren = new JsonObject();
            XQChildren.setAttribute("id", 141);
            XQChildren.setAttribute("title", "学期管理");
            XQChildren.setAttribute("pid", 140);
            XQChildren.setAttribute("router", ("#nature.showgrid:semester"));
            XQChildren.setAttribute("type", 999);
            children.Add(XQChildren);
        }
        if (list_modules.Contains(142))
        {
            XQChildren = new JsonObject();
            XQChildren.setAttribute("id", 142);
            XQChildren.setAttribute("title", "课程成绩");
            XQChildren.setAttribute("pid", 140);
            XQChildren.setAttribute("router", ("#nature.showgrid:coursescoreadmin"));
            XQChildren.setAttribute("type", 999);
            children.Add(XQChildren);
        }

        if (list_modules.Contains(143))
        {
            XQChildren = new JsonObject();
            XQChildren.setAttribute("id", 143);
            XQChildren.setAttribute("title", "成绩查询");
            XQChildren.setAttribute("pid", 140);
            XQChildren.setAttribute("router", ("#nature.showwin:querycoursescore"));
            XQChildren.setAttribute("type", 999);
            children.Add(XQChildren);
        }

        if (children.Count > 0)
        {
            // This parent has no alias, unlike the earlier groups.
            XQParent = new JsonObject();
            XQParent.setAttribute("id", 140);
            XQParent.setAttribute("title", "成绩");
            XQParent.setAttribute("pid", 0);
            XQParent.setAttribute("router", "#");
            XQParent.setAttribute("type", 0);
            XQParent.setAttribute("condition", "");
            XQParent.setAttribute("icons", "layui-icon-survey");
            XQParent.setAttribute("children", children.ToArray());
            menus_datas.Add(XQParent);
        }

        #endregion

        #region//作业管理
        JsonObject studyChildren = new JsonObject();
        JsonObject studyParent = new JsonObject();
        children = new List<JsonObject>();
        // Homework children use pid 8 to match the parent created below.
        if (list_modules.Contains(81))
        {
            studyChildren = new JsonObject();
            studyChildren.setAttribute("id", 81);
            studyChildren.setAttribute("title", GetLangString("jobarrangement"));
            studyChildren.setAttribute("pid", 8);
            studyChildren.setAttribute("router", ("#nature.showwin:jobarrangement"));
            studyChildren.setAttribute("type", 999);
            children.Add(studyChildren);
        }
        if (list_modules.Contains(82))
        {
            studyChildren = new JsonObject();
            studyChildren.setAttribute("id", 82);
            studyChildren.setAttribute("title", GetLangString("homeworkcorrecting"));
            studyChildren.setAttribute("pid", 8);
            studyChildren.setAttribute("router", ("#nature.showwin:homeworkcorrecting"));
            studyChildren.setAttribute("type", 1000);
            children.Add(studyChildren);
        }
        if (list_modules.Contains(83))
        {
            studyChildren = new JsonObject();
            studyChildren.setAttribute("id", 83);
            // Homework score 83 reuses the performancemanagement label that exam score 56 also
            // uses, so both groups show the same text.
            studyChildren.setAttribute("title", GetLangString("performancemanagement"));
            studyChildren.setAttribute("pid", 8);
            studyChildren.setAttribute("router", ("#nature.showwgrid:homeworkscore"));
            studyChildren.setAttribute("type", 1000);
            children.Add(studyChildren);
        }
        if (children.Count > 0)
        {
            studyParent = new JsonObject();
            studyParent.setAttribute("id", 8);
            studyParent.setAttribute("pid", 0);
            studyParent.setAttribute("title", GetLangString("homework"));
            studyParent.setAttribute("router", "#");
            studyParent.setAttribute("type", 0);
            studyParent.setAttribute("condition", "");
            studyParent.setAttribute("icons", "layui-icon-home");
            studyParent.setAttribute("children", children.ToArray());
            menus_datas.Add(studyParent);
        }
        #endregion


        #region//培训管理
        JsonObject learnChildren = new JsonObject();
        JsonObject xxzParent = new JsonObject();
        children = new List<JsonObject>();
        // Training entries open HTML pages under TrainingAdmin in the current frame.
        if (list_modules.Contains(111))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 111);
            // Children carry pid 11, which matches the training parent created below when any of
            // 111–113 is present.
            learnChildren.setAttribute("pid", 11);
            learnChildren.setAttribute("title", "培训设置");
            learnChildren.setAttribute("router", "TrainingAdmin/TrainingCategory.html?v202312");
            learnChildren.setAttribute("alias", "nature:xxz_category");
            learnChildren.setAttribute("type", 0);
            learnChildren.setAttribute("condition", "xxz_category");
            learnChildren.setAttribute("target", "_self");//_blank,_self
            children.Add(learnChildren);
        }
        if (list_modules.Contains(112))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 112);
            learnChildren.setAttribute("pid", 11);
            learnChildren.setAttribute("title", "打卡记录");
            learnChildren.setAttribute("router", "TrainingAdmin/AttendanceRecord.html?v2023");
            learnChildren.setAttribute("alias", "nature:xxz_record");
            learnChildren.setAttribute("type", 0);
            learnChildren.setAttribute("condition", "xxz_record");
            learnChildren.setAttribute("target", "_self");//_blank,_self
            children.Add(learnChildren);
        }
        if (list_modules.Contains(113))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 113);
            learnChildren.setAttribute("pid", 11);
            learnChildren.setAttribute("title", "考勤统计");
            learnChildren.setAttribute("router", "TrainingAdmin/AttendanceTable.html?v2023");
            learnChildren.setAttribute("alias", "nature:xxz_stat");
            learnChildren.setAttribute("type", 0);
            learnChildren.setAttribute("condition", "xxz_stat");
            learnChildren.setAttribute("target", "_self");//_blank,_self
            children.Add(learnChildren);
        }
        if (children.Count > 0)
        {
            // The training group is emitted only for ids that LoadModules adds under
            // WELSAVANPlugin.
            xxzParent = new JsonObject();
            xxzParent.setAttribute("id", 11);
            xxzParent.setAttribute("title", "培训");
            xxzParent.setAttribute("children", children.ToArray());
            xxzParent.setAttribute("pid", 0);
            xxzParent.setAttribute("router", "#");
            xxzParent.setAttribute("type", 0);
            xxzParent.setAttribute("icons", "layui-icon-read");
            menus_datas.Add(xxzParent);
        }
        #endregion

        #region//学习管理
        // A new object is assigned to the reused variable, so later edits cannot touch the last
        // training child already in its array.
        learnChildren = new JsonObject();
        JsonObject learnParent = new JsonObject();
        children = new List<JsonObject>();
        if (list_modules.Contains(61))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 61);
            learnChildren.setAttribute("title", GetLangString("curriculumpracticesetting"));
            learnChildren.setAttribute("pid", 10);
            learnChildren.setAttribute("router", ("#nature.showgrid:curriculumpracticesetting"));
            learnChildren.setAttribute("type", 999);
            children.Add(learnChildren);
        }
        if (list_modules.Contains(102))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 102);
            learnChildren.setAttribute("title", GetLangString("coursewaremanagement"));
            learnChildren.setAttribute("pid", 10);
            learnChildren.setAttribute("router", ("#nature.showgrid:coursewaremanagement"));
            learnChildren.setAttribute("type", 999);
            children.Add(learnChildren);
        }
        if (list_modules.Contains(104))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 104);
            learnChildren.setAttribute("title", GetLangString("coursewarebrowsingstatistics"));
            learnChildren.setAttribute("pid", 10);
            learnChildren.setAttribute("router", ("#nature.showgrid:coursewarebrowsingstatistics"));
            learnChildren.setAttribute("type", 999);
            children.Add(learnChildren);
        }
        if (list_modules.Contains(62))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 62);
            learnChildren.setAttribute("title", GetLangString("practicestatistics"));
            learnChildren.setAttribute("pid", 10);
            learnChildren.setAttribute("router", ("#nature.showgrid:practicestatistics"));
            learnChildren.setAttribute("type", 999);
            children.Add(learnChildren);
        }
        if (list_modules.Contains(63))
        {
            learnChildren = new JsonObject();
            learnChildren.setAttribute("id", 63);
            learnChildren.setAttribute("title", GetLangString("exerciserecord"));
            learnChildren.setAttribute("pid", 10);
            learnChildren.setAttribute("router", ("#nature.showgrid:exerciserecord"));
            learnChildren.setAttribute("type", 999);
            children.Add(learnChildren);
        }

        // 107 is checked against module_APP again here, on top of the same check inside
        // LoadModules.
        if (module_APP)
        {
            if (list_modules.Contains(107))
            {
                learnChildren = new JsonObject();
                learnChildren.setAttribute("id", 107);
                learnChildren.setAttribute("title", ("学习签到"));
                learnChildren.setAttribute("pid", 10);
                learnChildren.setAttribute("router", ("#nature.showgrid:studyconfirm"));
                learnChildren.setAttribute("type", 999);
                // Only the check-in entry carries the extra iconCls and leaf keys.
                learnChildren.setAttribute("iconCls", "userAdminIcon");
                learnChildren.setAttribute("leaf", true);
                children.Add(learnChildren);
            }
        }
        // The learning group 10 collects practice, courseware and check-in entries in the order
        // they are checked above.
        if (children.Count > 0)
        {
            learnParent = new JsonObject();
            learnParent.setAttribute("id", 10);
            learnParent.setAttribute("title", GetLangString("learnging"));
            learnParent.setAttribute("children", children.ToArray());
            learnParent.setAttribute("pid", 0);
            learnParent.setAttribute("router", "#");
            learnParent.setAttribute("type", 0);
            learnParent.setAttribute("icons", "layui-icon-read");
            menus_datas.Add(learnParent);
        }
        #endregion

        #region//问卷管理
        JsonObject questionChildren = new JsonObject();
        JsonObject questionaireParent = new JsonObject();
        children = new List<JsonObject>();
        // Questionnaire id 121 goes under group 120, which has no icon set.
        if (list_modules.Contains(121))
        {
            questionChildren = new JsonObject();
            questionChildren.setAttribute("id", 121);
            questionChildren.setAttribute("title", GetLangString("questionnaireinvestigation"));
            questionChildren.setAttribute("pid", 120);
            questionChildren.setAttribute("router", ("#nature.showgrid:questionnaireinvestigation"));
            questionChildren.setAttribute("type", 999);
            children.Add(questionChildren);
        }

        if (children.Count > 0)
        {
            questionaireParent = new JsonObject();
            questionaireParent.setAttribute("id", 120);
            questionaireParent.setAttribute("title", GetLangString("questionnairemanagement"));
            questionaireParent.setAttribute("children", children.ToArray());
            questionaireParent.setAttribute("pid", 0);
            questionaireParent.setAttribute("router", "#");
            questionaireParent.setAttribute("type", 0);
            menus_datas.Add(questionaireParent);
        }
        #endregion



        #region//切换到扩展界面
        if (list_modules.Contains(9000))
        {
            // Assigning a new object to dictParent leaves the settings group already in
            // menus_datas untouched.
            dictParent = new JsonObject();
            dictParent.setAttribute("id", 9000);
            dictParent.setAttribute("title", ("回到旧版界面"));
            dictParent.setAttribute("pid", 0);
            dictParent.setAttribute("router", "default.aspx?ui=ext");
            // _top loads the legacy page in the whole browser window instead of inside the menu
            // frame.
            dictParent.setAttribute("target", "_top");
            dictParent.setAttribute("icons", "layui-icon-return");
            dictParent.setAttribute("type", 0);
            menus_datas.Add(dictParent);
        }
        #endregion
        //绑定变量
        jo_result.setAttribute("_admin_auth_menus_", (menus_datas.ToArray()));

        // The full menu document is written as a single JSON object.
        Response.Write(jo_result.ToString());
    }

    /// <summary>
    /// Builds the same layui menu shape as LoadMenu but decides each entry from rights directly,
    /// with no LoadModules id list, and it applies neither mode_study nor business_auth. Other
    /// differences are also rights-based, such as the training group depending on module_APP and
    /// right 76. The legacy-UI item is always appended, and highlighted titles use #187508 instead
    /// of #a233c6.
    /// </summary>
    void LoadMenu_NewUI()
    {
        // 前端系统菜单json格式
        JsonObject jo_result = new JsonObject();
        // The header keys match LoadMenu, so the client can read both outputs the same way.
        jo_result.setAttribute("_admin_group_auth", new JsonArray());
        jo_result.setAttribute("_admin_private_auth", new JsonArray());
        jo_result.setAttribute("everycate", false);
        jo_result.setAttribute("privateauth", false);
        jo_result.setAttribute("supersadmin", false);

        //结构
        JsonObject jo = new JsonObject();
        var menus_datas = new List<JsonObject>();
        var children = new List<JsonObject>();

        // Uses the literal session key "LoginUserID". If it is missing, Convert.ToInt32(null)
        // yields 0 and rights are checked for user 0.
        int uid = Convert.ToInt32(Session["LoginUserID"]);
        string plugin = Nature.BLL.ConfigManager.GetConfig("PluginName");

        #region//控制面板
        JsonObject consoleChildren = new JsonObject();
        JsonObject consoleParent = new JsonObject();
        children = new List<JsonObject>();
        List<int> userroles = USERROLEManager.GetRoles(uid);
        bool hasRole = false;
        // Any role id of 0 or more counts as having a role. A user with no roles, or only negative
        // ones, gets no console and no settings group.
        foreach (var r in userroles)
        {
            if (r >= 0)
            {
                hasRole = true;
                break;
            }
        }
        if (hasRole)
        {
            consoleParent.setAttribute("id", 1000);
            consoleParent.setAttribute("pid", 0);
            consoleParent.setAttribute("title", "控制台");
            consoleParent.setAttribute("router", "#");
            consoleParent.setAttribute("alias", "#");
            consoleParent.setAttribute("type", 0);
            consoleParent.setAttribute("condition", "");
            consoleParent.setAttribute("icons", "layui-icon-home");
            consoleChildren = new JsonObject();
            consoleChildren.setAttribute("id", 1001);
            consoleChildren.setAttribute("pid", 1000);
            consoleChildren.setAttribute("title", "主控面板");
            consoleChildren.setAttribute("router", ("admin/console.html"));
            consoleChildren.setAttribute("alias", "console");
            consoleChildren.setAttribute("type", 0);
            children.Add(consoleChildren);
            consoleParent.setAttribute("children", children.ToArray());
            // The console group is added for every user with a role; here it has no separate
            // module id check.
            menus_datas.Add(consoleParent);


            //基础设置
            #region//设置
            JsonObject dictChildren = new JsonObject();
            JsonObject dictParent = new JsonObject();
            children = new List<JsonObject>();
            dictParent.setAttribute("id", 1);
            dictParent.setAttribute("pid", 0);
            dictParent.setAttribute("title", GetLangString("setup"));
            dictParent.setAttribute("router", "#");
            dictParent.setAttribute("alias", "#");
            dictParent.setAttribute("type", 0);
            dictParent.setAttribute("condition", "");
            dictParent.setAttribute("icons", "layui-icon-set");

            // Same right checks as LoadModules for features 11 and course settings 12, but applied
            // inline.
            if (Right.GetRightItem(uid, 12))
            {
                dictChildren = new JsonObject();
                dictChildren.setAttribute("id", 11);
                dictChildren.setAttribute("pid", 1);
                dictChildren.setAttribute("title", GetLangString("features"));
                dictChildren.setAttribute("router", "#showgrid:features");
                dictChildren.setAttribute("alias", "nature:features");
                dictChildren.setAttribute("type", 999);
                dictChildren.setAttribute("condition", "features");
                children.Add(dictChildren);
            }
            if (Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserEditDelete) || Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserAuthen) || Right.GetRightItem(uid, (int)RIGHTGROUP.AdminCourseFeature))
            {
                dictChildren = new JsonObject();
                dictChildren.setAttribute("id", 12);
                dictChildren.setAttribute("pid", 1);
                dictChildren.setAttribute("title", GetLangString("courseset"));
                dictChildren.setAttribute("router", "#showgrid:subjectscourses");
                dictChildren.setAttribute("alias", "nature:subjectscourses");
                dictChildren.setAttribute("type", 999);
                dictChildren.setAttribute("condition", "subjectscourses");
                children.Add(dictChildren);
            }
            // The Admin role alone unlocks backup, audit, system settings and extensions here,
            // with no plugin or study-mode condition.
            if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                dictChildren = new JsonObject();
                dictChildren.setAttribute("id", 13);
                dictChildren.setAttribute("pid", 1);
                dictChildren.setAttribute("title", GetLangString("backupdatabase"));
                dictChildren.setAttribute("router", "#showgrid:backupdatabase");
                dictChildren.setAttribute("alias", "nature:backupdatabase");
                dictChildren.setAttribute("type", 1000);
                dictChildren.setAttribute("condition", "backupdatabase");
                children.Add(dictChildren);

                dictChildren = new JsonObject();
                dictChildren.setAttribute("id", 14);
                dictChildren.setAttribute("pid", 1);
                dictChildren.setAttribute("title", GetLangString("auditsettings"));
                dictChildren.setAttribute("router", "#showgrid:auditsettings");
                dictChildren.setAttribute("alias", "nature:auditsettings");
                dictChildren.setAttribute("type", 999);
                dictChildren.setAttribute("condition", "auditsettings");
                children.Add(dictChildren);



                // Branch permission control is shown only when PluginName is exactly
                // "Nature.Plugin.ValleVelPlugin".
                if ("Nature.Plugin.ValleVelPlugin".Equals(plugin))
                {
                    dictChildren = new JsonObject();
                    dictChildren.setAttribute("id", 19);
                    dictChildren.setAttribute("id", 1);
                    dictChildren.setAttribute("title", "分支机构权限控制");
                    dictChildren.setAttribute("router", "#showgrid:branchsettings");
                    dictChildren.setAttribute("alias", "nature:branchsettings");
                    dictChildren.setAttribute("type", 999);
                    dictChildren.setAttribute("condition", "branchsettings");
                    children.Add(dictChildren);
                }

                // Exam-server settings need MultiServer and the Admin role, since this sits inside
                // the Admin block.
                if (module_MultiServer)
                {
                    dictChildren = new JsonObject();
                    dictChildren.setAttribute("id", 16);
                    dictChildren.setAttribute("pid", 1);
                    dictChildren.setAttribute("title", GetLangString("examinationserversettings"));
                    dictChildren.setAttribute("router", "#showgrid:examinationserversettings");
                    dictChildren.setAttribute("alias", "nature:examinationserversettings");
                    dictChildren.setAttribute("type", 999);
                    dictChildren.setAttribute("condition", "examinationserversettings");
                    children.Add(dictChildren);

                    dictChildren = new JsonObject();
                }

                // Same branch-dependent choice of settings page as in LoadMenu.
                string adminpage = "SettingAdmin/Settings.html";
                int nUserId = LoginChecker.GetUserID();
                int bid = CacheManager.GetCache_UserInfo(nUserId).BranchGroupID;
                if (bid > 0)
                {
                    adminpage = "SettingAdmin/branch_settings.html";
                }

                dictChildren = new JsonObject();
                dictChildren.setAttribute("id", 17);
                dictChildren.setAttribute("pid", 1);
                dictChildren.setAttribute("title", ("系统设置"));
                dictChildren.setAttribute("router", (adminpage));
                dictChildren.setAttribute("alias", "nature:settings");
                dictChildren.setAttribute("type", 0);
                dictChildren.setAttribute("condition", "settings");
                dictChildren.setAttribute("target", "_self");//_blank,_self
                children.Add(dictChildren);

                // Extensions are always listed for Admins here; LoadModules additionally requires
                // study mode.
                dictChildren = new JsonObject();
                dictChildren.setAttribute("id", 18);
                dictChildren.setAttribute("pid", 1);
                dictChildren.setAttribute("title", ("扩展功能"));
                dictChildren.setAttribute("router", "plugin/plugin.aspx");
                dictChildren.setAttribute("alias", "nature:plugin");
                dictChildren.setAttribute("type", 0);
                dictChildren.setAttribute("condition", "plugin");
                dictChildren.setAttribute("target", "_blank");
                children.Add(dictChildren);
            }
            // Since features or course settings may be the only children, non-admins can still get
            // a settings group.
            if (children.Count > 0)
            {
                dictParent.setAttribute("children", children.ToArray());
                menus_datas.Add(dictParent);
            }

            #endregion
        }
        #endregion

        //用户管理
        #region//用户管理
        JsonObject userChildren = new JsonObject();
        JsonObject userParent = new JsonObject();
        children = new List<JsonObject>();
        // Role management again depends on right item 4.
        if (Right.GetRightItem(uid, 4))
        {
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 21);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", GetLangString("rolemanagement"));
            userChildren.setAttribute("router", "#showgrid:rolemanagement");
            userChildren.setAttribute("alias", "nature:rolemanagement");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "rolemanagement");
            children.Add(userChildren);
        }
        if (Right.GetRightItem(uid, 1))
        {
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 22);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", GetLangString("usergroupmanagement"));
            userChildren.setAttribute("router", "#showgrid:usergroupmanagement");
            userChildren.setAttribute("alias", "nature:usergroupmanagement");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "usergroupmanagement");
            children.Add(userChildren);
        }

        // WELSAVANPlugin replaces the localized user-management label with a fixed Chinese title.
        if (Right.GetRightItem(uid, 2) || Right.GetRightItem(uid, 3))
        {
            var user_manager_title = GetLangString("usermanagement");
            if ("WELSAVANPlugin".Equals(plugin))
            {
                user_manager_title = "用户管理";
            }

            userChildren = new JsonObject();
            userChildren.setAttribute("id", 23);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", ("<span style='color:#187508;'>" + user_manager_title + " </span>"));
            userChildren.setAttribute("router", "#showgrid:usermanagement");
            userChildren.setAttribute("alias", "nature:usermanagement");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "usermanagement");
            children.Add(userChildren);
        }

        // The login log is granted by the Admin role or right 1; LoadModules grants it only
        // through right 1.
        if (userroles.Contains((int)ROLEINFO.ROLE.Admin) || Right.GetRightItem(uid, 1))
        {
            userChildren = new JsonObject();
            userChildren.setAttribute("id", 24);
            userChildren.setAttribute("pid", 2);
            userChildren.setAttribute("title", GetLangString("userlog"));
            userChildren.setAttribute("router", "#showgrid:userlog");
            userChildren.setAttribute("alias", "nature:userlog");
            userChildren.setAttribute("type", 999);
            userChildren.setAttribute("condition", "userlog");
            children.Add(userChildren);
        }

        if (children.Count > 0)
        {
            userParent = new JsonObject();
            userParent.setAttribute("id", 2);
            userParent.setAttribute("pid", 0);
            userParent.setAttribute("title", GetLangString("user"));
            userParent.setAttribute("router", "#");
            userParent.setAttribute("alias", "#");
            userParent.setAttribute("type", 0);
            userParent.setAttribute("condition", "");
            userParent.setAttribute("icons", "layui-icon-user");
            userParent.setAttribute("children", children.ToArray());
            menus_datas.Add(userParent);
        }
        #endregion

        //试卷管理
        #region//试卷管理
        JsonObject testChildren = new JsonObject();
        JsonObject testParent = new JsonObject();
        children = new List<JsonObject>();
        // No business_auth gate here, so an Admin with business rights disabled still sees paper
        // entries.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
        {
            testChildren = new JsonObject();
            testChildren.setAttribute("id", 31);
            testChildren.setAttribute("pid", 3);
            testChildren.setAttribute("title", ("<span style='color:#187508;'>" + GetLangString("intelligent") + "</span>"));
            testChildren.setAttribute("router", ("#showwin:testgen"));
            testChildren.setAttribute("alias", "nature:testgen");
            testChildren.setAttribute("type", 1000);
            testChildren.setAttribute("condition", "");
            children.Add(testChildren);
        }

        // Same four-right condition for paper management 32 as LoadModules.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE) || Right.GetRightItem(uid, 62) || Right.GetRightItem(uid, (int)RIGHTITEM.PAPERIMPORT) || Right.GetRightItem(uid, 64))
        {
            testChildren = new JsonObject();
            testChildren.setAttribute("id", 32);
            testChildren.setAttribute("pid", 3);
            testChildren.setAttribute("title", (GetLangString("papermanagement")));
            testChildren.setAttribute("router", ("#showwin:papermanagement"));
            testChildren.setAttribute("alias", "nature:papermanagement");
            testChildren.setAttribute("type", 999);
            testChildren.setAttribute("condition", "papermanagement");
            children.Add(testChildren);
        }

        // Paper analysis depends on ProblemAdmin and right 64, without the study-mode test.
        if (module_ProblemAdmin)
        {
            if (Right.GetRightItem(uid, 64))
            {
                testChildren = new JsonObject();
                testChildren.setAttribute("id", 55);
                testChildren.setAttribute("pid", 3);
                testChildren.setAttribute("title", GetLangString("analysispaper"));
                testChildren.setAttribute("router", ("#showwin:analysispaper"));
                testChildren.setAttribute("alias", "");
                testChildren.setAttribute("type", 1000);
                testChildren.setAttribute("condition", "");
                children.Add(testChildren);
            }
        }

        // The paper group is added only when one of 31, 32 or 55 exists.
        if (children.Count > 0)
        {
            testParent = new JsonObject();
            testParent.setAttribute("id", 3);
            testParent.setAttribute("pid", 0);
            testParent.setAttribute("title", GetLangString("testpaper"));
            testParent.setAttribute("router", "#");
            testParent.setAttribute("alias", "#");
            testParent.setAttribute("type", 0);
            testParent.setAttribute("condition", "");
            testParent.setAttribute("icons", "layui-icon-list");
            testParent.setAttribute("children", children.ToArray());
            menus_datas.Add(testParent);
        }

        #endregion


        //题库管理
        #region//题库管理
        JsonObject problemChildren = new JsonObject();
        JsonObject problemParent = new JsonObject();
        children = new List<JsonObject>();
        // Search 41 and statistics 42 here need only their right items.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH))
        {
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 41);
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("title", GetLangString("questionretrieval"));
            problemChildren.setAttribute("router", ("#nature.showwin:questionretrieval"));
            problemChildren.setAttribute("type", 1000);
            children.Add(problemChildren);
        }
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
        {
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 42);
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("title", GetLangString("teststatistics"));
            problemChildren.setAttribute("router", ("#nature.showwin:teststatistics"));
            problemChildren.setAttribute("type", 1000);
            children.Add(problemChildren);
        }

        // Item-bank management 43 accepts any one of the five problem rights.
        if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_EXPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
        {
            problemChildren = new JsonObject();
            problemChildren.setAttribute("id", 43);
            problemChildren.setAttribute("title", ("<span style='color:#187508;'>" + GetLangString("questionsmanagement") + "</span>"));
            problemChildren.setAttribute("pid", 4);
            problemChildren.setAttribute("router", ("#nature.showgrid:questionsmanagement"));
            problemChildren.setAttribute("type", 999);
            children.Add(problemChildren);
        }
        // File conversion 44 depends on module_ProblemAdmin and the import right.
        if (module_ProblemAdmin)
        {
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
            {
                problemChildren = new JsonObject();
                problemChildren.setAttribute("id", 44);
                problemChildren.setAttribute("title", GetLangString("texttransfer"));
                problemChildren.setAttribute("pid", 4);
                problemChildren.setAttribute("router", ("#nature.showgwin:texttransfer"));
                problemChildren.setAttribute("type", 1000);
                children.Add(problemChildren);
            }
        }

        if (children.Count > 0)
        {
            problemParent = new JsonObject();
            problemParent.setAttribute("id", 4);
            problemParent.setAttribute("title", GetLangString("testquestions"));
            problemParent.setAttribute("pid", 0);
            problemParent.setAttribute("router", "#");
            problemParent.setAttribute("alias", "#");
            problemParent.setAttribute("type", 0);
            problemParent.setAttribute("condition", "");
            problemParent.setAttribute("icons", "layui-icon-template-1");
            problemParent.setAttribute("children", children.ToArray());
            menus_datas.Add(problemParent);
        }
        #endregion

        //考试管理
        #region//考试管理
        JsonObject testOlChildren = new JsonObject();
        JsonObject testOlParent = new JsonObject();
        children = new List<JsonObject>();
        // Exam group children here are granted by rights alone.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 51);
            testOlChildren.setAttribute("title", ("<span style='color:#187508;'>" + GetLangString("examinationarrangement") + "</span>"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showgrid:examadmin"));
            testOlChildren.setAttribute("type", 999);
            children.Add(testOlChildren);
        }
        if (Right.GetRightItem(uid, 73))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 52);
            testOlChildren.setAttribute("title", GetLangString("testmonitoring"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showwin:monitor"));
            testOlChildren.setAttribute("type", 1000);
            children.Add(testOlChildren);
        }
        if (Right.GetRightItem(uid, 74))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 54);
            testOlChildren.setAttribute("title", GetLangString("correctingpapers"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showwin:markpaper"));
            testOlChildren.setAttribute("type", 1000);
            children.Add(testOlChildren);
        }

        // Score management 56 here needs right 77; course-score query 203 does not grant it,
        // unlike LoadModules.
        if (Right.GetRightItem(uid, 77))
        {
            testOlChildren = new JsonObject();
            testOlChildren.setAttribute("id", 56);
            testOlChildren.setAttribute("title", GetLangString("performancemanagement"));
            testOlChildren.setAttribute("pid", 5);
            testOlChildren.setAttribute("router", ("#nature.showwin:queryscore"));
            testOlChildren.setAttribute("type", 1000);
            children.Add(testOlChildren);
        }

        if (children.Count > 0)
        {
            testOlParent = new JsonObject();
            testOlParent.setAttribute("id", 5);
            testOlParent.setAttribute("title", "考试");
            testOlParent.setAttribute("pid", 0);
            testOlParent.setAttribute("router", "#");
            testOlParent.setAttribute("alias", "#");
            testOlParent.setAttribute("type", 0);
            testOlParent.setAttribute("condition", "");
            testOlParent.setAttribute("icons", "layui-icon-survey");
            testOlParent.setAttribute("children", children.ToArray());
            menus_datas.Add(testOlParent);
        }
        #endregion

        //成绩管理
        #region//学期管理
        JsonObject XQChildren = new JsonObject();
        JsonObject XQParent = new JsonObject();
        children = new List<JsonObject>();

        // The score group exists only under "Nature.Plugin.VALLALIXPlugin". module_ScoreAdmin is
        // not consulted, and 142 is titled 成绩 rather than 课程成绩.
        if ("Nature.Plugin.VALLALIXPlugin".Equals(plugin))
        {
            var RIGHT_COURSE_SCORE = 201;//课程成绩权限
            var RIGHT_COURSE_SCORE_QUERY = 203;//课程成绩查询
            var RIGHT_COURSE_SCORE_CONFIG = 204;//课程成绩配置
            // 142 needs right 201 or 204; 141 additionally needs the Admin role.
            if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
            {
                if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
                {
                    XQChildren = new JsonObject();
                    XQChildren.setAttribute("id", 141);
                    XQChildren.setAttribute("title", "学期管理");
                    XQChildren.setAttribute("pid", 140);
                    XQChildren.setAttribute("router", ("#nature.showgrid:semester"));
                    XQChildren.setAttribute("type", 999);
                    children.Add(XQChildren);
                }

                XQChildren = new JsonObject();
                XQChildren.setAttribute("id", 142);
                XQChildren.setAttribute("title", "成绩");
                XQChildren.setAttribute("pid", 140);
                XQChildren.setAttribute("router", ("#nature.showgrid:coursescoreadmin"));
                XQChildren.setAttribute("type", 999);
                children.Add(XQChildren);
            }

            // Query 143 uses type 1000 here instead of 999.
            if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE_QUERY) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
            {
                XQChildren = new JsonObject();
                XQChildren.setAttribute("id", 143);
                XQChildren.setAttribute("title", "成绩查询");
                XQChildren.setAttribute("pid", 140);
                XQChildren.setAttribute("router", ("#nature.showwin:querycoursescore"));
                XQChildren.setAttribute("type", 1000);
                children.Add(XQChildren);
            }

            if (children.Count > 0)
            {
                XQParent = new JsonObject();
                XQParent.setAttribute("id", 140);
                XQParent.setAttribute("title", "成绩");
                XQParent.setAttribute("pid", 0);
                XQParent.setAttribute("router", "#");
                XQParent.setAttribute("type", 0);
                XQParent.setAttribute("condition", "");
                XQParent.setAttribute("icons", "layui-icon-survey");
                XQParent.setAttribute("children", children.ToArray());
                menus_datas.Add(XQParent);
            }
        }
        #endregion

        #region//作业管理
        JsonObject studyChildren = new JsonObject();
        JsonObject studyParent = new JsonObject();
        children = new List<JsonObject>();
        // Homework rights are checked inline, with no study-mode condition.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.WORK_ARRANGE))
        {
            studyChildren = new JsonObject();
            studyChildren.setAttribute("id", 81);
            studyChildren.setAttribute("title", GetLangString("jobarrangement"));
            studyChildren.setAttribute("pid", 8);
            studyChildren.setAttribute("router", ("#nature.showwin:jobarrangement"));
            studyChildren.setAttribute("type", 999);
            children.Add(studyChildren);
        }
        if (Right.GetRightItem(uid, 112))
        {
            studyChildren = new JsonObject();
            studyChildren.setAttribute("id", 82);
            studyChildren.setAttribute("title", GetLangString("homeworkcorrecting"));
            studyChildren.setAttribute("pid", 8);
            studyChildren.setAttribute("router", ("#nature.showwin:homeworkcorrecting"));
            studyChildren.setAttribute("type", 1000);
            children.Add(studyChildren);
        }
        if (Right.GetRightItem(uid, 113))
        {
            studyChildren = new JsonObject();
            studyChildren.setAttribute("id", 83);
            studyChildren.setAttribute("title", GetLangString("performancemanagement"));
            studyChildren.setAttribute("pid", 8);
            studyChildren.setAttribute("router", ("#nature.showwgrid:homeworkscore"));
            studyChildren.setAttribute("type", 1000);
            children.Add(studyChildren);
        }
        if (children.Count > 0)
        {
            studyParent = new JsonObject();
            studyParent.setAttribute("id", 8);
            studyParent.setAttribute("pid", 0);
            studyParent.setAttribute("title", GetLangString("homework"));
            studyParent.setAttribute("router", "#");
            studyParent.setAttribute("type", 0);
            studyParent.setAttribute("condition", "");
            studyParent.setAttribute("icons", "layui-icon-home");
            studyParent.setAttribute("children", children.ToArray());
            menus_datas.Add(studyParent);
        }
        #endregion

        //学习管理
        #region//学习管理
        if (module_Study || module_Practice)
        {
            // Practice statistics 62 use right 120 and exercise records 63 use right 81 here,
            // whereas LoadModules grants both through right 83.
            JsonObject learnChildren = new JsonObject();
            JsonObject learnParent = new JsonObject();
            children = new List<JsonObject>();
            if (Right.GetRightItem(uid, 126) || Right.GetRightItem(uid, 81))
            {
                learnChildren = new JsonObject();
                learnChildren.setAttribute("id", 61);
                learnChildren.setAttribute("title", GetLangString("curriculumpracticesetting"));
                learnChildren.setAttribute("pid", 10);
                learnChildren.setAttribute("router", ("#nature.showgrid:curriculumpracticesetting"));
                learnChildren.setAttribute("type", 999);
                children.Add(learnChildren);
            }

            // Courseware entries need module_Study even when only module_Practice opened this
            // block.
            if (module_Study)
            {
                if (Right.GetRightItem(uid, 122))
                {
                    learnChildren = new JsonObject();
                    learnChildren.setAttribute("id", 102);
                    learnChildren.setAttribute("title", GetLangString("coursewaremanagement"));
                    learnChildren.setAttribute("pid", 10);
                    learnChildren.setAttribute("router", ("#nature.showgrid:coursewaremanagement"));
                    learnChildren.setAttribute("type", 999);
                    children.Add(learnChildren);
                }
                if (Right.GetRightItem(uid, 124))
                {
                    learnChildren = new JsonObject();
                    learnChildren.setAttribute("id", 104);
                    learnChildren.setAttribute("title", GetLangString("coursewarebrowsingstatistics"));
                    learnChildren.setAttribute("pid", 10);
                    learnChildren.setAttribute("router", ("#nature.showgrid:coursewarebrowsingstatistics"));
                    learnChildren.setAttribute("type", 999);
                    children.Add(learnChildren);
                }
            }

            if (Right.GetRightItem(uid, 120))
            {
                learnChildren = new JsonObject();
                learnChildren.setAttribute("id", 62);
                learnChildren.setAttribute("title", GetLangString("practicestatistics"));
                learnChildren.setAttribute("pid", 10);
                learnChildren.setAttribute("router", ("#nature.showgrid:practicestatistics"));
                learnChildren.setAttribute("type", 999);
                children.Add(learnChildren);
            }
            if (Right.GetRightItem(uid, 81))
            {
                learnChildren = new JsonObject();
                learnChildren.setAttribute("id", 63);
                learnChildren.setAttribute("title", GetLangString("exerciserecord"));
                learnChildren.setAttribute("pid", 10);
                learnChildren.setAttribute("router", ("#nature.showgrid:exerciserecord"));
                learnChildren.setAttribute("type", 999);
                children.Add(learnChildren);
            }

            if (module_APP)
            {
                // Check-in 107 is tied to right 76 here, versus right 80 in LoadModules.
                if (Right.GetRightItem(uid, 76))
                {
                    learnChildren = new JsonObject();
                    learnChildren.setAttribute("id", 107);
                    learnChildren.setAttribute("title", ("学习签到"));
                    learnChildren.setAttribute("pid", 10);
                    learnChildren.setAttribute("router", ("#nature.showgrid:studyconfirm"));
                    learnChildren.setAttribute("type", 999);
                    learnChildren.setAttribute("iconCls", "userAdminIcon");
                    learnChildren.setAttribute("leaf", true);
                    children.Add(learnChildren);
                }
            }
            if (children.Count > 0)
            {
                learnParent = new JsonObject();
                learnParent.setAttribute("id", 10);
                learnParent.setAttribute("title", GetLangString("learnging"));
                learnParent.setAttribute("children", children.ToArray());
                learnParent.setAttribute("pid", 0);
                learnParent.setAttribute("router", "#");
                learnParent.setAttribute("type", 0);
                learnParent.setAttribute("icons", "layui-icon-read");
                menus_datas.Add(learnParent);
            }

            #region//培训管理
            // Training is nested inside the learning condition and tied to module_APP. Right 76
            // brings all three entries 111–113 at once, rather than one right per entry.
            if (module_APP)
            {
                // A fresh list, so the learning children just attached to group 10 are not
                // repeated under training.
                children = new List<JsonObject>();
                if (Right.GetRightItem(uid, 76))
                {
                    learnChildren = new JsonObject();
                    learnChildren.setAttribute("id", 111);
                    learnChildren.setAttribute("pid", 11);
                    learnChildren.setAttribute("title", "培训设置");
                    learnChildren.setAttribute("router", "TrainingAdmin/TrainingCategory.html?v202312");
                    learnChildren.setAttribute("alias", "nature:xxz_category");
                    learnChildren.setAttribute("type", 0);
                    learnChildren.setAttribute("condition", "xxz_category");
                    learnChildren.setAttribute("target", "_self");//_blank,_self
                    children.Add(learnChildren);

                    learnChildren = new JsonObject();
                    learnChildren.setAttribute("id", 112);
                    learnChildren.setAttribute("pid", 11);
                    learnChildren.setAttribute("title", "打卡记录");
                    learnChildren.setAttribute("router", "TrainingAdmin/AttendanceRecord.html?v2023");
                    learnChildren.setAttribute("alias", "nature:xxz_record");
                    learnChildren.setAttribute("type", 0);
                    learnChildren.setAttribute("condition", "xxz_record");
                    learnChildren.setAttribute("target", "_self");//_blank,_self
                    children.Add(learnChildren);

                    learnChildren = new JsonObject();
                    learnChildren.setAttribute("id", 113);
                    learnChildren.setAttribute("pid", 11);
                    learnChildren.setAttribute("title", "考勤统计");
                    learnChildren.setAttribute("router", "TrainingAdmin/AttendanceTable.html?v2023");
                    learnChildren.setAttribute("alias", "nature:xxz_stat");
                    learnChildren.setAttribute("type", 0);
                    learnChildren.setAttribute("condition", "xxz_stat");
                    learnChildren.setAttribute("target", "_self");//_blank,_self
                    children.Add(learnChildren);
                }
                if (children.Count > 0)
                {
                    learnParent = new JsonObject();
                    learnParent.setAttribute("id", 11);
                    learnParent.setAttribute("title", "培训管理");
                    learnParent.setAttribute("children", children.ToArray());
                    learnParent.setAttribute("pid", 0);
                    learnParent.setAttribute("router", "#");
                    learnParent.setAttribute("type", 0);
                    learnParent.setAttribute("icons", "layui-icon-read");
                    menus_datas.Add(learnParent);
                }
            }
            #endregion
        }
        #endregion


        #region//问卷管理
        // The questionnaire group needs the module switch plus right 131, whereas LoadModules
        // needs no right for it.
        if (module_Questionnaire)
        {
            JsonObject questionChildren = new JsonObject();
            JsonObject questionaireParent = new JsonObject();
            children = new List<JsonObject>();
            if (Right.GetRightItem(uid, 131))
            {
                questionChildren = new JsonObject();
                questionChildren.setAttribute("id", 121);
                questionChildren.setAttribute("title", GetLangString("questionnaireinvestigation"));
                questionChildren.setAttribute("pid", 120);
                questionChildren.setAttribute("router", ("#nature.showgrid:questionnaireinvestigation"));
                questionChildren.setAttribute("type", 999);
                children.Add(questionChildren);
            }

            if (children.Count > 0)
            {
                questionaireParent = new JsonObject();
                questionaireParent.setAttribute("id", 120);
                // A fixed Chinese title is used here instead of the questionnairemanagement
                // language key.
                questionaireParent.setAttribute("title", "问卷/投票");
                questionaireParent.setAttribute("children", children.ToArray());
                questionaireParent.setAttribute("pid", 0);
                questionaireParent.setAttribute("router", "#");
                questionaireParent.setAttribute("type", 0);
                menus_datas.Add(questionaireParent);
            }
        }
        #endregion

        #region//切换界面
        // The legacy-UI link is appended unconditionally, with no UI_ShowExtUI or study-mode
        // check.
        JsonObject result = new JsonObject();
        result.setAttribute("id", 9000);
        result.setAttribute("title", ("回到旧版界面"));
        result.setAttribute("pid", 0);
        result.setAttribute("router", "default.aspx?ui=ext");
        result.setAttribute("target", "_top");
        result.setAttribute("icons", "layui-icon-return");
        result.setAttribute("type", 0);
        menus_datas.Add(result);
        #endregion

        //绑定变量
        jo_result.setAttribute("_admin_auth_menus_", (menus_datas.ToArray()));

        Response.Write(jo_result.ToString());
    }

    /// <summary>
    /// Builds the desktop for mirror mode: one r_2 group with arrangement 51 and monitoring 52,
    /// each added only with its right item. The group is returned even when it has no children, so
    /// the client always receives exactly one entry.
    /// </summary>
    List<JsonObject> GetDesktopJson_Mirror()
    {
        // Uses the SessionList key constant, like Page_Load's login check.
        int uid = Convert.ToInt32(Session[SessionList.LoginUserID]);


        #region//考试练习
        JsonObject jo = null;
        var desktopjo = new List<JsonObject>();
        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            // Desktop entries carry an imgUrl image name in addition to iconCls.
            jo = new JsonObject(); jo.setAttribute("id", "51"); jo.setAttribute("text", GetLangString("examinationarrangement")); jo.setAttribute("iconCls", "testOnlineConfigIcon"); jo.setAttribute("imgUrl", "OnlineTest.gif"); desktopjo.Add(jo);
        }

        if (Right.GetRightItem(uid, 73))
        {
            jo = new JsonObject(); jo.setAttribute("id", "52"); jo.setAttribute("text", GetLangString("testmonitoring")); jo.setAttribute("iconCls", "testOnlineAdminIcon"); jo.setAttribute("imgUrl", "OnlineTestMonitor.gif"); desktopjo.Add(jo);
        }

        var parentjo = new JsonObject();
        parentjo.setAttribute("id", "r_2");
        parentjo.setAttribute("text", GetLangString("Onlineexamination"));
        parentjo.setAttribute("children", desktopjo.ToArray());
        var menuList = new List<JsonObject>();
        menuList.Add(parentjo);

        // The list always holds a single parent node.
        return menuList;
        #endregion
    }

    /// <summary>
    /// Writes the icon tree using the same precedence as deskNavigator (mirror, then medical), but
    /// with no plugin branch before the default GetRightJson.
    /// </summary>
    void GetTreeNatigators()
    {
        // 树状结构json格式
        string result = string.Empty;
        var plugnName = ConfigurationManager.AppSettings["Plugin"];
        if ("mirror".Equals(ServerMode))
        {
            result = JsonUtil.JsonObjectArrayToString(this.GetRightJson_Mirror());
        }
        else if ("medical".Equals(ui_type))
        {
            result = JsonUtil.JsonObjectArrayToString(this.GetRightJson_medical());
        }
        else
        {
            result = JsonUtil.JsonObjectArrayToString(this.GetRightJson());
        }
        
        // The output is a bare JSON array of top-level tree nodes.
        Response.Write(result);
    }
    /// <summary>
    /// Returns the menu label for strName in the session language. It falls back to the "cn" text
    /// when that language is missing for the key, and to strName itself when the key is unknown.
    /// </summary>
    public string GetLangString(string strName)
    {
        string lang = "cn";
        string result = string.Empty;
        // Without a language in session, "cn" is used, so a null stored by ChangeLanguage also
        // leads to Chinese labels.
        if (Session["language"] != null)
        {
            lang = Session["language"].ToString();
        }
        JsonObject langJsonObj;
        // The parsed Lang.json is cached in Application state and shared by all sessions. Edits to
        // the file are not seen until Application["LanguageJson"] is cleared or the application
        // restarts.
        if (Application["LanguageJson"] != null)
        {
            langJsonObj = (JsonObject)Application["LanguageJson"];
        }
        else
        {
            // The file is opened from the site root and read as UTF-8. If it is missing, the
            // exception propagates to Page_Load's catch and the whole request fails.
            StreamReader sr = new StreamReader(
                                    File.OpenRead(Path.Combine(Server.MapPath("~/"), "Lang.json")),
                                    System.Text.Encoding.UTF8
                                );
            try
            {
                string langJsonText = sr.ReadToEnd();
                langJsonObj = (JsonObject)JsonTextParser.ParseText(langJsonText);
                // Caching happens only after a successful parse, so a failed parse is retried on
                // the next call.
                Application["LanguageJson"] = langJsonObj;
            }
            finally
            {
                // The reader is disposed in finally even when parsing throws.
                if (sr != null) sr.Dispose();
            };
        }

        // Lang.json is expected to hold a top-level "menu" object keyed by label name.
        JsonObject langMenuJsonObj = (JsonObject)langJsonObj.getAttribute("menu");
        if (langMenuJsonObj.ContainsKey(strName))
        {

            JsonObject langitemObj = (JsonObject)langMenuJsonObj.getAttribute(strName);
            // If the session language has no entry for this key, the cn text is returned. For
            // example, with language "en" and {"setup":{"cn":"设置"}}, the result is 设置.
            if (langitemObj.ContainsKey(lang))
            {
                return langitemObj.getAttribute(lang).ToString();
            }
            else
            {
                return langitemObj.getAttribute("cn").ToString();
            }
        }
        else
        {
            // Unknown keys come back unchanged, so a missing translation shows the raw key, such
            // as "learnging", as the label.
            return strName;
        }
    }
    /// <summary>
    /// Builds the default icon tree. Top-level nodes have a string id, text, iconCls, expanded and
    /// children; leaves have leaf true and sometimes an href. The settings group needs a role id of
    /// 0 or more, and user management is always evaluated. Everything from papers onward, including
    /// the new-UI switch, lies inside business_auth.
    /// </summary>
    List<JsonObject> GetRightJson()
    {
        //用户编号
        int uid = Convert.ToInt32(Session["LoginUserID"]);
        // PluginName from configuration controls several plugin-specific branches in this method.
        string plugin = Nature.BLL.ConfigManager.GetConfig("PluginName");

        // Top-level groups in display order.
        var parentjos = new List<JsonObject>();

        //用户拥有的功能
        #region//设置
        var optionjo = new List<JsonObject>();
        var systemjo = new JsonObject();
        List<int> userroles = USERROLEManager.GetRoles(uid);
        bool hasRole = false;
        foreach (var r in userroles)
        {
            if (r >= 0)
            {
                hasRole = true;
                break;
            }
        }

        // Same Admin and business_auth rule as LoadModules and GetDesktopJson.
        bool isSupperAdmin = userroles.Contains((int)ROLEINFO.ROLE.Admin);//超级管理员
        bool SystemAdmin_NoBusinessAuth = ConfigManager.GetBoolean("IsSystemAdmin_NoBusinessAuth", false);//是否设置系统管理员不赋予业务权限

        bool business_auth = true;//业务权限
        if (isSupperAdmin && SystemAdmin_NoBusinessAuth)
        {
            business_auth = false;
        }

        // Without any role id of 0 or more, the settings group is skipped entirely, whatever right
        // items the user holds.
        if (hasRole)
        {
            systemjo = new JsonObject()
            {
                { "id", "1" },
                { "text", GetLangString("setup")},
                { "iconCls", "basicSettingIcon" },
                { "expanded", true }
            };

            // Features 11 and course settings 12 can appear for non-admins who hold the matching
            // rights.
            if (Right.GetRightItem(uid, 12))
            {
                optionjo.Add(new JsonObject()
            {
                { "id", "11" },
               { "text",GetLangString("features") },
                { "iconCls", "featureIcon" },
                { "leaf", true }

            });
            }


            if (Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserEditDelete) || Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserAuthen) || Right.GetRightItem(uid, (int)RIGHTGROUP.AdminCourseFeature))
            {
                optionjo.Add(new JsonObject()
            {
                { "id", "12" },
               { "text",GetLangString("courseset") },
                { "iconCls", "subjectCourseIcon" },
                { "leaf", true }
            });
            }

            // Admins additionally get backup 13, audit 14, student-platform settings 15, system
            // settings 17, extensions 18, and conditionally 19 and 16.
            if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                optionjo.Add(new JsonObject()
            {
                { "id", "13" },
              { "text",GetLangString("backupdatabase") },
                { "iconCls", "backUpDataBaseIcon" },
                { "leaf", true }

            });

                optionjo.Add(new JsonObject(){
                {"id", "14" },
                {"text",GetLangString("auditsettings")},
                {"iconCls","studentCenterSettingIcon"},
                {"leaf", true }
            });
                optionjo.Add(new JsonObject(){
                {"id", "15" },
                {"text",GetLangString("studentplatformsettings")},
                {"iconCls","studentCenterSettingIcon"},
                {"leaf", true }
            });

                // Branch permission control 19 is added only under ValleVelPlugin.
                if ("Nature.Plugin.ValleVelPlugin".Equals(plugin))
                {
                    optionjo.Add(new JsonObject(){
                    {"id", "19" },
                    {"text","分支机构权限控制"},
                    {"iconCls","studentCenterSettingIcon"},
                    {"leaf", true }
                });
                }
                // Exam-server settings 16 are added for Admins when MultiServer is on.
                if (module_MultiServer)
                {
                    optionjo.Add(new JsonObject()
                {
                    { "id", "16" },
                   { "text",GetLangString("examinationserversettings") },
                    { "iconCls", "studentCenterSettingIcon" },
                    { "leaf", true }

                });
                }

                // The settings href follows branch membership: branch users get
                // branch_settings.html.
                string adminpage = "SettingAdmin/Settings.html";
                int bid = CacheManager.GetCache_UserInfo(uid).BranchGroupID;
                if (bid > 0)
                {
                    adminpage = "SettingAdmin/branch_settings.html";
                }
                optionjo.Add(new JsonObject()
            {
                { "id", "17" },
                { "text", "系统设置"},
                { "iconCls", "basicSettingIcon" },
                { "href", (adminpage) },
                { "leaf", true }

            });

                // Under PRIVERIXPlugin, the extension link is the PluginPage app setting plus
                // "?uid=" and the user id; PluginPage "x.aspx" with uid 7 gives "x.aspx?uid=7". If
                // PluginPage is unset, the null concatenates as empty and yields "?uid=7".
                if ("Nature.Plugin.PRIVERIXPlugin".Equals(plugin))
                {
                    string pluginpage = System.Configuration.ConfigurationManager.AppSettings["PluginPage"];
                    optionjo.Add(new JsonObject()
                {
                    { "id", "18" },
                   { "text", ("扩展功能") },
                    { "iconCls", "basicSettingIcon" },
                    { "href", (pluginpage + "?uid=" + uid) },
                    { "leaf", true }
                });

                }
                else
                {
                    // Every other plugin links extensions to plugin/index.html.
                    optionjo.Add(new JsonObject()
                {
                    { "id", "18" },
                   { "text", ("扩展功能") },
                    { "iconCls", "basicSettingIcon" },
                    { "href", ("plugin/index.html") },
                    { "leaf", true }
                });
                }
            }

            // The settings group is attached only when it has children.
            if (optionjo.Count > 0)
            {
                systemjo.setAttribute("children", optionjo.ToArray());
                parentjos.Add(systemjo);
            }
        }

        #endregion

        //用户管理
        #region//用户管理
        var usermanagejo = new List<JsonObject>();
        // User management is evaluated for every user, even those without a role, so rights alone
        // can produce this group.
        if (Right.GetRightItem(uid, 4))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "21" },
            {"text",GetLangString("rolemanagement")},
            {"iconCls","roleAdminIcon"},

            {"leaf", true }
        });
        }
        if (Right.GetRightItem(uid, 1))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "22" },
            {"text",GetLangString("usergroupmanagement")},
            {"iconCls","userGroupIcon"},
            {"leaf", true }
        });
        }

        if (Right.GetRightItem(uid, 2) || Right.GetRightItem(uid, 3))
        {
            var user_manager_title = GetLangString("usermanagement");
            // WELSAVANPlugin relabels user management as 学员管理 here, while LoadMenu_NewUI uses 用户管理
            // for the same plugin.
            if ("WELSAVANPlugin".Equals(plugin))
            {
                user_manager_title = "学员管理";
            }

            usermanagejo.Add(new JsonObject()
        {
            {"id", "23" },
            {"text","<span style='color:#187508;'>"+user_manager_title+" </span>" },
            {"iconCls","userAdminIcon"},

            {"leaf", true }
        });
        }


        // The login log is granted by the Admin role or right 1.
        if (userroles.Contains((int)ROLEINFO.ROLE.Admin) || Right.GetRightItem(uid, 1))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "24" },
            {"text",GetLangString("userlog") },
            {"iconCls","userAdminIcon" },
            {"leaf", true }
        });
        }


        if (usermanagejo.Count > 0)
        {
            var userjo = new JsonObject()
        {
            {"id", "2" },
            {"text",GetLangString("user") },
            {"iconCls","permissionIcon" },
            {"expanded", true },
            {"children", usermanagejo.ToArray() }
        };
            parentjos.Add(userjo);

        }
        #endregion

        // An Admin with IsSystemAdmin_NoBusinessAuth gets only the settings and user groups; every
        // later group is skipped.
        if (business_auth)
        {
            //试卷管理
            #region//试卷管理
            var papertj = new List<JsonObject>();
            // The smart paper generation entry needs the paper-creation right and is highlighted
            // with a green span.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
            {
                papertj.Add(new JsonObject()
            {
                {"id", "31" },
                {"text",("<span style='color:#187508;'>"+GetLangString("intelligent")+"</span>") },
                {"iconCls","testGenIcon" },
                {"leaf", true }
            });
            }

            var paperMenuTitle = "试卷管理";
            var templateMenuTitle = "组卷模板";

            if ("TALNOZAPlugin".Equals(plugin))
            {
                paperMenuTitle = "试卷管理";
                templateMenuTitle = "考试计划";
            }
            // Paper management 32 accepts any of the four paper rights.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE) || Right.GetRightItem(uid, 62) || Right.GetRightItem(uid, (int)RIGHTITEM.PAPERIMPORT) || Right.GetRightItem(uid, 64))
            {
                papertj.Add(new JsonObject()
            {
                {"id", "32" },
                {"text", paperMenuTitle },
                {"iconCls","paperAdminIcon" },
                {"leaf", true }
            });
            }

            // Under TALNOZAPlugin, 33 uses the same four-right condition as 32, not paper creation
            // alone as in LoadModules.
            if ("TALNOZAPlugin".Equals(plugin))
            {
                if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE) || Right.GetRightItem(uid, 62) || Right.GetRightItem(uid, (int)RIGHTITEM.PAPERIMPORT) || Right.GetRightItem(uid, 64))
                {
                    papertj.Add(new JsonObject()
                    {
                        {"id", "33" },
                        {"text", templateMenuTitle },
                        {"iconCls","paperAdminIcon" },
                        {"leaf", true }
                    });
                }
            }
            // Paper analysis links directly to an ASP page through href rather than being opened
            // by id.
            if (module_ProblemAdmin)
            {
                if (Right.GetRightItem(uid, 64))
                {
                    papertj.Add(new JsonObject()
                    {
                        {"id", "55" },
                        {"text",GetLangString("analysispaper") },
                        {"iconCls","PaperAnalyseIcon" },
                        {"href", ("asp/PaperAdmin.asp") },
                        {"leaf", true }
                    });
                }
            }

            // Paper group 3 is added only when it has children.
            if (papertj.Count > 0)
            {
                var paperjo = new JsonObject()
            {
                {"id","3" },
                {"text",GetLangString("testpaper") },
                {"iconCls","paperIcon" },
                {"expanded", true },
                {"children", papertj.ToArray() }
            };
                parentjos.Add(paperjo);

            }
            #endregion

            //题库管理
            #region//题库管理
            var questionjo = new List<JsonObject>();
            // Search 41 and statistics 42 each depend on a single right.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH))
            {
                questionjo.Add(new JsonObject()
            {
                {"id", "41" },
                {"text",GetLangString("questionretrieval") },
                {"iconCls","problemSearchIcon" },
                {"leaf", true }
            });
            }

            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
            {
                questionjo.Add(new JsonObject()
            {
                {"id", "42" },
                {"text",GetLangString("teststatistics") },
                {"iconCls","problemStatisticsIcon" },
                {"leaf", true }
            });
            }

            // Item-bank management 43 accepts any of five rights; its label uses the colour
            // #ffb800.
            if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_EXPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
            {
                questionjo.Add(new JsonObject()
            {
                {"id", "43" },
                {"text",("<span style='color:#ffb800;'>"+GetLangString("questionsmanagement")+"</span>") },
                {"iconCls","problemAdminIcon" },
                {"leaf", true }

            });
            }

            // File conversion needs the ProblemAdmin module in addition to the import right.
            if (module_ProblemAdmin)
            {
                if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
                {
                    questionjo.Add(new JsonObject()
                    {
                        {"id", "44" },
                        {"text",GetLangString("texttransfer") },
                        {"iconCls","textTransferLibIcon" },
                        {"leaf", true }
                    });
                }
            }

            if (questionjo.Count > 0)
            {
                var questionParentjo = new JsonObject()
            {
                {"id", "4" },
                {"text",GetLangString("testquestions") },
                {"iconCls","problemIcon" },
                {"expanded", true },
                {"children", questionjo.ToArray() }

            };
                parentjos.Add(questionParentjo);

            }

            #endregion

            //考试管理
            #region//考试管理
            var testOLjo = new List<JsonObject>();
            // Arrangement 51 and admission management 57 are both granted by TESTARRANGE_ADMIN, so
            // they always appear together.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
            {
                testOLjo.Add(new JsonObject()
            {
                {"id", "51" },
                {"text",("<span style='color:#187508;'>"+GetLangString("examinationarrangement")+"</span>") },
                {"iconCls","testOnlineConfigIcon" },
                {"leaf", true }

            });
            }
            if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
            {
                testOLjo.Add(new JsonObject()
            {
                {"id", "57" },
                {"text",GetLangString("admissionmanagement") },
                {"iconCls","scoreAdminIcon" },
                {"leaf", true }
            });
            }
            // Monitoring depends on right 73.
            if (Right.GetRightItem(uid, 73))
            {
                testOLjo.Add(new JsonObject()
            {
                {"id", "52" },
                {"text",GetLangString("testmonitoring") },
                {"iconCls","testOnlineAdminIcon" },
                {"leaf", true }

            });
            }
            if (Right.GetRightItem(uid, 74))
            {
                // The href ends with a fraction from a Random seeded with the current millisecond
                // (0–999). The URL therefore usually differs between responses, but there are at
                // most 1000 distinct suffixes, and the same millisecond always gives the same
                // value.
                testOLjo.Add(new JsonObject()
            {
                {"id", "54" },
                {"text",GetLangString("correctingpapers") },
                {"iconCls","testOnlineCorrectIcon" },
                {"href", ("asp/NatureTest/score.asp?" + new Random(DateTime.Now.Millisecond).NextDouble()) },
                {"leaf", true }

            });
            }
            // Score management 56 depends on right 77 only.
            if (Right.GetRightItem(uid, 77))
            {
                testOLjo.Add(new JsonObject()
            {
                {"id", "56" },
                {"text",GetLangString("performancemanagement") },
                {"iconCls","scoreAdminIcon" },
                {"leaf", true }
            });
            }
            // Course evaluation settings 58 share right 74 with paper marking 54.
            if (Right.GetRightItem(uid, 74))
            {
                testOLjo.Add(new JsonObject()
            {
                {"id", "58" },
                {"text",GetLangString("courseevaluationset") },
                {"iconCls","scoreAdminIcon" },
                {"leaf", true }
            });
            }
            // Under VALLALIXPlugin this writes true into the instance field, so course-score items
            // appear whatever the configuration says. The field stays true for anything that reads
            // it later in this request.
            if ("Nature.Plugin.VALLALIXPlugin".Equals(plugin))
            {
                module_ScoreAdmin = true;
            }

            if (module_ScoreAdmin)//课程成绩管理
            {
                var RIGHT_COURSE_SCORE = 201;//课程成绩权限
                var RIGHT_COURSE_SCORE_QUERY = 203;//课程成绩查询
                var RIGHT_COURSE_SCORE_CONFIG = 204;//课程成绩配置
                // Semester 141 needs right 201 or 204 plus the Admin role; course score 142 needs
                // only 201 or 204.
                if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
                {
                    if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
                    {
                        testOLjo.Add(new JsonObject()
                    {
                        {"id", "141" },
                        {"text","学期管理"},
                        {"iconCls","scoreAdminIcon" },
                        {"leaf", true }
                    });
                    }
                    testOLjo.Add(new JsonObject()
                    {
                        {"id", "142" },
                        {"text","课程成绩"},
                        {"iconCls","scoreAdminIcon" },
                        {"leaf", true }
                    });
                }

                // Query 143 needs right 203 or 204.
                if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE_QUERY) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
                {
                    testOLjo.Add(new JsonObject()
                    {
                        {"id", "143" },
                        {"text","成绩查询"},
                        {"iconCls","scoreAdminIcon" },
                        {"leaf", true }
                    });
                }
            }
            // Course-score entries join the exam group 5 instead of forming a group of their own.
            if (testOLjo.Count > 0)
            {
                var paperjo = new JsonObject()
            {
                {"id","5" },
                {"text",GetLangString("examination") },
                {"iconCls","testOnlineIcon" },
                {"expanded", true },
                {"children", testOLjo.ToArray() }
            };
                parentjos.Add(paperjo);
            }
            #endregion

            var jo_learn = new List<JsonObject>();
            #region//作业管理
            var studytj = new List<JsonObject>();
            // The homework group 8 uses the same three rights as the other builders.
            if (Right.GetRightItem(uid, (int)RIGHTITEM.WORK_ARRANGE))
            {
                studytj.Add(new JsonObject()
            {
                {"id", "81" },
                {"text",GetLangString("jobarrangement") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
            }
            if (Right.GetRightItem(uid, 112))
            {
                studytj.Add(new JsonObject()
            {
                {"id", "82" },
                {"text",GetLangString("homeworkcorrecting") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
            }
            if (Right.GetRightItem(uid, 113))
            {
                studytj.Add(new JsonObject()
            {
                {"id", "83" },
                {"text",GetLangString("performancemanagement") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
            }
            if (studytj.Count > 0)
            {
                var studyjo = new JsonObject()
            {
                {"id","8" },
                {"text",GetLangString("homework") },
                {"iconCls","userAdminIcon" },
                {"expanded", true },
                {"children", studytj.ToArray() }
            };
                parentjos.Add(studyjo);

            }
            #endregion


            if (module_Bussiness)
            {
                // The points group needs the Bussiness module and the Admin role; each entry 91–95
                // then needs its own right, 151–155.
                if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
                {
                    #region//积分管理
                    var bussinejo = new List<JsonObject>();
                    if (Right.GetRightItem(uid, 151))
                    {
                        bussinejo.Add(new JsonObject()
                        {
                            {"id", "91" },
                            {"text",GetLangString("prepaidcardmanagement") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                    if (Right.GetRightItem(uid, 152))
                    {
                        bussinejo.Add(new JsonObject()
                        {
                            {"id", "92" },
                            {"text",GetLangString("integralconsumptionstatistics") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                    if (Right.GetRightItem(uid, 153))
                    {
                        bussinejo.Add(new JsonObject()
                        {
                            {"id", "93" },
                            {"text",GetLangString("rechargeconsumptionstatistics") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                    if (Right.GetRightItem(uid, 154))
                    {
                        bussinejo.Add(new JsonObject()
                        {
                            {"id", "94" },
                            {"text",GetLangString("accountbalance") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                    if (Right.GetRightItem(uid, 155))
                    {
                        bussinejo.Add(new JsonObject()
                        {
                            {"id", "95" },
                            {"text",GetLangString("integralamountsetting") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                    // Group 9 is added only when at least one points entry exists.
                    if (bussinejo.Count > 0)
                    {
                        var jointegrajo = new JsonObject()
                        {
                            {"id","9" },
                            {"text",GetLangString("integral") },
                            {"iconCls","userAdminIcon" },
                            {"expanded", true },
                            {"children", bussinejo.ToArray() }
                        };
                        parentjos.Add(jointegrajo);
                    }
                    #endregion
                }
            }

            //学习管理
            #region//学习管理
            if (module_Study || module_Practice)
            {
                // Practice setup 61 accepts right 126 or 81. Statistics 62 use right 120, and
                // records 63 and check-in 107 use right 76.
                var teachlearnjo = new List<JsonObject>();
                if (Right.GetRightItem(uid, 126) || Right.GetRightItem(uid, 81))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "61" },
                        {"text",GetLangString("curriculumpracticesetting") },
                        {"iconCls","practiceConfigIcon" },
                        {"leaf", true }
                    });
                }
                // Courseware management 102 and browsing statistics 104 require module_Study.
                if (module_Study)
                {
                    if (Right.GetRightItem(uid, 122))
                    {

                        teachlearnjo.Add(new JsonObject()
                        {
                            {"id", "102" },
                            {"text",GetLangString("coursewaremanagement") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                    if (Right.GetRightItem(uid, 124))
                    {
                        teachlearnjo.Add(new JsonObject()
                        {
                            {"id", "104" },
                            {"text",GetLangString("coursewarebrowsingstatistics") },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                }
                if (Right.GetRightItem(uid, 120))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "62" },
                        {"text",GetLangString("practicestatistics") },
                        {"iconCls","practiceStaticsIcon" },
                        {"leaf", true }

                    });
                }
                if (Right.GetRightItem(uid, 76))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "63" },
                        {"text",GetLangString("exerciserecord") },
                        {"iconCls","practiceRecordIcon" },
                        {"leaf", true }
                    });
                }

                // Check-in 107 needs the APP module and right 76.
                if (module_APP)
                {
                    if (Right.GetRightItem(uid, 76))
                    {
                        teachlearnjo.Add(new JsonObject()
                        {
                            {"id", "107" },
                            {"text","学习签到" },
                            {"iconCls","userAdminIcon" },
                            {"leaf", true }
                        });
                    }
                }
                // The learning group 10 is added only when it has children.
                if (teachlearnjo.Count > 0)
                {
                    var teacherparentjo = new JsonObject()
                    {
                        {"id", "10" },
                        {"text",GetLangString("learnging")},
                        {"iconCls","userAdminIcon" },
                        {"expanded", true },
                        {"children", teachlearnjo.ToArray() }
                    };

                    parentjos.Add(teacherparentjo);
                }
            }
            #endregion

            #region 调查问卷
            // The questionnaire group needs the module switch and right 131.
            if (module_Questionnaire)
            {
                var teachlearnjo = new List<JsonObject>();
                if (Right.GetRightItem(uid, 131))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "121" },
                        {"text",GetLangString("questionnaireinvestigation") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (teachlearnjo.Count > 0)
                {
                    // The id is the string "012", leading zero included; the client receives it as
                    // text.
                    var teacherparentjo = new JsonObject()
                    {
                        {"id", "012" },
                        {"text",GetLangString("questionnairemanagement")},
                        {"iconCls","userAdminIcon" },
                        {"expanded", true },
                        {"children", teachlearnjo.ToArray() }
                    };

                    parentjos.Add(teacherparentjo);

                }

            }
            #endregion


            #region//学分统计
            // Credit statistics need module_Study, ui_Credit and right 141, and sit under group
            // 130.
            if (module_Study && ui_Credit)
            {
                var xxjjchildren = new List<JsonObject>();
                if (Right.GetRightItem(uid, 141))
                {
                    xxjjchildren.Add(new JsonObject()
                    {
                        { "id", "131" },
                       { "text",GetLangString("creditstatistics") },
                        { "iconCls", "userAdminIcon" },
                        { "leaf", true }
                    });
                }


                if (xxjjchildren.Count > 0)
                {

                    parentjos.Add(new JsonObject()
                {
                    { "id", "130"},
                    { "text",GetLangString("creditmanagement")},
                    { "iconCls","userAdminIcon"},
                    { "expanded",true},
                    { "children",xxjjchildren.ToArray() }

                });
                }
            }
            #endregion

            #region//住培管理
            // The training-management group lists four fixed pages under ZPAdmin with hrefs and no
            // right checks, so every user in the business block sees them when the switch is on.
            if (module_SoldaZa)
            {
                var zpchildren = new List<JsonObject>();
                zpchildren.Add(new JsonObject()
                {
                    {"id", "151" },
                    {"text","科室设置"},
                    {"iconCls","basicSettingIcon" },
                    {"href", ("ZPAdmin/zp_subject.html") },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "152" },
                    {"text","轮转方案设置"},
                    {"iconCls","basicSettingIcon" },
                    {"href", ("ZPAdmin/zp_plan.html") },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "153" },
                    {"text","轮转排科"},
                    {"iconCls","basicSettingIcon" },
                    {"href", ("ZPAdmin/zp_arrange.html") },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "154" },
                    {"text","住培考试安排"},
                    {"iconCls","basicSettingIcon" },
                    {"href", ("ZPAdmin/soldaza_arrange.html") },
                    {"leaf", true }
                });
                if (zpchildren.Count > 0)
                {
                    var zpparentjo = new JsonObject()
                    {
                        {"id", "150" },
                        {"text","住培管理"},
                        {"iconCls","userAdminIcon" },
                        {"expanded", true },
                        {"children", zpchildren.ToArray() }
                    };
                    parentjos.Add(zpparentjo);
                }
            }
            #endregion

            #region//OSCE实践考试功能
            // The OSCE entries have no href and no right checks. Insertion order puts 1605 and
            // 1606 before 1601–1604, so the tree follows that order rather than numeric order.
            if (module_OSCE)
            {
                var zpchildren = new List<JsonObject>();
                zpchildren.Add(new JsonObject()
                {
                    {"id", "1605" },
                    {"text","实践题库"},
                    {"iconCls","basicSettingIcon" },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "1606" },
                    {"text","考试试卷"},
                    {"iconCls","basicSettingIcon" },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "1601" },
                    {"text","考试安排"},
                    {"iconCls","basicSettingIcon" },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "1602" },
                    {"text","考场管理"},
                    {"iconCls","basicSettingIcon" },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "1603" },
                    {"text","评分管理"},
                    {"iconCls","basicSettingIcon" },
                    {"leaf", true }
                });
                zpchildren.Add(new JsonObject()
                {
                    {"id", "1604" },
                    {"text","成绩统计"},
                    {"iconCls","basicSettingIcon" },
                    {"leaf", true }
                });
                if (zpchildren.Count > 0)
                {
                    var zpparentjo = new JsonObject()
                    {
                        {"id", "1600" },
                        {"text","OSCE实践考试"},
                        {"iconCls","userAdminIcon" },
                        {"expanded", true },
                        {"children", zpchildren.ToArray() }
                    };
                    parentjos.Add(zpparentjo);
                }
            }
            #endregion

            #region//切换程序

            var desktopjo = new List<JsonObject>();
            desktopjo.Add(new JsonObject()
            {
                { "id", "9999" },
              { "text",("新版界面") },
                { "iconCls", "basicSettingIcon" },
                { "href", ("index.html") },
                { "leaf", true }
            });

            if (desktopjo.Count > 0)
            {
                // The 9900 node is itself a leaf with href index.html and hrefTarget _self, so it
                // opens the new UI in the same frame. Being inside business_auth, it is missing
                // for Admins without business rights.
                var paperjo = new JsonObject()
                {
                    { "id","9900" },
                    { "text",("新版用户界面")},
                    { "iconCls","userAdminIcon" },
                    { "expanded", true },
                    { "hrefTarget","_self" },
                    { "href", "index.html" },
                    {"leaf", true }
                };
                parentjos.Add(paperjo);

            }

            #endregion
        }
        // Groups come back in the order they were appended.
        return parentjos;
    }
    /// <summary>
    /// Medical variant of the icon tree with medical labels. The plugin comes from
    /// AppSettings["Plugin"], and there is no business_auth gate. The settings page is fixed, with
    /// no extension entry, and it has no question statistics 42 or admission 57. It adds library
    /// entries 103/105, and its credit group "013" needs only module_Study. It has no training,
    /// OSCE or new-UI groups.
    /// </summary>
    List<JsonObject> GetRightJson_medical()
    {
        //用户编号
        int uid = Convert.ToInt32(Session["LoginUserID"]);
        // Unlike GetRightJson, plugin comparisons here use the Plugin app setting rather than the
        // PluginName configuration entry.
        string plugin = System.Configuration.ConfigurationManager.AppSettings["Plugin"];

        var parentjos = new List<JsonObject>();

        //用户拥有的功能
        #region//设置
        var optionjo = new List<JsonObject>();
        var systemjo = new JsonObject();
        List<int> userroles = USERROLEManager.GetRoles(uid);
        bool hasRole = false;
        foreach (var r in userroles)
        {
            if (r >= 0)
            {
                hasRole = true;
                break;
            }
        }
        // The same role-id test as the other builders gates the settings group.
        if (hasRole)
        {

            systemjo = new JsonObject()
            {
                { "id", "1" },
                { "text", GetLangString("setup")},
                { "iconCls", "basicSettingIcon" },
                { "expanded", true }
            };

            // Same right as the features entry elsewhere, labelled with the problemtype_setting
            // key.
            if (Right.GetRightItem(uid, 12))
            {
                optionjo.Add(new JsonObject()
            {
                { "id", "11" },
               { "text",GetLangString("problemtype_setting") },
                { "iconCls", "featureIcon" },
                { "leaf", true }

            });
            }


            // Course settings 12 are relabelled with problembank_set for medical deployments.
            if (Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserEditDelete) || Right.GetRightItem(uid, (int)RIGHTGROUP.CourseUserAuthen) || Right.GetRightItem(uid, (int)RIGHTGROUP.AdminCourseFeature))
            {
                optionjo.Add(new JsonObject()
            {
                { "id", "12" },
               { "text",GetLangString("problembank_set") },
                { "iconCls", "subjectCourseIcon" },
                { "leaf", true }
            });
            }

            // Admin-only settings entries, without branch-specific pages or an extension entry.
            if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                optionjo.Add(new JsonObject()
            {
                { "id", "13" },
              { "text",GetLangString("backupdatabase") },
                { "iconCls", "backUpDataBaseIcon" },
                { "leaf", true }

            });

                optionjo.Add(new JsonObject(){
                {"id", "14" },
                {"text",GetLangString("auditsettings")},
                {"iconCls","studentCenterSettingIcon"},
                {"leaf", true }
            });
                optionjo.Add(new JsonObject(){
                {"id", "15" },
                {"text",GetLangString("studentplatformsettings")},
                {"iconCls","studentCenterSettingIcon"},
                {"leaf", true }
            });

                // Branch permission control depends on the Plugin app setting here.
                if ("Nature.Plugin.ValleVelPlugin".Equals(plugin))
                {
                    optionjo.Add(new JsonObject(){
                    {"id", "19" },
                    {"text","分支机构权限控制"},
                    {"iconCls","studentCenterSettingIcon"},
                    {"leaf", true }
                });
                }
                if (module_MultiServer)
                {
                    optionjo.Add(new JsonObject()
                {
                    { "id", "16" },
                   { "text",GetLangString("examinationserversettings") },
                    { "iconCls", "studentCenterSettingIcon" },
                    { "leaf", true }

                });
                }

                // System settings always link to Settings.html here, whatever the user's branch.
                optionjo.Add(new JsonObject()
            {
                { "id", "17" },
                { "text", "系统设置"},
                { "iconCls", "basicSettingIcon" },
                { "href", ("SettingAdmin/Settings.html") },
                { "leaf", true }

            });

            }

            // Settings are attached only when there are children.
            if (optionjo.Count > 0)
            {
                systemjo.setAttribute("children", optionjo.ToArray());
                parentjos.Add(systemjo);
            }
        }

        #endregion

        //用户管理
        #region//用户管理
        var usermanagejo = new List<JsonObject>();
        if (Right.GetRightItem(uid, 4))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "21" },
            {"text",GetLangString("rolemanagement")},
            {"iconCls","roleAdminIcon"},

            {"leaf", true }
        });
        }
        // Right 1 shows group management, relabelled with the department_set key.
        if (Right.GetRightItem(uid, 1))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "22" },
            {"text",GetLangString("department_set")},
            {"iconCls","userGroupIcon"},
            {"leaf", true }
        });
        }

        // User management keeps its localized label here; there is no plugin-specific title.
        if (Right.GetRightItem(uid, 2) || Right.GetRightItem(uid, 3))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "23" },
            {"text","<span style='color:#187508;'>"+GetLangString("usermanagement")+" </span>" },
            {"iconCls","userAdminIcon"},

            {"leaf", true }
        });
        }


        // The login log is granted by the Admin role or right 1.
        if (userroles.Contains((int)ROLEINFO.ROLE.Admin) || Right.GetRightItem(uid, 1))
        {
            usermanagejo.Add(new JsonObject()
        {
            {"id", "24" },
            {"text",GetLangString("userlog") },
            {"iconCls","userAdminIcon" },
            {"leaf", true }
        });
        }


        if (usermanagejo.Count > 0)
        {
            var userjo = new JsonObject()
        {
            {"id", "2" },
            {"text",GetLangString("user") },
            {"iconCls","permissionIcon" },
            {"expanded", true },
            {"children", usermanagejo.ToArray() }
        };
            parentjos.Add(userjo);

        }
        #endregion

        //试卷管理
        #region//试卷管理
        var papertj = new List<JsonObject>();
        // Paper creation shows entry 31 with the newpaper label instead of the smart-generation
        // label.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
        {
            papertj.Add(new JsonObject()
        {
            {"id", "31" },
            {"text",("<span style='color:#187508;'>"+GetLangString("newpaper")+"</span>") },
            {"iconCls","testGenIcon" },
            {"leaf", true }
        });
        }

        // Paper management 32 accepts any of the four paper rights.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE) || Right.GetRightItem(uid, 62) || Right.GetRightItem(uid, (int)RIGHTITEM.PAPERIMPORT) || Right.GetRightItem(uid, 64))
        {
            papertj.Add(new JsonObject()
        {
            {"id", "32" },
            {"text", GetLangString("papermanagement") },
            {"iconCls","paperAdminIcon" },
            {"leaf", true }
        });
        }

        if (module_ProblemAdmin)
        {
            if (Right.GetRightItem(uid, 64))
            {
                papertj.Add(new JsonObject()
                {
                    {"id", "55" },
                    {"text",GetLangString("analysispaper") },
                    {"iconCls","PaperAnalyseIcon" },
                    {"href", ("asp/PaperAdmin.asp") },
                    {"leaf", true }
                });
            }
        }

        if (papertj.Count > 0)
        {
            var paperjo = new JsonObject()
        {
            {"id","3" },
            {"text",GetLangString("testpaper") },
            {"iconCls","paperIcon" },
            {"expanded", true },
            {"children", papertj.ToArray() }
        };
            parentjos.Add(paperjo);

        }
        #endregion

        //题库管理
        #region//题库管理
        var questionjo = new List<JsonObject>();
        // Only search 41 is offered here; there is no statistics entry 42 in this builder.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH))
        {
            questionjo.Add(new JsonObject()
        {
            {"id", "41" },
            {"text",GetLangString("questionretrieval") },
            {"iconCls","problemSearchIcon" },
            {"leaf", true }
        });
        }

        // Item-bank management 43 accepts any of five problem rights.
        if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_EXPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
        {
            questionjo.Add(new JsonObject()
        {
            {"id", "43" },
            {"text",("<span style='color:#187508;'>"+GetLangString("questionsmanagement")+"</span>") },
            {"iconCls","problemAdminIcon" },
            {"leaf", true }

        });
        }

        if (module_ProblemAdmin)
        {
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
            {
                questionjo.Add(new JsonObject()
                {
                    {"id", "44" },
                    {"text",GetLangString("texttransfer") },
                    {"iconCls","textTransferLibIcon" },
                    {"leaf", true }
                });
            }
        }

        if (questionjo.Count > 0)
        {
            var questionParentjo = new JsonObject()
        {
            {"id", "4" },
            {"text",GetLangString("testquestions") },
            {"iconCls","problemIcon" },
            {"expanded", true },
            {"children", questionjo.ToArray() }

        };
            parentjos.Add(questionParentjo);

        }

        #endregion

        //考试管理
        #region//考试管理
        var testOLjo = new List<JsonObject>();
        // The exam group follows GetRightJson except that admission management 57 is left out.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            testOLjo.Add(new JsonObject()
        {
            {"id", "51" },
            {"text",("<span style='color:#187508;'>"+GetLangString("examinationarrangement")+"</span>") },
            {"iconCls","testOnlineConfigIcon" },
            {"leaf", true }

        });
        }
        if (Right.GetRightItem(uid, 73))
        {
            testOLjo.Add(new JsonObject()
        {
            {"id", "52" },
            {"text",GetLangString("testmonitoring") },
            {"iconCls","testOnlineAdminIcon" },
            {"leaf", true }

        });
        }
        // The marking link carries the same millisecond-seeded random suffix as in GetRightJson.
        if (Right.GetRightItem(uid, 74))
        {
            testOLjo.Add(new JsonObject()
        {
            {"id", "54" },
            {"text",GetLangString("correctingpapers") },
            {"iconCls","testOnlineCorrectIcon" },
            {"href", ("asp/NatureTest/score.asp?" + new Random(DateTime.Now.Millisecond).NextDouble()) },
            {"leaf", true }

        });
        }
        // Score management 56 needs right 77.
        if (Right.GetRightItem(uid, 77))
        {
            testOLjo.Add(new JsonObject()
        {
            {"id", "56" },
            {"text",GetLangString("performancemanagement") },
            {"iconCls","scoreAdminIcon" },
            {"leaf", true }
        });
        }
        if (Right.GetRightItem(uid, 74))
        {
            testOLjo.Add(new JsonObject()
        {
            {"id", "58" },
            {"text",GetLangString("courseevaluationset") },
            {"iconCls","scoreAdminIcon" },
            {"leaf", true }
        });
        }

        // Course-score entries depend only on the VALLALIX Plugin app setting; module_ScoreAdmin
        // is not consulted here.
        if ("Nature.Plugin.VALLALIXPlugin".Equals(plugin))//课程成绩管理
        {
            var RIGHT_COURSE_SCORE = 201;//课程成绩权限
            var RIGHT_COURSE_SCORE_QUERY = 203;//课程成绩查询
            var RIGHT_COURSE_SCORE_CONFIG = 204;//课程成绩配置
            if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
            {
                if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
                {
                    testOLjo.Add(new JsonObject()
                {
                    {"id", "141" },
                    {"text","学期管理"},
                    {"iconCls","scoreAdminIcon" },
                    {"leaf", true }
                });
                }
                // 142 is titled 成绩 here, matching LoadMenu_NewUI rather than GetRightJson.
                testOLjo.Add(new JsonObject()
                {
                    {"id", "142" },
                    {"text","成绩"},
                    {"iconCls","scoreAdminIcon" },
                    {"leaf", true }
                });
            }

            if (Right.GetRightItem(uid, RIGHT_COURSE_SCORE_QUERY) || Right.GetRightItem(uid, RIGHT_COURSE_SCORE_CONFIG))
            {
                testOLjo.Add(new JsonObject()
                {
                    {"id", "143" },
                    {"text","成绩查询"},
                    {"iconCls","scoreAdminIcon" },
                    {"leaf", true }
                });
            }
        }
        // Exam group 5 is added only when it has children.
        if (testOLjo.Count > 0)
        {
            var paperjo = new JsonObject()
        {
            {"id","5" },
            {"text",GetLangString("examination") },
            {"iconCls","testOnlineIcon" },
            {"expanded", true },
            {"children", testOLjo.ToArray() }
        };
            parentjos.Add(paperjo);
        }
        #endregion

        var jo_learn = new List<JsonObject>();
        #region//作业管理
        var studytj = new List<JsonObject>();
        // Homework entries use the same rights as the default tree.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.WORK_ARRANGE))
        {
            studytj.Add(new JsonObject()
        {
            {"id", "81" },
            {"text",GetLangString("jobarrangement") },
            {"iconCls","userAdminIcon" },
            {"leaf", true }
        });
        }
        if (Right.GetRightItem(uid, 112))
        {
            studytj.Add(new JsonObject()
        {
            {"id", "82" },
            {"text",GetLangString("homeworkcorrecting") },
            {"iconCls","userAdminIcon" },
            {"leaf", true }
        });
        }
        if (Right.GetRightItem(uid, 113))
        {
            studytj.Add(new JsonObject()
        {
            {"id", "83" },
            {"text",GetLangString("performancemanagement") },
            {"iconCls","userAdminIcon" },
            {"leaf", true }
        });
        }
        if (studytj.Count > 0)
        {
            var studyjo = new JsonObject()
        {
            {"id","8" },
            {"text",GetLangString("homework") },
            {"iconCls","userAdminIcon" },
            {"expanded", true },
            {"children", studytj.ToArray() }
        };
            parentjos.Add(studyjo);

        }
        #endregion


        // Points group rules match GetRightJson: the Bussiness module, the Admin role and
        // per-entry rights 151–155.
        if (module_Bussiness)
        {
            if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                #region//积分管理
                var bussinejo = new List<JsonObject>();
                if (Right.GetRightItem(uid, 151))
                {
                    bussinejo.Add(new JsonObject()
                    {
                        {"id", "91" },
                        {"text",GetLangString("prepaidcardmanagement") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (Right.GetRightItem(uid, 152))
                {
                    bussinejo.Add(new JsonObject()
                    {
                        {"id", "92" },
                        {"text",GetLangString("integralconsumptionstatistics") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (Right.GetRightItem(uid, 153))
                {
                    bussinejo.Add(new JsonObject()
                    {
                        {"id", "93" },
                        {"text",GetLangString("rechargeconsumptionstatistics") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (Right.GetRightItem(uid, 154))
                {
                    bussinejo.Add(new JsonObject()
                    {
                        {"id", "94" },
                        {"text",GetLangString("accountbalance") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (Right.GetRightItem(uid, 155))
                {
                    bussinejo.Add(new JsonObject()
                    {
                        {"id", "95" },
                        {"text",GetLangString("integralamountsetting") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (bussinejo.Count > 0)
                {
                    var jointegrajo = new JsonObject()
                    {
                        {"id","9" },
                        {"text",GetLangString("integral") },
                        {"iconCls","userAdminIcon" },
                        {"expanded", true },
                        {"children", bussinejo.ToArray() }
                    };
                    parentjos.Add(jointegrajo);
                }
                #endregion
            }
        }

        //学习管理
        #region//学习管理
        if (module_Study || module_Practice)
        {
            var teachlearnjo = new List<JsonObject>();
            // Practice setup 61 accepts right 126 or 76 here, where the default tree uses 126 or
            // 81.
            if (Right.GetRightItem(uid, 126) || Right.GetRightItem(uid, 76))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "61" },
                    {"text",GetLangString("curriculumpracticesetting") },
                    {"iconCls","practiceConfigIcon" },
                    {"leaf", true }
                });
            }
            if (module_Study)
            {
                if (Right.GetRightItem(uid, 122))
                {

                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "102" },
                        {"text",GetLangString("coursewaremanagement") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                // Library management 103 (right 123) and library browsing statistics 105 (right
                // 125) exist only in this builder and the 206 variants.
                if (Right.GetRightItem(uid, 123))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "103" },
                        {"text",GetLangString("librarymanagement") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (Right.GetRightItem(uid, 124))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "104" },
                        {"text",GetLangString("coursewarebrowsingstatistics") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
                if (Right.GetRightItem(uid, 125))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "105" },
                        {"text",GetLangString("librarybrowsingstatistics") },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
            }
            // Practice statistics depend on right 120.
            if (Right.GetRightItem(uid, 120))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "62" },
                    {"text",GetLangString("practicestatistics") },
                    {"iconCls","practiceStaticsIcon" },
                    {"leaf", true }

                });
            }
            // Exercise records depend on right 76.
            if (Right.GetRightItem(uid, 76))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "63" },
                    {"text",GetLangString("exerciserecord") },
                    {"iconCls","practiceRecordIcon" },
                    {"leaf", true }
                });
            }

            if (module_APP)
            {
                // Check-in 107 needs the APP module and right 76.
                if (Right.GetRightItem(uid, 76))
                {
                    teachlearnjo.Add(new JsonObject()
                    {
                        {"id", "107" },
                        {"text","学习签到" },
                        {"iconCls","userAdminIcon" },
                        {"leaf", true }
                    });
                }
            }
            if (teachlearnjo.Count > 0)
            {
                var teacherparentjo = new JsonObject()
                {
                    {"id", "10" },
                    {"text",GetLangString("learnging")},
                    {"iconCls","userAdminIcon" },
                    {"expanded", true },
                    {"children", teachlearnjo.ToArray() }
                };

                parentjos.Add(teacherparentjo);
            }
        }
        #endregion


        #region 调查问卷
        // The questionnaire group needs the module switch and right 131.
        if (module_Questionnaire)
        {
            var teachlearnjo = new List<JsonObject>();
            if (Right.GetRightItem(uid, 131))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "121" },
                    {"text",GetLangString("questionnaireinvestigation") },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true }
                });
            }
            if (teachlearnjo.Count > 0)
            {
                var teacherparentjo = new JsonObject()
                {
                    {"id", "012" },
                    {"text",GetLangString("questionnairemanagement")},
                    {"iconCls","userAdminIcon" },
                    {"expanded", true },
                    {"children", teachlearnjo.ToArray() }
                };

                parentjos.Add(teacherparentjo);

            }

        }
        #endregion


        #region//学分统计
        // Credit statistics need module_Study and right 141; ui_Credit is not required here.
        if (module_Study)
        {
            var xxjjchildren = new List<JsonObject>();
            if (Right.GetRightItem(uid, 141))
            {
                xxjjchildren.Add(new JsonObject()
                {
                    { "id", "131" },
                   { "text",GetLangString("creditstatistics") },
                    { "iconCls", "userAdminIcon" },
                    { "leaf", true }
                });
            }


            if (xxjjchildren.Count > 0)
            {

                // Uses the string id "013" for the credit group, where GetRightJson uses 130.
                parentjos.Add(new JsonObject()
            {
                { "id", "013"},
                { "text",GetLangString("creditmanagement")},
                { "iconCls","userAdminIcon"},
                { "expanded",true},
                { "children",xxjjchildren.ToArray() }

            });
            }
        }
        #endregion

        return parentjos;
    }

    /// <summary>
    /// Rights-driven icon tree in which learning, questionnaire and credit groups are gated by
    /// ProductType. Role ids for department administrators are resolved by role name. Features and
    /// course settings are listed for every user with a role, without right checks.
    /// </summary>
    List<JsonObject> GetRightJson206()
    {
        //用户编号
        int uid = Convert.ToInt32(Session["LoginUserID"]);

        var parentjos = new List<JsonObject>();
        var optionjo = new List<JsonObject>();
        // The user's role ids are needed both for the has-role test and for the name-resolved
        // department role below.
        List<int> userroles = USERROLEManager.GetRoles(uid);
        bool hasRole = false;
        foreach (var r in userroles)
        {
            if (r >= 0)
            {
                hasRole = true;
                break;
            }
        }

        #region//角色常量设置
        // -2 is kept when no role with that name exists, and later membership tests then compare
        // the user's roles against -2.
        var ROLE_ADMIN = -2;
        var ROLE_DEPT = -2;
        // All roles are loaded on each call, and the ids are found by matching names.
        var roles = ROLEADMINManger.GetAllRoles();
        foreach (var role in roles)
        {
            // Names must match exactly, so renaming a role in the role table changes which id
            // these variables hold.
            if (role.RoleName.Equals("系统管理员"))
            {
                ROLE_ADMIN = role.RoleID;
            }
            else if (role.RoleName.Equals("部门管理员"))
            {
                ROLE_DEPT = role.RoleID;
            }
        }
        #endregion

        #region//设置
        // For any user with a role, the settings group always gets features 11 and course settings
        // 12, so it is never empty.
        if (hasRole)
        {
            var systemjo = new JsonObject()
            {
                { "id", "1" },
                { "text", GetLangString("setup")},
                { "iconCls", "basicSettingIcon" },
                { "expanded", true }
            };

            optionjo.Add(new JsonObject()
            {
                { "id", "11" },
                { "text",GetLangString("features") },
                { "iconCls", "featureIcon" },
                { "leaf", true }
            });
            optionjo.Add(new JsonObject()
            {
                { "id", "12" },
                { "text",GetLangString("courseset") },
                { "iconCls", "subjectCourseIcon" },
                { "leaf", true }
            });

            // Admin-only settings here are backup, audit, student platform and optionally exam
            // servers, with no system settings or extension entries.
            if (userroles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                optionjo.Add(new JsonObject()
                {
                    { "id", "13" },
                    { "text",GetLangString("backupdatabase") },
                    { "iconCls", "backUpDataBaseIcon" },
                    { "leaf", true }
                });
                optionjo.Add(new JsonObject()
                {
                    {"id", "14" },
                    {"text",GetLangString("auditsettings")},
                    {"iconCls","studentCenterSettingIcon"},
                    {"leaf", true }
                });
                optionjo.Add(new JsonObject()
                {
                    {"id", "15" },
                    {"text",GetLangString("studentplatformsettings")},
                    {"iconCls","studentCenterSettingIcon"},
                    {"leaf", true }
                });
                if (module_MultiServer)
                {
                    optionjo.Add(new JsonObject()
                    {
                        { "id", "16" },
                        { "text",GetLangString("examinationserversettings") },
                        { "iconCls", "studentCenterSettingIcon" },
                        { "leaf", true }
                    });
                }
            }

            // Attached without a count check, since 11 and 12 are always present.
            systemjo.setAttribute("children", optionjo.ToArray());
            parentjos.Add(systemjo);
        }
        #endregion

        #region//用户管理
        var usermanagejo = new List<JsonObject>();
        if (Right.GetRightItem(uid, 4))
        {
            usermanagejo.Add(new JsonObject()
            {
                {"id", "21" },
                {"text",GetLangString("rolemanagement")},
                {"iconCls","roleAdminIcon"},
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, 1))
        {
            usermanagejo.Add(new JsonObject()
            {
                {"id", "22" },
                {"text",GetLangString("usergroupmanagement")},
                {"iconCls","userGroupIcon"},
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, 2) || Right.GetRightItem(uid, 3))
        {
            usermanagejo.Add(new JsonObject()
            {
                {"id", "23" },
                {"text","<span style='color:#187508;'>"+GetLangString("usermanagement")+" </span>" },
                {"iconCls","userAdminIcon"},
                {"leaf", true }
            });
        }
        // The login log is granted by the Admin role or right 1.
        if (userroles.Contains((int)ROLEINFO.ROLE.Admin) || Right.GetRightItem(uid, 1))
        {
            usermanagejo.Add(new JsonObject()
            {
                {"id", "24" },
                {"text",GetLangString("userlog") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
        }
        if (usermanagejo.Count > 0)
        {
            parentjos.Add(new JsonObject()
            {
                {"id", "2" },
                {"text",GetLangString("user") },
                {"iconCls","permissionIcon" },
                {"expanded", true },
                {"children", usermanagejo.ToArray() }
            });
        }
        #endregion

        #region//试卷管理
        var papertj = new List<JsonObject>();
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
        {
            papertj.Add(new JsonObject()
            {
                {"id", "31" },
                {"text",("<span style='color:#187508;'>"+GetLangString("intelligent")+"</span>") },
                {"iconCls","testGenIcon" },
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE) || Right.GetRightItem(uid, 62) || Right.GetRightItem(uid, (int)RIGHTITEM.PAPERIMPORT) || Right.GetRightItem(uid, 64))
        {
            papertj.Add(new JsonObject()
            {
                {"id", "32" },
                {"text", GetLangString("papermanagement") },
                {"iconCls","paperAdminIcon" },
                {"leaf", true }
            });
        }
        // Paper analysis needs only right 64 here; module_ProblemAdmin is not checked.
        if (Right.GetRightItem(uid, 64))
        {
            papertj.Add(new JsonObject()
            {
                {"id", "55" },
                {"text",GetLangString("analysispaper") },
                {"iconCls","PaperAnalyseIcon" },
                {"href", ("asp/PaperAdmin.asp") },
                {"leaf", true }
            });
        }
        if (papertj.Count > 0)
        {
            parentjos.Add(new JsonObject()
            {
                {"id","3" },
                {"text",GetLangString("testpaper") },
                {"iconCls","paperIcon" },
                {"expanded", true },
                {"children", papertj.ToArray() }
            });
        }
        #endregion

        #region//题库管理
        var questionjo = new List<JsonObject>();
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH))
        {
            questionjo.Add(new JsonObject()
            {
                {"id", "41" },
                {"text",GetLangString("questionretrieval") },
                {"iconCls","problemSearchIcon" },
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
        {
            questionjo.Add(new JsonObject()
            {
                {"id", "42" },
                {"text",GetLangString("teststatistics") },
                {"iconCls","problemStatisticsIcon" },
                {"leaf", true }
            });
        }
        // Item-bank management accepts search, statistics, import or right 51; the export right is
        // not among them in this builder.
        if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
        {
            questionjo.Add(new JsonObject()
            {
                {"id", "43" },
                {"text",("<span style='color:#187508;'>"+GetLangString("questionsmanagement")+"</span>") },
                {"iconCls","problemAdminIcon" },
                {"leaf", true }
            });
        }
        if (module_ProblemAdmin)
        {
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
            {
                questionjo.Add(new JsonObject()
                {
                    {"id", "44" },
                    {"text",GetLangString("texttransfer") },
                    {"iconCls","textTransferLibIcon" },
                    {"leaf", true }
                });
            }
        }
        if (questionjo.Count > 0)
        {
            parentjos.Add(new JsonObject()
            {
                {"id", "4" },
                {"text",GetLangString("testquestions") },
                {"iconCls","problemIcon" },
                {"expanded", true },
                {"children", questionjo.ToArray() }
            });
        }
        #endregion

        #region//考试管理
        var testOLjo = new List<JsonObject>();
        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            testOLjo.Add(new JsonObject()
            {
                {"id", "51" },
                {"text",("<span style='color:#187508;'>"+GetLangString("examinationarrangement")+"</span>") },
                {"iconCls","testOnlineConfigIcon" },
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, 73))
        {
            testOLjo.Add(new JsonObject()
            {
                {"id", "52" },
                {"text",GetLangString("testmonitoring") },
                {"iconCls","testOnlineAdminIcon" },
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, 74))
        {
            // The marking link carries the millisecond-seeded random suffix.
            testOLjo.Add(new JsonObject()
            {
                {"id", "54" },
                {"text",GetLangString("correctingpapers") },
                {"iconCls","testOnlineCorrectIcon" },
                {"href", ("asp/NatureTest/score.asp?" + new Random(DateTime.Now.Millisecond).NextDouble()) },
                {"leaf", true }
            });
        }
        // Score management 56 is tied to right 74 here, the same right as marking, rather than 77.
        if (Right.GetRightItem(uid, 74))
        {
            testOLjo.Add(new JsonObject()
            {
                {"id", "56" },
                {"text",GetLangString("performancemanagement") },
                {"iconCls","scoreAdminIcon" },
                {"leaf", true }
            });
        }
        if (testOLjo.Count > 0)
        {
            parentjos.Add(new JsonObject()
            {
                {"id","5" },
                {"text",GetLangString("examination") },
                {"iconCls","testOnlineIcon" },
                {"expanded", true },
                {"children", testOLjo.ToArray() }
            });
        }
        #endregion

        #region//作业管理
        var studytj = new List<JsonObject>();
        if (Right.GetRightItem(uid, (int)RIGHTITEM.WORK_ARRANGE))
        {
            studytj.Add(new JsonObject()
            {
                {"id", "81" },
                {"text",GetLangString("jobarrangement") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, 112))
        {
            studytj.Add(new JsonObject()
            {
                {"id", "82" },
                {"text",GetLangString("homeworkcorrecting") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
        }
        if (Right.GetRightItem(uid, 113))
        {
            studytj.Add(new JsonObject()
            {
                {"id", "83" },
                {"text",GetLangString("performancemanagement") },
                {"iconCls","userAdminIcon" },
                {"leaf", true }
            });
        }
        if (studytj.Count > 0)
        {
            parentjos.Add(new JsonObject()
            {
                {"id","8" },
                {"text",GetLangString("homework") },
                {"iconCls","userAdminIcon" },
                {"expanded", true },
                {"children", studytj.ToArray() }
            });
        }
        #endregion

        #region//学习管理
        // With ProductType at its default 2, the learning group is evaluated. Module switches are
        // not consulted; rights decide each entry.
        if (ProductType >= 2)
        {
            var teachlearnjo = new List<JsonObject>();
            // Practice setup 61 accepts right 126 or 76.
            if (Right.GetRightItem(uid, 126) || Right.GetRightItem(uid, 76))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "61" },
                    {"text",GetLangString("curriculumpracticesetting") },
                    {"iconCls","practiceConfigIcon" },
                    {"leaf", true }
                });
            }
            if (Right.GetRightItem(uid, 122))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "102" },
                    {"text",GetLangString("coursewaremanagement") },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true }
                });
            }
            if (Right.GetRightItem(uid, 123))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "103" },
                    {"text",GetLangString("librarymanagement") },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true }
                });
            }
            if (Right.GetRightItem(uid, 124))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "104" },
                    {"text",GetLangString("coursewarebrowsingstatistics") },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true }
                });
            }
            if (Right.GetRightItem(uid, 125))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "105" },
                    {"text",GetLangString("librarybrowsingstatistics") },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true }
                });
            }
            if (Right.GetRightItem(uid, 120))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "62" },
                    {"text",GetLangString("practicestatistics") },
                    {"iconCls","practiceStaticsIcon" },
                    {"leaf", true }
                });
            }
            if (Right.GetRightItem(uid, 76))
            {
                teachlearnjo.Add(new JsonObject()
                {
                    {"id", "63" },
                    {"text",GetLangString("exerciserecord") },
                    {"iconCls","practiceRecordIcon" },
                    {"leaf", true }
                });
            }
            if (teachlearnjo.Count > 0)
            {
                parentjos.Add(new JsonObject()
                {
                    {"id", "10" },
                    {"text",GetLangString("learnging")},
                    {"iconCls","userAdminIcon" },
                    {"expanded", true },
                    {"children", teachlearnjo.ToArray() }
                });
            }
        }
        #endregion

        #region 调查问卷
        // The questionnaire group is gated by ProductType instead of module_Questionnaire.
        if (ProductType >= 2)
        {
            var questionnairejo = new List<JsonObject>();
            if (Right.GetRightItem(uid, 131))
            {
                questionnairejo.Add(new JsonObject()
                {
                    {"id", "121" },
                    {"text",GetLangString("questionnaireinvestigation") },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true }
                });
            }
            // Members of the department administrator role get the results entry 122, which
            // carries a desc text for the client.
            if (userroles.Contains(ROLE_DEPT))
            {
                questionnairejo.Add(new JsonObject()
                {
                    {"id", "122" },
                    {"text","问卷调查结果" },
                    {"iconCls","userAdminIcon" },
                    {"leaf", true },
                    {"desc", "选择试卷，点击确定进入成绩管理界面查看考生成绩" }
                });
            }
            if (questionnairejo.Count > 0)
            {
                parentjos.Add(new JsonObject()
                {
                    {"id", "012" },
                    {"text",GetLangString("questionnairemanagement")},
                    {"iconCls","userAdminIcon" },
                    {"expanded", true },
                    {"children", questionnairejo.ToArray() }
                });
            }
        }
        #endregion

        #region//学分统计
        // Credit statistics need ProductType >= 2 and right 141, under group id "013".
        if (ProductType >= 2)
        {
            var creditjo = new List<JsonObject>();
            if (Right.GetRightItem(uid, 141))
            {
                creditjo.Add(new JsonObject()
                {
                    { "id", "131" },
                    { "text",GetLangString("creditstatistics") },
                    { "iconCls", "userAdminIcon" },
                    { "leaf", true }
                });
            }
            if (creditjo.Count > 0)
            {
                parentjos.Add(new JsonObject()
                {
                    { "id", "013"},
                    { "text",GetLangString("creditmanagement")},
                    { "iconCls","userAdminIcon"},
                    { "expanded",true},
                    { "children",creditjo.ToArray() }
                });
            }
        }
        #endregion

        return parentjos;
    }

    /// <summary>
    /// Builds guided workflow shortcut groups for the CALMEVO plugin desktop from roles only.
    /// Admins get item-bank, exam and learning flows (r_1, r_2, r_3); department administrators get
    /// an inquiry group. Items carry desc step texts and are not checked against right items.
    /// </summary>
    List<JsonObject> Get206DesktopJson()
    {
        int uid = Convert.ToInt32(Session["LoginUserID"]);
        var userroles = USERROLEManager.GetRoles(uid);

        #region//角色常量设置
        // Both ids start at -2 and keep that value when no role with the matching name exists.
        var ROLE_ADMIN = -2;
        var ROLE_DEPT = -2;

        // Role ids are resolved by exact role name, as in GetRightJson206.
        var roles = ROLEADMINManger.GetAllRoles();
        foreach (var r in roles)
        {
            if (r.RoleName.Equals("系统管理员"))
            {
                ROLE_ADMIN = r.RoleID;
            }
            else if (r.RoleName.Equals("部门管理员"))
            {
                ROLE_DEPT = r.RoleID;
            }
        }
        #endregion

        var parentjos = new List<JsonObject>();



        var qudaopjos = new List<JsonObject>();
        var qudaopjo = new JsonObject();
        var qudaopPjo = new JsonObject();
        // Admin status is either the built-in Admin role or the role named 系统管理员. A user matching
        // both still gets each group once.
        if (userroles.Contains((int)ROLEINFO.ROLE.Admin) || userroles.Contains(ROLE_ADMIN))
        {
            qudaopjos = new List<JsonObject>();
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "12");
            qudaopjo.setAttribute("text", ("创建课程"));
            qudaopjo.setAttribute("iconCls", "subjectCourseIcon");
            qudaopjo.setAttribute("imgUrl", "SubjictCourse.gif");
            // desc holds the step hint the client can show beside the shortcut.
            qudaopjo.setAttribute("desc","步骤：添加课程->章节管理->课程指标");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "44");
            qudaopjo.setAttribute("text", ("导入试题"));
            qudaopjo.setAttribute("iconCls", "problemAdminIcon");
            qudaopjo.setAttribute("imgUrl", "Distiller.gif");
            qudaopjo.setAttribute("desc", "步骤：从word或Excel导入试题");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "43");
            qudaopjo.setAttribute("text", ("题库管理"));
            qudaopjo.setAttribute("iconCls", "problemAdminIcon");
            qudaopjo.setAttribute("imgUrl", "QuestionEdit.gif");
            qudaopjo.setAttribute("desc", "步骤：导入题目（也可以使用[添加题目]在线创建试题）");
            qudaopjos.Add(qudaopjo);

            // The item-bank flow group r_1 lists course creation 12, import 44 and management 43
            // in that order.
            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_1");
            qudaopPjo.setAttribute("text", GetLangString("Itembank"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            parentjos.Add(qudaopPjo);
            //
            qudaopjos = new List<JsonObject>();
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "32");
            qudaopjo.setAttribute("text", ("发布考试试卷"));
            qudaopjo.setAttribute("iconCls", "paperAdminIcon");
            qudaopjo.setAttribute("imgUrl", "NatureTestGen.gif");
            qudaopjo.setAttribute("desc", "步骤:智能组卷（也可以使用[模板组卷]和[导入试卷]发布试卷）");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "51");
            qudaopjo.setAttribute("text", ("安排人员考试"));
            qudaopjo.setAttribute("iconCls", "testOnlineConfigIcon");
            qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
            qudaopjo.setAttribute("desc", "步骤：添加固定考生 或 添加随机考试（已添加的考试可以使用[布置考场]排人员考试）");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "56");
            qudaopjo.setAttribute("text", ("查询考试成绩"));
            qudaopjo.setAttribute("iconCls", "scoreAdminIcon");
            qudaopjo.setAttribute("imgUrl", "ScoreAdmin.gif");
            qudaopjo.setAttribute("desc","步骤：选择试卷，点击确定进入成绩管理界面查看考生成绩");
            qudaopjos.Add(qudaopjo);

            // The exam flow group r_2 lists paper publishing 32, scheduling 51 and score lookup
            // 56.
            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_2");
            qudaopPjo.setAttribute("text", ("在线考试流程"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            parentjos.Add(qudaopPjo);

            //
            qudaopjos = new List<JsonObject>();
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "102");
            qudaopjo.setAttribute("text", ("上传学习资料"));
            qudaopjo.setAttribute("iconCls", "userAdminIcon");
            qudaopjo.setAttribute("imgUrl", "Distiller.gif");
            qudaopjo.setAttribute("desc", "步骤：选择课程章节->上传文件");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "61");
            qudaopjo.setAttribute("text", ("安排人员学习"));
            qudaopjo.setAttribute("iconCls", "practiceConfigIcon");
            qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
            qudaopjo.setAttribute("desc", "步骤：指定参加人员（也可以批量指定组或人员）");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "121");
            qudaopjo.setAttribute("text", ("发布调查问卷"));
            qudaopjo.setAttribute("iconCls", "userAdminIcon");
            qudaopjo.setAttribute("imgUrl", "analyse.gif");
            qudaopjo.setAttribute("desc", "步骤：添加问卷->指定参加人员（也可以使用[导入问卷]导入线下问卷）");
            qudaopjos.Add(qudaopjo);

            // The learning flow group r_3 lists material upload 102, study scheduling 61 and
            // questionnaire 121.
            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_3");
            qudaopPjo.setAttribute("text", ("在线学习流程"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            parentjos.Add(qudaopPjo);
        }

        // Department administrators get score 59, study 104 and questionnaire 122 lookups. A user
        // who is both Admin and department administrator receives four groups.
        if (userroles.Contains(ROLE_DEPT))
        {
            qudaopjos = new List<JsonObject>();
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "59");
            qudaopjo.setAttribute("text", ("查询考试成绩"));
            qudaopjo.setAttribute("iconCls", "scoreAdminIcon");
            qudaopjo.setAttribute("imgUrl", "ScoreAdmin.gif");
            qudaopjo.setAttribute("desc", "选择试卷，点击确定进入成绩管理界面查看考生成绩");
            qudaopjos.Add(qudaopjo);
            
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "104");
            qudaopjo.setAttribute("text", ("查询学习情况"));
            qudaopjo.setAttribute("iconCls", "userAdminIcon");
            qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
            qudaopjo.setAttribute("desc", "选择试卷，点击确定进入成绩管理界面查看考生成绩");
            qudaopjos.Add(qudaopjo);

            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "122");
            qudaopjo.setAttribute("text", ("查询问卷调查"));
            qudaopjo.setAttribute("iconCls", "scoreAdminIcon");
            qudaopjo.setAttribute("imgUrl", "analyse.gif");
            qudaopjo.setAttribute("desc", "选择试卷，点击确定进入成绩管理界面查看考生成绩");
            qudaopjos.Add(qudaopjo);

            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_3");
            qudaopPjo.setAttribute("text", ("部门人员管理和成绩查询"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            parentjos.Add(qudaopPjo);
        }
        // Users with neither role get an empty list.
        return parentjos;
    }
    /// <summary>
    /// Desktop shortcuts for medical ui_type. The item-bank group r_1 appears only with
    /// module_ProblemAdmin, while the exam r_2, learning r_4 and statistics r_3 groups are always
    /// added, even with no children. There is no business_auth gate.
    /// </summary>
    List<JsonObject> GetDesktopJson_medical()
    {

        int uid = Convert.ToInt32(Session["LoginUserID"]);
        List<int> userroles = USERROLEManager.GetRoles(uid);
        var menuList = new List<JsonObject>();

        var qudaopjos = new List<JsonObject>();
        var qudaopjo = new JsonObject();
        var qudaopPjo = new JsonObject();

        // The item-bank group depends on the ProblemAdmin module switch.
        if (module_ProblemAdmin)
        {
            // Despite its name, this flag is true for any role id of 0 or more, not only the Admin
            // role.
            bool role_Admin = false;
            foreach (var r in userroles)
            {
                if (r >= 0)
                {
                    role_Admin = true;
                    break;
                }
            }
            // The question-bank settings shortcut goes to any user with a role and uses the
            // problembank_set label.
            if (role_Admin)
            {
                qudaopjos = new List<JsonObject>();
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "12");
                qudaopjo.setAttribute("text", GetLangString("problembank_set"));
                qudaopjo.setAttribute("iconCls", "subjectCourseIcon");
                qudaopjo.setAttribute("imgUrl", "SubjictCourse.gif");
                qudaopjos.Add(qudaopjo);
            }
            // Right 51 grants the new-question shortcut 49, which only the desktop builders offer.
            if (Right.GetRightItem(uid, 51))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "49");
                qudaopjo.setAttribute("text", GetLangString("Newquestions"));
                qudaopjo.setAttribute("iconCls", "problemAdminIcon");
                qudaopjo.setAttribute("imgUrl", "QuestionEdit.gif");
                qudaopjos.Add(qudaopjo);
            }
            // Item-bank management accepts right 51, import, search or statistics.
            if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "43");
                qudaopjo.setAttribute("text", GetLangString("questionsmanagement"));
                qudaopjo.setAttribute("iconCls", "problemAdminIcon");
                qudaopjo.setAttribute("imgUrl", "QuestionEdit.gif");
                qudaopjos.Add(qudaopjo);
            }
            if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "44");
                qudaopjo.setAttribute("text", GetLangString("texttransfer"));
                qudaopjo.setAttribute("iconCls", "textTransferLibIcon");
                qudaopjo.setAttribute("imgUrl", "Distiller.gif");
                qudaopjos.Add(qudaopjo);
            }

            // r_1 is added even when no item-bank child qualified.
            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_1");
            qudaopPjo.setAttribute("text", GetLangString("Itembank"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            menuList.Add(qudaopPjo);
        }
        //考试练习
        qudaopjos = new List<JsonObject>();
        // The exam shortcuts are smart generation 31, arrangement 51, monitoring 52 and marking
        // 54, each with its own right.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
        {
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "31");
            qudaopjo.setAttribute("text", GetLangString("intelligent"));
            qudaopjo.setAttribute("iconCls", "testGenIcon");
            qudaopjo.setAttribute("imgUrl", "NatureTestGen.gif");
            qudaopjos.Add(qudaopjo);

        }

        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "51");
            qudaopjo.setAttribute("text", GetLangString("examinationarrangement"));
            qudaopjo.setAttribute("iconCls", "testOnlineConfigIcon");
            qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
            qudaopjos.Add(qudaopjo);
        }

        if (Right.GetRightItem(uid, 73))
        {
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "52");
            qudaopjo.setAttribute("text", GetLangString("testmonitoring"));
            qudaopjo.setAttribute("iconCls", "testOnlineAdminIcon");
            qudaopjo.setAttribute("imgUrl", "OnlineTestMonitor.gif");
            qudaopjos.Add(qudaopjo);

        }
        if (Right.GetRightItem(uid, 74))
        {
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "54");
            qudaopjo.setAttribute("text", GetLangString("correctingpapers"));
            qudaopjo.setAttribute("iconCls", "testGenIcon");
            qudaopjo.setAttribute("imgUrl", "CorrectPaper.gif");
            qudaopjos.Add(qudaopjo);

        }
        // The exam group is added unconditionally.
        qudaopPjo = new JsonObject();
        qudaopPjo.setAttribute("id", "r_2");
        qudaopPjo.setAttribute("text", GetLangString("Onlineexamination"));
        qudaopPjo.setAttribute("children", qudaopjos.ToArray());
        menuList.Add(qudaopPjo);

        //学习课程
        qudaopjos = new List<JsonObject>();
        // Courseware 102 and library 103 need module_Study and their rights 122/123.
        if (module_Study)
        {
            if (Right.GetRightItem(uid, 122))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "102");
                qudaopjo.setAttribute("text", GetLangString("coursewaremanagement"));
                qudaopjo.setAttribute("iconCls", "testOnlineConfigIcon");
                qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
                qudaopjos.Add(qudaopjo);
            }
            if (Right.GetRightItem(uid, 123))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "103");
                qudaopjo.setAttribute("text", GetLangString("librarymanagement"));
                qudaopjo.setAttribute("iconCls", "testOnlineAdminIcon");
                qudaopjo.setAttribute("imgUrl", "OnlineTestMonitor.gif");
                qudaopjos.Add(qudaopjo);

            }
        }
        if (module_Study)
        {

            // Practice setup 61 is granted here by right 120 and marked as a leaf.
            if (Right.GetRightItem(uid, 120))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "61");
                qudaopjo.setAttribute("text", GetLangString("curriculumpracticesetting"));
                qudaopjo.setAttribute("iconCls", "testOnlineAdminIcon");
                qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
                qudaopjo.setAttribute("leaf",true);
                qudaopjos.Add(qudaopjo);
            }
        }

        // The learning group r_4 is added unconditionally, possibly with an empty children array.
        qudaopPjo = new JsonObject();
        qudaopPjo.setAttribute("id", "r_4");
        qudaopPjo.setAttribute("text", GetLangString("Onlinelearningprocess"));
        qudaopPjo.setAttribute("children", qudaopjos.ToArray());
        menuList.Add(qudaopPjo);

        qudaopjos = new List<JsonObject>();
        // Score management 56 is granted by right 74 on the desktop.
        if (Right.GetRightItem(uid, 74))
        {
            qudaopjo = new JsonObject();
            qudaopjo.setAttribute("id", "56");
            qudaopjo.setAttribute("text", GetLangString("performancemanagement"));
            qudaopjo.setAttribute("iconCls", "shenheSettingIcon");
            qudaopjo.setAttribute("imgUrl", "ScoreAdmin.gif");
            qudaopjos.Add(qudaopjo);
        }


        if (module_ProblemAdmin)
        {
            if (Right.GetRightItem(uid, 64))
            {
                // Entries built with initializers carry imgUrl and iconCls but no leaf flag.
                qudaopjos.Add(new JsonObject() {
                    { "id", "55" },
                { "text",GetLangString("analysispaper") },
                        {"imgUrl", "analyse.gif" },
                    { "iconCls", "PaperAnalyseIcon" }

                });
            }
        }
        //问卷调查
        if (module_Questionnaire)
        {
            // The questionnaire shortcut needs the module switch and right 131.
            if (Right.GetRightItem(uid, 131))
            {
                qudaopjos.Add(new JsonObject() {
                    { "id", "121" },
                    { "text",GetLangString("questionnaireinvestigation") },
                        { "imgUrl", "analyse.gif" },
                    { "iconCls", "userAdminIcon" }
                });
            }
        }
        // The statistics group r_3 is added unconditionally.
        qudaopPjo = new JsonObject();
        qudaopPjo.setAttribute("id", "r_3");
        qudaopPjo.setAttribute("text", GetLangString("statisticalanalysis"));
        qudaopPjo.setAttribute("children", qudaopjos.ToArray());
        menuList.Add(qudaopPjo);

        return menuList;
    }
    /// <summary>
    /// Default desktop shortcuts. The whole list is empty for an Admin whose business rights are
    /// disabled by configuration. Otherwise it holds r_1 (with ProblemAdmin), r_2 (with ExamAdmin),
    /// and r_4 and r_3, which are always added even when empty.
    /// </summary>
    List<JsonObject> GetDesktopJson()
    {

        int uid = Convert.ToInt32(Session["LoginUserID"]);
        List<int> userroles = USERROLEManager.GetRoles(uid);

        // Same Admin and business_auth rule as LoadModules and GetRightJson.
        bool isSupperAdmin = userroles.Contains((int)ROLEINFO.ROLE.Admin);//超级管理员
        bool SystemAdmin_NoBusinessAuth = ConfigManager.GetBoolean("IsSystemAdmin_NoBusinessAuth", false);//是否设置系统管理员不赋予业务权限

        bool business_auth = true;//业务权限
        if (isSupperAdmin && SystemAdmin_NoBusinessAuth)
        {
            business_auth = false;
        }

        var menuList = new List<JsonObject>();

        var qudaopjos = new List<JsonObject>();
        var qudaopjo = new JsonObject();
        var qudaopPjo = new JsonObject();

        if (business_auth)
        {
            // Inside business_auth, the item-bank group depends on the ProblemAdmin switch.
            if (module_ProblemAdmin)
            {
                bool role_Admin = false;
                foreach (var r in userroles)
                {
                    if (r >= 0)
                    {
                        role_Admin = true;
                        break;
                    }
                }
                // Any role id of 0 or more earns the professional settings shortcut 12.
                if (role_Admin)
                {
                    qudaopjos = new List<JsonObject>();
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "12");
                    qudaopjo.setAttribute("text", GetLangString("professionalsetting"));
                    qudaopjo.setAttribute("iconCls", "subjectCourseIcon");
                    qudaopjo.setAttribute("imgUrl", "SubjictCourse.gif");
                    qudaopjos.Add(qudaopjo);
                }
                if (Right.GetRightItem(uid, 51))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "49");
                    qudaopjo.setAttribute("text", GetLangString("Newquestions"));
                    qudaopjo.setAttribute("iconCls", "problemAdminIcon");
                    qudaopjo.setAttribute("imgUrl", "QuestionEdit.gif");
                    qudaopjos.Add(qudaopjo);
                }
                if (Right.GetRightItem(uid, 51) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_SEARCH) || Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_STATISTICS))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "43");
                    qudaopjo.setAttribute("text", GetLangString("questionsmanagement"));
                    qudaopjo.setAttribute("iconCls", "problemAdminIcon");
                    qudaopjo.setAttribute("imgUrl", "QuestionEdit.gif");
                    qudaopjos.Add(qudaopjo);
                }
                if (Right.GetRightItem(uid, (int)RIGHTITEM.PROBLEM_IMPORT))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "44");
                    // Uses the Texttranslation label key for file conversion, unlike the
                    // texttransfer key in the tree builders.
                    qudaopjo.setAttribute("text", GetLangString("Texttranslation"));
                    qudaopjo.setAttribute("iconCls", "textTransferLibIcon");
                    qudaopjo.setAttribute("imgUrl", "Distiller.gif");
                    qudaopjos.Add(qudaopjo);
                }

                // r_1 is added even when no child qualified.
                qudaopPjo = new JsonObject();
                qudaopPjo.setAttribute("id", "r_1");
                qudaopPjo.setAttribute("text", GetLangString("Itembank"));
                qudaopPjo.setAttribute("children", qudaopjos.ToArray());
                menuList.Add(qudaopPjo);
            }

            // The exam group depends on module_ExamAdmin, which only this builder reads.
            if (module_ExamAdmin)
            {
                //考试练习
                qudaopjos = new List<JsonObject>();
                // The paper-creation right adds both smart generation 31 and paper management 32.
                if (Right.GetRightItem(uid, (int)RIGHTITEM.PAPERCREATE))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "31");
                    qudaopjo.setAttribute("text", GetLangString("intelligent"));
                    qudaopjo.setAttribute("iconCls", "testGenIcon");
                    qudaopjo.setAttribute("imgUrl", "NatureTestGen.gif");
                    qudaopjos.Add(qudaopjo);
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "32");
                    qudaopjo.setAttribute("text", GetLangString("papermanagement"));
                    qudaopjo.setAttribute("iconCls", "paperAdminIcon");
                    qudaopjo.setAttribute("imgUrl", "NatureTestGen.gif");
                    qudaopjo.setAttribute("leaf", true);
                    qudaopjos.Add(qudaopjo);
                }
                if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "51");
                    qudaopjo.setAttribute("text", GetLangString("examinationarrangement"));
                    qudaopjo.setAttribute("iconCls", "testOnlineConfigIcon");
                    qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
                    qudaopjos.Add(qudaopjo);
                }
                if (Right.GetRightItem(uid, 73))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "52");
                    qudaopjo.setAttribute("text", GetLangString("testmonitoring"));
                    qudaopjo.setAttribute("iconCls", "testOnlineAdminIcon");
                    qudaopjo.setAttribute("imgUrl", "OnlineTestMonitor.gif");
                    qudaopjos.Add(qudaopjo);
                }
                // r_2 is added even when empty, whenever module_ExamAdmin is on.
                qudaopPjo = new JsonObject();
                qudaopPjo.setAttribute("id", "r_2");
                qudaopPjo.setAttribute("text", GetLangString("Onlineexamination"));
                qudaopPjo.setAttribute("children", qudaopjos.ToArray());
                menuList.Add(qudaopPjo);

            }
            // A new list starts the learning group, so exam children are not carried over.
            qudaopjos = new List<JsonObject>();
            // Courseware 102 and library 103 need module_Study and rights 122/123.
            if (module_Study)
            {
                //学习课程
                if (Right.GetRightItem(uid, 122))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "102");
                    qudaopjo.setAttribute("text", GetLangString("coursewaremanagement"));
                    qudaopjo.setAttribute("iconCls", "testOnlineConfigIcon");
                    qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
                    qudaopjos.Add(qudaopjo);
                }
                if (Right.GetRightItem(uid, 123))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "103");
                    qudaopjo.setAttribute("text", GetLangString("librarymanagement"));
                    qudaopjo.setAttribute("iconCls", "testOnlineAdminIcon");
                    qudaopjo.setAttribute("imgUrl", "OnlineTestMonitor.gif");
                    qudaopjos.Add(qudaopjo);

                }
            }
            if (module_Study)
            {
                // Practice setup 61 depends on right 120 and module_Study.
                if (Right.GetRightItem(uid, 120))
                {
                    qudaopjo = new JsonObject();
                    qudaopjo.setAttribute("id", "61");
                    qudaopjo.setAttribute("text", GetLangString("curriculumpracticesetting"));
                    qudaopjo.setAttribute("iconCls", "testOnlineAdminIcon");
                    qudaopjo.setAttribute("imgUrl", "OnlineTest.gif");
                    qudaopjo.setAttribute("leaf", true);
                    qudaopjos.Add(qudaopjo);
                }
            }
            // The learning group r_4 is added whatever its children.
            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_4");
            qudaopPjo.setAttribute("text", GetLangString("Onlinelearningprocess"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            menuList.Add(qudaopPjo);

            qudaopjos = new List<JsonObject>();

            // Score management is granted by right 74 here.
            if (Right.GetRightItem(uid, 74))
            {
                qudaopjo = new JsonObject();
                qudaopjo.setAttribute("id", "56");
                qudaopjo.setAttribute("text", GetLangString("performancemanagement"));
                qudaopjo.setAttribute("iconCls", "shenheSettingIcon");
                qudaopjo.setAttribute("imgUrl", "ScoreAdmin.gif");
                qudaopjos.Add(qudaopjo);
            }


            // Paper analysis needs the ProblemAdmin switch and right 64.
            if (module_ProblemAdmin)
            {
                if (Right.GetRightItem(uid, 64))
                {
                    qudaopjos.Add(new JsonObject() {
                    { "id", "55" },
                    { "text",GetLangString("analysispaper") },
                        {"imgUrl", "analyse.gif" },
                    { "iconCls", "PaperAnalyseIcon" }

                });
                }
            }
            //问卷调查
            if (module_Questionnaire)
            {
                // The questionnaire shortcut needs the module switch and right 131.
                if (Right.GetRightItem(uid, 131))
                {
                    qudaopjos.Add(new JsonObject() {
                    { "id", "121" },
                    { "text",GetLangString("questionnaireinvestigation") },
                        { "imgUrl", "analyse.gif" },
                    { "iconCls", "userAdminIcon" }
                });
                }
            }
            // The statistics group r_3 is always added inside the business block.
            qudaopPjo = new JsonObject();
            qudaopPjo.setAttribute("id", "r_3");
            qudaopPjo.setAttribute("text", GetLangString("statisticalanalysis"));
            qudaopPjo.setAttribute("children", qudaopjos.ToArray());
            menuList.Add(qudaopPjo);
        }

        // Empty for Admins without business rights; otherwise holds two to four groups.
        return menuList;
    }

    /// <summary>
    /// Icon tree for mirror mode. It is a single group holding the login log 24, arrangement 51,
    /// admission 57 and monitoring 52, each gated by its right or role, and the group is returned
    /// even when empty.
    /// </summary>
    List<JsonObject> GetRightJson_Mirror()
    {
        //用户编号
        int uid = Convert.ToInt32(Session[SessionList.LoginUserID]);

        var parentjos = new List<JsonObject>();

        //用户拥有的功能
        #region//设置
        var jos = new List<JsonObject>();
        JsonObject jo2 = null;

        List<int> userroles = USERROLEManager.GetRoles(uid);
        // The login log is granted by the Admin role or right 1.
        if (userroles.Contains((int)ROLEINFO.ROLE.Admin) || Right.GetRightItem(uid, 1))
        {
            jo2 = new JsonObject()
            {
               {"id","24"},
                {"text",GetLangString("userlog")},
                 { "iconCls", "userAdminIcon" },
                { "leaf", true }
            };
            jos.Add(jo2);
        }
        #endregion

        #region//考试管理
        // Arrangement 51 and admission 57 both depend on TESTARRANGE_ADMIN.
        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            jo2 = new JsonObject()
            {
                {"id",("51")},
                {"text",("<span style='color:#187508;'>"+GetLangString("examinationarrangement")+"</span>") },
                { "iconCls", "testOnlineConfigIcon" },
                { "leaf", true }
            };
            jos.Add(jo2);
        }
        if (Right.GetRightItem(uid, (int)RIGHTITEM.TESTARRANGE_ADMIN))
        {
            jo2 = new JsonObject()
            {
                {"id",("57")},
                {"text",GetLangString("admissionmanagement") },
                { "iconCls", "scoreAdminIcon" },
                { "leaf", true }
            };
            jos.Add(jo2);
        }
        // Monitoring depends on right 73.
        if (Right.GetRightItem(uid, 73))
        {
            jo2 = new JsonObject()
            {
                {"id",("52")},
                  {"text",GetLangString("testmonitoring") },
                { "iconCls", "testOnlineAdminIcon" },
                { "leaf", true }
            };
            jos.Add(jo2);
        }
        // The single parent has no id attribute, unlike the other trees' top-level nodes.
        var jo = new JsonObject()
        {
            {"text","考试" },
            {"children", jos.ToArray() }
        };
        parentjos.Add(jo);
        #endregion

        // Always a one-element list.
        return parentjos;
    }
}
