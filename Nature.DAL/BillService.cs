/*
 * Reads, creates and completes rows of the Bill table. Each method takes a helper from
 * DBUtil.GetInstance and sends one parameterized statement. A bill moves through the methods in
 * order: AddBill inserts it with Status 0 and no FinishedDate, FinishedBill later sets Status 2,
 * the third-party order ID and the server time, and GetBill maps a row back into a Bill. All three
 * are keyed on billID alone, and the two writers return true only when at least one row is
 * affected.
 */
using System;
using Nature.Model;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class BillService
    {
        /// <summary>
        /// Returns the first matching row as a Bill, or null when billID matches nothing. UserID,
        /// CreateDate and Amount go straight through Convert, so a DBNull in any of them throws.
        /// ProductInfo, Status and the two Third_ columns pass through DB2Value with a fallback,
        /// and FinishedDate goes through DBDateTime2Null because it stays empty until FinishedBill
        /// runs.
        /// </summary>
        public static Bill GetBill(string billID)
        {
            string sql = "SELECT [BillID],[UserID],[CreateDate],[FinishedDate],[ProductID],[ProductName],[ProductInfo],[amount],[Status],[Third_OrderID],[Third_Category] FROM [Bill] where billID=@billID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader reader = dbHelper.ExecuteReader(sql, dbHelper.MakeParameters("billID", billID)))
            {
                if (reader.Read())
                {
                    Bill bill = new Bill();
                    bill.BillID = Convert.ToString(reader["BillID"]);
                    bill.UserID = Convert.ToInt32(reader["UserID"]);
                    bill.CreateDate = Convert.ToDateTime(reader["CreateDate"]);
                    bill.ProductID = Convert.ToString(reader["ProductID"]);
                    bill.ProductName = Convert.ToString(reader["ProductName"]);
                    bill.ProductInfo = Convert.ToString(DBUtil.DB2Value(reader["ProductInfo"],""));
                    bill.FinishedDate = DBUtil.DBDateTime2Null(reader["FinishedDate"]);
                    bill.Amount = Convert.ToDouble(reader["Amount"]);
                    bill.Status = Convert.ToInt32(DBUtil.DB2Value(reader["Status"], 0));
                    bill.Third_OrderID = Convert.ToString(DBUtil.DB2Value(reader["Third_OrderID"],""));
                    bill.Third_Category = Convert.ToString(DBUtil.DB2Value(reader["Third_Category"] ,""));
                    reader.Close();
                    reader.Dispose();
                    return bill;
                }
                reader.Close();
                reader.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 充值完成后，更改账单记录状态
        /// </summary>
        /// <param name="billID">订单编号</param>
        /// <returns>是否成功</returns>
        public static bool FinishedBill(string billID,string third_OrderID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();            
            // The current Status is not checked. A second call on the same bill sets Status 2
            // again and moves FinishedDate to the new server time. An unknown billID updates
            // nothing and yields false.
            string sql = " update BILL set Status=2,third_OrderID=@third_OrderID,FinishedDate=getdate() where billID=@billID";
            DbParameter[] dbs = new DbParameter[] {
                    dbHelper.MakeInParam("billID",billID),
                    dbHelper.MakeInParam("third_OrderID",third_OrderID)                    
            };
            if (dbHelper.ExecuteNonQuery(sql, dbs) > 0)
                return true;
            return false;
           
        }
        /// <summary>
        /// 向账单表中插入数据
        /// </summary>
        /// <param name="bill">账单信息</param>
        /// <returns>boolean</returns>
        public static bool AddBill(Bill bill)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // The existence test and the insert run as one batch. A billID that is already stored
            // leaves that row untouched, the insert is skipped, no row is counted, and the method
            // returns false.
            string sql = " if not exists (select billID from Bill where BillID=@billID)  ";
            sql += " insert into bill(billID,UserID,CreateDate,ProductID,ProductName,ProductInfo,amount,Status,Third_Category) values(@billID,@userid,getdate(),@productID,@productName,@productInfo,@amount,0,@third_category)";
            DbParameter[] dbs = new DbParameter[] {
                dbHelper.MakeInParam("billID",bill.BillID),
                dbHelper.MakeInParam("userid",bill.UserID),
                dbHelper.MakeInParam("productID",bill.ProductID),
                dbHelper.MakeInParam("productName",bill.ProductName),
                dbHelper.MakeInParam("productInfo",bill.ProductInfo),
                dbHelper.MakeInParam("amount",bill.Amount),
                dbHelper.MakeInParam("third_category",bill.Third_Category)
            };
            if (dbHelper.ExecuteNonQuery(sql, dbs) > 0)
                return true;
            return false;
        }
    }
}
