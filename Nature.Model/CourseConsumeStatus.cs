/*
 * Holds a student's consumption state for one course: optional start, end and last consume times,
 * a During value, an int Status matched against CourseAuthStatus, and a message. It is
 * Serializable.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 学员课程的消费状态
    /// </summary>
    [Serializable]
    public class CourseConsumeStatus
    {
        public int CourseID { get; set; }
        public int StudentUserID { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? LastConsumeTime { get; set; }
        public int During { get; set; }
        public int Status { get; set; }
        public string Msg { get; set; }
    }
}
