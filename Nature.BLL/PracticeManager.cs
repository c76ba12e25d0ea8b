/*
 * Static business-layer entry points for student practice sessions. Most methods pass their
 * arguments straight to PracticeService, and a few add HttpRuntime.Cache lookups or build a
 * practice's problem list. Creating a practice follows one order: AddPractice stores a Practice
 * row and returns its ID, a problem list or problem-to-mark dictionary is built,
 * InitPracticeProblems links it to that ID, and GetPracticeByID reloads the stored record. Problem
 * lists are drawn from PROBLEMManager.GetProblemInfoBySearch tables read through their problemID,
 * problemGroupID, featurePartitionID and featurevalue2 columns, and grouped problems are expanded
 * through an XML hierarchy so each member is added by its own ID. The random selection loops stop
 * on a target count or total score and give up after three seconds.
 */
namespace Nature.BLL
{
    using Nature.Common.Json;
    using Nature.Common;
    using Nature.DAL;
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Xml;

    /// <summary>
    /// Has no instance state; the only field is the static lock used by GetCoursePracticeSetting,
    /// so every member is called on the type.
    /// </summary>
    public class PracticeManager
    {
        public static List<Practice> GetAllPractices()
        {
            return PracticeService.GetAllPractices();
        }

        public static DataTable GetPracticeStat(Dictionary<string, string> searchParams)
        {
            return PracticeService.GetPracticeStat(searchParams);
        }

        /// <summary>
        /// Paged overload: start and limit pick the page, sort and dir the ordering, and count
        /// receives the total number of matching rows from the service.
        /// </summary>
        public static DataTable GetPracticeStat(int start, int limit, Dictionary<string, string> searchParams, string sort, string dir, out int count)
        {
            return PracticeService.GetPracticeStat(start, limit, searchParams, sort, dir, out count);
        }

        /// <summary>
        /// Returns exactly the table GetPracticeStat returns for the same search parameters.
        /// </summary>
        [Obsolete]
        public static DataTable GetPracticeExport(Dictionary<string, string> searchParams)
        {
            return PracticeService.GetPracticeStat(searchParams);
        }

        /// <summary>
        /// Gives either the full score or 0; it never awards partial credit.
        /// </summary>
        [Obsolete]
        public static double AutoMarkProblem(PracticeResult problem_result, List<string> trueKeys)
        {
            int partitionID = problem_result.PartitionID;
            double fullScore = problem_result.FullScore;
            // Looks the partition up in the cached partition list; an unknown PartitionID leaves
            // the score at 0 and problem_result unchanged.
            FEATUREPARTITION feature = CacheManager.GetCache_TYPE_PARTITIONS().Find(fptemp => (fptemp.FeaturepartitionID == partitionID));
            double score = 0.0;
            if (feature != null)
            {
                ExtObject extobj = new ExtObject(feature.ExtProperties);
                // Only BT_YN, BT_SC and BT_MC partitions are marked here; any other basic type
                // returns 0 without touching problem_result.
                if (((extobj.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_YN) || (extobj.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_SC)) || (extobj.BasicType == (int)PROBLEMBuilder.ENUM_BasicType.BT_MC))
                {
                    // Compares only the first key with the stored result by exact equality, so
                    // trueKeys must hold at least one element here. On a match with FullScore 5,
                    // the method returns 5.0 and sets Score to 5 and Scored to true. A mismatch
                    // leaves Score and Scored as they were.
                    if (trueKeys[0].Equals(problem_result.Result))
                    {
                        score = fullScore;
                        problem_result.Score = fullScore;
                        problem_result.Scored = true;
                    }
                }
            }
            return score;
        }

        public static DataTable GetCoursePracticeSetting(int subjectID, int userID, int branchGroupID)
        {
            // Passes 0 as the service's third argument and branchGroupID last.
            return PracticeService.GetCoursePracticeSetting(subjectID, userID, 0, branchGroupID);
        }

        public static DataTable GetCoursePracticeSetting_Admin(int subjectID, int userID)
        {
            // Uses branch group 0 when none is given.
            return PracticeService.GetCoursePracticeSetting_Admin(subjectID, userID, 0);
        }

