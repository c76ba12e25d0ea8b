/*
 * Works out which user the current request belongs to and keeps that login alive. GetInstance
 * reads a checker type name from the LoginChecker app setting once and caches the result.
 * CheckLoginState and the static helpers read the session. GetUserID falls back to an oauth JWT
 * from the request and writes the session user IDs back when the token is accepted. KeepLogin
 * builds on GetUserID: it compares the client's token with the per-user token held in the
 * application-wide tokenOnline hashtable, then refreshes the token, reports a timeout, flags a
 * login from another device, or registers the token. Session key names come from SessionList.
 */
using System;
using System.Web;
using Nature.BLL;
using Nature.Model;
using System.Data;
using Nature.Common;
using Nature.Common.Json;
using Nature.Token;
using System.Collections.Generic;
using System.Collections;

public class LoginChecker : AbstractLoginChecker
{
    /// <summary>
    /// Checker shared by all requests. It is set by the first GetInstance call and returned
    /// unchanged afterwards.
    /// </summary>
    private static AbstractLoginChecker _instance = null;

    /// <summary>
    /// 根据配置获取登录验证器
    /// </summary>
    /// <returns></returns>
    public static AbstractLoginChecker GetInstance()
    {
        if (_instance == null)
        {
            try             
            {
                // The setting holds a type name that Type.GetType must resolve. A missing or empty
                // setting falls back to this class itself.
                string checkerName = System.Configuration.ConfigurationManager.AppSettings["LoginChecker"];
                if (!string.IsNullOrEmpty(checkerName))             
                {
                    // If the name cannot be resolved, Type.GetType returns null and CreateInstance
                    // throws. That exception lands in the catch below, which falls back to
                    // LoginChecker.
                    _instance = (AbstractLoginChecker)Activator.CreateInstance(Type.GetType(checkerName));
                    Logger.Log(Logger.LEVEL.INFO, "DEBUG:checkerName", checkerName);
                }             
                else             
                {
                    _instance =new LoginChecker();
                }
                
            }
            catch (Exception exp)            {
                // Any failure, including an invalid cast when the type is not an
                // AbstractLoginChecker, is logged and replaced by the default checker. No branch
                // leaves _instance null.
                Logger.Log(Logger.LEVEL.INFO, "LoginChecker", exp.Message + "\n" + exp.StackTrace);
                _instance = new LoginChecker();            }
        }

        return _instance;
    }

