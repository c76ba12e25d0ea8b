namespace Nature.Model
{
    /// <summary>
    /// 准考证格式
    /// </summary>
    public class TestTicketFormat
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 格式
        /// </summary>
        public string TicketFormat { get; set; }

        /// <summary>
        /// 打印次数
        /// </summary>
        public int PrintCount { get; set; }

        /// <summary>
        /// 模板名称
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// 是否模板
        /// </summary>
        public bool IsTemplate { get; set; }
    }
}
