namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的课程信息（xm_ 中间表）
    /// </summary>
    public class xm_CourseInformation
    {
        /// <summary>
        /// 课程代码
        /// </summary>
        public string CourseCode { get; set; }

        /// <summary>
        /// 课程名称
        /// </summary>
        public string CourseTitle { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int VersionID { get; set; }

        /// <summary>
        /// MSI 索引
        /// </summary>
        public string MsiIndex { get; set; }

        /// <summary>
        /// MSI 级别
        /// </summary>
        public string MsiLevel { get; set; }
    }
}
