using System;

namespace Nature.Model
{
    /// <summary>
    /// 试题
    /// </summary>
    public class PROBLEM
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        public int Problemid { get; set; }

        /// <summary>
        /// 所属组题ID
        /// </summary>
        public int Problemgroupid { get; set; }

        /// <summary>
        /// 课程ID
        /// </summary>
        public int CourseID { get; set; }

        /// <summary>
        /// 题目内容
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// 脚本
        /// </summary>
        public string Scripts { get; set; }

        /// <summary>
        /// 在组题中的顺序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime Lastupdated { get; set; }

        /// <summary>
        /// 题型的基本类型（与题型扩展属性 BASICTYPE 的值一致）
        /// </summary>
        public enum BASIC
        {
            /// <summary>
            /// 判断题
            /// </summary>
            boolean = 2,
            /// <summary>
            /// 填空题
            /// </summary>
            numbers = 3,
            /// <summary>
            /// 单选题
            /// </summary>
            choice = 4,
            /// <summary>
            /// 多选题
            /// </summary>
            blank = 5
        }

        /// <summary>
        /// 题目类型
        /// </summary>
        public enum TYPE
        {
            /// <summary>
            /// 填空题
            /// </summary>
            BlankQuestion = 3
        }
    }
}
