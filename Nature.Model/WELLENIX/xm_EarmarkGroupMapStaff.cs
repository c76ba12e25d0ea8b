namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的指定组与员工的对应（xm_ 中间表）
    /// </summary>
    public class xm_EarmarkGroupMapStaff
    {
        /// <summary>
        /// 指定组ID
        /// </summary>
        public string EarmarkID { get; set; }

        /// <summary>
        /// 指定组说明
        /// </summary>
        public string EarmarkDescription { get; set; }

        /// <summary>
        /// 员工编号
        /// </summary>
        public string StaffNo { get; set; }
    }
}
