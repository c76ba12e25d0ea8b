namespace Nature.BLL
{
    /// <summary>
    /// 用户日志的操作：名称（日志中的ACTION键）、描述模板（{0}、{1}… 由参数填充）及参数个数
    /// </summary>
    public class Action
    {
        /// <summary>
        /// 操作名称
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// 描述模板
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// 模板所需的参数个数
        /// </summary>
        public int ParamCount { get; private set; }

        public Action(string name, string description, int paramCount)
        {
            Name = name;
            Description = description;
            ParamCount = paramCount;
        }
    }
}
