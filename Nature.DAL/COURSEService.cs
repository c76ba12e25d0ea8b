/*
 * Reads, creates, updates and deletes course records for a SQL database, and maps rows from COURSE
 * and its related views into COURSE objects, plain lists or raw DataTables. Each method gets its
 * own helper from DBUtil.GetInstance() and builds its SQL inline, so the methods share no state in
 * this class. Two operations have several steps that must run in order. ModifyCourseXml saves the
 * hierarchy XML and then walks it to rewrite parent, level and sort values in CONTENT.
 * AdjustCourseRelationSubjects reads the old subject links before it replaces them, then moves
 * syllabus weights and problem feature values to match the new subject sensitivity.
 */
using System;

using System.Collections.Generic;


using Nature.Model;

using System.Data.Common;

using Nature.Common;

using Nature.DAL.Util;

using System.Data;

using System.Collections;

using System.Xml;

namespace Nature.DAL
{
    /// <summary>
    /// Every member is static and uses a fresh helper per call, so callers never set anything up
    /// before calling a method.
    /// </summary>
    public class COURSEService
    {
        /// <summary>
        /// Each call returns one COURSE per COURSE row, ordered by course ID. The left joins to
        /// View_ProblemTotal and View_CoursewareTotal keep courses that have no problems or
        /// courseware.
        /// </summary>
        public static List<COURSE> GetAllCourses()
        {
            // TotalCount and ResourceCount come from the two left-joined views and are NULL for
            // courses missing from those views. The mapping below passes them through DB2Value
            // with a fallback of 0.
            string sql = "Select c.COURSEID,c.CourseCode,c.Price, SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,CreateID,revision,lastupdated,SN,Author,Locked,BranchGroupID,vpt.TotalCount,vct.ResourceCount from COURSE c "
                         + " left join View_ProblemTotal vpt on c.courseid=vpt.courseid \n"
                         + " left join View_CoursewareTotal vct on c.courseid=vct.courseid order by c.courseid";

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<COURSE> courses = new List<COURSE>();

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                // The column reads here assume one joined row per course. COURSEID,
                // SUBJECTSENSITIVE and NAME are converted directly, with no fallback.
                course.CourseID = Convert.ToInt32(dr["COURSEID"]);
                course.CourseCode = dr["CourseCode"].ToString();
                course.Subjectsensitive = Convert.ToInt32(dr["SUBJECTSENSITIVE"]);
                course.Name = dr["NAME"].ToString();
                course.KeySubjectID = Convert.ToInt32(DBUtil.DB2Value(dr["KeySubjectID"], 0));
                course.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                course.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                course.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(dr["BranchGroupID"], 0));
                course.ProblemCount = Convert.ToInt32(DBUtil.DB2Value(dr["TotalCount"], 0));
                course.ResourceCount = Convert.ToInt32(DBUtil.DB2Value(dr["ResourceCount"], 0));
                // SN is trimmed only in this method. GetCourse and GetCourseById return it
                // untrimmed.
                course.SN = DBUtil.DB2Value(dr["SN"], "").ToString().Trim();
                course.Revision = Convert.ToInt32(DBUtil.DB2Value(dr["Revision"], 0));
                // Lastupdated has no fallback, and Convert.ToDateTime throws on DBNull, so every
                // row must have a value.
                course.Lastupdated = Convert.ToDateTime(dr["Lastupdated"]);
                course.Author = DBUtil.DB2Value(dr["Author"], "").ToString();
                course.Locked = Convert.ToInt32(DBUtil.DB2Value(dr["Locked"], 0));
                // The fallback is a double so that Convert.ToSingle receives a numeric value when
                // Price is NULL.
                course.Price = Convert.ToSingle(DBUtil.DB2Value(dr["Price"], 0.0d));


