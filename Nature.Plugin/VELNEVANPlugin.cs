using System;

namespace Nature.Plugin
{
    /// <summary>
    /// 课程学员导入插件(课程页面导入学生时创建)
    /// </summary>
    public class VELNEVANPlugin : IExamPlugin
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
