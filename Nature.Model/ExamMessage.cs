/*
 * A serializable record of one exam event, naming the paper, arrangement, teacher and student
 * involved, a typed message, a numeric response with extra text, and when it happened.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 考试消息
    /// </summary>
    [Serializable]
    public class ExamMessage
    {
        public int EventID { get; set; }
        public int PaperID { get; set; }
        public int TestArrangeID { get; set; }
        public int TeacherUserID { get; set; }
        public int StudentUserID { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public int Response { get; set; }
        public string ResponseExt { get; set; }
        public DateTime EventTime { get; set; }
        public string EventInfo { get; set; }
    }
}
