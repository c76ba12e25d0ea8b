using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Security;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model;
using Nature.Token;

/// <summary>
/// 登录结果代码（返回前端的errCode）
/// </summary>
public class BusinessErrorCode
{
    public const int LOGIN_SUCESS = 0;
    /// <summary>用户名或密码错误、账号不可用</summary>
    public const int ERROR_USER = 1;
    /// <summary>未开通（APP等）使用权限</summary>
    public const int NO_RIGHT = 2;
    /// <summary>需要手机短信二次验证</summary>
    public const int Login_MultiVerify = 7;
    /// <summary>多次密码错误，账号已锁定</summary>
    public const int Login_AccountLocked = 8;
    /// <summary>弱密码，须修改密码后登录</summary>
    public const int Login_Password_WeakPassword = 10;
}

/// <summary>
/// 请求结果代码
/// </summary>
public class Errors
{
    /// <summary>非法请求，限制访问</summary>
    public const int LimitAccess = 11;
}

public partial class CommonCmp_Data_User
{
    /// <summary>
    /// 账户、密码：encryptUser（Base64的“账户:密码”）或 U/P、userName/passWord
    /// </summary>
    private string[] GetUserNamePassword()
    {
        string user = string.Empty;
        string 密码 = string.Empty;
        string encryptUser = Request.Form["encryptUser"];
        if (!string.IsNullOrEmpty(encryptUser))
        {
            string decryptUser = Util.DecodeBase64("utf-8", encryptUser);
            // The split is at the first colon, so the password may itself contain colons.
            // "alice:a:b" gives user "alice" and password "a:b". With no colon, the whole string
            // is the user and the password is empty.
            int idx = decryptUser.IndexOf(':');
            user = idx < 0 ? decryptUser : decryptUser.Substring(0, idx);
            密码 = idx < 0 ? string.Empty : decryptUser.Substring(idx + 1);
        }
        else
        {
            user = Request.Form["U"];
            密码 = Request.Form["P"];
            // The fallback depends only on U being empty. When U is present, P is used even if it
            // is missing.
            if (string.IsNullOrEmpty(Request.Form["U"]))
            {
                user = Request.Form["userName"];
                密码 = Request.Form["passWord"];
            }
        }
        return new string[] { user, 密码 };
    }

