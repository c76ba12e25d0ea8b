using System;

namespace Nature.Model
{
    /// <summary>
    /// 学期
    /// </summary>
    public class Semester
    {
        /// <summary>
        /// 学期ID
        /// </summary>
        public int SemesterID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 英文名称
        /// </summary>
        public string SemesterEnglishName { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 复习开始日期
        /// </summary>
        public DateTime StartReviewDate { get; set; }

        /// <summary>
        /// 复习结束日期
        /// </summary>
        public DateTime EndReviewDate { get; set; }

        /// <summary>
        /// 截止日期
        /// </summary>
        public DateTime? DueDate { get; set; }
    }
}
