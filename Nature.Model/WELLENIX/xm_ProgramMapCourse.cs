namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的培训项目与课程的对应（xm_ 中间表）
    /// </summary>
    public class xm_ProgramMapCourse
    {
        /// <summary>
        /// 培训项目ID
        /// </summary>
        public string ProgramID { get; set; }

        /// <summary>
        /// 培训项目说明
        /// </summary>
        public string ProgramDescription { get; set; }

        /// <summary>
        /// 课程代码
        /// </summary>
        public string CourseCode { get; set; }
    }
}
