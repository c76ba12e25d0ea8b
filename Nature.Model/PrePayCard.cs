using System;

namespace Nature.Model
{
    /// <summary>
    /// 充值卡
    /// </summary>
    public class PrePayCard
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string Cardid { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Cardpassword { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public decimal Points { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int Createid { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Createdate { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public DateTime Validdate { get; set; }

        /// <summary>
        /// 是否已售出
        /// </summary>
        public int Issold { get; set; }

        /// <summary>
        /// 是否已使用
        /// </summary>
        public int Isused { get; set; }
    }
}
