/*
 * Drives the exam client, marking, score, monitoring, training, practice, questionnaire and
 * customer plug-in endpoints end to end. SOAP calls go through `Soap`, and form posts go through
 * the admin or anonymous client. Setup runs in a fixed order: `NewCourse` makes three problems,
 * `NewPaper` builds a paper from them, `NewExam` arranges it in SQL and enrolls users, `TakeExam`
 * answers all three, and `CommittedExam` commits for one of two students. Marking tests call
 * `Scores` first, because that page also collects the committed answer sheets the marking pages
 * read. Settings that a test changes are restored in finally blocks.
 */
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// Exams, marking, scores, monitoring, practice, questionnaires and training: the exam client's web
/// service, the marking pages and services, the score pages and exports, the practice and
/// training settings.
/// </summary>
[Collection("site")]
public class ExamsTests(Site site)
{
    /// <summary>
    /// Twelve-character names, "je" plus ten hex characters, keep users, papers and courses unique
    /// per test.
    /// </summary>
    static string NewName() => "je" + Guid.NewGuid().ToString("N")[..10];

    /// <summary>
    /// Reads the first number after a key whether the key and value are quoted or not. Both
    /// `"userID":"57"` and `userID:57` give 57. A missing key leaves the group empty, and
    /// `int.Parse` then throws.
    /// </summary>
    static int Id(string answer, string key) =>
        int.Parse(Regex.Match(answer, "\"?" + key + "\"?:\"?(\\d+)").Groups[1].Value);


