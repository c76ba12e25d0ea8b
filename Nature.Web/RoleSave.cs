/*
 * An HTTP handler that creates or updates an admin role and rebuilds its group and permission
 * links. An empty roleID inserts a new role. Otherwise the role's current groups are captured
 * first and then the role is modified. Either path drops the "Roles" cache entry and writes a
 * user-log entry. All group-role and role-permission rows are then deleted and re-added from the
 * comma-separated form fields. For role ID 0 the course-group rows are also resynchronized, with
 * course ID -1 passed for groups holding that role.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using Nature.Common;
using Nature.BLL;
using Nature.Model;
using System.Collections.Generic;

public class RoleSave : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// Role ID 0 triggers the course-group handling near the end. admin_courseID -1 is the course
    /// ID written for those groups.
    /// </summary>
    private const int admin_roleID = 0;
    private const int admin_courseID = -1;
    public void ProcessRequest(HttpContext context)
    {
        try
        {
            if (CheckUser.checkUserTimeOut())
            {
                context.Response.ContentType = "text/plain";
                int userID = LoginChecker.GetUserID();
                string roleName = context.Request.Form["roleName"];
                string description = context.Request.Form["description"];
                string permissions = context.Request.Form["permissions"];
                string roleID = context.Request.Form["roleID"];
                string groupIDs = context.Request.Form["groupIDs"];
                // The role is stamped with the branch group of the user making the request.
                int branchGroupID = CacheManager.GetCache_UserInfo(userID).BranchGroupID;

                List<int> groupIDList = new List<int>();

                ROLEADMIN role = new ROLEADMIN();
                role.RoleName = roleName;
                role.Description = description;
                role.BranchGroupID = branchGroupID;

                if (string.IsNullOrEmpty(roleID))
                {
                    role.CreateID = userID;
                    // AddRole's return value becomes the roleID used for every link written below.
                    roleID = ROLEADMINManger.AddRole(role).ToString();

                    HttpRuntime.Cache.Remove("Roles");

                    ActionParams parms = new ActionParams(1);
                    parms.AddParam(new ActionParam(ParamType.Role, Convert.ToInt32(roleID), role.RoleName));
                    USERLOGManager.InsertUserLog(userID, DateTime.Now, context.Request.UserHostAddress, UserLogAction.Role_Insert, parms);
                }
                else
                {
                    // These are the groups linked before the edit. They are read before the links
                    // are deleted so the role-0 branch can compare old and new. For a new role the
                    // list stays empty.
                    groupIDList = GROUPROLEManager.GetGroupRoleByRoleID(Convert.ToInt32(roleID));

                    role.RoleID = Convert.ToInt32(roleID);
                    ROLEADMINManger.ModifyRole(role);

                    HttpRuntime.Cache.Remove("Roles");

                    ActionParams parms = new ActionParams(1);
                    parms.AddParam(new ActionParam(ParamType.Role, role.RoleID, role.RoleName));
                    USERLOGManager.InsertUserLog(userID, DateTime.Now, context.Request.UserHostAddress, UserLogAction.Role_Update, parms);
                }
                // The links are always deleted, so an empty groupIDs or permissions field leaves
                // the role with no groups or no permissions.
                bool result = GROUPROLEManager.DelGroupRoleByRoleID(Convert.ToInt32(roleID));
                bool permissionsDeleted = RolesRightManager.DelRolePermissionByRoleID(Convert.ToInt32(roleID));
                if (!string.IsNullOrEmpty(groupIDs))
                {
                    // Each entry must parse as an int. An input such as "3,,5" throws on the empty
                    // entry after the deletions above have already run, so only some links are
                    // written.
                    foreach (string groupid in groupIDs.Split(','))
                    {
                        result = GROUPROLEManager.AddGroupRole(Convert.ToInt32(groupid), Convert.ToInt32(roleID));//添加角色和组关系
                    }
                }
                if (!string.IsNullOrEmpty(permissions))
                {
                    foreach (string permission in permissions.Split(','))
                    {
                        result = RolesRightManager.AddRolePermission(Convert.ToInt32(roleID), Convert.ToInt32(permission));//添加角色和权限关系
                    }
                }

                if (Convert.ToInt32(roleID).Equals(admin_roleID))
                {
                    // All rows for course -1 are cleared, and then one row is added for each
                    // submitted group.
                    bool courseGroupResult = COURSEGROUPManager.DelCourseGroupByCourseID(admin_courseID);
                    string[] groupIDArr = string.IsNullOrEmpty(groupIDs) ? new string[0] : groupIDs.Split(',');
                    foreach (string groupid in groupIDArr)
                    {
                        result = COURSEGROUPManager.AddCourseGroup_Admin(Convert.ToInt32(groupid), admin_courseID);
                    }
                    // A group that held the role before but is no longer submitted gets a row for
                    // every course from GetAllCourses. With old groups [2,5] and new input "5,7",
                    // group 2 receives every course.
                    for (int i = 0; i < groupIDList.Count; i++)
                    {
                        if (!groupIDArr.Contains(groupIDList[i].ToString()))
                        {
                            List<COURSE> courseList = COURSEManager.GetAllCourses();
                            foreach (Nature.Model.COURSE item in courseList)
                            {
                                int courseID = item.CourseID;
                                courseGroupResult = COURSEGROUPManager.AddCourseGroup_Admin(Convert.ToInt32(groupIDList[i]), courseID);//新权限设置没有的组将之前有权限的课程都加入此组
                            }
                        }
                    }
                    // A group that is submitted now but was not linked before has all its
                    // course-group rows replaced by the single -1 row. In the example above that
                    // is group 7.
                    for (int i = 0; i < groupIDArr.Length; i++)
                    {
                        if (!groupIDList.Contains(Convert.ToInt32(groupIDArr[i])))
                        {
                            courseGroupResult = COURSEGROUPManager.DelCourseGroupByGroupID(Convert.ToInt32(groupIDArr[i]));
                            courseGroupResult = COURSEGROUPManager.AddCourseGroup_Admin(Convert.ToInt32(groupIDArr[i]), admin_courseID);//新进组的权限为所有课程组
                        }
                    }
                }

                // The reply has unquoted keys, for example {success:true,roleID:12}.
                context.Response.Write("{success:true,roleID:" + roleID.ToString() + "}");
   
            }
        }
        catch (Exception ex)
        {
            context.Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "RoleSave.ashx", ex.Message + "\n" + ex.StackTrace);
            context.Response.Write("错误信息：" + ex.Message);
        }
       
    }

    /// <summary>
    /// Returning false makes ASP.NET create a new handler instance for each request.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
