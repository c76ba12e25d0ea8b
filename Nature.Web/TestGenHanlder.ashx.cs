/*
 * Serves the exam-paper generation pages through one HTTP endpoint, and picks a handler method
 * from the "action" request value once the login check passes. In the setup flow, SaveContents
 * first stores chapter choices in the session, and SavePaperDesignSettings then stores rule
 * settings there. In "template" mode, SavePaperDesignSettings also turns those session values into
 * a saved paper design plus a generated paper flagged with hideflag 2. LoadTemplateInformation
 * later finds that flagged paper by design id and returns its settings, author, per-partition
 * totals and an HTML rules table. CreatePaperByTemplate generates further papers from the design,
 * adjusted against earlier papers by a repeat rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Data;
using System.Text;
using System.Data.Common;
using Nature.DAL;
using Nature.Model;
using Nature.BLL;
using Nature.Common.Json;
using Nature.BLL.TestGen;
using System.Xml;
using System.Security.Cryptography;
using Nature.Common;
using Nature.DAL.Util;

/// <summary>
/// Implements IRequiresSessionState so that context.Session is populated, which every action
/// depends on because the multi-step setup passes its values between requests through session keys.
/// </summary>
public class TestGenHanlder : IHttpHandler,IRequiresSessionState
{
    /// <summary>
    /// These five fields are copied from the context at the start of ProcessRequest, and the
    /// private methods read them instead of taking the context, so they hold valid objects only
    /// during that call.
    /// </summary>
    private HttpSessionState Session = null;
    private HttpApplicationState Application = null;
    private HttpRequest Request = null;
    private HttpResponse Response = null;
    private HttpServerUtility Server = null;

    /// <summary>
    /// Runs the dispatch. An exception thrown by any handler method reaches the catch below, so
    /// each action either writes its own reply or the failure JSON.
    /// </summary>
    public void ProcessRequest(HttpContext context)
    {
        Session = context.Session;
        Application = context.Application;
        Request = context.Request;
        Response = context.Response;
        Server = context.Server;
        try
        {
            // The combined Request indexer is used, so the action may arrive in the query string
            // or in the posted form.
            string action = Request["action"];
            AbstractLoginChecker checker = LoginChecker.GetInstance();
            // When the login check fails, or the action matches none of the branches, nothing is
            // written and the client receives an empty body.
            if (checker.CheckLoginState())
            {
                if ("SaveTestGenContents".Equals(action))
                {
                    this.SaveContents();
                }
                else if ("SavePaperDesignSettings".Equals(action))
                {
                    this.SavePaperDesignSettings(context);
                }
                else if ("CreatePaperByTemplate".Equals(action))
                {
                    this.CreatePaperByTemplate();
                }
                else if ("LoadTemplateInformation".Equals(action))
                {
                    LoadTemplateInformation();
                }
                else if ("LoadTemplateInformationByPaperID".Equals(action))
                {
                }
            }
        }
        catch (Exception ex)
        {
            // Logs the message, stack trace and requested action. The client then gets success
            // false with the exception message, so callers can tell a failure from a normal reply
            // by the success flag.
            Logger.Log(Logger.LEVEL.ERROR, "testgen.ashx", "异常" +  ex.Message + ex.StackTrace +  ",ACTION:" +context.Request["action"]);
            JsonObject result = new JsonObject();
            result.setAttribute("success", false);
            result.setAttribute("msg", "异常，" + ex.Message);
            Response.Write(result.ToString());
        }

    }

    /// <summary>
    /// Reports the template's name, score, passing score and time straight from the design record,
    /// with a fixed repeat rate of 10. Unlike LoadTemplateInformation, it needs no generated paper
    /// to exist.
    /// </summary>
    private void LoadTemplateInformationv1()
    {
        // Convert.ToInt32 turns a missing form value into 0, which is then passed to the design
        // lookup.
        int paperDesignID = Convert.ToInt32(Request.Form["paperDesignID"]);
        PAPERDESIGN paperDesign = PAPERDESIGNManager.GetPaperDesign(paperDesignID);
        JsonObject result = new JsonObject();
        result.setAttribute("name", paperDesign.Name);      //试卷名称
        result.setAttribute("totalscore", paperDesign.Score);   //总分
        result.setAttribute("passingscore", paperDesign.PassingScore);      //的分
        result.setAttribute("timeAllocated", paperDesign.TimeAllocated);    //时间
        result.setAttribute("repeatRate", 10);      //试题重复率
        result.setAttribute("txt_classname", "");
        result.setAttribute("PluginName", ConfigManager.GetConfig("PluginName"));
        result.setAttribute("success", true);
        Response.Write(result.ToString());
    }


    /// <summary>
    /// Builds the settings dialog data for a template. It goes from design id to the hidden paper
    /// generated for it, and reads totals, author and problem breakdown from that paper, with the
    /// rules table taken from its design.
    /// </summary>
    private void LoadTemplateInformation()
    {
        int paperDesignID = Convert.ToInt32(Request.Form["paperDesignID"]);
        // Resolves the paper that SavePaperDesignSettings created in template mode with hideflag
        // 2. The design must therefore have been saved through that path before this action can
        // succeed.
        int paperID = GetPaperIDbyPaperDesignID(paperDesignID);
        var paper = Nature.BLL.PaperManager.GetPaper(paperID);
        // The design is reloaded through the paper's own PaperDesignID, so name and rules always
        // match the paper whose totals are reported.
        PAPERDESIGN paperDesign = PAPERDESIGNManager.GetPaperDesign(paper.PaperDesignID);
        JsonObject result = new JsonObject();
        result.setAttribute("name", paperDesign.Name);      //试卷名称
        // Score, passing score and time come from the paper record, not from the design, which may
        // differ when the paper was created with other values.
        result.setAttribute("totalscore", paper.TotalScore);   //总分
        result.setAttribute("passingscore", paper.PassingScore);      //的分
        result.setAttribute("timeAllocated", paper.TimeAllocated);    //时间
        // The fixed 10 matches the default repeat rate that CreatePaperByTemplate falls back to
        // when the client sends no usable value.
        result.setAttribute("repeatRate", 10);      //试题重复率
        result.setAttribute("txt_classname", "");
        result.setAttribute("PluginName", ConfigManager.GetConfig("PluginName"));

        string authorName = string.Empty;
        // The author label is built as ChineseName(Name), then prefixed with the group names and a
        // backslash. For example, group "G1" and names "CN" and "u1" give "G1\CN(u1)"; with no
        // groups it stays "CN(u1)".
        var user = CacheManager.GetCache_UserInfo(paper.CreateID);
        if (user!=null)
        {
            authorName = user.ChineseName + "(" + user.Name + ")";
        }
        // Group names are looked up only when a cached user was found, so an unknown creator
        // yields an empty author string rather than a lone group path.
        if (!string.IsNullOrEmpty(authorName))
        {
            var groupNames = GROUPUSERManager.GetGroupNames(paper.CreateID, false);
            authorName = (string.IsNullOrEmpty(groupNames) ? "" : groupNames + "\\") + authorName;
        }

        result.setAttribute("author", authorName);

        // Per-partition problem counts and mark sums are taken from the cached problems of the
        // paper, see GetProblemTotal.
        var problems = CacheManager.GetCache_PaperProblems(paperID);
        var jt = GetProblemTotal(problems);
        result.setAttribute("partitions", jt);

        // Returns HTML table text, or an empty string when the rules are not a JSON array or
        // cannot be read.
        var rules = GetRulesInformation(paperDesign);
        result.setAttribute("typeName", "题型题量组卷");
        result.setAttribute("rules_info", rules);

        result.setAttribute("success", true);
        Response.Write(result.ToString());
    }

    

    /// <summary>
    /// Renders the design's RulesUsed as an HTML table. Only two paper types are handled, and each
    /// requires the rules text to start with "["; every other case returns an empty string.
    /// </summary>
    private string GetRulesInformation(PAPERDESIGN pd)
    {
        try
        {
            //题型题量的情况：以table填充。
            string rules = pd.RulesUsed;
            var rulesInfoHtml = new StringBuilder();
            // Each array item carries fpid, count and mark. For example,
            // {"fpid":3,"count":5,"mark":2} becomes a row with the name of partition 3, then 5,
            // then "2.00".
            if (pd.PaperType == (int)PAPERDESIGN.enumPaperType.题型题量 && pd.RulesUsed.StartsWith("["))
            {
                rulesInfoHtml.AppendLine("<table class=\"layui-table\">");
                rulesInfoHtml.AppendLine("<tr><th>题型</th><th>题数</th><th>每题分值</th></tr>");
                var jt = Nature.Common.Json.JsonTextParser.ParseText(pd.RulesUsed) as JsonArray;
                var random = new Random();
                for (int j = 0; j < jt.Items.Count; j++)
                {
                    var jo = (JsonObject)jt.Items[j];
                    var featurePartitionID = Convert.ToInt32(jo.getAttribute("fpid"));
                    var count = Convert.ToInt32(jo.getAttribute("count"));
                    var mark = Convert.ToDouble(jo.getAttribute("mark"));
                    // The partition list comes from the cache on every item, and the name is
                    // matched by FeaturepartitionID.
                    var list = CacheManager.GetCache_TYPE_PARTITIONS();
                    var fp = list.Find(fptemp => fptemp.FeaturepartitionID == featurePartitionID);
                    if (fp != null)
                    {
                        rulesInfoHtml.AppendLine("<tr><td>" + fp.Name + "</td><td>" + count + "</td><td>" + mark.ToString("0.00") + "</td></tr>");
                    }
                    else
                    {
                        // A rule whose partition id is not in the cache is logged and left out of
                        // the table, and the remaining rows still render.
                        Logger.Log(Logger.LEVEL.ERROR, "SoldaZa.LoadTestGenInformation", "找不到题型:" + featurePartitionID);
                    }

                }
                rulesInfoHtml.AppendLine("</table>");
            }
            //章节题型：由于html页里的表头都是预先设置好了的，所以这里的table的header里的th就只写到前3列。
            else if (pd.PaperType == (int)PAPERDESIGN.enumPaperType.章节题型 && pd.RulesUsed.StartsWith("["))
            {
                var dicCountTotal = new Dictionary<int, double>();
                var jsonTextParser = new JsonTextParser();
                // Each item is one chapter rule holding either courseID or contentID, plus a
                // partitions array of {fpid, count, point} entries.
                var result = (JsonArray)JsonTextParser.ParseText(pd.RulesUsed);
                var dt = new DataTable();
                var partitionTitles = "";
                var ncount = 0;//标记第几章
                rulesInfoHtml.AppendLine("<table class=\"layui-table\">");
                // Each rule adds one table row. The header string is rebuilt on every pass but
                // appended only for the first rule, so the columns follow the first rule's
                // partition order.
                foreach (var item in result.Items)
                {
                    ncount++;
                    var rule = item as JsonObject;
                    var cid1 = 0;
                    var cid2 = 0;
                    var sectionOrChapterName = "";
                    decimal subTotal = 0;
                    if (rule.ContainsKey("courseID"))
                    {
                        cid1 = Convert.ToInt32(rule.getAttribute("courseID"));
                    }
                    else
                    {
                        cid2 = Convert.ToInt32(rule.getAttribute("contentID"));
                    }

                    var jsonArray = rule.getAttribute("partitions") as JsonArray;
                    //分题型
                    var secOrChapTr = "<tr>";

                    // The row label is the content name indented by content.Level full-width
                    // spaces. When the lookup returns null, the label falls back to the prefix
                    // plus the numeric id.
                    var content = Nature.BLL.CONTENTManager.GetContentByID(cid2);
                    sectionOrChapterName = null == content ? "章节" + cid2 : space2(content.Level) + content.Name;

                    secOrChapTr += "<td>" + sectionOrChapterName + "</td>";

                    //头表也循环一遍
                    partitionTitles = "<tr>";
                    // Header cells name each partition with its per-problem points, mirroring the
                    // body cells built in the same loop so that the first rule's header and cells
                    // line up.
                    partitionTitles += "<th>章节\\题数</th>";
                    foreach (var rio in jsonArray.Items)
                    {
                        var fpid = 0;
                        var count = 0;
                        decimal point = 0;
                        var rioJson = rio as JsonObject;
                        fpid = Convert.ToInt32(rioJson.getAttribute("fpid"));
                        count = Convert.ToInt32(rioJson.getAttribute("count"));
                        point = Convert.ToDecimal(rioJson.getAttribute("point"));
                        var mark = 0;

                        //题型头部
                        var featurePartitionID = 0;
                        // markTotal is the per-problem point times the count; for example, count 3
                        // and point 2.5 give a cell reading 3题,7.5分.
                        var markTotal = point*count;

                        featurePartitionID = fpid;
                        var list = CacheManager.GetCache_TYPE_PARTITIONS();
                        var fp = list.Find(fptemp => fptemp.FeaturepartitionID == featurePartitionID);
                        if (fp != null)
                        {
                            partitionTitles += "<th>" + fp.Name + "(每题" + point + "分)</th>";
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "SoldaZa.LoadTestGenInformation", "找不到题型:" + featurePartitionID);
                        }
                        // A zero count still emits a blank cell so later columns keep their place.
                        // Only nonzero counts add to subTotal, which decides whether the row is
                        // kept.
                        if (count == 0)
                        {
                            secOrChapTr += "<td>&nbsp;</td>";
                        }
                        else
                        {
                            subTotal += count;
                            secOrChapTr += "<td>" + count + "题," + markTotal + "分</td>";
                        }

                    }
                    secOrChapTr += "</tr>";
                    partitionTitles += "</tr>";
                    if (ncount==1)
                    {
                        rulesInfoHtml.AppendLine(partitionTitles);
                    }
                    if (subTotal > 0)//缺少章节时,保留标题,否则去除
                        rulesInfoHtml.AppendLine(secOrChapTr);
                }

                rulesInfoHtml.AppendLine("</table>");
            }

            // For paper types other than the two handled above, the builder is still empty here,
            // so the caller gets an empty string.
            return rulesInfoHtml.ToString();
        }
        catch (Exception e)
        {
            // Any parse or cast error is logged and turned into an empty string, so
            // LoadTemplateInformation still replies with success and an empty rules_info.
            Logger.Log(Logger.LEVEL.ERROR, "LoadRulesInfo异常", "无法读取试卷结构信息。" + e.Message + e.StackTrace);
            return string.Empty;
        }

    }


    /// <summary>
    /// 得到paperdesignid对应的paperid。
    /// </summary>
    private int GetPaperIDbyPaperDesignID(int paperDesignID)
    {
        // Finds the paper row for the design that carries hideflag 2, the flag
        // SavePaperDesignSettings sets on its generated template paper.
        IDBHelper helper = DBUtil.GetInstance();
        var sql = "select paperid from paper where hideflag=2 and paperdesignID=@paperDesignID";
        var paperID = (int)helper.ExecuteScalar(sql, helper.MakeInParam("paperDesignID", paperDesignID));//如果是多个记录的话，只返回第一个唯一记录。
        return paperID;

    }

    /// <summary>
    /// Returns count full-width spaces used to indent chapter names by level. For example, 2 gives
    /// two spaces, and 0 or a negative count gives an empty string.
    /// </summary>
    public string space2(int count)
    {
        string s = "";
        for (int i = 0; i < count; i++)
        {
            s += "　";//UTF-8的全角空格
        }
        return s;
    }


    /// <summary>
    /// Groups cached problems by PartitionID into JSON objects with name, help, count and summed
    /// mark. For example, non-group problems with marks 2 and 3 in partition 5 and mark 4 in
    /// partition 7 yield {count 2, mark 5} and {count 1, mark 4}.
    /// </summary>
    private List<JsonObject> GetProblemTotal(Dictionary<int, Nature.Model.Test.ProblemCache> problems)
    {
        var partitionTotals = new Dictionary<int, JsonObject>();
        foreach (var kv in problems)
        {
            var key = kv.Key;
            var pc = kv.Value;
            // Group entries are skipped, so only individual problems add to counts and marks.
            if (pc.IsGroup) continue;
            // For an existing partition, a fresh object replaces the stored one, holding the
            // previous count plus one and the previous mark plus this problem's mark, with name
            // and help taken from the current problem.
            if (partitionTotals.ContainsKey(pc.PartitionID))
            {
                var count = Convert.ToInt32(partitionTotals[pc.PartitionID].getAttribute("count"));
                var mark = Convert.ToSingle(partitionTotals[pc.PartitionID].getAttribute("mark"));
                var jo = new JsonObject();
                jo.setAttribute("name", pc.PartitionName); //模块名
                jo.setAttribute("help", pc.PartitionExt.Help); //模块名
                jo.setAttribute("mark", mark + Convert.ToSingle(pc.Mark));
                jo.setAttribute("count", count + 1);//考点的个数
                partitionTotals[pc.PartitionID] = jo;
            }
            else
            {
                var jo = new JsonObject();
                jo.setAttribute("name", pc.PartitionName);//模块名
                jo.setAttribute("help", pc.PartitionExt.Help);// 考点名
                jo.setAttribute("mark", Convert.ToSingle(pc.Mark));
                jo.setAttribute("count", 1);
                partitionTotals.Add(pc.PartitionID, jo);
            }
        }

        var totalList = new List<JsonObject>();
        foreach (var item in partitionTotals.Values)
        {
            totalList.Add(item);
        }

        return totalList;
    }

    //生成并保存一条paper数据记录
    private void CreatePaperByTemplate()
    {
        // Generates a new paper from a saved design, adjusts it against the problems of earlier
        // papers from the same design, and saves it with the settings posted in the data JSON.
        var pluginName = ConfigManager.GetConfig("PluginName");
        var hideflag = 0;
        // The same hideflag is used both in the history query and on the new paper, so papers
        // created under the two plugin settings never count as each other's history.
        if ("QDQTPlugin".Equals(pluginName))
        {
            hideflag = 100; //表示此数据库中保存的是 临时题库里的 试题..
        }
        var loginUserID = LoginChecker.GetUserID();
        Logger.Log(Logger.LEVEL.ERROR, "testgen.ashx>CreatePaperByTemplate", "PaperDesignID:" + Request["PaperDesignID"]);
        // A missing PaperDesignID converts to 0 before the design lookup.
        var paperDesignID = Convert.ToInt32(Request["PaperDesignID"]);
        var paperDesign = PAPERDESIGNManager.GetPaperDesign(paperDesignID);
        var data = Request["data"];
        // The data value must be a JSON object. It supplies name, totalscore, passingscore,
        // timeAllocated, publishdate, password and repeatRate.
        var jor = JsonTextParser.ParseText(data) as JsonObject;

        var papercontent = PAPERCreator.CreatePaperByTemplate(paperDesign);

        //获得模板试卷生成的历史试卷的试题ID
        var problemsIDHistory = new List<int>();
        // Collects the ids of undeleted papers from this design with the same hideflag. With
        // hideflag 0, the hideflag 2 template paper is therefore not part of the history.
        var sql = "select paperid from paper where paperdesignid=@paperdesignid and deleteflag=0 and hideflag=" + hideflag;
        var helper = DBUtil.GetInstance();
        var dataTable = new DataTable();
        helper.Fill(dataTable, sql, helper.MakeInParam("paperdesignid", paperDesignID));
        foreach (DataRow dr in dataTable.Rows)
        {
            problemsIDHistory.Add(Convert.ToInt32(dr["paperID"]));
        }

        // The catch keeps the default of 10 only when the conversion throws; any value the
        // conversion accepts replaces it.
        var repeatRate = 10d;
        try
        {
            repeatRate = Convert.ToDouble(jor["repeatRate"]);
        }
        catch (Exception)
        {
        }
        // Runs before the student paper is built, so both the problems attached to the paper and
        // the ids saved later come from the adjusted content.
        PAPERCreator.HandlePaperRepetitionRate(papercontent, repeatRate, problemsIDHistory);
        //移除重复率大的试题...
 
        var name = jor.getAttribute("name").ToString();
        var totalscore = Convert.ToDouble(jor.getAttribute("totalscore"));
        var passingscore = Convert.ToDouble(jor.getAttribute("passingscore"));
        var timeAllocated = Convert.ToInt32(jor.getAttribute("timeAllocated"));
        var problems = StudentPaperCreator.BuildPaperFromProblemDic(papercontent);
        problems = StudentPaperCreator.HandleImages_StudentPaper(problems);
        PAPER paper = new PAPER();
        paper.PaperDesign = paperDesign;
        paper.TimeAllocated = Convert.ToInt32(jor.getAttribute("timeAllocated"));
        paper.TotalScore = Convert.ToDecimal(jor.getAttribute("totalscore"));
        paper.PassingScore = Convert.ToDecimal(jor.getAttribute("passingscore"));
        // Convert.ToDateTime turns a null publishdate into DateTime.MinValue and throws on
        // unparsable text, which the dispatcher reports as a failure.
        paper.DateUsed = Convert.ToDateTime(jor.getAttribute("publishdate"));
        // GetString maps a missing password to an empty string.
        paper.Pwd = GetString(jor.getAttribute("password"));
        paper.Problems = problems;
        paper.CreateID = Convert.ToInt32(loginUserID);
        paper.Description = PaperManager.GetCourseIDs(Convert.ToInt32(paperDesignID));
        // The creator must be present in the user cache, because BranchGroupID is read from the
        // cached record without a null check.
        paper.BranchGroupID = Convert.ToInt32(CacheManager.GetCache_UserInfo(paper.CreateID).BranchGroupID);
        
        paper.HideFlag = hideflag;
        if (!String.IsNullOrEmpty(name))
        {
            // The name arrives URL-encoded and is decoded here. An empty name leaves Name at its
            // default.
            paper.Name = HttpUtility.UrlDecode(name);
        }
        // AddPaper must run first, because its returned id is the key the problem ids are saved
        // under.
        var paperID = PaperManager.AddPaper(paper);
        PaperManager.SavePaperProblemIDs(paperID, papercontent);
     
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        result.setAttribute("code", 1);
        // Replies with the shared success constant.
        Response.Write(JsonUtil.JSONTRUE);
    }

    /// <summary>
    /// Converts a possibly null value to text, mapping null to an empty string instead of throwing
    /// as ToString would.
    /// </summary>
    private string GetString(object value)
    {
        string ret = string.Empty;
        if (value != null)
        {
            ret = value.ToString();
        }
        return ret;
    }

    /// <summary>
    /// Stores one step of rule settings in the session according to type. In template mode, it also
    /// builds and saves a template design and a hidden paper from all collected session values.
    /// </summary>
    private void SavePaperDesignSettings(HttpContext context)
    {
        JsonObject result = new JsonObject();
        var mode = Request["mode"];
        var type = Request["type"];
        // The rules text arrives base64-encoded and is decoded as UTF-8 before it is stored or
        // parsed.
        var rules = Nature.Common.Util.DecodeBase64("utf-8", Request["rules"]);
        var courseXML = string.Empty;
        if (context.Session[SessionList.courseXML] != null)
        {
            courseXML = context.Session[SessionList.courseXML].ToString();
        }
        Logger.Log(Logger.LEVEL.INFO, "TestGenContentTypeSave.aspx", "出卷类型" + type + ",章节范围：" + courseXML + ",出题规则：" + rules);
        //保存点选章节时的出题规则
        if (type == "1")
        {
            // Request.Form is read here rather than the combined collection used for dispatch, so
            // the form's own action field chooses which of the two session keys receives the
            // value.
            var action = Request.Form["action"];
            if ("saveFirstTab".Equals(action))
            {
                var featureIDStr = Request.Form["featureid"];
                var contentsStr = Request.Form["contents"];
                // Stores hand-built text with the raw featureid and contents form values inserted
                // as they are.
                Session["PA_PD_associate_content1"] = "{featureID:" + featureIDStr + ",contents:" + contentsStr + "}";
            }
            else
            {
                Session["contentTypeSetting_associate"] = rules;
            }

        }
        //保存比例章节式的出题参数
        else if (type == "2")
        {
            // contentPercent must be present, because its value is converted with ToString.
            // featurePercent and contentRoot fall back to empty strings through GetString; all
            // three are read later by GetRulesused.
            var jor = Nature.Common.Json.JsonTextParser.ParseText(rules) as JsonObject;
            Session[SessionList.PA_DE_ContentPercent] = (jor.getAttribute("contentPercent")).ToString();
            Session[SessionList.PA_DE_FeaturePercent] = GetString(jor.getAttribute("featurePercent"));
            Session[SessionList.PA_DE_ContentRoot] = GetString(jor.getAttribute("contentRoot"));

        }
        //保存题型题量式的出题参数
        else if (type == ((int)PAPERDESIGN.enumPaperType.题型题量).ToString())
        {
            // Stored unchanged and later copied into RulesUsed when a template of this type is
            // saved.
            Session[SessionList.PA_DE_TypeSettings] = rules;
        }
        else if (type == ((int)PAPERDESIGN.enumPaperType.章节题型).ToString())
        {
            var contentTypeSettings = rules;
            var jor = Nature.Common.Json.JsonTextParser.ParseText(contentTypeSettings) as JsonObject;
            // Requires PA_DE_ContentLevel in the session, which SaveContents stores. When it is
            // missing, ToString throws.
            var courseid = Session[SessionList.PA_DE_ContentLevel].ToString();
            // At level "99", every occurrence of the text contentID is renamed to courseID.
            // GetRulesInformation's chapter branch then reads the id through its courseID key.
            if (courseid == "99")
            {
                contentTypeSettings = contentTypeSettings.Replace("contentID", "courseID");//我在网站前台，全都统一使用contentID作为章节节点的id键,
            }
            Logger.Log(Logger.LEVEL.INFO, "TestGenContentTypeSave.aspx", contentTypeSettings);

            Session[SessionList.PA_DE_ContentTypeSettings] = contentTypeSettings;
        }

        // =2会把试卷保存到题库里。
        if ("template".Equals(mode))
        {
            // Every session value read with ToString below must be present. A missing key yields
            // null, so the resulting NullReferenceException ends in the dispatcher's failure
            // reply.
            var pdesignid = 0;
            var loginUserID = context.Session["LoginUserID"].ToString();
            var paperDesign = new PAPERDESIGN();
            paperDesign.Template = true;
            // An empty publishDate makes the design's publish time the current time.
            if (!string.IsNullOrEmpty(context.Session["publishDate"].ToString()))
            {
                paperDesign.DatePublish = DateTime.Parse(context.Session["publishDate"].ToString());
            }
            else
            {
                paperDesign.DatePublish = DateTime.Now;
            }
            if (!string.IsNullOrEmpty((HttpUtility.UrlDecode(context.Session["paperDesignName"].ToString()))))
                paperDesign.Name = HttpUtility.UrlDecode(context.Session["paperDesignName"].ToString());

            if (!string.IsNullOrEmpty(context.Session["passingScore"].ToString()))
                paperDesign.PassingScore = float.Parse(context.Session["passingScore"].ToString());
            if (!string.IsNullOrEmpty(context.Session["timeAllocated"].ToString()))
                paperDesign.TimeAllocated = Convert.ToInt32(context.Session["timeAllocated"]);
            else
            {
                // When no time is stored, the configured DEFAULT_TimeAllocated value is used, with
                // 90 as the fallback.
                var number = ConfigManager.GetNumber("DEFAULT_TimeAllocated", 90);
                paperDesign.TimeAllocated = Convert.ToInt32(number);
            }
            if (!string.IsNullOrEmpty(context.Session["sumWeight"].ToString()))
                paperDesign.Weight = float.Parse(context.Session["sumWeight"].ToString());
            // Score is assigned before the rules are built, because GetRulesused2 receives it and
            // divides each posted value by it.
            if (!string.IsNullOrEmpty(context.Session["totalScore"].ToString()))
                paperDesign.Score = float.Parse(context.Session["totalScore"].ToString());
            if (!string.IsNullOrEmpty(context.Session["lockProblemsToDate"].ToString()))
                paperDesign.LockProblemstodate = Convert.ToDateTime(context.Session["lockProblemsToDate"].ToString());
            if (!string.IsNullOrEmpty(HttpUtility.UrlDecode(context.Session["templateDeScription"].ToString())))
                paperDesign.Templatedescription = HttpUtility.UrlDecode(context.Session["templateDeScription"].ToString());
            if (!string.IsNullOrEmpty(HttpUtility.UrlDecode(context.Session["description"].ToString())))
                paperDesign.Description = HttpUtility.UrlDecode(context.Session["description"].ToString());

            int subId = 0;
            // When an existing design id is in the session, subject, paper type, chapters and
            // rules are copied from that design instead of being rebuilt from session settings.
            if (!string.IsNullOrEmpty((context.Session["paperDesignID"].ToString())))
            {
                var paperDesignIDStr = context.Session["paperDesignID"].ToString();
                var pdTmp = PAPERDESIGNManager.GetPaperDesign(Convert.ToInt32(paperDesignIDStr));
                paperDesign.Subject = pdTmp.Subject;
                paperDesign.PaperType = pdTmp.PaperType;
                paperDesign.ContentsUsed = pdTmp.ContentsUsed;
                paperDesign.RulesUsed = pdTmp.RulesUsed;
                subId = pdTmp.Subject.SubjectID;
            }
            else
            {

                if (!string.IsNullOrEmpty(context.Session["subID"].ToString()))
                {
                    subId = Convert.ToInt32(context.Session["subID"].ToString());
                    if (subId == 0)
                    {
                        subId = -1;//0会报错
                    }
                    paperDesign.Subject = Nature.BLL.SUBJECTManager.GetSubject(subId);
                }
                // Without a source design, the type, chapter XML and rules are assembled from the
                // values stored by the earlier steps.
                if (!string.IsNullOrEmpty(context.Session[SessionList.PA_DE_PaperType].ToString()))
                    paperDesign.PaperType = Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]);
                if (!string.IsNullOrEmpty((context.Session[SessionList.courseXML].ToString())))
                    paperDesign.ContentsUsed = context.Session[SessionList.courseXML].ToString();
                // Type 1 produces XML weights through GetRulesused. The percentage type produces
                // XML through GetRulesused2; the other two types reuse the JSON stored by the type
                // branches above.
                if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == 1)
                {
                    paperDesign.RulesUsed = GetRulesused(context); //章节题型出题的第一种出题方式
                }
                else if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == ((int)PAPERDESIGN.enumPaperType.按百分比式))
                {
                    paperDesign.RulesUsed = GetRulesused2(context, rules, paperDesign.Score); //章节题型出题的第二种出题方式
                }
                else if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == ((int)PAPERDESIGN.enumPaperType.题型题量))
                {
                    //题型题量出题
                    paperDesign.RulesUsed = Session["PA_DE_TypeSettings"].ToString(); //习题题量出题
                }
                else if (Convert.ToInt32(Session[SessionList.PA_DE_PaperType]) == ((int)PAPERDESIGN.enumPaperType.章节题型))
                {
                    //章节题型出题
                    paperDesign.RulesUsed = Session[SessionList.PA_DE_ContentTypeSettings].ToString();
                }
            }
            // The design is saved first, and the same object is then handed to the generator and
            // attached to the paper.
            pdesignid = PAPERDESIGNManager.AddPaperDesign(paperDesign);
            //把数据填入试卷表
            var papercontent = PAPERCreator.CreatePaperByTemplate(paperDesign);
            var problems = StudentPaperCreator.BuildPaperFromProblemDic(papercontent);
            problems = StudentPaperCreator.HandleImages_StudentPaper(problems);
            PAPER paper = new PAPER();
            paper.PaperDesign = paperDesign;
            // The paper's time and scores are converted from the design values just assembled, so
            // design and paper start out equal.
            paper.TimeAllocated = Convert.ToInt32(paperDesign.TimeAllocated);
            paper.TotalScore = Convert.ToDecimal(paperDesign.Score);
            paper.PassingScore = Convert.ToDecimal(paperDesign.PassingScore);
            paper.Problems = problems;
            paper.CreateID = Convert.ToInt32(loginUserID);
            paper.BranchGroupID = Convert.ToInt32(CacheManager.GetCache_UserInfo(paper.CreateID).BranchGroupID);

            // Convert.ToString tolerates a missing key by giving an empty string, so these paper
            // fields are optional, unlike the design fields read above.
            if (!string.IsNullOrEmpty(Convert.ToString(context.Session["publishDate"])))
            {
                paper.DateUsed = DateTime.Parse(Convert.ToString(context.Session["publishDate"]));
            }
            else
            {
                paper.DateUsed = DateTime.Now;
            }

            if (!string.IsNullOrEmpty((HttpUtility.UrlDecode(Convert.ToString(context.Session["paperDesignName"])))))
                paper.Name = HttpUtility.UrlDecode(Convert.ToString(context.Session["paperDesignName"]));

            // The decoded courseIDs text fills both CourseIDs and Description.
            if (!string.IsNullOrEmpty(Convert.ToString(context.Session["courseIDs"])))
            {
                var str = HttpUtility.UrlDecode(Convert.ToString(context.Session["courseIDs"]));
                paper.CourseIDs = str;
                paper.Description = str;
            }
            if (!string.IsNullOrEmpty(Convert.ToString(context.Session["paperPassword"])))
                paper.Pwd = Convert.ToString(context.Session["paperPassword"]);
            // Flag 2 marks this as the template's own paper. GetPaperIDbyPaperDesignID looks up
            // exactly this flag for LoadTemplateInformation.
            paper.HideFlag = 2;

            var paperId = PaperManager.AddPaper(paper);
            PaperManager.SavePaperProblemIDs(paperId, papercontent);


        }

        // Success is reported for every type, whether or not template mode saved anything.
        result.setAttribute("success", true);
        Response.Write(result.ToString());


    }

    /// <summary>
    /// Stores the chapter selection and paper settings that SavePaperDesignSettings reads on later
    /// requests. It therefore must run before that action, especially before template mode.
    /// </summary>
    private void SaveContents()
    {
        // courseXML and contentIDs are required, because ToString on a missing form value throws.
        // The other values are stored as posted or through GetString.
        Session[SessionList.courseXML] = HttpUtility.HtmlDecode(Request.Form["courseXML"].ToString());
        Session["PA_DE_ContentIDs"] = Request.Form["contentIDs"].ToString();
        Session["weightLevelXML"] = HttpUtility.HtmlDecode(Request.Form["weightLevelXML"]);
        Session[SessionList.PA_DE_PaperType] = Request.Form["paperType"];
        Session[SessionList.PA_DE_ContentLevel] = Request.Form["contentLevel"];
        Session["courseIDs"] = GetString(Request.Form["courseIDs"]);
        Session["subID"] = GetString(Request.Form["subID"]);
        Session["paperDesignID"] = GetString(Request.Form["paperDesignID"]);
        // Writes a fixed reply text.
        Response.Write("{success:true}");
    }

/// <summary>
/// Builds the XML rule set for type 1 from session strings: an optional CONTENTS block, one FEATURE
/// element per feature object with FEATUREPARTITION children, and a SELECTCONTENTS list.
/// </summary>
private string GetRulesused(HttpContext context)
    {
        string featurePercent = "",
            contentPercent = "";
        XmlDocument xdoc = new XmlDocument();
        xdoc.LoadXml("<DEFAULT/>");
        XmlElement rootElt = xdoc.DocumentElement;
        XmlElement parentElt, childElt;

        /* 特征大类权重字典 */
        Dictionary<int, string> feaDic = new Dictionary<int, string>();
        // The session value is parsed by stripping braces, splitting on commas and colons and
        // removing quotes. For example, {"1":"30","2":"70"} gives entries 1 to "30" and 2 to "70".
        string feaWt = context.Session[SessionList.PA_DE_FeatureWeights].ToString();
        feaWt = feaWt.Replace("{", "").Replace("}", "");
        string[] feaWtArr = feaWt.Split(',');
        string feaID = null, feaVal = null;
        for (int i = 0; i < feaWtArr.Length; i++)
        {
            feaID = feaWtArr[i].Split(':')[0].Replace("\"", "");
            feaVal = feaWtArr[i].Split(':')[1].Replace("\"", "");
            // A duplicate id makes Dictionary.Add throw, and an entry without a colon makes the
            // index into the split result throw.
            feaDic.Add(Convert.ToInt32(feaID), feaVal);
        }

        /* 章节大类权重字典 */
        Dictionary<int, string> conDic = new Dictionary<int, string>();
        string conWt = context.Session[SessionList.PA_DE_ContentPercent].ToString();
        conWt = conWt.Replace("{", "").Replace("}", "");
        string[] conWtArr = conWt.Split(',');
        string conID = null, conVal = null;
        for (int i = 0; i < conWtArr.Length; i++)
        {
            conID = conWtArr[i].Split(':')[0].Replace("\"", "");
            conVal = conWtArr[i].Split(':')[1].Replace("\"", "");
            // Chapter percentages are stored as fractions; for example, "40" becomes "0.4".
            conDic.Add(Convert.ToInt32(conID), (Convert.ToDouble(conVal) / 100).ToString());
        }

        //读取特征大类对应的权重
        /* 为了兼容旧的设置文章节参数 */
        featurePercent = context.Session[SessionList.PA_DE_FeaturePercent].ToString();
        // A feature id of 0 adds a CONTENTS element with ID 0, carrying that weight as VALUE, plus
        // one CONTENT child per chapter with its fraction.
        if (feaDic.ContainsKey(0))
        {
            featurePercent = "CONTENTS";
            contentPercent = "CONTENT";
            childElt = xdoc.CreateElement(featurePercent);
            childElt.SetAttribute("ID", "0");
            string weight = null;
            int contentsKey = 0;
            if (feaDic.TryGetValue(contentsKey, out weight))
            {
                childElt.SetAttribute("VALUE", weight);
            }
            parentElt = (XmlElement)rootElt.AppendChild(childElt);

            //获取章节节点
            foreach (int key in conDic.Keys)
            {
                childElt = xdoc.CreateElement(contentPercent);
                childElt.SetAttribute("ID", key.ToString());
                if (conDic.TryGetValue(key, out weight))
                {
                    childElt.SetAttribute("VALUE", weight);
                }
                parentElt.AppendChild(childElt);
            }
        }

        JsonArray featureArray = new JsonArray();
        // The literal "[]" skips parsing and leaves the feature array empty, so no FEATURE
        // elements are written.
        if (featurePercent != "[]")
        {
            featureArray = (JsonArray)JsonTextParser.ParseText(featurePercent);
        }

        // For example, {"featureID":3,"7":"25"} becomes FEATURE ID 3 with a FEATUREPARTITION child
        // having ID 7 and VALUE 0.25.
        foreach (Object o in featureArray.Items)
        {
            JsonObject jobject = (JsonObject)o;
            childElt = xdoc.CreateElement("FEATURE");
            ICollection cols = jobject.Keys;
            foreach (string key in cols)
            {
                if (key.ToString() == "featureID")//第一层初始单层节点以及选中章节列表
                {
                    childElt.SetAttribute("ID",
                        (jobject.getAttribute("featureID")).ToString());
                    /* 为了兼容旧参数 */
                    int featureID = Convert.ToInt32(((jobject.getAttribute("featureID")).ToString()));
                    // The feature's VALUE comes from the parsed weights when listed, otherwise
                    // "1".
                    if (feaDic.ContainsKey(featureID))
                    {
                        childElt.SetAttribute("VALUE", feaDic[featureID]);
                    }
                    else
                    {
                        childElt.SetAttribute("VALUE", "1");
                    }
                }
                else
                {
                    // Every key other than featureID is treated as a partition id with a
                    // percentage, which is divided by 100.
                    XmlElement featElt = xdoc.CreateElement("FEATUREPARTITION");
                    featElt.SetAttribute("ID", key);
                    featElt.SetAttribute("VALUE",
                        Convert.ToString((Convert.ToDouble(jobject.getAttribute(key.ToString())) / 100)));
                    childElt.AppendChild(featElt);
                }
            }
            xdoc.DocumentElement.AppendChild(childElt);
        }
        // The content root list is split on commas. An empty string still yields one SELCONTENT
        // element with an empty ID.
        childElt = xdoc.CreateElement("SELECTCONTENTS");
        parentElt = (XmlElement)rootElt.AppendChild(childElt);
        string contentRoot = context.Session[SessionList.PA_DE_ContentRoot].ToString();
        string[] conArr = contentRoot.Split(',');
        for (int i = 0; i < conArr.Length; i++)
        {
            childElt = xdoc.CreateElement("SELCONTENT");
            childElt.SetAttribute("ID", conArr[i].ToString());
            parentElt.AppendChild(childElt);
        }

        return xdoc.InnerXml;
    }

    /// <summary>
    /// Converts posted chapter and partition values into one DataTable per featureID. Each row
    /// holds contentid, featurepartionid and value divided by sumScore; the dictionary is also
    /// stored in the session and returned.
    /// </summary>
    private Dictionary<string, DataTable> GetDicFeature(string contentTypeSetting, double sumScore)
    {
        Dictionary<string, DataTable> dtDic = new Dictionary<string, DataTable>();
        object featureID;
        List<int> contentIDs = new List<int>();
        //序列化传过来的数据
        JsonArray featureArray = new JsonArray();
        JsonTextParser jsonTextParser = new JsonTextParser();
        // Expects an array of features, each with featureID and a contents array. Each content
        // holds contentID and a partitions array of {partitionID, value}.
        featureArray = (JsonArray)jsonTextParser.Parse(contentTypeSetting);
        DataTable weightTable;
        List<string> partitionList;
        //遍历featureArray
        foreach (Object o in featureArray.Items)
        {
            weightTable = new DataTable();
            weightTable.Columns.Add("contentid");
            weightTable.Columns.Add("featurepartionid");
            weightTable.Columns.Add("value", typeof(double));
            partitionList = new List<string>();
            JsonObject jobject = (JsonObject)o;
            featureID = jobject.getAttribute("featureID");//featurepartitionid
            object i = 1;
            JsonArray contentArray = (JsonArray)jobject.getAttribute("contents");
            // The break limits this pass to the first content, so partitionList holds only the
            // first content's partition ids.
            foreach (Object contentItem in contentArray.Items)
            {
                JsonObject contentJson = (JsonObject)contentItem;
                JsonArray partitionJsonArray = (JsonArray)contentJson.getAttribute("partitions");
                foreach (Object partitionItem in partitionJsonArray.Items)
                {
                    JsonObject partitionJson = (JsonObject)partitionItem;
                    object partitionId = partitionJson.getAttribute("partitionID");
                    partitionList.Add(partitionId.ToString());
                }
                break;
            }
            // The session partition table widens the matrix, and supplies the zero-padding rows,
            // only for feature "1".
            DataTable partitionTable = (DataTable)Session["Table_featurepartitionID"];
            int colCount = 0;
            if (partitionTable != null && featureID.ToString() == "1")
            {
                colCount = partitionTable.Rows.Count + 1;
            }
            else
            {
                colCount = partitionList.Count + 1;
            }
            // Matrix row 0 holds partition ids as the header, and column 0 holds content ids, with
            // one row per content below.
            object[,] weightMatrix = new object[contentArray.Items.Count + 1, colCount];
            int rowIndex = 1;
            int headerCount = 0;
            foreach (Object contentItem in contentArray.Items)
            {
                JsonObject contentJson = (JsonObject)contentItem;
                object partitions = contentJson.getAttribute("partitions");
                object contentID = contentJson.getAttribute("contentID");
                if (!contentIDs.Contains(Convert.ToInt32(contentID)))
                    contentIDs.Add(int.Parse(contentID.ToString()));
                JsonArray partitionArray = (JsonArray)partitions;
                int headerColumn = 1;
                // The header row is filled once, from the first content, followed for feature "1"
                // by table partitions missing from that content.
                if (headerCount == 0)
                {
                    foreach (Object partitionItem in partitionArray.Items)
                    {
                        JsonObject partitionJson = (JsonObject)partitionItem;
                        object partitionId = partitionJson.getAttribute("partitionID");
                        weightMatrix[0, 0] = 0;
                        weightMatrix[0, headerColumn] = Convert.ToInt32(partitionId);
                        headerColumn++;
                        headerCount++;
                    }
                    if (featureID.ToString() == "1")
                    {
                        foreach (DataRow fearow in partitionTable.Rows)
                        {
                            if (!partitionList.Contains(fearow[0].ToString()))
                            {
                                weightMatrix[0, headerColumn] = Convert.ToInt32(fearow[0].ToString());
                                headerColumn++;
                            }
                        }
                    }
                }
                DataRow row = null;
                int column = 1;
                weightMatrix[rowIndex, 0] = Convert.ToInt32(contentID.ToString());//首列
                foreach (Object partitionItem in partitionArray.Items)
                {
                    JsonObject partitionJson = (JsonObject)partitionItem;
                    object value = partitionJson.getAttribute("value");
                    object partitionId = partitionJson.getAttribute("partitionID");//首行
                    // Each weight is value over sumScore; for example, value 10 with sumScore 100
                    // stores 0.1.
                    weightMatrix[rowIndex, column] = Convert.ToDouble(value.ToString()) / sumScore;
                    row = weightTable.NewRow();
                    row["contentid"] = contentID.ToString();
                    row["featurepartionid"] = partitionId.ToString(); //所有题型
                    row["value"] = Convert.ToDouble(value.ToString()) / sumScore;
                    weightTable.Rows.Add(row);
                    column++;
                }
                // For feature "1", each content also gets zero-value rows for every partition in
                // the session table that the first content did not list.
                if (featureID.ToString() == "1")
                {
                    for (int j = column; j < colCount; j++)
                    {
                        weightMatrix[rowIndex, j] = 0;
                    }

                    foreach (DataRow fearow in partitionTable.Rows)
                    {
                        if (!partitionList.Contains(fearow[0].ToString()))
                        {
                            //把其他没有的考点添加进去
                            row = weightTable.NewRow();

                            row["contentid"] = contentID.ToString();
                            row["featurepartionid"] = Convert.ToInt32(fearow[0].ToString());

                            row["value"] = 0;
                            weightTable.Rows.Add(row);
                        }
                    }
                }
                rowIndex++;

            }
            // A repeated featureID makes Add throw, and the exception reaches the dispatcher.
            dtDic.Add(featureID.ToString(), weightTable);
        }
        Session["FeatureDics_Modify"] = dtDic;
        return dtDic;
    }

    /// <summary>
    /// Builds the percentage-type rule XML from GetDicFeature's tables: one FEATURE element per key
    /// containing NODE elements, then a SELECTCONTENTS list, all inside DEFAULT.
    /// </summary>
    private string GetRulesused2(HttpContext context, string rules, double sumScore)
    {
        Dictionary<string, DataTable> featureTables = GetDicFeature(rules, sumScore);
        List<string> contentIDs = new List<string>();
        StringBuilder sb = new StringBuilder();
        sb.Append("<DEFAULT>");
        foreach (object key in featureTables.Keys)
        {
            string keystr = key.ToString();
            sb.Append("<FEATURE ID=\"" + keystr + "\">");
            DataTable dt = featureTables[keystr];
            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<NODE CONTENT=\"" + row["contentid"] + "\" FEATUREPARTITION=\"" + row["featurepartionid"] + "\" VALUE=\"" + row["value"] + "\"/>");
                // Content ids are collected once each, in first-seen order, to form the SELCONTENT
                // list.
                if (!contentIDs.Contains(row["contentid"].ToString()))
                {
                    contentIDs.Add(row["contentid"].ToString());
                }
            }
            sb.Append("</FEATURE>");
        }
        sb.Append("<SELECTCONTENTS>");
        for (int i = 0; i < contentIDs.Count; i++)
        {
            sb.Append("<SELCONTENT ID=\"" + contentIDs[i].ToString() + "\"/>");
        }
        sb.Append("</SELECTCONTENTS>");
        sb.Append("</DEFAULT>");
        return sb.ToString();
    }

    /// <summary>
    /// Returns false so each request gets its own handler instance, which the per-request context
    /// fields require.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
