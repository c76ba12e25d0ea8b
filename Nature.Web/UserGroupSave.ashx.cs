/*
 * Handles posted user-group administration requests. ProcessRequest checks the session, logs the
 * form, and dispatches on the form's action value to one of five private handlers: create or edit
 * a group, replace a group's roles, grant courses, move a group in the tree, or delete a group.
 * Each handler reads ids from the form and the acting user's id from the LoginUserID session
 * value, calls the BLL managers and writes a small JSON-like reply. Handlers that change groups
 * also clear the cached group list so later reads reload it. Any exception is caught once at the
 * top and reported as message text.
 */
using System;
using System.Web;

using System.Collections.Generic;
using Nature.BLL;
using Nature.Model;
using System.Web.Security;
using System.Data;
using Nature.Common;

/// <summary>
/// IRequiresSessionState makes context.Session available, which every handler needs for
/// LoginUserID.
/// </summary>
public class UserGroupSave : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    
    /// <summary>
    /// The code treats role 0 specially: its holders are not added as members of groups they
    /// create, and groups holding it get course grants on the special course id below instead of
    /// real courses.
    /// </summary>
    private const int admin_roleID = 0;//具有所有权限的角色ID
    /// <summary>
    /// Used as the single course grant for groups holding role 0.
    /// </summary>
    private const int admin_courseID = -1;//具有所有权限的课程ID
    public void ProcessRequest(HttpContext context)
    {
        try
        {
            // If the session check fails, nothing is written and no action runs; an unknown or
            // missing action also gives an empty reply.
            if (CheckUser.checkUserTimeOut())
            {
                context.Response.ContentType = "text/plain";
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.Info, "UserGroupSave", context.Request.Form.ToString());
                string action = context.Request.Form["action"];
                if (action == "basicInfoSave")//用户组基本信息保存
                {
                    basicInfoSave(context);
                }
                else if (action == "userGroupRoleSave")
                {
                    userGroupRoleSave(context);
                }
                else if (action == "userGroupAuthorCourseSave")
                {
                    userGroupAuthorCourseSave(context);
                }
                else if ("updateNodeOrder".Equals(action))
                {
                    ModifyGroupPosition(context);
                }
                else if ("userGroupDelete".Equals(action))
                {
                    UserGroupDelete(context);
                }
            }
        }
        catch (Exception ex)
        {
            // Adds an Error header alongside the message text, because the body is plain text on
            // both success and failure.
            context.Response.AddHeader("Error", "exception");
            context.Response.Write("错误信息：" + ex.Message);
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.Error, "UserGroupSave.cs", ex.Message + ex.StackTrace);

        }
    }

    /*
     * 修改用户组的位置
     */
    private void ModifyGroupPosition(HttpContext context)
    {
        // Convert.ToInt32 turns a missing field (null) into 0; non-numeric text throws
        // FormatException, which ProcessRequest catches.
        int groupID = Convert.ToInt32(context.Request.Form["groupID"]);
        int parentID = Convert.ToInt32(context.Request.Form["parentID"]);
        int preID = Convert.ToInt32(context.Request.Form["preID"]);


        List<GROUPINFO> groups = CacheManager.GetCache_Groups();
        // An empty or missing setting means not read-only; any other value must parse as a
        // Boolean.
        string readonly_str = ConfigManager.GetConfig(ConfigManager.UserAdmin_SyncUsers_ReadOnly);
        bool read_only = false;
        if (!string.IsNullOrEmpty(readonly_str))
        {
            read_only = Convert.ToBoolean(readonly_str);
        }

        GROUPINFO sgroup = groups.Find(g => g.GroupID == groupID);
        // While read-only is on, groups of Type "department" cannot be moved; other groups still
        // can.
        if (read_only && sgroup.Type == "department")
        {
            context.Response.Write("{success:false}");
        }
        else
        {
            GROUPINFOManager.ModifyGroupPosition(groupID, parentID, preID);
            // The cache is cleared after the move so the next GetCache_Groups call reflects the
            // new position.
            CacheManager.Remove_Groups();
            context.Response.Write("{success:true}");
        }

    }

    /*
     * 用户组的基本信息保存
     */
    private void basicInfoSave(HttpContext context)
    {
        int userID = Convert.ToInt32(context.Session["LoginUserID"].ToString());
        USERINFO user = USERManager.GetUserById(userID);
        int branchGroupID = user.BranchGroupID;

        string groupName = context.Request.Form["groupName"];
        string groupDesc = context.Request.Form["groupDesc"];
        string groupParentID = context.Request.Form["parentID"];
        // A user with a positive BranchGroupID who posts parent "root" gets the group placed under
        // their branch instead. For example, branch 12 turns "root" into "12", so only users
        // without a branch reach the root-level path below.
        if (groupParentID == "root")
        {
            //如果当前用户属于组织管理员
            if (branchGroupID > 0)
            {
                groupParentID = branchGroupID.ToString();
            }
        }



        int groupID = 0;
        List<int> roleids = null;
        List<int> courseids = null;

        GROUPINFO group = new GROUPINFO();
        //去除名称中的危险字符
        groupName = Util.TrimHtml(groupName);
        group.Name = groupName;
        group.Description = groupDesc;
        group.CreateID = Convert.ToInt32(userID);
        List<int> userRoles = USERROLEManager.GetRoles(userID);
        // A new group under a real parent later copies the parent's roles and course grants, which
        // are fetched here.
        if (groupParentID != "root")
        {
            group.ParentGroupID = Convert.ToInt32(groupParentID);
            roleids = GROUPROLEManager.GetGroupRoleByGroupID(Convert.ToInt32(groupParentID));
            courseids = COURSEGROUPManager.GetCoursesByGroupID(Convert.ToInt32(groupParentID));
        }
        else//父节点为root时创建的节点为部门
        {
            // A root-level group gets Type "Branch" only under the two plugin names checked;
            // otherwise Type is left unset.
            string pluginName = ConfigManager.GetConfig("PluginName");
            if ("Nature.Plugin.ValleVelPlugin".Equals(pluginName) || "ValleVelPlugin".Equals(pluginName))
            {
                group.Type = "Branch";
            }
        }
        // An empty groupID means create; otherwise the posted id is edited.
        if (string.IsNullOrEmpty(context.Request.Form["groupID"]))//id为空，新增
        {
            groupID = GROUPINFOManager.AddGroup(group);
            // The creator becomes a member unless they hold role 0.
            if (!userRoles.Contains(admin_roleID))
            {
                GROUPUSERManager.AddGroupUser(groupID, userID);
            }
            if (roleids != null)
            {
                for (int i = 0; i < roleids.Count; i++)
                {
                   bool b = GROUPROLEManager.AddGroupRole(groupID, roleids[i]);   
                }
            }
            if (courseids != null)
            {
                for (int i = 0; i < courseids.Count; i++)
                {
                    bool b = COURSEGROUPManager.AddCourseGroup_Admin(groupID, courseids[i]);
                }
            }
            // Membership may have changed, so the group-user cache entry is dropped.
            CacheManager.Remove("table_GroupsUsers");
            context.Response.Write("{success:true,groupID:" + groupID.ToString() + "}");

            //记录操作日志
            Nature.BLL.ActionParams ap = new ActionParams(1);
            ap.AddParam(new ActionParam(ParamType.UserGroupID, groupID, GROUPINFOManager.GetGroupByID(groupID).Name));
            USERLOGManager.InsertUserLog(Convert.ToInt32(userID), DateTime.Now, context.Request.UserHostAddress, UserLogAction.UserGroup_Insert, ap);
        }
        else//修改用户组
        {
            group.GroupID = Convert.ToInt32(context.Request.Form["groupID"]);
            //如果编辑当前登陆人所属的节点，则父节点修改为空
            if (group.GroupID == branchGroupID)
            {
                // The user's own branch group is always saved with ParentGroupID 0, whatever
                // parentID was posted.
                group.ParentGroupID = 0;
            }
            // The cached original supplies the old name and parent for the log text.
            List<GROUPINFO> Groups = CacheManager.GetCache_Groups();
            GROUPINFO originalGroup = Groups.Find(g_temp => g_temp.GroupID == group.GroupID);
            string preGroupName = originalGroup.Name;
            int preParentID = originalGroup.ParentGroupID;
            GROUPINFO parent = null;
            int parentid = group.ParentGroupID;
            // Walks up the ancestors of the proposed parent through ParentGroupID until an id is
            // not in the cache. If the walk reaches the edited group, the new parent is one of its
            // descendants. For example, editing group 5 with parent 9, where 9→7→5, visits 9, then
            // 7, then 5, and rejects the edit. A parent 3 whose parent 0 is not cached breaks out
            // and saves.
            while (true)
            {
                parent = Groups.Find(g_temp => g_temp.GroupID == parentid);
                if (parent != null)
                {
                    if (parentid == group.GroupID)
                    {
                        Logger.Log(Logger.LEVEL.Error, "UserGroupSave.basicInfoSave", "疑似用户组死循环操作！" + context.Request.Form.ToString());
                        context.Response.Write("{success:false,msg:'异常操作，不能把父组修改为自己的子组！'}");
                        return;
                    }
                    else
                    {
                        parentid = parent.ParentGroupID;
                    }

                }
                else
                {
                    break;
                }
            }
            

            // The success reply is written only when ModifyContent returns true, but the log entry
            // is written either way.
            bool r = GROUPINFOManager.ModifyContent(group);
            if (r == true)
            {
                context.Response.Write("{success:true}");
            }

            // For example, renaming A to B and moving the group from 3 to 8 gives
            // "修改用户组[A]改为[B],父节点从[3]改为8".
            string LogDescription = "修改用户组";
            if (preGroupName != group.Name)
            {
                LogDescription += "[" + preGroupName + "]改为[" + group.Name + "]";
            }
            if (preParentID != group.ParentGroupID)
            {
                LogDescription += ",父节点从[" + preParentID + "]改为" + group.ParentGroupID;
            }

            USERLOGManager.InsertUserLog(userID, DateTime.Now, context.Request.UserHostAddress, UserLogAction.UserGroup_Update, LogDescription);
        }

        // Both create and edit reach this line; the rejected-cycle case returned earlier and
        // leaves the cache untouched.
        CacheManager.Remove_Groups();
    }

    /*
     * 用户组的角色保存
     */
    private void userGroupRoleSave(HttpContext context)
    {
        string userID = context.Session["LoginUserID"].ToString();
        int groupID = Convert.ToInt32(context.Request.Form["groupID"]);
        string roleIDs = context.Request.Form["roleIDs"];
        // The list starts with the posted group. With AdminSubGroup on, it is passed to
        // GetTreeChildren with the cached groups, and each id in it afterwards gets the same role
        // replacement.
        List<int> parentIDs = new List<int>();
        parentIDs.Add(groupID);
        bool AdminSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);
        if (AdminSubGroup)
        {
            List<GROUPINFO> Groups = CacheManager.GetCache_Groups();
            GROUPROLEManager.GetTreeChildren(groupID, Groups, parentIDs);
        }



        foreach (int current_group_id in parentIDs)
        {
            groupID = current_group_id;

            List<int> roleids_new = new List<int>();
            //原来的角色
            List<int> group_roles_old = GROUPROLEManager.GetGroupRoleByGroupID(Convert.ToInt32(groupID));



            //删除已有的角色
            GROUPROLEManager.DelGroupRoleByGroupID(Convert.ToInt32(groupID));

            // Each group's roles are replaced by the posted comma list. An empty roleIDs leaves
            // the group with no roles and roleids_new empty, and any non-integer entry, such as
            // the gap in "1,,2", throws.
            if (!string.IsNullOrEmpty(roleIDs))
            {
                string[] roleIDArray = roleIDs.Split(new char[] { ',' });
                for (int i = 0; i < roleIDArray.Length; i++)
                {
                    bool r = GROUPROLEManager.AddGroupRole(groupID, Convert.ToInt32(roleIDArray[i]));
                }

                //重新插入课程并且授权给该用户组
                roleids_new = GROUPROLEManager.GetGroupRoleByGroupID(groupID);
                // Gaining role 0 replaces all course grants with an admin grant and a student
                // grant on course -1.
                if (roleids_new.Contains(admin_roleID))//管理员
                {
                    //删除用户组授权课程
                    bool r1 = COURSEGROUPManager.DelCourseGroupByGroupID(groupID);
                    //创建特殊课程
                    COURSEGROUPManager.AddCourseGroup_Admin(groupID, admin_courseID);
                    COURSEGROUPManager.AddCourseGroup_Student(groupID, admin_courseID);
                }
            }
            // Losing role 0 removes the course -1 grant and grants admin rights on every course
            // from GetAllCourses; student grants are not added here.
            if (group_roles_old.Contains(admin_roleID) && !roleids_new.Contains(admin_roleID))
            {
                //删除管理员权限，恢复课程权限
                bool r1 = COURSEGROUPManager.DelCourseGroup(groupID, admin_courseID);
                List<COURSE> courses = COURSEManager.GetAllCourses();

                foreach (COURSE course in courses)
                {
                    int courseid_temp = course.CourseID;
                    bool r = COURSEGROUPManager.AddCourseGroup_Admin(groupID, courseid_temp);
                }


            }
            ActionParams ap = new ActionParams(1);
            ap.AddParam(new ActionParam(ParamType.UserGroupID, groupID, GROUPINFOManager.GetGroupByID(groupID).Name));
            ap.AddParam(new ActionParam(ParamType.UserGroupRole_New, roleIDs));
            // One log entry is written per processed group, each holding the full posted role
            // string.
            USERLOGManager.InsertUserLog(Convert.ToInt32(userID), DateTime.Now, context.Request.UserHostAddress, UserLogAction.UserGroup_Role, ap);
        }
        
        context.Response.Write("{success:true}");
    }

    /*
     * 用户组的课程权限授权
     */
    private void userGroupAuthorCourseSave(HttpContext context)
    {
        string userID = context.Session["LoginUserID"].ToString();
        int groupID = Convert.ToInt32(context.Request.Form["groupID"]);
        string authorCourseIDs = context.Request.Form["authorCourseIDs"];
        string add = context.Request.Form["add"];

        List<int> parentIDs = new List<int>();
        parentIDs.Add(groupID);
        bool AdminSubGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup, false);
        if (AdminSubGroup)
        {
            List<GROUPINFO> Groups = CacheManager.GetCache_Groups();
            GROUPROLEManager.GetTreeChildren(groupID, Groups, parentIDs);
        }

        // Any add value other than exactly "true" means replace: every listed group's course
        // grants are deleted first. With "true", the grants are added on top.
        if (!"true".Equals(add))     //如果是非添加，则先删除此组对应的权限
        {
            foreach (int del_group_id in parentIDs)
            {
                bool r = COURSEGROUPManager.DelCourseGroupByGroupID(del_group_id);
            }
        }
        foreach (int current_group_id in parentIDs)
        {
            groupID = current_group_id;


            //如果是管理员，则直接添加“任意课程”权限
            List<int> roleids = GROUPROLEManager.GetGroupRoleByGroupID(groupID);
            // Groups holding role 0 get only the admin grant on course -1 and ignore the posted
            // ids; other groups get both admin and student grants for each posted id.
            if (roleids.Contains(admin_roleID))
            {
                bool r = COURSEGROUPManager.AddCourseGroup_Admin(groupID, admin_courseID);

            }
            else
            {
                if (!string.IsNullOrEmpty(authorCourseIDs))
                {
                    string[] courseIDArray = authorCourseIDs.Split(new char[] { ',' });
                    for (int i = 0; i < courseIDArray.Length; i++)
                    {
                        bool r = COURSEGROUPManager.AddCourseGroup_Admin(groupID, Convert.ToInt32(courseIDArray[i]));
                        r = COURSEGROUPManager.AddCourseGroup_Student(groupID, Convert.ToInt32(courseIDArray[i]));
                    }
                }
            }

            ActionParams ap = new ActionParams(1);
            ap.AddParam(new ActionParam(ParamType.UserGroupID, groupID, GROUPINFOManager.GetGroupByID(groupID).Name));
            ap.AddParam(new ActionParam(ParamType.UserGroupRole_New, authorCourseIDs));
            USERLOGManager.InsertUserLog(Convert.ToInt32(userID), DateTime.Now, context.Request.UserHostAddress, UserLogAction.UserGroup_Course, ap);
        }
        context.Response.Write("{success:true}");

    }

    /*
     * 删除用户组
     */
    private void UserGroupDelete(HttpContext context)
    {
        context.Response.ContentType = "text/plain";

        int userID = Convert.ToInt32(context.Session["LoginUserID"].ToString());
        // Reads the user from the user cache, whereas basicInfoSave loads it through USERManager.
        USERINFO user = CacheManager.GetCache_UserInfo(userID);
        int branchGroupID = user.BranchGroupID;
        int groupID = Convert.ToInt32(context.Request.Form["groupID"]);
        // A missing value converts to false; text other than "true" or "false" (in any case)
        // throws.
        bool deleteUser = Convert.ToBoolean(context.Request.Form["checked"]);//是否连带用户组成员一起删除，false仅删除用户组
        // The name is read before deletion so the log can still record it.
        string groupName = GROUPINFOManager.GetGroupByID(groupID).Name;
        // The user's own branch group cannot be deleted; the reply calls it the root node.
        if (branchGroupID == groupID)//根节点
        {

            context.Response.Write("{success:false,msg:\"不能删除根节点\"}");
        }
        else
        {
            bool r = GROUPINFOManager.DelGroupByID(groupID, deleteUser,userID);

            context.Response.Write("{success:true}");

            CacheManager.Remove_Groups();

            //记录操作日志
            Nature.BLL.ActionParams ap = new ActionParams(1);
            ap.AddParam(new ActionParam(ParamType.UserGroupID, groupID, groupName));
            USERLOGManager.InsertUserLog(userID, DateTime.Now, context.Request.UserHostAddress, UserLogAction.UserGroup_Delete, ap);
        }

    }

    public bool IsReusable
    {
        get
        {
            // False tells ASP.NET not to reuse this handler instance for other requests.
            return false;
        }
    }
}
