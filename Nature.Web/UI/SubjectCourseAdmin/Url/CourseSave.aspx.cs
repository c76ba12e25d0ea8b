/*
 * Handles a posted course form. On a first request with a live login, a missing courseID creates a
 * course; otherwise one or more existing courses are updated. Creation stores the course, links
 * each listed subject, adds the creator as course admin and clears the cached course-user table.
 * It then replies with JSON holding the new ID and button flags taken from the user's rights.
 * Update applies the posted fields to every ID in courseIDs, readjusts subject links and replies
 * with a success flag. Both paths write a user log entry, and an exception is logged and echoed as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Nature.BLL;
using Nature.Common.Json;
using Nature.Common;

public partial class UI_SubjectCourseAdmin_Url_CourseSave : System.Web.UI.Page
{
    /// <summary>
    /// Form values are copied into these fields on each request, and UpCourse reuses id as the ID
    /// of the course its loop is handling.
    /// </summary>
    private string id = string.Empty;
    private string name = string.Empty;
    private string description = string.Empty;
    private string keysubjectid = string.Empty;
    private string relSub = string.Empty;
    private string allSub = string.Empty;
    private string courseCode = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        string _userid;

        // Work runs only on the first request, so a postback saves nothing.
        if (!this.Page.IsPostBack)
        {
            try
            {
                if (CheckUser.checkUserTimeOut())
                {
                    // If the session value is missing, ToString throws, and the catch below
                    // reports it.
                    _userid = Session["LoginUserID"].ToString();
                    // Only the presence of courseID picks the path; UpCourse reads its targets
                    // from courseIDs instead.
                    id = Request.Form["courseID"];
                    if (string.IsNullOrEmpty(id))//课程代码没有传递，是添加课程
                        AddCourse();
                    else
                        //课程代码传递，是修改课程
                        UpCourse();
                }
            }
            catch (System.Exception err)
            {
                // Errors are flagged in an Error header and written as plain text, not JSON, so a
                // client must check the header to tell a failure from a JSON reply.
                Response.AddHeader("Error", "exception");
                Logger.Log(Logger.LEVEL.PERFORMANCE, "CourseSave.aspx", err.Message + "\n" + err.StackTrace);
                Response.Write("错误信息：" + err.Message);
            }
        }
    }

    /// <summary>
    /// 添加课程
    /// </summary>
    public void AddCourse()
    {
        //用户ID
        int _userid = LoginChecker.GetUserID();
        int _branchgroupid = LoginChecker.GetBranchGroupID();
        //课程名称
        name = Request.Form["courseName"];
        //判断课程名称是否为空
        if (string.IsNullOrEmpty(name))
        {
            // An empty name writes only this message and stores nothing.
            Response.Write("请填写课程名称！");
        }
        else
        {
            courseCode = Request.Form["courseCode"];
            //课程简介
            description = Request.Form["courseDesc"];
            keysubjectid = Request.Form["keySubjectID"];
            relSub = Request.Form["sensitiveSubIDs"];
            allSub = Request.Form["isSensitive"];
            //创建Model
            Nature.Model.COURSE InsertModel = new Nature.Model.COURSE();
           
            //赋值
            InsertModel.Name = name;
            // Convert.ToInt32 turns a null string into 0, while non-numeric text throws and is
            // reported by Page_Load's catch.
            InsertModel.KeySubjectID = Convert.ToInt32(keysubjectid);
            InsertModel.Description = description;
            //暂时默认为单学科课程
            InsertModel.Multisubject = 0;
            //初始化课程目录树xml
            InsertModel.Contenthieyarchy = "<CONTENTS />";
            
            InsertModel.CourseCode = courseCode;
            InsertModel.CreateID = _userid;
            InsertModel.BranchGroupID = _branchgroupid;
            // Any non-empty isSensitive value, for example "on", stores 1; a missing field stores
            // 0.
            if (string.IsNullOrEmpty(allSub))
            {
                InsertModel.Subjectsensitive = 0;
            }
            else
            {
                InsertModel.Subjectsensitive = 1;
            }
            //调用
            int newCourseID = COURSEManager.AddCourse(InsertModel);
            //添加课程与学科对应
            string[] subjectarr = relSub.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Each comma-separated ID is parsed and linked to the new course, and empty entries
            // are dropped, so "4,,9" links 4 and 9.
            for (int i = 0; i < subjectarr.Length; i++)
            {
                bool added = Cour_SubManager.AddCourseSubjects(newCourseID, Convert.ToInt32(subjectarr[i]));
            }
            // The course-user cache is cleared after the creator becomes admin, so the next read
            // reloads the new membership.
            CoursesUserManager.AddCourseUser_Admin(_userid, newCourseID);
            CacheManager.Remove("table_CoursesUsers");
            //判断输出页面按钮权限的
            bool isAuthen = false;
            bool isAdminContent = false;
            bool isAdminFeature = false;
            //作者
            bool hasAllAdminRight = Right.GetRightItem(_userid, (int)Nature.Model.RIGHTGROUP.AllAdmin);
            //编辑
            bool hasEditDeleteRight = Right.GetRightItem(_userid, (int)Nature.Model.RIGHTGROUP.CourseUserEditDelete);
            //审核
            bool hasUserAuthenRight = Right.GetRightItem(_userid, (int)Nature.Model.RIGHTGROUP.CourseUserAuthen);
            //发布
            bool hasContentAdminRight = Right.GetRightItem(_userid, (int)Nature.Model.RIGHTGROUP.AdminCourseContent);
            //归档
            bool hasFeatureAdminRight = Right.GetRightItem(_userid, (int)Nature.Model.RIGHTGROUP.AdminCourseFeature);
            // Holding AllAdmin turns on all three flags. Otherwise each flag follows its own
            // right, so a user with only the publish right gets just isAdminContent.
            if (hasAllAdminRight) //有作者权限，授权按钮亮
            {
                isAuthen = true;
                isAdminContent = true;
                isAdminFeature = true;
            }
            else
            {
                if (hasUserAuthenRight) //有审核权限,授权按钮亮
                {
                    isAuthen = true;
                }
                if (hasContentAdminRight) //有发布权限,编辑内容按钮亮
                {
                    isAdminContent = true;
                }
                if (hasFeatureAdminRight) //有归档权限,高级编辑按钮亮
                {
                    isAdminFeature = true;
                }
            }

            //赋值
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            // The new course ID is cast to double before it is set as a JSON value.
            json.setAttribute("courseID", (double)newCourseID);
            JsonObject options = new JsonObject();
            // Edit/delete is always reported as allowed to the creator of the course.
            options.setAttribute("isEditDel", true);
            options.setAttribute("isAuthen", isAuthen);
            options.setAttribute("isAdminContent", isAdminContent);
            options.setAttribute("isAdminFeature", isAdminFeature);
            json.setAttribute("OptionsBehavior", options);
            //返回
            Response.Write(json.ToString());
            ActionParams _paramlist = new ActionParams(ActionSource.AdminCenter_CourseList);
            _paramlist.AddParam(new ActionParam(ParamType.SubjectId, newCourseID,name));
            // The log entry is written after the reply, so a failure here still reaches the catch
            // and appends error text after the JSON.
            USERLOGManager.InsertUserLog(_userid, DateTime.Now, Request.UserHostAddress, UserLogAction.Course_Insert, _paramlist);
        }
    }

    /// <summary>
    /// 修改课程
    /// </summary>
    public void UpCourse()
    {
        int oldsensitive = -1;
        int newsensitive = -1;
        int _oldkeysubid = -1;
        id = Request.Form["courseID"];
        string ids = Request.Form["courseIDs"];
        name = Request.Form["courseName"];
        courseCode = Request.Form["courseCode"];
        description = Request.Form["courseDesc"];
        keysubjectid = Request.Form["keySubjectID"];
        relSub = Request.Form["sensitiveSubIDs"];
        // allSub is fixed to "0", so the branch below takes Convert.ToInt32("0") and every update
        // stores a sensitivity of 0.
        allSub = "0";

        // The locked value is parsed once here and applied to every course in the batch.
        int locked = Convert.ToInt32(Request.Form["course_locked"]);
        //判断课程名称是否为空
        if (string.IsNullOrEmpty(name))
        {
            Response.Write("请填写课程名称！");
        }
        else
        {
            // courseIDs is split without dropping empty entries, so each piece must parse as an
            // integer.
            string[] idarr = ids.Split(',');
            bool allok = true;
            //修改之前，拿到此课程是否为学科敏感课程
            for (int i = 0; i < idarr.Length; i++)
            {
                id = idarr[i].ToString();
                Nature.Model.COURSE model = COURSEManager.GetCourseById(Convert.ToInt32(id));
                // The old sensitivity and key subject are read before they are overwritten,
                // because AdjustCourseRelationSubjects needs both the old and new values.
                oldsensitive = model.Subjectsensitive;
                _oldkeysubid = model.KeySubjectID;
                model.KeySubjectID = Convert.ToInt32(keysubjectid);
                //暂时考虑单个修改课程名称和简介
                if (idarr.Length == 1)
                {
                    model.Name = name;
                    model.CourseCode = courseCode;
                    model.Description = description;
                }
                newsensitive = 0;
                if (string.IsNullOrEmpty(allSub))
                {
                    newsensitive = 0;
                }
                else
                {
                    newsensitive = Convert.ToInt32(allSub);
                }
                model.Subjectsensitive = newsensitive;
                model.Locked = locked;
                bool isok = COURSEManager.ModifyCourse(model);
                model.Locked = Convert.ToInt32(Request.Form["course_locked"]);
                //拿到当前要修改的关联学科集合
                List<int> idlist = new List<int>();
                string[] relsubs = relSub.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string _ids in relsubs)
                {
                    idlist.Add(Convert.ToInt32(_ids));
                }
                Logger.Log(Logger.LEVEL.PERFORMANCE, "CourseSave.UpCourse", "调试：Sensitive,Old:" + oldsensitive + "New:" + newsensitive);
                // Because of the && short-circuit, subject links are adjusted only if ModifyCourse
                // succeeded.
                isok = isok && COURSEManager.AdjustCourseRelationSubjects(model.CourseID, oldsensitive, newsensitive, _oldkeysubid, idlist);
                // allok records any failure, but the loop goes on to update the remaining IDs.
                allok = allok && isok;
                //记录操作日志
                ActionParams _paramlist = new ActionParams(ActionSource.AdminCenter_CourseInfo);
                _paramlist.AddParam(new ActionParam(ParamType.SubjectId, model.CourseID, model.Name));
                // Each course in the batch gets its own log entry, tied to the session's user ID.
                USERLOGManager.InsertUserLog(Convert.ToInt32(Session[SessionList.LoginUserID]), DateTime.Now, Request.UserHostAddress, UserLogAction.Course_Update, _paramlist);
            }
            // The reply is written once after all courses are handled, and its keys are not
            // quoted.
            Response.Write(allok ? "{success:true}" : "{success:false}");
        }
    }
}
