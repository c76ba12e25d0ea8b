using System;

namespace Nature.Model
{
    /// <summary>
    /// 练习结果
    /// </summary>
    public class PracticeResult
    {
        /// <summary>
        /// 练习ID
        /// </summary>
        public int PracticeID { get; set; }

        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 题型ID
        /// </summary>
        public int PartitionID { get; set; }

        /// <summary>
        /// 题型ID（读取时）
        /// </summary>
        public int FeaturetitionID { get; set; }

        /// <summary>
        /// 题型名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 作答
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 是否正确
        /// </summary>
        public bool Right { get; set; }

        /// <summary>
        /// 满分
        /// </summary>
        public double FullScore { get; set; }

        /// <summary>
        /// 得分
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// 是否已判分
        /// </summary>
        public bool Scored { get; set; }

        /// <summary>
        /// 用时
        /// </summary>
        public int TimeSpend { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime? LastUpdated { get; set; }
    }
}
