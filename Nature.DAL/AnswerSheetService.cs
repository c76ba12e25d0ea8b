/*
 * Reads and writes exam answers for papers and students across several SQL tables: a per-problem
 * working cache (ANSWERSHEET_CACHE), graded per-problem rows (TestResults), one summary row per
 * paper and student (answersheet), and archive tables for history, deleted and filed copies. Every
 * method gets its own helper from DBUtil.GetInstance, builds SQL text, binds named parameters and
 * runs it, and the class keeps no state between calls. Answers are first upserted into the cache,
 * a submitted sheet is written by SaveAnswerSheet, and when it carries Results,
 * ClearAnswerSheetCache moves the cache rows into TestResults. Grading then edits TestResults or
 * answersheet scores and can raise teststudent.maxscore, and the delete and history methods copy
 * rows to archive tables before removing them. answersheet identifies a student by login name in
 * studentid, while cache and TestResults use the numeric user id, so many statements translate
 * between the two through userinfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.Model;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Common;
using Nature.Model.Test;

namespace Nature.DAL
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing carries over from one call to the next.
    /// Each method opens its own helper through DBUtil.GetInstance.
    /// </summary>
    public class AnswerSheetService
    {
        /// <summary>
        /// Loads the one answersheet row for a paper and a login name (studentid holds
        /// userinfo.name, not the numeric id) and maps it onto an Answersheet. It returns null when
        /// no row matches.
        /// </summary>
        public static Answersheet GetAnswerSheet(int paperid, String studentid)
        {
            String sql = "select * from answersheet where paperid=@paperid and studentid=@studentid";
            IDBHelper dbHelper = DBUtil.GetInstance();
             
            DbParameter[] paras = { 
                                      dbHelper.MakeInParam("paperid",paperid),
                                      dbHelper.MakeInParam("studentid",studentid)
                                  };
            using (IDataReader reader = dbHelper.ExecuteReader(sql, paras))
            {

                // Only the first row is read. If several rows shared the same paper and studentid,
                // whichever the server returned first would win.
                if (reader.Read())
                {
                    Answersheet sheet = new Answersheet();
                    sheet.PaperID = Convert.ToInt32(reader["paperid"]);
                    sheet.StudentId = Convert.ToString(reader["studentid"]);
                    sheet.StudentName = Convert.ToString(reader["studentname"]);
                    sheet.Scored = Convert.ToBoolean(reader["scored"]);
                    sheet.Score = Convert.ToDouble(reader["Score"]);
                    sheet.Passed = Convert.ToBoolean(reader["Passed"]);
                    sheet.DataSubmitted = Convert.ToDateTime(reader["DateSubmitted"]);
                    // The columns that may be empty in the table are read through DB2Value with an
                    // empty-string fallback before ToString, unlike the required columns above.
                    sheet.Notes = DBUtil.DB2Value(reader["Notes"],"").ToString();
                    sheet.StudentComments = DBUtil.DB2Value(reader["StudentComments"], "").ToString();
                    sheet.Results = DBUtil.DB2Value(reader["Results"], "").ToString();
                  
                    reader.Close();
                    reader.Dispose();
                    return sheet;
                }
                reader.Close();
                reader.Dispose();
                // This is reached only when Read found no row for this paper and login name.
                return null;
            }
        }
        /// <summary>
        /// Reads from the answersheet_delete archive, which DeleteAnswerSheet can fill more than
        /// once for the same paper and student. StudentComments is not read here and keeps the
        /// Answersheet default.
        /// </summary>
        public static Answersheet GetAnswerSheet_DELETE(int paperid, String studentid)
        {
            // Because archived copies can repeat, the row with the highest score is taken. For
            // example, if the archive holds 72 and 85 for this student, the 85 row is returned,
            // and a tie comes back in no fixed order.
            String sql = "select top 1 * from answersheet_delete where paperid=@paperid and studentid=@studentid order by score desc";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = { 
                                      dbHelper.MakeInParam("paperid",paperid),
                                      dbHelper.MakeInParam("studentid",studentid)
                                  };
            using (IDataReader reader = dbHelper.ExecuteReader(sql, paras))
            {

                if (reader.Read())
                {
                    Answersheet sheet = new Answersheet();
                    sheet.PaperID = Convert.ToInt32(reader["paperid"]);
                    sheet.StudentId = Convert.ToString(reader["studentid"]);
                    sheet.StudentName = Convert.ToString(reader["studentname"]);
                    sheet.Scored = Convert.ToBoolean(reader["scored"]);
                    sheet.Score = Convert.ToDouble(reader["Score"]);
                    sheet.Passed = Convert.ToBoolean(reader["Passed"]);
                    sheet.DataSubmitted = Convert.ToDateTime(reader["DateSubmitted"]);
                    sheet.Notes = DBUtil.DB2Value(reader["Notes"],"").ToString();
                    sheet.Results = DBUtil.DB2Value(reader["Results"], "").ToString();
                    reader.Close();
                    reader.Dispose();
                    return sheet;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }
        /// <summary>
        /// Loads a student's in-progress answers for one paper from the cache, keyed by ProblemID,
        /// so callers can look up an answer per problem. Every entry comes back with IsSaved set,
        /// which SaveAnswers reads to skip unchanged entries.
        /// </summary>
        public static Dictionary<int, AnswerCache> GetAnswers(int paperid, int studentUserID)
        {
            string sql = @"SELECT [STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[Comments],[LASTUPDATED]  FROM [ANSWERSHEET_CACHE]";
            sql += " WHERE PAPERID=@paperid and STUDENTUSERID=@studentUserID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = { 
                                      dbHelper.MakeInParam("paperid",paperid),
                                      dbHelper.MakeInParam("studentUserID",studentUserID)
                                  };

            DataTable dt = new DataTable();
            // Fill loads the whole result into memory before mapping. An empty result gives an
            // empty dictionary, not null.
            dbHelper.Fill(dt, sql, paras);
            Dictionary<int, AnswerCache> answers = new Dictionary<int, AnswerCache>();
            foreach (DataRow dr in dt.Rows)
            {
                AnswerCache answer = new AnswerCache();
                answer.PaperID = Convert.ToInt32(dr["PaperID"]);
                answer.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                answer.StudentUserID = Convert.ToInt32(dr["STUDENTUSERID"]);
                answer.StudentUserName = dr["STUDENTUSERNAME"].ToString();
                // NULL-tolerant columns fall back through DB2Value. TYPE falls back to 1, text to
                // an empty string, numbers to 0 and LASTUPDATED to the local clock time.
                answer.Type = Convert.ToInt32(DBUtil.DB2Value(dr["TYPE"],1));
                answer.Value = Convert.ToString(DBUtil.DB2Value(dr["Value"],""));
                answer.ValueText = Convert.ToString(DBUtil.DB2Value(dr["VALUETEXT"],""));
                answer.Score = Convert.ToDouble(DBUtil.DB2Value(dr["SCORE"],0));
                answer.Scored = Convert.ToInt32(DBUtil.DB2Value(dr["Scored"],0));
                answer.Right = Convert.ToInt32(DBUtil.DB2Value(dr["Right"],0));
                answer.Timespend = Convert.ToInt32(DBUtil.DB2Value(dr["TimeSpend"],0));
                answer.Index = Convert.ToInt32(DBUtil.DB2Value(dr["Index"],0));
                answer.Marked = Convert.ToInt32(DBUtil.DB2Value(dr["Marked"],0));
                answer.Comments = Convert.ToString(DBUtil.DB2Value(dr["Comments"],""));
                // With the DateTime.Now fallback, a cache row stored without a timestamp shows up
                // as if it had just been updated.
                answer.LastUpdated = Convert.ToDateTime(DBUtil.DB2Value(dr["LastUpdated"],DateTime.Now));
                // The object now matches what is stored, so SaveAnswers will not write it again
                // unless a caller clears this flag.
                answer.IsSaved = true;
                // Dictionary.Add throws ArgumentException on a repeated key. This method therefore
                // relies on at most one cache row per student, paper and problem, which is the
                // rule SaveAnswer's exists-check upsert keeps.
                answers.Add(answer.ProblemID, answer);
            }
            return answers;
        }
        /// <summary>
        /// Loads the graded per-problem rows for one paper and student from TestResults as a list.
        /// Repeated ProblemIDs are kept here, unlike the dictionary built by GetAnswers.
        /// </summary>
        public static List<AnswerCache> GetTestResults(int paperid, int studentUserID)
        {
            string sql = @"SELECT [STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[Comments],[LASTUPDATED],[fullscore]  FROM [TestResults]";
            sql += " WHERE PAPERID=@paperid and STUDENTUSERID=@studentUserID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = { 
                                      dbHelper.MakeInParam("paperid",paperid),
                                      dbHelper.MakeInParam("studentUserID",studentUserID)
                                  };

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, paras);
            List<AnswerCache> answers = new List<AnswerCache>();
            foreach (DataRow dr in dt.Rows)
            {
                AnswerCache answer = new AnswerCache();
                answer.PaperID = Convert.ToInt32(dr["PaperID"]);
                answer.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                answer.StudentUserID = Convert.ToInt32(dr["STUDENTUSERID"]);
                answer.StudentUserName = dr["STUDENTUSERNAME"].ToString();
                // TYPE is converted directly here, with no DB2Value fallback, so a NULL type in
                // TestResults throws.
                answer.Type = Convert.ToInt32(dr["TYPE"]);
                answer.Value = Convert.ToString(DBUtil.DB2Value(dr["Value"], ""));
                answer.ValueText = Convert.ToString(DBUtil.DB2Value(dr["VALUETEXT"], ""));
                answer.Score = Convert.ToDouble(DBUtil.DB2Value(dr["SCORE"], 0));
                answer.Scored = Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0));
                answer.Right = Convert.ToInt32(DBUtil.DB2Value(dr["Right"], 0));
                answer.Timespend = Convert.ToInt32(DBUtil.DB2Value(dr["TimeSpend"], 0));
                answer.Index = Convert.ToInt32(DBUtil.DB2Value(dr["Index"], 0));
                answer.Marked = Convert.ToInt32(DBUtil.DB2Value(dr["Marked"], 0));
                answer.LastUpdated = Convert.ToDateTime(DBUtil.DB2Value(dr["LastUpdated"], DateTime.Now));
                answer.Comments = Convert.ToString(DBUtil.DB2Value(dr["Comments"],""));
                // fullscore is selected only by this reader. AnswerCache objects from GetAnswers
                // or GetTestResults_Revisal keep FullScore at its default.
                answer.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["fullscore"], 0));
                answer.IsSaved = true;
                answers.Add(answer);
            }
            return answers;
        }
        /// <summary>
        /// Reads the same shape as GetTestResults from TestResults_Revisal, without the fullscore
        /// column. A missing TYPE throws, and the other nullable columns use the same fallbacks.
        /// </summary>
        public static List<AnswerCache> GetTestResults_Revisal(int paperid, int studentUserID)
        {
            string sql = @"SELECT [STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[Comments],[LASTUPDATED]  FROM [TestResults_Revisal]";
            sql += " WHERE PAPERID=@paperid and STUDENTUSERID=@studentUserID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = { 
                                      dbHelper.MakeInParam("paperid",paperid),
                                      dbHelper.MakeInParam("studentUserID",studentUserID)
                                  };

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, paras);
            List<AnswerCache> answers = new List<AnswerCache>();
            foreach (DataRow dr in dt.Rows)
            {
                AnswerCache answer = new AnswerCache();
                answer.PaperID = Convert.ToInt32(dr["PaperID"]);
                answer.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                answer.StudentUserID = Convert.ToInt32(dr["STUDENTUSERID"]);
                answer.StudentUserName = dr["STUDENTUSERNAME"].ToString();
                answer.Type = Convert.ToInt32(dr["TYPE"]);
                answer.Value = Convert.ToString(DBUtil.DB2Value(dr["Value"], ""));
                answer.ValueText = Convert.ToString(DBUtil.DB2Value(dr["VALUETEXT"], ""));
                answer.Score = Convert.ToDouble(DBUtil.DB2Value(dr["SCORE"], 0));
                answer.Scored = Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0));
                answer.Right = Convert.ToInt32(DBUtil.DB2Value(dr["Right"], 0));
                answer.Timespend = Convert.ToInt32(DBUtil.DB2Value(dr["TimeSpend"], 0));
                answer.Index = Convert.ToInt32(DBUtil.DB2Value(dr["Index"], 0));
                answer.Marked = Convert.ToInt32(DBUtil.DB2Value(dr["Marked"], 0));
                answer.LastUpdated = Convert.ToDateTime(DBUtil.DB2Value(dr["LastUpdated"], DateTime.Now));
                answer.Comments = Convert.ToString(DBUtil.DB2Value(dr["Comments"],""));
                answer.IsSaved = true;
                answers.Add(answer);
            }
            return answers;
        }
        /// <summary>
        /// Approves or rejects a pending score adjustment that AdjustStudentFinalScore stored with
        /// bApproval false. Rejecting clears all four adjustment columns and leaves Score as it
        /// was.
        /// </summary>
        public static bool ApplyAdjustStudentFinalScore(int paperID, int teacherUserID,int studentUserID, bool isApprove)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = string.Empty;
            if (isApprove)
            {
                // On approval, Score takes the FinalScore computed earlier as Score plus
                // adjustment. For example, Score 70 with an adjustment of 5 stored FinalScore 75,
                // and approval now sets Score to 75 and ApplyAdjust to 1.
                sql = "update answersheet set ApplyAdjust=1,Score=FinalScore where paperID=@paperID and studentid=(select name from userinfo where userid=@userid)";
            }
            else
            {
                sql = "update answersheet set AdjustScore=null,AdjustReason=null,FinalScore=null,ApplyAdjust=null where paperID=@paperID and studentid=(select name from userinfo where userid=@userID)";
            }
            DbParameter[] parms = { dbHelper.MakeInParam("paperID", paperID),
                                  dbHelper.MakeInParam("userID", studentUserID)};

            // Both branches target the sheet by paper and by the login name looked up from the
            // numeric user id. If that user has no answersheet for the paper, nothing changes.
            dbHelper.ExecuteNonQuery(sql, parms);
            // The maxscore step runs after the answersheet update so that it reads the approved
            // FinalScore. It only ever raises teststudent.maxscore, and isnull treats a missing
            // maxscore as 0, so maxscore 80 with FinalScore 75 stays 80 while a NULL maxscore
            // becomes 75.
            if (isApprove)
            {
                sql="update teststudent set maxscore=an.FinalScore from teststudent ts " +
                " inner join userinfo u on ts.studentuserid=u.userid" +
                " inner join answersheet an on an.studentid=u.name and an.paperid=ts.paperid " +
                " where ts.paperid=@paperid and ts.studentuserid=@studentUserID and isnull(maxscore,0)<an.finalscore";
                dbHelper.ExecuteNonQuery(sql, new DbParameter[]{ 
                dbHelper.MakeInParam("paperid",paperID),
                dbHelper.MakeInParam("studentUserID",studentUserID)
                });
            }
            // Returns true whenever no exception occurs, even if neither statement matched a row.
            return true;
        }
        /// <summary>
        /// Bulk-inserts graded answers into TestResults in one round trip. If that fails, it logs
        /// the error and tries each answer one at a time through InsertAnswer, which writes to
        /// answersheet_cache. The result is true only when the bulk copy succeeded.
        /// </summary>
        public static bool SaveTestResults(List<AnswerCache> answers)
        {
            IDBHelper helper = DBUtil.GetInstance();
            try
            {

                // The helper's connection is cast with as, so a connection that is not a
                // SqlConnection becomes null. SqlBulkCopy's constructor then throws
                // ArgumentNullException, which lands in the catch and its per-row fallback.
                using (System.Data.SqlClient.SqlBulkCopy copy = new System.Data.SqlClient.SqlBulkCopy(helper.GetDbConnection() as System.Data.SqlClient.SqlConnection))
                {
                
                    copy.DestinationTableName = "TestResults";
                    DataTable sourceTable = new DataTable();
                    // No ColumnMappings are added, so SqlBulkCopy matches source columns to
                    // TestResults columns by ordinal position. This column order must follow the
                    // table's column order; the names here are not used for matching.
                    sourceTable.Columns.Add("StudentUserID", typeof(int));
                    sourceTable.Columns.Add("STUDENTUSERNAME", typeof(string));
                    sourceTable.Columns.Add("PAPERID", typeof(int));
                    sourceTable.Columns.Add("PROBLEMID", typeof(int));
                    sourceTable.Columns.Add("TYPE", typeof(int));
                    sourceTable.Columns.Add("VALUE", typeof(string));
                    sourceTable.Columns.Add("VALUETEXT", typeof(string));
                    sourceTable.Columns.Add("SCORED", typeof(int));
                    sourceTable.Columns.Add("SCORE", typeof(decimal));
                    sourceTable.Columns.Add("Right", typeof(int));
                    sourceTable.Columns.Add("TimeSpend", typeof(int));
                    sourceTable.Columns.Add("Index", typeof(int));
                    sourceTable.Columns.Add("Marked", typeof(int));
                    sourceTable.Columns.Add("LASTUPDATED", typeof(DateTime));
                   
                    
                    // Revision and Comments are appended last and filled with 0 and an empty
                    // string for every row, whatever the AnswerCache holds.
                    sourceTable.Columns.Add("Revision", typeof(int));
                    sourceTable.Columns.Add("Comments", typeof(string));
                    foreach (AnswerCache answer in answers)
                    {
                        // Values must follow the column order declared above. LASTUPDATED takes
                        // the web server's local time, not the database time that getdate() gives
                        // elsewhere in this class.
                        sourceTable.Rows.Add(new object[]{
                    answer.StudentUserID,
                    answer.StudentUserName,
                    answer.PaperID,
                    answer.ProblemID,
                    answer.Type,
                    answer.Value,
                    answer.ValueText,
                    answer.Scored,
                    answer.Score,
                    answer.Right,answer.Timespend,answer.Index,answer.Marked,DateTime.Now,0,""});
                    }
                   


                    // All rows go in one WriteToServer call. An empty list writes nothing and
                    // still returns true.
                    copy.WriteToServer(sourceTable);
                    copy.Close();
                    // The helper is closed only after a successful copy. On failure control jumps
                    // straight to the catch.
                    helper.Close();


                }
                return true;
            }
            catch (Exception ex)
            {
                // Logs the bulk error with its stack trace before the fallback starts.
                Logger.Log(Common.Logger.LEVEL.ERROR, "InsertAnswers错误！", ex.Message + ex.StackTrace);
                try
                {
                    // The fallback loop stops at the first InsertAnswer that throws. Answers after
                    // it are not tried, and that second error is logged without a stack trace.
                    foreach (AnswerCache answer in answers)
                    {

                        InsertAnswer(answer);
                    }
                }
                catch (Exception ex2)
                {
                    Logger.Log(Common.Logger.LEVEL.ERROR, "InsertAnswer循环保存时错误！", ex2.Message);

                }
                // Returns false after any bulk failure, whether or not the fallback inserts went
                // through.
                return false;
            }

        }
        /// <summary>
        /// 管理员调整考生成绩
        /// </summary>
        /// <param name="userID">考生userID</param>
        /// <param name="adjustScore">调整的分数</param>
        public static bool AdjustStudentFinalScore(int paperID, int userID, double adjustScore, string adjustReason, bool bApproval)
        {
            // Both branches store the adjustment, the reason and finalScore = Score + adjustScore.
            // SQL evaluates every right-hand side against the row's values before the update, so
            // with approval a Score of 60 and an adjustment of 8 give finalScore 68 and score 68.
            // Without approval, ApplyAdjust is 0 and score stays 60 until
            // ApplyAdjustStudentFinalScore approves it. A negative adjustScore lowers both values.
            string sql = string.Empty;
            if (bApproval)
            {
                sql = "update ANSWERSHEET set adjustScore = @adjustScore,adjustReason=@adjustReason,finalScore=Score+@adjustScore,ApplyAdjust=1,score=score+@adjustScore where PAPERID=@paperID AND STUDENTID=(select name from userinfo where userid=@userID)";
            }
            else
            {
                sql = "update ANSWERSHEET set adjustScore = @adjustScore,adjustReason=@adjustReason,finalScore=Score+@adjustScore,ApplyAdjust=0 where PAPERID=@paperID AND STUDENTID=(select name from userinfo where userid=@userID)";
            }

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parms ={
                                  dbHelper.MakeInParam("paperID", paperID),
                                  dbHelper.MakeInParam("userID", userID),
                                  dbHelper.MakeInParam("adjustScore", adjustScore),
                                  dbHelper.MakeInParam("adjustReason",adjustReason)
                                  
                                  };
            // Returns true when an answersheet row for this paper and the user's login name was
            // updated, and false when the student has none.
            if (dbHelper.ExecuteNonQuery(sql, parms) > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Inserts one cache row only when none exists yet for the student, paper and problem. An
        /// existing row is left untouched and the call returns false, which makes repeated calls
        /// harmless to existing answers. LASTUPDATED is set with the database clock.
        /// </summary>
        [Obsolete]
        public static bool InsertAnswer(AnswerCache answer)
        {

            IDBHelper dbHelper = DBUtil.GetInstance();
            // The existence test and the insert run as one batch, so the insert is skipped
            // entirely when a row is already present.
            String sql = " if not exists(select 1 from answersheet_cache where studentuserid = @studentuserid and paperid = @paperid and problemid = @problemid)\n insert into answersheet_cache([STUDENTUSERID], [STUDENTUSERNAME], [PAPERID], [PROBLEMID], [VALUE], [VALUETEXT], [SCORED], [SCORE], [Right], [TimeSpend], [Index], [Marked], [LASTUPDATED]) ";
            sql +=" values (@studentuserid,@studentusername,@paperid,@problemid,@value,@valuetext,@scored,@score,@right,@timespend,@index,@marked,getdate())";
            DbParameter[] para ={
                                  dbHelper.MakeInParam("studentuserid",answer.StudentUserID),
                                  dbHelper.MakeInParam("studentusername",answer.StudentUserName),
                                  dbHelper.MakeInParam("paperid",answer.PaperID),
                                  dbHelper.MakeInParam("problemid",answer.ProblemID),
                                  dbHelper.MakeInParam("type",answer.Type),
                                  dbHelper.MakeInParam("value",DBUtil.GetNull(answer.Value)),
                                  dbHelper.MakeInParam("valuetext",DBUtil.GetNull(answer.ValueText)),
                                  dbHelper.MakeInParam("scored",answer.Scored),
                                  dbHelper.MakeInParam("score",answer.Score),
                                  dbHelper.MakeInParam("right",answer.Right),
                                  dbHelper.MakeInParam("timespend",answer.Timespend),
                                  dbHelper.MakeInParam("index",answer.Index),
                                  dbHelper.MakeInParam("marked",answer.Marked)
                              };
            // The affected count is 1 when the insert ran and 0 when the existence check skipped
            // it.
            if (dbHelper.ExecuteNonQuery(sql, para) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Bulk-copies a dictionary of answers into AnswerSheet_Cache, mapping columns by ordinal
        /// position. If the copy fails, it inserts each answer through InsertAnswer, logs the bulk
        /// error and returns false.
        /// </summary>
        [Obsolete]
        public static bool InsertAnswers(Dictionary<int, AnswerCache> answers)
        {
            IDBHelper helper = DBUtil.GetInstance();
            try
            {

                using (System.Data.SqlClient.SqlBulkCopy copy = new System.Data.SqlClient.SqlBulkCopy(helper.GetDbConnection() as System.Data.SqlClient.SqlConnection))
                {

                    copy.DestinationTableName = "AnswerSheet_Cache";
                    DataTable sourceTable = new DataTable();
                    sourceTable.Columns.Add("StudentUserID", typeof(int));
                    sourceTable.Columns.Add("STUDENTUSERNAME", typeof(string));
                    sourceTable.Columns.Add("PAPERID", typeof(int));
                    sourceTable.Columns.Add("PROBLEMID", typeof(int));
                    sourceTable.Columns.Add("TYPE", typeof(int));
                    sourceTable.Columns.Add("VALUE", typeof(string));
                    sourceTable.Columns.Add("VALUETEXT", typeof(string));
                    sourceTable.Columns.Add("SCORED", typeof(int));
                    sourceTable.Columns.Add("SCORE", typeof(decimal));
                    sourceTable.Columns.Add("Right", typeof(int));
                    sourceTable.Columns.Add("TimeSpend", typeof(int));
                    sourceTable.Columns.Add("Index", typeof(int));
                    sourceTable.Columns.Add("Marked", typeof(int));
                    sourceTable.Columns.Add("LASTUPDATED", typeof(DateTime));

                   foreach (var item in answers)
                    {
                        // VALUE and VALUETEXT are always sent as DBNull here, so the bulk path
                        // stores only the scoring and timing fields. The InsertAnswer fallback
                        // does write the answer text.
                        sourceTable.Rows.Add(new object[]{
                    item.Value.StudentUserID,
                    item.Value.StudentUserName,
                    item.Value.PaperID,
                    item.Value.ProblemID,
                    item.Value.Type,
                    DBNull.Value,
                    DBNull.Value,
                    item.Value.Scored,
                    item.Value.Score,
                    item.Value.Right,item.Value.Timespend,item.Value.Index,item.Value.Marked,DateTime.Now});
                    }
                   
                   





                    // The whole dictionary goes in one WriteToServer call, and the helper is
                    // closed after it.
                    copy.WriteToServer(sourceTable);
                    copy.Close();
                    helper.Close();


                }
                return true;
            }
            catch (Exception ex)
            {
                // The fallback runs before the log call and has no try of its own. An exception
                // from InsertAnswer therefore leaves this method before the original bulk error is
                // logged.
                foreach (AnswerCache item in answers.Values)
                {
                    InsertAnswer(item);
                }
                Logger.Log(Common.Logger.LEVEL.ERROR, "InsertAnswers错误！", ex.Message + ex.StackTrace);
                return false;
            }

        }
        /// <summary>
        /// Overrides the graded score of one problem in TestResults. It first reads the current
        /// score so the change can be logged as old to new, then writes the new score and marks the
        /// problem as graded.
        /// </summary>
        public static bool ModifyTestResult(int paperID, int teacherUserID, int studentUserID, int problemID, double getScore, string teacherComment)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "select score,scored from TestResults where paperID=@paperID and StudentUserID=@studentUserID and ProblemID=@problemID";
            DbParameter[] parms={
                                   dbHelper.MakeInParam("paperID",paperID),
                                   dbHelper.MakeInParam("studentUserID",studentUserID),
                                   dbHelper.MakeInParam("problemID",problemID)};
            // srcScore stays 0 when no TestResults row exists. The warning then reports a change
            // from 0, and the update below matches nothing, so the method returns false.
            int srcScore=0;
            using(IDataReader reader=dbHelper.ExecuteReader(sql,parms))
            {
                if (reader.Read())
                {
                    // Convert.ToInt32 rounds a fractional stored score half to even for the log
                    // text, so 4.5 is logged as 4 and 5.5 as 6. A NULL score here throws
                    // InvalidCastException before anything is updated.
                    srcScore = Convert.ToInt32(reader["score"]);
                    int srcScored=Convert.ToInt32(reader["scored"]);
                    reader.Close();
                }
            }
            // The change is logged at WARN level with paper, student, problem, old score and new
            // score before the update runs, so the log entry exists even if the update then fails.
            Logger.Log(Logger.LEVEL.WARN, "ModifyTestResult", string.Format("试卷：{0}|学员:{1}|题号:{2}的成绩从{3}改为{4}", paperID, studentUserID, problemID, srcScore, getScore));
            // Setting scored to 1 marks this problem as graded regardless of its earlier state.
            sql = "update TestResults set score=@getScore,scored=1 where paperID=@paperID and StudentUserID=@studentUserID and ProblemID=@problemID";
            DbParameter[] paras ={
                                   dbHelper.MakeInParam("paperID",paperID),
                                   dbHelper.MakeInParam("studentUserID",studentUserID),
                                   dbHelper.MakeInParam("problemID",problemID),
                                   dbHelper.MakeInParam("getScore",getScore)
                                 };
            if (dbHelper.ExecuteNonQuery(sql,paras) > 0)
                return true;
             else
                return false;

        }
        #region 课程离线答卷
        //删除教师上传的本课程本学生的本次答卷
        //删除条件--StudentID以及上传日期在授课日期当天
        public static bool DelegateCourseOfflineAnswersheet(int courseID, String studentID, DateTime starttime, DateTime endtime)
        {
            // Removes a student's answersheets for papers linked to the course through PaperCourse
            // whose paper DateUsed lies between starttime and endtime. BETWEEN includes both ends,
            // so for a single day pass midnight and 23:59:59 of that day. Rows are deleted
            // outright, with no copy to an archive table, and the method returns true when at
            // least one was removed.
            string sql = "delete ANSWERSHEET from ANSWERSHEET an inner join paper p on an.paperid=p.paperid " +
                " inner join PaperCourse pc on pc.PaperID = p.PAPERID where pc.CourseID = @courseid and an.STUDENTID = @studentid and p.DateUsed between @starttime and @endtime ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
                                  dbHelper.MakeInParam("courseID", courseID),
                                  dbHelper.MakeInParam("studentID", studentID),
                                  dbHelper.MakeInParam("starttime",starttime),
                                  dbHelper.MakeInParam("endtime",endtime)
                                  };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
                return true;
            else
                return false;            
        }
        #endregion
        /// <summary>
        /// Upserts one answer into the cache and counts the saves in revision. A first save inserts
        /// revision 0, and each later save adds one, so the third save leaves revision 2.
        /// </summary>
        public static bool SaveAnswer(AnswerCache answer)
        {
            // An answer with both Value and ValueText null or empty is not written at all, and the
            // call returns false.
            if (string.IsNullOrEmpty(answer.Value) && string.IsNullOrEmpty(answer.ValueText))
                return false;
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = " if exists(select 1 from answersheet_cache where studentuserid=@studentuserid and paperid=@paperid and problemid=@problemid)\n";
            // The update path leaves STUDENTUSERNAME and FULLSCORE as they were, so those keep the
            // values from the first insert. isnull counts a NULL revision as 0 before adding one.
            sql += " update answersheet_cache set [type]=@type,[value]=@value, VALUETEXT=@valuetext,Scored=@scored,SCORE=@score,[Right]=@right,TimeSpend=@TimeSpend,[Index]=@index,Marked=@marked,[Comments]=@comments,LASTUPDATED=getdate(),revision=isnull(revision,0)+1 ";
            sql += "  where studentuserid=@studentuserid and paperid=@paperid and problemid=@problemid\n";
            sql += " else\n";
            // Only the insert path writes FULLSCORE, and it starts revision at 0. Both paths take
            // LASTUPDATED from getdate() on the database server.
            sql += " insert into answersheet_cache([STUDENTUSERID], [STUDENTUSERNAME], [PAPERID], [PROBLEMID], [Type],[VALUE], [VALUETEXT], [SCORED], [SCORE],[FULLSCORE], [Right], [TimeSpend], [Index], [Marked],[revision],[COMMENTS],[LASTUPDATED]) ";
            sql +=" values (@studentuserid,@studentusername,@paperid,@problemid,@type,@value,@valuetext,@scored,@score,@fullscore,@right,@timespend,@index,@marked,0,@comments,getdate() )";
            DbParameter[] para ={
                                  dbHelper.MakeInParam("studentuserid",answer.StudentUserID),
                                  dbHelper.MakeInParam("studentusername",answer.StudentUserName),
                                  dbHelper.MakeInParam("paperid",answer.PaperID),
                                  dbHelper.MakeInParam("problemid",answer.ProblemID),
                                  dbHelper.MakeInParam("type",answer.Type),
                                  dbHelper.MakeInParam("value",DBUtil.GetNull(answer.Value)),
                                  dbHelper.MakeInParam("valuetext",DBUtil.GetNull(answer.ValueText)),
                                  dbHelper.MakeInParam("scored",answer.Scored),
                                  dbHelper.MakeInParam("score",answer.Score),
                                  dbHelper.MakeInParam("fullscore",answer.FullScore),
                                  dbHelper.MakeInParam("right",answer.Right),
                                  dbHelper.MakeInParam("timespend",answer.Timespend),
                                  dbHelper.MakeInParam("index",answer.Index),
                                  dbHelper.MakeInParam("marked",answer.Marked),
                                  dbHelper.MakeInParam("comments",DBUtil.GetNull(answer.Comments))
                              };
            // Either branch affects one row, so true means the answer was stored and false means
            // neither statement changed anything.
            if (dbHelper.ExecuteNonQuery(sql, para) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the current cache row for one problem, including its Revision, into the
        /// Answer_Log table in the NatureLOG database, using a three-part name that needs that
        /// database on the same server. The revision logged depends on whether this runs before or
        /// after SaveAnswer updates the row. The method returns false when the cache has no such
        /// row.
        /// </summary>
        public static bool SaveAnswerLog(int paperID, int studentUserID, int problemID)
        {
            String sql = "insert into NatureLOG.dbo.Answer_Log ([STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[LASTUPDATED],[Revision])" +
                         "select [STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[LASTUPDATED],[Revision] from dbo.ANSWERSHEET_CACHE where PAPERID=@paperID and STUDENTUSERID =@studentUserID and PROBLEMID =@problemID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
                                  dbHelper.MakeInParam("paperid",paperID),
                                  dbHelper.MakeInParam("studentuserid",studentUserID),
                                  dbHelper.MakeInParam("problemid",problemID)
                                  
                              };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Saves only the score side of a sheet inside a transaction. An existing sheet gets its
        /// Score and Scored updated and keeps its Results, while a new sheet is inserted with
        /// Results set to null. The method either returns true or rethrows.
        /// </summary>
        public static bool SaveAnswerSheetScore(Answersheet answersheet)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            try
            {
                dbHelper.BeginTransaction();
                string sql = "select count(*) from answersheet where PaperID=@paperid and STUDENTID=@studentid";
                DbParameter[] paras ={ 
                                        dbHelper.MakeInParam("studentid",answersheet.StudentId),
                                        dbHelper.MakeInParam("paperid",answersheet.PaperID)
                                     };
                // The count decides between update and insert. It assumes the paper and login name
                // pair is not already duplicated, and any count above zero takes the update
                // branch.
                if (Convert.ToInt32(dbHelper.ExecuteScalar(sql, paras)) > 0)
                {
                    ModifyAnswerSheet(answersheet.StudentId, answersheet.PaperID, answersheet.Score, answersheet.Scored);
                }
                else
                {
                    // This overwrites Results on the caller's object. A sheet created here has no
                    // Results, so GetStudentAnswerInfo and GetStudentAnswerUserIDs, which require
                    // Results, will not list it.
                    answersheet.Results = null;
                    AddAnswerSheet(answersheet);
                }
                dbHelper.CommitTransaction();

                return true;
            }
            catch (Exception e)
            {
                // Any failure rolls back, logs the message and stack trace, and rethrows, so the
                // caller always sees the failure.
                dbHelper.RollbackTransaction();
                Nature.Common.Logger.Log(Logger.LEVEL.ERROR, "AnswerSheetService", e.Message + "/n" + e.StackTrace);
                throw e;
            }
        }
        /// <summary>
        /// Writes a submitted sheet inside a transaction. An existing row is fully overwritten,
        /// with DATESUBMITTED reset to the server time, and a missing row is inserted with the
        /// caller's date. When Results is present, the student's cache rows are then moved into
        /// TestResults.
        /// </summary>
        public static bool SaveAnswerSheet(Answersheet answersheet)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            try
            {
                dbHelper.BeginTransaction();
                string sql = "select count(*) from answersheet where PaperID=@paperid and STUDENTID=@studentid";
                DbParameter[] paras ={ 
                                        dbHelper.MakeInParam("studentid",answersheet.StudentId),
                                        dbHelper.MakeInParam("paperid",answersheet.PaperID)
                                     };
                if (Convert.ToInt32( dbHelper.ExecuteScalar(sql, paras)) > 0)
                {
                   // The update branch also overwrites Passed and Notes with whatever the caller's
                   // object holds.
                   AnswerSheetService.ModifyAnswerSheet(answersheet);
                }
                else
                {
                    AnswerSheetService.AddAnswerSheet(answersheet);
                }
                // With empty Results the cache rows stay where they are, so a sheet saved without
                // Results does not finalize the per-problem answers.
                if (!String.IsNullOrEmpty(answersheet.Results))
                {
                    // ClearAnswerSheetCache handles its own first failure and returns 0 in that
                    // case. Only an error inside its fallback reaches the rollback below.
                    AnswerSheetService.ClearAnswerSheetCache(answersheet.PaperID, answersheet.StudentId);
                     // This record of the cache move is written at ERROR level, so it appears
                     // wherever errors are collected.
                     Logger.Log(Common.Logger.LEVEL.ERROR, "AnswerSheetService.SaveAnswerSheet",
                         String.Format("调用ClearAnswerSheetCache,PaperID:{0},StudentId:{1}",answersheet.PaperID, answersheet.StudentId));
                }
                dbHelper.CommitTransaction();

                return true;
            }
            catch (Exception e)
            {
                // Rolls back, logs and rethrows, so a failure never comes back as false.
                dbHelper.RollbackTransaction();
                Nature.Common.Logger.Log(Logger.LEVEL.ERROR, "AnswerSheetService", e.Message + e.StackTrace);
                throw e;
            }
        }
        /// <summary>
        /// Moves a submitted student's answers from the cache into TestResults. userName is the
        /// login name, matched against userinfo.name.
        /// </summary>
        public static int ClearAnswerSheetCache(int paperid,string userName)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // The same column list is used for both source and target, so every name must exist in
            // Answersheet_cache, TestResults and TestResults_History.
            string fields = "[STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[FullScore],[Right],[TimeSpend],[Index],[Marked],[Comments],[LASTUPDATED],[Revision]";
            try
            {
                

                Logger.Log(Logger.LEVEL.ERROR, "AnswerSheetService.ClearAnswerSheetCache", String.Format("调试：回收Results后，清除Cache，PaperID:{0}考生:{1}", paperid, userName));
                //这里有时会报错TestResults中已经有记录，于是想先记录日志
              String  sql = "if exists(select 1 from ANSWERSHEET where PAPERID=@paperid and STUDENTID=(select name from USERINFO where USERID=(select userid from UserInfo where name=@studentusername) and RESULTS is not null))" + Environment.NewLine;
              sql +="begin " + Environment.NewLine;
              // The insert comes before the delete in the same begin/end block, so cache rows are
              // removed only after they have been copied. Reversing the two statements would lose
              // the answers.
              sql += "    insert into TestResults(" + fields + ") select " + fields + " from Answersheet_cache where PAPERID=@paperid and STUDENTUSERID=(select userid from UserInfo where name=@studentusername)" + Environment.NewLine;
            
              sql +="    delete from answersheet_cache where PAPERID=@paperid and STUDENTUSERID=(select userid from UserInfo where name=@studentusername)" + Environment.NewLine;
            
              sql +="end ";
                DbParameter[] paras ={
                                      dbHelper.MakeInParam("studentusername", userName),
                                      dbHelper.MakeInParam("paperid", paperid)
                                  };
                // Returns what the helper's ExecuteNonQuery reports for the whole batch.
                return dbHelper.ExecuteNonQuery(sql, paras);
            }
            catch (Exception ex)
            {
                // This branch is taken when the move fails, for example because TestResults
                // already holds rows for this student.
                Logger.Log(Logger.LEVEL.ERROR, "AnswerSheetService.ClearAnswerSheetCache", "回收TestResults时出错:" + ex.Message + "，已经存在记录。paperID:" + paperid + ",userName:" + userName);
                // The fallback matches the STUDENTUSERNAME column directly instead of going
                // through userinfo. It acts only while cache rows are still present.
                String sql = "if exists(select * from answersheet_cache where  paperid=@paperid and STUDENTUSERNAME=@studentusername)"+ Environment.NewLine;
              sql +="begin"+ Environment.NewLine;
              // Existing TestResults rows are archived to TestResults_History and deleted. The
              // cache rows are not moved in this call, so a later call can move them once
              // TestResults no longer holds this student's rows.
              sql +="   insert into TestResults_History(" + fields + ") select " + fields + " from TestResults where  paperid=@paperid and STUDENTUSERNAME=@studentusername " + Environment.NewLine;
              sql +="    delete from TestResults where  paperid=@paperid and STUDENTUSERNAME=@studentusername " + Environment.NewLine;
              sql +="end"+ Environment.NewLine;
               DbParameter[] paras ={
                                      dbHelper.MakeInParam("paperid", paperid),
                                      dbHelper.MakeInParam("studentusername", userName)
                                  };
                dbHelper.ExecuteNonQuery(sql, paras);
                // Returns 0 whether or not anything was archived. A failure in this fallback
                // propagates to the caller.
                return 0;
            }
            
        }

        /// <summary>
        /// Inserts a new answersheet row with VALID set to 1, NOTES set to NULL and LASTUPDATED set
        /// to the database time. Nothing here checks for an existing row; SaveAnswerSheet and
        /// SaveAnswerSheetScore count existing rows before calling it.
        /// </summary>
        public static int AddAnswerSheet(Answersheet answersheet)
        {

            String sql = "INSERT INTO [ANSWERSHEET]([STUDENTID], [PAPERID], [STUDENTNAME], [DATESUBMITTED], [RESULTS], [VALID], [SCORE], [SCORED], [PASSED], [NOTES], [LASTUPDATED],[OFFLINEMODE])" +
                        "VALUES(@STUDENTID, @PAPERID, @STUDENTNAME, @DATESUBMITTED, @RESULTS, 1, @score, @scored, @PASSED, null, getdate(),@OFFLINEMODE)"; 
            IDBHelper sqlHelper = DBUtil.GetInstance();
            DbParameter[] paras ={ 
                                   sqlHelper.MakeInParam("STUDENTID",answersheet.StudentId),
                                   sqlHelper.MakeInParam("PAPERID",answersheet.PaperID),
                                   sqlHelper.MakeInParam("STUDENTNAME",answersheet.StudentName),
                                   sqlHelper.MakeInParam("RESULTS",DBUtil.GetNull(answersheet.Results)),
                                   sqlHelper.MakeInParam("SCORE",answersheet.Score),
                                   sqlHelper.MakeInParam("SCORED",answersheet.Scored),
                                   sqlHelper.MakeInParam("PASSED",answersheet.Passed),
                                   sqlHelper.MakeInParam("DATESUBMITTED",answersheet.DataSubmitted),
                                   sqlHelper.MakeInParam("OFFLINEMODE",DBUtil.GetNull(answersheet.OffLineMode))
                                 };
            // The helper's affected-row count is returned, which is 1 for a single-row insert.
            return Convert.ToInt32(sqlHelper.ExecuteNonQuery(sql, paras));
        }


        /// <summary>
        /// Overwrites an existing sheet's name, results, score, scored, passed and notes.
        /// DATESUBMITTED and LASTUPDATED are reset to the database time, while StudentComments and
        /// OfflineMode are left unchanged.
        /// </summary>
        public static bool ModifyAnswerSheet(Answersheet sheet)
        {
            String sql = "update ANSWERSHEET set DATESUBMITTED=getdate(),STUDENTNAME=@STUDENTNAME, RESULTS=@RESULTS,SCORE=@SCORE,SCORED=@SCORED,PASSED=@PASSED,NOTES = @NOTES,LASTUPDATED=getdate() where PAPERID=@PAPERID AND STUDENTID=@STUDENTID";
            IDBHelper sqlHelper = DBUtil.GetInstance();
            DbParameter[] paras ={ 
                                   sqlHelper.MakeInParam("STUDENTID",sheet.StudentId),
                                   sqlHelper.MakeInParam("PAPERID",sheet.PaperID),
                                   sqlHelper.MakeInParam("STUDENTNAME",sheet.StudentName),
                                   sqlHelper.MakeInParam("RESULTS",sheet.Results),
                                   sqlHelper.MakeInParam("SCORE",sheet.Score),
                                   sqlHelper.MakeInParam("SCORED",sheet.Scored),
                                   sqlHelper.MakeInParam("PASSED",sheet.Passed),
                                   sqlHelper.MakeInParam("NOTES",DBUtil.GetNull(sheet.Notes))
                                 };
            // False means no sheet exists for this paper and login name.
            if (sqlHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Changes only StudentComments on the sheet for this paper and login name. It returns true
        /// when such a sheet exists.
        /// </summary>
        public static bool ModifyAnswerSheet_StudentComments(int paperID, string studentID, string studentComments)
        {
            String sql = "update ANSWERSHEET set StudentComments=@StudentComments where PAPERID=@paperID and STUDENTID=@STUDENTID";
            IDBHelper sqlHelper = DBUtil.GetInstance();
            DbParameter[] paras ={ 
                                   sqlHelper.MakeInParam("StudentComments",studentComments),
                                    sqlHelper.MakeInParam("paperID",paperID),
                                   sqlHelper.MakeInParam("STUDENTID",studentID)                                   
                                 };
           sqlHelper.ExecuteNonQuery(sql, paras);
            if (sqlHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Updates results, score and scored on one sheet, then raises teststudent.maxscore when
        /// the new score beats it. Passed and DATESUBMITTED are left as they were.
        /// </summary>
        public static bool ModifyAnswerSheet(string Results, string StudentId, int PaperID, double Score, bool Scored)
        {
            String sql = "update ANSWERSHEET set RESULTS=@RESULTS,SCORE=@SCORE,SCORED=@SCORED where PAPERID=@PAPERID AND STUDENTID=@STUDENTID";
            IDBHelper sqlHelper = DBUtil.GetInstance();
            DbParameter[] paras ={ 
                                   sqlHelper.MakeInParam("STUDENTID",StudentId),
                                   sqlHelper.MakeInParam("PAPERID",PaperID),                                  
                                   sqlHelper.MakeInParam("RESULTS",Results),
                                   sqlHelper.MakeInParam("SCORE",Score),
                                   sqlHelper.MakeInParam("SCORED",Scored)
                                 };
            // The affected count of the answersheet update is discarded, so it has no effect on
            // the return value.
            sqlHelper.ExecuteNonQuery(sql, paras);


            // studentid is the login name, turned into the numeric user id for teststudent. isnull
            // makes a missing maxscore count as 0.
            sql = "update teststudent set maxscore=@score where paperid=@paperid and studentuserid=(select userid from userinfo where name=@studentid) and  isnull(maxscore,0)<@score";
            // The result reflects only the maxscore step. With maxscore 90 and a new Score of 85
            // the sheet is still updated, but the call returns false.
            return sqlHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    sqlHelper.MakeInParam("paperid", PaperID), 
                    sqlHelper.MakeInParam("studentid", StudentId),
                    sqlHelper.MakeInParam("score", Score)
                     }) > 0;
            
        }
        /// <summary>
        /// Changes only SCORE and SCORED, with no effect on results, dates or maxscore.
        /// SaveAnswerSheetScore uses this overload.
        /// </summary>
        public static bool ModifyAnswerSheet(string StudentId, int PaperID, double Score, bool Scored)
        {
            String sql = "update ANSWERSHEET set SCORE=@SCORE,SCORED=@SCORED where PAPERID=@PAPERID AND STUDENTID=@STUDENTID";
            IDBHelper sqlHelper = DBUtil.GetInstance();
            DbParameter[] paras ={ 
                                   sqlHelper.MakeInParam("STUDENTID",StudentId),
                                   sqlHelper.MakeInParam("PAPERID",PaperID),                                  
                                   sqlHelper.MakeInParam("SCORE",Score),
                                   sqlHelper.MakeInParam("SCORED",Scored)
                                 };
            if (sqlHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Removes the listed students' data for one paper in four separate batches, with no shared
        /// transaction. A failure partway leaves the earlier batches applied. studentIDs are
        /// numeric user ids, turned into login names through userinfo wherever answersheet tables
        /// are touched.
        /// </summary>
        public static bool DeleteAnswerSheet(int paperID, List<int> studentIDs)
        {
            string sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();

            // An empty list returns false before any SQL is built or run.
            if (studentIDs.Count == 0)
            {
                return false;
            }
            else
            {
                // History rows are archived into ANSWERSHEET_DELETE and then removed from
                // AnswerSheet_History. Each id is inlined from Util.Join into the IN list, and
                // only paperid is bound as a parameter.
                sql += @"   insert into ANSWERSHEET_DELETE ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])
   select [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] from [AnswerSheet_History] 
   where paperid=@paperid and studentid in  (select name from userinfo where userid in (" + Nature.Common.Util.Join(studentIDs) + @") )
 delete from AnswerSheet_History where PaperID=@paperid and studentid in  (select name from userinfo where userid in (" + Nature.Common.Util.Join(studentIDs) + @") )
";
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("paperid", paperID) });
                sql = "";
                // Live sheets land in the same ANSWERSHEET_DELETE table, so it can hold several
                // copies per student. GetAnswerSheet_DELETE chooses among them by highest score.
                sql += @"   insert into ANSWERSHEET_DELETE ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])
   select [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] from [AnswerSheet] 
   where paperid=@paperid and studentid in  (select name from userinfo where userid in (" + Nature.Common.Util.Join(studentIDs) + @") )
 delete from AnswerSheet where PaperID=@paperid and studentid in  (select name from userinfo where userid in (" + Nature.Common.Util.Join(studentIDs) + @") )
";
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("paperid", paperID) });
               // This list has no FullScore, so graded rows archived below lose that value in
               // TestResults_History.
               String fields = "[STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[Comments],[LASTUPDATED],[Revision]";
                sql = "insert into TestResults_History(" + fields + ") select " + fields + " from testresults where PaperID=@paperid and studentuserid in  (" + Nature.Common.Util.Join(studentIDs) + ") \n";
                sql += "delete from TestResults where PaperID=@paperid and studentuserid in  (" + Nature.Common.Util.Join(studentIDs) + ") \n";
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("paperid", paperID) });

                // Unsubmitted cache rows are archived into TestResults_History as well, alongside
                // the graded rows, before the cache is cleared.
                sql = "insert into TestResults_History(" + fields + ") select " + fields + " from Answersheet_Cache where PaperID=@paperid and studentuserid in  (" + Nature.Common.Util.Join(studentIDs) + ") \n";
                sql += "delete from Answersheet_Cache where PaperID=@paperid and studentuserid in  (" + Nature.Common.Util.Join(studentIDs) + ") \n";
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("paperid", paperID) });
                // True only means every batch ran without throwing.
                return true;
            }
        }
        /// <summary>
        /// Archives and deletes every live answersheet row of the paper. History, TestResults and
        /// cache rows are not touched, and the method always returns true.
        /// </summary>
        public static bool DeleteAnswerSheet(int paperID)
        {
            string sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();

            sql += @"   insert into ANSWERSHEET_DELETE ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])
   select [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] from [AnswerSheet] 
   where paperid=@paperid
delete from AnswerSheet where PaperID=@paperid ";
            dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("paperid", paperID) });
            return true;
            
        }
        /// <summary>
        /// Lists the students who have an answersheet for a paper, with scores, grading state and
        /// test arrangement. Output columns are aliased to display headings, and rows are ordered
        /// by user id.
        /// </summary>
        public static DataTable GetMarkStudents(int paperID, string studentName)
        {
            string searchSql = string.Empty ;
            if (!string.IsNullOrEmpty(studentName))
            {
                // Doubling single quotes keeps a name such as O'Neil inside the string literal as
                // O''Neil. A typed % or _ still works as a LIKE wildcard.
                studentName = studentName.Replace("'", "''");
                searchSql = searchSql + " and ( u.chinesename like '%" + studentName + "%'  or u.name like '%" + studentName + "%' ) ";
            }
            string sql = "select  ts.testarrangeid as 批次ID,ts.studentuserid as 考生ID,u.name as 登录名,u.chinesename as 真实姓名,ans.score as 成绩,ans.scored as 批改状态,tg.testarrangeName as 批次名称 from answersheet ans  ";
            sql += " inner join userinfo u on u.name=ans.studentid ";
            sql += " inner join teststudent ts on ts.studentuserid=u.userid and ts.paperid=@paperID ";
            sql += " inner join testarrange tg on tg.testarrangeid=ts.testarrangeid where ans.paperid=@paperID  " + searchSql + "order by u.userid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, new DbParameter[] { dbHelper.MakeInParam("paperID", paperID) });
            return dt;
        }

        /// <summary>
        /// Returns one page of submitted sheets (Results not null) for a paper, plus the total
        /// matching count through count. The base filter comes from
        /// USERService.GetSQLSearchUserWhere, which also returns an extra join in selfJoin. A
        /// search value that is not numeric under arrangeID or markState makes Convert.ToInt32
        /// throw FormatException.
        /// </summary>
        public static DataTable GetStudentAnswerInfo(int paperID, int start, int limit, Dictionary<string, string> searchParams, int teacherID, int isAll, out int count)
        {
            string userLikeSql = string.Empty;
            string teacherSql = string.Empty;
            string searchSql = string.Empty; string selfJoin = string.Empty;
            searchSql = USERService.GetSQLSearchUserWhere(searchParams, out selfJoin);

            searchSql += " and ans.Results is not null";

            if (searchParams.ContainsKey("arrangeID"))
            {
                // Convert.ToInt32 parses the value, so only a number is placed into the SQL text.
                searchSql = searchSql + " and ts.testarrangeid=" + Convert.ToInt32(searchParams["arrangeID"]) + " ";
            }
            if (searchParams.ContainsKey("markState"))
            {
                searchSql = searchSql + " and ans.scored=" + Convert.ToInt32(searchParams["markState"]) + " ";
            }
            if (searchParams.ContainsKey("UserLike"))
            {

                string studentName = searchParams["UserLike"];
                studentName = studentName.Replace("'", "''");
                // The search term is matched as a substring of the real name, login name or user
                // code, with single quotes doubled first.
                searchSql = searchSql + " and (u.chinesename like '%" + studentName + "%' or u.name like '%" + studentName + "%'or u.usercode  like '%" + studentName + "%' ) ";
            }
           
            {
                string pTeacherSql = "";

                // isAll set to -1 lists every student. Any other value keeps only students
                // assigned to teacherID for this paper in paperteacherStudent.
                if (isAll != -1)
                {
                    pTeacherSql = " inner join paperteacherStudent ptt on ptt.studentuserid=u.userid and ptt.paperid=@paperID and ptt.teacheruserid=@teacheruserid";
                }
                string fromSql = @" inner join userinfo u on u.name=ans.studentid 
                             inner join teststudent ts on ts.studentuserid=u.userid and ts.paperid=@paperID 
                            inner join testarrange tg on tg.testarrangeid=ts.testarrangeid " + pTeacherSql + " " + selfJoin;
                // A limit of 0 or below drops top and returns every remaining row.
                string sql = "select " +
                           (limit > 0 ? " top " + Convert.ToString(limit) : "") +
                      @" ts.testarrangeid,ts.studentuserid,ans.score,ans.scored,ans.studentname,ans.paperid,u.usercode,u.name,u.chinesename as truename,tg.testarrangeName from answersheet ans " + fromSql +
                      @" where ans.paperid=@paperID ";
                // Paging skips the first start student ids under the same joins, filters and
                // user-id order. With start 20 and limit 10, the query skips 20 sheets and returns
                // the next 10, which are rows 21 to 30.
                if (start > 0)
                {
                    sql += @" and ans.studentid not in (select top " + start +
                       @" ans.studentid from answersheet ans " + fromSql + " where ans.paperid=@paperID " + searchSql + teacherSql + userLikeSql + @" order by u.userid)";
                }
                sql += searchSql + teacherSql + userLikeSql + @" order by u.userid";
                // The count query uses the same joins and filters without paging, so count is the
                // total across all pages.
                string countSql = @"select count(*) number from answersheet ans " + fromSql + @" where ans.paperid=@paperID " + searchSql + teacherSql + userLikeSql;

                IDBHelper dbHelper = DBUtil.GetInstance();
                DataTable dt = new DataTable();
                DbParameter[] paras ={ 
                                 dbHelper.MakeInParam("paperID",paperID),
                                 dbHelper.MakeInParam("teacheruserid",teacherID)
                             };
                // This space-shortening replace applies only to the row query, not to countSql.
                sql = sql.Replace("  ", " ");
                dbHelper.Fill(dt, sql, paras);
                count = Convert.ToInt32(dbHelper.ExecuteScalar(countSql, paras));
                return dt;
            }
        }
        /// <summary>
        /// An unpaged version of the listing above. It has no UserLike filter, no Results
        /// requirement and no teacher restriction, adds ans.studentid to the output and sorts by
        /// user code.
        /// </summary>
        [Obsolete]
        public static DataTable GetStudentAnswerInfo(int paperID, Dictionary<string, string> searchParams)
        {
            string userLikeSql = string.Empty;
            string teacherSql = string.Empty;
            string searchSql = string.Empty; string selfJoin = string.Empty;
            searchSql = USERService.GetSQLSearchUserWhere(searchParams, out selfJoin);
            if (searchParams.ContainsKey("arrangeID"))
            {
                searchSql = searchSql + " and ts.testarrangeid=" + Convert.ToInt32(searchParams["arrangeID"]) + " ";
            }
            if (searchParams.ContainsKey("markState"))
            {
                searchSql = searchSql + " and ans.scored=" + Convert.ToInt32(searchParams["markState"]) + " ";
            }

            {
                string sql = @"select ts.testarrangeid,ts.studentuserid,ans.studentid,ans.score,ans.scored,ans.studentname,ans.paperid,u.usercode,u.name,u.chinesename as truename,tg.testarrangeName from answersheet ans  
                            inner join userinfo u on u.name=ans.studentid "; 

                string fromSql = @" inner join teststudent ts on ts.studentuserid=u.userid and ts.paperid=@paperID 
                            inner join testarrange tg on tg.testarrangeid=ts.testarrangeid " + " " + selfJoin;

            sql += fromSql + " where ans.paperid=@paperID ";         
            
                sql += searchSql + " order by u.usercode";

                IDBHelper dbHelper = DBUtil.GetInstance();
                DataTable dt = new DataTable();
                DbParameter[] paras ={ 
                                 dbHelper.MakeInParam("paperID",paperID)                               
                             }; 
                dbHelper.Fill(dt, sql, paras);       
                return dt;
            }
        }
        /// <summary>
        /// Returns one page of sheets with their results for a paper, plus the count of sheets
        /// whose student has a teststudent row. limit is always placed into top, so 0 gives an
        /// empty page.
        /// </summary>
        public static DataTable GetStudentProblemInfo(int paperID, int limit, int start, out int count)
        {
            string sql = "select top " + limit + " ans.paperid,ans.results,ans.score,ans.scored,u.userid,u.name,u.chinesename,u.usercode from answersheet ans ";
            sql += " inner join userinfo u on ans.studentid=u.name  ";

            sql += " inner join teststudent ts on ts.studentuserid=u.userid and ts.paperid=@paperID ";
            if (start > 0)
                sql += @"and u.userid not in (select top "+start+
                    " u.userid from answersheet ans inner join userinfo u on ans.studentid=u.name where ans.paperid=@paperid order by u.usercode)";
            sql += " where ans.paperid=@paperid order by u.usercode ";
            string countSql =  "select count(*) numCount from answersheet ans inner join userinfo u on u.name=ans.studentid  ";
            countSql +=" inner join teststudent ts on ts.studentuserid=u.userid and ts.paperid=@paperid  where ans.paperid=@paperid  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, new DbParameter[]{
                    dbHelper.MakeInParam("paperid", paperID)
                    });
            count = Convert.ToInt32(dbHelper.ExecuteScalar(countSql, new DbParameter[]{
                    dbHelper.MakeInParam("paperid", paperID)
                    }));
            return dt;
        }
        /// <summary>
        /// Lists every sheet of a paper with its results, ordered by user code. Without the
        /// teststudent join, sheets of students missing from teststudent are included too.
        /// </summary>
        public static DataTable GetStudentProblemInfo(int paperID)
        {
            string sql = "select ans.paperid,ans.results,ans.score,ans.scored,u.userid,u.name,u.chinesename,u.usercode from answersheet ans ";
            sql += " inner join userinfo u on ans.studentid=u.name  ";
            sql += " where ans.paperid=@paperid order by u.usercode ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, new DbParameter[]{
                    dbHelper.MakeInParam("paperid", paperID)
                    });
            return dt;
        }
        /// <summary>
        /// Applies the same filters as the paged GetStudentAnswerInfo, without paging, and returns
        /// the matching user ids ordered and joined with commas, for example 12,15,40.
        /// GetGroupStatistics accepts a string in this form.
        /// </summary>
        public static string GetStudentAnswerUserIDs(int paperID, Dictionary<string, string> searchParams, int teacherID, int isAll)
        {
            string userLikeSql = string.Empty;
            string teacherSql = string.Empty;
            string searchSql = string.Empty; string selfJoin = string.Empty;
            searchSql = USERService.GetSQLSearchUserWhere(searchParams, out selfJoin);
            if (searchParams.ContainsKey("arrangeID"))
            {
                searchSql = searchSql + " and ts.testarrangeid=" + Convert.ToInt32(searchParams["arrangeID"]) + " ";
            }
            if (searchParams.ContainsKey("markState"))
            {
                searchSql = searchSql + " and ans.scored=" + Convert.ToInt32(searchParams["markState"]) + " ";
            }
            if (searchParams.ContainsKey("UserLike"))
            {

                string studentName = searchParams["UserLike"];
                studentName = studentName.Replace("'", "''");
                searchSql = searchSql + " and (u.chinesename like '%" + studentName + "%' or u.name like '%" + studentName + "%'or u.usercode  like '%" + studentName + "%' ) ";
            }
            searchSql += " and ans.Results is not null";
            string sql = @"select u.userid from answersheet ans  
                            inner join userinfo u on u.name=ans.studentid ";
           

            // isAll set to -1 skips the paperteacherStudent join. Any other value limits the
            // result to teacherID's assigned students.
            string fromSql = @" inner join teststudent ts on ts.studentuserid=u.userid and ts.paperid=@paperID 
                            inner join testarrange tg on tg.testarrangeid=ts.testarrangeid " + (isAll == -1 ? "" : @" inner join paperteacherStudent ptt on ptt.studentuserid=u.userid and ptt.paperid=@paperID and ptt.teacheruserid=@teacheruserid") + " " + selfJoin;

            sql += fromSql + " where ans.paperid=@paperID ";
            
            sql += searchSql + " order by u.userid";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] paras ={ 
                                 dbHelper.MakeInParam("paperID",paperID),
                                 dbHelper.MakeInParam("teacheruserid",teacherID)
                             }; 
            dbHelper.Fill(dt, sql, paras); 

            string userIDs = string.Empty;
            foreach (DataRow dr in dt.Rows)
            {
                userIDs = userIDs + dr[0].ToString() + ",";
            }
            // Trimming removes the trailing comma left by the loop. With no rows the result is an
            // empty string.
            userIDs = userIDs.TrimEnd(new char[] { ',' });
            return userIDs;

           
        }
        public static DataTable GetStudentAnswerByPidandScored(int paperID, int scored)
        {
            // Returns every answersheet column for the paper, filtered by the scored state.
            string sql = "select * from answersheet where paperid=@paperid and scored=@scored";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] parms = { dbHelper.MakeInParam("paperid", paperID),dbHelper.MakeInParam("scored",scored)};
            dbHelper.Fill(dt, sql,parms);
            return dt;
        }
         public static DataTable GetStudentAnswerByPidandScored(int paperID)
        {
            // Returns every answersheet column for all sheets of the paper, whatever their scored
            // state.
            string sql = "select * from answersheet where paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql,new DbParameter []{ dbHelper.MakeInParam("paperid", paperID)});
            return dt;
        }
        /// <summary>
        /// 保存作答结果-以字典集合为参数
        /// </summary>
        public static bool SaveAnswers(Dictionary<int, AnswerCache> answers)
        {
            // Writes back changed answers from a dictionary shaped like GetAnswers' result.
            // Entries flagged IsSaved are skipped, and IsSaved is read but never changed here.
            IDBHelper dbHelper = DBUtil.GetInstance();
            try
            {
                foreach (AnswerCache answer in answers.Values)
                {
                   
                    if (!answer.IsSaved)
                    {


                        // Blank answers are skipped. The statement only updates, so an answer with
                        // no cache row yet writes nothing and still counts as success. Type,
                        // index, comments and revision are not changed.
                        if (!string.IsNullOrEmpty(answer.Value) || !string.IsNullOrEmpty(answer.ValueText))
                        {
                            string sql = " update answersheet_cache set scored=@scored, score=@score, [right]=@right, [value]=@value, VALUETEXT=@valuetext,TimeSpend=@timespend,Marked=@marked,LASTUPDATED=getdate()";
                            sql += "  where studentuserid=@studentuserid and paperid=@paperid and problemid=@problemid";
                            DbParameter[] para ={
                                                   dbHelper.MakeInParam("studentuserid",answer.StudentUserID),
                                                   dbHelper.MakeInParam("paperid",answer.PaperID),
                                                   dbHelper.MakeInParam("problemid",answer.ProblemID),                                   
                                                   dbHelper.MakeInParam("scored",DBUtil.DB2Value(answer.Scored,0)),
                                                   dbHelper.MakeInParam("score",DBUtil.DB2Value(answer.Score,0.0)),
                                                   dbHelper.MakeInParam("right",DBUtil.DB2Value(answer.Right,0)),

                                                   dbHelper.MakeInParam("value",DBUtil.GetNull(answer.Value)),
                                                   dbHelper.MakeInParam("valuetext",DBUtil.GetNull(answer.ValueText)),
                                                   dbHelper.MakeInParam("timespend",answer.Timespend),
                                                   dbHelper.MakeInParam("marked",answer.Marked)
                                               };
                            // Each answer is its own statement. If one fails, the updates already
                            // done in this loop stay applied.
                            dbHelper.ExecuteNonQuery(sql, para);
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "AnswerSheetService.SaveAnswers(dic)", ex.Message + "\n" + ex.StackTrace);
                // Logs the message and stack trace, then rethrows, so callers see the failure
                // rather than false.
                throw ex;
            }

        }
        /// <summary>
        /// Lists each group that has a member with an answersheet for the paper. The group by
        /// collapses duplicates, so each group appears once.
        /// </summary>
        [Obsolete]
        public static List<GROUPINFO> GetGroupInfo(int paperID)
        {
            string  sql = "";
            sql += " select gu.groupid,g.name from answersheet an  ";
            sql += " inner join userinfo u on an.studentid=u.name  ";
            sql += " inner join groupuser gu on gu.userid=u.userid  ";
            sql += " inner join groupinfo g on g.groupid=gu.groupid  ";
            sql += " where paperid=@paperid group by gu.groupid,g.name  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<GROUPINFO> groups = new List<GROUPINFO>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeParameters("paperid", paperID));
            foreach (DataRow row in dt.Rows)
            {
                GROUPINFO gi = new GROUPINFO();
                gi.GroupID = Convert.ToInt32(row["groupid"]);
                gi.Name = Convert.ToString(row["name"]);
                groups.Add(gi);
            }
            return groups;
        }
        /// <summary>
        /// Builds one row of statistics per group for a paper from four queries merged in memory. A
        /// non-empty userIDs, such as the comma list from GetStudentAnswerUserIDs, limits every
        /// query to those users. A student who belongs to several groups is counted in each of
        /// them.
        /// </summary>
        public static DataTable GetGroupStatistics(int paperID, string userIDs)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();

            DataTable statistics = new DataTable();

            statistics.Columns.Add("groupID", typeof(int));
            statistics.Columns.Add("groupName");
            statistics.Columns.Add("totalCount", typeof(int));
            statistics.Columns.Add("joinCount", typeof(int));
            statistics.Columns.Add("passingCount", typeof(int));
            statistics.Columns.Add("maxScore", typeof(double));
            statistics.Columns.Add("minScore", typeof(double));
            statistics.Columns.Add("avgScore", typeof(double));
            string condition=string.Empty;
            if(!string.IsNullOrEmpty(userIDs))
            {
                // The condition is inlined after DALUtil.CheckIntArray, and the same text is
                // reused in all four queries.
                condition=" and u.userID in("+ DALUtil.CheckIntArray(userIDs)+") ";

            }
            // totalCount is the number of teststudent rows for unlocked group members, grouped by
            // group.
            string assignedSql = @"select gu.GroupID ,count(*) from TESTSTUDENT  ts inner join GroupUser gu on ts.StudentUserID =gu.UserID  inner join USERINFO u on u.USERID=gu.UserID where u.Locked=0 " + condition + @" and ts.paperid=@paperID group by gu.GroupID";
            DataTable assignedCounts = new DataTable();
            dbHelper.Fill(assignedCounts, assignedSql, new DbParameter[] { dbHelper.MakeInParam("paperID", paperID) });

            // joinCount starts as the number of those rows with TimeSpell above 0, meaning
            // students who spent time on the test.
            string joinedSql = @"select gu.GroupID ,count(*) from TESTSTUDENT  ts inner join GroupUser gu on ts.StudentUserID =gu.UserID inner join USERINFO u on u.USERID=gu.UserID where u.Locked=0 " + condition + @"and ts.paperid=@paperID and ts.TimeSpell>0 group by gu.GroupID";
            DataTable joinedCounts = new DataTable();
            dbHelper.Fill(joinedCounts, joinedSql, new DbParameter[] { dbHelper.MakeInParam("paperID", paperID) });
            foreach (DataRow row in assignedCounts.Rows)
            {
                DataRow newrow = statistics.NewRow();
                 newrow["groupID"] =row["groupID"] ;
                newrow["totalCount"] =row[1] ;
                // DataTable.Select takes a filter expression such as groupID=5 and finds the
                // joined count for the same group.
                DataRow[] joinedRows = joinedCounts.Select("groupID=" + row["groupID"].ToString());


             if (joinedRows.Length != 0)
                {
                    newrow["joinCount"] = joinedRows[0][1];

                }
                else
                {
                    // A group with assigned students but none who took part gets 0 instead of
                    // DBNull.
                    newrow["joinCount"] = 0;
                }
               
                statistics.Rows.Add(newrow);
            }
            // Scores use each student's maxscore from View_answersheet_score. The left join puts
            // students with no group into a NULL group, and isnull turns empty aggregates into 0.
            // A group found here replaces its joinCount with this row count.
            string scoreSql = @"select gu.GroupID,COUNT(*) as joinCount ,isnull(min(maxscore),0) as minScore,isnull(max(maxscore),0) as maxScore,isnull(avg(maxscore),0) as avgScore from View_answersheet_score an
 inner join userinfo u on an.studentid=u.name left join groupuser gu on gu.userid=u.userid
 where paperid=@paperID " + condition + @"group by gu.GroupID ";
            DataTable groupScores = new DataTable();
            dbHelper.Fill(groupScores, scoreSql, new DbParameter[] { dbHelper.MakeInParam("paperID", paperID) });
            foreach (DataRow row in groupScores.Rows)
            {
                string selectSql = "";
                string groupIDStr = row["groupID"].ToString();
                // A NULL group id converts to an empty string, so the Select expression switches
                // to groupID is null.
                if (!string.IsNullOrEmpty(groupIDStr))
                {
                    selectSql = "groupID=" + groupIDStr;
                }
                else
                {
                    selectSql = "groupID is null";
                }
                   DataRow[]  groupRows = statistics.Select(selectSql);
                if (groupRows.Length != 0)
                {
                    groupRows[0]["minScore"] =row["minScore"] ;
                   groupRows[0]["maxScore"]=row["maxScore"] ;
                   groupRows[0]["avgScore"]=row["avgScore"] ;
                   groupRows[0]["joinCount"]=row["joinCount"];

                }
                else
                {
                      // A group with scores but no assignment row (including the NULL group) gets
                      // a new row, with totalCount set equal to its joinCount.
                      DataRow newrow = statistics.NewRow();
                    newrow["groupID"] =  row["groupID"];
                    newrow["totalCount"] = row["joinCount"];
                    newrow["joinCount"] = row["joinCount"];                
                    newrow["minScore"]=row["minScore"] ;
                   newrow["maxScore"]=row["maxScore"] ;
                   newrow["avgScore"]=row["avgScore"] ;
                    statistics.Rows.Add(newrow);
                }
                
               
               
            }
            



            // A student passes when answersheet.SCORE is at least the passingScore of the paper's
            // PAPERDESIGN. The inner join on groupuser leaves ungrouped students out of this
            // count.
            string passingSql = @"select gu.GroupID,COUNT(*)  from answersheet an
 inner join userinfo u on an.studentid=u.name inner join groupuser gu on gu.userid=u.userid
 where paperid=@paperID " + condition + " and SCORE>=(select passingScore from PAPERDESIGN where PAPERDESIGNID=(select PAPERDESIGNID from PAPER where PAPERID=@paperID)) group by gu.GroupID ";
            DataTable passingCounts = new DataTable();
            dbHelper.Fill(passingCounts, passingSql, new DbParameter[] { dbHelper.MakeInParam("paperID", paperID) });
            foreach (DataRow row in passingCounts.Rows)
            {
                // A group without passers keeps passingCount as DBNull, not 0, because this loop
                // never visits it.
                DataRow[] groupRows = statistics.Select("groupID=" + row["groupID"].ToString());
                if (groupRows.Length != 0)
                {
                    groupRows[0]["passingCount"] = row[1];

                }
            }


            return statistics;

        }
        /// <summary>
        /// Returns the highest answersheet score among the group's members for the paper. isnull
        /// makes a group with no sheets return 0, the same as a group whose best score is 0.
        /// </summary>
        public static double MaxScoreByGroup(int paperID, int groupID)
        {
            string sql = " select isnull(max(score),0) from answersheet an ";
            sql += " inner join userinfo u on an.studentid=u.name  ";
            sql += " inner join groupuser gu on gu.userid=u.userid  ";
            sql += " inner join groupinfo g on g.groupid=gu.groupid  ";
            sql += " where paperid=@paperid and gu.groupid=@groupid  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
                                  dbHelper.MakeInParam("paperid",paperID),
                                  dbHelper.MakeInParam("groupid",groupID)

                                  };
            return Convert.ToDouble(dbHelper.ExecuteScalar(sql, paras));

        }
        public static double MinScoreByGroup(int paperID, int groupID)
        {
            // Returns the lowest member score, or 0 when the group has no sheets for the paper.
            string sql = " select isnull(min(score),0) from answersheet an ";
            sql += " inner join userinfo u on an.studentid=u.name  ";
            sql += " inner join groupuser gu on gu.userid=u.userid  ";
            sql += " inner join groupinfo g on g.groupid=gu.groupid  ";
            sql += " where paperid=@paperid and gu.groupid=@groupid  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
                                  dbHelper.MakeInParam("paperid",paperID),
                                  dbHelper.MakeInParam("groupid",groupID)

                                  };
            return Convert.ToDouble(dbHelper.ExecuteScalar(sql, paras));
        }
        public static double AvgByGroup(int paperID, int groupID)
        {
            // Returns the average member score, or 0 when the group has no sheets for the paper.
            string sql = " select isnull(avg(score),0) from answersheet an ";
            sql += " inner join userinfo u on an.studentid=u.name  ";
            sql += " inner join groupuser gu on gu.userid=u.userid  ";
            sql += " inner join groupinfo g on g.groupid=gu.groupid  ";
            sql += " where paperid=@paperid and gu.groupid=@groupid  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
                                  dbHelper.MakeInParam("paperid",paperID),
                                  dbHelper.MakeInParam("groupid",groupID)

                                  };
            return Convert.ToDouble(dbHelper.ExecuteScalar(sql, paras));
        }
        public static int NumberofParticipantsByGroup(int paperID, int groupID)
        {
            // Counts the group members assigned to the paper in teststudent, whether or not they
            // submitted or are locked.
            string sql = " select count(*) from teststudent ts  ";
            sql += " inner join groupuser gu on gu.userid=ts.studentuserid  ";
            sql += " where ts.paperid=@paperid and gu.groupid=@groupid ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
                                  dbHelper.MakeInParam("paperid",paperID),
                                  dbHelper.MakeInParam("groupid",groupID)

                                  };
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, paras));
        }
        public static DataTable GetAnswersByPaperID(int paperID)
        {
            // Returns every cache row for a paper as a raw DataTable, with no per-student filter
            // and no mapping to AnswerCache.
            string sql = @"SELECT [STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],Comments,[LASTUPDATED]  FROM [ANSWERSHEET_CACHE]";
            sql += " WHERE PAPERID=@paperid ";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = 
                         { 
                                      dbHelper.MakeInParam("paperid",paperID)
                         };

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, paras);
            return dt;
        }

        //清理错过考试时间的缓存答卷
        public static bool ClearAbsentAnswerSheetCache(int paperID) 
        {
            // Deletes cache rows of students who never started: TimeSpell is 0 or NULL and their
            // arrangement ended more than ten minutes ago by database time. For example, with
            // TestEndTime at 10:00 such rows become deletable after 10:10.
            String sql = "delete from answersheet_cache where paperid=@paperid and studentuserid in " + Environment.NewLine +
                " ( select studentuserid from teststudent ts " + Environment.NewLine +
                " inner join testarrange ta on ts.testarrangeid= ta.testarrangeid " + Environment.NewLine +
                " where ts.paperid=@paperid and getdate()>DateAdd(n,10 , ta.TestEndTime)  and (ts.Timespell=0 or ts.Timespell is null) ) ";

            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.ExecuteNonQuery(sql, new DbParameter[]{
                    dbHelper.MakeInParam("paperid", paperID)
                    });

            // Returns true whether or not any rows were deleted.
            return true;
        }
        /// <summary>
        /// 回收学员试卷--保存答卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        public static bool SaveAnswerSheet_History(int paperID, int studentUserID)
        {
            // Moves one student's live sheet into ANSWERSHEET_HISTORY, adding the attempt data
            // from teststudent, then deletes the live row. Both statements run in one batch, and
            // the method always returns true.
            string sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();
            sql += "insert into ANSWERSHEET_HISTORY ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode]\n";
sql+=             "    ,TestArrangeID,[PrivatePaper],[PrivatePaperID],[BeginTime],[CommitTime],[TimeSpell]  ) \n";
sql+=             "    select an.[STUDENTID],an.[PAPERID],an.[STUDENTNAME],an.[DATESUBMITTED],an.[RESULTS],an.[VALID],an.[SCORE],an.[SCORED],an.[PASSED],an.[NOTES],an.[LASTUPDATED],an.[OfflineMode] \n";
sql+=             "    ,ts.TestArrangeID,ts.[PrivatePaper],ts.[PrivatePaperID],ts.[BeginTime],ts.[CommitTime],ts.[TimeSpell]\n";
sql+=             "    from answersheet an inner join userinfo u on an.studentid=u.name\n";
// The inner join needs a teststudent row for the paper. Without one nothing is copied, but the
// delete below still removes the live sheet.
sql+=             "    inner join TESTSTUDENT ts on ts.paperid= an.PAPERID and u.USERID= ts.StudentUserID \n    where an.paperID = @paperID and ts.StudentUserID= @studentUserID\n";
 // The delete finds the sheet by the login name belonging to studentUserID, the same student the
 // copy above selected by id.
 sql+=             "delete from AnswerSheet where PaperID=@paperID and studentid=(select name from userinfo where userid=@studentUserID)\n";
            dbHelper.ExecuteNonQuery(sql, new DbParameter[]{
                    dbHelper.MakeInParam("paperID", paperID),
                    dbHelper.MakeInParam("studentUserID", studentUserID)                   
                    });
            return true;
        }

        /// <summary>
        /// Adds a history row built from in-memory objects rather than copying from answersheet.
        /// The live sheet is not deleted. VALID is set to 1, PrivatePaperID to NULL and LASTUPDATED
        /// to the database time.
        /// </summary>
        public static bool SaveAnswerSheet_History(Nature.Model.TestStudent ts, Nature.Model.Answersheet sheet)
        {
            string sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();
            sql += @"   insert into ANSWERSHEET_HISTORY ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode],
   testarrangeID,[PrivatePaper],[PrivatePaperID],[BeginTime],[CommitTime],[TimeSpell]  )
   values( @STUDENTID,@PAPERID,@STUDENTNAME,@DATESUBMITTED,@RESULTS,1,@SCORE,@SCORED,@PASSED,@NOTES,getdate(),@OfflineMode,@TestarrangeID,@PrivatePaper,null,@BeginTime,@CommitTime,@TimeSpell) 
";
            object privatepaper = null;
            // An empty or null problem list is stored as DBNull. Otherwise it is compressed
            // through DALUtil.Compress into the PrivatePaper column.
            if (string.IsNullOrEmpty(ts.PrivatePaperProblems))
            {
                privatepaper = DBNull.Value;
            }
            else
            {
                privatepaper = DALUtil.Compress(ts.PrivatePaperProblems);
            }
            DbParameter[] paras ={ 
                                   dbHelper.MakeInParam("STUDENTID",sheet.StudentId),
                                   dbHelper.MakeInParam("PAPERID",sheet.PaperID),
                                   dbHelper.MakeInParam("STUDENTNAME",sheet.StudentName),
                                   dbHelper.MakeInParam("DATESUBMITTED",DBUtil.GetNull( sheet.DataSubmitted)),
                                   dbHelper.MakeInParam("RESULTS",DBUtil.GetNull(sheet.Results)),
                                   dbHelper.MakeInParam("SCORE",sheet.Score),
                                   dbHelper.MakeInParam("SCORED",sheet.Scored),
                                   dbHelper.MakeInParam("PASSED",sheet.Passed),
                                   dbHelper.MakeInParam("NOTES",DBUtil.GetNull(sheet.Notes)),
                                   dbHelper.MakeInParam("OfflineMode",sheet.OffLineMode),
                                   dbHelper.MakeInParam("TestArrangeID",ts.TestArrangeID),
                                   dbHelper.MakeInParam("PrivatePaper",privatepaper),
                                   dbHelper.MakeInParam("BeginTime",DBUtil.GetNull(ts.BeginTime)),
                                   dbHelper.MakeInParam("CommitTime",DBUtil.GetNull(ts.CommitTime)),
                                   dbHelper.MakeInParam("TimeSpell",DBUtil.GetNull(ts.TimeSpell))
                                 };
             dbHelper.ExecuteNonQuery(sql, paras);
            return true;
        }

        /// <summary>
        /// Returns the highest-scoring history row for a paper and login name as a DataTable with
        /// at most one row. A student with no history gets an empty table, not null.
        /// </summary>
        public static DataTable GetBestAnswerSheet(int paperid, String studentid)
        {
            String sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();
            sql = "SELECT top 1 [STUDENTID],[TESTARRANGEID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode],[PrivatePaper],[PrivatePaperID],[BeginTime],[CommitTime],[TimeSpell] FROM [dbo].[ANSWERSHEET_HISTORY] ";
            sql += " where PaperID=@paperid and StudentID=@studentid";
            sql +=" order by score desc";
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, new DbParameter[] { 
                                      dbHelper.MakeInParam("paperid",paperid),
                                      dbHelper.MakeInParam("studentid",studentid)
                                  });
            return dt;
        }

        public static Answersheet GetAnswerSheet_Filed(int paperID, string userName)
        {
            // {0} receives the archive database prefix read from configuration.
            String sql = "select * from {0}dbo.answersheet_Filed where paperid=@paperid and studentid=@studentid";
            // When DBName_Filed is set, a dot is added and the prefix goes before dbo. For
            // example, ArchiveDb gives ArchiveDb.dbo.answersheet_Filed. An empty setting leaves
            // dbo.answersheet_Filed in the current database.
            string DBNameFiled = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(DBNameFiled))
            {
                DBNameFiled += ".";
            }
            sql = string.Format(sql, DBNameFiled);

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = { 
                                      dbHelper.MakeInParam("paperid",paperID),
                                      dbHelper.MakeInParam("studentid",userName)
                                  };
            // Maps the filed row the same way as GetAnswerSheet: required columns throw on NULL,
            // optional text falls back to an empty string, and a missing row returns null.
            using (IDataReader reader = dbHelper.ExecuteReader(sql, paras))
            {

                if (reader.Read())
                {
                    Answersheet sheet = new Answersheet();
                    sheet.PaperID = Convert.ToInt32(reader["paperid"]);
                    sheet.StudentId = Convert.ToString(reader["studentid"]);
                    sheet.StudentName = Convert.ToString(reader["studentname"]);
                    sheet.Scored = Convert.ToBoolean(reader["scored"]);
                    sheet.Score = Convert.ToDouble(reader["Score"]);
                    sheet.Passed = Convert.ToBoolean(reader["Passed"]);
                    sheet.DataSubmitted = Convert.ToDateTime(reader["DateSubmitted"]);
                    sheet.Notes = DBUtil.DB2Value(reader["Notes"], "").ToString();
                    sheet.StudentComments = DBUtil.DB2Value(reader["StudentComments"], "").ToString();
                    sheet.Results = DBUtil.DB2Value(reader["Results"], "").ToString();

                    reader.Close();
                    reader.Dispose();
                    return sheet;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Reads the best-scoring filed history row from ANSWERSHEET_HISTORY_FILED, using the same
        /// DBName_Filed prefix rule and returning an empty table when nothing matches.
        /// </summary>
        public static DataTable GetBestAnswerSheet_Filed(int paperID, string userName)
        {
            String sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();
            sql = "SELECT top 1 [STUDENTID],[TESTARRANGEID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode],[PrivatePaper],[PrivatePaperID],[BeginTime],[CommitTime],[TimeSpell] FROM {0}[dbo].[ANSWERSHEET_HISTORY_FILED] ";
            sql += " where PaperID=@paperid and StudentID=@studentid";
            sql += " order by score desc";
            string DBNameFiled = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(DBNameFiled))
            {
                DBNameFiled += ".";
            }
            sql = string.Format(sql, DBNameFiled);
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, new DbParameter[] { 
                                      dbHelper.MakeInParam("paperid",paperID),
                                      dbHelper.MakeInParam("studentid",userName)
                                  });
            return dt;
        }
    }
}
