namespace Nature.Model
{
    /// <summary>
    /// 学习积分设置
    /// </summary>
    public class StudyPointSettings
    {
        /// <summary>
        /// 对象ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 积分类型
        /// </summary>
        public string StudyPointType { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int Points { get; set; }
    }
}
