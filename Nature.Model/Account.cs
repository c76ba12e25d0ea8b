/*
 * Holds a user's points account, with its current and last points, keyed by Userid.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 积分账户
    /// </summary>
    public class Account
    {
        public int Userid { get; set; }
        public decimal Points { get; set; }
        public decimal Lastpoints { get; set; }
    }
}
