/*
 * Stores a user's check-in date as separate year, month and day integers.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 学习打卡
    /// </summary>
    public class LearnClockIn
    {
        public int UserID { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
    }
}
