namespace Nature.BLL.Paper
{
    /// <summary>
    /// 试题基本类型：与题型扩展属性 BASICTYPE 比较（取值见 PROBLEMBuilder.ENUM_BasicType），
    /// 答案的处理与 ProblemSave 页的 ContentPartition.EContentExt 相同
    /// </summary>
    public enum BasicTypes
    {
        /// <summary>
        /// 答案与理由
        /// </summary>
        T选择 = 3,
        /// <summary>
        /// 答案为选项序号数组
        /// </summary>
        T填空 = 5,
        /// <summary>
        /// 每行一个答案
        /// </summary>
        T配伍 = 4
    }
}
