namespace Nature.Model
{
    /// <summary>
    /// 考试大纲（章节在科目中的权重）
    /// </summary>
    public class SYSLLABUS
    {
        /// <summary>
        /// 科目ID
        /// </summary>
        public int SubjectID { get; set; }

        /// <summary>
        /// 章节ID
        /// </summary>
        public int ContentID { get; set; }

        /// <summary>
        /// 默认权重
        /// </summary>
        public float Defaultweight { get; set; }

        /// <summary>
        /// 要求
        /// </summary>
        public float Requirement { get; set; }
    }
}
