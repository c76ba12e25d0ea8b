namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的课程讲师（xm_ 中间表）
    /// </summary>
    public class xm_CourseInstructor
    {
        /// <summary>
        /// 员工编号
        /// </summary>
        public string StaffNo { get; set; }

        /// <summary>
        /// 课程代码
        /// </summary>
        public string CourseCode { get; set; }

        /// <summary>
        /// 开班ID
        /// </summary>
        public int InstanceID { get; set; }
    }
}
