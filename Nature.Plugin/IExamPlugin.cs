namespace Nature.Plugin
{
    /// <summary>
    /// 实训系统接口
    /// </summary>
    public interface IExamPlugin
    {
        /// <summary>
        /// 执行实训系统任务
        /// </summary>
        /// <param name="jobName">任务名</param>
        /// <param name="args">参数集合</param>
        /// <returns>是否执行完成</returns>
        bool DoJob(string jobName, params object[] args);
    }
}
