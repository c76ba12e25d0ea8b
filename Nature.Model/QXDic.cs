namespace Nature.Model
{
    /// <summary>
    /// 权限字典（值为 RightItem 表的 RightID）
    /// </summary>
    public enum QXDic
    {
        /// <summary>
        /// 组织（分公司）管理
        /// </summary>
        BranchGroup = 5
    }
}
