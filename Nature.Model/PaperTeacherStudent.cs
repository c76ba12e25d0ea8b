namespace Nature.Model
{
    /// <summary>
    /// 阅卷老师分派的考生
    /// </summary>
    public class PaperTeacherStudent
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 老师ID
        /// </summary>
        public int TeacherUserID { get; set; }

        /// <summary>
        /// 考生ID
        /// </summary>
        public int StudentUserID { get; set; }
    }
}
