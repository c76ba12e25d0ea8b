/*
 * Builds exam papers as maps from problem ID to mark, using several drawing strategies over
 * problem search results. It also copies course data into a separate test-generation database.
 * Each strategy parses a JSON condition, fetches candidate problems as DataTables and draws from
 * them at random. A grouped problem drawn this way is expanded into the member problems listed in
 * its hierarchy. The percent-based strategy then rebalances its targets with
 * StatPaperProblemConditions. The count-based strategy rebalances feature 3 marks through
 * AutoReplaceProblem, which HandlePaperRepetitionRate also uses to trade away problems seen on
 * earlier papers.
 */
using System;
using System.Collections.Generic;
using Nature.Common.Json;
using System.Xml;
using System.Data;
using Nature.DAL;
using Scripting;
using Nature.DAL.Util;
using System.Data.Common;
using Nature.Common;
using Nature.Model;
using Nature.Model.Test;

namespace Nature.BLL.TestGen
{
    public partial class PAPERCreator
    {
        public PAPERCreator()
        {

        }

        /// <summary>
        /// Shared lock for TransferCOURSEToSmall, so only one thread in the process checks and
        /// copies courses at a time; without it two calls for the same missing course could both
        /// find it absent and both run the copy.
        /// </summary>
        private static object objSync = new object();

        /// <summary>
        /// Picks problems so that each course, content and feature partition named in
        /// jsonFeaturePercent gets close to its share of totalWeight. The JSON has a contents
        /// array, each entry with courseID or contentID and a percent, and a features array of
        /// featureid entries with partitions of fpid and percent. Each returned value is the
        /// problem's scaled mark, totalScore * featurevalue2 / totalWeight; with totalScore 100,
        /// totalWeight 50 and featurevalue2 5 the mark is 10.
        /// </summary>
        public static Dictionary<int, double> CreatePaperByFeaturePercent(string contentIDs, double totalScore, double totalWeight, string jsonFeaturePercent)
        {
            string courseIDs = string.Empty;
            #region 获取课程
            // Distinct course IDs behind the given contents, joined with commas; they are used
            // only to ask which feature partitions apply in the availability step below.
            List<int> list_courseids = new List<int>();
            foreach (DataRow dr in CONTENTService.GetCourseIDsByContentIDs(contentIDs).Rows)
            {
                if (!list_courseids.Contains(Convert.ToInt32(dr["courseID"])))
                {
                    list_courseids.Add(Convert.ToInt32(dr["courseID"]));
                }
            }
            courseIDs = Util.Join(",", list_courseids);
            #endregion

            // One row per target: Type is "course", "content" or "feature_N", PartitionID the
            // course, content or partition ID, Weight its share of totalWeight, Current the amount
            // chosen so far and Distance Current minus Weight. Rows are added with four values, so
            // Distance stays null until StatPaperProblemConditions fills it, which happens before
            // anything reads it.
            DataTable table_Condition = new DataTable();

            table_Condition.Columns.Add("Type", typeof(string));
            table_Condition.Columns.Add("PartitionID", typeof(int));
            table_Condition.Columns.Add("Weight", typeof(double));
            table_Condition.Columns.Add("Current", typeof(double));
            table_Condition.Columns.Add("Distance", typeof(double));

            // Target types in first-seen order, each listed once; this order also decides which
            // type is balanced first in the swapping pass.
            List<string> list_feature_types = new List<string>();
            List<string> list_feature_types_processed = new List<string>();

            #region 为table_Condition添加行

            JsonObject json = JsonTextParser.ParseText(jsonFeaturePercent) as JsonObject;
            foreach (JsonObject jcontent in (json.getAttribute("contents") as JsonArray).Items)
            {
                if (jcontent.ContainsKey("courseID"))
                {
                    int id = Convert.ToInt32(jcontent.getAttribute("courseID").ToString());
                    double p = Convert.ToDouble(jcontent.getAttribute("percent"));
                    // A percent is a fraction of totalWeight: with totalWeight 50 and percent 0.2
                    // the course target is 10.
                    double partition_weight = totalWeight * p;

                    table_Condition.Rows.Add("course", id, partition_weight, 0);

                    if (!list_feature_types.Contains("course"))
                        list_feature_types.Add("course");
                }
                else
                {
                    int id = Convert.ToInt32(jcontent.getAttribute("contentID").ToString());
                    double p = Convert.ToDouble(jcontent.getAttribute("percent"));
                    double partition_weight = totalWeight * p;

                    table_Condition.Rows.Add("content", id, partition_weight, 0);

                    if (!list_feature_types.Contains("content"))
                        list_feature_types.Add("content");
                }
            }

            JsonArray jFeatures = json.getAttribute("features") as JsonArray;
            List<int> list_feature_1_partitionIDs = new List<int>();
            // Every feature ID named in the JSON is passed to the problem search, whether or not
            // it ends up restricted.
            List<int> list_featureIDs = new List<int>();
            foreach (JsonObject jfeature in jFeatures.Items)
            {
                int featureid = Convert.ToInt32(jfeature.getAttribute("featureid"));
                list_featureIDs.Add(featureid);
                JsonArray jPartitions = jfeature.getAttribute("partitions") as JsonArray;
                // The type key carries the feature ID, so feature 4 gives "feature_4"; later code
                // gets the ID back by splitting on '_' or by skipping the eight characters of
                // "feature_".
                string sType = "feature_" + featureid;
                foreach (JsonObject jPartition in jPartitions.Items)
                {
                    int fpid = Convert.ToInt32(jPartition.getAttribute("fpid"));
                    double p = Convert.ToDouble(jPartition.getAttribute("percent"));
                    double partition_weight = totalWeight * p;
                    if (featureid == 1)
                    {
                        list_feature_1_partitionIDs.Add(fpid);
                    }
                    table_Condition.Rows.Add(sType, fpid, partition_weight, 0);

                }

                if (!list_feature_types.Contains(sType))
                    list_feature_types.Add(sType);
            }

            #endregion
            #region 确定可用的指标值
            // Builds a search restriction only for features where some partition returned for
            // these courses has no target row. Example: if partitions 5, 6 and 7 come back and
            // only 5 and 7 have targets, the feature is limited to values "5,7"; if every
            // partition has a target, nothing is added for that feature.
            List<JsonObject> list_avaliable_Partition = new List<JsonObject>();

            foreach (string sFeaturetype in list_feature_types)
            {
                if (sFeaturetype.StartsWith("feature_"))
                {
                    bool bDelete = false;
                    int featureid = Convert.ToInt32(sFeaturetype.Split('_')[1]);
                    List<FEATUREPARTITION> list_fp = FEATUREPARTITIONManager.GetCommonFeaturePartiton(featureid, courseIDs);
                    List<int> list_available = new List<int>();

                    foreach (FEATUREPARTITION fp in list_fp)
                    {
                        if ((table_Condition.Select("type='" + sFeaturetype + "' and  PartitionID=" + fp.FeaturepartitionID).Length > 0))
                        {
                            list_available.Add(fp.FeaturepartitionID);
                        }
                        else
                        {
                            bDelete = true;
                        }
                    }
                    if (bDelete)
                    {
                        #region MyRegion
                        JsonObject jFeature = new JsonObject();

                        string fsIDs = Util.Join(",", list_available);

                        jFeature.setAttribute("featureid", featureid);
                        jFeature.setAttribute("values", fsIDs);

                        list_avaliable_Partition.Add(jFeature);
                        #endregion
                    }
                }
            }

            // Stays an empty string when no feature needed restricting; otherwise it becomes a
            // JSON object whose features array holds featureid and values pairs.
            string json_available = "";

            if (list_avaliable_Partition.Count > 0)
            {
                JsonObject json_new = new JsonObject();
                json_new.setAttribute("features", list_avaliable_Partition.ToArray());
                json_available = json_new.ToString();
            }



            #endregion
            // The result rows are the candidate pool; later filters read its problemID,
            // problemGroupID, courseID, contentIDs, featurePartitionID and featurevalueN columns,
            // and the swapping pass removes rows from it.
            DataTable dt_problems = PROBLEMService.GetProblemInfoBySearch(contentIDs, "", json_available, list_featureIDs);
            // Chosen problems keyed by problem ID, so a problem can appear only once; the values
            // are scaled marks, not raw featurevalue2.
            Dictionary<int, double> problemMarks = new Dictionary<int, double>();

            // Same columns as the pool but no rows; it receives copies of chosen pool rows so the
            // swapping pass can find chosen problems of a target with the same filters used on the
            // pool.
            DataTable temp_dt_problems = dt_problems.Clone();

            Random rand = new Random();

            // The first pass fills one target type only, chosen in the order feature_1, then
            // content, then course, otherwise the first type listed. The other types are only
            // measured afterwards, and then evened out by swapping chosen problems.
            string sFirstType = "feature_1";

            if (list_feature_types.Contains("feature_1"))
            {
                sFirstType = "feature_1";

            }
            else if (list_feature_types.Contains("content"))
            {
                sFirstType = "content";
            }
            else if (list_feature_types.Contains("course"))
            {
                sFirstType = "course";
            }
            else
            {
                // Reached only when no feature_1, content or course target exists; indexing
                // element 0 throws if the JSON listed no targets at all.
                sFirstType = list_feature_types[0];
            }



            // Each target of the chosen type is filled in turn, in table order, from pool problems
            // that match it.
            DataRow[] firstTypeConditions = table_Condition.Select("Type='" + sFirstType + "'");

            if (firstTypeConditions.Length > 0)
            {
                foreach (DataRow conditionRow in firstTypeConditions)
                {
                    int partitionID = Convert.ToInt32(conditionRow["PartitionID"]);
                    double weight = Convert.ToDouble(conditionRow["weight"]);
                    double current = Convert.ToDouble(conditionRow["current"]);

                    DataRow[] candidateRows = null;
                    if ("feature_1".Equals(sFirstType))
                    {
                        candidateRows = dt_problems.Select("featurePartitionID=" + partitionID);
                    }
                    else if ("course".Equals(sFirstType))
                    {
                        candidateRows = dt_problems.Select("courseID=" + partitionID);
                    }
                    else if ("content".Equals(sFirstType))
                    {
                        // contentIDs holds a comma-separated list, so four LIKE patterns match the
                        // ID alone, in the middle, at the start or at the end; for 12 they match
                        // "12", "3,12,7", "12,5" and "5,12" but not "112" or "3,120".
                        candidateRows = dt_problems.Select("contentIDs like '" + partitionID + "' or contentIDs like '%," + partitionID + ",%' or contentIDs like '" + partitionID + ",%' or contentIDs like '%," + partitionID + "'");
                    }
                    else
                    {
                        int fpid = Convert.ToInt32(sFirstType.Split('_')[1]);
                        // Any other feature compares its featurevalueN column directly with the
                        // partition ID; for feature_4 the filter is featurevalue4 equal to the
                        // PartitionID.
                        candidateRows = dt_problems.Select("featurevalue" + fpid + "=" + partitionID);
                    }
                    // tryCount rises only when a draw hits an already chosen problem and is never
                    // reset, so the loop ends when the weight is reached, when there are no
                    // candidates, or after more than 500 repeat draws for this target.
                    int tryCount = 0;
                    while (weight > current && candidateRows.Length > 0)
                    {
                        if (tryCount > 500)
                        {
                            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "PaperCreator.CreatePaperByFeatureePecent", "尝试抽取试题超过500次，无法再找到符合条件的试题！");
                            break;

                        }
                        int randomIndex = rand.Next(candidateRows.Length);
                        int problemID = Convert.ToInt32(candidateRows[randomIndex]["problemID"]);
                        int problemgroupID = Convert.ToInt32(DBUtil.DB2Value(candidateRows[randomIndex]["problemGroupID"], 0));


                        // A grouped problem is not taken alone: every member listed as a PROBLEM
                        // element of the group hierarchy is considered, even one that belongs to
                        // another target, and each added member's featurevalue2 counts toward this
                        // target's Current.
                        if (problemgroupID > 0)
                        {
                            PROBLEMGROUPManager.GetProblemGroup(problemgroupID);
                            XmlDocument xmldoc = new XmlDocument();
                            xmldoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(problemgroupID));
                            XmlNodeList xnodelist = xmldoc.DocumentElement.SelectNodes("PROBLEM");

                            foreach (XmlNode xn in xnodelist)
                            {
                                problemID = Convert.ToInt32(xn.Attributes["ID"].Value);
                                DataRow[] drProblems = dt_problems.Select("problemID=" + problemID);
                                // Members not found exactly once in the pool are skipped, so group
                                // members outside the searched contents never enter the paper.
                                if (drProblems.Length == 1)
                                {
                                    double mark = Convert.ToInt32(drProblems[0]["featurevalue2"]);
                                    double PartitionMark = totalScore * mark / totalWeight;
                                    if (!problemMarks.ContainsKey(problemID))
                                    {
                                        current += mark;
                                        problemMarks.Add(problemID, PartitionMark);
                                        temp_dt_problems.ImportRow(drProblems[0]);

                                    }
                                    else
                                    {
                                        tryCount++;
                                    }
                                }

                            }
                            // Skips the single-problem path below, which would otherwise add the
                            // drawn row again under the last member's ID.
                            continue;
                        }



                        // Current grows by the raw featurevalue2 while the stored mark is scaled;
                        // featurevalue2 3 with totalScore 100 and totalWeight 50 adds 3 to Current
                        // and stores a mark of 6.
                        double dblMark = Convert.ToInt32(candidateRows[randomIndex]["featurevalue2"]);
                        double MarkValue = totalScore * dblMark / totalWeight;
                        if (!problemMarks.ContainsKey(problemID))
                        {
                            current += dblMark;
                            problemMarks.Add(problemID, MarkValue);
                            temp_dt_problems.ImportRow(candidateRows[randomIndex]);
                        }
                        else
                        {
                            tryCount++;
                        }
                    }


                }


