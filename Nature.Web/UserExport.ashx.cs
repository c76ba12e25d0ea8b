/*
 * Serves two posted actions that share the session key "flag". exportUsersDialog checks the
 * caller's right, logs the request, and gathers users either by a group list or by JSON filters.
 * It then joins each user with bulk-loaded display data into a DataTable of fixed columns plus
 * per-branch detail fields. That table is written as an Excel file under ~/Temp, and the flag is
 * set from "false" to "true" only when the save succeeds. requestLoadInfo is meant to be polled
 * after the export to read that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using Aspose.Cells;
using System.Data;
using System.IO;
using Nature.BLL;
using Nature.Model;
using Nature.DAL.Util;
using Nature.Common.Export;
using Nature.Common;

/// <summary>
/// IsReusable is false, so ASP.NET creates a new instance for each request; IRequiresSessionState
/// gives it read/write access to the session flag.
/// </summary>
public class UserExport : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{

    public void ProcessRequest(HttpContext context)
    {

        // Any exception in either action ends up in the outer catch, which only logs it; for an
        // export this leaves the flag at "false".
        try
        {


            string action = context.Request.Form["action"];

            if (action == "exportUsersDialog")
            {
                // The flag is reset first, so a poll during the export reports false until the
                // file has been saved.
                context.Session["flag"] = "false";
                context.Response.Charset = "gb2312";
                context.Response.ContentType = "application/ms-excel";
                context.Response.ContentEncoding = Encoding.GetEncoding("gb2312");
                string userGroupID = context.Request.Form["userGroupID"];
                string brower = context.Request.Form["brower"];


                // Convert.ToInt32 turns a missing session value into 0, which is then looked up as
                // user 0.
                int loginUserID = Convert.ToInt32(context.Session["LoginUserID"]);
                USERINFO adminUser = CacheManager.GetCache_UserInfo(loginUserID);
                bool canExport = Right.GetRightItem(adminUser.UserID, RightItem.AssistManagerUser);
                // Without the right, the method returns before the flag becomes "true", so polling
                // keeps seeing false.
                if (!canExport)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "UserExport.ashx", "权限不足，非法访问用户导出");
                    return;//非法访问
                }

                Logger.Log(Logger.LEVEL.INFO, "UserExport.ashx", "导出用户信息");
                USERLOGManager.InsertUserLog(loginUserID, System.DateTime.Now, context.Request.UserHostAddress,
                    new Nature.BLL.Action("UserExport", "导出用户信息到Excel。", 0), "导出用户信息到Excel。");


                StringBuilder htmlBuilder = new StringBuilder();
                htmlBuilder.AppendLine("自动编号,登录名,真实姓名,用户编码,角色,用户所属组,手机，体重，sds,邮箱，是否锁定，最后登录时间");

                // "root" means every group, so an empty group list is passed on.
                if (userGroupID == "root")
                {
                    userGroupID = string.Empty;
                }
                else
                {
                    // The list starts with the selected group and, when sub-groups are enabled,
                    // GetTreeChildren appends its descendants. For input "5" with children 7 and
                    // 8, the loop below gives "5,5,7,8".
                    List<int> ids = new List<int>();
                    ids.Add(Convert.ToInt32(userGroupID));
                    bool hasChildGroup = ConfigManager.GetBoolean(ConfigManager.AdminSubGroup,false);
                    if (hasChildGroup)
                    {
                        List<GROUPINFO> groups = CacheManager.GetCache_Groups();

                        GROUPROLEManager.GetTreeChildren(Convert.ToInt32(userGroupID), groups, ids);
                    }
                    foreach (int id in ids)
                    {
                        userGroupID = userGroupID + "," + id;
                    }
                }
                string param = context.Request.Form["param"];
                List<USERINFO> users = new List<USERINFO>();
                Dictionary<string, string> searchArgs = new Dictionary<string, string>();
                int branchGroupID = adminUser.BranchGroupID;
                // The admin's branch restriction goes in before the client's filters, so a filter
                // key named BranchGroupID makes Dictionary.Add throw and the export ends in the
                // outer catch.
                if (branchGroupID > 0)
                {
                    searchArgs.Add("BranchGroupID", branchGroupID.ToString());
                }
                int totalCount = 0;
                if (!string.IsNullOrEmpty(param))
                {
                    Nature.Common.Json.JsonObject filters = (Nature.Common.Json.JsonObject)Nature.Common.Json.JsonTextParser.ParseText(param);
                    foreach (KeyValuePair<string, object> pair in filters.Attributes)
                    {
                        // Filters with empty values are dropped, so a blank field in the form does
                        // not narrow the search.
                        if (!string.IsNullOrEmpty(pair.Value.ToString()))
                        {
                            searchArgs.Add(pair.Key, pair.Value.ToString());
                        }
                    }
                    // With filters, the search runs on the argument dictionary alone, which holds
                    // the filters and the branch; the group list is used only in the unfiltered
                    // call.
                    users = USERManager.GetUsersByGroupIDs(0, 0, searchArgs, out totalCount);
                }
                else
                {
                    param = string.Empty;
                    users = USERManager.GetUsersByGroupIDs(userGroupID, param, 0, 0, out totalCount, adminUser.BranchGroupID);
                }

                List<ROLEADMIN> roles = ROLEADMINManger.GetAllRoles();

                string userIDList = "0";

                List<int> userIDs = new List<int>();

                // Collects the IDs so the display fields for all users come back in one bulk query
                // instead of one query per user.
                foreach (USERINFO item in users)
                {
                    userIDList = userIDList + "," + item.UserID.ToString();
                    userIDs.Add(Convert.ToInt32(item.UserID.ToString()));
                }

                USERINFO userInfo = CacheManager.GetCache_UserInfo(LoginChecker.GetUserID());
                int userBranchGroupID = userInfo.BranchGroupID;

                // The branch decides which extra detail fields exist; each becomes a column named
                // "field_" plus its FieldID.
                List<UserDetailFields> dFields = UserDetailsManager.GetUserDetailFieldsByBranchGroupID(userBranchGroupID);

                DataTable userTable = new DataTable("exportUserInfoTable");
                DataTable userInfoDisplayFields = USERManager.GetUserDisplayFieldsByUserIDs(userIDs);


                userTable.Columns.Add("Name");
                userTable.Columns.Add("ChineseName");
                userTable.Columns.Add("UserCode");
                userTable.Columns.Add("RoleNames");
                userTable.Columns.Add("groupNames");
                userTable.Columns.Add("Mobile");
                userTable.Columns.Add("Mail");
                userTable.Columns.Add("locked");
                userTable.Columns.Add("lastLoginTime");
                foreach (UserDetailFields dField in dFields)
                {
                    userTable.Columns.Add("field_" + dField.FieldID);
                }

                // Header captions must stay in the same order as the columns added above, because
                // the header row and the grid are written separately.
                List<string> fieldNames = new List<string>();
                fieldNames.Add("登录名");
                fieldNames.Add("真实姓名");
                fieldNames.Add("用户编码");
                fieldNames.Add("角色");
                fieldNames.Add("用户组");
                fieldNames.Add("手机");
                fieldNames.Add("邮箱");
                fieldNames.Add("用户是否锁定");
                fieldNames.Add("最后登录时间");
                foreach (UserDetailFields dField in dFields)
                {
                    fieldNames.Add(dField.Name);
                }


                foreach (USERINFO item in users)
                {
                    string lastLoginTime = item.LastContacted.HasValue ? item.LastContacted.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";

                    DataRow dr = userTable.NewRow();
                    dr["Name"] = item.Name;
                    dr["ChineseName"] = item.ChineseName;
                    dr["UserCode"] = item.UserCode;
                    dr["lastLoginTime"] = lastLoginTime;
                    dr["locked"] = item.Locked;

                    // The cell first gets the boolean and is then overwritten with one of two
                    // display strings.
                    if (item.Locked)
                    {
                        dr["locked"] = "是";
                    }
                    else
                    {
                        dr["locked"] = "否";
                    }
                    // DataTable column lookup is case-insensitive when no two names differ only by
                    // case, so "mobile", "mail" and "Field_" resolve to the columns added as
                    // "Mobile", "Mail" and "field_".
                    dr["mobile"] = item.Mobile;
                    dr["mail"] = item.Mail;


                    // Filters the bulk display table for this user. If no row matches, rows[0]
                    // throws and the whole export falls to the outer catch.
                    DataRow[] rows = userInfoDisplayFields.Select("UserID=" + item.UserID);

                    dr["RoleNames"] = DBUtil.DB2Value(rows[0]["RoleNames"], "").ToString();
                    string groupIDs = DBUtil.DB2Value(rows[0]["groupIDs"], "").ToString();
                    string groupNames = GROUPUSERManager.GetGroupNames(groupIDs, true);
                    dr["groupNames"] = groupNames;

                    foreach (UserDetailFields dField in dFields)
                    {
                        // Hidden fields keep their column but stay empty (DBNull) for every user.
                        if (dField.Visible == 1)
                        {
                            dr["Field_" + dField.FieldID] = DBUtil.DB2Value(rows[0]["Field_" + dField.FieldID], "").ToString();
                        }
                    }

                    userTable.Rows.Add(dr);
                }

                string fileName = "导出用户列表" + System.DateTime.Now.ToString("yyyyMMdd") + ".xls";
                string serverPath = HttpContext.Current.Server.MapPath("~/Temp");

                ExcelBuilder excelBuilder = new ExcelBuilder();
                Worksheet sheet = excelBuilder.InsertSheet("用户信息");
                // Writes the caption row first; InsertGrid then writes the table without its own
                // column names below it.
                excelBuilder.InsertRow(fieldNames.ToArray());
                excelBuilder.InsertGrid(userTable, 1, 0, false);
                excelBuilder.RemoveAt("Sheet1");
                excelBuilder.SaveAs(serverPath, fileName, true);
                // Only reached after SaveAs returns, so "true" means the file exists in ~/Temp.
                context.Session["flag"] = "true";
            }
            else if (action == "requestLoadInfo")
            {
                try
                {

                    // On the first poll after a missing flag, ToString on null throws and the
                    // catch answers {flag:false}.
                    context.Response.Write("{flag:" + context.Session["flag"].ToString() + "}");
                    // Once "true" has been reported, the key is removed. The next poll then falls
                    // into the catch and reads false, so a finished export is reported only once.
                    if (context.Session["flag"] == "true")
                    {
                        context.Session.Remove("flag");
                    }
                }
                catch (Exception e)
                {
                    context.Response.Write("{flag:false}");
                }
            }


        }
        catch (Exception e)
        {
            Logger.Log(Logger.LEVEL.ERROR, "UserExport", e.Message + e.StackTrace);
        }
    }


    void Export(string fileName, StringWriter sw, string type, string brower, HttpContext context)
    {
        context.Response.ClearContent();
        if (type == "Excel")
        {
            context.Response.ContentType = "application/vnd.ms-excel";
        }
        else if (type == "Word")
        {
            context.Response.ContentType = "application/ms-word";
        }

        // Firefox ("FF") gets the raw file name; other browsers get it URL-encoded as UTF-8 so
        // non-ASCII names survive in the header.
        if (brower == "FF")
        {
            context.Response.AddHeader("content-disposition", "attachment; filename=" + fileName);
        }
        else
        {
            context.Response.AddHeader("content-disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName, System.Text.Encoding.UTF8));
        }
        // Writes the StringWriter's text, then flushes before the file deletion and session update
        // below.
        context.Response.Write(sw);
        context.Response.Flush();
        System.IO.File.Delete(fileName);
        context.Session["flag"] = "true";
        // Ends the request pipeline without the ThreadAbortException that Response.End would
        // raise.
        context.ApplicationInstance.CompleteRequest();
    }

    [Obsolete]
    string GetRoleNames(int userID, List<ROLEADMIN> roles)
    {

        // Builds an id/text node for every known role, then keeps those the user holds directly or
        // through a group. Order follows the roles list, e.g. roles 1 "A" and 2 "B" with user role
        // 2 and group role 1 give "A、B". No matches yield an empty string.
        List<Nature.Common.Json.JsonObject> nodes = new List<Nature.Common.Json.JsonObject>();
        Nature.Common.Json.JsonObject node = new Nature.Common.Json.JsonObject();
        List<int> ids = null;
        List<int> groupRoleIDs = GROUPROLEManager.GetRoleIDsByUserID(userID);

        List<int> userRoleIDs = USERROLEManager.GetRolessByUserID(userID);
        foreach (ROLEADMIN role in roles)
        {

            Nature.Common.Json.JsonObject roleNode = new Nature.Common.Json.JsonObject();
            roleNode.setAttribute("id", role.RoleID.ToString());
            roleNode.setAttribute("text", role.RoleName);

            nodes.Add(roleNode);

        }

        string roleNames = String.Empty;
        foreach (Nature.Common.Json.JsonObject roleNode in nodes)
        {
            if (userRoleIDs.Contains(Convert.ToInt32(roleNode.getAttribute("id"))) || groupRoleIDs.Contains(Convert.ToInt32(roleNode.getAttribute("id"))))
            {
                roleNames = roleNames + Convert.ToString(roleNode.getAttribute("text")) + "、";
            }
        }

        // Drops the separator left after the last name.
        return roleNames.TrimEnd(new char[] { '、' });
    }

    public bool IsReusable
    {
        get
        {
            return false;
        }
    }

}
