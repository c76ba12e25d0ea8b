/*
 * Reads and writes daily check-in rows in LearnClockIn, where each row holds a user and a date
 * split into year, month and day. A separate method sums study time from Practice. Every method
 * obtains a helper from DBUtil.GetInstance and passes its values as named parameters.
 * AddLearnClockIn inserts without checking for an existing row. IsExists is the separate query
 * that reports whether the user already has a row for a given date.
 */
using System;
using System.Collections.Generic;
using Nature.DAL.Util;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using Nature.Model;
using Nature.Common;

namespace Nature.DAL
{
    public class LearnClockInService
    {

        /// <summary>
        /// 我是否签到，汇总
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<LearnClockIn> GetLearnClockInList(int userID)
        {
            // Returns every check-in of the user, with no date filter and no ordering. A user
            // without check-ins gives an empty list.
            string sql = "select userID,[year],[month],[day] from LearnClockIn where userID = @userID";

            IDBHelper dBHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dBHelper.Fill(dt, sql, dBHelper.MakeInParam("userID", userID));
            List<LearnClockIn> listClockIn = new List<LearnClockIn>();
            foreach (DataRow dr in dt.Rows)
            {
                LearnClockIn clockIn = new LearnClockIn();
                clockIn.UserID = Convert.ToInt32(dr["userID"]);
                clockIn.Year = Convert.ToInt32(dr["year"]);
                clockIn.Month = Convert.ToInt32(dr["month"]);
                clockIn.Day = Convert.ToInt32(dr["day"]);
                listClockIn.Add(clockIn);
            }
            return listClockIn;
        }

        /// <summary>
        /// 每天签到
        /// </summary>
        /// <param name="clockIn"></param>
        public static bool AddLearnClockIn(LearnClockIn clockIn)
        {
            // The date parts are stored exactly as given, and nothing here checks them against a
            // calendar or against an existing row for the same day.
            string sql = "INSERT INTO  LearnClockIn([userID],[year], [month], [day]) VALUES(@userID, @year, @month, @day)";

            IDBHelper dBHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                              dBHelper.MakeInParam("userID", clockIn.UserID),
                                              dBHelper.MakeInParam("year",clockIn.Year),
                                              dBHelper.MakeInParam("month",clockIn.Month),
                                              dBHelper.MakeInParam("day",clockIn.Day)
            };
            if (dBHelper.ExecuteNonQuery(sql, dbParameters) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 签到是否已经存在
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public static bool IsExists(int userID, int year, int month, int day)
        {
            string sql = "select userID,[year],[month],[day] from LearnClockIn where userID=@userID and [year]=@year and [month]=@month and [day]=@day";

            IDBHelper dBHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                            dBHelper.MakeInParam("userID",userID),
                                            dBHelper.MakeInParam("year",year),
                                            dBHelper.MakeInParam("month",month),
                                            dBHelper.MakeInParam("day",day)
            };
            // Only the presence of a first row matters. Close and Dispose run before each return,
            // and the using block then disposes the reader again on exit.
            using (IDataReader reader = dBHelper.ExecuteReader(sql, dbParameters))
            {
                if (reader.Read())
                {
                    reader.Close();
                    reader.Dispose();
                    return true;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return false;
                }
            }
        }

        /// <summary>
        /// 爱学习统计
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int GetTotalDuring(int userID)
        {
            // sum() yields one row even when the user has no Practice rows, and that row holds
            // NULL, which is turned into 0 below.
            string sql = "select sum(during) as totalDuring from Practice where UserID=@userID";

            IDBHelper dBHelper = DBUtil.GetInstance();
            using (IDataReader reader = dBHelper.ExecuteReader(sql, dBHelper.MakeInParam("userID", userID)))
            {
                // The else branch covers a reader that yields no row at all, and it also returns
                // 0.
                if (reader.Read())
                {
                    int time = reader["totalDuring"] == DBNull.Value ? 0 : Convert.ToInt32(reader[ "totalDuring"]);
                    reader.Close();
                    reader.Dispose();
                    return time;
                    
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return 0;
                }
            }
        }

    }
}
