/*
 * Drives the running site over HTTP to check subjects, courses, chapters and the question bank,
 * mostly as a signed-in administrator. Most tests start with NewCourse, which saves a course under
 * subject 1 and reads back the id of its first chapter. They then add problems through the editor
 * form (AddProblem, AddGroupProblem) or through the web services wrapped by Service, Problem and
 * ChapterProblems, and assert on the JSON or text each handler answers. Names carry a random
 * suffix from Name, so searches find only the test's own course or user.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;

namespace Nature.Tests;

/// <summary>Subjects, courses, chapters and the question bank.</summary>
[Collection("site")]
public class BankTests(Site site)
{
    /// <summary>
    /// Relative handler paths posted to by several tests.
    /// </summary>
    const string CourseSave = "UI/SubjectCourseAdmin/Url/CourseSave.aspx", Course = "CommonCmp/Data/Course.aspx",
        Content = "CommonCmp/Data/Content.aspx", ProblemSave = "ProblemAdmin/Url/ProblemSave.aspx", AI = "plugin/AIPlugin.aspx";

    /// <summary>
    /// "jb" plus the kind plus the first 8 hex digits of a dashless GUID; for example, Name("c")
    /// gives "jbc" and 8 random hex characters, so a search by name matches one course only.
    /// </summary>
    static string Name(string what) => "jb" + what + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Throws if a handler answers with non-JSON text, so an unexpected refusal fails the test here
    /// rather than at a later assertion.
    /// </summary>
    static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;
    /// <summary>
    /// UTF-8 bytes, then Base64: the form in which CheckTextFormat takes its text and SaveProblem
    /// takes its values.
    /// </summary>
    static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>A signed-in administrator with a new course of subject 1 and the id of its first chapter.</summary>
    async Task<(HttpClient admin, int course, int chapter, string name)> NewCourse()
    {
        var admin = await site.Admin();
        var name = Name("c");
        // keySubjectID puts the course under subject 1, the subject that the search, paper and
        // service tests query.
        var saved = Json(await admin.Post(CourseSave, ("courseName", name), ("courseCode", name), ("courseDesc", "d"),
            ("keySubjectID", "1"), ("sensitiveSubIDs", "1")));
        int course = saved.GetProperty("courseID").GetInt32();
        // The content tree is read right after the save, and its first node is the chapter created
        // along with the course.
        var tree = Json(await admin.Post(Content, ("action", "getContentByCourseID"), ("courseID", course.ToString())));
        // Tree ids have the form content-<id>, as the course service test shows, so the part after
        // the dash is the chapter id; for example, "content-42" gives 42.
        return (admin, course, int.Parse(tree[0].GetProperty("id").GetString()!.Split('-')[1]), name);
    }

    /// <summary>Calls a method of a web service over HttpPost and gives the text of its answer.</summary>
    static async Task<string> Service(HttpClient client, string url, params (string, string)[] fields) =>
        XDocument.Parse(await client.Post(url, fields)).Root!.Value;

    /// <summary>
    /// The answer is the problem's JSON text; subjectID -1 is sent as is, and the tests read
    /// contentid, feature_3, details and groupPreamble from the result.
    /// </summary>
    static Task<string> Problem(HttpClient client, int problemID) => Service(client, "ProblemService.asmx/GetProblem",
        ("userName", "vendoradmin"), ("password", "admin123"), ("subjectID", "-1"), ("problemID", problemID.ToString()));

    /// <summary>
    /// The answer is JSON whose data array lists each problem's ProblemID and ProblemName.
    /// </summary>
    static async Task<string> ChapterProblems(HttpClient client, int chapter) => await Service(client, "ProblemService.asmx/GetProblemsByContentID",
        ("userName", "vendoradmin"), ("password", "admin123"), ("contentID", chapter.ToString()));

    /// <summary>Posts one file with an action, as the browser's upload forms do.</summary>
    static async Task<string> Upload(HttpClient client, string url, string action, byte[] file, string fileName)
    {
        // The file part carries fileName, whose extension the upload handlers check: a.txt is
        // refused further down.
        var form = new MultipartFormDataContent { { new StringContent(action), "action" }, { new ByteArrayContent(file), "file", fileName } };
        // Returns the body without checking the status code, so refusal messages can be asserted.
        return await (await client.PostAsync(url, form)).Content.ReadAsStringAsync();
    }

    /// <summary>Adds a single choice problem through the problem editor's form.</summary>
    static async Task<int> AddProblem(HttpClient admin, int course, int chapter, string main, string problemID = "")
    {
        // feature_1 is the type, 1 here; subItemsCount tells how many sub_n options follow; and
        // key 1 marks option b. An empty problemID adds a new problem, while an existing id
        // updates that problem and gives the same id back.
        var saved = Json(await admin.Post(ProblemSave, ("action", "addOrUpdateProblem"), ("problemID", problemID),
            ("courseID", course.ToString()), ("contentID", chapter.ToString()), ("feature_1", "1"), ("subID", "1"),
            ("problemMain", main), ("subItemsCount", "3"), ("sub_0", "a"), ("sub_1", "b"), ("sub_2", "c"), ("key", "1"),
            ("description", ""), ("KeyWords", ""), ("feature_3", "0.8")));
        return saved.GetProperty("problemID").GetInt32();
    }

    /// <summary>Adds a problem of the shared-stem type (15) to a new group or to the given one; gives the answer.</summary>
    static async Task<JsonElement> AddGroupProblem(HttpClient admin, int course, int chapter, string group, string stem, string main) =>
        Json(await admin.Post(ProblemSave, ("action", "addOrUpdateProblem"), ("courseID", course.ToString()), ("contentID", chapter.ToString()),
            ("feature_1", "15"), ("subID", "1"), ("proGroupID", group), ("groupMain", stem), ("problemMain", main),
            ("subItemsCount", "2"), ("sub_0", "a"), ("sub_1", "b"), ("key", "0")));

    [Fact]
    public async Task CourseIsCreatedWithItsFirstChapterAndFoundBySearch()
    {
        var (admin, course, _, name) = await NewCourse();
        // The unique name must match exactly one course, whose courseID comes back as a string.
        var found = Json(await admin.Post(Course, ("action", "getAllCourseBySubID"), ("subID", "1"), ("searchStr", name)));
        Assert.Equal(course.ToString(), Assert.Single(found.GetProperty("data").EnumerateArray()).GetProperty("courseID").GetString());
        var tree = Json(await admin.Post(Content, ("action", "LoadContentsTree"), ("courseID", course.ToString()), ("subID", "1")));
        // The course's tree starts with the chapter 第一章, created by the save itself.
        Assert.Equal("第一章", tree.GetProperty("data")[0].GetProperty("text").GetString());
        // This answer has an unquoted key, so it is matched as raw text rather than parsed as
        // JSON.
        Assert.Contains("{success:true}", await admin.Post(Course, ("action", "isValidStructCourse"), ("courseID", course.ToString())));
        // a course without related subjects
        Assert.Contains("\"success\":true", await admin.Post(CourseSave, ("courseName", Name("c")), ("keySubjectID", "1"), ("sensitiveSubIDs", "")));
    }

    [Fact]
    public async Task CourseIsRenamed()
    {
        var (admin, course, _, name) = await NewCourse();
        // Sending courseID makes the save an update of the existing course.
        Assert.Contains("success:true", await admin.Post(CourseSave, ("courseID", course.ToString()), ("courseIDs", course.ToString()),
            ("courseName", name + "x"), ("courseCode", name), ("courseDesc", "d2"), ("keySubjectID", "1"), ("sensitiveSubIDs", "1"), ("course_locked", "0")));
        // The old name is a prefix of the new one (name + "x"), so the same search still finds the
        // renamed course.
        var found = await admin.Post(Course, ("action", "getAllCourseBySubID"), ("subID", "1"), ("searchStr", name), ("refresh", "1"));
        Assert.Contains("\"courseName\":\"" + name + "x\"", found);
        Assert.Contains("\"courseDesc\":\"d2\"", found);
    }

    [Fact]
    public async Task OnlyCoursesWithProblemsAreOfferedForPapers()
    {
        var (admin, course, chapter, _) = await NewCourse();
        // In this list courseID is a string, so it is compared with the course id as text.
        async Task<bool> Offered() => Json(await admin.Post(Course, ("action", "getPaperCourseBySubID"), ("subID", "1")))
            .GetProperty("data").EnumerateArray().Any(c => c.GetProperty("courseID").GetString() == course.ToString());
        // A course without problems is left out, and one added problem is enough to offer it.
        Assert.False(await Offered());
        await AddProblem(admin, course, chapter, "jb paper");
        Assert.True(await Offered());
    }

    [Fact]
    public async Task CourseWithoutNameIsRefused()
    {
        var admin = await site.Admin();
        // The refusal is a bare message, not JSON.
        Assert.Equal("请填写课程名称！", await admin.Post(CourseSave, ("courseName", ""), ("keySubjectID", "1")));
    }

    [Fact]
    public async Task CourseUsersAreGrantedAndWithdrawn()
    {
        var (admin, course, _, _) = await NewCourse();
        var user = Name("u");
        // groupIDs is left empty, so the new user joins no group; its userID comes back as an
        // integer.
        var saved = Json(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", user), ("trueName", user),
            ("userCode", user), ("pwd", "Abc12345"), ("confirmPwd", "Abc12345"), ("groupIDs", "")));
        var userID = saved.GetProperty("userID").GetInt32().ToString();
        // Fields shared by the grant, list and withdraw calls: this course, the courseSetting type
        // and the first page of 50 entries.
        var fields = new[] { ("courseIDs", course.ToString()), ("type", "courseSetting"), ("start", "0"), ("limit", "50") };
        // The spread appends the shared fields after the call's own action and user ids.
        Assert.Contains("\"success\":true", await admin.Post(Course, [("action", "coursePermissionsSave"), ("userIDs", userID), .. fields]));
        Assert.Contains("\"userName\":\"" + user + "\"", await admin.Post(Course, [("action", "getPermissionsUserList"), .. fields]));
        var (_, other, _, _) = await NewCourse();
        var both = new List<string>();
        for (int i = 0; i < 2; i++)
            both.Add(Json(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", Name("u")), ("trueName", "t"), ("userCode", Name("c")),
                ("pwd", "Abc12345"), ("confirmPwd", "Abc12345"), ("groupIDs", ""))).GetProperty("userID").GetInt32().ToString());
        (string, string)[] two = [("courseIDs", course + "," + other), ("type", "courseSetting"), ("start", "2"), ("limit", "1")];
        // Grants both new users on both courses. The list is then asked for from start 2 with
        // limit 1, and that single-entry page must contain both[1]. The trailing comma keeps, for
        // example, id 12 from matching 123.
        await admin.Post(Course, [("action", "coursePermissionsSave"), ("userIDs", string.Join(",", both)), .. two]);
        Assert.Contains("\"userID\":" + both[1] + ",", await admin.Post(Course, [("action", "getPermissionsUserList"), .. two]));
        // Withdraws only the first user from the first course; afterwards that user's name must be
        // absent from the list.
        await admin.Post(Course, [("action", "delAutherUsers"), ("userIDs", userID), .. fields]);
        Assert.DoesNotContain(user, await admin.Post(Course, [("action", "getPermissionsUserList"), .. fields]));
    }

    /// <summary>Uploads the sheet, imports it into the course as students and gives the import's final answer.</summary>
    static async Task<string> ImportStudents(HttpClient admin, int course, byte[] sheet)
    {
        // The sheet is uploaded before the import is started.
        Assert.Contains("\"success\":true", await Upload(admin, "CommonCmp/Data/User.aspx", "uploadExcelForImportUsers", sheet, "students.xlsx"));
        // startThread true starts the import, which answers start:true.
        Assert.Contains("start:true", await admin.Post(Course, ("action", "importStudents"), ("startThread", "true"), ("courseIDs", course.ToString())));
        string progress = "";
        // Polls with startThread false every 200 ms, up to 50 times (about 10 s), until an answer
        // carries a msg field. If none does, the last answer is returned and the caller's
        // assertion fails.
        for (int i = 0; i < 50 && !progress.Contains("\"msg\""); i++)
        {
            await Task.Delay(200);
            progress = await admin.Post(Course, ("action", "importStudents"), ("startThread", "false"), ("courseIDs", course.ToString()));
        }
        return progress;
    }

    [Fact]
    public async Task StudentsAreImportedFromExcelIntoCourse()
    {
        var (admin, course, _, _) = await NewCourse();
        var student = Name("s");
        // The final message names each new user, and the login must then appear in the course's
        // student list.
        Assert.Contains("新建用户:" + student, await ImportStudents(admin, course, Xlsx(["登录名", "真实姓名"], [student, "学生甲"])));
        Assert.Contains("\"userName\":\"" + student + "\"", await admin.Post(Course, ("action", "getPermissionsUserList"),
            ("courseIDs", course.ToString()), ("type", "student"), ("start", "0"), ("limit", "50")));
    }

    [Fact]
    public async Task StudentSheetWithoutLoginColumnIsRefused()
    {
        var (admin, course, _, _) = await NewCourse();
        // A sheet without a 登录名 header passes the upload and is refused only in the import's final
        // message.
        Assert.Contains("找不到登录名列，无法导入用户！", await ImportStudents(admin, course, Xlsx(["姓名"], ["学生乙"])));
    }

    /// <summary>A one-sheet xlsx of strings.</summary>
    static byte[] Xlsx(params string[][] rows)
    {
        // Each row becomes a <row> numbered from 1, and each value an inline-string cell without a
        // cell reference; values are inserted unescaped, so they must not hold < or &. For
        // example, [["a"]] gives <row r="1"><c t="inlineStr"><is><t>a</t></is></c></row>.
        var sheet = string.Concat(rows.Select((r, i) => "<row r=\"" + (i + 1) + "\">" + string.Concat(r.Select(v =>
            "<c t=\"inlineStr\"><is><t>" + v + "</t></is></c>")) + "</row>"));
        // The smallest set of package parts Excel readers need: content types, the package's link
        // to the workbook, a one-sheet workbook, its link to the worksheet, and the worksheet
        // itself.
        var parts = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>",
            ["_rels/.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
            ["xl/workbook.xml"] = "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>",
            ["xl/_rels/workbook.xml.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"r1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
            ["xl/worksheets/sheet1.xml"] = "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + sheet + "</sheetData></worksheet>",
        };
        var stream = new MemoryStream();
        // leaveOpen true keeps the stream usable after the archive is disposed. The archive must
        // be disposed before ToArray, because the zip's central directory is written on dispose.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            foreach (var part in parts)
                using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open()))
                    writer.Write(part.Value);
        return stream.ToArray();
    }

    [Fact]
    public async Task ProblemIsAddedAndEditedInChapter()
    {
        var (admin, course, chapter, _) = await NewCourse();
        int id = await AddProblem(admin, course, chapter, "jb 1+1=?");
        // Reads the problem back through the service, not the form, so both paths are checked
        // against each other.
        var problem = Json(await Problem(admin, id));
        Assert.Equal(chapter, problem.GetProperty("contentid").GetInt32());
        Assert.Equal("0.8", problem.GetProperty("feature_3").GetString());
        // details is JSON text inside the JSON answer, so it is parsed a second time.
        var details = Json(problem.GetProperty("details").GetString()!);
        // The form saved the problem with feature_1 1, yet details reports type 4, the same type
        // the text import gives a 单选题.
        Assert.Equal(4, details.GetProperty("type").GetInt32());
        Assert.Equal(["a", "b", "c"], details.GetProperty("subs").EnumerateArray().Select(s => s.GetString()));
        // Saving again with the id updates in place: the same id comes back, and the chapter lists
        // the new stem.
        Assert.Equal(id, await AddProblem(admin, course, chapter, "jb 2+2=?", id.ToString()));
        Assert.Contains("jb 2+2=?", await ChapterProblems(admin, chapter));
    }

    [Fact]
    public async Task ChapterSharesOfAutoPaperFollowTheirProblems()
    {
        var (admin, course, chapter, _) = await NewCourse();
        var (_, course2, chapter2, _) = await NewCourse();
        await AddProblem(admin, course, chapter, "jb one");
        for (int i = 0; i < 3; i++) await AddProblem(admin, course2, chapter2, "jb three " + i);
        // One problem in the first chapter and three in the second give shares of 1/4 and 3/4 of
        // the four problems, that is 25 and 75.
        var shares = Json(await admin.Post(Content, ("action", "getAutoCalationStudyTimes"), ("contentIDs", chapter + "," + chapter2)));
        Assert.Equal([25d, 75d], shares.GetProperty("data").EnumerateArray().Select(c => c.GetProperty("studyTimes").GetDouble()));
    }

    [Fact]
    public async Task ProblemFeaturesAreEditedTogether()
    {
        var (admin, course, chapter, _) = await NewCourse();
        int a = await AddProblem(admin, course, chapter, "jb a"), b = await AddProblem(admin, course, chapter, "jb b");
        // isEdit_3 selects feature 3 for editing across both problems; the value, given as "20%",
        // is stored and read back as "0.2".
        Assert.Contains("{success:true}", await admin.Post(ProblemSave, ("action", "updateProblemsFeatures"), ("courseIDs", course.ToString()),
            ("isEditRelativeSub", "true"), ("problemIDs", a + "," + b), ("isEdit_3", "true"), ("feature_3", "20%")));
        foreach (var id in new[] { a, b })
            Assert.Equal("0.2", Json(await Problem(admin, id)).GetProperty("feature_3").GetString());
    }

    [Fact]
    public async Task GroupProblemsShareTheirStem()
    {
        var (admin, course, chapter, _) = await NewCourse();
        // An empty group creates a new group, whose id comes back as problemGroupID.
        var first = await AddGroupProblem(admin, course, chapter, "", "jb stem", "q1");
        var group = first.GetProperty("problemGroupID").GetInt32();
        // Passing that group id joins the same group, and its stem "jb stem 2" replaces the shared
        // stem.
        var second = await AddGroupProblem(admin, course, chapter, group.ToString(), "jb stem 2", "q2");
        Assert.Equal(group, second.GetProperty("problemGroupID").GetInt32());
        var problem = Json(await Problem(admin, first.GetProperty("problemID").GetInt32()));
        Assert.Equal(group, problem.GetProperty("problemgroupid").GetInt32());
        // The first problem now reads the second save's stem: groupPreamble is JSON text whose
        // main is "jb stem 2".
        Assert.Equal("jb stem 2", Json(problem.GetProperty("groupPreamble").GetString()!).GetProperty("main").GetString());
    }

    [Fact]
    public async Task ProblemIsSavedFromEditorValues()
    {
        var (admin, course, chapter, _) = await NewCourse();
        // The editor's form values as one JSON object: feature_1 2, and key [0,2] selects two
        // options. reasion is sent as named.
        var values = "{\"problemID\":\"\",\"proGroupID\":\"\",\"contentID\":\"" + chapter + "\",\"courseID\":\"" + course + "\",\"feature_1\":\"2\","
            + "\"subID\":\"1\",\"problemMain\":\"jb which?\",\"groupMain\":\"\",\"key\":\"[0,2]\",\"reasion\":\"\",\"description\":\"\",\"KeyWords\":\"\","
            + "\"sub_0\":\"x\",\"sub_1\":\"y\",\"sub_2\":\"z\"}";
        // values goes Base64-encoded; subItemsCount is sent as a separate field.
        var saved = Json(await admin.Post(ProblemSave, ("action", "SaveProblem"), ("subItemsCount", "3"), ("values", B64(values))));
        var details = Json(Json(await Problem(admin, saved.GetProperty("problemID").GetInt32())).GetProperty("details").GetString()!);
        Assert.Equal(5, details.GetProperty("type").GetInt32());
        // The two chosen options are stored as one key, "0,2", and the problem's type reads 5.
        Assert.Equal("0,2", details.GetProperty("keys")[0].GetString());
    }

    [Fact]
    public async Task ProblemServiceSavesAndDeletesProblem()
    {
        var (admin, _, chapter, _) = await NewCourse();
        var login = new[] { ("userName", "vendoradmin"), ("password", "admin123") };
        // Features travel as XML naming the chapter, type and subject; problemgroupid 0 means no
        // group.
        var features = "<FeaturesXML><problemgroupid>0</problemgroupid><contentid>" + chapter + "</contentid><feature_1>13</feature_1>"
            + "<feature_2>2</feature_2><feature_3>0.4</feature_3><feature_4>0.6</feature_4><subjectid>1</subjectid></FeaturesXML>";
        // problemID 0 saves a new problem from the details JSON.
        var saved = Json(await Service(admin, "ProblemService.asmx/SaveProblem", [.. login, ("problemID", "0"),
            ("details", "{\"type\":1,\"main\":\"jb why?\",\"subs\":[],\"keys\":[\"because\"],\"desc\":\"\",\"scorepoints\":\"\"}"),
            ("groupdetails", ""), ("features", features)]));
        var id = saved.GetProperty("problemID").GetInt32().ToString();
        // The trailing comma keeps a longer id with the same leading digits from matching.
        Assert.Contains("\"ProblemID\":" + id + ",", await ChapterProblems(admin, chapter));
        Assert.Contains("success:true", await Service(admin, "ProblemService.asmx/DeleteProblem", [.. login, ("problemID", id)]));
        Assert.DoesNotContain("\"ProblemID\":" + id + ",", await ChapterProblems(admin, chapter));

        // a problem saved with a new group's stem is answered with that group's id
        var grouped = Json(await Service(admin, "ProblemService.asmx/SaveProblem", [.. login, ("problemID", "0"),
            ("details", "{\"type\":1,\"main\":\"jb which?\",\"subs\":[],\"keys\":[\"x\"],\"desc\":\"\",\"scorepoints\":\"\"}"),
            ("groupdetails", "{\"type\":1,\"main\":\"jb stem\",\"subs\":[],\"keys\":[],\"desc\":\"\",\"scorepoints\":\"\"}"), ("features", features)]));
        // The group id in the answer must equal the one stored in the problem row; Site.Sql gives
        // it as text, so the JSON value is compared through ToString.
        Assert.Equal(Site.Sql("select problemgroupid from problem where problemid=" + grouped.GetProperty("problemID")),
            grouped.GetProperty("problemGroupID").ToString());
    }

    [Fact]
    public async Task ProblemServiceRefusesWrongPassword()
    {
        // Fresh clients that never signed in; both service methods give the same message for a
        // wrong password.
        var answer = await site.NewClient().Post("ProblemService.asmx/GetProblemsByContentID", ("userName", "vendoradmin"),
            ("password", "wrong"), ("contentID", "1"));
        Assert.Contains("用户名密码不正确，请重新连接！", answer);
        Assert.Contains("用户名密码不正确，请重新连接！", await site.NewClient().Post("ProblemService.asmx/GetProblemIDsByCourseID",
            ("userName", "vendoradmin"), ("password", "wrong"), ("courseID", "1")));
    }

    [Fact]
    public async Task ProblemsAreCopiedAndMovedBetweenChapters()
    {
        var (admin, course, chapter, _) = await NewCourse();
        var (_, course2, chapter2, _) = await NewCourse();
        int first = await AddProblem(admin, course, chapter, "jb first"), second = await AddProblem(admin, course, chapter, "jb second");
        // Copying a problem into its own chapter reports it in repeatPIDs.
        Assert.Contains("\"repeatPIDs\":[" + first + "]", await admin.Post(ProblemSave, ("action", "copyProblems"),
            ("courseID", course.ToString()), ("contentID", chapter.ToString()), ("problemIDs", first.ToString())));
        // A copy into the second chapter leaves the source problem in place, while the cut moves
        // the second problem out.
        await admin.Post(ProblemSave, ("action", "copyProblems"), ("courseID", course2.ToString()), ("contentID", chapter2.ToString()), ("problemIDs", first.ToString()));
        await admin.Post(ProblemSave, ("action", "cutProblems"), ("courseID", course2.ToString()), ("contentID", chapter2.ToString()), ("problemIDs", second.ToString()));
        var target = Json(await ChapterProblems(admin, chapter2));
        // ProblemName joins the stem and the options ("jb first a b c"); the names are sorted, so
        // list order is not checked.
        Assert.Equal(["jb first a b c", "jb second a b c"], target.GetProperty("data").EnumerateArray().Select(p => p.GetProperty("ProblemName").GetString()).Order());
        // The source chapter keeps only the copied problem.
        Assert.Equal([first], Json(await ChapterProblems(admin, chapter)).GetProperty("data").EnumerateArray().Select(p => p.GetProperty("ProblemID").GetInt32()));
    }

    [Fact]
    public async Task TextIsCheckedAndImportedIntoChapter()
    {
        var (admin, _, chapter, _) = await NewCourse();
        // Text in the format restored by ImportFormatIsSavedAndLoaded: type headings 一、, numbers
        // 1、, options A、 and 答案: for the key.
        var text = "一、单选题\n1、jb 1+1=?\nA、1\nB、2\n答案:B\n二、判断题\n2、jb 地球是圆的。\n答案:√\n三、填空题\n3、jb 首都是____。\n答案:北京\n";
        var check = Json(await admin.Post(AI, ("action", "CheckTextFormat"), ("text", B64(text))));
        // The check parses the text and reports each problem's key in order.
        Assert.Equal(["B", "√", "北京"], check.GetProperty("data").EnumerateArray().Select(p => p.GetProperty("key").GetString()));
        // The import does not resend the text, so it uses what the check kept for the session.
        // Keeping it once is why a second import answers 会话超时.
        var imported = Json(await admin.Post(AI, ("action", "ImportProblemsAI"), ("TargetContentID", "content-" + chapter), ("mode", "problems")));
        Assert.Equal("导入了3道小题。", imported.GetProperty("msg").GetString());
        Assert.Contains("会话超时！", await admin.Post(AI, ("action", "ImportProblemsAI"), ("TargetContentID", "content-" + chapter), ("mode", "problems")));
        var problems = Json(await ChapterProblems(admin, chapter)).GetProperty("data");
        Assert.Equal(3, problems.GetArrayLength());
        var types = new List<int>();
        foreach (var p in problems.EnumerateArray())
            types.Add(Json(Json(await Problem(admin, p.GetProperty("ProblemID").GetInt32())).GetProperty("details").GetString()!).GetProperty("type").GetInt32());
        // Single choice, true/false and fill-in give types 4, 2 and 3, in the order of the text.
        Assert.Equal([4, 2, 3], types);
    }

    [Fact]
    public async Task TextWithProblemBeforeTypeIsReported()
    {
        var admin = await site.Admin();
        // A numbered problem before any type heading is reported.
        var check = await admin.Post(AI, ("action", "CheckTextFormat"), ("text", B64("1、jb 无题型?\n答案:对\n")));
        Assert.Contains("试题前没有题型，如：一、单选题", check);
    }

    [Fact]
    public async Task CourseServiceGivesSubjectsCoursesChaptersAndTypes()
    {
        var (admin, course, chapter, name) = await NewCourse();
        (string, string)[] login = [("userName", "vendoradmin"), ("password", "admin123")];
        // GetAllSubject takes passWord with a capital W, unlike the other methods. The default
        // subject 默认学科 must exist.
        Assert.Contains("\"subName\":\"默认学科\"", await Service(admin, "COURSEService.asmx/GetAllSubject", ("userName", "vendoradmin"), ("passWord", "admin123")));
        Assert.Contains("\"courseName\":\"" + name + "\"", await Service(admin, "COURSEService.asmx/GetCourseBySubjectID", [.. login, ("subjectID", "1")]));
        // Chapters are identified as content-<id> in this service.
        Assert.Contains("\"id\":\"content-" + chapter + "\"", await Service(admin, "COURSEService.asmx/GetContentsByCourseID", [.. login, ("courseID", course.ToString())]));
        var types = Json(await Service(admin, "COURSEService.asmx/GetPartitionsByCourseID", [.. login, ("courseID", course.ToString()), ("featureID", "1")]));
        // The partitions of type 1 list every problem type in this fixed order.
        Assert.Equal(["单选题", "多选题", "判断题", "填空题", "问答题", "共用题干单选题"], types.GetProperty("data").EnumerateArray().Select(t => t.GetProperty("partitionName").GetString()));
    }

    [Fact]
    public async Task ImportFormatIsSavedAndLoaded()
    {
        var admin = await site.Admin();
        // Posts the whole import format; only the problem number and option markers vary between
        // the two saves.
        async Task<string> Save(string problemNum, string subs) => await admin.Post("Txt2DB/Url/Txt2DBSave.aspx", ("action", "formatSave"),
            ("problemTypeSetting", "一、"), ("groupSetting", "组题:"), ("problemNumSetting", problemNum), ("subsSetting", subs),
            ("keySetting", "答案:"), ("analysisSetting", "解析:"), ("blankSplitSetting", ";"), ("analysisRightSetting", "√"),
            ("analysisWrongSetting", "×"), ("analysisSplitSetting", ";"), ("judgeRightSetting", "√"), ("judgeWrongSetting", "×"));
        // finally restores 1、 and A、, the markers the text import test relies on, even when an
        // assertion fails.
        try
        {
            await Save("1.", "A.");
            var loaded = Json(await admin.GetStringAsync("Txt2DB/Data/LoadSetting.aspx"));
            Assert.Equal("1.", loaded.GetProperty("problemNumValue").GetString());
            Assert.Equal("A.", loaded.GetProperty("subsValue").GetString());
        }
        finally { await Save("1、", "A、"); }
    }

    [Fact]
    public async Task ImportWithoutCourseIsRefused()
    {
        var admin = await site.Admin();
        // An empty courseID is refused by the courseSave action of the import.
        Assert.Contains("请选择有效课程！", await admin.Post("Txt2DB/Url/Txt2DBSave.aspx", ("action", "courseSave"), ("courseID", "")));
    }

    [Fact]
    public async Task BankServerGivesCourseAndItsProblems()
    {
        var (admin, course, chapter, name) = await NewCourse();
        var saved = await AddGroupProblem(admin, course, chapter, "", "jb banked", "q");
        await admin.Post(Course, ("action", "getAllCourseBySubID"), ("subID", "0"), ("refresh", "1"));
        var banks = await admin.Post("plugin/BankServer.aspx", ("action", "GetBanksList"));
        // Banks are listed by course name and identified by sn, which the later calls use.
        var sn = Json(banks).GetProperty("data").EnumerateArray().Single(b => b.GetProperty("name").GetString() == name).GetProperty("sn").GetString()!;
        // Bank answers are Base64 of UTF-8 text and are decoded before matching.
        var problems = Encoding.UTF8.GetString(Convert.FromBase64String(await admin.Post("plugin/BankServer.aspx", ("action", "GetProblems"), ("coursesn", sn), ("start", "0"))));
        Assert.Contains("{\"id\":" + saved.GetProperty("problemID").GetInt32() + ",", problems);
        var groups = Encoding.UTF8.GetString(Convert.FromBase64String(await admin.Post("plugin/BankServer.aspx", ("action", "GetProblemGroups"), ("coursesn", sn))));
        Assert.Contains("{\"id\":" + saved.GetProperty("problemGroupID").GetInt32() + ",", groups);
        var json = Encoding.UTF8.GetString(Convert.FromBase64String(await admin.Post("plugin/BankServer.aspx", ("action", "GetCourseJson"), ("coursesn", sn))));
        Assert.Equal(chapter, Json(json).GetProperty("contents")[0].GetProperty("contentid").GetInt32());
        // An unknown sn gives a plain message rather than Base64.
        Assert.Contains("服务器端没有找到相关题库！", await admin.Post("plugin/BankServer.aspx", ("action", "GetCourseJson"), ("coursesn", "none")));
    }

    [Fact]
    public async Task PictureIsUploadedForTheEditorAndServed()
    {
        var admin = await site.Admin();
        admin.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0");
        // The eight-byte PNG signature followed by 16 random bytes, so each upload differs; the
        // served file must equal it byte for byte.
        byte[] png = [0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, .. Guid.NewGuid().ToByteArray()];
        var saved = Json(await Upload(admin, "UploadFile.ashx", "uploadSinglePic", png, "a.png"));
        Assert.Equal(png, await admin.GetByteArrayAsync(saved.GetProperty("src").GetString()));
        // The same bytes named .jpeg are also accepted.
        Assert.Contains("\"src\":", await Upload(admin, "UploadFile.ashx", "uploadSinglePic", png, "a.jpeg"));
        // The Word picture upload refuses a .txt name.
        Assert.Contains("上传图片格式不正确！", await Upload(admin, "Common/UploadFile.ashx", "uploadPicsFromWord", png, "a.txt"));
    }

    [Fact]
    public async Task EquationIsDrawnAsGif()
    {
        // The query is the escaped equation with four random hex digits; the answer must start
        // with GIF8, the header of GIF files.
        var gif = await site.NewClient().GetByteArrayAsync("Common/ShowEq.ashx?" + Uri.EscapeDataString("x^2+" + Guid.NewGuid().ToString("N")[..4]));
        Assert.Equal("GIF8", Encoding.ASCII.GetString(gif, 0, 4));
    }

    [Fact]
    public async Task UnsignedRequestsAreRefused()
    {
        // A client that never signed in; each handler refuses in its own way.
        var browser = site.NewClient();
        Assert.Equal("错误信息：请重新登录系统", await browser.Post(ProblemSave, ("action", "addOrUpdateProblem")));
        Assert.Contains("登录超时!", await browser.Post(AI, ("action", "CheckTextFormat")));
        // Course listing and course saving answer with an empty body when not signed in.
        Assert.Equal("", (await browser.Post(Course, ("action", "getAllCourseBySubID"), ("subID", "0"))).Trim());
        Assert.Equal("", (await browser.Post(CourseSave, ("courseName", Name("c")), ("keySubjectID", "1"))).Trim());
    }
}
