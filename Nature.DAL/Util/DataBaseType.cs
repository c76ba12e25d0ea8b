namespace Nature.DAL.Util
{
    /// <summary>
    /// 数据库类型,决定OleDbHelper的当前时间函数和字符串连接符
    /// </summary>
    public enum DataBaseType
    {
        Access,
        SQLServer,
        Oracle,
        MySql,
        /// <summary>
        /// 同Access
        /// </summary>
        ACCESS = Access
    }
}
