using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Nature.Tests;

/// <summary>
/// Starts the program with the README's start command before the tests and stops it after them,
/// unless it is running already.
/// </summary>
public sealed class Site : IDisposable
{
    public static readonly string Root = FindRoot();
    public string Url { get; } = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("PORT") ?? "8080") + "/";
    readonly bool started;

    public Site()
    {
        if (Running()) return;
        Run("start.sh");
        started = true;
    }

    public void Dispose()
    {
        if (started) Run("stop.sh");
    }

    bool Running()
    {
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            client.GetAsync(Url).GetAwaiter().GetResult();
            return true;
        }
        catch (Exception) { return false; }
    }

    /// <summary>A client with a session of its own (its cookies), as one browser.</summary>
    public HttpClient NewClient() =>
        new(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false })
        { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(5) };

    /// <summary>A client signed in as the README's administrator.</summary>
    public async Task<HttpClient> Admin()
    {
        var client = NewClient();
        var answer = await client.CheckLogin(("type", "admin"),
            ("userName", "vendoradmin"), ("passWord", "admin123"));
        Assert.Contains("\"success\":true", answer);
        return client;
    }

    /// <summary>
    /// Runs SQL on the stand-in's MariaDB and returns what it prints: for the rows that no page of
    /// the program makes (exam arrangements and their students, customers' data, settings that no
    /// page writes; the README lists them), in the database that web.config's connection string names.
    /// </summary>
    public static string Sql(string sql)
    {
        var run = Environment.GetEnvironmentVariable("RUN_DIR") ?? Path.Combine(Root, "run");
        var database = Regex.Match(File.ReadAllText(Path.Combine(Root, "web", "web.config")), @"database=(\w+)").Groups[1].Value;
        var psi = new ProcessStartInfo("mariadb", ["--no-defaults", "-N", "-S", Path.Combine(run, "mariadb.sock"), database, "-e", sql])
        { RedirectStandardOutput = true, RedirectStandardError = true };
        using var p = Process.Start(psi)!;
        var output = p.StandardOutput.ReadToEnd();
        var error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, error);
        return output.Trim();
    }

    static void Run(string script)
    {
        using var p = Process.Start(new ProcessStartInfo("bash", Path.Combine(Root, script)) { WorkingDirectory = Root })!;
        p.WaitForExit();
        if (p.ExitCode != 0) throw new InvalidOperationException(script + " exited with " + p.ExitCode);
    }

    static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

public static class Http
{
    /// <summary>A new course of subject 1 through CourseSave.aspx, and the first chapter that it is made with.</summary>
    public static async Task<(int Course, int Chapter)> NewCourse(this HttpClient admin, string name)
    {
        var course = int.Parse(Regex.Match(await admin.Post("UI/SubjectCourseAdmin/Url/CourseSave.aspx", ("courseName", name), ("courseCode", name),
            ("courseDesc", ""), ("keySubjectID", "1"), ("sensitiveSubIDs", "1")), "courseID\"?:\"?(\\d+)").Groups[1].Value);
        var chapter = int.Parse(Regex.Match(await admin.Post("CommonCmp/Data/Content.aspx", ("action", "getContentByCourseID"),
            ("courseID", course.ToString())), "content-(\\d+)").Groups[1].Value);
        return (course, chapter);
    }

    /// <summary>
    /// Signs in as the login page does: the login settings are asked for with a device ID, which the
    /// session then holds as the check code that CheckLogin's fields carry back.
    /// </summary>
    public static async Task<string> CheckLogin(this HttpClient client, params (string, string)[] fields)
    {
        var device = Guid.NewGuid().ToString("N");
        await client.Post("CommonCmp/Data/setting.aspx", ("action", "GetLoginSettings"), ("deviceid", device));
        return await client.Post("CommonCmp/Data/User.aspx", [("action", "CheckLogin"), ("deviceid", device), ("code", device), .. fields]);
    }

    /// <summary>Posts form fields (an action and its fields) and returns the answer's text.</summary>
    public static async Task<string> Post(this HttpClient client, string url, params (string, string)[] fields)
    {
        var answer = await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));
        return await answer.Content.ReadAsStringAsync();
    }
}
