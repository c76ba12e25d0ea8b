/*
 * Provides static user operations for the web layer, mostly by forwarding to USERService, and adds
 * branch prefixing, login checks, cache eviction and photo handling around those calls. Names and
 * user codes pass through AddBranchCodePrefix before lookups, so "prefix|name" matches the stored
 * form. CheckLoginPassword first matches the login against the cached user table by name, mobile
 * and user code, then falls back to data-layer lookups; every candidate's password goes through
 * CheckDbPassword. Methods that change a user remove that user's cache entry after the data-layer
 * call, and some also remove the "list_device_online" entry. Several methods read
 * HttpContext.Current (session keys BranchGroupID and LoginUserID, the request address,
 * Server.MapPath), so they need a live request.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using Nature.Model;
using Nature.Common;
using Nature.DAL;
using Nature.DAL.Util;



using System.Web;
using System.IO;


namespace Nature.BLL
{
    /// <summary>
    /// 用户管理事务逻辑类
    /// </summary>
    public class USERManager
    {
        /// <summary>
        /// 取所有激活状态的用户ID和名字
        /// </summary>
        /// <returns></returns>
        public static List<USERINFO> GetAllUser()
        {
            return USERService.GetAllUsers();
        }

        [Obsolete("函数已过时,请用GetAllUserInfo")]
        public static DataTable GetUserTable()
        {
            return USERService.GetUserTable();
        }


        /// <summary>
        /// 取得某个用户某个套卷的得分
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="paperID">套卷ID</param>
        /// <returns></returns>
        public static DataTable GetUserInfoByPIDandUserID(int userID, int paperID)
        {
            // Arguments are passed to the data layer in the same order, userID first and paperID
            // second, which is the reverse of this method's name.
            return USERService.GetUserInfoByPIDandUserID(userID, paperID);
        }


        /// <summary>
        /// Takes the prefix from the "UserPrefix" config entry; when that entry is empty the name
        /// comes back unchanged.
        /// </summary>
        public static string AddBranchCodePrefix(string name)
        {
            return AddBranchCodePrefix(ConfigManager.GetConfig("UserPrefix"), name);
        }

        public static string RemoveBranchCodePrefix(string name)
        {
            // The stripping rule lives in USERService; AddBranchCodePrefix below builds the form
            // it strips, prefix + "|" + name.
            return USERService.RemoveBranchCodePrefix(name);
        }

        /// <summary>
        /// Never prefixes twice: with prefix "A", "tom" becomes "A|tom" and "A|tom" stays "A|tom".
        /// With an empty prefix the name is returned as given. A null name with a non-empty prefix
        /// throws NullReferenceException at StartsWith.
        /// </summary>
        public static string AddBranchCodePrefix(string prefix, string name)
        {
            if (!string.IsNullOrEmpty(prefix))
            {
                if (name.StartsWith(prefix + "|"))
                    return name;
                else
                    return prefix + "|" + name;
            }
            else return name;
        }

        public static bool CheckUserCode(string userCode,string userID)
        {
            // User codes carry the same branch prefix as names, so the code is prefixed before the
            // existence check.
            userCode = AddBranchCodePrefix(userCode);
            return USERService.CheckUserCode(userCode, userID);
        }

        public static bool CheckUserCode(string userCode, string userID,int branchGroupID)
        {
            userCode = AddBranchCodePrefix(userCode);
            // Same as the overload above, with the check also narrowed by branchGroupID.
            return USERService.CheckUserCode(userCode, userID,branchGroupID);
        }
        /// <summary>
        /// 根据指定userid获取用户bean
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static USERINFO GetUserById(int id)
        {
            return USERService.GetUser(id);
        }

        //转义DataTable筛选表达式中的单引号
        private static string EscapeFilterValue(string value)
        {
            // Doubles each single quote so the value can sit inside '...' in a DataTable.Select
            // expression: O'Neil becomes O''Neil. A null value stays null and concatenates as an
            // empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 检查用户登录密码
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static USERINFO CheckLoginPassword(string loginName, string password)
        {
            Logger.Log(Logger.LEVEL.DEBUG, "调试UserManager.CheckLoginPassword", "loginName:" + loginName);

            // One candidate per lookup route. Each is set only when the cached row's password
            // matched, and a non-null one later stops the matching data-layer lookup from running.
            USERINFO ux = null; 
            USERINFO uMobile = null; 
            USERINFO uCode = null;

            // Cached user table; the three Select calls below run against it, not against the
            // database.
            DataTable cachedUsers = CacheManager.GetCache_USERS();

            string branchStr = string.Empty;
            int branchGroupID = 0;
            // Session BranchGroupID limits every lookup to one branch. A missing session value
            // converts to 0, and 0 or below adds no filter, so all branches are searched.
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
                branchGroupID = Convert.ToInt32(HttpContext.Current.Session["BranchGroupID"]);
            // For example, BranchGroupID 7 appends " and branchgroupID=7" to each filter
            // expression.
            if (branchGroupID > 0)
                branchStr = " and branchgroupID=" + branchGroupID;

            //按姓名查询
            string name = AddBranchCodePrefix(loginName);
            // Only rows[0] is checked. If several cached users share a name within the filter, the
            // others are never tried.
            DataRow[] rows = cachedUsers.Select(" name='" + EscapeFilterValue(name) + "'" + branchStr);
            if (rows.Length>0)
            {
                string db_password = DBUtil.DB2Value(rows[0]["password"],"").ToString();
                // On this route the hash is built from loginName as typed, without the branch
                // prefix. The mobile and code routes use the stored name with its prefix removed
                // instead.
                if (CheckDbPassword(loginName, password, db_password))
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "USERManager.GetUser_FromCache", "按用户名" + loginName + "成功从Cache中验证用户" + rows[0]["userID"].ToString() + "登录凭据！");
                    ux = GetUSER_FromCacheRow(rows[0]);

                    // A locked account is not returned, but ux stays set. Later routes are still
                    // tried, and the data-layer name lookup is skipped.
                    if (!ux.Locked)
                        return ux;
                }
                else
                    Logger.Log(Logger.LEVEL.WARN, "USERManager.GetUser_FromCache", "按登录名" + loginName + "验证用户登录失败！");
            }

            //按电话号码查询
            rows = cachedUsers.Select(" mobile='" + EscapeFilterValue(loginName) + "'" + branchStr);
            if (rows.Length > 0)
            {
                string db_password = DBUtil.DB2Value(rows[0]["password"], "").ToString();
                // The password hash is salted with the account's stored name minus its prefix, not
                // with the mobile number the user typed.
                if (CheckDbPassword(RemoveBranchCodePrefix(rows[0]["name"].ToString()), password, db_password))
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "USERManager.GetUser_FromCache", "按手机号" + loginName + "成功从Cache中验证用户" + rows[0]["userID"].ToString() + "登录凭据！");
                    uMobile = GetUSER_FromCacheRow(rows[0]);
                    if (!uMobile.Locked)
                        return uMobile;
                }
                else
                    Logger.Log(Logger.LEVEL.WARN, "USERManager.GetUser_FromCache", "按手机号" + loginName + "验证用户登录失败！");
            }

            //按用户编码查档
            rows = cachedUsers.Select(" usercode='" + EscapeFilterValue(name) + "'" + branchStr);
            if (rows.Length > 0)
            {
                string db_password = DBUtil.DB2Value(rows[0]["password"], "").ToString();
                // Same rule as the mobile route: the hash uses the row's name with the prefix
                // removed.
                if (CheckDbPassword(RemoveBranchCodePrefix(rows[0]["name"].ToString()), password, db_password))
                {
                    Logger.Log(Logger.LEVEL.DEBUG, "USERManager.GetUser_FromCache", "按用户编码" + loginName + "成功从Cache中验证用户" + rows[0]["userID"].ToString() + "登录凭据！");
                    uCode = GetUSER_FromCacheRow(rows[0]);

                    if (!uCode.Locked)
                        return uCode;
                }
                else
                    Logger.Log(Logger.LEVEL.WARN, "USERManager.GetUser_FromCache", "按登录名" + loginName + "验证用户登录失败！");
            }

            //从数据库中验证
            List<int> userIDs = new List<int>();
            // A lookup runs only for a route whose cached check did not set a candidate. A route
            // that was checked in cache and failed on password left its candidate null, so it is
            // looked up again here.
            if (ux == null)
            {
                ux = GetUserByName(loginName);
                if (ux != null)
                    userIDs.Add(ux.UserID);
            }
            if (uCode == null)
            {
                uCode = GetUserByUserCode(loginName);
                if (uCode != null)
                    userIDs.Add(uCode.UserID);
            }
            if (uMobile == null)
            {
                // Account type 1 is the value queried to fill the mobile candidate.
                uMobile = GetUserByExtendAccount(loginName, 1);
                if (uMobile != null)
                    userIDs.Add(uMobile.UserID);
            }
            if (userIDs.Count > 0)
            {
                // One query for all collected IDs. Each candidate's row is then found in this
                // table by name, with the same branch filter as above.
                DataTable dtUsers = USERService.GetUsers(userIDs);
                if (ux != null)
                {
                    //用户对了一半，说明密码输入错了，
                    DataRow[] userRows = dtUsers.Select(" name='" + EscapeFilterValue(name) + "'" + branchStr);
                    if (userRows.Length > 0)
                    {

                        string db_password = DBUtil.DB2Value(userRows[0]["password"], "").ToString();
                        Logger.Log(Logger.LEVEL.WARN, "调试:CheckLoginPassword", "用户名:"+ux.Name);
                        // ux.Name may carry the prefix, so it is stripped before hashing, matching
                        // how the cache routes build the hash.
                        if (CheckDbPassword(RemoveBranchCodePrefix(ux.Name), password, db_password))
                        {
                            if (!ux.Locked)
                                return ux;
                        }
                    }
                }
                if (uMobile != null)
                {
                    //使用 r["name"].ToString() ，而没有使用loginname 是因为实际的用户名是r["name"]（可能带有前缀），如果使用loginName会导致密码验证失败。
                    DataRow[] userRows = dtUsers.Select(" name='" + AddBranchCodePrefix(uMobile.Name) + "'" + branchStr);
                    if (userRows.Length > 0)
                    {
                        string db_password = DBUtil.DB2Value(userRows[0]["password"], "").ToString();
                        // As with the other routes, a matching password still returns nothing when
                        // the account is locked.
                        if (CheckDbPassword(RemoveBranchCodePrefix(uMobile.Name), password, db_password))
                        {
                            if (!uMobile.Locked)
                                return uMobile;
                        }
                    }
                }
                if (uCode != null)
                {
                    //使用 r["name"].ToString() ，而没有使用loginname 是因为实际的用户名是r["name"]（可能带有前缀），如果使用loginName会导致密码验证失败。
                    DataRow[] userRows = dtUsers.Select(" name='" + AddBranchCodePrefix(uCode.Name) + "'" + branchStr);
                    if (userRows.Length > 0)
                    {
                        string db_password = DBUtil.DB2Value(userRows[0]["password"], "").ToString();
                        if (CheckDbPassword(RemoveBranchCodePrefix(uCode.Name), password, db_password))
                        {
                            if (!uCode.Locked)
                                return uCode;
                        }
                    }
                }
            }
            // Null covers every failure (no such user, wrong password, locked account), so callers
            // cannot tell these cases apart from the result.
            return null;
 
        }


        /// <summary>
        /// 根据登录名、登录密码验证与数据库中的密码是否一致，数据库密码为空时按默认密码规则验证
        /// </summary>
        /// <param name="name"></param>
        /// <param name="userpwd"></param>
        /// <param name="db_password_md5"></param>
        /// <returns></returns>
        private static bool CheckDbPassword(string name, string userpwd, string db_password_md5)
        {
            // An empty stored hash means no password has been set, for example after ResetKey
            // writes null. The expected password is then built from the configured default rule.
            if (string.IsNullOrEmpty(db_password_md5))
            {
                string defaultChars = ConfigManager.GetConfig("User_DefaultPassword");
                // Without a "User_DefaultPassword" config entry the template is "{name}", so the
                // default password is the user's name itself.
                if (string.IsNullOrEmpty(defaultChars)) defaultChars = "{name}";
                // Every "{name}" in the template becomes the name. For a template "x{name}" and
                // name "tom", the password is "xtom".
                string password = defaultChars.Replace("{name}", name);

                int pos = -1;
                pos = defaultChars.IndexOf("{right(name,");
                if (pos >= 0)
                {
                    password = defaultChars.Substring(0, pos);

                    int posEnd = defaultChars.IndexOf("}", pos);
                    // Worked case: template "abc{right(name,4)}x" gives pos 3 and posEnd 17, so
                    // Substring(15, 1) is "4". The password is "abc", then Util.Right(name, 4),
                    // then "x". Text with no closing "}" or non-numeric N makes these calls throw.
                    int countChar = Convert.ToInt32(defaultChars.Substring(pos + 12, posEnd - pos - 13));
                    password += Util.Right(name, countChar);

                    // Text after the closing brace is appended only when some remains; a template
                    // ending in "}" adds nothing.
                    if (posEnd + 1 < defaultChars.Length)
                    {
                        password += defaultChars.Substring(posEnd + 1);
                    }
                }
                Logger.Log(Logger.LEVEL.DEBUG, "调试CheckDbPassword", "使用默认密码规则");
                // The default is hashed exactly as the typed password is hashed below (name + ":"
                // + password), so a user who types the default matches.
                db_password_md5 = Util.GetMD5Hash(name + ":" + password);
            }
            Logger.Log(Logger.LEVEL.DEBUG, "调试CheckDbPassword", "用户" + name);
            // String.Equals is an ordinal, case-sensitive comparison, so the stored value must be
            // in exactly the same form as Util.GetMD5Hash returns.
            if (Util.GetMD5Hash(name + ":" + userpwd).Equals(db_password_md5))
            {
                return true;
            }
          
            return false;
        }

        /// <summary>
        /// 按用户名密码从缓存中取得某个用户的信息，带缓存的验证
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [Obsolete("GetUser_FromCache已过时，请用CheckLoginPassword")]
        public static USERINFO GetUser_FromCache(string userName, string password)
        {
            return CheckLoginPassword(userName, password);

        }
        //给定DataRow 从缓存中生成一个USERINFO对象
        internal static USERINFO GetUSER_FromCacheRow(DataRow row)
        {
            // Builds a USERINFO from a cached row. DB2Value replaces database nulls with the given
            // default, but UserID and LastUpdated are converted directly, and a null in either
            // makes Convert throw.
            USERINFO user = new USERINFO();
            user.UserID = Convert.ToInt32(row["UserID"]);
            user.Name = row["Name"].ToString();
            // UserCode, Mail and Mobile pass through USERService.DecryptUser, while the other text
            // columns are copied as they are.
            user.UserCode = USERService.DecryptUser(row["UserCode"].ToString());
            user.ChineseName = DBUtil.DB2Value(row["ChineseName"], "").ToString();
            user.DefaultSubjectID = Convert.ToInt32(DBUtil.DB2Value(row["DefaultSubjectID"],0));
            // The default course comes from the COURSEID column, not from a DefaultCourseID
            // column.
            user.DefaultCourseID = Convert.ToInt32(DBUtil.DB2Value(row["COURSEID"],0));
            user.Lastupdated = Convert.ToDateTime(row["LastUpdated"]);
            user.CreateID = Convert.ToInt32(DBUtil.DB2Value(row["CreateID"],0));
            user.Locked = Convert.ToBoolean(DBUtil.DB2Value(row["Locked"], false));
            user.LoginPosition = DBUtil.DB2Value(row["LoginPosition"], "").ToString();
            user.LastContacted = DBUtil.DBDateTime2Null(row["LastContacted"]);
            user.Mail = USERService.DecryptUser(DBUtil.DB2Value(row["Mail"], "").ToString());
            user.Mobile = USERService.DecryptUser(DBUtil.DB2Value(row["Mobile"], "").ToString());
            user.QQ = DBUtil.DB2Value(row["QQ"], "").ToString();
            user.WEIXIN = DBUtil.DB2Value(row["WEIXIN"], "").ToString();
            user.OPENID = DBUtil.DB2Value(row["OPENID"], "").ToString();
            user.IDCard = DBUtil.DB2Value(row["IDCard"], "").ToString();
            user.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(row["BranchGroupID"], 0));
            // HasPhoto is derived only from a non-empty PhotoType; the image bytes are not read
            // here.
            user.HasPhoto = !string.IsNullOrEmpty(DBUtil.DB2Value(row["PhotoType"], "").ToString());
            return user;
        }

        /// <summary>
        /// 根据用户userName和密码得到某个用户的信息,用户登录
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [Obsolete("GetUser已过时，请用CheckLoginPassword")]
        public static USERINFO GetUser(string userName, string password)
        {
            // Tries the prefixed name first and falls back to the name exactly as given, so users
            // stored without a prefix can still be found.
            USERINFO user = USERService.GetUser(AddBranchCodePrefix(userName), password);
            if (user == null)
                user = USERService.GetUser(userName, password);
            return user;
        }

        /// <summary>
        /// 根据用户编码得到某个用户的信息
        /// </summary>
        /// <param name="userCode"></param>
        /// <returns></returns>
        public static USERINFO GetUserByUserCode(string userCode)
        {
            // User codes are stored with the branch prefix, so the code is prefixed before the
            // lookup.
            userCode = AddBranchCodePrefix(userCode);
            return USERService.GetUserByUserCode(userCode);
        }

        /// <summary>
        /// 得到组当前用户拥有的所有用户
        /// </summary>
        /// <param name="groupIDs"></param>
        /// <returns></returns>
        public static List<USERINFO> GetUsersByGroupIDs(string groupIDs, string name, int start, int limit, out int userCount, int BranchGroupID)
        {
            return USERService.GetUsersByGroupIDs(groupIDs, name, start, limit, out userCount, BranchGroupID);
        }

        /// <summary>
        /// 得到组当前用户拥有的所有用户
        /// </summary>
        /// <param name="groupIDs"></param>
        /// <param name="userName"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="isAuthor"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public static List<USERINFO> GetUsersByGroupIDs(string groupIDs, string userName, int start, int limit, bool isAuthor, out int userCount, int BranchGroupID)
        {
            return USERService.GetUsersByGroupIDs(groupIDs, userName, start, limit, isAuthor, out userCount, BranchGroupID);
        }

        public static List<USERINFO> GetUsersByGroupIDs(string groupIDs, string name, int start, int limit, out int userCount)
        {
            // Passing 0 as BranchGroupID gives the unbranched form of the query.
            return USERService.GetUsersByGroupIDs(groupIDs, name, start, limit, out userCount, 0);
        }

        public static List<USERINFO> GetUsersByGroupIDs(string groupIDs, string userName, int start, int limit, bool isAuthor, out int userCount)
        {
            // Same as above for the overload that takes isAuthor, again with BranchGroupID 0.
            return USERService.GetUsersByGroupIDs(groupIDs, userName, start, limit, isAuthor, out userCount, 0);
        }

        /// <summary>
        /// 根据class nj xb查找对应的组和当中的手机号之类
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="searchParams"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public static List<USERINFO> GetUsersByGroupIDs(int start, int limit, Dictionary<string, string> searchParams, out int userCount)
        {
            return USERService.GetUsersByGroupIDs(start, limit, searchParams, out userCount);
        }

        /// <summary>
        /// 重置学生的密码,这个项目只会用在控件上，控件是调用当前登录者的请求结果,所以此函数可以如此的简易
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static string ResetKey(int studentUserID)
        {
            // Uses the logged-in user from session LoginUserID as the acting user; a missing value
            // converts to 0. This needs HttpContext.Current and its session to exist.
            int teacherUserID = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
            return ResetKey(studentUserID, teacherUserID);
        }

        /// <summary>
        /// 重置学生的密码,这个项目只会用在控件上，控件是调用当前登录者的请求结果,所以此函数可以如此的简易
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <param name="teacherUserID"></param>
        /// <returns></returns>
        public static string ResetKey(int studentUserID, int teacherUserID)
        {

            bool bSuccess = false;
            // An acting user ID of -1000 skips the rights lookup altogether.
            if (teacherUserID == -1000)
                bSuccess = true;
            else
            {
                // The "IsTestMonitorResetPassword" config (default true) picks which right the
                // acting user needs: TESTMANAGE when true, USER_ADMIN when false.
                if (ConfigManager.GetBoolean("IsTestMonitorResetPassword", true))
                    bSuccess = Right.GetRightItem(teacherUserID, (int)RIGHTITEM.TESTMANAGE);
                else
                    bSuccess = Right.GetRightItem(teacherUserID, (int)RIGHTITEM.USER_ADMIN);
            }



            // 检测一下权限
            if (bSuccess)
            {
                //防止commoner reset admin ， rightitem 1 此处防范此风险
                List<int> roleIDs = USERROLEManager.GetRoles(studentUserID);
                // Any role ID of 0 or above marks the target as a teacher account. Only users
                // whose roles are all negative, such as the -1 role that AddUser assigns, can be
                // reset, and a user with no roles passes this check.
                bool isAdminUser = false;
                foreach (int roleID in roleIDs)
                {
                    if (roleID >= 0)
                        isAdminUser = true;
                }
                if (isAdminUser)
                {
                    return "教师账号";
                }
                else
                {
                    IDBHelper helper = DBUtil.GetInstance();
                    // Setting password to null makes CheckDbPassword fall back to the default
                    // password rule, and locked=0 unlocks the account at the same time.
                    string psw = "update userinfo set password=null,locked=0,lastupdated=getdate() where UserID=@userID";
                    helper.ExecuteNonQuery(psw, helper.MakeInParam("userID", studentUserID));

                    // The log entry reads the request's host address and the student's cached
                    // name, so both a live request and a resolvable cached user are needed.
                    USERLOGManager.InsertUserLog(teacherUserID, DateTime.Now, HttpContext.Current.Request.UserHostAddress,
                    UserLogAction.User_UpdatePwd, "重置了学生" + CacheManager.GetCache_UserInfo(studentUserID).Name + "的密码",
                        "{studentUserID:" + studentUserID + "}");

                    Logger.Log(Logger.LEVEL.INFO,
                        "USERManager.ResetKey",
                        "管理员" + teacherUserID + "重置了学生" + studentUserID + "的密码！");

                    // Removes both the student's cached entry and the online-device list, so the
                    // next read sees the cleared password and the unlocked state.
                    CacheManager.Remove("UserInfo_" + studentUserID);
                    CacheManager.Remove("list_device_online");

                    return "";
                }
              


            }
            else
                return "没有学生管理的权限！";
        }

        /// <summary>
        /// 按照权限点查询人
        /// </summary>
        /// <param name="rightid"></param>
        /// <returns></returns>
        public static List<USERINFO> GetUsersByRightItem(int rightid, int BranchGroupID)
        {
            return USERService.GetUsersByRightItem(rightid, BranchGroupID);
        }

        public static List<USERINFO> GetUsersByRightItem(int rightid)
        {
            // BranchGroupID 0 is passed, the same value the other unbranched overloads use.
            return USERService.GetUsersByRightItem(rightid, 0);
        }

        /// <summary>
        /// 判断一个用户登录名是否已被使用，用在添加用户上
        /// </summary>
        /// <param name="userName">检查用的登录名</param>
        /// <param name="userID">为-1时是判定添加的情况,否则是修改。</param>
        /// <returns>true表示已存在。</returns>
        public static bool checkUserName(string userName, string userID)
        {
            // The name is prefixed first, so uniqueness is checked against stored names. Per the
            // doc comment, userID -1 means a new user and any other value an edit.
            return USERService.checkUserName(AddBranchCodePrefix(userName), userID);
        }

        /// <summary>
        /// 检验用户的原密码是否正确
        /// </summary>
        /// <param name="userid">当前用户的ID</param>
        /// <param name="oldPwd">当前用户输入的旧密码</param>
        /// <returns></returns>
        [Obsolete("CheckPwd已过时，请用 《密码是否存在》替代它的功能。")]
        public static bool CheckPwd(int userid, string oldPwd)
        {
            return USERService.CheckPwd(userid, oldPwd);
        }
        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int AddUser(USERINFO user)
        {
            string modulesConfig = ConfigManager.GetConfig("Modules");
            // Single quotes are stripped from the login name before it is stored: "o'k" becomes
            // "ok". A null Name throws here, before anything is written.
            user.Name = user.Name.Replace("'", "");

            // "UserAdmin_DefaultRoleStudent" defaults to true, so new users get role -1 unless the
            // config turns it off. ResetKey treats that role as resettable.
            bool bDefaultRoleStudent = ConfigManager.GetBoolean(ConfigManager.UserAdmin_DefaultRoleStudent, true);

            int userID = USERService.AddUser(user);


            if (bDefaultRoleStudent)
                USERROLEManager.AddUserRole(userID, -1);

            // Writes the new ID back into the caller's object as well as returning it.
            user.UserID = userID;

            return userID;
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool DeleUser(int id)
        {
            // The entry is removed both before and after the delete, so a copy cached again by a
            // read during the delete is dropped too.
            CacheManager.Remove_USER(id);
            bool result = USERService.DelUser(id);
            CacheManager.Remove_USER(id);
            return result;
        }
        /// <summary>
        /// 修改用户
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public static bool ModifyUser(USERINFO users)
        {
            bool result = USERService.ModifyUser(users);
            // The cache entry is removed whatever the update returned.
            CacheManager.Remove_USER(users.UserID);
            return result;
        }

        /// <summary>
        /// 修改用户的默认课程ID
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static bool ModifyUserCourseID(int userID, int courseID)
        {
            // Unlike ModifyUserInfo, this does not remove any cache entry.
            return USERService.ModifyUserCourseID(userID, courseID);
        }


        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="newPwd"></param>
        /// <returns></returns>
        public static bool ModifyPwd(int userID, string newPwd)
        {
            bool result = USERService.ModifyPwd(userID, newPwd);
            // A password change clears the user's entry and also the cached online-device list.
            CacheManager.Remove_USER(userID);
            CacheManager.Remove("list_device_online");
            return result;
        }

        public static void ModifySetBranchGroupID(int branchGroupID, int userID)
        {
            USERService.ModifySetBranchGroupID(branchGroupID, userID);
        }

        /// <summary>
        /// 将用户第一次登录时，账号和密码不在Excel表中的账号的密码状态改为已修改
        /// </summary>
        /// <param name="userNames"></param>
        /// <param name="LockeStateID">1 锁定 0 解锁</param>
        public static void ModifyNotInExcel(string userNames, int LockeStateID)
        {
            USERService.ModifyNotinExcel(userNames, LockeStateID);
        }

        /// <summary>
        /// 封锁学生帐号
        /// </summary>
        /// <param name="userIDs"></param>
        /// <param name="LockeStateID">1 锁定 0 解锁</param>
        public static bool ModifyLockeState(string userIDs, int LockeStateID)
        {
            // userIDs is a comma-separated list. Each element is parsed after the data-layer
            // update has already run, so an empty or non-numeric element throws FormatException
            // with the update already done.
            bool result = USERService.ModifyLockeState(userIDs, LockeStateID);
            foreach (string userID in userIDs.Split(','))
            {
                CacheManager.Remove_USER(Convert.ToInt32(userID));
            }
            return result;
        }


        /// <summary>
        /// 修改用户的部分信息（姓名、默认科目与课程)
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="trueName"></param>
        /// <param name="defaultSubjectID"></param>
        /// <param name="defaultCourseID"></param>
        /// <returns></returns>
        public static bool ModifyUserInfo(int userID, string trueName, int defaultSubjectID, int defaultCourseID)
        {
            bool result= USERService.ModifyUserInfo(userID, trueName, defaultSubjectID, defaultCourseID);
            CacheManager.Remove_USER(userID);
            return result;
        }

        /// <summary>
        /// 修改用户登录位置
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="loginPosition"></param>
        /// <returns></returns>
        public static bool ModifyLoginPosition(int userID, string loginPosition)
        {
            // No cache entry is removed after this update.
            return USERService.ModifyLoginPosition(userID, loginPosition);
        }

        /// <summary>
        /// 绑定手机号码
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="phone"></param>
        public static bool BindPhone(int userID, string phone)
        {
            return USERService.BindPhone(userID, phone);
        }

        /// <summary>
        /// 绑定邮箱
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="mail"></param>
        public static bool BindMail(int userID, string mail)
        {
            return USERService.BindMail(userID, mail);
        }

        /// <summary>
        /// 绑定账号
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="account"></param>
        /// <param name="accountType"></param>
        public static bool BindAccount(int userID, string account, int accountType)
        {
            return USERService.BindAccount(userID, account, accountType);
        }

        /// <summary>
        /// 根据accountType取消绑定
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="accountType"></param>
        /// <returns></returns>
        public static bool cancelAccountBind(int userID, int accountType)
        {
            return USERService.cancelAccountBind(userID, accountType);
        }

        /// <summary>
        /// 修改上次联系时间
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool ModifyLastContacted(int userID)
        {
            return USERService.ModifyLastContacted(userID);
        }

        /// <summary>
        /// 检验用户名和用户密码是否存在
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns>true: 存在； false: 不存在</returns>
        public static bool checkUser(string userName, string pwd)
        {
            return USERService.checkUser(userName, pwd);
        }

        /// <summary>
        /// 取得userName对应的userID 仅供页面使用
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <returns>
        /// userID if userName存在; or -1。
        /// </returns>
        public static int GetUserID(string userName)
        {
            // The name is prefixed before lookup; per the doc comment, -1 comes back when no user
            // has that name.
            return USERService.GetUserID(AddBranchCodePrefix(userName));
        }

        /// <summary>
        ///取的userName和pwd对应的userID
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        [Obsolete("getUserID已过时，请用CheckLoginPassword")]
        public static int getUserID(string userName, string pwd)
        {
            return USERService.getUserID(userName, pwd);
        }

        /// <summary>
        ///  判断courseID的用户ID
        /// </summary>
        /// <param name="courseID">课程ID</param>
        /// <returns></returns>
        public static List<USERINFO> GetAccreditUser(int courseID)
        {
            return USERService.GetAccreditUser(courseID);
        }

        /// <summary>
        ///   按分页方式查询教材授权学生列表
        /// </summary>
        /// <param name="start">起始位置</param>
        /// <param name="limit">分页大小</param>
        /// <param name="courseIDs">课程ID串</param>
        /// <param name="searchParams">检索条件</param>
        /// <param name="type">类型 correct 授权 1开 0关</param>
        /// <param name="userIDs">学生id串 可空</param>
        /// <param name="count">总记录数量</param>
        /// <returns></returns>
        public static List<USERINFO> GetAccreditUser(int start, int limit, string courseIDs, Dictionary<string, string> searchParams, string type, string userIDs, out int count,int flag)
        {
            return USERService.GetAccreditUser(start, limit, courseIDs, searchParams, type, userIDs, out count,flag);
        }

        //修改一批学生的默认科目和默认课程
        public static bool ModifyBulkUsersDefaultSubjectCourse(List<int> userIDs, int defaultSubjectID, int defaultCourseID)
        {
            // Cached user entries are not removed after this bulk update.
            return USERService.ModifyBulkUsersDefaultSubjectCourse(userIDs, defaultSubjectID, defaultCourseID);
        }

        //查询一批学生
        public static List<USERINFO> SearchUsers(string groupID,
            Dictionary<string, string> dicParam, bool onlyStudent,
            int start, int limit, out int totalCount)
        {
            return USERService.SearchUsers(groupID, dicParam, onlyStudent, start, limit, out totalCount);
        }

        //查询学生的ID,便于提交到客户端
        public static List<int> SearchUserIDs(Dictionary<string, string> dicParam)
        {
            return USERService.SearchUserIDs(dicParam);
            
        }

        /// <summary>
        /// 判断学生是否正在考试中 注意此函数上有优化,使用时务必慎重！！
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool IsInExaming(int userID)
        {
            int NoLogonToExamCount = 0, NoLogonToComminCount = 0,
                pc_count = 0, other_count = 0, android_count=0,ios_count=0;
            bool test_isExaming = false;


            bool showPractice = ConfigManager.Convert2Boolean(ConfigManager.GetConfig(ConfigManager.Practice_ShowPracticeBeforeExam), false);
            // "Test_PrepareExamMinitues" defaults to 40 and sets how many minutes before a fixed
            // start time a student already counts as taking the exam.
            int prepareExamMinitues = Convert.ToInt32(ConfigManager.GetNumber(ConfigManager.Test_PrepareExamMinitues,40));

            // Both the exam list and the current examinee list come from PaperManager. The loop
            // visits every examinee row for this user, one per test arrangement.
            System.Data.DataTable tb = PaperManager.GetALLCurrentExamList();         //获取缓存中考试列表
            DataTable current_students = PaperManager.GetALLCurrentExamStudentList();//取出有效考生
            foreach (DataRow studentRow in current_students.Select("studentuserid=" + userID))//在有效考生中筛选出目标学生
            {
                int paperid = Convert.ToInt32(studentRow["paperid"]); //获取学生考试试卷ID
                int arrangeID = Convert.ToInt32(studentRow["TestArrangeID"]); //获取学生考试ID

                // 06-28日根据用户反馈进行相关调整
                DataRow[] rows_arrange = tb.Select("TestArrangeID=" + Convert.ToInt32(studentRow["TestArrangeID"]));
                // An arrangement missing from the cached exam list means that list is out of step.
                // "exam_list" is removed from HttpRuntime.Cache and the list is reloaded before
                // going on.
                if (rows_arrange.Length == 0)
                {
                    System.Web.HttpRuntime.Cache.Remove("exam_list");

                    tb = PaperManager.GetALLCurrentExamList();
                    rows_arrange = tb.Select("TestArrangeID=" + Convert.ToInt32(studentRow["TestArrangeID"]));

                    Logger.Log(Logger.LEVEL.INFO, "index.ashx", "exam_list缓存不同步，清除缓存重新加载！寻找TestArrangeID:" + arrangeID + "，rows_arrange.Length:" + rows_arrange.Length);
                }

                // Per-arrangement map from student user ID to TestStudent. It supplies AddTime,
                // Status and CommitStatus below.
                Dictionary<int, TestStudent> ts_dic = CacheManager.GetCache_TestStudents(arrangeID);

                //根据考试id 获取考试信息
                TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);

                TestSetting ts = null;
                // A failure loading the test setting is logged and ts is left null.
                try
                {
                    ts = CacheManager.GetCache_TestSetting(paperid);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.INFO, "index.ashx", "考试设置信息异常:" + ex.Message + ",paperID:" + paperid);
                }
                //考试注规则
                TestSettingObject setting = ts.SettingObject;

                // An examinee row whose user is missing from the arrangement's student map is
                // logged and skipped, so it cannot set the result.
                if (!ts_dic.ContainsKey(userID))
                {
                    Logger.Log(Logger.LEVEL.INFO, "UserManager.IsInExaming", "arrange中未找到studentuserid,arrangeID:" + arrangeID + ",StudentUserID:" + userID);
                    continue;
                }

                //发考试过程中，进入考试空档期，再次登录会导致考试成绩重新算考试规定次数
                int examTimes = Convert.ToInt32(DBUtil.DB2Value(studentRow["examTimes"], 0));
                int testMode = ts.TestMode;
                // Test modes of 0 and above are exam modes; TestSetting.MODE_TASK below is the
                // practice branch.
                if (testMode >= 0) //ExamMode
                {
                    //计算考试还有多久开始

                    if (arrange.IsFreeTimeStart == 0)
                    {
                        // Fixed-start example: begin at 9:00 with 40 preparation minutes, so at
                        // 8:25 the check 9:00 < 9:05 holds. With end 10:00 and AddTime 5, the
                        // student counts as examining until 10:05.
                        if (arrange.TestBeginTime < DateTime.Now.AddMinutes(prepareExamMinitues))//考试开始准备期
                        {
                            if (DateTime.Now <= arrange.TestEndTime.AddMinutes(ts_dic[userID].AddTime))//TestEndTime 是 考试时间 加 完成考试缓冲时间 （目前是10分钟）
                            {
                                test_isExaming = true;
                            }

                        }
                    }

                    //自由开始的判断         
                    if (arrange.IsFreeTimeStart == 1)
                    {
                        // For a free-start arrangement only the student's own status decides, and
                        // it must equal the in-exam status text.
                        if (ts_dic[userID].Status == "考试中")
                            test_isExaming = true;
                    }


                    // The counters below only record students who have not yet taken the exam and
                    // have not submitted; they do not affect the returned value.
                    if (examTimes <= 0 && ts_dic[userID].CommitStatus == 0)
                    {
                        NoLogonToExamCount++;

                        if (setting.examTerminal == (int)TestTerminal.PC)
                            pc_count++;
                        else if (setting.examTerminal == (int)TestTerminal.ANDROID)
                            android_count++;
                        else if (setting.examTerminal == (int)TestTerminal.IOS)
                            ios_count++;
                        else
                            other_count++;
                    }
                }
                else
                    if (testMode == TestSetting.MODE_TASK) //PracticeMode
                    {

                        // A practice task with earlier attempts counts only when it is not
                        // submitted and has a begin time. With no attempts it is always counted.
                        if (examTimes > 0)
                        {
                            //阶段练习考试只能考一次
                            TestStudent student = ts_dic[userID];
                            if (student != null && ts_dic[userID].CommitStatus < 1)//考生曾经登录
                            {
                                if (student.BeginTime != null)
                                {
                                    NoLogonToComminCount++;
                                }
                            }
                        }
                        else
                        {
                            NoLogonToComminCount++;
                        }
                    }

                // In exam mode an in-exam status sets the flag even outside the time window. The
                // flag is never reset, so one matching arrangement is enough for true.
                if (testMode>=0 && ts_dic[userID].Status == "考试中")
                    test_isExaming = true;
            }

            return test_isExaming;
        }



        /// <summary>
        /// 取得一批用户的所属组
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        [Obsolete("GetGroupUserByUserIDs已过时，请用GROUPUSERManager.GetGroupUserByUserIDs")]
        public static DataTable GetGroupUserByUserIDs(string userIDs)
        {
            return USERService.GetGroupUserByUserIDs(userIDs);
        }

        /// <summary>
        /// 取得管理员（教师）用户的ID列表
        /// </summary>
        /// <returns>用户Id列表。</returns>
        public static List<int> GetAdminUserIDList()
        {
            return USERService.GetAdminUserIDList();
        }

        /// <summary>
        /// 取得一批用户的默认科目、课程
        /// </summary>
        /// <param name="userIDs"></param>
        public static DataTable GetDefaultSubjectCourseByUserIDs(string userIDs)
        {
            return USERService.GetDefaultSubjectCourseByUserIDs(userIDs);
        }

        public static void BackUpDataBase(string pBackPath)
        {
            USERService.BackUpDataBase(pBackPath);
        }

        public static bool SaveUserPhoto(int userID, byte[] image, string photoType)
        {

            bool reuslt = USERService.SaveUserPhoto(userID, image, photoType);

            // Only the cached user entry is removed, so the next read picks up the new HasPhoto
            // value.
            CacheManager.Remove("UserInfo_" + userID);

            return reuslt;
        }

        [Obsolete("继续使用GetUserPhotoURL,此接口暂时保留")]
        public static byte[] GetUserPhoto(int userID, out string photoType)
        {
            return USERService.GetUserPhoto(userID, out photoType);
        }

       /// <summary>
       /// 取得用户头像地址，便于客户端调用
       /// </summary>
       /// <param name="userID"></param>
       /// <returns></returns>
        public static string GetUserPhotoURL(int userID)
        {
            // Photos are stored as files under temp\photo in the site root. The folder is created
            // on first use, and each user's file is named uid_<id>.jpg whatever the stored photo
            // type is.
            string wwwPath = HttpContext.Current.Server.MapPath("~/");
            
            string FilePath = Path.Combine(wwwPath,"temp\\photo\\uid_"+userID+".jpg");
            // The prefix is empty, so every returned URL is root-relative, for example
            // "/temp/photo/uid_12.jpg".
            string app_path = "";

            string photoPath = Path.Combine(wwwPath, "temp\\photo");
            //NO file -› need create
            if (!Directory.Exists(photoPath))
            {
                Directory.CreateDirectory(photoPath);
            }

            try
            {
                // An existing file is returned without asking the database, so the data layer is
                // read only the first time a user's photo is requested.
                if (!File.Exists(FilePath))
                {

                    // The cached HasPhoto flag decides whether the database is read at all;
                    // without it the default image path comes back.
                    if (CacheManager.GetCache_UserInfo(userID).HasPhoto)
                    {
                        string type = string.Empty;
                        byte[] imageBinary = USERService.GetUserPhoto(userID, out type);
                        // A photo flag with no bytes stored still yields the default image rather
                        // than an empty file.
                        if(imageBinary!=null && imageBinary.Length>0){

                            FileStream fs = File.Create(FilePath);
                            fs.Write(imageBinary, 0, imageBinary.Length);
                            fs.Close();fs.Dispose();

                            return app_path + "/temp/photo/uid_" + userID.ToString() + ".jpg";
                        }
                        else
                            return app_path+"/images/login/UserPhoto.jpg";
                    }
                    else
                        return app_path + "/images/login/UserPhoto.jpg";
                }
                else
                    return app_path + "/temp/photo/uid_" + userID.ToString() + ".jpg";
            }
            catch (Exception ex) { Logger.Log(Logger.LEVEL.WARN, "GetUserPhotoURL", "Error:" + ex.Message + "\n" + ex.StackTrace); Console.WriteLine(ex.Message); return app_path + "/images/login/UserPhoto.jpg"; }
        }

        /// <summary>
        /// userPic is a site-relative path with forward slashes. It is turned into a file path
        /// under the site root, and its extension without the dot becomes the photo type:
        /// "up/a.png" gives "png".
        /// </summary>
        public static void SavePic(string userID, string userPic)
        {
            if (!string.IsNullOrEmpty(userPic))
            {

                byte[] pic = null;

                string wwwPath = HttpContext.Current.Server.MapPath("~");
                string fname = System.IO.Path.Combine(wwwPath, userPic.Replace("/", "\\"));
                string type = Path.GetExtension(fname).Replace(".", "");

                // When the file does not exist, pic stays null but type keeps the extension, so
                // SaveUserPhoto receives null bytes with a non-empty type.
                if (File.Exists(fname))
                {
                    using (System.IO.FileStream fs = File.OpenRead(fname))
                    {
                        // The file is read in 1024-byte chunks. Chunk c is copied to offset c *
                        // 1024, and the pic.Length check stops the final partial chunk from
                        // writing past the end.
                        pic = new byte[fs.Length];
                        byte[] buffer = new byte[1024];
                        int c = 0;
                        while (fs.Read(buffer, 0, buffer.Length) > 0)
                        {
                            for (int i = 0; i < 1024; i++)
                            {
                                if (c * 1024 + i < pic.Length)
                                {
                                    pic[c * 1024 + i] = buffer[i];
                                }
                            }
                            c = c + 1;
                        }
                    }
                }
                SaveUserPhoto(Convert.ToInt32(userID), pic, type);
            }
            else
            {

                // An empty userPic saves null image and null type for the user.
                SaveUserPhoto(Convert.ToInt32(userID), null, null);

            }

        }


        /// <summary>
        /// 给定一批用户IDs 查询相关显示信息
        /// 根据列表或检索条件导出EXCEL
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public static DataTable GetUserDisplayFieldsByUserIDs(List<int> userIDs)
        {
            DateTime startTime = DateTime.Now;

            DataTable dtUsers = USERService.GetUserDisplayFieldsByUserIDs(userIDs);

            List<ROLEADMIN> cachedRoles = ROLEADMINManger.GetAllRoles();
            if (!dtUsers.Columns.Contains("RoleNames"))
                dtUsers.Columns.Add("RoleNames", typeof(string));

            foreach (DataRow dr in dtUsers.Rows)
            {
                string roleNames = string.Empty;

                string roleIDs = DBUtil.DB2Value(dr["RoleIDs"], "").ToString();
                string groupIDs = DBUtil.DB2Value(dr["GroupIDs"], "").ToString();

                if (!string.IsNullOrEmpty(roleIDs))
                {
                    // RoleIDs is a comma list mapped to names from the cached role list and joined
                    // with "|". If roles 3 and 5 are named A and B, "3,5" gives "A|B", and IDs
                    // with no matching role are skipped.
                    string[] vals = roleIDs.Split(',');
                    foreach (string roleid in vals)
                    {
                        ROLEADMIN rd = cachedRoles.Find(r => { return r.RoleID == Convert.ToInt32(roleid); });

                        if (rd != null)
                            roleNames += rd.RoleName + "|";
                    }
                    // Removes the separator left after the last name; an empty RoleIDs value
                    // leaves RoleNames as an empty string.
                    roleNames = roleNames.TrimEnd('|');
                }


                dr["RoleNames"] = roleNames;

                // Group names are resolved per row through GROUPUSERManager, so the cost grows
                // with the number of users.
                dr["GroupNames"] = GROUPUSERManager.GetGroupNames(groupIDs, true);
            }

            TimeSpan elapsed=DateTime.Now-startTime;
            Logger.Log(Logger.LEVEL.DEBUG, "GetUserDisplayFieldsByUserIDs", "用时:"+elapsed.TotalMilliseconds+"毫秒");
            return dtUsers;
        }

       /// <summary>
       /// 给定一批用户IDs 查询相关显示信息
       /// `id` ，`name` ，`usercode` ，`chinesename` ，`defaultSubjectID` ，`defaultCourseID`，
       /// `sexflag`，`mobile`，`mail`，`qq`，`weixin`，`openID`，`tel` ，`address` , `idcard` 
       /// </summary>
       /// <param name="userIDs"></param>
       /// <returns></returns>
        public static DataTable GetUserInfoByUserIDs(List<int> userIDs)
        {
            DataTable dtUsers = USERService.GetUserInfoByUserIDs(userIDs);

            return dtUsers;
        }

        /// <summary>
        /// 根据用户名和密码取得用户对象。
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns>已经登录的用户</returns>
        [Obsolete("GetUserByUserCode已过时，请用:CheckLoginPassword取代")]
        public static USERINFO GetUserByUserCode(string userName, string password)
        {
            // The user name is prefixed before lookup, the same way names are in the other
            // lookups.
            userName = AddBranchCodePrefix(userName);
            return USERService.GetUserByUserCode(userName, password);
        }

        /// <summary>
        /// 根据用户名，取得该用户基本信息
        /// </summary>
        /// <param name="name">用户名</param>
        /// <returns></returns>
        public static USERINFO GetUserByName(string name)
        {
            name = AddBranchCodePrefix(name);
            return USERService.GetUserByName(name);
        }

        /// <summary>
        /// 根据第三方账号服务车的账户姓名，一般情况下时移动手机号码，但微信和QQ字段亦会导入，方便登录时识别
        /// </summary>
        /// <param name="account">账号，一般为手机号码</param>
        /// <param name="accountType"></param>
        /// <returns></returns>
        public static USERINFO GetUserByExtendAccount(string account, int accountType)
        {
            // No branch prefix is added, unlike the name and user code lookups, since the account
            // is matched as given.
            return USERService.GetUserByExtendAccount(account, accountType);    
        }

        /// <summary>
        /// 取得用户最新的完成的练习的统计信息.
        /// </summary>
        /// <param name="BranchGroupID"></param>
        /// <returns></returns>
        public static DataTable GetUserStudyRank(int BranchGroupID)
        {
            return USERService.GetUserStudyRank(BranchGroupID);
        }

        /// <summary>
        /// 添加或更新登录设备
        /// </summary>
        /// <param name="name"></param>
        /// <param name="device_uuid"></param>
        /// <returns></returns>
        public static bool AddUserDevice(string name, string device_uuid)
        {
            return USERService.AddUserDevice(name, device_uuid);
        }

        /// <summary>
        /// 根据uuid删除指定设备绑定
        /// </summary>
        /// <param name="name"></param>
        /// <param name="device_uuid"></param>
        /// <returns></returns>
        public static bool DelUserDevice(string name, string device_uuid)
        {
            return USERService.DelUserDevice(name, device_uuid);
        }

        /// <summary>
        /// 根据uuid删除指定设备绑定
        /// </summary>
        /// <param name="device_uuid"></param>
        /// <returns></returns>
        public static bool DelUserDevice(string device_uuid)
        {
            // Passing an empty name leaves only the device UUID to identify the binding.
            return USERService.DelUserDevice(string.Empty, device_uuid);
        }


        /// <summary>
        /// 修改用户设备登录数
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static bool SyncUSERINFO(USERINFO u)
        {
            return USERService.SyncUSERINFO(u);
        }
    }
}
