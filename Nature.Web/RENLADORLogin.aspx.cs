/*
 * Checks login state. On URLs containing Default.aspx it can start a session from UserName,
 * FromPage and SafeCode request values without a password. Elsewhere a request counts as logged in
 * only when the session holds a LoginUserID. Failed checks on requests whose X-Requested-With
 * header is XMLHttpRequest add a "sessionstatus: timeout" response header. Password login and
 * logout go to a new LoginChecker.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nature.BLL;
using Nature.Common;

public partial class RENLADORLogin : AbstractLoginChecker
{
    public RENLADORLogin()
    {
        
    }

    public override bool CheckLoginState()
    {
        try
        {
            string url = HttpContext.Current.Request.Url.ToString();
            // The match is a substring test on the whole URL, so Default.aspx anywhere in it,
            // query text included, takes this branch.
            if (url.Contains("Default.aspx"))
            {
                Logger.Log(Logger.LEVEL.DEBUG, "WYX单点登录DEBUG", HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path));
                string UserName = HttpContext.Current.Request["UserName"];
                string fromPage = HttpContext.Current.Request["FromPage"];
                string safeCode = HttpContext.Current.Request["SafeCode"];

                if (!string.IsNullOrEmpty(UserName))
                {
                    // FromPage and SafeCode must equal fixed strings. The user ID is then looked
                    // up by name and stored under both session keys, and a login log and
                    // last-contact update follow. A name without a positive ID returns false, with
                    // no timeout header.
                    if("renlador".Equals(fromPage) && "SAFE_CODE_PLACEHOLDER".Equals(safeCode))
                    {
                        int userID = USERManager.GetUserID(UserName);
                        if (userID > 0)
                        {
                            HttpContext.Current.Session["LoginUserID"] = userID;
                            HttpContext.Current.Session[SessionList.Practice_LoginUserID] = userID;
                            USERLOGManager.InsertUserLog(userID, DateTime.Now, HttpContext.Current.Request.UserHostAddress, UserLogAction.User_Login, "");
                            USERManager.ModifyLastContacted(userID);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A UserName sent with the wrong FromPage or SafeCode fails, and AJAX
                        // callers also get the timeout header.
                        string xRequestedWith = HttpContext.Current.Request.Headers.Get("X-Requested-With");
                        if (xRequestedWith != null && xRequestedWith.ToLower().Equals("xmlhttprequest"))
                        {
                            HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                        }
                        return false;
                    }
                }
                else
                {
                    // Without UserName, Default.aspx falls back to the plain session check.
                    if (HttpContext.Current.Session[SessionList.LoginUserID] == null)
                    {
                        string xRequestedWith = HttpContext.Current.Request.Headers.Get("X-Requested-With");
                        if (xRequestedWith != null && xRequestedWith.ToLower().Equals("xmlhttprequest"))
                        {
                            HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                        }
                        return false;
                    }
                    else return true;
                }
            }
            else
            {
                if (HttpContext.Current.Session[SessionList.LoginUserID] == null)
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "WYX单点登录DEBUG", url);
                    string xRequestedWith = HttpContext.Current.Request.Headers.Get("X-Requested-With");
                    if (xRequestedWith != null && xRequestedWith.ToLower().Equals("xmlhttprequest"))
                    {
                        HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                    }
                    return false;
                }
                else return true;
            }
        }

        catch (Exception e)
        {
            // Any exception is logged and treated as not logged in.
            Logger.Log(Logger.LEVEL.ERROR, "RENLADOR.CheckLoginState", e.Message + "\n"+e.StackTrace);
            return false;
        }
        
    }

    /// <summary>
    /// Password login is not handled here and goes to LoginChecker.
    /// </summary>
    public override Nature.Model.USERINFO CheckLogin(string userName, string password)
    {
        LoginChecker lc = new LoginChecker();
        return lc.CheckLogin(userName, password);
    }

    public override bool Logout()
    {
        LoginChecker lc = new LoginChecker();
        return lc.Logout();
    }
}
