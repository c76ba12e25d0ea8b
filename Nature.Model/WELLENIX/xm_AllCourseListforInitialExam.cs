using System;

namespace Nature.Model.WELLENIX
{
    /// <summary>
    /// 培训服务同步的初考课程清单（xm_ 中间表）
    /// </summary>
    public class xm_AllCourseListforInitialExam
    {
        /// <summary>
        /// 课程代码
        /// </summary>
        public string CourseCode { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public int VersionID { get; set; }

        /// <summary>
        /// 开班ID
        /// </summary>
        public int InstanceID { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// 考试类型
        /// </summary>
        public string ExamType { get; set; }

        /// <summary>
        /// 班级人数
        /// </summary>
        public int ClassSize { get; set; }

        /// <summary>
        /// 阶段ID
        /// </summary>
        public int PhaseID { get; set; }

        /// <summary>
        /// 阶段说明
        /// </summary>
        public string PhaseDescription { get; set; }

        /// <summary>
        /// 考试时长（分钟）
        /// </summary>
        public int ExamMinutes { get; set; }
    }
}
