namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的课程开班信息（xm_ 中间表）
    /// </summary>
    public class xm_CourseInstanceInformation
    {
        /// <summary>
        /// 课程代码
        /// </summary>
        public string CourseCode { get; set; }

        /// <summary>
        /// 开班ID
        /// </summary>
        public int InstanceID { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int VersionID { get; set; }
    }
}
