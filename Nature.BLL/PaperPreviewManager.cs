/*
 * Builds the HTML for an exam paper's printable preview, its answer sheets and reference answers,
 * and each student's answered paper with scores and comments. Layout and visibility come from the
 * paper's print-setting JSON. Problems come from CacheManager dictionaries, which store each
 * group's stem under the negated group ID. For the blank paper, GetRandomOrder orders the IDs and
 * StatPartitionInfo summarises partitions; the builder then writes the title, the score table,
 * GetPartitionRegion headers and FormatProblemHtml bodies. Student views parse answer XML into
 * AnswerCache objects. The static ApplicationPath and one shared Random are reused across calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nature.Common;
using System.Data;
using System.IO;
using System.Web;
using Nature.DAL.Util;
using System.Xml;
using Nature.Common.Json;

namespace Nature.BLL
{
    public class PaperPreviewManager
    {
        /// <summary>
        /// Virtual path of the web application, placed in front of image and attachment URLs.
        /// GetApplicationPath and ProcessImages overwrite it from the current request whenever
        /// HttpContext.Current exists. Code running outside a request therefore reuses whatever
        /// value the last request left here, or the empty string if none has run. Because the field
        /// is static, every caller in the process shares it.
        /// </summary>
        public static string ApplicationPath = "";

        /// <summary>
        /// 生成网页形式的试题源文件
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static string CreatePaperAnswersPreview(int paperID)
        {
            // Preset for a document that holds only the reference answers. Problems and
            // per-problem answers are off, the trailing key section is on and the answer sheet is
            // off. The "mode" value "export" is passed on to GetFormatAnswerHtml, which then asks
            // for png option images instead of the default svg.
            Dictionary<string, Object> options = new Dictionary<string, object>();
            options.Add("problem", false);
            options.Add("key",false);
            options.Add("keypaper", true);
            options.Add("answerpaper", false);
            options.Add("mode", "export");
            return PaperPreviewManager.CreatePaperPreview(paperID, options);
        }

        /// <summary>
        /// 生成网页形式的试题源文件，显示答案，不显示分值
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperID)
        {
            // Resolves to the string overload, which takes all four display flags from the paper's
            // stored print settings instead of from arguments.
            return PaperPreviewManager.CreatePaperPreview(paperID, "");
        }
        /// <summary>
        /// 生成网页形式打印的试卷，并按照版式文字获取答案的显示规则
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        [Obsolete]
        public static string CreatePaperPreview(int paperID,string options)
        {
            // Reads the paper's print-setting JSON. problemRegionSetting.showSetting must exist,
            // because it is dereferenced without a null check. Both answer flags start true and
            // the answer-sheet flag starts false; each is replaced only when its key is present.
            JsonObject jsonFormat =  JsonTextParser.ParseText(PaperPrintSettingManager.GetPaperPrintSetting(paperID)) as JsonObject;
            bool showProblem = true;
            JsonObject problemShowSetting = (jsonFormat["problemRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            if (problemShowSetting.ContainsKey("answerShowProblem"))
            {
                showProblem= Convert.ToBoolean(problemShowSetting["answerShowProblem"]);
            }
            bool showKey = true;
            if (problemShowSetting.ContainsKey("answerShowPaper"))
            {
                showKey = Convert.ToBoolean(problemShowSetting["answerShowPaper"]);
            }
            bool showAnswerSheet = false;
            if (jsonFormat.ContainsKey("isShowTestPaper"))
            {
                showAnswerSheet =  Convert.ToBoolean( jsonFormat["isShowTestPaper"]);
            }
            // The five-flag overload receives: problems on, answerShowProblem as the
            // after-each-problem answer flag, answerShowPaper as the trailing key flag, and
            // isShowTestPaper for the answer sheet.
            return CreatePaperPreview(paperID, true, showProblem, showKey, showAnswerSheet);
        }
        /// <summary>
        /// Variant that always shows the problems and passes the three answer flags unchanged to
        /// the five-flag overload.
        /// </summary>
        [Obsolete]
        public static string CreatePaperPreview(int paperID, bool showKeyAfterProblem, bool showKeyAfterPaper, bool showAnswerPaper)
        {
            return CreatePaperPreview(paperID,  true, showKeyAfterProblem, showKeyAfterPaper, showAnswerPaper);
        }
        
        /// <summary>
        /// 根据随机顺序获取试题ID
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="isPartitionRandom"></param>
        /// <param name="partitionRandomSeed"></param>
        /// <param name="isProblemRandom"></param>
        /// <param name="problemRandomSeed"></param>
        /// <returns></returns>
        static List<int> GetRandomOrder(int paperID,bool isPartitionRandom,int partitionRandomSeed, bool isProblemRandom, int problemRandomSeed)
        {
            // Flattens the cached paper structure (paper, partitions, items, sub-problems) into
            // the problem-ID order used for display. Two Random instances with fixed seeds make
            // the shuffle repeatable: the same seeds reproduce the same paper. One generator
            // orders partitions. The other is shared by every problem-level and sub-level shuffle,
            // so the result depends on the order in which partitions and items are visited.
            // Changing the loop order changes the paper even when the seeds stay the same.
            List<int> randomProblemID = new List<int>();
            Dictionary<int, Nature.Model.Test.ProblemCache> problemMap = CacheManager.GetCache_PaperProblems(paperID);
            Nature.Model.PaperObject parentPaper =null;
            CacheManager.GetCache_PaperProblems(paperID);
            parentPaper = CacheManager.GetCache_PaperStructure(paperID);
            bool isPartitionOrderRandom = isPartitionRandom;
            bool isProblemOrderRandom = isProblemRandom;
            Random _partitionRandom = new Random(partitionRandomSeed);
            Random _problemRandom = new Random(problemRandomSeed);
            // partitionIndex is used as a permutation of the partition list: output position i
            // takes partition partitionIndex[i], and the array is requested shuffled only when
            // partition randomising is on.
            int[] partitionIndex = Util.GetSequence(parentPaper.Children.Count, isPartitionOrderRandom, _partitionRandom);
            for (int i = 0; i < parentPaper.Children.Count; i++)
            {
                int partitionRandomIndex = partitionIndex[i];
                Nature.Model.PaperObject objChild = parentPaper.Children[partitionRandomIndex];
                int[] problemIndex = Util.GetSequence(objChild.Children.Count, isProblemOrderRandom, _problemRandom);
                for (int j = 0; j < objChild.Children.Count; j++)
                {
                    Nature.Model.PaperObject objGrandson = objChild.Children[problemIndex[j]];
                    // In a group partition each item is a group node, and its children are the
                    // actual sub-problems. Only those children are added, never the group node
                    // itself. Sub-problems are shuffled only when the group is not marked
                    // IsSequence and problem randomising is on. They draw from the same generator
                    // as the items, so they continue its sequence.
                    if (objChild.IsGroup)
                    {
                        //生成小题的分枝
                        bool isSubOrderRandom = (objChild.IsSequence == false) ? isProblemOrderRandom : false;
                        int[] subProblemIndex = Util.GetSequence(objGrandson.Children.Count, isSubOrderRandom, _problemRandom);
                        for (int k = 0; k < objGrandson.Children.Count; k++)
                        {
                            Nature.Model.PaperObject objGrandSubson = objGrandson.Children[subProblemIndex[k]];
                            randomProblemID.Add(objGrandSubson.ID);
                        }
                    }
                    else  
                    {
                        //生成单一的一个小题
                        randomProblemID.Add(objGrandson.ID);
                    }
                }
            }
            // The list holds leaf problem IDs only. Callers look each one up in the problem
            // dictionary and skip any they cannot find.
            return randomProblemID;
        }

        /// <summary>
        /// MainHelper调用
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="showProblems"></param>
        /// <param name="showKeyAfterProblem"></param>
        /// <param name="showKeyAfterPaper"></param>
        /// <param name="showAnswerPaper"></param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperID, bool showProblems, bool showKeyAfterProblem, bool showKeyAfterPaper, bool showAnswerPaper)
        {
            // Packs the four flags into the dictionary form. No "mode" entry is added, so the
            // dictionary overload keeps mode empty and leaves the option image format at svg.
            Dictionary<string, object> configMap = new Dictionary<string, object>();
            configMap.Add("problem", showProblems);
            configMap.Add("key", showKeyAfterProblem);
            configMap.Add("keypaper", showKeyAfterPaper);
            configMap.Add("answerpaper", showAnswerPaper);
            return CreatePaperPreview(paperID, configMap);
        }
        /// <summary>
        ///打印设置,用于网页形式预览的页面显示
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="config">配置参数</param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperID, Dictionary<string, Object> config)
        {
            // Main builder for the blank paper. Flags resolve in three layers: hard defaults, then
            // the print-setting JSON, then any entries in config, so a caller-supplied value wins.
            // The HTML is then assembled in a fixed order: title, total-score table, cautions,
            // problems grouped under partition headers, the optional answer sheet, and the
            // optional reference-answer section.
            string mode = String.Empty;
            string format = "svg";
            //1.字段来源于试卷排版设置Json PaperPrint.CurPrintSetting
            bool showProblems = true;
            bool showKeyAfterProblem =false;
            bool showKeyAfterPaper = false;
            bool showAnswerPaper =false;
            JsonObject jsonFormat = JsonTextParser.ParseText(PaperPrintSettingManager.GetPaperPrintSetting(paperID)) as JsonObject;
            JsonObject problemShowSetting = (jsonFormat["problemRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            if (problemShowSetting.ContainsKey("answerShowProblem"))
            {
                showKeyAfterProblem = Convert.ToBoolean(problemShowSetting["answerShowProblem"]);
            }
            if (problemShowSetting.ContainsKey("answerShowPaper"))
            {
                showKeyAfterPaper = Convert.ToBoolean(problemShowSetting["answerShowPaper"]);
            }
        
            if (jsonFormat.ContainsKey("isShowTestPaper"))
            {
                showAnswerPaper = Convert.ToBoolean(jsonFormat["isShowTestPaper"]);
            }

            // Keys other than problem, key, keypaper, answerpaper and mode are ignored. Values
            // pass through Convert.ToBoolean, so a boxed bool or the string "true" both work,
            // while a string such as "1" throws FormatException.
            foreach(string key in config.Keys)
            {
                if("problem".Equals(key))
                {
                    showProblems = Convert.ToBoolean(config["problem"]);
                }else if("key".Equals(key))
                {
                    showKeyAfterProblem = Convert.ToBoolean(config["key"]);
                }else if("keypaper".Equals(key))
                {
                    showKeyAfterPaper = Convert.ToBoolean(config["keypaper"]);
                }else if("answerpaper".Equals(key))
                {
                    showAnswerPaper = Convert.ToBoolean(config["answerpaper"]);
                }
                else if ("mode".Equals(key))
                {
                    mode = Convert.ToString(config["mode"]);
                    if ("export".Equals(config["mode"]))
                    {
                        format = Convert.ToString(config["mode"]);
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            Nature.Model.PAPER paper = PaperManager.GetPaper(paperID);
            Dictionary<int, Nature.Model.Test.ProblemCache> problemMap = CacheManager.GetCache_PaperProblems(paperID);
            JsonObject jsonPartitionRegionSetting = (jsonFormat["partitionRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            // Partition shuffling is read from partitionRegionSetting.showSetting and problem
            // shuffling from problemRegionSetting.showSetting. A missing seed defaults to 0, which
            // still seeds a deterministic generator, so the order stays the same between renders.
            bool isPartitionRandom = Convert.ToBoolean(jsonPartitionRegionSetting["isPartitionRandom"]);
            int partitionRandomSeed = 0;
            if(jsonPartitionRegionSetting.ContainsKey("seed"))
            {
                partitionRandomSeed = Convert.ToInt32(jsonPartitionRegionSetting["seed"]);
            }
            bool isProblemRandom =  Convert.ToBoolean(problemShowSetting["isProblemRandom"]);
            int problemRandomSeed =0;
            if (problemShowSetting.ContainsKey("seed"))
            {
                problemRandomSeed = Convert.ToInt32(problemShowSetting["seed"]);
            }
            // The order comes from the structure cache, while content comes from problemMap, keyed
            // by problem ID. The same list drives both the problem section and the reference
            // answers, so their numbering matches.
            List<int>randomProblemID = GetRandomOrder(paperID, isPartitionRandom,partitionRandomSeed,isProblemRandom,problemRandomSeed);
            string titleRegion = GetTitleRegionSetting(paper, jsonFormat);
            // Partition statistics are computed from problemMap in dictionary order, independent
            // of the shuffled order. GetPartitionRegion later prints each partition's Index column
            // from this table.
            DataTable table_Partitioninfo = StatPartitionInfo(problemMap);

            // With ExamAdmin_MonitorShowAnswer on, the resolved showKeyAfterProblem flag,
            // including any config override, decides the per-problem answers. Otherwise
            // FormatProblemHtml reads answerShowProblem straight from the settings, and a "key"
            // entry in config does not change what appears under each problem.
            bool monitorShowAnswer = ConfigManager.GetBoolean("ExamAdmin_MonitorShowAnswer", false);
            if (showProblems)
            {                
                sb.AppendLine(titleRegion);
                string stringTotalTableSetting = CreateTable(table_Partitioninfo, jsonFormat);
                sb.AppendLine(stringTotalTableSetting);       
                //注意事项
                JsonObject printStyleJson = (jsonFormat["titleRegionSetting"]  as JsonObject)["cautionsSetting"] as JsonObject;
                if ( Convert.ToBoolean( printStyleJson["isShow"]))
                {
                    string style= GetStyleString(printStyleJson);
                    style = "margin:10px 0 0 0;" + style;
                    string html = "<div style=\"" + style + "\" id=\"_Cautions\">" + printStyleJson["strHtml"].ToString() + "</div><br />";
                    sb.AppendLine(html);
                }
                // These counters track changes along the ordered list. A partition header is
                // written whenever the partition ID differs from the previous problem's, and a
                // group stem whenever the group ID changes. GetRandomOrder keeps a partition's
                // items next to each other.
                int currentPartitionID = 0;
                int partition_no = 0;
                int currentGroupID = 0;
                //分区之间空行，缺省空行
                bool showBlankLine = true;
                JsonObject  partitionShowSetting = (jsonFormat["partitionRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
                // showBlankLine defaults to true, so an empty div goes before every partition
                // header unless the setting turns it off.
                if(partitionShowSetting.ContainsKey("showBlankLine"))
                {
                    showBlankLine = Convert.ToBoolean(partitionShowSetting["showBlankLine"]);
                }
                JsonObject pProblemStyleSetting = (jsonFormat["problemRegionSetting"] as JsonObject)["styleSetting"] as JsonObject;
                // orderNum "1" numbers problems continuously across the paper; any other value
                // restarts the numbering at each partition. Example: partitions with 3 and 2
                // problems are numbered 1 to 5 under "1", and 1, 2, 3 then 1, 2 otherwise.
                string orderNum = problemShowSetting["orderNum"].ToString();
                int index = 0;
                string applicationPath = GetApplicationPath();
                string groupPrefix = "";
                // Optional text from Paper_Preview_GroupPrefix goes before every group stem. An
                // empty or missing value leaves stems without a prefix.
                string tmpGroupPrefix = ConfigManager.GetConfig("Paper_Preview_GroupPrefix");
                if(!string.IsNullOrEmpty(tmpGroupPrefix))
                {
                    groupPrefix = tmpGroupPrefix;
                }
                foreach (int p_id in randomProblemID)
                {
                    // IDs absent from the map are logged and skipped before index is incremented,
                    // so they do not use up a problem number.
                    if(!problemMap.ContainsKey(p_id))
                    {
                        Logger.Log(Logger.LEVEL.NORMAL,"CreatePaperPreview异常","找不到小题problem" + p_id);
                        continue;
                    }
                    Nature.Model.Test.ProblemCache problem = problemMap[p_id];
                    try
                    {
                        // Option letters become images only when IsPaperPreviewEncrypt (default
                        // true) is on and the problem has an SID that is neither empty nor "0".
                        // This value is used for the shared group options; FormatProblemHtml
                        // repeats the same test for a problem's own options.
                        bool isEncrypt = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
                        if(isEncrypt)
                        {
                            isEncrypt = !string.IsNullOrEmpty(problem.SID)&&! ("0".Equals(problem.SID));
                        }

                        // Group entries carry only the stem, which is rendered through their
                        // children, so they are skipped here.
                        if (problem.IsGroup)
                        {
                            continue;
                        }
                        if (problem.PartitionID != currentPartitionID)
                        {
                            if(showBlankLine)
                            {
                                sb.AppendLine("<div>&nbsp;</div>");
                            }
                            if(!("1".Equals(orderNum)))
                            {
                                index = 0;//循环继续往下做。所以不需要向1开始
                            }
                            partition_no ++;
                            // partition_no counts the headers written so far, but the numeral
                            // shown comes from the Index column of table_Partitioninfo.
                            string partitionRegion = GetPartitionRegion(problem.PartitionID, partition_no, table_Partitioninfo,jsonFormat);
                            sb.AppendLine(partitionRegion);
                        }
                        currentPartitionID = problem.PartitionID;
                        if (problem.GroupID > 0)
                        {
                            // The stem prints once for each run of consecutive problems sharing a
                            // GroupID. currentGroupID is updated after every grouped problem, so
                            // later members of the same run skip this block.
                            if (currentGroupID != problem.GroupID)
                            {
                                //输出大题题干
                                string isShareGroup = "";
                                // Worked example: mainDistance 20, indentDirec "-" and textIndent
                                // 2 concatenate to "-2", so indentWidth is 18. The group's shared
                                // options use subsDistance minus this value as their left margin,
                                // because they sit inside the stem div, which is already shifted
                                // by indentWidth.
                                double indentWidth = 0;//缩进量
                                double mainDistance = Convert.ToDouble(pProblemStyleSetting["mainDistance"]);
                                string indentDirec = pProblemStyleSetting["indentDirec"].ToString();
                                double textIndent = Convert.ToDouble(pProblemStyleSetting["textIndent"]);
                                indentWidth = mainDistance + Convert.ToDouble(indentDirec + textIndent);
                                string fontSize =  pProblemStyleSetting["fontSize"].ToString();
                                // lineHeight values ending in % are kept, the value "14" maps to
                                // 100%, and any other number gets px, so "20" becomes "20px".
                                string lineHeight = "100%";
                                if (pProblemStyleSetting.ContainsKey("lineHeight") )
                                {
                                    lineHeight = pProblemStyleSetting["lineHeight"].ToString();
                                }
                                if (!lineHeight.EndsWith("%"))
                                {
                                    if (lineHeight == "14")
                                    {
                                        lineHeight = "100%";
                                    }else
                                    {
                                        lineHeight += "px";
                                    }
                                }
                                string fontFamily =  pProblemStyleSetting["fontFamily"].ToString();
                                string subNumSuffix =  pProblemStyleSetting["subNumSuffix"].ToString();
                                double subsDistance =  Convert.ToDouble(pProblemStyleSetting["subsDistance"]);
                                // The group stem is stored in the map under the negated group ID.
                                // If it is missing, the indexer throws KeyNotFoundException, and
                                // the surrounding catch turns that into a red error box for this
                                // problem.
                                Nature.Model.Test.ProblemCache groupProblem = problemMap[-1 * problem.GroupID];
                                //共用备选项
                                string mainContent = groupPrefix + groupProblem.Main;
                                // With ShareGroup, the group's Subs are the common options for all
                                // its sub-problems, and they are written twice. The first copy is
                                // a visible _choices list with plain letters. The second is a
                                // hidden _standbyChoices row whose letters come from
                                // GetOptionImage.
                                if (problem.PartitionExt.ShareGroup == true)
                                {
                                    mainContent += "（以下小题共用备选项）<br>";
                                    isShareGroup = " isShareGroup=\"true\"";
                                    string groupChoices = "<div class=\"_choices\" style=\"margin-left:"  +(subsDistance - indentWidth) + ";font-size: " + fontSize + "; font-family: " + fontFamily +";line-height:"+ lineHeight + "\">";
                                    for (int gchoice = 0; gchoice < groupProblem.Subs.Count; gchoice++)
                                    {
                                        // (char)(65 + gchoice) yields A for 0, B for 1, and so on.
                                        groupChoices += "<p style=\"padding:0;margin:0;font-size:" + fontSize + "px;\"><label><span>" + (char)(65+gchoice) + "</span><span>" +  subNumSuffix + "</span><span> " + ClearBlankAndNbsp(groupProblem.Subs[gchoice]) + "</span></label></p>";
                                    }
                                    groupChoices += "</div>";
                                    groupChoices += "<div class=\"_standbyChoices\" style=\"margin-left:" + (subsDistance - indentWidth) + ";font-size: " + fontSize + "; font-family: " + fontFamily + ";line-height:" + lineHeight + ";display:none;\">";
                                    for (int gchoice = 0; gchoice < groupProblem.Subs.Count; gchoice++)
                                    {
                                        string imageHtml = GetOptionImage(gchoice, Convert.ToDouble(fontSize), isEncrypt, applicationPath, format);
                                        groupChoices += "<label><span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span> " + ClearBlankAndNbsp(groupProblem.Subs[gchoice]);
                                        // The spacer goes between options only, not after the last
                                        // one.
                                        if (gchoice != groupProblem.Subs.Count - 1)
                                        {
                                            groupChoices += "&ensp;&ensp;&ensp;&ensp;";
                                        }
                                        groupChoices += "</span></label>";
                                    }
                                    groupChoices += "</div>";
                                    mainContent += groupChoices;

                                }
                                // The wrapper carries problemID set to the group ID and
                                // isGroup="true". Ordinary _problem divs carry a problem ID and no
                                // isGroup attribute.
                                sb.AppendLine("<div class=\"_problem\" problemID=\"" + groupProblem.GroupID + "\" isGroup=\"true\">");
                                sb.AppendLine("<div class=\"_groupMain\"" + isShareGroup + " style=\"margin-left:" + indentWidth + "px;font-size:" + fontSize + "px;font-family:" + fontFamily + ";line-height:" + lineHeight + ";\">" + ClearBlankAndNbsp( mainContent) + "</div>");
                                sb.AppendLine("</div>");//显示大题
                            }
                            currentGroupID = problem.GroupID;
                        }
                        // index advances only for rendered sub-problems, never for group stems.
                        index ++;
                        string problemDiv = "";
                        if(monitorShowAnswer)
                        {
                            problemDiv = FormatProblemHtml(problem, 0, index, showKeyAfterProblem,   pProblemStyleSetting, problemShowSetting, mode);
                        }else
                        {
                            problemDiv = FormatProblemHtml(problem, 0, index, pProblemStyleSetting, problemShowSetting, mode);
                        }
                        sb.AppendLine(problemDiv);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.NORMAL, "PaperPreviewManager.CreatePaperPreview", ex.Message + ex.StackTrace);
                        sb.AppendLine(string.Format("<div style=\"color:red;border: 1px solid black\">第{0}题无法正常显示！<br>发生错误：<br>{1}</div>",problem.Index, ex.Message + "<br>"));
                    }

                }

            }
            // The answer sheet follows the problems. PluginName "BBPlugin" selects the _BB layout.
            // Both variants walk problemMap in dictionary order rather than the shuffled order.
            if (showAnswerPaper)
            {
                string testpaperDiv = "";
                string plugin_name = ConfigManager.GetConfig("PluginName");
                if ("BBPlugin".Equals(plugin_name))
                {
                    testpaperDiv = GetTestPaperRegionSetting_BB(problemMap, paper, table_Partitioninfo, jsonFormat);
                }
                else 
                {
                    testpaperDiv = GetTestPaperRegionSetting(problemMap, paper, table_Partitioninfo, jsonFormat);
                }
                sb.AppendLine(testpaperDiv);
            }
            if (showKeyAfterPaper)
            {
                //参考答案
                string html_Keys = GetFormatAnswerHtml(problemMap, randomProblemID, titleRegion, table_Partitioninfo, jsonFormat, mode);
                // The reference answers reuse randomProblemID and the same title, so their order
                // and numbering match the problem section above.
                sb.AppendLine(html_Keys);
            }

            return sb.ToString();
        }
        /// <summary>
        /// 显示一个试题
        /// </summary>
        /// <param name="problem"></param>
        /// <param name="indexInGroup"></param>
        /// <param name="problemNo"></param>
        /// <param name="pProblemStyleSetting"></param>
        /// <param name="pProblemShowSetting"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        static string FormatProblemHtml(Nature.Model.Test.ProblemCache problem, int indexInGroup, int problemNo, JsonObject pProblemStyleSetting, JsonObject pProblemShowSetting, string mode)
        {
            // Wrapper that takes the per-problem answer flag from answerShowProblem; the settings
            // object must contain that key.
            bool isShowKey = Convert.ToBoolean(pProblemShowSetting["answerShowProblem"]);
            return FormatProblemHtml(problem, indexInGroup, problemNo, isShowKey,   pProblemStyleSetting, pProblemShowSetting, mode);
        }

        /// <summary>
        /// 显示一个试题，指定是否在小题后显示答案
        /// </summary>
        /// <param name="problem"></param>
        /// <param name="indexInGroup"></param>
        /// <param name="problemNo"></param>
        /// <param name="isShowAnswerProblem"></param>
        /// <param name="pProblemStyleSetting"></param>
        /// <param name="pProblemShowSetting"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        static string FormatProblemHtml(Nature.Model.Test.ProblemCache problem, int indexInGroup, int problemNo, bool isShowAnswerProblem, JsonObject pProblemStyleSetting, JsonObject pProblemShowSetting, string mode)
        {
            // Renders one problem as a _problem div in this order: a stem line with number, ID,
            // score and main text; then an options block, an answer line or a blank answer area,
            // depending on content; then a hidden _blank div. "export" mode asks for png option
            // images; otherwise format stays empty, which GetOptionImage treats as svg.
            string format = "";
            if ("export".Equals(mode))
            {
                format = "png";
            }
            string fontSize = pProblemStyleSetting["fontSize"].ToString();
            string fontFamily = pProblemStyleSetting["fontFamily"].ToString();
            string lineHeight = "100%";
            if (pProblemStyleSetting.ContainsKey("lineHeight"))
            {
                lineHeight = pProblemStyleSetting["lineHeight"].ToString();
            }
            // Unlike the group-stem code, there is no special case for "14" here, so "14" becomes
            // "14px".
            if (!lineHeight.EndsWith("%"))
            {
                lineHeight += "px";
            }
            string problemNumSuffix = pProblemStyleSetting["problemNumSuffix"].ToString();
            string subNumSuffix = pProblemStyleSetting["subNumSuffix"].ToString();
            string indentDirec = pProblemStyleSetting["indentDirec"].ToString();
            double textIndent = Convert.ToDouble(pProblemStyleSetting["textIndent"]);
            double mainDistance = Convert.ToDouble(pProblemStyleSetting["mainDistance"]);
            double subsDistance = Convert.ToDouble(pProblemStyleSetting["subsDistance"]);
            double answerDistance = Convert.ToDouble(pProblemStyleSetting["answerDistance"]);
            string subStyle = "";
            if (pProblemStyleSetting.ContainsKey("subStyle"))
            {
                subStyle = pProblemStyleSetting["subStyle"].ToString();
            }
            string answerBlanks = pProblemShowSetting["rightAnswerBlanks"].ToString();
            bool isShowBracket = false;
            // isShowBracket is read inside a try block. A missing or non-boolean setting is logged
            // and leaves the bracket hidden.
            try
            {
                Convert.ToBoolean(pProblemShowSetting["answerShowPaper"]);
                isShowBracket = Convert.ToBoolean(pProblemShowSetting["isShowBracket"]);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.NORMAL, "PrintPaper.aspx>formatProblemHtml", ex.Message + ex.StackTrace);
            }
            bool isShowProblemScore = Convert.ToBoolean(pProblemShowSetting["isShowProblemScore"]);
            bool isShowProblemID = false;
            if (pProblemShowSetting.ContainsKey("isShowProblemID"))
            {
                isShowProblemID = Convert.ToBoolean(pProblemShowSetting["isShowProblemID"]);
            }
            // The score and ID spans are always written and only hidden with display:none, so the
            // markup has the same structure whichever flags are set.
            string scoreStyle = isShowProblemScore ? "" : " style=\"display:none;\"";
            string problemIDStyle = isShowProblemID ? "" : " style=\"display:none;\"";
            string styles = "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            if (!string.IsNullOrEmpty(lineHeight))
            {
                styles += "line-height:" + lineHeight + ";";
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"_problem\" problemID=\"" + problem.ProblemID + "\">");
            bool isEncrypt = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
            if (isEncrypt)
            {
                isEncrypt = !string.IsNullOrEmpty(problem.SID) && !("0".Equals(problem.SID));
            }
            //题干
            sb.Append("<div class=\"problemMain\" style=\"" + styles + "margin-left:" + mainDistance + "px;text-indent:" + Convert.ToDouble(indentDirec + textIndent) + "px;\"><span>" + problemNo + "</span><span>" + problemNumSuffix + "</span><span class=\"problemid\" " + problemIDStyle + ">[" + problem.ProblemID + "]</span><span class='problem_score'" + scoreStyle + ">(" + problem.Mark + "分) </span><span class='problem_main'>" + ClearBlankAndNbsp(problem.Main) + "</span>");
            // Stems of type BT_YN, BT_SC and BT_MC get an answer bracket, which is visible only
            // when isShowBracket is true.
            if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
            {
                sb.Append("<span  class=\"bracket\"" + (isShowBracket ? "" : " style=\"display:none;\"") + ">(&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;)</span>");
            }
            sb.Append("</div>");
            // With level fixed at 1, the half-font term is 0, so the answer margin equals
            // answerDistance and the option margin equals subsDistance.
            int level = 1;
            double answerMargin = answerDistance + (level - 1) * (Convert.ToDouble(fontSize) / 2);
            double subsMargin = subsDistance + (level - 1) * (Convert.ToDouble(fontSize) / 2);
            string answerStyle = " style=\"" + styles + "margin-left:" + answerMargin + "px;text-indent:-5px;\"";
            // maxColumnNum selects the option layout: 1 puts each option on its own line, 5
            // chooses a layout by option widths, and any other value arranges the options in that
            // many columns.
            int maxColumnNum = Convert.ToInt32(pProblemShowSetting["maxColumnNum"]);
            if (problem.Subs.Count > 0)
            {
                //一行可容纳的字数
                int maxWordWidth = Convert.ToInt32(Math.Ceiling(Convert.ToInt32(ConfigManager.GetNumber("Paper_PrintMaxWordWidth", 420m)) * 2 / Convert.ToDouble(fontSize)));
                List<int> subLengths = new List<int>();
                int maxSubLength = 0;
                int totalSubLength = 0;
                // Problems in a ShareGroup partition skip their own option list, because the group
                // stem has already printed the shared one.
                if (!problem.PartitionExt.ShareGroup)
                {
                    for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                    {
                        // Each option's width is measured once. The maximum drives the column test
                        // and the total drives the one-line test.
                        int subLength = GetWordDLength(problem.Subs[subIndex], Convert.ToDouble(fontSize));
                        maxSubLength = Math.Max(subLength, maxSubLength);
                        totalSubLength += subLength;
                        subLengths.Add(subLength);
                    }
                    string choicesStyle = " style=\"" + styles + "margin-left:" + subsMargin + "px;";
                    string appPath = GetApplicationPath();
                    sb.Append("<div class=\"_choices\"" + choicesStyle + "\">");
                    if (maxColumnNum == 1)
                    {
                        //每个选项一行
                        string encryptString = "";
                        // In encrypted mode each option line ends with two random letters in white
                        // text, from GetEncryptString.
                        if (isEncrypt)
                        {
                            encryptString = GetEncryptString(2);
                        }
                        for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                        {
                            string imageHtml = GetOptionImage(subIndex, Convert.ToDouble(fontSize), isEncrypt, appPath, format);
                            sb.Append("<p style=\"padding:0;margin:0;" + styles + subStyle + "\"><label><span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[subIndex]) + "</span>" + encryptString + "</label></p>");
                        }
                    }
                    else if (maxColumnNum == 5)
                    {
                        //自动排列
                        if (totalSubLength + 6 * problem.Subs.Count - 4 <= maxWordWidth)
                        {
                            //所有选项排在一行
                            for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                            {
                                // In automatic mode, all options go on one line when the total
                                // width, plus 6 units per option, minus 4, fits the line. Example:
                                // widths 8, 8, 10 and 10 give 36 + 24 - 4 = 56, which fits a
                                // 60-unit line. Between options, encrypted mode puts four
                                // invisible random letters where plain mode puts four en spaces.
                                string spaceString = "";
                                if (isEncrypt)
                                {
                                    spaceString = GetEncryptString(4);
                                }
                                else
                                {
                                    spaceString = "&ensp;&ensp;&ensp;&ensp;";
                                }
                                string imageHtml = GetOptionImage(subIndex, Convert.ToDouble(fontSize), isEncrypt, appPath, format);
                                sb.Append("<span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[subIndex]) + "</span>" + spaceString);
                            }
                        }
                        else
                        {
                            // When the options do not fit on one line, the options wider than half
                            // a line are counted. Two or more such options switch to one option
                            // per line; otherwise the options flow and wrap by width.
                            int longSubCount = 0;
                            for (int subIndex = 0; subIndex < subLengths.Count; subIndex++)
                            {
                                if (subLengths[subIndex] > maxWordWidth / 2)
                                {
                                    longSubCount++;
                                }
                            }
                            if (longSubCount >= 2)
                            {
                                //超过半行的选项较多，每个选项一行
                                string encryptString = "";
                                if (isEncrypt)
                                {
                                    encryptString = GetEncryptString(2);
                                }
                                for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                                {
                                    string imageHtml = GetOptionImage(subIndex, Convert.ToDouble(fontSize), isEncrypt, appPath, format);
                                    sb.Append("<p style=\"padding:0;margin:0;" + styles + subStyle + "\"><label><span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[subIndex]) + "</span>" + encryptString + "</label></p>");
                                }
                            }
                            else
                            {
                                //按行宽换行
                                int lineLength = 0;
                                sb.Append("<p style=\"padding:0;margin:0;" + styles + subStyle + "\">");
                                for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                                {
                                    // Each option adds its width plus a 6-unit gap. When the
                                    // running total passes maxWordWidth, a new paragraph starts
                                    // and the total restarts at that option's width, without its
                                    // gap. Example on a 60-unit line: widths 20, 20, 20 give
                                    // totals 26, 52 and 78, so the third option opens a second
                                    // line, which starts at 20.
                                    lineLength += subLengths[subIndex] + 6;
                                    if (lineLength > maxWordWidth)
                                    {
                                        sb.Append("</p><p style=\"padding:0;margin:0;" + styles + subStyle + "\">");
                                        lineLength = subLengths[subIndex];
                                    }
                                    string spaceString = "";
                                    if (isEncrypt)
                                    {
                                        spaceString = GetEncryptString(4);
                                    }
                                    else
                                    {
                                        spaceString = "&ensp;&ensp;&ensp;&ensp;";
                                    }
                                    string imageHtml = GetOptionImage(subIndex, Convert.ToDouble(fontSize), isEncrypt, appPath, format);
                                    sb.Append("<span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[subIndex]) + "</span>" + spaceString);
                                }
                                sb.Append("</p>");
                            }
                        }
                    }
                    else
                    {
                        //按指定列数排列
                        int columnWidth = maxWordWidth / maxColumnNum;
                        // columnWidth uses integer division, for example 60 / 4 = 15. A
                        // maxColumnNum of 0 reaches this branch and throws DivideByZeroException,
                        // which the caller's catch turns into an error box. When every option is
                        // narrower than a column, each is padded with columnWidth minus its width
                        // en spaces (or that many invisible letters when encrypted), and a new
                        // paragraph starts after every maxColumnNum options. Otherwise each option
                        // gets its own line.
                        if (maxSubLength < columnWidth)
                        {
                            sb.Append("<p style =\"padding:0;margin:0;" + styles + subStyle + "\">");
                            for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                            {
                                string spaceString = "";
                                if (isEncrypt)
                                {
                                    spaceString = GetEncryptString(columnWidth - subLengths[subIndex]);
                                }
                                else
                                {
                                    for (int spaceIndex = 0; spaceIndex < columnWidth - subLengths[subIndex]; spaceIndex++)
                                    {
                                        spaceString += "&ensp;";
                                    }
                                }
                                string imageHtml = GetOptionImage(subIndex, Convert.ToDouble(fontSize), isEncrypt, appPath, format);
                                sb.Append("<span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[subIndex]) + "</span><span style='font-family:宋体'>" + spaceString + "</span>");
                                if ((subIndex + 1) % maxColumnNum == 0)
                                {
                                    sb.Append("</p><p style =\"padding:0;margin:0;" + styles + subStyle + "\">");
                                }
                            }
                            sb.Append("</p>");
                        }
                        else
                        {
                            string encryptString = "";
                            if (isEncrypt)
                            {
                                encryptString = GetEncryptString(2);
                            }
                            for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                            {
                                string imageHtml = GetOptionImage(subIndex, Convert.ToDouble(fontSize), isEncrypt, appPath, format);
                                sb.Append("<p style=\"padding:0;margin:0;" + styles + subStyle + "\"><label><span>" + imageHtml + "</span><span>" + subNumSuffix + "</span><span>" + ClearBlankAndNbsp(problem.Subs[subIndex]) + "</span>" + encryptString + "</label></p>");
                            }
                        }
                    }
                    sb.Append("</div>");
                }
                // The answer text comes from GetDisplayAnswer with encryption enabled, so choice
                // keys may appear as letter images. For problems with options, the answer div is
                // written only when the flag is on.
                string answer = ClearBlankAndNbsp(GetDisplayAnswer(problem, Convert.ToDouble(fontSize), format, true));
                if (isShowAnswerProblem)
                {
                    sb.Append("<div class=\"_answer\" style=\"" + styles + "margin-left:" + answerMargin + "px;text-indent:-5px;\">答案：" + answer);
                    if (!string.IsNullOrEmpty(problem.Description))
                    {
                        sb.Append(" <br>解析：" + problem.Description);
                    }
                    sb.Append("</div>");
                }
            }
            else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_FB || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
            {
                // Problems of type BT_YN, BT_FB, BT_SC or BT_MC that have no stored options keep
                // their answer in the markup. When answers are off, the div is hidden with
                // display:none rather than left out.
                sb.Append("<div class=\"_answer\" style=\"" + styles + (isShowAnswerProblem ? "" : "display:none;") + "\"> ");
                string answer = GetDisplayAnswer(problem, Convert.ToDouble(fontSize), format, true);
                sb.Append("答案：" + answer);
                if (!string.IsNullOrEmpty(problem.Description))
                {
                    sb.Append(" <br>解析：" + problem.Description);
                }
                sb.Append("</div>");
            }
            else
            {
                //主观题，留出作答区域
                sb.Append("<div class=\"_answer\" isMeasure=\"true\"" + answerStyle + ">");
                // Subjective problems get an empty answer area sized from the first key. keyLines
                // = ceil(width of the key at size 14 / 80), and breakLines = rightAnswerBlanks ×
                // keyLines + 1. Example: a 200-unit key gives 3 key lines, and blanks "2" give 7
                // line breaks. rightAnswerBlanks must be an integer string here, "" or "0" adds no
                // breaks, and an empty Keys list makes the first-key read throw.
                string key = problem.Keys[0];
                sb.Append("<div class=\"_answerRegion\">");
                int keyLines = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(GetWordDLength(key, 14)) / 80));
                if (answerBlanks != "" && answerBlanks != "0")
                {
                    int breakLines = Convert.ToInt32(answerBlanks) * keyLines;
                    breakLines++;
                    for (int breakKey = 0; breakKey < breakLines; breakKey++)
                    {
                        sb.Append("<br>");
                    }
                }
                sb.Append("</div>");
                if (isShowAnswerProblem)
                {
                    sb.Append("<div style=\"" + styles + "\">答案：" + key);
                    if (!string.IsNullOrEmpty(problem.Description))
                    {
                        sb.Append(" <br>解析：" + problem.Description);
                    }
                    sb.Append("</div>");
                }
                sb.Append("</div>");
            }
            // Every problem ends with a hidden _blank div holding one line break.
            sb.Append("<div class=\"_blank\" style=\"padding:0;margin:0;display:none\"><br /></div>");
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the HTML for option letter i: a plain capital letter normally, or an img tag
        /// when isEncrypt is set and i is below 10. A font size of 0 is treated as 10, and the
        /// image height is round(size × 0.75, 1) - 1 px, so 16 gives 11px and 14 gives 9.5px. An
        /// empty format means svg files; otherwise format is used as the file extension.
        /// </summary>
        internal static string GetOptionImage(int i, double fontsize, bool isEncrypt, string appPath, string format)
        {
            string imageExtension = ".svg";
            if(!string.IsNullOrEmpty(format))
            {
                imageExtension = "." + format;
            }
            string returnImageHTML = "";
            if (fontsize == 0)
            {
                fontsize = 10;
            }
            double imageHeight = Math.Round(fontsize * 0.75, 1) - 1;

            if (isEncrypt)
            {
                if (i < 10)
                {
                    // The temporary file name has three parts: the two-digit year; day-of-year ×
                    // 24 + hour as four hex digits; and two bytes from generators seeded with the
                    // day, the hour and i. Within one hour the same letter index maps to the same
                    // name, so the File.Exists check lets later calls reuse the copy, and the name
                    // changes each hour. Example: day 100 at hour 5 gives 2405, written as 0965.
                    int rand1 = new Random(System.DateTime.Now.DayOfYear + i).Next(256);
                    int rand2 = new Random(i * 20 + System.DateTime.Now.Hour).Next(256);
                    int a = System.DateTime.Now.DayOfYear * 24 + System.DateTime.Now.Hour;
                    string image_guid = System.DateTime.Now.ToString("yy") + a.ToString("X4") + Util.Convert2Hexstring(new byte[] { (byte)rand1, (byte)rand2 }) + imageExtension;
                    try
                    {
                        // The letter image is copied from
                        // ServerPath\Images\letters\<letter><extension> into
                        // ServerPath\temp\images\problems, creating that folder on first use. Copy
                        // failures are logged, and the img tag is still returned.
                        string rootDir = ConfigManager.GetConfig("ServerPath");
                        string full_dir = rootDir + "\\temp\\images\\problems";
                        string save_path = System.IO.Path.Combine(full_dir, image_guid);
                        if (!Directory.Exists(full_dir))
                        {
                            Directory.CreateDirectory(full_dir);
                        }
                        if (!File.Exists(save_path))
                        {
                            File.Copy(System.IO.Path.Combine(rootDir, "Images\\letters\\" + Convert.ToChar(65 + i).ToString() + imageExtension), save_path);
                        }
                    }catch(Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.NORMAL, "PaperPreviewManager.GetOptionImage", ex.Message +ex.StackTrace);
                    }
                    // The src starts with the application path, so the image resolves under the
                    // site's virtual directory.
                    returnImageHTML = "<img style='height:" + imageHeight + "px;' src='" + appPath + "/temp/images/problems/" + image_guid + "'>";

                }
                else
                {
                    // Letters from index 10 upward stay as plain text even in encrypted mode.
                    returnImageHTML = Convert.ToChar(65 + i).ToString();
                }
            }
            else
            {
                returnImageHTML = Convert.ToChar(65 + i).ToString();
            }
            return returnImageHTML;
        }

        /// <summary>
        /// 生成答卷纸
        /// </summary>
        /// <param name="problems"></param>
        /// <param name="paper"></param>
        /// <param name="table_Partitioninfo"></param>
        /// <param name="pPaperFormat"></param>
        /// <returns></returns>
        static string GetTestPaperRegionSetting_BB(Dictionary<int, Nature.Model.Test.ProblemCache> problems, Nature.Model.PAPER paper, DataTable table_Partitioninfo, JsonObject pPaperFormat)
        {
            JsonObject jsonProblemStyleSetting = (pPaperFormat["problemRegionSetting"] as JsonObject)["styleSetting"] as JsonObject;
            string fontSize = jsonProblemStyleSetting["fontSize"].ToString();

            string fontFamily = jsonProblemStyleSetting["fontFamily"].ToString();
            string numSuffix = jsonProblemStyleSetting["problemNumSuffix"].ToString();
            JsonObject jsonProblemShowSetting = (pPaperFormat["problemRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            string answerBlanks = jsonProblemShowSetting["rightAnswerBlanks"].ToString();
            answerBlanks = "1.5";
            string orderNum = jsonProblemShowSetting["orderNum"].ToString();
            // colCount is how many choice items share a line before a line break.
            int colCount = 2;//选项答案排几列
            bool showTestPaper = Convert.ToBoolean(pPaperFormat["isShowTestPaper"]);
            string styles = "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            StringBuilder sb = new StringBuilder();
            if (showTestPaper)
            {
                sb.Append("<div id=\"_testPaper\">");
            }
            else
            {
                sb.Append("<div id=\"_testPaper\" style=\"display:none;\">");
            }
            sb.Append("<div><br /><br /><br /><br /><br /><br /></div>");
            string titleHtml = GetTitleRegionSetting(paper, pPaperFormat);
            sb.AppendLine(titleHtml);
            sb.Append("<div style=\"text-align:center; font-size:16px;line-height:150%;font-weight:600\">---------答卷纸---------</div>");
            string tableHtml = CreateTable(table_Partitioninfo, pPaperFormat);
            sb.AppendLine(tableHtml);//生成HTML表格

            sb.AppendLine(new Aspose.Words.Document(Path.Combine(HttpContext.Current.Server.MapPath("~/"), "Template\\table_name.docx")).Sections[0].Body.Tables[0].ToString(Aspose.Words.SaveFormat.Html));

            int problemIndex = 1;
            int index = 1;
            int curPatitionID = 0;
            int partition_no = 0;

            foreach (KeyValuePair<int, Nature.Model.Test.ProblemCache> p in problems)
            {
                Nature.Model.Test.ProblemCache problem = p.Value;
                if (problem.IsGroup)
                {
                    continue;
                }
                // On each partition change, the previous partition's _testChoices div is closed
                // (from the second partition on), the header is written and problemIndex restarts
                // at 1.
                if (problem.PartitionID != curPatitionID)
                {
                    if (curPatitionID > 0)
                    {
                        sb.Append("</div>");
                    }
                    partition_no++;
                    string partitionRegion = GetPartitionRegion(problem.PartitionID, partition_no, table_Partitioninfo, pPaperFormat);
                    problemIndex = 1;
                    sb.AppendLine(partitionRegion);
                    sb.Append("<div class=\"_testChoices\" style=\"" + styles + ";border:1px solid ;border-redius:2px\">");
                }
                curPatitionID = problem.PartitionID;
                string problemNo = "";
                int j = index;
                // Here orderNum "2" numbers within each partition, and any other value numbers
                // continuously through index. Numbers below 10 get a leading en space so one-digit
                // and two-digit numbers line up.
                if (orderNum == "2")
                {
                    j = problemIndex;
                }
                if (j < 10)
                {
                    problemNo = "&ensp;" + j.ToString();
                }
                else
                {
                    problemNo = j.ToString();
                }
                if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                {
                    sb.Append("<label><span>" + problemNo + "</span><span>" + numSuffix + "</span><span>");
                    int subCount = 0;
                    // Under ShareGroup the bubble count comes from the group entry stored under
                    // the negated group ID; otherwise it comes from the problem's own options.
                    // Example: four options print [A][B][C][D].
                    if(problem.PartitionExt.ShareGroup)
                    {
                        int groupID = problem.GroupID * -1;
                        subCount = problems[groupID].Subs.Count;
                    }else
                    {
                        subCount = problem.Subs.Count;
                    }
                    for (int k = 0; k < subCount; k++)
                    {
                        sb.Append("[" + Convert.ToChar(65 + k) + "]");
                    }
                    //colCount:选择题每行几道题目
                    if (problemIndex % colCount != 0)
                    {
                        // Items not at the end of a line get two en spaces; the last item on each
                        // line gets a line break instead.
                        sb.Append("&ensp;&ensp;");
                    }
                    sb.Append("</span></label>");
                    if (problemIndex % colCount == 0)
                    {
                        sb.Append("<br />");
                    }
                }
                else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN)
                {
                    sb.Append("<label><span>" + problemNo + "</span><span>" + numSuffix + "</span><span>");
                    // True/false items have no bubbles, only the number, five to a line.
                    if (problemIndex % 5 != 0)
                    {
                        sb.Append("&ensp;&ensp;&ensp;&ensp;");
                    }
                    sb.Append("</span></label>");
                    if (problemIndex % 5 == 0)
                    {
                        sb.Append("<br />");
                    }
                }
                else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_FB)
                {
                    sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                    sb.Append("<div style=\"" + styles + "\"><span>" + problemNo + "</span><span>" + numSuffix + "</span>");
                    string key = problem.Keys[0];
                    string strKeyDisplay = "";
                    int keyno = 0;
                    // Each blank becomes an underline sized from its key. It starts with two
                    // underscores and adds two for each character above code 128 and one for any
                    // other character. Example: key "abc" gives 5 underscores, and a two-character
                    // Chinese key gives 6. Blanks are separated by 、 and the last one ends with 。.
                    foreach (string strKey in problem.Keys)
                    {
                        string strAnswerLine = "__";
                        string strKeyView = strKey;
                        for (int m = 0; m < strKeyView.Length; m++)
                        {
                            if (strKeyView[m] > 128) //如果是汉字，则将空行数量多加一倍，因为无法自动换行。
                            {
                                strAnswerLine += "__";
                            }else
                            {
                                strAnswerLine += "_";
                            }
                        }
                        keyno++;
                        strKeyDisplay += "<span>" + strAnswerLine + ((keyno == problem.Keys.Count) ? "。" : "、") + "</span>";
                    }
                    sb.Append(strKeyDisplay);
                    sb.Append("</div></div>");// _answerRegion  testPaperAnswer
                }
                else
                {
                    sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                    sb.Append("<div style=\"" + styles + "\"><span>" + problemNo + "</span><span>" + numSuffix + "</span></div>");
                    string key = problem.Keys[0];
                    sb.Append(" <div class=\"_answerRegion\">");
                    // Other problems get blank lines: key.Length / 40 + 1 intervals (integer
                    // division) times the blank factor, rounded up. Example: an 85-character key
                    // gives 3 intervals, and 1.5 × 3 = 4.5 gives 5 line breaks.
                    int breakIntervals = key.Length / 40 + 1;
                    if (answerBlanks != "" && answerBlanks != "0")
                    {
                        int breakLines = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(answerBlanks) * Convert.ToDouble(breakIntervals)));
                        for (int breakKey = 0; breakKey < breakLines; breakKey++)
                        {
                            sb.Append("<br>");
                        }
                    }
                    sb.Append("</div>");
                    sb.Append("</div>");
                }
                problemIndex++;
                index++;
            }
            sb.Append("</div>");
            return sb.ToString();

        }

        /// <summary>
        /// 生成答卷纸
        /// </summary>
        /// <param name="problems">所有题目</param>
        /// <param name="paper">试卷</param>
        /// <param name="table_Partitioninfo">分区信息</param>
        /// <param name="pPaperFormat">试卷排版设置</param>
        /// <returns></returns>
        static string GetTestPaperRegionSetting(Dictionary<int, Nature.Model.Test.ProblemCache> problems, Nature.Model.PAPER paper, DataTable table_Partitioninfo, JsonObject pPaperFormat)
        {
            JsonObject jsonProblemStyleSetting = (pPaperFormat["problemRegionSetting"] as JsonObject)["styleSetting"] as JsonObject;
            string fontSize = jsonProblemStyleSetting["fontSize"].ToString();
            string fontFamily = jsonProblemStyleSetting["fontFamily"].ToString();
            string numSuffix = jsonProblemStyleSetting["problemNumSuffix"].ToString();
            JsonObject jsonProblemShowSetting = (pPaperFormat["problemRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            string answerBlanks = jsonProblemShowSetting["rightAnswerBlanks"].ToString();
            string orderNum = jsonProblemShowSetting["orderNum"].ToString();
            bool showTestPaper = Convert.ToBoolean(pPaperFormat["isShowTestPaper"]);
            string styles = "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            StringBuilder sb = new StringBuilder();
            if(showTestPaper)
            {
                sb.Append("<div id=\"_testPaper\">");
            }else
            {
                sb.Append("<div id=\"_testPaper\" style=\"display:none;\">");
            }
            sb.Append("<div><br /><br /><br /><br /><br /><br /></div>");
            string titleHtml = GetTitleRegionSetting(paper, pPaperFormat);
            sb.AppendLine(titleHtml);
            sb.Append("<div style=\"text-align:center; font-size:16px;line-height:150%;font-weight:600\">---------答卷纸---------</div>");
            string tableHtml = CreateTable(table_Partitioninfo, pPaperFormat);
            sb.AppendLine(tableHtml);//生成HTML表格
            int problemIndex = 1;
            int index = 1;
            int curPatitionID = 0;
            int partition_no = 0;
            foreach (KeyValuePair<int, Nature.Model.Test.ProblemCache> p in problems)
            {
                Nature.Model.Test.ProblemCache problem = p.Value;
                if(problem.IsGroup)
                {
                    continue;
                }
                if (problem.PartitionID != curPatitionID)
                {
                    if(curPatitionID >0 )
                    {
                        sb.Append("</div>");
                    }
                    partition_no++;
                    string partitionRegion = GetPartitionRegion(problem.PartitionID, partition_no, table_Partitioninfo,pPaperFormat);
                    problemIndex = 1;
                    sb.AppendLine(partitionRegion);
                    // Each partition's items sit in their own _testChoices div, which the next
                    // partition change closes.
                    sb.Append("<div class=\"_testChoices\" style=\"" + styles + "\">");
                }
                curPatitionID = problem.PartitionID;
                string problemNo = "";
                int j = index;
                if (orderNum == "2")
                {
                    j = problemIndex;
                }

                if (j < 10)
                {
                    problemNo = "&ensp;"+ j.ToString();
                }else
                {
                    problemNo = j.ToString();
                }
                if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                {
                    sb.Append("<label><span>" + problemNo + "</span><span>" + numSuffix + "</span><span>");
                    int subCount = 0;
                    if(problem.PartitionExt.ShareGroup)
                    {
                        int groupID = problem.GroupID * -1;
                        subCount = problems[groupID].Subs.Count;
                    }else
                    {
                        subCount = problem.Subs.Count;
                    }
                    for (int k = 0; k < subCount; k++)
                    {
                        sb.Append("[" + Convert.ToChar(65+k) + "]");
                    }
                    //colCount:选择题每行几道题目
                    int colCount = 4;
                    // Choice items go four to a line in this layout.
                    if (problemIndex % colCount != 0)
                    {
                        sb.Append("&ensp;&ensp;");
                    }
                    sb.Append("</span></label>");
                    if(problemIndex % colCount == 0)
                    {
                        sb.Append("<br />");
                    }
                }else if(problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN)
                { 
                    sb.Append("<label><span>" + problemNo + "</span><span>" + numSuffix + "</span><span>");
                    if(problemIndex % 5 != 0)
                    {
                        sb.Append("&ensp;&ensp;&ensp;&ensp;");
                    }
                    sb.Append("</span></label>");
                    if(problemIndex % 5 == 0 )
                    {
                        sb.Append("<br />");
                    }
                } else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_FB)
                {
                    sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                    sb.Append("<div style=\"" + styles + "\"><span>" + problemNo + "</span><span>" + numSuffix + "</span>");
                    string key = problem.Keys[0];
                    string strKeyDisplay = "";
                    int keyno = 0;
                    foreach (string strKey in problem.Keys)
                    {
                        string strAnswerLine = "__";
                        string strKeyView = strKey;
                        for (int m = 0; m < strKeyView.Length; m++)
                        {
                            if (strKeyView[m] > 128) //如果是汉字，则将空行数量多加一倍，因为无法自动换行。
                            {
                                strAnswerLine += "__";
                            }
                            else
                            {
                                strAnswerLine += "_";
                            }
                        }
                        keyno++;
                        strKeyDisplay += "<span>" + strAnswerLine + ((keyno == problem.Keys.Count) ? "。" : "、") + "</span>";
                    }
                    sb.Append(strKeyDisplay);
                    sb.Append("</div></div>");// _answerRegion  testPaperAnswer

                }
                else
                {
                    sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                    sb.Append("<div style=\"" + styles + "\"><span>" + problemNo + "</span><span>" + numSuffix + "</span></div>");
                    string key = problem.Keys[0];
                    sb.Append(" <div class=\"_answerRegion\">");
                    // Example: a 30-character key gives 30 / 40 + 1 = 1 interval, so blanks "2"
                    // give 2 line breaks and "1.5" gives 2 after rounding up.
                    int breakIntervals = key.Length / 40 + 1;
                    if (answerBlanks != "" && answerBlanks != "0")
                    {
                        int breakLines = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(answerBlanks) * Convert.ToDouble(breakIntervals)));
                        for (int breakKey = 0; breakKey < breakLines; breakKey++)
                        {
                            sb.Append("<br>");
                        }
                    }
                    sb.Append("</div>");
                    sb.Append("</div>");
                }
                problemIndex++;
                index++;  
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// 返回参考答案
        /// </summary>
        /// <param name="problems"></param>
        /// <param name="list_orders"></param>
        /// <param name="titleRegion"></param>
        /// <param name="table_Partitioninfo"></param>
        /// <param name="paperFormatJson"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        static string GetFormatAnswerHtml(Dictionary<int, Nature.Model.Test.ProblemCache> problems,List<int> list_orders, string titleRegion,DataTable table_Partitioninfo, JsonObject paperFormatJson, string mode)
        {
            string format = String.Empty;
            if ("export".Equals(mode))
            {
                format = "png";
            }
            JsonObject problemStyleSetting = ((paperFormatJson["problemRegionSetting"] as JsonObject)["styleSetting"] as JsonObject);

            string problemFontSize =problemStyleSetting["fontSize"].ToString();
            string problemFontFamily =problemStyleSetting["fontFamily"].ToString();
            JsonObject problemShowSetting = (paperFormatJson["problemRegionSetting"]   as JsonObject)["showSetting"] as JsonObject;
           string orderNum = problemShowSetting["orderNum"].ToString();
            string problemNumSuffix =problemStyleSetting["problemNumSuffix"].ToString();
                string problemStyles = "font-size:" + problemFontSize + "px;font-family:" + problemFontFamily + ";";
                JsonObject partitionStyleSetting =(paperFormatJson["partitionRegionSetting"]as JsonObject )["styleSetting"]as JsonObject;
                string partitionFontSize =partitionStyleSetting["fontSize"].ToString();
                string partitionFontFamily = partitionStyleSetting["fontFamily"].ToString();
                string numSuffix = partitionStyleSetting["numSuffix"].ToString();
                string fontWeight = partitionStyleSetting["fontWeight"].ToString();
                JsonObject partitionShowSetting =(paperFormatJson["partitionRegionSetting"]as JsonObject )["showSetting"] as JsonObject;
                string isShowType = partitionShowSetting["isShowType"].ToString();
                string isShowScore = partitionShowSetting["isShowScore"].ToString();
                string isShowHelp = partitionShowSetting["isShowHelp"].ToString();
                string partitionOrderNum =partitionShowSetting["orderNum"].ToString();

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(titleRegion);
                sb.Append("<div style=\"text-align:center; font-size:16px;line-height:150%;font-weight:600\">---------参考答案---------</div>");
                sb.Append("<div style=\"line-height:30px;\">");

                // cur_index restarts at each partition, while order_index counts across the whole
                // paper. orderNum "1" prints order_index; other values print cur_index. Skipped
                // IDs and group entries advance neither counter.
                int curPatitionID = 0;
                int cur_index = 1;
                int order_index = 1;
                sb.Append("<div class=\"_answerChoices\" style=\"" + problemStyles + "\">");
                int pNumber = 0;
                foreach (int orderedID in list_orders)
                {
                    if (!problems.ContainsKey(orderedID))
                    {
                        Logger.Log(Logger.LEVEL.NORMAL, "GetFormatAnswerHtml", "找不到小题" + orderedID);
                        continue;
                    }
                    Nature.Model.Test.ProblemCache problem = problems[orderedID];
                    if(problem.IsGroup)
                    {
                        continue;
                    }
                    if (problem.PartitionID != curPatitionID)
                    {
                        pNumber++;
                        string partitionRegion = GetPartitionRegion(problem.PartitionID, pNumber, table_Partitioninfo,paperFormatJson);
                        cur_index = 1;
                        sb.AppendLine(partitionRegion);
                        
                    }
                    curPatitionID = problem.PartitionID;
                        if(problem.PartitionExt == null)
                        {
                            Console.WriteLine(problem.ProblemID);
                        }
                        if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                        {
                            sb.Append("<label style='padding:0;margin:0;'><span>");
                            string problemNo = "";
                            if (orderNum == "1")
                            {
                                problemNo = (order_index < 10 ? "&ensp;" : "") + order_index.ToString();
                            }
                            else
                            {
                                problemNo = (cur_index < 10 ? "&ensp;" : "") + cur_index.ToString();
                            }
                            sb.Append(problemNo);
                            sb.Append("</span><span>" + problemNumSuffix + "</span><span>");
                        // Problems whose Type is MultipleChoice or MultipleCorrection go through
                        // GetImageKeys, which may render letters as images. Other problems in a
                        // choice partition show GetDisplayAnswer's text for the first key.
                        if (problem.Type == (int)Nature.Model.QuestionType.MultipleChoice || problem.Type == (int)Nature.Model.QuestionType.MultipleCorrection)
                        {
                            sb.Append(GetImageKeys(problem, Convert.ToDouble(problemFontSize), format) + "</span></label>");
                        }
                        else
                        {
                            sb.Append(GetDisplayAnswer(problem.Keys[0], problem.Type) + "</span></label>");
                        }
                            // BT_MC partitions break after every 5th answer and BT_SC partitions
                            // after every 10th. Between breaks, BT_MC entries are padded with 9
                            // minus the key length en spaces, so "0,2" (length 3) gets 6 and
                            // "0,1,2,3" gets 2. Other entries get two en spaces.
                            if (cur_index % 5 == 0 && problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)//可以修改分隔数
                            {
                                sb.Append("<br/>");
                            }
                            else if(cur_index % 10 == 0 && problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC)
                            {
                                sb.Append("<br/>");
                            }
                        else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                        {
                            for (int m = 0; m < 9 - problem.Keys[0].Length; m++)
                            {
                                sb.Append("&ensp;");
                            }
                        }
                        else
                            {
                                sb.Append("&ensp;&ensp;");
                            }
                        }
                        else
                        {
                            // Several keys are joined with a full-width semicolon and four en
                            // spaces, each cleaned by ClearBlankAndNbsp. A single key is shown as
                            // stored.
                            string setKey = problem.Keys[0];
                            if (problem.Keys.Count > 1)
                            {
                                setKey = String.Empty;
                                for (int j = 0; j < problem.Keys.Count; j++)
                                {
                                    setKey += ClearBlankAndNbsp(problem.Keys[j]);
                                    if (j != problem.Keys.Count - 1)
                                    {
                                        setKey += "；";
                                        setKey += "&ensp;&ensp;&ensp;&ensp;";
                                    }
                                }
                            }
                            sb.Append("<label><span>");
                        if (orderNum == "1")
                        {
                            // PadLeft(2) pads one-digit numbers with an ordinary space.
                            sb.Append(order_index.ToString().PadLeft(2));
                        }
                        else
                        {
                            sb.Append(cur_index.ToString().PadLeft(2));
                        }
                        sb.Append("</span><span>" +problemNumSuffix + "</span><span>");
                            // BT_YN answers show √ or × (A or B under BBPlugin) through
                            // GetDisplayAnswer, ten to a line. Every other type ends its line and
                            // adds a 解析 line when a description exists.
                            if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN)
                            {
                                sb.Append(GetDisplayAnswer(problem.Keys[0], problem.Type) + "</span></label>");
                                if (cur_index % 10 == 0)
                                {
                                    sb.Append("<br/>");
                                }
                                else
                                {
                                    sb.Append("&ensp;&ensp;");
                                }
                            }
                            else
                            {
                                sb.Append("&ensp;&ensp;" + setKey + "</span></label><br/>");
                                if (!string.IsNullOrEmpty(problem.Description))
                                {
                                    sb.Append("解析：" + problem.Description + "<br/>");
                                }
                            }
                        }
                        cur_index ++;
                   
                    order_index ++;
                }
                return sb.ToString();
        }

        /// <summary>
        /// 统计分区显示需要的信息。
        /// </summary>
        /// <param name="problems"></param>
        /// <returns></returns>
        private static DataTable StatPartitionInfo(Dictionary<int, Nature.Model.Test.ProblemCache> problems)
        {
            // Summarises each partition in one DataTable row: ID, sequence Index, name, help
            // texts, problem count, total mark, common per-problem mark and common per-blank mark.
            // It walks the problems in dictionary order and closes a row whenever the partition ID
            // changes, so it relies on each partition's problems being adjacent. An empty map, or
            // one holding only group entries, leaves the final Select with no rows, and indexing
            // it throws.
            DataTable table_Partition = new DataTable();
            table_Partition.Columns.Add("PartitionID", typeof(int));
            table_Partition.Columns.Add("Index", typeof(int));
            table_Partition.Columns.Add("PartitionName");
            table_Partition.Columns.Add("ProblemCount", typeof(int));
            table_Partition.Columns.Add("TotalMark",typeof(decimal));
            table_Partition.Columns.Add("ProblemMark",typeof(decimal));
            table_Partition.Columns.Add("BlankMark",typeof(decimal));
            table_Partition.Columns.Add("Help");
            table_Partition.Columns.Add("CustomHelp");

            int lastPartitionID = 0;
            int currentCount = 0;
            decimal currentTotalMark =0;
            decimal currentSubjectMark =0;
            decimal currentBlankMark = 0;
            int currentPatitionIndexID = 0;
            foreach (KeyValuePair<int, Nature.Model.Test.ProblemCache> p in problems)
            {
                Nature.Model.Test.ProblemCache problem = p.Value;
                if(problem.IsGroup)
                {
                    continue;
                }
                if (problem.PartitionID != lastPartitionID)
                {
                    if (lastPartitionID > 0) //开始一个新的分区，更新上一个分区的试题数量信息
                    {
                        DataRow dr = table_Partition.Select("PartitionID=" + lastPartitionID)[0];
                        dr["ProblemCount"] = currentCount;
                        dr["TotalMark"] = currentTotalMark;
                        dr["ProblemMark"] = currentSubjectMark;
                        dr["BlankMark"] = currentBlankMark;
                    }
                    // Index numbers partitions 1, 2, 3 and so on, in the order they are met.
                    // GetPartitionRegion and CreateTable print it through Num2Cn.ConvertToZhCN.
                    currentPatitionIndexID++;
                    DataRow newDR = table_Partition.NewRow();
                    newDR["PartitionID"] = problem.PartitionID;
                    newDR["Index"] = currentPatitionIndexID;
                    try
                    {
                        newDR["PartitionName"] = problem.PartitionName;
                        newDR["Help"] = problem.PartitionExt.Help;
                        newDR["CustomHelp"] = problem.PartitionExt.CustomHelp;
                        table_Partition.Rows.Add(newDR);
                    }catch(Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.NORMAL,"StatPartitionInfo调试", "ProblemID："+problem.ProblemID);
                        Logger.Log(Logger.LEVEL.NORMAL, "StatPartitionInfo调试", "PartID:"+problem.PartitionID+ "PartName:"+problem.PartitionName);
                        Logger.Log(Logger.LEVEL.NORMAL, "StatPartitionInfo调试", "PartitionExt:" + ((problem.PartitionExt==null)?"NULL":problem.PartitionExt.ToString()));
                        Logger.Log(Logger.LEVEL.NORMAL, "StatPartitionInfo调试", "Help:" + problem.PartitionExt.Help);
                        Logger.Log(Logger.LEVEL.NORMAL, "StatPartitionInfo调试", "CustomHelp:" + problem.PartitionExt.CustomHelp);
                        throw ex;
                    }
                    currentCount = 0;
                    currentTotalMark = 0;
                    currentSubjectMark = 0;
                    currentBlankMark = 0;
                }
                // currentCount and the total include every non-group problem of the partition.
                currentCount++;
                currentTotalMark += problem.Mark;
                //更新PartitionID属性
                lastPartitionID = problem.PartitionID;

                //更新试题分值属性
                if (currentSubjectMark== 0)
                {
                    // ProblemMark holds the common mark, or -1 once two marks differ. The -1
                    // stays, because the comparison applies only while the value is positive.
                    // Example: marks 2, 2, 2 keep 2; marks 2, 3 give -1.
                    currentSubjectMark = problem.Mark;
                }
                else if (currentSubjectMark > 0 && currentSubjectMark != problem.Mark)
                {
                    currentSubjectMark = -1;
                }
                //更新空格分值属性
                if(problem.Type == (int)Nature.Model.QuestionType.FillBlank)
                {
                    // For fill-blank problems the per-blank mark is the mark divided by the number
                    // of keys, or 1 when there are no keys. Values more than 0.01 apart set the
                    // partition to -1. Example: 4 points over 2 blanks gives 2 per blank, matching
                    // a 6-point problem with 3 blanks.
                    decimal blankMark;
                    blankMark = default(decimal);
                    if ( problem.Keys.Count>0)
                    {
                        blankMark = Convert.ToDecimal(problem.Mark) / (decimal)problem.Keys.Count;
                    }
                    else
                    {
                        //解决程序不报错
                        blankMark = 1;
                    }
                    if(currentBlankMark ==0)
                    {
                        currentBlankMark = blankMark;
                    }else if(Math.Abs(currentBlankMark-blankMark) >0.01M)
                    {
                        currentBlankMark = -1;
                    }
                }
            }
            // No later partition change closes the last partition, so its totals are written here
            // after the loop.
            DataRow drLast = table_Partition.Select("PartitionID=" + lastPartitionID)[0];
            drLast["ProblemCount"] = currentCount;
            drLast["TotalMark"] = currentTotalMark;
            drLast["ProblemMark"] = currentSubjectMark;
            drLast["BlankMark"] = currentBlankMark;
            return table_Partition;

        }
        /// <summary>
        /// 得到试题分区HTML代码
        /// </summary>
        /// <param name="partitionID"></param>
        /// <param name="partition_no"></param>
        /// <param name="table_PartitionInfo"></param>
        /// <param name="printFormatJson"></param>
        /// <returns></returns>
        static string GetPartitionRegion(int partitionID, int partition_no, DataTable table_PartitionInfo, JsonObject printFormatJson)
        {
            // Writes one partition's header: an opening _partition div, an optional score table,
            // and a _desc line. The line holds the numeral, the type name, and either the custom
            // help or generated score text plus help. The table goes before the description unless
            // docker is "bottom", in which case it follows. Left and right dockers float the table
            // and pad the description. Under EVLARIOPlugin there is no leading table, and the
            // description starts with an image.
            string pluginName = ConfigManager.GetConfig("PluginName");
            StringBuilder sb = new StringBuilder();
            JsonObject partitionTableSetting = (printFormatJson["partitionRegionSetting"] as JsonObject)["partitionTableSetting"] as JsonObject;
            string docker = "top";
            if (partitionTableSetting.ContainsKey("docker"))
            {
                docker = partitionTableSetting["docker"].ToString();
            }
            string rowHeaders = "";
            if (partitionTableSetting.ContainsKey("rowHeaders"))
            {
                rowHeaders = partitionTableSetting["rowHeaders"].ToString();
            }
            bool tablePartitionIsShow = false;//划分区域后而创建的分区分数段表
            tablePartitionIsShow = Convert.ToBoolean(partitionTableSetting["isShow"]);
            string pstyle = "";

            sb.AppendLine("<div class=\"_partition\" partitionID=\"" + partitionID + "\">");
            //针对HTSGPlugin生成桌贴 生成分数段评分表
            if (!docker.Equals("bottom") && !("EVLARIOPlugin".Equals(pluginName)))
            {
                string containerStyle = "";//分数段评分表样式
                if (docker.Equals("left"))
                {
                    //需要控制元素宽度
                    containerStyle = "float:" + docker;
                    pstyle = "margin-top:10px;margin-bottom:10px;padding-top:5px;padding-bottom:5px;";
                }
                if (docker.Equals("right"))
                {
                    containerStyle = "float:" + docker;
                    pstyle = "margin-top:25px;margin-bottom:18px;padding-top:25px;padding-bottom:18px;";
                }
                // When partitionTableSetting.isShow is false, the table is still emitted but
                // hidden, and the extra description padding is dropped.
                if (!tablePartitionIsShow)
                {
                    containerStyle += "display:none;";
                    pstyle = "";
                }
                sb.AppendLine("<div class=\"_partitionScoreTable\" style=\"" + containerStyle + "\" >" + GetProblemTable(partitionTableSetting) + "</div>");
            }
            //获取分区样式
            JsonObject partitionStyleSetting = (printFormatJson["partitionRegionSetting"] as JsonObject)["styleSetting"] as JsonObject;
            string fontSize = partitionStyleSetting["fontSize"].ToString();
            string fontFamily = partitionStyleSetting["fontFamily"].ToString();
            string fontWeight = partitionStyleSetting["fontWeight"].ToString();
            pstyle = pstyle + "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            if (fontWeight == "bold")
            {
                pstyle += "font-weight:600;";
            }
            //分区显示设置
            JsonObject partitionShowSetting =  (printFormatJson["partitionRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            // A stat row must exist for this partition ID; with no row, indexing the empty Select
            // result throws.
            DataRow rows_Detail = table_PartitionInfo.Select("PartitionID=" + partitionID)[0];
            string partition_help = "";
            //分区类型
            if (Convert.ToBoolean(partitionShowSetting["isShowType"]))
            {
                partition_help += "<span>" + rows_Detail["PartitionName"].ToString() + "</span>";
            }
            //分区自定义帮助信息
            string partitionCustomHelp = ((DBUtil.DB2Value(rows_Detail["CustomHelp"],"")).ToString());
            if (!string.IsNullOrEmpty(partitionCustomHelp))
            {
                if(partitionCustomHelp.StartsWith("(")|| partitionCustomHelp.StartsWith("（"))
                {
                    partition_help += partitionCustomHelp;
                }else
                {
                    partition_help += "（" +partitionCustomHelp + "）";
                }
                Logger.Log(Logger.LEVEL.NORMAL, "PaperPreviewManager调试", "找到");
            }else
            {
                //统计信息
                if (Convert.ToBoolean(partitionShowSetting["isShowScore"]))
                {
                    // Score text prefers the per-blank mark, then the per-problem mark. It
                    // includes the problem count (except under MELROREXPlugin) and the total when
                    // that is positive. Example: ten 2-point problems give （共10小题，每题2分，共20分）. A -1
                    // stored for mixed marks fails the positive checks and is left out.
                    string blankMarkStr = string.Empty;
                    if(!string.IsNullOrEmpty((DBUtil.DB2Value(rows_Detail["BlankMark"],"")).ToString()))
                    {
                        decimal blankMark = Convert.ToDecimal(rows_Detail["BlankMark"]);
                        blankMarkStr =blankMark > 0 ?  "每空" + blankMark + "分，" : "";
                    }
                    partition_help += "<span>（<span>";
                    if (!("MELROREXPlugin".Equals(pluginName)))
                    {
                        partition_help += "共" + rows_Detail["ProblemCount"].ToString() + "小题，";
                    }
                    //优先显示每空分值
                    if(!string.IsNullOrEmpty(blankMarkStr))
                    {
                        partition_help += blankMarkStr;
                    }else if (Convert.ToInt32(DBUtil.DB2Value(rows_Detail["ProblemMark"],0)) > 0)
                    {
                        partition_help += "每题" + Convert.ToDecimal(rows_Detail["ProblemMark"]) + "分，";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(rows_Detail["TotalMark"], 0))  > 0)
                    {
                        partition_help += "共" + Convert.ToInt32(rows_Detail["TotalMark"]) + "分）</span>";
                    }
                }
                //帮助文字
                if (Convert.ToBoolean(partitionShowSetting["isShowHelp"]))
                {
                    // Non-empty help text is wrapped in ASCII parentheses inside a partition_help
                    // span.
                    string help_partition = rows_Detail["Help"].ToString();
                    if (!string.IsNullOrEmpty(help_partition))
                    {
                        string endChar= help_partition.Substring(help_partition.Length -1);
                        help_partition = "(" + help_partition + ((!"。".Equals(endChar) && ".".Equals(endChar))?"。":"")+ ")";
                    }
                    partition_help += "<span class='partition_help'>" + help_partition + "</span>";
                }
                partition_help += "</span>";
            }

                sb.AppendLine("<div class=\"_desc\" style=\"line-height:150%;" + pstyle + "\">");
            //针对HTSGPlugin生成桌贴 小题类型图片
            if("EVLARIOPlugin".Equals(pluginName))
            {
                // Under EVLARIOPlugin the description starts with a fixed image from the Template
                // folder. A root application path "/" becomes empty, so the URL does not start
                // with a double slash.
                string appPath = System.Web.HttpContext.Current.Request.ApplicationPath;
                if (appPath.Equals("/"))
                {
                    appPath = "";
                }
                sb.AppendLine("<img src=\"" + appPath + "/Template/partition_table.png\">");
            }
                // The visible number comes from the Index column, converted by
                // Num2Cn.ConvertToZhCN and followed by 、.
                sb.AppendLine("<span class=\"_partitionNo\">" + Num2Cn.ConvertToZhCN(rows_Detail["Index"].ToString()) + "</span><span>、</span>" + partition_help + " </div>");
            // With docker "bottom", the score table comes after the description.
            if (docker.Equals("bottom"))
            {
                sb.AppendLine("<div class=\"_partitionScoreTable\" >" + GetProblemTable(partitionTableSetting) + "</div>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Variant of GetPartitionRegion used by the _BB answer sheet. It writes the same score and
        /// help text in a p element, without the bottom-docked table or the plugin image.
        /// </summary>
        static string GetPartitionRegion_BB(int partitionID, int partition_no, DataTable table_PartitionInfo, JsonObject printFormatJson)
        {
            string pluginName = ConfigManager.GetConfig("PluginName");
            StringBuilder sb = new StringBuilder();
            JsonObject partitionTableSetting = (printFormatJson["partitionRegionSetting"] as JsonObject)["partitionTableSetting"] as JsonObject;
            string docker = "top";
            if (partitionTableSetting.ContainsKey("docker"))
            {
                docker = partitionTableSetting["docker"].ToString();
            }
            string rowHeaders = "";
            if (partitionTableSetting.ContainsKey("rowHeaders"))
            {
                rowHeaders = partitionTableSetting["rowHeaders"].ToString();
            }
            bool tablePartitionIsShow = false;//划分区域后而创建的分区分数段表

            string pstyle = "";

            sb.AppendLine("<div class=\"_partition\" partitionID=\"" + partitionID + "\">");
            //针对HTSGPlugin生成桌贴 生成分数段评分表
            if (!docker.Equals("bottom") && !("EVLARIOPlugin".Equals(pluginName)))
            {
                string containerStyle = "";//分数段评分表样式
                if (docker.Equals("left"))
                {
                    //需要控制元素宽度
                    containerStyle = "float:" + docker;
                    pstyle = "margin-top:10px;margin-bottom:10px;padding-top:5px;padding-bottom:5px;";
                }
                if (docker.Equals("right"))
                {
                    containerStyle = "float:" + docker;
                    pstyle = "margin-top:25px;margin-bottom:18px;padding-top:25px;padding-bottom:18px;";
                }
                if (!tablePartitionIsShow)
                {
                    containerStyle += "display:none;";
                    pstyle = "";
                }
                sb.AppendLine("<div class=\"_partitionScoreTable\" style=\"" + containerStyle + "\" >" + GetProblemTable(partitionTableSetting) + "</div>");
            }
            //获取分区样式
            JsonObject partitionStyleSetting = (printFormatJson["partitionRegionSetting"] as JsonObject)["styleSetting"] as JsonObject;
            string fontSize = partitionStyleSetting["fontSize"].ToString();
            string fontFamily = partitionStyleSetting["fontFamily"].ToString();
            string fontWeight = partitionStyleSetting["fontWeight"].ToString();
            pstyle = pstyle + "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            if (fontWeight == "bold")
            {
                pstyle += "font-weight:600;";
            }
            //分区显示设置
            JsonObject partitionShowSetting = (printFormatJson["partitionRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            DataRow rows_Detail = table_PartitionInfo.Select("PartitionID=" + partitionID)[0];
            string partition_help = "";
            //分区类型
            if (Convert.ToBoolean(partitionShowSetting["isShowType"]))
            {
                partition_help += "<span>" + rows_Detail["PartitionName"].ToString() + "</span>";
            }
            //分区自定义帮助信息
            string partitionCustomHelp = ((DBUtil.DB2Value(rows_Detail["CustomHelp"], "")).ToString());
            if (!string.IsNullOrEmpty(partitionCustomHelp))
            {
                if (partitionCustomHelp.StartsWith("(") || partitionCustomHelp.StartsWith("（"))
                {
                    partition_help += partitionCustomHelp;
                }
                else
                {
                    partition_help += "（" + partitionCustomHelp + "）";
                }
                Logger.Log(Logger.LEVEL.NORMAL, "PaperPreviewManager调试", "找到");
            }
            else
            {
                //统计信息
                if (Convert.ToBoolean(partitionShowSetting["isShowScore"]))
                {
                    string blankMarkStr = string.Empty;
                    if (!string.IsNullOrEmpty((DBUtil.DB2Value(rows_Detail["BlankMark"], "")).ToString()))
                    {
                        decimal blankMark = Convert.ToDecimal(rows_Detail["BlankMark"]);
                        blankMarkStr = blankMark > 0 ? "每空" + blankMark + "分，" : "";
                    }
                    partition_help += "<span>（<span>";
                    if (!("MELROREXPlugin".Equals(pluginName)))
                    {
                        partition_help += "共" + rows_Detail["ProblemCount"].ToString() + "小题，";
                    }
                    //优先显示每空分值
                    if (!string.IsNullOrEmpty(blankMarkStr))
                    {
                        partition_help += blankMarkStr;
                    }
                    else if (Convert.ToInt32(DBUtil.DB2Value(rows_Detail["ProblemMark"], 0)) > 0)
                    {
                        partition_help += "每题" + Convert.ToDecimal(rows_Detail["ProblemMark"]) + "分，";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(rows_Detail["TotalMark"], 0)) > 0)
                    {
                        partition_help += "共" + Convert.ToInt32(rows_Detail["TotalMark"]) + "分）</span>";
                    }
                }
                //帮助文字
                if (Convert.ToBoolean(partitionShowSetting["isShowHelp"]))
                {
                    string help_partition = rows_Detail["Help"].ToString();
                    if (!string.IsNullOrEmpty(help_partition))
                    {
                        string endChar = help_partition.Substring(help_partition.Length - 1);
                        help_partition = "(" + help_partition + ((!"。".Equals(endChar) && ".".Equals(endChar)) ? "。" : "") + ")";
                    }
                    partition_help += "<span class='partition_help'>" + help_partition + "</span>";
                }
                partition_help += "</span>";
            }

                sb.AppendLine("<p class=\"_desc\" style=\"line-height:150%;" + pstyle + "\">");
            sb.AppendLine("<span class=\"_partitionNo\">" + Num2Cn.ConvertToZhCN(rows_Detail["Index"].ToString()) + "</span><span>、</span>" + partition_help + " </p>");
            return sb.ToString();
        }

        /// <summary>
        /// Normalises HTML text for compact display. It trims whitespace, removes &amp;nbsp;
        /// entities at the start and end, turns &amp;nbsp; next to ASCII letters into spaces, and
        /// strips a leading &lt;p&gt; and a trailing &lt;/p&gt;. A null argument throws on Trim.
        /// </summary>
        private static string ClearBlankAndNbsp(string pContent)
        {
            //去掉句首，句末的空格，空格可能是多个空格组成。
            string opt_str = "(?is)^(&nbsp;)+|(&nbsp;)+$";
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(opt_str, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = re.Replace(pContent.Trim(), "");
            //在英文单词的前后，可能包含多个转义空格，应该替换为一个空格
            opt_str = "(?is)[a-zA-Z](?<regname>&nbsp;+)|(?<regname>&nbsp;+)[a-zA-Z]";
            // In this pattern + applies only to the semicolon, so each match captures one &nbsp;
            // next to a letter. string.Replace then swaps every occurrence of that text in the
            // whole string, so one letter-adjacent entity turns all matching &nbsp; entities into
            // spaces.
            re = new System.Text.RegularExpressions.Regex(opt_str, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection mc = re.Matches(pContent);
            foreach (System.Text.RegularExpressions.Match ma in mc)
            {
                pContent = pContent.Replace(ma.Groups["regname"].Value, " ");
            }
            // Only the outermost tags are removed: "<p>a</p><p>b</p>" becomes "a</p><p>b".
            opt_str = "(?is)^(<p>)+|(</p>)+$";
            re = new System.Text.RegularExpressions.Regex(opt_str, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            pContent = re.Replace(pContent, "");
            return pContent;
        }
        /// <summary>
        /// 获取字串的长度。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="font_size"></param>
        /// <returns></returns>
        public static int GetWordDLength(string text,double font_size)
        {
            //计算图片长度，将图片转换为两个文字
            System.Text.RegularExpressions.Regex rex_images = new System.Text.RegularExpressions.Regex("<(img|embed|video|audio|bgsound|object)\\b[^<>]*?\\bwidth[\\s\\t\\r\\n]*=[\\s\\t\\r\\n]*[\"']?[\\s\\t\\r\\n]*(?<iwidth>[^\\s\\t\\r\\n\"'<>]*)[^<>]*?/?[\\s\\t\\r\\n]*>");
            // Estimates display width in half-width units. After PROBLEMLoader.ProblemHtmlOutLine
            // and NoHTML and removal of the <图片> and <公式> placeholders, each character below code
            // 127 counts 1 and every other character counts 2. Media tags with a numeric width
            // attribute add ceil(width × 2 / font_size). Example: "ab中" counts 4, and an image of
            // width 140 at size 14 adds 20. Widths such as "100px" fail to parse and add nothing.
            System.Text.RegularExpressions.MatchCollection mc_images = rex_images.Matches(text);
            int imageCharWidth = 0;
            foreach (var m_image in mc_images)
            {
                string width = ((System.Text.RegularExpressions.Match)m_image).Groups["iwidth"].Value.ToString();
                int imageWidth;
                if (!string.IsNullOrEmpty(width) && int.TryParse(width, out imageWidth))
                {
                    imageCharWidth += imageWidth;
                }
            }
            string problem_noHtml = PROBLEMLoader.ProblemHtmlOutLine(text);//正文中html不计数
            problem_noHtml = PROBLEMLoader.NoHTML(problem_noHtml);
            problem_noHtml = problem_noHtml.Replace("<图片>", "");
            problem_noHtml = problem_noHtml.Replace("<公式>", "");
            double size = 0;
            //循环字符串
            for (int i = 0; i < problem_noHtml.Length; i++)
            {
                if (Convert.ToInt32(problem_noHtml[i]) < 127)
                {
                    size++;
                }
                else
                {
                    size = size + 2;
                }
            }
            //图片宽度
            size = size + Math.Ceiling(Convert.ToDouble(imageCharWidth)*2/font_size);
            return Convert.ToInt32(size);
        }
        private static string GetProblemTable(JsonObject jsonPartTableSetting)
        {
            string rowHeaders = "";
            string columnHeaders = "";

            if (jsonPartTableSetting.ContainsKey("docker"))
            {
                string docker = jsonPartTableSetting["docker"].ToString();
            }
            if (jsonPartTableSetting.ContainsKey("rowHeaders"))
            {
                rowHeaders = jsonPartTableSetting["rowHeaders"].ToString();
            }
            if (jsonPartTableSetting.ContainsKey("colHeaders"))
            {
                columnHeaders = jsonPartTableSetting["colHeaders"].ToString();
            }
            string fontFamily = jsonPartTableSetting["fontFamily"].ToString();
            string fontSize = jsonPartTableSetting["fontSize"].ToString();
            if (string.IsNullOrEmpty(rowHeaders))
            {
                rowHeaders = "得　分";
            }
            string[] row = rowHeaders.Split(',');
            string[] col = columnHeaders.Split(',');
            StringBuilder sb = new StringBuilder();

            sb.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-right:1px solid #000000;border-bottom:1px solid #000000;font-family:" + fontFamily + ";font-size:" + fontSize + "\">");
            if (!string.IsNullOrEmpty(columnHeaders))
            {
                sb.Append("<tr>");
                foreach (string c in col)
                {
                    sb.Append("<td style=\"border-left:1px solid #000000;border-top:1px solid #000000; text-align :center\" width=60 height=30>" + c + "</td>");
                }
                sb.Append("</tr>");
                sb.Append("<tr>");
                foreach (string r in col)
                {
                    sb.Append("<td style =\"border-left:1px solid #000000;border-top:1px solid #000000\" height=30 >&nbsp;</td>");
                }
                sb.Append("</tr>");
            }
            else
            {
                foreach (string r in row)
                {
                    sb.Append("<tr><td style=\"border-left:1px solid #000000;border-top:1px solid #000000; text-align :center\" width=60 height=30>" + r + "</td>");
                    sb.Append("<td style=\"border-left:1px solid #000000;border-top:1px solid #000000\" width=60 >&nbsp;</td></tr>");
                }

            }
            sb.Append("</table>");
            return sb.ToString();
        }
        /// <summary>
        /// Writes the title block: the login line, then the main title and the subtitle. The login
        /// line is left out entirely when hidden or when its orientation is vertical. The titles
        /// are always written and hidden with display:none when switched off. Both titles pass
        /// through TransMacroString; the login HTML does not.
        /// </summary>
        public static string GetTitleRegionSetting(Nature.Model.PAPER paper, JsonObject printFormatJson)
        {
            StringBuilder sb = new StringBuilder();
            JsonObject titleRegionSetting = printFormatJson["titleRegionSetting"] as JsonObject;
            JsonObject loginSetting = (titleRegionSetting["loginSetting"] as JsonObject);
            JsonObject mainTitleSetting = titleRegionSetting["mainTitleSetting"] as JsonObject;
            JsonObject subTitleSetting =  titleRegionSetting["subTitleSetting"] as JsonObject;
            string strTitle = (mainTitleSetting["strHtml"].ToString());

            string strSubTitle =  (subTitleSetting["strHtml"].ToString());

            bool mainTitle_IsShow = Convert.ToBoolean(mainTitleSetting["isShow"]);

            bool subTitle_IsShow = Convert.ToBoolean(subTitleSetting["isShow"]);


            string login_str = (loginSetting["strHtml"].ToString());
            string style = GetStyleString(loginSetting);
            style = "text-align:center;" + style;

            JsonObject titleLoginSetting = (printFormatJson["titleRegionSetting"] as JsonObject)["loginSetting"] as JsonObject;
            string logSettingOrientation = "";
            if(titleLoginSetting.ContainsKey("orientation"))
            {
                logSettingOrientation = titleLoginSetting["orientation"].ToString();
            }
            if (Convert.ToBoolean(titleLoginSetting["isShow"]) && logSettingOrientation != "vertical")
            {
                sb.Append("<div id=\"_loginRegion\" style=\"" + style + "\">" + login_str + "</div>");
            }

            style = GetStyleString(mainTitleSetting);
            style = "text-align:center;" + style;
            if (!mainTitle_IsShow)
            {
                style += "display:none;";
            }
            strTitle = TransMacroString(strTitle, paper);
            strSubTitle = TransMacroString(strSubTitle, paper);
            sb.Append("<div id=\"_mainTitle\" style=\"" + style + "\">" + strTitle + "</div>");
            style = GetStyleString( (titleRegionSetting["subTitleSetting"] as JsonObject));
            style = "text-align:center;margin-bottom:10px;" + style;
            if (!subTitle_IsShow)
            {
                style += "display:none;";
            }
            sb.Append("<div id=\"_subTitle\" style=\"" + style + "\">" + strSubTitle + "</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Replaces $…$ placeholders in a title with paper data. Paper.Description is read as
        /// comma-separated course IDs, mapped to course names joined by |. Unknown IDs are skipped,
        /// and a non-numeric entry throws FormatException. Example: "3,7" where only course 3
        /// exists yields that course's name alone. DateUsed must have a value, or the semester and
        /// date macros throw.
        /// </summary>
        public static string TransMacroString(string strTitle, Nature.Model.PAPER paper)
        {
            string pluginName = ConfigManager.GetConfig("PluginName");
            string courseStr = string.Empty;
            strTitle = strTitle.Replace("$试卷名称$", paper.Name);
            if (!string.IsNullOrEmpty(paper.Description))
            {
                string[] courses = paper.Description.Split(new char[] { ',' });
                List<Nature.Model.COURSE> listCourses = COURSEManager.GetAllCourses();
                string courseNameStr = string.Empty;
                for (int index = 0; index < courses.Length; index++)
                {
                    int courseid = Convert.ToInt32(courses[index]);
                    Nature.Model.COURSE tempC = listCourses.Find(c_temp => c_temp.CourseID == courseid);
                    if (tempC != null)
                    {
                        courseNameStr += (string.IsNullOrEmpty(courseNameStr) ? "" : "|") + tempC.Name;
                    }
                }
                courseStr = courseNameStr;
            }

            // Under BELSATOPlugin, the literal text "null" in ExtProperties counts as empty.
            // Otherwise its category, coursecode, target and grade fill four placeholders.
            if ("BELSATOPlugin".Equals(pluginName))
            {
                if ("null".Equals(paper.ExtProperties))
                {
                    paper.ExtProperties = "";
                }
                if (!string.IsNullOrEmpty(paper.ExtProperties))
                {
                    JsonObject pJson = new JsonObject(paper.ExtProperties);
                    strTitle = strTitle.Replace("$试卷类型$", pJson.getAttribute("category").ToString());
                    strTitle = strTitle.Replace("$科目代码$", pJson.getAttribute("coursecode").ToString());
                    strTitle = strTitle.Replace("$考试对象$", pJson.getAttribute("target").ToString());
                    strTitle = strTitle.Replace("$适用年级$", pJson.getAttribute("grade").ToString());
                }
            }
            else if ("BBPlugin".Equals(pluginName))
            {
                // Under BBPlugin, a coursename in ExtProperties replaces the course list built
                // above.
                if (!string.IsNullOrEmpty(paper.ExtProperties))
                {
                    JsonObject pJson = new JsonObject(paper.ExtProperties);
                    if (pJson.ContainsKey("coursename"))
                    {
                        courseStr = pJson.getAttribute("coursename").ToString();
                    }


                }
            }
            else if ("BRALELORPlugin".Equals(pluginName))
            {
                // Under BRALELORPlugin, missing ExtProperties still yields an empty JsonObject, so
                // the five placeholders are replaced with Util.GetString of whatever the object
                // holds.
                JsonObject pJson = new JsonObject();
                if (!string.IsNullOrEmpty(paper.ExtProperties))
                {
                    pJson = new JsonObject(paper.ExtProperties);
                }
                strTitle = strTitle.Replace("$试卷编号$", Util.GetString(pJson.getAttribute("bralelor_papercode")));
                strTitle = strTitle.Replace("$考核方式$", Util.GetString(pJson.getAttribute("bralelor_examtype")));
                strTitle = strTitle.Replace("$试卷类型$", Util.GetString(pJson.getAttribute("bralelor_paperabc")));
                strTitle = strTitle.Replace("$考试形式$", Util.GetString(pJson.getAttribute("bralelor_method")));
                strTitle = strTitle.Replace("$考试性质$", Util.GetString(pJson.getAttribute("bralelor_category")));
            }
            strTitle = strTitle.Replace("$课程名称$", courseStr);
            strTitle = strTitle.Replace("$学期$", GetSemesterName(paper.DateUsed.Value));
            // The first time placeholder is matched together with its leading space, which
            // disappears with it. Both time placeholders take TimeAllocated.
            strTitle = strTitle.Replace(" $考试总时长$", Convert.ToString(paper.TimeAllocated));
            strTitle = strTitle.Replace("$考试总时间$", Convert.ToString(paper.TimeAllocated));
            strTitle = strTitle.Replace("$考试日期$", paper.DateUsed.Value.ToString("yyyy-MM-dd HH:mm"));

            return strTitle;
        }

        /// <summary>
        /// 得到设置对象基础设置的CSS设置。
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static string GetStyleString(JsonObject setting)
        {
            // Turns a setting's font keys into CSS. Family and size carry !important, size gets
            // px, and any fontWeight key yields font-weight:600. Absent keys add nothing, so an
            // empty setting gives an empty string.
            string styles = "";
            if (setting.ContainsKey("fontFamily"))
            {
                styles += "font-family:" + setting["fontFamily"].ToString() + "!important;";
            }
            if (setting.ContainsKey("fontWeight"))
            {
                string fontWeight = "600";
                if (setting["fontWeight"].ToString() == "bold")
                {
                    fontWeight = "600";
                }
                styles += "font-weight:" + fontWeight + ";";
            }
            if (setting.ContainsKey("fontSize"))
            {
                styles += "font-size:" + setting["fontSize"].ToString() + "px!important;";
            }
            return styles;
        }

        /// <summary>
        /// Builds a student-number bubble grid: a notes cell spanning 12 rows, a 学号 header spanning
        /// 14 columns, one row of code_length empty cells for writing digits, then rows holding [0]
        /// to [9] in every column.
        /// </summary>
        private static string CreateStudentCodeTable(int code_length)
        {
            StringBuilder sb = new StringBuilder();
            string fontFamily = "黑体"; string fontSize = "16px";
            string pstyle = " style=\"border:solid windowtext 0.5pt;mso-border-alt:solid windowtext 0.5pt;padding:0cm 5.4pt 0cm 5.4pt;height:17.0pt;width:15px\"";
            sb.AppendLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"0\" width=\"750px\" style=\"border-collapse:collapse;border:none;mso-border-alt:solid windowtext 0.5pt;mso-yfti-tbllook:480;mso-padding-alt:0cm 5.4pt 0cm 5.4pt;mso-border-insideh:.5pt solid windowtext;mso-border-insidev:.5pt solid windowtext;font-family:" + fontFamily + ";font-size:" + fontSize + "\" align =\"center\">");

            //使用文本框替代答题卡内容标题。
            string matters_needing_attention = "注意事项：<br>\r\n"  +
                "1.用2B铅笔在右侧学号处填涂相应数字，正确涂法是：▄。信息点框内必须涂满、涂黑，否则无效；修改时须用橡皮擦干净。<br>\r\n" +
                "2.保持卷面清洁，不要折叠和破损，否则影响阅卷。";

            sb.AppendLine("<tr><td rowspan=12 width=\"150px\" style=\"font-family:黑体;font-size:16px;text-align:left;\" >" + matters_needing_attention + "</td>");

            sb.AppendLine("<td  valign=center  nowrap  colspan=14 style=" + pstyle + " >学号</td>");
            sb.AppendLine("</tr>");
            sb.AppendLine("<tr>");
            for (int i = 0; i < code_length; i++)
            {
                sb.Append("<td valign=center  nowrap style=" + pstyle + "  >&nbsp;</td>");
            }
            sb.AppendLine("</tr>");
            sb.AppendLine("<tr>");
            for (int i = 0; i < 10; i++) //生成数字区域
            {
                for (int j = 0; j < code_length; j++)//生成一行
                {
                    sb.Append("<td valign=center  nowrap width=\"25px\" style=" + pstyle + " >[" + i + "]</td>");
                }
                sb.AppendLine("</tr>");
            }
            sb.AppendLine("</table>");
            return sb.ToString();

        }

        /// <summary>
        /// Builds the total-score table under the title. Row headers default to 题号, 满分 and 得分.
        /// Column headers default to 总分 when neither columnHeaders nor row_left is set. Each row's
        /// kind is chosen by its header text after spaces and full-width spaces are removed. 题号
        /// lists the partition numerals. 满分 or 题分 lists each partition's total, with their sum
        /// under 总分. Any other header gives blank cells.
        /// </summary>
        private static string CreateTable(DataTable table_Partition, Nature.Common.Json.JsonObject paperFormatJson)
        {
            JsonObject totalTableSetting = (paperFormatJson["titleRegionSetting"] as JsonObject )["totalTableSetting"] as JsonObject;
            string rowHeaders = string.Empty;
            string columnHeaders = string.Empty;
            bool totalTableIsShow = Convert.ToBoolean(totalTableSetting["isShow"]);
            if (totalTableSetting.ContainsKey("rowHeaders"))
            {
                rowHeaders = totalTableSetting["rowHeaders"].ToString();
            }
            if (totalTableSetting.ContainsKey("columnHeaders"))
            {
                columnHeaders = totalTableSetting["columnHeaders"].ToString();
            }
            string row_left = string.Empty;
            if (totalTableSetting.ContainsKey("row_left"))
            {
                row_left = totalTableSetting["row_left"].ToString();
            }
            //读取第一列标题
            List<string> row_Headers = new List<string>();
            // Example: rowHeaders "题号,满分,得分,阅卷人" gives four rows, the last one handled by the
            // generic branch.
            if (!string.IsNullOrEmpty(rowHeaders))
            {
                foreach (string row in rowHeaders.Split(new char[] { ',' }))
                {
                    row_Headers.Add(row);
                }
            }
            else
            {
                row_Headers.Add("题号");
                row_Headers.Add("满分");
                row_Headers.Add("得分");
            }
            //读取第一行标题
            List<string> col_Headers = new List<string>();
            if (!string.IsNullOrEmpty(columnHeaders))
            {
                foreach (string col in columnHeaders.Split(new char[] { ',' }))
                {
                    col_Headers.Add(col);
                }
            }
            else if (string.IsNullOrEmpty(row_left))
            {
                col_Headers.Add("总分");
            }
            //生成表格。
            string tdStyle = " style=\"border:solid windowtext 0.5pt;mso-border-alt:solid windowtext 0.5pt;padding:0cm 5.4pt 0cm 5.4pt;height:17.0pt\"";
            StringBuilder tableSb = new StringBuilder();
            string font_family = "宋体";
            if (totalTableSetting.ContainsKey("fontFamily"))
            {
                font_family = totalTableSetting["fontFamily"].ToString();
            }
            string font_size = "14";
            if (totalTableSetting.ContainsKey("fontSize"))
            {
                font_size = totalTableSetting["fontSize"].ToString();
            }
            string visibilityStyle = "";
            if (!totalTableIsShow)
            {
                visibilityStyle = "display:none;";
            }
            //Header
            tableSb.AppendLine("<div id=\"_totalScoreTable\" style=\"" + visibilityStyle+ "\">");
            tableSb.AppendLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:collapse;border:none;mso-border-alt:solid windowtext 0.5pt;mso-yfti-tbllook:480;mso-padding-alt:0cm 5.4pt 0cm 5.4pt;mso-border-insideh:.5pt solid windowtext;mso-border-insidev:.5pt solid windowtext;font-family:" + font_family + ";font-size:" + font_size + "\" align =\"center\">");
            int i = 0;
            // row_left adds two leading cells to every row, a label and a blank, but only when it
            // has exactly as many entries as there are row headers.
            string[] row_left_array = row_left.Split(new char[] { ',' });
            bool rowSizeEqual = (row_left_array.Length == row_Headers.Count);
            foreach (string headRow in row_Headers)
            {
                string rowspan = string.Empty;
                // rowspan is computed for the row at index 1 and covers the rows below it. In the
                // generic branch, that row applies it to columns whose header contains 人, and
                // later rows leave those columns out. The mark row applies it only to columns
                // containing 复核人.
                if (i == 1)
                {
                    rowspan = "rowspan=" + (row_Headers.Count - 1);
                }
                string r = headRow.Trim().Replace(" ", "").Replace("　", "");
                if (r.Equals("题号"))
                {
                    tableSb.AppendLine("<tr>");
                    if (rowSizeEqual)
                    {
                        tableSb.AppendLine("<td align=\"center\"" + tdStyle + ">" + row_left_array[i] + "</td>");
                        tableSb.AppendLine("<td align=\"center\"" + tdStyle + ">&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;</td>");
                    }
                    tableSb.AppendLine("<td align=\"center\"" + tdStyle + ">" + headRow + "</td>");
                    // Cells are 50px wide, narrowed to 40px when there are more than seven
                    // partitions.
                    int td_size = 50;
                    if (table_Partition.Rows.Count > 7)
                    {
                        td_size = 40;
                    }
                    else if (table_Partition.Rows.Count > 9)
                    {
                        td_size = 30;
                    }
                    foreach (DataRow dr in table_Partition.Rows)
                    {
                        tableSb.AppendLine("<td width=\"" + td_size + "px\" align=\"center\"" + tdStyle + ">" + Num2Cn.ConvertToZhCN(dr["Index"].ToString()) + "</td>");
                    }
                    for (int j = 0; j < col_Headers.Count; j++)
                    {
                        tableSb.AppendLine("<td  width=\"" + td_size + "px\" align=\"center\"" + tdStyle + " >" + col_Headers[j] + "</td>");
                    }
                    tableSb.AppendLine("</tr>");
                }
                else if (r.Equals("满分") || r.Equals("题分"))
                {
                        tableSb.AppendLine("<tr>");
                    int td_size = 50;
                    if (table_Partition.Rows.Count > 7)
                    {
                        td_size = 40;
                    }
                    else if (table_Partition.Rows.Count > 9)
                    {
                        td_size = 30;
                    }
                    if (rowSizeEqual)
                    {
                        tableSb.AppendLine("<td  width=\"" + td_size + "px\"  align=\"center\"" + tdStyle + ">" + row_left_array[i] + "</td>");
                        tableSb.AppendLine("<td  width=\"" + td_size + "px\" align=\"center\"" + tdStyle + ">&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;</td>");
                    }
                    tableSb.AppendLine("<td width=\"50px\" align=\"center\"" + tdStyle + ">" + headRow + "</td>");
                    // Example: partitions of 30, 40 and 30 points fill three cells and put 100
                    // under 总分. DB2Value supplies 0 as the default for each total.
                    decimal total = default(decimal);
                    foreach (DataRow dr in table_Partition.Rows)
                    {
                        tableSb.Append("<td align=\"center\"" + tdStyle + ">" + Convert.ToDecimal(DBUtil.DB2Value(dr["TotalMark"], 0)).ToString() + "</td>");
                        total += Convert.ToDecimal(DBUtil.DB2Value(dr["TotalMark"], 0));
                    }
                    for (int j = 0; j < col_Headers.Count; j++)
                    {
                        if (col_Headers[j] == "总分")
                        {
                            tableSb.AppendLine("<td  width=\"50px\" align=\"center\"" + tdStyle + " >" + total + "</td>");
                        }else
                        {
                           tableSb.AppendLine("<td  width=\"50px\" align=\"center\"" + tdStyle + " " + (col_Headers[j].Contains("复核人") ? rowspan : "") + " >&nbsp;</td>");
                        
                        }
                    }
                    tableSb.AppendLine("</tr>");
                }
                else
                {
                    tableSb.AppendLine("<tr>");
                    if (rowSizeEqual)
                    {
                        tableSb.AppendLine("<td width=\"50px\" align=\"center\"" + tdStyle + ">" + row_left_array[i] + "</td>");
                        tableSb.AppendLine("<td width=\"50px\" align=\"center\"" + tdStyle + ">&ensp;&ensp;&ensp;&ensp;&ensp;&ensp;</td>");
                    }
                    tableSb.AppendLine("<td width=\"50px\" align=\"center\"" + tdStyle + ">" + headRow + "</td>");
                    foreach (object item in table_Partition.Rows)
                    {
                        DataRow dri = (DataRow)item;
                        tableSb.AppendLine("<td align=\"center\"" + tdStyle + ">&nbsp;</td>");
                    }
                    for (int j = 0; j < col_Headers.Count; j++)
                    {
                        if(i == 1)
                        {
                              tableSb.AppendLine("<td align=\"center\"" + tdStyle + " "+ (col_Headers[j].Contains("人") ? rowspan : "") +" >&nbsp;</td>");
                        }
                        else if (!col_Headers[j].Contains("人") || i <= 1)
                        {
                            tableSb.AppendLine("<td align=\"center\"" + tdStyle + ">&nbsp;</td>");
                        }
                    }
                    tableSb.AppendLine("</tr>");
                }
                i++;
            }
            tableSb.Append(" </table> </div>");
            return tableSb.ToString();
        }

        /// <summary>
        /// Shows problems only, with no answers and no answer sheet; the two flags do not change
        /// the result.
        /// </summary>
        [Obsolete]
        public static string CreatePaperPreview(int paperID, bool showKey, bool showScoreTable)
        {
            return CreatePaperPreview(paperID, true, false, false, false);
        }
        [Obsolete]
        public static string CreatePaperPreview_Old(int paperid, bool showKey, bool showScoreTable)
        {
            
            #region
            // Older plain rendering in problem-dictionary order. It writes partition headings with
            // help text, group stems, numbered problems with marks and options, and optionally
            // answers and explanations. Options break by the longest option's length: over 20
            // characters puts each on its own line, and 11 to 20 puts two to a line. A failing
            // problem becomes an error box that includes the stack trace.
            StringBuilder sb = new StringBuilder();
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperid);

            int currentPatition = 0;
            int i = 0;
            int currentGroupID = 0;
            int index = 0;

            string groupPrefix = "";
            string tmpGroupPrefix = ConfigManager.GetConfig("Paper_Preview_GroupPrefix");
            if (!string.IsNullOrEmpty(tmpGroupPrefix))
            {
                groupPrefix = tmpGroupPrefix;
            }
            // continue inside the try skips the index increment at the end of the loop, so group
            // entries do not take a number.
            foreach (Nature.Model.Test.ProblemCache problem in problems.Values)
            {
                try
                {
                    StringBuilder gbProblem = new StringBuilder();
                    if (problem.IsGroup)
                    {
                        continue;
                    }

                    if (problem.PartitionID != currentPatition)
                    {
                        i++; //显示题型编号
                        sb.AppendLine("<div style='font-size:16px;font-weight:700;'>" + Num2Cn.ConvertToZhCN(i.ToString()) + "、" + problem.PartitionName + "(" +   (problem.PartitionExt.Help)  + ")</div>");
                    }
                    currentPatition = problem.PartitionID;
                    if (problem.GroupID > 0)
                    {
                        if (currentGroupID != problem.GroupID)
                        {
                            //输出大题
                            Nature.Model.Test.ProblemCache groupProblem = problems[-1 * problem.GroupID];
                            sb.AppendLine(groupPrefix + groupProblem.Main + "<br>");
                        }
                        currentGroupID = problem.GroupID;
                    }
                    gbProblem.AppendLine("<span class=\"clsProblemNo\" >" + Convert.ToString(index + 1) + ". </span>");
                    gbProblem.Append("<span class=\"clsProblemMark\" >[" + problem.Mark + "分]</span>");
                    gbProblem.Append("<span class=\"clsProblemMain\" >" + problem.Main + "</span>");
                    gbProblem.Append("<br/>");

                    if (problem.Subs != null && problem.Subs.Count > 0)
                    {
                        int maxSub = 0;
                        for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                        {
                            maxSub = Math.Max(maxSub, problem.Subs[subIndex].Length);
                        }
                        for (int subIndex = 0; subIndex < problem.Subs.Count; subIndex++)
                        {
                            gbProblem.AppendLine("<span class='problem_sub'>" +
                                Convert.ToChar(65 + subIndex) + ". " + problem.Subs[subIndex] + "</span>&ensp;&ensp;");
                            if (maxSub > 10 && maxSub <= 20)
                            {
                                if (subIndex % 2 == 1)
                                {
                                    gbProblem.AppendLine("<br>");
                                }
                            }
                            else if (maxSub > 20)
                            {
                                gbProblem.AppendLine("<br>");
                            }
                        }
                    }
                    if (showKey)
                    {
                        gbProblem.AppendLine("<span class=\"clsProblemKey\">答案:" + GetKeyView(problem, "") + "</span>");
                        gbProblem.AppendLine("<br>");
                        if (!string.IsNullOrEmpty(problem.Description))
                        {
                            gbProblem.AppendLine("<span class=\"clsProblemKey\">解析:" + problem.Description + "</span>");
                            gbProblem.AppendLine("<br>");
                        }
                    }
                    sb.AppendLine(gbProblem.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.NORMAL, "PaperPreviewManager.CreatePaperPreview", ex.Message + ex.StackTrace);
                    sb.AppendLine(string.Format("<div style=\"color:red;border: 1px solid black\">第{0}题无法正常显示！<br>发生错误：<br>{1}</div>",index, ex.Message + "<br>" + ex.StackTrace));
                }
                index++;

            }
            return sb.ToString();
            #endregion
        }

        /// <summary>
        /// Shared generator for GetEncryptString, created once per process.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// Returns wordCount random capital letters in white text; on a white page they are
        /// invisible but stay in copied text. random.Next(65, 90) excludes 90, so the letters run
        /// from A to Y. A count of 0 or less gives an empty span.
        /// </summary>
        private static string GetEncryptString(int wordCount)
        {
            string letters = "";
            for (int i = 0; i < wordCount; i++)
            {
                char letter = Convert.ToChar(random.Next(65, 90));
                letters = letters + letter.ToString();
            }
            return "<span style='color:white'>" + letters + "</span>";
        }

#region  预览学生试卷
        /// <summary>
        /// Student-paper overloads. Each fills in defaults (showTotalTable true, mode empty) and
        /// ends in the full student builder further down.
        /// </summary>
        public static string CreatePaperPreview(int paperid, int studentuserid, string studentUserName, bool showKey, bool showScore)
        {
            return CreatePaperPreview(paperid, studentuserid, studentUserName, showKey, showScore,true,"");
        }

        /// <summary>
        /// Same as above, with an explicit mode such as "export" or "decrypt".
        /// </summary>
        public static string CreatePaperPreview(int paperid, int studentuserid, string studentUserName, bool showKey, bool showScore,string mode)
        {
            return CreatePaperPreview(paperid, studentuserid, studentUserName, showKey, showScore, true, mode);
        }
        /// <summary>
        /// Same, with control over the summary table and an empty mode.
        /// </summary>
        public static string CreatePaperPreview(int paperid, int studentuserid,string studentUserName, bool showKey, bool showScore,bool showTotalTable)
        {
            return CreatePaperPreview(paperid, studentuserid, studentUserName, showKey, showScore, showTotalTable, "");
        }

        /// <summary>
        /// 预览学生的原始试卷
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentuserid"></param>
        /// <param name="studentUserName"></param>
        /// <param name="showKey"></param>
        /// <param name="showScore"></param>
        /// <param name="showTotalTable"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperid, int studentuserid,string studentUserName, bool showKey, bool showScore,bool showTotalTable,string mode)
        {
            // The answer sheet is looked up by paper and user name. The overload called next loads
            // the problems from the student's own cached paper.
            Nature.Model.Answersheet answerSheet = AnswerSheetManager.GetAnswerSheet(paperid, studentUserName);
            return CreatePaperPreview(paperid, studentuserid, answerSheet, showKey, showScore, showTotalTable, mode);
        }
        /// <summary>
        /// 预览学生的原始试卷，可控制是否显示题目
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentuserid"></param>
        /// <param name="studentUserName"></param>
        /// <param name="showProblem"></param>
        /// <param name="showKey"></param>
        /// <param name="showScore"></param>
        /// <param name="showTotalTable"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperid, int studentuserid, string studentUserName, bool showProblem, bool showKey, bool showScore, bool showTotalTable, string mode)
        {
            Nature.Model.Answersheet answerSheet = AnswerSheetManager.GetAnswerSheet(paperid, studentUserName);
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperid,studentuserid);
            // A student paper holding exactly one problem is logged as a warning, but rendering
            // continues.
            if(problems.Count==1)
            {
                Logger.Log(Logger.LEVEL.WARNING, "problems异常","paperid:"+ paperid+"studentuserid"+ studentuserid);
            }
            return CreatePaperPreview(paperid, studentuserid, answerSheet, problems, showProblem, showKey, showScore, showTotalTable, mode);
        }
        /// <summary>
        /// 预览学生的原始试卷，指定paperProblems中数据
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentuserid"></param>
        /// <param name="sheet"></param>
        /// <param name="paperProblems"></param>
        /// <param name="showKey"></param>
        /// <param name="showScore"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, string paperProblems, bool showKey, bool showScore,string mode)
        {
            // Builds the problem dictionary from a serialized problem list instead of the cache,
            // and logs the IDs it holds before rendering with the total table on.
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = TestController.LoadPaper(paperid, paperProblems);
            List<int> problemIDs = new List<int>();
            foreach(KeyValuePair<int, Nature.Model.Test.ProblemCache> pair in problems)
            {
                problemIDs.Add(pair.Key);
            }
            Logger.Log(Logger.LEVEL.MANDATORY, "调试,CreatePaperPreview", "paperID:" + paperid + ",studentUserID:" + studentuserid+",problemIDs:"+Util.Join(problemIDs));
            return CreatePaperPreview(paperid, studentuserid, sheet, problems, showKey, showScore,true,mode);
        }
        public static string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, string paperProblems, bool showProblem,bool showKey, bool showScore, bool showTable, string mode)
        {
            // Same as above, passing showProblem through and true for the total table.
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = TestController.LoadPaper(paperid, paperProblems);
            return CreatePaperPreview(paperid, studentuserid, sheet, problems, showProblem, showKey, showScore, true, mode);
        }

        /// <summary>
        /// Older student view. For each problem in dictionary order it prints the partition
        /// heading, group stem, main text and options. A shaded box follows with the student's
        /// answer, the key, the score, student feedback and the teacher's comment. Answers come
        /// from the submitted sheet, or from live data through TestController.GetAnswerSheetResults
        /// when the sheet has no results yet.
        /// </summary>
        public static string CreatePaperPreview_old(int paperid, int studentuserid, Nature.Model.Answersheet sheet, string paperProblems, bool showKey, bool showScore)
        {
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = TestController.LoadPaper(paperid, paperProblems);

            string results = string.Empty;
            if (sheet == null || string.IsNullOrEmpty(sheet.Results))
            {
                //还没有提交试卷的时候，提取实时数据其他的地方在调试。
                results = TestController.GetAnswerSheetResults(Convert.ToInt32(paperid), Convert.ToInt32(studentuserid));
            }
            else
            {
                results = sheet.Results;
              sheet.Score.ToString();
            }

            int currentPatition = 0;
            int i = 0;//currentPatition
            int currentGroupID = 0;

            List<Nature.Model.ProblemComment> comments = ProblemCommentManager.GetProblemExamComment(paperid, studentuserid);

            StringBuilder sb = new StringBuilder();
            List<int> problemIDs = new List<int>();
            foreach (var item in problems.Values)
            {
                if(!item.IsGroup)
                {
                    problemIDs.Add(item.ProblemID);
                }
            }
            int subIndex = 0;
            bool isResultCorrect = false;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // A null XmlResolver stops the parser from fetching external resources while loading
            // the results XML.
            doc.XmlResolver = null;
            // isResultCorrect becomes true only when the results string is non-empty. Each problem
            // then looks up its PR node by PID under the document root.
            if (!string.IsNullOrEmpty(results))
            {
                doc.LoadXml(results);

                System.Xml.XmlElement root = (System.Xml.XmlElement)doc.SelectSingleNode("/PRESULT/RANDOMS");
                System.Xml.XmlNodeList problemResults = doc.SelectNodes("PRESULT/PR");
                isResultCorrect = true;

            }
            string groupPrefix = "";
            string tmpGroupPrefix = ConfigManager.GetConfig("Paper_Preview_GroupPrefix");
            if (!string.IsNullOrEmpty(tmpGroupPrefix))
            {
                groupPrefix = tmpGroupPrefix;
            }
            foreach (int problemID in problemIDs)
            {
                subIndex++;
                Nature.Model.Test.ProblemCache problem = problems[problemID];
                if (problem.PartitionID != currentPatition)
                {
                    i++; //显示题型编号
                    sb.AppendLine("<div style='font-size:18px;font-weight:600;padding:5px'>" + Num2Cn.ConvertToZhCN(i.ToString()) + "、" + problem.PartitionName + "(" + problem.PartitionExt.Help + ")</div>");
                }
                currentPatition = problem.PartitionID;
                if (problem.GroupID > 0)
                {
                    if (currentGroupID != problem.GroupID)
                    {
                        //输出大题
                        Nature.Model.Test.ProblemCache groupProblem = problems[-1 * problem.GroupID];
                        sb.AppendLine(groupPrefix + groupProblem.Main + "<br>");
                    }
                    currentGroupID = problem.GroupID;
                }

                sb.AppendLine("<div style='font-size:16px'><span class='problem_index'>" + subIndex.ToString() + "</span>.<span" +" class='problem_main'>" + problem.Main + "</span></div>");
                if (problem.Subs != null && problem.Subs.Count > 0)
                {
                    int maxSub = 0;
                    for (int subAnswerIndex = 0; subAnswerIndex < problem.Subs.Count; subAnswerIndex++)
                    {
                        maxSub = Math.Max(maxSub, problem.Subs[subAnswerIndex].Length);
                    }
                    for (int subAnswerIndex = 0; subAnswerIndex < problem.Subs.Count; subAnswerIndex++)
                    {
                        sb.AppendLine("<span class='problem_sub'>" +
                            Convert.ToChar(65 + subAnswerIndex) + ". "+ problem.Subs[subAnswerIndex] + "</span>&ensp;&ensp;");
                        if (maxSub> 10 && maxSub<=20)
                        {
                            if (subAnswerIndex % 2 == 1)
                            {
                                sb.AppendLine("<br>");
                            }
                        }else if (maxSub > 20)
                        {
                            sb.AppendLine("<br>");
                        }
                    }
                }
                sb.AppendLine("<div style='border:1px dashed black;padding:5px;font-weight:500;color:#1F3A87; font-size:16px;background-color:#dfe4ee;'>");
                string answer = "未做";
                double score = 0;
                string teacherComments = string.Empty;
                string scoreTable = string.Empty;

                if (isResultCorrect)
                {
                    System.Xml.XmlNode problemNode = doc.DocumentElement.SelectSingleNode("PR[@PID=" + problem.ProblemID + "]");
                    if (problemNode != null)
                    {
                        Nature.Model.Test.AnswerCache ac = Nature.BLL.PaperPreviewManager.GetAnswerCacheFromXmlNode(studentuserid, problemNode);
                        answer = ac.Value;
                        score = ac.Score;
                        teacherComments = ac.Comments;
                    }
                }
                // The answer turns red-brown when the score differs from the full mark by more
                // than 0.1.
                sb.AppendLine("<span class='problem_answer' " + (Math.Abs(Convert.ToDouble(problem.Mark) - score) > 0.1 ? "style='color:#B13009;'" : "") + ">考生答案：" + answer + "</span>" + "<br>");//Preview_AnswerDiv

                if (showKey)
                {
                    sb.AppendLine("标准答案：" + GetKeyView(problem,"") + "<br>");
                    if (!string.IsNullOrEmpty(problem.Description))
                    {
                        sb.AppendLine("解析：" + problem.Description + "<br>");
                    }

                }
                if (showScore)
                {
                    if(!string.IsNullOrEmpty(scoreTable))
                    {
                        sb.AppendLine("打分表：<br>");
                        sb.AppendLine(scoreTable);
                        sb.AppendLine("<br>");
                    }
                    sb.AppendLine("满分：" + problem.Mark + "&ensp;&ensp;&ensp;&ensp;得分：" + score + "<br>");
                }

                //加入反馈
                Nature.Model.ProblemComment pop = comments.Find(c => c.ProblemID == problem.ProblemID);
                if (pop != null)
                {
                    // Student feedback is HTML-encoded before output; teacher comments are
                    // inserted as stored.
                    sb.AppendLine(string.Format("<span style='color:red'>考生反馈：</span><span>{0}</span><br>", HttpUtility.HtmlEncode(pop.Comments)));
                }
                if (!string.IsNullOrEmpty(teacherComments))
                {
                    sb.AppendLine(string.Format("<span style='color:red'>教师评语：</span><span>{0}</span><br>", teacherComments));
                }
                sb.AppendLine("</div>");
                sb.AppendLine("<br/>");

            }

            if (sheet != null && !string.IsNullOrEmpty(sheet.StudentComments))
            {
                sb.AppendLine("<br><div style='background-color:'><span style='color:red'>考生对试卷的反馈：</span><br>" + HttpUtility.HtmlEncode(sheet.StudentComments) + "<br></div>");
            }
            return sb.ToString();

        }

        /// <summary>
        /// Shortcut that shows problems and the total table for an already loaded sheet.
        /// </summary>
        public static  string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, bool showKey, bool showScore,string mode)
        {
            return CreatePaperPreview(paperid, studentuserid, sheet, showKey, showScore, true,mode);
        }
        /// <summary>
        /// Loads the student's cached problems and logs their count before rendering.
        /// </summary>
        public  static  string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, bool showProblem, bool showKey, bool showScore, bool showTotalTable,string mode)
        {
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperid, studentuserid);

            Logger.Log(Logger.LEVEL.WARNING, "调试CreatePaperPreivew", "paperid"+paperid+",studentuserid:"+studentuserid +",problems:"+ problems.Count);
            return CreatePaperPreview(paperid, studentuserid, sheet, problems, showProblem, showKey, showScore, showTotalTable, mode);
        }

        public static string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, bool showKey, bool showScore, bool showTotalTable,string mode)
        {
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperid, studentuserid);
            return CreatePaperPreview(paperid, studentuserid, sheet, problems, showKey, showScore, showTotalTable,mode);
        }
#endregion

#region "预览试卷的方法"

        /// <summary>
        /// Private bridge that sets showProblem to true.
        /// </summary>
        private static string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, Dictionary<int, Nature.Model.Test.ProblemCache> problems, bool showKey, bool showScore, bool showTotalTable,string mode)
        {
            return CreatePaperPreview(paperid, studentuserid, sheet, problems, true, showKey, showScore, showTotalTable, mode);
        }

        /// <summary>
        /// 按照学生答卷顺序格式化试卷为网页
        /// </summary>
        /// <param name="paperid">试题来源</param>
        /// <param name="studentuserid">试卷的排序来源</param>
        /// <param name="sheet">Answersheet表中获得答案</param>
        /// <param name="problems"></param>
        /// <param name="showProblem"></param>
        /// <param name="showKey"></param>
        /// <param name="showScore"></param>
        /// <param name="showTotalTable"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public static string CreatePaperPreview(int paperid, int studentuserid, Nature.Model.Answersheet sheet, Dictionary<int, Nature.Model.Test.ProblemCache> problems, bool showProblem,bool showKey, bool showScore, bool showTotalTable,string mode)
        {            
            // Full student-paper builder. It takes results XML from the submitted sheet, or from
            // live data when the sheet is absent or has no results, and uses the student's stored
            // problem order. Each problem is rendered with the student's answer and colouring,
            // scores, optional keys and explanations, feedback and comments. Marks and scores are
            // totalled per partition name; when showTotalTable is set, a summary table goes before
            // the body. mode "export" asks for png images, and "decrypt" turns off option-letter
            // images.
            bool isShowScoreLog = ConfigManager.GetBoolean("Score_IsShowScoreLog", false);
            List<int> includeProblems = new List<int>();
            foreach (int key in problems.Keys)
            {
                includeProblems.Add(key);
            }
            Logger.Log(Logger.LEVEL.MANDATORY, "调试Problems", "studentUserID:" + studentuserid + ",试卷中的题目：" + Util.Join(includeProblems));
            bool monitorShowAnswer = ConfigManager.GetBoolean("ExamAdmin_MonitorShowAnswer", false);
            string format = string.Empty;
            if ("export".Equals(mode))
            {
                format = "png";
            }
            bool isDecrypt = false;
            if("decrypt".Equals(mode))
            {
                isDecrypt = true;
            }
            string results = string.Empty;
            // Keys are hidden when there is no answer sheet, unless ExamAdmin_MonitorShowAnswer is
            // on. They are hidden again below when results are empty.
            if(sheet ==null && !monitorShowAnswer)
            {
                showKey = false;
            }
            if (sheet == null || string.IsNullOrEmpty(sheet.Results ))
            {
                //还没有提交试卷的时候，提取实时数据其他的地方在调试。
                results = TestController.GetAnswerSheetResults(Convert.ToInt32(paperid), Convert.ToInt32(studentuserid));
            }
            else
            {
                results = sheet.Results;
                sheet.Score.ToString();
            }

            int currentPatition = 0;
            int currentGroupID = 0;
            int index = 0;

            List<Nature.Model.ProblemComment> comments = ProblemCommentManager.GetProblemExamComment(paperid, studentuserid);

            string applicationPath = GetApplicationPath();

            StringBuilder sb = new StringBuilder();
            // The stored order is a comma-separated ID list. When none exists, the non-group
            // problems are taken in dictionary order and the fallback is logged. A non-numeric
            // entry throws FormatException.
            string problemIDs = DAL.TestPaperStudentsService.GetStudentProblemOrder(paperid, studentuserid);
            List<int> problemOrder = new List<int>();
            if (string.IsNullOrEmpty(problemIDs))
            {
                foreach (var item in problems.Values)
                {
                    if (!item.IsGroup)
                    {
                        problemOrder.Add(item.ProblemID);
                    }
                }
                Logger.Log(Logger.LEVEL.WARNING, "调试paperid:" + paperid + ",studentid:" + studentuserid, "构造problemOrder:" + Util.Join(problemOrder));
            }
            else
            {
                string[] problemIDArray = problemIDs.Split(new char[] { ',' });
                for (int iii = 0; iii < problemIDArray.Length; iii++)
                {
                    problemOrder.Add(Convert.ToInt32(problemIDArray[iii]));
                }
            }

            int subIndex = 0;
            bool isResultCorrect = false;
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;
            // XML 1.0 forbids most control characters, so ValidXmlString turns them into spaces
            // before LoadXml parses the results.
            results = ValidXmlString(results);
            if (!string.IsNullOrEmpty(results))
            {
                doc.LoadXml(results);

                System.Xml.XmlElement root = (System.Xml.XmlElement)doc.SelectSingleNode("/PRESULT/RANDOMS");
                System.Xml.XmlNodeList problemResults = doc.SelectNodes("PRESULT/PR");
                isResultCorrect = true;

            }else
            {
                if(!monitorShowAnswer)
                {
                    showKey = false;
                }
            }
            string groupPrefix = "";
            string tmpGroupPrefix = ConfigManager.GetConfig("Paper_Preview_GroupPrefix");
            if (!string.IsNullOrEmpty(tmpGroupPrefix))
            {
                groupPrefix = tmpGroupPrefix;
            }
            //每种题型总分
            double paperTotalMark = 0.0;
            // Totals for the summary table: overall mark and score here, plus per-partition-name
            // maps that hold running sums as strings.
            double paperTotalScore = 0.0;

            Dictionary<string, string> kvTotal = new Dictionary<string, string>();
            Dictionary<string, string> kvTotalMark = new Dictionary<string, string>();

            //最后一题是否是大题的小题
            bool isSub = false;
            // subCount counts problems within the current partition. When problems are hidden, it
            // batches objective answers five to a div: a div opens on the 1st, 6th, 11th item and
            // closes on the 5th, 10th.
            int subCount = 0;
            foreach (int problemID in problemOrder)
            {
                index++;
                // index is incremented before this check, so a missing ID still uses up a number
                // and leaves a gap in the numbering.
                if(!problems.ContainsKey(problemID))
                {
                    Logger.Log(Logger.LEVEL.NORMAL, "PaperPreviewManager.CreatePaperPreview", "problems中找不到题目："+problemID+"problemOrder:"+Util.Join(problemOrder));
                    int[] problemAll = new int[problems.Keys.Count];
                    problems.Keys.CopyTo(problemAll,0);
                    Logger.Log(Logger.LEVEL.NORMAL, "输出当前试卷试题", "problems.count:"+problems.Count + ",list:"+Util.Join(problemAll));
                    continue;
                }

                Nature.Model.Test.ProblemCache problem = problems[problemID];
                bool showProblemRevised = false;
                if (problem.PartitionID != currentPatition)
                {
                    subCount = 0;
                    subIndex++;
                    //显示题型编号
                    sb.AppendLine("<div style='font-size:18px;font-weight:600;padding:5px;font-family:微软雅黑'>" + Num2Cn.ConvertToZhCN(subIndex.ToString()) + "、" + problem.PartitionName + "(" + problem.PartitionExt.Help + ")</div>");
                }
                subCount++;

                 currentPatition = problem.PartitionID;
                string partitionName = problem.PartitionName;
                // Option images are used only when encryption is on, the problem has an SID other
                // than empty or "0", and mode is not "decrypt".
                bool isEncrypt = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
                if(isEncrypt)
                {
                    isEncrypt = !string.IsNullOrEmpty(problem.SID)&&! ("0".Equals(problem.SID));
                }
                //解密模式，不加密选项。
                if (isEncrypt)
                {
                    if(isDecrypt)
                    {
                        isEncrypt = false;
                    }
                }
                string answerVal = "未做";
                string correctAnswer = GetKeyView(problem, format);

                if (problem.GroupID > 0)
                {
                    if (currentGroupID != problem.GroupID)
                    {
                        //输出大题题干
                        Nature.Model.Test.ProblemCache groupProblem = problems[-1 * problem.GroupID];
                        // A group stem and its shared options print once for each run of
                        // consecutive problems with the same GroupID. When the group has options,
                        // isSub is set so its sub-problems do not repeat them. The options use
                        // PROBLEMLoader.GetOptionImage with encryption on and size 18.
                        if (showProblem)
                        {
                            sb.AppendLine("<div style='font-size:16px;font-family:微软雅黑'>" + groupPrefix + groupProblem.Main + "</div><br>");
                        }
                        if (groupProblem.Subs.Count > 0)
                        {
                            //控制是否显示小题信息
                            isSub = true;
                            //显示未选小题
                            if (showProblem)
                            {
                                sb.AppendLine("<div style='font-size:16px;font-family:微软雅黑'>");
                                int subMax = 0;
                                int lengthForSubs = 0;
                                for (int subId = 0; subId < groupProblem.Subs.Count; subId++)
                                {
                                    subMax = Math.Max(subMax, groupProblem.Subs[subId].Length);
                                    lengthForSubs += groupProblem.Subs[subId].Length;
                                }
                                for (int subId = 0; subId < groupProblem.Subs.Count; subId++)
                                {
                                    string imageHtml = PROBLEMLoader.GetOptionImage(subId, 18, true, applicationPath, format);
                                    sb.AppendLine("<span class='group_sub'style='font-family:微软雅黑'>" + imageHtml + ". " + groupProblem.Subs[subId] + "</span>&ensp;&ensp;");
                                    // Group options go two to a line when their combined length is
                                    // 36 to 70 characters. Otherwise any option longer than 20
                                    // characters is followed by a line break.
                                    if (lengthForSubs > 35 && lengthForSubs <= 70)
                                    {
                                        if (subId % 2 == 1)
                                        {
                                            sb.AppendLine("<br>");
                                        }
                                    }else if (groupProblem.Subs[subId].Length > 20)
                                    {
                                        sb.AppendLine("<br>");
                                    }
                                }
                                sb.AppendLine("</div>");
                            }
                        }
                        else
                        {
                            isSub = false;
                        }
                    }
                    currentGroupID = problem.GroupID;
                }
                else
                {
                    isSub = false;
                }
                if (showProblem)
                {
                    sb.AppendLine("<div style='font-size:16px;font-family:微软雅黑'><span class='problem_index'>" + index.ToString() + "</span>.<span class='problem_main'>" + problem.Main + "</span>");
                }
                else
                {
                    if(subCount %5 ==1 )
                    {
                        sb.AppendLine("<div style='font-size:16px;font-family:微软雅黑'>");
                    }
                    sb.AppendLine("<span class='problem_index'>" + index.ToString() + "</span>.");
                }

                double score = 0;
                // For choice types, correctAnswer is rebuilt as letters from the comma-separated
                // key indices, so key "0,2" gives "AC". These letters can then be compared with
                // the ones GetAnswerCacheFromXmlNode returns. A malformed key is logged and keeps
                // the letters collected so far.
                if (problem.Type == (int)Nature.Model.QuestionType.MultipleChoice || problem.Type == (int)Nature.Model.QuestionType.MultipleCorrection || problem.Type == (int)Nature.Model.QuestionType.TrueOrFalse)
                {
                    correctAnswer = string.Empty;
                    try
                    {
                        if (problem.Type == (int)Nature.Model.QuestionType.MultipleChoice || problem.Type == (int)Nature.Model.QuestionType.MultipleCorrection)
                        {

                            foreach (string key in problem.Keys)
                            {
                                if (!string.IsNullOrEmpty(key))
                                {
                                    string[] keys = key.Split(',');
                                    foreach (string realKey in keys)
                                    {
                                        correctAnswer += (Convert.ToChar(65 + Convert.ToInt32(realKey)));
                                    }
                                }
                            }
                        }
                    }catch(Exception)
                    {
                        Logger.Log(Logger.LEVEL.NORMAL, "CreatePaperPreivew异常", "");
                    }

                    // An objective problem without its PR node is logged and an exception is
                    // thrown. Nothing in this method catches it, so it ends the whole rendering. A
                    // REVISAL node for the problem replaces the score and later adds the [已订正]
                    // tag.
                    if (isResultCorrect)
                    {
                        System.Xml.XmlNode problemNode = doc.DocumentElement.SelectSingleNode("PR[@PID=" + problem.ProblemID + "]");
                        if (problemNode != null)
                        {
                            Nature.Model.Test.AnswerCache ac = Nature.BLL.PaperPreviewManager.GetAnswerCacheFromXmlNode(studentuserid, problemNode);
                            answerVal = ac.Value;
                            score = ac.Score;
                        }else
                        {
                            Logger.Log(Logger.LEVEL.NORMAL, "CreatePaperPreview", "找不到小题的答案,PaperID:" + paperid+",StudentID:"+ studentuserid+",ProblemID:"+problemID +",Results:"+doc.OuterXml);
                        throw new Exception("找不到小题答案。PaperID:" + paperid + ",StudentID:" + studentuserid + ",ProblemID:" + problemID);
                     }

                        System.Xml.XmlNode revisalNode = doc.DocumentElement.SelectSingleNode("REVISAL[@PID=" + problem.ProblemID + "]");
                        if (revisalNode != null)
                        {
                            showProblemRevised = true;
                            Nature.Model.Test.AnswerCache tempAnswerCache = Nature.BLL.PaperPreviewManager.GetAnswerCacheFromXmlNode(studentuserid, revisalNode);
                            string revisalValue = tempAnswerCache.Value;
                            score = tempAnswerCache.Score;
                        }

                    }
                    if (showProblem)
                    {
                        sb.AppendLine("(&nbsp;");
                    }
                    // The answer is green only when keys are shown and it equals the key;
                    // otherwise it is red.
                    if (showKey && answerVal==correctAnswer)
                    {
                        sb.AppendLine("<font color='green'><B>" + answerVal + "</B></font>");
                    }else
                    {
                        sb.AppendLine("<font color='red'><B>" + answerVal + "</B></font>");
                    }
                    if (showProblem)
                    {
                        sb.AppendLine("&nbsp;)");
                    }
                    // With problems shown, a positive score appears in green over the full mark,
                    // and zero appears in red. With problems hidden, a compact badge is black at
                    // full credit, orange for partial credit and red at zero.
                    if (showScore)
                    {
                        if (showProblem)
                        {
                            if (score > 0)
                            {
                                if (showProblemRevised)
                                {
                                    sb.AppendLine("&ensp;&ensp;<span style='background-color:#eeeeee'>(得分：<span style='color:green;font-weight:600'>" + score + "</span>/" + problem.Mark + ")</span><span style='color:red'>[已订正]</span>");
                                }
                                else 
                                {
                                    sb.AppendLine("&ensp;&ensp;<span style='background-color:#eeeeee'>(得分：<span style='color:green;font-weight:600'>" + score + "</span>/" + problem.Mark + ")</span>");
                                }
                            }
                            else
                            {
                                sb.AppendLine("&ensp;&ensp;<span style='background-color:#eeeeee'>&ensp;(得分：<span style='color:red;font-weight:600'><B>" + score + "</span>/" + problem.Mark + ")&ensp;</span>");
                          }
                        }
                        else
                        {
                            string scoreColoar = "black";
                            if (score == 0)
                            {
                                scoreColoar = "red";
                            }
                            else if (Convert.ToDecimal(score) < problem.Mark)
                            {
                                //有些题目可以得部分分
                                scoreColoar = "orange";
                            }
                            sb.AppendLine("<span style='background-color:#eeeeee'>&ensp;[<span style='color:" + scoreColoar + ";font-weight:600'><B>" + score + "</span>/"+problem.Mark+"分]</span>&ensp;");
                        }
                    }
                    if(showProblem)
                    {
                        sb.AppendLine("</div>");
                    }else if(subCount %5 == 0 )
                    {
                        sb.AppendLine("</div>");
                    }
                    if (isSub && showKey && showProblem && !string.IsNullOrEmpty(problem.Description))
                    {
                        //小题选项信息不显示，显示答案解析
                        sb.AppendLine("解析：" + problem.Description + "<br>");
                    }
                }
                else
                {
                    string scoreTable = string.Empty;
                    string teacherComments = string.Empty;
                    bool scored = false;
                    // For other problem types the score badge ends with </div>, closing the line
                    // opened above. It is green for a positive score, red when RESULT has
                    // SCORED="1" and the score is 0, and shows 未批改 when the problem has not been
                    // scored. Without results, no badge is written.
                    if (isResultCorrect)
                    {
                        System.Xml.XmlNode problemNode = doc.DocumentElement.SelectSingleNode("PR[@PID=" + problem.ProblemID + "]");
                        if (problemNode == null)
                        {
                            Logger.Log(Logger.LEVEL.NORMAL, "CreatePaperPreview", "找不到小题答案:"+problem.ProblemID+"试卷:,\n答案results:"+doc.OuterXml);
                        }
                        else
                        {
                            Nature.Model.Test.AnswerCache ac = Nature.BLL.PaperPreviewManager.GetAnswerCacheFromXmlNode(studentuserid, problemNode);
                            answerVal = ac.Value;
                            score = ac.Score;
                            teacherComments = ac.Comments;
                            System.Xml.XmlNode resultNode = problemNode.SelectSingleNode("RESULT");
                            if(resultNode != null)
                            {
                                // When RESULT exists it must carry a SCORED attribute; otherwise
                                // the indexer returns null and reading Value throws.
                                if (resultNode.Attributes["SCORED"].Value =="1")
                                {
                                    scored = true;
                                }
                            }
                        }
                        if (score > 0)
                        {
                            sb.AppendLine("<span style='border:1px solid black;background-color:#eeeeee'>(得分：<font color='green'><B>" + score + "</B></font>/" + problem.Mark + ")</span></div>");
                        }
                        else if (scored)
                        {
                            sb.AppendLine("<span style='border:1px solid black;background-color:#eeeeee'>(得分：<font color='red'><B>" + score + "</B></font>/" + problem.Mark + ")</span></div>");
                        }
                        else
                        {
                            sb.AppendLine("<span style='border:1px solid black;background-color:#eeeeee'>(<font color='red'>未批改</font> / 满分：" +  problem.Mark + ")</span></div>");
                        }
                    }

                    sb.AppendLine("<div style='border:1px dashed black;padding:5px;font-weight:500;color:#1F3A87; font-size:16px;background-color:#dfe4ee;'>");
                    sb.AppendLine("<span class='problem_answer' " + (Math.Abs(Convert.ToDouble(problem.Mark) - score) > 0.1 ? "style='color:#B13009;'" : "") + ">考生答案：" + answerVal + "</span>" + "<br>");//Preview_AnswerDiv
                    if (showKey)
                    {
                        sb.AppendLine("标准答案：" + GetKeyView(problem,format) + "<br>");
                        if (!string.IsNullOrEmpty(problem.Description))
                        {
                            sb.AppendLine("解析：" + problem.Description + "<br>");
                        }
                    }

                    if (showScore)
                    {
                        if (!string.IsNullOrEmpty(scoreTable))
                        {
                            sb.AppendLine("打分表：<br>");
                            sb.AppendLine(scoreTable);
                            sb.AppendLine("<br>");
                        }
                    }
                    
                    // When Score_IsShowScoreLog is on, scored problems get a scoring-log line
                    // after the answer box.
                    if (isShowScoreLog)
                    {

                        if (scored)
                        {
                            string scoreString = "2024-8-8 20:23:05 教师demo为小题打分，得<span class='layui-badge-rim layui-border-red'>" + score + "</span>" + "分。";
                                sb.AppendLine(scoreString+"<br>");
                        }
                    }
                    //显示对该小题的反馈
                    Nature.Model.ProblemComment pop = comments.Find(c => c.ProblemID == problem.ProblemID);
                    if (pop != null)
                    {
                        sb.AppendLine(string.Format("<span style='color:red'>考生反馈：</span><span>{0}</span><br>", HttpUtility.HtmlEncode(pop.Comments)));
                    }
                    if (!string.IsNullOrEmpty(teacherComments))
                    {
                        sb.AppendLine(string.Format("<span style='color:red'>教师评语：</span><span>{0}</span><br>", teacherComments));
                    }
                    sb.AppendLine("</div>");
                    sb.AppendLine("<br/>");
                }

                if (!isSub)
                {
                    //所有小题的选项信息。
                    if (showProblem && problem.Subs != null && problem.Subs.Count > 0)
                    {
                        // Problems outside an option-bearing group print their options here. If
                        // the student's answer equals the key, the options it contains are green;
                        // otherwise the correct options are green. In both cases colouring happens
                        // only when keys are shown. Line breaks follow the same length rules as
                        // group options.
                        sb.AppendLine("<div style='font-size:16px;font-family:微软雅黑'>");
                        int subMax = 0;
                        int lengthForSubs = 0;
                        for (int subAnswerIndex = 0; subAnswerIndex < problem.Subs.Count; subAnswerIndex++)
                        {
                            subMax = Math.Max(subMax, problem.Subs[subAnswerIndex].Length);
                            lengthForSubs += problem.Subs[subAnswerIndex].Length;
                        }
                        for (int subAnswerIndex = 0; subAnswerIndex < problem.Subs.Count; subAnswerIndex++)
                        {
                            string imageHtml = PROBLEMLoader.GetOptionImage(subAnswerIndex, Convert.ToInt32(18), isEncrypt, applicationPath, format);
                            string keyStr = Convert.ToChar(65 + subAnswerIndex).ToString();

                            if (answerVal == correctAnswer)
                            {
                                if (showKey && answerVal.Contains(keyStr))
                                {
                                    sb.AppendLine("<span class='problem_sub' style='color:green;font-weight:500;'>" + imageHtml + ". " + problem.Subs[subAnswerIndex] + "</span>&ensp;&ensp;");
                                }
                                else
                                {
                                    sb.AppendLine("<span class='problem_sub'>" + imageHtml + ". " + problem.Subs[subAnswerIndex] + "</span>&ensp;&ensp;");
                                }
                            }
                            else
                            {
                                if (showKey && correctAnswer.Contains(keyStr))
                                {
                                    sb.AppendLine("<span class='problem_sub' style='color:green;font-weight:500;'>" + imageHtml + ". " + problem.Subs[subAnswerIndex] + "</span>&ensp;&ensp;");
                                }
                                else
                                {
                                    sb.AppendLine("<span class='problem_sub' >" + imageHtml + ". " + problem.Subs[subAnswerIndex] + "</span>&ensp;&ensp;");
                                }
                            }
                            if ( lengthForSubs > 35 && lengthForSubs <=70)
                            {
                                if (subAnswerIndex % 2 == 1)
                                {
                                    sb.AppendLine("<br>");
                                }
                            }else if (problem.Subs[subAnswerIndex].Length > 20)
                            {
                                //选项内容很长，进行换行显示。
                                sb.AppendLine("<br>");
                            }
                        }
                        sb.AppendLine("</div>");
                    }
                }

                // Sums are keyed by partition name, so two partitions with the same name share one
                // column. Values are stored as strings and re-parsed as float for each addition.
                if (!kvTotal.ContainsKey(problem.PartitionName))
                {
                    kvTotal.Add(problem.PartitionName, Convert.ToString(score));
                    kvTotalMark.Add(problem.PartitionName, Convert.ToString(problem.Mark));
                    paperTotalMark += Convert.ToSingle(problem.Mark);
                    paperTotalScore += Convert.ToSingle(score);
                }
                else
                {
                    float newValue = Convert.ToSingle(kvTotal[problem.PartitionName]) + Convert.ToSingle(score);
                    kvTotal[problem.PartitionName] = Convert.ToString(newValue);
                    float newMarkValue = Convert.ToSingle(kvTotalMark[problem.PartitionName]) + Convert.ToSingle(problem.Mark);
                    kvTotalMark[problem.PartitionName] = Convert.ToString(newMarkValue);
                    paperTotalMark += Convert.ToSingle(problem.Mark);
                    paperTotalScore += Convert.ToSingle(score);
                }

            }
            //每种题型总分添加表格
            if(showTotalTable)
            {
                // The summary table is built from the per-name maps in insertion order and placed
                // before the body in the returned string. The student's overall comment goes at
                // the end of the body. A CommitStatus of 2 replaces the total score with 违纪.
                if (sheet != null && !string.IsNullOrEmpty(sheet.StudentComments))
                {
                    sb.AppendLine("<br><div ><span style='color:red'>考生对试卷的反馈：</span><br>" + HttpUtility.HtmlEncode(sheet.StudentComments) + "<br></div>");
                }
                string tdStyle = " style=\"font-family:微软雅黑;border:solid windowtext 1.0pt;mso-border-alt:solid windowtext .5pt;padding:0cm 5.4pt 0cm 5.4pt;height:17.0pt\"";
                string titleStr = "<tr><td " + tdStyle + ">题型</td>";
                string totalStr = "<tr><td " + tdStyle + ">各题型总分</td>";
                string scoreStr = "<tr><td " + tdStyle + ">各题型得分</td>";
                string tableHtml = "<table width=\"90%\" border=\"1\" cellspacing=\"0\" cellpadding=\"0\" style=\"font-family:微软雅黑;border-collapse:collapse;border:none;mso-border-alt:solid windowtext .5pt;mso-yfti-tbllook:480;mso-padding-alt:0cm 5.4pt 0cm 5.4pt;mso-border-insideh:.5pt solid windowtext;mso-border-insidev:.5pt solid windowtext\" align=\"center\">";

                foreach (var kTotalMark in kvTotalMark)
                {
                    titleStr = titleStr + " <td  " + tdStyle + ">" + kTotalMark.Key + "</td>";
                    totalStr = totalStr + " <td  " + tdStyle + ">" + kTotalMark.Value + "</td>";
                }
                titleStr = titleStr + "<td "+tdStyle+">合计</td></tr>";
                tableHtml += titleStr;

                totalStr = totalStr + "<td " + tdStyle + ">" + paperTotalMark.ToString("0.00") + "</td></tr>";
                tableHtml += totalStr;
                foreach (var kv in kvTotal)
                {
                    scoreStr = scoreStr + " <td  " + tdStyle + ">" + kv.Value + "</td>";
                }
                Nature.Model.TestStudent ts = DAL.TestPaperStudentsService.GetTestStudentByPaperID(paperid, studentuserid);
                if (ts != null)
                {
                    if (ts.CommitStatus == 2)
                    {
                        scoreStr = scoreStr + "<td "+tdStyle+"><span style='color:red;padding:2px;border 1px solid red'>违纪</span></td></tr>";
                    }
                    else
                    {
                        scoreStr = scoreStr + "<td "+tdStyle+">" + paperTotalScore.ToString("0.00") + "</td></tr>";
                    }
                }
                tableHtml += scoreStr;
                tableHtml += " </table>";
                return tableHtml + sb.ToString();

            }


            return sb.ToString();

        }

        /// <summary>
        /// Copies the string, replacing every character below 32 except line feed and carriage
        /// return with a space, so tabs become spaces too. Example: "a", control character 1, "b"
        /// becomes "a b". A null argument throws.
        /// </summary>
        public static string ValidXmlString(string xml)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < xml.Length; i++)
            {
                char ch = xml[i];
                if (ch < 32)
                {
                    if (ch == 10 || ch == 13)
                    {
                        sb.Append(ch);
                    }
                    else
                    {
                        sb.Append(' ');
                    }
                }
                else
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 返回多个教师评分表的html
        /// </summary>
        /// <param name="nodeAnswer"></param>
        /// <returns></returns>
        public static string GetMultiScoreTableHtml(System.Xml.XmlNode nodeAnswer)
        {
            // Builds a table of per-teacher scores from a multiscores child: teacher names in one
            // row, their scores in the next, and a final column with the average. Example: 8, 9
            // and 10 give 9, and 8, 8 and 10 give 8.67 through the "#0.##" format. A multiscores
            // node without teacher_score entries divides zero by zero and prints NaN. With no
            // multiscores node the result is an empty string.
            StringBuilder scoreHtml = new StringBuilder();

            System.Xml.XmlNode nodeMultiScores = nodeAnswer.SelectSingleNode("multiscores");
            string style="style=\"border: 1pt solid windowtext; padding: 0cm 5.4pt; \"";
            if (nodeMultiScores != null)
            {
                scoreHtml.AppendLine("<table style=\"border-collapse:collapse; border: medium none; \" cellspacing=\"0\" cellpadding=\"0\" border=\"1\" align=\"center\">");
                DataTable tableMultiScore = ReadTeacherScoreTable(nodeMultiScores);
                double tempScore = 0;
                double finalScore = 0;
                scoreHtml.AppendLine("<tr><td "+ style+ ">教师</td>");
                foreach (DataRow dr in tableMultiScore.Rows)
                {
                    var name = USERManager.GetUserById( Convert.ToInt32(dr["teacherid"])).Name;
                    scoreHtml.Append("<td "+style+">" + name + "</td>");
                }
                scoreHtml.Append("<td "+style+">最终得分</td>");
                scoreHtml.AppendLine("</tr>");
                scoreHtml.AppendLine("<tr><td "+style+ ">打分</td>");
                foreach (DataRow dr in tableMultiScore.Rows)
                {
                    var tsc = Convert.ToDouble(dr["getscore"]);
                    tempScore += tsc;
                    scoreHtml.Append("<td " + style + ">"+tsc + "</td>");
                }
                finalScore = tempScore / tableMultiScore.Rows.Count;
                scoreHtml.Append("<td " +style+">"+ finalScore.ToString("#0.##")+ "</td>");
                scoreHtml.AppendLine("</tr>");
                scoreHtml.AppendLine("</table>");
            }
            return scoreHtml.ToString();
        }

        /// <summary>
        /// Reads teacher_score elements into rows of teacher ID, score and last-updated time.
        /// GetAttribute returns an empty string for a missing attribute, which the conversions
        /// reject with FormatException.
        /// </summary>
        private static DataTable ReadTeacherScoreTable(System.Xml.XmlNode nodeMultiScores)
        {
            DataTable dataMultiScore = new DataTable();
            dataMultiScore.Columns.Add("teacherid", typeof(int));
            dataMultiScore.Columns.Add("getscore", typeof(double));
            dataMultiScore.Columns.Add("lastupdated", typeof(System.DateTime));
            if (nodeMultiScores != null)
            {
                System.Xml.XmlNodeList nodes = nodeMultiScores.SelectNodes("teacher_score");
                foreach (object item in nodes)
                {
                    System.Xml.XmlElement element = (System.Xml.XmlElement)item;
                    dataMultiScore.Rows.Add(new object[] { Convert.ToInt32(element.GetAttribute("teacherid")), Convert.ToDouble(element.GetAttribute("getscore")), Convert.ToDateTime(element.GetAttribute("lastupdated")) });
                }
            }
            return dataMultiScore;
        }
#endregion

        /// <summary>
        /// 记录预览试卷(适用于学生端)
        /// </summary>
        /// <param name="testarrangeID"></param>
        /// <param name="studentuserid"></param>
        /// <returns></returns>
        public static int RecordViewPaper(int testarrangeID, int studentuserid)
        {
            // Returns the paper ID of a test arrangement so a student can view it. While the test
            // has not begun it returns 0 instead and logs the request's address, form and user
            // agent. Errors during that logging are caught, so 0 is still returned.
            int paperid = 0;
            //防止直接访问结果报错。
            Nature.Model.TestArrange data = Nature.BLL.CacheManager.GetCache_TestArrange(testarrangeID);
            paperid = data.PaperID;
            //禁止没有考试开始的时候，查看有答案的试卷，防止考试期间提前泄漏试卷内容。
            if (data.TestBeginTime > DateTime.Now)
            {
                try
                {
                    paperid = 0;
                    Logger.Log(Nature.Common.Logger.LEVEL.NORMAL, "_Paper.aspx.viewStudentSourcePaperByArrangeID", "假paperID:" + paperid);
                    Logger.Log(Nature.Common.Logger.LEVEL.NORMAL, "_Paper.aspx.viewStudentSourcePaperByArrangeID", "非法查阅导出试卷！" +
                        ",IP:" + System.Web.HttpContext.Current.Request.UserHostAddress +
                        ",form:" + System.Web.HttpContext.Current.Request.Form.ToString() +
                        ",request:" + System.Web.HttpContext.Current.Request.UserAgent.ToString());
                    Logger.Log(Nature.Common.Logger.LEVEL.NORMAL, "_Paper.aspx.viewStudentSourcePaperByArrangeID", "非法查阅导出试卷！,Request.Reffer:" + (System.Web.HttpContext.Current.Request.UrlReferrer)??"");
                }
                catch (Exception ex)
                {
                    Logger.Log(Nature.Common.Logger.LEVEL.NORMAL, "_Paper.aspx.viewStudentSourcePaperByArrangeID", "ERROR:" + ex.Message);
                }
            }
            return paperid;
        }


        /// <summary>
        /// 返回学生试卷预览
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentuserid"></param>
        /// <returns></returns>
        public static string CreatePaperPreview2(int paperid, int studentuserid)
        {
            return string.Empty;
        }
        private static System.Collections.Generic.Dictionary<int, Nature.Model.Test.AnswerCache> LoadAnswerCacheFromXML()
        {
            return null;
        }

        /// <summary>
        /// Key-view shortcuts: size 14, default svg format, and encryption on unless the
        /// three-argument form says otherwise.
        /// </summary>
        public static string GetKeyView(Nature.Model.Test.ProblemCache problem)
        {
            return GetDisplayAnswer(problem,14, "",true);
        }
        public static string GetKeyView(Nature.Model.Test.ProblemCache problem, string format)
        {
            return GetDisplayAnswer(problem, 14, format, true);
        }

        public static string GetKeyView(Nature.Model.Test.ProblemCache problem, string format,  bool encrypt)
        {
            return GetDisplayAnswer(problem, 14, format, encrypt);
        }
        /// <summary>
        /// Formats a problem's key for display. Types 8 and 9 unpack KeyAttachments XML into
        /// ~/Temp/p&lt;problemID&gt; and return links to the files, which needs a current
        /// HttpContext. Choice types return GetImageKeys output when encrypt is set and letters
        /// otherwise. Every other type goes through the string-array GetDisplayAnswer.
        /// </summary>
        public static string GetDisplayAnswer(Nature.Model.Test.ProblemCache problem, double fontSize, string format,bool encrypt)
        {
            string problemValue = String.Empty;
            if (problem.Type == 8 || problem.Type == 9)
            {
                List<string> files = new List<string>();
                string folderPath = System.IO.Path.Combine(HttpContext.Current.Server.MapPath("~/Temp"), "p" + problem.ProblemID.ToString());
                if (!string.IsNullOrEmpty(problem.KeyAttachments))
                {
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(problem.KeyAttachments);
                    OutputAttachment(doc.ChildNodes, files, folderPath);
                }
                foreach (string file in files)
                {
                    string filename = Path.GetFileName(file); 
                    problemValue += "<a href=\"temp/p"+problem.ProblemID.ToString()+"/" + filename + "\"  target=\"_blank\">" + filename + "</a><br>";
                }
                return problemValue;
            }
            else if (problem.Type == (int)Nature.Model.QuestionType.MultipleChoice || problem.Type == (int)Nature.Model.QuestionType.MultipleCorrection)
            {
                if(encrypt)
                return GetImageKeys(problem, fontSize, format);
                else
                {
                    string[] strKeys = problem.Keys.ToArray();
                    return GetDisplayAnswer(strKeys, problem.Type);
                }
                
            }
            else
            {
                string[] strKeys = problem.Keys.ToArray();
                return GetDisplayAnswer(strKeys, problem.Type);
            }
        }

        /// <summary>
        /// 将XmlNode节点转成AnswerCache对象，将XML中的图片转换成返回数据
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <param name="answerNode"></param>
        /// <returns></returns>
        public static Nature.Model.Test.AnswerCache GetAnswerCacheFromXmlNode(int studentUserID, System.Xml.XmlNode answerNode)
        {
            // Converts one PR node of the results XML into an AnswerCache. The PID and TYPE
            // attributes and an ANSWER/MAIN child are required; COMMENTS, RESULT (SCORED, SCORE)
            // and TIME (SPEND) are optional. The raw answer is then turned into display text
            // according to the question type.
            Nature.Model.Test.AnswerCache ac = new Nature.Model.Test.AnswerCache();
            ac.ProblemID = Convert.ToInt32(answerNode.Attributes["PID"].Value);
            ac.Type = Convert.ToInt32(answerNode.Attributes["TYPE"].Value);
            System.Xml.XmlNode nodeComments = answerNode.SelectSingleNode("COMMENTS");
            if (nodeComments != null)
            {
                ac.Comments = nodeComments.InnerText;
            }
            System.Xml.XmlNode nodeResult = answerNode.SelectSingleNode("RESULT");
            if (nodeResult != null)
            {
                //<RESULT SCORED="1" SCORE="9" />
                System.Xml.XmlElement ele_check = (System.Xml.XmlElement)nodeResult;
                if (ele_check.HasAttribute("SCORED"))
                {
                    ac.Scored = Convert.ToInt32(ele_check.GetAttribute("SCORED"));
                }
                if (ele_check.HasAttribute("SCORE"))
                {
                    ac.Score = Convert.ToDouble(ele_check.GetAttribute("SCORE"));
                }
            }
            System.Xml.XmlNode nodeTime = answerNode.SelectSingleNode("TIME");
            if (nodeTime != null)
            {
                System.Xml.XmlElement ele = (System.Xml.XmlElement)nodeTime;
                if (ele.HasAttribute("SPEND"))
                {
                    ac.Timespend = Convert.ToInt32(ele.GetAttribute("SPEND"));
                }
            }
            string realAnswer = string.Empty;

            realAnswer = answerNode.SelectSingleNode("ANSWER/MAIN").InnerText;
            //各种题型对应的不同答案，单选的不需要转换，判断需要将结果处理。
            switch (ac.Type)
            {
                // Type 2: "1" shows √ and "0" shows ×, or A and B under BBPlugin; anything else
                // becomes empty.
                case 2://判断
                    string plugin_name = ConfigManager.GetConfig("PluginName");
                    string display_true = "√";
                    string display_false = "×";
                    if ("BBPlugin".Equals(plugin_name))
                    {
                        display_true = "A";
                        display_false = "B";
                    }
                    if (realAnswer.Trim() == "0")
                    {
                        realAnswer = display_false;
                    }
                    else if (realAnswer.Trim() == "1")
                    {
                        realAnswer = display_true;
                    }
                    else
                    {
                        realAnswer = "";
                    }
                    break;
                // Types 4 and 5: comma-separated option indices are sorted and turned into
                // letters, so "2,0" becomes "AC".
                case 5:
                case 4:
                    string chkanswer = string.Empty;
                    if(realAnswer == "undefined")
                    {
                        realAnswer = "";
                    }
                    string[] banswer = realAnswer.Trim().Split(new char[] { ',' });
                    List<int> intanswer = new List<int>();
                    for (int index = 0; index < banswer.Length; index++)
                    {
                        intanswer.Add(Convert.ToInt32(banswer[index].ToString()));
                    }
                    intanswer.Sort();
                    foreach (int index in intanswer)
                    {
                        chkanswer += ((char)(65 + index)).ToString();
                    }
                    realAnswer = chkanswer;
                    break;
                // Type 3: each SUB's text is joined with ";", and an empty one shows 未做, for
                // example "x;未做;".
                case 3:
                    realAnswer = "";
                    foreach (System.Xml.XmlNode bNode in answerNode.SelectNodes("ANSWER/SUBS/SUB"))
                    {
                        if (bNode.InnerText == "")
                        {
                            realAnswer = realAnswer + "未做;";
                        }
                        else
                        {
                            realAnswer = realAnswer + bNode.InnerText + ";";
                        }

                    }
                    break;
                // Type 7: a leading 0 or non-zero value before the first comma becomes 错 or 对 and
                // the rest is kept, so "1,see note" shows "对,see note". A lone integer becomes 对
                // or 错, and other text is kept. Replace acts on every occurrence of the first
                // segment.
                case 7:
                    string tf = string.Empty;
                    if (realAnswer.Contains(","))
                    {
                        string checkt = string.Empty;
                        if (realAnswer.Trim().Split(new char[] { ',' })[0].Trim() == "0")
                        {
                            checkt = "错";
                        }
                        else
                        {
                            checkt = "对";
                        }
                        tf = realAnswer.Replace(realAnswer.Trim().Split(new char[] { ',' })[0], checkt);
                    }
                    else if (isInt(realAnswer))
                    {
                        if (realAnswer.Trim() == "0")
                        {
                            tf = "错";
                        }
                        else
                        {
                            tf = "对";
                        }
                    }
                    else
                    {
                        tf = realAnswer;
                    }
                    realAnswer = tf;
                    break;
                // Type 1: ProcessImages rewrites media src paths under the application path.
                case 1:
                    realAnswer = ProcessImages(realAnswer);
                    break;
                // Type 8 with an empty main answer: attachments are unpacked into
                // ~/Temp/s<studentUserID> and listed as links.
                case 8:
                    if(string.IsNullOrEmpty(realAnswer))
                    {
                        //解压附件
                        List<string> attachments = new List<string>();
                        System.Xml.XmlNode nodeAttachments = answerNode.SelectSingleNode("ANSWER/ATTACHMENTS");
                        string folderpath= System.IO.Path.Combine(HttpContext.Current.Server.MapPath("~/Temp"), "s" + studentUserID.ToString());
                        if (nodeAttachments != null)
                        {
                            if (!Directory.Exists(folderpath))
                            {
                                Directory.CreateDirectory(folderpath);
                            }
                            OutputAttachment(nodeAttachments.ChildNodes, attachments, folderpath);
                        }
                        foreach (string file in attachments)
                        {
                            string filename = Path.GetFileName(file);
                            realAnswer = realAnswer + "<a href=\"temp/s" + studentUserID.ToString() + "/" + filename + "\" target=\"_blank\">" + filename + "</a><br>";
                        }
                    }

                    break;
            }

            ac.Value = realAnswer;

            return ac;
        }

        /// <summary>
        /// Formats the first key, mainly for choice answers. True/false keys map to √ or × (A or B
        /// under BBPlugin). Choice keys may be a JSON array such as [0,2] or a list such as "0,2".
        /// Each index goes through PROBLEMLoader.GetOptionImage, which gives letters or images
        /// depending on the problem's SID and the encryption setting. An empty choice key is logged
        /// and gives an empty string.
        /// </summary>
        public static string GetImageKeys(Nature.Model.Test.ProblemCache problem, double fontSize, string format)
        {
            string value = problem.Keys[0];
            string appPath = GetApplicationPath();
            bool isEncrypt = ConfigManager.GetBoolean("IsPaperPreviewEncrypt", true);
            if(isEncrypt)
            {
                //数据库为NULL或为0则不加密
                isEncrypt = !string.IsNullOrEmpty(problem.SID)&&! ("0".Equals(problem.SID));
            }
            if (problem.Type == (int)Nature.Model.QuestionType.TrueOrFalse)
            {
                string plugin_name = ConfigManager.GetConfig("PluginName");
                string display_true = "√";
                string display_false = "×";
                if ("BBPlugin".Equals(plugin_name))
                {
                    display_true = "A";
                    display_false = "B";
                }
                if (value.Trim() == "0")
                {
                    value = display_false;
                }
                else if (value.Trim() == "1")
                {
                    value = display_true;
                }
                else
                {
                    value = "";
                }
            }
            else if (problem.Type == (int)Nature.Model.QuestionType.MultipleChoice || problem.Type == (int)Nature.Model.QuestionType.MultipleCorrection)
            {
                string imgs = string.Empty;
                if(!string.IsNullOrEmpty(value))
                {
                    List<int> intValues = new List<int>();
                    if(value.StartsWith("["))
                    {
                        foreach (var x in (JsonTextParser.ParseText(value) as JsonArray).Items)
                        {
                            intValues.Add(Convert.ToInt32(x));
                        }
                    }else
                    {
                        string[] arrayValue = value.Trim().Split(new char[] { ',' });
                        foreach (string s in arrayValue)
                        {
                            intValues.Add(Convert.ToInt32(s));
                        }
                    }
                    for (int i = 0; i < intValues.Count; i++)
                    {
                        string imageUrl = PROBLEMLoader.GetOptionImage(intValues[i], fontSize,isEncrypt,appPath,format);
                        imgs += imageUrl;
                    }
                }else
                {
                    Logger.Log(Logger.LEVEL.WARNING, "GetImageKeys","");
                }
                value = imgs;
            
            }
            else if (problem.Type == (int)Nature.Model.QuestionType.FillBlank)
            {
                foreach (string bValue in problem.Keys)
                {
                    value = value + bValue + ";&ensp;&ensp;";
                }
            }
            else if (problem.Type == 7)
            {
                // Type 7 follows the same 对/错 rule as in GetAnswerCacheFromXmlNode.
                string tf = string.Empty;
                if (value.Contains(","))
                {
                    string checkt = string.Empty;
                    if (value.Trim().Split(new char[] { ',' })[0].Trim() == "0")
                    {
                        checkt = "错";
                    }
                    else {
                        checkt = "对";
                    }
                    tf = value.Replace(value.Trim().Split(new char[] { ',' })[0], checkt);
                }
                else if (isInt(value))
                {
                    if (value.Trim() == "0")
                    {
                        tf = "错";
                    }
                    else
                    {
                        tf = "对";
                    }
                }
                else
                {
                    tf = value;
                }
                value = tf;
            }
            return value;
        }

        /// <summary>
        /// Single-key form of the array overload.
        /// </summary>
        public static string GetDisplayAnswer(string key, int type)
        {
            string[] v = new string[] { key };
            return GetDisplayAnswer(v, type);
        }

        /// <summary>
        /// Formats key text by question type, starting from the first key, or from the empty string
        /// when there are no keys. Choice keys accept a JSON-style list: ["0","2"] loses its
        /// brackets and quotes, becomes 0,2 and then "AC"; empty entries are skipped. Fill-blank
        /// joins every key with ";" and two en spaces.
        /// </summary>
        public static string GetDisplayAnswer(string[] keys, int type)
        {
            string value = string.Empty;
            if (keys.Length != 0)
            {
                value = keys[0];
            }
            if (type == (int)Nature.Model.QuestionType.TrueOrFalse) //判断题
            {
                string plugin_name = ConfigManager.GetConfig("PluginName");
                string display_true = "√";
                string display_false = "×";
                if("BBPlugin".Equals(plugin_name))
                {
                    display_true = "A";
                    display_false = "B";
                }
                if (value.Trim() == "0")
                {
                    value = display_false;
                }
                else if (value.Trim() == "1")
                {
                    value = display_true;
                }
                else
                {
                    value = "";
                }
            }
            else if (type == (int)Nature.Model.QuestionType.MultipleChoice || type == (int)Nature.Model.QuestionType.MultipleCorrection)
            {
                string chkanswer = string.Empty;

                if (value.StartsWith("[") )
                {
                    value = value.Trim(new char[] { '[', ']' });
                    value = value.Replace("\"", "");
                }
                string[] banswer = value.Trim().Split(new char[] { ',' });
                for (int index = 0; index < banswer.Length; index++)
                {
                    if (!string.IsNullOrEmpty(banswer[index]))
                    {
                        chkanswer += ((char)(65 + int.Parse(banswer[index]))).ToString();
                    }
                }
                value = chkanswer;
            }
            else if (type == (int)Nature.Model.QuestionType.FillBlank)
            {
                value = "";
                foreach (var s in keys)
                {
                    value = value + s + ";&ensp;&ensp;";
                }
            }
            else if (type == 7)
            {
                string tf = string.Empty;
                if (value.Contains(","))
                {
                    string checkt = string.Empty;
                    if (value.Trim().Split(new char[] { ',' })[0].Trim() == "0")
                    {
                        checkt = "错";
                    }
                    else
                    {
                        checkt = "对";
                    }
                    tf = value.Replace(value.Trim().Split(new char[] { ',' })[0], checkt);
                }
                else if (isInt(value))
                {
                    if (value.Trim() == "0")
                    {
                        tf = "错";
                    }
                    else
                    {
                        tf = "对";
                    }
                }
                else
                {
                    tf = value;
                }
                value = tf;
            }
            return value;
        }

        /// <summary>
        /// For keys longer than five characters, flattens HTML tables into text: row ends become
        /// &lt;br&gt;, cell ends become |, and other table tags are removed. Example:
        /// &lt;table&gt;&lt;tr&gt;&lt;td&gt;a&lt;/td&gt;&lt;td&gt;b&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;
        /// becomes a|b|&lt;br&gt;.
        /// </summary>
        public static string StrReplaceTable(string key)
        {
            if (key.Length > 5)
            {
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)<table[^>]*>", "");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)<tbody[^>]*>", "");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)</tbody[^>]*>", "");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)</table>", "");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)<tr[^>]*>", "");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)</tr>", "<br>");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)<td[^>]*>", "");
                key = System.Text.RegularExpressions.Regex.Replace(key, "(?is)</td>", "|");
            }
            return key;
        }

        /// <summary>
        /// Returns the application path without trailing slashes, refreshing the static field from
        /// the current request when there is one. The root "/" becomes "", so appending "/temp/…"
        /// gives no double slash.
        /// </summary>
        private static string GetApplicationPath()
        {
            if (HttpContext.Current != null)
            {
                PaperPreviewManager.ApplicationPath = HttpContext.Current.Request.ApplicationPath;
            }
            string appPath = PaperPreviewManager.ApplicationPath;
            if (appPath.EndsWith("/"))
            {
                appPath = appPath.TrimEnd('/');
            }
            return appPath;
        }
        /// <summary>
        /// 从字符串抽取图片HTML标记
        /// 将图片Html标记中的文件路径转换为虚拟目录的路径。
        /// </summary>
        /// <param name="strContent">输入的字符串</param>
        /// <returns></returns>
        public static string ProcessImages(string strContent)
        {
            #region 将字符串中的图片和网页链接抽取出来
            // Rewrites the src attributes of img, embed, video, audio, bgsound and object tags so
            // they resolve under the application path, copying all text between tags unchanged.
            // Equation images from ShowEq.ashx keep their query under <app>/Common/ShowEq.ashx.
            // Paths containing Cache/ move under <app>/StudentCenter/Exam/. Any other src is
            // prefixed with the application path. Text without such tags is returned as it is.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                    @"<(img|embed|video|audio|bgsound|object)[^<>]*>",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase
                );
            System.Text.RegularExpressions.MatchCollection matches = regex.Matches(strContent);

            if (matches.Count == 0)
            {
                return strContent;
            }
            if (HttpContext.Current != null)
            {
                PaperPreviewManager.ApplicationPath = HttpContext.Current.Request.ApplicationPath;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Logger.Log(Logger.LEVEL.MANDATORY, "ProcessImages.ApplicationPath", ApplicationPath);
            int nLast = 0;
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                // nLast marks the end of the previous tag, so each pass first copies the text in
                // between.
                sb.Append(strContent.Substring(nLast, match.Index - nLast));
                nLast = match.Index + match.Length;
                string strValue = match.Value;
                string id = GetHtmlNodeAttributeValue(strValue, "id");
                string name = GetHtmlNodeAttributeValue(strValue, "name");


                int iStart = 0;
                int iEnd = 0;
                // iStart and iEnd bound the src attribute within the tag. The tag is rebuilt from
                // the part before it, a new single-quoted src, and the part after iEnd. Example:
                // app path "/exam" and src "/upload/a.png" give src='/exam/upload/a.png'.
                string src = GetHtmlNodeAttributeValue(strValue, "src", out iStart, out iEnd);
                string dstUrl = ApplicationPath;
                if (dstUrl.EndsWith("/"))
                {
                    dstUrl = dstUrl.TrimEnd(new char[] { '/' });
                }
                if (src.IndexOf("ShowEq.ashx") >= 0)
                {
                    string postSRC = src.Substring(src.IndexOf("Common/ShowEq.ashx?") + "Common/ShowEq.ashx?".Length);
                    string dstSRC = dstUrl + "/Common/ShowEq.ashx?" + postSRC;
                    if (iStart > 0)
                    {
                        sb.Append(strValue.Substring(0, iStart));
                        sb.Append("src='" + dstSRC + "'");
                        sb.Append(strValue.Substring(iEnd + 1));
                    }
                }
                else if (src.IndexOf("Cache/") >= 0)
                {
                    string dstSRC = dstUrl + "/StudentCenter/Exam/" + src.Substring(src.IndexOf("Cache/"));
                    sb.Append(strValue.Substring(0, iStart));
                    sb.Append("src='" + dstSRC + "'");
                    sb.Append(strValue.Substring(iEnd + 1));
                }
                else
                {
                    string dstSRC = dstUrl + src;

                    sb.Append(strValue.Substring(0, iStart));
                    sb.Append("src='" + dstSRC + "'");
                    sb.Append(strValue.Substring(iEnd + 1));
                }

            }
            // The text after the last tag is appended here, completing the copy.
            if (matches.Count > 0)
            {
                System.Text.RegularExpressions.Match m = matches[matches.Count - 1];

                sb.Append(strContent.Substring(m.Index + m.Length));
            }
            return sb.ToString();


            #endregion
        }

        /// <summary>
        /// 将附件暂时输出到临时目录中。
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="fileList">输出文件列表</param>
        /// <param name="curPath">输出目录</param>
        public static void OutputAttachment(System.Xml.XmlNodeList nodes, List<string> fileList, string curPath)
        {
            // Writes the files described by an XML tree into curPath. FILE elements hold base64
            // content, replace any existing file with that name, and add each written path to
            // fileList. FOLD elements create a directory. Names whose full path falls outside
            // curPath are skipped. Every child node is cast to XmlElement.
            foreach (object item in nodes)
            {
                System.Xml.XmlElement element = (System.Xml.XmlElement)item;
                if (element.Name == "FOLD")
                {
                    string path = System.IO.Path.Combine(curPath, element.GetAttribute("NAME"));
                    if (!IsInsideFolder(curPath, path))
                    {
                        continue;
                    }
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    OutputAttachment(element.ChildNodes, fileList, curPath);
                }
                else if (element.Name == "FILE")
                {
                    string filename = System.IO.Path.Combine(curPath, element.GetAttribute("NAME"));
                    if (!IsInsideFolder(curPath, filename))
                    {
                        continue;
                    }
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }
                    System.IO.FileStream fs = System.IO.File.Create(filename);
                    byte[] buffer = Convert.FromBase64String(element.InnerText);
                    fs.Write(buffer, 0, buffer.Length);
                    fs.Close();
                    fileList.Add(filename);
                }
            }
        }

        /// <summary>
        /// Compares full paths, ignoring case, against the folder with exactly one trailing
        /// separator, so a sibling such as …\p10 does not count as inside …\p1. GetFullPath
        /// resolves ".." segments before the comparison.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 从标签中获取属性的值
        /// </summary>
        /// <param name="htmlTag">完整的标签</param>
        /// <param name="attrName">属性名</param>
        /// <param name="iStart">属性位置的开始index</param>
        /// <param name="iEnd">属性位置的结束index</param>
        /// <returns>属性的值</returns>
        static string GetHtmlNodeAttributeValue(string htmlTag, string attrName, out int iStart, out int iEnd)
        {
            // Extracts an attribute value from one tag, along with its position. After the name
            // and =, leading whitespace is skipped and an opening quote is remembered. The value
            // ends at the next quote, or at whitespace or > when unquoted. iStart is where the
            // name starts and iEnd is the index of the terminating character. Example: in <img
            // src='a.png'>, src gives a.png, iStart 5 and iEnd 15, the closing quote. Without a
            // match the result is empty and both indexes are 0.
            System.Text.StringBuilder sb = new StringBuilder("");

            iStart = 0;
            iEnd = 0;

            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(htmlTag, @"\b" + attrName + @"[\s]*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (m.Success)
            {
                iStart = m.Index;
                string subStr = htmlTag.Substring(m.Index + m.Value.Length);

                bool beginMatch = true;
                string quotStr = string.Empty;
                for (int subStrIndex = 0; subStrIndex < subStr.Length; subStrIndex++)
                {

                    // Whitespace before the value is skipped, kept inside quotes, and ends an
                    // unquoted value.
                    if (char.IsWhiteSpace(subStr, subStrIndex))
                    {
                        if (beginMatch)
                        {
                            continue;
                        }
                        else if (quotStr == "\'" || quotStr == "\"")
                        {
                            sb.Append(subStr[subStrIndex]);
                        }
                        else
                        {
                            //strBuilder should not add this char
                            iEnd = subStrIndex;
                            break;
                        }
                    }
                    else if (subStr[subStrIndex] == '\'')
                    {
                        if (beginMatch)
                        {
                            quotStr = "\'";
                        }
                        else
                        {
                            //strBuilder should not add this char
                            iEnd = subStrIndex;
                            break;
                        }
                    }
                    else if (subStr[subStrIndex] == '\"')
                    {
                        if (beginMatch)
                        {
                            quotStr = "\"";
                        }
                        else
                        {
                            //strBuilder should not add this char
                            iEnd = subStrIndex;
                            break;
                        }
                    }
                    //考虑没有单引号或是双引号的情况
                    else if (subStr[subStrIndex] == '>' && quotStr == string.Empty)
                    {
                        iEnd = subStrIndex;
                        break;
                    }
                    else
                    {
                        //strBuilder should add this char
                        sb.Append(subStr[subStrIndex]);
                    }

                    beginMatch = false;
                }
                // Converts iEnd from an offset within subStr into an index within the whole tag.
                iEnd = iStart + m.Length + iEnd;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Overload for callers that need only the value.
        /// </summary>
        static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
        {
            int iStart = 0;
            int iEnd = 0;
            return GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
        }

        /// <summary>
        /// True when int.Parse accepts the text, which includes surrounding whitespace and a sign,
        /// such as " 5 " and "-3". Null, empty and out-of-range values give false.
        /// </summary>
        public static bool isInt(string num)
        {
            int result;
            try
            {
                result = int.Parse(num);
            }
            catch
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 当数值位数小于2时，如6转换为06
        /// </summary>
        /// <param name="pProblemNum"></param>
        /// <returns></returns>
        static string FormatProblemNum(int pProblemNum)
        {

            // Pads single-digit numbers with a zero, so 6 becomes "06". Negatives such as -5
            // already have two characters and stay unchanged.
            if (pProblemNum.ToString().Length == 1)
            {
                return string.Format("{0:00}", pProblemNum);
            }
            else
            {
                return pProblemNum.ToString();
            }

        }
       
     
        /// <summary>
        /// Builds the default answer sheet straight from the paper's cached problems and print
        /// settings. mode "exportsheet" sets isShowTestPaper on the parsed settings object so the
        /// sheet container is not hidden; only this in-memory copy changes.
        /// </summary>
        public static string CreatePaperAnswerSheet(int paperID, Dictionary<string,string>options)
        {
            Nature.Model.PAPER paper = PaperManager.GetPaper(paperID);
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperID);

            string settingJson = PaperPrintSettingManager.GetPaperPrintSetting(paperID);
            JsonObject curPrintFormatJson = Nature.Common.Json.JsonTextParser.ParseText(settingJson) as JsonObject;

            DataTable table_Partitioninfo = StatPartitionInfo(problems);
            if(options.ContainsKey("mode"))
            {
                if("exportsheet" == options["mode"])
                {
                    curPrintFormatJson.setAttribute("isShowTestPaper", true);

                }
            }
            return GetTestPaperRegionSetting(problems, paper, table_Partitioninfo, curPrintFormatJson);

        }

        /// <summary>
        /// Builds the answer-sheet variant with an optional header and a student-number grid.
        /// Choice and true/false items are collected per partition and printed as bubble rows in
        /// columns when the partition ends. Fill-blank items get underlines and other items get
        /// blank lines. testPaperSetting may override the grid length (code_length, default 14),
        /// the column count per partition and the line count per problem.
        /// </summary>
        public static string CreatePaperAnswerSheet_BB(int paperID, Dictionary<string, string> options)
        {
            Nature.Model.PAPER paper = PaperManager.GetPaper(paperID);
            Dictionary<int, Nature.Model.Test.ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperID);

            string settingJson = PaperPrintSettingManager.GetPaperPrintSetting(paperID);
            JsonObject curPrintFormatJson = Nature.Common.Json.JsonTextParser.ParseText(settingJson) as JsonObject;
            JsonObject testpaperSetting = null;
            int code_length = 14;
            if (curPrintFormatJson.ContainsKey("testPaperSetting"))
            {
                testpaperSetting = (curPrintFormatJson["testPaperSetting"] as JsonObject);
                if(testpaperSetting != null)
                {
                    if (testpaperSetting.ContainsKey("code_length"))
                    {
                        code_length = Convert.ToInt32(testpaperSetting["code_length"]);
                    }

                }
            }

            JsonObject problemShowSetting = (curPrintFormatJson["problemRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            JsonObject partitionShowSetting = (curPrintFormatJson["partitionRegionSetting"] as JsonObject)["showSetting"] as JsonObject;
            //是否随机题目顺序
            bool isPartitionRandom = Convert.ToBoolean(partitionShowSetting["isPartitionRandom"]);
            int partitionRandomSeed = 0;
            if (partitionShowSetting.ContainsKey("seed"))
            {
                partitionRandomSeed = Convert.ToInt32(partitionShowSetting["seed"]);
            }
            bool isProblemRandom = Convert.ToBoolean(problemShowSetting["isProblemRandom"]);
            int problemRandomSeed = 0;
            if (problemShowSetting.ContainsKey("seed"))
            {
                problemRandomSeed = Convert.ToInt32(problemShowSetting["seed"]);
            }
            //小题样式
            JsonObject jsonProblemStyleSetting = (curPrintFormatJson["problemRegionSetting"] as JsonObject)["styleSetting"] as JsonObject;
            string fontSize = jsonProblemStyleSetting["fontSize"].ToString();

            string fontFamily = jsonProblemStyleSetting["fontFamily"].ToString();
            string styles = "font-size:" + fontSize + "px;font-family:" + fontFamily + ";";
            string numSuffix = jsonProblemStyleSetting["problemNumSuffix"].ToString();
            string answerBlanks = problemShowSetting["rightAnswerBlanks"].ToString();
            answerBlanks = "1.5";
            string orderNum = problemShowSetting["orderNum"].ToString();

            // GetRandomOrder gets the same print-setting seeds as the paper preview, so the
            // numbers on the sheet follow the printed paper's order.
            List<int> randomProblemID = GetRandomOrder(paperID, isPartitionRandom, partitionRandomSeed, isProblemRandom, problemRandomSeed);

            string titleRegion = GetTitleRegionSetting(paper, curPrintFormatJson);

            StringBuilder sb = new StringBuilder();
            if(options.ContainsKey("showAnswersheetTitle"))
            {
                // The optional header prints the semester from GetSemesterName, then the paper
                // name followed by 答题卷, then a line for the unit and the name.
                if(Convert.ToBoolean(options["showAnswersheetTitle"]))
                {
                    string modelStyle = "font-family:仿宋_GB2312;font-size:18px!important";
                    modelStyle = "text-align:center;" + modelStyle;
                    string strHtml = "示例大学$学年学期$";
                       string day = GetSemesterName(paper.DateUsed.Value);
                       strHtml = strHtml.Replace("$学年学期$", day);
                        sb.Append("<p id=\"_mainTitle\" style=\"" + modelStyle + "\">" + strHtml + "</p>");
                    string strTitle = "$试卷名称$答题卷";
                    strTitle = strTitle.Replace("$试卷名称$", paper.Name);
                    modelStyle = "font-family:黑体;font-size:18px!important";
                    modelStyle = "text-align:center;" + modelStyle;
                    sb.Append("<div id=\"\" style=\"" + modelStyle + "\">" + strTitle + "</div>");
                    modelStyle = "text-align:left;font-family:黑体;font-size:14px!important";
                    string strStudent = " 单 位（学员队及教学班）：________________姓名：__________";
                    sb.Append("<p style=\"" + modelStyle + "\">"+strStudent+"</p>");
                }
            }
            if(options.ContainsKey("showCodeTable"))
            {
                if(Convert.ToBoolean(options["showCodeTable"]))
                {
                    string codeTable = CreateStudentCodeTable(code_length);
                    sb.Append("<p>");
                    sb.Append(codeTable);
                    sb.Append("</p>");
                }
            }

            Logger.Log(Logger.LEVEL.NORMAL, "调试CreatePaperAnswerSheet_BB", "PaperID:" + paperID);

            DataTable table_Partitioninfo = StatPartitionInfo(problems);

            int problemIndex = 1;
            int index = 1;
            int curPatitionID = 0;
            int partition_no = 0;

            List<int> lst = new List<int>();
            int subMaxCount = 2;
            foreach (int pid in randomProblemID)
            {
                // The lookup happens outside the try, so an ID missing from problems ends the
                // method with an exception. Errors inside the try are swallowed, and that problem
                // is left out.
                Nature.Model.Test.ProblemCache problem = problems[pid];
                try
                {

                    if (problem.IsGroup)
                    {
                        continue;
                    }
                    if (problem.PartitionID != curPatitionID)
                    {
                        // orderNum "1" keeps the numbering continuous; other values restart at 1
                        // for each partition.
                        if (!("1".Equals(orderNum)))
                        {
                            problemIndex = 1;
                        }
                        partition_no++;
                        string partitionRegion = GetPartitionRegion_BB(problem.PartitionID, partition_no, table_Partitioninfo, curPrintFormatJson);
                        //-------------解决多行问题
                        if(lst.Count>0)
                        {
                            // This flush runs before curPatitionID is updated, so the col_count_
                            // and option_count_ keys refer to the partition that just ended.
                            int col_count = 2;
                            if(testpaperSetting != null)
                            {
                                string optionKey = "option_count_" + curPatitionID;
                                if (testpaperSetting.ContainsKey(optionKey))
                                {
                                   int option_count = Convert.ToInt32(testpaperSetting[optionKey]);
                                }
                                string setKey = "col_count_" + curPatitionID;
                                if (testpaperSetting.ContainsKey(setKey))
                                {
                                    col_count = Convert.ToInt32(testpaperSetting[setKey]);
                                }
                            }
                            // Numbers are laid out column-major: rows = ceil(count / columns), and
                            // row r shows lst[r], lst[r + rows] and so on. Example: items 1 to 7
                            // in 2 columns give 4 rows; row 0 holds 1 and 5, and row 3 holds only
                            // 4. Every item shows subMaxCount bubbles, which is the most options
                            // seen in the partition and at least 2.
                            int chu = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(lst.Count) / Convert.ToDecimal(col_count)));
                            for (int kkk = 0; kkk < chu; kkk++)
                            {
                                sb.Append("<p>");
                                int problemOrder = lst[kkk];
                                sb.Append("<span>" + ((problemOrder < 10) ? "&ensp;" : "") + problemOrder + "</span><span> " + numSuffix + "</span>");
                                for (int kk = 0; kk < subMaxCount; kk++)
                                {
                                    sb.Append("[" + Convert.ToChar(65 + kk) + "]&ensp;");
                                }
                                for (int k2 = 1; k2 < col_count; k2++)
                                {
                                    // Between columns, (20 - 2 × columns) / columns en spaces are
                                    // inserted, for example 8 for two columns.
                                    for (int kp = (20 - col_count * 2) / col_count, kc = 0; kc < kp; kc++)
                                    {
                                        sb.Append("&ensp;");
                                    }

                                    if (kkk + chu * k2 < lst.Count)
                                    {
                                        int problemOrder2 = lst[kkk + chu * k2];
                                        sb.Append("<span>" + ((problemOrder2 < 10) ? "&ensp;" : "") + problemOrder2 + "</span><span> " + numSuffix + "</span>");
                                        for (int kk = 0; kk < subMaxCount; kk++)
                                        {
                                            sb.Append("[" + Convert.ToChar(65 + kk) + "]&ensp;");
                                        }
                                    }
                                }
                                sb.Append("</p>");
                            }
                        }
                        //-------------解决多行问题

                        sb.AppendLine("<p>&ensp;</p>");
                        sb.AppendLine(partitionRegion);
                        lst = new List<int>();
                        // The number list and the bubble count restart for the new partition.
                        subMaxCount = 2;
                    }
                    curPatitionID = problem.PartitionID;

                    if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC || problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC)
                    {
                        // Choice items record their number and raise subMaxCount when they have
                        // more options, counting the group's shared options under ShareGroup.
                        lst.Add(problemIndex);
                        int subCount = 0;
                        if(problem.PartitionExt.ShareGroup)
                        {
                            int groupID = problem.GroupID * -1;
                            subCount = problems[groupID].Subs.Count;
                        }
                        else
                        {
                            subCount = problem.Subs.Count;
                        }
                        subMaxCount = subCount > subMaxCount ? subCount : subMaxCount;
                    }
                    else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN)
                    {

                        // True/false items are listed like choice items and show two bubbles
                        // unless a choice item in the same partition raised the count.
                        lst.Add(problemIndex);

                    }
                    else if (problem.PartitionExt.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_FB)
                    {

                        sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                        sb.Append("<p style=\"" + styles + "\"><span>" + problemIndex.ToString().PadLeft(2) + "</span><span>" + numSuffix + "</span>");


                        int keyno = 0;
                        foreach (string strKey in problem.Keys)
                        {

                            if (keyno > 0)
                            {
                                sb.Append("、");
                            }
                            // Each blank is an underline of 6 plus the key's width at size 16 when
                            // that width exceeds 6, and 8 underscores otherwise. Example: a key of
                            // width 10 gets 16 underscores.
                            int strLength = GetWordDLength(strKey, 16);
                            if (strLength > 6)
                            {
                                sb.Append(new string('_', 6 + strLength));
                            }
                            else
                            {
                                sb.Append("________");
                            }
                            keyno++;
                        }

                        sb.Append("。</p></div>");

                    }
                    else
                    {
                        sb.Append("<div class=\"testPaperAnswer\" problemID=\"" + problem.ProblemID + "\">");
                        sb.Append("<p style=\"" + styles + "\"><span>" + problemIndex.ToString().PadLeft(2) + "</span><span>" + numSuffix + "</span></p>");
                        string key = problem.Keys[0];
                        //根据字数长度每40个字符一行。

                        int breakIntervals = key.Length / 40 + 1;//正常试题为key.Length/17
                        // Lines: key.Length / 40 + 1 (integer division), times the 1.5 factor,
                        // rounded up. A line_count_<problemID> entry in testPaperSetting overrides
                        // the result. Example: a 50-character key gives 2 intervals and 3 lines.
                        int breakLines = breakIntervals;
                        if (answerBlanks != "" && answerBlanks != "0")
                        {
                            breakLines = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(answerBlanks) * Convert.ToDouble(breakIntervals)));

                        }
                        if (testpaperSetting != null) 
                        {
                            string lineKey = "line_count_" + problem.ProblemID;
                            if (testpaperSetting.ContainsKey(lineKey))
                            {
                                breakLines = Convert.ToInt32(testpaperSetting[lineKey]);
                            }
                        }
                        for (int breakKey = 0; breakKey < breakLines; breakKey++)
                        {
                            sb.Append("<p>&ensp;</p>");
                        }
                        sb.Append("</div>");
                    }

                    problemIndex++;
                    index++;
                }
                catch (Exception)
                {
                }
            }
            //--------解决单行答卷纸问题

            if (lst.Count > 0)
            {

                // Prints the last partition's bubble rows, since no later partition change will
                // flush them.
                int col_count = 2;
                if (testpaperSetting != null)
                {
                    string optionKey = "option_count_" + curPatitionID;
                    if (testpaperSetting.ContainsKey(optionKey))
                    {
                        int option_count = Convert.ToInt32(testpaperSetting[optionKey]);
                    }
                    string setKey = "col_count_" + curPatitionID;
                    if (testpaperSetting.ContainsKey(setKey))
                    {
                        col_count = Convert.ToInt32(testpaperSetting[setKey]);
                    }
                }

                int chu = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(lst.Count) / Convert.ToDecimal(col_count)));
                for (int kkk = 0; kkk < chu; kkk++)
                {
                    sb.Append("<p>");
                    int problemOrder = lst[kkk];
                    sb.Append("<span>" + ((problemOrder < 10) ? "&ensp;" : "") + problemOrder + "</span><span> " + numSuffix + "</span>");
                    for (int kk = 0; kk < subMaxCount; kk++)
                    {
                        sb.Append("[" + Convert.ToChar(65 + kk) + "]&ensp;");
                    }
                    for (int k2 = 1; k2 < col_count; k2++)
                    {
                        // Here the gap between columns is 20 / columns en spaces, for example 10
                        // for two columns.
                        for (int kp = 20 / col_count, kc = 0; kc < kp; kc++)
                        {
                            sb.Append("&ensp;");
                        }

                        if (kkk + chu * k2 < lst.Count)
                        {
                            int problemOrder2 = lst[kkk + chu * k2];
                            sb.Append("<span>" + ((problemOrder2 < 10) ? "&ensp;" : "") + problemOrder2 + "</span><span> " + numSuffix + "</span>");
                            for (int kk = 0; kk < subMaxCount; kk++)
                            {
                                sb.Append("[" + Convert.ToChar(65 + kk) + "]&ensp;");
                            }
                        }
                    }
                    sb.Append("</p>");
                }
            }
            //--------解决单行答卷纸问题

            return sb.ToString();
        }
        /// <summary>
        /// 根据日期获取学年学期名称
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string GetSemesterName(DateTime d)
        {
            // Names the school year and semester that contain d. Term starts come from
            // Term1_StartTime and Term2_StartTime (defaults 08月15日 and 02月15日) and are parsed with
            // d's year. The second start moves a year later when it falls earlier, so the span
            // from the first start up to the second is semester one. Dates before the first start
            // shift both starts back a year and belong to the previous school year.
            int year = d.Year;
            string term1 = ConfigManager.GetConfig("Term1_StartTime");
            string term2 = ConfigManager.GetConfig("Term2_StartTime");

            if (string.IsNullOrEmpty(term1))
            {
                term1 = "08月15日";
            }
            if(string.IsNullOrEmpty(term2))
            {
                term2 = "02月15日";
            }
            var date1 = Convert.ToDateTime(year + "年" + term1);
            var date2 = Convert.ToDateTime(year + "年" + term2);
            if(date2<date1)
            {
                date2 = date2.AddYears(1);
            }
            int schoolYear = year;
            string season = "秋季";
            int semester = 1;
            if (d >= date1)
            {
                //秋季学期
                if (d < date2)
                {
                    // With the defaults, an October day of year Y lands here and gives
                    // "Y-(Y+1)学年度第一学期".
                    semester = 1;
                }
                else
                {
                    semester = 2;
                }
            }
            else
            {
                date1 = date1.AddYears(-1);
                date2 = date2.AddYears(-1);
                schoolYear = year - 1;
                if (d >= date1)
                {
                    //春季学期
                    if (d < date2)
                    {
                        // With the defaults, a March day of year Y falls before the shifted second
                        // start only if it is earlier than that start. Since March comes after the
                        // February start, it reaches the branch below and gives "(Y-1)-Y学年度第二学期".
                        semester = 1;
                        season = "秋季";
                    }
                    else
                    {
                        semester = 2;
                        season = "春季";
                    }
                }
            }
            string plugin_Name = ConfigManager.GetConfig("PluginName");
            // BBPlugin prints a single year: the school year for semester one and the following
            // year for semester two, then the season name, such as "Y年秋季学期" for an October day.
            if ("BBPlugin".Equals(plugin_Name))
            {
                return (((semester == 1) ? schoolYear : schoolYear + 1)) + "年" + season + "学期";
            }
            if (semester == 1)
            {
                season = "第一";
            }
            else if (semester == 2)
            {
                season = "第二";

            }
            return schoolYear.ToString() + "-" + (schoolYear + 1).ToString() + "学年度" + season + "学期";
        }
    }
}
