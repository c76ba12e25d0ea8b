/*
 * Maintains the recharge packages in the PayAmountType table, each pairing an amount of Money with
 * a number of Points, and lets callers list all packages, update one, delete one or add one, each
 * with a single statement on its own helper.
 */
#pragma warning disable 1591
namespace Nature.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using Nature.DAL.Util;
    using Nature.Model;

    [Obsolete]
    public class PayAmountTypeService
    {
        /// <summary>
        /// 获得充值套餐列表
        /// </summary>
        public static List<PayAmountType> GetPayAmountTypeList()
        {
            // Returns every package in database order; an empty table gives an empty list.
            string sql = "select AmountTypeID,Money,Points from [dbo].[PayAmountType] ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            var list = new List<PayAmountType>();
            DataTable table = new DataTable();
            dbHelper.Fill(table, sql);
            foreach (DataRow row in table.Rows)
            {
                var info = new PayAmountType();
                info.Amounttypeid = Convert.ToInt32(row["AmountTypeID"]);
                // Both values are read as decimal, so a NULL in Money or Points throws.
                info.Money = Convert.ToDecimal(row["Money"]);
                info.Points = Convert.ToDecimal(row["Points"]);
                list.Add(info);
            }
            return list;
        }
        /// <summary>
        /// 修改套餐信息
        /// </summary>
        /// <param name="AmountTypeID"></param>
        /// <param name="Money"></param>
        /// <param name="Points"></param>
        /// <returns></returns>
        public static bool ModifyPayAmountType(int AmountTypeID, decimal Money, decimal Points)
        {
            string sql = "update PayAmountType set Money=@Money,Points=@Points where AmountTypeID=@AmountTypeID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[]{
                dbHelper.MakeInParam("Money",Money),
                dbHelper.MakeInParam("Points",Points),
                dbHelper.MakeInParam("AmountTypeID",AmountTypeID)            
            };
            // Money and Points are both overwritten. False when no package has that AmountTypeID.
            if (dbHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除充值套餐
        /// </summary>
        /// <param name="AmountTypeID"></param>
        /// <returns></returns>
        public static bool DeletePayAmountType(int AmountTypeID)
        {
            string sql = "delete from PayAmountType where AmountTypeID=@AmountTypeID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // True only if a package with that id existed and was deleted.
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[]{
               dbHelper.MakeInParam("AmountTypeID",AmountTypeID)

            })>0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 增加充值套餐
        /// </summary>
        /// <param name="payamount"></param>
        /// <returns></returns>
        public static bool AddPayAmountType(PayAmountType payamount)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // No AmountTypeID is given, which leaves the key to the database. The new id is not
            // read back, so callers get only a success flag.
            string sql = " insert into PayAmountType(Money,Points) values(@Money,@Points) ";
            DbParameter[] parms = new DbParameter[]{
                dbHelper.MakeInParam("Money",payamount.Money),
                dbHelper.MakeInParam("Points",payamount.Points)
            };
            if (dbHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }

    }
}
#pragma warning restore 1591
