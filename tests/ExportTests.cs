/*
 * End-to-end tests of the export endpoints: each builds a fresh course, problem, template and
 * paper through the admin client, asks for an export over HTTP, unzips the returned docx or xlsx
 * and checks its text. The "site" collection shares one Site fixture, so tests that change a
 * system setting or a file of the checkout put it back in a finally block. Order matters: a paper
 * must be shared before its Word file can be fetched, and the approval form must be saved before
 * the form, review table or workbook exports read it.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// The exports that start from the web root's templates (web/Template) and customization files
/// (web/Customization): the paper in Word (shared, and for the outside paper service), the
/// approval form, the review table, the chapters' review workbook, the exam client's book and the
/// chapter's library page.
/// </summary>
[Collection("site")]
public class ExportTests(Site site)
{
    /// <summary>
    /// One handler serves sharing, saving the approval form and all three form exports.
    /// </summary>
    const string Papers = "papers.ashx";

    /// <summary>
    /// "tx" plus the first 10 hex digits of a GUID, 12 characters in all, so the SQL lookups by
    /// name in these tests match only rows made by this run.
    /// </summary>
    static string NewName() => "tx" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// The key and its value may be quoted or bare, so both {"id":"42"} and {id:42} give 42 for key
    /// "id"; with no match, Groups[1] is empty and int.Parse throws.
    /// </summary>
    static int Id(string answer, string key) =>
        int.Parse(Regex.Match(answer, "\"?" + key + "\"?:\"?(\\d+)").Groups[1].Value);

    /// <summary>
    /// Name is the course name plus "p"; Problem is the stem text expected to appear in the Word
    /// exports.
    /// </summary>
    record Paper(int ID, string Name, string Course, int ContentID, string Problem);

    /// <summary>
    /// A course with one single-choice problem in its first chapter (the bank's own pages), a
    /// template over that chapter (the test-generation wizard's steps) and a paper made from it.
    /// </summary>
    static async Task<Paper> NewPaper(HttpClient admin)
    {
        var name = NewName();
        // The course and its first chapter come from the shared helper; the chapter id is where
        // the problem, template and library are attached.
        var (course, content) = await admin.NewCourse(name);
        // Two options (sub_0, sub_1) with key "[1]", which matches the subItemsCount of 2 posted
        // below.
        var values = JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["problemID"] = "", ["contentID"] = content.ToString(), ["courseID"] = course.ToString(), ["feature_1"] = "1", ["subID"] = "1",
            ["problemMain"] = name + " 1+1=?", ["key"] = "[1]", ["sub_0"] = "1", ["sub_1"] = "2", ["KeyWords"] = ""
        });
        // The form fields travel as Base64 of the UTF-8 JSON, not as separate fields.
        Assert.Contains("\"success\":true", await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "SaveProblem"),
            ("subItemsCount", "2"), ("values", Convert.ToBase64String(Encoding.UTF8.GetBytes(values)))));
        // The template's rule asks for one problem worth 100 marks, so the paper's total of 100 is
        // filled by the single problem made above.
        var design = (await PaperWizardTests.NewTemplate(admin, course, content, name, "[{\"fpid\":1,\"count\":1,\"mark\":100}]", 100, 60)).ToString();
        var data = JsonSerializer.Serialize(new { name = name + "p", totalscore = 100, passingscore = 60, timeAllocated = 60,
            publishdate = "2030-01-01 09:00:00", password = "", repeatRate = 10 });
        // The answer is compared as an exact string, with success unquoted.
        Assert.Equal("{success:true}", await admin.Post("testgen.ashx", ("action", "CreatePaperByTemplate"),
            ("PaperDesignID", design), ("data", data)));
        // The paper's name is unique, so max(paperid) over that name is the paper just created.
        return new Paper(int.Parse(Site.Sql($"select max(paperid) from paper where name='{name}p'")), name + "p", name, content, name + " 1+1=?");
    }

    /// <summary>Posts form fields and returns the answer's bytes (a downloaded file).</summary>
    static async Task<byte[]> Download(HttpClient client, string url, params (string, string)[] fields) =>
        await (await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))))
            .Content.ReadAsByteArrayAsync();

    /// <summary>The text of a part of a docx/xlsx package (its XML without the tags).</summary>
    static string Text(byte[] package, string part)
    {
        // A docx or xlsx is a zip and starts with "PK"; when it doesn't, the message shows the
        // body as text, so an error page becomes readable.
        Assert.True(package.Length > 4 && package[0] == 'P' && package[1] == 'K', Encoding.UTF8.GetString(package));
        using var zip = new ZipArchive(new MemoryStream(package));
        using var reader = new StreamReader(zip.GetEntry(part)!.Open());
        // Stripping tags joins the text runs, so a phrase split over several runs still matches,
        // and adjacent cells or strings run together with no separator.
        return Regex.Replace(reader.ReadToEnd(), "<[^>]+>", "");
    }

    /// <summary>Sets (or with null drops) a system setting and has the program read its settings again.</summary>
    static async Task Setting(HttpClient client, string name, string value)
    {
        // Deleting first means a set never leaves two rows for one name; with null only the delete
        // runs.
        Site.Sql($"delete from systemconfig where ItemName='{name}'" + (value == null ? "" : $"; insert into systemconfig(ItemName,Value) values('{name}','{value}')"));
        // Saving the (unset) server address is the program's way to drop its cached settings.
        Assert.Contains(">true<", await client.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", "")));
    }

    [Fact]
    public async Task SharedPaperIsExportedToWord()
    {
        var admin = await site.Admin();
        var paper = await NewPaper(admin);
        // Sharing must come first: the Word file is fetched right after it from the Export folder.
        Assert.Contains("\"success\":true", await admin.Post(Papers, ("action", "GetSharePaperCode"), ("paperID", paper.ID.ToString())));

        // A new client with no sign-in fetches the file by its plain path.
        var docx = await site.NewClient().GetByteArrayAsync($"Export/Paper_{paper.ID}/exportpaper_{paper.ID}.docx");
        var text = Text(docx, "word/document.xml");
        Assert.Contains(paper.Name, text);
        Assert.Contains(paper.Problem, text);
        Assert.Contains("答卷纸", text);
        // The page number lives in the footer part, not in the body.
        Assert.Contains("第 1 页", Text(docx, "word/footer1.xml"));
    }

    [Fact]
    public async Task OutsidePaperServiceLinksThePaperInWord()
    {
        var admin = await site.Admin();
        var paper = await NewPaper(admin);
        var outsider = site.NewClient();
        // The setting is turned on before the call and dropped in finally, so other tests in the
        // collection see the program's settings as before.
        await Setting(outsider, "XinKaoShow", "1");
        try
        {
            var answer = await outsider.Post("PaperService.ashx", ("paperID", paper.ID.ToString()));
            Assert.Contains($"\"paperName\":\"{paper.Name}\"", answer);
            // The group keeps only the path after the host, so the file is fetched through the
            // test client's own base address.
            var link = Regex.Match(answer, "\"downloadLink\":\"https?://[^/]+/([^\"]+)\"").Groups[1].Value;
            Assert.EndsWith($"/{paper.Name}[{paper.ID}].docx", link);
            // Each segment is escaped on its own, so the slashes stay while the brackets and any
            // other special characters of the file name are encoded.
            var docx = await outsider.GetByteArrayAsync(string.Join("/", link.Split('/').Select(Uri.EscapeDataString)));
            Assert.Contains(paper.Problem, Text(docx, "word/document.xml"));
        }
        finally
        {
            await Setting(outsider, "XinKaoShow", null);
        }
    }

    /// <summary>The approval form as its page saves it: every item of the form.</summary>
    static readonly Dictionary<string, string> Form = new()
    {
        ["jiaoyanshi"] = "教研一室", ["coursename"] = "高等数学", ["courselevel"] = "本科二年级", ["classname"] = "一班", ["submittime"] = "2030-01-02",
        ["examtime"] = "2030-01-10", ["teachers"] = "李老师", ["class_hours"] = "48", ["author"] = "张老师", ["exam_method"] = "闭卷",
        ["exam_category"] = "期末", ["paper_type"] = "A卷", ["paper_count"] = "30", ["answerpaper_count"] = "31", ["gaozhi_count"] = "32",
        ["submit_user"] = "王老师", ["papercompare_results"] = "无试卷查重记录。", ["jiaoyanshi_comment"] = "同意", ["kaopingzhongxin_comment"] = "通过"
    };

    /// <summary>
    /// With type "save" the form is stored for the paper, where the later exports read it.
    /// </summary>
    static async Task SaveForm(HttpClient admin, Paper paper) =>
        Assert.Contains("\"success\":true", await admin.Post(Papers, ("action", "SaveApprovalForm"), ("paperID", paper.ID.ToString()),
            ("data", JsonSerializer.Serialize(Form)), ("type", "save")));

    [Fact]
    public async Task ApprovalFormIsFilledFromTheSavedForm()
    {
        var admin = await site.Admin();
        var paper = await NewPaper(admin);
        await SaveForm(admin, paper);

        var text = Text(await Download(admin, Papers, ("action", "ExportPaperApprovalForm"), ("paperID", paper.ID.ToString())), "word/document.xml");
        Assert.Contains("试卷审批单", text);
        // Each saved value must appear and no field key may remain as text, so every field of the
        // form was filled.
        foreach (var item in Form)
        {
            Assert.Contains(item.Value, text);
            Assert.DoesNotContain(item.Key, text);
        }
    }

    [Fact]
    public async Task ReviewTableNamesTheTermCourseAndLevel()
    {
        var admin = await site.Admin();
        var paper = await NewPaper(admin);
        await SaveForm(admin, paper);

        var text = Text(await Download(admin, Papers, ("action", "ExportPaperReviewTable"), ("paperID", paper.ID.ToString())), "word/document.xml");
        // The term is written as a span of two four-digit years followed by the term.
        Assert.Matches("学期：\\d{4}-\\d{4}学年度第.学期", text);
        Assert.Contains("课程名称：高等数学", text);
        Assert.Contains("考生年级和层次：本科二年级", text);
    }

    [Fact]
    public async Task ContentReviewWorkbookCountsTheChaptersProblems()
    {
        var admin = await site.Admin();
        var paper = await NewPaper(admin);
        await SaveForm(admin, paper);

        // Unlike the Word exports this is a workbook: its labels are in the shared strings and its
        // numbers in the sheet's cells.
        var xlsx = await Download(admin, Papers, ("action", "ExportPaperContentReviewTable"), ("paperID", paper.ID.ToString()));
        var strings = Text(xlsx, "xl/sharedStrings.xml");
        // These two strings are separate in the package; stripping the tags joins them into one.
        Assert.Contains("课程名称:高等数学考生年级和层次：本科二年级", strings);
        Assert.Contains("单选题题量分值", strings);
        // The chapter's row: its name, the score of its problems, one single choice worth 100.
        Assert.Matches("<row r=\"5\"><c r=\"A5\"[^>]*><v>\\d+</v></c><c r=\"B5\"[^>]*><v>\\d+</v></c><c r=\"C5\"[^>]*/><c r=\"D5\"[^>]*><v>100</v></c>"
            + "<c r=\"E5\"[^>]*><v>1</v></c><c r=\"F5\"[^>]*><v>100</v></c>", RawPart(xlsx, "xl/worksheets/sheet1.xml"));
    }

    /// <summary>
    /// Keeps the XML tags, unlike Text, so cell references and values can be matched; it also skips
    /// the "PK" check.
    /// </summary>
    static string RawPart(byte[] package, string part)
    {
        using var zip = new ZipArchive(new MemoryStream(package));
        using var reader = new StreamReader(zip.GetEntry(part)!.Open());
        return reader.ReadToEnd();
    }

    [Fact]
    public async Task ExamClientLoadsTheBookWithTheServersPath()
    {
        var content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
            + "<soap:Header><ServiceSoapHeader xmlns=\"ObraVioExamClient\"><UserName>vendoradmin</UserName><PassWord>admin123</PassWord></ServiceSoapHeader></soap:Header>"
            + "<soap:Body><LoadBook xmlns=\"ObraVioExamClient\" /></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
        // An asmx SOAP 1.1 call picks its method by this header, with the value in quotes.
        content.Headers.Add("SOAPAction", "\"ObraVioExamClient/LoadBook\"");
        var web = Path.Combine(Site.Root, "web");
        // The program writes its path into the book (a file of the checkout): put the file back as it was.
        var book = Path.Combine(web, "Customization", "Book.xml");
        // Read as bytes so the finally block restores the file exactly.
        var before = File.ReadAllBytes(book);
        try
        {
            // The result XML arrives escaped inside the SOAP element; decoding it makes the tags
            // matchable.
            var answer = WebUtility.HtmlDecode(await (await site.NewClient().PostAsync("ExamClientWebservice.asmx", content)).Content.ReadAsStringAsync());
            // The server path may end with a slash, so the pattern allows one.
            Assert.Matches("<LoadBookResult><\\?xml[^>]*\\?><course serverPath=\"" + Regex.Escape(web) + "/?\"", answer);
            // The call also writes the path into Book.xml on disk, not only into its answer.
            Assert.Contains($"serverPath=\"{web}", File.ReadAllText(book));
        }
        finally
        {
            File.WriteAllBytes(book, before);
        }
    }

    [Fact]
    public async Task LibraryPageShowsTheChaptersLibrary()
    {
        var admin = await site.Admin();
        var paper = await NewPaper(admin);
        // The insert and last_insert_id() run in one call, so the id is that of this insert.
        var library = Site.Sql($"insert into library(Name,Author,Content) values('{paper.Course}','张老师','<p>{paper.Course} 第一章导读</p>'); select last_insert_id()");
        Site.Sql($"insert into contentlibrary(ContentID,LibraryID) values({paper.ContentID},{library})");

        var client = site.NewClient();
        // The URL comes back with a double slash as written, and the page it names is then
        // fetched.
        Assert.Contains(">Customization//libraryShow.html<", await client.Post("COURSEService.asmx/getLibraryUrl", ("contentID", paper.ContentID.ToString())));
        // Line endings are reduced to \n so the check holds whatever the program writes.
        Assert.Contains($"<body>\n<p>{paper.Course} 第一章导读</p>\n</body>", (await client.GetStringAsync("Customization/libraryShow.html")).Replace("\r", ""));
        // A picture whose file is missing stays as it was, and the text after it is kept.
        Site.Sql($"update library set Content='<p>一<img src=\"none.png\"/>二</p>' where LibraryID={library}");
        // The service returns the HTML escaped inside its XML answer, hence the decode.
        Assert.Contains("<p>一<img src=\"none.png\"/>二</p><", WebUtility.HtmlDecode(await client.Post("COURSEService.asmx/GetLibraryByContentID", ("contentID", paper.ContentID.ToString()))));
        // study time is recorded for the signed-in user only
        var me = Site.Sql("select UserID from userinfo where Name='vendoradmin'");
        (string, string)[] record = [("contentID", paper.ContentID.ToString()), ("userID", me), ("sec", "5"), ("type", "0")];
        // The same fields give false from the client with no sign-in and true from the admin.
        Assert.Contains(">false<", await client.Post("COURSEService.asmx/updateStudyRecord", record));
        Assert.Contains(">true<", await admin.Post("COURSEService.asmx/updateStudyRecord", record));
        // The five seconds posted are stored as the record's During for that library and user.
        Assert.Equal("5", Site.Sql($"select During from LibraryBrowseRecord where LibraryID={library} and UserID={me}"));
    }
}
