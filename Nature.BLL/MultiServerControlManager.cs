using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using System.Text;
using Nature.DAL;
using Nature.Common;
using Nature.Common.Json;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nature.BLL
{
    public class MultiServerControlManager
    {
        /// <summary>
        /// Posts the same parameters to each enabled branch and returns their replies as a JSON
        /// array, e.g. "[{...},{...}]"; with no branch contacted the result is "[]".
        /// </summary>
        public static string PushData(string url, Dictionary<string, string> para)
        {
            
            List<Nature.Model.ServerConfig> servers = ServerConfigManager.GetServerConfig();
            // The server serial number and master token are added to the caller's dictionary, so
            // the same dictionary cannot be passed twice without a duplicate-key exception.
            para.Add("serversn", BLLUtil.GetServerSN());
            para.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            string result = string.Empty;
            foreach (Model.ServerConfig sc in servers)
            {
                // Entries typed master or slave are never pushed to; only the remaining types
                // receive data.
                if ("master".Equals(sc.Type) || "slave".Equals(sc.Type)) continue;
                string serverUrl =  sc.Url;
                
                if (!"master".Equals(sc.Type, StringComparison.CurrentCultureIgnoreCase) && Convert.ToBoolean(sc.Enabled))
                {
                    string action="";
                    try
                    {
                        if (para.ContainsKey("action"))
                        {
                            action = para["action"];
                        }

                        // Paper and candidate packages are larger, so they get 30 seconds instead
                        // of 15.
                        if ("SavePaper".Equals(action) || "SaveTestStudent".Equals(action))
                        {
                            result = HttpUtil.Post(serverUrl + url,para,30000);
                        }else{
                            result = HttpUtil.Post(serverUrl + url, para, 15000);
                        }

                        sb.Append( result+",");
                        Logger.Log(Logger.LEVEL.INFO, "向服务器推送指令", "server:" + serverUrl + ",action:"+action+",结果：" + result);
                    }
                    catch (Exception ex)
                    {
                        JsonObject errorReply = new JsonObject();
                        errorReply.setAttribute("success", false);
                        errorReply.setAttribute("msg", "访问异常，"+ex.Message);
                        sb.Append(errorReply.ToString() + ",");
                        Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.PushData", "server:" + serverUrl + ",action:"+action+"访问异常，" + ex.Message + ex.StackTrace);
                    }
                }
            }
            // Drops the trailing comma after the last reply so the array is valid JSON.
            if (sb[sb.Length - 1] == ',')
            {
                sb.Remove(sb.Length - 1, 1);
            }
            sb.Append("]");
            return sb.ToString();
        }


        [Obsolete]
        public static bool LoadExamDataFromMaster(int paperID, int arrangeID, int userID)
        {
            // The exam parameters are packed as "{P:paper,E:arrange,U:user}" and Base64 encoded,
            // e.g. paper 5, arrange 2, user 9 gives "{P:5,E:2,U:9}" before encoding.
            string exam_para = "{" + string.Format("P:{0},E:{1},U:{2}", paperID, arrangeID, userID) + "}";
            string exam_uuid =  Util.EncodeBase64("utf-8", exam_para);


            // The request runs on its own thread and the method returns true at once, so the
            // result of the master call is only visible in the log.
            Thread thread = new Thread(() =>
            {
                try
                {
                    string serveraction = ConfigManager.GetConfig("MasterServerURL");

                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("action", "LoadExamDataFromMaster");
                    para.Add("exam_uuid", exam_uuid);
                    HttpUtil.Post(serveraction + "/CommonServer/MultiServer.aspx", para);
                }
                catch (Exception ex1)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SelectServer.LoadExamDataFromSubServer", ex1.Message + ex1.StackTrace);
                }
            });
            thread.Start();



            return true;
        }


        [Obsolete]
        public static bool LoadTestStudentFromMaster(int paperID, int arrangeID, int userID)
        {
            string exam_para = "{" + string.Format("P:{0},E:{1},U:{2}", paperID, arrangeID, userID) + "}";
            string exam_uuid = Util.EncodeBase64("utf-8", exam_para);


            Thread thread = new Thread(() =>
            {
                try
                {
                    string serveraction = ConfigManager.GetConfig("MasterServerURL");

                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("action", "LoadTestStudentFromMaster");
                    para.Add("exam_uuid", exam_uuid);
                    HttpUtil.Post(serveraction + "/CommonServer/MultiServer.aspx", para);
                }
                catch (Exception ex1)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SelectServer.LoadExamDataFromSubServer", ex1.Message + ex1.StackTrace);
                }
            });
            thread.Start();



            return true;
        }

        /// <summary>
        /// 回收成绩数据
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="rebuild"></param>
        /// <returns></returns>
        public static JsonObject RecycleExamData(int paperID, string studentUserIDs,bool rebuild)
        {
            DateTime dt_begin = DateTime.Now;
            Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "参数paperID:" + paperID + ",studentUserIDs:" + studentUserIDs + ",rebuild:" + rebuild.ToString());
            int download_count = 0;
            List<int> students_caching = new List<int>();

            try
            {

                // The user ID is only read to log when no login session exists; the value itself
                // is not used.
                int userid = Convert.ToInt32(System.Web.HttpContext.Current.Session["LoginUserID"]);
            }
            catch (Exception ex1)
            {
                Logger.Log(Logger.LEVEL.ERROR, "RecycleExamData", "loginUserID is null!" + ex1.Message + ex1.StackTrace);
            }

            Nature.Model.PAPER paper = PaperManager.GetPaper(paperID);
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("action", "GetExamData");
            para.Add("paperid", paperID.ToString());
            para.Add("sn", paper.SN);
            if (!string.IsNullOrEmpty(studentUserIDs))
            {
                para.Add("studentUserIDs", studentUserIDs);
            }
            if (rebuild)
            {
                para.Add("rebuild", "true");
            }


            string resultErrorMsg = string.Empty;

            foreach (Nature.Model.ServerConfig sc in ServerConfigManager.GetServerConfig())
            {
                // Only remote servers with status "1" and a positive capacity are polled; the
                // entry whose URL is "localhost" is this server itself.
                if (!"localhost".Equals(sc.Url) && sc.Status.Equals("1") && sc.CapaCity > 0)
                {
                    DateTime serverStart = DateTime.Now;
                    try
                    {

                        string site = sc.Url;                        
                        // The inner URL is preferred when set, so recycling can use an internal
                        // address while candidates use the public one.
                        if (!string.IsNullOrEmpty(sc.InnerUrl))
                        {
                            site = sc.InnerUrl;
                        }


                        // The 15-minute timeout allows for a branch compressing every sheet of a
                        // large sitting in one response.
                        string result = HttpUtil.Post(site + "/plugin/data/sync.aspx", para, 15 * 60 * 1000);

                        JsonObject jo = JsonTextParser.ParseText(result) as JsonObject;

                        if (!Convert.ToBoolean(jo.getAttribute("success")))
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "RecycleExamData", "向" + site + "请求数据GetExamData 失败：" + result);
                            string errcode = "";
                            if(jo.ContainsKey("errcode")){
                                errcode = jo.getAttribute("errcode").ToString();
                            }
                            // A "NoPaper" error means the branch never received this paper; it is
                            // logged but not reported back as a recycle error.
                            if (!"NoPaper".Equals(errcode))
                            {
                                if (jo.ContainsKey("msg"))
                                {
                                    resultErrorMsg += "回收异常:"+jo.getAttribute("msg").ToString();
                                }
                            }
                           // A failed branch is skipped rather than aborting the loop, so the
                           // other branches are still recycled.
                           continue;
                       }
                        JsonSerializer serializer = new JsonSerializer();

                        JsonArray arranges = jo.getAttribute("arranges") as JsonArray;
                        foreach (object o in arranges.Items)
                        {
                            JsonObject jo_arrange = o as JsonObject;

                            string testArrangeSN = string.Empty;
                            if (jo_arrange.getAttribute("sn") != null)
                            {
                                testArrangeSN = jo_arrange.getAttribute("sn").ToString();
                            }
                            Nature.Model.TestArrange ta = TestArrangeManager.GetTestArrange(testArrangeSN);
                            int arrangeID = 0;
                            // An unknown sitting serial number means the sitting was created on
                            // the branch, so it is rebuilt here under this paper with admin user 0
                            // and the new local ID is used for its students.
                            if (ta == null)
                            {
                                string dataJson = Util.UnCompress(Convert.FromBase64String(jo_arrange.getAttribute("data").ToString()));
                                ta = serializer.Deserialize(new StringReader(dataJson), typeof(Model.TestArrange)) as Model.TestArrange;
                                ta.PaperID = paperID;
                                ta.AdminUserID = 0;
                                arrangeID = TestArrangeManager.AddArrange(ta);
                            }
                            else
                            {
                                arrangeID = ta.TestArrangeID;
                            }

                            if (jo_arrange.ContainsKey("students"))
                            {
                                foreach (object studentItem in (jo_arrange.getAttribute("students") as JsonArray).Items)
                                {
                                    JsonObject studentJson = studentItem as JsonObject;
                                    string userName = studentJson.getAttribute("name").ToString();
                                    Nature.Model.USERINFO user = USERManager.GetUserByName(userName);
                                    // Students are matched by user name, not ID, because IDs
                                    // differ between servers; names unknown on the master are
                                    // skipped.
                                    if (user == null)
                                    {

                                        Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.RecycleExamData", "用户" + userName + "在系统中不存在，无法在同步数据时，将学员添加到考试中。");
                                        continue;
                                    }
                                    else
                                    {
                                        int studentUserID = user.UserID;

                                        //首先要获取学生考试信息
                                        Nature.Model.TestStudent ts = TestPaperStudents.GetTestStudentByPaperID(paperID, studentUserID);
                                        if (ts == null)
                                        {
                                            string dataJson = Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("data").ToString()));
                                            ts = serializer.Deserialize(new StringReader(dataJson), typeof(Model.TestStudent)) as Model.TestStudent;
                                            ts.PaperID = paperID;
                                            ts.TestArrangeID = arrangeID;
                                            ts.StudentUserID = studentUserID;
                                            ts.ServerName = sc.Url;
                                            // Adding 1000 to the commit status marks the row as
                                            // recycled from a branch while keeping the original
                                            // status readable as the value modulo 1000, e.g. 1
                                            // becomes 1001.
                                            ts.CommitStatus += 1000;
                                            TestPaperStudents.AddTestStudent(ts);
                                            if (!string.IsNullOrEmpty(ts.PrivatePaperProblems))
                                            {
                                                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, ts.PrivatePaperProblems);
                                            }

                                            if (!string.IsNullOrEmpty(ts.ProblemOrder))
                                            {
                                                TestPaperStudentsService.UpdateProblemOrder(paperID, studentUserID, ts.ProblemOrder);
                                            }

                                        }
                                        else
                                        {
                                            string dataJson = Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("data").ToString()));
                                            Nature.Model.TestStudent branchStudent = serializer.Deserialize(new StringReader(dataJson), typeof(Model.TestStudent)) as Model.TestStudent;
                                            branchStudent.PaperID = paperID;
                                            branchStudent.TestArrangeID = arrangeID;
                                            branchStudent.StudentUserID = studentUserID;
                                            branchStudent.ServerName = site;
                                            branchStudent.CommitStatus += 1000;

                                            // The branch copy replaces the master row only when it
                                            // has finished problems, the master row has an empty
                                            // status and the branch copy was updated later;
                                            // otherwise the master row is kept.
                                            if (branchStudent.FinishedProblems > 0 && ts.Status == "" && branchStudent.LastUpdated > ts.LastUpdated)
                                            {
                                                TestPaperStudents.UpdateTestStudent(branchStudent);
                                                if (!string.IsNullOrEmpty(branchStudent.PrivatePaperProblems))
                                                {
                                                    TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, branchStudent.PrivatePaperProblems);
                                                }

                                                if (!string.IsNullOrEmpty(branchStudent.ProblemOrder))
                                                {
                                                    TestPaperStudentsService.UpdateProblemOrder(paperID, studentUserID, branchStudent.ProblemOrder);
                                                }
                                            }
                                            else if (branchStudent.FinishedProblems > 0 && ts.CommitStatus > 0 && ts.TimeSpell == 0 && (ts.BeginTime == null && ts.FinishedProblems == 0))
                                            {
                                                TestPaperStudents.UpdateTestStudent(branchStudent);
                                                if (!string.IsNullOrEmpty(branchStudent.PrivatePaperProblems))
                                                {
                                                    TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, branchStudent.PrivatePaperProblems);
                                                }

                                                if (!string.IsNullOrEmpty(branchStudent.ProblemOrder))
                                                {
                                                    TestPaperStudentsService.UpdateProblemOrder(paperID, studentUserID, branchStudent.ProblemOrder);
                                                }
                                            }
                                            // From here on ts refers to the branch copy, so the
                                            // history and answer sheet steps below use the
                                            // branch's arrange ID, user name and Chinese name.
                                            ts = branchStudent;
                                        }

                                        if (studentJson.ContainsKey("answersheet_history_list"))
                                        {
                                            foreach (object historyItem in (studentJson.getAttribute("answersheet_history_list") as JsonArray).Items)
                                            {
                                                JsonObject historyJson = historyItem as JsonObject;
                                                
                                                // Each history entry overwrites these fields on the
                                                // same ts object before saving, so every history row
                                                // carries its own arrange, times and private paper
                                                // rather than the current ones.
                                                ts.TestArrangeID = Convert.ToInt32(historyJson.getAttribute("testarrangeid"));
                                                ts.BeginTime = Convert.ToDateTime(historyJson.getAttribute("begintime"));
                                                ts.CommitTime = Convert.ToDateTime(historyJson.getAttribute("committime"));
                                                ts.TimeSpell = Convert.ToInt32(historyJson.getAttribute("timespell"));
                                                ts.PrivatePaperProblems = Convert.ToString(historyJson.getAttribute("privatepaper"));
                                                

                                                Model.Answersheet answerSheet = new Model.Answersheet();
                                                answerSheet.Results = historyJson.getAttribute("results").ToString();
                                                answerSheet.Score = Convert.ToDouble(historyJson.getAttribute("score"));
                                                answerSheet.Scored = Convert.ToBoolean(historyJson.getAttribute("scored"));
                                                answerSheet.Passed = Convert.ToBoolean(historyJson.getAttribute("passed"));
                                                answerSheet.DataSubmitted = Convert.ToDateTime(historyJson.getAttribute("dateSubmitted"));
                                                answerSheet.PaperID = paperID;
                                                answerSheet.StudentId = ts.UserName;
                                                answerSheet.StudentName = ts.ChineseName;

                                                AnswerSheetManager.SaveAnswerSheet_History(ts, answerSheet);

                                                Logger.Log(Logger.LEVEL.INFO, "RecycleExamData","收回学生" + answerSheet.StudentId + "的Answersheet_history信息,DateSubmitted:" + answerSheet.DataSubmitted + ",score:" + answerSheet.Score);
                                                
                                            }
                                        }

                                        if (studentJson.ContainsKey("answersheet"))
                                        {
                                            string answerSheetJson = Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("answersheet").ToString()));
                                            Nature.Model.Answersheet answerSheet = serializer.Deserialize(new StringReader(answerSheetJson), typeof(Model.Answersheet)) as Model.Answersheet;
                                            answerSheet.PaperID = paperID;


                                            Nature.Model.Answersheet existingSheet = AnswerSheetManager.GetAnswerSheet(paperID, userName);

                                            if (existingSheet == null)
                                            {
                                                AnswerSheetManager.AddAnswerSheet(answerSheet);
                                                // Only answer sheets new to the master are counted,
                                                // so download_count reports first-time recoveries,
                                                // not repeats.
                                                download_count++;
                                                Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "收回支线" + sc.Name + "的考试数据，PaperID:" + answerSheet.PaperID + ",StudentID:" + answerSheet.StudentId);
                                            }
                                            else
                                            {
                                                // An equal submit time means the same sitting was
                                                // recycled again, so only the score is refreshed; a
                                                // different time is a separate sitting and goes to
                                                // the history table instead of replacing the current
                                                // sheet.
                                                if (existingSheet.DataSubmitted == answerSheet.DataSubmitted)
                                                {
                                                    AnswerSheetManager.SaveAnswerSheetScore(answerSheet);
                                                }
                                                else
                                                {
                                                    AnswerSheetManager.SaveAnswerSheet_History(ts, answerSheet);
                                                }
                                                Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "收回支线" + sc.Name + "的重复考试数据，PaperID:" + answerSheet.PaperID + ",StudentID:" + answerSheet.StudentId);
                                            }

                                            //清理掉本地保存的数据

                                            Dictionary<string, string> para2 = new Dictionary<string, string>();
                                            para2.Add("action", "ClearAnswersheet");
                                            para2.Add("paperid", answerSheet.PaperID.ToString());
                                            para2.Add("studentid", answerSheet.StudentId);

                                            HttpUtil.Post(site + "/plugin/data/sync.aspx", para2,15 * 60 * 1000);
                                            Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "清理支线" + sc.Name + "的考试数据，PaperID:" + answerSheet.PaperID + ",StudentID:" + answerSheet.StudentId);

                                            if (studentJson.ContainsKey("results"))
                                            {
                                                List<Nature.Model.Test.AnswerCache> results = JsonConvert.DeserializeObject<List<Nature.Model.Test.AnswerCache>>(Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("results").ToString())));
                                                

                                                foreach (Nature.Model.Test.AnswerCache ac in results)
                                                {
                                                    ac.StudentUserID = ts.StudentUserID;
                                                    ac.PaperID = paperID;
                                                }
                                                // Per-problem results are written only when the
                                                // master holds none for this student, so a second
                                                // recycle never duplicates result rows.
                                                if (AnswerSheetManager.GetTestResults(paperID, studentUserID).Count == 0)
                                                {
                                                    AnswerSheetService.SaveTestResults(results);
                                                }
                                            }

                                            

                                            Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.RecycleExamData", string.Format("完成考试数据回收：paperID:{0},studentname:{1},score:{2}", paperID, userName, answerSheet.Score));
                                        }
                                    }
                                }


                            }
                        }


                        // Students still caching answers on a branch are merged into one
                        // de-duplicated list across all branches, returned as a joined string.
                        if (jo.ContainsKey("students_caching"))
                        {
                            foreach (object o in (jo.getAttribute("students_caching") as JsonArray).Items)
                            {
                                int studentUserID = Convert.ToInt32(o);
                                if (!students_caching.Contains(studentUserID))
                                {
                                    students_caching.Add(studentUserID);
                                }
                            }
                        }

                        TimeSpan serverElapsed = (DateTime.Now - serverStart);
                        Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.RecycleExamData", "从支线服务器" + sc.Name + "获取考试" + paperID + "数据！下载了"+download_count+"份考试成绩！用时:" + serverElapsed.TotalMilliseconds + "毫秒。");
                    }
                    catch (Exception ex)
                    {
                        resultErrorMsg += "从"+sc.Name +"回收异常："+ex.Message+"。";
                    }
                }

            }

            TimeSpan totalElapsed = (DateTime.Now - dt_begin);
            Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.RecycleExamData", "回收考试数据paperID:" + paperID + "，共下载了" + download_count + "份考试数据。，用时:" + totalElapsed.TotalMilliseconds + "毫秒。");
            JsonObject reply = new JsonObject();
            reply.setAttribute("success", true);
            reply.setAttribute("download_count", (double)download_count);
            string list_students_caching = Util.Join(students_caching);
            reply.setAttribute("msg", resultErrorMsg);
            reply.setAttribute("students_caching", list_students_caching);
            return reply;
        }


        /// <summary>
        /// Recycles every student of the paper.
        /// </summary>
        public static JsonObject RecycleExamData(int paperID,bool rebuild)
        {
            return RecycleExamData(paperID, "", rebuild);
        }

        /// <summary>
        /// 从从服务器上拉取
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static Boolean RecycleExamData_v1(int paperID,bool rebuild)
        {
            DateTime dt_begin = DateTime.Now;
            int download_count = 0;
            
            try
            {

                int userid = Convert.ToInt32(System.Web.HttpContext.Current.Session["LoginUserID"]);
            }
            catch (Exception)
            {
            }
            
            Nature.Model.PAPER paper = PaperManager.GetPaper(paperID);
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("action", "GetExamData");
            para.Add("paperid", paperID.ToString());
            para.Add("sn", paper.SN);
            if (rebuild)
            {
                para.Add("rebuild", "true");
            }
            

            foreach (Nature.Model.ServerConfig sc in ServerConfigManager.GetServerConfig())
            {
                if (!"localhost".Equals(sc.Url) && sc.Enabled > 0 && sc.Status.Equals("1") && sc.CapaCity>0)
                {
                    DateTime serverStart = DateTime.Now;
                    
                    string site = sc.Url;
                    if (!string.IsNullOrEmpty(sc.InnerUrl))
                    {
                        site = sc.InnerUrl;
                    }

                    string result = HttpUtil.Post(site + "/plugin/data/sync.aspx", para,15*60*1000);

                    JsonObject jo = JsonTextParser.ParseText(result) as JsonObject;

                    if (!Convert.ToBoolean(jo.getAttribute("success")))
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "RecycleExamData", "向" + site + "请求数据GetExamData 失败：" + result);
                        continue;
                    }
                    JsonSerializer serializer = new JsonSerializer();

                    JsonArray arranges = jo.getAttribute("arranges") as JsonArray;
                    foreach (object o in arranges.Items)
                    {
                        JsonObject jo_arrange = o as JsonObject;

                        string testArrangeSN = string.Empty;
                        if(jo_arrange.getAttribute("sn")!=null){
                            testArrangeSN = jo_arrange.getAttribute("sn").ToString();
                        }
                        Nature.Model.TestArrange ta = TestArrangeManager.GetTestArrange(testArrangeSN);
                        int arrangeID = 0;
                        if (ta == null)
                        {
                            string dataJson = Util.UnCompress(Convert.FromBase64String(jo_arrange.getAttribute("data").ToString()));
                            ta = serializer.Deserialize(new StringReader(dataJson), typeof(Model.TestArrange)) as Model.TestArrange;
                            ta.PaperID = paperID;
                            ta.AdminUserID = 0;
                            arrangeID = TestArrangeManager.AddArrange(ta);
                        }
                        else
                        {
                            arrangeID = ta.TestArrangeID;
                        }
                        if (jo_arrange.ContainsKey("students"))
                        {
                            foreach (object studentItem in (jo_arrange.getAttribute("students") as JsonArray).Items)
                            {
                                JsonObject studentJson = studentItem as JsonObject;
                                string userName = studentJson.getAttribute("name").ToString();
                                Nature.Model.USERINFO user = USERManager.GetUserByName(userName);
                                if (user == null)
                                {

                                    Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.RecycleExamData", "用户" + userName + "在系统中不存在，无法在同步数据时，将学员添加到考试中。");
                                    continue;
                                }
                                else
                                {
                                    int studentUserID = user.UserID;
                                    //首先要获取学生考试信息
                                    Nature.Model.TestStudent ts = TestPaperStudents.GetTestStudentByPaperID(paperID, studentUserID);
                                    if (ts == null)
                                    {
                                        string dataJson = Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("data").ToString()));
                                        ts = serializer.Deserialize(new StringReader(dataJson), typeof(Model.TestStudent)) as Model.TestStudent;
                                        ts.PaperID = paperID;
                                        ts.TestArrangeID = arrangeID;
                                        ts.StudentUserID = studentUserID;
                                        TestPaperStudents.AddTestStudent(ts);
                                        if (!string.IsNullOrEmpty(ts.PrivatePaperProblems))
                                        {
                                            TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, ts.PrivatePaperProblems);
                                        }

                                        if (!string.IsNullOrEmpty(ts.ProblemOrder))
                                        {
                                            TestPaperStudentsService.UpdateProblemOrder(paperID, studentUserID, ts.ProblemOrder);
                                        }
                                        
                                    }
                                    else
                                    {
                                        string dataJson = Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("data").ToString()));
                                        Nature.Model.TestStudent branchStudent = serializer.Deserialize(new StringReader(dataJson), typeof(Model.TestStudent)) as Model.TestStudent;
                                        branchStudent.PaperID = paperID;
                                        branchStudent.TestArrangeID = arrangeID;
                                        branchStudent.StudentUserID = studentUserID;
                                        if (ts.Status == "" && branchStudent.LastUpdated > ts.LastUpdated)
                                        {
                                            TestPaperStudents.UpdateTestStudent(branchStudent);
                                            if (!string.IsNullOrEmpty(branchStudent.PrivatePaperProblems))
                                            {
                                                TestPaperStudents.ModifyStudentPaperByPaperID(paperID, studentUserID, branchStudent.PrivatePaperProblems);
                                            }
                                            if (!string.IsNullOrEmpty(branchStudent.ProblemOrder))
                                            {
                                                TestPaperStudentsService.UpdateProblemOrder(paperID, studentUserID, branchStudent.ProblemOrder);
                                            }
                                        }
                                    }

                                    if (studentJson.ContainsKey("answersheet"))
                                    {
                                        string answerSheetJson = Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("answersheet").ToString()));
                                        Nature.Model.Answersheet answerSheet = serializer.Deserialize(new StringReader(answerSheetJson), typeof(Model.Answersheet)) as Model.Answersheet;
                                        answerSheet.PaperID = paperID;


                                        Nature.Model.Answersheet existingSheet = AnswerSheetManager.GetAnswerSheet(paperID, userName);

                                        if (existingSheet == null)
                                        {
                                            AnswerSheetManager.AddAnswerSheet(answerSheet);
                                            download_count++;
                                            Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "收回支线" + sc.Name + "的考试数据，PaperID:" + answerSheet.PaperID + ",StudentID:" + answerSheet.StudentId);
                                            
                                        }
                                        else
                                        {
                                            if (existingSheet.DataSubmitted == answerSheet.DataSubmitted)
                                            {
                                                AnswerSheetManager.SaveAnswerSheetScore(answerSheet);
                                            }
                                            else
                                            {
                                                AnswerSheetManager.SaveAnswerSheet_History(ts, answerSheet);
                                            }
                                            Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "收回支线" + sc.Name + "的重复考试数据，PaperID:" + answerSheet.PaperID + ",StudentID:" + answerSheet.StudentId);
                                        }

                                        //清理掉本地保存的数据

                                        Dictionary<string, string> para2 = new Dictionary<string, string>();
                                        para2.Add("action", "ClearAnswersheet");
                                        para2.Add("paperid", answerSheet.PaperID.ToString());
                                        para2.Add("studentid", answerSheet.StudentId);

                                        HttpUtil.Post(site + "/plugin/data/sync.aspx", para2, 15 * 60 * 1000);
                                        Logger.Log(Logger.LEVEL.INFO, "RecycleExamData", "清理支线" + sc.Name + "的考试数据，PaperID:" + answerSheet.PaperID + ",StudentID:" + answerSheet.StudentId);

                                         
                                        if (studentJson.ContainsKey("results"))
                                        {
                                            List<Nature.Model.Test.AnswerCache> results = JsonConvert.DeserializeObject<List<Nature.Model.Test.AnswerCache>>(Util.UnCompress(Convert.FromBase64String(studentJson.getAttribute("results").ToString())));

                                            foreach (Nature.Model.Test.AnswerCache ac in results)
                                            {
                                                ac.StudentUserID = ts.StudentUserID;
                                                ac.PaperID = paperID;
                                            }
                                            if (AnswerSheetManager.GetTestResults(paperID, studentUserID).Count == 0)
                                            {
                                                AnswerSheetService.SaveTestResults(results);
                                            }
                                        }


                                        Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.RecycleExamData", string.Format("完成考试数据回收：paperID:{0},studentname:{1},score:{2}", paperID, userName, answerSheet.Score));
                                    }
                                }
                            }


                        }
                    }

                    TimeSpan serverElapsed = (DateTime.Now - serverStart);
                    Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.RecycleExamData", "从支线服务器" + sc.Name + "获取到考试" + paperID + "结果!,用时:" + serverElapsed.TotalMilliseconds + "毫秒。");

                    JsonObject reply = new JsonObject();
                    reply.setAttribute("success", true);
                    reply.setAttribute("msg", "本次操作下载了" + download_count + "名学员的考试结果！");
                }

            }

            TimeSpan totalElapsed = (DateTime.Now - dt_begin);
            Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.RecycleExamData", "回收考试数据paperID:" + paperID + "，用时:" + totalElapsed.TotalMilliseconds + "毫秒。");

            return true;
        }

        /// <summary>
        /// 推送考试相关数据到从服务器
        /// </summary>
        /// <param name="paperID"></param>
        public static bool PushExamDataToSubServer(int paperID)
        {


            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("action", "SavePaper");
            para.Add("paperID", paperID.ToString());
            string package = GetPaperPackage(paperID);

            para.Add("data", Util.EncodeBase64("utf-8", package));

            HttpRuntime.Cache.Insert("PushExamData_Percent_" + paperID, 10);

            string result = PushData("/CommonService/MultiServer.aspx", para);
            Logger.Log(Logger.LEVEL.ERROR, "PushExamDataToSubServer", "01.推送试卷" + paperID + ",result:" + result);

            Model.TestSetting setting = CacheManager.GetCache_TestSetting(paperID);

            para = new Dictionary<string, string>();
            para.Add("action", "SaveTestSetting");
            para.Add("paperID", paperID.ToString());
            para.Add("data", GetTestSettingPackage(paperID).ToString());

            HttpRuntime.Cache.Insert("PushExamData_Percent_" + paperID, 15);

            List<int> problemIDs = new List<int>();
            // In test mode 0 every candidate shares the paper, so the paper's own problems decide
            // which images must be pushed.
            if (setting.TestMode == 0)
            {
                Dictionary<int, Model.Test.ProblemCache> problems = CacheManager.GetCache_PaperProblems(paperID);
                foreach (int problemID in problems.Keys)
                {
                    if (!problemIDs.Contains(problemID))
                    {
                        problemIDs.Add(problemID);
                    }

                }
            }
            result = PushData("/CommonService/MultiServer.aspx", para);
            Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.PushExamDataTOSubServer", "02.推送" + paperID + ",result:" + result);


            // Linked papers listed in PaperIDs are pushed as full papers too, and their problems
            // are added to the image list without duplicates.
            if (!string.IsNullOrEmpty(setting.PaperIDs))
            {
                
                foreach (string linkedPaperID in setting.PaperIDs.Split(','))
                {
                    para = new Dictionary<string, string>();
                    para.Add("action", "SavePaper");
                    para.Add("paperID", linkedPaperID);
                    string linkedPackage = GetPaperPackage(Convert.ToInt32(linkedPaperID));

                    para.Add("data", Util.EncodeBase64("utf-8", linkedPackage));

                    result = PushData("/CommonService/MultiServer.aspx", para);
                    Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.PushExamDataTOSubServer", "02.推送关联试卷" + linkedPaperID + ",result:" + result);


                    Dictionary<int, Model.Test.ProblemCache> problems =CacheManager.GetCache_PaperProblems(Convert.ToInt32(linkedPaperID));
                    foreach (int problemID in problems.Keys)
                    {
                        if (!problemIDs.Contains(problemID)) {
                            problemIDs.Add(problemID); 
                        }
                        
                    }
                }
            }

            HttpRuntime.Cache.Insert("PushExamData_Percent_" + paperID, 20);
            List<Model.TestArrange> arranges = TestArrangeManager.GetTestArranges(paperID);
             

            int count = 0;
            foreach (Model.TestArrange ta in arranges)
            {
                para = new Dictionary<string, string>();
                para.Add("action", "SaveTestArrange");
                para.Add("arrangeID", ta.TestArrangeID.ToString());
                JsonObject arrangePackage = GetTestArrangePackage(ta.TestArrangeID);
                
                if (arrangePackage != null)
                {
                    para.Add("sn", arrangePackage.getAttribute("sn").ToString());
                    para.Add("data", arrangePackage.getAttribute("data").ToString());
                }

                result = PushData("/CommonService/MultiServer.aspx", para);
                Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.PushExamDataToSubServer", "03.推送考试安排TestArrange" + ta.TestArrangeID + ",result:" + result);



                HttpRuntime.Cache.Insert("PushExamData_Percent_" + paperID, 25);
                List<Model.TestStudent> lstTestStudents = ExamControlManager.GetTestStudentList(ta.TestArrangeID,true);
                JsonArray cached_students = new JsonArray();
                foreach (Model.TestStudent student in lstTestStudents)
                {
                    count++;
                    // A candidate who has not committed is sent with all progress reset, so the
                    // branch starts them as not logged in.
                    if (student.CommitStatus == 0)
                    {
                        //如果尚未交卷，无需同步原始信息，
                        student.Status = "未登录";
                        student.CommitStatus = 0;
                        student.BeginTime = null;
                        student.LoginTime = null;
                        student.CommitTime = null;
                        student.TimeSpell = 0;
                        student.FinishedProblems = 0;
                        student.LoginTimes = 0;
                    }

                    para = new Dictionary<string, string>();
                    para.Add("action", "SaveTestStudent");
                    para.Add("paperID", student.PaperID.ToString());

                    para.Add("arrangeID", student.TestArrangeID.ToString());
                    para.Add("studentUserID", student.StudentUserID.ToString());
                    para.Add("name",student.UserName);

                    // In test mode 2 and above each candidate has an individual problem order, and
                    // those problems are added to the image list; duplicates are possible here and
                    // only affect the image query.
                    if (setting.TestMode >= 2)
                    {
                        List<int> problemOrder = CacheManager.GetCache_ProblemOrder(student.TestArrangeID, student.StudentUserID);
                        foreach (int problemID in problemOrder)
                        {
                            problemIDs.Add(problemID);
                        }
                    }
                    
                    para.Add("data", GetTestStudentPackage(student));

                    result = PushData("/CommonService/MultiServer.aspx", para);
                    try
                    {
                        

                        // The push result is the array from PushData; the candidate counts as
                        // pushed only when every branch reported success.
                        JsonArray results = JsonTextParser.ParseText(result) as JsonArray;
                        bool allSucceeded = true;
                        foreach (object o in results.Items)
                        {
                            if(!Convert.ToBoolean((o as JsonObject).getAttribute("success"))){
                                allSucceeded=false;
                            }
                        }
                        if (allSucceeded)
                        {
                            Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.PushExamDataToSubServer", "04.推送考生信息TestStudent成功。studentUserID:" + student.StudentUserID + ",result:" + result);
                            // Servers are assigned only when the sitting starts more than 20
                            // minutes from now, so candidates are not moved shortly before or
                            // during an exam.
                            if (ta.TestBeginTime > DateTime.Now.AddMinutes(20))
                            {
                                

                                // Candidates without a generated private paper in random modes are
                                // not assigned yet.
                                if (setting.TestMode >= 2 && student.HasPrivatePaper == 0)
                                {
                                    Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.PushExamDataToSubServer", "还没有生成好随机试卷，所以不分配服务器,PaperID:" + student.PaperID + ",studentUserID:" + student.StudentUserID);
                                    continue;
                                }
                                if (student.LoginTime == null)
                                {
                                    // Only candidates after the first ten of this push are given a
                                    // server, and only if they have never logged in.
                                    if (count > 10)
                                    {
                                        // Clearing a "localhost" name forces SelectServer to draw
                                        // a server again instead of keeping this one.
                                        if ("localhost".Equals(student.ServerName))
                                        {
                                            student.ServerName = "";
                                        }
                                        SelectServer(student);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.PushExamDataToSubServer", "04.推送考生信息TestStudent失败。studentUserID:" + student.StudentUserID + ",result:" + result);
                        }
                    }
                    catch(Exception ex1){
                        Logger.Log(Logger.LEVEL.ERROR, "异常", ex1.Message + ex1.StackTrace);
                        
                    }

                }

                Logger.Log(Logger.LEVEL.INFO, "PushExamDataToSubServer.PushImages", "准备推送图片，ProblemIDs:" + Util.Join(problemIDs));
                // Images are pushed after each sitting, so later sittings resend the accumulated
                // list; branches report which ones they lack.
                DataTable dt_image = GetImageListByProblemIDs(problemIDs);
                List<string> list_images = new List<string>();
                foreach (DataRow dr in dt_image.Rows)
                {
                    string imageFile = dr["hash"].ToString() + "." + dr["type"].ToString();
                    list_images.Add(imageFile);
                    Logger.Log(Logger.LEVEL.TRY, "PushExamDataToSubServer.PushImages", "准备推送图片:" + imageFile);
                }
                PushImages(list_images);

                Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.PushExamDataToSubServer", "05,完成图片数据推送！");

                HttpRuntime.Cache.Insert("PushExamData_Percent_" + paperID, 100);

            }
            return true;
        }



        /// <summary>
        /// 根据后台设置，为学生分配服务器
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static string SelectServer(Nature.Model.TestStudent ts)
        {
            List<Model.ServerConfig> servers = ServerConfigManager.GetServerConfig();

            //没有配置任何从服务器，不需要进行选择
            if (servers.Count <= 1)
            {
                return "";
            }

            string serverSite = "";
            if (!string.IsNullOrEmpty(ts.ServerName) && servers.Find((Model.ServerConfig sc)=>{return sc.Url==ts.ServerName;})!=null)
            {
                serverSite = ts.ServerName;
            }
            if (string.IsNullOrEmpty(serverSite))
            {
                // Seeding with paper ID plus student ID makes the draw repeatable, e.g. paper 10
                // and student 32 always pick the same index for the same server list.
                Random rand = new Random(ts.PaperID + ts.StudentUserID);
                bool is_select_myself = ConfigManager.GetBoolean("EXAM_IsSelectMasterServer", true);
                int serverCount = servers.Count;
                // When the master may not be selected the last entry is excluded, which relies on
                // the master being the last item of the list.
                int randIndex = rand.Next(0, is_select_myself ? serverCount : serverCount - 1);
                serverSite = servers[randIndex].Url;
                Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.SelectServer", "为PaperID:" + ts.PaperID + ",ArrangeID:" + ts.TestArrangeID + ",StudentUserID:" + ts.StudentUserID + "学生分配服务器：" + serverSite);
                ts.ServerName = serverSite;
                TestPaperStudents.UpdateStudentServerName(ts.TestArrangeID,serverSite, ts.StudentUserID.ToString());
            }

            // "localhost" is mapped to an empty string for callers, while the stored name keeps
            // "localhost".
            if ("localhost".Equals(serverSite))
            {
                serverSite = "";
            }
            
            return serverSite;
        }

        /// <summary>
        /// 图片推送预检查
        /// </summary>
        /// <returns></returns>
        private static string PushImages(List<string> list_images)
        {
            string result = string.Empty;
            
            List<Nature.Model.ServerConfig> servers = ServerConfigManager.GetServerConfig();
            
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("serversn", BLLUtil.GetServerSN());
            para.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
            para.Add("action", "CheckImages");
            para.Add("images", Util.Join(",", list_images));
            string url = "/CommonService/MultiServer.aspx";
            foreach (Nature.Model.ServerConfig sc in servers)
            {
                if ("master".Equals(sc.Type) || "slave".Equals(sc.Type) || "master".Equals(sc.Type,StringComparison.CurrentCultureIgnoreCase)) continue;

                
                if (Convert.ToBoolean(sc.Enabled))
                {
                    string action = "";
                    try
                    {
                        result = HttpUtil.Post(sc.Url + url, para, 60000);
                        if (result != null)
                        {
                            Logger.Log(Logger.LEVEL.INFO, "MultiServerControlManager.PushImages","CheckImages结果：" + result);
                            // An empty reply means the branch already has every image.
                            if (string.IsNullOrEmpty(result))
                            {
                                continue;
                            }

                            foreach (string srcFile in result.Split(','))
                            {
                                Dictionary<string, string> imagePara = new Dictionary<string, string>();
                                imagePara.Add("serversn", BLLUtil.GetServerSN());
                                imagePara.Add("token", ConfigManager.GetConfig("MasterServerTOKEN"));
                                imagePara.Add("action", "SaveImage");
                                imagePara.Add("filename", srcFile);
                                byte[] data = MEDIAManager.LoadFileData(srcFile);
                                imagePara.Add("data", Convert.ToBase64String(data));
                                HttpUtil.Post(sc.Url + url, imagePara,60000);
                            }


                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "MultiServerControlManager.PushData", "server:" + sc.Url + ",action:" + action + "访问异常，" + ex.Message);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Finds the media hash and type used by the given problems; IDs are bulk-copied into a
        /// temporary table so the lookup works for long lists without a huge IN clause.
        /// </summary>
        private static DataTable GetImageListByProblemIDs(List<int> problemIDs)
        {
            
            
            DAL.Util.IDBHelper dbh = DAL.Util.DBUtil.GetInstance();
            IDbConnection conn = dbh.GetDbConnection();
            // The temporary table, bulk copy and select must share this connection and
            // transaction, since a #table is visible only on the session that created it.
            IDbTransaction tran = dbh.BeginTransaction();

            dbh.ExecuteNonQuery("create table #ProblemIDs(ProblemID int not null)");
            DataTable dt_problemids = new DataTable();
            dt_problemids.Columns.Add("ProblemID", typeof(int));
            
            foreach (int problemID in problemIDs)
            {
                dt_problemids.Rows.Add(new object[] { problemID });
            }

            SqlBulkCopy bulkCopy = new SqlBulkCopy(conn as SqlConnection, SqlBulkCopyOptions.Default, tran as SqlTransaction);

            bulkCopy.DestinationTableName = "#ProblemIDs";
            bulkCopy.BatchSize = 100;

            bulkCopy.ColumnMappings.Add(new SqlBulkCopyColumnMapping("ProblemID", "ProblemID"));
            
            bulkCopy.WriteToServer(dt_problemids);

            DataTable dt_images = new DataTable();
            dbh.Fill(dt_images, "select [hash],[type] from media m where [hash] in (select MediaHash from problemmediaused where problemid in (select problemid from #ProblemIDs))");


            dbh.CommitTransaction();

            return dt_images;
        }

        /// <summary>
        /// Builds the JSON package for one paper: ID, serial number, compressed Base64 paper and
        /// design, the author's name and the course codes.
        /// </summary>
        public static string GetPaperPackage(int paperID)
        {
            
            JsonObject jo = new JsonObject();
            JsonObject jo1 = new JsonObject();

            Nature.Model.PAPER p = PaperManager.GetPaper(paperID);
            jo.setAttribute("paperid", (double)p.PaperID);

            jo.setAttribute("sn", p.SN);

            JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, p);
            string paperData = Convert.ToBase64String(Util.Compress(sw.ToString()));
            sw.Close();
            Logger.Log(Logger.LEVEL.INFO, "paperData", "step01写入paperData");
            jo.setAttribute("data", paperData);

            Nature.Model.PAPERDESIGN pd = PAPERDESIGNManager.GetPaperDesign(p.PaperDesign.PaperDesignID);
            sw = new StringWriter();
            serializer.Serialize(sw, pd);
            string designData = Convert.ToBase64String(Util.Compress(sw.ToString()));


            jo.setAttribute("paperdesign", designData);


            string author = string.Empty;
            Nature.Model.USERINFO user = USERManager.GetUserById(p.CreateID);
            if (user != null)
            {
                author = user.Name;
            }
            jo.setAttribute("author", author);

            string coursecodes = string.Empty;

            // Description holds comma-separated course IDs; known ones become codes joined by "|",
            // e.g. "3,7" may give "C01|C07", and unknown IDs are dropped.
            if (!string.IsNullOrEmpty(p.Description))
            {
                List<Nature.Model.COURSE> list_course = COURSEManager.GetAllCourses();

                string[] courseIDs = p.Description.Split(',');
                for (int i = 0; i < courseIDs.Length; i++)
				{
                    string cid = courseIDs[i];

                    Nature.Model.COURSE course = list_course.Find((Nature.Model.COURSE c) => { return c.CourseID == Convert.ToInt32(cid); });
                    if (course != null)
                    {
                        coursecodes += (string.IsNullOrEmpty(coursecodes) ? "" : "|") + course.CourseCode;
                    }
                    
				}
                
            }
            
            jo.setAttribute("coursecodes", coursecodes);

            Logger.Log(Logger.LEVEL.INFO, "paperData", "构造paperData,paperID:" + paperID + ",sn:" + p.SN);
            return jo.ToString();
        }

        /// <summary>
        /// Returns the paper's test setting as compressed Base64 JSON.
        /// </summary>
        public static string GetTestSettingPackage(int paperID)
        {
            
            Model.TestSetting setting = Nature.BLL.TestSettingManager.GetTestSetting(paperID);


            JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, setting);
            string package = Convert.ToBase64String(Util.Compress(sw.ToString()));
            sw.Close();

            return package;
        }

        /// <summary>
        /// Returns the sitting's ID and serial number plus the compressed sitting; the serial
        /// number lets a server match sittings across machines.
        /// </summary>
        public static JsonObject GetTestArrangePackage(int arrangeID)
        {
            Model.TestArrange ta = TestArrangeManager.GetTestArrangeByID(arrangeID);

            JsonObject jo = new JsonObject();

            jo.setAttribute("arrangeid", (double)ta.TestArrangeID);
            jo.setAttribute("sn", ta.SN);

            JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            StringWriter sw = new StringWriter();
            serializer.Serialize(sw, ta);
            string package = Convert.ToBase64String(Util.Compress(sw.ToString()));
            jo.setAttribute("data", package);
            sw.Close();
            Logger.Log(Logger.LEVEL.INFO, "paperData", "step03写入TestArrange");

            return jo;
        }

        public static string GetTestStudentPackage(Nature.Model.TestStudent ts)
        {
            Model.TestSetting setting = CacheManager.GetCache_TestSetting(ts.PaperID);
            JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            StringWriter sw = new StringWriter();
            // In test mode 1 the private paper is cleared before sending, so branches never get a
            // per-student paper in that mode; this also changes the passed object.
            if (setting.TestMode == 1)
            {
                ts.HasPrivatePaper = 0;
                ts.PrivatePaperProblems = "";
            }
            serializer.Serialize(sw, ts);
            return Convert.ToBase64String(Util.Compress(sw.ToString()));
        }

        public static bool SyncPaper(string package)
        {
            
            return false;

        }

        public static bool SyncTestSetting(string package)
        {
            
            return false;

        }

        public static bool SyncTestArrange(string package)
        {
            return false;
        }

        public static bool SyncTestStudent(string package)
        {
            
            return false;
        }


    }
}
