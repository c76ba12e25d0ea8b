/*
 * Links a course to a user group through their two IDs.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程与用户组
    /// </summary>
    public class COURSEGROUP
    {
        public int CourseID { get; set; }
        public int GroupID { get; set; }
    }
}
