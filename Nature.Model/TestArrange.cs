using System;

namespace Nature.Model
{
    /// <summary>
    /// 考试安排
    /// </summary>
    [Serializable]
    public class TestArrange
    {
        /// <summary>
        /// 考试安排ID
        /// </summary>
        public int TestArrangeID { get; set; }

        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string TestArrangeName { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime TestBeginTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime TestEndTime { get; set; }

        /// <summary>
        /// 考试时长（分钟）
        /// </summary>
        public int TimeAllocated { get; set; }

        /// <summary>
        /// 延长的时间（分钟）
        /// </summary>
        public int AddTime { get; set; }

        /// <summary>
        /// 已开考
        /// </summary>
        public bool BeginTestFlag { get; set; }

        /// <summary>
        /// 已考
        /// </summary>
        public bool AlreadyTest { get; set; }

        /// <summary>
        /// 自由开考
        /// </summary>
        public int IsFreeTimeStart { get; set; }

        /// <summary>
        /// 管理员ID
        /// </summary>
        public int AdminUserID { get; set; }

        /// <summary>
        /// 管理员
        /// </summary>
        public string AdminUserName { get; set; }

        /// <summary>
        /// 考场
        /// </summary>
        public string Place { get; set; }

        /// <summary>
        /// 最多考生数
        /// </summary>
        public int MaxStudentCount { get; set; }

        /// <summary>
        /// 考生数
        /// </summary>
        public int Studentcount { get; set; }

        /// <summary>
        /// IP 限制方式
        /// </summary>
        public int IPLimitType { get; set; }

        /// <summary>
        /// IP 范围
        /// </summary>
        public string IPRange { get; set; }

        /// <summary>
        /// 0：只允许范围内，1：只允许范围外
        /// </summary>
        public int IPRangeDirection { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string SN { get; set; }
    }
}
