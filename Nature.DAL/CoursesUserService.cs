/*
 * Reads and writes the CoursesUsers table, which links a user to a course with an admin flag, a
 * study flag, an approval status and dates. Each method that touches the database gets a helper
 * from DBUtil.GetInstance, builds its SQL text, and then either fills a DataTable or runs a
 * non-query. The class has no fields, so calls share no state. Granting uses an if-not-exists
 * insert-or-update, so the first grant creates the pair row and later grants only set a flag.
 * Revoking clears a flag and keeps the row, the Del methods remove rows, and the paged lists skip
 * rows with TOP/NOT IN ordered by userid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using Nature.Model;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// Contains only static methods, so callers use it without creating an instance.
    /// </summary>
    public class CoursesUserService
    {
        //获取所有的课程分配表
        [Obsolete]
        public static List<CoursesUsers> GetCoursesUsers()
        {
            // Columns are read by position, so the select order must stay UserID, CourseID, Role
            // to match row[0] to row[2]; Role ends up in RoleID, and a NULL in any of the three
            // makes Convert.ToInt32 throw.
            string strSql = "select UserID,CourseID,Role from CoursesUsers";
            IDBHelper db = DBUtil.GetInstance();
            List<CoursesUsers> courseslist = new List<CoursesUsers>();
            DataTable table = new DataTable();

            db.Fill(table, strSql);
            foreach (DataRow row in table.Rows)
            {
                CoursesUsers courses = new CoursesUsers();
                courses.UserID = Convert.ToInt32(row[0]);
                courses.CourseID = Convert.ToInt32(row[1]);
                courses.RoleID = Convert.ToInt32(row[2]);
                courseslist.Add(courses);
            }
            return courseslist;
        }

        public static DataTable GetAllCoursesUsers()
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable table=new DataTable();
            // Returns the raw table, so NULL flags, status or dates reach the caller as DBNull
            // rather than being converted.
            string strSql = "select UserID,CourseID,[Role],[Status],[StartDate],[EndDate],AdminFlag,StudyFlag from CoursesUsers";
            
            db.Fill(table, strSql);
            return table;
        }

        [Obsolete]
        public static List<int> GetCoursesByuserID(int userID)
        {
            // Returns one entry per matching row, in whatever order the database gives, with no
            // sorting and no de-duplication.
            string strSql = "select CourseID from CoursesUsers where " + 
                            " UserID=@userID" ;
            IDBHelper db = DBUtil.GetInstance();
            List<int> courseIDList = new List<int>();
            DataTable table = new DataTable();
            db.Fill(table, strSql, db.MakeParameters("userID", userID));
            foreach (DataRow row in table.Rows)
            {
                courseIDList.Add(Convert.ToInt32(row[0]));
            }
            return courseIDList;
        }

        [Obsolete]
        public static List<int> GetUsersBycourseID(int courseID)
        {
            // Same shape as GetCoursesByuserID, with the filter on the course instead of the user.
            string strSql = "select UserID from CoursesUsers where CourseID = @CourseID";
            IDBHelper db = DBUtil.GetInstance();
            List<int> userIDList = new List<int>();
            DataTable table = new DataTable();
            db.Fill(table, strSql, db.MakeParameters("CourseID", courseID));
            foreach (DataRow row in table.Rows)
            {
                userIDList.Add(Convert.ToInt32(row[0]));
            }
            return userIDList; 
        }

        [Obsolete]
        public static List<CoursesUsers> GetCourseUserByCourseIDs(string CourseIDs)
        {
            // Finds users who have a row for every listed course. Each ID gets its own alias cuN
            // joined to userinfo, and the WHERE ties each alias to its course. For example, "3,7"
            // gives the joins cu3 and cu7 and the WHERE text cu3.courseID=3 and cu7.courseID=7.
            CourseIDs = DALUtil.CheckIntArray(CourseIDs);
            string[] courseIDArray = CourseIDs.Split(',');
            string strsql = "select u.userid from userinfo u  ";
            for (int i = 0; i < courseIDArray.Length; i++)
            {
                strsql += " inner join coursesusers cu" + courseIDArray[i].Trim() + " on u.userid=cu" + courseIDArray[i].Trim() + ".userid ";
            }
            strsql += "where ";
            // The first, middle and last branches only decide where " and " goes: every term
            // except the last is followed by it, and a single ID gets no " and " at all.
            for (int i = 0; i < courseIDArray.Length; i++)
            {
                if (i == 0)
                {
                    if (courseIDArray.Length > 1)
                    {
                        strsql += " cu" + courseIDArray[i].Trim() + ".courseID=" + courseIDArray[i].Trim() + " and ";
                    }
                    else
                    {
                        strsql += " cu" + courseIDArray[i].Trim() + ".courseID=" + courseIDArray[i].Trim();
                    }
                }
                else if (i == courseIDArray.Length - 1)
                {
                    strsql += " cu" + courseIDArray[i].Trim() + ".courseID=" + courseIDArray[i].Trim();
                }
                else
                {
                    strsql += " cu" + courseIDArray[i].Trim() + ".courseID=" + courseIDArray[i].Trim()+" and ";
                }
            }
           
            IDBHelper db = DBUtil.GetInstance();
            List<CoursesUsers> userIDList = new List<CoursesUsers>();
            DataTable ds = new DataTable();
          
            db.Fill(ds, strsql);

            // Only UserID is set on each returned object, so CourseID and RoleID keep their
            // default values.
            foreach (DataRow row in ds.Rows)
            {
                CoursesUsers courseusers = new CoursesUsers();
                courseusers.UserID = Convert.ToInt32(row[0]);
                userIDList.Add(courseusers);
            }
            return userIDList;
        }

        public static bool DeleteUserCourseList(int userID, int flag)
        {
            string strsql = string.Empty;
            #region sql语句
            // flag picks which column is cleared on all of the user's course rows: a positive
            // value clears AdminFlag, 0 clears StudyFlag, -1 clears both, and any value below -1
            // leaves strsql empty.
            if (flag > 0)
            {
                //角色
                strsql = "update CoursesUsers set AdminFlag=0 where userid=@userID";
            }
            else if (flag == 0)
            {
                strsql = "update CoursesUsers set StudyFlag=0 where userid=@userID";
            }
            else if(flag==-1)
            {
                strsql = "update CoursesUsers set AdminFlag=0,StudyFlag=0 where userid=@userID";
            }
            #endregion
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parmsSearch ={db.MakeInParam("UserID",userID)
                                      };
            // Returns true when at least one row changed, and false for a user with no
            // CoursesUsers rows.
            return Convert.ToBoolean(db.ExecuteNonQuery(strsql,parmsSearch));
        }

        public static bool AddUserCourseList(int userID, string courseIDs, int flag)
        {
            string strsql = string.Empty;
            int affectedRows = 0;
            // The SQL text is appended to on every pass and never reset. The n-th execution
            // therefore runs n copies of the upsert, all against the current CourseID, and affectedRows holds
            // only the row count of the last execution. A flag below -1 adds nothing and runs an
            // empty batch.
            string[] couserIDList = courseIDs.Split(',');
            #region sql语句
            foreach (string courseID in couserIDList)
            {
                if (flag > 0)
                {
                    strsql += "if not exists(select * from coursesusers where userid=@UserID and courseid=@CourseID  ) ";
                    strsql += " insert into CoursesUsers (UserID,CourseID,AdminFlag) values (@UserID,@CourseID,1) ";
                    strsql += " else update CoursesUsers set AdminFlag=1 where CourseID=@CourseID and UserID=@UserID ";
                }
                else if (flag == 0)
                {
                    strsql += "if not exists(select * from coursesusers where userid=@UserID and courseid=@CourseID ) ";
                    strsql += " insert into CoursesUsers (UserID,CourseID,StudyFlag) values (@UserID,@CourseID,1) ";
                    strsql += " else update CoursesUsers set StudyFlag=1 where CourseID=@CourseID and UserID=@UserID ";
                }
                else if (flag == -1)
                {
                    strsql += "if not exists(select * from coursesusers where userid=@UserID and courseid=@CourseID ) ";
                    strsql += " insert into CoursesUsers (UserID,CourseID,AdminFlag,StudyFlag) values (@UserID,@CourseID,1,1) ";
                    strsql += " else update CoursesUsers set AdminFlag=1,StudyFlag=1 where CourseID=@CourseID and UserID=@UserID ";
                }
                // Each course ID is bound as a string parameter exactly as split, with no
                // trimming.
                IDBHelper db = DBUtil.GetInstance();
                DbParameter[] parmsSearch ={db.MakeInParam("UserID",userID),
                                          db.MakeInParam("CourseID",courseID)
                                          };
                affectedRows = db.ExecuteNonQuery(strsql, parmsSearch);
            }
            #endregion
            return Convert.ToBoolean(affectedRows);
        }

        //获取课程下学员的信息
        [Obsolete]
        public static System.Data.DataTable GetCourseStudentTable(int courseID, Dictionary<string, string> para)
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // A student is a user with StudyFlag=1 either directly in CoursesUsers or through a
            // group linked in CoursesGroups with StudyFlag=1. The union removes duplicates, so a
            // user reachable both ways is listed once.
            string strsql = "select u.userid,u.name as username,u.chinesename,u.usercode from Userinfo u ";
            string sql_courses = " and u.userid in " + Environment.NewLine +
                                 "(select userid from coursesusers where StudyFlag=1 and courseid=@courseid " + Environment.NewLine +
                                 " union select userid from groupuser gu inner join coursesgroups cg on gu.groupid=cg.groupid where cg.StudyFlag=1 and cg.courseid=@courseid)";
            string sqlcase = string.Empty;
            // GetSQLSearchUserWhere returns the extra filter text and, through sqlcase, text that
            // is placed right after the FROM clause; both are inserted unchanged.
            string condition = USERService.GetSQLSearchUserWhere(para, out sqlcase);
            // "where 1=1" lets every later fragment start with " and " whether or not the search
            // added anything.
            strsql = strsql + sqlcase + " where 1=1 " + sql_courses + condition + " order by u.name ";
            db.Fill(dt, strsql, db.MakeInParam("courseid", courseID));
            return dt;
        }

        /// <summary>
        /// 返回待审核的课程名单列表
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="branchGroupID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetSelCoureAudit(int courseID,int start,int limit,int branchGroupID,out int count)
        {
            // A limit of 0 leaves out TOP, so every pending row after the skip is returned; a
            // limit of 10 gives "select top 10 ...".
            string strsql = "select " + (limit == 0 ? "" : "top " + limit) + " u.userid,u.name,u.chinesename,u.usercode,cs.submitdate from coursesusers cs  ";
            strsql += " inner join userinfo u on cs.userid=u.userid where 1=1 ";
            // Pending means status=0 with a non-null submitdate, which is the state
            // AuthorizeCourseUser writes and the userIDs overload of ModifyCourseUser ends by
            // setting status to 1.
            string sqlCondition = " and cs.courseid=@courseid and status=0 and cs.submitdate is not null";

            if (branchGroupID > 0)
            {
                // branchGroupID is an int, so it is appended as digits; the trailing newline only
                // separates the fragment.
                sqlCondition += " and u.BranchGroupID= " + branchGroupID + "\n";
            }
            strsql += sqlCondition;

            if (start > 0)
            {
                // Paging skips the first `start` rows by userid: with start=20 and limit=10 this
                // returns rows 21 to 30 in userid order. The skip subquery carries the branch
                // filter, so when branchGroupID > 0 the skipped ids come from the same branch.
                strsql += " and u.userid not in (select top " + start + " u.userid from coursesusers cs inner join userinfo u on cs.userid=u.userid where 1=1 " + sqlCondition + " order by u.userid) ";
            }
            strsql += " order by u.userid";
            // The count also applies branchGroupID, so it totals pending rows over the same set
            // as the page.
            string strsqlCount = " select count(*) from coursesusers cs inner join userinfo u on cs.userid=u.userid where 1=1 " + sqlCondition;
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, strsql, db.MakeInParam("courseid", courseID));
            count = Convert.ToInt32(db.ExecuteScalar(strsqlCount, db.MakeInParam("courseid", courseID)));
            return dt;
        }

        public static bool AddCourseUser(int userID, int courseID,int flag)
        {
            string strSql = string.Empty;
            // A positive flag sets AdminFlag, and any other value, negatives included, sets
            // StudyFlag; unlike AddUserCourseList there is no case that sets both.
            if (flag > 0)
            {
                strSql += "if not exists(select * from coursesusers where userid=@UserID and courseid=@CourseID  ) ";
                strSql += " insert into CoursesUsers (UserID,CourseID,AdminFlag) values (@UserID,@CourseID,1) ";
                strSql += " else update CoursesUsers set AdminFlag=1 where CourseID=@CourseID and UserID=@UserID ";
            }
            else
            {
                strSql += "if not exists(select * from coursesusers where userid=@UserID and courseid=@CourseID ) ";
                strSql += " insert into CoursesUsers (UserID,CourseID,StudyFlag) values (@UserID,@CourseID,1) ";
                strSql += " else update CoursesUsers set StudyFlag=1 where CourseID=@CourseID and UserID=@UserID ";
            }
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parmsSearch ={db.MakeInParam("UserID",userID),
                                      db.MakeInParam("CourseID", courseID)
                                      };

            // The result is true when the batch reports a nonzero row count.
            return Convert.ToBoolean(db.ExecuteNonQuery(strSql, parmsSearch));
        }

        public static bool AuthorizeCourseUser(int userID, int courseID)
        {
            string strSql = string.Empty;
            // Puts the pair into the pending state that GetSelCoureAudit lists: StudyFlag=1,
            // status 0 and submitdate set to the current time, for a new row and for an existing
            // one alike.
            strSql += "if not exists(select * from coursesusers where userid=@UserID and courseid=@CourseID ) ";
            strSql += " insert into CoursesUsers (UserID,CourseID,StudyFlag,Status,submitdate) values (@UserID,@CourseID,1,0,getdate()) ";
            strSql += " else update CoursesUsers set StudyFlag=1,[status]=0,submitdate=getdate() where CourseID=@CourseID and UserID=@UserID ";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parmsSearch ={db.MakeInParam("UserID",      userID),
                                      db.MakeInParam("CourseID",      courseID),
                                      db.MakeInParam("Status",        0),
                                      db.MakeInParam("submitdate",DateTime.Now)
                                      };

            return Convert.ToBoolean(db.ExecuteNonQuery(strSql, parmsSearch));
        }

        /// <summary>
        /// 获取指定用户可访问课程列表
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static List<CoursesUsers> GetAuthorizeCourse_Student(int userID)
        {
            // Only direct rows in CoursesUsers with StudyFlag=1 are read; access granted through
            // CoursesGroups is not looked at here.
            string sql = "select UserID,CourseID,Role from CoursesUsers where UserID=@UserID and StudyFlag=1";
            IDBHelper db = DBUtil.GetInstance();
            List<CoursesUsers> coursesList = new List<CoursesUsers>();
            DataTable table = new DataTable();
            db.Fill(table, sql, db.MakeInParam("UserID", userID));
            foreach (DataRow row in table.Rows)
            {
                CoursesUsers courses = new CoursesUsers();
                // Columns are read by name here, so the select order does not matter.
                courses.UserID = Convert.ToInt32(row["UserID"]);
                courses.CourseID = Convert.ToInt32(row["CourseID"]);
                coursesList.Add(courses);
            }
            return coursesList;
        }

        /// <summary>
        /// 撤消课程授权
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="courseID">课程ID</param>
        /// <param name="adminFlag">权限</param>
        /// <returns></returns>
        public static bool ModifyCourseUser(int userID, int courseID, int adminFlag)
        {
            string strsql = string.Empty;
            // A positive adminFlag clears AdminFlag, and any other value clears StudyFlag; the row
            // stays, so status and dates survive.
            if (adminFlag > 0)
            {
                strsql = " update CoursesUsers set AdminFlag=0 where CourseID = @courseID and userID=@userID";
            }
            else
            {
                strsql = " update CoursesUsers set StudyFlag=0 where CourseID = @courseID and userID=@userID";
            }
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parms = { db.MakeInParam("CourseID", courseID),
                                  db.MakeInParam("userID", userID)};
            // Returns false when the pair has no row, which also covers an unknown user or course.
            if (db.ExecuteNonQuery(strsql, parms) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 修改课程学习权限
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static bool ModifyCourseStudyUser(int courseID,int branchGroupID)
        {
            // Withdraws study access for the course in one batch of two updates, one over direct
            // user rows and one over group links.
            string condition = string.Empty;
            if (branchGroupID > 0)
            {
                // With branchGroupID > 0, only users of that branch lose direct access. The same
                // user filter is reused inside the group subquery, so only groups matched through
                // it are changed.
                condition = " and userid in (select UserID from USERINFO where BranchGroupID=" + branchGroupID+")";
            }
            string strsql = " update CoursesUsers set StudyFlag=0 where CourseID = @courseID "+condition;
            strsql += " update CoursesGroups set StudyFlag=0 where CourseID = @courseID  ";
            if (branchGroupID > 0)
            {
                 strsql+=" and GroupID in(select gu.groupID from coursesgroups cg inner join groupuser gu on cg.groupid=gu.groupid where cg.courseid=@CourseID "+condition+")";
            }
            IDBHelper db = DBUtil.GetInstance();
            // Returns true when the helper reports a positive row count for the whole batch.
            if (db.ExecuteNonQuery(strsql, db.MakeInParam("CourseID", courseID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool DelCourseUser(int userID, int courseID)
        {
            // Removes the row entirely, flags, status and dates included, unlike ModifyCourseUser,
            // which only clears a flag.
            string strsql = "delete from CoursesUsers where UserID = @userID and CourseID = @courseID";
            IDBHelper db = DBUtil.GetInstance();
            DbParameter[] parms = { db.MakeInParam("userID", userID),
                                  db.MakeInParam("courseID", courseID)};
            if (db.ExecuteNonQuery(strsql, parms) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool DelCourseUserByuserID(int userID)
        {
            // Deletes every course row of the user and returns false when there were none.
            string strsql = "delete from CoursesUsers  where UserID = @userID";
            IDBHelper db = DBUtil.GetInstance();
            if (db.ExecuteNonQuery(strsql, db.MakeParameters("userID", userID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool DelCourseUserBycourseID(int courseID)
        {
            // Deletes every user row of the course and returns false when there were none.
            string strsql = "delete from CoursesUsers  where CourseID = @courseID";
            IDBHelper db = DBUtil.GetInstance();
            if (db.ExecuteNonQuery(strsql, db.MakeParameters("courseID", courseID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool ModifyCourseUser(int courseID, string userIDs)
        {
            // Approves the listed users for the course by setting status 1 and CheckDate, which
            // drops them out of GetSelCoureAudit's status=0 list. The user list goes through
            // DALUtil.CheckIntArray into the IN clause, while courseID is bound as a parameter.
            string strsql = " update coursesusers  set status=1,CheckDate=getdate() where userid in(" + DALUtil.CheckIntArray(userIDs) + ") and courseid=@courseID ";
            IDBHelper db = DBUtil.GetInstance();
            if (db.ExecuteNonQuery(strsql, db.MakeParameters("courseID", courseID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        public static List<USERINFO> GetUnAuthorizedCoursesUsers(int courseID, Dictionary<string, string> searchParams, int start, int limit, out int count ,int flag)
        {
            string strsqlcount = "select count(1) from Userinfo u ";
            // TOP is always emitted, so a limit of 0 returns no rows here, unlike
            // GetSelCoureAudit.
            string strsql = "select  top " + limit + " u.UserID,u.Name,u.UserCode,u.ChineseName from Userinfo u  ";

            string strsqlcase = string.Empty;
            string condition = USERService.GetSQLSearchUserWhere(searchParams, out strsqlcase);
            string strsqlTBpros = string.Empty;
            // A positive flag tests AdminFlag=1 and any other value tests StudyFlag=1. A user
            // whose row for the course has that flag at 0 still counts as unauthorized.
            if (flag > 0)
            {
                strsqlTBpros = " and AdminFlag=1 ";
            }
            else
            {
                strsqlTBpros = " and StudyFlag=1 ";
            }
            // A courseID of 0 drops the not-exists filter, so every user matching the search is
            // listed and @courseid never appears in the SQL.
            if (courseID != 0)
            {
                condition = condition + " and not exists(select userid from CoursesUsers where ((courseid=@courseid ) " + strsqlTBpros + ") and userid=u.userid)\n";
            }
            strsql = strsql + strsqlcase + " where 1=1 " + condition;
            // The skip subquery is always added, and a start of 0 gives TOP 0, which skips
            // nothing. With start=40 and limit=20 the page holds users 41 to 60 in userid order.
            strsql += "\n and u.userid not in (select top " + start + " u.userid from userinfo u " + strsqlcase + " where 1=1 " + condition + " order by u.userid)";
            strsql += "\n order by u.userid";
            // The count uses the same extra FROM text and condition but no paging, so it gives the
            // total behind all pages.
            strsqlcount = strsqlcount + strsqlcase + " where 1=1 " + condition;

            IDBHelper db = DBUtil.GetInstance();

            object countResult = 0;
            // @courseid is bound only when the SQL refers to it, which matches the branch at
            // courseID != 0.
            if (courseID != 0)
            {
                countResult = db.ExecuteScalar(strsqlcount, db.MakeInParam("courseid", courseID));
            }
            else
            {
                countResult = db.ExecuteScalar(strsqlcount);
            }
            count = Convert.ToInt32(countResult);
            List<USERINFO> liuserinfo = new List<USERINFO>();
            DataTable table = new DataTable();
            if (courseID != 0)
            {
                db.Fill(table, strsql, db.MakeInParam("courseid", courseID));
            }
            else
            {
                db.Fill(table, strsql);

            }
            foreach (DataRow row in table.Rows)
            {
                USERINFO user = new USERINFO();
                // Columns are read by name; the lowercase keys match the selected UserCode and
                // ChineseName columns.
                user.UserID = Convert.ToInt32(row["UserID"]);
                user.Name = row["Name"].ToString();
                user.UserCode = row["usercode"].ToString();
                user.ChineseName = row["chinesename"].ToString();
                liuserinfo.Add(user);
            }
            return liuserinfo;
        }
        public static List<USERINFO> GetUnAuthorizedCoursesUsers(Dictionary<string, string> searchParams, int start, int limit, out int count, int flag)
        {
            // courseID 0 turns off the course filter, so this pages over all users that match the
            // search.
            return GetUnAuthorizedCoursesUsers(0, searchParams, start, limit, out count, flag);
        }

        /// <summary>
        /// 分段取用户列表
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedCoursesUsersList(Dictionary<string, string> searchParams)
        {
            // Delegates with courseID 0, so only the search filter and the locked check apply.
            return GetUnAuthorizedCoursesUsersList(0, searchParams);
        }

        /// <summary>
        /// 分段取课程内用户列表
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedCoursesUsersList(int courseID, Dictionary<string, string> searchParams)
        {
            // Returns every matching user ID with no paging, ordered by userid.
            string strsql = "select  u.UserID from Userinfo u  ";

            string strsqlcase = string.Empty;
            string condition = USERService.GetSQLSearchUserWhere(searchParams, out strsqlcase);
            string strsqlTBpros = string.Empty;


            string strufrole = string.Empty;
            object ufrole = string.Empty;
            // An AdminFlag key takes priority over StudyFlag. The key's value is bound as @ufrole,
            // so for example "StudyFlag"="1" with courseID 5 excludes users whose row for course 5
            // has StudyFlag=1. With neither key, any user who has a row for the course is
            // excluded.
            if (searchParams.ContainsKey("AdminFlag"))
            {
                strufrole = " and AdminFlag=@ufrole";
                // The ?? only matters when the dictionary holds a null value, in which case DBNull
                // is bound instead.
                ufrole = (object)searchParams["AdminFlag"] ?? DBNull.Value;
            }
            else if (searchParams.ContainsKey("StudyFlag"))
            {
                strufrole = " and StudyFlag=@ufrole";
                ufrole = (object)searchParams["StudyFlag"] ?? DBNull.Value;
            }

            if (courseID != 0)
            {
                condition = condition + " and not exists(select userid from CoursesUsers where (courseid=@courseid) and userid=u.userid " + strufrole + ")\n";
            }
            // The locked=0 filter applies whether or not a course is given.
            condition = condition + " and u.locked=0 ";
            strsql = strsql + strsqlcase + " where 1=1 " + condition;
            strsql += "\n order by u.userid";

            IDBHelper db = DBUtil.GetInstance();

            List<int> userIDs = new List<int>();
            DataTable table = new DataTable();
            // With courseID 0 no parameters are bound, which matches SQL that then refers to
            // neither @courseid nor @ufrole.
            if (courseID != 0)
            {
                DbParameter[] parms = { db.MakeInParam("courseid", courseID),
                                      db.MakeInParam("ufrole", ufrole)};
                db.Fill(table, strsql, parms);
            }
            else
            {
                db.Fill(table, strsql);
            }
            foreach (DataRow row in table.Rows)
            {
                userIDs.Add(Convert.ToInt32(row["UserID"]));
            }
            return userIDs;
        }
    }
}
