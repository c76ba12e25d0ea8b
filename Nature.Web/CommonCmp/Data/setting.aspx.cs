/*
 * Serves a form-posted endpoint that returns configuration to the browser, chosen by the posted
 * action field: one config value, the login-page settings JSON, or the signed-in user's feature
 * and permission JSON. The login-settings path also compares the stored database version with the
 * code's version. When the code is newer, it starts a background upgrade thread; the request
 * itself then runs any pending SQL scripts from the plugin folder, deletes a fixed list of files
 * and drops a cache entry. An application-wide ServerMaintain flag, read and set under
 * Application.Lock, stops a second request from starting another upgrade while one is running.
 * Exceptions that escape on the request thread end in Page_Load's catch, which logs them and
 * writes the message as the response.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Nature.Common;
using Nature.Common.Json;
using Nature.BLL;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Security.Cryptography;
using Nature.DAL.Util;
using Nature.DAL;
using Nature.Model;

public partial class CommonCmp_Data_setting : System.Web.UI.Page
{
    //20210406 登录界面显示主程序的版本号
    private string PAGE_VERSION = "2.1.5";
    /// <summary>
    /// Dispatches on the posted action field: GetSetting, GetConfig or GetLoginSettings. Any other
    /// or missing action writes an empty response. Every handler writes its result straight to
    /// Response, so a handler's output and an error message from the catch below can end up in the
    /// same body.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // The whole posted form is logged at debug level, including every field the client
            // sent.
            Logger.Log(Nature.Common.Logger.LEVEL.DEBUG, "_Setting.aspx", "trace.FORM:" + Request.Form.ToString());
            string action = Request.Form["action"];
            if ("GetSetting".Equals(action))
            {
                string name = Request.Form["name"];
                // A config value is returned only to a signed-in session. Without LoginUserID in
                // the session the answer is an empty string, the same as for an unknown or unset
                // name.
                string value = Session[SessionList.LoginUserID] == null ? "" : ConfigManager.GetConfig(name);
                if (string.IsNullOrEmpty(value))
                    value = "";
                Response.Write(value);
            }
            else if ("GetConfig".Equals(action))
            {
                GetConfig();
            }
            else if ("GetLoginSettings".Equals(action))
            {
                GetLoginSettings();
            }
        }
        catch (Exception err)
        {
            // The Error header lets a script caller detect failure without parsing the body. Text
            // may already have been written before the exception, for example the login JSON ahead
            // of a failing SQL script.
            Response.AddHeader("Error", "exception");
            Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "Setting.aspx", err.Message + "\n" + err.StackTrace);
            Response.Write("错误信息：" + err.Message);
        }

    }

    /// <summary>
    /// Builds the JSON the login page needs: captcha, registration, third-party login, branding and
    /// module flags. It writes that JSON first and only then checks whether the database needs
    /// upgrading. Because of that order, the upgrade work, SQL scripts and file cleanup run after
    /// the client already has its settings. A failure in them is appended to the same response by
    /// Page_Load's catch.
    /// </summary>
    private void GetLoginSettings()
    {
        try
        {
            //支持多备案
            string origin = Request.Headers["origin"];
            System.Console.WriteLine(origin);
            // The request's Origin header is echoed back as the allowed origin, so each calling
            // site gets its own value. Any exception from adding the header is swallowed and the
            // settings are still produced.
            Response.AddHeader("Access-Control-Allow-Origin", origin);
        }
        catch (Exception)
        {

        }
        //20210512 支持多备案
        string url = Request.Url.ToString();
        string pluginName = ConfigManager.GetConfig("PluginName");

        //20210512 0 为总号
        //20210512 支持多备案
        string url_prefix = "";
        // Only a plugin name containing ValleVelPlugin turns on the host-prefix lookup. For every
        // other plugin url_prefix stays empty, and the demo2 override further down never applies.
        if (!string.IsNullOrEmpty(pluginName) && pluginName.Contains("ValleVelPlugin"))
        {

            //1.0.3 支持多租户
            Match match = Regex.Match(url, "(http://|https://)(?<prefix>[^.]+).(examsite|examonline).example", RegexOptions.IgnoreCase);
            if (match.Success)
            {
                // The two unnamed groups are numbered before the named one, so group 3 is prefix,
                // the first host label. A host whose first label is Demo2 yields demo2 after
                // lower-casing.
                url_prefix = match.Groups[3].ToString().ToLower();
                // The first branch whose BranchCode equals the lower-cased prefix exactly wins.
                // The comparison is case-sensitive, so branch codes must be stored in lower case
                // to match.
                List<Branch_Modules> ListBranch = CacheManager.GetCache_ALLBranchs();
                //获取所有备案模块 根据url判断 branchCode 与url_prefix是否一样
                Branch_Modules branchMoudle = ListBranch.Find(delegate (Branch_Modules temp)
                {
                    return temp.BranchCode == url_prefix;
                });
                if (branchMoudle != null)
                {
                    // BranchGroupID is written to the session only when a branch matches.
                    // Otherwise any value from an earlier request in the same session is left as
                    // it was.
                    Session["BranchGroupID"] = branchMoudle.BranchGroupID;
                }
            }
        }

        string showCheckCode = ConfigManager.GetConfig(ConfigManager.ShowCheckCode);
        // These settings are read as raw strings and passed through unchanged, except the two
        // flags that go through Convert2Boolean with a default of false.
        bool alwaysShowCheckCode = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("UI_AlwaysShowCheckCode"), false);
        string openUserReg = ConfigManager.GetConfig(ConfigManager.OpenUserReg);
        string isNeedAuth = ConfigManager.GetConfig(ConfigManager.IsUserRegConfirm);
        string isFullScreen = ConfigManager.GetConfig(ConfigManager.Practice_isFullScreen);
        string downLoadUrl = ConfigManager.GetConfig(ConfigManager.App_Download);
        string copyright = ConfigManager.GetConfig("UI_CopyRight");
        string DBVersion = ConfigManager.GetConfig(ConfigManager.DBVersion);
        string CustomerNumber = ConfigManager.GetConfig("CustomerNumber");
        //是否显示重置按钮
        bool ShowResetPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("Show_ResetPassword"), false);
        string regUrl = "";
        // A null or empty UI_CopyRight falls back to the built-in support text. The demo2 branch
        // below may still replace it.
        if ("".Equals(copyright) || copyright == null)
            copyright = "技术支持：星河科技";
        // Registration is treated as open for any value other than exactly "0" or "false". That
        // includes an unset setting and "False", each of which still yields the Reg/Reg.html link.
        if (openUserReg == "0" || openUserReg == "false")
        {
            regUrl = "";
        }
        else
        {
            regUrl = "Reg/Reg.html";
        }
        JsonObject json = new JsonObject();
        json.setAttribute("showCheckCode", showCheckCode);
        json.setAttribute("AlwaysShowCheckCode", alwaysShowCheckCode);
        json.setAttribute("openUserReg", openUserReg);
        json.setAttribute("isUserRegConfirm", isNeedAuth);
        json.setAttribute("isFullScreen", isFullScreen);
        string DeviceId = Request["deviceid"];
        // Without a posted deviceid, a fresh six-digit random number stands in as the OAuth state
        // and nothing is stored. With one, the value is also kept in the session under CheckCode
        // for later comparison.
        if (string.IsNullOrEmpty(DeviceId))
        {
            DeviceId = RandomNumber().ToString();
        }
        else
        {

            Session["CheckCode"] = DeviceId;
        }

        //显示第三方登录
        bool ShowKCAuthLogin = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ShowKCAuthLogin"), false);
        // This check is independent of the if/else-if chain below. MELBEMEXPlugin gets its own
        // login URL, but isShowThirdLogin stays at the ShowKCAuthLogin setting.
        if ("MELBEMEXPlugin".Equals(pluginName))
        {
            //增加第三方登录地址
            json.setAttribute("ThirdLoginURL", "/plugin/LoginMELBEMEX.aspx?action=login");
        }

        // TALNOZAPlugin and BRALELORPlugin force the third-party login button on regardless of the
        // ShowKCAuthLogin setting.
        if ("TALNOZAPlugin".Equals(pluginName))
            {
                //需要从OAUTH登录
                ShowKCAuthLogin = true;
                //增加第三方登录地址
                string requestUrl = Request.Url.ToString();
                string serverURL = string.Empty;

                serverURL = requestUrl.Substring(0, requestUrl.IndexOf("/commoncmp/data/_setting.aspx", 0, StringComparison.CurrentCultureIgnoreCase));
                string MasterServerURL = ConfigManager.GetConfig("MasterServerURL");
                // A configured MasterServerURL replaces the URL derived from the request. Here the
                // request URL is still parsed first, so the Substring step can fail even when
                // MasterServerURL is set.
                if (!string.IsNullOrEmpty(MasterServerURL))
                {
                    serverURL = MasterServerURL;
                }
                if (!string.IsNullOrEmpty(serverURL))
                {

                    string RediUrl = serverURL + "/plugin/LoginQDExam.aspx";



                    string OAuthServer = ConfigManager.GetConfig("OAuthServer");

                    // The service parameter is appended without URL encoding. With an empty
                    // OAuthServer the result starts with /login.
                    string Url = OAuthServer + "/login?service=" + RediUrl;
                    json.setAttribute("ThirdLoginURL", Url);
                }
            }
            else if ("BRALELORPlugin".Equals(pluginName))
            {
                //开启AUTH认证
                ShowKCAuthLogin = true;
                string serverURL = string.Empty;
                //获取配置主机地址找到第三方登录的响应
                serverURL = ConfigManager.GetConfig("MasterServerURL");
                // In this branch MasterServerURL is read first, and the request URL is parsed only
                // when it is empty.
                if (string.IsNullOrEmpty(serverURL))
                {
                    string requestUrl = Request.Url.ToString();
                    serverURL = requestUrl.Substring(0, requestUrl.IndexOf("/commoncmp/data/_setting.aspx", 0, StringComparison.CurrentCultureIgnoreCase));
                }

                string auth_server = ConfigManager.GetConfig("Login_AuthServerUrl");
                string realmId = ConfigManager.GetConfig("Login_Bralelor_RealmId");
                string clientId = ConfigManager.GetConfig("Login_Bralelor_ClientId");
                string redirect_uri = serverURL + "/plugin/LoginBralelor.aspx";

                // The state carries the device id so it can be matched when the identity provider
                // redirects back.
                string state = DeviceId;
                // Only the redirect URI is URL-encoded. The realm, client id and state go into the
                // URL as they are.
                redirect_uri = HttpUtility.UrlEncode(redirect_uri);
                string Url = "{0}/auth/realms/{1}/protocol/openid-connect/auth?client_id={2}&redirect_uri={3}&state={4}&response_type=code&login=true&scope=openid";
                Url = string.Format(Url, auth_server, realmId, clientId, redirect_uri, state);
                json.setAttribute("ThirdLoginURL", Url);

            }

        json.setAttribute("isShowThirdLogin", ShowKCAuthLogin);

        //显示微信登录
        bool ShowWXLogin = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ShowWXLogin"), false);
        json.setAttribute("isShowWXLogin", ShowWXLogin);

        //1.0.3.11 增加系统就绪度
        string SerialNumber = "12345678123456781234567812345678.nature" + ConfigManager.GetConfig("CustomerNumber");
        // The fixed prefix plus CustomerNumber is Base64-encoded twice in UTF-8. The page has to
        // decode twice to read it back.
        SerialNumber = Util.EncodeBase64("utf-8", SerialNumber);//校验码做一次base64编码
        SerialNumber = Util.EncodeBase64("utf-8", SerialNumber);//发给界面做双层编码
        json.setAttribute("SerialNumber", SerialNumber);

        //1.0.3.16 设置系统标题
        //系统标题
        //背景颜色
        //左上角图片
        string UI_Title = ConfigManager.GetConfig("UI_Title");
        // Each branding value falls back to a built-in default when its setting is null or empty.
        // The background colour default carries a trailing semicolon that is sent as is.
        if (string.IsNullOrEmpty(UI_Title))
            UI_Title = "星河考试系统N5版";
        string UI_TitleImage = ConfigManager.GetConfig("UI_TitleImage");
        if (string.IsNullOrEmpty(UI_TitleImage))
            UI_TitleImage = "default_titles.png";
        string UI_MainImage = ConfigManager.GetConfig("UI_MainImage");
        if (string.IsNullOrEmpty(UI_MainImage))
            UI_MainImage = "default_main.jpg";
        string UI_BgColor = ConfigManager.GetConfig("UI_BgColor");
        if (string.IsNullOrEmpty(UI_BgColor))
            UI_BgColor = "#d2eff7;";
        //1.0.3.40 特定前缀界面显示不同的字样
        Logger.Log(Nature.Common.Logger.LEVEL.INFO, "调试url_prefix:", url_prefix);
        if ("demo2".Equals(url_prefix))
        {
            //1.0.3 建议将反斜杠改为文字
            UI_Title = "考试学习系统";
            copyright = "考试学习系统";
        }

        json.setAttribute("UI_BgColor", UI_BgColor);
        json.setAttribute("UI_TitleImage", UI_TitleImage);
        json.setAttribute("UI_MainImage", UI_MainImage);
        json.setAttribute("SystemTitle", UI_Title);
        json.setAttribute("CopyRight", copyright);
        json.setAttribute("DBVersion", DBVersion);
        json.setAttribute("CustomerNumber", CustomerNumber);
        json.setAttribute("ResetPassword", ShowResetPassword);
        json.setAttribute("url", regUrl);

        // RunMode is passed through as the raw config string, or whatever GetConfig returns when
        // it is unset.
        json.setAttribute("RunMode", ConfigManager.GetConfig("RunMode"));
        string value = ConfigManager.GetConfig(ConfigManager.Modules);
        bool App_Download = false;
        if (!string.IsNullOrEmpty(value))
        {
            // Modules holds a JSON object. Only its APP key is used here, and a missing key leaves
            // App_Download false. The cast fails if the text parses to anything other than an
            // object.
            JsonObject jobj = (JsonObject)JsonTextParser.ParseText(value);
            if (jobj.ContainsKey("APP"))
            {
                // Convert.ToBoolean accepts a boolean value or the strings "True"/"False" in any
                // case. Other values throw and end up in Page_Load's catch.
                App_Download = Convert.ToBoolean(jobj.getAttribute("APP"));
            }
        }

        json.setAttribute("App_Download", App_Download);
        // The settings are sent before any upgrade check, so the login page receives them even
        // when an upgrade starts or is already running.
        Response.Write(json.ToString());
        Logger.Log(Nature.Common.Logger.LEVEL.INFO, "GetLoginSettings", json.ToString());
        // An unset DBVersion counts as 1.0.0, so a fresh database always looks older than the
        // code.
        string version = ConfigManager.GetConfig("DBVersion");
        if (string.IsNullOrEmpty(version))
            version = "1.0.0";
        //20210406 支持单独定制版 使用代码里面设定的数据库版本升级
        if (new Version(Nature.DAL.DBUpdater.CODE_DB_VERSION).CompareTo(new Version(PAGE_VERSION)) <= 0)
        {
            //更新数据库版本版本
            Logger.Log(Nature.Common.Logger.LEVEL.DEBUG, "GetLoginSettings", "Nature.DAL.DBUpdater.CODE_DB_VERSION:" + Nature.DAL.DBUpdater.CODE_DB_VERSION + ",CurVersion:" + version);
            Nature.DAL.DBUpdater.CODE_DB_VERSION = PAGE_VERSION;
        }
        // No upgrade when the stored version is at least the code version. For example, stored
        // 2.1.5 against code 2.1.5 compares equal and stops here, while stored 2.1.3 goes on to
        // the upgrade path.
        if (new Version(Nature.DAL.DBUpdater.CODE_DB_VERSION).CompareTo(new Version(version)) <= 0)
        {
            Logger.Log(Nature.Common.Logger.LEVEL.INFO, "GetLoginSettings", "已经是最新版本了" + Nature.DAL.DBUpdater.CODE_DB_VERSION);
            Console.WriteLine("已经是最新版本了！");
        }
        else
        {
            Logger.Log(Nature.Common.Logger.LEVEL.DEBUG, "GetLoginSettings", "Nature.DAL.DBUpdater.CODE_DB_VERSION:" + Nature.DAL.DBUpdater.CODE_DB_VERSION + ",CurVersion:" + version);
            string ServerPath = ConfigService.GetConfig("ServerPath");
            string CurPath = Server.MapPath("~");
            // The physical root of the site is saved as ServerPath whenever it differs from the
            // stored value, before any upgrade starts.
            if (!CurPath.Equals(ServerPath))
            {
                ConfigService.SaveConfig("ServerPath", CurPath);
            }

            string serverMaintain = "";
            // Reading and setting the flag under the application lock means only one request can
            // see a non-"1" value and claim the upgrade. Every later request reads "1" and leaves.
            Application.Lock();
            try
            {
                if (Application["ServerMaintain"] != null)
                    serverMaintain = Convert.ToString(Application["ServerMaintain"]);
                // The flag is stored as the integer 1, and Convert.ToString turns it into "1" for
                // the comparison above on the next request.
                if (serverMaintain != "1")
                    Application["ServerMaintain"] = 1;
            }
            finally
            {
                Application.UnLock();
            }
            // Another request already claimed the upgrade, or one is still running. This returns
            // before the thread, the SQL scripts, the file cleanup and the cache removal.
            if (serverMaintain == "1")
            {
                Logger.Log(Nature.Common.Logger.LEVEL.INFO, "GetLoginSettings", "Application:ServerMaintain=1");
                return;
            }


            // The index path is resolved on the request thread because the worker thread below has
            // no request of its own.
            string path = ProblemIndexManager.GetIndexesPath();
            // HttpContext.Current is null on a newly created thread, so the current context is
            // handed to the business layer before the thread starts.
            BLLUtil.CurrentContext = HttpContext.Current;
            ThreadStart threadStart = delegate ()
            {
                try
                {
                    // The flag is set to 1 again inside the thread so that it still reads 1 while
                    // the work runs.
                    Application["ServerMaintain"] = 1;//服务器开始升级

                    Logger.Log(Nature.Common.Logger.LEVEL.INFO, "GetLoginSettings", "Start UpgradeDatabase ....");
                    // Order matters here: the schema upgrade runs first, then old courses are
                    // converted, then all problem indexes are rebuilt into the resolved path.
                    DBUpdater.UpgradeDatabase(false);
                    COURSEManager.HandleOldCourse();
                    ProblemIndexManager.BuildAllIndexes(path);
                    Application["ServerMaintain"] = 0;
                    Logger.Log(Nature.Common.Logger.LEVEL.INFO, "GetLoginSettings", "Success UpgradeDatabase ....");
                }
                catch (Exception err)
                {
                    Logger.Log(Nature.Common.Logger.LEVEL.INFO, "GetLoginSettings", "Error on UpgradeDatabase ....");
                    Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "_User.aspx:UpgradeDatabase", err.Message + err.StackTrace); //记录日志
                    // The flag is cleared on failure too, so the next request that still sees an
                    // older stored version will try the upgrade again.
                    Application["ServerMaintain"] = 0;
                }
            };
            // The thread is not joined. The request goes on with the scripts and file cleanup
            // while the upgrade runs in the background.
            Thread thread = new Thread(threadStart);
            thread.Start();

            // The SQL scripts run on the request thread at the same time as the background
            // upgrade. An exception from them reaches Page_Load's catch after the JSON was already
            // written.
            RunSQL();
            ClearFiles();
            // The cached entry under SystemConfig is removed only after the scripts ran, so the
            // next read does not reuse the entry cached before them.
            Cache.Remove("SystemConfig");

        }

    }

    /// <summary>
    /// Runs each script file in ~/plugin/sql once. A file is deleted only after all of its batches
    /// have executed. A failing batch throws before the delete, so that file stays and runs again
    /// from the top on a later upgrade pass, and the remaining files are skipped.
    /// </summary>
    private void RunSQL()
    {
        string sqlPath = Server.MapPath("~/plugin/sql");
        if (Directory.Exists(sqlPath))
        {
            string[] files = Directory.GetFiles(sqlPath);
            string readText = string.Empty;
            foreach (string file in files)
            {
                // Contains rather than an exact match, so .sql and also any extension such as
                // .sqlx count as scripts. Files are taken in the order Directory.GetFiles returns
                // them, which is not guaranteed to be sorted.
                if (Path.GetExtension(file).ToLower().Contains("sql"))
                {
                    // Files are decoded with the system's default ANSI code page, so scripts saved
                    // in another encoding may have non-ASCII text misread.
                    using (StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read), Encoding.Default))
                    {
                        readText = sr.ReadToEnd();
                        ExecutingSQL(readText, DBUtil.GetInstance());
                        sr.Close();
                    }
                    // These progress lines are appended to the same response body, after the login
                    // JSON.
                    Response.Write("文件" + file + "执行完毕！");
                    Response.Write("<BR>");
                    Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UpdateSQL", "文件" + file + "执行完毕！");
                    File.Delete(file);
                }

            }
        }
    }

    /// <summary>
    /// Deletes a fixed list of pages and files relative to the site root. LoginMELBEMEX.aspx is
    /// added to the list only when MELBEMEXPlugin is not the active plugin, so that plugin keeps
    /// its login page.
    /// </summary>
    private void ClearFiles()
    {
        string pluginName = ConfigManager.GetConfig("PluginName");
        List<string> removeFiles = new List<string>();
        removeFiles.Add("StudentCenter/index.ashx");
        removeFiles.Add("Images/login/studentThem.jpg");
        removeFiles.Add("Images/letters/牙合.cdr");
        removeFiles.Add("Txt2DB/Url/UploadFiles.ashx");
        removeFiles.Add("Txt2DB/Data/UploadFile.aspx");
        removeFiles.Add("Plugin/km.html");
        removeFiles.Add("Plugin/kmplugin.aspx");
        removeFiles.Add("Plugin/interfaceDebug.html");
        removeFiles.Add("static/js/jquery/jquery-1.8.3.min.js");
        removeFiles.Add("static/js/jquery/jquery-3.2.1.min.js");
        removeFiles.Add("Reg/UserRegQuick.aspx");
        removeFiles.Add("Reg/UserReg.aspx");
        removeFiles.Add("Reg/PersonalReg.aspx");
        removeFiles.Add("Reg/PersonalLogin.aspx");
        removeFiles.Add("Reg/CompanyReg.aspx");
        removeFiles.Add("Reg/js/jquery.js");
        removeFiles.Add("debug/debug.html");
        removeFiles.Add("debug/test.html");
        removeFiles.Add("debug/sql.aspx");
        removeFiles.Add("admin.html");
        removeFiles.Add("StudentCenter/exam/upload.aspx");
        removeFiles.Add("StudentCenter/exam/uploadck.aspx");
        removeFiles.Add("mobileexam/handler/imgupload.ashx");
        if (!"MELBEMEXPlugin".Equals(pluginName))
        {
            removeFiles.Add("plugin/LoginMELBEMEX.aspx");
        }
        string webPath = Server.MapPath("~/");
        foreach (string relativePath in removeFiles)
        {
            // Each delete is attempted on its own. A missing file is no error for File.Delete, and
            // any other failure is swallowed so the rest of the list is still processed.
            try
            {
                string currPath = Path.Combine(webPath, relativePath);
                System.IO.File.Delete(currPath);
            }
            catch (Exception)
            {

            }
        }

    }

    /// <summary>
    /// Splits a script into batches at lines whose trimmed, upper-cased text is exactly GO, and
    /// runs each batch as a single command. Blank lines and other text stay inside the batch. For
    /// example, the lines A, GO, B, go give two commands, "A" and "B". A script without any GO line
    /// runs as one command.
    /// </summary>
    private static bool ExecutingSQL(string tableSQL, IDBHelper db)
    {
        StringBuilder sb = new StringBuilder();
        try
        {
            bool added = false;
            StringReader sr = new StringReader(tableSQL);
            string line;
            int lineNo = 0;
            while ((line = sr.ReadLine()) != null)
            {
                lineNo++;
                if (line.ToUpper().Trim().Equals("GO"))
                {
                    // Consecutive GO lines, or a GO at the very start, produce no empty command
                    // because an empty batch is skipped.
                    if (sb.Length > 0)
                    {
                        db.ExecuteNonQuery(sb.ToString());
                        sb = new StringBuilder();
                    }

                }
                else
                {
                    sb.AppendLine(line);
                }
            }
            // The text after the last GO, or the whole script when there is none, runs here. Any
            // trailing lines count, even blank ones.
            if (sb.Length > 0)
            {
                db.ExecuteNonQuery(sb.ToString());
                sb = new StringBuilder();
            }
            return added;
        }
        catch (Exception ex)
        {
            // The batch being built at the time of failure is logged together with the exception,
            // and the exception is then thrown on to RunSQL.
            Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UpdateSQL", sb.ToString());
            Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "UpdateSQL", ex.Message + ex.StackTrace);
            throw ex;
        }
    }

    /// <summary>
    /// Answers with success false and the login page when no user is signed in. Otherwise it builds
    /// one JSON object of module switches, paper-audit settings, branding and per-right flags for
    /// the signed-in user. Global settings from ConfigManager are combined with the user's branch
    /// group, roles and rights.
    /// </summary>
    [Obsolete]
    private void GetConfig()
    {
        if (Session[SessionList.LoginUserID] == null)
        {
            JsonObject json = new JsonObject();
            json.setAttribute("success", false);
            string loginPage = ConfigManager.GetConfig("UI_LoginPage");
            if (string.IsNullOrEmpty(loginPage))
                loginPage = "Login.html";
            json.setAttribute("url", loginPage);
            Response.Write(json.ToString());
        }
        else
        {
            int userId = Convert.ToInt32(Session[SessionList.LoginUserID]);
            //获取用户的备案
            int branchGroup = CacheManager.GetCache_UserInfo(userId).BranchGroupID;
            var ListRoleId = Nature.BLL.USERROLEManager.GetRoles(userId);

            // GetBoolean and Convert2Boolean are used side by side in this method, each with its
            // own default. The default is the value used when the setting is empty.
            bool AdminSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);

            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("AdminSubGroup", AdminSubGroup);
            USERINFO user = CacheManager.GetCache_UserInfo(userId);
            JsonObject jobj = new JsonObject();
            jobj.setAttribute("userid", user.UserID);
            jobj.setAttribute("name", user.Name);
            jobj.setAttribute("chinesename", user.ChineseName);
            json.setAttribute("user", jobj);
            bool IsCourseNameOnly = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsCourseNameOnly"), true);
            json.setAttribute("IsCourseNameOnly", IsCourseNameOnly);

            bool ProblemRevise = false;
            string ProblemRevise_config = ConfigManager.GetConfig(ConfigManager.ProblemRevise);
            if (!string.IsNullOrEmpty(ProblemRevise_config))
            {
                // Only the exact strings "1" and "true" enable revision. "True" or "yes" leave it
                // off.
                ProblemRevise = "1".Equals(ProblemRevise_config) || "true".Equals(ProblemRevise_config);
            }
            json.setAttribute("ProblemRevise", ProblemRevise);

            string value = ConfigManager.GetConfig(ConfigManager.Modules);
            bool ProblemAdmin = false;
            bool Study = false;
            // Defaults apply when Modules is empty or lacks a key: exams on, problem admin, study
            // and multi-server off, and an empty UI type.
            bool Exam = true;
            bool MultiServer = false;
            string uitype = "";
            if (!string.IsNullOrEmpty(value))
            {
                jobj = (JsonObject)JsonTextParser.ParseText(value);
                if (jobj.ContainsKey("ProblemAdmin"))
                {
                    ProblemAdmin = Convert.ToBoolean(jobj.getAttribute("ProblemAdmin"));
                }
                if (jobj.ContainsKey("Study"))
                {
                    Study = Convert.ToBoolean(jobj.getAttribute("Study"));
                }
                if (jobj.ContainsKey("Exam"))
                {
                    Exam = Convert.ToBoolean(jobj.getAttribute("Exam"));
                }
                if (jobj.ContainsKey("MultiServer"))
                {
                    MultiServer = Convert.ToBoolean(jobj.getAttribute("MultiServer"));
                }

                if (jobj.ContainsKey("uitype"))
                {
                    uitype = jobj.getAttribute("uitype").ToString();
                }

                //2020331 增加备案判断
                //branchGroup
                if (branchGroup > 0)
                {
                    // A branch that has a modules record overrides only ProblemAdmin and Study.
                    // The override happens only inside this block, so it is skipped entirely when
                    // the global Modules setting is empty.
                    Branch_Modules branchModel = BranchModulesManager.GetBranchModules(branchGroup);
                    if (branchModel != null)
                    {
                        ProblemAdmin = Convert.ToBoolean(branchModel.Problem);
                        Study = Convert.ToBoolean(branchModel.Study);
                    }
                }
            }
            json.setAttribute("ProblemAdmin", ProblemAdmin);
            json.setAttribute("ExamAdmin", Exam);
            json.setAttribute("ExamMonitor_ResetPD", ConfigManager.GetBoolean("ExamMonitor_ResetPD", true)); //重置密码
            json.setAttribute("StudyAdmin", Study);
            //增加试卷分析
            json.setAttribute("PaperAnalyse", ProblemAdmin);
            json.setAttribute("MultiServer", MultiServer);
            json.setAttribute("UIType", uitype);
            string pluginName = ConfigManager.GetConfig("PluginName");
            json.setAttribute("PluginName", pluginName);
            string readOnlyConfig = ConfigManager.GetConfig(ConfigManager.UserAdmin_SyncUsers_ReadOnly);
            bool UserAdmin_ReadOnly = false;
            if (!string.IsNullOrEmpty(readOnlyConfig))
            {
                UserAdmin_ReadOnly = "1".Equals(readOnlyConfig) || "true".Equals(readOnlyConfig);
            }
            json.setAttribute("UserAdmin_ReadOnly", UserAdmin_ReadOnly);
            string allStudentAdminConfig = string.Empty;
            if (branchGroup > 0)
            {
                allStudentAdminConfig = ConfigManager.GetBranchConfig(branchGroup, "UserAdmin_AllStudentAdmin");
            }
            else
            {
                allStudentAdminConfig = ConfigManager.GetConfig(ConfigManager.UserAdmin_AllStudentAdmin);
            }
            // The branch-level value is used when the user has a branch, the global one otherwise.
            // Either way an empty value means true.
            bool UserAdmin_AllStudentAdmin = ConfigManager.Convert2Boolean(allStudentAdminConfig, true);
            json.setAttribute("UserAdmin_AllStudentAdmin", UserAdmin_AllStudentAdmin);
            string addAllStudentsConfig = ConfigManager.GetConfig("EnableAddALLStudents");
            // The page's own Convert2Boolean is used here: "1" or "true" in any case gives true,
            // other text gives false, and empty gives the default.
            bool EnableAddALLStudents = Convert2Boolean(addAllStudentsConfig, true);
            json.setAttribute("EnableAddALLStudents", EnableAddALLStudents);
            string auditOpenCheckConfig = ConfigManager.GetConfig("Audit_isOpenCheck");
            bool Paper_isCheck = Convert2Boolean(auditOpenCheckConfig, false);
            json.setAttribute("Paper_isCheck", Paper_isCheck);

            bool Paper_ShowImportToBanks = ConfigManager.GetBoolean("Paper_ShowImportToBanks", true);
            json.setAttribute("Paper_ShowImportToBanks", Paper_ShowImportToBanks);
            json.setAttribute("Paper_ShowShare", ConfigManager.GetBoolean("Paper_ShowShare", false));
            json.setAttribute("Paper_ShowImport", ConfigManager.GetBoolean("Paper_ShowImport", true));



            //审核数据
            int maxAuditVal = 0;
            List<PaperAuditSetting> audits = PaperAuditSettingManage.GetPaperAuditSettingList();
            JsonObject auditSettings = new JsonObject();
            var IsCheck = ConfigManager.GetBoolean("Audit_isOpenCheck", false);
            var CheckType = ConfigManager.GetConfig("Audit_checkType");
            var ShowCheckTab = ConfigManager.GetBoolean("Audit_ShowCheckTab", false);
            // For BBPlugin the check tab is shown only to users holding the Admin role, whatever
            // Audit_ShowCheckTab says.
            if ("BBPlugin".Equals(pluginName))
            {
                var Roles = Nature.BLL.USERROLEManager.GetRoles(userId);
                if (!Roles.Contains((int)ROLEINFO.ROLE.Admin))
                {
                    ShowCheckTab = false;
                }
            }
            var ShowWaitCheck = ConfigManager.GetBoolean("Audit_ShowWaitCheck", false);
            //校验类型  1：登录检查，2：设置检查 3:教师检查 4:教师设置检查，5：全部都检查
            //设置检查 IsCheck=1, 教师检查：IsCheck=1,CheckType=（3,4,5） -->ShowWaitCheck=1;ShowCheckTab=1
            auditSettings.setAttribute("IsCheck", IsCheck);
            auditSettings.setAttribute("CheckType", CheckType);
            auditSettings.setAttribute("ShowCheckTab", ShowCheckTab);
            auditSettings.setAttribute("ShowWaitCheck", ShowWaitCheck);

            // IsCheckTemplate is sent only for TALNOZAPlugin and is always true there. For other
            // plugins the key is absent.
            if ("TALNOZAPlugin".Equals(pluginName))
            {
                json.setAttribute("IsCheckTemplate", true);
                if (ListRoleId.Contains((int)ROLEINFO.ROLE.Admin))
                {
                    json.setAttribute("IsCheckTemplate", true);
                }
            }


            //加载试卷审核状态
            //{name: '待审核', value: '1'<0情况下的值是所有值的最大值> },
            List<JsonObject> jsonArr = new List<JsonObject>();
            foreach (PaperAuditSetting audit in audits)
            {
                JsonObject auditItem = new JsonObject();
                auditItem.setAttribute("name", audit.Name);
                auditItem.setAttribute("value", audit.AuditID);
                jsonArr.Add(auditItem);
                // maxAuditVal ends up as the AuditID of the last item in list order, and stays 0
                // when there are no audit settings.
                maxAuditVal = audit.AuditID;
            }
            auditSettings.setAttribute("data", jsonArr);
            auditSettings.setAttribute("MaxAuditValue", maxAuditVal);

            // The audit block is sent Base64-encoded in UTF-8, while PAPERAUDIT_VALUE repeats the
            // same number in plain form.
            json.setAttribute("PaperAuditSettings", Util.EncodeBase64("utf-8", auditSettings.ToString()));
            json.setAttribute("PAPERAUDIT_VALUE", maxAuditVal);
            json.setAttribute("MARK_DigitalCount", 2);

            string problemAuditConfig = ConfigManager.GetConfig("ProblemAudit_isOpenCheck");
            bool Problem_isCheck = Convert2Boolean(problemAuditConfig, false);
            json.setAttribute("Problem_isCheck", Problem_isCheck);


            bool Problem_CreateByAI = ConfigManager.GetBoolean("Problem_CreateByAI", false);
            json.setAttribute("Problem_CreateByAI", Problem_CreateByAI);


            string showBlankTypeConfig = ConfigManager.GetConfig("ShowBlankType");
            bool ShowBlankType = Convert2Boolean(showBlankTypeConfig, true);
            json.setAttribute("ShowBlankType", ShowBlankType);
            //登录界面开启强密码
            bool OpenStrongPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStrongPassword"), false);
            json.setAttribute("OpenStrongPassword", OpenStrongPassword);
            //登录界面学生开启强密码
            bool OpenStudentStrongPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStudentStrongPassword"), false);
            json.setAttribute("OpenStudentStrongPassword", OpenStudentStrongPassword);

            //成绩管里是否显示重考
            bool IsShowRepeatScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ScoreAdmin_IsShowRepeatScore"), true);
            json.setAttribute("IsShowRepeatScore", IsShowRepeatScore);

            bool XinKaoShow = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("XinKaoShow"), false);
            json.setAttribute("XinKaoShow", XinKaoShow);
            string XinKaoServerUrl = ConfigManager.GetConfig("XinKaoServerUrl");
            json.setAttribute("XinKaoServerUrl", XinKaoServerUrl);

            //1.0.3 系统logo
            json.setAttribute("logo", "Images/leaf-small.png");
            //系统标题
            //1.0.3 设置网页标题
            string UI_Title = ConfigManager.GetConfig("UI_Title");
            string UI_CopyRight = ConfigManager.GetConfig("UI_CopyRight");
            if (string.IsNullOrEmpty(UI_Title))
            {
                UI_Title = "星河考试系统N5版";
            }
            if (string.IsNullOrEmpty(UI_CopyRight))
            {
                UI_CopyRight = "Copyright 1995-2021&nbsp;<a href='http://www.examsite.example'>星河科技</a>";
            }

            //20210512 0 为总号
            //20210512 支持多备案
            string url = Request.Url.ToString();
            string url_prefix = "";
            // The same host-prefix match as in GetLoginSettings. Here it only decides the demo2
            // texts and does not touch the session's branch.
            if (pluginName.Contains("ValleVelPlugin"))
            {
                Match match = Regex.Match(url, "(http://|https://)(?<prefix>[^.]+).(examsite|examonline).example", RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    url_prefix = match.Groups[3].ToString().ToLower();
                }
            }

            //1.0.3.40 特定前缀界面显示不同的字样
            if ("demo2".Equals(url_prefix))
            {
                //1.0.3 建议将反斜杠改为文字
                UI_Title = "考试学习系统";
                UI_CopyRight = "  ";

            }

            json.setAttribute("SystemTitle", UI_Title);


            bool EnabledAdjustScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EnabledAdjustScore"), false);
            bool EnabledApprovalAdjustScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EnabledApprovalAdjustScore"), false);
            json.setAttribute("EnabledAdjustScore", EnabledAdjustScore);
            json.setAttribute("EnabledApprovalAdjustScore", EnabledApprovalAdjustScore);


            // When DEFAULT_TimeAllocated is unset, 90 is sent.
            decimal defaultTimeAllocated = ConfigManager.GetNumber("DEFAULT_TimeAllocated", 90);
            json.setAttribute("DEFAULT_TimeAllocated", defaultTimeAllocated);

            json.setAttribute("BranchGroupID", branchGroup);



            //系统logo
            string titleImage = ConfigManager.GetConfig("UI_TitleImage");
            if (string.IsNullOrEmpty(titleImage))
                titleImage = "default_titles.png";
            // The image path is prefixed with images/login/ here, whereas GetLoginSettings sends
            // the bare file name.
            json.setAttribute("UI_TitleImage", "images/login/" + titleImage);
            json.setAttribute("CopyRight", UI_CopyRight);
            //数据库版本号   当前系统数据库中的版本号
            string dbVersion = ConfigManager.GetConfig("DBVersion");
            json.setAttribute("VersionNum", dbVersion);


            //1.0.4.12 获取客户编码
            json.setAttribute("CustomerNumber", ConfigManager.GetConfig("CustomerNumber"));


            // Each right flag comes from Right.GetRightItem for this user. Some use enum members,
            // some use group values, and three use plain numbers.
            JsonObject jsonRight = new JsonObject();
            //试题管理
            bool Problem_Admin = Right.GetRightItem(userId, (int)RIGHTITEM.PROBLEM_ADMIN);//查询
            bool Problem_Import = Right.GetRightItem(userId, (int)RIGHTITEM.PROBLEM_IMPORT);//导入
            json.setAttribute("IsProblemAdmin", Problem_Admin);
            jsonRight.setAttribute("Problem_Admin", Problem_Admin);

            jsonRight.setAttribute("Problem_Import", Problem_Import);
            jsonRight.setAttribute("Problem_Export", Right.GetRightItem(userId, (int)RIGHTITEM.PROBLEM_EXPORT));
            jsonRight.setAttribute("Course_Content", Right.GetRightItem(userId, (int)RIGHTGROUP.AdminCourseContent));//下载
            jsonRight.setAttribute("Course_User", Right.GetRightItem(userId, (int)RIGHTGROUP.CourseUserAuthen));//上传
            jsonRight.setAttribute("Course_Feature", Right.GetRightItem(userId, (int)RIGHTGROUP.AdminCourseFeature));//删除

            jsonRight.setAttribute("Paper_Import", Right.GetRightItem(userId, (int)RIGHTITEM.PAPERIMPORT));
            jsonRight.setAttribute("Paper_Export", Right.GetRightItem(userId, (int)RIGHTITEM.PAPEREXPORT));
            jsonRight.setAttribute("Paper_Compare", Right.GetRightItem(userId, 66));

            jsonRight.setAttribute("Exam_Admin", Right.GetRightItem(userId, 70));
            jsonRight.setAttribute("Exam_Arrange", Right.GetRightItem(userId, (int)RIGHTITEM.TESTARRANGE_ADMIN));//预约考试

            jsonRight.setAttribute("User_Admin", Right.GetRightItem(userId, 1));//用户登录写死的
            // Score adjustment is reported only when the feature is enabled globally. Otherwise it
            // is false even for users who hold the right.
            if (EnabledAdjustScore)
                jsonRight.setAttribute("Exam_AdjustScore", Right.GetRightItem(userId, (int)RIGHTITEM.SCORE_ADJUST));//调整成绩
            else
                jsonRight.setAttribute("Exam_AdjustScore", false);

            // The template-check right follows the Admin role alone, not a right item.
            jsonRight.setAttribute("Paper_CheckTemplate", ListRoleId.Contains((int)ROLEINFO.ROLE.Admin));

            json.setAttribute("RightItems", jsonRight);




            bool IsShowOrder = false;
            // Only the exact full name Nature.Plugin.ValleVelPlugin uses the class-teacher rule.
            // The looser Contains check earlier in this method can match other names too.
            if ("Nature.Plugin.ValleVelPlugin".Equals(pluginName))
            {
                if (ListRoleId.Contains((int)ROLEINFO.ROLE.BanZhuRen) || ListRoleId.Contains((int)ROLEINFO.ROLE.BanZhuRen_ZhengZhi))
                {
                    string regex = @"[0-9]{10}";
                    // IsMatch is not anchored, so any run of ten digits anywhere in the user code
                    // counts. For example, T2021000123 contains 2021000123 and qualifies, while
                    // 123456789 does not.
                    if (System.Text.RegularExpressions.Regex.IsMatch(user.UserCode, regex))
                    {
                        IsShowOrder = true;
                    }
                }
            }
            else
            {
                IsShowOrder = ListRoleId.Contains((int)ROLEINFO.ROLE.Admin);
            }

            bool ShowMenu = false;
            // ShowSyncMenu is written only for TY306Plugin. Other plugins get no such key at all.
            if ("TY306Plugin".Equals(pluginName))
            {
                ShowMenu = true;
                json.setAttribute("ShowSyncMenu", ShowMenu);
            }
            //1.0.2判断是否开启允许超级管理员恢复学生密码
            bool IsResetPassword = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsUserAdminResetPassword"), false);
            json.setAttribute("IsResetPassword", IsResetPassword);

            bool AdminPaperIgnorePass = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("AdminPaperIgnorePass"), false);
            string UserPaperIgnorePass = ConfigManager.GetUserConfig("ComparePaperIgnorePass");
            // A non-empty per-user ComparePaperIgnorePass wins over the global
            // AdminPaperIgnorePass. An empty one falls back to the global value.
            if (!string.IsNullOrEmpty(UserPaperIgnorePass))
            {
                json.setAttribute("AdminPaperIgnorePass", ConfigManager.Convert2Boolean(UserPaperIgnorePass, false));
            }
            else
            {
                json.setAttribute("AdminPaperIgnorePass", AdminPaperIgnorePass);
            }
            json.setAttribute("IsShowOrder", IsShowOrder);
            json.setAttribute("success", true);
            Response.Write(json.ToString());
        }
    }

    /// <summary>
    /// Returns a six-digit number drawn from the cryptographic random generator.
    /// </summary>
    public int RandomNumber()
    {
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            byte[] bytes = new byte[4];
            rng.GetBytes(bytes);
            // The unsigned 32-bit value modulo 899999 lies in 0..899998, so the result lies in
            // 100000..999998. For example, 900000 % 899999 = 1 gives 100001.
            return 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 899999);
        }
    }

    /// <summary>
    /// Empty or null input returns the default.
    /// </summary>
    private bool Convert2Boolean(string strValue, bool defaultValue)
    {
        bool value = defaultValue;
        if (!string.IsNullOrEmpty(strValue))
        {
            // The text "1" or "true" in any case gives true. Anything else that is non-empty gives
            // false, including " 1" with a space and "yes".
            value = "1".Equals(strValue) || "true".Equals(strValue.ToLower());
        }
        return value;
    }
}
