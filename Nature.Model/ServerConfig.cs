namespace Nature.Model
{
    /// <summary>
    /// 服务器（考点）配置
    /// </summary>
    public class ServerConfig
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 内网地址
        /// </summary>
        public string InnerUrl { get; set; }

        /// <summary>
        /// 容量
        /// </summary>
        public int CapaCity { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public int Enabled { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 类型（master、slave、mirror、data）
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 服务器类型
        /// </summary>
        public enum Enum_ServerMode
        {
            /// <summary>
            /// 主服务器
            /// </summary>
            master,
            /// <summary>
            /// 数据服务器
            /// </summary>
            data
        }
    }
}
