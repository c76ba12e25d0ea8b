using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户收藏的题目
    /// </summary>
    public class USERPROBLEM
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 收藏类型ID
        /// </summary>
        public int FavoriteID { get; set; }

        /// <summary>
        /// 评分
        /// </summary>
        public int Point { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LastUpdated { get; set; }
    }
}
