/*
 * Tests that walk values from one page or service call to the next and check that they arrive
 * intact. These cover the monitor's process list, extra exam time, an early start, account
 * binding, photo uploads, an own picture and a review workbook. Each test creates its rows with
 * fresh names through the running program or through Site.Sql, so tests sharing the one Site
 * fixture of the "site" collection do not collide. NewUser and NewExam prepare a student and an
 * open exam, Client speaks to the exam client's SOAP service as that student, and Id pulls numbers
 * out of the answers.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// Values handed from one step to the next under one name: the monitor's process request and the
/// exam client's answer, the extra exam time, the bound accounts' numbers, the user-photo upload's
/// list, the WeChat sign-in's code, the own picture's temporary folder and the review workbook's
/// repeated decimal.
/// </summary>
[Collection("site")]
public class HandOverTests(Site site)
{
    /// <summary>
    /// "ho" plus the first 10 hex digits of a new GUID gives a 12-character name made only of
    /// letters and digits, so it can be placed inside SQL quotes and SOAP elements unescaped.
    /// </summary>
    static string NewName() => "ho" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Quotes around the key and the value are both optional, so `{"userID":"57"}` and `userID:57`
    /// both give 57. If nothing matches, the group is empty and int.Parse throws, which fails the
    /// test.
    /// </summary>
    static int Id(string answer, string key) =>
        int.Parse(Regex.Match(answer, "\"?" + key + "\"?:\"?(\\d+)").Groups[1].Value);

    /// <summary>
    /// The user name also serves as the user code, and both password fields carry Pass1234, the
    /// password Client and bindAccount later send. The new id is read from the "userID" in the
    /// answer.
    /// </summary>
    static async Task<int> NewUser(HttpClient admin, string name, string mobile = "", string pic = "") =>
        Id(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name + "T"),
            ("pwd", "Pass1234"), ("confirmPwd", "Pass1234"), ("userCode", name), ("userMobile", mobile), ("userMail", ""),
            ("groupIDs", ""), ("userPic", pic)), "userID");

    /// <summary>An exam open now with one student enrolled (SQL: no page of the program arranges exams; the paper row stands in for one).</summary>
    static int NewExam(string name, int studentID)
    {
        // The insert and `select last_insert_id()` run in one mariadb call, so the printed text is
        // the new paper's id. The name goes into the SQL unescaped and must hold no quote.
        var paper = Site.Sql("insert into paper(PaperDesignID,Problems,DateUsed,Name,Description,HideFlag,TotalScore,PassingScore,TimeAllocated,CreateID,PaperSN) "
            + $"values(0,'<PAPER><PROBLEMS /><GROUPS /></PAPER>',now(),'{name}','',0,100,60,60,1,uuid()); select last_insert_id()");
        // The window opened an hour ago and closes in a day, so the exam is open now.
        // EarlyStartReachesTheStudentsLogin relies on that hour.
        var arrange = Site.Sql("insert into testarrange(PaperID,AdminUserID,TestArrangeName,TestBeginTime,TestEndTime,IsFreeTimeStart,TimeAllocated,SN) "
            + $"values({paper},1,'{name}',now()-interval 1 hour,now()+interval 1 day,1,60,uuid()); select last_insert_id()");
        // This enrols the student on the arrangement and its paper, which is what lets the
        // student's SOAP calls name this arrangeID.
        Site.Sql($"insert into teststudent(TestArrangeID,StudentUserID,PaperID,TotalProblems,ServerName) values({arrange},{studentID},{paper},1,'localhost')");
        return int.Parse(arrange);
    }

    /// <summary>Calls the exam client's web method as the student (SOAP with the client's header) and returns its result.</summary>
    static async Task<string> Client(HttpClient client, string method, string student, string body)
    {
        // The student's credentials go both in the ServiceSoapHeader and as the method's first two
        // parameters. The body fragment is appended raw, so callers pass ready XML elements.
        var content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
            + $"<soap:Header><ServiceSoapHeader xmlns=\"ObraVioExamClient\"><UserName>{student}</UserName><PassWord>Pass1234</PassWord></ServiceSoapHeader></soap:Header>"
            + $"<soap:Body><{method} xmlns=\"ObraVioExamClient\"><userName>{student}</userName><password>Pass1234</password>{body}</{method}></soap:Body></soap:Envelope>",
            Encoding.UTF8, "text/xml");
        // The SOAPAction value is the namespace plus the method name in quotes, which is how a
        // SOAP 1.1 call picks its method.
        content.Headers.Add("SOAPAction", $"\"ObraVioExamClient/{method}\"");
        var answer = await (await client.PostAsync("ExamClientWebservice.asmx", content)).Content.ReadAsStringAsync();
        // Singleline lets `.` cross line breaks, and the greedy group runs to the last closing
        // tag.
        var result = Regex.Match(answer, $"<{method}Result>(.*)</{method}Result>", RegexOptions.Singleline);
        // A method with no result element, such as SaveCurStudentProcess, leaves the regex
        // unmatched, so the whole envelope is returned. Callers then test for its Response
        // element. HtmlDecode turns the escaped JSON in a result back into plain quotes.
        return WebUtility.HtmlDecode(result.Success ? result.Groups[1].Value : answer);
    }

    const string Monitor = "TestMonitor/Data/TestStudent.aspx", UserPage = "CommonCmp/Data/User.aspx";

    [Fact]
    public async Task MonitorGetsTheProcessListTheExamClientSends()
    {
        var admin = await site.Admin();
        var student = NewName();
        var arrange = NewExam(student, await NewUser(admin, student)).ToString();
        // This first look places the monitor's request. Its answer is ignored because the client
        // has sent nothing yet.
        await admin.Post(Monitor, ("action", "getProcessList"), ("arrangeID", arrange), ("userName", student));
        var client = site.NewClient();
        // The pending request shows up in the client's next message as CurProcess true.
        Assert.Contains("\"CurProcess\":true", await Client(client, "GetExamMessage", student, $"<arrangeID>{arrange}</arrangeID><ip>1</ip>"));
        Assert.Contains("SaveCurStudentProcessResponse", await Client(client, "SaveCurStudentProcess", student,
            $"<pArrangeID>{arrange}</pArrangeID><pProcessInfo>[\"notepad.exe\"]</pProcessInfo>"));
        // The exact match shows that the list is handed over verbatim.
        Assert.Equal("[\"notepad.exe\"]", await admin.Post(Monitor, ("action", "getProcessList"), ("arrangeID", arrange), ("userName", student)));
        // a list read is done with: the next look asks the client again
        Assert.DoesNotContain("notepad.exe", await admin.Post(Monitor, ("action", "getProcessList"), ("arrangeID", arrange), ("userName", student)));
        // A second list sent after the read replaces nothing stale: the next look returns only
        // calc.exe.
        await Client(client, "SaveCurStudentProcess", student, $"<pArrangeID>{arrange}</pArrangeID><pProcessInfo>[\"calc.exe\"]</pProcessInfo>");
        Assert.Equal("[\"calc.exe\"]", await admin.Post(Monitor, ("action", "getProcessList"), ("arrangeID", arrange), ("userName", student)));
    }

    [Fact]
    public async Task ExtraExamTimeReachesTheStudent()
    {
        var admin = await site.Admin();
        var student = NewName();
        var studentID = await NewUser(admin, student);
        var arrange = NewExam(student, studentID);
        var service = site.NewClient();
        // This adds 15 minutes to the arrangement through the config service's plain form POST,
        // without any session.
        await service.Post("ServerConfigService.asmx/updateArrangeTotalTime", ("teacherid", "1"), ("position", "pc1"), ("arrangeID", arrange.ToString()), ("minute", "15"));
        // The config service answers XML whose content may arrive entity-escaped, so it is decoded
        // before the tag checks.
        var message = WebUtility.HtmlDecode(await service.Post("ServerConfigService.asmx/GetExamMessage", ("testarrangeID", arrange.ToString()), ("userID", studentID.ToString())));
        Assert.Contains("<Type>AddTime</Type>", message);
        Assert.Contains("<Message>15</Message>", message);
        // The same 15 reaches the student's side as lastAddTime in the exam client's message.
        Assert.Contains("\"lastAddTime\":15", await Client(site.NewClient(), "GetExamMessage", student, $"<arrangeID>{arrange}</arrangeID><ip>1</ip>"));
    }

    [Fact]
    public async Task EarlyStartReachesTheStudentsLogin()
    {
        var admin = await site.Admin();
        var student = NewName();
        var arrange = NewExam(student, await NewUser(admin, student));
        // The setting row is tied to the arrangement's paper through testarrange. Its DelayLimit
        // is used and set to 15. Measured from the beginning NewExam set an hour ago, the student
        // would be 60 minutes late, which is past that limit.
        Site.Sql("insert into testsetting(PaperID,Status,TestMode,Settings) select PaperID,0,0,'<TESTSETTING><DelayLimit Used=\"true\">15</DelayLimit><SubmitLimit Used=\"false\">30</SubmitLimit>"
            + "<ProblemDisplay RandomPartition=\"false\" RandomProblem=\"false\" RandomOption=\"false\" /><AnswerPublish Type=\"1\" PublishDate=\"2010-11-21\" />"
            + $"<ScorePublish Type=\"1\" PublishDate=\"2010-11-21\" /></TESTSETTING>' from testarrange where testarrangeid={arrange}");
        // the arrangement is read before the proctor starts it now, an hour after its set beginning: the student is not late
        Assert.Contains("\"isValid\":true", await Client(site.NewClient(), "ValidateAdminTeacherPwd", student,
            $"<arrangeID>{arrange}</arrangeID><pAdminUserName>vendoradmin</pAdminUserName><pAdminPwd>admin123</pAdminPwd>"));
        // Format "s" sends the local time as yyyy-MM-ddTHH:mm:ss, which becomes the arrangement's
        // new beginning.
        await site.NewClient().Post("ServerConfigService.asmx/updateArrangeExamBeginTime", ("teacherid", "1"), ("arrangeID", arrange.ToString()),
            ("position", "pc1"), ("now", DateTime.Now.ToString("s")));
        // The answer is not checked; only the log row it writes is.
        await Client(site.NewClient(), "EnterTestArrange", student, $"<arrangeID>{arrange}</arrangeID><position>pc1</position><clientVer>2.5</clientVer>");
        // The LIKE also catches any longer event type that begins with StudentLogin, so the
        // equality fails if such a row was written or if more than one row prints.
        Assert.Equal("StudentLogin", Site.Sql($"select eventtype from examlog where testarrangeid={arrange} and eventtype like 'StudentLogin%'"));
    }

    [Fact]
    public async Task BoundQQAndWeChatLeaveTheMobileAlone()
    {
        var student = NewName();
        // The mobile is set at creation so there is a value the bindings could overwrite.
        await NewUser(await site.Admin(), student, "13800138000");
        // The test compares against the stored mobile rather than the literal, so it holds
        // whatever form the column keeps.
        var mobile = Site.Sql($"select mobile from userinfo where name='{student}'");
        var client = site.NewClient();
        // Each type gets a different account, prefixed so that every value can be told apart in
        // its column.
        foreach (var (type, account) in new[] { ("qq", "qq" + student), ("weixin", "wx" + student), ("WXGZH", "gz" + student) })
        {
            // The binding carries the user's name and password itself, so the client needs no
            // sign-in.
            Assert.Contains("\"success\":true", await client.Post(UserPage, ("action", "bindAccount"), ("userName", student), ("passWord", "Pass1234"),
                ("bindAccount", account), ("type", type)));
        }
        // With -N, mariadb prints one row with tab-separated columns and no header. The mobile
        // stays, and qq, weixin and WXGZH land in qq, weixin and openid.
        Assert.Equal($"{mobile}\tqq{student}\twx{student}\tgz{student}", Site.Sql($"select mobile,qq,weixin,openid from userinfo where name='{student}'"));
    }

    /// <summary>
    /// These bytes are uploaded and later compared byte for byte with what the database stores and
    /// what the site serves.
    /// </summary>
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

    /// <summary>
    /// The parts are named file0, file1 and so on, each with file name p0.png, p1.png and so on,
    /// after the action field.
    /// </summary>
    static MultipartFormDataContent Upload(string action, int files)
    {
        var form = new MultipartFormDataContent { { new StringContent(action), "action" } };
        for (var i = 0; i < files; i++)
        {
            var file = new ByteArrayContent(Png);
            file.Headers.ContentType = new("image/png");
            form.Add(file, "file" + i, $"p{i}.png");
        }
        return form;
    }

    [Fact]
    public async Task UserPhotosAreUploadedForTheListedUsers()
    {
        var admin = await site.Admin();
        var (first, second) = (await NewUser(admin, NewName()), await NewUser(admin, NewName()));
        // The photo list for both users is asked for before the upload. The upload carries no user
        // ids, so this earlier call decides whose photos the upload fills.
        Assert.Contains($"{{\"userID\":{first},", await admin.Post(UserPage, ("action", "getUserPhotosList"), ("userIDs", $"{first},{second}")));
        var answer = await admin.PostAsync("UploadFile.ashx", Upload("uploadUserPhotos", 2));
        // The whole trimmed answer must match, including the count of 2 in the message.
        Assert.Equal("{\"success\":true,\"msg\":\"成功上传2张照片！\"}", (await answer.Content.ReadAsStringAsync()).Trim());
        // Both MariaDB's hex() and Convert.ToHexString write upper-case digits, so the text
        // comparison works. A count of "2" means each listed user got the bytes and the png type.
        Assert.Equal("2", Site.Sql($"select count(*) from userinfo where userid in ({first},{second}) and hex(photo)='{Convert.ToHexString(Png)}' and phototype='png'"));
        var src = Regex.Match(await admin.Post(UserPage, ("action", "getUserPhotosList"), ("userIDs", $"{first},{second}")), $"\"userID\":{first},\"src\":\"([^\"]+)\"").Groups[1].Value;
        // A new client without a session fetches the src, so the photo is served without a
        // sign-in.
        Assert.Equal(Png, await site.NewClient().GetByteArrayAsync(src));
    }

    [Fact]
    public async Task OwnPictureIsServedAtTheAnsweredUrl()
    {
        var admin = await site.Admin();
        // The single upload's answer carries the src of the stored file, which is passed unchanged
        // as the new user's userPic.
        var uploaded = await (await admin.PostAsync("UploadFile.ashx", Upload("uploadSinglePic", 1))).Content.ReadAsStringAsync();
        var user = await NewUser(admin, NewName(), pic: Regex.Match(uploaded, "\"src\":\"([^\"]+)\"").Groups[1].Value);
        var src = Regex.Match(await admin.Post(UserPage, ("action", "getUserPic"), ("userID", user.ToString())), "\"src\":\"([^\"]+)\"").Groups[1].Value;
        Assert.Equal(Png, await site.NewClient().GetByteArrayAsync(src));
    }

    [Fact]
    public async Task ContentReviewWorkbookCountsTwoProblemsOfOneType()
    {
        var admin = await site.Admin();
        var name = NewName();
        // The course's first chapter is the content that both problems are saved under.
        var (course, chapter) = await admin.NewCourse(name);
        var content = chapter.ToString();
        for (var i = 1; i <= 2; i++)
        {
            // feature_1 of 1 with two sub-items and key [1] makes each problem a single choice.
            // The name in problemMain keeps the text unique to this run.
            var values = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["problemID"] = "", ["contentID"] = content, ["courseID"] = course.ToString(), ["feature_1"] = "1", ["subID"] = "1",
                ["problemMain"] = $"{name} {i}+1=?", ["key"] = "[1]", ["sub_0"] = "1", ["sub_1"] = "2", ["KeyWords"] = ""
            });
            // values is the JSON text, UTF-8 encoded and then Base64 encoded, sent as one form
            // field.
            Assert.Contains("\"success\":true", await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "SaveProblem"),
                ("subItemsCount", "2"), ("values", Convert.ToBase64String(Encoding.UTF8.GetBytes(values)))));
        }
        // the template through the test-generation wizard: two single choices worth 50 each
        var design = (await PaperWizardTests.NewTemplate(admin, course, int.Parse(content), name, "[{\"fpid\":1,\"count\":2,\"mark\":50}]", 100, 60)).ToString();
        // The answer must be exactly {success:true}. The paper takes the name plus "p", which is
        // how the next query finds it.
        Assert.Equal("{success:true}", await admin.Post("testgen.ashx", ("action", "CreatePaperByTemplate"), ("PaperDesignID", design),
            ("data", JsonSerializer.Serialize(new { name = name + "p", totalscore = 100, passingscore = 60, timeAllocated = 60,
                publishdate = "2030-01-01 09:00:00", password = "", repeatRate = 10 }))));
        // max picks the newest paper of that name if more than one exists.
        var paper = Site.Sql($"select max(paperid) from paper where name='{name}p'");

        var xlsx = await (await admin.PostAsync("papers.ashx", new FormUrlEncodedContent([new("action", "ExportPaperContentReviewTable"), new("paperID", paper)])))
            .Content.ReadAsByteArrayAsync();
        // An .xlsx is a zip archive, so the first sheet's XML is read straight from its entry.
        using var zip = new ZipArchive(new MemoryStream(xlsx));
        var sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml")!.Open()).ReadToEnd();
        // the chapter's row: the single choices' count and score
        Assert.Matches("<c r=\"E5\"[^>]*><v>2</v></c><c r=\"F5\"[^>]*><v>100</v></c>", sheet);
    }
}