        public static DataTable GetCoursePracticeSetting_Admin(int subjectID, int userID, int branchGroupID)
        {
            return PracticeService.GetCoursePracticeSetting_Admin(subjectID, userID, branchGroupID);
        }

        public static bool CheckforRecord(int CourseID)
        {
            return PracticeService.CheckforRecord(CourseID);
        }

        public static bool CheckPracticeIsShowAnswer(int CourseID)
        {
            return PracticeService.CheckPracticeIsShowAnswer(CourseID);
        }

        public static bool CheckPracticeArrange(int CourseID)
        {
            return PracticeService.CheckPracticeArrange(CourseID);
        }

        /// <summary>
        /// Unlike SaveCoursePracticeSettings, these obsolete writers remove no cached
        /// CoursePracticeSetting entry.
        /// </summary>
        [Obsolete]
        public static bool AddCoursePracticeSetting(int CourseID, int isShowAnswer, string PracticArrange)
        {
            return PracticeService.AddCoursePracticeSetting(CourseID, isShowAnswer, PracticArrange);
        }

        [Obsolete]
        public static bool UpdateCoursePracticeSetting(int CourseID, int isShowAnswer)
        {
            return PracticeService.UpdateCoursePracticeSetting(CourseID, isShowAnswer);
        }

        [Obsolete]
        public static bool UpdateCoursePracticeSetting(int CourseID, string practiceArrange)
        {
            return PracticeService.UpdateCoursePracticeSetting(CourseID, practiceArrange);
        }

        [Obsolete]
        public static bool UpdateCoursePracticeTempLate(int CourseID, int paperID)
        {
            return PracticeService.UpdateCoursePracticeTempLate(CourseID, paperID);
        }


        /// <summary>
        /// 获取课程练习设置(缓存中没有时从数据库读取)
        /// </summary>
        /// <param name="CourseID"></param>
        /// <returns></returns>
        public static CoursePracticeSetting GetCoursePracticeSetting(int CourseID, int branchGroupID)
        {
            // The shared lock covers the cache check and, on a miss, the service read, so
            // concurrent misses for any course and group are handled one at a time.
            lock (objSyncPractice)
            {
                // The key must match the one SaveCoursePracticeSettings removes; course 12 with
                // group 3 gives CoursePracticeSetting_12_3. This method reads the cache but never
                // inserts into it.
                if (HttpRuntime.Cache.Get("CoursePracticeSetting_" + CourseID + "_" + branchGroupID) == null)
                {
                    return PracticeService.GetCoursePracticeSetting(CourseID, branchGroupID);
                }
            }
            // On a hit the entry is read again after the lock is released, and the as-cast yields
            // null if the cached object is of another type.
            return HttpRuntime.Cache.Get("CoursePracticeSetting_" + CourseID + "_" + branchGroupID) as CoursePracticeSetting;
        }

        public static Practice GetPracticeByID(int practiceID)
        {
            return PracticeService.GetPracticeByID(practiceID);
        }

        public static Practice GetPracticeByContentID(int userID, int contentID)
        {
            return PracticeService.GetPracticeByContentID(userID, contentID);
        }

        public static DataTable GetCoursePractice(int userID, int courseID)
        {
            return PracticeService.GetCoursePractice(userID, courseID);
        }

        public static Practice GetPracticeByTypeID(int userID, int practiceTypeID)
        {
            // Uses courseID 0 when no course is given.
            return PracticeService.GetPracticeByTypeID(userID, 0, practiceTypeID);
        }

        public static Practice GetPracticeByTypeID(int userID, int courseID, int practiceTypeID)
        {
            return PracticeService.GetPracticeByTypeID(userID, courseID, practiceTypeID);
        }

        public static int AddPractice(Practice practice)
        {
            return PracticeService.AddPractice(practice);
        }

        public static int ModifyPractice(int practiceID, string startTime, string during, string finishd, string totalCount, string objectCount, string objectiveRightCount)
        {
            return PracticeService.ModifyPractice(practiceID, startTime, during, finishd, totalCount, objectCount, objectiveRightCount);
        }

        public static bool DelPractice(string practiceIDs)
        {
            return PracticeService.DelPractice(practiceIDs);
        }

