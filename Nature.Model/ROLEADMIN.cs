namespace Nature.Model
{
    /// <summary>
    /// 角色
    /// </summary>
    public class ROLEADMIN
    {
        /// <summary>
        /// 角色ID
        /// </summary>
        public int RoleID { get; set; }

        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 权限
        /// </summary>
        public int Permission { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }

        /// <summary>
        /// 所属机构
        /// </summary>
        public int BranchGroupID { get; set; }
    }
}
