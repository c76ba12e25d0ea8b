/*
 * Handles the paper-management requests of an exam system in one ASP.NET handler. ProcessRequest
 * reads "action" and each branch calls a private method; the method reads form or query values,
 * calls the business managers and writes JSON or a file download. Three actions run before the
 * login check: the share-link lookup, the shared-paper download and a code round-trip check. Every
 * other action runs only for a logged-in user. Some flows pass data through the session:
 * LoadPaperProblems fills the tables ModifyPartition edits, SavePaperAttributes stores what
 * LoadPaperAttributes reads back, and LoadSharePaperViewUrl sets the flag ExportSharedPaper needs.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Aspose.Words.Replacing;
using System.Xml;
using Aspose.Cells;
using Aspose.Words;

using Nature.Model;
using Nature.Model.Test;
using Nature.DAL;
using Nature.BLL;
using Nature.Token;
using Nature.Plugin;
using System.Text.RegularExpressions;
using Nature.Common.Export;
using Nature.DAL.Util;
using Nature.Common;
using Nature.Common.Json;

/// <summary>
/// Implements IRequiresSessionState so that context.Session is filled for every action. IsReusable
/// returns false, so ASP.NET does not hand one instance to a second request, and the per-request
/// fields below stay bound to a single request.
/// </summary>
public class PapersHandler : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// References copied from the current HttpContext at the start of ProcessRequest. The private
    /// methods read request values, session values and the response through these fields, so they
    /// must be assigned before any branch runs.
    /// </summary>
    private HttpSessionState Session = null;
    private HttpApplicationState Application = null;
    private HttpRequest Request = null;
    private HttpResponse Response = null;
    private HttpServerUtility Server = null;

    /// <summary>
    /// Dispatches on "action", which Request[] looks up in the query string, form, cookies and
    /// server variables in that order. The first if-chain has no login check. The second chain runs
    /// only when LoginChecker reports a logged-in session; otherwise the action is logged as an
    /// illegal request and no response is written. An exception from any branch is logged with its
    /// stack trace and answered with a JSON object that carries code 0 and the exception message.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        this.Session = context.Session;
        this.Application = context.Application;
        this.Request = context.Request;
        this.Response = context.Response;
        this.Server = context.Server;

        try
        {
            string action = Request["action"];

            //处理分享试卷导出下载的请求
            if ("LoadPaperUrl".Equals(action))
            {
                // Public share link: decodes the code, checks the share password and returns the
                // PDF path and paper details.
                LoadSharePaperViewUrl();
            }
            else if ("ExportPaperFromShare".Equals(action))
            {
                // Public download of the shared paper as DOCX; it works only after
                // LoadSharePaperViewUrl has accepted the code in the same session.
                ExportSharedPaper();
            }
            else if ("test".Equals(action))
            {
                // Round-trips ten random codes shaped like share codes ("n.m", with n below 300
                // and m below 30000) through GetEncryptCode and GetDecryptCode. For each one it
                // writes the code, the encoded text and whether decoding gave the input back, then
                // writes the total seconds taken.
                DateTime beginTime = DateTime.Now;

                Random r = new System.Random();
                Random r2 = new System.Random();


                for (int i = 0; i < 10; i++)
                {
                    try
                    {
                        String code = r.Next(300) + "." + r2.Next(30000);
                        String encryptcode = GetEncryptCode(code);
                        string decryptcode = GetDecryptCode(encryptcode);
                        Response.Write("code:" + code + ",encryptcode:" + encryptcode + ",success:" + (decryptcode.Equals(code)));
                    }
                    catch (System.Exception ex)
                    {
                        Response.Write(ex.Message + ex.StackTrace);
                    }

                }
                DateTime endTime = DateTime.Now;
                Response.Write((endTime - beginTime).TotalSeconds);
            }

            // This check also runs after one of the public actions above has answered. For a
            // visitor without a login it writes nothing more and only logs the action as illegal.
            if (LoginChecker.GetInstance().CheckLoginState())
            {

                if ("LoadPaperAttributes".Equals(action))
                {
                    LoadPaperAttributes();
                }
                else if ("SavePaperAttributes".Equals(action))
                {
                    SavePaperAttributes();
                }
                else if ("LoadPaperProblems".Equals(action))
                {
                    LoadPaperProblems();
                }
                else if ("GetPaperList".Equals(action))
                {
                    // The type is read from the posted form only. GetPaperList acts only on
                    // "talnoza_uploadtoplan", so the "ComparePaper" and "template" types run the
                    // same search as a missing or unknown type.
                    String type = Request.Form["type"];
                    if ("ComparePaper".Equals(type))
                    {
                        GetPaperList("ComparePaper");
                    }
                    else if ("template".Equals(type))
                    {
                        GetPaperList("template");
                    }
                    else if ("talnoza_uploadtoplan".Equals(type))
                    {
                        GetPaperList("talnoza_uploadtoplan");
                    }
                    else
                    {
                        GetPaperList();
                    }
                }
                else if ("GetCompareResults".Equals(action))
                {
                    GetCompareResults();
                }
                else if ("LoadApprovalForm".Equals(action))
                {
                    // Convert.ToInt32 turns a missing paperID (null) into 0 instead of throwing,
                    // so the form for paper 0 is requested.
                    int paperID = Convert.ToInt32(Request["paperID"]);
                    JsonObject re = GetPaperApprovalForm(paperID);
                    Response.Write(re.ToString());
                }
                else if ("LoadApprovalFormByOtherPaperID".Equals(action))
                {
                    // Loads the approval form saved on the template paper, then replaces its
                    // comparison text with the report for paperID. The answers come from the other
                    // paper, and the duplicate check shown is this paper's own.
                    int paperID = Convert.ToInt32(Request["paperID"]);
                    int tempLatePaperID = Convert.ToInt32(Request["templatePaperID"]);
                    JsonObject re = GetPaperApprovalForm(tempLatePaperID);

                    // GetPaperApprovalForm stores its form object under "data", so setting
                    // papercompare_results here changes the object that is written below.
                    JsonObject data = re.getAttribute("data") as JsonObject;
                    string compareResult = GetCompareReport(paperID);
                    data.setAttribute("papercompare_results", compareResult);

                    Response.Write(re.ToString());
                }
                else if ("SaveApprovalForm".Equals(action))
                {
                    SaveApprovalForm();
                }
                else if ("ExportPaperApprovalForm".Equals(action))
                {
                    ExportPaperApprovalForm();
                }
                else if ("GetPaperAuditReason".Equals(action))
                {
                    GetPaperAuditReason();
                }
                else if ("GetCompareRecord".Equals(action))
                {
                    int paperID = Convert.ToInt32(Request["paperID"]);
                    GetCompareRecord(paperID);
                }
                else if ("LoadTestGenInformation".Equals(action))
                {
                    LoadTestGenInformation();
                }
                else if ("LoadTemplateInformation".Equals(action))
                {
                    LoadTemplateInformation();
                }
                else if ("ModifyPartition".Equals(action))
                {
                    ModifyPartition();
                }
                else if ("LoadTestPaperSettings".Equals(action))
                {
                    LoadTestPaperSettings();
                }
                else if ("SaveTestPaperSettings".Equals(action))
                {
                    SaveTestPaperSettings();
                }
                else if ("ExportPaperReviewTable".Equals(action))
                {
                    ExportPaperReviewTable();
                }
                else if ("ExportPaperContentReviewTable".Equals(action))
                {
                    ExportPaperContentReviewTable();
                }
                else if ("CheckTemplate".Equals(action))
                {
                    // CheckTemplate writes audit state 1 and UnCheckTemplate writes -2 through
                    // CheckPapers. CheckPapers also picks up an optional "reason" form value for
                    // the audit record.
                    int auditID = 1;
                    int paperID = Convert.ToInt32(Request["paperID"]);
                    CheckPapers(paperID, auditID);

                    Response.Write(JsonUtil.JSONTRUE);
                }
                else if ("UnCheckTemplate".Equals(action))
                {
                    int auditID = -2;
                    int paperID = Convert.ToInt32(Request["paperID"]);
                    CheckPapers(paperID, auditID);

                    Response.Write(JsonUtil.JSONTRUE);
                }
                else if ("DelPapers".Equals(action))
                {
                    DeletePapers();
                }
                else if ("GetSharePaperCode".Equals(action))
                {
                    GetSharePaperCode();
                }
                else if ("SaveSharePassword".Equals(action))
                {
                    SaveSharePassword();
                }
                else if ("GetPaperinfo".Equals(action))
                {
                    GetPaperinfo();
                }
                else if ("TALNOZA_UploadPaper".Equals(action))
                {
                    TALNOZA_UploadPaper();
                }
                else if ("CancelUploadPaper".Equals(action))
                {
                    TALNOZA_CancelUploadPaper();
                }

            }
            else
            {
                //非法请求
                Logger.Log(Logger.LEVEL.ERROR, "papers.aspx", "当前登录状态异常，非法请求。action:" + action);
            }
        }
        catch (Exception ex)
        {
            // Catches failures from every branch, including non-numeric IDs passed to
            // Convert.ToInt32 and session values that are missing. The client gets only code 0 and
            // the message; the stack trace goes to the log.
            Logger.Log(Logger.LEVEL.ERROR, "papers.aspx", ex.Message + ex.StackTrace);
            JsonObject re = new JsonObject();
            re.setAttribute("success", true);
            re.setAttribute("code", 0);
            re.setAttribute("msg", "异常：" + ex.Message);
            Response.Write(re.ToString());
        }
    }

    /// <summary>
    /// 导出已分享的试卷
    /// </summary>
    private void ExportSharedPaper()
    {
        // The code is the share code made by GetSharePaperCode. After decoding, the part after the
        // dot is the paper ID; for example, "12.35" gives paper 35.
        string code = Request["code"];


        string realcode = GetDecryptCode(code);
        int paperID = Convert.ToInt32(realcode.Split('.')[1]);
        // Only LoadSharePaperViewUrl sets this flag, and only after its password check passes. A
        // session that never loaded the share view gets no file and no response body.
        Object objTemp = Session["Check_SharePaper_" + paperID];
        if (objTemp != null)
        {
            PAPER paper = CacheManager.GetCache_Paper(paperID);
            // Reads exportpaper_<id>.docx from ~/Export/Paper_<id>, the folder GetSharePaperCode
            // exports into. File.ReadAllBytes throws if the file is not there, and ProcessRequest
            // reports that as an error JSON.
            string exportFilePath = System.IO.Path.Combine(Server.MapPath("~/Export/Paper_" + paperID), "exportpaper_" + paperID + ".docx");
            // The download is named "[id]" followed by the paper name after
            // ExportUtil.FilterFileName.
            ExportUtil.WebExportFile("[" + paperID + "]" + ExportUtil.FilterFileName(paper.Name) + ".docx", File.ReadAllBytes(exportFilePath));
        }
    }

    /// <summary>
    /// 加载已分享的试卷地址
    /// </summary>
    private void LoadSharePaperViewUrl()
    {
        // The password arrives as "paperpwd". It is compared with the "sharepassword" key of the
        // paper's ExtProperties JSON, the same key SaveSharePassword writes.
        string code = Request["code"];
        string pwd = Request["paperpwd"];


        string realcode = GetDecryptCode(code);

        string[] codeParts = realcode.Split('.');
        // Only the paper ID part of the decoded code is used. The day count that
        // GetPaperEncryptCode puts in front is not checked here.
        int paperID = Convert.ToInt32(codeParts[1]);
        PAPER paper = PaperManager.GetPaper(paperID);
        JsonObject extProperties = new JsonObject();
        string sharePassword = String.Empty;
        if (!string.IsNullOrEmpty(paper.ExtProperties))
        {
            extProperties = JsonTextParser.ParseText(paper.ExtProperties) as JsonObject;
            if (extProperties.ContainsKey("sharepassword"))
            {
                sharePassword = extProperties["sharepassword"].ToString();
            }
        }

        bool success = false;
        string msg = string.Empty;
        JsonObject re = new JsonObject();
        // When a share password is set, success needs an exact, case-sensitive match. A request
        // with no password gets success false and no message. Only a wrong, non-empty password
        // gets the error text.
        if (!String.IsNullOrEmpty(sharePassword))
        {
            success = sharePassword.Equals(pwd);
            if (!success && !String.IsNullOrEmpty(pwd))
            {
                msg = "错误的试卷分享密码！";
                re["msg"] = msg;
            }
        }
        else
        {
            // A paper without a share password opens for anyone who holds a valid code.
            success = true;
        }

        if (success)
        {
            // Grants this session the download of paper paperID through ExportSharedPaper; the
            // flag is keyed by paper ID, so other papers stay locked.
            Session["Check_SharePaper_" + paperID] = true;

            // Relative URL of the PDF that GetSharePaperCode saves as exportpaper_<id>.pdf in
            // ~/Export/Paper_<id>.
            string paperPath = "Export/Paper_" + paperID + "/exportpaper_" + paperID + ".pdf";
            re.setAttribute("url", paperPath);
            re.setAttribute("name", paper.Name);
            re.setAttribute("created", paper.Created == null ? "" : paper.Created.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            USERINFO author = CacheManager.GetCache_UserInfo(paper.CreateID);
            string authorName = string.Empty;
            if (author != null)
            {
                // Shown as Name(ChineseName); if no user matches CreateID, author is left empty.
                authorName = author.Name + "(" + author.ChineseName + ")";
            }
            re.setAttribute("author", authorName);


            List<COURSE> courses = COURSEManager.GetAllCourses();
            string courseNames = string.Empty;
            // Description holds the paper's course IDs separated by commas, and each one must
            // parse as an integer. Course names are appended with no separator, and IDs that match
            // no course are skipped.
            string[] courseIDs = paper.Description.Split(',');
            for (int i = 0; i < courseIDs.Length; i++)
            {
                COURSE course = courses.Find(c_temp => c_temp.CourseID == Convert.ToInt32(courseIDs[i]));
                if (course != null)
                {
                    courseNames += course.Name;
                }
            }
            re.setAttribute("courseNames", courseNames);

        }

        re.setAttribute("success", success);
        Response.Write(re.ToString());

    }

    /// <summary>
    /// Returns the name, creation time and author to any logged-in user. The share password is
    /// added only when AccessController grants the user access to the paper; otherwise an empty
    /// string is sent.
    /// </summary>
    private void GetPaperinfo()
    {
        int paperID = Convert.ToInt32(Request["paperid"]);
        PAPER paper = PaperManager.GetPaper(paperID);
        JsonObject extProperties = new JsonObject();
        string sharepassword = string.Empty;
        // An empty ExtProperties, or one without "sharepassword", leaves the share password empty.
        if (!string.IsNullOrEmpty(paper.ExtProperties))
        {
            extProperties = JsonTextParser.ParseText(paper.ExtProperties) as JsonObject;
            if (extProperties.ContainsKey("sharepassword"))
            {
                sharepassword = extProperties["sharepassword"].ToString();
            }
        }
        JsonObject re = new JsonObject();
        re.setAttribute("name", paper.Name);
        re.setAttribute("created", paper.Created == null ? "" : paper.Created.Value.ToString("yyyy-MM-dd HH:mm:ss"));
        USERINFO author = CacheManager.GetCache_UserInfo(paper.CreateID);


        string authorName = string.Empty;
        if (author != null)
        {
            authorName = author.Name + "(" + author.ChineseName + ")";

        }
        re.setAttribute("author", authorName);
        re.setAttribute("sharepassword", AccessController.CheckAccess(LoginChecker.GetUserID(), "paper", paperID) ? sharepassword : string.Empty);
        Response.Write(re.ToString());
    }

    /// <summary>
    /// Sets the share password of a paper the user has access to, keeping every other key in the
    /// paper's ExtProperties JSON.
    /// </summary>
    private void SaveSharePassword()
    {
        int paperID = Convert.ToInt32(Request["paperid"]);
        // Request["sharepwd"].ToString() throws when the parameter is missing, so the client must
        // always send it, even as an empty string.
        String sharepwd = Request["sharepwd"].ToString();
        // A caller without access gets JSONFALSE and nothing is changed. GetPaperinfo, by
        // contrast, still answers and only hides the password.
        if (!AccessController.CheckAccess(LoginChecker.GetUserID(), "paper", paperID))
        {
            Response.Write(JsonUtil.JSONFALSE);
            return;
        }

        PAPER paper = PaperManager.GetPaper(paperID);
        String extProperties = paper.ExtProperties;
        JsonObject jsonExtProperties = new JsonObject();

        // Existing ExtProperties keys are parsed and kept. Only "sharepassword" is added or
        // overwritten before the whole object is saved back as text.
        if (!String.IsNullOrEmpty(extProperties))
        {
            jsonExtProperties = JsonTextParser.ParseText(extProperties) as JsonObject;
        }
        jsonExtProperties["sharepassword"] = sharepwd;
        PaperManager.SaveExtProperties(paperID, jsonExtProperties.ToString());

        Response.Write(JsonUtil.JSONTRUE);
    }

    /// <summary>
    /// Builds the share code for paperID and checks the paper's own open password when it has one.
    /// It then exports the paper as DOCX and PDF into ~/Export/Paper_&lt;id&gt;, where the share
    /// view and the shared download read the files.
    /// </summary>
    private void GetSharePaperCode()
    {
        JsonObject info = new JsonObject();
        bool success = true;
        string msg = "";

        //对试卷进行加密并返回

        int paperID = Convert.ToInt32(Request["paperID"]);
        // The code is computed before the password check, but it is added to the answer only if
        // success is still true.
        string encryptCode = GetPaperEncryptCode(paperID);


        PAPER paper = CacheManager.GetCache_Paper(paperID);

        //检查是否存在试卷密码
        if (!String.IsNullOrEmpty(paper.Pwd))
        {
            // This compares Pwd, the paper's open password, not the share password in
            // ExtProperties. An empty Pwd skips the check entirely.
            String paperpass = Request["paperpass"];
            //检查试卷密码是否相同

            if (paper.Pwd.Equals(paperpass))
            {

            }
            else
            {
                success = false;
                msg = "密码错误！";
            }
        }

        info.setAttribute("success", success);
        info.setAttribute("msg", msg);
        if (success)
        {
            info.setAttribute("code", encryptCode);
        }

        // Any failure while exporting is caught and dropped, so the code and the password result
        // are written either way.
        try
        {
            // ExportPaperHandler exports the paper into the given folder and returns a file path.
            // Aspose.Words loads that file, and Save picks the PDF format from the .pdf extension
            // of exportpaper_<id>.pdf.
            Nature.ExportPaperHandler exportHandler = new Nature.ExportPaperHandler();

            String exportpath = this.Server.MapPath("~/Export/Paper_" + paperID);

            string resultPath = exportHandler.ExportPaper(paperID, Server.MapPath("~"), exportpath);
            //导出文件
            Document doc = new Document(resultPath);
            string pdfFileName = "exportpaper_" + paperID + ".pdf";
            //转换文件
            doc.Save(System.IO.Path.Combine(exportpath, pdfFileName));
        }
        catch (Exception ex)
        {

        }

        Response.Write(info.ToString());
    }

    /// <summary>
    /// Reverses GetEncryptCode, undoing its steps in the opposite order: it reverses the
    /// characters, turns "aaa" back into "+" and "bbb" into "/", then decodes the Base64 text as
    /// UTF-8. A null code throws at ToCharArray.
    /// </summary>
    private string GetDecryptCode(String code)
    {
        int tenback = 0;

        char[] chars = code.ToCharArray();
        int length = chars.Length;
        // Swaps mirror positions up to the middle; with an odd length the middle character stays
        // in place. Example: "caaaba" becomes "abaaac", which the replacements below turn into
        // "ab+c".
        for (int i = 0; i < chars.Length / 2; i++)
        {
            char tempChar = chars[i];
            chars[i] = chars[length - 1 - i];
            chars[length - 1 - i] = tempChar;
        }

        string newcode = new string(chars);
        newcode = newcode.Replace("aaa", "+");
        newcode = newcode.Replace("bbb", "/");
        code = Util.DecodeBase64("utf-8", newcode);

        return code;
    }

    /// <summary>
    /// Builds the plain share code "days.paperid", where days is the number of whole days since the
    /// paper was created, and encodes it. Example: a paper with ID 35 created 12.7 days ago gives
    /// "12.35". Created must have a value, or .Value throws.
    /// </summary>
    private string GetPaperEncryptCode(int paperid)
    {
        DateTime now = DateTime.Now;
        System.Random random = new System.Random(paperid);
        PAPER paper = CacheManager.GetCache_Paper(paperid);
        int paperCreatePerson = paper.CreateID;
        DateTime created = paper.Created.Value;
        TimeSpan ts = now - created;

        // Math.Floor returns a double, but a whole double concatenates without decimals, so 12.0
        // is written as "12".
        String plainCode = Math.Floor(ts.TotalDays) + "." + paperid;


        return GetEncryptCode(plainCode);
    }

    /// <summary>
    /// Base64-encodes the UTF-8 text, replaces "+" with "aaa" and "/" with "bbb", then reverses the
    /// whole string. Trailing "=" padding is not replaced, so it ends up at the front. Example:
    /// Base64 "ab+c" becomes "abaaac" and then "caaaba".
    /// </summary>
    private string GetEncryptCode(string text)
    {

        string code = Util.EncodeBase64("utf-8", text);
        // Replacing these characters keeps them out of the URL parameter, where "+" and "/" have
        // their own meaning.
        code = code.Replace("+", "aaa");//base64转换后可能产生+ 、/、= 会导致URL参数出错
        code = code.Replace("/", "bbb");//base64另选了换成aaa和bbb两个字段。
        char[] chars = code.ToCharArray();
        int length = chars.Length;
        for (int i = 0; i < chars.Length / 2; i++)
        {
            char tempChar = chars[i];
            chars[i] = chars[length - 1 - i];
            chars[length - 1 - i] = tempChar;
        }

        return new string(chars);
    }

    /// <summary>
    /// Records that each paper in the comma-separated paperIDs was uploaded to exam plan planID,
    /// together with the plan's course code, the current user and the time. Failures are answered
    /// here with success false and a log entry, so they never reach ProcessRequest's handler.
    /// </summary>
    private void TALNOZA_UploadPaper()
    {
        try
        {
            string paperIDs = Request["paperIDs"];
            string planID = Request["planID"];
            Logger.Log(Logger.LEVEL.INFO, "TALNOZA_UploadPaper", "准备上报文件" + paperIDs + "，planID：" + planID);

            int loginUserID = LoginChecker.GetUserID();
            //根据planID获取courseid（可能是多！）

            List<int> courseIDs = TALNOZA_GetCourseByPlanID(planID);
            string courseCode = String.Empty;
            // Only the first course linked to the plan supplies the code. A plan with no course,
            // or a course ID that COURSEManager cannot find, stores an empty course code.
            if (courseIDs.Count > 0)
            {
                COURSE course = COURSEManager.GetCourseById(courseIDs[0]);
                if (course != null)
                {
                    courseCode = course.CourseCode;
                }
            }

            IDBHelper helper = DBUtil.GetInstance();
            string[] paperIDstr = paperIDs.Split(',');
            foreach (string paperID in paperIDstr)
            {
                // The IF NOT EXISTS guard makes a repeated upload of the same paper to the same
                // plan insert nothing, so the request can safely be sent again.
                string sql = "if not exists(select * from talnoza_uploadpaper_record where EXAMPLANDETAILID=@EXAMPLANDETAILID and PaperID=@PaperID)"
                    + "INSERT INTO [dbo].[talnoza_uploadpaper_record] ([PaperID],[EXAMPLANDETAILID],[CourseCode],[TeacherUserID],[uploadtime]) "
                    + "VALUES(@PaperID, @EXAMPLANDETAILID, @CourseCode, @TeacherUserID, @uploadtime)";

                // Each paper is written by its own statement, so a failure part way keeps the rows
                // already inserted for the earlier IDs.
                helper.ExecuteNonQuery(sql,
                    helper.MakeInParam("PaperID", paperID),
                    helper.MakeInParam("EXAMPLANDETAILID", planID),
                    helper.MakeInParam("CourseCode", courseCode),
                    helper.MakeInParam("TeacherUserID", loginUserID),
                    helper.MakeInParam("uploadtime", DateTime.Now));
            }


            Response.Write(Nature.Common.Json.JsonUtil.JSONTRUE);
        }
        catch (Exception ex)
        {
            JsonObject re = new JsonObject();
            re.setAttribute("success", false);
            re.setAttribute("msg", ex.Message);
            Response.Write(re.ToString());
            Logger.Log(Logger.LEVEL.ERROR, "TALNOZA_UploadPaper", "异常，" + ex.Message + ex.StackTrace);
        }

    }

    /// <summary>
    /// Removes the upload records of each paper in paperIDs for plan planID. Papers without a
    /// record simply match no row. Failures are answered with success false.
    /// </summary>
    private void TALNOZA_CancelUploadPaper()
    {
        try
        {
            string paperIDs = Request["paperIDs"];
            string planID = Request["planID"];
            Logger.Log(Logger.LEVEL.ERROR, "TALNOZA_CancelUploadPaper", "撤销试卷上报。");

            int loginUserID = LoginChecker.GetUserID();

            IDBHelper helper = DBUtil.GetInstance();
            string sql = "delete from talnoza_uploadpaper_record where EXAMPLANDETAILID=@EXAMPLANDETAILID and paperid=@paperid";
            foreach (string paperID in paperIDs.Split(','))
            {
                helper.ExecuteNonQuery(sql, helper.MakeInParam("EXAMPLANDETAILID", planID), helper.MakeInParam("paperid", paperID));
            }


            Response.Write(Nature.Common.Json.JsonUtil.JSONTRUE);
        }
        catch (Exception ex)
        {
            JsonObject re = new JsonObject();
            re.setAttribute("success", false);
            re.setAttribute("msg", ex.Message);
            Response.Write(re.ToString());
        }
    }

    /// <summary>
    /// Returns the courseid of each course linked to an exam plan. An unknown plan returns an empty
    /// list, which callers treat as "no course filter" or "no course code".
    /// </summary>
    private List<int> TALNOZA_GetCourseByPlanID(string planID)
    {
        IDBHelper helper = DBUtil.GetInstance();
        // The plan's COURSEID column is joined to course.coursesn, not to course.courseid; the
        // courseid column is what the method returns.
        string sql = "select c.courseid,c.CourseCode,c.NAME from talnoza_examplan ep"
       + " inner join course  c on ep.COURSEID=c.coursesn"
       + " where ep.EXAMPLANDETAILID=@planid";
        DataTable dt = new DataTable();
        helper.Fill(dt, sql, helper.MakeInParam("planid", planID));

        List<int> courseids = new List<int>();
        foreach (DataRow dr in dt.Rows)
        {
            courseids.Add(Convert.ToInt32(dr["courseid"]));
        }

        return courseids;
    }

    /// <summary>
    /// Joins with commas the names of the given course IDs, in the order given, looked up in the
    /// full list from COURSEManager.GetAllCourses.
    /// </summary>
    private string GetCourseNames(List<int> courseIDs)
    {
        List<COURSE> courses = COURSEManager.GetAllCourses();

        List<string> courseNames = new List<string>();
        foreach (int cid in courseIDs)
        {
            COURSE course = courses.Find(c_temp => c_temp.CourseID == cid);
            courseNames.Add(course.Name);
        }

        return String.Join(",", courseNames.ToArray());
    }

    /// <summary>
    /// False, because the handler keeps the request's Session, Request and Response in instance
    /// fields.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Checks access to every paper in delIDs before deleting any of them, so one refused ID stops
    /// the whole request with a message. Each paper is then deleted together with its study point
    /// settings and gain records. The client gets JSONTRUE, and a Paper_Delete user log stores how
    /// many papers were deleted and their IDs.
    /// </summary>
    private void DeletePapers()
    {
        // The user ID comes from the LoginUserID session value, not from LoginChecker.GetUserID.
        string loginUserID = Session["LoginUserID"].ToString();
        string paperIDs = Request.Form["delIDs"];
        string[] paperIDArray = paperIDs.Split(',');
        foreach (string paperID in paperIDArray)
        {
            if (!AccessController.CheckAccess(Convert.ToInt32(loginUserID), "paper", Convert.ToInt32(paperID)))
            {
                JsonObject failResult = new JsonObject();
                failResult["success"] = false;
                failResult["msg"] = "对试卷没有操作权限！";
                Response.Write(failResult.ToString());
                return;
            }
        }

        bool res = false;
        for (int i = 0; i < paperIDArray.Length; i++)
        {
            res = PaperManager.DelPaper(Convert.ToInt32(paperIDArray[i]));
            //删除对应的学分设置
            StudyPointSettingsManager.DelStudyPointSettings(StudyPointSettingsManager.Paper, Convert.ToInt32(paperIDArray[i]));
            StudyPointGainRecordManager.DelStudyPointGainRecord(StudyPointSettingsManager.Paper, Convert.ToInt32(paperIDArray[i]));
        }

        Response.Write(Nature.Common.Json.JsonUtil.JSONTRUE);

        // The log entry stores the number of IDs and the ID strings exactly as they came in
        // delIDs.
        ActionParams actparams = new ActionParams(1);
        actparams.AddParam(new ActionParam(ParamType.Table_Counts, paperIDArray.Length));
        actparams.AddParam(new ActionParam(ParamType.Paper_ID, paperIDArray));
        USERLOGManager.InsertUserLog(Convert.ToInt32(loginUserID), DateTime.Now, Request.UserHostAddress, UserLogAction.Paper_Delete, actparams);
    }

    private void CheckTemplate(int paperID, int auditID)
    {
    }

    /// <summary>
    /// 加载测试试卷所需设置
    /// </summary>
    private void LoadTestPaperSettings()
    {
        // Builds the answer-sheet layout of a paper: the barcode length, then one entry per
        // question partition. Choice and true-or-false partitions get option and column counts;
        // partitions of types 1 and 7 get a line count per problem. Last, the values saved by
        // SaveTestPaperSettings are applied over the computed ones.
        int paperID = Convert.ToInt32(Request["paperID"]);
        string paperSettingJson = PaperPrintSettingManager.GetPaperPrintSetting(paperID);

        // The stored print setting must parse to a JSON object, because ContainsKey is called on
        // the result without a null check.
        JsonObject settingJson = JsonTextParser.ParseText(paperSettingJson) as JsonObject;

        JsonObject testPaperSetting = null;
        if (settingJson.ContainsKey("testPaperSetting"))
        {
            testPaperSetting = settingJson.getAttribute("testPaperSetting") as JsonObject;

        }

        JsonObject re = new JsonObject();

        // Defaults to 10 when no testPaperSetting has been saved; if one has been saved, its
        // code_length replaces the default.
        int codeLength = 10;
        if (testPaperSetting != null)
        {
            codeLength = Convert.ToInt32(testPaperSetting.getAttribute("code_length"));
        }
        re.setAttribute("code_length", codeLength);//条形码长度

        //分块
        JsonArray partitions = new JsonArray();

        // The cached problems are walked in dictionary order. A new partition entry starts
        // whenever PartitionID differs from that of the previous non-group problem. A partition
        // whose problems are not next to each other therefore gets more than one entry.
        Dictionary<int, ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperID);

        int partition = 0;


        Dictionary<int, JsonObject> keypairs = new Dictionary<int, JsonObject>();
        //默认为四个选项
        int optionCount = 4;
        // Each new partition starts again at 4 options in 2 columns.
        int colCount = 2;
        JsonArray currentPartitionProblems = new JsonArray();
        JsonObject currentPartitionObject = null;

        // Factor applied to each written-answer problem's computed line count before it is rounded
        // to an integer.
        double option_base_width = 1.5;

        int indexCounter = 0;
        foreach (KeyValuePair<int, ProblemCache> pair in problems)
        {
            ProblemCache pc = pair.Value;

            //如果是大题组的标题类型则不处理
            if (pc.IsGroup)
            {
                // Group header entries have no answer area. They neither start nor end a
                // partition.
                continue;
            }


            if (pc.PartitionID != partition)
            {
                //先写入上一个（如果不为空,第一次时候，第二个参数不为空
                if (currentPartitionObject != null)
                {
                    // A partition with no per-problem line entries gets no "problems" key at all.
                    if (currentPartitionProblems.Count > 0)
                    {
                        currentPartitionObject.setAttribute("problems", currentPartitionProblems);
                    }
                    partitions.Add(currentPartitionObject);
                }

                indexCounter++;
                currentPartitionObject = new JsonObject();
                currentPartitionObject.setAttribute("id", pc.PartitionID);
                // Entries are numbered 1, 2, 3… in output order through Num2Cn.ConvertToZhCN and
                // joined to the partition name with "、".
                currentPartitionObject.setAttribute("name", Num2Cn.ConvertToZhCN(indexCounter.ToString()) + "、" + pc.PartitionName);
                currentPartitionObject.setAttribute("type", pc.Type);
                currentPartitionProblems = new JsonArray();
                partition = pc.PartitionID;
                optionCount = 4;
                colCount = 2;
            }


            // For the two choice types, the option count only grows within a partition. Each
            // problem raises it to the largest of the current value, its partition's Numchoices,
            // or, when that is 0, its own sub-item count. For a shared option group it uses the
            // sub-item count of the group entry stored under key -GroupID. Example: Numchoices 0
            // and problems with 5 and 3 sub-items give 5.
            if (pc.Type == (int)QuestionType.MultipleChoice || pc.Type == (int)QuestionType.MultipleCorrection)
            {
                if (pc.PartitionExt.Numchoices > 0)
                {
                    optionCount = Math.Max(optionCount, pc.PartitionExt.Numchoices);
                }
                else if (pc.Subs.Count > 0)
                {
                    optionCount = Math.Max(optionCount, pc.Subs.Count);
                }
                else if (pc.GroupID > 0 && pc.PartitionExt.ShareGroup)
                {
                    //共用选项组的题目取组的选项数
                    ProblemCache posGroup = problems[-1 * pc.GroupID];
                    if (posGroup != null)
                    {
                        optionCount = Math.Max(optionCount, posGroup.Subs.Count);
                    }
                }

                // These are rewritten for every choice problem. Because optionCount never shrinks
                // inside a partition, the last write holds the partition's largest value.
                currentPartitionObject.setAttribute("option_count", optionCount);
                currentPartitionObject.setAttribute("col_count", colCount);
            }
            else if (pc.Type == (int)QuestionType.TrueOrFalse)
            {
                // True-or-false partitions use a fixed layout of 2 options in 5 columns.
                optionCount = 2;
                colCount = 5;
                currentPartitionObject.setAttribute("option_count", optionCount);
                currentPartitionObject.setAttribute("col_count", colCount);
            }
            else if (pc.Type == 1 || pc.Type == 7)
            {
                //计算最小行数
                //计算题目的答案，每40个字符占据一行。

                //计算得到最大的lincount
                int lineCount = GetAnswerLineCount(pc.Keys);
                // One entry per problem of types 1 and 7, holding its ID, its index and its line
                // count times 1.5. Example: answer keys of 85 and 10 characters need 3 + 1 = 4
                // lines, and 4 × 1.5 gives 6.
                JsonObject problemLine = new JsonObject();
                problemLine.setAttribute("id", pc.ProblemID);
                problemLine.setAttribute("index", pc.Index);
                // Convert.ToInt32 rounds halves to the even integer, so 3 lines give 4.5, which
                // becomes 4, and 1 line gives 1.5, which becomes 2.
                problemLine.setAttribute("line_count", Convert.ToInt32(lineCount * option_base_width));
                currentPartitionProblems.Add(problemLine);

            }
        }

        //最后一次循环
        if (currentPartitionObject != null)
        {
            // Writes the last open partition, because inside the loop a partition is only written
            // when the next one starts.
            if (currentPartitionProblems.Count > 0)
            {
                currentPartitionObject.setAttribute("problems", currentPartitionProblems);
            }
            partitions.Add(currentPartitionObject);
        }

        //整理
        if (testPaperSetting != null)
        {
            // Applies the saved values over the computed ones. The keys are
            // "option_count_<partitionID>" and "col_count_<partitionID>" for choice and
            // true-or-false partitions, and "line_count_<problemID>" for problems of types 1 and
            // 7. Any key missing from the saved setting keeps the computed value.
            foreach (object partitionObj in partitions.Items)
            {
                JsonObject partitionSetting = partitionObj as JsonObject;
                int type = Convert.ToInt32(partitionSetting.getAttribute("type"));
                int partitionid = Convert.ToInt32(partitionSetting.getAttribute("id"));

                if (type == (int)QuestionType.TrueOrFalse || type == (int)QuestionType.MultipleChoice || type == (int)QuestionType.MultipleCorrection)
                {
                    string option_count = "option_count_" + partitionid;
                    string col_count = "col_count_" + partitionid;
                    //如果用户有设置，则覆盖
                    if (testPaperSetting.ContainsKey(option_count))
                    {
                        partitionSetting.setAttribute("option_count", Convert.ToInt32(testPaperSetting.getAttribute(option_count)));
                        Logger.Log(Logger.LEVEL.ERROR, "调试", "取得题型" + partitionid + "的" + option_count + "值:" + Convert.ToInt32(testPaperSetting.getAttribute(option_count)));
                    }
                    if (testPaperSetting.ContainsKey(col_count))
                    {
                        partitionSetting.setAttribute("col_count", Convert.ToInt32(testPaperSetting.getAttribute(col_count)));
                        Logger.Log(Logger.LEVEL.ERROR, "调试", "取得题型" + partitionid + "的" + col_count + "值:" + Convert.ToInt32(testPaperSetting.getAttribute(col_count)));
                    }
                }
                else if (type == 1 || type == 7)
                {
                    JsonArray problemSettings = partitionSetting.getAttribute("problems") as JsonArray;
                    foreach (object psobj in problemSettings.Items)
                    {
                        JsonObject problemSetting = psobj as JsonObject;

                        string line_count = "line_count_" + Convert.ToInt32(problemSetting.getAttribute("id"));
                        if (testPaperSetting.ContainsKey(line_count))
                        {
                            // The saved line_count is copied as stored, without the integer
                            // conversion used for the option and column counts.
                            problemSetting.setAttribute("line_count", testPaperSetting.getAttribute(line_count));
                            Logger.Log(Logger.LEVEL.ERROR, "调试", "取得题目" + Convert.ToInt32(problemSetting.getAttribute("id")) + "的" + line_count + "值:" + Convert.ToInt32(testPaperSetting.getAttribute(line_count)));
                        }
                    }
                }
            }
        }

        re.setAttribute("partitions", partitions);

        Response.Write(re.ToString());
    }

    /// <summary>
    /// Stores the posted "data" object as testPaperSetting inside the paper's print setting JSON,
    /// replacing any earlier testPaperSetting and keeping the other keys. The combined JSON is also
    /// put in the session as printFormatHtml. LoadTestPaperSettings reads these override keys back.
    /// </summary>
    private void SaveTestPaperSettings()
    {
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        string data = Request.Form["data"];
        JsonObject formData = JsonTextParser.ParseText(data) as JsonObject;

        string paperSettingJson = PaperPrintSettingManager.GetPaperPrintSetting(paperID);

        JsonObject fullData = JsonTextParser.ParseText(paperSettingJson) as JsonObject;

        fullData.setAttribute("testPaperSetting", formData);

        PaperPrintSettingManager.SavePaperPrintSetting(paperID, fullData.ToString());
        Session["printFormatHtml"] = fullData.ToString();

        Response.Write(JsonUtil.JSONTRUE);
    }

    /// <summary>
    /// 计算一个行数的题目至少需要几行才能显示（按照每行默认40个字符来计算）
    /// </summary>
    /// <param name="keys"></param>
    /// <returns></returns>
    private int GetAnswerLineCount(List<String> keys)
    {

        // Adds up, for each answer key, its length divided by 40 and rounded up. An empty key adds
        // 0, and an empty list returns 0.
        int lineCount = 0;
        foreach (string key in keys)
        {
            // Decimal division keeps the fraction, so 41 characters give 1.025, which rounds up to
            // 2 lines, while 40 characters give exactly 1.
            lineCount += Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(key.Length) / 40));
        }
        return lineCount;
    }

    /// <summary>
    /// 修改试卷分类
    /// </summary>
    private void ModifyPartition()
    {
        Logger.Log(Logger.LEVEL.ERROR, "ModifyPartition", "Request.Form:" + Request.Form.ToString());
        // Renames a question partition and sets its help text in the session copy of the paper
        // being adjusted. Nothing is written to the database here.
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        int partitionID = Convert.ToInt32(Request.Form["partitionID"]);
        string name = Request.Form["name"];
        string desc = Request.Form["desc"];


        // SelectedProblems is the table LoadPaperProblems stores, so that action must have run
        // earlier in this session. Without it finalPaper is null and Select throws.
        DataTable finalPaper = Session["SelectedProblems"] as DataTable;

        // Matches the FeaturePartitionID column that LoadPaperProblems filled from each problem's
        // EXT/@FeaturePartitionID. Problems that had no such attribute hold 0 there.
        DataRow[] problems = finalPaper.Select("FeaturePartitionID=" + partitionID + "");
        DataRow row;

        //更新题型
        FEATUREPARTITION fp = FEATUREPARTITIONManager.GetFeaturePartitons(partitionID);
        for (int i = 0; i < problems.Length; i++)
        {
            row = problems[i];

            // A DataRow column lookup falls back to a case-insensitive match, so "details" reads
            // the "Details" column.
            string details = row["details"].ToString();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(details);
            // "//EXT" matches the first EXT element at any depth in document order, not only a
            // direct child of the root.
            XmlElement ext = doc.DocumentElement.SelectSingleNode("//EXT") as XmlElement;
            //EXT可能为空，如数学试题中最初的是没有顶级的EXT的。
            if (ext == null)
            {
                // A problem without EXT gets an empty one appended to its root element, so the
                // attributes below have an element to go on.
                XmlDocument extElementDoc = new XmlDocument();
                extElementDoc.LoadXml("<EXT/>");
                doc.DocumentElement.AppendChild(doc.ImportNode(extElementDoc.DocumentElement, true));
                ext = (XmlElement)doc.DocumentElement.SelectSingleNode("//EXT");
            }
            if (ext != null)
            {
                // An existing FeaturePartitionID is left unchanged; only a problem without one is
                // given partitionID.
                if (ext.GetAttributeNode("FeaturePartitionID") == null)
                {
                    ext.SetAttribute("FeaturePartitionID", partitionID.ToString());
                }
                ext.SetAttribute("FeaturePartitionName", name);
                // CUSTOMHELP is looked up as a direct child of EXT. Its content is replaced by a
                // single CDATA section holding desc, so markup in the text is stored as text and
                // not parsed.
                XmlNode ch = ext.SelectSingleNode("CUSTOMHELP");
                if (ch == null)
                {
                    ch = doc.CreateElement("CUSTOMHELP");
                    ch.AppendChild(doc.CreateCDataSection(desc));
                    ext.AppendChild(ch);

                }
                else
                {
                    ch.RemoveAll();
                    ch.AppendChild(doc.CreateCDataSection(desc));
                }
            }
            // The changed XML is written back into the DataRow of the session table, so later
            // steps that read SelectedProblems see the change.
            row["details"] = doc.OuterXml;
        }


        JsonObject des = new JsonObject();
        des.setAttribute("success", true);
        Response.Write(des.ToString());
    }

    /// <summary>
    /// 加载模板的一些基本信息
    /// </summary>
    private void LoadTemplateInformation()
    {
        // Returns the template's name, total score, passing score and time allowed, together with
        // the configured plugin name.
        int paperDesignID = Convert.ToInt32(Request["paperDesignID"]);
        PAPERDESIGN paperDesign = PAPERDESIGNManager.GetPaperDesign(paperDesignID);
        JsonObject info = new JsonObject();

        info.setAttribute("name", paperDesign.Name);
        info.setAttribute("totalscore", paperDesign.Score);
        info.setAttribute("passingscore", paperDesign.PassingScore);
        info.setAttribute("timeAllocated", paperDesign.TimeAllocated);
        // repeatRate is always sent as 10 and txt_classname as an empty string; neither comes from
        // the template.
        info.setAttribute("repeatRate", 10);
        info.setAttribute("txt_classname", "");
        string pluginName = ConfigManager.GetConfig("PluginName");
        info.setAttribute("PluginName", pluginName);
        info.setAttribute("success", true);
        Response.Write(info.ToString());
    }


    /// <summary>
    /// 加载试卷审批记录
    /// </summary>
    private void GetPaperAuditReason()
    {
        // Returns the operator, time and reason from the last row of the paper's audit records.
        int paperID = Convert.ToInt32(Request.Form["paperID"]);

        DataTable dt = PaperAuditSettingManage.GetPaperAuditRecord(paperID);

        // The last row of whatever order GetPaperAuditRecord returns is used. A paper with no
        // audit record makes the index -1, which throws and is reported by ProcessRequest.
        DataRow dr = dt.Rows[dt.Rows.Count - 1];

        string chinese_name = dr["chinesename"].ToString();
        string audittime = Convert.ToDateTime(dr["AuditTime"]).ToString("yyyy-MM-dd HH:mm:ss");
        string reason = Convert.ToString(DBUtil.DB2Value(dr["Reason"], ""));

        JsonObject json = new JsonObject();

        json.setAttribute("success", true);
        json.setAttribute("operator", chinese_name);
        json.setAttribute("AuditTime", audittime);
        json.setAttribute("reason", reason);

        Response.Write(json.ToString());
    }

    /// <summary>
    /// Turns the paper's comparison record into an HTML table of the compared papers, with name,
    /// creation date and duplicate rate, and sets isValid false when any rate is above 0.1. Without
    /// a comparison record it returns a message asking whether to approve anyway, and isValid stays
    /// true. The record object from PaperManager is returned with these keys added.
    /// </summary>
    private void GetCompareResults()
    {
        int paperID = Convert.ToInt32(Request.Form["paperID"]);
        JsonObject re = PaperManager.GetCompareRecord(paperID);
        bool compared = Convert.ToBoolean(re.getAttribute("Compared"));

        StringBuilder sb = new StringBuilder();

        bool isValid = true;
        if (compared)
        {
            sb.Append("<table class=\"layui-table\">");
            sb.Append("<tr><th>试卷名称</th><th>出卷时间</th><th>重复率</th></tr>");
            JsonArray jaCompare = re.getAttribute("data") as JsonArray;
            foreach (object oTemp in jaCompare.Items)
            {
                JsonObject jop = oTemp as JsonObject;
                int paper_id = Convert.ToInt32(jop.getAttribute("paperID"));
                // Each compared paper is loaded with GetPaper's second argument set to false. It
                // must exist and have a creation date, because Created.Value is read.
                PAPER paper = PaperManager.GetPaper(paper_id, false);
                string paper_name = paper.Name;
                string paper_created = paper.Created.Value.ToString("yyyy-MM-dd");

                double rate = Convert.ToDouble(jop.getAttribute("rate"));

                string rateStr = string.Empty;
                // Rates are fractions. 0.125 is over the limit and is shown in red as 12.5% by the
                // P1 format, while exactly 0.1 still passes.
                if (rate > 0.1)
                {
                    rateStr = "<span style=\"padding:0px 5px 0px 5px\" class=\"layui-border-red\">" + Convert.ToDouble(jop.getAttribute("rate")).ToString("P1") + "</span>";
                    isValid = false;
                }
                else
                {
                    rateStr = Convert.ToDouble(jop.getAttribute("rate")).ToString("P1");
                }
                // Only the paper name is HTML-encoded; the date and the rate come from formatting
                // and are inserted as they are.
                sb.Append("<tr><td>" + HttpUtility.HtmlEncode(paper_name) + "</td><td>" + paper_created + "</td><td>" + rateStr + "</td></tr>");
            }
            sb.Append("</table>");
        }
        else
        {
            sb.Append("<div style=\"padding:20px;line-height:30px \"><span style=\"font-size:20px;color:red\">试卷还没有进行试卷对比检查！</span><br><span style=\"font-size:20px;\">确定要审核试卷吗？</span></div>");
        }

        // isValid is true when nothing was compared or when no rate exceeded 0.1.
        re.setAttribute("isValid", isValid);
        re.setAttribute("Results", sb.ToString());
        re.setAttribute("success", true);
        Response.Write(re.ToString());
    }

    /// <summary>
    /// Fills ~/Template/ApprovalForm.docx by replacing placeholder words with the values saved in
    /// the paper's ExtProperties. The result is saved as ~/Export/ApprovalForm_&lt;id&gt;.docx and
    /// sent as a download. Without ExtProperties the placeholders stay in the document unchanged.
    /// </summary>
    private void ExportPaperApprovalForm()
    {
        int paperID = Convert.ToInt32(Request["paperID"]);

        //加载文件模板
        Document doc = null;

        doc = new Document(HttpContext.Current.Server.MapPath("~/Template") + "\\ApprovalForm.docx");


        Regex regex = new Regex("$jiaoyanshi$");

        string extProperties = PaperManager.GetExtProperties(paperID);
        if (!String.IsNullOrEmpty(extProperties))
        {
            JsonObject jExt = JsonTextParser.ParseText(extProperties) as JsonObject;

            FindReplaceOptions op = new FindReplaceOptions();
            // These two calls do not ask for whole words, so "jiaoyanshi_comment" has to be
            // replaced before "jiaoyanshi". Replacing the shorter word first would split the
            // longer placeholder and leave "_comment" behind the inserted value.
            op.MatchCase = false;
            doc.Range.Replace("jiaoyanshi_comment", GetNull(jExt.getAttribute("jiaoyanshi_comment")), op);
            doc.Range.Replace("jiaoyanshi", GetNull(jExt.getAttribute("jiaoyanshi")), op);
            // The remaining calls use the overload with match-case and whole-word both set to
            // true, so a placeholder matches only as a separate word in exactly this case. A key
            // missing from the JSON is replaced by an empty string through GetNull.
            doc.Range.Replace("coursename", GetNull(jExt.getAttribute("coursename")), true, true);
            doc.Range.Replace("submittime", GetNull(jExt.getAttribute("submittime")), true, true);
            doc.Range.Replace("examtime", GetNull(jExt.getAttribute("examtime")), true, true);
            doc.Range.Replace("courselevel", GetNull(jExt.getAttribute("courselevel")), true, true);
            doc.Range.Replace("classname", GetNull(jExt.getAttribute("classname")), true, true);
            doc.Range.Replace("teachers", GetNull(jExt.getAttribute("teachers")), true, true);
            doc.Range.Replace("class_hours", GetNull(jExt.getAttribute("class_hours")), true, true);
            doc.Range.Replace("author", GetNull(jExt.getAttribute("author")), true, true);
            doc.Range.Replace("exam_method", GetNull(jExt.getAttribute("exam_method")), true, true);
            doc.Range.Replace("exam_category", GetNull(jExt.getAttribute("exam_category")), true, true);
            doc.Range.Replace("paper_type", GetNull(jExt.getAttribute("paper_type")), true, true);
            doc.Range.Replace("paper_count", GetNull(jExt.getAttribute("paper_count")), true, true);
            doc.Range.Replace("answerpaper_count", GetNull(jExt.getAttribute("answerpaper_count")), true, true);
            doc.Range.Replace("submit_user", GetNull(jExt.getAttribute("submit_user")), true, true);
            doc.Range.Replace("gaozhi_count", GetNull(jExt.getAttribute("gaozhi_count")), true, true);
            doc.Range.Replace("papercompare_results", GetNull(jExt.getAttribute("papercompare_results")), true, true);
            doc.Range.Replace("kaopingzhongxin_comment", GetNull(jExt.getAttribute("kaopingzhongxin_comment")), true, true);

        }


        string basePath = Server.MapPath("~/Export");
        // The file name contains the paper ID, so each export overwrites that paper's previous
        // file.
        string exportFilePath = Path.Combine(basePath, "ApprovalForm_" + paperID + ".docx");

        doc.Save(exportFilePath);

        ExportUtil.ExportServerFile("试卷审批单.docx", exportFilePath);
    }
    /// <summary>
    /// Turns a missing JSON value into an empty string, so Range.Replace receives text and not
    /// null.
    /// </summary>
    private string GetNull(object value)
    {
        if (value == null)
        {
            return "";
        }
        else
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// Builds the approval form: the JSON saved in the paper's ExtProperties if there is one, or
    /// defaults taken from the paper itself. In both cases papercompare_results is filled with a
    /// fresh duplicate-check text. The form goes under "data" with code 1, next to the course
    /// levels from the BB_CourseLevels setting.
    /// </summary>
    private JsonObject GetPaperApprovalForm(int paperID)
    {
        JsonObject data = new JsonObject();

        string extProperties = PaperManager.GetExtProperties(paperID);

        // A stored literal "null" is treated as no saved form.
        if ("null".Equals(extProperties))
        {
            extProperties = "";
        }

        if (!String.IsNullOrEmpty(extProperties))
        {
            data = JsonTextParser.ParseText(extProperties) as JsonObject;

            string resultStr = GetCompareReport(paperID);
            data.setAttribute("papercompare_results", resultStr);
        }
        else
        {
            string[] arr_courseIDs;
            List<COURSE> courses = COURSEManager.GetAllCourses();

            PAPER paper = PaperManager.GetPaper(paperID);
            string course_names = string.Empty;
            // The names of the paper's comma-separated course IDs are joined with "|"; for
            // example, courses A and B give "A|B". IDs that match no course are skipped.
            arr_courseIDs = paper.Description.Split(',');

            for (int i = 0; i < arr_courseIDs.Length; i++)
            {
                COURSE course = courses.Find(c_temp => c_temp.CourseID == Convert.ToInt32(arr_courseIDs[i]));
                if (course != null)
                {
                    course_names += (string.IsNullOrEmpty(course_names) ? "" : "|") + course.Name;
                }
            }

            string teacherName = string.Empty;
            USERINFO userinfo = USERManager.GetUserById(paper.CreateID);
            if (userinfo != null)
            {
                teacherName = userinfo.ChineseName;
            }

            data.setAttribute("jiaoyanshi", "");
            data.setAttribute("coursename", course_names);
            data.setAttribute("courselevel", "");
            data.setAttribute("classname", "");
            // In the defaults, submit time is today and exam time is the paper's DateUsed, which
            // must be set. Author is the creator's Chinese name, and every other field starts
            // empty.
            data.setAttribute("submittime", DateTime.Now.ToString("yyyy-MM-dd"));
            data.setAttribute("examtime", paper.DateUsed.Value.ToString("yyyy-MM-dd"));
            data.setAttribute("teachers", "");
            data.setAttribute("class_hours", "");
            data.setAttribute("author", teacherName);
            data.setAttribute("exam_method", "");
            data.setAttribute("exam_category", "");
            data.setAttribute("paper_count", "");
            data.setAttribute("answerpaper_count", "");
            data.setAttribute("gaozhi_count", "");
            data.setAttribute("submit_user", "");
            data.setAttribute("jiaoyanshi_comment", "");
            data.setAttribute("kaopingzhongxin_comment", "");


            string resultStr = GetCompareReport(paperID);
            data.setAttribute("papercompare_results", resultStr);
        }



        JsonObject re = new JsonObject();
        re.setAttribute("succcess", true);
        re.setAttribute("code", 1);
        re.setAttribute("data", data);

        JsonArray jaCourseLevels = new JsonArray();
        string configCourseLevels = ConfigManager.GetConfig("BB_CourseLevels");
        if (!String.IsNullOrEmpty(configCourseLevels))
        {
            // Splits on commas and on line breaks and drops the empty parts. For example,
            // "A,B\r\nC" splits into A, B, an empty part and C, and yields A, B and C.
            String[] courseLevels = configCourseLevels.Split(new char[] { ',', '\r', '\n' });
            foreach (string curLevel in courseLevels)
            {
                if (!string.IsNullOrEmpty(curLevel))
                {
                    jaCourseLevels.Add(curLevel);
                }
            }
        }

        re.setAttribute("course_levels", jaCourseLevels);

        return re;
    }

    /// <summary>
    /// Reads the newest PaperCompareRecord row of the paper and returns, joined by Util.Join, the
    /// IDs of the papers listed in its Results JSON. Without a row, success is false.
    /// </summary>
    private void GetCompareRecord(int paperID)
    {
        JsonObject re = new JsonObject();
        //读取最后一次试卷选题对比记录，获取 生成试卷后对比的记录；

        string sql = "SELECT top 1 [PaperID],[CompareDate],[Results],[TeacherUserID] FROM [dbo].[PaperCompareRecord] where paperID=@paperID order by CompareDate Desc";
        IDBHelper helper = DBUtil.GetInstance();
        IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("paperID", paperID));

        try
        {
            if (reader.Read())
            {
                //记录存在
                re.setAttribute("success", true);
                DateTime compareDate = Convert.ToDateTime(reader["CompareDate"]);
                // Results must hold a JSON object whose "data" array has a paperID on each item. A
                // null column value is read as an empty text.
                string resultStr = DBUtil.DB2Value(reader["Results"], "").ToString();

                //获取重复的所有试卷
                List<int> paperids = new List<int>();
                JsonObject result = JsonTextParser.ParseText(resultStr) as JsonObject;
                JsonArray subPaperIds = result.getAttribute("data") as JsonArray;
                foreach (object oPaper in subPaperIds.Items)
                {
                    JsonObject subPaper = oPaper as JsonObject;
                    int pid = Convert.ToInt32(subPaper.getAttribute("paperID"));
                    paperids.Add(pid);
                }
                re.setAttribute("paperids", Util.Join(paperids));
            }
            else
            {
                //记录不存在
                re.setAttribute("success", false);
            }
        }
        finally
        {
            // The reader is disposed in finally, so an error while parsing Results does not leave
            // it open.
            if (reader != null)
                reader.Dispose();
        }

        Response.Write(re.ToString());
    }

    /// <summary>
    /// Plain-text version of GetCompareResults, used in the approval form. It writes one line per
    /// compared paper with its rate in P2 format (0.125 becomes 12.50%), or one line saying there
    /// is no check record. It applies no 0.1 limit.
    /// </summary>
    private string GetCompareReport(int paperID)
    {
        JsonObject reCompareResults = PaperManager.GetCompareRecord(paperID);
        bool compared = Convert.ToBoolean(reCompareResults.getAttribute("Compared"));

        StringBuilder sb = new StringBuilder();

        bool isValid = true;
        if (compared)
        {
            JsonArray jaCompare = reCompareResults.getAttribute("data") as JsonArray;
            foreach (object oTemp in jaCompare.Items)
            {
                JsonObject jop = oTemp as JsonObject;
                int paper_id = Convert.ToInt32(jop.getAttribute("paperID"));
                PAPER paper = PaperManager.GetPaper(paper_id, false);
                string paper_name = paper.Name;
                string paper_created = paper.Created.Value.ToString("yyyy-MM-dd");

                double rate = Convert.ToDouble(jop.getAttribute("rate"));

                string rateStr = string.Empty;

                // Each line ends with a full-width semicolon and a line break, and this text is
                // placed in the form unchanged.
                sb.AppendLine("与试卷" + paper_name + "的重复率为" + rate.ToString("P2") + "；");
            }
        }
        else
        {
            sb.AppendLine("无试卷查重记录。");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Passes the posted form JSON, re-serialized through JsonObject, to SaveExtProperties as the
    /// paper's ExtProperties. Unlike SaveSharePassword, it does not merge with the stored value
    /// first. The answer is always code 1 with success.
    /// </summary>
    private void SaveApprovalForm()
    {
        int paperID = Convert.ToInt32(Request["paperID"]);
        string rawData = Request["data"];
        JsonObject jData = JsonTextParser.ParseText(rawData) as JsonObject;
        PaperManager.SaveExtProperties(paperID, jData.ToString());

        string type = Request["type"];
        // Only a "submit" also moves the paper to the posted audit state, recording the change
        // through CheckPapers; a plain save leaves the state as it is.
        if ("submit".Equals(type))
        {
            int auditID = Convert.ToInt32(Request["auditID"]);
            CheckPapers(paperID, auditID);
        }

        JsonObject result = new JsonObject();
        result.setAttribute("code", 1);
        result.setAttribute("success", true);
        Response.Write(result.ToString());
    }


    /// <summary>
    /// Writes an audit record with the paper's current AuditState as the old state, auditID as the
    /// new one and the optional "reason" form value, then sets the new state. The state has to be
    /// read before ModifyPaperAuditState runs, or the record would not show the change.
    /// </summary>
    private void CheckPapers(int paperID, int auditID)
    {
        //登录用户
        int userID = Convert.ToInt32(Session["LoginUserID"]);

        PAPER paper = PaperManager.GetPaper(paperID);
        string reason = Request.Form["reason"];
        if (String.IsNullOrEmpty(reason))
        {
            reason = String.Empty;
        }
        PaperAuditSettingManage.InsertpaperAuditRecord(paperID, userID, paper.AuditState, auditID, reason);

        PaperManager.ModifyPaperAuditState(paperID, auditID);
    }

    /// <summary>
    /// 获取试卷列表
    /// </summary>
    private void GetPaperList()
    {
        // An empty type adds no plan filter.
        GetPaperList("");
    }
    /// <summary>
    /// Searches the papers the user may see and returns one JSON row for each. A BranchGroupID
    /// above 0 limits the search to the user's branch group. A paper admin searches with
    /// AdminUserID, a paper creator sees only their own papers through CreateID, and anyone else
    /// gets a log entry and no response at all. Filters come from courseid (or the courses of
    /// paperID), paperName, create_begin, create_end and author.
    /// </summary>
    private void GetPaperList(string type)
    {
        int userID = Convert.ToInt32(Session["LoginUserID"]);
        Dictionary<string, string> searchArgs = new Dictionary<string, string>();
        int group = CacheManager.GetCache_UserInfo(userID).BranchGroupID;
        if (group > 0)
        {
            searchArgs.Add("BranchGroupID", group.ToString());
        }

        if (!string.IsNullOrEmpty(type))
        {
            // For an upload to a plan, the list is limited to the courses linked to that plan. A
            // plan with no courses adds no course filter.
            if ("talnoza_uploadtoplan".Equals(type))
            {
                string planID = Request.Form["planID"];
                List<int> courseIDs = TALNOZA_GetCourseByPlanID(planID);
                if (courseIDs.Count > 0)
                {
                    searchArgs.Add("CourseIDs", Util.Join(courseIDs));
                }
            }
        }

        bool haveAdminRights = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERADMIN);
        if (haveAdminRights)
        {
            searchArgs.Add("AdminUserID", userID.ToString());
        }
        else
        {
            bool canCreateCreateItemPapperRight = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERCREATE);
            if (canCreateCreateItemPapperRight)
            {
                searchArgs.Add("CreateID", userID.ToString());
            }
            else
            {
                Logger.Log(Logger.LEVEL.ERROR, "papers.ashx>GetPaperList", "权限不足的非法请求，FORM:" + Request.Form);
                return;
            }
        }

        // When courseid is empty, paperID limits the list to that paper's courses. A missing
        // paperID converts to 0 and adds no filter.
        int paperID = Convert.ToInt32(Request.Form["paperID"]);//==》用于驳回的
        string courseID = Request.Form["courseid"];
        if (String.IsNullOrEmpty(courseID))
        {
            if (paperID > 0)
            {
                List<int> courseIDs = PaperManager.GetCourseIDsByPaperID(paperID);
                courseID = Util.Join(courseIDs);
                searchArgs.Add("CourseIDs", courseID);
            }
        }
        else
        {
            searchArgs.Add("CourseIDs", courseID);
        }

        string paperName = Request.Form["paperName"];
        if (!String.IsNullOrEmpty(paperName))
        {
            searchArgs.Add("paperName", paperName);
        }

        string from = Request.Form["create_begin"];
        string to = Request.Form["create_end"];
        List<COURSE> courses = COURSEManager.GetAllCourses();


        if (!string.IsNullOrEmpty(from))
        {
            searchArgs.Add("from", from);
        }

        if (!string.IsNullOrEmpty(to))
        {
            searchArgs.Add("to", to);
        }

        string author = Request.Form["author"];
        if (!string.IsNullOrEmpty(author))
        {
            searchArgs.Add("author", author);
        }

        List<PAPER> paperList = PaperManager.SearchPapers(searchArgs);

        List<int> paperIDs = new List<int>();
        foreach (PAPER paper in paperList)
        {
            paperIDs.Add(paper.PaperID);
        }

        // Holds one state row per paper with exam counts and times. Every listed paper needs a
        // row, because rows[0] is read below.
        DataTable paperStates = BatcVolumeSetManager.GetPaperStateInfo(paperIDs);


        #region 上报模式的处理
        // With the TALNOZAPlugin setting, the IDs of listed papers that have an upload record are
        // collected so that their status can be shown as uploaded. The IN list is built from
        // integer paper IDs only.
        string pluginName = ConfigManager.GetConfig("PluginName");
        List<int> talnoza_uploadPaper = new List<int>();
        if ("TALNOZAPlugin".Equals(pluginName))
        {
            IDBHelper pHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            if (paperIDs.Count > 0)
            {
                string sql2 = "select paperid from talnoza_uploadpaper_record where paperid in (" + Util.Join(paperIDs) + ")";
                pHelper.Fill(dt, sql2);
                foreach (DataRow dr in dt.Rows)
                {
                    int paperid = Convert.ToInt32(dr["paperid"]);
                    talnoza_uploadPaper.Add(paperid);
                }
            }
        }

        #endregion

        List<JsonObject> reData = new List<JsonObject>();
        foreach (PAPER paper in paperList)
        {

            JsonObject pJson = new JsonObject();
            pJson.setAttribute("paperID", paper.PaperID);
            pJson.setAttribute("PaperDesignID", paper.PaperDesign.PaperDesignID);
            pJson.setAttribute("paperName", paper.Name);
            pJson.setAttribute("publishDate", paper.DateUsed.ToString());
            pJson.setAttribute("CreatePaperDate", paper.Created.ToString());
            pJson.setAttribute("lastupdated", paper.LastUpdated.ToString("yyyy-MM-dd HH:mm:ss"));

            DataRow[] rows = paperStates.Select("paperID=" + paper.PaperID + "");
            bool isSelectedCourseDesign = false;

            string[] courseIDs = null;
            string joinCouseName = string.Empty;



            if (paper.PaperDesign.Subject == null)
            {
                pJson.setAttribute("paperSubject", "");
            }
            else
            {
                pJson.setAttribute("paperSubject", paper.PaperDesign.Subject.Name);
            }

            // paperCourse is set only for papers whose Description has course IDs, and the course
            // names are appended with no separator.
            if (String.IsNullOrEmpty(paper.Description))
            {

            }
            else
            {

                courseIDs = paper.Description.Split(',');
                for (int i = 0; i < courseIDs.Length; i++)
                {
                    COURSE course = courses.Find(c_temp => c_temp.CourseID == Convert.ToInt32(courseIDs[i]));
                    if (course != null)
                    {
                        joinCouseName += course.Name;
                    }
                }

                pJson.setAttribute("paperCourse", joinCouseName);

            }

            if (paper.PaperDesign == null)
            {
                pJson.setAttribute("scoreSetting", "");
            }
            else
            {
                pJson.setAttribute("scoreSetting", paper.PaperDesign.Score);
            }

            if (isSelectedCourseDesign)
            {
                pJson.setAttribute("paperPwd", "");
            }
            else
            {
                // The password itself is never sent; the row only carries a marker that one
                // exists.
                pJson.setAttribute("paperPwd", String.IsNullOrEmpty(paper.Pwd) ? "" : "[密]");
            }

            bool beginTest = false;
            // TestCount, StudentCount, AnswerCount and MarkCount are cast straight to int, so
            // these columns must hold non-null integers.
            int alltCount = (int)rows[0]["TestCount"];
            int alltStudents = (int)rows[0]["StudentCount"];
            int TestStudents = (int)rows[0]["AnswerCount"];
            int markCount = (int)rows[0]["MarkCount"];

            //考试时间
            DateTime TestBeginTime = Convert.ToDateTime(DBUtil.DB2Value(rows[0]["TestBeginTime"], DateTime.Now));
            DateTime TestEndTime = Convert.ToDateTime(DBUtil.DB2Value(rows[0]["TestEndTime"], DateTime.Now));
            int beginFlag = Convert.ToInt32(DBUtil.DB2Value(rows[0]["BeginTestFlag"], 0));
            int alreadyTest = Convert.ToInt32(DBUtil.DB2Value(rows[0]["AlreadyTest"], 0));
            DateTime currentDateTime = DateTime.Now;

            // studentsCount reads answered over total, for example "12/30".
            pJson.setAttribute("studentsCount", TestStudents + "/" + alltStudents);
            pJson.setAttribute("testCount", alltCount);
            // The status label is decided in this order: no arrangement, no students, before the
            // start, running, and after the end, split by answer and mark counts. Times are
            // compared strictly, so a current time exactly equal to the begin or end time falls
            // into the unknown branch. After the end, a mark count above the answer count matches
            // no branch and leaves the label empty.
            String examSateStr = String.Empty;

            //未排考
            if (alltCount == 0)
            {
                examSateStr = "未排考";
                examSateStr = "<SPAN style=\"color:red\">" + examSateStr + "</SPAN>";
            }
            else
            {
                //无考生
                if (alltStudents == 0)
                {
                    examSateStr = "无考生";
                    examSateStr = "<SPAN style=\"color:red\">" + examSateStr + "</SPAN>";
                }
                else
                {
                    //未开考
                    if (DateTime.Compare(currentDateTime, TestBeginTime) < 0)
                    {
                        examSateStr = "未开考";
                    }
                    //考试中
                    else if (DateTime.Compare(currentDateTime, TestBeginTime) > 0 && DateTime.Compare(currentDateTime, TestEndTime) < 0)
                    {
                        examSateStr = "考试中";
                        examSateStr = "<SPAN style=\"color:blue\">" + examSateStr + "</SPAN>";
                    }
                    //已过期
                    else if (DateTime.Compare(currentDateTime, TestEndTime) > 0)
                    {
                        //未考试
                        if (TestStudents == 0)
                        {
                            examSateStr = "已过期";
                            examSateStr = "<SPAN style=\"color:gray\">" + examSateStr + "</SPAN>";
                        }
                        //未批改
                        else if (markCount == 0)
                        {
                            examSateStr = "未批改";
                            examSateStr = "<SPAN style=\"color:red\">" + examSateStr + "</SPAN>";
                        }
                        //仅批改部分
                        else if (markCount < TestStudents)
                        {
                            examSateStr = "批改中";
                            examSateStr = "<SPAN style=\"color:blue\">" + examSateStr + "</SPAN>";
                        }
                        //批改完成
                        else if (markCount == TestStudents)
                        {
                            examSateStr = "已批改";
                            examSateStr = "<SPAN style=\"color:green\">" + examSateStr + "</SPAN>";
                        }
                    }
                    else
                    {
                        //考试状态未知（异常状态）
                        examSateStr = "未知";
                        pJson.setAttribute("paperState", "未知");
                    }
                }
            }


            if ("TALNOZAPlugin".Equals(pluginName))
            {
                // For papers with an upload record, the uploaded label replaces whatever exam
                // status was chosen above.
                if (talnoza_uploadPaper.Contains(paper.PaperID))
                {
                    examSateStr = "已上报";
                    examSateStr = "<SPAN style=\"color:green\">" + examSateStr + "</SPAN>";
                }
            }

            pJson.setAttribute("examStatu", examSateStr);
            // examStatu and paperState carry the same HTML label.
            pJson.setAttribute("paperState", examSateStr);
            String paperAuthor = "";
            if (paper.CreateID > 0)
            {
                USERINFO userinfo = USERManager.GetUserById(paper.CreateID);

                // The author is shown as the creator's group names followed by the Chinese name.
                // An unknown user leaves it empty.
                string groupNames = GROUPUSERManager.GetGroupNames(paper.CreateID, false);
                if (userinfo != null)
                {
                    paperAuthor = groupNames + userinfo.ChineseName;
                }
            }
            pJson.setAttribute("author", paperAuthor);


            reData.Add(pJson);
        }

        JsonObject re = new JsonObject();
        re.setAttribute("success", true);
        re.setAttribute("data", reData);

        Response.Write(re.ToString());

    }

    /// <summary>
    /// Describes a paper design's generation rules as an HTML table in "desc". Content is produced
    /// only in test mode 3, for the 题型题量 and 章节题型 design types whose rules are a JSON array; every
    /// other mode or type returns an empty desc. Exceptions are logged, and the method returns
    /// false without writing a response.
    /// </summary>
    private bool LoadTestGenInformation()
    {

        try
        {
            string data = Request["data"];
            Logger.Log(Logger.LEVEL.ERROR, "调试", "data:" + data);

            // The JsonObject constructor parses the posted text. testmode picks the mode, and
            // relation_paperid picks the paper whose design is described.
            JsonObject dataJson = new JsonObject(data);
            int testMode = Convert.ToInt32(dataJson.getAttribute("testmode"));
            int sourcePaperID = Convert.ToInt32(dataJson.getAttribute("relation_paperid"));

            StringBuilder resultStr = new StringBuilder();


            JsonObject re = new JsonObject();

            // Mode 3 reads the design of the related paper; its RulesUsed text decides the table
            // by its first character, "[" for JSON rules.
            if (testMode == 3)
            {//题型模式
                PAPERDESIGN design = PAPERDESIGNManager.GetpaperDesignBypaperID(sourcePaperID);
                string rules = design.RulesUsed;

                // Each rule gives fpid, count and mark and becomes one row with the partition
                // name, the count and the mark per problem to two decimals. A rule whose fpid is
                // not in the type partition cache is logged and left out.
                if (design.PaperType == (int)PAPERDESIGN.enumPaperType.题型题量 && design.RulesUsed.StartsWith("["))
                {//题型模式

                    resultStr.AppendLine("<table class=\"layui-table\">");
                    resultStr.AppendLine("<tr><th>题型</th><th>题数</th><th>每题分值</th></tr>");

                    JsonArray jaRules = JsonTextParser.ParseText(design.RulesUsed) as JsonArray;
                    Random random = new Random();

                    for (int i = 0; i < jaRules.Items.Count; i++)
                    {
                        int fpid = 0;
                        JsonObject rule = (JsonObject)jaRules.Items[i];
                        fpid = Convert.ToInt32(rule.getAttribute("fpid"));


                        int count = Convert.ToInt32(rule.getAttribute("count"));

                        double mark = Convert.ToDouble(rule.getAttribute("mark"));

                        List<FEATUREPARTITION> typePartitions = CacheManager.GetCache_TYPE_PARTITIONS();
                        FEATUREPARTITION item = typePartitions.Find(fptemp => fptemp.FeaturepartitionID == fpid);
                        if (item != null)
                        {
                            resultStr.AppendLine("<tr><td>" + item.Name + "</td><td>" + count + "</td><td>" + mark.ToString("0.00") + "</td></tr>");
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "SoldaZa.LoadTestGenInformation", "找不到题型:" + fpid);
                        }

                    }

                    resultStr.AppendLine("</table>");
                }
                else if (design.PaperType == (int)PAPERDESIGN.enumPaperType.章节题型 && design.RulesUsed.StartsWith("["))
                {//综合模式
                    Dictionary<int, double> allProblems = new Dictionary<int, double>();
                    JsonTextParser parser = new JsonTextParser();
                    JsonArray jaRules = JsonTextParser.ParseText(design.RulesUsed) as JsonArray;

                    //列名称集合首行数组
                    DataTable dt = new DataTable();
                    //列名称集合
                    string headerRow = "";
                    //循环章
                    int conNum = 0;
                    // One row per chapter rule, with one cell per partition showing
                    // "count题,total分", where total is count times point; for example, 5 problems
                    // at 2 points give "5题,10分". A zero count leaves a blank cell.
                    resultStr.AppendLine("<table class=\"layui-table\">");
                    foreach (object ruleItem in jaRules.Items)
                    {
                        conNum++;
                        JsonObject ruleJson = ruleItem as JsonObject;
                        int courseID = 0;
                        int conID = 0;
                        //章名
                        string conttr = "";
                        if (ruleJson.ContainsKey("courseID"))
                        {
                            courseID = Convert.ToInt32(ruleJson.getAttribute("courseID"));
                        }
                        else
                        {
                            conID = Convert.ToInt32(ruleJson.getAttribute("contentID"));
                        }
                        JsonArray partitions = ruleJson.getAttribute("partitions") as JsonArray;
                        string chapterRow = "<tr>";
                        //行名称拼接
                        headerRow = "<tr>";
                        //一行题型
                        foreach (object partitionItem in partitions.Items)
                        {
                            int fpid = 0;

                            JsonObject partition = partitionItem as JsonObject;
                            fpid = Convert.ToInt32(partition.getAttribute("fpid"));
                            int countRules = Convert.ToInt32(partition.getAttribute("count"));
                            decimal markLocal = Convert.ToDecimal(partition.getAttribute("point"));

                            //本章一种题型的总分
                            int countM = 0;//总数

                            decimal markM = markLocal * countRules;//总分
                            List<FEATUREPARTITION> typePartitions = CacheManager.GetCache_TYPE_PARTITIONS();
                            FEATUREPARTITION item = typePartitions.Find(fptemp => fptemp.FeaturepartitionID == fpid);
                            if (item != null)
                            {
                                //题型名称及分值
                                headerRow += "<th>" + item.Name + "(每题" + markLocal + "分)</th>";
                            }
                            else
                            {
                                Logger.Log(Logger.LEVEL.ERROR, "SoldaZa.LoadTestGenInformation", "找不到题型:" + fpid);
                            }
                            if (countRules == 0)
                            {
                                chapterRow += "<td>&nbsp;</td>";
                            }
                            else
                            {
                                //本章本题型的数量和分数
                                chapterRow += "<td>" + countRules + "题," + markM + "分</td>";
                            }

                        }
                        chapterRow += ("</tr>");
                        headerRow += ("</tr>");
                        // The header row of partition names is rebuilt for every rule but written
                        // only once, from the first rule. The columns line up only when every rule
                        // lists the same partitions in the same order.
                        if (conNum == 1)
                        {
                            resultStr.AppendLine(headerRow);
                        }
                        resultStr.AppendLine(chapterRow);
                    }
                    resultStr.AppendLine("</table>");

                }
                else if (design.PaperType == 1 && design.RulesUsed.StartsWith("<"))
                {//抽取模式
                }
                else if (design.PaperType == (int)PAPERDESIGN.enumPaperType.按百分比式 && design.RulesUsed.StartsWith("<"))
                {//章节模式
                }
            }
            else if (testMode == 0)
            {

                //0：手动组题
            }
            else if (testMode == 1)//分卷模式
            {

            }
            else if (testMode == 2)//复合模式
            {

            }
            else if (testMode == 4)//切取模式
            {

            }


            re.setAttribute("desc", resultStr.ToString());
            re.setAttribute("success", true);

            Response.Write(re.ToString());
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "this", ex.Message + ex.StackTrace);
            return false;
        }
    }

    /// <summary>
    /// Builds the same list as GetPaperList but with a different scope. A creator is limited
    /// through the "Created" key rather than "CreateID". CourseIDs is always added, taken from
    /// paperID's courses when courseid is empty. There is no plan filter and no upload status.
    /// </summary>
    private void GetPaperListByComparePaperID()
    {
        int userID = Convert.ToInt32(Session["LoginUserID"]);
        Dictionary<string, string> searchArgs = new Dictionary<string, string>();
        int group = CacheManager.GetCache_UserInfo(userID).BranchGroupID;
        if (group > 0)
        {
            searchArgs.Add("BranchGroupID", group.ToString());
        }
        bool haveAdminRights = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERADMIN);
        if (haveAdminRights)
        {
            searchArgs.Add("AdminUserID", userID.ToString());
        }
        else
        {
            bool canCreateCreateItemPapperRight = Right.GetRightItem(userID, (int)RIGHTITEM.PAPERCREATE);
            if (canCreateCreateItemPapperRight)
            {
                searchArgs.Add("Created", userID.ToString());
            }
            else
            {
                Logger.Log(Logger.LEVEL.ERROR, "papers.ashx>GetPaperList", "权限不足的非法请求，FORM:" + Request.Form);
                return;
            }
        }


        int paperID = Convert.ToInt32(Request.Form["paperID"]);//==》用于驳回的
        string courseID = Request.Form["courseid"];
        if (String.IsNullOrEmpty(courseID))
        {
            List<int> courseIDs = PaperManager.GetCourseIDsByPaperID(paperID);
            courseID = Util.Join(courseIDs);
        }
        searchArgs.Add("CourseIDs", courseID);
        string paperName = Request.Form["paperName"];
        if (!String.IsNullOrEmpty(paperName))
        {
            searchArgs.Add("paperName", paperName);
        }

        string from = Request.Form["create_begin"];
        string to = Request.Form["create_end"];
        List<COURSE> courses = COURSEManager.GetAllCourses();


        if (!string.IsNullOrEmpty(from))
        {
            searchArgs.Add("from", from);
        }

        if (!string.IsNullOrEmpty(to))
        {
            searchArgs.Add("to", to);
        }

        string author = Request.Form["author"];
        if (!string.IsNullOrEmpty(author))
        {
            searchArgs.Add("author", author);
        }

        List<PAPER> paperList = PaperManager.SearchPapers(searchArgs);

        List<int> paperIDs = new List<int>();
        foreach (PAPER paper in paperList)
        {
            paperIDs.Add(paper.PaperID);
        }

        DataTable paperStates = BatcVolumeSetManager.GetPaperStateInfo(paperIDs);



        List<JsonObject> reData = new List<JsonObject>();
        foreach (PAPER paper in paperList)
        {

            JsonObject pJson = new JsonObject();
            pJson.setAttribute("paperID", paper.PaperID);
            pJson.setAttribute("PaperDesignID", paper.PaperDesign.PaperDesignID);
            pJson.setAttribute("paperName", paper.Name);
            pJson.setAttribute("publishDate", paper.DateUsed.ToString());
            pJson.setAttribute("CreatePaperDate", paper.Created.ToString());
            pJson.setAttribute("lastupdated", paper.LastUpdated.ToString("yyyy-MM-dd HH:mm:ss"));

            DataRow[] rows = paperStates.Select("paperID=" + paper.PaperID + "");
            bool isSelectedCourseDesign = false;

            string[] courseIDs = null;
            string joinCouseName = string.Empty;



            if (paper.PaperDesign.Subject == null)
            {
                pJson.setAttribute("paperSubject", "");
            }
            else
            {
                pJson.setAttribute("paperSubject", paper.PaperDesign.Subject.Name);
            }

            if (String.IsNullOrEmpty(paper.Description))
            {

            }
            else
            {

                courseIDs = paper.Description.Split(',');
                for (int i = 0; i < courseIDs.Length; i++)
                {
                    COURSE course = courses.Find(c_temp => c_temp.CourseID == Convert.ToInt32(courseIDs[i]));
                    if (course != null)
                    {
                        joinCouseName += course.Name;
                    }
                }

                pJson.setAttribute("paperCourse", joinCouseName);

            }

            if (paper.PaperDesign == null)
            {
                pJson.setAttribute("scoreSetting", "");
            }
            else
            {
                pJson.setAttribute("scoreSetting", paper.PaperDesign.Score);
            }

            if (isSelectedCourseDesign)
            {
                pJson.setAttribute("paperPwd", "");
            }
            else
            {
                pJson.setAttribute("paperPwd", String.IsNullOrEmpty(paper.Pwd) ? "" : "[密]");
            }

            bool beginTest = false;
            int alltCount = (int)rows[0]["TestCount"];
            int alltStudents = (int)rows[0]["StudentCount"];
            int TestStudents = (int)rows[0]["AnswerCount"];
            int markCount = (int)rows[0]["MarkCount"];

            //考试时间
            DateTime TestBeginTime = Convert.ToDateTime(DBUtil.DB2Value(rows[0]["TestBeginTime"], DateTime.Now));
            DateTime TestEndTime = Convert.ToDateTime(DBUtil.DB2Value(rows[0]["TestEndTime"], DateTime.Now));
            int beginFlag = Convert.ToInt32(DBUtil.DB2Value(rows[0]["BeginTestFlag"], 0));
            int alreadyTest = Convert.ToInt32(DBUtil.DB2Value(rows[0]["AlreadyTest"], 0));
            DateTime currentDateTime = DateTime.Now;

            pJson.setAttribute("studentsCount", TestStudents + "/" + alltStudents);
            pJson.setAttribute("testCount", alltCount);
            String examSateStr = String.Empty;

            //未排考
            if (alltCount == 0)
            {
                examSateStr = "未排考";
                examSateStr = "<SPAN style=\"color:red\">" + examSateStr + "</SPAN>";
            }
            else
            {
                //无考生
                if (alltStudents == 0)
                {
                    examSateStr = "无考生";
                    examSateStr = "<SPAN style=\"color:red\">" + examSateStr + "</SPAN>";
                }
                else
                {
                    //未开考
                    if (DateTime.Compare(currentDateTime, TestBeginTime) < 0)
                    {
                        examSateStr = "未开考";
                    }
                    //考试中
                    else if (DateTime.Compare(currentDateTime, TestBeginTime) > 0 && DateTime.Compare(currentDateTime, TestEndTime) < 0)
                    {
                        examSateStr = "考试中";
                        examSateStr = "<SPAN style=\"color:blue\">" + examSateStr + "</SPAN>";
                    }
                    //已过期
                    else if (DateTime.Compare(currentDateTime, TestEndTime) > 0)
                    {
                        //未考试
                        if (TestStudents == 0)
                        {
                            examSateStr = "已过期";
                            examSateStr = "<SPAN style=\"color:gray\">" + examSateStr + "</SPAN>";
                        }
                        //未批改
                        else if (markCount == 0)
                        {
                            examSateStr = "未批改";
                            examSateStr = "<SPAN style=\"color:red\">" + examSateStr + "</SPAN>";
                        }
                        //仅批改部分
                        else if (markCount < TestStudents)
                        {
                            examSateStr = "批改中";
                            examSateStr = "<SPAN style=\"color:blue\">" + examSateStr + "</SPAN>";
                        }
                        //批改完成
                        else if (markCount == TestStudents)
                        {
                            examSateStr = "已批改";
                            examSateStr = "<SPAN style=\"color:green\">" + examSateStr + "</SPAN>";
                        }
                    }
                    else
                    {
                        //考试状态未知（异常状态）
                        examSateStr = "未知";
                        pJson.setAttribute("paperState", "未知");
                    }
                }
            }

            pJson.setAttribute("examStatu", examSateStr);
            pJson.setAttribute("paperState", examSateStr);
            String paperAuthor = "";
            if (paper.CreateID > 0)
            {
                USERINFO userinfo = USERManager.GetUserById(paper.CreateID);

                string groupNames = GROUPUSERManager.GetGroupNames(paper.CreateID, false);

                if (userinfo != null)
                {

                    paperAuthor = groupNames + userinfo.ChineseName;

                }
            }
            pJson.setAttribute("author", paperAuthor);


            reData.Add(pJson);
        }

        JsonObject re = new JsonObject();
        re.setAttribute("success", true);
        re.setAttribute("data", reData);

        Response.Write(re.ToString());
    }

    /// <summary>
    /// Returns the attribute form of the paper being created or edited. For an existing paper it
    /// checks access and copies the paper's values into the session only when paperDesignName is
    /// not there yet. For a new paper it relies on values already in the session. It then reads
    /// name, dates, scores and password back from the session and adds plugin fields, the share
    /// password and whether the branch allows paper passwords.
    /// </summary>
    private void LoadPaperAttributes()
    {
        string pluginName = ConfigManager.GetConfig("PluginName");
        string curpaperID = Request["paperID"];
        //是否是修改，修改则读取试卷信息，否则
        int paperID = 0;
        if (!string.IsNullOrEmpty(curpaperID))
        {
            paperID = Convert.ToInt32(Request["paperID"]);
        }
        int userid = LoginChecker.GetUserID(); ;
        //非修改的情况
        int courseID = 0;




        if (paperID > 0)
        {
            // 权限校验

            bool canAccess = AccessController.CheckAccess(userid, "paper", paperID);
            if (!canAccess)
            {
                JsonObject failResult = new JsonObject();
                failResult["success"] = false;
                failResult["msg"] = "对试卷没有操作权限！";
                Response.Write(failResult.ToString());
                return;
            }

            PAPER paper = PaperManager.GetPaper(paperID);

            // Values that SavePaperAttributes already put in the session take priority over the
            // stored paper.
            if (Session["paperDesignName"] == null)
            {
                Session["paperDesignName"] = paper.Name;
                Session["publishDate"] = paper.DateUsed;

                Session["timeAllocated"] = paper.TimeAllocated;
                Session["passingScore"] = paper.PassingScore;
                Session["totalScore"] = paper.TotalScore;

                Session["paperPassword"] = paper.Pwd;
            }

            string courseIDs = paper.Description;
            string[] courseArr = courseIDs.Split(',');
            // The first course ID in Description picks the course used for the BRALELOR paper code
            // list. An empty Description makes Convert.ToInt32 throw.
            courseID = Convert.ToInt32(courseArr[0]);
            // Ext properties always come from the stored paper, even when the other values come
            // from the session.
            Session["paperExtProperties"] = paper.ExtProperties;

        }
        else
        {
            Session["paperExtProperties"] = "";
            //对于AHMU_TemplateID 的处理
            if ("BRALELORPlugin".Equals(pluginName))
            {
                // When the session holds BRALELOR_TemplateID, the new paper's ext properties start
                // as an object with bralelor_templateid set to that ID.
                if (Session["BRALELOR_TemplateID"] != null)
                {
                    Session["paperExtProperties"] = "{\"bralelor_templateid\":\"" + Session["BRALELOR_TemplateID"] + "\"}";
                }
            }


            // For a new paper, the course is the first entry of the session's comma-separated
            // courseIDs.
            string courseIDs = Convert.ToString(Session["courseIDs"]);
            string[] courseArr = courseIDs.Split(',');
            courseID = Convert.ToInt32(courseArr[0]);

        }

        // All these session values must exist, because ToString on a missing one throws. The name
        // is URL-decoded before it is returned.
        string papername = System.Web.HttpUtility.UrlDecode(Session["paperDesignName"].ToString());
        string publishdate = Session["publishDate"].ToString();
        string timeAllocated = Session["timeAllocated"].ToString();
        string passingScore = Session["passingScore"].ToString();
        string paperpass = Session["paperPassword"].ToString();
        string totalScore = Session["totalScore"].ToString();

        String paperextProperties = "";
        if (Session["paperExtProperties"] != null)
        {
            paperextProperties = Convert.ToString(Session["paperExtProperties"]);
        }
        // With no ext properties, BELSATOPlugin gets an object with empty fields, so the
        // getAttribute(...).ToString() calls below find every key. The other plugins read through
        // GetString, which accepts missing keys.
        if (String.IsNullOrEmpty(paperextProperties))
        {
            if ("BELSATOPlugin".Equals(pluginName))
            {
                paperextProperties = "{\"coursecode\":\"\",\"category\":\"\",\"grade\":\"\",\"target\":\"\",\"time\":\"\"}";
            }
            else
            {
                paperextProperties = "{}";

            }
        }

        JsonObject results = new JsonObject();

        JsonObject data = new JsonObject();

        data.setAttribute("name", papername);
        data.setAttribute("password", paperpass);
        data.setAttribute("totalscore", totalScore);
        data.setAttribute("passingscore", passingScore);

        data.setAttribute("publishdate", Convert.ToDateTime(publishdate).ToString("yyyy-MM-dd HH:mm:ss"));
        data.setAttribute("timeAllocated", timeAllocated);

        //读取额外的参数属性设置
        JsonObject jExtProperties = new JsonObject(paperextProperties);
        // Only the block for the configured plugin runs, so the form carries only that plugin's
        // extra fields.
        if ("BELSATOPlugin".Equals(pluginName))
        {
            data.setAttribute("belsato_coursecode", jExtProperties.getAttribute("coursecode").ToString());
            data.setAttribute("belsato_category", jExtProperties.getAttribute("category").ToString());
            data.setAttribute("belsato_grade", jExtProperties.getAttribute("grade").ToString());
            data.setAttribute("belsato_target", jExtProperties.getAttribute("target").ToString());
        }
        //TALNOZA
        else if ("TALNOZAPlugin".Equals(pluginName))
        {
            data.setAttribute("txt_classname", GetString(jExtProperties.getAttribute("classname")));
        }
        else if ("BRALELORPlugin".Equals(pluginName))
        {
            string bralelor_templateid = GetString(jExtProperties.getAttribute("bralelor_templateid"));

            data.setAttribute("bralelor_templateid", bralelor_templateid);

            string bralelor_papercode = GetString(jExtProperties.getAttribute("bralelor_papercode"));
            string bralelor_method = GetString(jExtProperties.getAttribute("bralelor_method"));
            string bralelor_examtype = GetString(jExtProperties.getAttribute("bralelor_examtype"));
            string bralelor_category = GetString(jExtProperties.getAttribute("bralelor_category"));
            string bralelor_paperabc = GetString(jExtProperties.getAttribute("bralelor_paperabc"));

            data.setAttribute("bralelor_papercode", bralelor_papercode);
            data.setAttribute("bralelor_method", bralelor_method);
            data.setAttribute("bralelor_examtype", bralelor_examtype);
            data.setAttribute("bralelor_category", bralelor_category);
            data.setAttribute("bralelor_paperabc", bralelor_paperabc);

            // Only the BRALELOR form also receives the list of exam codes for the paper's first
            // course.
            JsonArray list_bralelor_papercode = BRALELOR_GetPaperCodeList(courseID);
            results.setAttribute("list_bralelor_papercode", list_bralelor_papercode);

            Logger.Log(Logger.LEVEL.ERROR, "PapersHandler.cs", "调试，bralelor_templateid:" + bralelor_templateid);
        }
        else
        {

        }
        data.setAttribute("sharepassword", "");
        // The share password is always sent here, since access was checked above for an existing
        // paper.
        if (jExtProperties.ContainsKey("sharepassword"))
        {
            data.setAttribute("sharepassword", jExtProperties.getAttribute("sharepassword").ToString());
        }


        //需要从业务级别获取是否启用该功能
        USERINFO loginUser = CacheManager.GetCache_UserInfo(userid);
        int branchID = loginUser.BranchGroupID;
        // The branch setting OpenSettingPaperPWD decides IsPaperPWD, with false passed as the
        // default.
        bool isSettingPaperPWD = ConfigManager.Convert2Boolean(ConfigManager.GetBranchConfig(branchID, "OpenSettingPaperPWD"), false);

        results.setAttribute("success", true);
        results.setAttribute("code", 1);
        results.setAttribute("data", data);
        results.setAttribute("IsPaperPWD", isSettingPaperPWD);//是否启用试卷密码

        results.setAttribute("PluginName", pluginName);
        Response.Write(results.ToString());

    }


    /// <summary>
    /// Lists the Exam_Code of each bralelor_nq_exambatch row whose course_code equals the course's
    /// CourseCode. No match gives an empty array.
    /// </summary>
    private JsonArray BRALELOR_GetPaperCodeList(int courseID)
    {
        JsonArray re = new JsonArray();

        string sql = "  select Exam_Code from bralelor_nq_exambatch e inner join course c on e.course_code=c.CourseCode "
            + " where c.courseID=@courseID";
        IDBHelper helper = DBUtil.GetInstance();

        DataTable examBatches = new DataTable();
        helper.Fill(examBatches, sql, helper.MakeInParam("courseID", courseID));
        foreach (DataRow dr in examBatches.Rows)
        {
            string code = dr["exam_Code"].ToString();
            re.Add(code);
        }

        return re;

    }

    /// <summary>
    /// 把试卷的试题（无paperID时为按当前出题规则生成、尚未保存的试卷）载入调整试卷各步骤所用的Session表
    /// </summary>
    private void LoadPaperProblems()
    {
        // A positive paperID loads the saved paper's problem XML. Otherwise a paper is generated
        // now from the design settings kept in the session.
        int paperID = Convert.ToInt32(Request["paperID"]);
        string paperXml;
        if (paperID > 0)
        {
            PAPER paper = PaperManager.GetPaper(paperID);
            paperXml = paper.Problems;
            // Only the saved-paper branch sets sumWeight and subID in the session.
            Session["sumWeight"] = paper.PaperDesign.Weight;
            Session["subID"] = paper.PaperDesign.SubjectID.ToString();
        }
        else
        {
            PAPERDESIGN paperDesign = new PAPERDESIGN();
            paperDesign.PaperType = Convert.ToInt32(Session[SessionList.PA_DE_PaperType]);
            paperDesign.ContentsUsed = Session[SessionList.courseXML].ToString();
            // 章节题型 designs read their rules from PA_DE_ContentTypeSettings; every other type reads
            // PA_DE_TypeSettings. The course selection comes from courseXML, which must be in the
            // session.
            paperDesign.RulesUsed = Convert.ToString(Session[paperDesign.PaperType == (int)PAPERDESIGN.enumPaperType.章节题型 ? SessionList.PA_DE_ContentTypeSettings : SessionList.PA_DE_TypeSettings]);
            paperXml = StudentPaperCreator.BuildPaperFromProblemDic(Nature.BLL.TestGen.PAPERCreator.CreatePaperByTemplate(paperDesign));
        }

        DataTable problems = new DataTable();
        problems.Columns.Add("Index", typeof(int));
        problems.Columns.Add("Mark", typeof(double));
        problems.Columns.Add("ProblemID", typeof(int));
        problems.Columns.Add("Details", typeof(string));
        problems.Columns.Add("FeaturePartitionID", typeof(int));
        problems.Columns.Add("ProblemGroupID", typeof(int));
        // ProblemID is the primary key, so a paper that lists the same problem twice throws
        // ConstraintException when its rows are added.
        problems.PrimaryKey = new DataColumn[] { problems.Columns["ProblemID"] };
        DataTable groups = new DataTable();
        groups.Columns.Add("ProblemGroupID", typeof(int));
        groups.Columns.Add("Preamble", typeof(string));
        groups.Columns.Add("problemHierarchy", typeof(string));

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(paperXml);
        foreach (XmlElement problem in doc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM"))
        {
            // A problem without EXT/@FeaturePartitionID gets partition 0, and Math.Max turns
            // negative GROUPID values into 0. INDEX, MARK, ID and GROUPID must be present and
            // numeric, or the conversions throw.
            XmlNode featurePartitionID = problem.SelectSingleNode("EXT/@FeaturePartitionID");
            problems.Rows.Add(Convert.ToInt32(problem.GetAttribute("INDEX")), Convert.ToDouble(problem.GetAttribute("MARK")), Convert.ToInt32(problem.GetAttribute("ID")),
                problem.OuterXml, featurePartitionID == null ? 0 : Convert.ToInt32(featurePartitionID.Value), Math.Max(0, Convert.ToInt32(problem.GetAttribute("GROUPID"))));
        }
        foreach (XmlElement group in doc.DocumentElement.SelectNodes("GROUPS/GROUP"))
        {
            XmlElement hierarchy = group["PROBLEMS"];
            // Preamble is the outer XML of the group's first child node, and problemHierarchy is
            // the outer XML of its PROBLEMS child, or empty when there is none.
            groups.Rows.Add(Convert.ToInt32(group.GetAttribute("ID")), group.FirstChild.OuterXml, hierarchy == null ? "" : hierarchy.OuterXml);
        }

        // These tables are the working copy that ModifyPartition and the later adjust steps edit.
        // DelProblems and DelProblemGroups start as empty tables with the same columns, because
        // Clone copies only the schema.
        Session["SelectedProblems"] = problems;
        Session["SelectedProblemGroups"] = groups;
        Session["DelProblems"] = problems.Clone();
        Session["DelProblemGroups"] = groups.Clone();

        Response.Write(JsonUtil.JSONTRUE);
    }

    /// <summary>
    /// Takes the attribute form, builds the ext properties for the configured plugin, and saves
    /// everything to the database only for an existing paper. In every case it stores the values in
    /// the session for LoadPaperAttributes and the later creation steps. Without data it only
    /// answers success.
    /// </summary>
    private void SavePaperAttributes()
    {
        string curpaperID = Request["paperID"];

        int paperID = 0;
        if (!string.IsNullOrEmpty(curpaperID))
        {
            paperID = Convert.ToInt32(Request["paperID"]);
        }

        string data = Request["data"];
        if (!String.IsNullOrEmpty(data))
        {
            JsonObject jData = new JsonObject(data);

            string name = jData.getAttribute("name").ToString();
            string password = jData.getAttribute("password").ToString();
            // Scores, publish date and time allowed must parse, or Convert throws and
            // ProcessRequest reports the error.
            decimal totalscore = Convert.ToDecimal(jData.getAttribute("totalscore").ToString());
            decimal passingScore = Convert.ToDecimal(jData.getAttribute("passingscore").ToString());
            DateTime publish_date = Convert.ToDateTime(jData.getAttribute("publishdate").ToString());
            int timeAllocated = Convert.ToInt32(jData.getAttribute("timeAllocated").ToString());

            string codeTxt = "";
            string ext = String.Empty;

            JsonObject dExt = new JsonObject(ext);
            string pluginName = ConfigManager.GetConfig("PluginName");
            if ("BELSATOPlugin".Equals(pluginName))
            {
                string code = jData.getAttribute("belsato_coursecode").ToString();
                string category = jData.getAttribute("belsato_category").ToString();
                string grade = jData.getAttribute("belsato_grade").ToString();
                string target = jData.getAttribute("belsato_target").ToString();
                dExt.setAttribute("coursecode", code);
                dExt.setAttribute("category", category);
                dExt.setAttribute("grade", grade);
                dExt.setAttribute("target", target);

            }
            else if ("TALNOZAPlugin".Equals(pluginName))
            {
                string classname = GetString(jData.getAttribute("txt_classname"));

                dExt.setAttribute("classname", classname);
            }
            else if ("BRALELORPlugin".Equals(pluginName))
            {

                string bralelor_templateid = GetString(jData.getAttribute("bralelor_templateid"));

                string bralelor_papercode = GetString(jData.getAttribute("bralelor_papercode"));
                string bralelor_method = GetString(jData.getAttribute("bralelor_method"));
                string bralelor_examtype = GetString(jData.getAttribute("bralelor_examtype"));
                string bralelor_category = GetString(jData.getAttribute("bralelor_category"));
                string bralelor_paperabc = GetString(jData.getAttribute("bralelor_paperabc"));

                dExt.setAttribute("bralelor_templateid", bralelor_templateid);
                dExt.setAttribute("bralelor_papercode", bralelor_papercode);
                dExt.setAttribute("bralelor_method", bralelor_method);
                dExt.setAttribute("bralelor_examtype", bralelor_examtype);
                dExt.setAttribute("bralelor_category", bralelor_category);
                dExt.setAttribute("bralelor_paperabc", bralelor_paperabc);


            }
            else
            {

            }
            ext = dExt.ToString();

            // Only an existing paper is updated here; for a new paper the values are kept only in
            // the session.
            if (paperID > 0)
            {


                PaperManager.SavePaperProperties(paperID, name, password, totalscore, passingScore, publish_date, timeAllocated, codeTxt, codeTxt, ext);
            }

            Session["paperDesignName"] = name;
            Session["paperPassword"] = password;
            Session["publishDate"] = publish_date;
            Session["timeAllocated"] = timeAllocated;
            Session["passingScore"] = passingScore;
            Session["totalScore"] = totalscore;
            Session["paperExtProperties"] = ext;
            // These four are read through GetString, so a null value is stored as an empty string.
            Session["sumWeight"] = GetString(jData["sumWeight"]);
            Session["lockProblemsToDate"] = GetString(jData["lockProblemsToDate"]);
            Session["templateDeScription"] = GetString(jData["templateDescription"]);
            Session["description"] = GetString(jData["description"]);
        }

        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("code", 1);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// Same rule as GetNull: null becomes an empty string, and anything else becomes its ToString
    /// text.
    /// </summary>
    private string GetString(object value)
    {
        string re = string.Empty;
        if (value != null)
        {
            re = value.ToString();
        }

        return re;
    }

    /// <summary>
    /// 导出试卷的审核报表
    /// </summary>
    private void ExportPaperReviewTable()
    {
        // Fills ~/Template/PaperReviewTable_BB.docx with the semester of the paper's DateUsed and
        // with the course name and level from the approval form saved in ExtProperties, then sends
        // it as a download.
        int paperID = Convert.ToInt32(Request["paperID"]);

        //加载文件模板
        Document doc = null;

        doc = new Document(HttpContext.Current.Server.MapPath("~/Template") + "\\PaperReviewTable_BB.docx");

        PAPER paper = CacheManager.GetCache_Paper(paperID);

        string semester = PaperPreviewManager.GetSemesterName(paper.DateUsed.Value);

        // These underscore runs stay as blanks when no approval form has been saved. A saved form
        // must contain coursename and courselevel.
        string coursename = "________";
        string courselevel = "_______";


        string extProperties = PaperManager.GetExtProperties(paperID);
        if (!String.IsNullOrEmpty(extProperties))
        {
            JsonObject jExt = JsonTextParser.ParseText(extProperties) as JsonObject;
            coursename = jExt.getAttribute("coursename").ToString();
            courselevel = jExt.getAttribute("courselevel").ToString();

        }



        FindReplaceOptions opt2 = new FindReplaceOptions();
        opt2.MatchCase = false;
        // The placeholders are the $…$ words of the template, matched without regard to case.
        doc.Range.Replace("$学期$", GetNull(semester), opt2);

        doc.Range.Replace("$课程$", GetNull(coursename), opt2);
        doc.Range.Replace("$层次$", GetNull(courselevel), opt2);


        string basePath = Server.MapPath("~/Export");
        string exportFilePath = Path.Combine(basePath, "PaperReviewTable_BB_" + paperID + ".docx");

        doc.Save(exportFilePath);

        // The download uses the same fixed name as the approval form, while the server file name
        // carries the paper ID.
        ExportUtil.ExportServerFile("试卷审批单.docx", exportFilePath);

    }

    /// <summary>
    /// 导出试卷知识点审核表
    /// </summary>
    private void ExportPaperContentReviewTable()
    {

        // Builds a knowledge-point review sheet from ~/Template/PaperContentReviewTable.xlsx. It
        // has one row per level-0 content touched by the paper, with a count and score for each
        // question partition, the row total in column 3, and totals per partition in a summary
        // row.
        int paperID = Convert.ToInt32(Request["paperID"]);
        PAPER paper = CacheManager.GetCache_Paper(paperID);

        //step1:加载文件模板
        string templateFile = HttpContext.Current.Server.MapPath("~/Template") + "\\PaperContentReviewTable.xlsx";
        ExcelBuilder excelBuilder = new ExcelBuilder(templateFile);

        Worksheet sheet = excelBuilder.GetSheet("sheet1");

        Dictionary<int, ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperID);


        Dictionary<int, string> features = new Dictionary<int, string>();
        Dictionary<int, int> markCounter = new Dictionary<int, int>();
        Dictionary<int, decimal> markScore = new Dictionary<int, decimal>();

        //缓存抽取的知识点数量（为排序选用）
        Dictionary<int, JsonObject> summaryInfo = new Dictionary<int, JsonObject>();


        //step2:获取对应的知识点和题型的信息
        List<int> allpids = new List<int>();
        allpids.AddRange(problems.Keys);
        // Only level-0 contents count. A problem linked to two such contents is counted once under
        // each of them and twice in the partition totals.
        string sql = "select pc.contentid,problemid from problemscontents pc inner join content ct on pc.contentid=ct.contentid where ct.level=0 and  problemid in (" + Util.Join(allpids) + ")";


        IDBHelper helper = DBUtil.GetInstance();
        DataTable sqlData = new DataTable();

        helper.Fill(sqlData, sql);

        // For each content-problem pair, adds one problem and its mark to that content's entry for
        // the problem's partition, and to the totals in markCounter and markScore. features maps
        // partition ID to name, and its enumeration sets the column order in every later loop.
        foreach (DataRow dr in sqlData.Rows)
        {
            //知识点
            int contentid = Convert.ToInt32(dr["ContentID"]);

            JsonObject contentInfo = new JsonObject();
            JsonArray partitions = new JsonArray();

            if (summaryInfo.ContainsKey(contentid))
            {
                contentInfo = summaryInfo[contentid];
                partitions = contentInfo.getAttribute("partitions") as JsonArray;
            }
            else
            {
                contentInfo.setAttribute("id", contentid);
                contentInfo.setAttribute("name", CONTENTManager.GetContentByID(contentid).Name);
                contentInfo.setAttribute("partitions", partitions);
                summaryInfo.Add(contentid, contentInfo);
            }


            int problemID = Convert.ToInt32(dr["problemID"]);
            // Throws if the database links a problem that the cached paper does not hold.
            ProblemCache problem = problems[problemID];
            JsonObject targetPartition = null;
            foreach (object partitionItem in partitions.Items)
            {
                JsonObject partitionJson = partitionItem as JsonObject;

                int id = Convert.ToInt32(partitionJson.getAttribute("id"));
                if (id == problem.PartitionID)
                {
                    targetPartition = partitionJson;
                    break;
                }
            }

            int count = 0;
            Decimal mark = 0;
            if (targetPartition != null)
            {
                count = Convert.ToInt32(targetPartition.getAttribute("count"));
                mark = Convert.ToDecimal(targetPartition.getAttribute("mark"));
            }
            else
            {
                targetPartition = new JsonObject();
                targetPartition.setAttribute("id", problem.PartitionID);
                partitions.Add(targetPartition);
            }
            // Example: two 3-point problems of partition 7 under the same content leave count 2
            // and mark 6 in that content's partition 7 entry.
            count = count + 1;
            mark = mark + problem.Mark;

            targetPartition.setAttribute("count", count);
            targetPartition.setAttribute("mark", mark);


            // The partition name is taken from the first problem met in that partition.
            if (features.ContainsKey(problem.PartitionID))
            {
                //已经存在
            }
            else
            {
                features.Add(problem.PartitionID, problem.PartitionName);
            }
            if (markCounter.ContainsKey(problem.PartitionID))
            {
                markCounter[problem.PartitionID] = markCounter[problem.PartitionID] + 1;
            }
            else
            {
                markCounter.Add(problem.PartitionID, 1);
            }
            if (markScore.ContainsKey(problem.PartitionID))
            {
                markScore[problem.PartitionID] = markScore[problem.PartitionID] + problem.Mark;
            }
            else
            {
                markScore.Add(problem.PartitionID, problem.Mark);
            }

        }

        //输出固定的表头部分 /////////////////////////////////////////////////////////////////////
        //题型名称
        int colNumber = 4;


        // The body cells get 12-point 宋体, centered both ways, with thin borders on all four sides.
        Aspose.Cells.Style cellStyle = new Aspose.Cells.Style();

        cellStyle.Font.Size = 12;
        cellStyle.Font.Name = "宋体";
        cellStyle.VerticalAlignment = Aspose.Cells.TextAlignmentType.Center;
        cellStyle.HorizontalAlignment = Aspose.Cells.TextAlignmentType.Center;
        Aspose.Cells.Border top = cellStyle.Borders[Aspose.Cells.BorderType.TopBorder];
        Aspose.Cells.Border bottom = cellStyle.Borders[Aspose.Cells.BorderType.BottomBorder];
        Aspose.Cells.Border left = cellStyle.Borders[Aspose.Cells.BorderType.LeftBorder];
        Aspose.Cells.Border right = cellStyle.Borders[Aspose.Cells.BorderType.RightBorder];
        top.LineStyle = CellBorderType.Thin;
        bottom.LineStyle = CellBorderType.Thin;
        left.LineStyle = CellBorderType.Thin;
        right.LineStyle = CellBorderType.Thin;


        // Copies the template's style at row 2, column 4 and adds thin borders, so the header
        // cells keep the template's font and fill.
        Aspose.Cells.Style headStyle = sheet.Cells[2, colNumber].GetStyle();
        headStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = CellBorderType.Thin;
        headStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
        headStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
        headStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = CellBorderType.Thin;


        // Title line for row 1, set as HTML so that the underlined values show in the cell.
        string templateHtml = "学期： <u>$学期$</u> 课程名称:<u>$课程$</u>考生年级和层次：<u>$层次$</u>";
        string semester = PaperPreviewManager.GetSemesterName(paper.DateUsed.Value);
        templateHtml = templateHtml.Replace("$学期$", semester);

        string coursename = "________";
        string courselevel = "________";


        string extProperties = PaperManager.GetExtProperties(paperID);
        if (!String.IsNullOrEmpty(extProperties))
        {
            JsonObject jExt = JsonTextParser.ParseText(extProperties) as JsonObject;
            coursename = jExt.getAttribute("coursename").ToString();
            courselevel = jExt.getAttribute("courselevel").ToString();

        }

        templateHtml = templateHtml.Replace("$课程$", coursename);
        templateHtml = templateHtml.Replace("$层次$", courselevel);

        sheet.Cells[1, 0].HtmlString = templateHtml;

        // Each partition takes two columns from column 4 on: its name merged over both in row 2,
        // then 题量 and 分值 in row 3. Example: three partitions use columns 4 to 9 and leave
        // colNumber at 10.
        foreach (KeyValuePair<int, string> pair in features)
        {
            sheet.Cells[2, colNumber].PutValue(pair.Value);
            excelBuilder.Merge(2, colNumber, 1, 2);
            sheet.Cells.SetColumnWidth(colNumber, 5);
            sheet.Cells.SetColumnWidth(colNumber + 1, 5);

            sheet.Cells[2, colNumber].SetStyle(headStyle);
            sheet.Cells[2, colNumber + 1].SetStyle(headStyle);

            sheet.Cells[3, colNumber].PutValue("题量");
            sheet.Cells[3, colNumber + 1].PutValue("分值");
            sheet.Cells[3, colNumber].SetStyle(headStyle);
            sheet.Cells[3, colNumber + 1].SetStyle(headStyle);
            colNumber += 2;
        }

        // A 备注 column is added after the partitions only when they run past column 12, which means
        // five or more partitions; for example, five partitions put it at column 14.
        if (colNumber > 12)
        {
            //备注列
            sheet.Cells[2, colNumber].PutValue("备注");

            sheet.Cells[2, colNumber].SetStyle(headStyle);
            sheet.Cells[3, colNumber].SetStyle(headStyle);

        }


        // Rows 4 to 12 are filled in place. Each further content inserts a row, numbers it in
        // column 0 and moves the total row down by one. Example: the tenth content lands on row
        // 13, is numbered 10 and moves the total row to 14.
        int rowNumber = 4;

        //合计行所在的行号
        int markRowNumber = 13;

        decimal colSum = 0;

        //按章整理知识点
        List<int> contents = new List<int>();

        foreach (KeyValuePair<int, JsonObject> pair in summaryInfo)
        {
            contents.Add(pair.Key);
        }

        // The sort only shapes the course lookup; the row order comes from each course's
        // LoadContents order.
        contents.Sort();

        DataTable courseSql = CONTENTManager.GetCourseIDsByContentIDs(Util.Join(contents));

        List<int> courses = new List<int>();
        foreach (DataRow dr in courseSql.Rows)
        {
            // Each course is kept once, in the order the lookup returns them.
            if (!courses.Contains(Convert.ToInt32(dr["CourseID"])))
            {
                courses.Add(Convert.ToInt32(dr["CourseID"]));
            }
        }


        //根据章的顺序排列
        foreach (int cid in courses)
        {
            List<CONTENT> courseContents = COURSEManager.LoadContents(cid);

            foreach (CONTENT ct in courseContents)
            {
                // Only contents of this paper get a row; the other contents of the course are
                // skipped.
                if (summaryInfo.ContainsKey(ct.ContentID))
                {
                    JsonObject content = summaryInfo[ct.ContentID];
                    // InsertRow shifts the total row and everything below it down, which is why
                    // markRowNumber is raised along with it.
                    if (rowNumber > 12)
                    {
                        sheet.Cells.InsertRow(rowNumber);
                        sheet.Cells[rowNumber, 0].PutValue(Num2Cn.ConvertToZhCN(System.Convert.ToString(rowNumber - 3)));
                        markRowNumber++;

                    }
                    //汇总项设置
                    colSum = 0;

                    sheet.Cells[rowNumber, 1].PutValue(content.getAttribute("name").ToString());
                    sheet.Cells[rowNumber, 3].PutValue("");

                    int markColNumber = 4;



                    JsonArray partitions = content.getAttribute("partitions") as JsonArray;

                    foreach (KeyValuePair<int, string> pair in features)
                    {
                        JsonObject matchedPartition = null;
                        foreach (object partitionItem in partitions.Items)
                        {
                            JsonObject partitionJson = partitionItem as JsonObject;
                            if (Convert.ToInt32(partitionJson.getAttribute("id")) == pair.Key)
                            {
                                matchedPartition = partitionJson;

                                break;
                            }
                            matchedPartition = null;
                        }
                        if (matchedPartition != null)
                        {

                            //题量
                            sheet.Cells[rowNumber, markColNumber].PutValue(Convert.ToInt32(matchedPartition.getAttribute("count")));
                            //分值
                            sheet.Cells[rowNumber, markColNumber + 1].PutValue(Convert.ToDecimal(matchedPartition.getAttribute("mark")));
                            colSum += Convert.ToDecimal(matchedPartition.getAttribute("mark"));
                        }
                        else
                        {
                            sheet.Cells[rowNumber, markColNumber].PutValue("");
                            sheet.Cells[rowNumber, markColNumber + 1].PutValue("");
                        }
                        markColNumber += 2;
                    }
                    // Column 3 holds the content's total score across all partitions.
                    sheet.Cells[rowNumber, 3].PutValue(colSum);
                    rowNumber++;
                }

            }
        }




        //输出各题型合计///////////////////////////////////////////////

        //题型列数
        colNumber = 4;
        // Fills the total row with each partition's problem count and score over the whole paper,
        // in the same column pairs as the header.
        foreach (KeyValuePair<int, string> pair in features)
        {
            sheet.Cells[markRowNumber, colNumber].PutValue(pair.Value);
            int markCounters = 0;
            decimal markScores = (decimal)0;
            if (markCounter.ContainsKey(pair.Key))
            {
                markCounters = markCounter[pair.Key];
            }
            if (markScore.ContainsKey(pair.Key))
            {
                markScores = markScore[pair.Key];
            }
            sheet.Cells[markRowNumber, colNumber].PutValue(markCounters);
            sheet.Cells[markRowNumber, colNumber + 1].PutValue(markScores);
            colNumber += 2;
        }

        // The bordered area spans columns 1 to the larger of 12 and 4 plus two per partition, and
        // rows 4 to the total row. Example: three partitions give 10, so 12 is used.
        colNumber = 12;

        if ((features.Count * 2 + 4) > colNumber)
        {
            colNumber = features.Count * 2 + 4;
        }

        //绘制全部单元格内框线////////////

        for (int k = 1; k <= colNumber; k++)
        {
            for (int j = 4; j <= markRowNumber; j++)
            {
                sheet.Cells[j, k].SetStyle(cellStyle);
            }

        }


        //题数合计
        if (features.Count > 0)
        {
            // The row under the totals is merged from column 1 across the same width, but only
            // when the paper has at least one partition.
            sheet.Cells.Merge(markRowNumber + 1, 1, 1, Math.Max((features.Count * 2 + 4), 12));
        }

        //输出合计/////////////////////////////////////////////////
        Aspose.Cells.Style sumStyle = sheet.Cells[markRowNumber + 1, 1].GetStyle();
        headStyle.Borders[Aspose.Cells.BorderType.TopBorder].LineStyle = CellBorderType.Thin;
        headStyle.Borders[Aspose.Cells.BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
        headStyle.Borders[Aspose.Cells.BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
        headStyle.Borders[Aspose.Cells.BorderType.RightBorder].LineStyle = CellBorderType.Thin;

        // Every cell of that row gets the style the template gives its first cell, so the merged
        // area looks the same across its width.
        for (int k = 1; k <= colNumber; k++)
        {
            sheet.Cells[markRowNumber + 1, k].SetStyle(sumStyle);
        }

        //导出审核表/////////////////////////////////////////////////////
        string exportDir = System.Web.HttpContext.Current.Server.MapPath("~/");

        exportDir = Path.Combine(exportDir, "Export");

        string exportFile = "PaperContentReview_" + paperID + ".xlsx";

        // The finished workbook is handed to ExcelBuilder.Export under the fixed download name
        // 试卷知识点审核表.xlsx.
        excelBuilder.Export("试卷知识点审核表.xlsx");








    }

}
