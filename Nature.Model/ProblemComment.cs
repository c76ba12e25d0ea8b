using System;

namespace Nature.Model
{
    /// <summary>
    /// 试题反馈
    /// </summary>
    public class ProblemComment
    {
        /// <summary>
        /// 反馈ID
        /// </summary>
        public int CommentID { get; set; }

        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 反馈内容
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        public int Point { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 来源
        /// </summary>
        public string FromJob { get; set; }

        /// <summary>
        /// 反馈时间
        /// </summary>
        public DateTime CommentDate { get; set; }
    }
}
