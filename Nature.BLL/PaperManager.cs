/*
 * Central access point for exam papers: most members forward to PAPERService, but loading,
 * deleting, modifying and syncing add their own steps. A paper's problems JSON lives either in the
 * PAPER row or, once cleared, in a compressed paperID.gpaper file under
 * BLLUtil.GetPaperDataPath(). ClearPaperProblems writes that file and nulls the column, and the
 * GetPaper overloads read it back when the column is empty. Writes that change a paper remove its
 * CacheManager entry. Deletion also pushes a DeletePaper message through MultiServerControlManager
 * and can evict exam list caches.
 */
using System;
using System.Collections.Generic;
using Nature.DAL;
using Nature.Common;
using Nature.Model;
using System.Data;
using Nature.Common.Json;
using Nature.DAL.Util;

namespace Nature.BLL
{
    public class PaperManager
    {
        public static PAPER GetPaper(int paperid)
        {
            // Loads problems by default; call the two-argument overload with false when only the
            // paper's properties are needed.
            return GetPaper(paperid, true);
        }

        /// <summary>
        /// Returns null when the service finds no paper; for a found paper, the steps below restore
        /// problems from the archive file and fill the course list.
        /// </summary>
        public static PAPER GetPaper(int paperid, bool loadProblems)
        {
            PAPER paper = PAPERService.GetPaper(paperid, loadProblems);

            if (paper != null)
            {
                // An empty Problems value with loadProblems true is the state ClearPaperProblems
                // leaves behind. For paper 42 the file is the data path plus 42.gpaper, which is
                // decompressed back into the JSON string. When the file is missing, the error is
                // logged and Problems stays empty instead of throwing.
                if (loadProblems && string.IsNullOrEmpty(paper.Problems))
                {
                    var filePath = System.IO.Path.Combine(BLLUtil.GetPaperDataPath(), paperid + ".gpaper");
                    if (System.IO.File.Exists(filePath))
                    {
                        var data = Nature.Common.FileUtil.ReadFile(filePath);
                        var json = Nature.Common.Util.UnCompress(data);

                        paper.Problems = json;
                        Logger.Log(Logger.LEVEL.INFO, "PaperManager.GetPaper", "从DataPath中找到" + filePath + "文件，恢复试卷。");
                    }
                    else
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "PaperManager.GetPaper", "未找到" + filePath + "文件，无法恢复试卷。");
                    }
                }
                // CourseIDs is refilled for every found paper, whether or not problems were
                // requested, by joining the IDs from the paper-to-course lookup into one string.
                var courseIDs = PAPERService.GetCourseIDsByPaperID(paperid);
                paper.CourseIDs = Nature.Common.Util.Join(courseIDs);
            }

