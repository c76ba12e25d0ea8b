/*
 * Answers posted course requests: Page_Load checks the login timeout, reads the "action" form
 * field and hands off to one handler, and each handler writes a JSON or plain-text reply. The
 * handlers list courses for teachers, students and paper building; list the users who are or are
 * not authorized for a course; save course-user and course-group links; and import students from
 * an Excel sheet on a background thread. The import and its progress polls share Session keys
 * named importStudyStudent*. GetUnPermissionsUserList stores user IDs in Session for
 * CoursePermissionSave, so the list call must come before a save that posts no user IDs. Writes
 * end by removing cache entries so that later reads reload them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.BLL;
using Nature.Model;
using Nature.Plugin;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL.Util;
using System.Web.SessionState;
using System.Threading;

public partial class CommonCmp_Data_Course : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // If the timeout check fails, no branch runs and this page writes nothing, so the
            // client receives an empty body.
            if (CheckUser.checkUserTimeOut())
            {
                // A missing "action" field leaves action null, and every comparison below is
                // false. Writing the literal first ("x".Equals(action)) keeps a null from
                // throwing, and so does the string == operator used in some branches.
                string action = Request.Form["action"];//动作

                if ("getAllCourseBySubID".Equals(action))
                {

                    // One handler serves both the teacher and the student course list. The
                    // "student" argument adds a studyflag filter and lets a session key change
                    // which user the list is built for.
                    getAllCourseBySubID("teacher");
                }
                else if ("GetStudentCourse".Equals(action))
                {
                    getAllCourseBySubID("student");
                }
                else if (Request.Form["action"] == "getSensitiveSubIDsByCourseID")
                {
                    GetSensitiveSubIDsByCourseID();
                }
                else if ("getPaperCourseBySubID".Equals(action))
                {
                    getPaperCourseBySubID();
                }
                else if ("getUnAuthorAllCourseByGroupID".Equals(action))
                {
                    getUnAuthorAllCourseByGroupID();
                }
                else if ("getHasAuthorAllCourseByGroupID".Equals(action))
                {
                    getHasAuthorAllCourseByGroupID();
                }
                else if ("getUnAuthorAllCourseByUserID".Equals(action))
                {
                    getUnAuthorAllCourseByUserID();
                }
                else if ("getHasAuthorAllCourseByUserID".Equals(action))
                {
                    getHasAuthorAllCourseByUserID();
                }
                else if ("getCourseCountsOfKeySubBySubID".Equals(action))
                {
                    getCourseCountsOfKeySubBySubID();
                }
                else if ("isValidStructCourse".Equals(action))
                {
                    isValidStructCourse();
                }
                else if ("importStudents".Equals(action))
                {
                    // The startThread field must be posted here. If it is missing, ToString on
                    // null throws and the outer catch reports the error. Any value other than
                    // "true" means a progress poll.
                    if (Request.Form["startThread"].ToString() == "true")//启动线程导入学生
                    {
                        ThreadStart threadStart = null;
                        string courseIDs = Request.Form["courseIDs"];
                        // An earlier upload step must have stored the Excel path in
                        // Session["fileName"]. If the key is absent, ToString throws before any
                        // progress keys exist.
                        string full_FileName = Session["fileName"].ToString();
                        string passwordPrefix = Request.Form["passwordPrefix"];
                        string isModifyUser = Request.Form["isModifyUser"];
                        int totalCount = 0;
                        HttpSessionState session = Session;

                        VELNEVANPlugin plugin = new VELNEVANPlugin();
                        // The workbook is read on the request thread, so a missing or unreadable
                        // file fails here, in the same request. Only the first table is imported,
                        // and its row count becomes the total that polling compares against.
                        DataSet ds = ExcelUtil.ReadExcel(full_FileName);
                        totalCount = ds.Tables[0].Rows.Count;

                        // The delegate captures the course IDs, the path and the already-read
                        // table, so the worker does not read the request again. After the import
                        // it removes the "exam_student_list" cache entry so later listings include
                        // the new users.
                        threadStart = new ThreadStart(delegate
                        {
                            ImportStudents(courseIDs, full_FileName, ds.Tables[0]);
                            System.Web.HttpRuntime.Cache.Remove("exam_student_list");
                        });

                        // The progress keys are set before the thread starts, so a poll that
                        // arrives at once finds them. For a 50-row sheet it sees total 50 and
                        // current 0 rather than missing keys.
                        Session["importStudyStudentTotalCount"] = totalCount;
                        Session["importStudyStudentCurrent"] = 0;
                        Session["importStudyStudentMsg"] = "";
                        Session["importStudyStudentUserIDs"] = "";

                        // The Thread object is kept in Session so that the poll which sees current
                        // reach total can reach the worker and end it.
                        Session["importStudyStudentThread"] = new Thread(threadStart);
                        ((Thread)Session["importStudyStudentThread"]).Start();
                        Response.Write("{success:true,start:true}");
                    }
                    else // 读取导入结果
                    {
                        // A poll writes either the row counts read so far or, once done, the
                        // collected messages. The next handler down does this.
                        ResponseExportUsersDetails();
                    }
                }
                else if ("coursePermissionsSave".Equals(action))
                {
                    CoursePermissionSave();
                }
                else if (Request.Form["action"] == "getPermissionsUserList")
                {
                    string UserIDs = "0";
                    string type = "getPermissionsUserList";
                    GetPermissionsOrUnUserList(type, UserIDs);
                }
                else if (Request.Form["action"] == "getUnPermissionsUserList")
                {
                    GetUnPermissionsUserList();
                }
                else if (Request.Form["action"] == "delAutherUsers")
                {
                    // Removes authorizations by calling ModifyCourseUser for every course and user
                    // pair. For example, courseIDs "3,7" and userIDs "10,11" give four calls. Type
                    // "courseSetting" passes the CourseRole.管理员 value; any other type passes
                    // CourseRole.学生.
                    bool modified;
                    string userIDs = Request.Form["userIDs"];
                    string courseID = Request.Form["courseIDs"];
                    string type = Request.Form["type"];
                    string[] caIDs = courseID.Split(',');
                    int courseRole = (int)CourseRole.学生;
                    if (type.Equals("courseSetting"))
                    {
                        courseRole = (int)CourseRole.管理员;
                    }
                    // Empty userIDs skips the calls, but the caches are still cleared and success
                    // is still reported. Any non-numeric ID makes Convert.ToInt32 throw, and the
                    // outer catch reports it after the pairs before it have already been
                    // processed.
                    if (!string.IsNullOrEmpty(userIDs))
                    {
                        string[] uIDs = userIDs.Split(',');
                        for (int i = 0; i < caIDs.Length; i++)
                        {
                            for (int j = 0; j < uIDs.Length; j++)
                            {
                                modified = CoursesUserManager.ModifyCourseUser(Convert.ToInt32(uIDs[j]), Convert.ToInt32(caIDs[i]), courseRole);
                            }
                        }
                    }
                    // The cached author-course and course-user tables are dropped so the next
                    // reads rebuild them from the changed rows.
                    CacheManager.Remove_Student_AuthorCourses();
                    CacheManager.Remove("table_CoursesUsers");

                    Response.Write("{\"success\":true}");
                }
            }
        }
        catch (Exception ex)
        {
            // Every handler error ends up here. The "Error" header lets the client detect failure
            // even though the body is plain text rather than JSON, and the log records the stack
            // trace.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "_Course.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// Lists one page of users who are not yet linked to the course, with their group names, and
    /// stores the full unpaged ID list in Session. CoursePermissionSave reads that list when it is
    /// posted no user IDs.
    /// </summary>
    private void GetUnPermissionsUserList()
    {
        string courseIDs = Request.Form["courseIDs"];
        string param = Request.Form["param"];
        // Convert.ToInt32 returns 0 for a null string, so a missing start or limit becomes 0
        // rather than throwing.
        int limit = Convert.ToInt32(Request.Form["limit"]);
        int start = Convert.ToInt32(Request.Form["start"]);
        string type = Request.Form["type"];
        int totalCount = 0;
        int courseRole = (int)CourseRole.学生;

        //为courseBatchAddPeople标志，批量添加失败时，有剔除已有用户的功能。
        if (type.Equals("courseSetting") || "courseAdminBatchAddPeople".Equals(type))
        {
            courseRole = (int)CourseRole.管理员;
        }
        string groupIDs = string.Empty;

        //构造dictionary
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        // The param field is a JSON object of filter values. Keys with empty values are dropped,
        // and the rest are copied as strings into the dictionary passed to the manager.
        if (!string.IsNullOrEmpty(param))
        {
            JsonObject para = (JsonObject)JsonTextParser.ParseText(param);
            foreach (KeyValuePair<string, object> kvp in para.Attributes)
            {
                if (!string.IsNullOrEmpty(kvp.Value.ToString()))
                {
                    //分组之间的关系
                    if (kvp.Key.ToString().Equals("userGroupID") && !kvp.Value.ToString().Equals("root"))
                    {
                        List<int> grpIDs = new List<int>();
                        int pID = Convert.ToInt32(kvp.Value.ToString());
                        grpIDs.Add(pID);
                        bool isConfig = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);
                        if (isConfig)
                        {
                            List<GROUPINFO> glist = CacheManager.GetCache_Groups();
                            GROUPROLEManager.GetTreeChildren(pID, glist, grpIDs);
                        }
                        string childGrpIDs = string.Empty;
                        foreach (int id in grpIDs)
                        {
                            childGrpIDs += id + ",";
                        }
                        dictionary.Add(kvp.Key, childGrpIDs.TrimEnd(','));
                    }
                    else
                    {
                        dictionary.Add(kvp.Key, kvp.Value.ToString());
                    }
                }
            }
        }


        // The login's branch decides which users can be listed. A branch of 0 adds no
        // BranchGroupID filter.
        int userID = LoginChecker.GetUserID();
        USERINFO login = USERManager.GetUserById(userID);

        //分支机构管理员，仅显示起保管辖范围内的用户
        int branchGroupID = login.BranchGroupID;
        // A positive role value adds AdminFlag and limits the list to the login's branch.
        // Otherwise StudyFlag is added, and the branch limit applies unless the
        // User_BranchShowAllStudent setting is true.
        if (courseRole > 0)
        {
            dictionary.Add("AdminFlag", "1");
            if (branchGroupID > 0)
                dictionary.Add("BranchGroupID", branchGroupID.ToString());
        }
        else
        {
            dictionary.Add("StudyFlag", "1");
            bool showAllStudent = ConfigManager.GetBoolean("User_BranchShowAllStudent", false);
            if (!showAllStudent)
            {
                if (branchGroupID > 0)
                    dictionary.Add("BranchGroupID", branchGroupID.ToString());
            }
        }

        List<int> unAuthorizedUserIDs = new List<int>();
        List<USERINFO> list = new List<USERINFO>();
        // The two batch-add types query without a course. Every other type converts courseIDs to
        // one integer, so a comma-separated list fails here.
        if ("courseBatchAddPeople".Equals(type) || "courseAdminBatchAddPeople".Equals(type))
        {
            unAuthorizedUserIDs = CoursesUserManager.GetUnAuthorizedCoursesUsersList(dictionary);
            list = CoursesUserManager.GetUnAuthorizedCoursesUsers(dictionary, start, limit, out totalCount, courseRole);
        }
        else
        {
            //为后续操作保存一个userID的列表
            unAuthorizedUserIDs = CoursesUserManager.GetUnAuthorizedCoursesUsersList(Convert.ToInt32(courseIDs), dictionary);
            list = CoursesUserManager.GetUnAuthorizedCoursesUsers(Convert.ToInt32(courseIDs), dictionary, start, limit, out totalCount, courseRole);
        }
        // This list is fetched without start or limit. The session therefore holds every matching
        // ID, not only the page shown.
        Session["UnAuthorizedCoursesUsersList"] = unAuthorizedUserIDs;

        List<int> listUserIDs = new List<int>();
        foreach (USERINFO u in list)
        {
            listUserIDs.Add(u.UserID);
        }

        // Display fields for all users on this page come from one call. Each user's row is then
        // found by UserID in memory instead of making one query per user.
        DataTable dt_UsersGroups = USERManager.GetUserDisplayFieldsByUserIDs(listUserIDs);
        List<JsonObject> usersList = new List<JsonObject>();
        foreach (USERINFO uui in list)
        {
            USERINFO user = uui;
            JsonObject userJson = new JsonObject();
            userJson.setAttribute("userID", user.UserID);
            userJson.setAttribute("userCode", user.UserCode);
            userJson.setAttribute("userName", user.Name);
            userJson.setAttribute("trueName", user.ChineseName);
            # region 获取用户所属组信息

            // Only the first matching row is used. A user with no row gets an empty userGroup.
            DataRow[] drsUserGrp = dt_UsersGroups.Select("UserID=" + user.UserID);
            string grpFullNames = string.Empty;
            if (drsUserGrp.Length > 0)
            {
                string groupIDs_uu = (DBUtil.DB2Value(drsUserGrp[0]["groupIDs"], "")).ToString();
                grpFullNames = GROUPUSERManager.GetGroupNames(groupIDs_uu, true);
            }
            userJson.setAttribute("userGroup", grpFullNames);
            #endregion
            usersList.Add(userJson);
        }

        // The reply carries the unpaged totalCount next to this page's rows, so the client can
        // page through the results.
        JsonObject jsonUsers = new JsonObject();
        jsonUsers.setAttribute("success", true);
        jsonUsers.setAttribute("totalCount", totalCount);
        jsonUsers.setAttribute("data", usersList.ToArray());
        Response.Write(jsonUsers.ToString());
    }

    /// <summary>
    /// Lists the users linked to one course in the chosen role, with their group names and their
    /// per-course rights. Non-admin callers must themselves be linked to the course.
    /// </summary>
    private void GetPermissionsOrUnUserList(string type, string userIDs)
    {
        string courseIDs = Request.Form["courseIDs"];
        string param = Request.Form["param"];
        int limit = Convert.ToInt32(Request.Form["limit"]);
        int start = Convert.ToInt32(Request.Form["start"]);
        string itype = Request.Form["type"];
        int courseRole = (int)CourseRole.学生;
        // A null type throws. Only "courseSetting" switches the listing to the admin role.
        if (itype.Equals("courseSetting"))
        {
            courseRole = (int)CourseRole.管理员;
        }
        int totalCount;
        List<USERINFO> list = null;

        //构造dictionary
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        // Filter keys with empty values are skipped. Unlike the unauthorized list, userGroupID is
        // passed through as given, without expanding to child groups.
        if (!string.IsNullOrEmpty(param))
        {
            JsonObject para = (JsonObject)JsonTextParser.ParseText(param);
            foreach (KeyValuePair<string, object> kvp in para.Attributes)
            {
                if (!string.IsNullOrEmpty(kvp.Value.ToString()))
                {
                    dictionary.Add(kvp.Key, kvp.Value.ToString());
                }
            }
        }
        #region 权限处理
        int userID = LoginChecker.GetUserID();

        USERINFO login = USERManager.GetUserById(userID);

        List<int> roles = USERROLEManager.GetRoles(userID);
        // Users without the Admin role must have a row for this course in the cached teacher
        // author table. Otherwise they get success false with a message, and the refusal is
        // logged.
        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            DataTable user_course = CacheManager.GetCache_TeacherAuthorCourses();
            // courseIDs is converted to a single integer, so this check and the listing below
            // handle only one course.
            DataRow[] drs = user_course.Select("UserID=" + userID + " and courseID=" + Convert.ToInt32(courseIDs));
            if (drs.Length == 0)
            {
                JsonObject result = new JsonObject();
                result.setAttribute("success", false);
                result.setAttribute("msg", "课程未授权，无法获得授权用户列表！");
                Logger.Log(Logger.LEVEL.ERROR, "_Course.aspx>GetPermissionsOrUnUserList", "用户" + userID + "没有相关课程授权！无法查看课程" + courseIDs + "的授权用户。");
                Response.Write(result.ToString());
                return;
            }
        }
        #endregion

        // The branch filter is added whenever the login has a branch, whatever the role.
        int branchGroupID = login.BranchGroupID;
        if (branchGroupID > 0)
            dictionary.Add("BranchGroupID", Convert.ToString(branchGroupID));

        // The type and userIDs arguments passed in by the caller ("getPermissionsUserList" and
        // "0") are forwarded unchanged to the user query.
        list = USERManager.GetAccreditUser(start, limit, courseIDs, dictionary, type, userIDs, out totalCount, courseRole);

        List<JsonObject> usersList = new List<JsonObject>();

        #region 获取用户的课程权限,配置

        // All user-course rights are loaded once and filtered per user in memory.
        DataTable dt_UserCoursePerms = UserCoursePermissionsManager.GetAllUserCoursePermissions();

        #endregion

        foreach (USERINFO uui in list)
        {
            USERINFO user = uui;
            JsonObject userJson = new JsonObject();
            userJson.setAttribute("userID", user.UserID);
            userJson.setAttribute("userCode", user.UserCode);
            userJson.setAttribute("userName", user.Name);
            userJson.setAttribute("trueName", user.ChineseName);

            #region 获取用户所属组信息，支持多组情况
            string grpFullNames = GROUPUSERManager.GetGroupNames(user.UserID, true);
            userJson.setAttribute("userGroup", grpFullNames);

            #endregion
            #region 获取用户的课程授权
            DataRow[] drs_uCPerms = null;
            // A user with no matching rows gets no rightIDs or rightNames attributes at all,
            // rather than empty strings.
            if (dt_UserCoursePerms.Rows.Count > 0)
            {
                drs_uCPerms = dt_UserCoursePerms.Select("UserID = " + user.UserID + "and courseID=" + Convert.ToInt32(courseIDs));
                if (drs_uCPerms.Length > 0)
                {
                    string rightIDs = string.Empty;
                    string rightNames = string.Empty;

                    // IDs and names are joined with commas in row order. For example, rows with
                    // rightID 2 and 4 named A and B give "2,4" and "A,B" once the trailing comma
                    // is trimmed.
                    for (int i = 0; i < drs_uCPerms.Length; i++)
                    {
                        rightIDs += drs_uCPerms[i]["rightID"].ToString() + ",";
                        rightNames += drs_uCPerms[i]["Name"].ToString() + ",";
                    }
                    userJson.setAttribute("rightIDs", rightIDs.TrimEnd(','));
                    userJson.setAttribute("rightNames", rightNames.TrimEnd(','));
                }
            }
            #endregion
            usersList.Add(userJson);
        }

        JsonObject jsonUsers = new JsonObject();
        jsonUsers.setAttribute("success", true);
        jsonUsers.setAttribute("totalCount", totalCount);
        jsonUsers.setAttribute("data", usersList.ToArray());
        Response.Write(jsonUsers.ToString());

    }

    /// <summary>
    /// Builds the course list shown in the course tree. It filters by subject, search text, branch
    /// and chapter group, copies counts and stats onto each course, and computes per-course option
    /// flags from the viewer's rights.
    /// </summary>
    private void getAllCourseBySubID(string userType)
    {
        int userID = LoginChecker.GetUserID();
        USERINFO login = CacheManager.GetCache_UserInfo(userID);
        int branchGroupID = login.BranchGroupID;
        string currPlugin = ConfigManager.GetConfig("PluginName");
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        int subID = Convert.ToInt32(Request.Form["subID"]);
        // A missing subID also converts to 0. Both become -1, which the in-memory filter treats as
        // no subject filter because it only filters on positive IDs.
        if (subID == 0)
        {
            subID = -1;
        }
        dictionary.Add("SubjectID", subID.ToString());
        if ("student".Equals(userType))
        {
            dictionary.Add("studyflag", "true");

            // In student mode this session key can switch the listed user. The role and right
            // checks below then use the switched ID as well.
            if (Session["PracticeStat_StudentUserID"] != null)
            {
                userID = Convert.ToInt32(Session["PracticeStat_StudentUserID"]);
            }
        }
        string searchStr = Request.Form["searchStr"];
        if (!string.IsNullOrEmpty(searchStr))
        {
            dictionary.Add("searchStr", searchStr);
        }
        // isAdmin matters only when the login has a branch. Either the AllAdmin right or being the
        // branch's admin user limits the list to that branch; other branch users get no branch
        // filter from here.
        bool isAdmin = Right.GetRightItem(userID, (int)RIGHTGROUP.AllAdmin);
        {
            if (branchGroupID > 0)
            {
                if (IsBranchAdmin(branchGroupID, userID))
                {
                    isAdmin = true;
                }
                if (isAdmin)
                {
                    dictionary.Add("BranchGroupID", branchGroupID.ToString());
                }
            }
        }

        List<int> roles = USERROLEManager.GetRoles(userID);
        // A refresh value, from the query string or the form, drops the "all_course_list" cache
        // entry before the courses are read.
        string refresh = Request["refresh"];
        if (!string.IsNullOrEmpty(refresh))
            CacheManager.Remove("all_course_list");
        DataTable statDt = CacheManager.GetCache_CoursesStat();
        List<COURSE> allCourses = COURSEManager.GetAllCourses();
        List<COURSE> list = new List<COURSE>();

        #region 管理员可以显示所有课程，教师只显示本人相关课程
        // Admin-role users are filtered in memory by GetCoursesFromCache, which reads only
        // SubjectID, BranchGroupID and searchStr. Other users go through GetCoursesByUserID, which
        // receives the whole dictionary.
        if (roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            list = GetCoursesFromCache(dictionary);
        }
        else
        {
            list = COURSEManager.GetCoursesByUserID(userID, dictionary);
        }
        #endregion

        string gid = Request["groupID"];
        List<COURSE> listByGroup = new List<COURSE>();
        int gidInt = 0;
        // An empty groupID or "root" leaves gidInt at 0, which turns the chapter filter in the
        // loop below off.
        if (!string.IsNullOrEmpty(gid) && !"root".Equals(gid))
        {
            gidInt = Convert.ToInt32(gid);
            listByGroup = LoadCoursesFromGroupID(gidInt);
        }

        //课程按ID降序
        bool sortByCreatedDesc = ConfigManager.GetBoolean("Course_SortByCreatedDesc", true);
        // Comparing c2 to c1 sorts in descending order. For example, IDs 3, 10 and 7 become 10, 7
        // and 3.
        if (sortByCreatedDesc)
        {
            list.Sort(new Comparison<COURSE>(delegate (COURSE c1, COURSE c2)
            {
                return c2.CourseID.CompareTo(c1.CourseID);
            }));
        }

        //获得题目数量，题目和资源数量
        foreach (COURSE c_temp in list)
        {
            // The per-user list gets ProblemCount, ResourceCount and Locked from the full course
            // list. A course missing from that list keeps its own values.
            COURSE cour = allCourses.Find(delegate (COURSE c) { return c.CourseID == c_temp.CourseID; });
            if (cour != null)
            {
                c_temp.ProblemCount = cour.ProblemCount;
                c_temp.ResourceCount = cour.ResourceCount;
                c_temp.Locked = cour.Locked;
            }
        }
        #region 权限处理

        // The rights are read once, before the loop, and reused for every course.
        bool isAllOption = Right.GetRightItem(userID, (int)RIGHTGROUP.CourseAllOption);
        bool isEditDelRight = Right.GetRightItem(userID, (int)RIGHTGROUP.CourseUserEditDelete);
        bool isAuthen = Right.GetRightItem(userID, (int)RIGHTGROUP.CourseUserAuthen);
        bool isAdminContent = Right.GetRightItem(userID, (int)RIGHTGROUP.AdminCourseContent);
        bool isAdminFeature = Right.GetRightItem(userID, (int)RIGHTGROUP.AdminCourseFeature);
        JsonObject result = new JsonObject();
        List<JsonObject> courseList = new List<JsonObject>();
        List<int> listCourID = new List<int>();
        string category = Request.Form["category"];
        foreach (COURSE cour in list)
        {
            #region 根据章节筛选
            // With a group chosen, only courses whose key subject maps to one of the group's child
            // chapters are kept.
            if (gidInt > 0)
            {
                COURSE c3 = listByGroup.Find(delegate (COURSE c) { return c.CourseID == cour.CourseID; });
                if (c3 == null)
                    continue;
            }
            #endregion
            #region 过滤冻结机构禁用课程
            bool isConfig = false;
            // For a branch user, a course whose CreateID is 0 and whose branch differs from the
            // user's is marked frozen. Under the BRALELORPlugin plugin nothing is frozen.
            if (branchGroupID > 0)
            {
                isConfig = cour.CreateID == 0 && !(cour.BranchGroupID == branchGroupID);

            }
            if ("BRALELORPlugin".Equals(currPlugin))//只有自建课程在起保单独权限处理
            {
                isConfig = false;
            }
            //引入资源下添加课程，包含有相关发布资源的课程
            if ("resourcecourse".Equals(category) && cour.ResourceCount == 0)
            {
                continue;
            }
            #endregion

            JsonObject courseJson = new JsonObject();
            courseJson.setAttribute("courseID", cour.CourseID.ToString());
            string coursename = cour.Name;

            // Courses with Locked equal to 3 are left out of the reply entirely.
            if (cour.Locked == 3)
            {
                continue;
            }
            courseJson.setAttribute("courseName", coursename);
            courseJson.setAttribute("courseDesc", cour.Description.ToString());
            courseJson.setAttribute("courseCode", cour.CourseCode);
            courseJson.setAttribute("keySubjectID", cour.KeySubjectID);
            //课程题目分布情况：开始时间、最后修改时间、曾经是否有题目

            int cIDForStat = cour.CourseID;

            courseJson.setAttribute("hasProblem", true);
            courseJson.setAttribute("subjectName", cour.KeySubjectName);
            courseJson.setAttribute("locked", cour.Locked);
            // If several stat rows match, the last one wins. With none, problemCount and the dates
            // are simply absent, while hasProblem is still true.
            DataRow[] drs = statDt.Select("courseid=" + cour.CourseID);
            foreach (DataRow dr in drs)
            {
                courseJson.setAttribute("problemCount", dr["ProblemCount"]);
                DateTime? minUpdate = DBUtil.DBDateTime2Null(dr["MinUpdated"]);
                DateTime? maxUpdate = DBUtil.DBDateTime2Null(dr["MaxUpdated"]);
                courseJson.setAttribute("problemCreateDate", !minUpdate.HasValue ? "" : minUpdate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                courseJson.setAttribute("problemUpdateDate", !maxUpdate.HasValue ? "" : maxUpdate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            bool isEditDel = false;
            bool isAuthenOption = false;
            bool isAdminContentOption = false;
            bool isAdminFeatureOption = false;
            bool isFrozenOption = false;
            // CourseAllOption grants every option. Without it, CourseUserEditDelete allows edit
            // and delete only on courses the viewer created. The authorize, content and feature
            // rights each add their own flag independently of the edit right.
            if (isAllOption)
            {
                isEditDel = true;
                isAuthenOption = true;
                isAdminContentOption = true;
                isAdminFeatureOption = true;
            }
            else if (isEditDelRight)
            {
                isEditDel = cour.CreateID.Equals(userID);
            }

            if (isAuthen)
            {
                isAuthenOption = true;
            }
            if (isAdminContent)
            {
                isAdminContentOption = true;
            }
            if (isAdminFeature)
            {
                isAdminFeatureOption = true;
            }
            // A frozen course loses content, feature and edit/delete options but keeps isAuthen.
            // For example, a user holding every right sees only isAuthen and isFrozen as true on
            // such a course.
            if (isConfig)
            {
                isFrozenOption = true;
                isAdminContentOption = false;
                isAdminFeatureOption = false;
                isEditDel = false;
            }
            JsonObject jsonOpt = new JsonObject();
            jsonOpt.setAttribute("isEditDel", isEditDel);
            jsonOpt.setAttribute("isAuthen", isAuthenOption);
            jsonOpt.setAttribute("isAdminContent", isAdminContentOption);
            jsonOpt.setAttribute("isAdminFeature", isAdminFeatureOption);
            jsonOpt.setAttribute("isFrozen", isFrozenOption);
            //sysadmin 全部编辑功能。 考试管理员，章节管理员，特色栏目管理员 各自按权限配置。
            courseJson.setAttribute("OptionsBehavior", jsonOpt);
            listCourID.Add(cIDForStat);
            courseList.Add(courseJson);
        }
        #endregion
        # region 产品化定制----行政执法课程添加相关信息
        // Only the TALNOZAPlugin plugin adds exam-plan fields and teacher names. It does this
        // after filtering, so that only the courses being returned are queried.
        if ("TALNOZAPlugin".Equals(currPlugin))
        {
            if (listCourID.Count > 0)
            {
                // The IN list is built from integer course IDs. Exam-plan rows are joined on the
                // course's coursesn column, not on its ID.
                string str = "select c.courseid,TOTALPERIOD,KHLB,KCXZ from course c inner join talnoza_examplan ep " +
                           "on c.coursesn=ep.courseid where c.courseid in (" + Util.Join(listCourID) + ")";
                IDBHelper helper = DBUtil.GetInstance();
                DataTable dataTable = new DataTable();
                helper.Fill(dataTable, str);
                DataTable coursesUsers = CacheManager.GetCache_TeacherAuthorCourses();
                foreach (JsonObject jo in courseList)
                {
                    int courseID = Convert.ToInt32(jo.getAttribute("courseID"));

                    DataRow[] drs = dataTable.Select("courseid=" + courseID);
                    if (drs.Length > 0)
                    {
                        string course_hour = (DBUtil.DB2Value(drs[0]["TOTALPERIOD"], "")).ToString();
                        string exam_mode = (DBUtil.DB2Value(drs[0]["KHLB"], "")).ToString();
                        string compulsory = (DBUtil.DB2Value(drs[0]["KCXZ"], "")).ToString();

                        jo.setAttribute("course_hour", course_hour);
                        jo.setAttribute("exam_mode", exam_mode);
                        jo.setAttribute("compulsory", compulsory);
                    }
                    // Teacher names come from the cached teacher author table, with one user-info
                    // lookup per linked user. A course with none gets an empty string.
                    DataRow[] dRows = coursesUsers.Select("courseid=" + courseID);
                    string teacherNames = string.Empty;
                    if (dRows.Length > 0)
                    {
                        foreach (DataRow dr in dRows)
                        {
                            int uid = Convert.ToInt32(dr["UserID"]);
                            string uname = CacheManager.GetCache_UserInfo(uid).ChineseName;
                            teacherNames += uname + ",";
                        }
                        teacherNames = teacherNames.TrimEnd(',');
                    }
                    jo.setAttribute("teacherNames", teacherNames);
                }
            }
        }
        #endregion

        // totalCount is the count before the group, category and lock filters, so it can be larger
        // than the number of entries in data.
        result.setAttribute("totalCount", list.Count);
        result.setAttribute("success", true);
        result.setAttribute("code", 0);
        result.setAttribute("data", courseList.ToArray());
        Response.Write(result.ToString());
    }
    /// <summary>
    /// Filters the full course list in memory. A positive subject must match KeySubjectID. A
    /// positive branch lets through courses with branch 0 or that branch; for branch 4, courses
    /// with branch 0 and 4 pass and branch 2 is dropped. Search text must appear, case-sensitively,
    /// in the name or the course code.
    /// </summary>
    private List<COURSE> GetCoursesFromCache(Dictionary<string, string> para)
    {
        List<COURSE> clist = COURSEManager.GetAllCourses();

        int subjectID = 0;
        int branchID = 0;
        string filterName = string.Empty;
        bool studyFlag = false;

        if (para.ContainsKey("SubjectID"))
        {
            subjectID = Convert.ToInt32(para["SubjectID"]);
        }
        if (para.ContainsKey("BranchGroupID"))
        {
            branchID = Convert.ToInt32(para["BranchGroupID"]);
        }
        if (para.ContainsKey("searchStr"))
        {
            filterName = para["searchStr"];
        }

        List<COURSE> list = clist.FindAll(delegate (COURSE c)
        {
            bool flag = true;
            if (subjectID > 0)
            {
                if (c.KeySubjectID != subjectID)
                {
                    return false;
                }
            }
            if (branchID > 0)
            {
                if (c.BranchGroupID != 0 && c.BranchGroupID != branchID)
                    return false;
            }
            if (!string.IsNullOrEmpty(filterName))
            {
                if (c.Name.Contains(filterName) || c.CourseCode.Contains(filterName))
                {
                    return true;
                }
                else
                    return false;
            }
            if (studyFlag)
            {
                return true;
            }
            return flag;
        });

        return list;

    }

    /// <summary>
    /// Maps the child groups of groupID to subjects whose SubjectCode equals the group's GroupCode,
    /// for groups whose Type is non-empty. It then returns every course whose KeySubjectID is one
    /// of those subjects.
    /// </summary>
    private List<COURSE> LoadCoursesFromGroupID(int groupID)
    {
        List<SUBJECT> subList = CacheManager.GetCache_AllSubjects();
        List<GROUPINFO> groupList = CacheManager.GetCache_Groups();
        List<COURSE> list = COURSEManager.GetAllCourses();
        //存放子章节列表
        List<int> childGroupIDs = new List<int>();
        childGroupIDs = GROUPINFOManager.GetGroupIDsByParentID(groupID);

        List<int> list_subjectIDs = new List<int>();

        foreach (int childID in childGroupIDs)
        {
            GROUPINFO gnode = groupList.Find(delegate (GROUPINFO g) { return g.GroupID == childID; });
            SUBJECT sub = subList.Find(delegate (SUBJECT s)
            {
                return !string.IsNullOrEmpty(gnode.Type) && gnode.GroupCode == s.SubjectCode;
            });
            if (sub != null)
            {
                list_subjectIDs.Add(sub.SubjectID);
            }
        }

        List<COURSE> listByGroup = list.FindAll(delegate (COURSE c)
        {
            return list_subjectIDs.Contains(c.KeySubjectID);
        });
        return listByGroup;
    }

    /// <summary>
    /// 判断是否为机构用户管理员
    /// </summary>
    /// <param name="branchGroupID">机构ID</param>
    /// <param name="userID">用户ID</param>
    /// <returns></returns>
    private bool IsBranchAdmin(int branchGroupID, int userID)
    {
        List<GROUPINFO> groupList = CacheManager.GetCache_Groups();

        //查询机构分块  判断该用户是否为该机构的管理员
        GROUPINFO g1 = groupList.Find(delegate (GROUPINFO g) { return g.GroupID == branchGroupID; });
        USERINFO login = CacheManager.GetCache_UserInfo(userID);
        if (login != null && g1 != null)
        {
            // A user counts as the branch's admin when their UserCode equals the branch group's
            // GroupCode. A missing user or group gives false.
            return (login.UserCode == g1.GroupCode);
        }
        return false;
    }

    /// <summary>
    /// Lists courses for paper assembly, dropping courses marked by Locked above 1 and courses with
    /// no problems.
    /// </summary>
    private void getPaperCourseBySubID()
    {
        int userID = LoginChecker.GetUserID();
        int branchGroupID = LoginChecker.GetBranchGroupID();

        List<int> roles = USERROLEManager.GetRoles(userID);
        //admin可以看到所有课程
        if (roles.Contains((int)ROLEINFO.ROLE.Admin) && branchGroupID == 0)
        {
            userID = 0;
            CacheManager.Remove("all_course_list");
        }

        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        dictionary.Add("AdminFlag", "1");
        dictionary.Add("SortField", "CourseID");
        string searchType = Request.Form["searchType"];
        string subID = Request.Form["subID"];

        // searchType "subCourse" filters on SubjectID and anything else filters on KeySubjectID.
        // "0" becomes "-1" in both cases, and an empty subID adds neither filter.
        if (!string.IsNullOrEmpty(subID))
        {
            if (subID == "0")
            {
                subID = "-1";
            }
            if (searchType == "subCourse")
            {
                dictionary.Add("SubjectID", subID);
            }
            else
            {
                dictionary.Add("KeySubjectID", subID);
            }
        }
        string searchStr = Request.Form["searchStr"];
        if (!string.IsNullOrEmpty(searchStr))
        {
            dictionary.Add("searchStr", searchStr);
        }
        // When the Admin switch above happened, this right check runs for user 0.
        bool isAdmin = Right.GetRightItem(userID, (int)RIGHTGROUP.AllAdmin);

        {
            if (branchGroupID > 0)
            {
                if (IsBranchAdmin(branchGroupID, userID))
                {
                    isAdmin = true;
                }
                if (isAdmin)
                {
                    dictionary.Add("BranchGroupID", branchGroupID.ToString());
                }
            }
        }
        List<COURSE> allCourses = COURSEManager.GetAllCourses();
        List<COURSE> list = COURSEManager.GetCoursesByUserID(userID, dictionary);


        JsonObject jsonCourses = new JsonObject();
        List<JsonObject> coursesList = new List<JsonObject>();
        foreach (COURSE cour in list)
        {
            if (cour.Locked > 1)//不显示课程删除、导出考生
            {
                continue;
            }
            // ProblemCount comes from the full course list. A course with zero or fewer problems
            // is skipped.
            COURSE c = allCourses.Find(delegate (COURSE c_temp) { return c_temp.CourseID == cour.CourseID; });
            cour.ProblemCount = c.ProblemCount;
            if (cour.ProblemCount <= 0)
            {
                continue;
            }
            JsonObject courseJson = new JsonObject();

            courseJson.setAttribute("courseID", cour.CourseID.ToString());
            courseJson.setAttribute("courseName", cour.Name.ToString());
            courseJson.setAttribute("courseDesc", cour.Description.ToString());
            courseJson.setAttribute("courseCode", cour.CourseCode);


            int cIDForStat = cour.CourseID;

            courseJson.setAttribute("hasProblem", true);
            courseJson.setAttribute("problemCount", cour.ProblemCount);
            courseJson.setAttribute("subjectName", cour.KeySubjectName);
            coursesList.Add(courseJson);
        }
        // totalCount here is the number of all courses, not the number returned in data.
        jsonCourses.setAttribute("totalCount", allCourses.Count);
        jsonCourses.setAttribute("success", true);
        jsonCourses.setAttribute("data", coursesList.ToArray());
        Response.Write(jsonCourses.ToString());
    }

    /// <summary>
    /// The JSON text comes from SubjectCourseManager and is written through unchanged. The user is
    /// always the session's LoginUserID.
    /// </summary>
    private void getUnAuthorAllCourseByGroupID()
    {
        string subID = Request.Form["subID"];
        string authorCourseIDs = Request.Form["authorCourseIDs"];
        int userID = Convert.ToInt32(Session["LoginUserID"]);
        string jsonText = SubjectCourseManager.GetNonHasCourse(Convert.ToInt32(subID), authorCourseIDs, userID);
        Response.Write(jsonText);
    }

    private void getHasAuthorAllCourseByGroupID()
    {
        string groupID = Request.Form["groupID"];
        string jsonText = SubjectCourseManager.GetHasCourse(Convert.ToInt32(groupID));
        Response.Write(jsonText);
    }

    /// <summary>
    /// The posted userID is read, but the lookup uses the session's LoginUserID instead.
    /// </summary>
    private void getUnAuthorAllCourseByUserID()
    {
        string userID = Request.Form["userID"];
        string subID = Request.Form["subID"];
        string authorCourseIDs = Request.Form["authorCourseIDs"];
        string session_userid = Session["LoginUserID"].ToString();
        string jsonText = SubjectCourseManager.GetNonHasCourse(Convert.ToInt32(subID), authorCourseIDs, Convert.ToInt32(session_userid));
        Response.Write(jsonText);
    }

    private void getHasAuthorAllCourseByUserID()
    {
        string userID = Request.Form["userID"];
        // With no posted userID, the practice-login session key supplies it. If that key is also
        // absent, ToString throws and the outer catch reports it.
        if (string.IsNullOrEmpty(userID))
        {
            userID = Session[SessionList.Practice_LoginUserID].ToString();
        }
        string jsonText = SubjectCourseManager.GetHasCourseByUserID(Convert.ToInt32(userID));
        Response.Write(jsonText);
    }

    private void GetSensitiveSubIDsByCourseID()
    {
        string sensitiveSubIDs = string.Empty;
        int courseID = Convert.ToInt32(Request.Form["courseID"]);
        List<int> SensitiveSubIDs = Cour_SubManager.GetSubjectIDs(courseID);

        if (SensitiveSubIDs.Count == 0)
        {
            sensitiveSubIDs = "[]";
        }
        else
        {
            string[] castArr = Array.ConvertAll<int, string>(SensitiveSubIDs.ToArray(), delegate (int from) { return from.ToString(); });
            // The ID list is sent as a quoted string, not a JSON array. For example, subjects 3
            // and 5 give sensitiveSubIDs:"[3,5]", and no subjects give "[]".
            sensitiveSubIDs = "[" + string.Join(",", castArr) + "]";
        }
        Response.Write("{success:true,sensitiveSubIDs:\"" + sensitiveSubIDs + "\"}");
    }

    private void getCourseCountsOfKeySubBySubID()
    {
        string subID = Request.Form["subID"];
        int courseCounts = COURSEManager.GetCourseBySubID(Convert.ToInt32(subID));
        // The reply is a bare number, not JSON.
        Response.Write(courseCounts.ToString());
    }

    private void isValidStructCourse()
    {
        string courseID = Request.Form["courseID"];
        List<int> contentIDs = CONTENTManager.GetIDsByCouID(Convert.ToInt32(courseID));
        bool isValid = FEATUREManager.isValidFeaturesByCourseID(Convert.ToInt32(courseID));

        // A course is valid only when it has at least one content ID and its features pass the
        // feature check.
        if (contentIDs.Count > 0 && isValid)
        {
            Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            Response.Write(JsonUtil.JSONFALSE);
        }
    }

    /// <summary>
    /// Saves course authorizations. It checks the caller's access to every posted course first,
    /// then replaces course-group links, adds course-user links by role, clears the caches and logs
    /// the action.
    /// </summary>
    private void CoursePermissionSave()
    {
        int userID = LoginChecker.GetUserID();
        string userIDs = Request.Form["userIDs"];
        string groupIDs = Request.Form["groupIDs"];
        string courseIDs = Request.Form["courseIDs"];

        string type = Request.Form["type"];

        string[] courseID = courseIDs.Split(',');
        #region 权限检验
        List<int> roles = USERROLEManager.GetRoles(userID);
        // Callers with neither the Admin role nor the AllAdmin right must be linked to every
        // posted course. The first course that fails stops the save before anything is changed.
        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))//非管理员
        {
            if (!Right.GetRightItem(userID, (int)RIGHTGROUP.AllAdmin))
            {
                DataTable user_course = CacheManager.GetCache_TeacherAuthorCourses();

                foreach (string c in courseID)
                {
                    DataRow[] drs = user_course.Select("UserID=" + userID + " and courseID=" + Convert.ToInt32(c));
                    if (drs.Length == 0)
                    {
                        JsonObject result = new JsonObject();
                        result.setAttribute("success", false);
                        result.setAttribute("msg", "课程未授权，无法获得授权用户列表！");
                        Logger.Log(Logger.LEVEL.ERROR, "_Course.aspx>CoursePermissionSave", "用户" + userID + "没有相关课程授权！无法修改课程" + c + "的授权用户。");
                        Response.Write(result.ToString());
                        return;
                    }
                }
            }
        }
        #endregion
        //清除课程班级的所有对应
        if (groupIDs != null)
        {
            string[] groupID = groupIDs.Split(',');
            for (int j = 0; j < courseID.Length; j++)
            {
                bool rGroup = COURSEGROUPManager.DelCourseGroupByCourseID(Convert.ToInt32(courseID[j]));
            }
        }
        //-----------------课程存在授权用户-----------------
        if (!string.IsNullOrEmpty(userIDs))
        {
            string[] userIDArray = userIDs.Split(',');
            for (int i = 0; i < courseID.Length; i++)
            {
                for (int j = 0; j < userIDArray.Length; j++)
                {
                    //学员课程设置
                    if ("courseSetting".Equals(type) || "courseAdminBatchAddPeople".Equals(type))
                    {
                        bool result = CoursesUserManager.AddCourseUser_Admin(Convert.ToInt32(userIDArray[j]), Convert.ToInt32(courseID[i]));
                    }
                    else if (!"courseAdminBatchAddPeople".Equals(type))//课程管理员课程设置
                    {
                        bool result = CoursesUserManager.AddCourseUser_Student(Convert.ToInt32(userIDArray[j]), Convert.ToInt32(courseID[i]));
                    }
                }
            }
            // Only the course-user cache is dropped here. The author-course caches are dropped at
            // the end for both paths.
            CacheManager.Remove("table_CoursesUsers");
        }
        //------------课程不存在授权用户------------
        else
        {
            //班级下不存在用户时，从UnAuthorizedCoursesUsersList取授权用户，该List由GetUnPermissionsUserList（）获取课程不存在的授权用户列表。
            //当添加班级、用户有重复时，不进行提示，直接添加用户。
            List<int> unAuthorizedUserIDs = (List<int>)Session["UnAuthorizedCoursesUsersList"];
            // If GetUnPermissionsUserList has not run in this session, the list is null, Count
            // throws, and the outer catch reports the error after the group links are already
            // deleted.
            if ("courseSetting".Equals(type) || "courseAdminBatchAddPeople".Equals(type))
            {
                for (int i = 0; i < courseID.Length; i++)
                {
                    for (int j = 0; j < unAuthorizedUserIDs.Count; j++)
                    {
                        bool result = CoursesUserManager.AddCourseUser_Admin(Convert.ToInt32(unAuthorizedUserIDs[j]), Convert.ToInt32(courseID[i]));
                    }
                }
            }
            else
            {
                for (int i = 0; i < courseID.Length; i++)
                {
                    for (int j = 0; j < unAuthorizedUserIDs.Count; j++)
                    {
                        bool result = CoursesUserManager.AddCourseUser_Student(Convert.ToInt32(unAuthorizedUserIDs[j]), Convert.ToInt32(courseID[i]));
                    }
                }
            }
            CacheManager.Remove("table_CoursesUsers");
        }


        // A session dictionary, stored elsewhere, drives the group relinking. If it is missing
        // while groupIDs is posted, the foreach throws.
        Dictionary<int, List<int>> groupCoursesList = (Dictionary<int, List<int>>)Session["DifferenceGroupList"];
        if (groupIDs != null)
        {
            string[] groupID = groupIDs.Split(',');

            foreach (KeyValuePair<int, List<int>> kvp in groupCoursesList)
            {
                List<int> courseIDTemp = kvp.Value;

                // Posted "" splits to one empty entry, which skips the posted-ID pass but still
                // runs the stored-list pass below.
                if (!string.IsNullOrEmpty(groupID[0]))
                {
                    if ("courseSetting".Equals(type) || "courseAdminBatchAddPeople".Equals(type))
                    {
                        for (int j = 0; j < groupID.Length; j++)
                        {
                            // Posted IDs already in the entry's list are skipped because the next
                            // pass adds them, so each ID is passed once. For example, posted "1,2"
                            // with a stored list [2,5] passes 1 here and 2 and 5 below.
                            if (!courseIDTemp.Contains(Convert.ToInt32(groupID[j])))
                            {
                                bool r = COURSEGROUPManager.AddCourseGroup_Admin(Convert.ToInt32(groupID[j]), kvp.Key);
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < groupID.Length; j++)
                        {
                            if (!courseIDTemp.Contains(Convert.ToInt32(groupID[j])))
                            {
                                bool r = COURSEGROUPManager.AddCourseGroup_Student(Convert.ToInt32(groupID[j]), kvp.Key);
                            }
                        }

                    }

                }

                if ("courseSetting".Equals(type) || "courseAdminBatchAddPeople".Equals(type))
                {
                    for (int j = 0; j < courseIDTemp.Count; j++)
                    {
                        bool r = COURSEGROUPManager.AddCourseGroup_Admin(Convert.ToInt32(courseIDTemp[j]), kvp.Key);
                    }
                }
                else
                {
                    for (int j = 0; j < courseIDTemp.Count; j++)
                    {
                        bool r = COURSEGROUPManager.AddCourseGroup_Student(Convert.ToInt32(courseIDTemp[j]), kvp.Key);
                    }
                }


            }
            CacheManager.Remove("table_CoursesGroups");

        }
        CacheManager.Remove_Student_AuthorCourses();
        CacheManager.Remove_Teacher_AuthorCourses();

        // The log detail is a hand-built JSON string of the posted course and user IDs.
        USERLOGManager.InsertUserLog(userID, DateTime.Now, Request.UserHostAddress, UserLogAction.Course_Permission, "为课程批量授权用户。", "{courseIDs:\"" + courseIDs + "\",userIDs:\"" + userIDs + "\"}");

        Response.Write("{\"success\":true}");
    }

    #region 导入学生，支持线程
    /// <summary>
    /// 导入学生，支持线程
    /// </summary>
    /// <param name="dt"></param>
    [Obsolete]
    private void ImportStudents(string courseIDs, string fileName, DataTable dt)
    {
        try
        {
            int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);

            int userBranchGroupID = CacheManager.GetCache_UserInfo(userID).BranchGroupID;

            // The importer's branch is set in ConfigManager before any settings are read below.
            ConfigManager.BranchGroupID = Convert.ToInt32(userBranchGroupID);

            List<string> cols = new List<string>();
            for (int j = 0; j < dt.Columns.Count; j++)
            {

                try
                {
                    cols.Add(dt.Columns[j].ColumnName);
                }
                catch (Exception exe)
                {
                    string col_exception_message = exe.Message;
                }

            }

            // The setting maps Excel headers to the fields name, chinesename, usercode and
            // groupname, plus an optional password. When the setting is empty, the built-in
            // mapping is used.
            string importExcelCols = ConfigManager.GetConfig(ConfigManager.ImportStudents_ExcelColumns);
            if (string.IsNullOrEmpty(importExcelCols))
            {
                importExcelCols = "{name:\"登录名\",chinesename:\"真实姓名\",usercode:\"用户编码\",groupname:\"用户组\"}";
            }

            JsonObject jsonCols = (JsonObject)JsonTextParser.ParseText(importExcelCols);

            String col_loginName = jsonCols.getAttribute("name").ToString();
            String col_trueName = jsonCols.getAttribute("chinesename").ToString();
            String col_userCoche = jsonCols.getAttribute("usercode").ToString();
            String col_groupName = jsonCols.getAttribute("groupname").ToString();
            String col_password = string.Empty;
            if (jsonCols.ContainsKey("password"))
                col_password = jsonCols.getAttribute("password").ToString();

            // LastIndexOf means that when a header appears twice, the rightmost column is used.
            int c_idx_login = cols.LastIndexOf(col_loginName);
            int c_idx_true = cols.LastIndexOf(col_trueName);
            if (c_idx_true < 0)
                c_idx_true = cols.LastIndexOf("姓名");
            int c_idx_code = cols.LastIndexOf(col_userCoche);
            int c_idx_grp = -1;
            int c_idx_pswd = -1;
            if (!string.IsNullOrEmpty(col_groupName))
            {
                c_idx_grp = cols.LastIndexOf(col_groupName);
            }
            if (!string.IsNullOrEmpty(col_password))
            {
                c_idx_pswd = cols.LastIndexOf(col_password);
            }

            // With no login column, the code column stands in for it. If both are missing, a
            // message is recorded and current is set to the total so the polling loop finishes.
            if(c_idx_login==-1)
            {
                if (c_idx_code == -1)
                {
                    Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "找不到" + col_loginName + "列，无法导入用户！<br/>";
                    Session["importStudyStudentCurrent"] = dt.Rows.Count;
                    return;
                }
                else
                {
                    c_idx_login = c_idx_code;
                }
            }

            // Missing name, code and password columns fall back to the login column. For a sheet
            // with only a login column, all four fields come from one cell, so the password equals
            // the login name.
            if (c_idx_true == -1) c_idx_true = c_idx_login;
            if (c_idx_code == -1) c_idx_code = c_idx_login;
            if (c_idx_pswd == -1) c_idx_pswd = c_idx_login;//excel没密码列时，登录名作为密码

            string[] courseID = courseIDs.Split(',');

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                string loginName = (DBUtil.DB2Value(dr[c_idx_login], "")).ToString();
                if (!string.IsNullOrEmpty(loginName))
                {
                    // Only ASCII letters and digits are accepted. A rejected row adds a message
                    // and skips the progress update at the end of the loop.
                    if (!Regex.Match(loginName, @"^[0-9a-zA-Z]*$").Success)
                    {
                        Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "用户名必须由字母或数字组成！<br/>";
                        continue;
                    }
                    #region  Task Progress

                    string errmsg = string.Empty;
                    #endregion
                    char[] ch = loginName.ToCharArray();

                    # region 逻辑判断
                    #region 用户存在，更新后续设置

                    // The lookup uses the raw login name, while new users below are saved under
                    // the branch-prefixed name.
                    USERINFO user = USERManager.GetUserByName(loginName);

                    if (user != null)
                    {
                        try
                        {
                            // An existing user is added to the courses when the session branch is
                            // 0 or matches the user's branch. Otherwise the account is reported as
                            // taken by another branch.
                            if (Convert.ToInt32(Session["BranchGroupID"]) == 0 || user.BranchGroupID == Convert.ToInt32(Session["BranchGroupID"]))
                            {
                                Session["importStudyStudentUserIDs"] = Session["importStudyStudentUserIDs"] + user.UserID.ToString() + ",";
                                for (int j = 0; j < courseID.Length; j++)
                                {
                                    bool result = CoursesUserManager.AddCourseUser_Student(user.UserID, Convert.ToInt32(courseID[j]));
                                }
                                Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "用户:" + loginName + "已经存在，添加到课程中<br/>";
                            }
                            else
                            {
                                Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "用户:" + loginName + "已经存在，账号已经被其他机构占用！<br/>";
                            }
                        }
                        catch
                        {
                            Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "用户:" + loginName + "已经添加到本次考试中了！<br/>";
                        }
                    }
                    #endregion
                    #region 新建用户权限、班组配置
                    else
                    {
                        try
                        {
                            USERINFO poco = new USERINFO();
                            // New users get the branch code prefix on both their login name and
                            // their user code. The password cell is stored as it is.
                            string loginName_newUser = USERManager.AddBranchCodePrefix(loginName);
                            poco.Name = loginName_newUser;
                            poco.ChineseName = (DBUtil.DB2Value(dr[c_idx_true], "")).ToString();
                            string userCode = (DBUtil.DB2Value(dr[c_idx_code], "")).ToString();
                            poco.UserCode = USERManager.AddBranchCodePrefix(userCode);
                            poco.Password = (DBUtil.DB2Value(dr[c_idx_pswd], "")).ToString();
                            poco.CreateID = userID;
                            poco.BranchGroupID = userBranchGroupID;
                            int pocoUserID = USERManager.AddUser(poco);
                            // Every imported user gets role -1.
                            USERROLEManager.AddUserRole(pocoUserID, -1);
                            if (c_idx_grp >= 0)
                            {
                                string groupNameTxt = (DBUtil.DB2Value(dr[c_idx_grp], "")).ToString();
                                if (!string.IsNullOrEmpty(groupNameTxt))
                                {
                                    #region 创建新用户组
                                    //对每条groupName解析，自动创建所需要的用户组结构
                                    int groupID = 0;
                                    // The group text is resolved to a group ID, with any missing
                                    // groups created for the importer's branch, and the user is
                                    // added to it.
                                    groupID = GROUPINFOManager.FindAndCreateGroup(groupNameTxt, userBranchGroupID);
                                    bool userGrpExist = GROUPUSERManager.AddGroupUser(groupID, pocoUserID);
                                    #endregion
                                }
                            }

                            // Created and existing user IDs are collected with trailing commas in
                            // importStudyStudentUserIDs.
                            Session["importStudyStudentUserIDs"] = Session["importStudyStudentUserIDs"] + pocoUserID.ToString() + ",";
                            for (int j = 0; j < courseID.Length; j++)
                            {
                                bool result = CoursesUserManager.AddCourseUser_Student(pocoUserID, Convert.ToInt32(courseID[j]));
                            }
                            Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "新建用户:" + loginName + "，添加到本课程中！<br/>";

                        }
                        catch (Exception exe)
                        {
                            errmsg = errmsg + "" + exe.Message;
                            Session["importStudyStudentMsg"] = Session["importStudyStudentMsg"] + "新建用户:" + loginName + "时发生错误！" + exe.Message + "<br/>";
                        }

                    }
                    #endregion
                    #endregion

                }

                else
                {

                }
                // current is the zero-based row index, so it only reaches N-1 inside the loop. For
                // 10 rows the last row leaves 9, and the poll completes only after the assignment
                // of 10 after the loop.
                Session["importStudyStudentCurrent"] = i;

                // Each row pauses the worker for 2 ms.
                System.Threading.Thread.Sleep(2);
            }
            //导入完成
            Session["importStudyStudentCurrent"] = dt.Rows.Count;
            CacheManager.Remove_Student_AuthorCourses();
            CacheManager.Remove_Teacher_AuthorCourses();


            CacheManager.Remove("table_GroupsUsers");
        }
        catch (Exception ex)
        {
            // An error here is only logged. current is not raised to the total, so polls keep
            // reporting progress instead of finishing.
            Logger.Log(Logger.LEVEL.ERROR, "_Course.aspx ImportStudents", ex.Message + ex.StackTrace);
        }
    }
    #endregion


    #region 导出导入结果
    /// <summary>
    /// 导出导入结果
    /// </summary>
    private void ResponseExportUsersDetails()
    {
        // Clearing the buffer makes the JSON the only body of this poll.
        Response.Clear();

        // The import counts as done once current is at least the total. If a previous finished
        // poll already removed the keys, ToString on null throws and the outer catch reports it.
        if (Convert.ToInt32(HttpContext.Current.Session["importStudyStudentTotalCount"].ToString()) <= Convert.ToInt32(HttpContext.Current.Session["importStudyStudentCurrent"].ToString()))
        {
            ((Thread)Session["importStudyStudentThread"]).Abort();

            JsonObject jo = new JsonObject();
            jo.setAttribute("success", true);
            // importStudyStudentMsg holds every per-user message, joined with <br/> breaks, and is
            // returned in one reply.
            jo.setAttribute("msg", Session["importStudyStudentMsg"].ToString());
            Response.Write(jo.ToString());

            # region   //日志
            string courseIDs = Request.Form["courseIDs"];
            List<string> sucessList = new List<string>();
            string[] suss = sucessList.ToArray();
            if (suss.Length > 0)
            {
                int uid = Convert.ToInt32(Session[SessionList.LoginUserID]);
                USERLOGManager.InsertUserLog(Convert.ToInt32(uid), DateTime.Now, Request.UserHostAddress, UserLogAction.TestArrange_ImportStudent, string.Format("从Excel中为课程[{0}]导入{1}考生。", courseIDs, suss.Length));
            }
            # endregion

            System.Web.HttpRuntime.Cache.Remove("exam_student_list"); //缓存创建的用户，应刷新

            // The keys are removed so a later import starts fresh. importStudyStudentUserIDs is
            // not among them and stays in Session.
            Session.Remove("importStudyStudentTotalCount");
            Session.Remove("importStudyStudentCurrent");
            Session.Remove("importStudyStudentMsg");
            Session.Remove("importStudyStudentThread");
        }
        else
        {
            // While running, the reply gives the total and the rows read so far. The client keeps
            // polling until it receives the message reply instead.
            Response.Write("{success:true,total:" + Session["importStudyStudentTotalCount"].ToString() + ",read:" + Session["importStudyStudentCurrent"].ToString() + "}  ");
        }

        Response.Flush();
        // Ending the request here stops the page pipeline from writing anything after the flushed
        // JSON.
        Context.ApplicationInstance.CompleteRequest();
    }
    #endregion

}
