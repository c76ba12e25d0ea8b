namespace Nature.Model
{
    /// <summary>
    /// 试题与章节的对应
    /// </summary>
    public class PROBLEMSCONTENTS
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 章节ID
        /// </summary>
        public int ContentID { get; set; }
    }
}
