/*
 * Serves one HTTP request by reading its "action" parameter and writing a JSON reply for user
 * profiles, password changes, the group tree, the role list and login state. ProcessRequest copies
 * the request context into fields that every private method reads, and each method writes its
 * reply straight to Response. GetGroupTree and CheckLoginState run before the login check. Every
 * other action needs LoginChecker.GetUserID to return a nonzero ID. An exception that reaches
 * ProcessRequest is logged with the posted form and is not rethrown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Nature.BLL;
using Nature.Model;
using Nature.Common.Json;
using Nature.Common;
using System.Collections.Generic;
using System.IO;
using Nature.Common.Security;


/// <summary>
/// Implementing IRequiresSessionState makes ASP.NET load read-write session state for this handler,
/// so context.Session is available to the actions that read LoginUserID and the practice login
/// keys.
/// </summary>
public class UsersHandler : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// ProcessRequest sets these fields at the start of each request. Because IsReusable returns
    /// false, an instance is not reused, so these values do not carry over from one request to the
    /// next.
    /// </summary>
    private System.Web.SessionState.HttpSessionState Session = null;
    private System.Web.HttpApplicationState Application = null;
    private System.Web.HttpRequest Request = null;
    private System.Web.HttpResponse Response = null;
    private System.Web.HttpServerUtility Server = null;

    public void ProcessRequest(System.Web.HttpContext context)
    {
        Session = context.Session;
        Application = context.Application;
        Request = context.Request;
        Response = context.Response;
        Server = context.Server;

        try
        {
            // The HttpRequest indexer looks in the query string, then the form, cookies and server
            // variables, so the action may arrive by GET or POST.
            string action = Request["action"];
            // The ID is read once, and 0 means there is no logged-in user. The "get" and
            // "GetUserData" actions read the ID again from their own sources.
            int userid = LoginChecker.GetUserID();
            // The group tree is served even to anonymous callers, because this branch comes before
            // the userid == 0 check.
            if ("GetGroupTree".Equals(action))
            {
                this.GetGroupTree();
            }

            else if ("CheckLoginState".Equals(action))
            {
                CheckLoginState_QDQT();


            }
            else if (userid == 0)
            {
                // Anonymous requests for any action other than the two above get a failure JSON
                // and an error log entry, and then return before the second dispatch chain.
                JsonObject result = new JsonObject();
                result.setAttribute("success", false);
                result.setAttribute("msg", "非法请求");
                Response.Write(result.ToString());
                // The whole posted form is written to the error log so the rejected request can be
                // traced.
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "users.ashx", "非法请求,未登录！FORM:" + Request.Form.ToString());
                return;
            }
            // This is a separate if chain. After GetGroupTree or CheckLoginState has written its
            // reply, control still arrives here, but those action names match none of the branches
            // below, so nothing more is written.
            if ("GetLoginUserInfo".Equals(action))
            {
                this.GetLoginUserInfo();
            }
            else if ("get".Equals(action))
            {
                // The ID comes from the LoginUserID session key rather than from LoginChecker.
                // Convert.ToInt32 turns a missing (null) entry into 0.
                userid = Convert.ToInt32(Session["LoginUserID"]);
                this.GetUserinfo(userid);
            }
            else if ("modify".Equals(action))
            {
                this.ModifyUserinfo();
            }
            else if ("modifypwd".Equals(action))
            {
                this.ModifyPassword();
            }
            else if ("GetUserData".Equals(action))//查看用户信息
            {
                // A missing userid field converts to 0. Non-numeric text throws FormatException,
                // which the outer catch only logs, so the caller receives an empty body.
                int viewUserID = Convert.ToInt32(Request.Form["userid"]);
                int loginUserID = Convert.ToInt32(LoginChecker.GetUserID());
                // A user may always view their own record. Viewing anyone else needs at least one
                // of three rights: AssistManagerUser, EditUser or CoursesUserArea.
                if (viewUserID != loginUserID && !Right.GetRightItem(loginUserID, RightItem.AssistManagerUser)
                    && !Right.GetRightItem(loginUserID, RightItem.EditUser) && !Right.GetRightItem(loginUserID, RightItem.CoursesUserArea))
                {
                    Response.Write("{\"success\":false,\"msg\":\"非法请求\"}");
                    return;
                }
                // The userName read back for the log text is the name with its branch-code prefix
                // already removed by LoadUserData.
                var result = this.LoadUserData(viewUserID);
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "user.ashx>GetUserData", "查看用户[" + viewUserID + "]的信息");
                //用户日志记录
                USERLOGManager.InsertUserLog(loginUserID, DateTime.Now, Request.UserHostAddress,
                    new Nature.BLL.Action("ViewUser", "查看用户信息", 0),
                    string.Format("查看用户{0}信息", result.getAttribute("userName").ToString()),
                    "{userid:" + viewUserID + "}");
                // The reply is written only after the view has been logged, so a failure in
                // InsertUserLog sends the client nothing.
                Response.Write(result.ToString());
            }
            else if ("GetRoleList".Equals(action))
            {
                this.GetRoleList();
            }
        }
        catch (Exception ex)
        {
            // Because the exception is swallowed here, the client gets whatever was written before
            // the failure, possibly nothing.
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "users.ashx", "Form:" + Request.Form.ToString() + ",ERROR:" + ex.Message + ex.StackTrace);
        }
    }

    /// <summary>
    /// Returning false tells ASP.NET to create a new handler instance for each request. This keeps
    /// the per-request fields above from being shared.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// A logged-in caller gets success true with the ID and names from the cache. An anonymous
    /// caller gets success false and, when a server base URL can be found, an auth_url pointing to
    /// the configured OAuth server's login page.
    /// </summary>
    private void CheckLoginState_QDQT()
    {
        int userID = LoginChecker.GetUserID();
        JsonObject result = new JsonObject();

        if (userID == 0)
        {
            string oauthServer = ConfigManager.GetConfig("OAuthServer");
            string url = System.Web.HttpContext.Current.Request.Url.ToString();
            string serverurl = string.Empty;
            try
            {
                // The base URL is everything before "/admin/handler/users.ashx", matched without
                // regard to case. A request to
                // ".../app/admin/handler/users.ashx?action=CheckLoginState" gives ".../app". When
                // the path is absent, IndexOf returns -1, Substring throws, the empty catch
                // swallows it, and serverurl stays empty.
                serverurl = url.Substring(0, url.IndexOf("/admin/handler/users.ashx", 0, StringComparison.CurrentCultureIgnoreCase));
            }
            catch (Exception)
            {
            }
            // A non-empty MasterServerURL setting always overrides the base URL taken from the
            // request.
            string master = ConfigManager.GetConfig("MasterServerURL");
            if (!string.IsNullOrEmpty(master))
            {
                serverurl = master;
            }
            // With no base URL from either source, auth_url is left out and the reply holds only
            // success false.
            if (!string.IsNullOrEmpty(serverurl))
            {
                string callback = serverurl + "/plugin/LoginQD.aspx";
                // The callback URL is appended to "/login?service=" exactly as built.
                string authurl = oauthServer + "/login?service=" + callback;
                result.setAttribute("auth_url", authurl);
            }
            result.setAttribute("success", false);
        }
        else
        {
            result.setAttribute("success", true);
            USERINFO model = CacheManager.GetCache_UserInfo(userID);


            result.setAttribute("userID", model.UserID);
            result.setAttribute("name", model.Name);
            result.setAttribute("chineseName", model.ChineseName);
        }
        Response.Write(result.ToString());
    }

    /// <summary>
    /// The "data" parameter is AES-encrypted JSON with pass, newpass and repass. The checks run in
    /// a fixed order: old password first, then whether the two new entries match, then strength.
    /// Only the first failure is reported.
    /// </summary>
    private void ModifyPassword()
    {
        JsonObject json = new JsonObject();
        string encryptedData = Request["data"];

        string customerid = ConfigManager.GetConfig("CustomerNumber");
        // Decryption uses a fixed string and a second string made from "nature" plus the
        // CustomerNumber setting, so the client must encrypt with the same values for this
        // deployment.
        string decryptedData = Nature.Common.Security.AESHelper.AESDecrypt(encryptedData, "AES_KEY_PLACEHOLDER", "nature" + customerid);
        JsonObject args = new JsonObject(decryptedData);

        string pwd = args.getAttribute("pass").ToString();
        string newpwd = args.getAttribute("newpass").ToString();
        string repwd = args.getAttribute("repass").ToString();

        // The account comes from the LoginUserID session key, not from the decrypted data, so a
        // caller can only change their own password.
        int uid = Convert.ToInt32(Session["LoginUserID"]);
        bool isTruePwd = Nature.BLL.USERManager.CheckPwd(uid, pwd);

        if (isTruePwd)
        {
            if (newpwd == repwd)
            {
                // Strength is checked only when OpenStrongPassword is set. When it is missing it
                // defaults to false, and then any new password that matches repass is accepted.
                bool openStrPwd = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStrongPassword"), false);
                bool useStrPwd = true;
                if (openStrPwd)
                {
                    // The pattern needs at least one lowercase letter, one uppercase letter and
                    // one digit, a length of 8 to 16, and no characters in the U+4E00 to U+9FA5
                    // range. For example, "Abcdef12" passes, "abcdef12" fails for lack of an
                    // uppercase letter, and "Ab1" fails as too short.
                    string reg = "^(?=.*[a-z])(?=.*[A-Z])(?=.*\\d)[^\\u4E00-\\u9FA5]{8,16}$";
                    if (!System.Text.RegularExpressions.Regex.IsMatch(newpwd, reg))
                    {
                        useStrPwd = false;
                    }
                }

                if (useStrPwd)
                {
                    bool result = Nature.BLL.USERManager.ModifyPwd(uid, newpwd);
                    json.setAttribute("success", true);
                    json.setAttribute("msg", "修改成功！");
                    #region 用户日志
                    USERLOGManager.InsertUserLog(uid, DateTime.Now, Request.UserHostAddress, UserLogAction.User_UpdatePwd, "用户修改了自己的密码");
                    #endregion
                }
                else
                {
                    json.setAttribute("success", false);
                    json.setAttribute("msg", "密码强度不够，请输入大小写字母和数字组成的密码！");
                }
            }
            else
            {
                json.setAttribute("success", false);
                json.setAttribute("msg", "请核对新密码！");
            }
        }
        else
        {

            json.setAttribute("success", false);
            json.setAttribute("msg", "旧密码错误！");

        }
        Response.Write(json.ToString());
    }

    /// <summary>
    /// The posted "data" JSON updates the cached USERINFO, which is then saved with ModifyUser,
    /// followed by the extended fields. The user ID always comes from the session, so only the
    /// caller's own record changes.
    /// </summary>
    private void ModifyUserinfo()
    {
        string dataText = Request["data"];

        JsonObject data = JsonTextParser.ParseText(dataText) as JsonObject;
        int uid = Convert.ToInt32(Session["LoginUserID"]);
        USERINFO model = CacheManager.GetCache_UserInfo(uid);
        // The usercode field is taken only when UserCodeEditable is true. Otherwise the existing
        // code is kept even if the client sends one.
        bool codeEditable = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.UserCodeEditable), false);
        if (codeEditable)
        {
            model.UserCode = data.getAttribute("usercode").ToString();
        }


        // realname, mail and mobile are always overwritten. Each must be present in the data,
        // because getAttribute(...).ToString() is called on all three.
        model.ChineseName = data.getAttribute("realname").ToString();
        model.Mail = data.getAttribute("mail").ToString();
        model.Mobile = data.getAttribute("mobile").ToString();
        USERManager.ModifyUser(model);
        //保存预设属性
        List<UserDetailFields> fields = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(model.BranchGroupID);
        // Only fields defined for the user's branch group are considered, read from keys named
        // "field_<FieldID>", and empty values are dropped. For example, with fields 3 and 5 and
        // data {"field_3":"x","field_5":""}, details holds only {3:"x"}.
        Dictionary<int, string> details = new Dictionary<int, string>();
        foreach (UserDetailFields field in fields)
        {
            string key = "field_" + field.FieldID;
            if (data.ContainsKey(key))
            {
                string fieldValue = data.getAttribute(key).ToString();
                if (!string.IsNullOrEmpty(fieldValue))
                {
                    details.Add(field.FieldID, fieldValue);
                }
            }
        }
        // When no non-empty field value remains, SaveUserDetails is not called at all.
        if (details.Count > 0)
        {
            bool rs = UserDetailsManager.SaveUserDetails(Convert.ToInt32(uid), details);
        }

        //用户日志
        USERLOGManager.InsertUserLog(uid, DateTime.Now, Request.UserHostAddress, UserLogAction.User_Update, "用户修改了个人信息！");

        // The full posted data is written to the info log after the save succeeds.
        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "users.ashx>ModifyUserinfo", data.ToString());

        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("msg", "修改成功！");
        Response.Write(json.ToString());
    }

    /// <summary>
    /// Builds the profile shown to the logged-in user from the cached USERINFO. It adds group
    /// names, role names, and every extended field of the branch group together with its stored
    /// value.
    /// </summary>
    private void GetUserinfo(int userID)
    {

        USERINFO info = CacheManager.GetCache_UserInfo(userID);

        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("userid", info.UserID);
        result.setAttribute("name", info.Name);
        result.setAttribute("usercode", info.UserCode);
        result.setAttribute("realname", info.ChineseName);
        result.setAttribute("phone", info.Mobile);
        result.setAttribute("mail", info.Mail);

        // photoURL stays an empty string unless HasPhoto is set, so the client can test for an
        // empty value.
        string photoURL = "";
        if (info.HasPhoto)
        {
            photoURL = USERManager.GetUserPhotoURL(userID);
        }
        result.setAttribute("photoURL", photoURL);
        //用户组
        string groupNames = GROUPUSERManager.GetGroupNames(info.UserID);
        result.setAttribute("groupNames", groupNames);

        //角色
        List<int> roleIDs = USERROLEManager.GetRoles(info.UserID);
        JsonArray roleNames = new JsonArray();

        List<ROLEADMIN> allroles = ROLEADMINManger.GetAllRoles();
        // Role IDs are matched against the full role list. IDs with no matching role are skipped,
        // so roleNames can be shorter than roleIDs.
        foreach (int roleID in roleIDs)
        {
            ROLEADMIN roleModel = allroles.Find(r => r.RoleID == roleID);
            if (roleModel != null)
            {
                roleNames.Add(roleModel.RoleName);
            }
        }
        result.setAttribute("roleNames", roleNames);

        //扩展属性
        List<UserDetailFields> fields = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(info.BranchGroupID);
        int bgid = info.BranchGroupID;
        Dictionary<int, string> details = UserDetailsManager.GetUserDetails(userID);
        List<JsonObject> resultFields = new List<JsonObject>();
        // Every field defined for the branch group is returned, including fields that are hidden.
        // A field with no stored value gets "" so the client can render an empty input.
        foreach (UserDetailFields field in fields)
        {
            JsonObject fieldJson = new JsonObject();
            fieldJson.setAttribute("fieldID", field.FieldID);
            fieldJson.setAttribute("fieldName", field.Name);
            fieldJson.setAttribute("fieldType", field.Type);
            fieldJson.setAttribute("fieldList", field.Enums);
            string value = "";
            if (details.ContainsKey(field.FieldID))
            {
                value = details[field.FieldID];
            }
            fieldJson.setAttribute("value", value);
            resultFields.Add(fieldJson);
        }
        result.setAttribute("fields", resultFields);

        Response.Write(result.ToString());
    }

    private void GetGroupTree()
    {
        // Passing 0 selects every group whose ParentGroupID is 0 as a root.
        List<JsonObject> result = this.LoadALLGroups(0);
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("data", result);
        Response.Write(json.ToString());
    }

    /// <summary>
    /// When BranchGroupID is positive, only that group becomes the single top node, and it is
    /// marked expanded. Otherwise every root group is a top node and is collapsed. All levels are
    /// built from one cached list, passed down to GetTreeChildren.
    /// </summary>
    private List<JsonObject> LoadALLGroups(int BranchGroupID)
    {
        List<GROUPINFO> allgroups = CacheManager.GetCache_Groups();
        List<JsonObject> nodes = new List<JsonObject>();
        foreach (GROUPINFO g in allgroups)
        {
            bool isTopNode;
            if (BranchGroupID > 0) { isTopNode = g.GroupID == BranchGroupID; }
            else { isTopNode = g.ParentGroupID == 0; }
            if (isTopNode)
            {
                JsonObject node = new JsonObject();
                node.setAttribute("id", g.GroupID);
                node.setAttribute("title", g.Name);
                node.setAttribute("text", g.Name);
                node.setAttribute("sort", g.Sort);
                node.setAttribute("desc", g.Description);
                node.setAttribute("qtip", g.Description);
                node.setAttribute("expanded", BranchGroupID > 0);

                List<JsonObject> children = this.GetTreeChildren(g.GroupID, allgroups);

                if (children.Count > 0)
                {

                    // GroupComparer sorts only the top nodes and their direct children. Deeper
                    // levels keep the order of the cached list.
                    children.Sort(new GroupComparer());
                    node.setAttribute("children", children.ToArray());
                }
                else
                {
                    // A node with no children is flagged leaf instead of getting an empty children
                    // array.
                    node.setAttribute("leaf", true);
                }
                nodes.Add(node);
            }
        }
        nodes.Sort(new GroupComparer());
        return nodes;
    }

    /// <summary>
    /// Recursively collects the groups whose ParentGroupID equals groupID, scanning the whole list
    /// once per node. The parent links must form a tree, because a group whose ancestry loops back
    /// to itself would recurse without end.
    /// </summary>
    private List<JsonObject> GetTreeChildren(int groupID, List<GROUPINFO> groups)
    {
        List<JsonObject> children = new List<JsonObject>();
        foreach (GROUPINFO g in groups)
        {

            if (g.ParentGroupID == groupID)
            {
                JsonObject node = new JsonObject();
                node.setAttribute("id", g.GroupID);
                node.setAttribute("title", g.Name);
                node.setAttribute("text", g.Name);
                node.setAttribute("sort", g.Sort);
                node.setAttribute("desc", g.Description);
                node.setAttribute("qtip", g.Description);
                List<JsonObject> subChildren = this.GetTreeChildren(g.GroupID, groups);
                if (subChildren.Count > 0)
                {
                    node.setAttribute("children", subChildren.ToArray());
                }
                else
                {
                    node.setAttribute("leaf", true);
                }
                children.Add(node);

            }
        }
        return children;
    }

    /// <summary>
    /// Returns every role as {roleid, name} with no filtering by the caller's rights.
    /// </summary>
    private void GetRoleList()
    {
        List<JsonObject> roles = new List<JsonObject>();

        List<ROLEADMIN> allRoles = ROLEADMINManger.GetAllRoles();
        foreach (ROLEADMIN role in allRoles)
        {
            JsonObject roleJson = new JsonObject();
            roleJson.setAttribute("roleid", role.RoleID);
            roleJson.setAttribute("name", role.RoleName);
            roles.Add(roleJson);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("data", roles);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// Writes nothing unless checkUserTimeOut returns true. The user ID comes from the LoginUserID
    /// session key. When that key is missing, the ID comes from the practice-login session key, but
    /// only if the form field "type" is "practice", which also marks the login as a practice login.
    /// </summary>
    private void GetLoginUserInfo()
    {
        try
        {
            if (CheckUser.checkUserTimeOut())
            {
                bool IsPracticeLogin = false;//标记是否为练习登录
                int LoginUserID = 0;
                if (Session["LoginUserID"] != null)
                {
                    LoginUserID = Convert.ToInt32(Session["LoginUserID"]);
                    
                }
                else
                {
                    string requestType = Request.Form["type"];
                    if (requestType == "practice")
                    {
                        LoginUserID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
                        IsPracticeLogin = true;
                    }
                }


                JsonObject result = new JsonObject();
                USERINFO model = CacheManager.GetCache_UserInfo(LoginUserID);
                result.setAttribute("userName", USERManager.RemoveBranchCodePrefix(model.Name));
                result.setAttribute("chineseName", model.ChineseName);
                result.setAttribute("defaultSubjectID", model.DefaultSubjectID);
                result.setAttribute("defaultCourseID", 0);
                result.setAttribute("userID", model.UserID);
                
                JsonArray arrRightItems = new JsonArray();
                //录入员
                if (Nature.BLL.Right.GetRightItem(model.UserID, 73))
                {
                    arrRightItems.Add(73);
                }
                result.setAttribute("rightItems", arrRightItems);

                string UserCodeDisplayName = "";
                string UserCodeEditable = "";
                UserCodeDisplayName = ConfigManager.GetConfig("UserCodeDisplayName");
                UserCodeEditable = ConfigManager.GetConfig("UserCodeEditable");
                if (string.IsNullOrEmpty(UserCodeDisplayName))
                { UserCodeDisplayName = "用户编码"; }
                if (string.IsNullOrEmpty(UserCodeEditable))
                { UserCodeEditable = "false"; }
                result.setAttribute("UserCodeDisplayName", UserCodeDisplayName);
                // When the setting holds text other than "true" or "false" (in any letter case),
                // Convert.ToBoolean throws FormatException, and the catch below replies with plain
                // text instead of JSON.
                result.setAttribute("UserCodeEditable", Convert.ToBoolean(UserCodeEditable));
                //版本信息
                string VersionNum = "1.1";
                // The "1.1" default is always replaced by the configured value, even when that
                // value is empty.
                VersionNum = ConfigManager.GetConfig(ConfigManager.DBVersion);
                result.setAttribute("VersionNum", VersionNum);
                //读取版权信息
                string CopyRight = "";
                CopyRight = ConfigManager.GetConfig("UI_CopyRight");
                if (string.IsNullOrEmpty(CopyRight))
                {//空值判断
                    CopyRight = "版权所有及技术支持：<a href='http://www.vendor.example' target='_blank'>示例电子有限责任公司</a>";
                }
                result.setAttribute("CopyRight", CopyRight);
                //读取系统标题
                string SystemTitle = "";
                SystemTitle = ConfigManager.GetConfig("UI_Title");
                if (string.IsNullOrEmpty(SystemTitle))
                {//空值判断
                    SystemTitle = "示例考试系统N5版";
                }
                result.setAttribute("SystemTitle", SystemTitle);
                //读取是否支付网关在线支付
                bool IsPayOnline = false;
                // Online payment is reported as available whenever this payment URL setting is
                // non-empty.
                string PayUrl = ConfigManager.GetConfig(ConfigManager.PayUrl_99bill);
                if (!string.IsNullOrEmpty(PayUrl))
                {
                    //存在支付网关
                    IsPayOnline = true;
                }
                result.setAttribute("IsPayOnline", IsPayOnline);
                //读取是否显示学生端导出试卷功能

                bool ShowStudentPaperExport = true;
                string strShowStudentPaperExport = ConfigManager.GetConfig("ShowStudentPaperExport");
                if (!string.IsNullOrEmpty(strShowStudentPaperExport))
                {
                    // Only the exact strings "1" or "true" enable the option when the setting is
                    // present. "True" or "0" disable it, and a missing setting leaves it enabled.
                    ShowStudentPaperExport = "1".Equals(strShowStudentPaperExport) || "true".Equals(strShowStudentPaperExport);
                }
                result.setAttribute("ShowStudentPaperExport", ShowStudentPaperExport);

                // All unread messages are loaded and then filtered in memory with DataTable.Select
                // on toUserID. messageID is set only when at least one message exists, and it is
                // taken from the first matching row.
                DataTable unreadMessages = MessageManager.GetAllUnReadMessages();
                DataRow[] unreadRows = unreadMessages.Select("toUserID=" + LoginUserID);
                result.setAttribute("messageCount", unreadRows.Length);

                if (unreadRows.Length > 0)
                {
                    result.setAttribute("messageID", Convert.ToInt32(unreadRows[0]["messageID"]));

                }
                #region 判断考生时候有当前考试，如果有，则不进入教考平台，直接跳转到考试试卷页面
                // Only practice logins are checked for an exam in progress. When one is found, the
                // url field tells the client to go to the exam list.
                if (IsPracticeLogin)
                {
                    bool isInExam = Nature.BLL.USERManager.IsInExaming(Convert.ToInt32(LoginUserID));
                    if (isInExam)
                    {
                        result.setAttribute("url", "../StudentCenter/Exam/examlist.html");
                    }
                }
                #endregion
                // A missing Login_LogID session entry is reported as 0.
                result.setAttribute("logid", Convert.ToInt32(Session["Login_LogID"]));

                Response.Write(result.ToString());


            }
        }
        catch (Exception e)
        {
            // On failure the reply is plain text with an "Error" header rather than JSON, so the
            // client must check the header before parsing.
            Response.AddHeader("Error", "exception");
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "_User.aspx>getLoginUserInfo", e.Message + "\n" + e.StackTrace);
            Response.Write("错误信息：" + e.Message);
        }

    }

    /// <summary>
    /// Builds a profile for the user named by the "userid" request value, using GetUserById rather
    /// than the cache. Course names and group names are each joined with commas, and the trailing
    /// comma is removed, so courses A and B give "A,B". Any exception is reported as success false
    /// with the exception message.
    /// </summary>
    private void LoadLoginUserInfo()
    {
        try
        {
            int LoginUserID = Convert.ToInt32(Request["userid"]);
            JsonObject json = new JsonObject();
            USERINFO userInfo = USERManager.GetUserById(LoginUserID);
            List<int> groups = GROUPUSERManager.GetGroupsByUserID(userInfo.UserID);
            List<COURSE> courses = COURSEManager.GetCoursesByUserID(userInfo.UserID);
            string group = "";
            string course = "";
            if (courses.Count > 0 && courses != null)
            {
                foreach (COURSE c in courses)
                {
                    course += c.Name + ",";
                }
                course = course.Substring(0, course.Length - 1);
            }
            if (groups.Count > 0 && groups != null)
            {
                for (int i = 0; i < groups.Count; i++)
                {
                    group = group + GROUPINFOManager.GetGroupByID(groups[i]).Name + ",";
                }
                group = group.Substring(0, group.Length - 1);
            }
            json.setAttribute("userName", userInfo.Name);
            json.setAttribute("userCode", USERManager.RemoveBranchCodePrefix(userInfo.UserCode));
            json.setAttribute("trueName", userInfo.ChineseName);
            json.setAttribute("qq", userInfo.QQ);
            json.setAttribute("weixin", userInfo.WEIXIN);
            json.setAttribute("phone", userInfo.Mobile);
            json.setAttribute("email", userInfo.Mail);
            json.setAttribute("userGroups", group);
            json.setAttribute("userCourses", course);
            json.setAttribute("userPic", USERManager.GetUserPhotoURL(userInfo.UserID));
            Response.Write(json.ToString());

        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "users.ashx>get", ex.Message + "\n" + ex.StackTrace);
            JsonObject result = new JsonObject();
            result.setAttribute("success", false);
            result.setAttribute("msg", ex.Message);
            Response.Write(result.ToString());
        }
    }

    /// <summary>
    /// The photo is written once to ~/Temp/photo/uid_&lt;id&gt;.jpg and that physical path is
    /// returned. Later calls return the existing file without reading the photo again. The
    /// extension from GetUserPhoto is not used, so the file always ends in ".jpg". When no photo
    /// exists or writing fails, the relative default image path is returned instead.
    /// </summary>
    private string GetURLPic(int userID)
    {
        string path = Path.Combine(System.Web.HttpContext.Current.Server.MapPath("~/Temp"), "photo");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        string fileName = Path.Combine(path, "uid_" + userID + ".jpg");
        try
        {
            if (!File.Exists(fileName))
            {
                string extension = string.Empty;
                byte[] pic = USERManager.GetUserPhoto(userID, out extension);

                if (pic != null && pic.Length > 0)
                {
                    FileStream stream = File.Create(fileName);
                    stream.Write(pic, 0, pic.Length);
                    stream.Close();
                    stream.Dispose();
                    return fileName;
                }
                else
                {
                    return "images/login/UserPhoto.jpg";
                }
            }
            else
            {
                return fileName;
            }

        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return "images/login/UserPhoto.jpg";
        }
    }

    /// <summary>
    /// 加载指定用户的详细信息
    /// </summary>
    /// <param name="uid">用户编号</param>
    /// <returns></returns>
    private JsonObject LoadUserData(int uid)
    {
        JsonObject result = new JsonObject();
        // The user is read with GetUserById rather than from the cache, so the values reflect the
        // user store at the time of the call.
        USERINFO userInfo = USERManager.GetUserById(uid);

        result.setAttribute("userID", userInfo.UserID);
        string userName = USERManager.RemoveBranchCodePrefix(userInfo.Name);
        result.setAttribute("userName", userName);
        // Trim('\0') removes NUL characters from both ends of the name.
        result.setAttribute("trueName", userInfo.ChineseName.Trim('\0'));
        string userCode = USERManager.RemoveBranchCodePrefix(userInfo.UserCode);
        result.setAttribute("userCode", userCode);
        // lastLoginTime is "" when LastContacted is null, and otherwise formatted with a 24-hour
        // clock, for example "2000-01-02 13:04:05".
        result.setAttribute("lastLoginTime", userInfo.LastContacted == null ? "" : userInfo.LastContacted.Value.ToString("yyyy-MM-dd HH:mm:ss"));
        result.setAttribute("isLock", userInfo.Locked);

        List<UserDetailFields> baseFields = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(userInfo.BranchGroupID);
        Dictionary<int, String> userDetails = UserDetailsManager.GetUserDetails(userInfo.UserID);
        foreach (UserDetailFields field in baseFields)
        {
            // Only fields with Visible equal to 1 are returned. Each uses a "field_<FieldID>" key,
            // the same form ModifyUserinfo reads, and a missing value is sent as an empty string.
            if (field.Visible == 1)
            {
                string key = "field_" + field.FieldID;
                string value = string.Empty;
                if (userDetails.ContainsKey(field.FieldID))
                {
                    value = userDetails[field.FieldID];
                }
                result.setAttribute(key, value);
            }
        }

        result.setAttribute("userMobile", userInfo.Mobile);
        result.setAttribute("userMail", userInfo.Mail);

        return result;
    }
}
