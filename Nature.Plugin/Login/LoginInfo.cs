using System;
using System.Web.Caching;
using System.Media;
using System.Web.Configuration;
namespace Nature.Plugin.Login
{
    /// <summary>
    /// 登录信息对象
    /// </summary>
    [Serializable]
    public class LoginInfo
    {
        /// <summary>
        /// 登录用户ID
        /// </summary>
        public int UserID;
        /// <summary>
        /// 登录用户名
        /// </summary>
        public string Name;
        /// <summary>
        /// 登录用户中文名
        /// </summary>
        public string ChineseName;
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime LoginTime;
        /// <summary>
        /// 登录用户的IP地址
        /// </summary>
        public string IP;
        /// <summary>
        /// 登录用户的浏览器描述
        /// </summary>
        public string UserAgent;
        public string Type;
        /// <summary>
        /// 登录后得到的token
        /// </summary>
        public string Token;
        /// <summary>
        /// Group names and group IDs are each held in a single string, as two separate fields.
        /// </summary>
        public string GroupNames;
        public string GroupIDs;
    }
}
