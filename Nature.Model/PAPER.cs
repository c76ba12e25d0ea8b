using System;

namespace Nature.Model
{
    /// <summary>
    /// 试卷
    /// </summary>
    [Serializable]
    public class PAPER
    {
        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 试卷设计ID（有试卷设计时取其ID）
        /// </summary>
        public int PaperDesignID
        {
            get { return PaperDesign != null ? PaperDesign.PaperDesignID : paperDesignID; }
            set { paperDesignID = value; }
        }
        private int paperDesignID;

        /// <summary>
        /// 试卷设计
        /// </summary>
        public PAPERDESIGN PaperDesign { get; set; }

        /// <summary>
        /// 试卷名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 试题（XML）
        /// </summary>
        public string Problems { get; set; }

        /// <summary>
        /// 试卷密码
        /// </summary>
        public string Pwd { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 使用（发布）时间
        /// </summary>
        public DateTime? DateUsed { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }

        /// <summary>
        /// 所属机构
        /// </summary>
        public int BranchGroupID { get; set; }

        /// <summary>
        /// 总分
        /// </summary>
        public decimal TotalScore { get; set; }

        /// <summary>
        /// 及格分
        /// </summary>
        public decimal PassingScore { get; set; }

        /// <summary>
        /// 考试时长（分钟）
        /// </summary>
        public int TimeAllocated { get; set; }

        /// <summary>
        /// 隐藏标志
        /// </summary>
        public int HideFlag { get; set; }

        /// <summary>
        /// 删除标志
        /// </summary>
        public int DeleteFlag { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public int AuditState { get; set; }

        /// <summary>
        /// 固定每题用时
        /// </summary>
        public bool FixedTime { get; set; }

        /// <summary>
        /// 自动换题
        /// </summary>
        public bool AutoChange { get; set; }

        /// <summary>
        /// 随机试卷
        /// </summary>
        public bool RandomTest { get; set; }

        /// <summary>
        /// 课程ID列表
        /// </summary>
        public string CourseIDs { get; set; }

        /// <summary>
        /// 扩展属性（JSON）
        /// </summary>
        public string ExtProperties { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// 考试安排名称
        /// </summary>
        public string ArrangeName { get; set; }

        /// <summary>
        /// 考试开始时间
        /// </summary>
        public DateTime ArrangeBeginTime { get; set; }

        /// <summary>
        /// 考试结束时间
        /// </summary>
        public DateTime ArrangeEndTime { get; set; }
    }
}
