using System.Collections.Generic;

namespace Nature.BLL.Problems
{
    /// <summary>
    /// 试题导入解析器的基类：解析出的试题、组题及按行号记录的错误
    /// </summary>
    public abstract class BaseProblemParser
    {
        /// <summary>
        /// 错误：Key 为原始行号（0 表示表头），Value 为错误信息；同一行可有多条
        /// </summary>
        public List<KeyValuePair<int, string>> Errors = new List<KeyValuePair<int, string>>();
        /// <summary>
        /// 解析出的试题
        /// </summary>
        public List<BuildingProblem> Problems = new List<BuildingProblem>();
        /// <summary>
        /// 解析出的组题（题干），试题以 ProblemGroupID 关联其 ProblemID
        /// </summary>
        public List<BuildingProblem> Groups = new List<BuildingProblem>();

        protected BaseProblemParser()
        {
        }

        /// <summary>
        /// 解析原始数据，填充 Problems、Groups 和 Errors
        /// </summary>
        public abstract bool Parse();

        protected void AppendError(int rawID, string message)
        {
            Errors.Add(new KeyValuePair<int, string>(rawID, message));
        }
    }
}