                list_feature_types_processed.Add(sFirstType);
            }
            //调用校验函数，更新table_condition

            StatPaperProblemConditions(dt_problems, problemMarks, list_feature_types, table_Condition);

            // Balances each target type in turn, after StatPaperProblemConditions has set Current
            // and Distance from the chosen marks. A type is balanced only once, so swaps made for
            // a later type can move an earlier type away from its targets again.
            foreach (string sFeatureType in list_feature_types)
            {
                DataRow[] drs_ConditionType = table_Condition.Select("Type='" + sFeatureType + "'");
                // Per-type copy of the targets; it is re-sorted by Distance on every pass, and its
                // Distance values are refreshed from table_Condition after each swap.
                DataTable table_condition_sort = new DataTable();
                table_condition_sort.Columns.Add("PartitionID", typeof(int));
                table_condition_sort.Columns.Add("Weight", typeof(double));
                table_condition_sort.Columns.Add("Current", typeof(double));
                table_condition_sort.Columns.Add("Distance", typeof(double));

                foreach (DataRow dr in drs_ConditionType)
                {
                    table_condition_sort.Rows.Add(dr["PartitionID"], dr["Weight"], dr["Current"], Convert.ToDouble(dr["Current"]) - Convert.ToDouble(dr["Weight"]));

                }
                while (true)
                {
                    // With Distance as Current minus Weight sorted descending, row 0 is the most
                    // over-filled target and the last row the most under-filled.
                    table_condition_sort.DefaultView.Sort = "Distance desc";
                    DataRow firstCondition = table_condition_sort.DefaultView[0].Row;
                    DataRow lastCondition = table_condition_sort.DefaultView[table_condition_sort.Rows.Count - 1].Row;
                    // Stops when nothing is over or nothing is under, since then no swap can bring
                    // both closer. The first test converts to int, so an overshoot that rounds to
                    // zero, such as 0.4, also ends the loop.
                    if (Convert.ToInt32(firstCondition["Distance"]) <= 0 || Convert.ToDouble(lastCondition["Distance"]) >= 0)
                        break;
                    int firstPartitionID = Convert.ToInt32(firstCondition["PartitionID"]);
                    int lastPartitionID = Convert.ToInt32(lastCondition["PartitionID"]);

                    string typeFilter = "";
                    if (sFeatureType == "content")
                    {
                        typeFilter = "( contentIDs like '{0}'  or contentIDs like '{0},%' or contentIDs like '%,{0}' or contentIDs like '%,{0},%' )";
                    }
                    else if (sFeatureType == "course")
                    {
                        typeFilter = "courseID={0}";
                    }
                    else if (sFeatureType == "feature_1")
                    {
                        typeFilter = "FeaturepartitionID={0}";
                    }
                    else
                    {
                        // Substring(8) drops "feature_", so "feature_4" filters on featurevalue4,
                        // while feature_1 targets match on the problem's FeaturepartitionID column
                        // instead.
                        typeFilter = "featurevalue" + sFeatureType.Substring(8) + "={0}";
                    }

                    // A chosen problem of the partition most over its weight is swapped for an
                    // unchosen one of the same question type from the partition most under it, when
                    // that brings the two nearer their weights. Grouped problems are not swapped, so
                    // a group is never split.
                    double firstDistance = Convert.ToDouble(firstCondition["Distance"]);
                    double lastDistance = Convert.ToDouble(lastCondition["Distance"]);
                    DataRow[] selectedrows = temp_dt_problems.Select(string.Format(typeFilter, firstPartitionID) + " and problemGroupID=0");
                    DataRow swapOut = null, swapIn = null;
                    foreach (DataRow selectedrow in selectedrows)
                    {
                        // The incoming problem must share the outgoing problem's
                        // featurePartitionID, with a null ID read as 0, so the paper keeps the
                        // same mix of question types.
                        string partitionFilter = " and problemGroupID=0 and featurePartitionID=" + DBUtil.DB2Value(selectedrow["featurePartitionID"], 0);
                        DataRow[] partitionRows = dt_problems.Select(string.Format(typeFilter, lastPartitionID) + partitionFilter);
                        double outMark = problemMarks[Convert.ToInt32(selectedrow["problemID"])];
                        // A candidate qualifies when it is unchosen and the two targets' summed
                        // absolute distances after the swap are smaller than now; with the first
                        // distance positive and the last negative, firstDistance - lastDistance is
                        // that current sum. Example: +6 and -4 give 10, and swapping a mark of 4
                        // for one of 3 gives |6-4| + |-4+3| = 3, so it qualifies.
                        swapIn = Array.Find(partitionRows, delegate(DataRow dr) { return !problemMarks.ContainsKey(Convert.ToInt32(dr["problemID"])) && Math.Abs(firstDistance - outMark) + Math.Abs(lastDistance + totalScore * Convert.ToInt32(dr["featurevalue2"]) / totalWeight) < firstDistance - lastDistance; });
                        if (swapIn != null)
                        {
                            swapOut = selectedrow;
                            break;
                        }
                    }
                    // No chosen problem of the over target has a fitting replacement, so balancing
                    // stops for this type.
                    if (swapIn == null)
                        break;
                    int outProblemID = Convert.ToInt32(swapOut["problemID"]);
                    // The outgoing ID must leave problemMarks before StatPaperProblemConditions
                    // runs, because that method looks every chosen ID up in dt_problems and takes
                    // row [0], which throws for an ID removed from the pool.
                    problemMarks.Remove(outProblemID);
                    temp_dt_problems.Rows.Remove(swapOut);
                    // The swapped-out problem leaves the search result, so it is not drawn back.
                    dt_problems.Rows.Remove(dt_problems.Select("problemID=" + outProblemID)[0]);
                    problemMarks.Add(Convert.ToInt32(swapIn["problemID"]), totalScore * Convert.ToInt32(swapIn["featurevalue2"]) / totalWeight);
                    temp_dt_problems.ImportRow(swapIn);

                    // Recomputes every target of every type from scratch, then copies the new
                    // distances of this type into the sort table. Each swap removes one row from
                    // dt_problems, so the loop cannot run more times than the pool has rows.
                    StatPaperProblemConditions(dt_problems, problemMarks, list_feature_types, table_Condition);
                    foreach (DataRow dr in table_condition_sort.Rows)
                    {
                        dr["Distance"] = table_Condition.Select("Type='" + sFeatureType + "' and PartitionID=" + dr["PartitionID"])[0]["Distance"];
                    }
                }

            }

