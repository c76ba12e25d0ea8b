namespace Nature.Model
{
    /// <summary>
    /// 积分账户变化的类别（AccountChange.Category）：0 充值，1 消费
    /// </summary>
    public enum AccountChangeType
    {
        充值 = 0
    }
}
