/*
 * Links a user to a course under an int RoleID.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程与用户
    /// </summary>
    public class CoursesUsers
    {
        public int CourseID { get; set; }
        public int UserID { get; set; }
        public int RoleID { get; set; }
    }
}
