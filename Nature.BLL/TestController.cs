/*
 * Loads exam data from the database into the shared ASP.NET HttpRuntime cache and runs each
 * student's exam from there: initialisation, login and revision login, start, commit, revision
 * commit, scoring and recycling of answer sheets. InitTest fills the cache: arrangement, setting
 * and paper structure, then each student's problem order and answer sheet. Login and begin methods
 * update the cached TestStudent objects. CommitTest2, CommitRevisal and BuildAnswerSheetFromCache
 * score answers against ProblemCache keys and persist the results. Cache keys include
 * "PaperProblems_{paper}", "ProblemOrder:{arrange}:{student}" and "AnswerSheet_{paper}_{student}",
 * and group problems are stored under negative group IDs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using System.Web;
using System.Xml;

using Nature;
using Nature.DAL;
using Nature.DAL.Util;
using Nature.Common;
using Nature.Model;
using Nature.Model.Test;
using System.Web.Caching;
using LEVEL = Nature.Common.Logger.LEVEL;
namespace Nature.BLL
{
    /// <summary>
    /// Every member is static, so all state lives in HttpRuntime.Cache, the Application collection
    /// and the database. That state is therefore shared by every request and background caller in
    /// the application domain, and a change made by one caller is seen by all the others.
    /// </summary>
    public class TestController
    {
        /// <summary>
        /// Taken inside InitTest around the loading of arrangement, paper and per-student data.
        /// Only one thread at a time can fill those cache entries, although the Application flag
        /// check that comes before the lock runs unlocked.
        /// </summary>
        private static object syncInitTest = new object();
        private static object synPaperRandom = new object();
        /// <summary>
        /// Taken by BuildAnswerSheet, so two batch recycles never run their loops over arrangements
        /// and students at the same time, even when they are for different papers.
        /// </summary>
        private static object syncBuildAnswer = new object();
        /// <summary>
        /// 首先在Global.asax.cs文件中启动初始化，主要方式是LoginTest；运行中发现没有初始化的内容，则再次初始化。
        /// </summary>
        /// <returns></returns>
        public static bool InitTest(int paperID, int testArrangeID)
        {
            // Start time of the call, used only to log how long the whole initialisation took once
            // the Application flag is set to true.
            DateTime dtBegin = DateTime.Now;
            // When called from a request, the current context and the temp folder path are stored
            // for later use. When there is no request, for example on a background thread, the
            // code below depends on a context stored by an earlier call, and
            // BLLUtil.CurrentContext must already be set.
            if (HttpContext.Current != null)
            {
                BLLUtil.CurrentContext = HttpContext.Current;
                PROBLEMLoader.MapPaths = HttpContext.Current.Server.MapPath("~/Temp");
            }
            TimeSpan tsElapsed;
            // Two Application entries per arrangement act as a progress flag.
            // "TestAlreadyInit_{id}" is true when done and false while loading, and
            // "TestAlreadyInitStart_{id}" holds the load start time. Example: the flag is false
            // and the load started 30 seconds ago, so the call returns false at once instead of
            // waiting for the lock.
            if (BLLUtil.CurrentContext.Application["TestAlreadyInit_" + testArrangeID] != null)
            {
                bool alreadyInit = Convert.ToBoolean(BLLUtil.CurrentContext.Application["TestAlreadyInit_" + testArrangeID]);
                DateTime dtStart = Convert.ToDateTime(BLLUtil.CurrentContext.Application["TestAlreadyInitStart_" + testArrangeID]);
                TimeSpan tsSpend = DateTime.Now - dtStart;
                // A completed load is never repeated by this method. Callers that need fresh data
                // must clear the Application flag or the cache entries themselves.
                if (alreadyInit)
                {
                    return true;
                }
                else if (tsSpend.TotalSeconds <= 120)
                {
                    //尚未初始化完成，且未超过120秒，本次请求直接返回。
                    return alreadyInit;
                }
                //考试初始化超过120秒，则可能出异常了没有完成，只能再次重新初始化了。
            }
            // The flag is set to false and the start time is stamped before the lock is taken.
            // Requests that arrive while this thread waits for, or holds, syncInitTest therefore
            // see an in-progress load and return false within the 120 second window instead of
            // queueing up.
            BLLUtil.CurrentContext.Application.Lock();
            BLLUtil.CurrentContext.Application["TestAlreadyInit_" + testArrangeID] = false;
            BLLUtil.CurrentContext.Application["TestAlreadyInitStart_" + testArrangeID] = DateTime.Now;
            BLLUtil.CurrentContext.Application.UnLock();

            // Everything that fills the cache for this arrangement runs under one process-wide
            // lock. A second arrangement initialising at the same moment waits for the first to
            // finish.
            lock (syncInitTest)
            {
                // The cached arrangement entry serves as the marker that both the arrangement and
                // its paper were loaded. If it is still in the cache, both LoadArrange and
                // LoadTestPaper are skipped, even if the paper entries have expired on their own.
                if (HttpRuntime.Cache.Get("TestArrange_" + testArrangeID) == null)
                {
                    int userid = 0;
                    // The user ID is used only in the log line. On a thread without a session, the
                    // conversion throws, the exception is swallowed and the ID stays 0, so
                    // initialisation can still run from a background thread.
                    try
                    {
                        userid = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Session异常");
                    }
                    Logger.Log(LEVEL.INFO, "InitTest", "1载入试卷信息[userid:"+userid+"]");
                    // The arrangement and setting are cached first. Most of the code below reads
                    // them back through CacheManager (GetCache_TestSetting, GetCache_TestArrange)
                    // rather than from the database.
                    LoadArrange(paperID, testArrangeID);
                    LoadTestPaper(paperID);
                    
                }
                Logger.Log(LEVEL.INFO, "InitTest" + System.Threading.Thread.CurrentContext.ContextID, "2初始化开始");
                // The roster comes from the cache, and the stored problem orders of all students
                // in the arrangement are read in one query. The per-student loop below then
                // filters this table in memory instead of calling the database once per student.
                Dictionary<int, TestStudent> dictTS = CacheManager.GetCache_TestStudents(testArrangeID);
                DataTable dtPaperStudentProblems = TestPaperStudentsService.GetStudentProblemOrderV2(testArrangeID);
                Logger.Log(LEVEL.INFO, "InitTest", "3" + "载入学生名单");
                TestSetting ts = CacheManager.GetCache_TestSetting(paperID);
                // Counts the students processed. It is published as
                // "InitTest_Progress_{arrangeID}" so that a progress page can show how far the
                // load has come.
                int loadedResultsCount = 0; //载入成绩表的学生人数。
                // Mode 0 uses the shared paper, so each student only needs a problem order and an
                // answer sheet. All answers for the paper are fetched in a single query and split
                // per student by LoadAnswerSheet.
                if (ts.TestMode == 0)
                {
                    DataTable dtAnswers = AnswerSheetService.GetAnswersByPaperID(paperID);
                    Logger.Log(LEVEL.INFO, "TestController", "4载入学生已有答案");
                    TestArrange arrange = CacheManager.GetCache_TestArrange(testArrangeID);
                    TimeSpan testDuration = arrange.TestEndTime - arrange.TestBeginTime;
                    // Students are preloaded only for arrangements shorter than five hours.
                    // Example: 09:00 to 11:00 gives 2 hours, so every student is prepared now; a
                    // window running over several days skips this block and leaves loading to
                    // later calls.
                    if (testDuration.TotalHours < 5)
                    {//提交答卷时，需要批量处理大量学生的数据，因此到这里预先做好相关初始化。
                        foreach (TestStudent k in dictTS.Values)
                        {
                            // Missing user names are filled from the user cache. UserName is later
                            // used as the answer sheet's StudentId when the sheet is saved, so it
                            // must not stay empty.
                            if (string.IsNullOrEmpty(k.UserName) || string.IsNullOrEmpty(k.ChineseName))
                            {
                                USERINFO ui = CacheManager.GetCache_UserInfo(k.StudentUserID);
                                k.UserName = ui.Name;
                                k.ChineseName = ui.ChineseName;
                            }
                            // The stored order is taken only when exactly one row matches the
                            // student and the student's own ProblemOrder is empty. With no row,
                            // LoadAnswerSheet generates a new order; with duplicate rows the field
                            // is left empty.
                            DataRow[] drs = dtPaperStudentProblems.Select("StudentUserID=" + k.StudentUserID );
                            if (string.IsNullOrEmpty(k.ProblemOrder) && drs.Length == 1)
                            {
                                k.ProblemOrder = DBUtil.DB2Value(drs[0]["ProblemIDs"], "").ToString();
                            }
                            // Must run before the next line. LoadAnswerSheet puts
                            // "ProblemOrder:{arrange}:{student}" into the cache, and
                            // GetCache_ProblemOrder then reads it to set the student's problem
                            // count.
                            LoadAnswerSheet(paperID, k, dtAnswers);
                            k.TotalProblems = CacheManager.GetCache_ProblemOrder(k.TestArrangeID, k.StudentUserID).Count;
                            loadedResultsCount++;
                            // Every 50 students the progress entry is refreshed and the thread
                            // sleeps for 1 ms. Example: 120 students publish 50 and 100 here, and
                            // the final 120 is published after the loop.
                            if ((loadedResultsCount % 50) == 0)
                            {
                                HttpRuntime.Cache.Insert("InitTest_Progress_" + testArrangeID, loadedResultsCount);
                                Thread.Sleep(1);
                            }
                        }
                        HttpRuntime.Cache.Insert("InitTest_Progress_" + testArrangeID, loadedResultsCount);
                        Thread.Sleep(1);
                    }
                }
                else if (ts.TestMode > 0 && CacheManager.GetCache_TestArrange(testArrangeID).IsFreeTimeStart == 0)
                {
                    bool hasDefault = false; //是否添加过默认值。
                    int expireCount = 0;      //已经过期的试卷个数。
                    // Counts students whose cached problem order is missing. The count stops once
                    // it passes 10, since one more missing entry than that already decides the
                    // outcome.
                    foreach (TestStudent k in dictTS.Values)
                    {
                        if (HttpRuntime.Cache.Get(string.Format("ProblemOrder:{0}:{1}", testArrangeID, k.StudentUserID)) == null)
                        {//检查是否已经过期，过期的话，需要重新加载。
                            expireCount++;
                            // More than 10 missing entries (the eleventh) is taken to mean that
                            // the whole arrangement's cache has expired. With 10 or fewer missing,
                            // no bulk reload is done here.
                            if (expireCount > 10)
                            {//如果已经超过10个考生过期，则认为全部过期了，需要重新加载试卷。
                                break;
                            }
                        }
                    }
                    DataTable dtAnswers = null;
                    // The bulk answer table is kept under "table_answersheet_cache_{paperID}" with
                    // a 30 minute sliding expiry, so that later calls in this window can find the
                    // table without querying again.
                    if (expireCount > 10)
                    {
                        hasDefault = true;
                        dtAnswers =  AnswerSheetService.GetAnswersByPaperID(paperID);
                        string cacheKey = "table_answersheet_cache_" + paperID;
                        HttpRuntime.Cache.Insert(cacheKey, dtAnswers, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
                        Logger.Log(LEVEL.INFO, "TestController", "4载入学生已有答案,paperID:"+paperID);
                    }
                    else
                    {
                        string cacheKey = "table_answersheet_cache_" + paperID;
                        dtAnswers = HttpRuntime.Cache.Get(cacheKey) as DataTable;
                    }
                    // True only after the full reload above. The per-student loop then rebuilds
                    // private papers, problem orders and answer sheets for the whole roster.
                    if (hasDefault)
                    {
                        // The paper design is read once and passed to CreateRandomPaper for every
                        // student who still needs a private paper, instead of being read again for
                        // each student.
                        PAPERDESIGN pd = PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
                        foreach (TestStudent k in dictTS.Values)
                        {
                            // Mode 1 only writes to the console. In this loop no private paper or
                            // problem count is prepared for mode 1 students; only names and answer
                            // sheets are loaded for them.
                            if (ts.TestMode == 1)
                            {
                                Console.WriteLine("随机试卷组");
                            }
                            else if (ts.TestMode > 1)
                            {
                                string probIDs = string.Empty;
                                // The database decides whether the student already has a generated
                                // paper. If not, a random one is created from the setting and
                                // design; if so, the stored XML is reused. Either way the same
                                // paper XML ends up on the TestStudent.
                                if (!TestPaperStudents.HasPrivatePaper(paperID, k.StudentUserID))
                                {
                                    Logger.Log(LEVEL.WARN, "TestController.InitTest", string.Format("DB判断学生没有随机试卷，执行CreateRandomPaper。paperID:{0},studentUserID:{1}", paperID, k.StudentUserID));
                                    probIDs = StudentPaperCreator.CreateRandomPaper(paperID, k.StudentUserID, ts, pd);
                                }
                                else
                                {
                                    probIDs = TestPaperStudents.GetStudentPaperProblem(paperID, k.StudentUserID);
                                }
                                // The paper XML is put on the cached TestStudent before
                                // GetCache_StudentPaperProblems is called with that object, so the
                                // student's paper can be built from memory rather than fetched
                                // again.
                                k.HasPrivatePaper = 1;
                                k.PrivatePaperProblems = probIDs;
                                // Its return value is not used; it is called so that the student's
                                // problem dictionary and structure are in the cache before the
                                // problem order is read on the next line.
                                CacheManager.GetCache_StudentPaperProblems(paperID, k);
                                List<int> lstPids = CacheManager.GetCache_ProblemOrder(k.TestArrangeID, k.StudentUserID);
                                k.TotalProblems = lstPids.Count;                       
                            }
                            
                            if (string.IsNullOrEmpty(k.UserName) || string.IsNullOrEmpty(k.ChineseName))
                            {
                                USERINFO ui = CacheManager.GetCache_UserInfo(k.StudentUserID);
                                k.UserName = ui.Name;
                                k.ChineseName = ui.ChineseName;
                            }

                            if (hasDefault)
                            {
                                // Builds the problem order and answer sheet from the bulk table.
                                // GetCache_AnswerSheet is then called so the answer sheet entry is
                                // read through the cache manager as well.
                                LoadAnswerSheet(paperID, k, dtAnswers);
                                CacheManager.GetCache_AnswerSheet(paperID, k.StudentUserID);
                            }
                            // In this branch progress is published after every student, not in
                            // steps of 50. Each student therefore adds one cache insert and a 1 ms
                            // sleep.
                            loadedResultsCount++;
                            HttpRuntime.Cache.Insert("InitTest_Progress_" + testArrangeID, loadedResultsCount);
                            Thread.Sleep(1);
                        }
                    }
                    else
                    {
                        Logger.Log(LEVEL.INFO, "InitTest", string.Format("初始化考试，不需要加载学生随机试卷及答案。paperID:" + paperID));
                    }
                }
                // The final progress value is the roster size, not the number of students actually
                // loaded, so a progress display reaches 100% even when a branch loaded nobody.
                HttpRuntime.Cache.Insert("InitTest_Progress_" + testArrangeID, dictTS.Count);
                Thread.Sleep(2);
            }
            tsElapsed = DateTime.Now - dtBegin;
            Logger.Log(LEVEL.INFO, "InitTest", string.Format("初始化考试[{0}]完成,用时:{1}毫秒", paperID.ToString() + "_" + testArrangeID.ToString(), tsElapsed.TotalMilliseconds));
            // The flag becomes true only after all the work above. If an exception escapes
            // earlier, the flag stays false, and after 120 seconds a later call is allowed to
            // start the load again.
            BLLUtil.CurrentContext.Application.Lock();
            BLLUtil.CurrentContext.Application["TestAlreadyInit_" + testArrangeID] = true;
            BLLUtil.CurrentContext.Application.UnLock();
            return true;
            
        }

        /// <summary>
        /// 从学生已订正答案表中加载学生订正信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        internal static List<int> LoadProblemRevisal(int arrangeID,int studentUserID)
        {
            // Finds the problems a student still has to revise. A problem needs revision when its
            // original score is missing or not equal to the full mark, and no revision result has
            // reached the full mark either. The list is cached for 50 minutes and returned.
            Dictionary<int, ProblemCache> problems = null;
            int paperID = CacheManager.GetCache_TestArrange(arrangeID).PaperID;
            // Three sources are read: the final results, the revision results stored so far, and
            // the student's current answer rows.
            List<AnswerCache> oriResults = AnswerSheetService.GetTestResults(paperID, studentUserID );
            List<AnswerCache> resultsList = AnswerSheetService.GetTestResults_Revisal(paperID, studentUserID);
            Dictionary<int, AnswerCache> study = AnswerSheetService.GetAnswers(paperID, studentUserID);
            
            Dictionary<int, AnswerCache> orignAnswers = new  Dictionary<int, AnswerCache>();
            // With no final results every problem counts as needing revision, since the dictionary
            // stays empty. A duplicate ProblemID among the results would make Add throw.
            if (oriResults == null || oriResults.Count == 0)
            {
                Logger.Log(LEVEL.INFO, "TestController.LoadProblemRevisal", "不明原因，无法加载学生answers");
            }
            else
            {
                foreach (AnswerCache ac in oriResults)
                {
                    orignAnswers.Add(ac.ProblemID, ac);
                }
            }
            // Mode 0 or below uses the shared paper and higher modes use the student's private
            // paper, the same choice made by CommitTest2 and BuildAnswerSheetFromCache.
            if (CacheManager.GetCache_TestSetting(paperID).TestMode <= 0)
            {
                problems = CacheManager.GetCache_PaperProblems(paperID);
            }
            else
            {
                problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
            }

            // Every ID in the student's order must be present in the problem dictionary; an ID
            // missing from the paper makes the indexer throw KeyNotFoundException.
            List<int> problemOrder = CacheManager.GetCache_ProblemOrder(arrangeID, studentUserID);
            List<int> needRevisal= new List<int>();
            foreach (int pid in problemOrder)
            {
                ProblemCache pc = problems[pid];
                bool needRevisalProblem = false;
                if (orignAnswers.ContainsKey(pid))
                {
                    // Anything other than the full mark counts as needing revision, including
                    // partial credit. Example: mark 5 and original score 3 means the problem needs
                    // revision.
                    if (Convert.ToDecimal(orignAnswers[pid].Score) != pc.Mark)
                    {
                        needRevisalProblem = true; 
                    }
                }
                else
                {
                    needRevisalProblem = true;
                }
                AnswerCache revised = resultsList.Find(ac => ac.ProblemID == pid);
                // A revision result can clear the flag only by reaching the full mark. Example:
                // mark 5, revision score 5 means no revision is needed; revision score 3, or no
                // revision row, means it is still needed.
                if (needRevisalProblem)
                {
                    if (revised!=null)
                    {
                        if (Convert.ToDecimal(revised.Score) != pc.Mark)
                        {
                            needRevisalProblem = true;
                        }
                        else
                        {
                            needRevisalProblem = false;
                        }
                    }
                    else
                    {
                        needRevisalProblem = true;
                    }
                    
                }

                if (needRevisalProblem)
                {
                    needRevisal.Add(pc.ProblemID);
                }
            }
            foreach (KeyValuePair<int, AnswerCache> kv in orignAnswers)
            {
                AnswerCache sac = kv.Value;
                if (study.ContainsKey(kv.Key))
                {
                    sac.Value = study[kv.Key].Value;
                    sac.ValueText = study[kv.Key].ValueText;
                    sac.Comments = study[kv.Key].Comments;
                }
            }
            // Cached as "ProblemRevisal:{arrange}:{student}" with a 50 minute sliding expiry.
            // CommitRevisal removes this key after a revision is committed.
            string cacheKey = String.Format("ProblemRevisal:{0}:{1}", arrangeID, studentUserID);
            HttpRuntime.Cache.Insert(cacheKey, needRevisal, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));

            Logger.Log(LEVEL.WARN, "TestController.LoadProblemRevisal", "检测到考生paperID:" + paperID + "studentUserID:" + studentUserID + "有" + needRevisal.Count + "小题需要订正！");
            return needRevisal;
        }
        #region load from Cache
        public static void LoadArrange(int paperID, int arrangeID)
        {
            try
            {
                // Both entries are cached as NotRemovable, so memory pressure does not evict them,
                // but the 30 minute sliding expiry still removes them when unused. The arrangement
                // entry is also the "already loaded" marker checked in InitTest.
                TestArrange arrange = TestArrangeManager.GetTestArrangeByID(arrangeID);
                HttpRuntime.Cache.Insert("TestArrange_" + arrangeID, arrange, null, DateTime.MaxValue, TimeSpan.FromMinutes(30), CacheItemPriority.NotRemovable, null);
                TestSetting ts = TestSettingManager.GetTestSetting(paperID);
                HttpRuntime.Cache.Insert("TestSetting_" + paperID, ts, null, DateTime.MaxValue, TimeSpan.FromMinutes(30), CacheItemPriority.NotRemovable, null);
            }
            catch (Exception err)
            {
                Logger.Log(LEVEL.INFO, "TestController.LoadArrange", "错误:" + err.Message + err.StackTrace);
                throw err;
            }
        }
        /// <summary>
        /// 载入试卷信息
        /// </summary>
        /// <param name="paperID"></param>
        public static void LoadTestPaper(int paperID)
        {
            // Parses the paper's problem XML into one ProblemCache per problem, keyed by
            // ProblemID, plus one entry per group keyed by the negative group ID. It also builds a
            // PaperObject tree of partitions, groups and problems. Both are cached for 30 minutes,
            // sliding.
            DateTime dtBegin = DateTime.Now;
            // Paper 0, an unknown paper or an empty problem list return without caching anything,
            // so a later cache read for this paper finds nothing.
            if (paperID == 0)
            {
                return;
            }
            PAPER paper = PaperManager.GetPaper(paperID);
            if (paper == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(paper.Problems))
            {
                Logger.Log(LEVEL.INFO, "LoadTestPaper", "找不到试卷的Problems，试卷paperID:" + paperID);
                return;
            }
            XmlDocument doc = new XmlDocument();
            // The XML must have a root element with PROBLEMS/PROBLEM children and optional
            // GROUPS/GROUP children; malformed XML makes LoadXml throw out of this method.
            doc.LoadXml(paper.Problems);

            XmlNodeList problems = doc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
            Dictionary<int, ProblemCache> dicProblems = new Dictionary<int, ProblemCache>();
            PaperObject paperObj = new PaperObject(paperID);
            foreach (XmlNode node in problems)
            {
                ProblemCache cache = new ProblemCache();
                // SID defaults to "0" when the attribute is absent.
                cache.SID = "0";
                if (node.Attributes["SID"] != null)
                {
                    cache.SID = node.Attributes["SID"].Value;
                }

                // ID, INDEX and MARK (and GROUPID below) are required. A missing attribute gives a
                // NullReferenceException, and a non-numeric value gives a FormatException, and
                // either stops the whole paper load.
                cache.ProblemID = Convert.ToInt32(node.Attributes["ID"].Value);
                cache.Index = Convert.ToInt32(node.Attributes["INDEX"].Value);
                cache.Mark = Convert.ToDecimal(node.Attributes["MARK"].Value);
                // LIMITEDTIME is optional and becomes 0 when absent.
                if (node.Attributes["LIMITEDTIME"] == null)
                {
                    cache.LimitedTime = 0;
                }
                else
                {
                    cache.LimitedTime = Convert.ToInt32(node.Attributes["LIMITEDTIME"].Value);
                }
                // The whole problem XML is passed with each text, so ProcessImageURL has the
                // problem's context when it rewrites image references in the main text, subs, keys
                // and description.
                cache.Main = PROBLEMLoader.ProcessImageURL(node["QUESTION"]["MAIN"].InnerText, node.OuterXml);
                List<string> subs = new List<string>();
                XmlNodeList nodeSubs = node.SelectNodes("QUESTION/SUBS/SUB");
                List<double> subPoints = new List<double>();
                foreach (XmlNode nodeSub in nodeSubs)
                {
                    subs.Add(PROBLEMLoader.ProcessImageURL(nodeSub.InnerText, node.OuterXml));
                    // POINTS on a sub is optional, so SubPoints can end up shorter than Subs.
                    // BuildAnswerSheetFromCache uses per-option points only when both lists have
                    // the same length.
                    if (nodeSub.Attributes.GetNamedItem("POINTS") != null)
                    {
                        subPoints.Add(Convert.ToDouble(nodeSub.Attributes["POINTS"].Value));
                    }
                }
                cache.Subs = subs;
                cache.SubPoints = subPoints;
                //操作题的附件和标准附件
                try
                {
                    // Attachment and key-attachment XML is kept verbatim for operation problems.
                    // Errors here are only logged, so the rest of the problem still loads.
                    if (node["QUESTION"]["ATTACHMENTS"] != null)
                    {
                        cache.Attachments = node["QUESTION"]["ATTACHMENTS"].OuterXml;
                    }
                    if (node["KEYATTACHMENTS"] != null)
                    {
                        cache.KeyAttachments = node["KEYATTACHMENTS"].OuterXml;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LEVEL.INFO, "LoadTestPaper", "操作题,读取附件，异常错误。" + ex.Message + ex.StackTrace);
                }
                //试卷中的评分规则是不需要保存到数据库的，这个是运行时动态产生的。
                try
                {
                    // Rules are kept as raw XML strings, one per RULE element, and an error is
                    // only logged.
                    XmlNodeList nodeRules = node.SelectNodes("RULES/RULE");
                    List<string> rules = new List<string>();
                    foreach (XmlNode ruleNode in nodeRules)
                    {
                        rules.Add(ruleNode.OuterXml);
                    }
                    cache.Rules = rules;
                }
                catch (Exception ex)
                {
                    Logger.Log(LEVEL.INFO, "LoadTestPaper", "操作题读取评分规则，异常错误。" + ex.Message + ex.StackTrace);
                }

                // TYPE must be an integer. It selects how the answer is scored later, for example
                // fill-in against one key per blank.
                cache.Type = Convert.ToInt32(node["TYPE"].InnerText);
                XmlElement eleExt = node["EXT"];
                // If EXT names a FeaturePartitionID, the partition is taken from it. Otherwise the
                // first partition found for the problem in the database is used. If that lookup is
                // empty as well, PartitionID keeps its default and PartitionExt stays unset.
                if (eleExt != null)
                {
                    if (eleExt.HasAttribute("FeaturePartitionID"))
                    {
                        cache.PartitionID = Convert.ToInt32(eleExt.Attributes["FeaturePartitionID"].Value);
                        cache.PartitionName = eleExt.Attributes["FeaturePartitionName"].Value;
                        cache.PartitionExt = new PartitionExt(eleExt.OuterXml);
                    }
                    else
                    {
                        List<FEATUREPARTITION> lst = FEATUREPARTITIONManager.GetFeaturePartitionsByProIDs(cache.ProblemID.ToString());
                        if (lst.Count > 0)
                        {
                            FEATUREPARTITION fp = lst[0];
                            cache.PartitionID = fp.FeaturepartitionID;
                            cache.PartitionName = fp.Name;
                            cache.PartitionExt = new PartitionExt(fp.ExtProperties);
                            Logger.Log(LEVEL.INFO, "LoadTestPaper", "未知题型,从PROBLEM表查询题目指标值对应的题型。problemID:" + cache.ProblemID);
                        }
                        else
                        {
                            Logger.Log(LEVEL.INFO, "LoadTestPaper", "未知题型,从PROBLEM表也没有查到题型。problemID:" + cache.ProblemID);
                        }
                    }
                }
                else
                {
                    // Without EXT the name defaults to "选择". It is replaced only when the database
                    // lookup finds a partition for the problem.
                    cache.PartitionName = "选择";
                    List<FEATUREPARTITION> lst = FEATUREPARTITIONManager.GetFeaturePartitionsByProIDs(cache.ProblemID.ToString());
                    if (lst.Count > 0)
                    {
                        FEATUREPARTITION fp = lst[0];
                        cache.PartitionID = fp.FeaturepartitionID;
                        cache.PartitionName = fp.Name;
                        cache.PartitionExt = new PartitionExt(fp.ExtProperties);
                        Logger.Log(LEVEL.INFO, "LoadTestPaper", "未知题型,从PROBLEM表查询题目指标值对应的题型。problemID:" + cache.ProblemID);
                    }
                    else
                    {
                        Logger.Log(LEVEL.INFO, "LoadTestPaper", "未知题型,从PROBLEM表也没有查到题型。problemID:" + cache.ProblemID);
                    }
                }

                // GROUPID is required; a value above 0 places the problem inside that group of its
                // partition.
                cache.GroupID = Convert.ToInt32(node.Attributes["GROUPID"].Value);
                cache.IsGroup = false;
                List<string> keys = new List<string>();
                XmlElement keyElement = node["KEY"];
                // Fill-in problems get one key per KEY/FKEY element, in document order, matching
                // the order of the blanks. All other types get a single key taken from the KEY
                // text.
                if (cache.Type == (int)QuestionType.FillBlank)
                {
                    foreach (XmlNode n in node.SelectNodes("KEY/FKEY"))
                    {
                        keys.Add(PROBLEMLoader.ProcessImageURL(n.InnerText, node.OuterXml));
                    }
                }
                else
                {
                    string key = PROBLEMLoader.ProcessImageURL(keyElement.InnerText, node.OuterXml);
                    keys.Add(key);
                }
                cache.Keys = keys;
                // Score points text is optional; when present, subjective answers are scored by
                // key phrases instead of by text similarity.
                XmlNode scorepointNode = node.SelectSingleNode("QSCOREPOINTS");
                if (scorepointNode != null)
                {
                    cache.ScorePoints = scorepointNode.InnerText;
                }
                XmlNode expNode = node.SelectSingleNode("DESCRIPTION");
                if (expNode != null)
                {
                    string exp = PROBLEMLoader.ProcessImageURL(expNode.InnerText, node.OuterXml);
                    cache.Description = exp;
                }
                cache.Outline = PROBLEMLoader.GetProblemHtmlOutLine(node.OuterXml);
                List<string> lstScripts = new List<string>();
                XmlNodeList nodeScripts = node.SelectNodes("SCRIPTS/SCRIPT");
                foreach (XmlNode n in nodeScripts)
                {
                    lstScripts.Add(n.OuterXml);
                }
                cache.Scripts = lstScripts;
                // A duplicate problem ID in the XML makes Add throw and stops the load.
                dicProblems.Add(cache.ProblemID, cache);
                // IsGroup is always false for these entries. Grouped problems are added with their
                // group ID and the partition's Serial flag; other problems go directly under their
                // partition. The problem order is later walked from this tree.
                if (!cache.IsGroup)
                {
                    if (cache.GroupID > 0)
                    {
                        paperObj.AddProblem(cache.PartitionID, cache.PartitionExt.Serial, cache.GroupID, cache.ProblemID);
                    }
                    else
                    {
                        paperObj.AddProblem(cache.PartitionID, cache.ProblemID);
                    }
                }
            }
            // Groups are stored under the negated group ID. Example: group 12 is stored under -12,
            // so it can never clash with a positive problem ID, and counts of real problems skip
            // negative keys.
            XmlNodeList groups = doc.DocumentElement.SelectNodes("GROUPS/GROUP");
            foreach (XmlNode node in groups)
            {
                ProblemCache cache = new ProblemCache();
                cache.IsGroup = true;
                cache.GroupID = Convert.ToInt32(node.Attributes["ID"].Value);
                // Group text goes through loadHtml here rather than ProcessImageURL, with the
                // group's PROBLEM element as context.
                cache.Main = PROBLEMLoader.loadHtml(node["PROBLEM"]["QUESTION"]["MAIN"].InnerText, node["PROBLEM"].OuterXml);
                List<string> subs = new List<string>();
                XmlNodeList nodeSubs = node.SelectNodes("PROBLEM/QUESTION/SUBS/SUB");
                if (nodeSubs != null)
                {
                    foreach (XmlNode nodeSub in nodeSubs)
                    {
                        subs.Add(PROBLEMLoader.loadHtml(nodeSub.InnerText, node["PROBLEM"].OuterXml));
                    }
                }
                cache.Subs = subs;
                // The member IDs are joined with a leading comma that is then removed. Example:
                // children 101 and 102 give ",101,102", which becomes "101,102".
                string probIDs = string.Empty;
                foreach (XmlNode childNode in node.SelectNodes("PROBLEMS/PROBLEM"))
                {
                    probIDs += "," + childNode.Attributes["ID"].Value;
                }
                if (probIDs.StartsWith(","))
                {
                    probIDs = probIDs.Substring(1);
                }
                cache.GroupHierarchy = probIDs;
                dicProblems.Add(cache.GroupID * -1, cache);

            }

            // The problem dictionary and the structure are cached separately under
            // "PaperProblems_{id}" and "PaperStructure_{id}", each with a 30 minute sliding
            // expiry.
            HttpRuntime.Cache.Insert("PaperProblems_" + paperID, dicProblems, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            HttpRuntime.Cache.Insert("PaperStructure_" + paperID, paperObj, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            TimeSpan ts = DateTime.Now - dtBegin;
            Logger.Log(LEVEL.WARN, "LoadTestApaper",  "载入试卷"+paperID+"到Cache,用时："+ts.TotalMilliseconds+"毫秒。");
        }

        public static void LoadStudentTestPaper(int paperID, int studentUserID)
        {
            // Passing null means the private-paper flag is taken from the database instead of from
            // a TestStudent.
            LoadStudentTestPaper(paperID, studentUserID, null);
        }
        public static void LoadStudentPaperProblemIDs( int paperID, int studentUserID)
        {
            // Reads the stored order for this paper and student. If none is stored, an order is
            // generated by GetRandomStudentProblemOrder, which also saves it. The result is cached
            // under "StudentProblemOrder:{paper}:{student}", a key based on the paper rather than
            // on the arrangement used by "ProblemOrder:".
            string storedOrder = TestPaperStudentsService.GetStudentProblemOrder(paperID, studentUserID);
            List<int> problemOrder = new List<int>();
            if (string.IsNullOrEmpty(storedOrder))
            {
                problemOrder = GetRandomStudentProblemOrder(paperID, studentUserID);
            }
            else
            {
                // Example: the stored "3,1,2" becomes [3, 1, 2]. An empty or non-numeric entry,
                // such as a trailing comma, makes Convert.ToInt32 throw.
                string[] orders = storedOrder.Split(',');
                for (int i = 0; i < orders.Length; i++)
                {
                    problemOrder.Add(Convert.ToInt32(orders[i]));
                }
            }

            string cacheKey = String.Format("StudentProblemOrder:{0}:{1}", paperID, studentUserID);
            HttpRuntime.Cache.Insert(cacheKey, problemOrder, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));
        }

        /// <summary>
        /// 加载考场考生的试卷。
        /// </summary>
        /// <param name="paperID">Paper ID</param>
        /// <param name="studentUserID">试卷使用的编号</param>
        public static void LoadStudentTestPaper(int paperID, int studentUserID, TestStudent ts)
        {
            // Builds and caches one student's paper from that student's private paper XML. When
            // the student has none, a one-problem notice paper is used instead.
            bool hasPrivatePaper = false; //是否分配个人试卷
            if (ts != null)
            {
                hasPrivatePaper = (ts.HasPrivatePaper == 1);
            }
            string problems = string.Empty; //备用的Xml for PaperProblems
            // When the TestStudent is already marked as having a private paper, its XML is used if
            // present; otherwise it is read from the database.
            if (hasPrivatePaper)//如果是特殊试卷，只有不允许跨题才不需要从DB取数据。
            {
                if (ts != null && !string.IsNullOrEmpty(ts.PrivatePaperProblems))
                {
                    problems = ts.PrivatePaperProblems;//读取存储在数据库已经生成好了的当前学生的专用试卷
                }
                else
                {
                    problems = TestPaperStudents.GetStudentPaperProblem(paperID, studentUserID);//读取存储在数据库已经生成好了的当前学生的专用试卷
                }
            }
            else
            {//如果是普通试卷，则先做判断，是否能允许加载随机试卷
                // Without the flag, the database decides. With no generated paper, the placeholder
                // notice paper below is loaded.
                hasPrivatePaper = TestPaperStudents.HasPrivatePaper(paperID, studentUserID);//判断当前学生有没有独自生成的试卷
                if (!hasPrivatePaper)
                {
                    // The placeholder has a single problem with ID -1. GetRandomProblemOrder
                    // recognises a paper whose only key is -1 and returns null instead of an
                    // order.
                    problems = "<PROBLEM SID=\"0\" ID=\"-1\" MARK =\"1\" LIMITEDTIME=\"0\" INDEX=\"1\" GROUPID=\"-1\"><TYPE><![CDATA[4]]></TYPE><QUESTION><MAIN><![CDATA[目前没有考生的试卷，请在考生管理中预生成试卷，或者考生自动登录时自动生成试卷。]]></MAIN><SUBS/></QUESTION><KEY><![CDATA[略]]></KEY><DESCRIPTION/><QIMGS/><EQUS/><EXT FeaturePartitionID=\"1\" FeaturePartitionName = \"说明\"><GROUP TYPE =\"BOOL\"><![CDATA[false]]></GROUP><SERIAL TYPE =\"BOOL\"><![CDATA[false]]></SERIAL><RANDOM TYPE=\"BOOL\"><![CDATA[false]]></RANDOM><SHAREGROUP TYPE=\"BOOL\"><![CDATA[false]]></SHAREGROUP><SEL TYPE=\"INTEGER\">0</SEL><BASICTYPE TYPE=\"INTEGER\"><![CDATA[4]]></BASICTYPE><NUMCHOICES TYPE=\"INTEGER\"><![CDATA[5]]></NUMCHOICES><NUMSEL TYPE=\"INTEGER\"><![CDATA[0]]></NUMSEL><DEFINECHOICES TYPE=\"STRING\"><![CDATA[]]></DEFINECHOICES><LOWDEDUCT TYPE=\"INTEGER\"><![CDATA[0]]></LOWDEDUCT><UPDEDUCT TYPE=\"INTEGER\"><![CDATA[0]]></UPDEDUCT><HELP TYPE=\"STRING\"><![CDATA[题下选项可能多个正确，只能选择其中最佳的一项]]></HELP></EXT></PROBLEM>";
                    problems = "<PAPER><PROBLEMS>" + problems + "</PROBLEMS><GROUPS/></PAPER>";
                }
                else
                {
                    problems = TestPaperStudents.GetStudentPaperProblem(paperID, studentUserID);
                }
            }

            // An empty XML from the database stops the load with nothing cached.
            if (string.IsNullOrEmpty(problems))
            {
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(problems);
            XmlNodeList xmlProblems = doc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");

            // This block runs only when the placeholder paper was used, because every other path
            // leaves hasPrivatePaper true. The TestStudent then records one problem and the
            // placeholder XML.
            if (!hasPrivatePaper && ts != null)
            {
                ts.TotalProblems = xmlProblems.Count;
                ts.HasPrivatePaper = 1;
                ts.PrivatePaperProblems = problems;
            }

            Dictionary<int, ProblemCache> dicProblems = new Dictionary<int, ProblemCache>();
            PaperObject paperObj = new PaperObject(paperID);
            // One PartitionExt is shared by all problems of the same partition ID. The first
            // problem's EXT values are used for every later problem in that partition.
            Dictionary<int, PartitionExt> partitionUnion = new Dictionary<int, PartitionExt>();
            foreach (XmlNode node in xmlProblems)
            {
                ProblemCache cache = new ProblemCache();
                XmlElement nodeProblem = (XmlElement)node;
                cache.ProblemID = Convert.ToInt32(node.Attributes["ID"].Value);
                cache.Index = Convert.ToInt32(node.Attributes["INDEX"].Value);
                cache.Mark = Convert.ToDecimal(node.Attributes["MARK"].Value);
                if (nodeProblem.HasAttribute("LIMITEDTIME"))
                {
                    cache.LimitedTime = Convert.ToInt32(node.Attributes["LIMITEDTIME"].Value);
                }
                // Matches tags such as <img ...>, <embed ...> or <video ...>. The problem's
                // details are fetched from the database only when such a tag is present, so
                // text-only problems need no extra query.
                Regex regex = new Regex("<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);
                string htmlMain = node["QUESTION"]["MAIN"].InnerText;

                Nature.Model.PROBLEM pm = null;
                string details = string.Empty;
                // Example: a main text containing "<img src=...>" triggers a GetProblem call, and
                // its Details are the context for rewriting the URLs.
                if (regex.Matches(htmlMain).Count > 0)
                {
                    pm = PROBLEMManager.GetProblem(cache.ProblemID);
                    if (pm != null)
                    {
                        details = pm.Details;
                    }
                    htmlMain = PROBLEMLoader.ProcessImageURL(htmlMain, details);
                }
                cache.Main = htmlMain;
                List<string> subs = new List<string>();
               
                foreach (XmlNode nodeSub in node.SelectNodes("QUESTION/SUBS/SUB"))
                {
                    string subHTML = nodeSub.InnerText;
                    if (regex.Matches(subHTML).Count > 0)
                    {
                        // The details are fetched at most once per problem and reused for the
                        // subs, unless the first lookup returned nothing.
                        if (string.IsNullOrEmpty(details))
                        {
                            pm = PROBLEMManager.GetProblem(cache.ProblemID);
                            if (pm != null)
                            {
                                details = pm.Details;
                            }
                        }
                        subHTML = PROBLEMLoader.ProcessImageURL(subHTML, details);
                    }

                    subs.Add(subHTML);
                }
                cache.Subs = subs;

                cache.Type = Convert.ToInt32(node["TYPE"].InnerText);
                XmlElement extNode = node["EXT"];
                // Unlike LoadTestPaper, EXT and its FeaturePartitionID and FeaturePartitionName
                // attributes are required here; missing ones throw a NullReferenceException.
                cache.PartitionID = Convert.ToInt32(extNode.Attributes["FeaturePartitionID"].Value);
                cache.PartitionName = extNode.Attributes["FeaturePartitionName"].Value;
                PartitionExt partition = null;
                if (partitionUnion.ContainsKey(cache.PartitionID))
                {
                    cache.PartitionExt = partitionUnion[cache.PartitionID];
                }
                else
                {
                    partition = new PartitionExt();
                    // Each EXT child element must exist. The boolean ones must read "true" or
                    // "false", and the numeric ones must be integers, or the conversion throws.
                    partition.Group = Convert.ToBoolean(extNode.SelectSingleNode("GROUP").InnerText);
                    partition.Serial = Convert.ToBoolean(extNode.SelectSingleNode("SERIAL").InnerText);
                    partition.Random = Convert.ToBoolean(extNode.SelectSingleNode("RANDOM").InnerText);
                    partition.ShareGroup = Convert.ToBoolean(extNode.SelectSingleNode("SHAREGROUP").InnerText);
                    partition.Sel = Convert.ToInt32(extNode.SelectSingleNode("SEL").InnerText);
                    partition.BasicType = Convert.ToInt32(extNode.SelectSingleNode("BASICTYPE").InnerText);
                    partition.Numchoices = Convert.ToInt32(extNode.SelectSingleNode("NUMCHOICES").InnerText);
                    partition.Definechoices = extNode.SelectSingleNode("DEFINECHOICES").InnerText;
                    partition.Lowdeduct = Convert.ToInt32(extNode.SelectSingleNode("LOWDEDUCT").InnerText);
                    partition.Updeduct = Convert.ToInt32(extNode.SelectSingleNode("UPDEDUCT").InnerText);
                    partition.Help = extNode.SelectSingleNode("HELP").InnerText;
                    partitionUnion.Add(cache.PartitionID, partition);
                    cache.PartitionExt = partitionUnion[cache.PartitionID];
                }

                // Grouped problems are registered under their group in the structure, together
                // with the partition's Serial flag.
                cache.GroupID = Convert.ToInt32(node.Attributes["GROUPID"].Value);
                cache.IsGroup = false;
                List<string> keys = new List<string>();
                XmlElement keyElement = node["KEY"];
                // Fill-in keys are stored as raw text. Other keys get their image and equation
                // references rewritten from the problem's QIMGS and EQUS elements.
                if (cache.Type == (int)QuestionType.FillBlank)
                {
                    foreach (XmlNode n in node.SelectNodes("KEY/FKEY"))
                        keys.Add(n.InnerText);
                }
                else
                {
                    string key = keyElement.InnerText;
                    key = PROBLEMLoader.ProcessImageURL(key, node["QIMGS"], node["EQUS"]);
                    keys.Add(key);
                }
                cache.Keys = keys;
               
                XmlNode expNode = node.SelectSingleNode("DESCRIPTION");
                if (expNode != null)
                {
                    string exp = expNode.InnerText;
                    cache.Description = PROBLEMLoader.ProcessImageURL(exp, node["QIMGS"], node["EQUS"]);
                }
                cache.Outline = PROBLEMLoader.GetProblemHtmlOutLine((XmlElement)node);
                dicProblems.Add(cache.ProblemID, cache);
                if (!cache.IsGroup)
                {
                    if (cache.GroupID > 0)
                    {
                        paperObj.AddProblem(cache.PartitionID, cache.PartitionExt.Serial, cache.GroupID, cache.ProblemID);
                    }
                    else
                    {
                        paperObj.AddProblem(cache.PartitionID, cache.ProblemID);
                    }
                }
            }
            XmlNodeList groups = doc.DocumentElement.SelectNodes("GROUPS/GROUP");
            foreach (XmlNode node in groups)
            {
                ProblemCache cache = new ProblemCache();
                cache.IsGroup = true;
                cache.GroupID = Convert.ToInt32(node.Attributes["ID"].Value);
                // The group's preamble from the database is the context for rewriting group text.
                // If the group is not found, the text is kept unchanged.
                PROBLEMGROUP pm = PROBLEMGROUPManager.GetProblemGroup(cache.GroupID);
                cache.Main = node["PROBLEM"]["QUESTION"]["MAIN"].InnerText;
                if (pm != null)
                {
                    cache.Main = PROBLEMLoader.ProcessImageURL(cache.Main, pm.Preamble);
                }
                
                List<string> subs = new List<string>();
                foreach (XmlNode nodeSub in node.SelectNodes("PROBLEM/QUESTION/SUBS/SUB"))
                {
                    string subHTML = nodeSub.InnerText;
                    if (pm != null)
                    {
                        subHTML = PROBLEMLoader.ProcessImageURL(subHTML, pm.Preamble);
                    }
                    subs.Add(subHTML);
                }
                cache.Subs = subs;
                string probIDs = string.Empty;
                foreach (XmlNode childNode in node.SelectNodes("PROBLEMS/PROBLEM"))
                {
                    probIDs += "," + childNode.Attributes["ID"].Value;
                }
                if (probIDs.StartsWith(","))
                {
                    probIDs = probIDs.Substring(1);
                }
                cache.GroupHierarchy = probIDs;
                dicProblems.Add(cache.GroupID * -1, cache);

            }
            // The student's entries use the key pattern "StudentPaperProblems_{paper}_{student}"
            // and "StudentPaperStructure_{paper}_{student}", each with a 30 minute sliding expiry.
            HttpRuntime.Cache.Insert("StudentPaperProblems_" + paperID + "_" + studentUserID, dicProblems, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
            HttpRuntime.Cache.Insert("StudentPaperStructure_" + paperID + "_" + studentUserID, paperObj, null, DateTime.MaxValue, TimeSpan.FromMinutes(30));
        }

        /// <summary>
        /// 加载考场考生的试卷,如果是普通卷，则逐个遍历取出普通卷，并保存到，否则直接读取存储在数据库中的特殊试卷
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="studentPaperProblems">试卷结构XML。</param>
        /// <returns></returns>
        public static Dictionary<int, ProblemCache> LoadPaper(int paperID, string studentPaperProblems)
        {
            // Parses the given paper XML in the same shape as LoadStudentTestPaper, but makes no
            // database calls. Image references come only from each problem's QIMGS and EQUS, no
            // description is read, nothing is cached, and only the problem dictionary is returned.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(studentPaperProblems);
            XmlNodeList xmlProblems = doc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM");
            //记录试卷中每道题的单个题的具体详情
            Dictionary<int, ProblemCache> dicProblems = new Dictionary<int, ProblemCache>();
            //专门用来记录构成试卷的题目ID的
            PaperObject paperObj = new PaperObject(paperID);
            // As in LoadStudentTestPaper, the first problem of each partition supplies the shared
            // PartitionExt for all later problems in that partition.
            Dictionary<int, PartitionExt> partitionUnion = new Dictionary<int, PartitionExt>();
            foreach (XmlNode node in xmlProblems)
            {
                ProblemCache cache = new ProblemCache();
                XmlElement nodeProblem = (XmlElement)node;
                cache.ProblemID = Convert.ToInt32(node.Attributes["ID"].Value);
                cache.Index = Convert.ToInt32(node.Attributes["INDEX"].Value);
                cache.Mark = Convert.ToDecimal(node.Attributes["MARK"].Value);
                if (nodeProblem.HasAttribute("LIMITEDTIME"))
                {
                    cache.LimitedTime = Convert.ToInt32(node.Attributes["LIMITEDTIME"].Value);
                }
                cache.Main = PROBLEMLoader.ProcessImageURL(node["QUESTION"]["MAIN"].InnerText, node["QIMGS"], node["EQUS"]);
                List<string> subs = new List<string>();
                foreach (XmlNode nodeSub in node.SelectNodes("QUESTION/SUBS/SUB"))
                {
                    subs.Add(PROBLEMLoader.ProcessImageURL(nodeSub.InnerText, node["QIMGS"], node["EQUS"]));
                }
                cache.Subs = subs;

                cache.Type = Convert.ToInt32(node["TYPE"].InnerText);
                XmlElement extNode = node["EXT"];
                cache.PartitionID = Convert.ToInt32(extNode.Attributes["FeaturePartitionID"].Value);
                cache.PartitionName = extNode.Attributes["FeaturePartitionName"].Value;
                PartitionExt partition = null;
                if (partitionUnion.ContainsKey(cache.PartitionID))
                {
                    cache.PartitionExt = partitionUnion[cache.PartitionID];
                }
                else
                {
                    partition = new PartitionExt();
                    partition.Group = Convert.ToBoolean(extNode.SelectSingleNode("GROUP").InnerText);
                    partition.Serial = Convert.ToBoolean(extNode.SelectSingleNode("SERIAL").InnerText);
                    partition.Random = Convert.ToBoolean(extNode.SelectSingleNode("RANDOM").InnerText);
                    partition.ShareGroup = Convert.ToBoolean(extNode.SelectSingleNode("SHAREGROUP").InnerText);
                    partition.Sel = Convert.ToInt32(extNode.SelectSingleNode("SEL").InnerText);
                    partition.BasicType = Convert.ToInt32(extNode.SelectSingleNode("BASICTYPE").InnerText);
                    partition.Numchoices = Convert.ToInt32(extNode.SelectSingleNode("NUMCHOICES").InnerText);
                    partition.Definechoices = extNode.SelectSingleNode("DEFINECHOICES").InnerText;
                    partition.Lowdeduct = Convert.ToInt32(extNode.SelectSingleNode("LOWDEDUCT").InnerText);
                    partition.Updeduct = Convert.ToInt32(extNode.SelectSingleNode("UPDEDUCT").InnerText);
                    partition.Help = extNode.SelectSingleNode("HELP").InnerText;
                    partitionUnion.Add(cache.PartitionID, partition);
                    cache.PartitionExt = partitionUnion[cache.PartitionID];
                }

                cache.GroupID = Convert.ToInt32(node.Attributes["GROUPID"].Value);
                cache.IsGroup = false;
                List<string> keys = new List<string>();
                XmlElement keyElement = node["KEY"];
                if (cache.Type == (int)QuestionType.FillBlank)
                {
                    foreach (XmlNode n in node.SelectNodes("KEY/FKEY"))
                        keys.Add(n.InnerText);
                }
                else
                {
                    string key = keyElement.InnerText;
                    keys.Add(key);
                }
                cache.Keys = keys;
                cache.Outline = PROBLEMLoader.GetProblemHtmlOutLine((XmlElement)node);
                dicProblems.Add(cache.ProblemID, cache);
                if (!cache.IsGroup)
                {
                    if (cache.GroupID > 0)
                    {
                        paperObj.AddProblem(cache.PartitionID, cache.PartitionExt.Serial, cache.GroupID, cache.ProblemID);
                    }
                    else
                    {
                        paperObj.AddProblem(cache.PartitionID, cache.ProblemID);
                    }
                }
            }
            //绑定组题：组ID取负数作为键
            XmlNodeList groups = doc.DocumentElement.SelectNodes("GROUPS/GROUP");
            foreach (XmlNode node in groups)
            {
                ProblemCache cache = new ProblemCache();
                cache.IsGroup = true;
                cache.GroupID = Convert.ToInt32(node.Attributes["ID"].Value);
                cache.Main = PROBLEMLoader.ProcessImageURL(node["PROBLEM"]["QUESTION"]["MAIN"].InnerText, node["PROBLEM"]["QIMGS"], node["PROBLEM"]["EQUS"]);
                List<string> subs = new List<string>();
                foreach (XmlNode nodeSub in node.SelectNodes("PROBLEM/QUESTION/SUBS/SUB"))
                {
                    subs.Add(PROBLEMLoader.ProcessImageURL(nodeSub.InnerText, node["PROBLEM"]["QIMGS"], node["PROBLEM"]["EQUS"]));
                }
                cache.Subs = subs;
                string probIDs = string.Empty;
                foreach (XmlNode childNode in node.SelectNodes("PROBLEMS/PROBLEM"))
                {
                    probIDs += "," + childNode.Attributes["ID"].Value;
                }
                if (probIDs.StartsWith(","))
                {
                    probIDs = probIDs.Substring(1);
                }
                cache.GroupHierarchy = probIDs;
                dicProblems.Add(cache.GroupID * -1, cache);

            }
            return dicProblems;
        }


        public static void LoadStudentTestPaperTest1(int paperID, TestStudent ts)
        {
            // Makes sure the student has a private paper, creating a random one when the database
            // has none. It then picks one paper from the setting's PaperIDs and stores that
            // paper's shared cache entries as the student's own.
            int studentUserID = ts.StudentUserID;
            bool hasPrivatePaper = false; //是否分配个人试卷
            if (ts != null)
            {
                hasPrivatePaper = (ts.HasPrivatePaper == 1);
            }
            string problems = string.Empty; //备用的Xml for PaperProblems
            if (hasPrivatePaper)//如果是特殊试卷，只有不允许跨题才不需要从DB取数据。
            {
                if (ts != null && !string.IsNullOrEmpty(ts.PrivatePaperProblems))
                {
                    problems = ts.PrivatePaperProblems;//读取存储在数据库已经生成好了的当前学生的专用试卷
                }
                else
                {
                    problems = TestPaperStudents.GetStudentPaperProblem(paperID, studentUserID);//读取存储在数据库已经生成好了的当前学生的专用试卷
                }
            }
            else
            {//如果是普通试卷，则先做判断，是否能允许加载随机试卷
                // The database is asked only when the TestStudent is not already flagged.
                hasPrivatePaper = TestPaperStudents.HasPrivatePaper(paperID, studentUserID);//判断当前学生有没有独自生成的试卷
                if (hasPrivatePaper)
                {
                    problems = TestPaperStudents.GetStudentPaperProblem(paperID, studentUserID);
                }
                else
                {
                    //当学生发现自己没有试卷的时候，生成随机试卷
                    Logger.Log(LEVEL.WARN, "TestController.LoadStudentTestPaperTest1",
                        string.Format("DB判断学生没有随机试卷，执行CreateRandomPaper。paperID:{0},studentUserID:{1}", paperID,
                                      ts.StudentUserID));
                    // A new random paper is generated and saved when the database has none for
                    // this student.
                    problems = StudentPaperCreator.CreateRandomPaper(paperID, studentUserID,
                                                                     CacheManager.GetCache_TestSetting(paperID));
                }
            }
            TestSetting test = CacheManager.GetCache_TestSetting(paperID);
            // PaperIDs is a comma list. Example: "12,15,18" gives three candidate papers.
            string[] paperIDs = test.PaperIDs.Split(new char[] { ',' });
            // The seed is studentUserID + paperID. Example: student 1000 on paper 25 gives seed
            // 1025, so the same student always draws the same index as long as the PaperIDs list
            // stays the same.
            Random rand = new Random(studentUserID + paperID);
            int randNum = rand.Next(paperIDs.Length);
            int randomPaperID = Convert.ToInt32(paperIDs[randNum]); //根据试卷组，随机选择一套试卷

            Dictionary<int, ProblemCache> dicProblems = CacheManager.GetCache_PaperProblems(randomPaperID);
            object paperObj  = CacheManager.GetCache_PaperStructure(randomPaperID); 

            // The student's cache entries hold the very same dictionary and structure objects as
            // the chosen shared paper. A change made through one key is therefore seen through the
            // other.
            HttpRuntime.Cache.Insert("StudentPaperProblems_" + paperID + "_" + studentUserID, dicProblems, null,
                                     DateTime.MaxValue, TimeSpan.FromMinutes(30));
            HttpRuntime.Cache.Insert("StudentPaperStructure_" + paperID + "_" + studentUserID, paperObj, null,
                                     DateTime.MaxValue, TimeSpan.FromMinutes(30));
            // Only positive keys are counted, since negative keys hold groups. Example: keys 101,
            // 102 and -5 give 2 problems.
            if (!hasPrivatePaper)
            {
                int count = 0;
                foreach (int key in dicProblems.Keys)
                {
                    if (key > 0)
                    {
                        count++;
                    }
                }
                if (ts != null)
                {
                    ts.TotalProblems = count;
                    ts.HasPrivatePaper = 1;
                    ts.PrivatePaperProblems = problems;
                }
            }
        }

        /// <summary>
        /// 批量加载考场考生的名单
        /// </summary>
        /// <param name="arrangeID"></param>
        public static void LoadTestStudent(int arrangeID)
        {
            // Builds the arrangement's roster as a dictionary keyed by StudentUserID, fills in
            // group names, and caches it as "TestStudent_{arrangeID}". The entry is NotRemovable
            // with a 50 minute sliding expiry and logs its removal.
            DateTime dtBegin = DateTime.Now;
            List<TestStudent> tstudents = ExamControlManager.GetTestStudentList(arrangeID, false);
            string serverMode = ConfigManager.GetConfig("ServerMode");
            bool checkServer = false;
            // The comparison is exact and case-sensitive. Only "mirror" sets every student's
            // ServerName to "localhost".
            if ("mirror".Equals(serverMode))
            {
                checkServer = true;
            }

            Dictionary<int, TestStudent> dict = new Dictionary<int, TestStudent>();
            List<int> studentIDs = new List<int>();
            // Filling UserCode and ChineseName costs one user cache read per student and runs only
            // when "Login_CheckFromAsyncTask" is enabled; it is off by default.
            bool isCheckLoginFromAsyncTask = ConfigManager.GetBoolean("Login_CheckFromAsyncTask", false);
            foreach (TestStudent ts in tstudents)
            {
                if (checkServer)
                {
                    ts.ServerName = "localhost";
                }
                if (isCheckLoginFromAsyncTask)
                {
                    USERINFO ui = CacheManager.GetCache_UserInfo(ts.StudentUserID);
                    ts.UserCode = ui.UserCode;
                    ts.ChineseName = ui.ChineseName;
                }
                // A student listed twice in the arrangement makes Add throw and stops the load.
                dict.Add(ts.StudentUserID, ts);
                studentIDs.Add(ts.StudentUserID);
            }
            // All group memberships are read in one query; each student's rows are then filtered
            // in memory with DataTable.Select.
            DataTable dtStuGroups = GROUPUSERService.GetGroupUserByUserIDs(studentIDs);

            List<GROUPINFO> dictGroup = CacheManager.GetCache_Groups();
            foreach (TestStudent ts in tstudents)
            {
                DataRow[] drs = dtStuGroups.Select("UserID=" + ts.StudentUserID );
                List<int> groupids = new List<int>();
                foreach (DataRow dr in drs)
                {
                    groupids.Add(Convert.ToInt32(dr["GroupID"]));
                }
                // Students without any group keep whatever GroupNames the roster query gave them.
                if (groupids.Count > 0)
                {
                    string names = GROUPUSERManager.GetGroupNames(groupids, true);
                    ts.GroupNames = names;
                }
            }
            
            // The callback only logs when the entry leaves the cache. NotRemovable stops eviction
            // under memory pressure, but the sliding expiry still applies.
            HttpRuntime.Cache.Insert("TestStudent_" + arrangeID, dict, null, DateTime.MaxValue, TimeSpan.FromMinutes(50), System.Web.Caching.CacheItemPriority.NotRemovable, new CacheItemRemovedCallback(onRemoveFromCache));
            TimeSpan elapsed = DateTime.Now - dtBegin;
            Logger.Log(LEVEL.WARN, "LoadTestStudent", "用时:" + elapsed.TotalMilliseconds + "豪秒！");
        }

        /// <summary>
        /// 从缓存中加载考生名单
        /// </summary>
        /// <param name="arrangeID"></param>
        public static void LoadTestStudentFromRedis(int arrangeID)
        {
            // Builds the same roster as LoadTestStudent without the server-mode and user-info
            // steps. It is stored under "RedisTestStudents_{arrangeID}" in HttpRuntime.Cache with
            // a 30 minute sliding expiry.
            List<TestStudent> tstudents = ExamControlManager.GetTestStudentList(arrangeID, false);
            Dictionary<int, TestStudent> dict = new Dictionary<int, TestStudent>();
            List<int> studentIDs = new List<int>();
            foreach (TestStudent ts in tstudents)
            {
                dict.Add(ts.StudentUserID, ts);
                studentIDs.Add(ts.StudentUserID);
            }
            DataTable dtStuGroups = GROUPUSERService.GetGroupUserByUserIDs(studentIDs);

            List<GROUPINFO> dictGroup = CacheManager.GetCache_Groups();
            foreach (TestStudent ts in tstudents)
            {
                DataRow[] drs = dtStuGroups.Select("UserID=" + ts.StudentUserID);
                List<int> groupids = new List<int>();
                foreach (DataRow dr in drs)
                {
                    groupids.Add(Convert.ToInt32(dr["GroupID"]));
                }
                if (groupids.Count > 0)
                {
                    string names = GROUPUSERManager.GetGroupNames(groupids, true);
                    ts.GroupNames = names;
                }
            }            
            HttpRuntime.Cache.Insert("RedisTestStudents_" + arrangeID, dict, null, DateTime.MaxValue, TimeSpan.FromMinutes(30), System.Web.Caching.CacheItemPriority.NotRemovable, new CacheItemRemovedCallback(onRemoveFromCache));
        }


        public static void onRemoveFromCache(string key, object value, CacheItemRemovedReason reason)
        {
            // Logs the key and the removal reason, for example Expired after the sliding window
            // passes without use.
            Logger.Log(LEVEL.INFO, "", " 对象" + key + "被移除," + reason.ToString());
        }
        /// <summary>
        /// 根据条件动态搜索考生
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="searchParams"></param>
        public static Dictionary<int, TestStudent> LoadTestStudent(int arrangeID, Dictionary<string, string> searchParams)
        {
            // Runs a filtered roster query and returns a new dictionary each time, without caching
            // it; a duplicate student ID makes Add throw.
            List<TestStudent> tstudents = ExamControlManager.GetTestStudentList(arrangeID, false, searchParams);
            Dictionary<int, TestStudent> dict = new Dictionary<int, TestStudent>();
            foreach (TestStudent ts in tstudents)
            {
                dict.Add(ts.StudentUserID, ts);
            }
            return dict;
        }

        public static void LoadExamMessage(int arrangeID)
        {
            // Proctor messages of the arrangement, kept for 20 minutes sliding. LoginTest appends
            // new messages to this cached list.
            List<ExamMessage> lstMessage = ExamControlManager.GetExamMessageByTestArrangeID(arrangeID);
            HttpRuntime.Cache.Insert("ExamMessage_" + arrangeID, lstMessage, null, DateTime.MaxValue, TimeSpan.FromMinutes(20));
        }

        public static void LoadAnswersheet(int paperID, int studentUserID)
        {
            // Caches the student's current answers as "AnswerSheet_{paper}_{student}" for 50
            // minutes sliding.
            Dictionary<int, AnswerCache> answers = AnswerSheetService.GetAnswers(paperID, studentUserID);
            // When there are no answers, the final answer sheet is checked. If its Results are
            // already filled, the student has submitted and nothing is cached, so an empty sheet
            // cannot replace the submitted one.
            if (answers.Count == 0)
            {
                // The final sheet is looked up by the user's Name, not by the numeric ID.
                Answersheet asw = AnswerSheetService.GetAnswerSheet(paperID, CacheManager.GetCache_UserInfo(studentUserID).Name);
                string resultXml = string.Empty;
                if (asw != null)
                {
                    resultXml = asw.Results;
                }
                if (!string.IsNullOrEmpty(resultXml))
                {
                    Logger.Log(LEVEL.INFO, "错误调用，", "学员" + asw.StudentId + "已经交卷，不能再有AnswerCache");
                    return;
                }
            }

            // An empty dictionary is cached as well, for a student who has not answered and has
            // not submitted.
            HttpRuntime.Cache.Insert("AnswerSheet_" + paperID.ToString() + "_" + studentUserID.ToString(), answers, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));
        }

       
        /// <summary>
        /// 初始化试卷的时候，从批量读取的信息中，获取试卷，得到值。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="ts"></param>
        /// <param name="dtAnswersheets"></param>
        private static void LoadAnswerSheet(int paperID, TestStudent ts, DataTable dtAnswersheets)
        {
            // Used by InitTest. It first makes sure a problem order is cached for the student,
            // then builds the answer sheet from the preloaded table. The order must exist first,
            // because later steps read it from the cache.
            string cacheKey = String.Format("ProblemOrder:{0}:{1}", ts.TestArrangeID, ts.StudentUserID);
            if (HttpRuntime.Cache.Get(cacheKey) == null)
            {
                List<int> problemOrder = new List<int>();
                // A stored order string is parsed as given. An empty one is generated and saved
                // through GetRandomProblemOrder.
                if (string.IsNullOrEmpty(ts.ProblemOrder))
                {
                    problemOrder = GetRandomProblemOrder(ts.TestArrangeID, ts.StudentUserID);
                }
                else
                {
                    string[] orders = ts.ProblemOrder.Split(',');
                    for (int i = 0; i < orders.Length; i++)
                    {
                        problemOrder.Add(Convert.ToInt32(orders[i]));
                    }
                }
                HttpRuntime.Cache.Insert(cacheKey, problemOrder, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));
            }


            //答卷已经载入
            if (HttpRuntime.Cache.Get("AnswerSheet_" + paperID.ToString() + "_" + ts.StudentUserID.ToString()) != null)
            {
                return;
            }
            // Only the rows of this student are taken from the paper-wide table loaded once by
            // InitTest.
            DataRow[] drs = dtAnswersheets.Select("studentUserID=" + ts.StudentUserID);
            Dictionary<int, AnswerCache> answers = new Dictionary<int, AnswerCache>();
            if (drs.Length > 0)
            {
                foreach (DataRow drAnswer in drs)
                {
                    AnswerCache ac = new AnswerCache();
                    ac.PaperID = Convert.ToInt32(drAnswer["PaperID"]);
                    ac.ProblemID = Convert.ToInt32(drAnswer["ProblemID"]);
                    ac.StudentUserID = Convert.ToInt32(drAnswer["STUDENTUSERID"]);
                    ac.StudentUserName = drAnswer["STUDENTUSERNAME"].ToString();
                    ac.Type = Convert.ToInt32(drAnswer["TYPE"]);
                    ac.Value = Convert.ToString( DBUtil.DB2Value(drAnswer["Value"], ""));
                    ac.ValueText = Convert.ToString(DBUtil.DB2Value(drAnswer["VALUETEXT"], ""));
                    ac.Score = Convert.ToDouble(DBUtil.DB2Value(drAnswer["SCORE"], 0));
                    ac.Scored = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Scored"], 0));
                    ac.Right = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Right"], 0));
                    ac.Timespend = Convert.ToInt32(DBUtil.DB2Value(drAnswer["TimeSpend"], 0));
                    ac.Index = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Index"], 0));
                    ac.Marked = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Marked"], 0));
                    ac.Comments = DBUtil.DB2Value(drAnswer["Comments"], 0).ToString();
                    ac.LastUpdated = Convert.ToDateTime(DBUtil.DB2Value(drAnswer["LastUpdated"], DateTime.Now));
                    // Rows from the database are marked as saved, so they are not treated as
                    // pending writes.
                    ac.IsSaved = true;
                    answers.Add(ac.ProblemID, ac);

                    // The same dictionary is inserted again after each row; the entry ends up
                    // holding every row of the student.
                    HttpRuntime.Cache.Insert("AnswerSheet_" + paperID.ToString() + "_" + ts.StudentUserID.ToString(), answers, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));

                }
            }
            else
            {
                // With no rows, an empty dictionary is cached so the next call takes the early
                // return above instead of reading the table again.
                HttpRuntime.Cache.Insert("AnswerSheet_" + paperID.ToString() + "_" + ts.StudentUserID.ToString(), answers, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));
            }
        }

        public static void AnswerSheetRemovedCallback(String k, Object v, CacheItemRemovedReason r)
        {
            // Only removals caused by expiry are handled; any other removal reason does nothing.
            if (CacheItemRemovedReason.Expired == r)
            {
                string[] keys=k.Split('_');
                if ("AnswerSheet".Equals(k[0]))
                {
                    int paperID = Convert.ToInt32(k[0]);
                    int arrangeID = Convert.ToInt32(k[1]);
                    Dictionary<int, AnswerCache> dictAnswers= v as Dictionary<int, AnswerCache>;
                    foreach (KeyValuePair<int, AnswerCache> kv  in dictAnswers)
                    {
                        if (kv.Value.IsSaved)
                        {
                            break;
                        }
                    }
                }
            }
        }

        #endregion
        #region Get Test Results (Problem Order,AnswerSheet)

        public static void LoadProblemOrder(int TestArrangeID, int studentUserID)
        {
            // The arrangement must already be cached, since its PaperID is used to read the stored
            // order for this student.
            string storedOrder = TestPaperStudentsService.GetStudentProblemOrder(CacheManager.GetCache_TestArrange(TestArrangeID).PaperID, studentUserID);
            List<int> problemOrder = new List<int>();
            // With no stored order, a new one is generated (and saved by GetRandomProblemOrder);
            // otherwise the comma list is parsed.
            if (string.IsNullOrEmpty(storedOrder))
            {
                problemOrder = GetRandomProblemOrder(TestArrangeID, studentUserID);
                Logger.Log(LEVEL.WARN, "调试LoadProblemOrder", "GetRandomProblemOrder，arrangeID：" + TestArrangeID + ",studentUserID:" + studentUserID + ",ProblemOrderStr:" + storedOrder);
            }
            else
            {
                Logger.Log(LEVEL.DEBUG, "调试LoadProblemOrder", "arrangeID：" + TestArrangeID + ",studentUserID:" + studentUserID + ",ProblemOrderStr:" + storedOrder);
                string[] orders = storedOrder.Split(',');
                for (int i = 0; i < orders.Length; i++)
                {
                    problemOrder.Add(Convert.ToInt32(orders[i]));
                }
            }

            // The key uses the arrangement ID, not the paper ID, and has a 50 minute sliding
            // expiry.
            string cacheKey = String.Format("ProblemOrder:{0}:{1}", TestArrangeID, studentUserID);
            HttpRuntime.Cache.Insert(cacheKey, problemOrder, null, DateTime.MaxValue, TimeSpan.FromMinutes(50));
        }

        /// <summary>
        /// 获得考场的考生答案。注意：Cache中以题号排序，这里是根据随机产生的题序来排列。
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static List<int> GetRandomProblemOrder(int testArrangeID, int studentUserID)
        {
            // Walks the paper structure: partitions, then each partition's children, and for group
            // partitions each group's members. It shuffles a level when the setting allows,
            // collects problem IDs, saves the order, and returns it.
            int paperID = CacheManager.GetCache_TestArrange(testArrangeID).PaperID;
            TestSetting ts = CacheManager.GetCache_TestSetting(paperID);

            List<int> problemOrders = new List<int>();
            Dictionary<int, ProblemCache> problems = null;
            PaperObject paperObj = null;
            // Modes 0, task, questionnaire, -3 and -100 use the shared paper; all other modes use
            // the student's private paper and structure.
            if (ts.TestMode == 0 || ts.TestMode == TestSetting.MODE_TASK || ts.TestMode == TestSetting.MODE_QUESTIONNAIRE ||ts.TestMode== -3 ||ts.TestMode== -100)
            {
                problems = CacheManager.GetCache_PaperProblems(paperID);
                paperObj = CacheManager.GetCache_PaperStructure(paperID);
            }
            else
            {
                problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
                paperObj = CacheManager.GetCache_StudentPaperStructure(paperID, studentUserID);
                // A private paper whose only key is -1 is the placeholder notice paper, so no
                // order is built and null is returned.
                if (problems.Count == 1 && problems.ContainsKey(-1))
                {
                    return null;
                }
            }
            // A single Random, seeded with paperID + studentUserID, drives every shuffle in a
            // fixed order. Example: paper 25 and student 1000 always give seed 1025, so
            // regenerating reproduces the same order; changing the loop order changes every
            // student's result.
            Random rand = new Random(paperID + studentUserID);
            bool isRandomPartition = ts.SettingObject.ProblemDisplay_RandomPartition;
            bool isRandomProblem = ts.SettingObject.ProblemDisplay_RandomProblem;
            // Example: with three partitions and random partitions enabled, indexPart might be [2,
            // 0, 1], so the third partition's problems come first.
            int[] indexPart = GetSequence(paperObj.Children.Count, isRandomPartition, rand);
            for (int i = 0; i < paperObj.Children.Count; i++)
            {
                int pindex = indexPart[i];
                PaperObject partition = paperObj.Children[pindex];
                int[] indexes = GetSequence(partition.Children.Count, isRandomProblem, rand);
                for (int j = 0; j < partition.Children.Count; j++)
                {
                    PaperObject child = partition.Children[indexes[j]];
                    if (partition.IsGroup)
                    {
                        // Members inside a group are shuffled only when the partition is not
                        // sequential and random problems are enabled. The & on two bools gives the
                        // same result as &&.
                        bool isSeqence = !partition.IsSequence & isRandomProblem;
                        int[] indexe3 = GetSequence(child.Children.Count, isSeqence, rand);
                        for (int k = 0; k < child.Children.Count; k++)
                        {
                            PaperObject problem = child.Children[indexe3[k]];
                            problemOrders.Add(problem.ID);
                        }
                    }
                    else
                    {
                        problemOrders.Add(child.ID);
                    }
                }
            }
            // For private-paper modes the cached TestStudent gets the problem count and its paper
            // XML. A student missing from the roster makes the indexer throw.
            if (ts.TestMode > 0)
            {
                TestStudent tStudent = CacheManager.GetCache_TestStudents(testArrangeID)[studentUserID];
                tStudent.TotalProblems = problemOrders.Count;
                tStudent.HasPrivatePaper = 1;
                tStudent.PrivatePaperProblems = CacheManager.GetCache_StudentPaperProblemsXML(paperID, studentUserID);
            }
            // The order is saved as a comma list through BLLUtil.ListToString for the arrangement
            // and student, which is where LoadProblemOrder reads it back.
            TestPaperStudentsService.UpdateProblemOrder(testArrangeID,studentUserID, BLLUtil.ListToString(problemOrders));
            return problemOrders;

        }

        /// <summary>
        /// 刷新考生的问卷顺序。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static List<int> GetRandomStudentProblemOrder(int paperID, int studentUserID)
        {
            // Same traversal as GetRandomProblemOrder, but keyed by paper. Only modes 0, task and
            // questionnaire use the shared paper, and the result is saved with
            // UpdateStudentProblemOrder.
            TestSetting ts = CacheManager.GetCache_TestSetting(paperID);
            PaperObject paperObj = null;
            // The problem dictionaries fetched in both branches are not kept; only the structure
            // is used to build the order.
            if (ts.TestMode == 0 || ts.TestMode == TestSetting.MODE_TASK || ts.TestMode == TestSetting.MODE_QUESTIONNAIRE)
            {//普通考试和没有开始抽查，统一返回试卷。
                CacheManager.GetCache_PaperProblems(paperID);
                paperObj = CacheManager.GetCache_PaperStructure(paperID);
            }
            else
            {//正式随机选卷
                CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
                paperObj = CacheManager.GetCache_StudentPaperStructure(paperID, studentUserID);
            }
            List<int> problemOrders = new List<int>();
            Random rand = new Random(paperID + studentUserID);
            // Shuffling applies only in modes 0 and below. Example: mode 2 makes both flags false,
            // so GetSequence returns identity sequences and the order follows the structure
            // exactly.
            bool isRandomPartition = ts.TestMode <= 0 && ts.SettingObject.ProblemDisplay_RandomPartition;
            bool isRandomProblem = ts.TestMode <= 0 && ts.SettingObject.ProblemDisplay_RandomProblem;
            int[] indexPart = GetSequence(paperObj.Children.Count, isRandomPartition, rand);
            for (int i = 0; i < paperObj.Children.Count; i++)
            {
                int pindex = indexPart[i];
                PaperObject partition = paperObj.Children[pindex];
                int[] indexes = GetSequence(partition.Children.Count, isRandomProblem, rand);
                for (int j = 0; j < partition.Children.Count; j++)
                {
                    PaperObject child = partition.Children[indexes[j]];
                    if (partition.IsGroup)
                    {
                        bool isSeqence = !partition.IsSequence & isRandomProblem;
                        int[] indexe3 = GetSequence(child.Children.Count, isSeqence, rand);
                        for (int k = 0; k < child.Children.Count; k++)
                        {
                            PaperObject problem = child.Children[indexe3[k]];
                            problemOrders.Add(problem.ID);
                        }
                    }
                    else
                    {
                        problemOrders.Add(child.ID);
                    }
                }
            }
            int testMode = ts.TestMode;
            // The order is saved before being returned, so the next LoadStudentPaperProblemIDs
            // reads it instead of generating it again.
            TestPaperStudentsService.UpdateStudentProblemOrder(paperID, studentUserID, BLLUtil.ListToString(problemOrders));
            return problemOrders;
        }

        /// <summary>
        /// 初始化试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static Dictionary<int, AnswerCache> CreateAnswersheet(int paperID, int studentUserID, string studentUserName)
        {
            // Creates one default answer per real problem, sets each Index to the problem's
            // 1-based position in the student's order, inserts all rows, and returns them keyed by
            // ProblemID.
            Dictionary<int, AnswerCache> dictDefaultAnswers = new Dictionary<int, AnswerCache>();
            TestSetting ts = CacheManager.GetCache_TestSetting(paperID);

            Dictionary<int, ProblemCache> problems = null;
            PaperObject paperObj = null;
            // Modes 0, -1, -2, -3 and -100 use the shared paper, as in GetRandomProblemOrder.
            if (ts.TestMode == 0 || ts.TestMode == TestSetting.MODE_TASK || ts.TestMode == TestSetting.MODE_QUESTIONNAIRE || ts.TestMode == -3 || ts.TestMode == -100)
            {
                problems = CacheManager.GetCache_PaperProblems(paperID);
                paperObj = CacheManager.GetCache_PaperStructure(paperID);
            }
            else
            {
                problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
                paperObj = CacheManager.GetCache_StudentPaperStructure(paperID, studentUserID);
            }
            List<int> problemOrders = new List<int>();
            // The seed, the flags and the traversal match GetRandomProblemOrder, so for the same
            // paper, student and setting both give the same order.
            Random rand = new Random(paperID + studentUserID);
            int[] indexPart = GetSequence(paperObj.Children.Count, ts.SettingObject.ProblemDisplay_RandomPartition, rand);
            for (int i = 0; i < paperObj.Children.Count; i++)
            {
                int pindex = indexPart[i];
                PaperObject partition = paperObj.Children[pindex];
                int[] indexes = GetSequence(partition.Children.Count, ts.SettingObject.ProblemDisplay_RandomProblem, rand);
                for (int j = 0; j < partition.Children.Count; j++)
                {
                    PaperObject child = partition.Children[indexes[j]];
                    if (partition.IsGroup)
                    {
                        bool isSeqence = !partition.IsSequence && ts.SettingObject.ProblemDisplay_RandomProblem;
                        int[] indexe3 = GetSequence(child.Children.Count, isSeqence, rand);
                        for (int k = 0; k < child.Children.Count; k++)
                        {
                            PaperObject problem = child.Children[indexe3[k]];
                            problemOrders.Add(problem.ID);
                        }
                    }
                    else
                    {
                        problemOrders.Add(child.ID);
                    }
                }
            }

            // Indexes are first given in dictionary order. They are then overwritten for every
            // problem that appears in the order, so the first values remain only for problems
            // missing from the order.
            int index = 1;
            foreach (KeyValuePair<int, ProblemCache> kv in problems)
            {
                ProblemCache problem = kv.Value;
                if (!problem.IsGroup)
                {
                    AnswerCache cache = new AnswerCache();
                    cache.PaperID = paperID;
                    cache.ProblemID = kv.Key;
                    cache.StudentUserID = studentUserID;
                    cache.StudentUserName = studentUserName;
                    cache.Type = problem.Type;
                    cache.Index = index++;
                    cache.IsSaved = true;
                    dictDefaultAnswers.Add(cache.ProblemID, cache);
                }
            }
            
            // Example: order [205, 201, 203] sets Index 1 on 205, 2 on 201 and 3 on 203.
            for (int i = 0; i < problemOrders.Count; i++)
            {
                int problemID = problemOrders[i];
                // IDs in the order with no default answer, for example a group entry or a problem
                // missing from the paper, are only logged.
                if (dictDefaultAnswers.ContainsKey(problemID))
                {
                    dictDefaultAnswers[problemID].Index = i + 1; ;
                }
                else
                {
                    Logger.Log(LEVEL.INFO, string.Format("CreateAnswerSheet_[{0}]",studentUserID), string.Format("没找到小题号：{0}",problemID));
                }
            }
            problemOrders = null;

            // The rows are written to the database before the dictionary is returned.
            AnswerSheetManager.InsertAnswers(dictDefaultAnswers);
            return dictDefaultAnswers;
        }
        
        private static int[] GetSequence(int length, bool bRandom, Random random)
        {
            // Without randomising, the identity sequence 0 to length-1 is returned. Example:
            // length 3 gives [0, 1, 2], and length 0 gives an empty array.
            if (bRandom)  return CreateRandomSequence(length, random);
            int[] index = new int[length];
            for (int i = 0; i < index.Length; i++) index[i] = i;
            return index;
        }

        private static int[] CreateRandomSequence(int length, Random random)
        {
            // Starts from the identity sequence and shuffles it in place from the end, in the
            // Fisher–Yates way.
            int[] index = new int[length];
            for (int i = 0; i < index.Length; i++)
            {
                index[i] = i;
            }

            int swapIndex = 0;
            int swapValue = 0;
            // Example for length 3: at i = 2 one index from 0 to 2 is swapped into the last slot,
            // then at i = 1 one from 0 to 1. Every permutation is possible, and the result depends
            // only on the Random's state.
            for (int i = (index.Length - 1); i > 0; i--)
            {
                // Random.Next's upper bound is exclusive, so i + 1 allows position i itself, which
                // leaves the element where it is.
                swapIndex = random.Next(0, i + 1);
                swapValue = index[i];
                index[i] = index[swapIndex];
                index[swapIndex] = swapValue;
            }
            return index;
        }
        #endregion
        #region Control Methods
        /// <summary>
        /// 考生登录订正，需要检查他的作答记录是否存在。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static bool LoginRevisalTest(int paperID, int testArrangeID, int studentUserID, string ip, string machineName, string clientVer)
        {
            // Moves a student into revision status "订正中" and always returns true. For a finished
            // status, the change is also written to TESTSTUDENT; for any other status it stays in
            // memory only.
            Logger.Log(LEVEL.WARN, "DEBUG:(TestController.LoginRevisalTest)", string.Format("学生{0}登陆考试", studentUserID));
            TestArrange arrange = CacheManager.GetCache_TestArrange(testArrangeID);
            TestSetting testSetting = CacheManager.GetCache_TestSetting(paperID);
            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(testArrangeID);
            TestStudent ts = tstudents[studentUserID];
            // Finished statuses are submitted, recycled, collected and revised.
            if (ts.Status == "已交卷" || ts.Status == "已回收" || ts.Status == "已收卷" || ts.Status=="已订正")
            {
                // A positive CommitStatus is negated, for example 3 becomes -3, so its magnitude
                // is kept while ForceRecycleAnswersheet, which checks CommitStatus < 1, treats it
                // as not committed.
                if (ts.CommitStatus > 0)
                {
                    ts.CommitStatus = ts.CommitStatus * -1;
                }
                ts.Status = "订正中";

                CacheManager.GetCache_TestStudents(testArrangeID)[studentUserID].Status = "订正中";
                CacheManager.GetCache_TestStudents(testArrangeID)[studentUserID].CommitStatus = ts.CommitStatus;
                IDBHelper idb = DBUtil.GetInstance();
                // CommitStatus is put into the SQL text as an integer, while the IDs are passed as
                // parameters.
                idb.ExecuteNonQuery("update TESTSTUDENT set CommitStatus=" + ts.CommitStatus + ",[Status]='订正中' where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID ", idb.MakeInParam("testArrangeId", testArrangeID), idb.MakeInParam("StudentUserID", studentUserID));
            }
            else if (ts.Status == "订正中")
            {
                //无需保存状态
            }
            else
            {
                // For other statuses the same change is made only in memory, so a reload of the
                // roster from the database loses it.
                if (ts.CommitStatus > 0)
                {
                    ts.CommitStatus = ts.CommitStatus * -1;
                }
                ts.Status = "订正中";
            }
            return true;
        }
        /// <summary>
        /// 考生登录考试，需要检查他的作答记录是否存在。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        public static bool LoginTest(int paperID, int testArrangeID, int studentUserID, string ip, string machineName, string clientVer)
        {
            // Records a student login. For private-paper modes it makes sure the paper exists. It
            // then applies the lateness, seat and IP-range rules, writes an exam log, and for
            // anything but a normal login adds a proctor message. It returns false when entry is
            // refused.
            Logger.Log(LEVEL.WARN, "DEBUG:(TestController.LoginTest)", string.Format("学生{0}登陆考试", studentUserID));
            TestArrange arrange = CacheManager.GetCache_TestArrange(testArrangeID);
            TestSetting testSetting = CacheManager.GetCache_TestSetting(paperID);
            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(testArrangeID);
            TestStudent ts = tstudents[studentUserID];

            // Private-paper modes need the paper XML on the TestStudent before the paper and order
            // are read below; a missing paper is generated now.
            if (testSetting.TestMode > 0)
            {//如果是随机试卷，则还需要从数据库查询到唯一试卷的详情XML，并保存到考生记录中。
                string studentPaperXml = string.Empty;
                if (!TestPaperStudents.HasPrivatePaper(paperID, studentUserID))
                {
                    Logger.Log(LEVEL.WARN, "TestController.LoginTest", string.Format("DB判断学生没有随机试卷，执行CreateRandomPaper。paperID:{0},studentUserID:{1}", paperID, ts.StudentUserID));
                    studentPaperXml = StudentPaperCreator.CreateRandomPaper(paperID, studentUserID, CacheManager.GetCache_TestSetting(paperID));
                }
                else
                {
                    studentPaperXml = TestPaperStudents.GetStudentPaperProblem(paperID, studentUserID);
                }
                ts.HasPrivatePaper = 1;
                ts.PrivatePaperProblems = studentPaperXml;
                // The student's paper must be cached before the order is read, because order
                // generation walks the student's paper structure.
                CacheManager.GetCache_StudentPaperProblems(paperID, ts);
                List<int> problemOrder = CacheManager.GetCache_ProblemOrder(testArrangeID, studentUserID);
                ts.TotalProblems = problemOrder.Count;
            }
            XmlDocument doc = new XmlDocument();
            // The setting XML must contain a DelayLimit element with a "Used" attribute, or the
            // lines below throw.
            doc.LoadXml(testSetting.settings);

            bool checkDelayed = false;
            int DelayLimit = -1;
            DateTime studentBeginTime = DateTime.Now;
            // From the second login on, lateness is measured from the first begin time; otherwise
            // it is measured from now.
            if (tstudents[studentUserID].LoginTimes > 0)
            {//第二次登陆开始，则使用特定的beginTime，否则使用当前时间作为beginTime
                if (tstudents[studentUserID].BeginTime != null)
                {
                    studentBeginTime = tstudents[studentUserID].BeginTime.Value;
                }
            }

            XmlElement ruleDelayedEnabled = (XmlElement)doc.DocumentElement.SelectSingleNode("DelayLimit");
            //如果发现允许检查迟到，则执行检查。
            if (Convert.ToBoolean(ruleDelayedEnabled.GetAttribute("Used")))
            {
                DelayLimit = Convert.ToInt32(ruleDelayedEnabled.InnerText);
            }
            // Example: the arrangement starts at 09:00, the login comes at 09:20 and DelayLimit is
            // 15, so the delay of 20 minutes is at least 15 and the login counts as late.
            TimeSpan lateness = studentBeginTime - arrange.TestBeginTime;
            int delayMinutes = (int)lateness.TotalMinutes;
            // DelayLimit stays -1 when the rule is unused, and a limit of 0 also disables the
            // check, since it must be above 0.
            if (DelayLimit > 0 && delayMinutes >= DelayLimit)
            {
                checkDelayed = true;
            }

            bool loginAgain = false;
            // AllowLoginAgain is optional and defaults to false, which makes any repeat login end
            // in refusal further down.
            XmlNode node = doc.DocumentElement.SelectSingleNode("AllowLoginAgain");
            if (node != null)
            {
                loginAgain = Convert.ToBoolean(((XmlElement)node).GetAttribute("value"));
            }
            // The returned count is used as the number of logins; values above 1 are logged as
            // repeat logins.
            int loginTimes = ExamControlService.UpdateStudentLoginInfo(testArrangeID, studentUserID, ip, clientVer);
            ExamLog log = new ExamLog();
            log.Position = ip;

            log.TeacherUserID = -1;
            log.StudentUserIDs = studentUserID.ToString();
            log.TestArrangeID = testArrangeID;
            log.PaperID = arrange.PaperID;
            log.EventMessage = "";
            log.EventTime = DateTime.Now;
            string eventInfo = tstudents[studentUserID].ChineseName + tstudents[studentUserID].UserName;
            bool checkPosition = false;
            string orignPosition = tstudents[studentUserID].Position;
            string curPosition = string.Empty;
            // Type 0 checks a fixed seat. The stored position is an IP address when it splits into
            // four parts on the dot characters, and a machine name otherwise.
            if (arrange.IPLimitType == 0)
            {//按照固定的座位检查
                if (!string.IsNullOrEmpty(orignPosition))
                {
                    if ((orignPosition.Split(new char[] { '.', '。', '.' },StringSplitOptions.RemoveEmptyEntries)).Length == 4)
                    {
                        curPosition = ip;
                        // Loopback logins are never flagged, even if the stored IP differs.
                        if (ip != orignPosition && ip != "127.0.0.1")
                        {
                            checkPosition = true;
                        }
                    }
                    else
                    {
                        // A JSON machine name supplies only the displayed position through its
                        // "id" attribute; the comparison below uses the machine name as received.
                        if (machineName.StartsWith("{"))
                        {
                            curPosition = (Nature.Common.Json.JsonTextParser.ParseText(machineName) as Nature.Common.Json.JsonObject).getAttribute("id").ToString();
                        }
                        else
                        {
                            curPosition = machineName;
                        }
                        if (machineName != orignPosition)
                        {
                            checkPosition = true;
                        }
                    }
                }
            }
            else
            {
                // Range mode: IPRange holds one "from-to" pair per line, and lines without a '-'
                // are skipped. Direction 0 allows logins only inside a range, direction 1 only
                // outside.
                int rangeDirction = arrange.IPRangeDirection; //0,on the range only. 1,out the range only
                curPosition = ip;
                orignPosition = string.Empty;
                string[] ipRanges =arrange.IPRange.Split(new char[] { '\n', '\r'});
                foreach (string ipRange in ipRanges)
                {
                    string[] ips = ipRange.Split(new char[] { '-' });
                    if (ips.Length != 1)
                    {
                        string ip1 = FormatIPTo3Length(ips[0]);
                        string ip2 = FormatIPTo3Length(ips[1]);
                        string ip3 = FormatIPTo3Length(curPosition);
                        // A matching range decides at once and stops the loop.
                        if (string.Compare(ip3, ip1) >= 0 && string.Compare(ip3, ip2) <= 0)
                        {
                            if(rangeDirction==0)
                            {
                                checkPosition = false;
                                break;
                            }
                            else if (rangeDirction == 1)
                            {
                                checkPosition = true;
                                break;
                            }
                        }
                        else
                        {
                            // A range that does not match only sets the flag; the loop goes on, so
                            // a later matching range can still clear it.
                            if (rangeDirction == 0)
                            {
                                checkPosition = true;
                            }
                            if (rangeDirction == 1)
                            {
                                checkPosition = false;
                            }
                        }
                    }
                }
            }

            // Log type precedence: repeat login first, then lateness, then wrong seat, then a
            // normal login. A repeat login's text also lists seat and lateness problems.
            if (loginTimes > 1)
            {
                log.EventType = ExamLog.EnumType.DUP_LOGIN.ToString();
                string info = "考生" + eventInfo + "第" + loginTimes + "次登录考试";
                if (checkPosition)
                {
                    info += "，当前登录座位" + curPosition + "与限定的座位" + orignPosition + "不符";
                }
                if (checkDelayed)
                {
                    info += "，迟到" + delayMinutes + "分钟登陆，超过了" + DelayLimit + "分钟的限制";
                }
                log.EventInfo = info;
            } else if (checkDelayed)
            {
                log.EventType = ExamLog.EnumType.ALARM.ToString();
                string info = "考生" + eventInfo + "登录考试，迟到" + delayMinutes + "分钟登陆，超过了" + DelayLimit + "分钟的限制";
                log.EventInfo = info;
            } else if (checkPosition)
            {
                log.EventType = ExamLog.EnumType.ALARM.ToString();
                string info = "考生" + eventInfo + "登录考试，当前登录座位" + curPosition + "与要求的座位" + orignPosition+"不符";
                log.EventInfo = info;
            }
            else
            {
                log.EventType = ExamLog.EnumType.LOGIN.ToString();
                log.EventInfo = "考生" + eventInfo + "登录考试";
            }
            // The returned log ID links the proctor message created below to this log entry.
            int logID = ExamLogService.AddExamLog(log);
            // The cached student is marked as logged in regardless of the outcome; only
            // AllowEnter, set below, blocks entry.
            ts.LoginTimes = loginTimes;
            ts.LoginTime = DateTime.Now;
            ts.CurPosition = ip;
            ts.UseClient = "";
            ts.Status = "已登录";

            // Only non-normal logins, meaning repeat, late or wrong seat, produce a proctor
            // message.
            if (!log.EventType.Equals(ExamLog.EnumType.LOGIN.ToString()))
            {
                int isResponsed = 0;
                // Response 0 means a proctor must react. It is 1 when no rule was broken and the
                // exam has not started yet, or when a repeat login is allowed.
                if (checkPosition|| checkDelayed)
                {
                    isResponsed = 0;
                }
                else if (arrange.TestBeginTime > DateTime.Now)
                {
                    isResponsed = 1;
                }
                else if (loginAgain)
                {
                    isResponsed = 1;
                }
                else
                {
                    isResponsed = 0;
                }
                ExamMessageService.UpdateLoginMessageRecieved(testArrangeID, studentUserID);
                //开始后的时候，如果已经登录，又离开，则又回来，会多次报警。
                List<ExamMessage> messages = CacheManager.GetCache_ExamMessage(testArrangeID);
                // Earlier alarms and repeat-login messages of this student are marked as answered,
                // so proctors are not alerted again for the same student.
                foreach (ExamMessage msg in messages)
                {
                    if (msg.StudentUserID == studentUserID)
                    {
                        if (msg.Type == ExamLog.EnumType.ALARM.ToString() || msg.Type==ExamLog.EnumType.DUP_LOGIN.ToString())
                        { //开始后，监考员给考生发送关于确认的消息，则不需要经常再提醒了。
                            msg.Response = 1;
                        }
                    }
                }
                // The new message is stored in the database and also appended to the cached
                // message list.
                ExamMessage em = new ExamMessage();
                em.EventID = logID;
                em.PaperID = log.PaperID;
                em.TestArrangeID = testArrangeID;
                em.TeacherUserID = log.TeacherUserID;
                em.StudentUserID = studentUserID;
                em.Type = log.EventType;
                em.Message = log.EventInfo;
                em.EventInfo = log.EventInfo;
                em.EventTime = DateTime.Now;
                em.Response = isResponsed;
                ExamMessageService.AddExamMessage(em);
                
                messages.Add(em);
                // Entry is refused when the student is late, at the wrong seat, or logging in
                // again while that is not allowed. AllowEnter -1 is saved. Example: a second login
                // with AllowLoginAgain false returns false.
                if (checkDelayed | checkPosition || (loginTimes > 0 && !loginAgain))
                {
                    ts.AllowEnter = -1;
                    ExamControlManager.UpdateStudent_AllowEnter(ts.PaperID, ts.StudentUserID, ts.AllowEnter);
                    return false;
                }
                else
                {
                    return true;
                }

            }
            else
            {
                return true;
            }
        }

        public static bool UpdateStudentState(int paperID, int testArrangeID, int studentUserID, int finishedProblems, int timeSpell)
        {
            // This overload always writes the state to the database as well.
            return UpdateStudentState(paperID, testArrangeID, studentUserID, finishedProblems, timeSpell, true);
        }
        public static bool UpdateStudentState(int paperID, int testArrangeID, int studentUserID, int finishedProblems, int timeSpell, bool isSaveDB)
        {
            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(testArrangeID);
            // A finished-problem count of 0 or less leaves the cached value unchanged, but the
            // database call receives the value as passed.
            if (finishedProblems > 0)
            {
                tstudents[studentUserID].FinishedProblems = finishedProblems;
            }
            tstudents[studentUserID].LastUpdated = DateTime.Now;
            tstudents[studentUserID].TimeSpell = timeSpell;
            if (isSaveDB)
            {
                ExamControlManager.UpdateStudent_FinishedProblems_TimeSpell(testArrangeID, studentUserID, finishedProblems, timeSpell);
            }
            return true;
        }

        public static bool BeginExam(int testArrangeID, int studentUserID)
        {
            // Starts or resumes timing. The stored time spent and the begin and last times go into
            // the session, which must exist, since HttpContext.Current is dereferenced.
            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(testArrangeID);
            //解决第二次考试无法计时的问题，是由于TimeSpell没有保存。
            HttpContext.Current.Session["Test_TimeSpell"] = tstudents[studentUserID].TimeSpell;
            HttpContext.Current.Session["Test_BeginTime"] = DateTime.Now;
            HttpContext.Current.Session["Test_LastTime"] = DateTime.Now;
            TestStudent jtasksState_Student = tstudents[studentUserID];
            jtasksState_Student.Status = "考试中";
            // Only the first start sets BeginTime; resuming keeps it, so LoginTest and
            // ForceRecycleExam measure from the first begin.
            jtasksState_Student.BeginTime = (!jtasksState_Student.BeginTime.HasValue) ? DateTime.Now : jtasksState_Student.BeginTime;
            jtasksState_Student.LastUpdated = DateTime.Now;

            // The begin time is also written to the database for the student and arrangement.
            ExamControlManager.UpdateStudentExamBeginTime(testArrangeID, studentUserID);
            Logger.Log(LEVEL.WARN, "TestController.BeginExam", "开始考试记录：arrangeID:"+testArrangeID+",userID:"+studentUserID);
            return true;
        }

        /// <summary>
        /// 回收考生答案。
        /// 1，学生交卷，由考生主动提交，没时间限制，由Student.aspx.cs执行。
        /// 2，教师强制回收，不由考生本人触发，有时间限制，ForceRecycleAnswersheet函数调用RecyleAnswerSheetCache
        /// 此种模式是考生主动提交试卷，最适合分布式。
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="dtAnswers"></param>
        /// <returns></returns>
        public static decimal RecyleAnswerSheetCache(TestStudent ts, DataTable dtAnswers)
        {
            // Recycles a student's answers from a preloaded table. It returns -1 when there is
            // nothing to recycle, the build fails or its result is empty; -2 when it is too early;
            // otherwise the score. The start check reads TimeSpell > 0, or CommitStatus > 0
            // together with a commit time, because && binds tighter than ||.
            TestArrange arrange = CacheManager.GetCache_TestArrange(ts.TestArrangeID);
            //首先检查是否交卷，没有交卷则交卷。
            if (ts.TimeSpell > 0 || ts.CommitStatus > 0 && ts.CommitTime != null)
            {
                if (!"已交卷".Equals(ts.Status))
                {
                    // An unsubmitted student is recycled only after the grace time: the end time
                    // plus the student's AddTime plus 5 minutes. Example: end 11:00 and AddTime 10
                    // give 11:15; before that, -2 is returned.
                    if (arrange.TestEndTime.AddMinutes(ts.AddTime + 5) < DateTime.Now)
                    {
                        //超出最后强制回收时间了，则直接回收。
                    }
                    else
                    {
                        return -2;
                    }
                }
            }
            else
            {
                //交卷与回收不同，交卷即试卷结束。回收一般用于自由考试模式中，只是回收到试卷收集箱，交卷是考试结束。交卷后就改成已交卷。
                return -1;
            }
            bool isScored = false;
            decimal objectiveTotalScore = 0;
            decimal getScore = 0;
            Dictionary<int, AnswerCache> answers = new Dictionary<int, AnswerCache>();
            // Answers come from the given table rather than the cache, so many students can be
            // recycled from one query.
            DataRow[] drs = dtAnswers.Select("StudentUserID=" + ts.StudentUserID);
            foreach (DataRow drAnswer in drs)
            {
                AnswerCache ac = new AnswerCache();
                ac.PaperID = Convert.ToInt32(drAnswer["PaperID"]);
                ac.ProblemID = Convert.ToInt32(drAnswer["ProblemID"]);
                ac.StudentUserID = Convert.ToInt32(drAnswer["STUDENTUSERID"]);
                ac.StudentUserName = drAnswer["STUDENTUSERNAME"].ToString();
                ac.Type = Convert.ToInt32(drAnswer["TYPE"]);
                ac.Value = Convert.ToString(DBUtil.DB2Value(drAnswer["Value"], ""));
                ac.ValueText = Convert.ToString(DBUtil.DB2Value(drAnswer["VALUETEXT"], ""));
                ac.Score = Convert.ToDouble(DBUtil.DB2Value(drAnswer["SCORE"], 0));
                ac.Scored = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Scored"], 0));
                ac.Right = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Right"], 0));
                ac.Timespend = Convert.ToInt32(DBUtil.DB2Value(drAnswer["TimeSpend"], 0));
                ac.Index = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Index"], 0));
                ac.Marked = Convert.ToInt32(DBUtil.DB2Value(drAnswer["Marked"], 0));
                ac.LastUpdated = Convert.ToDateTime(DBUtil.DB2Value(drAnswer["LastUpdated"], DateTime.Now));
                ac.Comments = Convert.ToString(DBUtil.DB2Value(drAnswer["Comments"], ""));
                ac.IsSaved = true;
                answers.Add(ac.ProblemID, ac);
            }
            string results = string.Empty;
            try
            {
                // Builds the result XML and scores it; the build also updates the score columns of
                // the Answersheet_Cache rows.
                results = GetAnswerSheetFromCache(ts.PaperID, ts.StudentUserID, out isScored, out objectiveTotalScore, out getScore, answers);
            }
            catch (Exception ex)
            {
                Logger.Log(LEVEL.INFO, "TestController.RecyleAnswerSheetCache", "回收试卷(paperID:" + ts.PaperID + ",studentUserID:" + ts.StudentUserID + ")" + ex.StackTrace);
                return -1;
            }
            // An empty result means no answers, so nothing is saved and -1 is returned.
            if (string.IsNullOrEmpty(results))
            {
                return -1;
            }
            // A missing user name is filled from the user cache, since the sheet is saved under
            // UserName.
            if (string.IsNullOrEmpty(ts.UserName))
            {
                USERINFO ui = CacheManager.GetCache_UserInfo(ts.StudentUserID);
                ts.UserName = ui.Name;
                ts.ChineseName = ui.ChineseName;
            }
            Answersheet asw = new Answersheet();
            asw.PaperID = ts.PaperID;
            asw.StudentId = ts.UserName;
            asw.StudentName = ts.ChineseName;
            asw.DataSubmitted = DateTime.Now;
            asw.Results = results;
            asw.Score = Convert.ToDouble(getScore);
            asw.Scored = isScored;
            AnswerSheetManager.SaveAnswerSheet(asw);
            Logger.Log(LEVEL.INFO, "RecyleAnswerSheetCache",
                string.Format("成功回收试卷(PaperID:{0},StudentName:{1}),完成{2}题,得分{3}分。", asw.PaperID,
                              asw.StudentId + "[" + asw.StudentName + "]", answers.Count, asw.Score));
            // The cached answers are removed only after the sheet is saved.
            CacheManager.Remove_Answersheet(ts.PaperID, ts.StudentUserID);
            return getScore;
        }

        public static decimal RecyleAnswerSheetCache(TestStudent ts, bool isForce)
        {
            // Recycles from the answers stored in the database. isForce skips the grace-time wait.
            // Return codes match the other overload: -1 for nothing to recycle, -2 for too early,
            // otherwise the score.
            TestArrange arrange = CacheManager.GetCache_TestArrange(ts.TestArrangeID);
            //首先检查是否交卷，没有交卷则交卷。
            if (ts.TimeSpell == 0)
            {
                // Only a student with no time spent, no login, no begin time and no finished
                // problems is skipped as never started.
                if (ts.LoginTime == null)
                {
                    if (ts.BeginTime==null && ts.FinishedProblems == 0)
                    {
                        return -1;
                    }
                }
            }
            // Submitted or collected students are recycled at once. Others wait for the end time
            // plus AddTime plus 5 minutes unless isForce is set.
            if (!"已交卷".Equals(ts.Status) && !"已收卷".Equals(ts.Status))
            {
                if (arrange.TestEndTime.AddMinutes(ts.AddTime + 5) < DateTime.Now)
                {
                    //超出最后强制回收时间了，则直接回收。
                }
                else if (!isForce)
                {
                    return -2;
                }
            }
            bool isScored = false;
            decimal objectiveTotalScore = 0;
            decimal getScore = 0;
            // Unlike the table overload, the answers are read from the database for this one
            // student.
            Dictionary<int, AnswerCache> answers = AnswerSheetService.GetAnswers(ts.PaperID, ts.StudentUserID);
            string results = string.Empty;
            try
            {
                results = GetAnswerSheetFromCache(ts.PaperID, ts.StudentUserID, out isScored, out objectiveTotalScore, out getScore, answers);
            }
            catch (Exception ex)
            {
                Logger.Log(LEVEL.INFO, "TestController.RecyleAnswerSheetCache", "回收试卷(paperID:" + ts.PaperID + ",studentUserID:" + ts.StudentUserID + ")异常" + ex.Message + ex.StackTrace);
                return -1;
            }
            if (string.IsNullOrEmpty(results))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(ts.UserName))
            {
                // A missing user name is read from the user table here rather than from the user
                // cache.
                USERINFO ui = USERManager.GetUserById(ts.StudentUserID);
                ts.UserName = ui.Name;
                ts.ChineseName = ui.ChineseName;
            }
            Answersheet asw = new Answersheet();
            asw.PaperID = ts.PaperID;
            asw.StudentId = ts.UserName;
            asw.StudentName = ts.ChineseName;
            asw.DataSubmitted = DateTime.Now;
            asw.Results = results;
            asw.Score = Convert.ToDouble(getScore);
            asw.Scored = isScored;
            AnswerSheetManager.SaveAnswerSheet(asw);
            Logger.Log(LEVEL.WARN, "RecyleAnswerSheetCache",
                string.Format("成功回收考生试卷(PaperID:{0},StudentName:{1}),完成{2}题,得分{3}分。", asw.PaperID,
                              asw.StudentId + "[" + asw.StudentName + "]", answers.Count, asw.Score));
            CacheManager.Remove_Answersheet(ts.PaperID, ts.StudentUserID);
            return getScore;
        }
        /// <summary>
        /// 当考生提交试卷后，进行阅卷并得到结果。
        /// 重点：不考虑主观题选做的情况，主观题按100%分算。
        /// </summary>
        /// <returns></returns>
        public static decimal AnswerSheetAutoScore(int paperID, int studentUserID, string studentName, string studentTrueName)
        {
            // Scores a submission only when an answer sheet row exists with empty Results.
            // Otherwise, or on failure, it returns -1.
            bool isScored = false;
            decimal objectiveTotalScore = 0;
            decimal getScore = 0;
            string results = string.Empty;
            if (string.IsNullOrEmpty(studentName))
            {
                USERINFO ui = USERManager.GetUserById(studentUserID);
                studentName = ui.Name;
                studentTrueName = ui.ChineseName;
            }
            // No row at all means the student never started a sheet, so nothing is scored.
            Answersheet asw = AnswerSheetManager.GetAnswerSheet(paperID, studentName);
            if (asw == null)
            {
                return -1;
            }
            // Results that are already filled mean the sheet was scored before, and it is not
            // scored twice.
            if (!string.IsNullOrEmpty(asw.Results))
            {
                return -1;
            }

            try
            {
                // The answers are read from the cache; an empty cache gives an empty result and -1
                // below.
                results = GetAnswerSheetFromCache(paperID, studentUserID, out isScored, out objectiveTotalScore, out getScore);
            }
            catch (Exception ex)
            {
                Logger.Log(LEVEL.INFO, "TestController.AnswerSheetAutoScore", "自动阅卷出错(paperID:" + paperID + ",studentUserID:" + studentUserID +"),"+ ex.Message);
                return -1;
            }

            if (string.IsNullOrEmpty(results))
            {
                return -1;
            }
            asw = new Answersheet();
            asw.PaperID = paperID;
            asw.StudentId = studentName;
            asw.StudentName = studentTrueName;
            asw.DataSubmitted = DateTime.Now;
            asw.Results = results;
            asw.Score = Convert.ToDouble(getScore);
            asw.Scored = isScored;
            AnswerSheetManager.SaveAnswerSheet(asw);
            // The cached answers are removed after saving, so a second call finds nothing to
            // score.
            CacheManager.Remove_Answersheet(paperID, studentUserID);
            Logger.Log(LEVEL.INFO, "AnswerSheetAutoScore",
                string.Format("成功回收试卷(PaperID:{0},StudentName:{1}),得分{2}分。", asw.PaperID,
                              asw.StudentId + "[" + asw.StudentName + "]", asw.Score));
            return getScore;
        }
        /// <summary>
        /// 检查最终收卷时间，为了避免回收过程中不再响应考生答题提交，分2个阶段：1，按照考生时间设置回收考生；2，最后1分钟强制回收。
        /// </summary>
        /// <param name="arrange"></param>
        /// <param name="stu"></param>
        /// <param name="isTimeSpellType"></param>
        public static void ForceRecycleExam(TestArrange arrange, TestStudent stu, bool isTimeSpellType)
        {
            // Decides whether a student's sheet must be force-collected, then passes that decision
            // to ForceRecycleAnswersheet.
            bool isForceRecycle = false;
            // Free-start arrangements not counted by time spent are forced only when begin time +
            // allocated + arrangement AddTime + student AddTime has passed. Example: begin 09:10,
            // 60 minutes allocated, 5 minutes added gives 10:15.
            if (arrange.IsFreeTimeStart == 1 && !isTimeSpellType)
            {
                if (arrange.TimeAllocated > 0)
                {
                    if (stu.BeginTime != null)
                    {
                        if (stu.BeginTime.Value.AddMinutes(
                            arrange.TimeAllocated + arrange.AddTime + stu.AddTime) < DateTime.Now)
                        {
                            isForceRecycle = true;
                        }
                    }
                }
            }
            else if (arrange.IsFreeTimeStart == 0)
            { //非自由考试不需要检查是否已经开始了考试。
                // Fixed-start arrangements are always forced. A free-start arrangement counted by
                // time spent is never forced here.
                isForceRecycle = true;
            }
            // The recycle runs in every case; isForceRecycle only controls whether it waits for
            // the grace time and whether the student is marked collected.
            ForceRecycleAnswersheet(arrange, stu, isForceRecycle);
        }
        /// <summary>
        /// 强制回收考生试卷。
        /// 不稳定因素：
        /// 1，考生未交卷情况下，用户升级补丁；
        /// 2，长时间停电，无法回收；
        /// 3，服务器出现故障；
        /// 4，断网
        /// </summary>
        /// <param name="arrange"></param>
        /// <param name="stu"></param>
        /// <param name="isForceRecycle"></param>
        public static void ForceRecycleAnswersheet(TestArrange arrange, TestStudent stu, bool isForceRecycle)
        {
            // Recycling runs first, and then the status is updated from the score it returns.
            decimal score = RecyleAnswerSheetCache(stu, isForceRecycle);
            // A student in revision keeps that status; only the recycle above happens.
            if (stu.Status == "订正中")
            {
                Logger.Log(LEVEL.DEBUG, "ForceRecycleAnswersheet", "继续订正...");
                return;
            }
            //不管完成与否，只要超过最后回收时间，就自动收卷
            if ((stu.BeginTime!=null && stu.CommitStatus < 1) & isForceRecycle)
            {
                // A student who began, has not committed (CommitStatus below 1) and is
                // force-collected gets commit type 3 and status "已收卷".
                stu.CommitStatus = 3;
                stu.Status = "已收卷";
                string ip = "";
                if (HttpContext.Current != null)
                {
                    ip = HttpContext.Current.Request.UserHostAddress;
                }
                // A negative code is saved as 0. Example: -2 meaning too early becomes a score of
                // 0.
                ExamControlManager.UpdateStudentCommitInfo_Recyle(stu.TestArrangeID, stu.StudentUserID, ip, 3, Convert.ToDouble(score < 0 ? 0 : score), "考试已超时，系统自动回收试卷！");
            }
        }
        #endregion

        /// <summary>
        /// 提交试卷，根据当前请求的地址记录交卷IP。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> CommitTest2(int paperID, int testArrangeID, int studentUserID, int commitType, string commitReason)
        {
            // The submitting client's IP comes from the current request, or is empty when there is
            // no request.
            string ip = "";
            if (HttpContext.Current != null)
            {
                ip = HttpContext.Current.Request.UserHostAddress;
            }
            return CommitTest2(paperID, testArrangeID, studentUserID, ip, commitType, commitReason);
        }
        /// <summary>
        /// 从缓存中读取作答并计算得分。
        /// 首先从考生电脑提交试卷，然后，服务器保存学生试卷的一个副本，这样中间环节断掉了，可以从服务器回复保存，保持一致性。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> CommitTest2(int paperID, int testArrangeID,  int studentUserID,string ip, int commitType, string commitReason)
        {
            // Scores the cached answers along the student's problem order. It saves the score,
            // updates commit info, and returns per-partition totals plus ObjectiveTotalScore and
            // SubjectiveTotalScore.
            bool isScored = false;
            decimal objectiveTotalScore = 0;
            decimal getScore = 0;
            decimal actualTotalScore=0;
            Dictionary<string, string> dictPartition = new Dictionary<string, string>();
            // No cached answers means nothing is saved and an empty dictionary is returned.
            Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, studentUserID);
            if (answers == null || answers.Count == 0)
            {
                isScored = false;
                objectiveTotalScore = 0;
                getScore = 0;
                return dictPartition;
            }
            Dictionary<int, ProblemCache> problems = null;
            // The same shared-or-private paper choice as in BuildAnswerSheetFromCache.
            if (CacheManager.GetCache_TestSetting(paperID).TestMode <= 0)
            {
                problems = CacheManager.GetCache_PaperProblems(paperID);
            }
            else
            {
                problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
            }
            List<int> problemOrder = CacheManager.GetCache_ProblemOrder(testArrangeID, studentUserID);

            List<int> wrongProblemIDs = new List<int>();
            bool answerSheetIsScored = true;
            for (int i = 0;i< problemOrder.Count;i++)
            {
                int problemID = problemOrder[i];
                // Every ID in the order must exist in the paper, or the indexer throws.
                ProblemCache problem = problems[problemID];
                AnswerCache ac = null;
                if (answers.ContainsKey(problemID))
                {
                    ac = answers[problemID];
                }
                // An unanswered problem gets a blank answer, so it is scored with the problem's
                // rules and counts toward the totals.
                if (ac == null)
                {
                    ac = new AnswerCache();
                    ac.Type = problem.Type;
                    ac.ProblemID = problem.ProblemID;
                }
                if (problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.TrueOrFalse)
                {
                    // An exact, case-sensitive comparison with the first key. Example: key "B" and
                    // answer "B" give the full mark; "b" gives 0.
                    if (problem.Keys[0] == ac.Value)
                    {
                        ac.Score = Convert.ToDouble(problem.Mark);
                        ac.Right = 1;
                    }
                    else
                    {
                        ac.Score = 0;
                        ac.Right = 0;
                        wrongProblemIDs.Add(problem.ProblemID);
                    }
                    ac.Scored = 1;
                    objectiveTotalScore += Convert.ToDecimal(ac.Score);
                }
                else if (problem.Type == (int)QuestionType.MultipleCorrection)
                {
                    // Multiple answers score all or nothing: every chosen option must match one
                    // key option, each key option is used once, and none may be left over.
                    string[] vs = ac.Value.Split(new char[] { ',' });
                    List<string> ks = new List<string>();
                    foreach (string keyText in problem.Keys)
                    {
                        foreach (string keyPart in keyText.Split(new char[] { ',' }))
                        {
                            ks.Add(keyPart);
                        }
                    }
                    // Example with key "A,C": answer "C,A" gets the full mark; "A" leaves "C"
                    // unmatched and gets 0; "A,B,C" has the extra "B" and gets 0.
                    int mutileScore = 0;
                    int tmpCount = 0;
                    foreach (string myAnswer in vs)
                    {
                        if (ks.Contains(myAnswer))
                        {
                            ks.Remove(myAnswer);
                        }
                        else
                        {
                            mutileScore++;
                        }
                    }
                    tmpCount = ks.Count;
                    if (mutileScore == 0 && tmpCount == 0)
                    {
                        ac.Score = Convert.ToDouble(problem.Mark);
                        ac.Right = 1;
                    }
                    else
                    {
                        ac.Score = 0;
                        ac.Right = 0;
                        wrongProblemIDs.Add(problem.ProblemID);
                    }
                    ac.Scored = 1;
                    objectiveTotalScore += Convert.ToDecimal(ac.Score);
                }
                else if (problem.Type == (int)QuestionType.FillBlank)
                {
                    // Fill-in answers come either as <SUBS><SUB>…</SUB></SUBS> XML or as a comma
                    // list, one value per blank.
                    List<string> studyValues = new List<string>();
                    if (!string.IsNullOrEmpty(ac.ValueText))
                    {
                        if (ac.ValueText.StartsWith("<SUBS>"))
                        {
                            XmlDocument docSubs = new XmlDocument();
                            docSubs.LoadXml(ac.ValueText);
                            foreach (XmlNode node in docSubs.DocumentElement.SelectNodes("SUB"))
                            {
                                studyValues.Add(node.InnerText);
                            }
                        }
                        else
                        {
                            foreach (string s in ac.ValueText.Split(new char[] { ',' }))
                            {
                                studyValues.Add(s);
                            }
                        }
                    }
                    List<string> keys = new List<string>();
                    foreach (string s in problem.Keys)
                    {
                        keys.Add(s);
                    }

                    int count = keys.Count;
                    int rightCount = 0;
                    int curIndex = 0;
                    // Blank i is compared with key i. A key may list alternatives separated by
                    // '|', and both sides are trimmed.
                    foreach (string key in keys)
                    {
                        if (curIndex < studyValues.Count)
                        {
                            foreach (string k in key.Trim().Split(new char[] { '|' }))
                            {
                                if (k.Equals(studyValues[curIndex].Trim()))
                                {
                                    rightCount++;
                                    break;
                                }
                            }
                        }
                        curIndex++;
                    }
                    // The score is right / blanks × mark, rounded to 2. Example: 3 blanks, 2
                    // right, mark 6 gives 4. No keys gives 0/0, which is NaN and is reset to 0.
                    ac.Score = Math.Round(Convert.ToDouble(rightCount) / Convert.ToDouble(count) * Convert.ToDouble(problem.Mark), 2);
                    if (double.IsNaN(ac.Score))
                    {
                        ac.Score = 0;
                    }
                    // Right is 1 when all blanks are right, 0 when none are, and -1 for partial
                    // credit. Here the fill-in score is added to the subjective total.
                    if (rightCount == count)
                    {
                        ac.Right = 1;
                    }
                    else if (rightCount == 0)
                    {
                        ac.Right = 0;
                        wrongProblemIDs.Add(problem.ProblemID);
                    }
                    else
                    {
                        ac.Right = -1;
                    }
                    ac.Scored = 1;
                    actualTotalScore += Convert.ToDecimal(ac.Score);
                }
                else if (problem.Type == 8 || problem.Type == 9)
                {
                    //操作题不在此处评分
                }
                else
                {
                    // Remaining types are subjective. An empty answer scores 0 and is listed as
                    // wrong.
                    if (string.IsNullOrEmpty(ac.ValueText))
                    {
                        ac.Score = 0;
                        ac.Scored = 1;
                        ac.Right = 0;
                        wrongProblemIDs.Add(problem.ProblemID);
                    }
                    else
                    {
                        // With score points defined, key phrases decide the score; without them,
                        // the text similarity to the first key does.
                        if (!string.IsNullOrEmpty(problem.ScorePoints))
                        {
                            double totalScore = 0;
                            double curScore = 0;
                            double oriScore = 0;
                            // Score points are text segments, each followed by a marker such as
                            // "(2分)" in ASCII or full-width brackets. The text before a marker is
                            // its key phrase, '|' separates alternatives, and '&' joins parts that
                            // must all appear.
                            string scoreRegex = @"[\(（]{1}[\s]*(?<score>[\d]+)[\s]*分[\s]*[\)）]{1}";
                            MatchCollection mc = Regex.Matches(problem.ScorePoints, scoreRegex);
                            Dictionary<string, double> dict = new Dictionary<string, double>();
                            int matchEndIndex = 0;
                            foreach (Match m in mc)
                            {
                                // Each segment runs from the end of the previous marker to the
                                // start of this one, stripped of HTML, with &amp; turned back into
                                // '&'.
                                string tmpText = problem.ScorePoints.Substring(matchEndIndex, m.Index - matchEndIndex);
                                tmpText = PROBLEMBuilder.TrimHtml(tmpText);
                                tmpText = tmpText.Replace("&amp;", "&");
                                tmpText = tmpText.Replace("<p>", "");
                                tmpText = tmpText.Replace("</p>", "");
                                matchEndIndex = m.Index + m.Length;
                                curScore = Convert.ToInt32(m.Groups["score"].Value);
                                totalScore += curScore;
                                dict.Add(tmpText, curScore);
                            }
                            // Example: "photosynthesis(2分)chlorophyll&light(3分)" totals 5. An
                            // answer containing "chlorophyll" and "light" but not "photosynthesis"
                            // earns 3, so a 10-mark problem scores 10 × 3 / 5 = 6.
                            foreach (var item in dict)
                            {
                                string keyPoint = item.Key;
                                curScore = item.Value;
                                foreach (string key in keyPoint.Split(new char[] { '|' }))
                                {
                                    string[] keyArray = key.Split(new char[] { '&' });
                                    bool isFullMatch = true;
                                    foreach (string key2 in keyArray)
                                    {
                                        if (!ac.ValueText.Contains(key2))
                                        {
                                            isFullMatch = false;
                                            break;
                                        }
                                    }
                                    if (isFullMatch)
                                    {
                                        oriScore += curScore;
                                        break;
                                    }
                                }
                            }
                            // With no markers found, totalScore is 0, the result is NaN, and the
                            // check below resets it to 0.
                            ac.Score = Math.Round(Convert.ToDouble(problem.Mark) * oriScore / totalScore, 2);
                            Logger.Log(LEVEL.WARN, "TestController.CommitTest2", "根据评分点，求得问答题" + ac.ProblemID + ",得分：" + ac.Score);
                            if (double.IsNaN(ac.Score))
                            {
                                ac.Score = 0;
                            }
                        }
                        else
                        {
                            // Similarity is 1 − edit distance / key length, floored at 0. Example:
                            // a key of 10 characters and a distance of 3 give 0.7, so a 5-mark
                            // problem scores 3.5.
                            int distance = SimilarityScanUtility.EditDistance(problem.Keys[0], ac.ValueText);
                            double sim = 1 - Convert.ToDouble(distance) / Convert.ToDouble(problem.Keys[0].Length);
                            if (sim < 0)
                            {
                                sim = 0;
                            }
                            ac.Score = Math.Round(sim * Convert.ToDouble(problem.Mark), 2);
                            Logger.Log(LEVEL.WARN, "TestController.CommitTest2", "根据相似度，求得问答题" + ac.ProblemID + ",得分：" + ac.Score);
                        }

                        // Within 0.01 of the mark counts as right, a score of 0 or less as wrong,
                        // and anything between as partial.
                        if (Math.Abs(ac.Score - Convert.ToDouble(problem.Mark)) < 0.01)
                        {
                            ac.Right = 1;
                        }
                        else if (ac.Score <= 0)
                        {
                            ac.Right = 0;
                            wrongProblemIDs.Add(problem.ProblemID);
                        }
                        else
                        {
                            ac.Right = -1;
                        }
                        ac.Scored = 1;
                    }
                    actualTotalScore += Convert.ToDecimal(ac.Score);
                    // Any subjective problem marks the whole sheet as not fully scored.
                    answerSheetIsScored = false;
                }
                // Types 8 and 9 are not scored here; their existing score still counts toward the
                // total.
                getScore += Convert.ToDecimal(ac.Score);
                // Partition totals include only special, true/false, fill-in, single-choice and
                // multiple-answer problems, keyed by the trimmed partition name.
                if (problem.Type == (int)QuestionType.SpecialProblem || problem.Type == (int)QuestionType.TrueOrFalse || problem.Type == (int)QuestionType.FillBlank || problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)
                {
                    if (!dictPartition.ContainsKey(problem.PartitionName.Trim()))
                    {
                        dictPartition.Add(problem.PartitionName.Trim(), ac.Score.ToString());
                    }
                    else
                    {
                        double totalValue = Convert.ToDouble(dictPartition[problem.PartitionName.Trim()]);
                        // The total is stored as a string, so it is parsed back before each
                        // addition. Example: two problems worth 2 in the same partition give "4".
                        dictPartition[problem.PartitionName.Trim()] = (totalValue + ac.Score) + "".ToString().Trim();
                    }
                }
            }
            dictPartition.Add("ObjectiveTotalScore", objectiveTotalScore.ToString());
            dictPartition.Add("SubjectiveTotalScore", actualTotalScore.ToString());
            isScored = answerSheetIsScored;
            getScore = Math.Round(getScore, 2);
            decimal getScoreSave = getScore;
            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(testArrangeID);

            Answersheet asw = new Answersheet();
            asw.PaperID = paperID;
            asw.StudentId = tstudents[studentUserID].UserName;
            if (string.IsNullOrEmpty(tstudents[studentUserID].ChineseName))
            {
                tstudents[studentUserID].ChineseName = asw.StudentId;
            }
            asw.StudentName = tstudents[studentUserID].ChineseName;
            asw.DataSubmitted = DateTime.Now;
            asw.Results = "";
            asw.Score = Convert.ToDouble(getScore);
            asw.Scored =isScored;
            // Only the score is saved here, with empty Results; the full result XML is written
            // later when the sheet is recycled.
            AnswerSheetManager.SaveAnswerSheetScore(asw);
            // In task mode the answers are saved and the sheet is recycled at once with force, so
            // there is no waiting for the end time.
            if (CacheManager.GetCache_TestSetting(paperID).TestMode == TestSetting.MODE_TASK)
            {
                AnswerSheetService.SaveAnswers(answers);
                RecyleAnswerSheetCache(tstudents[studentUserID], true);
            }

            if (tstudents.ContainsKey(studentUserID))
            {
                tstudents[studentUserID].Score = Convert.ToDouble(getScoreSave);
            }

            // The commit record stores the IP, the commit type, the reason and the rounded score.
            ExamControlManager.UpdateStudentCommitInfo(testArrangeID, studentUserID, ip, commitType,
                Convert.ToDouble(getScore), commitReason);
            Dictionary<string, string> dicProblem = new Dictionary<string, string>();
            return dictPartition;
        }


        private static bool InsertProblemsToErrorPractice(int userID, Dictionary<int, ProblemCache> problems, Dictionary<int, AnswerCache> answers) { 
            // Finds or creates the user's practice of type 6 named "错题练习", then stores each answer
            // that was scored and got 0 as a practice result with the full mark and the given
            // answer.
            Practice prt=PracticeManager.GetPracticeByTypeID(userID, 6);
            int newPracticeID = 0;
            if (prt == null)
            {
                prt = new Practice();
                prt.UserID = userID;
                prt.ContentID = 0;
                prt.PracticeTitle = "错题练习";
                prt.StartTime = DateTime.Now;
                prt.PracticeType = 6;
                prt.During = 0;
                prt.Finished = 0;
                newPracticeID = PracticeManager.AddPractice(prt);
                
                prt.PracticeID = newPracticeID;
            }
            foreach (var item in answers)
            {
                // Only scored answers with a score of exactly 0 count as wrong. Partial credit is
                // not stored, and every such answer's problem must be in the dictionary.
                if(item.Value.Scored>0 && item.Value.Score== 0.0)
                {
                    ProblemCache problem=problems[item.Key];
                    PracticeResult pr = new PracticeResult();
                    pr.PracticeID = prt.PracticeID;
                    pr.ProblemID = item.Key;
                    pr.PartitionID = problem.PartitionID;
                    pr.FullScore = Convert.ToDouble(problem.Mark);
                    pr.Result = item.Value.Value + item.Value.ValueText;
                    DAL.PracticeResultService.SavePracticeResult(pr);
                }
            }
            return true;
        }

        /// <summary>
        /// 订正相对于交卷来说几乎是逆操作。思路是：
        /// 如果问题换掉了，按新题计，如果问题一样只更新值改了的题。
        /// 换掉了思路：回收重新设计。
        /// 一样的思路：将更改后的值重新同步到前台答题区录入的值可以关联起来。
        /// PaperID,PaperProblesm,StudentUserID,StudenProblems,StudentAnswers(写回StudenProblems,StudentAnswers),TestResults(写回StudenProblems,StudentAnswers)
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus"></param>
        /// <returns></returns>
        public static Dictionary<string, string> CommitRevisal(int paperID, int arrangeID, int studentUserID, int commitStatus)
        {
            // Rescores a student after revision. For each problem the revised answer, if any,
            // replaces the final one. Revised scores are written back, the sheet and commit info
            // are updated, the result XML is rebuilt, and the revision rows are moved into
            // TESTRESULTS_Revisal.
            bool isScored = false;
            decimal objectiveTotalScore = 0;
            decimal getScore = 0;
            decimal actualTotalScore = 0;
            Dictionary<string, string> dictPartition = new Dictionary<string, string>();
            // The final results are the base answers and are also passed to
            // BuildAnswerSheetFromCache below.
            List<AnswerCache> results = AnswerSheetService.GetTestResults(paperID,studentUserID);
            Dictionary<int, AnswerCache> answers = new Dictionary<int, AnswerCache>();
            foreach (AnswerCache ac in results)
            {
                answers.Add(ac.ProblemID, ac);
            }
            // Revision answers come from the cached sheet first. Stored revision rows fill in only
            // problems that the cache does not already hold.
            List<AnswerCache> resultsList = AnswerSheetService.GetTestResults_Revisal(paperID, studentUserID);
            Dictionary<int, AnswerCache> answers_revisal = CacheManager.GetCache_AnswerSheet(paperID, studentUserID);
            foreach (AnswerCache ac in resultsList)
            {
                if (!answers_revisal.ContainsKey(ac.ProblemID))
                {
                    answers_revisal.Add(ac.ProblemID, ac);
                }
            }
            // No final results means an empty dictionary is returned before anything is saved.
            if (results == null || results.Count == 0)
            {
                isScored = false;
                objectiveTotalScore = 0;
                getScore = 0;
                return dictPartition;
            }
            Dictionary<int, ProblemCache> problems = null;
            if (CacheManager.GetCache_TestSetting(paperID).TestMode <= 0)
            {
                problems = CacheManager.GetCache_PaperProblems(paperID);
            }
            else
            {
                problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
            }
            List<int> problemOrder = CacheManager.GetCache_ProblemOrder(arrangeID, studentUserID);

            bool answerSheetIsScored = true;
            for (int i = 0; i < problemOrder.Count; i++)
            {
                int problemID = problemOrder[i];
                ProblemCache problem = problems[problemID];
                AnswerCache ac = null;
                // The base answer is taken from the final results. A blank answer is created when
                // the problem has no result.
                ac = results.Find(new Predicate<AnswerCache>(ac1 => (ac1.ProblemID == problem.ProblemID)));
                if (ac == null)
                {
                    ac = new AnswerCache();
                    ac.Type = problem.Type;
                    ac.ProblemID = problem.ProblemID;
                }
                // A revised answer fully replaces the base answer, so scoring below uses the
                // revised values.
                if (answers_revisal.ContainsKey(problemID))
                {
                    ac = answers_revisal[problemID];
                }
                // The scoring rules match CommitTest2, without collecting wrong problem IDs.
                if (problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.TrueOrFalse)
                {
                    if (problem.Keys[0] == ac.Value)
                    {
                        ac.Score = Convert.ToDouble(problem.Mark);
                        ac.Right = 1;
                    }
                    else
                    {
                        ac.Score = 0;
                        ac.Right = 0;
                    }
                    ac.Scored = 1;
                    objectiveTotalScore += Convert.ToDecimal(ac.Score);
                }
                else if (problem.Type == (int)QuestionType.MultipleCorrection)
                {
                    string[] vs = ac.Value.Split(new char[] { ',' });
                    List<string> ks = new List<string>();
                    foreach (string keyText in problem.Keys)
                    {
                        foreach (string keyPart in keyText.Split(new char[] { ',' }))
                        {
                            ks.Add(keyPart);
                        }
                    }
                    int mutileScore = 0;
                    int tmpCount = 0;
                    foreach (string myAnswer in vs)
                    {
                        if (ks.Contains(myAnswer))
                        {
                            ks.Remove(myAnswer);
                        }
                        else
                        {
                            mutileScore++;
                        }
                    }
                    tmpCount = ks.Count;
                    if (mutileScore == 0 && tmpCount == 0)
                    {
                        ac.Score = Convert.ToDouble(problem.Mark);
                        ac.Right = 1;
                    }
                    else
                    {
                        ac.Score = 0;
                        ac.Right = 0;
                    }
                    ac.Scored = 1;
                    objectiveTotalScore += Convert.ToDecimal(ac.Score);
                }
                else if (problem.Type == (int)QuestionType.FillBlank)
                {
                    List<string> studyValues = new List<string>();
                    if (!string.IsNullOrEmpty(ac.ValueText))
                    {
                        if (ac.ValueText.StartsWith("<SUBS>"))
                        {
                            XmlDocument docSubs = new XmlDocument();
                            docSubs.LoadXml(ac.ValueText);
                            foreach (XmlNode node in docSubs.DocumentElement.SelectNodes("SUB"))
                            {
                                studyValues.Add(node.InnerText);
                            }
                        }
                        else
                        {
                            foreach (string s in ac.ValueText.Split(new char[] { ',' }))
                            {
                                studyValues.Add(s);
                            }
                        }
                    }
                    List<string> keys = new List<string>();
                    foreach (string s in problem.Keys)
                    {
                        keys.Add(s);
                    }

                    int count = keys.Count;
                    int rightCount = 0;
                    int curIndex = 0;
                    foreach (string key in keys)
                    {
                        if (curIndex < studyValues.Count)
                        {
                            foreach (string k in key.Trim().Split(new char[] { '|' }))
                            {
                                if (k.Equals(studyValues[curIndex].Trim()))
                                {
                                    rightCount++;
                                    break;
                                }
                            }
                        }
                        curIndex++;
                    }
                    ac.Score = Math.Round(Convert.ToDouble(rightCount) / Convert.ToDouble(count) * Convert.ToDouble(problem.Mark), 2);
                    if (double.IsNaN(ac.Score))
                    {
                        ac.Score = 0;
                    }
                    if (rightCount == count)
                    {
                        ac.Right = 1;
                    }
                    else if (rightCount == 0)
                    {
                        ac.Right = 0;
                    }
                    else
                    {
                        ac.Right = -1;
                    }
                    ac.Scored = 1;
                    actualTotalScore += Convert.ToDecimal(ac.Score);
                }
                else if (problem.Type == 8 || problem.Type == 9)
                {
                    //操作题不在此处评分
                }
                else
                {
                    if (string.IsNullOrEmpty(ac.ValueText))
                    {
                        ac.Score = 0;
                        ac.Scored = 1;
                        ac.Right = 0;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(problem.ScorePoints))
                        {
                            double totalScore = 0;
                            double curScore = 0;
                            double oriScore = 0;
                            string scoreRegex = @"[\(（]{1}[\s]*(?<score>[\d]+)[\s]*分[\s]*[\)）]{1}";
                            MatchCollection mc = Regex.Matches(problem.ScorePoints, scoreRegex);
                            Dictionary<string, double> dict = new Dictionary<string, double>();
                            int matchEndIndex = 0;
                            foreach (Match m in mc)
                            {
                                string tmpText = problem.ScorePoints.Substring(matchEndIndex, m.Index - matchEndIndex);
                                tmpText = PROBLEMBuilder.TrimHtml(tmpText);
                                tmpText = tmpText.Replace("&amp;", "&");
                                tmpText = tmpText.Replace("<p>", "");
                                tmpText = tmpText.Replace("</p>", "");
                                matchEndIndex = m.Index + m.Length;
                                curScore = Convert.ToInt32(m.Groups["score"].Value);
                                totalScore += curScore;
                                dict.Add(tmpText, curScore);
                            }
                            foreach (var item in dict)
                            {
                                string keyPoint = item.Key;
                                curScore = item.Value;
                                foreach (string key in keyPoint.Split(new char[] { '|' }))
                                {
                                    string[] keyArray = key.Split(new char[] { '&' });
                                    bool isFullMatch = true;
                                    foreach (string key2 in keyArray)
                                    {
                                        if (!ac.ValueText.Contains(key2))
                                        {
                                            isFullMatch = false;
                                            break;
                                        }
                                    }
                                    if (isFullMatch)
                                    {
                                        oriScore += curScore;
                                        break;
                                    }
                                }
                            }
                            ac.Score = Math.Round(Convert.ToDouble(problem.Mark) * oriScore / totalScore, 2);
                            if (double.IsNaN(ac.Score))
                            {
                                ac.Score = 0;
                            }
                        }
                        else
                        {
                            int distance = SimilarityScanUtility.EditDistance(problem.Keys[0], ac.ValueText);
                            double sim = 1 - Convert.ToDouble(distance) / Convert.ToDouble(problem.Keys[0].Length);
                            if (sim < 0)
                            {
                                sim = 0;
                            }
                            ac.Score = Math.Round(sim * Convert.ToDouble(problem.Mark), 2);
                        }
                        if (Math.Abs(ac.Score - Convert.ToDouble(problem.Mark)) < 0.01)
                        {
                            ac.Right = 1;
                        }
                        else if (ac.Score <= 0)
                        {
                            ac.Right = 0;
                        }
                        else
                        {
                            ac.Right = -1;
                        }
                        ac.Scored = 1;
                    }
                    actualTotalScore += Convert.ToDecimal(ac.Score);
                    answerSheetIsScored = false;
                }
                getScore += Convert.ToDecimal(ac.Score);
                if (problem.Type == (int)QuestionType.SpecialProblem || problem.Type == (int)QuestionType.TrueOrFalse || problem.Type == (int)QuestionType.FillBlank || problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)
                {
                    if (!dictPartition.ContainsKey(problem.PartitionName.Trim()))
                    {
                        dictPartition.Add(problem.PartitionName.Trim(), ac.Score.ToString());
                    }
                    else
                    {
                        double totalValue = Convert.ToDouble(dictPartition[problem.PartitionName.Trim()]);
                        dictPartition[problem.PartitionName.Trim()] = (totalValue + ac.Score) + "".ToString().Trim();
                    }
                }
                // Only problems with a revised answer have their score, scored and right columns
                // updated in Answersheet_Cache.
                if (answers_revisal.ContainsKey(problemID))
                {//更新Cache，便于自动阅卷
                    string sql = "update Answersheet_Cache set score=@score,scored=@scored,[right]=@right  where PaperID=@paperID and StudentUserID=@studentUserID and ProblemID=@problemID";
                    IDBHelper dbh = DBUtil.GetInstance();
                    dbh.ExecuteNonQuery(sql,
                        dbh.MakeInParam("score", ac.Score),
                        dbh.MakeInParam("scored", ac.Scored),
                        dbh.MakeInParam("right",ac.Right),
                        dbh.MakeInParam("paperID", paperID),
                        dbh.MakeInParam("studentUserID", studentUserID),
                        dbh.MakeInParam("problemID", problemID));
                }
            }
            dictPartition.Add("ObjectiveTotalScore", objectiveTotalScore.ToString());
            dictPartition.Add("SubjectiveTotalScore", actualTotalScore.ToString());
            isScored = answerSheetIsScored;
            getScore = Math.Round(getScore, 2);
            decimal getScoreSave = getScore;
            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(arrangeID);
            TestStudent study = tstudents[studentUserID];

            Answersheet asw = new Answersheet();
            asw.PaperID = paperID;
            asw.StudentId = tstudents[studentUserID].UserName;
            if (string.IsNullOrEmpty(tstudents[studentUserID].ChineseName))
            {
                tstudents[studentUserID].ChineseName = asw.StudentId;
            }
            asw.StudentName = tstudents[studentUserID].ChineseName;
            asw.DataSubmitted = DateTime.Now;
            asw.Results = "";
            asw.Score = Convert.ToDouble(getScore);
            asw.Scored = isScored;
            AnswerSheetManager.SaveAnswerSheetScore(asw);

            if (tstudents.ContainsKey(studentUserID))
            {
                tstudents[studentUserID].Score = Convert.ToDouble(getScoreSave);
            }

            // The IP is taken from HttpContext.Current, so this method must run inside a request.
            ExamControlManager.UpdateStudentCommitInfo_Revisal(arrangeID, studentUserID, HttpContext.Current.Request.UserHostAddress, commitStatus,
                getScoreSave, string.Empty);
            decimal TotalScore = 0;
            // The result XML is rebuilt with both the final and the revised answers, so it carries
            // a REVISAL element per revised problem. getScoreSave is overwritten by this call.
            asw.Results = BuildAnswerSheetFromCache(paperID, studentUserID, out isScored, out TotalScore, out getScoreSave, answers,answers_revisal);
            // The sheet is modified with the score computed in this method, together with the
            // rebuilt XML and isScored from the rebuild.
            AnswerSheetManager.ModifyAnswerSheet(asw.Results, asw.StudentId, paperID, Convert.ToDouble(getScore), isScored);

            //将更改后的值重新同步到前台答题区录入的值可以关联起来
            string revisalSql = string.Empty;
            // A single batch: update existing revision rows from the cache, insert cache rows that
            // have no revision row yet, then delete the cache rows. The delete must come last,
            // because the first two statements read the cache rows.
            revisalSql += " update TESTRESULTS_Revisal set value=ac.value,valuetext=ac.valuetext,score=ac.score,scored=ac.scored,fullscore=ac.fullscore from TESTRESULTS_Revisal trr inner join [answersheet_CACHE] ac on trr.paperid=ac.paperid and trr.studentuserid=ac.studentuserid and trr.problemid=ac.problemid\r\n                            where ac.paperid=@paperID and ac.studentuserid=@studentUserID\n";
            revisalSql += @" INSERT INTO [dbo].[TESTRESULTS_Revisal]([STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[FullScore],[Right],[TimeSpend],[Index],[Marked],[LASTUPDATED],[Revision],[Comments])
                            SELECT [STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[FullScore],[Right],[TimeSpend],[Index],[Marked],[LASTUPDATED],[Revision],[Comments]  FROM [dbo].[answersheet_CACHE] ac where PaperID=@paperID 
                            and StudentUserID=@studentUserID and not exists (select 1 from TESTRESULTS_Revisal trr2 where trr2.paperid=ac.paperid and trr2.studentuserid=ac.studentuserid and trr2.problemid=ac.problemid)   
";
            revisalSql += " delete answersheet_cache from answersheet_cache ac where ac.paperid=@paperID and ac.studentuserid=@studentUserID";

            IDBHelper dbh2 = DBUtil.GetInstance();
            dbh2.ExecuteNonQuery(revisalSql,
                dbh2.MakeInParam("paperID", paperID),
                dbh2.MakeInParam("studentUserID", studentUserID));

            // The revision list and the cached answers are dropped, so the next read starts from
            // the database.
            string revisalKey = String.Format("ProblemRevisal:{0}:{1}", arrangeID, studentUserID);
            CacheManager.Remove(revisalKey);
            string cacheKey = "AnswerSheet_" + paperID.ToString() + "_"  + studentUserID.ToString();
            CacheManager.Remove(cacheKey);
            Dictionary<string, string> dicProblem = new Dictionary<string, string>();
            return dictPartition;
        }

        #region Commit Test
        /// <summary>
        /// 客户端交卷：累加试卷所有题目的得分并保存。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="testArrangeID"></param>
        /// <param name="studentUserID"></param>
        public static void CommitTestClient(int paperID, int testArrangeID, int studentUserID, int commitType, string commitReason)
        {
            // Totals the scores already stored on the cached answers without rescoring them, then
            // saves the score and commit info.
            bool isScored = false;
            decimal getScore = 0;
            decimal actualTotalScore = 0;
            Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, studentUserID);
            if (answers == null || answers.Count == 0)
            {
                isScored = false;
                return;
            }

            // The student's private paper is always used here, whatever the test mode.
            Dictionary<int, ProblemCache> problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
            List<int> problemOrder = CacheManager.GetCache_ProblemOrder(testArrangeID, studentUserID);

            bool answerSheetIsScored = true;
            for (int i = 0; i < problemOrder.Count; i++)
            {
                int problemID = problemOrder[i];
                ProblemCache problem = problems[problemID];
                AnswerCache ac = null;
                if (answers.ContainsKey(problemID))
                {
                    ac = answers[problemID];
                }
                if (ac == null)
                {
                    ac = new AnswerCache();
                    ac.Type = problem.Type;
                    ac.ProblemID = problem.ProblemID;
                }
                // Missing answers add 0. The saved sheet gets the score rounded to 2, while the
                // commit info gets the unrounded value.
                getScore += Convert.ToDecimal(ac.Score);
            }
            isScored = answerSheetIsScored;

            Dictionary<int, TestStudent> tstudents = CacheManager.GetCache_TestStudents(testArrangeID);
            AnswerSheetManager.SaveAnswerSheetScore(new Answersheet()
                                                    {
                                                        PaperID = paperID,
                                                        StudentId = tstudents[studentUserID].UserName,
                                                        StudentName = tstudents[studentUserID].ChineseName,
                                                        DataSubmitted = DateTime.Now,
                                                        Results = "",
                                                        Score = Math.Round(Convert.ToDouble(getScore), 2),
                                                        Scored = isScored
                                                    });
            ExamControlManager.UpdateStudentCommitInfo(testArrangeID, studentUserID, commitType, Convert.ToDouble(getScore));
        }



        /// <summary>
        /// 从缓存中读取作答（主要用于客户端从内存中读取当前考生的作答，服务器端避免使用该方法读取作答。）
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static string GetAnswerSheetFromCache(int paperID, int studentUserID, out  bool isScored, out decimal objectiveTotalScore, out decimal getScore)
        {
            // Reads the cached answers. When there are none, it returns an empty string with every
            // output set to false or 0.
            Dictionary<int, AnswerCache> answers = CacheManager.GetCache_AnswerSheet(paperID, studentUserID);
            if (answers == null || answers.Count == 0)
            {
                isScored = false;
                objectiveTotalScore = 0;
                getScore = 0;
                return string.Empty;
            }
            return GetAnswerSheetFromCache(paperID, studentUserID, out isScored, out  objectiveTotalScore, out  getScore, answers);
        }

        /// <summary>
        /// 根据Cache中TestStudent信息构建出一张当前考生试卷的XML内容。
        /// 过程：首先根据PaperProblems和Stuent信息拿出当前学生做完的所有问题；
        /// 其次检查完成的每一个问题是否有答案；
        /// 如果学员没有选择答案，并且提交试卷，则设定其相关问题的相关属性值。
        /// <b>本设计满足学员电脑死机情况下还可以回收试卷以达到更新目的</b>
        /// 计算过程首先根据每一小题的类型，分别进行处理，然后累加计算得分。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static string BuildAnswerSheetFromCache(int paperID, int studentUserID, out  bool isScored, out decimal objectiveTotalScore, out decimal getScore, Dictionary<int, AnswerCache> answers)
        {
            // Forwards without revision answers, so no REVISAL elements are produced.
            return BuildAnswerSheetFromCache(paperID, studentUserID, out isScored, out objectiveTotalScore, out getScore, answers, null);
        }

        public static string GetAnswerSheetFromCache(int paperID, int studentUserID, out bool isScored, out decimal objectiveTotalScore, out decimal getScore, Dictionary<int, AnswerCache> answers)
        {
            // Same as BuildAnswerSheetFromCache without revision answers.
            return BuildAnswerSheetFromCache(paperID, studentUserID, out isScored, out objectiveTotalScore, out getScore, answers, null);
        }

        /// <summary>
        /// 构建考生的答卷，以XML文本的形式返回，Result.aspx中会被使用。
        /// 该方法用于载入答案的时候使用，用来将集中存储的答题区数据生成XML文件，以载入试卷的方式来做试卷回显。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static string BuildAnswerSheetFromCache(int paperID, int studentUserID, out  bool isScored, out decimal objectiveTotalScore, out decimal getScore, Dictionary<int, AnswerCache> answers,Dictionary<int,AnswerCache> answers_revisal)
        {
            // Scores every problem in the stored order and writes each score to Answersheet_Cache.
            // It returns <PRESULT> with one PR element per problem (answer, time, result), an
            // optional REVISAL element, and a closing RANDOMS list.
            objectiveTotalScore = 0;
            decimal actualTotalScore = 0;
            // No answers means an empty string and zero outputs, with nothing written.
            if (answers == null || answers.Count == 0)
            {
                isScored = false;
                objectiveTotalScore = 0;
                getScore = 0;
                return string.Empty;
            }
            TestSetting ts = CacheManager.GetCache_TestSetting(paperID);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<PRESULT></PRESULT>");
            XmlElement eleRandoms = doc.CreateElement("RANDOMS");
            int index = 0;
            Dictionary<int, ProblemCache> problems=null;
            // Mode 0 or below uses the shared paper; otherwise the student's private paper.
            if (ts.TestMode <= 0)
            {
                problems = CacheManager.GetCache_PaperProblems(paperID);
            }
            else
            {
                problems = CacheManager.GetCache_StudentPaperProblems(paperID, studentUserID);
            }
            List<int> problemOrder = new List<int>();   
            // The stored order is read from the database. When it is empty, real problems follow
            // the order of the problem dictionary.
            string storedOrder = TestPaperStudentsService.GetStudentProblemOrder(paperID, studentUserID);//这一句相当耗时，因为没有从Cache中读取。
            if (string.IsNullOrEmpty(storedOrder))
            {
                foreach (KeyValuePair<int, ProblemCache> kp in problems)
                {
                    if (!kp.Value.IsGroup)
                    {
                        problemOrder.Add(kp.Value.ProblemID);
                    }
                }
            }
            else
            {
                string[] orders = storedOrder.Split(',');
                for (int i = 0; i < orders.Length; i++)
                {
                    problemOrder.Add(Convert.ToInt32(orders[i]));
                }
            }
      
            getScore = 0;
            bool answerSheetIsScored = true;
            //试题评分规则
            bool autoMarkSubject = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("EXAM_AutoMarkSubjectiveProblem"), true);


            // Subjective auto-scoring is controlled by EXAM_AutoMarkSubjectiveProblem and is on by
            // default.
            for (int i = 0; i < problemOrder.Count; i++)
            {
                int problemID = problemOrder[i];
                // IDs not found in the paper are logged and skipped, so they get no PR element and
                // no score.
                if (!problems.ContainsKey(problemID))
                {
                    Logger.Log(LEVEL.INFO, "TestController.GetAnswerSheetFromCache", "试卷中找不到题目ProblemID:" + problemID);
                    continue;
                }
                ProblemCache problem = problems[problemID];
                AnswerCache ac = null;
                AnswerCache ac_revisal = null;
                // An unanswered problem gets a blank answer for the current student, so it still
                // produces a PR element.
                if (answers.ContainsKey(problemID) )
                {
                    ac = answers[problemID];
                }
                else
                {
                    ac = new AnswerCache();
                    ac.Type = problem.Type;
                    ac.ProblemID = problem.ProblemID;
                    ac.StudentUserID = studentUserID;
                }
                // The revised answer, when given, is scored next to the original, and totals use
                // the revised score.
                if (answers_revisal!=null && answers_revisal.ContainsKey(problemID))
                {
                    ac_revisal = answers_revisal[problemID];
                }
                if (problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.TrueOrFalse)
                {
                    //选择题和判断题
                    if (problem.SubPoints != null && problem.SubPoints.Count > 0 && problem.SubPoints.Count == problem.Subs.Count)
                    {
                        // When every option has POINTS, the chosen option's points are the score
                        // and Right is always 1. Example: points [0, 1, 3] and Value "2" give 3;
                        // an index beyond the options keeps the previous score.
                        int curIndex = -1;
                        if (!string.IsNullOrEmpty(ac.Value))
                        {
                            curIndex = Convert.ToInt32(ac.Value); 
                            if (curIndex < problem.Subs.Count)
                            {
                                ac.Score = problem.SubPoints[curIndex];
                            }
                        }
                        ac.Right = 1;
                        if (ac_revisal != null)
                        {
                            if (!string.IsNullOrEmpty(ac_revisal.Value))
                            {
                                curIndex = Convert.ToInt32(ac_revisal.Value);
                                if (curIndex < problem.Subs.Count)
                                {
                                    ac_revisal.Score = problem.SubPoints[curIndex];
                                }
                            }
                            ac_revisal.Right = 1;
                        }
                    }
                    else
                    {
                        // Otherwise an exact match with the first key gives the full mark and
                        // anything else gives 0, for both the original and the revised answer.
                        if (problem.Keys[0] == ac.Value)
                        {
                            ac.Score = Convert.ToDouble(problem.Mark);
                            ac.Right = 1;
                        }
                        else
                        {
                            ac.Score = 0;
                            ac.Right = 0;
                        }
                        if (ac_revisal != null)
                        {
                            if (problem.Keys[0] == ac_revisal.Value)
                            {
                                ac_revisal.Score = Convert.ToDouble(problem.Mark);
                                ac_revisal.Right = 1;
                            }
                            else
                            {
                                ac_revisal.Score = 0;
                                ac_revisal.Right = 0;
                            }
                        }
                    }
                    // Choice answers are always marked as scored.
                    ac.Scored = 1;
                }
                else if (problem.Type == (int)QuestionType.MultipleCorrection)
                {
                    // Multiple answers score all or nothing as in CommitTest2. A revised answer of
                    // this type is not rescored here and keeps its stored score.
                    string[] vs = ac.Value.Split(new char[] { ',' });
                    List<string> ks = new List<string>();
                    foreach (string keyText in problem.Keys)
                    {
                       foreach (string keyPart in keyText.Split(new char[]{','}))
                       {
                           ks.Add(keyPart);
                       }
                    }
                    int mutileScore = 0;
                    int tmpCount = 0;
                    foreach (string myAnswer in vs)
                    {
                        if (ks.Contains(myAnswer))
                        {
                            ks.Remove(myAnswer);
                        }
                        else
                        {
                            mutileScore++;
                        }
                    }
                    tmpCount = ks.Count;
                    if (mutileScore == 0 && tmpCount == 0)
                    {
                        ac.Score = Convert.ToDouble(problem.Mark);
                        ac.Right = 1;
                    }
                    else
                    {
                        ac.Score = 0;
                        ac.Right = 0;
                    }
                    ac.Scored = 1;
                }
                else if (problem.Type == (int)QuestionType.FillBlank)
                {
                    //检查是否是未判分的。
                    if (ac.Scored > 0 || ac.Score > 0)
                    {
                        // A fill-in answer that already has a score or a scored flag, for example
                        // from manual marking, is kept as it is, and its revision is not rescored
                        // either.
                        Logger.Log(LEVEL.INFO, "填空题保留分数", "problemid:" + ac.ProblemID + ",score:" + ac.Score + ",Scored:" + ac.Scored);
                    }
                    else
                    {
                        List<string> studyValues = new List<string>();
                        if (!string.IsNullOrEmpty(ac.ValueText))
                        {
                            if (ac.ValueText.StartsWith("<SUBS>"))
                            {
                                XmlDocument docSubs = new XmlDocument();
                                try
                                {
                                    // TrimChar is applied before parsing. On failure every
                                    // character code is logged and the exception is rethrown, so
                                    // one bad answer stops the whole build.
                                    docSubs.LoadXml(Common.Util.TrimChar(ac.ValueText));
                                    foreach (XmlNode node in docSubs.DocumentElement.SelectNodes("SUB"))
                                    {
                                        studyValues.Add(node.InnerText);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string tmpStr = string.Empty;
                                    string tmpValue = ac.ValueText;
                                    for (int k = 0; k < tmpValue.Length; k++)
                                    {
                                        char ch = tmpValue[k];
                                        tmpStr += Convert.ToString((int)ch) + "|";
                                    }
                                    Logger.Log(LEVEL.INFO, "调试GetAnswerSheetFromCache", "problemID:" + problem.ProblemID + ",answerText:" + tmpStr);
                                    throw ex;
                                }
                            }
                            else
                            {
                                foreach (string s in ac.ValueText.Split(new char[] { ',' }))
                                {
                                    studyValues.Add(s);
                                }
                            }
                        }

                        List<string> keys = new List<string>();
                        foreach (string s in problem.Keys)
                        {
                            // Keys are stripped of HTML with NoHTML before comparison, which
                            // CommitTest2 does not do.
                            keys.Add(PROBLEMLoader.NoHTML(s));
                        }

                        int count = keys.Count;
                        int rightCount = 0;
                        int curIndex = 0;
                        foreach (string key in keys)
                        {
                            if (curIndex < studyValues.Count)
                            {
                                foreach (string k in key.Trim().Split(new char[] { '|' }))
                                {
                                    if (k.Equals(studyValues[curIndex].Trim()))
                                    {
                                        rightCount++;
                                        break;
                                    }
                                }
                            }
                            curIndex++;
                        }
                        // Example: 4 blanks, 3 right, mark 8 gives 6. With no keys the result is
                        // NaN, which is reset to 0 below.
                        ac.Score = Math.Round(  (double)rightCount / (double)count * Convert.ToDouble(problem.Mark),2);
                        if (rightCount == count)
                        {
                            ac.Right = 1;
                        }
                        else if (rightCount == 0)
                        {
                            ac.Right = 0;
                        }
                        else
                        {
                            ac.Right = -1;
                        }
                        ac.Scored = 1;
                        if (double.IsNaN(ac.Score))
                        {
                            ac.Score = 0;
                        }
                        // The revised fill-in answer is scored the same way against the same
                        // cleaned keys.
                        if (ac_revisal != null)
                        {
                            studyValues = new List<string>();
                            if (!string.IsNullOrEmpty(ac_revisal.ValueText))
                            {
                                if (ac_revisal.ValueText.StartsWith("<SUBS>"))
                                {
                                    XmlDocument docSubs = new XmlDocument();
                                    try
                                    {
                                        docSubs.LoadXml(Common.Util.TrimChar(ac_revisal.ValueText));
                                        foreach (XmlNode node in docSubs.DocumentElement.SelectNodes("SUB"))
                                        {
                                            studyValues.Add(node.InnerText);
                                        }
                                    }
                                    catch (Exception ex)
                                    {                                        
                                        string tmpStr = string.Empty;
                                        string tmpValue = ac_revisal.ValueText;
                                        for (int k = 0; k < tmpValue.Length; k++)
                                        {
                                            char ch = tmpValue[k];
                                            tmpStr += Convert.ToString((int)ch) + "|";
                                        }
                                        Logger.Log(LEVEL.INFO, "调试GetAnswerSheetFromCache", "problemID:" + problem.ProblemID + ",answerText:" + tmpStr);
                                        throw ex;
                                    }
                                }
                                else
                                {
                                    foreach (string s in ac_revisal.ValueText.Split(new char[] { ',' }))
                                    {
                                        studyValues.Add(s);
                                    }
                                }
                            }
                            count = keys.Count;
                            rightCount = 0;
                            curIndex = 0;
                            foreach (string key in keys)
                            {
                                if (curIndex < studyValues.Count)
                                {
                                    foreach (string k in key.Trim().Split(new char[] { '|' }))
                                    {
                                        if (k.Equals(studyValues[curIndex].Trim()))
                                        {
                                            rightCount++;
                                            break;
                                        }
                                    }
                                }
                                curIndex++;
                            }
                            ac_revisal.Score = Math.Round((double)rightCount / (double)count * Convert.ToDouble(problem.Mark), 2);
                            if (rightCount == count)
                            {
                                ac_revisal.Right = 1;
                            }
                            else if (rightCount == 0)
                            {
                                ac_revisal.Right = 0;
                            }
                            else
                            {
                                ac_revisal.Right = -1;
                            }
                            ac_revisal.Scored = 1;
                            if (double.IsNaN(ac_revisal.Score))
                            {
                                ac_revisal.Score = 0;
                            }
                        }
                    }
                }
                else if (problem.Type != 8 && problem.Type != 9)
                {
                    // Type 12 takes its score from the answer itself: Value first, then ValueText
                    // if present. Example: Value "2" and ValueText "3.5" give 3.5; a non-numeric
                    // ValueText sets 0 because TryParse writes 0 on failure.
                    if (problem.Type == 12)
                    {
                        //剪贴板填空题，目前默认一个空格，存储空格得分值
                        double blankScore = 0;
                        if (!string.IsNullOrEmpty(ac.Value))
                        {
                            double.TryParse(ac.Value, out blankScore);
                        }
                        if (!string.IsNullOrEmpty(ac.ValueText))
                        {
                            double.TryParse(ac.ValueText, out blankScore);
                        }
                        ac.Score = blankScore;
                    }
                    else
                    {
                        // A subjective answer that was already scored is kept, and nothing is
                        // recomputed.
                        if (ac.Scored > 0 || ac.Score > 0)
                        {
                            Logger.Log(LEVEL.INFO, "问答题保留分数", "problemid:" + ac.ProblemID + ",score:" + ac.Score + ",Scored:" + ac.Scored);
                        }
                        else if (!autoMarkSubject)
                        {
                            // With auto-scoring off, Scored -1 marks the answer for manual
                            // marking, with a score of 0.
                            ac.Score = 0;
                            ac.Scored = -1;
                            ac.Right = 0;
                            Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheetFromCache","paperID:"+paperID+",studentUserID:"+studentUserID+",problemID:"+ac.ProblemID+",主观题不阅卷。");
                        }
                        else
                        {
                            // An empty subjective answer gets 0 and counts as scored.
                            if (string.IsNullOrEmpty(ac.ValueText))
                            {
                                ac.Score = 0;
                                ac.Scored = 1;
                                ac.Right = 0;
                                Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheetFromCache", "paperID:" + paperID + ",studentUserID:" + studentUserID + ",problemID:" + ac.ProblemID + ",小题未作答！");
                            }
                            else
                            {
                                #region "处理采分点型问题"
                                // The same score-point matching as in CommitTest2, using decimal
                                // arithmetic.
                                if (!string.IsNullOrEmpty(problem.ScorePoints))
                                {
                                    decimal totalScore = 0;
                                    decimal curScore = 0;
                                    decimal oriScore = 0;
                                    string scoreRegex = @"[\(（]{1}[\s]*(?<score>[\d]+)[\s]*分[\s]*[\)）]{1}";
                                    MatchCollection mc = Regex.Matches(problem.ScorePoints, scoreRegex);
                                    Dictionary<string, decimal> dict = new Dictionary<string, decimal>();
                                    int matchEndIndex = 0;
                                    foreach (Match m in mc)
                                    {
                                        string tmpText = problem.ScorePoints.Substring(matchEndIndex, m.Index - matchEndIndex);
                                        tmpText = PROBLEMBuilder.TrimHtml(tmpText);
                                        tmpText = tmpText.Replace("&amp;", "&");
                                        tmpText = tmpText.Replace("<p>", "");
                                        tmpText = tmpText.Replace("</p>", "");
                                        matchEndIndex = m.Index + m.Length;
                                        curScore = Convert.ToInt32(m.Groups["score"].Value);
                                        totalScore += curScore;
                                        dict.Add(tmpText, curScore);
                                    }
                                    foreach (var item in dict)
                                    {
                                        string keyPoint = item.Key;
                                        curScore = item.Value;
                                        foreach (string key in keyPoint.Split(new char[] { '|' }))
                                        {
                                            string[] keyArray = key.Split(new char[] { '&' });
                                            bool isFullMatch = true;
                                            foreach (string key2 in keyArray)
                                            {
                                                if (!ac.ValueText.Contains(key2))
                                                {
                                                    isFullMatch = false;
                                                    break;
                                                }
                                            }
                                            if (isFullMatch)
                                            {
                                                oriScore  += curScore;
                                                break;
                                            }
                                        }
                                    }
                                    // When no markers were found, the score is left unchanged and
                                    // the case is logged instead of dividing by zero.
                                    if (totalScore > Decimal.Zero)
                                    {
                                        ac.Score = Convert.ToDouble(Math.Round(
                                                                        (Convert.ToDecimal(problem.Mark)*oriScore/totalScore),
                                                                       2));
                                        Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheetFromCache", "根据采分点，求得问答题" + ac.ProblemID + ",得分：" + ac.Score);
                                    }
                                    else
                                    {
                                        Logger.Log(LEVEL.INFO, "BuildAnswerSheetFromCache", 
                                                   "采分点评分异常。paperID:" + paperID + " studentUserID:" + studentUserID +
                                                   " problemID: " + problem.ProblemID + " scorePoints:" +
                                                   problem.ScorePoints);
                                    }
                                }
                                else
                                {
                                    #region "处理相似度问题"
                                    // Similarity scoring follows the same formula as in
                                    // CommitTest2.
                                    int distance = SimilarityScanUtility.EditDistance(problem.Keys[0], ac.ValueText);
                                    double sim = 1 - Convert.ToDouble(distance) / Convert.ToDouble(problem.Keys[0].Length);
                                    if (sim < 0)
                                    {
                                        sim = 0;
                                    }
                                    ac.Score = Math.Round(sim * Convert.ToDouble(problem.Mark),2);
                                    Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheetFromCache", "根据相似度，求得问答题" + ac.ProblemID + ",得分：" + ac.Score);
                                    #endregion
                                }
                                if (Math.Abs(ac.Score - Convert.ToDouble(problem.Mark)) < 0.01)
                                {
                                    ac.Right = 1;
                                }
                                else if (ac.Score <= 0)
                                {
                                    ac.Right = 0;
                                }
                                else
                                {
                                    ac.Right = -1;
                                }
                                // Even auto-scored subjective answers keep Scored -1, so they stay
                                // open for review.
                                ac.Scored = -1;
                                if (double.IsNaN(ac.Score))
                                {
                                    ac.Score = 0;
                                }
                                actualTotalScore += Convert.ToDecimal(ac.Score);
                                #endregion
                            }
                        }
                        // Any subjective problem, including type 12, marks the sheet as not fully
                        // scored.
                        answerSheetIsScored = false;
                    }
                }
                // A final guard, so that a NaN score never reaches the totals or the XML.
                if (double.IsNaN(ac.Score))
                {
                    ac.Score = 0;
                }
                // Without a revision the original score is added, with one the revised score.
                // True/false, single-choice and multiple-answer scores go to actualTotalScore, and
                // all other types go to the objectiveTotalScore output.
                if (ac_revisal == null)
                {
                    getScore += Convert.ToDecimal(ac.Score);
                    if (problem.Type == (int)QuestionType.TrueOrFalse || problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)
                    {
                        actualTotalScore += Convert.ToDecimal(ac.Score);
                    }
                    else
                    {
                        objectiveTotalScore += Convert.ToDecimal(ac.Score);
                    }
                }
                else
                {
                    getScore += Convert.ToDecimal(ac_revisal.Score);
                    if (problem.Type == (int)QuestionType.TrueOrFalse || problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)
                    {
                        actualTotalScore += Convert.ToDecimal(ac_revisal.Score);
                    }
                    else
                    {
                        objectiveTotalScore += Convert.ToDecimal(ac_revisal.Score);
                    }
                }
                // Each problem produces PR with PID and TYPE, then ANSWER (MAIN, SUBS and optional
                // COMMENTS), TIME with SPEND, and RESULT with RIGHT, SCORED and SCORE.
                XmlElement eleProblem = doc.CreateElement("PR");
                eleProblem.SetAttribute("PID", problem.ProblemID.ToString());
                eleProblem.SetAttribute("TYPE", problem.Type.ToString());
                XmlElement eleAnswer = doc.CreateElement("ANSWER");
                XmlElement eleMain = doc.CreateElement("MAIN");
                XmlElement eleSubs = doc.CreateElement("SUBS");
                // Fill-in answers in XML form are imported as the SUBS element; a comma list
                // becomes one SUB per value; a null ValueText leaves SUBS empty.
                if (problem.Type == (int)QuestionType.FillBlank)
                {
                    // For fill-in problems a null ValueText leaves SUBS empty.
                    if (ac.ValueText != null && ac.ValueText.StartsWith("<SUBS>"))
                    {
                        XmlDocument docsubs = new XmlDocument();
                        docsubs.LoadXml(Common.Util.TrimChar(ac.ValueText));
                        eleSubs = (XmlElement) doc.ImportNode(docsubs.DocumentElement, true);
                    }
                    else if (ac.ValueText != null)
                    {
                        foreach (string s in ac.ValueText.Split(new char[] { ',' }))
                        {
                            XmlElement eleSub = doc.CreateElement("SUB");
                            eleSub.InnerText = s;
                            eleSubs.AppendChild(eleSub);
                        }
                    }
                }
                else if (problem.Type == 8 || problem.Type == 9)
                {
                    // For types 8 and 9, ValueText is XML whose ATTACHMENTS and RULES nodes are
                    // copied into ANSWER.
                    XmlDocument doc2 = new XmlDocument();
                    if (!string.IsNullOrEmpty(ac.ValueText))
                    {
                        doc2.LoadXml(ac.ValueText);
                        XmlNode node = doc2.DocumentElement.SelectSingleNode("ATTACHMENTS");
                        if (node != null)
                        {
                            eleAnswer.AppendChild(doc.ImportNode(node, true));
                        }
                        XmlNode nodeRule = doc2.DocumentElement.SelectSingleNode("RULES");
                        if (nodeRule != null)
                        {
                          eleAnswer.AppendChild(doc.ImportNode(nodeRule, true));
                        }
                    }
                }
                else if (problem.Type == (int)QuestionType.TrueOrFalse || problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)
                {
                    // Choice types put Value into MAIN as CDATA and build SUBS from ValueText in
                    // the same way as fill-in answers.
                    eleMain.AppendChild(doc.CreateCDataSection(ac.Value));
                    if (!string.IsNullOrEmpty(ac.ValueText))
                    {
                        if (ac.ValueText.StartsWith("<SUBS>"))
                        {
                            XmlDocument docsubs = new XmlDocument();
                            docsubs.LoadXml(ac.ValueText);
                            eleSubs = (XmlElement) doc.ImportNode(docsubs.DocumentElement, true);
                        }
                        else
                        {
                            foreach (string s in ac.ValueText.Split(new char[] { ',' }))
                            {
                                XmlElement eleSub = doc.CreateElement("SUB");
                                eleSub.InnerText = s;
                                eleSubs.AppendChild(eleSub);
                            }
                        }
                    }
                }
                else
                {
                    // All other types store Value followed by ValueText in MAIN.
                    eleMain.AppendChild(doc.CreateCDataSection(ac.Value + ac.ValueText));
                }
                eleAnswer.AppendChild(eleMain);
                eleAnswer.AppendChild(eleSubs);
                // Comments are written only when they are not empty.
                if (!string.IsNullOrEmpty(ac.Comments))
                {
                    XmlElement eleComments = doc.CreateElement("COMMENTS");
                    eleComments.AppendChild(doc.CreateCDataSection(ac.Comments));
                    eleAnswer.AppendChild(eleComments);
                }
                eleProblem.AppendChild(eleAnswer);

                XmlElement eleTime = doc.CreateElement("TIME");
                eleTime.SetAttribute("SPEND", ac.Timespend.ToString());
                eleProblem.AppendChild(eleTime);

                XmlElement eleResult = doc.CreateElement("RESULT");
                eleResult.SetAttribute("RIGHT", ac.Right.ToString());
                eleResult.SetAttribute("SCORED", ac.Scored.ToString());
                eleResult.SetAttribute("SCORE", ac.Score.ToString());
                eleProblem.AppendChild(eleResult);

                doc.DocumentElement.AppendChild(eleProblem);

                if (ac_revisal != null)
                {
                    // REVISAL mirrors the PR layout for the revised answer and follows its PR
                    // directly.
                    XmlElement eleProblem_Revisal = doc.CreateElement("REVISAL");
                    eleProblem_Revisal.SetAttribute("PID", problem.ProblemID.ToString());
                    eleProblem_Revisal.SetAttribute("TYPE", problem.Type.ToString());
                    XmlElement eleAnswer_Revisal = doc.CreateElement("ANSWER");
                    XmlElement eleMain_Revisal = doc.CreateElement("MAIN");
                    XmlElement eleSubs_Revisal = doc.CreateElement("SUBS");
                    if (problem.Type == (int)QuestionType.FillBlank)
                    {
                        if (ac_revisal.ValueText.StartsWith("<SUBS>"))
                        {
                            XmlDocument docsubs = new XmlDocument();
                            docsubs.LoadXml(Common.Util.TrimChar(ac_revisal.ValueText));
                            eleSubs_Revisal = (XmlElement)doc.ImportNode(docsubs.DocumentElement, true);
                        }
                        else
                        {
                            foreach (string s in ac_revisal.ValueText.Split(new char[] { ',' }))
                            {
                                XmlElement eleSub = doc.CreateElement("SUB");
                                eleSub.InnerText = s;
                                eleSubs_Revisal.AppendChild(eleSub);
                            }
                        }
                    }
                    else if (problem.Type == 8 || problem.Type == 9)
                    {
                        XmlDocument doc2 = new XmlDocument();
                        if (!string.IsNullOrEmpty(ac_revisal.ValueText))
                        {
                            doc2.LoadXml(ac_revisal.ValueText);
                            XmlNode node = doc2.DocumentElement.SelectSingleNode("ATTACHMENTS");
                            if (node != null)
                            {
                                eleAnswer_Revisal.AppendChild(doc.ImportNode(node, true));
                            }
                            XmlNode nodeRule = doc2.DocumentElement.SelectSingleNode("RULES");
                            if (nodeRule != null)
                            {
                                eleAnswer_Revisal.AppendChild(doc.ImportNode(nodeRule, true));
                            }
                        }
                    }
                    else if (problem.Type == (int)QuestionType.TrueOrFalse || problem.Type == (int)QuestionType.MultipleChoice || problem.Type == (int)QuestionType.MultipleCorrection)
                    {
                        eleMain_Revisal.AppendChild(doc.CreateCDataSection(ac_revisal.Value));
                        if (!string.IsNullOrEmpty(ac_revisal.ValueText))
                        {
                            if (ac_revisal.ValueText.StartsWith("<SUBS>"))
                            {
                                XmlDocument docsubs = new XmlDocument();
                                docsubs.LoadXml(ac_revisal.ValueText);
                                eleSubs_Revisal = (XmlElement)doc.ImportNode(docsubs.DocumentElement, true);
                            }
                            else
                            {
                                foreach (string s in ac_revisal.ValueText.Split(new char[] { ',' }))
                                {
                                    XmlElement eleSub = doc.CreateElement("SUB");
                                    eleSub.InnerText = s;
                                    eleSubs_Revisal.AppendChild(eleSub);
                                }
                            }
                        }
                    }
                    else
                    {
                        eleMain_Revisal.AppendChild(doc.CreateCDataSection(ac_revisal.Value + ac_revisal.ValueText));
                    }
                    eleAnswer_Revisal.AppendChild(eleMain_Revisal);
                    eleAnswer_Revisal.AppendChild(eleSubs_Revisal);
                    if (!string.IsNullOrEmpty(ac_revisal.Comments))
                    {
                        XmlElement eleComments = doc.CreateElement("COMMENTS");
                        eleComments.AppendChild(doc.CreateCDataSection(ac_revisal.Comments));
                        eleAnswer_Revisal.AppendChild(eleComments);
                    }
                    eleProblem_Revisal.AppendChild(eleAnswer_Revisal);

                    XmlElement eleTime_Revisal = doc.CreateElement("TIME");
                    eleTime_Revisal.SetAttribute("SPEND", ac_revisal.Timespend.ToString());
                    eleProblem_Revisal.AppendChild(eleTime_Revisal);

                    XmlElement eleResult_Revisal = doc.CreateElement("RESULT");
                    eleResult_Revisal.SetAttribute("RIGHT", ac_revisal.Right.ToString());
                    eleResult_Revisal.SetAttribute("SCORED", ac_revisal.Scored.ToString());
                    eleResult_Revisal.SetAttribute("SCORE", ac_revisal.Score.ToString());
                    eleProblem_Revisal.AppendChild(eleResult_Revisal);
                    doc.DocumentElement.AppendChild(eleProblem_Revisal);
                }
                // ARRAYINDEX and PROBLEMINDEX are both the zero-based position in the output.
                // Example: the third problem written gets "2" for both.
                XmlElement eleRandom = doc.CreateElement("RANDOM");
                eleRandom.SetAttribute("ARRAYINDEX", index.ToString());
                eleRandom.SetAttribute("PROBLEMINDEX", index.ToString());
                eleRandoms.AppendChild(eleRandom);
                index++;

                // The database row gets the revised values when there is a revision, so
                // Answersheet_Cache holds the latest scoring.
                decimal score = Convert.ToDecimal(ac.Score);
                int scored = ac.Scored;
                int right = ac.Right;
                if (ac_revisal != null) {
                    score = Convert.ToDecimal(ac_revisal.Score);
                    scored = ac_revisal.Scored;
                    right = ac_revisal.Right;
                }
                // One UPDATE per problem, matched by paper, student and problem.
                string sql = "update Answersheet_Cache set score=@score,scored=@scored,[right]=@right  where PaperID=@paperID and StudentUserID=@studentUserID and ProblemID=@problemID";
                IDBHelper dbh = DBUtil.GetInstance();
                dbh.ExecuteNonQuery(sql,
                    dbh.MakeInParam("score", score),
                    dbh.MakeInParam("scored", scored),
                    dbh.MakeInParam("right", right),
                    dbh.MakeInParam("paperID", paperID),
                    dbh.MakeInParam("studentUserID", studentUserID),
                    dbh.MakeInParam("problemID", problemID));
            }
            // RANDOMS is appended after all PR and REVISAL elements.
            doc.DocumentElement.AppendChild(eleRandoms);
            isScored = answerSheetIsScored;
            // The total is rounded to 2 decimals only at the end, so rounding of single problems
            // does not add up.
            getScore = Math.Round(getScore, 2);
            return doc.OuterXml;
        }

        #endregion

        #region 辅助方法
        /// <summary>
        /// 从缓存中读取考生的答卷结果。
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static string GetAnswerSheetResults(int paperID, int studentUserID)
        {
            // Returns only the result XML; the scores are discarded.
            bool isScored = false;
            decimal objectiveTotalScore = 0;
            decimal getScore = 0;

            return GetAnswerSheetFromCache(paperID, studentUserID, out isScored
                , out objectiveTotalScore, out getScore);
        }
        #endregion
        
        #region 考场控制
        private static string FormatIPTo3Length(string pIp)
        {
            string[] ips = pIp.Split(new char[] { '.' });
            string result = "";
            foreach (string s in ips)
            {
                if (s.Length < 4)
                {
                    result += s.PadLeft(3, '0');
                }
                else
                {
                    result += s;
                }
            }
            return result;
        }


        public static bool Control_AddTime(int arrangeID, int minitues)
        {
            return false;
        }

        public static bool Control_StartExamNow(int arrangeID)
        {
            return false;
        }



        public static bool Control_EndExam(int arrangeID)
        {
            return false;
        }

        public static bool Control_PauseExam(int arrangeID)
        {
            return false;
        }

        public static bool Control_ContinueExam(int arrangeID)
        {
            return false;
        }

        public static bool Control_AddStudentTime(int arrangeID, int studentUserID)
        {
            return false;
        }

        public static bool Control_SuspendStudentExam(int arrangeID, int studentUserID)
        {
            return false;
        }

        public static bool Control_GetStudentProccessList(int arrangeID, int studentUserID)
        {
            return false;
        }

        public static bool Control_SendMessage(int arrangeID, string studentUserIDs, string message)
        {
            return false;
        }

        /// <summary>
        /// 重新考试：保存上一次的答卷，清除考生的作答与状态。
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="userID"></param>
        public static void RepeatExam(int arrangeID, int userID)
        {
            // Prepares a new attempt. It saves the current sheet if needed, archives it, clears
            // cached and stored answers, resets the student's cached and database state, and
            // deletes TestResults rows.
            Logger.Log(LEVEL.WARN, "TestController.RepeatExam", "开始RepeatExam：arrangeID:" + arrangeID + ",userID:" + userID + "。");
            TestArrange arrange = CacheManager.GetCache_TestArrange(arrangeID);
            TestStudent ts = CacheManager.GetCache_TestStudents(arrangeID)[userID];
            // A student who has not committed (CommitStatus 0) is still in the exam, so the call
            // is refused.
            if (ts.CommitStatus == 0)
            {
                Logger.Log(LEVEL.WARN, "非法请求RepeatExam!", "上一次考试仍未结束，CommitStatus:0，Timespell_:" + ts.TimeSpell);
                return;
            }
            // The final sheet is looked up by user name.
            Answersheet asw = AnswerSheetManager.GetAnswerSheet(arrange.PaperID, ts.UserName);
            if (asw == null)
            {
                // No sheet and no begin time means the student is already reset, so the call
                // returns without repeating the reset.
                if (!ts.BeginTime.HasValue)
                {
                    Logger.Log(LEVEL.WARN, "TestController.RepeatExam", "arrangeID:" + arrangeID + ",userID:" + userID + ",疑似初始化完成，不再重复执行初始化。");
                    return;
                }
                // The current cached answers are scored and saved as a final sheet before they are
                // cleared.
                bool isScored = false;
                decimal objectiveTotalScore = 0;
                decimal getScore = 0;
                string results = GetAnswerSheetFromCache(arrange.PaperID, ts.StudentUserID, out isScored, out objectiveTotalScore, out getScore);
                asw = new Answersheet();
                asw.PaperID = ts.PaperID;
                asw.StudentId = ts.UserName;
                asw.StudentName = ts.ChineseName;
                asw.DataSubmitted = DateTime.Now;
                asw.Results = results;
                asw.Score = Convert.ToDouble(getScore);
                asw.Scored = isScored;
                AnswerSheetManager.SaveAnswerSheet(asw);
            }
            else if (string.IsNullOrEmpty(asw.Results))
            {
                // A sheet without Results gets them from the cache before it is archived.
                bool isScored = false;
                decimal objectiveTotalScore = 0;
                decimal getScore = 0;
                asw.Results = GetAnswerSheetFromCache(arrange.PaperID, ts.StudentUserID, out isScored, out objectiveTotalScore, out getScore);
                AnswerSheetManager.SaveAnswerSheet(asw);
            }
            // The clearing must come after the steps above, which read the cached answers.
            AnswerSheetService.ClearAnswerSheetCache(arrange.PaperID, ts.UserName);
            // The current sheet is copied to history, from which ResumeFirstAnswersheets can later
            // restore the best attempt.
            AnswerSheetService.SaveAnswerSheet_History(ts.PaperID, ts.StudentUserID);
            CacheManager.Remove_Answersheet(ts.PaperID, ts.StudentUserID);
            CacheManager.Remove_ProblemOrder(ts.TestArrangeID, ts.StudentUserID);
            CacheManager.Remove_StudentPaper(ts.PaperID, ts.StudentUserID);
            // The cached student is reset to a not-logged-in state with no time, answers, order or
            // private paper.
            ts.Status = "未登录";
            ts.LoginTime = null;
            ts.BeginTime = null;
            ts.AddTime = 0;
            ts.FinishedProblems = 0;
            ts.PrivatePaperProblems = null;
            ts.ServerName = "";
            ts.TimeSpell = 0;
            ts.ProblemOrder = string.Empty;
            ts.LoginTimes = 0;
            ts.CommitStatus = 0;
            ts.CommitTime = null;
            ts.PrivatePaperSN = "";
            IDBHelper dbh = DBUtil.GetInstance();
            // Final per-problem results of the previous attempt are deleted.
            dbh.ExecuteNonQuery("delete from TestResults where paperid=@paperid and studentuserid=@studentuserid ",
                dbh.MakeInParam("paperid", arrange.PaperID),
                dbh.MakeInParam("studentuserid", ts.StudentUserID));
            TestPaperStudentsService.ResetTestStudent(ts.TestArrangeID, ts.StudentUserID);
            Logger.Log(LEVEL.WARN, "TestController.RepeatExam", "执行完毕RepeatExam：arrangeID:" + arrangeID + ",userID:" + userID + "。");
        }
        #endregion

        #region 批量回收考生试卷。
        
        /// <summary>
        /// 按考试结束的逻辑自动处理学生试卷，按考试信息、考生情况，来保存学生的作答记录。
        /// 批量回收原则：最终回收时间到了之后，考试没有中断的（既正在考试的和已登陆的）状态学生全部强制回收。
        /// </summary>
        public static bool BuildAnswerSheet(int paperID)
        {
            // Batch-recycles every arrangement of the paper that is due, then refreshes the exam
            // count and best score from View_Answersheet_Score for students whose ExamTimes is
            // still null.
            bool isAllScored = false;
            lock (syncBuildAnswer)
            {
                Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheet", "开始回收试卷！" + paperID);
                // FreeStart_ByTimeSpell defaults to false and is passed to ForceRecycleExam for
                // every student.
                bool isTimeSpellType = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("FreeStart_ByTimeSpell"), false);
                DateTime dtStart = DateTime.Now;
                
                foreach (TestArrange arrange in TestArrangeManager.GetTestArranges(paperID))
                {
                    // The cached roster is dropped before it is read again below.
                    CacheManager.Remove_TestStudents(arrange.TestArrangeID);
                    // Fixed-start arrangements that have not ended yet are skipped. Free-start
                    // arrangements are always processed, and ForceRecycleExam decides per student.
                    if (arrange.IsFreeTimeStart == 0 && arrange.TestEndTime > DateTime.Now)
                    {
                        Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheet", arrange.TestArrangeName + "在" + arrange.TestEndTime.ToString("yyyy-MM-dd HH:mm:ss") + "结束，现在不收卷。");
                    }
                    else
                    {
                        Dictionary<int, TestStudent> dictStudents = CacheManager.GetCache_TestStudents(arrange.TestArrangeID);
                        bool bNeedScan = arrange.TestEndTime < DateTime.Now;
                        // One grouped query finds every student with cached answer rows for the
                        // paper.
                        string sql = "select studentuserid,count(*) from answersheet_cache where paperid=@paperID group by studentuserid";
                        IDBHelper dbh = DBUtil.GetInstance();
                        DataTable dtAnswersheets = new DataTable();

                        dbh.Fill(dtAnswersheets, sql, dbh.MakeInParam("paperID",paperID));
                        List<int> keys=new List<int>();
                        // The loop runs over a snapshot of the keys, so it does not depend on
                        // changes to the dictionary during recycling.
                        keys.InsertRange(0,dictStudents.Keys);
                        foreach(int key in keys)
                        {
                            TestStudent ts = dictStudents[key];
                            // Only students with cached answer rows are recycled.
                            if (dtAnswersheets.Select("studentuserid=" + key).Length >0 )
                            {
                                ForceRecycleExam(arrange, ts, isTimeSpellType);
                            }
                        }
                    }
                }
                DateTime dtTrendBegin = DateTime.Now;
                // ExamTimes and maxscore are filled only where ExamTimes is still null, so rows
                // that already have values are not changed.
                string sqlTrend = "  update TESTSTUDENT set ExamTimes=v.examtimes,maxscore=v.maxscore\r\n  "+
                                  "from TESTSTUDENT ts inner     join userinfo u on ts.StudentUserID = u.userid\r\n  "+
                                  "inner join View_Answersheet_Score v on v.paperid = ts.paperid and v.studentid = u.name\r\n  "+
                                  "where ts.ExamTimes is null and ts.paperid=@paperID";
                IDBHelper dbh1 = DBUtil.GetInstance();
                dbh1.ExecuteNonQuery(sqlTrend, dbh1.MakeInParam("paperID", paperID));
                Logger.Log(LEVEL.WARN, "TestController>BuildAnswerSheet", "刷新最佳成绩，用时：" + (DateTime.Now - dtTrendBegin).TotalMilliseconds + "毫秒！");

                TimeSpan elapsed = DateTime.Now - dtStart;
                Logger.Log(LEVEL.WARN, "TestController.BuildAnswerSheet", "回收考试成绩完毕！" + paperID+",用时:"+elapsed.TotalMilliseconds+"毫秒！");
            }
            return isAllScored;
        }

        /// <summary>
        /// 恢复考生第一次的回收情况和试卷，以免再次回收出现异常得分。
        /// </summary>
        public static void ResumeFirstAnswersheets(int testArrangeID)
        {
            // Restores each student's best earlier attempt from ANSWERSHEET_History. Errors are
            // only logged.
            try
            {
                IDBHelper unionDBHelper = DBUtil.GetInstance();
                // TESTSTUDENT gets the paper, times and time spent of the highest-scoring history
                // sheet, only for students with no current answer sheet and no cached answers.
                string sqlResume = "update TESTSTUDENT set PrivatePaper=ah.PrivatePaper,BeginTime=ah.BeginTime,CommitTime=ah.CommitTime,TimeSpell=ah.TimeSpell\r\n"
                                                        + " from TESTSTUDENT ts inner join ANSWERSHEET_History ah\r\n"
                                                        + " on ts.PaperID=ah.PAPERID and ts.StudentUserID=(select userid from userinfo where name=ah.STUDENTID)\r\n"
                                                        + " where  ts.testarrangeid=@testarrangeid and ah.studentid not in (select studentid from answersheet where paperid=ts.paperid)\r\n"
                                                        + " and ah.studentid not in (select studentusername from ANSWERSHEET_CACHE where paperid=ts.paperid)\r\n "
                                                        + " and ah.DATESUBMITTED=( select top 1 DATESUBMITTED from ANSWERSHEET_HISTORY ah2 where ah2.paperid=ah.paperid and ah2.STUDENTID=ah.studentid\r\n "
                                                        + " order by score desc)\r\n";
                unionDBHelper.ExecuteNonQuery(sqlResume, unionDBHelper.MakeInParam("testarrangeid", testArrangeID));
                // Final sheets whose RESULTS are null get the results of a history sheet with the
                // same score.
                sqlResume = " update answersheet set  RESULTS=ah.results\r\n"+
                         " from ANSWERSHEET an inner join ANSWERSHEET_HISTORY ah on an.PAPERID=ah.PAPERID and an.STUDENTID=ah.STUDENTID and an.SCORE=ah.SCORE\r\n "+
                        " where an.RESULTs is null and ah.RESULTS is not null\r\n "+
                        "  and an.PAPERID=(select paperid from testarrange where testarrangeid=@testarrangeid)";
                unionDBHelper.ExecuteNonQuery(sqlResume, unionDBHelper.MakeInParam("testarrangeid", testArrangeID));

                 // History sheets of students without a final sheet are inserted, taking the
                 // highest-scoring history row for each student.
                 string sql1Resume = @"insert into [ANSWERSHEET]([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])
                        SELECT [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode]
                          FROM [dbo].[ANSWERSHEET_History] ah where 1=1 and  ah.testarrangeid=@testarrangeid and not exists (select * from ANSWERSHEET where PAPERID=ah.paperid and STUDENTID =ah.studentid)
                        and ah.DATESUBMITTED=( select top 1 DATESUBMITTED from ANSWERSHEET_HISTORY ah2 where ah2.paperid=ah.paperid and ah2.STUDENTID=ah.studentid
                        order by score desc)
                        ";
                // The logged count is the number of rows inserted by the first execution.
                int count = unionDBHelper.ExecuteNonQuery(sql1Resume, unionDBHelper.MakeInParam("testarrangeid", testArrangeID));
                unionDBHelper.ExecuteNonQuery(sql1Resume, unionDBHelper.MakeInParam("testarrangeid", testArrangeID));

                Logger.Log(LEVEL.INFO, "BuildAnswerSheet>ResumeFirstAnswersheets", "多次考试，测试第二次考试的已登陆状态。共处理" + count + "条数据。");
            }
            catch (Exception ec)
            {
                Logger.Log(LEVEL.INFO, "Students.aspx>ResumeFirstAnswersheets", "异常" + ec.Message+ec.StackTrace);
            }
        }
        #endregion
    }
}
