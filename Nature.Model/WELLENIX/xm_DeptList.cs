namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的部门（xm_ 中间表）
    /// </summary>
    public class xm_DeptList
    {
        /// <summary>
        /// 部门名称
        /// </summary>
        public string Department { get; set; }
    }
}
