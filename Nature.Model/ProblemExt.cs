using System;

namespace Nature.Model
{
    /// <summary>
    /// 试题扩展信息
    /// </summary>
    public class ProblemExt
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        public int ProblemID { get; set; }

        /// <summary>
        /// 编号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 哈希值
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// 关键字
        /// </summary>
        public string Keywords { get; set; }

        /// <summary>
        /// 指令
        /// </summary>
        public int Directive { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public int Revision { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime Modifydate { get; set; }

        /// <summary>
        /// 修改人
        /// </summary>
        public int Modifyuserid { get; set; }

        /// <summary>
        /// 修改原因
        /// </summary>
        public string Modifyreasion { get; set; }
    }
}
