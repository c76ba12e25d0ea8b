/*
 * Builds and runs SQL Server queries for score administration. It covers per-student counts, paged
 * student lists with score totals, per-paper score tables for current and archived data,
 * cross-paper advanced searches with exports, and per-student and per-course score listings. Every
 * public method is static and takes a fresh helper from DBUtil.GetInstance. Each one concatenates
 * filter fragments taken from its arguments or a search dictionary into the SQL text and returns a
 * DataTable, a list or a string. Paged methods use 'top limit ... not in (select top start ...)'
 * over the same joins and filters, plus a separate count query. The per-paper table methods fill a
 * table, add score columns computed in memory, then sort it with a DataView and filter it with
 * DataTable.Select before returning it.
 */
using System;
using Nature.DAL.Util;

using System.Data;
using System.Data.Common;
using System.Collections.Generic;

using Nature.Model;
using System.Transactions;
using Nature.Common;

namespace Nature.DAL
{
    /// <summary>
    /// The class is static in use and has no fields, so calls share no state. Each call builds its
    /// own SQL text and gets its own helper from DBUtil.
    /// </summary>
    public class ScoreAdminService
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal or a
        /// DataTable.Select literal; for example a'b becomes a''b. A null value comes back as null,
        /// and concatenating null into the SQL text adds nothing, which leaves an empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per studentuserid with the number of teststudent rows for that student
        /// in the column counts. No paper or mode filter is applied, so every enrolment counts.
        /// </summary>
        public static DataTable GetPaperStudentTotalCount()
        {
            string strSql = "select count(*) as counts, studentuserid  from teststudent group by studentuserid";
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);
            return dt;
        }

        /// <summary>
        /// Counts answersheet rows grouped by studentid. Elsewhere in this class studentid is
        /// matched against userinfo.name, so this table is keyed by user name, while
        /// GetPaperStudentTotalCount is keyed by numeric user id.
        /// </summary>
        public static DataTable GeTactuallyStudentCount()
        {
            string strSql = "select count(*) as counts,studentid from answersheet group by studentid";
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);
            return dt;
        }

        /// <summary>
        /// The same per-student count as GetPaperStudentTotalCount, limited by inner joins to
        /// papers with hideflag=1 that have a testsetting row with testmode=-1. A paper with
        /// several matching testsetting rows adds one row per match before grouping.
        /// </summary>
        public static DataTable GetTaskStudentTotalCount()
        {
            string strSql = " select count(*) as counts, studentuserid  from teststudent ts ";
            strSql += " inner join paper p on p.paperid=ts.paperid and hideflag=1 ";
            strSql += " inner join testsetting st on st.paperid=ts.paperid and st.testmode=-1 group by studentuserid";
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);
            return dt;
        }

        /// <summary>
        /// The answer-sheet version of GetTaskStudentTotalCount: it uses the same paper and
        /// testsetting joins and groups the answersheet rows by studentid.
        /// </summary>
        public static DataTable GetTaskTactuallyStudentCount()
        {
            string strSql = " select count(*) as counts, studentid  from answersheet an ";
            strSql += " inner join paper p on p.paperid=an.paperid and hideflag=1 ";
            strSql += " inner join testsetting st on st.paperid=an.paperid and st.testmode=-1 group by studentid";
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);
            return dt;
        }


        /// <summary>
        /// Returns one page of distinct studentuserid values from teststudent and sets count to the
        /// number of matching distinct students. Filters can be exact user fields, group
        /// membership, custom user detail fields and the optional task join. Each TestStudent in
        /// the result has only StudentUserID filled.
        /// </summary>
        [Obsolete]
        public static List<TestStudent> GetPaperStudents(
          int start,
          int limit,
          Dictionary<string, string> searchParams, out int count)
        {
            string condition = string.Empty;
            string strJoinDetail = string.Empty;
            string strJoinTable = string.Empty;
            // Holds the field ids that already have a userDetails join. This lets field_,
            // beginfield_ and endfield_ keys for the same id share one ud<id> alias instead of
            // joining the table twice under one name.
            List<int> TempIDList = new List<int>();

            string strTaskJoinTable = string.Empty;

            int fieldID = 0;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "trueName")
                {
                    // This is an exact match on the Chinese name column; the value is
                    // quote-escaped before it goes into the literal.
                    condition += " and u.chinesename='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "userName")
                {
                    condition += " and u.name='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "userCode")
                {
                    condition += " and u.usercode='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "userGroupID")
                {
                    // Only a value that parses as an int adds the group filter, and the parsed
                    // number is inserted rather than the raw text. A value that does not parse
                    // adds nothing.
                    int userGroupID = 0;
                    if (int.TryParse(kvp.Value, out userGroupID))
                    {
                        condition += " and tt.studentuserid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                else if (kvp.Key.Length >= "field_".Length && kvp.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    // A key such as field_12 gives fieldID 12. It adds the join 'inner join
                    // userDetails ud12 on u.userid=ud12.userid and ud12.FieldID=12' and the
                    // condition 'and ud12.value=...'. If the suffix is not numeric,
                    // Convert.ToInt32 throws a FormatException.
                    fieldID = Convert.ToInt32(kvp.Key.Substring("field_".Length));
                    TempIDList.Add(fieldID);
                    strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    strJoinDetail += " and ud" + fieldID + ".value='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "beginfield_".Length && kvp.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    // A beginfield_ key never reaches the field_ branch, because the prefix test
                    // looks at the start of the key. For example, beginfield_7 adds ud7.value>=...
                    // and reuses ud7 if field_7 or endfield_7 already created that join. The
                    // bounds compare text values.
                    fieldID = Convert.ToInt32(kvp.Key.Substring("beginfield_".Length));
                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail += " and ud" + fieldID + ".value>='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "endfield_".Length && kvp.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    // This is the upper-bound version of beginfield_. With beginfield_7=10 and
                    // endfield_7=20 the query gets one ud7 join and the condition "ud7.value>='10'
                    // and ud7.value<='20'".
                    fieldID = Convert.ToInt32(kvp.Key.Substring("endfield_".Length));

                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail += " and ud" + fieldID + ".value<='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "StudentsTask")
                {
                    // The key alone turns this on; its value is not read. It adds the testsetting
                    // join that keeps only papers with testmode=-1.
                    strTaskJoinTable = " inner join testsetting st on st.paperid=tt.paperid and st.testmode=-1 ";
                }
            }

            // The outer query takes the first limit students who are not among the first start
            // students of the same filtered, grouped query. With start=20 and limit=10, the
            // subquery lists 20 ids and the outer query returns the next 10.
            string strSql = "select top " + limit + " studentuserid from teststudent as tt inner join userinfo u on u.userid=tt.studentuserid " + strJoinTable + strTaskJoinTable
                + " where 1=1 ";
            strSql += condition;
            strSql += " and tt.studentuserid not in(select top " + start + "  studentuserid from teststudent as tt inner join userinfo u on u.userid=tt.studentuserid "
                + strJoinTable + strTaskJoinTable + " where 1=1 " + condition + strJoinDetail
                + " group by studentuserid)";
            // strJoinDetail is placed after the not-in clause but still inside the outer WHERE, so
            // the page and its skip subquery apply the same detail-field filters.
            strSql += strJoinDetail;
            strSql += " group by studentuserid";

            // The inner query groups enrolments by student and exposes the id as userid on a
            // derived table named u. The userDetails join text, written against u.userid, can
            // therefore be reused outside it to apply the detail filters to distinct students.
            string strCount = " select count(*) number from ( select  studentuserid as userid from teststudent as tt inner join userinfo u on u.userid=tt.studentuserid " + strJoinTable + strTaskJoinTable + " where 1=1 " + condition + " "
                + " group by studentuserid) as u ";
            strCount += strJoinTable;
            strCount += " where 1=1 " + strJoinDetail;

            List<TestStudent> myStudentArray = new List<TestStudent>();
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);
            // The count comes from its own query on the same helper. Each fetched row is turned
            // into a TestStudent that carries only StudentUserID.
            count = Convert.ToInt32(myDB.ExecuteScalar(strCount));
            foreach (DataRow dr in dt.Rows)
            {
                TestStudent oneItem = new TestStudent();
                oneItem.StudentUserID = Convert.ToInt32(dr["studentuserid"]);
                myStudentArray.Add(oneItem);
            }
            return myStudentArray;
        }

        /// <summary>
        /// Lists users who are enrolled on at least one in-scope paper, one page at a time ordered
        /// by userid, with totals for the chosen type; count is set to the total number of such
        /// users. USERService.GetSQLSearchUserWhere returns the user WHERE text, and its out value
        /// supplies the joins placed after USERINFO.
        /// </summary>
        public static DataTable GetAllStudentList(int start, int limit, Dictionary<string, string> searchParams, string type, out int count)
        {
            string condition = string.Empty; string strJoinTable = string.Empty;
            condition = USERService.GetSQLSearchUserWhere(searchParams, out strJoinTable);

            string strScoreCondition = "";
            // AdminUserID takes priority over TeacherUserID, so when both keys are present only
            // the admin course scope applies. The scope decides which papers make a user eligible;
            // it does not limit the per-user totals.
            if (searchParams.ContainsKey("AdminUserID"))
            {

                // This keeps papers linked through PaperCourse to any course listed for that user
                // in View_AdminCourseUser. The id passes through Convert.ToInt32, so only a number
                // reaches the SQL.
                strScoreCondition += " and  exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in ( select courseid from View_AdminCourseUser where userid=" + Convert.ToInt32(searchParams["AdminUserID"]) + " ) ) ";

            }
            else if (searchParams.ContainsKey("TeacherUserID"))
            {
                string TeacherUserID = searchParams["TeacherUserID"];
                // A teacher id that is empty or "0" adds no restriction; any other value must
                // appear in paperteacher for the paper.
                if (!string.IsNullOrEmpty(TeacherUserID) && !"0".Equals(TeacherUserID))
                {

                    strScoreCondition += " and p.paperid in (select paperid from paperteacher where teacheruserid='" + EscapeSql(TeacherUserID) + "') ";

                }
            }




            string totalCount = "";
            string JoinCount = "";
            string AVGScore = "";
            // type chooses the testsetting rows that feed all three correlated subqueries: 'exam'
            // uses testmode>=0, 'task' uses testmode=-1 and 'questionnaire' uses testmode=-2.
            // TotalJoinCount counts only rows with TimeSpell>0. AVGScore averages
            // answersheet.score matched by user name; SQL AVG skips null scores and returns null
            // when there are none.
            if ("exam".Equals(type))
            {
                totalCount = "(select count(*) from TESTSTUDENT ts inner join testsetting st on st.paperid=ts.paperid where StudentUserID = u.USERID and st.testmode>=0 ) as TotalTestCount ";
                JoinCount = " (select count(*) from TESTSTUDENT ts inner join testsetting st on st.paperid = ts.paperid where StudentUserID = u.USERID  and st.testmode >= 0 and TimeSpell > 0 ) as TotalJoinCount ";
                AVGScore = "(select AVG(score) from ANSWERSHEET an inner join testsetting st on st.paperid = an.paperid where an.studentid = u.name and st.testmode >= 0 ) as AVGScore";
            }
            else if ("task".Equals(type))
            {
                totalCount = "(select count(*) from TESTSTUDENT ts inner join testsetting st on st.paperid=ts.paperid where StudentUserID = u.USERID and st.testmode=-1 ) as TotalTestCount ";
                JoinCount = " (select count(*) from TESTSTUDENT ts inner join testsetting st on st.paperid = ts.paperid where StudentUserID = u.USERID  and  st.testmode=-1 and TimeSpell > 0 ) as TotalJoinCount ";
                AVGScore = "(select AVG(score) from ANSWERSHEET an inner join testsetting st on st.paperid = an.paperid where an.studentid = u.name and  st.testmode=-1 ) as AVGScore";
            }
            else if ("questionnaire".Equals(type))
            {
                totalCount = "(select count(*) from TESTSTUDENT ts inner join testsetting st on st.paperid=ts.paperid where StudentUserID = u.USERID and st.testmode=-2) as TotalTestCount ";
                JoinCount = " (select count(*) from TESTSTUDENT ts inner join testsetting st on st.paperid = ts.paperid where StudentUserID = u.USERID  and  st.testmode=-2 and TimeSpell > 0 ) as TotalJoinCount ";
                AVGScore = "(select AVG(score) from ANSWERSHEET an inner join testsetting st on st.paperid = an.paperid where an.studentid = u.name and  st.testmode=-2 ) as AVGScore";
            }


            // When limit is 0 or less, TOP is left out and every user after the skipped ones is
            // returned.
            string strSql = "select " + (limit > 0 ? " top " + limit : "") + " u.USERID,u.NAME,u.CHINESENAME ,u.UserCode  ," + totalCount + " ," + JoinCount + " ," + AVGScore;
            strSql += " from USERINFO u";
            // The membership clause is added to condition itself, so the page query, its skip
            // subquery and the count query all require enrolment on a paper that passes
            // strScoreCondition.
            condition += " and u.userid in (select studentuserid from TestStudent ts inner join paper p on ts.paperid=p.paperid where 1=1 " + strScoreCondition + " )";
            string strOrder = " order by u.userid";
            strSql += strJoinTable + " where 1=1 " + condition;
            // The skip subquery uses the same joins, condition and order by userid. With start=0
            // it becomes 'top 0', which excludes nobody, so the first page starts at the lowest
            // matching userid.
            strSql += " and u.userid not in (select top " + start + "  userid from userinfo u " + strJoinTable + " where 1=1 " + condition + strOrder + ")";
            strSql += strOrder;
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);

            foreach (DataRow dr in dt.Rows)
            {
                // Each row's UserCode is replaced with the result of USERService.DecryptUser.
                // DB2Value is called with "" as its fallback for the stored value.
                dr["UserCode"] = USERService.DecryptUser(DBUtil.DB2Value(dr["UserCode"], "").ToString());
            }


            // The count repeats the joins and conditions without TOP or the skip clause, so it
            // reflects all pages.
            string strCount = "select count(*) from USERINFO u";
            strCount += strJoinTable + " where 1=1 " + condition;
            count = Convert.ToInt32(myDB.ExecuteScalar(strCount));
            return dt;
        }


        /// <summary>
        /// Builds the complete, unpaged score table of one paper. It produces one row per
        /// teststudent row, joined to its user and current answer sheet, then adds best, last and
        /// first score, attempt count and arrangement name. Sorting, score-status filtering and
        /// position filtering run in memory afterwards, in that order, so the filters can read the
        /// added columns.
        /// </summary>
        public static DataTable QueryPaperStudentScoreTable(
            int PaperID,
            string sort, string dir,
            Dictionary<string, string> searchParams)
        {

            string orderBy = string.Empty;
            string strJoinDetail = string.Empty;
            string strJoinTable = string.Empty;
            string condition = string.Empty;
            // sort chooses a column of the in-memory table for DataView.Sort, with dir appended as
            // given. 'usedTime', 'position' or any other key leaves orderBy empty, so the rows
            // keep query order. When sort is empty the table is ordered by studentuserid
            // ascending.
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort.Trim() == "userCode")
                {
                    orderBy = ("usercode " + dir);
                }
                else if (sort.Trim() == "getScore")
                {
                    orderBy = ("maxScore " + dir);
                }
                else if (sort.Trim() == "lastScore")
                {
                    orderBy = ("lastScore " + dir);
                }
                else if (sort.Trim() == "arrangeName")
                {
                    orderBy = "testarrangeid " + dir;
                }
                else if ("usedTime".Equals(sort.Trim()))
                {

                }
                else if ("position".Equals(sort.Trim()))
                {
                }
            }
            else
            {
                orderBy = "studentuserid asc";
            }

            // Unlike GetAllStudentList, the helper's return value goes into strJoinTable and its
            // out value into strJoinDetail. The out text is placed among the joins before WHERE,
            // and strJoinTable is appended after the WHERE predicates, so anything added to it
            // below acts as an extra WHERE condition.
            strJoinTable = USERService.GetSQLSearchUserWhere(searchParams, out strJoinDetail);

            ///获取条件
            string strCondition = string.Empty;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "arrangeID")
                {
                    // The arrangement id passes through Convert.ToInt32, so only a number is
                    // inserted and a non-numeric value throws.
                    strCondition += " and ts.testarrangeid=" + Convert.ToInt32(kvp.Value) + " ";
                }
                else if (kvp.Key == "TeacherRole")
                {
                    // The value has the form Role-UserID; for example, MarkPaper-15 splits on '-'
                    // into MarkPaper and 15. For MarkPaper, if the teacher has a
                    // paperteacherstudent row with studentuserid=-1 for this paper, the exists
                    // clause is true for every row. Otherwise only students assigned to that
                    // teacher pass. For the two handled roles, a value without '-' throws when
                    // result[1] is read.
                    string[] result = kvp.Value.Split(new char[] { '-' });

                    if (result[0] == "MarkPaper")
                    {
                        strJoinTable += " and ( exists ( select teacheruserid  from paperteacherstudent where paperid=" + PaperID + " and studentuserid=-1  and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " or  ts.studentuserid in (select studentuserid from paperteacherstudent where paperid=" + PaperID + " and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " ) ";
                    }
                    else if (result[0] == "UserAdmin")
                    {
                        // UserAdmin keeps students who share at least one group with the given
                        // user, according to groupuser.
                        strJoinTable += " and ts.studentuserid in (select userid from groupuser where groupid in (select groupid from groupuser where userid=" + Convert.ToInt32(result[1]) + ")) ";
                    }
                }
                else if ("fromTime".Equals(kvp.Key))
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        // The date is parsed with the current culture and written back as
                        // yyyy-MM-dd HH:mm:ss, so the literal compared with ts.LoginTime does not
                        // depend on the input format. Both bounds include their end points, and an
                        // empty value adds no bound.
                        DateTime dtFromTime = Convert.ToDateTime(kvp.Value);
                        string strFromTime = dtFromTime.ToString("yyyy-MM-dd HH:mm:ss");
                        strJoinTable += " and ts.LoginTime>='" + strFromTime + "'";
                    }
                }
                else if ("toTime".Equals(kvp.Key))
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        DateTime dtToTime = Convert.ToDateTime(kvp.Value);
                        string strToTime = dtToTime.ToString("yyyy-MM-dd HH:mm:ss");
                        strJoinTable += " and ts.LoginTime<='" + strToTime + "'";
                    }
                }
            }





            ///获取学生信息、考试信息
            string joinAndWhere = string.Empty;
            // The columns are aliased userName and truename because the statistics loop reads
            // userName and the filters and sort read these column names.
            string strSql = "select ts.testarrangeid,ts.studentuserid,ts.paperid,ts.CurPosition,ts.CommitStatus,ts.ForceReason,u.usercode,u.name as userName,u.chinesename as truename\n";
            strSql += "  ,an.score,an.scored,ts.TimeSpell,ts.LoginTimes,ts.LoginTime,ts.CommitTime,an.AdjustScore,an.AdjustReason,an.FinalScore,an.ApplyAdjust from teststudent ts";
            joinAndWhere += " inner join userinfo u on ts.studentuserid=u.userid ";
            // The left join matches answer sheets by user name and paper, so enrolled students
            // without an answer sheet stay in the table with null score fields.
            joinAndWhere += " left join answersheet an on u.name=an.studentid and an.paperid=ts.paperid ";
            joinAndWhere += strJoinDetail;
            joinAndWhere += " where ts.paperid =@paperid ";
            joinAndWhere += " " + condition + " ";
            joinAndWhere += " " + strCondition + " ";
            strSql += joinAndWhere;


            // strJoinTable, which holds the user search text plus the role and time filters, comes
            // after all joins and the paper id predicate, so it extends the WHERE clause.
            strSql += strJoinTable;

            IDBHelper myDB = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            // Only paperid is bound as a parameter. Each Fill gets its own new parameter array,
            // which is why MakeInParam is called again for the second query.
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            //成绩统计部分
            dt.Columns.Add("maxScore", typeof(decimal));
            // The added columns start as DBNull. A student with no view_Answersheet rows keeps
            // DBNull in all of them, which is the case the 'maxScore is null' status filter
            // selects.
            dt.Columns.Add("LastScore", typeof(decimal));
            dt.Columns.Add("FirstScore", typeof(decimal));
            dt.Columns.Add("examTimes", typeof(int));
            dt.Columns.Add("TestArrangeName", typeof(string));
            DataTable dtAnswerSheetSocre = new DataTable();

            // All answer rows for the paper are loaded once and then searched per student in
            // memory, rather than queried once per student.
            string strSqlAnswerScore = "select * from view_Answersheet where paperid=@paperid";
            myDB.Fill(dtAnswerSheetSocre, strSqlAnswerScore, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            foreach (DataRow drStudentScore in dt.Rows)
            {
                string username = Convert.ToString(drStudentScore["userName"]);
                // This takes the rows for this user name in ascending DATESUBMITTED order. The
                // name is quote-escaped because Select expressions use the same single-quote
                // literals as SQL.
                DataRow[] drArr = dtAnswerSheetSocre.Select("studentid='" + EscapeSql(username) + "'", "DATESUBMITTED");
                if (drArr.Length > 0)
                {
                    // maxScore and FirstScore start at -1 to mean not yet set. With submissions
                    // scored 60, 85 and 70 in date order, FirstScore becomes 60, maxScore 85,
                    // LastScore ends at 70 and examTimes is 3. A null score is read through
                    // DB2Value with 0 as the fallback.
                    decimal maxScore = -1;
                    decimal LastScore = 0;
                    decimal FirstScore = -1;
                    foreach (DataRow dRow in drArr)
                    {
                        decimal score = Convert.ToDecimal(DBUtil.DB2Value(dRow["score"], 0));
                        if (FirstScore < 0)
                        {
                            FirstScore = score;
                        }

                        if (score > maxScore)
                        {
                            maxScore = score;
                        }
                        LastScore = score;
                    }
                    drStudentScore["maxScore"] = maxScore;
                    drStudentScore["LastScore"] = LastScore;
                    drStudentScore["FirstScore"] = FirstScore;
                    drStudentScore["examTimes"] = drArr.Length;
                }
                // UserCode is decrypted for every row, including students with no answer rows,
                // before any sorting or filtering.
                drStudentScore["UserCode"] = USERService.DecryptUser(DBUtil.DB2Value(drStudentScore["UserCode"], "").ToString());
            }
            //成绩统计部分移出SQL 以便可以根据成绩统计过滤搜索结果
            string strScoreCondition = "";
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "beginScore")
                {
                    // beginScore is inclusive and endScore exclusive. isnull counts students
                    // without a computed maximum as 0, so a lower bound of 0 keeps them and any
                    // positive lower bound removes them. Values pass through Convert.ToDecimal, so
                    // only numbers reach the filter text.
                    strScoreCondition = strScoreCondition + "and isnull(maxScore,0)>=" + Convert.ToDecimal(kvp.Value);
                }
                else if (kvp.Key == "endScore")
                {
                    strScoreCondition = strScoreCondition + "and isnull(maxScore,0)<" + Convert.ToDecimal(kvp.Value);
                }
                else if (kvp.Key == "scoreStatuID")
                {
                    // scoreStatuID adds one predicate over the table's columns. The cases are: -1,
                    // no computed maximum; 1, CommitStatus 1, 3 or 5 with exactly one attempt; 2,
                    // CommitStatus 2; 3 or 31, maximum below the paper's passing score; 30,
                    // maximum at or above it; 11, more than one attempt; -2, Scored equal to 0.
                    // Other values add nothing.
                    if (Convert.ToInt32(kvp.Value) == -1)
                    {
                        strScoreCondition += " and maxScore is null";
                    }
                    else if (Convert.ToInt32(kvp.Value) == 1)
                    {
                        strScoreCondition += " and CommitStatus in (1,3,5)  and examTimes=1";
                    }
                    else if (Convert.ToInt32(kvp.Value) == 2)
                    {
                        strScoreCondition += " and CommitStatus =2";
                    }
                    else if ((Convert.ToInt32(kvp.Value) == 3) || (Convert.ToInt32(kvp.Value) == 31))
                    {
                        // The paper's passing score is fetched only when one of these statuses is
                        // requested. The double is written into the filter text using the current
                        // culture's number format.
                        double passingScore = PAPERService.GetPaperPassingScore(PaperID);
                        strScoreCondition += " and maxScore< " + passingScore;
                    }
                    else if (Convert.ToInt32(kvp.Value) == 30)
                    {
                        double passingScore = PAPERService.GetPaperPassingScore(PaperID);
                        strScoreCondition += " and maxScore>= " + passingScore;
                    }
                    else if (Convert.ToInt32(kvp.Value) == 11)
                    {
                        strScoreCondition += " and examTimes > 1 ";
                    }
                    else if (Convert.ToInt32(kvp.Value) == -2)
                    {
                        strScoreCondition += " and [Scored] = 0 ";
                    }
                }
            }

            // ToTable turns the sorted view into a new table, so the later Select calls and row
            // copies work on rows already in the requested order.
            dt.DefaultView.Sort = orderBy;
            dt = dt.DefaultView.ToTable();

            if (!string.IsNullOrEmpty(strScoreCondition))
            {
                // The 1=1 prefix lets every fragment start with 'and'. Matching rows are copied by
                // ItemArray into a Clone, which has the same columns, including the added ones,
                // but no rows, because a DataRow cannot belong to two tables.
                strScoreCondition = " 1=1 " + strScoreCondition;
                DataTable dtResult = dt.Clone();
                foreach (DataRow drResult in dt.Select(strScoreCondition))
                {
                    dtResult.Rows.Add(drResult.ItemArray);
                }
                dt = dtResult;
            }

            // Position filtering runs only when one of the two bound keys exists. A missing bound
            // is passed as an empty string to Common.Util.CheckIPRange, and a row stays only when
            // that call returns true for its CurPosition, which is read as "" when null.
            if (searchParams.ContainsKey("position_begin") || searchParams.ContainsKey("position_end"))
            {
                string posBegin = searchParams.ContainsKey("position_begin") ? searchParams["position_begin"] : string.Empty;
                string posEnd = searchParams.ContainsKey("position_end") ? searchParams["position_end"] : string.Empty;
                DataTable dtResult = dt.Clone();

                foreach (DataRow drResult in dt.Rows)
                {
                    string curPosition = DBUtil.DB2Value(drResult["CurPosition"], "").ToString();
                    if (Nature.Common.Util.CheckIPRange(curPosition, posBegin, posEnd))
                    {
                        dtResult.Rows.Add(drResult.ItemArray);
                    }
                }
                dt = dtResult;
            }


            /////补齐考试名称
            List<TestArrange> arrangeList = TestArrangeService.GetArrangeNameList(PaperID);

            // Arrangement names are filled last, only for rows that survived the filters. Each
            // row's TestArrangeID is looked up in the paper's list, and the found object's name is
            // read directly, so every id in the table is expected to be in that list.
            foreach (DataRow dr in dt.Rows)
            {
                int arrangeID = Convert.ToInt32(dr["TestArrangeID"]);
                TestArrange arrange = arrangeList.Find(ta_temp => ta_temp.TestArrangeID == arrangeID);
                dr["TestArrangeName"] = arrange.TestArrangeName;
            }

            return dt;
        }

        /// <summary>
        /// 查询已归档的考试成绩
        /// </summary>
        /// <param name="PaperID"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable QueryFiledAnswerSheetTable(int PaperID, string sort, string dir, Dictionary<string, string> searchParams)
        {
            // Follows the same steps as QueryPaperStudentScoreTable, but the enrolment and
            // answer-sheet rows come from the archive tables teststudent_filed and
            // answersheet_filed. The four statistics are copied from view_Answersheet_score
            // instead of being computed from individual submissions.
            string orderBy = string.Empty;
            string strJoinDetail = string.Empty;
            string strJoinTable = string.Empty;
            string condition = string.Empty;
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort.Trim() == "userCode")
                {
                    orderBy = ("usercode " + dir);
                }
                else if (sort.Trim() == "getScore")
                {
                    orderBy = ("maxScore " + dir);
                }
                else if (sort.Trim() == "lastScore")
                {
                    orderBy = ("lastScore " + dir);
                }
                else if (sort.Trim() == "arrangeName")
                {
                    orderBy = "testarrangeid " + dir;
                }
                else if ("usedTime".Equals(sort.Trim()))
                {

                }
                else if ("position".Equals(sort.Trim()))
                {
                }
            }
            else
            {
                orderBy = "studentuserid asc";
            }

            // As in the current-data version, the helper's return value is appended after the
            // WHERE predicates and its out value is placed among the joins.
            strJoinTable = USERService.GetSQLSearchUserWhere(searchParams, out strJoinDetail);

            ///获取条件
            string strCondition = string.Empty;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "arrangeID")
                {
                    strCondition += " and ts.testarrangeid=" + Convert.ToInt32(kvp.Value) + " ";
                }
                else if (kvp.Key == "TeacherRole")
                {
                    string[] result = kvp.Value.Split(new char[] { '-' });

                    if (result[0] == "MarkPaper")
                    {
                        strJoinTable += " and ( exists ( select teacheruserid  from paperteacherstudent where paperid=" + PaperID + " and studentuserid=-1  and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " or  ts.studentuserid in (select studentuserid from paperteacherstudent where paperid=" + PaperID + " and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " ) ";
                    }
                    else if (result[0] == "UserAdmin")
                    {
                        strJoinTable += " and ts.studentuserid in (select userid from groupuser where groupid in (select groupid from groupuser where userid=" + Convert.ToInt32(result[1]) + ")) ";
                    }
                }
                else if ("fromTime".Equals(kvp.Key))
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        DateTime dtFromTime = Convert.ToDateTime(kvp.Value);
                        string strFromTime = dtFromTime.ToString("yyyy-MM-dd HH:mm:ss");
                        strJoinTable += " and ts.LoginTime>='" + strFromTime + "'";
                    }
                }
                else if ("toTime".Equals(kvp.Key))
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        DateTime dtToTime = Convert.ToDateTime(kvp.Value);
                        string strToTime = dtToTime.ToString("yyyy-MM-dd HH:mm:ss");
                        strJoinTable += " and ts.LoginTime<='" + strToTime + "'";
                    }
                }
            }





            ///获取学生信息、考试信息
            string joinAndWhere = string.Empty;
            string dbname = string.Empty;
            // DBName_Filed names the database that holds the archive tables. When it is set, a dot
            // is added so the reference becomes, for example, Archive.dbo.teststudent_filed. When
            // it is empty, the tables are read as dbo.teststudent_filed in the current database.
            dbname = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(dbname))
                dbname += ".";
            string strSql = "select ts.testarrangeid,ts.studentuserid,ts.paperid,ts.CurPosition,ts.CommitStatus,ts.ForceReason,u.usercode,u.name as userName,u.chinesename as truename\n";
            strSql += "  ,an.score,an.scored,ts.TimeSpell,ts.LoginTimes,ts.LoginTime,ts.CommitTime,an.AdjustScore,an.AdjustReason,an.FinalScore,an.ApplyAdjust from " + dbname + "dbo.teststudent_filed ts";
            // userinfo has no database prefix, so user data always comes from the current database
            // while enrolment and answer rows come from the archive location.
            joinAndWhere += " inner join userinfo u on ts.studentuserid=u.userid ";
            joinAndWhere += " left join " + dbname + "dbo.answersheet_filed an on u.name=an.studentid and an.paperid=ts.paperid ";
            joinAndWhere += strJoinDetail;
            joinAndWhere += " where ts.paperid =@paperid ";
            joinAndWhere += " " + condition + " ";
            joinAndWhere += " " + strCondition + " ";
            strSql += joinAndWhere;


            strSql += strJoinTable;

            IDBHelper myDB = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            //成绩统计部分
            dt.Columns.Add("maxScore", typeof(decimal));
            dt.Columns.Add("LastScore", typeof(decimal));
            dt.Columns.Add("FirstScore", typeof(decimal));
            dt.Columns.Add("examTimes", typeof(int));
            dt.Columns.Add("TestArrangeName", typeof(string));
            DataTable dtAnswerSheetSocre = new DataTable();

            // The view supplies maxScore, LastScore, FirstScore and examTimes per student, so no
            // per-submission loop is needed. The view name has no prefix and is read from the
            // current database.
            string strSqlAnswerScore = "select * from view_Answersheet_score where paperid=@paperid";
            myDB.Fill(dtAnswerSheetSocre, strSqlAnswerScore, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            foreach (DataRow drStudentScore in dt.Rows)
            {
                string username = Convert.ToString(drStudentScore["userName"]);
                // Only the first matching row is copied. Students without a row keep DBNull in the
                // four columns, so the 'maxScore is null' status and the isnull score bounds treat
                // them as in the current-data method.
                DataRow[] drArr = dtAnswerSheetSocre.Select("studentid='" + EscapeSql(username) + "'");
                if (drArr.Length > 0)
                {

                    drStudentScore["maxScore"] = drArr[0]["maxScore"];
                    drStudentScore["LastScore"] = drArr[0]["LastScore"];
                    drStudentScore["FirstScore"] = drArr[0]["FirstScore"];
                    drStudentScore["examTimes"] = drArr[0]["examTimes"];
                }
                drStudentScore["UserCode"] = USERService.DecryptUser(DBUtil.DB2Value(drStudentScore["UserCode"], "").ToString());
            }
            //成绩统计部分移出SQL 以便可以根据成绩统计过滤搜索结果
            string strScoreCondition = "";
            // The score bounds and status cases are the same as in QueryPaperStudentScoreTable and
            // read the values copied from the view.
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "beginScore")
                {
                    strScoreCondition = strScoreCondition + "and isnull(maxScore,0)>=" + Convert.ToDecimal(kvp.Value);
                }
                else if (kvp.Key == "endScore")
                {
                    strScoreCondition = strScoreCondition + "and isnull(maxScore,0)<" + Convert.ToDecimal(kvp.Value);
                }
                else if (kvp.Key == "scoreStatuID")
                {
                    if (Convert.ToInt32(kvp.Value) == -1)
                    {
                        strScoreCondition += " and maxScore is null";
                    }
                    else if (Convert.ToInt32(kvp.Value) == 1)
                    {
                        strScoreCondition += " and CommitStatus in (1,3,5)  and examTimes=1";
                    }
                    else if (Convert.ToInt32(kvp.Value) == 2)
                    {
                        strScoreCondition += " and CommitStatus =2";
                    }
                    else if ((Convert.ToInt32(kvp.Value) == 3) || (Convert.ToInt32(kvp.Value) == 31))
                    {
                        double passingScore = PAPERService.GetPaperPassingScore(PaperID);
                        strScoreCondition += " and maxScore< " + passingScore;
                    }
                    else if (Convert.ToInt32(kvp.Value) == 30)
                    {
                        double passingScore = PAPERService.GetPaperPassingScore(PaperID);
                        strScoreCondition += " and maxScore>= " + passingScore;
                    }
                    else if (Convert.ToInt32(kvp.Value) == 11)
                    {
                        strScoreCondition += " and examTimes > 1 ";
                    }
                    else if (Convert.ToInt32(kvp.Value) == -2)
                    {
                        strScoreCondition += " and [Scored] = 0 ";
                    }
                }
            }

            // Sorting is applied before filtering, and the filtered copies keep that order.
            dt.DefaultView.Sort = orderBy;
            dt = dt.DefaultView.ToTable();

            if (!string.IsNullOrEmpty(strScoreCondition))
            {
                strScoreCondition = " 1=1 " + strScoreCondition;
                DataTable dtResult = dt.Clone();
                foreach (DataRow drResult in dt.Select(strScoreCondition))
                {
                    dtResult.Rows.Add(drResult.ItemArray);
                }
                dt = dtResult;
            }

            // Position filtering uses the same CheckIPRange rule as the current-data method, with
            // an empty string for a missing bound.
            if (searchParams.ContainsKey("position_begin") || searchParams.ContainsKey("position_end"))
            {
                string posBegin = searchParams.ContainsKey("position_begin") ? searchParams["position_begin"] : string.Empty;
                string posEnd = searchParams.ContainsKey("position_end") ? searchParams["position_end"] : string.Empty;
                DataTable dtResult = dt.Clone();

                foreach (DataRow drResult in dt.Rows)
                {
                    string curPosition = DBUtil.DB2Value(drResult["CurPosition"], "").ToString();
                    if (Nature.Common.Util.CheckIPRange(curPosition, posBegin, posEnd))
                    {
                        dtResult.Rows.Add(drResult.ItemArray);
                    }
                }
                dt = dtResult;
            }


            /////补齐考试名称
            List<TestArrange> arrangeList = TestArrangeService.GetArrangeNameList(PaperID);

            // Names come from the same TestArrangeService list used for current data; the found
            // object is read without a check, as in the current-data version.
            foreach (DataRow dr in dt.Rows)
            {
                int arrangeID = Convert.ToInt32(dr["TestArrangeID"]);
                TestArrange arrange = arrangeList.Find(ta_temp => ta_temp.TestArrangeID == arrangeID);
                dr["TestArrangeName"] = arrange.TestArrangeName;
            }

            return dt;
        }




        /// <summary>
        /// 获取考试成绩
        /// </summary>
        /// <param name="PaperID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="searchParams"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable QueryPaperStudentScoreTable(
            int PaperID,
            int start,
            int limit,
            string sort, string dir,
            Dictionary<string, string> searchParams, out int count)
        {

            // A paged variant that does all the work in SQL. The statistics come from
            // View_answersheet_Score joined by user name and the arrangement name from
            // TestArrange, and count is set from a separate count query. The returned rows have
            // UserCode decrypted.
            string orderBy = string.Empty;
            string strJoinDetail = string.Empty;
            string strJoinTable = string.Empty;
            string condition = string.Empty;
            bool searchUntested = false;
            // dir is reduced to exactly 'desc' or 'asc'. It becomes desc only when the trimmed
            // value equals 'desc' ignoring case, so only these two words reach the ORDER BY text.
            dir = (dir != null && "desc".Equals(dir.Trim(), StringComparison.OrdinalIgnoreCase)) ? "desc" : "asc";
            // Here orderBy carries its own 'order by' keyword and is used in both the page query
            // and the skip subquery. A key that is not listed leaves it empty, so neither query is
            // ordered.
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort.Trim() == "userCode")
                {
                    orderBy = "order by u.usercode " + dir;
                }
                else if (sort.Trim() == "getScore")
                {
                    orderBy = "order by viewScore.maxScore " + dir;
                }
                else if (sort.Trim() == "lastScore")
                {
                    orderBy = "order by viewScore.lastScore " + dir;
                }
                else if (sort.Trim() == "arrangeName")
                {
                    orderBy = "order by teststudent.testarrangeid " + dir;
                }
            }
            else
            {
                orderBy = "order by teststudent.studentuserid asc";
            }

            strJoinTable = USERService.GetSQLSearchUserWhere(searchParams, out strJoinDetail);

            ///获取条件
            string strCondition = string.Empty;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "arrangeID")
                {
                    strCondition += " and teststudent.testarrangeid=" + Convert.ToInt32(kvp.Value) + " ";
                }
                else if (kvp.Key == "scoreStatuID")
                {
                    // A value of -1 sets a flag that adds a 'not in ANSWERSHEET' predicate to both
                    // queries instead of a status comparison. Any other value is compared with
                    // teststudent.CommitStatus. Convert.ToInt16 throws for values outside the
                    // short range.
                    if (Convert.ToInt16(kvp.Value) == -1)
                    {
                        searchUntested = true;
                    }
                    else
                    {
                        strCondition += " and teststudent.CommitStatus=" + Convert.ToInt32(kvp.Value) + " ";
                    }
                }
                else if (kvp.Key == "TeacherRole")
                {
                    string[] result = kvp.Value.Split(new char[] { '-' });

                    // MarkPaper uses the same two-way rule as in the unpaged table: a paper-wide
                    // teacher row with studentuserid=-1, or a per-student assignment.
                    if (result[0] == "MarkPaper")
                    {

                        strJoinTable += " and ( exists ( select teacheruserid  from paperteacherstudent where paperid=" + PaperID + " and studentuserid=-1  and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " or  teststudent.studentuserid in (select studentuserid from paperteacherstudent where paperid=" + PaperID + " and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " ) ";

                    }
                    else if (result[0] == "UserAdmin")
                    {
                        strJoinTable += " and teststudent.studentuserid in (select userid from groupuser where groupid in (select groupid from groupuser where userid=" + Convert.ToInt32(result[1]) + ")) ";
                    }
                }
            }

            string joinAndWhere = string.Empty;
            string sizestr = string.Empty;
            // When limit is 0 or less, TOP is left out and the page holds every row after the
            // skipped ones.
            if (limit > 0)
            {
                sizestr = " top " + limit;
            }

            ///获取学生信息、考试信息
            string strSql = "select " + sizestr + " teststudent.testarrangeid,teststudent.studentuserid,teststudent.paperid,teststudent.CurPosition,teststudent.CommitStatus,teststudent.ForceReason,ta.TestArrangeName,u.usercode,u.name as userName,u.chinesename as truename\n";
            strSql += "  ,answersheet.score,answersheet.scored,teststudent.TimeSpell,teststudent.LoginTimes,teststudent.LoginTime,teststudent.CommitTime,answersheet.AdjustScore,answersheet.AdjustReason,answersheet.FinalScore,answersheet.ApplyAdjust from teststudent ";
            joinAndWhere += " inner join userinfo u on teststudent.studentuserid=u.userid ";
            joinAndWhere += " inner join TestArrange ta on teststudent.TestArrangeID=ta.TestArrangeID ";
            joinAndWhere += " left join answersheet on u.name=answersheet.studentid and answersheet.paperid=teststudent.paperid ";
            joinAndWhere += " left join View_answersheet_Score as viewScore on u.name=viewScore.studentid and viewScore.paperid=teststudent.paperid ";
            joinAndWhere += strJoinDetail;
            joinAndWhere += " where teststudent.paperid =@paperid ";
            if (searchUntested)
            {
                // This keeps students whose user name has no ANSWERSHEET row for the paper, so
                // those with an answer sheet are excluded even if their other filters match.
                joinAndWhere += " and u.NAME not in(select STUDENTID from ANSWERSHEET where PaperID=@paperid) ";
            }
            joinAndWhere += " " + condition + " ";
            joinAndWhere += " " + strCondition + " ";
            strSql += joinAndWhere;

            // The skip subquery repeats joinAndWhere, the role filter and the ordering; with
            // start=30 it selects the first 30 studentuserid values in that order. The exclusion
            // is by studentuserid, so all rows of an excluded student are skipped, whatever their
            // arrangement.
            strSql += "and teststudent.studentuserid not in(select top " + start + " teststudent.studentuserid from teststudent ";
            strSql += joinAndWhere;
            strSql += strJoinTable;
            strSql += " " + orderBy + ") ";

            strSql += strJoinTable;
            strSql += " " + orderBy + " ";

            // The count query leaves out the TestArrange and view joins but keeps the detail
            // joins, the paper predicate, the untested predicate and every filter. It also has no
            // TOP or skip clause.
            string strCountSql = "select count(*) from teststudent ";
            strCountSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            strCountSql += "left join answersheet on u.name=answersheet.studentid and answersheet.paperid=teststudent.paperid ";
            strCountSql += strJoinDetail + " where teststudent.paperid=@paperid ";
            if (searchUntested)
            {
                strCountSql += " and u.NAME not in(select STUDENTID from ANSWERSHEET where PaperID=@paperid) ";
            }
            strCountSql += condition;
            strCountSql += strCondition;
            strCountSql += strJoinTable;

            IDBHelper myDB = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            // The count runs before the page fill. Each call binds paperid from its own new
            // parameter array.
            count = Convert.ToInt32(myDB.ExecuteScalar(strCountSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            }));
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });
            foreach (DataRow dr in dt.Rows)
            {
                dr["UserCode"] = USERService.DecryptUser(DBUtil.DB2Value(dr["UserCode"], "").ToString());
            }
            return dt;
        }

        /// <summary>
        /// 查询已归档的考试成绩
        /// </summary>
        /// <param name="PaperID"></param>
        /// <param name="sort"></param>
        /// <param name="dir"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable QueryPaperStudentScoreTable_Filed(
            int PaperID,
            string sort, string dir,
            Dictionary<string, string> searchParams)
        {
            // Logs the paper id and whether searchParams is null before the dictionary is used. A
            // null dictionary is still logged, but the foreach further down would throw on it.
            Logger.Log(Logger.LEVEL.DEBUG, "调试：", "paperID:" + PaperID + "searchParam is null:" + (searchParams == null).ToString());

            // An archive variant that, unlike QueryFiledAnswerSheetTable, recomputes best, first
            // and last scores from ANSWERSHEET_HISTORY_Filed. When a student has no history it
            // falls back to the archived answer sheet score. Users come from view_userinfo rather
            // than userinfo.
            string orderBy = string.Empty;
            string strJoinDetail = string.Empty;
            string strJoinTable = string.Empty;
            string condition = string.Empty;
            string strCondition = string.Empty;
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort.Trim() == "userCode")
                {
                    orderBy = ("usercode " + dir);
                }
                else if (sort.Trim() == "getScore")
                {
                    orderBy = ("maxScore " + dir);
                }
                else if (sort.Trim() == "lastScore")
                {
                    orderBy = ("lastScore " + dir);
                }
                else if (sort.Trim() == "arrangeName")
                {
                    orderBy = "testarrangeid " + dir;
                }
                else if ("usedTime".Equals(sort.Trim()))
                {

                }
                else if ("position".Equals(sort.Trim()))
                {
                }
            }
            else
            {
                orderBy = "studentuserid asc";
            }

            // As in the other table methods, the returned user text is appended after the WHERE
            // predicates and the out value goes among the joins.
            strJoinTable = USERService.GetSQLSearchUserWhere(searchParams, out strJoinDetail);
            #region 获取条件
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "arrangeID")
                {
                    strCondition += " and ts.testarrangeid=" + Convert.ToInt32(kvp.Value) + " ";
                }
                else if (kvp.Key == "TeacherRole")
                {
                    string[] result = kvp.Value.Split(new char[] { '-' });

                    if (result[0] == "MarkPaper")
                    {
                        strJoinTable += " and ( exists ( select teacheruserid  from paperteacherstudent where paperid=" + PaperID + " and studentuserid=-1  and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " or  ts.studentuserid in (select studentuserid from paperteacherstudent where paperid=" + PaperID + " and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                        strJoinTable += " ) ";
                    }
                    else if (result[0] == "UserAdmin")
                    {
                        strJoinTable += " and ts.studentuserid in (select userid from groupuser where groupid in (select groupid from groupuser where userid=" + Convert.ToInt32(result[1]) + ")) ";
                    }
                }
                else if ("fromTime".Equals(kvp.Key))
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        DateTime dtFromTime = Convert.ToDateTime(kvp.Value);
                        string strFromTime = dtFromTime.ToString("yyyy-MM-dd HH:mm:ss");
                        strJoinTable += " and ts.LoginTime>='" + strFromTime + "'";
                    }
                }
                else if ("toTime".Equals(kvp.Key))
                {
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        DateTime dtToTime = Convert.ToDateTime(kvp.Value);
                        string strToTime = dtToTime.ToString("yyyy-MM-dd HH:mm:ss");
                        strJoinTable += " and ts.LoginTime<='" + strToTime + "'";
                    }
                }
            }
            #endregion

            ///获取学生信息、考试信息
            string joinAndWhere = string.Empty;
            string strSql = "select ts.testarrangeid,ts.studentuserid,ts.paperid,ts.CurPosition,ts.CommitStatus,ts.ForceReason,u.usercode,u.name as userName,u.chinesename as truename\n";
            strSql += "  ,an.datesubmitted,an.score,an.scored,ts.TimeSpell,ts.LoginTimes,ts.LoginTime,ts.CommitTime";
            strSql += ",an.AdjustScore,an.AdjustReason,an.FinalScore,an.ApplyAdjust";
            // {0} marks where the archive database prefix goes. string.Format fills it once the
            // whole statement, including every appended filter, has been built.
            strSql += " from {0}dbo.teststudent_filed ts";
            joinAndWhere += " inner join view_userinfo u on ts.studentuserid=u.userid ";
            joinAndWhere += " left join {0}dbo.answersheet_filed an on u.name=an.studentid and an.paperid=ts.paperid ";
            joinAndWhere += strJoinDetail;
            joinAndWhere += " where ts.paperid =@paperid ";
            joinAndWhere += " " + condition + " ";
            joinAndWhere += " " + strCondition + " ";
            strSql += joinAndWhere;
            strSql += strJoinTable;
            string dbname = string.Empty;
            dbname = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(dbname))
                dbname += ".";
            // The same dbname value, with its trailing dot when set, is used for both the main
            // query and the history query, so they always read from the same database.
            strSql = string.Format(strSql, dbname);

            IDBHelper myDB = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            //成绩统计部分
            dt.Columns.Add("maxScore", typeof(decimal));
            dt.Columns.Add("LastScore", typeof(decimal));
            dt.Columns.Add("FirstScore", typeof(decimal));
            dt.Columns.Add("examTimes", typeof(int));
            dt.Columns.Add("TestArrangeName", typeof(string));
            DataTable dtAnswerSheetSocre = new DataTable();

            string strSqlAnswerScore = "select paperid,studentid,DATESUBMITTED,score from {0}dbo.ANSWERSHEET_HISTORY_Filed where paperid=@paperid";
            // The history query selects only the four columns that the statistics loop reads.
            strSqlAnswerScore = string.Format(strSqlAnswerScore, dbname);
            myDB.Fill(dtAnswerSheetSocre, strSqlAnswerScore, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            foreach (DataRow drStudentScore in dt.Rows)
            {
                string username = Convert.ToString(drStudentScore["userName"]);
                DataRow[] drArr = dtAnswerSheetSocre.Select("studentid='" + EscapeSql(username) + "'", "DATESUBMITTED");
                // These are declared per row, before the branch, so the fallback branch can set
                // maxScore when there are no history rows.
                decimal maxScore = -1;
                decimal LastScore = 0;
                decimal FirstScore = -1;
                if (drArr.Length > 0)
                {

                    foreach (DataRow dRow in drArr)
                    {
                        decimal score = Convert.ToDecimal(DBUtil.DB2Value(dRow["score"], 0));
                        if (FirstScore < 0)
                        {
                            FirstScore = score;
                        }

                        if (score > maxScore)
                        {
                            maxScore = score;
                        }
                        LastScore = score;
                    }
                    drStudentScore["maxScore"] = maxScore;
                    drStudentScore["LastScore"] = LastScore;
                    drStudentScore["FirstScore"] = FirstScore;
                    drStudentScore["examTimes"] = drArr.Length;
                }
                else
                {
                    // With no history rows, the archived answer sheet score is used. DB2Value is
                    // given -1 as its fallback, so a null score leaves the four columns DBNull. A
                    // score of 72, for example, sets max, last and first to 72 and examTimes to 1.
                    decimal studentScore = Convert.ToDecimal(DBUtil.DB2Value(drStudentScore["score"], -1));
                    if (studentScore >= 0)
                    {
                        maxScore = studentScore;
                        drStudentScore["maxScore"] = maxScore;
                        drStudentScore["LastScore"] = maxScore;
                        drStudentScore["FirstScore"] = maxScore;
                        drStudentScore["examTimes"] = 1;
                    }
                }


                // Decryption happens inside the same loop, after the statistics, for every row.
                drStudentScore["UserCode"] = USERService.DecryptUser(DBUtil.DB2Value(drStudentScore["UserCode"], "").ToString());
            }

            //成绩统计部分移出SQL 以便可以根据成绩统计过滤搜索结果
            string strScoreCondition = "";
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "beginScore")
                {
                    strScoreCondition = strScoreCondition + "and isnull(maxScore,0)>=" + Convert.ToDecimal(kvp.Value);
                }
                else if (kvp.Key == "endScore")
                {
                    strScoreCondition = strScoreCondition + "and isnull(maxScore,0)<" + Convert.ToDecimal(kvp.Value);
                }
                else if (kvp.Key == "scoreStatuID")
                {
                    if (Convert.ToInt32(kvp.Value) == -1)
                    {
                        strScoreCondition += " and maxScore is null";
                    }
                    else if (Convert.ToInt32(kvp.Value) == 1)
                    {
                        // Unlike the current-data methods, status 1 here also requires Scored=1
                        // alongside the CommitStatus and single-attempt checks.
                        strScoreCondition += " and CommitStatus in (1,3,5) and [Scored]=1 and examTimes=1";
                    }
                    else if (Convert.ToInt32(kvp.Value) == 2)
                    {
                        strScoreCondition += " and CommitStatus =2";
                    }
                    else if ((Convert.ToInt32(kvp.Value) == 3) || (Convert.ToInt32(kvp.Value) == 31))
                    {
                        double passingScore = PAPERService.GetPaperPassingScore(PaperID);
                        strScoreCondition += " and maxScore< " + passingScore;
                    }
                    else if (Convert.ToInt32(kvp.Value) == 30)
                    {
                        double passingScore = PAPERService.GetPaperPassingScore(PaperID);
                        strScoreCondition += " and maxScore>= " + passingScore;
                    }
                    else if (Convert.ToInt32(kvp.Value) == 11)
                    {
                        strScoreCondition += " and examTimes > 1 ";
                    }
                    else if (Convert.ToInt32(kvp.Value) == -2)
                    {
                        strScoreCondition += " and [Scored] = 0 ";
                    }
                }
            }

            dt.DefaultView.Sort = orderBy;
            dt = dt.DefaultView.ToTable();

            // The assembled filter is logged at DEBUG level before it runs, so the exact Select
            // expression can be seen in the log.
            if (!string.IsNullOrEmpty(strScoreCondition))
            {
                strScoreCondition = " 1=1 " + strScoreCondition;
                Logger.Log(Logger.LEVEL.DEBUG, "QueryPaperStudentScoreTable调试", "FilterString:" + strScoreCondition);
                DataTable dtResult = dt.Clone();
                foreach (DataRow drResult in dt.Select(strScoreCondition))
                {
                    dtResult.Rows.Add(drResult.ItemArray);
                }
                dt = dtResult;
            }

            // Position filtering is the same as in the other table methods.
            if (searchParams.ContainsKey("position_begin") || searchParams.ContainsKey("position_end"))
            {
                string posBegin = searchParams.ContainsKey("position_begin") ? searchParams["position_begin"] : string.Empty;
                string posEnd = searchParams.ContainsKey("position_end") ? searchParams["position_end"] : string.Empty;
                DataTable dtResult = dt.Clone();

                foreach (DataRow drResult in dt.Rows)
                {
                    string curPosition = DBUtil.DB2Value(drResult["CurPosition"], "").ToString();
                    if (Nature.Common.Util.CheckIPRange(curPosition, posBegin, posEnd))
                    {
                        dtResult.Rows.Add(drResult.ItemArray);
                    }
                }
                dt = dtResult;
            }

            /////补齐考试名称
            string strArrange = "select * from view_arrange where paperid=@paperid";
            // Arrangement names come from view_arrange, loaded once per paper. A row whose id has
            // no match gets an empty name instead of failing.
            DataTable dtArrange = new DataTable();
            myDB.Fill(dtArrange, strArrange, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });

            foreach (DataRow dr in dt.Rows)
            {
                int arrangeID = Convert.ToInt32(dr["TestArrangeID"]);
                DataRow[] arrangeRows = dtArrange.Select("testarrangeid=" + arrangeID);
                string TestArrangeName = string.Empty;
                if (arrangeRows.Length > 0)
                {
                    TestArrangeName = arrangeRows[0]["testarrangename"].ToString();
                }
                dr["TestArrangeName"] = TestArrangeName;
            }
            return dt;
        }

        /// <summary>
        /// Returns the studentuserid values of one paper's matching teststudent rows as one
        /// comma-separated string in the requested order. For example, rows 5, 9 and 12 give
        /// "5,9,12", and no rows give an empty string. All filters are built in this method, with
        /// substring matching on name and code.
        /// </summary>
        public static string QueryPaperStudentIDs(
           int PaperID,
           int start,
           int limit,
           string sort, string dir,
           Dictionary<string, string> searchParams)
        {

            string sumStudentIDs = string.Empty;
            string orderBy = string.Empty;
            string condition = string.Empty;
            string strGroupCondition = string.Empty;
            string strJoinDetail = string.Empty;
            string strJoinTable = string.Empty;
            bool searchUntested = false;
            // dir is normalised to 'desc' or 'asc' in the same way as in the paged score table.
            dir = (dir != null && "desc".Equals(dir.Trim(), StringComparison.OrdinalIgnoreCase)) ? "desc" : "asc";
            // Only userCode, getScore and arrangeName are handled here. lastScore or any other key
            // leaves orderBy empty, and the ids come back in the order the database returns them.
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort.Trim() == "userCode")
                {
                    orderBy = "order by u.usercode " + dir;
                }
                else if (sort.Trim() == "getScore")
                {
                    orderBy = " order by viewScore.maxScore " + dir;
                }
                else if (sort.Trim() == "arrangeName")
                {
                    orderBy = "order by teststudent.testarrangeid " + dir;
                }
            }
            else
            {
                orderBy = "order by teststudent.studentuserid asc";
            }

            ///获取条件

            List<int> TempIDList = new List<int>();

            int fieldID = 0;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "trueName")
                {
                    // The escaped text is wrapped in '%', so the condition matches any Chinese
                    // name that contains the value rather than only exact matches.
                    string trueName = kvp.Value;
                    trueName = trueName.Replace("'", "''");
                    condition += " and u.chinesename like '%" + trueName + "%' ";
                }
                else if (kvp.Key == "userName")
                {
                    string userName = kvp.Value;
                    userName = userName.Replace("'", "''");
                    condition += " and u.name like '%" + userName + "%' ";
                }
                else if (kvp.Key == "userCode")
                {
                    string userCode = kvp.Value;
                    userCode = userCode.Replace("'", "''");
                    condition += " and u.usercode like '%" + userCode + "%' ";
                }
                else if ("beginScore".Equals(kvp.Key))
                {
                    condition += " and isnull(viewScore.maxScore,0)>=" + Convert.ToDouble(kvp.Value) + " ";
                }
                else if ("endScore".Equals(kvp.Key))
                {
                    condition += " and isnull(viewScore.maxScore,0)<" + Convert.ToDouble(kvp.Value) + " ";
                }
                else if (kvp.Key == "arrangeID")
                {
                    condition += " and teststudent.testarrangeid=" + Convert.ToInt32(kvp.Value) + " ";
                }
                else if (kvp.Key == "scoreStatuID")
                {
                    // As in the paged table, -1 switches to the untested predicate and other
                    // values compare CommitStatus directly.
                    if (Convert.ToInt16(kvp.Value) == -1)
                    {
                        searchUntested = true;
                    }
                    else
                    {
                        condition += " and teststudent.CommitStatus=" + Convert.ToInt32(kvp.Value) + " ";
                    }
                }

                else if (kvp.Key == "userGroupID")
                {
                    int userGroupID = 0;
                    if (int.TryParse(kvp.Value, out userGroupID))
                    {
                        // The group condition is assigned rather than appended and kept in its own
                        // string. It is placed before the other conditions in the WHERE clause.
                        strGroupCondition = " and teststudent.studentuserid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                else if (kvp.Key.Length >= "field_".Length && kvp.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("field_".Length));
                    TempIDList.Add(fieldID);
                    // The detail-field joins and conditions follow the same
                    // field_/beginfield_/endfield_ scheme as GetPaperStudents, sharing one ud<id>
                    // alias per field id.
                    strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    strJoinDetail += " and ud" + fieldID + ".value='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "beginfield_".Length && kvp.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("beginfield_".Length));
                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail += " and ud" + fieldID + ".value>='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "endfield_".Length && kvp.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("endfield_".Length));

                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail += " and ud" + fieldID + ".value<='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "TeacherRole")
                {
                    string[] result = kvp.Value.Split(new char[] { '-' });

                    if (result[0] == "MarkPaper")
                    {
                        // Here MarkPaper keeps only students assigned to the teacher in
                        // paperteacherstudent. The paper-wide studentuserid=-1 branch used by the
                        // table queries is not added.
                        strJoinDetail += " and teststudent.studentuserid in (select studentuserid from paperteacherstudent where paperid=" + PaperID + " and teacheruserid=" + Convert.ToInt32(result[1]) + ") ";
                    }
                    else if (result[0] == "UserAdmin")
                    {
                        strJoinDetail += " and teststudent.studentuserid in (select userid from groupuser where groupid in (select groupid from groupuser where userid=" + Convert.ToInt32(result[1]) + ")) ";
                    }
                }
            }

            ///获取学生信息、考试信息
            string strSql = "select teststudent.studentuserid from teststudent ";
            strSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            strSql += "left join answersheet on u.name=answersheet.studentid and answersheet.paperid=teststudent.paperid ";
            strSql += " left join View_answersheet_Score as viewScore on u.name=viewScore.studentid and viewScore.paperid=teststudent.paperid ";
            strSql += strJoinTable + " where teststudent.paperid=@paperid ";
            if (searchUntested)
            {
                strSql += " and u.NAME not in(select STUDENTID from ANSWERSHEET where PaperID=@paperid) ";
            }
            strSql += " " + strGroupCondition + " ";
            strSql += " " + condition + " ";
            strSql += strJoinDetail;
            strSql += " " + orderBy + " ";

            IDBHelper myDB = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",PaperID)
                            });
            foreach (DataRow dr in dt.Rows)
            {
                // Each id is followed by a comma and the last comma is trimmed, so the string
                // never ends with a comma.
                sumStudentIDs += dr["studentuserid"] + ",";
            }
            return sumStudentIDs.TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Returns every teststudent row of one paper with arrangement name, user name and current
        /// answer sheet fields, ordered by studentuserid. It applies no filtering or decryption,
        /// and students without an answer sheet have null score fields.
        /// </summary>
        public static DataTable getScoreTable(int paperid)
        {
            string strSql = " select ts.testarrangeid,ts.studentuserid,ts.paperid,ta.TestArrangeName,u.name as userName  ";
            strSql += " ,answersheet.score,answersheet.scored,ts.TimeSpell,ts.LoginTimes, ";
            strSql += "ts.CommitTime from teststudent   ts ";
            strSql += "inner join userinfo u on ts.studentuserid=u.userid   ";
            strSql += "inner join TestArrange ta on ts.TestArrangeID=ta.TestArrangeID   ";
            strSql += "left join answersheet on u.name=answersheet.studentid  ";
            strSql += "and answersheet.paperid=ts.paperid  where ts.paperid =@paperid    ";
            strSql += "order by ts.studentuserid asc  ";
            IDBHelper myDB = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",paperid)
                            });
            return dt;
        }

        /// <summary>
        /// 获取成绩高级搜索数据
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="searchParams"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetScoreAdvancedSearch(
            int start,
            int limit,
            Dictionary<string, string> searchParams, string type, out int count)
        {
            // Pages across all papers. It returns one row per enrolment that passes the user,
            // paper, author, subject, course, time, group and detail-field filters, with the paper
            // design's total and passing score and the current answer sheet score. count is set
            // from a matching count query.
            string strJoinDetail = string.Empty;
            string condition = string.Empty;
            string strJoinDetail2 = string.Empty;
            string strJoinTable = string.Empty;
            List<int> TempIDList = new List<int>();

            int fieldID = 0;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "trueName")
                {
                    string trueName = kvp.Value;
                    trueName = trueName.Replace("'", "''");
                    condition += " and u.chinesename='" + trueName + "' ";
                }
                else if (kvp.Key == "userName")
                {
                    string userName = kvp.Value;
                    userName = userName.Replace("'", "''");
                    condition += " and u.name='" + userName + "' ";
                }
                else if (kvp.Key == "userCode")
                {
                    string userCode = kvp.Value;
                    userCode = userCode.Replace("'", "''");
                    condition += " and u.usercode='" + userCode + "' ";
                }
                else if (kvp.Key == "paperName")
                {
                    string paperName = kvp.Value;
                    paperName = paperName.Replace("'", "''");
                    condition += " and paper.name like '%" + paperName + "%' ";
                }
                else if (kvp.Key == "authorname")
                {
                    // The authorname value is treated as a creator user id: it is converted to int
                    // and compared with paper.CreateID.
                    condition += " and paper.CreateID = " + Convert.ToInt32(kvp.Value);
                }
                else if (kvp.Key == "subIDOfPaper")
                {
                    string subjectID = kvp.Value;
                    if (!string.IsNullOrEmpty(subjectID) && (subjectID != "0"))
                    {
                        condition += " and pd.subjectid=" + Convert.ToInt32(subjectID);
                    }
                }
                else if (kvp.Key == "courseIDOfPaper")
                {
                    // DALUtil.CheckIntArray processes the comma-separated course ids before they
                    // go into IN (...). An empty result or "0" adds no course filter.
                    string courseIDs = DALUtil.CheckIntArray(kvp.Value);
                    if (!string.IsNullOrEmpty(courseIDs) && (courseIDs != "0"))
                    {
                        condition += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = paper.paperid and CourseID in (" + courseIDs + ") ) ";
                    }
                }
                else if (kvp.Key == "fromTime")
                {
                    // fromTime and toTime bound the arrangement window: the begin time must be at
                    // or after fromTime and the end time at or before toTime. Both are compared as
                    // quoted, escaped literals.
                    condition += " and ta.testbegintime>='" + EscapeSql(kvp.Value) + "'";
                }
                else if (kvp.Key == "toTime")
                {
                    condition += " and ta.testendtime<='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "userGroupID")
                {
                    int userGroupID = 0;
                    if (int.TryParse(kvp.Value, out userGroupID))
                    {
                        // The group filter is kept in strJoinDetail, which is added to the page
                        // query, its skip subquery and the count query.
                        strJoinDetail = " and teststudent.studentuserid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                else if (kvp.Key.Length >= "field_".Length && kvp.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("field_".Length));
                    TempIDList.Add(fieldID);
                    strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    strJoinDetail2 += " and ud" + fieldID + ".value='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "beginfield_".Length && kvp.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("beginfield_".Length));
                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail2 += " and ud" + fieldID + ".value>='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "endfield_".Length && kvp.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("endfield_".Length));

                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail2 += " and ud" + fieldID + ".value<='" + EscapeSql(kvp.Value) + "' ";
                }
            }

            string strSql = string.Empty;
            // iid joins student and paper ids; for example, student 7 on paper 3 gives "7-3". It
            // is an output column and also the paging key, because a student can have rows on
            // several papers and each of those rows must be skipped or kept separately.
            string pageSql = "select top " + limit + " (cast(teststudent.studentuserid as varchar)+ '-'+cast(paper.paperid as varchar)) as iid,teststudent.testarrangeid,teststudent.studentuserid,teststudent.paperid,answersheet.studentid,answersheet.score,answersheet.studentname,answersheet.paperid,u.usercode,u.name,u.chinesename as truename, ";
            pageSql += "  paper.paperdesignid,paper.name as papername,paper.description,ta.testarrangename,ta.testbegintime,ta.testendtime,pd.score as totalscore,pd.passingscore from teststudent ";
            strSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            strSql += "left join answersheet on u.name=answersheet.studentid and answersheet.paperid=teststudent.paperid ";
            strSql += strJoinTable;
            strSql += " inner join paper on paper.paperid=teststudent.paperid  ";
            // For type "task" a testsetting join with testmode=-1 is added to both queries; any
            // other type adds no mode restriction.
            if (type == "task")
            {
                strSql += " inner join testsetting ts on ts.paperid=paper.paperid and ts.testmode=-1 ";
            }
            strSql += " inner join testarrange ta on ta.testarrangeid=teststudent.testarrangeid ";
            strSql += " inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid ";
            strSql += " where 1=1 ";
            strSql += " " + strJoinDetail + " ";
            strSql += " " + condition + " ";

            pageSql += strSql;
            // The skip subquery uses the same joins, filters and order by paper then student. With
            // start=50 it excludes the first 50 iid values, so the outer TOP returns the next
            // page.
            pageSql += "and (cast(teststudent.studentuserid as varchar)+ '-'+cast(paper.paperid as varchar)) not in"
                + "(select top " + start + " (cast(teststudent.studentuserid as varchar)+ '-'+cast(paper.paperid as varchar)) as iID from teststudent "
                + strSql + strJoinDetail2 + " order by paper.paperid, teststudent.studentuserid ) ";
            pageSql += strJoinDetail2;
            pageSql += " order by paper.paperid, teststudent.studentuserid ";

            // The count query joins the same tables in a different order and applies
            // strJoinDetail, condition and strJoinDetail2, with no TOP or skip. It runs before the
            // page fill.
            string countSql = "select count(*) from teststudent ";
            countSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            countSql += " inner join paper on paper.paperid=teststudent.paperid  ";
            if (type == "task")
            {
                countSql += " inner join testsetting ts on ts.paperid=paper.paperid and ts.testmode=-1 ";
            }
            countSql += " inner join testarrange ta on ta.testarrangeid=teststudent.testarrangeid ";
            countSql += " inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid ";
            countSql += "left join answersheet on u.name=answersheet.studentid and answersheet.paperid=teststudent.paperid " + strJoinTable + " where 1=1 ";
            countSql += strJoinDetail;
            countSql += condition;
            countSql += strJoinDetail2;

            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            count = Convert.ToInt32(myDB.ExecuteScalar(countSql));
            myDB.Fill(dt, pageSql);

            return dt;
        }


        /// <summary>
        /// 导出成绩高级搜索数据
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static DataTable ExportAdvancedSearch(Dictionary<string, string> searchParams)
        {

            // An unpaged export version of the advanced search. Scores come from
            // view_answersheet_score, with maxScore returned as score. A testsetting mode
            // restriction depends on searchParams["type"], and UserCode is decrypted.
            string strJoinDetail = string.Empty;
            string condition = string.Empty;
            string userCondition = string.Empty;
            string strJoinTable = string.Empty;
            bool historyScore = false;

            // Here the helper's return value is the user WHERE text appended at the very end of
            // the query. Its out value is the join text placed between the score view join and the
            // paper join.
            userCondition = USERService.GetSQLSearchUserWhere(searchParams, out strJoinTable);
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "paperName")
                {
                    condition += " and paper.name like '%" + EscapeSql(kvp.Value) + "%' ";
                }
                else if (kvp.Key == "subIDOfPaper")
                {
                    string subjectID = kvp.Value;
                    if (!string.IsNullOrEmpty(subjectID) && (subjectID != "0"))
                    {
                        condition += " and pd.subjectid=" + Convert.ToInt32(subjectID);
                    }
                }
                else if (kvp.Key == "courseIDOfPaper" || kvp.Key == "CourseID")
                {
                    // Both courseIDOfPaper and CourseID are accepted. Convert.ToInt32 runs on
                    // every value, so an empty string throws and 0 adds no course filter.
                    if (Convert.ToInt32(kvp.Value) != 0)
                    {
                        condition += " and paper.paperID in (select paperid from PaperCourse where courseID =" +
                            Convert.ToInt32(kvp.Value) + ")";
                    }
                }
                else if ("AdminUserID".Equals(kvp.Key))
                {
                    // AdminUserID keeps papers linked to any course that View_AdminCourseUser
                    // lists for that user.
                    condition += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = paper.paperid and pc.CourseID in ( select courseid from View_AdminCourseUser where userid=" + Convert.ToInt32(kvp.Value) + " ) ) ";
                }
                else if (kvp.Key == "ScoreStatu")
                {
                    // The ScoreStatu cases are: -1, no ANSWERSHEET row for the user and paper and
                    // no maximum in the view; 3, require history rows through the join below; 4
                    // and 5, maximum at or above, or below, the design's passing score. Any other
                    // value is compared with CommitStatus after Convert.ToInt32.
                    if (kvp.Value == "-1")
                    {
                        condition += " and u.NAME not in(select STUDENTID from ANSWERSHEET where PaperID = teststudent.paperid) and  v.maxScore is null ";
                    }
                    else if (kvp.Value == "3")
                    {
                        historyScore = true;
                    }
                    else if (kvp.Value == "4")
                    {
                        // CAST to decimal(9,1) keeps one decimal place before the comparison.
                        // Under SQL Server's rounding a maximum of 59.95 becomes 60.0, which meets
                        // a passing score of 60.
                        condition += " and CAST(v.maxScore as decimal(9,1))>=pd.passingscore  ";
                    }
                    else if (kvp.Value == "5")
                    {
                        condition += " and CAST(v.maxScore as decimal(9,1))<pd.passingscore  ";
                    }
                    else
                    {
                        condition += " and teststudent.CommitStatus=" + Convert.ToInt32(kvp.Value) + " ";
                    }
                }
                else if (kvp.Key == "fromTime")
                {
                    condition += " and ta.TestbeginTime>='" + EscapeSql(kvp.Value) + "'";
                }
                else if (kvp.Key == "toTime")
                {
                    condition += " and ta.TestEndTime<='" + EscapeSql(kvp.Value) + "'";
                }
            }

            string strSql = string.Empty;
            string exportSql = "select teststudent.testarrangeid,teststudent.TimeSpell,teststudent.CommitTime,teststudent.LoginTime,teststudent.studentuserid,teststudent.paperid,v.studentid,v.maxScore as score,u.chinesename,v.paperid,u.usercode,u.name,u.chinesename as truename, ";
            exportSql += "  paper.paperdesignid,paper.name as papername,paper.description,ta.testarrangename,ta.testbegintime,ta.testendtime,pd.score as totalscore,pd.passingscore from teststudent ";

            strSql += "inner join userinfo u on teststudent.studentuserid=u.userid ";
            strSql += " left join view_answersheet_score v on u.name=v.studentid and v.paperid=teststudent.paperid";
            strSql += strJoinTable;
            strSql += " inner join paper on paper.paperid=teststudent.paperid  ";
            strSql += " inner join testarrange ta on ta.testarrangeid=teststudent.testarrangeid ";
            strSql += " inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid ";

            string type = "";
            if (searchParams.ContainsKey("type"))
            {
                type = searchParams["type"];
            }

            // A type of "task" keeps testmode=-1. Any other value, including a missing key, keeps
            // testmode between 0 and 10 inclusive.
            if (type == "task")
            {
                strSql += " inner join testsetting tst on tst.paperid=paper.paperid and tst.testmode=-1 ";
            }
            else
            {
                strSql += " inner join testsetting tst on tst.paperid=paper.paperid and tst.testmode between 0 and 10 ";
            }


            if (historyScore)
            {
                // For ScoreStatu 3 this inner join keeps only enrolments with at least one
                // TESTSTUDENT_HISTORY row, and each matching history row produces its own output
                // row.
                strSql += " inner join TESTSTUDENT_HISTORY th on th.paperid = teststudent.paperid and teststudent.studentuserid=th.studentuserid";
            }

            strSql += " where 1=1 ";
            strSql += " " + strJoinDetail + " ";
            strSql += " " + condition + " ";

            exportSql += strSql;
            exportSql += userCondition;
            exportSql += " order by paper.paperid, teststudent.studentuserid ";

            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, exportSql);

            foreach (DataRow dr in dt.Rows)
            {
                // UserCode is decrypted after the fill, in the same way as in the other methods.
                dr["UserCode"] = USERService.DecryptUser(DBUtil.DB2Value(dr["UserCode"], "").ToString());
            }
            return dt;
        }

        /// <summary>
        /// 按学生统计平均成绩
        /// </summary>
        /// <param name="studentid"></param>
        /// <param name="subID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="courseID"></param>
        /// <param name="beginScore"></param>
        /// <param name="endScore"></param>
        /// <param name="paperName"></param>
        /// <param name="testFromTime"></param>
        /// <param name="testToTime"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetAllPaperbyStudentTable(int studentid, string subID, int start, int limit, string courseID, string beginScore,
                                                        string endScore, string paperName, string testFromTime, string testToTime, string type, out int count)
        {
            // Lists one student's enrolments page by page, newest arrangement first, with paper,
            // design and score-view statistics. count is set from a count query with the same
            // joins and filters. Empty or "0" subject and course ids, and empty strings for the
            // other filters, add no condition.
            string subCondition = string.Empty;
            string courseCondition = string.Empty;
            string beginScoreCondtion = string.Empty;
            string endScoreCondtion = string.Empty;
            string paperNameCondtion = string.Empty;
            string testFromTimeCondtion = string.Empty;
            string testToTimeCondtion = string.Empty;

            if (!string.IsNullOrEmpty(subID) && subID != "0")
            {
                subCondition = " and pd.subjectid=" + Convert.ToInt32(subID);
            }

            if (!string.IsNullOrEmpty(courseID) && courseID != "0")
            {
                courseCondition = " and p.paperid in (select paperid from papercourse where courseid=" + Convert.ToInt32(courseID) + ") ";
            }

            // isnull counts enrolments without a score-view row as 0. A lower bound of 0 keeps
            // them, and any positive lower bound removes them; the bound is inclusive and the
            // upper one exclusive.
            if (!string.IsNullOrEmpty(beginScore))
            {
                beginScoreCondtion = " and  isnull(viewScore.maxScore,0)>=" + Convert.ToDouble(beginScore) + " ";
            }
            if (!string.IsNullOrEmpty(endScore))
            {
                endScoreCondtion = " and isnull(viewScore.maxScore,0)<" + Convert.ToDouble(endScore) + " ";
            }
            if (!string.IsNullOrEmpty(paperName))
            {
                // The paper name is a substring match here, while the export method below requires
                // an exact name.
                paperNameCondtion = " and p.name like '%" + EscapeSql(paperName) + "%'";
            }
            if (!string.IsNullOrEmpty(testFromTime))
            {
                testFromTimeCondtion = " and tt.testbegintime>='" + EscapeSql(testFromTime) + "'";
            }
            if (!string.IsNullOrEmpty(testToTime))
            {
                testToTimeCondtion = " and tt.testendtime<='" + EscapeSql(testToTime) + "'";
            }

            // TOP is always emitted, so a limit of 0 returns no rows.
            string strSql = " select top " + limit
                + " ts.studentuserid,ts.paperid,ts.CommitTime,ts.LoginTime,ts.TimeSpell,tt.testarrangeid,tt.testarrangeName,tt.testbegintime,tt.testendtime,"
                + " p.name as pname,p.description, pd.score,pd.passingscore,pd.contentsused, viewScore.FirstScore,viewScore.LastScore,viewScore.maxScore as asscore,viewScore.examTimes, ts.status from teststudent as ts ";
            string joinAndWhere = " inner join userinfo on ts.studentuserid=userinfo.userid";
            joinAndWhere += " left join answersheet ash on ash.paperid=ts.paperid and userinfo.name=ash.studentid";
            joinAndWhere += " left join View_Answersheet_score as viewScore on userinfo.name=viewScore.studentid and viewScore.paperid=ts.paperid ";
            joinAndWhere += " inner join testarrange tt on ts.testarrangeid=tt.testarrangeid";
            joinAndWhere += " inner join paper p on tt.paperid=p.paperid";
            if (type == "task")
            {
                joinAndWhere += " inner join testsetting on testsetting.paperid=p.paperid and testsetting.testmode=-1 ";
            }
            else
            {
                joinAndWhere += " inner join testsetting on testsetting.paperid=p.paperid and testsetting.testmode between 0 and 10 ";
            }
            joinAndWhere += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid";

            // The student id is the only bound parameter. Papers are kept only when DeleteFlag is
            // 0.
            joinAndWhere += " where ts.studentuserid=@studentid and p.DeleteFlag=0 ";
            joinAndWhere += paperNameCondtion;
            joinAndWhere += testFromTimeCondtion;
            joinAndWhere += testToTimeCondtion;
            joinAndWhere += beginScoreCondtion;
            joinAndWhere += endScoreCondtion;
            joinAndWhere += subCondition;
            joinAndWhere += courseCondition;

            strSql += joinAndWhere;
            // Skipping is by testarrangeid among the same filtered rows, ordered by begin time
            // descending. With start=10, the student's first ten arrangements in that order are
            // excluded and the next limit rows are returned.
            strSql += " and ts.testarrangeid not in (select top " + start + " ts.testarrangeid from teststudent ts " + joinAndWhere + " order by tt.testbegintime desc)";
            strSql += " order by tt.testbegintime desc";

            ///统计
            string countSql = "select count(*) as number from teststudent as ts ";
            countSql += " inner join userinfo on ts.studentuserid=userinfo.userid";
            countSql += " left join answersheet ash on ash.paperid=ts.paperid and userinfo.name=ash.studentid";
            countSql += " left join View_Answersheet_score as viewScore on userinfo.name=viewScore.studentid and viewScore.paperid=ts.paperid ";
            countSql += " inner join testarrange tt on ts.testarrangeid=tt.testarrangeid";
            countSql += " inner join paper p on tt.paperid=p.paperid";
            if (type == "task")
            {
                countSql += " inner join testsetting on testsetting.paperid=p.paperid and testsetting.testmode=-1 ";
            }
            else
            {
                countSql += " inner join testsetting on testsetting.paperid=p.paperid and testsetting.testmode between 0 and 10 ";
            }
            countSql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid";
            countSql += " where ts.studentuserid=@studentid  and p.DeleteFlag=0 ";
            countSql += paperNameCondtion;
            countSql += testFromTimeCondtion;
            countSql += testToTimeCondtion;
            countSql += beginScoreCondtion;
            countSql += endScoreCondtion;
            countSql += subCondition;
            countSql += courseCondition;

            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("studentid",studentid)
                            });
            // The count runs after the page fill with its own parameter array and repeats every
            // filter without TOP or the skip clause.
            count = Convert.ToInt32(myDB.ExecuteScalar(countSql, new DbParameter[]{
                                    myDB.MakeInParam("studentid",studentid)
                            }));
            return dt;
        }

        /// <summary>
        /// 按学生统计平均成绩导出
        /// 
        /// </summary>
        /// <param name="studentid"></param>
        /// <param name="subID"></param>
        /// <param name="courseID"></param>
        /// <param name="beginScore"></param>
        /// <param name="endScore"></param>
        /// <param name="paperName"></param>
        /// <param name="testFromTime"></param>
        /// <param name="testToTime"></param>
        /// <returns></returns>
        public static DataTable GetAllPaperbyStudentExportTable(int studentid, string subID, string courseID, string beginScore,
                                                        string endScore, string paperName, string testFromTime, string testToTime)
        {
            // An unpaged export for one student with the same optional filters. Scores are the
            // current answer sheet's score, the paper name must match exactly, and there is no
            // testsetting or DeleteFlag restriction.
            string subCondition = string.Empty;
            string courseCondition = string.Empty;
            string beginScoreCondtion = string.Empty;
            string endScoreCondtion = string.Empty;
            string paperNameCondtion = string.Empty;
            string testFromTimeCondtion = string.Empty;
            string testToTimeCondtion = string.Empty;

            if (!string.IsNullOrEmpty(subID) && subID != "0")
            {
                subCondition = " and pd.subjectid=" + Convert.ToInt32(subID);
            }

            if (!string.IsNullOrEmpty(courseID) && courseID != "0")
            {
                courseCondition = " and p.paperid in (select paperid from papercourse where courseid=" + Convert.ToInt32(courseID) + ") ";
            }

            if (!string.IsNullOrEmpty(beginScore))
            {
                // A comparison on ash.score in WHERE is unknown for enrolments without an answer
                // sheet. Setting either score bound therefore removes them, unlike the isnull form
                // in GetAllPaperbyStudentTable.
                beginScoreCondtion = " and ash.score>=" + Convert.ToDouble(beginScore);
            }
            if (!string.IsNullOrEmpty(endScore))
            {
                endScoreCondtion = " and ash.score<" + Convert.ToDouble(endScore);
            }
            if (!string.IsNullOrEmpty(paperName))
            {
                paperNameCondtion = " and p.name='" + EscapeSql(paperName) + "'";
            }
            if (!string.IsNullOrEmpty(testFromTime))
            {
                testFromTimeCondtion = " and tt.testbegintime>='" + EscapeSql(testFromTime) + "'";
            }
            if (!string.IsNullOrEmpty(testToTime))
            {
                testToTimeCondtion = " and tt.testendtime<='" + EscapeSql(testToTime) + "'";
            }

            string strSql = " select ts.studentuserid,ts.paperid,tt.testarrangeid,tt.testarrangeName,tt.testbegintime,tt.testendtime, "
                + " p.name as pname,p.description, pd.score,pd.passingscore,pd.contentsused,ash.score as asscore from teststudent as ts ";
            strSql += " inner join userinfo on ts.studentuserid=userinfo.userid";
            strSql += " left join answersheet ash on ash.paperid=ts.paperid and userinfo.name=ash.studentid";
            strSql += " inner join testarrange tt on ts.testarrangeid=tt.testarrangeid";
            strSql += " inner join paper p on tt.paperid=p.paperid";
            strSql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid";
            strSql += " where ts.studentuserid=@studentid ";
            strSql += paperNameCondtion;
            strSql += testFromTimeCondtion;
            strSql += testToTimeCondtion;
            strSql += beginScoreCondtion;
            strSql += endScoreCondtion;
            strSql += subCondition;
            strSql += courseCondition;

            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("studentid",studentid)
                            });
            return dt;
        }

        /// <summary>
        ///考试成绩统计------获取试卷中学生相关信息
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetPaperStudentMesg(int paperID)
        {
            // Returns one row for the paper with its settings, the design weight, refcount
            // (teststudent rows), arrangecount (arrangements) and truecount. truecount counts the
            // distinct student ids found in answersheet or ANSWERSHEET_HISTORY; UNION removes
            // duplicates, so ids A,B in one table and A,C in the other give 3.
            string strSql = "select paper.paperid,paper.name,paper.pwd,paper.totalscore,paper.passingscore,paper.timeallocated,pd.weight, (select count(*) from teststudent where paperid=@paperid ) as refcount,"
                + @"
                        (select count(*) from testarrange where paperid=@paperid) as arrangecount,
                        (select COUNT(*) from(
                            select STUDENTID from answersheet where paperid=@paperid
                            union 
                            select studentid from ANSWERSHEET_HISTORY where PAPERID=@paperid
                            ) as TotalStudent) as truecount  
                        from paper 
                        inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid
                        where paperid=@paperid";
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql, new DbParameter[]{
                                    myDB.MakeInParam("paperid",paperID)
                            });
            return dt;
        }

        /// <summary>
        ///考试成绩统计------获取学生详细信息
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetUserdetailsTable()
        {
            // Loads every userdetails row (userid, fieldid, value) with no filter, so the result
            // grows with the number of users times the number of fields.
            string strSql = "select userid,fieldid,value from userdetails";
            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, strSql);
            return dt;
        }
        /// <summary>
        ///按课程统计 按照学生平均分统计
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetAVGScoreAdvancedSearch(
            int start,
            int limit,
            Dictionary<string, string> searchParams, string type, out int count)
        {
            // Computes per-student averages for one page of students. Rows of
            // View_answersheet_score are joined to user, enrolment, arrangement, paper, test
            // setting and design, filtered, and grouped by user. count is the number of groups.
            string strJoinDetail = string.Empty;
            string condition = string.Empty;
            string strJoinDetail2 = string.Empty;
            string strJoinTable = string.Empty;

            bool historyScore = false;

            List<int> TempIDList = new List<int>();

            int fieldID = 0;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "trueName")
                {
                    string trueName = kvp.Value;
                    trueName = trueName.Replace("'", "''");
                    condition += " and u.chinesename like '%" + trueName + "%' ";
                }
                else if (kvp.Key == "userName")
                {
                    string userName = kvp.Value;
                    userName = userName.Replace("'", "''");
                    condition += " and u.name like '%" + userName + "%' ";
                }
                else if (kvp.Key == "userCode")
                {
                    string userCode = kvp.Value;
                    userCode = userCode.Replace("'", "''");
                    condition += " and u.usercode like '%" + userCode + "%' ";
                }
                else if (kvp.Key == "authorname")
                {
                    condition += " and paper.CreateID = " + Convert.ToInt32(kvp.Value);
                }
                else if (kvp.Key == "paperName")
                {
                    condition += " and paper.name like '%" + EscapeSql(kvp.Value) + "%' ";
                }
                else if (kvp.Key == "subIDOfPaper")
                {
                    string subjectID = kvp.Value;
                    if (!string.IsNullOrEmpty(subjectID) && (subjectID != "0"))
                    {
                        condition += " and pd.subjectid=" + Convert.ToInt32(subjectID);
                    }
                }
                else if (kvp.Key == "courseIDOfPaper")
                {
                    string courseID = kvp.Value;
                    if (!string.IsNullOrEmpty(courseID) && (courseID != "0"))
                    {
                        condition += " and paper.paperID in (select paperid from PaperCourse where courseID =" + Convert.ToInt32(courseID) + ") ";
                    }
                }
                else if (kvp.Key == "ScoreStatu")
                {
                    if (kvp.Value == "-1")
                    {
                        // The ScoreStatu cases match ExportAdvancedSearch but read the view
                        // through alias a and CommitStatus through ts.
                        condition += " and u.NAME not in(select STUDENTID from ANSWERSHEET where PaperID = ts.paperid) and  a.maxScore is null ";
                    }
                    else if (kvp.Value == "3")
                    {
                        historyScore = true;
                    }
                    else if (kvp.Value == "4")
                    {
                        condition += " and CAST(a.maxScore as decimal(9,1))>=pd.passingscore  ";
                    }
                    else if (kvp.Value == "5")
                    {
                        condition += " and CAST(a.maxScore as decimal(9,1))<pd.passingscore  ";
                    }
                    else
                    {
                        condition += " and ts.CommitStatus=" + Convert.ToInt32(kvp.Value) + " ";
                    }
                }
                else if (kvp.Key == "BranchGroupID")
                {
                    // The branch group is compared as an escaped string literal.
                    condition += " and u.BranchGroupID = '" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "fromTime")
                {
                    condition += " and ta.TestBeginTime>= '" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "toTime")
                {
                    condition += " and ta.TestEndTime<= '" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "userGroupID")
                {
                    int userGroupID = 0;
                    if (int.TryParse(kvp.Value, out userGroupID))
                    {
                        // The group filter goes into strJoinDetail, which the page query, its skip
                        // subquery and the count query all include.
                        strJoinDetail = " and ts.studentuserid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                else if (kvp.Key.Length >= "field_".Length && kvp.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("field_".Length));
                    TempIDList.Add(fieldID);
                    strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    strJoinDetail2 += " and ud" + fieldID + ".value='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "beginfield_".Length && kvp.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("beginfield_".Length));
                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail2 += " and ud" + fieldID + ".value>='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "endfield_".Length && kvp.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("endfield_".Length));

                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail2 += " and ud" + fieldID + ".value<='" + EscapeSql(kvp.Value) + "' ";
                }
            }

            string strSql = string.Empty;
            // When limit is 0, TOP is left out. ECount counts non-null MaxScore values in the
            // group, and AVGSCORE is their average rounded to 2 places; for example, 80, 90 and 75
            // give ECount 3 and 81.67. groupIDs lists the user's group ids through FOR XML
            // PATH(''), each followed by a comma, such as "3,7,", and is null when the user has no
            // group.
            string pageSql = " select " + (limit == 0 ? "" : (" top " + limit + " ")) + " u.userid,u.name,u.chinesename,u.usercode "
                + " ,count(a.MaxScore) as ECount,round(avg(a.MaxScore),2) as AVGSCORE "
                + " ,(select cast(GroupID as nvarchar(20))+',' from GroupInfo where GroupID in(select GroupID from GroupUser where UserID =u.USERID ) for XML PATH('')  ) as groupIDs ";
            pageSql += " from View_answersheet_score a ";
            strSql += " inner join userinfo u on a.studentid=u.name ";
            strSql += " inner join teststudent ts on ts.StudentUserid=u.userid ";
            strSql += " inner join testarrange ta on ts.testarrangeid=ta.testarrangeid and a.paperid=ta.paperid ";
            strSql += " inner join paper on paper.paperid= ts.paperid ";
            strSql += " inner join testsetting tss on tss.paperid=paper.paperid  ";
            strSql += " inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid ";

            if (historyScore)
            {
                strSql += " inner join TESTSTUDENT_HISTORY th on th.paperid = ts.paperid and ts.studentuserid=th.studentuserid";
            }

            strSql += strJoinTable;
            strSql += " where 1=1 ";
            // The test-mode condition is added to strJoinDetail2 after the loop, so both the page
            // and the count query include it. 'task' keeps testmode=-1 and anything else keeps 0
            // to 10.
            if ("task".Equals(type))
            {
                strJoinDetail2 += " and tss.testmode=-1";
            }
            else
            {
                strJoinDetail2 += " and tss.testmode>=0 and tss.testmode<=10";
            }
            strSql += " " + strJoinDetail + " ";
            strSql += " " + condition + " ";
            strSql += strJoinDetail2;

            pageSql += strSql;
            // The skip subquery groups the same filtered rows by user and orders them by userid.
            // start=0 gives 'top 0' and excludes nobody, while start=20 skips the first 20 users.
            pageSql += " and userid not in (select top " + start + " u.userid from View_answersheet_score a " + strSql + "group by u.userid,u.name,u.chinesename order by u.userid  )";
            pageSql += " group by u.userid,u.name,u.chinesename,u.usercode ";
            pageSql += " order by u.userid ";

            // Wrapping the grouped query in count(*) counts users rather than joined rows, so
            // count matches what the pages list.
            string countSql = "select count(*) from (";
            countSql += "select u.userid from View_answersheet_score a ";
            countSql += " inner join userinfo u on a.studentid=u.name";
            countSql += " inner join teststudent ts on ts.StudentUserid=u.userid";
            countSql += " inner join testarrange ta on ts.testarrangeid=ta.testarrangeid and a.paperid=ta.paperid ";
            countSql += " inner join paper on paper.paperid=ts.paperid ";
            countSql += " inner join testsetting tss on tss.paperid=paper.paperid";
            countSql += " inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid ";

            if (historyScore)
            {
                countSql += " inner join TESTSTUDENT_HISTORY th on th.paperid = ts.paperid and ts.studentuserid=th.studentuserid";
            }

            countSql += strJoinTable;
            countSql += " where 1=1 ";
            countSql += " " + strJoinDetail + " ";
            countSql += " " + condition + " ";
            countSql += strJoinDetail2;
            countSql += " group by u.userid,u.name,u.chinesename ) as T";



            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            count = Convert.ToInt32(myDB.ExecuteScalar(countSql));
            myDB.Fill(dt, pageSql);

            return dt;
        }


        /// <summary>
        /// 按课程统计 按照学生平均分导出
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable ExportAVGScoreAdvancedSearch(Dictionary<string, string> searchParams)
        {

            // An unpaged export of per-student averages built directly from answersheet rows that
            // have a non-null score and scored=1, grouped by user. It adds no test-mode or
            // score-status filter.
            string strJoinDetail = string.Empty;
            string condition = string.Empty;
            string strJoinDetail2 = string.Empty;
            string strJoinTable = string.Empty;
            List<int> TempIDList = new List<int>();

            int fieldID = 0;
            foreach (KeyValuePair<string, string> kvp in searchParams)
            {
                if (kvp.Key == "trueName")
                {
                    string trueName = kvp.Value;
                    trueName = trueName.Replace("'", "''");
                    condition += " and u.chinesename like '%" + trueName + "%' ";
                }
                else if (kvp.Key == "userName")
                {
                    string userName = kvp.Value;
                    userName = userName.Replace("'", "''");
                    condition += " and u.name like '%" + userName + "%' ";
                }
                else if (kvp.Key == "userCode")
                {
                    string userCode = kvp.Value;
                    userCode = userCode.Replace("'", "''");
                    // userCode uses LIKE without added '%' signs, so it matches the whole code
                    // unless the value itself contains LIKE wildcards.
                    condition += " and u.usercode like '" + userCode + "' ";
                }
                else if (kvp.Key == "paperName")
                {
                    string paperName = kvp.Value;
                    paperName = paperName.Replace("'", "''");
                    condition += " and paper.name like '%" + paperName + "%' ";
                }
                else if (kvp.Key == "subIDOfPaper")
                {
                    string subjectID = kvp.Value;
                    if (!string.IsNullOrEmpty(subjectID) && (subjectID != "0"))
                    {
                        condition += " and pd.subjectid=" + Convert.ToInt32(subjectID);
                    }
                }
                else if (kvp.Key == "courseIDOfPaper")
                {
                    string courseID = kvp.Value;
                    if (!string.IsNullOrEmpty(courseID) && (courseID != "0"))
                    {
                        condition += " and paper.paperID in (select paperid from PaperCourse where courseID =" + Convert.ToInt32(courseID) + ")";
                    }
                }
                else if (kvp.Key == "fromTime")
                {
                    // Here the time bounds apply to the enrolment's begintime and commitTime
                    // rather than the arrangement window used by the search methods.
                    condition += " and ts.begintime>='" + EscapeSql(kvp.Value) + "'";
                }
                else if (kvp.Key == "toTime")
                {
                    condition += " and ts.commitTime<='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key == "userGroupID")
                {
                    int userGroupID = 0;
                    if (int.TryParse(kvp.Value, out userGroupID))
                    {
                        strJoinDetail = " and ts.studentuserid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }
                else if (kvp.Key.Length >= "field_".Length && kvp.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("field_".Length));
                    TempIDList.Add(fieldID);
                    strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    strJoinDetail2 += " and ud" + fieldID + ".value='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "beginfield_".Length && kvp.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("beginfield_".Length));
                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail2 += " and ud" + fieldID + ".value>='" + EscapeSql(kvp.Value) + "' ";
                }
                else if (kvp.Key.Length >= "endfield_".Length && kvp.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    fieldID = Convert.ToInt32(kvp.Key.Substring("endfield_".Length));

                    if (!TempIDList.Contains(fieldID))
                    {
                        TempIDList.Add(fieldID);
                        strJoinTable += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }
                    strJoinDetail2 += " and ud" + fieldID + ".value<='" + EscapeSql(kvp.Value) + "' ";
                }
            }

            string strSql = string.Empty;
            string exportSql = " select u.userid,u.name,u.chinesename,u.usercode "
                + " ,count(a.score) as ECount,round(avg(a.score),2) as AVGSCORE ";
            exportSql += " from answersheet a ";
            strSql += " inner join userinfo u on a.studentid=u.name";
            strSql += " inner join teststudent ts on ts.StudentUserid=u.userid";
            strSql += " inner join testarrange ta on ts.testarrangeid=ta.testarrangeid and a.paperid=ta.paperid ";
            strSql += " inner join paper on paper.paperid=ts.paperid";
            strSql += " inner join paperdesign pd on pd.paperdesignid=paper.paperdesignid ";
            strSql += strJoinTable;
            // Only rows with a non-null score and scored=1 enter the grouping, so ECount and
            // AVGSCORE skip unscored sheets.
            strSql += " where a.score is not null and a.scored=1";
            strSql += " " + strJoinDetail + " ";
            strSql += " " + condition + " ";
            strSql += strJoinDetail2;
            exportSql += strSql;
            exportSql += " group by u.userid,u.name,u.chinesename,u.usercode ";
            exportSql += " order by u.userid ";

            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, exportSql);

            return dt;
        }

        /// <summary>
        /// 成绩统计按照课程统计
        /// </summary>
        /// <param name="dicParam"></param>
        /// <returns></returns>
        public static DataTable GetCourseTotalScoreTable(Dictionary<string, string> dicParam)
        {
            // Lists answer sheets per user and paper for papers whose testsetting has category=11,
            // with the design's total and passing score. Filters cover user search text, paper
            // name, author, subject, course, DateUsed range and score status, and the rows are
            // ordered by paper and then user.
            string condition = string.Empty;
            string strWhere = string.Empty;
            string strJoinTable = string.Empty;
            bool historyScore = false;
            // strWhere starts with the helper's user WHERE text, and the paper filters are
            // appended to it. Score-status predicates go into condition and are appended after
            // strWhere.
            strWhere = USERService.GetSQLSearchUserWhere(dicParam, out strJoinTable);
            foreach (KeyValuePair<string, string> kvp in dicParam)
            {
                if (kvp.Key == "paperName")
                {
                    strWhere = strWhere + " and pa.name like '%" + EscapeSql(kvp.Value) + "%' ";
                }
                else if (kvp.Key == "authorname")
                {
                    strWhere = strWhere + " and pa.CreateID = " + Convert.ToInt32(kvp.Value);
                }
                else if (kvp.Key == "subIDOfPaper")
                {
                    string subjectID = kvp.Value;
                    if (!string.IsNullOrEmpty(subjectID) && (subjectID != "0"))
                    {
                        strWhere = strWhere + " and pd.subjectid=" + Convert.ToInt32(subjectID);
                    }
                }
                else if (kvp.Key == "courseIDOfPaper" || kvp.Key.Equals("courseID", StringComparison.CurrentCultureIgnoreCase))
                {
                    // Both courseIDOfPaper and courseID, in any letter case under the current
                    // culture, are accepted; an empty value or "0" adds nothing.
                    string courseID = kvp.Value;
                    if (!string.IsNullOrEmpty(courseID) && (courseID != "0"))
                    {
                        strWhere = strWhere + " and pa.paperID in (select paperid from PaperCourse where courseID =" + Convert.ToInt32(courseID) + ")";
                    }
                }
                else if (kvp.Key == "ScoreStatu")
                {
                    if (kvp.Value == "-1")
                    {
                        condition += " and u.NAME not in(select STUDENTID from ANSWERSHEET where PaperID = teststudent.paperid) and  v.maxScore is null ";
                    }
                    else if (kvp.Value == "3")
                    {
                        historyScore = true;
                    }
                    else if (kvp.Value == "4")
                    {
                        condition += " and CAST(v.maxScore as decimal(9,1))>=pd.passingscore  ";
                    }
                    else if (kvp.Value == "5")
                    {
                        condition += " and CAST(v.maxScore as decimal(9,1))<pd.passingscore  ";
                    }
                    else
                    {
                        condition += " and teststudent.CommitStatus=" + Convert.ToInt32(kvp.Value) + " ";
                    }
                }
                else if (kvp.Key == "fromTime")
                {
                    // The time bounds compare the paper's DateUsed, inclusive at both ends, as
                    // escaped literals.
                    strWhere = strWhere + " and pa.DateUsed>='" + EscapeSql(kvp.Value) + "'";
                }
                else if (kvp.Key == "toTime")
                {
                    strWhere = strWhere + " and pa.DateUsed<='" + EscapeSql(kvp.Value) + "' ";
                }
            }

            string strSql = string.Empty;
            string scoreSql = "select u.userid,pa.paperid  ,an.score,an.studentname ,u.usercode,u.name,u.chinesename as truename, ";
            scoreSql += "  pa.paperdesignid,pa.name as papername,pa.description,pa.DateUsed,pd.score as totalscore,pd.passingscore from userinfo u ";

            // The query starts from userinfo with an inner join on answersheet, so only users who
            // have an answer sheet appear. teststudent and the score view are left joins, and
            // their columns may be null.
            strSql += "inner join answersheet an  on u.name=an.studentid  ";
            strSql += " inner join paper pa on pa.paperid=an.paperid ";
            strSql += strJoinTable;
            strSql += " inner join testsetting setting on setting.paperid=pa.paperid and setting.category=11";
            strSql += " inner join paperdesign pd on pd.paperdesignid=pa.paperdesignid ";
            strSql += " left join teststudent on teststudent.paperid=pa.paperid and teststudent.studentuserid=u.userid ";
            strSql += " left join view_answersheet_score v on u.name=v.studentid and v.paperid=pa.paperid ";
            if (historyScore)
            {
                // This inner join requires teststudent.paperid to equal a history row's paperid,
                // so rows where the left-joined teststudent is null are dropped whenever
                // ScoreStatu 3 is chosen.
                strSql += " inner join TESTSTUDENT_HISTORY th on th.paperid = teststudent.paperid and teststudent.studentuserid=th.studentuserid";
            }
            strSql += " where 1=1 ";
            scoreSql += strSql;
            scoreSql += strWhere;
            scoreSql += condition;
            // Rows are ordered by paper first and then by user, so each paper's answer sheets come
            // together.
            scoreSql += " order by pa.paperid, u.userid ";

            IDBHelper myDB = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            myDB.Fill(dt, scoreSql);
            return dt;
        }
    }
}
