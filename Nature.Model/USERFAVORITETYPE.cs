namespace Nature.Model
{
    /// <summary>
    /// 用户收藏类型
    /// </summary>
    public class USERFAVORITETYPE
    {
        /// <summary>
        /// 收藏类型ID
        /// </summary>
        public int FavoriteID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string Color { get; set; }
    }
}
