namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的在职员工（xm_ 中间表）
    /// </summary>
    public class xm_AllActiveStaff
    {
        /// <summary>
        /// 员工编号
        /// </summary>
        public string StaffNo { get; set; }

        /// <summary>
        /// 英文名
        /// </summary>
        public string NameInEnglish { get; set; }

        /// <summary>
        /// 员工姓名
        /// </summary>
        public string StaffName { get; set; }

        /// <summary>
        /// 所属科室
        /// </summary>
        public string StaffHomeSection { get; set; }

        /// <summary>
        /// 当前科室
        /// </summary>
        public string StaffCurrentSection { get; set; }

        /// <summary>
        /// 职位
        /// </summary>
        public string StaffPosition { get; set; }

        /// <summary>
        /// 工种
        /// </summary>
        public string Trade { get; set; }
    }
}
