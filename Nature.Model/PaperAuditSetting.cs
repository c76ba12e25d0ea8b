namespace Nature.Model
{
    /// <summary>
    /// 试卷审核设置
    /// </summary>
    public class PaperAuditSetting
    {
        /// <summary>
        /// 审核ID
        /// </summary>
        public int AuditID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
}
