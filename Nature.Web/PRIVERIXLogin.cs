/*
 * Single sign-on checker for an external platform. A request carrying a ticket is exchanged, using
 * an access token, for the platform's user ID, which is mapped to a local user and written into
 * the session. Access tokens come from the token-apply endpoint and are cached in the ASP.NET
 * cache under authorToken. The refresh token returned with them is kept in application state. Get
 * and Get2 are the shared HTTPS POST helpers: the first sends appKey and appSecret headers, the
 * second a token header. Password login and logout are handed to LoginChecker.
 */
using System;
using System.DirectoryServices;
using System.Data;
using Nature.BLL;
using System.Text;
using System.Web;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Data.SqlClient;
using Nature.Model;
using System.Data.OleDb;
using Nature.Common;
using Nature.Common.Json;
using Nature.Token;

public class PRIVERIXLogin : AbstractLoginChecker
{
    /// <summary>
    /// Sent by Get as the appKey and appSecret request headers.
    /// </summary>
    private string appKey = "YOUR_APP_KEY";   //产品ID、接口ID对应的接口唯一标识（key）
    private string appSecret = "YOUR_APP_SECRET";  //通过key生成签名所需要的秘钥

    /// <summary>
    /// Sent as the grantType form field in every token request.
    /// </summary>
    private string grantType = "CLIENT_CREDENTIALS";   //授权模式
    private string tokenAppleyAPI = @"https://platform.example/uapservice/open/token/apply";
    private string tokenRefreshAPI = @"https://platform.example/uapservice/open/token/refresh";
    private string roamAPI = @"https://platform.example/uapservice/application/roam/check";

    public PRIVERIXLogin()
    {
    }

    /// <summary>
    /// Requests a new access token. It returns the token from the reply, an empty string on code
    /// 30301, or the initial default value when the reply carries no token. A refresh token in the
    /// reply is stored in application state for RefreshToken.
    /// </summary>
    public string GetToken()
    {
        //授权码申请
        string token = "YOUR_DEFAULT_TOKEN";
        string grantTypeParam = "grantType=" + grantType;
        byte[] dataParam = Encoding.UTF8.GetBytes(grantTypeParam);
        string json = Get(tokenAppleyAPI, dataParam);

        NatureAuthMsg msg = Newtonsoft.Json.JsonConvert.DeserializeObject<NatureAuthMsg>(json);
        if (msg.code == "30301")  //key与密钥不匹配
        {
            Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token申请,code=30301," + msg.message);
            HttpContext.Current.Response.Write("token申请，" + msg.message);
            return "";
        }

        if (!String.IsNullOrEmpty(msg.content.token))
        {
            HttpContext.Current.Application["RefreshToken"] = msg.content.refreshToken;
            token = msg.content.token;
        }

        return token;

    }

    /// <summary>
    /// Posts form-encoded bytes to url and returns the body read as UTF-8. Any failure writes the
    /// inner exception's message to the response and is rethrown to the caller.
    /// </summary>
    public string Get(string url, byte[] data)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        try
        {
            // Enables TLS 1.0, 1.1 and 1.2 and installs the certificate callback. Both are
            // process-wide ServicePointManager settings, so they apply to every later HTTPS
            // request in the application.
            int tlse = (int)(SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);

            ServicePointManager.SecurityProtocol = (SecurityProtocolType)tlse;
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)tlse;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(PRIVERIXLogin.ValidateServerCertificate);

            request.ProtocolVersion = HttpVersion.Version11;

            request.Method = "POST";
            request.KeepAlive = false;
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            request.Headers.Add("appKey", appKey);
            request.Headers.Add("appSecret", appSecret);
            // ContentLength must be set before GetRequestStream, and the body is written and its
            // stream closed before GetResponse is called.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            {
                string contents = "";
                using (Stream stream = response.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    contents = sr.ReadToEnd();
                }

