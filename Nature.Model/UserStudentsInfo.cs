using System;

namespace Nature.Model
{
    /// <summary>
    /// 考生（用户与考试安排）
    /// </summary>
    public class UserStudentsInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int USERID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string NAME { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string CHINESENAME { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 考试密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 座位
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// 所在组
        /// </summary>
        public string Groupname { get; set; }

        /// <summary>
        /// 考试安排ID
        /// </summary>
        public int TestarrangeId { get; set; }

        /// <summary>
        /// 考试安排名称
        /// </summary>
        public string TestArrangeAame { get; set; }

        /// <summary>
        /// 是否有专用试卷
        /// </summary>
        public bool HasPrivatePaper { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime LASTUPDATED { get; set; }
    }
}
