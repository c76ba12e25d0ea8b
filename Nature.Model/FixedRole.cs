namespace Nature.Model
{
    /// <summary>
    /// 系统固定的角色（值为 UserRole 表的 RoleID）
    /// </summary>
    public enum FixedRole
    {
        /// <summary>
        /// 系统管理员
        /// </summary>
        Administrator = 0
    }
}
