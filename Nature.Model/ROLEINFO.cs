namespace Nature.Model
{
    /// <summary>
    /// 角色
    /// </summary>
    public class ROLEINFO
    {
        /// <summary>
        /// 固定的角色ID
        /// </summary>
        public enum ROLE
        {
            /// <summary>
            /// 管理员
            /// </summary>
            Admin = 0,
            /// <summary>
            /// 班主任
            /// </summary>
            BanZhuRen = 2,
            /// <summary>
            /// 班主任（政治）
            /// </summary>
            BanZhuRen_ZhengZhi = 3
        }
    }
}