                courses.Add(course);
            }
            return courses;
        }

        /// <summary>
        /// Returns View_CourseStat as an untyped DataTable with columns courseid, ProblemCount,
        /// MaxUpdated and MinUpdated, one row per course the view returns. No mapping to COURSE
        /// takes place.
        /// </summary>
        public static DataTable GetALLCoursesStat()
        {
            DataTable dt = new DataTable();

            IDBHelper dbHelper = DBUtil.GetInstance();

            string sql = " select courseid,ProblemCount,MaxUpdated,MinUpdated from View_CourseStat";

            dbHelper.Fill(dt, sql);
            return dt;
        }


        /// <summary>
        /// Finds a course by its SN value. new Guid(coursesn) throws FormatException on a string
        /// that is not a GUID, and it does so before any database call.
        /// </summary>
        public static COURSE GetCourse(string coursesn)
        {
            // Several COURSE rows may share one SN. This query keeps rows with locked at 0 or 1
            // and takes the most recently updated, so a row with locked 2 is never returned.
            string sql = "select top 1 COURSEID,SUBJECTSENSITIVE,CourseCode, CONTENTHIERARCHY,NAME,DESCRIPTION,LASTUPDATED,KEYSUBJECTID,CreateID,Revision,SN from COURSE where SN=@SN and locked<=1 order by lastupdated desc";

            IDBHelper dbHelper = DBUtil.GetInstance();

            using (IDataReader data = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("SN", new Guid(coursesn))))
            {
                // Only the first row is read. Returns null when no row matches, so callers must
                // check for null before using the result.
                if (data.Read())
                {
                    COURSE course = new COURSE();

                    course.CourseID = Convert.ToInt32(data["CourseID"]);
                    course.Subjectsensitive = Convert.ToInt32(data["SUBJECTSENSITIVE"]);
                    course.Contenthieyarchy = data["CONTENTHIERARCHY"].ToString();
                    course.Name = data["NAME"].ToString();
                    course.Description = DBUtil.DB2Value(data["DESCRIPTION"], "").ToString();
                    course.Lastupdated = Convert.ToDateTime(data["LASTUPDATED"]);
                    // KEYSUBJECTID is converted with no fallback, so a NULL key subject makes this
                    // call throw instead of returning a course.
                    course.KeySubjectID = Convert.ToInt32(data["KEYSUBJECTID"]);
                    course.CourseCode = DBUtil.DB2Value(data["CourseCode"], "").ToString();
                    course.CreateID = Convert.ToInt32(DBUtil.DB2Value(data["CreateID"], 0));
                    course.Revision = Convert.ToInt32(DBUtil.DB2Value(data["Revision"], 0));
                    course.SN = DBUtil.DB2Value(data["SN"], "").ToString();

                    data.Close();
                    data.Dispose();

                    return course;
                }
                else
                {
                    data.Close();
                    data.Dispose();

                    return null;
                }
            }
        }


        /// <summary>
        /// Gives a lighter course list than the parameterless overload. CONTENTHIERARCHY is
        /// selected and mapped only when bLoadCONTENT is true, which keeps large hierarchy XML out
        /// of ordinary listings.
        /// </summary>
        public static List<COURSE> GetAllCourses(bool bLoadCONTENT)
        {
            // The column is added to the SQL text itself. The flag must be checked the same way
            // when mapping, or dr["CONTENTHIERARCHY"] would throw for a missing column.
            string sql = "Select COURSEID,CourseCode,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID" + (bLoadCONTENT ? ",CONTENTHIERARCHY" : "") + ",CreateID from COURSE";

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<COURSE> courses = new List<COURSE>();

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                course.CourseID = Convert.ToInt32(dr["COURSEID"]);
                course.CourseCode = dr["CourseCode"].ToString();
                course.Subjectsensitive = Convert.ToInt32(dr["SUBJECTSENSITIVE"]);
                if (bLoadCONTENT) course.Contenthieyarchy = dr["CONTENTHIERARCHY"].ToString();
                course.Name = dr["NAME"].ToString();
                course.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                courses.Add(course);
            }
            return courses;
        }

        /// <summary>
        /// 获取试卷所在的课程列表
        /// </summary>
        /// <returns></returns>
        public static List<COURSE> GetPaperCoursesByUserID(int userID)
        {
            // Returns courses whose IDs appear in View_CourseUser for the given user. The 1=1 in
            // the base SQL lets each later filter start with "and".
            Logger.Log(Logger.LEVEL.INFO, "COURSEService.GetPaperCoursesByUserID", "start");
            string sql = " select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,CourseCode from Course where 1=1 ";

            string viewName = "View_CourseUser";
            // The view name is a fixed literal. Only the user ID comes from the caller, and it is
            // bound as a parameter.
            sql += " and courseid in (select courseid from " + viewName + " where userid=@userID)";

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<COURSE> userCourse = new List<COURSE>();

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeParameters("userID", userID));

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();
                course.CourseID = Convert.ToInt32(dr["CourseID"]);
                course.Subjectsensitive = Convert.ToInt32(dr["Subjectsensitive"]);
                course.Name = dr["Name"].ToString();
                course.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                // Index 5 is CourseCode because of the column order in the select above.
                // Reordering that select changes which value lands here.
                course.CourseCode = dr[5].ToString();
                // KeySubjectID has no fallback here, so a NULL in that column throws.
                course.KeySubjectID = Convert.ToInt32(dr["KeySubjectID"]);

                userCourse.Add(course);
            }

            return userCourse;
        }


        //根据CourseCode判断是否有重复
        public static bool CheckCourseCode(string courseCode, string courseID)
        {
            // Returns true when a course with this code already exists. When courseID is given,
            // that course is excluded, so an edited course does not count as a duplicate of
            // itself. Example: code "A1" held only by course 12, with courseID "12", finds no rows
            // and returns false.
            string sql = "select * from COURSE where courseCode = @courseCode";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            if (string.IsNullOrEmpty(courseID))
            {
                dbHelper.Fill(dt, sql, dbHelper.MakeParameters("courseCode", courseCode));
            }
            else
            {
                sql += " and COURSEID <>@courseID";
                // courseID must be a numeric string. Convert.ToInt32 throws on anything else
                // except null or empty, which take the first branch.
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("courseCode", courseCode), dbHelper.MakeInParam("courseID", Convert.ToInt32(courseID)));
            }

            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// 根据科目编号得到此科目下课程的数量
        /// </summary>
        /// <param name="subID">科目编号</param>
        /// <returns>数量</returns>
        public static int GetCourseBySubID(int subID)
        {
            // Counts only courses whose key subject is subID. Links held in CoursesSubjects are
            // not counted, so the result can be lower than the number of courses listed for that
            // subject elsewhere.
            string sql = "select count(courseID) from course where keySubjectID = @subID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, dbHelper.MakeInParam("subID", subID)));

        }

        /// <summary>
        /// 根据科目编号以及用户ID得到课程列表
        /// </summary>
        /// <param name="subID">科目编号</param>
        /// <param name="userID">用户编号</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCoursesByUserID(int userID, int subID)
        {
            // A flag of -1 is neither 0 nor 1. The full overload treats any non-zero flag as
            // admin, so this resolves against View_AdminCourseUser.
            return GetCoursesByUserID(userID, subID, string.Empty, false, -1);
        }
        /// <summary>
        /// 根据科目编号以及用户ID得到课程列表（系统角色为1(管理员)）
        /// </summary>
        /// <param name="subID">科目编号</param>
        /// <param name="userID">用户编号</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCoursesByUserID_Admin(int userID, int subID, int flag)
        {
            // Forwards flag unchanged, so the view is chosen by the flag value (0 gives study,
            // anything else gives admin), not by this method's name.
            return GetCoursesByUserID(userID, subID, string.Empty, false, flag);
        }
        /// <summary>
        /// 根据科目编号以及用户ID得到课程列表（系统角色为0(学生)）
        /// </summary>
        /// <param name="subID">科目编号</param>
        /// <param name="userID">用户编号</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCoursesByUserID_Student(int userID, int subID, int flag)
        {
            // Same forwarding as the Admin variant. Passing a non-zero flag here still queries the
            // admin view.
            return GetCoursesByUserID(userID, subID, string.Empty, false, flag);
        }

        /// <summary>
        /// 根据用户ID以及搜索值得到课程列表
        /// </summary>
        /// <param name="searchName">搜索值</param>
        /// <param name="userID">用户编号</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCoursesByUserID(int userID, string searchName)
        {
            // subID 0 turns off the subject filter in the full overload. The search text is then
            // matched in memory against Name.
            return GetCoursesByUserID(userID, 0, searchName, false, -1);
        }
        /// <summary>
        /// 根据用户ID以及搜索值得到课程列表（系统角色为1(管理员)）
        /// </summary>
        /// <param name="searchName">搜索值</param>
        /// <param name="userID">用户编号</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCoursesByUserID_Admin(int userID, string searchName, int flag)
        {
            // Same as the searchName overload, with the caller's flag deciding which user view is
            // queried.
            return GetCoursesByUserID(userID, 0, searchName, false, flag);
        }
        /// <summary>
        /// 根据用户ID以及搜索值得到课程列表（系统角色为0(学生)）
        /// </summary>
        /// <param name="searchName">搜索值</param>
        /// <param name="userID">用户编号</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCoursesByUserID_Student(int userID, string searchName, int flag)
        {
            // The flag is passed through unchanged, so a caller must pass 0 to get study access
            // here.
            return GetCoursesByUserID(userID, 0, searchName, false, flag);
        }

        /// <summary>
        /// Builds a filtered course list from a dictionary of options. The keys acted on are
        /// studyflag, BranchGroupID, name or SearchStr, KeySubjectID, SubjectID, Locked and
        /// SortField. Any other key is ignored. para must not be null, because it is always
        /// enumerated.
        /// </summary>
        public static List<COURSE> GetCoursesByUserID(int userID, System.Collections.Generic.Dictionary<string, string> para)
        {
            List<COURSE> userCourse = new List<COURSE>();

            List<DbParameter> paraList = new List<DbParameter>();

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();

            // The inner join to Subject drops any course whose KeySubjectID has no matching
            // Subject row, unlike the left join used in the five-argument overload.
            string sql = "select "
                           + " c.COURSEID,c.SUBJECTSENSITIVE,c.NAME,c.DESCRIPTION,c.KEYSUBJECTID,c.CourseCode,s.Name as KeySubjectName,c.CreateID,c.Created,c.locked"
                           + " from Course c "
                           + " inner join Subject s on c.KeySubjectID=s.subjectid";
            // filterSql starts as a single space so each later " and ..." fragment can be appended
            // directly after the join. No WHERE keyword is added, so the fragments attach to the
            // ON clause of the Subject join.
            string filterSql = " ";
            // A userID of 0 or less skips all user-based restriction, and studyflag and
            // BranchGroupID are then ignored.
            if (userID > 0)
            {
                string viewName = "View_AdminCourseUser";
                // Only the presence of studyflag matters. Its value is never read, so
                // "studyflag=0" still selects the study view.
                if (para.ContainsKey("studyflag"))
                {
                    viewName = "View_StudyCourseUser";
                }
                if (para.ContainsKey("BranchGroupID"))
                {
                    // With a BranchGroupID, a course is kept if the user is linked to it through
                    // the view or if it belongs to that branch group. The parentheses keep the OR
                    // from swallowing earlier conditions.
                    filterSql += " and (   c.courseid in (select courseid from " + viewName + " where userid=@userID) ";
                    filterSql += " or c.BranchGroupID=@BranchGroupID    )  ";
                    paraList.Add(dbHelper.MakeInParam("BranchGroupID", para["BranchGroupID"]));
                }
                else
                {
                    filterSql += " and c.courseid in (select courseid from " + viewName + " where userid=@userID)";
                }
                paraList.Add(dbHelper.MakeInParam("userID", userID));
            }

            // Keys are handled in dictionary order, and each one appends its own condition. Only
            // the name and SearchStr keys are compared without regard to case. KeySubjectID,
            // SubjectID and Locked must match exactly.
            foreach (System.Collections.Generic.KeyValuePair<string, string> p in para)
            {
                if ("name".Equals(p.Key, StringComparison.CurrentCultureIgnoreCase) || "SearchStr".Equals(p.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    string name = p.Value;
                    // Doubling single quotes keeps the value inside the SQL string literal.
                    // Example: O'Brien becomes O''Brien, which matches names containing O'Brien in
                    // Name or CourseCode.
                    name = name.Replace("'", "''");
                    filterSql += " and (c.Name like '%" + name + "%' or c.CourseCode like '%" + name + "%') ";
                }
                else if ("KeySubjectID".Equals(p.Key))
                {
                    // Convert.ToInt32 throws on a non-numeric value. A value of 0 or less adds no
                    // subject filter.
                    if (Convert.ToInt32(p.Value) > 0)
                    {
                        paraList.Add(dbHelper.MakeInParam("subjectID", p.Value));
                        filterSql += " and c.KEYSUBJECTID =@subjectID ";
                    }
                }
                else if ("SubjectID".Equals(p.Key))
                {
                    if (Convert.ToInt32(p.Value) > 0)
                    {
                        paraList.Add(dbHelper.MakeInParam("subjectID", p.Value));
                        // SubjectID filters through the CoursesSubjects link table. KeySubjectID
                        // filters on the course's own key subject column.
                        filterSql += " and courseid in (select courseid from coursessubjects where subjectid=@subjectID )";
                    }

                }
                else if ("Locked".Equals(p.Key))
                {
                    // The value of the Locked key is not read. Its presence alone restricts
                    // results to courses with Locked = 0.
                    filterSql += " and c.Locked=0";
                }
            }

            sql += filterSql;

            // Only the exact SortField values "CourseID" and "CourseCode" add ordering, both
            // descending. Any other value leaves row order up to the database.
            if (para.ContainsKey("SortField"))
            {
                if (para["SortField"] == "CourseID")
                {
                    sql += "order by c.CourseID desc";
                }
                else if (para["SortField"] == "CourseCode")
                {
                    sql += "order by CourseCode desc";
                }
            }
            // Every parameter is collected in paraList as its filter is added, so the SQL
            // placeholders and the bound parameters stay in step.
            dbHelper.Fill(dt, sql, paraList.ToArray());

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();
                course.CourseID = Convert.ToInt32(dr["CourseID"]);
                course.Subjectsensitive = Convert.ToInt32(dr["Subjectsensitive"]);
                course.Name = dr["Name"].ToString();
                course.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                course.KeySubjectName = DBUtil.DB2Value(dr["KeySubjectName"], "").ToString();
                course.CourseCode = dr["CourseCode"].ToString();
                course.KeySubjectID = Convert.ToInt32(dr["KeySubjectID"]);
                course.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                // Locked is mapped here, but the other list overloads leave it at the COURSE
                // default.
                course.Locked = Convert.ToInt32(DBUtil.DB2Value(dr["Locked"], 0));

                userCourse.Add(course);
            }

            return userCourse;
        }
        /// <summary>
        /// The full overload behind the GetCoursesByUserID, _Admin and _Student wrappers. subID 0
        /// means no subject filter, istrue widens the subject match to linked subjects, and flag 0
        /// picks the study view while any other value picks the admin view.
        /// </summary>
        public static List<COURSE> GetCoursesByUserID(int userID, int subID, string searchName, bool istrue, int flag)
        {
            List<COURSE> userCourse = new List<COURSE>();

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();

            string sql = "select c.COURSEID,c.CreateID,c.SUBJECTSENSITIVE,c.NAME,c.DESCRIPTION,c.KEYSUBJECTID,c.CourseCode,s.Name as KeySubjectName "
                           + " from Course c left join Subject s on c.KeySubjectID=s.subjectid "
                           + " where 1=1 ";

            // @subID is bound even when subID is 0 and the placeholder is absent from the SQL.
            if (subID != 0)
            {
                if (istrue == true)
                {
                    // With istrue, a course matches when subID is its key subject or when
                    // CoursesSubjects links it to subID. The subjectID>0 guard keeps negative IDs
                    // from matching link rows.
                    sql += " and ( KEYSUBJECTID =@subID or courseID in (select CourseID from CoursesSubjects where subjectID=@subID and subjectID>0))";
                }
                else
                {
                    sql += " and KEYSUBJECTID =@subID ";
                }
            }

            string viewName = "View_AdminCourseUser";
            if (flag == 0)
            {
                viewName = "View_StudyCourseUser";
            }
            // Membership in the chosen view is required for every result, so an unlinked user gets
            // an empty list.
            sql += " and c.courseid in (select courseid from " + viewName + " where userid=@userID)";

            DbParameter[] parameters = new DbParameter[] { dbHelper.MakeInParam("subID", subID), dbHelper.MakeInParam("userID", userID) };

            dbHelper.Fill(dt, sql, parameters);

            // The search runs in memory through DataTable.Select after the query, not in SQL.
            // "1=1" selects every row when no search text is given.
            string filter = "1=1";
            if (!string.IsNullOrEmpty(searchName))
            {
                // Quotes are doubled to suit DataTable expression syntax. Example: searchName
                // "math" gives the filter "1=1 and Name like '%math%'". The comparison follows the
                // DataTable's CaseSensitive setting, which is false by default.
                filter += " and Name like '%" + searchName.Replace("'", "''") + "%'";
            }

            foreach (DataRow dr in dt.Select(filter))
            {
                COURSE course = new COURSE();
                course.CourseID = Convert.ToInt32(dr["CourseID"]);
                course.Subjectsensitive = Convert.ToInt32(dr["Subjectsensitive"]);
                course.Name = dr["Name"].ToString();
                course.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                course.KeySubjectName = DBUtil.DB2Value(dr["KeySubjectName"], "").ToString();
                course.CourseCode = dr["CourseCode"].ToString();
                course.KeySubjectID = Convert.ToInt32(dr["KeySubjectID"]);
                course.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));

                userCourse.Add(course);
            }
            return userCourse;
        }

        /// <summary>
        /// 获取权限课程
        /// </summary>
        /// <param name="flag">0：浏览权限（最近一个月登录的用户），其他：管理权限</param>
        /// <returns></returns>
        public static DataTable GetAuthorCourses(int flag)
        {
            // Returns (COURSEID, UserID) pairs from a user-course view joined to userinfo. flag 0
            // gives browse rights restricted to recently active users, and any other value gives
            // management rights for all users.
            DataTable dt = new DataTable();

            IDBHelper dbHelper = DBUtil.GetInstance();

            string viewName = "View_AdminCourseUser";
            string sql = "";

            if (flag == 0)
            {
                viewName = "View_StudyCourseUser";
                // The cutoff is one calendar month before the current local time, formatted as
                // yyyy-MM-dd and embedded as a literal. AddMonths clamps the day when the earlier
                // month is shorter.
                sql = " select v.COURSEID,v.UserID from "
                       + viewName
                       + " v inner join userinfo u on v.userid=u.userid and u.lastcontacted>'"
                       + DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd")
                       + "'";
            }
            else
            {
                // The inner join to userinfo still drops view rows whose user has no userinfo
                // record.
                sql = " select v.COURSEID,v.UserID from "
                       + viewName
                       + " v inner join userinfo u on v.userid=u.userid ";
            }

            dbHelper.Fill(dt, sql);

            return dt;

        }
        /// <summary>
        /// 根据用户编号及当前用户系统角色得到课程列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <param name="flag">用户系统角色</param>
        /// <returns>课程列表</returns>
        public static List<COURSE> GetCourses(int userID, int flag)
        {
            // Lists the courses a user can reach through one view, with no subject or name filter.
            // flag 0 selects View_StudyCourseUser and any other value selects
            // View_AdminCourseUser. The left join keeps courses whose key subject is missing, and
            // KeySubjectName is then empty.
            List<COURSE> userCourse = new List<COURSE>();

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();

            string sql = "select c.COURSEID,c.CreateID,c.SUBJECTSENSITIVE,c.NAME,c.DESCRIPTION,c.KEYSUBJECTID,c.CourseCode,s.Name as KeySubjectName "
                        + " from Course c left join Subject s on c.KeySubjectID=s.subjectid "
                        + " where 1=1 ";

            string viewName = "View_AdminCourseUser";
            if (flag == 0)
            {
                viewName = "View_StudyCourseUser";
            }
            sql += " and c.courseid in (select courseid from " + viewName + " where userid=@userID)";

            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("userID", userID));

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();
                course.CourseID = Convert.ToInt32(dr["CourseID"]);
                course.Subjectsensitive = Convert.ToInt32(dr["Subjectsensitive"]);
                course.Name = dr["Name"].ToString();
                course.Description = DBUtil.DB2Value(dr["Description"], "").ToString();
                course.KeySubjectName = DBUtil.DB2Value(dr["KeySubjectName"], "").ToString();
                course.CourseCode = dr["CourseCode"].ToString();
                course.KeySubjectID = Convert.ToInt32(dr["KeySubjectID"]);
                course.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                userCourse.Add(course);
            }

            return userCourse;
        }

        /// <summary>
        /// 根据科目编号以及用户编号获取试题数大于0的课程列表
        /// </summary>
        /// <param name="subID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesCountByUserID(int userID, int subID, bool istrue)
        {
            // Returns the user's courses from View_CourseUser, each with ProblemCount set from a
            // correlated count. The count is the number of PROBLEMSCONTENTS links attached to that
            // course's CONTENT rows with level 0.
            Logger.Log(Logger.LEVEL.INFO, "COURSEService.GetCoursesCountByUserID", "start");

            List<COURSE> userCourse = new List<COURSE>();

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "";
            // subID 0 means every course the user is linked to. Any other value, negative ones
            // included, takes the subject-filtered branch.
            if (subID == 0)
            {
                sql = "select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,CourseCode \n";
                // count(1) counts link rows, not distinct problems. A problem linked to two
                // top-level contents of the same course is counted twice.
                sql += " ,(select count(1) from content ct inner join problemscontents pc on ct.contentid=pc.contentid and ct.level=0 where ct.courseid=Course.courseid) as Count\n";
                sql += " from Course where 1=1 \n";

                string viewName = "View_CourseUser";
                sql += " and courseid in (select courseid from " + viewName + " where userid=@userID)";

                dbHelper.Fill(dt, sql, dbHelper.MakeParameters("userID", userID));
            }
            else
            {
                sql = "select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,CourseCode";
                sql += " ,(select count(1) from content ct inner join problemscontents pc on ct.contentid=pc.contentid and ct.level=0 where ct.courseid=Course.courseid) as Count\n";
                sql += " from Course where \n";

                if (istrue == true)
                {
                    // With istrue, a course matches through CoursesSubjects rows for subID or for
                    // -1, so courses linked to subject -1 appear for every subID.
                    sql += "CourseID IN (Select CourseID From CoursesSubjects where SubjectID =@subID or SubjectID=-1)  ";
                }
                else
                {
                    sql += "KEYSUBJECTID =@subID ";
                }

                string viewName = "View_CourseUser";
                sql += " and courseid in (select courseid from " + viewName + " where userid=@userID)";

                DbParameter[] parameters = new DbParameter[] { dbHelper.MakeInParam("subID", subID), dbHelper.MakeInParam("userID", userID) };

                dbHelper.Fill(dt, sql, parameters);
            }

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                // Indexes 0 to 5 follow the select list (COURSEID, SUBJECTSENSITIVE, NAME,
                // DESCRIPTION, KEYSUBJECTID, CourseCode). The same order is used in both branches,
                // so either SQL maps correctly.
                course.CourseID = Convert.ToInt32(dr[0]);
                course.Subjectsensitive = Convert.ToInt32(dr[1]);
                course.Name = dr[2].ToString();
                course.Description = DBUtil.DB2Value(dr[3], "").ToString();
                course.CourseCode = dr[5].ToString();
                course.KeySubjectID = Convert.ToInt32(dr["KeySubjectID"]);
                // Count cannot be NULL, because count(1) returns 0 for a course with no matching
                // rows.
                course.ProblemCount = Convert.ToInt32(dr["Count"]);

                userCourse.Add(course);
            }

            return userCourse;
        }

        /// <summary>
        /// Returns one DataTable row per course the user can study, with pricing from
        /// CoursePracticeSetting, enrollment dates from CoursesUsers filtered by status, and two
        /// counts computed per row.
        /// </summary>
        public static DataTable GetCoursesUsersByUserID(int userID, int status)
        {
            DataTable dt = new DataTable();

            IDBHelper dbHelper = DBUtil.GetInstance();

            // The role list is looked up first. It decides the join type before any SQL is built.
            List<int> roles = USERROLEService.GetRoles(userID);

            string leftJoin = string.Empty;
            // Only an Admin querying status 1 gets a left join. Courses without a matching
            // CoursesUsers row then still appear with NULL submitdate, StartDate, EndDate and
            // During. Every other case gets an inner join, which returns only rows that have a
            // matching enrollment.
            if (roles.Contains((int)ROLEINFO.ROLE.Admin) && status == 1)
            {
                leftJoin = "left";
            }
            else
            {
                leftJoin = "inner";
            }

            // CoursewareTotal counts distinct files filed under any CONTENT row of the course, so
            // the same file filed twice counts once.
            string coursewareTotalSql = ",(select count(distinct fileID) from ResourcesRecord rr inner join Content ct on rr.categoryid=ct.contentid where ct.courseID=c.courseID) as CoursewareTotal ";

            string resourceCountSql = ",(select count(1) as resourcecount from resourcesRecord rr ";
            resourceCountSql += " inner join CoursewareBrowseRecord cbr on rr.FILEID = cbr.FileID";
            resourceCountSql += " inner join content ct on ct.contentid = rr.CategoryID and ct.COURSEID = c.COURSEID";
            // resourcecount counts CoursewareBrowseRecord rows for this user on the course's
            // files, one per record. A file browsed three times counts three.
            resourceCountSql += " where UserID = (select UserID from USERINFO where UserID = @userID)) as resourcecount ";

            string sql = "select c.COURSEID,c.NAME,cu.submitdate,cu.StartDate,cu.EndDate "
                            + ",cps.Price,cps.Points,cps.Deadline"
                            + ",cps.During,cps.ConsumeType,cu.LastConsumeTime,cu.During as UserDuring "
                                + coursewareTotalSql + resourceCountSql
                        + " from Course c "
                        + " left join CoursePracticeSetting cps on cps.courseid=c.courseid ";

            // userid and status sit in the ON clause, not in WHERE. Under the left join, rows for
            // other statuses or users then become NULL columns and do not remove the course.
            sql += " " + leftJoin + " join  CoursesUsers cu on c.COURSEID=cu.courseid and cu.userid=@userID and  cu.status=@status  ";

            sql += " where 1=1 ";

            string viewName = "View_StudyCourseUser";
            // Whatever the role, results are limited to courses in View_StudyCourseUser for this
            // user.
            sql += " and c.courseid in (select courseid from " + viewName + " where userid=@userID)";

            DbParameter[] parameters = new DbParameter[] { dbHelper.MakeInParam("userID", userID), dbHelper.MakeInParam("status", status) };

            dbHelper.Fill(dt, sql, parameters);

            return dt;
        }
        public static List<COURSE> GetCoursesByUserID(int userID)
        {
            // Resolves through GetCoursesByUserID(userID, 0) to the full overload with flag -1,
            // which queries the admin view.
            return GetCoursesByUserID(userID, 0);
        }
        public static List<COURSE> GetCoursesByUserID_Admin(int userID)
        {
            // Passes subID 0 and flag 1, so the result is every course in View_AdminCourseUser for
            // the user.
            return GetCoursesByUserID_Admin(userID, 0, 1);
        }
        public static List<COURSE> GetCoursesByUserID_Student(int userID)
        {
            // Passes subID 0 and flag 0, so the result is every course in View_StudyCourseUser for
            // the user.
            return GetCoursesByUserID_Student(userID, 0, 0);
        }

        /// <summary>
        /// 获取用户群组可以访问的课程编号列表
        /// </summary>
        /// <param name="userID">用户编号</param>
        /// <returns></returns>
        public static List<int> GetGroupCoursesByUserID(int userID)
        {
            // Returns course IDs reachable through the user's groups. A CoursesGroups row with
            // courseid -1 matches every course, so such a group grants all courses.
            string sql = "Select c.COURSEID from Course c,GroupUser gu,CoursesGroups cg ";
            // The comma joins with no DISTINCT return a course once for each matching group-link
            // row. Example: a user in two groups that both list course 8 gets 8 twice.
            sql += " where ((c.Courseid = cg.Courseid or cg.courseid = -1) and (gu.Groupid =cg.Groupid) and (gu.Userid = @userID))";

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<int> courseIDs = new List<int>();

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("userID", userID));

            foreach (DataRow dr in dt.Rows)
            {
                courseIDs.Add(Convert.ToInt32(dr[0]));
            }

            return courseIDs;
        }


        /// <summary>
        /// subID of 0 or less returns every course. A positive subID returns courses linked in
        /// CoursesSubjects to that subject or to -1.
        /// </summary>
        public static List<COURSE> GetCoursesBySubID(int subID)
        {
            string sql = "";

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (subID <= 0)
            {
                sql = "Select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,CreateID from Course";
                dbHelper.Fill(dt, sql);
            }
            else
            {
                sql = "Select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,CreateID from Course where CourseID IN (Select CourseID From CoursesSubjects where SubjectID =@subid or SubjectID=-1)";
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("subid", subID));
            }

            List<COURSE> courses = new List<COURSE>();
            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                // Positional reads follow the select order (COURSEID, SUBJECTSENSITIVE, NAME,
                // DESCRIPTION, KEYSUBJECTID, CreateID). Both SQL variants list them identically.
                course.CourseID = Convert.ToInt32(dr[0]);
                course.Subjectsensitive = Convert.ToInt32(dr[1]);
                course.Name = dr[2].ToString();
                course.Description = DBUtil.DB2Value(dr[3], "").ToString();
                course.KeySubjectID = Convert.ToInt32(dr[4]);
                course.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[5], 0));
                courses.Add(course);
            }
            return courses;
        }


        /// <summary>
        /// Lists courses for a subject while leaving out the IDs in courseIDs, a comma-separated
        /// string. An empty or null courseIDs excludes nothing.
        /// </summary>
        public static List<COURSE> GetCoursesBySubID(int subID, string courseIDs)
        {
            string sql = "";

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Only exactly 0 means all subjects. Negative values take the subject branch and match
            // KEYSUBJECTID or CoursesSubjects rows with that value.
            if (subID == 0)
            {
                sql = "Select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID,COURSECODE from Course ";

                if (!string.IsNullOrEmpty(courseIDs))
                {
                    // The comma-separated IDs pass through DALUtil.CheckIntArray and are then
                    // spliced into the NOT IN list as text, not bound as parameters.
                    sql += " where CourseID not in (" + DALUtil.CheckIntArray(courseIDs) + ")";
                }
                dbHelper.Fill(dt, sql);
            }
            else
            {
                // The two selects are combined with UNION, which removes duplicates, so a course
                // whose key subject is subID and which is also linked in CoursesSubjects appears
                // once. DESCRIPTION is converted to nvarchar(300) so the union can compare rows,
                // which cuts descriptions to 300 characters in this branch.
                sql += " select COURSEID,CourseCode, KEYSUBJECTID, SUBJECTSENSITIVE,NAME,CreateID,convert(nvarchar(300),DESCRIPTION) DESCRIPTION from COURSE where KEYSUBJECTID = @subid " + (string.IsNullOrEmpty(courseIDs) ? "" : " and CourseID not in (" + DALUtil.CheckIntArray(courseIDs) + ")");
                sql += " union select COURSEID,CourseCode, KEYSUBJECTID, SUBJECTSENSITIVE,NAME,CreateID,convert(nvarchar(300),DESCRIPTION) DESCRIPTION from COURSE where COURSEID in (select COURSEID from COURSESSUBJECTS where SUBJECTID = @subid)";
                if (!string.IsNullOrEmpty(courseIDs))
                {
                    // The exclusion is applied to each half of the union separately. This line
                    // covers the CoursesSubjects half, and the same text was added inline for the
                    // key-subject half.
                    sql += " and CourseID not in (" + DALUtil.CheckIntArray(courseIDs) + ")";
                }
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("subid", subID));
            }

            List<COURSE> courses = new List<COURSE>();
            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                course.CourseID = Convert.ToInt32(dr["COURSEID"]);
                course.Subjectsensitive = Convert.ToInt32(dr["SUBJECTSENSITIVE"]);
                course.Name = dr["NAME"].ToString();
                course.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                course.KeySubjectID = Convert.ToInt32(dr["KEYSUBJECTID"]);
                // COURSECODE is looked up by name, so the differing case and column order between
                // the two branches do not matter.
                course.CourseCode = DBUtil.DB2Value(dr["COURSECODE"], "").ToString();

                courses.Add(course);
            }
            return courses;
        }


        /// <summary>
        /// Lists courses not yet assigned to groupID, optionally narrowed by subject, for picking
        /// courses to add to a group.
        /// </summary>
        public static List<COURSE> GetCoursesBySubID(int subID, int groupID)
        {
            string sql = "";

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (subID == 0)
            {
                sql = "Select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID from Course ";
                sql += " where CourseID not in (select CourseID from CoursesGroups where GroupID = @groupID)";


                dbHelper.Fill(dt, sql, dbHelper.MakeParameters("groupID", groupID));
            }
            else
            {
                // As in the single-argument overload, links to subject -1 make a course appear for
                // every positive subID.
                sql = "Select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID from Course where CourseID IN (Select CourseID From CoursesSubjects where SubjectID =@subid or SubjectID=-1)";
                sql += " and CourseID not in (select CourseID from CoursesGroups where GroupID = @groupID)";

                DbParameter[] parameters = new DbParameter[] { dbHelper.MakeInParam("subid", subID), dbHelper.MakeInParam("groupID", groupID) };

                dbHelper.Fill(dt, sql, parameters);
            }

            List<COURSE> courses = new List<COURSE>();
            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                course.CourseID = Convert.ToInt32(dr[0]);
                course.Subjectsensitive = Convert.ToInt32(dr[1]);
                course.Name = dr[2].ToString();
                course.Description = DBUtil.DB2Value(dr[3], "").ToString();
                course.KeySubjectID = Convert.ToInt32(dr[4]);

                courses.Add(course);
            }
            return courses;
        }

        /// <summary>
        /// The counterpart of the previous method: returns only courses already linked to groupID
        /// in CoursesGroups.
        /// </summary>
        public static List<COURSE> GetCoursesByGroupID(int groupID)
        {
            string sql = "";

            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();

            sql = "Select COURSEID,SUBJECTSENSITIVE,NAME,DESCRIPTION,KEYSUBJECTID from Course ";
            sql += " where CourseID in (select CourseID from CoursesGroups where GroupID = @groupID)";


            dbHelper.Fill(dt, sql, dbHelper.MakeParameters("groupID", groupID));

            List<COURSE> courses = new List<COURSE>();
            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                course.CourseID = Convert.ToInt32(dr[0]);
                course.Subjectsensitive = Convert.ToInt32(dr[1]);
                course.Name = dr[2].ToString();
                course.Description = DBUtil.DB2Value(dr[3], "").ToString();
                course.KeySubjectID = Convert.ToInt32(dr[4]);

                courses.Add(course);
            }
            return courses;
        }


        /// <summary>
        /// Returns the course name, or null when the ID does not exist. A NULL name comes back as
        /// an empty string, because DBNull.ToString() is empty.
        /// </summary>
        public static string GetCourseName(int courseID)
        {
            string sql = "select [name] from course where courseid = @courseid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("courseid", courseID)))
            {
                if (dr.Read())
                {
                    string bValue = dr[0].ToString();

                    dr.Close();

                    dr.Dispose();

                    return bValue;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();

                    return null;
                }
            }
        }


        /// <summary>
        /// 根据课程编号得到试题作者列表
        /// </summary>
        /// <param name="courseIDs">课程编号，多个用逗号“,”分隔</param>
        /// <returns></returns>
        public static List<USERINFO> GetProblemAuthorUserByCourseID(string courseIDs)
        {
            // Takes comma-separated course IDs and returns each distinct user who created a
            // problem in those courses, ordered by UserID.
            string sql = "if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#courseProblem_temp')) drop table #courseProblem_temp ";

            // SELECT INTO fills the session-local temp table with one row per creator, since GROUP
            // BY collapses repeats. The existence check before it drops any leftover copy from
            // earlier on the same connection.
            sql += " select p.CreateID as userID INTO #courseProblem_temp from COURSE c";
            sql += " inner join CONTENT ct on c.courseid=ct.courseid";
            sql += " inner join PROBLEMSCONTENTS pc on pc.CONTENTID=ct.CONTENTID ";
            sql += " inner join problem p on p.PROBLEMID = pc.PROBLEMID";
            // p.CreateID>0 leaves out problems with no positive creator ID.
            sql += " where c.COURSEID in (" + DALUtil.CheckIntArray(courseIDs) + ") and p.CreateID>0 GROUP BY p.CreateID ";

            // This final select is the only statement in the batch that returns rows, so it is the
            // result Fill loads.
            sql += " select u.UserID,u.NAME,u.CHINESENAME  from USERINFO u";
            sql += " inner join #courseProblem_temp p on p.userid=u.userid   order by u.UserID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);

            List<USERINFO> users = new List<USERINFO>();
            foreach (DataRow dr in dt.Rows)
            {
                USERINFO user = new USERINFO();

                user.UserID = Convert.ToInt32(dr["UserID"]);
                user.Name = dr["Name"].ToString();
                user.ChineseName = dr["CHINESENAME"].ToString();

                users.Add(user);
            }
            return users;
        }


        /// <summary>
        /// Finds the course owning a content item through a subquery. An unknown contentid yields
        /// no row and returns null. The subquery must return at most one courseid.
        /// </summary>
        public static string GetCourseNameByContentID(int conid)
        {
            string sql = "select [name] from course where courseid = (select courseid from content where contentid =@conid)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("conid", conid)))
            {
                if (dr.Read())
                {
                    string bValue = dr[0].ToString();

                    dr.Close();
                    dr.Dispose();

                    return bValue;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();

                    return null;
                }
            }
        }

        /// <summary>
        /// Like GetCourse but keyed by the numeric ID, with no locked filter, so locked courses are
        /// also returned. Returns null when the ID does not exist.
        /// </summary>
        public static COURSE GetCourseById(int courseid)
        {
            string sql = "select COURSEID,SUBJECTSENSITIVE,CourseCode, CONTENTHIERARCHY,NAME,DESCRIPTION,LASTUPDATED,KEYSUBJECTID,CreateID,Revision,SN from COURSE where COURSEID=@COURSEID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("COURSEID", courseid)))
            {
                if (dr.Read())
                {
                    COURSE course = new COURSE();

                    course.CourseID = Convert.ToInt32(dr["CourseID"]);
                    course.Subjectsensitive = Convert.ToInt32(dr["SUBJECTSENSITIVE"]);
                    course.Contenthieyarchy = dr["CONTENTHIERARCHY"].ToString();
                    course.Name = dr["NAME"].ToString();
                    course.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                    course.Lastupdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                    course.KeySubjectID = Convert.ToInt32(dr["KEYSUBJECTID"]);
                    course.CourseCode = DBUtil.DB2Value(dr["CourseCode"], "").ToString();
                    course.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                    course.Revision = Convert.ToInt32(DBUtil.DB2Value(dr["Revision"], 0));
                    course.SN = DBUtil.DB2Value(dr["SN"], "").ToString();
                    dr.Close();
                    dr.Dispose();

                    return course;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
            }
        }


        /// <summary>
        /// Reads only the hierarchy XML, without building a COURSE. Returns null when the course is
        /// missing and an empty string when the column is NULL.
        /// </summary>
        public static string GetContentHierarchy(int courseid)
        {
            string sql = "select CONTENTHIERARCHY from COURSE where COURSEID=@COURSEID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("COURSEID", courseid)))
            {
                if (dr.Read())
                {
                    String contentHierarchy = dr[0].ToString();
                    dr.Close();
                    dr.Dispose();
                    return contentHierarchy;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }

            }

        }

        /// <summary>
        /// 课程是否包含自建课程
        /// </summary>
        /// <param name="courseids"></param>
        /// <returns></returns>
        public static bool GetContainSelfBuildCourse(string courseids)
        {
            // Returns true if any of the listed courses has a positive CreateID. The ID list
            // passes through DALUtil.CheckIntArray and is embedded into the SQL text.
            string sql = "select top 1 COURSEID from COURSE where COURSEID in (" + DALUtil.CheckIntArray(courseids) + ") and CreateID>0";

            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql))
            {
                if (dr.Read())
                {
                    string bValue = dr[0].ToString();

                    dr.Close();
                    dr.Dispose();

                    return true;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();

                    return false;
                }
            }
        }

        /// <summary>
        /// Returns 0 when no course has this exact name. top 1 with no ORDER BY means that when
        /// names repeat, which ID comes back is up to the database.
        /// </summary>
        public static int GetCourseIDByName(string courseName)
        {
            string sql = "select top 1 CourseID from COURSE where name=@name";

            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("name", courseName)))
            {
                if (dr.Read())
                {
                    int bValue = Convert.ToInt32(dr[0]);
                    dr.Close();

                    dr.Dispose();

                    return bValue;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }

        /// <summary>
        /// 根据课程代码得到课程编号
        /// </summary>
        /// <param name="courseCode">课程代码</param>
        /// <returns>课程编号</returns>
        public static int GetCourseIDByCourseCode(string courseCode)
        {
            // As with GetCourseIDByName, 0 means not found, and duplicate codes return an
            // unordered first match.
            string sql = "select top 1 CourseID from COURSE where coursecode=@courseCode";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("courseCode", courseCode)))
            {
                if (dr.Read())
                {
                    int id = Convert.ToInt32(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return id;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }
        /// <summary>
        /// Returns true when another course already has this name. The id argument excludes the
        /// course being edited and must be numeric when not empty.
        /// </summary>
        [Obsolete]
        public static bool CheckCourseNameExist(string name, string id)
        {
            string sql = "select CourseID,Name from COURSE where NAME = @name";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            if (string.IsNullOrEmpty(id))
            {
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("name", name));
            }
            else
            {
                sql += " and COURSEID <>@ID";
                dbHelper.Fill(dt, sql, dbHelper.MakeInParam("name", name), dbHelper.MakeInParam("ID", Convert.ToInt32(id)));

            }

            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Inserts a course and returns its new identity value, also storing it in course.CourseID.
        /// The database sets Created to getdate() and SN to newid(), so neither is read from the
        /// object.
        /// </summary>
        public static int AddCourse(COURSE course)
        {
            string sql = "insert into COURSE (KEYSUBJECTID,SUBJECTSENSITIVE,MULTISUBJECT,CONTENTHIERARCHY,NAME,DESCRIPTION,CourseCode,CreateID,Created,BranchGroupID,SN) values (@KEYSUBJECTID,@SUBJECTSENSITIVE,@MULTISUBJECT,@CONTENTHIERARCHY,@NAME,@DESCRIPTION,@CourseCode,@CreateID,getdate(),@BranchGroupID,newid())";

            IDBHelper dbHelper = DBUtil.GetInstance();

            // Description, CreateID, CourseCode and BranchGroupID pass through DBUtil.GetNull
            // before binding. The other values, including CONTENTHIERARCHY, are bound as they are.
            DbParameter[] parameters ={
                                                dbHelper.MakeInParam("KEYSUBJECTID",course.KeySubjectID),
                                                dbHelper.MakeInParam("SUBJECTSENSITIVE",course.Subjectsensitive),
                                                dbHelper.MakeInParam("MULTISUBJECT",course.Multisubject),
                                                dbHelper.MakeInParam("CONTENTHIERARCHY",course.Contenthieyarchy),
                                                dbHelper.MakeInParam("NAME",course.Name),
                                                dbHelper.MakeInParam("DESCRIPTION",DBUtil.GetNull(course.Description)),
                                                dbHelper.MakeInParam("CreateID",DBUtil.GetNull(course.CreateID)),
                                                dbHelper.MakeInParam("CourseCode",DBUtil.GetNull(course.CourseCode)),
                                                dbHelper.MakeInParam("BranchGroupID",DBUtil.GetNull(course.BranchGroupID))
                        };

            // The appended SELECT @@IDENTITY runs in the same batch as the insert, so
            // ExecuteScalar returns the identity just generated.
            sql += " SELECT @@IDENTITY";

            int cid = Convert.ToInt32(dbHelper.ExecuteScalar(sql, parameters));

            course.CourseID = cid;

            return cid;
        }

        /// <summary>
        /// All deletion work is done by the stored procedure sp_drop_course. On failure the error
        /// is logged and rethrown, so the method either returns true or throws, and never returns
        /// false.
        /// </summary>
        public static bool DelCourse(int courseid)
        {
            try
            {
                string sql = "sp_drop_course";

                IDBHelper dbHelper = DBUtil.GetInstance();

                dbHelper.ExecuteProcedure(sql, dbHelper.MakeInParam("courseid", courseid));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "COURSEService", ex.Message + "\n" + ex.StackTrace);

                throw ex;
            }

        }

        /// <summary>
        /// Updates the editable columns and stamps LASTUPDATED with getdate(). CONTENTHIERARCHY,
        /// CreateID, BranchGroupID and SN are left as stored. Returns false when no row has the
        /// given CourseID.
        /// </summary>
        public static bool ModifyCourse(COURSE course)
        {
            string sql = "update COURSE set KEYSUBJECTID=@KEYSUBJECTID,SUBJECTSENSITIVE=@SUBJECTSENSITIVE,MULTISUBJECT=@MULTISUBJECT,NAME=@NAME,DESCRIPTION=@DESCRIPTION,courseCode = @courseCode,LASTUPDATED=getdate(),locked=@locked where COURSEID=@COURSEID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters ={
                                                        dbHelper.MakeInParam("COURSEID",course.CourseID),
                                                        dbHelper.MakeInParam("KEYSUBJECTID",course.KeySubjectID),
                                                        dbHelper.MakeInParam("SUBJECTSENSITIVE",course.Subjectsensitive),
                                                        dbHelper.MakeInParam("MULTISUBJECT",course.Multisubject),
                                            dbHelper.MakeInParam("courseCode",course.CourseCode),
                                                        dbHelper.MakeInParam("NAME",course.Name),
                                                        dbHelper.MakeInParam("DESCRIPTION",DBUtil.GetNull(course.Description)),
                                                         dbHelper.MakeInParam("locked",course.Locked)

                        };

            // A zero affected-row count means the course ID matched nothing.
            if (dbHelper.ExecuteNonQuery(sql, parameters) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 修改课程目录结构XML
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="newXml"></param>
        /// <returns></returns>
        public static bool ModifyCourseXml(int courseid, string newXml)
        {
            // Saves the hierarchy XML and then rewrites PARENTCONTENTID, LEVEL and SORT in CONTENT
            // to match it. The XML pass runs only after the COURSE row was actually updated.
            string sql = "update COURSE set CONTENTHIERARCHY=@CONTENTHIERARCHY where COURSEID=@COURSEID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters ={
                                                        dbHelper.MakeInParam("CONTENTHIERARCHY",newXml),
                                                        dbHelper.MakeInParam("COURSEID",courseid)
                                             };

            bool bRtn = dbHelper.ExecuteNonQuery(sql, parameters) > 0;

            if (bRtn)
            {
                //获取所有节点，刷新内容栏目表的父节点信息，层次level信息
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing XmlResolver keeps LoadXml from fetching external DTDs or entities that
                // the XML refers to.
                xmlDoc.XmlResolver = null;
                // LoadXml throws on malformed XML after the COURSE row has already been saved, so
                // the exception reaches the caller with the new XML stored.
                xmlDoc.LoadXml(newXml);

                XmlElement elRoot = xmlDoc.DocumentElement;
                // Direct children of the root are top-level contents: parent 0, level 0 and sort
                // equal to their position. Example: for root children with IDs 5 and 6, content 5
                // gets sort 0 and content 6 gets sort 1.
                int sort = 0;
                foreach (XmlNode childNode in elRoot.ChildNodes)
                {
                    // &= keeps walking the remaining nodes after an update affects no rows. The
                    // final result is false if any content ID was missing from CONTENT.
                    bRtn &= RefreshContentLevel(childNode, 0, 0, sort);
                    sort = sort + 1;
                }
                return bRtn;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 根据课程目录节点信息，刷新内容栏目表的父节点信息，层次level信息
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parentid"></param>
        /// <param name="iLevel"></param>
        private static bool RefreshContentLevel(XmlNode node, int parentid, int iLevel, int sort)
        {
            // Recursively updates one content and its subtree. Every node reached must carry an
            // integer ID attribute, because a node without Attributes or without ID throws.
            bool bRtn;

            // The XML ID attribute is taken to be the CONTENTID of the matching CONTENT row.
            // Convert.ToInt32 throws if it is not numeric.
            int iContentID = Convert.ToInt32(node.Attributes.GetNamedItem("ID").Value);
            string sql = "update CONTENT set PARENTCONTENTID=@PARENTCONTENTID,LEVEL=@LEVEL,SORT=@sort where CONTENTID=@CONTENTID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parameters ={
                                                        dbHelper.MakeInParam("PARENTCONTENTID",parentid),
                                                        dbHelper.MakeInParam("LEVEL",iLevel),
                                                        dbHelper.MakeInParam("CONTENTID",iContentID),
                                                        dbHelper.MakeInParam("sort",sort)
                                             };

            bRtn = dbHelper.ExecuteNonQuery(sql, parameters) > 0;

            // Children get this node's ID as parent, level + 1 and sort equal to their position
            // among siblings. Example: node 5 at level 0 with children 7 and 9 sets 7 to (parent
            // 5, level 1, sort 0) and 9 to (parent 5, level 1, sort 1).
            int index = 0;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                bRtn &= RefreshContentLevel(childNode, iContentID, iLevel + 1, index);
                index = index + 1;
            }

            return bRtn;
        }

        /// <summary>
        /// 调整课程栏目敏感性及关联科目
        /// </summary>
        /// <returns></returns>
        public static bool AdjustCourseRelationSubjects(int courseid, int oldSubjectSensitive,
                                                        int newSubjectSensitive, int oldKeySubjectID,
                                                        List<int> relation_SubjecIDs)
        {
            // Moves a course between subject-sensitivity states (0 = not sensitive, 1 = sensitive)
            // and replaces its linked subjects. Syllabus weights and PROBLEMSFEATURES values are
            // rewritten for each case. A pair other than 0/0, 0/1, 1/0 or 1/1 changes nothing and
            // commits.
            string sql = "";

            IDBHelper dbHelper = DBUtil.GetInstance();

            // The transaction is opened on this dbHelper instance. The SQL below runs through it,
            // and any exception leads to a rollback and a false return.
            dbHelper.BeginTransaction();
            try
            {
                //1.当课程栏目从不敏感>不敏感
                if (oldSubjectSensitive == 0 && newSubjectSensitive == 0)
                {
                    //CoursesSubjects
                    Cour_SubService.DelCourseSubjectsByCouID(courseid);

                    // Not sensitive to not sensitive only replaces the CoursesSubjects links.
                    // Syllabus rows and feature values stay as they are.
                    for (int i = 0; i < relation_SubjecIDs.Count; i++)
                    {
                        Cour_SubService.AddCourseSubjects(courseid, Convert.ToInt32(relation_SubjecIDs[i]));
                    }
                }
                //2.当课程栏目从不敏感>敏感
                else if (oldSubjectSensitive == 0 && newSubjectSensitive == 1)
                {
                    //SelfStudySyllabus
                    //1.记录所有课程章节下的每一个课件的默认权重
                    ArrayList conWeight = new System.Collections.ArrayList();
                    // conWeight is filled in the same order as contentIDs, so conWeight[i] is
                    // always the saved weight of contentIDs[i] in the rebuild loop below.
                    List<int> contentIDs = CONTENTService.GetIDsByCouID(courseid);
                    for (int i = 0; i < contentIDs.Count; i++)
                    {
                        // A content with no syllabus time gets weight 0. A stored time is parsed
                        // as float in the current culture.
                        string syllabusTime = SYSLLABUSService.GetTime(contentIDs[i]);
                        float weight = 0;
                        if (syllabusTime != null)
                            weight = float.Parse(SYSLLABUSService.GetTime(contentIDs[i]));
                        conWeight.Add(weight);

                        // Each content's syllabus rows are deleted right after its weight is
                        // saved, so the weight must be read first.
                        SYSLLABUSService.DelSyllabusByConID(contentIDs[i]);
                    }
                    //2.先删除后增加回课件权重
                    for (int i = 0; i < contentIDs.Count; i++)
                    {
                        // Sensitive syllabus rows are created once per content and related
                        // subject. Example: 3 contents and 2 subjects give 6 rows, each with its
                        // content's saved weight and Requirement 0.
                        for (int j = 0; j < relation_SubjecIDs.Count; j++)
                        {
                            SYSLLABUSService.AddSyllabus(new SYSLLABUS()
                            {
                                ContentID = contentIDs[i],
                                SubjectID = Convert.ToInt32(relation_SubjecIDs[j]),
                                Defaultweight = float.Parse(conWeight[i].ToString()),
                                Requirement = 0
                            });
                        }
                    }
                    //3.CoursesSubjects
                    Cour_SubService.DelCourseSubjectsByCouID(courseid);
                    for (int i = 0; i < relation_SubjecIDs.Count; i++)
                    {
                        Cour_SubService.AddCourseSubjects(courseid, Convert.ToInt32(relation_SubjecIDs[i]));
                    }
                    //调整课程栏目核心特征值
                    sql = @"insert into problemsfeatures (problemid,featureid,subjectid,value)
 select distinct pf.problemid,f.featureid ,s.subjectid,pf.value
 from problemsfeatures pf,problemscontents pc ,content ct ,course co,subject s,feature f
 where pf.problemid=pc.problemid and f.featureid=pf.featureid
 and pc.contentid=ct.contentid and ct.courseid=co.courseid
 and co.courseid=@courseid and f.subjectsensitive=1 and pf.subjectid=-1 and s.subjectid in (" + Nature.Common.Util.Join(relation_SubjecIDs) + ")";

                    dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("courseid", courseid));


                    // The shared -1 values are deleted only after the copy above, because the copy
                    // reads from them.
                    sql = @" delete from problemsfeatures 
 from problemsfeatures inner join problemscontents pc on problemsfeatures.problemid=pc.problemid
 inner join content ct on pc.contentid=ct.contentid inner join course co on ct.courseid=co.courseid
 inner join feature f on f.featureid= problemsfeatures.featureid
 where co.courseid=@courseid and f.subjectsensitive=1 and problemsfeatures.subjectid = -1";


                    dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("courseid", courseid));
                }
                //3.当课程栏目从敏感>不敏感
                else if (oldSubjectSensitive == 1 && newSubjectSensitive == 0)
                {
                    //SelfStudySyllabus
                    //1.记录所有课程章节下的每一个课件的默认权重
                    ArrayList conWeight = new System.Collections.ArrayList();
                    // As in the other branches, every content's weight is captured before its
                    // syllabus rows are deleted.
                    List<int> contentIDs = CONTENTService.GetIDsByCouID(courseid);
                    for (int i = 0; i < contentIDs.Count; i++)
                    {
                        string syllabusTime = SYSLLABUSService.GetTime(contentIDs[i]);
                        float weight = 0;
                        if (syllabusTime != null)
                            weight = float.Parse(SYSLLABUSService.GetTime(contentIDs[i]));
                        conWeight.Add(weight);

                        //先删除
                        SYSLLABUSService.DelSyllabusByConID(contentIDs[i]);
                    }

                    //2.先删除后增加回课件权重
                    for (int i = 0; i < contentIDs.Count; i++)
                    {
                        // In the non-sensitive state each content holds a single syllabus row
                        // under subject -1, whatever subjects are related.
                        SYSLLABUSService.AddSyllabus(new SYSLLABUS()
                        {
                            ContentID = contentIDs[i],
                            SubjectID = -1,
                            Defaultweight = float.Parse(conWeight[i].ToString()),
                            Requirement = 0
                        });
                    }
                    //3.CoursesSubjects
                    Cour_SubService.DelCourseSubjectsByCouID(courseid);
                    for (int i = 0; i < relation_SubjecIDs.Count; i++)
                    {
                        Cour_SubService.AddCourseSubjects(courseid, Convert.ToInt32(relation_SubjecIDs[i]));
                    }

                    //调整课程栏目核心特征值
                    sql = @"insert into problemsfeatures (problemid,featureid,subjectid,value)
 select distinct pf.problemid,f.featureid ,-1,pf.value
 from problemsfeatures pf,problemscontents pc ,content ct ,course co,feature f
 where pf.problemid=pc.problemid and f.featureid=pf.featureid 
 and pc.contentid=ct.contentid and ct.courseid=co.courseid
 and co.courseid=@courseid and f.subjectsensitive=1 and pf.subjectid=@keysubjectid";
                    // The old key subject is bound as @keysubjectid, so values stored under the
                    // course's previous key subject are the ones kept.
                    dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("courseid", courseid), dbHelper.MakeInParam("keysubjectid", oldKeySubjectID));

                    // After the copy, every subject-specific value of the course's sensitive
                    // features is removed, leaving only the -1 rows just inserted.
                    sql = @"delete from problemsfeatures
 from problemsfeatures inner join problemscontents pc on problemsfeatures.problemid=pc.problemid
 inner join content ct on pc.contentid=ct.contentid inner join course co on ct.courseid=co.courseid
 inner join feature f on f.featureid= problemsfeatures.featureid
 where co.courseid=@courseid and f.subjectsensitive=1 and problemsfeatures.subjectid <>-1";

                    dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("courseid", courseid));
                }
                //4.当课程栏目从敏感>敏感
                else if (oldSubjectSensitive == 1 && newSubjectSensitive == 1)
                {
                    //1.记录所有课程章节下的每一个课件的默认权重
                    ArrayList conWeight = new System.Collections.ArrayList();
                    // Sensitive to sensitive rebuilds syllabus rows for the new subject set with
                    // the saved weights, then works out which subjects were added and which were
                    // removed.
                    List<int> contentIDs = CONTENTService.GetIDsByCouID(courseid);
                    for (int i = 0; i < contentIDs.Count; i++)
                    {
                        string syllabusTime = SYSLLABUSService.GetTime(contentIDs[i]);
                        float weight = 0;
                        if (syllabusTime != null)
                            weight = float.Parse(SYSLLABUSService.GetTime(contentIDs[i]));
                        conWeight.Add(weight);

                        //先删除
                        SYSLLABUSService.DelSyllabusByConID(contentIDs[i]);
                    }
                    //2.先删除后增加回课件权重
                    for (int i = 0; i < contentIDs.Count; i++)
                    {
                        for (int j = 0; j < relation_SubjecIDs.Count; j++)
                        {
                            SYSLLABUSService.AddSyllabus(new SYSLLABUS()
                            {
                                ContentID = contentIDs[i],
                                SubjectID = Convert.ToInt32(relation_SubjecIDs[j]),
                                Defaultweight = float.Parse(conWeight[i].ToString()),
                                Requirement = 0
                            });
                        }
                    }
                    //3.CoursesSubjects
                    List<int> oldRelationSubjctids = new List<int>();
                    // The old links must be read before DelCourseSubjectsByCouID below removes
                    // them, or the add and remove sets could not be computed.
                    sql = "select subjectid from CoursesSubjects where CourseID=@courseid";

                    DataTable dt = new DataTable();
                    dbHelper.Fill(dt, sql, dbHelper.MakeInParam("courseid", courseid));
                    foreach (DataRow dr in dt.Rows)
                    {
                        oldRelationSubjctids.Add(Convert.ToInt32(dr[0]));
                    }
                    Cour_SubService.DelCourseSubjectsByCouID(courseid);//删除原课程下的所有科目
                    for (int i = 0; i < relation_SubjecIDs.Count; i++)
                    {
                        Cour_SubService.AddCourseSubjects(courseid, Convert.ToInt32(relation_SubjecIDs[i]));
                    }

                    // addSubjectIDs holds new subjects absent from the old links. deleteSubjectIDs
                    // starts as every old subject and loses any that is still related. Example:
                    // old {2, 3} and new {3, 4} give add {4} and delete {2}, and subject 3 keeps
                    // its feature values.
                    List<int> addSubjectIDs = new List<int>();//要添加的subject的
                    List<int> deleteSubjectIDs = new List<int>(oldRelationSubjctids);//要删除的subject的
                    foreach (int courseRelationSubjecID in relation_SubjecIDs)
                    {
                        if (!oldRelationSubjctids.Contains(courseRelationSubjecID))//修改前课程没有的subjectid则添加
                        {
                            addSubjectIDs.Add(courseRelationSubjecID);
                        }
                    }

                    foreach (int courseRelationSubjecID in relation_SubjecIDs)
                    {
                        if (deleteSubjectIDs.Contains(courseRelationSubjecID))
                        {
                            deleteSubjectIDs.Remove(courseRelationSubjecID);
                        }
                    }


                    if (addSubjectIDs.Count > 0)//添加新增的科目的核心特征
                    {
                        // New subjects get a copy of the values stored under the old key subject,
                        // not under -1 or the other related subjects.
                        sql = @"insert into problemsfeatures (problemid,featureid,subjectid,value)
 select distinct pf.problemid,f.featureid ,s.subjectid,pf.value
 from problemsfeatures pf,problemscontents pc ,content ct ,course co,subject s,feature f
 where pf.problemid=pc.problemid and f.featureid=pf.featureid
 and pc.contentid=ct.contentid and ct.courseid=co.courseid
 and co.courseid=@courseid and f.subjectsensitive=1 and pf.subjectid=@keysubjectid and s.subjectid in (" + Nature.Common.Util.Join(addSubjectIDs) + ")";

                        dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("courseid", courseid), dbHelper.MakeInParam("keysubjectid", oldKeySubjectID));
                    }

                    if (deleteSubjectIDs.Count > 0)//删除取消关系的科目的核心特征
                    {
                        // Only subjects whose link was removed lose their sensitive feature
                        // values. Subjects kept in the new set are untouched.
                        sql = @" delete from problemsfeatures 
 from problemsfeatures inner join problemscontents pc on problemsfeatures.problemid=pc.problemid
 inner join content ct on pc.contentid=ct.contentid inner join course co on ct.courseid=co.courseid
 inner join feature f on f.featureid= problemsfeatures.featureid
 where co.courseid=@courseid and f.subjectsensitive=1 and problemsfeatures.subjectid in (" + Nature.Common.Util.Join(deleteSubjectIDs) + ")";


                        dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("courseid", courseid));
                    }
                }
                // Commit happens only after the selected branch completes without an exception.
                dbHelper.CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                // The error is logged, the transaction is rolled back and the caller receives
                // false, so exceptions from this method never reach the caller.
                Logger.Log(Logger.LEVEL.ERROR, "COURSEService.AdjustCourseRelationSubjects", e.Message + "\n" + e.StackTrace);
                dbHelper.RollbackTransaction();
                return false;
            }

        }

        /// <summary>
        /// 插入特征默认值
        /// </summary>
        /// <param name="courseid"></param>
        /// <param name="featureid"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool InsertFeatureDefaltValues(int courseid, int featureid, double defaultValue)
        {
            // Gives featureid the same default value for every problem in the course under every
            // subject linked in CoursesSubjects. A course with no linked subjects inserts nothing.
            // Errors are logged and return false.
            try
            {
                // The join yields one row per problem link and subject, and DISTINCT collapses
                // problems linked through several contents. Example: 4 problems and 2 linked
                // subjects insert 8 rows.
                string sql = @"insert into PROBLEMSFEATURES (ProblemID,FeatureID,SubjectID,Value)
select distinct pc.ProblemID,@featureid,cs.SubjectID,@defaultvalue 
from problemscontents pc ,content ct ,course co,coursessubjects cs
where pc.contentid=ct.contentid and ct.courseid=co.courseid
and cs.courseid=co.courseid and co.courseid=@courseid";

                IDBHelper dbHelper = DBUtil.GetInstance();

                DbParameter[] parameters ={
                                                            dbHelper.MakeInParam("courseid",courseid),
                                                            dbHelper.MakeInParam("featureid",featureid),
                                                            dbHelper.MakeInParam("defaultvalue",defaultValue)       
                    
                                 };
                dbHelper.ExecuteNonQuery(sql, parameters);

                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "COURSEService.InsertFeatureDefaultValues", "异常：" + e.Message + e.StackTrace);
                return false;
            }
        }


        public static bool DeleteFeatureValues(int courseid, int featureid)
        {
            try
            {
                // Deletes the course's values for featureid under every subject. Rows whose
                // feature has system = 1 are excluded, so system features keep their values even
                // when that featureid is passed.
                string sql = @"delete from pf from problemsfeatures pf,problemscontents pc,content c , feature f
 where pf.problemid=pc.problemid and pc.contentid=c.contentid and c.courseid=@courseid and f.featureid=pf.featureid and f.system<>1 and pf.featureid=@featureid";

                IDBHelper dbHelper = DBUtil.GetInstance();

                DbParameter[] parameters ={
                                                            dbHelper.MakeInParam("courseid",courseid),
                                                            dbHelper.MakeInParam("featureid",featureid)                  
                    
                                 };
                // Returns true once the statement runs, even when no rows matched. Only an
                // exception gives false.
                dbHelper.ExecuteNonQuery(sql, parameters);

                return true;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LEVEL.ERROR, "COURSEService.DeleteFeatureValues", "异常:" + e.Message + e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 根据课程编号，得到课程集合
        /// </summary>
        /// <param name="courseids">以逗号“,”分隔</param>
        /// <returns></returns>
        public static List<COURSE> GetCoursesByIDs(string courseids)
        {
            // Takes comma-separated course IDs, run through DALUtil.CheckIntArray and embedded in
            // the IN list. Only ID, code, sensitivity, name and description are mapped.
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "Select COURSEID,CourseCode,SUBJECTSENSITIVE,NAME,DESCRIPTION from Course ";

            sql += " where CourseID in (" + DALUtil.CheckIntArray(courseids) + ")";
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            List<COURSE> courses = new List<COURSE>();
            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();

                course.CourseID = Convert.ToInt32(dr["COURSEID"]);
                course.Subjectsensitive = Convert.ToInt32(dr["SUBJECTSENSITIVE"]);
                course.Name = dr["NAME"].ToString();
                course.CourseCode = DBUtil.DB2Value(dr["CourseCode"], "").ToString();
                course.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                courses.Add(course);
            }
            return courses;
        }
        /// <summary>
        /// Returns CourseExt.DefaultPaperDesign, or an empty string when the course has no
        /// CourseExt row. A NULL value also comes back as an empty string, since Convert.ToString
        /// turns DBNull into an empty string.
        /// </summary>
        public static string GetCourseDefaultPaperDesign(int courseID)
        {
            string sql = "select DefaultPaperDesign from CourseExt  where courseID=@courseID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("courseID", courseID)))
            {
                if (dr.Read())
                {
                    string bValue = Convert.ToString(dr[0]);
                    dr.Close();
                    dr.Dispose();
                    return bValue;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return string.Empty;
                }
            }

        }

        /// <summary>
        /// Returns the Second total stored in CourseTrial for the user, or 0 when the user has no
        /// row yet.
        /// </summary>
        public static int GetCourseUseTime(int userID)
        {
            string sql = "select Second from CourseTrial  where userID=@userID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("userID", userID)))
            {
                if (dr.Read())
                {
                    int rtnValue = Convert.ToInt32(dr["Second"]);
                    dr.Close();
                    dr.Dispose();
                    return rtnValue;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return 0;
                }
            }
        }

        public static bool updateCourseUseTime(int userID, int Second)
        {
            // The IF covers only the next statement, the insert, because there is no BEGIN/END.
            // The update statement after it runs on every call.
            string sql = @" if not exists (select * from CourseTrial where userID=@userID)" + Environment.NewLine;

            sql += @" insert into CourseTrial (userID,Second) values (@userID,@Second)";
            // Second+= adds the argument to the stored total in place, so each call adds to the
            // existing value rather than replacing it.
            sql += @" update CourseTrial set Second+=@Second where userID=@userID ";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] p ={ dbHelper.MakeInParam("userID",userID)
                                            ,dbHelper.MakeInParam("Second",Second)  };

            // The affected-row count covers both statements of the batch as the helper reports it,
            // and true is returned whenever it is above zero.
            if (dbHelper.ExecuteNonQuery(sql, p) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
