namespace Nature.Model
{
    /// <summary>
    /// 充值金额类型
    /// </summary>
    public class PayAmountType
    {
        /// <summary>
        /// 类型ID
        /// </summary>
        public int Amounttypeid { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal Money { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public decimal Points { get; set; }
    }
}
