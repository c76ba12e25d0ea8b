/*
 * Static pass-through to BillService that adds a bill, reads one by its string id, or finishes it
 * with a third-party order id.
 */
using Nature.Model;
using Nature.DAL;

namespace Nature.BLL
{
    public class BillManager
    {
        public static bool AddBill(Bill bill)
        {
            return BillService.AddBill(bill);
        }
        public static Bill GetBill(string billID)
        {
            return BillService.GetBill(billID);
        }
        public static bool FinishedBill(string billID, string third_OrderID)
        {
            return BillService.FinishedBill(billID, third_OrderID);
        }
    }
}
