using System;

namespace Nature.Model
{
    /// <summary>
    /// 考试科目
    /// </summary>
    [Serializable]
    public class SUBJECT
    {
        /// <summary>
        /// 科目ID
        /// </summary>
        public int SubjectID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 科目编码
        /// </summary>
        public string SubjectCode { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime Lastupdated { get; set; }
    }
}
