/*
 * Reads and writes the students enrolled in exam arrangements, stored in the teststudent table,
 * along with the userinfo, ExamInvigilator, answer-sheet and result tables that hang off it. No
 * method keeps state in the class. Each method that touches the database gets an IDBHelper from
 * DBUtil.GetInstance, builds SQL text with named parameters, and maps DataTable rows or
 * IDataReader records into UserStudentsInfo, USERINFO or TestStudent objects. Paged lookups pair a
 * "top limit ... not in (top start ...)" page query with a separate count query that carries the
 * same filters. Private papers are written compressed to PrivatePaper and read back through
 * UnCompress, with PrivatePaperProblems as the fallback. The delete methods copy rows into history
 * tables before removing them.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using Nature.Model;
using Nature.DAL.Util;
using Nature.Common;
using System.Data.Common;

namespace Nature.DAL
{
    /// <summary>
    /// Some methods address a teststudent row by testarrangeid plus studentuserid, and others by
    /// paperid plus studentuserid. When changing a query, keep the key pair that its callers pass
    /// in, since the two are not interchangeable in the SQL.
    /// </summary>
    public class TestPaperStudentsService
    {
        /// <summary>
        /// 查找在指定考试安排中的学生表。
        /// </summary>
        /// <param name="TestArrangeId"></param>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId)
        {
           
                // The inner join to userinfo drops any teststudent row whose studentuserid has no
                // matching user. Rows come newest enrolment first, by ts.CreateTime DESC, and the
                // other paged overloads use the same ordering.
                string sql = @"select u.UserID,u.Name,u.UserCode,u.ChineseName,u.Created,u.lastupdated,ts.Position,ts.HasPrivatePaper,ts.TestPassword
                           from teststudent ts inner join userinfo u on ts.studentuserid=u.userid 
                            where testarrangeid=@testarrangeid  order by ts.CreateTime DESC ";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                // Only the arrangement id is bound as a parameter. The rest of the SQL text is
                // fixed, so this overload returns every matching student with no paging.
                DbParameter[] parameter = { helper.MakeInParam("testarrangeid", TestArrangeId) };
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {
                    // The mapping below is repeated in the paged overloads. Column lookups on
                    // DataRow are case-insensitive, which is why upper-case keys such as "USERID"
                    // match the lower-case names in the select list.
                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.USERID = Convert.ToInt32(row["USERID"]);
                    stu.NAME = row["NAME"].ToString();
                    stu.CHINESENAME = row["CHINESENAME"].ToString();
                    // The value is turned into a string before Convert.ToDateTime. A NULL
                    // lastupdated would arrive as an empty string and throw, so this reader needs
                    // the column to be filled for every enrolled user.
                    stu.LASTUPDATED = Convert.ToDateTime(row["LASTUPDATED"].ToString());
                    // UserCode is stored in encrypted form and is returned to callers already
                    // decoded by USERService.DecryptUser.
                    stu.UserCode = USERService.DecryptUser(row["UserCode"].ToString());
                    // DateTime.Now is the fallback handed to DB2Value here. A row with no creation
                    // date therefore shows the time of the read rather than failing.
                    stu.Created = Convert.ToDateTime(DBUtil.DB2Value(row["Created"], DateTime.Now));
                    stu.Position = DBUtil.DB2Value(row["Position"],"").ToString();
                    // HasPrivatePaper is read as a boolean with false as the fallback.
                    // GetTestStudent and its siblings read the same column into an int instead.
                    stu.HasPrivatePaper =Convert.ToBoolean(DBUtil.DB2Value(row["HasPrivatePaper"],false));
                    stu.Password = DBUtil.DB2Value(row["TestPassword"], "").ToString();
                    stuList.Add(stu);
                }
                return stuList;
           
        }

        /// <summary>
        /// 查找在指定考试安排中的学生表。
        /// </summary>
        /// <param name="TestArrangeId"></param>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId,int limit,int start,out int count)
        {
          
                // Paging works as skip-and-take. The outer "top limit" takes rows whose user id is
                // not among the first "start" ids in the same order. For example, limit=20 and
                // start=40 returns rows 41 to 60 by CreateTime DESC. With start=0 the subquery is
                // empty, so the first page is returned.
                string sql = @"select top "+limit+@" u.UserID,u.Name,u.UserCode,u.ChineseName,u.Created,u.lastupdated,ts.Position,ts.HasPrivatePaper,ts.TestPassword
                            from teststudent ts inner join userinfo u on ts.studentuserid = u.userid 
                            where testarrangeid = @testarrangeid
";
                // The subquery repeats the join, the filter and the ORDER BY of the outer query.
                // If the two drift apart, the skipped set and the page no longer line up and rows
                // get repeated or lost.
                sql = sql + " and u.userid not in(select top "+start+@" u.userid from teststudent ts
                            inner join userinfo u on ts.studentuserid = u.userid
                            where testarrangeid = @testarrangeid order by ts.CreateTime DESC) order by ts.CreateTime DESC ";
                // The count ignores limit and start, so count is the total number of matching
                // students. The caller uses it to work out how many pages there are.
                string conutsql = @" select count(*) number from teststudent inner join userinfo on teststudent.studentuserid=userinfo.userid 
                            where testarrangeid=@testarrangeid";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                // The page is filled before the count is run, and each call gets a fresh parameter
                // object. An empty page still sets count.
                helper.Fill(dt, sql, helper.MakeInParam("testarrangeid", TestArrangeId));
                count =Convert.ToInt32( helper.ExecuteScalar(conutsql, helper.MakeInParam("testarrangeid", TestArrangeId)));
                foreach (DataRow row in dt.Rows)
                {
                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.USERID = Convert.ToInt32(row["USERID"]);
                    stu.NAME = row["NAME"].ToString();
                    stu.CHINESENAME = row["CHINESENAME"].ToString();
                    stu.LASTUPDATED = Convert.ToDateTime(row["LASTUPDATED"].ToString());
                    stu.UserCode = USERService.DecryptUser(row["UserCode"].ToString());
                    stu.Created = Convert.ToDateTime(DBUtil.DB2Value(row["Created"], DateTime.Now));
                    stu.Position = DBUtil.DB2Value(row["Position"], "").ToString();
                    stu.HasPrivatePaper = Convert.ToBoolean(DBUtil.DB2Value(row["HasPrivatePaper"], false));
                    stu.Password = DBUtil.DB2Value(row["TestPassword"], "").ToString();
                    stuList.Add(stu);
                }
                return stuList;
           

        }

        /// <summary>
        /// This is the search variant of the paged list. Filters come from searchParams: the
        /// user-level ones are built by USERService.GetSQLSearchUserWhere, and the keys "arrangeID"
        /// and "markState" are handled here. The same fragments go into the page, the skip subquery
        /// and the count, so the total and the pages stay consistent.
        /// </summary>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId, int limit, int start, Dictionary<string, string> searchParams, out int count)
        {
            string userCondition = string.Empty;
            string markCondition = string.Empty;
            string sqlFrom = string.Empty;
            string from = string.Empty;
            List<int> doneArrangeIDs = new List<int>();
            // GetSQLSearchUserWhere returns a WHERE fragment that is appended after the fixed
            // condition, and it sets sqlFrom through its out parameter. sqlFrom is placed right
            // after the join in all three queries.
            from = USERService.GetSQLSearchUserWhere(searchParams,out sqlFrom);

            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                // The value passes through DALUtil.CheckIntArray before it is spliced into the
                // SQL, and it is compared against ts.testarrangeid. It sits alongside the bound
                // @testarrangeid condition; it does not replace it.
                if (kvp.Key == "arrangeID")
                {
                    from = from + " and ts.testarrangeid=" + DALUtil.CheckIntArray(kvp.Value) + " ";
                }            
                else if (kvp.Key == "markState")
                {
                    // The main query defines only the aliases ts and u. The ans alias used here
                    // therefore has to come from the join text placed in sqlFrom.
                    from = from + " and ans.scored=" + DALUtil.CheckIntArray(kvp.Value) + " ";
                }
            }

       
            // limit is concatenated as an int into "top". With limit=0 the page comes back empty,
            // while count is still computed.
            string sqlSearchUsers = " select top " + limit 
                + @" u.UserID,u.Name,u.UserCode,u.ChineseName,u.Created,u.Lastupdated,ts.Position,ts.TestPassword,ts.HasPrivatePaper
                            from teststudent ts inner join userinfo u on ts.studentuserid=u.userid ";
            sqlSearchUsers += sqlFrom;
            sqlSearchUsers += " where testarrangeid=@testarrangeid ";
            sqlSearchUsers += from + userCondition + markCondition;

            // The skip subquery takes the first "start" user ids under the identical filter and
            // ordering. The outer query then excludes them before taking "top limit".
            sqlSearchUsers = sqlSearchUsers + " and u.userid not in(select top " 
                + start + @" u.userid from teststudent ts ";
            sqlSearchUsers = sqlSearchUsers + " inner join userinfo u on ts.studentuserid=u.userid "
                                    + sqlFrom + " where testarrangeid=@testarrangeid " 
                                    + from + userCondition + markCondition + " order by ts.CreateTime DESC) order by ts.CreateTime DESC ";

            // The count uses the same joins and filters as the page but has no ordering or top, so
            // it reports the full number of matches.
            string sqlCount = " select count(*) number from teststudent ts inner join userinfo u on ts.studentuserid=u.userid "
                + sqlFrom + "  where testarrangeid=@testarrangeid" + from + userCondition + markCondition;

            List<UserStudentsInfo> students = new List<UserStudentsInfo>();
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            // Both statements bind @testarrangeid from TestArrangeId, so every part of the query
            // is tied to this arrangement regardless of the searchParams values.
            helper.Fill(dt, sqlSearchUsers, helper.MakeInParam("testarrangeid", TestArrangeId));
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, helper.MakeInParam("testarrangeid", TestArrangeId)));

            foreach (DataRow row in dt.Rows)
            {
                UserStudentsInfo stu = new UserStudentsInfo();
                stu.USERID = Convert.ToInt32(row["USERID"]);
                stu.NAME = row["NAME"].ToString();
                stu.CHINESENAME = row["CHINESENAME"].ToString();
                stu.LASTUPDATED = Convert.ToDateTime(row["LASTUPDATED"].ToString());
                stu.UserCode = USERService.DecryptUser(row["UserCode"].ToString());
                stu.Created = Convert.ToDateTime(DBUtil.DB2Value(row["Created"], DateTime.Now));
                stu.Position = DBUtil.DB2Value(row["Position"], "").ToString();
                stu.HasPrivatePaper = Convert.ToBoolean(DBUtil.DB2Value(row["HasPrivatePaper"], false));
                stu.Password = DBUtil.DB2Value(row["TestPassword"], "").ToString();
                students.Add(stu);
            }
            return students;
        }
        /// <summary>
        /// 查找在指定考试安排中的监考老师表。
        /// </summary>
        /// <param name="TestArrangeId"></param>
        public static DataTable GetArrangeInvigilator(int TestArrangeId)
        {          
                // Each row is one invigilator of the arrangement, joined to userinfo for the name
                // and code columns. An invigilator id with no user row is dropped.
                string ds = @" select  TestArrangeID,u.USERID,u.NAME,u.CHINESENAME,u.UserCode from ExamInvigilator ei
                            inner join userinfo u on u.USERID=ei.UserID where testarrangeid=@testarrangeid";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                helper.Fill(dt,ds, helper.MakeInParam("testarrangeid", TestArrangeId));
                foreach (DataRow row in dt.Rows)
                {

                    // The encrypted code is replaced in place in the DataTable. The caller
                    // receives the same table with decoded UserCode values in the column it
                    // already knows.
                    row["UserCode"] = USERService.DecryptUser(row["UserCode"].ToString());

                }
                
                // A raw DataTable is returned, with the columns TestArrangeID, USERID, NAME,
                // CHINESENAME and UserCode. Callers read them by those names.
                return dt;
          
        }

        /// <summary>
        /// 更新考生在指定考试中的考试密码
        /// </summary>
        /// <param name="testArrangeID">考试ID</param>
        /// <param name="studentUserID">学生用户ID</param>
        /// <param name="password">考试密码</param>
        /// <returns></returns>
        public static bool UpdateStudentTestPassword(int testArrangeID, int studentUserID, string password)
        {

                // Changes only the one row identified by both the student and the arrangement. The
                // password is bound as a parameter, so any characters are stored as given.
                string sql = @"update teststudent set TestPassword=@testPassword where studentuserid=@studentuserid and testarrangeid=@testarrangeid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameters = { helper.MakeInParam("studentuserid", studentUserID),helper.MakeInParam("testarrangeid", testArrangeID)
                ,helper.MakeInParam("testPassword",password)};
                // Returns false when the student is not enrolled in the arrangement, because no
                // row is affected in that case.
                if (helper.ExecuteNonQuery(sql,parameters)>0)
                    return true;
                return false;
         
        }

        /// <summary>
        /// 取消考试密码
        /// </summary>
        /// <param name="testArrangeID">考试安排ID</param>
        /// <returns></returns>
        public static bool CancelStudentTestPassword(int testArrangeID)
        {

                // Blanks the password of every student in the arrangement in one statement,
                // setting it to an empty string rather than NULL.
                string sql = @"update teststudent set TestPassword='' where testarrangeid=@testarrangeid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameters = { helper.MakeInParam("testarrangeid", testArrangeID)
                };
                // An arrangement with no enrolled students affects no rows, so the method returns
                // false even though there was nothing to cancel.
                if (helper.ExecuteNonQuery(sql, parameters) > 0)
                    return true;
                return false;
         
        }
        /// <summary>
        /// Fetches only the listed students of an arrangement. studentids is a comma-separated id
        /// string, for example "12,15,40".
        /// </summary>
        public static List<UserStudentsInfo> GetArrangeStudents(int TestArrangeId,string studentids)
        {
           
                // The id list passes through DALUtil.CheckIntArray before it is spliced into the
                // IN clause. HasPrivatePaper is not selected, so that property keeps its default
                // on the returned objects.
                string sql = @"select u.USERID,u.Name,u.UserCode,u.ChineseName,u.Created,u.LastUpdated,ts.Position,ts.TestPassword
                            from teststudent ts inner join userinfo u on ts.studentuserid=u.userid 
                            where testarrangeid=@testarrangeid and studentuserid in("+DALUtil.CheckIntArray(studentids)+")";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("testarrangeid", TestArrangeId) };
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {
                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.USERID = Convert.ToInt32(row["USERID"]);
                    stu.NAME = row["NAME"].ToString();
                    stu.CHINESENAME = row["CHINESENAME"].ToString();
                    stu.LASTUPDATED = Convert.ToDateTime(row["LASTUPDATED"].ToString());
                    stu.UserCode = USERService.DecryptUser(row["UserCode"].ToString());
                    stu.Created = Convert.ToDateTime(DBUtil.DB2Value(row["Created"], DateTime.Now));
                    stu.Position = DBUtil.DB2Value(row["Position"], "").ToString();
                    stu.Password = DBUtil.DB2Value(row["TestPassword"], "").ToString();
                    stuList.Add(stu);
                }
                return stuList;
          
        }

        /// <summary>
        /// Loads every student of every arrangement that uses the paper. It then fills ExamTimes
        /// and Score from a second query against View_Answersheet. That makes two round trips, with
        /// matching done in memory.
        /// </summary>
        public static List<TestStudent> LoadTestStudentsByPaperID(int paperID)
        {
            // TestArrangeID and paperid come from different tables. teststudent supplies the
            // arrangement, and testarrange supplies the paper through the t.paperID filter.
            string sql = @"select ts.TestArrangeID,ts.studentuserid,ts.TotalProblems,ts.FinishedProblems,ts.Position,ts.CurPosition,ts.loginTimes,ts.LoginTime,ts.BeginTime,ts.CommitTime,ts.CommitStatus,ts.status,ts.LastUpdated,ts.UseClient,ts.TimeSpell,ts.ServerName,ts.AllowEnter,ts.AddTime";
            sql += " ,t.paperid,t.testarrangename ,u.ChineseName,u.Name,u.UserCode ";
            sql += ",ts.HasPrivatePaper ";
            sql += " from teststudent ts ";
            sql += " inner join testarrange t on t.testarrangeid=ts.testarrangeid ";
            sql += " inner join userinfo u on u.userid=ts.studentuserid ";
            sql += " where t.paperID=@paperID ";


            DataTable stuDt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(stuDt, sql, helper.MakeInParam("paperID", paperID));
            List<TestStudent> retarrs = new List<TestStudent>();

            foreach (DataRow row in stuDt.Rows)
            {
                TestStudent student = new TestStudent();
                student.TestArrangeID = Convert.ToInt32(row["TestArrangeID"]);
                student.TestArrangeName = row["testarrangename"].ToString();
                student.PaperID = Convert.ToInt32(row["paperid"]);
                student.StudentUserID = Convert.ToInt32(row["studentuserid"]);
                student.UserName = row["name"].ToString();
                student.ChineseName = row["chinesename"].ToString();
                // UserCode is copied as stored here. GetAllTestStudents passes it through
                // DecryptUser instead.
                student.UserCode = row["UserCode"].ToString();
                student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(row["TotalProblems"], 0));
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(row["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(row["Position"],"").ToString();
                student.CurPosition = DBUtil.DB2Value(row["CurPosition"],"").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(row["loginTimes"],0));
                // A NULL status is replaced by the default status literal given to DB2Value.
                // Callers then see a text value rather than null.
                student.Status = DBUtil.DB2Value(row["status"], "未登录").ToString();
                student.ServerName = DBUtil.DB2Value(row["ServerName"], "").ToString();
                // Each of the three optional timestamps stays null when the column is NULL.
                // Otherwise it is converted, so an unstarted student has null LoginTime, BeginTime
                // and CommitTime.
                object loginTimeValue = DBUtil.DB2Value(row["LoginTime"],null);
                if (loginTimeValue == null)
                    student.LoginTime = null;
                else
                    student.LoginTime = Convert.ToDateTime(loginTimeValue);
                object beginTime = DBUtil.DB2Value(row["BeginTime"], null);
                if (beginTime == null)
                    student.BeginTime = null;
                else
                    student.BeginTime = Convert.ToDateTime(beginTime);
                object commitTime =DBUtil.DB2Value(row["CommitTime"], null);
                if (commitTime == null)
                    student.CommitTime = null;
                else
                    student.CommitTime = Convert.ToDateTime(commitTime);
                // TimeSpell may hold a fraction. Convert.ToInt32(double) rounds half to even, so
                // 12.5 becomes 12, 13.5 becomes 14, and 12.6 becomes 13.
                student.TimeSpell = Convert.ToInt32(Convert.ToDouble(DBUtil.DB2Value(row["TimeSpell"],0)));
                student.AllowEnter = Convert.ToInt32(DBUtil.DB2Value(row["AllowEnter"],0));
                student.AddTime = Convert.ToInt32(DBUtil.DB2Value(row["AddTime"], 0));
                // lastupdated is converted without a NULL check. A NULL would throw
                // InvalidCastException, so every row here needs a value in that column.
                student.LastUpdated = Convert.ToDateTime(row["lastupdated"]);
                student.UseClient = DBUtil.DB2Value(row["useClient"], string.Empty).ToString();
                student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(row["CommitStatus"], 0));
                retarrs.Add(student);
            }

            // Loads every answer sheet for the paper once, instead of running one query per
            // student.
            string sqlCount = "select v.* from View_Answersheet v where paperid = @paperID";
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlCount, helper.MakeInParam("paperID", paperID));
            foreach (var student in retarrs)
            {
                // Sheets are matched to students by login name, with studentid compared to
                // UserName. ExamTimes is the number of sheets found, which is 0 for a student who
                // has none.
                var rows = dt.Select("studentid='" + student.UserName + "'");
                student.ExamTimes = rows.Length;
                // Score is the highest sheet score, starting from 0. For example, sheets of 55 and
                // 78 give 78; no sheets, or only negative scores, give 0.
                double score = 0;
                foreach (var sheet in rows)
                {
                    double sheetScore = Convert.ToDouble(sheet["score"]);
                    if (sheetScore> score)
                        score = sheetScore;
                }
                student.Score = score;
            }
            return retarrs;
        }

        /// <summary>
        /// Reads one student's row from the filed copy of teststudent, keyed by paper and student.
        /// It returns null when there is no such row. The compressed private paper is decoded only
        /// when loadStudentPaper is true.
        /// </summary>
        public static TestStudent GetTestStudent_Filed_ByPaperID(int paperID, int studentUserID,bool loadStudentPaper)
        {
            string sql = @"select testArrangeid,studentuserid,paperid,position,curposition,logintimes,finishedproblems,commitstatus,committime,logintime,begintime,status,";
            sql += @" hasprivatepaper,PrivatePaper,lastupdated,useclient,totalproblems,timespell,addtime from {0}dbo.teststudent_Filed where paperID=@paperID and  studentuserid=@studentuserid";

            // The DBName_Filed setting chooses the database holding the filed table. A non-empty
            // name gets a trailing dot, so "Archive" produces "Archive.dbo.teststudent_Filed".
            string dbnameFiled = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(dbnameFiled))
            {
                dbnameFiled += ".";
            }

            // When the setting is empty, nothing is inserted in front of "dbo.teststudent_Filed",
            // and the table is looked up in the current database.
            sql = string.Format(sql, dbnameFiled);

            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("paperID", paperID)
                , helper.MakeInParam("studentuserid", studentUserID)))
            {
                // Only the first row is read. If more than one row matched the pair, the rest are
                // ignored.
                if (reader.Read())
                {
                    TestStudent student = new TestStudent();
                    student.TestArrangeID = Convert.ToInt32(reader["testArrangeid"]);
                    student.StudentUserID = Convert.ToInt32(reader["studentuserid"]);
                    student.PaperID = Convert.ToInt32(reader["paperid"]);
                    student.Position = DBUtil.DB2Value(reader["position"],"").ToString();
                    student.CurPosition = DBUtil.DB2Value(reader["curposition"], "").ToString();
                    student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(reader["logintimes"],0));
                    student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(reader["finishedproblems"], 0));
                    student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(reader["commitstatus"],0));
                    if (reader["committime"] != null && !Convert.IsDBNull(reader["committime"]))
                        student.CommitTime = Convert.ToDateTime(reader["committime"]);
                    if (reader["logintime"] != null && !Convert.IsDBNull(reader["logintime"]))
                        student.LoginTime = Convert.ToDateTime(reader["logintime"]);
                    if (reader["BeginTime"] != null && !Convert.IsDBNull(reader["BeginTime"]))
                        student.BeginTime = Convert.ToDateTime(reader["BeginTime"]);
                    if (reader["lastupdated"] != null && !Convert.IsDBNull(reader["lastupdated"]))
                        student.LastUpdated = Convert.ToDateTime(reader["lastupdated"]);
                    student.Status = DBUtil.DB2Value(reader["status"], "").ToString();
                    student.HasPrivatePaper = Convert.ToInt32(DBUtil.DB2Value(reader["hasprivatepaper"],0));
                    // When loadStudentPaper is false, PrivatePaperProblems is left at its default.
                    // Callers that need the paper must pass true.
                    if (loadStudentPaper)
                    {
                        string Paper = string.Empty;
                        if (!DBNull.Value.Equals(reader["PrivatePaper"]))
                        {
                            // PrivatePaper holds compressed bytes that DALUtil.UnCompress turns
                            // back into the paper text. A NULL column leaves Paper as an empty
                            // string.
                            Paper = DALUtil.UnCompress((byte[])reader["PrivatePaper"]);
                        }
                        student.PrivatePaperProblems = Paper;
                    }
                    student.UseClient = DBUtil.DB2Value(reader["useclient"], "").ToString();
                    student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(reader["totalproblems"], 0));
                    // The value is converted to a string and then parsed. A stored fraction such
                    // as 12.5 would not parse, so this path needs whole numbers in timespell.
                    student.TimeSpell = Convert.ToInt32(DBUtil.DB2Value(reader["timespell"], 0).ToString());
                    student.AddTime = Convert.ToInt32(DBUtil.DB2Value(reader["addtime"], 0).ToString());
                    reader.Close();
                    reader.Dispose();
                    return student;
                }
                reader.Close();
                reader.Dispose();
            }
            // Reached only when the reader found no row for the paper and student pair.
            return null;
        }

        /// <summary>
        /// Overwrites one student's teststudent row, found by PaperID and StudentUserID, with every
        /// listed column taken from the object. A property left unset on the object replaces the
        /// stored value.
        /// </summary>
        public static bool UpdateTestStudent(TestStudent student)
        {
                // TestArrangeID is in the SET list, so this method can also move a student to
                // another arrangement of the same paper.
                string sql = @"UPDATE [dbo].[TESTSTUDENT]
       SET [TestArrangeID] =@TestArrangeID
          ,[Position] = @Position ,[CurPosition] = @CurPosition
          ,[FinishedProblems] =@FinishedProblems,[TotalProblems] = @TotalProblems
          ,[LoginTimes] =@LoginTimes,[LoginTime] = @LoginTime,[BeginTime] =@BeginTime
          ,[CommitStatus] =@CommitStatus,[CommitTime] =@CommitTime
          ,[Status] = @Status
          ,[LastUpdated] = @LastUpdated
          ,[UseClient] = @UseClient
          ,[TimeSpell] =@TimeSpell
          ,[ServerName] = @ServerName
          ,[AddTime] = @AddTime
          ,[RegStatus] = @RegStatus
          ,[RegTime] = @RegTime
          ,[RegCheckTime] = @RegCheckTime
     
         WHERE paperid=@PaperID and studentuserid=@StudentUserID";
                IDBHelper helper = DBUtil.GetInstance();
                // DBUtil.GetNull wraps each optional value. RegStatus is passed through without
                // it.
                DbParameter[] parameters ={ helper.MakeInParam("TestArrangeID", student.TestArrangeID)
                                        ,helper.MakeInParam("StudentUserID",student.StudentUserID),helper.MakeInParam("PaperID",student.PaperID)
                                        ,helper.MakeInParam("Position",DBUtil.GetNull(student.Position)),helper.MakeInParam("CurPosition",DBUtil.GetNull(student.CurPosition))
                                        ,helper.MakeInParam("LoginTimes",DBUtil.GetNull(student.LoginTimes))
                                        ,helper.MakeInParam("FinishedProblems",DBUtil.GetNull(student.FinishedProblems))
                                        ,helper.MakeInParam("CommitStatus",DBUtil.GetNull(student.CommitStatus)),helper.MakeInParam("CommitTime",DBUtil.GetNull(student.CommitTime))
                                        ,helper.MakeInParam("LoginTime",DBUtil.GetNull(student.LoginTime)),helper.MakeInParam("BeginTime",DBUtil.GetNull(student.BeginTime))
                                        ,helper.MakeInParam("Status",DBUtil.GetNull(student.Status))
                                        ,helper.MakeInParam("LastUpdated",DBUtil.GetNull(student.LastUpdated))
                                        ,helper.MakeInParam("UseClient",DBUtil.GetNull(student.UseClient))
                                        ,helper.MakeInParam("TotalProblems",DBUtil.GetNull(student.TotalProblems))
                                        ,helper.MakeInParam("TimeSpell",DBUtil.GetNull(student.TimeSpell))
                                        ,helper.MakeInParam("ServerName",DBUtil.GetNull(student.ServerName))
                                        ,helper.MakeInParam("AllowEnter",DBUtil.GetNull(student.AllowEnter))
                                        ,helper.MakeInParam("AddTime",DBUtil.GetNull(student.AddTime))
                                        ,helper.MakeInParam("RegTime",DBUtil.GetNull(student.RegTime))
                                        ,helper.MakeInParam("RegStatus",student.RegStatus)
                                        ,helper.MakeInParam("RegCheckTime",DBUtil.GetNull(student.RegCheckTime))};
                // The affected-row count is not checked. The method returns true whenever
                // ExecuteNonQuery returns without throwing, including when no row matched.
                helper.ExecuteNonQuery(sql, parameters);

                return true;
        }

        /// <summary>
        /// Pages the users who are enrolled in the paper and are also members of the group, and
        /// reports the total through count. Only id, login name and display name are filled.
        /// </summary>
        public static List<UserStudentsInfo> GetAddStudentlimitList(string groupid,int paperid,int limit,int start,out int count)
        {
         
                // Uses the same skip-and-take scheme as the other paged lists. The outer "top
                // limit" excludes the first "start" ids found by the subquery.
                string sql ="select  top "+limit+" u.userid,u.name,u.chinesename from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid) and userid in (select userid from groupuser where groupid=@groupid) ";
                        sql=sql+@" and u.userid not in(select top "+start+
                        @" u.userid from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid) and userid in (select userid from groupuser where groupid=@groupid) )";
                string countsql = @"select count(*) number from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid) and userid in (select userid from groupuser where groupid=@groupid)";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                // groupid is bound as a string parameter and compared against groupuser.groupid.
                DbParameter[] parameter = {helper.MakeInParam("groupid",groupid), helper.MakeInParam("paperid", paperid) };
                helper.Fill(dt, sql, parameter);
                // The count uses the same two membership conditions without paging.
                count = Convert.ToInt32(helper.ExecuteScalar(countsql, parameter));
                foreach (DataRow row in dt.Rows)
                {
                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.USERID = Convert.ToInt32(row["userid"]);
                    stu.NAME =row["name"].ToString() ;
                    stu.CHINESENAME =row["chinesename"].ToString() ;
                    
                    stuList.Add(stu);
                }
                return stuList;
          
        }
        /// <summary>
        /// 统计班级中的学生是哪个可以添加的。
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="groupids">班级Ids</param>
        public static List<USERINFO> GetAddStudentListByPaperID(int paperid,string groupids)
        {
          
                // Returns the users enrolled in the paper. When group ids are given, the result is
                // narrowed to members of those groups.
                string sql = @"select u.userid,u.name,u.chinesename from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid) ";
                if (!string.IsNullOrEmpty(groupids))
                {
                    // Trailing commas are trimmed before the list is checked, so "3,7," becomes
                    // "3,7". Without the trim the IN list would end in an empty item.
                    groupids = groupids.TrimEnd(new char[] { ',' });
                    sql += @" and userid in (select userid from groupuser where groupid in("+DALUtil.CheckIntArray(groupids)+@"))";
                }
                IDBHelper helper = DBUtil.GetInstance();
                DataTable dt = new DataTable();                
                DbParameter[] parameter = { helper.MakeInParam("paperid", paperid) };
                helper.Fill(dt, sql, parameter);
                List<USERINFO> stuList = new List<USERINFO>();
                foreach (DataRow row in dt.Rows)
                {
                    USERINFO stu = new USERINFO();
                    stu.UserID = Convert.ToInt32(row["UserID"]);
                    stu.Name = row["Name"].ToString();
                    stu.ChineseName = Convert.ToString(DBUtil.DB2Value(row["ChineseName"], ""));
                    stuList.Add(stu);
                }
                return stuList;
           
        }
        public static List<USERINFO> GetAddStudentListByPaperIDUserIDs(int paperid, string userIDs)
        {

            // Keeps only the given user ids that are also enrolled in the paper, for example to
            // check a selection against the enrolment. The id list passes through CheckIntArray
            // first.
            string sql = @"select u.userid,u.name,u.chinesename from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid) "
                + " and userid in (" + DALUtil.CheckIntArray(userIDs) + ")";
            
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] parameter = { helper.MakeInParam("paperid", paperid) };
            helper.Fill(dt, sql, parameter);
            List<USERINFO> stuList = new List<USERINFO>();
            foreach (DataRow row in dt.Rows)
            {
                USERINFO stu = new USERINFO();
                stu.UserID = Convert.ToInt32(row["UserID"]);
                stu.Name = row["Name"].ToString();
                stu.ChineseName = Convert.ToString(DBUtil.DB2Value(row["ChineseName"], ""));
                stuList.Add(stu);
            }
            return stuList;

        }

        /// <summary>
        /// Pages the users who can still be added to the paper. These are users holding right 71
        /// through a direct role or a group role who are not yet enrolled, are not locked, and
        /// match the search parameters. count receives the total.
        /// </summary>
        public static List<USERINFO> GetAddStudentListByPaperID(int paperID, Dictionary<string, string> searchParams, int start, int limit, out int count)
        {

           
            string sqlFrom = string.Empty;
            string sqlWhere = string.Empty;
            string orderBy = string.Empty;
            string from = string.Empty;
            string countSql = string.Empty;

            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> paramers = new List<DbParameter>();
            paramers.Add(helper.MakeInParam("paperid", paperID));

            // The two EXISTS branches cover the right being granted to the user's role directly or
            // through a group's role. A user who holds it both ways still appears once, because
            // the query selects from userinfo.
            sqlWhere = " where \n( exists ( select userid from userrole ur inner join rolesrights rr1 on ur.roleid=rr1.roleid "
                + " where rr1.rightid=71 and ur.userid=u.userid)\n"
                + " or \n"
                + " exists (select userid from groupuser gu inner join grouprole gr on gr.groupid=gu.groupid "
                + " inner join rolesrights rr2 on gr.roleid=rr2.roleid where rr2.rightid=71 "
                + " and gu.userid=u.userid)\n"
                +")\n";
            // The same ordering is used by the skip subquery and by the outer page. That keeps the
            // first "start" ids and the following page in one consistent sequence.
            orderBy = "order by u.userid";

            //将已经添加到考试的学生去掉
            sqlWhere += " and u.userid not in(select studentuserid from teststudent where paperid=@paperid)\n";


            //锁定的不能作为考生
            sqlWhere += " and u.locked=0\n";

            string includeGroups = string.Empty;
            // includeGroups receives any extra join text the search needs and is appended to the
            // FROM clause. The returned WHERE fragment is added after the fixed conditions.
            sqlWhere += USERService.GetSQLSearchUserWhere(searchParams,out includeGroups);

            if (searchParams.ContainsKey("roleID"))
            {
                // The role id passes through CheckIntArray. A user matches when they hold the role
                // directly or through a group.
                sqlWhere = sqlWhere + " and (u.userid in (select userid from userrole where roleid=" + DALUtil.CheckIntArray(searchParams["roleID"]) + ") or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid=" + DALUtil.CheckIntArray(searchParams["roleID"]) + ")) ";
            }

            from = " from userinfo u" + includeGroups;
            // The skip subquery reuses the finished FROM, WHERE and ORDER BY text, so start counts
            // rows under exactly the same filters as the page.
            sqlFrom = " and u.userid not in (select top " + start + " u.userid \n" + from + "\n" + sqlWhere +"\n" + orderBy + "\n)";

            countSql = "select count(u.userid) \n" + from + "\n" + sqlWhere;
            count = 0;
            // The count runs before the page, with the same parameters and filter text.
            count = Convert.ToInt32(helper.ExecuteScalar(countSql, paramers.ToArray()));

            DataTable dt = new DataTable();
            string sql = "select top "+limit +" u.userid,u.name,u.chinesename \n" + from;
            // The page query is assembled as: select top limit, FROM, WHERE, the exclusion of the
            // first start ids, then the ordering.
            sql = sql + sqlWhere + "\n" + sqlFrom + "\n" + orderBy;
            helper.Fill(dt, sql, paramers.ToArray());
            List<USERINFO> stuList = new List<USERINFO>();
            foreach (DataRow row in dt.Rows)
            {
                USERINFO stu = new USERINFO();
                stu.UserID = Convert.ToInt32(row["UserID"]);
                stu.Name = row["Name"].ToString();
                stu.ChineseName = Convert.ToString(DBUtil.DB2Value(row["ChineseName"], ""));
                stuList.Add(stu);
            }
            return stuList;
        }

        /// <summary>
        /// Stores the private paper serial for one student, found by paper and student. The number
        /// of affected rows is not returned.
        /// </summary>
        public static void UpdatePrivatePaperSN(int paperID, int studentUserID,string privatePaperSN)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string sql = "update TestStudent set PrivatePaperSN=@papersn where paperID=@paperID and studentUserID=@studentUserID";
            helper.ExecuteNonQuery(sql, helper.MakeInParam("paperID", paperID), helper.MakeInParam("studentUserID", studentUserID)
                ,helper.MakeInParam("papersn", privatePaperSN));
        }

        /// <summary>
        /// Returns the ids of users not yet enrolled in the paper and not locked who match the
        /// search parameters, as one comma-separated string. No right or role filter applies unless
        /// "roleID" is given.
        /// </summary>
        public static string GetALLStudentUserID(int paperID, Dictionary<string, string> searchParams)
        {
            string sqlFrom = string.Empty;
            string sqlWhere = string.Empty;
            string orderBy = string.Empty;
            string from = string.Empty;
            string countSql = string.Empty;

            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> paramers = new List<DbParameter>();
            paramers.Add(helper.MakeInParam("paperid", paperID));
            from = " from USERINFO u ";
            sqlWhere = "where u.userid not in(select studentuserid from teststudent where paperid=@paperid)\n";
            // locked<=0 keeps unlocked users, while GetAddStudentListByPaperID tests locked=0. The
            // two agree only while locked never goes below 0.
            sqlWhere +=" and u.locked<=0 ";
            string sqlCondition = "";
            sqlWhere += USERService.GetSQLSearchUserWhere(searchParams,out sqlCondition);

            if (searchParams.ContainsKey("roleID"))
            {
                sqlWhere = sqlWhere + " and (u.userid in (select userid from userrole where roleid=" + DALUtil.CheckIntArray(searchParams["roleID"]) + ") or u.userid in (select userid from groupuser gu1 inner join grouprole gr1 on gu1.groupid=gr1.groupid where gr1.roleid=" + DALUtil.CheckIntArray(searchParams["roleID"]) + ")) ";
            }
            from += sqlCondition;
            string sql = "select u.userid \n" + from + "\n" + sqlWhere;
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, paramers.ToArray());
            string userids = string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (DataRow row in dt.Rows)
            {
                string userid = Convert.ToString(row["UserID"]);
                sb.Append(userid+",");
            }
            // A trailing "0" closes the list. Users 5 and 9 give "5,9,0", and no matches give "0".
            // The result can therefore go straight into an IN clause without producing an empty
            // list.
            return sb.ToString() + "0";
        }

        /// <summary>
        /// 获取某一试卷的所有考试学生
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static List<TestStudent> GetAllTestStudents(int paperID)
        {
            // Like LoadTestStudentsByPaperID, but MaxScore is taken from the stored ts.maxScore
            // column instead of being computed from answer sheets, so this needs one query instead
            // of two.
            string sql = @"select ts.testarrangeid,ts.studentuserid,ts.TotalProblems,ts.FinishedProblems,ts.Position,ts.CurPosition,ts.loginTimes,ts.LoginTime,ts.BeginTime,ts.CommitTime,ts.CommitStatus,ts.status,ts.LastUpdated,ts.UseClient,ts.TimeSpell,ts.AllowEnter,ts.AddTime,ts.maxScore";
            sql += " ,t.paperid,t.testarrangename ,u.ChineseName,u.Name,u.UserCode ";
            sql += " from teststudent ts ";
            sql += " inner join testarrange t on t.testarrangeid=ts.testarrangeid ";
            sql += " inner join userinfo u on u.userid=ts.studentuserid where t.paperid=@paperID";
            DataTable stuDt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(stuDt, sql, helper.MakeInParam("paperID", paperID));
            List<TestStudent> retarrs = new List<TestStudent>();

            foreach (DataRow row in stuDt.Rows)
            {
                TestStudent student = new TestStudent();
                student.PaperID = paperID;
                student.TestArrangeID = Convert.ToInt32(row["TestArrangeID"]);
                student.TestArrangeName = row["testarrangename"].ToString();
                student.PaperID = Convert.ToInt32(row["paperid"]);
                student.StudentUserID = Convert.ToInt32(row["studentuserid"]);
                student.UserName = row["name"].ToString();
                student.ChineseName = row["chinesename"].ToString();
                // UserCode is decoded here, unlike in LoadTestStudentsByPaperID.
                student.UserCode =USERService.DecryptUser(row["UserCode"].ToString());
                student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(row["TotalProblems"],0));
                student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(row["FinishedProblems"], 0));
                student.Position = DBUtil.DB2Value(row["Position"], "").ToString();
                student.CurPosition = DBUtil.DB2Value(row["CurPosition"], "").ToString();
                student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(row["loginTimes"], 0));
                student.Status = DBUtil.DB2Value(row["status"],"未登录").ToString();
                object loginTimeValue = DBUtil.DB2Value(row["LoginTime"], null);
                if (loginTimeValue == null)
                    student.LoginTime = null;
                else
                    student.LoginTime = Convert.ToDateTime(loginTimeValue);
                object beginTime = DBUtil.DB2Value(row["BeginTime"], null);
                if (beginTime == null)
                    student.BeginTime = null;
                else
                    student.BeginTime = Convert.ToDateTime(beginTime);
                object commitTime = DBUtil.DB2Value(row["CommitTime"], null);
                if (commitTime == null)
                    student.CommitTime = null;
                else
                    student.CommitTime = Convert.ToDateTime(commitTime);
                student.TimeSpell = Convert.ToInt32(Convert.ToDouble(DBUtil.DB2Value(row["TimeSpell"], 0)));
                student.AllowEnter = Convert.ToInt32(DBUtil.DB2Value(row["AllowEnter"], 0));
                student.AddTime = Convert.ToInt32(DBUtil.DB2Value(row["AddTime"], 0));
                student.LastUpdated = Convert.ToDateTime(row["lastupdated"]);
                student.UseClient = DBUtil.DB2Value(row["useClient"], string.Empty).ToString();
                student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(row["CommitStatus"], 0));
                // NULL maxScore becomes 0, so a student with no score cannot be told apart from
                // one who scored 0.
                student.MaxScore = Convert.ToDouble(DBUtil.DB2Value(row["MaxScore"], 0));
                retarrs.Add(student);
            }
            return retarrs;
        }

        /// <summary>
        /// 查找不参加考试和参加所有考试的学生。
        /// </summary>
        /// <param name="paperid">试卷Id</param>
        /// <param name="groupids">分班Ids</param>
        /// <returns></returns>
        public static List<USERINFO> GetAddStudentListByPaperID(int paperid, string groupids,int start,int limit,out int count)
        {
           
          
                // Counts eligible users not yet in the paper. The eligible set is the union of
                // holders of right 71 by direct role and by group role. UNION also removes users
                // who appear in both branches.
                string sql = @"select count(userid) from 
(
select distinct u.userid,u.name,u.chinesename from userinfo u inner join userrole ur on u.userid=ur.userid
 inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=71 
union
 select distinct u1.userid,u1.name,u1.chinesename from userinfo u1 inner join groupuser gu on gu.userid=u1.userid
 inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid
 where rr2.rightid=71 
) as Users 
where userid not in(select studentuserid from teststudent where paperid=@paperid)";
                // The group filter is added to the count only when groupids has content. Its ids
                // pass through CheckIntArray.
                if (!string.IsNullOrEmpty(groupids))
                {
                    sql = sql + " and userid in (select userid from groupuser where groupid in(" + DALUtil.CheckIntArray(groupids) + ")) ";
                }
                count = 0;
                IDBHelper helper = DBUtil.GetInstance();
                count = Convert.ToInt32(helper.ExecuteScalar(sql, helper.MakeInParam("paperid", paperid)));
			 // This method pages by key instead of by NOT IN. The page takes "top limit" users
			 // whose userid is greater than the largest userid among the first "start" users, in
			 // userid order.
			 sql="select top "+limit+" userid,name,chinesename from \n(\n"+
                @"select distinct u.userid,u.name,u.chinesename from userinfo u inner join userrole ur on u.userid=ur.userid
 inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=71 
union
 select distinct u1.userid,u1.name,u1.chinesename from userinfo u1 inner join groupuser gu on gu.userid=u1.userid
 inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid
 where rr2.rightid=71 
) as Users 
where userid not in(select studentuserid from teststudent where paperid=@paperid)\n";
                // For example, start=20 over eligible ids 3, 8, 11, and so on takes the 20th id as
                // the bound, and the page begins after it. With start=0 the inner "top 0" is
                // empty, MAX is NULL, and isnull makes the bound 0. That takes users with id above
                // 0.
                sql=sql+ " and userid > isnull((\n"+
                                          @"select max(userid) from
(select top "+start+
                                          @" userid from 
(
select distinct u.userid,u.name,u.chinesename from userinfo u inner join userrole ur on u.userid=ur.userid
 inner join rolesrights rr on rr.roleid=ur.roleid where rr.rightid=71 
union
 select distinct u1.userid,u1.name,u1.chinesename from userinfo u1 inner join groupuser gu on gu.userid=u1.userid
 inner join grouprole gr on gr.groupid=gu.groupid inner join rolesrights rr2 on gr.roleid=rr2.roleid
 where rr2.rightid=71 
) as Users 
where userid not in(select studentuserid from teststudent where paperid=@paperid
)"+(string.IsNullOrEmpty(groupids) ? "" : " and userid in (select userid from groupuser where groupid in(" + DALUtil.CheckIntArray(groupids) + ")) ")+@"
order by userid
) as preUsers
) ,0)";
                             // The group filter is applied to the outer page as well as to the
                             // inner query that finds the key.
                             if (!string.IsNullOrEmpty(groupids))
				 {
				sql=sql+" and userid in (select userid from groupuser where groupid in("+DALUtil.CheckIntArray(groupids)+")) ";
				 }
				 // The final ORDER BY userid has to match the ordering inside the key subquery.
				 // Without it, "top limit" above the bound would not return the next consecutive
				 // ids.
				 sql+="order by Userid";
                DataTable dt = new DataTable();
                DbParameter[] parameter = { helper.MakeInParam("paperid", paperid) };
                // count was already set by the earlier scalar query. This second statement only
                // fills the page.
                helper.Fill(dt, sql, parameter);
                List<USERINFO> stuList = new List<USERINFO>();
                foreach (DataRow row in dt.Rows)
                {
                    USERINFO stu = new USERINFO();
                    stu.UserID = Convert.ToInt32(row["UserID"]);
                    stu.Name = row["Name"].ToString();
                    stu.ChineseName = Convert.ToString(DBUtil.DB2Value(row["ChineseName"], ""));
                    stuList.Add(stu);
                }
                return stuList;
           
        }
        /// <summary>
        /// 添加所有学生模式下的学生分页代码
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<UserStudentsInfo> GetAddAllStudenlimittList(int paperid, int limit, int start, out int count)
        {
           
          
                // Pages every user enrolled in the paper. The skip subquery has the same
                // membership condition as the outer query.
                string sql ="select  top "+limit+" u.userid,u.name,u.chinesename from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid)";
                        sql=sql+"and u.userid not in(select top "+start+" userinfo.userid from userinfo where userid in (select studentuserid from teststudent where paperid=@paperid))";
                string countsql = @"select count(*) number from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid)";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = {helper.MakeInParam("paperid", paperid) };
                helper.Fill(dt, sql, parameter);
                // The count is the total number of enrolled users. It is run after the page fill,
                // with a new parameter object.
                count = Convert.ToInt32(helper.ExecuteScalar(countsql, helper.MakeInParam("paperid", paperid)));
                foreach (DataRow row in dt.Rows)
                {
                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.USERID = Convert.ToInt32(row["userid"]);
                    stu.NAME =row["name"].ToString() ;
                    stu.CHINESENAME =row["chinesename"].ToString() ;
                    
                    stuList.Add(stu);
                }
                return stuList;
           
        }
        /// <summary>
        /// 添加所有学生模式下（不分页）
        /// </summary>
        /// <param name="paperid">试卷Id</param>
        public static List<UserStudentsInfo> GetAddAllStudenlimittList(int paperid)
        {
         
                // Unpaged form of the enrolled-user list for the paper, filling only id, login
                // name and display name.
                string sql = @"select u.userid,u.name,u.chinesename from userinfo u where userid in (select studentuserid from teststudent where paperid=@paperid)";
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("paperid", paperid) };
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {
                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.USERID = Convert.ToInt32(row["userid"]);
                    stu.NAME = row["name"].ToString();
                    stu.CHINESENAME = row["chinesename"].ToString();

                    stuList.Add(stu);
                }
                return stuList;
           
        }

        /// <summary>
        /// 查询学生信息和对应的班级以及考试（登录、真阅考生检索时候用）
        /// </summary>
        /// <param name="userid">用户Id</param>
        /// <param name="paperid">试卷Id</param>
        /// <returns>返回学生信息列表</returns>
        public static List<UserStudentsInfo> GetLoginOrTrueStudent(int userid, int paperid)
        {
           
          
                // The nested left joins build, for one user, a row per group membership with the
                // group name. Each row is then joined to the user's teststudent row for this paper
                // and to that arrangement's name, so a user in two groups yields two rows.
                string sql = @"select test.*,testarrange.testarrangename from ";
                sql = sql + @"(select uc.*,teststudent.testarrangeid from ";
                sql = sql + "(select ug.*,ginfo.name as groupname from ";
                sql = sql + @"(select u.name, u.chinesename,u.userid,g.groupid from userinfo u left join groupuser g on u.userid=g.userid where u.userid=@userid) ug left join ";
                sql = sql + @"groupinfo ginfo on ug.groupid=ginfo.groupid) uc left join teststudent on ";
                sql = sql + @"uc.userid=teststudent.studentuserid and teststudent.paperid=@paperid) test left join testarrange on ";
                sql = sql + @"test.testarrangeid=testarrange.testarrangeid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("userid", userid), helper.MakeInParam("paperid", paperid) };
                List<UserStudentsInfo> stuList = new List<UserStudentsInfo>();
                DataTable dt = new DataTable();
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {

                    UserStudentsInfo stu = new UserStudentsInfo();
                    stu.NAME = row["NAME"].ToString();
                    stu.CHINESENAME = row["CHINESENAME"].ToString();
                    stu.USERID = Convert.ToInt32(row["USERID"]);
                    stu.Groupname = row["groupname"].ToString();
                    // testarrangeid and testarrangename come from left joins. They are NULL when
                    // the user is not enrolled in the paper, and DB2Null handles the arrangement
                    // id before conversion.
                    stu.TestarrangeId = Convert.ToInt32(DBUtil.DB2Null(row["testarrangeid"]));
                    stu.TestArrangeAame = row["testarrangename"].ToString();
                    stuList.Add(stu);
                }
                return stuList;
          
        }
        public static List<TestStudent> GetTestStudentInfo(int paperid)
        {
           
          
                // Returns only the three key columns, for each student of the paper.
                string sql = @" select testArrangeid,studentuserid,paperid from teststudent where paperid=@paperid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("paperid", paperid) };
                DataTable dt = new DataTable();
                helper.Fill(dt, sql, parameter);
                List<TestStudent> students = new List<TestStudent>();
                foreach (DataRow row in dt.Rows)
                {
                    TestStudent student = new TestStudent();
                    // The columns are read by position, so this mapping depends on the order
                    // testArrangeid, studentuserid, paperid in the select list.
                    student.TestArrangeID = Convert.ToInt32(row[0]);
                    student.StudentUserID = Convert.ToInt32(row[1]);
                    student.PaperID = Convert.ToInt32(row[2]);
                    students.Add(student);
                }
                return students;
           
        }

        /// <summary>
        /// 根据考试ID和学生Id获取考试学生信息
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static TestStudent GetTestStudent(int arrangeID, int studentUserID)
        {
           
              // The correlated subquery adds the student's login name as UserName, so the caller
              // does not need a second lookup.
              string  sql = @"select testArrangeid,studentuserid,paperid,position,curposition,logintimes,finishedproblems,commitstatus,committime,logintime,begintime,status,";
              sql=sql+@" hasprivatepaper,privatepaper,lastupdated,useclient,totalproblems,timespell,addtime,(select name from userinfo where userid=studentuserid) as UserName from teststudent where testArrangeid=@testArrangeid and  studentuserid=@studentuserid";
                IDBHelper helper = DBUtil.GetInstance();
                using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("testArrangeid", arrangeID),
                    helper.MakeInParam("studentuserid",studentUserID)))
                {
                    if (reader.Read())
                    {
                        TestStudent student = new TestStudent();
                        student.TestArrangeID = Convert.ToInt32(reader["testArrangeid"]);
                        student.StudentUserID = Convert.ToInt32(reader["studentuserid"]);
                        student.PaperID = Convert.ToInt32(reader["paperid"]);
                        student.Position = DBUtil.DB2Value(reader["position"],"").ToString();
                        student.CurPosition = DBUtil.DB2Value(reader["curposition"], "").ToString();
                        student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(reader["logintimes"],0));
                        student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(reader["finishedproblems"], 0));
                        student.CommitStatus =Convert.ToInt32(DBUtil.DB2Value(reader["commitstatus"],0));
                        if (reader["committime"] != null && !Convert.IsDBNull(reader["committime"]))
                            student.CommitTime = Convert.ToDateTime(reader["committime"]);
                        if (reader["logintime"] != null && !Convert.IsDBNull(reader["logintime"]))
                            student.LoginTime = Convert.ToDateTime(reader["logintime"]);
                        if (reader["BeginTime"] != null && !Convert.IsDBNull(reader["BeginTime"]))
                            student.BeginTime = Convert.ToDateTime(reader["BeginTime"]);
                        if (reader["lastupdated"] != null && !Convert.IsDBNull(reader["lastupdated"]))
                            student.LastUpdated = Convert.ToDateTime(reader["lastupdated"]);
                        student.Status = DBUtil.DB2Value(reader["status"],"").ToString();
                        student.HasPrivatePaper = Convert.ToInt32(DBUtil.DB2Value(reader["hasprivatepaper"],0));
                        // This reader decodes with Common.Util.UnCompress. When PrivatePaper is
                        // NULL, PrivatePaperProblems is left unset instead of falling back to the
                        // text column.
                        if(!DBNull.Value.Equals(reader["PrivatePaper"]))
                            student.PrivatePaperProblems = Common.Util.UnCompress((byte[])reader["PrivatePaper"]);
                        student.UseClient = DBUtil.DB2Value(reader["useclient"], "").ToString();
                        student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(reader["totalproblems"], 0));
                        student.TimeSpell = Convert.ToInt32(DBUtil.DB2Value(reader["timespell"], 0).ToString());
                        student.AddTime = Convert.ToInt32(DBUtil.DB2Value(reader["addtime"], 0).ToString());
                        student.UserName = DBUtil.DB2Value(reader["UserName"], "").ToString();
                        reader.Close();
                        reader.Dispose();
                        return student;
                    }
                    reader.Close();
                    reader.Dispose();
                }
                return null;
          
        }
        /// <summary>
        /// Reads one teststudent row by paper and student, and returns null when none exists. The
        /// private paper is always loaded.
        /// </summary>
        public static TestStudent GetTestStudentByPaperID(int paperID, int studentUserID)
        {

                string sql = @"select testArrangeid,studentuserid,paperid,position,curposition,logintimes,finishedproblems,commitstatus,committime,logintime,begintime,status,";
                sql = sql + @" hasprivatepaper,PrivatePaper,privatepaperproblems,lastupdated,useclient,totalproblems,timespell,addtime from teststudent where paperID=@paperID and  studentuserid=@studentuserid";

                IDBHelper helper = DBUtil.GetInstance();
                using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("paperID", paperID),
                    helper.MakeInParam("studentuserid", studentUserID)))
                {
                    if (reader.Read())
                    {
                        TestStudent student = new TestStudent();
                        student.TestArrangeID = Convert.ToInt32(reader["testArrangeid"]);
                        student.StudentUserID = Convert.ToInt32(reader["studentuserid"]);
                        student.PaperID = Convert.ToInt32(reader["paperid"]);
                        student.Position = DBUtil.DB2Value(reader["position"],"").ToString();
                        student.CurPosition = DBUtil.DB2Value(reader["curposition"], "").ToString();
                        student.LoginTimes = Convert.ToInt32(DBUtil.DB2Value(reader["logintimes"],0));
                        student.FinishedProblems = Convert.ToInt32(DBUtil.DB2Value(reader["finishedproblems"], 0));
                        student.CommitStatus = Convert.ToInt32(DBUtil.DB2Value(reader["commitstatus"], 0));
                        if (reader["committime"] != null && !Convert.IsDBNull(reader["committime"]))
                            student.CommitTime = Convert.ToDateTime(reader["committime"]);
                        if (reader["logintime"] != null && !Convert.IsDBNull(reader["logintime"]))
                            student.LoginTime = Convert.ToDateTime(reader["logintime"]);
                        if (reader["BeginTime"] != null && !Convert.IsDBNull(reader["BeginTime"]))
                            student.BeginTime = Convert.ToDateTime(reader["BeginTime"]);
                        if (reader["lastupdated"] != null && !Convert.IsDBNull(reader["lastupdated"]))
                            student.LastUpdated = Convert.ToDateTime(reader["lastupdated"]);
                        student.Status = DBUtil.DB2Value(reader["status"], "").ToString();
                        student.HasPrivatePaper = Convert.ToInt32(DBUtil.DB2Value(reader["hasprivatepaper"],0));
                        string Paper = string.Empty;
                        // Compressed PrivatePaper takes priority. Only when it is NULL is the
                        // plain PrivatePaperProblems column used, with an empty-string fallback.
                        if (!DBNull.Value.Equals(reader["PrivatePaper"]))
                        {
                            Paper = DALUtil.UnCompress((byte[])reader["PrivatePaper"]);
                        }
                        else
                        {
                            Paper = DBUtil.DB2Value(reader["PrivatePaperProblems"], string.Empty).ToString();
                        }
                        student.PrivatePaperProblems = Paper;
                        student.UseClient = DBUtil.DB2Value(reader["useclient"], "").ToString();
                        student.TotalProblems = Convert.ToInt32(DBUtil.DB2Value(reader["totalproblems"], 0));
                        student.TimeSpell = Convert.ToInt32(DBUtil.DB2Value(reader["timespell"], 0).ToString());
                        student.AddTime = Convert.ToInt32(DBUtil.DB2Value(reader["addtime"], 0).ToString());
                        reader.Close();
                        reader.Dispose();
                        return student;
                    }
                    reader.Close();
                    reader.Dispose();
                }
                return null;
          
        }

        /// <summary>
        /// 查找查询在某次考试中的学生是否存在
        /// </summary>
        /// <param name="name">查询条件</param>
        public static List<USERINFO> IsExist(string name)
        {
           
          
                // The same input is compared against both login name and display name. A value
                // that equals one user's name and another user's display name therefore returns
                // both users.
                string sql = @"select userid,name,chinesename from userinfo where name=@name or chinesename=@chinesename";
                List<USERINFO> userinfo = new List<USERINFO>();
                IDBHelper helper = DBUtil.GetInstance();
                DataTable dt = new DataTable();
                DbParameter[] parameter = { helper.MakeInParam("name", name), helper.MakeInParam("chinesename", name) };
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {
                    USERINFO info = new USERINFO();
                    // Columns are read by position, so the select order userid, name, chinesename
                    // must be kept.
                    info.UserID = Convert.ToInt32(row[0]);
                    info.Name = row[1].ToString();
                    info.ChineseName = row[2].ToString();
                    userinfo.Add(info);
                }
                return userinfo;
           
        }
        [Obsolete]
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID)
        {
            // Delegates to the full overload with 0 problems, an empty position and an empty
            // password. GetNull then receives those values.
            return InsertToTestStudent(TestArrangeID, StudentUserID, PaperID, 0, string.Empty,string.Empty);
        }
        [Obsolete]
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID, int totalProblems)
        {
            // Same as the shorter overload but with a given problem count.
            return InsertToTestStudent(TestArrangeID, StudentUserID, PaperID, totalProblems, string.Empty,string.Empty);
        }
        /// <summary>
        /// 往Teststudent表插入数据，如果没有TotalProblems的话请传0进去。
        /// </summary>
        /// <param name="TestArrangeID">考试安排Id</param>
        /// <param name="StudentUserID">学生用户Id</param>
        /// <param name="PaperID">试卷Id</param>
        /// <param name="totalProblems">总题数</param>
        /// <returns></returns>
        public static bool InsertToTestStudent(int TestArrangeID, int StudentUserID, int PaperID, int totalProblems, string position,string testpass)
        {
            // Any exception, such as a duplicate student for the arrangement, is logged and turned
            // into false. The caller sees only whether the insert succeeded.
            try
            {
                // ServerName is written as the fixed literal 'localhost' for every new row. Other
                // teststudent columns take their database defaults.
                string sql = @"insert into teststudent(TestArrangeID,StudentUserID,PaperID,totalproblems,Position,TestPassword,ServerName) values(@TestArrangeID,@StudentUserID,@PaperID,@totalproblems,@position,@TestPassword,'localhost')";
                IDBHelper helper = DBUtil.GetInstance();
                // GetNull wraps the total, the position and the password, so their null or empty
                // handling is up to DBUtil.GetNull.
                DbParameter[] parameter = { helper.MakeInParam("TestArrangeID", TestArrangeID), helper.MakeInParam("StudentUserID", StudentUserID)
                                              ,helper.MakeInParam("PaperID", PaperID),helper.MakeInParam("totalproblems",DBUtil.GetNull(totalProblems))
                                        ,helper.MakeInParam("position",DBUtil.GetNull(position)),helper.MakeInParam("TestPassword",DBUtil.GetNull(testpass))
                                          };
                if(helper.ExecuteNonQuery(sql,parameter)>0)
                  return true;
                return false;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "InsertToTestStudent", "TestPaperStudentsService.InsertToTestStudent" + ex.Message + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Adds an invigilator to the arrangement unless the pair already exists.
        /// </summary>
        public static bool InsertToExamInvigilator(int TestArrangeID, int teacherID)
        {
            // The IF NOT EXISTS guard runs in the same batch as the insert. A duplicate therefore
            // affects no rows and the method returns false rather than throwing.
            string sql = @"if not exists(select * from ExamInvigilator where TestArrangeID=@TestArrangeID and UserID=@UserID)" + Environment.NewLine;
            sql += @"insert into ExamInvigilator(TestArrangeID,UserID) values(@TestArrangeID,@UserID)";
           
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameter = { helper.MakeInParam("TestArrangeID", TestArrangeID), helper.MakeInParam("UserID", teacherID) };
            if (helper.ExecuteNonQuery(sql, parameter) > 0)
                return true;
            return false;

        }

        /// <summary>
        /// Inserts a full teststudent row from the object and returns the affected-row count,
        /// normally 1.
        /// </summary>
        public static int AddTestStudent(TestStudent stu)
        {
            string sql = @"insert into teststudent(testArrangeid,studentuserid,paperid,position,curposition,logintimes,finishedproblems,commitstatus,committime,logintime,begintime,status,lastupdated,useclient,totalproblems,servername,timespell) ";
            sql += @" values(@testArrangeid,@studentuserid,@paperid,@position,@curposition,@logintimes,@finishedproblems,@commitstatus,@committime,@logintime,@begintime,@status,@lastupdated,@useclient,@totalproblems,@servername,@timespell)";
            IDBHelper helper = DBUtil.GetInstance();
            // Empty strings are turned into null on the caller's object itself. After the call the
            // caller's TestStudent holds null where it held "".
            if (string.IsNullOrEmpty(stu.Position))
                stu.Position = null;
            if (string.IsNullOrEmpty(stu.CurPosition))
                stu.CurPosition = null;
            if (string.IsNullOrEmpty(stu.Status))
                stu.Status = null;
            if (string.IsNullOrEmpty(stu.PrivatePaperProblems))
                stu.PrivatePaperProblems = null;
            if (string.IsNullOrEmpty(stu.UseClient))
                stu.UseClient = null;
            if (string.IsNullOrEmpty(stu.ServerName))
                stu.ServerName = null;
            DbParameter[] parameter ={ helper.MakeInParam("testArrangeid", stu.TestArrangeID), helper.MakeInParam("studentuserid", stu.StudentUserID),
                                       helper.MakeInParam("paperid",stu.PaperID),helper.MakeInParam("position",DBUtil.GetNull(stu.Position)), helper.MakeInParam("curposition",DBUtil.GetNull(stu.CurPosition)),
                                       helper.MakeInParam("logintimes",DBUtil.GetNull(stu.LoginTimes)),helper.MakeInParam("finishedproblems",DBUtil.GetNull(stu.FinishedProblems)),
                                       helper.MakeInParam("commitstatus",DBUtil.GetNull(stu.CommitStatus)),helper.MakeInParam("committime",DBUtil.GetNull(stu.CommitTime)),
                                       helper.MakeInParam("logintime",DBUtil.GetNull(stu.LoginTime)),helper.MakeInParam("begintime",DBUtil.GetNull(stu.BeginTime)),
                                       helper.MakeInParam("status",DBUtil.GetNull(stu.Status)),helper.MakeInParam("lastupdated",DBUtil.GetNull(stu.LastUpdated)),
                                       helper.MakeInParam("useclient",DBUtil.GetNull(stu.UseClient)),helper.MakeInParam("totalproblems",DBUtil.GetNull(stu.TotalProblems)),
                                       helper.MakeInParam("servername",DBUtil.GetNull(stu.ServerName)),helper.MakeInParam("timespell",DBUtil.GetNull(stu.TimeSpell))
                                   };
                return Convert.ToInt32(helper.ExecuteNonQuery(sql, parameter));
           
        }
        /// <summary>
        /// 删除某次考试的学生
        /// </summary>
        /// <param name="testArrangeID">试卷安排ID</param>
        /// <param name="delIDs">学生Ids</param>
        /// <returns></returns>
        public static bool DeleteStudent(int testArrangeID, int delIDs)
        {
            // This one column list serves both the insert into TestResults_History and, in the
            // second batch, the insert into TestResults. Both target tables must therefore have
            // these columns.
            string field = "[STUDENTUSERID],[STUDENTUSERNAME],[PAPERID],[PROBLEMID],[TYPE],[VALUE],[VALUETEXT],[SCORED],[SCORE],[Right],[TimeSpend],[Index],[Marked],[Comments],[LASTUPDATED],[Revision]";

           
            IDBHelper helper = DBUtil.GetInstance();
            // The first batch runs only when the student still has cached answers for the
            // arrangement's paper. In that case the student's current TestResults rows are copied
            // into history and then deleted, making room for the cache.
            string sql = @"if exists(select * from answersheet_cache where  paperid=(select paperid from TestArrange where Testarrangeid=@testarrangeid) and  STUDENTUSERID=@studentuserid )" + Environment.NewLine;
            sql += "begin" + Environment.NewLine;
            sql += @"   insert into TestResults_History(" + field + @") select " + field + @" from TestResults where  paperid=(select paperid from TestArrange where Testarrangeid=@testarrangeid) and STUDENTUSERID=@studentuserid "
                + Environment.NewLine;
            sql += @"    delete from TestResults where  paperid=(select paperid from TestArrange where Testarrangeid=@testarrangeid) and STUDENTUSERID=@studentuserid " + Environment.NewLine;
            sql += "end" + Environment.NewLine;
            DbParameter[] parameter ={ helper.MakeInParam("testarrangeid",testArrangeID),helper.MakeInParam("studentuserid",delIDs)};            
            // The result of the first batch is not checked. Its work is only the archiving step
            // before the second batch.
            helper.ExecuteNonQuery(sql, parameter); 
            
            // The second batch moves the cached answers into TestResults and clears the cache. It
            // then copies the teststudent row into TESTSTUDENT_DELETE before deleting it. Each
            // copy comes before its matching delete, so nothing is removed before it is saved.
            sql = @"insert into TestResults(" + field + @") select " + field + @" from Answersheet_cache where PAPERID=(select paperid from TestArrange where Testarrangeid=@testarrangeid) and STUDENTUSERID=@studentuserid "
                + Environment.NewLine;
            sql += @"delete from answersheet_cache where  paperid=(select paperid from TestArrange where Testarrangeid=@testarrangeid) and STUDENTUSERID=@studentuserid" + Environment.NewLine;

            // The column list for TESTSTUDENT_DELETE. It has to match the columns of both
            // TESTSTUDENT and the delete table.
            string studentField = "[TestArrangeID],[StudentUserID],[PaperID],[Position],[CurPosition],[TotalProblems],[FinishedProblems],[LoginTime],[LoginTimes],[BeginTime],"
                + "[CommitTime],[CommitStatus],[Status],[TimeSpell],[AddTime],[HasPrivatePaper],[PrivatePaper],[ProblemIDs],[PrivatePaperID],[ServerName],[RegStatus],[RegTime],"
                + "[RegCheckTime],[TestPassword],[ForceReason],[UseClient],[Device],[CreateTime],[LastUpdated]";
            sql += @"insert into TESTSTUDENT_DELETE (" + studentField + ") select" + studentField + " from TESTSTUDENT where testarrangeid=@testarrangeid and studentuserid=@studentuserid" + Environment.NewLine;
            sql += @"delete teststudent where testarrangeid=@testarrangeid and studentuserid=@studentuserid";

            parameter = new DbParameter[] { helper.MakeInParam("testarrangeid", testArrangeID), helper.MakeInParam("studentuserid", delIDs) };
            // Returns true when the second batch reports any affected rows. A student with no
            // cache and no teststudent row returns false.
            if (helper.ExecuteNonQuery(sql, parameter) > 0)
            {
                return true;
                
            }
            return false;
           
        }
        public static bool DeleteInvigilator(int testArrangeID, int userID)
        {

                // Removes one invigilator from the arrangement. Returns false when that pair was
                // not stored.
                string sql = @"delete ExamInvigilator where testarrangeid=@testarrangeid and userID=@userID ";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("testarrangeid", testArrangeID), helper.MakeInParam("userID", userID) };
                if (helper.ExecuteNonQuery(sql, parameter) > 0)
                    return true;
                return false;
          
        }
        /// <summary>
        /// （过时的方法，不建议使用）删除某次考试的一个学生（单个删除）
        /// </summary>
        /// <param name="testArrangeID">考试安排Id</param>
        /// <param name="userid">学生Id</param>
        [Obsolete]
        public static bool DeleteStudentInfo(int testArrangeID, int userid)
        {
          
                // Deletes the teststudent row directly, without the archiving that DeleteStudent
                // does.
                string sql = @"delete teststudent where testarrangeid=@testarrangeid and studentuserid=@studentuserid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("testarrangeid", testArrangeID), helper.MakeInParam("studentuserid", userid) };
                if (helper.ExecuteNonQuery(sql, parameter) > 0)
                    return true;
                return false;
          
        }
        /// <summary>
        /// 批量删除已经存在某次考试的学生
        /// </summary>
        /// <param name="paperID">试卷Id</param>
        /// <param name="userids">学生Ids</param>
        public static bool DeleteExistStudentInfo(int paperID, string userids)
        {
            // The id list is checked once and then reused in the TESTSTUDENT_HISTORY insert, the
            // ANSWERSHEET_HISTORY insert and the four deletes of the batch below.
            userids = DALUtil.CheckIntArray(userids);
            string field1 = "[TestArrangeID],[StudentUserID],[PaperID],[Position],[CurPosition],[LoginTimes],[FinishedProblems],[CommitStatus],[CommitTime],[LoginTime]";
            string field2 = ",[BeginTime],[Status],[HasPrivatePaper],[PrivatePaper],[PrivatePaperID],[LastUpdated],[UseClient],[TotalProblems],[TimeSpell],[ServerName]";
            string field3 = ",[AllowEnter],[AddTime],[RegStatus],[RegTime],[RegCheckTime],[CreateTime],[ProblemOrder],[TestPassword],[ForceReason]";

            string field_ansh_1 = "[STUDENTID],[TESTARRANGEID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode]";
            string field_ansh_2 = ",[PrivatePaper],[PrivatePaperID],[BeginTime],[CommitTime],[TimeSpell],[StudentComments],[TeacherSummary]";

            // Archives the full teststudent rows of the listed students for the paper before any
            // deletes run in the same batch.
            string sql = " insert into TESTSTUDENT_HISTORY(" + field1 + field2 + field3 + ") select " + field1 + field2 + field3 + " from TESTSTUDENT where PaperID=@paperID and StudentUserID in (" + userids + ")  ";
            // Answer sheets are keyed by login name, so they are joined to userinfo by name and
            // then to teststudent. That adds the arrangement id and the private paper and timing
            // fields to each archived sheet.
            sql += " insert into ANSWERSHEET_HISTORY(" + field_ansh_1 + field_ansh_2 + ") select ans.STUDENTID,ts.TestArrangeID, ans.PAPERID,ans.STUDENTNAME, ";
            sql += " ans.DATESUBMITTED,ans.RESULTS,ans.VALID,ans.SCORE,ans.SCORED,ans.PASSED,ans.NOTES, ans.LASTUPDATED,ans.OFFLINEMODE, ";
            // TimeSpell is rounded up to a whole number, so 12.2 is stored as 13 in the history
            // table.
            sql += " ts.PrivatePaper,ts.PrivatePaperID,ts.BeginTime,ts.CommitTime,CAST(ceiling(ts.TimeSpell) as int) as TimeSpell,ans.StudentComments,ans.TeacherSummary from ANSWERSHEET ans ";
            sql += " inner join USERINFO u on ans.STUDENTID=u.NAME ";
            sql += " inner join TESTSTUDENT ts on ts.StudentUserID=u.USERID and ts.PaperID=@PaperID  where ans.PAPERID=@paperID and u.USERID in ("
                + userids + ") ";
            // The deletes come after both history inserts. The ANSWERSHEET_HISTORY insert joins
            // TESTSTUDENT, so it has to run before TESTSTUDENT is cleared.
            sql += " delete Answersheet_cache where PaperID=@paperID and StudentUserID in (" + userids + ")";
            sql += " delete TestResults where PaperID=@paperID and StudentUserID in (" + userids + ")";
            sql += " delete TESTSTUDENT where PaperID=@paperID and StudentUserID in (" + userids + ")";
            // Answer sheets are deleted by the login names of the listed users, because
            // ANSWERSHEET stores STUDENTID as a name.
            sql += " delete  ANSWERSHEET  where PAPERID=@paperID and STUDENTID in(select NAME from USERINFO where USERID in("+userids+"))";
            IDBHelper helper = DBUtil.GetInstance();
            // Returns true when any statement in the batch affected rows.
            if(helper.ExecuteNonQuery(sql, helper.MakeInParam("paperID",paperID))>0)
                return true;
            return false;
        }

        /// <summary>
        /// 得到某次考试中没有座位号的学生数
        /// </summary>
        /// <param name="TestArrangeid">考试安排Id</param>
        /// <returns>学生人数</returns>
        public static int GetStudentCount(int TestArrangeid)
        {
           
          
                // Counts students in the arrangement whose Position is NULL or empty, that is,
                // students who have no seat yet.
                string sql = @"select count(*) as number from teststudent where testarrangeid=@testarrangeid and (Position ='' or  Position is null)";
                IDBHelper helper = DBUtil.GetInstance();
                using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("testarrangeid", TestArrangeid)))
                {
                    if (reader.Read())
                    {
                        // COUNT returns one row, so this branch is the normal path. The 0 returned
                        // below covers a reader with no row.
                        int missingSeats = Convert.ToInt32(reader[0]);
                        reader.Close();
                        reader.Dispose();
                        return missingSeats;
                    }
                    reader.Close();
                    reader.Dispose();
                }
                return 0;
          
        }
        /// <summary>
        /// 查找在考试时间点和这次考试有冲突的考生
        /// </summary>
        public static List<int> GetOtherTestArrangeStudentID(int testArrangeID, string studentIDs)
        {
           
            // Finds arrangements whose begin or end time falls inside the given arrangement's time
            // window. It then returns which of the listed students are enrolled in any of them.
            string sql = @"select distinct StudentUserID from TESTSTUDENT ts where ts.TestArrangeID in (select TestArrangeID from TESTARRANGE ta inner join PAPER p on ta.PaperID=p.PAPERID ";
            sql += " where ta.TestBeginTime between (select TestBeginTime from TESTARRANGE where TestArrangeID=@TestArrangeID)  ";
            sql += " and (select TestEndTime from TESTARRANGE where TestArrangeID=@TestArrangeID) ";
            sql += " or ta.TestEndTime between (select TestBeginTime from TESTARRANGE where TestArrangeID=@TestArrangeID)  ";
            sql += " and (select TestEndTime from TESTARRANGE where TestArrangeID=@TestArrangeID) and p.DeleteFlag=0 ) ";
            // The given arrangement itself is excluded. DISTINCT makes a student in two clashing
            // arrangements appear once in the list.
            sql = sql + " and ts.TestArrangeID!=@TestArrangeID  and ts.StudentUserID in(" + DALUtil.CheckIntArray(studentIDs) + ") ";
            List<int> students = new List<int>();
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            helper.Fill(dt, sql, helper.MakeInParam("TestArrangeID", testArrangeID));
            foreach (DataRow row in dt.Rows)
                students.Add(Convert.ToInt32(row["StudentUserID"]));
            return students;
        }
        /// <summary>
        /// 判断要登录的考试是否和正在进行的考试有冲突
        /// </summary>
        /// <param name="testArrangeID">要登录的考试Id</param>
        /// <param name="userID">登录考试的人</param>
        public static bool isExistsOtherTestArrange(int testArrangeID,int userID)
        {
          
              // The three OR branches catch another arrangement that starts inside this window,
              // ends inside it, or covers it entirely. For this window of 9:00 to 11:00,
              // arrangements of 8:00 to 9:30, 10:30 to 12:00 and 8:00 to 12:00 all count.
              string  sql = " select top 1 TestArrangeID from TESTARRANGE ta where (TestBeginTime between (select TestBeginTime from TESTARRANGE where TestArrangeID=@TestArrangeID) ";
              sql += " and (select TestEndTime from TESTARRANGE where TestArrangeID=@TestArrangeID)  ";
              sql += "  or TestEndTime between (select TestBeginTime from TESTARRANGE where TestArrangeID=@TestArrangeID) ";
              sql += "  and (select TestEndTime from TESTARRANGE where TestArrangeID=@TestArrangeID) or (TestBeginTime <= (select TestBeginTime from TESTARRANGE where TestArrangeID=@TestArrangeID) and TestEndTime >= (select TestEndTime from TESTARRANGE where TestArrangeID=@TestArrangeID))) and ta.TestArrangeID<>@TestArrangeID   ";
              // Only arrangements the user is enrolled in and whose IsFreeTimeStart is 0 are
              // considered. userID is spliced in as an int.
              sql = sql + "  and ta.TestArrangeID in(select  TestArrangeID from TESTSTUDENT where StudentUserID=" + userID + ") and IsFreeTimeStart=0 ";
              // The arrangement's paper must exist with DeleteFlag=0, so arrangements of deleted
              // papers never count as a conflict.
              sql += " and ta.PaperID = (select PaperID from PAPER where PAPERID=ta.PaperID and DeleteFlag=0)";
                IDBHelper helper = DBUtil.GetInstance();
                using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("TestArrangeID", testArrangeID)))
                {
                    // One row is enough to report a conflict, so the method returns true without
                    // reading further.
                    if (reader.Read())
                    {
                        reader.Dispose();
                        return true;
                    }
                    reader.Close();
                    reader.Dispose();
                }
                return false;
          
        }

        /// <summary>
        /// 根据传入的参数得到在某次考试中的学生数量
        /// </summary>
        /// <param name="TestArrangeid">考试安排Id</param>
        public static int GetStudentTotalCount(int TestArrangeid)
        {
            
                // Counts every student in the arrangement, whether or not a seat is assigned.
                // Returns 0 for an arrangement with no students.
                string sql = @"select count(*) as number from teststudent where testarrangeid=@testarrangeid";
                IDBHelper helper = DBUtil.GetInstance();
                using (IDataReader reader = helper.ExecuteReader(sql, helper.MakeInParam("testarrangeid", TestArrangeid)))
                {
                    if (reader.Read())
                    {
                        int totalCount = Convert.ToInt32(reader[0]);
                        reader.Close();
                        reader.Dispose();
                        return totalCount;
                    }
                    reader.Close();
                    reader.Dispose();
                }
                return 0;
          
        }
        
        /// <summary>
        /// 更新在某次考试中学生的座位号（对应TestStudent的Position）
        /// </summary>
        /// <param name="studentuserid">学生用户Id</param>
        /// <param name="postition">座位号</param>
        /// <param name="testarrangeid">考试安排Id</param>
        public static bool UpdateStudentPosition(int studentuserid, string postition, int testarrangeid)
        {

                // Sets one student's seat in the arrangement. Returns false when the student is
                // not enrolled there.
                string sql = @"update teststudent set position=@position where studentuserid=@studentuserid and testarrangeid=@testarrangeid";
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter ={helper.MakeInParam("studentuserid", studentuserid),helper.MakeInParam("position", postition),helper.MakeInParam("testarrangeid", testarrangeid)};
                if (helper.ExecuteNonQuery(sql, parameter) > 0)
                    return true;
                return false;
          
        }
        /// <summary>
        /// 查找在某次考试中学生的座位号
        /// </summary>
        /// <param name="testarrangeid">考试安排Id</param>
        /// <returns>返回包含学生座位号的list</returns>
        public static List<TestStudent> SelectTestStudentInfo(int testarrangeid)
        {
            
              // Returns only the key columns and seats for every student in the arrangement. A
              // NULL Position becomes an empty string.
              string  sql = "select testArrangeID,StudentUserID,PaperID,Position from teststudent where testarrangeid=@testarrangeid ";
              List<TestStudent> stuList = new List<TestStudent>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("testarrangeid", testarrangeid) };
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {
                    TestStudent stu = new TestStudent();
                    stu.TestArrangeID = Convert.ToInt32(row["TESTARRANGEID"]);
                    stu.StudentUserID = Convert.ToInt32(row["STUDENTUSERID"]);
                    stu.PaperID = Convert.ToInt32(row["PAPERID"]);
                    stu.Position = DBUtil.DB2Value(row["Position"],"").ToString();
                    stuList.Add(stu);
                }
                return stuList;
           
        }
        public static int GetUserAddTime(int userID)
        {
           
                // Takes the AddTime of the user's arrangement with the latest end time, among
                // those where AddTime is above 0 and the student has not committed, meaning
                // CommitStatus is NULL or below 1.
                string sql = @"select top 1 ts.addtime from teststudent ts inner join testarrange ta on ta.testarrangeid=ts.testarrangeid ";
                sql += @" where studentuserid=@studentuserid and isnull(ts.addtime,0)>0 and isnull(ts.commitstatus,0)<1 order by testendtime desc  ";

                IDBHelper helper = DBUtil.GetInstance();
                DataTable dt = new DataTable();
                // With no matching row, the scalar result is null or DBNull. Convert.ToInt32 gives
                // 0 for null, so callers treat 0 as no added time.
                return Convert.ToInt32(helper.ExecuteScalar(sql,helper.MakeInParam("studentuserid",userID)));
          
        }
        /// <summary>
        /// 更新相应考试的学生的座位号（清权限）
        /// </summary>
        /// <param name="testarrangeid"></param>
        public static bool UpdateStudentPosition(int testarrangeid)
        {
           
                // Clears the seat of every student in the arrangement to NULL. GetStudentCount
                // then counts them all as unseated.
                string sql = "update teststudent set Position = null where testarrangeid=@testarrangeid";
                IDBHelper helper = DBUtil.GetInstance();
                if(helper.ExecuteNonQuery(sql,helper.MakeInParam("testarrangeid",testarrangeid))>0)
                    return true;
                return false;
         
        }
        /// <summary>
        /// 更新考生所使用的IP地址
        /// </summary>
        /// <param name="testarrangeid">考试安排Id</param>
        /// <param name="url">地址值</param>
        /// <param name="studentids">studentids</param>
        public static bool UpdateStudentServerName(int testarrangeid, string url, string studentids)
        {
           
                // Sets the same ServerName for the listed students of the arrangement. The id list
                // passes through CheckIntArray.
                string sql = "update teststudent set ServerName = @ServerName where testarrangeid=@testarrangeid and StudentUserID in(" + DALUtil.CheckIntArray(studentids) + ")";
                IDBHelper helper = DBUtil.GetInstance();
                if (helper.ExecuteNonQuery(sql, helper.MakeInParam("testarrangeid", testarrangeid),helper.MakeInParam("ServerName",url)) > 0)
                    return true;
                return false;
          
        }
        public static bool UpdateProblemOrder(int testArrangeID, int studentUserID, string problemOrder)
        {
            string sql=string.Empty;
            // Stores a student's problem id order for one arrangement. GetNull wraps the order
            // string.
            sql = @" update teststudent set ProblemIDs = @ProblemIDs where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={helper.MakeInParam("testArrangeID", testArrangeID),helper.MakeInParam("studentUserID", studentUserID)
                                ,helper.MakeInParam("ProblemIDs",DBUtil.GetNull(problemOrder))};
            return helper.ExecuteNonQuery(sql, parameters) > 0;
        }
        public static bool UpdateStudentProblemOrder(int paperID, int studentUserID, string problemOrder)
        {
            string sql=string.Empty;
            // The same update keyed by paper instead of arrangement, matching the paper-based
            // readers such as GetStudentProblemOrder(paperID, studentUserID).
            sql = @" update teststudent set ProblemIDs = @ProblemIDs where paperID=@paperID and StudentUserID=@studentUserID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={helper.MakeInParam("paperID", paperID),helper.MakeInParam("studentUserID", studentUserID)
                                ,helper.MakeInParam("ProblemIDs",DBUtil.GetNull(problemOrder))};
            return helper.ExecuteNonQuery(sql, parameters) > 0;
        }

        /// <summary>
        /// 根据考试ID和学生Id查找学生的座位
        /// </summary>
        /// <param name="testArrangeID">考试Id</param>
        /// <param name="studentUserID">学生Id(UserID) </param>
        /// <returns></returns>
        public static string GetSudentPosition(int testArrangeID, int studentUserID)
        {
          
                string sql = "select Position from TestStudent where TestArrangeID=@testArrangeID and StudentUserID=@studentUserID";
                IDBHelper helper = DBUtil.GetInstance();
                // Returns an empty string both when the student is not enrolled and when no seat
                // is set.
                return DBUtil.DB2Value(helper.ExecuteScalar(sql, helper.MakeInParam("testArrangeID", testArrangeID), helper.MakeInParam("studentUserID", studentUserID)),"").ToString();
            
        }
        /// <summary>
        /// 获取某次考试的所有学生的Id
        /// </summary>
        /// <param name="testArrangeID">考试Id</param>
        public static List<int> GetStudentIDsByArrangeID(int testArrangeID)
        {
           
                // Returns the user ids of every student in the arrangement, in the order the
                // database returns them.
                string sql = @"select StudentUserID from teststudent where testarrangeid=@testarrangeid";
                List<int> stuList = new List<int>();
                DataTable dt = new DataTable();
                IDBHelper helper = DBUtil.GetInstance();
                DbParameter[] parameter = { helper.MakeInParam("testarrangeid", testArrangeID) };
                helper.Fill(dt, sql, parameter);
                foreach (DataRow row in dt.Rows)
                {
                    stuList.Add(Convert.ToInt32(row[0]));
                }
                return stuList;
            
        }

        /// <summary>
        /// 获取某一试卷所有的学生userid
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static List<int> GetStudentIDsByPaperID(int paperID)
        {

            // Returns the user ids enrolled under any arrangement of the paper. A student is
            // listed once per teststudent row.
            string sql = @"select StudentUserID from teststudent where PaperID=@paperid";
            List<int> stuList = new List<int>();
            DataTable dt = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameter = { helper.MakeInParam("paperid", paperID) };
            helper.Fill(dt, sql, parameter);
            foreach (DataRow row in dt.Rows)
            {
                stuList.Add(Convert.ToInt32(row[0]));
            }
            return stuList;

        }

        /// <summary>
        /// 根据考试ID和学生Id修改学生的随机试卷
        /// </summary>
        /// <param name="arrangeID">考试ID</param>
        /// <param name="studentID">学生ID(UserID)</param>
        /// <param name="paperProblems">随机试卷题数信息</param>
        [Obsolete]
        public static bool ModifyStudentPaper(int arrangeID, int studentID, string paperProblems)
        {

            string sql = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            if (!string.IsNullOrEmpty(paperProblems))
            {
                // Writes the compressed paper to PrivatePaper. The readers restore it with
                // UnCompress.
                byte[] arrPaper = DALUtil.Compress(paperProblems);
                sql = "update teststudent set PrivatePaper = @privatePaper , HasPrivatePaper=1 where testarrangeid=@testarrangeid and StudentUserID=@studentID";
                DbParameter[] parameters = {helper.MakeInParam("testarrangeid", arrangeID),helper.MakeInParam("studentID",studentID)
                                    ,helper.MakeInParam("privatePaper",arrPaper)};
                return helper.ExecuteNonQuery(sql, parameters) > 0;
            }
            else
            {
                // With an empty paper, this branch nulls PrivatePaperProblems and sets
                // HasPrivatePaper to 0. PrivatePaper keeps whatever bytes it held.
                sql = "update teststudent set PrivatePaperProblems = null , HasPrivatePaper=0 where testarrangeid=@testarrangeid and StudentUserID=@studentID";
                DbParameter[] parameters = { helper.MakeInParam("testarrangeid", arrangeID), helper.MakeInParam("studentID", studentID) };
                return helper.ExecuteNonQuery(sql, parameters) > 0;
            }
        }

        /// <summary>
        /// 根据试卷ID和学生Id修改学生的随机试卷
        /// </summary>
        /// <param name="paperID">试卷ID</param>
        /// <param name="studentID">学生ID(UserID)</param>
        /// <param name="paperProblems">随机试卷题数信息</param>
        public static bool ModifyStudentPaperByPaperID(int paperID, int studentID, string paperProblems)
        {

            string sql = string.Empty;
            Logger.Log(Logger.LEVEL.ERROR, "TestPaperStudentService.ModifyStudentPaperByPaperID"
                , string.Format("调试，修改学生随机试卷paperID:{0},studentID:{1}", paperID, studentID));
            string sqlCount = string.Empty;
            int pCount = 0;
            byte[] arrPaper = null;
            if (!string.IsNullOrEmpty(paperProblems))
            {
                // Setting XmlResolver to null stops the parser from resolving external resources
                // referenced in the paper XML.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(paperProblems);
                // TotalProblems is the number of PROBLEMS/PROBLEM nodes under the root element. A
                // paper with 25 such nodes stores 25.
                pCount = doc.DocumentElement.SelectNodes("PROBLEMS/PROBLEM").Count;
                // The update runs only when the student has no private paper yet. An existing
                // private paper is kept, and the method then returns false because no row changed.
                sql = "if not exists(select 1 from teststudent where paperid=@paperID and StudentUserID=@studentID and HasPrivatePaper=1)" + Environment.NewLine;
                arrPaper = DALUtil.Compress(paperProblems);
                // pCount is spliced in as an int. The compressed bytes are bound as @arrPaper.
                sql += " update teststudent set PrivatePaper=@arrPaper, HasPrivatePaper=1,TotalProblems=" + pCount + " where paperid=@paperid and StudentUserID=@studentID";

                Logger.Log(Logger.LEVEL.INFO, "TestPaperStudentService.ModifyStudentPaperByPaperID"
                , string.Format("调试，修改学生随机试卷paperID:{0},studentID:{1}", paperID, studentID) + "题数：" + pCount);

            }
            else
            {
                //备份原来已经答题的结果到AnswerSheet_Delete、删除答案
                sql = "if exists(select 1 from teststudent where paperid=@paperID and StudentUserID=@studentID and HasPrivatePaper=1)" + Environment.NewLine;
                // The backup and the deletes inside BEGIN and END run only when the student
                // currently has a private paper. Otherwise only the final update runs.
                sql += "begin" + Environment.NewLine;
                sql += @"   insert into ANSWERSHEET_DELETE ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])
   select [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] from [AnswerSheet] 
   where paperid=@paperid and studentid=(select name from userinfo where userid=@studentID)
";
                sql += @"   delete from AnswerSheet where paperid=@paperid and studentid=(select name from userinfo where userid=@studentID)" + Environment.NewLine;
                sql += @"   delete from AnswerSheet_Cache where paperid=@paperid and StudentUserID=@studentID" + Environment.NewLine;
                sql += "end" + Environment.NewLine;
                // This update runs in both cases. It stores @arrPaper, which is null in this
                // branch, and sets HasPrivatePaper and TotalProblems to 0.
                sql += " update teststudent set PrivatePaper = @arrPaper , HasPrivatePaper=0,TotalProblems=0 where paperid=@paperid and StudentUserID=@studentID";
                Logger.Log(Logger.LEVEL.INFO, "TestPaperStudentService.ModifyStudentPaperByPaperID"
                , string.Format("调试，清除学生随机试卷paperID:{0},studentID:{1}为null!", paperID, studentID));
            }


            IDBHelper helper = DBUtil.GetInstance();
            // arrPaper is null when no paper XML was given. GetNull wraps it so the column can be
            // cleared.
            DbParameter[] parameters ={helper.MakeInParam("paperid",paperID),helper.MakeInParam("studentID",studentID)
                                    ,helper.MakeInParam("arrPaper",DBUtil.GetNull(arrPaper))};
            if (helper.ExecuteNonQuery(sql, parameters) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 查找学生随机试卷题目
        /// </summary>
        /// <param name="arrangeID">考试ID</param>
        /// <param name="studentID">学生ID(UserID)</param>
        /// <returns>学生试卷题目</returns>
        [Obsolete]
        public static string GetStudentPaperProblems(int arrangeID, int studentID)
        {
            // Keyed by arrangement. The paper-based GetStudentPaperProblem does the same lookup by
            // paper id.
            string sql = "select PrivatePaper,PrivatePaperProblems from TestStudent where TestArrangeID=@arrangeID and StudentUserID=@studentID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={helper.MakeInParam("arrangeID", arrangeID),helper.MakeInParam("studentID", studentID)};
            string Paper = string.Empty;
            using (IDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                if (reader.Read())
                {
                    // The compressed column takes priority. The text column is used only when
                    // PrivatePaper is NULL.
                    if (!DBNull.Value.Equals(reader["PrivatePaper"]))
                    {
                        Paper = DALUtil.UnCompress((byte[])reader["PrivatePaper"]);
                    }
                    else
                    {
                        Paper = DBUtil.DB2Value(reader["PrivatePaperProblems"], string.Empty).ToString();
                    }
                }
            }
            // Returns an empty string when the student has no row in the arrangement.
            return Paper;
        }

        /// <summary>
        ///  查找学生随机试卷题目
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <param name="studentID">学生ID(UserID)</param>
        /// <returns>学生试卷题目</returns>
        public static string GetStudentPaperProblem(int paperid, int studentID)
        {
            // Reads the private paper of one student in one paper. There are two sources:
            // compressed PrivatePaper first, then PrivatePaperProblems.
            string sql = "select PrivatePaper,PrivatePaperProblems from TestStudent where PaperID=@paperid and StudentUserID=@studentID ";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters = {helper.MakeInParam("paperid",paperid),helper.MakeInParam(
                                      "studentID",studentID)};
            string Paper = string.Empty;
            using (IDataReader reader = helper.ExecuteReader(sql, parameters))
            {
                if (reader.Read())
                {
                    if (!DBNull.Value.Equals(reader["PrivatePaper"]))
                    {
                        Paper = DALUtil.UnCompress((byte[])reader["PrivatePaper"]);
                    }
                    else
                    {
                        Paper = DBUtil.DB2Value(reader["PrivatePaperProblems"], string.Empty).ToString();
                    }
                    reader.Close();
                    reader.Dispose();
                    return Paper;
                }
                reader.Close();
                reader.Dispose();
            }
            // Reached when no row exists, and returns an empty string.
            return Paper;
        }

        /// <summary>
        /// 查看学生是否存在随机试卷
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="studentID"></param>
        /// <returns></returns>
        public static bool HasPrivatePaper(int paperid, int studentID)
        {
            string sql = "select HasPrivatePaper from TestStudent where PaperID=@paperid and StudentUserID=@studentID ";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters = {helper.MakeInParam("paperid",paperid),helper.MakeInParam(
                                      "studentID",studentID)};
            // A missing row or a NULL value both give false.
            return Convert.ToBoolean(DBUtil.DB2Value(helper.ExecuteScalar(sql,parameters), false));
        }

        /// <summary>
        /// 根据考试Id查出学生的题目顺序
        /// </summary>
        /// <param name="testArrangeID">考试Id</param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetStudentProblemOrder(int testArrangeID)
        {
            // Returns StudentUserID and the ProblemOrder column for the arrangement. The V2 method
            // reads ProblemIDs, the column the update methods write.
            string sql = "select StudentUserID,ProblemOrder from TestStudent where testArrangeID=@testArrangeID";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("testArrangeID", testArrangeID));
            return dt;
        }

        /// <summary>
        /// 得到某次考试中的学生试题顺序的表
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <returns></returns>
        public static DataTable GetStudentProblemOrderV2(int testArrangeID)
        {
            // Returns one row per student, with the ProblemIDs values written by
            // UpdateProblemOrder and UpdateStudentProblemOrder.
            string sql = "select StudentUserID,ProblemIDs from TestStudent where testArrangeID=@testArrangeID";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, helper.MakeInParam("testArrangeID", testArrangeID));
            return dt;
        }

        /// <summary>
        /// 得到某个学生试卷的题目顺序
        /// </summary>
        /// <param name="paperID">试卷Id</param>
        /// <param name="studentUserID">学生Id</param>
        /// <returns></returns>
        public static string GetStudentProblemOrder(int paperID, int studentUserID)
        {
            string strOrder = string.Empty;
            try
            {
                string sql = "select ProblemIDs from TestStudent where paperID=@paperID and StudentUserID=@studentUserID";
                IDBHelper helper = DBUtil.GetInstance();
                // A missing row or a NULL ProblemIDs gives an empty string.
                return DBUtil.DB2Value(helper.ExecuteScalar(sql, helper.MakeInParam("paperID", paperID),
                    helper.MakeInParam("studentUserID", studentUserID)), "").ToString();
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as an empty order, the same result as a student
                // with no order stored.
                Logger.Log(Logger.LEVEL.ERROR, "GetStudentProblemOrder", ex.Message + ex.StackTrace);
            }
            return strOrder;
        }





        /// <summary>
        /// 当考生选中重考时候，可能需要重置相应的学生的信息。
        /// </summary>
        /// <param name="arrangeID">试卷安排Id</param>
        /// <param name="studentUserID">学生Id</param>
        public static bool ResetTestStudent(int arrangeID, int studentUserID)
        {
            // Logs the arrangement and student before clearing, so each reset is recorded.
            Logger.Log(Logger.LEVEL.INFO, "TestPaperStudentsService.ResetTestStudent", "重置考生状态。arrangeID:" + arrangeID + ",StudentUserID:" + studentUserID);
            
            string sql = string.Empty;
            // Clears the attempt state: private paper, logins, start, commit, status, time spent,
            // problem orders, progress, server and paper serial. Enrolment keys, Position,
            // TestPassword, TotalProblems and AddTime are left as they are.
            sql = @"update teststudent set PrivatePaper = null,HasPrivatePaper=0,loginTimes=null,
                    beginTime=null,loginTime=null,CommitStatus=null,CommitTime=null,Status=null,timespell=null,problemorder=null,problemIDs=null,FinishedProblems=null,servername=null,PrivatePaperSN=null
                    where testarrangeid=@testarrangeid and StudentUserID=@studentID";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={helper.MakeInParam("testarrangeid",arrangeID),helper.MakeInParam("studentID",studentUserID)};
            // Returns false when the student is not enrolled in the arrangement.
            return helper.ExecuteNonQuery(sql, parameters) > 0;
        }
    }
}