        /// <summary>
        /// Takes problem IDs only; the dictionary overload below also carries a mark for each
        /// problem ID.
        /// </summary>
        public static void InitPracticeProblems(int practiceID, List<int> problemIDs)
        {
            PracticeService.InitPracticeProblems(practiceID, problemIDs);
        }

        public static void InitPracticeProblems(int practiceID, Dictionary<int, double> problemMarks)
        {
            PracticeService.InitPracticeProblems(practiceID, problemMarks);
        }

        public static List<int> GetProblemIDsByPracticeID(int practiceID)
        {
            return PracticeService.GetProblemIDsByPracticeID(practiceID);
        }

        public static Dictionary<List<Practice>, int> QueryPractice(int userID, int practiceID, int type, int contentID, string isFinished, string practiceName, string startDate, string endDate, int limit, int start)
        {
            // Passes an empty sort field and direction, leaving ordering to the service.
            return PracticeService.QueryPractice(userID, practiceID, type, contentID, isFinished, practiceName, startDate, endDate, limit, start, string.Empty, string.Empty);
        }

        public static Dictionary<List<Practice>, int> QueryPractice(int userID, int practiceID, int type, int contentID, string isFinished, string practiceName, string startDate, string endDate, int limit, int start, string SortField, string Sort)
        {
            return PracticeService.QueryPractice(userID, practiceID, type, contentID, isFinished, practiceName, startDate, endDate, limit, start, SortField, Sort);
        }

        public static Dictionary<List<Practice>, int> QueryCoursePractices(int userID, int couresID, int type, int contentID, string isFinished, string practiceName, string startDate, string endDate, int limit, int start)
        {
            return PracticeService.QueryCoursePractices(userID, couresID, type, contentID, isFinished, practiceName, startDate, endDate, limit, start);
        }

        public static DataTable getPracticeDuringTable()
        {
            return PracticeService.getPracticeDuringTable();
        }

        /// <summary>
        /// 按查询条件分页查询练习
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static Dictionary<List<Practice>, int> QueryPractice(int start, int limit, Dictionary<string, string> searchParams)
        {
            return PracticeService.QueryPractice(start, limit, searchParams);
        }

        public static Dictionary<List<Practice>, int> QueryPractice(Dictionary<string, string> searchParams)
        {
            return PracticeService.QueryPractice(searchParams);
        }

        public static int GetType(int practiceID)
        {
            return PracticeService.GetType(practiceID);
        }

        public static int GetRightCount(int practiceID)
        {
            return PracticeService.GetRightCount(practiceID);
        }

        public static int GetCountsByPracticeID(int practiceID)
        {
            return PracticeService.GetCountsByPracticeID(practiceID);
        }

        public static int GetTotalDuring(int practiceID, int type)
        {
            return PracticeService.GetTotalDuring(practiceID, type);
        }

        public static int GetTotalDuring(string practiceIDs)
        {
            return PracticeService.GetTotalDuring(practiceIDs);
        }

        public static int GetTimes()
        {
            return PracticeService.GetTimes();
        }

        public static string GetLastDated()
        {
            return PracticeService.GetLastDated();
        }

        /// <summary>
        /// 查找保存的最近的练习记录
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static string GetLastDated(string courseID, int userID)
        {
            return PracticeService.GetLastDated(courseID, userID);
        }

        [Obsolete]
        public static DataTable GetSystemConfigTable()
        {
            return PracticeService.GetSystemConfigTable();
        }

        public static List<int> GetCourseIDsByPractice(int practiceID)
        {
            // The key embeds the practice ID, so practice 42 uses GetCourseIDsByPractice(42).
            if (HttpRuntime.Cache.Get("GetCourseIDsByPractice(" + practiceID + ")") == null)
            {
                List<int> courseIDs = PracticeService.GetCourseIDsByPractice(practiceID);
                // DateTime.MaxValue means no absolute expiry, and the 30-minute sliding window
                // keeps the entry as long as it is read at least every 30 minutes. Callers receive
                // the same list object the cache holds, so changing it changes what later calls
                // get.
                HttpRuntime.Cache.Insert("GetCourseIDsByPractice(" + practiceID + ")", courseIDs, null, DateTime.MaxValue, TimeSpan.FromMinutes(30.0));
                return courseIDs;
            }
            return (List<int>)HttpRuntime.Cache.Get("GetCourseIDsByPractice(" + practiceID + ")");
        }

