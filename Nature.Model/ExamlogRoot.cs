/*
 * A serializable wrapper that holds a list of ExamLog entries.
 */
using System;
using System.Collections.Generic;

namespace Nature.Model
{
    /// <summary>
    /// 考试日志列表
    /// </summary>
    [Serializable]
    public class ExamlogRoot
    {
        public ExamlogRoot()
        {
            // The list starts empty instead of null, so callers can add entries at once.
            ExamLogList = new List<ExamLog>();
        }

        /// <summary>
        /// 考试日志列表
        /// </summary>
        public List<ExamLog> ExamLogList { get; set; }
    }
}
