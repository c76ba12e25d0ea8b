using System;

namespace Nature.Model
{
    /// <summary>
    /// 试题审核记录
    /// </summary>
    public class ProblemAuditLog
    {
        /// <summary>
        /// 审核ID
        /// </summary>
        public int AuditID { get; set; }

        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 审核人ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 审核人登录名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string ChineseName { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }

        /// <summary>
        /// 审核时间
        /// </summary>
        public DateTime AuditDateTime { get; set; }
    }
}
