namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的课程阶段信息（xm_ 中间表）
    /// </summary>
    public class xm_CoursePhaseInformation
    {
        /// <summary>
        /// 课程代码
        /// </summary>
        public string CourseCode { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int VersionID { get; set; }

        /// <summary>
        /// 阶段ID
        /// </summary>
        public int PhaseID { get; set; }

        /// <summary>
        /// 阶段说明
        /// </summary>
        public string PhaseDescription { get; set; }

        /// <summary>
        /// 考试类型
        /// </summary>
        public string ExamType { get; set; }

        /// <summary>
        /// 题目数量
        /// </summary>
        public int QuestionNumber { get; set; }

        /// <summary>
        /// 考试时长（分钟）
        /// </summary>
        public int ExamMinutes { get; set; }
    }
}
