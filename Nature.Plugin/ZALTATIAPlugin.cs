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
            Logger.Log(Logger.LEVEL.ERROR, "DEBUG", ProviderName);
            IDBHelper helper = DBUtil.CreateInstance(ProviderName, ConnectionString);
            string sql = "select xh,xm,xb,dqszj,zymc,xy,xzb from myxuser.KS_STUDENTS where xh is not null";
            DataTable dtStudens = new DataTable();
            helper.Fill(dtStudens, sql);
            int totalStudent = 0;
            int newUserCount = 0;
            foreach (DataRow row in dtStudens.Rows)
            {
                string userCode = row["xh"].ToString();
                USERINFO u = USERManager.GetUserByUserCode(userCode);

                //不存在则创建账户
                if (u==null)
                {
                    u = new USERINFO();
                    u.Name = userCode;
                    u.ChineseName = row["xm"].ToString();
                    u.UserCode = userCode;
                    u.Password = userCode;
                    u.UserID = USERManager.AddUser(u);
                    newUserCount++;
                }
                else
                {
                    u.ChineseName = row["xm"].ToString();
                    USERManager.ModifyUser(u);
                }

                //将账户放入相应学校班级组中
                int gradeGID = GROUPINFOManager.FindAndCreateGroup("学生\\"+row["xy"].ToString()+"\\"+row["zymc"].ToString()+"\\"+row["xzb"].ToString());
                GROUPUSERManager.DelGroupUserByUserID(u.UserID);
                GROUPUSERManager.AddGroupUser(gradeGID, u.UserID);
                USERROLEManager.AddUserRole(u.UserID, -1);
                totalStudent++;
            }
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
                USERINFO u = USERManager.GetUserByUserCode(userCode);
                if (u == null)
                {
                    u = new USERINFO();
                    u.Name = userCode;
                    u.ChineseName = row["xm"].ToString();
                    u.UserCode = row["gzh"].ToString();
                    u.Password = row["gzh"].ToString();
                    u.UserID = USERManager.AddUser(u);
                    newUserCount++;
                }
                int teacherGID = GROUPINFOManager.FindAndCreateGroup("教师\\" + row["bm"].ToString());
                GROUPUSERManager.AddGroupUser(teacherGID, u.UserID);
                USERROLEManager.AddUserRole(u.UserID, 1);
                totalTeacherCount++;
            }
            HttpContext.Current.Response.Write("共" + totalTeacherCount + "教师，新建了" + newUserCount + "个教师账号。");
            Logger.Log(Logger.LEVEL.ERROR, "", "共" + totalTeacherCount + "教师，新建了" + newUserCount + "个教师账号。");

            List<COURSE> courses = COURSEManager.GetAllCourses();
            List<SUBJECT> subjects = SUBJECTManager.GetAllSubjects();
            CourseCount = 0;
            sql = "select kcmc,kcdm,zydm,zymc,jszgh from myxuser.DV_JXRWB_CFB c inner join myxuser.KS_Teachers t on c.jszgh=t.gzh and c.jsxm=t.xm ";
            DataTable dtCourse = new DataTable();
            helper.Fill(dtCourse, sql);
            foreach (DataRow row in dtCourse.Rows)
            {
                string courseCode = row["kcdm"].ToString();
                string courseName = row["kcmc"].ToString();
                string subjectCode = row["zydm"].ToString();
                string subjectName = row["zymc"].ToString();
                SUBJECT s = CreateSUBJECT(subjectName, subjectCode, subjects);
                COURSE c = CreateCOURSE(courseCode, courseName,s,courses);
                int teacherID = USERManager.GetUserID(row["jszgh"].ToString());
                if (teacherID > 0)
                {
                    CoursesUserManager.AddCourseUser_Admin(teacherID, c.CourseID);
                }
            }
            HttpContext.Current.Response.Write("新建了" + CourseCount + "个课程。");
            Logger.Log(Logger.LEVEL.ERROR, "", "新建了" + CourseCount + "个课程。");
            return true;
        }

        public COURSE CreateCOURSE(string courseCode,string courseName,SUBJECT s,List<COURSE> courses)
        {

            foreach (COURSE c in courses)
            {
                if(c.CourseCode==courseCode)
                {
                    return c;
                }
            }
            COURSE COURSE = new COURSE();
            COURSE.CourseCode = courseCode;
            COURSE.Name = courseName;
            COURSE.KeySubjectID = s.SubjectID;
            COURSE.Subjectsensitive = 0;
            COURSE.Multisubject = 0;
            int courseID = COURSEManager.AddCourse(COURSE);
            COURSE.CourseID = courseID;
            CourseCount++;
            courses.Add(COURSE);
            return COURSE;
        }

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
            var subjectID = SUBJECTManager.AddSubject(subject);
            subject.SubjectID = subjectID;
            subjects.Add(subject);
            return subject;
        }
    }
}