                response.Close();
                request.Abort();
                return contents;
            }
        }
        catch (Exception ex)
        {
            if (ex.InnerException != null)
                HttpContext.Current.Response.Write("内部错误信息：" + ex.InnerException.Message + "<br>");

            request.Abort();
            throw ex;
        }
    }

    /// <summary>
    /// Same as Get, except that it authenticates with a token header instead of appKey and
    /// appSecret. GetUserID uses it for the ticket check.
    /// </summary>
    public string Get2(string url, byte[] data, string token)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        try
        {
            int tlse = (int)(SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);

            ServicePointManager.SecurityProtocol = (SecurityProtocolType)tlse;
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)tlse;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(PRIVERIXLogin.ValidateServerCertificate);
            request.ProtocolVersion = HttpVersion.Version11;
            request.Method = "POST";
            request.KeepAlive = false;
            request.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            request.Headers.Add("token", token);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (WebResponse response = request.GetResponse())
            {
                string contents = "";
                using (Stream stream = response.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                    contents = sr.ReadToEnd();
                }

                response.Close();
                request.Abort();
                return contents;
            }
        }
        catch (Exception ex)
        {
            if (ex.InnerException != null)
                HttpContext.Current.Response.Write("内部错误信息：" + ex.InnerException.Message + "<br>");

            request.Abort();
            throw ex;
        }
    }

    /// <summary>
    /// Accepts the server certificate only when no SSL policy errors are reported.
    /// </summary>
    private static bool ValidateServerCertificate(object sender,
     System.Security.Cryptography.X509Certificates.X509Certificate certificate,
     System.Security.Cryptography.X509Certificates.X509Chain chain,
     System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// Returns -1 for code 30006 and -2 for code 30131. Otherwise it returns whatever
    /// USERManager.GetUserID gives for the reply's userId. Any exception, including a reply with no
    /// content or userInfo, yields 0.
    /// </summary>
    public int GetUserID(string _token,string _ticket)
    {
        int userID = 0;
        string param = "ticket=" + _ticket;
        byte[] dataParam = Encoding.UTF8.GetBytes(param);
        try
        {
            string json = Get2(roamAPI, dataParam, _token);

            NatureAuthMsg msg = Newtonsoft.Json.JsonConvert.DeserializeObject<NatureAuthMsg>(json);
            string userCode = msg.code;

            if (userCode == "30006")
            {
                Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "GetUserID(),token失效");
                return -1;      //token 过期了
            }
            if (userCode == "30131")
            {
                Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "GetUserID(),无效票据");
                return -2;      //票据过期或者账号已注销
            }
            string userid = msg.content.userInfo.userId;

            userID = USERManager.GetUserID(userid);

            return userID;

        }
        catch (Exception ex)
        {
            return 0;
        }
    }

    /// <summary>
    /// Serialises GetCache_Token, so concurrent requests that find the cache empty fetch a token
    /// one at a time.
    /// </summary>
    private static object objSync = new object();

    public string GetCache_Token()
    {
        string key = "authorToken"; 
        lock (objSync)
        {
            // DateTime.MaxValue disables absolute expiry, so only the 29-day sliding window
            // removes the entry. Each read extends it.
            if (HttpContext.Current.Cache.Get(key) == null)
            {
                string token = GetToken();
                HttpContext.Current.Cache.Insert(key, token, null,DateTime.MaxValue, TimeSpan.FromDays(29));
            }
            return HttpContext.Current.Cache.Get(key) as string;
        }
    }

    /// <summary>
    /// Overwrites the cached authorToken with RefreshToken's result, using a 24-hour sliding
    /// expiration. It does not take objSync.
    /// </summary>
    public string GetCache_RefreshToken()
    {
        string key = "authorToken";
        string token = RefreshToken();
        HttpContext.Current.Cache.Insert(key, token, null, DateTime.MaxValue, TimeSpan.FromHours(24));
        return token;
    }
   
    /// <summary>
    /// Reads the refresh token stored by GetToken or by an earlier refresh. If that entry is
    /// missing, ToString throws before any request is sent. Each listed failure code writes a
    /// message to the response and returns an empty string. Otherwise any new token is returned and
    /// its refresh token stored.
    /// </summary>
    public string RefreshToken()
    {
        string refreshToken = HttpContext.Current.Application["RefreshToken"].ToString();
        string token = string.Empty;
        string grantTypeParam = "grantType=" + grantType;
        byte[] dataParam = Encoding.UTF8.GetBytes(grantTypeParam);
        string json = Get(tokenAppleyAPI, dataParam);

        NatureAuthMsg msg = Newtonsoft.Json.JsonConvert.DeserializeObject<NatureAuthMsg>(json);

        if (msg.code == "10001")   //请求失败
        {
            Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token申请," + msg.message);
            HttpContext.Current.Response.Write("token申请，请求失败" + msg.message );
            return "";
        }
        if (msg.code == "30300")    //根据appkey未找到相应appsecret
        {
            Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token申请," + msg.message);
            HttpContext.Current.Response.Write("token申请，根据appkey未找到相应appsecret "+ msg.message);
            return "";
        }
        if (msg.code == "30301")      //key与密钥不匹配
        {
            Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token申请," + msg.message);
            HttpContext.Current.Response.Write("token申请，key与密钥不匹配 "+ msg.message);
            return "";
        }
        if (msg.code == "30302")    //grantType为空
        {
            Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token申请," + msg.message);
            HttpContext.Current.Response.Write("token申请，key与密钥不匹配 " + msg.message);
            return "";
        }
        if (msg.code == "30305")    //接口未授权
        {
            Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token申请," + msg.message);
            HttpContext.Current.Response.Write("token申请，key与密钥不匹配 " + msg.message);
            return "";
        }

        // With an unlisted code and no token in the reply, an empty string is returned and no
        // message is written.
        if (!String.IsNullOrEmpty(msg.content.token))
        {
            HttpContext.Current.Application["RefreshToken"] = msg.content.refreshToken;
            token = msg.content.token;
        }

        Logger.Log(Logger.LEVEL.INFO, "PRIVERIXLogin.cs", "token刷新,RefreshToken=" + (String.IsNullOrEmpty(token) ? "" : "***"));

        return token;

    }

    /// <summary>
    /// 判断是否登录，如果没有登录，则返回到登录页面。
    /// </summary>
    /// <returns></returns>
    public override bool CheckLoginState()
    {
        // A ticket in the request takes priority and is exchanged for a user ID using the cached
        // token. Without a ticket, only the LoginUserID session value decides.
        try
        {
            string ticket = HttpContext.Current.Request["ticket"];
            Logger.Log(Logger.LEVEL.INFO, "njzylogin.cs.CheckLoginState", "ticket ="+ticket);
            if (!String.IsNullOrEmpty(ticket))
            {
                 string token = GetCache_Token();

                 //此处验证用户身份的response数据是一次性的,在ajax等较快速重复过程中验证会失败。
                 int userId = GetUserID(token, ticket);

                 // A positive ID logs the user in for this session. Both session keys are set, a
                 // login log entry is written, and the last-contacted time is updated.
                 if (userId > 0)
                 {
                     HttpContext.Current.Session["LoginUserID"] = userId;
                     //非自动登录时，2007.06.21
                     HttpContext.Current.Session[SessionList.Practice_LoginUserID] = userId;
                     //记录登录日志
                     USERLOGManager.InsertUserLog(userId, DateTime.Now, HttpContext.Current.Request.UserHostAddress, UserLogAction.User_Login, "合作平台单点登录");
                     USERManager.ModifyLastContacted(userId);
                     return true;
                 }
                 //-1 代表token 过期了，刷新token
                 else if (userId == -1) 
                 {
                     //刷新Token
                     token = GetCache_RefreshToken();
                     //token刷新完了,但是当前票据尚无效，无效理由是票据已经使用过了，因此，要再向综合信息平台请求个新票据哈。
                     //匿名用户访问时，userid为空
                     if (HttpContext.Current.Session["Practice_LoginUserID"] == null)
                     {
                         // After the refresh, the same ticket is not tried again. A request whose
                         // session lacks Practice_LoginUserID is refused, with the AJAX timeout
                         // header where applicable; otherwise the existing session login is kept.
                         string request_ajax = HttpContext.Current.Request.Headers.Get("X-Requested-With");
                         if (request_ajax != null && request_ajax.ToLower().Equals("xmlhttprequest"))
                         {
                             HttpContext.Current.Response.AddHeader("sessionstatus", "timeout");
                         }
                         return false;
                     }
                     return true;
                 }
                 else    //无效票据
                 {
                     // Results of -2 and 0 both end here as not logged in, even if the session
                     // already holds a login.
                     return false;
                 }
            }

            // No ticket was given. Only the presence of the literal LoginUserID key is tested, so
            // any stored value counts as logged in.
            if (HttpContext.Current.Session["LoginUserID"] == null)
            {
                string request_ajax = HttpContext.Current.Request.Headers.Get("X-Requested-With");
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
            // Any exception is logged and treated as not logged in.
            Logger.Log(Logger.LEVEL.INFO, "CheckLoginState", ex.Message + "\n" + ex.StackTrace);
            return false;
        }
    }

    public override USERINFO CheckLogin(string userName, string password)
    {
        // A new LoginChecker is used instead of GetInstance, so password checks always go to
        // USERManager even when this class is the configured checker.
        LoginChecker checker= new LoginChecker();
       return checker.CheckLogin(userName, password);
    }

    

    public override bool Logout()
    {
        LoginChecker checker = new LoginChecker();
        return checker.Logout();
    }

    /// <summary>
    /// Json.NET fills these fields from the reply's JSON keys. code carries the status that
    /// GetToken, RefreshToken and GetUserID test.
    /// </summary>
    public class NatureAuthMsg
    {
        public string code;
        public string message;
        public string otherMsg;
        public NatureAuthContent content;
    }

    /// <summary>
    /// token and refreshToken are read by the token methods, and userInfo is read by GetUserID.
    /// </summary>
    public class NatureAuthContent
    {
        public string token;
        public string expiresIn;
        public string refreshToken;
        public string tokenType;
        public NatureAuthUserInfo userInfo;
    }

    /// <summary>
    /// userId from the reply is passed to USERManager.GetUserID to find the local ID.
    /// </summary>
    public class NatureAuthUserInfo
    {
        public string userId;
        public string callApplicationCode;
    }

}
