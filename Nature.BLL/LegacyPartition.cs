using Nature.Common;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL
{
    /// <summary>
    /// 试卷分区
    /// </summary>
    public class LegacyPartition
    {
        /// <summary>
        /// 本分区在试卷中的开始行（用来计算试题的序列号）
        /// </summary>
        public int StartLine = 0;
        /// <summary>
        /// 分区在老试卷中的分区编号
        /// </summary>
        public int LegacyPartitionID = 0;
        /// <summary>
        /// 映射到新的题库中的分区号
        /// </summary>
        public int MapPartitionID = 0;
        /// <summary>
        /// 老系统中分区的文本
        /// </summary>
        public string PartitionText = string.Empty;
        /// <summary>
        /// 默认每道题的分数
        /// </summary>
        public double DefaultPoint = 1.0;
    }
}
