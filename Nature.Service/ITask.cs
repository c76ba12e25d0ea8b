using System;

namespace Nature.Service
{
    /// <summary>
    /// 后台任务：由任务执行方按参数调用 Run
    /// </summary>
    public interface ITask
    {
        /// <summary>
        /// 执行任务
        /// </summary>
        /// <param name="args">任务参数</param>
        /// <returns>成功返回 true</returns>
        bool Run(params string[] args);
    }
}
