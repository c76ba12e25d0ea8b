/*
 * Imports users from the first worksheet of an Excel file on a worker thread while progress is
 * published through Session. Setup reads the header row into a column map, joins it with the JSON
 * field mapping, and parses the group mapping and common groups. Each data row is then processed:
 * the user is looked up or created, fields, password, details and groups are applied, and a
 * per-row result is recorded. A row failure is caught and reported for that row only, while a
 * setup failure ends the whole import. The finally block makes current equal total however the
 * method ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using Aspose.Cells;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 从 Excel 导入用户（在线程中运行 ExportUsersThread）。
    /// fileName：上传的 Excel 的完整路径，取第一个工作表，第一行为列名。
    /// mappingArr：[{source:"列名",target:"字段"}]，字段（不分大小写）为 name、chinesename、password、usercode、idcard、mobile、mail、qq、weixin、
    /// groupname（所在组，可为“上级\下级”）或 field_明细字段ID。
    /// groupMappingArr：[{sourceName:"Excel 中的组名",groupID:组ID}]；groupIDs：每个导入的用户都加入的组（逗号分隔）。
    /// para：IsUpdateUserinfo、IsUpdateGroup、IsUpdatePassword（用户已存在时更新）、AddGroup（组不存在时创建）、
    /// IsUpdateExcel（在 Excel 末列写入每行的结果）、PasswordPrefix（没有密码列时，密码为前缀加用户名）、DefaultRoleID（新用户的角色）。
    /// 进度记在 g 的 Session：importUserTotalCount、importUserCurrent、importUserMsg。
    /// </summary>
    public class ImportUserThread
    {
        /// <summary>
        /// All public fields must be set before ExportUsersThread starts; g supplies the Session
        /// used for progress and for BranchGroupID.
        /// </summary>
        public Page g;
        public string fileName;
        public string mappingArr;
        public string groupMappingArr;
        public string groupIDs;
        public Dictionary<string, object> para;
        public int userID;
        public string userIP;

        /// <summary>
        /// Property names SetUserFields may set by reflection; each must match a USERINFO property
        /// exactly, and Name and Password are listed but set elsewhere.
        /// </summary>
        private static readonly string[] UserFields = { "Name", "ChineseName", "Password", "UserCode", "IDCard", "Mobile", "Mail", "QQ", "WEIXIN" };

        public void ExportUsersThread()
        {
            System.Web.SessionState.HttpSessionState session = g.Session;
            // Total starts at 1 so a reader sees a non-zero denominator before the row count is
            // known.
            session["importUserTotalCount"] = 1;
            session["importUserCurrent"] = 0;
            session["importUserMsg"] = string.Empty;
            int added = 0;
            int updated = 0;
            try
            {
                Workbook workbook = new Workbook(fileName);
                Cells cells = workbook.Worksheets[0].Cells;
                int columnCount = cells.MaxDataColumn + 1;
                Dictionary<string, int> columns = new Dictionary<string, int>();
                for (int j = 0; j < columnCount; j++)
                {
                    // Header names are trimmed; when two headers share a name, the later column
                    // wins.
                    columns[cells[0, j].StringValue.Trim()] = j;
                }
                //字段 - 列
                Dictionary<string, int> fields = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                // Keys use a case-insensitive comparer, so targets such as "name" or "mobile"
                // match the checks below; mappings whose source is empty or not a header are
                // dropped, and a repeated target keeps the last column.
                foreach (object item in ((JsonArray)JsonTextParser.ParseText(mappingArr)).Items)
                {
                    JsonObject mapping = (JsonObject)item;
                    string source = Convert.ToString(mapping.getAttribute("source"));
                    if (!string.IsNullOrEmpty(source) && columns.ContainsKey(source))
                    {
                        fields[Convert.ToString(mapping.getAttribute("target"))] = columns[source];
                    }
                }
                Dictionary<string, int> groupMapping = new Dictionary<string, int>();
                if (!string.IsNullOrEmpty(groupMappingArr))
                {
                    foreach (object item in ((JsonArray)JsonTextParser.ParseText(groupMappingArr)).Items)
                    {
                        JsonObject mapping = (JsonObject)item;
                        // These names are matched exactly and case-sensitively against the group
                        // cell text in AddToGroups.
                        groupMapping[Convert.ToString(mapping.getAttribute("sourceName"))] = Convert.ToInt32(mapping.getAttribute("groupID"));
                    }
                }
                List<int> commonGroups = new List<int>();
                // A null groupIDs yields no common groups; each non-empty entry must parse as an
                // integer or setup fails.
                foreach (string id in (groupIDs ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    commonGroups.Add(Convert.ToInt32(id));
                }
                // The login name comes from Name, or from UserCode when Name is not mapped; with
                // neither there is nothing to match users on.
                if (!fields.ContainsKey("Name") && !fields.ContainsKey("UserCode"))
                {
                    session["importUserMsg"] = "没有对应用户名的列，无法导入用户！<br/>";
                    session["importUserCurrent"] = 1;
                    return;
                }

                // A BranchGroupID of 0 turns off the check that an existing user belongs to the
                // same branch.
                int branchGroupID = Convert.ToInt32(session["BranchGroupID"]);
                string passwordPrefix = Convert.ToString(Para("PasswordPrefix"));
                // A missing DefaultRoleID gives 0, which means no role is added.
                int defaultRoleID = Convert.ToInt32(Para("DefaultRoleID") ?? 0);
                // MaxDataRow is the zero-based index of the last row with data and row 0 is the
                // header, so it equals the number of data rows: a header plus 3 rows gives 3, and
                // the loop runs i = 1..3.
                session["importUserTotalCount"] = cells.MaxDataRow;
                for (int i = 1; i <= cells.MaxDataRow; i++)
                {
                    string loginName = Cell(cells, i, fields, fields.ContainsKey("Name") ? "Name" : "UserCode");
                    string result;
                    if (string.IsNullOrEmpty(loginName))
                    {
                        result = "第" + i + "行没有用户名，跳过";
                    }
                    else
                    {
                        try
                        {
                            USERINFO user = USERManager.GetUserByName(loginName);
                            bool isNew = user == null;
                            // A user found under another non-zero branch is reported and left
                            // unchanged.
                            if (!isNew && branchGroupID != 0 && user.BranchGroupID != branchGroupID)
                            {
                                result = "用户:" + loginName + "已经存在，账号已经被其他机构占用！";
                            }
                            else
                            {
                                if (isNew)
                                {
                                    user = new USERINFO();
                                    user.Name = loginName;
                                    user.BranchGroupID = branchGroupID;
                                    user.CreateID = userID;
                                    // The default password is the prefix plus the login name, e.g.
                                    // prefix "p" and user "li" give "pli"; a non-empty Password
                                    // cell replaces it below.
                                    user.Password = passwordPrefix + loginName;
                                }
                                if (isNew || Flag("IsUpdateUserinfo"))
                                {
                                    SetUserFields(user, cells, i, fields);
                                }
                                // For an existing user the password changes only with
                                // IsUpdatePassword and a non-empty cell.
                                if (isNew || Flag("IsUpdatePassword"))
                                {
                                    string password = Cell(cells, i, fields, "Password");
                                    if (!string.IsNullOrEmpty(password))
                                    {
                                        user.Password = password;
                                    }
                                }
                                if (isNew)
                                {
                                    // The id returned by AddUser is stored before the role,
                                    // details and groups are written, since all of them use it.
                                    user.UserID = USERManager.AddUser(user);
                                    if (defaultRoleID != 0)
                                    {
                                        USERROLEManager.AddUserRole(user.UserID, defaultRoleID);
                                    }
                                    added++;
                                }
                                else
                                {
                                    USERManager.ModifyUser(user);
                                    updated++;
                                }
                                Dictionary<int, string> details = new Dictionary<int, string>();
                                foreach (KeyValuePair<string, int> field in fields)
                                {
                                    // A target like field_12 is a detail field keyed by 12; a
                                    // non-numeric suffix throws and fails only this row.
                                    if (field.Key.StartsWith("field_", StringComparison.OrdinalIgnoreCase))
                                    {
                                        details[Convert.ToInt32(field.Key.Substring(6))] = cells[i, field.Value].StringValue.Trim();
                                    }
                                }
                                if (details.Count > 0 && (isNew || Flag("IsUpdateUserinfo")))
                                {
                                    UserDetailsManager.SaveUserDetails(user.UserID, details);
                                }
                                // AddToGroups only adds memberships; it removes none.
                                if (isNew || Flag("IsUpdateGroup"))
                                {
                                    AddToGroups(user.UserID, Cell(cells, i, fields, "GroupName"), groupMapping, commonGroups, branchGroupID);
                                }
                                result = (isNew ? "新建用户:" : "更新用户:") + loginName;
                            }
                        }
                        catch (Exception e)
                        {
                            result = "导入用户:" + loginName + "时发生错误！" + e.Message;
                            Logger.Log(Logger.LEVEL.ERROR, "ImportUserThread.ExportUsersThread", e.Message + e.StackTrace);
                        }
                    }
                    // Results accumulate as HTML lines in Session for whoever reads progress.
                    session["importUserMsg"] = session["importUserMsg"] + result + "<br/>";
                    if (Flag("IsUpdateExcel"))
                    {
                        // The result goes into the column right after the last data column, so the
                        // sheet's own data is not overwritten.
                        cells[i, columnCount].PutValue(result);
                    }
                    session["importUserCurrent"] = i;
                }
                if (Flag("IsUpdateExcel"))
                {
                    cells[0, columnCount].PutValue("导入结果");
                    // The uploaded file is overwritten only after the row loop finishes; a setup
                    // failure leaves it unchanged.
                    workbook.Save(fileName);
                }
                CacheManager.Remove("table_GroupsUsers");
                USERLOGManager.InsertUserLog(userID, DateTime.Now, userIP, UserLogAction.User_Import, "从Excel导入用户，新建" + added + "个，更新" + updated + "个。");
            }
            catch (Exception e)
            {
                session["importUserMsg"] = session["importUserMsg"] + "导入失败：" + e.Message + "<br/>";
                Logger.Log(Logger.LEVEL.ERROR, "ImportUserThread.ExportUsersThread", e.Message + e.StackTrace);
            }
            finally
            {
                session["importUserCurrent"] = session["importUserTotalCount"];
            }
        }

        /// <summary>
        /// Copies mapped columns to same-named USERINFO properties by reflection; unmapped fields
        /// keep their values, and a mapped but blank cell sets an empty string.
        /// </summary>
        private void SetUserFields(USERINFO user, Cells cells, int row, Dictionary<string, int> fields)
        {
            foreach (string name in UserFields)
            {
                if (name == "Name" || name == "Password" || !fields.ContainsKey(name))
                {
                    continue;
                }
                typeof(USERINFO).GetProperty(name).SetValue(user, Cell(cells, row, fields, name), null);
            }
        }

        //加入 Excel 中所写的组（按对应关系，或按名称查找、创建）及公共的组
        private void AddToGroups(int newUserID, string groupName, Dictionary<string, int> groupMapping, List<int> commonGroups, int branchGroupID)
        {
            // Copies commonGroups so adding this row's group does not change the list shared by
            // all rows.
            List<int> groups = new List<int>(commonGroups);
            if (!string.IsNullOrEmpty(groupName))
            {
                int groupID;
                // The explicit mapping wins; otherwise FindAndCreateGroup resolves the name, with
                // AddGroup passed to allow creating it, and only a positive id is used.
                if (!groupMapping.TryGetValue(groupName, out groupID))
                {
                    groupID = GROUPINFOManager.FindAndCreateGroup(groupName, branchGroupID, Flag("AddGroup"));
                }
                if (groupID > 0)
                {
                    groups.Add(groupID);
                }
            }
            foreach (int groupID in groups)
            {
                GROUPUSERManager.AddGroupUser(groupID, newUserID);
            }
        }

        private string Cell(Cells cells, int row, Dictionary<string, int> fields, string field)
        {
            // Unmapped fields give an empty string, so callers treat missing columns like blank
            // cells.
            return fields.ContainsKey(field) ? cells[row, fields[field]].StringValue.Trim() : string.Empty;
        }

        private object Para(string key)
        {
            return para != null && para.ContainsKey(key) ? para[key] : null;
        }

        private bool Flag(string key)
        {
            // Missing keys count as false; a value must be a bool or text that Convert.ToBoolean
            // accepts, such as "true".
            return Convert.ToBoolean(Para(key) ?? false);
        }
    }
}
