using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户日志
    /// </summary>
    public class USERLOG
    {
        /// <summary>
        /// 日志ID
        /// </summary>
        public int LogID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string ChineseName { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime ActionTime { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 操作
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
}
