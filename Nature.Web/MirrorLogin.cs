/*
 * Checks logins against a master server and tracks login state through the ASP.NET session.
 * CheckLogin posts the credentials to the master's MultiServer.aspx endpoint and returns an empty
 * USERINFO when the reply reports success, or null on rejection or any error. CheckLoginState and
 * Logout both use the session's "LoginUserID" entry, which this class reads and clears but never
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Nature.Common;
using Nature.BLL;
using System.Text;
using Nature.Common.Json;
using Nature.Model;
using System.DirectoryServices;

public class MirrorLogin : AbstractLoginChecker
{
    public MirrorLogin()
    {
    }

    public override USERINFO CheckLogin(string userName, string password)
    {
        try
        {
            string masterServerURL = ConfigManager.GetConfig("MasterServerURL");
            masterServerURL += "/CommonService/MultiServer.aspx";
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("action", "CheckLogin");
            // Credentials are joined as "user:password" and then Base64-encoded, so for example
            // "ann:x1" is sent as "YW5uOngx".
            string encryptUser = userName + ":" + password;
            encryptUser = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(encryptUser));
            parameters.Add("encryptUser", encryptUser);
            string result = HttpUtil.Post(masterServerURL, parameters);
            JsonObject json = JsonTextParser.ParseText(result) as JsonObject;
            // The reply must parse as a JSON object whose "success" attribute converts to true. A
            // non-object reply, a network failure or a failed conversion throws into the catch,
            // which logs it and returns null.
            if (Convert.ToBoolean(json.getAttribute("success")))
            {
                // The returned object carries no user data, so callers only learn that the login
                // was accepted.
                return new USERINFO();
            }
            Logger.Log(Logger.LEVEL.ERROR, "MirrorLogin.Failed", "userName:"+userName+",result:"+result);
            return null;
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "MirrorLogin.Failed", "userName:" + userName + "," + ex.Message + ex.StackTrace);
            return null;
        }
    }

    public override bool CheckLoginState()
    {
        try
        {

            if (System.Web.HttpContext.Current.Session["LoginUserID"] == null)
            {
                string isXMLHttpRequest = System.Web.HttpContext.Current.Request.Headers.Get("X-Requested-With");
                // Only AJAX requests get the "sessionstatus: timeout" header, which lets client
                // script detect an expired session. Ordinary requests just get false.
                if (isXMLHttpRequest != null && isXMLHttpRequest.ToLower().Equals("xmlhttprequest"))
                {
                    System.Web.HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                }
                return false;
            }
            else
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            // Any exception is written into the response body, and the method still returns false.
            System.Web.HttpContext.Current.Response.AddHeader("Error", "exception");
            System.Web.HttpContext.Current.Response.Write("错误信息：" + ex.Message);
        }
        return false;
    }

    public override bool Logout()
    {
        System.Web.HttpContext.Current.Session["LoginUserID"] = null;
        return true;
    }
}
