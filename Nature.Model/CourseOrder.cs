/*
 * Holds one course order: its code, the course and the buying user, the pay status and mode, the
 * order money as an int, the creation date, and a pay date that stays null until it is set.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 课程订单
    /// </summary>
    public class CourseOrder
    {
        public int OrderID { get; set; }
        public string OrderCode { get; set; }
        public int CourseID { get; set; }
        public string CourseName { get; set; }
        public int UserID { get; set; }
        public int PayStatus { get; set; }
        public int PayMode { get; set; }
        public int OrderMoney { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? PayDate { get; set; }
    }
}
