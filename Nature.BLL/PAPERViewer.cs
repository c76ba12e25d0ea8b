/*
 * Renders an exam paper as HTML for preview and printing, driven by a print-format JSON and a
 * dictionary of cached problems keyed by problem ID. A constructor first sets the shared state:
 * the paper model, the CONFIG display switches and the print-format JSON. CreatePaperPreview is
 * the main path. It gets a display order (the cached paper structure via GetRandomOrder, or the
 * dictionary's own order) and partition statistics (StatPartitionInfo). It then emits the title,
 * summary score table and cautions, and for each problem a partition header (GetPartitionRegion)
 * and problem body (FormatProblemHtml). Depending on CONFIG it appends a blank answer sheet
 * (GetAnswerPaperPreivew) and a reference-answer section (GetStandardKeyPreivew). The static
 * helpers measure text width, format answers, pick option-letter images and extract attachment
 * files for the key display.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Security;
using System.Web;
using Nature.Common.Json;
using Nature.Common;
using Nature.Model;
using PAPER = Nature.Model.PAPER;
using System.Text.RegularExpressions;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using Nature.Model.Test;
using System.Data;
using Nature.DAL.Util;

namespace Nature.BLL

{
    /// <summary>
    /// 试卷查看器
    /// </summary>
    public class PAPERViewer
    {
        /// <summary>
        /// Source of the name, allotted time and extension properties used in the title region. The
        /// first two constructors always assign it, with a placeholder whose name is the default
        /// paper name when nothing is loaded; the third constructor leaves it unassigned.
        /// </summary>
        Model.PAPER paper;
        
        /// <summary>
        /// Display switches shared by every rendering method, with keys ShowProblems,
        /// ShowkeyAfterProblem (lower-case k), ShowKeyAfterPaper and ShowAnswerPaper, plus any
        /// caller options. Constructor defaults are bools, but LoadConfig stores strings such as
        /// "True", so readers always go through Convert.ToBoolean or Convert.ToString.
        /// </summary>
        Dictionary<string, object> CONFIG = new Dictionary<string, object>();

        /// <summary>
        /// 打印样式html中的JSON数据
        /// </summary>
        private JsonObject JSON_PaperFormat = new JsonObject();       
        /// <summary>
        ///应用程序路径
        /// </summary>
        string ApplicationPath = string.Empty;
        /// <summary>
        /// 随机数
        /// </summary>
        Random random = new Random();

        /// <summary>
        /// 绘制试卷构造方法
        /// </summary>
        /// <param name="jsonOptions"></param>
        public PAPERViewer(JsonObject jsonOptions)
        {
            // A negative PaperID marks a paper that is not loaded from storage; CreatePaperPreview
            // treats any ID not above zero as "use the dictionary order".
            paper = new Model.PAPER();
            paper.PaperID = -1;
            paper.Name = "试卷";

            // Defaults are written before LoadConfig so that caller options with the same key
            // replace them.
            CONFIG["ShowProblems"] = true;
            CONFIG["ShowkeyAfterProblem"] = true;
            CONFIG["ShowKeyAfterPaper"] = false;
            CONFIG["ShowAnswerPaper"] = false;

            // Must run before the two GetConfigString calls below, because the paper name and time
            // come only from the merged caller options.
            LoadConfig(jsonOptions);

            // 试卷名称
            string paperName = GetConfigString("Paper_Name");
            // 考试时间
            string paperTimeAllocated = GetConfigString("Paper_TimeAllocated");

            // An empty or missing Paper_Name keeps the default name set above.
            if (!string.IsNullOrEmpty(paperName))
            {
                paper.Name = paperName;
            }

            if (!string.IsNullOrEmpty(paperTimeAllocated))
            {
                // A non-numeric Paper_TimeAllocated makes Convert.ToInt32 throw, so the
                // constructor fails rather than keeping the default time.
                paper.TimeAllocated = Convert.ToInt32(paperTimeAllocated);
            }
            // 打印样式json数据
            string str_printFormat = PaperPrintSettingManager.GetPaperPrintSetting(0);
            // Print setting 0 is used because this constructor has no paper ID. The as-cast leaves
            // the field null if the parsed text is not a JSON object, and every rendering method
            // dereferences it.
            JSON_PaperFormat = JsonTextParser.ParseText(str_printFormat) as JsonObject;
        }
        /// <summary>
        /// 绘制试卷构造方法
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="jsonConfig"></param>
        public PAPERViewer(int paperID, JsonObject jsonConfig)
        {
            // 试卷打印样式
            JsonObject printFormatJson = (JsonObject)JsonTextParser.ParseText(PaperPrintSettingManager.GetPaperPrintSetting(paperID));
            // 设置打印样式的json
            JSON_PaperFormat = printFormatJson;

            // Each flag keeps its default (show key after problem: true, after paper: true, answer
            // sheet: false) unless the print format carries the key. For example, a showSetting
            // with answerShowPaper false and no answerShowProblem gives true and false.
            bool answerShowProblem = true;
            //处理打印样式JSON
            JsonObject problemShowSetting = (JsonObject)(((JsonObject)printFormatJson.getAttribute("problemRegionSetting")).getAttribute("showSetting"));
            if (problemShowSetting.ContainsKey("answerShowProblem"))
            {
                answerShowProblem = Convert.ToBoolean(problemShowSetting.getAttribute("answerShowProblem"));
            }
            bool answerShowPaper = true;
            if (problemShowSetting.ContainsKey("answerShowPaper"))
            {
                answerShowPaper = Convert.ToBoolean(problemShowSetting.getAttribute("answerShowPaper"));
            }
            bool showAnswerPaper = false;
            // isShowTestPaper is read from the top level of the print format, not from
            // problemRegionSetting.
            if (printFormatJson.ContainsKey("isShowTestPaper"))
            {
                showAnswerPaper = Convert.ToBoolean(printFormatJson.getAttribute("isShowTestPaper"));
            }

            bool showPartitionOrder = true;

            // A paper missing from storage still renders, with the requested ID and the default
            // name, so titles do not fail on a null paper.
            paper = PaperManager.GetPaper(paperID);
            if (paper == null)
            {
                paper = new Model.PAPER();
                paper.PaperID = paperID;

                paper.Name = "试卷";
            }

            // ShowProblems is always true from this constructor; only caller options passed to
            // LoadConfig below can turn the problem body off.
            CONFIG["ShowProblems"] = showPartitionOrder;
            CONFIG["ShowKeyAfterPaper"] = answerShowPaper;
            CONFIG["ShowkeyAfterProblem"] = answerShowProblem;
            CONFIG["ShowAnswerPaper"] = showAnswerPaper;

            // Loaded last so caller options override the flags taken from the print format.
            LoadConfig(jsonConfig);
        }

        /// <summary>
        /// 绘制试卷构造方法
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="jsonOptions"></param>
        public PAPERViewer(int paperID, int studentUserID, JsonObject jsonOptions)
        {
            // Only caller options are merged here; the print format stays the empty JsonObject
            // from its initialiser and the paper is not assigned.
            LoadConfig(jsonOptions);
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        /// <param name="jsonOptions"></param>
        public void LoadConfig(JsonObject jsonOptions)
        {
            // Every value is stored as its ToString() text, so a JSON true becomes "True"; a null
            // value throws. Keys already present, including constructor defaults, are overwritten.
            foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>)(jsonOptions.Attributes))
            {
                CONFIG[kv.Key] = kv.Value.ToString();
            }
        }


        /// <summary>
        /// 获得题目的排序
        /// </summary>
        /// <param name="paperID"></param>
        private static List<int> GetRandomOrder(int paperID, bool isPartitionRandom, int partitionRandomSeed, bool isProblemRandom, int problemRandomSeed)
        {
            // Flattens the cached paper structure (paper, partitions, problems or groups, group
            // members) into the list of problem IDs in display order. Group containers themselves
            // never appear in the list, only their members.
            List<int> list_orders = new List<int>();

            CacheManager.GetCache_PaperProblems(paperID);
            PaperObject paperStruct = null;
            CacheManager.GetCache_PaperProblems(paperID);
            // The structure comes from the cache; its Children at each level are indexed by the
            // arrays that Util.GetSequence returns.
            paperStruct = CacheManager.GetCache_PaperStructure(paperID);

            bool isRandomPartition = isPartitionRandom;
            bool isRandomProblem = isProblemRandom;

            // Fixed seeds make the order repeatable: the same seeds and structure give the same
            // paper every time. seedProblem is shared by all partitions and groups, so the order
            // inside one partition also depends on how many draws the partitions before it
            // consumed.
            Random seedPartition = new Random(partitionRandomSeed);
            Random seedProblem = new Random(problemRandomSeed);

            // The partition order uses its own generator, so changing the problem seed never
            // reorders partitions.
            int[] arr_PartitionIndex = Util.GetSequence(paperStruct.Children.Count, isRandomPartition, seedPartition);
            for (int i_pSeq = 0; i_pSeq < paperStruct.Children.Count; i_pSeq++)
            {
                int i_Partition = arr_PartitionIndex[i_pSeq];
                PaperObject parPaper = paperStruct.Children[i_Partition];

                int[] arr_ProblemIndex = Util.GetSequence(parPaper.Children.Count, isRandomProblem, seedProblem);
                for (int i_ProblemSeq = 0; i_ProblemSeq < parPaper.Children.Count; i_ProblemSeq++)
                {
                    PaperObject subPaper = parPaper.Children[arr_ProblemIndex[i_ProblemSeq]];

                    // In a group partition each child is a group, and the group's members are
                    // added in turn. The members are shuffled only when problem randomisation is
                    // on and the partition is not marked IsSequence; the groups themselves are
                    // still reordered by arr_ProblemIndex.
                    if (parPaper.IsGroup)
                    {
                        bool needRandom = !parPaper.IsSequence && isRandomProblem;

                        int[] arrowIndex = Util.GetSequence(subPaper.Children.Count, needRandom, seedProblem);

                        for (int i_group = 0; i_group < subPaper.Children.Count; i_group++)
                        {
                            PaperObject p1 = subPaper.Children[arrowIndex[i_group]];
                            list_orders.Add(p1.ID);

                        }
                    }
                    else
                    {
                        list_orders.Add(subPaper.ID);
                    }

                }
            }

            return list_orders;
        }

        /// <summary>
        /// 创建试卷预览
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="problems"></param>
        /// <returns></returns>
        public string CreatePaperPreview(int paperID, Dictionary<int, ProblemCache> problems)
        {
            // Preview without answers under each problem; see the three-argument overload.
            return CreatePaperPreview(paperID, false, problems);
        }



        /// <summary>
        /// 创建试卷预览
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="showKey">显示答案</param>
        /// <param name="problems"></param>
        /// <returns></returns>
        public string CreatePaperPreview(int paperID, bool showKey, Dictionary<int, ProblemCache> problems)
        {

            // Builds the full preview HTML. Side effects: showKey is written both into the shared
            // print-format JSON and into CONFIG["ShowkeyAfterProblem"], so FormatProblemHtml and
            // any later call on this instance see it.
            StringBuilder sb = new StringBuilder();
            Dictionary<int, PartitionExt> dic_PartitionConfig = new Dictionary<int, PartitionExt>();

            //1. 初始化参数...
            JsonObject partitionShowSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("partitionRegionSetting")).getAttribute("showSetting"));
            bool isPartitionRandom = Convert.ToBoolean(partitionShowSetting.getAttribute("isPartitionRandom"));
            // The seed defaults to 0 when the print format has none, which still gives a fixed,
            // repeatable order.
            int partitionRandomSeed = 0;
            if (partitionShowSetting.ContainsKey("seed"))
            {
                partitionRandomSeed = Convert.ToInt32(partitionShowSetting.getAttribute("seed"));
            }

            //处理问题配置...
            JsonObject problemShowSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("problemRegionSetting")).getAttribute("showSetting"));
            bool isProblemRandom = Convert.ToBoolean(problemShowSetting.getAttribute("isProblemRandom"));
            int problemRandomSeed = 0;
            if (problemShowSetting.ContainsKey("seed"))
            {
                problemRandomSeed = Convert.ToInt32(problemShowSetting.getAttribute("seed"));
            }

            problemShowSetting.setAttribute("answerShowProblem", showKey);
            // This overwrites whatever the constructor or caller options set; from here CONFIG
            // holds a bool for this key rather than a string.
            CONFIG["ShowkeyAfterProblem"] = showKey;

            List<int> list_Orders = new List<int>();
            // A real paper ID uses the cached structure and the configured randomisation.
            // Otherwise the order is the dictionary's enumeration order of its non-group entries,
            // and the random settings are ignored.
            if (paperID > 0)
            {
                list_Orders = GetRandomOrder(paperID, isPartitionRandom, partitionRandomSeed, isProblemRandom, problemRandomSeed);
            }
            else
            {
                foreach (ProblemCache p in problems.Values)
                {
                    if (!p.IsGroup)
                    {
                        list_Orders.Add(p.ProblemID);
                    }
                }
            }

            //添加title
            string mainTitle = GetTitleRegionSetting(paper.Name, JSON_PaperFormat, paper.TimeAllocated.ToString(), paper.ExtProperties);


            //生成分区名称等相关信息的DataTable
            DataTable table_Partition = StatPartitionInfo(problems);

            
            // 显示小题
            if (CONFIG.ContainsKey("ShowProblems") && Convert.ToBoolean(CONFIG["ShowProblems"]))
            {
                // ShowProblems gates the title, the summary table, the cautions and all problems;
                // the answer sheet and the reference key further down do not depend on it.
                sb.AppendLine(mainTitle);
                //添加分数统计表格
                string tableHtml = CreateTable(table_Partition, JSON_PaperFormat);
                sb.AppendLine(tableHtml);

                //在分数统计表格后，添加考生注意事项
                JsonObject cautionsSetting = ((JsonObject)JSON_PaperFormat.getAttribute("titleRegionSetting")).getAttribute("cautionsSetting") as JsonObject;
                if (Convert.ToBoolean(cautionsSetting.getAttribute("isShow")))
                {
                    string style = GetStyleString(cautionsSetting);
                    // A fixed top margin is put before the configured font styles.
                    style = "margin:10px 0 0 0;" + style;
                    string hsortHtml = "<div style=\"" + style + "\" id=\"_Cautions\">" + cautionsSetting.getAttribute("strHtml").ToString() + "</div><br />";

                    sb.AppendLine(hsortHtml);
                }

                // 0 stands for "no partition seen yet", so the first problem always opens a
                // partition header; partition IDs are expected to be nonzero.
                int pre_PartitionID = 0;
                int pre_GroupID = 0;
                int index_Partition = 0;
                JsonObject partitionStyleSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("partitionRegionSetting")).getAttribute("showSetting"));
                if (partitionStyleSetting.ContainsKey("showBlankLine"))
                {
                    bool showNullLine = Convert.ToBoolean(partitionStyleSetting.getAttribute("showBlankLine"));
                }

                // Optional text placed in front of every group stem, taken from application
                // configuration.
                string preFix = "";
                string preFixConfig = ConfigManager.GetConfig("Paper_Preview_GroupPrefix");
                if (!string.IsNullOrEmpty(preFixConfig))
                {
                    preFix = preFixConfig;
                }

                JsonObject problemStyleSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("problemRegionSetting")).getAttribute("styleSetting"));

                // orderNum "1" numbers problems continuously across the paper; any other value
                // restarts numbering at each partition (problemNo is reset at each partition
                // change).
                string problemNumType = problemShowSetting.getAttribute("orderNum").ToString();
                int problemNo = 0;

                string appPath = GetApplicationPath();

                foreach (int pID in list_Orders)
                {
                    
                    // An ID in the order that is missing from the dictionary is logged and
                    // skipped, and takes no problem number.
                    if (!problems.ContainsKey(pID))
                    {
                        
                        Logger.Log(Logger.LEVEL.ERROR, "CreatePaperPreview_350", "找不到小题" + pID);
                        continue;
                    }
                    
                    ProblemCache problem = problems[pID];
                    
                    // Errors are caught per problem, so one broken problem becomes a red message
                    // box and the rest of the paper still renders.
                    try
                    {
                        
                        if (problem.IsGroup)
                        {
                            continue;
                        }
                        
                        // A partition header is emitted whenever the partition ID changes between
                        // consecutive problems, with index_Partition counting headers from 1.
                        if (problem.PartitionID != pre_PartitionID)
                        {
                            if (problemNumType != "1")
                            {
                                problemNo = 0;
                            }
                            index_Partition++;
                            string partitionHtml = GetPartitionRegion(problem.PartitionID, index_Partition, table_Partition, JSON_PaperFormat);
                            sb.AppendLine(partitionHtml);
                        }
                        pre_PartitionID = problem.PartitionID;

                        //决定是否进行加密, 所有选项都要加密，否则会有判断出真实答案的可能
                        bool needEncrypt = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
                        if (needEncrypt)
                        {
                            needEncrypt = !string.IsNullOrEmpty(problem.SID) && !"0".Equals(problem.SID);
                        }

                        
                        // Members of a group carry GroupID > 0. The group's own entry is stored
                        // under the negated ID; for example GroupID 12 is looked up as
                        // problems[-12]. The stem is emitted once, when the group changes.
                        if (problem.GroupID > 0)
                        {
                            if (pre_GroupID != problem.GroupID)
                            {

                                string isShareGroup = "";
                                //如果是共用组合，需要展示将共用的选项展示
                                double mainIndent = 0;
                                double leftMargin = Convert.ToDouble(problemStyleSetting.getAttribute("mainDistance"));
                                string textIndentDirec = problemStyleSetting.getAttribute("indentDirec").ToString();
                                double textIndent = Convert.ToDouble(problemStyleSetting.getAttribute("textIndent"));
                                mainIndent = leftMargin + Convert.ToDouble(textIndentDirec + textIndent);

                                string fontSize = problemStyleSetting.getAttribute("fontSize").ToString();
                                string lineHeight = "100%";
                                if (problemStyleSetting.ContainsKey("lineHeight"))
                                {
                                    lineHeight = problemStyleSetting.getAttribute("lineHeight").ToString();
                                }

                                // Values ending in % are kept. The bare value "14" is read as
                                // 100%, and any other bare number gets px; for example "20"
                                // becomes "20px".
                                if (!lineHeight.EndsWith("%"))
                                {
                                    if (lineHeight == "14") //原来使用象素，现在为百分比，防止影响以前的设置
                                    {
                                        lineHeight = "100%";
                                    }
                                    else
                                    {
                                        lineHeight += "px";
                                    }
                                }

                                string fontFamily = problemStyleSetting.getAttribute("fontFamily").ToString();
                                string choiceNumSuffix = problemStyleSetting.getAttribute("subNumSuffix").ToString();
                                double choiceRight = Convert.ToDouble(problemStyleSetting.getAttribute("subsDistance"));
                                //显示共用的选项
                                ProblemCache groupProblem = problems[-1 * problem.GroupID];
                                string preMain = preFix + groupProblem.Main;
                                // For shared-option groups, the group's options are listed once
                                // under the stem, one per paragraph with plain letters. A hidden
                                // _standbyChoices block follows with the same options on one line,
                                // using GetOptionImage letters and encrypted when needEncrypt is
                                // set.
                                if (problem.PartitionExt.ShareGroup)
                                {
                                    preMain += "（以下小题共用备选项）<br>";
                                    isShareGroup = " isShareGroup=\"true\"";
                                    string groupOptions = "<div class=\"_choices\" " +
                                                   "style=\"margin-left:" + (choiceRight - mainIndent) + ";" +
                                                   "font-size: " + fontSize + "; " +
                                                   "font-family: " + fontFamily + ";" +
                                                   "line-height:" + lineHeight + "\">";

                                    for (int i_count = 0; i_count < groupProblem.Subs.Count; i_count++)
                                    {
                                        // Convert.ToChar(65 + i) turns option index 0, 1, 2 into
                                        // A, B, C.
                                        groupOptions += "<p style=\"padding:0;margin:0;font-size:" + fontSize + "px;\">" +
                                                                   "<label><span>" + Convert.ToChar(65 + i_count).ToString() + "</span><span>" + choiceNumSuffix + "</span><span> " + ClearBlankAndNbsp(groupProblem.Subs[i_count]) + "</span></label>" +
                                                               "</p>";
                                    }

                                    groupOptions += "</div>";

                                    groupOptions += "<div class=\"_standbyChoices\" " +
                                                   "style=\"margin-left:" + (choiceRight - mainIndent) + ";" +
                                                   "font-size: " + fontSize + "; " +
                                                   "font-family: " + fontFamily + ";" +
                                                   "line-height:" + lineHeight + ";display:none;\">";

                                    for (int i_count = 0; i_count < groupProblem.Subs.Count; i_count++)
                                    {
                                        string choiceString = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncrypt, appPath);
                                        groupOptions += "<label><span>" + choiceString + "</span><span>" + choiceNumSuffix + "</span><span> " + ClearBlankAndNbsp(groupProblem.Subs[i_count]);

                                        // Spacing goes between options only, not after the last.
                                        if (i_count != groupProblem.Subs.Count - 1)
                                        {
                                            groupOptions += "&ensp;&ensp;&ensp;&ensp;";
                                        }

                                        groupOptions += "</span></label>";
                                    }

                                    groupOptions += "</div>";
                                    preMain += groupOptions;
                                }

                                // The group wrapper carries the group entry's GroupID and
                                // isGroup="true"; the member problems follow as separate _problem
                                // blocks.
                                sb.AppendLine("<div class=\"_problem\" problemID=\"" + groupProblem.GroupID + "\" isGroup=\"true\">");
                                sb.AppendLine("<div class=\"_groupMain\"" + isShareGroup + " style=\"margin-left:" + mainIndent + "px;" +
                                    "font-size:" + fontSize + "px;" +
                                    "font-family:" + fontFamily + ";" +
                                    "line-height:" + lineHeight + ";\">" +
                                    ClearBlankAndNbsp(preMain) + "</div>");

                                sb.AppendLine("</div>");
                            }

                            pre_GroupID = problem.GroupID;

                        }
                        // Incremented before formatting, so the first problem in a numbering run
                        // is 1.
                        problemNo++;
                        
                        string problemhtml = FormatProblemHtml(problem, 0, problemNo, problemStyleSetting, problemShowSetting);
                        
                        sb.AppendLine(problemhtml);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "PaperPreviewManager.CreatePaperPreview", e.Message + e.StackTrace);
                        // The error box shows problem.Index and the exception message in place of
                        // the problem.
                        sb.AppendLine(string.Format("<div style=\"color:red;border: 1px solid black\">第{0}题无法正常显示！<br>发生错误：<br>{1}</div>", problem.Index, e.Message + "<br>"));
                    }
                }
            }

            //加上参考答案
            // 是否需要展示第二套答卷
            if (CONFIG.ContainsKey("ShowAnswerPaper") && Convert.ToBoolean(CONFIG["ShowAnswerPaper"]))
            {
                string answerPaper = GetAnswerPaperPreivew(paperID, problems);
                sb.AppendLine(answerPaper);
            }

            //标准答案展示在试卷之后
            if (CONFIG.ContainsKey("ShowKeyAfterPaper") && Convert.ToBoolean(CONFIG["ShowKeyAfterPaper"]))
            {
                // The reference answers reuse the same order and partition table, so their
                // numbering and headers match the preview.
                string keyViewPart = GetStandardKeyPreivew(paperID, problems, list_Orders, table_Partition);
                sb.AppendLine(keyViewPart);
            }


            return sb.ToString();
        }

        /// <summary>
        /// Builds the reference-answer section: paper title, a divider heading, then for each
        /// problem in list_orders a partition header on change and a compact answer. Choice-type
        /// partitions are laid out inline with periodic line breaks; all other problems get their
        /// own line, with the explanation when present.
        /// </summary>
        public string GetStandardKeyPreivew(int paperID, Dictionary<int, ProblemCache> problems, List<int> list_orders, DataTable table_PartitionInfo)
        {
            // 打印样式JSON
            JsonObject problemStyleSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("problemRegionSetting")).getAttribute("styleSetting"));
            // 问题样式设置
            string fontSize = problemStyleSetting.getAttribute("fontSize").ToString();
            string fontFamily = problemStyleSetting.getAttribute("fontFamily").ToString();
            JsonObject problemShowSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("problemRegionSetting")).getAttribute("showSetting"));
            string problemNumType = problemShowSetting.getAttribute("orderNum").ToString();
            string problemNumSuffix = problemStyleSetting.getAttribute("problemNumSuffix").ToString();

            string problemHtmlStyle = "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            // 分区样式设置
            JsonObject partitionStyleSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("partitionRegionSetting")).getAttribute("styleSetting"));
            string partitionFontSize = partitionStyleSetting.getAttribute("fontSize").ToString();
            string partitionFontFamily = partitionStyleSetting.getAttribute("fontFamily").ToString();
            string partitionIndexSuffix = partitionStyleSetting.getAttribute("numSuffix").ToString();
            string partitionFontWeight = partitionStyleSetting.getAttribute("fontWeight").ToString();

            JsonObject partitionShowSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("partitionRegionSetting")).getAttribute("showSetting"));
            string isShowType = partitionShowSetting.getAttribute("isShowType").ToString();
            string isShowScore = partitionShowSetting.getAttribute("isShowScore").ToString();
            string isShowHelp = partitionShowSetting.getAttribute("isShowHelp").ToString();
            string partitionNumType = partitionShowSetting.getAttribute("orderNum").ToString();

            JsonObject titleRegionSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("titleRegionSetting")).getAttribute("mainTitleSetting"));
            string titleMain = titleRegionSetting.getAttribute("strHtml").ToString();
            // Only the paper-name placeholder is replaced here; other title placeholders are left
            // as written.
            titleMain = titleMain.Replace("$试卷名称$", paper.Name);

            StringBuilder strAnswerPart = new StringBuilder();


            // 创建参考答案:
            strAnswerPart.Append("<div id=\"_referenceAnswer\">");
            // 主标题
            
            string mainTitleStyle=  GetStyleString(titleRegionSetting);
            mainTitleStyle = "text-align:center;" + mainTitleStyle;
            strAnswerPart.Append("<div id=\"_mainTitle\" style=\"" + mainTitleStyle + "\">" + titleMain + "</div>");
            strAnswerPart.Append("<div style=\"text-align:center; font-size:16px;line-height:150%;font-weight:600\">---------参考答案---------</div>");
            strAnswerPart.Append("<div style=\"line-height:30px;\">");

            // partitionSeq counts across the whole paper and problemSeq restarts at 1 in each
            // partition; orderNum picks which one is printed.
            int pre_partitionNo = 0;
            int partitionSeq = 1;
            int problemSeq = 1;
            // 生成参考答案
            strAnswerPart.Append("<div class=\"_answerChoices\" style=\"" + problemHtmlStyle + "\">");
            int partition_no = 0;
            
            foreach (int pID in list_orders)
            {
                if (!problems.ContainsKey(pID))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "GetStandardKeyPreview", "找不到小题" + pID);
                    continue;
                }
                ProblemCache problem = problems[pID];
                // Group containers are skipped, the same as in the preview.
                if (problem.IsGroup)
                {
                    continue;
                }
                // The partition header is produced by the same GetPartitionRegion as in the
                // preview, so the headers look the same.
                if (problem.PartitionID != pre_partitionNo)
                {
                    //分区答案展示
                    partition_no++;
                    string partitionHtml = GetPartitionRegion(problem.PartitionID, partition_no, table_PartitionInfo, JSON_PaperFormat);
                    problemSeq = 1;
                    strAnswerPart.AppendLine(partitionHtml);
                }
                pre_partitionNo = problem.PartitionID;

                //拼装答案显示样式
                if (problem.PartitionExt == null)
                {
                    System.Console.WriteLine(problem.ProblemID);
                }
                // Single- and multiple-choice partitions (BT_SC, BT_MC) lay answers side by side;
                // other partition types go through the else branch.
                if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)//选择题
                {
                    strAnswerPart.Append("<label style='padding:0;margin:0;'><span>");
                    string seqText = "";
                    // Numbers below 10 get a leading en space so one- and two-digit numbers line
                    // up; for example 7 becomes "&ensp;7".
                    if (problemNumType == "1")
                    {
                        seqText = (partitionSeq < 10 ? "&ensp;" : "") + partitionSeq;
                    }
                    else
                    {
                        seqText = (problemSeq < 10 ? "&ensp;" : "") + problemSeq;
                    }

                    strAnswerPart.Append(seqText);
                    strAnswerPart.Append("</span><span>" + problemNumSuffix + "</span><span>");
                    // Option-index types go through GetImageKeys, which may return letter images;
                    // other types in a choice partition use the text conversion of the first key.
                    if (problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)//单选或多选题
                    {
                        strAnswerPart.Append(GetImageKeys(problem, Convert.ToDouble(fontSize)) + "</span></label>");
                    }
                    else
                    {
                        strAnswerPart.Append(GetDisplayAnswer(problem.Keys[0], problem.Type) + "</span></label>");
                    }
                    // Multiple-choice rows break after every 5th answer and single-choice rows
                    // after every 10th. Otherwise a multiple-choice answer is padded with 9 minus
                    // the key length en spaces; for example key "0,2" (3 characters) gets 6. A key
                    // of 9 or more characters gets no padding.
                    if (problemSeq % 5 == 0 && (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC))
                    {
                        strAnswerPart.Append("<br/>");
                    }
                    else if (problemSeq % 10 == 0 && (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC))
                    {
                        strAnswerPart.Append("<br/>");
                    }
                    else if ((problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC))
                    {
                        //多选题
                        for (int i_blank = 0; i_blank < (9 - problem.Keys[0].Length); i_blank++)
                        {
                            strAnswerPart.Append("&ensp;");
                        }
                    }
                    else
                    {
                        strAnswerPart.Append("&ensp;&ensp;");
                    }
                }
                else
                {
                    // Several keys are cleaned and joined with four en spaces; a single key is
                    // used as stored.
                    string key = problem.Keys[0];
                    if (problem.Keys.Count > 1)
                    {
                        key = "";
                        
                        for (int i_key = 0; i_key < problem.Keys.Count; i_key++)
                        {
                            key += ClearBlankAndNbsp(problem.Keys[i_key]);
                            if (i_key != problem.Keys.Count - 1)
                            {
                                key += "&ensp;&ensp;&ensp;&ensp;";
                            }
                        }
                    }
                    strAnswerPart.Append("<label><span>");
                    if (problemNumType == "1")
                    {
                        // PadLeft(2) puts a normal space before one-digit numbers.
                        strAnswerPart.Append(partitionSeq.ToString().PadLeft(2));
                    }
                    else
                    {
                        strAnswerPart.Append(problemSeq.ToString().PadLeft(2));
                    }
                    strAnswerPart.Append("</span><span>" + problemNumSuffix + "</span><span>");
                    // True/false partitions stay inline with a break after every 10th answer; any
                    // other type puts the key on its own line, followed by the explanation when
                    // Description is not empty.
                    if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN)//判断题
                    {
                        strAnswerPart.Append(GetDisplayAnswer(problem.Keys[0], problem.Type) + "</span></label>");
                        if (problemSeq % 10 == 0)
                        {
                            strAnswerPart.Append("<br/>");
                        }
                        else
                        {
                            strAnswerPart.Append("&ensp;&ensp;");
                        }
                    }
                    else
                    {
                        strAnswerPart.Append("&ensp;&ensp;" + key + "</span></label><br/>");
                        if (!string.IsNullOrEmpty(problem.Description))
                        {
                            strAnswerPart.Append("解析：" + problem.Description + "<br/>");
                        }
                    }
                }

                // Both counters advance only for problems actually written, so skipped IDs and
                // groups leave no gaps in the numbering.
                partitionSeq++;
                problemSeq++;
            }
            return strAnswerPart.ToString();
        }

        /// <summary>
        /// 获取答案试卷预览
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public string GetAnswerPaperPreivew(int paperID, Dictionary<int, ProblemCache> problems)
        {
            //添加分数统计表格
            DataTable table_Partition = StatPartitionInfo(problems);

            JsonObject problemStyleSetting = (JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("problemRegionSetting")).getAttribute("styleSetting"));
            string fontSize = problemStyleSetting.getAttribute("fontSize").ToString();
            string fontFamily = problemStyleSetting.getAttribute("fontFamily").ToString();
            string problemNumSuffix = problemStyleSetting.getAttribute("problemNumSuffix").ToString();

            //命题端提供的配置答题区域的返回行参数
            string rightAnswerBlanks = ((JsonObject)(((JsonObject)JSON_PaperFormat.getAttribute("problemRegionSetting")).getAttribute("showSetting"))).getAttribute("rightAnswerBlanks").ToString();
            // The multiplier for blank lines in the written-answer region is fixed at 1.5 whatever
            // the print format holds.
            rightAnswerBlanks = "1.5";

            // The _testPaper wrapper is always written so the preview page can switch it on and
            // off; this flag only decides whether it starts visible.
            bool isShowTestPaper = Convert.ToBoolean(JSON_PaperFormat.getAttribute("isShowTestPaper"));

            string problemHtmlStyle = "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";

            StringBuilder sb = new StringBuilder();


            //试卷开始预览
            //添加<div id="_testPaper">，供预览页面操作切换显示和隐藏

            if (isShowTestPaper)
            {
                sb.Append("<div id=\"_testPaper\">");
            }
            else
            {
                sb.Append("<div id=\"_testPaper\" style=\"display:none;\">");
            }

            // Vertical space between the preceding content and the answer-sheet title.
            sb.Append("<div><br /><br /><br /><br /><br /><br /></div>");

            //添加title
            string mainTitle = GetTitleRegionSetting(paper.Name, JSON_PaperFormat, paper.TimeAllocated.ToString(), paper.ExtProperties);
            sb.AppendLine(mainTitle);
            sb.Append("<div style=\"text-align:center; font-size:16px;line-height:150%;font-weight:600\">---------答卷纸---------</div>");

            string tableHtml = CreateTable(table_Partition, JSON_PaperFormat);
            sb.AppendLine(tableHtml);

            int index = 1;
            int problemNo = 1;

            int pre_PartitionID = 0;
            int partitionSeq = 0;
            foreach (KeyValuePair<int, ProblemCache> kv in problems)
            {
                ProblemCache problem = kv.Value;
                if (problem.IsGroup)
                {
                    continue;
                }

                // On each partition change the previous partition's _testChoices div is closed
                // (only after the first partition), the header is written, and a new _testChoices
                // div is opened.
                if (problem.PartitionID != pre_PartitionID)
                {
                    if (pre_PartitionID > 0)
                    {
                        //如果之前已经打印过分区，需要做结构关闭
                        sb.Append("</div>");
                    }
                    partitionSeq++;
                    string partitionHtml = GetPartitionRegion(problem.PartitionID, partitionSeq, table_Partition, JSON_PaperFormat);

                    index = 1;
                    sb.AppendLine(partitionHtml);
                    sb.Append("<div class=\"_testChoices\" style=\"" + problemHtmlStyle + "\">");
                }
                pre_PartitionID = problem.PartitionID;

                // Choice and blank partitions print the number followed by one bracketed letter
                // per option, for example four options give [A][B][C][D]. Shared-option problems
                // take the count from the group entry at the negated GroupID.
                if (problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.choice || problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.blank)//选择题
                {
                    sb.Append("<label><span>" + problemNo.ToString().PadLeft(2) + "</span><span>" + problemNumSuffix + "</span><span>");
                    int keyCount = 0;
                    if (problem.PartitionExt.ShareGroup)
                    {
                        int groupId = (-1) * problem.GroupID;
                        keyCount = problems[groupId].Subs.Count;
                    }
                    else
                    {
                        keyCount = problem.Subs.Count;
                    }
                    for (int i_k = 0; i_k < keyCount; i_k++)
                    {
                        sb.Append("[" + Convert.ToChar(65 + i_k).ToString() + "]");
                    }
                    // Four answers per row: since index starts at 1, positions 1 to 3 get trailing
                    // spaces and positions 4, 8 and so on get a line break instead.
                    int answerCount = 4; //默认每个题目只显示四个答案
 
                    if ((index) % answerCount != 0)//没有折行，需要添加空隔
                    {
                        sb.Append("&ensp;&ensp;");
                    }
                    sb.Append("</span></label>");
                    if ((index) % answerCount == 0)//本行已经写满，需要折行
                    {
                        sb.Append("<br />");
                    }

                }
                else if (problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.boolean)//判断题
                {
                    // True/false answers are just numbers, five per row, with the same
                    // spacing-or-break rule.
                    sb.Append("<label><span>" + problemNo.ToString().PadLeft(2) + "</span><span>" + problemNumSuffix + "</span><span>");
                    if ((index) % 5 != 0)//没有折行，需要添加空隔 
                    {
                        sb.Append("&ensp;&ensp;&ensp;&ensp;");
                    }
                    sb.Append("</span></label>");
                    if ((index) % 5 == 0)//本行已经写满，需要折行
                    {
                        sb.Append("<br />");
                    }
                }
                else
                {
                    // Other problems get a numbered block with blank lines sized from the
                    // reference answer: lines = key.Length / 40 + 1, then ceil(1.5 * lines) line
                    // breaks. For example a 90-character key gives 3 lines and 5 breaks.
                    sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                    // 顺序号
                    sb.Append("<div style=\"" + problemHtmlStyle + "\"><span>" + problemNo.ToString().PadLeft(2) + "</span><span>" + problemNumSuffix + "</span></div>");

                    string key = problem.Keys[0];

                    sb.Append(" <div class=\"_answerRegion\">");
                    int lines = key.Length / 40 + 1;

                    if (rightAnswerBlanks != "" && rightAnswerBlanks != "0")
                    {
                        int lineCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(rightAnswerBlanks) * Convert.ToDouble(lines)));
                        for (int i = 0; i < lineCount; i++)
                        {
                            sb.Append("<br>");
                        }
                    }
                    sb.Append("</div>");
                    sb.Append("</div>");
                }
                index++;
                problemNo++;
            }

            sb.Append("</div>");

            return sb.ToString();
        }


        /// <summary>
        /// Builds the HTML for one problem. It writes the stem line (number, hidden or shown bank
        /// ID and score, cleaned main text, optional answer bracket), then the options laid out by
        /// maxColumnNum, then the answer. Subjective problems get a blank answer region instead.
        /// Whether keys show comes from CONFIG["ShowkeyAfterProblem"].
        /// </summary>
        private string FormatProblemHtml(ProblemCache problem, int indexInGroup, int problemNo, JsonObject pProblemStyleSetting, JsonObject pProblemShowSetting)
        {

            string fontSize = pProblemStyleSetting.getAttribute("fontSize").ToString();
            string fontFamily = pProblemStyleSetting.getAttribute("fontFamily").ToString();
            string lineHeight = "100%";
            if (pProblemStyleSetting.ContainsKey("lineHeight"))
            {
                lineHeight = pProblemStyleSetting.getAttribute("lineHeight").ToString();
            }

            // Unlike the group block in CreatePaperPreview, a bare "14" is not turned into a
            // percentage here; every value without % gets px.
            if (!lineHeight.EndsWith("%"))
            {
                lineHeight += "px";
            }

            string problemNumSuffix = pProblemStyleSetting.getAttribute("problemNumSuffix").ToString();
            string choiceNumSuffix = pProblemStyleSetting.getAttribute("subNumSuffix").ToString();
            string indentDirec = pProblemStyleSetting.getAttribute("indentDirec").ToString();
            double textIndent = Convert.ToDouble(pProblemStyleSetting.getAttribute("textIndent"));
            double leftMargin = Convert.ToDouble(pProblemStyleSetting.getAttribute("mainDistance"));
            double choiceRight = Convert.ToDouble(pProblemStyleSetting.getAttribute("subsDistance"));
            double answerRight = Convert.ToDouble(pProblemStyleSetting.getAttribute("answerDistance"));
            string subStyle = "";
            if (pProblemStyleSetting.ContainsKey("subStyle"))
            {
                subStyle = pProblemStyleSetting.getAttribute("subStyle").ToString();
            }
            bool showKeyUnderProblem = false;
            
            
            string rightAnswerBlanks = pProblemShowSetting.getAttribute("rightAnswerBlanks").ToString();
            
            bool isShowBracket = false;
            // If any of these conversions throws, the error is logged and the remaining flags keep
            // their false defaults.
            try
            {
                showKeyUnderProblem = Convert.ToBoolean(CONFIG["ShowkeyAfterProblem"]);
                Convert.ToBoolean(CONFIG["ShowKeyAfterPaper"]);
                isShowBracket = Convert.ToBoolean(pProblemShowSetting.getAttribute("isShowBracket"));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PrintPaper.aspx>formatProblemHtml", e.Message + e.StackTrace);
            }


            bool showProblemScore = Convert.ToBoolean(pProblemShowSetting.getAttribute("isShowProblemScore"));

            // 是否显示（共n小题）
            bool showGroupNum = true;
            if (pProblemShowSetting.ContainsKey("isShowGroupNum"))
            {
                showGroupNum = Convert.ToBoolean(pProblemShowSetting.getAttribute("isShowGroupNum"));
            }

            // 是否显示题库题目编号
            bool showProblemID = false;
            if (pProblemShowSetting.ContainsKey("isShowProblemID"))
            {
                showProblemID = Convert.ToBoolean(pProblemShowSetting.getAttribute("isShowProblemID"));
            }


            // The score and ID spans are always written and only hidden with display:none, so the
            // page can reveal them without re-rendering.
            string scoreStyle = showProblemScore ? "" : " style=\"display:none;\"";
            string IDStyle = showProblemID ? "" : " style=\"display:none;\"";

            string html_problemStyle = "font-size:" + fontSize + "px;" +
                                "font-family:" + fontFamily + ";";

            if (!string.IsNullOrEmpty(lineHeight))
            {
                html_problemStyle += "line-height:" + lineHeight + ";";
            }

            string problemHtmlFormat = "";

            problemHtmlFormat += "<div class=\"_problem\" problemID=\"" + problem.ProblemID + "\">";
            // 是否对选项进行加密
            bool needEncryptBlank = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
            if (needEncryptBlank)
            {
                needEncryptBlank = !string.IsNullOrEmpty(problem.SID) && !"0".Equals(problem.SID);
            }
            string encryptBlank = GetConfigString("encryptblank");
            problemHtmlFormat += "<div class=\"problemMain\" style=\"" + html_problemStyle +
                    "margin-left:" + leftMargin + "px;" +
                    "text-indent:" + Convert.ToDouble(indentDirec + textIndent) + "px;\">" +
                    "<span>" + problemNo + "</span><span>" + problemNumSuffix + "</span><span class=\"problemid\" " + IDStyle + ">[" + problem.ProblemID + "]</span><span class='problem_score'" + scoreStyle + ">(" + problem.Mark + "分) </span><span class='problem_main'>" + ClearBlankAndNbsp(problem.Main) + "</span>";
            // Only true/false, choice and blank partitions get the answer bracket, which is hidden
            // unless isShowBracket is on.
            if (problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.boolean
                || problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.choice || problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.blank)
            {
                //选择题带括号
                string bracketStyle = isShowBracket ? "" : " style=\"display:none;\"";
                problemHtmlFormat += "<span  " + "class=\"bracket\"" + bracketStyle + ">(&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;)</span>";
            }
            problemHtmlFormat += "</div>";

            //开始处理问题选项和分隔空格
            int choiceNum = 1;

            double preChoiceRight = 0;//前一个选项的右宽

            double nextChoiceRight = 0;//后一个选项的右宽
            // choiceNum is 1, so both offsets reduce to the configured distances: answers at
            // answerDistance, options at subsDistance.
            preChoiceRight = answerRight + (choiceNum - 1) * (Convert.ToDouble(fontSize) / 2);
            nextChoiceRight = choiceRight + (choiceNum - 1) * (Convert.ToDouble(fontSize) / 2);
            string html_Key_Start = " style=\"" + html_problemStyle +
                        "margin-left:" + preChoiceRight + "px;" +
                        "text-indent:-5px;\"";

            // 每行显示的选项个数
            int maxColumnNum = Convert.ToInt32(pProblemShowSetting.getAttribute("maxColumnNum"));

            // A problem with options is rendered here; problems without options fall to the
            // objective or subjective branches below.
            if (problem.Subs.Count > 0)
            {
                // Line width in half-width units: ceil(PaperPrint_PaperWordWidth * 2 / fontSize).
                // For example the default 450 at font size 15 gives 60 units, the unit
                // GetWordDLength also measures in.
                int maxWidthEnu = Convert.ToInt32(Math.Ceiling(Convert.ToInt32(ConfigManager.GetNumber("PaperPrint_PaperWordWidth", 450)) * 2 / Convert.ToDouble(fontSize)));

                List<int> lst_subLength = new List<int>();

                int maxSubLength = 0;
                int totalSubLength = 0;

                //决定是否进行加密, 所有选项都要加密，否则会有判断出真实答案的可能
                if (!problem.PartitionExt.ShareGroup)
                {

                    for (int i_sub = 0; i_sub < problem.Subs.Count; i_sub++)
                    {
                        // Each option is measured once; the total, the maximum and the per-option
                        // lengths drive every layout choice below.
                        int subLength = GetWordDLength(problem.Subs[i_sub], Convert.ToDouble(fontSize));
                        maxSubLength = Math.Max(subLength, maxSubLength);
                        totalSubLength += subLength;
                        lst_subLength.Add(subLength);
                    }

                    string html_Sub_Start = " style=\"" + html_problemStyle
                                    + "margin-left:" + nextChoiceRight + "px;";
                    string appPath = GetApplicationPath();
                    problemHtmlFormat += "<div class=\"_choices\"" + html_Sub_Start + "\">";

                    // maxColumnNum 1 puts every option in its own paragraph, with a two-unit
                    // filler after each when encrypting.
                    if (maxColumnNum == 1)
                    {
                        string encryptStr = "";
                        if (needEncryptBlank)
                        {
                            if (encryptBlank == "image")
                            {
                                string imgStr = GetWordImage(' ', Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                encryptStr = imgStr + imgStr;
                            }
                            else
                            {
                                encryptStr = GetEncryptString(2);
                            }
                        }
                        //每个选项单独一行
                        for (int i_count = 0; i_count < problem.Subs.Count; i_count++)
                        {
                            string encryptChoice = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                            problemHtmlFormat += "<p style=\"padding:0;margin:0;" + html_problemStyle + subStyle + "\">" +
                                                "<label><span>" + encryptChoice + "</span><span>" + choiceNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[i_count]) + "</span>" + encryptStr + "</label>" +
                                            "</p>";
                        }



                    }
                    else if (maxColumnNum == 5)
                    {
                        //所有选项拼在一行不超过试卷宽度时，在一行显示
                        if (totalSubLength + 6 * problem.Subs.Count - 4 <= maxWidthEnu)
                        {
                            for (int i_count = 0; i_count < problem.Subs.Count; i_count++)
                            {
                                string encrytBlock = "";
                                if (needEncryptBlank)
                                {
                                    if (encryptBlank == "image")
                                    {
                                        string imgStr = GetWordImage(' ', Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                        encrytBlock = imgStr + imgStr + imgStr + imgStr;
                                    }
                                    else
                                    {
                                        encrytBlock = GetEncryptString(4);
                                    }
                                }
                                else
                                {
                                    encrytBlock = "&ensp;&ensp;&ensp;&ensp;";
                                }
                                string encryptChoice = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                problemHtmlFormat += "<span>" + encryptChoice + "</span><span>" + choiceNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[i_count]) + "</span>" + encrytBlock;

                            }
                        }
                        else
                        {
                            //所有选项拼在一行超过试卷的宽度的情况下，分行显示
                            //统计超过最大长度一半的子选项个数，有两个及以上则每个选项单独一行
                            int moreThanHalf = 0;
                            // Counts options longer than half a line; two or more such options
                            // cannot share a line, so each gets its own paragraph.
                            for (int i_count = 0; i_count < lst_subLength.Count; i_count++)
                            {
                                if (lst_subLength[i_count] > maxWidthEnu / 2)
                                {
                                    moreThanHalf++;
                                }
                            }

                            if (moreThanHalf >= 2)
                            {
                                string encryptStr = "";
                                if (needEncryptBlank)
                                {
                                    if (encryptBlank == "image")
                                    {
                                        string imgStr = GetWordImage(' ', Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                        encryptStr = imgStr + imgStr;
                                    }
                                    else
                                    {
                                        encryptStr = GetEncryptString(2);
                                    }
                                }
                                for (int i_count = 0; i_count < problem.Subs.Count; i_count++)
                                {
                                    string encryptChoice = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                    problemHtmlFormat += "<p style=\"padding:0;margin:0;" + html_problemStyle + subStyle + "\">" +
                                                        "<label><span>" + encryptChoice + "</span><span>" + choiceNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[i_count]) + "</span>" + encryptStr + "</label>" +
                                                    "</p>";
                                }

                            }
                            else
                            {
                                //如果只有一个或没有超过一半的子选项，按宽度折行显示
                                int lengthSum = 0;
                                problemHtmlFormat += "<p style=\"padding:0;margin:0;" + html_problemStyle + subStyle + "\">";
                                for (int i_count = 0; i_count < problem.Subs.Count; i_count++)
                                {
                                    // Flowing layout: each option adds its length plus 6. When the
                                    // sum passes the line width a new paragraph starts and the sum
                                    // restarts at that option's bare length. For example width 60
                                    // and lengths 30, 20, 25: 36, then 62 wraps to 20, then 51
                                    // fits.
                                    lengthSum += lst_subLength[i_count] + 6;
                                    if (lengthSum > maxWidthEnu)
                                    {
                                        problemHtmlFormat += "</p>" + "<p style=\"padding:0;margin:0;" + html_problemStyle + subStyle + "\">";
                                        lengthSum = lst_subLength[i_count];
                                    }

                                    string encrytBlock = "";
                                    if (needEncryptBlank)
                                    {
                                        if (encryptBlank == "image")
                                        {
                                            string imgStr = GetWordImage(' ', Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                            encrytBlock = imgStr + imgStr + imgStr + imgStr;
                                        }
                                        else
                                        {
                                            encrytBlock = GetEncryptString(4);
                                        }
                                    }
                                    else
                                    {
                                        encrytBlock = "&ensp;&ensp;&ensp;&ensp;";
                                    }
                                    string encryptChoice = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                    problemHtmlFormat += "<span>" + encryptChoice + "</span><span>" + choiceNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[i_count]) + "</span>" + encrytBlock;
                                }
                                problemHtmlFormat += "</p>";
                            }

                        }
                    }
                    else
                    {
                        //一行显示n个
                        int maxLength_Sub = maxWidthEnu / maxColumnNum;
                        //每个子选项都能放入一栏
                        if (maxSubLength < maxLength_Sub)
                        {
                            problemHtmlFormat += "<p style =\"" +
                                            "padding:0;" +
                                            "margin:0;" + html_problemStyle + subStyle + "\">";
                            for (int i_count = 0; i_count < problem.Subs.Count; i_count++)
                            {
                                string encryptStr = "";
                                if (needEncryptBlank)
                                {
                                    if (encryptBlank == "image")
                                    {
                                        string blankImgStr = GetWordImage(' ', Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                        for (int i_blank = 0; i_blank < (maxLength_Sub - lst_subLength[i_count]); i_blank++)
                                        {
                                            encryptStr += blankImgStr;
                                        }
                                    }
                                    else
                                    {
                                        encryptStr = GetEncryptString(maxLength_Sub - lst_subLength[i_count]);
                                    }
                                }
                                else
                                {
                                    for (int i_blank = 0; i_blank < (maxLength_Sub - lst_subLength[i_count]); i_blank++)
                                    {
                                        encryptStr += "&ensp;";
                                    }
                                }

                                string encryptChoice = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                // The filler span uses a fixed font family so padding widths do
                                // not follow the problem font.
                                problemHtmlFormat += "<span>" + encryptChoice + "</span><span>" + choiceNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[i_count]) + "</span><span style='font-family:宋体'>" + encryptStr + "</span>";
                                // A new paragraph starts after every nth option.
                                if ((i_count + 1) % maxColumnNum == 0)//本行已经写满，需要折行
                                {
                                    problemHtmlFormat += "</p>" + "<p style =\"" +
                                            "padding:0;" +
                                            "margin:0;" + html_problemStyle + subStyle + "\">";
                                }

                            }

                            problemHtmlFormat += "</p>";
                        }
                        //否则每个选项单独一行
                        else
                        {
                            // If any option is too wide for a column, every option gets its own
                            // line instead.
                            string encryptStr = "";
                            if (needEncryptBlank)
                            {
                                if (encryptBlank == "image")
                                {
                                    string imgStr = GetWordImage(' ', Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                    encryptStr = imgStr + imgStr;
                                }
                                else
                                {
                                    encryptStr = GetEncryptString(2);
                                }
                            }
                            for (int i_count = 0; i_count < problem.Subs.Count; i_count++)
                            {
                                string encryptChoice = GetOptionImage(i_count, Convert.ToDouble(fontSize), needEncryptBlank, appPath);
                                problemHtmlFormat += "<p style=\"padding:0;margin:0;" + html_problemStyle + subStyle + "\">" +
                                                    "<label><span>" + encryptChoice + "</span><span>" + choiceNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[i_count]) + "</span>" + encryptStr + "</label>" +
                                                "</p>";
                            }
                        }
                    }

                    //选项后面添加一个div, 控制选项与下一个题目的间隔
                    problemHtmlFormat += "</div>";
                }

                // The key for option problems is built even when hidden, but only written when
                // keys are shown under problems.
                string key = ClearBlankAndNbsp(GetDisplayAnswer(problem, Convert.ToDouble(fontSize)));

                // 显示答案
                if (showKeyUnderProblem)
                {
                    problemHtmlFormat += "<div class=\"_answer\" style=\"" + html_problemStyle +
                             "margin-left:" + preChoiceRight + "px;" +
                             "text-indent:-5px;" + (showKeyUnderProblem ? "" : "display:none;") + "\">答案：";
                    problemHtmlFormat += key;
                    if (!string.IsNullOrEmpty(problem.Description))
                    {
                        problemHtmlFormat += " <br>解析：" + problem.Description;
                    }
                    problemHtmlFormat += "</div>";
                }

            }
            else if (problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.boolean
                    || problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.numbers
                    || problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.choice || problem.PartitionExt.BasicType == (int)PROBLEM.BASIC.blank)//客观题
            {
                // Objective problems without options always get an _answer div, hidden with
                // display:none when keys are off, so the page can toggle it.
                problemHtmlFormat += "<div class=\"_answer\" style=\"" + html_problemStyle + (showKeyUnderProblem ? "" : "display:none;") + "\"> ";
                string keyString = GetDisplayAnswer(problem, Convert.ToDouble(fontSize));
                problemHtmlFormat += "答案：" + keyString;
                if (!string.IsNullOrEmpty(problem.Description))
                {
                    problemHtmlFormat += " <br>解析：" + problem.Description;
                }
                problemHtmlFormat += "</div>";
            }
            else
            {
                // Subjective problems get a measured answer region whose height follows the
                // reference answer length.
                problemHtmlFormat += "<div class=\"_answer\" isMeasure=\"true\"" + html_Key_Start + ">";

                string key = problem.Keys[0];

                problemHtmlFormat += "<div class=\"_answerRegion\">";
                // lines = ceil(width of key at font 14 / 80), then ceil(rightAnswerBlanks * lines)
                // + 1 breaks. For example a key measuring 200 units with multiplier "1" gives 3
                // lines and 4 breaks. An empty or "0" multiplier gives no breaks at all.
                int lines = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(GetWordDLength(key, 14)) / 80));
                //空行数根据答题区域行数参数增加
                if (rightAnswerBlanks != "" && rightAnswerBlanks != "0")
                {
                    var lineH = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(rightAnswerBlanks) * lines));
                    lineH++; //可实行合理正确的排版留下空间
                    for (int i = 0; i < lineH; i++)
                    {
                        problemHtmlFormat += "<br>";
                    }
                }

                problemHtmlFormat += "</div>";

                // The key is only written under the region when keys are shown; it is inserted as
                // stored, without ClearBlankAndNbsp.
                if (showKeyUnderProblem)
                {
                    problemHtmlFormat += "<div style=\"" + html_problemStyle + (showKeyUnderProblem ? "" : "display:none;") + "\">答案：" + key;
                    if (!string.IsNullOrEmpty(problem.Description))
                    {
                        problemHtmlFormat += " <br>解析：" + problem.Description;
                    }
                    problemHtmlFormat += "</div>";
                }

                problemHtmlFormat += "</div>";
            }

            // A hidden spacer after each problem that the page can reveal to add space between
            // problems.
            problemHtmlFormat += "<div class=\"_blank\" style=\"padding:0;margin:0;display:none\"><br /></div>";


            problemHtmlFormat += "</div>";
            return problemHtmlFormat;
        }

        public string GetKeyView(ProblemCache problem)
        {
            // Uses a fixed font size of 14 for any option images.
            return GetDisplayAnswer(problem, 14);
        }


        /// <summary>
        /// Turns a problem's key into display HTML. Types 8 and 9 write attached answer files to
        /// disk and return links to them. Option-index types go through GetImageKeys, and
        /// everything else through the static text conversion over all keys.
        /// </summary>
        public string GetDisplayAnswer(ProblemCache problem, double fontSize)
        {
            string displayKey = string.Empty;
            if (problem.Type == 8 || problem.Type == 9)
            {
                //附件类(作文题/解答题)
                List<string> files = new List<string>();

                // Each problem gets its own folder under the application's Temp directory, named
                // "p" plus the problem ID, and the links below point into it.
                string folder = Path.Combine(HttpContext.Current.Server.MapPath("~/Temp"), "p" + problem.ProblemID);

                if (!string.IsNullOrEmpty(problem.KeyAttachments))
                {
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the document cannot load external entities or DTDs while
                    // parsing.
                    doc.XmlResolver = null;
                    doc.LoadXml(problem.KeyAttachments);


                    // Files are written under folder; OutputAttachment fills files with their full
                    // paths.
                    OutputAttachment(doc.ChildNodes, files, folder);
                }

                foreach (string file in files)
                {
                    string filename = Path.GetFileName(file);

                    // Links are relative to the current page, one per written file, with the bare
                    // file name as text.
                    displayKey += "<a href=\"temp/p" + problem.ProblemID.ToString() + "/" + filename + "\"  target=\"_blank\">" + filename + "</a><br>";
                }

                return displayKey;
            }
            else if (problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection) //单选或多选题
            {
                return GetImageKeys(problem, fontSize);
            }
            else
            {
                return GetDisplayAnswer(problem.Keys.ToArray(), problem.Type);
            }

        }

        /// <summary>
        /// 获取多个字符的加密字符串
        /// </summary>
        /// <param name="wordCount">该字符串中空格的字符数</param>
        /// <returns></returns>
        private string GetEncryptString(int wordCount)
        {
            // Returns wordCount random upper-case letters in white, so they take up space on the
            // page but cannot be seen. random.Next(65, 90) excludes 90, giving A to Y. The
            // instance generator is unseeded, so every call differs.
            string ecs = "";
            for (int i_word = 0; i_word < wordCount; i_word++)
            {
                Char wordEnc = Convert.ToChar(random.Next(65, 90));
                ecs += wordEnc;
            }

            return "<span style='color:white'>" + ecs + "</span>";
        }

        /// <summary>
        /// 获取试卷某分区的信息（试卷标准格式，以便进行文本分割)
        /// </summary>
        /// <param name="partitionID"></param>
        /// <param name="partition_no"></param>
        /// <param name="table_PartitionInfo"></param>
        /// <returns></returns>
        private static string GetPartitionRegion(int partitionID, int partition_no, DataTable table_PartitionInfo, JsonObject printFormatJson)
        {
            // Builds a partition header: an optional score table, placed according to docker (top,
            // left, right or bottom), then a description line with the partition number, name,
            // score summary and help text, each part switched by showSetting.
            string projectFlag = ConfigManager.GetConfig("PluginName");

            StringBuilder sb = new StringBuilder();
            JsonObject partitionTableSetting = (JsonObject)(((JsonObject)printFormatJson.getAttribute("partitionRegionSetting")).getAttribute("partitionTableSetting"));
            string tableLocation = "top";
            if (partitionTableSetting.ContainsKey("docker"))
            {
                tableLocation = partitionTableSetting.getAttribute("docker").ToString();
            }

            if (partitionTableSetting.ContainsKey("rowHeaders"))
            {
                string RowHeaders = partitionTableSetting.getAttribute("rowHeaders").ToString();
            }

            bool showTable = false;
            showTable = Convert.ToBoolean(partitionTableSetting.getAttribute("isShow"));

            string partitionTalbeStyle = "";

            sb.AppendLine("<div class=\"_partition\" partitionID=\"" + partitionID + "\">");


            // For every placement except bottom the table is written before the description,
            // unless PluginName has one particular value. Left and right placements float the
            // table and add margins to the description.
            if (!tableLocation.Equals("bottom") && !"HTSGPlugin".Equals(projectFlag))
            {
                string partitionLineShowStyle = "";
                if (tableLocation.Equals("left"))
                {
                    partitionLineShowStyle = "float:" + tableLocation;
                    partitionTalbeStyle = "margin-top:10px;margin-bottom:10px;padding-top:5px;padding-bottom:5px;";
                }
                else if (tableLocation.Equals("right"))
                {
                    partitionLineShowStyle = "float:" + tableLocation;
                    partitionTalbeStyle = "margin-top:25px;margin-bottom:18px;padding-top:25px;padding-bottom:18px;";
                }

                // A hidden table is still written, with display:none, and the description margins
                // are dropped.
                if (!showTable)
                {
                    partitionLineShowStyle += "display:none;";
                    partitionTalbeStyle = "";
                }
                sb.AppendLine("<div class=\"_partitionScoreTable\" style=\"" + partitionLineShowStyle + "\" >" + GetProblemTable(partitionTableSetting) + "</div>");
            }
            //处理样式部分
            JsonObject partitionStyleSetting = (JsonObject)(((JsonObject)printFormatJson.getAttribute("partitionRegionSetting")).getAttribute("styleSetting"));

            string partitionFontSize = partitionStyleSetting.getAttribute("fontSize").ToString();
            string partitionFontFamily = partitionStyleSetting.getAttribute("fontFamily").ToString();
            string partitionFontWeight = partitionStyleSetting.getAttribute("fontWeight").ToString();

            partitionTalbeStyle += "font-size:" + partitionFontSize + "px;" +
                            "font-family:" + partitionFontFamily + ";";
            if (partitionFontWeight == "bold")
            {
                partitionTalbeStyle += "font-weight:600;";
            }

            //处理显示部分
            JsonObject partitionShowSetting = ((printFormatJson.getAttribute("partitionRegionSetting") as JsonObject).getAttribute("showSetting")) as JsonObject;


            // Expects a row for this partition in the table from StatPartitionInfo; Select()[0]
            // throws if there is none.
            DataRow partition_Info = table_PartitionInfo.Select("PartitionID=" + partitionID)[0];
            string partitionDesc = "";
            if (Convert.ToBoolean(partitionShowSetting.getAttribute("isShowType")))
            {
                partitionDesc += "<span>" + partition_Info["PartitionName"].ToString() + "</span>";
            }

            // The score text prefers a positive per-blank mark, then a positive per-problem mark.
            // StatPartitionInfo stores -1 when marks differ, so neither shows in that case. The
            // total is added when positive. For example 10 problems at 2 marks give a count of 10,
            // 2 per problem and a total of 20.
            if (Convert.ToBoolean(partitionShowSetting.getAttribute("isShowScore")))
            {
                string scoreDesc = string.Empty;
                if (!string.IsNullOrEmpty(DBUtil.DB2Value(partition_Info["BlankMark"], "").ToString()))
                {
                    decimal dBlankMark = Convert.ToDecimal(partition_Info["BlankMark"]);
                    scoreDesc = dBlankMark > 0 ? "每空" + dBlankMark + "分，" : "";
                }

                partitionDesc += "<span>（<span>";
                //“共n小题”
                if (!"HJJPlugin".Equals(projectFlag))
                {
                    partitionDesc += "共" + partition_Info["ProblemCount"].ToString() + "小题，";
                }

                if (!string.IsNullOrEmpty(scoreDesc))
                {
                    partitionDesc += scoreDesc;
                }
                else if (Convert.ToInt32(DBUtil.DB2Value(partition_Info["ProblemMark"], 0)) > 0)
                {
                    partitionDesc += "每题" + Convert.ToDecimal(partition_Info["ProblemMark"]) + "分，";
                }

                if (Convert.ToInt32(DBUtil.DB2Value(partition_Info["TotalMark"], 0)) > 0)
                {
                    partitionDesc += "共" + Convert.ToInt32(partition_Info["TotalMark"]) + "分）</span>";
                }
            }

            //是否显示考查内容
            if (Convert.ToBoolean(partitionShowSetting.getAttribute("isShowHelp")))
            {
                // Help text is wrapped in parentheses and ends with a full stop added only if it
                // does not already end with a Chinese or ASCII full stop.
                string Help = partition_Info["Help"].ToString();
                if (!string.IsNullOrEmpty(Help))
                {
                    var lastString = Help.Substring(Help.Length - 1);
                    Help = "(" + Help + (("。".Equals(lastString) || ".".Equals(lastString)) ? "" : "。") + ")";
                }
                partitionDesc += "<span class='partition_help'>" + Help + "</span>";
            }
            
            partitionDesc += "</span>";
            sb.AppendLine("<div class=\"_desc\" style=\"" + "line-height:150%;" + partitionTalbeStyle + "\">");

            //如果是HTSG项目，添加特定的区域申明
            if ("HTSGPlugin".Equals(projectFlag))
            {
                string appUrl = HttpContext.Current.Request.ApplicationPath;
                // An application path of "/" becomes empty so the image URL does not start with a
                // double slash.
                if (appUrl.Equals("/"))
                {
                    appUrl = "";
                }
                sb.AppendLine("<img src=\"" + appUrl + "/Template/partition_table.png\">");
            }

            // The partition number comes from the 1-based Index column through
            // Num2Cn.ConvertToZhCN, not from partition_no.
            sb.AppendLine("<span class=\"_partitionNo\">" + Num2Cn.ConvertToZhCN(partition_Info["Index"].ToString()) + "</span><span>、</span>" + partitionDesc + " </div>");
            if (tableLocation.Equals("bottom"))
            {
                sb.AppendLine("<div class=\"_partitionScoreTable\" >" + GetProblemTable(partitionTableSetting) + "</div>");
            }
            return sb.ToString();
        }




        /// <summary>
        /// 清除首部和尾部的空格，以及&nbsp;
        /// </summary>
        /// <param name="pContent"></param>
        /// <returns></returns>
        private static string ClearBlankAndNbsp(string pContent)
        {
            // Trims whitespace, then removes runs of &nbsp; at the very start and end. It then
            // replaces &nbsp; next to an ASCII letter with a normal space, and finally strips
            // leading <p> and trailing </p> tags. For example "&nbsp;A&nbsp;B" becomes "A B". A
            // null input throws on Trim.
            Regex reg_StartBlank = new Regex(@"(?is)^(&nbsp;)+|(&nbsp;)+$", RegexOptions.IgnoreCase);

            pContent = reg_StartBlank.Replace(pContent.Trim(), "");


            Regex reg_CenterBlank = new Regex(@"(?is)[a-zA-Z](?<regname>&nbsp;+)|(?<regname>&nbsp;+)[a-zA-Z]", RegexOptions.IgnoreCase);
            MatchCollection colleciton_match = reg_CenterBlank.Matches(pContent);
            foreach (Match match in colleciton_match)
            {
                // string.Replace swaps every occurrence of the matched text in the whole content,
                // not only the occurrence at the match position.
                pContent = pContent.Replace(match.Groups["regname"].Value, " ");
            }

            Regex reg_P = new Regex(@"(?is)^(<p>)+|(</p>)+$", RegexOptions.IgnoreCase);

            pContent = reg_P.Replace(pContent, "");
            return pContent;
        }

        /// <summary>
        /// Estimates display width in half-width units: each character below 127 counts 1 and any
        /// other character counts 2. Media tags with a numeric width attribute add ceil(total width
        /// * 2 / font_size). For example "ab" plus one CJK character and a 30-pixel image at font
        /// 15 gives 1 + 1 + 2 + 4 = 8.
        /// </summary>
        public static int GetWordDLength(string text, double font_size)
        {

            //获取图片像素总和
            Regex regImg = new Regex(@"<(img|embed|video|audio|bgsound|object)\b[^<>]*?\bwidth[\s\t\r\n]*=[\s\t\r\n]*[""']?[\s\t\r\n]*(?<iwidth>[^\s\t\r\n""'<>]*)[^<>]*?/?[\s\t\r\n]*>");

            MatchCollection matchs = regImg.Matches(text);

            int total_OriginVolume = 0;
            foreach (Match match in matchs)
            {
                string width = match.Groups["iwidth"].Value.ToString();
                int imgWidth;
                // Widths that are not plain integers, such as "50%" or "30px", are ignored.
                if (int.TryParse(width, out imgWidth))
                {
                    total_OriginVolume += imgWidth;

                }
            }


            //剔除公式占字及图片占字
            string htmlOutline = PROBLEMLoader.ProblemHtmlOutLine(text);
            // Markup is reduced to text, and the image and formula placeholders that remain are
            // dropped so they are not counted twice.
            htmlOutline = PROBLEMLoader.NoHTML(htmlOutline);
            htmlOutline = htmlOutline.Replace("<图片>", "");
            htmlOutline = htmlOutline.Replace("<公式>", "");
            double word_DLength = 0; //字符长度
            for (int i = 0; i < htmlOutline.Length; i++)
            {
                if (Convert.ToInt32(htmlOutline[i]) < 127)
                {
                    word_DLength = word_DLength + 1;
                }
                else
                {
                    word_DLength = word_DLength + 2;
                }
            }
            word_DLength = word_DLength + Math.Ceiling(Convert.ToDouble(total_OriginVolume) * 2 / font_size);
            return Convert.ToInt32(word_DLength);
        }


        /// <summary>
        /// 获取分数统计表格
        /// </summary>
        /// <param name="jsonPartTableSetting"></param>
        /// <returns></returns>
        private static string GetProblemTable(JsonObject jsonPartTableSetting)
        {
            // Builds the small per-partition score table. With column headers it writes one header
            // row and one empty row, one cell per header. Otherwise it writes one row per row
            // header, each with an empty cell. Headers are comma-separated, and an empty row
            // header list falls back to a single score label.
            string rowHeaders = "";
            string colHeaders = "";
            string alignType = "";
            if (jsonPartTableSetting.ContainsKey("docker"))
            {
                alignType = jsonPartTableSetting.getAttribute("docker").ToString();
            }

            if (jsonPartTableSetting.ContainsKey("rowHeaders"))
            {
                rowHeaders = jsonPartTableSetting.getAttribute("rowHeaders").ToString();
            }

            if (jsonPartTableSetting.ContainsKey("colHeaders"))
            {
                colHeaders = jsonPartTableSetting.getAttribute("colHeaders").ToString();
            }

            string fontFamily = jsonPartTableSetting.getAttribute("fontFamily").ToString();
            string fontSize = jsonPartTableSetting.getAttribute("fontSize").ToString();

            if (string.IsNullOrEmpty(rowHeaders))
            {
                rowHeaders = "得　分";
            }

            string[] arr_rowHeaders = rowHeaders.Split(new char[] { ',' });
            string[] arr_colHeaders = colHeaders.Split(new char[] { ',' });


            StringBuilder sb = new StringBuilder();

            sb.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-right:1px solid #000000;border-bottom:1px solid #000000;font-family:" + fontFamily + ";font-size:" + fontSize + "\">");
            if (!string.IsNullOrEmpty(colHeaders))
            {
                //需要显示表头
                sb.Append("<tr>");
                foreach (string colHeader in arr_colHeaders)
                {
                    sb.Append("<td style=\"border-left:1px solid #000000;border-top:1px solid #000000; text-align :center\" width=60 height=30>" + colHeader + "</td>");
                }

                sb.Append("</tr>");

                sb.Append("<tr>");
                foreach (string rowHeader in arr_colHeaders)
                {
                    sb.Append("<td style =\"border-left:1px solid #000000;border-top:1px solid #000000\" height=30 >&nbsp;</td>");
                }
                sb.Append("</tr>");
            }
            else
            {
                foreach (string rowHeader in arr_rowHeaders)
                {
                    sb.Append("<tr><td style=\"border-left:1px solid #000000;border-top:1px solid #000000; text-align :center\" width=60 height=30>" + rowHeader + "</td>");
                    sb.Append("<td style=\"border-left:1px solid #000000;border-top:1px solid #000000\" width=60 >&nbsp;</td></tr>");
                }
            }
            sb.Append("</table>");

            return sb.ToString();

        }

        /// <summary>
        /// 获取整个试卷的题头表格
        /// </summary>
        /// <returns></returns>
        private static string GetTitleRegionSetting(string pPaperName, JsonObject printFormatJson)
        {
            // Defaults the allotted time to "90" and passes no extension properties.
            return GetTitleRegionSetting(pPaperName, printFormatJson, "90", "");
        }

        /// <summary>
        /// Builds the title region: login line, main title and subtitle, each styled through
        /// GetStyleString. The main and subtitle are hidden with display:none rather than left out.
        /// Placeholders for paper name, time and, for two PluginName values, fields from the
        /// paper's ExtProperties JSON are replaced before output.
        /// </summary>
        private static string GetTitleRegionSetting(string pPaperName, JsonObject printFormatJson, string timeAllocated, string extProperties)
        {
            StringBuilder sb = new StringBuilder();
            //解析标题区域节点数据
            JsonObject titleRegionSetting = printFormatJson.getAttribute("titleRegionSetting") as JsonObject;
            JsonObject loginSetting = titleRegionSetting.getAttribute("loginSetting") as JsonObject;

            //主标题数据
            JsonObject mainTitleSetting = (JsonObject)titleRegionSetting.getAttribute("mainTitleSetting");
            JsonObject subTitleSetting = (JsonObject)titleRegionSetting.getAttribute("subTitleSetting");

            string titleMain = mainTitleSetting.getAttribute("strHtml").ToString();
            string titleSub = subTitleSetting.getAttribute("strHtml").ToString();

            bool mainTitleIsShow = Convert.ToBoolean(mainTitleSetting.getAttribute("isShow"));
            bool subTitleIsShow = Convert.ToBoolean(subTitleSetting.getAttribute("isShow"));

            string titleLogin = loginSetting.getAttribute("strHtml").ToString();
            string loginStyle = GetStyleString(loginSetting);
            loginStyle = "text-align:center;" + loginStyle;


            sb.Append("<div id=\"_loginRegion\" style=\"" + loginStyle + "\">" + titleLogin + "</div>");

            string mainTitleStyle = GetStyleString(mainTitleSetting);
            mainTitleStyle = "text-align:center;" + mainTitleStyle;
            if (!mainTitleIsShow)
            {
                mainTitleStyle += "display:none;";
            }

            titleMain = titleMain.Replace("$试卷名称$", pPaperName);

            string projectFlag = ConfigManager.GetConfig("PluginName");
            if ("BELSATOPlugin".Equals(projectFlag))
            {
                if (!string.IsNullOrEmpty(extProperties))
                {
                    JsonObject extPropertiesJson = new JsonObject(extProperties);
                    // Here every one of the four fields is read from ExtProperties without a
                    // ContainsKey check.
                    titleSub = titleSub.Replace("$试卷类型$", extPropertiesJson.getAttribute("category").ToString())
                                    .Replace("$科目代码$", extPropertiesJson.getAttribute("coursecode").ToString())
                                    .Replace("$考试对象$", extPropertiesJson.getAttribute("target").ToString())
                                    .Replace("$适用年级$", extPropertiesJson.getAttribute("grade").ToString());
                }
            }
            else if ("BBPlugin".Equals(projectFlag))
            {
                if (!string.IsNullOrEmpty(extProperties))
                {
                    JsonObject extPropertiesJson = new JsonObject(extProperties);
                    if (extPropertiesJson.ContainsKey("coursename"))
                    {
                        string coursename = extPropertiesJson.getAttribute("coursename").ToString();
                        titleMain = titleMain.Replace("$课程名称$", coursename);
                    }
                }
            }

            // The total-duration placeholder is replaced only when preceded by a space, and that
            // space is consumed; the total-time placeholder is replaced wherever it appears.
            titleSub = titleSub.Replace(" $考试总时长$", timeAllocated);
            titleSub = titleSub.Replace("$考试总时间$", timeAllocated);

            sb.Append("<div id=\"_mainTitle\" style=\"" + mainTitleStyle + "\">" + titleMain + "</div>");

            string subTitleStyle = GetStyleString(((JsonObject)titleRegionSetting.getAttribute("subTitleSetting")));

            subTitleStyle = "text-align:center;margin-bottom:10px;" + subTitleStyle;
            if (!subTitleIsShow)
            {
                subTitleStyle += "display:none;";
            }

            sb.Append("<div id=\"_subTitle\" style=\"" + subTitleStyle + "\">" + titleSub + "</div>");
            return sb.ToString();

        }

        /// <summary>
        /// 获取标题区域样式
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static string GetStyleString(JsonObject setting)
        {
            // Builds inline CSS from the keys present: fontFamily with !important, fontWeight, and
            // fontSize in px with !important. Any fontWeight value gives 600. An object with none
            // of the keys gives an empty string.
            string styleString = "";
            if (((JsonObject)setting).ContainsKey("fontFamily"))
            {
                styleString += "font-family:" + ((JsonObject)setting).getAttribute("fontFamily").ToString() + "!important;";
            }
            if (((JsonObject)setting).ContainsKey("fontWeight"))
            {
                string fontWeight = "600";
                if (((JsonObject)setting).getAttribute("fontWeight").ToString() == "bold")
                {
                    fontWeight = "600";
                }

                styleString += "font-weight:" + fontWeight + ";";
            }
            if (((JsonObject)setting).ContainsKey("fontSize"))
            {
                styleString += "font-size:" + ((JsonObject)setting).getAttribute("fontSize").ToString() + "px!important;";
            }

            return styleString;
        }

        /// <summary>
        /// 创建参考答案（分数统计表格）
        /// </summary>
        /// <param name="pPaper"></param>
        /// <returns></returns>
        private static string CreateTable(DataTable table_Partition, JsonObject paperFormatJson)
        {
            // Builds the summary score table. Rows come from rowHeaders (default: question number,
            // full marks, score) and columns are one per partition plus extra column headers. When
            // there are no column headers and no row_left, a single total column is added.
            JsonObject totalTableSetting = (JsonObject)(((JsonObject)paperFormatJson.getAttribute("titleRegionSetting")).getAttribute("totalTableSetting"));

            string rowHeaders = string.Empty;
            string colHeaders = string.Empty;
            bool isShow = Convert.ToBoolean(totalTableSetting.getAttribute("isShow"));
            if (totalTableSetting.ContainsKey("rowHeaders"))
            {
                rowHeaders = totalTableSetting.getAttribute("rowHeaders").ToString();
            }

            if (totalTableSetting.ContainsKey("columnHeaders"))
            {
                colHeaders = totalTableSetting.getAttribute("columnHeaders").ToString();
            }

            string row_left = string.Empty;
            if (totalTableSetting.ContainsKey("row_left"))
            {
                row_left = totalTableSetting.getAttribute("row_left").ToString();
            }


            List<string> list_rowHeaders = new List<string>();
            if (!string.IsNullOrEmpty(rowHeaders))
            {
                foreach (string row in rowHeaders.Split(new char[] { ',' }))
                {
                    list_rowHeaders.Add(row);
                }
            }
            else
            {
                list_rowHeaders.Add("题号");
                list_rowHeaders.Add("满分");
                list_rowHeaders.Add("得分");
            }


            List<string> list_ColumnHeaders = new List<string>();
            if (!string.IsNullOrEmpty(colHeaders))
            {
                //需要显示表头
                foreach (string s in colHeaders.Split(new char[] { ',' }))
                {
                    list_ColumnHeaders.Add(s);
                }
            }
            else if (string.IsNullOrEmpty(row_left))
            {
                list_ColumnHeaders.Add("总分");
            }

            string tableHeaderStyle = " style=\"border:solid windowtext 0.5pt;" + "mso-border-alt:solid windowtext 0.5pt;padding:0cm 5.4pt 0cm 5.4pt;height:17.0pt\"";

            StringBuilder strTable = new StringBuilder();

            string fontfamily = "宋体";
            if (totalTableSetting.ContainsKey("fontFamily"))
            {
                fontfamily = totalTableSetting.getAttribute("fontFamily").ToString();
            }

            string fontSize = "14";
            if (totalTableSetting.ContainsKey("fontSize"))
            {
                fontSize = totalTableSetting.getAttribute("fontSize").ToString();
            }
            //是否显示分数统计表格
            string tableDisplay = "";
            if (!isShow)
            {
                tableDisplay = "display:none;";
            }
            strTable.AppendLine("<div id=\"_totalScoreTable\" style=\"" + tableDisplay + "\">");

            strTable.AppendLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:collapse;border:none;mso-border-alt:" + "solid windowtext 0.5pt;mso-yfti-tbllook:480;mso-padding-alt:0cm 5.4pt 0cm 5.4pt;" +
                    "mso-border-insideh:0.5pt solid windowtext;mso-border-insidev:0.5pt solid windowtext;font-family:" + fontfamily + ";font-size:" + fontSize + "\" align =\"center\">");

            int index = 0;
            // isSp adds a left label cell and a blank cell to each row when row_left has as many
            // comma items as there are row headers. An empty row_left still splits into one item,
            // so a single row header also triggers it.
            string[] arr_left = row_left.Split(new char[] { ',' });
            //考虑分栏统计分数表格
            var isSp = arr_left.Length == list_rowHeaders.Count;

            foreach (string rowHeader in list_rowHeaders)
            {
                string rowspan = string.Empty;
                if (index == 1)
                {
                    // rowspan covers all rows after the first; for example three row headers give
                    // rowspan=2.
                    rowspan = "rowspan=" + (list_rowHeaders.Count - 1);
                }

                // Ordinary and full-width spaces are removed before matching, so a label written
                // with spaces inside still selects the right row type.
                string rowLabel = rowHeader.Trim().Replace(" ", "").Replace("　", "");

                if (rowLabel.Equals("题号"))
                {
                    strTable.AppendLine("<tr>");
                    if (isSp)
                    {
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">" + arr_left[index] + "</td>");
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;</td>");
                    }
                    strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">" + rowHeader + "</td>");
                    foreach (DataRow r in table_Partition.Rows)
                    {
                        // The question-number row shows each partition's Index through
                        // Num2Cn.ConvertToZhCN.
                        strTable.AppendLine("<td width=\"50px\" align=\"center\"" + tableHeaderStyle + ">" + Num2Cn.ConvertToZhCN(r["Index"].ToString()) + "</td>");
                    }
                    for (int i_use = 0; i_use < list_ColumnHeaders.Count; i_use++)
                    {
                        strTable.AppendLine("<td  width=\"50px\" align=\"center\"" + tableHeaderStyle + " >" + list_ColumnHeaders[i_use] + "</td>");
                    }
                    strTable.AppendLine("</tr>");
                }
                else if (rowLabel.Equals("满分") || rowLabel.Equals("题分"))
                {
                    strTable.AppendLine("<tr>");
                    if (isSp)
                    {
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">" + arr_left[index] + "</td>");
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;</td>");
                    }
                    strTable.AppendLine("<td  width=\"50px\" align=\"center\"" + tableHeaderStyle + ">" + rowHeader + "</td>");
                    // The full-marks row lists each partition's TotalMark and puts their sum under
                    // a column headed with the total label; other extra columns are empty.
                    decimal sumMark = 0;
                    foreach (DataRow r in table_Partition.Rows)
                    {
                        
                        strTable.Append("<td align=\"center\"" + tableHeaderStyle + ">" + Convert.ToDecimal(DBUtil.DB2Value(r["TotalMark"], 0)).ToString() + "</td>");
                        sumMark += Convert.ToDecimal(DBUtil.DB2Value(r["TotalMark"], 0));
                    }
                    for (int i_use = 0; i_use < list_ColumnHeaders.Count; i_use++)
                    {
                        if (list_ColumnHeaders[i_use] == "总分")
                        {
                            strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + " >" + sumMark + "</td>");
                        }
                        else
                        {
                            strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + " " + (list_ColumnHeaders[i_use].Contains("复核人") ? rowspan : "") + " >&nbsp;</td>");
                        }
                    }
                    strTable.AppendLine("</tr>");
                }
                else
                {
                    strTable.AppendLine("<tr>");
                    if (isSp)
                    {
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">" + arr_left[index] + "</td>");
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;</td>");
                    }
                    strTable.AppendLine("<td  width=\"50px\" align=\"center\"" + tableHeaderStyle + ">" + rowHeader + "</td>");
                    foreach (DataRow r in table_Partition.Rows)
                    {
                        strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">&nbsp;</td>");
                    }

                    for (int i_use = 0; i_use < list_ColumnHeaders.Count; i_use++)
                    {
                        // In the second row, cells under headers containing the person character
                        // get the rowspan. Later rows leave those cells out so the spanning cell
                        // fills them.
                        if (index == 1)
                        {

                            strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + " " + (list_ColumnHeaders[i_use].Contains("人") ? rowspan : "") + " >&nbsp;</td>");


                        }
                        else
                        {
                            if (!(list_ColumnHeaders[i_use].Contains("人") && index > 1))
                            {
                                strTable.AppendLine("<td align=\"center\"" + tableHeaderStyle + ">&nbsp;</td>");
                            }
                        }
                    }

                    strTable.AppendLine("</tr>");
                }

                index++;
            }
            strTable.Append(" </table> </div>");
            return strTable.ToString();
        }

        /// <summary>
        /// 对分区的信息进行统计，返回DataTable格式的数据
        /// </summary>
        /// <param name="problems"></param>
        /// <returns></returns>
        private static DataTable StatPartitionInfo(Dictionary<int, ProblemCache> problems)
        {
            // Builds one row per partition from the dictionary's enumeration order. A new row
            // starts each time the PartitionID changes between consecutive non-group problems,
            // with a 1-based Index. The counts and marks are written into the previous row at each
            // change and into the last row after the loop.
            DataTable table = new DataTable();
            table.Columns.Add("PartitionID", typeof(int));
            table.Columns.Add("Index", typeof(int));
            table.Columns.Add("PartitionName");
            table.Columns.Add("ProblemCount", typeof(int));
            table.Columns.Add("TotalMark", typeof(decimal));
            table.Columns.Add("ProblemMark", typeof(decimal));

            table.Columns.Add("BlankMark", typeof(decimal));


            table.Columns.Add("Help");
            table.Columns.Add("CustomHelp");

            int pre_partitionid = 0;
            int count_problem = 0;
            decimal sum_mark = 0;
            decimal problem_mark = 0;
            decimal blank_mark = 0;

            int count_partition = 0;

            foreach (KeyValuePair<int, ProblemCache> kv in problems)
            {
                ProblemCache problem = kv.Value;

                if (problem.IsGroup)
                {
                    continue;
                }

                // A row is finalized only when its partition is left, so the running totals always
                // belong to pre_partitionid.
                if (problem.PartitionID != pre_partitionid)
                {
                    if (pre_partitionid > 0)
                    {
                        DataRow partitionRow = table.Select("PartitionID=" + pre_partitionid)[0];
                        partitionRow["ProblemCount"] = count_problem;
                        partitionRow["TotalMark"] = sum_mark;
                        partitionRow["ProblemMark"] = problem_mark;
                        partitionRow["BlankMark"] = blank_mark;
                    }

                    count_partition++;

                    DataRow r = table.NewRow();
                    r["PartitionID"] = problem.PartitionID;
                    r["Index"] = count_partition;
                    r["PartitionName"] = problem.PartitionName;
                    r["Help"] = problem.PartitionExt.Help;
                    r["CustomHelp"] = problem.PartitionExt.CustomHelp;

                    table.Rows.Add(r);

                    count_problem = 0;
                    sum_mark = 0;
                    problem_mark = 0;
                    blank_mark = 0;
                }

                count_problem++;
                sum_mark = sum_mark + problem.Mark;

                pre_partitionid = problem.PartitionID;

                // ProblemMark holds the common per-problem mark, or -1 once any mark differs, and
                // stays -1 after that. For example marks 2, 2, 3 give 2, 2, then -1.
                if (problem_mark == 0)
                {
                    problem_mark = problem.Mark;
                }
                else if (problem_mark > 0 && problem_mark != problem.Mark)
                {
                    problem_mark = -1;
                }



                if (problem.Type == (int)PROBLEM.TYPE.BlankQuestion)
                {
                    decimal blankMark = 0;
                    if (problem.Keys.Count > 0)
                    {
                        // The per-blank mark is the problem mark divided by its key count, for
                        // example 4 marks over 2 keys gives 2. A blank problem with no keys counts
                        // as 1. Values within 0.01 of each other are treated as equal.
                        blankMark = Convert.ToDecimal(problem.Mark) / problem.Keys.Count;
                    }
                    else
                    {
                        blankMark = 1;
                    }

                    if (blank_mark == 0)
                    {
                        blank_mark = blankMark;
                    }
                    else
                    {
                        if (Math.Abs(blank_mark - blankMark) > 0.01M)
                        {
                            blank_mark = -1;
                        }
                    }
                }
            }

            // If the dictionary has no non-group problem, pre_partitionid is still 0 and Select
            // finds no row, so [0] throws.
            DataRow partitionRow_end = table.Select("PartitionID=" + pre_partitionid)[0];
            partitionRow_end["ProblemCount"] = count_problem;
            partitionRow_end["TotalMark"] = sum_mark;
            partitionRow_end["ProblemMark"] = problem_mark;
            partitionRow_end["BlankMark"] = blank_mark;
            return table;
        }

        /// <summary>
        /// 获得问题选项图片HTML
        /// </summary>
        /// <returns></returns>
        private static string GetOptionImage(int i, double fontsize, bool isEncrypt, string appPath)
        {
            // Returns the display for option index i: the plain letter (0 gives A), or when
            // encrypting and i < 10, an img of that letter's SVG. The SVG is copied into
            // temp/images/problems under a time-based name.
            string format = ".svg";

            string optionHtml = "";
            if (fontsize == 0)
            {
                fontsize = 10;
            }

            // The image height is about three quarters of the font size minus 1; for example 16
            // gives 11 px, and a font size of 0 is treated as 10.
            double realSize = Math.Round(fontsize * 0.75, 1) - 1;

            if (isEncrypt)
            {
                //选项字母以图片显示，图片文件名随日期和钟点变化

                if (i < 10)
                {
                    Random rand1 = new Random(DateTime.Now.DayOfYear + i);
                    Random rand2 = new Random(i * 20 + DateTime.Now.Hour);

                    int r1 = rand1.Next(256);
                    int r2 = rand2.Next(256);

                    // The name is the two-digit year, then dayOfYear * 24 + hour in four hex
                    // digits (day 100, hour 5 gives 2405, that is "0965"), then two bytes from
                    // generators seeded by day + i and i * 20 + hour. A letter's file name is
                    // therefore the same within an hour and changes from hour to hour.
                    int h1 = (DateTime.Now.DayOfYear * 24 + DateTime.Now.Hour);//前两段是日期

                    string fileName = DateTime.Now.ToString("yy") + h1.ToString("X4")
                        + Util.Convert2Hexstring(new byte[] { (byte)r1, (byte)r2 })
                        + format;

                    try
                    {
                        string webRootPath = HttpContext.Current.Server.MapPath("~/");
                        string problemPath = webRootPath + "\\temp\\images\\problems";
                        string imgPath = Path.Combine(problemPath, fileName);
                        if (!Directory.Exists(problemPath))
                        {
                            Directory.CreateDirectory(problemPath);
                        }
                        // Existing files are reused, so repeated previews within the same hour
                        // copy each letter only once.
                        if (!File.Exists(imgPath))
                        {
                            File.Copy(Path.Combine(webRootPath, "Images\\letters\\" + Convert.ToChar(65 + i) + ".svg"), imgPath);
                        }

                    }
                    catch (Exception e)
                    {
                        // A failed copy is only logged; the img tag is still returned and points
                        // at the expected path.
                        Logger.Log(Logger.LEVEL.ERROR, "PaperPreviewManager.GetOptionImage", e.Message + e.StackTrace);
                    }
                    optionHtml = "<img style='height:" + realSize + "px;' src='" + appPath + "/temp/images/problems/" + fileName + "'>";
                }
                else
                {
                    optionHtml = Convert.ToChar(65 + i).ToString();
                }
            }
            else
            {
                optionHtml = Convert.ToChar(65 + i).ToString();
            }
            return optionHtml;
        }

        private bool GetConfig(string key)
        {
            // True only when the key exists and its value converts to true.
            return CONFIG.ContainsKey(key) && Convert.ToBoolean(CONFIG[key]);
        }

        private string GetConfigString(string key)
        {
            // Missing keys read as the empty string, which callers treat as "not set".
            if (CONFIG.ContainsKey(key))
            {
                return Convert.ToString(CONFIG[key]);
            }

            return "";
        }
        /// <summary>
        /// 获取需要加密的一位字符
        /// </summary>
        /// <param name="c">空格</param>
        /// <param name="fontsize"></param>
        /// <param name="isEncrypt"></param>
        /// <param name="appPath"></param>
        /// <returns></returns>
        private string GetWordImage(char c, double fontsize, bool isEncrypt, string appPath)
        {
            // Returns one character, replacing a space with a blank PNG sized like GetOptionImage
            // when encrypting; any other character is returned unchanged.
            string charHtml = "";
            if (fontsize == 0)
            {
                fontsize = 10;
            }

            double realSize = Math.Round(fontsize * 0.75, 1) - 1;
            if (isEncrypt)
            {
                if (Convert.ToInt32(c) == 32)
                {
                    //空格使用空白的png图片
                    charHtml = "<img style='height:" + realSize + "px;' src='" + appPath + "/images/characters/blank.png'>";
                }
                else
                {
                    charHtml = c.ToString();
                }
            }
            else
            {
                charHtml = c.ToString();
            }
            return charHtml;
        }

        /// <summary>
        /// Formats the first key of a problem by type: true/false "0"/"1" to icons, and option
        /// indices to letter images through PROBLEMLoader.GetOptionImage. Fill-blank keys are
        /// listed with separators, and the true/false-with-correction type gets a right/wrong
        /// label.
        /// </summary>
        public string GetImageKeys(ProblemCache problem, double fontSize)
        {
            string displayKey = problem.Keys[0];
            string appPath = GetApplicationPath();

            // 是否对选项进行加密
            bool needEncryptBlank = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
            if (needEncryptBlank)
            {
                // Same per-problem encryption rule as the preview.
                needEncryptBlank = !string.IsNullOrEmpty(problem.SID) && !"0".Equals(problem.SID);
            }
            string projectFlag = ConfigManager.GetConfig("PluginName");

            string rightIcon = "√";
            string falseIcon = "×";
            // One PluginName value shows A and B instead of the tick and cross.
            if ("BBPlugin".Equals(projectFlag))
            {
                rightIcon = "A";
                falseIcon = "B";
            }

            if (problem.Type == (int)QuestionType.TrueOrFalse)
            {
                if (displayKey.Trim() == "0")
                {
                    displayKey = falseIcon;
                }
                else if (displayKey.Trim() == "1")
                {
                    displayKey = rightIcon;
                }
                else
                {
                    displayKey = "";
                }
            }
            else if (problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection) //单选或多选题
            {
                string sumChoices = string.Empty;
                List<int> keys = new List<int>();
                // The option key is accepted either as a JSON array such as [0,2] or as a comma
                // list such as "0,2"; both give the indices 0 and 2. A non-numeric item throws.
                if (displayKey.StartsWith("["))
                {
                    foreach (var item in (JsonTextParser.ParseText(displayKey) as JsonArray).Items)
                    {
                        keys.Add(Convert.ToInt32(item));
                    }
                }
                else
                {
                    foreach (string key in displayKey.Trim().Split(new char[] { ',' }))
                    {
                        keys.Add(Convert.ToInt32(key));
                    }
                }
                for (int i_key = 0; i_key < keys.Count; i_key++)
                {
                    string strKey = PROBLEMLoader.GetOptionImage(keys[i_key], fontSize, needEncryptBlank, appPath);
                    sumChoices += strKey;
                }
                displayKey = sumChoices;
            }
            else if (problem.Type == (int)QuestionType.FillBlank)
            {
                foreach (string key in problem.Keys)
                {
                    displayKey += key + ";&ensp;&ensp;";
                }
            }
            else if (problem.Type == 7) //判断改错题
            {
                string newKey = string.Empty;
                // For "flag,correction" keys the leading flag is replaced by the right or wrong
                // label, so "1,xyz" shows the right label followed by ",xyz". A bare integer
                // becomes just the label, and any other text is shown as is.
                if (displayKey.Contains(","))
                {
                    string rightOrFalseStr = string.Empty;
                    if (displayKey.Trim().Split(new char[] { ',' })[0].Trim() == "0")
                    {
                        rightOrFalseStr = "错";
                    }
                    else
                    {
                        rightOrFalseStr = "对";
                    }

                    newKey = displayKey.Replace(displayKey.Trim().Split(new char[] { ',' })[0], rightOrFalseStr);
                }
                else if (isInt(displayKey))
                {
                    if (displayKey.Trim() == "0")
                    {
                        newKey = "错";
                    }
                    else
                    {
                        newKey = "对";
                    }
                }
                else
                {
                    newKey = displayKey;
                }
                displayKey = newKey;
            }


            return displayKey;
        }

        public static string GetDisplayAnswer(string key, int type)
        {
            return GetDisplayAnswer(new string[] { key }, type);
        }

        /// <summary>
        /// Text-only version of the key conversion: option indices become letters (for example
        /// "0,2" gives "AC", empty fields skipped, a non-numeric field throws). Every key is listed
        /// for fill-blank, and true/false and correction keys map as in GetImageKeys. An empty
        /// array starts from the empty string.
        /// </summary>
        public static string GetDisplayAnswer(string[] keys, int type)
        {
            string displayKey = string.Empty;

            if (keys.Length > 0)
            {
                displayKey = keys[0];
            }


            if (type == (int)QuestionType.TrueOrFalse)//判断题
            {
                string projectFlag = ConfigManager.GetConfig("PluginName");

                string rightIcon = "√";
                string falseIcon = "×";
                if ("BBPlugin".Equals(projectFlag))
                {
                    rightIcon = "A";
                    falseIcon = "B";
                }

                if (displayKey.Trim() == "0")
                {
                    displayKey = falseIcon;
                }
                else if (displayKey.Trim() == "1")
                {
                    displayKey = rightIcon;
                }
                else
                {
                    displayKey = "";
                }
            }
            else if (type == (int)QuestionType.MultipleChoice || type == (int)QuestionType.MultipleCorrection) //单选或多选题
            {
                string sumChoices = string.Empty;
                string[] singleKey = displayKey.Trim().Split(new char[] { ',' });
                for (int i_key = 0; i_key < singleKey.Length; i_key++)
                {
                    if (!string.IsNullOrEmpty(singleKey[i_key]))
                    {
                        sumChoices += System.Convert.ToString(System.Convert.ToChar(65 + int.Parse(singleKey[i_key])));
                    }
                }
                displayKey = sumChoices;
            }
            else if (type == (int)QuestionType.FillBlank)
            {
                displayKey = "";
                foreach (string key in keys)
                {
                    displayKey += key + ";&ensp;&ensp;";
                }
            }
            else if (type == 7) //判断改错
            {
                string newKey = string.Empty;
                if (displayKey.Contains(","))
                {
                    string rightOrFalseStr = string.Empty;
                    if (displayKey.Trim().Split(new char[] { ',' })[0].Trim() == "0")
                    {
                        rightOrFalseStr = "错";
                    }
                    else
                    {
                        rightOrFalseStr = "对";
                    }

                    newKey = displayKey.Replace(displayKey.Trim().Split(new char[] { ',' })[0], rightOrFalseStr);
                }
                else if (isInt(displayKey))
                {
                    if (displayKey.Trim() == "0")
                    {
                        newKey = "错";
                    }
                    else
                    {
                        newKey = "对";
                    }
                }
                else
                {
                    newKey = displayKey;
                }
                displayKey = newKey;
            }

            return displayKey;
        }

        public static string StrReplaceTable(string key)
        {
            // Flattens table markup in keys longer than 5 characters: table and row tags are
            // dropped, each row end becomes <br> and each cell end becomes "|". For example
            // <table><tr><td>a</td><td>b</td></tr></table> becomes "a|b|<br>".
            if (key.Length > 5)
            {
                key = Regex.Replace(key, "(?is)<table[^>]*>", "");
                key = Regex.Replace(key, "(?is)<tbody[^>]*>", "");
                key = Regex.Replace(key, "(?is)</tbody[^>]*>", "");
                key = Regex.Replace(key, "(?is)</table>", "");
                key = Regex.Replace(key, "(?is)<tr[^>]*>", "");
                key = Regex.Replace(key, "(?is)</tr>", "<br>");
                key = Regex.Replace(key, "(?is)<td[^>]*>", "");
                key = Regex.Replace(key, "(?is)</td>", "|");
            }
            return key;
        }

        /// <summary>
        /// 得到Application路径
        /// </summary>
        /// <returns></returns>
        private string GetApplicationPath()
        {
            // Refreshes the cached path from the current request when there is one; otherwise the
            // last known value is used, which starts empty. Trailing slashes are removed, so "/"
            // gives "" and "/app/" gives "/app", ready for joining with "/...".
            if (HttpContext.Current != null)
            {
                ApplicationPath = HttpContext.Current.Request.ApplicationPath;
            }

            string path = ApplicationPath;
            if (path.EndsWith("/"))
            {
                path = path.TrimEnd(new char[] { '/' });
            }

            return path;
        }

        /// <summary>
        /// Rewrites the src of every media tag so it resolves under the application path.
        /// Equation-handler URLs are rebuilt from their query part, Cache/ paths are moved under
        /// StudentCenter/Exam, and any other src is prefixed with the path. For example path "/app"
        /// and src "/img/a.png" give "/app/img/a.png".
        /// </summary>
        public string ProcessImages(string strContent)
        {
            Regex regex_img = new Regex(@"<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);
            MatchCollection colleciton_match = regex_img.Matches(strContent);
            if (colleciton_match.Count == 0)
            {
                return strContent;
            }

            if (HttpContext.Current != null)
            {
                ApplicationPath = HttpContext.Current.Request.ApplicationPath;
            }

            StringBuilder sb = new StringBuilder();
            Logger.Log(Logger.LEVEL.DEBUG, "ProcessImages.ApplicationPath", ApplicationPath);
            int i_start = 0;
            foreach (Match match in colleciton_match)
            {
                // Copies the text between the previous tag and this one unchanged, then moves past
                // this tag.
                sb.Append(strContent.Substring(i_start, match.Index - i_start));
                i_start = match.Index + match.Length;
                string tag = match.Value;

                GetHtmlNodeAttributeValue(tag, "id");

                GetHtmlNodeAttributeValue(tag, "name");

                // 在此获取 图片的属性字符串
                int iStart, iEnd;
                // iStart is where the src attribute name begins in the tag and iEnd is the
                // position of its closing quote or terminator, so the tag can be spliced around
                // the new value.
                string src = GetHtmlNodeAttributeValue(tag, "src", out iStart, out iEnd);

                string path = ApplicationPath;
                if (path.EndsWith("/"))
                {
                    path = path.TrimEnd(new char[] { '/' });
                }

                //处理公式临时图片和旧的缓存公式图片
                if (src.IndexOf("ShowEq.ashx") >= 0)
                {
                    string strSrc = src.Substring(src.IndexOf("Common/ShowEq.ashx?") + "Common/ShowEq.ashx?".Length);
                    string src_new = path + "/Common/ShowEq.ashx?" + strSrc;
                    // An equation tag is written back only when src was found past position 0;
                    // otherwise the tag is dropped from the output.
                    if (iStart > 0)
                    {
                        sb.Append(tag.Substring(0, iStart));
                        sb.Append("src='" + src_new + "'");
                        // Skipping iEnd + 1 drops the old closing quote; the new value is always
                        // written in single quotes.
                        sb.Append(tag.Substring(iEnd + 1));
                    }
                }
                else if (src.IndexOf("Cache/") >= 0)
                {
                    string src_new = path + "/StudentCenter/Exam/" + src.Substring(src.IndexOf("Cache/"));
                    sb.Append(tag.Substring(0, iStart));
                    sb.Append("src='" + src_new + "'");
                    sb.Append(tag.Substring(iEnd + 1));
                }
                else
                {
                    
                    string src_new = path + src;
                    sb.Append(tag.Substring(0, iStart));
                    sb.Append("src='" + src_new + "'");
                    sb.Append(tag.Substring(iEnd + 1));
                }
            }
            if (colleciton_match.Count > 0)
            {
                // Adds whatever follows the last matched tag.
                Match match = colleciton_match[colleciton_match.Count - 1];
                sb.Append(strContent.Substring(match.Index + match.Length));
            }

            return sb.ToString();
        }

        /// <summary>
        /// 读取XML节点中的附件
        /// </summary>
        /// <param name="doc"></param>
        public static void OutputAttachment(XmlNodeList nodes, List<string> fileList, string curPath)
        {
            // Writes attachment files described by XML. FOLD elements create a directory and
            // recurse into their children. FILE elements decode base64 content into a file,
            // replacing any existing one, and add its path to fileList. A NAME that resolves
            // outside curPath is skipped.
            foreach (XmlNode m in nodes)
            {
                // Every node is cast to XmlElement, so the list is expected to hold elements only.
                XmlElement child = (XmlElement)m;

                if (child.Name == "FOLD")
                {
                    string subpath = Path.Combine(curPath, child.GetAttribute("NAME"));
                    if (!IsInsideFolder(curPath, subpath))
                    {
                        continue;
                    }
                    if (!Directory.Exists(subpath))
                    {
                        Directory.CreateDirectory(subpath);
                    }

                    OutputAttachment(child.ChildNodes, fileList, curPath);
                }
                else if (child.Name == "FILE")
                {
                    string curfile = Path.Combine(curPath, child.GetAttribute("NAME"));
                    if (!IsInsideFolder(curPath, curfile))
                    {
                        continue;
                    }
                    if (File.Exists(curfile))
                    {
                        File.Delete(curfile);
                    }

                    // The file is created fresh and written in one block from the decoded bytes.
                    FileStream fs = File.Create(curfile);
                    byte[] content = Convert.FromBase64String(child.InnerText);
                    fs.Write(content, 0, content.Length);
                    fs.Close();

                    fileList.Add(curfile);
                }
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // Compares full paths, with the folder given exactly one trailing separator, without
            // regard to case. The separator stops a sibling such as p12 from matching folder p1.
            // For example folder C:\t\p5 with name ..\p6\f resolves to C:\t\p6\f and is rejected.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 从标签字符串中提取出指定属性的值
        /// </summary>
        /// <param name="htmlTag"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName, out int iStart, out int iEnd)
        {
            // Finds attrName= (case-insensitive, at a word boundary) and reads its value. Leading
            // whitespace is skipped and an opening quote starts quoted mode. The value runs to the
            // next quote or, unquoted, to whitespace or '>'. A missing attribute returns "" with
            // both offsets 0.
            string attr = string.Empty;
            iStart = 0;
            iEnd = 0;
            Match match_attr = Regex.Match(htmlTag, "\\b" + attrName + @"[\s]*=", RegexOptions.IgnoreCase);
            if (match_attr.Success)
            {
                iStart = match_attr.Index;
                string afterAttr = htmlTag.Substring(match_attr.Index + match_attr.Value.Length);
                bool isStart = true;
                string qoute = string.Empty;
                for (int i = 0; i < afterAttr.Length; i++)
                {
                    if (Char.IsWhiteSpace(afterAttr, i))
                    {
                        if (isStart)
                        {
                            continue;
                        }
                        else if (qoute == "'" || qoute == "\"")
                        {
                            attr += afterAttr[i];
                            continue;
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    else if (afterAttr[i] == '\'')
                    {
                        if (isStart)
                        {
                            qoute = "'";
                            isStart = false;
                            continue;
                        }
                        else
                        {
                            iEnd = i; break;
                        }
                    }
                    else if (afterAttr[i] == '"')
                    {
                        if (isStart)
                        {
                            qoute = "\"";
                            isStart = false;
                            continue;
                        }
                        else
                        {
                            iEnd = i; break;
                        }
                    }
                    else if (afterAttr[i] == '>' && qoute == string.Empty)
                    {
                        iEnd = i; break;
                    }
                    else
                    {
                        attr += afterAttr[i];
                    }
                    isStart = false;
                }


                // Converts the terminator position from afterAttr into a tag index. For example in
                // <img src='a.png'> the name starts at 5, the match "src=" has length 4 and the
                // closing quote is at 6 in afterAttr, so iEnd is 15.
                iEnd = iStart + match_attr.Length + iEnd;

            }

            return attr;
        }

        private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
        {
            int iStart = 0, iEnd = 0;
            return GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
        }

        /// <summary>
        /// 判断一个字符串是否为整数
        /// </summary>
        /// <param name="num"></param> 
        /// <returns></returns> 
        public static bool isInt(string num)
        {
            // int.Parse accepts surrounding whitespace and a sign, so " 12 " and "-3" give true;
            // "1.5", an empty string, null and values outside the int range give false.
            try
            {
                int.Parse(num);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 补足字符串
        /// </summary>
        /// <param name="pProblemNum"></param>
        /// <returns></returns>
        private static string FormatProblemNum(int pProblemNum)
        {
            // Pads one-digit numbers to two digits, for example 5 gives "05"; longer numbers and
            // negatives are returned unchanged.
            if (pProblemNum.ToString().Length == 1)
            {
                return String.Format("{0:00}", pProblemNum);
            }
            return pProblemNum.ToString();
        }

    }
}
