/*
 * Stores and reads course purchase orders in the CourseOrder table. AddCourseOrder creates at most
 * one order per user and course. GetCourseOrderList maps rows back into CourseOrder models, either
 * for one user or for everyone. UpdateCourseOrder records a payment status change, stamped with
 * the database server's current time.
 */
using System;
using System.Collections.Generic;
using Nature.DAL.Util;
using System.Data.Common;
using System.Data;

namespace Nature.DAL
{
    public class CourseOrderService
    {
        //创建订单
        public static bool AddCourseOrder(Nature.Model.CourseOrder order)
        {
            // The insert is skipped when this user already has an order for this course. In that
            // case no rows are affected and the method returns false. createDate is not supplied
            // by this insert.
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sqlText = " if not exists (select userid from CourseOrder where userid=@userID and courseID=@courseID)  ";
            sqlText += " insert into CourseOrder(orderCode,courseID,courseName,userID,payStatus,payMode,orderMoney,payDate) values(@orderCode,@courseID,@courseName,@userID,@payStatus,@payMode,@orderMoney,@payDate)";
            DbParameter[] parm = 
                 {
                    dbHelper.MakeInParam("orderCode", order.OrderCode),
                    dbHelper.MakeInParam("courseID",order.CourseID),
                    dbHelper.MakeInParam("courseName",order.CourseName),
                    dbHelper.MakeInParam("userID",order.UserID),
                    dbHelper.MakeInParam("payStatus",order.PayStatus),
                    dbHelper.MakeInParam("payMode",order.PayMode),
                    dbHelper.MakeInParam("orderMoney",order.OrderMoney),
                    dbHelper.MakeInParam("payDate",DBUtil.GetNullDateTime(order.PayDate))
                 };
            if (dbHelper.ExecuteNonQuery(sqlText, parm) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Passes 0, which GetCourseOrderList(int) treats as "every user".
        /// </summary>
        public static List<Nature.Model.CourseOrder> GetCourseOrderList()
        {

            return GetCourseOrderList(0);

        }

        public static List<Nature.Model.CourseOrder> GetCourseOrderList(int userID)
        {
            // A userID of 0 swaps in the query without the where clause, so the orders of all
            // users are returned.
            string sqltext = "select orderID,orderCode,courseID,courseName,userID,payStatus,payMode,orderMoney,createDate,payDate from CourseOrder where userID=@userID";
            if (userID == 0) {
                sqltext = "select orderID,orderCode,courseID,courseName,userID,payStatus,payMode,orderMoney,createDate,payDate from CourseOrder";
            }
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<Nature.Model.CourseOrder> orderList = new List<Nature.Model.CourseOrder>();
            DataTable dt=new DataTable();
            dbHelper.Fill(dt, sqltext, new DbParameter[] { dbHelper.MakeInParam("userID", userID) });
            foreach (DataRow dr in dt.Rows) {
                Nature.Model.CourseOrder order=new Nature.Model.CourseOrder();
                order.OrderID = Convert.ToInt32(dr["orderID"]);
                order.OrderCode= Convert.ToString(dr["orderCode"]);
                order.CourseID = Convert.ToInt32(dr["courseID"]);
                order.CourseName= Convert.ToString(dr["courseName"]);
                order.UserID = Convert.ToInt32(dr["userID"]);
                order.PayStatus= Convert.ToInt32(dr["payStatus"]);
                order.PayMode= Convert.ToInt32(dr["payMode"]);
                order.OrderMoney = Convert.ToInt32(dr["orderMoney"]);
                // Convert.ToDateTime fails on a null createDate, so that column must hold a value.
                // payDate goes through DBUtil.DBDateTime2Null instead.
                order.CreateDate = Convert.ToDateTime(dr["createDate"]);
                order.PayDate = DBUtil.DBDateTime2Null(dr["payDate"]);
                orderList.Add(order);
            }
            return orderList;
        }

       /// <summary>
       /// Sets the status and stamps payDate with GETDATE() for this user's order of this course.
       /// AddCourseOrder allows at most one such order. Returns false when no order matches.
       /// </summary>
       public static bool UpdateCourseOrder(int userID,int courseID,int status){
           string sqlText =" update CourseOrder set payStatus=@payStatus,payDate=GETDATE() where userID=@userID and courseID=@courseID";
           IDBHelper dbHelper = DBUtil.GetInstance();
               DbParameter[] parm = 
                 {
                    dbHelper.MakeInParam("userID", userID),
                    dbHelper.MakeInParam("courseID",courseID),
                    dbHelper.MakeInParam("payStatus",status)
                 };
            if (dbHelper.ExecuteNonQuery(sqlText, parm) > 0)
            {
                return true;
            }
            return false;
        }

    }
}
