/*
 * Static data-access helpers that run an exam. They read and write one student's TestStudent row
 * within a test arrangement: login, start, progress, extra time, entry permission, commit and
 * resume. They also load student lists joined with the arrangement and user tables, read exam
 * messages and logs, check exam passwords, and keep screen-switch records. Each method gets a
 * helper from DBUtil.GetInstance(), builds SQL text, binds named values with MakeInParam, and runs
 * one or two ExecuteNonQuery, ExecuteScalar, ExecuteReader or Fill calls. Methods share no
 * in-memory state, so they can be called in any order; the only thing they share is the database
 * rows they touch.
 */
namespace Nature.DAL
{
    using Nature.Common;
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;

    /// <summary>
    /// Holds no fields, and every member is static. Most update methods report success as "the
    /// database reported at least one affected row", so false usually means no row matched the
    /// given arrangement and student pair.
    /// </summary>
    public class ExamControlService
    {
        /// <summary>
        /// 更新考生已完成项数
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="finishedProblems"></param>
        /// <returns></returns>
        public static bool UpdateStudentFinishedProblems(int arrangeID, int studentUserID, int finishedProblems)
        {
            // Only the row keyed by both arrangement and student changes. LastUpdated comes from
            // the database clock through getdate(), not from the application's clock.
            string sql = "Update TestStudent set FinishedProblems=@finishedProblems,LastUpdated=getdate() where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[]
            {
                idb.MakeInParam("finishedProblems",finishedProblems),
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("studentUserID",studentUserID)
            };
            // A missing TestStudent row is not an error here: the update matches nothing, result
            // is 0, and the method returns false.
            int result = idb.ExecuteNonQuery(sql, param);
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新登陆信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static int UpdateStudentLoginInfo(int arrangeID, int studentUserID, string ip, string deviceInfo)
        {
            // LoginTimes is counted up with NULL read as 0, so NULL becomes 1 and 3 becomes 4. The
            // client address goes into CurPosition, the status text becomes '已登录', and LoginTime
            // is stamped with the database clock.
            string sql = "Update TestStudent set CurPosition=@ip,LoginTime=getdate(),LoginTimes=isnull(LoginTimes,0)+1,status='已登录',Device=@deviceInfo  where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            { 
                idb.MakeInParam("ip",ip),
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("studentUserID",studentUserID),
                idb.MakeInParam("deviceInfo",deviceInfo)
            };
            // The select is added to the same batch so one ExecuteScalar both runs the update and
            // returns the new LoginTimes. Both statements use the same parameters. If no row
            // matches and the helper returns null, Convert.ToInt32(null) gives 0.
            sql += Environment.NewLine + " select LoginTimes from TestStudent where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            int loginTimes = Convert.ToInt32(idb.ExecuteScalar(sql, param));            
            return loginTimes ;
        }

        /// <summary>
        /// 更新交卷记录
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID, int studentUserID, int commitStatus)
        {
            // Shortcut that marks the row with the status text '已交卷' and an empty force reason.
            return UpdateStudentCommitInfo(arrangeID, studentUserID, commitStatus, "已交卷",string.Empty);
        }

