/*
 * Gives the business layer a DataTable of every user's course permissions, read through
 * UserCoursePermissionsService.GetAllUserCoursePermissions with the argument 0.
 */
using System.Data;
using Nature.DAL;

namespace Nature.BLL
{
    /// <summary>
    /// 用户的课程权限
    /// </summary>
    public class UserCoursePermissionsManager
    {
        /// <summary>
        /// 所有用户的课程权限：userID,CourseID,rightID,Name
        /// </summary>
        public static DataTable GetAllUserCoursePermissions()
        {
            return UserCoursePermissionsService.GetAllUserCoursePermissions(0);
        }
    }
}
