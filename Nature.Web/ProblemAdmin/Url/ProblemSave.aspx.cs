/*
 * Handles posted AJAX actions for authoring test problems. Page_Load checks the login timeout,
 * reads the form field action and hands off to one private handler; any exception that handler
 * does not catch becomes an Error response header plus a plain-text message. SaveProblem (a Base64
 * JSON payload) and ProblemSave (plain form fields) fill a PROBLEMBuilder from the posted stem,
 * sub-items, keys and feature values. They then insert or update the problem, its content link,
 * its feature rows, its search index on a background thread and, for grouped types, its problem
 * group. The copy, cut and feature-update handlers take a comma-separated ID list and fall back to
 * the IDs the save handlers append to Session["ProblemIDs"]. The audit handlers store a problem's
 * audit status as the value of feature -1 with subject -1 and check it against rights numbered
 * status + 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nature.BLL;
using System.Configuration;
using Nature.Common;
using System.Xml;
using System.Text;
using Nature.Common.Json;
using Nature.Model;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;

public partial class ProblemAdmin_Url_ProblemSave : Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Entry point for every request. The handler chosen by action writes its own response body,
    /// except for updateProblemsFeatures, checkProblems and unCheckProblems, whose helpers write
    /// nothing, so their success text is written here after they return. An action that matches no
    /// branch gets an empty response.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        try
        {
            if (CheckUser.checkUserTimeOut())
            {
                // action comes from the posted form, not the query string. addOrUpdateProblem is
                // tested in its own if, so after ProblemSave returns, the else-if chain below is
                // still evaluated, but none of its names match that value.
                string action = Request.Form["action"];
                if (action == "addOrUpdateProblem")
                {
                    ProblemSave();
                }
                if ("SaveProblem".Equals(action))
                {
                    SaveProblem();
                }
                else if (action == "updateProblemsFeatures")
                {
                    UpdateProblemsFeatures();
                    Response.Write("{success:true}");
                }
                else if (action == "copyProblems")
                {
                    CopyProblems();
                }
                else if (action == "copyRepeateProblems")
                {
                    CopyRepeatedProblems();
                }
                else if (action == "cutProblems")
                {
                    CutProblems();
                }
                else if (action == "checkProblems")
                {
                    CheckOrUnCheckProblems("Check");
                    Response.Write("{success:true}");
                }
                else if (action == "unCheckProblems")
                {
                    CheckOrUnCheckProblems("UnCheck");
                    Response.Write("{success:true}");
                }
                else if ("CheckProblems".Equals(action))
                {
                    CheckProblems();
                }
            }
            else
            {
                // Both failure paths in this method set the same Error response header.
                // SaveProblem and ProblemSave catch their own exceptions and reply with
                // success:false JSON instead, so they never reach either path.
                Response.AddHeader("Error", "exception");
                Logger.Log(Logger.LEVEL.LOG, "ProblemSave.aspx", "需要重新登录系统！");
                Response.Write("错误信息：请重新登录系统");
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the handlers that have no try of their own end up here with message
            // and stack trace logged. Examples are a missing Session list, a failed permission
            // check in CheckProblems, or a number that will not parse.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.LOG, "ProblemSave.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }

    /// <summary>
    /// 保存试题
    /// </summary>
    private void SaveProblem()
    {
        // Reads every value except subItemsCount and modifyReason from one JSON object posted
        // Base64-encoded in the values field, decoded as UTF-8. The steps after that match
        // ProblemSave. Any exception in here, including bad Base64 or JSON that is not an object
        // (the cast fails), is caught below and reported as success:false.
        try
        {
            StringBuilder log = new StringBuilder();
            // t starts at DateTime.MinValue and is reset to DateTime.Now after each log line. The
            // collected step timings go to the DEBUG log once at the end.
            DateTime t = new DateTime();
            // The creating user comes from LoginChecker here, whereas ProblemSave reads
            // Session["LoginUserID"].
            int userID = LoginChecker.GetUserID();
            String subTotal = Request.Form["subItemsCount"];
            String valuesBase64 = Request.Form["values"];
            String values = Util.DecodeBase64("utf-8", valuesBase64);
            JsonObject objPro = (JsonObject)JsonTextParser.ParseText(values);
            String problemID = Util.GetString(objPro["problemID"]);
            String proGroupID = Util.GetString(objPro["proGroupID"]);
            String contentID = Util.GetString(objPro["contentID"]);
            String feature = Util.GetString(objPro["feature_1"]);
            String subID = Util.GetString(objPro["subID"]);
            String reasion = Util.GetString(objPro["reasion"]);
            String description = Util.GetString(objPro["description"]);
            String problemMain = Util.GetString(objPro["problemMain"]);
            String groupMain = Util.GetString(objPro["groupMain"]);
            String key = Util.GetString(objPro["key"]);
            String keyWords = Util.GetString(objPro["KeyWords"]);
            String modifyReason = Request.Form["modifyReason"];
            // The value posted as feature_1 selects a partition of feature 1, and that partition's
            // ID becomes the builder's TypePartitionID. Its ExtProperties must be XML whose root
            // has a BASICTYPE child; otherwise LoadXml or the InnerText access throws.
            FEATUREPARTITION featurePartition = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, Convert.ToDouble(feature));
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(featurePartition.ExtProperties);
            string basicType = xmldoc.DocumentElement.SelectSingleNode("BASICTYPE").InnerText;
            PROBLEMBuilder pb = new PROBLEMBuilder();
            // The branches below read pb.Ext only after TypePartitionID has been set on the
            // builder.
            pb.TypePartitionID = Convert.ToInt32(featurePartition.FeaturepartitionID);
            pb.ContentID = Convert.ToInt32(contentID);
            pb.SubjectID = Convert.ToInt32(subID);
            // Script, style and comment blocks are removed from both stems before they reach the
            // builder; all other markup is kept.
            groupMain = TrimHtml(groupMain);
            problemMain = TrimHtml(problemMain);
            pb.GroupMain = groupMain;
            pb.Main = problemMain;
            List<string> subs = new List<string>();
            // Sub-items are read as sub_0 up to sub_(n-1). A missing or empty subItemsCount leaves
            // the list empty, while a non-numeric one throws FormatException. The count is
            // converted again on each loop test.
            if (!string.IsNullOrEmpty(subTotal))
            {
                for (int i = 0; i < Convert.ToInt32(subTotal); i++)
                {
                    string value = Util.GetString(objPro["sub_" + i]);
                    // Strips only a leading run of <p> and a trailing run of </p>,
                    // case-insensitively. For example, "<p><p>A</p><p>B</p>" becomes "A</p><p>B",
                    // so inner paragraph tags stay.
                    Regex reg = new Regex(@"(?is)^(<p>)+|(</p>)+$", RegexOptions.IgnoreCase);
                    value = reg.Replace(value, "");
                    subs.Add(value);
                }
            }
            pb.Subs = subs;

            List<string> keys = new List<string>();
            // The key list depends on the basic type of the chosen partition. Fill-in-blank stores
            // two entries, the answer and then the reason text. Select expects key to be a JSON
            // array of numbers such as [0,2], converts each to int and joins them into one entry
            // with Util.Join. Match splits key on line breaks through SplitStringWithBR, one entry
            // per item. Every other type stores key as a single entry.
            if (pb.Ext.BasicType == (int)ContentPartition.EContentExt.CT_FILLINBLANK)
            {
                keys.Add(key);
                keys.Add(reasion);
            }
            else if (pb.Ext.BasicType == (int)ContentPartition.EContentExt.CT_SELECT)
            {
                JsonArray arrKeys = (JsonArray)JsonTextParser.ParseText(key);
                List<int> keyarr = new List<int>();
                foreach (object eachKeyValue in arrKeys.Items)
                {
                    keyarr.Add(Convert.ToInt32(eachKeyValue));
                }
                keys.Add(Util.Join(keyarr));
            }
            else if (pb.Ext.BasicType == (int)ContentPartition.EContentExt.CT_MATCH)
            {
                string[] itemKeys = PROBLEMBuilder.SplitStringWithBR(key);
                foreach (string eachKey in itemKeys)
                {
                    keys.Add(eachKey);
                }
            }
            else
            {
                keys.Add(key);
            }
            pb.Keys = keys;

            pb.Description = description;
            pb.ScoringPoints = keyWords;

            // The feature list comes from the payload's courseID. Each feature's value is looked
            // up in the payload as feature_<FeatureID>.
            List<FEATURE> list = Course_FeaManager.GetFeaturesByCouID(Convert.ToInt32(Util.GetString(objPro["courseID"])));
            Dictionary<int, double> featureValues = new Dictionary<int, double>();
            Dictionary<int, List<double>> featureValuesMulti = new Dictionary<int, List<double>>();
            foreach (FEATURE fe in list)
            {
                string feaValue = Util.GetString(objPro["feature_" + fe.FeatureID]);
                // Value rules, tried in this order: empty takes the feature's DefaultValue; a
                // trailing % is divided by 100, so "35%" gives 0.35; a combobox feature splits on
                // commas, so "1,3" gives [1, 3] in featureValuesMulti and skips the single-value
                // map; anything else is parsed as one double. Because the % test comes first, a
                // combobox value ending in % is stored as a single value. Parsing uses the current
                // culture, and a repeated FeatureID makes Dictionary.Add throw.
                double val = 0.0;
                if (string.IsNullOrEmpty(feaValue))
                    val = fe.DefaultValue;
                else if (feaValue.EndsWith("%"))
                    val = Convert.ToDouble(feaValue.Replace("%", "")) / 100;
                else
                {
                    //检查是否是多选框
                    if (fe.Type == (int)FEATURE.E_FEATURE_TYPE.Feature_Combobox)
                    {
                        List<double> vals = new List<double>();
                        foreach (string eachFeaVal in feaValue.Split(','))
                        {
                            val = Double.Parse(eachFeaVal);
                            vals.Add(val);
                        }
                        featureValuesMulti.Add(fe.FeatureID, vals);
                        continue;
                    }
                    else
                        val = Double.Parse(feaValue);
                }
                featureValues.Add(Convert.ToInt32(fe.FeatureID), val);
            }
            pb.Featurevalues = featureValues;

            // Images are handled against the TempPath folder from appSettings, resolved two
            // folders up from this page. ImagePath is set before ProcessAllImages and
            // BuildProblemJson run on the same builder.
            pb.ImagePath = Server.MapPath("../../" + ConfigurationManager.AppSettings["TempPath"] + "/");
            pb.ProcessAllImages(null, null);
            // problemXML holds the text that BuildProblemJson returns. It becomes the problem's
            // Details in both the insert and the update branch.
            String problemXML = pb.BuildProblemJson().ToString();


            log.AppendLine("1.创造ProblemXML,用时：" + (DateTime.Now - t).TotalMilliseconds);
            t = DateTime.Now;

            // A posted group ID only takes effect for new problems; the update branch replaces it
            // with the group stored on the problem.
            if (!string.IsNullOrEmpty(proGroupID))
            {
                pb.ProblemGroupID = Convert.ToInt32(proGroupID);
            }
            // The course is found through the content, not through the posted courseID. Its
            // Subjectsensitive flag decides how subject-sensitive features are stored below.
            COURSE course = COURSEManager.GetCourseById(CONTENTManager.GetCourseID(Convert.ToInt32(contentID)));
            bool isSubSensitive = Convert.ToBoolean(course.Subjectsensitive);
            int courseID = course.CourseID;

            bool isAdd = false;
            // An empty problemID means insert; otherwise the existing problem is updated. isAdd is
            // kept for the group step, where only a new problem is placed after the group's
            // current last sort.
            if (string.IsNullOrEmpty(problemID))
            {
                isAdd = true;
                PROBLEM problem = new PROBLEM();
                problem.Details = problemXML;
                problem.Scripts = string.Empty;
                problem.Problemgroupid = pb.ProblemGroupID;
                problem.CreateID = userID;
                problem.Sort = 0;
                // AddProblem returns the new ID. It is put on the builder before the media, the
                // content link and the features are saved, because each of those is keyed by
                // pb.ProblemID.
                int probleId = PROBLEMManager.AddProblem(problem, false);
                pb.ProblemID = probleId;
                pb.SaveProblemMedia(probleId);
                log.AppendLine("2.AddProblem,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;
                Pro_ConManager.AddProblemContents(pb.ProblemID, pb.ContentID);

                //处理试题指标值的存储
                List<int> subjectIDs = null;
                // For a new problem, a feature that is subject-sensitive in a subject-sensitive
                // course gets one row per subject of the course. Every other feature gets one row
                // with subject -1.
                if (isSubSensitive)
                {
                    subjectIDs = Cour_SubManager.GetSubjectIDs(Convert.ToInt32(courseID));
                }
                foreach (KeyValuePair<int, double> item in pb.Featurevalues)
                {
                    int featureID = item.Key;
                    double featureValue = item.Value;
                    bool result;
                    if (isSubSensitive && Convert.ToBoolean(FEATUREManager.GetFeature(featureID).SubjectSensitive))
                    {
                        foreach (int subjectID in subjectIDs)
                        {
                            result = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(featureID), subjectID, featureValue);
                        }
                    }
                    else
                    {
                        result = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(featureID), -1, featureValue);
                    }
                }
                // Combobox features collected above are saved with one call each, passing all
                // their values and no subject.
                foreach (KeyValuePair<int, List<double>> item in featureValuesMulti)
                {
                    int featureID = item.Key;
                    List<double> featureValues1 = item.Value;
                    Pro_FeaManager.SaveProblemFeaturesMulti(pb.ProblemID, item.Key, featureValues1);
                }
                log.AppendLine("3.SaveProblemFeaturesMulti,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;

                //建立试题索引
                string path = ProblemIndexManager.GetIndexesPath();
                // Rebuilds the search indexes for the whole course on a separate thread, and the
                // response does not wait for it. The try/catch logs failures inside that thread;
                // an unhandled exception on a worker thread would end the process.
                ThreadStart threadHandler = new ThreadStart(delegate()
                {
                    try
                    {
                        ProblemIndexManager.BuildCourseIndexes(path, courseID, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.LOG, "AddProblemIndex", ex.Message + ex.StackTrace);
                    }
                });
                Thread th = new Thread(threadHandler);
                th.Start();
                //保存到Session中
                List<int> listIDs = (List<int>)Session["ProblemIDs"];
                // Appends the new ID to the session's list. Both session keys are set to the same
                // List instance, so a later change through either key shows in both. Cut, copy and
                // feature updates fall back to this list when no IDs are posted.
                if (listIDs == null)
                    listIDs = new List<int>();

                listIDs.Add(probleId);
                Session["ProblemIDs"] = listIDs;
                Session["ReviseProblemIDs"] = listIDs;
                //插入日志
                string ip = Request.UserHostAddress;

                string argString = string.Format("新建试题{0}", probleId);
                USERLOGManager.InsertUserLog(userID, DateTime.Now, ip, UserLogAction.Problem_Insert, argString, probleId.ToString());
            }
            else
            {
                // On update, the stored problem supplies the group ID and overrides any posted
                // proGroupID, so the group step below works on the problem's current group.
                PROBLEM problem = PROBLEMManager.GetProblem(Convert.ToInt32(problemID));
                pb.ProblemGroupID = problem.Problemgroupid;
                proGroupID = problem.Problemgroupid.ToString();
                problem.Details = problemXML;
                problem.Scripts = string.Empty;
                problem.Problemid = Convert.ToInt32(problemID);
                pb.ProblemID = Convert.ToInt32(problemID);
                pb.ContentID = Convert.ToInt32(contentID);
                // ModifyProblem receives the new Details together with the posting user and the
                // modifyReason form field.
                PROBLEMManager.ModifyProblem(problem, userID, modifyReason);
                pb.SaveProblemMedia(pb.ProblemID);

                // Only this problem's index entry is refreshed, from the new Details, on a
                // background thread; failures there are only logged.
                ThreadStart threadHandler = new ThreadStart(delegate()
                {
                    try
                    {
                        ProblemIndexManager.UpdateProblemIndex(problem.Problemid, problem.Details);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.LOG, "PROBLEMManager", ex.Message + ex.StackTrace);
                    }
                });
                Thread th = new Thread(threadHandler);
                th.Start();

                log.AppendLine("2.ModifyProblem,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;
                // The content link is written on update as well, using the posted contentID.
                Pro_ConManager.AddProblemContents(pb.ProblemID, pb.ContentID);

                foreach (KeyValuePair<int, double> item in pb.Featurevalues)
                {
                    int featureID = item.Key;
                    double featureValue = item.Value;
                    bool result;
                    int subID1 = -1;
                    // On update, a subject-sensitive feature gets one row, for the posted subject
                    // or, when that was 0, for the course's KeySubjectID; other features use
                    // subject -1. A false result throws, and the catch below turns it into
                    // success:false after the problem itself has already been modified.
                    if (isSubSensitive && Convert.ToBoolean(FEATUREManager.GetFeature(featureID).SubjectSensitive))
                    {
                        if (pb.SubjectID == 0)
                        {
                            pb.SubjectID = course.KeySubjectID;
                        }
                        subID1 = pb.SubjectID;
                    }
                    result = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(featureID),
                                                             subID1, featureValue);
                    if (!result)
                        throw new Exception("指标保存失败!");
                }
                foreach (KeyValuePair<int, List<double>> item in featureValuesMulti)
                {
                    int featureID = item.Key;
                    List<double> featureValues1 = item.Value;
                    Pro_FeaManager.SaveProblemFeaturesMulti(pb.ProblemID, item.Key, featureValues1);
                }
                log.AppendLine("3.保存指标,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;

                //插入日志
                ActionParams paras = new ActionParams(1);
                // The update log entry carries the problem ID as a typed ActionParam, while the
                // insert entry uses a formatted string plus the ID text.
                paras.AddParam(new ActionParam(ParamType.ParamType_ProblemId,
                                               problem.Problemid,
                                               problem.Problemid.ToString()));
                USERLOGManager.InsertUserLog(userID, DateTime.Now,
                                             Request.UserHostAddress,
                                             UserLogAction.Problem_Update,
                                             paras);
            }


            //处理试题组题干
            if (pb.Ext.Group)
            {
                // For types whose extension has Group set, the group stem is saved as a
                // PROBLEMGROUP whose Preamble is the builder's group JSON.
                PROBLEMGROUP pg = new PROBLEMGROUP();
                pg.Preamble = pb.BuildProblemGroupJson().ToString();
                // With no group ID yet, a new group is created in this course and the problem is
                // attached at sort 0. Group media is saved under the negated group ID, for example
                // -42 for group 42.
                if (string.IsNullOrEmpty(proGroupID))
                {
                    pg.CreateID = userID;
                    pg.Scripts = null;
                    pg.CourseID = courseID;
                    int problemGroupID = PROBLEMGROUPManager.AddProblemGroup(pg);
                    pb.SaveGroupMedia(-1 * problemGroupID);
                    PROBLEM problem = PROBLEMManager.GetProblem(pb.ProblemID);
                    problem.Problemgroupid = problemGroupID;
                    problem.Sort = 0;
                    // ModifyProblemGroupSort is the call that writes the group ID and sort for the
                    // problem.
                    PROBLEMManager.ModifyProblemGroupSort(pb.ProblemID, problemGroupID, 0);
                    pb.ProblemGroupID = problemGroupID;
                }
                else
                {
                    // With an existing group, the group row is updated through ModifyProblemGroup,
                    // with pg.Problemid carrying the group ID. A newly added problem goes after
                    // the current last sort (max 3 gives 4); an updated problem keeps its stored
                    // sort.
                    int problemGroupID = Convert.ToInt32(proGroupID);
                    pb.ProblemGroupID = problemGroupID;
                    pg.Problemid = problemGroupID;
                    PROBLEM problem = PROBLEMManager.GetProblem(pb.ProblemID);
                    problem.Problemgroupid = problemGroupID;
                    if (isAdd)
                    {
                        problem.Sort = GetGroupMaxSort(problemGroupID) + 1;
                    }
                    PROBLEMManager.ModifyProblemGroupSort(pb.ProblemID, problemGroupID, problem.Sort);
                    PROBLEMGROUPManager.ModifyProblemGroup(pg);
                }
            }



            Logger.Log(Logger.LEVEL.DEBUG, "ProblemSave", log.ToString());

            // The reply always holds success and problemID. Grouped types add the group ID and the
            // cleaned group stem, and shared-group types also echo the cleaned sub-items.
            JsonObject resultJson = new JsonObject();
            resultJson.setAttribute("success", true);
            resultJson.setAttribute("problemID", pb.ProblemID);
            if (pb.Ext.Group)
            {
                resultJson.setAttribute("problemGroupID", pb.ProblemGroupID);
                resultJson.setAttribute("groupMain", pb.GroupMain);
                if (pb.Ext.ShareGroup)
                {
                    JsonArray arrSubs = new JsonArray();
                    foreach (object sub in pb.Subs)
                    {
                        arrSubs.Add(sub);
                    }
                    resultJson.setAttribute("subs", arrSubs);
                }
            }
            Response.Write(resultJson.ToString());
        }
        catch (Exception ex)
        {
            // Because errors are caught here, Page_Load's catch and its Error header are not used
            // for this action. The client gets success:false with the exception message.
            Logger.Log(Logger.LEVEL.LOG, this, ex.Message + "\n\r" + ex.StackTrace);
            JsonObject resultJson = new JsonObject();
            resultJson.setAttribute("success", false);
            resultJson.setAttribute("errorinfo", ex.Message);
            Response.Write(resultJson.ToString());
        }
    }


    /// <summary>
    /// Moves the given problems to contentID through MoveProblems. With no posted problemIDs, the
    /// list is built from Session["ProblemIDs"], so [5, 9] becomes "5,9". If that session list was
    /// never set, the loop throws and Page_Load reports the error.
    /// </summary>
    private void CutProblems()
    {
        int courseID = Convert.ToInt32(Request.Form["courseID"]);
        int contentID = Convert.ToInt32(Request.Form["contentID"]);
        string problemIDs = Request.Form["problemIDs"];
        if (string.IsNullOrEmpty(problemIDs))
        {
            List<int> listIDs = (List<int>)Session["ProblemIDs"];
            for (int i = 0; i < listIDs.Count; i++)
            {
                problemIDs = problemIDs + listIDs[i] + ",";
            }
            problemIDs = problemIDs.TrimEnd(',');
        }

        PROBLEMManager.MoveProblems(problemIDs, contentID);
        Response.Write("{success:true}");
    }
    /// <summary>
    /// Copies problems into contentID but leaves out any that GetExistedProblemsInContent reports
    /// as already there, and returns those as repeatPIDs. The reply always has success:true; the
    /// session fallback works as in CutProblems.
    /// </summary>
    private void CopyProblems()
    {
        int courseID = Convert.ToInt32(Request.Form["courseID"]);
        int contentID = Convert.ToInt32(Request.Form["contentID"]);
        string problemIDs = Request.Form["problemIDs"];
        if (string.IsNullOrEmpty(problemIDs))
        {
            List<int> listIDs = (List<int>)Session["ProblemIDs"];
            for (int i = 0; i < listIDs.Count; i++)
            {
                problemIDs = problemIDs + listIDs[i] + ",";
            }
            problemIDs = problemIDs.TrimEnd(',');
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);

        // Example: posted "3,7,8" with 7 already in the content copies "3,8" and replies
        // repeatPIDs [7]. IDs are removed by comparing text against each int's ToString. If every
        // ID is a repeat, the string ends empty and nothing is copied.
        List<int> repeatePIDs = Pro_ConManager.GetExistedProblemsInContent(problemIDs, contentID);
        if (repeatePIDs.Count > 0)
        {
            List<string> pids = new List<string>();
            pids.AddRange(problemIDs.Split(','));
            JsonArray arrRepeate = new JsonArray();
            foreach (int repeatePID in repeatePIDs)
            {
                arrRepeate.Add(repeatePID);
                pids.Remove(repeatePID.ToString());
            }
            result.setAttribute("repeatPIDs", arrRepeate);
            problemIDs = string.Join(",", pids.ToArray());
        }
        if (!string.IsNullOrEmpty(problemIDs))
        {
            PROBLEMManager.CopyProblems(problemIDs, contentID);
        }
        Response.Write(result.ToString());


    }
    /// <summary>
    /// Copies the posted IDs into contentID with no check for problems already there, the
    /// counterpart to the repeatPIDs that CopyProblems leaves out. An empty list still replies
    /// success without copying, and unlike the other list actions there is no session fallback.
    /// </summary>
    private void CopyRepeatedProblems()
    {
        int courseID = Convert.ToInt32(Request.Form["courseID"]);
        int contentID = Convert.ToInt32(Request.Form["contentID"]);
        string problemIDs = Request.Form["problemIDs"];
        if (!string.IsNullOrEmpty(problemIDs))
        {
            PROBLEMManager.CopyProblems(problemIDs, contentID);
        }
        JsonObject result = new JsonObject();
        result.setAttribute("success", true);
        Response.Write(result.ToString());
    }

    /// <summary>
    /// Writes the same value of one or more features to a batch of problems. Features come from the
    /// courseIDs list, and feature 1 is always skipped. Any other feature changes only when its
    /// isEdit_&lt;id&gt; field converts to true; a missing field converts to false.
    /// </summary>
    private void UpdateProblemsFeatures()
    {
        String courseIDs = Request.Form["courseIDs"];
        List<FEATURE> list = FEATUREManager.GetFeaturesByCouID(courseIDs);
        bool isEdit = false;
        // isEditRelativeSub true writes with subject -1; otherwise the posted subID is used for
        // every problem.
        bool isEditRelativeSub = Convert.ToBoolean(Request.Form["isEditRelativeSub"]);
        int subID = -1;
        if (isEditRelativeSub)
        {
            subID = -1;
        }
        else
        {
            subID = Convert.ToInt32(Request.Form["subID"]);
        }
        string problemIDs = Request.Form["problemIDs"];
        // A blank problemIDs falls back to Session["ProblemIDs"] as in CutProblems. The field
        // itself has to be posted, since Trim is called on it.
        if (problemIDs.Trim() == "")
        {
            List<int> listIDs = (List<int>)Session["ProblemIDs"];
            for (int i = 0; i < listIDs.Count; i++)
            {
                problemIDs = problemIDs + listIDs[i] + ",";
            }
            problemIDs = problemIDs.TrimEnd(',');
        }
        double feaValue = 0;
        foreach (FEATURE fe in list)
        {
            isEdit = false;
            feaValue = 0;
            if (fe.FeatureID == 1) continue;//不处理难度指标

            isEdit = Convert.ToBoolean(Request.Form["isEdit_" + fe.FeatureID]);
            if (isEdit)
            {
                string featureStr = Request.Form["feature_" + fe.FeatureID];
                // "20%" is stored as 0.2, and anything else must parse as a double. A single
                // SaveProblemsFeature call then writes the value for every listed problem.
                if (featureStr.EndsWith("%"))
                    feaValue = Convert.ToDouble(featureStr.Replace("%", "")) / 100;
                else
                    feaValue = Double.Parse(featureStr);
                Pro_FeaManager.SaveProblemsFeature(subID, problemIDs, fe.FeatureID, feaValue);
            }
        }
    }

    /// <summary>
    /// Form-field version of SaveProblem with the same steps. Every value, including courseID, each
    /// sub_i and each feature_&lt;id&gt;, comes straight from Request.Form, and the user ID comes
    /// from Session["LoginUserID"]. It catches its own errors and replies with the same JSON shape.
    /// </summary>
    private void ProblemSave()
    {
        try
        {
            StringBuilder log = new StringBuilder();

            DateTime t = new DateTime();
            // Convert.ToInt32 turns a missing session value into 0.
            int userID = Convert.ToInt32(Session["LoginUserID"]);
            String problemID = Request.Form["problemID"];
            String proGroupID = Request.Form["proGroupID"];
            String contentID = Request.Form["contentID"];
            String feature = Request.Form["feature_1"];
            String subID = Request.Form["subID"];
            String reasion = Request.Form["reasion"];
            String description = Request.Form["description"];
            String problemMain = Request.Form["problemMain"];
            String groupMain = Request.Form["groupMain"];
            String subTotal = Request.Form["subItemsCount"];
            String key = Request.Form["key"];
            String keyWords = Request.Form["KeyWords"];
            String modifyReason = Request.Form["modifyReason"];
            FEATUREPARTITION featurePartition = FEATUREPARTITIONManager.GetFeaturePartitonByValue(1, Convert.ToDouble(feature));
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(featurePartition.ExtProperties);
            string basicType = xmldoc.DocumentElement.SelectSingleNode("BASICTYPE").InnerText;
            PROBLEMBuilder pb = new PROBLEMBuilder();
            pb.TypePartitionID = Convert.ToInt32(featurePartition.FeaturepartitionID);
            pb.ContentID = Convert.ToInt32(contentID);
            pb.SubjectID = Convert.ToInt32(subID);
            groupMain = TrimHtml(groupMain);
            problemMain = TrimHtml(problemMain);
            pb.GroupMain = groupMain;
            pb.Main = problemMain;
            List<string> subs = new List<string>();

            // A missing subItemsCount converts to 0 and yields no sub-items, but an empty string
            // throws FormatException. SaveProblem skips the loop on empty instead.
            for (int i = 0; i < Convert.ToInt32(subTotal); i++)
            {
                string value = Request.Form["sub_" + i];
                Regex reg = new Regex(@"(?is)^(<p>)+|(</p>)+$", RegexOptions.IgnoreCase);
                value = reg.Replace(value, "");
                subs.Add(value);
            }
            pb.Subs = subs;
            List<string> keys = new List<string>();
            // There is no select branch here, so a select-type key falls to the last case and is
            // stored as one entry exactly as posted.
            if (pb.Ext.BasicType == (int)ContentPartition.EContentExt.CT_FILLINBLANK)
            {
                keys.Add(key);
                keys.Add(reasion);
            }
            else if (pb.Ext.BasicType == (int)ContentPartition.EContentExt.CT_MATCH)
            {
                string[] itemKeys = PROBLEMBuilder.SplitStringWithBR(key);
                foreach (string eachKey in itemKeys)
                {
                    keys.Add(eachKey);
                }
            }
            else
            {
                keys.Add(key);
            }
            pb.Keys = keys;
            pb.Description = description;
            pb.ScoringPoints = keyWords;

            List<FEATURE> list = Course_FeaManager.GetFeaturesByCouID(Convert.ToInt32(Request.Form["courseID"]));
            Dictionary<int, double> featureValues = new Dictionary<int, double>();
            Dictionary<int, List<double>> featureValuesMulti = new Dictionary<int, List<double>>();
            // The value rules match SaveProblem: empty takes the default, a % suffix divides by
            // 100, a combobox value splits on commas, and anything else is one double.
            foreach (FEATURE fe in list)
            {
                string feaValue = Request.Form["feature_" + fe.FeatureID];
                double val = 0.0;
                if (string.IsNullOrEmpty(feaValue))
                    val = fe.DefaultValue;
                else if (feaValue.EndsWith("%"))
                    val = Convert.ToDouble(feaValue.Replace("%", "")) / 100;
                else
                {
                    //检查是否是多选框
                    if (fe.Type == (int)FEATURE.E_FEATURE_TYPE.Feature_Combobox)
                    {

                        List<double> vals = new List<double>();
                        foreach (string eachFeaVal in feaValue.Split(','))
                        {
                            val = Double.Parse(eachFeaVal);
                            vals.Add(val);
                        }
                        featureValuesMulti.Add(fe.FeatureID, vals);
                        continue;
                    }
                    else
                        val = Double.Parse(feaValue);
                }
                featureValues.Add(Convert.ToInt32(fe.FeatureID), val);
            }
            pb.Featurevalues = featureValues;

            pb.ImagePath = Server.MapPath("../../" + ConfigurationManager.AppSettings["TempPath"] + "/");
            pb.ProcessAllImages(null, null);

            String problemXML = pb.BuildProblemJson().ToString();

            log.AppendLine("1.创造ProblemXML,用时：" + (DateTime.Now - t).TotalMilliseconds);
            t = DateTime.Now;

            if (!string.IsNullOrEmpty(proGroupID))
            {
                pb.ProblemGroupID = Convert.ToInt32(proGroupID);
            }
            COURSE course = COURSEManager.GetCourseById(CONTENTManager.GetCourseID(Convert.ToInt32(contentID)));
            bool isSubSensitive = Convert.ToBoolean(course.Subjectsensitive);
            int courseID = course.CourseID;

            bool isAdd = false;
            // The insert branch matches SaveProblem's: a new row, media, the content link,
            // per-subject feature rows, a course index rebuild on a background thread, the session
            // ID list and an insert log entry.
            if (string.IsNullOrEmpty(problemID))
            {
                isAdd = true;
                PROBLEM problem = new PROBLEM();
                problem.Details = problemXML;
                problem.Scripts = string.Empty;
                problem.Problemgroupid = pb.ProblemGroupID;
                problem.CreateID = userID;
                problem.Sort = 0;
                int probleId = PROBLEMManager.AddProblem(problem, false);
                pb.ProblemID = probleId;
                pb.SaveProblemMedia(probleId);
                log.AppendLine("2.AddProblem,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;
                Pro_ConManager.AddProblemContents(pb.ProblemID, pb.ContentID);

                //处理试题指标值的存储
                List<int> subjectIDs = null;
                if (isSubSensitive)
                {
                    subjectIDs = Cour_SubManager.GetSubjectIDs(Convert.ToInt32(courseID));
                }
                foreach (KeyValuePair<int, double> item in pb.Featurevalues)
                {
                    int featureID = item.Key;
                    double featureValue = item.Value;
                    bool result;
                    if (isSubSensitive && Convert.ToBoolean(FEATUREManager.GetFeature(featureID).SubjectSensitive))
                    {
                        foreach (int subjectID in subjectIDs)
                        {
                            result = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(featureID), subjectID, featureValue);
                        }
                    }
                    else
                    {
                        result = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(featureID), -1, featureValue);
                    }
                }
                foreach (KeyValuePair<int, List<double>> item in featureValuesMulti)
                {
                    int featureID = item.Key;
                    List<double> featureValues1 = item.Value;
                    Pro_FeaManager.SaveProblemFeaturesMulti(pb.ProblemID, item.Key, featureValues1);
                }
                log.AppendLine("3.SaveProblemFeaturesMulti,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;

                //建立试题索引
                string path = ProblemIndexManager.GetIndexesPath();
                ThreadStart threadHandler = new ThreadStart(delegate()
                {
                    try
                    {
                        ProblemIndexManager.BuildCourseIndexes(path, courseID, false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.LOG, "AddProblemIndex", ex.Message + ex.StackTrace);
                    }
                });
                Thread th = new Thread(threadHandler);
                th.Start();
                //保存到Session中
                List<int> listIDs = (List<int>)Session["ProblemIDs"];
                // As in SaveProblem, both session keys end up referring to one list.
                if (listIDs == null)
                    listIDs = new List<int>();

                listIDs.Add(probleId);
                Session["ProblemIDs"] = listIDs;
                Session["ReviseProblemIDs"] = listIDs;
                //插入日志
                string ip = Request.UserHostAddress;
                string argString = string.Format("新建试题{0}", probleId);
                USERLOGManager.InsertUserLog(userID, DateTime.Now, ip, UserLogAction.Problem_Insert, argString, probleId.ToString());
            }
            else
            {
                // The update branch matches SaveProblem's: the stored group wins over the posted
                // one, feature rows use the posted or key subject, and a failed feature save
                // throws into the catch below.
                PROBLEM problem = PROBLEMManager.GetProblem(Convert.ToInt32(problemID));
                pb.ProblemGroupID = problem.Problemgroupid;
                proGroupID = problem.Problemgroupid.ToString();
                problem.Details = problemXML;
                problem.Scripts = string.Empty;
                problem.Problemid = Convert.ToInt32(problemID);
                pb.ProblemID = Convert.ToInt32(problemID);
                pb.ContentID = Convert.ToInt32(contentID);
                PROBLEMManager.ModifyProblem(problem, userID, modifyReason);
                pb.SaveProblemMedia(pb.ProblemID);
                ThreadStart threadHandler = new ThreadStart(delegate()
                {
                    try
                    {
                        ProblemIndexManager.UpdateProblemIndex(problem.Problemid, problem.Details);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.LOG, "PROBLEMManager", ex.Message + ex.StackTrace);
                    }
                });
                Thread th = new Thread(threadHandler);
                th.Start();
                log.AppendLine("2.ModifyProblem,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;
                Pro_ConManager.AddProblemContents(pb.ProblemID, pb.ContentID);

                foreach (KeyValuePair<int, double> item in pb.Featurevalues)
                {

                    int featureID = item.Key;
                    double featureValue = item.Value;
                    bool result;
                    int subID1 = -1;
                    if (isSubSensitive && Convert.ToBoolean(FEATUREManager.GetFeature(featureID).SubjectSensitive))
                    {
                        if (pb.SubjectID == 0)
                        {
                            pb.SubjectID = course.KeySubjectID;
                        }
                        subID1 = pb.SubjectID;
                    }
                    result = Pro_FeaManager.SaveProblemFeature(pb.ProblemID, Convert.ToInt32(featureID),
                                                             subID1, featureValue);
                    if (!result)
                        throw new Exception("指标保存失败!");
                }
                foreach (KeyValuePair<int, List<double>> item in featureValuesMulti)
                {
                    int featureID = item.Key;
                    List<double> featureValues1 = item.Value;
                    Pro_FeaManager.SaveProblemFeaturesMulti(pb.ProblemID, item.Key, featureValues1);
                }
                log.AppendLine("3.保存指标,用时：" + (DateTime.Now - t).TotalMilliseconds);
                t = DateTime.Now;

                //插入日志
                ActionParams paras = new ActionParams(1);
                paras.AddParam(new ActionParam(ParamType.ParamType_ProblemId,
                                               problem.Problemid,
                                               problem.Problemid.ToString()));
                USERLOGManager.InsertUserLog(userID, DateTime.Now,
                                             Request.UserHostAddress,
                                             UserLogAction.Problem_Update,
                                             paras);
            }


            //处理试题组题干
            if (pb.Ext.Group)
            {
                // Group handling matches SaveProblem, including the negated group ID for group
                // media and max sort + 1 for a problem newly added to an existing group.
                PROBLEMGROUP pg = new PROBLEMGROUP();
                pg.Preamble = pb.BuildProblemGroupJson().ToString();
                if (string.IsNullOrEmpty(proGroupID))
                {
                    pg.CreateID = userID;
                    pg.Scripts = null;
                    pg.CourseID = courseID;
                    int problemGroupID = PROBLEMGROUPManager.AddProblemGroup(pg);
                    pb.SaveGroupMedia(-1 * problemGroupID);
                    PROBLEM problem = PROBLEMManager.GetProblem(pb.ProblemID);
                    problem.Problemgroupid = problemGroupID;
                    problem.Sort = 0;
                    PROBLEMManager.ModifyProblemGroupSort(pb.ProblemID, problemGroupID, 0);
                    pb.ProblemGroupID = problemGroupID;
                }
                else
                {
                    int problemGroupID = Convert.ToInt32(proGroupID);
                    pb.ProblemGroupID = problemGroupID;
                    pg.Problemid = problemGroupID;
                    PROBLEM problem = PROBLEMManager.GetProblem(pb.ProblemID);
                    problem.Problemgroupid = problemGroupID;
                    if (isAdd)
                    {
                        problem.Sort = GetGroupMaxSort(problemGroupID) + 1;
                    }
                    PROBLEMManager.ModifyProblemGroupSort(pb.ProblemID, problemGroupID, problem.Sort);
                    PROBLEMGROUPManager.ModifyProblemGroup(pg);
                }
            }



            Logger.Log(Logger.LEVEL.DEBUG, "ProblemSave", log.ToString());

            JsonObject resultJson = new JsonObject();
            resultJson.setAttribute("success", true);
            resultJson.setAttribute("problemID", pb.ProblemID);
            if (pb.Ext.Group)
            {
                resultJson.setAttribute("problemGroupID", pb.ProblemGroupID);
                resultJson.setAttribute("groupMain", pb.GroupMain);
                if (pb.Ext.ShareGroup)
                {
                    JsonArray arrSubs = new JsonArray();
                    foreach (object sub in pb.Subs)
                    {
                        arrSubs.Add(sub);
                    }
                    resultJson.setAttribute("subs", arrSubs);
                }
            }
            Response.Write(resultJson.ToString());
        }
        catch (Exception ex)
        {
            Logger.Log(Logger.LEVEL.LOG, this, ex.Message + "\n\r" + ex.StackTrace);
            JsonObject resultJson = new JsonObject();
            resultJson.setAttribute("success", false);
            resultJson.setAttribute("errorinfo", ex.Message);
            Response.Write(resultJson.ToString());
        }
    }

    /// <summary>
    /// Removes script and style elements and HTML comments, tags and content alike, matching
    /// case-insensitively and across line breaks. Each match is non-greedy, so
    /// "&lt;script&gt;a&lt;/script&gt;x&lt;script&gt;b&lt;/script&gt;" loses both scripts but keeps
    /// x. Null or empty input returns an empty string.
    /// </summary>
    private string TrimHtml(string strHtml)
    {

        if (string.IsNullOrEmpty(strHtml)) return string.Empty;

        strHtml = Regex.Replace(strHtml, @"(?is)(<script).*?(</script>)", "", RegexOptions.IgnoreCase);
        strHtml = Regex.Replace(strHtml, @"(?is)(<style).*?(</style>)", "", RegexOptions.IgnoreCase);
        strHtml = Regex.Replace(strHtml, @"(?is)(<!--).*?(-->)", "", RegexOptions.IgnoreCase);
        return strHtml;
    }

    /// <summary>
    /// Returns the highest sort among problems in the group, using a parameterized query. A group
    /// with no rows gives SQL NULL, and -1 is passed as DB2Value's fallback; when that fallback
    /// comes back, the caller's max + 1 gives 0.
    /// </summary>
    private int GetGroupMaxSort(int groupID)
    {
        object result;
        string sql = "select max(sort) from problem where problemgroupid=@groupid";
        Nature.DAL.Util.IDBHelper dbHelper = Nature.DAL.Util.DBUtil.GetInstance();
        result = dbHelper.ExecuteScalar(sql,
                                                dbHelper.MakeInParam("groupid", groupID));

        int maxSort = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(result, -1));
        return maxSort;
    }

    /// <summary>
    /// Sets every listed problem to the audit status auditID and writes one audit log entry per
    /// problem.
    /// </summary>
    private void CheckProblems()
    {
        int userID = Convert.ToInt32(Session["LoginUserID"]);
        String problemIDs = Request.Form["problemIDs"];
        int auditID = Convert.ToInt32(Request.Form["auditID"]);
        // A positive auditID needs right item auditID + 100 (status 2 needs right 102) unless the
        // user has the Admin role; zero or negative skips the check. The exception goes to
        // Page_Load's catch, so no problem is changed.
        if (auditID > 0 && !Nature.BLL.Right.GetRightItem(userID, auditID + 100) && !Nature.BLL.USERROLEManager.GetRoles(userID).Contains((int)Nature.Model.ROLEINFO.ROLE.Admin))
        {
            throw new Exception("没有该审核权限");
        }
        Nature.Model.USERINFO user = Nature.BLL.USERManager.GetUserById(userID);
        string AuditName = string.Empty;
        // The status name for the log is the Name of the feature -1 partition whose Maximum equals
        // auditID. The last match wins, and with no match the name stays empty.
        List<Nature.Model.FEATUREPARTITION> fpList = Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(-1);
        foreach (var fp in fpList)
        {
            int maximum = Convert.ToInt32(fp.Maximum);
            if (auditID == maximum)
            {
                AuditName = fp.Name;
            }
        }
        // problemIDs must be a comma-separated list of integers, and an empty part throws
        // FormatException. Problems before the failing ID have already been updated and logged by
        // then.
        foreach (string id in problemIDs.Split(','))
        {
            int pID = Convert.ToInt32(id);
            bool isSave = Nature.BLL.Pro_FeaManager.SaveProblemFeature(pID, -1, -1, auditID);
            //保存审核日志
            Nature.BLL.ProblemAuditLogManager.AddProblemAuditLog(new Nature.Model.ProblemAuditLog
            {
                UserID = userID,
                UserName = user.Name,
                ChineseName = user.ChineseName,
                ProblemID = pID,
                AuditStatus = AuditName,
            });
        }
        Response.Write("{success: true }");
    }

    /// <summary>
    /// Moves each listed problem one audit step forward (Check) or clears its status (UnCheck),
    /// depending on the audit rights the user holds. Statuses are the positive Maximum values of
    /// feature -1's partitions, and holding status s means having right item s + 100.
    /// </summary>
    private void CheckOrUnCheckProblems(string statu)
    {
        int userID = Convert.ToInt32(Session["LoginUserID"]);
        String problemIDs = Request.Form["problemIDs"];
        List<int> roleIDList = Nature.BLL.USERROLEManager.GetRoles(userID);
        // Reads ProblemAudit_checkType with true as the fallback. In true mode only the step right
        // after the problem's current status can be taken; in false mode the last right the user
        // holds is used.
        bool singleRightCheck = Nature.BLL.ConfigManager.Convert2Boolean(Nature.BLL.ConfigManager.GetConfig("ProblemAudit_checkType"), true);  //true：只检查单个权限  false:要大于等于全部权限
        int curStatu = 0;
        int maxStatus = 0;
        string rightItems = string.Empty;
        List<Nature.Model.FEATUREPARTITION> fpList =
           Nature.BLL.FEATUREPARTITIONManager.GetFeaturePartitionsByFeatureID(-1);
        // Walks the partitions in list order. curStatu ends as the last status the user holds and
        // maxStatus as the last positive status overall. Example: statuses 1, 2, 3 with rights 101
        // and 102 give rightItems "101,102", curStatu 2 and maxStatus 3.
        foreach (var fp in fpList)
        {
            int val = Convert.ToInt32(fp.Maximum);
            if (val > 0)
            {
                int rightValue = val + 100;
                if (Nature.BLL.Right.GetRightItem(userID, rightValue))
                {
                    rightItems += rightValue + ",";//审核中该个人的权限值
                    curStatu = val;//审核权限中的最大值
                }
                maxStatus = val; //系统设置的最大审核状态值
            }
        }
        rightItems = rightItems.TrimEnd(',');
        string[] RightItems = rightItems.Split(',');
        foreach (string id in problemIDs.Split(','))
        {
            int pID = Convert.ToInt32(id);
            // The problem's current status is read with GetProblemFeatures(0, pID, -1); no row
            // means status 0.
            Nature.Model.PROBLEMSFEATURES pf = Nature.BLL.Pro_FeaManager.GetProblemFeatures(0, pID, -1);
            int problemStatu = 0;
            if (pf != null)
            {
                problemStatu = Convert.ToInt32(pf.Value);//当前的审核状态值
            }
            // A problem already at the final status has its status row deleted, returning it to 0,
            // when the user's last held status is also the final one. This happens for both Check
            // and UnCheck.
            if (curStatu == maxStatus && problemStatu == maxStatus)//admin审核通过后就要取消审核状态
            {
                Nature.BLL.Pro_FeaManager.DelProblemFeature(pID, -1, -1);
            }
            else
            {
                // In single mode only a right equal to current status + 1 + 100 applies. For
                // example, a problem at 1 with right 102 moves to 2 on Check, while UnCheck
                // deletes its status instead. With no matching right, nothing changes.
                if (singleRightCheck)
                {
                    //只能检查和自己的权限相同的状态
                    for (int i = 0; i < RightItems.Length; i++)
                    {
                        if ((problemStatu + 1) == (Convert.ToInt32(RightItems[i]) - 100))
                        {
                            if (statu == "Check")
                            {
                                Nature.BLL.Pro_FeaManager.SaveProblemFeature(pID, -1, -1, Convert.ToDouble(RightItems[i]) - 100);
                                break;
                            }
                            Nature.BLL.Pro_FeaManager.DelProblemFeature(pID, -1, -1);
                            break;
                        }
                    }
                }
                else
                {
                    //检查大于全部权限的状态
                    int curRights = 0;
                    // The other mode takes the last right in rightItems. A problem below that
                    // status is raised straight to it on Check (rights 101 and 102 move a problem
                    // at 0 to 2), or has its status deleted on UnCheck. A problem at or above that
                    // status is left as it is.
                    for (int i = 0; i < RightItems.Length; i++)
                    {
                        curRights = Convert.ToInt32(RightItems[i]);
                    }
                    if (problemStatu < curRights - 100)
                    {
                        if (statu == "Check")
                        {
                            Nature.BLL.Pro_FeaManager.SaveProblemFeature(pID, -1, -1, curRights - 100);
                        }
                        else
                        {
                            Nature.BLL.Pro_FeaManager.DelProblemFeature(pID, -1, -1);
                        }
                    }
                }
            }
        }
    }
}
