namespace Nature.Model
{
    /// <summary>
    /// 阅卷老师分派的题目
    /// </summary>
    public class PaperTeacherProblem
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
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }
    }
}
