using System;

namespace Nature.Model
{
    /// <summary>
    /// 用户
    /// </summary>
    [Serializable]
    public class USERINFO
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string ChineseName { get; set; }

        /// <summary>
        /// 用户编码
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 身份证
        /// </summary>
        public string IDCard { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 邮箱
        /// </summary>
        public string Mail { get; set; }

        /// <summary>
        /// QQ
        /// </summary>
        public string QQ { get; set; }

        /// <summary>
        /// 微信
        /// </summary>
        public string WEIXIN { get; set; }

        /// <summary>
        /// 微信 OPENID
        /// </summary>
        public string OPENID { get; set; }

        /// <summary>
        /// 默认科目
        /// </summary>
        public int DefaultSubjectID { get; set; }

        /// <summary>
        /// 默认课程
        /// </summary>
        public int DefaultCourseID { get; set; }

        /// <summary>
        /// 所属机构
        /// </summary>
        public int BranchGroupID { get; set; }

        /// <summary>
        /// 是否锁定
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// 是否有照片
        /// </summary>
        public bool HasPhoto { get; set; }

        /// <summary>
        /// 登录位置
        /// </summary>
        public string LoginPosition { get; set; }

        /// <summary>
        /// 最后登录时间
        /// </summary>
        public DateTime? LastContacted { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime Lastupdated { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int CreateID { get; set; }
    }
}
