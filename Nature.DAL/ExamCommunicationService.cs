/*
 * Static data-access routines for an exam system that insert, read, update and delete rows for
 * paper designs, papers, test settings, test arrangements, enrolled students, users, answer
 * sheets, exam messages and exam logs. Every method except GetTV takes a helper from
 * DBUtil.GetInstance(), builds named parameters with MakeInParam, and runs one SQL statement or
 * batch through ExecuteNonQuery, ExecuteReader or Fill. The class holds no state of its own, so
 * calls can come in any order. Reads turn database nulls into empty strings, zeros or unset
 * fields, and writes pass optional values through DBUtil.GetNull. GetPaper also loads the paper's
 * design through PAPERDESIGNService once its own reader is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;
using System.Data.SqlClient;
namespace Nature.DAL
{
    /// <summary>
    /// Stateless static class: each call opens its own helper, so nothing is shared between calls
    /// except the database rows themselves.
    /// </summary>
    public class ExamCommunicationService
    {
        /// <summary>
        /// Inserts one PAPERDESIGN row. The ID, type, weight, score, time, passing score and
        /// template are bound directly, and the optional text and date fields go through
        /// DBUtil.GetNull. The caller supplies PaperDesignID, since the statement does not generate
        /// a key.
        /// </summary>
        public static void AddPaperDesign(PAPERDESIGN design)
        {
            string sql = "insert into PAPERDESIGN (PAPERDESIGNID,PAPERTYPE,WEIGHT,SCORE,TIMEALLOCATED,PASSINGSCORE,LOCKPROBLEMSTODATE,CONTENTSUSED,RULESUSED,NAME,DATEPUBLISH,DESCRIPTION,TEMPLATE,TEMPLATEDESCRIPTION) values (@PAPERDESIGNID,@PAPERTYPE,@WEIGHT,@SCORE,@TIMEALLOCATED,@PASSINGSCORE,@LOCKPROBLEMSTODATE,@CONTENTSUSED,@RULESUSED,@NAME,@DATEPUBLISH,@DESCRIPTION,@TEMPLATE,@TEMPLATEDESCRIPTION)";
            IDBHelper DB = DBUtil.GetInstance();
            // The last parameter is built as a SqlParameter instead of through MakeInParam, so
            // this statement expects a SQL Server provider behind the helper.
            DbParameter[] parameters = new DbParameter[]
			{
				DB.MakeInParam("PAPERDESIGNID", design.PaperDesignID), DB.MakeInParam("PAPERTYPE", design.PaperType), DB.MakeInParam("WEIGHT", design.Weight),
				DB.MakeInParam("SCORE", design.Score), DB.MakeInParam("TIMEALLOCATED", design.TimeAllocated), DB.MakeInParam("PASSINGSCORE", design.PassingScore),
                DB.MakeInParam("LOCKPROBLEMSTODATE", DBUtil.GetNull(design.LockProblemstodate)), DB.MakeInParam("CONTENTSUSED", DBUtil.GetNull(design.ContentsUsed)), DB.MakeInParam("RULESUSED", DBUtil.GetNull(design.RulesUsed)),
                DB.MakeInParam("NAME", DBUtil.GetNull(design.Name)), DB.MakeInParam("DATEPUBLISH", DBUtil.GetNull(design.DatePublish)), DB.MakeInParam("DESCRIPTION", DBUtil.GetNull(design.Description)),
                DB.MakeInParam("TEMPLATE", design.Template), new SqlParameter("TEMPLATEDESCRIPTION", DBUtil.GetNull(design.Templatedescription))
			};
            DB.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Loads one PAPER by ID together with its PAPERDESIGN, or returns null when no row
        /// matches. LASTUPDATED, FixedTime and AutoChange must be non-null in the row, because
        /// Convert.ToDateTime and Convert.ToBoolean throw on DBNull. The text columns fall back to
        /// an empty string through DB2Value.
        /// </summary>
        public static PAPER GetPaper(int paperid)
        {
            string sql = "select PAPERID, PROBLEMS, DATEUSED, NAME, DESCRIPTION, PWD, LASTUPDATED,PAPERDESIGNID,FixedTime,AutoChange from PAPER where PAPERID=@PAPERID";
            int paperDesignID = 0;
            IDBHelper ldb = DBUtil.GetInstance();
            using (IDataReader dr = ldb.ExecuteReader(sql, new DbParameter[] { ldb.MakeInParam("PAPERID", paperid) }))
            {
                if (dr.Read())
                {
                    PAPER paper = new PAPER
                    {
                        PaperID = Convert.ToInt32(dr["PAPERID"]),
                        Problems = DBUtil.DB2Value(dr["PROBLEMS"], "").ToString(),
                        DateUsed = DBUtil.DBDateTime2Null(dr["DATEUSED"]),
                        Name = DBUtil.DB2Value(dr["NAME"], "").ToString(),
                        Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString(),
                        Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString(),
                        LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]),
                        FixedTime = Convert.ToBoolean(dr["FixedTime"]),
                        AutoChange = Convert.ToBoolean(dr["AutoChange"])
                    };
                    // The design ID is copied out of the reader before it is closed, because the
                    // design lookup below runs only after the reader has been released.
                    paperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                    dr.Close();
                    dr.Dispose();
                    // The second query runs in PAPERDESIGNService only after this reader is
                    // closed, so the two result sets are never open at the same time.
                    paper.PaperDesign = PAPERDESIGNService.GetPaperDesign(paperDesignID);
                    return paper;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Inserts a PAPER row. paper.PaperDesign must be set, because its PaperDesignID is read
        /// directly, and a null design throws NullReferenceException before any SQL runs. Created
        /// is stamped by the server with getdate(), not taken from the object.
        /// </summary>
        public static void AddPaper(PAPER paper)
        {
            string sql = "insert into PAPER (paperid,PAPERDESIGNID,PROBLEMS,DATEUSED,NAME,DESCRIPTION,PWD,FixedTime,AutoChange,CreateID,Created,HideFlag) values (@paperid,@PAPERDESIGNID,@PROBLEMS,@DATEUSED,@NAME,@DESCRIPTION,@PWD,@FixedTime,@AutoChange,@CreateID,getdate(),@hideFlag)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
				db.MakeInParam ("paperid",paper.PaperID),
                db.MakeInParam ("PAPERDESIGNID",paper.PaperDesign.PaperDesignID),
                db.MakeInParam ("PROBLEMS",paper.Problems),
				db.MakeInParam ("DATEUSED",DBUtil.GetNull(paper.DateUsed)),
                db.MakeInParam ("NAME",DBUtil.GetNull(paper.Name)),
				db.MakeInParam ("DESCRIPTION",DBUtil.GetNull(paper.Description)),
                db.MakeInParam ("PWD",DBUtil.GetNull(paper.Pwd)),
				db.MakeInParam ("FixedTime",DBUtil.GetNull(  paper.FixedTime)),
				db.MakeInParam ("AutoChange",paper.AutoChange),
                db.MakeInParam ("CreateID",DBUtil.GetNull(paper.CreateID)),
                db.MakeInParam ("hideFlag",paper.HideFlag)
			};
            db.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Inserts a testsetting row for a paper. IsInRandomGroup is always written as 0 here,
        /// whatever the object holds, and settings and PaperIDs may be null.
        /// </summary>
        public static void AddTestSetting(TestSetting ts)
        {
            string sql = "insert into testsetting(paperID,Status,IsInRandomGroup,settings,testMode,PaperIDs) values(@paperID,@Status,@IsInRandomGroup,@settings,@testMode,@PaperIDs)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("paperID",ts.PaperID),
				db.MakeInParam ("Status",ts.Status),
                 db.MakeInParam ("IsInRandomGroup",0),
                db.MakeInParam ("settings",DBUtil.GetNull(ts.settings)),
                db.MakeInParam ("testMode",ts.TestMode),
                db.MakeInParam("PaperIDs",DBUtil.GetNull(ts.PaperIDs))
			};
            db.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Inserts a teststudent row that links a student to an arrangement and a paper, with their
        /// progress, timing and client fields.
        /// </summary>
        public static void AddTestStudent(TestStudent stu)
        {
            // hasprivatepaper and privatepaperproblems are bound from the student's own fields.
            string sql = "insert into teststudent(testArrangeid,studentuserid,paperid,position,curposition,logintimes,finishedproblems,commitstatus,committime,logintime,begintime,status,hasprivatepaper,privatepaperproblems,lastupdated,useclient) ";
            sql += " values(@testArrangeid,@studentuserid,@paperid,@position,@curposition,@logintimes,@finishedproblems,@commitstatus,@committime,@logintime,@begintime,@status,@hasprivatepaper,@privatepaperproblems,@lastupdated,@useclient)";
            IDBHelper db = DBUtil.GetInstance();
            // Empty strings are turned into null on the passed object before the parameters are
            // built, so an empty Position, CurPosition, Status, PrivatePaperProblems or UseClient
            // reaches DBUtil.GetNull as null. The caller's object keeps these null values after
            // the call.
            if (string.IsNullOrEmpty(stu.Position))
            {
                stu.Position = null;
            }
            if (string.IsNullOrEmpty(stu.CurPosition))
            {
                stu.CurPosition = null;
            }
            if (string.IsNullOrEmpty(stu.Status))
            {
                stu.Status = null;
            }
            if (string.IsNullOrEmpty(stu.PrivatePaperProblems))
            {
                stu.PrivatePaperProblems = null;
            }
            if (string.IsNullOrEmpty(stu.UseClient))
            {
                stu.UseClient = null;
            }
            DbParameter[] parameters = new DbParameter[]{                
                db.MakeInParam("testArrangeid", stu.TestArrangeID),
                db.MakeInParam("studentuserid", stu.StudentUserID),
				db.MakeInParam ("paperid",stu.PaperID),
                db.MakeInParam ("position",DBUtil.GetNull(stu.Position)),
                db.MakeInParam ("curposition",DBUtil.GetNull(stu.CurPosition)),
                db.MakeInParam ("logintimes",DBUtil.GetNull(stu.LoginTimes)),
				db.MakeInParam ("finishedproblems",DBUtil.GetNull(stu.FinishedProblems)),
                db.MakeInParam ("commitstatus",DBUtil.GetNull(stu.CommitStatus)),
				db.MakeInParam ("committime",DBUtil.GetNull(stu.CommitTime)),
                db.MakeInParam ("logintime",DBUtil.GetNull(stu.LoginTime)),
				db.MakeInParam ("begintime",DBUtil.GetNull(stu.BeginTime)),
                db.MakeInParam ("status",DBUtil.GetNull(stu.Status)),
                db.MakeInParam ("hasprivatepaper",stu.HasPrivatePaper),
                db.MakeInParam ("privatepaperproblems",DBUtil.GetNull(stu.PrivatePaperProblems)),
                db.MakeInParam ("lastupdated",DBUtil.GetNull(stu.LastUpdated)),
                db.MakeInParam ("useclient",DBUtil.GetNull(stu.UseClient))
			};
            db.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Inserts a USERINFO row. Role is fixed at -1 in the SQL text, and the DefaultCourseID
        /// property is written to the COURSEID column.
        /// </summary>
        public static void AddUser(USERINFO users)
        {
            string sql = "insert into USERINFO (userid,NAME,Password,CHINESENAME,UserCode,Locked,DefaultSubjectID,COURSEID,Role,CreateID) values (@userid,@name,@password,@chinesename,@usercode,@locked,@defaultSubjectID,@defaultCourseID,-1,@createID)";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
				db.MakeInParam ("userid",users.UserID), 
                db.MakeInParam ("name",users.Name), 
				db.MakeInParam ("password",users.Password),
                db.MakeInParam ("chinesename",DBUtil.GetNull(users.ChineseName)),
				db.MakeInParam ("usercode",DBUtil.GetNull(users.UserCode)),
                db.MakeInParam ("createID",DBUtil.GetNull(users.CreateID)),
                db.MakeInParam ("defaultSubjectID",DBUtil.GetNull(users.DefaultSubjectID)),
                db.MakeInParam ("defaultCourseID",DBUtil.GetNull(users.DefaultCourseID)),
				db.MakeInParam("locked", users.Locked)
			};
            db.ExecuteNonQuery(sql, parameters);
            // A locked account is logged at INFO level with the user's name after the insert
            // succeeds. An unlocked account writes no log entry.
            if (users.Locked)
            {
                Nature.Common.Logger.Log(Nature.Common.Logger.LEVEL.INFO, "ExamCommunicationService.AddUser", "新增用户" + users.Name + "，状态锁定！");
            }
        }

        /// <summary>
        /// Inserts a testarrange row. IsInRandomGroup is the literal 0 in the SQL, and the two
        /// flags are stored as integers, so true becomes 1 and false becomes 0.
        /// </summary>
        public static void AddArrange(TestArrange ta)
        {
            string sql = "insert into testarrange( testarrangeid,paperid,adminuserid,testarrangename,testbegintime,testendtime,begintestflag,AlreadyTest,IsFreeTimeStart,IsInRandomGroup,IPLimitType,IPRange,IPRangeDirection) ";
            sql += " values(@testarrangeid,@paperid,@adminuserid,@testarrangename,@testbegintime,@testendtime,@begintestflag,@AlreadyTest,@IsFreeTimeStart,0,@IPLimitType,@IPRange,@IPRangeDirection) ";
            IDBHelper db = DBUtil.GetInstance();
            // An empty IPRange is set to null on the caller's object, so it is stored the same way
            // as a missing range.
            if (string.IsNullOrEmpty(ta.IPRange))
            {
                ta.IPRange = null;
            }
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("testarrangeid",ta.TestArrangeID), 
                db.MakeInParam ("paperid",ta.PaperID),
                db.MakeInParam ("adminuserid",ta.AdminUserID), 
                db.MakeInParam ("testarrangename",ta.TestArrangeName), 
				db.MakeInParam ("testbegintime",ta.TestBeginTime),
                db.MakeInParam ("testendtime",ta.TestEndTime),
                db.MakeInParam ("begintestflag",Convert.ToInt32(ta.BeginTestFlag)),
				db.MakeInParam ("AlreadyTest",Convert.ToInt32(ta.AlreadyTest)),
                db.MakeInParam ("IsFreeTimeStart",DBUtil.GetNull(ta.IsFreeTimeStart)),
                db.MakeInParam ("IPLimitType",DBUtil.GetNull(ta.IPLimitType)),
                db.MakeInParam ("IPRange",DBUtil.GetNull(ta.IPRange)),
                db.MakeInParam ("IPRangeDirection",DBUtil.GetNull(ta.IPRangeDirection))
			};
            db.ExecuteNonQuery(sql, parameters);
        }


        /// <summary>
        /// Returns how many teststudent rows share this arrangement and paper. For example, 30
        /// enrolled students give 30. The reader branch that returns 0 covers the case where no row
        /// comes back at all.
        /// </summary>
        public static int GetServerCapacity(int paperID,int TestarrangeID)
        {
            // count(*) is aliased as CapacityCount so the reader can fetch the value by name.
            string sql = "select count(*) CapacityCount from teststudent where testarrangeid=@testarrangeid and paperid=@paperid";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("testarrangeid",TestarrangeID),
                db.MakeInParam ("paperid",paperID)
           
			};
            using (IDataReader dr = db.ExecuteReader(sql, parameters))
            {
                if (dr.Read())
                {
                    int Count = Convert.ToInt32(dr["CapacityCount"]);
                    dr.Close();
                    dr.Dispose();
                    return Count;
                }
                dr.Close();
                dr.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Sets the ServerName of one enrolled student, matched by paper, arrangement and student.
        /// It returns true when ExecuteNonQuery reports at least one affected row, and false when
        /// no such teststudent row exists.
        /// </summary>
        public static bool ModifyStudentServerName(int paperID,int arrangeID,int studentUserID,string subServerUrl)
        {
            string sql = "Update TestStudent set ServerName=@ServerName where PaperID=@PaperID and TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("PaperID",paperID),
                db.MakeInParam ("arrangeID",arrangeID),
                db.MakeInParam ("studentUserID",studentUserID),
                db.MakeInParam ("ServerName",subServerUrl)
           
			};
            if (db.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates one student's progress row, matched by arrangement and student only (paper is
        /// not part of the key), and stamps lastupdated with getdate(). It returns true when a row
        /// was affected.
        /// </summary>
        public static bool UpdateStudentInfo(TestStudent ts)
        {
            string sql = " Update TestStudent set curposition=@curposition, logintimes=@logintimes,finishedproblems=@finishedproblems";
            sql += " ,timespell=@timespell,commitstatus=@commitstatus,committime=@committime,logintime=@logintime,begintime=@begintime,status=@status,lastupdated=getdate()";
            sql += " ,PrivatePaperSN=@PrivatePaperSN ";
            sql += " where testArrangeid=@testArrangeid and  studentuserid=@studentuserid";
            IDBHelper db = DBUtil.GetInstance();
            // A null CommitTime or BeginTime is replaced with the current local time, so these
            // columns are never cleared by this update. A student with no commit time yet gets
            // DateTime.Now written.
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("testArrangeid",ts.TestArrangeID),
                db.MakeInParam ("studentuserid",ts.StudentUserID),	
				db.MakeInParam ("curposition",ts.CurPosition),
                db.MakeInParam ("logintimes",DBUtil.GetNull(ts.LoginTimes)),
				db.MakeInParam ("finishedproblems",DBUtil.GetNull(ts.FinishedProblems)),
                db.MakeInParam ("commitstatus",ts.CommitStatus),
				db.MakeInParam ("committime",ts.CommitTime==null?DateTime.Now:ts.CommitTime),
                db.MakeInParam ("logintime",DBUtil.GetNull(ts.LoginTime)),	
                db.MakeInParam ("timespell",ts.TimeSpell),
                db.MakeInParam ("BeginTime",ts.BeginTime==null?DateTime.Now:ts.BeginTime),
                db.MakeInParam ("PrivatePaperSN",DBUtil.GetNull(ts.PrivatePaperSN)),
				db.MakeInParam ("status",DBUtil.GetNull(ts.Status))
			};
            if (db.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the ServerName recorded for the student on this paper and arrangement. Both a
        /// missing row and a null or empty column give "", so callers cannot tell the two cases
        /// apart.
        /// </summary>
        public static string GetStudentServerName(int paperID, int arrangeID, int studentUserID)
        {
            //1.判断学生是否在Teststudent表中是否存在此人为考生
            //2.得到ServerName
            string sql = "select ServerName from TestStudent where PaperID=@PaperID and TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("PaperID",paperID),
                 db.MakeInParam ("arrangeID",arrangeID),
                 db.MakeInParam ("studentUserID",studentUserID)
			};
            using (IDataReader dr = db.ExecuteReader(sql, parameters))
            {
                if (dr.Read())
                {
                    string ServerUrl = DBUtil.DB2Value(dr["ServerName"], "").ToString();
                    dr.Close();
                    dr.Dispose();
                    if (string.IsNullOrEmpty(ServerUrl))
                    {
                        return "";
                    }
                    return ServerUrl;
                }
                dr.Close();
                dr.Dispose();
                return "";
            }
        }

        /// <summary>
        /// Inserts one ANSWERSHEET row. DATESUBMITTED and LASTUPDATED both come from the server
        /// clock and NOTES is always null. It returns true when the insert reports an affected row.
        /// </summary>
        public static bool AddAnswerSheet(Answersheet answersheet)
        {
            string sql = "INSERT INTO [ANSWERSHEET]([STUDENTID], [PAPERID], [DATESUBMITTED], [RESULTS], [VALID], [SCORE], [SCORED], [PASSED], [NOTES], [LASTUPDATED])VALUES(@STUDENTID, @PAPERID, getdate(), @RESULTS, @VALID, @SCORE, @SCORED, @PASSED, null, getdate())";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("STUDENTID",answersheet.StudentId),
                 db.MakeInParam ("PAPERID",answersheet.PaperID),
                 db.MakeInParam ("VALID",answersheet.ValID),
                  db.MakeInParam ("RESULTS",answersheet.Results),
                   db.MakeInParam ("SCORE",answersheet.Score),
                   db.MakeInParam ("SCORED",answersheet.Scored),
                   db.MakeInParam ("PASSED",answersheet.Passed)
			};
            if (db.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves all of one student's answer sheets for a paper into ANSWERSHEET_DELETE, from both
        /// the history table and the current table, as a single four-statement batch.
        /// </summary>
        public static bool DelAnswerSheet(int paperid,string studentid)
        {
            // In each pair, the copy into ANSWERSHEET_DELETE must come before the matching delete.
            // Reversing the order would remove the rows before they were archived.
            string sql = "insert into ANSWERSHEET_DELETE([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])\n SELECT[STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] FROM [ANSWERSHEET_History]\nwhere   paperid=@PAPERID and studentid=@STUDENTID\n";
            sql += "delete answersheet_history where PAPERID=@PAPERID and STUDENTID=@STUDENTID\n";
            sql += "insert into ANSWERSHEET_DELETE([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])\n SELECT[STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] FROM [ANSWERSHEET]\nwhere   paperid=@PAPERID and studentid=@STUDENTID\n";
            sql += " delete answersheet where PAPERID=@PAPERID and STUDENTID=@STUDENTID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                db.MakeInParam ("STUDENTID",studentid),
                 db.MakeInParam ("PAPERID",paperid)
			};
            // The result is true when the helper reports a positive affected count for the batch,
            // and false when the student had nothing to move in either table.
            if (db.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes every examlog row for the arrangement. It returns false when there were none to
        /// delete.
        /// </summary>
        public static bool DelExamlog(int testarrangeID)
        {
            string sql = " delete examlog where testarrangeid=@testarrangeid";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{ 
                db.MakeInParam ("testarrangeid",testarrangeID)
			};
            if (db.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the student has at least one sheet for the paper in the current
        /// answersheet table. Rows that exist only in answersheet_history are not counted.
        /// </summary>
        public static bool isAnswersheet(int paperID, string studentID)
        {
            string sql = "select * from answersheet where paperid=@paperid and studentid=@studentid";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                 db.MakeInParam ("studentid",studentID),
                 db.MakeInParam ("paperid",paperID)
			};
            using (IDataReader dr = db.ExecuteReader(sql, parameters))
            {
                if (dr.Read())
                {
                    dr.Close();
                    dr.Dispose();
                    return true;
                }
                dr.Close();
                dr.Dispose();
                return false;
            }
        }

        /// <summary>
        /// 得到答卷列表
        /// </summary>
        public static List<Answersheet> GetsheetList(int paperID)
        {
            // The list holds current sheets first, then archived sheets from answersheet_history,
            // read with the same column set. A student with both a current and an archived sheet
            // appears twice.
            string sql = "select paperid,studentid,studentname,DateSubmitted,results,valid,score,scored,passed from answersheet where paperID=@paperID";
            IDBHelper db = DBUtil.GetInstance();
            List<Answersheet> answerSheets = new List<Answersheet>();
            DataTable dt = new DataTable();
            db.Fill(dt, sql, new DbParameter[] {
                 db.MakeInParam ("paperID",paperID)
			});
            foreach (DataRow dr in dt.Rows)
            {
                Answersheet an = new Answersheet();
                an.PaperID = int.Parse(dr["paperID"].ToString());
                an.StudentId = dr["studentid"].ToString();
                // DateSubmitted is set only when the column holds a value, so a null date leaves
                // the property at its default. valid, score, scored and passed must be non-null,
                // or their Convert calls throw.
                if (dr["DateSubmitted"] != System.DBNull.Value && dr["DateSubmitted"] != null)
                    an.DataSubmitted = Convert.ToDateTime(dr["DateSubmitted"]);
                an.Results = DBUtil.DB2Value(dr["results"], "").ToString();
                an.ValID = Convert.ToInt32(dr["valid"]);
                an.Score = Convert.ToDouble(dr["score"]);
                an.Scored = Convert.ToBoolean(dr["scored"]);
                an.Passed = Convert.ToBoolean(dr["passed"]);
                answerSheets.Add(an);
            }

            // The same DataTable variable is replaced with a fresh table, so columns and rows from
            // the first query do not mix with the history rows.
            sql = "select paperid,studentid,studentname,DateSubmitted,results,valid,score,scored,passed from answersheet_history where paperID=@paperID";
            dt = new DataTable();
            db.Fill(dt, sql, new DbParameter[] {
                 db.MakeInParam ("paperID",paperID)
			});
            foreach (DataRow dr in dt.Rows)
            {
                Answersheet an = new Answersheet();
                an.PaperID = int.Parse(dr["paperID"].ToString());
                an.StudentId = dr["studentid"].ToString();
                if (dr["DateSubmitted"] != System.DBNull.Value && dr["DateSubmitted"] != null)
                    an.DataSubmitted = Convert.ToDateTime(dr["DateSubmitted"]);
                an.Results = dr["results"].ToString();
                an.ValID = Convert.ToInt32(dr["valid"]);
                an.Score = Convert.ToDouble(dr["score"]);
                an.Scored = Convert.ToBoolean(dr["scored"]);
                an.Passed = Convert.ToBoolean(dr["passed"]);
                answerSheets.Add(an);
            }
            return answerSheets;
        }


        /// <summary>
        /// Lists every teststudent row for a paper across all arrangements. Null counts become 0
        /// through DB2Value, and null text columns become "" because DBNull.ToString() returns an
        /// empty string.
        /// </summary>
        public static List<TestStudent> GetTestStudentList(int paperID)
        {
            string sql = "select testarrangeid,studentuserid,paperid,curposition,logintimes,finishedproblems,commitstatus,committime,logintime,begintime,status,lastupdated from teststudent where paperid=@paperID";
            IDBHelper db = DBUtil.GetInstance();
            List<TestStudent> students = new List<TestStudent>();
            DataTable dt = new DataTable();
            db.Fill(dt, sql, new DbParameter[] {
                 db.MakeInParam ("paperID",paperID)
			});
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent stu = new TestStudent();
                stu.TestArrangeID = int.Parse(dr["testarrangeid"].ToString());
                stu.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                stu.PaperID = Convert.ToInt32(dr["paperid"]);
                stu.CurPosition = dr["curposition"].ToString();
                stu.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(dr["logintimes"],0));
                stu.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(dr["finishedproblems"],0));
                stu.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(dr["commitstatus"],0));
                // Each time column is copied only when it is present, so a null time leaves that
                // property unset instead of throwing in Convert.ToDateTime.
                if (dr["committime"] != null && !Convert.IsDBNull(dr["committime"]))
                {
                    stu.CommitTime = Convert.ToDateTime(dr["committime"]);                                     
                }
                if (dr["logintime"] != null && !Convert.IsDBNull(dr["logintime"]))
                {
                    stu.LoginTime = Convert.ToDateTime(dr["logintime"]);
                }
                if (dr["BeginTime"] != null && !Convert.IsDBNull(dr["BeginTime"]))
                {
                    stu.BeginTime = Convert.ToDateTime(dr["BeginTime"]);
                }
                if (dr["lastupdated"] != null && !Convert.IsDBNull(dr["lastupdated"]))
                {
                    stu.LastUpdated = Convert.ToDateTime(dr["lastupdated"]);
                }
                stu.Status = dr["status"].ToString();
                students.Add(stu);
            }
            return students;
        }

        /// <summary>
        /// Finds a student's enrollment for a paper and returns only the arrangement, student and
        /// paper IDs. Every other TestStudent field keeps its default. It returns null when the
        /// student is not enrolled, and the first matching row when there are several.
        /// </summary>
        public static TestStudent GetTestStudent(int paperID, int userID)
        {
            string sql = "select testarrangeid,studentuserid,paperid from teststudent where paperid=@paperid and studentuserid=@studentuserid";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                 db.MakeInParam ("studentuserid",userID),
                 db.MakeInParam ("paperid",paperID)
			};
            using (IDataReader dr = db.ExecuteReader(sql, parameters))
            {
                if (dr.Read())
                {
                    TestStudent stu = new TestStudent
                    {
                        TestArrangeID = Convert.ToInt32(dr["testarrangeid"]),
                        StudentUserID = Convert.ToInt32(dr["studentuserid"]),
                        PaperID = Convert.ToInt32(dr["paperid"])
                    };
                    return stu;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Returns one AddTime message for the student in the arrangement. Its Message field is
        /// replaced by the summed total, and Response and ResponseExt are reset. It returns null
        /// when no AddTime message exists, which also means the sum is non-null whenever a row is
        /// returned.
        /// </summary>
        public static ExamMessage GetExamMessage(int testArrangeID, int userID)
        {
            // The subquery adds every AddTime message for this arrangement and student, so
            // the result is the total extra time, not the latest grant. For example, messages of
            // "10" and "5" give messagetime 15. Each message must be convertible to int, or the
            // cast fails in SQL Server.
            string sql = "select top 1 *, (select sum(cast(message as int)) from  exammessage where testarrangeid=@testarrangeid and type='AddTime' and studentuserid=@studentuserid) messagetime from exammessage ";
            sql += "  where testarrangeid=@testarrangeid and type='AddTime' and studentuserid=@studentuserid";
            //取出事件中所有时间
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parameters = new DbParameter[]{
                 db.MakeInParam ("studentuserid",userID),
                 db.MakeInParam ("testarrangeid",testArrangeID)
			};
            using (IDataReader dr = db.ExecuteReader(sql, parameters))
            {
                if (dr.Read())
                {
                    ExamMessage msg = new ExamMessage
                    {
                        PaperID = Convert.ToInt32(dr["paperid"]),
                        TestArrangeID = Convert.ToInt32(dr["testarrangeid"]),
                        TeacherUserID = Convert.ToInt32(dr["TeacherUserID"]),
                        StudentUserID = Convert.ToInt32(dr["studentuserid"]),
                        Type = dr["Type"].ToString(),
                        Message = dr["messagetime"].ToString(),
                        Response = 0,
                        ResponseExt = ""
                    };
                    return msg;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// The using block disposes the reader on the early return as well as on the fallthrough
        /// path.
        /// </summary>
        public static int GetExamLogEventID(int testArrangeID)
        {
            // Returns the first AddTime event for the arrangement, with no defined order, or
            // 0 when there is none.
            string sql = "select top 1 eventid from examlog where testarrangeid=@testarrangeid and Eventtype='AddTime' ";
            IDBHelper db = DBUtil.GetInstance();
            using (IDataReader dr = db.ExecuteReader(sql, new DbParameter[] { db.MakeInParam("testarrangeid", testArrangeID) }))
            {
                if (dr.Read())
                {
                    return Convert.ToInt32(dr["eventid"]);
                }
                dr.Close();
                dr.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Looks a user up by the name column, even though the argument is called studentid. When
        /// several rows share a name, only the first is used, and only UserID, Name and ChineseName
        /// are filled.
        /// </summary>
        public static USERINFO GetUserinfoByName(string studentid)
        {
            string sql = "select userid,name,chinesename from userinfo where name=@name";
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            USERINFO user = new USERINFO();
            db.Fill(dt, sql, new DbParameter[] { db.MakeInParam("name", studentid) });
            // With no matching row, the USERINFO created above is dropped and null is returned.
            if (dt.Rows.Count > 0)
            {
                user.UserID = Convert.ToInt32(dt.Rows[0][0]);
                user.Name = dt.Rows[0][1].ToString();
                user.ChineseName = dt.Rows[0][2].ToString();
            }
            else
            {
                return null;
            }
            return user;
        }

        /// <summary>
        /// Updates the admin, name and time window of one arrangement. It returns true when a row
        /// matched the ID.
        /// </summary>
        public static bool UpdateTestArrangeInfo(TestArrange ta)
        {
            string sql = " update testarrange set adminuserID=@adminuserID,testarrangeName=@testarrangeName,testBeginTime=@testBeginTime,testEndtime=@testEndtime where testarrangeid=@testarrangeid ";
            IDBHelper db = DBUtil.GetInstance();
            // Both times pass through Convert.ToDateTime, so they must already be DateTime values
            // or strings that parse as dates. Anything else throws before the update runs.
            DbParameter[] parameters = new DbParameter[]{
                 db.MakeInParam ("testarrangeid",ta.TestArrangeID),
                 db.MakeInParam ("adminuserID",DBUtil.GetNull(ta.AdminUserID)),
                  db.MakeInParam ("testarrangeName",ta.TestArrangeName),
                   db.MakeInParam ("testBeginTime",Convert.ToDateTime(ta.TestBeginTime)),
                    db.MakeInParam ("testEndtime",Convert.ToDateTime(ta.TestEndTime))
			};
            if (db.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Maps null or an empty string to DBNull.Value for use as a parameter value, and returns
        /// any other string unchanged. The argument must be null or a string, because the cast to
        /// string throws InvalidCastException for any other type.
        /// </summary>
        public static object GetTV(object obj)
        {
            if (obj == null || (string)obj == "")
            {
                return DBNull.Value;
            }
            else
            {
                return obj;
            }
        }
    }
}