    /// <summary>
    /// 判断是否登录，如果没有登录，则返回到登录页面。
    /// </summary>
    /// <returns></returns>
    public override bool CheckLoginState()
    {
        try
        {
            // GetUserID already covers both session keys and the oauth token fallback, so a
            // positive ID means logged in. The session test below runs only when that fails.
            if (GetUserID() > 0)
                return true;

            // Only presence is tested. A stored value that GetUserID did not return as positive,
            // such as the negated ID that KeepLogin writes, still makes this method return true.
            if (HttpContext.Current.Session["LoginUserID"] == null)
            {
                string request_ajax = HttpContext.Current.Request.Headers.Get("X-Requested-With");
                // Only requests sent with X-Requested-With set to XMLHttpRequest (compared
                // case-insensitively) get the sessionstatus timeout header. Other requests simply
                // receive false.
                if (request_ajax != null && request_ajax.ToLower().Equals("xmlhttprequest")) 
                {
                    HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                }
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Errors are reported both as an Error header and as text written into the response
            // body, and the caller is treated as not logged in.
            HttpContext.Current.Response.AddHeader("Error", "exception");
            HttpContext.Current.Response.Write("错误信息：" + ex.Message);
            return false;
        }
    }

    public override USERINFO CheckLogin(string userName, string password)
    {
        // Password checking is handed straight to USERManager.
        return USERManager.CheckLoginPassword(userName, password);
    }

    /// <summary>
    /// Returns the current user's ID, or 0 when none can be established. The sources are tried in
    /// order: the LoginUserID session key, then Practice_LoginUserID, then an oauth JWT from the
    /// request. The token must verify, name an existing unlocked user, and have been issued no
    /// earlier than that user's Lastupdated time.
    /// </summary>
    public static int GetUserID()
    {
        int uid = 0;
        String oauthStr = String.Empty;
        try
        {
            // If LoginUserID holds a nonzero negative value, uid takes that value. The token block
            // below is then skipped because uid is not 0, and the negative value is returned.
            if (HttpContext.Current.Session[SessionList.LoginUserID] != null && Convert.ToInt32(HttpContext.Current.Session[SessionList.LoginUserID])!=0)
            {
                uid = Convert.ToInt32(HttpContext.Current.Session[SessionList.LoginUserID]);
            }
            //非自动登录时，2007.06.21
            else if (HttpContext.Current.Session[SessionList.Practice_LoginUserID] != null && Convert.ToInt32(HttpContext.Current.Session[SessionList.Practice_LoginUserID]) != 0)
            {
                uid = Convert.ToInt32(HttpContext.Current.Session[SessionList.Practice_LoginUserID]);
            }

            //session丢失后的验证动作，使用token 取得UserID ,，2008.02.16
            if (uid > 0)
            {
                return uid;
            }
            else if (HttpContext.Current != null)
            {
                oauthStr = HttpContext.Current.Request["oauth"];
                Logger.Log(Logger.LEVEL.TRACE, "oauthToken调试", "[" + (String.IsNullOrEmpty(oauthStr) ? "" : "***") + "]");
                // A '+' in a token sent unencoded in a URL or form arrives as a space. Spaces are
                // turned back into '+' before verification.
                if (!String.IsNullOrEmpty(oauthStr) && oauthStr.Contains(" "))
                {
                    oauthStr = oauthStr.Replace(' ', '+');
                    Logger.Log(Logger.LEVEL.TRACE, "oauthToken调试", "处理空格");
                }
            }
        }
        catch (Exception ex)
        {
            // An exception in the session lookup is only logged. The token step below still runs
            // with whatever oauthStr had been read by then.
            Logger.Log(Logger.LEVEL.INFO, "LoginChecker.GetUserID", "恢复登录状态时异常！" + ex.Message + ex.StackTrace);
        }

        //获取oauth 参数 
        if (uid == 0 && !String.IsNullOrEmpty(oauthStr))
        {
            //解码token
            JWTToken token = new JWTToken();
            // The token must pass TokenValidVerify before its userID and iat claims are read.
            bool bl = token.TokenValidVerify(oauthStr);
            if (bl == true)
            {
                JsonObject jsonData = JWTToken.ReadToken(oauthStr);
                uid = Convert.ToInt32(jsonData.getAttribute("userID"));
                // iat is compared with the user's Lastupdated. For example, a token issued at
                // 10:00 for a user updated at 10:05 is rejected and uid becomes 0; a user last
                // updated at 09:50 is accepted.
                DateTime tokenDT = Convert.ToDateTime(jsonData.getAttribute("iat"));
                USERINFO uinfo = CacheManager.GetCache_UserInfo(uid);
                if (uinfo != null)
                {
                    if (uinfo.Locked == false)
                    {
                        if (uinfo.Lastupdated > tokenDT)
                        {
                            Logger.Log(Logger.LEVEL.INFO, "LoginChecker.GetUserID", "用户信息变更，token过期！UserID:" + uid);
                            uid = 0;
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.DEBUG, "LoginChecker.GetUserID", "从token中恢复登录状态！UserID:" + uid + ",FORM:" + HttpContext.Current.Request.Form.ToString());
                            // An accepted token writes both session keys and stores the token
                            // itself. Later requests in this session then succeed from the session
                            // without verifying the token again.
                            HttpContext.Current.Session[SessionList.LoginUserID] = uid;
                            //非自动登录时，2007.06.21
                            HttpContext.Current.Session[SessionList.Practice_LoginUserID] = uid;
                            //记录当前的oauthtoken
                            HttpContext.Current.Session["oauth"] = oauthStr;
                        }
                    }
                    else
                    {
                        Logger.Log(Logger.LEVEL.INFO, "LoginChecker.GetUserID", "用户已锁定！UserID" + uid);
                        uid = 0;
                    }
                }
                else
                {
                    Logger.Log(Logger.LEVEL.INFO, "LoginChecker.GetUserID", "用户不存在,已删除！UserID:" + uid);
                    uid = 0;
                }
            }
            else
            {
                Logger.Log(Logger.LEVEL.INFO, "LoginCheck.GetUserID", "无效token" + oauthStr);
                uid = 0;
            
            }
        }

        // Every rejection path above also leaves 0 here. CheckLoginState and KeepLogin treat only
        // positive values as logged in.
        return uid;
    }

