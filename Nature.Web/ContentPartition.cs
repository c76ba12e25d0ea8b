/// <summary>
/// 章节题型
/// </summary>
public class ContentPartition
{
    /// <summary>
    /// 题型基本类型：与题型扩展属性 BASICTYPE 比较（取值见 PROBLEMBuilder.ENUM_BasicType）
    /// </summary>
    public enum EContentExt
    {
        /// <summary>
        /// 填空题：答案与理由
        /// </summary>
        CT_FILLINBLANK = 3,
        /// <summary>
        /// 选择题（多选）：答案为选项序号数组
        /// </summary>
        CT_SELECT = 5,
        /// <summary>
        /// 配伍题（单选）：每行一个答案
        /// </summary>
        CT_MATCH = 4
    }
}