        /// <summary>
        /// 为每个内容都创建一个练习实例
        /// </summary>
        /// <param name="contentID"></param>
        /// <returns></returns>
        public static Practice CreateContentPractice(int contentID, int studentUserID)
        {
            Practice practice = null;
            // An existing practice for this user and content is returned as is, and nothing new is
            // stored.
            practice = GetPracticeByContentID(studentUserID, contentID);
            if (practice == null)
            {
                Practice newPractice = new Practice();
                newPractice.UserID = studentUserID;
                newPractice.ContentID = contentID;
                newPractice.PracticeTitle = CONTENTManager.GetContentByID(contentID).Name;
                newPractice.StartTime = DateTime.Now;
                // Type 1 is the value this method gives content practices;
                // CreateSimulationPractice uses 4 and CreateRandomPractice uses 7.
                newPractice.PracticeType = 1;
                newPractice.During = 0;
                newPractice.Finished = 0;
                // The setting is looked up by the content's course and the student's branch group.
                CoursePracticeSetting setting = GetCoursePracticeSetting(CONTENTManager.GetCourseID(contentID), USERManager.GetUserById(studentUserID).BranchGroupID);
                string practiceArrange = string.Empty;
                // The literal string NULL is treated the same as having no setting, so
                // practiceArrange stays empty.
                if ((setting != null) && (setting.PracticeArrange != "NULL"))
                {
                    practiceArrange = setting.PracticeArrange;
                }
                List<int> problemIDs = PROBLEMManager.GetProblemIDsByContentID(Convert.ToInt32(contentID), practiceArrange);
                // The practice row is stored only when at least one problem is found. With none,
                // nothing is written and null is returned, so callers must handle a null result.
                if (problemIDs.Count > 0)
                {
                    // AddPractice must run first because its returned ID keys the problem links.
                    // The reload returns the stored record, not newPractice.
                    int practiceID = AddPractice(newPractice);
                    InitPracticeProblems(practiceID, problemIDs);
                    return GetPracticeByID(practiceID);
                }
                return null;
            }
            return practice;
        }

        public static Practice CreateRandomPractice(string courseIDs, int studentUserID)
        {
             // Target total score used when the config table has no Practice_TotalScore row.
             short operateTotalScore = 100;
            // 总分限制
            var configTable = GetSystemConfigTable();
            // Column 1 of the first matching row holds the value; 120 makes selection stop once
            // the chosen marks reach 120.
            var totalscoreRows = configTable.Select("itemName='Practice_TotalScore'");

            if (totalscoreRows.Length > 0)
            {
                // The int is cast to short unchecked, so values above 32767 wrap, and non-numeric
                // text throws FormatException.
                operateTotalScore = (short)Convert.ToInt32(totalscoreRows[0][1].ToString());
            }
            Practice practice = new Practice
            {
                UserID = studentUserID,
                ContentID = 0,
                PracticeTitle = "随机练习",
                StartTime = DateTime.Now,
                PracticeType = 7,
                During = 0,
                Finished = 0
            };
            // The practice is stored before any problems are chosen, so it exists even when the
            // problem list comes back empty.
            int practiceID = AddPractice(practice);
            // With arguments (int, string, short), this call resolves to the comma-separated
            // course overload marked Obsolete, with the short widened to double.
            Dictionary<int, double> problemList = CreateRandomPracticeProblemList(studentUserID, courseIDs, operateTotalScore);
            InitPracticeProblems(practiceID, problemList);
            return GetPracticeByID(practiceID);
        }

        public static Practice CreateSimulationPractice(string contentIDs, string configParams, int studentUserID)
        {
            // A simulation practice has type 4 and no content. Its problems are picked per
            // partition from the configParams JSON.
            Practice practice = new Practice
            {
                UserID = studentUserID,
                ContentID = 0,
                PracticeTitle = "模拟考试",
                StartTime = DateTime.Now,
                PracticeType = 4,
                During = 0,
                Finished = 0
            };
            int practiceID = AddPractice(practice);
            Dictionary<int, double> problemMarks = CreatePaperByPartitionCount(contentIDs, configParams);
            InitPracticeProblems(practiceID, problemMarks);
            return GetPracticeByID(practiceID);
        }

