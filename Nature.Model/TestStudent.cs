using System;

namespace Nature.Model
{
    /// <summary>
    /// 考生的考试信息
    /// </summary>
    [Serializable]
    public class TestStudent
    {
        /// <summary>
        /// 考试安排ID
        /// </summary>
        public int TestArrangeID { get; set; }

        /// <summary>
        /// 考试安排名称
        /// </summary>
        public string TestArrangeName { get; set; }

        /// <summary>
        /// 试卷ID
        /// </summary>
        public int PaperID { get; set; }

        /// <summary>
        /// 考生ID
        /// </summary>
        public int StudentUserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string ChineseName { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 所在组
        /// </summary>
        public string GroupNames { get; set; } = string.Empty;

        /// <summary>
        /// 座位
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// 当前位置（IP）
        /// </summary>
        public string CurPosition { get; set; }

        /// <summary>
        /// 设备
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 交卷状态
        /// </summary>
        public int CommitStatus { get; set; }

        /// <summary>
        /// 交卷时间
        /// </summary>
        public DateTime? CommitTime { get; set; }

        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime? LoginTime { get; set; }

        /// <summary>
        /// 登录次数
        /// </summary>
        public int LoginTimes { get; set; }

        /// <summary>
        /// 开始答题时间
        /// </summary>
        public DateTime? BeginTime { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// 已用时间
        /// </summary>
        public int TimeSpell { get; set; }

        /// <summary>
        /// 延长的时间（分钟）
        /// </summary>
        public int AddTime { get; set; }

        /// <summary>
        /// 是否允许进入
        /// </summary>
        public int AllowEnter { get; set; }

        /// <summary>
        /// 已答题数
        /// </summary>
        public int FinishedProblems { get; set; }

        /// <summary>
        /// 题目总数
        /// </summary>
        public int TotalProblems { get; set; }

        /// <summary>
        /// 是否有专用试卷
        /// </summary>
        public int HasPrivatePaper { get; set; }

        /// <summary>
        /// 专用试卷的题目
        /// </summary>
        public string PrivatePaperProblems { get; set; }

        /// <summary>
        /// 专用试卷编号
        /// </summary>
        public string PrivatePaperSN { get; set; }

        /// <summary>
        /// 题目顺序
        /// </summary>
        public string ProblemOrder { get; set; }

        /// <summary>
        /// 考点服务器
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// 使用的客户端
        /// </summary>
        public string UseClient { get; set; }

        /// <summary>
        /// 考试次数
        /// </summary>
        public int ExamTimes { get; set; }

        /// <summary>
        /// 成绩
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// 最高成绩
        /// </summary>
        public double MaxScore { get; set; }

        /// <summary>
        /// 抓拍数
        /// </summary>
        public int SnapCount { get; set; }

        /// <summary>
        /// 报名状态
        /// </summary>
        public int RegStatus { get; set; }

        /// <summary>
        /// 报名时间
        /// </summary>
        public DateTime? RegTime { get; set; }

        /// <summary>
        /// 报名审核时间
        /// </summary>
        public DateTime? RegCheckTime { get; set; }
    }
}
