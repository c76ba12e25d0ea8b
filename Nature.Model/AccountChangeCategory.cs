namespace Nature.Model
{
    /// <summary>
    /// 充值方式（AccountChange.Type）
    /// </summary>
    public enum AccountChangeCategory
    {
        充值卡充值 = 1
    }
}