    /// <summary>Calls a SOAP web method and returns its result text (for the exam client with its SOAP header).</summary>
    static async Task<string> Soap(HttpClient client, string method, string body, string user = "vendoradmin",
        string password = "admin123", string url = "ExamClientWebservice.asmx", string ns = "ObraVioExamClient")
    {
        // Only the exam client's namespace carries the credentials header. Marking-service calls
        // go out without it.
        var header = ns == "ObraVioExamClient"
            ? $"<soap:Header><ServiceSoapHeader xmlns=\"{ns}\"><UserName>{user}</UserName><PassWord>{password}</PassWord></ServiceSoapHeader></soap:Header>"
            : "";
        // The method element sits in the given namespace inside a SOAP 1.1 envelope, and the body
        // text is inserted as is, so callers pass ready XML fragments.
        var content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
            + header + $"<soap:Body><{method} xmlns=\"{ns}\">{body}</{method}></soap:Body></soap:Envelope>", System.Text.Encoding.UTF8, "text/xml");
        content.Headers.Add("SOAPAction", "\"" + ns + (ns.EndsWith("/") ? "" : "/") + method + "\"");
        var answer = await (await client.PostAsync(url, content)).Content.ReadAsStringAsync();
        // Singleline lets the result span several lines. The greedy match runs to the last closing
        // result tag.
        var result = Regex.Match(answer, $"<{method}Result>(.*)</{method}Result>", RegexOptions.Singleline);
        // Without a result element, as with a fault, the whole reply is returned so assertions
        // show it. `HtmlDecode` turns escaped payloads such as `&lt;PROBLEM` back into markup and
        // JSON.
        return WebUtility.HtmlDecode(result.Success ? result.Groups[1].Value : answer);
    }

    /// <summary>
    /// Builds the credentials body that most exam-client methods take. Practice methods expect
    /// `Password` with a capital P and build their own fragment.
    /// </summary>
    static string Login(string user, string password) => $"<userName>{user}</userName><password>{password}</password>";

    /// <summary>
    /// Every user made here has password Pass1234, a true name of the user name plus "T", a user
    /// code equal to the name, and no groups. Tests rely on all three when they match names.
    /// </summary>
    static async Task<int> NewUser(HttpClient admin, string name) =>
        Id(await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", name), ("trueName", name + "T"),
            ("pwd", "Pass1234"), ("confirmPwd", "Pass1234"), ("userCode", name), ("userMobile", ""), ("userMail", ""),
            ("groupIDs", "")), "userID");

    /// <summary>A course with its first chapter and three problems: a single choice (key B), a short answer and a true/false (key √).</summary>
    record Course(int ID, string Name, int ContentID, int Choice, int Essay, int Judge);

    static async Task<Course> NewCourse(HttpClient admin)
    {
        var name = NewName();
        var (id, content) = await admin.NewCourse(name);
        // Saves one problem through the `SaveProblem` action, whose field values travel as Base64
        // of a JSON object. Type 1 is the single choice, 13 the short answer and 3 the true/false.
        // For the choice, key "1" is zero-based and picks the second option, "2", which the score
        // pages show as key B.
        async Task<int> Problem(int type, string main, string key, params string[] subs)
        {
            // The JSON is built by hand, so texts must not contain quotes. Each option adds a
            // numbered field: options "1","2","3" give ,"sub_0":"1","sub_1":"2","sub_2":"3".
            var values = $"{{\"problemID\":\"\",\"contentID\":\"{content}\",\"courseID\":\"{id}\",\"feature_1\":\"{type}\",\"subID\":\"1\","
                + $"\"problemMain\":\"{main}\",\"key\":\"{key}\",\"KeyWords\":\"\"" + string.Concat(subs.Select((s, i) => $",\"sub_{i}\":\"{s}\"")) + "}";
            return Id(await admin.Post("ProblemAdmin/Url/ProblemSave.aspx", ("action", "SaveProblem"), ("subItemsCount", subs.Length.ToString()),
                ("values", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(values)))), "problemID");
        }
        // The problems are created one after another as choice, short answer, true/false. The
        // practice test expects its problem id list in this same order.
        return new Course(id, name, content, await Problem(1, name + " 1+1=?", "1", "1", "2", "3"),
            await Problem(13, name + " explain gravity", "mass attracts mass"), await Problem(3, name + " the sky is blue", "1"));
    }

    /// <summary>
    /// A paper made by the program from a template (made through the test-generation wizard) whose
    /// three problems are worth 10 each (total 30, design weight 100).
    /// </summary>
    static async Task<int> NewPaper(HttpClient admin, Course course, string name)
    {
        // The template takes one problem from each of three design parts, each worth 10, with 30
        // as the total and 10 as the passing score.
        var design = (await PaperWizardTests.NewTemplate(admin, course.ID, course.ContentID, name,
            "[{\"fpid\":1,\"count\":1,\"mark\":10},{\"fpid\":3,\"count\":1,\"mark\":10},{\"fpid\":5,\"count\":1,\"mark\":10}]", 30, 10)).ToString();
        // The publish date is set in the future. `CreatePaperByTemplate` answers exactly
        // `{success:true}` on success.
        Assert.Equal("{success:true}", await admin.Post("testgen.ashx", ("action", "CreatePaperByTemplate"), ("PaperDesignID", design),
            ("data", $"{{\"name\":\"{name}\",\"totalscore\":\"30\",\"passingscore\":\"10\",\"timeAllocated\":\"60\",\"publishdate\":\"2030-01-01\",\"password\":\"\",\"repeatRate\":\"100\"}}")));
        // The newest paper with this unique name is the one just made from the template.
        return int.Parse(Site.Sql($"select max(paperid) from paper where name='{name}'"));
    }

    /// <summary>An exam on a paper, open now, marked by the administrator, with the students enrolled (SQL: no page of the program arranges exams).</summary>
    static int NewExam(int paperID, string name, params int[] students)
    {
        // Writes the test settings and then the arrangement, open from an hour ago to a day ahead
        // with a free start and 60 minutes. Because the arrangement insert comes last,
        // `last_insert_id` returns its id.
        var arrange = Site.Sql("insert into testsetting(PaperID,Status,TestMode,Settings) values(" + paperID + ",0,0,'<TESTSETTING><DelayLimit Used=\"false\">15</DelayLimit>"
            + "<SubmitLimit Used=\"false\">30</SubmitLimit><SwitchingTimes Used=\"false\">5</SwitchingTimes><ProblemDisplay RandomPartition=\"false\" RandomProblem=\"false\" RandomOption=\"false\" />"
            + "<PaperDisplay ShowType=\"0\" /><AnswerPublish Type=\"1\" PublishDate=\"2010-11-21\" /><ScorePublish Type=\"1\" PublishDate=\"2010-11-21\" /><FullScreen value=\"false\" /><AllowLoginAgain value=\"true\" /></TESTSETTING>');"
            + $"insert into testarrange(PaperID,AdminUserID,TestArrangeName,TestBeginTime,TestEndTime,IsFreeTimeStart,TimeAllocated,SN) values({paperID},1,'{name}',now()-interval 1 hour,now()+interval 1 day,1,60,uuid());"
            + "select last_insert_id()");
        // Makes user 1 the paper's teacher, with -1 in the problem and student columns, and
        // enrolls each student with three problems on localhost. Passing no students enrolls
        // nobody.
        Site.Sql($"insert into paperteacher(PaperID,TeacherUserID) values({paperID},1); insert into paperteacherproblem values({paperID},1,-1); insert into paperteacherstudent values({paperID},1,-1);"
            + string.Concat(students.Select(s => $"insert into teststudent(TestArrangeID,StudentUserID,PaperID,TotalProblems,ServerName) values({arrange},{s},{paperID},3,'localhost');")));
        return int.Parse(arrange);
    }

    /// <summary>A student takes the exam in the exam client, answering all three as the keys say; returns the client.</summary>
    static async Task<HttpClient> TakeExam(Site site, string student, int paperID, int arrangeID, Course course)
    {
        var client = site.NewClient();
        var login = Login(student, "Pass1234");
        // The entry must be the student's first (`loginTimes` 1), so `TakeExam` can run only once
        // per student and arrangement.
        Assert.Contains("\"loginTimes\":1", await Soap(client, "EnterTestArrange", login + $"<arrangeID>{arrangeID}</arrangeID><position>pc1</position><clientVer>2.5</clientVer>", student, "Pass1234"));
        // The entry time is saved before any answer, as the exam client does.
        await Soap(client, "SaveStudentEnterExamTime", login + $"<pArrangeID>{arrangeID}</pArrangeID>", student, "Pass1234");
        // The choice answer "1" and the true/false answer "1" equal their keys, and the short
        // answer repeats its key text, so every answer is right and the full score is 30.
        foreach (var (problem, answer) in new[] { (course.Choice, "1"), (course.Essay, "mass attracts mass"), (course.Judge, "1") })
        {
            // Each answer is saved on its own with `SaveAnswer2` and the answer sheet not yet
            // marked. Each save must answer exactly `{success:true}`.
            Assert.Equal("{success:true}", await Soap(client, "SaveAnswer2", login + $"<paperID>{paperID}</paperID><arrangeID>{arrangeID}</arrangeID>"
                + $"<problemid>{problem}</problemid><answer>{{\"ANSWER\":\"{answer}\",\"MARKED\":\"0\"}}</answer><flag>false</flag>", student, "Pass1234"));
        }
        return client;
    }

    /// <summary>
    /// `Waiting` is enrolled in the same arrangement but has not committed. Tests use that student
    /// for a second sitting or as the not-signed-in case.
    /// </summary>
    record Exam(Course Course, int PaperID, int ArrangeID, string Name, int StudentID, string Student, int WaitingID, string Waiting);

    [Fact]
    public async Task MarkingScoreAndTrainingPagesAnswerNothingWithoutSignIn()
    {
        // A client that has not signed in must get an empty body, after trimming, from every
        // marking, score, training and practice action listed. Any text at all would mean data or
        // an error reached it.
        var stranger = site.NewClient();
        foreach (var (page, action) in new[] { (MarkPage, "SaveProblemScore"), (StudentsPage, "getStudentsByPaperID"), (TrainingPage, "GetPlace"),
            (AttendancePage, "GetAttendanceList"), (PracticePage, "addGroup"), ("PaperAnalyse/Data/AnswerSheet.aspx", "getAnswerCountByPaperID") })
        {
            Assert.Equal("", (await stranger.Post(page, ("action", action), ("paperID", "1"))).Trim());
        }
    }

    // ---------------------------------------------------------------- the exam client (ExamClientWebservice.asmx)

    [Fact]
    public async Task StudentTakesAnExamInTheExamClient()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var name = NewName();
        var paper = await NewPaper(admin, course, name);
        var student = NewName();
        var arrange = NewExam(paper, name, await NewUser(admin, student));
        var login = Login(student, "Pass1234");

        var client = site.NewClient();
        // the exam management client prepares the exam; a wrong header is refused
        Assert.Equal("false", await Soap(client, "InitTest", $"<paperID>{paper}</paperID><testArrangeID>{arrange}</testArrangeID>", "vendoradmin", "wrong"));
        Assert.Equal("true", await Soap(client, "InitTest", $"<paperID>{paper}</paperID><testArrangeID>{arrange}</testArrangeID>"));
        // The paper and the arrangement share one name, so the offered paper name reads
        // "name--name".
        Assert.Contains($"\"paperName\":\"{name}--{name}\",\"arrangeID\":{arrange},\"paperID\":{paper}", await Soap(client, "GetPaperLists", login, student, "Pass1234"));
        // The student's own client from `TakeExam` replaces the one used for the management calls.
        client = await TakeExam(site, student, paper, arrange, course);
        // extra time for this student alone reaches the student's running client, and its next entry
        Assert.Contains(">true<", await admin.Post("ServerConfigService.asmx/addTimeForStudents", ("teacherid", "1"), ("position", "pc1"),
            ("arrangeID", arrange.ToString()), ("userNames", student), ("times", "7")));
        // The running client learns of the extra time through its message poll (`lastAddTime` 7).
        // A fresh entry below reports the total used, also 7.
        var message = await Soap(client, "GetExamMessage", login + $"<arrangeID>{arrange}</arrangeID><ip>1</ip>", student, "Pass1234");
        Assert.Contains("\"success\":true,\"appMsg\":0,", message);
        Assert.Contains("\"lastAddTime\":7", message);
        Assert.Contains("\"totalUsedAddTime\":7", await Soap(client, "EnterTestArrange", login + $"<arrangeID>{arrange}</arrangeID><position>pc1</position><clientVer>2.5</clientVer>", student, "Pass1234"));
        // The answer sheet returns the short answer exactly as saved by `TakeExam`.
        Assert.Contains($"\"problemID\":{course.Essay},\"answer\":\"mass attracts mass\"", await Soap(client, "GetExamAnswersheet",
            login + $"<paperID>{paper}</paperID><arrangeID>{arrange}</arrangeID>", student, "Pass1234"));
        // This method takes the arrangement before the credentials. The choice comes first, at
        // index 0, worth 10.
        Assert.Contains($"<PROBLEM SID=\"0\" ID=\"{course.Choice}\" MARK=\"10\"", await Soap(client, "GetStudentPaperProblems",
            $"<arrangeID>{arrange}</arrangeID>" + login, student, "Pass1234"));
        // `CommitExam` with commit type 1 ends the sitting. After it the paper list offers
        // nothing, and the monitor shows the committed state.
        Assert.Equal("{success:true}", await Soap(client, "CommitExam", login + $"<paperID>{paper}</paperID><arrangeID>{arrange}</arrangeID><commitType>1</commitType>", student, "Pass1234"));

        // committed: no longer offered, and the monitor shows the commit with its score (all three right)
        Assert.Contains("\"totalCount\":0", await Soap(client, "GetPaperLists", login, student, "Pass1234"));
        // The client's answers alone give the full 30, three problems at 10 each, including the
        // short answer, which matched its key.
        Assert.Contains("\"studentState\":\"已交卷\",\"isUseClient\":false,\"score\":30,", await admin.Post("TestMonitor/Data/TestStudent.aspx",
            ("action", "getList"), ("arrangeID", arrange.ToString())));
    }

    [Fact]
    public async Task ExamClientRefusesAWrongHeaderAWrongPasswordAndAUserWithoutTheRight()
    {
        var client = site.NewClient();
        // A wrong header password fails before the student credentials are checked, with this
        // fixed reply.
        Assert.Equal("{\"isValid\":false,\"msg\":\"客户端身份验证失败！\"}", await Soap(client, "ValidateStudent",
            "<pUserName>vendoradmin</pUserName><pPwd>admin123</pPwd><pIP>1</pIP>", "vendoradmin", "wrong"));
        // Good header, wrong student password.
        Assert.Contains("\"message\":\"用户名或密码错误！\"", await Soap(client, "ValidateStudent",
            "<pUserName>vendoradmin</pUserName><pPwd>wrong</pPwd><pIP>1</pIP>"));
        // A new user with no exam right passes the password check but is refused for lacking the
        // right.
        var student = NewName();
        await NewUser(await site.Admin(), student);
        Assert.Contains("\"isValid\":false,\"message\":\"没有相关的考试权限！\"", await Soap(client, "ValidateStudent",
            $"<pUserName>{student}</pUserName><pPwd>Pass1234</pPwd><pIP>1</pIP>"));
        // A fresh client with the administrator's own credentials is the accepted case.
        Assert.Contains("\"isValid\":true", await Soap(site.NewClient(), "ValidateStudent", "<pUserName>vendoradmin</pUserName><pPwd>admin123</pPwd><pIP>1</pIP>"));
    }

    [Fact]
    public async Task StudentChangesThePasswordInTheExamClient()
    {
        var student = NewName();
        await NewUser(await site.Admin(), student);
        var client = site.NewClient();
        // A wrong old password changes nothing. The new password is then accepted only with the
        // real old one.
        Assert.Contains("\"isValid\":false", await Soap(client, "EditStudentPwd", $"<userName>{student}</userName><userOldPwd>bad</userOldPwd><pUserNewPwd>New12345</pUserNewPwd>"));
        Assert.Equal("{\"isValid\":true,\"msg\":\"密码修改成功！\"}", await Soap(client, "EditStudentPwd",
            $"<userName>{student}</userName><userOldPwd>Pass1234</userOldPwd><pUserNewPwd>New12345</pUserNewPwd>"));
        // Signing in on the web with the new password proves the change reached the stored user.
        Assert.Contains("\"success\":true", await client.CheckLogin(("type", "student"),
            ("userName", student), ("passWord", "New12345")));
    }

    [Fact]
    public async Task StudentPractisesAChapterInTheExamClient()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var student = NewName();
        await NewUser(admin, student);
        var client = site.NewClient();
        // Practice methods take `Password` with a capital P, unlike `Login`.
        var login = $"<userName>{student}</userName><Password>Pass1234</Password>";
        // A chapter practice holds every problem of the chapter, in creation order.
        var practice = await Soap(client, "CreateContentPractice", login + $"<contentID>{course.ContentID}</contentID>", student, "Pass1234");
        var practiceID = Id(practice, "practiceID");
        Assert.Contains($"\"problemIDs\":[{course.Choice},{course.Essay},{course.Judge}]", practice);

        // The method name keeps its spelling, `LoadPraticeProblems`, as the service exposes it.
        Assert.Contains($"\"problemid\":{course.Choice},", await Soap(client, "LoadPraticeProblems",
            login + $"<practiceID>{practiceID}</practiceID><problemIDs><int>{course.Choice}</int></problemIDs>", student, "Pass1234"));
        // Saves one scored choice answer with its time, and the practice duration.
        Assert.Equal("{success:true}", await Soap(client, "SavePracticeAnswer", login + $"<practiceID>{practiceID}</practiceID>"
            + $"<answers>{{\"data\":[{{\"problemid\":{course.Choice},\"score\":3,\"scored\":true,\"answer\":\"1\",\"timespend\":5}}],\"during\":30}}</answers>", student, "Pass1234"));
        // a wrong password, or another user, saves nothing in the practice
        foreach (var other in new[] { $"<userName>{student}</userName><Password>wrong</Password>", "<userName>vendoradmin</userName><Password>admin123</Password>" })
            Assert.Equal("{success:false}", await Soap(client, "SavePracticeAnswer", other + $"<practiceID>{practiceID}</practiceID><answers>{{\"data\":[],\"during\":9}}</answers>"));
        // Another user cannot commit this student's practice.
        Assert.DoesNotContain("success:true", await Soap(client, "CommitPractice", $"<userName>vendoradmin</userName><Password>admin123</Password><practiceID>{practiceID}</practiceID><scoreList>{{\"totalGetScore\":0,\"scorelist\":[]}}</scoreList>"));
        // The commit reply carries a trailing space and is compared exactly.
        Assert.Equal("{success:true} ", await Soap(client, "CommitPractice", login + $"<practiceID>{practiceID}</practiceID>"
            + $"<scoreList>{{\"totalGetScore\":5,\"scorelist\":[{{\"pid\":{course.Judge},\"time\":3,\"score\":2}}]}}</scoreList>", student, "Pass1234"));
        // A second commit adds the short answer's fractional score of 2.5, which must survive as
        // 2.5 rather than being rounded.
        Assert.Equal("{success:true} ", await Soap(client, "CommitPractice", login + $"<practiceID>{practiceID}</practiceID>"
            + $"<scoreList>{{\"totalGetScore\":5,\"scorelist\":[{{\"pid\":{course.Essay},\"time\":3,\"score\":2.5}}]}}</scoreList>", student, "Pass1234"));
        // Asking for the choice alone still returns the other problems' results.
        var answers = await Soap(client, "LoadPraticeProblems", login + $"<practiceID>{practiceID}</practiceID><problemIDs><int>{course.Choice}</int></problemIDs>", student, "Pass1234");
        Assert.Contains($"{{\"problemid\":{course.Choice},\"result\":\"1\",\"fullscore\":", answers);
        // The true/false has a score from the first commit but no saved answer, so its result is
        // the fixed placeholder text.
        Assert.Contains($"{{\"problemid\":{course.Judge},\"result\":\"未上传\",\"fullscore\":", answers);
        // `[^}]*` keeps the match inside the short answer's own object, so the 2.5 found belongs
        // to that problem.
        Assert.Matches($"\"problemid\":{course.Essay},[^}}]*\"getscore\":2.5,", answers);

        // a mock exam of one single choice, then a random practice: the unfinished random practice is taken up again
        Assert.Contains($"\"practiceTitle\":\"模拟考试\",\"isFinished\":false,\"during\":0,\"problemIDs\":[{course.Choice}]", await Soap(client, "CreateSimulationPractice",
            login + $"<contentIDs>{course.ContentID}</contentIDs><configParams>[{{\"partitionID\":1,\"selCount\":1,\"problemScore\":5}}]</configParams>", student, "Pass1234"));
        // A random practice over the whole course.
        var random = await Soap(client, "CreateRandomPractice", login + $"<courseID>{course.ID}</courseID>", student, "Pass1234");
        Assert.Contains("\"practiceTitle\":\"随机练习\"", random);
        // Asking again returns the identical reply, so the unfinished practice is reused rather
        // than a new one created.
        Assert.Equal(random, await Soap(client, "CreateRandomPractice", login + $"<courseID>{course.ID}</courseID>", student, "Pass1234"));
    }

    [Fact]
    public async Task ExamClientSavesAnswersInABatchAndCommitsItsOwnMarking()
    {
        // The waiting student of a committed exam sits it here at another position, pc2.
        var exam = await CommittedExam();
        var client = site.NewClient();
        var (student, paper, arrange) = (exam.Waiting, exam.PaperID, exam.ArrangeID);
        await Soap(client, "EnterTestArrange", Login(student, "Pass1234") + $"<arrangeID>{arrange}</arrangeID><position>pc2</position><clientVer>2.5</clientVer>", student, "Pass1234");
        await Soap(client, "SaveStudentEnterExamTime", Login(student, "Pass1234") + $"<pArrangeID>{arrange}</pArrangeID>", student, "Pass1234");
        // One batch saves the choice, already scored by the client at 10, and a short answer
        // marked 1 with no score.
        Assert.Equal("{success:true}", await Soap(client, "SaveExamAnswers", $"<userName>{student}</userName><Password>Pass1234</Password><paperID>{paper}</paperID><arrangeID>{arrange}</arrangeID>"
            + $"<jsAnswers>{{\"data\":[{{\"problemid\":{exam.Course.Choice},\"score\":10,\"scored\":true,\"marked\":0,\"answer\":\"1\",\"timespend\":4}},"
            + $"{{\"problemid\":{exam.Course.Essay},\"score\":0,\"scored\":false,\"marked\":1,\"answer\":\"gravity\",\"timespend\":9}}]}}</jsAnswers><flag>false</flag>", student, "Pass1234"));
        var sheet = await Soap(client, "GetExamAnswersheet", Login(student, "Pass1234") + $"<paperID>{paper}</paperID><arrangeID>{arrange}</arrangeID>", student, "Pass1234");
        // The short answer reads back with its marked flag and time as saved in the batch.
        Assert.Contains($"{{\"problemID\":{exam.Course.Essay},\"answer\":\"gravity\",\"index\":0,\"value\":null,\"type\":1,\"marked\":1,\"timespend\":9}}", sheet);

        // The score sheet is XML inside the SOAP body, so it is HTML-encoded before being sent.
        var scores = WebUtility.HtmlEncode($"<SCORES><PR PID=\"{exam.Course.Choice}\"><RESULT RIGHT=\"1\" SCORED=\"1\" SCORE=\"10\"/></PR>"
            + $"<PR PID=\"{exam.Course.Essay}\"><RESULT RIGHT=\"0\" SCORED=\"0\" SCORE=\"2\"/></PR></SCORES>");
        // `CommitPaper` takes the client's own marking instead of the server's.
        Assert.Equal("{success:true}", await Soap(client, "CommitPaper", Login(student, "Pass1234") + $"<paperID>{paper}</paperID><arrangeID>{arrange}</arrangeID>"
            + $"<scoreSheet>{scores}</scoreSheet><commitType>1</commitType>", student, "Pass1234"));
        // The recorded score is the sheet's sum, 10 for the choice plus 2 for the short answer,
        // giving 12.
        Assert.Contains($"\"userName\":\"{student}\",\"trueName\":\"{student}T\",\"userCode\":\"{student}\",\"getScore\":12,", await Scores(await site.Admin(), exam));
    }

    // ---------------------------------------------------------------- marking and scores

    /// <summary>A committed exam: course, paper, exam, one student who has committed it and one who has not.</summary>
    async Task<Exam> CommittedExam()
    {
        // Builds a fresh course, paper and two users, enrolls both, and lets only the first answer
        // and commit, so every marking test starts from a score of 30 for that one student.
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var name = NewName();
        var paper = await NewPaper(admin, course, name);
        var (student, waiting) = (NewName(), NewName());
        var (studentID, waitingID) = (await NewUser(admin, student), await NewUser(admin, waiting));
        var arrange = NewExam(paper, name, studentID, waitingID);
        var client = await TakeExam(site, student, paper, arrange, course);
        // Commit type 1 is the same normal commit used in the exam-client test.
        Assert.Equal("{success:true}", await Soap(client, "CommitExam", Login(student, "Pass1234")
            + $"<paperID>{paper}</paperID><arrangeID>{arrange}</arrangeID><commitType>1</commitType>", student, "Pass1234"));
        return new Exam(course, paper, arrange, name, studentID, student, waitingID, waiting);
    }

    /// <summary>
    /// The score list and the answer sheets of a paper.
    /// </summary>
    const string StudentsPage = "NatureTest/TestAdmin/ApprovalPapers/Data/Students.aspx";
    /// <summary>
    /// The page that saves marks, by student, by problem or one at a time.
    /// </summary>
    const string MarkPage = "NatureTest/TestAdmin/MarkPapers/Url/MarkPaperSave.aspx";

    /// <summary>The score list (its first page also collects the committed answer sheets).</summary>
    static Task<string> Scores(HttpClient admin, Exam exam) =>
        admin.Post(StudentsPage, ("action", "getStudentsByPaperID"), ("paperID", exam.PaperID.ToString()), ("start", "0"), ("limit", "20"));

    [Fact]
    public async Task TeacherSeesTheScoresAndTheStudentsAnswersAndExportsThem()
    {
        var exam = await CommittedExam();
        var admin = await site.Admin();
        var paper = exam.PaperID.ToString();
        // One committed student at 30 points, still shown as not marked (×).
        Assert.Contains($"\"totalCount\":1,\"data\":[{{\"userID\":\"{exam.StudentID}\",\"userName\":\"{exam.Student}\",\"trueName\":\"{exam.Student}T\","
            + $"\"userCode\":\"{exam.Student}\",\"getScore\":30,\"arrangeID\":\"{exam.ArrangeID}\",\"arrangeName\":\"{exam.Name}\",\"markState\":\"×\"", await Scores(admin, exam));
        // The student's position among the paper's one committed student.
        Assert.Contains($"\"curPosition\":\"1/1\",\"arrangeID\":{exam.ArrangeID},\"arrangeName\":\"{exam.Name}\",\"testState\":\"未批改\"",
            await admin.Post(StudentsPage, ("action", "getUserInfo"), ("curUserID", exam.StudentID.ToString()), ("paperID", paper)));
        // Loads the committed sheet with keys, answers and scores per problem.
        var answers = await admin.Post(StudentsPage, ("action", "LoadStudentPaper"), ("paperID", paper), ("userID", exam.StudentID.ToString()));
        // The choice is problem 1 of the single-choice part, worth 10.
        Assert.Contains($"\"problemid\":{exam.Course.Choice},\"index\":1,\"mark\":10,\"partitionID\":1,\"partitionName\":\"单选题\"", answers);
        // The choice's key and the student's answer both read B, though the client sent "1". It is
        // objective, so not editable.
        Assert.Contains("\"key\":\"B\",\"description\":\"\",\"scorepoints\":\"\",\"answer\":\"B\",\"score\":10,\"editable\":false", answers);
        // The short answer is editable, and `scored` -1 marks it as not yet marked by a teacher.
        Assert.Contains("\"answer\":\"mass attracts mass\",\"score\":10,\"editable\":true,\"scored\":-1", answers);
        // Listed for marking with the student's answer.
        Assert.Contains($"{{\"problemID\":\"{exam.Course.Essay}\",\"disabled\":false,\"smallNum\":3,\"bigNum\":3,\"problemType\":\"问答题\",\"studentAnswer\":\"mass attracts mass\"",
            await admin.Post(StudentsPage, ("action", "getPaperProblems"), ("paperID", paper), ("curUserID", exam.StudentID.ToString())));
        Assert.Contains("【考生答案】<br />mass attracts mass", await admin.Post(StudentsPage, ("action", "viewStudentSourcePaper"), ("paperID", paper), ("userID", exam.StudentID.ToString())));

        // Posted with the raw client so the binary body can be read.
        var export = await admin.PostAsync(StudentsPage, new FormUrlEncodedContent([new("action", "exportStudentScore"), new("paperID", paper)]));
        // The score export is checked by its first four bytes, not parsed.
        Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, (await export.Content.ReadAsByteArrayAsync())[..4]);
    }

    [Fact]
    public async Task TeacherMarksTheEssayByStudentAndByProblem()
    {
        var exam = await CommittedExam();
        var admin = await site.Admin();
        var (paper, student, essay) = (exam.PaperID.ToString(), exam.StudentID.ToString(), exam.Course.Essay.ToString());
        // Collects the committed answer sheets before any mark is changed.
        await Scores(admin, exam);
        // Marking the short answer 4 replaces its 10: 30 − 10 + 4 = 24. The reply ends with two
        // spaces and is compared exactly.
        Assert.Equal($"{{\"success\":true,\"studentName\":\"{exam.Student}\",\"oldScore\":30,\"newScore\":24}}  ", await admin.Post(MarkPage,
            ("action", "saveEditProblemMarkByStudent"), ("userID", student), ("paperID", paper), ("scores", $"[{{\"problemID\":{essay},\"getScore\":\"4\"}}]")));
        Assert.Contains("\"getScore\":24,\"arrangeID\"", await Scores(admin, exam));
        // Once a problem is marked, the student's mark state turns to √.
        Assert.Contains("\"markState\":\"√\"", await Scores(admin, exam));

        // A single mark of 6 for the same problem: 24 − 4 + 6 = 26.
        var marked = await admin.Post(MarkPage, ("action", "SaveProblemScore"), ("userID", student), ("paperID", paper), ("problemID", essay),
            ("score", "6"), ("comments", "good"));
        Assert.Contains("\"success\":true,\"getScore\":\"26\",\"isScored\":true", marked);
        // The reply records who gave which mark.
        Assert.Contains("厂商管理员[vendoradmin]给此小题打了6分。", marked);
        Assert.Contains("\"comments\":\"good\"", await admin.Post(StudentsPage, ("action", "LoadStudentPaper"), ("paperID", paper), ("userID", student)));
        // a negative score leaves the essay unmarked, counting nothing
        Assert.Contains("\"success\":true,\"getScore\":\"20\",\"isScored\":false", await admin.Post(MarkPage, ("action", "SaveProblemScore"),
            ("userID", student), ("paperID", paper), ("problemID", essay), ("score", "-1"), ("comments", "")));

        // Marking by problem sets 7 for this student. From the unmarked state left above, 20 + 7 =
        // 27.
        Assert.Equal("{success:true}", await admin.Post(MarkPage, ("action", "saveEditProblemMarkByProblem"), ("paperID", paper), ("problemID", essay),
            ("scores", $"[{{\"userID\":{student},\"getScore\":\"7\"}}]")));
        Assert.Contains("\"getScore\":27,\"arrangeID\"", await Scores(admin, exam));

        // adjusting the final score is refused while the setting EnabledAdjustScore is off (no page here turns it on)
        Assert.Equal("", await admin.Post(MarkPage, ("action", "adjustFinalScore"), ("paperID", paper), ("userID", student), ("adjustScore", "3"), ("adjustReason", "x")));
        // The refused adjustment leaves the score at 27.
        Assert.Contains("\"getScore\":27,\"arrangeID\"", await Scores(admin, exam));
    }

    [Fact]
    public async Task AutomaticMarkingRemarksTheObjectiveProblems()
    {
        var exam = await CommittedExam();
        var admin = await site.Admin();
        var (paper, student) = (exam.PaperID.ToString(), exam.StudentID.ToString());
        await Scores(admin, exam);
        // a teacher's slip takes the choice's marks away; the automatic marking gives them back
        await admin.Post(MarkPage, ("action", "saveEditProblemMarkByStudent"), ("userID", student), ("paperID", paper),
            ("scores", $"[{{\"problemID\":{exam.Course.Choice},\"getScore\":\"0\"}}]"));
        // The choice now counts 0, so the total drops to 20.
        Assert.Contains("\"getScore\":20,\"arrangeID\"", await Scores(admin, exam));

        // the other student commits without a sheet of answers: the marking still finishes
        Assert.Equal("{success:true}", await Soap(await TakeExam(site, exam.Waiting, exam.PaperID, exam.ArrangeID, exam.Course), "CommitExam", Login(exam.Waiting, "Pass1234")
            + $"<paperID>{paper}</paperID><arrangeID>{exam.ArrangeID}</arrangeID><commitType>1</commitType>", exam.Waiting, "Pass1234"));
        // Starts the automatic marking as a background run and polls its progress.
        const string AutoMark = "NatureTest/TestAdmin/MarkPapers/Url/AutoMarkObjectiveProblems.aspx";
        // The start request answers `start:true`, and the work goes on after the reply.
        Assert.Equal("{success:true,start:true}", await admin.Post(AutoMark, ("startThread", "true"), ("paperID", paper)));
        // Polls every 200 ms, at most 50 times (about ten seconds), until the progress reply
        // carries a message.
        var progress = "";
        for (var i = 0; i < 50 && !progress.Contains("msg:"); i++)
        {
            await Task.Delay(200);
            progress = await admin.Post(AutoMark, ("action", "GetProgress"));
        }
        // The run must report that the objective problems are marked.
        Assert.Contains("试卷中的客观题批改完成", progress);
        // The choice gets its 10 back, so the total is 30 again.
        Assert.Contains("\"getScore\":30,\"arrangeID\"", await Scores(admin, exam));
    }

    [Fact]
    public async Task MarkingClientListsStudentsAndProblemsAndSavesAMark()
    {
        var exam = await CommittedExam();
        var client = site.NewClient();
        await Scores(await site.Admin(), exam);
        // Marking-service calls use the tempuri namespace and so go out without the credentials
        // header.
        Task<string> Mark(string method, string body) => Soap(client, method, body, url: "MarkPaperService.asmx", ns: "http://tempuri.org/");
        var paper = $"<paperID>{exam.PaperID}</paperID>";
        Assert.Equal(exam.StudentID.ToString(), await Mark("getUserID", $"<userName>{exam.Student}</userName>"));
        // The total shown is 100, the paper's design weight, not the 30 of its marks. One student
        // is counted although the exam enrolls two.
        Assert.Equal($"{exam.Name}(总分：100 及格分：10 总人数：1 批次数：1)", await Mark("getMarkPaperInfo", paper));
        // Element names in the marking service's XML are Chinese and are matched literally.
        Assert.Contains($"<考生ID>{exam.StudentID}</考生ID><登录名>{exam.Student}</登录名>", await Mark("GetMarkStudents", paper + "<studentName></studentName>"));
        var problems = await Mark("getMarkProblems", paper + $"<curUserID>{exam.StudentID}</curUserID>");
        Assert.Contains($"<题目ID>{exam.Course.Essay}</题目ID><题型>问答题</题型>", problems);

        // Marks the short answer 5: 30 − 10 + 5 = 25. The student's mark state then becomes 1.
        await Mark("SaveSingleProblemMarkScore", $"<pValue>5</pValue><pUserID>{exam.StudentID}</pUserID><pPaperID>{exam.PaperID}</pPaperID><pProblemID>{exam.Course.Essay}</pProblemID>");
        Assert.Contains("<成绩>25</成绩><批改状态>1</批改状态>", await Mark("GetMarkStudents", paper + "<studentName></studentName>"));
    }

    [Fact]
    public async Task OfflineScoreSheetHoldsEachStudentsAnswers()
    {
        var exam = await CommittedExam();
        var admin = await site.Admin();
        await Scores(admin, exam);
        // The offline score sheet is asked for by paper id in `pid`.
        var answer = await admin.PostAsync("ScoreExport.ashx", new FormUrlEncodedContent([new("pid", exam.PaperID.ToString())]));
        // A real sheet comes as an attachment named offLineScore.xls.
        Assert.Contains("offLineScore.xls", answer.Content.Headers.ContentDisposition.ToString());
        var sheet = await answer.Content.ReadAsStringAsync();
        // The body is spreadsheet XML text, so it can be matched as a string.
        Assert.Contains("<ss:Worksheet ss:Name=\"离线成绩\">", sheet);
        // Each student row holds the user name, then the true name.
        Assert.Contains($"<ss:Data ss:Type=\"String\">{exam.Student}</ss:Data></ss:Cell><ss:Cell ss:StyleID=\"headercell\"><ss:Data ss:Type=\"String\">{exam.Student}T</ss:Data>", sheet);
        Assert.Contains("<ss:Data ss:Type=\"String\">mass attracts mass</ss:Data>", sheet);
        // nobody signed in, or a student, gets no sheet
        var student = site.NewClient();
        // The student is signed in, only to check that a student gets no sheet.
        await student.CheckLogin(("type", "student"), ("userName", exam.Student), ("passWord", "Pass1234"));
        foreach (var other in new[] { site.NewClient(), student })
            Assert.Null((await other.PostAsync("ScoreExport.ashx", new FormUrlEncodedContent([new("pid", exam.PaperID.ToString())]))).Content.Headers.ContentDisposition);
    }

    [Fact]
    public async Task PaperAnalysisCountsAndTabulatesTheAnswers()
    {
        var exam = await CommittedExam();
        var admin = await site.Admin();
        await Scores(admin, exam);
        const string Page = "PaperAnalyse/Data/AnswerSheet.aspx";
        var paper = exam.PaperID.ToString();
        // Counts the committed answer sheets, first by paper and then by arrangement.
        Assert.Contains("\"answerCount\":1", await admin.Post(Page, ("action", "getAnswerCountByPaperID"), ("paperID", paper)));
        Assert.Contains("\"answerCount\":1", await admin.Post(Page, ("action", "getAnswerCountByTestArrangeIDs"), ("testArrangeIDs", exam.ArrangeID.ToString())));
        Assert.Contains($"\"paperName\":\"{exam.Name}\",\"totalNum\":3", await admin.Post(Page, ("action", "getPaperInfoByPaperID"), ("paperID", paper)));
        // The choice is problem number 1 of the paper's three.
        Assert.Contains($"\"problemNum_1\":\"{exam.Course.Choice}\"", await admin.Post(Page, ("action", "getProblemNum"), ("paperID", paper), ("totalNum", "3")));

        // Prepares the answer table for this paper and arrangement.
        await admin.Post(Page, ("action", "getAnswerListFromPaper"), ("paperID", paper), ("testArrangeIDs", exam.ArrangeID.ToString()));
        // This call carries no paper id, so it reads the table prepared by the previous call. The
        // two must run in this order on the same client.
        var table = await admin.Post(Page, ("action", "getAnswerListFromHandle"));
        Assert.Contains($"\"userID\":\"{exam.Student}\",\"userName\":\"{exam.Student}T\",\"getScore\":\"30\"", table);
    }

    [Fact]
    public async Task TeacherEntersAnOfflineExamsScoresByHand()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var name = NewName();
        // The paper is made but never sat, so every score comes from the hand-entered grid.
        var paper = (await NewPaper(admin, course, name)).ToString();
        var student = NewName();
        await NewUser(admin, student);
        const string Page = "PaperAnalyse/Data/AnswerSheet.aspx";
        // the grid: problem ids, chapters, types, keys (the choice's key B) and full marks; a student's cells hold the choice's
        // answer and the other problems' scores
        var grid = await admin.Post(Page, ("action", "getHandWritingList"), ("paperID", paper), ("totalNum", "3"));
        // The first grid row holds the correct answers, with the choice's key B.
        Assert.Contains("\"guidWord\":\"正确答案\",\"userID\":\"\",\"userName\":\"\",\"problemNum_1\":\"B\"", grid);
        // Keeps the rows the server sent, so the saved store repeats them ahead of the student's
        // row.
        var rows = Regex.Match(grid, "\"data\":\\[(.*)\\]", RegexOptions.Singleline).Groups[1].Value;
        // The student row gives the choice answer B, right and worth 10, a short-answer score of
        // 10 and a true/false score of 6, for 26 in all.
        var store = $"[{rows},{{\"guidWord\":\"1\",\"userID\":\"{student}\",\"userName\":\"{student}T\",\"problemNum_1\":\"B\",\"problemNum_2\":\"10\",\"problemNum_3\":\"6\"}}]";
        Assert.Equal("{success:true}", await admin.Post(Page, ("action", "saveHandWrtingStore"), ("store", store), ("isBlankForFull", "false"),
            ("undefinedChoice", "0"), ("PaperID", paper)));
        // The hand-entered row counts as one answer sheet.
        Assert.Contains("\"answerCount\":1", await admin.Post(Page, ("action", "getAnswerCountByPaperID"), ("paperID", paper)));
        // The table shows the entered total of 26.
        Assert.Contains($"\"userID\":\"{student}\",\"userName\":\"{student}T\",\"getScore\":\"26\"", await admin.Post(Page, ("action", "getAnswerListFromHandle")));
    }

    // ---------------------------------------------------------------- monitoring (TestMonitor/Data/TestStudent.aspx, MonitorHandler.ashx)

    const string MonitorPage = "TestMonitor/Data/TestStudent.aspx";

    [Fact]
    public async Task MonitorListsTheStudentsAndTheirExamLog()
    {
        var exam = await CommittedExam();
        var admin = await site.Admin();
        var arrange = exam.ArrangeID.ToString();
        // Both enrolled students are listed, the committed one with the score 30.
        var list = await admin.Post(MonitorPage, ("action", "getList"), ("arrangeID", arrange));
        Assert.Contains("\"success\":true,\"totalCount\":2,", list);
        Assert.Contains($"\"userName\":\"{exam.Student}\",\"trueName\":\"{exam.Student}T\",\"groupName\":\"\"", list);
        Assert.Contains("\"studentState\":\"已交卷\",\"isUseClient\":false,\"score\":30,", list);
        Assert.Contains($"\"userName\":\"{exam.Waiting}\"", list);
        // Filtering by the committed state text leaves out the student who has not committed.
        var committed = await admin.Post(MonitorPage, ("action", "getList"), ("arrangeID", arrange), ("studentState", "已交卷"));
        Assert.DoesNotContain(exam.Waiting, committed);

        // The committed student's log holds both the login and the commit.
        var log = await admin.Post(MonitorPage, ("action", "GetStudentExamLogList"), ("arrangeID", arrange), ("userID", exam.StudentID.ToString()));
        Assert.Contains("\"eventType\":\"StudentHandUp\",\"eventTypeName\":\"考生交卷\"", log);
        Assert.Contains("\"eventType\":\"StudentLogin\",\"eventTypeName\":\"考生登录\"", log);
        // No snapshot was taken, so the reply is the fixed failure text with an empty list.
        Assert.Equal("{\"success\":false,\"data\":[],\"msg\":'还没有快照照片！'}", await admin.Post(MonitorPage, ("action", "GetSnapshotList"),
            ("arrangeID", arrange), ("userID", exam.StudentID.ToString())));
        // The waiting student never entered, so there is no process list.
        Assert.Contains("\"errorInfo\":\"考生还未登录！\"", await admin.Post(MonitorPage, ("action", "getProcessList"), ("arrangeID", arrange), ("userName", exam.Waiting)));
    }

    [Fact]
    public async Task MonitorKeepsItsCommonMessages()
    {
        var admin = await site.Admin();
        var message = NewName();
        // The reply starts with a space and is compared exactly.
        Assert.Equal(" { \"success\":true }", await admin.Post(MonitorPage, ("action", "AddCommonMessage"), ("message", message)));
        Assert.Contains($"{{\"text\":\"{message}\"}}", await admin.Post(MonitorPage, ("action", "GetCommonMessages")));
        Assert.Equal(" { \"success\":true }", await admin.Post(MonitorPage, ("action", "DeleteCommonMessage"), ("message", message)));
        // After deletion the message no longer appears in the list.
        Assert.DoesNotContain(message, await admin.Post(MonitorPage, ("action", "GetCommonMessages")));
    }

    [Fact]
    public async Task OnlyTheExamsTeacherOrAnAdministratorUnlocksAStudentsFullScreen()
    {
        var exam = await CommittedExam();
        var client = site.NewClient();
        var arrange = exam.ArrangeID.ToString();
        // Every call names the waiting student and the arrangement, plus whichever credentials
        // follow.
        Task<string> Unlock(params (string, string)[] who) =>
            client.Post("MonitorHandler.ashx", [("action", "UnlockFullScreen"), ("studentUserID", exam.WaitingID.ToString()), ("arrangeID", arrange), .. who]);
        // A wrong password gives error code 1.
        Assert.Equal("{success:false,errCode:1,msg:\"用户名或密码错误\"}", await Unlock(("U", "vendoradmin"), ("P", "wrong")));
        // A valid student who is not the exam's teacher gives error code 4.
        Assert.Equal("{success:false,errCode:4,msg:\"非法用户\"}", await Unlock(("U", exam.Student), ("P", "Pass1234")));
        // Credentials can also come as Base64 of "name:password". The administrator is accepted
        // with code 0.
        Assert.Equal("{success:true, errCode:0,msg:\"合法用户\"}", await Unlock(("encryptUser", Convert.ToBase64String("vendoradmin:admin123"u8.ToArray()))));
        // The unlock is logged as an event of the waiting student.
        Assert.Contains("\"eventType\":\"UnlockFullScreen\"", await (await site.Admin()).Post(MonitorPage, ("action", "GetStudentExamLogList"),
            ("arrangeID", arrange), ("userID", exam.WaitingID.ToString())));

        // the exam client asks the same of a teacher's password before it lets a student out
        Assert.Equal("{\"isValid\":true}", await Soap(client, "ValidateAdminTeacherPwd", $"<arrangeID>{arrange}</arrangeID><pAdminUserName>vendoradmin</pAdminUserName><pAdminPwd>admin123</pAdminPwd>"));
        // A student's own credentials are refused as a teacher's.
        Assert.Equal("{\"isValid\":false}", await Soap(client, "ValidateAdminTeacherPwd", $"<arrangeID>{arrange}</arrangeID><pAdminUserName>{exam.Student}</pAdminUserName><pAdminPwd>Pass1234</pAdminPwd>"));
    }

    // ---------------------------------------------------------------- training (TrainingAdmin/trainingsettings.aspx, AttendanceData.aspx)

    const string TrainingPage = "TrainingAdmin/trainingsettings.aspx";
    const string AttendancePage = "TrainingAdmin/AttendanceData.aspx";

    /// <summary>
    /// Finds the id written just before the given name. `{"id":12,"name":"je…"}` gives 12. The name
    /// enters the pattern unescaped, which is safe here because names are hex. No match makes
    /// `int.Parse` throw.
    /// </summary>
    static int IdOf(string list, string name) => int.Parse(Regex.Match(list, "\"id\":(\\d+),\"name\":\"" + name + "\"").Groups[1].Value);

    [Fact]
    public async Task TrainingYearsAndClassesAreSavedListedAndDeleted()
    {
        var admin = await site.Admin();
        // A random six-digit category keeps this test's years apart from any others.
        var (category, year, instance) = (Random.Shared.Next(100000, 999999).ToString(), NewName(), NewName());
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SaveYear"), ("name", year), ("categoryid", category)));
        // The year's id is looked up by its unique name in the category's list.
        var yearID = IdOf(await admin.Post(TrainingPage, ("action", "GetYear"), ("category", category)), year);
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SaveInstance"), ("name", instance), ("yearid", yearID.ToString())));
        var instanceID = IdOf(await admin.Post(TrainingPage, ("action", "GetInstance"), ("year", yearID.ToString())), instance);

        Assert.Contains("\"msg\":\"删除成功！\"", await admin.Post(TrainingPage, ("action", "DeleteInstance"), ("instanceIDs", instanceID.ToString())));
        // With its one class deleted, the year's class list is empty. The reply has two trailing
        // spaces.
        Assert.Equal("{\"code\":0,\"data\":[]}  ", await admin.Post(TrainingPage, ("action", "GetInstance"), ("year", yearID.ToString())));
        Assert.Contains("\"msg\":\"删除成功！\"", await admin.Post(TrainingPage, ("action", "DeleteYear"), ("yearIDs", yearID.ToString())));
        Assert.DoesNotContain(year, await admin.Post(TrainingPage, ("action", "GetYear"), ("category", category)));
    }

    [Fact]
    public async Task TrainingAdministratorsOfAYearAreAddedListedAndRemoved()
    {
        var admin = await site.Admin();
        var (category, year, teacher) = (Random.Shared.Next(100000, 999999).ToString(), NewName(), NewName());
        await admin.Post(TrainingPage, ("action", "SaveYear"), ("name", year), ("categoryid", category));
        var yearID = IdOf(await admin.Post(TrainingPage, ("action", "GetYear"), ("category", category)), year).ToString();
        var teacherID = (await NewUser(admin, teacher)).ToString();
        // The administrator is offered as a candidate administrator of the year.
        Assert.Contains("\"name\":\"vendoradmin\"", await admin.Post(TrainingPage, ("action", "GetAddAdminUsers"), ("branchid", yearID), ("category", "year")));

        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "AddAdminUser"), ("objectid", yearID), ("category", "year"), ("userids", teacherID)));
        Assert.Contains($"\"count\":1,\"data\":[{{\"id\":{teacherID},\"name\":\"{teacher}\",\"chinesename\":\"{teacher}T\"}}",
            await admin.Post(TrainingPage, ("action", "GetAdminUsers"), ("objectid", yearID), ("category", "year")));
        // The year list shows its administrators' true names, each followed by a comma.
        Assert.Contains($"\"name\":\"{year}\",\"admin\":\"{teacher}T,\"", await admin.Post(TrainingPage, ("action", "GetYear"), ("category", category)));
        await admin.Post(TrainingPage, ("action", "SaveInstance"), ("name", teacher), ("yearid", yearID));
        var browser = site.NewClient();
        // Signed in as the new year administrator, that user sees the class of the year in a class
        // list asked for without a year.
        await browser.CheckLogin(("type", "practice"), ("userName", teacher), ("passWord", "Pass1234"));
        Assert.Contains($"\"name\":\"{teacher}\"", await browser.Post(TrainingPage, ("action", "GetInstance")));
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "DelAdminUser"), ("objectid", yearID), ("category", "year"), ("userids", teacherID)));
        // Removing the administrator leaves the count at 0.
        Assert.Contains("\"count\":0,", await admin.Post(TrainingPage, ("action", "GetAdminUsers"), ("objectid", yearID), ("category", "year")));
    }

    [Fact]
    public async Task AttendancePlacesAreSavedListedAndDeleted()
    {
        var admin = await site.Admin();
        var (place, renamed) = (NewName(), NewName());
        // Place id 0 makes a new place. A real id updates that place.
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SavePlace"), ("placeid", "0"), ("name", place), ("longitude", "120.5"), ("latitude", "30.25")));
        var placeID = IdOf(await admin.Post(TrainingPage, ("action", "GetPlace")), place);
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SavePlace"), ("placeid", placeID.ToString()), ("name", renamed), ("longitude", "121"), ("latitude", "31")));
        // The position reads latitude first: latitude 31 and longitude 121 give "31,121".
        Assert.Contains($"{{\"id\":{placeID},\"name\":\"{renamed}\",\"admin\":\"\",\"position\":\"31,121\"", await admin.Post(TrainingPage, ("action", "GetPlace")));
        Assert.Contains("\"msg\":\"删除成功！\"", await admin.Post(TrainingPage, ("action", "DeletePlace"), ("placeids", placeID.ToString())));
        Assert.DoesNotContain(renamed, await admin.Post(TrainingPage, ("action", "GetPlace")));
    }

    [Fact]
    public async Task PunchesAreAddedAndCountedPerDayAndMonth()
    {
        var admin = await site.Admin();
        var student = NewName();
        var userID = (await NewUser(admin, student)).ToString();
        // The current daily target is read so the finally block can put it back.
        var hours = Regex.Match(await admin.Post(TrainingPage, ("action", "GetYear")), "\"attendance_hour\":([\\d.]+)").Groups[1].Value;
        Assert.Equal("{success:true}", await admin.Post(TrainingPage, ("action", "SaveAttendanceHour"), ("hour", "7.5")));
        try
        {
            Assert.Contains("\"attendance_hour\":7.5", await admin.Post(TrainingPage, ("action", "GetYear")));
            // A morning and an evening punch on one far-future day, 08:00 and 17:30.
            foreach (var (type, time) in new[] { ("am", "08:00:00"), ("pm", "17:30:00") })
            {
                Assert.Equal("{\"success\":true,\"msg\":\"添加成功！\"}  ", await admin.Post(AttendancePage, ("action", "InsertAttendanceRecords"), ("userids", userID),
                    ("date1", "2031-03-04"), ("date2", "2031-03-04"), ("type", type), ("time", time)));
            }
            var records = await admin.Post(AttendancePage, ("action", "GetAttendanceList"), ("page", "1"), ("limit", "10"), ("startdate", "2031-03-01"),
                ("enddate", "2031-03-31"), ("name", student));
            // Both punches are listed for the month.
            Assert.Contains("\"count\":2,", records);
            // The name reads as the true name followed by the user name in brackets.
            Assert.Contains($"{{\"created\":\"2031-03-04 17:30:00\",\"name\":\"{student}T（{student}）\"", records);
            Assert.Contains("\"description\":\"上班打卡成功！\"", records);

            var day = await admin.Post(AttendancePage, ("action", "GetAttendanceToday"), ("date", "2031-03-04"), ("page", "1"), ("limit", "10"), ("name", student));
            Assert.Contains($"\"userid\":{userID},", day);
            // The day's punches span 9.5 hours, at least the 7.5-hour target, so the day is shown
            // as met.
            Assert.Contains("\"duty_hour\":7.5,\"status\":\"<span style='color:#1e9fff;'>已达标</span>\",\"begintime\":\"2031-03-04 08:00\",\"endtime\":\"2031-03-04 17:30\"", day);
            var month = await admin.Post(AttendancePage, ("action", "GetAttendanceStat"), ("month", "2031-03"), ("calc", "true"), ("page", "1"), ("limit", "10"), ("name", student));
            Assert.Contains($"\"userid\":{userID},", month);
            // Day 4 counts 7.5 hours, the target, not the 9.5 spanned. The days before and after
            // are empty.
            Assert.Contains("\"day3\":\"\",\"day4\":7.5,\"day5\":\"\"", month);
            Assert.Contains("\"finish_days\":1,\"total\":7.5", month);

            // the month's statistics and the punch list export as workbooks
            foreach (var export in new[] { ("ExportAttendanceStat", "2031-03"), ("ExportAttendanceRecord", "") })
            {
                var file = await (await admin.PostAsync(AttendancePage, new FormUrlEncodedContent([new("action", export.Item1), new("month", export.Item2)]))).Content.ReadAsByteArrayAsync();
                // Both exports start with "PK", the zip signature used by xlsx workbooks.
                Assert.Equal("PK"u8.ToArray(), file[..2]);
            }
        }
        finally { await admin.Post(TrainingPage, ("action", "SaveAttendanceHour"), ("hour", hours)); }
    }

    // ---------------------------------------------------------------- practice and course selection

    const string PracticePage = "NatureTest/PracticeAdmin/Url/PracticeSettingSave.aspx";

    [Fact]
    public async Task StudentAppliesForCoursesAndTheAdministratorDecides()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var student = NewName();
        var studentID = (await NewUser(admin, student)).ToString();
        var browser = site.NewClient();
        // The student signs in on the web so course lists are read as that student.
        Assert.Contains("\"success\":true", await browser.CheckLogin(("type", "student"),
            ("userName", student), ("passWord", "Pass1234")));
        // Before applying, the course is not among the student's courses.
        Assert.DoesNotContain(course.Name, await browser.Post("CommonCmp/Data/Course.aspx", ("action", "GetStudentCourse")));
        Assert.Equal("{success:true}", await browser.Post("OnlinePractice/SelCourseAdmin/Url/SelCourseSave.aspx", ("action", "saveSelCourse"),
            ("selCourseIDs", course.ID.ToString())));
        // An applied course already shows up in the list before any decision.
        Assert.Contains(course.Name, await browser.Post("CommonCmp/Data/Course.aspx", ("action", "GetStudentCourse")));
        // Approving keeps the course in the list.
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "selCoursePassSave"), ("courseID", course.ID.ToString()), ("userIDs", studentID)));
        Assert.Contains(course.Name, await browser.Post("CommonCmp/Data/Course.aspx", ("action", "GetStudentCourse")));
        // Denying removes it.
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "selCourseDenySave"), ("courseID", course.ID.ToString()), ("userIDs", studentID)));
        Assert.DoesNotContain(course.Name, await browser.Post("CommonCmp/Data/Course.aspx", ("action", "GetStudentCourse")));

        // a list with a hole in it is refused with the page's own message
        var refused = await browser.PostAsync("OnlinePractice/SelCourseAdmin/Url/SelCourseSave.aspx",
            new FormUrlEncodedContent([new("action", "saveSelCourse"), new("selCourseIDs", course.ID + ",,1")]));
        // The page reports the failure in an `Error` response header as well as in its body.
        Assert.Equal("exception", refused.Headers.GetValues("Error").Single());
        Assert.StartsWith("错误信息：", await refused.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CourseSelfTestIsSetUpFromAPaperAndUpdated()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var name = NewName();
        var paper = await NewPaper(admin, course, name);
        // Setting a course's self-test from a paper makes a new paper for it.
        var saved = await admin.Post(PracticePage, ("action", "saveExamSetting"), ("courseID", course.ID.ToString()), ("selPaperID", paper.ToString()), ("paperName", name));
        var selfTest = Id(saved, "paperID");
        // The self-test paper is a separate paper, not the selected one.
        Assert.NotEqual(paper, selfTest);
        // The new paper is not a single paper.
        Assert.Equal("{success:true,single:false}", await admin.Post(StudentsPage, ("action", "checkSinglePaper"), ("paperID", selfTest.ToString())));
        var client = site.NewClient();
        Assert.Equal($"{name}(总分：100 及格分：10 总人数：0 批次数：1)", await Soap(client, "getMarkPaperInfo", $"<paperID>{selfTest}</paperID>",
            url: "MarkPaperService.asmx", ns: "http://tempuri.org/"));
        // Saving again with its id updates the same self-test and answers with that id.
        Assert.Equal($"{{success:true,paperID:{selfTest}}}", await admin.Post(PracticePage, ("action", "saveExamSetting"), ("courseID", course.ID.ToString()),
            ("paperID", selfTest.ToString()), ("selPaperID", paper.ToString()), ("paperName", name)));
        Assert.Equal($"{name}(总分：100 及格分：10 总人数：0 批次数：1)", await Soap(client, "getMarkPaperInfo", $"<paperID>{selfTest}</paperID>",
            url: "MarkPaperService.asmx", ns: "http://tempuri.org/"));
        // cancelled: the course's setting loses its paper; the log reads the IDs whole
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "cancleExamSetting"), ("courseIDs", course.ID.ToString())));
        // Cancelling leaves the course's setting with no paper, read as NULL.
        Assert.Equal("NULL", Site.Sql($"select ifnull(paperID,'NULL') from BranchCourseSettings where CourseID={course.ID}"));
        // The newest cancel log entry holds the course id both as `courseID` and as `paperID`,
        // with `branchGroupID` 0.
        Assert.Equal($"{{courseID:{course.ID},branchGroupID:0,paperID:{course.ID}}}",
            Site.Sql("select Parameters from UserLog where Action='CancelExamSetting' order by LogID desc limit 1"));
    }

    [Fact]
    public async Task CoursePracticeIsOpenedToAGroupAndSetUp()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        // A new top-level group for the student.
        var group = Id(await admin.Post("UserGroupSave.ashx", ("action", "basicInfoSave"), ("groupName", NewName()), ("groupDesc", ""), ("parentID", "root")), "groupID").ToString();
        var student = NewName();
        await admin.Post("UserSave.ashx", ("action", "userBasicInfoSave"), ("userName", student), ("trueName", student), ("pwd", "Pass1234"),
            ("confirmPwd", "Pass1234"), ("userCode", student), ("groupIDs", group));
        var browser = site.NewClient();
        await browser.CheckLogin(("type", "student"), ("userName", student), ("passWord", "Pass1234"));
        var id = course.ID.ToString();

        // Opening the course to the group makes it one of the student's courses.
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "addGroup"), ("groupIDs", group), ("courseID", id)));
        Assert.Contains(course.Name, await browser.Post("CommonCmp/Data/Course.aspx", ("action", "GetStudentCourse")));
        // Limits practice to the chapter and to given values of features 1 and 3.
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "practiceRangeSave"), ("courseID", id), ("contentIDs", course.ContentID.ToString()),
            ("enumFeature", "[{\"featureID\":1,\"partitionIDs\":\"1,3\"}]"), ("digitalFeature", "[{\"featureID\":3,\"values\":\"0,1\"}]")));
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "answerSettingSave"), ("courseIDs", id), ("isShowAnswer", "1")));
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "selCourseSettingSave"), ("courseID", id), ("_courseIDs", id), ("ConsumptionType", "0")));
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "canclePracticeRange"), ("courseIDs", id)));
        // Removing the group takes the course away from the student again.
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "delGroup"), ("groupIDs", group), ("courseID", id)));
        Assert.DoesNotContain(course.Name, await browser.Post("CommonCmp/Data/Course.aspx", ("action", "GetStudentCourse")));
    }

    [Fact]
    public async Task StudyTemplateBecomesARandomSelfTestForTheCourse()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var (name, template) = (NewName(), NewName());
        var paper = await NewPaper(admin, course, name);
        // Makes a study template from the paper, with 30 points, 45 minutes and three repeats.
        Assert.Equal("{success:true}", await admin.Post(PracticePage, ("action", "StudyTemplateSave"), ("paperID", paper.ToString()), ("editPaperID", "0"),
            ("paperName", template), ("passingScore", "10"), ("totalScore", "30"), ("sumWeight", "30"), ("timeAllocated", "45"), ("courseID", course.ID.ToString()),
            ("repeatCount", "3")));
        var client = site.NewClient();
        var list = await Soap(client, "getMarkPaperList", $"<paperName>{template}</paperName><markStatu></markStatu><teachID>1</teachID>",
            url: "MarkPaperService.asmx", ns: "http://tempuri.org/");
        // The template's own self-test paper is found through the marking service's list by the
        // template name.
        var selfTest = Regex.Match(list, "<PaperID>(\\d+)</PaperID>").Groups[1].Value;
        Assert.Contains($"<Name>{template}</Name>", list);
        Assert.Equal("{success:true,single:false}", await admin.Post(StudentsPage, ("action", "checkSinglePaper"), ("paperID", selfTest)));
        var info = await Soap(client, "getMarkPaperInfo", $"<paperID>{selfTest}</paperID>", url: "MarkPaperService.asmx", ns: "http://tempuri.org/");
        // The self-test keeps the template's total of 30.
        Assert.StartsWith($"{template}(总分：30 ", info);
        Assert.EndsWith(" 批次数：1)", info);
        // The repeat count of 3 is written into the self-test's test settings.
        Assert.Contains("<RepeatCount>3</RepeatCount>", Site.Sql($"select settings from testsetting where paperid={selfTest}"));
    }

    // ---------------------------------------------------------------- questionnaires (QuestionnaireAdmin/Url/QuestionnaireStatistics.aspx)

    [Fact]
    public async Task QuestionnaireIsMadeFromAPaperRenamedAndDeleted()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var name = NewName();
        var paper = (await NewPaper(admin, course, name)).ToString();
        // The page saves, renames, scores and deletes questionnaires.
        const string Page = "QuestionnaireAdmin/Url/QuestionnaireStatistics.aspx";
        (string, string)[] Form(string arrangeName) => [("action", "saveQuestionnaire"), ("selPaperID", paper), ("arrangeName", arrangeName),
            ("QuestionnaireBeginTime", "2030-01-01 08:00"), ("QuestionnaireEndTime", "2030-01-08 08:00"), ("limitTimeType", "0"), ("timeAllocated", "30"),
            ("answerPublishType", "1"), ("scorePublishType", "1"), ("paperShowType", "0")];
        // A questionnaire is a new paper made from the selected one, with its own arrangement
        // named here.
        var questionnaire = Id(await admin.Post(Page, Form(name + "A")), "paperID").ToString();
        Assert.Equal("{success:true,single:false}", await admin.Post(StudentsPage, ("action", "checkSinglePaper"), ("paperID", questionnaire)));
        // a student answering it now (SQL: opened an hour ago, the student enrolled) sees its arrangement's name
        var student = NewName();
        var studentID = await NewUser(admin, student);
        // Moves the questionnaire's start an hour into the past so it is open now, then returns
        // its arrangement id.
        var arrange = Site.Sql($"update testarrange set TestBeginTime=now()-interval 1 hour where PaperID={questionnaire}; select TestArrangeID from testarrange where PaperID={questionnaire}");
        Site.Sql($"insert into teststudent(TestArrangeID,StudentUserID,PaperID,TotalProblems,ServerName) values({arrange},{studentID},{questionnaire},3,'localhost')");
        var browser = site.NewClient();
        Assert.Contains("\"success\":true", await browser.CheckLogin(("type", "student"), ("userName", student), ("passWord", "Pass1234")));
        // The exam page takes the user, paper and arrangement as Base64 of a JSON object with an
        // empty device id.
        var uuid = ("exam_uuid", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{{\"userid\":{studentID},\"paperid\":{questionnaire},\"arrangeid\":{arrange},\"deviceid\":\"\"}}")));
        // Loading the paper fixes the session's exam, which the next call reads.
        Assert.Contains("\"success\":true", await browser.Post("Exam/ajax/Paper.aspx", ("action", "load"), uuid));
        Assert.Contains($"\"arrangeName\":\"{name}A\"", await browser.Post("Exam/ajax/Paper.aspx", ("action", "LoadExamInfo")));
        // Saving again with the questionnaire's id renames its arrangement in place.
        Assert.Equal($"{{success:true,paperID:{questionnaire}}}", await admin.Post(Page, [.. Form(name + "B"), ("paperID", questionnaire)]));
        // ... and the new one once it is renamed
        Assert.Contains($"\"arrangeName\":\"{name}B\"", await browser.Post("Exam/ajax/Paper.aspx", ("action", "LoadExamInfo")));
        Assert.Equal("{success:true}", await admin.Post(Page, ("action", "QuestionnairePointSettings"), ("qPaperIDs", questionnaire), ("QuestionnairePoint", "3")));
        // Deleting it leaves a single paper again, as the last check shows.
        Assert.Equal("{success:true}", await admin.Post(Page, ("action", "delWork"), ("ids", questionnaire)));
        Assert.Equal("{success:true,single:true}", await admin.Post(StudentsPage, ("action", "checkSinglePaper"), ("paperID", questionnaire)));
    }

    // ---------------------------------------------------------------- customers' plug-ins

    [Fact]
    public async Task AnswerSheetTemplatesAndPaperOptionsForTheCustomersSystem()
    {
        var admin = await site.Admin();
        var course = await NewCourse(admin);
        var name = NewName();
        var paper = await NewPaper(admin, course, name);
        // The enrolled user is named after the paper, so its user code matches the customer
        // student code inserted below.
        NewExam(paper, name, await NewUser(admin, name));
        // The customer's semesters (the newer one begins tomorrow, after the paper) and students, which its sync copies from
        // its own database, and the template list, a setting that no page writes.
        var semester = int.Parse(Site.Sql("select ifnull(max(SEMESTER_ID),0)+1 from bralelor_nq_semester"));
        // Semester a began yesterday and b begins tomorrow. The student row gives the group and
        // class names, and the template list is written straight into the settings table.
        Site.Sql($"insert into bralelor_nq_semester values({semester},'{name}a',now()-interval 1 day),({semester + 1},'{name}b',now()+interval 1 day);"
            + $"insert into bralelor_nq_students(STD_CODE,DEP_NAME,ADMIN_NAME) values('{name}','{name}d','{name}c');"
            + $"delete from systemconfig where ItemName='BRALELOR_AnswerSheetTemplateList'; insert into systemconfig(ItemName,Value) values('BRALELOR_AnswerSheetTemplateList','[{{\"id\":\"{name}\"}}]')");
        // Saving the (unset) server address is the program's way to drop its cached settings.
        Assert.Contains(">true<", await admin.Post("ServerConfigService.asmx/GetServerConnection", ("serveraddr", "")));
        const string Page = "admin/handler/bralelor.aspx";
        // Spaces are removed from the reply before the exact comparison.
        Assert.Equal($"{{\"success\":true,\"data\":[{{\"id\":\"{name}\"}}],\"total\":1}}", (await admin.Post(Page, ("action", "GetAnswersheetTemplateList"))).Replace(" ", ""));
        var options = await admin.Post(Page, ("action", "LoadOptionsByPaperID"), ("paperid", paper.ToString()));
        // The current semester, the one already begun, is the paper's.
        Assert.StartsWith($"{{\"bralelor_semester\":\"{name}a\",", options);
        // The later semester is still offered among the choices.
        Assert.Contains($"{{\"id\":\"{semester + 1}\",\"code\":\"{name}b\"}}", options);
        Assert.Contains($"\"bralelor_groupname\":\"{name}d\",\"bralelor_classname\":\"{name}c\"", options);
        // The course code shown is the course's name.
        Assert.Contains($"\"bralelor_coursecode\":\"{course.Name}\"", options);
    }
}