        /// <summary>
        /// 更新交卷记录
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID, int studentUserID, int commitStatus, string status)
        {
            // Same as the full overload, but the force reason is an empty string.
            return UpdateStudentCommitInfo(arrangeID, studentUserID, commitStatus, status, string.Empty);
        }

        /// <summary>
        /// 更新交卷记录
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID, int studentUserID, int commitStatus,string status, string ForceReason)
        {
            string sql = string.Empty;
            // A commit status of 0 clears CommitTime to NULL. Any other value stamps CommitTime
            // with the database clock. Status and reason are written in both cases.
            if (commitStatus == 0)
            {
                sql = "Update TestStudent set CommitStatus=@commitStatus,CommitTime=null,ForceReason=@reason,status=@status where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            }
            else
            {
                sql = "Update TestStudent set CommitStatus=@commitStatus,CommitTime=getdate(),ForceReason=@reason,status=@status  where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            }
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[]
            {
                idb.MakeInParam("commitStatus",commitStatus),
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("studentUserID",studentUserID),
                idb.MakeInParam("reason",ForceReason),
                idb.MakeInParam("status",status)
            };
            int result = idb.ExecuteNonQuery(sql, param);
            if (result > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更新交卷记录
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="commitStatus"></param>
        /// <param name="status"></param>
        /// <param name="ForceReason"></param>
        /// <returns></returns>
        public static bool UpdateStudentCommitInfo(int arrangeID, int studentUserID, int commitStatus, string status, string ForceReason,
            int examtimes,double MaxScore)
        {
            string sql = string.Empty;
            // This statement must run before the commit update below. It adds one to examtimes
            // (NULL read as 0) and stores maxScore only while commitstatus is still NULL. Once the
            // second statement fills commitstatus, later calls skip this counting, so a student is
            // counted once per open attempt.
            sql += " Update TestStudent set examtimes=isnull(examTimes,0)+1,maxScore=@maxScore where commitstatus is null and "
                +" TestArrangeID=@arrangeID and StudentUserID=@studentUserID\n";
            if (commitStatus == 0)
            {
                sql += "Update TestStudent set CommitStatus=@commitStatus,CommitTime=null,ForceReason=@reason,status=@status where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            }
            else
            {
                sql += "Update TestStudent set CommitStatus=@commitStatus,CommitTime=getdate(),ForceReason=@reason,status=@status where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            }
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[]
            {
                idb.MakeInParam("commitStatus",commitStatus),
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("studentUserID",studentUserID),
                idb.MakeInParam("maxScore",MaxScore),
                idb.MakeInParam("reason",ForceReason),
                idb.MakeInParam("status",status)
            };
            // Both statements go in one batch. The method returns true when the batch reports any
            // affected rows, so a row where only the commit update applied still gives true.
            int result = idb.ExecuteNonQuery(sql, param);
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 考生交卷后,可继续考试
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool ResumeExamStatus(int paperID, int studentUserID)
        {
            // One column list is used for both the insert target and the select source, so the
            // copied values line up column by column. Any change must keep the two the same.
            string fields = "[STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE] ,[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[LASTUPDATED],[Revision]";
            // This method is keyed by PaperID, not by arrangement, so it resets the student's
            // TestStudent rows for every arrangement that uses this paper. Commit state is cleared
            // and the status text goes back to '考试中'.
            string sqlResume = "Update TestStudent set CommitStatus = 0, CommitTime = null, ForceReason = null, status = '考试中' where PaperID = @paperid and StudentUserID = @studentuserid" + Environment.NewLine;
            // Committed answers are copied back from TESTRESULTS into the working cache. The
            // not-exists check skips problems that already have a cache row for the same paper and
            // student, so calling resume again does not duplicate cache rows.
            sqlResume += " INSERT INTO [ANSWERSHEET_CACHE] (" + fields + ")" + Environment.NewLine;
            sqlResume += " select " + fields + " from TESTRESULTS tr where PAPERID=@paperid and STUDENTUSERID=@studentuserid" + Environment.NewLine;
            sqlResume += " and not exists(select* from ANSWERSHEET_CACHE anc where anc.PROBLEMID= tr.PROBLEMID and anc.PAPERID = tr.PAPERID and anc.STUDENTUSERID  = tr.STUDENTUSERID)" + Environment.NewLine;
            // The delete must come after the copy in the batch. If the order were reversed, the
            // results would be gone before they could be copied.
            sqlResume += " delete from TESTRESULTS where  PAPERID=@paperid and STUDENTUSERID=@studentuserid" + Environment.NewLine;

            // 同时删除交卷答卷
            sqlResume += " delete from ANSWERSHEET where PAPERID = @paperid and STUDENTID = (select name from userinfo where userid=@studentuserid) " + Environment.NewLine;

            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[]
            {
                idb.MakeInParam("paperid",paperID),
                idb.MakeInParam("studentuserid",studentUserID)
            };
            // The affected count is not read. The method returns true whenever ExecuteNonQuery
            // completes without throwing.
            idb.ExecuteNonQuery(sqlResume, param);
            
            return true;
        }

        /// <summary>
        /// 更新考试开始的时间
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool UpdateStudentExamBeginTime(int arrangeID, int studentUserID)
        {
            // The `BeginTime is null` filter keeps the first start time. When a student comes
            // back, the original BeginTime stays and only the status changes.
            string sql = "Update TestStudent set BeginTime=getdate() where TestArrangeID=@arrangeID and StudentUserID=@studentUserID and BeginTime is null ";
			string sqlStatus = "update teststudent set status='考试中' where testarrangeid=@arrangeID and studentuserid=@studentUserID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("studentUserID",studentUserID)
            };
            // The status update runs first and apart from the begin-time update. The return value
            // reflects only the BeginTime statement. A second call still sets the status to '考试中'
            // but returns false, because BeginTime is already filled.
            idb.ExecuteNonQuery(sqlStatus, param);
            int result = idb.ExecuteNonQuery(sql, param);
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// get a student of a test arrangement
        /// </summary>
        /// <param name="arrangeid">test arrangement id</param>
        /// <param name="studentid">student user id</param>
        /// <returns></returns>
        public static TestStudent GetStudentUserByID(int arrangeid, int studentid)
        {
            string sql = "select TestArrangeID,studentuserID,PaperID,Position,CurPosition,LoginTimes,finishedProblems,CommitStatus,CommitTime,LoginTime,BeginTime,status,LastUpdated from teststudent "
                + " where testarrangeid=@arrangeID and studentuserid=@studentUserID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
                               {
                                    idb.MakeInParam("arrangeID",arrangeid),
                                    idb.MakeInParam("studentUserID",studentid)
                               };
            // Only the first row is read. Arrangement and student together are expected to pick
            // out one TestStudent row.
            using (IDataReader reader = idb.ExecuteReader(sql, param))
            {
                if (reader.Read())
                {
                    TestStudent teacherMode = new TestStudent();
                    // int.Parse on the text value needs TestArrangeID, studentuserID and PaperID
                    // to be non-NULL. A NULL gives an empty string, and int.Parse throws
                    // FormatException.
                    teacherMode.TestArrangeID = int.Parse(reader["TestArrangeID"].ToString());
                    teacherMode.StudentUserID = int.Parse(reader["studentuserID"].ToString());
                    teacherMode.PaperID = int.Parse(reader["PaperID"].ToString());
                    teacherMode.Position = reader["Position"].ToString();
                    // DB2Value is given a fallback for each nullable column: 0 for counts and
                    // '未登录' for status. For the times below, null is passed and then checked, so a
                    // missing time becomes a null DateTime? instead of an exception.
                    teacherMode.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(reader["loginTimes"], 0));
                    teacherMode.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(reader["finishedProblems"], 0));
                    teacherMode.Status = DBUtil.DB2Value(reader["status"], "未登录").ToString();
                    object beginTime = DBUtil.DB2Value(reader["BeginTime"], null);
                    if (beginTime == null)
                    {
                        teacherMode.BeginTime = null;
                    }
                    else
                    {
                        teacherMode.BeginTime = Convert.ToDateTime(beginTime);
                    }
                    object commitTime = DBUtil.DB2Value(reader["CommitTime"], null);
                    if (commitTime == null)
                    {
                        teacherMode.CommitTime = null;
                    }
                    else
                    {
                        teacherMode.CommitTime = Convert.ToDateTime(commitTime);
                    }
                    // LastUpdated is converted directly, so this row needs a non-NULL LastUpdated.
                    // Convert.ToDateTime on DBNull throws InvalidCastException.
                    teacherMode.LastUpdated = Convert.ToDateTime(reader["LastUpdated"]);
                    reader.Close();
                    reader.Dispose();//激活SQLHELPER类中的删除指定SQL连接的函数
                    return teacherMode;
                }
                reader.Close();
                reader.Dispose();
                // Returns null when the arrangement has no row for this student. Callers must
                // check for null.
                return null;
            }
        }
        /// <summary>
        /// 获取考试学生列表
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int arrangeid)
        {
            // The inner joins keep only students whose arrangement and userinfo rows both exist. A
            // TestStudent row with a missing user is silently left out of the list.
            string sql = "select ts.studentuserid,ts.TotalProblems,ts.FinishedProblems,ts.Position,ts.CurPosition,ts.loginTimes,ts.LoginTime"
                + ",ts.BeginTime,ts.CommitTime,ts.CommitStatus,ts.status,ts.LastUpdated,ts.UseClient,ts.TimeSpell,ts.AllowEnter,ts.AddTime";
            sql += " ,t.paperid,t.testarrangename ,u.ChineseName,u.Name,u.UserCode ";
            sql += " from teststudent ts ";
            sql += " inner join testarrange t on t.testarrangeid=ts.testarrangeid ";
            sql += " inner join userinfo u on u.userid=ts.studentuserid where t.testarrangeid=@testarrangeid";
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeid) });

            List<TestStudent> students = new List<TestStudent>();
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent student = new TestStudent();
                // TestArrangeID is taken from the argument, not the row. The where clause makes
                // every row belong to that arrangement.
                student.TestArrangeID = arrangeid;
                student.TestArrangeName = dr["testarrangename"].ToString();
                student.PaperID = Convert.ToInt32(dr["paperid"]);
                student.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                student.UserName = dr["name"].ToString();
                student.ChineseName = dr["chinesename"].ToString();
                student.UserCode = dr["UserCode"].ToString();
                student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(dr["TotalProblems"], 0));
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(dr["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(dr["Position"], "").ToString();
                student.CurPosition = DBUtil.DB2Value(dr["CurPosition"], "").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(dr["loginTimes"], 0));
                student.Status = DBUtil.DB2Value(dr["status"], "未登录").ToString();
                object loginTime = DBUtil.DB2Value(dr["LoginTime"], null);
                if (loginTime == null)
                {
                    student.LoginTime = null;
                }
                else
                {
                    student.LoginTime = Convert.ToDateTime(loginTime);
                }
                object beginTime = DBUtil.DB2Value(dr["BeginTime"], null);
                if (beginTime == null)
                {
                    student.BeginTime = null;
                }
                else
                {
                    student.BeginTime = Convert.ToDateTime(beginTime);
                }
                object commitTime = DBUtil.DB2Value(dr["CommitTime"], null);
                if (commitTime == null)
                {
                    student.CommitTime = null;
                }
                else
                {
                    student.CommitTime = Convert.ToDateTime(commitTime);
                }
                // TimeSpell is read as a double and then turned into an int, so fractional stored
                // values load. Convert.ToInt32(double) rounds to the nearest even number on ties:
                // 12.5 becomes 12 and 13.5 becomes 14.
                student.TimeSpell = Convert.ToInt32(Convert.ToDouble(DBUtil.DB2Value(dr["TimeSpell"], 0)));
                student.AllowEnter = Convert.ToInt32(DBUtil.DB2Value(dr["AllowEnter"], 0));
                student.AddTime = Convert.ToInt32(DBUtil.DB2Value(dr["AddTime"], 0));
                student.LastUpdated = Convert.ToDateTime(dr["lastupdated"]);
                student.UseClient = DBUtil.DB2Value(dr["useClient"], string.Empty).ToString();
                student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(dr["CommitStatus"], 0));
                students.Add(student);
            }
            return students;
        }

        /// <summary>
        /// GetTestStudentList
        /// </summary>
        /// <param name="testarrangeID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int testarrangeID, bool loadPrivatePaper,Dictionary<string, string> searchParams)
        {
            string searchSql = string.Empty;//学生列表查询
            string joinSQL = string.Empty;//连表查询
            string searchWhereSQL = string.Empty;//查询条件
            string searchJoinSql = string.Empty;
            // USERService supplies two SQL fragments from the same search dictionary: a condition
            // returned as the result and a join fragment returned through the out parameter. Both
            // are pasted into the statement below as text.
            searchWhereSQL = USERService.GetSQLSearchUserWhere(searchParams, out searchJoinSql);
            foreach (KeyValuePair<string, string> param in searchParams)
            {
                // Only the "arrangeID" key is handled here. Its value is parsed as an int, so a
                // non-numeric value adds nothing, and a numeric one is embedded as a literal.
                if (param.Key == "arrangeID")
                {
                    int arrangeValue;
                    if (int.TryParse(param.Value, out arrangeValue))
                    {
                        searchSql += " and teststudent.testarrangeid=" + arrangeValue + " ";
                    }
                }
            }
            string studentJoinSql = string.Empty;
            string studentSql = "select teststudent.studentuserid,teststudent.TotalProblems,teststudent.FinishedProblems,teststudent.Position,teststudent.CurPosition,teststudent.loginTimes,teststudent.LoginTime"
                + ",teststudent.BeginTime,teststudent.CommitTime,teststudent.CommitStatus,teststudent.status,teststudent.LastUpdated ";
            studentSql += " ,teststudent.UseClient,teststudent.TimeSpell,teststudent.AllowEnter,teststudent.AddTime,t.paperid,t.testarrangename ,u.ChineseName,u.Name,u.UserCode  ";
            // The private-paper columns are selected only when asked for. The mapping below reads
            // them under the same flag. Both checks must change together, or DataRow's indexer
            // throws ArgumentException for the missing column.
            if (loadPrivatePaper)
            {
                studentSql += " ,teststudent.HasPrivatePaper,teststudent.PrivatePaperProblems ";
            }
            studentSql += " from teststudent ";
            studentJoinSql += " inner join testarrange t on t.testarrangeid=teststudent.testarrangeid ";
            studentJoinSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            studentJoinSql += searchJoinSql;
            studentJoinSql += " " + joinSQL + " ";//连表查询
            // The pieces go in this order: select list, the two fixed joins, the search joins, the
            // arrangement filter text, the USERService condition, and finally the where clause on
            // the arrangement parameter.
            studentJoinSql += " " + searchSql + " ";//连表查询条件
            studentSql += studentJoinSql;
            studentSql += searchWhereSQL;//查询条件
            studentSql += " where t.testarrangeid=@testarrangeid ";
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, studentSql, new DbParameter[] { helper.MakeInParam("testarrangeid", testarrangeID) });

            List<TestStudent> students = new List<TestStudent>();
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent student = new TestStudent();
                student.TestArrangeID = testarrangeID;
                student.TestArrangeName = dr["testarrangename"].ToString();
                student.PaperID = Convert.ToInt32(dr["paperid"]);
                student.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                student.UserName = dr["name"].ToString();
                student.ChineseName = dr["chinesename"].ToString();
                student.UserCode = dr["UserCode"].ToString();
                student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(dr["TotalProblems"], 0));
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(dr["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(dr["Position"], "").ToString();
                student.CurPosition = DBUtil.DB2Value(dr["CurPosition"], "").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(dr["loginTimes"], 0));
                student.Status = DBUtil.DB2Value(dr["status"], "未登录").ToString();
                object loginTime = DBUtil.DB2Value(dr["LoginTime"], null);
                if (loginTime == null)
                {
                    student.LoginTime = null;
                }
                else
                {
                    student.LoginTime = Convert.ToDateTime(loginTime);
                }
                object beginTime = DBUtil.DB2Value(dr["BeginTime"], null);
                if (beginTime == null)
                {
                    student.BeginTime = null;
                }
                else
                {
                    student.BeginTime = Convert.ToDateTime(beginTime);
                }
                object commitTime = DBUtil.DB2Value(dr["CommitTime"], null);
                if (commitTime == null)
                {
                    student.CommitTime = null;
                }
                else
                {
                    student.CommitTime = Convert.ToDateTime(commitTime);
                }
                student.TimeSpell = Convert.ToInt32(Convert.ToDouble(DBUtil.DB2Value(dr["TimeSpell"], 0)));
                student.AllowEnter = Convert.ToInt32(DBUtil.DB2Value(dr["AllowEnter"], 0));
                student.AddTime = Convert.ToInt32(DBUtil.DB2Value(dr["AddTime"], 0));
                student.LastUpdated = Convert.ToDateTime(dr["lastupdated"]);
                student.UseClient = DBUtil.DB2Value(dr["useClient"], string.Empty).ToString();
                student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(dr["CommitStatus"], 0));
                if (loadPrivatePaper)
                {
                    // HasPrivatePaper falls back to 0, and PrivatePaperProblems is copied as
                    // stored text in this overload, with no decompression.
                    student.HasPrivatePaper = Convert.ToInt32(DBUtil.DB2Value(dr["HasPrivatePaper"], 0)); 
                    student.PrivatePaperProblems = DBUtil.DB2Value(dr["PrivatePaperProblems"], string.Empty).ToString();
                }
                students.Add(student);
            }
            return students;
        }

        /// <summary>
        /// 获取考试学生列表
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int arrangeid, bool loadPrivatePaper)
        {
            string sql = "select ts.studentuserid,ts.TotalProblems,ts.FinishedProblems,ts.Position,ts.CurPosition,ts.loginTimes,ts.LoginTime"
                + ",ts.BeginTime,ts.CommitTime,ts.CommitStatus,ts.status,ts.LastUpdated,ts.UseClient,ts.TimeSpell,ts.ServerName,ts.AllowEnter,ts.AddTime,ts.RegStatus";
            sql += " ,t.paperid,t.testarrangename ,u.ChineseName,u.Name,u.UserCode ";
            // HasPrivatePaper is always selected, but it is copied into the model only when
            // loadPrivatePaper is true. Otherwise it keeps the model's default.
            sql += ",ts.HasPrivatePaper ";
            if (loadPrivatePaper)
            {
                // PrivatePaper holds compressed bytes. ProblemIDs and PrivatePaperSN come with it,
                // and all three are needed only when the caller loads private papers.
                sql += ",ts.PrivatePaper,ts.ProblemIDs,ts.PrivatePaperSN ";
            }
            sql += ",ts.ExamTimes,ts.MaxScore ";
            sql += " from teststudent ts ";
            sql += " inner join testarrange t on t.testarrangeid=ts.testarrangeid ";
            sql += " inner join userinfo u on u.userid=ts.studentuserid ";
            sql += " where t.testarrangeid=@testarrangeid ";
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeid) });

            List<TestStudent> students = new List<TestStudent>();
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent student = new TestStudent();
                student.TestArrangeID = arrangeid;
                student.TestArrangeName = dr["testarrangename"].ToString();
                student.PaperID = Convert.ToInt32(dr["paperid"]);
                student.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                student.UserName = dr["name"].ToString();
                student.ChineseName = dr["chinesename"].ToString();
                student.UserCode = dr["UserCode"].ToString();
                student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(dr["TotalProblems"], 0));
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(dr["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(dr["Position"], "").ToString();
                student.CurPosition = DBUtil.DB2Value(dr["CurPosition"], "").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(dr["loginTimes"], 0));
                student.Status = DBUtil.DB2Value(dr["status"], "未登录").ToString();
                student.ServerName = DBUtil.DB2Value(dr["ServerName"], "").ToString();
                object loginTime = DBUtil.DB2Value(dr["LoginTime"], null);
                if (loginTime == null)
                {
                    student.LoginTime = null;
                }
                else
                {
                    student.LoginTime = Convert.ToDateTime(loginTime);
                }
                object beginTime = DBUtil.DB2Value(dr["BeginTime"], null);
                if (beginTime == null)
                {
                    student.BeginTime = null;
                }
                else
                {
                    student.BeginTime = Convert.ToDateTime(beginTime);
                }
                object commitTime = DBUtil.DB2Value(dr["CommitTime"], null);
                if (commitTime == null)
                {
                    student.CommitTime = null;
                }
                else
                {
                    student.CommitTime = Convert.ToDateTime(commitTime);
                }
                student.TimeSpell = Convert.ToInt32(Convert.ToDouble(DBUtil.DB2Value(dr["TimeSpell"], 0)));
                student.AllowEnter = Convert.ToInt32(DBUtil.DB2Value(dr["AllowEnter"], 0));
                student.AddTime = Convert.ToInt32(DBUtil.DB2Value(dr["AddTime"], 0));
                student.LastUpdated = Convert.ToDateTime(dr["lastupdated"]);
                student.UseClient = DBUtil.DB2Value(dr["useClient"], string.Empty).ToString();
                student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(dr["CommitStatus"], 0));
                if (loadPrivatePaper)
                {
                    student.HasPrivatePaper = Convert.ToInt32(DBUtil.DB2Value(dr["HasPrivatePaper"], 0));
                    // The blob is decompressed only when it is not DBNull. A student without a
                    // private paper keeps the model's default PrivatePaperProblems instead of
                    // failing on the byte[] cast.
                    if (!DBNull.Value.Equals(dr["PrivatePaper"]))
                    {
                        student.PrivatePaperProblems = Common.Util.UnCompress((byte[])dr["PrivatePaper"]);
                    }
                    student.ProblemOrder = DBUtil.DB2Value(dr["ProblemIDs"], string.Empty).ToString();

                    student.PrivatePaperSN = DBUtil.DB2Value(dr["PrivatePaperSN"], string.Empty).ToString();
                }

                // ExamTimes loaded here is only a first value. The answer-sheet pass below
                // overwrites it with the number of matching sheets for every student whose lookup
                // succeeds.
                student.ExamTimes = Convert.ToInt32(DBUtil.DB2Value(dr["ExamTimes"], 0));
                student.MaxScore = Convert.ToDouble(DBUtil.DB2Value(dr["MaxScore"], 0));
                student.RegStatus = Convert.ToInt32(DBUtil.DB2Value(dr["RegStatus"], 0));
                students.Add(student);

            }

            // All answer sheets for the arrangement's paper come back in one query and are matched
            // to students in memory. This avoids one query per student.
            string answerSheetSql = "select v.* from View_Answersheet v where paperid = " +
                " (select paperid from testarrange where testarrangeid=@arrangeID)";
            DataTable answerSheets = new DataTable();
            helper.Fill(answerSheets, answerSheetSql, new DbParameter[] { helper.MakeInParam("arrangeID", arrangeid) });
            foreach (TestStudent student in students)
            {
                try
                {
                    // DataTable.Select takes an expression string, so single quotes in the user
                    // name are doubled to keep the literal valid. For example, ab'c becomes
                    // studentid='ab''c'.
                    string filter = "studentid='" + student.UserName.Replace("'", "''") + "'";
                    DataRow[] rows = answerSheets.Select(filter);
                    // ExamTimes becomes the number of sheets found, and Score becomes the highest
                    // sheet score. For sheets scoring 60, 85 and 72, ExamTimes is 3 and Score is
                    // 85. With no sheets, both are 0. Because score starts at 0, negative scores
                    // also give 0.
                    student.ExamTimes = rows.Length;
                    double score = 0;
                    foreach (DataRow row in rows)
                    {
                        double scoreRow = Convert.ToDouble(row["score"]);
                        if (scoreRow > score)
                            score = scoreRow;
                    }
                    student.Score = score;
                }
                catch (Exception ex)
                {
                    // A failure for one student is logged and the loop moves on. That student
                    // keeps whatever values were set before the exception, and the rest are still
                    // processed.
                    Logger.Log(Logger.LEVEL.ERROR, "ExamControlService.GetTestStudentList", ex.Message + ex.StackTrace);

                }

            }

            return students;
        }

        /// <summary>
        /// 获取考试学生列表
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentList(int arrangeid, string serverurl)
        {
            string sql = "select userinfo.chinesename,userinfo.name,teststudent.studentuserid,teststudent.FinishedProblems,teststudent.Position,teststudent.CurPosition,teststudent.loginTimes,teststudent.LoginTime"
                + ",teststudent.BeginTime,teststudent.CommitTime,teststudent.status,testarrange.paperid,testarrange.testarrangename ";
            sql += " ,teststudent.LastUpdated,teststudent.UseClient,teststudent.CommitStatus ";
            sql += " from teststudent ";
            sql += " inner join testarrange on teststudent.testarrangeid=testarrange.testarrangeid ";
            sql += " inner join userinfo on userinfo.userid=teststudent.studentuserid where testarrange.testarrangeid=@testarrangeid ";
            // Keeps students on this server, students with no server yet, and students whose
            // status is '已交卷' no matter which server they used.
            sql += " and (teststudent.servername=@servername or teststudent.servername is null or teststudent.status='已交卷')  ";
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            // A null server address is bound as an empty string. Then only rows with an empty or
            // NULL servername, or already committed rows, match.
            helper.Fill(dt, sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeid), helper.MakeInParam("servername", serverurl ?? string.Empty) });

            List<TestStudent> students = new List<TestStudent>();
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent student = new TestStudent();
                // TestArrangeID, UserCode and TotalProblems are not set by this overload and keep
                // the model's defaults.
                student.ChineseName = dr["chinesename"].ToString();
                student.TestArrangeName = dr["testarrangename"].ToString();
                student.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                student.UserName = dr["name"].ToString();
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(dr["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(dr["Position"], "").ToString();
                student.CurPosition = DBUtil.DB2Value(dr["CurPosition"], "").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(dr["loginTimes"], 0));
                student.Status = DBUtil.DB2Value(dr["status"], "未登录").ToString();
                object loginTime = DBUtil.DB2Value(dr["LoginTime"], null);
                if (loginTime == null)
                {
                    student.LoginTime = null;
                }
                else
                {
                    student.LoginTime = Convert.ToDateTime(loginTime);
                }
                object beginTime = DBUtil.DB2Value(dr["BeginTime"], null);
                if (beginTime == null)
                {
                    student.BeginTime = null;
                }
                else
                {
                    student.BeginTime = Convert.ToDateTime(beginTime);
                }
                object commitTime = DBUtil.DB2Value(dr["CommitTime"], null);
                if (commitTime == null)
                {
                    student.CommitTime = null;
                }
                else
                {
                    student.CommitTime = Convert.ToDateTime(commitTime);
                }
                student.PaperID = Convert.ToInt32(dr["paperid"]);
                student.LastUpdated = Convert.ToDateTime(dr["lastupdated"]);
                student.UseClient = DBUtil.DB2Value(dr["useClient"], string.Empty).ToString();
                student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(dr["CommitStatus"], 0));
                students.Add(student);
            }
            return students;
        }

        /// <summary>
        /// 根据paperid获取考生信息
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<TestStudent> GetTestStudentByPaperidList(int paperid,Dictionary<string, string> searchParams)
        {
            string searchSql = string.Empty;
            string searchJoinSql = string.Empty;
            string joinSQL = string.Empty;
            string searchWhereSQL = string.Empty;
            List<int> gridColumnField = new List<int>();
            int gridID = 0;
            // Each known search key adds to one of three text fragments: name and score filters go
            // to searchSql, group membership to searchJoinSql, and custom user fields to joinSQL
            // plus searchWhereSQL. Unknown keys are ignored.
            foreach (KeyValuePair<string, string> param in searchParams)
            {
                if (param.Key == "trueName")
                {
                    string strParam = param.Value;
                    // Quotes are doubled so the value fits inside the SQL string literal. The
                    // value is wrapped in % on both sides for a substring match, so "li" matches
                    // any name containing li.
                    strParam = strParam.Replace("'", "''");
                    searchSql += " and u.chinesename like '%" + strParam + "%' ";
                }
                else if (param.Key == "userName")
                {
                    string strParam = param.Value;
                    strParam = strParam.Replace("'", "''");
                    searchSql += " and u.name like '%" + strParam + "%' ";
                }
                else if (param.Key == "userCode")
                {
                    string strParam = param.Value;
                    strParam = strParam.Replace("'", "''");
                    searchSql += " and u.usercode like '%" + strParam + "%' ";
                }
                else if (param.Key == "beginScore")
                {
                    searchSql += " and answersheet.score>=" + Convert.ToDouble(param.Value) + " ";
                }
                else if (param.Key == "endScore")
                {
                    searchSql += " and answersheet.score<" + Convert.ToDouble(param.Value) + " ";
                }
                else if (param.Key == "arrangeID")
                {
                    int arrangeValue;
                    if (int.TryParse(param.Value, out arrangeValue))
                    {
                        searchSql += " and teststudent.testarrangeid=" + arrangeValue + " ";
                    }
                }
                else if (param.Key == "userGroupID")
                {
                    int userGroupID = int.MinValue;
                    if (Int32.TryParse(param.Value, out userGroupID))
                    {
                        // Despite its name, this fragment is a where condition beginning with "
                        // and". It is placed after the where keyword, not among the joins.
                        searchJoinSql += " and teststudent.studentuserid in ";
                        searchJoinSql += "(select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                else if (param.Key.Length >= "field_".Length && param.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    gridID = Convert.ToInt32(param.Key.Substring("field_".Length));
                    gridColumnField.Add(gridID);
                    joinSQL += " inner join userDetails ud" + gridID + " on u.userid=ud" + gridID + ".userid and ud" + gridID + ".FieldID=" + gridID + " ";
                    searchWhereSQL += " and ud" + gridID + ".value='" + param.Value.Replace("'", "''") + "' ";
                }
                else if (param.Key.Length >= "beginfield_".Length && param.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    gridID = Convert.ToInt32(param.Key.Substring("beginfield_".Length));
                    // gridColumnField records which N already has a udN join. A begin and end
                    // bound on the same field share one alias. For example, beginfield_7 = A and
                    // endfield_7 = M give one join and the text range ud7.value between A and M.
                    if (!gridColumnField.Contains(gridID))
                    {
                        gridColumnField.Add(gridID);
                        joinSQL += " inner join userDetails ud" + gridID + " on u.userid=ud" + gridID + ".userid and ud" + gridID + ".FieldID=" + gridID + " ";
                    }
                    searchWhereSQL += " and ud" + gridID + ".value>='" + param.Value.Replace("'", "''") + "' ";
                }
                else if (param.Key.Length >= "endfield_".Length && param.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    gridID = Convert.ToInt32(param.Key.Substring("endfield_".Length));
                    if (!gridColumnField.Contains(gridID))
                    {
                        gridColumnField.Add(gridID);
                        joinSQL += " inner join userDetails ud" + gridID + " on u.userid=ud" + gridID + ".userid and ud" + gridID + ".FieldID=" + gridID + " ";
                    }
                    searchWhereSQL += " and ud" + gridID + ".value<='" + param.Value.Replace("'", "''") + "' ";
                }
            }
            string sql = "select u.chinesename,u.name,u.userCode,teststudent.studentuserid,teststudent.FinishedProblems,teststudent.Position,teststudent.CurPosition,teststudent.loginTimes,teststudent.LoginTime";
            sql += ",teststudent.BeginTime,teststudent.CommitTime,teststudent.status,testarrange.paperid,testarrange.testarrangename from teststudent ";
            sql += " inner join testarrange on teststudent.testarrangeid=testarrange.testarrangeid ";
            sql += " inner join userinfo u on u.userid=teststudent.studentuserid  ";
            // The left join gives one result row per answer sheet. A student with two sheets for
            // the paper appears twice. A student with none appears once with NULL scores and is
            // then dropped by any score condition.
            sql += " left join answersheet on u.name=answersheet.studentid and answersheet.paperid=teststudent.paperid ";
            sql += joinSQL;
            // Every fragment starts with " and", so they must follow this where clause. They are
            // added in this order: group, name and score, then field conditions.
            sql += " where teststudent.paperid=@paperid ";
            sql += " " + searchJoinSql + " ";
            sql += " " + searchSql + " ";
            sql += " " + searchWhereSQL + " ";
            
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, sql, new DbParameter[] { helper.MakeInParam("paperid", paperid) });

            List<TestStudent> students = new List<TestStudent>();
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent student = new TestStudent();
                student.ChineseName = dr["chinesename"].ToString();
                student.TestArrangeName = dr["testarrangename"].ToString();
                student.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                student.UserName = dr["name"].ToString();
                student.UserCode = dr["userCode"].ToString();
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(dr["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(dr["Position"], "").ToString();
                student.CurPosition = DBUtil.DB2Value(dr["CurPosition"], "").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(dr["loginTimes"], 0));
                student.Status = DBUtil.DB2Value(dr["status"], "未登录").ToString();
                object loginTime = DBUtil.DB2Value(dr["LoginTime"], null);
                if (loginTime == null)
                {
                    student.LoginTime = null;
                }
                else
                {
                    student.LoginTime = Convert.ToDateTime(loginTime);
                }
                object beginTime = DBUtil.DB2Value(dr["BeginTime"], null);
                if (beginTime == null)
                {
                    student.BeginTime = null;
                }
                else
                {
                    student.BeginTime = Convert.ToDateTime(beginTime);
                }
                object commitTime = DBUtil.DB2Value(dr["CommitTime"], null);
                if (commitTime == null)
                {
                    student.CommitTime = null;
                }
                else
                {
                    student.CommitTime = Convert.ToDateTime(commitTime);
                }
                student.PaperID = Convert.ToInt32(dr["paperid"]);
                students.Add(student);
            }
            return students;
        }

        /// <summary>
        /// 获取考试安排的考试消息
        /// </summary>
        /// <param name="arrangeid"></param>
        /// <returns>DataTable</returns>
        public static DataTable GetExamMessage(int arrangeid)
        {
            // Returns the raw ExamMessage rows with all columns, unmapped, for callers that work
            // with the DataTable directly.
            string sql = "select * from ExamMessage where testarrangeid=@testarrangeid";

            DataTable exameMessage = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(exameMessage, sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeid) });
            return exameMessage;

        }

        public static List<ExamMessage> GetExamMessageByTestArrangeID(int arrangeID)
        {
            // Reads with nolock, so uncommitted rows can be seen. The inner join keeps only
            // messages that have an ExamLog entry with the same EventID. Newest events come first.
            string selectSQL = @"SELECT m.EventID,m.PaperID,m.TestArrangeID,m.TeacherUserID,m.StudentUserID,m.Type,m.Message,m.Response,m.ResponseExt,l.EventTime,l.EventInfo FROM ExamMessage as m with(nolock)
inner join ExamLog as l with(nolock) on m.EventID=l.EventID where m.TestArrangeID=@testarrangeid order by m.EventID desc";
            List<ExamMessage> result = new List<ExamMessage>();
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, selectSQL, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeID) });
            
            foreach (DataRow dr in dt.Rows)
            {
                ExamMessage em = new ExamMessage();
                // The id columns are parsed from text, so each must be non-NULL. A NULL gives an
                // empty string, and int.Parse throws.
                em.EventID = int.Parse(dr["EventID"].ToString());
                em.PaperID = int.Parse(dr["PaperID"].ToString());
                em.TestArrangeID = int.Parse(dr["TestArrangeID"].ToString());
                em.TeacherUserID = int.Parse(dr["TeacherUserID"].ToString());
                em.StudentUserID = int.Parse(dr["StudentUserID"].ToString());
                em.Type = dr["Type"].ToString();
                em.Message = DBUtil.DB2Value(dr["Message"], "").ToString();
                // Response falls back to "0" for NULL, and an empty string is also mapped to "0".
                // Any other non-numeric text still makes Convert.ToInt32 throw.
                string response = DBUtil.DB2Value(dr["Response"], "0").ToString();
                if (string.IsNullOrEmpty(response))
                {
                    response = "0";
                }
                em.Response = Convert.ToInt32(response);
                em.ResponseExt = DBUtil.DB2Value(dr["ResponseExt"], "").ToString();
                em.EventTime = Convert.ToDateTime(dr["EventTime"]);
                em.EventInfo = dr["EventInfo"].ToString();
                result.Add(em);


            }
            
            return result;
        }

        [Obsolete]
        //获取名字对应的编号
        public static String GetUserIDs(String names)
        {
            // Null or empty input returns an empty string without querying the database.
            if (String.IsNullOrEmpty(names))
            {
                return String.Empty;
            }

            // The whole argument is compared as one value against both login name and Chinese
            // name. It is not split into a list. Matching ids are joined with commas, for example
            // 12 and 37 become "12,37".
            string sql = "select userid from userinfo where name=@name or chinesename=@name";
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, sql, new DbParameter[] { helper.MakeInParam("name", names) });
            string result = string.Empty;
            foreach (DataRow dr in dt.Rows)
            {
                result += dr["userid"].ToString() + ",";
            }
            return result.TrimEnd(new char[]{','});
        }
        /// <summary>
        /// 获取最近的learnerProcess数据
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentID"></param>
        /// <returns>ExamMessage</returns>
        public static ExamMessage GetResponseExt(int arrangeID,int studentID)
        {
            // Picks the newest message of type 'GetProccessList' for this student and arrangement,
            // by highest EventID. Returns null when none exists.
            string sql = "select top 1 EventID,PaperID,testArrangeID,teacherUserID,StudentUserID,Type,Message,Response,ResponseExt from exammessage where testarrangeid=@testarrangeid and studentuserid=@studentuserid and Type='GetProccessList'  order by eventID desc";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
                               {
                                    helper.MakeInParam("testarrangeid",arrangeID),
                                    helper.MakeInParam("studentuserid",studentID)
                               };
            using (IDataReader reader = helper.ExecuteReader(sql, param))
            {
                if (reader.Read())
                {
                    ExamMessage eM = new ExamMessage();
                    eM.EventID = Convert.ToInt32(reader["EventID"]);
                    eM.PaperID = Convert.ToInt32(reader["PaperID"]);
                    eM.TestArrangeID = Convert.ToInt32(reader["testArrangeID"]);
                    eM.TeacherUserID = Convert.ToInt32(reader["teacherUserID"]);
                    // Convert.ToString turns DBNull into an empty string, so NULL Type, Message or
                    // ResponseExt come out as "". StudentUserID is not copied into the result.
                    eM.Type = Convert.ToString(reader["Type"]);
                    eM.Message = Convert.ToString(reader["Message"]);
                    eM.Response = Convert.ToInt32(DBUtil.DB2Value(reader["Response"], 0));
                    eM.ResponseExt = Convert.ToString(reader["ResponseExt"]);
                    reader.Close();
                    reader.Dispose();
                    return eM;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }
        /// <summary>
        /// 检查约考密码并返回相关的User对象
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static USERINFO CheckTestPassword(int paperID,string sUserName, string sPassword)
        {
            // The student must be on the paper under this login name with a matching TestPassword,
            // compared in SQL.
            string sql = "select StudentUserID from TestStudent ts inner join UserInfo u on ts.StudentUserID=u.UserID where paperID=@paperid and u.name=@username and TestPassword=@password";
            IDBHelper helper = DBUtil.GetInstance();
            object studentUserID = helper.ExecuteScalar(sql, new DbParameter[] 
                               {   
                                   helper.MakeInParam("paperid",paperID),
                                   helper.MakeInParam("username",sUserName),
                                   helper.MakeInParam("password",sPassword)
                               });
            int userID = 0;
            // When nothing matches, the helper's scalar result is null rather than DBNull. That
            // null passes this check, and Convert.ToInt32(null) gives 0, so USERService.GetUser is
            // called with 0. A DBNull result also leaves userID at 0.
            if (!DBNull.Value.Equals(studentUserID))
            {
                userID = Convert.ToInt32(studentUserID);
            }
            return USERService.GetUser(userID);
        }

        /// <summary>
        /// 使用userID检查约考密码并返回相关的User对象
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public static USERINFO CheckTestPassword(int paperID, int userID, string sPassword)
        {
            string sql = "select StudentUserID from TestStudent ts inner join UserInfo u on ts.StudentUserID=u.UserID where paperID=@paperid and u.userID=@userID and TestPassword=@password";
            IDBHelper helper = DBUtil.GetInstance();
            object studentUserID = helper.ExecuteScalar(sql, new DbParameter[] 
                               {   
                                   helper.MakeInParam("paperid",paperID),
                                   helper.MakeInParam("userID",userID),
                                   helper.MakeInParam("password",sPassword)
                               });

            // Here userID starts as the caller's id. A DBNull result keeps that id. A matched row
            // or a null result from the helper replaces it, with null becoming 0 through
            // Convert.ToInt32.
            if (!DBNull.Value.Equals(studentUserID))
            {
                userID = Convert.ToInt32(studentUserID);
            }
            return USERService.GetUser(userID);
        }
        /// <summary>
        /// 考试后更新考试时间
        /// </summary>
        /// <param name="arrangeID"></param>
        public static bool UpdateTestArrangeTimeAndAlredy(int arrangeID)
        {
            // The end time is written as text from the application's clock, using
            // DateTime.ToString under the current culture. The getdate() stamps elsewhere use the
            // database clock instead. alreadytest is set to 1 in the same statement.
            string sql = "update testarrange set testendtime='" + DateTime.Now + "',alreadytest=1 where testarrangeid=@testarrangeid";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeID) }) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取学生首次登录时间
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static DateTime? GetStudentFirstLoginTime(int arrangeID, int studentUserID)
        {
            // The id is put into a LIKE pattern with no wildcards, so StudentuserIDs must equal
            // the id text: '42' matches 42 but not '42,43'. Only login and illegal-position events
            // count, and the earliest EventTime is returned.
            string sql = "select min(EventTime) from examlog where TestArrangeID=@arrangeID and StudentuserIDs like '"+studentUserID.ToString()
                +"' and EventType in ('LoginTest','IllegalPosition')";
            IDBHelper helper = DBUtil.GetInstance();
            object firstLoginTime = helper.ExecuteScalar(sql, new DbParameter[] 
            {
                helper.MakeInParam("arrangeID",arrangeID)
            });
            DateTime? result = null;
            // min over no matching events returns NULL, which comes back as DBNull, so the result
            // stays null. Callers get null when the student never logged in.
            if (!DBNull.Value.Equals(firstLoginTime))
            {
                result = Convert.ToDateTime(firstLoginTime);
            }
            return result;
        }
        /// <summary>
        /// updateStudent_AllowEnter : 更新允许进入
        /// </summary>
        /// <param name="arrangeID">考试安排编号</param>
        /// <param name="studentUserID">考生编号</param>
        /// <param name="allowEnter">是否允许进入</param>
        /// <returns>是否执行成功</returns>
        public static bool UpdateStudent_AllowEnter(int arrangeID, int studentUserID, int allowEnter)
        {
            // Only AllowEnter changes. Any integer is stored as given, with no range check.
            string sql = "update teststudent set AllowEnter=@allowEnter where testarrangeid=@arrangeID and studentuserid=@studentUserID";
            
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                helper.MakeInParam("arrangeID",arrangeID),
                helper.MakeInParam("studentUserID",studentUserID),
                helper.MakeInParam("allowEnter",allowEnter)
            };
            int affectedRows = helper.ExecuteNonQuery(sql, param);
            if (affectedRows > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// updateStudent_AddTime : 增时操作
        /// </summary>
        /// <param name="arrangeID">考试安排编号</param>
        /// <param name="studentUserID">学生用户编号</param>
        /// <param name="addTime">增加时间（单位：分钟）</param>
        /// <returns>是否执行成功</returns>
        public static bool UpdateStudent_AddTime(int arrangeID, int studentUserID, int addTime)
        {
            // Extra minutes add to the stored total, with NULL read as 0. A stored 10 plus addTime
            // 5 gives 15. A negative addTime takes time off.
            string sql = " update teststudent set AddTime=@addtime+isnull(addtime,0) ";
            sql += " where testarrangeid=@arrangeID and studentuserid=@studentUserID ";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                helper.MakeInParam("arrangeID",arrangeID),
                helper.MakeInParam("studentUserID",studentUserID),
                helper.MakeInParam("addTime",addTime)
            };
            int affectedRows = helper.ExecuteNonQuery(sql, param);
            if (affectedRows > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新考生已完成项数
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <param name="finishedProblems"></param>
        /// <returns></returns>
        public static bool UpdateStudent_FinishedProblems_TimeSpell(int arrangeID, int studentUserID, int finishedProblems, int timespell)
        {
            // Writes the progress count and time spent in one statement and stamps LastUpdated
            // with the database clock.
            string sql = "Update TestStudent set FinishedProblems=@finishedProblems,TimeSpell=@timespell, LastUpdated=getdate() where TestArrangeID=@arrangeID and StudentUserID=@studentUserID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("studentUserID",studentUserID),
                idb.MakeInParam("finishedProblems",finishedProblems),
                idb.MakeInParam("timespell",timespell)
            };
            int result = idb.ExecuteNonQuery(sql, param);
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取学生当次考试已考次数
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetAlreadyExamTimes(int arrangeID, int userID)
        {
            int result = 0;
            // Past attempts are counted from Answersheet_History and the current one from
            // Answersheet. Both are linked to the student through userinfo.name and to the
            // arrangement through TestStudent's paper. Two history rows and one current row give
            // 3.
            string sql = "select count(*) from Answersheet_History an inner join USERINFO u on u.name=an.studentid inner join Teststudent ts on ts.Studentuserid=u.userid and ts.paperid=an.paperid ";
            sql += " where ts.TestArrangeID=@arrangeID and ts.StudentUserID=@userID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("userID",userID)
            };
            object examCount = idb.ExecuteScalar(sql, param);
            if (!DBNull.Value.Equals(examCount))
            {
                result = Convert.ToInt32(examCount);
            }
            sql = "select count(*) from Answersheet an inner join USERINFO u on u.name=an.studentid inner join Teststudent ts on ts.Studentuserid=u.userid and ts.paperid=an.paperid ";
            sql += " where ts.TestArrangeID=@arrangeID and ts.StudentUserID=@userID";
            param = new DbParameter[] 
            {
                idb.MakeInParam("arrangeID",arrangeID),
                idb.MakeInParam("userID",userID)
            };
            examCount = idb.ExecuteScalar(sql, param);
            // count(*) always returns a number, so this second scalar needs no DBNull check before
            // conversion.
            result += Convert.ToInt32(examCount);
            return result;
        }

        /// <summary>
        /// 清除考试消息
        /// </summary>
        /// <returns></returns>
        public static bool DelExamMessage(int arrangeid)
        {
            // Removes every message for the arrangement. Returns false when there was nothing to
            // delete.
            string sql = "delete  ExamMessage where testarrangeid=@testarrangeid";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeid) }) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 清除考试日志
        /// </summary>
        /// <returns></returns>
        public static bool DelExamLog(int arrangeid)
        {
            // Removes every log entry for the arrangement. Like DelExamMessage, it returns false
            // when there was nothing to delete.
            string sql = "delete  ExamLog where testarrangeid=@testarrangeid";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] { helper.MakeInParam("testarrangeid", arrangeid) }) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// SaveStudentExamSwitch
        /// </summary>
        /// <param name="arrangeid">arrangeid</param>
        /// <param name="userid">userid</param>
        /// <param name="times">times</param>
        /// <returns></returns>
        [Obsolete]
        public static bool SaveStudentExamSwitch(int arrangeid, int userid, int times)
        {
            IDBHelper idb = DBUtil.GetInstance();
            // Insert-or-update on one row per user and arrangement. The first call inserts times 1
            // and totalTimes 1 and ignores the times argument. Later calls set times to the
            // argument and add one to totalTimes: a second call with 3 gives times 3 and
            // totalTimes 2.
            string sql = " if not exists(select 1 from [StudentExamSwitch] where UserID = @UserID and ArrangeID = @ArrangeID)\n";
            sql += " insert into [StudentExamSwitch](UserID, ArrangeID, times, totalTimes) values(@UserID,@ArrangeID,1,1) ";
            sql += " else\n";
            sql += " update [StudentExamSwitch] set [times]=@times,totalTimes=(totalTimes+1) where UserID = @UserID and ArrangeID = @ArrangeID ";
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("ArrangeID",arrangeid),
                idb.MakeInParam("UserID",userid),
                idb.MakeInParam("times",times)
            };
            if (idb.ExecuteNonQuery(sql, param) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 更新切屏次数
        /// </summary>
        /// <param name="arrangeid">arrangeid</param>
        /// <param name="userid">userid</param>
        /// <param name="times">times</param>
        /// <returns></returns>
        [Obsolete]
        public static bool UpdateStudentSwitchTimes(int arrangeid,int userid, int times)
        {
            string sql = "update [StudentExamSwitch] set [times]=@times where  ArrangeID = @ArrangeID ";
            // A userid of 0 or less leaves off the user filter, so the switch count is set for
            // every student in the arrangement. @UserID is always bound, even when the SQL does
            // not use it.
            if (userid > 0)
            {
                sql += " and UserID = @UserID ";
            }
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("ArrangeID",arrangeid),
                idb.MakeInParam("UserID",userid),
                idb.MakeInParam("times",times)
            };
            if (idb.ExecuteNonQuery(sql, param) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取切屏次数字典
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetArrangeSwitchTimes(int arrangeID)
        {
            string sql = "select userID,Times from StudentExamSwitch where  ArrangeID = @arrangeID";
            IDBHelper idb = DBUtil.GetInstance();
            Dictionary<int, int> result = new Dictionary<int, int>();
            DataTable dt = new DataTable();
            idb.Fill(dt, sql, new DbParameter[] { idb.MakeInParam("arrangeID", arrangeID) });
            foreach (DataRow row in dt.Rows)
            {
                int userID = Convert.ToInt32(row["userID"]);
                // If a user has more than one row, the first one read is kept and the rest are
                // skipped, so Dictionary.Add never meets a duplicate key.
                if (!result.ContainsKey(userID))
                {
                    result.Add(userID, Convert.ToInt32(row["Times"]));
                }
            }
            return result;
        }

        /// <summary>
        /// 获取考生当前的切屏次数。
        /// 无记录时返回0。
        /// </summary>
        /// <param name="arrangeid">考试安排</param>
        /// <param name="userid">考生</param>
        /// <returns>切屏次数</returns>
        [Obsolete]
        public static int GetStudentSwitchTimes(int arrangeid, int userid)
        {
            string sql = "select times from StudentExamSwitch where UserID = @UserID and ArrangeID = @ArrangeID";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("UserID",userid),
                idb.MakeInParam("ArrangeID",arrangeid)
            };
            using (IDataReader reader = idb.ExecuteReader(sql, param))
            {
                // Reads the first matching row. When the user has no switch row for the
                // arrangement, it returns 0.
                if (reader.Read())
                {
                    int times = Convert.ToInt32(reader["times"]);
                    reader.Close();
                    reader.Dispose();
                    return times;
                }
                reader.Close();
                reader.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// 保存考试切屏记录
        /// </summary>
        /// <param name="arrangeid">考试安排ID</param>
        /// <param name="userid">用户ID</param>
        /// <returns></returns>
        public static bool SaveExamSwitchRecord(int arrangeid, int userid)
        {
            IDBHelper idb = DBUtil.GetInstance();
            // Adds one row per screen-switch event. The running count is not stored;
            // GetSwitchRecordCount counts these rows.
            string sql = " insert into [ExamSwitchRecord](arrangeID,userID) values(@arrangeID,@userID) ";
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("arrangeID",arrangeid),
                idb.MakeInParam("userID",userid)
            };
            if (idb.ExecuteNonQuery(sql, param) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 清除切屏信息
        /// </summary>
        /// <param name="arrangeid">考试安排ID</param>
        /// <param name="userid">用户ID</param>
        /// <returns>是否执行成功</returns>
        public static bool ClearSwitchRecord(int arrangeid, int userid)
        {
            // Clearing is a soft delete. Rows get deleteFlag = 1 and stay in the table, but
            // GetSwitchRecordCount counts only rows with deleteFlag = 0. A userid of 0 or less
            // clears the whole arrangement.
            string sql = "update [ExamSwitchRecord] set deleteFlag = 1 where  arrangeID = @arrangeID ";
            if (userid > 0)
            {
                sql += " and userID = @userID ";
            }
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("arrangeID",arrangeid),
                idb.MakeInParam("userID",userid)
            };
            if (idb.ExecuteNonQuery(sql, param) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取切屏次数
        /// </summary>
        /// <param name="arrangeid">考试安排ID</param>
        /// <param name="userid">用户ID</param>
        /// <returns>执行结果</returns>
        public static int GetSwitchRecordCount(int arrangeid, int userid)
        {
            // count(1) returns one row even when there are no records, so the result is 0 through
            // the count itself. The fallback return below the read is reached only if the reader
            // yields no row.
            string sql = "select count(1) as times from ExamSwitchRecord where arrangeID = @arrangeID and userID = @userID and deleteFlag = 0 ";
            IDBHelper idb = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[] 
            {
                idb.MakeInParam("userID",userid),
                idb.MakeInParam("arrangeID",arrangeid)
            };
            using (IDataReader reader = idb.ExecuteReader(sql, param))
            {
                if (reader.Read())
                {
                    int times = Convert.ToInt32(reader["times"]);
                    reader.Close();
                    reader.Dispose();
                    return times;
                }
                reader.Close();
                reader.Dispose();
                return 0;
            }
        }
    }
}
