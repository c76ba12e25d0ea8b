/*
 * Exposes SOAP operations through which an outside user system creates, updates, searches,
 * disables and deletes accounts and assigns their group, role and extra detail fields. Apart from
 * HelloWorld and GetToken, each operation first calls IsValidToken. IsValidToken either accepts
 * every call while the SyncUsers_NoSecretKey setting is on, or compares the token with an MD5 hash
 * of the customer number, the configured secret key and the server's current date. GetToken hands
 * out that same hash to callers who present the secret key, so a caller fetches a token first and
 * then passes it to the other operations. Account work is passed to the BLL managers, and users
 * are always found by user name through USERManager.GetUserID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using Nature.BLL;
using BLL = Nature.BLL;
using Common = Nature.Common;
using Nature.Model;
using Nature.Common;
using System.DirectoryServices;
using System.Data;
using Nature.Common.Json;



/// <summary>
///外部用户程序同步到工作交流模块的webservice接口,主要用于创建账户、设置用户组、设置角色，以及修改用户密码
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class UserService : WebService
{

    public UserService()
    {
    }



    [WebMethod]
    public string HelloWorld()
    {
        return "Hello World";
    }


    /// <summary>
    /// Returns the day's token only to a caller who sends the exact configured secret key. For
    /// example, customer number 42 and key abc give the MD5 hash of 42-abc- followed by the
    /// server's local yyyyMMdd date, so the token stops matching once the server date changes and
    /// callers must ask for a new one. A wrong key yields the text Wrong Secretkey! as an ordinary
    /// return value, not as a fault.
    /// </summary>
    [WebMethod]
    public String GetToken(String secretKey)
    {

        String key = secretKey;
        String ks = BLL.ConfigManager.GetConfig("Sync_USERS_SecretKey");
        String customerNumber = BLL.ConfigManager.GetConfig("CustomerNumber");
        if (ks.Equals(secretKey))
        {
            key = Common.Util.GetMD5Hash(customerNumber + "-" + ks + "-" + System.DateTime.Now.ToString("yyyyMMdd"));

        }
        else
        {
            key = "Wrong Secretkey!";
        }
        return key;
       
      

    }




    /// <summary>
    /// Not marked as a web method, so only the operations below call it, not SOAP clients. While
    /// the SyncUsers_NoSecretKey flag is set it returns true for any token, even null. Otherwise it
    /// rebuilds the GetToken hash for the current server date and requires an exact, case-sensitive
    /// match.
    /// </summary>
    public bool IsValidToken(String token)
    {
        //是否采用没有秘钥即可访问模式
        bool oldModel = Nature.BLL.ConfigManager.GetBoolean("SyncUsers_NoSecretKey", false);

        if (oldModel)
        {
            // Logging the caller's address is wrapped so that a missing request context cannot
            // stop the open-mode acceptance.
            try
            {
                Logger.Log(Logger.LEVEL.INFO, "UserService.IsValidToken,OldMode,", "IP:" + HttpContext.Current.Request.UserHostAddress);
            }
          
            catch (Exception ex)
            {

            }
            return true;
        }

        String ks = BLL.ConfigManager.GetConfig("Sync_USERS_SecretKey");
        String customerNumber = BLL.ConfigManager.GetConfig("CustomerNumber");
        String key = Common.Util.GetMD5Hash(customerNumber + "-" + ks + "-" + System.DateTime.Now.ToString("yyyyMMdd"));
        return key.Equals(token);
        
       
    }




    /// <summary>
    /// 创建一个新用户
    /// </summary>
    /// <param name="userName">外部程序中的账户名</param>
    /// <param name="password">密码</param>
    /// <param name="chineseName">创建用户时的中文名</param>
    /// <param name="groupName">所属用户组名称。如果为空就不设置</param>
    /// <param name="roleName">所属角色。如果为空就不设置</param>
    /// <param name="token">SecretKey和账户号码(客户号码CustomerNumber)的MD5加密串</param>
    /// <returns></returns>
    [WebMethod(EnableSession=true)]
    public String NewUser(string userName, string password, string chineseName,string groupName,string roleName,string token)
    {
       
        //增加SecretKey校验，防止一些恶意创建账户
        if (!IsValidToken(token))
        {
            // A rejected token gets a JSON object with success false and a message, and nothing is
            // created; the other outcomes of NewUser are returned as literal strings instead.
            JsonObject ret = new JsonObject();
            ret.setAttribute("success", false);
            ret.setAttribute("msg", "非法请求！无效token");
            Logger.Log(Logger.LEVEL.INFO, "UserService.NewUser", "非法请求！无效token:"+token);
            return ret.ToString();
            
        }
        //校验用户名创建
        int userid = BLL.USERManager.GetUserID(userName);
        // The referrer is written as the text null when the request has none, so this log line can
        // always be built.
        Logger.Log(Logger.LEVEL.INFO, "UserService.NewUser", "name:"+userName +",userID="+userid+",时间"+System.DateTime.Now +((Context.Request.UrlReferrer==null)?"null": Context.Request.UrlReferrer.ToString()));
        // A user ID of zero or less is taken to mean no account has this name, and only then is a
        // user created; an existing account is left untouched and the duplicate message is
        // returned.
        if (userid <= 0)
        {
            USERINFO user = new USERINFO();
            user.Name = userName;
            if (string.IsNullOrEmpty(password))
            {
                // When no password is supplied, the first password equals the user name.
                password = userName;
            }
                
                
            user.Password = password;
            user.ChineseName = chineseName;
            user.UserCode = userName; //设置唯一账户为登录账户
            // The returned ID feeds the group and role assignments below, so those steps run only
            // after the account exists.
            userid = BLL.USERManager.AddUser(user);

            int groupid = 0;
            //处理所属用户组
            if (!string.IsNullOrEmpty(groupName))
            {
                //查找这个用户组，如果没找到，则自动创建一个用户组
                groupid = BLL.GROUPINFOManager.FindAndCreateGroup(groupName);
                //将用户加入用户组
                BLL.GROUPUSERManager.AddGroupUser(groupid, userid);
            }
            //设置用户角色
            if (!string.IsNullOrEmpty(roleName))
            {
                // Role names are matched exactly and case-sensitively against the full role list.
                // The first match is assigned and the loop stops; an unknown name assigns nothing
                // and is not reported.
                List<ROLEADMIN> roles = ROLEADMINManger.GetAllRoles();
                foreach (var role in roles)
                {
                    if (roleName.Equals(role.RoleName))
                    {
                        USERROLEManager.AddUserRole(userid, role.RoleID);
                        break;
                    }
                }
   

            }
            return "{success:true}";
        }
        else
        {
            return "{success:false,msg:\"该用户名已经存在！\"}";
        }

        

    }

    /// <summary>
    /// An invalid token and an unknown user name both return false, so the caller cannot tell them
    /// apart; otherwise the result of ModifyPwd is returned.
    /// </summary>
    [WebMethod]
    public bool ModifyPassword(string userName, string newPassword,string token)
    {
        //增加SecretKey校验，防止一些恶意创建账户
        if (!IsValidToken(token))
        {
            JsonObject ret = new JsonObject();
            ret.setAttribute("success", false);
            ret.setAttribute("msg", "非法请求！无效token");
            Logger.Log(Logger.LEVEL.INFO, "UserService.ModifyPassword", "无效token");
            return false;

        }
        int userid = BLL.USERManager.GetUserID(userName);
        if (userid > 0)
        {
            return BLL.USERManager.ModifyPwd(userid, newPassword);
        }
        return false;
    }


    [WebMethod]
    public bool DisabledUser(string userName, string token) {
        // This line is logged before the token check, so rejected calls are recorded too.
        Logger.Log(Logger.LEVEL.INFO, "UserService.DisabledUser", "name:"+userName);
        //增加SecretKey校验，防止一些恶意创建账户
        if (!IsValidToken(token))
        {
            JsonObject ret = new JsonObject();
            ret.setAttribute("success", false);
            ret.setAttribute("msg", "非法请求！无效token");
            Logger.Log(Logger.LEVEL.INFO, "UserService.DisabledUser", "无效token");
            return false;

        }

        int userid = BLL.USERManager.GetUserID(userName);
        if (userid > 0)
        {
            // Disabling passes lock state 1 with the ID as a string; the account record is kept,
            // unlike in DeleteUser.
            return BLL.USERManager.ModifyLockeState(userid.ToString(), 1);
        }
        return false;
    }


    [WebMethod]
    public bool DeleteUser(string userName, string token)
    {
        //增加SecretKey校验，防止一些恶意创建账户
        if (!IsValidToken(token))
        {
            JsonObject ret = new JsonObject();
            ret.setAttribute("success", false);
            ret.setAttribute("msg", "非法请求！无效token");
            Logger.Log(Logger.LEVEL.INFO, "UserService.NewUser", "非法请求！无效token:" + token);
            return false;

        }

        //校验用户名创建
        int userid = BLL.USERManager.GetUserID(userName);
        if (userid > 0)
        {
           // True is returned whenever the name resolved to an ID and DeleUser finished without
           // throwing.
           BLL.USERManager.DeleUser(userid);
           return true;
        }
        return false;
    }


    [WebMethod]
    public String SearchUser(string userName, string token)
    {
        //增加SecretKey校验，防止一些恶意创建账户
        if (!IsValidToken(token))
        {
            JsonObject retErr = new JsonObject();
            retErr.setAttribute("success", false);
            retErr.setAttribute("msg", "非法请求！无效token");
            Logger.Log(Logger.LEVEL.INFO, "UserService.SearchUser", "非法请求！无效token:" + token);
            return retErr.ToString();

        }
        int totalCount = 0;
        Dictionary<string,string> searchArgs=new Dictionary<string,string>();
        searchArgs.Add("userName",userName);


        // Only the userName entry is set in the search arguments. totalCount receives the out
        // value, but the response reports its own count instead.
        List<USERINFO> users = BLL.USERManager.SearchUsers("", searchArgs, false, 0, 0, out totalCount);

        List<JsonObject> datas = new List<JsonObject>();
        // The role list is loaded once and reused for every user instead of being queried per
        // user.
        List<ROLEADMIN> roles=BLL.ROLEADMINManger.GetAllRoles();
        foreach (USERINFO u in users)
        {
            JsonObject element = new JsonObject();
            element.setAttribute("name", u.Name);
            element.setAttribute("chineseName", u.ChineseName);
            element.setAttribute("userCode", u.UserCode);
            //所属角色
            string roleName=string.Empty;
            List<int> userRoleIDs = BLL.USERROLEManager.GetRoles(u.UserID);
            // Names follow the order of the full role list, not the order of the user's role IDs.
            // For example, roles A (ID 1) and B (ID 3) with user role IDs {3, 1} give A,B once the
            // trailing comma is trimmed; a user without roles gets an empty string.
            foreach (var role in roles)
            {
                foreach (int userRoleID in userRoleIDs)
                {
                    if (role.RoleID == userRoleID)
                    {
                        roleName +=(role.RoleName+",");
                    }
                }
            }
            if (roleName.EndsWith(",")) 
            {
                roleName = roleName.TrimEnd(',');
            }
            element.setAttribute("roleName", roleName);
            datas.Add(element);
        }
     
        JsonObject ret=new JsonObject();
        // success is true only when at least one user matched, and totalCount is the number of
        // rows built here, sent as a double.
        ret.setAttribute("success", datas.Count>0);
        ret.setAttribute("totalCount",(double)datas.Count);
        ret.setAttribute("data",datas.ToArray());
        return ret.ToString();
    
    }



    /// <summary>
    /// Creates the account when the name is unknown and otherwise updates it; in both cases it then
    /// applies the group, role and extra fields. Any exception that reaches the outer handler
    /// becomes a failure response, but writes made before it are not undone here.
    /// </summary>
    [WebMethod(EnableSession = true)]
    public String SaveUser(string userName, string password, string chineseName, string groupName, string roleName,string extFields,string token)
    {

        try
        {

            //增加SecretKey校验，防止一些恶意创建账户
            if (!IsValidToken(token))
            {
                JsonObject ret = new JsonObject();
                ret.setAttribute("success", false);
                ret.setAttribute("msg", "非法请求！无效token");
                Logger.Log(Logger.LEVEL.INFO, "UserService.SaveUser", "非法请求！无效token:" + token);
                return ret.ToString();

            }

            //校验用户名创建
            int userid = BLL.USERManager.GetUserID(userName);

            // Caller details are logged inside nested handlers, so a missing HTTP context or
            // referrer only produces a log line and never stops the save.
            try
            {
                string reffer = "";
                try
                {
                    if (HttpContext.Current != null)
                        if (HttpContext.Current.Request != null)
                            if (HttpContext.Current.Request.UrlReferrer != null)
                                reffer = HttpContext.Current.Request.UrlReferrer.ToString();
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.INFO, "UserService.SaveUser", "无法捕获调用USERService的调用者refer信息！");
                }
                Logger.Log(Logger.LEVEL.INFO, "UserService.SaveUser", "name:" + userName + ",userID=" + userid + "IP:" + HttpContext.Current.Request.UserHostAddress+",refer:"+reffer);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.INFO, "UserService.SaveUser", "无法捕获调用USERService的调用者信息！");
            }


            if (userid <= 0)
            {
                USERINFO user = new USERINFO();
                user.Name = userName;
                if (string.IsNullOrEmpty(password))
                {
                    password = userName;
                }


                user.Password = password;
                user.ChineseName = chineseName;
                user.UserCode = userName; //设置唯一账户为登录账户
                // Unlike NewUser, this path sets a new account to unlocked explicitly.
                user.Locked = false;
                userid = BLL.USERManager.AddUser(user);

                int groupid = 0;
                //处理所属用户组
                if (!string.IsNullOrEmpty(groupName))
                {
                    //查找这个用户组，如果没找到，则自动创建一个用户组
                    groupid = BLL.GROUPINFOManager.FindAndCreateGroup(groupName);
                    //将用户加入用户组
                    BLL.GROUPUSERManager.AddGroupUser(groupid, userid);
                }
                //设置用户角色
                if (!string.IsNullOrEmpty(roleName))
                {
                    List<ROLEADMIN> roles = ROLEADMINManger.GetAllRoles();
                    foreach (var role in roles)
                    {
                        if (roleName.Equals(role.RoleName))
                        {
                            USERROLEManager.AddUserRole(userid, role.RoleID);
                            break;
                        }
                    }


                }

                //处理扩展字段
                if (!string.IsNullOrEmpty(extFields))
                {
                    // extFields must be a JSON array of objects that each hold a name and a value.
                    // For example, [{"name":"dept","value":"Sales"}] stores the detail dept=Sales
                    // for the new user. A top-level value that is not an array fails this cast and
                    // goes to the outer handler after the account, group and role have already
                    // been saved.
                    JsonArray items = (JsonArray)JsonTextParser.ParseText(extFields);
                    foreach (object item in items.Items)
                    {
                        JsonObject field = (JsonObject)item;
                        string key = field.getAttribute("name").ToString();
                        string value = field.getAttribute("value").ToString();
                        UserDetailsManager.SaveUserDetail(userid, key, value);
                    }

                }


                return "{success:true}";
            }
            else
            {
                //如果该用户已经ValleVel内部已经存在，那么就修正一下权限角色

                USERINFO user = BLL.USERManager.GetUserById(userid);
                // The existing record is rewritten with a blank password and the new Chinese name.
                // A non-empty new password is applied separately through ModifyPwd below.
                user.Password = "";
                user.ChineseName = chineseName;
                // A locked account is only logged; its locked state is neither reported to the
                // caller nor changed.
                if (user.Locked)
                {
                    Logger.Log(Logger.LEVEL.INFO, "UserService.asmx>SaveUser", "user:" + user.Name + ",用户锁定状态locked:" + user.Locked);
                }
                BLL.USERManager.ModifyUser(user);

                //设置密码
                if (!string.IsNullOrEmpty(password))
                {
                    BLL.USERManager.ModifyPwd(userid, password);
                }
                int groupid = 0;

                //处理所属用户组
                if (!string.IsNullOrEmpty(groupName))
                {
                    // DelGroupUser2 runs for this user only when a group is named, before the new
                    // membership is added; with no group name the memberships are not touched.
                    BLL.GROUPUSERManager.DelGroupUser2(userid.ToString());
                    //查找这个用户组，如果没找到，则自动创建一个用户组
                    groupid = BLL.GROUPINFOManager.FindAndCreateGroup(groupName);
                    //将用户加入用户组
                    BLL.GROUPUSERManager.AddGroupUser(groupid, userid);
                }
                //设置用户角色
                if (!string.IsNullOrEmpty(roleName))
                {
                    // Unlike the group step, no removal call comes before AddUserRole, so this
                    // path only adds the matched role.
                    List<ROLEADMIN> roles = ROLEADMINManger.GetAllRoles();
                    foreach (var role in roles)
                    {
                        if (roleName.Equals(role.RoleName))
                        {
                            USERROLEManager.AddUserRole(userid, role.RoleID);
                            break;
                        }
                    }


                }
                //处理扩展字段
                if (!string.IsNullOrEmpty(extFields))
                {
                    // The extFields format is the same as for new users, and the fields are saved
                    // against the existing user ID.
                    JsonArray items = (JsonArray)JsonTextParser.ParseText(extFields);
                    foreach (object item in items.Items)
                    {
                        JsonObject field = (JsonObject)item;
                        string key = field.getAttribute("name").ToString();
                        string value = field.getAttribute("value").ToString();
                        UserDetailsManager.SaveUserDetail(userid, key, value);
                    }

                }
                return "{success:true}";
            }



        }
        catch (Exception ex1){
            // After the message and stack trace are logged, the exception message is put into the
            // response text as it stands.
            Logger.Log(Logger.LEVEL.INFO, "UserService.SaveUser", ex1.Message+ex1.StackTrace);
            return "{success:false,msg:"+ex1.Message+"}";
        }

    }



    

}
