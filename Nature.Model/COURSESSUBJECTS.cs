/*
 * Links a course to a subject, with the time of the last update.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程与科目
    /// </summary>
    public class COURSESSUBJECTS
    {
        public int CourseID { get; set; }
        public int SubjectID { get; set; }
        public DateTime Lastupdated { get; set; }
    }
}
