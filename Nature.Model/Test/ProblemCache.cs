using System.Collections.Generic;

namespace Nature.Model.Test
{
    /// <summary>
    /// 试卷缓存中的一道题（组题以组ID的负数为键，IsGroup为true）
    /// </summary>
    public class ProblemCache
    {
        /// <summary>
        /// 题目类型的取值
        /// </summary>
        public static class ProblemType
        {
            /// <summary>
            /// 判断题
            /// </summary>
            public const int Judge = 2;
            /// <summary>
            /// 单选题（阅卷时与判断题一样按第一个标准答案精确比对；填空题是类型 3，另行重批）
            /// </summary>
            public const int Fillblank = 4;
            /// <summary>
            /// 多选题
            /// </summary>
            public const int MultiChoice = 5;
        }

        public string SID { get; set; }
        public int ProblemID { get; set; }
        /// <summary>
        /// 题序
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 分值
        /// </summary>
        public decimal Mark { get; set; }
        /// <summary>
        /// 限时（秒），0为不限
        /// </summary>
        public int LimitedTime { get; set; }
        /// <summary>
        /// 题干
        /// </summary>
        public string Main { get; set; }
        /// <summary>
        /// 备选项
        /// </summary>
        public List<string> Subs { get; set; }
        /// <summary>
        /// 各备选项的分值
        /// </summary>
        public List<double> SubPoints { get; set; }
        /// <summary>
        /// 操作题附件（XML）
        /// </summary>
        public string Attachments { get; set; }
        /// <summary>
        /// 操作题标准附件（XML）
        /// </summary>
        public string KeyAttachments { get; set; }
        /// <summary>
        /// 评分规则（每条为RULE节点的XML）
        /// </summary>
        public List<string> Rules { get; set; }
        public int Type { get; set; }
        public int PartitionID { get; set; }
        public string PartitionName { get; set; }
        public PartitionExt PartitionExt { get; set; }
        public int GroupID { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>
        /// 组题包含的题目ID，以逗号分隔
        /// </summary>
        public string GroupHierarchy { get; set; }
        /// <summary>
        /// 标准答案
        /// </summary>
        public List<string> Keys { get; set; }
        /// <summary>
        /// 评分要点
        /// </summary>
        public string ScorePoints { get; set; }
        /// <summary>
        /// 解析
        /// </summary>
        public string Description { get; set; }
        public string Outline { get; set; }
        public List<string> Scripts { get; set; }
    }
}
