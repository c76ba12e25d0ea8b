namespace Nature.Model
{
    /// <summary>
    /// 用户扩展字段
    /// </summary>
    public class UserDetailFields
    {
        /// <summary>
        /// 字段ID
        /// </summary>
        public int FieldID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 可选值
        /// </summary>
        public string Enums { get; set; }

        /// <summary>
        /// 是否必填
        /// </summary>
        public int IsRequired { get; set; }

        /// <summary>
        /// 是否显示
        /// </summary>
        public int Visible { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }

        /// <summary>
        /// 所属机构
        /// </summary>
        public int BranchGroupID { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }
    }
}
