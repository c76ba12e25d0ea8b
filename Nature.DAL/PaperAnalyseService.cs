/*
 * Reads exam data for paper analysis from the database and maps rows into model objects: which
 * students sit an arrangement or paper, their answer sheets, content and user lookups, and
 * per-problem difficulty and division features. It also has one write that stores recomputed
 * features. Each method that queries takes a helper from DBUtil.GetInstance and runs one query or
 * batch. It then either maps a DataTable row by row into a list, or reads the first row of a data
 * reader and returns null when there is none. Answer sheets live in a current table and a history
 * table, and the paper-ID overload of GetAnswerSheets merges both so each student keeps the
 * highest-scoring sheet.
 */
using System;
using System.Data;
using Nature.DAL.Util;
using System.Data.SqlClient;
using System.Data.Common;
using Nature.Model; 
using Nature.Common; 
using System.Collections.Generic;

namespace Nature.DAL
{
    public class PaperAnalyseService
    {
        /// <summary>
        /// Lists the students assigned to one test arrangement, joined to userinfo so each entry
        /// carries the login name and Chinese name; a student with no matching userinfo row is
        /// dropped by the inner join, and an unknown arrangement ID yields an empty list.
        /// </summary>
        public static List<TestStudent> GetAnswerCount(int testArrangeid)
        {
            string sql = @"select ts.testArrangeid,ts.studentuserid,ts.paperid,uf.name,uf.chinesename from teststudent ts inner join userinfo uf on uf.userid=ts.studentuserid where testarrangeid=@testarrangeid";
            List<TestStudent> testStudentList = new List<TestStudent>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("testArrangeid", testArrangeid)); 
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent testStudent = new TestStudent();
                testStudent.PaperID = Convert.ToInt32(dr["paperid"]);
                testStudent.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                testStudent.TestArrangeID = Convert.ToInt32(dr["testArrangeid"]);
                testStudent.UserName = Convert.ToString(dr["name"]);
                testStudent.ChineseName = Convert.ToString(dr["chinesename"]);
                testStudentList.Add(testStudent);
            }
            return testStudentList;
        }


        /// <summary>
        /// Same projection as GetAnswerCount but filtered by paper, so a paper used in several
        /// arrangements gives one entry per student per arrangement.
        /// </summary>
        public static List<TestStudent> GetAnswerCountByPaperID(int PaperID)
        {
            string sql = @"select ts.testArrangeid,ts.studentuserid,ts.paperid,uf.name,uf.chinesename from teststudent ts inner join userinfo uf on uf.userid=ts.studentuserid where paperid=@paperid";
            List<TestStudent> testStudentList = new List<TestStudent>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("paperid", PaperID));
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent testStudent = new TestStudent();
                testStudent.PaperID = Convert.ToInt32(dr["paperid"]);
                testStudent.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                testStudent.TestArrangeID = Convert.ToInt32(dr["testArrangeid"]);
                testStudent.UserName = Convert.ToString(dr["name"]);
                testStudent.ChineseName = Convert.ToString(dr["chinesename"]);
                testStudentList.Add(testStudent);
            }
            return testStudentList;
        }


        /// <summary>
        /// Shortcut that loads the paper's current sheets without the Valid filter, merged with
        /// history.
        /// </summary>
        public static List<Answersheet> GetAnswerSheets(int paperid)
        {
            return GetAnswerSheets(paperid,false);
        }


        /// <summary>
        /// Builds one sheet per student for a paper, first from the current answersheet table and
        /// then by folding in answersheet_history rows; isValid adds the Valid=1 condition only to
        /// the current-table query, and history rows are merged without it.
        /// </summary>
        public static List<Answersheet> GetAnswerSheets(int paperid,bool isValid)
        {
        string sql="select a.studentid,a.paperid,results,a.valid,score,scored,passed,notes,a.studentname,a.DateSubmitted\n";
        sql+=@" from answersheet a left join userinfo u on a.studentid=u.name where paperid=@paperid ";
            if (isValid)
            {
                sql += " and a.Valid=1";
            }
	        List<Answersheet> answerData= new List<Answersheet>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("paperid", paperid));
            foreach(DataRow dr in dt.Rows){
		        Answersheet answerSheet=new Answersheet();
                answerSheet.PaperID = Convert.ToInt32(dr["paperid"]);
                answerSheet.StudentId = Convert.ToString(dr["studentid"]);
                answerSheet.StudentName = Convert.ToString(dr["studentname"]);

                answerSheet.Scored = Convert.ToBoolean(dr["scored"]);
                answerSheet.Score = Convert.ToDouble(dr["score"]);
                answerSheet.Passed = Convert.ToBoolean(dr["Passed"]);
                answerSheet.Notes = Convert.ToString(DBUtil.DB2Value(dr["Notes"], ""));
                answerSheet.Results = Convert.ToString(dr["Results"]);
                answerSheet.DataSubmitted = Convert.ToDateTime(dr["DateSubmitted"]);
		        answerData.Add(answerSheet);
	        }

            // The second pass reuses the same helper and parameter name against the history table,
            // selecting the same columns so the mapping below matches the first pass.
            sql = "select a.studentid,a.paperid,results,a.valid,score,scored,passed,notes,a.studentname,a.DateSubmitted\n";
            sql += @" from answersheet_history a left join userinfo u on a.studentid=u.name where paperid=@paperid ";

            DataTable dtHistory = new DataTable();
            dbHelper.Fill(dtHistory, sql, dbHelper.MakeInParam("paperid", paperid));
            foreach (DataRow dr in dtHistory.Rows)
            { 
                string studentid=Convert.ToString(dr["studentid"]);
                // Matching is by exact student ID string; a history-only student added in the else
                // branch is found by that student's later history rows, so they too end up with a
                // single entry.
                Answersheet answerSheet = answerData.Find(sheet => sheet.StudentId == studentid );

                if (answerSheet != null)
                {
                    // A strictly greater score wins and ties keep the sheet already in the list.
                    // Example: current 60, then history rows 75 and 70; 75 replaces 60, and 70 is
                    // below 75 so it is ignored. PaperID, StudentId and StudentName stay as they
                    // were.
                    if (Convert.ToDouble(dr["score"]) > answerSheet.Score)
                    {
                        answerSheet.Scored = Convert.ToBoolean(dr["scored"]);
                        answerSheet.Score = Convert.ToDouble(dr["score"]);
                        answerSheet.Passed = Convert.ToBoolean(dr["Passed"]);
                        answerSheet.Notes = Convert.ToString(DBUtil.DB2Value(dr["Notes"], ""));
                        answerSheet.Results = Convert.ToString(dr["Results"]);
                        answerSheet.DataSubmitted = Convert.ToDateTime(dr["DateSubmitted"]);
                    }
                   
                }
                else
                {
                    // A student with history but no current row, or whose current row was excluded
                    // by isValid, gets a sheet built from the history row.
                    answerSheet = new Answersheet();
                    answerSheet.PaperID = Convert.ToInt32(dr["paperid"]);
                    answerSheet.StudentId = Convert.ToString(dr["studentid"]);
                    answerSheet.StudentName = Convert.ToString(dr["studentname"]);

                    answerSheet.Scored = Convert.ToBoolean(dr["scored"]);
                    answerSheet.Score = Convert.ToDouble(dr["score"]);
                    answerSheet.Passed = Convert.ToBoolean(dr["Passed"]);
                    answerSheet.Notes = Convert.ToString(DBUtil.DB2Value(dr["Notes"], ""));
                    answerSheet.Results = Convert.ToString(dr["Results"]);
                    answerSheet.DataSubmitted = Convert.ToDateTime(dr["DateSubmitted"]);
                    answerData.Add(answerSheet);
                }
            }
    		
	        return answerData;
        }


        /// <summary>
        /// Loads current sheets for a comma-separated list of paper IDs with no history merging.
        /// The name column prefers userinfo.chinesename, then the sheet's own studentname, then an
        /// empty string. The list passes through DALUtil.CheckIntArray and is spliced into the IN
        /// clause, so no parameter is bound. DateSubmitted is not selected, so DataSubmitted keeps
        /// its default on these sheets.
        /// </summary>
        public static List<Answersheet> GetAnswerSheets(string paperids)
        {
        string sql="select a.studentid,a.paperid,results,a.valid,score,scored,passed,notes,StudentComments\n";
        sql+=",(CASE WHEN u.chinesename is not null  THEN u.chinesename WHEN a.Studentname is not null then a.studentname else '' END) as studentname\n";
        sql +=@" from answersheet a left join userinfo u on a.studentid=u.name where paperid in ("+DALUtil.CheckIntArray(paperids)+") ";
	        List<Answersheet> answerData= new List<Answersheet>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                Answersheet answerSheet = new Answersheet();
                answerSheet.PaperID = Convert.ToInt32(dr["paperid"]);
                answerSheet.StudentId = Convert.ToString(dr["studentid"]);
                answerSheet.StudentName = Convert.ToString(dr["studentname"]);

                answerSheet.Scored = Convert.ToBoolean(dr["scored"]);
                answerSheet.Score = Convert.ToDouble(dr["score"]);
                answerSheet.Passed = Convert.ToBoolean(dr["Passed"]);
                answerSheet.Notes = Convert.ToString(DBUtil.DB2Value(dr["Notes"], ""));
                answerSheet.Results = Convert.ToString(dr["Results"]);
                answerSheet.StudentComments = Convert.ToString(DBUtil.DB2Value(dr["StudentComments"], ""));
                answerData.Add(answerSheet);
            }
	        return answerData;
        }


        /// <summary>
        /// Returns the current sheet for one paper and student ID, or null when none exists;
        /// history is not consulted, and if several rows match only the first one read is used.
        /// </summary>
        public static Answersheet GetAnswer(int paperid,string stuName)
        {
            string sql = @"select * from answersheet where paperid=@paperid and studentid=@studentid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras ={
		        dbHelper.MakeInParam("paperid",paperid),
		        dbHelper.MakeInParam("studentid",stuName)
	        };
            using (IDataReader idr = dbHelper.ExecuteReader(sql, paras))
            {
                if (idr.Read())
                {
                    Answersheet answerSheet = new Answersheet();
                    answerSheet.PaperID = Convert.ToInt32(idr["paperid"]);
                    answerSheet.StudentId = Convert.ToString(idr["studentid"]);
                    answerSheet.Results = Convert.ToString(idr["Results"]);
                    answerSheet.StudentName = Convert.ToString(idr["studentname"]);
                    answerSheet.Scored = Convert.ToBoolean(idr["scored"]);
                    answerSheet.Score = Convert.ToDouble(idr["score"]);
                    answerSheet.Passed = Convert.ToBoolean(idr["Passed"]);
                    answerSheet.Notes = Convert.ToString(DBUtil.DB2Value(idr["Notes"], ""));
                    answerSheet.StudentComments = Convert.ToString(DBUtil.DB2Value(idr["StudentComments"], ""));
                   
                    // The reader is closed explicitly before returning; the using block disposes
                    // it again on exit.
                    idr.Close();
                    idr.Dispose();
                    return answerSheet;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// Picks one sheet across the current and history tables for a paper and student: the
        /// highest score, with the latest LASTUPDATED breaking ties, or null when neither table has
        /// a row.
        /// </summary>
        [Obsolete()]
        public static Answersheet GetTopScoreAnswer(int paperid, string stuName)
        {
            string sql = @"select top 1  * from (";
            sql += "select PAPERID,STUDENTID,STUDENTNAME,CONVERT(varchar(max),RESULTS) as RESULTS, CONVERT(varchar(max),NOTES) as NOTES, SCORE,SCORED,PASSED,StudentComments, LASTUPDATED from ANSWERSHEET  where paperid=@paperid and studentid=@studentid";
            // UNION removes rows that are identical in every column, and the varchar(max)
            // conversions give RESULTS and NOTES the same type in both branches.
            sql += " union select PAPERID,STUDENTID,STUDENTNAME,CONVERT(varchar(max),RESULTS) as RESULTS,CONVERT(varchar(max),NOTES) as NOTES, SCORE,SCORED,PASSED,StudentComments, LASTUPDATED from ANSWERSHEET_HISTORY  where paperid=@paperid and studentid=@studentid ";
            // Example: a current sheet scoring 80 updated after a history sheet also scoring 80
            // wins on LASTUPDATED, while a history sheet scoring 90 wins on score regardless of
            // date.
            sql += " ) answerScore order by score desc,LASTUPDATED desc";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras =
            {
                dbHelper.MakeInParam("paperid",paperid),
                dbHelper.MakeInParam("studentid",stuName)
            };
            using (IDataReader idr = dbHelper.ExecuteReader(sql, paras))
            {
                if (idr.Read())
                {
                    Answersheet answerSheet = new Answersheet();
                    answerSheet.PaperID = Convert.ToInt32(idr["paperid"]);
                    answerSheet.StudentId = Convert.ToString(idr["studentid"]);
                    answerSheet.Results = Convert.ToString(idr["Results"]);
                    answerSheet.StudentName = Convert.ToString(idr["studentname"]);
                    answerSheet.Scored = Convert.ToBoolean(idr["scored"]);
                    answerSheet.Score = Convert.ToDouble(idr["score"]);
                    answerSheet.Passed = Convert.ToBoolean(idr["Passed"]);
                    answerSheet.Notes = Convert.ToString(DBUtil.DB2Value(idr["Notes"], ""));
                    answerSheet.StudentComments = Convert.ToString(DBUtil.DB2Value(idr["StudentComments"], ""));

                    idr.Close();
                    idr.Dispose();
                    return answerSheet;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }

		
        /// <summary>
        /// Finds the top-level content (level 0) linked to a problem through problemscontents; if
        /// several are linked only the first row read is returned, and null when none is.
        /// </summary>
        public static CONTENT GetContentName(int problemid)
        {
            string sql = @"select ct.ContentID,ct.Name from content ct inner join problemscontents pc on pc.contentid=ct.contentid and ct.level=0  where pc.problemid=@problemid";
            IDBHelper dbHelper = DBUtil.GetInstance();

            using (IDataReader idr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("problemid", problemid)))
            {
                if (idr.Read())
                {
                    CONTENT cn = new CONTENT();
                    cn.ContentID = Convert.ToInt32(idr["contentid"]);
                    cn.Name = Convert.ToString(idr["NAME"]);
                    idr.Close();
                    idr.Dispose();
                    return cn;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }

		
        /// <summary>
        /// Looks up a user by login name, filling only UserID, Name and ChineseName, or returns
        /// null when no row matches.
        /// </summary>
        public static USERINFO GetUserName(string name)
        {
            string sql = @"select * from userinfo where name=@name";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader idr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("name", name)))
            {
                if (idr.Read())
                {
                    USERINFO ui = new USERINFO();
                    ui.UserID = Convert.ToInt32(idr["userID"]);
                    ui.Name = Convert.ToString(idr["name"]);
                    ui.ChineseName = Convert.ToString(idr["chinesename"]);
                    idr.Close();
                    idr.Dispose();
                    return ui;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }


        /// <summary>
        /// Turns the key/value PROBLEMSFEATURES rows into one object per problem: grouping by
        /// PROBLEMID and taking max over the CASE expressions pivots FEATUREID 3 into difficulty
        /// and FEATUREID 4 into division. Example: rows (7,3,0.4) and (7,4,0.2) become one row 7,
        /// 0.4, 0.2. The ID list is spliced in after DALUtil.CheckIntArray.
        /// </summary>
        public static List<PROBLEMSFEATURES> GetFeaturebyProblemids(string problemids)
        {
        string sql=@"select PROBLEMID,difficulty=max(case when FEATUREID=3 then VALUE end),division=max(case when FEATUREID=4 then VALUE end)";
        sql+=@"from PROBLEMSFEATURES ";
        sql +=@"where PROBLEMID in("+DALUtil.CheckIntArray(problemids)+")";
       sql+=@"group by PROBLEMID ";
		List<PROBLEMSFEATURES> problemsFeat= new List<PROBLEMSFEATURES>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt,sql);
            foreach (DataRow dr in dt.Rows)
            {
                PROBLEMSFEATURES problem = new PROBLEMSFEATURES();
                problem.ProblemID = Convert.ToInt32(dr["PROBLEMID"]);
                // A problem missing one of the two features has NULL in that column, and the
                // DB2Value fallback of 0 makes it parse as 0; a problem with no feature rows at
                // all does not appear in the result.
                problem.Difficulty = float.Parse(DBUtil.DB2Value(dr["difficulty"], 0).ToString());
                problem.Division = float.Parse(DBUtil.DB2Value(dr["division"],0).ToString());
                problemsFeat.Add(problem);
            }
		
	            return problemsFeat;

        }

		
        /// <summary>
        /// Same pivot as GetFeaturebyProblemids, returned as a raw DataTable, plus Times from
        /// problemext through a correlated subquery that gives 0 when the problem has no problemext
        /// row; missing difficulty or division stays DBNull because no fallback is applied.
        /// </summary>
        public static DataTable GetFeaturesByProblemIDs(string problemids)
        {
            string sql = "select pf.PROBLEMID,isnull((select times from problemext where problemid=pf.problemid) ,0)as Times \n";
            sql += ",difficulty=max(case when FEATUREID=3 then VALUE end),division=max(case when FEATUREID=4 then VALUE end)\n";
            sql += "from PROBLEMSFEATURES pf where pf.problemid in (" + DALUtil.CheckIntArray(problemids) + ")";
            sql += " group by pf.PROBLEMID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
           return dt;
        }

        /// <summary>
        /// Stores recomputed difficulty (feature 3) and division (feature 4) for one problem and
        /// adds studentCount to its running Times, all as one batch inside a transaction; returns
        /// true after commit and false after rolling back on any exception.
        /// </summary>
        public static bool UpdateFeaturesByProblemID(int problemid, double diff, double disc, int studentCount)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            try
            {
                dbHelper.BeginTransaction();
                // The feature updates only change existing rows, so a problem without a feature 3
                // or feature 4 row gets nothing written for that feature.
                string sql = "update ProblemsFeatures set value=@diff where problemid=@problemid and featureid=3 \n";
                sql += " update ProblemsFeatures set value=@disc where problemid=@problemid and featureid=4 ";
                // The problemext row is created first when absent, with a new GUID in sn, so the
                // following update always has a row to increment. Example: Times NULL and
                // studentCount 30 gives 0 + 30 = 30, and a later call with 25 gives 55.
                sql += "if not exists (select problemid from problemext where problemid=@problemid) insert into problemext(problemid,sn)  values(@problemid,newid())";
                sql += " update ProblemExt set times= isnull(times,0)+ @times where problemid=@problemid";

                
                DbParameter[] paras ={dbHelper.MakeInParam("problemid",problemid)
                                         ,dbHelper.MakeInParam("diff", diff)
                                         ,dbHelper.MakeInParam("disc", disc)
                                         ,dbHelper.MakeInParam("times", studentCount)
                                     };
                dbHelper.ExecuteNonQuery(sql,paras);
                dbHelper.CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                dbHelper.RollbackTransaction();
                return false;
            }
        }
    }
}
