/*
 * Serves AJAX actions that turn text into stored test problems. For the CreateProblemsByAI action,
 * it builds a prompt from posted Base64 text and sends it to a chat-completion endpoint, falling
 * back to other entries on failure. It then writes the reply under a single partition heading to a
 * temp file and parses it with TextLoader. CheckTextFormat runs the same parse on text the client
 * supplies. Both keep the file path and the parsed loader in Session, and ImportProblemsAI must
 * follow one of them: it reads that loader, writes problems, groups, links and features to the
 * database, then clears it.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Nature.Common.Json;
using Nature.Common;
using System.Collections.Generic;
using Nature.Model;
using Nature.BLL;
using System.Xml;
using Nature.DAL.Util;
using Nature.DAL;
using System.IO;
using System.Text;
using System.Net;
using Nature.Model.Test;

public partial class plugin_AIPlugin : System.Web.UI.Page
{
    /// <summary>
    /// Maps a fallback key to a JsonObject holding "url", "key" and "model", the three attributes
    /// CallAIModel reads. A page object is created per request, so this starts empty each time and
    /// the three Add calls in Page_Load never meet an existing key.
    /// </summary>
    private Dictionary<string, JsonObject> DIC_Models = new Dictionary<string, JsonObject>();
    /// <summary>
    /// Dispatches on the "action" request value once the login check passes. A value that matches
    /// none of the three names writes nothing to the response. Any exception a handler lets out is
    /// logged with its stack trace and sent back as success false with "异常：" plus the message, so
    /// handler failures still reach the client as JSON.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            string cmd = Request["action"];
            if (CheckUser.checkUserTimeOut())
            {
                if ("CreateProblemsByAI".Equals(cmd))
                {
                    // The model table is filled only on this branch because CreateProblemsByAI is
                    // the only method that reads DIC_Models; each entry must carry all three
                    // attributes or CallAIModel fails reading them.
                    var js_Model = new JsonObject();
                    js_Model["url"] = "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions";
                    js_Model["key"] = "YOUR_DASHSCOPE_API_KEY";
                    js_Model["model"] = "deepseek-v3";
                    DIC_Models.Add("deepseek", js_Model);

                    js_Model = new JsonObject();
                    js_Model["url"] = "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions";
                    js_Model["key"] = "YOUR_DASHSCOPE_API_KEY";
                    js_Model["model"] = "qwen-plus";
                    DIC_Models.Add("qwen", js_Model);

                    js_Model = new JsonObject();
                    js_Model["url"] = "https://ark.cn-beijing.volces.com/api/v3/chat/completions";
                    js_Model["key"] = "YOUR_VOLCENGINE_API_KEY";
                    js_Model["model"] = "doubao-1-5-pro-32k-250115";
                    DIC_Models.Add("doubao", js_Model);
                    CreateProblemsByAI();
                }
                else if ("CheckTextFormat".Equals(cmd))
                {
                    CheckTextFormat();
                }
                else if ("ImportProblemsAI".Equals(cmd))
                {
                    ImportProblemsAI();
                }
            }
            else
            {
                // Reached when checkUserTimeOut returns false: no action runs, and the client gets
                // success false with the login-timeout message.
                JsonObject jrt = new JsonObject();
                jrt.setAttribute("success", false);
                jrt.setAttribute("msg", "登录超时!");
                Response.Write(jrt);
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "AIPlugin.aspx", ex.Message + "\n" + ex.StackTrace);
            JsonObject jrt = new JsonObject();
            jrt.setAttribute("success", false);
            jrt.setAttribute("msg", "异常：" + ex.Message);
            Response.Write(jrt);
        }
    }

    /// <summary>
    /// 检查生成的文本格式
    /// </summary>
    private void CheckTextFormat()
    {
        // 1.读取当前系统的partition信息
        Dictionary<string, FEATUREPARTITION> dic_type_partitions = Session["ProblemType_Match"] as Dictionary<string, FEATUREPARTITION>;
        // The posted text arrives Base64-encoded and is decoded as UTF-8, so the file written
        // below and the parse see the original characters, including the Chinese partition
        // headings that the split on '、' depends on.
        String text = Request["text"];
        text = Util.DecodeBase64("utf-8", text);
        Logger.Log(Logger.LEVEL.ERROR, "AIPlugin", "生成的试题文本：" + text);
        //保存文本到临时文件
        string dir = Server.MapPath("/temp/import/");
        // Creating the folder on demand lets the first write succeed on a fresh site;
        // CreateDirectory also creates any missing parent folders.
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // The name carries the current time to the second after "ai_", so two calls in the same
        // second get the same path, and the false append flag below makes the later write replace
        // the earlier file.
        string filePath = Path.Combine(dir, "ai_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
        // TextLoader takes a path, not a string, so the text has to be on disk before loading; the
        // same path is later kept in Session next to the loader.
        using (StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
        {
            sw.Write(text);
            sw.Close();
        }

        //2.将文本加载到LegacyObjects中
        var txtSettings = TextSettings.GetDefaultTextSettings();
        // LoadFileV3 splits the file into LegacyObjects, which hold partition, group and problem
        // entries keyed by ID. Every partition needs MapPartitionID before Parse runs, so the
        // mapping loop below sits between load and parse.
        var textLoader = new TextLoader(txtSettings);
        bool ok = textLoader.LoadFileV3(filePath);

        foreach (var kvp in textLoader.LegacyObjects)
        {
            // The exact type comparison matches LegacyPartition itself, not subclasses; group and
            // problem entries pass through untouched here.
            if (kvp.Value.GetType() == typeof(LegacyPartition))
            {
                LegacyPartition tmp_legacy_partition = (LegacyPartition)kvp.Value;
                // The partition heading is split on '、', so "一、单选" gives type_name "单选". A heading
                // with no '、' has no headingParts[1] and throws. An unknown name leaves currPartition null.
                // Both cases end in Page_Load's catch.
                string[] headingParts = tmp_legacy_partition.PartitionText.Split('、');
                string type_name = headingParts[1];
                FEATUREPARTITION currPartition = GetParttitionByName(type_name);
                tmp_legacy_partition.MapPartitionID = currPartition.FeaturepartitionID;
            }
        }
        // Parse fills ErrMessage and ModelObjects; which one has entries decides the shape of the
        // data array returned below.
        ok = textLoader.Parse();
        //3.检查格式返回结果
        var jrt = new JsonObject();
        jrt.setAttribute("success", true);
        var jarry = new JsonArray();
        // When any line failed, only the errors go back, each as an object with "error" text and
        // the "line" key from ErrMessage; no problems are listed in that case.
        if (textLoader.ErrMessage.Count > 0)
        {
            foreach (var kvp in textLoader.ErrMessage)
            {
                var jobj = new JsonObject();
                jobj.setAttribute("error", kvp.Value);
                jobj.setAttribute("line", kvp.Key);
                jarry.Add(jobj);
            }
        }
        else
        {
            // Each parsed problem is returned with its main text, its number in the source text,
            // its subs when present and its answer key, the last two taken from the LegacyProblem
            // found by LegacyProblemID.
            foreach (var kvp in textLoader.ModelObjects)
            {
                var pm = kvp.Value as ProblemModel;
                var jobj = new JsonObject();
                jobj.setAttribute("main", pm.Main);
                // The as-cast gives null when that ID points at something other than a
                // LegacyProblem, and reading ProblemNumber on the next line would then throw into
                // Page_Load's catch.
                var legacyProblem = textLoader.LegacyObjects[pm.LegacyProblemID] as LegacyProblem;
                jobj.setAttribute("index", legacyProblem.ProblemNumber);
                if (pm.Subs != null)
                {
                    var jsubs = new JsonArray();
                    foreach (var item in pm.Subs)
                        jsubs.Add(item);
                    jobj.setAttribute("subs", jsubs);
                }
                jobj.setAttribute("key", legacyProblem.Key);
                jarry.Add(jobj);
            }
        }

        jrt.setAttribute("data", jarry);
        // The loader is kept even when errors were found, so ImportProblemsAI can still be called
        // on it; the file path is stored beside it under a separate key.
        Session["Problem_Current_TextFile"] = filePath;
        Session["Problem_Current_TextLoader"] = textLoader;
        Response.Write(jrt);
    }

    /// <summary>
    /// Runs the import and reports how many problem IDs came back, which counts reused duplicates
    /// as well as newly inserted rows. It then writes a user log naming the paper or the problem
    /// bank as the target. Its own catch turns failures into success false, so they do not reach
    /// Page_Load's catch.
    /// </summary>
    private void ImportProblemsAI()
    {
        var jrt = new JsonObject();
        try
        {

            var imp_pro_ids = Import_Current_Problems();
            if (imp_pro_ids != null)
            {
                jrt.setAttribute("success", "true");
                jrt.setAttribute("msg", "导入了" + imp_pro_ids.Count + "道小题。");
                string mode = Request["mode"];
                int curUserId = LoginChecker.GetUserID();
                // A mode of "paper" puts 试卷 in the log text and any other value puts 题库; the count
                // written is the same imp_pro_ids.Count as in the reply message.
                Nature.BLL.USERLOGManager.InsertUserLog(curUserId, DateTime.Now, Request.UserHostAddress, Nature.BLL.UserLogAction.Problem_Import, "使用AI生成" + imp_pro_ids.Count + "试题！导入到" + (mode == "paper" ? "试卷" : "题库") + "。");
            }
        }
        catch (Exception ex)
        {
            jrt.setAttribute("success", false);
            jrt.setAttribute("msg", "异常：" + ex.Message);
        }
        Response.Write(jrt.ToString());
    }

    /// <summary>
    /// 根据JSON格式来插入的试题
    /// </summary>
    /// <returns></returns>
    private List<int> Import_Current_Problems()
    {
        // mode is only read at the end, where "paper" also adds the returned IDs to the paper
        // tables held in Session.
        String mode = Request["mode"];
        int section_ProblemID = 0;
        string targetContentID = Request["TargetContentID"];
        // TargetContentID is split on '-' and the second piece parsed as the content ID, so "a-12"
        // gives 12. A value with no dash leaves 0, which later skips content links, new-problem
        // stats and feature saves. A missing parameter is null and throws on Contains.
        if (targetContentID.Contains("-"))
        {
            section_ProblemID = Convert.ToInt32(targetContentID.Split('-')[1]);
        }
        int curTypePartitionID = 0;
        // Both values come from the last CreateProblemsByAI or CheckTextFormat call in this
        // session; without the loader the method goes straight to the timeout exception at the
        // end.
        string fileName = Session["Problem_Current_TextFile"] as string;
        var textLoader = Session["Problem_Current_TextLoader"] as TextLoader;
        // One media dictionary is shared by every ProcessAllImages call in this run, for groups
        // and problems alike.
        Dictionary<string, byte[]> dic_media = new Dictionary<string, byte[]>();
        if (textLoader != null)
        {
            // Import_Type selects the CourseID rule further down; a missing value converts to an
            // empty string, which is treated the same as "problems".
            string strImportType = Convert.ToString(Session["Import_Type"]);
            bool isIgnoreRepeatProblem = false;
            // ImportPaperInfo holds JSON text, and only its isIgnoreRepeatProblem flag is read.
            // Without that flag, duplicates found by hash are still recorded but inserted again as
            // new problems.
            if (Session["ImportPaperInfo"] != null)
            {
                var jsonObj = Session["ImportPaperInfo"].ToString();
                JsonObject jsonImportPaperInfo = new JsonObject(jsonObj);
                isIgnoreRepeatProblem = Convert.ToBoolean(jsonImportPaperInfo.getAttribute("isIgnoreRepeatProblem"));
            }
            //本次导入成功的小题ID列表
            List<int> imp_pro_ids = new List<int>();
            // These two maps gather every group object plus the problems held back by the
            // similarity check, keyed by their loader ID. Both are stored in Session at the end.
            var repeatLegacyObjects = new Dictionary<int, object>();
            var repeatModelObjects = new Dictionary<int, object>();
            //导入题匹配度信息
            var similarityDic = new Dictionary<int, double>();
            //临时存储相似结果
            DataTable problemTable = new DataTable("repeatProTable");
            // 创建Column 
            DataColumn column = null;
            // 创建Constraint columns 
            column = problemTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
            // The ID column numbers rows 1, 2, 3 and so on as they are added, so each held-back
            // problem in the similarity table gets its own row number.
            column.AutoIncrement = true;
            column.AutoIncrementSeed = 1;
            column.AutoIncrementStep = 1;
            column.AllowDBNull = false;
            column = problemTable.Columns.Add("problemType", System.Type.GetType("System.String"));
            column = problemTable.Columns.Add("problemMain", System.Type.GetType("System.String"));
            column = problemTable.Columns.Add("destProblemMain", System.Type.GetType("System.String"));
            column = problemTable.Columns.Add("problemSimilarity", System.Type.GetType("System.String"));

            System.Text.StringBuilder sbResult = new System.Text.StringBuilder();
            // Progress counter raised for every problem, whether reused, held back or inserted,
            // and copied into Session after each step so it can be compared with TotalProblems.
            int curReadProblems = 0;

            Dictionary<string, int> dictFileStat = new Dictionary<string, int>();//文件中的统计信息，key_typePartition，如1_单选
            Dictionary<string, int> dictNewStat = new Dictionary<string, int>();//新导入文件的统计信息
            // Maps a loader problem ID to a message naming the matched existing problem. Only the
            // first match per ID is stored; a second one only goes to the log.
            Dictionary<int, string> dic_repeat_problems = new Dictionary<int, string>();
            try
            {
                // TotalProblems is set before any writes so the count is available while the loop
                // is still running.
                Session[SessionList.TotalProblems] = textLoader.ProblemCount;
                GroupModel group = null;
                int newGroupId = 0;
                // Objects are handled in loader order, and that order carries meaning. A partition
                // closes the open group, and a group entry opens a new one. Problems whose
                // partition is marked as grouped join whichever group is open when they are
                // reached.
                foreach (var kvp in textLoader.LegacyObjects)
                {
                    // A fresh builder per object, so no main text, subs or keys carry over from
                    // the previous entry.
                    PROBLEMBuilder pb = new PROBLEMBuilder();
                    if (kvp.Value.GetType() == typeof(LegacyPartition))
                    {
                        // Closing a group rewrites its hierarchy from the IDs collected so far;
                        // IDs 101 and 102 give <PROBLEMS><PROBLEM ID="101" /><PROBLEM ID="102"
                        // /></PROBLEMS>. Setting group to null stops later problems from joining
                        // it.
                        if (group != null)
                        {
                            var proGroup = PROBLEMGROUPManager.GetProblemGroup(group.problemGroupID);
                            XmlDocument xmlPro = new XmlDocument();
                            xmlPro.LoadXml("<PROBLEMS></PROBLEMS>");
                            foreach (int problemID in group.ProblemIDs)
                            {
                                XmlElement xmlProblem = xmlPro.CreateElement("PROBLEM");
                                xmlProblem.SetAttribute("ID", Convert.ToString(problemID));
                                xmlPro.DocumentElement.AppendChild(xmlProblem);
                            }
                            proGroup.Problemhierarchy = xmlPro.OuterXml;
                            PROBLEMGROUPManager.ModifyProblemGroup(proGroup);
                            group = null;
                        }
                    }
                    else if (kvp.Value.GetType() == typeof(LegacyGroup))
                    {
                        // A group entry first flushes the previous group the same way. It then
                        // takes the parsed GroupModel and saves its preamble at once, because the
                        // problems that follow need the new group's database ID.
                        if (group != null)
                        {
                            var proGroup = PROBLEMGROUPManager.GetProblemGroup(group.problemGroupID);
                            XmlDocument xmlPro = new XmlDocument();
                            xmlPro.LoadXml("<PROBLEMS></PROBLEMS>");
                            foreach (int problemID in group.ProblemIDs)
                            {
                                XmlElement xmlProblem = xmlPro.CreateElement("PROBLEM");
                                xmlProblem.SetAttribute("ID", Convert.ToString(problemID));
                                xmlPro.DocumentElement.AppendChild(xmlProblem);
                            }
                            proGroup.Problemhierarchy = xmlPro.OuterXml;
                            PROBLEMGROUPManager.ModifyProblemGroup(proGroup);
                        }
                        group = (GroupModel)textLoader.ModelObjects[kvp.Key];
                        repeatLegacyObjects.Add(kvp.Key, kvp.Value);
                        repeatModelObjects.Add(kvp.Key, group);
                        pb.GroupMain = group.groupMain;
                        pb.TypePartitionID = group.FeaturePartitionID;
                        // Shared subs are copied onto the group builder only when the builder's
                        // Ext reports ShareGroup; otherwise the preamble carries only the group
                        // main text.
                        if (pb.Ext.ShareGroup)
                        {
                            for (int i = 0; i < group.Subs.Length; i++)
                            {
                                pb.Subs.Add(group.Subs[i]);
                            }
                        }
                        pb.ProcessAllImages(dic_media, textLoader.DicWordEquation);
                        string preamble = pb.BuildProblemGroupJson().ToString();
                        PROBLEMGROUP proSubject = new PROBLEMGROUP();
                        proSubject.Preamble = preamble;
                        // The new group ID is written onto the model so the problems that follow
                        // can pick it up through group.problemGroupID.
                        group.problemGroupID = PROBLEMGROUPManager.AddProblemGroup(proSubject);
                        // Group media are saved under the negated group ID, so group 37 is passed
                        // as -37.
                        pb.SaveGroupMedia(-1 * group.problemGroupID);
                    }
                    else if (kvp.Value.GetType() == typeof(LegacyProblem))
                    {
                        int lp_ID = kvp.Key;
                        var pm = textLoader.ModelObjects[kvp.Key] as ProblemModel;

                        // Every problem in this run gets the same content ID parsed from
                        // TargetContentID, where 0 means none.
                        pm.ContentID = section_ProblemID;

                        // Feature 2 defaults to 1 when the text gave none. Features 3 and 4 get a
                        // random value between 0 and 1, rounded to two places, so 0.4567 becomes
                        // 0.46.
                        if (!pm.featureValues.ContainsKey(2))
                        {
                            pm.featureValues[2] = 1;//难度
                        }
                        var r = new Random();
                        if (!pm.featureValues.ContainsKey(3))
                        {
                            pm.featureValues[3] = Math.Round(r.NextDouble(), 2);//区分度
                        }
                        if (!pm.featureValues.ContainsKey(4))
                        {
                            pm.featureValues[4] = Math.Round(r.NextDouble(), 2);//猜到可能
                        }

                        // Feature 1 is required, because its value selects the type partition; a
                        // problem without it throws on the indexer and aborts the whole import.
                        var fp = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, pm.featureValues[1]);
                        pb.TypePartitionID = Convert.ToInt32(fp.FeaturepartitionID);
                        // Only the last problem's partition is left after the loop, and
                        // PaperAddProblems applies it to every returned ID.
                        curTypePartitionID = fp.FeaturepartitionID;

                        pb.Main = pm.Main;
                        if (pm.Subs != null)
                        {
                            for (int i = 0; i < pm.Subs.Length; i++)
                            {
                                pb.Subs.Add(pm.Subs[i]);
                            }
                        }
                        // Keys must not be null; an empty array gives an empty key list.
                        var keys = new List<string>();
                        for (int i = 0; i < pm.Keys.Length; i++)
                            keys.Add(pm.Keys[i]);
                        pb.Keys = keys;
                        pb.Description = pm.Description;

                        // Images are processed before the JSON is built, and the duplicate hash
                        // below is taken from that JSON.
                        pb.ProcessAllImages(dic_media, textLoader.DicWordEquation);

                        string jsonProblem = pb.BuildProblemJson().ToString();
                        // Problems in a grouped partition join the open group. jsonProblem was
                        // already built before the group ID is set here.
                        if (pb.Ext.Group)
                        {
                            pb.ProblemGroupID = group.problemGroupID;
                        }
                        // The key joins content ID and partition ID with '_', so content 12 and
                        // partition 5 give "12_5". Every problem read from the file is counted
                        // here, whether it is later reused, held back or inserted.
                        string type_key = pm.ContentID + "_" + pb.TypePartitionID;
                        int cnt = 0;
                        if (dictFileStat.ContainsKey(type_key))
                        {
                            cnt = dictFileStat[type_key];
                        }
                        dictFileStat[type_key] = cnt + 1;
                        int courseID = Convert.ToInt32(Session[SessionList.CurCourseID]);
                        // Duplicates are found by the hex-encoded hash of the problem JSON,
                        // limited to the current session course and to problems already linked in
                        // problemscontents.
                        string problemHashToCheck = Nature.Common.Util.Convert2Hexstring(PROBLEMService.GetProblemHash(jsonProblem));
                        string srqlFind = "select ProblemID,ProblemGroupID from problem where courseid=@courseid and problemhash=@problemhash and problemid in (select problemid from problemscontents)";
                        var helper = DBUtil.GetInstance();
                        DataTable dtFind = new DataTable();
                        helper.Fill(dtFind, srqlFind,
                                    helper.MakeInParam("courseid", courseID),
                                    helper.MakeInParam("problemhash", problemHashToCheck)
                                    );
                        if (dtFind.Rows.Count > 0)
                        {
                            int matchedProblemID = 0;
                            foreach (DataRow drFind in dtFind.Rows)
                            {
                                int curProID = Convert.ToInt32(drFind["problemid"]);
                                int curProGroupID = Convert.ToInt32(DBUtil.DB2Value(drFind["problemGroupID"], 0));
                                // A grouped import matches only an existing grouped problem whose
                                // group HASH equals that of the group just created. An ungrouped
                                // import matches only an existing ungrouped problem. Mixed pairs
                                // never match, and the first match found ends the search.
                                if (pb.ProblemGroupID > 0)//有所属分组的试题
                                {
                                    if (curProGroupID > 0)
                                    {
                                        var importProGroup = PROBLEMGROUPManager.GetProblemGroup(pb.ProblemGroupID);
                                        var curProGroup = PROBLEMGROUPManager.GetProblemGroup(curProGroupID);
                                        try
                                        {
                                            string hashOfImport = importProGroup.HASH;
                                            string hashOfCur = curProGroup.HASH;
                                            if (hashOfCur.Equals(hashOfImport))
                                            {
                                                matchedProblemID = curProID;
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "Txt2DBSave.aspx>GetProblemHASH", "异常!" + ex.Message);
                                            throw ex;
                                        }
                                    }
                                    else
                                    {
                                        //半匹配成功不进行存
                                    }
                                }
                                else//没有所属分组的试题
                                {
                                    if (curProGroupID == 0)//直接匹配了
                                    {
                                        matchedProblemID = curProID;
                                        break;
                                    }
                                }
                            }
                            // matchedProblemID stays 0 when hashes were equal but grouping did not
                            // line up; that case is only logged, and the problem is inserted as
                            // new.
                            if (matchedProblemID > 0)//匹配到了相同试题
                            {
                                if (!dic_repeat_problems.ContainsKey(pm.LegacyProblemID))
                                    dic_repeat_problems.Add(pm.LegacyProblemID, "文件中的题目" + pm.LegacyProblemID + "，匹配到相同试题，题号" + matchedProblemID + "。");
                                else
                                    Logger.Log(Logger.LEVEL.ERROR, "调试，疑似重复匹配", "文件中的题目" + pm.LegacyProblemID + pm.Main + "，匹配到相同试题，题号" + matchedProblemID + "。");
                                // With the ignore flag, the existing problem's ID is returned and
                                // counted instead of inserting. That ID does not join the open
                                // group, and no content link or feature save is made for it.
                                if (isIgnoreRepeatProblem)
                                {
                                    //后续做"引用到新内容"时候有用
                                    pm.problemID = matchedProblemID;
                                    imp_pro_ids.Add(matchedProblemID);
                                    curReadProblems++;
                                    Session[SessionList.ReadProblems] = curReadProblems;
                                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems", "文件中的题目:" + pm.LegacyProblemID + ",匹配到相同试题，题号:" + matchedProblemID + "跳过，不创建。");
                                    continue;
                                }
                            }
                            else
                            {
                                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "Txt2DBSave.aspx>ImportTxt2DBSaveProblems匹配HASH", "虽然由相同HASH题目，但是没有匹配hash成功。");
                            }
                        }
                        // The new row carries the built JSON as Details, the group ID (0 when
                        // ungrouped) and the current user as creator.
                        PROBLEM p = new PROBLEM();
                        p.Details = jsonProblem;
                        p.Scripts = String.Empty;
                        p.Problemgroupid = pb.ProblemGroupID;
                        p.CreateID = LoginChecker.GetUserID();

                        bool isInheritProCourse = false;
                        // CourseID is set only when the session course is positive. Import types
                        // "" and "problems" always set it, and "paper" sets it only when a content
                        // ID was given. "group_analysis" and any other type leave it unset.
                        if (courseID > 0)
                        {
                            if ("".Equals(strImportType) || "problems".Equals(strImportType))
                            {
                                p.CourseID = courseID;
                            }
                            else if ("paper".Equals(strImportType))
                            {
                                if (pm.ContentID > 0)
                                {
                                    p.CourseID = courseID;
                                }
                            }
                            else if ("group_analysis".Equals(strImportType))
                            {
                                if (pm.ContentID > 0)
                                {
                                    //原来是group_analysis的导入，现在AI试卷中section
                                }
                            }
                        }

                        //相似题目检测
                        bool checkRepeatPro = false;
                        // Similarity checking stays off unless Session isCheckRepeatPro converts
                        // to true.
                        if (Session["isCheckRepeatPro"] != null)
                            checkRepeatPro = Convert.ToBoolean(Session["isCheckRepeatPro"]);
                        string maxSimilarityjsonStr = "";
                        if (checkRepeatPro)
                        {
                            double similarity = SimilarityScanUtility.GetSimilarity(p.Details, courseID, ref maxSimilarityjsonStr);
                            // Below 0.40 the problem is held back instead of inserted: it goes
                            // into the repeat maps and gets a table row. The shown percentage is
                            // 100 minus similarity×100, so 0.25 shows as "75.00%". When
                            // GetSimilarity leaves maxSimilarityjsonStr empty, destProblemMain
                            // stays empty too.
                            if (similarity < 0.40)
                            {
                                repeatLegacyObjects.Add(kvp.Key, kvp.Value);
                                repeatModelObjects.Add(kvp.Key, pm);
                                similarityDic.Add(kvp.Key, similarity);
                                DataRow dr = problemTable.NewRow();
                                dr["problemType"] = fp.Name;
                                dr["problemMain"] = Nature.BLL.PROBLEMLoader.GetProblemOutLine(p.Details);
                                dr["destProblemMain"] = maxSimilarityjsonStr == "" ? maxSimilarityjsonStr : Nature.BLL.PROBLEMLoader.GetProblemOutLine(maxSimilarityjsonStr);
                                dr["problemSimilarity"] = (100.00 - similarity * 100.00).ToString("0.00") + "%";
                                problemTable.Rows.Add(dr);
                                curReadProblems++;
                                Session[SessionList.ReadProblems] = curReadProblems;
                                continue;
                            }
                        }


                        // From here on the problem is new. Content stats count it only when a
                        // content ID was given, unlike dictFileStat above, which counts every
                        // problem read.
                        int newProblemID = PROBLEMManager.AddProblem(p);
                        if (pm.ContentID > 0)
                        {
                            string typesKey = pm.ContentID + "_" + pb.TypePartitionID;
                            int newCount = 0;
                            if (dictNewStat.ContainsKey(typesKey))
                            {
                                newCount = dictNewStat[typesKey];
                            }
                            dictNewStat[typesKey] = newCount + 1;
                        }

                        //更新整体试题信息
                        pb.SaveProblemMedia(newProblemID);
                        // The new ID is also written back to the model; reused problems got theirs
                        // earlier, so every model not held back ends with a database ID.
                        pb.ProblemID = newProblemID;
                        pm.problemID = newProblemID;
                        imp_pro_ids.Add(newProblemID);
                        // For grouped problems the sort value passed is the group's problem count,
                        // as read after the insert.
                        if (p.Problemgroupid > 0)
                        {
                            List<int> prolemIDs = PROBLEMGROUPManager.GetProblemIDsInGroup(p.Problemgroupid);
                            int count = prolemIDs.Count;
                            PROBLEMManager.ModifyProblemGroupSort(newProblemID, p.Problemgroupid, count);
                        }
                        // The content link and feature values are saved only when a content ID was
                        // given; with 0 the problem exists but has no content link or stored
                        // features.
                        if (pm.ContentID > 0)
                        {
                            Pro_ConManager.AddProblemContents(pb.ProblemID, pm.ContentID);

                            List<int> lSujectIDs = null;
                            if (isInheritProCourse)
                            {
                                lSujectIDs = Cour_SubManager.GetSubjectIDs(Convert.ToInt32(courseID));
                            }
                            foreach (var kvpProFeatureVal in pm.featureValues)
                            {
                                int key = kvpProFeatureVal.Key;
                                double value = kvpProFeatureVal.Value;
                                bool saved = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(key), -1, value);
                            }
                            foreach (var kvp_ProFeature_Multi in pm.featureValues_Multi)
                            {
                                int key = kvp_ProFeature_Multi.Key;
                                List<double> value = kvp_ProFeature_Multi.Value;
                                bool saved = Pro_FeaManager.SaveProblemFeaturesMulti(pb.ProblemID, Convert.ToInt32(key), value);
                            }
                        }
                        // Only newly inserted grouped problems enter the hierarchy list, since
                        // reused and held-back ones left the loop body through continue.
                        if (pb.Ext.Group)
                        {
                            group.ProblemIDs.Add(newProblemID);
                        }
                        curReadProblems++;
                        Session[SessionList.ReadProblems] = curReadProblems;
                        Logger.Log(Logger.LEVEL.DEBUG, "AIPlugin.aspx>Import_Current_Problems", "调试导入试题进度,curReadProblems:" + curReadProblems);
                    }
                    //处理一个对象后，休息2ms
                    System.Threading.Thread.Sleep(2);
                }
                // The last group is flushed here, because no partition follows it inside the loop
                // to trigger the flush.
                if (group != null)
                {
                    var proGroup = PROBLEMGROUPManager.GetProblemGroup(group.problemGroupID);
                    XmlDocument xmlPro = new XmlDocument();
                    xmlPro.LoadXml("<PROBLEMS></PROBLEMS>");
                    foreach (int problemID in group.ProblemIDs)
                    {
                        XmlElement xmlProblem = xmlPro.CreateElement("PROBLEM");
                        xmlProblem.SetAttribute("ID", Convert.ToString(problemID));
                        xmlPro.DocumentElement.AppendChild(xmlProblem);
                    }
                    proGroup.Problemhierarchy = xmlPro.OuterXml;
                    PROBLEMGROUPManager.ModifyProblemGroup(proGroup);
                    group = null;
                    System.Threading.Thread.Sleep(2);
                }
                // Held-back items, similarity values, the similarity table, both stat maps and the
                // duplicate messages are left in Session under fixed names.
                Session["repeatLegacyObjects"] = repeatLegacyObjects;
                Session["repeatModelObjects"] = repeatModelObjects;
                Session["SimilarityDic"] = similarityDic;
                Session["SimilarityDt"] = problemTable;
                Session["dic_File_Stat"] = dictFileStat;
                Session["dic_New_Stat"] = dictNewStat;
                Session["dic_RepeatProblems"] = dic_repeat_problems;

                // Clearing the loader means a second import without a new parse finds null and
                // throws the timeout exception.
                Session["Problem_Current_TextFile"] = null;
                Session["Problem_Current_TextLoader"] = null;
                // In paper mode every returned ID, reused or new, is added to the paper tables
                // with the last problem's partition ID, and the list is also kept as
                // Paper_NewProblems.
                if ("paper".Equals(mode))
                {
                    PaperAddProblems(imp_pro_ids, curTypePartitionID);
                    Session["Paper_NewProblems"] = imp_pro_ids;
                }

                return imp_pro_ids;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, this, ex.Message + "\n" + ex.StackTrace);
                throw ex;
            }
        }
        else
        {
            // No loader in Session means neither parse action ran or the session lost it; the
            // message reports a session timeout in both cases.
            Logger.Log(Logger.LEVEL.ERROR, this, "Session超时！");
            throw new Exception("会话超时！");
        }
    }

    /// <summary>
    /// 更新Session中问卷试题和所属试题组
    /// </summary>
    /// <param name="problemIDs">试题ID</param>
    /// <param name="featurePartitionID">所属LegacyPartition</param>
    private void PaperAddProblems(List<int> problemIDs, int featurePartitionID)
    {
        // SelectedProblems must be in Session with ProblemID as its primary key, since AddProblems
        // uses Rows.Find, which throws without one; SelectedProblemGroups must be there as well.
        DataTable problemTable = (DataTable)Session["SelectedProblems"];
        DataTable problemGroupTable = (DataTable)Session["SelectedProblemGroups"];
        DataTable deleteProblemTable = (DataTable)Session["DelProblems"];
        DataTable deleteGroupTable = (DataTable)Session["DelProblemGroups"];
        // Every ID is added with the same partition ID passed in by the caller.
        foreach (int problemID in problemIDs)
        {
            AddProblems(problemTable, problemGroupTable, problemID, featurePartitionID);
        }
    }

    /// <summary>
    /// 更新Session中问卷试题和所属试题组
    /// </summary>
    /// <param name="problemTable"></param>
    /// <param name="problemGroupTable"></param>
    /// <param name="ProblemID"></param>
    /// <param name="partitionID"></param>
    private void AddProblems(DataTable problemTable, DataTable problemGroupTable, int ProblemID, int partitionID)
    {
        // The primary-key lookup decides between insert and update. Both branches write the same
        // six values, so a problem already on the paper is reset to Index 0 and Mark 1.
        DataRow dr = problemTable.Rows.Find(ProblemID);
        PROBLEM problem = PROBLEMManager.GetProblem(ProblemID);
        if (dr == null)
        {
            dr = problemTable.NewRow();
            dr["Index"] = 0;
            dr["Mark"] = 1;
            dr["ProblemID"] = ProblemID;
            dr["Details"] = PROBLEMBuilder.GetProblemXML(problem.Details);
            dr["FeaturePartitionID"] = partitionID;
            dr["ProblemGroupID"] = problem.Problemgroupid;
            problemTable.Rows.Add(dr);
        }
        else
        {
            dr["Index"] = 0;
            dr["Mark"] = 1;
            dr["ProblemID"] = ProblemID;
            dr["Details"] = PROBLEMBuilder.GetProblemXML(problem.Details);
            dr["FeaturePartitionID"] = partitionID;
            dr["ProblemGroupID"] = problem.Problemgroupid;
        }
        // A group is listed once: the Select filter finds an existing row for that ProblemGroupID
        // and skips the add. Otherwise the preamble and hierarchy are loaded from the database for
        // the new row.
        if (Convert.ToInt32(dr["ProblemGroupID"]) > 0)
        {
            DataRow[] drs = problemGroupTable.Select("ProblemGroupID=" + problem.Problemgroupid);
            if (drs.Length == 0)
            {
                DataRow newGroupRow = problemGroupTable.NewRow();
                newGroupRow["ProblemGroupID"] = problem.Problemgroupid;
                PROBLEMGROUP problemGroup = PROBLEMGROUPManager.GetProblemGroup(problem.Problemgroupid);
                newGroupRow["Preamble"] = PROBLEMBuilder.GetProblemXML(problemGroup.Preamble);
                newGroupRow["problemHierarchy"] = PROBLEMGROUPManager.GetProblemHierarchy(problem.Problemgroupid);
                problemGroupTable.Rows.Add(newGroupRow);
            }
        }
    }

    /// <summary>
    /// Builds the prompt, tries the model entries in fallback order and takes the reply's message
    /// content. It parses that content and stores the result for ImportProblemsAI, as
    /// CheckTextFormat does. Unlike CheckTextFormat, it never returns ErrMessage: the response
    /// holds the raw content with its heading, and whatever problems Parse produced.
    /// </summary>
    private void CreateProblemsByAI()
    {
        // 固定部分：基础指令和格式要求
        string base_Promp = "请根据下面提供的出题指南或笔记资料，生成{1}道{0}题，包含答案。\n【注意】选择题5个备选项。\n【格式要求】请按照下列格式输出，不要有多余的字符。";

        // 可变部分：根据题型添加不同的格式说明
        string fmt_danXuanTi = "“1.xxxxxx \nA.xxx  B.xxx  C.xxx D.xxx E.xxxx\n答案:C”";
        string fmt_panDuanTi = "“1.xxxxxx \n答案:对\n解析:xxx\n2.xxxxxx \n答案:错”";
        string fmt_jianDaTi = "“1.xxxxxx \n答案:xxxx”";

        // 获取题型信息
        string problem_type = Request["problem_type"];
        // The format sample follows the type code: 4 for single choice, 2 for true or false, and
        // 1.1 or 1.3 for short answer. Any other code leaves the prompt without a sample.
        if ("4".Equals(problem_type))
        { base_Promp += fmt_danXuanTi; }
        else if ("2".Equals(problem_type))
        { base_Promp += fmt_panDuanTi; }
        else if ("1.1".Equals(problem_type) || "1.3".Equals(problem_type))
        { base_Promp += fmt_jianDaTi; }
        // 获取出题数量
        string problem_amount = Request["problem_amount"];

        // 最终生成的提示词
        string prompt = string.Format(base_Promp, problem_type, problem_amount);
        // 获取文本内容
        String text = Request["text"];
        text = Util.DecodeBase64("utf-8", text);

        // Format ran before the guide text is appended, so braces in the user's text are not read
        // as placeholders. {0} takes the raw type code and {1} the amount, so type "2" and amount
        // "5" yield "生成5道2题".
        prompt += "\n【出题指南】" + text;

        Dictionary<string, JsonObject> models = DIC_Models;
        DateTime start_time = new DateTime();
        #region http调用国产AI接口

        // Stays empty until a call returns a body, which is what the doubao retry below tests.
        string reply = string.Empty;

        // "deepseek" is tried first, "doubao" only on an empty reply, and "qwen" only when an
        // exception escapes. CallAIModel logs and rethrows request failures, so they reach the
        // fallback.
        try
        {
            var js_Model = models["deepseek"];
            reply = CallAIModel(prompt, js_Model);
            if (string.IsNullOrEmpty(reply))
            {
                js_Model = models["doubao"];
                reply = CallAIModel(prompt, js_Model);
            }
        }
        catch (Exception ex)
        {
            // The qwen call has no guard of its own; if it throws too, that exception reaches
            // Page_Load's catch and the first error is never logged.
            var js_Model = models["qwen"];
            reply = CallAIModel(prompt, js_Model);
            Logger.Log(Logger.LEVEL.ERROR, "CreateProblemByAI", "ERROR" + ex.Message + ex.StackTrace);
        }

        // The reply must be chat-completion JSON with choices[0].message.content. Anything else,
        // throws here and reaches Page_Load's catch.
        JsonObject jsResult = new JsonObject(reply);

        // Only the first choice's message content is kept; any other choices in the reply are
        // ignored.
        JsonArray jsChoices = (JsonArray)jsResult.getAttribute("choices");
        JsonObject jsObj = (JsonObject)jsChoices.Items[0];
        JsonObject jsMessage = (JsonObject)jsObj.getAttribute("message");
        string token_Content = jsMessage.getAttribute("content").ToString();
        #endregion

        Logger.Log(Logger.LEVEL.ERROR, "AIPlugin", "生成的试题文本prompt：" + token_Content);
        //保存文本到临时文件
        string dir = Server.MapPath("/temp/import/");
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
        // Resolved before the file is written because its Name becomes the heading. An unsupported
        // type code gives null, and the heading line below then throws.
        FEATUREPARTITION curr_Typepartition = GetParttitionByTypeID(problem_type);

        string filePath = Path.Combine(dir, "ai_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
        using (StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
        {
            // Prefixing a heading such as "一、单选" makes the loader see one partition holding every
            // generated problem; the content returned to the client includes this heading.
            token_Content = "一、" + curr_Typepartition.Name + "\n" + token_Content;
            sw.Write(token_Content);
            sw.Close();
        }

        //2.将文本加载到LegacyObjects中
        var txtSettings = TextSettings.GetDefaultTextSettings();
        var textLoader = new TextLoader(txtSettings);
        bool ok = textLoader.LoadFileV3(filePath);

        // Each partition is mapped straight to the chosen partition, with no name lookup as in
        // CheckTextFormat.
        foreach (var kvp in textLoader.LegacyObjects)
        {
            if (kvp.Value.GetType() == typeof(LegacyPartition))
            {
                LegacyPartition tmp_legacy_partition = (LegacyPartition)kvp.Value;
                tmp_legacy_partition.MapPartitionID = curr_Typepartition.FeaturepartitionID;
            }
        }
        ok = textLoader.Parse();
        //3.检查格式返回结果
        var jrt = new JsonObject();
        jrt.setAttribute("success", true);
        jrt.setAttribute("content", token_Content);
        var jarry = new JsonArray();

        foreach (var kvp in textLoader.ModelObjects)
        {
            var pm = kvp.Value as ProblemModel;
            var jobj = new JsonObject();
            jobj.setAttribute("main", pm.Main);
            var legacyProblem = textLoader.LegacyObjects[pm.LegacyProblemID] as LegacyProblem;
            jobj.setAttribute("index", legacyProblem.ProblemNumber);
            if (pm.Subs != null)
            {
                var jsubs = new JsonArray();
                foreach (var item in pm.Subs)
                    jsubs.Add(item);
                jobj.setAttribute("subs", jsubs);
            }
            jobj.setAttribute("key", legacyProblem.Key);
            jarry.Add(jobj);
        }

        jrt.setAttribute("data", jarry);
        // Stored under the same keys as CheckTextFormat uses, so ImportProblemsAI works the same
        // after either action.
        Session["Problem_Current_TextFile"] = filePath;
        Session["Problem_Current_TextLoader"] = textLoader;
        Response.Write(jrt);
    }

    /// <summary>
    /// Maps a type code to a cached partition, first by its usual name, then by the first non-group
    /// partition of the matching basic type. Codes 1.1 and 1.3 share the BT_QA fallback, so both
    /// can land on the same partition when their named ones are absent. Unknown codes, or no match
    /// at all, return null.
    /// </summary>
    private FEATUREPARTITION GetParttitionByTypeID(string problem_type)
    {
        var curr_partitions = CacheManager.GetCache_TYPE_PARTITIONS();
        if ("4".Equals(problem_type))//单选题
        {
            var curr_fp = curr_partitions.Find(fp => "单选".Equals(fp.Name));
            if (curr_fp == null)
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC && partition.Group == false; });
            return curr_fp;
        }
        else if ("2".Equals(problem_type))//判断题
        {
            var curr_fp = curr_partitions.Find(fp => "是非".Equals(fp.Name));
            if (curr_fp == null)
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN && partition.Group == false; });
            return curr_fp;
        }
        else if ("1.1".Equals(problem_type))//解词题
        {
            var curr_fp = curr_partitions.Find(fp => "解词".Equals(fp.Name));
            if (curr_fp == null)
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_QA && partition.Group == false; });
            return curr_fp;
        }
        else if ("1.3".Equals(problem_type))//问答题
        {
            var curr_fp = curr_partitions.Find(fp => "问答".Equals(fp.Name));
            if (curr_fp == null)
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_QA && partition.Group == false; });
            return curr_fp;
        }
        return null;
    }

    /// <summary>
    /// Looks up a cached partition by exact name. Only for the four known names does it fall back
    /// to a non-group partition of the matching basic type. Any other unmatched name returns null,
    /// and CheckTextFormat then throws reading its ID.
    /// </summary>
    private FEATUREPARTITION GetParttitionByName(string typeName)
    {
        var curr_partitions = CacheManager.GetCache_TYPE_PARTITIONS();
        var curr_fp = curr_partitions.Find(fp => fp.Name.Equals(typeName));
        if (curr_fp == null)
        {
            if ("单选".Equals(typeName))//单选题
            {
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC && partition.Group == false; });
                return curr_fp;
            }
            else if ("是非".Equals(typeName))//判断题
            {
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN && partition.Group == false; });
                return curr_fp;
            }
            else if ("解词".Equals(typeName))//解词题
            {
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_QA && partition.Group == false; });
                return curr_fp;
            }
            else if ("问答".Equals(typeName))//问答题
            {
                curr_fp = curr_partitions.Find(fp => { var partition = new Nature.Model.Test.PartitionExt(fp.ExtProperties); return partition.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_QA && partition.Group == false; });
                return curr_fp;
            }
        }
        return curr_fp;
    }

    /// <summary>
    /// Sends the whole prompt as one system message with streaming off, so the reply arrives as one
    /// body. It returns that body; request failures are logged and rethrown to the caller.
    /// </summary>
    private string CallAIModel(string prompt, Nature.Common.Json.JsonObject jsModel)
    {
        // jsModel must carry url, key and model, as every DIC_Models entry does; a missing
        // attribute throws here, before any request is made.
        string url = jsModel.getAttribute("url").ToString();
        string apiKey = jsModel.getAttribute("key").ToString();
        string model = jsModel.getAttribute("model").ToString();

        // 请求体模型
        JsonObject jsReq = new JsonObject();
        // The body comes out as
        // {"model":…,"messages":[{"role":"system","content":…}],"stream":false}.
        jsReq.setAttribute("model", model);
        JsonArray jsMsgs = new JsonArray();
        JsonObject jsPrompt = new JsonObject();
        jsPrompt.setAttribute("role", "system");
        jsPrompt.setAttribute("content", prompt);
        jsMsgs.Add(jsPrompt);
        jsReq.setAttribute("messages", jsMsgs);
        jsReq.setAttribute("stream", false);
        string strContent = jsReq.ToString();

        try
        {
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + apiKey + "");
            // ServicePointManager settings are process-wide, so this protocol choice and the
            // certificate callback apply to every later request the application makes, not only
            // this one.
            SecurityProtocolType av = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.SecurityProtocol = av;
            // The callback accepts a server certificate only when there were no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            request.ProtocolVersion = HttpVersion.Version10;
            // 写入请求数据
            byte[] data = Encoding.UTF8.GetBytes(strContent);
            // ContentLength is the UTF-8 byte count, not the string length; a Chinese character
            // such as 题 counts as 3 bytes.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            // 获取响应数据
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                // The whole body is read at once. An HTTP error status makes GetResponse throw a
                // WebException instead, which is handled below.
                var jsonResponse = reader.ReadToEnd();
                Console.WriteLine(jsonResponse);
                return jsonResponse;
            }
        }
        catch (System.Net.WebException ex)
        {
            // The error body is read, but only status, message and stack trace go to the log. The
            // bare throw keeps the original WebException, so CreateProblemsByAI's fallback still
            // sees it.
            using (var errorStream = ex.Response.GetResponseStream())
            using (var errorReader = new StreamReader(errorStream, Encoding.UTF8))
            {
                string errorResponseBody = errorReader.ReadToEnd();
                Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Status + "-" + ex.Message + ex.StackTrace);
                throw;
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Message + ex.StackTrace);
            throw;
        }
    }

    /**
     * 调用阿里云AI接口
     * prompt：提示词
     * 返回结果JSON格式，还需要解析成程序可用的对象。
     */
    private static string CallAliyunAI(string prompt)
    {
        // 接口地址和密钥
        string url = "https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions";
        string apiKey = "YOUR_DASHSCOPE_API_KEY";

        // 请求体模型
        JsonObject jsReq = new JsonObject();
        // Same request shape as CallAIModel, but with the endpoint, key and model fixed in the
        // method.
        jsReq.setAttribute("model", "qwen-plus");
        JsonArray jsMsgs = new JsonArray();
        JsonObject jsPrompt = new JsonObject();
        jsPrompt.setAttribute("role", "system");
        jsPrompt.setAttribute("content", prompt);
        jsMsgs.Add(jsPrompt);
        jsReq.setAttribute("messages", jsMsgs);
        jsReq.setAttribute("stream", false);
        string strContent = jsReq.ToString();

        try
        {
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + apiKey + "");
            SecurityProtocolType av = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            request.ProtocolVersion = HttpVersion.Version10;
            // 写入请求数据
            byte[] data = Encoding.UTF8.GetBytes(strContent);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            // 获取响应数据
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                var jsonResponse = reader.ReadToEnd();
                Console.WriteLine(jsonResponse);
                return jsonResponse;
            }
        }
        catch (System.Net.WebException ex)
        {
            using (var errorStream = ex.Response.GetResponseStream())
            using (var errorReader = new StreamReader(errorStream, Encoding.UTF8))
            {
                string errorResponseBody = errorReader.ReadToEnd();
                Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Status + "-" + ex.Message + ex.StackTrace);
                // Unlike CallAIModel, failures come back as a string of status, message and stack
                // trace instead of an exception. Callers get text that is not chat-completion
                // JSON.
                return ex.Status + "" + ex.Message + "" + ex.StackTrace;
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Message + ex.StackTrace);
            return ex.Message + ex.StackTrace;
        }
    }

    /// <summary>
    /// Sends the prompt as one system message to a fixed chat-completion endpoint and model with
    /// streaming off. Like CallAliyunAI, it returns the error text instead of throwing on failure.
    /// </summary>
    private static string CallDeepSeekAI(string prompt)
    {
        // 接口地址和密钥
        string url = " https://api.deepseek.com/chat/completions";
        string apiKey = "YOUR_DEEPSEEK_API_KEY";

        // 请求体模型
        JsonObject jsReq = new JsonObject();
        jsReq.setAttribute("model", "deepseek-chat");
        JsonArray jsMsgs = new JsonArray();
        JsonObject jsPrompt = new JsonObject();
        jsPrompt.setAttribute("role", "system");
        jsPrompt.setAttribute("content", prompt);
        jsMsgs.Add(jsPrompt);
        jsReq.setAttribute("model", "deepseek-chat");
        jsReq.setAttribute("messages", jsMsgs);
        jsReq.setAttribute("stream", false);
        string strContent = jsReq.ToString();

        try
        {
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", "Bearer " + apiKey + "");
            SecurityProtocolType av = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            request.ProtocolVersion = HttpVersion.Version10;
            // 写入请求数据
            byte[] data = Encoding.UTF8.GetBytes(strContent);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            // 获取响应数据
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                var jsonResponse = reader.ReadToEnd();
                Console.WriteLine(jsonResponse);
                return jsonResponse;
            }
        }
        catch (System.Net.WebException ex)
        {
            using (var errorStream = ex.Response.GetResponseStream())
            using (var errorReader = new StreamReader(errorStream, Encoding.UTF8))
            {
                string errorResponseBody = errorReader.ReadToEnd();
                Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Status + "-" + ex.Message + ex.StackTrace);
                return ex.Status + "" + ex.Message + "" + ex.StackTrace;
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.ERROR, "CallDeepSeekAI", ex.Message + ex.StackTrace);
            return ex.Message + ex.StackTrace;
        }
    }

    /// <summary>
    /// Installed as the global certificate callback by the HTTP helpers here. It returns true only
    /// when SslPolicyErrors is None, which matches the platform's default acceptance rule.
    /// </summary>
    private static bool ValidateServerCertificate(
    object sender,
    System.Security.Cryptography.X509Certificates.X509Certificate certificate,
    System.Security.Cryptography.X509Certificates.X509Chain chain,
    System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // 自定义证书验证逻辑
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// POST请求远程数据
    /// </summary>
    /// <param name="url"></param>
    /// <param name="para"></param>
    /// <returns></returns>
    public static string Post(string url, Dictionary<string, string> para, int timeout)
    {

        try
        {
            string apikey = "YOUR_DEEPSEEK_API_KEY";
            var time = DateTime.Now;
            if (!url.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
            {
                url = "http://" + url;
            }

            var httpRequest = WebRequest.Create(url) as HttpWebRequest;
            httpRequest.Method = "POST";
            httpRequest.ContentType = "application/json";
            httpRequest.Headers.Add("Authorization", "Bearer " + apikey + "");
            // Timeout is in milliseconds, so 30000 waits up to 30 seconds for the response.
            httpRequest.Timeout = timeout;
            SecurityProtocolType av = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.SecurityProtocol = av;
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
            httpRequest.ProtocolVersion = HttpVersion.Version11;
            // The body is fixed: a prompt text and max_tokens of 50.
            JsonObject jsonObject = new JsonObject();
            jsonObject.setAttribute("prompt", "请提供20道人力资源管理试题。包含答案。");
            jsonObject.setAttribute("max_tokens", 50);
            string requestBody = jsonObject.ToString();
            var bytes = Encoding.UTF8.GetBytes(requestBody);

            httpRequest.ContentLength = bytes.Length;
            using (var writer = httpRequest.GetRequestStream())
            {
                writer.Write(bytes, 0, bytes.Length);
            }

            using (var httpResponse = httpRequest.GetResponse())
            {
                var result = "";
                using (var writer = httpResponse.GetResponseStream())
                {
                    var reader = new StreamReader(writer, Encoding.UTF8);
                    result = reader.ReadToEnd();
                }


                // Elapsed time runs from before the request was created to after the body was
                // read, and is logged in milliseconds along with the URL.
                var ts = DateTime.Now - time;
                var action = "";
                httpResponse.Close();
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "HttpUtil.Post", "Http请求，用时spell:" + ts.TotalMilliseconds + "毫秒,url:" + url + ",action:" + action);
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.DEBUG, "HttpUtil.Post", "Http请求，action:" + action + ",结果result：" + result);

                return result;
            }
        }
        catch (Exception ex)
        {
            // The URL is logged with the error, and the exception is rethrown to the caller.
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "HttpUtil.Post", ex.Message + url + ex.StackTrace);
            throw ex;
        }
    }
}
