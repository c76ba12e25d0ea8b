using System;

namespace Nature.Model
{
    /// <summary>
    /// 已删除的试卷（PAPER_DELETE 表）
    /// </summary>
    public class PAPER_DELETE
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 试卷设计ID
        /// </summary>
        public int PaperDesignID { get; set; }

        /// <summary>
        /// 试卷名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 试题
        /// </summary>
        public string Problems { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }

        /// <summary>
        /// 隐藏标志
        /// </summary>
        public int HideFlag { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// 科目ID
        /// </summary>
        public int SubjectID { get; set; }

        /// <summary>
        /// 试卷类型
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
        /// 考试时长
        /// </summary>
        public int TimeAllocated { get; set; }

        /// <summary>
        /// 及格分
        /// </summary>
        public float PassingScore { get; set; }

        /// <summary>
        /// 所用章节
        /// </summary>
        public string ContentsUsed { get; set; }

        /// <summary>
        /// 出题规则
        /// </summary>
        public string RulesUsed { get; set; }

        /// <summary>
        /// 是否模板
        /// </summary>
        public bool Template { get; set; }
    }
}
