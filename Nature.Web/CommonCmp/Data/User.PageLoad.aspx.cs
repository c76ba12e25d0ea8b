/*
 * Serves one endpoint for user-account requests: Page_Load reads the posted "action" field and
 * hands the request to a matching handler, and each handler writes its JSON or JSON-like reply
 * straight into the response. A request with no action but a query-string "code" goes to
 * WeixinToken instead. HandleLoginSuccess takes a user that a caller has already looked up,
 * together with the login form fields. From these it settles a business return code, fills or
 * clears session state, logs the attempt, counts failed tries toward a lockout and writes the
 * login result. SetOnlineTable keeps the application-wide Online and tokenOnline tables under the
 * Application lock, and IssueFormsAuthCookie adds a forms-authentication cookie, but only after a
 * full success.
 */
using Newtonsoft.Json.Linq;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL;
using Nature.Model;
using Nature.Token;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;

public partial class CommonCmp_Data_User : Page
{
    /// <summary>
    /// Dispatches on the exact, case-sensitive value of Request.Form["action"]. An action that
    /// matches no branch, or the empty CheckLoginResult branch, writes nothing to the response,
    /// although the timing check at the end still runs.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {        
        try
        {
            
            // Every request is logged at WARN level with its action before dispatch, so this trace
            // appears even for actions that match nothing.
            Logger.Log(Logger.LEVEL.WARN, "_User.aspx", "trace.action:" + Request.Form["action"]); 
            // Taken before dispatch so the elapsed time below covers the whole handler, including
            // any database work.
            DateTime startTime = DateTime.Now;
            string queryCode = Request.QueryString["code"];
            string action = Request.Form["action"];

            // The callback branch runs only when action is empty and a code is present; a request
            // carrying both an action and a code goes to the action branches instead.
            if (string.IsNullOrEmpty(action) && !string.IsNullOrEmpty(queryCode))//微信授权回调
            {
                WeixinToken();
            }
            else if (action == "getUserListByGroupID")//根据组ID查询所有相同组用户列表
            {
                GetUserListByGroupID();
            }
            else if (action == "checkUserNameIsOnly")//用户名活号是否可以使用
            {
                checkUserNameIsOnly();
            }
            else if (action == "getUserRoles")//获取用户角色列表
            {
                // Each role becomes an object with roleID and roleName. For two roles the reply is
                // {success:true,totalCount:2,data:[{...},{...}]}, and totalCount always equals the
                // array length.
                List<JsonObject> roleList = new List<JsonObject>();
                List<ROLEADMIN> roleLists = ROLEADMINManger.GetAllRoles();
                foreach(ROLEADMIN ra in roleLists)
                {
                    JsonObject roleInfo = new JsonObject();
                    roleInfo.setAttribute("roleID", ra.RoleID);
                    roleInfo.setAttribute("roleName", ra.RoleName);
                    roleList.Add(roleInfo);
                }
                JsonObject result = new JsonObject();
                result.setAttribute("success", true);
                result.setAttribute("totalCount", roleList.Count);
                result.setAttribute("data", roleList.ToArray());
                Response.Write(result.ToString());
            }
            else if (action == "SendPhone")//发送手机短信
            {
                SendMessage();
            }
            else if(action == "sendPhoneCode")
            {
                sendPhoneCode();
            }
            else if (action == "sendMail")//发送系统消息
            {
                sendMail();                
            }
            else if (action == "RegsiterCheck")//发送验证码检查
            {
                RegisterCheck();                
            }    
            else if (action == "PhoneRegsiter")
            {
                PhoneRegister();
            }
            else if (action == "CheckLogin") //登陆
            {
                CheckLogin();
            }
            else if ("LoginFromBralelor".Equals(action))//统一身份认证登陆
            {
                LoginFromBralelor();
            }
            else if ("CheckLoginResult".Equals(action))
            {
                
            }
            else if ("clickLogin".Equals(action)) //第三方执行一键登录
            {
                ClickLogin();
            }
            else if ("GetUserToken".Equals(action))
            {
                GetUserToken();
            }
            else if ("GetUserRecord".Equals(action))
            {
                GetUserRecord();
            }
            else if (action == "bindPhone") //绑定手机号
            {
                bindPhone();
            }
            else if (action == "bindMail") //绑定邮箱
            {
                bindMail();
            }
            else if (action == "checkBind")//检查绑定
            {
                CheckBind();
            }
            else if (action == "ThirdLogin") //第三方登录
            {
                ThirdLogin();
            }
            else if (action == "bindAccount") //绑定账号
            {
                bindAccount();
            }
            else if (action == "cancelAccountBind") //删除账号绑定
            {
                // The password is taken from "P" and falls back to "pwd" when P is empty; if both
                // are absent, ToString on null throws and the catch block below handles it.
                string passWord = Request.Form["P"];
                if (string.IsNullOrEmpty(Request.Form["P"]))
                {
                    passWord = Request.Form["pwd"].ToString();
                }

                // The password is checked again against the logged-in user's account name before
                // anything is unbound, so a valid session alone is not enough.
                int uid = LoginChecker.GetUserID();
                String userAccount = USERManager.GetUserById(uid).Name;
                bool isOk = USERManager.checkUser(userAccount, passWord);
                if (isOk)
                {
                    // Both the QQ and the WeiXin bindings are removed together; there is no way to
                    // remove just one of them.
                    USERManager.cancelAccountBind(uid, (int)AccountExtendType.QQ);
                    USERManager.cancelAccountBind(uid, (int)AccountExtendType.WeiXin);
                    // The reply is JsonUtil.JSONTRUE or JSONFALSE, depending only on whether the
                    // password check passed.
                    Response.Write(JsonUtil.JSONTRUE);
                }
                else
                {
                    Response.Write(JsonUtil.JSONFALSE);
                }
            }
            else if (action == "cancelPhoneBind") //删除账号绑定手机
            {
                // Same password re-check as the account unbinding above, but with no "pwd"
                // fallback, and it then removes only the binding of type 1.
                string passWord = Request.Form["P"];
                int uid = LoginChecker.GetUserID();
                String userAccount = USERManager.GetUserById(uid).Name;
                bool isOk = USERManager.checkUser(userAccount, passWord);
                if (isOk)
                {
                    USERManager.cancelAccountBind(uid, 1);
                    Response.Write(JsonUtil.JSONTRUE);
                }
                else
                {
                    Response.Write(JsonUtil.JSONFALSE);
                }
            }
            else if (action == "IsBindPhone")
            {
                // Replies true only when the logged-in user exists and has a non-empty Mobile; an
                // unknown user id gives false rather than an error.
                int uid = LoginChecker.GetUserID();
                USERINFO u = USERManager.GetUserById(uid);
                if (u != null && !string.IsNullOrEmpty(u.Mobile))
                {
                    Response.Write(JsonUtil.JSONTRUE);
                }
                else
                {
                    Response.Write(JsonUtil.JSONFALSE);
                }
            }
            else if (action == "appAutoLogin") //自动登录
            {
                appAutoLogin();
            }
            else if (action == "phoneIsExist") //手机号是否存在
            {
                phoneIsExist();
            }
            else if (action == "checkMultiServer") //检查多节点
            {
                checkMultiServer();
            }
            else if (action == "checkVerificationCode")
            {
                checkVerificationCode();
            }
            else if (action == "checkMailCode")
            {
                checkMailCode();
            }
            else if ("findPasswordByPhone".Equals(action))//通过手机找回密码密码
            {
                FindPasswordByPhone();
            }else if("findPassword".Equals(action))
            {
                FindPassword();
            }
            else if (action == "updatePassword") //修改密码
            {
                UpdatePassword();
            }
            else if (action == "weixinlogin")
            {
                CheckWeixin();
            }else if (action == "getTBarDisabled") //用户相关功能权限
            {
                getTBarDisabledByModuleID();
            }
            else if (action == "getLoginUserInfo")//查询登录用户信息
            {
                getLoginUserInfo();
            }
            else if (action == "logout" || action == "loginOut")//退出登录
            {
                Logout();
            }
            else if (action == "checkLoginUserOldPwd")//验证当前登录用旧密码
            {
                checkLoginUserOldPwd();
            }
            else if (action == "saveLoginUserEidtPwd")//当前登录用保存修改密码
            {
                saveLoginUserEidtPwd();
            }
            else if (action == "loadLoginUserInfo") //加载当前登录用户的详细信息
            {
                LoadLoginUserInfo();
            }
            else if (action == "saveLoginUserEditInfo") //保存当前登录用户的编辑的详细信息
            {
                saveLoginUserEditInfo();
            }
            else if (action == "checkUserCodeIsOnly") //验证用户编码是否唯一
            {
                checkUserCodeIsOnly();
            }
            else if (action == "uploadExcelForImportUsers")
            {
                uploadExcelForImportUsers();
            }
            else if (action == "getMappingListFormExcel") //获取excel中的映射
            {
                getMappingListFormExcel();
            }else if(action == "getMappingGroupName")
            {
                GetMappingGroupName();
            }
            else if (action == "getSourceFieldNamesFormExcel") //获取excel中的映射
            {
                getSourceFieldNamesFormExcel();
            }
            else if (action == "importUsersFromExcel") //将excel中的数据导入到用户库中
            {
                // With startThread "true" a background import is started; any other value polls
                // progress through ResponseExportUsersDetails. A missing field throws on ToString
                // and ends in the catch block.
                if (Request.Form["startThread"].ToString() == "true")
                {
                    ImportUserThread implThread = new ImportUserThread();
                    // The page itself is handed to the worker, which runs after this request's
                    // thread moves on.
                    implThread.g = this;
                    // Group ids and group mappings default to empty strings, so the worker never
                    // receives null for them.
                    implThread.groupIDs = string.Empty;
                    implThread.groupMappingArr = string.Empty;
                    if (Request.Form["groupIDs"] != null)
                    {
                        implThread.groupIDs = Request.Form["groupIDs"];
                    }
                    if (Request.Form["groupMappingArr"] != null)
                    {
                        implThread.groupMappingArr = Request.Form["groupMappingArr"];
                    }
                    implThread.mappingArr = Request.Form["mappingArr"].ToString();
                    // The uploaded file name must already be in Session["fileName"]; if it is
                    // absent, ToString on null throws before any thread starts.
                    implThread.fileName = Session["fileName"].ToString();
                    implThread.para = new Dictionary<string, object>();
                    // Each flag is added to para only when it was posted, so the worker must treat
                    // a missing key as "not set". Convert.ToBoolean accepts "true" or "false" in
                    // any letter case and throws FormatException on other text.
                    if (!string.IsNullOrEmpty(Request.Form["IsUpdateUserinfo"]))
                    {
                        implThread.para.Add("IsUpdateUserinfo", Convert.ToBoolean(Request.Form["IsUpdateUserinfo"]));
                    }
                    if (!string.IsNullOrEmpty(Request.Form["IsUpdateGroup"]))
                    {
                        implThread.para.Add("IsUpdateGroup", Convert.ToBoolean(Request.Form["IsUpdateGroup"]));
                    }
                    if (!string.IsNullOrEmpty(Request.Form["IsUpdatePassword"]))
                    {
                        implThread.para.Add("IsUpdatePassword", Convert.ToBoolean(Request.Form["IsUpdatePassword"]));
                    }
                    if (!string.IsNullOrEmpty(Request.Form["IsUpdateExcel"]))
                    {
                        implThread.para.Add("IsUpdateExcel", Convert.ToBoolean(Request.Form["IsUpdateExcel"]));
                    }
                    if (!string.IsNullOrEmpty(Request.Form["AddGroup"]))
                    {
                        implThread.para.Add("AddGroup", Convert.ToBoolean(Request.Form["AddGroup"]));
                    }
                    // PasswordPrefix and DefaultRoleID are passed on as raw strings without
                    // conversion.
                    if (!string.IsNullOrEmpty(Request.Form["PasswordPrefix"]))
                    {
                        implThread.para.Add("PasswordPrefix", Request.Form["PasswordPrefix"]);
                    }
                    if (!string.IsNullOrEmpty(Request.Form["DefaultRoleID"]))
                    {
                        implThread.para.Add("DefaultRoleID", Request.Form["DefaultRoleID"]);
                    }
                    // The importing user comes from the session; when LoginUserID is absent,
                    // Convert.ToInt32(null) yields 0.
                    implThread.userID = Convert.ToInt32(Session["LoginUserID"]);
                    implThread.userIP = Request.UserHostAddress;
                    ThreadStart threadStart = new ThreadStart(implThread.ExportUsersThread);
                    // The thread is kept in the session, so it stays reachable from later requests
                    // of the same session while the import runs.
                    Session["thread"] = new Thread(threadStart);
                    ((Thread)Session["thread"]).Start();
                    // Answers at once with a JSON-like literal whose keys are not quoted, while
                    // the import keeps running in the background.
                    Response.Write("{success:true,start:true }  ");
                }
                else
                {
                    ResponseExportUsersDetails();
                }
            }
            else if (action == "delImportExcel") //删除导入的Excel
            {
                delImportExcel();
            }
            else if (action == "getSurveTeachersList") //获取有调查权限表的人员列表
            {
                GetRightsItemJson();
            }
            else if (action == "getUserPic") 
            {
                GetUserPic();
            }
            else if (action == "regUserSave")
            {
                // An empty or missing regPage selects RegUserSave; any non-empty value selects
                // RegUserSave_Nature.
                string regPage = Request.Form["regPage"];
                if (string.IsNullOrEmpty(regPage))
                {
                    RegUserSave();
                }
                else
                {
                    RegUserSave_Nature();
                }
            }
            else if (action == "getAuthorCourse")//查询编码人教材ID
            {
                // Picks the first course in the list and then replaces it with the course whose id
                // equals DefaultCourseID. For courses [A id 5, B id 8] and a default of 8 the
                // reply names B; for a default of 0 it names A.
                int userID = 0, subID = 0, courseID = 0;
                string courseName = string.Empty;
                userID = Convert.ToInt32(Session["LoginUserID"]);
                USERINFO userinfo = USERManager.GetUserById(userID);
                List<COURSE> courseList = COURSEManager.GetCoursesByUserID(userID);
                // Fails only when the user has no default course and also has no courses at all.
                if (userinfo.DefaultCourseID == 0 && (courseList.Count == 0 || courseList == null))
                {
                    //没有默认课程和默认课程为空
                    Response.Write("{success:false,subID:0,courseID:0,courseName:\"\"}");
                }
                else
                {
                    //有默认课程
                    courseName = string.Empty;
                    courseID = 0;
                    subID = 0;
                    // A default course id without any courses in the list still ends in the false
                    // reply in the else branch below.
                    if (courseList.Count > 0 && courseList != null)
                    {
                        int index = 0;
                        foreach (COURSE cour in courseList)
                        {
                            if (index == 0)
                            {
                                courseName = cour.Name;
                                courseID = cour.CourseID;
                                subID = cour.KeySubjectID;
                            }
                            if (cour.CourseID == userinfo.DefaultCourseID)
                            {
                                courseName = cour.Name;
                                courseID = cour.CourseID;
                                subID = cour.KeySubjectID;
                                break;
                            }
                            index++;
                        }
                        // The reply is built by string concatenation, and courseName is placed
                        // between the quotes exactly as stored.
                        Response.Write("{success:true,subID:" + subID + ",courseID:" + courseID + ",courseName:\"" + courseName + "\"}");
                    }
                    else
                    {
                        Response.Write("{success:false,subID:0,courseID:0,courseName:\"\"}");
                    }
                }
            }
            else if (action == "getUserLoginID")//查询登录人
            {
                // Reads the login id from the session and the name from the user record; the reply
                // has unquoted keys.
                int userID = Convert.ToInt32(Session["LoginUserID"]);
                USERINFO userinfo = USERManager.GetUserById(userID);
                Response.Write("{UserLoginID:" + userID + ",UserLoginName:\"" + userinfo.Name + "\"}");
            }
            else if (action == "loadRoleList") //加载角色列表
            {
                LoadRoleList();
            }
            else if (action == "getUserPhotosList")
            {

                getUserPhotosList();
            }
            else if (action == "checkSingleLogin")
            {
                CheckSingleLogin();
            }else if("CheckExamLogin".Equals(action))
            {
                CheckExamLogin();
            }else if("CheckUserBindMobile".Equals(action))
            {
                // The UserBindMobile config is read as a boolean and defaults to true when the
                // value is missing or cannot be converted.
                bool bind= Nature.BLL.ConfigManager.Convert2Boolean(Nature.BLL.ConfigManager.GetConfig("UserBindMobile"), true);
                JsonObject json = new JsonObject();
                json.setAttribute("UserBindMobile",bind);
                Response.Write(json.ToString());
            }
            else if ("SimpleLogin".Equals(action))
            {
                SimpleLoginByName();
            }

            
            // Only requests slower than 50 ms are logged, together with their action name, for
            // example "spell:73.2,CheckLogin".
            TimeSpan elapsed = DateTime.Now - startTime;
            if (elapsed.TotalMilliseconds > 50)
            {
                Logger.Log(Logger.LEVEL.WARN, "_User.aspx", "spell:" + elapsed.TotalMilliseconds.ToString()+","+ action);
            }

        }
        catch (Exception ex)
        {
            // Any exception in a handler ends here; the Error response header is added and
            // anything already written to the response stays, so the client may get a partial
            // body.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "_User.aspx", ex.Message + "\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// 验证成功后，设置相关
    /// </summary>
    /// <param name="user"></param>
    /// <param name="form"></param>
    private void HandleLoginSuccess(USERINFO user,Dictionary<string,string> form)
    {        
        // pluginName comes from ConfigManager, while plugin below comes from web.config
        // AppSettings; the checks compare each to a different string form.
        string pluginName = ConfigManager.GetConfig("PluginName");
        // The Dictionary indexer throws KeyNotFoundException for a missing key, so callers must
        // put every one of these keys into form, even when the value is empty.
        string userName = form["username"];
        string password = form["password"];
        string verifyCode = form["code"];
        string loginType = form["type"];
        string deviceUUID = form["device_uuid"];
        string deviceID = form["deviceid"];
        string deviceModel = form["device_model"];
        string appVersion = form["appVersion"];
        string deviceType = form["deviceType"];
        string deviceModel2 = form["deviceModel"];
        string osName = form["osName"];
        string osVersion = form["osVersion"];
        string browserName = form["browserName"];
        string browserVersion = form["browserVersion"];
        string token = string.Empty;
        // Starts as a failure and becomes success only inside the check for a found, unlocked
        // user; every later step can only downgrade it or swap it for another code.
        int returnCode= BusinessErrorCode.ERROR_USER;
        bool bind = false;
        Logger.Log(Logger.LEVEL.ERROR, "调试HandleLoginSuccess", "step1");
        string userMobile = string.Empty;
        string wexinno = string.Empty;
        string qqno = string.Empty;
        string trueName = string.Empty;
        // A null user and a locked user are treated the same way: both go to the failure branch
        // below.
        if (user != null && !user.Locked)
        {
            JWTToken jt = new JWTToken();
            // The token is created before the type and role checks, but it is returned to the
            // client only on a full success.
            token = jt.CreateToken(user.UserID, user.Name, deviceID);
            returnCode = BusinessErrorCode.LOGIN_SUCESS;
            Session["BranchGroupID"] = user.BranchGroupID;
            int uid = user.UserID;
            userMobile = user.Mobile;
            wexinno = user.WEIXIN;
            qqno = user.QQ;
            trueName = user.ChineseName;

            //开启首次绑定密码状态
            bool OpenFirstLoginModifyPwd = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenFirstLoginModifyPwd"), false);
            // When first-login password change is on and the user has never been contacted, code 9
            // is set and the user id is kept in two session keys so a later reset step can find
            // it.
            if (OpenFirstLoginModifyPwd)
            {
                if (user.LastContacted == null)
                {
                    returnCode = 9;
                    Session["Checked_UserID"] = uid;
                    Session["ResetPassword_First_UserID"] = uid;
                }
            }


            // The login ids are set before the role checks so the code below can read them; every
            // non-success outcome removes them again further down.
            Session[SessionList.LoginUserID] = uid;
            Session[SessionList.Practice_LoginUserID] = uid;
            Session["RightItems"] = null;
            Logger.Log(Logger.LEVEL.TRACE, "调试登陆", "SessionID:" + Session.SessionID + "用户登陆" + uid);

            Logger.Log(Logger.LEVEL.ERROR, "调试HandleLoginSuccess", "step4");
            ActionParams ap = new ActionParams(0);
            string plugin = System.Configuration.ConfigurationManager.AppSettings["Plugin"];
            // action is the human-readable text written to the user log; its wording depends on
            // the login type and on the device details.
            string action = "用户登录";
            if ("mobile".Equals(loginType))
            {
                action = "移动端登录";
            }
            else if ("app".Equals(loginType))
            {
                action = "手机APP登录";
                // For app logins, the mere presence of a verifyCode key, whatever its value, marks
                // the attempt as SMS quick login.
                if (form.ContainsKey("verifyCode"))
                {
                    action = "手机APP短信快速登录";
                }
                // An app login without a device UUID is relabeled as a mobile login, and its
                // device model and version are taken from the User-Agent through GetBrowserInfo.
                if (!string.IsNullOrEmpty(deviceUUID))
                {
                    action = action + ",设备唯一标示:" + deviceUUID + ",设备型号:" + deviceModel + ",APP版本:" + appVersion;
                }
                else
                {
                    action = "移动端登录";
                    string[] device = GetBrowserInfo(Request.UserAgent);
                    action = action + ",设备唯一标示:无,设备型号:" + device[0] + ",版本:" + device[1];
                }
                //检查是否开启APP权限
                bool isOpenAppRight = false;
                // The Modules config is a JSON object; app access needs its "APP" key to be true.
                // A missing config value or missing key leaves isOpenAppRight false and yields
                // NO_RIGHT.
                string modules = ConfigManager.GetConfig("Modules");
                if (!string.IsNullOrEmpty(modules))
                {
                    JsonObject jobj = (JsonObject)JsonTextParser.ParseText(modules);
                    if (jobj.ContainsKey("APP"))
                    {
                        isOpenAppRight = Convert.ToBoolean(jobj.getAttribute("APP"));
                    }
                }
                // For this plugin value, a user with BranchGroupID above 0 gets the branch's App
                // setting instead of the global one, and a branch with no module record means no
                // app access.
                if ("Nature.Plugin.ValleVelPlugin".Equals(plugin))
                {
                    if (user.BranchGroupID > 0)
                    {
                        Branch_Modules bm = BranchModulesManager.GetBranchModules(user.BranchGroupID);
                        if (bm != null)
                        {
                            isOpenAppRight = Convert.ToBoolean(bm.App);
                        }
                        else
                        {
                            isOpenAppRight = false;
                        }
                    }
                }
                if (!isOpenAppRight)
                {
                    returnCode = BusinessErrorCode.NO_RIGHT;
                }
            }else if("client".Equals(loginType))
            {
                action = "Windows客户端登录";
                if (!string.IsNullOrEmpty(deviceUUID))
                {
                    action = action + ",设备唯一标示:" + deviceUUID + ",版本:" + appVersion;
                }
            }
            else
            {
                // Every type not handled above, including empty, admin and practice, is logged as
                // a Web login with device data from the User-Agent.
                action = "Web登录";
                if ("bralelor".Equals(loginType))
                {
                    action = "示例大学，统一身份认证登录";
                }
                string[] device = GetBrowserInfo(Request.UserAgent);
                deviceID = form["deviceid"];
                // An empty device id is logged as the literal "无".
                if(string.IsNullOrEmpty(deviceID))
                {
                    deviceID = "无";
                }
                action = action + "," + "设备唯一标示:" + deviceID + ",设备型号:" + device[0] + ",版本:" + device[1];
            }

            if (!string.IsNullOrEmpty(osName))
            {
                action = action + ",操作系统：" + osName + " " + osVersion;
            }
            Logger.Log(Logger.LEVEL.ERROR, "调试HandleLoginSuccess", "step5"+action);
            // Only non-client logins that are still successful at this point are written to the
            // user log, so code 9 and NO_RIGHT attempts are not logged here.
            if (!"client".Equals(loginType) && returnCode== BusinessErrorCode.LOGIN_SUCESS)
            {
                USERLOGManager.InsertUserLog(uid, System.DateTime.Now, Request.UserHostAddress, UserLogAction.User_Login, action); //记录日志
            }

            // An empty type or "admin" means a back-office login, which refuses users whose only
            // role is -1. Roles [-1] give ERROR_USER, while roles [-1, 3] pass.
            if (loginType == "" || "admin".Equals(loginType)) //后台登陆
            {
                int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                List<int> roles = USERROLEManager.GetRoles(userID);
                if (roles.Count == 1 && roles[0] == -1)
                {
                    returnCode = BusinessErrorCode.ERROR_USER;
                    Logger.Log(Nature.Common.Logger.LEVEL.WARN, "CheckLogin", "用户" + userID
                        + "," + user.Name + "非管理员身份尝试后台登录。");
                }
            }
            else
            {
                int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                // For other login types, when UserAdmin_DefaultRoleStudent is false the user must
                // hold role -1, otherwise the code becomes ERROR_USER.
                bool defaultRoleStudent = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.UserAdmin_DefaultRoleStudent), true);
                if (!defaultRoleStudent)
                {
                    List<int> roles = USERROLEManager.GetRoles(userID);
                    if (!roles.Contains(-1))
                    {
                        returnCode = BusinessErrorCode.ERROR_USER;
                    }
                }
            }
            // bind becomes the isExaming flag in the reply: false for this plugin value, true for
            // every app login, and otherwise taken from USERManager.IsInExaming.
            if ("Nature.Plugin.CALMEVOPlugin".Equals(plugin))
            {
                bind = false;
            }
            else
            {
                if ("app".Equals(loginType))
                {
                    bind = true;
                }
                else
                {
                    bind = USERManager.IsInExaming(Convert.ToInt32(Session[SessionList.LoginUserID]));
                }
            }
        }
        else
        {

            // On failure the stored check code is cleared; when User_RecordLoginFail is on, a log
            // row is written with user id 0 and the attempted name.
            returnCode = BusinessErrorCode.ERROR_USER;
            Session["CheckCode"] = null;
            bool recordLoginFail= ConfigManager.GetBoolean("User_RecordLoginFail",false);
            if (recordLoginFail)
            {
                USERLOGManager.InsertUserLog(0, System.DateTime.Now, Request.UserHostAddress, UserLogAction.User_Login, "用户" + form["username"] + "登陆失败，用户名或密码错误！");

            }
            Logger.Log(Logger.LEVEL.WARN, "CheckLogin", "用户" + form["username"] + "登陆失败，用户名密码错误"+"。"+ "ADDRESS:" + Request.UserHostAddress);
        }
        string dtString = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        string loginCode = "";
        // The extra success steps run only if no check above has changed the code; the session
        // login id set earlier is what LoginChecker reads here.
        if (returnCode == BusinessErrorCode.LOGIN_SUCESS)
        {
            //直接计算出用来显示的用户码
            loginCode = BLLUtil.GetMD5Hash(user.Name + ",logintime:" + System.DateTime.Now.ToString("yyyy-MM-dd"));
            int userID = LoginChecker.GetUserID();
            USERManager.ModifyLastContacted(userID); //最后登录时间
            // Online maps the user id to the current session id and tokenOnline maps it to the new
            // token. A second login by the same user overwrites both entries.
            SetOnlineTable("Online", user.UserID, Session.SessionID);

            Thread.Sleep(50);
            SetOnlineTable("tokenOnline", user.UserID, token);

            // CheckWeakPasswordStatus may replace the success code. Only a result that is still
            // success goes on to the multi-verify check, and a weak-password result records the
            // user for the reset step.
            returnCode = CheckWeakPasswordStatus(loginType, user, password);//检查弱密码状态。
            if (returnCode == BusinessErrorCode.Login_Password_WeakPassword)
            {
                Session["ResetPassword_Weak_UserID"] = user.UserID;
            }
            if (returnCode == BusinessErrorCode.LOGIN_SUCESS)
            {
                returnCode = CheckMultiVerifyStatus(loginType, user);
            }

            if (returnCode == BusinessErrorCode.LOGIN_SUCESS) //登陆成功,错误次数清0
            {
                Session["errCount"] = 0;
                loginCode = BLLUtil.GetMD5Hash(user.Name + ",logintime:" + System.DateTime.Now.ToString("yyyy-MM-dd"));
            }
        }
        else
        {
            // A failure keeps the login id only for code 9, but the general cleanup further down
            // removes it anyway for every non-success code.
            if (returnCode != 9)
            {
                Session.Remove(SessionList.LoginUserID);
            }

        }


