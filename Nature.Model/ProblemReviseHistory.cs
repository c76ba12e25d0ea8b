using System;

namespace Nature.Model
{
    /// <summary>
    /// 试题修改历史
    /// </summary>
    public class ProblemReviseHistory
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// 修改前的内容
        /// </summary>
        public string BeforeDetails { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public int ModifyUserID { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// 修改原因
        /// </summary>
        public string ModifyReason { get; set; }
    }
}
