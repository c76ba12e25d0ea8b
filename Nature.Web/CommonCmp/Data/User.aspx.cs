/*
 * Handles the account requests of one ASP.NET page: sending a mail verification code, registering
 * users, serving user photos, listing users, checking whether a user name is taken, and logging
 * in. Results are written straight to the response, mostly as JSON objects with a success flag and
 * optional errCode and msg. Session state is shared across requests: sendMail stores CheckCode and
 * username_checkcode, which CheckLogin later checks and clears. CheckLogin and LoginFromBralelor
 * run a similar series of branch, lockout and online-limit checks, then both hand a user (possibly
 * null) and a map of device fields to HandleLoginSuccess.
 */
using Newtonsoft.Json;
using Nature;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.Common.Security;
using Nature.Model;
using Nature.Token;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Data;
using System.Web.Security;
using System.Security.Cryptography;

using Nature.Plugin;
using System.Linq;
using LEVEL = Nature.Common.Logger.LEVEL;

public partial class CommonCmp_Data_User : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Looks up the user named in the request and, if that user has a mail address, mails a
    /// six-digit code. If the user is unknown or has no mail, it writes a failure object and
    /// returns early. The code is stored in session together with the requested name, so a later
    /// CheckLogin with verifyCode can accept it only for that same name. It is also cached per user
    /// ID.
    /// </summary>
    private void sendMail() {
        string name= Request["name"];
        USERINFO user = USERManager.GetUserByName(name);
        JsonObject jo = new JsonObject();

        if (null!=user  && !string.IsNullOrEmpty(user.Mail)) //若是存在用户开始发送邮件
        {
            // The code is generated before the mail is sent, so session and cache hold it even
            // when sending fails. A retry overwrites the earlier code.
            string mailCheckNum = RandomNumber().ToString(); 
            // CheckLogin compares the posted verifyCode against this value and removes it after
            // one successful use.
            Session["CheckCode"] =mailCheckNum;
            Session["username_checkcode"] = name;

            CacheHelper.SetCache(user.UserID + "_CheckCode", mailCheckNum);
 
            string content= "尊敬的用户 ，您好！为确保是您本人操作，通过该邮件地址获取验证码验证身份。请在邮箱验证码输入框输入验证码：";           
            content += mailCheckNum;
 
            bool isSend = MailMessager.SendMessage(user.Mail, "云平台账号邮箱验证码",content);
                
            if (isSend == true)
            {
                jo.setAttribute("success", true);
                jo.setAttribute("msg", "发送成功!");
            }
            else {
                jo.setAttribute("success", false);
                jo.setAttribute("msg", "发送失败!");               
            }
            
        }
        else {
            // A missing user and a user with an empty mail address get the same reply, so the
            // response does not show which case applied.
            JsonObject jsondata = new JsonObject();
            jsondata.setAttribute("success",false);
            jsondata.setAttribute("msg", "发送失败!");
            Response.Write(jsondata.ToString());
            return;
        }
        Response.Write(jo.ToString());
    }

    /// <summary>
    /// Builds a six-digit number from 4 cryptographically random bytes. The unsigned value modulo
    /// 899999 falls in 0..899998, and adding 100000 gives 100000..999998. For example, 1000000 %
    /// 899999 = 100001, which returns 200001.
    /// </summary>
    public int RandomNumber() {
        byte[] buffer = new byte[4];
        using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
        {
            rd.GetBytes(buffer);
        }
        return 100000 + (int)(BitConverter.ToUInt32(buffer, 0) % 899999);
    }

    /// <summary>
    /// 主线保存注册用户时，会记录邮箱，号码等信息
    /// </summary>
    private void RegUserSave_Nature() { 
        // Registration reads userName, passWord and trueName from the form, and takes the branch
        // group from session. If the session has no value, Convert.ToInt32(null) gives 0.
        USERINFO dbUser = new USERINFO();
		string userName = Request.Form["userName"];
		string passWord = Request.Form["passWord"];
        string trueName = Request.Form["trueName"];
        dbUser.ChineseName = trueName;
		dbUser.Name = userName;
		dbUser.Password = passWord;
        
        int branchGroupID = Convert.ToInt32(Session[SessionList.BranchGroupID]);
		dbUser.BranchGroupID = branchGroupID;

        //公共的扩展字段处理
        List<UserDetailFields> fieldList = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(branchGroupID);
        // Maps extension field IDs to values. Dictionary.Add throws if the same FieldID is added
        // twice.
        Dictionary<int, string> parms = new Dictionary<int, string>();//扩展字段
        //用于处理扩展字段
        string regPage = Request.Form["regPage"];        
        // regPage must be posted. Personal and Company fill the same three named extension fields
        // and use the email as UserCode. Any other value takes UserCode from the query string,
        // reads fieldID_<id> form values, and creates the account locked.
        if (regPage.Equals("Personal")) {          
            //点击“个人注册”时：
            string companyName = Request.Form["companyName"];
            string email = Request.Form["email"];
            string telNum = Request.Form["telNum"];
            string fixNum = Request.Form["fixNum"];
            dbUser.UserCode = email;
            // Only fields whose Name matches one of the three labels are filled. Other extension
            // fields are left out of parms.
            foreach (UserDetailFields f in fieldList) { 
                if(f.Name.Equals("单位/学校")){
                    parms.Add(f.FieldID, companyName);
                }else if(f.Name.Equals("手机")){
                    parms.Add(f.FieldID, telNum);
                }else if(f.Name.Equals("固定电话")) {
                    parms.Add(f.FieldID, fixNum);
                }
            }

        }else if(regPage.Equals("Company")){//单位
			string companyName = Request.Form["companyName"];
            string email = Request.Form["email"];
            string telNum = Request.Form["telNum"];
            string fixNum = Request.Form["fixNum"];
            dbUser.UserCode = email;
            foreach (UserDetailFields f in fieldList) { 
                if(f.Name.Equals("单位/学校")){
                    parms.Add(f.FieldID, companyName);
                }else if(f.Name.Equals("手机")){
                    parms.Add(f.FieldID, telNum);
                }else if(f.Name.Equals("固定电话")) {
                    parms.Add(f.FieldID, fixNum);
                }
            }
        }else{
            //这里用于处理未来扩展的情况
            dbUser.UserCode = Request.QueryString["code"];
			foreach(UserDetailFields f in fieldList){
				//这里处理最后的扩展字段
				string val = Request.Form["fieldID_" + f.FieldID];
				// Empty posted values are skipped, so they never reach SaveUserDetails.
				if (!System.String.IsNullOrEmpty(val))
				{
					parms.Add(f.FieldID, val);
                }
			} 
            //管理员审核一下,这个默认注册出来只能是测试,管理员审核以后才能使用
            dbUser.Locked = true;
        }    

        // The new ID returned by AddUser links the details, the role and the default courses to
        // this user. Details are saved only when at least one field was collected.
        int newUserID = USERManager.AddUser(dbUser);
        if (parms.Count > 0) {
            UserDetailsManager.SaveUserDetails(newUserID, parms);
        }
        if (regPage.Equals("Personal")) {
            // Only Personal registrations get role -1 and the default courses. Company
            // registrations and others get neither.
            USERROLEManager.AddUserRole(newUserID, -1);//学员

            //新注册学员,默认迎新 Start
			string config = ConfigManager.GetConfig("DefaultCourses");
			// The split happens before the emptiness check, but an empty config skips the loop
			// anyway. Each entry must parse as an integer, or Convert.ToInt32 throws after the
			// user has already been added.
			String[] defaultCourses = config.Split(',');
			if (!System.String.IsNullOrEmpty(config))//不为空时进行添加操作
			{
                foreach (string courseId in defaultCourses)
				{
					CoursesUserManager.AddCourseUser_Student(newUserID, Convert.ToInt32(courseId));
				}
			}
            //新注册学员,默认迎新 End
        }
        // The reply is always JSONTRUE once the method reaches here. Exceptions thrown earlier
        // propagate out of the method.
        Response.Write(JsonUtil.JSONTRUE);
    }

    /// <summary>
    /// Writes the user's stored photo to a file under Temp and returns its relative path as src.
    /// The file name is the MD5 hash of the bytes plus the stored extension, so identical images
    /// share one file and an existing file is not written again. If the photo is missing or empty,
    /// it replies with success false.
    /// </summary>
    private void GetUserPic()
    {
        int userID = Convert.ToInt32(Request.Form["userID"]);
        
        //根据 userId 获取图像路径
        string photoExt = string.Empty;
        byte[] picBytes = USERManager.GetUserPhoto(userID, out photoExt);
        if (picBytes != null && picBytes.Length > 0)
        {
            string localPath = HttpContext.Current.Server.MapPath("~/");
            string marked = BLLUtil.GetMD5Hash(picBytes);
            marked = marked + "." + photoExt;
            // Example: bytes hashing to h with extension png are written to <site
            // root>\Temp\h.png, and the reply carries Temp/h.png.
            string photo_name = Path.Combine(localPath, "Temp\\"+marked);
            try
            {
                if (!File.Exists(photo_name))
                {

                    FileStream fs = File.Create(photo_name);
                    fs.Write(picBytes, 0, picBytes.Length);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // A write failure is only printed to the console. The reply still reports success
                // with the computed path.
                Console.WriteLine(ex.Message);
            }
            JsonObject jo = new JsonObject();
            jo.setAttribute("success", true);
            jo.setAttribute("src", "Temp/"+marked);
            Response.Write(jo.ToString());
            return;
        }
        else {
            JsonObject jo = new JsonObject();
            jo.setAttribute("success",false);
            Response.Write(jo.ToString());
        }

    }

    [Obsolete]
    private string GetURLPic(int userID)
	{
        
        string localPath = HttpContext.Current.Server.MapPath("~/");
        string photo_name = Path.Combine(localPath, "temp\\photo\\uid_" + userID+".jpg");
        
        try {
            if (!File.Exists(photo_name))
            {
                string photoExt = string.Empty;
                byte[] picBytes = USERManager.GetUserPhoto(userID, out photoExt);           
                //写文件到本地
                if (picBytes != null && picBytes.Length > 0)
                {

                    FileStream fs = File.Create(photo_name);
                    fs.Write(picBytes, 0, picBytes.Length);
                    fs.Close();
                  
                    // The file is always named .jpg, whatever photoExt the store returned.
                    return photo_name;
                }
                return "images/login/UserPhoto.jpg";
            }
            return photo_name;
        }
        catch (Exception ee)
        {
            Console.WriteLine(ee.Message);
            return "images/login/UserPhoto.jpg";
        }
		
	}
	/// <summary>
	/// Runs only when CheckUser.checkUserTimeOut returns true; otherwise nothing is written to the
	/// response. The posted groupID, param and searchStr go unchanged to LoadUsersByTeacherUserID,
	/// which writes the result.
	/// </summary>
	private void GetUserListByGroupID()
	{
		try
		{
			if (CheckUser.checkUserTimeOut())
			{
				Logger.Log(LEVEL.SQL, "_User.aspx>getUserListByGroupID", "FORM:" + Request.Form.ToString());
				string groupID = Request.Form["groupID"];
				string searchStr = Request.Form["searchStr"];
                string param = Request.Form["param"];

                LoadUsersByTeacherUserID(groupID, param, searchStr);
			}
		}
		catch (Exception ee)
		{
			// On failure the Error header marks the response, so a client can tell the plain-text
			// message apart from normal output.
			Response.AddHeader("Error", "exception");
			Logger.Log(LEVEL.ERROR, "_User.aspx>getUserListByGroupID", (ee.Message + ee.StackTrace));
			Response.Write("错误信息：" + ee.Message);
		}
	}

    /// <summary>
    /// USERManager.checkUserName returns true when the name is already used. The reply is inverted,
    /// so JSONTRUE means the name is free. userID is passed along as the second argument.
    /// </summary>
    private void checkUserNameIsOnly() {
        string userName = Request.Form["userName"] ;
        string userID = Request.Form["userID"];
        bool isUsered= USERManager.checkUserName(userName,userID);
        if (isUsered)
        {
            Response.Write(JsonUtil.JSONFALSE);
        }
        else {
            Response.Write(JsonUtil.JSONTRUE);
        }
    }

    /// <summary>
    /// Convert.FromBase64String sits outside the try, so malformed Base64 throws to the caller.
    /// Only a failure to get or apply the named encoding falls back to returning the original input
    /// unchanged.
    /// </summary>
    public static string DecodeBase64(string code_type, string code)
    {
        string decode = "";
        byte[] bytes = Convert.FromBase64String(code);
        try
        {
            decode = Encoding.GetEncoding(code_type).GetString(bytes);
        }
        catch
        {
            decode = code;
        }
        return decode;
    }

    /// <summary>
    /// The checks run in a fixed order, and each early return writes its own JSON: CORS header,
    /// mirror restriction, branch selection, error-count lockout, forced app update, URL allow
    /// pattern, old admin names, online limit, captcha, then credentials. Any exception is logged
    /// and echoed as plain text with an Error header.
    /// </summary>
    private void CheckLogin()
    {
        Logger.Log(LEVEL.DEBUG, "CheckLogin" , "FORM:" + string.Join(",", Request.Form.AllKeys));
        try
        {
            //#.前端参数获取及容错或安全验证 Bof.
            
            string loginType = Request["type"];
            // For admin, practice or no type, the request's Origin header is echoed back as the
            // allowed origin. Every other type gets the wildcard.
            if ("admin".Equals(loginType) || "practice".Equals(loginType) || string.IsNullOrEmpty(loginType))
            {
                //这个origin用来修复非正常终止http请求时候后台仍然处理，导致业务逻辑异常的情况
                try
                {
                    string httpOrigin = Request.Headers["origin"];
                    Console.WriteLine(httpOrigin);
                    Response.AddHeader("Access-Control-Allow-Origin", httpOrigin);
                }
                catch (Exception) { }
            }
            else {
                Response.AddHeader("Access-Control-Allow-Origin", "*");
            }

            String serverMode = ConfigManager.GetConfig("ServerMode");
            // In mirror mode, an admin login passes through. Any other login is refused when
            // IsMirrorEnter is configured false; IsMirrorEnter defaults to true. The refusal sets
            // success true with errCode 16.
            if ("mirror".Equals(serverMode))
            {
                //限制访问【镜像】后台的admin无法登录
                if("admin".Equals(loginType))
                {

                }else
                {
                    bool isAllowAccess = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("IsMirrorEnter"), true);
                    if (isAllowAccess == false)
                    {
                        JsonObject jo = new JsonObject();
                        jo.setAttribute("success", true);
                        jo.setAttribute("errCode", (double)16);
                        jo.setAttribute("extraMsg", "限制访问，请重新选择主线服务器，登录系统！");
                        jo.setAttribute("ServerVersion", true);
                        jo.setAttribute("APPVersion", 3d);
                        Response.Write(jo.ToString());
                        return;
                    }
                }
            }

            string url = Request.Url.ToString();
            string pluginName = Nature.BLL.ConfigManager.GetConfig("PluginName");
            //--------------其他插件可能会改写BranchGroupID,故而在插件执行完之后再执行
            string branchCode = "";
            branchCode = Request.Form["BranchCode"];
            if (string.IsNullOrEmpty(branchCode))
            {
                if (pluginName.Contains("ValleVelPlugin"))
                {
                    string pat = @"(http://|https://)(?<prefix>[^.]+).(velnebex|examsite).example";
                    Regex r = new Regex(pat, RegexOptions.IgnoreCase); //强制小写处理
                    Match mc = r.Match(url);
                    if (mc.Success)
                    {
                        branchCode = mc.Groups["prefix"].ToString().ToLower();
                        Nature.Common.Logger.Log(LEVEL.SQL, "CheckLogin", "branchCode:" + branchCode);
                    }
                }
            }

            //安全验证器1--安全判断与登录数统计 Bof. ->验证账号形式合法性
            if (!string.IsNullOrEmpty(branchCode))
            {
                List<Branch_Modules> l = CacheManager.GetCache_ALLBranchs();
                Branch_Modules branch = l.Find(delegate(Branch_Modules p) { return p.BranchName == branchCode; });
                if (branch != null)
                {
                    Session["BranchGroupID"] = branch.BranchGroupID;
                }
            }

            // The lockout triggers only when the session count is strictly greater than the limit.
            // With the default of 20, a count of 21 blocks and 20 does not. This method only reads
            // errCount.
            int wrongTimesLimit = Convert.ToInt32(ConfigManager.GetNumber("Login_WrongTimes", 20));
            int errCount = 0;
            if (Session["errCount"] != null)
            {
                errCount = Convert.ToInt32(Session["errCount"]);
            }
            if (errCount > wrongTimesLimit)
            {
                Logger.Log(LEVEL.ERROR, "CheckLogin", "调试4091，密码错误次数，超过" + wrongTimesLimit + ",返回code11.");
                JsonObject jo = new JsonObject();
                jo.setAttribute("success", false);
                jo.setAttribute("errCode", (double)Errors.LimitAccess);
                if ("app".Equals(loginType))
                {
                    string PWDLOCKTime = "多次登录失败，限制访问。请卸载APP重新安装后再试！";
                    jo.setAttribute("extraMsg", PWDLOCKTime);
                    jo.setAttribute("msg", PWDLOCKTime);
                }
                else {
                    jo.setAttribute("msg", "多次登录失败,请更换设备再试！");
                    jo.setAttribute("extraMsg", "多次登录失败,请更换设备再试！");
                }
                jo.setAttribute("ServerVersion", true);
                jo.setAttribute("APPVersion", 3d);
                Response.Write(jo.ToString());
                return;
            }
	
            string password = string.Empty;
            string userName = string.Empty;
            // GetUserNamePassword returns the user name at index 0 and the password at index 1.
            string[] strs = GetUserNamePassword();
            userName = strs[0];
            password = strs[1];

            //***登录验证时采用的图片验证码,有权限屏蔽掉***
            String code = Request.Form["code"];//图片验证码

            //***登录设备信息获取***
            String type = Request.Form["type"];
            // A posted device_uuid replaces deviceid, so the cache key and map below use the UUID
            // when one is sent.
            String device_uuid = Request.Form["device_uuid"];
            String deviceid = Request.Form["deviceid"];
            if (!string.IsNullOrEmpty(device_uuid)){
                deviceid = device_uuid;
            }
            String device_model = Request.Form["device_model"];
            String appVersion = Request.Form["appVersion"];
            string deviceType = Request.Form["deviceType"];
            string deviceModel = Request.Form["deviceModel"];
            string osName = Request.Form["osName"];
            string osVersion = Request.Form["osVersion"];
            string browserName = Request.Form["browserName"];
            string browserVersion = Request.Form["browserVersion"];

            //APP安装包终止登录验证,后续版本需要强制更新时采用
            if ("app".Equals(type) || "mobile".Equals(type))
            {
                //#.强制APP版本更新
                string version = ConfigManager.GetConfig("ClientVersionCompelUpdate");
                // The forced update applies only to app and mobile types, and only when
                // ClientVersionCompelUpdate is set. A leading v is stripped before parsing.
                // Example: v2.3.1 against 2.4 compares 2.3.1 < 2.4, so the login is refused with
                // errCode 18. A version string that cannot be parsed throws into the outer catch.
                if (!string.IsNullOrEmpty(version))
                {
                    string deviceAppVersion = appVersion;
                    if (appVersion.StartsWith("v"))
                    {
                        deviceAppVersion = appVersion.Substring(1);
                    }
                    Version vDeviceAppVersion = new Version(deviceAppVersion);
                    Version vLimitVersion = new Version(version);
                    if (vDeviceAppVersion.CompareTo(vLimitVersion) < 0)
                    {
                        JsonObject jo = new JsonObject();
                        jo.setAttribute("success", false);
                        jo.setAttribute("errCode", (double)18);
                        jo.setAttribute("ServerVersion", true);
                        jo.setAttribute("msg", "APP版本过期，请升级到"+version+"版本！");               
                        jo.setAttribute("APPVersion", 3d);
                        Response.Write(jo.ToString());
                        Logger.Log(LEVEL.ERROR, "_User.aspx.cs", "APP版本过期,拒绝登录。" + userName);
                        return;
                    }
                }
			}

            if ("app".Equals(type))
            {
                //APP端暂不限制
            }
            else {
                //PC端拦截安全验证
                string urlWhitePattarns = ConfigManager.GetConfig("Login_AdminAccess_URLWhitePattern");
                
                if (!string.IsNullOrEmpty(urlWhitePattarns))
                {
                    // Outside the app type, when Login_AdminAccess_URLWhitePattern is set, the
                    // request URL up to its path must contain that text as a plain substring; it
                    // is not treated as a regex. Otherwise the login is refused.
                    if (!Request.Url.GetLeftPart(UriPartial.Path).Contains(urlWhitePattarns))
                    {
                        JsonObject jo = new JsonObject();
                        jo.setAttribute("success", false);
                        jo.setAttribute("errCode", (double)Errors.LimitAccess);
                        jo.setAttribute("msg", "非法请求，禁止后台登录！请联络系统运维人员！");
                        Response.Write(jo.ToString());
                        return;
                    }
                }
            }
 
            //旧的管理员账号禁止登录
            bool isCheckAdmin = ConfigManager.GetBoolean("Login_IsAdminUserExpired", true);
            // Enabled by default. The three listed names are refused in any letter case, before
            // any password is checked.
            if (isCheckAdmin)
            {
                if ("nature".Equals(userName, StringComparison.CurrentCultureIgnoreCase) ||
                        "admin".Equals(userName, StringComparison.CurrentCultureIgnoreCase) ||
                        "a".Equals(userName, StringComparison.CurrentCultureIgnoreCase))
                {
                    Logger.Log(LEVEL.ERROR, "_User.aspx.cs", "旧的管理员账号限制访问。name:" + userName);
                    JsonObject jo = new JsonObject();
                    jo.setAttribute("success", false);
                    jo.setAttribute("errCode", (double)Errors.LimitAccess);
                    jo.setAttribute("msg", "非法请求！请联络系统运维人员！");
                    Response.Write(jo.ToString());
                    return;
                }
            }

            //#.二、在线人数限制
            int state = 1;
            // The limit applies only when Application["Online"] holds a table. The check is count
            // > limit, so with the default 10000, logins are refused once 10001 or more entries
            // are present. The refusal uses errCode 15.
            Hashtable online = (Hashtable)Application["Online"];
            if (null != online)
            {
                //最大值
                int limit = 10000;
                string ConfigOnlineLimit = ConfigManager.GetConfig("OnlineLimit");
                if (!string.IsNullOrEmpty(ConfigOnlineLimit))
                {
                    limit = Convert.ToInt32(ConfigOnlineLimit);
                }
                if (online.Count > limit)
                {
                    state = 15;
                    JsonObject jo = new JsonObject();
                    jo.setAttribute("success", false);
                    jo.setAttribute("loginCode", "");
                    jo.setAttribute("loginTime", "");
                    jo.setAttribute("isExaming", false);
                    jo.setAttribute("errCode", (double)state);
                    jo.setAttribute("extraMsg", "code:" + state + "，访问人数超过上限！");
                    Response.Write(jo.ToString());
                    return;
                }
            }

            //#.三、用户图片验证码有效性，防爆力检验
            string isShowCheckCode = ConfigManager.GetConfig("ShowCheckCode");
            // The captcha decision is made in sequence. mobile, app and client never need it.
            // Otherwise a ShowCheckCode value of 0 or false turns it off. Unless
            // UI_AlwaysShowCheckCode is true, a posted loginCode also turns it off. A posted
            // verifyCode always turns it back on and replaces code with the mailed code.
            bool isAlwaysShowCheckCode = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("UI_AlwaysShowCheckCode"), false);           
            bool IsShowCaptcha = true;
            if("mobile".Equals(type) || "app".Equals(type) || "client".Equals(type)){
                IsShowCaptcha = false;
            }else if (!string.IsNullOrEmpty(isShowCheckCode))
            {
                if ("0".Equals(isShowCheckCode) || "false".Equals(isShowCheckCode))
                {
                    IsShowCaptcha = false;
                }
            }
            if (isAlwaysShowCheckCode == false) {
                if (!string.IsNullOrEmpty(Request.Form["loginCode"]))
                {
                    IsShowCaptcha = false;
                }                
            }
            if(!string.IsNullOrEmpty(Request.Form["verifyCode"])){
                IsShowCaptcha = true;
                code = Request.Form["verifyCode"];
            }
            
            if (IsShowCaptcha)
            {
                // Check_LEGAL_RequestTimes must pass before the code is compared. If it fails, the
                // method returns after logging and writes nothing itself.
                if (!Check_LEGAL_RequestTimes("checkcode")) {
                    Logger.Log(LEVEL.ERROR, "_User.aspx", "校验码防爆力破解。FORM:" + string.Join(",", Request.Form.AllKeys));
                    return;
                }
                // A mismatch or a missing session code does not return. It sets state to 0, which
                // later makes the user null.
                if (Session["CheckCode"] != null)
                {
                    if (code != Session["CheckCode"].ToString())
                    {
                        state = 0;
                    }
                }
                else {
                    state = 0;
                }
            }

            //#.最后构建账户登录信息数据表
            string formKey = "device_loginForm_" + deviceid;
            Dictionary<string, string> map = new Dictionary<string, string>();
            map.Add("username", userName);
            map.Add("password", password);
            map.Add("deviceid", deviceid);
            map.Add("code", code);
            map.Add("type", type);
            map.Add("device_uuid", device_uuid);
            map.Add("device_model", device_model);
            map.Add("appVersion", appVersion);
            map.Add("deviceType", deviceType);
            map.Add("deviceModel", deviceModel);
            map.Add("osName", osName);
            map.Add("osVersion", osVersion);
            map.Add("browserName", browserName);
            map.Add("browserVersion", browserVersion);
            Cache.Insert(formKey, map, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(10));

            //#.就所有情况进行账户及权限验证
            USERINFO user = null;

            // With a mailed code, no password is checked. The user is loaded only if the code
            // matched (state is not 0) and the name equals the one stored by sendMail, using an
            // ordinal comparison. Both session keys are then removed, so the code works once.
            if (!string.IsNullOrEmpty(Request.Form["verifyCode"])) {
                //验证码需与获取验证码时的账户一致，且仅能使用一次
                object codeUserName = Session["username_checkcode"];
                if (state != 0 && codeUserName != null && string.Equals(userName, codeUserName.ToString(), StringComparison.Ordinal))
                {
                    user = USERManager.GetUserByName(userName);
                    Session.Remove("CheckCode");
                    Session.Remove("username_checkcode");
                }
                Logger.Log(LEVEL.ERROR, "CheckLogin", "PC端手机短信认证登录，待跟踪。");
            }else{
                
                #region 账户密码校验

                //密码合理性校验BOF
                if (!Check_LEGAL_RequestTimes("checkpwd")) {
                    Logger.Log(LEVEL.ERROR, "_User.aspx", "密码验证防暴力破解。FORM:" + string.Join(",", Request.Form.AllKeys));
                    return;
                }
                
                bool readFromAsyncTask = ConfigManager.GetBoolean("Login_CheckFromAsyncTask", false);
                // With state 0, the password is never checked and user stays null. When
                // Login_CheckFromAsyncTask is on, a null user is answered with success true and
                // errCode 20 instead of going to HandleLoginSuccess.
                user = state != 0 ? LoginChecker.GetInstance().CheckLogin(userName, password) : null;
                if (readFromAsyncTask && null==user)
                {
                    if (null == user)
                    {
                        //异步处理时，要求前端更新验证码            
                        JsonObject jo = new JsonObject();
                        jo.setAttribute("success", true);
                        jo.setAttribute("errCode", (double)20);
                        jo.setAttribute("APPVersion", 3d);                
                        Response.Write(jo.ToString());
                        return;
                    }
                }

                #endregion

            }
            
            // Every path that gets this far passes the user through even when it is null, so
            // HandleLoginSuccess receives failed logins as well.
            HandleLoginSuccess(user, map);
        }
        catch (Exception ee)
        {
            Response.AddHeader("Error", "exception");
            Logger.Log(LEVEL.ERROR, "_User.aspx", ee.Message + "\n" + ee.StackTrace);
            Response.Write("错误信息：" + ee.Message);
        }
    }
    /// <summary>
    /// Logs in from an AES-encrypted data field instead of a password. The decrypted JSON supplies
    /// the user name as u and a device value as d. It uses the same branch selection, lockout and
    /// online-limit checks as CheckLogin, without the captcha or brute-force checks. loginType is
    /// fixed, so the app-specific lockout message is never chosen here.
    /// </summary>
    private void LoginFromBralelor()
    {
        string loginType = "bralelor";
        string url = Request.Url.ToString();
        string pluginName = ConfigManager.GetConfig("PluginName");
        string branchCode = "";
        branchCode = Request.Form["BranchCode"];
        if (string.IsNullOrEmpty(branchCode))
        {
            if (pluginName.Contains("ValleVelPlugin"))
            {
                string pat = @"(http://|https://)(?<prefix>[^.]+).(velnebex|examsite).example";
                Regex r = new Regex(pat, RegexOptions.IgnoreCase);
                Match mc = r.Match(url);
                if (mc.Success)
                {
                    branchCode = mc.Groups["prefix"].ToString().ToLower();
                    Nature.Common.Logger.Log(LEVEL.SQL, "CheckLogin", "branchCode:" + branchCode);
                }
            }
        }

        if (!string.IsNullOrEmpty(branchCode))
        {
            List<Branch_Modules> l = CacheManager.GetCache_ALLBranchs();
            Branch_Modules branch = l.Find(delegate(Branch_Modules p) { return p.BranchName == branchCode; });
            if (branch != null)
            {
                Session["BranchGroupID"] = branch.BranchGroupID;
            }
        }

        int wrongTimesLimit = Convert.ToInt32(ConfigManager.GetNumber("Login_WrongTimes", 20));
        int errCount = 0;
        if (Session["errCount"] != null)
        {
            errCount = Convert.ToInt32(Session["errCount"]);
        }
        // Unlike in CheckLogin, the lockout reply is written without a return, and the else branch
        // keeps the rest of the method from running.
        if (errCount > wrongTimesLimit)
        {
            Logger.Log(LEVEL.ERROR, "CheckLogin", "调试4091，密码错误次数，超过" + wrongTimesLimit + ",返回code11.");
            JsonObject jo = new JsonObject();
            jo.setAttribute("success", false);
            jo.setAttribute("errCode", (double)Errors.LimitAccess);
            if ("app".Equals(loginType))
            {
                string PWDLOCKTime = "多次登录失败，限制访问。请卸载APP重新安装后再试！";
                jo.setAttribute("extraMsg", PWDLOCKTime);
                jo.setAttribute("msg", PWDLOCKTime);
            }
            else {
                jo.setAttribute("msg", "多次登录失败,请更换设备再试！");
                jo.setAttribute("extraMsg", "多次登录失败,请更换设备再试！");
            }
            jo.setAttribute("ServerVersion", true);
            jo.setAttribute("APPVersion", 3d);
            Response.Write(jo.ToString());
        }
        else
        {
            // Data是登录账户信息包含:用户账户，设备等
            String data = Request.Form["data"];
            String customNum = ConfigManager.GetConfig("CustomerNumber");
            String AESKeys128bit = "AES_KEY_PLACEHOLDER";
            // The decryption salt combines a fixed prefix with the configured CustomerNumber, so
            // the sender must use the same customer number.
            String salt = "nature" + customNum;
            string value = AESHelper.AESDecrypt(data, AESKeys128bit, salt);
            JsonObject principals_ = new JsonObject(value);//这个方式获取到的UserName等于明文账户

            int state = 1;
            Hashtable online = (Hashtable)Application["Online"];
            if (null != online)
            {
                //最大值
                int limit = 10000;
                string ConfigOnlineLimit = ConfigManager.GetConfig("OnlineLimit");
                if (!string.IsNullOrEmpty(ConfigOnlineLimit))
                {
                    limit = Convert.ToInt32(ConfigOnlineLimit);
                }
                if (online.Count > limit)
                {
                    state = 15;
                    JsonObject jo = new JsonObject();
                    jo.setAttribute("success", false);
                    jo.setAttribute("loginCode", "");
                    jo.setAttribute("loginTime", "");
                    jo.setAttribute("isExaming", false);
                    jo.setAttribute("errCode", (double)state);
                    jo.setAttribute("extraMsg", "code:" + state + "，访问人数超过上限！");
                    Response.Write(jo.ToString());
                    return;
                }
            }

            Dictionary<string, string>  formInfo = GetLoginFormInfo();
            // The form fields are cached for 10 minutes with a sliding expiry. formInfo is the
            // same instance, so the username set below also appears in the cached entry.
            Cache.Insert(AESKeys128bit, formInfo, null, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(10));

            #region 不需要图片验证码校验，也不需要防爆力校验
            string userName = principals_["u"].ToString();//==>userName
            //登录设备信息hash值校验，确保Device不会被改动
            formInfo["username"] = userName;
            String device_uuid_hash = principals_["d"].ToString();
            String formDeviceId = Request["deviceid"];
            // The posted deviceid must equal the d value inside the encrypted payload. A mismatch
            // is refused with success true and LimitAccess under the key code, not errCode. A
            // missing deviceid makes Equals throw, and this method has no catch.
            if (!formDeviceId.Equals(device_uuid_hash)) {
                JsonObject jo = new JsonObject();
                jo["success"] = true;
                jo["msg"] = "非法请求！";
                jo["code"] = Errors.LimitAccess;
                Response.Write(jo.ToString());
                return;
            }
            // The user is loaded by name alone. No password is checked on this path.
            USERINFO user = USERManager.GetUserByName(userName);
            #endregion

            //#------------------------------------用户核验LOGIN
            HandleLoginSuccess(user , formInfo);
        }
    }

    /// <summary>
    /// Builds the same 14 login fields that CheckLogin puts in its map, with device_uuid replacing
    /// deviceid when it is present. Missing form values are stored as null.
    /// </summary>
    private Dictionary<string, string> GetLoginFormInfo() {
        string password = string.Empty;
        string userName = string.Empty;
        
        string[] strs = GetUserNamePassword();
        userName = strs[0];
        password = strs[1];
        
        //***登录验证时采用的图片验证码,有权限屏蔽掉***
        string code = Request.Form["code"];

        //***登录设备信息获取***
        string type = Request.Form["type"];
        string device_uuid = Request.Form["device_uuid"];
        string deviceid = Request.Form["deviceid"];
        if (!string.IsNullOrEmpty(device_uuid))
        {
            deviceid = device_uuid;
        }
        string device_model = Request.Form["device_model"];
        string appVersion = Request.Form["appVersion"];
        string deviceType = Request.Form["deviceType"];
        string deviceModel = Request.Form["deviceModel"];
        string osName = Request.Form["osName"];
        string osVersion = Request.Form["osVersion"];
        string browserName = Request.Form["browserName"];
        string browserVersion = Request.Form["browserVersion"];

        //#.构造最终要登录服务器核验的登录信息hash表
        Dictionary<string, string> map = new Dictionary<string, string>();
        map.Add("username", userName);
        map.Add("password", password);
        map.Add("deviceid", deviceid);
        map.Add("code", code);
        map.Add("type", type);
        map.Add("device_uuid", device_uuid);
        map.Add("device_model", device_model);
        map.Add("appVersion", appVersion);
        map.Add("deviceType", deviceType);
        map.Add("deviceModel", deviceModel);
        map.Add("osName", osName);
        map.Add("osVersion", osVersion);
        map.Add("browserName", browserName);
        map.Add("browserVersion", browserVersion);
        return map;
    }
    
    /// <summary>
    /// Sets the default training view in session for an administrator. Only users in group 0, 2121
    /// or 2122 go through the admin-object lookup; any other user gets their own group as the view
    /// branch, and the method returns true. The return value says whether a single default could be
    /// chosen, or true when Training_IsIgnoreSelectBranch is set for that user.
    /// </summary>
    private bool SelectDefaultBranch_WELSAVAN(USERINFO user)
    {
        //#管理员登录时才需要在这里做默认学校、查看班级的数据才需要默认
        if (user.BranchGroupID == 0
            || user.BranchGroupID == 2121
            || user.BranchGroupID == 2122
            )
        {//当前学校管理员 或者 指定分校管理员

            // The full admin-object table is kept in session. The year, instance and place rows
            // are then filtered out of it by category.
            DataTable dt = AdminObjectsManager.GetAdminObjects(user.UserID);
            Session["Admin_Objects"] = dt;

            DataRow[] dr_year = dt.Select("category='year'");
            DataRow[] dr_ins = dt.Select("category='instance'");
            DataRow[] dr_place = dt.Select("category='place'");

            string defaultBranchID = string.Empty;
            string defalutPlaceIDs = string.Empty;
            bool haveDefault = true;

            //先进行branch  select 
            if (dr_year.Length + dr_ins.Length == 1)
            {
                //数据权限中的场次和批次在权限和显示实际完全同等，故做如下处理
                if (dr_year.Length == 1)
                {
                    defaultBranchID = dr_year[0]["objectid"].ToString();

                }
                if (dr_ins.Length == 1)
                {
                    defaultBranchID = dr_ins[0]["objectid"].ToString();
                }
            }
            else
            {
                //如果年和场次不唯一不能默认显示
                defaultBranchID = user.BranchGroupID + "";//默认学校
                haveDefault = false;
            }

            //#Place的保存
            if (dr_place.Length == 1)
            {
                defalutPlaceIDs = dr_place[0]["objectid"].ToString();
            }
            else
            {
                //如果考场不唯一不能默认显示
                List<int> place_ids = new List<int>();
                if (dr_place.Length > 0)
                {
                    foreach (DataRow drs in dr_place)
                    {
                        place_ids.Add(Convert.ToInt32(drs["objectid"]));
                    }
                    defalutPlaceIDs = Util.Join(place_ids);
                }
                haveDefault = false;
            }


            // Both session values are written before the return value is chosen, so the caller
            // sees them even when false is returned.
            Session["Train_View_BranchID"] = defaultBranchID;
            Session["Train_View_PlaceIDs"] = defalutPlaceIDs;
            Logger.Log(LEVEL.ERROR, "调试：", "默认的branch:" + defaultBranchID + ",places:" + defalutPlaceIDs);
            bool ignoreSelectBranch = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(user.UserID,"Training_IsIgnoreSelectBranch"), false);
            if (ignoreSelectBranch)
            {
                return true;
            }
            else {
                return haveDefault;
            }
        }
        else
        {
            //学校管理员
            Session["Train_View_BranchID"] = user.BranchGroupID;
            return true;
        }
    }

}
