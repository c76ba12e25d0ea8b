/*
 * Records one change to a points account: the user, the time, the category and type, the points
 * and money involved, and the related card, course or paper. It also carries optional start and
 * end times and a During value, and is Serializable so the runtime serializers accept it.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 积分账户变化记录
    /// </summary>
    [Serializable]
    public class AccountChange
    {
        public int Userid { get; set; }
        public string Username { get; set; }
        public DateTime Eventdate { get; set; }
        public int Category { get; set; }
        public int Type { get; set; }
        public string Description { get; set; }
        public decimal Points { get; set; }
        public decimal Money { get; set; }
        public int Saleuserid { get; set; }
        public string Cardid { get; set; }
        public int Courseid { get; set; }
        public int Paperid { get; set; }
        public DateTime? Starttime { get; set; }
        public DateTime? Endtime { get; set; }
        public int During { get; set; }
    }
}
