/*
 * Static data access for practice sessions, their per-problem PracticeResult rows and course
 * practice settings; the class has no fields, so calls share only the database. Most methods get
 * an IDBHelper from DBUtil.GetInstance and build a T-SQL string. They then fill a DataTable, read
 * one row with a reader, or run a scalar or non-query command. A practice is created by
 * AddPractice, which returns the new identity, given result rows by InitPracticeProblems, and
 * stamped with EndTime and totals by ModifyPractice; the deletes remove results before practices.
 * Settings live in BranchCourseSettings per course and branch group, and in CoursePracticeSetting
 * per course.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Nature.Model;
using Nature.DAL.Util;
using Nature.Common;

namespace Nature.DAL
{
    /// <summary>
    /// 练习服务
    /// </summary>
    public class PracticeService
    {
        #region 实例方法

        /// <summary>
        /// 获得所有练习
        /// </summary>
        /// <returns>所有练习集合</returns>
        [Obsolete]
        public static List<Practice> GetAllPractices()
        {
            // Reads every Practice row, with no filter, into a DataTable and maps each row to a
            // Practice. An empty table gives an empty list, never null. The column list is the
            // same as in GetPracticeByID, so the two mappings must change together.
            string sql = "select PracticeID,UserID,ContentID, PracticeTitle,StartTime,During,EndTime,Finished,PracticeType,TotalCount,ObjectiveCount,ObjectiveRightCount from Practice";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<Practice> practices = new List<Practice>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                Practice practice = new Practice();
                // UserID, StartTime, During, Finished and PracticeType are converted directly, so
                // they must be non-null, because Convert.ToInt32 and Convert.ToDateTime throw on
                // DBNull. ContentID and the three count columns first pass through DBUtil.DB2Value
                // with 0 as its second argument.
                practice.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practice.UserID = Convert.ToInt32(dr["UserID"]);
                practice.ContentID = Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"],0));
                practice.PracticeTitle = dr["PracticeTitle"].ToString();
                practice.StartTime = Convert.ToDateTime(dr["StartTime"]);
                practice.During = Convert.ToInt32(dr["During"]);
                // AddPractice does not write EndTime and ModifyPractice sets it later, so it is
                // read through DBUtil.DBDateTime2Null rather than converted directly.
                practice.EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]);
                practice.Finished = Convert.ToInt32(dr["Finished"]);
                practice.PracticeType = Convert.ToInt32(dr["PracticeType"]);
                practice.TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0));
                practice.ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0));
                practice.ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0));
                practices.Add(practice);
            }
            return practices;
        }

        /// <summary>
        /// 根据练习标识获得练习
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <returns>练习实体对象</returns>
        public static Practice GetPracticeByID(int practiceID)
        {
            // Looks up one practice by its key and maps the first row, or returns null when no row
            // matches. CourseID is not in the column list, so the returned object's CourseID is
            // not set from the database here.
            string sql = "select PracticeID,UserID,ContentID, PracticeTitle,StartTime,During,EndTime,Finished,PracticeType,TotalCount,ObjectiveCount,ObjectiveRightCount from Practice where PracticeID=@practiceID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeParameters("practiceID", practiceID)))
            {
                // Returning from inside the using block still disposes the reader, so the found
                // path needs no explicit close.
                if (dr.Read())
                {
                    return new Practice()
                    {
                        PracticeID = Convert.ToInt32(dr["PracticeID"]),
                        UserID = Convert.ToInt32(dr["UserID"]),
                        ContentID = Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"],0)),
                        PracticeTitle = dr["PracticeTitle"].ToString(),
                        StartTime = Convert.ToDateTime(dr["StartTime"]),
                        During = Convert.ToInt32(dr["During"]),
                        EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]),
                        Finished = Convert.ToInt32(dr["Finished"]),
                        PracticeType = Convert.ToInt32(dr["PracticeType"]),
                        TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0)),
                        ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0)),
                        ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0)),
                    };
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 根据练习统计条件获取练习统计供导出
        /// </summary>
        /// <param name="searchParams">查询条件数组</param>
        /// <returns>用户集合</returns>
        public static DataTable GetPracticeStat(Dictionary<string, string> searchParams)
        {
            // Builds one row per user for export, without paging. Each row holds the user's
            // practice count, total During, highest, lowest and average score rate, last start
            // time and answered-problem count, joined to the user's name, Chinese name and code.
            string practiceSearchSql = string.Empty;
            string userSearchSql = string.Empty;
            string join = string.Empty;
            string searchPracticeParam = string.Empty;

            // USERService.GetSQLSearchUserWhere turns the user-related search keys into a
            // condition fragment and returns, through join, any extra JOIN text that fragment
            // relies on. Both are appended after the userinfo join below, join first.
            userSearchSql = USERService.GetSQLSearchUserWhere(searchParams, out join);


            // Only three keys are read here; the user filter handles the rest. practiceType is
            // converted to an integer and each date is parsed and rewritten as yyyy-MM-dd
            // HH:mm:ss, so a value that does not parse throws before any SQL runs. Example:
            // practiceType "2" appends " and p.PracticeType='2' ".
            foreach (KeyValuePair<string, string> p in searchParams)
            {
                if (p.Key == "practiceType")
                {
                    searchPracticeParam += " and p.PracticeType='" + Convert.ToInt32(p.Value) + "' ";
                }
                else if (p.Key == "practiceBeginField")
                {
                    searchPracticeParam += " and p.StartTime>='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
                else if (p.Key == "practiceEndField")
                {
                    searchPracticeParam += " and p.StartTime<='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
            }

            // The derived table prac groups the filtered practices by user. The inner join to
            // V_practice_scoreRate supplies ScoreRate for MAX, MIN and AVG, so a practice without
            // a row in that view drops out of every aggregate, including PracticeCount. The
            // TotalProblemCount subquery counts PracticeResult rows with Result or BigResult set
            // across all of the user's practices, without the type and date filters.
            string innerKeyTable = "(select p.UserID,count(p.PracticeID) as PracticeCount ,SUM(p.During ) as During ,MAX(ps.ScoreRate) as HighScore ,Min(ps.ScoreRate) as LowScore\n " +
                                    " ,AVG(ps.ScoreRate) as AvgScore,MAX(p.StartTime ) as LastPracticeTime \n " +
                                     ",(select count(problemid) from PracticeResult pr inner join Practice p2 on pr.PracticeID=p2.PracticeID where p2.UserID=p.UserID \n "
                + "and (pr.Result is not null or pr.BigResult is not null)  ) as TotalProblemCount \n "
                                    + "from Practice p inner join V_practice_scoreRate ps on p.PracticeID =ps.practiceid   where 1=1 " + searchPracticeParam + " group by p.UserID ) as prac";
            // This overload names the score columns HighScore and LowScore, while the paged
            // overload names them MaxScore and MinScore. Code that reads either table must use the
            // matching names.
            string sql = "select u.userid,prac.practicecount,prac.HighScore,prac.LowScore,prac.AvgScore,prac.LastPracticeTime,prac.During,prac.TotalProblemCount, u.name,u.chinesename ,u.usercode from ";
            sql += innerKeyTable;
            sql += " inner join userinfo u on u.userid=prac.userid ";
            sql += join;
            sql += practiceSearchSql;
            sql += userSearchSql;
            sql += "order by u.userid desc";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// Reads the BranchCourseSettings row for one course and branch group, or returns null when
        /// there is none. A database null PracticeArrange becomes the literal string NULL.
        /// SaveCoursePracticeSettings recognises that string and treats it as empty when the value
        /// is written back.
        /// </summary>
        public static CoursePracticeSetting GetCoursePracticeSetting(int courseID,int branchGroupID)
        {
            string sql = "select courseid,isshowanswer,practicearrange from BranchCourseSettings where courseid=@courseid and BranchGroupID=@branchGroupID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("courseid", courseID),dbHelper.MakeInParam("branchGroupID",branchGroupID)))
            {
                if (dr.Read())
                {
                    return new CoursePracticeSetting()
                    {
                        CourseID = Convert.ToInt32(dr["courseid"]),
                        IsShowAnswer = Convert.ToInt32(dr["isshowanswer"]),
                        PracticeArrange = DBUtil.DB2Value(dr["practicearrange"], "NULL").ToString()
                    };
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        

        /// <summary>
        /// 根据排序字段和顺序获取练习统计 用于统计分析==学员练习统计
        /// </summary>
        /// <param name="start">起始条目索引</param>
        /// <param name="limit">往下捞取的条目数</param>
        /// <param name="searchParams">查询条件数组</param>
        /// <param name="sort">排序字段</param>
        /// <param name="dir">排序方向</param>
        /// <param name="count">输出符合条件的条目数</param>
        /// <returns>用户集合</returns>
        [Obsolete]
        public static DataTable GetPracticeStat(int start, int limit, Dictionary<string, string> searchParams, string sort, string dir, out int count)
        {
            // Paged form of the per-user statistics. The same practice filters build prac, sorting
            // is limited to three known fields, and a separate query returns the number of
            // matching users through count.
            string whereSQL = string.Empty;
            string userWhereSQL = string.Empty;
            string practiceWhereSQL = string.Empty;

            string orderKey = String.Empty;

            string join = string.Empty;
            string topSQL = string.Empty;

            userWhereSQL = USERService.GetSQLSearchUserWhere(searchParams, out join);

            foreach (KeyValuePair<string, string> p in searchParams)
            {
                if (p.Key == "practiceType")
                {
                    practiceWhereSQL += " and p.PracticeType='" + Convert.ToInt32(p.Value) + "' ";
                }
                else if (p.Key == "practiceBeginField")
                {
                    practiceWhereSQL += " and p.StartTime>='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
                else if (p.Key == "practiceEndField")
                {
                    practiceWhereSQL += " and p.StartTime<='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
            }
            // After trimming, sort must be exactly userCode, practiceCount or lastPracticeTime.
            // Anything else leaves orderKey empty, so neither the page nor its skip subquery is
            // ordered. The direction goes through SafeSortDirection. Example: sort "practiceCount"
            // with dir "DESC" gives " order by prac.practicecount desc".
            if (!String.IsNullOrEmpty(sort))
            {
                if (sort.ToString().Trim() == "userCode")
                {
                    orderKey = " order by u.usercode " + SafeSortDirection(dir);
                }
                else if (sort.ToString().Trim() == "practiceCount")
                {
                    orderKey = " order by prac.practicecount " + SafeSortDirection(dir);
                }
                else if (sort.ToString().Trim() == "lastPracticeTime")
                {
                    orderKey = " order by prac.lastPracticeTime " + SafeSortDirection(dir);
                }
            }
            // Same derived table as the export overload, except for the MaxScore and MinScore
            // names and for TotalProblemCount counting distinct problem IDs. A problem answered in
            // two practices counts once here and twice in the export.
            string innerKeyTable = "(select p.UserID,count(p.PracticeID) as PracticeCount ,SUM(p.During ) as During ,MAX(ps.ScoreRate) as MaxScore ,Min(ps.ScoreRate) as MinScore\n " +
                                    " ,AVG(ps.ScoreRate) as AvgScore,MAX(p.StartTime ) as LastPracticeTime \n " +
                                     ",(select count(distinct problemid) from PracticeResult pr inner join Practice p2 on pr.PracticeID=p2.PracticeID where p2.UserID=p.UserID \n "
                + "and (pr.Result is not null or pr.BigResult is not null)  ) as TotalProblemCount \n "
                                    + "from Practice p inner join V_practice_scoreRate ps on p.PracticeID =ps.practiceid   where 1=1 " + practiceWhereSQL + " group by p.UserID ) as prac";
            // A limit of 0 or below leaves out TOP, so the page runs to the end of the result
            // after skipping the first start users.
            if (limit > 0)
            {
                topSQL = " top " + limit;
            }
            string sql = "select " + topSQL + " u.userid,prac.practicecount,prac.MaxScore,prac.MinScore,prac.AvgScore,prac.LastPracticeTime,prac.During,prac.TotalProblemCount, u.name,u.chinesename ,u.usercode from ";
            sql += innerKeyTable;
            sql += " inner join userinfo u on u.userid=prac.userid ";
            sql += join;
            // This is NOT IN paging over user IDs. The skip subquery takes the same orderKey, so it
            // skips the users of the earlier pages.
            sql += " where prac.userid not in( select top " + start + " u.userid from " + innerKeyTable + " inner join userinfo u on u.userid=prac.userid " + join + " where 1=1 " + whereSQL + userWhereSQL + orderKey + ") ";
            sql += whereSQL;
            sql += userWhereSQL;
            sql += orderKey;

            // Counts users who have at least one practice passing the practice filters and who
            // match the user filters. It groups Practice alone, without the V_practice_scoreRate
            // join that the page query uses.
            string countSql = "select count(*) number from ( select p.userid,count(*) as practicecount,max(p.StartTime) startime from practice p  where 1=1 " + practiceWhereSQL + " group by p.userid) as prac ";
            countSql += " inner join userinfo u on u.userid=prac.userid " + join + " where 1=1";
            countSql += whereSQL;
            countSql += userWhereSQL;


            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            // The page is filled first and the count is read afterwards on the same helper. count
            // covers all matching users, whatever start and limit are.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(countSql));
            return dt;
        }

        /// <summary>
        /// 根据科目标识获取课程练习设置-管理员获取
        /// </summary>
        /// <param name="subjectID">科目标识</param>
        /// <param name="userID">用户标识</param>
        /// <param name="branchGroupID">分组标识</param>
        /// <returns>课程练习设置数据集</returns>
        public static DataTable GetCoursePracticeSetting_Admin(int subjectID, int userID,int branchGroupID)
        {
            // Admin variant: flag 1 makes the user restriction use View_AdminCourseUser instead of
            // View_CourseUser.
            return GetCoursePracticeSetting(subjectID, userID, 1, branchGroupID);
        }

        /// <summary>
        /// Lists courses with their branch-group settings, key subject name and student count,
        /// optionally narrowed by subject and by the courses a user may see. Every value is an
        /// integer concatenated into one string, and the query runs without parameters.
        /// </summary>
        public static DataTable GetCoursePracticeSetting(int subjectID, int userID, int flag, int branchGroupID)
        {
            string subjectWhere = string.Empty;
            subjectWhere = "where 1=1 ";
            string branchGroupWhere = string.Empty;
            // A branchGroupID above 0 limits only the student count to users of that branch group.
            // It does not filter the courses; it also picks which BranchCourseSettings row the
            // LEFT JOIN uses.
            if(branchGroupID>0)
            {
                branchGroupWhere=" and v.userid in (select UserID from USERINFO where BranchGroupID = "+branchGroupID+" )";
            }
            // subjectID 0 means all subjects. Otherwise a course qualifies when its KEYSUBJECTID
            // is the subject or COURSESSUBJECTS links it to the subject, and the UNION merges both
            // lists. Example: subjectID 5 adds "and c.courseid IN (select CourseID from COURSE
            // where KEYSUBJECTID =5 union select ... SUBJECTID=5))".
            if (subjectID != 0)
            {
                subjectWhere += " and c.courseid IN (select CourseID from COURSE where KEYSUBJECTID =" + subjectID + " ";
                subjectWhere += "   union select CourseID from COURSE where COURSEID in (select COURSEID from COURSESSUBJECTS where SUBJECTID=" + subjectID + ")) ";
            }
            // A userID of 0 or below skips the user restriction entirely, so every course passing
            // the subject filter is listed.
            if (userID > 0)
            {


                List<int> roleids = USERROLEService.GetRoles(userID);

                bool hasBranchRight = RightItemService.GetRights(userID).Contains((int)QXDic.BranchGroup);

                // Only a user with the Admin role who asks for branchGroupID 0 sees every course.
                // An Admin asking for a specific branch group, and every other user, is limited to
                // their own course list below.
                if (!( roleids.Contains((int)ROLEINFO.ROLE.Admin)  && branchGroupID==0))
                {
                    string courseClass = "View_CourseUser";
                    // A flag above 0 switches to View_AdminCourseUser;
                    // GetCoursePracticeSetting_Admin passes 1 and other callers choose their own
                    // flag.
                    if (flag > 0)
                    {
                        courseClass = "View_AdminCourseUser";
                    }
                    string courseconditionWhere =" c.courseid in (select courseid from " + courseClass + " where userid=@userID)";
                    // A user holding the BranchGroup right also sees courses whose branchgroupid
                    // equals the requested group, OR-ed with the personal list. Example:
                    // branchGroupID 3 gives " ( c.branchgroupid=3 or  c.courseid in (select
                    // courseid from View_CourseUser where userid=@userID))".
                    if (hasBranchRight)
                    {
                        courseconditionWhere = " ( c.branchgroupid="+ branchGroupID + " or "+courseconditionWhere+")";
                    }
                    subjectWhere = subjectWhere+" and "+ courseconditionWhere;
                    // The query runs without parameters, so the @userID placeholder is replaced by
                    // the number itself; user 42 gives "where userid=42".
                    subjectWhere = subjectWhere.Replace("@userID", userID.ToString());
                }
            }

            // The LEFT JOIN on BranchCourseSettings for this branch group keeps courses that have
            // no settings row yet, with null setting columns. studentCount counts
            // View_StudyCourseUser rows for each course, narrowed by branchGroupWhere when a group
            // was given.
            string sql = "select c.courseid,c.name,c.courseCode,cp.price,cp.paperID,cp.deadline,c.description,c.coursecode,cp.isShowAnswer,cp.PracticeArrange,cp.ConsumeType,cp.Points,cp.During,cp.Deadline cpDeadline,s.name as keySubjectName,(select count(*) from View_StudyCourseUser v where v.COURSEID=c.courseid  " +branchGroupWhere+" ) as studentCount\n" +
                         "from course c left join BranchCourseSettings cp on cp.courseid=c.courseid and cp.BranchGroupID="+branchGroupID+"\nleft join subject s on c.keysubjectid=s.subjectid "
                         + subjectWhere + "";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// Reads isShowAnswer for the course from CoursePracticeSetting twice: once into dt and
        /// once as the scalar count. The result is true only when the scalar converts to a number
        /// above 0 and the first value read into dt is not null; a stored 0 gives false.
        /// </summary>
        public static Boolean CheckPracticeIsShowAnswer(int CourseID)
        {
            string csql = "select isShowAnswer from coursepracticesetting where courseid=@CourseID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, csql, dbHelper.MakeParameters("CourseID", CourseID));
            Int32 count = Convert.ToInt32(dbHelper.ExecuteScalar(csql, dbHelper.MakeParameters("CourseID", CourseID)));
            if (count <= 0)
                return false;
            if (dt.Rows[0][0] != System.DBNull.Value && Convert.ToBoolean(count))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 检查课程练习设置是否修改过
        /// </summary>
        /// <param name="CourseID">课程标识</param>
        /// <returns>true:修改过 false:没有修改</returns>
        public static Boolean CheckforRecord(int CourseID)
        {
            // ExecuteScalar returns only the first column of the first row even though the query
            // selects every column. The result is true when that value converts to a number above
            // 0; the filled dt plays no part in the result.
            string csql = "select * from coursepracticesetting where courseid=@CourseID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, csql, dbHelper.MakeParameters("CourseID", CourseID));
            Int32 count = Convert.ToInt32(dbHelper.ExecuteScalar(csql, dbHelper.MakeParameters("CourseID", CourseID)));
            if (count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Reads practicearrange from the course-level CoursePracticeSetting table, not from
        /// BranchCourseSettings.
        /// </summary>
        public static Boolean CheckPracticeArrange(int CourseID)
        {
            string csql = "select practicearrange from coursepracticesetting  where courseid=@CourseID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, csql, dbHelper.MakeParameters("CourseID", CourseID));
            // count is the number of settings rows read into dt; a row whose practicearrange is
            // NULL returns false.
            Int32 count = dt.Rows.Count;
            if (count <= 0)
                return false;
            if (dt.Rows[0][0] != System.DBNull.Value && Convert.ToBoolean(count))
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        ///根据复习播放设置
        /// </summary>
        /// <param name="CourseID">CourseID</param>
        /// <returns>coursePracticeSetting</returns>
        [Obsolete]
        public static CoursePracticeSetting GetCoursePracticeSettingByCourseID(int CourseID)
        {
            // Course-level counterpart of GetCoursePracticeSetting(courseID, branchGroupID) that
            // reads CoursePracticeSetting instead. It uses the same NULL placeholder for
            // PracticeArrange and returns null when no row exists.
            string sql = "select courseid,isshowanswer,practicearrange from CoursePracticeSetting where courseid=@courseid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("courseid", CourseID)))
            {
                if (dr.Read())
                {
                    return new CoursePracticeSetting()
                    {
                        CourseID = Convert.ToInt32(dr["courseid"]),
                        IsShowAnswer = Convert.ToInt32(dr["isshowanswer"]),
                        PracticeArrange = DBUtil.DB2Value(dr["practicearrange"], "NULL").ToString()
                    };
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }


        
        /// <summary>
        /// 保存复习播放设置
        /// </summary>
        /// <param name="courseID">课程标识</param>
        /// <param name="branchGroupID">分组标识</param>
        /// <param name="practiceArrangeXML">试卷设置</param>        
        public static bool SaveCoursePracticeSettings(int courseID, int branchGroupID, string practiceArrangeXML)
        {
            // The readers produce the string NULL for an empty PracticeArrange. It is turned into
            // an empty string before DBUtil.GetNull, so saving a value read back unchanged never
            // stores the word NULL.
            if (practiceArrangeXML == "NULL")
            {
                practiceArrangeXML = "";
            }
            string exportSql = "";
         
                // One T-SQL batch inserts a settings row when none exists for the course and
                // group. The new row gets IsShowAnswer 1, PracticeOPEN 1, price and points 0, no
                // deadline, During 0, ConsumeType Free and both registration flags 0. When a row
                // exists, only PracticeArrange is updated, so price, answer display and template
                // stay as they were.
                exportSql = "if not exists (select * from BranchCourseSettings where courseID=@courseID and branchGroupID=@branchGroupID )\n";
                            exportSql +="INSERT INTO [BranchCourseSettings]([COURSEID],BranchGroupID, [IsShowAnswer], [PracticeArrange], [PracticeOPEN], [PRICE], [Points], [Deadline], [During], [ConsumeType], [OpenReg], [IsRegCheck])\nVALUES(@courseID,@branchGroupID,1,@practiceArrange,1,0,0,null,0,'Free',0,0)\n";
                            exportSql += "else\n";
                            exportSql += " update BranchCourseSettings set PracticeArrange = @practiceArrange where courseID = @courseID and BranchGroupID=@branchGroupID";
      
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Returns true when the helper reports at least one affected row for the whole batch.
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(exportSql,
                dbHelper.MakeInParam("courseID",courseID ),
                dbHelper.MakeInParam("branchGroupID", branchGroupID),
                dbHelper.MakeInParam("practiceArrange", DBUtil.GetNull(practiceArrangeXML)))
                ) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// 取消课程设置模板-> 促使重新载入课程默认模板
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="branchGroupID"></param>
        /// <returns></returns>
        public static bool CancelCourseExamSetting(int courseID,int branchGroupID)
        {

            string exportSql = "";
           
                // Sets paperID to the value DBUtil.GetNull gives for an empty string, but only
                // when a settings row already exists for the course and group. Unlike
                // UpdateCoursePracticeTempLate, it never creates a row.
                exportSql = "if exists (select * from BranchCourseSettings where courseID=@courseID and branchGroupID=@branchGroupID )\n";
                exportSql += " update BranchCourseSettings set paperID = @paperID where courseID = @courseID and BranchGroupID=@branchGroupID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(exportSql,
                dbHelper.MakeInParam("courseID", courseID),
                dbHelper.MakeInParam("branchGroupID", branchGroupID),
                dbHelper.MakeInParam("paperID", DBUtil.GetNull(""))
                )) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 修改课程练习的模板
        /// </summary>
        /// <param name="CourseID">课程标识</param>
        /// <param name="paperID">配置模板标识</param>
        /// <returns>bool</returns>
        public static bool UpdateCoursePracticeTempLate(int CourseID, int branchGroupID, int paperID)
        {
            // Upsert of the template paperID for one course and branch group. A new row gets the
            // same defaults as SaveCoursePracticeSettings, with PracticeArrange null; an existing
            // row changes only paperID.
            string csql = " if not exists (select CourseID from BranchCourseSettings where CourseID=@CourseID and branchGroupID=@branchGroupID )  ";
                   csql += " INSERT INTO [BranchCourseSettings]([COURSEID],BranchGroupID, [IsShowAnswer], [PracticeArrange], [PracticeOPEN], [PRICE], [Points], [Deadline], [During], [ConsumeType], [OpenReg], [IsRegCheck], [paperID])\nVALUES(@courseID,@branchGroupID,1,null,1,0,0,null,0,'Free',0,0,@paperID)";
                   csql += " else update BranchCourseSettings set paperID=@paperID where courseID=@CourseID and BranchGroupID=@branchGroupID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameter = new DbParameter[]{dbHelper.MakeInParam("CourseID", CourseID),
                                                        dbHelper.MakeInParam("paperID", paperID),
                                                        dbHelper.MakeInParam("branchGroupID",branchGroupID)
                                                        };
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(csql, parameter)) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// 增加课程练习设置
        /// </summary>
        /// <param name="CourseID">CourseID</param>
        /// <param name="isShowAnswer">是否显示答案</param>
        /// <param name="PracticArrange">配置规则</param>
        /// <returns>是否成功</returns>
        public static Boolean AddCoursePracticeSetting(int CourseID, Int32 isShowAnswer, String PracticArrange)
        {
            // A second call for the same course inserts another row, because nothing here checks
            // for an existing one.
            string csql = "INSERT INTO [CoursePracticeSetting]([COURSEID], [IsShowAnswer], [PracticeArrange], [PracticeOPEN], [PRICE], [Points], [Deadline], [During], [ConsumeType], [OpenReg], [IsRegCheck])\nVALUES(@courseID,@isShowAnswer,@practiceArrange,1,0,0,null,0,'Free',0,0)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(csql, dbHelper.MakeInParam("courseID", CourseID), dbHelper.MakeInParam("isShowAnswer", isShowAnswer), dbHelper.MakeInParam("practiceArrange", PracticArrange))) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// 修改课程练习设置
        /// </summary>
        /// <param name="CourseID">CourseID</param>
        /// <param name="isShowAnswer">是否显示答案</param>
        /// <returns>增加是否成功</returns>
        public static Boolean UpdateCoursePracticeSetting(int CourseID, Int32 isShowAnswer)
        {
            // Changes only IsShowAnswer and never inserts, so a course without a
            // CoursePracticeSetting row stays without one and nothing is updated.
            string csql = "update CoursePracticeSetting set IsShowAnswer=@isShowAnswer where courseID=@CourseID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameter = new DbParameter[]{dbHelper.MakeInParam("CourseID", CourseID),
                                                        dbHelper.MakeInParam("isShowAnswer", isShowAnswer)};
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(csql, parameter)) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// 修改课程练习设置
        /// </summary>
        /// <param name="CourseID">CourseID</param>
        /// <param name="practiceArrange">练习排序</param>
        /// <returns>增加是否成功</returns>
        public static Boolean UpdateCoursePracticeSetting(int CourseID, string practiceArrange)
        {
            // Overload that changes only practiceArrange; like the IsShowAnswer overload, it
            // updates an existing row and never inserts.
            string csql = "update CoursePracticeSetting set practiceArrange=@practiceArrange where courseID=@CourseID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameter = new DbParameter[]{dbHelper.MakeInParam("CourseID", CourseID),
                                                        dbHelper.MakeInParam("practiceArrange", practiceArrange)};
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(csql, parameter)) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 修改课程练习的模板
        /// </summary>
        /// <param name="CourseID">课程标识</param>
        /// <param name="paperID">配置模板标识</param>
        /// <returns>bool</returns>
        public static Boolean UpdateCoursePracticeTempLate(int CourseID, int paperID)
        {
            // Course-level twin of the branch-group template upsert: it inserts a
            // CoursePracticeSetting row with defaults and the paperID, or updates paperID on the
            // existing row.
            string csql = " if not exists (select CourseID from CoursePracticeSetting where CourseID=@CourseID)  ";
            csql += " INSERT INTO [CoursePracticeSetting]([COURSEID], [IsShowAnswer], [PracticeArrange], [PracticeOPEN], [PRICE], [Points], [Deadline], [During], [ConsumeType], [OpenReg], [IsRegCheck], [paperID])\nVALUES(@courseID,1,null,1,0,0,null,0,'Free',0,0,@paperID)";
            csql += " else update CoursePracticeSetting set paperID=@paperID where courseID=@CourseID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameter = new DbParameter[]{dbHelper.MakeInParam("CourseID", CourseID),
                                                        dbHelper.MakeInParam("paperID", paperID)};
            if (Convert.ToInt32(dbHelper.ExecuteNonQuery(csql, parameter)) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 根据练习统计条件获取练习统计供导出
        /// </summary>
        /// <param name="searchParams">查询条件数组</param>
        /// <returns>用户集合</returns>
        [Obsolete]
        public static DataTable GetPracticeExport(Dictionary<string, string> searchParams)
        {
            // The export uses the unpaged statistics unchanged, with the HighScore and LowScore
            // column names.
            return PracticeService.GetPracticeStat(searchParams);
        }
        #endregion

        #region 其他方法

        /// <summary>
        /// 完成模拟练习,获取一个模拟练习记录
        /// </summary>
        /// <param name="userID">用户标识</param>
        /// <param name="contentID">课程资料标识</param>
        /// <returns>练习实体对象</returns>
        public static Practice GetPracticeByContentID(int userID, int contentID)
        {
            // Takes the user's newest practice for the content, by highest PracticeID, and
            // computes its totals from PracticeResult in subqueries. These are ProblemCount, the
            // FullScore and Score sums, and unFinishedCount, the results with neither Result nor
            // BigResult set.
            string sql = "select top 1 *,(select count(*) from PracticeResult pr where pr.PracticeID=p.practiceID) as ProblemCount, (select sum(fullscore) from PracticeResult pr where pr.PracticeID=p.PracticeID) as FullScore , (select sum(score) from PracticeResult pr where pr.PracticeID=p.PracticeID) as Score , (select count(*) from PracticeResult pr where pr.PracticeID=p.PracticeID and pr.Result is NULL and pr.BigResult is NULL) as unFinishedCount from Practice p where p.contentid = @contentid and p.UserID=@userid order by practiceID desc";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("contentid", contentID), dbHelper.MakeInParam("userid", userID)))
            {
                if (dr.Read())
                {
                    Practice practice = new Practice()
                    {
                        PracticeID = Convert.ToInt32(dr["PracticeID"]),
                        UserID = Convert.ToInt32(dr["UserID"]),
                        ContentID = Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"], 0)),
                        PracticeTitle = dr["PracticeTitle"].ToString(),
                        StartTime = Convert.ToDateTime(dr["StartTime"]),
                        During = Convert.ToInt32(dr["During"]),
                        EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]),
                        Finished = Convert.ToInt32(dr["Finished"]),
                        PracticeType = Convert.ToInt32(dr["PracticeType"]),
                        ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0)),
                        ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0)),
                        FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 0)),
                        Score = Convert.ToDouble(DBUtil.DB2Value(dr["Score"], 0)),
                        TotalCount = Convert.ToInt32(dr["ProblemCount"]),
                    };
                    // FinishedCount is the problem count minus the unanswered ones: 20 results
                    // with 3 unanswered give 17. TotalCount here comes from the live ProblemCount,
                    // not from the stored TotalCount column.
                    practice.FinishedCount = practice.TotalCount - Convert.ToInt32(dr["unFinishedCount"]);
                    return practice;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }
        /// <summary>
        /// 根据类型标识获得最近一次练习
        /// </summary>
        /// <param name="userID">用户标识</param>
        /// <param name="courseID">如果为零，全站最近模拟考试</param>
        /// <param name="practiceTypeID">类型标识</param>
        /// <returns>练习实体对象</returns>
        public static Practice GetPracticeByTypeID(int userID, int courseID, int practiceTypeID)
        {
            // A courseID of 0 or below searches every course; otherwise the course filter is
            // appended as a number. The newest matching practice, by PracticeID, is returned, or
            // null when none exists.
            string sql = "select top 1 * from Practice where PracticeType = @PracticeType and UserID=@userid";
            if (courseID > 0)
                sql = sql + " and courseID=" + courseID;
            sql = sql + " order by practiceID desc";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("PracticeType", practiceTypeID), dbHelper.MakeInParam("userid", userID)))
            {

                if (dr.Read())
                {
                    return new Practice()
                    {
                        PracticeID = Convert.ToInt32(dr["PracticeID"]),
                        UserID = Convert.ToInt32(dr["UserID"]),
                        ContentID = Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"],0)),
                        PracticeTitle = dr["PracticeTitle"].ToString(),
                        StartTime = Convert.ToDateTime(dr["StartTime"]),
                        During = Convert.ToInt32(dr["During"]),
                        EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]),
                        Finished = Convert.ToInt32(dr["Finished"]),
                        CourseID = Convert.ToInt32(DBUtil.DB2Value(dr["CourseID"],0)),
                        PracticeType = Convert.ToInt32(dr["PracticeType"]),
                        TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0)),
                        ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0)),
                        ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0)),
                    };
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 增加练习
        /// </summary>
        /// <param name="practice">一条练习实体对象</param>
        /// <returns>练习标识</returns>
        public static int AddPractice(Practice practice)
        {
            // EndTime and the three count columns are not written here; ModifyPractice fills them
            // later. ContentID and CourseID pass through DBUtil.GetNull before being bound.
            string sql = "insert into Practice (UserID,ContentID, PracticeTitle,StartTime,During,Finished,PracticeType,courseID) values (@UserID,@ContentID, @PracticeTitle,@StartTime,@During,@Finished,@PracticeType,@CourseID)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parameter = new DbParameter[]{dbHelper.MakeInParam("UserID", practice.UserID),
                                                        dbHelper.MakeInParam("ContentID", DBUtil.GetNull(practice.ContentID)),
                                                        dbHelper.MakeInParam("PracticeTitle", practice.PracticeTitle),
                                                        dbHelper.MakeInParam("StartTime", practice.StartTime),
                                                        dbHelper.MakeInParam("During", practice.During),
                                                        dbHelper.MakeInParam("CourseID", DBUtil.GetNull(practice.CourseID)),
                                                        dbHelper.MakeInParam("Finished", practice.Finished),
                                                        dbHelper.MakeInParam("PracticeType", practice.PracticeType)};
            // SELECT @@IDENTITY in the same batch returns the identity generated by the insert,
            // and ExecuteScalar hands it back as the new PracticeID.
            sql = sql + " SELECT @@IDENTITY";
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, parameter));
        }

        /// <summary>
        /// 修改练习
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <param name="startTime">开始时间</param>
        /// <param name="during">持续时间</param>
        /// <param name="finishd">是否完成标志</param>
        /// <param name="totalCount">题目总数</param>
        /// <param name="objectCount">客观题总数</param>
        /// <param name="objectiveRightCount">客观题正确数</param>
        /// <returns>影响的行数</returns>
        public static int ModifyPractice(int practiceID, String startTime, String during, String finishd, string totalCount, string objectCount, string objectiveRightCount)
        {
            // Builds the SET list from whichever arguments are non-empty. EndTime is always set to
            // the server time, so every call marks the practice as ended now. Each non-empty value
            // must parse as a date or integer, or Convert throws before the update runs.
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter>();
            string sql = "update Practice set EndTime=getdate()";
            if (!String.IsNullOrEmpty(startTime))
            {
                sql += " ,StartTime = @StartTime";
                parameters.Add(dbHelper.MakeInParam("StartTime", Convert.ToDateTime(startTime)));
            }
            if (!String.IsNullOrEmpty(during))
            {
                sql += ",During = @During";
                parameters.Add(dbHelper.MakeInParam("During", Convert.ToInt32(during)));
            }
            if (!String.IsNullOrEmpty(finishd))
            {
                sql += ",Finished = @Finished";
                parameters.Add(dbHelper.MakeInParam("Finished", Convert.ToInt32(finishd)));
            }
            if (!string.IsNullOrEmpty(totalCount))
            {
                sql += ",TotalCount = @TotalCount";
                parameters.Add(dbHelper.MakeInParam("TotalCount", Convert.ToInt32(totalCount)));
            }
            if (!string.IsNullOrEmpty(objectCount))
            {
                sql += ",ObjectiveCount = @ObjectiveCount";
                parameters.Add(dbHelper.MakeInParam("ObjectiveCount", Convert.ToInt32(objectCount)));
            }
            if (!string.IsNullOrEmpty(objectiveRightCount))
            {
                sql += ",ObjectiveRightCount = @ObjectiveRightCount";
                parameters.Add(dbHelper.MakeInParam("ObjectiveRightCount", Convert.ToInt32(objectiveRightCount)));
            }
            // Example: during "120" and finishd "1", with the rest empty, give "update Practice
            // set EndTime=getdate(),During = @During,Finished = @Finished where PracticeID =
            // @PracticeID".
            sql = sql + " where PracticeID = @PracticeID";
            parameters.Add(dbHelper.MakeInParam("PracticeID", practiceID));
            return Convert.ToInt32(dbHelper.ExecuteNonQuery(sql, parameters.ToArray()));
        }

        /// <summary>
        /// 删除课程练习
        /// </summary>
        /// <param name="practiceIDs">练习标识字符串用户逗号“，”分隔</param>
        /// <returns>删除成功返回true，否则返回false</returns>
        public static bool DelPractice(string practiceIDs)
        {
            // Result rows are deleted before their practices, in one batch. The ID string goes
            // through DALUtil.CheckIntArray before it is placed in both IN lists. True means the
            // helper reported affected rows.
            string sql = "delete from PracticeResult where PracticeID in  (" + DALUtil.CheckIntArray(practiceIDs) + ")\n";
            sql = sql + "delete from Practice where PracticeID in (" + DALUtil.CheckIntArray(practiceIDs) + ")";
            if (DBUtil.GetInstance().ExecuteNonQuery(sql) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 初始化练习查询练习试卷
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <param name="problemIDs">试题标识</param>
        /// <returns></returns>
        public static void InitPracticeProblems(int practiceID, List<int> problemIDs)
        {
            // Joins the IDs with commas and no leading comma; [3, 7, 9] gives "3,7,9".
            string pids = string.Empty;
            for (int i = 0; i < problemIDs.Count; i++)
            {
                pids = pids + (i == 0 ? "" : ",") + Convert.ToString(problemIDs[i]);
            }

            IDBHelper dbHelper = DBUtil.GetInstance();
            // INSERT ... SELECT from problem creates one PracticeResult row for each listed ID
            // that exists in problem, with Result NULL and Scored, Score, Right and Timespend 0.
            // IDs missing from problem are skipped, and an ID listed twice still yields one row.
            // FullScore is not set here, unlike the dictionary overload.
            string sql = "insert into PracticeResult(PracticeID,ProblemID,Result,Scored,Score,[Right],Timespend)\n"
                + "select @PracticeID,problemid,NULL,0,0,0,0 from problem where problemid in (" + pids + ")";

            dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("PracticeID", practiceID));
        }
        /// <summary>
        /// 初始化练习查询练习试卷
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <param name="problemMarks">试题对应标识</param>
        /// 
        public static void InitPracticeProblems(int practiceID, Dictionary<int, double> problemMarks)
        {
            // Inserts one PracticeResult row per dictionary entry, each as its own command, with
            // the entry's value as FullScore. Unlike the list overload, the key is not checked
            // against the problem table.
            IDBHelper dbHelper = DBUtil.GetInstance();
            foreach (KeyValuePair<int, double> subSet in problemMarks)
            {
                List<DbParameter> param = new List<DbParameter>();
                param.Add(dbHelper.MakeInParam("PracticeID", practiceID));
                param.Add(dbHelper.MakeInParam("problemid", subSet.Key));
                param.Add(dbHelper.MakeInParam("FullScore", subSet.Value));
                string sql = "insert into PracticeResult(PracticeID,ProblemID,Result,Scored,Score,FullScore,[Right],Timespend)\n"
                    + " values(@PracticeID,@problemid,null,0,0,@FullScore,0,0)";
                dbHelper.ExecuteNonQuery(sql, param.ToArray());
            }
        }


        /// <summary>
        /// 根据练习标识获得课程练习的试题标识
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <returns>课程试题标识集合</returns>
        public static List<int> GetProblemIDsByPracticeID(int practiceID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            List<int> problemIDs = new List<int>();
            // The IDs come back in whatever order the database returns them, since the query has
            // no ORDER BY.
            string sql = "select ProblemID from PracticeResult where PracticeID =@PracticeID";
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("PracticeID", practiceID));

            foreach (DataRow dr in dt.Rows)
            {
                problemIDs.Add(Convert.ToInt32(dr[0].ToString()));
            }
            return problemIDs;
        }

        /// <summary>
        /// 获取课程练习
        /// </summary>
        /// <param name="userID">用户标识</param>
        /// <param name="courseID">课程标识</param>
        /// <returns>课程</returns>
        public static DataTable GetCoursePractice(int userID, int courseID)
        {
            // Lists the user's practices attached to any content of the course, with the course,
            // content and practice IDs, the user and the title.
            string sql = " select c.courseid,ct.contentid,p.practiceid,p.userid, p.practicetitle from course c ";
            sql += " inner join content ct on c.courseid=ct.courseid ";
            sql += " inner join practice p on p.contentid=.ct.contentid and p.userid=@UserID where c.courseid=@CourseID  ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paramters = { dbHelper.MakeInParam("CourseID", courseID), dbHelper.MakeInParam("UserID", userID) };
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, paramters);
            return dt;
        }
        /// <summary>
        /// 统计查询练习有哪些
        /// </summary>
        /// <param name="userID">用户标识</param>
        /// <param name="type">类型标识</param>
        /// <param name="contentID">课程资料标识</param>
        /// <param name="isFinished">完成标志</param>
        /// <param name="practiceName">练习名字</param>
        /// <param name="startDate">查询开始时间</param>
        /// <param name="endDate">查询结束时间</param>
        /// <param name="limit">取得练习数量</param>
        /// <param name="start">查询练习的开始位数</param>
        /// <param name="SortField">排序字段</param>
        /// <param name="Sort">排序方式</param>
        /// <returns>练习标识，满足条件的练习记录数</returns>
        public static Dictionary<List<Practice>, int> QueryPractice(int userID, int practiceID, int type, int contentID, String isFinished, String practiceName, String startDate, String endDate, int limit, int start, String SortField, String Sort)
        {
            // Filters practices from the arguments, pages them with TOP and a NOT IN skip
            // subquery, and returns a one-entry dictionary that maps the page to the total number
            // of matches.
            string whereparam = "";
            string searchSql = "";
            string orderSql = "";
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            IDBHelper dbHelperCount = DBUtil.GetInstance();
            List<DbParameter> whereList = new List<DbParameter>();
            int count = 0;
            if (!String.IsNullOrEmpty(practiceName))
            {
                whereparam += " AND PracticeTitle like @practiceName";
                // The title filter is a substring match: "exam" becomes "%exam%".
                whereList.Add(dbHelper.MakeInParam("practiceName", "%" + practiceName + "%"));
            }
            if (!String.IsNullOrEmpty(startDate))
            {
                whereparam += " AND StartTime >=@startDate";
                whereList.Add(dbHelper.MakeInParam("startDate", string.Format("{0:G}", startDate)));
            }
            if (!String.IsNullOrEmpty(endDate))
            {
                whereparam += " AND StartTime <=@endDate";
                whereList.Add(dbHelper.MakeInParam("endDate", string.Format("{0:G}", endDate)));
            }
            // When isFinished is given, it must parse as an integer.
            if (!String.IsNullOrEmpty(isFinished))
            {
                whereparam += " AND Finished = @Finished";
                whereList.Add(dbHelper.MakeInParam("Finished", Convert.ToInt32(isFinished)));
            }
            if (type > 0)
            {
                whereparam += " AND PracticeType = @PracticeType";
                whereList.Add(dbHelper.MakeInParam("PracticeType", type));
            }
            if (contentID > 0)
            {
                whereparam += " AND ContentID = @ContentID";
                whereList.Add(dbHelper.MakeInParam("ContentID", contentID));
            }


            // userID 0 is a real filter here; only a negative value searches every user's
            // practices.
            if (userID >= 0)
            {
                whereparam += " AND UserID=@userid";
                whereList.Add(dbHelper.MakeInParam("userid", userID));
            }
            // Date or an empty SortField orders by StartTime, accuracy by the share of results
            // marked right, answerSpeed by During per result, and answerUseTime by During. NULLIF
            // turns a zero result count into NULL, so practices without results sort as NULL
            // instead of raising a division by zero. An unrecognised SortField adds no ORDER BY.
            if (SortField == "Date" || String.IsNullOrEmpty(SortField))
            {
                orderSql = " order by StartTime " + SafeSortDirection(Sort);
            }
            else if (SortField == "accuracy")
            {
                // The CAST to decimal makes the division fractional: 8 right of 10 results gives
                // 0.8, where integer division would give 0.
                orderSql = "  order by ( CAST((select count(1)  from practiceResult where [Right]=1 and practiceID=practice.PracticeID) as decimal(5,2)) ";
                orderSql = orderSql + "/ NULLIF((select count(1)  from practiceResult where practiceID=practice.PracticeID),0))" + SafeSortDirection(Sort);
            }
            else if (SortField == "answerSpeed")
            {
                orderSql = " order by (practice.During / NULLIF((select count(1)  from practiceResult where practiceID=practice.PracticeID),0)) " + SafeSortDirection(Sort);
            }
            else if (SortField == "answerUseTime")
            {
                orderSql = " order by During " + SafeSortDirection(Sort);
            }
            // whereparam starts with 1=1, so each condition appended above can begin with AND.
            whereparam = " 1=1" + whereparam;
            // CourseID falls back to the course of the practice's content when the practice row
            // has none. Example: start 20 and limit 10 exclude the first 20 matches in the same
            // order and keep the next 10. A limit of 0 gives TOP 0 and an empty page.
            searchSql = "select top " + limit + " PracticeID,UserID,ContentID,PracticeTitle,During,StartTime,EndTime,Finished,PracticeType,[TotalCount], [ObjectiveCount], [ObjectiveRightCount],isnull(CourseID,(select Courseid from content c where c.contentid = practice.ContentID))  as CourseID from practice where " + whereparam;
            searchSql = searchSql + " and  practiceid not in (select top " + start + " PracticeID from practice where " + whereparam + " " + orderSql + ") ";
            searchSql = searchSql + orderSql;
            // The page is filled first; the count then covers every match of the same filters,
            // whatever start and limit are.
            dbHelper.Fill(dt, searchSql, whereList.ToArray());
            string searchSqlCount = "select count(*) from Practice where " + whereparam;
            count = Convert.ToInt32(dbHelperCount.ExecuteScalar(searchSqlCount, whereList.ToArray()));
            List<Practice> practices = new List<Practice>();
            Dictionary<List<Practice>, int> practice = new Dictionary<List<Practice>, int>();
            foreach (DataRow dr in dt.Rows)
            {
                Practice p = new Practice();
                p.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                p.CourseID = Convert.ToInt32(DBUtil.DB2Value(dr["CourseID"], 0));
                p.UserID = Convert.ToInt32(dr["UserID"]);
                p.ContentID = Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"],0));
                p.PracticeTitle = dr["PracticeTitle"].ToString();
                p.StartTime = Convert.ToDateTime(dr["StartTime"]);
                p.During = Convert.ToInt32(dr["During"]);
                p.EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]);
                p.Finished = Convert.ToInt32(dr["Finished"]);
                p.PracticeType = Convert.ToInt32(dr["PracticeType"]);
                p.TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0));
                p.ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0));
                p.ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0));

                practices.Add(p);
            }
            // The dictionary holds exactly one entry, with the page list as key and the total as
            // value, so callers read it by enumerating.
            practice.Add(practices, count);
            return practice;
        }
        /// <summary>
        /// 获得查询到的每门课程的时间统计的Table
        /// </summary>
        /// <returns>Table</returns>
        public static DataTable getPracticeDuringTable()
        {
            // Totals During per course through each practice's content. Practices without a
            // matching CONTENT row are left out by the inner join.
            string sql = "select c.COURSEID,SUM(p.During) as During from Practice p inner join CONTENT c  on p.ContentID=c.CONTENTID group by c.COURSEID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 统计查询练习有哪些
        /// </summary>
        /// <param name="userID">用户标识</param>
        /// <param name="couresID">课程标识</param>
        /// <param name="type">类型标识</param>
        /// <param name="contentID">课程资料标识</param>
        /// <param name="isFinished">完成标志</param>
        /// <param name="practiceName">练习名字</param>
        /// <param name="startDate">查询开始时间</param>
        /// <param name="endDate">查询结束时间</param>
        /// <param name="limit">取得练习数量</param>
        /// <param name="start">查询练习的开始位数</param>
        /// <returns>练习标识，满足条件的练习记录数</returns>
        public static Dictionary<List<Practice>, int> QueryCoursePractices(int userID, int couresID, int type, int contentID, String isFinished, String practiceName, String startDate, String endDate, int limit, int start)
        {
            // Like QueryPractice, but reaches practices through course and content, so only
            // practices tied to a content row appear, and it always orders newest first. userID
            // and couresID filter only when above 0. The mapping does not fill CourseID.
            string whereparam = "";
            string searchSql = "";
            string orderSql = "";
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            IDBHelper dbHelperCount = DBUtil.GetInstance();
            List<DbParameter> whereList = new List<DbParameter>();
            int count = 0;
            if (!String.IsNullOrEmpty(practiceName))
            {
                whereparam += " AND p.PracticeTitle like @practiceName";
                whereList.Add(dbHelper.MakeInParam("practiceName", "%" + practiceName + "%"));
            }
            if (!String.IsNullOrEmpty(startDate))
            {
                whereparam += " AND p.StartTime >=@startDate";
                whereList.Add(dbHelper.MakeInParam("startDate", string.Format("{0:G}", startDate)));
            }
            if (!String.IsNullOrEmpty(endDate))
            {
                whereparam += " AND p.StartTime <=@endDate";
                whereList.Add(dbHelper.MakeInParam("endDate", string.Format("{0:G}", endDate)));
            }
            if (!String.IsNullOrEmpty(isFinished))
            {
                whereparam += " AND p.Finished = @Finished";
                whereList.Add(dbHelper.MakeInParam("Finished", Convert.ToInt32(isFinished)));
            }
            if (type > 0)
            {
                whereparam += " AND p.PracticeType = @PracticeType";
                whereList.Add(dbHelper.MakeInParam("PracticeType", type));
            }
            if (contentID > 0)
            {
                whereparam += " AND p.ContentID = @ContentID";
                whereList.Add(dbHelper.MakeInParam("ContentID", Convert.ToInt32(contentID)));
            }
            if (userID > 0)
            {
                whereparam += " AND p.UserID=@userid";
                whereList.Add(dbHelper.MakeInParam("userid", userID));
            }
            if (couresID > 0)
            {
                whereparam += " AND c.courseid=@courseid";
                whereList.Add(dbHelper.MakeInParam("courseid", couresID));
            }

            orderSql = " order by p.StartTime desc ";
            whereparam = " 1=1" + whereparam;
            searchSql = "select top " + limit + " p.PracticeID,p.UserID,p.ContentID,p.PracticeTitle,p.During,p.StartTime,p.EndTime,p.Finished,p.PracticeType,p.[TotalCount],p.[ObjectiveCount], p.[ObjectiveRightCount] from course c   ";
            searchSql += " inner join content ct on c.courseid=ct.courseid ";
            searchSql += " inner join practice p on p.contentid=ct.contentid where   " ;
            searchSql += whereparam;
            // The skip subquery repeats the same joins, filters and order, so NOT IN removes
            // exactly the first start rows. start 0 gives TOP 0 and removes none.
            searchSql = searchSql + " and  p.practiceid not in (select top " + start + " p.PracticeID "
              + " from course c inner join content ct on c.courseid=ct.courseid inner join practice p on p.contentid=ct.contentid where " + whereparam + " " + orderSql + ") ";
            searchSql = searchSql + orderSql;


            dbHelper.Fill(dt, searchSql, whereList.ToArray());
            // The count uses the same joins and filters, without paging.
            string searchSqlCount = "select count(*) from course c inner join content ct on c.courseid=ct.courseid inner join practice p on p.contentid=ct.contentid where " + whereparam;
            count = Convert.ToInt32(dbHelperCount.ExecuteScalar(searchSqlCount, whereList.ToArray()));

            List<Practice> practices = new List<Practice>();
            Dictionary<List<Practice>, int> practice = new Dictionary<List<Practice>, int>();
            foreach (DataRow dr in dt.Rows)
            {
                Practice p = new Practice();
                p.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                p.UserID = Convert.ToInt32(dr["UserID"]);
                p.ContentID = Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"],0));
                p.PracticeTitle = dr["PracticeTitle"].ToString();
                p.StartTime = Convert.ToDateTime(dr["StartTime"]);
                p.During = Convert.ToInt32(dr["During"]);
                p.EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]);
                p.Finished = Convert.ToInt32(dr["Finished"]);
                p.PracticeType = Convert.ToInt32(dr["PracticeType"]);
                p.TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0));
                p.ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0));
                p.ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0));

                practices.Add(p);
            }
            practice.Add(practices, count);
            return practice;
        }
        /// <summary>
        /// 综合查询
        /// </summary>
        /// <param name="start">起始行</param>
        /// <param name="limit">取多少行</param>
        /// <param name="searchParams">查询条件</param>
        /// <returns>查询结果</returns>
        public static Dictionary<List<Practice>, int> QueryPractice(int start, int limit, Dictionary<string, string> searchParams)
        {
            // Admin search that joins users to their practices, filters by the user search plus
            // the practice type and date keys, orders newest first, and returns the page with the
            // total.
            string whereSQL = string.Empty;
            string userWhereSQL = string.Empty;
            string searchSql = "";
            string joinSql = string.Empty;


            userWhereSQL = USERService.GetSQLSearchUserWhere(searchParams, out joinSql);


            // The date keys test different columns. practiceBeginField keeps practices with
            // EndTime at or after it, and practiceEndField keeps those with StartTime at or before
            // it, so together they keep practices whose span overlaps the window. A practice with
            // no EndTime fails the begin test.
            foreach (KeyValuePair<string, string> p in searchParams)
            {
                if (p.Key == "practiceType")
                {
                    userWhereSQL = userWhereSQL + " and p.PracticeType='" + Convert.ToInt32(p.Value) + "' ";
                }
                else if (p.Key == "practiceBeginField")
                {
                    userWhereSQL = userWhereSQL + " and p.EndTime>='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
                else if (p.Key == "practiceEndField")
                {
                    userWhereSQL = userWhereSQL + " and p.StartTime<='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
            }
            // Practices whose TotalCount is not above 0 are always excluded, and so are those
            // whose TotalCount was never written.
            userWhereSQL = userWhereSQL + "and p.[TotalCount]>0 ";
            searchSql = "Select ";
            // A limit of 0 or below leaves out TOP and returns every row after the skipped ones.
            if (limit > 0)
            {
                searchSql = searchSql + " Top " + limit;
            }
            searchSql = searchSql + "  u.UserID,u.Name,u.ChineseName,u.UserCode,p.PracticeID,p.ContentID,p.PracticeTitle,p.During,p.StartTime,p.EndTime,p.Finished,p.PracticeType,p.[TotalCount], p.[ObjectiveCount], p.[ObjectiveRightCount] from UserInfo u "
                + " inner join practice p on p.userid=u.userid " + joinSql + " where 1=1 ";
            searchSql += whereSQL;
            searchSql += userWhereSQL;
            // Paging skips the first start rows by excluding their PracticeIDs in the same order.
            // With start 0 the subquery is left out entirely.
            if (start > 0)
                searchSql = searchSql + " and p.PracticeID not in( select top " + start.ToString() + " p.PracticeID from UserInfo u inner join practice p on p.userid=u.userid " + joinSql + " where 1=1 " + whereSQL + userWhereSQL + " order by p.StartTime desc )";
            searchSql = searchSql + " order by p.StartTime desc";

            //总数查询
            string searchSqlCount = "Select count(*) number from UserInfo u inner join practice p on p.userid=u.userid " + joinSql + " where 1=1 ";
            searchSqlCount += whereSQL;
            searchSqlCount += userWhereSQL;
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dtRole = new DataTable();
            dbHelper.Fill(dtRole, searchSql);
            int count = Convert.ToInt32(dbHelper.ExecuteScalar(searchSqlCount));


            List<Practice> practices = new List<Practice>();
            Dictionary<List<Practice>, int> practice = new Dictionary<List<Practice>, int>();
            foreach (DataRow dr in dtRole.Rows)
            {
                Practice p = new Practice();
                // Name, ChineseName and UserCode come from the user join, which this overload maps
                // in addition to the practice columns.
                p.ChineseName = dr["ChineseName"].ToString();
                p.UserCode = dr["UserCode"].ToString();
                p.UserName = dr["Name"].ToString();
                p.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                p.UserID = Convert.ToInt32(dr["UserID"]);
                p.ContentID =Convert.ToInt32( DBUtil.DB2Value(dr["ContentID"],0));
                p.PracticeTitle = dr["PracticeTitle"].ToString();
                p.StartTime = Convert.ToDateTime(dr["StartTime"]);
                p.During = Convert.ToInt32(dr["During"]);
                p.EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]);
                p.Finished = Convert.ToInt32(dr["Finished"]);
                p.PracticeType = Convert.ToInt32(dr["PracticeType"]);
                p.TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0));
                p.ObjectiveCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveCount"], 0));
                p.ObjectiveRightCount = Convert.ToInt32(DBUtil.DB2Value(dr["ObjectiveRightCount"], 0));
                practices.Add(p);
            }
            practice.Add(practices, count);
            return practice;
        }
        /// <summary>
        /// 综合查询,
        /// </summary>
        /// <param name="searchParams">查询条件</param>
        /// <returns>查询结果</returns>
        public static Dictionary<List<Practice>, int> QueryPractice(Dictionary<string, string> searchParams)
        {
            // Unpaged search that returns every match with computed problem, score and finished
            // counts. The total it returns is the number of rows read.
            string whereSQL = string.Empty;
            string userWhereSQL = string.Empty;
            string joinSql = string.Empty;
            userWhereSQL = USERService.GetSQLSearchUserWhere(searchParams, out joinSql);

            // Here practiceBeginField tests StartTime and practiceEndField tests EndTime, so a
            // practice must lie wholly inside the window, unlike the paged overload. BranchGroupID
            // adds a direct filter on the user's group and must parse as an integer.
            foreach (KeyValuePair<string, string> p in searchParams)
            {
                if (p.Key == "practiceType")
                {
                    userWhereSQL = userWhereSQL + " and p.PracticeType='" + Convert.ToInt32(p.Value) + "' ";
                }
                else if (p.Key == "practiceBeginField")
                {
                    userWhereSQL = userWhereSQL + " and p.StartTime>='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
                else if (p.Key == "practiceEndField")
                {
                    userWhereSQL = userWhereSQL + " and p.EndTime<='" + Convert.ToDateTime(p.Value).ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
                else if (p.Key == "BranchGroupID")
                {
                    userWhereSQL = userWhereSQL+" and u.BranchGroupID="+Convert.ToInt32(p.Value);
                }
            }
            string searchSql = "";

            searchSql = searchSql + "select u.UserID,u.Name,u.ChineseName,u.UserCode,p.PracticeID,p.ContentID,p.PracticeTitle ,p.PracticeType,p.During,p.StartTime,p.EndTime,p.Finished "
                + " , (select count(*) from PracticeResult where PracticeID =p.PracticeID) as ProblemCount,(select sum(score) from PracticeResult where PracticeID =p.PracticeID ) as score, (select SUM(Fullscore) from PracticeResult where PracticeID=p.PracticeID) as fullscore "
              + " ,(select COUNT(*) from PracticeResult where (Result is null and BigResult is null) and PracticeID=p.PracticeID) unFinishedCount from Practice p inner join UserInfo u on u.UserID=p.UserID "
              + joinSql + " where 1=1 ";
            searchSql += whereSQL;
            searchSql += userWhereSQL;
            searchSql = searchSql + " order by p.StartTime desc";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dtRole = new DataTable();
            dbHelper.Fill(dtRole, searchSql);
            int count = dtRole.Rows.Count;


            List<Practice> practices = new List<Practice>();
            Dictionary<List<Practice>, int> practice = new Dictionary<List<Practice>, int>();
            foreach (DataRow dr in dtRole.Rows)
            {
                Practice p = new Practice();
                p.ChineseName = dr["ChineseName"].ToString();
                p.UserCode = dr["UserCode"].ToString();
                p.UserName = dr["Name"].ToString();
                p.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                p.UserID = Convert.ToInt32(dr["UserID"]);
                p.ContentID =Convert.ToInt32(DBUtil.DB2Value(dr["ContentID"],0));
                p.PracticeTitle = dr["PracticeTitle"].ToString();
                p.StartTime = Convert.ToDateTime(dr["StartTime"]);
                p.During = Convert.ToInt32(dr["During"]);
                p.EndTime = DBUtil.DBDateTime2Null(dr["EndTime"]);
                p.Finished = Convert.ToInt32(dr["Finished"]);
                p.PracticeType = Convert.ToInt32(dr["PracticeType"]);
                // TotalCount comes from the live PracticeResult count, and FinishedCount subtracts
                // the unanswered results, as in GetPracticeByContentID.
                p.TotalCount = Convert.ToInt32(DBUtil.DB2Value(dr["ProblemCount"], 0));
                p.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 0));
                p.Score = Convert.ToDouble(DBUtil.DB2Value(dr["Score"], 0));
                p.FinishedCount = p.TotalCount - Convert.ToInt32(dr["unFinishedCount"]);
                practices.Add(p);
            }
            practice.Add(practices, count);
            return practice;
        }

        /// <summary>
        /// 根据练习标识获得练习类型
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <returns>练习类型</returns> 
        public static int GetType(int practiceID)
        {
            // Returns the practice's PracticeType, or 0 when no practice has that ID.
            string sql = "select PracticeType from practice where PracticeID = @practiceID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeParameters("practiceID", practiceID)))
            {
                if (dr.Read())
                {
                    return Convert.ToInt32(dr[0]);
                }

                dr.Close();
                dr.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// 根据练习标识获得某一课程练习的试题正确总数
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <returns>正确总数</returns>
        public static int GetRightCount(int practiceID)
        {
            // Right is bracketed because RIGHT is a T-SQL keyword. Only results marked 1 are
            // counted.
            string sql = "select count(*) from practiceResult where PracticeID = @practiceID  and [Right] = 1";
            IDBHelper dbHelper = DBUtil.GetInstance();
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, dbHelper.MakeInParam("practiceID", practiceID)));
        }

        /// <summary>
        /// 获得某练习的题目总数
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <returns>题目总数</returns>
        public static int GetCountsByPracticeID(int practiceID)
        {
            // Counts every result row of the practice, answered or not.
            string sql = "select count(*) from practiceResult where PracticeID = @practiceID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, dbHelper.MakeInParam("practiceID", practiceID)));
        }

        /// <summary>
        /// 获得模拟考试总共花费的时间
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <param name="type">练习类型</param>
        /// <returns>花费时间</returns>
        public static int GetTotalDuring(int practiceID, int type)
        {
            string sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter>();
            // Type 1 sums During over all practices, of any user, that share the content of the
            // given practice. Any other type ignores practiceID and sums During over every
            // practice of that type.
            if (type == 1)
            {
                sql = "select sum(During) from practice where contentid = (select ContentID from practice where practiceid = @practiceID)";
                parameters.Add(dbHelper.MakeInParam("practiceID", practiceID));
            }
            else
            {
                sql = "select sum(During) from practice where 1=1 and practiceType = @practiceType";
                parameters.Add(dbHelper.MakeInParam("practiceType", type));
            }
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, parameters.ToArray()));
        }
        /// <summary>
        /// 获得模拟考试总共花费的时间
        /// </summary>
        /// <param name="practiceIDs">练习标识</param>
        /// <returns>花费时间</returns>
        public static int GetTotalDuring(string practiceIDs)
        {
            string sql = string.Empty;
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Sums During over every practice whose content matches the content of any listed
            // practice. Each matching practice is summed once, however many listed practices share
            // its content.
            sql = "select sum(During) from practice where contentid in (select ContentID from practice where practiceid in (" + DALUtil.CheckIntArray(practiceIDs) + "))";

            return Convert.ToInt32(dbHelper.ExecuteScalar(sql));
        }

        public static int GetTimes()
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Sum of During across the whole Practice table, for all users and types.
            string sql = "select sum(During) from practice";
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql));
        }

        /// <summary>
        /// 获得最近练习的日期
        /// </summary>
        /// <returns>日期</returns>
        public static string GetLastDated()
        {
            // Newest by PracticeID rather than by StartTime. The value comes back through
            // ToString, so its text follows the current culture's date format. An empty table
            // gives an empty string.
            string sql = "select top 1 StartTime from practice order by PracticeID desc";
            using (IDataReader dr = DBUtil.GetInstance().ExecuteReader(sql))
            {
                if (dr.Read())
                {
                    return dr[0].ToString();
                }

                dr.Close();
                dr.Dispose();
                return "";
            }
        }

        /// <summary>
        /// 在课程界面获得用户某一课程下的最近练习的日期
        /// </summary>
        /// <param name="courseID">课程标识</param>
        /// <param name="userID">用户标识</param>
        /// <returns>日期</returns>
        public static string GetLastDated(string courseID, int userID)
        {
            // courseID arrives as a string and is bound as a parameter compared with c.courseid.
            // The newest of the user's practices in that course is taken.
            string sql = "select top 1 p.StartTime  from course c inner join content ct on c.courseid=ct.courseid ";
            sql += " inner join practice p on p.contentid=ct.contentid  where c.courseid=@CourseID and p.userid=@UserID  order by PracticeID desc";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paramters = { dbHelper.MakeInParam("CourseID", courseID), dbHelper.MakeInParam("UserID", userID) };
            using (IDataReader dr = dbHelper.ExecuteReader(sql, paramters))
            {
                if (dr.Read())
                {
                    return dr[0].ToString();
                }
                dr.Close();
                dr.Dispose();
                return "";
            }
        }

        /// <summary>
        /// 获取系统当前参数配置
        /// </summary>
        /// <returns>数据表</returns>
        [Obsolete]
        public static DataTable GetSystemConfigTable()
        {
            string sql = "select * from systemconfig";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 获取课程的配置情况
        /// </summary>
        /// <returns>数据表</returns>
        [Obsolete]
        public static DataTable GetCoursePracticeSettingTable()
        {
            // Lists only the course-level settings, without branch groups.
            string sql = "select COURSEID,paperID,PracticeArrange from CoursePracticeSetting";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// 根据模拟考试获得对应课程ID集合
        /// </summary>
        /// <param name="practiceID">练习ID</param>
        /// <returns>list</returns>
        public static List<int> GetCourseIDsByPractice(int practiceID)
        {
            List<int> courseIds = new List<int>();
            // Courses are found through the practice's problems: each result's problem, its
            // problemscontents links and those contents' courses, with duplicates removed. A
            // problem linked to contents in two courses yields both course IDs.
            string sql = "select distinct ct.courseid from practiceresult pr inner join problemscontents pc on pr.problemid=pc.problemid "
                + " inner join content ct on ct.contentid=pc.contentid where pr.practiceid=@practiceID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("practiceID", practiceID));
            foreach (DataRow dr in dt.Rows)
            {
                courseIds.Add(Convert.ToInt32(dr[0]));
            }
            return courseIds;
        }
        /// <summary>
        /// 修改课程练习
        /// </summary>
        /// <param name="practiceID">练习标识</param>
        /// <param name="finished">是否完成标志</param>
        /// <param name="during">花费时间</param>
        /// <returns>影响的行数</returns>
        public static int ModifyPractice(int practiceID, string finished, int during,double score)
        {
            // Shorter update in which EndTime is always stamped. During is written only when above
            // 0, so 0 keeps the stored time, and Finished only when given.
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter>();
            string sql = "update Practice set EndTime=getdate()";
            if (during > 0)
            {
                sql += ",During = @During";
                parameters.Add(dbHelper.MakeInParam("During", Convert.ToInt32(during)));
            }
            if (!String.IsNullOrEmpty(finished))
            {
                sql = sql + ",Finished = @Finished";
                parameters.Add(dbHelper.MakeInParam("Finished", Convert.ToInt32(finished)));
            }

            sql = sql + " where PracticeID = @PracticeID";
            parameters.Add(dbHelper.MakeInParam("PracticeID", practiceID));
            return Convert.ToInt32(dbHelper.ExecuteNonQuery(sql, parameters.ToArray()));

        }

        /// <summary>
        /// 删除课程练习
        /// </summary>
        public static Boolean DeletePractices(Dictionary<string, string> dicParam)
        {
            string searchSql = string.Empty;
            //query params
            string searchparam = string.Empty;
            string joinSql = string.Empty;


            // The user search dictionary alone drives both deletes, and its join text is inserted
            // into each statement after the UserInfo join.
            searchparam = USERService.GetSQLSearchUserWhere(dicParam, out joinSql);

            // The practices' PracticeResult rows are deleted first, in the same batch, as DelPractice
            // does. The filter comes entirely from the user search, so with no user condition every
            // practice is deleted.
            string sql = "delete PracticeResult from PracticeResult pr inner join Practice p on pr.PracticeID=p.PracticeID inner join UserInfo u on p.userid=u.userid " + joinSql + " where 1=1 " + searchSql + searchparam + "\n";
            sql = sql + "delete Practice from Practice p  inner join UserInfo u on p.userid=u.userid " + joinSql + " where 1=1 ";
            sql = sql + searchSql + searchparam;
            if (DBUtil.GetInstance().ExecuteNonQuery(sql)>0)
                return true;
            return false;
        }

        /// <summary>
        /// 删除已做试卷中的错题
        /// </summary>
        /// <param name="problemIDs">试题标识</param>
        /// <param name="practiceID">练习标识</param>
        /// <param name="userID">用户标识</param>
        /// <returns>成功返回true，否则返回false</returns>
        public static Boolean DelPracticeErrorProblems(int practiceID, int userID, string problemIDs)
        {
            // Removes the user's wrong answers to the listed problems, those with Right 0, from
            // every finished practice of that user. Correct answers and unfinished practices are
            // kept, and the problem IDs pass through DALUtil.CheckIntArray.
            string sql = "delete practiceResult from practiceResult where PracticeID in(select PracticeID from Practice p where p.Finished = 1 and p.userid = @userID) ";
            sql = sql + " and [Right] = 0 and ProblemID in (" + DALUtil.CheckIntArray(problemIDs) + ")";
            IDBHelper dbHelpler = DBUtil.GetInstance();
            if (dbHelpler.ExecuteNonQuery(sql, dbHelpler.MakeInParam("PracticeID", practiceID), dbHelpler.MakeInParam("userID", userID)) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 只允许 asc / desc 作为排序方向
        /// </summary>
        /// <param name="dir">排序方向</param>
        /// <returns>安全的排序方向</returns>
        private static string SafeSortDirection(string dir)
        {
            // Null gives an empty direction, and so does anything other than asc or desc after
            // trimming and lowering. The caller's ORDER BY then falls back to ascending order.
            // Example: " DESC " gives "desc".
            if (dir == null)
                return string.Empty;
            string direction = dir.Trim().ToLower();
            if (direction == "asc" || direction == "desc")
                return direction;
            return string.Empty;
        }
        #endregion
    }
}
