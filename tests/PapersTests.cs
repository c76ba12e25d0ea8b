/*
 * Drives papers end to end over HTTP. NewTemplate makes a course with single-choice problems and a
 * wizard template over it, and NewPaper turns a template into a paper whose ID is found by its
 * unique name. Results are read back through the sub-server XML (PaperInfo), the console's recent
 * list (RecentPaperId) or SQL. NewStudent and NewExam add a signed-in student and an exam arranged
 * by SQL for the exam-page tests. Several steps (the wizard's content choice, an exam's load
 * before BeginExam) keep state in the client's session, so those tests reuse one client in a fixed
 * order.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// Papers: made from a test-generation template, edited, shared, audited, copied, merged, deleted and
/// recovered; the template's partition counts and repeat rate; the sub-server and outside paper
/// services; the student's exam paper; the adjust steps, which lack the wizard's session here.
/// </summary>
[Collection("site")]
public class PapersTests(Site site)
{
    /// <summary>
    /// The three handlers most tests post to, each switched by an "action" field.
    /// </summary>
    const string Papers = "papers.ashx", TestGen = "testgen.ashx", Recovery = "PaperRecovery.ashx";

    /// <summary>
    /// "jp" followed by ten hex characters. Papers are found by name, so names must not repeat.
    /// </summary>
    static string NewName() => "jp" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// The pattern accepts quoted or unquoted keys and values. Both {userID:"57"} and "userID":57
    /// give 57. When nothing matches, int.Parse of the empty group throws.
    /// </summary>
    static int Id(string answer, string key) =>
        int.Parse(Regex.Match(answer, "\"?" + key + "\"?:\"?(\\d+)").Groups[1].Value);

    /// <summary>
    /// Gives 0 when no paper has the name. max picks the newest when a name repeats.
    /// </summary>
    static int PaperId(string name) => int.Parse(Site.Sql($"select ifnull(max(paperid),0) from paper where name='{name}'"));

    record Template(int DesignID, int CourseID, string Problem);

    /// <summary>
    /// A course with its first chapter and its single-choice problems (one unless told; the bank's own pages), and a
    /// template over that chapter made through the test-generation wizard: its design (one
    /// single-choice problem worth 100) and its hidden paper that names the course.
    /// </summary>
    static async Task<Template> NewTemplate(HttpClient admin, int problems = 1)
    {
        // One name serves the course, the problem texts and the template.
        var name = NewName();
        var (course, chapter) = await admin.NewCourse(name);
        var content = chapter.ToString();
        // Problems are numbered from 1, so the texts read "{name} 1+1=?", "{name} 2+1=?" and so
        // on, each unique.
        for (var i = 1; i <= problems; i++)
        {
            var values = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["problemID"] = "", ["contentID"] = content, ["courseID"] = course.ToString(), ["feature_1"] = "1", ["subID"] = "1",
                ["problemMain"] = $"{name} {i}+1=?", ["key"] = "[1]", ["sub_0"] = "1", ["sub_1"] = "2", ["KeyWords"] = ""
            });
            Assert.Contains("\"success\":true", await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "SaveProblem"),
                ("subItemsCount", "2"), ("values", Convert.ToBase64String(Encoding.UTF8.GetBytes(values)))));
        }
        // The rule JSON asks for one problem from partition 1, worth 100.
        var design = await PaperWizardTests.NewTemplate(admin, course, int.Parse(content), name, "[{\"fpid\":1,\"count\":1,\"mark\":100}]", 100, 60);
        // Problem holds the first problem's text, which the tests search for in papers made from
        // this template.
        return new Template(design, course, name + " 1+1=?");
    }

    /// <summary>Makes a paper from a template (a new one unless given) and returns its ID.</summary>
    static async Task<int> NewPaper(HttpClient admin, string name, string password = "", Template template = null, int repeatRate = 10)
    {
        // A fresh template per paper unless the caller shares one, for instance to compare the
        // paper with its template.
        template ??= await NewTemplate(admin);
        // Dates and scores are fixed. Tests that read them back compare against these numbers.
        var data = JsonSerializer.Serialize(new { name, totalscore = 100, passingscore = 60, timeAllocated = 60,
            publishdate = "2030-01-01 09:00:00", password, repeatRate });
        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "CreatePaperByTemplate"),
            ("PaperDesignID", template.DesignID.ToString()), ("data", data)));
        // The create answer carries no ID, so the paper is found by its name.
        return PaperId(name);
    }

    /// <summary>The paper as the sub-server service gives it: its XML, with the problems' XML unescaped.</summary>
    static async Task<string> PaperInfo(HttpClient client, int paperID) => WebUtility.HtmlDecode(WebUtility.HtmlDecode(
        await client.Post("ServerConfigService.asmx/GetPaperInfo", ("paperID", paperID.ToString()))));

    /// <summary>The paper's ID in the console's recent papers (the newest papers the user may see), or 0.</summary>
    static async Task<int> RecentPaperId(HttpClient admin, string name)
    {
        // The ID must come right before the exact, regex-escaped name. A deleted or hidden paper
        // gives 0.
        var m = Regex.Match(await admin.Post("menu.ashx", ("action", "getconsole")), "\"paperID\":(\\d+),\"name\":\"" + Regex.Escape(name) + "\"");
        return m.Success ? int.Parse(m.Groups[1].Value) : 0;
    }

    [Fact]
    public async Task TemplateMakesAPaperOfItsRules()
    {
        var admin = await site.Admin();
        var template = await NewTemplate(admin);
        var name = NewName();
        var paperID = await NewPaper(admin, name, template: template);

        var info = await PaperInfo(admin, paperID);
        Assert.Contains($"<Name>{name}</Name>", info);
        // The paper's Description holds the ID of the course the template names.
        Assert.Contains($"<Description>{template.CourseID}</Description>", info);
        // Regex.Escape is needed because "+" and "?" in "1+1=?" are regex symbols. The pattern
        // ties the 100 mark, type 4 and the problem text to one PROBLEM element.
        Assert.Matches("<PROBLEM [^>]* MARK=\"100\"[^>]*><TYPE><!\\[CDATA\\[4\\]\\]></TYPE><QUESTION><MAIN><!\\[CDATA\\[" + Regex.Escape(template.Problem), info);
        // The answer sheet settings see the template's partition as the first section, id 1 of
        // type 4.
        Assert.Contains("{\"id\":1,\"name\":\"一、单选题\",\"type\":4,", await admin.Post(Papers, ("action", "LoadTestPaperSettings"),
            ("paperID", paperID.ToString())));
    }

    [Fact]
    public async Task TemplateInformationShowsItsRules()
    {
        var admin = await site.Admin();
        var template = await NewTemplate(admin);
        // One table row: the type, count 1 and 100.00 marks, as the template's single rule gives.
        var rules = "<tr><td>单选题</td><td>1</td><td>100.00</td></tr>";
        var information = await admin.Post(TestGen, ("action", "LoadTemplateInformation"), ("paperDesignID", template.DesignID.ToString()));
        Assert.Contains("\"typeName\":\"题型题量组卷\"", information);
        Assert.Contains("\"author\":\"厂商管理员(vendoradmin)\"", information);
        Assert.Contains(rules, information);

        var paperID = await NewPaper(admin, NewName(), template: template);
        // With testmode 3 and relation_paperid, the same rules row is reached through the paper
        // instead of the template.
        Assert.Contains(rules, await admin.Post(Papers, ("action", "LoadTestGenInformation"),
            ("data", "{\"testmode\":3,\"relation_paperid\":" + paperID + "}")));
    }

    [Fact]
    public async Task ChosenContentsCountTheirProblemsByType()
    {
        var admin = await site.Admin();
        var template = await NewTemplate(admin);
        // The content tree marks nodes "content-N"; the first such ID is the chapter.
        var content = Regex.Match(await admin.Post("CommonCmp/Data/Content.aspx", ("action", "getContentByCourseID"),
            ("courseID", template.CourseID.ToString())), "content-(\\d+)").Groups[1].Value;
        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "SaveTestGenContents"),
            ("courseXML", $"<COURSES><COURSE ID=\"{template.CourseID}\"><CONTENT ID=\"{content}\" /></COURSE></COURSES>"),
            ("contentIDs", content), ("weightLevelXML", ""), ("paperType", "5"), ("contentLevel", "0")));

        var list = await admin.Post("Paper/TestGen/Data/TestGenPartitionList.aspx", ("action", "load"));
        Assert.Contains("\"success\":true,\"totalcount\":1,", list);
        // The chapter holds one single-choice problem, and none are selected yet.
        Assert.Contains("\"partitionID\":1,\"featureID\":1,\"partitionName\":\"单选题\",\"totalCount\":1,\"selCount\":0,", list);
    }

    [Fact]
    public async Task AttributesAreEditedAndReadBack()
    {
        var admin = await site.Admin();
        var paperID = (await NewPaper(admin, NewName())).ToString();
        var name = NewName();
        // Every value is sent as a string, including the numbers.
        Assert.Contains("\"success\":true", await admin.Post(Papers, ("action", "SavePaperAttributes"), ("paperID", paperID),
            ("data", "{\"name\":\"" + name + "\",\"password\":\"pw1\",\"totalscore\":\"80\",\"passingscore\":\"48\",\"publishdate\":\"2030-02-03 08:30:00\",\"timeAllocated\":\"45\"}")));

        // The load answer must give back each value exactly as it was saved, in the same order.
        Assert.Contains("\"data\":{\"name\":\"" + name + "\",\"password\":\"pw1\",\"totalscore\":\"80\",\"passingscore\":\"48\",\"publishdate\":\"2030-02-03 08:30:00\",\"timeAllocated\":\"45\"",
            await admin.Post(Papers, ("action", "LoadPaperAttributes"), ("paperID", paperID)));
        Assert.Contains($"\"name\":\"{name}\",", await admin.Post(Papers, ("action", "GetPaperinfo"), ("paperid", paperID)));
        // The sub-server XML also sees the new total of 80.
        Assert.Contains("<TotalScore>80</TotalScore>", await PaperInfo(admin, int.Parse(paperID)));
    }

    [Fact]
    public async Task SharedPaperOpensOnlyWithItsSharePassword()
    {
        var admin = await site.Admin();
        var name = NewName();
        var paperID = (await NewPaper(admin, name)).ToString();
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "SaveSharePassword"), ("paperid", paperID), ("sharepwd", "s3cret")));
        Assert.Contains("\"sharepassword\":\"s3cret\"", await admin.Post(Papers, ("action", "GetPaperinfo"), ("paperid", paperID)));
        var (_, student) = await NewStudent(admin);
        Assert.DoesNotContain("s3cret", await student.Post(Papers, ("action", "GetPaperinfo"), ("paperid", paperID)));
        Assert.Equal("{success:false}", await student.Post(Papers, ("action", "SaveSharePassword"), ("paperid", paperID), ("sharepwd", "mine")));

        // The share code lets a client that is not signed in fetch the paper's export link, given
        // the share password.
        var code = Regex.Match(await admin.Post(Papers, ("action", "GetSharePaperCode"), ("paperID", paperID)), "\"code\":\"([^\"]+)\"").Groups[1].Value;
        Assert.NotEmpty(code);
        var visitor = site.NewClient();
        Assert.Contains("\"msg\":\"错误的试卷分享密码！\",\"success\":false", await visitor.Post(Papers, ("action", "LoadPaperUrl"),
            ("code", code), ("paperpwd", "wrong")));
        // With the right password, the link follows the pattern
        // Export/Paper_{id}/exportpaper_{id}.pdf.
        Assert.Contains($"\"url\":\"Export/Paper_{paperID}/exportpaper_{paperID}.pdf\",\"name\":\"{name}\"", await visitor.Post(Papers,
            ("action", "LoadPaperUrl"), ("code", code), ("paperpwd", "s3cret")));
    }

    [Fact]
    public async Task ShareCodeOfAPasswordPaperNeedsThePaperPassword()
    {
        var admin = await site.Admin();
        // The second argument to NewPaper is the paper's own password, "pp1".
        var paperID = (await NewPaper(admin, NewName(), "pp1")).ToString();
        // A share code for a paper with a password is handed out only when paperpass matches it.
        Assert.Contains("\"success\":false,\"msg\":\"密码错误！\"", await admin.Post(Papers, ("action", "GetSharePaperCode"),
            ("paperID", paperID), ("paperpass", "wrong")));
        Assert.Contains("\"success\":true,\"msg\":\"\",\"code\":", await admin.Post(Papers, ("action", "GetSharePaperCode"),
            ("paperID", paperID), ("paperpass", "pp1")));
    }

    [Fact]
    public async Task AuditRecordsItsReasonAndApprovalFormIsKept()
    {
        var admin = await site.Admin();
        var paperID = (await NewPaper(admin, NewName())).ToString();
        // Rejecting the paper stores the reason together with the operator.
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "UnCheckTemplate"), ("paperID", paperID), ("reason", "题目太少")));
        Assert.Contains("\"operator\":\"厂商管理员\",", await admin.Post(Papers, ("action", "GetPaperAuditReason"), ("paperID", paperID)));
        Assert.Contains("\"reason\":\"题目太少\"", await admin.Post(Papers, ("action", "GetPaperAuditReason"), ("paperID", paperID)));
        // No compare record exists for a new paper, so the form reports that no duplicate check
        // has been run.
        Assert.Contains("\"papercompare_results\":\"无试卷查重记录。", await admin.Post(Papers, ("action", "LoadApprovalForm"), ("paperID", paperID)));

        Assert.Contains("\"success\":true", await admin.Post(Papers, ("action", "SaveApprovalForm"), ("paperID", paperID),
            ("data", "{\"jiaoyanshi\":\"教研一室\",\"coursename\":\"高数\"}"), ("type", "submit"), ("auditID", "1"), ("reason", "通过")));
        Assert.Contains("\"data\":{\"jiaoyanshi\":\"教研一室\",\"coursename\":\"高数\",", await admin.Post(Papers,
            ("action", "LoadApprovalForm"), ("paperID", paperID)));
        Assert.Contains("\"reason\":\"通过\"", await admin.Post(Papers, ("action", "GetPaperAuditReason"), ("paperID", paperID)));
    }

    [Fact]
    public async Task AnswerSheetSettingsAreSaved()
    {
        var admin = await site.Admin();
        var paperID = (await NewPaper(admin, NewName())).ToString();
        // The code length defaults to 10 before any save.
        Assert.Contains("\"code_length\":10,", await admin.Post(Papers, ("action", "LoadTestPaperSettings"), ("paperID", paperID)));
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "SaveTestPaperSettings"), ("paperID", paperID),
            ("data", "{\"code_length\":\"12\",\"option_count_1\":\"5\"}")));
        var settings = await admin.Post(Papers, ("action", "LoadTestPaperSettings"), ("paperID", paperID));
        Assert.Contains("\"code_length\":12,", settings);
        // option_count_1 sets the option count of the first section, which is the single-choice
        // partition.
        Assert.Contains("\"name\":\"一、单选题\",\"type\":4,\"option_count\":5,", settings);
    }

    [Fact]
    public async Task CopiedPaperIsACopy()
    {
        var admin = await site.Admin();
        var template = await NewTemplate(admin);
        var name = NewName();
        var paperID = await NewPaper(admin, name, template: template);
        // The copy handler takes only paperID, with no action field.
        Assert.Equal("{success:true}", await admin.Post("PaperAdminPaperCopy.ashx", ("paperID", paperID.ToString())));
        // The copy gets the original name with "[副本]" appended. Its larger ID shows it is a new
        // row.
        var copyID = PaperId(name + "[副本]");
        Assert.True(copyID > paperID);
        Assert.Contains($"<MAIN><![CDATA[{template.Problem}]]>", await PaperInfo(admin, copyID));
    }

    [Fact]
    public async Task DeletedPaperIsRecoveredOrDroppedForGood()
    {
        var admin = await site.Admin();
        var name = NewName();
        var paperID = await NewPaper(admin, name);
        Assert.Equal(paperID, await RecentPaperId(admin, name));
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "DelPapers"), ("delIDs", paperID.ToString())));
        Assert.Equal(0, await RecentPaperId(admin, name));

        Assert.Equal("{success:true}", await admin.Post(Recovery, ("action", "RecoveryPaper"), ("pIDs", paperID.ToString())));
        Assert.Equal(paperID, await RecentPaperId(admin, name));

        // Deleting from the main list and then from the recovery handler drops the paper.
        // PaperInfo then returns a nil element.
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "DelPapers"), ("delIDs", paperID.ToString())));
        Assert.Equal("{success:true}", await admin.Post(Recovery, ("action", "DelPapers"), ("delIDs", paperID.ToString())));
        Assert.Contains("xsi:nil=\"true\"", await PaperInfo(admin, paperID));
    }

    [Fact]
    public async Task MergedPaperHoldsBothPapersProblems()
    {
        var admin = await site.Admin();
        string first = NewName(), second = NewName();
        Template one = await NewTemplate(admin), other = await NewTemplate(admin);
        // Each paper comes from its own template, so each holds a different single problem worth
        // 100.
        var ids = $"{await NewPaper(admin, first, template: one)},{await NewPaper(admin, second, template: other)}";
        Assert.Equal("{success:true}", await admin.Post(Recovery, ("action", "MergePaper"), ("paperIDs", ids)));

        // The merged paper is named from both names in the order their IDs were given.
        var merged = await PaperInfo(admin, PaperId($"合并试卷：[{first}][{second}]"));
        Assert.Contains($"<MAIN><![CDATA[{one.Problem}]]>", merged);
        Assert.Contains($"<MAIN><![CDATA[{other.Problem}]]>", merged);
        // Both problems are re-marked to 50.00 in the merged paper.
        Assert.Equal(2, Regex.Matches(merged, "<PROBLEM [^>]* MARK=\"50.00\"").Count);
    }

    [Fact]
    public async Task UploadedPapersAreCancelledForTheirPlanOnly()
    {
        var admin = await site.Admin();
        // Random IDs from 1000000 to 1999999 avoid clashes with real papers and plans. The upload
        // record accepts IDs with no paper behind them.
        var (paper, plan) = (Random.Shared.Next(1000000, 2000000), Random.Shared.Next(1000000, 2000000));
        var papers = $"{paper},{paper + 1}";
        // Uploading both papers for two plans gives four records.
        foreach (var p in new[] { plan, plan + 1 })
            Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "TALNOZA_UploadPaper"), ("paperIDs", papers), ("planID", p.ToString())));
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "CancelUploadPaper"), ("paperIDs", papers), ("planID", plan.ToString())));
        // After cancelling for the first plan, "2 2" means two records remain and both belong to
        // plan + 1.
        Assert.Equal("2 2", Site.Sql($"select concat(count(*),' ',sum(EXAMPLANDETAILID={plan + 1})) from talnoza_uploadpaper_record where paperid in ({papers})"));
    }

    [Fact]
    public async Task UnsignedRequestsChangeNothing()
    {
        var admin = await site.Admin();
        var name = NewName();
        var paperID = (await NewPaper(admin, name)).ToString();
        // A client that has not signed in gets an empty body from each handler, and the paper is
        // still listed afterwards.
        var stranger = site.NewClient();
        Assert.Equal("", await stranger.Post(Papers, ("action", "DelPapers"), ("delIDs", paperID)));
        Assert.Equal("", await stranger.Post(Papers, ("action", "GetPaperinfo"), ("paperid", paperID)));
        Assert.Equal("", await stranger.Post(TestGen, ("action", "CreatePaperByTemplate"), ("PaperDesignID", "1"), ("data", "{}")));
        Assert.Equal("", await stranger.Post("PaperAdminPaperCopy.ashx", ("paperID", paperID)));
        Assert.Equal("", await stranger.Post(Recovery, ("action", "DelPapers"), ("delIDs", paperID)));
        Assert.Equal(int.Parse(paperID), await RecentPaperId(admin, name));
    }

    [Fact]
    public async Task CompareResultsShowPaperNamesAsText()
    {
        var admin = await site.Admin();
        // The "&" must reach the compare results escaped as "&amp;".
        var name = NewName() + "&co";
        int paperID = await NewPaper(admin, NewName()), other = await NewPaper(admin, name);
        // The doubled braces in the interpolated string give literal JSON braces. The record says
        // paperID matched other at a rate of 0.05.
        Site.Sql($"insert into PaperCompareRecord(PaperID,CompareDate,Results,TeacherUserID) values({paperID},now(),'{{\"data\":[{{\"paperID\":{other},\"rate\":0.05}}]}}',1)");
        // The compare table shows the other paper's name as escaped text in a cell.
        Assert.Contains($"<tr><td>{name.Replace("&", "&amp;")}</td>", await admin.Post(Papers, ("action", "GetCompareResults"), ("paperID", paperID.ToString())));
    }

    [Fact]
    public async Task PaperListFindsANewPaperByName()
    {
        var admin = await site.Admin();
        var name = NewName();
        var paperID = await NewPaper(admin, name);
        var list = await admin.Post(Papers, ("action", "GetPaperList"), ("paperName", name));
        Assert.Contains(name, list);
        Assert.Contains(paperID.ToString(), list);
    }

    [Fact]
    public async Task StudentMayNeitherListOpenNorDeletePapers()
    {
        var admin = await site.Admin();
        var name = NewName();
        var paperID = (await NewPaper(admin, name)).ToString();
        var (_, browser) = await NewStudent(admin);
        Assert.Equal("", await browser.Post(Papers, ("action", "GetPaperList")));
        Assert.Contains("\"success\":false,\"msg\":\"对试卷没有操作权限！\"", await browser.Post(Papers, ("action", "LoadPaperAttributes"),
            ("paperID", paperID)));
        Assert.Contains("\"success\":false,\"msg\":\"对试卷没有操作权限！\"", await browser.Post(Papers, ("action", "DelPapers"), ("delIDs", paperID)));
        // The student's delete must leave the paper in the admin's console list.
        Assert.Equal(int.Parse(paperID), await RecentPaperId(admin, name));
    }

    /// <summary>A new user (no role) signed in as a student.</summary>
    async Task<(int, HttpClient)> NewStudent(HttpClient admin)
    {
        var name = NewName();
        // groupIDs is empty, so the new user belongs to no group.
        var id = Id(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name),
            ("pwd", "Pass1234"), ("confirmPwd", "Pass1234"), ("userCode", name), ("userMobile", ""), ("userMail", ""), ("groupIDs", "")), "userID");
        var browser = site.NewClient();
        // The returned client keeps the student's sign-in for later requests.
        Assert.Contains("\"success\":true", await browser.CheckLogin(("type", "student"),
            ("userName", name), ("passWord", "Pass1234")));
        return (id, browser);
    }

    /// <summary>
    /// An exam on the paper from the given begin time, with the student enrolled (SQL); returns its
    /// arrangement ID. (The enrolment bypasses the program, so its cached list of current exam
    /// students does not show it: the student opens the exam by its ID, as the exam link does.)
    /// </summary>
    static int NewExam(int paperID, string name, int studentID, string begin = "now() - interval 1 hour")
    {
        // Only the arrangement is inserted last, so last_insert_id gives its ID. By default the
        // exam began an hour ago and ends two days from now, and it has a 60-minute limit.
        var arrange = Site.Sql($"insert into testsetting(PaperID,Status,TestMode,Settings) values({paperID},0,0,'<TESTSETTING><DelayLimit Used=\"false\">15</DelayLimit>"
            + "<SubmitLimit Used=\"false\">30</SubmitLimit><ProblemDisplay RandomPartition=\"false\" RandomProblem=\"false\" RandomOption=\"false\" /><PaperDisplay ShowType=\"0\" />"
            + "<AnswerPublish Type=\"1\" PublishDate=\"2010-11-21\" /><ScorePublish Type=\"1\" PublishDate=\"2010-11-21\" /><FullScreen value=\"false\" /><AllowLoginAgain value=\"true\" /></TESTSETTING>');"
            + $"insert into testarrange(PaperID,AdminUserID,TestArrangeName,TestBeginTime,TestEndTime,IsFreeTimeStart,TimeAllocated,SN) values({paperID},1,'{name}',{begin},now() + interval 2 day,1,60,uuid());"
            + "select last_insert_id()");
        // The student is enrolled with one problem on server "localhost".
        Site.Sql($"insert into teststudent(TestArrangeID,StudentUserID,PaperID,TotalProblems,ServerName) values({arrange},{studentID},{paperID},1,'localhost')");
        return int.Parse(arrange);
    }

    /// <summary>
    /// The exam link's token: base64 of JSON with the user, paper and arrangement IDs and an empty
    /// device ID. It is returned as a ready form field.
    /// </summary>
    static (string, string) ExamUuid(int studentID, int paperID, int arrangeID) => ("exam_uuid", Convert.ToBase64String(Encoding.UTF8.GetBytes(
        $"{{\"userid\":{studentID},\"paperid\":{paperID},\"arrangeid\":{arrangeID},\"deviceid\":\"\"}}")));

    [Fact]
    public async Task StudentOpensBeginsAndHandsInTheExamPaper()
    {
        const string exam = "Exam/ajax/Paper.aspx";
        var admin = await site.Admin();
        var template = await NewTemplate(admin);
        var name = NewName();
        var paperID = await NewPaper(admin, name, template: template);
        var (studentID, student) = await NewStudent(admin);
        var arrangeID = NewExam(paperID, name, studentID);

        // Even with a valid token, a client that is not the signed-in student gets no successful
        // load.
        Assert.DoesNotContain("\"success\":true", await site.NewClient().Post(exam, ("action", "load"), ExamUuid(studentID, paperID, arrangeID)));
        var paper = await student.Post(exam, ("action", "load"), ExamUuid(studentID, paperID, arrangeID));
        Assert.Contains($"\"success\":true,\"title\":\"{name}\"", paper);
        Assert.Contains($"\"main\":\"{template.Problem}\",\"mark\":100,", paper);
        // BeginExam, LoadExamInfo and CommitPaper carry no token. They depend on this client
        // having loaded the exam first.
        Assert.Contains("\"success\":true", await student.Post(exam, ("action", "BeginExam")));
        Assert.Contains($"\"paperInfo\":{{\"paperID\":{paperID},\"arrangeID\":{arrangeID},\"paperName\":\"{name}\"", await student.Post(exam, ("action", "LoadExamInfo")));

        // Handing in with no answers scores 0 against a passing score of 60.
        var handedIn = await student.Post(exam, ("action", "CommitPaper"), ("submitType", "commit"));
        Assert.Contains("\"totalScore\":100,\"passingScore\":60,", handedIn);
        Assert.Contains("\"getScore\":0,\"isPassing\":false", handedIn);
    }

    [Fact]
    public async Task ExamPaperStaysClosedBeforeTheExamBegins()
    {
        const string exam = "Exam/ajax/Paper.aspx";
        var admin = await site.Admin();
        var name = NewName();
        var paperID = await NewPaper(admin, name);
        var (studentID, student) = await NewStudent(admin);
        // The exam begins a day from now, so load reports that it has not started.
        var arrangeID = NewExam(paperID, name, studentID, "now() + interval 1 day");

        Assert.Contains("\"success\":false,\"msg\":\"考试尚未开始!\"", await student.Post(exam, ("action", "load"), ExamUuid(studentID, paperID, arrangeID)));
        // A student's BeginExam answers {success:false}, while a client that is not signed in gets
        // an empty body.
        Assert.Equal("{success:false}", await student.Post(exam, ("action", "BeginExam")));
        Assert.Equal("", await site.NewClient().Post(exam, ("action", "BeginExam")));
    }

    [Fact]
    public async Task SubServerReadsAPaperItsDesignAndItsExam()
    {
        var admin = await site.Admin();
        var template = await NewTemplate(admin);
        var name = NewName();
        var paperID = await NewPaper(admin, name, template: template);
        var (studentID, _) = await NewStudent(admin);
        var arrangeID = NewExam(paperID, name, studentID);

        var subServer = site.NewClient();
        Assert.Contains($"&lt;Name&gt;{name}&lt;/Name&gt;", await subServer.Post("CommonService/ServerConfigService.asmx/GetPaperInfo", ("paperID", paperID.ToString())));
        var design = WebUtility.HtmlDecode(await subServer.Post("ServerConfigService.asmx/GetPaperDesignInfo", ("PaperID", paperID.ToString())));
        Assert.Contains($"<PaperDesignID>{template.DesignID}</PaperDesignID>", design);
        // The design keeps the template's rule JSON exactly as it was written.
        Assert.Contains("<RulesUsed>[{\"fpid\":1,\"count\":1,\"mark\":100}]</RulesUsed>", design);
        // The expected text includes the service's XML layout: newlines and two-space indents
        // between elements.
        Assert.Contains($"<TestArrangeID>{arrangeID}</TestArrangeID>\n  <PaperID>{paperID}</PaperID>\n  <TestArrangeName>{name}</TestArrangeName>",
            WebUtility.HtmlDecode(await subServer.Post("ServerConfigService.asmx/GetTestArrangeInfo", ("TestArrangeID", arrangeID.ToString()))));
        Assert.Contains($"<StudentUserID>{studentID}</StudentUserID>", WebUtility.HtmlDecode(await subServer.Post("ServerConfigService.asmx/GetTestStudentInfo",
            ("arrangeID", arrangeID.ToString()), ("studentUserID", studentID.ToString()))));
    }

    [Fact]
    public async Task OutsidePaperServiceRefusesUnknownAppsAndTokens()
    {
        var outsider = site.NewClient();
        // A wrong secret for app "app1" fails verification. Unknown tokens fail get and list.
        Assert.Contains("\"msg\":\"身份验证失败！\"", await outsider.Post("PaperService.ashx", ("action", "verify"), ("id", "app1"),
            ("s", "wrong"), ("u", "vendoradmin")));
        Assert.Contains("\"success\":false,\"msg\":\"无效token!\"", await outsider.Post("PaperService.ashx", ("action", "get"),
            ("token", "not-a-token"), ("id", "1")));
        Assert.Contains("\"success\":false,\"msg\":\"无效token!\"", await outsider.Post("PaperService.ashx", ("action", "list"),
            ("token", "not-a-token")));
    }

    /// <summary>
    /// The lazy match stops at the first CDATA end, so this returns the first problem's text only.
    /// </summary>
    static string FirstMain(string paperInfo) => Regex.Match(paperInfo, "<MAIN><!\\[CDATA\\[(.*?)\\]\\]>").Groups[1].Value;

    [Fact]
    public async Task TemplateAvoidsTheProblemsOfItsEarlierPaper()
    {
        var admin = await site.Admin();
        // Two problems give the repeat-rate rule an alternative each round.
        var template = await NewTemplate(admin, 2);
        var previous = await NewPaper(admin, NewName(), template: template);
        // Each round the earlier paper is the template's only other paper, so a repeat rate of 0 must take the other problem.
        for (var i = 0; i < 4; i++)
        {
            var next = await NewPaper(admin, NewName(), template: template, repeatRate: 0);
            // The first problem's text is compared, since each paper holds one problem.
            Assert.NotEqual(FirstMain(await PaperInfo(admin, previous)), FirstMain(await PaperInfo(admin, next)));
            // Deleting the earlier paper keeps it from counting in the next round.
            Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "DelPapers"), ("delIDs", previous.ToString())));
            previous = next;
        }
    }

    [Fact]
    public async Task UnknownTemplateIsRefused()
    {
        var admin = await site.Admin();
        // The failure message carries the exception text. StartsWith lets other text follow.
        const string refused = "{\"success\":false,\"msg\":\"异常，Object reference not set to an instance of an object\"}";
        Assert.StartsWith(refused, await admin.Post(TestGen, ("action", "CreatePaperByTemplate"), ("PaperDesignID", "0"),
            ("data", "{\"name\":\"" + NewName() + "\"}")));
        Assert.StartsWith(refused, await admin.Post(TestGen, ("action", "LoadTemplateInformation"), ("paperDesignID", "0")));
    }

    [Fact]
    public async Task ChapterTypeRulesNeedTheChosenContentsFirst()
    {
        var admin = await site.Admin();
        // One content with no partitions, sent base64 as the handler expects.
        var rules = Convert.ToBase64String(Encoding.UTF8.GetBytes("[{\"contentID\":1,\"partitions\":[]}]"));
        // Type 6 rules are refused until this client has saved chosen contents. Type 5 is accepted
        // at once.
        Assert.StartsWith("{\"success\":false,\"msg\":\"异常，", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"),
            ("type", "6"), ("rules", rules)));
        Assert.StartsWith("{\"success\":true}", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"), ("type", "5"), ("rules", rules)));

        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "SaveTestGenContents"), ("courseXML", "<COURSES />"),
            ("contentIDs", ""), ("weightLevelXML", ""), ("paperType", "6"), ("contentLevel", "99")));
        Assert.StartsWith("{\"success\":true}", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"), ("type", "6"), ("rules", rules)));
    }

    /// <summary>
    /// The adjust steps work on the wizard's session tables (the chosen and the removed problems, the
    /// design's weight), which papers.ashx LoadPaperProblems fills: in a session that has not loaded
    /// the paper (it was made in another one), each step answers with its own error and the paper stays as it was.
    /// </summary>
    [Fact]
    public async Task AdjustStepsAnswerTheirOwnErrorWithoutTheWizardsSession()
    {
        var admin = await site.Admin();
        // The paper is made through a separate admin client, so this client's session never loaded
        // it.
        var paperID = (await NewPaper(await site.Admin(), NewName())).ToString();
        var before = await PaperInfo(admin, int.Parse(paperID));
        // \b keeps the match off attributes that merely end in "ID". The lazy match takes the
        // first problem's ID.
        var problem = Regex.Match(before, "<PROBLEM [^>]*?\\bID=\"(\\d+)\"").Groups[1].Value;
        // A single paper item at index 0 with a mark of 40.
        var item = "{\"ID\":" + problem + ",\"Index\":0,\"Mark\":40}";

        const string error = "错误信息：Object reference not set to an instance of an object";
        // Each entry pairs a handler with its form fields. Each must fail with the same error text
        // and header.
        foreach (var (url, fields) in new (string, (string, string)[])[]
        {
            ("PaperAdjustOparate.ashx", [("paperID", paperID), ("oparate", "del"), ("oparateIDs", $"[{problem}]")]),
            ("PaperAdjustSave.ashx", [("paperID", paperID), ("paperInfo", item)]),
            ("TestGenPaperAdjustSave.ashx", [("paperID", paperID), ("paperInfo", item)]),
            ("PaperAdjustAutoMarks.ashx", [("paperInfo", item), ("totalScore", "40")]),
            ("Paper/PaperAdjust/Data/PaperAdjustProblemUpdate.aspx", [("action", "showProblemDetails"), ("problemID", problem)]),
        })
        {
            // PostAsync is used here so that the response headers can be read.
            var answer = await admin.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
            Assert.Equal(error, (await answer.Content.ReadAsStringAsync()).Trim());
            // The handler marks its failure with an Error header set to "exception".
            Assert.Equal("exception", answer.Headers.GetValues("Error").Single());
        }
        // Saving template design settings fails in this session as well.
        Assert.StartsWith("{\"success\":false,\"msg\":\"异常，", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"),
            ("mode", "template"), ("type", "5"), ("rules", Convert.ToBase64String(Encoding.UTF8.GetBytes("[]")))));
        // The XML must be unchanged byte for byte, which shows that none of the failed steps wrote
        // anything.
        Assert.Equal(before, await PaperInfo(admin, int.Parse(paperID)));
    }

    [Fact]
    public async Task UnsignedAdjustRequestsAnswerNothing()
    {
        // Without a sign-in, each adjust step and the subject tree answer with an empty body.
        var stranger = site.NewClient();
        Assert.Equal("", await stranger.Post("PaperAdjustOparate.ashx", ("oparate", "del"), ("oparateIDs", "[1]")));
        Assert.Equal("", await stranger.Post("PaperAdjustSave.ashx", ("paperID", "1"), ("paperInfo", "{\"ID\":1,\"Index\":0,\"Mark\":1}")));
        Assert.Equal("", await stranger.Post("PaperAdjustAutoMarks.ashx", ("paperInfo", "{\"ID\":1,\"Mark\":1}")));
        Assert.Equal("", await stranger.Post(TestGen, ("action", "SavePaperDesignSettings"), ("type", "5"), ("rules", "")));
        Assert.Equal("", await stranger.Post("SubjectsHandler.ashx", ("action", "LoadQDSubjectTree")));
    }

    [Fact]
    public async Task SubjectTreeIsBuiltOnlyForItsPlugin()
    {
        var admin = await site.Admin();
        // A group stands for the default subject (code 01) when it carries the code and a type, which
        // customers' syncs set (no page does).
        var group = Id(await admin.Post("UserGroupSave.ashx", ("action", "basicInfoSave"), ("groupName", NewName()), ("groupDesc", ""),
            ("parentID", "root")), "groupID");
        // The code '01' and the type 'subject' are set by SQL to make the group stand for the
        // default subject.
        Site.Sql($"update groupinfo set GroupCode='01',Type='subject' where GroupID={group}");
        async Task Plugin(string name)
        {
            // The plugin setting is always deleted first; null leaves it unset.
            Site.Sql("delete from systemconfig where ItemName='PluginName'" + (name == null ? "" : $"; insert into systemconfig(ItemName,Value) values('PluginName','{name}')"));
            // Saving the (unset) server address is the program's way to drop its cached settings.
            Assert.Contains(">true<", await admin.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", "")));
        }
        async Task<int[]> Counts()
        {
            // The course list's refresh drops the cached courses and their problem counts.
            await admin.Post("CommonCmp/Data/Course.aspx", ("action", "getAllCourseBySubID"), ("subID", "1"), ("refresh", "1"));
            var tree = await admin.Post("SubjectsHandler.ashx", ("action", "LoadQDSubjectTree"));
            // [^{}]* keeps the match inside the group's own object. Its three groups are
            // courseCount, buildCount and problemCount, in that order.
            var node = Regex.Match(tree, $"\\{{\"id\":{group},[^{{}}]*\"courseCount\":(\\d+),\"buildCount\":(\\d+),\"problemCount\":(\\d+)");
            // On failure, the whole tree becomes the assert message.
            Assert.True(node.Success, tree);
            // Skip(1) drops group 0, the whole match, and leaves the three counts.
            return [.. node.Groups.Values.Skip(1).Select(g => int.Parse(g.Value))];
        }
        try
        {
            // Without the plugin name, the tree is an empty array.
            Assert.Equal("[]", (await admin.Post("SubjectsHandler.ashx", ("action", "LoadQDSubjectTree"))).Trim());
            await Plugin("QDQTPlugin");
            var before = await Counts();
            await NewTemplate(admin);
            // A new template brings one course, one problem and its template, and each of the
            // three counts must rise by exactly one.
            Assert.Equal(before.Select(n => n + 1), await Counts());
        }
        finally
        {
            // The plugin setting is cleared and the group deleted even if an assert failed.
            await Plugin(null);
            await admin.Post("UserGroupSave.ashx", ("action", "userGroupDelete"), ("groupID", group.ToString()), ("checked", "false"));
        }
    }
}
