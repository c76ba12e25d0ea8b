/*
 * Drives the problem import wizard over HTTP: a file is uploaded, then each step is posted in
 * order by the same client. The wizard's state between steps travels with that client's session
 * cookie. Docx builds a minimal word-processing package in memory, NewCourse gives each test a
 * fresh course and chapter, and the three tests cover a full .docx import, an .xlsx row whose type
 * is left unmapped, and a refused file type.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using Xunit;

namespace Nature.Tests;

/// <summary>The problem import wizard (Txt2DBSave.aspx): upload, then its steps.</summary>
[Collection("site")]
public class ImportTests(Site site)
{
    const string Wizard = "Txt2DB/Url/Txt2DBSave.aspx";

    /// <summary>
    /// The file name is sent as given, and the .pdf test shows that its extension matters to the
    /// wizard.
    /// </summary>
    static async Task<string> Upload(HttpClient client, byte[] file, string fileName)
    {
        var form = new MultipartFormDataContent { { new StringContent("uploadFileSave"), "action" }, { new ByteArrayContent(file), "file", fileName } };
        return await (await client.PostAsync(Wizard, form)).Content.ReadAsStringAsync();
    }

    /// <summary>A .docx of one paragraph a line, with the parts Word always writes (styles and their relationship).</summary>
    static byte[] Docx(params string[] lines)
    {
        const string rels = "http://schemas.openxmlformats.org/package/2006/relationships", office = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
        // Each line becomes one paragraph with one run. The text is not XML-escaped, so lines must
        // not contain < or &.
        var body = string.Concat(lines.Select(l => $"<w:p><w:r><w:t>{l}</w:t></w:r></w:p>"));
        var parts = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/><Override PartName=\"/word/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.styles+xml\"/></Types>",
            ["_rels/.rels"] = $"<Relationships xmlns=\"{rels}\"><Relationship Id=\"rId1\" Type=\"{office}officeDocument\" Target=\"word/document.xml\"/></Relationships>",
            ["word/_rels/document.xml.rels"] = $"<Relationships xmlns=\"{rels}\"><Relationship Id=\"rId1\" Type=\"{office}styles\" Target=\"styles.xml\"/></Relationships>",
            ["word/styles.xml"] = "<w:styles xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"/>",
            ["word/document.xml"] = $"<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>{body}</w:body></w:document>",
        };
        var stream = new MemoryStream();
        // The archive is disposed before ToArray so that its central directory is written.
        // UTF8Encoding(false) writes each part without a byte-order mark.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            foreach (var (name, xml) in parts)
                using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                    w.Write(xml);
        return stream.ToArray();
    }

    /// <summary>A signed-in administrator with a new course of subject 1 and the id of its first chapter.</summary>
    async Task<(HttpClient admin, string course, string chapter)> NewCourse()
    {
        var admin = await site.Admin();
        // "ji" plus 8 hex digits keeps course names unique across runs.
        var name = "ji" + Guid.NewGuid().ToString("N")[..8];
        var (course, chapter) = await admin.NewCourse(name);
        return (admin, course.ToString(), chapter.ToString());
    }

    [Fact]
    public async Task DocxIsImportedIntoTheChapter()
    {
        var (admin, course, chapter) = await NewCourse();
        // The lines are a section heading, then two problems, each with its options and an answer
        // line.
        Assert.Equal("{success:true}", await Upload(admin, Docx("一、单选题", "1、一周有几天？", "A、五", "B、七", "答案：B",
            "2、水在几度结冰？", "A、0度", "B、50度", "答案：A"), "q.docx"));
        Assert.Contains("\"txtFormat\":true", await admin.Post(Wizard, ("action", "courseSave"), ("courseID", course), ("contentID", chapter), ("type", "problems")));
        // Partition 1 gets 2 points per problem. An answer of true shows the text format accepted
        // the mapping.
        Assert.Contains("\"txtFormat\":true", await admin.Post(Wizard, ("action", "partitionMappingSave"), ("mapping", "[{\"partitionID\":\"1\",\"problemScore\":\"2\"}]")));
        Assert.Contains("success:true", await admin.Post(Wizard, ("action", "featureValuesSave"), ("featureValues", "[]")));
        // This starts the import thread. Later posts with startThread false only read its
        // progress.
        Assert.Contains("start:true", await admin.Post(Wizard, ("action", "importDataTxt2DBSave"), ("startThread", "true")));
        string progress = "";
        // The loop polls at most 30 times, 500 ms apart, which is about 15 seconds, stopping once
        // the finished text appears. If it never appears, the count check below fails.
        for (int i = 0; i < 30 && !progress.Contains("导入试题完毕"); i++, await Task.Delay(500))
            progress = await admin.Post(Wizard, ("action", "importDataTxt2DBSave"), ("startThread", "false"));
        Assert.Contains("共2小题", progress);

        // mariadb prints one id per line, sorted by id, so ids[1] is the higher id, which the test
        // takes as the second problem of the file.
        var ids = Site.Sql($"select pc.ProblemID from problemscontents pc join problem p on p.ProblemID = pc.ProblemID where p.CourseID = {course} and pc.ContentID = {chapter} order by 1").Split('\n');
        Assert.Equal(2, ids.Length);
        // The service answers with an XML string element, and Value gives its text, a JSON
        // document.
        var details = XDocument.Parse(await admin.Post("ProblemService.asmx/GetProblem", ("userName", "vendoradmin"), ("password", "admin123"),
            ("subjectID", "-1"), ("problemID", ids[1]))).Root!.Value;
        Assert.Contains("水在几度结冰？", details);
        // The backslashes are there because the problem's JSON sits escaped inside that text.
        // Answer A became key "0", the index of the first option.
        Assert.Contains("\\\"subs\\\":[\\\"0度\\\",\\\"50度\\\"],\\\"keys\\\":[\\\"0\\\"]", details);
    }

    [Fact]
    public async Task ExcelRowOfAnUnmappedTypeIsReported()
    {
        var (admin, course, chapter) = await NewCourse();
        // The header row is followed by two rows. The second row's type is one the mapping below
        // does not cover.
        Assert.Equal("{success:true}", await Upload(admin, UsersTests.Xlsx(["题型", "题干", "答案", "选项A", "选项B"],
            ["单选题", "一周有几天？", "B", "五", "七"], ["未知题", "水在几度结冰？", "A", "0度", "50度"]), "q.xlsx"));
        Assert.Contains("txtFormat:true", await admin.Post(Wizard, ("action", "courseSave"), ("courseID", course), ("contentID", chapter), ("type", "problems")));
        // The answer is not checked; the step only has to choose the sheet before the column
        // check.
        await admin.Post(Wizard, ("action", "selectTableSave"), ("tableName", "Sheet1"));
        Assert.Contains("format:true", await admin.Post(Wizard, ("action", "checkColumnNames")));
        // Only the first type is mapped, so txtFormat false reports the unmapped row.
        Assert.Contains("\"txtFormat\":false", await admin.Post(Wizard, ("action", "partitionMappingSave"),
            ("mapping", "[{\"sourceName\":\"单选题\",\"partitionID\":\"1\",\"problemScore\":\"2\"}]")));
    }

    [Fact]
    public async Task FileOfARefusedTypeIsNotTaken()
    {
        var (admin, course, chapter) = await NewCourse();
        // The bytes would read as text, but the .pdf name is refused at upload.
        Assert.Contains("success:false", await Upload(admin, Encoding.UTF8.GetBytes("1、a"), "q.pdf"));
        // With no file taken, the next step reports that reading the file failed.
        Assert.Contains("读取文件失败", await admin.Post(Wizard, ("action", "courseSave"), ("courseID", course), ("contentID", chapter), ("type", "problems")));
    }
}