        string loginName = form["username"];
        bool openLockState = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenPassword_Locked"), false);
        // The counter is per session: the first ERROR_USER sets it to 0 and each later one adds 1.
        // With the default limit of 5, the sixth failure in a row reaches 5 and triggers the lock.
        if (returnCode == BusinessErrorCode.ERROR_USER)  //错误次数处理
        {
            if (Session["errCount"] == null)
            {
                Session["errCount"] = 0;
            }
            else
            {
                Session["errCount"] = Convert.ToInt32(Session["errCount"]) + 1;
            }
        }

        string extraMsg = "";

        // The lockout looks up the account by the submitted name, not by the user argument;
        // unknown or already locked accounts are not counted down.
        USERINFO userinfo = USERManager.GetUserByName(loginName);
        if (userinfo != null && !userinfo.Locked)
        {
            int accountUserID = userinfo.UserID;
            if (openLockState)
            {
                string lockedTimes = ConfigManager.GetConfig("OpenPassword_LockedTimes");
                // The limit defaults to 5 unless OpenPassword_LockedTimes holds a number. A
                // non-numeric value throws in Convert.ToInt32.
                int times = 5;
                if (!string.IsNullOrEmpty(lockedTimes))
                {
                    times = Convert.ToInt32(lockedTimes);
                }
                if (Convert.ToInt32(Session["errCount"]) >= times)
                {
                    returnCode = BusinessErrorCode.Login_AccountLocked;
                    // The account is locked through ModifyLockeState with -1, and the lock is
                    // written to the user log with the limit that was hit.
                    USERManager.ModifyLockeState(accountUserID.ToString(), -1);
                    string clientip = Request.UserHostAddress;

                    USERLOGManager.InsertUserLog(accountUserID, System.DateTime.Now, clientip, UserLogAction.Password_CheckLocked, "输错密码" + times + "次，已锁定");
                    bool showReset = ConfigManager.GetBoolean("Show_ResetPassword", false);
                    extraMsg = "多次密码错误，账号被锁定！";
                    if (showReset)
                    {
                        extraMsg = extraMsg + "您可以尝试点击“忘记密码”，通过用手机找回密码!";
                    }
                }
                else
                {
                    // The warning appears once three or fewer tries are left. With a limit of 5
                    // and a counter of 2 the message says three more wrong passwords will lock the
                    // account.
                    int remainingTimes = times - Convert.ToInt32(Session["errCount"]);
                    if (remainingTimes <= 3)
                    {
                        extraMsg = "用户名密码错误！再输错" + remainingTimes + "次密码，账号将被锁定！";
                    }
                }
            }
        }


