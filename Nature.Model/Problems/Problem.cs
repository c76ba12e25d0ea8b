using System.Collections.Generic;

namespace Nature.Model.Problems
{
    /// <summary>
    /// 导入中的试题内容：题干、备选项及各备选项的分值
    /// </summary>
    public class Problem
    {
        /// <summary>
        /// 题干
        /// </summary>
        public string Main { get; set; }
        /// <summary>
        /// 备选项
        /// </summary>
        public List<string> Subs { get; set; }
        /// <summary>
        /// 各备选项的分值（与 Subs 一一对应）
        /// </summary>
        public List<double> SubPoints { get; set; }

        public Problem()
        {
            Subs = new List<string>();
            SubPoints = new List<double>();
        }
    }
}
