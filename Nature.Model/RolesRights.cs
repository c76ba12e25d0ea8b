namespace Nature.Model
{
    /// <summary>
    /// 角色的权限
    /// </summary>
    public class RolesRights
    {
        /// <summary>
        /// 角色ID
        /// </summary>
        public int RoleID { get; set; }

        /// <summary>
        /// 权限ID
        /// </summary>
        public int RightItemID { get; set; }
    }
}
