using System;

namespace Nature.Plugin
{
    /// <summary>
    /// 成绩插件(配置为此插件时，补考成绩按专用规则统计)
    /// </summary>
    public class XT3Plugin : IExamPlugin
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