        /// <summary>
        /// 按指定的知识点,题量和分数来生成测试卷
        /// </summary>
        /// <param name="contentIDs"></param>
        /// <param name="strPartitionCount"></param>
        /// <returns></returns>
        public static Dictionary<int, double> CreatePaperByPartitionCount(string contentIDs, string strPartitionCount)
        {
            // One table of all problems for the given contents is fetched once and filtered per
            // partition below. Group members are looked up in this whole table, not only in the
            // current partition's rows.
            DataTable dataSource = PROBLEMManager.GetProblemInfoBySearch(contentIDs, "", "");
            Dictionary<int, double> problemMarks = new Dictionary<int, double>();
            double totalScore = 0.0;
            // Expects a JSON array of objects with partitionID, selCount and problemScore. For
            // example, one object with partitionID 5, selCount 3 and problemScore 2 asks for three
            // problems from partition 5 at 2 marks each.
            JsonArray partitionCounts = JsonTextParser.ParseText(strPartitionCount) as JsonArray;
            // One Random instance serves every partition.
            Random random = new Random();
            for (int i = 0; i < partitionCounts.Items.Count; i++)
            {
                JsonObject partitionCount = (JsonObject)partitionCounts.Items[i];
                int partitionID = Convert.ToInt32(partitionCount.getAttribute("partitionID"));
                int selCount = 0;
                double problemScore = 0.0;
                // An unparseable selCount or problemScore becomes 0. A selCount of 0 selects
                // nothing in either branch, and problems taken with a problemScore of 0 still
                // appear in the result with mark 0.
                int.TryParse(partitionCount.getAttribute("selCount").ToString(), out selCount);
                double.TryParse(partitionCount.getAttribute("problemScore").ToString(), out problemScore);
                // The filter is built by concatenating the integer ID, giving featurePartitionID=5
                // for partition 5.
                DataRow[] partitionRows = dataSource.Select("featurePartitionID=" + partitionID);
                int partitionRowCount = partitionRows.Length;
                int selectedCount = 0;
                // When the partition has no more rows than requested, every row is taken. For
                // example, 2 rows with selCount 3 yields both, with no error for the shortfall.
                if (selCount >= partitionRowCount)
                {
                    foreach (DataRow row in partitionRows)
                    {
                        int problemID = Convert.ToInt32(row["problemID"]);
                        int nGroupID = Convert.ToInt32(DBUtil.DB2Value(row["problemGroupID"], 0));
                        // A positive problemGroupID means the row belongs to a group. The group's
                        // members from the hierarchy XML are added in place of the row's own ID.
                        if (nGroupID > 0)
                        {
                            PROBLEMGROUPManager.GetProblemGroup(nGroupID);
                            XmlDocument hierarchyDoc = new XmlDocument();
                            hierarchyDoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(nGroupID));
                            // Each PROBLEM child of the hierarchy root supplies an ID attribute.
                            // Members missing from the table, or matching more than one row, are
                            // skipped.
                            foreach (XmlElement memberElement in hierarchyDoc.DocumentElement.SelectNodes("PROBLEM"))
                            {
                                problemID = Convert.ToInt32(memberElement.Attributes["ID"].Value);
                                DataRow[] memberRows = dataSource.Select("problemID=" + problemID);
                                if (memberRows.Length == 1)
                                {
                                    Convert.ToInt32(memberRows[0]["featurevalue2"]);
                                    if (!problemMarks.ContainsKey(problemID))
                                    {
                                        // Every problem in a category gets the configured
                                        // problemScore, not its own stored score. The running
                                        // totalScore is kept but not returned.
                                        totalScore += problemScore;
                                        problemMarks.Add(problemID, problemScore);
                                        selectedCount++;
                                        // This break leaves only the member loop, and the outer
                                        // foreach keeps taking rows. When groups are involved,
                                        // this branch can therefore add more than selCount
                                        // problems for a partition.
                                        if (selectedCount == selCount)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Convert.ToInt32(row["featurevalue2"]);
                            // An ID already present, for example one added earlier as a group
                            // member, is skipped and not counted.
                            if (!problemMarks.ContainsKey(problemID))
                            {
                                totalScore += problemScore;
                                problemMarks.Add(problemID, problemScore);
                                selectedCount++;
                            }
                        }
                    }
                }
                else
                {

           
                    // This branch runs only when more rows exist than are requested, so length is
                    // at least 1 for random.Next. Drawing repeats until selCount distinct problems
                    // are collected or 3 seconds pass. Picks already in the dictionary add nothing
                    // and the loop keeps going.
                    DateTime now = DateTime.Now;
                    // A drawn group adds all its eligible members at once and stops as soon as
                    // selCount is reached. The 3-second window restarts for each partition because
                    // now is set inside this branch.
                    while (selectedCount < selCount)
                    {
                        // index addresses partitionRows, so 5 rows give an index from 0 to 4.
                        int index = random.Next(partitionRowCount);
                        int problemID = Convert.ToInt32(partitionRows[index]["problemID"]);
                        int nGroupID = Convert.ToInt32(DBUtil.DB2Value(partitionRows[index]["problemGroupID"], 0));
                        if (nGroupID > 0)
                        {
                            PROBLEMGROUPManager.GetProblemGroup(nGroupID);
                            XmlDocument hierarchyDoc = new XmlDocument();
                            hierarchyDoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(nGroupID));
                            foreach (XmlElement memberElement in hierarchyDoc.DocumentElement.SelectNodes("PROBLEM"))
                            {
                                problemID = Convert.ToInt32(memberElement.Attributes["ID"].Value);
                                DataRow[] memberRows = dataSource.Select("problemID=" + problemID);
                                if (memberRows.Length == 1)
                                {
                                    Convert.ToInt32(memberRows[0]["featurevalue2"]);
                                    if (!problemMarks.ContainsKey(problemID))
                                    {
                                        totalScore += problemScore;
                                        problemMarks.Add(problemID, problemScore);
                                        selectedCount++;
                                        if (selectedCount == selCount)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Convert.ToInt32(dataSource.Rows[index]["featurevalue2"]);
                            if (!problemMarks.ContainsKey(problemID))
                            {
                                totalScore += problemScore;
                                problemMarks.Add(problemID, problemScore);
                                selectedCount++;
                            }
                        }
                        // On timeout the partition keeps whatever it has collected, and the outer
                        // loop moves on to the next partition.
                        if ((DateTime.Now - now).TotalMilliseconds > 3000.0)
                        {
                            Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "CreatePaperByPartitionCount", "请求时间超过3秒，终止请求！");
                            break;
                        }
                    }
                }
            }
            // Maps each problem ID to its mark. When partitions or groups overlap, each ID appears
            // once with the first mark it received.
            return problemMarks;
        }

        public static bool SaveCoursePracticeSettings(int courseID, int branchGroupID, string practicerangeXML)
        {
            // The cached setting for this course and branch group is removed before the write, so
            // the next GetCoursePracticeSetting call misses the cache and reads from the service.
            CacheManager.Remove("CoursePracticeSetting_" + courseID + "_" + branchGroupID);
            return PracticeService.SaveCoursePracticeSettings(courseID, branchGroupID, practicerangeXML);
        }

        public static bool CancelCourseExamSetting(int courseID, int branchGroupID)
        {
            // Unlike SaveCoursePracticeSettings, this removes no cached setting.
            return PracticeService.CancelCourseExamSetting(courseID, branchGroupID);
        }

        public static bool UpdateCoursePracticeTempLate(int CourseID, int branchGroupID, int paperID)
        {
            return PracticeService.UpdateCoursePracticeTempLate(CourseID, branchGroupID, paperID);
        }

        public static Dictionary<int, double> CreateRandomPracticeProblemList(int courseID, double weight, string practiceArrange)
        {
            List<int> contentIDs = new List<int>();
            // An arrangement that is present and not the literal NULL lists content IDs as ID
            // attributes on the children of its first COURSE element. Otherwise, every content of
            // the course with Level 0 is used.
            if (!string.IsNullOrEmpty(practiceArrange) && practiceArrange != "NULL")
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(practiceArrange);
                foreach (XmlElement element in document.DocumentElement.SelectSingleNode("//COURSE").ChildNodes)
                {
                    contentIDs.Add(Convert.ToInt32(element.GetAttribute("ID")));
                }
            }
            else
            {
                foreach (CONTENT content in CONTENTManager.GetContentsByCourseID(Convert.ToInt32(courseID)).Values)
                {
                    if (content.Level == 0)
                    {
                        contentIDs.Add(content.ContentID);
                    }
                }
            }
            // The arrangement is also passed to the search. The comma-separated course overload
            // below passes an empty string instead.
            DataTable dataSource = PROBLEMManager.GetProblemInfoBySearch(BLLUtil.ListToString(contentIDs), "", practiceArrange);
            Dictionary<int, double> problemMarks = new Dictionary<int, double>();
            Random random = new Random();
            // The summed marks are compared against weight. With weight 100 and 10-mark problems,
            // selection stops after ten distinct problems, and a group draw can push the total
            // past 100.
            double totalScore = 0.0;
            int rowCount = dataSource.Rows.Count;
            DateTime now = DateTime.Now;
            // rowCount never changes inside the loop. It only guards against an empty table, which
            // returns an empty dictionary; otherwise the loop runs until a break.
            while (rowCount > 0)
            {
                int index = random.Next(rowCount);
                int problemID = Convert.ToInt32(dataSource.Rows[index]["problemID"]);
                int nGroupID = Convert.ToInt32(DBUtil.DB2Value(dataSource.Rows[index]["problemGroupID"], 0));
                if (nGroupID > 0)
                {
                    PROBLEMGROUPManager.GetProblemGroup(nGroupID);
                    XmlDocument hierarchyDoc = new XmlDocument();
                    hierarchyDoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(nGroupID));
                    foreach (XmlElement memberElement in hierarchyDoc.DocumentElement.SelectNodes("PROBLEM"))
                    {
                        problemID = Convert.ToInt32(memberElement.Attributes["ID"].Value);
                        DataRow[] memberRows = dataSource.Select("problemID=" + problemID);
                        if (memberRows.Length == 1)
                        {
                            // Marks come from each problem's own featurevalue2 converted to int,
                            // so fractional numbers are rounded. Unlike
                            // CreatePaperByPartitionCount, no fixed score is applied.
                            double memberScore = Convert.ToInt32(memberRows[0]["featurevalue2"]);
                            if (!problemMarks.ContainsKey(problemID))
                            {
                                totalScore += memberScore;
                                problemMarks.Add(problemID, memberScore);
                            }
                        }
                    }
                }
                else
                {
                    double problemScore = Convert.ToInt32(dataSource.Rows[index]["featurevalue2"]);
                    if (!problemMarks.ContainsKey(problemID))
                    {
                        totalScore += problemScore;
                        problemMarks.Add(problemID, problemScore);
                    }
                }
                // Checked after every draw, including draws that added nothing. If all problems
                // together score below weight, the loop ends only at the 3-second timeout.
                if (totalScore >= weight)
                {
                    break;
                }
                if ((DateTime.Now - now).TotalMilliseconds > 3000.0)
                {
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "CreateRandomPracticeProblemList", "请求时间超过3秒，终止请求！");
                    break;
                }
            }
            return problemMarks;
        }

