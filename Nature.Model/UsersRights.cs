namespace Nature.Model
{
    /// <summary>
    /// 用户的权限
    /// </summary>
    public class UsersRights
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 权限ID
        /// </summary>
        public int RightItemID { get; set; }
    }
}
