/*
 * Holds a course's practice settings for one paper: whether answers are shown and practice is
 * open, the price and points, an optional deadline, a During value, the consume type as text, and
 * whether registration is open and checked.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程练习设置
    /// </summary>
    public class CoursePracticeSetting
    {
        public int CourseID { get; set; }
        public int PaperID { get; set; }
        public int IsShowAnswer { get; set; }
        public string PracticeArrange { get; set; }
        public bool PracticeOpen { get; set; }
        public decimal Price { get; set; }
        public decimal Points { get; set; }
        public DateTime? Deadline { get; set; }
        public int During { get; set; }
        public string ConsumeType { get; set; }
        public bool OpenReg { get; set; }
        public bool IsRegCheck { get; set; }
    }
}
