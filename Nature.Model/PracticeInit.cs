using System;

namespace Nature.Model
{
    /// <summary>
    /// 学员当前练习的状态
    /// </summary>
    public class PracticeInit
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 当前练习ID
        /// </summary>
        public int Current_PracticeID { get; set; }

        /// <summary>
        /// 当前练习开始时间
        /// </summary>
        public DateTime Current_StartTime { get; set; }

        /// <summary>
        /// 当前练习已用时间
        /// </summary>
        public int Current_LastDuring { get; set; }
    }
}
