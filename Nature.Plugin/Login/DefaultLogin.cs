/*
 * Issues and checks login tokens that are shared by all requests: a Hashtable kept in application
 * state maps each token to its LoginInfo. CheckLogin verifies a name and password and stores the
 * first token. RefreshLogin either re-issues a token from a live one, or accepts a token the
 * client rebuilt from the returned timestamp and the stored password. CheckLoginState resolves a
 * token for later requests, and Logout removes it. Session["LoginUserID"] is kept in step with the
 * token table.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace Nature.Plugin.Login
{
    /// <summary>
    /// 系统默认的登录检查实现
    /// </summary>
    public class DefaultLogin : AbstractLogin
    {
        /// <summary>
        /// Returns the one token table for the whole application and creates it on first use, so
        /// every user and session reads and writes the same Hashtable.
        /// </summary>
        private Hashtable GetTokens()
        {
            Hashtable tokens = (Hashtable)HttpContext.Current.Application["HashTable_Login_Tokens"];

            // Only storing the new table into application state is done under the lock; if two
            // requests both see null, both create a table and the later one replaces the earlier.
            if (tokens == null)
            {
                tokens = new Hashtable();
                HttpContext.Current.Application.Lock();
                HttpContext.Current.Application["HashTable_Login_Tokens"] = tokens;
                HttpContext.Current.Application.UnLock();
            }
            return tokens;
        }

        /// <summary>
        /// 检查当前登录检查
        /// </summary>
        /// <returns></returns>
        public override LoginInfo CheckLoginState(string token)
        {
            try
            {
                Hashtable tokens = GetTokens();
                // On a null token, ContainsKey throws, and the catch below turns that into an
                // error header and a null result.
                if (tokens.ContainsKey(token))
                {
                    LoginInfo loginInfo = tokens[token] as LoginInfo;
                    // A token can outlive its session, so a known token refills the session user
                    // ID and code that reads the session keeps working.
                    if (HttpContext.Current.Session["LoginUserID"] == null)
                    {
                        HttpContext.Current.Session["LoginUserID"] = loginInfo.UserID;
                    }

                    return loginInfo;
                }
                return null;
            }
            catch (Exception ex)
            {
                // An unexpected failure is reported to the caller through an "Error" header and
                // the message in the body, not rethrown.
                HttpContext.Current.Response.AddHeader("Error", "exception");
                HttpContext.Current.Response.Write("错误信息：" + ex.Message);
                return null;
            }
        }



        /// <summary>
        /// 执行登陆操作
        /// </summary>
        /// <returns></returns>
        public override string RefreshLogin(params string[] para)
        {
            // The caller must pass at least four values in this order: token, random value, client
            // timestamp, and user ID as a string.
            string token = para[0];
            string random = para[1];
            string timestamp = para[2];
            string name = para[3];
            string userName = "";

            // First branch: the token is already in the table, so a fresh token is derived and the
            // old one stays valid.
            var result = CheckLoginState(token);
            if (result != null)
            {
                userName = result.Name;
                string currentTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                // This key has no password, unlike the keys of the other paths, and it uses the
                // server's current time, so the result differs from the incoming token.
                string key = "{random:" + random + ",timestamp:'" + currentTimestamp + "',username:'" + userName + "' }";
                string userToken = Nature.Common.Util.GetMD5Hash(key);

                // The indexer is used here, so a token that is already stored is overwritten and
                // no exception is thrown.
                GetTokens()[userToken] = new LoginInfo
                {
                    UserID = result.UserID,
                    Name = result.Name,
                    Token = userToken,
                    LoginTime = DateTime.Now,
                    IP = HttpContext.Current.Request.UserHostAddress,
                    UserAgent = HttpContext.Current.Request.UserAgent,
                    Type = result.Type
                };

                Newtonsoft.Json.Linq.JObject response = new Newtonsoft.Json.Linq.JObject();
                response.Add(new Newtonsoft.Json.Linq.JProperty("success", true));
                response.Add(new Newtonsoft.Json.Linq.JProperty("token", userToken));

                return response.ToString();
            }
            else
            {
                // Second branch: the token is unknown, so it is treated as a hash the client made
                // itself, and name must parse as a numeric user ID.
                var user = Nature.BLL.USERManager.GetUserById(System.Convert.ToInt32(name));
                if (user != null)
                {
                    // The key is rebuilt exactly as CheckLogin builds it. For example, random 42,
                    // timestamp T, user bob and password P give
                    // "{random:42,timestamp:'T',username:'bob' }P", and its MD5 must equal the
                    // token.
                    var key = "{random:" + random + ",timestamp:'" + timestamp + "',username:'" + user.Name + "' }" + user.Password;
                    if (Util.GetMD5Hash(key).Equals(token))
                    {
                        USERManager.ModifyLastContacted(user.UserID);

                        var dtNow = DateTime.Now;
                        // The new token uses the server's time in place of the client timestamp,
                        // so the token that was just checked is not stored.
                        string currentTimestamp = dtNow.ToString("yyyyMMddHHmmss");

                        string originalKey = "{random:" + random + ",timestamp:'" + currentTimestamp + "',username:'" + user.Name + "' }" + user.Password;
                        string userToken = Nature.Common.Util.GetMD5Hash(originalKey);

                        LoginInfo login = new LoginInfo
                        {
                            UserID = user.UserID,
                            Name = user.Name,
                            Token = userToken,
                            LoginTime = dtNow,
                            IP = HttpContext.Current.Request.UserHostAddress,
                            UserAgent = HttpContext.Current.Request.UserAgent,
                            Type = GetLoginType()
                        };

                        // Add throws if this token is already in the table.
                        GetTokens().Add(userToken, login);

                        Newtonsoft.Json.Linq.JObject response = new Newtonsoft.Json.Linq.JObject();
                        response.Add(new Newtonsoft.Json.Linq.JProperty("success", true));
                        response.Add(new Newtonsoft.Json.Linq.JProperty("token", userToken));
                        return response.ToString();
                    }
                    else
                    {
                        Newtonsoft.Json.Linq.JObject response = new Newtonsoft.Json.Linq.JObject();
                        response.Add(new Newtonsoft.Json.Linq.JProperty("success", false));
                        response.Add(new Newtonsoft.Json.Linq.JProperty("code", "WrongToken"));
                        return response.ToString();
                    }
                }
                else
                {
                    Newtonsoft.Json.Linq.JObject response = new Newtonsoft.Json.Linq.JObject();
                    response.Add(new Newtonsoft.Json.Linq.JProperty("success", false));
                    response.Add(new Newtonsoft.Json.Linq.JProperty("code", "NoUser"));
                    return response.ToString();
                }
            }
        }

        /// <summary>
        /// 执行登陆操作
        /// </summary>
        /// <returns></returns>
        public override string CheckLogin(string userName, string password)
        {
            // A login name that matches an extended account of kind 1 is replaced with that user's
            // Name before the password is checked.
            USERINFO phoneUser = USERManager.GetUserByExtendAccount(userName, 1);
            if (phoneUser != null)
            {
                userName = phoneUser.Name;
            }



            var resultCode = "";
            USERINFO user = USERManager.GetUser(userName, password);
            if (user == null)
            {
                // If name and password don't match, the same input is tried as a user code with
                // that password.
                user = USERManager.GetUserByUserCode(userName, password);
            }

            if (user == null)
            {
                resultCode = "WrongPassword";
            }
            else if (user.Locked)
            {   //验证锁定状态
                resultCode = "Locked";
                // A locked user is cleared, so the block below treats it the same as a failed
                // login but with the "Locked" code.
                user = null;
            }

            if (user != null)
            {
                USERManager.ModifyLastContacted(user.UserID);
                // The random value comes from the request rather than a parameter, and the client
                // must keep it to rebuild the token key later.
                string random = HttpContext.Current.Request["random"];
                var dtNow = DateTime.Now;
                string timestamp = dtNow.ToString("yyyyMMddHHmmss");

                string key = "{random:" + random + ",timestamp:'" + timestamp + "',username:'" + user.Name + "' }" + user.Password;
                string token = Nature.Common.Util.GetMD5Hash(key);

                // The session is set only after the credentials are checked.
                HttpContext.Current.Session["LoginUserID"] = user.UserID;
                LoginInfo login = new LoginInfo
                {
                    UserID = user.UserID,
                    Name = user.Name,
                    Token = token,
                    LoginTime = dtNow,
                    IP = HttpContext.Current.Request.UserHostAddress,
                    UserAgent = HttpContext.Current.Request.UserAgent,
                    Type = GetLoginType()
                };

                Hashtable tokens = GetTokens();
                // Add throws if a login produces a token that is already stored, for example the
                // same user, random value and second.
                tokens.Add(token, login);

                string type = "浏览器";

                // userName here may be the account name that replaced the name the user typed.
                USERLOGManager.InsertUserLog(user.UserID, DateTime.Now, HttpContext.Current.Request.UserHostAddress, UserLogAction.User_Login, string.Format("用户{0}{1}登录！", userName, type));
                Newtonsoft.Json.Linq.JObject response = new Newtonsoft.Json.Linq.JObject();
                response.Add(new Newtonsoft.Json.Linq.JProperty("success", true));
                response.Add(new Newtonsoft.Json.Linq.JProperty("userid", user.UserID));
                response.Add(new Newtonsoft.Json.Linq.JProperty("username", user.Name));
                response.Add(new Newtonsoft.Json.Linq.JProperty("chinesename", user.ChineseName));
                // The timestamp is returned so the client can rebuild the token key for
                // RefreshLogin.
                response.Add(new Newtonsoft.Json.Linq.JProperty("timestamp", timestamp));
                response.Add(new Newtonsoft.Json.Linq.JProperty("token", token));
                return response.ToString();
            }
            else
            {
                Newtonsoft.Json.Linq.JObject response = new Newtonsoft.Json.Linq.JObject();
                response.Add(new Newtonsoft.Json.Linq.JProperty("success", false));
                response.Add(new Newtonsoft.Json.Linq.JProperty("code", resultCode));
                return response.ToString();
            }
        }
        /// <summary>
        /// Maps the request's "type" field to app, client or mobile by exact, case-sensitive match;
        /// anything else, including a missing field, gives "web".
        /// </summary>
        private string GetLoginType()
        {
            string type = HttpContext.Current.Request["type"];
            if ("app".Equals(type))
            {
                return "app";
            }
            if ("client".Equals(type))
            {
                return "client";
            }
            else
            {
                if ("mobile".Equals(type))
                {
                    return "mobile";
                }
                else
                {
                    return "web";
                }
            }
        }
        /// <summary>
        /// 执行登出操作
        /// </summary>
        /// <returns></returns>
        public override bool Logout(string token)
        {
            // With an unknown token these defaults stay at 0 and empty, and the logout is still
            // logged and still returns true.
            int userID = 0;
            string userName = "";
            Hashtable tokens = GetTokens();
            if (tokens.ContainsKey(token))
            {
                LoginInfo login = tokens[token] as LoginInfo;
                userID = login.UserID;
                userName = login.Name;
                tokens.Remove(token);
            }

            // The session user is cleared even when the token was not found.
            HttpContext.Current.Session["LoginUserID"] = null;

            USERLOGManager.InsertUserLog(userID, DateTime.Now, HttpContext.Current.Request.UserHostAddress, UserLogAction.User_Insert, string.Format("用户{0}注销！", userName));

            return true;
        }
    }
}
