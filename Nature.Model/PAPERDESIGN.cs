using System;

namespace Nature.Model
{
    /// <summary>
    /// 试卷设计（出题规则）
    /// </summary>
    [Serializable]
    public class PAPERDESIGN
    {
        /// <summary>
        /// 试卷设计ID
        /// </summary>
        public int PaperDesignID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 科目ID（设了 Subject 时即它的ID：出题页只设 Subject，保存时写的是 SubjectID）
        /// </summary>
        public int SubjectID { get { return Subject != null ? Subject.SubjectID : subjectID; } set { subjectID = value; } }
        private int subjectID;

        /// <summary>
        /// 科目
        /// </summary>
        public SUBJECT Subject { get; set; }

        /// <summary>
        /// 出题方式，见 enumPaperType
        /// </summary>
        public int PaperType { get; set; }

        /// <summary>
        /// 权重
        /// </summary>
        public float Weight { get; set; }

        /// <summary>
        /// 总分
        /// </summary>
        public float Score { get; set; }

        /// <summary>
        /// 及格分
        /// </summary>
        public float PassingScore { get; set; }

        /// <summary>
        /// 考试时长（分钟）
        /// </summary>
        public int TimeAllocated { get; set; }

        /// <summary>
        /// 题目锁定日期
        /// </summary>
        public DateTime? LockProblemstodate { get; set; }

        /// <summary>
        /// 所用章节（XML）
        /// </summary>
        public string ContentsUsed { get; set; }

        /// <summary>
        /// 出题规则
        /// </summary>
        public string RulesUsed { get; set; }

        /// <summary>
        /// 发布时间
        /// </summary>
        public DateTime? DatePublish { get; set; }

        /// <summary>
        /// 是否模板
        /// </summary>
        public bool Template { get; set; }

        /// <summary>
        /// 模板描述
        /// </summary>
        public string Templatedescription { get; set; }

        /// <summary>
        /// 使用时间
        /// </summary>
        public DateTime DateUsed { get; set; }

        /// <summary>
        /// 有效时间起
        /// </summary>
        public DateTime DateStarted { get; set; }

        /// <summary>
        /// 有效时间止
        /// </summary>
        public DateTime Dateended { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// 出题方式
        /// </summary>
        public enum enumPaperType
        {
            /// <summary>
            /// 章节题型，按百分比出题
            /// </summary>
            按百分比式 = 2,
            /// <summary>
            /// 题型题量出题
            /// </summary>
            题型题量 = 5,
            /// <summary>
            /// 章节题型出题
            /// </summary>
            章节题型 = 6
        }
    }
}
