/*
 * Imports students, teachers and course assignments from an external database, named by the Plugin
 * connection string entry, into the exam system's users, groups, roles, subjects and courses.
 * DoJob reloads the provider and connection string into static fields and runs SyncUserAndCourse
 * for the matching job name. The import runs three passes in order: students, then teachers, then
 * courses. The course pass links each course to a teacher account found by work number, which the
 * teacher pass has just created if it was missing. Counts are written to the current HTTP
 * response, so the job has to run inside a request.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using System.Configuration;
using Nature.DAL.Util;
using System.Data;
using Nature.Common;
using Nature.BLL;
using System.Data.Common;
using System.Web;
using Nature.DAL;

namespace Nature.Plugin
{
    public class ZALTATIAPlugin : IExamPlugin
    {
        /// <summary>
        /// Number of courses created in the current run. It is reset before the course pass and
        /// incremented by CreateCOURSE, and being static it is shared by all instances.
        /// </summary>
        public static int CourseCount = 0;
        public static int TotalCourseCount = 0;
        #region IExamPlugin 成员
        public static string ConnectionString = string.Empty;
        public static string ProviderName = string.Empty;
        public bool DoJob(string jobName, params object[] args)
        {
            ConnectionStringSettings css = ConfigurationManager.ConnectionStrings["Plugin"];
            if (css != null)
            {
                ConnectionString = css.ConnectionString;
                ProviderName = css.ProviderName;
            }

            if (jobName.Equals("SyncUserAndCourse"))
            {
                return SyncUserAndCourse(args);
            }
            return false;
        }
        #endregion

        bool SyncUserAndCourse(params object[] args)
        {
            // Logs the provider name at ERROR level so it appears in the log at any level setting.
            Logger.Log(Logger.LEVEL.ERROR, "DEBUG", ProviderName);
            IDBHelper helper = DBUtil.CreateInstance(ProviderName, ConnectionString);
            string sql = "select xh,xm,xb,dqszj,zymc,xy,xzb from myxuser.KS_STUDENTS where xh is not null";
            DataTable dtStudents = new DataTable();
            helper.Fill(dtStudents, sql);
            int totalStudent = 0;
            int newUserCount = 0;
            foreach (DataRow row in dtStudents.Rows)
            {
                string userCode = row["xh"].ToString();
                // Matches existing accounts by user code, which is the student number from xh.
                USERINFO user = USERManager.GetUserByUserCode(userCode);

                //不存在则创建账户
                if (user==null)
                {
                    // A new student gets the student number as login name, user code and initial
                    // password.
                    user = new USERINFO();
                    user.Name = userCode;
                    user.ChineseName = row["xm"].ToString();
                    user.UserCode = userCode;
                    user.Password = userCode;
                    user.UserID = USERManager.AddUser(user);
                    newUserCount++;
                }
                else
                {
                    // Existing students only get their display name refreshed from xm.
                    user.ChineseName = row["xm"].ToString();
                    USERManager.ModifyUser(user);
                }

                //将账户放入相应学校班级组中
                int classGroupID = GROUPINFOManager.FindAndCreateGroup("学生\\"+row["xy"].ToString()+"\\"+row["zymc"].ToString()+"\\"+row["xzb"].ToString());
                // All of the student's current group memberships are removed before the class
                // group is added, so a student who changed class is not left in the old group. The
                // class group's path is built from xy, zymc and xzb under the students root.
                GROUPUSERManager.DelGroupUserByUserID(user.UserID);
                GROUPUSERManager.AddGroupUser(classGroupID, user.UserID);
                // Role -1 is the same role KMPlugin.SyncUserList uses to pick users for the
                // exchange database.
                USERROLEManager.AddUserRole(user.UserID, -1);
                totalStudent++;
            }
            // HttpContext.Current must be set here, so running this job outside a web request
            // fails at this line.
            HttpContext.Current.Response.Write("共" + totalStudent + "学生，新建了" + newUserCount + "个学生账号。<br><br>");
            Logger.Log(Logger.LEVEL.ERROR, "", "共" + totalStudent + "学生，新建了" + newUserCount + "个学生账号。");

            //教师
            newUserCount = 0;
            int totalTeacherCount = 0;
            sql = "select gzh,xm,xb,bm from myxuser.KS_TEACHERS where gzh is not null";
            DataTable dtTeachers = new DataTable();
            helper.Fill(dtTeachers, sql);
            foreach (DataRow row in dtTeachers.Rows)
            {
                string userCode = row["gzh"].ToString();
                USERINFO user = USERManager.GetUserByUserCode(userCode);
                // Unlike students, existing teachers are not modified and keep their other groups;
                // only missing teachers are created, with the work number as name, code and
                // password.
                if (user == null)
                {
                    user = new USERINFO();
                    user.Name = userCode;
                    user.ChineseName = row["xm"].ToString();
                    user.UserCode = row["gzh"].ToString();
                    user.Password = row["gzh"].ToString();
                    user.UserID = USERManager.AddUser(user);
                    newUserCount++;
                }
                // Groups teachers by department bm under the teachers root and gives them role 1.
                int teacherGID = GROUPINFOManager.FindAndCreateGroup("教师\\" + row["bm"].ToString());
                GROUPUSERManager.AddGroupUser(teacherGID, user.UserID);
                USERROLEManager.AddUserRole(user.UserID, 1);
                totalTeacherCount++;
            }
            HttpContext.Current.Response.Write("共" + totalTeacherCount + "教师，新建了" + newUserCount + "个教师账号。");
            Logger.Log(Logger.LEVEL.ERROR, "", "共" + totalTeacherCount + "教师，新建了" + newUserCount + "个教师账号。");

            // Loaded once so CreateSUBJECT and CreateCOURSE can match in memory. They append what
            // they create, so later rows in the same run reuse it.
            List<COURSE> courses = COURSEManager.GetAllCourses();
            List<SUBJECT> subjects = SUBJECTManager.GetAllSubjects();
            CourseCount = 0;
            // Joins teaching tasks to teachers on both work number and name, so a task whose
            // teacher name differs from KS_TEACHERS is left out.
            sql = "select kcmc,kcdm,zydm,zymc,jszgh from myxuser.DV_JXRWB_CFB c inner join myxuser.KS_Teachers t on c.jszgh=t.gzh and c.jsxm=t.xm ";
            DataTable dtCourse = new DataTable();
            helper.Fill(dtCourse, sql);
            foreach (DataRow row in dtCourse.Rows)
            {
                string courseCode = row["kcdm"].ToString();
                string courseName = row["kcmc"].ToString();
                string subjectCode = row["zydm"].ToString();
                string subjectName = row["zymc"].ToString();
                SUBJECT subject = CreateSUBJECT(subjectName, subjectCode, subjects);
                COURSE course = CreateCOURSE(courseCode, courseName,subject,courses);
                int teacherID = USERManager.GetUserID(row["jszgh"].ToString());
                // Only a positive ID is linked as the course admin.
                if (teacherID > 0)
                {
                    CoursesUserManager.AddCourseUser_Admin(teacherID, course.CourseID);
                }
            }
            HttpContext.Current.Response.Write("新建了" + CourseCount + "个课程。");
            Logger.Log(Logger.LEVEL.ERROR, "", "新建了" + CourseCount + "个课程。");
            return true;
        }

        /// <summary>
        /// Returns the first course in the list with the same code. Otherwise it creates a new
        /// single-subject course under the given subject, counts it in CourseCount and appends it
        /// to the list. A course found by code keeps its existing name and subject.
        /// </summary>
        public COURSE CreateCOURSE(string courseCode,string courseName,SUBJECT subject,List<COURSE> courses)
        {

            foreach (COURSE c in courses)
            {
                if(c.CourseCode==courseCode)
                {
                    return c;
                }
            }
            COURSE course = new COURSE();
            course.CourseCode = courseCode;
            course.Name = courseName;
            course.KeySubjectID = subject.SubjectID;
            course.Subjectsensitive = 0;
            course.Multisubject = 0;
            course.CourseID = COURSEManager.AddCourse(course);
            CourseCount++;
            courses.Add(course);
            return course;
        }

        /// <summary>
        /// Matches by name rather than code, so two codes with the same name share one subject. A
        /// new subject stores the code in Description and is appended to the list for later rows.
        /// </summary>
        public SUBJECT CreateSUBJECT(string subjectName,string subjectCode,List<SUBJECT> subjects)
        {
            foreach (SUBJECT s in subjects)
            {
                if (s.Name == subjectName)
                {
                    return s;
                }
            }
            var subject = new SUBJECT();
            subject.Name = subjectName;
            subject.Description = subjectCode;//暂时使用查询编码来表示专业代码.
            subject.SubjectID = SUBJECTManager.AddSubject(subject);
            subjects.Add(subject);
            return subject;
        }
    }
}
