using System;

namespace Nature.Plugin
{
    /// <summary>
    /// 题库导入插件(配置为此插件时，导入检查列名走专用校验)
    /// </summary>
    public class XMHAECOPlugin : IExamPlugin
    {
        /// <summary>
        /// Handles no job and always returns false.
        /// </summary>
        public bool DoJob(string jobName, params Object[] args)
        {
            return false;
        }
    }
}
