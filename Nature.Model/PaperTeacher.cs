namespace Nature.Model
{
    /// <summary>
    /// 试卷阅卷老师
    /// </summary>
    public class PaperTeacher
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 老师ID
        /// </summary>
        public int TeacherUserID { get; set; }
    }
}
