/*
 * Holds a bill for one product bought by a user. It has an amount, an int status, a finish date
 * that stays null until it is set, and Third_Category and Third_OrderID strings.
 */
using System;

namespace Nature.Model
{
    /// <summary>
    /// 账单
    /// </summary>
    public class Bill
    {
        public string BillID { get; set; }
        public int UserID { get; set; }
        public DateTime CreateDate { get; set; }
        public string ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductInfo { get; set; }
        public double Amount { get; set; }
        public int Status { get; set; }
        public DateTime? FinishedDate { get; set; }
        public string Third_Category { get; set; }
        public string Third_OrderID { get; set; }
    }
}
