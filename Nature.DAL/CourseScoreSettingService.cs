/*
 * Static data-access methods read and write CourseScoreSetting rows, which hold one formula string
 * per course ID, and build report queries over students' answer-sheet scores for a course within a
 * date range. Each method gets a helper from DBUtil.GetInstance and builds SQL text. It then reads
 * rows, fills a DataTable or runs a non-query. No state is kept between calls. A paper belongs to
 * a course when its DESCRIPTION is the course ID alone or holds it as an item in a comma-separated
 * list. The paged total-score list runs its count query before filling its page.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Model;



namespace Nature.DAL
{
     public class CourseScoreSettingService
    {
        /// <summary>
        /// 获取单个课程成绩设定
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static CourseScoreSetting GetCourseScoreSetting(int courseID)
        {
            // courseID is sent as a parameter; only the first matching row is read, so any further
            // rows with the same courseID are ignored.
            string strSql = "select courseID,fomula from CourseScoreSetting where courseID=@courseID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader reader = helper.ExecuteReader(strSql, new System.Data.Common.DbParameter[] { helper.MakeInParam("courseID", courseID) }))
            {
                // When no row matches the method returns null, so callers must check the result
                // before using it.
                if (reader.Read())
                {
                    CourseScoreSetting setting = new CourseScoreSetting();
                    setting.Courseid = Convert.ToInt32(reader["courseID"]);              
                    // Convert.ToString turns a database NULL formula into an empty string, not
                    // null.
                    setting.Fomula = Convert.ToString(reader["fomula"]);                
                    
                    // Close and Dispose are called before returning, and the enclosing using block
                    // disposes the reader again on exit.
                    reader.Close();
                    reader.Dispose();
                    return setting;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }
         /// <summary>
         /// 查询课程成绩设置table
         /// </summary>
         /// <returns></returns>
        public static DataTable GetCourseScoreSettingTable()
        {
            // There is no filter, so every course's setting is returned with the same two columns.
            string strSql = " select courseID,fomula from CourseScoreSetting ";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, strSql);
            return dataTable;

        }
         /// <summary>
         /// 添加课程成绩设置
         /// </summary>
         /// <param name="cssetting"></param>
         /// <returns></returns>
        public static bool AddCourseScoreSetting(CourseScoreSetting cssetting)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string strSql = " insert into CourseScoreSetting(courseID,Fomula) values(@courseID,@Fomula);";
            DbParameter[] parms = { helper.MakeInParam("courseID",cssetting.Courseid),
                                   helper.MakeInParam("Fomula",cssetting.Fomula),                  
                                  };
            // Returns true only when the insert reports at least one affected row.
            if (helper.ExecuteNonQuery(strSql, parms) > 0)
            {
                return true;
            }
            return false;
        }
         /// <summary>
         /// 得到课程人数
         /// </summary>
         /// <returns></returns>
        public static DataTable GetCourseScoreStudentCount()
        {
            // Counts distinct student IDs per course over answer sheets whose paper has TestMode
            // 10, 11 or 12 and HideFlag 2. A student with sheets on two papers of one course
            // counts once, and a course with no such sheets gets no row.
            string strSql = @"select pc.CourseID ,COUNT(distinct an.studentid) as studentCount from ANSWERSHEET an inner join 
                            paper p on an.paperid = p.paperid
                            inner join testsetting st on st.paperid = p.paperid
                            inner join PaperCourse pc on p.PAPERID = pc.PAPERID
                            where st.TestMode in (10,11,12) and p.HideFlag = 2
                            group by pc.CourseID ";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, strSql);
            return dataTable;
        }
        /// <summary>
        /// 修改课程成绩
        /// </summary>
        /// <param name="cssetting"></param>
        /// <returns></returns>
        public static bool UpdateCourseScoreSetting(CourseScoreSetting cssetting)
        {
            IDBHelper helper = DBUtil.GetInstance();
            // Only the formula changes; courseID selects the row.
            string strSql = " Update CourseScoreSetting set Fomula=@Fomula  where courseID=@courseID";
            DbParameter[] parms = { helper.MakeInParam("courseID",cssetting.Courseid), 
                                   helper.MakeInParam("Fomula",cssetting.Fomula),                 
                                  };
            // The affected-row count is discarded, so true is returned even when no row has that
            // courseID.
            helper.ExecuteNonQuery(strSql, parms);
            return true;
        }
        /// <summary>
        /// 得到分数统计
        /// </summary>
        /// <param name="courseID">课程id</param>
        /// <param name="categoy">考试类型</param>
        /// <param name="date1">开始时间</param>
        /// <param name="date2">结束时间</param>
        public static DataTable GetScoreTable(int courseID, int categoy, String date1, String date2)
        {
            // A categoy of 0 yields one averaged row per user; any other value yields per-paper
            // rows for a single paper.
            string strSql=string.Empty;
            if (categoy == 0)
            {
                // The derived table u lists each user once, and the outer query averages ash.score
                // over the joins that follow it, grouped by the group by clause in that second
                // copy.
                strSql = "select  u.*,avg(ash.score) score from ( select  u.userid,u.[name],u.chinesename,u.usercode from userinfo u  ";
                string testJoins = " inner join teststudent ts on ts.studentuserid=u.userid";
                       testJoins += " left join answersheet ash on u.name=ash.studentid and ash.paperid=ts.paperid   ";
                       testJoins += " inner join paper on paper.paperid=ts.paperid    ";
                       testJoins += " inner join testsetting st on st.paperid=paper.paperid   ";
                       testJoins += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid ";
                       // The four LIKE patterns are exact, comma on both sides, leading and
                       // trailing. With course ID 5 they match descriptions "5", "3,5,7", "5,7"
                       // and "3,5", but not "15" or "25,7".
                       testJoins += " where 1=1     and (  paper.DESCRIPTION LIKE '" + courseID + "' or paper.DESCRIPTION LIKE '%," + courseID + ",%'  ";
                       testJoins += " or paper.DESCRIPTION LIKE '" + courseID + ",%' or paper.DESCRIPTION LIKE '%," + courseID + "' )     ";
                       // Convert.ToDateTime parses both strings with the current culture and
                       // throws FormatException on unparsable text. Re-formatting as yyyy-MM-dd
                       // HH:mm:ss gives the database one fixed layout. BETWEEN includes both ends.
                       testJoins += " and ta.testbegintime between '" + Convert.ToDateTime(date1).ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + Convert.ToDateTime(date2).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                       // A null category counts the same as category 0.
                       testJoins += " and (st.category=0 or st.category is null) group by u.userid,u.name,u.chinesename,u.usercode ";
                       strSql += testJoins + " ) as u";
                       // testJoins is appended twice: once inside the derived table u and again after
                       // it, so the outer avg joins the same tables and filters a second time.
                       strSql += testJoins;
            }
            else
            {
             // Each row is one user on one paper, with that paper's score, category and begin
             // time.
             strSql = " select  u.userid,u.name,u.chinesename,paper.paperid,ash.score, st.category,ta.testbegintime from userinfo u ";
             string testJoins = " inner join teststudent ts on ts.studentuserid=u.userid ";
                    // The left join keeps an assigned test that has no answer sheet, with a null
                    // score; sheets are matched by user name to studentid.
                    testJoins += " left join answersheet ash on u.name=ash.studentid and ash.paperid=ts.paperid   ";
                    testJoins += " inner join paper on paper.paperid=ts.paperid    ";
                    testJoins += " inner join testsetting st on st.paperid=paper.paperid   ";
                    testJoins += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid ";
                    testJoins += " where 1=1     and (  paper.DESCRIPTION LIKE '" + courseID + "' or paper.DESCRIPTION LIKE '%," + courseID + ",%'  ";
                    testJoins += " or paper.DESCRIPTION LIKE '" + courseID + ",%' or paper.DESCRIPTION LIKE '%," + courseID + "' )     ";
                    testJoins += " and ta.testbegintime between '" + Convert.ToDateTime(date1).ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + Convert.ToDateTime(date2).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                    // categoy is an int, so it is appended as a plain number.
                    testJoins += " and st.category=" + categoy;
                    // The subquery repeats the same joins and filters, orders by test begin time
                    // descending and keeps one paper ID. The result therefore holds only the most
                    // recently begun matching paper, and it is empty when nothing matches.
                    strSql += testJoins + " and paper.paperid in ( select top 1 paper.paperid from userinfo u " + testJoins + " order by ta.testbegintime desc)";
            }             
           
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable,strSql);
            return dataTable;
        }
        /// <summary>
        /// 得到课程分数统计
        /// </summary>
        /// <param name="courseID">课程id</param>       
        /// <param name="date1">开始时间</param>
        /// <param name="date2">结束时间</param>
        public static DataTable GetCourseScoreTable(int courseID, String date1, String date2)
        {
            // Lists each user once, with no score columns, for tests of category 0, 1, 2 or null
            // on the course in the range.
            string strSql = " select distinct  u.userid,u.name,u.chinesename from userinfo u ";
            strSql += " inner join teststudent ts on ts.studentuserid=u.userid ";
            strSql += " left join answersheet ash on u.name=ash.studentid and ash.paperid=ts.paperid   ";
            strSql += " inner join paper on paper.paperid=ts.paperid    ";
            strSql += " inner join testsetting st on st.paperid=paper.paperid   ";
            strSql += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid ";
            strSql += " where 1=1     and (  paper.DESCRIPTION LIKE '" + courseID + "' or paper.DESCRIPTION LIKE '%," + courseID + ",%'  ";
            strSql += " or paper.DESCRIPTION LIKE '" + courseID + ",%' or paper.DESCRIPTION LIKE '%," + courseID + "' )     ";
            // These date strings are not parsed. They go in as given, with single quotes doubled
            // and null treated as empty, so the database interprets their format.
            strSql += " and ta.testbegintime between '" + (date1 ?? string.Empty).Replace("'", "''") + "' and '" + (date2 ?? string.Empty).Replace("'", "''") + "' ";
            strSql += " and (st.category is null or st.category=0 or st.category=1 or st.category=2)";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, strSql);
            return dataTable;
        }

        /// <summary>
        /// Returns one page of users and their total-score-test scores for the course, and sets
        /// count to the number of matching rows before paging.
        /// </summary>
        public static DataTable GetCourseTotalScoreListTable(int courseID, String date1, String date2, int start, int limit, string sort, string dir, Dictionary<string, string> searchParams, out int count)
        {
            #region 获得排序
            string strOrderby = string.Empty;
            // Only "desc", trimmed and in any case, gives descending; null or any other text gives
            // asc.
            string strDir = (dir != null && dir.Trim().Equals("desc", StringComparison.OrdinalIgnoreCase)) ? "desc" : "asc";
            // A sort other than userCode or TotalScore leaves strOrderby empty, so no ORDER BY is
            // added; only a null or empty sort falls back to u.userid ascending.
            if (!string.IsNullOrEmpty(sort))
            {
                if (sort.Trim() == "userCode")
                {
                    strOrderby = " order by u.usercode " + strDir;
                }
                else if (sort.Trim() == "TotalScore")
                {
                    strOrderby = " order by ans.score " + strDir;
                }
            }
            else
            {
                strOrderby = " order by u.userid asc";
            }

            #endregion


            #region 获得搜索条件
            //用户是否基本条件
            string strBasic = string.Empty;
            //用户扩展信息
            string strExtend = string.Empty;
            //用户所属用户组
            string strGroup = string.Empty;
            //扩展字段搜索

            string strWhereExtend = string.Empty;

            string strJionUserDetailEx = string.Empty;

            List<int> lstFieldID = new List<int>();
            int fieldID = 0;

            // Each recognised key appends one AND condition or join; unrecognised keys are
            // ignored. A null searchParams throws NullReferenceException here.
            foreach (KeyValuePair<string, string> twoValue in searchParams)
            {
                if (twoValue.Key == "trueName")
                {
                    string escapedValue = twoValue.Value;
                    // Single quotes are doubled so the value stays within the quoted LIKE literal.
                    escapedValue = escapedValue.Replace("'", "''");
                    strBasic += " and u.chinesename like '%" + escapedValue + "%' ";
                }

                else if (twoValue.Key == "userName")
                {
                    string escapedValue = twoValue.Value;
                    escapedValue = escapedValue.Replace("'", "''");
                    strBasic += " and u.name like '%" + escapedValue + "%' ";
                }

                else if (twoValue.Key == "userCode")
                {
                    string escapedValue = twoValue.Value;
                    escapedValue = escapedValue.Replace("'", "''");
                    strBasic += " and u.usercode like '%" + escapedValue + "%' ";
                }

                else if (twoValue.Key == "beginScore")
                {
                   strBasic+=" and ans.score>="+Convert.ToDouble(twoValue.Value)+" ";
                }

                else if (twoValue.Key == "endScore")
                {
                   strBasic+=" and ans.score<"+Convert.ToDouble(twoValue.Value)+" ";
                }

                //用户组
                else if (twoValue.Key == "userGroupID")
                {
                    // A value that does not parse as an int adds no group filter.
                    int userGroupID = 0;
                    if (int.TryParse(twoValue.Value, out userGroupID))
                    {
                        strGroup = " and u.userid in (select userid from groupuser where groupid in(" + userGroupID + ")) ";
                    }
                }

                else if (twoValue.Key.Length >= "field_".Length && twoValue.Key.Substring(0, "field_".Length).Equals("field_"))
                {
                    fieldID = Convert.ToInt32(twoValue.Key.Substring("field_".Length));

                    // lstFieldID records which fields are already joined, so beginfield_ and
                    // endfield_ keys for the same ID reuse the alias instead of joining twice.
                    lstFieldID.Add(fieldID);
                    strJionUserDetailEx += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";

                    string escapedValue = twoValue.Value;
                    escapedValue = escapedValue.Replace("'", "''");
                    strWhereExtend += " and ud" + fieldID + ".value='" + escapedValue + "' ";
                }
                else if (twoValue.Key.Length >= "beginfield_".Length && twoValue.Key.Substring(0, "beginfield_".Length).Equals("beginfield_"))
                {
                    // beginfield_ and endfield_ compare the stored value with the quoted search
                    // text, so the database compares them as text, giving an inclusive range on
                    // that field.
                    fieldID = Convert.ToInt32(twoValue.Key.Substring("beginfield_".Length));
                    if (!lstFieldID.Contains(fieldID))
                    {
                        lstFieldID.Add(fieldID);
                        strJionUserDetailEx += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }

                    string escapedValue = twoValue.Value;
                    escapedValue = escapedValue.Replace("'", "''");
                    strWhereExtend += " and ud" + fieldID + ".value>='" + escapedValue + "' ";
                }
                else if (twoValue.Key.Length >= "endfield_".Length && twoValue.Key.Substring(0, "endfield_".Length).Equals("endfield_"))
                {
                    fieldID = Convert.ToInt32(twoValue.Key.Substring("endfield_".Length));
                    if (!lstFieldID.Contains(fieldID))
                    {
                        lstFieldID.Add(fieldID);
                        strJionUserDetailEx += " inner join userDetails ud" + fieldID + " on u.userid=ud" + fieldID + ".userid and ud" + fieldID + ".FieldID=" + fieldID + " ";
                    }

                    string escapedValue = twoValue.Value;
                    escapedValue = escapedValue.Replace("'", "''");
                    strWhereExtend += " and ud" + fieldID + ".value<='" + escapedValue + "' ";
                }
            }
            #endregion

            // With a limit of zero or less there is no TOP, and all rows are returned.
            string strTop = "";
            if (limit > 0)
                strTop = " top " + limit;

            string strSql = "select " + strTop + " u.userid,u.name,u.chinesename,u.usercode, ans.score from paper p  ";
            string strJionTable = " inner join testsetting tts on tts.paperid=p.paperid ";
                 strJionTable += " inner join testarrange ta on ta.paperid=p.paperid   ";
                 // ans is left joined, but the inner join on ans.studentid that follows keeps only
                 // papers that have answer sheets.
                 strJionTable += " left join answersheet ans on ans.paperid=p.paperid    ";
                 strJionTable += " inner join userinfo u on ans.studentid=u.name   ";
                 strJionTable += strJionUserDetailEx;
             // 1=0 or (...) reduces to the four course LIKE tests.
             strJionTable += " where ( 1=0 or (  p.DESCRIPTION LIKE '" + courseID + "' or p.DESCRIPTION LIKE '%," + courseID + ",%'  ";
             strJionTable += " or p.DESCRIPTION LIKE '" + courseID + ",%' or p.DESCRIPTION LIKE '%," + courseID + "' ) ) ";
             strJionTable += strGroup+strBasic;
             strJionTable += " and ta.testbegintime between '" + Convert.ToDateTime(date1).ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + Convert.ToDateTime(date2).ToString("yyyy-MM-dd HH:mm:ss") + "'   ";           
             // Only papers whose test mode is 11 are considered.
             strJionTable += " and tts.testmode=11 ";

             // The subquery repeats every join and filter gathered so far and keeps the highest
             // paperid, so the list covers one paper. Because strBasic is inside, a name or score
             // filter can change which paper is chosen.
             strJionTable += " and p.paperid in(select top 1 p.paperid from paper p " + strJionTable + " order by p.paperid desc)";

             strSql += strJionTable;

            if (start > 0)
            {
                // With start 20 and limit 10, the subquery takes the first 20 user IDs under the
                // same order and the outer TOP 10 skips them, returning rows 21 to 30.
                strSql += " and u.userid not in(select top " + start + " u.userid from paper p " + strJionTable + strWhereExtend + " " + strOrderby + ")";
            }
            // The extended-field conditions go after the paging clause, so they filter the page
            // rows as well.
            strSql += strWhereExtend;
            strSql += " " + strOrderby + " ";

            // strJionTable already holds strGroup and strBasic, so appending them again repeats
            // AND conditions without changing the matched rows. With no TOP or paging, the count
            // covers every page.
            string strCount = "select count(*) from paper p " + strJionTable;
            strCount += strGroup;
            strCount += strBasic;
            strCount += strWhereExtend;

            IDBHelper helper = DBUtil.GetInstance();
            // The count is read before the page is filled, using the same helper.
            count = Convert.ToInt32(helper.ExecuteScalar(strCount));
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, strSql);

            return dataTable;
        }
        /// <summary>
        /// 查询符合要求的考试试卷
        /// </summary>
        /// <param name="courseID">课程id</param>
        /// <param name="begintime">开始时间</param>
        /// <param name="endtime">结束时间</param>
        public static List<int> QueryTotalScorePaperIDs(int courseID, DateTime begintime, DateTime endtime)
        {
            // Matches only when DESCRIPTION equals the course ID exactly, category is 11 and
            // DateUsed falls in the range. The DateTime values are inserted as text in the current
            // culture's format.
            string strSql = "select p.paperid from Paper p inner join testsetting setting on p.paperid=setting.paperid where setting.category=11 and  p.DESCRIPTION like '" + courseID + "' and p.DateUsed between '" + begintime + "' and '" + endtime + "'   ";
            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, strSql);
            List<int> paperIDs = new List<int>();
            foreach (DataRow row in dataTable.Rows)
            {
                // Column 0 is paperid, so the list keeps the query's row order.
                paperIDs.Add(Convert.ToInt32(row[0]));
            }
            return paperIDs;
        }
         /// <summary>
        /// 得到课程分数统计
        /// </summary>
        /// <param name="courseID">课程id</param>       
        /// <param name="begintime">开始时间</param>
        /// <param name="endtime">结束时间</param>
        public static DataTable GetCourseScoreTable(int courseID, DateTime begintime, DateTime endtime,string  category,string type)
        {
           string strSql = string.Empty;
            // Only "avg" or "max" is used as the SQL aggregate name; anything else becomes avg. A
            // null type throws NullReferenceException.
            if (!type.Equals("avg") && !type.Equals("max"))
            {
                type = "avg";
            }
            strSql = " select scoreinfo.userid,scoreinfo.score,u.name,u.chinesename from  ";
            strSql += " (select  u.userid, "+type+"(ash.score) as score  from userinfo u     ";
            strSql += " inner join teststudent ts on ts.studentuserid=u.userid    ";
            strSql += " left join answersheet ash on u.name=ash.studentid and ash.paperid=ts.paperid    ";
            strSql += " inner join paper on paper.paperid=ts.paperid         ";
            strSql += " inner join testsetting st on st.paperid=paper.paperid    ";
            strSql += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid    ";
            strSql += " where 1=1     and (  paper.DESCRIPTION LIKE '" + courseID + "' or paper.DESCRIPTION LIKE '%," + courseID + ",%'  ";
            strSql += " or paper.DESCRIPTION LIKE '" + courseID + ",%' or paper.DESCRIPTION LIKE '%," + courseID + "' )     ";
            // begintime and endtime are written with DateTime.ToString in the current culture, so
            // the database must accept that layout.
            strSql += " and ta.testbegintime between '" +begintime + "' and '" +endtime + "' ";
            // A category of "0" selects category 0 or null. Any other text, such as "1,2", is
            // passed through DALUtil.CheckIntArray into an IN list.
            if (category == "0")
            {
                strSql += "and (st.category=0 or st.category is null)";
            }
            else
            {
                strSql += " and st.category in(" +DALUtil.CheckIntArray(category)+ ")";
            }

            // The inner query aggregates one score per user, and the outer join adds name fields.
            // A user whose sheets are all missing gets a null score, since avg and max ignore
            // nulls.
            strSql += " group by u.userid) as scoreinfo ";
            strSql += " inner join userinfo u on scoreinfo.userid=u.userid ";

            IDBHelper helper = DBUtil.GetInstance();
            DataTable dataTable = new DataTable();
            helper.Fill(dataTable, strSql);
            return dataTable;
        }

    }
}
