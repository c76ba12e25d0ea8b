/*
 * Handles mobile-app and third-party sign-in, account binding, user registration and SMS
 * verification codes, and writes each result straight to the response, mostly as JSON. The three
 * login routines (CheckBind, ThirdLogin, appAutoLogin) share one sequence: resolve a USERINFO,
 * store its ID under two session keys, record it in the "Online" and "tokenOnline" tables, issue a
 * 60-minute forms-authentication cookie, check the "APP" module switch, write a login log, cache
 * the device ID and require role -1. SendMessage and sendPhoneCode put a code into
 * Session["CheckCode"], which RegisterCheck compares against. WeixinToken leaves the nickname in
 * Session["Usernikename"] for CheckWeixin to read later.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using Nature.DAL;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.Common.Json;

using Nature.Token;
using Nature.Plugin;
using System.Net;
using System.IO;
using Newtonsoft.Json;

public partial class CommonCmp_Data_User : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    #region 检查绑定
    /// <summary>
    /// Logs in a user found by an extended QQ or weixin account and returns user details plus an
    /// errCode. The session, online tables and cookie are set before the app-switch and role
    /// checks. They therefore stay set even when errCode comes back as NO_RIGHT or ERROR_USER. The
    /// role check runs last, so ERROR_USER overwrites NO_RIGHT when both fail.
    /// </summary>
    private void CheckBind()
    {
        string account = Request.Form["account"];
        string type = Request.Form["type"];
        string device_uuid = Request.Form["device_uuid"];
        string device_model = Request.Form["device_model"];
        string appVersion = Request.Form["appVersion"];

        // Any type other than "qq" or "weixin", including WXGZH, leaves extendType at 0, and the
        // lookup below receives 0.
        int extendType = 0;
        if (type == "qq")
        {
            extendType = (int)AccountExtendType.QQ;
        }
        else if (type == "weixin")
        {
            extendType = (int)AccountExtendType.WeiXin;
        }

        int errcode = BusinessErrorCode.LOGIN_SUCESS;
        string oauth = string.Empty;

        JsonObject jObj = new JsonObject();

        // The account string is matched together with the provider type, so the same account value
        // under QQ and weixin can resolve to different users.
        USERINFO loginUser = USERManager.GetUserByExtendAccount(account, extendType);
        if (loginUser != null)
        {
            int user_id = loginUser.UserID;

            // Both session keys receive the same ID, so code reading either key sees this login.
            Session[SessionList.LoginUserID] = user_id;
            Session[SessionList.Practice_LoginUserID] = user_id;



            //Token
            JWTToken jwToken = new JWTToken();
            // The token embeds UserID and Name. It is returned to the client and also registered
            // in "tokenOnline" below, so later requests can be tied to this user by token rather
            // than by session.
            oauth = jwToken.CreateToken(loginUser.UserID, loginUser.Name);
            jObj.setAttribute("oauth", oauth);
            jObj.setAttribute("loginCode", loginUser.UserCode);
            jObj.setAttribute("userID", (double)loginUser.UserID);
            jObj.setAttribute("userName", loginUser.Name);
            jObj.setAttribute("trueName", loginUser.ChineseName);
            jObj.setAttribute("Mobile", loginUser.Mobile);
            jObj.setAttribute("Weixin", loginUser.WEIXIN);
            jObj.setAttribute("QQ", loginUser.QQ);
            //在线信息
            SetOnlineTable("Online", user_id, Session.SessionID);


            //在线用户通过Token太快，Application["Online"]的Safe模式有问题，需要同步等一下的解决方案
            System.Threading.Thread.Sleep(50);


            // This entry is keyed by the token, whereas the earlier "Online" entry is keyed by the
            // session ID; the 50 ms pause sits between the two writes.
            SetOnlineTable("tokenOnline", loginUser.UserID, oauth);

            //Cookies
            FormsAuthenticationTicket tk = new FormsAuthenticationTicket(1, loginUser.Name,DateTime.Now, DateTime.Now.AddMinutes(60), false, user_id.ToString());
            // The ticket is version 1, issued now, expires 60 minutes later, is not persistent and
            // carries the user ID as its user data; it is encrypted into the standard forms
            // cookie.
            string ticket = FormsAuthentication.Encrypt(tk);
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName,ticket));
            //添加登录日志
            ActionParams aps = new ActionParams(0);
            string logMsg = type + "登录";
            //检查是否开启了APP使用

            bool openApp = false;

            // "Modules" holds a JSON object. With {"APP":true} openApp becomes true. An empty
            // setting or a missing APP key leaves it false, which yields NO_RIGHT.
            string strModules = ConfigManager.GetConfig("Modules");
            if (!string.IsNullOrEmpty(strModules))
            {
                JsonObject jModules = (JsonObject)JsonTextParser.ParseText(strModules);
                if (jModules.ContainsKey("APP"))
                {
                    openApp = System.Convert.ToBoolean(jModules.getAttribute("APP"));

                }
            }
            string plugin = System.Configuration.ConfigurationManager.AppSettings["Plugin"];
            // Only under the ValleVelPlugin setting, and only for users whose BranchGroupID is
            // above 0, the branch's own App flag replaces the global switch. A missing branch
            // record counts as closed, and BranchGroupID 0 keeps the global value.
            if ("Nature.Plugin.ValleVelPlugin".Equals(plugin))
            {
                if (loginUser.BranchGroupID > 0)
                {
                    Branch_Modules bm = BranchModulesManager.GetBranchModules(loginUser.BranchGroupID);
                    openApp = bm != null ? Convert.ToBoolean(bm.App) : false;

                }
            }

            // NO_RIGHT is only recorded here; the login log, the device cache and the role check
            // below still run.
            if (!openApp)
            {
                errcode = BusinessErrorCode.NO_RIGHT;



            }

            // Device details are added to the log text only when a device UUID was sent; model and
            // version are not checked on their own.
            if (!string.IsNullOrEmpty(device_uuid))
            {
                logMsg += ",设备唯一标示:" + device_uuid + ",设备型号:" + device_model + ",APP版本:" + appVersion;
            }


            USERLOGManager.InsertUserLog(user_id, DateTime.Now,
                      Request.UserHostAddress, UserLogAction.User_Login, logMsg);

            // The shared cache dictionary maps user name to that user's most recent device UUID.
            Dictionary<string, string> dicUserDevice = CacheManager.GetCache_UserDeviceDic();

            if (!string.IsNullOrEmpty(device_uuid))
            {
                // Commas become dots, so "ab,cd" is stored as "ab.cd".
                string new_uuid = device_uuid.Replace(',', '.');
                // Updating an existing key instead of always calling Add keeps a second login from
                // the same user from throwing on a duplicate key; the newest device wins.
                if (dicUserDevice.ContainsKey(loginUser.Name))
                {
                    dicUserDevice[loginUser.Name] = new_uuid;
                }
                else
                {
                    dicUserDevice.Add(loginUser.Name, new_uuid);
                }
                // The cache update above is mirrored to persistent storage through this call.
                USERManager.AddUserDevice(loginUser.Name, new_uuid);
            }

            //检查是否允许登录
            List<int> roles = USERROLEManager.GetRoles(loginUser.UserID);
            // Role -1 is the general role that RegUserSave, PhoneRegister and WeixinToken grant to
            // new users; without it the code becomes ERROR_USER.
            if (!roles.Contains(-1))
            {
                errcode = BusinessErrorCode.ERROR_USER;


            }


        }
        else
        {
            // When no user is found, the response carries only errCode 3 and none of the user
            // fields.
            errcode = 3;  //账户不存在

        }

        jObj.setAttribute("errCode", (double)errcode);
        Response.Write(jObj.ToString());

    }
    #endregion


    /// <summary>
    /// Logs in by a numeric user ID from the form instead of an account lookup, and follows the
    /// same session, cookie, switch, log and device steps as CheckBind. The reply holds only oauth
    /// and errCode. Convert.ToInt32 turns a missing userID into 0 and throws FormatException on a
    /// non-numeric one.
    /// </summary>
    private void ThirdLogin()
    {
        string account = Request.Form["account"];
        int userID = System.Convert.ToInt32(Request.Form["userID"]);//第三方登陆账户  
        string type = Request.Form["type"];
        string device_uuid = Request.Form["device_uuid"];
        string device_model = Request.Form["device_model"];
        string appVersion = Request.Form["appVersion"];
        int errcode = BusinessErrorCode.LOGIN_SUCESS;
		
        string oauth = string.Empty;
       

        // The user is loaded directly by the posted ID, so no provider type is involved in this
        // path.
        USERINFO loginUser = USERManager.GetUserById(userID);
        if (loginUser != null)
        {
            //Token
            JWTToken jwToken = new JWTToken();
            // The token is created before the session is set here, whereas CheckBind sets the
            // session first; neither order feeds into the other step.
            oauth = jwToken.CreateToken(loginUser.UserID, loginUser.Name);

            int user_id = loginUser.UserID;

            Session[SessionList.LoginUserID] = user_id;
            Session[SessionList.Practice_LoginUserID] = user_id;
            //在线信息
            SetOnlineTable("Online", user_id, Session.SessionID);


            //在线用户通过Token太快，Application["Online"]的Safe模式有问题，需要同步等一下的解决方案
            System.Threading.Thread.Sleep(50);



            // Same token-keyed online entry as in CheckBind, written after the session-keyed one
            // and the pause.
            SetOnlineTable("tokenOnline", loginUser.UserID, oauth);

            //Cookies
            FormsAuthenticationTicket tk = new FormsAuthenticationTicket(1, loginUser.Name, DateTime.Now, DateTime.Now.AddMinutes(60), false, user_id.ToString());
            // The ticket has the same 60-minute, non-persistent form as CheckBind's, with the user
            // ID as user data.
            string ticket = FormsAuthentication.Encrypt(tk);
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, ticket));
            //添加登录日志
            ActionParams aps = new ActionParams(0);
            // The log text is fixed here instead of being built from the type field, so entries
            // from this path are told apart by wording alone.
            string logMsg = "手机APP科创云统一登录";
            //检查是否开启了APP使用

            bool openApp = false;

            // Same Modules/APP switch as CheckBind: an absent setting or key means closed.
            string strModules = ConfigManager.GetConfig("Modules");
            if (!string.IsNullOrEmpty(strModules))
            {
                JsonObject jModules = (JsonObject)JsonTextParser.ParseText(strModules);
                if (jModules.ContainsKey("APP"))
                {
                    openApp = System.Convert.ToBoolean(jModules.getAttribute("APP"));

                }
            }
            string plugin = System.Configuration.ConfigurationManager.AppSettings["Plugin"];
            // Same branch-level override under the ValleVelPlugin setting.
            if ("Nature.Plugin.ValleVelPlugin".Equals(plugin))
            {
                if (loginUser.BranchGroupID > 0)
                {
                    Branch_Modules bm = BranchModulesManager.GetBranchModules(loginUser.BranchGroupID);
                    openApp = bm != null ? Convert.ToBoolean(bm.App) : false;

                }
            }

            // As in CheckBind, NO_RIGHT does not stop the remaining steps.
            if (!openApp)
            {
                errcode = BusinessErrorCode.NO_RIGHT;



            }

            if (!string.IsNullOrEmpty(device_uuid))
            {
                logMsg += ",设备唯一标示:" + device_uuid + ",设备型号:" + device_model + ",APP版本:" + appVersion;
            }


            USERLOGManager.InsertUserLog(user_id, DateTime.Now,
                      Request.UserHostAddress, UserLogAction.User_Login, logMsg);

            // The device cache is keyed by the loaded user's Name.
            Dictionary<string, string> dicUserDevice = CacheManager.GetCache_UserDeviceDic();

            if (!string.IsNullOrEmpty(device_uuid))
            {
                string new_uuid = device_uuid.Replace(',', '.');
                if (dicUserDevice.ContainsKey(loginUser.Name))
                {
                    dicUserDevice[loginUser.Name] = new_uuid;
                }
                else
                {
                    dicUserDevice.Add(loginUser.Name, new_uuid);
                }
                USERManager.AddUserDevice(loginUser.Name, new_uuid);
            }

            //检查是否允许登录
            List<int> roles = USERROLEManager.GetRoles(userID);
            // The posted userID equals loginUser.UserID here, because the user was loaded by that
            // ID.
            if (!roles.Contains(-1))
            {
                errcode = BusinessErrorCode.ERROR_USER;


            }


        }
        else
        {
            // On a missing user, oauth stays empty and only errCode 3 is meaningful.
            errcode = 3;  //账户不存在

        }
        // The response object is built only at the end, so both branches share this single write.
        JsonObject jObj = new JsonObject();
        jObj.setAttribute("oauth", oauth);
        jObj.setAttribute("errCode", (double)errcode);
        Response.Write(jObj.ToString());
    }


    /// <summary>
    /// Binds a QQ, weixin or WXGZH account to a local user after checking the user's name and
    /// password. A missing name and a wrong password get separate messages because existence is
    /// checked before the password. Each rejection writes success false and returns before
    /// BindAccount is called.
    /// </summary>
    private void bindAccount()
    {
        string name = "";
        string pass = "";
        // GetUserNamePassword returns the name at index 0 and the password at index 1.
        string[] namePass= GetUserNamePassword();
        name = namePass[0];
        pass = namePass[1];



        string bindAccount = Request.Form["bindAccount"];
        string type = Request.Form["type"];

        // Unlike the login routines, this mapping also knows WXGZH. Any other type keeps 0 and
        // skips the duplicate checks below.
        int extendType = 0;
        if (type == "qq")
        {
            extendType = (int)AccountExtendType.QQ;
        }
        else if (type == "weixin")
        {
            extendType = (int)AccountExtendType.WeiXin;
        }
        else if (type == "WXGZH")
        {
            extendType = (int)AccountExtendType.WXGZH;
        }



        JsonObject jObj = new JsonObject();

        USERINFO loginUser = USERManager.GetUserByName(name);
        if (loginUser == null)
        {
            jObj.setAttribute("msg", "账号不存在");
            jObj.setAttribute("success", false);
            Response.Write(jObj.ToString());
            return;
        }

        // CheckLogin returns null for a wrong password; its result replaces the name-only lookup,
        // so the user bound below is the one that passed the password check.
        loginUser = LoginChecker.GetInstance().CheckLogin(name, pass);

        if (loginUser == null)
        {
            jObj.setAttribute("msg", "密码不正确");
            jObj.setAttribute("success", false);
            Response.Write(jObj.ToString());
            return;
        }



        if (type == "qq")
        {
            // For QQ, only an empty-string QQ value lets binding continue, so a user can hold one
            // QQ at a time.
            if (loginUser.QQ != "")
            {
                jObj.setAttribute("msg", "账号被其他QQ绑定过啦");
                jObj.setAttribute("success", false);
                Response.Write(jObj.ToString());
                return;
            }
        }
        else if (type == "weixin")
        {
            // For weixin and WXGZH, binding is refused only when the very same value is already
            // stored; a different existing value does not block it.
            if (loginUser.WEIXIN== bindAccount)
            {
                jObj.setAttribute("msg", "微信已绑定过该账号");
                jObj.setAttribute("success", false);
                Response.Write(jObj.ToString());
                return;
            }
        }
        else if (type == "WXGZH")
        {
            if (loginUser.OPENID == bindAccount)
            {
                jObj.setAttribute("msg", "微信公众号已绑定过该账号");
                jObj.setAttribute("success", false);
                Response.Write(jObj.ToString());
                return;
            }
        }

        bool isBound = USERManager.BindAccount(loginUser.UserID, bindAccount, extendType);

        jObj.setAttribute("msg", "绑定成功");
        jObj.setAttribute("success", true);
        Response.Write(jObj.ToString());

    }
    #region APP2.0自动登录
    /// <summary>
    /// Restores an app login from one of three sources, in priority order: a posted token, then an
    /// extended-account appid, then name and password. A non-empty oauth field decides the path
    /// even when the token is invalid, and the later sources are then never tried. Only the token
    /// path issues a newToken; the other paths answer with an empty one.
    /// </summary>
    private void appAutoLogin()
    {
        Logger.Log(Logger.LEVEL.INFO, "_User.aspx>appAutoLogin", "开始APP2.0自动恢复登录" + (Request.Form.ToString()));

        string ServerMode = ConfigManager.GetConfig("ServerMode");
        Logger.Log(Logger.LEVEL.INFO, "_User.aspx>appAutoLogin", "ServerMode:" + ServerMode);

        // In mirror mode with IsMirrorEnter off, the request is refused with errCode 15 before any
        // credentials are read.
        if ("mirror".Equals(ServerMode))
        {
            bool isMirrorEnter = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsMirrorEnter"),true);
            Logger.Log(Logger.LEVEL.INFO, "_User.aspx>isMirrorEnter", "isMirrorEnter" + isMirrorEnter);
            if (!isMirrorEnter)
            {
                JsonObject refusedJson = new JsonObject();
                refusedJson.setAttribute("success", false);
                refusedJson.setAttribute("errCode", (double)15);
                Response.Write(refusedJson.ToString());
                return;
            }
        }
        //--------------------------------------------------

        string type = Request.Form["type"];
        string appid = Request.Form["appid"];
        string oauthStr = Request.Form["oauth"];
        string name = string.Empty;
        string pass = string.Empty;
        string[] namePass = GetUserNamePassword();
        name = namePass[0];
        pass = namePass[1];


        string device_uuid = Request.Form["device_uuid"];
        string device_model = Request.Form["device_model"];
        string appVersion = Request.Form["appVersion"];

        string newToken = string.Empty;

        USERINFO loginUser = null;

        if (!string.IsNullOrEmpty(oauthStr))
        {
            JWTToken jwToken = new JWTToken();
            bool tokenValid = jwToken.TokenValidVerify(oauthStr);
            // An invalid token leaves loginUser null, so the response is success false.
            if (tokenValid)
            {
                JsonObject jPayload = jwToken.PayloadByToken(oauthStr);
                // The user ID is read from the token payload and the user is taken from the cache
                // instead of the database.
                int userID = System.Convert.ToInt32(jPayload.getAttribute("userID"));

                loginUser = CacheManager.GetCache_UserInfo(userID);
                // A locked user gets no new token and is logged; the Locked check below then
                // rejects the login.
                if (loginUser.Locked)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "_User.aspx.cs>appAutoLogin", "无法自动恢复登陆，账户" + loginUser.Name + "已锁定！");
                }
                else
                {
                    newToken = jwToken.CreateToken(loginUser.UserID, loginUser.Name);
                }

            }

        }
        else if (!string.IsNullOrEmpty(appid))
        {
            // As in CheckBind, only "qq" and "weixin" map to a provider type here; anything else
            // looks up with 0.
            int ExtendProviderType = 0;
            if (type == "qq")
            {
                ExtendProviderType = (int)AccountExtendType.QQ;
            }
            else if (type == "weixin")
            {
                ExtendProviderType = (int)AccountExtendType.WeiXin;
            }

            loginUser = USERManager.GetUserByExtendAccount(appid, ExtendProviderType);

        }
        else if (!string.IsNullOrEmpty(name))
        {
            //检查是否开启密码强度
            string passStrong = ConfigManager.GetConfig("OpenStudentStrongPassword");
            bool openStrongPassword = ConfigManager.Convert2Boolean(passStrong, false);
            if (openStrongPassword)
            {
                // The pattern requires at least one lowercase letter, one uppercase letter and one
                // digit, and 8 to 30 characters, none in the range U+4E00 to U+9FA5. "Abcdef12"
                // passes, while "abcdef12" fails for lack of an uppercase letter.
                string pattern = @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)[^\u4E00-\u9FA5]{8,30}$";
                if (!Regex.IsMatch(pass, pattern))
                {
                    Logger.Log(Logger.LEVEL.INFO, "_User.aspx>appAutoLogin", "开启密码强度，用户" + name + "密码强度不符合要求，返回false");
                    // A password that fails the strength rule is refused before CheckLogin is
                    // tried, so even a correct password is rejected.
                    Response.Write(JsonUtil.JSONFALSE);
                    return;
                }

            }

            loginUser = LoginChecker.GetInstance().CheckLogin(name, pass);

        }

        JsonObject jObj = new JsonObject();
        // Locked users are rejected on every path here, not only on the token path.
        if (loginUser != null && !loginUser.Locked)
        {
            // name is reset to the real account name, because on the token and appid paths the
            // form name may be empty, and the device cache below is keyed by it.
            name = loginUser.Name;
            //2.0
            int user_id = loginUser.UserID;

            Session[SessionList.LoginUserID] = user_id;
            Session[SessionList.Practice_LoginUserID] = user_id;
            //在线信息
            SetOnlineTable("Online", user_id, Session.SessionID);


            //在线用户通过Token太快，Application["Online"]的Safe模式有问题，需要同步等一下的解决方案
            System.Threading.Thread.Sleep(50);



            // On the appid and password paths newToken is still empty when it is registered here.
            SetOnlineTable("tokenOnline", loginUser.UserID, newToken);

            //Cookies
            FormsAuthenticationTicket tk = new FormsAuthenticationTicket(1, loginUser.Name, DateTime.Now, DateTime.Now.AddMinutes(60), false, user_id.ToString());
            string ticket = FormsAuthentication.Encrypt(tk);
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, ticket));
            //添加登录日志
            ActionParams aps = new ActionParams(0);
            string logMsg = "手机APP自动登录";
            //检查是否开启了APP使用

            bool openApp = false;

            string strModules = ConfigManager.GetConfig("Modules");
            if (!string.IsNullOrEmpty(strModules))
            {
                JsonObject jModules = (JsonObject)JsonTextParser.ParseText(strModules);
                if (jModules.ContainsKey("APP"))
                {
                    openApp = System.Convert.ToBoolean(jModules.getAttribute("APP"));

                }
            }

            // Unlike CheckBind, a closed app switch ends the request at once: no login log, device
            // cache or role check follows, though the session and cookie are already set. There is
            // no plugin branch override on this path.
            if (!openApp)
            {
                jObj.setAttribute("success", false);
                jObj.setAttribute("newToken", newToken);
                Response.Write(jObj.ToString());
                return;

            }

            if (!string.IsNullOrEmpty(device_uuid))
            {
                logMsg += ",设备唯一标示:" + device_uuid + ",设备型号:" + device_model + ",APP版本:" + appVersion;
            }


            USERLOGManager.InsertUserLog(user_id, System.DateTime.Now,
                      Request.UserHostAddress, UserLogAction.User_Login, logMsg);

            Dictionary<string, string> dicUserDevice = CacheManager.GetCache_UserDeviceDic();
            if (!string.IsNullOrEmpty(device_uuid))
            {
                string new_uuid = device_uuid.Replace(',', '.');
                if (dicUserDevice.ContainsKey(name))
                {
                    dicUserDevice[name] = new_uuid;
                }
                else
                {
                    dicUserDevice.Add(name, new_uuid);
                }
                USERManager.AddUserDevice(loginUser.Name, new_uuid);
            }

            //检查是否允许登录


            List<int> roles = USERROLEManager.GetRoles(loginUser.UserID);
            // Missing role -1 gives success false but still returns newToken, whereas earlier
            // failures return it empty.
            if (!roles.Contains(-1))
            {
                jObj.setAttribute("success", false);
                jObj.setAttribute("newToken", newToken);
                Response.Write(jObj.ToString());
                return;
            }


            jObj.setAttribute("success", true);
            jObj.setAttribute("newToken", newToken);
            Response.Write(jObj.ToString());
        }
        else
        {
            jObj.setAttribute("success", false);
            jObj.setAttribute("newToken", newToken);
            Response.Write(jObj.ToString());
        }
    }
    #endregion
    #region 学员注册保存
    /// <summary>
    /// Registers a new user when OpenUserReg is on and the name is unused. The user is locked
    /// unless IsUserRegConfirm is "0", gets custom detail fields, membership of the registration
    /// group, role -1 and optional course links. An unlocked user is logged straight into the
    /// session.
    /// </summary>
    private void RegUserSave()
    {

        string name = string.Empty;
        string pass = string.Empty;
        string[] namePass = GetUserNamePassword();
        name = namePass[0];
        pass = namePass[1];

        string trueName = Request.Form["trueName"];
        bool regOpen = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenUserReg"), false);
        if (!regOpen)
        {
            // A plain "0" is written when registration is off; the other replies are JSON-like
            // text.
            Response.Write("0");
            return;

        }

        int user_id = Nature.BLL.USERManager.GetUserID(name);
        if (user_id > 0)

        {
            Response.Write("{\"success\":true,msg:\"用户已经注册过！\"}");
        }
        else
        {
            USERINFO au = new USERINFO();
            // Both the stored name and the user code receive the branch prefix from
            // AddBranchCodePrefix.
            au.Name = Nature.BLL.USERManager.AddBranchCodePrefix(name);
            au.ChineseName = trueName;
            au.Password = pass;
            au.UserCode = Nature.BLL.USERManager.AddBranchCodePrefix(Request.Form["userCode"]);

            string isRegConfirm = ConfigManager.GetConfig(ConfigManager.IsUserRegConfirm);
            bool lockUser = true;

            // Any value other than exactly "0" keeps the new user locked, awaiting approval.
            if (isRegConfirm.Equals("0"))
            {
                lockUser = false;  //无需审核

            }
            au.Locked = lockUser;
            // The branch group comes from the session; Convert.ToInt32 turns a missing value into
            // 0.
            int branch_groupid = System.Convert.ToInt32(Session[SessionList.BranchGroupID]);
            au.BranchGroupID = branch_groupid;

            int uid = Nature.BLL.USERManager.AddUser(au);
            au.UserID = uid;

            //完善自定义字段信息

            List<UserDetailFields> fieldList = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(branch_groupid);
            Dictionary<int, string> dicField = new Dictionary<int, string>();
            string fieldValue;
            foreach (UserDetailFields item in fieldList)
            {
                // Each field is read from the form key "fieldID_" plus its ID. A value equal to
                // the field's own name after trimming is saved as empty: a field named "Phone"
                // posted as "Phone" is stored as "".
                fieldValue = Request.Form["fieldID_" + item.FieldID + ""].ToString();
                if (fieldValue.Trim() == item.Name.Trim())
                {
                    fieldValue = "";
                }
                // Dictionary.Add throws if the field list ever holds the same FieldID twice.
                dicField.Add(item.FieldID, fieldValue);

            }

            UserDetailsManager.SaveUserDetails(uid, dicField);


            // The first group with this name is used. If none exists, one is created and given
            // role -1, so later registrations find it.
            List<GROUPINFO> listGroup = Nature.BLL.GROUPINFOManager.GetGroupByName("注册用户");
            GROUPINFO group = null;
            if (listGroup.Count > 0)
            {
                group = listGroup[0];
            }
            else
            {
                group = new GROUPINFO();
                group.Name = "注册用户";
                int group_id = Nature.BLL.GROUPINFOManager.AddGroup(group);
                Nature.BLL.GROUPROLEManager.AddGroupRole(group_id, -1);
                group.GroupID = group_id;
            }
            Nature.BLL.GROUPUSERManager.AddGroupUser(group.GroupID, au.UserID);

            //--------增加用户通用角色
            int roleID = -1;
            Nature.BLL.USERROLEManager.AddUserRole(uid, roleID);
            //--------选择的课程包建立关系

            string strCourseIDs = Request.Form["CourseIDs"];

            if (!string.IsNullOrEmpty(strCourseIDs))
            {
                // CourseIDs is comma-separated: "3,7" makes two course links. A non-numeric entry
                // makes Convert.ToInt32 throw, and any links made before it are kept.
                string[] aryCourseIDs = strCourseIDs.Split(',');
                foreach (string sCourseID in aryCourseIDs)
                {

                    CoursesUserManager.AddCourseUser_Student(uid, System.Convert.ToInt32(sCourseID));
                }
            }




            ActionParams aps = new ActionParams(1);

            aps.AddParam(new ActionParam(ParamType.UserID, au.UserID, au.Name));

            Nature.BLL.USERLOGManager.InsertUserLog(au.UserID, DateTime.Now,
                              Request.UserHostAddress, UserLogAction.User_Insert,
                              string.Format("用户{0}注册成功！", au.UserID));
            // Nothing is written when AddUser returns an ID of 0 or less. A locked user gets a
            // wait-for-approval message; an unlocked one is logged in and sent the student centre
            // URL.
            if (uid > 0)
            {
                if (lockUser)
                {
                    Response.Write("{success:true ,msg:\"注册完成！请等待系统管理员审核后才能登陆。\"}");
                }
                else
                {
                    Session[SessionList.LoginUserID] = uid;
                    Session[SessionList.Practice_LoginUserID] = uid;
                    Response.Write("{success:true, url:\"../StudentCenter/index.html\"}");
                }
            }

        }
    }
    #endregion

    #region 校验
    /// <summary>
    /// Compares the posted code with the one that SendMessage or sendPhoneCode stored in the
    /// session. A match writes JSONTRUE, a missing session code writes JSONFALSE, and a mismatch
    /// writes nothing.
    /// </summary>
    private void RegisterCheck()
    {
        string code = Request["code"];
        if (Session["CheckCode"] != null)
        {
            string serverCode = Session["CheckCode"].ToString();
            if (code == serverCode)
            {
                Response.Write(JsonUtil.JSONTRUE);
            }
        }
        else
        {
            Response.Write(JsonUtil.JSONFALSE);
        }
    }
    #endregion

    #region 微信Token
    /// <summary>
    /// Exchanges the weixin authorization code for an access token and openid, fetches the user
    /// profile, and creates an account from the nickname with the fixed password "12345". It binds
    /// the unionid when the account is new, then logs in with that nickname and password and
    /// redirects. The nickname is kept in the session for CheckWeixin.
    /// </summary>
    private void WeixinToken()
    {
        string code = Request.QueryString["code"];
        string getUrl =
      "https://api.weixin.qq.com/sns/oauth2/access_token?appid=" + "YOUR_WEIXIN_APP_ID" +
      "&redirect&secret=" + "YOUR_WEIXIN_APP_SECRET" +
      "&code=" + code +
      "&grant_type=authorization_code";
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(getUrl);

        //获取方式post 
        req.Method = "POST";
        // -1 equals Timeout.Infinite, so the request waits with no time limit.
        req.Timeout = -1;
        req.ContentType = "application/json";

        HttpWebResponse wr = (HttpWebResponse)req.GetResponse();
        Stream respStream = wr.GetResponseStream();
        StreamReader sr = new StreamReader(respStream, System.Text.Encoding.UTF8);
        string tokenJson = sr.ReadToEnd();
        // Indexing this dictionary throws KeyNotFoundException when the reply lacks access_token
        // or openid.
        Dictionary<String, String> stringDict = JsonConvert.DeserializeObject<Dictionary<String, String>>(tokenJson);



        //1.通过code换取网页授权access_token
        // 这个请求没缓存的话响应很慢

        string access_token = stringDict["access_token"];
        string openid = stringDict["openid"];
        //2. 拉取用户信息(需scope为 snsapi_userinfo)
        string url = "https://api.weixin.qq.com/sns/userinfo?access_token=" + access_token + "&openid=" + openid + "";
        HttpWebRequest req1 = (HttpWebRequest)WebRequest.Create(url);

        req1.Method = "Get";
        req1.Timeout = -1;
        req1.ContentType = "application/json";

        HttpWebResponse wr1 = (HttpWebResponse)req1.GetResponse();
        Stream respStream1 = wr1.GetResponseStream();
        StreamReader sr1 = new StreamReader(respStream1, System.Text.Encoding.UTF8);

        string userInfoJson = sr1.ReadToEnd();
        Dictionary<String, String> strDict = new Dictionary<string, string>();
        JsonObject jobj = (JsonObject)JsonTextParser.ParseText(userInfoJson);
        // Attributes with empty values are skipped, so an empty nickname or unionid makes the
        // lookups below throw KeyNotFoundException.
        foreach (KeyValuePair<string, object> varPair in jobj.Attributes)
        {
            if (!string.IsNullOrEmpty(varPair.Value.ToString()))
            {
                strDict.Add(varPair.Key, varPair.Value.ToString());
            }
        }
        string unionName = strDict["nickname"];

        Session["Usernikename"] = unionName;  //绑定昵称

        USERINFO user = new USERINFO();
        user.Name = Nature.BLL.USERManager.AddBranchCodePrefix(unionName);
        user.Password = "12345";
        user.Locked = false;

        string weixin = strDict["unionid"];
        // The unionid serves both as the user code and as the weixin account bound below.
        user.UserCode = weixin;

        // An existing name makes AddUser return 0 or less, so binding is skipped and the login
        // below reuses the existing account.
        int uid = Nature.BLL.USERManager.AddUser(user);   //微信登录默认密码12345  此处也用于判断该昵称是否有人注册

        if (uid > 0)
        {
            USERROLEManager.AddUserRole(uid, -1);
            Nature.BLL.USERManager.BindAccount(uid, weixin, (int)AccountExtendType.WeiXin);   //绑定微信
        }




        // The login uses the unprefixed nickname with the same fixed password set at creation.
        USERINFO curUser = LoginChecker.GetInstance().CheckLogin(unionName, "12345");//账户密码登陆

        if (curUser != null)
        {
            int user_id = curUser.UserID;

            Session[SessionList.LoginUserID] = user_id;
            Session[SessionList.Practice_LoginUserID] = user_id;

            SetOnlineTable("Online", user_id, Session.SessionID);

            FormsAuthenticationTicket tk = new FormsAuthenticationTicket(1, unionName,
      DateTime.Now, DateTime.Now.AddMinutes(60), false, user_id.ToString());

            //产生Cookies
            string ticket = FormsAuthentication.Encrypt(tk);
            Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName,
                                        ticket));

            ActionParams aps = new ActionParams(0);
            string logMsg = "微信登录";
            Nature.BLL.USERLOGManager.InsertUserLog(user_id, DateTime.Now,
                     Request.UserHostAddress, UserLogAction.User_Login, logMsg);

            //登录成功页面跳转

            Response.Redirect("~/Mobile/login.html");

        }

        sr.Close();
        respStream.Close();
        sr1.Close();
        respStream1.Close();

    }
    #endregion
    #region 检查微信用户是否已绑定并登陆
    /// <summary>
    /// Re-logs the weixin user from the session nickname with the fixed password and returns its
    /// name. A null CheckLogin result throws on curUser.Name; the catch logs that and writes
    /// success false. Without the session value nothing is written.
    /// </summary>
    private void CheckWeixin()
    {
        try
        {
            if (Session["Usernikename"] != null)
            {

                string unionName = Session["Usernikename"].ToString();
                USERINFO curUser = LoginChecker.GetInstance().CheckLogin(unionName, "12345");//账户密码登陆
                Response.Write("{\"success\":\"true\",\"nickname\":\"" + curUser.Name + "\"}");
            }
        }

        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "_User.aspx>CheckWeixin", ex.Message + ex.StackTrace);
            Response.Write("{ success:false }");

        }
    }
    #endregion

    #region 注册
    /// <summary>
    /// Creates an unlocked user from name and pwd with role -1, without the branch prefix that
    /// RegUserSave adds. Request[...] looks in the query string, form, cookies and server
    /// variables. An existing name gets success false, and an AddUser result of 0 or less writes
    /// nothing.
    /// </summary>
    private void PhoneRegister()
    {
        string name = Request["name"];
        string pass = Request["pwd"];

        USERINFO us = new USERINFO();
        us.Name = name;
        us.Password = pass;
        us.Locked = false;
        int existingUserID = Nature.BLL.USERManager.GetUserID(name);

        if (existingUserID > 0)

        {
            Response.Write("{success:false,msg:\"用户已经注册过！\"}");
        }
        else
        {
            int uid = Nature.BLL.USERManager.AddUser(us);
            if (uid > 0)
            {

                Nature.BLL.USERROLEManager.AddUserRole(uid, -1);
                Response.Write(JsonUtil.JSONTRUE);
            }

        }
    }
    #endregion
    #region 发送验证码防刷新
    /// <summary>
    /// Allows one code request per session every 60 seconds and writes the refusal JSON itself, so
    /// callers only return. The timestamp changes only on accepted requests. With the last accepted
    /// send at 10:00:00, a request at 10:00:45 is refused and the next is allowed from 10:01:00.
    /// </summary>
    private bool Check_LEGAL_SendVerifyCode_SPAN()
    {
        bool isLegal = true;
        if (Session["SendVerifyCode_Time"] != null)
        {
            DateTime lastTime = Convert.ToDateTime(Session["SendVerifyCode_Time"]);

            if ((DateTime.Now - lastTime).TotalSeconds < 60)
            {
                JsonObject refusedJson = new JsonObject();
                refusedJson.setAttribute("success", false);
                refusedJson.setAttribute("msg", "非法请求！");
                Response.Write(refusedJson.ToString());
                isLegal = false;
            }

        }
        if (isLegal)
        {
            Session["SendVerifyCode_Time"] = DateTime.Now;
        }

        return isLegal;
    }
    #endregion


    #region 注册短信请求
    /// <summary>
    /// Sends a registration code to the posted phone number after the 60-second check. The code
    /// goes into the session for RegisterCheck and into the cache keyed by phone number plus
    /// "_CheckCode". The reply never contains the code itself.
    /// </summary>
    private void SendMessage()
    {
        Logger.Log(Logger.LEVEL.ERROR, "_User.aspx>SendMessage", "用户请求验证码," + Request.UserAgent);

        if (!Check_LEGAL_SendVerifyCode_SPAN())
        {
            Logger.Log(Logger.LEVEL.ERROR, "Password.aspx", "非法请求登录时的手机验证码，间隔小于60秒！FORM:" + Request.Form.ToString());

            return;
        }

        string name = Request["phone"].ToString();

        // A fresh code replaces any earlier one in both the session and the cache.
        string checkCode = RandomNumber().ToString();

        Session["CheckCode"] = checkCode;
        CacheHelper.SetCache(name + "_CheckCode", checkCode);
        #region 发送 验证码
        bool sendOK = SMSMessager.SendCheckCode(name, checkCode);

        JsonObject jobj = new JsonObject();
        if (sendOK)
        {
            jobj.setAttribute("success", true);
            jobj.setAttribute("checkCode", "......");
            jobj.setAttribute("msg", "已发送");
        }
        else
        {
            jobj.setAttribute("success", false);
            jobj.setAttribute("checkCode", "");

        }

        Response.Write(jobj.ToString());
        #endregion

    }

    #endregion


    #region 忘记密码发送验证码
    /// <summary>
    /// Sends a password-reset code to the mobile number stored for the named user, not to a number
    /// supplied by the client. The cache key uses the user name, and Session["username_checkcode"]
    /// records which user asked for the code. An unknown name gets success false.
    /// </summary>
    private void sendPhoneCode()
    {
        //手机 验证码

        string name = Request["name"].ToString();
        USERINFO phoneUser = Nature.BLL.USERManager.GetUserByName(name);
        if (phoneUser == null)
        {
            JsonObject jerr = new JsonObject();
            jerr.setAttribute("success", false);
            jerr.setAttribute("checkCode", "");
            Response.Write(jerr.ToString());
            return;
        }
        string mobile = phoneUser.Mobile;
        string checkCode = RandomNumber().ToString();
        Session["CheckCode"] = checkCode;
        CacheHelper.SetCache(name + "_CheckCode", checkCode);
        Session["username_checkcode"] = name;

        bool sendOK = SMSMessager.SendCheckCode(mobile, checkCode);

        JsonObject jobj = new JsonObject();
        if (sendOK)
        {
            jobj.setAttribute("success", true);
            jobj.setAttribute("checkCode", "......");
        }
        else
        {
            jobj.setAttribute("success", false);
            jobj.setAttribute("checkCode", "");

        }

        Response.Write(jobj.ToString());
    }
    #endregion
}
