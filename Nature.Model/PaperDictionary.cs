using System;

namespace Nature.Model
{
    /// <summary>
    /// 试卷库（PaperDictionary 表）
    /// </summary>
    public class PaperDictionary
    {
        /// <summary>
        /// 试卷编号
        /// </summary>
        public Guid SN { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 原始文本
        /// </summary>
        public string OriginText { get; set; }

        /// <summary>
        /// 试题
        /// </summary>
        public string Problems { get; set; }

        /// <summary>
        /// 文件ID
        /// </summary>
        public int FileID { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 课程ID列表
        /// </summary>
        public string CourseIDs { get; set; }

        /// <summary>
        /// 题目总数
        /// </summary>
        public int Totalproblems { get; set; }

        /// <summary>
        /// 总分
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// 及格分
        /// </summary>
        public double PassingScore { get; set; }

        /// <summary>
        /// 分类
        /// </summary>
        public string Class { get; set; }

        /// <summary>
        /// 学分
        /// </summary>
        public double Credit { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateUserID { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateDate { get; set; }
    }
}
