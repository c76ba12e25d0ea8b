using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Nature.Common;
using Nature.DAL;
using Nature.Model;
namespace Nature.BLL
{
    /// <summary>
    /// Static wrapper over CoursesUserService for course membership rows. The admin flag decides
    /// whether a row is a manager or a student.
    /// </summary>
    public class CoursesUserManager
    {
        public static List<CoursesUsers> GetCoursesUsers()
        {
            return CoursesUserService.GetCoursesUsers();
        }

        /// <summary>
        /// 添加一条管理员用户课程记录
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static bool AddCourseUser_Admin(int userID, int courseID)
        {
            // Flag 1 marks the row as a course administrator. It is the same flag that
            // ModifyCourseUser accepts as adminFlag.
            return CoursesUserService.AddCourseUser(userID, courseID, (int)CourseRole.管理员);
        }

        /// <summary>
        /// 添加一条学生课程记录
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static bool AddCourseUser_Student(int userID, int courseID)
        {
            // Flag 0 marks the row as a student. An admin row and a student row differ only in
            // this value.
            return CoursesUserService.AddCourseUser(userID, courseID, (int)CourseRole.学生);
        }

        public static bool AuthorizeCourseUser(int userID, int courseID)
        {
            return CoursesUserService.AuthorizeCourseUser(userID, courseID);
        }

        /// <summary>
        /// 获取个人已授权课程列表
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <returns></returns>
        public static List<CoursesUsers> GetAuthorizeCourse_Student(int userID)
        {
            return CoursesUserService.GetAuthorizeCourse_Student(userID);
        }

        /// <summary>
        /// 获取课程未授权的学生列表
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="searchParams"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <param name="flag">区分是否选课转工号获取数据</param>
        /// <returns></returns>
        public static List<USERINFO> GetUnAuthorizedCoursesUsers(int courseID, Dictionary<string, string> searchParams, int start, int limit, out int count, int flag)
        {
            return CoursesUserService.GetUnAuthorizedCoursesUsers(courseID, searchParams, start, limit, out count, flag);
        }

        /// <summary>
        /// 不分课程时候的获取课程未授权的学生列表，供选课转工号使用
        /// </summary>
        /// <param name="searchParams"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static List<USERINFO> GetUnAuthorizedCoursesUsers(Dictionary<string, string> searchParams, int start, int limit, out int count, int flag)
        {
            return CoursesUserService.GetUnAuthorizedCoursesUsers(searchParams, start, limit, out count, flag);
        }

        /// <summary>
        /// 获取课程未授权的用户ID序列
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedCoursesUsersList(int courseID, Dictionary<string, string> searchParams)
        {
            return CoursesUserService.GetUnAuthorizedCoursesUsersList(courseID, searchParams);
        }


        /// <summary>
        /// 不分课程的获取用户ID序列
        /// </summary>
        /// <param name="searchParams"></param>
        /// <returns></returns>
        public static List<int> GetUnAuthorizedCoursesUsersList(Dictionary<string, string> searchParams)
        {
            return CoursesUserService.GetUnAuthorizedCoursesUsersList(searchParams);
        }

        /// <summary>
        /// 获取课程未授审核列表
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static DataTable GetSelCoureAudit(int courseID, int start, int limit,int branchGroupID,out int count)
        {
            return CoursesUserService.GetSelCoureAudit(courseID, start, limit, branchGroupID,out count);
        }
        /// <summary>
        /// Overload without a branch group passes 0 as branchGroupID.
        /// </summary>
        public static DataTable GetSelCoureAudit(int courseID, int start, int limit, out int count)
        {
            return CoursesUserService.GetSelCoureAudit(courseID, start, limit, 0, out count);
        }

        /// <summary>
        /// 获取已选某课程的课程ID列表
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<int> GetCoursesByuserID(int userID)
        {
            return CoursesUserService.GetCoursesByuserID(userID);
        }
        /// <summary>
        /// 获取已选多门课程的学生ID列表
        /// </summary>
        /// <param name="CourseIDs"></param>
        /// <returns></returns>
        public static List<CoursesUsers> GetCourseUserByCourseIDs(string CourseIDs)
        {
            return CoursesUserService.GetCourseUserByCourseIDs(CourseIDs);
        }
        /// <summary>
        /// 获取已选课程的用户ID列表
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static List<int> GetUsersBycourseID(int courseID)
        {
            return CoursesUserService.GetUsersBycourseID(courseID);
        }
        /// <summary>
        /// 修改课程用户对应记录
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userID"></param>
        /// <param name="adminFlag"></param>
        /// <returns></returns>
        public static bool ModifyCourseUser(int userID, int courseID, int adminFlag)
        {
            return CoursesUserService.ModifyCourseUser(userID, courseID, adminFlag);
        }



        /// <summary>
        /// Only courseID and branchGroupID reach the service; which users change is decided there.
        /// </summary>
        public static bool ModifyCourseStudyUser(int courseID,int branchGroupID)
        {
            return CoursesUserService.ModifyCourseStudyUser(courseID, branchGroupID);
        }
        /// <summary>
        /// 删除课程用户对应记录
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool DelCourseUser(int userID, int courseID)
        {
            return CoursesUserService.DelCourseUser(userID, courseID);
        }

        /// <summary>
        /// 删除课程用户对应记录
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static bool DelCourseUserByuserID(int userID)
        {
            return CoursesUserService.DelCourseUserByuserID(userID);
        }

        /// <summary>
        /// 删除课程用户对应记录
        /// </summary>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static bool DelCourseUserBycourseID(int courseID)
        {
            return CoursesUserService.DelCourseUserBycourseID(courseID);
        }
        /// <summary>
        /// 修改课程用户对应记录
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        [Obsolete]
        public static bool ModifyCourseUser(int courseID, string userIDs)
        {
            return CoursesUserService.ModifyCourseUser(courseID, userIDs);
        }

        /// <summary>
        /// 获取课程学生列表
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public static DataTable GetCourseStudentTable(int courseID,Dictionary<string,string>para)
        {
            return CoursesUserService.GetCourseStudentTable(courseID,para);
        }

        /// <summary>
        /// 坐标不同学生同意选所有课程
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseIDs"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool AddUserCourseList(int userID, string courseIDs, int flag)
        {
            return CoursesUserService.AddUserCourseList(userID, courseIDs,flag);
        }

        /// <summary>
        /// 修改课程学生对应关系（包括所有课程）
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseIDs"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public static bool ModifyUserCourseList(int userID, string courseIDs, int flag)
        {
            // Deletion runs before re-adding, so the user's course list is replaced rather than
            // merged. The delete's result is ignored; only the add's result is returned.
            CoursesUserService.DelCourseUserByuserID(userID);
            return CoursesUserService.AddUserCourseList(userID, courseIDs, flag);
        }
    }
}
