/*
 * Serves exam papers over HTTP as JSON, choosing the operation from the "action" parameter.
 * "verify" matches an app id and secret against a configured JSON list and issues a token that
 * expires after four hours; "list" and "get" run only after VerifyToken accepts that token. Any
 * other action, when the XinKaoShow setting is on, returns the paper structure together with a
 * link to a Word file built on the fly. The export cleans the paper preview HTML, inserts it into
 * a template, then unzips the saved package to swap equation images for stored equation markup
 * before zipping and saving it again. GetDic_Equation must run before SavePaperExportWord because
 * the two share the equation map through the session key "Paper_DIC_Equation", and the session
 * values paper_PaperSize, paper_Columns and paper_FileType steer the template, layout and output
 * format.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Nature.Common.Json;
using Nature.BLL;
using Nature.Common;
using System.IO;
using Nature.Model;
using Nature.Model.Test;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using Aspose.Words;
using System.Xml;
using System.Text.RegularExpressions;
using Nature.Common.Export;
using Nature.Plugin;
/// <summary>
/// PaperService 的摘要说明
/// </summary>
public class PaperServiceHandler : IHttpHandler, IRequiresSessionState
{

    /// <summary>
    /// Sends the request to one branch by "action" and writes exactly one JSON reply. Any exception
    /// from any branch, including bad numbers, missing configuration or missing cache entries, is
    /// caught below and reported as success false with the exception message.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        try
        {
            string action = context.Request["action"];
            // The form is logged through GetFormForLog, so the "s" secret and the token never
            // reach the log.
            Logger.Log(Logger.LEVEL.ERROR, "调试PaperService.ashx", "FORM:" + GetFormForLog(context));
            if ("verify".Equals(action))
            {
                VerifyAPPSecret(context);
            }
            else if ("list".Equals(action))
            {
                if (VerifyToken(context))
                {
                    GetPaperList(context);
                }
                else
                {
                    JsonObject js = new JsonObject();
                    
                }
            }
            else if ("get".Equals(action))
            {                
                // The wildcard CORS header lets browser pages on any origin read the reply. It is
                // added before the token check so that the error JSON written by VerifyToken
                // carries it too.
                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                context.Response.ContentType = "text/plain";
                if (VerifyToken(context))
                {
                    string token = context.Request["token"];
                    int paperID = 0;
                    // Convert.ToInt32 on a null string gives 0, so the id is looked up under three
                    // keys in turn. For example, with only paperid=17 sent, "id" and "paperID"
                    // both yield 0 and "paperid" yields 17. A non-numeric value throws
                    // FormatException, which the outer catch reports.
                    paperID = Convert.ToInt32(context.Request["id"]);
                    if (paperID == 0)
                    {
                        paperID = Convert.ToInt32(context.Request["paperID"]);
                        if (paperID == 0)
                            paperID = Convert.ToInt32(context.Request["paperid"]);
                    }
                    // A zero id is only logged and the request goes on, so whatever
                    // PaperManager.GetPaper returns for 0 decides the reply.
                    if (paperID == 0)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "PaperService.ashx", "未能识别试卷！form:" + GetFormForLog(context));
                    }
                     JsonObject  js = GetPaperStructureV2(context, paperID);
                     context.Response.Write(js.ToString());
                     Logger.Log(Logger.LEVEL.ERROR, "PaperService.ashx", "通过PaperService.ashx接口调阅试卷。FORM:" + GetFormForLog(context));
                }
            }
            else
            {
                // The open branch needs no token and is gated only by the XinKaoShow setting, with
                // false passed as the fallback. When the setting is off, nothing is written and
                // the response body stays empty.
                bool isOpen = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("XinKaoShow"), false);
                if (isOpen)
                {
                    context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                    context.Response.ContentType = "text/plain";
                    // Only the "paperID" key is read here. PaperAllExportWord later reads the same
                    // key from the request again.
                    int paperID = Convert.ToInt32(context.Request["paperID"]);
                    JsonObject js = GetPaperStructure(context, paperID);
                    context.Response.Write(js.ToString());
                }
            }
            
        }
        catch (Exception ex)
        {
            // Logs the sanitised form with the exception, then replies with success false and the
            // message so the caller always gets JSON.
            Logger.Log(Logger.LEVEL.ERROR, "PaperService.ashx", "处理异常！FORM:" + GetFormForLog(context)+"," + ex.Message + ex.StackTrace);
            JsonObject js = new JsonObject();
            js.setAttribute("success", false);          
            js.setAttribute("msg", "异常！" + ex.Message);
            context.Response.Write(js.ToString());
        }
    }

    /// <summary>
    /// 取用于日志的表单内容（不含密钥和token）
    /// </summary>
    private static string GetFormForLog(HttpContext context)
    {
        // Request.Form.ToString() gives the URL-encoded body. Parsing it again yields an editable
        // collection, Remove is a no-op for absent keys, and ToString re-encodes what remains.
        // Only posted fields are covered, not the query string.
        NameValueCollection form = HttpUtility.ParseQueryString(context.Request.Form.ToString());
        form.Remove("s");
        form.Remove("token");
        return form.ToString();
    }

    /// <summary>
    /// Returns true only for a token that parses and whose expiretime lies in the future. On false,
    /// this method has already written the error JSON, so callers must not write a second reply.
    /// </summary>
    private bool VerifyToken(HttpContext context)
    {
        // Request[] searches the query string, form, cookies and server variables, so the token
        // may arrive by GET or POST.
        string token = context.Request["token"];
        try
        {
            // Any exception raised while reading the token or its usercode and expiretime claims
            // ends in the catch below with the "invalid token" reply.
            JsonObject jo = Nature.Token.JWTToken.ReadToken(token);
            string userCode = jo.getAttribute("usercode").ToString();

            // expiretime is the local-time string that VerifyAPPSecret writes as "yyyy-MM-dd
            // HH:mm:ss", and it is compared with the server's local clock.
            DateTime expiredTime = Convert.ToDateTime(jo.getAttribute("expiretime").ToString());
            if (expiredTime > DateTime.Now)
            { 
                Logger.Log(Logger.LEVEL.ERROR, "VerifyToken", "校验成功！");            
                return true;
            }
            else
            {
                JsonObject js = new JsonObject();
                js.setAttribute("success", false);
                js.setAttribute("msg", "过期token!");
                context.Response.Write(js.ToString());
                return false;
            }
        }
        catch(Exception ex)
        {
            JsonObject js = new JsonObject();
            js.setAttribute("success", false);
            js.setAttribute("msg", "无效token!");
            context.Response.Write(js.ToString());
            Logger.Log(Logger.LEVEL.ERROR, "VerifyToken", "发生异常" + ex.Message + ex.StackTrace);            
            return false;
        }        
    }

    /// <summary>
    /// 验证使用的APPSECRET是否正确
    /// </summary>
    /// <param name="context"></param>
    private void VerifyAPPSecret(HttpContext context)
    {
        // The app id, secret and user code are read from posted form fields only, so sending them
        // in the query string fails the check.
        string INTERFACE_APPID = context.Request.Form["id"];
        string INTERFACE_APPSECRET = context.Request.Form["s"];

        string USERCODE = context.Request.Form["u"];

        // INTERFACE_APPSECRETS holds a JSON array of objects with name, appid and appsecret. An
        // empty or absent setting leaves isConfionfirm false, so every verify request fails.
        string secrets = ConfigManager.GetConfig("INTERFACE_APPSECRETS");

        bool isConfionfirm = false;
        string appName = string.Empty;
        if (!string.IsNullOrEmpty(secrets))
        {
            // If the setting is not a JSON array, apps is null and the loop throws, which
            // ProcessRequest reports as an exception.
            JsonArray apps = JsonTextParser.ParseText(secrets) as JsonArray;
            foreach (Object appItem in apps.Items)
            {
                JsonObject app = appItem as JsonObject;
                string name = app.getAttribute("name").ToString();
                string appID = app.getAttribute("appid").ToString();
                string appSecret = app.getAttribute("appsecret").ToString();
                // Both the id and the secret must match the same entry, compared case-sensitively.
                // The first matching entry wins and the loop stops there.
                if (appID.Equals(INTERFACE_APPID) && appSecret.Equals(INTERFACE_APPSECRET))
                {
                    isConfionfirm = true;
                    appName = name;
                    break;
                }
            }
        }
        if (isConfionfirm)
        {
            Logger.Log(Logger.LEVEL.ERROR, "this", "身份验证成功！" + context.Request.UserHostAddress + ",FORM:" + GetFormForLog(context));
            Nature.Token.JWTToken jwt = new Nature.Token.JWTToken();
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // A correct app secret is not enough: the user code in "u" must also resolve to a
            // user, or the reply is "user not found".
            USERINFO ui = USERManager.GetUserByUserCode(USERCODE);

            if (ui != null)
            {
                dic.Add("usercode", USERCODE);
                dic.Add("userid", ui.UserID);
                // The expiry is four hours from now, in the same format VerifyToken parses. For
                // example, a token issued at 09:30 carries an expiretime of 13:30 on the same day.
                dic.Add("expiretime", DateTime.Now.AddHours(4).ToString("yyyy-MM-dd HH:mm:ss"));
                dic.Add("ip", context.Request.UserHostAddress);
                // The claims dictionary becomes the token payload that VerifyToken later reads
                // back.
                string token = jwt.CreateToken(dic);
                JsonObject js = new JsonObject();
                js.setAttribute("success", true);          
                js.setAttribute("token", token);
                context.Response.Write(js.ToString());
            }
            else
            {
                JsonObject js = new JsonObject();
                js.setAttribute("success", false);
                js.setAttribute("msg", "未找到用户"+USERCODE);
                context.Response.Write(js.ToString());
            }
        }
        else
        {
            string form = GetFormForLog(context);
            // The rejected form, already stripped of secret and token, is logged base64-encoded.
            Logger.Log(Logger.LEVEL.ERROR, "PaperService.ashx>verify", "APPID验证失败!FORM:" + Util.EncodeBase64("utf-8", form.ToString()));
            // This failure reply carries only "msg" and no "success" attribute.
            JsonObject js = new JsonObject();         
            js.setAttribute("msg", "身份验证失败！");
            context.Response.Write(js.ToString());
        }
    }

    /// <summary>
    /// Turns optional request values into search criteria for PaperManager.SearchPapers: c becomes
    /// courseCode, n becomes paperName, begintime becomes from, endtime becomes to and u becomes
    /// author. Empty or missing values are left out, so no filters at all means an unfiltered
    /// search.
    /// </summary>
    private void GetPaperList(HttpContext context)
    {
        string usercode = context.Request["u"];
        string coursecode = context.Request["c"];
        string begintime = context.Request["begintime"];
        string endTime = context.Request["begintime"];

        Dictionary<string, string> searchArgs = new Dictionary<string, string>();

        int count = 0;

        string course = context.Request["c"];
        if (!string.IsNullOrEmpty(coursecode))
        {
            searchArgs.Add("courseCode", coursecode);
        }
        string name = context.Request["n"];
        if (!string.IsNullOrEmpty(name))
        {
            searchArgs.Add("paperName", name);
        }
        string from = context.Request["begintime"];
        string to = context.Request["endtime"];
        List<COURSE> courses = COURSEManager.GetAllCourses();
        if (!string.IsNullOrEmpty(from))
        {
            searchArgs.Add("from", from);
        }
        if (!string.IsNullOrEmpty(to))
        {
            searchArgs.Add("to", to);
        }
        string author = context.Request["u"];
        if (!string.IsNullOrEmpty(author))
        {            
            searchArgs.Add("author", author);
        }        
        // The search result is reduced to paperid and name pairs under "data", in the order the
        // search returned them.
        List<PAPER> papers = PaperManager.SearchPapers(searchArgs);
        JsonObject js = new JsonObject();
        js.setAttribute("success", true);
        List<JsonObject> jsArr = new List<JsonObject>();
        foreach (PAPER paper in papers)
        {
            JsonObject item = new JsonObject();
            item.setAttribute("paperid", paper.PaperID);
            item.setAttribute("name", paper.Name);
            jsArr.Add(item);
        }
        js.setAttribute("data", jsArr);
        context.Response.Write(js.ToString());        
    }

    //取作业试卷（试卷上没有任何相关文字）
    private JsonObject GetPaperStructureV2(HttpContext context, int paperID)
    {        
        // Builds the snake_case JSON for the "get" action: problems grouped into partitions, each
        // with its description and problem entries, wrapped with the paper id, name, full score
        // and pass score. No Word file is produced here.
        UTF8Encoding encoding = new UTF8Encoding();
        // A missing paper returns success false with a message instead of throwing.
        PAPER paper = PaperManager.GetPaper(paperID);
        if (paper == null)
        {
            JsonObject jsErr = new JsonObject();
            jsErr.setAttribute("success", false);
            jsErr.setAttribute("msg", "找不到试卷！");
            return jsErr;
        }
        List<JsonObject> jsArr = new List<JsonObject>();
        // The problem cache is keyed by int. Entries with ProblemID of 0 or less are skipped
        // below, and group entries are read back under the negated GroupID.
        Dictionary<int, ProblemCache> paperProblems = CacheManager.GetCache_PaperProblems(paperID);
        Dictionary<string, List<JsonObject>> jsTypeList = new Dictionary<string, List<JsonObject>>();
        Dictionary<string, string> dicTypeHelp = new Dictionary<string, string>();
        foreach (KeyValuePair<int, ProblemCache> kv in paperProblems)
        {
            if (kv.Value.ProblemID > 0)
            {
                ProblemCache pc = kv.Value;
                // Encoding to UTF-8 and decoding again leaves well-formed text unchanged, while
                // any lone surrogate is replaced with U+FFFD.
                byte[] bytes = encoding.GetBytes(pc.PartitionName);
                String partitionName = encoding.GetString(bytes);

                byte[] bytesPartitionHelp = encoding.GetBytes(pc.PartitionExt.Help);
                string partitionHelp = encoding.GetString(bytesPartitionHelp);

                byte[] bytesOutline = encoding.GetBytes(pc.Outline);
                string problemOutline = encoding.GetString(bytesOutline);
                // Every problem needs at least one key. An empty Keys list throws
                // ArgumentOutOfRangeException, which ProcessRequest reports.
                string answer = pc.Keys[0];
                // Integer division gives one unit of answer height per 20 characters of the first
                // key, with a floor of 1. For example, a 45-character answer gives 2, and a
                // 10-character answer gives 0, which is raised to 1.
                int answerHeight = answer.Length / 20;
                if (answerHeight == 0)
                {
                    answerHeight = 1;
                }
                int subCount = pc.Subs.Count;
                // A problem with no subs of its own that belongs to a group takes its count from
                // the group entry stored under the negated id. For example, GroupID 5 is read from
                // key -5, and a missing entry throws KeyNotFoundException.
                if (pc.Subs.Count == 0 && pc.GroupID > 0)
                {
                    subCount = paperProblems[pc.GroupID * -1].Subs.Count;
                }
                string answerAll = pc.Keys[0];
                // For fill-in-the-blank problems, all keys are joined with ";". For example,
                // ["a","b","c"] gives "a;b;c". TrimStart removes leading separators left by empty
                // first keys, so ["","b"] gives "b"; inner empty keys still leave ";;".
                if (pc.Type == (int)QuestionType.FillBlank)
                {
                    for (int ai = 1; ai < pc.Keys.Count; ai++)
                    {
                        answerAll += ";" + pc.Keys[ai];
                    }
                    answerAll = answerAll.TrimStart(';');
                }
                JsonObject jo = new JsonObject();
                jo.setAttribute("index", pc.Index);
                jo.setAttribute("problemid", pc.ProblemID);
                jo.setAttribute("type", pc.Type);
                jo.setAttribute("mark", Convert.ToDouble(pc.Mark));
                jo.setAttribute("problem_outline", problemOutline);
                jo.setAttribute("subs_count", subCount);
                // blanks_count is the number of keys for fill-in-the-blank problems and 0 for
                // every other type.
                jo.setAttribute("blanks_count", (pc.Type == (int)QuestionType.FillBlank ? pc.Keys.Count : 0));

                jo.setAttribute("answer", answerAll);
                
                
                jo.setAttribute("answer_height", answerHeight);                
                
                jsArr.Add(jo);
                
                // Problems are bucketed by partition name. The first problem seen in a partition
                // supplies that partition's description, and later problems only append their
                // entries.
                if (!jsTypeList.ContainsKey(pc.PartitionName))
                {
                    List<JsonObject> jsItems = new List<JsonObject>();
                    jsItems.Add(jo);
                    
                    jsTypeList.Add(pc.PartitionName, jsItems);
                    dicTypeHelp.Add(pc.PartitionName, partitionHelp);
                }
                else
                {
                    List<JsonObject> jsItems = jsTypeList[pc.PartitionName];
                    jsItems.Add(jo);
                    jsTypeList[pc.PartitionName] = jsItems;
                }
            }
        }
        // Partitions appear in the order the dictionary enumerates them, and each one's problems
        // stay in the order they came from paperProblems.
        List<JsonObject> jsList = new List<JsonObject>();
        foreach (KeyValuePair<string, List<JsonObject>> kv in jsTypeList)
        {
            JsonObject jsType = new JsonObject();
            jsType.setAttribute("partition_name", kv.Key);
            jsType.setAttribute("desc", dicTypeHelp[kv.Key]);
            jsType.setAttribute("data", kv.Value.ToArray());
            jsList.Add(jsType);
        }
        JsonObject js = new JsonObject();
        js.setAttribute("success", true);
        js.setAttribute("paperID", paperID);
        js.setAttribute("paperName", paper.Name);
        js.setAttribute("fullScore", Convert.ToDouble(paper.TotalScore));
        js.setAttribute("passScore", Convert.ToDouble(paper.PassingScore));
        js.setAttribute("data", jsList.ToArray());
        return js;
    }

    private JsonObject GetPaperStructure(HttpContext context,int paperID)
    {
        // Does the same grouping as GetPaperStructureV2 but with PascalCase keys, the problem's
        // Main text instead of its Outline, and no problemid or success flag. It also runs a full
        // Word export and adds its link as downloadLink, so every call writes files on the server.
        UTF8Encoding encoding = new UTF8Encoding();
        PAPER paper = PaperManager.GetPaper(paperID);
        if (paper == null)
        {
            // A missing paper yields only the id and an empty name, with no data and no download
            // link.
            JsonObject emptyResult = new JsonObject();
            emptyResult.setAttribute("paperID", paperID);
            emptyResult.setAttribute("paperName", "");
            return emptyResult;
        }
        List<JsonObject> jsArr = new List<JsonObject>();
        Dictionary<int, ProblemCache> paperProblems = CacheManager.GetCache_PaperProblems(paperID);
        Dictionary<string, List<JsonObject>> jsTypeList = new Dictionary<string, List<JsonObject>>();
        Dictionary<string, string> dicTypeHelp = new Dictionary<string, string>();
        foreach (KeyValuePair<int, ProblemCache> kv in paperProblems)
        {
            if (kv.Value.ProblemID > 0)
            {
                ProblemCache pc = kv.Value;
                byte[] bytes = encoding.GetBytes(pc.PartitionName);
                String partitionName = encoding.GetString(bytes);

                byte[] bytesPartitionHelp = encoding.GetBytes(pc.PartitionExt.Help);
                string partitionHelp = encoding.GetString(bytesPartitionHelp);

                byte[] bytesOutline = encoding.GetBytes(pc.Outline);
                string problemOutline = encoding.GetString(bytesOutline);
                string answer = pc.Keys[0];
                int answerHeight = answer.Length / 20;
                if (answerHeight == 0)
                {
                    answerHeight = 1;
                }
                int subCount = pc.Subs.Count;
                if (pc.Subs.Count == 0 && pc.GroupID > 0)
                {
                    subCount = paperProblems[pc.GroupID * -1].Subs.Count;
                }
                string answerAll = pc.Keys[0];
                if (pc.Type == (int)QuestionType.FillBlank)
                {
                    for (int ai = 1; ai < pc.Keys.Count; ai++)
                    {
                        answerAll += ";" + pc.Keys[ai];
                    }
                    answerAll = answerAll.TrimStart(';');
                }
                JsonObject jo = new JsonObject();
                jo.setAttribute("Index", pc.Index);
                jo.setAttribute("BasicType", pc.Type);
                jo.setAttribute("Mark", Convert.ToDouble(pc.Mark));
                // Main is emitted as stored, without the UTF-8 round trip applied to Outline.
                jo.setAttribute("ProblemOutLine", pc.Main);
                jo.setAttribute("ProblemSubs", subCount);
                jo.setAttribute("ProblemBlanks", (pc.Type == (int)QuestionType.FillBlank ? pc.Keys.Count : 0));

                jo.setAttribute("Answer", answerAll);
                jo.setAttribute("AnswerHeight", answerHeight);

                jsArr.Add(jo);
                if (!jsTypeList.ContainsKey(pc.PartitionName))
                {
                    List<JsonObject> jsItems = new List<JsonObject>();
                    jsItems.Add(jo);
                    jsTypeList.Add(pc.PartitionName, jsItems);
                    dicTypeHelp.Add(pc.PartitionName, partitionHelp);
                }
                else
                {
                    List<JsonObject> jsItems = jsTypeList[pc.PartitionName];
                    jsItems.Add(jo);
                    jsTypeList[pc.PartitionName] = jsItems;
                }
            }
        }
        List<JsonObject> jsList = new List<JsonObject>();
        foreach (KeyValuePair<string, List<JsonObject>> kv in jsTypeList)
        {
            JsonObject jsType = new JsonObject();
            jsType.setAttribute("PartitionName", kv.Key);
            jsType.setAttribute("TypeDesc", dicTypeHelp[kv.Key]);
            jsType.setAttribute("PartitionData", kv.Value.ToArray());
            jsList.Add(jsType);
        }

        // PaperAllExportWord reads paperID from the request itself, not from this method's
        // argument, so both must refer to the same paper.
        string exportUrl = PaperAllExportWord(context);

        JsonObject js = new JsonObject();
        js.setAttribute("paperID", paperID);
        js.setAttribute("paperName", paper.Name);
        js.setAttribute("fullScore", Convert.ToDouble(paper.TotalScore));
        js.setAttribute("passScore", Convert.ToDouble(paper.PassingScore));
        js.setAttribute("downloadLink", exportUrl);
        js.setAttribute("data", jsList.ToArray());
        return js;
    }

    //对当前试卷到出word,并返回下载链接
    private String PaperAllExportWord(HttpContext context)
    {
        // Produces the Word file for the requested paper and returns an absolute URL to it. The
        // preview HTML is cleaned, asset paths are made physical, and placeholders are filled
        // before SavePaperExportWord writes the document.
        string paperID = context.Request["paperID"];
        int row = 1;
        bool successful = false;
        string pluginName = ConfigManager.GetConfig("PluginName");
        // The export folder is named by the current time to the second. Two exports in the same
        // second share the folder, and CreateDirectory does nothing if it already exists.
        string relativeExportPath = "Export/Papers_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
        string ExportPath = HttpContext.Current.Server.MapPath("~/" + relativeExportPath);
        Directory.CreateDirectory(ExportPath);

        int id = Convert.ToInt32(paperID);
        PAPER paper = PaperManager.GetPaper(id);

        string paperPreview = PaperPreviewManager.CreatePaperPreview(id);

        string formatJson = PaperPrintSettingManager.GetPaperPrintSetting(id);
        // The print settings must contain titleRegionSetting.loginSetting; without it the casts or
        // lookups throw.
        JsonObject paperFormatJson = (JsonObject)JsonTextParser.ParseText(formatJson);
        // 删除试卷头中的已登录字样
        JsonObject paperHeaderSetting = (JsonObject)((JsonObject)paperFormatJson.getAttribute("titleRegionSetting")).getAttribute("loginSetting");
        string orientation = "";
        if (paperHeaderSetting.ContainsKey("orientation"))
        {
            orientation = paperHeaderSetting.getAttribute("orientation").ToString();
        }
        // A vertical login region is cut out of the preview. The search tries the quoted id first,
        // then the unquoted id ignoring case, and removes text up to the first following "</div>",
        // adding 6 for that tag's length. For example, start 100 and end 150 remove characters 100
        // to 155. A leading "<br>" of the whole preview is then dropped.
        if (Convert.ToBoolean(paperHeaderSetting.getAttribute("isShow")) && orientation == "vertical")
        {
            int start = paperPreview.IndexOf("<div id=\"_loginRegion\"");
            if (start < 0)
            {
                start = paperPreview.IndexOf("<div id=_loginRegion", StringComparison.CurrentCultureIgnoreCase);
            }
            if (start >= 0)
            {
                int end = paperPreview.IndexOf("</div>", start, StringComparison.CurrentCultureIgnoreCase);
                paperPreview = paperPreview.Remove(start, end - start + 6);
                if (paperPreview.StartsWith("<br>", StringComparison.CurrentCultureIgnoreCase))
                {
                    paperPreview = paperPreview.Substring(4);
                }
            }
        }

        // Fills the session key "Paper_DIC_Equation" that SavePaperExportWord reads; the returned
        // dictionary itself is not used here.
        GetDic_Equation(context, id);

        //图片src绝对路径
        string picBasePath = HttpContext.Current.Server.MapPath("~/Temp");
        // Image sources pointing anywhere under /temp/ are rewritten to the physical Temp folder
        // so the HTML import can load them from disk. For example, src="../x/temp/a.png" becomes
        // src="<Temp folder>\a.png". Both double- and single-quoted forms are handled, and [^>]*
        // keeps the match inside one tag.
        paperPreview = System.Text.RegularExpressions.Regex.Replace(paperPreview, @"\bsrc=""([^>]*)/temp/", "src=\"" + picBasePath + "\\");
        paperPreview = System.Text.RegularExpressions.Regex.Replace(paperPreview, @"\bsrc='([^>]*)/temp/", "src='" + picBasePath + "\\");

        string letterPath = HttpContext.Current.Server.MapPath("~/");
        // Letter images under /images/letters/ are redirected to the physical application folder
        // the same way.
        paperPreview = System.Text.RegularExpressions.Regex.Replace(paperPreview, @"\bsrc=""([^>]*)/images/letters/", "src=\"" + letterPath + "\\images\\letters\\");
        paperPreview = System.Text.RegularExpressions.Regex.Replace(paperPreview, @"\bsrc='([^>]*)/images/letters/", "src='" + letterPath + "\\images\\letters\\");


        // Hidden blocks such as reference answers are removed so they do not show up in the
        // document.
        paperPreview = replaceHiddenTag(paperPreview);
        //template上的partition_table替换为服务器绝对路径

        string strDomain = HttpContext.Current.Request.ApplicationPath;//虚拟目录
        // For a site at the root, ApplicationPath is "/" and becomes empty, giving the pattern
        // "/Template/partition_table.png". Under a virtual directory the directory prefix is kept.
        // The string is used as a regex, so its dots match any character.
        if (strDomain.Equals("/"))
        {
            strDomain = "";
        }
        paperPreview = System.Text.RegularExpressions.Regex.Replace(paperPreview, strDomain + "/Template/partition_table.png", HttpContext.Current.Server.MapPath("~/") + "\\Template\\partition_table.png");

        // The literal placeholders $考试总时间$ and $总分$ are replaced with the paper's allocated time
        // and total score.
        paperPreview = paperPreview.Replace("$考试总时间$", paper.TimeAllocated.ToString());
        paperPreview = paperPreview.Replace("$总分$", paper.TotalScore.ToString());        
        string si = ConfigManager.GetConfig("PluginName");


        // The file is named by the paper name plus the id in brackets. SavePaperExportWord filters
        // that name and returns the full path with the final extension.
        string filePath = SavePaperExportWord(context, ExportPath, paper.Name + "[" + paper.PaperID + "]", paperPreview, paperFormatJson, false);

        string localFile = relativeExportPath.Replace("\\", "/");
        string schema = context.Request.Url.ToString().Split(':')[0];
        string extraPort = ":" + context.Request.Url.Port;

        // The link is built from the request scheme and host plus the relative export folder and
        // the saved file's name. Path.GetFileName keeps whatever extension the session file type
        // produced.
        localFile = schema + "://" + context.Request.Url.Host + "/" + localFile + "/" + Path.GetFileName(filePath);
        return localFile;
        
    }

    private string SavePaperExportWord(HttpContext context, string ExportPath, string paperName, string exportContent, JsonObject paperFormatJson, bool isExport)
    {
        
        // 删除试卷头中的已登录字样
        JsonObject paperHeaderSetting = (JsonObject)((JsonObject)paperFormatJson.getAttribute("titleRegionSetting")).getAttribute("loginSetting");
        // Turns the cleaned HTML into the final file in three passes. Aspose.Words fills a
        // template and saves a .docx. That package is unzipped, and its document.xml,
        // relationships and content types are edited to replace equation images. The result is
        // re-zipped, reopened to add the seal line, and saved in the session's file type. The
        // returned value is the full physical path of that file.
        string orientation = "";
        if (paperHeaderSetting.ContainsKey("orientation"))
        {
            orientation = paperHeaderSetting.getAttribute("orientation").ToString();
        }
        bool isShow = Convert.ToBoolean(paperHeaderSetting.getAttribute("isShow"));

        // Template choice: A3 with 2 columns uses A3C2.doc, B4 or 8K with 2 columns uses 8KC2.doc,
        // and anything else uses A4.doc. Convert.ToString on a missing session value returns an
        // empty string, so the Equals calls below do not see null.
        string FWordTemplate = "A4.doc";
        string paperSize = Convert.ToString(context.Session["paper_PaperSize"]);

        string pluginName = ConfigManager.GetConfig("PluginName");

        bool showLineBetween = false;
        if (paperHeaderSetting.ContainsKey("showLineBetween"))
        {
            showLineBetween = Convert.ToBoolean(paperHeaderSetting.getAttribute("showLineBetween").ToString());
        }

        string Columns = Convert.ToString(context.Session["paper_Columns"]);

        if ("A3".Equals(paperSize, StringComparison.CurrentCultureIgnoreCase) && Columns.Equals("2"))
        {
            FWordTemplate = "A3C2.doc";
        }
        else if ("B4".Equals(paperSize, StringComparison.CurrentCultureIgnoreCase) && Columns.Equals("2"))
        {
            FWordTemplate = "8KC2.doc";
        }
        else if ("8K".Equals(paperSize, StringComparison.CurrentCultureIgnoreCase) && Columns.Equals("2"))
        {
            FWordTemplate = "8KC2.doc";
        }
        else
        {
            FWordTemplate = "A4.doc";
        }

        // Repeats the login-region removal so raw preview HTML is handled too. On content that
        // PaperAllExportWord already cleaned, IndexOf returns -1 and nothing changes.
        if (isShow && orientation == "vertical")
        {
            int start = exportContent.IndexOf("<div id=\"_loginRegion\"");
            if (start < 0)
            {
                start = exportContent.IndexOf("<div id=_loginRegion", StringComparison.CurrentCultureIgnoreCase);
            }
            if (start >= 0)
            {
                int end = exportContent.IndexOf("</div>", start, StringComparison.CurrentCultureIgnoreCase);
                exportContent = exportContent.Remove(start, end - start + 6);
                if (exportContent.StartsWith("<br>", StringComparison.CurrentCultureIgnoreCase))
                {
                    exportContent = exportContent.Substring(4);
                }
            }
        }

        Document doc = null;
        doc = new Document(HttpContext.Current.Server.MapPath("~/Template") + "\\" + FWordTemplate);


        JsonObject pageSetting = null;
        if (paperFormatJson.ContainsKey("pageSetting"))
        {
            pageSetting = (JsonObject)paperFormatJson.getAttribute("pageSetting");
        }
        // A3 and B4 switch the first section to landscape. 8K and other sizes keep the template's
        // own page setup.
        if (!String.IsNullOrEmpty(paperSize))
        {
            if (paperSize.ToUpper().Equals("A3"))
            {
                doc.Sections[0].PageSetup.PaperSize = PaperSize.A3;
                doc.Sections[0].PageSetup.Orientation = Orientation.Landscape;
            }
            else if (paperSize.ToUpper().Equals("B4"))
            {
                doc.Sections[0].PageSetup.PaperSize = PaperSize.B4;
                doc.Sections[0].PageSetup.Orientation = Orientation.Landscape;
            }
        }
        if (!String.IsNullOrEmpty(Columns))//如果有分栏类型
        {
            // The session column count must be numeric or Convert.ToInt32 throws. Column spacing
            // is 48 points, and the divider line follows showLineBetween.
            doc.Sections[0].PageSetup.TextColumns.SetCount(Convert.ToInt32(Columns));
            doc.Sections[0].PageSetup.TextColumns.Spacing = 48;
            doc.Sections[0].PageSetup.TextColumns.LineBetween = showLineBetween;
        }
        if (pageSetting != null)
        {
            JsonObject pageMargin = null;
            if (pageSetting.ContainsKey("margin"))
            {
                pageMargin = pageSetting.getAttribute("margin") as JsonObject;
                double marginTop = Convert.ToDouble(pageMargin.getAttribute("top"));
                double marginBottom = Convert.ToDouble(pageMargin.getAttribute("bottom"));
                double marginLeft = Convert.ToDouble(pageMargin.getAttribute("left"));
                double marginRight = Convert.ToDouble(pageMargin.getAttribute("right"));
                // Stored margins are divided by 20 before being assigned to Aspose's point-based
                // margins. For example, a stored 1440 becomes 72.
                doc.Sections[0].PageSetup.TopMargin = marginTop / 20;
                doc.Sections[0].PageSetup.BottomMargin = marginBottom / 20;
                doc.Sections[0].PageSetup.LeftMargin = marginLeft / 20;
                doc.Sections[0].PageSetup.RightMargin = marginRight / 20;
            }

        }
        Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(doc);
        // Zero paragraph spacing and "at least" line spacing are set before InsertHtml, so the
        // inserted content starts from these defaults.
        builder.ParagraphFormat.SpaceBeforeAuto = false;
        builder.ParagraphFormat.SpaceAfter = 0;
        builder.ParagraphFormat.SpaceBefore = 0;
        builder.ParagraphFormat.LineSpacingRule = LineSpacingRule.AtLeast;

        // The HTML is appended after whatever the template already contains.
        builder.MoveToDocumentEnd();
        builder.InsertHtml(exportContent);


        string fileType = "docx";
        // The session file type decides the final extension and defaults to docx. The first save
        // below is always .docx because the later steps unzip it as a package.
        fileType = Convert.ToString(context.Session["paper_FileType"]);
        if (String.IsNullOrEmpty(fileType))
        {
            fileType = "docx";
        }
        paperName = ExportUtil.FilterFileName(paperName);
        string filePath = Path.Combine(ExportPath, paperName + ".docx");



        #region 答卷纸 参考答案分栏超过2栏

        // Only direct children of the first section's body are checked, not paragraphs inside
        // tables. A page break is forced before any paragraph whose first run contains 答卷纸 or
        // 参考答案.
        Body body = doc.FirstSection.Body;
        foreach (Node node in body.ChildNodes)
        {
            if ((node is Paragraph))
            {
                Paragraph para = (Paragraph)node;
                if (para.Runs != null && para.Runs.Count > 0)
                {
                    string firstRunText = para.Runs[0].Text.Trim();
                    if (firstRunText.Contains("答卷纸"))
                    {
                        Logger.Log(Logger.LEVEL.DEBUG, "PaperExportWord", "找到段落答卷纸");
                        para.ParagraphFormat.PageBreakBefore = true;
                    }
                    if (firstRunText.Contains("参考答案"))
                    {
                        Logger.Log(Logger.LEVEL.DEBUG, "PaperExportWord", "找到段落参考答案");
                        para.ParagraphFormat.PageBreakBefore = true;
                    }
                }
            }
        }
        #endregion 答卷纸 参考答案分栏超过2栏

               
        #region 分栏三栏以上左下对齐
        // Saved before the table pass and the unzip, which both read the file from disk.
        doc.Save(filePath);
        string docker = "";
        // partitionRegionSetting.partitionTableSetting must exist. When docker is "left", the file
        // is reopened and every table whose first cell text starts with "得" gets text wrapping set
        // to Around before saving again.
        JsonObject partitionSetting = paperFormatJson.getAttribute("partitionRegionSetting") as JsonObject;
        JsonObject partitionTableSetting = partitionSetting.getAttribute("partitionTableSetting") as JsonObject;
        if (partitionTableSetting.ContainsKey("docker"))
        {
            docker = partitionTableSetting.getAttribute("docker").ToString();
        }


        if (docker == "left")
        {
            doc = new Aspose.Words.Document(filePath);
            NodeList partitionList = doc.Sections[0].SelectNodes("//Table");

            for (int i = 0; i < partitionList.Count; i++)
            {
                Aspose.Words.Tables.Table table = partitionList[i] as Aspose.Words.Tables.Table;
                if (table.Rows[0].Cells[0].GetText().StartsWith("得"))
                {
                    table.TextWrapping = Aspose.Words.Tables.TextWrapping.Around;
                }
            }

            doc.Save(filePath);
        }
        #endregion
        
        #region 公式对应图片转换为公式
        // A fresh working folder for the unpacked package; an existing one from the same second is
        // deleted first.
        string zipPath = HttpContext.Current.Server.MapPath("~/Export");
        zipPath = zipPath + "\\Paper_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
        if (!Directory.Exists(zipPath))
        {
            Directory.CreateDirectory(zipPath);
        }
        else
        {
            Directory.Delete(zipPath, true);
            Directory.CreateDirectory(zipPath);
        }
        ZipClass zip = new ZipClass();
        zip.UnZip(filePath, zipPath);

        string documentXMLFile = zipPath + "\\word\\document.xml";
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(documentXMLFile);

        XmlNamespaceManager nsmgrDocument = new XmlNamespaceManager(xmlDoc.NameTable);
        nsmgrDocument.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
        nsmgrDocument.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
        nsmgrDocument.AddNamespace("v", "urn:schemas-microsoft-com:vml");
        nsmgrDocument.AddNamespace("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
        nsmgrDocument.AddNamespace("o", "urn:schemas-microsoft-com:office:office");

        // Each paragraph's properties get a w:textAlignment, which sets the vertical alignment of
        // characters on a line. The value is "bottom" when the paragraph's first direct run text
        // contains one or two Chinese numerals followed by "、", and "center" otherwise. For
        // example, "二、选择题" gets bottom.
        XmlNodeList xmllist = xmlDoc.SelectNodes("//w:pPr", nsmgrDocument);
        foreach (XmlNode xn in xmllist)
        {
            XmlElement ele = xmlDoc.CreateElement("w:textAlignment", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            XmlAttribute attr = xmlDoc.CreateAttribute("w", "val", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            attr.Value = "center";
            XmlNode xn_r_t = xn.ParentNode.SelectSingleNode("w:r/w:t", nsmgrDocument);
            if (xn_r_t != null)
            {
                string runText = xn_r_t.InnerText;
                Logger.Log(Logger.LEVEL.INFO,"PaperExportWord",runText);

                if (Regex.IsMatch(runText, @"[一二三四五六七八九十]{1,2}、"))
                {
                    attr.Value = "bottom";
                }
            }
            ele.SetAttributeNode(attr);
            xn.AppendChild(ele);
        }

        string documentRelFile = zipPath + "\\word\\_rels\\document.xml.rels";
        XmlDocument xmlDocRel = new XmlDocument();
        xmlDocRel.Load(documentRelFile);

        Dictionary<string, string> dicRel = new Dictionary<string, string>();

        int maxPlusField = 0;
        // Finds the highest relationship number by taking each Id after its "rId" prefix. For
        // example, rId1 to rId12 give 12, so new relationships start at rId13. An Id without a
        // numeric suffix would throw.
        foreach (XmlNode xn in xmlDocRel.DocumentElement.ChildNodes)
        {
            XmlElement ele = (XmlElement)xn;
            string id = ele.GetAttribute("Id");
            string target = ele.GetAttribute("Target");
            dicRel.Add(id, target);

            maxPlusField = Math.Max(Convert.ToInt32(id.Substring(3)), maxPlusField);
        }

        // This is the map GetDic_Equation stored, keyed by equation name. It is null if that
        // method did not run first, and the loop would then throw.
        Dictionary<string, string> dicEquation = HttpContext.Current.Session["Paper_DIC_Equation"] as Dictionary<string, string>;
        bool haveChange = false;

        foreach (KeyValuePair<string, string> kv in dicEquation)
        {
            string oleFile = string.Empty;
            string imageFile = string.Empty;

            XmlDocument xmlToUpdate = new XmlDocument();
            xmlToUpdate.XmlResolver = null;
            xmlToUpdate.LoadXml(kv.Value);
            // An entry whose XML root is office2003 carries an OLE object plus base64 files. Any
            // other root is treated as math markup to insert as it is.
            if (xmlToUpdate.DocumentElement.Name == "office2003")
            {
                //处理一个公式
                //要替换的公式的头信息
                XmlNodeList oldInfoList = xmlDoc.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgrDocument);

                if (oldInfoList.Count == 0)
                {
                    continue;
                }
                // haveChange is set only by this branch, so the content types are updated only
                // when .bin or .wmf parts were added.
                haveChange = true;


                XmlNamespaceManager nsmgrNew = new XmlNamespaceManager(xmlToUpdate.NameTable);
                nsmgrNew.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                nsmgrNew.AddNamespace("v", "urn:schemas-microsoft-com:vml");
                nsmgrNew.AddNamespace("o", "urn:schemas-microsoft-com:office:office");

                //取新的公式的内容
                XmlElement eleObj = xmlToUpdate.DocumentElement.SelectSingleNode("formula//w:object", nsmgrNew) as XmlElement;
                //插入新的公式
                XmlElement newNode = xmlDoc.ImportNode(eleObj, true) as XmlElement;

                Trim_xmlns(newNode);
                //处理.bin文件
                XmlNodeList oleObjectNodes = newNode.SelectNodes("//o:OLEObject", nsmgrDocument);
                foreach (XmlNode oleNode in oleObjectNodes)
                {
                    XmlElement oleEle = oleNode as XmlElement;
                    string fileID = oleEle.GetAttribute("r:id");
                    maxPlusField++;
                    oleEle.SetAttribute("r:id", "rId" + maxPlusField.ToString());
                    //-->找到对应的file【取出.bin文件并保存】。
                    XmlNode file1Node = xmlToUpdate.DocumentElement.SelectSingleNode("files/file[@id='" + fileID + "']");

                    // The number is read from disk right before each save. For example, with
                    // oleObject1.bin and oleObject3.bin present, the new file is oleObject4.bin.
                    oleFile = "oleObject" + GetCurObjectID(zipPath).ToString() + ".bin";
                    

                    byte[] fileBin = Convert.FromBase64String(file1Node.InnerText);
                    FileUtil.SaveFile(Path.Combine(zipPath, "word\\embeddings\\" + oleFile), fileBin);

                    //-->更新_rels类型如下：目标指定，关系id必须==attr.id
                    XmlElement ele = xmlDocRel.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                    ele.SetAttribute("Id", "rId" + maxPlusField.ToString());
                    ele.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject");
                    ele.SetAttribute("Target", "embeddings/" + oleFile);
                    xmlDocRel.DocumentElement.AppendChild(ele);
                }

                // The preview image of the object gets its own new rId and is saved as the next
                // imageN.wmf with an image relationship.
                XmlNode vnode = newNode.SelectSingleNode("//v:imagedata", nsmgrDocument);
                XmlElement vele = vnode as XmlElement;
                string vfileID = vele.GetAttribute("r:id");

                maxPlusField++;
                vele.SetAttribute("r:id", "rId" + maxPlusField.ToString());

                XmlNode file2Node = xmlToUpdate.DocumentElement.SelectSingleNode("files/file[@id='" + vfileID + "']");
                imageFile = "image" + GetCurImageID(zipPath).ToString() + ".wmf";
                byte[] fileBin2 = Convert.FromBase64String(file2Node.InnerText);
                FileUtil.SaveFile(Path.Combine(zipPath, "word\\media\\" + imageFile), fileBin2);

                XmlElement vRel = xmlDocRel.CreateElement("Relationship", "http://schemas.openxmlformats.org/package/2006/relationships");
                vRel.SetAttribute("Id", "rId" + maxPlusField.ToString());
                vRel.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image");
                vRel.SetAttribute("Target", "media/" + imageFile);
                xmlDocRel.DocumentElement.AppendChild(vRel);


                // Each matching drawing is replaced by a clone of the prepared object, so an
                // equation used several times keeps one shared set of parts.
                foreach (XmlNode oldNode in oldInfoList)
                {
                    //继续找img里的pict节点
                    XmlElement picNode = GetDrawingNode(oldNode);

                    picNode.ParentNode.InsertBefore(newNode.Clone(), picNode);
                    picNode.ParentNode.RemoveChild(picNode);

                }
            }
            else
            {
                // Math markup is imported again for each occurrence. Its xmlns:m declaration and
                // the xmlns:w declarations on w:rPr are removed so the document's own declarations
                // apply.
                XmlNodeList oldInfoList = xmlDoc.SelectNodes("//w:drawing//wp:inline//wp:docPr[@descr='OFFICE_" + kv.Key + "']", nsmgrDocument);
                if (oldInfoList.Count == 0)
                {
                    continue;
                }
                
                foreach (XmlNode oldNode in oldInfoList)
                {
                    //继续找img里的pict节点

                    XmlElement eqN = xmlToUpdate.DocumentElement;
                    XmlElement newNode = xmlDoc.ImportNode(eqN, true) as XmlElement;
                    Console.WriteLine(newNode.NamespaceURI);
                    newNode.RemoveAttribute("xmlns:m");

                    XmlNodeList rprlist = newNode.SelectNodes("//w:rPr", nsmgrDocument);
                    foreach (XmlNode rprnode in rprlist)
                    { 
                        XmlElement rprEle= rprnode as XmlElement;
                        rprEle.RemoveAttribute("xmlns:w");
                    }

                    XmlElement picNode = GetDrawingNode(oldNode);
                    // Math elements must sit in the paragraph beside runs. When the drawing is
                    // nested, for example inside a run, the equation goes after the paragraph's
                    // child that holds it, and then the drawing is removed.
                    if (picNode.ParentNode.Name != "w:p") { //不直接位于段落中
                        XmlNode pictXmlNode = null;
                        XmlElement picPNode = GetParagraphNode(picNode, out pictXmlNode);
                        picPNode.InsertAfter(newNode.Clone(), pictXmlNode);
                        picNode.ParentNode.RemoveChild(picNode);
                    }
                    else
                    {
                        picNode.ParentNode.RemoveChild(picNode);
                        picNode.ParentNode.InsertBefore(newNode.Clone(), picNode); 
                    }                    
                }
            }
        }
        

        // Both edited XML files are written back into the unpacked folder before it is zipped
        // again.
        xmlDocRel.Save(documentRelFile);
        xmlDoc.Save(documentXMLFile);

        // New parts with .bin and .wmf extensions need Default content types in
        // [Content_Types].xml. Each missing entry is added once.
        if (haveChange)
        {
            string contentXMLFile = zipPath + "\\[Content_Types].xml";
            XmlDocument xmlDocContent = new XmlDocument();
            xmlDocContent.Load(contentXMLFile);
            XmlNode xndef = xmlDocContent.DocumentElement.SelectSingleNode("//Default[@Extension=\"bin\"]");
            bool hasDefaultWMF = false;
            bool hasDefaultBin = false;

            foreach (XmlNode xn in xmlDocContent.DocumentElement.ChildNodes)
            {
                if (xn.Name == "Default")
                {
                    if (xn.Attributes["Extension"].Value == "wmf")
                    {
                        hasDefaultWMF = true;
                    }
                    if (xn.Attributes["Extension"].Value == "bin")
                    {
                        hasDefaultBin = true;
                    }
                }
            }

            if (!hasDefaultBin)
            {
                XmlElement element = xmlDocContent.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                element.SetAttribute("Extension", "bin");
                element.SetAttribute("ContentType", "application/vnd.openxmlformats-officedocument.oleObject");
                xmlDocContent.DocumentElement.AppendChild(element);
            }

            xndef = xmlDocContent.DocumentElement.SelectSingleNode("//Default[@Extension=\"wmf\"]");
            if (!hasDefaultWMF)
            {
                XmlElement element = xmlDocContent.CreateElement("Default", "http://schemas.openxmlformats.org/package/2006/content-types");
                element.SetAttribute("Extension", "wmf");
                element.SetAttribute("ContentType", "image/x-wmf");
                xmlDocContent.DocumentElement.AppendChild(element);
            }
            xmlDocContent.Save(contentXMLFile);
        }



        Dictionary<int, string> dicPnum = new Dictionary<int, string>();
        XmlNodeList lastRenderedPageBreakList = xmlDoc.SelectNodes("w:lastRenderedPageBreak", nsmgrDocument);
        int curPageNumField = 0;

        
        foreach(XmlNode node in lastRenderedPageBreakList){            
            string pText = node.ParentNode.InnerText;
            
            dicPnum.Add(curPageNumField, pText);
            
            curPageNumField++;
        }
        
        // The package is zipped at compression level 5 into filePath plus ".docx" and reopened so
        // Aspose can add the seal line.
        string zipFile = filePath + ".docx";
        zip.ZipFileFromDirectory(zipPath, zipFile, 5);
        doc = new Document(zipFile);

            #endregion

        #region 加印章
        // The seal line is drawn only for a shown, vertical login region. The BRABERELPlugin
        // writer is used when the configured plugin name contains that text, and WordBuilder with
        // the header's font and line settings is used otherwise.
        if (isShow && orientation == "vertical")
        {
            if (pluginName.Contains("BRABERELPlugin"))
            {
                BRABERELPlugin.WriteSealLine(doc, paperHeaderSetting.getAttribute("strHtml").ToString());
            }
            else
            {
                string text = paperHeaderSetting.getAttribute("strHtml").ToString();
                string fontFamily = "宋体";
                if (paperHeaderSetting.ContainsKey("fontFamily"))
                {
                    fontFamily = paperHeaderSetting.getAttribute("fontFamily").ToString();
                }
                double fontSize = 14;
                if (paperHeaderSetting.ContainsKey("fontSize"))
                {
                    fontSize = Convert.ToDouble(paperHeaderSetting.getAttribute("fontSize"));
                    // A configured size is scaled by 10.5/14, so 16 becomes 12. When no size is
                    // set, the default of 14 is used unscaled.
                    fontSize = (fontSize) * 10.5 / 14;
                }
                string line_style = "1";
                if (paperHeaderSetting.ContainsKey("line_style"))
                {
                    line_style = paperHeaderSetting.getAttribute("line_style").ToString();
                }
                bool doublePage = false;
                if (paperHeaderSetting.ContainsKey("doublePage"))
                {
                    doublePage = Convert.ToBoolean(paperHeaderSetting.getAttribute("doublePage"));
                }
                bool everyPage = false;
                if (paperHeaderSetting.ContainsKey("everyPage"))
                {
                    everyPage = Convert.ToBoolean(paperHeaderSetting.getAttribute("everyPage"));
                }
                string fontWeight = "";
                if (paperHeaderSetting.ContainsKey("fontWeight"))
                {
                    fontWeight = paperHeaderSetting.getAttribute("fontWeight").ToString();
                }
                WordBuilder.WriteSealLine(doc, text, fontFamily, fontWeight, fontSize, line_style, doublePage, everyPage);
            }
        }
        #endregion 加印章

        doc.Save(zipFile);

        // For other types, Aspose saves the zipped document under the chosen extension and picks
        // the format from it. For docx, the first save is replaced by the zipped file.
        if (fileType != "docx")
        {
            doc = new Document(zipFile);
            filePath = Path.Combine(ExportPath, paperName + "." + fileType);
            doc.Save(filePath);
        }
        else
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            File.Move(zipFile, filePath);
        }
        Thread.Sleep(50);

        // The unpacked working folder is removed. Any failure is only logged by DeleteDirectory.
        if (Directory.Exists(zipPath))
        {
            DeleteDirectory(zipPath);
            Logger.Log(Logger.LEVEL.DEBUG, "PaperExportWord", "delete " + zipPath);

            Thread.Sleep(50);
        }
        


        return filePath;
    }
    private void Trim_xmlns(XmlElement ele)
    {

        // Removes the v and w prefix declarations from this element only; its descendants keep any
        // declarations of their own.
        if (ele.HasAttribute("xmlns:v"))
        {
            ele.RemoveAttribute("xmlns:v");
        }
        if (ele.HasAttribute("xmlns:w"))
        {
            ele.RemoveAttribute("xmlns:w");
        }
    }
    /// <summary>
    /// 分析word/media里面的图片名称，获取最大值。
    /// </summary>
    /// <param name="zipPath">压缩文件解压后的目录</param>
    /// <returns></returns>
    private int GetCurImageID(string zipPath)
    {
        // Returns one more than the highest number in imageN files under word\media, creating the
        // folder if needed. For example, image1.png and image7.wmf give 8, and an empty folder
        // gives 1. The pattern reads at most three digits.
        string mediaDir = Path.Combine(zipPath, "word\\media");
        if (!Directory.Exists(mediaDir))
        {
            Directory.CreateDirectory(mediaDir);
        }
        string[] files = Directory.GetFiles(mediaDir);
        int max = 0;
        foreach (string f in files)
        {
            Match m = Regex.Match(f, @"image([0-9]{1,3})\.");
            if (m.Success)
            {
                max = Math.Max(Convert.ToInt32(m.Groups[1].Value), max);
            }
        }
        max++;
        return max;
    }

    private int GetCurObjectID(string zipPath)
    {
        // Works like GetCurImageID for oleObjectN.bin under word\embeddings, so oleObject2.bin
        // alone gives 3.
        string embeddingsDir = Path.Combine(zipPath, "word\\embeddings");
        if (!Directory.Exists(embeddingsDir))
        {
            Directory.CreateDirectory(embeddingsDir);
        }
        string[] files = Directory.GetFiles(embeddingsDir);
        int max = 0;
        foreach (string f in files)
        {
            Match m = Regex.Match(f, @"oleObject([0-9]{1,3})\.bin");
            if (m.Success)
            {
                max = Math.Max(Convert.ToInt32(m.Groups[1].Value), max);
            }
        }
        max++;
        return max;
    }

    private XmlElement GetPictNode(XmlNode node)
    {
        // Climbs the ancestors until a parent named w:pict. If none exists, ParentNode becomes
        // null at the top and the Name access throws.
        if (node.ParentNode.Name == "w:pict")
        {
            return node.ParentNode as XmlElement;
        }
        else
        {
            return GetPictNode(node.ParentNode);
        }
    }

    private XmlElement GetDrawingNode(XmlNode node)
    {
        // Climbs the ancestors until a parent named w:drawing. Callers pass a docPr found inside
        // w:drawing, so the climb ends there.
        if (node.ParentNode.Name == "w:drawing")
        {
            return node.ParentNode as XmlElement;
        }
        else
        {
            return GetDrawingNode(node.ParentNode);
        }
    }


    private void DeleteDirectory(string dir)
    {
        try
        {
            // Deletes depth-first: subfolders, then files, then the folder itself. The first
            // exception stops the rest and is only logged at DEBUG, so remaining items stay on
            // disk.
            if (Directory.Exists(dir))
            {
                string[] subdir = Directory.GetDirectories(dir);
                foreach (string s in subdir)
                {
                    DeleteDirectory(s);
                }
                string[] files = Directory.GetFiles(dir);
                foreach (string f in files)
                {
                    File.Delete(f);
                }
                Directory.Delete(dir);
            }
        }
        catch (Exception ex)
        {
            Nature.Common.Logger.Log(Logger.LEVEL.DEBUG, "_Export.DeleteDir", ex.Message + ex.StackTrace);

        }

    }


    private XmlElement GetParagraphNode(XmlNode node,out XmlNode pictParent)
    {
        // Returns the nearest w:p ancestor and, through pictParent, that paragraph's direct child
        // on the path. For example, from a drawing inside p/r, it returns p with pictParent set to
        // the r.
        if (node.ParentNode.Name == "w:p")
        {
            pictParent = node;
            return node.ParentNode as XmlElement;
        }
        else
        {
            XmlNode pm;
            XmlElement eleP = GetParagraphNode(node.ParentNode,out pm);
            pictParent = pm;
            return eleP;
        }
    }
    private Dictionary<string, string> GetDic_Equation(HttpContext context, int paperID)
    {
        // Builds the equation map from the cached problems XML, covering every EQU under any EQUS
        // element. OFFICE entries store their inner text, OFFICE2003 entries store their inner
        // XML, and the first entry for a name wins. An EQU without FTYPE or NAME throws. The map
        // is stored in the session for SavePaperExportWord and also returned.
        string xml = Nature.BLL.CacheManager.GetCache_PaperProblemsXML(paperID);
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(xml);
        XmlNode xn = xmlDoc.DocumentElement;

        Dictionary<string, string> dic_Equation = new Dictionary<string, string>();
        XmlNodeList xnEquss = xmlDoc.DocumentElement.SelectNodes("//EQUS");
        foreach (XmlNode xnEqus in xnEquss)
        {
            XmlNodeList xnEqus2 = xnEqus.SelectNodes("EQU");
            foreach (XmlNode xnEqu in xnEqus2)
            {
                Console.WriteLine(xnEqu.OuterXml);
                if (xnEqu.Attributes["FTYPE"].Value == "OFFICE")
                {
                    string name = xnEqu.Attributes["NAME"].Value;
                    if (!dic_Equation.ContainsKey(name))
                    {
                        dic_Equation.Add(name, xnEqu.InnerText);
                    }
                }
                else if (xnEqu.Attributes["FTYPE"].Value == "OFFICE2003")
                {
                    string name = xnEqu.Attributes["NAME"].Value;
                    if (!dic_Equation.ContainsKey(name))
                    {
                        dic_Equation.Add(name, xnEqu.InnerXml);
                    }
                }
            }
        }

        context.Session["Paper_DIC_Equation"] = dic_Equation;
        return dic_Equation;
    }

    #region 转换html为word时，将隐藏字段去掉
    private string replaceHiddenTag(string pContent)
    {         
        // The balancing-group pattern removes a whole hidden block, nested divs included. Each
        // inner <DIV> pushes group o and each </DIV> pops it, and (?(o)(?!)) fails unless the
        // count returns to zero at the final </DIV>. For example, <DIV id=_referenceAnswer
        // style="DISPLAY: none"><DIV>x</DIV></DIV> is removed entirely.
        Regex regEx = new Regex("(?is)<DIV id=_referenceAnswer style=(['\"]?)DISPLAY: none(['\"]?)[^>]*>" //hide ref
            + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);

        pContent = regEx.Replace(pContent, "");
        // This pattern covers the same block when style comes before id, with or without quotes.
        Regex regEx2 = new Regex("(?is)<DIV style=(['\"]?)DISPLAY: none[^>]*?(['\"]?) id=(['\"]?)_referenceAnswer(['\"]?)[^>]*>" //hide ref
            + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);

        pContent = regEx2.Replace(pContent, "");

        // The _testPaper patterns also allow spaces after "DISPLAY:" and cover both attribute
        // orders.
        Regex regEx_testPaper = new Regex("(?is)<DIV id=_testPaper style=(['\"]?)DISPLAY:[\\s]*none(['\"]?)[^>]*>" //hide ref
              + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);

        pContent = regEx_testPaper.Replace(pContent, "");

        Regex regEx2_testPaper = new Regex("(?is)<DIV style=(['\"]?)DISPLAY:[\\s]*none[^>]*?(['\"]?) id=(['\"]?)_testPaper(['\"]?)[^>]*>" //hide ref
            + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);

        pContent = regEx2_testPaper.Replace(pContent, "");

        Regex regEx_testPaperIdBeforeStyle = new Regex("(?is)<div id=(['\"]?)_testPaper(['\"]?)[^>]*style=(['\"]?)DISPLAY:[\\s]*none[^>]*?(['\"]?)>" 
            + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);
        pContent = regEx_testPaperIdBeforeStyle.Replace(pContent, "");


        // A hidden partition score table, matched by class, is removed with its nested content.
        Regex regEx3 = new Regex("(?is)<DIV class=_partitionScoreTable style=(['\"]?)DISPLAY: none(['\"]?)[^>]*>" //hide partition table
            + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);

        pContent = regEx3.Replace(pContent, "");

        // A hidden total score table, matched by id, is removed the same way.
        Regex regEx4 = new Regex("(?is)<DIV id=_totalScoreTable style=(['\"]?)DISPLAY: none(['\"]?)[^>]*>" //hide partition table
            + "(?><DIV[^>]*>(?<o>)|</DIV>(?<-o>)|(?:(?!</?DIV\\b).)*)*(?(o)(?!))</DIV>", RegexOptions.IgnoreCase);

        pContent = regEx4.Replace(pContent, "");



        //删除所有的含有隐藏属性的DIV
        Regex regEx5 = new Regex("(?is)<DIV[^>]*?style\\s*=\\s*(['\"]?)[^>'\"]*DISPLAY:\\s*none[^>'\"]*?(['\"]?)[^>]*?>.*?</DIV>", RegexOptions.IgnoreCase);
        // This catch-all stops at the first closing tag, so it runs after the balanced patterns
        // have removed the known nested blocks.
        pContent = regEx5.Replace(pContent, "");

        // Hidden spans are removed the same way, up to the first following </span>.
        Regex regEx6 = new Regex("(?is)<span[^>]*?style\\s*=\\s*(['\"]?)[^>'\"]*DISPLAY:\\s*none[^>'\"]*?(['\"]?)[^>]*?>.*?</span>", RegexOptions.IgnoreCase);
        pContent = regEx6.Replace(pContent, "");



        return pContent;
    }

    #endregion 转换html为word时，将隐藏字段去掉
    /// <summary>
    /// false makes ASP.NET create a new handler instance for each request instead of reusing one.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }

}
