namespace Nature.Model
{
    /// <summary>
    /// 组题
    /// </summary>
    public class PROBLEMGROUP
    {
        /// <summary>
        /// 组题ID
        /// </summary>
        public int Problemid { get; set; }

        /// <summary>
        /// 课程ID
        /// </summary>
        public int CourseID { get; set; }

        /// <summary>
        /// 组题的题干
        /// </summary>
        public string Preamble { get; set; }

        /// <summary>
        /// 组内题目（XML）
        /// </summary>
        public string Problemhierarchy { get; set; }

        /// <summary>
        /// 脚本
        /// </summary>
        public string Scripts { get; set; }

        /// <summary>
        /// 哈希值
        /// </summary>
        public string HASH { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }
    }
}
