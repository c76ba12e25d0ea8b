/*
 * Drives the settings endpoints through an administrator client from the shared site fixture, then
 * checks the result either in the answer body or straight in the database through Site.Sql. Each
 * test makes its own courses, users and training records under random names, so runs don't see
 * each other's rows. Tests that change shared SystemConfig rows put the old values back in finally
 * blocks. Every direct systemconfig write or delete is followed by a post to GetServerConnection,
 * both before the checked request and after the cleanup.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// The settings actions do their work before they answer: the practice settings of
/// courses, the training years and classes, the attendance lists and the day's export, the console's
/// counts and the exam batches' sync.
/// </summary>
[Collection("site")]
public class SettingsActionsTests(Site site)
{
    /// <summary>
    /// Site-relative page paths that most tests post to.
    /// </summary>
    const string PracticePage = "NatureTest/PracticeAdmin/Url/PracticeSettingSave.aspx";
    const string TrainingPage = "TrainingAdmin/trainingsettings.aspx";
    const string AttendancePage = "TrainingAdmin/AttendanceData.aspx";

    /// <summary>
    /// Random name of 12 characters: ts followed by the first 10 hex digits of a new Guid, so
    /// reruns never reuse an existing user or course name.
    /// </summary>
    static string NewName() => "ts" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Takes the digits after key: in a JSON-like answer, with the quotes around the key and the
    /// number both optional, so {userID:5} and "id":"5" both give 5. When the key is absent the
    /// group is empty and int.Parse throws FormatException. Only the first match counts.
    /// </summary>
    static int Id(string answer, string key) => int.Parse(Regex.Match(answer, "\"?" + key + "\"?:\"?(\\d+)").Groups[1].Value);

    static async Task<string> NewCourse(HttpClient admin)
    {
        // Course ids stay strings here because they are only posted as form fields or spliced into
        // SQL.
        return (await admin.NewCourse(NewName())).Course.ToString();
    }

    /// <summary>
    /// The new user's password is Pass1234, its user code is the name, and its true name is the
    /// name plus T; the export test looks for that T. Returns the userID from the save answer.
    /// </summary>
    static async Task<string> NewUser(HttpClient admin, string name) =>
        Id(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name + "T"), ("pwd", "Pass1234"),
            ("confirmPwd", "Pass1234"), ("userCode", name), ("userMobile", ""), ("userMail", ""), ("groupIDs", "")), "userID").ToString();

    [Fact]
    public async Task AllStudentsOfACourseAreRemovedButNotItsAdministrator()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var student = NewName();
        await NewUser(admin, student);
        var browser = site.NewClient();
        // The student signs in on a client of its own, so the course selection that follows enrols
        // that student and not the administrator.
        await browser.CheckLogin(("type", "student"), ("userName", student), ("passWord", "Pass1234"));
        await browser.Post("OnlinePractice/SelCourseAdmin/Url/SelCourseSave.aspx", ("action", "saveSelCourse"), ("selCourseIDs", course));
        // Counts the course's CoursesUsers rows as AdminFlag=1,AdminFlag=0; before the removal
        // there is one of each.
        Assert.Equal("1,1", Site.Sql($"select concat(sum(AdminFlag=1),',',sum(AdminFlag=0)) from CoursesUsers where CourseID={course}"));

        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "delAllStudents"), ("courseID", course)));
        // delAllStudents has to keep the AdminFlag=1 row, so the count goes from 1,1 to 1,0.
        Assert.Equal("1,0", Site.Sql($"select concat(sum(AdminFlag=1),',',sum(AdminFlag=0)) from CoursesUsers where CourseID={course}"));
    }

    [Fact]
    public async Task PracticeSettingsAndACoursesAnswerSettingAreStored()
    {
        var admin = await site.Admin();
        // Ordered by ItemName, the values come back as IsSelectCourse, IsShowAnswer, TotalScore,
        // one per line after the split. That is why index 0 is restored as isShowCourse and index
        // 1 as isShowAnswer.
        var before = Site.Sql("select Value from SystemConfig where ItemName in ('Practice_IsShowAnswer','Practice_IsSelectCourse','Practice_TotalScore') order by ItemName").Split('\n');
        try
        {
            Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "practiceSettingSave"), ("isShowAnswer", "0"), ("isShowCourse", "0"), ("rdmMarkSum", "77")));
            // Joined in the same ItemName order, 0 0 77 means isShowCourse=0, isShowAnswer=0 and
            // rdmMarkSum=77.
            Assert.Equal("0 0 77", Site.Sql("select group_concat(Value order by ItemName separator ' ') from SystemConfig where ItemName in ('Practice_IsShowAnswer','Practice_IsSelectCourse','Practice_TotalScore')"));
        }
        finally
        {
            // Restores the values read before the test, even when the assertions fail.
            await admin.Post(PracticePage, ("action", "practiceSettingSave"), ("isShowCourse", before[0]), ("isShowAnswer", before[1]), ("rdmMarkSum", before[2]));
        }

        // a course without settings gets the answer setting posted, not always "show"
        var course = await NewCourse(admin);
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "answerSettingSave"), ("courseIDs", course), ("isShowAnswer", "0")));
        Assert.Equal("0", Site.Sql($"select IsShowAnswer from CoursePracticeSetting where CourseID={course}"));
    }

    [Fact]
    public async Task TrainingYearsClassesAndPlacesAreRenamedAndListedForAttendance()
    {
        var admin = await site.Admin();
        var (year, instance, place) = (NewName(), NewName(), NewName());
        // A random six-digit category means GetYear lists only the year just saved, so the first
        // id in its answer is that year.
        var category = Random.Shared.Next(100000, 999999).ToString();
        await admin.Post(TrainingPage, ("action", "SaveYear"), ("name", "y"), ("categoryid", category));
        var yearID = Id(await admin.Post(TrainingPage, ("action", "GetYear"), ("category", category)), "id").ToString();
        await admin.Post(TrainingPage, ("action", "SaveInstance"), ("name", "i"), ("yearid", yearID));
        var instanceID = Id(await admin.Post(TrainingPage, ("action", "GetInstance"), ("year", yearID)), "id").ToString();
        // placeid 0 asks for a new place. Its id is never read back, so the listplace check
        // accepts any id.
        await admin.Post(TrainingPage, ("action", "SavePlace"), ("placeid", "0"), ("name", place), ("longitude", "120"), ("latitude", "30"));

        // Posting an existing id renames the year instead of adding a new one.
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SaveYear"), ("id", yearID), ("name", year)));
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SaveInstance"), ("id", instanceID), ("name", instance), ("startTime", "2031-02-03")));
        Assert.Contains($"{{\"id\":{yearID},\"name\":\"{year}\"}}", await admin.Post(AttendancePage, ("action", "listyears")));
        // The whole answer is compared, so the spaces after the object and the array must stay
        // exactly as the page writes them.
        Assert.Equal($"{{\"success\":true,\"code\":0,\"data\":[{{\"id\":{instanceID},\"name\":\"{instance}\",\"start\":\"2031-02-03\"}}  ]}}  ",
            await admin.Post(AttendancePage, ("action", "listinstance"), ("year", yearID)));
        Assert.Matches($"{{\"id\":\\d+,\"name\":\"{place}\"}}", await admin.Post(AttendancePage, ("action", "listplace")));
    }

    [Fact]
    public async Task TheDaysAttendanceIsExportedWhole()
    {
        var admin = await site.Admin();
        var student = NewName();
        var userID = await NewUser(admin, student);
        // One morning and one evening record for the same user on the same day.
        foreach (var (type, time) in new[] { ("am", "08:00:00"), ("pm", "17:30:00") })
        {
            await admin.Post(AttendancePage, ("action", "InsertAttendanceRecords"), ("userids", userID), ("date1", "2031-05-06"), ("date2", "2031-05-06"), ("type", type), ("time", time));
        }
        // PostAsync is used to get the raw bytes, because the export is a workbook and not text.
        var file = await (await admin.PostAsync(AttendancePage, new FormUrlEncodedContent([new("action", "ExportAttendanceToday"),
            new("date", "2031-05-06"), new("name", student)]))).Content.ReadAsByteArrayAsync();
        using var zip = new ZipArchive(new MemoryStream(file));
        // The answer is opened as an xlsx zip, and its cell text is searched in the shared-strings
        // part.
        var text = new StreamReader(zip.GetEntry("xl/sharedStrings.xml")!.Open()).ReadToEnd();
        // The name cell holds the true name (name plus T from NewUser) followed by the login name
        // in full-width parentheses.
        Assert.Contains($"{student}T（{student}）", text);
        Assert.Contains("2031-05-06 08:00", text);
        Assert.Contains("2031-05-06 17:30", text);
    }

    [Fact]
    public async Task TheMenusConsoleCountsThePapers()
    {
        var admin = await site.Admin();
        var count = int.Parse(Site.Sql("select count(*) from paper where deleteflag=0 and hideflag=0"));
        // The format ##,# groups thousands with commas under the invariant culture, so 1234 gives
        // 1,234; a count of 0 formats as an empty string.
        Assert.Contains($"\"paper_count\":\"{count.ToString("##,#", CultureInfo.InvariantCulture)}\"", await admin.Post("menu.ashx", ("action", "getconsole")));
    }

    [Fact]
    public async Task ExamBatchSyncReachesForItsHost()
    {
        var admin = await site.Admin();
        // DevMode: the sync's host is localhost (BralelorDev), not the customer's address in web.config
        Site.Sql("delete from systemconfig where ItemName='DevMode'; insert into systemconfig(ItemName,Value) values('DevMode','true')");
        // Posted after the DevMode row changes, and again after it is removed in the finally
        // block.
        await admin.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", ""));
        try
        {
            // no such host here: the ODBC connection fails and the page answers its message
            Assert.Contains("ODBCHelper.Open", await admin.Post("plugin/SyncBralelor.aspx", ("action", "syncexambatch")));
        }
        finally
        {
            // Removes the DevMode row so later tests run without it.
            Site.Sql("delete from systemconfig where ItemName='DevMode'");
            await admin.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", ""));
        }
    }
}
