/*
 * Handles a logged-in user's settings requests in an ASP.NET HTTP handler. ProcessRequest copies
 * the request's Session, Application, Request, Response and Server into fields, checks the login,
 * then branches on the "action" parameter. Each branch writes one JSON reply. GetConfig gathers UI
 * flags, rights and a user block from GetUserinfo, and sends them AES-encrypted once the user
 * passes its early checks. GetConsole builds dashboard totals and, depending on rights, adds the
 * chart, recent exams, courses, papers and logs from the helpers below. SelectBranch stores the
 * chosen branch and places in session, and GetConfig reads them back; most helpers rely on the
 * fields set by ProcessRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Plugin.Login;
using NQService = Nature.Plugin.NQInfoServiceSendCheckCode;
using Nature.Token;
using System.Text.RegularExpressions;
using System.Globalization;
using Nature.Common.Security;
using System.IO;

/// <summary>
/// Implementing IRequiresSessionState makes ASP.NET give the handler a session; without it
/// context.Session is null and every session read below fails.
/// </summary>
public class SettingsHandler : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
{


    /// <summary>
    /// Action names are matched case-sensitively, so "getconsole" must be lower case while the
    /// others are Pascal case. A missing or unknown action writes nothing. Any exception is logged
    /// and swallowed, so the client gets only what was already written, possibly an empty body.
    /// </summary>
    public void ProcessRequest(System.Web.HttpContext context)
    {
        // These fields must be set before any helper runs, because the helpers reach the session,
        // request and response only through them.
        Session = context.Session;
        Application = context.Application;
        Request = context.Request;
        Response = context.Response;
        Server = context.Server;

        try
        {
            DateTime start = DateTime.Now;
            // Only a positive ID counts as logged in; zero or negative falls through to the "非法请求"
            // failure reply.
            int userID = LoginChecker.GetUserID();
            
            //写入到客户端的数据可以采用以下格式：JSONObject.ToString() 或  string 或  格式化后的字符串
            if (userID > 0)
            {
                String action = Request["action"];
                if ("getconsole".Equals(action))
                {
                    GetConsole();
                }
                else if ("GetConfig".Equals(action))
                {
                    // The UI_MODE preference is saved only after GetConfig returns; if GetConfig
                    // throws, the catch below skips the save.
                    GetConfig();                    
                    ConfigManager.SaveConfig(userID, "UI_MODE", "NEWUI");
                }
                else if ("GetAboutInfo".Equals(action))
                {
                    JsonObject outData = GetAboutInfo();
                    Response.Write(outData.ToString());
                }
                else if ("KeepLogin".Equals(action))
                {
                    // The reply comes from LoginChecker.KeepLogin, not from this class's own
                    // KeepLogin. Its success flag is copied as an integer, so true becomes
                    // isSingleLogin 1 and false becomes 0.
                    JsonObject outData = LoginChecker.KeepLogin(Request);
                    outData.setAttribute("isSingleLogin", Convert.ToInt32(outData.getAttribute("success")));
                    // With full-screen practice on, isClient is true only when the session carries
                    // Test_ExamClient; with it off, every caller is reported as a client.
                    bool isFullScreen = ConfigManager.GetBoolean(ConfigManager.Practice_isFullScreen, false);
                    if (isFullScreen)
                    {
                        outData.setAttribute("isClient", (Session["Test_ExamClient"] != null));                        
                    }
                    else
                    {
                        outData.setAttribute("isClient", true);
                    }
                    
                    Response.Write(outData.ToString());
                }
                else if ("SelectBranch".Equals(action))
                {
                    SelectBranch();

                }


            }
            else
            {
                JsonObject outData = new JsonObject();
                outData.setAttribute("success", false);
                outData.setAttribute("msg", "非法请求！");
                Response.Write(outData.ToString());
            }

            // The elapsed time covers the whole branch taken above. The log line lists only form
            // key names, not values, e.g. "spell:12.5,branchID,placeIDs".
            TimeSpan ts = DateTime.Now - start;


            Logger.Log(Logger.LEVEL.INFO, "settings.ashx", "spell:" + ts.TotalMilliseconds.ToString() + "," + string.Join(",", context.Request.Form.AllKeys));
        }
        catch (Exception e)
        {
            // Only the message and stack trace are recorded; no error JSON is sent to the client.
            Logger.Log(Logger.LEVEL.ERROR, "settings.ashx", e.Message + e.StackTrace);
        }
    }
    /// <summary>
    /// 选择分院
    /// </summary>
    private void SelectBranch()
    {
        // Checks the login again and writes JsonUtil.JSONTRUE or JSONFALSE. branchID goes through
        // Convert.ToInt32, so a missing value becomes 0 and non-numeric text throws into
        // ProcessRequest's catch.
        int userID = LoginChecker.GetUserID();
        if (userID > 0)
        {
            int selectedBranchID = Convert.ToInt32(Request["branchID"]);
            string selectedPlaceIDs = Request["placeIDs"];

            // 2121 and 2123 pass through unchanged, any other positive ID becomes 2122, and zero
            // or negative leaves 0. E.g. branchID 5 gives 2122; branchID 2123 gives 2123; branchID
            // 0 gives 0.
            int branchGroupID = 0;
            if (selectedBranchID == 2121 || selectedBranchID == 2123)
            {
                branchGroupID = selectedBranchID;
            }
            else if (selectedBranchID > 0)
            {
                branchGroupID = 2122;
            }

            Session["BranchGroupID"] = branchGroupID;

            // The choice is written both to user config and to session: the config copy outlives
            // this session, and GetConfig reads the session copy. A null placeIDs is saved to
            // config as empty text but kept as null in session.
            ConfigManager.SaveConfig(userID, "Train_View_BranchID", selectedBranchID.ToString());
            ConfigManager.SaveConfig(userID, "Train_View_PlaceIDs", selectedPlaceIDs ?? string.Empty);

            String subBranches = Request.Form["SubBranchIDs"];

            Session["Train_View_BranchIDs"] = selectedBranchID;
            Session["Train_View_BranchID"] = selectedBranchID;
            Session["Train_View_PlaceIDs"] = selectedPlaceIDs;

            // A non-empty SubBranchIDs replaces Train_View_BranchIDs with the raw comma list, so
            // that key holds an int or a string depending on the path. Only a single entry also
            // replaces Train_View_BranchID: "37" sets it to 37, while "37,38" leaves the selected
            // branch. A single non-numeric entry throws in Convert.ToInt32.
            if (!string.IsNullOrEmpty(subBranches))
            {
                Session["Train_View_BranchIDs"] = subBranches;
                string[] arrSubBranches = subBranches.Split(',');
                if (arrSubBranches.Length == 1)
                {
                    selectedBranchID = Convert.ToInt32(subBranches);
                    Session["Train_View_BranchID"] = selectedBranchID;
                }
            }

            Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            Response.Write(JsonUtil.JSONFALSE);
        }
    }
    /// <summary>
    /// 保持在线状态
    /// </summary>
    private void KeepLogin()
    {
        // Compares the posted token with Application["tokenOnline"], a Hashtable shared by all
        // requests that maps a user ID to the last token issued. Writes success, msg and, when a
        // token is renewed, newoauth. There are three cases: a stored token that differs from the
        // posted one, a stored token equal to it, and no stored token.
        int userID = LoginChecker.GetUserID();
        if (userID > 0)
        {
            JsonObject result = new JsonObject();
            result.setAttribute("success", true);

            //得到token

            String oauth = Request.Form["oauth"];

            // The posted token's iat claim decides the renewal checks below, and its name claim is
            // copied into any new token, so both claims must be present.
            JsonObject user = JWTToken.ReadToken(oauth);

            String deviceid = Request.Form["deviceid"];

            // The table is read here without the lock; every write below takes Application.Lock
            // because concurrent requests share the Hashtable.
            Hashtable htToken = Application["tokenOnline"] as Hashtable;

            //是否开启单一登陆
            bool isSystemSingleLogin = ConfigManager.GetBoolean(ConfigManager.IsSystemSingleLogin, false);
            


            if (htToken != null && htToken.Contains(userID))
            {
                String oldToken = htToken[userID] as String;


                // oauth must be non-null here because Equals is called on it.
                if (!oauth.Equals(oldToken))
                {
                    //相同账号在不同设备上登录
                    JsonObject olduser = JWTToken.ReadToken(oldToken);
                    String msg = String.Empty;
                    object olddeviceobj = olduser.getAttribute("device");
                    String old_device = olddeviceobj == null ? string.Empty : olddeviceobj.ToString();
                    // Same device as the stored token: the posted token's iat decides the outcome.
                    // More than 20 minutes old fails with msg "登录状态超时"; otherwise a new token
                    // replaces the stored one. E.g. iat 12 minutes ago gives success with
                    // newoauth; 25 minutes ago gives success false.
                    if (old_device.Equals(deviceid))
                    {
                        //同一设备，判断是否登录过期（20分钟）
                        DateTime iat = Convert.ToDateTime(user.getAttribute("iat"));
                        TimeSpan ts = DateTime.Now - iat;

                        string newoauth="";
                        if (ts.TotalMinutes > 20)
                        {
                            
                            //认为登录过期
                            msg = "登录状态超时";
                            result.setAttribute("success", false);
                            Logger.Log(Logger.LEVEL.INFO, "settings.ashx>KeepLogin", "登录时间超过20分钟，登录超时");

                        }
                        else
                        {
                            result.setAttribute("success", true);
                            JWTToken test = new JWTToken();
                            newoauth = test.CreateToken(userID, user.getAttribute("name").ToString(),deviceid);
                            Application.Lock();
                            try
                            {
                                htToken[userID] = newoauth;
                            }
                            finally
                            {
                                Application.UnLock();
                            }

                            //延续登录时间。
                            Logger.Log(Logger.LEVEL.INFO, "settings.ashx>KeepLogin", "登录时间15-20分钟之间，延续token有效时间。");
                            result.setAttribute("newoauth", newoauth);
                        }

                    }
                    else
                    {
                        //不同设备
                        //在线考试则直接退出下线
                        bool isInExam = false;
                        // Any role ID of 0 or more sets isInExam, so only a user whose roles are
                        // all negative, or who has none, counts as not in exam. With isInExam true
                        // and system single login off, nothing changes: success stays true and msg
                        // stays empty.
                        List<int> roles = USERROLEManager.GetRoles(userID);
                        foreach (int roleid in roles)
                        {
                            if (roleid >= 0)
                            {
                                isInExam = true;
                                break;
                            }
                        }


                        if (isInExam && !isSystemSingleLogin)
                        {
                            //维护的不下线
                        }
                        else
                        {
                            try
                            {

                                // The message is built from the last login log. When Description
                                // contains ":", it is split on ":" and needs at least four parts.
                                // E.g. "a:Phone-1234:10:30" gives device "Phone" (part 1 minus its
                                // last five characters) and time "1030" (parts 2 and 3 joined).
                                USERLOG log = USERLOGManager.GetUserLoginLog(userID);

                                string friendlyDeviceName = string.Empty;
                                string loginTime = string.Empty;

                                if (log != null)
                                {
                                    if (log.Description.Contains(":"))
                                    {
                                        String[] advs = log.Description.Split(':');
                                        friendlyDeviceName = advs[1];
                                        friendlyDeviceName = friendlyDeviceName.Substring(0, friendlyDeviceName.Length - 5);
                                        loginTime = advs[2] + advs[3];
                                    }
                                }

                                msg = "您的账号在其他设备上登录！\n" + loginTime + "，位置：" + log.Ip;
                                // The session login ID is replaced by its negation, e.g. 42
                                // becomes -42. The catch below does the same, so a failure while
                                // building the message ends in the same session state.
                                Session[SessionList.LoginUserID] = -1 * userID;
                                Logger.Log(Logger.LEVEL.INFO, "调试", "认定为异地登录msg:" + msg + ",new_device:" + deviceid + ",old_device:" + old_device);
                                result.setAttribute("success", false);


                            }
                            catch (Exception e)
                            {
                                Session[SessionList.LoginUserID] = -1 * userID;
                                Logger.Log(Logger.LEVEL.ERROR, "调试", "异地登陆认定,异常...." + e.Message + e.StackTrace);
                                msg = "异常，" + e.Message;
                                result.setAttribute("success", false);
                            }
                        }
                    }

                    result.setAttribute("msg", msg);


                }
                else
                {
                    // Same token as stored: success stays true and the only question is whether to
                    // renew it.
                    result.setAttribute("success", true);

                    //判断是否需要更新令牌
                    DateTime iat = Convert.ToDateTime(user.getAttribute("iat"));
                    TimeSpan ts = DateTime.Now - iat;

                    string newoauth="";
                    // Renewal happens only once the token is older than 15 minutes. E.g. iat 16
                    // minutes ago returns newoauth and updates the table; 10 minutes ago returns
                    // success alone.
                    if (ts.TotalMinutes > 15)
                    {
                        JWTToken test = new JWTToken();
                        newoauth = test.CreateToken(userID, user.getAttribute("name").ToString(), deviceid);
                        Application.Lock();
                        try
                        {
                            htToken[userID] = newoauth;
                        }
                        finally
                        {
                            Application.UnLock();
                        }
                        result.setAttribute("newoauth", newoauth);
                    }

                }
            }
            else
            {
                // No stored token: the table is fetched again under the lock and created if still
                // absent, so two concurrent first requests cannot each install their own Hashtable
                // and lose an entry. The posted token is stored, and the session login ID is set
                // back to the positive value.
                Application.Lock();
                try
                {
                    htToken = Application["tokenOnline"] as Hashtable;
                    if (htToken == null)
                    {
                        htToken = new Hashtable();
                        Application["tokenOnline"] = htToken;
                    }
                    htToken[userID] = oauth;
                }
                finally
                {
                    Application.UnLock();
                }

                Session[SessionList.LoginUserID] = userID;
                Logger.Log(Logger.LEVEL.INFO, "setting.ashx>KeepLogin", "恢复登录状态！");
            }


            // Debug_SingleLogin_AlwaysOnline forces success true after all checks; msg, the table
            // writes and any session change stay as they were.
            bool debugAlways = ConfigManager.GetBoolean("Debug_SingleLogin_AlwaysOnline", false);
            if (debugAlways)
            {
                result.setAttribute("success", true);                
            }


            Response.Write(result.ToString());
            return;

        }

        // Reached only when the user ID is not positive.
        JsonObject errInfo = new JsonObject();
        errInfo.setAttribute("success", false);
        errInfo.setAttribute("msg", "当前登录状态异常！");
        Response.Write(errInfo.ToString());
    }
    /// <summary>
    /// Returns a two-element array of browser name and version from the first pattern that matches,
    /// case-insensitively, in the order below. Order matters because agent strings carry several
    /// tokens: Edge agents also contain "Chrome/" and "Safari/", and Chrome agents contain
    /// "Safari/". With no match both elements stay null and the agent is logged. userAgent must not
    /// be null, since Regex.Match throws on null.
    /// </summary>
    public   string[] GetBrowserInfo(string userAgent)
    {
        string[] BrowserInfo = new string[2];

        string Browser = string.Empty;
        string Device = string.Empty;
        string Brand = string.Empty;

        Browser = string.Empty;

        string pattern = "360SE\\/([^\\s]+)";
        Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
        Match match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "360SE";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }

        // The version stops at whitespace, ";" or "|", e.g. "MSIE 10.0; Windows NT" gives "10.0".
        pattern = "MSIE\\s([^\\s|;]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "IE";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }
        // Trident without MSIE: the version is the text between "rv:", searched from the Trident
        // match onward, and the next ")". E.g. "Trident/7.0; rv:11.0) like Gecko" gives "11.0".
        // The version stays empty unless both markers are found.
        pattern = "Trident\\/([^\\s]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "IE";
            int idx = userAgent.IndexOf("rv:", match.Index);
            int idxEnd = userAgent.IndexOf(")", idx);
            string ver = "";
            if (idxEnd >= 0 && idx >= 0)
            {
                ver = userAgent.Substring(idx + 3, idxEnd - idx - 3);
            }
            BrowserInfo[1] = ver;

            return BrowserInfo;
        }
        pattern = "Edge\\/([^\\s]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "Edge";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }


        pattern = "FireFox\\/([^\\s]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "FireFox";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }

        pattern = "Chrome\\/([^\\s]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "Chrome";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }


        // "Opera" may be followed by whitespace, "/" or "|" (inside brackets the bar is literal),
        // e.g. "Opera/9.80 (Windows" gives "9.80".
        pattern = "Opera[\\s|\\/]([^\\s]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "Opera";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }


        pattern = "safari\\/([^\\s]+)";
        regex = new Regex(pattern, RegexOptions.IgnoreCase);
        match = regex.Match(userAgent);
        if (match.Success)
        {
            BrowserInfo[0] = "Safari";
            BrowserInfo[1] = match.Groups[1].Value;
            return BrowserInfo;
        }

        // Reached only when no pattern matched; both array elements are still null.
        Logger.Log(Logger.LEVEL.INFO, "调试UserAgent", userAgent);

        return BrowserInfo;
    }

    /// <summary>
    /// Builds the "userconfig" block that GetConfig embeds: identity, display settings with
    /// defaults, payment and export flags, the unread message count and the session's login log ID.
    /// The user must be in the user cache, since user.Name is read at once.
    /// </summary>
    private JsonObject GetUserinfo()
    {

        //获取用户信息
        bool gradeStudent = false;


        int userID = LoginChecker.GetUserID();
        USERINFO user = CacheManager.GetCache_UserInfo(userID);
        JsonObject userInfo = new JsonObject();
        userInfo.setAttribute("userName", USERManager.RemoveBranchCodePrefix(user.Name));
        userInfo.setAttribute("chineseName", user.ChineseName);
        userInfo.setAttribute("defaultSubjectID", user.DefaultSubjectID);
        userInfo.setAttribute("defaultCourseID", 0);
        userInfo.setAttribute("userID", user.UserID);
        JsonArray data = new JsonArray();

        String UserCodeDisplayName = "";
        String UserCodeEditable = "";
        UserCodeDisplayName = ConfigManager.GetConfig("UserCodeDisplayName");
        UserCodeEditable = ConfigManager.GetConfig("UserCodeEditable");
        // Empty settings fall back to "用户编码" and "false". UserCodeEditable then goes through
        // Convert.ToBoolean, which accepts only true or false text in any case, so "1" throws.
        if (string.IsNullOrEmpty(UserCodeDisplayName))
        {
            UserCodeDisplayName = "用户编码";
        }
        if (string.IsNullOrEmpty(UserCodeEditable))
        {
            UserCodeEditable = "false";
        }

        userInfo.setAttribute("UserCodeDisplayName", UserCodeDisplayName);
        userInfo.setAttribute("UserCodeEditable", Convert.ToBoolean(UserCodeEditable));
	
	
        String VersionNum = "1.1";

        VersionNum = ConfigManager.GetConfig(ConfigManager.DBVersion);
        userInfo.setAttribute("VersionNum", VersionNum);

        String CopyRight = "";
        CopyRight = ConfigManager.GetConfig("UI_CopyRight");

        if (string.IsNullOrEmpty(CopyRight))
        {
            CopyRight = "版权所有及技术支持：<a href='http://www.vendor.example' target='_blank'>示例软件</a>";
        }
        userInfo.setAttribute("CopyRight", CopyRight);


        String SystemTitle = ConfigManager.GetConfig("UI_Title");
        if (string.IsNullOrEmpty(SystemTitle))
        {
            SystemTitle = "考试系统N5版";
        }
        userInfo.setAttribute("SystemTitle", SystemTitle);

        bool isPayOnline = false;
        // Online payment is reported as enabled whenever the payment URL setting is non-empty; the
        // URL itself is not checked.
        string configVal = ConfigManager.GetConfig(ConfigManager.PayUrl_99bill);
        if (!string.IsNullOrEmpty(configVal))
        {
            isPayOnline = true;
        }
        userInfo.setAttribute("IsPayOnline", isPayOnline);

        bool showStudentPaperExport = true;
        // Defaults to true when unset. Once set, only the exact strings "1" or "true" enable it,
        // so "True" or "yes" turn it off.
        string configVal2 = ConfigManager.GetConfig("ShowStudentPaperExport");
        if (!string.IsNullOrEmpty(configVal2))
        {
            showStudentPaperExport = ("1".Equals(configVal2) || "true".Equals(configVal2));
        }
        userInfo.setAttribute("ShowStudentPaperExport", showStudentPaperExport);

        //获取未读信息数量
        DataTable dtNotRead = MessageManager.GetAllUnReadMessages();

        DataRow[] drNotRead = dtNotRead.Select("recieved=0 and [type]>=0 and toUserID=" + userID);
        userInfo.setAttribute("messageCount", drNotRead.Length);
        if (drNotRead.Length > 0)
        {
            userInfo.setAttribute("messageID", Convert.ToInt32(drNotRead[0]["messageID"]));
        }


        if (gradeStudent)
        {
            bool isInExam = USERManager.IsInExaming(Convert.ToInt32(userID));

            if (isInExam)
            {
                userInfo.setAttribute("url", "../StudentCenter/Exam/examlist.html");
            }
        }

        // Convert.ToInt32 turns a missing Login_LogID into 0.
        userInfo.setAttribute("logid", Convert.ToInt32(Session["Login_LogID"]));

        return userInfo;
    }

    /// <summary>
    /// Writes one of three replies: a login-page URL when the session has no login ID, the
    /// StudentCenter URL when the user's only role is -1, or the full configuration. The full
    /// object is serialized and encrypted with AESHelper using the server serial and "nature" plus
    /// the customer number, then sent as "data". Those two inputs go along Base64-encoded in
    /// "info".
    /// </summary>
    private void GetConfig()
    {

        // Only a missing key triggers this reply; UI_LoginPage falls back to "Login.html" when
        // unset.
        if (Session[SessionList.LoginUserID] == null)
        {
            JsonObject jsonError = new JsonObject();
            jsonError.setAttribute("success", false);
            //非法请求
            string url = ConfigManager.GetConfig("UI_LoginPage");
            if (string.IsNullOrEmpty(url))
            {
                url = "Login.html";
            }
            jsonError.setAttribute("url", url);
            Response.Write(jsonError.ToString());
            return;
        }

        int userID = LoginChecker.GetUserID();

        USERINFO user = CacheManager.GetCache_UserInfo(userID);

        int mgr_gid = user.BranchGroupID;

        List<int> roles = USERROLEManager.GetRoles(userID);
        // Exactly one role, and that role -1, marks a pure student; a student who holds any other
        // role gets the full configuration.
        if (roles.Count == 1 && roles.Contains(-1))
        {
            JsonObject onlyStuUser = new JsonObject();
            onlyStuUser.setAttribute("success", true);
            onlyStuUser.setAttribute("url", "StudentCenter/index.html");
            Response.Write(onlyStuUser.ToString());

            return;
        }

        bool adminSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);


        JsonObject config = new JsonObject();
        config.setAttribute("success", true);
        config.setAttribute("AdminSubGroup", adminSubGroup);


        JsonObject j_user = new JsonObject();
        j_user.setAttribute("userid", user.UserID);
        j_user.setAttribute("name", user.Name);
        j_user.setAttribute("chinesename", user.ChineseName);
        config.setAttribute("user", j_user);

        bool IsCourseNameOnly = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsCourseNameOnly"), true);
        config.setAttribute("IsCourseNameOnly", IsCourseNameOnly);

        bool ProblemRevise = false;

        string ProblemRevise_Config = ConfigManager.GetConfig(ConfigManager.ProblemRevise);
        if (!string.IsNullOrEmpty(ProblemRevise_Config))
        {
            ProblemRevise = ("1".Equals(ProblemRevise_Config) || "true".Equals(ProblemRevise_Config));
        }

        config.setAttribute("ProblemRevise", ProblemRevise);

        String Modules = ConfigManager.GetConfig(ConfigManager.Modules);
        bool ProblemAdmin = false;
        bool StudyAdmin = false;
        bool ExamAdmin = true;
        bool MultiServer = false;
        String uitype = "";

        // Modules must be JSON object text. ProblemAdmin, Study, Exam and MultiServer each
        // override their defaults (false, false, true, false) only when the key is present. E.g.
        // {"Study":true} gives StudyAdmin true and leaves ExamAdmin true.
        if (!string.IsNullOrEmpty(Modules))
        {
            JsonObject mods = (JsonObject)JsonTextParser.ParseText(Modules);
            if (mods.ContainsKey("ProblemAdmin"))
            {
                ProblemAdmin = Convert.ToBoolean(mods.getAttribute("ProblemAdmin"));
            }
            if (mods.ContainsKey("Study"))
            {
                StudyAdmin = Convert.ToBoolean(mods.getAttribute("Study"));
            }
            if (mods.ContainsKey("Exam"))
            {
                ExamAdmin = Convert.ToBoolean(mods.getAttribute("Exam"));
            }
            if (mods.ContainsKey("MultiServer"))
            {
                MultiServer = Convert.ToBoolean(mods.getAttribute("MultiServer"));
            }

            if (mods.ContainsKey("uitype"))
            {
                uitype = (mods.getAttribute("uitype")).ToString();
            }

            //如果有分院，则进一步读取分院的模块权限设置
            if (mgr_gid > 0)
            {
                Branch_Modules branchmodule = BranchModulesManager.GetBranchModules(mgr_gid);
                if (branchmodule != null)
                {
                    ProblemAdmin = Convert.ToBoolean(branchmodule.Problem);
                    StudyAdmin = Convert.ToBoolean(branchmodule.Study);

                }
            }

        }

        config.setAttribute("ProblemAdmin", ProblemAdmin);
        config.setAttribute("ExamAdmin", ExamAdmin);

        bool ExamMonitor_ResetPD = ConfigManager.GetBoolean("ExamMonitor_ResetPD", true);
        config.setAttribute("ExamMonitor_ResetPD", ExamMonitor_ResetPD);

        config.setAttribute("StudyAdmin", StudyAdmin);
        // Paper analysis has no setting of its own; it mirrors ProblemAdmin.
        config.setAttribute("PaperAnalyse", ProblemAdmin);
        config.setAttribute("MultiServer", MultiServer);
        config.setAttribute("UIType", uitype);

        string PluginName = ConfigManager.GetConfig("PluginName");
        config.setAttribute("PluginName", PluginName);

        String subbranch = string.Empty;
        String branchNames = string.Empty;
        string fixbranches = "";
        int branchGroupID = 0;
        // These session values come from SelectBranch; without them the branch is 0 and no places
        // are listed.
        if (Session["Train_View_BranchID"] != null)
        {
            branchGroupID = Convert.ToInt32(Session["Train_View_BranchID"]);
        }

        if (branchGroupID > 0)
        {
            List<int> subbranches = GROUPINFOManager.GetGroupIDsByParentID(branchGroupID);
            subbranch = Util.Join(subbranches);
        }

        string selectedPlaceIDs = "";

        if (Session["Train_View_PlaceIDs"] != null)
        {
            selectedPlaceIDs = Convert.ToString(Session["Train_View_PlaceIDs"]);
        }

        string places = string.Empty;
        // Builds the place part of TrainingTarget. Only the first ID in the list contributes a
        // bracketed name, and only if the cache has it; "..." is then added. E.g. "3,7" with place
        // 3 named A gives "[A]..."; if 3 is unknown it gives "...". Each ID must be numeric or
        // Convert.ToInt32 throws inside the search.
        if (!string.IsNullOrEmpty(selectedPlaceIDs))
        {
            String[] placeIDs = selectedPlaceIDs.Split(',');
            string placenames = "";
            List<AttendancePlace> allPlaces = CacheManager.GetCache_AttendancePlace();
            int j = 0;
            foreach (String placeID in placeIDs)
            {
                AttendancePlace place = allPlaces.Find(delegate (AttendancePlace p)
                {
                    return p.PlaceID == Convert.ToInt32(placeID);
                });
                if (place != null)
                {
                    placenames = placenames + "'" + place.Name + "',";
                    if (j < 1)
                        places = places + "[" + place.Name + "]";
                }

                j++;
            }

            placenames = placenames.TrimEnd(',');

            branchNames = placenames;

            if (placeIDs.Length > 0)
            {
                places += "...";
            }
        }

        // branchGroupID here is the branch selected in session, not the user's own group.
        // TrainingTarget joins its name, a space and the place text, e.g. "<name> [A]...".
        string branchName = GROUPINFOManager.GetGroupNamesByGroupIDs(Convert.ToString(branchGroupID));

        config.setAttribute("TrainingTarget", branchName + " " + places);




        // Only the exact text "1" or "true" makes synced users read-only.
        String sync = ConfigManager.GetConfig(ConfigManager.UserAdmin_SyncUsers_ReadOnly);
        bool readOnlySyncUsers = false;
        if (!string.IsNullOrEmpty(sync))
        {
            readOnlySyncUsers = "1".Equals(sync) || "true".Equals(sync);
        }
        config.setAttribute("UserAdmin_ReadOnly", readOnlySyncUsers);


        String config_allstu = string.Empty;
        // A user with a branch group reads UserAdmin_AllStudentAdmin from that branch's config;
        // others read the system setting. Either way true is passed as the default to
        // Convert2Boolean.
        if (mgr_gid > 0)
        {
            config_allstu = ConfigManager.GetBranchConfig(mgr_gid, "UserAdmin_AllStudentAdmin");
        }
        else
        {
            config_allstu = ConfigManager.GetConfig(ConfigManager.UserAdmin_AllStudentAdmin);
        }


        bool allstudentAdmin = ConfigManager.Convert2Boolean(config_allstu, true);

        config.setAttribute("UserAdmin_AllStudentAdmin", allstudentAdmin);


        bool AllstudentCtlEnalbe = ConfigManager.GetBoolean("EnableAddALLStudents", true);

        config.setAttribute("EnableAddALLStudents", AllstudentCtlEnalbe);




        bool isCheck = ConfigManager.GetBoolean("Audit_isOpenCheck", false);

        config.setAttribute("Paper_isCheck", isCheck);

        //是否在所有试卷界面中显示设置为题库试卷的按钮
        bool Paper_ShowImportToBanks = ConfigManager.GetBoolean("Paper_ShowImportToBanks", true);
        config.setAttribute("Paper_ShowImportToBanks", Paper_ShowImportToBanks);




        int maxPaperAuditValue = 0;
        List<PaperAuditSetting> paperAuditSettings = PaperAuditSettingManage.GetPaperAuditSettingList();
        JsonObject paperAuditConfig = new JsonObject();

        bool paperIsCheck = ConfigManager.GetBoolean("Audit_isOpenCheck", false);
        string paperCheckType = ConfigManager.GetConfig("Audit_checkType");
        bool showCheckTab = ConfigManager.GetBoolean("Audit_ShowCheckTab", false);

        // Under BBPlugin only admins keep the audit check tab, whatever Audit_ShowCheckTab says.
        if ("BBPlugin".Equals(PluginName))
        {
            List<int> roleids = USERROLEManager.GetRoles(userID);
            if (!roleids.Contains((int)ROLEINFO.ROLE.Admin))
            {
                showCheckTab = false;
            }
        }

        bool showWaitCheck = ConfigManager.GetBoolean("Audit_ShowWaitCheck", false);

        paperAuditConfig.setAttribute("IsCheck", paperIsCheck);
        paperAuditConfig.setAttribute("CheckType", paperCheckType);
        paperAuditConfig.setAttribute("ShowCheckTab", showCheckTab);
        paperAuditConfig.setAttribute("ShowWaitCheck", showWaitCheck);

        // Under QDQTPlugin, IsCheckTemplate is set to true for every user, admin or not; other
        // plugins leave the key unset.
        if ("QDQTPlugin".Equals(PluginName))
        {
            config.setAttribute("IsCheckTemplate", true);
            if (roles.Contains((int)ROLEINFO.ROLE.Admin))
            {
                config.setAttribute("IsCheckTemplate", true);
            }
        }


        // MaxAuditValue is the AuditID of the last setting in the order GetPaperAuditSettingList
        // returns, not a computed maximum; with no settings it stays 0.
        List<JsonObject> audits = new List<JsonObject>();
        foreach (PaperAuditSetting setting in paperAuditSettings)
        {
            JsonObject audit = new JsonObject();
            audit.setAttribute("name", setting.Name);
            audit.setAttribute("value", setting.AuditID);
            audits.Add(audit);
            maxPaperAuditValue = setting.AuditID;
        }
        paperAuditConfig.setAttribute("data", audits);
        paperAuditConfig.setAttribute("MaxAuditValue", maxPaperAuditValue);

        // The audit block is sent as Base64 of its UTF-8 JSON text, so the client has to decode it
        // before parsing.
        config.setAttribute("PaperAuditSettings", Util.EncodeBase64("utf-8", paperAuditConfig.ToString()));
        config.setAttribute("PAPERAUDIT_VALUE", maxPaperAuditValue);

        config.setAttribute("MARK_DigitalCount", 2);

        bool isProblemCheck = ConfigManager.GetBoolean("ProblemAudit_isOpenCheck", false);

        config.setAttribute("Problem_isCheck", isProblemCheck);


        bool showBlank = ConfigManager.GetBoolean("ShowBlankType", true);
        config.setAttribute("ShowBlankType", showBlank);

        bool OpenStrongPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStrongPassword"), false);
        config.setAttribute("OpenStrongPassword", OpenStrongPassword);

        bool OpenStudentStrongPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStudentStrongPassword"), false);
        config.setAttribute("OpenStudentStrongPassword", OpenStudentStrongPassword);



        bool IsShowRepeatScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ScoreAdmin_IsShowRepeatScore"), true);
        config.setAttribute("IsShowRepeatScore", IsShowRepeatScore);

        bool XinKaoShow = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("XinKaoShow"), false);
        config.setAttribute("XinKaoShow", XinKaoShow);

        string xinkaoserverurl = ConfigManager.GetConfig("XinKaoServerUrl");
        config.setAttribute("XinKaoServerUrl", xinkaoserverurl);

        config.setAttribute("logo", "Images/leaf-small.png");

        String SystemTitle = ConfigManager.GetConfig("UI_Title");
        string UI_Copyright = ConfigManager.GetConfig("UI_CopyRight");
        if (string.IsNullOrEmpty(SystemTitle))
        {
            SystemTitle = "示例考试系统N5版";
        }
        if (string.IsNullOrEmpty(UI_Copyright))
        {
            UI_Copyright = "Copyright 1995-2024&nbsp;<a href='http://www.vendor.example' target='_blank'>示例软件</a>";
        }

        string reqUrl = Request.Url.ToString();
        string prefix = "";

        if (PluginName.Contains("ValleVelPlugin"))
        {
            Match match = Regex.Match(reqUrl, @"(http://|https://)(?<prefix>[^.]+).(vendor|examonline).example", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                prefix = match.Groups[3].ToString().ToLower();
            }
        }

        if ("demo2".Equals(prefix))
        {
            SystemTitle = "考试学习系统";
            UI_Copyright = "  ";
        }


        config.setAttribute("SystemTitle", SystemTitle);

        //绩效考核
        bool isEnableAdjustScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EnabledAdjustScore"), false);
        bool isEnableApprovalAdjustScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EnabledApprovalAdjustScore"), false);
        config.setAttribute("EnabledAdjustScore", isEnableAdjustScore);
        config.setAttribute("EnabledApprovalAdjustScore", isEnableApprovalAdjustScore);

        //默认考试时间
        decimal defautSecond = ConfigManager.GetNumber("DEFAULT_TimeAllocated", 90);

        config.setAttribute("DEFAULT_TimeAllocated", defautSecond);
        config.setAttribute("BranchGroupID", mgr_gid);



        //界面标题图片
        string title_image = ConfigManager.GetConfig("UI_TitleImage");
        // The image name is always placed under images/login/, e.g. an unset value gives
        // "images/login/default_titles.png"; GetAboutInfo builds the same path.
        if (string.IsNullOrEmpty(title_image))
        {
            title_image = "default_titles.png";
        }
        config.setAttribute("UI_TitleImage", "images/login/" + title_image);


        //界面版权信息

        config.setAttribute("CopyRight", UI_Copyright);
        string VersionNum = ConfigManager.GetConfig("DBVersion");
        config.setAttribute("VersionNum", VersionNum);


        string customerNumber = ConfigManager.GetConfig("CustomerNumber");
        config.setAttribute("CustomerNumber", customerNumber);

        JsonObject RightItems = new JsonObject();

        string serverMode = ConfigManager.GetConfig("ServerMode");

        // Every RightItems flag comes from Right.GetRightItem for this user, with two exceptions:
        // Exam_AdjustScore is forced false while adjust-score is disabled, and Paper_CheckTemplate
        // reflects only the admin role.
        bool ProblemAdmin_right = Right.GetRightItem(userID, (int)Rights.Problem_Admin);
        bool ProblemImport_right = Right.GetRightItem(userID, (int)Rights.Problem_Import);
        bool ProblemExport_right = Right.GetRightItem(userID, (int)Rights.Problem_Export);
        config.setAttribute("IsProblemAdmin", ProblemAdmin_right);
        RightItems.setAttribute("Problem_Admin", ProblemAdmin_right);
        RightItems.setAttribute("Problem_Import", ProblemImport_right);
        RightItems.setAttribute("Problem_Export", ProblemExport_right);
        RightItems.setAttribute("Course_Content", Right.GetRightItem(userID, (int)Rights.Course_Content));
        RightItems.setAttribute("Course_User", Right.GetRightItem(userID, (int)Rights.Course_User));
        RightItems.setAttribute("Course_Feature", Right.GetRightItem(userID, (int)Rights.Course_Feature));
        RightItems.setAttribute("Paper_Import", Right.GetRightItem(userID, (int)Rights.Paper_Import));
        RightItems.setAttribute("Paper_Export", Right.GetRightItem(userID, (int)Rights.Paper_Export));
        RightItems.setAttribute("Paper_Compare", Right.GetRightItem(userID, (int)Rights.Paper_Compare));
        RightItems.setAttribute("Exam_Admin", Right.GetRightItem(userID, (int)Rights.Exam_Admin));
        RightItems.setAttribute("Exam_Arrange", Right.GetRightItem(userID, (int)Rights.Exam_Arrange));
        RightItems.setAttribute("User_Admin", Right.GetRightItem(userID, (int)Rights.User_Admin));

        if (isEnableAdjustScore)
        {
            RightItems.setAttribute("Exam_AdjustScore", Right.GetRightItem(userID, (int)Rights.Exam_AdjustScore));
        }
        else
        {
            RightItems.setAttribute("Exam_AdjustScore", false);
        }



        RightItems.setAttribute("Paper_CheckTemplate", roles.Contains((int)ROLEINFO.ROLE.Admin));
        config.setAttribute("RightItems", RightItems);



        // This list is edited below before it is sent: admins gain 0, YSBZSPlugin drops 76 and
        // 111, and the business and mirror filters remove more.
        List<int> rights = CacheManager.GetCache_UserRights(userID);
        JsonArray rightResult = new JsonArray();
        if (roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            rights.Add(0);
        }
        //0是唯一管理员，只用于等保要求

        //如果是该插件，那么取消批阅与比对的功能
        if ("YSBZSPlugin".Equals(PluginName))
        {
            if (rights.Contains(76)) rights.Remove(76);
            if (rights.Contains(111)) rights.Remove(111);
        }


        bool isSystemAdmin = roles.Contains((int)ROLEINFO.ROLE.Admin);

        bool IsSystemAdmin_NoBusinessAuth = ConfigManager.GetBoolean("IsSystemAdmin_NoBusinessAuth", false);

        bool IsBusinessAuth = true;
        if (isSystemAdmin && IsSystemAdmin_NoBusinessAuth)
        {
            IsBusinessAuth = false;
        }

        // With business authorisation off (an admin while IsSystemAdmin_NoBusinessAuth is true),
        // every right of 40 or more is removed. The loop runs backwards so removals do not shift
        // entries not yet visited. E.g. [0,12,45,72] becomes [0,12].
        if (IsBusinessAuth == false)
        {
            for (int i = rights.Count - 1; i >= 0; i--)
            {
                if (rights[i] >= 40)
                {
                    rights.Remove(rights[i]);
                }
            }
        }

        // In mirror server mode only rights 70 to 79 remain, and the loop already drops 0 because
        // it lies outside that range. E.g. [0,12,72,85] becomes [72].
        if ("mirror".Equals(serverMode))
        {


            for (int i = rights.Count - 1; i >= 0; i--)
            {
                //除70～80外 其余暂时下线
                if (rights[i] >= 70 && rights[i] < 80)
                {
                    continue;
                }

                rights.Remove(rights[i]);
            }

            if (rights.Contains(0))
            {
                rights.Remove(0);
            }
        }

        // Rights are sent as Base64 of the comma-joined IDs, e.g. [72,75] is encoded from "72,75".
        config.setAttribute("Rights", Util.EncodeBase64("utf-8", Util.Join(",", rights)));

        JsonObject userConfig = GetUserinfo();
        config.setAttribute("userconfig", userConfig);


        bool IsShowOrder = false;
        // This is an exact plugin-name match, unlike the Contains test above. For that plugin,
        // BanZhuRen and BanZhuRen_ZhengZhi roles get IsShowOrder only when UserCode contains ten
        // consecutive digits anywhere, since the pattern is not anchored. Under other plugins only
        // admins get it.
        if ("Nature.Plugin.ValleVelPlugin".Equals(PluginName))
        {
            if (roles.Contains((int)ROLEINFO.ROLE.BanZhuRen) || roles.Contains((int)ROLEINFO.ROLE.BanZhuRen_ZhengZhi))
            {
                if (Regex.IsMatch(user.UserCode, "[0-9]{10}"))
                {
                    IsShowOrder = true;
                }
            }
        }
        else
        {
            IsShowOrder = roles.Contains((int)ROLEINFO.ROLE.Admin);
        }

        bool enableGroupTest = false;
        // ShowSyncMenu is set only for TY306Plugin; other plugins omit the key.
        if ("TY306Plugin".Equals(PluginName))
        {
            enableGroupTest = true;
            config.setAttribute("ShowSyncMenu", enableGroupTest);
        }


        bool IsResetPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsUserAdminResetPassword"), true);
        config.setAttribute("IsResetPassword", IsResetPassword);

        bool AdminPaperIgnorePassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("AdminPaperIgnorePass"), false);
        // A non-empty per-user ComparePaperIgnorePass overrides the system AdminPaperIgnorePass.
        string banTaskAdminPaperIgnorePassword = ConfigManager.GetUserConfig("ComparePaperIgnorePass");
        if (!string.IsNullOrEmpty(banTaskAdminPaperIgnorePassword))
        {
            config.setAttribute("AdminPaperIgnorePass", ConfigManager.Convert2Boolean(banTaskAdminPaperIgnorePassword, false));
        }
        else
        {
            config.setAttribute("AdminPaperIgnorePass", AdminPaperIgnorePassword);
        }

        config.setAttribute("IsShowOrder", IsShowOrder);

        config.setAttribute("success", true);

        // Despite its name, errInfo is the success envelope: code 0, with the encrypted
        // configuration in "data".
        JsonObject errInfo = new JsonObject();
        errInfo.setAttribute("success", true);

        errInfo.setAttribute("code", 0);
        string sn = BLLUtil.GetServerSN();
        string cn = "nature" + ConfigManager.GetConfig("CustomerNumber");
        string snsign = AESHelper.AESEncrypt(config.ToString(), sn, cn);

        JsonObject jsInfo = new JsonObject();
        jsInfo.setAttribute("sn", sn);
        jsInfo.setAttribute("cn", cn);

        errInfo.setAttribute("info", Util.EncodeBase64("utf-8", jsInfo.ToString()));
        errInfo.setAttribute("data", snsign);

        Response.Write(errInfo.ToString());

        return;
    }




    //获取控制台统计数据
    private void GetConsole()
    {
        //是否是超级管理员
        int userID = LoginChecker.GetUserID();


        // Builds the dashboard: three totals (problems, papers, answer sheets), then blocks that
        // depend on rights, then the recent logs. The exam chart and the recent exams, courses and
        // papers appear only with business authorisation and the matching right; logs always
        // appear. A pure student gets success false, but the data is still written.
        List<int> roles = USERROLEManager.GetRoles(userID);
        bool isStu = (roles.Count == 1 && roles[0] == -1);
        bool isSystemAdmin = roles.Contains((int)ROLEINFO.ROLE.Admin);
        bool NoBusinessAuth = ConfigManager.GetBoolean("IsSystemAdmin_NoBusinessAuth", false);
        bool IsBusinessAuth = true;
        if (isSystemAdmin && NoBusinessAuth)
        {
            IsBusinessAuth = false;
        }

       

        bool isExamMgr = Right.GetRightItem(userID, 40);

        JsonObject data = new JsonObject();



        JsonObject stat = new JsonObject();
        int problemCount = 0;
        int paperCount = 0;
        int answerCount = 0;


        USERINFO me = CacheManager.GetCache_UserInfo(userID);
        int branchGroupID = me.BranchGroupID;

        #region 获取所有有权限的课程下的题目数量

        // The problem total sums ProblemCount over the courses the user administers, looked up by
        // ID in the full course list, which carries the counts. Courses missing from that list add
        // nothing.
        List<COURSE> courses = COURSEManager.GetCoursesByUserID_Admin(userID);
        List<COURSE> allCourses = COURSEManager.GetAllCourses();
        foreach (COURSE course in courses)
        {
            COURSE c = allCourses.Find(delegate (COURSE c_temp)
            {
                return c_temp.CourseID == course.CourseID;
            });

            if (c != null)
            {
                problemCount = problemCount + c.ProblemCount;
            }
        }

        #endregion

        #region 已有试卷数量、已参加的考生数量

        // The paper count is built in steps. First, courses the user administers directly or
        // through a group. Without Paper_Admin, only papers the user created. An admin replaces
        // the whole query, dropping both filters. The branch filter is appended last, so it
        // applies in every case.
        string sql = "select count(*) from paper where deleteflag=0 and hideflag=0 and paperid in \r\n                    (select paperid from papercourse where courseid in (\r\n                    select courseid from CoursesUsers where AdminFlag=1 and userid=@userID\r\n                    union\r\n                    select courseid from CoursesGroups cg inner join GroupUser gu on cg.GroupID=gu.groupID where AdminFlag=1 and gu.UserID=@userID\r\n                    ))";



        if (!Right.GetRightItem(userID, (int)Rights.Paper_Admin))
        {
            sql += " and createid=@userID " ;
        }

        if (roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            sql = "select count(*) from paper where deleteflag=0 and hideflag=0 " ;
        }

        //分页数本身是按照用户的分院管理权限进行过滤的，所以这里要加分院过滤
        if (me.BranchGroupID > 0)
        {
            sql = sql + " and BranchGroupID=" + me.BranchGroupID ;
        }

        IDBHelper helper = DBUtil.GetInstance();
        // @userID is bound even when the admin query does not use it; a null scalar counts as 0.
        object countobj = helper.ExecuteScalar(sql, helper.MakeInParam("userID", userID));
        if (countobj != null)
        {
            paperCount = Convert.ToInt32(countobj);
        }
        else
        {
            paperCount = 0;
        }

        string branchFilter = "";
        if (me.BranchGroupID > 0)
        {
            branchFilter = " and p.BranchGroupID=" + me.BranchGroupID;
        }
        // Answer-sheet count: the branch filter sits inside the base text, so the admin
        // replacement keeps it. The creator filter for users without Exam_Admin is appended after
        // that replacement, so it applies to admins too.
        string sqlans = "select count(*) from answersheet an inner join paper p on an.paperid=p.paperid where 1=1 " + branchFilter + " and p.paperid in  (select paperid from papercourse where 1=1  and courseid in ( select courseid from CoursesUsers where AdminFlag=1 and userid=@userID union select courseid from CoursesGroups cg inner join GroupUser gu on cg.GroupID=gu.groupID where AdminFlag=1 and gu.UserID=@userID))";
        //创建人过滤 或者 课程关联过滤


        if (roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            sqlans = "select count(*) from answersheet an inner join paper p on an.paperid=p.paperid where 1=1 " + branchFilter ;
        }

        if (!Right.GetRightItem(userID, (int)Rights.Exam_Admin))
        {
            sqlans += " and p.createid=@userID ";
        }

     

        object objAnsCount = helper.ExecuteScalar(sqlans, helper.MakeInParam("userID", userID));
        if (objAnsCount != null)
        {
            answerCount = Convert.ToInt32(objAnsCount);
        }
        else
        {
            answerCount = 0;
        }



        #endregion




       

        // Problems are shown in units of 10,000, rounded up, e.g. 12,345 gives "2万" and 0 gives
        // "0万".
        stat.setAttribute("problem_count", Math.Ceiling(Convert.ToDecimal(problemCount) / 10000) + "万");



        // "##,#" with en-US groups thousands by comma, e.g. 1234567 gives "1,234,567"; every digit
        // is optional, so 0 gives an empty string.
        stat.setAttribute("paper_count", paperCount.ToString("##,#", new CultureInfo("en-US")));

        stat.setAttribute("answer_count", answerCount.ToString("##,#", new CultureInfo("en-US")));


        data.setAttribute("stat", stat);



        bool paperlistAll_right = Right.GetRightItem(userID, (int)Rights.Exam_Admin);

        bool arranges_right = Right.GetRightItem(userID, (int)Rights.Exam_Arrange);

        // The courses block appears with any one of these five problem rights.
        bool courses_right = Right.GetRightItem(userID, (int)Rights.Problem_AddModDel) ||
        Right.GetRightItem(userID, (int)Rights.Problem_Import) ||
        Right.GetRightItem(userID, (int)Rights.Problem_Export) ||
        Right.GetRightItem(userID, (int)Rights.Problem_Search) ||
        Right.GetRightItem(userID, (int)Rights.Problem_Static);

        bool papers_right = Right.GetRightItem(userID, (int)Rights.Paper_AddModDel);


        if (IsBusinessAuth)
        {
            if (paperlistAll_right)
            {
                data.setAttribute("chart_exam", GetChartExamData());

            }

            if (arranges_right)
            {
                data.setAttribute("arranges", GetRecentExams());
            }

            if (courses_right)
            {
                data.setAttribute("courses", GetRecentCourses());
            }
            if (papers_right)
            {
                data.setAttribute("papers", GetRecentPapers());
            }
        }

        data.setAttribute("logs", GetLogs());

        data.setAttribute("success", !isStu);

        Response.Write(data.ToString());
    }



    /// <summary>
    /// Lists up to six papers for the dashboard. Paper_Admin users search by AdminUserID, and
    /// others with Paper_AddModDel by CreateID. A user with neither is logged and gets null, but
    /// GetConsole calls this only when Paper_AddModDel is granted.
    /// </summary>
    private List<JsonObject> GetRecentPapers()
    {

        int userID = Convert.ToInt32(Session["LoginUserID"]);

        Dictionary<string, string> dicSearch = new Dictionary<string, string>();
        int branchGroupID = CacheManager.GetCache_UserInfo(userID).BranchGroupID;
        if (branchGroupID > 0)
        {
            dicSearch.Add("BranchGroupID", branchGroupID.ToString());
        }

        bool isPaperAll = Right.GetRightItem(userID, (int)Rights.Paper_Admin);

        if (isPaperAll)
        {
            dicSearch.Add("AdminUserID", userID.ToString());
        }
        else
        {
            bool isPaperList = Right.GetRightItem(userID, (int)Rights.Paper_AddModDel);

            if (isPaperList)
            {
                dicSearch.Add("CreateID", userID.ToString());
            }
            else
            {
                Logger.Log(Logger.LEVEL.ERROR, "papers.ashx>GetPaperList", "权限不足的非法请求，FORM:" + Request.Form.ToString());
                return null;
            }

        }


        dicSearch.Add("limit", "6");

        List<PAPER> papers = PaperManager.SearchPapers(dicSearch);
        List<JsonObject> paperJSONS = new List<JsonObject>();

        foreach (PAPER paper in papers)
        {
            JsonObject papeJson = new JsonObject();
            papeJson.setAttribute("paperID", paper.PaperID);

            string name = paper.Name;
            // A paper with a password gets a lock icon appended as HTML, so the client must render
            // name as markup.
            if (!string.IsNullOrEmpty(paper.Pwd))
            {
                name += "<i class=\"layui-icon layui-icon-password\" style=\"color:blue\"></i>";
            }

            papeJson.setAttribute("name", name);
            // Created must have a value, since .Value is read directly.
            papeJson.setAttribute("created", paper.Created.Value.ToString("yyyy-MM-dd"));
            papeJson.setAttribute("status", "");


            paperJSONS.Add(papeJson);
        }

        return paperJSONS;
    }


    /// <summary>
    /// Collects recent test arrangements for the dashboard. Admins use the overload without a user
    /// ID and others pass their own. Both pass 0 and 6 and the same search dictionary, which has
    /// the branch filter when the user has a branch group.
    /// </summary>
    private List<JsonObject> GetRecentExams()
    {
        IDBHelper helper = DBUtil.GetInstance();

        List<JsonObject> arranges = new List<JsonObject>();

        int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);

        USERINFO user = CacheManager.GetCache_UserInfo(userID);
        int branchGroupID = user.BranchGroupID;

        Dictionary<string, string> dicSearch = new Dictionary<string, string>();
        string subbranch = string.Empty;
        string branchNames = string.Empty;
        string fixbranches = "";
        int total = 0;


        List<int> roles = USERROLEManager.GetRoles(userID);

        if (branchGroupID > 0)
        {
            dicSearch.Add("BranchGroupID", branchGroupID.ToString());
        }




        DataTable dtArranges = null;
        if (roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            dtArranges = TestArrangeManager.GetTestArrangeInfoByAdminID(0, 6, out total, dicSearch);
        }
        else
        {
            dtArranges = TestArrangeManager.GetTestArrangeInfoByAdminID(userID, 0, 6, out total, dicSearch);
        }




        foreach (DataRow row in dtArranges.Rows)
        {
            JsonObject arrange = new JsonObject();
            arrange.setAttribute("arrangeID", Convert.ToInt32(row["TestArrangeID"]));
            arrange.setAttribute("paperID", Convert.ToInt32(row["PaperID"]));
            arrange.setAttribute("name", row["PaperName"].ToString() + "-" + row["TestArrangeName"].ToString());
            arrange.setAttribute("totalScore", row["SCORE"].ToString());
            arrange.setAttribute("passingScore", row["PassingScore"].ToString());
            arrange.setAttribute("StudentCount", row["StudentCount"].ToString());


            DateTime beginTime = Convert.ToDateTime(row["TestBeginTime"]);
            DateTime endTime = Convert.ToDateTime(row["TestEndTime"]);

            arrange.setAttribute("TestBeginTime", beginTime.ToString("yyyy-MM-dd HH:mm:ss"));
            arrange.setAttribute("TestEndTime", endTime.ToString("yyyy-MM-dd HH:mm:ss"));

            // timeType is IsFreeTimeStart plus one, with a null read as 0, so flag values 0 and 1
            // give 1 and 2.
            arrange.setAttribute("timeType", Convert.ToInt32(DBUtil.DB2Value(row["IsFreeTimeStart"],0)) + 1);
            arrange.setAttribute("TimeAllocated", row["TIMEALLOCATED"].ToString());

            string status = "";
            // Status is judged against the web server's current time: a future begin means not
            // started, a past end means finished, and anything else, including the exact
            // boundaries, means in progress.
            if (beginTime > DateTime.Now) //未开始
            {
                status = "<span class=\"layui-badge layui-bg-gray\">未开始</span>";
            }
            else if (endTime < DateTime.Now)//已结束
            {
                status = status = "<span class=\"layui-badge layui-bg-green\" style=''>已结束</span>";
            }
            else//进行中
            {
                status = "<span class=\"layui-badge-rim layui-bg-blue\" style=''>进行中</span>";
            }

            arrange.setAttribute("status", status);



            arranges.Add(arrange);
        }

        return arranges;
    }


    /// <summary>
    /// Returns the six most recently updated courses with their problem counts. subID and searchStr
    /// are read from the request form, so the console request's form also filters this list; a
    /// missing subID becomes 0.
    /// </summary>
    private List<JsonObject> GetRecentCourses()
    {
        int userID = LoginCreator.GetLoginUserID();
        int branchGroupID = CacheManager.GetCache_UserInfo(userID).BranchGroupID;

        Dictionary<string, string> searchArgs = new Dictionary<string, string>();

        int LoginUserID = Convert.ToInt32(Session["LoginUserID"]);
        int subID = Convert.ToInt32(Request.Form["subID"]);
        searchArgs.Add("SubjectID", subID.ToString());
        //加入搜索条件
        string searchStr = Request.Form["searchStr"];
        if (!string.IsNullOrEmpty(searchStr))
        {
            searchArgs.Add("searchStr", searchStr);
        }


        //分院管理员需要将课程过滤成对应分院的课程
        if (branchGroupID > 0)
        {
            // The branch filter applies only when IsBranchAdmin confirms the user for that branch.
            // An admin with no branch group passes 0 in place of the user ID to
            // GetCoursesByUserID.
            if (IsBranchAdmin(branchGroupID, LoginUserID))
            {
                searchArgs.Add("BranchGroupID", branchGroupID.ToString());
            }
        }

       List<int> roles=  USERROLEManager.GetRoles(LoginUserID);

        if (roles.Contains((int)ROLEINFO.ROLE.Admin) && branchGroupID == 0)
        {
            LoginUserID = 0;
        }

        List<COURSE> allCourses = COURSEManager.GetAllCourses();

        List<COURSE> courses = COURSEManager.GetCoursesByUserID(LoginUserID, searchArgs);
        // Courses are sorted newest first by Lastupdated before the loop stops at six.
        courses.Sort(delegate (COURSE c1, COURSE c2) { return c2.Lastupdated.CompareTo(c1.Lastupdated); });
        List<JsonObject> result = new List<JsonObject>();


        int count = 0;
        foreach (COURSE course in courses)
        {
            if (count >= 6)
            {
                break;
            }

            count++;
            JsonObject courseNode = new JsonObject();
            COURSE c = allCourses.Find(delegate (COURSE c_temp)
            {
                return c_temp.CourseID == course.CourseID;
            });
            courseNode.setAttribute("courseID", course.CourseID);
            courseNode.setAttribute("name", course.Name);
            int iPCnt = 0;
            if (c != null)
            {
                iPCnt = c.ProblemCount;
            }


            courseNode.setAttribute("count", iPCnt);
            courseNode.setAttribute("handler", "add|stat");

            result.Add(courseNode);
        }

        return result;

    }

    /// <summary>
    /// A user counts as the branch's admin when their UserCode equals the GroupCode of that group
    /// in the cached group list; a missing user or group gives false.
    /// </summary>
    private bool IsBranchAdmin(int branchGroupID, int userID)
    {
        List<GROUPINFO> groupList = CacheManager.GetCache_Groups();
        GROUPINFO group = groupList.Find(delegate (GROUPINFO g1)
        {
            return g1.GroupID == branchGroupID;
        });

        USERINFO user = CacheManager.GetCache_UserInfo(userID);
        if (user != null && group != null)
        {
            return user.UserCode == group.GroupCode;
        }

        return false;
    }

    /// <summary>
    /// Returns the six newest user-log entries other than login and logout, ordered by logid
    /// descending. Branch users see only their branch's users. Non-admins with User_Admin see users
    /// in their own groups and group 0, plus descendants when AdminSubGroup is on; other non-admins
    /// see only their own entries.
    /// </summary>
    private List<JsonObject> GetLogs()
    {

        USERINFO user = CacheManager.GetCache_UserInfo(Convert.ToInt32(Session[SessionList.LoginUserID]));

        List<JsonObject> logs = new List<JsonObject>();

        String sql = @"select  top 6 actiontime,description  from userlog ul 
inner join userinfo u on u.userid=ul.userid
where [action] not in ('User_Login','User_Logout')
";

        if (user.BranchGroupID > 0)
        {
            sql = sql + " and u.branchgroupid=" + user.BranchGroupID;
        }


        List<int> roles = USERROLEManager.GetRoles(user.UserID);

        if (!roles.Contains((int)ROLEINFO.ROLE.Admin))
        {
            bool User_Admin = Right.GetRightItem(user.UserID, (int)Rights.User_Admin);

            if (User_Admin)
            {
                List<GROUPINFO> groups = CacheManager.GetCache_Groups();
                List<int> mygroups = GROUPUSERManager.GetGroupsByUserID(user.UserID);
                List<int> subbranchGroups = new List<int>();
                bool AdminSubGroup = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.AdminSubGroup), false);
                // Group 0 is always in the list, so the IN clause is never empty.
                subbranchGroups.Add(0);
                foreach (int groupID in mygroups)
                {
                    subbranchGroups.Add(groupID);
                    if (AdminSubGroup)
                        GROUPROLEManager.GetTreeChildren(groupID, groups, subbranchGroups);
                }
                if (subbranchGroups.Count > 0)
                {
                    sql = sql + "and u.UserID in (select userid from groupuser where groupid in (" + Util.Join(subbranchGroups) + "))";
                }
            }
            else
            {
                sql = sql + "and u.UserID =" + user.UserID;
            }
        }



        sql = sql + " order by logid desc";

        DataTable dt = new DataTable();

        IDBHelper helper = DBUtil.GetInstance();
        helper.Fill(dt, sql);
        foreach (DataRow row in dt.Rows)
        {
            JsonObject log = new JsonObject();
            log.setAttribute("desc", row["description"]);
            // Action time is shown as "MM-dd HH:mm", without the year.
            log.setAttribute("actiontime", Convert.ToDateTime(row["actiontime"]).ToString("MM-dd HH:mm"));
            logs.Add(log);
        }

        return logs;
    }

    private JsonObject GetAboutInfo()
    {
        JsonObject jsonObject = new JsonObject();

        string logo = ConfigManager.GetConfig("UI_TitleImage");

        if (string.IsNullOrEmpty(logo))
        {
            logo = "default_titles.png";
        }

        logo = "images/login/" + logo;
        jsonObject.setAttribute("logo", logo);
        jsonObject.setAttribute("version", ConfigManager.GetConfig(ConfigManager.DBVersion));
        jsonObject.setAttribute("customernumber", ConfigManager.GetConfig("CustomerNumber"));
       DateTime fileDate= File.GetLastWriteTime(Server.MapPath("../../bin/Nature.BLL.dll" ));

        jsonObject.setAttribute("releaseDate", fileDate.ToString("yyyy-MM-dd"));

        String CopyRight = "";
        CopyRight = ConfigManager.GetConfig("UI_CopyRight");

        if (string.IsNullOrEmpty(CopyRight))
        {
            CopyRight = "技术支持：<a href='http://www.vendor.example' target='_blank'>示例软件</a>";
            CopyRight = CopyRight + "<br>";
            CopyRight = CopyRight + "电话: 400-000-0000";
            CopyRight = CopyRight + "<br>";
            CopyRight = CopyRight + "邮箱: tech@vendor.example";
        }
        jsonObject.setAttribute("copyright", CopyRight);

        try
        {
            //还要屏蔽学生用户、管理员
            int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);


            List<int> roles = USERROLEManager.GetRoles(userID);

            bool isSatudent = true;
            // Same role test as in KeepLogin: any role ID of 0 or more marks a non-student.
            foreach (int roleid in roles)
            {
                if (roleid >= 0)
                {
                    isSatudent = false;
                    break;
                }
            }
            if (isSatudent)
            {
                return jsonObject;
            }

            NQService.NQInfoService service = new NQService.NQInfoService();
            service.Url = "http://www.vendor.example/data/NQInfoService.asmx";

            string cnum = ConfigManager.GetConfig("CustomerNumber");
            string serviceContainerField = service.GetRelation(cnum);


            // The service reply must be JSON object text; otherwise the cast throws, and the catch
            // returns the reply without linkinfo.
            JsonObject fromService = (JsonObject)JsonTextParser.ParseText(serviceContainerField);

            string linkCopyRghit = "<br>";
            linkCopyRghit = linkCopyRghit + "技术联系人：" + fromService.getAttribute("reginoName");
            linkCopyRghit = linkCopyRghit + "<br>&nbsp;&nbsp;";
            linkCopyRghit = linkCopyRghit + "手机:" + fromService.getAttribute("reginoPhone");
            linkCopyRghit = linkCopyRghit + "<br>&nbsp;&nbsp;";
            linkCopyRghit = linkCopyRghit + "Q&nbsp;Q:" + fromService.getAttribute("reginoQQ");
            linkCopyRghit = linkCopyRghit + "<br>";
            linkCopyRghit = linkCopyRghit + "商务联系人：" + fromService.getAttribute("emeName");
            linkCopyRghit = linkCopyRghit + "<br>&nbsp;&nbsp;";
            linkCopyRghit = linkCopyRghit + "手机：" + fromService.getAttribute("emePhone");
            linkCopyRghit = linkCopyRghit + "<br>&nbsp;&nbsp;";
            linkCopyRghit = linkCopyRghit + "Q&nbsp;Q：" + fromService.getAttribute("emeQQ");


            jsonObject.setAttribute("linkinfo", linkCopyRghit);
        }
        catch (Exception e)
        {
            Logger.Log(Logger.LEVEL.INFO, "无法连接NQ服务器！", e.Message);
        }

        return jsonObject;

    }

    /// <summary>
    /// Builds bar-chart options counting exam starts per day over nine days, today included. The
    /// query groups teststudent rows by begin date formatted with CONVERT style 23 (yyyy-mm-dd),
    /// limited to the user's branch when one is set. The loop then gives every day a label and a
    /// count.
    /// </summary>
    private JsonObject GetChartExamData()
    {
        JsonObject jsonObject = new JsonObject();

        String sql = @"select  CONVERT(varchar(100), begintime, 23) as D,count(*) as CNT from teststudent ts inner join userinfo u on u.userid=ts.studentuserid where begintime >=DateAdd(day,-8,getdate()) and BeginTime<DateAdd(day,1,getdate())";

        USERINFO user = CacheManager.GetCache_UserInfo(Convert.ToInt32(Session[SessionList.LoginUserID]));


        if (user.BranchGroupID > 0)
        {
            sql = sql + " and u.branchgroupid=" + user.BranchGroupID;
        }

        sql = sql + "group by  CONVERT(varchar(100), begintime, 23)";

        IDBHelper helper = DBUtil.GetInstance();
        DataTable data = new DataTable();
        helper.Fill(data, sql);


        JsonObject xAxis = new JsonObject();
        JsonObject xAxisData = new JsonObject();
        xAxisData.setAttribute("type", "category");
        xAxisData.setAttribute("name", "日期");
        //从8天前到今天的数组
        JsonArray dayLabels = new JsonArray();



        JsonObject yAxis = new JsonObject();
        yAxis.setAttribute("type", "value");



        JsonArray dayCounts = new JsonArray();

        // i runs from 8 down to 0, giving nine entries oldest first. Each label is "MM-dd"
        // followed by Util.DayOfWeek_Chinese's weekday in brackets. A day with no query row gets
        // 0. The filter "d=" and the "Cnt" index still match the query's D and CNT because
        // DataTable column lookup ignores case.
        int i = 8;
        while (i >= 0)
        {
            DateTime day = DateTime.Now.AddDays(-1 * i);

            string currdayString = DateTime.Now.AddDays(-1 * i).ToString("yyyy-MM-dd");


            DataRow[] dayRows = data.Select("d='" + currdayString + "'");


            int cnt = 0;
            if (dayRows.Length > 0)
            {
                cnt = Convert.ToInt32(dayRows[0]["Cnt"]);

            }

            string time = day.ToString("MM-dd");

            int dayofweek = Convert.ToInt32(day.DayOfWeek);


            string currentday = Util.DayOfWeek_Chinese(dayofweek);

            time = time + "["+ currentday + "]";


            dayLabels.Add(time);
            dayCounts.Add(cnt);

            i--;

        }
        xAxisData.setAttribute("data", dayLabels);
        xAxis.setAttribute("xAxis", xAxisData);

        JsonObject barSeries = new JsonObject();
        barSeries.setAttribute("data", dayCounts);
        barSeries.setAttribute("type", "bar");

        JsonObject label = new JsonObject();

        label.setAttribute("show", true);
        label.setAttribute("position", "end");
        label.setAttribute("formatter", "{b}");
        label.setAttribute("rotate", 90);
        barSeries.setAttribute("label", label);
        barSeries.setAttribute("labelLine", true);

        JsonArray series = new JsonArray();
        series.Add(barSeries);

        jsonObject.setAttribute("xAxis", xAxisData);

        jsonObject.setAttribute("yAxis", yAxis);


        jsonObject.setAttribute("series", series);
        JsonObject tooltip = new JsonObject();
        tooltip.setAttribute("trigger", "axis");

        jsonObject.setAttribute("tooltip", tooltip);
        return jsonObject;
    }
    #region 组件默认生成



    /// <summary>
    /// false makes ASP.NET create a fresh handler for each request, which the per-request fields
    /// below depend on.
    /// </summary>
    public  bool IsReusable
    {
        get
        {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Filled at the start of ProcessRequest and null until then, so every method here except
    /// GetBrowserInfo and IsBranchAdmin needs ProcessRequest to have run first.
    /// </summary>
    private System.Web.SessionState.HttpSessionState Session = null;
    private System.Web.HttpApplicationState Application = null;
    private System.Web.HttpRequest Request = null;
    private System.Web.HttpResponse Response = null;
    private System.Web.HttpServerUtility Server = null;
}