        //weak password
        if (returnCode != BusinessErrorCode.LOGIN_SUCESS)
        {
            Session.Remove(SessionList.LoginUserID);
            Session.Remove(SessionList.Practice_LoginUserID);
        }
        // The final code and the login type stay in the session so later requests can see how this
        // attempt ended.
        Session["Checked_Login_ErrorCode"] = returnCode;
        Session["LoginType"] = loginType;

        //返回结果
        JsonObject jo = new JsonObject();

        jo.setAttribute("success", returnCode == BusinessErrorCode.LOGIN_SUCESS);
        // User details are sent for success and for intermediate codes that still need a follow-up
        // step, such as multi-verify, code 9 and weak password, as well as for code 12.
        if (returnCode == BusinessErrorCode.LOGIN_SUCESS ||
            returnCode == BusinessErrorCode.Login_MultiVerify ||
            returnCode == 9 ||
            returnCode == BusinessErrorCode.Login_Password_WeakPassword ||
            returnCode == 12
            )
        {
            jo.setAttribute("loginCode", loginCode);
            jo.setAttribute("loginTime", dtString);
            jo.setAttribute("isExaming", bind);
            jo.setAttribute("userID", user.UserID);
            jo.setAttribute("userName", loginName);
            jo.setAttribute("trueName", user.ChineseName);
            jo.setAttribute("Mobile", userMobile);
            jo.setAttribute("Weixin", wexinno);
            jo.setAttribute("QQ", qqno);
            // The token is sent only on a full success; for the other codes in this set both
            // session ids are cleared again.
            if (returnCode == BusinessErrorCode.LOGIN_SUCESS)
            {
                jo.setAttribute("oauth", token);
            }
            else
            {
                Session[SessionList.LoginUserID] = null;
                Session[SessionList.Practice_LoginUserID] = null;
            }
            //补充返回数据
            if (loginType == "" || "admin".Equals(loginType))//后台登陆
            {
                // For codes other than success the session id was cleared just above, so here
                // userid is 0 and the roles are looked up for id 0.
                int userid = Convert.ToInt32(Session[SessionList.LoginUserID]);
                List<int> roles = USERROLEManager.GetRoles(userid);
                // The tick count makes the URL different on every login.
                string url = "index.html?t=" + DateTime.Now.Ticks;
                if (roles.Count == 1 && roles[0] == -1)
                {
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "_User.aspx>CheckLogin", "学生穿越到教师界面UI");//学生穿越到教师界面
                }
                else
                {
                    // The UI mode is chosen as the user's own UI_MODE, else the Default_UIMODE
                    // setting, else "EXTUI" for this plugin name. EXTUI switches the target to
                    // default.aspx?ui=ext.
                    string uimode = ConfigManager.GetConfig(user.UserID, "UI_MODE");
                    string admin_uimode = ConfigManager.GetConfig("Default_UIMODE");
                    if (string.IsNullOrEmpty(uimode))
                    {
                        uimode = admin_uimode;
                    }
                    if ("CALMEVOPlugin".Equals(pluginName))
                    {
                        if (string.IsNullOrEmpty(uimode))
                        {
                            uimode = "EXTUI";
                        }
                    }
                    jo.setAttribute("uimode", uimode);
                    if ("EXTUI".Equals(uimode))
                    {
                        url = "default.aspx?ui=ext";
                    }
                    jo.setAttribute("url", url);
                }
                // For this plugin name, a user without a default branch is sent to
                // SelectBranch.html, replacing any url set above.
                if ("WELSAVANPlugin".Equals(pluginName))
                {
                    //强制单校
                    bool hasDefaultBranch = SelectDefaultBranch_WELSAVAN(user);
                    if (!hasDefaultBranch)
                    {
                        jo.setAttribute("url", "SelectBranch.html");
                    }
                }
            }
            else if ("practice".Equals(loginType))
            {
                // Practice logins go to the exam list when bind is true, otherwise to the student
                // center index.
                if (bind)
                {
                    jo.setAttribute("url", "StudentCenter/exam/examlist.html");
                }
                else
                {
                    jo.setAttribute("url", "StudentCenter/index.html");
                }

            }
        }
        // errCode, extraMsg and msg are always present; msg repeats extraMsg, and ServerVersion
        // and APPVersion are fixed values.
        jo.setAttribute("errCode", returnCode);
        jo.setAttribute("extraMsg", extraMsg);
        jo.setAttribute("msg", extraMsg);
        jo.setAttribute("ServerVersion", true);
        jo.setAttribute("APPVersion", 3);
        // The forms-authentication cookie is added only on a full success, after every check above
        // has run.
        if (returnCode == BusinessErrorCode.LOGIN_SUCESS)
        {
            IssueFormsAuthCookie(user);
        }
        Response.Write(jo.ToString());
   
        Logger.Log(Logger.LEVEL.WARN, "checkLogin"+Session.SessionID, "errCode:" + returnCode);


    }

    /// <summary>
    /// 添加到Application集合(Online、tokenOnline)中，此即添加到应用服务器中；各登录请求同时写入，须加锁
    /// </summary>
    private void SetOnlineTable(string name, object key, object value)
    {
        // Concurrent logins share these Application tables; the lock spans both creating the table
        // and writing to it, so no two requests can each create a separate table.
        Application.Lock();
        try
        {
            // The table is created on first use and stored under the given name, so later callers
            // find the same instance.
            Hashtable table = Application[name] as Hashtable;
            if (table == null)
            {
                table = new Hashtable();
                Application[name] = table;
            }
            // The indexer adds or overwrites the entry, so each key keeps only its latest value.
            table[key] = value;
        }
        finally
        {
            Application.UnLock();
        }
    }

    /// <summary>
    /// Builds an encrypted forms-authentication ticket for the user and adds it as a cookie to this
    /// response.
    /// </summary>
    private void IssueFormsAuthCookie(USERINFO user)
    {
        // Version 1 ticket named by the account name, valid for 60 minutes from now, not
        // persistent, with the user id as a string in UserData.
        FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, user.Name,
            DateTime.Now, DateTime.Now.AddMinutes(60),
            false, user.UserID.ToString());
        // FormsAuthentication.Encrypt protects the ticket with the application's machine key
        // settings.
        string userInfo = FormsAuthentication.Encrypt(ticket);
        // The cookie uses the configured forms cookie name and sets no Expires value, so browsers
        // keep it only for the current browser session.
        Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, userInfo));
    }

}
