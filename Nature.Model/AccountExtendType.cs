namespace Nature.Model
{
    /// <summary>
    /// 第三方登录账号的类型，0 为无
    /// </summary>
    public enum AccountExtendType
    {
        QQ = 3,
        WeiXin = 4,
        WXGZH = 5
    }
}
