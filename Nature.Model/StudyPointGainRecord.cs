using System;

namespace Nature.Model
{
    /// <summary>
    /// 学习积分获得记录
    /// </summary>
    public class StudyPointGainRecord
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 学员ID
        /// </summary>
        public int StudentId { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string ChineseName { get; set; }

        /// <summary>
        /// 积分类型
        /// </summary>
        public string StudyPointType { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime ModifyDatetime { get; set; }
    }
}
