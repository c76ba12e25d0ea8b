/*
 * Login checker that rebuilds a missing session from the Windows identity IIS reports, and hands
 * explicit login and logout to a new LoginChecker on each call. CheckLoginState is the only method
 * with its own logic. A LoginUserID entry already in the session counts as logged in. Otherwise
 * the AUTH_USER account is looked up and, if it exists and is not locked, its ID is written into
 * the session.
 */
using System;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using System.Web;

/// <summary>
/// CALMEVOLogin 的摘要说明
/// </summary>
public class CALMEVOLogin : AbstractLoginChecker
{
    public CALMEVOLogin()
        : base()
    {

    }



    /// <summary>
    /// 检查会话是否过期
    /// </summary>
    /// <returns></returns>
    public override bool CheckLoginState()
    {
        //Session缺失时会话自动恢复
        if (HttpContext.Current.Session["LoginUserID"] == null)
        {
            //检测IIS上Windows身份认证模块获取的用户名 
            String user = HttpContext.Current.Request.ServerVariables["AUTH_USER"];
            // The raw identity, auth type and user agent are logged before any lookup, so they
            // appear even when the automatic login then fails.
            Logger.getInstance().WriteLog(Logger.LEVEL.SYS, "CheckLoginState", "AUTH_USER:" + user);
            Logger.getInstance().WriteLog(Logger.LEVEL.SYS, "CheckLoginState", "AUTH:" + HttpContext.Current.Request.ServerVariables["AUTH_TYPE"]);
            Logger.getInstance().WriteLog(Logger.LEVEL.SYS, "CheckLoginState", "AUTH:" + HttpContext.Current.Request.ServerVariables["HTTP_USER_AGENT"]);
            if (!String.IsNullOrEmpty(user))
            {
                string[] values = user.Split('\\');
                string account = string.Empty;
                if (values.Length == 2)
                {
                    account = values[1];
                }
                else
                {
                    account = values[0];
                }
                int UserID = USERManager.GetUserID(account);
                // A non-positive ID means no matching account, and a locked account is refused
                // too; both cases fall through to the timeout handling below and return false.
                if (UserID > 0)
                {
                    USERINFO userInfo = USERManager.GetUserById(UserID);
                    if (!userInfo.Locked)
                    {
                        USERManager.ModifyLastContacted(UserID);
                        USERLOGManager.InsertUserLog(UserID, DateTime.Now, HttpContext.Current.Request.UserHostAddress, UserLogAction.User_Login, "用户自动登陆");
                        // Both session keys get the same ID, so later checks against either key
                        // see the restored login.
                        HttpContext.Current.Session["LoginUserID"] = userInfo.UserID;
                        HttpContext.Current.Session[SessionList.Practice_LoginUserID] = userInfo.UserID;
                        return true;
                    }
                }
            }

            // Only AJAX requests get the sessionstatus: timeout response header, with the header
            // value compared case-insensitively; ordinary page requests just get false.
            string requestedWith = HttpContext.Current.Request.Headers.Get("X-Requested-With");
            if (requestedWith != null && requestedWith.ToLower().Equals("xmlhttprequest"))
            {
                HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
            }

            return false;
        }
        return true;
    }



    /// <summary>
    /// 检查登录
    /// </summary>
    /// <param name="userName">用户名</param>
    /// <param name="password">密码</param>
    /// <returns></returns>
    public override Nature.Model.USERINFO CheckLogin(string userName, string password)
    {

        return new LoginChecker().CheckLogin(userName, password);

    }

    /// <summary>
    /// 退出时清空FORM和Session
    /// </summary>
    /// <returns></returns>
    public override bool Logout()
    {
        return new LoginChecker().Logout();
    }
}
