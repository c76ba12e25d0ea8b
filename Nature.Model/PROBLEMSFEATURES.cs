namespace Nature.Model
{
    /// <summary>
    /// 试题属性值
    /// </summary>
    public class PROBLEMSFEATURES
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 科目ID
        /// </summary>
        public int SubjectID { get; set; }

        /// <summary>
        /// 属性值
        /// </summary>
        public float Value { get; set; }

        /// <summary>
        /// 难度
        /// </summary>
        public float Difficulty { get; set; }

        /// <summary>
        /// 区分度
        /// </summary>
        public float Division { get; set; }
    }
}
