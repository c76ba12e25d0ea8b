/*
 * Tests for two jobs whose database columns must exist: opening a course to a user group so that
 * its members see it in practice, and checking a problem into an audit level that the log records.
 * Each test builds fresh names through the running program. The audit test writes its feature rows
 * with Site.Sql and removes them in a finally block before it reads the audit log.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>Jobs that rest on columns of the database scripts: course rights of groups, problem audits.</summary>
[Collection("site")]
public class SchemaTests(Site site)
{
    /// <summary>
    /// "js", the given tag and 8 hex digits, such as "jsc" or "jsg" followed by the digits.
    /// </summary>
    static string Name(string what) => "js" + what + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Unlike the handover tests' Id, the value here must be bare digits; a quoted number would not
    /// match and int.Parse would throw.
    /// </summary>
    static int Id(string answer, string key) =>
        int.Parse(Regex.Match(answer, "\"?" + key + "\"?:(\\d+)").Groups[1].Value);

    /// <summary>A new course of subject 1 and the id of its first chapter.</summary>
    static async Task<(int course, int chapter, string name)> NewCourse(HttpClient admin)
    {
        var name = Name("c");
        var (course, chapter) = await admin.NewCourse(name);
        return (course, chapter, name);
    }

    [Fact]
    public async Task CourseOpenedToAGroupIsSeenByItsMembersInPractice()
    {
        var admin = await site.Admin();
        var (course, _, courseName) = await NewCourse(admin);
        // A parentID of "root" makes the group top-level, and the group's id is read from the
        // answer.
        var group = Id(await admin.Post("UserGroupSave.ashx", ("action", "basicInfoSave"), ("groupName", Name("g")),
            ("groupDesc", ""), ("parentID", "root")), "groupID");
        var name = Name("u");
        await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name),
            ("pwd", "Pass1234"), ("confirmPwd", "Pass1234"), ("userCode", name), ("userMobile", ""), ("userMail", ""),
            ("groupIDs", group.ToString()));
        // The course is opened to the whole group, not to the user directly, so the user only sees
        // it through group membership.
        Assert.Equal("{success:true}", await admin.Post("NatureTest/PracticeAdmin/Url/PracticeSettingSave.aspx",
            ("action", "addGroup"), ("groupIDs", group.ToString()), ("courseID", course.ToString())));

        var user = site.NewClient();
        Assert.Contains("\"success\":true", await user.CheckLogin(("type", "practice"),
            ("userName", name), ("passWord", "Pass1234")));
        // The course must appear as the node course-{id} under its own name among the contents the
        // practice user can choose.
        Assert.Contains($"\"id\":\"course-{course}\",\"text\":\"{courseName}\"", await user.Post("CommonCmp/Data/Content.aspx",
            ("action", "getUnCheckedContentsByCourseIDs"), ("type", "practice"), ("courseIDs", course.ToString())));
    }

    [Fact]
    public async Task CheckingProblemsRecordsAnAuditWithItsLevel()
    {
        var admin = await site.Admin();
        var (course, chapter, _) = await NewCourse(admin);
        // The id comes from the save's answer and is the problem that both check calls name.
        var problem = Id(await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "addOrUpdateProblem"), ("problemID", ""),
            ("courseID", course.ToString()), ("contentID", chapter.ToString()), ("feature_1", "1"), ("subID", "1"),
            ("problemMain", "js audit"), ("subItemsCount", "2"), ("sub_0", "a"), ("sub_1", "b"), ("key", "1"),
            ("description", ""), ("KeyWords", ""), ("feature_3", "0.8")), "problemID");
        // No page of the program makes the audit feature (-1) and its levels: they are written as
        // FEATUREService.AddProblemAuditFeature and FEATUREPARTITIONService.AddAuditPartition do, and taken away after.
        Site.Sql("insert into FEATURE (FEATUREID,FEATUREFORMATID,FEATURENUMBER,NAME,DEFAULTVALUE,SYSTEM,TYPE) values (-1,3,0,'审核状态',1,1,0);"
            + "insert into FEATUREPARTITION (FEATUREID,FEATUREPARTITIONNUMBER,MINIMUM,MAXIMUM,NAME) values (-1,97,97,97,'js终审')");
        // The rows use the fixed id -1, shared by every run, so they are removed however the block
        // ends.
        try
        {
            var name = Name("u");
            await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name), ("pwd", "Pass1234"),
                ("confirmPwd", "Pass1234"), ("userCode", name), ("userMobile", ""), ("userMail", ""), ("groupIDs", ""));
            var user = site.NewClient();
            await user.CheckLogin(("type", "practice"), ("userName", name), ("passWord", "Pass1234"));
            // The new user belongs to no group and gets the refusal text for level 97 instead of a
            // success.
            Assert.Equal("错误信息：没有该审核权限", await user.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "CheckProblems"),
                ("problemIDs", problem.ToString()), ("auditID", "97")));
            // The expected text is matched exactly, space included.
            Assert.Equal("{success: true }", await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "CheckProblems"),
                ("problemIDs", problem.ToString()), ("auditID", "97")));
        }
        finally
        {
            Site.Sql("delete from FEATUREPARTITION where FEATUREID=-1; delete from FEATURE where FEATUREID=-1");
        }
        // The log row is read after the level rows are gone, yet it still holds the level's name.
        // Equality on the whole output also means a single row was logged, and it was logged by
        // the administrator, not the refused user.
        Assert.Equal("vendoradmin\tjs终审", Site.Sql($"select UserName,AuditStatus from ProblemAuditLog where ProblemID={problem}"));
    }
}
