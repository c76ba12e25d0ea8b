/*
 * Reads and writes the CoursesGroups link table, which ties course IDs to group IDs and carries
 * per-link AdminFlag and StudyFlag columns. Every method gets a helper from DBUtil.GetInstance and
 * runs one statement. Read methods map DataTable rows into lists of ids or model objects, and
 * write methods turn the affected-row count into a bool. The flag-taking Add methods set one of
 * the two flags to 1, creating the link row if needed. ModifyCourseGroupByCourseID sets a flag
 * back to 0, while the Del methods remove rows outright. No state is kept between calls, so the
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.Common;
using System.Data.Common;
using System.Data;
using Nature.DAL.Util;
namespace Nature.DAL
{
   public class CourseGroupService
    {
        /// <summary>
        /// Returns every link as a COURSEGROUP with only GroupID and CourseID filled. Columns are
        /// read by position, so the select list order must match dr[0] and dr[1].
        /// </summary>
        [Obsolete]
        public static List<COURSEGROUP> GetAllCourseGroups()
        {

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<COURSEGROUP> courseGroupList = new List<COURSEGROUP>();
            string sql = "select GroupID,CourseID from CoursesGroups";

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                COURSEGROUP courseGroup = new COURSEGROUP();
                courseGroup.GroupID = Convert.ToInt32(dr[0]);
                courseGroup.CourseID = Convert.ToInt32(dr[1]);
                courseGroupList.Add(courseGroup);
            }
            return courseGroupList;
        }
        /// <summary>
        /// Returns the raw table with every link column, including Role, Status, both dates and
        /// both flags. No mapping or null handling is done here; the caller reads the columns
        /// itself.
        /// </summary>
        public static DataTable GetAllCoursesGroups() {
            IDBHelper dbHelper = DBUtil.GetInstance();

            DataTable dt = new DataTable();

            string sql = "select GroupID,CourseID,[Role],[Status],[StartDate],[EndDate],AdminFlag,StudyFlag from CoursesGroups";
            dbHelper.Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// Lists the course IDs linked to one group. An unknown group yields an empty list rather
        /// than null.
        /// </summary>
        public static List<int> GetCoursesByGroupID(int groupID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "select CourseID from CoursesGroups where GroupID = @groupID";
            List<int> courseIDList = new List<int>();

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeParameters("groupID", groupID));
            foreach (DataRow dr in dt.Rows)
            {
                courseIDList.Add(Convert.ToInt32(dr[0]));
            }
            return courseIDList;
        }
        /// <summary>
        /// The same lookup from the other side: the group IDs linked to one course, or an empty
        /// list when there are none.
        /// </summary>
        public static List<int> GetGroupsByCourseID(int courseID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "select GroupID from CoursesGroups where CourseID = @courseID";
            List<int> groupIDList = new List<int>();

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, dbHelper.MakeParameters("courseID", courseID));
            foreach (DataRow dr in dt.Rows)
            {
                groupIDList.Add(Convert.ToInt32(dr[0]));
            }
            return groupIDList;
        }
        /// <summary>
        /// Finds the groups linked to every course in a comma-separated id list. Only links whose
        /// AdminFlag (flag &gt; 0) or StudyFlag (otherwise) is 1 are kept. Only GroupID is set on
        /// each returned COURSEGROUP.
        /// </summary>
        [Obsolete]
        public static List<COURSEGROUP> GetCourseGroupsByCourseIDs(string CourseIDs, int flag)
        {

            string strAnd = string.Empty;
            // The list passes through DALUtil.CheckIntArray before splitting. Each trimmed id is
            // then written straight into both a table alias and a comparison value.
            CourseIDs = DALUtil.CheckIntArray(CourseIDs);
            string[] courseIDList = CourseIDs.Split(new char[] { ',' });
            string strSql = "select gi.groupID from groupinfo gi ";
            //加入inner join
            for (int i = 0; i < courseIDList.Length; i++)
            {
                // Each id gets its own alias cgN joined to groupinfo, so a group survives only if
                // it has a link row for every listed course. For example, ids 3 and 5 give the
                // aliases cg3 and cg5.
                strSql = strSql + " inner join coursesgroups cg" + courseIDList[i].Trim() + " on gi.groupid=cg" + courseIDList[i].Trim() + ".groupid ";
            }
            // The where clause is built from per-course fragments. For ids "3,5" and flag 1 it
            // becomes roughly "cg3.courseID=3 and cg3.AdminFlag = 1 and cg5.courseID=5 and
            // cg5.AdminFlag = 1".
            strSql = strSql + "where ";
            for (int i = 0; i < courseIDList.Length; i++)
            {
                // strAnd records whether the course fragment just written already ends in "and".
                // The first fragment ends in "and" only when more ids follow, the last fragment
                // never does, and middle fragments both start and end with "and".
                if (i == 0)
                {
                    if (courseIDList.Length > 1)
                    {
                        strSql = strSql + " cg" + courseIDList[i].Trim() + ".courseID=" + courseIDList[i].Trim() + " and ";
                        strAnd = " and";
                    }
                    else
                    {
                        strSql = strSql + " cg" + courseIDList[i].Trim() + ".courseID=" + courseIDList[i].Trim();
                        strAnd = "";
                    }
                }
                else if (i == (courseIDList.Length - 1))
                {
                    strSql = strSql + " and cg" + courseIDList[i].Trim() + ".courseID=" + courseIDList[i].Trim();
                    strAnd = "";
                }
                else
                {
                    strSql = strSql + " and cg" + courseIDList[i].Trim() + ".courseID=" + courseIDList[i].Trim() + " and ";
                    strAnd = " and";
                }

                // When the fragment did not end in "and", the flag test needs one prepended;
                // otherwise a space is enough. This keeps each course fragment joined to its own
                // flag test by exactly one "and".
                strSql = strSql + (string.IsNullOrEmpty(strAnd) ? " and " : " ");
                // flag > 0 tests admin links, and zero or a negative value tests study links.
                // AddCourseGroup and ModifyCourseGroupByCourseID use the same split.
                if (flag > 0)
                {
                    strSql = strSql + " cg" + courseIDList[i].Trim() + ".AdminFlag = 1";
                }
                else
                {
                    strSql = strSql + " cg" + courseIDList[i].Trim() + ".StudyFlag =1 ";
                }


            }

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<COURSEGROUP> courseGroupList = new List<COURSEGROUP>();

            DataTable dt = new DataTable();

            dbHelper.Fill(dt, strSql);

            foreach (DataRow dr in dt.Rows)
            {
                COURSEGROUP courseGroup = new COURSEGROUP();
                courseGroup.GroupID = Convert.ToInt32(dr[0]);
                courseGroupList.Add(courseGroup);
            }
            return courseGroupList;

        }
        //获取课程群的所有课程
        public static List<COURSE> GetCourseByGroupID(int groupID)
        {
            string sqlText = "";
            List<COURSE> courseList = new List<COURSE>();
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();

            // A CoursesGroups row with CourseID -1 matches every row in Course, so a group holding
            // such a row gets the whole catalogue. Otherwise only the directly linked courses are
            // returned.
            sqlText = "Select c.COURSEID,c.SUBJECTSENSITIVE,c.NAME,c.DESCRIPTION,c.KEYSUBJECTID " +
               "from Course c,CoursesGroups cg ";
            sqlText += " where (c.Courseid = cg.Courseid or cg.Courseid = -1) and cg.GroupID = @groupID";
            dbHelper.Fill(dt, sqlText, dbHelper.MakeParameters("groupID", groupID));

            foreach (DataRow dr in dt.Rows)
            {
                COURSE course = new COURSE();
                // Columns are read by position in select order. Convert.ToInt32 fails on a null
                // SUBJECTSENSITIVE or KEYSUBJECTID, so those columns must hold values, while a
                // null NAME or DESCRIPTION becomes an empty string through ToString.
                course.CourseID = Convert.ToInt32(dr[0]);
                course.Subjectsensitive = Convert.ToInt32(dr[1]);
                course.Name = dr[2].ToString();
                course.Description = dr[3].ToString();
                course.KeySubjectID = Convert.ToInt32(dr[4]);
                courseList.Add(course);
            }

            return courseList;

        }
        /// <summary>
        /// 增加管理员课程群
        /// </summary>
        public static bool AddCourseGroup_Admin(int groupID, int coureseID, bool isPractice, int flag)
        {
            // Forwards unchanged to AddCourseGroup. The flag argument, not this method's name,
            // decides whether AdminFlag or StudyFlag is set.
            return AddCourseGroup(groupID, coureseID, isPractice, flag);
        }
        /// <summary>
        /// 增加学员课程群
        /// </summary>
        public static bool AddCourseGroup_Student(int groupID, int coureseID, bool isPractice, int flag)
        {
            // Forwards the same way as AddCourseGroup_Admin, so passing flag 1 here sets
            // AdminFlag, not StudyFlag.
            return AddCourseGroup(groupID, coureseID, isPractice, flag);
        }
        /// <summary>
        /// Performs an upsert for one link. If the pair is absent, it inserts a row with the chosen
        /// flag at 1; otherwise it sets that flag to 1 on the existing row and leaves the other
        /// flag untouched. Returns true when at least one row is reported affected.
        /// </summary>
        public static bool AddCourseGroup(int groupID, int coureseID, bool isPractice, int flag)
        {
            string sql = string.Empty;
            if (flag > 0)
            {
                sql = sql + "if not exists (select courseid from CoursesGroups where CourseID=@CourseID and GroupID=@GroupID) ";
                sql = sql + " insert into CoursesGroups (GroupID,CourseID,AdminFlag) values (@GroupID,@CourseID,1) ";
                sql = sql + " else update CoursesGroups set AdminFlag=1 where CourseID=@CourseID and GroupID=@GroupID ";
            }
            else
            {
                sql = sql + "if not exists (select courseid from CoursesGroups where CourseID=@CourseID and GroupID=@GroupID ) ";
                sql = sql + " insert into CoursesGroups (GroupID,CourseID,StudyFlag) values (@GroupID,@CourseID,1) ";
                sql = sql + " else update CoursesGroups set StudyFlag=1 where CourseID=@CourseID and GroupID=@GroupID ";
            }

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parm = 
                 {
                    dbHelper.MakeInParam("GroupID",groupID),
                    dbHelper.MakeInParam("CourseID",coureseID)
                 };
            if (dbHelper.ExecuteNonQuery(sql, parm) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// A plain insert with no existence check and no flag values, unlike the four-argument
        /// overload, so both flags take whatever the table supplies.
        /// </summary>
        public static bool AddCourseGroup(int groupID, int coureseID)
        {
            string sql = "insert into CoursesGroups (GroupID,CourseID) values (@GroupID,@CourseID)";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parm = 
                 {
                    dbHelper.MakeInParam("GroupID",groupID),
                    dbHelper.MakeInParam("CourseID",coureseID)
                 };
            if (dbHelper.ExecuteNonQuery(sql, parm) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes one link entirely, both flags included. Returns false when no row matched the
        /// pair.
        /// </summary>
        public static bool DelCourseGroup(int groupID, int courseID)
        {
            string sql = "delete from CoursesGroups where GroupID = @GroupID and CourseID = @CourseID";

            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] parm = 
                 {
                    dbHelper.MakeInParam("GroupID",groupID),
                    dbHelper.MakeInParam("CourseID",courseID)
                 };
            if (dbHelper.ExecuteNonQuery(sql, parm) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every link of a group. A group with no links returns false even though nothing
        /// failed.
        /// </summary>
        public static bool DelCourseGroupByGroupID(int groupID)
        {
            string sql = "delete from CoursesGroups  where GroupID = @GroupID";

            IDBHelper dbHelper = DBUtil.GetInstance();


            if (dbHelper.ExecuteNonQuery(sql, dbHelper.MakeParameters("GroupID", groupID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes every link of a course, with the same false result when no rows were affected.
        /// </summary>
        public static bool DelCourseGroupByCourseID(int courseID)
        {
            string sql = "delete from CoursesGroups  where CourseID = @courseID";

            IDBHelper dbHelper = DBUtil.GetInstance();


            if (dbHelper.ExecuteNonQuery(sql, dbHelper.MakeParameters("courseID", courseID)) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Has the same effect as DelCourseGroup but takes courseID first and groupID second, so
        /// the argument order differs between the two methods.
        /// </summary>
        public static bool DelCourseGroupByCourseID(int courseID, int groupID)
        {
            string sql = " delete from CoursesGroups  where CourseID = @courseID and GroupID=@GroupID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] para ={
                dbHelper.MakeInParam("CourseID",courseID),
                dbHelper.MakeInParam("GroupID",groupID)
            };

            if (dbHelper.ExecuteNonQuery(sql, para) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Counterpart of AddCourseGroup: sets AdminFlag (flag &gt; 0) or StudyFlag (otherwise) to
        /// 0 for one link. The row and its other flag are kept. Returns false when the pair has no
        /// row.
        /// </summary>
        public static bool ModifyCourseGroupByCourseID(int courseID, int groupID,int flag)
        {
            string sql = string.Empty;

            if (flag > 0)
            {
                sql = " update CoursesGroups set AdminFlag=0 where CourseID = @courseID and GroupID=@GroupID";
            }
            else
            {
                sql = " update CoursesGroups set StudyFlag=0 where CourseID = @courseID and GroupID=@GroupID";
            }

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] para ={
                dbHelper.MakeInParam("CourseID",courseID),
                dbHelper.MakeInParam("GroupID",groupID)
            };

            if (dbHelper.ExecuteNonQuery(sql, para) > 0)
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
