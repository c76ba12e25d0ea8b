namespace Nature.Model
{
    /// <summary>
    /// 考生所用的考试终端
    /// </summary>
    public enum TestTerminal
    {
        PC,
        ANDROID,
        IOS
    }
}
