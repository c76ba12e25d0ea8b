/*
 * Serves an exam question-bank server from one page whose Page_Load picks a routine from the
 * "action" request value. One group of actions exports banks to other servers. It sends course,
 * problem-group and problem JSON as Base64 and writes media files into whole-course zip packages,
 * keeping progress in the page cache. It also sends per-problem difficulty and discrimination
 * values. A second group gathers exam data: results, students and papers are stored by upload or
 * pulled from remote instances, then mapped to local problems, ranked, counted into the
 * ProblemUsedTotal tables and served back by GetFeatures. The statistics steps depend on each
 * other and run in the order the "calc" action uses: map problem ids, rank students, count
 * answers, then merge.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Profile;
using System.Web.UI;

namespace ASP
{
    /// <summary>
    ///远程升级服务
    /// </summary>
    public class plugin_BankServer : Page, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Typed access to the request's profile; the cast throws if the configured profile object
        /// is not a DefaultProfile.
        /// </summary>
        protected DefaultProfile Profile
        {
            get
            {
                return ((DefaultProfile)(this.Context.Profile));
            }
        }

        /// <summary>
        /// Same pattern for the application instance, cast to the global_asax type.
        /// </summary>
        protected global_asax ApplicationInstance
        {
            get
            {
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }

        /// <summary>
        /// 回收考试数据的服务器
        /// </summary>
        private static readonly List<string> RecycleServers = new List<string>() { "http://site01.exam.example", "http://site02.exam.example", "http://site03.exam.example", "http://site04.exam.example", "http://site05.exam.example", "http://site06.exam.example", "http://public.partner.example:18066", "http://203.0.113.10:8082", "http://203.0.113.11:7777", "http://203.0.113.12:8082/n5", "http://203.0.113.13:8306", "http://203.0.113.14:8090", "http://203.0.113.15:8801", "http://203.0.113.16:16902", "http://203.0.113.17:8090/n5", "http://203.0.113.18:8081", "http://203.0.113.19:1065", "http://203.0.113.20:81", "http://203.0.113.21:8889/n5", "http://203.0.113.22:84/n5", "http://203.0.113.23:9090/n5", "http://203.0.113.24:55680/n5", "http://203.0.113.25:9030", "http://203.0.113.26:81", "http://203.0.113.27:8087", "http://203.0.113.28:800/n5", "http://203.0.113.29:3999/n5", "http://203.0.113.30:8899", "http://203.0.113.14:8090", "http://203.0.113.31:8448/N5", "http://203.0.113.32:8089/n5", "http://203.0.113.33:7798", "http://site07.exam.example", "http://site08.exam.example", "http://site09.exam.example" };

        /// <summary>
        /// Dispatches on Request["action"] through two if/else chains, one for bank export and one
        /// for deployment and exam statistics, so at most one branch of each chain runs. An unknown
        /// non-empty action writes nothing. Any exception escaping a branch is caught at the end:
        /// its message goes to the response and its stack trace to the log, so callers get plain
        /// text rather than JSON on failure.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            //返回值1：修改
            //2：新增
            //3：删除 
            //4:无
            try
            {
                string pluginName = Nature.BLL.ConfigManager.GetConfig("PluginName");
                string action = Request["action"];
                string customernumber = Request["customernumber"];
                string coursesn = Request["coursesn"];
                // "debug" is rewritten into a GetProblems call for one fixed course SN,
                // lower-cased to fit the case-insensitive lookup; with no "start" parameter,
                // Convert.ToInt32 of the null string gives 0 and the first page is returned.
                if (action == "debug")
                {
                    action = "GetProblems";
                    coursesn = "DEE58E2E-9626-4F25-A680-37E593C26263".ToLower();
                }
                // Calls the two DBUpdater routines in turn, problem groups first and problems
                // second, writing a line of HTML after each; if the first throws, the second is
                // skipped and only the exception message is written.
                if (action == "UpgradeProblems")
                {
                    Nature.DAL.DBUpdater.UpgradeProblemGroup_V20();
                    Response.Write("组题处理成功！<br>");
                    Nature.DAL.DBUpdater.Update_ProblemData_V20();
                    Response.Write("小题处理成功！<br>");
                }
                else if (action == "GetBanksList")
                {
                    // Answers with {success, data, totalCount}; which courses appear depends on
                    // the customer number and the PluginName setting, see GetBanksList.
                    GetBanksList();
                }
                else if ("GetFeatures".Equals(action))
                {
                    // Writes the GetFeatures object for the given course code; a code with no
                    // qualifying rows still yields success:true with an empty data array.
                    string coursecode = Request["coursecode"];
                    Nature.Common.Json.JsonObject features = GetFeatures(coursecode);
                    Response.Write(features.ToString());
                }
                else if (action == "GetCourseJson")
                {
                    string sn = Request["serversn"];
                    List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
                    // The course is found by SN with both sides lower-cased, so the match ignores
                    // case; a missing coursesn parameter leaves coursesn null, ToLower throws and
                    // the outer catch writes the message.
                    Nature.Model.COURSE course = courses.Find(c1 => c1.SN.ToLower() == coursesn.ToLower());
                    if (course == null)
                    {
                        // The not-found answer is plain JSON text, not Base64, so a client must
                        // check for it before decoding the normal reply.
                        Response.Write("{success:false,msg:\"服务器端没有找到相关题库！\"}");
                        return;
                    }
                    Nature.Core.BanksHandler handler = new Nature.Core.BanksHandler();
                    Nature.Common.Json.JsonObject jsonObj = handler.BuildCouseJson(course.CourseID);
                    string jsonStr = jsonObj.ToString();
                    // The course JSON is Base64-encoded twice, once with the framework encoder and
                    // once through Util.EncodeBase64; the first result and whether the two are
                    // equal are logged, and only the first is sent.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                    string b64 = Convert.ToBase64String(bytes);


                    string b64v2 = Nature.Common.Util.EncodeBase64("utf-8", jsonStr);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "course_b64v1", b64);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "equals", b64.Equals(b64v2).ToString());
                    Response.Write(b64);
                }
                else if (action == "GetProblemGroups")
                {
                    string sn = Request["serversn"];
                    List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
                    Nature.Model.COURSE course = courses.Find(c1 => c1.SN.ToLower() == coursesn.ToLower());
                    if (course == null)
                    {
                        Response.Write("{success:false,msg:\"服务器端没有找到相关题库！\"}");
                        return;
                    }
                    Nature.Core.BanksHandler handler = new Nature.Core.BanksHandler();


                    int totalCount = Nature.DAL.PROBLEMService.GetTotalCount("", course.CourseID.ToString());
                    int flag = 0;
                    string fieldFilters = string.Empty;

                    // When the IsBankServer setting is true, the handler receives a JSON filter
                    // carrying the requesting customer number; otherwise the filter string stays
                    // empty. A missing or unparsable setting counts as false.
                    bool isbankserver = Nature.BLL.ConfigManager.Convert2Boolean(Nature.BLL.ConfigManager.GetConfig("IsBankServer"), false);
                    if (isbankserver)
                    {
                        fieldFilters = "{customernumber:\"" + customernumber + "\"}";
                    }


                    List<Nature.Common.Json.JsonObject> problemGroups = handler.BuildProblemGroupsJson(course.CourseID, fieldFilters);

                    // The body is the JSON array text encoded as UTF-8 and then Base64, the same
                    // envelope the other export actions use, so clients decode Base64 before
                    // parsing.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Nature.Common.Json.JsonUtil.JsonObjectArrayToString(problemGroups.ToArray()));
                    string b64 = Convert.ToBase64String(bytes);
                    Response.Write(b64);
                }
                else if (action == "GetProblems")
                {
                    string sn = Request["serversn"];
                    string start = Request["start"];
                    List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
                    Nature.Model.COURSE course = courses.Find(c1 => c1.SN.ToLower() == coursesn.ToLower());
                    if (course == null)
                    {
                        Response.Write("{success:false,msg:\"服务器端没有找到相关题库！\"}");
                        return;
                    }
                    Nature.Core.BanksHandler handler = new Nature.Core.BanksHandler();

                    string fieldFilters = string.Empty;

                    bool isbankserver = Nature.BLL.ConfigManager.Convert2Boolean(Nature.BLL.ConfigManager.GetConfig("IsBankServer"), false);
                    if (isbankserver)
                    {
                        fieldFilters = "{customernumber:\"" + customernumber + "\"}";
                    }
                    // The parsed "start" value and a page size of 1000 go to the handler along
                    // with the same customer filter as GetProblemGroups; a non-numeric start makes
                    // Convert.ToInt32 throw before any data is built.
                    List<Nature.Common.Json.JsonObject> problems = handler.BuildProblemsJson(course.CourseID, Convert.ToInt32(start), 1000,fieldFilters);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.DEBUG, "BankServer.aspx调试", Nature.Common.Json.JsonUtil.JsonObjectArrayToString(problems.ToArray()));
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(Nature.Common.Json.JsonUtil.JsonObjectArrayToString(problems.ToArray()));
                    string b64 = Convert.ToBase64String(bytes);
                    Response.Write(b64);
                }
                else if (action == "GetProblemMedia")
                {
                    string sn = Request["serversn"];
                    List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
                    Nature.Model.COURSE course = courses.Find(c1 => c1.SN.ToLower() == coursesn.ToLower());
                    if (course == null)
                    {
                        Response.Write("{success:false,msg:\"服务器端没有找到相关题库！\"}");
                        return;
                    }
                    Nature.Core.BanksHandler handler = new Nature.Core.BanksHandler();

                    // Selects each distinct media row referenced through ProblemMediaUsed by a
                    // problem whose level-0 content belongs to the course; DownloadBanks runs the
                    // same query.
                    string sql = @"select distinct m.* from media m where  m.hash in 
                                        (select pm.mediahash from ProblemMediaUsed pm 
                                         inner join problem p  on p.problemid=pm.problemid 
                                         inner join problemscontents pc on p.problemid=pc.problemid  
                                         inner join content ct on ct.contentid=pc.contentid and ct.LEVEL=0 where  ct.courseid=@courseid
                                         )";
                    DataTable dt = new DataTable();
                    Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
                    dbhelper.Fill(dt, sql, dbhelper.MakeInParam("courseid", course.CourseID));
                    // ~/temp is created on demand so the file checks and the media helper below
                    // have a directory to work in.
                    string targetDir = Server.MapPath("~/temp");
                    if (!System.IO.Directory.Exists(targetDir))
                    {
                        System.IO.Directory.CreateDirectory(targetDir);
                    }
                    Nature.Common.Json.JsonArray jsonArray = new Nature.Common.Json.JsonArray();
                    foreach (DataRow row in dt.Rows)
                    {
                        string hash = row["hash"].ToString();
                        string fileType = row["type"].ToString();

                        Nature.Common.Json.JsonObject mediaObj = new Nature.Common.Json.JsonObject();
                        mediaObj.setAttribute("hash", hash);
                        mediaObj.setAttribute("ftype", fileType);
                        string file = System.IO.Path.Combine(targetDir, hash + "." + fileType);
                        // Only media whose "hash.type" file is not yet in ~/temp is handed to
                        // MEDIAManager.GetImagePath; the JSON entry is added either way, so the
                        // reply lists every media row of the course.
                        if (!System.IO.File.Exists(file))
                        {
                            byte[] data = row["data"] as byte[];
                            Nature.BLL.MEDIAManager.GetImagePath(Server.MapPath("~/temp"), hash, fileType);
                        }

                        jsonArray.Add(mediaObj);
                    }
                    // Response.Write(object) writes the array's ToString text, giving a JSON list
                    // of {hash, ftype} objects.
                    Response.Write(jsonArray);
                }
                else if ("GetMedia".Equals(action))
                {
                    GetMedia();
                }
                else if (action == "DownloadBanks")
                {
                    DownloadBanks();
                }
                else if ("GetProgress".Equals(action))
                {
                    GetProgress();
                }

                //以下实现NatureBanks部署的功能；
                if ("CreateLicenseInfo".Equals(action))
                {
                }
                else if ("CreateBanksList".Equals(action))
                {
                    // Builds banks.bin on disk and writes nothing to the response;
                    // GetNatureBanksList serves that file, so this action has to run before it
                    // returns current data.
                    CreateBanksList();
                }
                else if ("GetNatureBanksList".Equals(action))
                {
                    GetNatureBanksList();
                }
                else if ("QueryProblemSN".Equals(action) || "QueryCourseSN".Equals(action) || "ImportExamData".Equals(action))
                {

                }
                else if ("CreateLicense".Equals(action))
                {
                    CreateLicense();
                }
                else if ("SaveExamResults".Equals(action))
                {
                    // The three upload actions each expect Base64 UTF-8 JSON in "data" and answer
                    // with JsonUtil.JSONTRUE once every row is written.
                    SaveExamResults();
                }
                else if ("SaveExamStudents".Equals(action))
                {
                    SaveExamStudents();
                }
                else if ("SavePaperAnalyseRecord".Equals(action))
                {
                    SavePaperAnalyseRecord();
                }
                else if ("MergeResults".Equals(action, StringComparison.CurrentCultureIgnoreCase))
                {
                    MergeResults();
                }
                else if ("MapProblemID".Equals(action, StringComparison.CurrentCultureIgnoreCase))
                {
                    // MapProblemID matches unmapped results through course-code prefixes, while
                    // MapProblemID2 goes by problem hash alone; both touch only rows whose
                    // Cloud_ProblemID is still null.
                    MapProblemID();
                }
                else if ("MapProblemID2".Equals(action, StringComparison.CurrentCultureIgnoreCase))
                {
                    MapProblemIDByHash();
                }
                else if ("calc".Equals(action))
                { //计算数据结果
                    // Order matters here. Mapping fills Cloud_ProblemID and ranking fills
                    // RankRate. CalcFeatures needs both to count answers into
                    // ProblemUsedTotal_Calc, and MergeProblemUsedTotal reads that table to rebuild
                    // ProblemUsedTotal. An exception stops the chain at that step and writes
                    // message plus stack trace, while the earlier steps stay applied.
                    try
                    {
                        MapProblemID();
                        CalcRankRate();
                        CalcFeatures();
                        MergeProblemUsedTotal();
                    }
                    catch (Exception ex)
                    {
                        Response.Write(ex.Message + ex.StackTrace);
                    }
                }
                else if ("calcrate".Equals(action))
                {
                    // Ranks students only; nothing is recounted.
                    CalcRankRate();
                }
                else if ("copyrepeat".Equals(action))
                {
                    // Reruns just the hash-based copy from ProblemUsedTotal_Merge into
                    // ProblemUsedTotal; problem ids already present there are skipped.
                    CopyRepeatProblemFeature();
                }
                else if ("RecycleExamData".Equals(action))
                {
                    string serverURl = Request["url"];
                    // The "url" value must equal a RecycleServers entry exactly, including case
                    // and any path, before anything is fetched; otherwise only a message is
                    // written.
                    if (RecycleServers.Contains(serverURl))
                    {
                        RecycleExamDataFromInstance(serverURl);
                    }
                    else
                    {
                        Response.Write("该服务器不在回收列表中！");
                    }
                }
                else if ("recycle".Equals(action))
                {
                    // Walks every listed server in list order, and a repeated entry is visited
                    // once per occurrence. Each server has its own try/catch, so a failing server
                    // is reported and logged and the loop goes on to the next one.
                    List<string> courseList = RecycleServers;
                    foreach (string serverURl in courseList)
                    {                      
                        try
                        {
                            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "BankServer.aspx[回收数据]", "开始回收" + serverURl);
                            RecycleExamDataFromInstance(serverURl);
                            Response.Write("回收" + serverURl + "完毕！<br>");
                            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "BankServer.aspx[回收数据]", "结束回收！");
                        }
                        catch (Exception ex)
                        {
                            Response.Write("回收" + serverURl + "异常！！！<br>");
                            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "BankServer.aspx[回收数据]", "回收异常：" + serverURl + ex.Message);
                        }
                    }

                }
                else if ("PushFeatures".Equals(action))
                {
                    //将服务器上的指标数据推送到新的题库上去
                    string serverURl = Request["url"];
                    string customernum = Request["customernumber"];
                    // The customer number decides between pushing every bank the target server
                    // lists and pushing only banks matched against the sales service; see
                    // PushFeatures.
                    PushFeatures(serverURl, customernum);
                }
                else if ("mergePaper".Equals(action, StringComparison.CurrentCultureIgnoreCase))
                {
                    MergePaper();
                }
                else
                {
                    // With no action at all the page answers with the literal text
                    // "CreateBanksList"; other unmatched actions leave the response empty.
                    if (string.IsNullOrEmpty(action))
                    {
                        Response.Write("CreateBanksList");
                    }
                }

            }
            catch (Exception ex)
            {
                Response.Write(ex.Message);
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "BankServer", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// For the six listed customer numbers, asks the target server's Banks.aspx for its local
        /// bank list and sends features for each course code it reports; any other number goes to
        /// PushFeatures1. Each course is posted separately to the target's update.aspx as action
        /// SaveFeatures, with the GetFeatures object plus "coursecode" as Base64 UTF-8 JSON in
        /// "data". The target's reply is logged and echoed as an HTML line.
        /// </summary>
        private void PushFeatures(string server_url, string customernumber)
        {
            List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
            // Membership is an exact string match, so the request must carry the leading zeros.
            if (new List<string>() { "0000000001", "0000000002", "0000000003", "0000000004", "0000000005", "9999999999" }.Contains(customernumber))
            {
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "PushFeatures", "server_url:" + server_url + ",customernumber:" + customernumber);
                //推送所有指标数据
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("action", "GetLocalBanksListFromBanksServer");
                string result = Nature.Common.HttpUtil.Post(server_url + "/plugin/banks/Banks.aspx", postData, 120000);
                Nature.Common.Json.JsonObject resultObj = null;
                try
                {
                    // If the reply cannot be parsed, the push stops after logging the raw reply; a
                    // reply that parses to something other than a JSON object leaves resultObj
                    // null and the next line throws into Page_Load's catch.
                    resultObj = Nature.Common.Json.JsonTextParser.ParseText(result) as Nature.Common.Json.JsonObject;
                }
                catch (Exception ex)
                {
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "PushFeatures", "json_courseList:" + result + ex.Message + ex.StackTrace);
                    return;
                }

                Nature.Common.Json.JsonArray jsonArray = resultObj.getAttribute("data") as Nature.Common.Json.JsonArray;
                foreach (object item in jsonArray.Items)
                {
                    Nature.Common.Json.JsonObject courseObj = item as Nature.Common.Json.JsonObject;
                    postData.Clear();
                    string url = server_url + "/plugin/update.aspx";
                    postData.Add("action", "SaveFeatures");
                    // The target's coursecode is used as given, so only problems of a local course
                    // with exactly that code are sent; a code unknown here yields an empty data
                    // array that is still posted.
                    string ccode = courseObj.getAttribute("coursecode").ToString();
                    Nature.Common.Json.JsonObject sendData = GetFeatures(ccode);
                    sendData.setAttribute("coursecode", ccode);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "DEBUG", sendData.ToString());
                    postData.Add("data", Nature.Common.Util.EncodeBase64("utf-8", sendData.ToString()));
                    string ret_string = Nature.Common.HttpUtil.Post(url, postData, 1200000);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "PushFeatures", "向子服务器[" + server_url + "]推送题库[" + ccode + "]的指标数据!结果：" + ret_string);
                    Response.Write("向子服务器[" + server_url + "]推送题库[" + ccode + "]的指标数据!结果：" + ret_string);
                    Response.Write("<br>");
                }
            }
            else
            {
                PushFeatures1(server_url, customernumber);
            }
        }

        /// <summary>
        /// Asks the sales service which commodities the customer holds and selects local courses
        /// whose code shares its first four characters with a commodity name. Every matching local
        /// course is pushed, whatever its revision. Example: commodity "ABCD-x" matches local codes
        /// "ABCD01" and "ABCD02"; a code or name of four characters or fewer never matches.
        /// </summary>
        private void PushFeatures1(string server_url, string customernumber)
        {
            string url = server_url + "/plugin/update.aspx";
            List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();

            string posturl = "http://sale.vendor.example/data/service.aspx";
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "querybanks");
            postData.Add("customernumber", customernumber);
            // The post carries action "querybanks" and the customer number; the reply is expected
            // to be an object whose "data" array holds items with a COMMODITYNAME attribute.
            string srcDATA = Nature.Common.HttpUtil.Post(posturl, postData);
            Nature.Common.Json.JsonObject obj = Nature.Common.Json.JsonTextParser.ParseText(srcDATA) as Nature.Common.Json.JsonObject;
            Nature.Common.Json.JsonArray jsonarr = obj.getAttribute("data") as Nature.Common.Json.JsonArray;
            foreach (object object1 in jsonarr.Items)
            {
                Nature.Common.Json.JsonObject obj1 = object1 as Nature.Common.Json.JsonObject;
                string commodityName = obj1.getAttribute("COMMODITYNAME").ToString();

                List<Nature.Model.COURSE> courseList = courses.FindAll(c_temp =>
                {
                    string ccode = c_temp.CourseCode;
                    if (ccode.Length > 4 && commodityName.Length > 4)
                    {
                        return ccode.Substring(0, 4).Equals(commodityName.Substring(0, 4));
                    }
                    return false;
                });
                foreach (Nature.Model.COURSE course in courseList)
                {
                    postData.Clear();
                    postData.Add("action", "SaveFeatures");
                    string ccode = course.CourseCode;
                    Nature.Common.Json.JsonObject featureObj = GetFeatures(ccode);
                    featureObj.setAttribute("coursecode", ccode);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "DEBUG", featureObj.ToString());
                    postData.Add("data", Nature.Common.Util.EncodeBase64("utf-8", featureObj.ToString()));
                    string ret_string = Nature.Common.HttpUtil.Post(url, postData, 1200000);
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "PushFeatures", "向子服务器[" + server_url + "]推送题库[" + ccode + "]的指标数据!结果：" + ret_string);
                    Response.Write("向子服务器[" + server_url + "]推送题库[" + ccode + "]的指标数据!结果：" + ret_string);
                    Response.Write("<br>");
                }
            }
        }

        /// <summary>
        /// Pulls every paper that the remote update.aspx lists for recycling. For each paper it
        /// first copies results and students through RecycleExamDataByPaperID. It then counts what
        /// is stored locally under the paper SN, upserts the paper row with those counts, and posts
        /// FinishPaperUpload with the same counts. The copy must come first or the counts would
        /// miss this run's rows.
        /// </summary>
        private void RecycleExamDataFromInstance(string server_url)
        {

            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "GetPaperList");
            postData.Add("type", "RecycleExamData");//操作类型；
            string url = server_url + "/plugin/update.aspx";
            string result = Nature.Common.HttpUtil.Post(url, postData, 120000);
            Nature.Common.Json.JsonObject jsonObj = Nature.Common.Json.JsonTextParser.ParseText(result) as Nature.Common.Json.JsonObject;
            Nature.Common.Json.JsonArray jsonArray = jsonObj.getAttribute("data") as Nature.Common.Json.JsonArray;
            int idx = 0;
            foreach (object item in jsonArray.Items)
            {
                idx++;
                Nature.Common.Json.JsonObject jsonResultObj = item as Nature.Common.Json.JsonObject;
                int paperid = Convert.ToInt32(jsonResultObj.getAttribute("paperid"));
                string papersn = jsonResultObj.getAttribute("sn").ToString();
                string customernumber = jsonResultObj.getAttribute("customernumber").ToString();
                RecycleExamDataByPaperID(url, paperid);



                // Times are parsed with Convert.ToDateTime under the server's current culture, so
                // the remote format must be one this culture reads.
                DateTime testbegintime = Convert.ToDateTime(jsonResultObj.getAttribute("testbegintime"));
                DateTime testendtime = Convert.ToDateTime(jsonResultObj.getAttribute("testendtime"));

                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "RecycleExamDataFromInstance", "begintime:" + testbegintime.ToString() + "endtime:" + testendtime);


                int testmode = Convert.ToInt32(jsonResultObj.getAttribute("testmode"));
                double fullscore = Convert.ToDouble(jsonResultObj.getAttribute("fullscore"));
                Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
                // The counts cover every local row with this paper SN, including rows stored by
                // earlier recycles or uploads, not just those written in this run.
                string sql = "select count(*) from examdata_results where papersn=@papersn";
                string sql2 = "select count(*) from examdata_students where papersn=@papersn";
                int studentCount = 0;
                int studentProblemCount = 0;
                object scalar = dbhelper.ExecuteScalar(sql, dbhelper.MakeInParam("papersn", papersn));
                studentProblemCount = Convert.ToInt32(scalar);
                scalar = dbhelper.ExecuteScalar(sql2, dbhelper.MakeInParam("papersn", papersn));
                studentCount = Convert.ToInt32(scalar);
                // Paper upsert keyed on PaperSN: a new paper gets every field and both counts; an
                // existing one only has UploadTime and the test times refreshed, so its stored
                // counts stay as first written even though the finish notice below reports the new
                // ones.
                string sqlSavePaper = " if not exists(select * from EXAMDATA_PAPERS where [PaperSN]=@PaperSN ) \n";
                sqlSavePaper += "INSERT INTO [dbo].[EXAMDATA_PAPERS]([PaperSN],[OriginPaperID],[FromCustomer],[TestBeginTime],[TestEndTime],[TestMode],[FullScore],[UploadTime],[StudentCount],[StudentProblemCount]) VALUES(@PaperSN, @PaperID,@FromCustomer, @TestBeginTime, @TestEndTime, @TestMode, @FullScore,getdate(), @StudentCount, @StudentProblemCount)\n";
                sqlSavePaper += "else \n";
                sqlSavePaper += "     update EXAMDATA_PAPERS set UploadTime=getdate(),TestBeginTime=@TestBeginTime,TestEndTime=@TestEndTime where PaperSN=@PaperSN";
                dbhelper.ExecuteNonQuery(sqlSavePaper, dbhelper.MakeInParam("PaperSN", papersn), dbhelper.MakeInParam("PaperID", paperid),
                    dbhelper.MakeInParam("FromCustomer", customernumber), dbhelper.MakeInParam("TestBeginTime", testbegintime),
                    dbhelper.MakeInParam("TestEndTime", testendtime), dbhelper.MakeInParam("TestMode", testmode),
                    dbhelper.MakeInParam("FullScore", fullscore),
                    dbhelper.MakeInParam("StudentCount", studentCount), dbhelper.MakeInParam("StudentProblemCount", studentProblemCount));

                //告诉服务器端操作完成；
                Dictionary<string, string> postData2 = new Dictionary<string, string>();
                postData2.Add("action", "FinishPaperUpload");
                postData2.Add("paperid", paperid.ToString());
                postData2.Add("papersn", papersn);
                postData2.Add("studentcount", studentCount.ToString());
                postData2.Add("problemcount", studentProblemCount.ToString());
                // The completion notice goes to the same update.aspx URL but uses the HTTP
                // helper's default timeout instead of the explicit one passed elsewhere.
                string finishResult = Nature.Common.HttpUtil.Post(url, postData2);

                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "RecycleExamData.SaveResults", "成功回收PaperSN:" + papersn + ",StudentCount:" + studentCount + ",ProblemCount:" + studentProblemCount);
                Response.Write("成功回收PaperSN:" + papersn + ",StudentCount:" + studentCount + ",ProblemCount:" + studentProblemCount + "<br>");

            }

        }
        /// <summary>
        /// Fetches the paper's student list, then for each student fetches that student's answers
        /// and upserts them into EXAMDATA_RESULTS under the paper SN and customer number the remote
        /// side returned. Every student costs one extra HTTP round trip. Any database error
        /// propagates and ends the recycle of this server.
        /// </summary>
        private void RecycleExamDataByPaperID(string url, int paperid)
        {
            int problemCount = 0, studentCount = 0;

            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "GetPaperStudentList");
            postData.Add("paperid", paperid.ToString());

            string result = Nature.Common.HttpUtil.Post(url, postData, 120000);

            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "BankServer.GetPaperStudentList", "result:" + result);

            Nature.Common.Json.JsonObject jsonObj = Nature.Common.Json.JsonTextParser.ParseText(result) as Nature.Common.Json.JsonObject;
            Nature.Common.Json.JsonArray jsonArray = jsonObj.getAttribute("data") as Nature.Common.Json.JsonArray;
            string papersn = jsonObj.getAttribute("sn").ToString();
            string customernumber = jsonObj.getAttribute("FromCustomerNumber").ToString();

            Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
            foreach (object studentItem in jsonArray.Items)//循环学生状态
            {
                Nature.Common.Json.JsonObject studentObj = studentItem as Nature.Common.Json.JsonObject;
                string userName = studentObj.getAttribute("UserName").ToString();
                Dictionary<string, string> resultsPostData = new Dictionary<string, string>();
                resultsPostData.Add("action", "GetTestResults");
                resultsPostData.Add("paperid", paperid.ToString());
                resultsPostData.Add("studentname", userName);
                string resultsText = Nature.Common.HttpUtil.Post(url, resultsPostData, 120000);
                Nature.Common.Json.JsonObject resultsObj = Nature.Common.Json.JsonTextParser.ParseText(resultsText) as Nature.Common.Json.JsonObject;
                Nature.Common.Json.JsonArray studentResults = resultsObj.getAttribute("data") as Nature.Common.Json.JsonArray;
                // A student with no answers is skipped entirely, so no EXAMDATA_STUDENTS row is
                // written for them and they do not count toward the paper totals.
                if (studentResults.Count == 0)
                {
                    continue;
                }
                foreach (object resultItem in studentResults.Items)//循环每一个学生的答卷项
                {
                    Nature.Common.Json.JsonObject problemObj = resultItem as Nature.Common.Json.JsonObject;

                    // Result rows are keyed by paper SN, user name and problem hash. Re-recycling
                    // the same answer only overwrites GetScore and FullScore, leaving ProblemSN,
                    // type, course fields and any Cloud_ProblemID already mapped untouched.
                    string sql = " if not exists(select * from EXAMDATA_RESULTS where [PaperSN]=@PaperSN and [UserName]=@UserName and ProblemHash=@ProblemHash) \n";
                    sql += "INSERT INTO [dbo].[EXAMDATA_RESULTS]([PaperSN],[UserName],[Cloud_ProblemID],[ProblemSN],[ProblemHash],[BasicType],[CourseSN],[CourseCode],[FullScore],[GetScore])\nVALUES(@PaperSN,@UserName,null,@ProblemSN,@ProblemHash,@BasicType,@CourseSN,@CourseCode,@FullScore,@GetScore)\n";
                    sql += "else \n";
                    sql += "     update EXAMDATA_RESULTS set GetScore=@GetScore,FullScore=@FullScore where PaperSN=@PaperSN and UserName=@UserName and ProblemHash=@ProblemHash";
                    try
                    {
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "RecycleExamDataByPaperID调试", "当前数据：" + problemObj.ToString());
                        dbhelper.ExecuteNonQuery(sql, dbhelper.MakeInParam("PaperSN", papersn), dbhelper.MakeInParam("UserName", userName),
                   dbhelper.MakeInParam("ProblemSN", problemObj.getAttribute("ProblemSN").ToString()),
                   dbhelper.MakeInParam("ProblemHash", problemObj.getAttribute("ProblemHash").ToString()),
                    dbhelper.MakeInParam("BasicType", problemObj.getAttribute("BasicType").ToString()),
                    dbhelper.MakeInParam("CourseSN", problemObj.getAttribute("CourseSN").ToString()),
                    dbhelper.MakeInParam("CourseCode", problemObj.getAttribute("CourseCode").ToString()),
                   dbhelper.MakeInParam("FullScore", problemObj.getAttribute("FullScore").ToString()),
                       dbhelper.MakeInParam("GetScore", problemObj.getAttribute("GetScore").ToString()));
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                }
                problemCount += studentResults.Count;
                studentCount++;
                // Student upsert keyed by paper SN and user name: a new row takes every remote
                // field including RankRate, while an existing row only gets MaxScore, so a
                // RankRate set later by CalcRankRate is kept.
                string sql2 = " if not exists(select * from EXAMDATA_STUDENTS where [PaperSN]=@PaperSN and [UserName]=@UserName) \n";
                sql2 += "INSERT INTO [dbo].[EXAMDATA_STUDENTS]([PaperSN],[UserName],[FinishedProblems],[TotalProblems],[TimeSpell],[CommitTime],[MaxScore],[RankRate]) VALUES(@PaperSN,@UserName,@FinishedProblems,@TotalProblems,@TimeSpell,@CommitTime,@MaxScore,@RankRate)  \n";
                sql2 += "else \n";
                sql2 += "     update EXAMDATA_STUDENTS set MaxScore=@MaxScore where PaperSN=@PaperSN and UserName=@UserName ";
                dbhelper.ExecuteNonQuery(sql2, dbhelper.MakeInParam("PaperSN", papersn), dbhelper.MakeInParam("UserName", userName),
                    dbhelper.MakeInParam("FinishedProblems", studentObj.getAttribute("FinishedProblems").ToString()),
                    dbhelper.MakeInParam("TotalProblems", studentObj.getAttribute("TotalProblems").ToString()),
                    dbhelper.MakeInParam("TimeSpell", studentObj.getAttribute("TimeSpell").ToString()),
                    dbhelper.MakeInParam("CommitTime", studentObj.getAttribute("CommitTime").ToString()),
                    dbhelper.MakeInParam("MaxScore", studentObj.getAttribute("MaxScore").ToString()),
                    dbhelper.MakeInParam("RankRate", studentObj.getAttribute("RankRate").ToString()));
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "RecycleExamData.SaveResults", "成功回收" + studentResults.Count + "条答案!PaperSN:" + papersn + ",UserName:" + userName);
            }
        }
        /// <summary>
        /// Returns the stored media bytes for "hash" as Base64 text; the "type" parameter plays no
        /// part in the lookup.
        /// </summary>
        private void GetMedia()
        {
            string hash = Request["hash"];
            string type = Request["type"];
            byte[] bytes = Nature.BLL.MEDIAManager.ReadMedia(hash);
            Response.Write(Convert.ToBase64String(bytes));
        }

        /// <summary>
        /// 合并从各个终端都习题统计信息
        /// </summary>
        private bool MergeProblemUsedTotal()
        {
            // Rebuilds ProblemUsedTotal from scratch. Both ProblemUsedTotal and
            // ProblemUsedTotal_Merge are emptied and Merge is seeded from
            // ProblemUsedTotal_History. Calc counts are then added onto matching Merge rows, Calc
            // rows for other problems are appended, and CopyRepeatProblemFeature writes the final
            // table. The delete has to come first because the copy skips every problem id already
            // in ProblemUsedTotal. The method returns true whenever it finishes; failures surface
            // as exceptions.
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            string sql = "delete from problemusedTotal\ndelete from problemusedTotal_Merge";
            helper.ExecuteNonQuery(sql);

            string sql1 = @"insert into problemusedTotal_Merge(problemid, totalusercount, rightcount, highusercount, highrightcount, lowusercount, lowrightcount,ProblemHash)
                    select problemid, totalusercount, rightcount, highusercount, highrightcount, lowusercount, lowrightcount,ProblemHash from ProblemUsedTotal_History
                    where problemid not in (select problemid from ProblemUsedTotal_History)";
            helper.ExecuteNonQuery(sql1);

            // isnull treats a missing count on either side as 0 so the sum is never null; for
            // example Merge 8 plus Calc 5 gives 13, and Merge null plus Calc 5 gives 5.
            string sql3 = @"update problemusedTotal_Merge set
                    TotalUserCount = isnull(u1.TotalUserCount, 0) + isnull(u2.TotalUserCount, 0),
                    rightcount = isnull(u1.rightcount, 0) + isnull(u2.rightcount, 0),
                    highusercount = isnull(u1.highusercount, 0) + isnull(u2.highusercount, 0),
                    highrightcount = isnull(u1.highrightcount, 0) + isnull(u2.highrightcount, 0),
                    lowusercount = isnull(u1.lowusercount, 0) + isnull(u2.lowusercount, 0),
                    lowrightcount = isnull(u1.lowrightcount, 0) + isnull(u2.lowrightcount, 0)
                    from problemusedTotal_Merge u1 inner join problemusedTotal_Calc u2 on u1.ProblemID=u2.ProblemID";
            helper.ExecuteNonQuery(sql3);

            // Calc rows whose problem id has no Merge row are copied unchanged, so after this step
            // every problem id in ProblemUsedTotal_Calc has a Merge row.
            string sql2 = @"insert into problemusedTotal_Merge(problemid, totalusercount, rightcount, highusercount, highrightcount, lowusercount, lowrightcount,ProblemHash)
                    select problemid, totalusercount, rightcount, highusercount, highrightcount, lowusercount, lowrightcount,ProblemHash from ProblemUsedTotal_Calc
                    where problemid not in (select problemid from ProblemUsedTotal_Merge)";
            helper.ExecuteNonQuery(sql2);

            CopyRepeatProblemFeature();
            return true;
        }
        //重要：复制重复题目的指标数值。比如ProblemUsedTotal_Merge中有2道相同题目，就取这两道题目相加的值存储到ProblemUsedTotal中去。
        //   2019年11月6日
        private void CopyRepeatProblemFeature()
        {

            // Hashes are chosen only from Merge rows whose problem id is not yet in
            // ProblemUsedTotal, but the sums below take every Merge row with that hash. Example: a
            // hash present twice with TotalUserCount 8 and 4 sums to 12.
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();

            string sql4 = @"select ProblemHash,count(*) as Cnt from ProblemUsedTotal_Merge where problemid not in (select problemid from ProblemUsedTotal)  group by ProblemHash ";
            DataTable dtHash = new DataTable();
            helper.Fill(dtHash, sql4);
            foreach (DataRow row in dtHash.Rows)
            {
                string hash = row["problemhash"].ToString();
                int cnt = Convert.ToInt32(row["Cnt"]);
                int totalUserCount = 0;
                int rightCount = 0;
                int highUserCount = 0;
                int highrightCount = 0;
                int lowUserCount = 0;
                int lowrightCount = 0;
                string sql5 = "select problemid, totalusercount, rightcount, highusercount, highrightcount, lowusercount, lowrightcount,ProblemHash from ProblemUsedTotal_Merge where ProblemHash=@problemhash";
                DataTable dtRepeat = new DataTable();
                helper.Fill(dtRepeat, sql5, helper.MakeInParam("problemhash", hash));
                // A hash seen more than once is only logged; the summing below works the same for
                // one row or many.
                if (cnt > 1)
                {
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "调试:", "hash:" + hash + ",数量:" + cnt);
                }
                foreach (DataRow rowHash in dtRepeat.Rows)
                {
                    // DB2Value turns a null column into 0 before conversion, so a partly filled
                    // Merge row still adds its non-null counts.
                    totalUserCount += Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(rowHash["TotalUserCount"], 0));
                    rightCount += Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(rowHash["RightCount"], 0));
                    highUserCount += Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(rowHash["HighUserCount"], 0));
                    highrightCount += Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(rowHash["HighRightCount"], 0));
                    lowUserCount += Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(rowHash["LowUserCount"], 0));
                    lowrightCount += Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(rowHash["LowRightCount"], 0));
                }
                // Inserts one ProblemUsedTotal row for each problem in the problem table carrying
                // this hash, including problems that had no Merge row of their own; each gets the
                // same summed counts. The sums are written into the SQL text as integer literals,
                // and only the hash is a parameter.
                string sql3 = "insert into problemusedTotal(problemid, totalusercount, rightcount, highusercount, highrightcount, lowusercount, lowrightcount,ProblemHash) \n " +
                       "select problemid," + totalUserCount + "," + rightCount + "," + highUserCount + "," + highrightCount + "," + lowUserCount + "," + lowrightCount + ",@problemhash from problem where problemhash=@problemhash";
                helper.ExecuteNonQuery(sql3, helper.MakeInParam("problemhash", hash));
            }

        }

        /// <summary>
        /// Builds per-problem values for one course code from ProblemUsedTotal, keeping only
        /// problems used by more than five users. feature3 is the share of full-mark answers.
        /// feature4 is the full-mark rate of the high-ranked group minus that of the low-ranked
        /// group, floored at 0.1. The result is {success:true, data:[{problemhash, TotalUserCount,
        /// feature3, feature4}, ...]}, used by the GetFeatures action and by both push routines.
        /// </summary>
        private Nature.Common.Json.JsonObject GetFeatures(string coursecode)
        {
            string sql = @"SELECT p.[ProblemID],p.ProblemHash,[TotalUserCount],[RightCount],[HighRightCount],[LowUserCount],[LowRightCount],[HighUserCount]
                        FROM [dbo].[ProblemUsedTotal] pu inner join problem p on p.problemid=pu.problemid inner join course c on c.courseid=p.courseid 
                        where c.coursecode=@coursecode and totalUserCount>5";
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("coursecode", coursecode));
            List<Nature.Common.Json.JsonObject> features = new List<Nature.Common.Json.JsonObject>();
            int totalcount = 0;
            foreach (DataRow row in dt.Rows)
            {
                Nature.Common.Json.JsonObject problem_param = new Nature.Common.Json.JsonObject();
                problem_param.setAttribute("problemhash", row["problemhash"].ToString());
                int totalUserCount = Convert.ToInt32(row["TotalUserCount"]);
                problem_param.setAttribute("TotalUserCount", totalUserCount);

                int rightCount = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row["RightCount"], 0));
                int highuserCount = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row["HighUserCount"], 0));
                int lowuserCount = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row["LowUserCount"], 0));
                int highrightCount = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row["HighRightCount"], 0));
                int lowrightCount = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row["LowRightCount"], 0));
                // The totalUserCount>5 filter keeps this divisor above zero. Example:
                // TotalUserCount 10 and RightCount 6 give 0.6.
                double feature3 = Convert.ToDouble(rightCount) / Convert.ToDouble(totalUserCount);
                double feature4 = 0.1;
                if (highuserCount > 0 && lowuserCount > 0)
                {
                    // Example: 3 of 4 high-group users right (0.75) and 1 of 4 low-group users
                    // right (0.25) give 0.5; if either group is empty, the default 0.1 stays.
                    feature4 = Convert.ToDouble(highrightCount) / Convert.ToDouble(highuserCount) - Convert.ToDouble(lowrightCount) / Convert.ToDouble(lowuserCount);
                }
                // A zero or negative difference, such as 0.25 − 0.5 = −0.25, becomes 0.1, so
                // feature4 is always positive.
                if (feature4 <= 0.0)
                {
                    feature4 = 0.1;
                }
                problem_param.setAttribute("feature3", feature3);
                problem_param.setAttribute("feature4", feature4);
                features.Add(problem_param);
            }

            Nature.Common.Json.JsonObject retObj = new Nature.Common.Json.JsonObject();
            retObj.setAttribute("success", true);
            retObj.setAttribute("data", features.ToArray());
            return retObj;
        }

        [Obsolete]
        private void MergeResults()
        {
            string sql = @"delete examdata_results
                    from examdata_results er inner join examdata_results1 er1 on er.papersn = er1.papersn and er.username = er1.username and er.problemhash = er1.problemhash
                    insert into[EXAMDATA_RESULTS1]([PaperSN],[UserName],[Cloud_ProblemID],[ProblemSN],[ProblemHash],[BasicType],[CourseSN],[CourseCode],[FullScore],[GetScore])
                    SELECT[PaperSN],[UserName],[Cloud_ProblemID],[ProblemSN],[ProblemHash],[BasicType],[CourseSN],[CourseCode],[FullScore],[GetScore]
                        FROM[NatureBanks].[dbo].[EXAMDATA_RESULTS]";
        }

        /// <summary>
        /// 匹配服务器上解析表和公共题库里的属性：CloudProblemID
        /// </summary>
        private void MapProblemID()
        {
            // Course codes are handled in order of how many unmapped results they hold, most
            // first.
            string sql = @"select coursecode, count(*) as CNT from EXAMDATA_RESULTS where Cloud_ProblemID is null  group by coursecode order by count(*) desc";
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow row in dt.Rows)
            {
                string coursecode = Nature.DAL.Util.DBUtil.DB2Value(row["coursecode"], "").ToString();
                // Codes of four characters or fewer, and null codes read as "", are skipped and
                // their results stay unmapped here.
                if (coursecode.Length > 4)
                {
                    string coursecode4 = coursecode.Substring(0, 4);
                    // Candidate courses share the first four characters and are tried from the
                    // highest revision down; the LIKE pattern is the prefix plus "%".
                    string sql2 = @"select * from course where coursecode like @coursecode4 order by revision desc";
                    DataTable dt2 = new DataTable();
                    helper.Fill(dt2, sql2, helper.MakeInParam("coursecode4", coursecode4 + "%"));
                    foreach (DataRow row2 in dt2.Rows)
                    {
                        string newcoursecode = Nature.DAL.Util.DBUtil.DB2Value(row2["coursecode"], "").ToString();
                        int courseid = Convert.ToInt32(row2["courseid"]);
                        // Only rows still null are updated, so a result matched by a higher
                        // revision is not moved by a lower one. Matched rows also take the new
                        // course code, which drops them from the @oldcoursecode filter for later
                        // candidates.
                        string sql3 = @"update EXAMDATA_RESULTS set Cloud_ProblemID=p.problemid,CourseCode=@newcoursecode
                     from EXAMDATA_RESULTS er1 inner join problem p on er1.ProblemHash = p.ProblemHash where coursecode = @oldcoursecode and p.CourseID = @newcourseid
                     and Cloud_ProblemID is null";
                        int affectCount = helper.ExecuteNonQuery(sql3,
                            helper.MakeInParam("newcoursecode", newcoursecode),
                            helper.MakeInParam("oldcoursecode", coursecode),
                            helper.MakeInParam("newcourseid", courseid));
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "BankServer.aspx>MapProblemID", "匹配题目编号：从" + coursecode + "匹配到" + newcoursecode + ",result:" + affectCount);
                        Response.Write("匹配题目编号：从" + coursecode + "匹配到" + newcoursecode + ",result:" + affectCount + "。<br>");
                        // The loop stops at the course whose code equals the results' own code.
                        // Example: results under "ABCD02" with courses ABCD04, ABCD03, ABCD02 try
                        // 04, then 03, then 02 and stop; any course listed after the exact match
                        // is never tried.
                        if (coursecode.Equals(newcoursecode)) { break; } //匹配到当前课程
                    }

                }

            }
        }

        /// <summary>
        /// 匹配服务器上解析表和公共题库里的属性：CloudProblemID,只匹配前10000个hash
        /// </summary>
        private void MapProblemIDByHash()
        {
            // Works on at most 10000 distinct unmapped hashes per call; calling again continues
            // with the rest, because mapped rows leave the "is null" filter.
            string sql = @"select top 10000 problemhash,count(*) from  EXAMDATA_RESULTS where Cloud_ProblemID is null group by problemhash";


            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow row in dt.Rows)
            {
                string hash = Nature.DAL.Util.DBUtil.DB2Value(row["ProblemHash"], "").ToString();
                // Problems sharing the hash are ordered by their ProblemUsedTotal.TotalUserCount,
                // highest first, and only the first row is used; its course supplies the code and
                // SN when GetCourseById finds it.
                string sql1 = "select p.problemid,courseid,pt.TotalUserCount from problem p left join ProblemUsedTotal pt on pt.problemid=p.problemid "
                    + " where p.problemhash=@problemhash order by pt.TotalUserCount desc";
                DataTable dtResult = new DataTable();
                helper.Fill(dtResult, sql1, helper.MakeInParam("problemhash", hash));
                // These values are what gets written when no problem or no course is found: -1000
                // for the id and "unknown" for the course fields.
                int problemid = -1000;
                int courseid = -1000;
                string coursecode = "unknown";
                string coursesn = "unknown";
                if (dtResult.Rows.Count > 0)
                {
                    foreach (DataRow row2 in dtResult.Rows)//循环题目的
                    {
                        problemid = Convert.ToInt32(row2["problemid"]);
                        int cnt = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row2["TotalUserCount"], 0));
                        courseid = Convert.ToInt32(Nature.DAL.Util.DBUtil.DB2Value(row2["courseid"], 0));
                        break;
                    }
                    Nature.Model.COURSE courseObj = Nature.BLL.COURSEManager.GetCourseById(courseid);
                    if (courseObj != null)
                    {
                        coursecode = courseObj.CourseCode;
                        coursesn = courseObj.SN;
                    }

                    string sql2 = "update examdata_results set cloud_problemid=@cloud_problemid,coursecode=@coursecode,coursesn=@coursesn where problemhash=@problemhash and cloud_problemid is null";
                    int affectCount = helper.ExecuteNonQuery(sql2,
                     helper.MakeInParam("cloud_problemid", problemid),
                     helper.MakeInParam("problemhash", hash),
                     helper.MakeInParam("coursecode", coursecode),
                     helper.MakeInParam("coursesn", coursesn));
                    Response.Write("将hash为" + hash + "的试题匹配到ProblemID:" + problemid + ",CourseCode:" + coursecode + ",共" + affectCount + "小题。<br>");
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "BankServer.aspx", "将hash为" + hash + "的试题匹配到ProblemID:" + problemid + ",CourseCode:" + coursecode + ",共" + affectCount + "小题。");
                }
                else
                {
                    // A hash with no local problem gets Cloud_ProblemID -1000, which is not null,
                    // so neither mapping routine picks it up again; CalcFeatures then counts such
                    // results under id -1000.
                    string sql2 = "update examdata_results set cloud_problemid=@cloud_problemid where problemhash=@problemhash and cloud_problemid is null";
                    int affectCount = helper.ExecuteNonQuery(sql2,
                     helper.MakeInParam("cloud_problemid", problemid),
                     helper.MakeInParam("problemhash", hash));
                }
            }
        }

        /// <summary>
        /// Merges small papers of the three listed customers per course code. Papers with an
        /// OriginPaperID and at most five students are grouped by the course code of their results.
        /// When a course collects more than one entry, its results and students move to a new paper
        /// SN with user names prefixed by "[OriginPaperID]". The original paper rows are copied to
        /// EXAMDATA_PAPERS_Merged and deleted, and a new paper row without OriginPaperID is
        /// created. Finally StudentCount is recomputed for every paper whose SN starts with
        /// "merge".
        /// </summary>
        private void MergePaper()
        {
            Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
            //试卷表没有课程代码，取其答卷项的课程代码；合并成的试卷没有OriginPaperID，不再参与合并
            string sqlGetAllPapers = @" select r.coursecode,p.OriginPaperID from EXAMDATA_PAPERS p inner join EXAMDATA_RESULTS r on r.papersn=p.papersn
                    where FromCustomer in ('0000000001','0000000002','9999999999') and p.OriginPaperID is not null
                    and p.papersn in (select papersn from EXAMDATA_STUDENTS s group by papersn having count(*)<=5)
                    group by r.coursecode,p.OriginPaperID
                    order by r.coursecode
                    ";
            DataTable dtPaper = new DataTable();
            // Rows arrive sorted by course code, which lets the loop below detect the end of a
            // course by comparing each row with the previous one.
            dbhelper.Fill(dtPaper, sqlGetAllPapers);
            dtPaper.Rows.Add(DBNull.Value, 0);//末尾加一行空课程，使最后一门课程的试卷也在循环中合并
            string cur_courseCode = string.Empty;
            string cur_serverUserNumber = string.Empty;
            List<int> paperidList = new List<int>();

            int currowIdx = 0;
            int debugIdx = 0;
            int studentCnt = 0;
            int problemCnt = 0;
            foreach (DataRow row in dtPaper.Rows)
            {
                string cur_course = Nature.DAL.Util.DBUtil.DB2Value(row["coursecode"], "").ToString();
                // The server number is fixed, so groups split by course code alone and each new SN
                // and paper row carries this customer number.
                string cur_server = "0000000001";
                if (string.IsNullOrEmpty(cur_courseCode))
                {
                    cur_courseCode = cur_course;
                    cur_serverUserNumber = cur_server;
                }
                // The empty branch means the row belongs to the same course as the previous row
                // and its paper id is just added below; a change of course flushes the group
                // gathered for the previous course.
                if (cur_server.Equals(cur_serverUserNumber) && cur_course.Equals(cur_courseCode))
                {
                }
                else
                {
                    //批量重新生成数据
                    string sql_temp = @"select distinct p.OriginPaperID from examdata_papers p inner join examdata_results r on r.papersn=p.papersn where r.coursecode=@coursecode and fromcustomer in ('0000000001','0000000002','9999999999') and p.OriginPaperID is not null";
                    DataTable dtorigin = new DataTable();
                    // On a flush, every OriginPaperID of the previous course from these customers
                    // is appended, this time without the five-student limit, so an id can appear
                    // twice in the list; the IN lists below accept repeats.
                    dbhelper.Fill(dtorigin, sql_temp, dbhelper.MakeInParam("coursecode", cur_courseCode));
                    foreach (DataRow row2 in dtorigin.Rows)
                    {
                        paperidList.Add(Convert.ToInt32(row2["OriginPaperID"]));
                    }

                    // Merging happens only when the list holds more than one entry; otherwise the
                    // group is logged and cleared.
                    if (paperidList.Count > 1)
                    {

                        string regex1 = cur_courseCode.Replace(",", "_");
                        // Example: course code "AB,CD12" becomes "AB_CD12" and the new SN
                        // "merge-0000000001-AB_C"; a code of four characters or fewer is used
                        // whole.
                        string newpapersn = "merge-" + cur_server + "-" + (regex1.Length <= 4 ? regex1 : regex1.Substring(0, 4));
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "MergePaper", "NewPaperSN:" + newpapersn+",OriginPaperID:"+Nature.Common.Util.Join(",",paperidList));
                        string sql_begin = string.Empty;
                        // Prefixing user names keeps students of different original papers apart
                        // once they share one paper SN, since rows are keyed by paper SN and user
                        // name; user "s01" from original paper 17 becomes "[17]s01". Ids are
                        // joined into the SQL text, while the new SN is a parameter.
                        sql_begin = "update EXAMDATA_Results set papersn=@papersn,UserName='['+Convert( nvarchar(50),ep.OriginPaperID)+']'+UserName \n from EXAMDATA_Results er inner join EXAMDATA_PAPERS ep on er.PaperSN = ep.PaperSN \n where er.papersn in (select papersn from examdata_papers where FromCustomer in ('0000000001','0000000002','9999999999') and OriginPaperID in ("+Nature.Common.Util.Join(",",paperidList)+") )";
                        dbhelper.ExecuteNonQuery(sql_begin,dbhelper.MakeInParam("papersn",newpapersn));

                        sql_begin = "update EXAMDATA_STUDENTS  set papersn=@papersn,UserName='['+Convert( nvarchar(50),ep.OriginPaperID)+']'+UserName\nfrom EXAMDATA_STUDENTS es inner join EXAMDATA_PAPERS ep on es.PaperSN = ep.PaperSN\nwhere es.papersn in (select papersn from examdata_papers where FromCustomer in ('0000000001','0000000002','9999999999') and OriginPaperID in ("+Nature.Common.Util.Join(",",paperidList)+"))";
                        dbhelper.ExecuteNonQuery(sql_begin,dbhelper.MakeInParam("papersn",newpapersn));
                        //处理试卷表,生成一张新的试卷
                        sql_begin = "if not exists(select * from EXAMDATA_PAPERS where papersn =@papersn)\nINSERT INTO [dbo].[EXAMDATA_PAPERS]([PaperSN],[FromCustomer],[TestBeginTime],[TestEndTime],[TestMode],[FullScore],[UploadTime],[StudentCount],[StudentProblemCount],[OriginPaperID]) values(@papersn,@fromcustomer,getdate(),getdate(),1,100,getdate(),0,0,null)";
                        // The insert is guarded by "if not exists", so a later flush that yields
                        // the same SN, through the same first four code characters, reuses the
                        // row. Its null OriginPaperID keeps it out of later merge runs.
                        dbhelper.ExecuteNonQuery(sql_begin, dbhelper.MakeInParam("papersn", newpapersn), dbhelper.MakeInParam("fromcustomer", cur_server));
                        // Copies the originals into EXAMDATA_PAPERS_Merged with the new SN in
                        // MergePaperSN, then deletes them from EXAMDATA_PAPERS in the same batch.
                        string sql_next_1 = @"INSERT INTO [dbo].[EXAMDATA_PAPERS_Merged]([PaperSN],[FromCustomer],[TestBeginTime],[TestEndTime],[TestMode],[FullScore],[UploadTime],[StudentCount],[StudentProblemCount],[OriginPaperID],MergePaperSN) select [PaperSN],[FromCustomer],[TestBeginTime],[TestEndTime],[TestMode],[FullScore],[UploadTime],[StudentCount],[StudentProblemCount],[OriginPaperID],@papersn from examdata_papers  where  FromCustomer in ('0000000001','0000000002','9999999999') and  OriginPaperID in (" + Nature.Common.Util.Join(",", paperidList) + ")\n";
                        sql_next_1 += " delete from EXAMDATA_PAPERS where  FromCustomer in ('0000000001','0000000002','9999999999') and  OriginPaperID in (" + Nature.Common.Util.Join(",", paperidList) + ")";

                        dbhelper.ExecuteNonQuery(sql_next_1, dbhelper.MakeInParam("papersn", newpapersn));
                        Response.Write("合并" + newpapersn + ",从试卷" + Nature.Common.Util.Join(",", paperidList) + "<br>");
                        //清空队列
                        paperidList.Clear();

                    }
                    else
                    {
                        Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "this", "数量太少：groupcode:" + cur_serverUserNumber + "cur_courseids:" + cur_courseCode + ",,paperids:" + Nature.Common.Util.Join(",", paperidList));
                        paperidList.Clear();
                    }
                }
                // The current row's id starts or extends the group for its course; on the appended
                // empty row this adds 0 after the final flush and the loop ends.
                paperidList.Add(Convert.ToInt32(row["OriginPaperID"]));
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "this", "courseids:" + cur_course + "list_paperids.length" + paperidList.Count);

                cur_courseCode = cur_course;
                cur_serverUserNumber = cur_server;
            }
            //刷新试卷的人数
            string sql_fixup = @"update EXAMDATA_PAPERS set StudentCount=(select count(*) from EXAMDATA_STUDENTS es where es.PaperSN=ep.papersn)
                    from EXAMDATA_PAPERS ep  where papersn like 'merge%'
                   ";
            // Only StudentCount is refreshed; StudentProblemCount of merged papers stays at the 0
            // inserted above.
            dbhelper.ExecuteNonQuery(sql_fixup);
        }

        /// <summary>
        /// Ranks every student of a paper by MaxScore, best first, and stores index/(count+1) as
        /// RankRate.
        /// </summary>
        private void CalcRankRate()
        {
            // Only papers with more than four students still at RankRate 0 are picked; once
            // ranked, their students hold non-zero rates and the paper is not picked again unless
            // new unranked students arrive.
            string sql = @"select ep.papersn,ep.fromcustomer,count(*) from examdata_papers ep inner join examdata_students es on ep.papersn=es.papersn where es.rankrate =0 group by ep.papersn,ep.fromcustomer having count(*) > 4  order by fromcustomer ";
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql);
            foreach (DataRow row in dt.Rows)
            {
                string papersn = Convert.ToString(row["papersn"]);
                string sql1 = "select * from examdata_students where papersn=@papersn order by maxscore desc";
                DataTable dtStudents = new DataTable();
                helper.Fill(dtStudents, sql1, helper.MakeInParam("papersn", papersn));
                double value = 0;
                double total = dtStudents.Rows.Count;
                int index = 0;
                foreach (DataRow studentRow in dtStudents.Rows)
                {
                    index++;
                    string sql2 = "update examdata_students set rankrate=@rankrate where papersn=@papersn and userName=@username";
                    // Example with 5 students: 1/6≈0.17, 2/6≈0.33, 3/6=0.5, 4/6≈0.67, 5/6≈0.83.
                    // Rates stay strictly between 0 and 1, and CalcFeatures takes below 0.3 as the
                    // high group and above 0.7 as the low group, here one student each. Equal
                    // MaxScores still get different rates, in whatever order the database returns
                    // them.
                    value = (double)index / (double)(total + 1.0);
                    helper.ExecuteNonQuery(sql2, helper.MakeInParam("papersn", papersn), helper.MakeInParam("username", Convert.ToString(studentRow["UserName"])), helper.MakeInParam("rankrate", value));
                }
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "BankServer.aspx>CalcRankRate", "papersn:" + papersn + ",total:" + total);
                Response.Write("paper:" + papersn + ",共" + total + "学生排名！<br>");
            }
        }

        /// <summary>
        /// Fills ProblemUsedTotal_Calc from EXAMDATA_RESULTS by Cloud_ProblemID. It first adds a
        /// row for each mapped problem not yet present, then overwrites each count column from a
        /// grouped count. A full-mark answer means GetScore equals FullScore. The high and low
        /// groups come from joining each result to its EXAMDATA_STUDENTS row by paper SN and user
        /// name. Since the updates use inner joins, a problem with no answers in a group keeps the
        /// value that column already had.
        /// </summary>
        private void CalcFeatures()
        {

            //计算使用次数  2019年12月6日从ProblemUsedTotal_History中删除，只使用ProblemUsedTotal_Calc表，计算本次的指标数据。
            string sql1 = @"insert into ProblemUsedTotal_Calc(problemID,totalUserCount)
                select cloud_problemid,count(*) from ExamData_results 
                where 1=1 and cloud_problemid not in (select problemid from ProblemUsedTotal_Calc) and Cloud_ProblemID is not null
                group by cloud_problemid";
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            helper.ExecuteNonQuery(sql1);
            // TotalUserCount is recounted over all results of the problem, replacing the count
            // inserted by the step above.
            string sql2 = @"update ProblemUsedTotal_Calc set totalUserCount=CNT from ProblemUsedTotal_Calc pt inner join 
                (select cloud_problemid,problemsn,count(*) as CNT from ExamData_results 
                where 1=1 
                group by cloud_problemid,problemsn
                ) as T on T.cloud_problemid=pt.problemid";
            helper.ExecuteNonQuery(sql2);


            string sql3 = @"update ProblemUsedTotal_Calc set RightCount=CNT from ProblemUsedTotal_Calc pt inner join 
                (select cloud_problemid,problemsn,count(*) as CNT from ExamData_results 
                where 1=1	and GetScore=FullScore
                group by cloud_problemid,problemsn
                ) as T on T.cloud_problemid=pt.problemid";
            helper.ExecuteNonQuery(sql3);


            // With the full-mark condition commented out, HighUserCount counts every answer from
            // students ranked below 0.3, right or wrong; HighRightCount below adds the full-mark
            // test.
            string sql4 = @"update ProblemUsedTotal_Calc set HighUserCount=CNT from ProblemUsedTotal_Calc pt inner join 
                (select cloud_problemid,problemsn,count(*) as CNT from ExamData_results er inner join EXAMDATA_STUDENTS es on er.PaperSN=es.PaperSN and er.UserName=es.UserName
                where 1=1 and es.rankrate<0.3	
                --and GetScore=FullScore
                group by cloud_problemid,problemsn
                ) as T on T.cloud_problemid=pt.problemid";
            helper.ExecuteNonQuery(sql4);




            string sql5 = @"update ProblemUsedTotal_Calc set HighRightCount=CNT from ProblemUsedTotal_Calc pt inner join 
                (select cloud_problemid,problemsn,count(*) as CNT from ExamData_results er inner join EXAMDATA_STUDENTS es on er.PaperSN=es.PaperSN and er.UserName=es.UserName
                where 1=1 and es.rankrate<0.3	and GetScore=FullScore
                group by cloud_problemid,problemsn
                ) as T on T.cloud_problemid=pt.problemid";
            helper.ExecuteNonQuery(sql5);

            // LowUserCount and LowRightCount mirror the high-group pair for students ranked above
            // 0.7; those between 0.3 and 0.7 count only toward the totals.
            string sql6 = @"update ProblemUsedTotal_Calc set LowUserCount=CNT from ProblemUsedTotal_Calc pt inner join 
                (select cloud_problemid,problemsn,count(*) as CNT from ExamData_results er inner join EXAMDATA_STUDENTS es on er.PaperSN=es.PaperSN and er.UserName=es.UserName
                where 1=1 and es.rankrate>0.7 group by cloud_problemid,problemsn
                ) as T on T.cloud_problemid=pt.problemid";
            helper.ExecuteNonQuery(sql6);



            string sql7 = @"update ProblemUsedTotal_Calc set LowRightCount=CNT from ProblemUsedTotal_Calc pt inner join 
                (select cloud_problemid,problemsn,count(*) as CNT from ExamData_results er inner join EXAMDATA_STUDENTS es on er.PaperSN=es.PaperSN and er.UserName=es.UserName
                where 1=1 and es.rankrate>0.7and GetScore=FullScore
                group by cloud_problemid,problemsn
                ) as T on T.cloud_problemid=pt.problemid";
            helper.ExecuteNonQuery(sql7);

            Response.Write("<br>计算难度区分度值完毕！<br>");
        }

        /// <summary>
        /// Upserts one paper from Base64 UTF-8 JSON in "data"; the begin time is read from the key
        /// "testbegtintime" as spelled, so a client must send exactly that key. An existing paper
        /// only gets its upload and test times updated.
        /// </summary>
        private void SavePaperAnalyseRecord()
        {
            Nature.Common.Json.JsonObject paperObj = new Nature.Common.Json.JsonObject(Nature.Common.Util.DecodeBase64("utf-8", Request["data"]));
            string sql = " if not exists(select * from EXAMDATA_PAPERS where [PaperSN]=@PaperSN ) \n";
            sql += "INSERT INTO [dbo].[EXAMDATA_PAPERS]([PaperSN],[OriginPaperID],[FromCustomer],[TestBeginTime],[TestEndTime],[TestMode],[FullScore],[UploadTime],[StudentCount],[StudentProblemCount]) VALUES(@PaperSN, @PaperID,@FromCustomer, @TestBeginTime, @TestEndTime, @TestMode, @FullScore,getdate(), @StudentCount, @StudentProblemCount)\n";
            sql += "else \n";
            sql += "     update EXAMDATA_PAPERS set UploadTime=getdate(),TestBeginTime=@TestBeginTime,TestEndTime=@TestEndTime where PaperSN=@PaperSN";

            Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
            dbhelper.ExecuteNonQuery(sql,
                    dbhelper.MakeInParam("PaperSN", paperObj.getAttribute("sn").ToString()),
                    dbhelper.MakeInParam("PaperID", paperObj.getAttribute("paperid").ToString()),
                        dbhelper.MakeInParam("FromCustomer", paperObj.getAttribute("customernumber").ToString()),
                        dbhelper.MakeInParam("TestBeginTime", paperObj.getAttribute("testbegtintime").ToString()),
                        dbhelper.MakeInParam("TestEndTime", paperObj.getAttribute("testendtime").ToString()),
                        dbhelper.MakeInParam("TestMode", paperObj.getAttribute("testmode").ToString()),
                        dbhelper.MakeInParam("FullScore", paperObj.getAttribute("fullscore").ToString()),
                         dbhelper.MakeInParam("StudentCount", paperObj.getAttribute("studentCount").ToString()), dbhelper.MakeInParam("StudentProblemCount", paperObj.getAttribute("studentProblemCount").ToString()));
            Response.Write(Nature.Common.Json.JsonUtil.JSONTRUE);
        }
        /// <summary>
        /// 服务器端保存学生的考试结果
        /// </summary>
        private void SaveExamResults()
        {
            // The rows written below take PaperSN and UserName from each JSON item, so these two
            // request values do not choose the stored keys.
            string papersn = Request["sn"];//获取试卷编号
            string userName = Request["username"];//获取用户名
            Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
            string jsonText = Nature.Common.Util.DecodeBase64("utf-8", Request["data"]);
            Nature.Common.Json.JsonArray jsonArray = Nature.Common.Json.JsonTextParser.ParseText(jsonText) as Nature.Common.Json.JsonArray;

            foreach (object item in jsonArray.Items)
            {
                Nature.Common.Json.JsonObject jsonResultObj = item as Nature.Common.Json.JsonObject;
                // Same key and update rule as recycled results: re-sending an answer changes only
                // its scores. Each item is its own statement, so a failure on one leaves the items
                // before it stored and Page_Load's catch writes the error.
                string sql = " if not exists(select * from EXAMDATA_RESULTS where [PaperSN]=@PaperSN and [UserName]=@UserName and ProblemHash=@ProblemHash) \n";
                sql += "INSERT INTO [dbo].[EXAMDATA_RESULTS]([PaperSN],[UserName],[Cloud_ProblemID],[ProblemSN],[ProblemHash],[BasicType],[CourseSN],[CourseCode],[FullScore],[GetScore])\nVALUES(@PaperSN,@UserName,null,@ProblemSN,@ProblemHash,@BasicType,@CourseSN,@CourseCode,@FullScore,@GetScore)\n";
                sql += "else \n";
                sql += "     update EXAMDATA_RESULTS set GetScore=@GetScore,FullScore=@FullScore where PaperSN=@PaperSN and UserName=@UserName and ProblemHash=@ProblemHash";
                dbhelper.ExecuteNonQuery(sql,
                    dbhelper.MakeInParam("PaperSN", jsonResultObj.getAttribute("PaperSN").ToString()),
                    dbhelper.MakeInParam("UserName", jsonResultObj.getAttribute("UserName").ToString()),
                    dbhelper.MakeInParam("ProblemSN", jsonResultObj.getAttribute("ProblemSN").ToString()),
                    dbhelper.MakeInParam("ProblemHash", jsonResultObj.getAttribute("ProblemHash").ToString()),
                    dbhelper.MakeInParam("BasicType", jsonResultObj.getAttribute("BasicType").ToString()),
                    dbhelper.MakeInParam("CourseSN", jsonResultObj.getAttribute("CourseSN").ToString()),
                    dbhelper.MakeInParam("CourseCode", jsonResultObj.getAttribute("CourseCode").ToString()),
                    dbhelper.MakeInParam("FullScore", jsonResultObj.getAttribute("FullScore").ToString()),
                       dbhelper.MakeInParam("GetScore", jsonResultObj.getAttribute("GetScore").ToString()));
            }
            Response.Write(Nature.Common.Json.JsonUtil.JSONTRUE);
        }

        /// <summary>
        /// 服务器端保存学生的统计数据
        /// </summary>
        private void SaveExamStudents()
        {
            // Decodes a Base64 UTF-8 JSON array of student rows; each item must carry every field
            // read below, or its missing attribute makes the ToString call throw.
            Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
            string jsonText = Nature.Common.Util.DecodeBase64("utf-8", Request["data"]);
            Nature.Common.Json.JsonArray jsonArray = Nature.Common.Json.JsonTextParser.ParseText(jsonText) as Nature.Common.Json.JsonArray;

            foreach (object item in jsonArray.Items)
            {
                Nature.Common.Json.JsonObject jsonResultObj = item as Nature.Common.Json.JsonObject;
                // An existing student row only has MaxScore updated; the other fields keep their
                // first stored values.
                string sql = " if not exists(select * from EXAMDATA_STUDENTS where [PaperSN]=@PaperSN and [UserName]=@UserName) \n";
                sql += "INSERT INTO [dbo].[EXAMDATA_STUDENTS]([PaperSN],[UserName],[FinishedProblems],[TotalProblems],[TimeSpell],[CommitTime],[MaxScore],[RankRate]) VALUES(@PaperSN,@UserName,@FinishedProblems,@TotalProblems,@TimeSpell,@CommitTime,@MaxScore,@RankRate)  \n";
                sql += "else \n";
                sql += "     update EXAMDATA_STUDENTS set MaxScore=@MaxScore where PaperSN=@PaperSN and UserName=@UserName ";
                dbhelper.ExecuteNonQuery(sql,
                    dbhelper.MakeInParam("PaperSN", jsonResultObj.getAttribute("PaperSN").ToString()),
                    dbhelper.MakeInParam("UserName", jsonResultObj.getAttribute("UserName").ToString()),
                    dbhelper.MakeInParam("FinishedProblems", jsonResultObj.getAttribute("FinishedProblems").ToString()),
                    dbhelper.MakeInParam("TotalProblems", jsonResultObj.getAttribute("TotalProblems").ToString()),
                    dbhelper.MakeInParam("TimeSpell", jsonResultObj.getAttribute("TimeSpell").ToString()),
                    dbhelper.MakeInParam("CommitTime", jsonResultObj.getAttribute("CommitTime").ToString()),
                    dbhelper.MakeInParam("MaxScore", jsonResultObj.getAttribute("MaxScore").ToString()),
                       dbhelper.MakeInParam("RankRate", jsonResultObj.getAttribute("RankRate").ToString()));
            }
            Response.Write(Nature.Common.Json.JsonUtil.JSONTRUE);
        }

        /// <summary>
        /// Reads undeleted rows of course_list in id order, serializes them to JSON, compresses the
        /// text with Util.Compress, swaps bytes and saves the result as ~/plugin/banks/banks.bin.
        /// </summary>
        private void CreateBanksList()
        {
            Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // isnull(deleteflag,0)=0 treats a null flag as not deleted.
            dbhelper.Fill(dt, "select * from course_list where isnull(deleteflag,0)=0 order by id ");
            List<Nature.Common.Json.JsonObject> list = new List<Nature.Common.Json.JsonObject>();
            foreach (DataRow row in dt.Rows)
            {
                Nature.Common.Json.JsonObject courseObj = new Nature.Common.Json.JsonObject();
                courseObj.setAttribute("id", Convert.ToInt32(row["id"]));
                courseObj.setAttribute("coursecode", Convert.ToString(row["coursecode"]));
                courseObj.setAttribute("desc", Convert.ToString(Nature.DAL.Util.DBUtil.DB2Value(row["description"], "")));
                courseObj.setAttribute("name", Convert.ToString(row["name"]));
                courseObj.setAttribute("sn", Convert.ToString(row["sn"]));
                courseObj.setAttribute("author", Convert.ToString(Nature.DAL.Util.DBUtil.DB2Value(row["author"], "")));
                courseObj.setAttribute("revision", Convert.ToInt32(row["revision"]));
                courseObj.setAttribute("lastupdated", Convert.ToDateTime(row["lastupdated"]).ToString("yyyy-MM-dd HH:mm:ss"));
                // A row with a null minUpdated is dropped after its first fields are set, so it
                // never reaches the list.
                if (System.DBNull.Value.Equals(row["minUpdated"]))
                {
                    continue;
                }
                courseObj.setAttribute("problemcount", Convert.ToInt32(row["problemcount"]));
                courseObj.setAttribute("minUpdated", Convert.ToDateTime(row["minUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));
                courseObj.setAttribute("maxUpdated", Convert.ToDateTime(row["maxUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));
                list.Add(courseObj);
            }
            byte[] data = Nature.Common.Util.Compress(Nature.Common.Json.JsonUtil.JsonObjectArrayToString(list));
            int i = 0;
            // Swaps byte i with byte i+10 for i from 0 to 9, so the first ten bytes change places
            // with the next ten. The compressed data must be at least 20 bytes or this throws.
            // Running the same swap again restores the original order.
            while (i < 10)
            {
                byte t = data[i];
                data[i] = data[i + 10];
                data[i + 10] = t;
                i++;
            }
            Nature.Common.FileUtil.SaveFile(System.IO.Path.Combine(Server.MapPath("~/plugin/banks"), "banks.bin"), data, true);
        }

        /// <summary>
        /// Sends banks.bin as Base64 in {success:true, data}, with its bytes exactly as
        /// CreateBanksList left them.
        /// </summary>
        private void GetNatureBanksList()
        {
            string jsonFilename = System.IO.Path.Combine(Server.MapPath("~/plugin/banks/"), "banks.bin");
            byte[] content = Nature.Common.FileUtil.ReadFile(jsonFilename);
            Nature.Common.Json.JsonObject result = new Nature.Common.Json.JsonObject();
            result.setAttribute("success", true);
            result.setAttribute("data", Convert.ToBase64String(content));
            Response.Write(result.ToString());
        }

        /// <summary>
        /// Checks the requesting server against a whitelist, then builds or reuses a zip package of
        /// one course under ~/Export/Banks, reporting progress through the page cache.
        /// </summary>
        private void DownloadBanks()
        {
            string reqServerSN = Request["serversn"];
            bool valid = true;
            // SyncDataClientList holds a JSON array of objects with a "serversn"; when set, only a
            // request whose serversn matches one exactly goes on, and entries without "serversn"
            // are ignored. An empty or missing setting lets every request through.
            string token = Nature.BLL.ConfigManager.GetConfig("SyncDataClientList");
            if (!string.IsNullOrEmpty(token))
            {
                valid = false;
                Nature.Common.Json.JsonArray clientList = Nature.Common.Json.JsonTextParser.ParseText(token) as Nature.Common.Json.JsonArray;
                foreach (object obj in clientList.Items)
                {
                    Nature.Common.Json.JsonObject clientObj = obj as Nature.Common.Json.JsonObject;
                    if (clientObj.ContainsKey("serversn"))
                    {
                        string tocheck_serversn = clientObj.getAttribute("serversn").ToString();
                        if (tocheck_serversn.Equals(reqServerSN))
                        {
                            valid = true;
                            break;
                        }
                    }
                }
            }
            if (!valid)
            {
                Nature.Common.Json.JsonObject result = new Nature.Common.Json.JsonObject();
                result.setAttribute("success", false);
                result.setAttribute("msg", "非法服务器请求，访问者不在白名单内。");
                Response.Write(result.ToString());
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "DownloadBanks", "非法数据请求,来自serversn:" + reqServerSN + ",Request.UserHostAddress:" + Request.UserHostAddress);
                return;
            }

            string require_coursesn = Request["coursesn"].ToString();
            string req_customernumber = Request["customernumber"];

            Nature.Core.BanksHandler handler = new Nature.Core.BanksHandler();
            // The course is read by SN through COURSEService, and its ProblemCount is then taken
            // from the matching entry of GetAllCourses.
            Nature.Model.COURSE course = Nature.DAL.COURSEService.GetCourse(require_coursesn);
            List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
            Nature.Model.COURSE found_cousre = courses.Find(c_temp => { return c_temp.CourseID == course.CourseID; });
            course.ProblemCount = found_cousre.ProblemCount;
            // Progress lives in the page cache under "Export_Percent_<customernumber>_<course SN>"
            // and is read by GetProgress; it starts at 0 and moves through 10, 30, 30–90, 90 and
            // 100.
            Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 0);
            if (course != null)
            {
                DateTime startTime = DateTime.Now;//记录生成压缩包耗时的变量；2019年12月3日；
                string targetDir = Server.MapPath("~/Export/Banks");
                string courseDir = System.IO.Path.Combine(targetDir, course.SN);

                if (!System.IO.Directory.Exists(courseDir))
                {
                    System.IO.Directory.CreateDirectory(courseDir);
                }
                else
                {
                    // The course directory is deleted and recreated on every call, even when the
                    // existing zip is returned next, so no files from an earlier build remain in
                    // it.
                    System.IO.Directory.Delete(courseDir, true);
                    if (!System.IO.Directory.Exists(courseDir))
                    {
                        System.IO.Directory.CreateDirectory(courseDir);
                    }
                }

                string targetZipFile = Server.MapPath("~/Export/Banks");
                targetZipFile = System.IO.Path.Combine(targetZipFile, "C" + course.SN + ".zip");
                // An existing C<SN>.zip is returned as finished at 100 percent; a new package is
                // built only after that zip is removed.
                if (System.IO.File.Exists(targetZipFile))
                {
                    Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 100);
                    Response.Write("{success:true}");
                    return;
                }
                else
                {

                    // course.json holds the course JSON with "count" set to the problem count, as
                    // Base64 of UTF-8 on one line; File.CreateText truncates any earlier content.
                    Nature.Common.Json.JsonObject jsonObj1 = handler.BuildCouseJson(course.CourseID);
                    jsonObj1.setAttribute("count", course.ProblemCount);
                    string jsonStr = jsonObj1.ToString();
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                    string b64 = Convert.ToBase64String(bytes);
                    string courseFile = System.IO.Path.Combine(courseDir, "course.json");
                    if (!System.IO.File.Exists(courseFile))
                    {
                        System.IO.FileStream courseStream = System.IO.File.Create(courseFile);
                        courseStream.Close();
                    }

                    System.IO.StreamWriter courseWriter = System.IO.File.CreateText(courseFile);
                    courseWriter.WriteLine(b64);
                    courseWriter.Close();
                    courseWriter.Dispose();
                    Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 10);

                    int currIdx = 0;
                    string fieldFilters = string.Empty;
                    // group.json holds all problem groups of the course; the filter is empty, so
                    // no customer filter applies to downloads.
                    List<Nature.Common.Json.JsonObject> problemgroups = handler.BuildProblemGroupsJson(course.CourseID, fieldFilters);

                    string groupFile = System.IO.Path.Combine(courseDir, "group.json");
                    System.IO.StreamWriter sw = System.IO.File.CreateText(groupFile);
                    byte[] groupBytes = System.Text.Encoding.UTF8.GetBytes(Nature.Common.Json.JsonUtil.JsonObjectArrayToString(problemgroups.ToArray()));
                    string groupB64 = Convert.ToBase64String(groupBytes);
                    sw.WriteLine(groupB64);
                    sw.Close();
                    sw.Dispose();
                    Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 30);
                    Nature.DAL.Util.IDBHelper dbhelper = Nature.DAL.Util.DBUtil.GetInstance();
                    int index_v2 = 0;
                    int pageCnt = 0;
                    // The loop runs once per 1000 problems, rounded up. ProblemCount 2500 gives
                    // steps 0, 1000 and 2000 and files problem.001, problem.002 and problem.003,
                    // since the "00#" format pads the page number to three digits. A ProblemCount
                    // of 0 writes no problem file.
                    for (int currRowIdx = 0; currRowIdx < course.ProblemCount; currRowIdx += 1000)
                    {
                        pageCnt++;
                        List<Nature.Common.Json.JsonObject> listProblemGroup = handler.BuildProblemsJson_v2(course.CourseID, index_v2, 1000, fieldFilters);
                        if (listProblemGroup.Count > 0)
                        {
                            // Paging goes by the "id" of the last item returned, passed as the
                            // start of the next request, not by a row offset; an empty page leaves
                            // index_v2 unchanged, so the next request starts from the same point.
                            index_v2 = Convert.ToInt32(listProblemGroup[listProblemGroup.Count - 1].getAttribute("id"));
                        }
                        //2019年12月15日修改优化：+1000更换现在的算法：以题目组为轮询id。
                        string targetFile = System.IO.Path.Combine(courseDir, "problem." + (pageCnt).ToString("00#"));
                        System.IO.StreamWriter sw_problem = System.IO.File.CreateText(targetFile);
                        byte[] problemBytes = System.Text.Encoding.UTF8.GetBytes(Nature.Common.Json.JsonUtil.JsonObjectArrayToString(listProblemGroup.ToArray()));
                        string problemB64 = Convert.ToBase64String(problemBytes);
                        sw_problem.WriteLine(problemB64);
                        sw_problem.Close();
                        sw_problem.Dispose();
                        // Integer progress of 30 + currRowIdx*60/ProblemCount: with 2500 problems
                        // the three pages report 30, 54 and 78, and 90 is set after the loop.
                        Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 30 + (Convert.ToInt32(currRowIdx) * 60) / course.ProblemCount);


                    }

                    Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 90);

                    //保存数据中的媒体文件
                    string sqlstr = @"select distinct m.* from media m where  m.hash in 
                                        (select pm.mediahash from ProblemMediaUsed pm 
                                         inner join problem p  on p.problemid=pm.problemid 
                                         inner join problemscontents pc on p.problemid=pc.problemid  
                                         inner join content ct on ct.contentid=pc.contentid and ct.LEVEL=0 where  ct.courseid=@courseid
                                         )";
                    DataTable dt = new DataTable();
                    dbhelper.Fill(dt, sqlstr, dbhelper.MakeInParam("courseid", course.CourseID));
                    string mediaDir = System.IO.Path.Combine(courseDir, "media");
                    if (!System.IO.Directory.Exists(mediaDir))
                    {
                        System.IO.Directory.CreateDirectory(mediaDir);
                    }
                    foreach (DataRow row in dt.Rows)
                    {
                        string hash = row["hash"].ToString();
                        string fileType = row["type"].ToString();
                        byte[] data = row["data"] as byte[];
                        string targetFile = System.IO.Path.Combine(mediaDir, hash + "." + fileType);
                        // Each media row is written as raw bytes to media/<hash>.<type> inside the
                        // course directory, so the zip carries the files next to the JSON.
                        Nature.Common.FileUtil.SaveFile(targetFile, data);
                    }


                    //建立压缩包
                    string targetZipFile2 = Server.MapPath("~/Export/Banks");
                    targetZipFile2 = System.IO.Path.Combine(targetZipFile2, "C" + course.SN + ".zip");
                    Nature.Common.ZipClass zipObj = new Nature.Common.ZipClass();
                    // Progress reaches 100 only after this call returns, so a poller seeing 100
                    // knows the zip has been written.
                    zipObj.ZipFileFromDirectory(courseDir, targetZipFile2, 0);
                    Cache.Insert("Export_Percent_" + req_customernumber + "_" + course.SN, 100);
                    TimeSpan elapsed = DateTime.Now - startTime;
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.WARN, "客户：" + req_customernumber + ",生成课程数据包", "C" + course.SN + ".zip！用时:" + elapsed.TotalMilliseconds + "毫秒！");

                }
            }
            else
            {
                return;
            }

        }
        /// <summary>
        /// Returns {success:true,percent:n} for the given customernumber and coursesn, or 0 when no
        /// entry exists. The key must match the one DownloadBanks builds from the course's stored
        /// SN, so coursesn has to be sent with the same case.
        /// </summary>
        private void GetProgress()
        {
            string req_customernumber = Request["customernumber"];
            string require_coursesn = Request["coursesn"];
            string keyStr = "Export_Percent_" + req_customernumber + "_" + require_coursesn;
            object cached = Cache.Get(keyStr);
            int percent = 0;
            if (cached != null)
            {
                percent = Convert.ToInt32(cached);
            }
            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "Export.GetPercent", "Percent:" + percent);
            Response.Write("{success:true,percent:" + percent + "}");
        }

        /// <summary>
        /// Lists downloadable courses. In one mode it queries the sales service for the customer's
        /// commodities and offers the highest-revision local course per commodity. Otherwise it
        /// lists every local course that is not locked above 1. Either way, courses without
        /// problems are left out and View_CourseStat adds minUpdated and maxUpdated where it has a
        /// row.
        /// </summary>
        private void GetBanksList()
        {
            List<Nature.Common.Json.JsonObject> list = new List<Nature.Common.Json.JsonObject>();
            Nature.DAL.Util.IDBHelper helper = Nature.DAL.Util.DBUtil.GetInstance();
            DataTable dtStat = new DataTable();
            helper.Fill(dtStat, "select * from View_CourseStat");
            List<Nature.Model.COURSE> courses = Nature.BLL.COURSEManager.GetAllCourses();
            string req_customernumber = Request["customernumber"];
            string pluginName2 = Nature.BLL.ConfigManager.GetConfig("PluginName");
            // The condition holds only when the customer number is not one of the five listed and
            // the PluginName setting equals "NatureBanksPlugin"; only then is the sales service
            // asked.
            if (!(new List<string>() { "0000009901", "0000009902", "0000009903", "0000009904", "0000009905" }.Contains(req_customernumber) || !"NatureBanksPlugin".Equals(pluginName2)))
            {
                //向售卖系统上去查询服务器上张贴的是什么课程；
                string posturl = "http://sale.vendor.example/data/service.aspx";
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("action", "querybanks");
                postData.Add("customernumber", req_customernumber);
                string srcDATA = Nature.Common.HttpUtil.Post(posturl, postData);
                Nature.Common.Json.JsonObject obj = Nature.Common.Json.JsonTextParser.ParseText(srcDATA) as Nature.Common.Json.JsonObject;
                Nature.Common.Json.JsonArray jsonarr = obj.getAttribute("data") as Nature.Common.Json.JsonArray;
                foreach (object object1 in jsonarr.Items)
                {
                    Nature.Common.Json.JsonObject commodityObj = object1 as Nature.Common.Json.JsonObject;
                    string commodityName = commodityObj.getAttribute("COMMODITYNAME").ToString();

                    // Same four-character prefix match as PushFeatures1: codes or commodity names
                    // of four characters or fewer never match.
                    List<Nature.Model.COURSE> courseList = courses.FindAll(c_temp =>
                    {
                        string ccode = c_temp.CourseCode;
                        if (ccode.Length > 4 && commodityName.Length > 4)
                        {
                            return ccode.Substring(0, 4).Equals(commodityName.Substring(0, 4));
                        }
                        return false;
                    });
                    int maxRevision = 0;
                    Nature.Model.COURSE maxcourse = null;
                    foreach (Nature.Model.COURSE course in courseList)
                    {
                        // ">=" lets a later course of equal revision replace an earlier one, and
                        // starting from 0 lets revision-0 courses be chosen; each commodity yields
                        // at most one course. Example: revisions 2, 5, 5 in that order pick the
                        // second 5.
                        if (course.Revision >= maxRevision)
                        {
                            maxcourse = course;
                            maxRevision = course.Revision;
                        }



                    }
                    if (maxcourse != null)
                    {
                        Nature.Common.Json.JsonObject obj2 = new Nature.Common.Json.JsonObject();
                        obj2.setAttribute("id", maxcourse.CourseID);
                        obj2.setAttribute("courseid", maxcourse.CourseID);
                        obj2.setAttribute("coursecode", maxcourse.CourseCode);
                        obj2.setAttribute("name", maxcourse.Name);
                        obj2.setAttribute("sn", maxcourse.SN);
                        obj2.setAttribute("author", maxcourse.Author);
                        obj2.setAttribute("revision", maxcourse.Revision);
                        obj2.setAttribute("lastupdated", maxcourse.Lastupdated);
                        // Courses without a View_CourseStat row are sent without minUpdated and
                        // maxUpdated.
                        DataRow[] dtStatRow = dtStat.Select("courseid=" + maxcourse.CourseID);
                        if (dtStatRow.Length > 0)
                        {
                            DataRow rowStat = dtStatRow[0];
                            obj2.setAttribute("minUpdated", Convert.ToDateTime(rowStat["minUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));
                            obj2.setAttribute("maxUpdated", Convert.ToDateTime(rowStat["maxUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));

                        }
                        obj2.setAttribute("problemcount", maxcourse.ProblemCount);
                        if (maxcourse.ProblemCount > 0)
                        {
                            list.Add(obj2);
                        }
                    }
                }
            }

            else
            {

                // Sorts by CourseID descending, so the newest course ids come first in the list.
                courses.Sort(delegate (Nature.Model.COURSE c1, Nature.Model.COURSE c2)
                {
                    return c2.CourseID.CompareTo(c1.CourseID);
                });
                foreach (Nature.Model.COURSE course in courses)
                {
                    // Courses with Locked 0 or 1 are listed; any higher value hides the course.
                    if (course.Locked > 1) continue;
                    Nature.Common.Json.JsonObject courseObj = new Nature.Common.Json.JsonObject();
                    courseObj.setAttribute("courseid", course.CourseID);
                    courseObj.setAttribute("coursecode", course.CourseCode);
                    courseObj.setAttribute("name", course.Name);
                    courseObj.setAttribute("sn", course.SN);
                    courseObj.setAttribute("author", course.Author);
                    courseObj.setAttribute("revision", course.Revision);
                    courseObj.setAttribute("lastupdated", course.Lastupdated);
                    DataRow[] dtStatRow = dtStat.Select("courseid=" + course.CourseID);
                    if (dtStatRow.Length > 0)
                    {
                        DataRow rowStat = dtStatRow[0];
                        courseObj.setAttribute("minUpdated", Convert.ToDateTime(rowStat["minUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        courseObj.setAttribute("maxUpdated", Convert.ToDateTime(rowStat["maxUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));

                    }
                    DataRow[] dtStatRow2 = dtStat.Select("courseid=" + course.CourseID);
                    if (dtStatRow2.Length > 0)
                    {
                        DataRow rowStat = dtStatRow2[0];
                        courseObj.setAttribute("minUpdated", Convert.ToDateTime(rowStat["minUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        courseObj.setAttribute("maxUpdated", Convert.ToDateTime(rowStat["maxUpdated"]).ToString("yyyy-MM-dd HH:mm:ss"));

                    }
                    courseObj.setAttribute("problemcount", course.ProblemCount);
                    if (course.ProblemCount > 0)
                    {
                        list.Add(courseObj);
                    }
                }
            }
            // totalCount equals the length of data, since both come from the same list.
            Nature.Common.Json.JsonObject result = new Nature.Common.Json.JsonObject();
            result.setAttribute("success", true);
            result.setAttribute("data", list.ToArray());
            result.setAttribute("totalCount", list.Count);
            Response.Write(result.ToString());
        }

        /// <summary>
        /// Passes the customer number to BanksHandler.CreateLicenseTable and returns whatever
        /// string it gives as "data" in a success:true object.
        /// </summary>
        public void CreateLicense()
        {
            //根据前端客户编号来创建license信息并返回给前端
            Nature.Core.BanksHandler handler = new Nature.Core.BanksHandler();
            string customernumber = Request["customernumber"];
            string result = handler.CreateLicenseTable(customernumber);
            Nature.Common.Json.JsonObject obj = new Nature.Common.Json.JsonObject();
            obj.setAttribute("success", true);
            obj.setAttribute("data", result);
            Response.Write(obj.ToString());
        }
    }
}