    /// <summary>
    /// 防暴力破解：同一会话每分钟同类请求（checkcode、checkpwd）不超过20次，超过时返回错误
    /// </summary>
    private bool Check_LEGAL_RequestTimes(string type)
    {
        string key = "LEGAL_RequestTimes_" + type;
        List<DateTime> times = Session[key] as List<DateTime>;
        if (times == null)
        {
            times = new List<DateTime>();
            Session[key] = times;
        }
        DateTime now = DateTime.Now;
        // This is a sliding 60-second window per session and per type. Entries stamped at 0s
        // through 19s fill the limit of 20. At 61s the 0s entry is dropped, the count falls to 19,
        // and the request is allowed.
        times.RemoveAll(t => (now - t).TotalSeconds > 60);
        if (times.Count >= 20)
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("success", false);
            jo.setAttribute("errCode", (double)Errors.LimitAccess);
            jo.setAttribute("msg", "请求过于频繁，请稍后再试！");
            Response.Write(jo.ToString());
            return false;
        }
        // Only accepted requests are recorded, so rejected attempts do not extend the lockout.
        times.Add(now);
        return true;
    }

    private string[] GetBrowserInfo(string userAgent)
    {
        return new SettingsHandler().GetBrowserInfo(userAgent ?? string.Empty);
    }

    /// <summary>
    /// 检查弱密码：开启强密码时，密码须含大小写字母和数字，8-30位
    /// </summary>
    private int CheckWeakPasswordStatus(string loginType, USERINFO user, string password)
    {
        // An empty loginType or "admin" uses OpenStrongPassword. Every other value, including
        // "app", uses the student setting.
        bool isStudent = !("admin".Equals(loginType) || string.IsNullOrEmpty(loginType));
        // If the setting is missing or cannot be read, it counts as false and no strength check is
        // made.
        bool openStrong = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(isStudent ? "OpenStudentStrongPassword" : "OpenStrongPassword"), false);
        if (openStrong && !IsStrongPassword(password))
        {
            Logger.Log(Logger.LEVEL.WARN, "_User.aspx>CheckWeakPasswordStatus", "用户" + user.Name + "使用弱密码登录，须修改密码。");
            return BusinessErrorCode.Login_Password_WeakPassword;
        }
        return BusinessErrorCode.LOGIN_SUCESS;
    }

    private static bool IsStrongPassword(string password)
    {
        // The password needs at least one lowercase letter, one uppercase letter and one digit,
        // must be 8 to 30 characters long, and may contain no character in U+4E00 to U+9FA5.
        // "Abcdefg1" passes; "abcdefg1" and "Abc1" fail. Null is treated as empty and fails.
        return Regex.IsMatch(password ?? string.Empty, @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)[^\u4E00-\u9FA5]{8,30}$");
    }

    /// <summary>
    /// 二次验证：开启Login_MultiVerify时，非APP登录须再用手机短信验证码登录
    /// </summary>
    private int CheckMultiVerifyStatus(string loginType, USERINFO user)
    {
        // App logins skip the SMS step, and the step is off unless Login_MultiVerify is
        // configured.
        if ("app".Equals(loginType) || !ConfigManager.GetBoolean("Login_MultiVerify", false))
        {
            return BusinessErrorCode.LOGIN_SUCESS;
        }
        if (!string.IsNullOrEmpty(Request.Form["verifyCode"]))
        {
            return BusinessErrorCode.LOGIN_SUCESS;//本次即为短信验证码登录
        }
        // UpdatePassword also reads this session key as an account allowed to set a new password.
        Session["Checked_UserID"] = user.UserID;
        return BusinessErrorCode.Login_MultiVerify;
    }

    /// <summary>
    /// 教师按用户组查询用户：未指定组时为教师可管理的全部组
    /// </summary>
    private void LoadUsersByTeacherUserID(string groupID, string param, string searchStr)
    {
        int teacherUserID = LoginChecker.GetUserID();
        USERINFO teacher = CacheManager.GetCache_UserInfo(teacherUserID);
        // Convert.ToInt32 turns a missing field into 0 and throws FormatException on non-numeric
        // text.
        int start = Convert.ToInt32(Request.Form["start"]);
        int limit = Convert.ToInt32(Request.Form["limit"]);
        int count = 0;
        List<USERINFO> users;
        if (!string.IsNullOrEmpty(param))
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // BranchGroupID is added first, and keys from param are written after it. Null or
            // empty values in param are skipped, so they never clear an entry.
            if (teacher.BranchGroupID > 0)
            {
                dic.Add("BranchGroupID", teacher.BranchGroupID.ToString());
            }
            JsonObject hs = (JsonObject)JsonTextParser.ParseText(param);
            foreach (KeyValuePair<string, object> pair in hs.Attributes)
            {
                if (pair.Value != null && !string.IsNullOrEmpty(pair.Value.ToString()))
                {
                    dic[pair.Key] = pair.Value.ToString();
                }
            }
            users = USERManager.GetUsersByGroupIDs(start, limit, dic, out count);
        }
        else
        {
            string groupIDs = groupID;
            // Empty or "0" means every group the teacher administers. If there are none, "0" is
            // passed so the ID list is never empty.
            if (string.IsNullOrEmpty(groupIDs) || "0".Equals(groupIDs))
            {
                groupIDs = Util.Join(GROUPUSERManager.GetAdminGroupsByUserID(teacherUserID));
                if (string.IsNullOrEmpty(groupIDs))
                {
                    groupIDs = "0";
                }
            }
            users = USERManager.GetUsersByGroupIDs(groupIDs, searchStr ?? string.Empty, start, limit, out count, teacher.BranchGroupID);
        }
        List<JsonObject> data = new List<JsonObject>();
        foreach (USERINFO u in users)
        {
            JsonObject item = new JsonObject();
            item.setAttribute("userID", u.UserID);
            item.setAttribute("userName", USERManager.RemoveBranchCodePrefix(u.Name));
            item.setAttribute("trueName", u.ChineseName);
            item.setAttribute("userCode", USERManager.RemoveBranchCodePrefix(u.UserCode));
            item.setAttribute("mobile", u.Mobile);
            item.setAttribute("mail", u.Mail);
            item.setAttribute("isLock", u.Locked);
            // A user who never logged in gets an empty string.
            item.setAttribute("lastLoginTime", u.LastContacted == null ? "" : u.LastContacted.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            item.setAttribute("groupNames", GROUPUSERManager.GetGroupNames(u.UserID));
            data.Add(item);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("totalCount", count);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    #region 令牌登录
    /// <summary>
    /// 用账户密码取得登录令牌，供第三方一键登录（clickLogin）使用
    /// </summary>
    private void GetUserToken()
    {
        if (!Check_LEGAL_RequestTimes("checkpwd"))
        {
            return;
        }
        string[] namePass = GetUserNamePassword();
        USERINFO user = LoginChecker.GetInstance().CheckLogin(namePass[0], namePass[1]);
        JsonObject jo = new JsonObject();
        if (user == null || user.Locked)
        {
            jo.setAttribute("success", false);
            jo.setAttribute("errCode", (double)(user == null ? BusinessErrorCode.ERROR_USER : BusinessErrorCode.Login_AccountLocked));
            jo.setAttribute("msg", user == null ? "用户名或密码错误！" : "账号已锁定！");
        }
        else
        {
            jo.setAttribute("success", true);
            jo.setAttribute("userID", user.UserID);
            jo.setAttribute("oauth", new JWTToken().CreateToken(user.UserID, user.Name, Request.Form["deviceid"]));
        }
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 第三方一键登录：凭本系统签发、20分钟内的登录令牌登录
    /// </summary>
    private void ClickLogin()
    {
        string oauth = Request.Form["oauth"];
        USERINFO user = null;
        JWTToken jwt = new JWTToken();
        // A token is accepted only if its signature verifies, its iat is at most 20 minutes old,
        // the user still exists, and the user's Lastupdated is not later than iat. Any change to
        // the user record after the token was issued therefore invalidates it. For example, a
        // token issued at 10:00 is rejected at 10:21.
        if (jwt.TokenValidVerify(oauth))
        {
            JsonObject payload = JWTToken.ReadToken(oauth);
            DateTime iat = Convert.ToDateTime(payload.getAttribute("iat"));
            USERINFO tokenUser = USERManager.GetUserById(Convert.ToInt32(payload.getAttribute("userID")));
            if ((DateTime.Now - iat).TotalMinutes <= 20 && tokenUser != null && tokenUser.Lastupdated <= iat)
            {
                user = tokenUser;
            }
        }
        if (user == null)
        {
            Logger.Log(Logger.LEVEL.WARN, "_User.aspx>ClickLogin", "无效或过期的令牌。ADDRESS:" + Request.UserHostAddress);
        }
        // HandleLoginSuccess is reached on both paths. With an invalid token it receives a null
        // user and an empty user name.
        Dictionary<string, string> form = GetLoginFormInfo();
        form["username"] = user == null ? string.Empty : user.Name;
        HandleLoginSuccess(user, form);
    }

    /// <summary>
    /// 当前登录用户最近一次的登录记录
    /// </summary>
    private void GetUserRecord()
    {
        int uid = LoginChecker.GetUserID();
        JsonObject jo = new JsonObject();
        // An ID of 0 or less means no login, so no lookup is made and success is false.
        USERLOG log = uid > 0 ? USERLOGManager.GetUserLoginLog(uid) : null;
        jo.setAttribute("success", log != null);
        if (log != null)
        {
            jo.setAttribute("userID", log.UserID);
            jo.setAttribute("actionTime", log.ActionTime.ToString("yyyy-MM-dd HH:mm:ss"));
            jo.setAttribute("ip", log.Ip);
            jo.setAttribute("description", log.Description);
        }
        Response.Write(jo.ToString());
    }
    #endregion

    /// <summary>
    /// 简单登录：账户密码校验后登录，不用图片验证码
    /// </summary>
    private void SimpleLoginByName()
    {
        if (!Check_LEGAL_RequestTimes("checkpwd"))
        {
            return;
        }
        string[] namePass = GetUserNamePassword();
        USERINFO user = LoginChecker.GetInstance().CheckLogin(namePass[0], namePass[1]);
        HandleLoginSuccess(user, GetLoginFormInfo());
    }

    /// <summary>
    /// 考试登录检查：账户密码是否正确，当前是否有考试（不改变登录状态）
    /// </summary>
    private void CheckExamLogin()
    {
        if (!Check_LEGAL_RequestTimes("checkpwd"))
        {
            return;
        }
        string[] namePass = GetUserNamePassword();
        USERINFO user = LoginChecker.GetInstance().CheckLogin(namePass[0], namePass[1]);
        JsonObject jo = new JsonObject();
        if (user == null)
        {
            jo.setAttribute("success", false);
            jo.setAttribute("errCode", (double)BusinessErrorCode.ERROR_USER);
            jo.setAttribute("msg", "用户名或密码错误");
        }
        else if (user.Locked)
        {
            jo.setAttribute("success", false);
            jo.setAttribute("errCode", (double)BusinessErrorCode.Login_AccountLocked);
            jo.setAttribute("msg", "账号已锁定");
        }
        else
        {
            bool isExaming = USERManager.IsInExaming(user.UserID);
            jo.setAttribute("success", true);
            jo.setAttribute("errCode", (double)BusinessErrorCode.LOGIN_SUCESS);
            jo.setAttribute("userID", user.UserID);
            jo.setAttribute("trueName", user.ChineseName);
            jo.setAttribute("isExaming", isExaming);
            jo.setAttribute("msg", isExaming ? "合法用户" : "当前没有考试");
        }
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 异地登录检查
    /// </summary>
    private void CheckSingleLogin()
    {
        Response.Write(LoginChecker.KeepLogin(Request).ToString());
    }

    /// <summary>
    /// 退出登录
    /// </summary>
    private void Logout()
    {
        // The ID is read before the login state and session keys are cleared below, because the
        // log entry needs it.
        int uid = LoginChecker.GetUserID();
        if (uid > 0)
        {
            // The Hashtables are shared by all requests, so removal happens under
            // Application.Lock. Removing a key that is not present does nothing.
            Hashtable online = Application["Online"] as Hashtable;
            Hashtable tokens = Application["tokenOnline"] as Hashtable;
            Application.Lock();
            if (online != null) online.Remove(uid);
            if (tokens != null) tokens.Remove(uid);
            Application.UnLock();
            USERINFO user = CacheManager.GetCache_UserInfo(uid);
            // If the cache has no entry for the user, the log text falls back to the numeric ID.
            USERLOGManager.InsertUserLog(uid, DateTime.Now, Request.UserHostAddress, UserLogAction.User_Logout, "用户" + (user == null ? uid.ToString() : user.Name) + "退出登录");
        }
        LoginChecker.GetInstance().Logout();
        Session.Remove(SessionList.LoginUserID);
        Session.Remove(SessionList.Practice_LoginUserID);
        Session.Remove("oauth");
        Session["RightItems"] = null;
        FormsAuthentication.SignOut();
        Response.Write(JsonUtil.JSONTRUE);
    }

    #region 当前登录用户信息
    private void getLoginUserInfo()
    {
        try
        {
            if (CheckUser.checkUserTimeOut())
            {
                bool IsPracticeLogin = false;//标记是否为练习登录
                int LoginUserID = 0;
                // A normal login takes precedence. The practice login is used only when there is
                // none and type is "practice". With neither, LoginUserID stays 0.
                if (Session["LoginUserID"] != null)
                {
                    LoginUserID = Convert.ToInt32(Session["LoginUserID"]);
                }
                else if (Request.Form["type"] == "practice")
                {
                    LoginUserID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
                    IsPracticeLogin = true;
                }

                JsonObject result = new JsonObject();
                USERINFO model = CacheManager.GetCache_UserInfo(LoginUserID);
                result.setAttribute("userName", USERManager.RemoveBranchCodePrefix(model.Name));
                result.setAttribute("chineseName", model.ChineseName);
                result.setAttribute("defaultSubjectID", model.DefaultSubjectID);
                result.setAttribute("defaultCourseID", model.DefaultCourseID);
                result.setAttribute("userID", model.UserID);

                JsonArray arrRightItems = new JsonArray();
                //录入员
                if (Right.GetRightItem(model.UserID, 73))
                {
                    arrRightItems.Add(73);
                }
                result.setAttribute("rightItems", arrRightItems);

                string UserCodeDisplayName = ConfigManager.GetConfig("UserCodeDisplayName");
                string UserCodeEditable = ConfigManager.GetConfig("UserCodeEditable");
                if (string.IsNullOrEmpty(UserCodeDisplayName))
                { UserCodeDisplayName = "用户编码"; }
                result.setAttribute("UserCodeDisplayName", UserCodeDisplayName);
                result.setAttribute("UserCodeEditable", ConfigManager.Convert2Boolean(UserCodeEditable, false));
                //版本信息
                result.setAttribute("VersionNum", ConfigManager.GetConfig(ConfigManager.DBVersion));
                //读取版权信息
                string CopyRight = ConfigManager.GetConfig("UI_CopyRight");
                if (string.IsNullOrEmpty(CopyRight))
                {
                    CopyRight = "版权所有及技术支持：<a href='http://www.vendor.example' target='_blank'>示例电子有限责任公司</a>";
                }
                result.setAttribute("CopyRight", CopyRight);
                //读取系统标题
                string SystemTitle = ConfigManager.GetConfig("UI_Title");
                if (string.IsNullOrEmpty(SystemTitle))
                {
                    SystemTitle = "示例考试系统N5版";
                }
                result.setAttribute("SystemTitle", SystemTitle);
                //读取是否支付网关在线支付
                result.setAttribute("IsPayOnline", !string.IsNullOrEmpty(ConfigManager.GetConfig(ConfigManager.PayUrl_99bill)));
                //读取是否显示学生端导出试卷功能
                string strShowStudentPaperExport = ConfigManager.GetConfig("ShowStudentPaperExport");
                // An unset value means the feature is shown. Otherwise only the exact strings "1"
                // and "true" enable it, so "True" disables it.
                bool ShowStudentPaperExport = string.IsNullOrEmpty(strShowStudentPaperExport) || "1".Equals(strShowStudentPaperExport) || "true".Equals(strShowStudentPaperExport);
                result.setAttribute("ShowStudentPaperExport", ShowStudentPaperExport);

                DataTable dataTable = MessageManager.GetAllUnReadMessages();
                // The user ID is an int, so the filter text is numeric. messageID comes from the
                // first matching row in table order.
                DataRow[] dataRowArray = dataTable.Select("toUserID=" + LoginUserID);
                result.setAttribute("messageCount", dataRowArray.Length);
                if (dataRowArray.Length > 0)
                {
                    result.setAttribute("messageID", Convert.ToInt32(dataRowArray[0]["messageID"]));
                }
                //考生有当前考试时，直接进入考试列表
                if (IsPracticeLogin && USERManager.IsInExaming(LoginUserID))
                {
                    result.setAttribute("url", "../StudentCenter/Exam/examlist.html");
                }
                // This is 0 when no log ID is stored in the session.
                result.setAttribute("logid", Convert.ToInt32(Session["Login_LogID"]));
                Response.Write(result.ToString());
            }
        }
        catch (Exception e)
        {
            // Any failure is logged, flagged with the Error response header, and returned as plain
            // text instead of JSON.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "_User.aspx>getLoginUserInfo", e.Message + "\n" + e.StackTrace);
            Response.Write("错误信息：" + e.Message);
        }
    }

    /// <summary>
    /// 加载当前登录用户的详细信息
    /// </summary>
    private void LoadLoginUserInfo()
    {
        if (!CheckUser.checkUserTimeOut())
        {
            return;
        }
        USERINFO userInfo = USERManager.GetUserById(LoginChecker.GetUserID());
        List<string> groups = new List<string>();
        // Group IDs that no longer resolve to a group are skipped.
        foreach (int gid in GROUPUSERManager.GetGroupsByUserID(userInfo.UserID))
        {
            GROUPINFO g = GROUPINFOManager.GetGroupByID(gid);
            if (g != null)
            {
                groups.Add(g.Name);
            }
        }
        List<string> courses = new List<string>();
        foreach (COURSE c in COURSEManager.GetCoursesByUserID(userInfo.UserID))
        {
            courses.Add(c.Name);
        }
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("userID", userInfo.UserID);
        json.setAttribute("userName", USERManager.RemoveBranchCodePrefix(userInfo.Name));
        json.setAttribute("userCode", USERManager.RemoveBranchCodePrefix(userInfo.UserCode));
        json.setAttribute("trueName", userInfo.ChineseName);
        json.setAttribute("qq", userInfo.QQ);
        json.setAttribute("weixin", userInfo.WEIXIN);
        json.setAttribute("phone", userInfo.Mobile);
        json.setAttribute("email", userInfo.Mail);
        json.setAttribute("userGroups", string.Join(",", groups.ToArray()));
        json.setAttribute("userCourses", string.Join(",", courses.ToArray()));
        json.setAttribute("userPic", USERManager.GetUserPhotoURL(userInfo.UserID));
        Response.Write(json.ToString());
    }

    /// <summary>
    /// 保存当前登录用户编辑的详细信息
    /// </summary>
    private void saveLoginUserEditInfo()
    {
        if (!CheckUser.checkUserTimeOut())
        {
            return;
        }
        int uid = LoginChecker.GetUserID();
        USERINFO model = USERManager.GetUserById(uid);
        JsonObject json = new JsonObject();
        string userCode = Request.Form["userCode"];
        // The user code changes only when the form sends the field and UserCodeEditable is on. An
        // empty string still counts as sent.
        if (userCode != null && ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.UserCodeEditable), false))
        {
            // A true result means the code is already in use, the same meaning as in
            // checkUserCodeIsOnly.
            if (USERManager.CheckUserCode(userCode, uid.ToString()))
            {
                json.setAttribute("success", false);
                json.setAttribute("msg", "用户编码已存在！");
                Response.Write(json.ToString());
                return;
            }
            // The branch prefix is stored here and stripped again by RemoveBranchCodePrefix
            // whenever the code is shown.
            model.UserCode = USERManager.AddBranchCodePrefix(userCode);
        }
        // A field absent from the form keeps its old value; an empty string clears it.
        if (Request.Form["trueName"] != null) model.ChineseName = Request.Form["trueName"];
        if (Request.Form["qq"] != null) model.QQ = Request.Form["qq"];
        if (Request.Form["weixin"] != null) model.WEIXIN = Request.Form["weixin"];
        if (Request.Form["phone"] != null) model.Mobile = Request.Form["phone"];
        if (Request.Form["email"] != null) model.Mail = Request.Form["email"];
        USERManager.ModifyUser(model);
        USERLOGManager.InsertUserLog(uid, DateTime.Now, Request.UserHostAddress, UserLogAction.User_Update, "用户修改了个人信息！");
        json.setAttribute("success", true);
        json.setAttribute("msg", "修改成功！");
        Response.Write(json.ToString());
    }

    /// <summary>
    /// 验证用户编码是否唯一
    /// </summary>
    private void checkUserCodeIsOnly()
    {
        string userCode = Request.Form["userCode"];
        string userID = Request.Form["userID"];
        // CheckUserCode returns true when the code is already taken, so the answer is inverted:
        // true here means the code is unique.
        Response.Write(USERManager.CheckUserCode(userCode, userID) ? JsonUtil.JSONFALSE : JsonUtil.JSONTRUE);
    }

    /// <summary>
    /// 用户相关功能权限：模块下各功能项当前用户是否不可用
    /// </summary>
    private void getTBarDisabledByModuleID()
    {
        if (!CheckUser.checkUserTimeOut())
        {
            return;
        }
        int uid = LoginChecker.GetUserID();
        int moduleID = Convert.ToInt32(Request.Form["moduleID"]);
        List<JsonObject> data = new List<JsonObject>();
        foreach (RightItem item in RightItemManager.GetAllPermissionByParent(moduleID))
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("rightID", item.RightID);
            jo.setAttribute("name", item.Name);
            // disabled is true exactly when the user lacks the right.
            jo.setAttribute("disabled", !Right.GetRightItem(uid, item.RightID));
            data.Add(jo);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// 有问卷调查管理权限（141）的人员列表
    /// </summary>
    private void GetRightsItemJson()
    {
        if (!CheckUser.checkUserTimeOut())
        {
            return;
        }
        List<JsonObject> data = new List<JsonObject>();
        foreach (USERINFO u in USERManager.GetUsersByRightItem(141, LoginChecker.GetBranchGroupID()))
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("userID", u.UserID);
            jo.setAttribute("userName", USERManager.RemoveBranchCodePrefix(u.Name));
            jo.setAttribute("trueName", u.ChineseName);
            data.Add(jo);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("totalCount", data.Count);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// 角色列表
    /// </summary>
    private void LoadRoleList()
    {
        List<JsonObject> data = new List<JsonObject>();
        foreach (ROLEADMIN role in ROLEADMINManger.GetAllRoles())
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("roleID", role.RoleID);
            jo.setAttribute("roleName", role.RoleName);
            data.Add(jo);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("totalCount", data.Count);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// 用户照片地址列表（userIDs逗号分隔）
    /// </summary>
    private void getUserPhotosList()
    {
        if (!CheckUser.checkUserTimeOut())
        {
            return;
        }
        List<JsonObject> data = new List<JsonObject>();
        string userIDs = Request.Form["userIDs"];
        if (!string.IsNullOrEmpty(userIDs))
        {
            // uploadUserPhotos pairs uploaded photos with IDs in this exact order, including
            // duplicates.
            Session["UA_UserPhotoList"] = new List<string>(userIDs.Split(','));//uploadUserPhotos按此顺序对应上传的照片
            foreach (string id in userIDs.Split(','))
            {
                // Every segment must be numeric. "1,,2" or a trailing comma throws
                // FormatException.
                int userID = Convert.ToInt32(id);
                JsonObject jo = new JsonObject();
                jo.setAttribute("userID", userID);
                jo.setAttribute("src", USERManager.GetUserPhotoURL(userID));
                data.Add(jo);
            }
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }
    #endregion

    #region 绑定、验证码
    /// <summary>
    /// 当前登录用户绑定手机号，须先用SendPhone取得验证码
    /// </summary>
    private void bindPhone()
    {
        int uid = LoginChecker.GetUserID();
        string phone = Request.Form["phone"];
        JsonObject jo = new JsonObject();
        // Because of short-circuit evaluation, the code is checked and consumed only when a user
        // is logged in and a phone is given. An empty phone also gets the "验证码错误！" message.
        if (uid <= 0 || string.IsNullOrEmpty(phone) || !CheckPhoneCode(phone, Request.Form["code"]))
        {
            jo.setAttribute("success", false);
            jo.setAttribute("msg", uid <= 0 ? "请先登录！" : "验证码错误！");
        }
        else
        {
            USERManager.BindPhone(uid, phone);
            jo.setAttribute("success", true);
            jo.setAttribute("msg", "绑定成功！");
        }
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 当前登录用户绑定邮箱，验证码为发送到该邮箱的验证码
    /// </summary>
    private void bindMail()
    {
        int uid = LoginChecker.GetUserID();
        string mail = Request.Form["mail"];
        string code = Request.Form["code"];
        JsonObject jo = new JsonObject();
        // The comparison with the session code is exact and case-sensitive. The code is removed
        // after a successful bind so it cannot be used twice.
        if (uid <= 0 || string.IsNullOrEmpty(mail) || string.IsNullOrEmpty(code) || !code.Equals(Convert.ToString(Session["CheckCode"])))
        {
            jo.setAttribute("success", false);
            jo.setAttribute("msg", uid <= 0 ? "请先登录！" : "验证码错误！");
        }
        else
        {
            Session.Remove("CheckCode");
            USERManager.BindMail(uid, mail);
            jo.setAttribute("success", true);
            jo.setAttribute("msg", "绑定成功！");
        }
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 发送到手机的验证码是否正确（会话中的验证码及按手机号缓存的验证码），用后即失效
    /// </summary>
    private bool CheckPhoneCode(string phone, string code)
    {
        // The session code must match. The per-phone cached code is checked only if one exists.
        // Both are cleared only on success, so a wrong code leaves them usable.
        if (string.IsNullOrEmpty(code) || !code.Equals(Convert.ToString(Session["CheckCode"])))
        {
            return false;
        }
        object cached = CacheHelper.GetCache(phone + "_CheckCode");
        if (cached != null && !code.Equals(cached.ToString()))
        {
            return false;
        }
        Session.Remove("CheckCode");
        CacheHelper.RemoveCache(phone + "_CheckCode");
        return true;
    }

    /// <summary>
    /// 手机号是否已被使用
    /// </summary>
    private void phoneIsExist()
    {
        string phone = Request.Form["phone"];
        bool exist = false;
        if (!string.IsNullOrEmpty(phone))
        {
            // This is a linear scan over all cached users with an exact, case-sensitive match on
            // Mobile.
            foreach (USERINFO u in CacheManager.GetCache_Users().Values)
            {
                if (phone.Equals(u.Mobile))
                {
                    exist = true;
                    break;
                }
            }
        }
        Response.Write(exist ? JsonUtil.JSONTRUE : JsonUtil.JSONFALSE);
    }

    /// <summary>
    /// 多节点部署信息：服务器模式、主服务器地址、镜像是否允许登录
    /// </summary>
    private void checkMultiServer()
    {
        string serverMode = ConfigManager.GetConfig("ServerMode");
        JsonObject jo = new JsonObject();
        jo.setAttribute("success", true);
        jo.setAttribute("serverMode", serverMode ?? "");
        jo.setAttribute("isMirror", "mirror".Equals(serverMode));
        jo.setAttribute("masterServerURL", ConfigManager.GetConfig("MasterServerURL") ?? "");
        // When IsMirrorEnter is unset, mirrors allow login.
        jo.setAttribute("isMirrorEnter", ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsMirrorEnter"), true));
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 校验手机验证码（sendPhoneCode发送），正确时记下已验证的账户
    /// </summary>
    private void checkVerificationCode()
    {
        string code = Request.Form["code"];
        // The account is the one the code was sent for, taken from the session. The session code
        // is not removed here, so it stays valid for a later step.
        object name = Session["username_checkcode"];
        USERINFO user = name == null ? null : USERManager.GetUserByName(name.ToString());
        if (user != null && !string.IsNullOrEmpty(code) && code.Equals(Convert.ToString(Session["CheckCode"])))
        {
            Session["Checked_UserID"] = user.UserID;
            Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            Response.Write(JsonUtil.JSONFALSE);
        }
    }

    /// <summary>
    /// 校验邮箱验证码（sendMail发送），正确时记下已验证的账户
    /// </summary>
    private void checkMailCode()
    {
        string code = Request.Form["code"];
        object name = Session["username_checkcode"];
        USERINFO user = name == null ? null : USERManager.GetUserByName(name.ToString());
        // Mail codes are cached under "{UserID}_CheckCode", while phone codes are cached under
        // "{phone}_CheckCode".
        object cached = user == null ? null : CacheHelper.GetCache(user.UserID + "_CheckCode");
        if (cached != null && !string.IsNullOrEmpty(code) && code.Equals(cached.ToString()))
        {
            Session["Checked_UserID"] = user.UserID;
            Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            Response.Write(JsonUtil.JSONFALSE);
        }
    }
    #endregion

    #region 密码
    /// <summary>
    /// 通过手机验证码找回密码：name、code、password
    /// </summary>
    private void FindPasswordByPhone()
    {
        string name = Request.Form["name"];
        string code = Request.Form["code"];
        object codeUser = Session["username_checkcode"];
        USERINFO user = string.IsNullOrEmpty(name) ? null : USERManager.GetUserByName(name);
        // The submitted name must equal the account the code was sent for, not just any existing
        // account.
        bool valid = user != null && codeUser != null && name.Equals(codeUser.ToString())
            && !string.IsNullOrEmpty(code) && code.Equals(Convert.ToString(Session["CheckCode"]));
        if (valid)
        {
            Session.Remove("CheckCode");
            CacheHelper.RemoveCache(name + "_CheckCode");
        }
        ResetPassword(valid ? user : null, Request.Form["password"], "验证码错误！");
    }

    /// <summary>
    /// 通过邮箱验证码找回密码：name、code、password
    /// </summary>
    private void FindPassword()
    {
        string name = Request.Form["name"];
        string code = Request.Form["code"];
        USERINFO user = string.IsNullOrEmpty(name) ? null : USERManager.GetUserByName(name);
        object cached = user == null ? null : CacheHelper.GetCache(user.UserID + "_CheckCode");
        bool valid = cached != null && !string.IsNullOrEmpty(code) && code.Equals(cached.ToString());
        if (valid)
        {
            CacheHelper.RemoveCache(user.UserID + "_CheckCode");
            Session.Remove("CheckCode");
        }
        ResetPassword(valid ? user : null, Request.Form["password"], "验证码错误！");
    }

    /// <summary>
    /// 修改密码：首次登录、弱密码登录或验证码验证后的账户（由登录、验证过程记在会话中）
    /// </summary>
    private void UpdatePassword()
    {
        // The precedence is the weak-password account, then the first-login account, then the
        // verified account. All three keys are cleared only after a successful change, so a failed
        // attempt can be retried.
        object uid = Session["ResetPassword_Weak_UserID"] ?? Session["ResetPassword_First_UserID"] ?? Session["Checked_UserID"];
        USERINFO user = uid == null ? null : USERManager.GetUserById(Convert.ToInt32(uid));
        string password = Request.Form["password"];
        // Some clients send the new password as newPwd instead of password.
        if (string.IsNullOrEmpty(password))
        {
            password = Request.Form["newPwd"];
        }
        if (ResetPassword(user, password, "非法请求！"))
        {
            Session.Remove("ResetPassword_Weak_UserID");
            Session.Remove("ResetPassword_First_UserID");
            Session.Remove("Checked_UserID");
        }
    }

    private bool ResetPassword(USERINFO user, string password, string invalidMsg)
    {
        JsonObject jo = new JsonObject();
        bool ok = false;
        if (user == null)
        {
            jo.setAttribute("success", false);
            jo.setAttribute("msg", invalidMsg);
        }
        else if (string.IsNullOrEmpty(password) || (IsStrongPasswordRequired(user.UserID) && !IsStrongPassword(password)))
        {
            jo.setAttribute("success", false);
            jo.setAttribute("msg", "密码强度不够，请输入大小写字母和数字组成的8位以上密码！");
        }
        else
        {
            ok = USERManager.ModifyPwd(user.UserID, password);
            USERLOGManager.InsertUserLog(user.UserID, DateTime.Now, Request.UserHostAddress, UserLogAction.User_UpdatePwd, "用户" + user.Name + "重设了密码");
            jo.setAttribute("success", ok);
            jo.setAttribute("msg", ok ? "修改成功！" : "修改失败！");
        }
        Response.Write(jo.ToString());
        return ok;
    }

    /// <summary>
    /// 是否要求强密码：学员（仅有角色-1）看OpenStudentStrongPassword，其他看OpenStrongPassword
    /// </summary>
    private bool IsStrongPasswordRequired(int userID)
    {
        List<int> roles = USERROLEManager.GetRoles(userID);
        // A user with no roles, or only role -1, is treated as a student.
        bool isStudent = roles.Count == 0 || (roles.Count == 1 && roles[0] == -1);
        return ConfigManager.Convert2Boolean(ConfigManager.GetConfig(isStudent ? "OpenStudentStrongPassword" : "OpenStrongPassword"), false);
    }

    /// <summary>
    /// 验证当前登录用户的旧密码
    /// </summary>
    private void checkLoginUserOldPwd()
    {
        int uid = LoginChecker.GetUserID();
        USERINFO user = uid > 0 ? USERManager.GetUserById(uid) : null;
        bool ok = user != null && LoginChecker.GetInstance().CheckLogin(user.Name, Request.Form["oldPwd"]) != null;
        Response.Write(ok ? JsonUtil.JSONTRUE : JsonUtil.JSONFALSE);
    }

    /// <summary>
    /// 当前登录用户保存修改的密码：oldPwd、newPwd
    /// </summary>
    private void saveLoginUserEidtPwd()
    {
        int uid = LoginChecker.GetUserID();
        USERINFO user = uid > 0 ? USERManager.GetUserById(uid) : null;
        // When no user is logged in, the old-password check is skipped and ResetPassword answers
        // "请先登录！".
        if (user != null && LoginChecker.GetInstance().CheckLogin(user.Name, Request.Form["oldPwd"]) == null)
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("success", false);
            jo.setAttribute("msg", "旧密码错误！");
            Response.Write(jo.ToString());
            return;
        }
        ResetPassword(user, Request.Form["newPwd"], "请先登录！");
    }
    #endregion

    #region 从Excel导入用户
    /// <summary>
    /// 上传用于导入用户的Excel文件，文件名记在Session["fileName"]
    /// </summary>
    private void uploadExcelForImportUsers()
    {
        JsonObject jo = new JsonObject();
        if (!CheckUser.checkUserTimeOut())
        {
            return;
        }
        if (Request.Files.Count == 0 || !UploadUtil.ChekcUploadFiles())
        {
            jo.setAttribute("success", false);
            jo.setAttribute("msg", "请上传Excel文件！");
            Response.Write(jo.ToString());
            return;
        }
        HttpPostedFile file = Request.Files[0];
        // The extension is lowercased, so ".XLSX" is accepted. A file name without an extension
        // yields "" and is rejected.
        string ext = Path.GetExtension(file.FileName).ToLower();
        if (ext != ".xls" && ext != ".xlsx")
        {
            jo.setAttribute("success", false);
            jo.setAttribute("msg", "请上传Excel文件！");
            Response.Write(jo.ToString());
            return;
        }
        string dir = Path.Combine(Server.MapPath("~/Temp"), "Import");
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        // The saved file gets a GUID name, so the client's file name is only echoed back and never
        // used as a path.
        string fileName = Path.Combine(dir, Guid.NewGuid().ToString("N") + ext);
        file.SaveAs(fileName);
        Session["fileName"] = fileName;
        jo.setAttribute("success", true);
        jo.setAttribute("fileName", Path.GetFileName(file.FileName));
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 已上传Excel的第一张表
    /// </summary>
    private DataTable ReadImportExcel()
    {
        // Requires uploadExcelForImportUsers earlier in the same session; without it, ToString on
        // the null session value throws.
        return ExcelUtil.ReadExcel(Session["fileName"].ToString()).Tables[0];
    }

    /// <summary>
    /// Excel中的列名
    /// </summary>
    private void getSourceFieldNamesFormExcel()
    {
        List<JsonObject> data = new List<JsonObject>();
        foreach (DataColumn col in ReadImportExcel().Columns)
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("name", col.ColumnName);
            data.Add(jo);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// 用户字段与Excel列的映射：target为用户字段（扩展字段为field_ID），source为同名的Excel列（无则为空）
    /// </summary>
    private void getMappingListFormExcel()
    {
        DataTable dt = ReadImportExcel();
        List<string[]> targets = new List<string[]>();
        targets.Add(new string[] { "name", "登录名" });
        targets.Add(new string[] { "chinesename", "真实姓名" });
        targets.Add(new string[] { "usercode", ConfigManager.GetConfig("UserCodeDisplayName") ?? "" });
        targets.Add(new string[] { "password", "密码" });
        targets.Add(new string[] { "groupname", "用户组" });
        targets.Add(new string[] { "mobile", "手机" });
        targets.Add(new string[] { "mail", "邮箱" });
        // A missing or empty UserCodeDisplayName falls back to the default label.
        if (string.IsNullOrEmpty(targets[2][1]))
        {
            targets[2][1] = "用户编码";
        }
        USERINFO admin = CacheManager.GetCache_UserInfo(LoginChecker.GetUserID());
        foreach (UserDetailFields field in UserDetailsManager.GetUserDetailFieldsByBranchGroupID(admin.BranchGroupID))
        {
            targets.Add(new string[] { "field_" + field.FieldID, field.Name });
        }
        List<JsonObject> data = new List<JsonObject>();
        foreach (string[] t in targets)
        {
            JsonObject jo = new JsonObject();
            jo.setAttribute("target", t[0]);
            jo.setAttribute("targetName", t[1]);
            // A column is pre-selected only when an Excel header equals the display name exactly.
            jo.setAttribute("source", dt.Columns.Contains(t[1]) ? t[1] : "");
            data.Add(jo);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// Excel中用户组列（groupColumn）的各组名及系统中同名的组
    /// </summary>
    private void GetMappingGroupName()
    {
        DataTable dt = ReadImportExcel();
        string column = Request.Form["groupColumn"];
        if (string.IsNullOrEmpty(column))
        {
            column = "用户组";
        }
        List<JsonObject> data = new List<JsonObject>();
        List<string> names = new List<string>();
        if (dt.Columns.Contains(column))
        {
            foreach (DataRow row in dt.Rows)
            {
                // Names are trimmed, and blanks and repeats are skipped, so each group appears
                // once in first-seen order. The first system group with that name is suggested, or
                // ID 0 if none exists.
                string name = Convert.ToString(row[column]).Trim();
                if (name.Length == 0 || names.Contains(name))
                {
                    continue;
                }
                names.Add(name);
                List<GROUPINFO> groups = GROUPINFOManager.GetGroupByName(name);
                JsonObject jo = new JsonObject();
                jo.setAttribute("sourceName", name);
                jo.setAttribute("groupID", groups.Count > 0 ? groups[0].GroupID : 0);
                jo.setAttribute("groupName", groups.Count > 0 ? groups[0].Name : "");
                data.Add(jo);
            }
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("data", data);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// 导入进度：导入线程在会话中记录importUserTotalCount、importUserCurrent、importUserMsg
    /// </summary>
    private void ResponseExportUsersDetails()
    {
        Thread thread = Session["thread"] as Thread;
        JsonObject jo = new JsonObject();
        jo.setAttribute("success", true);
        jo.setAttribute("total", Convert.ToInt32(Session["importUserTotalCount"]));
        jo.setAttribute("read", Convert.ToInt32(Session["importUserCurrent"]));
        // Once the thread is gone the import counts as finished and its progress keys are removed.
        // Later polls report 0 of 0, finished, with an empty message.
        if (thread == null || !thread.IsAlive)
        {
            jo.setAttribute("finished", true);
            jo.setAttribute("msg", Convert.ToString(Session["importUserMsg"]));
            Session.Remove("thread");
            Session.Remove("importUserTotalCount");
            Session.Remove("importUserCurrent");
            Session.Remove("importUserMsg");
        }
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// 删除上传的导入文件
    /// </summary>
    private void delImportExcel()
    {
        object fileName = Session["fileName"];
        // The file is deleted only if it still exists, but the session key is always removed.
        if (fileName != null && File.Exists(fileName.ToString()))
        {
            File.Delete(fileName.ToString());
        }
        Session.Remove("fileName");
        Response.Write(JsonUtil.JSONTRUE);
    }
    #endregion
}