            return paper;
        }

        /// <summary>
        /// Looks the paper up by its SN instead of its ID and restores problems from the same
        /// archive file, named by the loaded PaperID. Unlike the ID overload, it neither logs the
        /// restore nor fills CourseIDs.
        /// </summary>
        public static PAPER GetPaper(string sn, bool loadProblems)
        {
            PAPER paper = PAPERService.GetPaper(sn, loadProblems);
            if (paper != null)
            {
                if (loadProblems && string.IsNullOrEmpty(paper.Problems))
                {
                    var data = Nature.Common.FileUtil.ReadFile(System.IO.Path.Combine(BLLUtil.GetPaperDataPath(), paper.PaperID + ".gpaper"));
                    var json = Nature.Common.Util.UnCompress(data);

                    paper.Problems = json;
                }
            }

            return paper;
        }

        public static int AddPaper(PAPER paper)
        {
            // A null or empty SN is replaced by a new GUID string before the insert, so every
            // added paper can later be found through GetPaper(string, bool). The GUID is written
            // onto the caller's object and stays visible after the call.
            if (string.IsNullOrEmpty(paper.SN))
            {
                paper.SN = Guid.NewGuid().ToString();
            }
            return PAPERService.AddPaper(paper);
        }

        public static bool AddPaperCompareRecord(int paperID, int teacherUserID, string results)
        {
            return PAPERService.AddPaperCompareRecord(paperID, teacherUserID, results);
        }

        public static JsonObject GetCompareRecord(int paperID)
        {
            return PAPERService.GetCompareRecord(paperID);
        }

        public static DataTable GetPaperByCourseCode(string courseCode)
        {
            return PAPERService.GetPaperByCourseCode(courseCode);
        }

        public static DataTable GetPaperByUserID(int userID)
        {
            return PAPERService.GetPaperByUserID(userID);
        }

        /// <summary>
        /// The paper's cache entry is removed after the sync even when the sync returns false, so
        /// later cached reads do not keep the pre-sync copy.
        /// </summary>
        public static bool SyncPAPER(PAPER paper)
        {
            var synced = PAPERService.SyncPAPER(paper);
            CacheManager.Remove_Paper(paper.PaperID);
            return synced;
        }

        /// <summary>
        /// Full delete path. It first reads the paper with its problems, because the problems JSON
        /// is needed for the archive written afterwards. It then runs the non-physical delete and
        /// archives the problems. When there were problems, the returned value is the result of
        /// ClearPaperProblems rather than that of the delete.
        /// </summary>
        public static bool DelPaper(int paperID)
        {
            PAPER paper = GetPaper(paperID, true);
            // A null paper leaves problems null, which skips archiving.
            string problems = paper == null ? null : paper.Problems;
            bool succeeded = DelPaper(paperID, false);

            if (!string.IsNullOrEmpty(problems))
            {
                succeeded = ClearPaperProblems(paperID, problems);
            }

            return succeeded;
        }

        /// <summary>
        /// After the service delete, pushes an action=DeletePaper message carrying the paperID to
        /// the MultiServer.aspx path through MultiServerControlManager, whatever the delete
        /// returned.
        /// </summary>
        public static bool DelPaper(int paperID, bool physicalDelete)
        {
            bool deleted = PAPERService.DelPaper(paperID, physicalDelete);

            Dictionary<string, string> content = new Dictionary<string, string>();
            content.Add("action", "DeletePaper");
            content.Add("paperID", paperID.ToString());
            MultiServerControlManager.PushData("/CommonService/MultiServer.aspx", content);

            // Select filters the cached current-exam student table with the expression paperid=ID.
            // Any matching row means a current exam uses this paper, so both the exam_student_list
            // and exam_list entries are removed from HttpRuntime.Cache. With no match, both caches
            // are left as they are.
            if (GetALLCurrentExamStudentList().Select("paperid=" + paperID).Length > 0)
            {
                System.Web.HttpRuntime.Cache.Remove("exam_student_list");
                System.Web.HttpRuntime.Cache.Remove("exam_list");
            }
            return deleted;
        }

        /// <summary>
        /// Archives a paper's problems JSON: compresses it and saves it as the data path plus
        /// paperID.gpaper. Only when that save succeeds does it set the PAPER row's problems column
        /// to null, which is the state GetPaper detects in order to restore from the file. If the
        /// save fails, the column is left untouched and the problems remain in the row.
        /// </summary>
        public static bool ClearPaperProblems(int paperID, string Problems)
        {
            string path = BLLUtil.GetPaperDataPath(); ;
            string fileName = path + "\\" + paperID + ".gpaper";
            byte[] compressed = Nature.Common.Util.Compress(Problems);
            if (FileUtil.SaveFile(fileName, compressed))
            {
                //清理掉PAPER表中全部试题
                IDBHelper dbHelper = Nature.DAL.Util.DBUtil.GetInstance();
                string sql = @" update paper set problems=null where paperid=" + paperID;
                dbHelper.ExecuteNonQuery(sql);

                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "ClearOldPaper", "清理已删除的试卷" + paperID);
            }
            return true;
        }

        public static bool ModifyPaper(PAPER paper)
        {
            PAPERService.ModifyPaper(paper);
            CacheManager.Remove_Paper(paper.PaperID);
            return PAPERService.ModifyPaper(paper);
        }

        public static bool ModifyPaperAuditState(int paperID, int auditstate)
        {
            return PAPERService.ModifyPaperAuditState(paperID, auditstate);
        }

        public static string GetCourseIDs(int paperDesignID)
        {
            return PAPERService.GetCourseIDs(paperDesignID);
        }

        public static List<int> GetCourseIDsByPaperID(int paperID)
        {
            return PAPERService.GetCourseIDsByPaperID(paperID);
        }

        public static List<PAPER> getMarkPaper(string paperName, string markState, int teacherID)
        {
            return PAPERService.getMarkPaper(paperName, markState, teacherID);
        }

        /// <summary>
        /// Each QueryPaper overload returns a dictionary pairing a list of papers with an int,
        /// forwarding its filters and start/limit paging unchanged. The widest overload adds
        /// MakeupExamType and branchGroupID.
        /// </summary>
        public static Dictionary<List<PAPER>, int> QueryPaper(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit)
        {
            return PAPERService.QueryPaper(paperSubject, paperCourse, fromTime, toTime, paperName, start, limit);
        }

        public static bool SaveLimitSetting(int fixedProblemTime, int autoChangeProblem, int paperid, string limitTimes)
        {
            return PAPERService.SaveLimitSetting(fixedProblemTime, autoChangeProblem, paperid, limitTimes);
        }

        public static Dictionary<List<PAPER>, int> QueryPaper(int start, int limit, Dictionary<string, string> para)
        {
            return PAPERService.QueryPaper(start, limit, para);
        }

        /// <param name="isRandomTest">判断传入的是正式考试标识还是抽测标识</param>
        public static Dictionary<List<PAPER>, int> QueryPaper(string savePaperSubject, string savePaperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string paperType,string AuditState,bool isLeapfrog, int lastAuditID,string state, int CreateID)
        {
            return PAPERService.QueryPaper(savePaperSubject, savePaperCourse, fromTime, toTime, paperName, start, limit, isRandomTest, paperType, AuditState, isLeapfrog,lastAuditID,state,CreateID);
        }
        public static Dictionary<List<PAPER>, int> QueryPaper(string savePaperSubject, string savePaperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string paperType, string AuditState, bool isLeapfrog, int lastAuditID, string state, int CreateID,string MakeupExamType,int branchGroupID)
        {
            return PAPERService.QueryPaper(savePaperSubject, savePaperCourse, fromTime, toTime, paperName, start, limit, isRandomTest, paperType, AuditState, isLeapfrog, lastAuditID, state, CreateID, MakeupExamType, branchGroupID);
        }

        [Obsolete]
        public static Dictionary<List<PAPER>, int> QueryPaper2(string savePaperSubject, string savePaperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string markState, int teacherID)
        {
            return PAPERService.QueryPaper2(savePaperSubject, savePaperCourse, fromTime, toTime, paperName, start, limit, isRandomTest,  markState,teacherID);
        }

        public static Dictionary<List<PAPER>, int> QueryPaper3(string savePaperSubject, string savePaperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest)
        {
            return PAPERService.QueryPaper3(savePaperSubject, savePaperCourse, fromTime, toTime, paperName, start, limit, isRandomTest);
        }

        public static Dictionary<List<PAPER>, int> QueryTask(string savePaperSubject, string savePaperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string paperType, string taskState, int teacherid, int CreateID)
        {
            return PAPERService.QueryTask(savePaperSubject, savePaperCourse, fromTime, toTime, paperName, start, limit, isRandomTest, paperType,taskState,teacherid,CreateID);
        }

        public static List<PAPER> SearchPapers(Dictionary<string, string> para)
        {
            return PAPERService.SearchPapers(para);
        }

        public static Answersheet GetStudentAnswerStatu(int PaperID)
        {
            return PAPERService.GetStudentAnswerStatu(PaperID);
        }

        public static string GetsubIDandCourseIDByPaperID(int paperID)
        {
            return PAPERService.GetsubIDandCourseIDByPaperID(paperID);
        }

        /// <summary>
        /// Calls the service's GetCurrentTestPaperList with an empty second argument, not the
        /// service's GetUnTestPaperList that the overloads below use.
        /// </summary>
        public static DataTable GetUnTestPaperList(int userID)
        {
            return PAPERService.GetCurrentTestPaperList(userID, "");
        }

        /// <summary>
        /// 获取一个学生的考试列表
        /// </summary>
        public static DataTable GetCurrentExamList(int userID)
        {
            // Equivalent to the three-argument overload with an empty paperName and an empty type.
            return PAPERService.GetCurrentExamList(userID, string.Empty, string.Empty);
        }

        /// <summary>
        /// Both all-exam lists come from CacheManager rather than directly from PAPERService.
        /// DelPaper uses the student list to decide whether to evict the exam caches.
        /// </summary>
        public static DataTable GetALLCurrentExamList()
        {
            return CacheManager.GetCache_AllCurrentExam();
        }

        public static DataTable GetALLCurrentExamStudentList()
        {
            return CacheManager.GetCache_AllCurrentExamStudentList();
        }

        public static DataTable GetCoursePaper(int paperID, int userID)
        {
            return PAPERService.GetCoursePaper(paperID, userID);
        }

        public static DataTable GetCurrentExamList(int userID, string paperName)
        {
            return PAPERService.GetCurrentExamList(userID, paperName, string.Empty);
        }

        /// <summary>
        /// 获取一个学生的考试列表（paperType='zccs'正式考试else 抽测）
        /// </summary>
        [Obsolete]
        public static DataTable GetCurrentExamList(int userID, string paperName, string type)
        {
            return PAPERService.GetCurrentExamList(userID, paperName, type);
        }

        /// <summary>
        /// 获取一个学生未参加考试列表paperType='zccs'(正式考试else 抽测)
        /// </summary>
        [Obsolete]
        public static DataTable GetUnTestPaperList(int userID, string type)
        {
            return PAPERService.GetUnTestPaperList(userID, type);
        }

        public static DataTable GetUnTestPaperList(int userID, string type, int addtime)
        {
            return PAPERService.GetUnTestPaperList(userID, type,addtime);
        }

        public static DataTable GetUnQuestionnaireList(int userID, string type, int addtime)
        {
            return PAPERService.GetUnQuestionnaireList(userID, type, addtime);
        }

        public static int GetUnTestPaperListpersonNum(int testarrangeid)
        {
           return PAPERService.GetUnTestPaperListpersonNum(testarrangeid);        
        }

        /// <summary>
        /// One SavePaperProblemIDs overload stores a list of problem and group IDs; the other
        /// stores a map from each problem ID to its mark.
        /// </summary>
        public static bool SavePaperProblemIDs(int paperID, List<int> problemAndGroupIDs)
        {
            return PAPERService.SavePaperProblemIDs(paperID, problemAndGroupIDs);
        }

        public static bool SavePaperProblemIDs(int paperID, Dictionary<int, double> problemMarks)
        {
            return PAPERService.SavePaperProblemIDs(paperID, problemMarks);
        }

        public static bool SavePaperMediaUsed(int paperID, List<string> list_media)
        {
            return PAPERService.SavePaperMediaUsed(paperID, list_media);
        }
        /// <summary>
        /// 获取历史试卷列表
        /// </summary>
        public static DataTable GetHistoryPaperList(int userID, string username, int start, int limit, string type, out int count)
        {
            // Passes an empty paperName to the service, matching the seven-argument overload.
            return PAPERService.GetHistoryPaperList(userID, username, start, limit, type, string.Empty, out count);
        }

        /// <summary>
        /// 学生考试成绩导出时，查询当前用户的试卷列表
        /// </summary>
        public static DataTable GetHistoryPaperList(int userID, string username, string type, string paperName)
        {
            return PAPERService.GetHistoryPaperList(userID, username, type, paperName);
        }

        /// <summary>
        /// 获取历史试卷列表
        /// </summary>
        /// <param name="type">paperType='zccs'正式考试else 抽测</param>
        [Obsolete]
        public static DataTable GetHistoryPaperList(int userID, string username, int start, int limit, string type, string paperName, out int count)
        {
            return PAPERService.GetHistoryPaperList(userID, username, start, limit, type, paperName, out count);
        }

        public static DataTable GetHistoryQuestionnaireList(int userID, string username, int start, int limit, string type, out int count)
        {
            return PAPERService.GetHistoryQuestionnaireList(userID, username, start, limit, type, out count);
        }

        /// <summary>
        /// 获取历史试卷分数
        /// </summary>
        public static DataTable GetHistoryPaperScore(int paperid, int userid, string username, string type)
        {
            return PAPERService.GetHistoryPaperScore(paperid, userid, username, type);
        }

        /// <summary>
        /// 获取学生未报名的试卷列表
        /// </summary>
        public static DataTable GetUnRegPaperList(int studentUserID,int BranchID)
        {
            // The two-argument forms of GetUnRegPaperList and GetRegPaperList pass an empty
            // paperName.
            return PAPERService.GetUnRegPaperList(studentUserID, BranchID,string.Empty);
        }

        public static DataTable GetUnRegPaperList(int studentUserID, int BranchID, string paperName)
        {
            return PAPERService.GetUnRegPaperList(studentUserID, BranchID, paperName);
        }

        /// <summary>
        /// 获取学生已报名的试卷列表
        /// </summary>
        public static DataTable GetRegPaperList(int studentUserID, int BranchID)
        {
            return PAPERService.GetRegPaperList(studentUserID, BranchID, string.Empty);
        }

        public static DataTable GetRegPaperList(int studentUserID, int BranchID, string paperName)
        {
            return PAPERService.GetRegPaperList(studentUserID, BranchID, paperName);
        }

        public static Dictionary<List<PAPER>, int> QueryExamPaper(int start, int limit, Dictionary<string, string> para)
        {
            return PAPERService.QueryExamPaper(start, limit, para);
        }

        public static Dictionary<List<PAPER>, int> QueryScoredPaper(int start, int limit, Dictionary<string, string> dicPara)
        {
            return PAPERService.QueryScoredPaper(start, limit, dicPara);
        }

        public static Dictionary<List<PAPER>, int> QueryMarkedPaper(int start, int limit, Dictionary<string, string> dicPara)
        {
            return PAPERService.QueryMarkedPaper(start, limit, dicPara);
        }

        public static string GetPaperName(int paperID)
        {
            return PAPERService.GetPaperName(paperID);
        }

        /// <summary>
        /// Writes all the listed properties in one service call and returns nothing, so callers get
        /// no success flag. Unlike SaveExtProperties, it does not touch the paper cache.
        /// </summary>
        public static void SavePaperProperties(int paperID, string name, string password, decimal totalscore, decimal passingscore, DateTime publishdate, int timeAllocated, string keywords, string description, string extProperties)
        {
            PAPERService.SavePaperProperties(paperID, name, password, totalscore, passingscore, publishdate, timeAllocated, keywords, description, extProperties);
        }

        public static bool SaveExtProperties(int paperID, string extProperties)
        {
            // Sets ExtProperties on the cached paper object in place before the database write, so
            // readers of the cache see the new value without a reload. The cached value is changed
            // even if the database write then fails.
            CacheManager.GetCache_Paper(paperID).ExtProperties = extProperties;
            return PAPERService.SaveExtProperties(paperID, extProperties);
        }

        public static string GetExtProperties(int paperID)
        {
            return PAPERService.GetExtProperties(paperID);
        }

        public static List<PAPER> QueryFiledPaper(Dictionary<string, string> dicPara)
        {
            return PAPERService.QueryFiledPaper(dicPara);
        }
    }
}
