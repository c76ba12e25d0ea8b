/*
 * Handles posted user-management actions for a session-aware HTTP handler. ProcessRequest reads
 * the form field "action" and calls one private method for each action. Each method reads more
 * form fields and the caller's user ID, then calls the USER, GROUPUSER, USERROLE and CoursesUser
 * managers, writes a JSON-style text reply and usually records an entry through
 * USERLOGManager.InsertUserLog. Exceptions from any dispatched method are caught once in
 * ProcessRequest, which marks the reply with an "Error" header, logs the message and stack trace,
 * and writes the message as text. Role ID 0 marks a platform administrator throughout, and -1
 * serves as the administrator course ID.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Nature.Common;
using Nature.Model;
using Nature.BLL;
using Nature.Common.Json;
using System.IO;
/// <summary>
///UserSave 的摘要说明
/// </summary>
public class UserSave : IHttpHandler,IRequiresSessionState { 

    /// <summary>
    /// Role ID that marks a platform administrator; every permission test in this handler looks for
    /// this value in a role list returned by USERROLEManager.GetRoles.
    /// </summary>
    private const int admin_roleID = 0;    //管理员的roleID
    /// <summary>
    /// Course ID -1 is used when granting or removing an administrator's course links;
    /// Resetpassword also compares a user's single role against this value to decide whether the
    /// user holds only the student role.
    /// </summary>
    private const int admin_courseID = -1; //管理员的courseID
    
    public void ProcessRequest(HttpContext context)
    {
        try
       {
           // The dispatch runs only when CheckUser.checkUserTimeOut() returns true; otherwise the
           // reply stays empty. An action that is missing or matches no branch also produces an
           // empty reply.
           if (CheckUser.checkUserTimeOut())
           {
               // The content type is set once here, so the JSON-looking replies written by the
               // methods below are still sent as text/plain.
               context.Response.ContentType = "text/plain";
               string action = context.Request.Form["action"];


               // Action names are compared with ==, which is ordinal and case-sensitive, so
               // "resetpassword" would match nothing. A null action matches no branch.
               if (action == "userBasicInfoSave")
               {
                   //用户基本信息保存
                   userBasicInfoSave(context);
               }
               else if (action == "userRoleSave")
               {
                   //用户角色保存
                   UserRoleSave(context);
               }
               else if (action == "userAuthorCourseSave")
               {
                   //用户授权课程保存
                   userAuthorCourseSave(context);
               }
               else if (action == "moveUsersToUserGroup")
               {
                   //将用户转移到分组
                   moveUsersToUserGroup(context);
               }
               else if (action == "addUsersToUserGroup")
               {
                   //添加用户到分组
                   addUsersToUserGroup(context);
               }
               else if (action == "bulkUsersSave")
               {
                   //批量保存
                   bulkUsersSave(context);
               }
               else if (action == "defaultSubjectSave")
               {
                   //批量设置默认科目
                   DefaultSubjectSave(context);
               }
               else if (action == "updateUsersState")
               {
                   //批量锁定\解锁用户
                   UpdateUsersState(context);
               }
               else if (action == "Resetpassword")
               {
                   //批量重置密码
                   Resetpassword(context);
               }
           }
       }
       catch (Exception ex)
       {
           // This catch covers every dispatched method, so a failure partway through a loop keeps
           // the database writes made before it. Any reply text already written stays in front of
           // the error text.
           context.Response.AddHeader("Error", "exception");
           Logger.Log(Logger.LEVEL.ERROR,"UserSave.cs",ex.Message+"\n"+ex.StackTrace);
           context.Response.Write("错误信息：" + ex.Message);
       }
    }
    /// <summary>
    /// Resets the password of each user in the comma-separated form field userIDs, deciding
    /// permission per target user, and unlocks every account it resets. The reply counts the
    /// successes and lists the reasons for any refusals.
    /// </summary>
    private void Resetpassword(HttpContext context)
    {
        string userIDs = context.Request.Form["userIDs"];
        // The caller's ID comes from LoginChecker here, while most other methods in this handler
        // read it from the session.
        int adminUserID = LoginChecker.GetUserID();
        
        List<int> adminRoles = USERROLEManager.GetRoles(adminUserID);
        //是否是平台管理员
        bool isAdmin = adminRoles.Contains(admin_roleID);
        //是否有编辑用户基本信息的权限
        bool isEditUser = Nature.BLL.Right.GetRightItem(adminUserID, RightItem.EditUser);
        //是否有分公司管理员的权限
        bool isBranchAdmin = Nature.BLL.Right.GetRightItem(adminUserID, RightItem.BranchAdmin);

        //自主招生项目
        string pluginName = ConfigManager.GetConfig("PluginName");
        // When the PluginName setting equals this exact value, the SJZZStudentGroupAdmin right
        // also counts as the EditUser right for this method.
        if ("SJZZYPlugin".Equals(pluginName))
        {
            //设置为 学生组管理员
            isEditUser |= Right.GetRightItem(adminUserID, RightItem.SJZZStudentGroupAdmin);
        } 
        // Collects refusal texts, one per refused user, so several refusals repeat the same
        // sentence in the reply.
        string msg = string.Empty;
        //循环处理
        string[] uSerIDS = userIDs.Split(',');
        // Counts successful resets; the final String.Format puts this number in the {0}
        // placeholder.
        int resetpswnumber = 0;
       
        // Holds the first two reset names joined by "、". The append runs only while the count is
        // below 3, so resets of a, b and c leave "a、b" here.
        string firstResetedUserName = string.Empty;//第一个被重置密码的账户
        // Accumulates reset IDs with a trailing comma, which TrimEnd removes before the IDs go to
        // the log.
        string resetedUserIDS = string.Empty;//被重置了密码的UserIDS

        foreach (string uSerID in uSerIDS)
        {
            // Skips empty entries, such as the one a trailing comma in userIDs produces.
            if (!string.IsNullOrEmpty(uSerID))
            {
                // A non-numeric entry makes Convert.ToInt32 throw FormatException. ProcessRequest
                // catches it, and users reset earlier in the loop stay reset.
                USERINFO u = USERManager.GetUserById(Convert.ToInt32(uSerID));

                //判断是否有权重置密码
                List<int> roles = USERROLEManager.GetRoles(u.UserID);
                //是否只有学生角色
                bool isStudentOnly = roles.Count == 1 && roles[0] == admin_courseID;

                //判断是否可以重置密码
                bool ok = false;
                // The branches are exclusive and tried in order. An administrator may reset
                // anyone. A branch admin is judged only by branch match, even when it also has
                // EditUser, and a branch mismatch adds no message. An EditUser holder may reset
                // only student-only users. Anyone else may reset only student-only users it
                // created.
                if (isAdmin)
                {
                    ok = true;
                }
                //有“修改基本信息权限”的，
                //如果要重置分公司管理员密码，则需要具有重置分公司管理密码的权限
                else if (isBranchAdmin)
                {
                    //被重置密码的用户分公司与操作者的分公司ID是否一样
                    ok = (CacheManager.GetCache_UserInfo(Convert.ToInt32(uSerID)).BranchGroupID
                        == CacheManager.GetCache_UserInfo(adminUserID).BranchGroupID);
                }
                //有“编辑用户基本信息权限”的，
                else if(isEditUser)
                {
                    //只能重置学生账号的密码
                    if (isStudentOnly)
                    {
                        ok = true;
                    }
                    else
                    {
                        msg += "<br>只能重置学生账号的密码！";
                    }
                }
                else
                {
                    //“学生管理员”只管理自己创建的学生账号的密码
                    if (isStudentOnly)
                    {
                        // CreateID holds the creating caller's ID, as set by userBasicInfoSave and
                        // bulkUsersSave in this handler.
                        if (u.CreateID == adminUserID)
                        {
                            ok = true;
                        }
                        else
                        {
                            msg += "<br>只能重置当前账号创建的学生密码！";
                        }
                    }
                    else
                    {
                        msg += "只能重置学生账号的密码！";
                    }
                }
                // A permitted reset passes the user's Name to ModifyPwd as the new password and
                // sets lock state 0, so a locked account is also unlocked.
                if (ok)
                {
                    //重置密码
                    USERManager.ModifyPwd(u.UserID,u.Name);
                    
                    //解锁
                    USERManager.ModifyLockeState(u.UserID.ToString(), 0);
                    resetedUserIDS += u.UserID + ",";
                    resetpswnumber++;
                    // Only the first two names reach the log text; the count is added separately
                    // below.
                    if (resetpswnumber < 3)
                    {
                        firstResetedUserName = firstResetedUserName + (resetpswnumber > 1 ? "、" : "") + u.Name;
                    }
                }
            }
        }
        //如果成功重置了密码
        if (resetpswnumber > 0)
        {
            // The refusal texts appended in the loop contain no braces, so the String.Format in
            // the reply only fills this {0} with resetpswnumber.
            msg = "成功重置{0}个用户的密码！<br>" + msg;

            // For example, five resets starting with a and b log "重置了a、b等5个账户的密码。".
            firstResetedUserName = "重置了" + firstResetedUserName + "等"+resetpswnumber+"个账户的密码。";

            USERLOGManager.InsertUserLog(adminUserID
                                       , DateTime.Now
                                       , context.Request.UserHostAddress
                                       , UserLogAction.User_UpdatePwd
                                       , firstResetedUserName, resetedUserIDS.TrimEnd(','));
            
        }
        else
        {
            // This text has no placeholder, so the String.Format call below leaves it unchanged.
            msg = "权限不足，无法重置用户密码！<br>" + msg;
        }
        // The reply is built by hand with unquoted keys. success is always true, even when nothing
        // was reset; only msg tells the caller about failures.
        context.Response.Write("{success:true,msg:\"" + String.Format(msg, resetpswnumber) + "\"}");
    }
    /// <summary>
    /// Locks (type "lock") or unlocks (type "unLock") the users in userIDs after removing the
    /// caller's own ID and, for a non-admin caller, every administrator's ID. Any other type
    /// changes nothing and writes only the refusal notes.
    /// </summary>
    private void UpdateUsersState(HttpContext context)
    {
        string type = context.Request.Form["type"];
        string userIDs = context.Request.Form["userIDs"];
        // Reads the caller's ID from the session under the SessionList.LoginUserID key.
        int adminUserID = Convert.ToInt32(context.Session[SessionList.LoginUserID]);
        string msg = string.Empty;

        // The IDs are copied into a list so that entries can be removed. Matching is by string, so
        // an entry like "05" does not match the caller's ID 5.
        string[] idsTemp = userIDs.Split(',');
        List<string> ids = new List<string>();
        foreach (string id in idsTemp)
        {
            string TempID = id;
            ids.Add(TempID);
        }
        //不能操作自己
        if (ids.Contains(adminUserID.ToString()))
        {
            // List.Remove drops only the first match, so a caller ID listed twice keeps one copy
            // in the list.
            ids.Remove(adminUserID.ToString());
            msg = "不能操作自己！";
        }
        // A caller that is itself in the admin list skips this filter and may lock or unlock other
        // administrators.
        List<int> allAdminIDs = Nature.BLL.USERManager.GetAdminUserIDList();
        //被操作者中不能有系统管理员，
        if (!allAdminIDs.Contains(adminUserID))
        {
            bool f = false;
            foreach(int i in allAdminIDs)
            {
                if (ids.Contains(i.ToString()))
                {
                    ids.Remove(i.ToString());
                    f = true;
                }
            }
            // f records that at least one administrator was dropped, so the note is added once,
            // not once per administrator.
            if (f)
            {
                msg += "不能操作系统管理员！";
            }
        }
        
        // Rebuilds the comma list from the filtered IDs. For example, "3,5,7" sent by caller 5
        // becomes "3,7".
        userIDs = string.Empty;
        foreach (string id in ids)
        {
            string TempID = id;
            userIDs = userIDs + TempID + ",";
        }
        userIDs = userIDs.TrimEnd(',');
        //锁定
        if (type == "lock")
        {
            //执行操作
            msg = "共锁定" + ids.Count + "位用户！" + msg;
            // ids.Count is taken after filtering, so the reported count leaves out the caller and
            // any dropped administrators. The refusal notes follow the count.
            Nature.BLL.USERManager.ModifyLockeState(userIDs, 1);


            // The log records the same message text that the reply carries.
            USERLOGManager.InsertUserLog(adminUserID
                                       , DateTime.Now
                                       , context.Request.UserHostAddress
                                       , UserLogAction.UserManager_Locked
                                       , msg
                                         );
        }
        //解锁
        else if (type == "unLock")
        {
            // Mirrors the lock branch, with lock state 0 and the unlock log action.
            msg = "共解锁" + ids.Count + "位用户！" + msg;
            USERManager.ModifyLockeState(userIDs, 0);

            USERLOGManager.InsertUserLog(adminUserID
                                       , DateTime.Now
                                       , context.Request.UserHostAddress
                                       , UserLogAction.UserManager_UNLocked
                                       , msg);
        }

        // success is always true here; a refused or unknown type shows only in msg.
        context.Response.Write("{success:true,msg:\"" + msg + "\"}");
    }
    /// <summary>
    /// 用户基本信息保存
    /// </summary>
    /// <param name="context"></param>
    private void userBasicInfoSave(HttpContext context)
    {
        // Creates a user when the form field userID is empty and otherwise updates that user. It
        // then rewrites group membership according to the caller's role, saves extra detail
        // fields, stores or clears the photo, and replies with the user ID, the last-updated time
        // and UI flags. The strong-password checks return before anything is written.
        Logger.Log(Logger.LEVEL.DEBUG, "UserSave", "调试userBasicInfoSave第一步：");
         
        // The caller's ID is read from the session key "LoginUserID". It is stored as CreateID and
        // used for every permission check below.
        int LoginUserID = Convert.ToInt32(context.Session["LoginUserID"]);//添加者ID

        //添加用户者的信息
        USERINFO person = USERManager.GetUserById(LoginUserID);
        // The caller's branch. The value 0 means no branch, which lets the chosen groups decide
        // the new user's branch below.
        int BranchGroupID = person.BranchGroupID;

        string userName = context.Request.Form["userName"];         //用户名
        string trueName = context.Request.Form["trueName"];         //真实名称
        string userID = context.Request.Form["userID"];             //用户ID
        string groupIDs = context.Request.Form["groupIDs"];         //所在分组
        string pwd = context.Request.Form["pwd"];                   //密码
        string confirmPwd = context.Request.Form["confirmPwd"];     //确认密码
        string userCode = context.Request.Form["userCode"];         //编码
        string userMobile = context.Request.Form["userMobile"];     //手机号
        string userMail = context.Request.Form["userMail"];         //人员邮箱
        string lastUpdated = null;
        int NewUserID = 0;

        USERINFO user = new USERINFO();

        // The branch code prefix is added to both the user name and the user code; the real name
        // is stored as typed.
        user.Name = USERManager.AddBranchCodePrefix(userName);
        user.UserCode = USERManager.AddBranchCodePrefix(userCode);
        user.ChineseName = trueName;
        user.Password = pwd;
        user.CreateID = LoginUserID;
        user.Mobile = userMobile;
        user.Mail = userMail;
        // Locked is true only when isLock is present and parses as a boolean, such as "true" or
        // "True". Any other non-empty value makes Convert.ToBoolean throw FormatException.
        user.Locked = (!String.IsNullOrEmpty(context.Request.Form["isLock"])) && Convert.ToBoolean(context.Request.Form["isLock"]);

        Logger.Log(Logger.LEVEL.DEBUG, "UserSave", "调试userBasicInfoSave第2步：");

        // The same message is returned by both strong-password failures below.
        string message = "密码至少8位字符，必须包含大写字母，小写字母，和特殊字符！";
        //新增
        if (String.IsNullOrEmpty(userID))
        {
            //若开启了强密码
            bool isOpenStrongpass = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStudentStrongPassword"), false);
            // When creating a user, only the student setting OpenStudentStrongPassword is read,
            // and it defaults to false.
            if (isOpenStrongpass)
            {
                bool isStrong = Regex.IsMatch(pwd, @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)[^\u4E00-\u9FA5]{8,30}$");
                if (!isStrong)
                {
                    JsonObject resp = new JsonObject();
                    resp.setAttribute("success", false);
                    resp.setAttribute("msg", message);
                    context.Response.Write(resp);
                    // The method returns before AddUser, so a rejected password creates no user.
                    return;
                }
            }
            // The ID returned by AddUser is used for every later step: branch, groups, details and
            // photo.
            NewUserID = USERManager.AddUser(user);

            Logger.Log(Logger.LEVEL.DEBUG, "UserSave", "调试userBasicInfoSave第3步：");
            //如果是分支机构管理员添加的用户
            //．则判断是否有重新选择分公司
            if (BranchGroupID == 0)
            {
                // Takes the first group of type "Branch" among the chosen groups, or 0 if there is
                // none.
                int BranchGroupID2 = GetBranchGroupID(groupIDs);
                if (BranchGroupID2 > 0)
                {
                    BranchGroupID = BranchGroupID2;
                }
            }

            //并设置所属分公司(在添加分组于新用户之间，否则向复制机构的数据时，这些tybe不会被过滤到)
            if (BranchGroupID > 0)
            {
                // Assigns the branch and makes the new user a member of the branch group itself.
                USERManager.ModifySetBranchGroupID(BranchGroupID, NewUserID);
                //《2》若没有选择分组，则新用户属于某个分公司，进而也要属于该分公司的分组
                if (String.IsNullOrEmpty(groupIDs))
                {
                    // Filling groupIDs here also affects the membership step below. For an
                    // administrator caller, that step deletes all of the user's groups and re-adds
                    // only the listed ones.
                    groupIDs = BranchGroupID.ToString();
                }
                GROUPUSERManager.AddGroupUser(BranchGroupID, NewUserID);
                // Removes the cached membership table so that later reads reload group membership.
                CacheManager.Remove("table_GroupsUsers");
            }

            // The last-updated time is read back after the write so that the reply carries the
            // stored value.
            lastUpdated = Convert.ToString(USERManager.GetUserById(NewUserID).Lastupdated);
            ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.COMMON);
            oActionParams.AddParam(new ActionParam(ParamType.UserID, user.UserID, user.Name));//用户有必要纳入动态参数解析
            USERLOGManager.InsertUserLog(LoginUserID
                                           , DateTime.Now
                                           , context.Request.UserHostAddress
                                           , UserLogAction.User_Insert
                                           , oActionParams
                                           );
        }
        //修改
        else
        {
            // In update mode, NewUserID is the posted ID; an empty pwd skips the strength check.
            NewUserID = Convert.ToInt32(userID);

            //进行特别判断，
            if (!string.IsNullOrEmpty(pwd))
            {
                //1.原来的角色是否全是负数的角色ID(也就是学生角色ID),
                List<int> originallyRoles = USERROLEManager.GetRoles(NewUserID);
                //是否是学生
                bool isStudent = true;
                // isStudent stays true when every role is negative, including when the user has no
                // roles at all.
                foreach (int roleid in originallyRoles)
                {
                    if (roleid >= 0)
                    {
                        isStudent = false;
                        break;
                    }
                }
                //2.判断是否开启强密码
                bool isOpenStrongpass = false;
                // Students are checked against OpenStudentStrongPassword and all other users
                // against OpenStrongPassword; both default to false.
                if (isStudent)
                {
                    isOpenStrongpass = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStudentStrongPassword"), false);
                }
                else
                {
                    isOpenStrongpass = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("OpenStrongPassword"), false);
                }
                //3.进行验证密码
                if (isOpenStrongpass)
                {
                    bool isStrong = Regex.IsMatch(pwd, @"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)[^\u4E00-\u9FA5]{8,30}$");
                    if (!isStrong)
                    {
                        JsonObject resp = new JsonObject();
                        resp.setAttribute("msg", message);
                        resp.setAttribute("success", false);
                        context.Response.Write(resp);
                        return;
                    }
                }
            }
            //如果是分支机构管理员添加的用户
            //．则判断是否有重新选择分公司
            if (BranchGroupID == 0)
            {
                // Only a caller without a branch can move the updated user to the branch found
                // among the chosen groups.
                int BranchGroupID2 = GetBranchGroupID(groupIDs);
                if (BranchGroupID2 > 0)
                {
                    user.BranchGroupID = BranchGroupID2;
                }
            }

            // ModifyUser receives a USERINFO built fresh from the form, with UserID set from the
            // posted ID.
            user.UserID = Convert.ToInt32(userID);
            bool res = USERManager.ModifyUser(user);

            lastUpdated = Convert.ToString(USERManager.GetUserById(Convert.ToInt32(userID)).Lastupdated);
            ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.COMMON);
            oActionParams.AddParam(new ActionParam(ParamType.UserID, user.UserID, user.Name));//用户有必要纳入动态参数解析
            USERLOGManager.InsertUserLog(LoginUserID
                                           , DateTime.Now
                                           , context.Request.UserHostAddress
                                           , UserLogAction.User_Update
                                           , oActionParams);
        }

        //所在分组
        //取出是否有编辑人员基本信息的权限
        bool isEditUser = Right.GetRightItem(LoginUserID, RightItem.EditUser);
        bool isCoursesUserArea = Right.GetRightItem(LoginUserID, RightItem.CoursesUserArea);
        bool isBranchAdmin = Right.GetRightItem(LoginUserID, RightItem.BranchAdmin);
        //若编辑用户，则要考虑添加到的分组问题
        List<int> roles = USERROLEManager.GetRoles(LoginUserID);
        //若是平台管理员，则可已添加到任何分组
        if (roles.Contains(admin_roleID))
        {
            // An administrator caller replaces membership: all of the user's groups are deleted,
            // then each listed group is added. An empty groupIDs leaves the user in no group.
            bool res = GROUPUSERManager.DelGroupUserByUserID(NewUserID);
            if (!String.IsNullOrEmpty(groupIDs))
            {
                foreach (string ID in groupIDs.Split(','))
                {
                    // res is overwritten on each add, so only the last result remains.
                    res = GROUPUSERManager.AddGroupUser(Convert.ToInt32(ID), NewUserID);
                }
                CacheManager.Remove("table_GroupsUsers");
            }
        }
        //如果登录者不是平台管理员
        else
        {
            //若没有选择分组，则新用户属于某个分公司，进而也要属于该分公司的分组
            if (BranchGroupID > 0)
            {
                // A branch-bound caller who chose no group puts the user in the branch group.
                if (String.IsNullOrEmpty(groupIDs))
                {
                    groupIDs = BranchGroupID.ToString();
                }
            }
            // A non-admin caller without EditUser changes no membership in this section.
            if (isEditUser)
            {
                //获取登陆者具有管理权限的分组集合
                List<int> adminGroupIDs = GROUPUSERManager.GetAdminGroupsByUserID(LoginUserID);
                //got到人员原来所在的分组
                List<int> previousGroupIDs = Nature.DAL.GROUPUSERService.GetGroupsByUserID(NewUserID);
                List<int> GroupUser = new List<int>();
                string[] selectedGroup = groupIDs.Split(',');

                if (!String.IsNullOrEmpty(groupIDs))
                {
                    foreach (string g in selectedGroup)
                    {
                        // Groups are added without a membership check, unlike addUsersToUserGroup,
                        // which calls checkGroupUsers first.
                        GROUPUSERManager.AddGroupUser(Convert.ToInt32(g), NewUserID);
                        GroupUser.Add(Convert.ToInt32(g));
                    }
                    CacheManager.Remove("table_GroupsUsers");
                }

                //如果用户之前是属于登陆者有管理权限的分组
                //且登陆者不包含在新所属分组中，则要从登陆者的分组表中删除
                foreach (int g in previousGroupIDs)
                {
                    // For example, with previous groups {2,5,9}, caller-managed groups {5,9} and
                    // selected groups {9}, only group 5 is removed. Group 2 stays because the
                    // caller does not manage it.
                    if (adminGroupIDs.Contains(g) && !GroupUser.Contains(g))
                        GROUPUSERManager.DelGroupUser(g, NewUserID);
                }
            }

        }

        //详细信息保存
        //获取用户选择的详细信息字段
        string fieldIDs = context.Request.Form["fieldIDs"];
        string attachInfo = context.Request.Form["attachInfo"];
        // attachInfo arrives URL-encoded and must decode to a JSON object with one key
        // "field_<id>" for each ID listed in fieldIDs.
        attachInfo = HttpUtility.UrlDecode(attachInfo);
        if (!String.IsNullOrEmpty(attachInfo) && !String.IsNullOrEmpty(fieldIDs))
        {
            //构造相应的Fields ID集合
            string[] fieldIDNames = fieldIDs.Split(',');
            // The cast throws InvalidCastException when the parsed text is not a JSON object.
            JsonObject attachJson = (JsonObject)JsonTextParser.ParseText(attachInfo);
            Dictionary<int, string> fieldIDAndValues = new Dictionary<int, string>();
            foreach (string fieldIDName in fieldIDNames)
            {
                //获取相应的Fields IDName 的值
                object fieldValue = attachJson.getAttribute("field_" + fieldIDName);
                // A field ID listed twice makes Dictionary.Add throw ArgumentException before
                // anything is saved.
                fieldIDAndValues.Add(Convert.ToInt32(fieldIDName), fieldValue.ToString());
            }
            //相应地保存到数据库中去
            UserDetailsManager.SaveUserDetails(NewUserID, fieldIDAndValues);
        }


        // userPic holds a site-relative path with forward slashes, which are turned into Windows
        // separators below.
        string uploadPath = context.Request.Form["userPic"];

        if (!String.IsNullOrEmpty(uploadPath))
        {
            byte[] content = null;

            // Both paths are made absolute with GetFullPath, so ".." segments are resolved before
            // the folder check.
            string basePath = Path.GetFullPath(context.Server.MapPath("~"));
            string path = Path.GetFullPath(Path.Combine(basePath, uploadPath.Replace("/", "\\")));
            string extension = Path.GetExtension(path).Replace(".", "");
            // The photo is read only when the file lies under the site root, has an image
            // extension and exists. If any check fails, content stays null and SaveUserPhoto still
            // runs with that extension.
            if (IsUnderFolder(path, basePath) && IsImageExtension(extension) && File.Exists(path))
            {
                using (FileStream fs = File.OpenRead(path))
                {

                    // content is sized to the file length and filled in 1024-byte chunks, with
                    // index counting the chunks. The bound check keeps the last chunk inside
                    // content. For a 2500-byte file, chunks 0 and 1 fill bytes 0–2047, and chunk 2
                    // writes bytes 2048–2499 and skips every i of 452 or more.
                    content = new byte[fs.Length];
                    byte[] chunk = new byte[1024];
                    int readBytes;
                    int index = 0;
                    while ((readBytes = fs.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        for (int i = 0; i < 1024; i++)
                        {
                            if (index * 1024 + i < content.Length)
                            {
                                content[index * 1024 + i] = chunk[i];
                            }
                        }
                        index++;
                    }
                }
            }

            USERManager.SaveUserPhoto(NewUserID, content, extension);
        }
        else
        {
            USERManager.SaveUserPhoto(NewUserID, null, null);
            string root = context.Server.MapPath("~/");
            string photo = Path.Combine(root, "temp\\photo\\uid_" + userID+ ".jpg");
            if (File.Exists(photo))
            {
                File.Delete(photo);
            }
        }

        //平台管理员
        //所在分组、授权课程区域可以编辑
        //根据权限，对界面进行可编辑处理
        bool isAuthenCourse = false;
        // The course-authorization area is editable for callers with EditUser or BranchAdmin.
        if (isEditUser)
        {
            isAuthenCourse = true;
        }
        else
        {
            isAuthenCourse = isBranchAdmin;
        }

        JsonObject jsonObj = new JsonObject();
        JsonObject jsonBehavior = new JsonObject();

        jsonObj.setAttribute("success", true);
        // The ID is cast to double, the numeric type passed to this JsonObject; isEditDel below is
        // always true.
        jsonObj.setAttribute("userID", (double)NewUserID);
        jsonObj.setAttribute("lastLoginTime", lastUpdated);
        jsonBehavior.setAttribute("isEditDel", true);
        jsonBehavior.setAttribute("isAuthenCourse", isAuthenCourse);
        jsonObj.setAttribute("OptionsBehavior", jsonBehavior);
        context.Response.Write(jsonObj);
    }
    private static bool IsImageExtension(string extension)
    {
        string[] allowed = { "jpg", "jpeg", "png", "gif", "bmp" };
        // The comparison ignores case, so "JPG" passes; an empty extension fails.
        return Array.IndexOf(allowed, extension.ToLowerInvariant()) >= 0;
    }
    private static bool IsUnderFolder(string path, string folder)
    {
        // Adding the trailing separator stops a sibling folder from passing the check. For
        // example, "C:\site2\a.jpg" does not start with "C:\site\".
        string prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// 获取分公司ID
    /// </summary>
    /// <param name="groupIDs"></param>
    /// <returns></returns>
    private int GetBranchGroupID(string groupIDs)
    {
        // A null groupIDs makes Trim throw NullReferenceException; a value that is empty or only
        // spaces returns 0.
        if (String.IsNullOrEmpty(groupIDs.Trim()))
        {
            return 0;
        }
        //先检查groupIDs里面有没有分公司ID
        string[] sGroups = groupIDs.Split(',');
        List<GROUPINFO> all = Nature.BLL.CacheManager.GetCache_Groups();
        foreach (string sg in sGroups)
        {
            // A non-numeric entry throws FormatException, which ProcessRequest catches.
            int groupID = Convert.ToInt32(sg);
            GROUPINFO g = all.Find(delegate(GROUPINFO _g) { return _g.GroupID == groupID; });
            // The first Branch-type group in list order wins. For example, "7,3" with both groups
            // of type Branch returns 7.
            if (g.Type == "Branch")
            {
                return g.GroupID;
            }
        }
        return 0;
    }
    /// <summary>
    /// 用户角色保存
    /// </summary>
    /// <param name="context"></param>
    private void UserRoleSave(HttpContext context)
    { 
        // Applies the roles in roleIDs to each user in the comma-separated userID. When type is
        // empty or "BatchResetRole", existing roles are deleted first; any other type adds to
        // them. A non-admin caller may neither remove nor grant a role it does not hold itself.
        int LoginUserID = Convert.ToInt32(context.Session["LoginUserID"]);
        List<int> LoginRoles = USERROLEManager.GetRoles(LoginUserID);//添加者的角色集合
        string roleIDs = context.Request.Form["roleIDs"];			 //角色ID1,角色ID2.....
        string type = context.Request.Form["type"];                 //是否是重置数据 
        string userID = context.Request.Form["userID"];             //用户ID


        string[] UserIDs = userID.Split(',');
        for (int i = 0; i < UserIDs.Length; i++)
        {

            int idUserID = Convert.ToInt32(UserIDs[i]);
            // OldRole stays empty when roleIDs is empty, so the check further down then treats a
            // former administrator as no longer one.
            List<int> OldRole = new List<int>(); ;//原来的角色的集合
            // Roles before any change, used for the permission check and the administrator-removal
            // check.
            List<int> OldRole1 = USERROLEManager.GetRolessByUserID(idUserID);
            //删除原来的角色
            if (String.IsNullOrEmpty(type) || type.Equals("BatchResetRole"))
            {
                //若不是平台管理员，不能删除自己不具有的角色
                if (!LoginRoles.Contains(admin_roleID))
                {
                    // On the first role the caller lacks, the method returns. Users processed
                    // earlier keep their changes, and no success reply is written.
                    foreach (int oldRoleID in OldRole1)
                    {
                        if (!LoginRoles.Contains(oldRoleID))
                        {
                            JsonObject resp = new JsonObject();
                            resp.setAttribute("success", false);
                            resp.setAttribute("msg", "非法操作！");
                            context.Response.Write(resp);
                            Logger.Log(Logger.LEVEL.ERROR, "UserSave.UserRoleSave", "疑似非法设置其他账号角色，FORM:" + context.Request.Form.ToString());
                            return;
                        }
                    }
                }
                // Deletion happens only after every old role has passed the permission check.
                bool delRole = USERROLEManager.DelUserRoleByUserID(idUserID);
            }

            //添加选中的角色
            if (!String.IsNullOrEmpty(roleIDs))
            {
                String[] strRoles = roleIDs.Split(',');

                for (int j = 0; j < strRoles.Length; j++)
                {
                    int insertRoleID = Convert.ToInt32(strRoles[j]);
                    //若不是平台管理员，要授权角色集合里判断一下，不能越权
                    if (!LoginRoles.Contains(admin_roleID))
                    {
                        // Every role to grant must be one the caller holds. A violation returns
                        // after earlier roles of this user may already have been deleted or added.
                        if (!LoginRoles.Contains(insertRoleID))
                        {
                            JsonObject resp = new JsonObject();
                            resp.setAttribute("success", false);
                            resp.setAttribute("msg", "非法操作！");
                            context.Response.Write(resp);
                            Logger.Log(Logger.LEVEL.ERROR, "UserSave.UserRoleSave", "疑似非法设置其他账号角色，FORM:" + context.Request.Form.ToString());
                            return;
                        }
                    }
                    bool addRole = USERROLEManager.AddUserRole(idUserID, insertRoleID);
                }
                // Roles are read back after the adds to see whether the user is now an
                // administrator.
                OldRole = USERROLEManager.GetRolessByUserID(idUserID);
                //若是管理员
                if (OldRole.Contains(admin_roleID))
                {
                    // An administrator's course links are cleared, then course -1 is added both as
                    // an admin course and as a student course.
                    bool res = CoursesUserManager.DelCourseUserByuserID(idUserID);
                    CoursesUserManager.AddCourseUser_Admin(idUserID, admin_courseID);
                    CoursesUserManager.AddCourseUser_Student(idUserID, admin_courseID);
                }
            }


            //若OLDROLE里有管理员，现在没有
            if (OldRole1.Contains(admin_roleID) && !OldRole.Contains(admin_roleID))
            {
                // For example, roles {0,3} before and {3} after remove the user's link to course
                // -1.
                bool rs = CoursesUserManager.DelCourseUser(idUserID, admin_courseID);
            }


            //保存用户操作
            ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.COMMON);
            // The log entry for each user records the user's name and the raw roleIDs string.
            oActionParams.AddParam(new ActionParam(ParamType.UserID, idUserID, USERManager.GetUserById(idUserID).Name));//用户有必要纳入动态参数解析
            oActionParams.AddParam(new ActionParam(ParamType.Param, roleIDs));//这个要处理才有意义
            USERLOGManager.InsertUserLog(Convert.ToInt32(LoginUserID)
                                           , DateTime.Now
                                           , context.Request.UserHostAddress
                                           , UserLogAction.User_Role
                                           , oActionParams);

        }
        System.Threading.Thread.Sleep(100);
        // Clears the cached user list after a 100 ms pause so that later reads reload roles.
        HttpRuntime.Cache.Remove("USERS_Cache");

        context.Response.Write("{success:true}");
    }
    /// <summary>
    /// 用户授权课程保存
    /// </summary>
    /// <param name="context"></param>
    private void userAuthorCourseSave1(HttpContext context)
    {    
        // When addcourse is "true", ModifyUserCourseList is called; any other value calls
        // AddUserCourseList. Both receive the course list and the administrator course ID.
        string LoginUserID = context.Session["LoginUserID"].ToString();           //顶替当前登录用户的ID  
        int userID = Convert.ToInt32(context.Request.Form["userID"]);             //访问权限的用户ID
        string authorCourseIDs = context.Request.Form["authorCourseIDs"];		  //访问权限课程ID1,访问权限课程ID2.....
        string addcourse = context.Request.Form["addcourse"];
        if ("true".Equals(addcourse))
        {
            CoursesUserManager.ModifyUserCourseList(userID, authorCourseIDs, admin_courseID);
        }
        else
        {
            CoursesUserManager.AddUserCourseList(userID, authorCourseIDs, admin_courseID);
        }
        // The success text is written before logging, so an exception during logging appends the
        // catch's error text after it.
        context.Response.Write("{success:true}");

        //保存用户操作
        ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.COMMON);
        oActionParams.AddParam(new ActionParam(ParamType.UserID, userID, USERManager.GetUserById(userID).Name));//用户有必要纳入动态参数解析
        oActionParams.AddParam(new ActionParam(ParamType.Param, authorCourseIDs));//这个要处理才有意义
        USERLOGManager.InsertUserLog(Convert.ToInt32(LoginUserID)
                                       , DateTime.Now
                                       , context.Request.UserHostAddress
                                       , UserLogAction.User_Course
                                       , oActionParams
                                       );
    }
    /// <summary>
    /// 用户授权科目保存(播放课程)
    /// </summary>
    /// <param name="context"></param>
    private void userAuthorCourseSave(HttpContext context)
    {
        // Grants the user the listed courses as admin links. Unless add is "true", all of the
        // user's course links are deleted first and the student (play) links read beforehand are
        // added back afterwards.
        string LoginUserID = context.Session["LoginUserID"].ToString();           //顶替当前登录用户的ID  
        int userID = Convert.ToInt32(context.Request.Form["userID"]);             //访问权限的用户ID
        string authorCourseIDs = context.Request.Form["authorCourseIDs"];		  //访问权限课程ID1,访问权限课程ID2.....

        //不是管理员角色的播放课程
        List<CoursesUsers> cus = CoursesUserManager.GetAuthorizeCourse_Student(userID);
        string addcourse = context.Request.Form["add"];
        //现将不是管理员角色的播放课程给清除了
        if (!"true".Equals(addcourse))
        {
            bool res = CoursesUserManager.DelCourseUserByuserID(userID);
        }

        //若要添加课程的管理角色
        bool rsc = false;
        // A target that holds role 0 gets its link to course -1 added again.
        if (USERROLEManager.GetRoles(userID).Contains(admin_roleID))
        {
            rsc = CoursesUserManager.AddCourseUser_Admin(userID, admin_courseID);
        }

        //授权的课程集合 属性为播放课程的集合
        if (!String.IsNullOrEmpty(authorCourseIDs))
        {
            String[] strCourses = authorCourseIDs.Split(',');
            for (int i = 0; i < strCourses.Length; i++)
            {
                // rsc is overwritten on each add and never checked.
                rsc = CoursesUserManager.AddCourseUser_Admin(userID, Convert.ToInt32(strCourses[i]));
            }
        }

        //重新添加原先被清除掉的不是管理员角色的播放课程
        if (!"true".Equals(addcourse) || !String.IsNullOrEmpty(authorCourseIDs))
        {
            foreach (CoursesUsers entity in cus)
            {
                CoursesUserManager.AddCourseUser_Student(userID, entity.CourseID);
            }
        }
        context.Response.Write("{success:true}");

        //保存用户操作
        ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.COMMON);
        oActionParams.AddParam(new ActionParam(ParamType.UserID, userID, USERManager.GetUserById(userID).Name));//用户有必要纳入动态参数解析
        oActionParams.AddParam(new ActionParam(ParamType.Param, authorCourseIDs));//这个要处理才有意义
        USERLOGManager.InsertUserLog(Convert.ToInt32(LoginUserID)
                                   , DateTime.Now
                                   , context.Request.UserHostAddress
                                   , UserLogAction.User_Course
                                   , oActionParams);

    }
    /// <summary>
    /// Deletes all group memberships of the listed users, then adds every user to every listed
    /// group. For example, 2 users and 3 groups give 6 adds.
    /// </summary>
    private void moveUsersToUserGroup(HttpContext context)
    {
        string userIDs = context.Request.Form["userIDs"];					//用户ID1,用户ID2.....
        string userGroupIDs = context.Request.Form["userGroupIDs"];			//用户组ID1,用户组ID2.....
        // This overload takes the whole comma-separated user list in one call.
        bool res = GROUPUSERManager.DelGroupUser(userIDs);					//删掉之前所在的用户组中的用户

        string[] user = userIDs.Split(',');
        string[] userGp = userGroupIDs.Split(',');
        for (int i = 0; i < user.Length; i++)
        {
            for (int j = 0; j < userGp.Length; j++)
            {
                bool resAdd = GROUPUSERManager.AddGroupUser(Convert.ToInt32(userGp[j]), Convert.ToInt32(user[i]));
            }
        }
        context.Response.Write("{success:true}");


        //保存用户操作
        ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.GROUPBEHAVIOR);
        // The log records the group IDs, the user count and the user IDs.
        oActionParams.AddParam(new ActionParam(ParamType.GroupID, userGp));
        oActionParams.AddParam(new ActionParam(ParamType.UserCount, user.Length));
        oActionParams.AddParam(new ActionParam(ParamType.UserIDs, user));
        USERLOGManager.InsertUserLog(Convert.ToInt32(context.Session["LoginUserID"])
                                        , DateTime.Now
                                        , context.Request.UserHostAddress
                                        , UserLogAction.User_MoveGroup
                                        , oActionParams
                                        );
    }

    /// <summary>
    /// Keeps existing memberships and adds only the user-group pairs that checkGroupUsers reports
    /// as missing.
    /// </summary>
    private void addUsersToUserGroup(HttpContext context)
    {

        string userIDs = context.Request.Form["userIDs"];					//用户ID1,用户ID2.....
        string userGroupIDs = context.Request.Form["userGroupIDs"];			//用户组ID1,用户组ID2.....
        string[] groupUser = userIDs.Split(',');
        string[] userGp = userGroupIDs.Split(',');
        for (int i = 0; i < groupUser.Length; i++)
        {
            for (int j = 0; j < userGp.Length; j++)
            {
                if (!GROUPUSERManager.checkGroupUsers(Convert.ToInt32(userGp[j]), Convert.ToInt32(groupUser[i])))
                {
                    bool res = GROUPUSERManager.AddGroupUser(Convert.ToInt32(userGp[j]), Convert.ToInt32(groupUser[i]));
                }
            }
        }

        context.Response.Write("{success:true}");

        //保存用户操作
        ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.GROUPBEHAVIOR);
        oActionParams.AddParam(new ActionParam(ParamType.GroupID, userGp));
        oActionParams.AddParam(new ActionParam(ParamType.UserCount, groupUser.Length));
        oActionParams.AddParam(new ActionParam(ParamType.UserIDs, groupUser));
        USERLOGManager.InsertUserLog(Convert.ToInt32(context.Session["LoginUserID"])
                                       , DateTime.Now
                                       , context.Request.UserHostAddress
                                       , UserLogAction.User_AddGroup
                                       , oActionParams);

    }

    /// <summary>
    /// Creates accounts named preName plus a zero-padded number for each number from lowerNumber to
    /// highNumber inclusive. Names that already exist are skipped and reported.
    /// </summary>
    private void bulkUsersSave(HttpContext context)
    {
        int succCount = 0;
        List<int> BulkUserIDs = new List<int>();
        string preName = context.Request.Form["preName"];     //用户名前缀
        int lowerNumber = Convert.ToInt32(context.Request.Form["lowerNumber"]);     //开始序号
        // When lowerNumber is greater than highNumber, the loop runs zero times and the reply
        // reports success.
        int highNumber = Convert.ToInt32(context.Request.Form["highNumber"]);   //结束序号
        string userGroupIDs = context.Request.Form["userGroupIDs"];	  //用户组ID1,用户组ID2.....
        int defaultSubjectID = String.IsNullOrEmpty(context.Request.Form["defaultSubjectID"]) ? 0 : Convert.ToInt32(context.Request.Form["defaultSubjectID"]);	  //默认科目ID
        int defaultCourseID = String.IsNullOrEmpty(context.Request.Form["defaultCourseID"]) ? 0 : Convert.ToInt32(context.Request.Form["defaultCourseID"]); //默认课程ID
        string LoginUserID = context.Session["LoginUserID"].ToString();     //当前登陆者的ID
        USERINFO LoginUser = USERManager.GetUserById(Convert.ToInt32(LoginUserID));
        int User_Result = 0;
        string resStr = String.Empty;
        JsonObject resp = new JsonObject();

        // The pad width is the length of highNumber as typed. For example, highNumber "100" gives
        // the format "000", so numbers 1 to 100 become stu001 to stu100; "0100" gives a width of
        // 4.
        string fieldStr = new string('0', context.Request.Form["highNumber"].Length);
        for (int i = lowerNumber; i <= highNumber; i++)
        {
            string userName = preName + i.ToString(fieldStr);
            if (!USERManager.checkUserName(userName, "-1"))
            {
                USERINFO user = new USERINFO();
                String username = USERManager.AddBranchCodePrefix(userName);
                user.Name = username;					//编码，系统自动累加
                user.ChineseName = user.Name;			//真实姓名，添加为系统自动编码的名字
                // The initial password and the real name are both the prefixed user name.
                user.Password = user.Name;				//初始密码与用户名一致
                user.CreateID = Convert.ToInt32(LoginUserID);
                user.UserCode = username;
                user.DefaultSubjectID = defaultSubjectID;
                user.DefaultCourseID = defaultCourseID;
                //继承上级管理员的机构ID
                user.BranchGroupID = LoginUser.BranchGroupID;
                // AddUser returns the new ID, which is used for the group adds and the log.
                User_Result = USERManager.AddUser(user);

                if (!String.IsNullOrEmpty(userGroupIDs))
                {
                    String[] GroupIDs = userGroupIDs.Split(',');

                    for (int j = 0; j < GroupIDs.Length; j++)
                    {
                        // Each new user is added to every listed group without a membership check.
                        bool GU_Result = GROUPUSERManager.AddGroupUser(Convert.ToInt32(GroupIDs[j]), User_Result);
                    }
                }
                succCount++;
                BulkUserIDs.Add(User_Result);

            }
            else
            {
                // Skipped names are joined with commas for the failure message.
                resStr += (String.IsNullOrEmpty(resStr) ? "" : ",") + userName;
            }

        }

        // success is false when any name was skipped, even though the other accounts were created.
        if (!String.IsNullOrEmpty(resStr))
        {
            resp.setAttribute("success", false);
            resp.setAttribute("msg", "部分数据添加失败!</br>" + resStr + ",在数据库中有重复！其他添加成功！");
        }
        else
        {
            resp.setAttribute("success", true);
            resp.setAttribute("msg", "批量添加成功!");
        }
        context.Response.Write(resp);

        //保存用户操作
        ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.COMMON);
        oActionParams.AddParam(new ActionParam(ParamType.UserCount, succCount));
        oActionParams.AddParam(new ActionParam(ParamType.UserIDs, BulkUserIDs));
        USERLOGManager.InsertUserLog(Convert.ToInt32(context.Session["LoginUserID"])
                                       , DateTime.Now
                                       , context.Request.UserHostAddress
                                       , UserLogAction.User_InsertBulk
                                       , oActionParams);
    }

    private void DefaultSubjectSave(HttpContext context)
    {
        // A null userIDs throws NullReferenceException. An empty entry, for example from a
        // trailing comma, makes Convert.ToInt32 throw FormatException.
        string[] userIDs = context.Request.Form["userIDs"].Split(',');
        List<int> IDS = new List<int>();

        for (int i = 0; i < userIDs.Length; i++)
        {
            IDS.Add(Convert.ToInt32(userIDs[i]));
        }

        int defaultSubject = 0;
        int defaultCourse = 0;
        // A missing subject or course ID is sent as 0.
        if (!String.IsNullOrEmpty(context.Request.Form["defaultSubjectID"]))
        {
            defaultSubject = Convert.ToInt32(context.Request.Form["defaultSubjectID"]);
        }

        if (!String.IsNullOrEmpty(context.Request.Form["defaultCourseID"]))
        {
            defaultCourse = Convert.ToInt32(context.Request.Form["defaultCourseID"]);
        }

        // All listed users are updated in one call; the log entry is written only when that call
        // returns true.
        if (USERManager.ModifyBulkUsersDefaultSubjectCourse(IDS, defaultSubject, defaultCourse))
        {
            //保存用户操作
            ActionParams oActionParams = new ActionParams((int)ActionParams.CLASS.GROUPBEHAVIOR);
            oActionParams.AddParam(new ActionParam(ParamType.SubjectID, defaultSubject, SUBJECTManager.GetSubject(defaultSubject).Name));
            oActionParams.AddParam(new ActionParam(ParamType.UserCount, IDS.Count));
            oActionParams.AddParam(new ActionParam(ParamType.UserIDs, IDS));
            USERLOGManager.InsertUserLog(Convert.ToInt32(context.Session["LoginUserID"])
                                    , DateTime.Now
                                    , context.Request.UserHostAddress
                                    , UserLogAction.User_DefaultSubject
                                    , oActionParams);

            // Replies with the shared JSONTRUE text from JsonUtil; a failure replies with
            // JSONFALSE.
            context.Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            context.Response.Write(JsonUtil.JSONFALSE);
        }
    }


    //重写IsReusable属性
    public bool IsReusable
    {
        get
        {
            // Returning false tells ASP.NET not to reuse a handler instance across requests.
            return false;
        }
    }
}
