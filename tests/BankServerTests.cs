/*
 * Exercises the bank server page, which answers by course SN. NewCourseWithProblem makes a course
 * with one problem through the admin pages and returns its SN, so each test reads data it has just
 * written. Most actions answer base64 of UTF-8 JSON, which FromB64 decodes before parsing.
 * GetProblemMedia answers plain JSON, and the published bank list answers base64 of byte-swapped
 * gzip. Setting changes a stored setting that the program caches, so the test restores it in a
 * finally block to keep other tests in the shared "site" collection unaffected.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Nature.Tests;

/// <summary>The question-bank server (plugin/BankServer.aspx) for courses made through the program.</summary>
[Collection("site")]
public class BankServerTests(Site site)
{
    /// <summary>
    /// NotFound is the exact text the server sends for an unknown SN. Its keys are unquoted, so it
    /// is not valid JSON and is compared as a plain string.
    /// </summary>
    const string Server = "plugin/BankServer.aspx", NotFound = "{success:false,msg:\"服务器端没有找到相关题库！\"}";

    static JsonElement Json(string text) => JsonDocument.Parse(text).RootElement;
    static string FromB64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

    /// <summary>A new course (through CourseSave.aspx, with no refresh of the course list after it) with one problem
    /// in its first chapter; gives the course's SN, the problem's answer and its id.</summary>
    static async Task<(string sn, JsonElement problem, int id)> NewCourseWithProblem(HttpClient admin, string main, bool group)
    {
        // A random eight-hex-character suffix keeps names distinct between runs on the same
        // database.
        var name = "bs" + Guid.NewGuid().ToString("N")[..8];
        var (course, chapter) = await admin.NewCourse(name);
        var problem = Json(await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "addOrUpdateProblem"), ("courseID", course.ToString()),
            ("contentID", chapter.ToString()), ("feature_1", group ? "15" : "1"), ("subID", "1"), ("proGroupID", ""), ("groupMain", "stem " + name),
            ("problemMain", main), ("subItemsCount", "2"), ("sub_0", "a"), ("sub_1", "b"), ("key", "0")));
        // The SN is read straight from the database because the save answer carries only problem
        // IDs.
        return (Site.Sql($"select sn from course where courseid={course}"), problem, course);
    }

    [Fact]
    public async Task NewCoursesAreServedWithTheirOwnData()
    {
        var admin = await site.Admin();
        admin.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0");
        var form = new MultipartFormDataContent { { new StringContent("uploadSinglePic"), "action" },
            { new ByteArrayContent([0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, .. Guid.NewGuid().ToByteArray()]), "file", "a.png" } };
        // The upload answer carries "src", which is placed in the problem text, and "name", which
        // GetProblemMedia later reports as the media hash. The GUID bytes in the file make each
        // upload's content different.
        var picture = Json(await (await admin.PostAsync("UploadFile.ashx", form)).Content.ReadAsStringAsync());
        var (snA, a, courseA) = await NewCourseWithProblem(admin, "bs pic <img src=\"" + picture.GetProperty("src").GetString() + "\"/>", false);
        var (snB, b, courseB) = await NewCourseWithProblem(admin, "bs grouped", true);

        Assert.Equal(courseA, Json(FromB64(await admin.Post(Server, ("action", "GetCourseJson"), ("coursesn", snA)))).GetProperty("courseid").GetInt32());
        // Course B is looked up with an upper-cased SN, so the lookup must not depend on case.
        Assert.Equal(courseB, Json(FromB64(await admin.Post(Server, ("action", "GetCourseJson"), ("coursesn", snB.ToUpper())))).GetProperty("courseid").GetInt32());
        // "start" is the offset into the problem list. Offset 0 with a single problem gives
        // exactly one element.
        var problemA = Assert.Single(Json(FromB64(await admin.Post(Server, ("action", "GetProblems"), ("coursesn", snA), ("start", "0")))).EnumerateArray());
        var idA = a.GetProperty("problemID").GetInt32();
        Assert.Equal(idA, problemA.GetProperty("id").GetInt32());
        // The served hash must equal the problemhash column stored for that problem.
        Assert.Equal(Site.Sql($"select problemhash from problem where problemid={idA}"), problemA.GetProperty("hash").GetString());
        var problemB = Assert.Single(Json(FromB64(await admin.Post(Server, ("action", "GetProblems"), ("coursesn", snB), ("start", "0")))).EnumerateArray());
        Assert.Equal(b.GetProperty("problemID").GetInt32(), problemB.GetProperty("id").GetInt32());
        var groups = Json(FromB64(await admin.Post(Server, ("action", "GetProblemGroups"), ("coursesn", snB))));
        Assert.Equal(b.GetProperty("problemGroupID").GetInt32(), Assert.Single(groups.EnumerateArray()).GetProperty("id").GetInt32());
        // A course with no grouped problem still answers, with an empty array rather than
        // NotFound.
        Assert.Equal("[]", FromB64(await admin.Post(Server, ("action", "GetProblemGroups"), ("coursesn", snA))));
        var media = Json(await admin.Post(Server, ("action", "GetProblemMedia"), ("coursesn", snA)));
        Assert.Equal(picture.GetProperty("name").GetString(), Assert.Single(media.EnumerateArray()).GetProperty("hash").GetString());

        // Every action, even one given an extra "start" field, answers the same NotFound text for
        // a random SN.
        foreach (var action in new[] { "GetCourseJson", "GetProblemGroups", "GetProblems", "GetProblemMedia" })
            Assert.Equal(NotFound, await admin.Post(Server, ("action", action), ("coursesn", Guid.NewGuid().ToString()), ("start", "0")));
    }

    [Fact]
    public async Task BankServerGivesProblemsForACustomerNumber()
    {
        var admin = await site.Admin();
        var (sn, problem, _) = await NewCourseWithProblem(admin, "bs customer", true);
        // The setting goes on before the requests that carry a customer number, and finally turns
        // it off whether or not the asserts pass.
        await Setting(admin, "1");
        try
        {
            // The fields are shared by both actions: an array of tuples spread after each action
            // pair.
            var fields = new[] { ("coursesn", sn), ("customernumber", "0000000042"), ("start", "0") };
            var problems = Json(FromB64(await admin.Post(Server, [("action", "GetProblems"), .. fields])));
            Assert.Equal(problem.GetProperty("problemID").GetInt32(), Assert.Single(problems.EnumerateArray()).GetProperty("id").GetInt32());
            var groups = Json(FromB64(await admin.Post(Server, [("action", "GetProblemGroups"), .. fields])));
            Assert.Equal(problem.GetProperty("problemGroupID").GetInt32(), Assert.Single(groups.EnumerateArray()).GetProperty("id").GetInt32());
        }
        finally
        {
            await Setting(admin, null);
        }
    }

    [Fact]
    public async Task SmallPapersOfOneCourseAreMerged()
    {
        // A six-character code marks this run's rows, and a random ID from 1000000 to 1999999
        // avoids clashes with real original paper IDs.
        var (code, id) = (Guid.NewGuid().ToString("N")[..6], Random.Shared.Next(1000000, 2000000));
        // Two papers from two customers, each with one student and one result under the same
        // course code, form the set that mergePaper should join.
        Site.Sql($"insert into examdata_papers(papersn,originpaperid,fromcustomer) values('{code}a',{id},'0000000001'),('{code}b',{id + 1},'0000000002');"
            + $"insert into examdata_students(papersn,username) values('{code}a','u1'),('{code}b','u2');"
            + $"insert into examdata_results(papersn,username,problemhash,coursecode) values('{code}a','u1','h','{code}'),('{code}b','u2','h','{code}')");
        // The merged SN is "merge-", the first customer number, and the first four characters of
        // the code. For code "ab12cd" this gives "merge-0000000001-ab12". An unsigned client
        // triggers the merge.
        Assert.Contains($"合并merge-0000000001-{code[..4]},", await site.NewClient().Post(Server, ("action", "mergePaper")));
        // Both papers' students end up under the merged SN, so the count is 2.
        Assert.Equal("2", Site.Sql($"select count(*) from examdata_students where papersn='merge-0000000001-{code[..4]}'"));
        Assert.Equal("2", Site.Sql($"select count(*) from examdata_papers_merged where mergepapersn='merge-0000000001-{code[..4]}'"));
    }

    /// <summary>Sets (or with null drops) the IsBankServer setting and has the program read its settings again.</summary>
    static async Task Setting(HttpClient client, string value)
    {
        // The setting is always deleted first; a non-null value is then inserted, so it never
        // holds duplicates.
        Site.Sql("delete from systemconfig where ItemName='IsBankServer'" + (value == null ? "" : $"; insert into systemconfig(ItemName,Value) values('IsBankServer','{value}')"));
        // The answer XML contains ">true<", and the call makes the program read its settings
        // again, so the change takes effect.
        Assert.Contains(">true<", await client.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", "")));
    }

    [Fact]
    public async Task BankListIsWrittenAndRead()
    {
        var admin = await site.Admin();
        var name = "bs list " + Guid.NewGuid().ToString("N")[..8];
        // No page of the program makes the bank server's published list (course_list).
        Site.Sql("insert into course_list(coursecode,name,description,sn,author,revision,lastupdated,problemcount,minUpdated,maxUpdated,deleteflag) "
            + $"values('bs','{name}','d','{Guid.NewGuid()}','a',1,now(),3,now(),now(),0)");
        await admin.Post(Server, ("action", "CreateBanksList"));
        var answer = Json(await site.NewClient().Post(Server, ("action", "GetNatureBanksList")));
        var data = Convert.FromBase64String(answer.GetProperty("data").GetString()!);
        // The answer's first ten bytes are exchanged with the next ten. Swapping them back
        // restores the gzip stream.
        for (int i = 0; i < 10; i++) (data[i], data[i + 10]) = (data[i + 10], data[i]);
        // The decompressed list is UTF-16 little-endian text (Encoding.Unicode), not UTF-8.
        using var reader = new StreamReader(new GZipStream(new MemoryStream(data), CompressionMode.Decompress), Encoding.Unicode);
        // Single fails if the unique name is missing or appears more than once.
        var bank = Json(reader.ReadToEnd()).EnumerateArray().Single(b => b.GetProperty("name").GetString() == name);
        Assert.Equal(3, bank.GetProperty("problemcount").GetInt32());
    }
}
