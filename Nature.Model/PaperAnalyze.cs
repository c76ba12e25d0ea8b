using System;

namespace Nature.Model
{
    /// <summary>
    /// 试卷分析
    /// </summary>
    public class PaperAnalyze
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 科目ID
        /// </summary>
        public int SubjectID { get; set; }

        /// <summary>
        /// 考生人数
        /// </summary>
        public int StudentCount { get; set; }

        /// <summary>
        /// 分析时间
        /// </summary>
        public DateTime AnalyzeDate { get; set; }

        /// <summary>
        /// 分析内容
        /// </summary>
        public string Comments { get; set; }
    }
}
