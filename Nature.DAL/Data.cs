/*
 * Holds one past answer text and when its practice started.
 */
using System;

namespace Nature.DAL
{
    /// <summary>
    /// 题目的一次历史作答:答案和练习开始时间
    /// </summary>
    public struct Data
    {
        public string result;
        public DateTime startTime;
    }
}