    public override bool Logout()
    {
        return true;
    }
    /// <summary>
    /// Prefers the BranchGroupID session value. Otherwise it takes the group from the cached user
    /// record for the ID that GetUserID returns.
    /// </summary>
    public static int GetBranchGroupID()
    {
        int BrGroupID = 0;

        if (HttpContext.Current.Session["BranchGroupID"] != null)
        {
            //取得session 当前有效内容 2008.10.11
            BrGroupID = Convert.ToInt32(HttpContext.Current.Session["BranchGroupID"]);
        }
        else
        {
            int uid = GetUserID();

            USERINFO uInfo = CacheManager.GetCache_UserInfo(uid);

            BrGroupID = uInfo.BranchGroupID;
        }
        return BrGroupID;
    }

    /// <summary>
    /// The table of manageable objects is loaded once per session for the current user and reused
    /// on later calls. Changes to the user's rights during the session are not picked up.
    /// </summary>
    public static DataTable GetAdminObjects()
    {
        if (HttpContext.Current.Session["Admin_Objects"] == null)
        {
            DataTable adminObjects = AdminObjectsManager.GetAdminObjects(GetUserID());
            //将可管理对象Table存入SESSION
            HttpContext.Current.Session["Admin_Objects"] = adminObjects;
            return adminObjects;

        }
        else
        {
            return HttpContext.Current.Session["Admin_Objects"] as DataTable;
        }
    }

