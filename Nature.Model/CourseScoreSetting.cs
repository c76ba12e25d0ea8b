/*
 * Stores a per-course formula string for computing scores.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程成绩计算设置
    /// </summary>
    public class CourseScoreSetting
    {
        public int Courseid { get; set; }
        public string Fomula { get; set; }
    }
}
