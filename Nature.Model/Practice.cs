using System;

namespace Nature.Model
{
    /// <summary>
    /// 练习
    /// </summary>
    public class Practice
    {
        /// <summary>
        /// 练习ID
        /// </summary>
        public int PracticeID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string ChineseName { get; set; }

        /// <summary>
        /// 课程ID
        /// </summary>
        public int CourseID { get; set; }

        /// <summary>
        /// 章节ID
        /// </summary>
        public int ContentID { get; set; }

        /// <summary>
        /// 练习标题
        /// </summary>
        public string PracticeTitle { get; set; }

        /// <summary>
        /// 练习类型
        /// </summary>
        public int PracticeType { get; set; }

        /// <summary>
        /// 用时
        /// </summary>
        public int During { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// 是否完成
        /// </summary>
        public int Finished { get; set; }

        /// <summary>
        /// 题目总数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 已完成题数
        /// </summary>
        public int FinishedCount { get; set; }

        /// <summary>
        /// 客观题数
        /// </summary>
        public int ObjectiveCount { get; set; }

        /// <summary>
        /// 客观题答对数
        /// </summary>
        public int ObjectiveRightCount { get; set; }

        /// <summary>
        /// 满分
        /// </summary>
        public double FullScore { get; set; }

        /// <summary>
        /// 得分
        /// </summary>
        public double Score { get; set; }
    }
}