    /// <summary>
    /// Null-tolerant ToString, used for JSON attributes that may be absent.
    /// </summary>
    private static string GetString(object value)
    {
        if (value == null)
        {
            return string.Empty;
        }            
        else 
        {
            return value.ToString();
        }
    }
    /// <summary>
    /// Heartbeat check that returns a JsonObject with success, and optionally msg and newoauth. It
    /// needs a positive GetUserID. It then checks for an unread notice from another device, and
    /// finally compares the posted oauth with the token stored for this user in tokenOnline.
    /// </summary>
    public static JsonObject KeepLogin(HttpRequest Request)
    {
        int uId = LoginChecker.GetUserID();
        if (uId > 0) //已确认登录状态
        {
            JsonObject ret = new JsonObject();
            ret.setAttribute("success", true);
            // The token is read from the form only, while GetUserID also accepts other request
            // sources. Its iat and name claims drive the refresh timing below.
            string oauth = Request.Form["oauth"];

            Nature.Common.Json.JsonObject serverT = Nature.Token.JWTToken.ReadToken(oauth);

            string deviceid = Request.Form["deviceid"];

            DataTable unReadMessages = MessageManager.GetAllUnReadMessages();

            //处理当前用户未读异地登录提示信息
            DataRow[] drs = unReadMessages.Select("ToUserID=" + uId + " and type=-2 and isnull(Recieved,0)=0");
            if (drs.Length > 0)
            {
                int msgID = Convert.ToInt32(drs[0]["messageID"]);                
                string strMsgJson = drs[0]["message"].ToString();

                JsonObject jTmp = JsonTextParser.ParseText(strMsgJson) as JsonObject;
                string strMessage = GetString( jTmp.getAttribute("msg"));
                string strDeviceID = GetString( jTmp.getAttribute("deviceid"));

                // If the posted deviceid differs from the notice's deviceid, this client gets
                // success false and the notice text. The message is then marked read, both in the
                // table and through SetRead, and processing stops.
                if (!deviceid.Equals(strDeviceID))
                {
                    ret.setAttribute("success", false);
                    ret.setAttribute("msg", strMessage);
                    drs[0]["Recieved"] = 1;
                    MessageManager.SetRead(msgID.ToString());

                    return ret;
                }
            }

            //在server 端保存tokens
            Hashtable tokens = HttpContext.Current.Application["tokenOnline"] as Hashtable;

            // Consulted only in the other-device branch, where a true value enforces single login
            // even for users whose roles would otherwise skip it.
            bool isSingleLogin = ConfigManager.GetBoolean(ConfigManager.IsSystemSingleLogin, false);

            // Three cases follow: a different token is stored for this user, the same token is
            // stored, or no token is stored yet.
            if (tokens != null && tokens.Contains(uId))
            {
                string string_token = tokens[uId] as string;
                // The stored token differs from the posted one. The stored token's device claim
                // decides between the same device holding a newer token and a different device.
                if (!oauth.Equals(string_token))
                {
                    JsonObject server_token = Nature.Token.JWTToken.ReadToken(string_token);

                    string msg = string.Empty;

                    System.Object obj_device = server_token.getAttribute("device");
                    string s_device = (obj_device == null) ? string.Empty : obj_device.ToString();//
                    //返回用户已登录标志，调用时提示，并引导用户重新登录

                    if (string.IsNullOrEmpty(s_device) || s_device.Equals(deviceid))
                    {
                        // Age is measured from the client token's iat. Over 20 minutes, only msg
                        // is set and success stays true. Otherwise a new token is issued and
                        // stored. For example, an age of 25 minutes yields the timeout msg, while
                        // 12 minutes yields newoauth.
                        DateTime dt_create = Convert.ToDateTime(serverT.getAttribute("iat"));
                        TimeSpan ts_timeout = DateTime.Now - dt_create;

                        string new_oauth = string.Empty;

                        //20分钟，无条件异地登录，需要重新验证。
                        if (ts_timeout.TotalMinutes > 20)    
                        {
                            msg = "登录状态超时";
                            ret.setAttribute("success", true);

                            Logger.Log(Logger.LEVEL.DEBUG, "settings.ashx>KeepLogin", "登录时间超过20分钟，登录超时,调试：client_token" + serverT.ToString() );
                            
                        }
                        else
                        {
                            ret.setAttribute("success", true);
                            JWTToken jwt_Token = new JWTToken();
                            new_oauth = jwt_Token.CreateToken(uId, serverT.getAttribute("name").ToString(), deviceid);//调用静态

                            // Application.Lock serialises writes to the shared hashtable across
                            // requests, and the finally block releases the lock even if the write
                            // throws.
                            HttpContext.Current.Application.Lock();
                            try
                            {
                                tokens[uId] = new_oauth;    //更新Token信息
                            }
                            finally
                            {
                                HttpContext.Current.Application.UnLock();
                            }

                            Logger.Log(Logger.LEVEL.DEBUG, "settings.ashx>KeepLogin", "登录时间15-20分钟之间，延续token有效时间。");

                            //添加newToken ，刷新token.
                            ret.setAttribute("newoauth", new_oauth); //覆盖原oauth
                        }
                    }
                    else
                    {
                        // A user holding any role ID of 0 or more skips single-login enforcement
                        // unless IsSystemSingleLogin is true. A user with no roles, or only
                        // negative role IDs, is always checked.
                        bool blIgnoreSingleLogin = false;

                        List<int> roleIds = USERROLEManager.GetRoles(uId);
                        foreach (int rid in roleIds)
                        {
                            if (rid >= 0)
                            {
                                blIgnoreSingleLogin = true;
                                break;
                            }
                        }

                        if (!blIgnoreSingleLogin || isSingleLogin)
                        {
                            try                            //2010.12.09 增加异常处理
                            {
                                //取得用户当前登录日志

                                USERLOG userLog = USERLOGManager.GetUserLoginLog(uId);

                                string tmp_time = string.Empty;

                                string tmp_msg = string.Empty;

                                if (userLog != null)
                                {
                                    // Description is split on ':'. The second piece, minus its
                                    // last five characters, becomes a time string, and the third
                                    // and fourth pieces are joined into the message. A description
                                    // with fewer than four pieces throws and is handled by the
                                    // catch below.
                                    if (userLog.Description.Contains(":"))
                                    {
                                        string[] logDesc = userLog.Description.Split(':');
                                        tmp_time = logDesc[1];
                                        tmp_time = tmp_time.Substring(0, tmp_time.Length - 5);

                                        tmp_msg = logDesc[2] + logDesc[3];
                                    }
                                }

                                msg = "您的账号在其他设备上登录！\n" + tmp_msg + "，位置：" + userLog.Ip;

                                // Storing the negated ID means GetUserID returns a non-positive
                                // value for this session from now on. KeepLogin then fails on
                                // later calls.
                                HttpContext.Current.Session[SessionList.LoginUserID] = (-1 * uId);

                                Logger.Log(Logger.LEVEL.DEBUG, "调试", "认定为异地登录msg:" + msg + ",new_device:" + deviceid + ",old_device:" + s_device);

                                ret.setAttribute("success", false);
                            }
                            catch (Exception exp)
                            {
                                HttpContext.Current.Session[SessionList.LoginUserID] = (-1 * uId);
                                Logger.Log(Logger.LEVEL.INFO, "调试", "异地登陆认定,异常...." + exp.Message + exp.StackTrace);
                                msg = "异常，" + exp.Message;

                                ret.setAttribute("success", false);
                            }
                        }
                    }

                    // msg stays empty on the same-device refresh path and when enforcement is
                    // skipped. In both of those cases success remains true.
                    ret.setAttribute("msg", msg);
                }
                else
                {
                    ret.setAttribute("success", true);

                    DateTime dt_create = Convert.ToDateTime(serverT.getAttribute("iat"));
                    TimeSpan ts_timeout = DateTime.Now - dt_create;

                    string new_oauth = string.Empty;
                    // The same token is stored. success is true, and a new token is issued only
                    // once the client token is older than 15 minutes: an age of 16 minutes adds
                    // newoauth, 10 minutes adds nothing.
                    if (ts_timeout.TotalMinutes > 15)    //15分钟，更新Token
                    {
                        JWTToken jwt_Token = new JWTToken();
                        new_oauth = jwt_Token.CreateToken(uId, serverT.getAttribute("name").ToString(), deviceid);//调用静态

                        HttpContext.Current.Application.Lock();
                        try
                        {
                            tokens[uId] = new_oauth;    //更新Token信息
                        }
                        finally
                        {
                            HttpContext.Current.Application.UnLock();
                        }
                        //添加newToken ，刷新token.
                        ret.setAttribute("newoauth", new_oauth);

                        Logger.Log(Logger.LEVEL.DEBUG, "LoginChecker.KeepLogin", "调试，更新token");
                    }

                
                }
            }
            else
            {
                // No token is stored yet. The hashtable is re-read under the lock and created if
                // missing, so concurrent first requests share one table. Then the posted token is
                // recorded and the session user ID is written back.
                HttpContext.Current.Application.Lock();
                try
                {
                    tokens = HttpContext.Current.Application["tokenOnline"] as Hashtable;
                    if (tokens == null)
                    {
                        tokens = new Hashtable();
                        HttpContext.Current.Application["tokenOnline"] = tokens;
                    }
                    tokens[uId] = oauth;
                }
                finally
                {
                    HttpContext.Current.Application.UnLock();
                }

                //恢复登录状态
                HttpContext.Current.Session[SessionList.LoginUserID] = uId;
                Logger.Log(Logger.LEVEL.DEBUG, "setting.ashx>KeepLogin", "恢复登录状态！添加token列表。");
            }

            // Debug setting that forces success to true after every path, including the
            // other-device case. msg is still returned.
            bool blIgnoreSingle = ConfigManager.GetBoolean("Debug_SingleLogin_AlwaysOnline", false);

            if (blIgnoreSingle == true)
            {
                ret.setAttribute("success", true); ;
            }

            return ret;
        }
        else
        {
            // No user could be identified. The result is success false with a fixed message, and
            // the posted form is logged.
            Logger.Log(Logger.LEVEL.INFO, "LoginChecker.KeepLogin", "未能获得UserID，退出登录状态。FORM:"+Request.Form.ToString());
            JsonObject ret = new JsonObject();
            ret.setAttribute("success", false);
            ret.setAttribute("msg","当前登录状态异常！");
            return ret;
        }
    }
}
