/*
 * Exercises users, groups, roles and rights over HTTP. An administrator client from the shared
 * site fixture creates groups, users, roles and courses under random names. Separate clients,
 * signed in as those users, then check what each one is shown or allowed to do. The small helpers
 * wrap the save endpoints and return the new id parsed by Id, so every test builds its own data
 * before acting on it. Some checks read the database through Site.Sql, and Xlsx builds a minimal
 * workbook for the import test.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>Users, groups, roles and rights, the signed-in user's own data, settings and menus.</summary>
[Collection("site")]
public class UsersTests(Site site)
{
    /// <summary>
    /// Page that answers most user list, lookup and sign-in-info actions.
    /// </summary>
    const string UserPage = "CommonCmp/Data/User.aspx";

    /// <summary>
    /// 12-character random name (ju plus 10 hex digits of a new Guid), unique per call.
    /// </summary>
    static string NewName() => "ju" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Unlike the settings tests' helper, this one does not accept a quote before the number, so
    /// "id":"5" gives no match. An empty group then makes int.Parse throw.
    /// </summary>
    static int Id(string answer, string key) =>
        int.Parse(Regex.Match(answer, "\"?" + key + "\"?:(\\d+)").Groups[1].Value);

    /// <summary>
    /// Signs in on a fresh client and fails the test at once if the answer lacks success true.
    /// Later posts on the returned client are made as that user. type picks the sign-in kind, admin
    /// by default and practice for learners.
    /// </summary>
    async Task<HttpClient> SignIn(string name, string password, string type = "admin")
    {
        var client = site.NewClient();
        Assert.Contains("\"success\":true", await client.CheckLogin(("type", type),
            ("userName", name), ("passWord", password)));
        return client;
    }

    /// <summary>
    /// parentID root makes a top-level group; otherwise pass the parent's group id.
    /// </summary>
    static async Task<int> NewGroup(HttpClient admin, string name, string parentID = "root") =>
        Id(await admin.Post("UserGroupSave.ashx", ("action", "basicInfoSave"), ("groupName", name), ("groupDesc", ""),
            ("parentID", parentID)), "groupID");

    /// <summary>
    /// groupIDs is left empty for a user in no group. The user code and true name both repeat the
    /// name.
    /// </summary>
    static async Task<int> NewUser(HttpClient admin, string name, string password, string groupIDs = "") =>
        Id(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name),
            ("pwd", password), ("confirmPwd", password), ("userCode", name), ("userMobile", ""), ("userMail", ""),
            ("groupIDs", groupIDs)), "userID");

    /// <summary>
    /// permissions is a list of right ids such as 2. A role given groupIDs applies to the members
    /// of those groups.
    /// </summary>
    static async Task<int> NewRole(HttpClient admin, string name, string permissions, string groupIDs = "") =>
        Id(await admin.Post("RoleSave.ashx", ("roleName", name), ("description", ""), ("permissions", permissions),
            ("groupIDs", groupIDs)), "roleID");

    /// <summary>
    /// Lists the members of one group; the answer carries totalCount and the rows.
    /// </summary>
    static Task<string> Users(HttpClient admin, int groupID) =>
        admin.Post(UserPage, ("action", "getUserListByGroupID"), ("groupID", groupID.ToString()));

    [Fact]
    public async Task AdministratorAddsEditsAndListsAUser()
    {
        var admin = await site.Admin();
        var group = await NewGroup(admin, NewName());
        var name = NewName();
        var userID = await NewUser(admin, name, "Pass1234", group.ToString());
        // checkUserNameIsOnly answers success:false because the name is now taken.
        Assert.Contains("success:false", await admin.Post(UserPage, ("action", "checkUserNameIsOnly"), ("userName", name)));

        // Posting userID turns the same save action into an edit. It changes the true name and
        // mobile and locks the user.
        Assert.Contains("\"success\":true", await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"),
            ("userID", userID.ToString()), ("userName", name), ("trueName", "改名"), ("pwd", ""), ("userCode", name),
            ("userMobile", "13900000000"), ("userMail", ""), ("groupIDs", group.ToString()), ("isLock", "true")));

        var list = await Users(admin, group);
        Assert.Contains($"\"userID\":{userID},\"userName\":\"{name}\",\"trueName\":\"改名\"", list);
        Assert.Contains("\"mobile\":\"13900000000\",\"mail\":\"\",\"isLock\":true", list);
        Assert.Contains("\"trueName\":\"改名\"", await admin.Post("users.ashx", ("action", "GetUserData"), ("userid", userID.ToString())));
        // Searches by name through a JSON param with paging. totalCount 1 holds because the name
        // is random.
        Assert.Contains($"\"totalCount\":1,\"data\":[{{\"userID\":{userID},", await admin.Post(UserPage, ("action", "getUserListByGroupID"),
            ("param", "{\"userNameOrTrueName\":\"" + name + "\"}"), ("start", "0"), ("limit", "20")));
    }

    [Fact]
    public async Task CoursesAreAuthorisedToAUserAndToAGroup()
    {
        var admin = await site.Admin();
        // Makes a course in the given subject (0 by default) and returns its id together with its
        // random name.
        async Task<(int, string)> NewCourse(string subject = "0")
        {
            var name = NewName();
            return (Id(await admin.Post("UI/SubjectCourseAdmin/Url/CourseSave.aspx", ("courseName", name), ("courseCode", name),
                ("courseDesc", ""), ("keySubjectID", subject), ("sensitiveSubIDs", "0"), ("isSensitive", "true")), "courseID"), name);
        }
        var (course1, courseName1) = await NewCourse();
        var (course2, courseName2) = await NewCourse();
        var group = await NewGroup(admin, NewName());
        var name = NewName();
        var userID = await NewUser(admin, name, "Pass1234", group.ToString());
        // course1 is granted to the user directly, and course2 only to the user's group.
        Assert.Equal("{success:true}", await admin.Post("UserSave.ashx", ("action", "userAuthorCourseSave"),
            ("userID", userID.ToString()), ("authorCourseIDs", course1.ToString())));
        Assert.Equal("{success:true}", await admin.Post("UserGroupSave.ashx", ("action", "userGroupAuthorCourseSave"),
            ("groupID", group.ToString()), ("authorCourseIDs", course2.ToString())));

        // After sign-in both names show up, so the user's courses include those of its group.
        var user = await SignIn(name, "Pass1234", "practice");
        var courses = await user.Post(UserPage, ("action", "loadLoginUserInfo"));
        Assert.Contains(courseName1, courses);
        Assert.Contains(courseName2, courses);

        // the subject's courses still to offer leave out those already chosen
        var ((chosen, chosenName), (_, otherName)) = (await NewCourse("1"), await NewCourse("1"));
        // Asks for subject 1's courses minus the given chosen id. The other new course of that
        // subject must appear and the chosen one must not.
        var offered = await admin.Post("CommonCmp/Data/Course.aspx", ("action", "getUnAuthorAllCourseByGroupID"), ("subID", "1"), ("authorCourseIDs", chosen.ToString()));
        Assert.Contains(otherName, offered);
        Assert.DoesNotContain(chosenName, offered);
    }

    [Fact]
    public async Task GroupsNestAreRenamedAndDeletedWithTheirMembers()
    {
        var admin = await site.Admin();
        var parent = await NewGroup(admin, NewName());
        var childName = NewName();
        var child = await NewGroup(admin, childName, parent.ToString());
        var newName = NewName();
        // Renames the parent and keeps it at the top level.
        Assert.Equal("{success:true}", await admin.Post("UserGroupSave.ashx", ("action", "basicInfoSave"),
            ("groupID", parent.ToString()), ("groupName", newName), ("groupDesc", ""), ("parentID", "root")));
        var tree = await admin.Post("users.ashx", ("action", "GetGroupTree"));
        Assert.Contains($"\"title\":\"{newName}\"", tree);
        // The child is nested in the renamed parent's children array.
        Assert.Contains($"\"children\":[{{\"id\":{child},\"title\":\"{childName}\"", tree);
        // Moving the parent under its own child is refused with the page's error message.
        Assert.Contains("异常操作，不能把父组修改为自己的子组！", await admin.Post("UserGroupSave.ashx", ("action", "basicInfoSave"),
            ("groupID", parent.ToString()), ("groupName", newName), ("groupDesc", ""), ("parentID", child.ToString())));

        var prefix = NewName();
        (string, string)[] Bulk(string low, string high) => [("action", "bulkUsersSave"), ("preName", prefix),
            ("lowerNumber", low), ("highNumber", high), ("userGroupIDs", child.ToString())];
        // Creates prefix1 and prefix2.
        Assert.Contains("批量添加成功!", await admin.Post("UserSave.ashx", Bulk("1", "2")));
        // The range 2 to 3 reports prefix2 as a duplicate. The group still ends up with 3 members,
        // so prefix3 is added anyway.
        Assert.Contains(prefix + "2,在数据库中有重复！", await admin.Post("UserSave.ashx", Bulk("2", "3")));
        Assert.Contains("\"totalCount\":3", await Users(admin, child));

        // checked true deletes the group together with its users.
        Assert.Equal("{success:true}", await admin.Post("UserGroupSave.ashx", ("action", "userGroupDelete"),
            ("groupID", child.ToString()), ("checked", "true")));
        Assert.DoesNotContain(childName, await admin.Post("users.ashx", ("action", "GetGroupTree")));
        // prefix1 is free again, which shows the group's members were deleted with it.
        Assert.Contains("success:true", await admin.Post(UserPage, ("action", "checkUserNameIsOnly"), ("userName", prefix + "1")));
    }

    [Fact]
    public async Task ARoleGivesItsRightsAndMenusToItsUsers()
    {
        var admin = await site.Admin();
        var roleName = NewName();
        var group = await NewGroup(admin, NewName());
        var member = await NewUser(admin, NewName(), "Pass1234", group.ToString());
        // The role has right 2 and is bound to the group, so the group's existing member holds it.
        var roleID = await NewRole(admin, roleName, "2", group.ToString());
        // Filtering the user list by roleID finds the member who holds the role only through the
        // group.
        Assert.Contains($"\"userID\":{member},", await admin.Post(UserPage, ("action", "getUserListByGroupID"),
            ("param", $"{{\"roleID\":\"{roleID}\"}}"), ("start", "0"), ("limit", "20")));
        Assert.Contains($"{{\"roleid\":{roleID},\"name\":\"{roleName}\"}}", await admin.Post("users.ashx", ("action", "GetRoleList")));
        var name = NewName();
        var userID = await NewUser(admin, name, "Pass1234");
        // The new user gets its roles directly: -1 and the new role.
        Assert.Equal("{success:true}", await admin.Post("UserSave.ashx", ("action", "userRoleSave"),
            ("userID", userID.ToString()), ("roleIDs", "-1," + roleID)));

        var user = await SignIn(name, "Pass1234");
        var menu = await user.Post("CommonCmp/Data/Navigator.aspx", ("action", "LoadMenu"));
        // Right 2 shows the user management menu entry; the group management entry needs a right
        // the role lacks.
        Assert.Contains("nature:usermanagement", menu);
        Assert.DoesNotContain("nature:usergroupmanagement", menu);
        // For module 10 the toolbar rights come back with disabled false for right 2, which the
        // role holds, and true for right 4, which it lacks.
        var rights = await user.Post(UserPage, ("action", "getTBarDisabled"), ("moduleID", "10"));
        Assert.Contains("{\"rightID\":2,\"name\":\"用户管理\",\"disabled\":false}", rights);
        Assert.Contains("{\"rightID\":4,\"name\":\"角色管理\",\"disabled\":true}", rights);
        // roleNames lists the page's first role name before the new role, so the user holds both.
        Assert.Contains("\"roleNames\":[\"学员\",\"" + roleName + "\"]", await user.Post("users.ashx", ("action", "get")));
    }

    [Fact]
    public async Task LockedUsersCannotSignInUntilUnlockedAndPasswordsAreReset()
    {
        var admin = await site.Admin();
        var name = NewName();
        var userID = (await NewUser(admin, name, "Pass1234")).ToString();
        Assert.Contains("共锁定1位用户！", await admin.Post("UserSave.ashx", ("action", "updateUsersState"), ("type", "lock"), ("userIDs", userID)));
        // A locked user's sign-in fails with errCode 1.
        Assert.Contains("\"success\":false,\"errCode\":1", await site.NewClient().CheckLogin(
            ("type", "practice"), ("userName", name), ("passWord", "Pass1234")));
        Assert.Contains("共解锁1位用户！", await admin.Post("UserSave.ashx", ("action", "updateUsersState"), ("type", "unLock"), ("userIDs", userID)));
        // After unlocking, the same password works again.
        await SignIn(name, "Pass1234", "practice");

        Assert.Contains("成功重置1个用户的密码！", await admin.Post("UserSave.ashx", ("action", "Resetpassword"), ("userIDs", userID)));
        // The newest UserLog row whose Parameters equal the user id records the reset as
        // User_UpdatePwd.
        Assert.Equal("User_UpdatePwd", Site.Sql($"select Action from UserLog where Parameters='{userID}' order by LogID desc limit 1"));
        // After the reset the password equals the user name.
        await SignIn(name, name, "practice");
    }

    [Fact]
    public async Task UsersOfAGroupAreExportedToExcel()
    {
        var admin = await site.Admin();
        var group = await NewGroup(admin, NewName());
        var name = NewName();
        await NewUser(admin, name, "Pass1234", group.ToString());
        // PostAsync is used because the answer is a file and not text.
        var answer = await admin.PostAsync("UserExport.ashx", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["action"] = "exportUsersDialog", ["userGroupID"] = group.ToString() }));
        var file = await answer.Content.ReadAsByteArrayAsync();
        // These four bytes open an OLE compound file, the legacy .xls container, so the export is
        // an xls workbook.
        Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, file[..4]);
        // The name has only ASCII letters and digits, so decoding the whole file as ASCII is
        // enough to find it.
        Assert.Contains(name, Encoding.ASCII.GetString(file));
        Assert.Equal("{flag:true}", await admin.Post("UserExport.ashx", ("action", "requestLoadInfo")));
    }

    [Fact]
    public async Task UsersAreImportedFromAnUploadedExcelFile()
    {
        var admin = await site.Admin();
        var name = NewName();
        var group = NewName();
        // Multipart upload with the action and one workbook: a header row, then one user row whose
        // group does not exist yet.
        var upload = new MultipartFormDataContent
        {
            { new StringContent("uploadExcelForImportUsers"), "action" },
            { new ByteArrayContent(Xlsx(["登录名", "真实姓名", "用户组"], [name, "导入", group])), "file", "users.xlsx" },
        };
        Assert.Contains("\"success\":true", await (await admin.PostAsync(UserPage, upload)).Content.ReadAsStringAsync());
        // The page offers the group header as the source for the groupname target.
        Assert.Contains("{\"target\":\"groupname\",\"targetName\":\"用户组\",\"source\":\"用户组\"}",
            await admin.Post(UserPage, ("action", "getMappingListFormExcel")));

        // startThread true starts the import in the background. mappingArr ties each header to a
        // target field, AddGroup allows new groups, and PasswordPrefix p sets passwords to p plus
        // the name.
        Assert.Contains("start:true", await admin.Post(UserPage, ("action", "importUsersFromExcel"), ("startThread", "true"),
            ("mappingArr", "[{\"source\":\"登录名\",\"target\":\"name\"},{\"source\":\"真实姓名\",\"target\":\"chinesename\"},{\"source\":\"用户组\",\"target\":\"groupname\"}]"),
            ("AddGroup", "true"), ("PasswordPrefix", "p")));
        string progress = "";
        // Polls with startThread false every 500 ms, at most 60 times (about 30 seconds), until
        // finished true appears. If it never does, the checks below fail on the last answer.
        for (int i = 0; i < 60 && !progress.Contains("\"finished\":true"); i++)
        {
            await Task.Delay(500);
            progress = await admin.Post(UserPage, ("action", "importUsersFromExcel"), ("startThread", "false"));
        }
        Assert.Contains("新建用户:" + name, progress);
        Assert.Contains($"\"title\":\"{group}\"", await admin.Post("users.ashx", ("action", "GetGroupTree")));
        // Signing in with p plus the name shows the prefix rule was applied.
        await SignIn(name, "p" + name, "practice");
    }

    /// <summary>A workbook with one sheet whose rows hold the given strings.</summary>
    internal static byte[] Xlsx(params string[][] rows)
    {
        // Every value becomes an inline-string cell, so no shared-strings part is needed. Values
        // are written as given and must hold no XML markup characters.
        var sheet = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
        foreach (var row in rows)
            sheet.Append("<row>").Append(string.Concat(row.Select(v => $"<c t=\"inlineStr\"><is><t>{v}</t></is></c>"))).Append("</row>");
        // Relationship base with a trailing slash; the workbook's r namespace uses it without the
        // slash (rel[..^1]).
        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
        // The five parts a reader needs to find the sheet: content types, the root relationship to
        // the workbook, the workbook, its relationship to the sheet, and the sheet.
        var parts = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
            ["_rels/.rels"] = $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
            ["xl/workbook.xml"] = $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{rel[..^1]}\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
            ["xl/_rels/workbook.xml.rels"] = $"<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"{rel}worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
            ["xl/worksheets/sheet1.xml"] = sheet.Append("</sheetData></worksheet>").ToString(),
        };
        using var stream = new MemoryStream();
        // The archive is disposed before stream.ToArray, so the zip's central directory is already
        // written into the stream.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            foreach (var (path, xml) in parts)
                using (var writer = new StreamWriter(zip.CreateEntry(path).Open()))
                    writer.Write(xml);
        return stream.ToArray();
    }

    [Fact]
    public async Task UsersChangeTheirOwnInformationAndPassword()
    {
        var admin = await site.Admin();
        var name = NewName();
        await NewUser(admin, name, "Pass1234");
        var user = await SignIn(name, "Pass1234", "practice");
        // The signed-in user edits their own true name and email.
        Assert.Contains("修改成功！", await user.Post(UserPage, ("action", "saveLoginUserEditInfo"), ("trueName", "自己"), ("email", "me@example.com")));
        Assert.Contains("\"trueName\":\"自己\"", await user.Post(UserPage, ("action", "loadLoginUserInfo")));
        // A second endpoint edits the same record from JSON data; get then returns the mobile as
        // phone.
        Assert.Contains("修改成功！", await user.Post("users.ashx", ("action", "modify"), ("data", "{\"realname\":\"再改\",\"mail\":\"\",\"mobile\":\"13700000000\"}")));
        Assert.Contains("\"realname\":\"再改\",\"phone\":\"13700000000\"", await user.Post("users.ashx", ("action", "get")));
        var other = await NewUser(admin, NewName(), "Pass1234");
        // A plain user asking for another user's data gets the refusal answer.
        Assert.Equal("{\"success\":false,\"msg\":\"非法请求\"}", await user.Post("users.ashx", ("action", "GetUserData"), ("userid", other.ToString())));

        // The password only changes when the old one matches.
        Assert.Contains("旧密码错误！", await user.Post(UserPage, ("action", "saveLoginUserEidtPwd"), ("oldPwd", "wrong"), ("newPwd", "New12345")));
        Assert.Contains("修改成功！", await user.Post(UserPage, ("action", "saveLoginUserEidtPwd"), ("oldPwd", "Pass1234"), ("newPwd", "New12345")));
        Assert.Equal("{success:true}", await user.Post(UserPage, ("action", "logout")));
        // After logout, getLoginUserInfo answers nothing but whitespace.
        Assert.Equal("", (await user.Post(UserPage, ("action", "getLoginUserInfo"))).Trim());
        await SignIn(name, "New12345", "practice");
    }

    [Fact]
    public async Task AnOutsideSystemSyncsUsersThroughTheWebServiceWithItsToken()
    {
        var client = site.NewClient();
        // Posts form fields to the user web service's method.
        Task<string> Call(string method, params (string, string)[] fields) => client.Post("UserService.asmx/" + method, fields);
        Assert.Contains("Wrong Secretkey!", await Call("GetToken", ("secretKey", "wrong")));
        // The token is read as the 32 lowercase hex characters between > and < in the service's
        // XML answer.
        var token = Regex.Match(await Call("GetToken", ("secretKey", "")), ">([0-9a-f]{32})<").Groups[1].Value;
        var name = NewName();
        (string, string)[] user = [("userName", name), ("password", "p1"), ("chineseName", "同步"), ("groupName", NewName()), ("roleName", "学员")];

        // NewUser is refused without a valid token.
        Assert.Contains("非法请求！无效token", await Call("NewUser", [.. user, ("token", "bad")]));
        Assert.Contains("{success:true}", await Call("NewUser", [.. user, ("token", token)]));
        Assert.Contains($"{{\"name\":\"{name}\",\"chineseName\":\"同步\",\"userCode\":\"{name}\",\"roleName\":\"学员\"}}",
            await Call("SearchUser", ("userName", name), ("token", token)));
        await SignIn(name, "p1", "practice");
        // DisabledUser makes sign-in fail with errCode 1, the same code a locked user gets.
        Assert.Contains(">true<", await Call("DisabledUser", ("userName", name), ("token", token)));
        Assert.Contains("\"errCode\":1", await site.NewClient().CheckLogin(("type", "practice"),
            ("userName", name), ("passWord", "p1")));
        Assert.Contains(">true<", await Call("DeleteUser", ("userName", name), ("token", token)));
        // After DeleteUser the search finds no user.
        Assert.Contains("\"totalCount\":0", await Call("SearchUser", ("userName", name), ("token", token)));
    }

    [Fact]
    public async Task SettingsAndMenusAnswerTheSignedInUser()
    {
        var client = site.NewClient();
        var signIn = await client.CheckLogin(("type", "admin"), ("userName", "vendoradmin"), ("passWord", "admin123"));
        // The oauth value from the sign-in answer is needed later by KeepLogin.
        var oauth = Regex.Match(signIn, "\"oauth\":\"([^\"]+)\"").Groups[1].Value;

        // The DBVersion setting starts with a number, a dot and another number.
        Assert.Matches(@"^\d+\.\d+", await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetSetting"), ("name", "DBVersion")));
        Assert.Contains("\"user\":{\"userid\":1,\"name\":\"vendoradmin\"", await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetConfig")));
        // the global setting reaches the client when the user has no value of their own
        Site.Sql("delete from systemconfig where ItemName='AdminPaperIgnorePass'; insert into systemconfig(ItemName,Value) values('AdminPaperIgnorePass','1')");
        await client.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", ""));
        try
        {
            Assert.Contains("\"AdminPaperIgnorePass\":true", await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetConfig")));
        }
        finally
        {
            // Removes the row and posts again, so later tests run without it.
            Site.Sql("delete from systemconfig where ItemName='AdminPaperIgnorePass'");
            await client.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", ""));
        }
        Assert.Contains("\"SystemTitle\":", await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetLoginSettings")));
        Assert.Contains("\"user\":{\"userid\":1,\"name\":\"vendoradmin\"", await client.Post("menu.ashx", ("action", "GetConfig")));
        Assert.Contains("\"logs\":[", await client.Post("settings.ashx", ("action", "getconsole")));
        Assert.Equal("{success:true}", await client.Post("settings.ashx", ("action", "SelectBranch"), ("branchID", "0")));
        var about = await client.Post("admin/handler/settings.ashx", ("action", "GetAboutInfo"));
        Assert.Contains("\"version\":", about);
        // The release date must match the last write time of the web bin's Nature.BLL.dll,
        // formatted yyyy-MM-dd in local time.
        Assert.Contains($"\"releaseDate\":\"{File.GetLastWriteTime(Path.Combine(Site.Root, "web", "bin", "Nature.BLL.dll")):yyyy-MM-dd}\"", about);
        // KeepLogin with the sign-in's oauth answers success, with isSingleLogin 1.
        Assert.Contains("{\"success\":true,\"isSingleLogin\":1", await client.Post("settings.ashx", ("action", "KeepLogin"), ("oauth", oauth), ("deviceid", "")));

        Assert.Contains("\"title\":\"设置\"", await client.Post("CommonCmp/Data/Navigator.aspx", ("action", "LoadMenu")));
        Assert.StartsWith("[{\"id\":\"r_1\"", await client.Post("CommonCmp/Data/Navigator.aspx", ("action", "deskNavigator")));
        // Switches this client's language, so the same menu's titles come back in English.
        await client.Post("CommonCmp/Data/Navigator.aspx", ("action", "ChangeLanguage"), ("lang", "en"));
        Assert.Contains("\"title\":\"Settings\"", await client.Post("CommonCmp/Data/Navigator.aspx", ("action", "LoadMenu")));
    }

    [Fact]
    public async Task RequestsWithoutSignInAreRefused()
    {
        var client = site.NewClient();
        // Each endpoint refuses in its own shape: a JSON message, an auth_url, a Login.html url,
        // an empty body or 0.
        Assert.Equal("{\"success\":false,\"msg\":\"非法请求\"}", (await client.Post("users.ashx", ("action", "get"))).Trim());
        Assert.Matches("^\\{\"auth_url\":\"[^\"]*\",\"success\":false\\}$", (await client.Post("admin/handler/users.ashx", ("action", "CheckLoginState"))).Trim());
        Assert.Contains("\"msg\":\"非法请求！\"", await client.Post("settings.ashx", ("action", "getconsole")));
        Assert.Contains("{\"success\":false,\"url\":\"Login.html\"}", await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetConfig")));
        Assert.Equal("", await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetSetting"), ("name", "DBVersion")));
        Assert.Contains("{\"success\":false,\"url\":\"Login.html\"}", await client.Post("menu.ashx", ("action", "GetConfig")));
        Assert.Equal("", await client.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", NewName())));
        Assert.Equal("0", await client.Post(UserPage, ("action", "regUserSave"), ("userName", NewName()), ("passWord", "x")));
    }

    [Fact]
    public async Task AUserWithoutTheRightsIsRefused()
    {
        var admin = await site.Admin();
        // Every user here that gets a role gets this one, with only right 3.
        var roleID = await NewRole(admin, NewName(), "3");
        var name = NewName();
        var userID = await NewUser(admin, name, "Pass1234");
        await admin.Post("UserSave.ashx", ("action", "userRoleSave"), ("userID", userID.ToString()), ("roleIDs", roleID.ToString()));
        var other = await NewUser(admin, NewName(), "Pass1234");
        await admin.Post("UserSave.ashx", ("action", "userRoleSave"), ("userID", other.ToString()), ("roleIDs", roleID.ToString()));
        var student = await NewUser(admin, NewName(), "Pass1234");
        var administrator = await NewUser(admin, NewName(), "Pass1234");
        // roleIDs 0 gives this user a different kind of account from the signed-in one.
        await admin.Post("UserSave.ashx", ("action", "userRoleSave"), ("userID", administrator.ToString()), ("roleIDs", "0"));

        var user = await SignIn(name, "Pass1234");
        // Without the needed right the export answers an empty body and no file.
        Assert.Equal("", await user.Post("UserExport.ashx", ("action", "exportUsersDialog"), ("userGroupID", "root")));
        // Resetting the password of a user who holds a role is refused, because only student
        // passwords may be reset.
        Assert.Contains("权限不足，无法重置用户密码！<br>只能重置学生账号的密码！",
            await user.Post("UserSave.ashx", ("action", "Resetpassword"), ("userIDs", other.ToString())));
        // A student created by someone else is refused too.
        Assert.Contains("只能重置当前账号创建的学生密码！", await user.Post("UserSave.ashx", ("action", "Resetpassword"), ("userIDs", student.ToString())));
        // The user may not change the role of another role holder or of the administrator account.
        Assert.Contains("\"msg\":\"非法操作！\"", await user.Post("UserSave.ashx", ("action", "userRoleSave"), ("userID", other.ToString()), ("roleIDs", "0")));
        Assert.Contains("\"msg\":\"非法操作！\"", await user.Post("UserSave.ashx", ("action", "userRoleSave"), ("userID", administrator.ToString()), ("roleIDs", "")));
        // Locking self and the student locks one user and skips the signed-in user.
        Assert.Contains("共锁定1位用户！不能操作自己！", await user.Post("UserSave.ashx", ("action", "updateUsersState"), ("type", "lock"),
            ("userIDs", userID + "," + student)));
        Assert.DoesNotContain("nature:usergroupmanagement", await user.Post("CommonCmp/Data/Navigator.aspx", ("action", "LoadMenu")));
    }
}
