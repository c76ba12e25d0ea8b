using System;

namespace Nature.Model
{
    /// <summary>
    /// 试卷使用记录
    /// </summary>
    public class PaperUsed
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int Usedid { get; set; }

        /// <summary>
        /// 试卷编号
        /// </summary>
        public Guid PaperSN { get; set; }

        /// <summary>
        /// 考试安排ID
        /// </summary>
        public int TestArrangeID { get; set; }

        /// <summary>
        /// 使用时间
        /// </summary>
        public DateTime Timeused { get; set; }

        /// <summary>
        /// 班级
        /// </summary>
        public string Classname { get; set; }

        /// <summary>
        /// 学时
        /// </summary>
        public int Studyhour { get; set; }
    }
}
