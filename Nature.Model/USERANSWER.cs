using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户答案
    /// </summary>
    public class USERANSWER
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
        /// 作答
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 收藏类型ID
        /// </summary>
        public int FavoriteID { get; set; }

        /// <summary>
        /// 得分
        /// </summary>
        public double Score { get; set; }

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
