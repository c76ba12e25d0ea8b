/*
 * Decides whether the current web request belongs to a logged-in user, and checks user name and
 * password logins, for two deployments that share one abstract contract. Each subclass first looks
 * for a single sign-on hand-off on requests to Default.aspx, and otherwise falls back to a user ID
 * held in session. A successful hand-off writes the user ID into two session keys, adds a login
 * log entry and updates the last-contacted time. DORSATOLogin also marks hand-off users for key
 * login, which its password path then refuses. TORNELIOLogin checks passwords against an LDAP
 * directory before falling back to the shared LoginChecker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Text;
using BLL = Nature.BLL;
using Common = Nature.Common;
using Model = Nature.Model;

/// <summary>
///AbstractLoginChecker 的摘要说明
/// </summary>
public abstract class AbstractLoginChecker
{
    /// <summary>
    /// 检查是否已经登录
    /// true表示已登录
    /// false表示未登录
    /// </summary>
    /// <returns></returns>
    public abstract bool CheckLoginState();
    /// <summary>
    /// 检查用户名和密码的正确性
    /// null表示不正确，返回登录的用户对象表示正确
    /// </summary>
    /// <param name="userName"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public abstract Model.USERINFO CheckLogin(string userName, string password);
    /// <summary>
    /// 退出系统
    /// true表示退出成功
    /// false表示退出失败
    /// </summary>
    /// <returns></returns>
    public abstract bool Logout();
}

/// <summary>
/// Hand-off variant: a request carrying fixed FromPage and SafeCode values logs in the user named
/// by UserCode, found by user name first and by user code second.
/// </summary>
public class DORSATOLogin : AbstractLoginChecker
{
    public DORSATOLogin()
    {

    }
    public override bool CheckLoginState()
    {
        try
        {
            string url = System.Web.HttpContext.Current.Request.Url.ToString();
            // This match is case-sensitive here, while the other subclass lowercases the URL
            // first. Parameters are read only on Default.aspx requests.
            if (url.Contains("Default.aspx"))
            {
                string fromPage = HttpContext.Current.Request["FromPage"];
                string safeCode = HttpContext.Current.Request["SafeCode"];
                string userCode = HttpContext.Current.Request["UserCode"];
                Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.DEBUG, "登录接口测试", System.Web.HttpContext.Current.Request.Url.AbsolutePath);
                Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.DEBUG, "登录接口测试", string.Join(",", System.Web.HttpContext.Current.Request.Form.AllKeys));
                // Both values must match the literals exactly. Otherwise, or when no user is
                // found, control falls through to the ordinary session check below.
                if ("dorsato".Equals(fromPage) && "SAFE_CODE_PLACEHOLDER".Equals(safeCode))
                {
                    Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.DEBUG, "登录接口测试", userCode);
                    if (!string.IsNullOrEmpty(userCode))
                    {
                        // Drops the first two characters, so "ab1234" becomes "1234". A
                        // one-character code makes Substring throw, and the catch below then
                        // returns false.
                        userCode = userCode.Substring(2);//截取前两位。
                    }
                    Model.USERINFO user = Nature.BLL.USERManager.GetUserByName(userCode);//检查用户名
                    if (user != null)
                    {
                        int userID = user.UserID;
                        // Writes the literal "LoginUserID" key and the Practice key, while the
                        // later checks read SessionList.LoginUserID.
                        System.Web.HttpContext.Current.Session["LoginUserID"] = userID;
                        System.Web.HttpContext.Current.Session[SessionList.Practice_LoginUserID] = userID;
                        Nature.BLL.USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current.Request.UserHostAddress, Nature.BLL.UserLogAction.User_Login, "外部系统Key登录");
                        Nature.BLL.USERManager.ModifyLastContacted(userID);
                        //为用户启用key登录
                        string sqlStr = "select value from userdetails ud inner join userdetailfields f on ud.fieldid=f.fieldid and f.name='启用Key登录' where ud.userid=" + userID;
                        Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
                        object value = helper.ExecuteScalar(sqlStr);
                        // The flag is written only when the user has no stored value, so an
                        // existing "否" is left as it is. Once it is "是", CheckLogin below rejects
                        // password logins for this user.
                        if (value == null || DBNull.Value.Equals(value))
                        {
                            Nature.BLL.UserDetailsManager.SaveUserDetail(userID, "启用Key登录", "是");//把此用户设置为key登录
                        }
                        return true;
                    }
                    else
                    {
                        // Fallback lookup by user code. Users found this way are logged in but do
                        // not get the key-login flag set.
                        user = Nature.BLL.USERManager.GetUserByUserCode(userCode);//检查用户CODE
                        if (user != null)
                        {
                            int userID = user.UserID;
                            System.Web.HttpContext.Current.Session["LoginUserID"] = userID;
                            System.Web.HttpContext.Current.Session[SessionList.Practice_LoginUserID] = userID;
                            Nature.BLL.USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current.Request.UserHostAddress, Nature.BLL.UserLogAction.User_Login, "外部系统Key登录");
                            Nature.BLL.USERManager.ModifyLastContacted(userID);
                            return true;
                        }
                    }

                }
                // Reached when the hand-off parameters are absent or wrong, or no user matched. An
                // existing session still counts as logged in.
                if (System.Web.HttpContext.Current.Session[SessionList.LoginUserID] == null)//不是登录页面的登录请求，要通过session确认是否已经登录
                {
                    string xrequestedWith = System.Web.HttpContext.Current.Request.Headers.Get("X-Requested-With");
                    if (xrequestedWith != null && xrequestedWith.ToLower().Equals("xmlhttprequest"))//异步请求
                    {
                        // AJAX callers get no redirect, so this header lets client script detect
                        // the expired session.
                        System.Web.HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                    }
                    return false;
                }
                return true;
            }
            else
            {
                if (System.Web.HttpContext.Current.Session[SessionList.LoginUserID] == null)//不是登录页面的登录请求，要通过session确认是否已经登录
                {
                    string xrequestedWith = System.Web.HttpContext.Current.Request.Headers.Get("X-Requested-With");
                    if (xrequestedWith != null && xrequestedWith.ToLower().Equals("xmlhttprequest"))//异步请求
                    {
                        System.Web.HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                    }
                    return false;
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            // Every failure, including the Substring case above, is logged and reported as not
            // logged in.
            Nature.Common.Logger.getInstance().WriteLog(Nature.Common.Logger.LEVEL.ERROR, "CheckLoginState", ex.Message + "\n" + ex.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// Delegates the password check to LoginChecker, then blocks users whose "启用Key登录" detail is
    /// "是". For example, a correct password for a user with that value set still returns null,
    /// while a missing row or any other value returns the user.
    /// </summary>
    public override Model.USERINFO CheckLogin(string userName, string password)
    {
        LoginChecker checker = new LoginChecker();
        Model.USERINFO user = checker.CheckLogin(userName, password);
        if (user != null)
        {
            DataTable dt = Nature.BLL.UserDetailsManager.GetUserDetail(user.UserID);
            // Only the first matching row is consulted if several exist.
            DataRow[] drs = dt.Select("Name='启用Key登录'");
            if (drs.Length > 0)
            {
                if (drs[0]["Value"].ToString().Equals("是"))
                {
                    return null;
                }
                else
                {
                    return user;
                }
            }
            else
            {
                return user;
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Logout is shared with the base LoginChecker.
    /// </summary>
    public override bool Logout()
    {
        LoginChecker checker = new LoginChecker();
        return checker.Logout();

    }
}

/// <summary>
/// Hand-off variant that verifies an MD5 signature over userName, a configured key, a timestamp and
/// jsName, and checks passwords against LDAP.
/// </summary>
public class TORNELIOLogin : AbstractLoginChecker
{
    public TORNELIOLogin()
    {

    }
    public override bool CheckLoginState()
    {
        try
        {
            string url = System.Web.HttpContext.Current.Request.Url.ToString();
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.DEBUG, "DEBUG:url", url);
            // Lowercased, so "DEFAULT.ASPX" also triggers the hand-off path.
            if (url.ToLower().Contains("default.aspx"))
            {
                string userName = HttpContext.Current.Request["userName"];
                string verify = HttpContext.Current.Request["verify"];
                string strSysDatetime = HttpContext.Current.Request["strSysDatetime"];
                string jsName = HttpContext.Current.Request["jsName"];
                // A non-empty userName means a hand-off attempt. Without it, only the session
                // decides.
                if (!string.IsNullOrEmpty(userName))
                {
                    // With no "zfssokey" configured, no hand-off can be verified: the response
                    // gets an alert and the method returns false.
                    string key = Nature.BLL.ConfigManager.GetConfig("zfssokey");
                    if (!string.IsNullOrEmpty(key))
                    {
                        string to_verify = MD5Encrypt32(userName, key, strSysDatetime, jsName);
                        // The signature must match exactly, and the match is case-sensitive
                        // against the uppercase hex. A first use of a verify value passes through
                        // MarkVerifyUsed. A repeated value passes only if the session already
                        // holds this same user ID, so a reload by the same user keeps working.
                        if (to_verify.Equals(verify) && (MarkVerifyUsed(verify) || Nature.BLL.USERManager.GetUserID(userName).Equals(System.Web.HttpContext.Current.Session[SessionList.LoginUserID])))
                        {
                            int userID = Nature.BLL.USERManager.GetUserID(userName);
                            // GetUserID yields a non-positive value for an unknown name here,
                            // which fails the login even when the signature is valid.
                            if (userID > 0)
                            {
                                System.Web.HttpContext.Current.Session["LoginUserID"] = userID;
                                System.Web.HttpContext.Current.Session[SessionList.Practice_LoginUserID] = userID;
                                Nature.BLL.USERLOGManager.InsertUserLog(userID, DateTime.Now, System.Web.HttpContext.Current.Request.UserHostAddress, Nature.BLL.UserLogAction.User_Login, "");
                                Nature.BLL.USERManager.ModifyLastContacted(userID);
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // The alert script is written straight into the response before the
                            // false result reaches the caller.
                            System.Web.HttpContext.Current.Response.Write("<script>alert('握手验证失败！')</script>");
                            return false;
                        }
                    }
                    else
                    {
                        string xrequestedWith = System.Web.HttpContext.Current.Request.Headers.Get("X-Requested-With");
                        if (xrequestedWith != null && xrequestedWith.ToLower().Equals("xmlhttprequest"))//异步请求
                        {
                            System.Web.HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                        }
                        System.Web.HttpContext.Current.Response.Write("<script>alert('握手密钥获取失败！')</script>");
                        return false;
                    }
                }//验证码是否为空，为空，判断是否登录过
                else
                {
                    if (System.Web.HttpContext.Current.Session[SessionList.LoginUserID] == null)//不是登录页面的登录请求，要通过session确认是否已经登录
                    {
                        string xrequestedWith = System.Web.HttpContext.Current.Request.Headers.Get("X-Requested-With");
                        if (xrequestedWith != null && xrequestedWith.ToLower().Equals("xmlhttprequest"))//异步请求
                        {
                            System.Web.HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                        }
                        return false;
                    }
                    return true;
                }
            }
            else
            {
                if (System.Web.HttpContext.Current.Session[SessionList.LoginUserID] == null)//不是登录页面的登录请求，要通过session确认是否已经登录
                {
                    string xrequestedWith = System.Web.HttpContext.Current.Request.Headers.Get("X-Requested-With");
                    if (xrequestedWith != null && xrequestedWith.ToLower().Equals("xmlhttprequest"))//异步请求
                    {
                        System.Web.HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                    }
                    return false;
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "CheckLoginState", ex.Message + "\n" + ex.StackTrace);
            return false;
        }

    }

    /// <summary>
    /// LDAP comes first. Any result other than 0, or any exception, falls back to the local
    /// password check in LoginChecker.
    /// </summary>
    public override Model.USERINFO CheckLogin(string userName, string password)
    {

        try
        {

            int result = this.IsAuthenticated(userName, password);
            if (result == 0)
            {
                // LDAP success with no local account of that name returns null, so the login still
                // fails.
                Model.USERINFO user = BLL.USERManager.GetUserByName(userName);
                Common.Logger.Log(Common.Logger.LEVEL.INFO, "CheckLogin", "用户" + userName + "ldap方式登录成功！");
                return user;
            }
            else
            {
                LoginChecker checker = new LoginChecker();
                return checker.CheckLogin(userName, password);
            }

        }
        catch (Exception ex)
        {
            Common.Logger.Log(Common.Logger.LEVEL.INFO, "CheckLogin", ex.Message + ex.StackTrace);
            LoginChecker checker = new LoginChecker();
            return checker.CheckLogin(userName, password);
        }

    }

    /// <summary>
    /// Returns 0 when the user binds successfully and 2 when that bind fails or entries were found
    /// but none could be tried. It returns 3 when the admin bind or the search throws, and 1 when
    /// no entry matched.
    /// </summary>
    public int IsAuthenticated(string strUserName, string strPwd)
    {
        string adminUser = "cn=Manager,dc=portal, dc=school,dc=example";//@通用
        string adminPassWord = "LDAP_ADMIN_PASSWORD_PLACEHOLDER";//@通用
        string serverLdap = Nature.BLL.ConfigManager.GetConfig("server_ldap");//获取服务器ip
        if (string.IsNullOrEmpty(serverLdap))
        {
            // Used only when the "server_ldap" config is empty.
            serverLdap = "203.0.113.10";
        }
        string ldapString = "LDAP://" + serverLdap + ":389/dc=portal,dc=school,dc=example";//@通用
        Common.Logger.Log(Common.Logger.LEVEL.DEBUG, "ldap_url:", ldapString);
        System.DirectoryServices.DirectoryEntry entry = new System.DirectoryServices.DirectoryEntry(ldapString,
            adminUser, adminPassWord, System.DirectoryServices.AuthenticationTypes.None);
        try
        {
            // Reading NativeObject forces the admin bind, so bad admin credentials or an
            // unreachable server throw here and give 3.
            object nativeObj = entry.NativeObject;
            System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(entry);
            // The name is escaped first, so characters such as '*' or ')' cannot widen or change
            // the sn filter.
            searcher.Filter = "(sn=" + EscapeLdapFilterValue(strUserName) + ")";
            searcher.PropertiesToLoad.Add("ou");
            searcher.PropertiesToLoad.Add("sn");
            System.DirectoryServices.SearchResultCollection sResult = searcher.FindAll();

            foreach (System.DirectoryServices.SearchResult rt in sResult)
            {
                if (rt != null)
                {
                    string userDn = rt.Path;
                    int i = userDn.LastIndexOf("/");
                    if (i > 0)
                    {
                        userDn = userDn.Substring(i + 1, userDn.Length - i - 1);
                        // Binds as the found user with the given password. Only the first result
                        // whose path has a '/' is tried, since both outcomes return.
                        entry = new System.DirectoryServices.DirectoryEntry(rt.Path, userDn, strPwd,
                        System.DirectoryServices.AuthenticationTypes.None);
                        try
                        {
                            object o1 = entry.NativeObject;
                            Common.Logger.Log(Common.Logger.LEVEL.DEBUG, "TORNELIOLogin.IsAuthenticated:0", strUserName + "验证成功！");
                            return 0;
                        }
                        catch (Exception e1)
                        {
                            Common.Logger.Log(Common.Logger.LEVEL.ERROR, "TORNELIOLogin.IsAuthenticated:2",
                                strUserName + "验证失败！" + e1.Message + e1.StackTrace);
                            return 2;
                        }
                    }
                }
            }
            // Entries were found, but none were null-free with a '/' in their path, so the user
            // could not be tried.
            if (sResult.Count > 0)
            {
                Common.Logger.Log(Common.Logger.LEVEL.INFO, "TORNELIOLogin.IsAuthenticated:2", strUserName + "验证失败！用户名密码错误！");
                return 2;
            }
        }
        catch (Exception ex)
        {
            Common.Logger.Log(Common.Logger.LEVEL.DEBUG, "TORNELIOLogin.IsAuthenticated:3", strUserName + "验证失败！" + ex.Message + ex.StackTrace);
            return 3;
        }
        // Reached only when the search found no entries.
        return 1;
    }

    /// <summary>
    /// Shared by all requests in the process for its whole life, and never cleared, so each
    /// accepted verify value is remembered until restart.
    /// </summary>
    private static readonly HashSet<string> usedVerifies = new HashSet<string>();

    /// <summary>
    /// HashSet.Add returns false for a value already seen. The lock is needed because requests run
    /// concurrently on the shared set.
    /// </summary>
    private static bool MarkVerifyUsed(string verify)
    {
        lock (usedVerifies)
        {
            return usedVerifies.Add(verify);
        }
    }

    /// <summary>
    /// Hex-escapes the filter metacharacters, so "a*b" becomes "a\2ab". A null name becomes empty,
    /// giving the filter "(sn=)".
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        StringBuilder sb = new StringBuilder();
        foreach (char ch in value)
        {
            switch (ch)
            {
                case '\\': sb.Append("\\5c"); break;
                case '*': sb.Append("\\2a"); break;
                case '(': sb.Append("\\28"); break;
                case ')': sb.Append("\\29"); break;
                case '\0': sb.Append("\\00"); break;
                default: sb.Append(ch); break;
            }
        }
        return sb.ToString();
    }

    public override bool Logout()
    {
        LoginChecker checker = new LoginChecker();
        return checker.Logout();
    }

    /// <summary>
    /// The signature covers the four values concatenated with no separators, in this order, encoded
    /// as UTF-8.
    /// </summary>
    public static String MD5Encrypt32(String userName, String strKey, String strSysDatetime, String jsName)
    {
        String source = userName + strKey + strSysDatetime + jsName;
        String hash = "";
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] hashBytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(source));
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 becomes 32
            // characters.
            hash = hash + hashBytes[i].ToString("X2");
        }
        return hash;
    }
}