        [Obsolete]
        public static Dictionary<int, double> CreateRandomPracticeProblemList(int userID, string courseIDs, double weight)
        {
            string xmlPracticeArrange = string.Empty;
            // Each comma-separated piece must parse as an integer, or Convert.ToInt32 throws
            // FormatException.
            string[] courseIDArray = courseIDs.Split(new char[] { ',' });
            List<int> contentIDs = new List<int>();
            foreach (string courseID in courseIDArray)
            {
                // Reset for each course so one course's arrangement does not carry into the next.
                xmlPracticeArrange = string.Empty;
                // The branch group comes from cached user info and is the same for every course in
                // the list.
                int branchGroupID = CacheManager.GetCache_UserInfo(userID).BranchGroupID;
                CoursePracticeSetting setting = GetCoursePracticeSetting(Convert.ToInt32(courseID), branchGroupID);
                if (setting != null)
                {
                    xmlPracticeArrange = setting.PracticeArrange;
                }
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "CreateRandomPracticeProblemList", "课程的PracticeArrange" + xmlPracticeArrange);
                if (!string.IsNullOrEmpty(xmlPracticeArrange) && (xmlPracticeArrange != "NULL"))
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(setting.PracticeArrange);
                    // Content IDs from all courses are merged into one list. A content named by
                    // several arrangements appears more than once, but the search below runs only
                    // once.
                    foreach (XmlElement element in document.DocumentElement.SelectSingleNode("//COURSE").ChildNodes)
                    {
                        contentIDs.Add(Convert.ToInt32(element.GetAttribute("ID")));
                    }
                }
                else
                {
                    foreach (CONTENT content in CONTENTManager.GetContentsByCourseID(Convert.ToInt32(courseID)).Values)
                    {
                        if (content.Level == 0)
                        {
                            contentIDs.Add(content.ContentID);
                        }
                    }
                }
            }
            // Passes an empty third argument even when course arrangements were found.
            DataTable dataSource = PROBLEMManager.GetProblemInfoBySearch(BLLUtil.ListToString(contentIDs), "", "");
            Dictionary<int, double> problemMarks = new Dictionary<int, double>();
            Random random = new Random();
            double totalScore = 0.0;
            int rowCount = dataSource.Rows.Count;
            DateTime now = DateTime.Now;
            // Same draw loop as the overload above: stops once the summed marks reach weight, or
            // after 3 seconds.
            while (rowCount > 0)
            {
                int index = random.Next(rowCount);
                int problemID = Convert.ToInt32(dataSource.Rows[index]["problemID"]);
                int nGroupID = Convert.ToInt32(DBUtil.DB2Value(dataSource.Rows[index]["problemGroupID"], 0));
                if (nGroupID > 0)
                {
                    PROBLEMGROUPManager.GetProblemGroup(nGroupID);
                    XmlDocument hierarchyDoc = new XmlDocument();
                    hierarchyDoc.LoadXml(PROBLEMGROUPManager.GetProblemHierarchy(nGroupID));
                    foreach (XmlElement memberElement in hierarchyDoc.DocumentElement.SelectNodes("PROBLEM"))
                    {
                        problemID = Convert.ToInt32(memberElement.Attributes["ID"].Value);
                        DataRow[] memberRows = dataSource.Select("problemID=" + problemID);
                        if (memberRows.Length == 1)
                        {
                            double memberScore = Convert.ToInt32(memberRows[0]["featurevalue2"]);
                            if (!problemMarks.ContainsKey(problemID))
                            {
                                totalScore += memberScore;
                                problemMarks.Add(problemID, memberScore);
                            }
                        }
                    }
                }
                else
                {
                    double problemScore = Convert.ToInt32(dataSource.Rows[index]["featurevalue2"]);
                    if (!problemMarks.ContainsKey(problemID))
                    {
                        totalScore += problemScore;
                        problemMarks.Add(problemID, problemScore);
                    }
                }
                if (totalScore >= weight)
                {
                    break;
                }
                if ((DateTime.Now - now).TotalMilliseconds > 3000.0)
                {
                    Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.ERROR, "CreateRandomPracticeProblemList", "请求时间超过3秒，终止请求！");
                    break;
                }
            }
            return problemMarks;
        }

        public static void ModifyPractice(int practiceID, string finished, int during, double score)
        {
            // Records the finished flag, elapsed during value and score for one practice.
            PracticeService.ModifyPractice(practiceID, finished, during, score);
        }

        public static bool DeletePractices(Dictionary<string, string> dicParam)
        {
            // The rows to delete are chosen by the keys and values in dicParam, as interpreted by
            // the service.
            return PracticeService.DeletePractices(dicParam);
        }

        public static bool DelPracticeErrorProblems(int practiceID, int userID, string problemIDs)
        {
            return PracticeService.DelPracticeErrorProblems(practiceID, userID, problemIDs);
        }

        /// <summary>
        /// Static lock shared by every GetCoursePracticeSetting call, whatever the course or branch
        /// group.
        /// </summary>
        private static object objSyncPractice = new object();
    }
}
