namespace Nature.Model
{
    /// <summary>
    /// 用户的角色
    /// </summary>
    public class USERROLE
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        public int RoleID { get; set; }
    }
}