            return problemMarks;

        }

        /// <summary>
        /// Recomputes Current and Distance for every target row from the chosen marks. Current is
        /// reset to 0, then each chosen problem's mark is added to its matching target of every
        /// type, so targets with nothing chosen end with Distance equal to minus their Weight.
        /// Every key of problemMarks must have a row in dt_problems, or the [0] lookup throws.
        /// </summary>
        private static void StatPaperProblemConditions(DataTable dt_problems, Dictionary<int, double> problemMarks, List<string> list_feature_type, DataTable table_Condition)
        {
            foreach (DataRow dr in table_Condition.Rows)
            {
                dr["Current"] = 0;
            }

            foreach (KeyValuePair<int, double> pair in problemMarks)
            {
                DataRow drProblemInfo = dt_problems.Select("problemID=" + pair.Key)[0];

                foreach (string s_feature_type in list_feature_type)
                {
                    if (s_feature_type == "course")
                    {
                        int courseID = Convert.ToInt32(drProblemInfo["courseID"]);
                        DataRow[] drcondition = table_Condition.Select("type='course' and PartitionID=" + courseID);
                        if (drcondition.Length > 0)
                        {
                            double difference = Convert.ToDouble(drcondition[0]["current"]);
                            difference += pair.Value;
                            drcondition[0]["current"] = difference;

                        }
                    }
                    else if (s_feature_type == "content")
                    {
                        // A problem tagged with several contents adds its full mark to each listed
                        // content that has a target, so content Current values can add up to more
                        // than the paper total.
                        string[] array_contentIDs = drProblemInfo["contentIDs"].ToString().Split(',');
                        foreach (string contentid in array_contentIDs)
                        {
                            DataRow[] drcondition = table_Condition.Select("type='content' and PartitionID=" + contentid);
                            if (drcondition.Length > 0)
                            {
                                double difference = Convert.ToDouble(drcondition[0]["current"]);
                                difference += pair.Value;
                                drcondition[0]["current"] = difference;

                            }
                        }
                    }
                    else
                    {
                        // Substring(8) skips "feature_"; the partition list is fetched again for
                        // each chosen problem and each feature type.
                        int featureID = Convert.ToInt32(s_feature_type.Substring(8));
                        List<FEATUREPARTITION> list_fp = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(featureID);
                        if (featureID == 1)
                        {
                            // Feature 1 is matched through the problem's own FeaturePartitionID
                            // rather than a value range.
                            int featurepartitionID = Convert.ToInt32(drProblemInfo["FeaturePartitionID"]);
                            DataRow[] drcondition = table_Condition.Select("type='" + s_feature_type + "' and PartitionID=" + featurepartitionID);
                            if (drcondition.Length > 0)
                            {
                                double difference = Convert.ToDouble(drcondition[0]["current"]);
                                difference += pair.Value;
                                drcondition[0]["current"] = difference;

                            }
                        }
                        else
                        {
                            double value = Convert.ToDouble(drProblemInfo["featurevalue" + featureID]);
                            // Other features map the raw featurevalueN to the first partition
                            // whose Minimum to Maximum range contains it, both ends inclusive; a
                            // value in no range adds nothing anywhere.
                            FEATUREPARTITION fp = list_fp.Find(delegate(FEATUREPARTITION fp1) { if (fp1.Minimum <= value && fp1.Maximum >= value) { return true; } else { return false; } });
                            if (fp != null)
                            {
                                DataRow[] drcondition = table_Condition.Select("type='" + s_feature_type + "' and PartitionID=" + fp.FeaturepartitionID);
                                if (drcondition.Length > 0)
                                {
                                    double difference = Convert.ToDouble(drcondition[0]["current"]);
                                    difference += pair.Value;
                                    drcondition[0]["current"] = difference;

                                }
                            }
                        }
                    }
                }

            }
            foreach (DataRow dr in table_Condition.Rows)
            {

                // Positive means over the target; CreatePaperByPartitionCount keeps its own
                // Distance with the opposite sign.
                dr["Distance"] = Convert.ToDouble(dr["Current"]) - Convert.ToDouble(dr["Weight"]);
            }

        }



        /// <summary>
        /// 按课程章节题型完整抽取
        /// {"contents":[{"contentID":132,"partitions":[{"fpid":1,"count":"2"},{"fpid":3,"count":"3"}]},{"courseID":2,"partitions":[{"fpid":2,"count":"2"}]}]}
        /// </summary>
        /// <param name="contentIDs"></param>
        /// <param name="jsonContentPartitionCount"></param>
        /// <returns></returns>
        public static Dictionary<int, double> CreatePaperByContentPartitionCount(string contentIDs, string jsonContentPartitionCount)
        {
            // Draws a fixed count of problems per question-type partition for each course or
            // content entry of the JSON array. Each entry gets its own search with its courseID or
            // contentID as condition, and each of its partition entries gives fpid, count and
            // point, with point used as the mark of every problem drawn for it. The shared
            // problemMarks lets the random path skip problems already chosen by an earlier entry.
            Logger.Log(Logger.LEVEL.INFO, "PAPERCreator.CreatePaperByContentPartitionCount", jsonContentPartitionCount);
            Dictionary<int, double> problemMarks = new Dictionary<int, double>();
            // The extra feature -1 filter applies only when both settings are true;
            // ProblemAudit_isOpenCheck alone has no effect.
            bool isAudit = ConfigManager.GetBoolean("EnabledTestGen_ProblemAudit", false);
            bool isOpenCheck = ConfigManager.GetBoolean("ProblemAudit_isOpenCheck", false);
            if (!isAudit)
            {
                isOpenCheck = false;
            }
            JsonTextParser parse = new JsonTextParser();
            JsonArray contentEntries = (JsonArray)JsonTextParser.ParseText(jsonContentPartitionCount);

            foreach (var contentItem in contentEntries.Items)
            {
                JsonObject contentEntry = contentItem as JsonObject;
                int courseID = 0, contentID = 0;
                JsonObject conditions = new JsonObject();
                if (contentEntry.ContainsKey("courseID"))
                {
                    courseID = Convert.ToInt32(contentEntry.getAttribute("courseID"));
                    conditions.setAttribute("courseID", courseID);
                }
                else
                {
                    contentID = Convert.ToInt32(contentEntry.getAttribute("contentID"));
                    conditions.setAttribute("contentID", contentID);
                }
                //处理章节指标值
                if (isOpenCheck)
                {
                    List<FEATUREPARTITION> list_fps = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(-1);
                    if (list_fps.Count > 0)
                    {
                        // Uses the Minimum of the last partition returned for feature -1 as the
                        // one allowed value, sent as featureid -1 with that number as a string.
                        int max = Convert.ToInt32(list_fps[list_fps.Count - 1].Minimum);
                        JsonArray jsonArray = new JsonArray();

                        JsonObject jsonfeature = new JsonObject();
                        jsonfeature.setAttribute("featureid", -1.0);
                        jsonfeature.setAttribute("values", max.ToString());
                        jsonArray.Add(jsonfeature);
                        conditions.setAttribute("features", jsonArray);
                    }

                }

                DataTable dt_problems = PROBLEMManager.GetProblemInfoBySearch(contentIDs, string.Empty, conditions.ToString());
                JsonArray partitionEntries = contentEntry.getAttribute("partitions") as JsonArray;
                foreach (var partitionItem in partitionEntries.Items)
                {
                    JsonObject partitionEntry = partitionItem as JsonObject;

                    int featurePartitionID = Convert.ToInt32(partitionEntry.getAttribute("fpid"));
                    int count = Convert.ToInt32(partitionEntry.getAttribute("count"));
                    double mark = Convert.ToDouble(partitionEntry.getAttribute("point"));

                    // A count of 0 skips the partition before the pool is even filtered.
                    if (count == 0)
                        continue;
                    int problemCount = 0;
                    double markTotal = 0;
                    DataRow[] drProblems = dt_problems.Select(string.Format("featurepartitionID={0}", featurePartitionID));
                    int poolCount = drProblems.Length;
                    // When the pool holds no more problems than requested, every pool row is taken
                    // in pool order and a shortage warning is logged; this path adds rows
                    // directly, without the group expansion used in the random path.
                    if (poolCount <= count)
                    {
                        Logger.Log(Logger.LEVEL.WARN, "CreatePaperByContentPartition", string.Format("题数不足！！！,章节{0},题型{1}", contentID, featurePartitionID));
                        foreach (DataRow poolRow in drProblems)
                        {
                            int problemID = Convert.ToInt32(poolRow["problemID"]);
                            problemMarks.Add(problemID, mark);
                            Logger.Log(Logger.LEVEL.WARN, "CreatePaperByContentPartition", string.Format("抽取第{0}题,章节{1},题型{2}", problemMarks.Count, contentID, featurePartitionID));
                        }
                    }
                    else
                    {
                        Random rand = new Random();
                        int tryCount = 0;


                        while (problemCount < count)
                        {
                            int randomIndex = rand.Next(poolCount);
                            int problemID = Convert.ToInt32(drProblems[randomIndex]["problemID"]);
                            int problemgroupID = Convert.ToInt32(DBUtil.DB2Value(drProblems[randomIndex]["problemGroupID"], 0));

                            // Group members are added one by one until count is reached, so a
                            // group can be cut off partway once the partition is full.
                            if (problemgroupID > 0)
                            {
                                PROBLEMGROUPManager.GetProblemGroup(problemgroupID);
                                XmlDocument xmldoc = new XmlDocument();
                                xmldoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(problemgroupID));
                                XmlNodeList xnodelist = xmldoc.DocumentElement.SelectNodes("PROBLEM");

                                foreach (XmlNode xn in xnodelist)
                                {
                                    problemID = Convert.ToInt32(xn.Attributes["ID"].Value);
                                    DataRow[] memberRows = dt_problems.Select("problemID=" + problemID);
                                    if (memberRows.Length == 1 && !problemMarks.ContainsKey(problemID))
                                    {
                                        problemMarks.Add(problemID, mark);
                                        Logger.Log(Logger.LEVEL.WARN, "CreatePaperByContentPartition", string.Format("抽取第{0}题,章节{1},题型{2}", problemMarks.Count, contentID, featurePartitionID));
                                        problemCount++;
                                        markTotal += mark;
                                        if (problemCount >= count)
                                            break;
                                    }
                                }
                                continue;
                            }



                            if (!problemMarks.ContainsKey(problemID))
                            {
                                problemMarks.Add(problemID, mark);
                                Logger.Log(Logger.LEVEL.WARN, "CreatePaperByContentPartition", string.Format("抽取第{0}题,章节{1},题型{2}", problemMarks.Count, contentID, featurePartitionID));
                                problemCount++;
                                markTotal += mark;
                                // tryCount resets on every new pick, so the loop gives up only
                                // after more than 500 draws in a row hit chosen problems; group
                                // draws leave it unchanged.
                                tryCount = 0;
                            }
                            else
                            {
                                tryCount++;
                                if (tryCount > 500)
                                {
                                    Logger.Log(Logger.LEVEL.WARN, "PaperCreator.cs", "题目池:" + poolCount + "已经抽取：" + problemCount + ",章节：" + contentID + "，题型：" + featurePartitionID);
                                    break;
                                }
                            }
                        }

                    }


                }

            }
            // The chosen IDs and marks are logged as JSON; the dictionary itself is what the
            // caller receives.
            JsonArray jsonArrayProblems = GetArray_Dic_Problems(problemMarks);

            Logger.Log(Logger.LEVEL.WARN, "PAPERCreator.CreatePaperByContentPartitionCount", "章节题型题量组卷，抽取试题列表,ProblemIDs:" + jsonArrayProblems.ToString());

            return problemMarks;

        }


        /// <summary>
        /// Draws count problems for each question-type partition in jsonPartitionCount, an array of
        /// objects with fpid, count, mark and optionally fid, and gives each the item's mark. Items
        /// with fid 3 also set the target mark total of the feature 3 partition with that fpid, and
        /// when any exist the chosen set is rebalanced across feature 3 partitions by replacing
        /// problems. Any exception is logged with both inputs and thrown again.
        /// </summary>
        public static Dictionary<int, double> CreatePaperByPartitionCount(string contentIDs, string jsonPartitionCount)
        {
            try
            {
                #region  处理指标值
                bool isAudit = ConfigManager.GetBoolean("EnabledTestGen_ProblemAudit", false);
                bool isOpenCheck = ConfigManager.GetBoolean("ProblemAudit_isOpenCheck", false);
                if (!isAudit)
                {
                    isOpenCheck = false;
                }
                // Stays empty unless the audit check is on; then it becomes a feature -1 condition
                // taken from the first course, in list order, that has feature -1 partitions.
                string s_index4_values = string.Empty;
                //处理章节指标值
                if (isOpenCheck)
                {
                    CONTENTManager.GetCourseIDsByContentIDs(contentIDs);
                    string courseIDs = string.Empty;
                    List<int> list_courseids = new List<int>();
                    foreach (DataRow dr in CONTENTService.GetCourseIDsByContentIDs(contentIDs).Rows)
                    {
                        if (!list_courseids.Contains(Convert.ToInt32(dr["courseID"])))
                        {
                            list_courseids.Add(Convert.ToInt32(dr["courseID"]));
                        }
                    }
                    courseIDs = Util.Join(",", list_courseids);
                    foreach (int courseid in list_courseids)
                    {
                        List<FEATUREPARTITION> list_fps = Course_FeaManager.GetFeaturePartitionsByCouID(courseid, -1);
                        if (list_fps.Count > 0)
                        {
                            // As in the content-count method, the last partition's Minimum is the
                            // allowed feature -1 value; a Minimum of 3 gives
                            // {features:[{featureid:-1,values:"3"}]}.
                            int max = Convert.ToInt32(list_fps[list_fps.Count - 1].Minimum);
                            s_index4_values = "{features:[{featureid:-1,values:\"" + max + "\"}]}";
                            break;
                        }
                    }

                }

                #endregion

                DataTable dt_problems = PROBLEMManager.GetProblemInfoBySearch(contentIDs, "", s_index4_values);

                // Chosen problems with their mark and feature 3 and 4 values; the feature 3
                // balancing sums marks here by featurevalue3 range and rewrites a row in place
                // when its problem is replaced.
                DataTable temp_table_problems = new DataTable();
                temp_table_problems.Columns.Add("ProblemID", typeof(int));
                temp_table_problems.Columns.Add("ProblemGroupID", typeof(int));
                temp_table_problems.Columns.Add("FeaturePartitionID", typeof(int));
                temp_table_problems.Columns.Add("Mark", typeof(double));
                temp_table_problems.Columns.Add("FeatureValue3", typeof(double));
                temp_table_problems.Columns.Add("FeatureValue4", typeof(double));
 
                // Target mark totals keyed by feature 3 partition ID, filled only from items whose
                // fid is 3.
                Dictionary<int, double> dic_fp_index2_marks = new Dictionary<int, double>();//每个指标项分值
                Dictionary<int, double> dic_problem_value3 = new Dictionary<int, double>();
                Dictionary<int, double> problemMarks = new Dictionary<int, double>();
                double totalMarks = 0;

                JsonArray jsonArray = JsonTextParser.ParseText(jsonPartitionCount) as JsonArray;
                Random rand = new Random();

               

                for (int i = 0; i < jsonArray.Items.Count; i++)
                {
                    JsonObject itemJson = (JsonObject)jsonArray.Items[i];
                    int featurepartitionID = Convert.ToInt32(itemJson.getAttribute("fpid"));
                    int count = 0;
                    double mark = 0;
                    // TryParse leaves count or mark at 0 when the text does not parse, so an
                    // unreadable count draws nothing from a larger pool.
                    int.TryParse(itemJson.getAttribute("count").ToString(), out count);
                    double.TryParse(itemJson.getAttribute("mark").ToString(), out mark);
                    if (itemJson.ContainsKey("fid") && Convert.ToInt32(itemJson.getAttribute("fid")) == 3)
                    {
                        dic_fp_index2_marks.Add(featurepartitionID, mark);
                    }
                    DataRow[] drsPF = dt_problems.Select("featurePartitionID=" + featurepartitionID);
                    // A partition with no problems in the pool adds nothing and raises no error.
                    if (drsPF.Length > 0)
                    {

                        int poolCount = drsPF.Length;
                        int problemCount = 0;
                        // More problems than needed: draws at random until count new problems have
                        // been added, redrawing whenever a chosen problem comes up.
                        if (poolCount > count)
                        {
                            #region

                            while (problemCount < count)
                            {

                                int randomIndex = rand.Next(poolCount);
                                int problemID = Convert.ToInt32(drsPF[randomIndex]["problemID"]);
                                int problemgroupID = Convert.ToInt32(DBUtil.DB2Value(drsPF[randomIndex]["problemGroupID"], 0));

                                // A grouped draw adds each member found once in the pool and not
                                // yet chosen, stopping as soon as count is reached, then returns
                                // to drawing.
                                if (problemgroupID > 0)
                                {

                                    PROBLEMGROUPManager.GetProblemGroup(problemgroupID);
                                    XmlDocument xmldoc = new XmlDocument();
                                    xmldoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(problemgroupID));
                                    XmlNodeList xnodelist = xmldoc.DocumentElement.SelectNodes("PROBLEM");
                                    DataRow[] drProblems;
                                    foreach (XmlNode xn in xnodelist)
                                    {
                                        problemID = Convert.ToInt32(xn.Attributes["ID"].Value);

                                        drProblems = dt_problems.Select("problemID=" + problemID);
                                        if (drProblems.Length == 1)
                                        {
                                            int featurevalue2 = Convert.ToInt32(drProblems[0]["featurevalue2"]);
                                            double featurevalue3 = Convert.ToDouble(drProblems[0]["featurevalue3"]);
                                            double featurevalue4 = Convert.ToDouble(drProblems[0]["featurevalue4"]);

                                            if (!problemMarks.ContainsKey(problemID))
                                            {
                                                totalMarks += mark;

                                                problemMarks.Add(problemID, mark);
                                                temp_table_problems.Rows.Add(problemID, problemgroupID, featurepartitionID, mark, featurevalue3, featurevalue4);


                                                dic_problem_value3.Add(problemID, featurevalue3);

                                                problemCount++;
                                                if (problemCount == count)
                                                    break;

                                            }



                                        }

                                    }

                                    continue;
                                }

                                int value2 = Convert.ToInt32(drsPF[randomIndex]["featurevalue2"]);

                                double value3 = Convert.ToDouble(drsPF[randomIndex]["featurevalue3"]);
                                double value4 = Convert.ToDouble(drsPF[randomIndex]["featurevalue4"]);
                                if (!problemMarks.ContainsKey(problemID))
                                {
                                    totalMarks += mark;

                                    problemMarks.Add(problemID, mark);

                                    temp_table_problems.Rows.Add(problemID, problemgroupID, featurepartitionID, mark, value3, value4);

                                    dic_problem_value3.Add(problemID, value3);

                                    problemCount++;
                                }



                            }


                            #endregion
                        }
                        else
                        {
                            // Pool no larger than count: every row is taken in pool order with
                            // groups expanded; the count check sits only inside the group loop, so
                            // all single problems in the pool are added.
                            foreach (DataRow drPF in drsPF)
                            {
                                int problemID = Convert.ToInt32(drPF["problemID"]);
                                int problemgroupID = Convert.ToInt32(DBUtil.DB2Value(drPF["problemGroupID"], 0));

                                if (problemgroupID > 0)
                                {
                                    PROBLEMGROUPManager.GetProblemGroup(problemgroupID);
                                    XmlDocument xmldoc = new XmlDocument();
                                    xmldoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(problemgroupID));
                                    XmlNodeList xnodelist = xmldoc.DocumentElement.SelectNodes("PROBLEM");
                                    foreach (XmlNode xn in xnodelist)
                                    {
                                        problemID = Convert.ToInt32(xn.Attributes["ID"].Value);

                                        DataRow[] drProblems = dt_problems.Select("problemID=" + problemID);
                                        if (drProblems.Length == 1)
                                        {
                                            double featurevalue3 = 0, featurevalue4 = 0;
                                            // A missing or non-numeric feature 3 or 4 value on a
                                            // group member is logged with the problem ID and
                                            // thrown again, which ends the whole method through
                                            // the outer catch.
                                            try
                                            {
                                                featurevalue3 = Convert.ToDouble(drProblems[0]["featurevalue3"]);
                                                featurevalue4 = Convert.ToDouble(drProblems[0]["featurevalue4"]);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Log(Logger.LEVEL.ERROR, "PAPERCreater.CreatePaperByPartitionCount", "异常，小题：" + problemID + "指标值异常！");
                                                throw ex;
                                            }
                                            if (!problemMarks.ContainsKey(problemID))
                                            {
                                                totalMarks += mark;

                                                problemMarks.Add(problemID, mark);
                                                temp_table_problems.Rows.Add(problemID, problemgroupID, featurepartitionID, mark, featurevalue3, featurevalue4);

                                                dic_problem_value3.Add(problemID, featurevalue3);

                                                problemCount++;
                                                if (problemCount == count)
                                                    break;
                                            }
                                        }
                                    }

                                    continue;
                                }

                                int value2 = Convert.ToInt32(drPF["featurevalue2"]);
                                double value3 = Convert.ToDouble(drPF["featurevalue3"]);
                                double value4 = Convert.ToDouble(drPF["featurevalue4"]);
                                if (!problemMarks.ContainsKey(problemID))
                                {
                                    totalMarks += mark;

                                    problemMarks.Add(problemID, mark);

                                    temp_table_problems.Rows.Add(problemID, problemgroupID, featurepartitionID, mark, value3, value4);

                                    dic_problem_value3.Add(problemID, value3);

                                    problemCount++;
                                }
                            }
                        }

                    }

                }
                // Runs only when some item had fid 3; every feature 3 partition must then have a
                // target from such an item, or the dictionary lookup below throws.
                if (dic_fp_index2_marks.Count > 0)
                {
                    List<FEATUREPARTITION> list_fps = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(3);
                    DataTable dt_Feature3 = new DataTable();

                    dt_Feature3.Columns.Add("PartitionID", typeof(int));
                    dt_Feature3.Columns.Add("Weight", typeof(double));
                    dt_Feature3.Columns.Add("Current", typeof(double));
                    dt_Feature3.Columns.Add("Distance", typeof(double));

                    int fps_length = 0;
                    foreach (FEATUREPARTITION fp in list_fps)
                    {
                        fps_length++;
                        int fpID = fp.FeaturepartitionID;
                        double weight = dic_fp_index2_marks[fpID];
                        DataRow[] drs_fp = null;
                        // The last partition in list order takes every value at or above its
                        // Minimum; the others span Minimum inclusive to Maximum rounded to two
                        // places, exclusive, so a 0.3 to 0.6 partition counts values from 0.3 up
                        // to but not including 0.6.
                        if (fps_length == list_fps.Count)
                        {
                            drs_fp = temp_table_problems.Select("featurevalue3 >=" + fp.Minimum);
                        }
                        else
                        {
                            drs_fp = temp_table_problems.Select("featurevalue3 >=" + fp.Minimum + " and featurevalue3<" + Math.Round(fp.Maximum, 2));
                        }
                        double total = 0;

                        foreach (DataRow dr in drs_fp)
                        {
                            total += Convert.ToDouble(dr["Mark"]);
                        }
                        // Here Distance is Weight minus Current, so a negative value means the
                        // partition holds more mark than its target.
                        dt_Feature3.Rows.Add(fpID, weight, total, weight - total);



                    }

                    List<int> listSelected = new List<int>();
                    foreach (KeyValuePair<int, double> kp in problemMarks)
                    {
                        listSelected.Add(kp.Key);
                    }

                    // At most 100 passes; passes skipped by the mark check below still count
                    // toward the limit.
                    int times = 0;
                    while (true)
                    {
                        times++;

                        if (times > 100)
                            break;
                        // Ascending sort puts the most over-filled partition, with the most
                        // negative Distance, first and the most under-filled last.
                        dt_Feature3.DefaultView.Sort = "Distance";
                        DataRowView mostOverRow = dt_Feature3.DefaultView[0];
                        int partitionID = Convert.ToInt32(mostOverRow["PartitionID"]);
                        double distance = Convert.ToDouble(mostOverRow["distance"]);

                        FEATUREPARTITION fp = list_fps.Find(delegate(FEATUREPARTITION fp_temp) { if (fp_temp.FeaturepartitionID == partitionID) { return true; } else { return false; } });

                        // This search uses the half-open range even for the last partition, so
                        // problems at or above its rounded Maximum are not offered; an empty range
                        // ends the balancing.
                        DataRow[] drProblems = temp_table_problems.Select("featurevalue3 >=" + fp.Minimum + " and featurevalue3<" + Math.Round(fp.Maximum, 2));
                        if (drProblems.Length == 0)
                            break;
                        Random random = new Random();
                        int index = random.Next(0, drProblems.Length);
                        DataRow pickedRow = drProblems[index];

                        int problemID = Convert.ToInt32(pickedRow["ProblemID"]);
                        // A pick whose mark exceeds the overshoot by more than 5 is left for
                        // another pass: with distance -2, a mark of 8 gives 6 and is skipped,
                        // while a mark of 5 gives 3 and goes on to replacement.
                        if (Convert.ToDouble(pickedRow["Mark"]) - Math.Abs(distance) > 5)
                            continue;
                        int newProblemID = 0;
                        string replaceFilter = string.Empty;
                        DataRowView mostUnderRow = dt_Feature3.DefaultView[dt_Feature3.Rows.Count - 1];
                        int underPartitionID = Convert.ToInt32(mostUnderRow["PartitionID"]);
                        FEATUREPARTITION underPartition = list_fps.Find(delegate(FEATUREPARTITION fp_temp) { if (fp_temp.FeaturepartitionID == underPartitionID) { return true; } else { return false; } });
                        // The replacement filter asks for a feature 3 value within the
                        // under-filled partition's range, for example
                        // [{featureid:3,min:0.6,max:0.9}].
                        replaceFilter = "[{featureid:3,min:" + underPartition.Minimum + ",max:" + underPartition.Maximum + "}]";



                        // listSelected holds the IDs chosen before balancing began, so they are
                        // excluded as replacements; AutoReplaceProblem moves the mark to the new
                        // ID in problemMarks, and when no replacement is found newProblemID equals
                        // the picked problem's ID.
                        AutoReplaceProblem(problemMarks, problemID, out newProblemID, listSelected, replaceFilter);
                        if (newProblemID > 0)
                        {
                            // The new problem's feature 3 and 4 values are read fresh and written
                            // into the picked row, then every partition total is recomputed so the
                            // next pass sorts on current figures.
                            Dictionary<int, double> dicFeature = Pro_FeaManager.GetProblemFeatures(-1, newProblemID);
                            double value3 = dicFeature[3];
                            double value4 = dicFeature[4];
                            pickedRow["ProblemID"] = newProblemID;
                            pickedRow["FeatureValue3"] = value3;
                            pickedRow["FeatureValue4"] = value4;

                            foreach (DataRow dr in dt_Feature3.Rows)
                            {
                                int partID = Convert.ToInt32(dr["PartitionID"]);
                                double weight = Convert.ToDouble(dr["Weight"]);

                                FEATUREPARTITION findfp = list_fps.Find(delegate(FEATUREPARTITION fp_temp) { if (fp_temp.FeaturepartitionID == partID) { return true; } else { return false; } });
                                DataRow[] drs_fp = temp_table_problems.Select("featurevalue3 >=" + findfp.Minimum + " and featurevalue3<" + Math.Round(findfp.Maximum, 2));

                                double total = 0;

                                foreach (DataRow markedRow in drs_fp)
                                {
                                    total += Convert.ToDouble(markedRow["Mark"]);
                                }
                                dr["Current"] = total;
                                dr["Distance"] = weight - total;
                            }
                        }
                    }

                }




                JsonArray jsonArrayProblems = GetArray_Dic_Problems(problemMarks);

                Logger.Log(Logger.LEVEL.WARN, "PAPERCreator.CreatePaperByPartitionCount", "题型题量组卷，抽取试题列表,ProblemIDs:" + jsonArrayProblems.ToString());

                return problemMarks;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperCreator.CreatePaperByPartitionCount", "出错！contentids:" + contentIDs + ",condition:" + jsonPartitionCount + ",error:" + ex.Message + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Turns the chosen map into a JSON array of {id, mark} objects in the dictionary's
        /// enumeration order; within this class it feeds only log messages.
        /// </summary>
        public static JsonArray GetArray_Dic_Problems(Dictionary<int, double> problemMarks)
        {
            JsonArray jsonArray = new JsonArray();
            foreach (KeyValuePair<int, double> kp in problemMarks)
            {
                JsonObject jsonItem = new JsonObject();
                jsonItem.setAttribute("id", kp.Key);
                jsonItem.setAttribute("mark", kp.Value);

                jsonArray.Add(jsonItem);
            }

            return jsonArray;
        }
        /// <summary>
        /// 根据模版试卷创建试卷
        /// </summary>
        /// <param name="templatePaperID"></param>
        /// <returns></returns>
        public static Dictionary<int, double> CreatePaperByTemplatePaperID(int templatePaperID)
        {
            // Loads the paper design from the cache and hands it unchanged to
            // CreatePaperByTemplate.
            PAPERDESIGN templatePaper = CacheManager.GetCache_PAPERDESIGN(templatePaperID);

            return CreatePaperByTemplate(templatePaper);
        }


        /// <summary>
        /// 执行试卷重复率检查分析
        /// </summary>
        /// <param name="problemMarks"></param>
        /// <param name="repetiton_rate"></param>
        /// <param name="list_history_paperIDs"></param>
        /// <returns></returns>
        public static void HandlePaperRepetitionRate(Dictionary<int, double> problemMarks, double repetiton_rate, List<int> list_history_paperIDs)
        {
            // Replaces, in place, chosen problems that also appear on earlier papers until the
            // mark they carry is within repetiton_rate percent of the paper total, checking each
            // earlier paper in list order. problemIDs accumulates every problem of each earlier
            // paper checked so far, and replacements are never drawn from it.
            List<int> problemIDs = new List<int>();
            double totalMark = 0; //总分
            foreach (KeyValuePair<int, double> pair in problemMarks)
            {
                totalMark += pair.Value;
            }
            //计算分值阀值
            foreach (int pid in list_history_paperIDs)
            {
                // A non-positive paper ID stops all further checks, including papers later in the
                // list, and keeps the replacements already made.
                if (pid <= 0)
                {
                    //错误：当前试卷对应上一试卷id不存在
                    return;
                }
                // Allowed repeated mark for one earlier paper, rounded to one decimal: a paper
                // total of 100 at a rate of 30 allows 30.0.
                double paperHistroyRepetitionAmountOfMarkLimit = totalMark * repetiton_rate / 100;
                paperHistroyRepetitionAmountOfMarkLimit = Math.Round(paperHistroyRepetitionAmountOfMarkLimit, 1);

                Dictionary<int, ProblemCache> paperProblemIDList = CacheManager.GetCache_PaperProblems(pid);

                foreach (KeyValuePair<int, ProblemCache> kp in paperProblemIDList)
                {
                    if (!problemIDs.Contains(kp.Key))
                    {
                        problemIDs.Add(kp.Key);
                    }
                }

                #region 对指定试卷进行重复率分析
                Dictionary<int, double> dic_problem_replace = new Dictionary<int, double>();
                double problemHistroyRepetitionAmountOfMarkLimit = 0;
                // Collects this paper's overlap: each chosen problem also on the earlier paper,
                // with its mark, and the sum of those marks.
                foreach (KeyValuePair<int, double> pair in problemMarks)
                {
                    if (paperProblemIDList.ContainsKey(pair.Key))
                    {
                        dic_problem_replace.Add(pair.Key, pair.Value);
                        problemHistroyRepetitionAmountOfMarkLimit += pair.Value;
                    }
                }
                Random rand = new Random();
                int tryCount = 0;
                while (problemHistroyRepetitionAmountOfMarkLimit > paperHistroyRepetitionAmountOfMarkLimit)
                {
                    // Picks one overlapping problem at random by walking the dictionary to a
                    // random position.
                    int todelrand = rand.Next(dic_problem_replace.Count);
                    int j = 0;
                    int problemID = 0;
                    foreach (KeyValuePair<int, double> dr in dic_problem_replace)
                    {
                        if (j == todelrand)
                        {
                            problemID = dr.Key;
                            break;
                        }
                        j++;
                    }
                    int newproblemid = 0;
                    // Each success lowers the overlap by that problem's mark; the loop stops once
                    // the overlap is within the limit, so not every repeated problem is replaced,
                    // or after more than 20 failures in total for this paper, with an error log.
                    if (AutoReplaceProblem(problemMarks, problemID, out newproblemid, problemIDs))
                    {
                        Logger.Log(Logger.LEVEL.INFO, "HandlePaperRepetitionRate", string.Format("替换与上一份试卷的重复题{0}", problemID));
                        problemHistroyRepetitionAmountOfMarkLimit -= dic_problem_replace[problemID];
                        dic_problem_replace.Remove(problemID);
                    }
                    else
                    {
                        tryCount++;
                    }

                    if (tryCount > 20)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "HandlePaperRepetitionRate", string.Format("试卷重复率处理：找不到足够的题目，目前还有{0}道重复试题！", dic_problem_replace.Count));
                        break;
                    }
                }
                #endregion

            }


        }

        /// <summary>
        /// 自动重组排序规则
        /// </summary>
        /// <param name="problemMarks"></param>
        /// <param name="problemID"></param>
        /// <param name="replaceProblemID"></param>
        /// <param name="excludeProblemIDs"></param>
        /// <returns></returns>
        private static bool AutoReplaceProblem(Dictionary<int, double> problemMarks, int problemID, out int replaceProblemID, List<int> excludeProblemIDs)
        {
            // Same replacement without an extra search filter.
            return AutoReplaceProblem(problemMarks, problemID, out replaceProblemID, excludeProblemIDs, "");
        }

        /// <summary>
        /// Swaps problemID in problemMarks for a random problem from the same content and feature
        /// partition, optionally narrowed by filter, excluding excludeProblemIDs and everything
        /// already chosen. The replacement keeps the old mark and the method returns true; with no
        /// candidate or no content record it returns false, and replaceProblemID then still equals
        /// problemID.
        /// </summary>
        private static bool AutoReplaceProblem(Dictionary<int, double> problemMarks, int problemID, out int replaceProblemID, List<int> excludeProblemIDs, string filter)
        {
            replaceProblemID = problemID;
            //获得章节
            PROBLEMSCONTENTS pc = Pro_ConManager.GetProblemContentsByProID(problemID);

            if (pc != null)
            {
                // Only the single content returned for the problem is searched, so the replacement
                // always comes from that content.
                int contentID = pc.ContentID;
                //获得指标
                int fpID = FEATUREPARTITIONManager.GetFeaturepartitionByProID(problemID).FeaturepartitionID;
                //获取其他试题

                List<int> pidUseContent = PROBLEMManager.GetProblemIDsBySearch(contentID.ToString(), //特大
                    fpID.ToString(),
                    filter
                    );

                ///排除： 历史题
                foreach (int id in excludeProblemIDs)
                {
                    pidUseContent.Remove(id);
                }
                ///排除： 已选题
                foreach (int id in problemMarks.Keys)
                {
                    pidUseContent.Remove(id);
                }

                if (pidUseContent.Count > 0)
                {
                    Random rand = new Random();
                    replaceProblemID = pidUseContent[rand.Next(pidUseContent.Count)];
                    // The mark is read before removal and given to the new ID, so the paper total
                    // stays the same.
                    double mark = problemMarks[problemID];
                    problemMarks.Remove(problemID);
                    problemMarks.Add(replaceProblemID, mark);
                    return true;
                }
                return false;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 指定指标3的比例来组卷
        /// </summary>
        /// <param name="contentIDs">章节IDs</param>
        /// <param name="jsonContentFeature3">格式如：{contents:[{contentID:11,partitions:[{partitionID:22,value:1},{partitionID:33,value:2}]}]}，第一项为总体约束，其余为各章节约束</param>
        /// <returns></returns>
        public static Dictionary<int, double> CreatePaperByContentAndFeature3(string contentIDs, string jsonContentFeature3)
        {
            // Reads only the contents array of the first array element. Entries with contentID 0
            // set a mark for each feature 3 partition, and every other entry gives how many
            // problems to draw per partition from its content, each drawn problem getting that
            // partition's mark. The contentID 0 entry must come before the others, or the
            // dic_total lookup throws.
            Dictionary<int, double> problemMarks = new Dictionary<int, double>();
            JsonArray contentEntries = new JsonArray();

            JsonTextParser parse = new JsonTextParser();
            contentEntries = (JsonArray)JsonTextParser.ParseText(jsonContentFeature3);

            List<FEATUREPARTITION> list_fps = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(3);
            Dictionary<int, double> dic_total = new Dictionary<int, double>();

            foreach (var contentItem in ((contentEntries.Items[0] as JsonObject).getAttribute("contents") as JsonArray).Items)
            {
                JsonObject contentEntry = contentItem as JsonObject;
                JsonArray partitionEntries = contentEntry.getAttribute("partitions") as JsonArray;

                int contentID = Convert.ToInt32(contentEntry.getAttribute("contentID"));

                DataTable contentProblems = null; ;
                if (contentID != 0)
                {
                    // Only problems whose feature -1 value lies between 3 and 3, so equals 3, are
                    // searched for each content.
                    string conditionJson = "{features:[{featureid:-1,min:3,max:3}]}";
                    contentProblems = PROBLEMManager.GetProblemInfoBySearch(contentID.ToString(), "", conditionJson);
                }




                foreach (var partitionItem in partitionEntries.Items)
                {
                    JsonObject partitionEntry = partitionItem as JsonObject;

                    int partitionID = Convert.ToInt32(partitionEntry.getAttribute("partitionID"));

                    double value = Convert.ToDouble(partitionEntry.getAttribute("value"));

                    if (contentID == 0)
                    {
                        // Listing the same partitionID twice in the contentID 0 entry throws,
                        // since Add refuses a duplicate key.
                        dic_total.Add(partitionID, value);
                    }
                    else
                    {
                        double weight = dic_total[partitionID];
                        // The value is a count here; Convert.ToInt32 rounds to the nearest integer
                        // with halves going to even, so 2.5 draws 2.
                        int pCount = Convert.ToInt32(value);
                        int addedCount = 0;
                        if (pCount > 0)
                        {
                            FEATUREPARTITION fp = list_fps.Find(delegate(FEATUREPARTITION fp_temp) { return fp_temp.FeaturepartitionID == partitionID; });
                            // Unlike the other methods, this range includes both the Minimum and
                            // the Maximum.
                            DataRow[] rangeRows = contentProblems.Select(string.Format("featurevalue3<={0} and featurevalue3>={1}", fp.Maximum, fp.Minimum));
                            int rangeCount = rangeRows.Length;
                            Random random = new Random();

                            // addedCount counts problems added, not attempts, so the loop ends only
                            // after pCount new problems are chosen.
                            while (addedCount < pCount)
                            {
                                // Stops once every row in range is already chosen; an empty range
                                // passes this test at once, which keeps the code below from
                                // indexing into an empty array.
                                if (Array.TrueForAll(rangeRows, d => problemMarks.ContainsKey(Convert.ToInt32(d["problemID"]))))
                                    break;
                                int randomIndex = random.Next(rangeCount);
                                int problemID = Convert.ToInt32(rangeRows[randomIndex]["problemID"]);

                                int problemgroupID = Convert.ToInt32(DBUtil.DB2Value(rangeRows[randomIndex]["problemGroupID"], 0));
                                // Group members come from the group's stored hierarchy; only
                                // members in this content's pool and not yet chosen are added, and
                                // they get this partition's mark even if their own feature 3 value
                                // falls elsewhere.
                                if (problemgroupID > 0)
                                {//判断是否是组合题
                                    PROBLEMGROUP pg = PROBLEMGROUPManager.GetProblemGroup(problemgroupID);
                                    //加入小题到problemids
                                    XmlDocument xmldoc = new XmlDocument();
                                    xmldoc.LoadXml(pg.Problemhierarchy);
                                    XmlNodeList xnodelist = xmldoc.DocumentElement.SelectNodes("PROBLEM");
                                    foreach (XmlNode xn in xnodelist)
                                    {
                                        problemID = Convert.ToInt32(xn.Attributes["ID"].Value);
                                        if (contentProblems.Select("problemID=" + problemID).Length == 1 && !problemMarks.ContainsKey(problemID))
                                        {
                                            problemMarks.Add(problemID, weight);
                                            addedCount++;
                                            if (addedCount == pCount)
                                                break;
                                        }
                                    }
                                    continue;
                                }
                                if (!problemMarks.ContainsKey(problemID))
                                {
                                    problemMarks.Add(problemID, weight);
                                    addedCount++;
                                }


                            }
                        }




                    }
                }
            }

            return problemMarks;
        }

        /// <summary>
        /// Reads an XML document: the ID attributes of COURSE elements at any depth become a comma
        /// list in courseIDs, ",3,5" being trimmed to "3,5", and each CONTENT ID becomes both key
        /// and item of the returned Scripting dictionary. A COURSE without ID is skipped, while a
        /// CONTENT without ID throws; the dictionary's Add takes its arguments by reference, hence
        /// the ref locals.
        /// </summary>
        private static DictionaryClass GetContentArray(string content, out string courseIDs)
        {

            DictionaryClass dic = new DictionaryClass();
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(content);

            courseIDs = string.Empty;

            XmlNodeList nodeList = xmldoc.DocumentElement.SelectNodes("//COURSE");
            foreach (XmlNode xn in nodeList)
            {
                XmlNode attribute = xn.Attributes.GetNamedItem("ID");
                if (attribute != null)
                {
                    courseIDs += ("," + attribute.Value);
                }
            }
            if (courseIDs.Length > 0)
            {
                courseIDs = courseIDs.Substring(1);
            }


            nodeList = xmldoc.DocumentElement.SelectNodes("//CONTENT");
            for (int index = 0; index < nodeList.Count; index++)
            {
                object ID = nodeList.Item(index).Attributes.GetNamedItem("ID").Value;
                dic.Add(ref ID, ref ID);

            }
            return dic;
        }

        #region 处理指标的重复性
        /// <summary>
        /// Lowers to maxCount the number of chosen problems sharing each value of featureID, by
        /// swapping a problem for one from the same content with the same featurevalue1 and a value
        /// not at or over the cap. Counts per value go out through Dic_FP_Count and follow each
        /// swap; problemMarks is changed in place and also returned. Value 0 is never reduced, and
        /// each over-cap value gets at most 501 attempts.
        /// </summary>
        public static Dictionary<int, double> HandleFeaturePartitionProblemCount(Dictionary<int, double> problemMarks, int featureID, int maxCount, string define_ContentIDs, out Dictionary<int, int> Dic_FP_Count)
        {
            Dic_FP_Count = new Dictionary<int, int>();
            //维护一个同指标项题目不得过多的试题列表。
            List<int> listNotused = new List<int>();
            List<int> listFullfp = new List<int>();
            List<int> listNotfullfp = new List<int>();
            //统计指标项次数（数量）

            DataTable dtValues = new DataTable();
            List<int> problemIDs = new List<int>();
            foreach (KeyValuePair<int, double> kp in problemMarks)
            {
                problemIDs.Add(Convert.ToInt32(kp.Key));
            }
            // One row per chosen problem's feature value, with value, problemID, contentID and
            // value1 columns; it is not updated after swaps.
            dtValues = Pro_FeaManager.GetFeatureValuesByProblemIDs(featureID, Util.Join(",", problemIDs));
            FEATURE feaTemp = FEATUREManager.GetFeature(featureID);
            int type = feaTemp.Type;
            //统计试题指标类型
            foreach (DataRow dr in dtValues.Rows)
            {
                int partitionID = Convert.ToInt32(dr["value"]);

                // Counts chosen problems per value, so values 4, 4 and 7 give {4: 2, 7: 1}.
                if (Dic_FP_Count.ContainsKey(partitionID))
                {
                    Dic_FP_Count[partitionID] = Dic_FP_Count[partitionID] + 1;
                }
                else
                {
                    Dic_FP_Count.Add(partitionID, 1);
                }

            }
            //  统计完成

            List<int> listFullfpAndNotfullfp = new List<int>();
            //对统计分类
            foreach (KeyValuePair<int, int> valueCount in Dic_FP_Count)
            {

                // Sorts each value against the cap into below, exactly at and above it;
                // listNotfullfp holds the values above maxCount, which are the ones the loop below
                // reduces.
                if (valueCount.Value < maxCount)
                {
                    listNotused.Add(valueCount.Key);
                }
                else if (valueCount.Value == maxCount)
                {
                    listFullfp.Add(valueCount.Key);
                }
                else
                {
                    listNotfullfp.Add(valueCount.Key);
                }

                // Values at or above the cap are excluded as replacement targets; this set is
                // built once here and not changed by later swaps.
                if (valueCount.Value >= maxCount)
                {
                    listFullfpAndNotfullfp.Add(valueCount.Key);
                }


            }
            Logger.Log(Logger.LEVEL.ERROR, "PAPERCreater.HandleFeaturePartitionProblemCount", "待处理的题目数量超过1个的相关性值数量：" + listNotfullfp.Count);

            //题目统计完成，准备执行替换算法
            List<int> jsonConditions = new List<int>();
            // The search asks for features 2, 3 and featureID, and the candidate filter below
            // reads featurevalue1, contentID and featurevalue followed by featureID from its rows.
            jsonConditions.Add(2);
          
            jsonConditions.Add(3);
            jsonConditions.Add(featureID);

            DataTable dt_problem_include_fp = PROBLEMService.GetProblemInfoBySearch(define_ContentIDs, "", "",jsonConditions); //特大

            Random ran = new Random();

            foreach (int fp_value in listNotfullfp)
            {
                int currentCount = Dic_FP_Count[fp_value];

                // Value 0 is left alone whatever its count.
                if (fp_value == 0)
                {
                    continue;
                }

                ///替换算法-循环直至，替换后的符合替换数量要求
                int tryCount = 0;
                while (currentCount > maxCount)
                {

                    ///失败500次，则认为无法找到可以替换的试题
                    if (tryCount > 500)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "PaperCreator", "对于fp_value:" + fp_value + ",无法找到可以替换的试题，该指标题数：" + currentCount);
                        break;
                    }
                    tryCount++;

                    ///查找到可以替换的题目
                    DataRow[] drs_p = dtValues.Select("value=" + fp_value );

                    if (drs_p.Length == 0)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "HandleFeaturePartitionProblemCount", "没有可以替换的原题目,fp_value:" + fp_value);
                        break;
                    }
                    //随机抽取一个替换
                    DataRow drOriginal = drs_p[ran.Next(drs_p.Length)];

                    int problemid = Convert.ToInt32(drOriginal["problemID"]);
                    int contentID = Convert.ToInt32(drOriginal["contentID"]);
                    int replaceValue1 = Convert.ToInt32(drOriginal["value1"]);

                    //搜索可替换的章节题型题目
                    string s_idnotused = Util.Join(",", listFullfpAndNotfullfp);
                    // An empty set becomes -1 so the NOT IN list stays well formed; with values 4
                    // and 7 the filter ends in "not in (4,7)".
                    if (string.IsNullOrEmpty(s_idnotused))
                    {
                        s_idnotused = "-1";
                    }
                    DataRow[] drs_pr = dt_problem_include_fp.Select("featurevalue1=" + replaceValue1 + " and contentID=" + contentID+" and featurevalue"+featureID+" not in ("+s_idnotused+")");
                    if (drs_pr.Length == 0)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "PaperCreator.HandleFeaturePartitionCount", "没有同章节" + contentID + "，同题型" + replaceValue1 + "，可以替换的候选题目");
                        // tryCount has already risen, so failed candidate searches count toward
                        // the 500 limit.
                        continue;
                    }
                    int replacePID = Convert.ToInt32(drs_pr[ran.Next(drs_pr.Length)]["problemid"]);

                    // The candidate's value for featureID is read fresh from its own features
                    // rather than from the search table.
                    int targetFP_Value = Convert.ToInt32(
                        Pro_FeaManager.GetProblemFeatures(-1, replacePID)[featureID]
                        );
                    int targetFP_Value_count = 0;
                    if (Dic_FP_Count.ContainsKey(targetFP_Value))
                    {
                        targetFP_Value_count = Dic_FP_Count[targetFP_Value];
                    }

                    if (problemMarks.ContainsKey(replacePID) )
                    {
                        continue;
                    }
                    if(!problemMarks.ContainsKey(problemid))
                    {
                        continue;

                    }

                    // Operator precedence reads the last part as value 0, or a positive value
                    // whose count is still below the cap; a negative value never qualifies.
                    if (!problemMarks.ContainsKey(replacePID) && problemMarks.ContainsKey(problemid) && (targetFP_Value == 0 || targetFP_Value > 0 && targetFP_Value_count < maxCount))
                    {
                        double mark = problemMarks[problemid];
                        problemMarks.Remove(problemid);
                        problemMarks.Add(replacePID, mark);
                        // Both counts are moved together so later cap checks in this call see the
                        // swap.
                        currentCount--;
                        //更新指标统计
                        Dic_FP_Count[fp_value] = currentCount;
                        if(Dic_FP_Count.ContainsKey(targetFP_Value))
                        {
                            Dic_FP_Count[targetFP_Value]=Dic_FP_Count[targetFP_Value]+1;
                        }
                        else
                        {
                            Dic_FP_Count.Add(targetFP_Value,1);
                        }

                        int targetFP_Value_count1 = Dic_FP_Count[targetFP_Value];
                        Logger.Log(Logger.LEVEL.ERROR, "PaperCreator", string.Format("替换小题，原来指标项:{0}，数量{1}，新指标项:{2}，数量{3}", fp_value, currentCount,targetFP_Value,Dic_FP_Count[targetFP_Value]));

                    }
                    
                    
                }
            }


            return problemMarks;
        }

        /// <summary>
        /// Caps chosen problems per partition of featureID at maxCount, counting by the
        /// featurepartitionid column of the problems' feature rows and listing every partition of
        /// the feature, including empty ones. Candidates come from one search limited to the
        /// Minimum values of under-cap partitions and are matched to the original's content and to
        /// the feature 1 partition of its value1. It returns no counts and gives each over-cap
        /// partition just over 1000 attempts.
        /// </summary>
        public static Dictionary<int, double> HandleFeaturePartitionProblemCount_old(Dictionary<int, double> problemMarks, int featureID, int maxCount, string define_ContentIDs)
        {
            Dictionary<int, int> Dic_FP_Count = new Dictionary<int, int>();
            //维护一个同指标项题目不得过多的试题列表。
            List<int> listNotused = new List<int>();
            List<int> listNotfullfp = new List<int>();
            List<int> listFullfp = new List<int>();
            List<int> listEagerreplace = new List<int>();
            List<int> problemIDs = new List<int>();

            foreach (KeyValuePair<int, double> kp in problemMarks)
            {
                problemIDs.Add(Convert.ToInt32(kp.Key));
            }

            List<FEATUREPARTITION> list_fps = FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(featureID);

            //统计指标项次数（数量）
            DataTable dtValues = Pro_FeaManager.GetFeatureValuesByProblemIDs(featureID, Util.Join(",", problemIDs));
            //统计试题指标类型

            foreach (FEATUREPARTITION fp in list_fps)
            {
                DataRow[] partitionRows = dtValues.Select("featurepartitionid=" + fp.FeaturepartitionID);
                if (partitionRows.Length < maxCount)
                {
                    listNotused.Add(fp.FeaturepartitionID);

                    // Under-cap partitions contribute their Minimum, cast to int, to the candidate
                    // search; minima 2 and 5 give values "2,5".
                    listEagerreplace.Add(Convert.ToInt32(fp.Minimum));

                }
                else if (partitionRows.Length == maxCount)
                {
                    listFullfp.Add(fp.FeaturepartitionID);
                }
                else
                {
                    listNotfullfp.Add(fp.FeaturepartitionID);
                }

                Dic_FP_Count.Add(fp.FeaturepartitionID, partitionRows.Length);
            }
            string str_partitionCountLesss = Util.Join(",", listEagerreplace);
            // The condition is a features array with one entry holding featureID and the comma
            // list of those minima as values.
            string conditionJson = "{ features:[{ featureid: " + featureID + ",values: \"" + str_partitionCountLesss + "\"}]}";

            DataTable dt_problem_include_fp = PROBLEMManager.GetProblemInfoBySearch(define_ContentIDs,"", conditionJson); //特大
            Random ran = new Random();

            foreach (int fpid in listNotfullfp)
            {
                int currentCount = Dic_FP_Count[fpid];

                //替换算法-循环直至，替换后的符合替换数量要求

                int tryCount = 0;
                while (currentCount > maxCount)
                {
                    //查找到可以替换的题目
                    DataRow[] drs_p = dtValues.Select("FeaturepartitionID=" + fpid);

                    if (drs_p.Length == 0)
                    {
                        Logger.Log(Logger.LEVEL.INFO, "HandleFeaturePartitionProblemCount", "没有可以替换的原题目");
                        break;
                    }
                    //随机抽取一个替换
                    DataRow drOriginal = drs_p[ran.Next(drs_p.Length)];

                    int problemid = Convert.ToInt32(drOriginal["ProblemID"]);
                    int contentID = Convert.ToInt32(drOriginal["contentID"]);
                    int replaceValue1 = Convert.ToInt32(drOriginal["value1"]);

                    //搜索可替换的章节题型题目

                    DataRow[] drs_pr = dt_problem_include_fp.Select(
                        "featurepartitionid=" +
                        FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, replaceValue1).FeaturepartitionID
                         + "and contentID=" + contentID);

                    if (drs_pr.Length == 0)
                    {
                        Logger.Log(Logger.LEVEL.INFO, "PaperCreator.HandleFeaturePartitionCount", "没有同章节，同题型，可以替换的候选题目");
                    }
                    else
                    {
                        int replacePID = Convert.ToInt32(drs_pr[ran.Next(drs_pr.Length)]["problemid"]);

                        double targetfpValue = Pro_FeaManager.GetProblemFeatures(-1, replacePID)[featureID];
                        // The candidate's partition is found from its raw value, and a candidate
                        // whose partition is already full is refused.
                        int targetFP = FEATUREPARTITIONManager.GetFeaturePartitonByValue(featureID, targetfpValue).FeaturepartitionID;

                        //更新是否已经满的列表,目标和指标项都是满的，那么这两个指标项互换应该可能性小。
                        // dtValues keeps the rows of problems already swapped out, so the original
                        // must still be on the paper and the replacement not yet on it.
                        if (!listFullfp.Contains(targetFP) && problemMarks.ContainsKey(problemid) && !problemMarks.ContainsKey(replacePID))
                        {
                            double mark = problemMarks[problemid];
                            problemMarks.Remove(problemid);
                            problemMarks.Add(replacePID, mark);
                            currentCount--;
                            //更新指标统计

                            Dic_FP_Count[fpid] = currentCount;
                            if (Dic_FP_Count.ContainsKey(targetFP))
                            {
                                Dic_FP_Count[targetFP] = Dic_FP_Count[targetFP] + 1;
                            }
                            else
                            {
                                Dic_FP_Count.Add(targetFP, 1);
                            }

                            // A target that reaches the cap joins the full list, so later
                            // candidates in that partition are refused.
                            if (Dic_FP_Count[targetFP] == maxCount)
                            {
                                listFullfp.Add(targetFP);
                                listNotused.Remove(targetFP);
                                listEagerreplace.Remove(Convert.ToInt32(targetfpValue));
                            }

                            Logger.Log(Logger.LEVEL.INFO, "PaperCreator", string.Format("替换小题，原来指标项:{0}，数量{1}，新指标项:{2}，数量{3}", fpid, currentCount, targetFP, Dic_FP_Count[targetFP]));
                        }
                    }

                    //失败1000次，则认为无法找到可以替换的试题
                    if (tryCount > 1000)
                    {
                        Logger.Log(Logger.LEVEL.INFO, "PaperCreator", "对于featureParitionID:" + fpid + ",无法找到可以替换的试题，该指标题数：" + currentCount);
                        break;
                    }
                    tryCount++;

                }
            }


            return problemMarks;
        }


        #endregion






        /// <summary>
        /// Makes sure each course in the comma-separated courseIDs exists in the database named by
        /// the DBName_TESTGEN setting. A missing course is copied in full; a present course with no
        /// counted problem features gets only those features copied. Returns false when the setting
        /// is empty, an ID does not parse, or any step throws, and true otherwise.
        /// </summary>
        public static bool TransferCOURSEToSmall(string courseIDs)
        {


            bool bSuccess = true;
            string DBName_TestGen = ConfigManager.GetConfig("DBName_TESTGEN");

            if (string.IsNullOrEmpty(DBName_TestGen))
                return false;

            lock (objSync)
            {
                try
                {
                    // IDs are checked before any SQL runs because courseIDs goes straight into the
                    // IN list; "3,5" passes, while "3,,5" or a trailing comma yields an empty part
                    // and fails.
                    foreach (string checkID in courseIDs.Split(','))
                    {
                        int parsedID;
                        if (!int.TryParse(checkID, out parsedID))
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "PAPERCreator.TransferCOURSEToSmall", "错误:无效的课程ID " + checkID);
                            return false;
                        }
                    }

                    // For each listed course present in the target database, PFCount counts
                    // feature 1 rows there for problems linked to that course's level-0 contents;
                    // courses absent from the target get no row.
                    string existStr = "select c.*,(select count(*) from " + DBName_TestGen + ".dbo.problemsfeatures pf inner join " + DBName_TestGen + ".dbo.problemscontents pc on pf.problemid=pc.problemid and pf.featureid=1 inner join " + DBName_TestGen + ".dbo.content ct on ct.contentid=pc.contentid where ct.level=0 and ct.courseid=c.courseid) as PFCount from "
                    + DBName_TestGen + ".dbo.course c where c.courseid in (" + courseIDs + ")";
                    IDBHelper ihelper = DBUtil.GetInstance();
                    DataTable existingCourses = new DataTable();
                    ihelper.Fill(existingCourses, existStr);

                    string[] strCourseIDs = courseIDs.Split(',');
                    foreach (string id in strCourseIDs)
                    {

                        DataRow[] courseRows = existingCourses.Select("courseID=" + id);

                        // Present with a zero count: only problem features are copied. Absent: the
                        // whole course is copied and the time taken is logged in milliseconds.
                        if (courseRows.Length > 0)
                        {
                            if (Convert.ToInt32(courseRows[0]["PFCount"]) == 0)
                            {
                                bSuccess = false;
                                Logger.Log(Logger.LEVEL.ERROR, "PaperCreator.TransferCOURSEToSmall", "为课程" + id + "复制ProblemsFeatures!");
                                CopyFeaturesToTestGenServer(id);
                                bSuccess = true;
                            }


                        }
                        else
                        {
                            bSuccess = false;
                            DateTime startTime = DateTime.Now;
                            Logger.Log(Logger.LEVEL.ERROR, "PaperCreator.TransferCOURSEToSmall", "课程" + id + "复制开始");

                            CopyCourseToTestGenServer(id);


                            TimeSpan elapsed = DateTime.Now - startTime;
                            Logger.Log(Logger.LEVEL.ERROR, "PaperCreator.TransferCOURSEToSmall", "课程" + id + "复制完成,用时:" + elapsed.TotalMilliseconds + "毫秒！");



                            bSuccess = true;
                        }




                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "PAPERCreator.TransferCOURSEToSmall", "错误:" + ex.Message + ex.StackTrace);
                    return false;
                }
            }//end lock

            return bSuccess;
        }

        /// <summary>
        /// Copies all feature rows of the course's problems from the source dbo tables into the
        /// target database, but only when the target has no feature row for any problem of that
        /// course, so a partial set is never topped up or duplicated; courseid goes in as a
        /// parameter.
        /// </summary>
        private static void CopyFeaturesToTestGenServer(string courseid)
        {
            string DBName_TestGen = ConfigManager.GetConfig("DBName_TESTGEN");
            string strCopyInsert = "if not exists (select * from " + DBName_TestGen + ".[dbo].problemsfeatures where problemid in (select problemid from " + DBName_TestGen + ".[dbo].problem where courseid=@courseID))";
            strCopyInsert += "insert into " + DBName_TestGen + ".[dbo].[PROBLEMSFEATURES]([PROBLEMID],[FEATUREID],[SUBJECTID],[VALUE],[LASTUPDATED])\n SELECT pf.[PROBLEMID],pf.[FEATUREID],pf.[SUBJECTID],pf.[VALUE],pf.[LASTUPDATED] FROM [dbo].[PROBLEMSFEATURES] pf inner join problem p on pf.problemid=p.problemid \n where p.courseid=@courseID ";


            IDBHelper ihelper = DBUtil.GetInstance();
            ihelper.ExecuteNonQuery(strCopyInsert, ihelper.MakeInParam("courseID", courseid));


        }

        private static void CopyCourseToTestGenServer(string courseid)
        {
            string DBName_TestGen = ConfigManager.GetConfig("DBName_TESTGEN");




            IDBHelper ihelper = DBUtil.GetInstance();
            string strCopyInsert = "";
            // IDENTITY_INSERT is switched on and off around each table so copied rows keep their
            // source IDs; SQL Server allows it on for only one table at a time in a session, hence
            // each off before the next on.
            strCopyInsert += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.FEATURE on" + Environment.NewLine;
            strCopyInsert += @"INSERT INTO  " + DBName_TestGen + @".[dbo].[FEATURE](featureid,[FEATUREFORMATID],[FEATURENUMBER],[TYPE],[SUBJECTSENSITIVE],[USEPARTITIONS],[MINIMUM],[MAXIMUM],[VALUEINCREMENT],[DEFAULTVALUE],[SYSTEM],[SIGNIFICANCE],[EXTPROPERTIESMETA],[NAME],[DESCRIPTION],[SCRIPTS],[LASTUPDATED],[Created],[CreateID],[FeatureCode])" + Environment.NewLine + @" select featureid,[FEATUREFORMATID],[FEATURENUMBER],[TYPE],[SUBJECTSENSITIVE],[USEPARTITIONS],[MINIMUM],[MAXIMUM],[VALUEINCREMENT],[DEFAULTVALUE],[SYSTEM],[SIGNIFICANCE],[EXTPROPERTIESMETA],[NAME],[DESCRIPTION],[SCRIPTS],[LASTUPDATED],[Created],[CreateID],[FeatureCode] from dbo.feature" + Environment.NewLine + " where featureid not in (select featureid from  " + DBName_TestGen + ".[dbo].[FEATURE])" + Environment.NewLine;
            strCopyInsert += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.FEATURE off" + Environment.NewLine;
            strCopyInsert += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.FEATUREPARTITION on" + Environment.NewLine;
            strCopyInsert += @"insert into " + DBName_TestGen + @".dbo.FEATUREPARTITION(featureid, FEATUREPARTITIONID, FEATUREPARTITIONNUMBER, MINIMUM, MAXIMUM, EXTPROPERTIES, name, DESCRIPTION, LASTUPDATED, CreateID, Created, FeaturePartitionCode, Sort)" + Environment.NewLine + " select featureid, FEATUREPARTITIONID, FEATUREPARTITIONNUMBER, MINIMUM, MAXIMUM, EXTPROPERTIES, name, DESCRIPTION, LASTUPDATED, CreateID, Created, FeaturePartitionCode, Sort from dbo.FEATUREPARTITION" + Environment.NewLine + " where FEATUREPARTITIONID not in (select FEATUREPARTITIONID from " + DBName_TestGen + ".dbo.FEATUREPARTITION)";

            strCopyInsert += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.FEATUREPARTITION off" + Environment.NewLine;
            // The full SQL text is logged at WARN before it runs.
            Logger.Log(Logger.LEVEL.WARN, "CopyCourseToTestGenServer", strCopyInsert);
            ihelper.ExecuteNonQuery(strCopyInsert);



            string strCopyInsert1 = " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.SUBJECT on" + Environment.NewLine;
            strCopyInsert1 += @"INSERT INTO  " + DBName_TestGen + @".[dbo].[SUBJECT]([SUBJECTID],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID])" + Environment.NewLine + @"SELECT [SUBJECTID],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID] from [SUBJECT] WHERE SUBJECTID NOT IN (SELECT SUBJECTID FROM  " + DBName_TestGen + ".[dbo].[SUBJECT])" + Environment.NewLine;
            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.SUBJECT off" + Environment.NewLine;

            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.COURSE on" + Environment.NewLine;
            strCopyInsert1 += "INSERT INTO " + DBName_TestGen + ".[dbo].[COURSE](COURSEID,[KEYSUBJECTID],[SUBJECTSENSITIVE],[MULTISUBJECT],[CONTENTHIERARCHY],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID],[CourseCode],[SN],[Locked],[Revision],[Cover],[Author],[IsPrivate],[BranchGroupID])" + Environment.NewLine + "select COURSEID,[KEYSUBJECTID],[SUBJECTSENSITIVE],[MULTISUBJECT],[CONTENTHIERARCHY],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID],[CourseCode],[SN],[Locked],[Revision],[Cover],[Author],[IsPrivate],[BranchGroupID] from dbo.COURSE" + Environment.NewLine + " where courseID =@courseID" + Environment.NewLine;

            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.COURSE off" + Environment.NewLine;
            strCopyInsert1 += "insert into " + DBName_TestGen + ".[dbo].[COURSESFEATUREPARTITIONS]([COURSEID],[FEATUREPARTITIONID],[DEFAULTWEIGHT],[LASTUPDATED])" + Environment.NewLine + "SELECT[COURSEID],[FEATUREPARTITIONID],[DEFAULTWEIGHT],[LASTUPDATED]" + Environment.NewLine + @"FROM [dbo].[COURSESFEATUREPARTITIONS] where courseid = @courseID" + Environment.NewLine;

            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.CONTENT on" + Environment.NewLine;
            strCopyInsert1 += "insert into " + DBName_TestGen + ".[dbo].[CONTENT]([CONTENTID],[COURSEID],[NAME],[DESCRIPTION],[LASTUPDATED],[PARENTCONTENTID],[LEVEL],[SN],[SORT])" + Environment.NewLine + " SELECT [CONTENTID],[COURSEID],[NAME],[DESCRIPTION],[LASTUPDATED],[PARENTCONTENTID],[LEVEL],[SN],[SORT] FROM [dbo].[CONTENT] " + Environment.NewLine + @"where courseid=@courseID" + Environment.NewLine;

            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.CONTENT off" + Environment.NewLine;
            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.PROBLEMGROUP on" + Environment.NewLine;
            strCopyInsert1 += @"insert into " + DBName_TestGen + @".[dbo].[PROBLEMGROUP] ([PROBLEMGROUPID],[PREAMBLE],[PROBLEMHIERARCHY],[SCRIPTS],[LASTUPDATED],[SN],[DATA],[REVISION],[CourseID])" + Environment.NewLine + @"SELECT [PROBLEMGROUPID],[PREAMBLE],[PROBLEMHIERARCHY],[SCRIPTS],[LASTUPDATED],[SN],[DATA],[REVISION],[CourseID] FROM [dbo].[PROBLEMGROUP]" + Environment.NewLine + @" where courseID=@courseID" + Environment.NewLine;

            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.PROBLEMGROUP off" + Environment.NewLine;
            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.PROBLEM on" + Environment.NewLine;
            strCopyInsert1 += @"insert into " + DBName_TestGen + @".[dbo].[PROBLEM] ([PROBLEMID],[PROBLEMGROUPID],[DETAILS],[SCRIPTS],[LASTUPDATED],[Created],[CreateID],[ProblemCode],[DIRECTIVE],[PROBLEMHIERARCHY],[SN],[DATA],[REVISION],[EncryptMode],[Sort],[CourseID])" + Environment.NewLine + @"SELECT [PROBLEMID],[PROBLEMGROUPID],[DETAILS],[SCRIPTS],[LASTUPDATED],[Created],[CreateID],[ProblemCode],[DIRECTIVE],[PROBLEMHIERARCHY],[SN],[DATA],[REVISION],[EncryptMode],[Sort],[CourseID] FROM [dbo].[PROBLEM]" + Environment.NewLine + @" where courseID=@courseID" + Environment.NewLine;

            strCopyInsert1 += " SET IDENTITY_INSERT " + DBName_TestGen + ".dbo.PROBLEM off" + Environment.NewLine;

            strCopyInsert1 += @"insert into " + DBName_TestGen + @".[dbo].[PROBLEMSCONTENTS]([PROBLEMID],[CONTENTID],[LASTUPDATED])" + Environment.NewLine + @" SELECT pc.[PROBLEMID],pc.[CONTENTID],pc.[LASTUPDATED]  FROM [dbo].[PROBLEMSCONTENTS] pc inner join dbo.PROBLEM p on pc.problemid=p.problemid" + Environment.NewLine + @" where p.courseid=@courseID " + Environment.NewLine;


            strCopyInsert1 += @"insert into " + DBName_TestGen + @".[dbo].[PROBLEMSFEATURES]([PROBLEMID],[FEATUREID],[SUBJECTID],[VALUE],[LASTUPDATED])" + Environment.NewLine + @" SELECT pf.[PROBLEMID],pf.[FEATUREID],pf.[SUBJECTID],pf.[VALUE],pf.[LASTUPDATED] FROM [dbo].[PROBLEMSFEATURES] pf inner join problem p on pf.problemid=p.problemid " + Environment.NewLine + @" where p.courseid=@courseID ";

            Logger.Log(Logger.LEVEL.WARN, "CopyCourseToTestGenServer", strCopyInsert1);
            // Only the second batch refers to @courseID, so only it is given the parameter.
            ihelper.ExecuteNonQuery(strCopyInsert1, ihelper.MakeInParam("courseID", courseid));



        }




    }
}
