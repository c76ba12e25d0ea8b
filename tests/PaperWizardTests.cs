/*
 * Drives the paper wizards end to end over HTTP as a signed-in admin and checks the outcome in the
 * database through Site.Sql. The helpers build fixtures in order: NewCourse saves a chapter with
 * two single-choice problems, and NewTemplate posts the wizard's three steps (chosen contents,
 * attributes, rules) on one client, whose session carries the wizard's state from step to step.
 * NewPaper then makes a paper from the resulting design. The tests read a paper's stored problem
 * list through Problems as "ID:MARK" pairs, adjust or generate papers, and download a shared paper
 * as a docx. Each test uses names from NewName, so its rows stay apart from those of other tests
 * in the shared site.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// The paper wizards: a template (design and its hidden paper) made from rules over a course's
/// problems, a paper adjusted through its steps (and a generated paper before it is saved), and
/// the download of a shared paper.
/// </summary>
[Collection("site")]
public class PaperWizardTests(Site site)
{
    /// <summary>
    /// Handler paths: Papers serves paper attributes, problem loading and sharing, and TestGen
    /// serves the generation wizard's steps.
    /// </summary>
    const string Papers = "papers.ashx", TestGen = "testgen.ashx";

    /// <summary>
    /// Names are "jw" plus the first 10 hex digits of a new GUID, 12 characters in all. Rows are
    /// later found by this name, so it must not match another test's name.
    /// </summary>
    static string NewName() => "jw" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// A template made through the test-generation wizard's steps, as the browser posts them: the
    /// chosen course chapter, the paper's attributes, then the rules in template mode. Returns the design's ID.
    /// </summary>
    public static async Task<int> NewTemplate(HttpClient admin, int course, int content, string name, string rules, int total, int passing)
    {
        // Step one chooses the course chapter; paperType 5 matches the type posted with the rules
        // below. The success answer is unquoted text, so it is compared exactly rather than
        // parsed.
        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "SaveTestGenContents"),
            ("courseXML", $"<COURSES><COURSE ID=\"{course}\"><CONTENT ID=\"{content}\" /></COURSE></COURSES>"), ("contentIDs", content.ToString()),
            ("weightLevelXML", ""), ("paperType", "5"), ("contentLevel", "0"), ("courseIDs", course.ToString()), ("subID", "1")));
        // Step two: name and scores for a paper that is not yet saved (empty paperID).
        await Attributes(admin, name, total, passing);
        // Step three: the rules go as Base64 of their UTF-8 bytes. Mode template makes the server
        // save a design; without it no design row appears, as
        // GeneratedPaperIsAdjustedAndSavedWithItsDesign checks.
        Assert.StartsWith("{\"success\":true}", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"), ("mode", "template"), ("type", "5"),
            ("rules", Convert.ToBase64String(Encoding.UTF8.GetBytes(rules)))));
        // The design is found by its unique name. max picks a single ID even if several rows
        // match.
        return int.Parse(Site.Sql($"select max(paperdesignid) from paperdesign where name='{name}'"));
    }

    /// <summary>
    /// With an empty paperID this is the wizard's attribute step; with a paper's ID it changes that
    /// saved paper, as PaperIsAdjustedThroughItsSteps does. Scores are sent as strings inside the
    /// serialized data.
    /// </summary>
    static async Task Attributes(HttpClient admin, string name, int total, int passing, string paperID = "") =>
        Assert.Contains("\"success\":true", await admin.Post(Papers, ("action", "SavePaperAttributes"), ("paperID", paperID), ("data", JsonSerializer.Serialize(new
        { name, password = "", totalscore = total.ToString(), passingscore = passing.ToString(), publishdate = "2030-01-01 09:00:00", timeAllocated = "60", sumWeight = "100" }))));

    /// <summary>A course whose first chapter holds two single-choice problems (the bank's own pages); returns the course, chapter and problem IDs.</summary>
    static async Task<(int, int, int[])> NewCourse(HttpClient admin, string name)
    {
        // The shared extension returns the new course and its first chapter; both problems are
        // saved into that chapter.
        var (course, content) = await admin.NewCourse(name);
        var problems = new int[2];
        for (var i = 0; i < 2; i++)
        {
            // Each problem uses feature 1 with two options, sub_0 and sub_1, and a stem "{name}
            // {i}+1=?". The download test searches for that stem.
            var values = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["problemID"] = "", ["contentID"] = content.ToString(), ["courseID"] = course.ToString(), ["feature_1"] = "1", ["subID"] = "1",
                ["problemMain"] = $"{name} {i}+1=?", ["key"] = "[1]", ["sub_0"] = "1", ["sub_1"] = "2", ["KeyWords"] = ""
            });
            // The save answer carries the new problemID, which the regex picks out. If it is
            // missing, int.Parse throws and the test fails here.
            problems[i] = int.Parse(Regex.Match(await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "SaveProblem"), ("subItemsCount", "2"),
                ("values", Convert.ToBase64String(Encoding.UTF8.GetBytes(values)))), "\"problemID\":(\\d+)").Groups[1].Value);
        }
        // Problems come back in save order, so problems[0] is the "0+1" stem.
        return (course, content, problems);
    }

    /// <summary>The paper's problems as stored: "ID:MARK" in paper order.</summary>
    static string Problems(int paperID) => string.Join(",", Regex.Matches(Site.Sql($"select problems from paper where paperid={paperID}"),
        "<PROBLEM [^>]*?\\bID=\"(\\d+)\" MARK=\"([\\d.]+)\"").Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value));

    /// <summary>
    /// Makes a paper from a design with fixed scores of 100 and 60 and repeat rate 100, then finds
    /// it by name.
    /// </summary>
    static async Task<int> NewPaper(HttpClient admin, int design, string name)
    {
        // The data is built by concatenation, so the name must hold no quote; NewName's hex names
        // never do.
        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "CreatePaperByTemplate"), ("PaperDesignID", design.ToString()),
            ("data", "{\"name\":\"" + name + "\",\"totalscore\":100,\"passingscore\":60,\"timeAllocated\":60,\"publishdate\":\"2030-01-01 09:00:00\",\"password\":\"\",\"repeatRate\":100}")));
        // The newest paper with that name is the one just made.
        return int.Parse(Site.Sql($"select max(paperid) from paper where name='{name}'"));
    }

    /// <summary>
    /// The design's stored settings and its hidden paper must both follow the posted rules.
    /// </summary>
    [Fact]
    public async Task TemplateIsMadeFromRulesOverACoursesProblems()
    {
        var admin = await site.Admin();
        var name = NewName();
        var (course, content, problems) = await NewCourse(admin, name);
        // Rule: partition 1, two problems of 50 each, so the paper totals 100 of 100.
        var design = await NewTemplate(admin, course, content, name, "[{\"fpid\":1,\"count\":2,\"mark\":50}]", 100, 60);

        // Columns come back tab-separated in select order: subject 1, type 5, weight 100, score
        // 100, passing 60, the contents XML and rules exactly as posted, and the template flag 1.
        // Braces are doubled only for interpolation.
        Assert.Equal($"1\t5\t100\t100\t60\t<COURSES><COURSE ID=\"{course}\"><CONTENT ID=\"{content}\" /></COURSE></COURSES>\t[{{\"fpid\":1,\"count\":2,\"mark\":50}}]\t1",
            Site.Sql($"select SubjectID,PaperType,Weight,Score,PassingScore,ContentsUsed,RulesUsed,Template from paperdesign where paperdesignid={design}"));
        // The template's hidden paper has hideflag 2 and the course ID as its description; the
        // lookup expects exactly one such row.
        var paper = int.Parse(Site.Sql($"select paperid from paper where paperdesignid={design} and hideflag=2 and description='{course}'"));
        // Both sides are sorted, so the order in which the two problems were drawn does not
        // matter. For example, problems 11 and 12 give "11:50,12:50".
        Assert.Equal(string.Join(",", problems.Select(p => p + ":50").Order()), string.Join(",", Problems(paper).Split(',').Order()));
    }

    /// <summary>
    /// With two courses weighted equally, the generator must take one problem from each.
    /// </summary>
    [Fact]
    public async Task TemplateByPercentEvensOutItsCoursesBySwapping()
    {
        var admin = await site.Admin();
        var name = NewName();
        var (courseA, contentA, problemsA) = await NewCourse(admin, name);
        var (courseB, contentB, _) = await NewCourse(admin, name + "b");
        // Both courses' chapters are chosen in one step, with their IDs comma-separated.
        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "SaveTestGenContents"), ("courseXML", $"<COURSES><COURSE ID=\"{courseA}\"><CONTENT ID=\"{contentA}\" /></COURSE>"
            + $"<COURSE ID=\"{courseB}\"><CONTENT ID=\"{contentB}\" /></COURSE></COURSES>"), ("contentIDs", $"{contentA},{contentB}"),
            ("weightLevelXML", ""), ("paperType", "5"), ("contentLevel", "0"), ("courseIDs", $"{courseA},{courseB}"), ("subID", "1")));
        // The attributes step comes before the rules, as in NewTemplate.
        await Attributes(admin, name, 100, 60);
        // Single choice to 5 of the weight 100 takes two problems (level 3 each), one from each course as their weights 4 ask.
        var rules = $"{{\"contents\":[{{\"courseID\":{courseA},\"percent\":0.04}},{{\"courseID\":{courseB},\"percent\":0.04}}],\"features\":[{{\"featureid\":1,\"partitions\":[{{\"fpid\":1,\"percent\":0.05}}]}}]}}";
        // The rules here are an object with contents and features, not the list form the other
        // tests use.
        Assert.StartsWith("{\"success\":true}", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"), ("mode", "template"), ("type", "5"),
            ("rules", Convert.ToBase64String(Encoding.UTF8.GetBytes(rules)))));
        // The hidden paper is found by name and hideflag 2, because the design's ID is not read
        // here.
        var marks = Problems(int.Parse(Site.Sql($"select max(paperid) from paper where name='{name}' and hideflag=2"))).Split(',');
        // Exactly two problems carry mark 3.
        Assert.Equal(2, marks.Count(p => p.EndsWith(":3")));
        // Exactly one of them comes from course A, so the other must come from course B.
        Assert.Single(marks, p => problemsA.Any(a => p == a + ":3"));
    }

    /// <summary>
    /// Walks a saved paper through delete, restore, automatic marks and save, checking the stored
    /// problems after each save.
    /// </summary>
    [Fact]
    public async Task PaperIsAdjustedThroughItsSteps()
    {
        var admin = await site.Admin();
        var name = NewName();
        var (course, content, problems) = await NewCourse(admin, name);
        // The paper gets the suffix "p" so its name differs from the template's hidden paper.
        var paperID = await NewPaper(admin, await NewTemplate(admin, course, content, name, "[{\"fpid\":1,\"count\":2,\"mark\":50}]", 100, 60), name + "p");
        var (kept, removed) = (problems[0], problems[1]);
        var id = paperID.ToString();
        admin = await site.Admin(); // a saved paper is adjusted in a session that has not been through the wizard
        // Loading the attributes and problems fills this new session's wizard state. The adjust
        // posts below need that state, as AdjustStepsAnswerTheirOwnErrorWithoutTheWizardsSession
        // shows by leaving these steps out.
        Assert.Contains("\"success\":true", await admin.Post(Papers, ("action", "LoadPaperAttributes"), ("paperID", id)));
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "LoadPaperProblems"), ("paperID", id)));

        // Moves one problem to the session's removed list.
        Assert.Equal("{success:true}", await admin.Post("PaperAdjustOparate.ashx", ("paperID", id), ("oparate", "del"), ("oparateIDs", $"[{removed}]")));
        // The removed problem can still be read back from that list by its ID.
        Assert.Contains($"\"problemID\":{removed},", await admin.Post("Paper/PaperAdjust/Data/PaperAdjustProblemUpdate.aspx", ("action", "getProblemDetailsFromDelByPID"), ("problemID", removed.ToString())));
        // Saving only the kept problem at Index 1 with mark 100 rewrites the paper to one problem.
        Assert.Contains("\"success\":true", await admin.Post("PaperAdjustSave.ashx", ("paperID", id), ("paperInfo", $"{{\"ID\":{kept},\"Index\":1,\"Mark\":100}}")));
        Assert.Equal($"{kept}:100", Problems(paperID));

        // Brings the removed problem back into the session's chosen list.
        Assert.Equal("{success:true}", await admin.Post("PaperAdjustOparate.ashx", ("paperID", id), ("oparate", "addFromDel"), ("oparateIDs", $"[{removed}]")));
        // Lowers the saved paper's scores to 80 total and 48 passing, so the automatic marks below
        // work from 80.
        await Attributes(admin, name + "p", 80, 48, id);
        // The current marks, 100 and 0, are ignored by the even split below.
        var both = $"{{\"ID\":{kept},\"Mark\":100}},{{\"ID\":{removed},\"Mark\":0}}";
        // The 80 total is split evenly over two problems: 80 / 2 = 40 each. The expected text
        // includes the server's two spaces before each comma and bracket.
        Assert.Contains($"\"data\":[{{\"problemID\":{kept},\"problemScore\":40}}  ,{{\"problemID\":{removed},\"problemScore\":40}}  ]",
            await admin.Post("PaperAdjustAutoMarks.ashx", ("paperInfo", both), ("totalScore", "80")));
        // The removed problem is posted first, at Index 1, so the stored order must follow Index
        // rather than the earlier order.
        Assert.Contains("\"success\":true", await admin.Post("PaperAdjustSave.ashx", ("paperID", id),
            ("paperInfo", $"{{\"ID\":{removed},\"Index\":1,\"Mark\":40}},{{\"ID\":{kept},\"Index\":2,\"Mark\":40}}")));
        Assert.Equal($"{removed}:40,{kept}:40", Problems(paperID));
        // The total saved through Attributes is kept by the paper.
        Assert.Equal("80", Site.Sql($"select totalscore from paper where paperid={paperID}"));
    }

    /// <summary>
    /// Generates a paper without template mode, adjusts its marks, and saves it together with a new
    /// design.
    /// </summary>
    [Fact]
    public async Task GeneratedPaperIsAdjustedAndSavedWithItsDesign()
    {
        var admin = await site.Admin();
        var name = NewName();
        var (course, content, problems) = await NewCourse(admin, name);
        Assert.Equal("{success:true}", await admin.Post(TestGen, ("action", "SaveTestGenContents"),
            ("courseXML", $"<COURSES><COURSE ID=\"{course}\"><CONTENT ID=\"{content}\" /></COURSE></COURSES>"), ("contentIDs", content.ToString()),
            ("weightLevelXML", ""), ("paperType", "5"), ("contentLevel", "0"), ("courseIDs", course.ToString()), ("subID", "1")));
        await Attributes(admin, name, 100, 60);
        // Without mode template, no design is saved at this step.
        Assert.StartsWith("{\"success\":true}", await admin.Post(TestGen, ("action", "SavePaperDesignSettings"), ("type", "5"),
            ("rules", Convert.ToBase64String(Encoding.UTF8.GetBytes("[{\"fpid\":1,\"count\":2,\"mark\":50}]")))));
        Assert.Equal("0", Site.Sql($"select count(*) from paperdesign where name='{name}'"));

        // With no paperID, LoadPaperProblems takes the problems just generated in this session.
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "LoadPaperProblems")));
        // Saving without a paperID creates the paper; the answer carries its new ID. The marks 30
        // and 70 differ from the rule's 50 and 50 to show that the posted marks win.
        var paperID = int.Parse(Regex.Match(await admin.Post("PaperAdjustSave.ashx", ("paperInfo",
            $"{{\"ID\":{problems[0]},\"Index\":1,\"Mark\":30}},{{\"ID\":{problems[1]},\"Index\":2,\"Mark\":70}}")), "\"success\":true,\"paperID\":(\\d+)").Groups[1].Value);
        Assert.Equal($"{problems[0]}:30,{problems[1]}:70", Problems(paperID));
        // The new paper points to a design saved along with it, which holds the posted rules. The
        // paper's description is the course ID.
        Assert.Equal($"{name}\t{course}\t[{{\"fpid\":1,\"count\":2,\"mark\":50}}]", Site.Sql("select p.name,p.description,d.rulesused from paper p join paperdesign d "
            + $"on d.paperdesignid=p.paperdesignid where p.paperid={paperID}"));
    }

    /// <summary>
    /// A visitor who is not signed in can download a shared paper only after giving its share
    /// password.
    /// </summary>
    [Fact]
    public async Task SharedPaperDownloadsAfterItsSharePassword()
    {
        var admin = await site.Admin();
        var name = NewName();
        var (course, content, _) = await NewCourse(admin, name);
        // One problem worth 100 is drawn from the course's two problems.
        var id = (await NewPaper(admin, await NewTemplate(admin, course, content, name, "[{\"fpid\":1,\"count\":1,\"mark\":100}]", 100, 60), name + "p")).ToString();
        Assert.Equal("{success:true}", await admin.Post(Papers, ("action", "SaveSharePassword"), ("paperid", id), ("sharepwd", "s3cret")));
        // The share code is pulled from the JSON answer; an empty code would make the visitor
        // steps below fail.
        var code = Regex.Match(await admin.Post(Papers, ("action", "GetSharePaperCode"), ("paperID", id)), "\"code\":\"([^\"]+)\"").Groups[1].Value;

        // A fresh client with no sign-in plays the visitor.
        var visitor = site.NewClient();
        // Before the password is given, the export answers with an empty body.
        Assert.Equal("", await visitor.Post(Papers, ("action", "ExportPaperFromShare"), ("code", code)));
        // The right password unlocks the paper for this visitor's session, so the same export now
        // returns the file.
        Assert.Contains("\"success\":true", await visitor.Post(Papers, ("action", "LoadPaperUrl"), ("code", code), ("paperpwd", "s3cret")));
        // PostAsync is used directly because the test needs the response headers as well as the
        // body.
        var file = await visitor.PostAsync(Papers, new FormUrlEncodedContent([new("action", "ExportPaperFromShare"), new("code", code)]));
        // The file name is "[paperID]name.docx", read from the RFC 5987 filename* form of the
        // Content-Disposition header.
        Assert.Equal($"[{id}]{name}p.docx", file.Content.Headers.ContentDisposition.FileNameStar);
        // A docx is a zip archive, and the text of the paper is in word/document.xml.
        using var docx = new System.IO.Compression.ZipArchive(await file.Content.ReadAsStreamAsync());
        // Tags are stripped because Word may split a stem over several runs. [01] accepts either
        // problem's stem, since the rule takes one of the two.
        Assert.Matches($"{name} [01]\\+1=\\?", Regex.Replace(new StreamReader(docx.GetEntry("word/document.xml").Open()).ReadToEnd(), "<[^>]+>", ""));
    }
}
