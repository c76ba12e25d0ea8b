using System;

namespace Nature.Plugin
{
    /// <summary>
    /// 试卷导出插件(配置为此插件时，导出去掉主副标题并使用专用模板)
    /// </summary>
    public class RensanixPlugin : IExamPlugin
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
