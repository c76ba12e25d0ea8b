/*
 * Saves the result of the paper-editing step for the logged-in user as JSON. The posted list of
 * problem IDs, orders and marks is written into the session table of selected problems, which is
 * then re-sorted by order. With no paper ID, a paper design record and then a paper record are
 * created from many wizard values kept in session. With a paper ID, the existing paper is
 * rewritten, its design total and passing score are recalculated, and matching exam-list rows are
 * updated. The fields PaperID and PaperInfo carry state between ProcessRequest and the helpers, so
 * PaperInfo must be set before either save path runs.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using System.Data;
using Nature.BLL;
using Nature.Model;
using Nature.Model.Test;
using Nature.Common.Json;
using Nature.Common;
using System.Text;
using System.Collections.Generic;

public class PaperAdjustSave : IHttpHandler, IRequiresSessionState
{
    /// <summary>
    /// Filled only by getExtsWithProblemIDs. It maps each key, used there as a problem ID, to a
    /// value that is then looked up as a feature-partition ID.
    /// </summary>
    private Dictionary<int, int> marFeaturePartitionDic = null;

    /// <summary>
    /// Set by SavePaperAndDesign from the new paper's ID, or by ModifyPaper from the posted ID.
    /// ProcessRequest reads it afterwards for the response, the session and the user log.
    /// BRALELOR_CheckPaperProblemType also reads this field for its problem cache.
    /// </summary>
    private int PaperID = 0;
    /// <summary>
    /// Holds the decoded posted text: comma-separated JSON objects with no surrounding brackets.
    /// ProcessRequest and BuildPaperProblems each wrap it in brackets and parse it separately.
    /// </summary>
    private string PaperInfo = null;

    public void ProcessRequest(HttpContext context)
    {
        try
        {
            // When this check returns false, the whole block is skipped and the handler writes no
            // content at all.
            if (CheckUser.checkUserTimeOut())
            {
                //设置web返回信息的头部信息
                context.Response.ClearContent();
                context.Response.ContentType = "application/json";
                // Calling ToString on a missing session entry throws NullReferenceException. The
                // outer catch then answers with plain error text instead of JSON.
                string userid = context.Session["LoginUserID"].ToString();

                string pluginname = ConfigManager.GetConfig("PluginName");

                //从session中获取已选题和已选题组的DataTable
                DataTable selProblems = (DataTable)context.Session["SelectedProblems"];
                // Both tables are the session's own objects. EditorSession writes the posted Index
                // and Mark into selProblems' rows before it builds a sorted copy.
                DataTable selProblemGroups = (DataTable)context.Session["SelectedProblemGroups"];

                // A missing or empty value selects the create branch below, and any other value
                // selects the modify branch.
                string paperID = context.Request.Form["paperID"];

                // The decoded text is logged and kept in the field because ModifyPaper passes it
                // on to BuildPaperProblems.
                PaperInfo = HttpUtility.HtmlDecode( context.Request.Form["paperInfo"]);

                Logger.Log(Logger.LEVEL.INFO, "PaperSave", "PaperID:" + paperID + ",PaperInfo:" + PaperInfo);
    
                //编辑完成传来的试题结果
                string paperResult = "[" + PaperInfo + "]";
                //使用JsonTextParser类中的静态方法Parse来解析中间得到的字符串
                JsonTextParser parser = new JsonTextParser();
                // For example, {"ID":12,"Index":1,"Mark":5},{"ID":7,"Index":2,"Mark":3} becomes a
                // two-item array after the brackets are added.
                JsonArray problemArray = (JsonArray)parser.Parse(paperResult);
                //遍历编辑完成传来的试题，存入list
                JsonObject item;
                //编辑完成传来的试题ID数组
                List<int> ProID = new List<int>();
                //编辑完成传来的试题排序数组
                List<int> ProIndex = new List<int>();
                //编辑完成传来的试题分值数组
                List<double> ProMark = new List<double>();

                // The three lists stay parallel, so position i in each describes the same posted
                // problem.
                foreach (object entry in problemArray.Items)
                {
                    item = (JsonObject)entry;
                    ProID.Add(Convert.ToInt32(item.getAttribute("ID")));
                    ProIndex.Add(Convert.ToInt32(item.getAttribute("Index")));
                    ProMark.Add(Convert.ToDouble(item.getAttribute("Mark")));
                }

                //将传来的试题从session中读取出来更新，并重新存入
                DataTable selpros = EditorSession(context, ProID, ProIndex, ProMark, selProblems);

                // The sorted copy replaces the session table, so the next request sees the posted
                // order and marks.
                context.Session["SelectedProblems"] = selpros;


                //校验试卷大小，试题数限制
                string paper_Countimit = ConfigManager.GetConfig("Paper_CountLimit");

                // 500 applies when the setting is empty. A non-numeric setting makes
                // Convert.ToInt32 throw, which ends in the outer catch.
                int pap_Count = 500;

                if (!String.IsNullOrEmpty(paper_Countimit))
                {
                    pap_Count = Convert.ToInt32(paper_Countimit);
                }

                

                // One object is shared by both branches. In the modify branch a "msg" warning can
                // be added before "success" is set.
                JsonObject json = new JsonObject();

                //新增试卷
                if (string.IsNullOrEmpty(paperID))
                {
                    //判断新增试卷是否需要密码 
                    string isCode=ConfigManager.GetConfig("OpenSettingPaperPWD");

                    // The password requirement applies only when the setting is exactly "1".
                    if (isCode == "1")
                    {
                        // The session entry must exist. An empty stored password rejects the save
                        // with success false and an empty "pwd" attribute.
                        string checkpwd=context.Session["paperPassword"].ToString();

                        if (checkpwd == "")
                        {
                            json.setAttribute("success", false);
                            json.setAttribute("pwd", "");
                            json.setAttribute("msg", "保存失败，试卷未设置密码！");

                            context.Response.Write(json.ToString());
                            return;
                        }
                    }

                    // The limit counts only problem rows, not groups, and is checked only when
                    // creating. With the default 500, 501 rows are rejected.
                    if (selpros.Rows.Count > pap_Count)
                    {
                        json.setAttribute("success", false);
                        json.setAttribute("msg", "保存失败！超出试卷最多" + pap_Count + "试题数限制！");
                        context.Response.Write(json.ToString());
                        return;
                    }

                    // On its way this sets the PaperID field to the new paper's ID.
                    bool SavePap = SavePaperAndDesign(context, PaperInfo, selpros, selProblemGroups);
                    // The JSON is written before the log entry. The log entry reloads the paper to
                    // record its name.
                    if (SavePap)
                    {
                        json.setAttribute("success", true);
                        json.setAttribute("paperID", PaperID);
                        context.Response.Write(json.ToString());

                        //记录日志
                        ActionParams param = new ActionParams(1);
                        // The ActionParams is created with 1 and receives the single paper-name
                        // parameter.
                        param.AddParam(new ActionParam(ParamType.Paper_Name, PaperID, PaperManager.GetPaper(PaperID).Name));
                        USERLOGManager.InsertUserLog(Convert.ToInt32(userid), DateTime.Now, context.Request.UserHostAddress, UserLogAction.Paper_Insert, param);
                    }
                    else
                    {
                        // If the design insert failed, SavePaperAndDesign has already written a
                        // plain-text message, so this JSON follows that text in the same response.
                        json.setAttribute("success", false);
                        context.Response.Write(json.ToString());
                        Logger.Log(Logger.LEVEL.ERROR, "PaperAdjustSave", "保存试卷时异常，原因不明。");
                    }

                    // This runs on both outcomes. When the design insert failed before any paper
                    // was added, PaperID is still 0.
                    context.Session[SessionList.CurEditingPaperID] = PaperID;
                }
                else//修改试卷
                {
                    // Sets PaperID and rewrites the paper's problem XML. The score handling below
                    // runs whatever the result.
                    bool modifyPaper = ModifyPaper(context, paperID, selpros, selProblemGroups);

                    string waringMessage = "";

                    //计算当前试卷总分
                    float totalScore = 0;

                    // The total is the sum of the sorted table's Mark column; marks 5, 3 and 2
                    // give 10.
                    foreach (DataRow row in selpros.Rows)
                    {
                        totalScore += Convert.ToSingle(row["Mark"]);

                    }
                    //设计试卷总分
                    float sumRscore = float.Parse(context.Session["totalScore"].ToString());

                    // The design is looked up by paper ID through the field that ModifyPaper has
                    // just set.
                    PAPERDESIGN papermodel = PAPERDESIGNManager.GetpaperDesignBypaperID(PaperID);

                    // For PaperType 0 the design total is replaced by the computed sum, so there
                    // is no warning. For other types, a design total of 100 against a sum of 98.5
                    // differs by more than 0.01 and adds the "msg" warning.
                    if (papermodel.PaperType == 0) 
                    {
                        sumRscore = totalScore;
                    }
                    else if(Math.Abs(sumRscore-totalScore)>0.01)
                    {
                        waringMessage = "当前总分合计" + totalScore + "与设计卷面总分" + sumRscore + "不一致！";
                        json.setAttribute("msg", waringMessage);
                    }

                    // Score takes sumRscore, which for PaperType 0 is the summed marks rather than
                    // the session value.
                    if (!string.IsNullOrEmpty(context.Session["totalScore"].ToString()))
                    {
                        papermodel.Score = sumRscore;
                    }

                    // Any failure while parsing the passing score is swallowed, so the design
                    // keeps its earlier PassingScore.
                    try
                    {
                        if (!string.IsNullOrEmpty(context.Session["passingScore"].ToString()))
                        {
                            papermodel.PassingScore = float.Parse(context.Session["passingScore"].ToString());
                        }
                    }
                    catch
                    {
                    }

                    // Persists the Score and PassingScore set above.
                    PAPERDESIGNManager.ModifyPaperDesign2(papermodel);

                    //修改当前试卷在台账的数据
                    DataTable allcurrentexamlist = PaperManager.GetALLCurrentExamList();

                    //筛选试卷ID包含的当前试卷
                    DataRow[] currentpaper = allcurrentexamlist.Select("paperid=" + PaperID);

                    // The filter is built from the integer PaperID. Each matching row gets the
                    // design's new Score and PassingScore.
                    if (currentpaper.Length > 0)
                    {
                        foreach (DataRow row in currentpaper)
                        {
                            //修改分数
                            row["Score"] = papermodel.Score;

                            //修改及格分数
                            row["PassingScore"] = papermodel.PassingScore;
                        }
                    }

                    // The success flag reflects only ModifyPaper. The design update and exam-list
                    // changes above have already run in either case.
                    if (modifyPaper)
                    {
                        json.setAttribute("success", true);
                        json.setAttribute("paperID", PaperID);
                        context.Response.Write(json.ToString());
                    }
                    else
                    {
                        json.setAttribute("success", false);
                        context.Response.Write(json.ToString());
                    }

                    // The session is updated after the response is written, whatever the outcome.
                    context.Session[SessionList.CurEditingPaperID] = PaperID;

                    //删除假题类型的缓存信息，保证修改试题/分值后，能自动重新刷新左侧抽取题量汇总
                    CacheManager.Remove_Paper(PaperID);

                    //记录日志
                    ActionParams param = new ActionParams(1);
                    // The paper is reloaded only to record its name in the update log.
                    param.AddParam(new ActionParam(ParamType.Paper_Name, PaperID, PaperManager.GetPaper(PaperID).Name));
                    USERLOGManager.InsertUserLog(Convert.ToInt32(userid), DateTime.Now, context.Request.UserHostAddress, UserLogAction.Paper_Update, param);


                }




            }


        }
        catch (Exception e)
        {
            // Exceptions produce an "Error" header and plain text, unlike the JSON shapes of the
            // normal paths.
            context.Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "TestGenPaperAdjustSave.ashx", e.Message + "\n" + e.StackTrace);
            context.Response.Write("错误信息：" + e.Message);
        }
    }

    /// <summary>
    /// Counts objective and subjective problems in the cached problem list and compares the counts
    /// with limits fixed for the template number stored in the paper's ExtProperties. It returns
    /// the joined warning text, or an empty string when no template is set, the template number is
    /// unknown, or no limit is exceeded.
    /// </summary>
    private string BRALELOR_CheckPaperProblemType(int paperID)
    {
        string waringMessage = string.Empty;
        // ExtProperties is parsed as a JSON object. Only its "bralelor_templateid" key is read.
        string extproperties = PaperManager.GetPaper(paperID).ExtProperties;

        JsonObject papersExtInfo = new JsonObject(extproperties);

        // With no template key the text is empty and every template check below is skipped.
        string papertypetemplate = papersExtInfo.ContainsKey("bralelor_templateid") ? papersExtInfo.getAttribute("bralelor_templateid").ToString() : "";

        // The cache is read with the PaperID field, while ExtProperties above came from the
        // paperID argument.
        Dictionary<int, ProblemCache> paperProblems = Nature.BLL.CacheManager.GetCache_PaperProblems(this.PaperID);

        //客观1
        int ObjNumber1 = 0;
        //客观2
        int ObjNumber2 = 0;
        //客观单黑
        int ObjNumberSingle = 0;
        //主观题1
        int SubNumber1 = 0;
        //主观题2
        int SubNumber2 = 0;
        //主观题3
        int SubNumber3 = 0;
        //主观题4
        int SubNumber4 = 0;

        // partitionTemp holds the partition of the previous non-group problem. partitionCount
        // counts each change of partition in iteration order, not distinct partitions. TempNum is
        // compared against partitionCount for subjective problems.
        bool partitionFlag = false;
        int partitionTemp = 0;
        int TempNum = 0;

        //使用分区来判断，同分区是否有多个不同的题型
        int partitionCount = 0;
        foreach (KeyValuePair<int, ProblemCache> item in paperProblems)
        {
            ProblemCache curPro = item.Value;
            if (curPro.IsGroup) continue;

            // Because partitionTemp starts at 0, a first problem in partition 0 does not increment
            // the count; a first problem in partition 4 makes it 1.
            if (curPro.PartitionID != partitionTemp)
            {
                partitionTemp = curPro.PartitionID;
                partitionCount++;
            }

            switch (curPro.Type)
            {
                case (int)QuestionType.TrueOrFalse:
                case (int)QuestionType.MultipleChoice:
                case (int)QuestionType.MultipleCorrection:
                    //客观1 
                    if (curPro.Subs.Count > 5)
                    {
                        ObjNumber2++;
                    }
                    else
                    {
                        ObjNumber1++;
                    }
                    break;
                case (int)QuestionType.FillBlank:
                    //单黑
                    ObjNumberSingle++;
                    break;
                default:
                    // Every other type counts as subjective. For the first one TempNum is still 0,
                    // so the difference equals partitionCount. After that, TempNum is set to the
                    // current partitionCount before comparing.
                    if (partitionFlag)
                        TempNum = partitionCount;      //记录上一次分区号

                    partitionFlag = true;

                    // Trace: objective problems in partition 1 make the count 1, and the first
                    // subjective in partition 2 makes it 2. The difference is 2, so SubNumber3
                    // increases. Every later subjective has a difference of 0 and adds to
                    // SubNumber1.
                    if (partitionCount - TempNum == 0)   //本次分区与上次分区号是否相同
                    {
                        SubNumber1++;
                    }
                    else if (partitionCount - TempNum == 1)
                    {
                        SubNumber2++;
                    }
                    else if (partitionCount - TempNum == 2)
                    {
                        SubNumber3++;
                    }
                    else if (partitionCount - TempNum >= 3)
                    {
                        SubNumber4++;
                    }

                    break;
            }

        }


        int SubNumberAll;
        // Templates "1" to "6" each apply their own limits, and any other value leaves the message
        // empty. A closing sentence naming the template is appended only when some limit was
        // exceeded.
        if (!String.IsNullOrEmpty(papertypetemplate))
        {
            if (papertypetemplate == "1")
            {
                if (ObjNumber1 > 60)
                {
                    waringMessage = "客观题数量大于60题。";
                }
                if (SubNumber1 > 5)
                {
                    waringMessage += "主观题一的数量大于5题。";
                }
                if (SubNumber2 > 5)
                {
                    waringMessage += "主观题二的数量大于5题。";
                }
                if (SubNumber3 > 2)
                {
                    waringMessage += "主观题三的数量大于2题。";
                }
                if (!String.IsNullOrEmpty(waringMessage))
                {
                    waringMessage += "请确认当前试卷是否适用于标准答题卡（一）！";
                }
            }
            else if (papertypetemplate == "2")
            {
                // Template 2 sums all four subjective buckets and allows at most 9.
                SubNumberAll = SubNumber1 + SubNumber2 + SubNumber3 + SubNumber4;
                if (ObjNumber1 > 60)
                {
                    waringMessage = "客观题数量大于60题。";
                }
                if (SubNumberAll > 9)
                {
                    waringMessage += "主观题数量大于9题。";
                }
                if (!String.IsNullOrEmpty(waringMessage))
                {
                    waringMessage += "请确认当前试卷是否适用于标准答题卡（二）！";
                }
            }
            else if (papertypetemplate == "3")
            {
                if (ObjNumber1 > 60)
                {
                    waringMessage = "客观题数量大于60题。";
                }
                if (SubNumber1 > 5)
                {
                    waringMessage += "主观题二的数量大于5题。";
                }
                if (SubNumber2 > 5)
                {
                    waringMessage += "主观题三的数量大于5题。";
                }
                if (SubNumber3 > 1)
                {
                    waringMessage += "主观题四的数量大于1题。";
                }
                if (!String.IsNullOrEmpty(waringMessage))
                {
                    waringMessage += "请确认当前试卷是否适用于标准答题卡（三）！";
                }
            }
            else if (papertypetemplate == "4")
            {
                // Template 4 checks ObjNumber1 against 50 and ObjNumber2 against 20, then the
                // first two subjective buckets against 10 and 5.
                if (ObjNumber1 > 50)
                {
                    waringMessage = "客观题一数量大于50题。";
                }
                if (ObjNumber2 > 20)
                {
                    waringMessage = "客观题一数量大于20题。";
                }
                if (SubNumber1 > 10)
                {

                    waringMessage += "主观题一（翻译）的数量大于10题。";
                }
                if (SubNumber2 > 5)
                {
                    waringMessage += "主观题二（作文）的数量大于1题。";
                }
                if (!String.IsNullOrEmpty(waringMessage))
                {
                    waringMessage += "请确认当前试卷是否适用于标准答题卡（四）！";
                }
            }
            else if (papertypetemplate == "5")
            {
                // Template 5 allows up to 100 objective problems and no subjective ones at all.
                SubNumberAll = SubNumber1 + SubNumber2 + SubNumber3 + SubNumber4;
                if (ObjNumber1 > 100)
                {
                    waringMessage = "客观题数量大于100题。";
                }
                if (SubNumberAll > 0)
                {
                    waringMessage += "存在主观题题型。";
                }
                if (!String.IsNullOrEmpty(waringMessage))
                {
                    waringMessage += "请确认当前试卷是否适用于标准答题卡（五）！";
                }
            }
            else if (papertypetemplate == "6")
            {
                // Template 6 allows up to 30 objective problems and 12 subjective problems in
                // total.
                SubNumberAll = SubNumber1 + SubNumber2 + SubNumber3 + SubNumber4;
                if (ObjNumber1 > 30)
                {
                    waringMessage = "客观题数量大于30题。";
                }
                if (SubNumberAll > 12)
                {
                    waringMessage += "主观题数量大于12题。";
                }
                if (!String.IsNullOrEmpty(waringMessage))
                {
                    waringMessage += "请确认当前试卷是否适用于标准答题卡（六）！";
                }
            }
        }

        return waringMessage;
    }

    /// <summary>
    /// Builds a PAPERDESIGN from wizard values in session, inserts it, and reads it back. It then
    /// builds a PAPER from that design and the problem XML, inserts it, and stores the new ID in
    /// PaperID. After that it saves the problem-ID list, an empty media list, a password timestamp
    /// and the paper properties. Several session keys are read with ToString, so a missing one
    /// throws. It returns true only when both the design ID and the paper ID are positive.
    /// </summary>
    private bool SavePaperAndDesign(HttpContext context, string PaperInfo, DataTable selProblem, DataTable selProblemGroup)
    {
        // Taken from the chosen design's subject or from the session subID, and passed to
        // BuildPaperProblems.
        int subID = 0;
        string userid = context.Session["LoginUserID"].ToString();

        //初始化设计表：设计ID自增
        PAPERDESIGN Designmodel = new PAPERDESIGN();


        //将第二步的保存到Design表中
        if (!string.IsNullOrEmpty(context.Session["publishDate"].ToString()))
            Designmodel.DatePublish = DateTime.Parse(context.Session["publishDate"].ToString());
        else
            Designmodel.DatePublish = DateTime.Now;

        // The value is decoded before the emptiness test, so Name is set only when the decoded
        // text is non-empty.
        if (!string.IsNullOrEmpty(HttpUtility.UrlDecode(context.Session["paperDesignName"].ToString())))//兼容中文乱码问题
            Designmodel.Name = HttpUtility.UrlDecode(context.Session["paperDesignName"].ToString());

        // float.Parse throws on non-numeric text, which ends in the outer catch.
        if (!string.IsNullOrEmpty(context.Session["passingScore"].ToString()))
            Designmodel.PassingScore = float.Parse(context.Session["passingScore"].ToString());
        //从configmanager中获取规定好的时间，如果没有编辑的话默认为configmanager中设置的时间
        if (!string.IsNullOrEmpty(context.Session["timeAllocated"].ToString()))
            Designmodel.TimeAllocated = Convert.ToInt32(context.Session["timeAllocated"]);
        else
        {
            // Convert.ToInt32 on a decimal rounds to the nearest integer, with halves going to the
            // even value: 90.5 gives 90 and 91.5 gives 92.
            decimal timeAllocated = ConfigManager.GetNumber("DEFAULT_TimeAllocated", 90);
            Designmodel.TimeAllocated = Convert.ToInt32(timeAllocated);
        }

        if (!string.IsNullOrEmpty(context.Session["sumWeight"].ToString()))
            Designmodel.Weight = float.Parse(context.Session["sumWeight"].ToString());

        if (!string.IsNullOrEmpty(context.Session["totalScore"].ToString()))
            Designmodel.Score = float.Parse(context.Session["totalScore"].ToString());

        if (!string.IsNullOrEmpty(context.Session["lockProblemsToDate"].ToString()))
            Designmodel.LockProblemstodate = Convert.ToDateTime(context.Session["lockProblemsToDate"].ToString());

        // The decoded text is tested first, and then the raw session value is decoded again for
        // the field.
        if (!string.IsNullOrEmpty(HttpUtility.UrlDecode(Util.GetString(context.Session["templateDeScription"]))))
        {
            Designmodel.Templatedescription = HttpUtility.UrlDecode(context.Session["templateDeScription"].ToString());
        }

        if (!string.IsNullOrEmpty(HttpUtility.UrlDecode(Util.GetString(context.Session["description"]))))
        {
            Designmodel.Description = HttpUtility.UrlDecode(context.Session["description"].ToString());
        }

        // A chosen design supplies subject, type, contents and rules. Otherwise each of these
        // comes from the wizard's session entries.
        if (!string.IsNullOrEmpty(context.Session["paperDesignID"].ToString()))
        {
            //传入选择的试卷设计
            string designID = context.Session["paperDesignID"].ToString();
            PAPERDESIGN desModel = PAPERDESIGNManager.GetPaperDesign(Convert.ToInt32(designID));

            Designmodel.Subject = desModel.Subject;
            Designmodel.PaperType = desModel.PaperType;
            Designmodel.ContentsUsed = desModel.ContentsUsed;
            Designmodel.RulesUsed = desModel.RulesUsed;

            subID = desModel.Subject.SubjectID;
        }
        else
        {
            if (!string.IsNullOrEmpty(context.Session["subID"].ToString()))
            {
                subID = Convert.ToInt32(context.Session["subID"].ToString());
                // A subject ID of 0 is replaced by -1 before the subject lookup.
                if (subID == 0) { subID=-1; }
                Designmodel.Subject = SUBJECTManager.GetSubject(subID);
            }
            if (!string.IsNullOrEmpty(context.Session[SessionList.PA_DE_PaperType].ToString()))
                Designmodel.PaperType = Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]);
            if (!string.IsNullOrEmpty(context.Session[SessionList.courseXML].ToString()))
                Designmodel.ContentsUsed = context.Session[SessionList.courseXML].ToString();
            // The paper type picks the rules source. Type 1 builds XML from weights; the
            // percentage type uses GetRulesused2; the type-count and chapter-type designs store
            // their session strings as they are. Any other type leaves RulesUsed unset.
            if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == 1)
                Designmodel.RulesUsed = GetRulesused(context);
            else if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == (int)PAPERDESIGN.enumPaperType.按百分比式)
                Designmodel.RulesUsed = GetRulesused2(context);
            else if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == (int)PAPERDESIGN.enumPaperType.题型题量)
                Designmodel.RulesUsed = context.Session["PA_DE_TypeSettings"].ToString();
            else if (Convert.ToInt32(context.Session[SessionList.PA_DE_PaperType]) == (int)PAPERDESIGN.enumPaperType.章节题型)
                Designmodel.RulesUsed = context.Session[SessionList.PA_DE_ContentTypeSettings].ToString();
        }

        //将设计保存到数据库中
        int DesignID = PAPERDESIGNManager.AddPaperDesign(Designmodel);

        // A negative ID ends here, with plain text written and no paper created.
        if (DesignID < 0)
        {
            context.Response.Write("向PaperDesign表添加信息失败！");
            return false;
        }

        //将第三步中的保存到Paper表中
        List<int> problemIDs = new List<int>();
        PAPER paperModel = new PAPER();

        // The design is re-read so the paper copies the stored time, score and passing score.
        PAPERDESIGN desIgn = PAPERDESIGNManager.GetPaperDesign(DesignID);//重新获取设计

        paperModel.PaperDesign = desIgn;

        paperModel.TimeAllocated = Convert.ToInt32(desIgn.TimeAllocated);

        paperModel.TotalScore = Convert.ToDecimal(desIgn.Score);

        paperModel.PassingScore = Convert.ToDecimal(desIgn.PassingScore);

        // Fills problemIDs as a side effect: problem IDs in table order, then negated group IDs.
        paperModel.Problems = BuildPaperProblems(context, PaperInfo, subID, selProblem, selProblemGroup, problemIDs);

        paperModel.CreateID = Convert.ToInt32(userid);

        // The branch group comes from the cached info of the creating user.
        paperModel.BranchGroupID = Convert.ToInt32(CacheManager.GetCache_UserInfo(paperModel.CreateID).BranchGroupID);

        // Convert.ToString turns a missing entry into an empty string, so from here on a missing
        // key does not throw.
        if (!string.IsNullOrEmpty(Convert.ToString(context.Session["publishDate"])))
            paperModel.DateUsed = DateTime.Parse(Convert.ToString(context.Session["publishDate"]));
        else
            paperModel.DateUsed = DateTime.Now;

        if (!string.IsNullOrEmpty(HttpUtility.UrlDecode(Convert.ToString(context.Session["paperDesignName"]))))
            paperModel.Name = HttpUtility.UrlDecode(Convert.ToString(context.Session["paperDesignName"]));

        // The decoded course ID text is stored both as CourseIDs and as Description.
        if (!string.IsNullOrEmpty(Convert.ToString(context.Session["courseIDs"])))
        {
            string courseids = (HttpUtility.UrlDecode(Convert.ToString(context.Session["courseIDs"])));
            paperModel.CourseIDs = courseids;
            paperModel.Description = courseids;
        }

        // Pwd stays unset when the session password is empty.
        if (!string.IsNullOrEmpty(Convert.ToString(context.Session["paperPassword"])))
            paperModel.Pwd = Convert.ToString(context.Session["paperPassword"]);

        //添加到数据库
        PaperID = PaperManager.AddPaper(paperModel);

        //保存试卷题目IDS集合
        PaperManager.SavePaperProblemIDs(PaperID, problemIDs);

        // An empty list is passed to the media save.
        List<string> MediaAddress = new List<string>();

        //保存试卷媒体信息
        PaperManager.SavePaperMediaUsed(PaperID, MediaAddress);

        //试卷密码校验的时间
        if (!string.IsNullOrEmpty(paperModel.Pwd))
        {
            // The timestamp is stored under a key that includes the new paper's ID.
            context.Session["Paper_CheckPassword_" + PaperID] = DateTime.Now;
        }

        //保存新增的试卷相关属性值到数据库中
        SavePaperProperties(context, paperModel);

        // The problem IDs, media and properties are saved before this check. A design ID of 15
        // with a paper ID of 0 returns false.
        if (PaperID < 0)
        {
            return false;
        }
        else if (DesignID > 0 && PaperID > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 保存编辑值到数据库中
    /// </summary>
    /// <param name="paper"></param>
    private void SavePaperProperties(HttpContext context, PAPER paper)
    {
        //为了属性完整性的保存
        string name = paper.Name;
        // Convert turns a missing session entry into 0 or DateTime.MinValue. An empty string
        // instead makes ToDecimal, ToDateTime or ToInt32 throw FormatException.
        string pwd = paper.Pwd;
        decimal totalScore = Convert.ToDecimal(context.Session["totalScore"]);
        decimal passingScore = Convert.ToDecimal(context.Session["passingScore"]);
        DateTime usedate = Convert.ToDateTime(context.Session["publishDate"]);
        int timeAllocated = Convert.ToInt32(context.Session["timeAllocated"]);
        //自定义属性当前页面未使用
        string summary = "";
        //试卷描述当前页面未使用
        string description = "";

        //更新保存扩展属性值-有些属性在第一步已经保存（使用考场ID，时长，试卷密码）
        string extProperties=string.Empty;

        // Literal text "null" in the session is treated the same as an empty value.
        if (context.Session["paperExtProperties"] != null)
        {
            extProperties = Convert.ToString(context.Session["paperExtProperties"]);

            if ("null".Equals(extProperties))
            {
                extProperties = "";
            }
        }


        //如果选择器中没有选择试卷，则name为空
        PaperManager.SavePaperProperties(paper.PaperID, name, pwd, totalScore, passingScore, usedate, timeAllocated, summary, description,extProperties);
    }




    /// <summary>
    /// 获取MUMU6规则的方法
    /// </summary>
    /// <returns></returns>
    private string GetRulesused6(HttpContext context)
    {
        //修改-取得特征ID-有重复
        List<string> CIDs = new List<string>();

        // Builds a DEFAULT XML string with one FEATURE (ID 1, VALUE 1) holding a NODE per table
        // row. It then adds the distinct content IDs under SELECTCONTENTS and one points entry per
        // dictionary key under TYPEPOINTS. Both session objects must exist.
        DataTable feaDT = (DataTable)context.Session["FeatureDataTable_Modify"];
        Dictionary<string,string> pointDic = (Dictionary<string, string>)context.Session["PointDisc_Modify"];
        
        StringBuilder sb = new StringBuilder();
        sb.Append("<DEFAULT>");
        sb.Append("<FEATURE ID=\"" + 1 + "\" VALUE=\"" + 1 + "\">");

        foreach (DataRow dr in feaDT.Rows)
        {
            sb.Append("<NODE CONTENT=\"" + dr["contentid"] + "\" FEATUREPARTITION=\"" + dr["featurepartionid"] + "\" VALUE=\"" + dr["value"] + "\"/>");

            // The list keeps content IDs in first-seen order without repeats: rows with contentid
            // 3, 5 and 3 give SELCONTENT 3 and then 5.
            if (!CIDs.Contains(dr["contentid"].ToString()))
            {
                CIDs.Add(dr["contentid"].ToString());
            }

        }
        sb.Append("</FEATURE>");
            
        sb.Append("<SELECTCONTENTS>");
        for (int j = 0; j < CIDs.Count; j++)
        {
            sb.Append("<SELCONTENT ID=\"" + CIDs[j].ToString() + "\"/>");
        }
        sb.Append("</SELECTCONTENTS>");

        sb.Append("<TYPEPOINTS>");

        string key = null;

        // Entries are written in the dictionary's enumeration order, one FEATUREPARTITION with
        // POINTS each.
        foreach (var item in pointDic.Keys)
        {
            key = item.ToString();

            sb.Append("<FEATUREPARTITION ID=\"" + key + "\" POINTS=\"" + pointDic[key].ToString() + "\"/>");
        }

        sb.Append("</TYPEPOINTS>");

        sb.Append("</DEFAULT>");

        return sb.ToString();
    }

    /// <summary>
    /// 获取MUMU5规则的方法
    /// </summary>
    /// <returns></returns>
    private string GetRulesused5(HttpContext context)
    {
        // Same layout as the MUMU6 rules, but FEATURE contains one FEATUREPARTITION per weight
        // entry, and the selected contents come from a comma-separated session string.
        Dictionary<string, string> TYPEPOINTDics_DB = (Dictionary<string, string>)context.Session["TYPEPOINTDics_Modify5"];
        
        Dictionary<string, string> FEATUREPARTITIONDics_DB = (Dictionary<string, string>)context.Session["FEATUREPARTITIONDics_Modify5"];

        string contentIDs = Convert.ToString(context.Session["contentIDs_Modify5"]);

        string[] contentIDArray = contentIDs.Split(',');
        StringBuilder sb = new StringBuilder();
        sb.Append("<DEFAULT>");
        sb.Append("<FEATURE ID=\"" + 1 + "\" VALUE=\"" + 1 + "\">");
        object key;
        string featurepartitionID;
        string featurepartitionValue;

        foreach (string item in FEATUREPARTITIONDics_DB.Keys)
        {
             key=item;

             featurepartitionID = key.ToString();
             //题型权重值
             featurepartitionValue = FEATUREPARTITIONDics_DB[featurepartitionID].ToString();

             sb.Append("<FEATUREPARTITION ID=\"" + featurepartitionID + "\" VALUE=\"" + featurepartitionValue + "\"/>");
        }
        sb.Append("</FEATURE>");
        sb.Append("<SELECTCONTENTS>");
        // Each piece of the split string becomes a SELCONTENT in the order given.
        for (int j = 0; j < contentIDArray.Length; j++)
        {
            sb.Append("<SELCONTENT ID=\"" + contentIDArray[j].ToString() + "\"/>");
        }
        sb.Append("</SELECTCONTENTS>");
        sb.Append("<TYPEPOINTS>");



        // Point values are written under the same partition IDs that were used as keys in the
        // session dictionary.
        foreach (string item in TYPEPOINTDics_DB.Keys)
        {
            key = item;
            featurepartitionID = key.ToString();
            featurepartitionValue = TYPEPOINTDics_DB[featurepartitionID].ToString();

            sb.Append("<FEATUREPARTITION ID=\"" + featurepartitionID + "\" POINTS=\"" + featurepartitionValue + "\"/>");
        }

        sb.Append("</TYPEPOINTS>");

        sb.Append("</DEFAULT>");

        return sb.ToString();
    }

    /// <summary>
    /// Writes one FEATURE element, with no VALUE, per dictionary key and a NODE per row of that
    /// key's table. It then lists every content ID seen across all features once under
    /// SELECTCONTENTS.
    /// </summary>
    private string GetRulesused2(HttpContext context)
    {
        Dictionary<string, DataTable> FeatureDics_DB = (Dictionary<string, DataTable>)context.Session["FeatureDics_Modify"];

        List<string> CIDs = new List<string>();

        StringBuilder sb = new StringBuilder();
        sb.Append("<DEFAULT>");

        // Features are written in the dictionary's enumeration order.
        foreach (var item in FeatureDics_DB.Keys)
        {
            string feaid=item.ToString();
            //给特征ID赋值
            sb.Append("<FEATURE ID=\"" + feaid + "\">");

            DataTable feaDT = FeatureDics_DB[feaid];

            foreach (DataRow dr in feaDT.Rows)
            {
                sb.Append("<NODE CONTENT=\"" + dr["contentid"] + "\" FEATUREPARTITION=\"" + dr["featurepartionid"] + "\" VALUE=\"" + dr["value"] + "\"/>");
                //避免重复
                if (!CIDs.Contains(dr["contentid"].ToString()))
                {
                    CIDs.Add(dr["contentid"].ToString());
                }
            }
            sb.Append("</FEATURE>");
        }

        sb.Append("<SELECTCONTENTS>");
        for (int j = 0; j < CIDs.Count; j++)
        {
            sb.Append("<SELCONTENT ID=\"" + CIDs[j].ToString() + "\"/>");
        }
        sb.Append("</SELECTCONTENTS>");

        sb.Append("</DEFAULT>");

        return sb.ToString();
    }


    /// <summary>
    /// Loads the stored paper and replaces its problem XML (built from the PaperInfo field), name,
    /// password, scores and use date from the session. It updates the design's allowed time by
    /// paper ID and saves the paper. PaperID is set here before the XML is built.
    /// </summary>
    private bool ModifyPaper(HttpContext context, string paperID, DataTable selProblem, DataTable selProblemGroup)
    {
        //向Papers表添加试卷信息
        //从Paper表取得原有实体信息
        PAPER paperModel = PaperManager.GetPaper(Convert.ToInt32(paperID));
        // The ID is reassigned from the posted value, and the PaperID field follows it.
        paperModel.PaperID = Convert.ToInt32(paperID);

        PaperID = paperModel.PaperID;

        List<int> problemIDs = new List<int>();

        // Uses the stored design's subject. problemIDs is filled here but is not saved on this
        // path.
        paperModel.Problems = BuildPaperProblems(context, PaperInfo, paperModel.PaperDesign.SubjectID, selProblem, selProblemGroup, problemIDs);

        paperModel.Name = HttpUtility.UrlDecode(context.Session["paperDesignName"].ToString());

        paperModel.Pwd = context.Session["paperPassword"].ToString();

        // A non-empty password refreshes the check timestamp kept under this paper's key.
        if (!string.IsNullOrEmpty(paperModel.Pwd))
        {
            context.Session["Paper_CheckPassword_" + PaperID] = DateTime.Now;
        }

        // Missing entries become 0, but empty strings throw FormatException.
        paperModel.TotalScore = Convert.ToDecimal(context.Session["totalScore"]);

        paperModel.PassingScore = Convert.ToDecimal(context.Session["passingScore"]);

        // DateTime.Parse throws when publishDate is empty or not a date.
        paperModel.DateUsed = DateTime.Parse(context.Session["publishDate"].ToString());

        //试卷设计允许答题时间
        bool modifyDesignTime = PAPERDESIGNManager.ModifyTimeAllocated(Convert.ToInt32(paperID), Convert.ToInt32(context.Session["timeAllocated"].ToString()));

        //修改试卷
        bool modifyPaper = PaperManager.ModifyPaper(paperModel);

        // Both updates run before this test, so the paper is saved even when the time update
        // returned false.
        if (modifyDesignTime && modifyPaper)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds rules XML for design type 1 from three session strings. Two of them are flat objects
    /// parsed by stripping braces and splitting on commas and colons. The third is a JSON array.
    /// The result has an optional CONTENTS block, one FEATURE per array item, and SELECTCONTENTS.
    /// </summary>
    private string GetRulesused(HttpContext context)
    {
        #region 前台检索条件的获取
        string Contents = string.Empty;
        string Content = string.Empty;

        XmlDocument xmldoc = new XmlDocument();
        //创建根节点
        xmldoc.LoadXml("<DEFAULT/>");
        XmlElement root = xmldoc.DocumentElement;
        XmlElement item;
        XmlElement itemroot;
        //获取各特性的权重的值
        Dictionary<int, string> Featurevalues = new Dictionary<int, string>();

        //特性权重
        string Features = context.Session[SessionList.PA_DE_FeatureWeights].ToString();

        // For {"0":"40","2":"60"}, the braces are removed and the text splits into "0":"40" and
        // "2":"60".
        Features = Features.Replace("{", "").Replace("}", "");

        string[] arrFeatureWeight = Features.Split(',');

        string intFeatureID = null;

        string feaVlue = null;

        // Each piece gives feature ID 0 weight "40" and ID 2 weight "60". A repeated ID makes
        // Dictionary.Add throw, and a piece with no colon throws IndexOutOfRangeException.
        foreach (string featurePair in arrFeatureWeight)
        {
            intFeatureID = featurePair.Split(':')[0].Replace("\"", "");

            feaVlue = featurePair.Split(':')[1].Replace("\"", "");

            Featurevalues.Add(Convert.ToInt32(intFeatureID), feaVlue);
        }

        //各内容权重的值
        Dictionary<int, string> contentValues = new Dictionary<int, string>();

        //各内容权重的值
        string ContentPercent = context.Session[SessionList.PA_DE_ContentPercent].ToString();

        // The content percentages are parsed the same way as the feature weights.
        ContentPercent = ContentPercent.Replace("{", "").Replace("}", "");

        string[] arrContentWeight = ContentPercent.Split(',');

        string contentID = null;
        string contentValue = null;


        foreach (var contentPair in arrContentWeight)
        {
            contentID = contentPair.Split(':')[0].Replace("\"", "");

            contentValue = contentPair.Split(':')[1].Replace("\"", "");

            // Percentages are stored as fractions: 30 becomes "0.3".
            contentValues.Add(Convert.ToInt32(contentID), (Convert.ToDouble(contentValue) / 100).ToString());

        }

        //各内容各特性的权重的值
        string contentfeatures = context.Session[SessionList.PA_DE_FeaturePercent].ToString();

        #endregion

        #region 把筛选条件写入xml文件中

        //FEATUREPERCENT
        if (Featurevalues.ContainsKey(0))
        {
            Contents = "CONTENTS";
            Content = "CONTENT";

            item = xmldoc.CreateElement(Contents);
            item.SetAttribute("ID", "0");

            // The string variable is reused to hold the weight value. With weight "40", CONTENTS
            // gets ID 0 and VALUE 40, and each CONTENT child carries its fraction.
            if (Featurevalues.TryGetValue(0, out intFeatureID))
            {
                item.SetAttribute("VALUE", intFeatureID);
            }
            itemroot = (XmlElement)root.AppendChild(item);


            foreach (int index in contentValues.Keys)
            {
                item = xmldoc.CreateElement(Content);
                item.SetAttribute("ID", index.ToString());
                if (contentValues.TryGetValue(index, out intFeatureID))
                {
                    item.SetAttribute("VALUE", intFeatureID);
                }
                itemroot.AppendChild(item);
            }
        }

        JsonArray contentFeaArr = new JsonArray();

        // Exactly "[]" leaves the array empty, so no FEATURE elements are written.
        if (contentfeatures != "[]")
        {
            contentFeaArr = (JsonArray)JsonTextParser.ParseText(contentfeatures);
        }
        //前台只传来contentID和contentvalue
        //CONTENTS  ID可以不填 非必需属性 CONTENT  ID必需 VALUE可不填
        foreach (JsonObject eachcontent in contentFeaArr.Items)
        {
            item = xmldoc.CreateElement("FEATURE");

            // Trace: {"featureID":2,"7":"50"} with weights {2:"60"} gives FEATURE ID 2 and VALUE
            // 60, holding FEATUREPARTITION ID 7 with VALUE 0.5. A feature with no weight gets
            // VALUE "1".
            foreach (string key in eachcontent.Keys)
            {
                if (key.ToString() == "featureID")
                {
                    item.SetAttribute("ID", eachcontent.getAttribute("featureID").ToString());
                    int featid=Convert.ToInt32(eachcontent.getAttribute("featureID").ToString());

                    if (Featurevalues.ContainsKey(featid))
                    {
                        item.SetAttribute("VALUE", Featurevalues[featid]);
                    }
                    else
                    {
                        item.SetAttribute("VALUE", "1");
                    }
                }
                else
                {
                    itemroot = xmldoc.CreateElement("FEATUREPARTITION");
                    itemroot.SetAttribute("ID", key);
                    itemroot.SetAttribute("VALUE", Convert.ToString((Convert.ToDouble(eachcontent.getAttribute(key.ToString())) / 100)));
                    item.AppendChild(itemroot);
                }
            }
            // Each FEATURE is appended after any CONTENTS block, in array order.
            xmldoc.DocumentElement.AppendChild(item);
        }


        //得到选择的内容
        item = xmldoc.CreateElement("SELECTCONTENTS");
        // SELECTCONTENTS is always the last child of DEFAULT.
        itemroot = (XmlElement)root.AppendChild(item);

        string contentSelected = context.Session[SessionList.PA_DE_ContentRoot].ToString();

        // Each comma-separated piece becomes a SELCONTENT, in the order given.
        string[] arrcontent = contentSelected.Split(',');

        for (int j = 0; j < arrcontent.Length; j++)
        {
            item = xmldoc.CreateElement("SELCONTENT");
            item.SetAttribute("ID", arrcontent[j].ToString());
            itemroot.AppendChild(item);

        }

        #endregion


        // Returns the whole document serialized as a string.
        return xmldoc.InnerXml;

    }

    /// <summary>
    /// Returns a PAPER XML string with a PROBLEMS block, one element per selected-problem row in
    /// table order, then a GROUPS block, one per selected group. As it goes it adds problem IDs,
    /// and then group IDs made negative, to problemIDs.
    /// </summary>
    private string BuildPaperProblems(HttpContext context, string paperInfo, int subID, DataTable selProblem, DataTable selProblemGroup, List<int> problemIDs)
    {
        //在页面上编辑排序和分值完成需要保存的试卷结果
        string paperResult = "[" + paperInfo + "]";

        //存于有序的结果集
        Dictionary<int, double> markArr = new Dictionary<int, double>();
        Dictionary<int, int> indexArr = new Dictionary<int, int>();


        //使用JsonTextParser类中的静态方法Parse来解析中间得到的字符串
        JsonTextParser parser = new JsonTextParser();
        JsonArray problemArray = (JsonArray)parser.Parse(paperResult);
        //遍历编辑完成传来的试题Id，分值，排序存入数组中
        JsonObject item;

        string IDs = null;

        foreach (object entry in problemArray.Items)
        {
            item = (JsonObject)entry;
            // A posted ID that appears twice makes Dictionary.Add throw ArgumentException, which
            // ends the request in the outer catch.
            markArr.Add(Convert.ToInt32(item.getAttribute("ID")), Convert.ToDouble(item.getAttribute("Mark")));
            indexArr.Add(Convert.ToInt32(item.getAttribute("ID")), Convert.ToInt32(item.getAttribute("Index")));
            IDs = IDs + item.getAttribute("ID").ToString() + ",";
        }

        //创建XML文档
        XmlDocument xmldoc = new XmlDocument();

        // The root element is created first, so the PROBLEMS and GROUPS appended later become its
        // only children, in that order.
        xmldoc.AppendChild(xmldoc.CreateElement("PAPER"));

        XmlElement root = xmldoc.DocumentElement;
        XmlElement problems = xmldoc.CreateElement("PROBLEMS");

        // The callers pass the table sorted by Index, so problem elements follow the posted order.
        for (int i = 0; i < selProblem.Rows.Count; i++)
        {
            string feaValue = null;

            int index = Convert.ToInt32(selProblem.Rows[i]["Index"]);
            double mark = Convert.ToDouble(selProblem.Rows[i]["Mark"]);
            int problemId = Convert.ToInt32(selProblem.Rows[i]["ProblemID"]);
            string details = selProblem.Rows[i]["Details"].ToString();

            // Convert.ToInt32 on a DBNull cell throws InvalidCastException, so both columns need
            // values.
            int feaID = Convert.ToInt32(selProblem.Rows[i]["FeaturePartitionID"]);
            int problemGroupID = Convert.ToInt32(selProblem.Rows[i]["ProblemGroupID"]);

            XmlElement problem = FormDetailsXML(details, problemId, mark, index, problemGroupID, feaValue, feaID);
            //把problemDoc输入到另外的document中，处理后变成xmldoc的子节点
            XmlElement child = (XmlElement)xmldoc.ImportNode(problem, true);
            problems.AppendChild(child);

            // Positive IDs are added in the same order as the XML elements.
            problemIDs.Add(problemId);
        }

        //end problems
        root.AppendChild(problems);

        //start groups
        XmlElement groups = xmldoc.CreateElement("GROUPS");

        for (int i = 0; i < selProblemGroup.Rows.Count; i++)
        {
            int groupID = Convert.ToInt32(selProblemGroup.Rows[i]["ProblemGroupID"]);

            // Each group element is built from that row's preamble and hierarchy text.
            XmlElement group = FormXMLForPaper(Convert.ToInt32(selProblemGroup.Rows[i]["ProblemGroupID"]), selProblemGroup.Rows[i]["Preamble"].ToString(), selProblemGroup.Rows[i]["problemHierarchy"].ToString());
            XmlElement child = (XmlElement)xmldoc.ImportNode(group, true);
            groups.AppendChild(child);

            //试题组ID以负数保存
            problemIDs.Add(-1 * groupID);
        }

        //end groups
        root.AppendChild(groups);
        // The callers assign this string to the paper's Problems.
        return xmldoc.InnerXml;
    }

    /// <summary>
    /// 获取符合试卷规范的XML节点
    /// </summary>
    /// <param name="groupid"></param>
    /// <param name="preamble"></param>
    /// <returns></returns>
    private XmlElement FormXMLForPaper(int groupid, string preamble, string problemHierarchy)
    {
        // The GROUP element is owned by paperDoc and holds the preamble root followed by the
        // optional hierarchy root. The caller must import it into its own document.
        XmlDocument paperDoc = new XmlDocument();
        XmlDocument preambleDoc = new XmlDocument();
        XmlDocument hierarchyDoc = new XmlDocument();
        XmlElement paGroup = paperDoc.CreateElement("GROUP");
        paGroup.SetAttribute("ID", groupid.ToString());
        //处理Preamble的XML
        if (preamble.StartsWith("{"))
        {
            //CK格式数据
            preamble = PROBLEMBuilder.GetProblemXML(preamble);
        }
        // LoadXml throws on empty or malformed text, so the preamble must be XML, or "{"-prefixed
        // text that the builder turns into XML.
        preambleDoc.LoadXml(preamble);
        XmlElement root = preambleDoc.DocumentElement;
        // The imported node becomes paperDoc's root for a moment. Moving it into paGroup detaches
        // it, which leaves paperDoc with no root so the hierarchy node can be added the same way.
        XmlNode xmlPream = paperDoc.AppendChild(paperDoc.ImportNode(root, true));
        paGroup.AppendChild(xmlPream);

        //处理题干层级次序的信息
        if (!String.IsNullOrEmpty(problemHierarchy))
        {
            // An empty hierarchy skips this block, and the group then holds only the preamble.
            hierarchyDoc.LoadXml(problemHierarchy);
            XmlElement feaRoot = hierarchyDoc.DocumentElement;
            XmlNode xmlfeatures = paperDoc.AppendChild(paperDoc.ImportNode(feaRoot, true));
            paGroup.AppendChild(xmlfeatures);
        }



        // paGroup was never attached to paperDoc, so it returns as a detached element.
        return paGroup;
    }



    /// <summary>
    /// 获取XML节点的方法
    /// </summary>
    /// <param name="details"></param>
    /// <param name="problemid"></param>
    /// <param name="mark"></param>
    /// <param name="index"></param>
    /// <param name="problemGoupid"></param>
    /// <returns></returns>
    private XmlElement FormDetailsXML(string details, int problemid, double mark, int index, int problemGoupid, string ExtValue,int feaID)
    {
        // Loads a problem's stored details and stamps ID, MARK, LIMITEDTIME, INDEX and GROUPID on
        // its root. It then makes sure an EXT child names the problem's feature partition: either
        // imported from the cached partition for feaID, or looked up by problem ID when an
        // existing EXT lacks it. ExtValue is not read.
        XmlDocument paperDoc = new XmlDocument();
        XmlDocument problemDoc = new XmlDocument();

        if (details.StartsWith("{"))
        {
            details = Nature.BLL.PROBLEMBuilder.GetProblemXML(details);
        }
        problemDoc.LoadXml(details);
        
        XmlElement root = problemDoc.DocumentElement;

        // These attributes overwrite any values already present in the stored details.
        root.SetAttribute("ID", problemid.ToString());
        // mark.ToString() gives "2.5" for 2.5 and "5" for 5.0.
        root.SetAttribute("MARK", mark.ToString());
        //答题时间不用设置
        root.SetAttribute("LIMITEDTIME", "0");
        root.SetAttribute("INDEX", index.ToString());
        // Group ID 0 is written as "-1", and any other ID as it is, so 42 stays "42".
        root.SetAttribute("GROUPID", problemGoupid.ToString() == "0" ? "-1" : problemGoupid.ToString());

        // This query looks only at direct children of the root element.
        XmlElement extNode = root.SelectSingleNode("EXT") as XmlElement;
        if(extNode==null)
        {
            List<FEATUREPARTITION> feaPartitions = Nature.BLL.CacheManager.GetCache_TYPE_PARTITIONS();

            // Find returns null when no cached partition has this ID, and reading ExtProperties
            // then throws NullReferenceException.
            FEATUREPARTITION fp_temp = feaPartitions.Find(partition => partition.FeaturepartitionID == feaID);

            XmlDocument extDoc = new XmlDocument();

            extDoc.LoadXml(fp_temp.ExtProperties);

            problemDoc.DocumentElement.AppendChild(problemDoc.ImportNode(extDoc.DocumentElement, true));

            // "//EXT" searches the whole document, not only direct children of the root.
            extNode = (XmlElement)problemDoc.DocumentElement.SelectSingleNode("//EXT");

            extNode.SetAttribute("FeaturePartitionID", feaID.ToString());

            extNode.SetAttribute("FeaturePartitionName", fp_temp.Name);
        }
        else
        {
            // An existing EXT without the ID is filled from the database by problem ID. Both
            // outcomes are logged at ERROR level, and when nothing is found EXT stays without the
            // attribute.
            if (!extNode.HasAttribute("FeaturePartitionID"))
            {
                //还有一种可能性：之前树形抽取模块没有设置抽取题目所属的题型，此处执行兼容，查询数据库将题目的题型匹配出来
                //提供给自动组卷算法的是每个大题中设置的分值权重（指标）
                //组卷完成后，应该设置每个题目所属的题型

                FEATUREPARTITION fp = FEATUREPARTITIONManager.GetFeaturepartitionByProID(problemid);

                if (fp != null)
                {
                    extNode.SetAttribute("FeaturePartitionID", fp.FeaturepartitionID.ToString());
                    extNode.SetAttribute("FeaturePartitionName", fp.Name);

                    Logger.Log(Logger.LEVEL.ERROR, "PaperAdjustSave>FormDetailsXML", "缺少题型信息,从PROBLEM表查询题目指标值对应的题型。problemID:" + problemid);
                }
                else
                {
                    Logger.Log(Logger.LEVEL.ERROR, "PaperAdjustSave>FormDetailsXML", "未知题型,从PROBLEM表也没有查到题型。problemID:" + problemid);
                }

            }
        }

        // Returns the root of a separate document, which the caller imports.
        return problemDoc.DocumentElement;
    }

    /// <summary>
    /// 从特征分区指标数据库表中查询指定题型的指标参数
    /// </summary>
    /// <param name="aProblemIDs"></param>
    /// <returns></returns>
    private Dictionary<int, string> getExtsWithProblemIDs(string aProblemIDs,int SubjectID)
    {
        // Joins two lookups: the partition for each problem, which is also stored in
        // marFeaturePartitionDic, and the ext text for each partition. The result maps a problem
        // ID to its ext text. Problems whose partition has no ext entry are left out.
        Dictionary<int, string> extsByProblemID = new Dictionary<int, string>();

        Dictionary<int, string> all = FEATUREPARTITIONManager.GetExtByFeaID();

        marFeaturePartitionDic = FEATUREPARTITIONManager.GetFeaIDProID(SubjectID, aProblemIDs);

        string ext;

        foreach (KeyValuePair<int, int> item in marFeaturePartitionDic)
        {
            if (!extsByProblemID.ContainsKey(item.Key))
            {
                ext = null;
                if (all.TryGetValue(item.Value, out ext))
                {
                    extsByProblemID.Add(item.Key, ext);
                }
            }
        }

        return extsByProblemID;
    }

    //编辑session
    private DataTable EditorSession(HttpContext context, List<int> ProID, List<int> ProIndex, List<double> ProMark, DataTable selProblems)
    {
        // Each posted problem updates every row with that ProblemID. Posted IDs with no row are
        // ignored, and rows not posted keep their values.
        for (int i = 0; i < ProID.Count; i++)
        {
            DataRow[] foundRows = selProblems.Select("ProblemID=" + ProID[i]);

            foreach (DataRow row in foundRows)
            {
                row["Index"] = ProIndex[i];
                row["Mark"] = ProMark[i];
            }


        }

        // Sorting by Index: rows with Index 3, 1 and 2 come out in the order 1, 2, 3.
        selProblems.DefaultView.Sort = "Index ASC";

        // ToTable copies the rows in view order into a new table. The session table itself keeps
        // the edited values in its original row order.
        DataTable sortedProblems = selProblems.DefaultView.ToTable();

        // Setting the key throws when two rows share a ProblemID.
        sortedProblems.PrimaryKey = new DataColumn[] { sortedProblems.Columns["ProblemID"] };

        return sortedProblems;
    }


    /// <summary>
    /// With false, ASP.NET does not reuse the handler instance, so PaperID and PaperInfo do not
    /// carry over between requests.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
