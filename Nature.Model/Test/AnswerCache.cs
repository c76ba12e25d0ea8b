using System;

namespace Nature.Model.Test
{
    /// <summary>
    /// 考生答卷缓存中的一道题的作答（ANSWERSHEET_CACHE / TestResults 的一行）
    /// </summary>
    [Serializable]
    public class AnswerCache
    {
        public int StudentUserID { get; set; }
        public string StudentUserName { get; set; }
        public int PaperID { get; set; }
        public int ProblemID { get; set; }
        /// <summary>
        /// 题目类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 作答值
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 作答文本
        /// </summary>
        public string ValueText { get; set; }
        /// <summary>
        /// 是否已评分
        /// </summary>
        public int Scored { get; set; }
        public double Score { get; set; }
        /// <summary>
        /// 满分
        /// </summary>
        public double FullScore { get; set; }
        /// <summary>
        /// 是否答对
        /// </summary>
        public int Right { get; set; }
        /// <summary>
        /// 用时（秒）
        /// </summary>
        public int Timespend { get; set; }
        /// <summary>
        /// 题序
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 是否标记
        /// </summary>
        public int Marked { get; set; }
        /// <summary>
        /// 评语
        /// </summary>
        public string Comments { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// 是否已保存到数据库
        /// </summary>
        public bool IsSaved { get; set; }
    }
}
