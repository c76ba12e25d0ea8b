/*
 * Reads and updates member point balances in the Account table and their history in AccountChange,
 * taking an IDBHelper from DBUtil.GetInstance in each method. Reads return a single Account model,
 * a dictionary of totals, or DataTables for paged listing and export. List filters come from
 * USERService.GetSQLSearchUserWhere as a WHERE fragment plus extra join text. AddAccount creates
 * or tops up the balance row and logs the change in one transaction, marking a prepaid card as
 * sold and used when a card id is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using Nature.Model;
using Nature.DAL.Util;
using Nature.DAL;
namespace Nature.DAL
{
    public class AccountService
    {
        public static Account GetAccount(int userID)
        {
            string strSql = "select * from Account where userid=@userid";
            IDBHelper db = DBUtil.GetInstance();
            using (IDataReader reader = db.ExecuteReader(strSql, new DbParameter[] {
			db.MakeInParam("userid",userID)}))
            {
                // Only the first row is read, and a user with no Account row gives null rather
                // than a zero balance.
                if (reader.Read())
                {
                    Account model = new Account();
                    model.Userid = Convert.ToInt32(reader["userid"]);
                    model.Points = Convert.ToDecimal(reader["points"]);
                    model.Lastpoints = Convert.ToDecimal(reader["lastpoints"]);
                    reader.Close();
                    reader.Dispose();
                    return model;
                }
                else
                {
                    reader.Close();
                    reader.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// 得到会员表
        /// </summary>
        public static DataTable GetAccountBalanceTable(int start, int limit, Dictionary<string, string> searchParams, out int count)
        {
            string whereAdd = string.Empty;
            string joinAdd = string.Empty;
            whereAdd += USERService.GetSQLSearchUserWhere(searchParams, out joinAdd);
            // Paging takes limit rows whose userid is not among the first start userids of the
            // same filtered, userid-ordered query; with start=20 and limit=10, ranks 1–20 are
            // skipped and ranks 21–30 returned. Both halves must share joins, filter and ordering
            // or pages would overlap or skip users.
            string sql = "select top " + limit + " u.userid,u.name,u.chinesename,points,lastpoints from userinfo u ";
            // The left join keeps users with no Account row, whose points and lastpoints come back
            // as DBNull.
            sql += " left join account on account.userid=u.userid " + joinAdd + " where 1=1  ";
            sql += whereAdd;
            sql += " and u.userid not in(select top " + start + " u.userid from  userinfo u ";
            sql += " left join account on account.userid=u.userid " + joinAdd + " where 1=1 " + whereAdd + " order by u.userid)";
            sql += " order by u.userid";
            string sqlcount = " select count(*) totalcount from userinfo u  left join account on account.userid=u.userid " + joinAdd + " where 1=1 " + whereAdd + " ";
            IDBHelper db = DBUtil.GetInstance();

            // count covers every filtered user, independent of start and limit.
            count = Convert.ToInt32(db.ExecuteScalar(sqlcount));
            DataTable table = new DataTable();
            db.Fill(table, sql);
            return table;
        }

        /// <summary>
        /// 得到用户帐户信息
        /// </summary>
        public static Dictionary<string, string> GetAccountBalance(int userID)
        {
            // The inner join on recharge totals (category 0) means a user with no recharge rows
            // yields no row and an empty dictionary; consumption totals (category 1) are
            // left-joined, and isnull turns a missing sum into 0.
            string sql = @"select account.userid,account.points,account.Lastpoints,ac1.totalRechargeMoney,ac1.TotalRechargePoints,isnull(ac2.TotalconsumpPoints,0) TotalconsumpPoints from account
            inner join (select userid, sum([money]) totalRechargeMoney,sum(points) TotalRechargePoints from accountchange ac where userid=@userid and category=0 group by userid) ac1
            on account.userid=ac1.userid  
            left join (select userid, sum(Points) TotalconsumpPoints from accountchange ac where userid=@userid and category=1 group by userid) ac2
            on account.userid=ac2.userid";
            IDBHelper db = DBUtil.GetInstance();
            Dictionary<string, string> dic = new Dictionary<string, string>();
            DataTable table = new DataTable();
            db.Fill(table, sql, new DbParameter[] {
			db.MakeInParam("userid",userID)} );
            // Dictionary.Add throws if a second row arrives, since the same keys would repeat.
            foreach (DataRow row in table.Rows)
            {
                dic.Add("points", row["points"].ToString());
                dic.Add("totalRechargeMoney", row["totalRechargeMoney"].ToString());
                dic.Add("TotalRechargePoints", row["TotalRechargePoints"].ToString());
                dic.Add("TotalconsumpPoints", row["TotalconsumpPoints"].ToString());
            }
            return dic;
        }

        /// <summary>
        /// 得到会员表
        /// </summary>
        public static DataTable ExportAccountBalanceTable(Dictionary<string, string> searchParams)
        {
            string whereAdd = string.Empty;
            string joinAdd = string.Empty;
            whereAdd = USERService.GetSQLSearchUserWhere(searchParams, out joinAdd);
            // Unlike the paged query, every matching user is returned without TOP; the right join
            // to userinfo likewise keeps users without an Account row.
            string sql = "select u.userid,u.name,u.chinesename,points,lastpoints from account ";
            sql += " right join userinfo u on account.userid=u.userid " + joinAdd + " where 1=1  ";
            sql += whereAdd;
            sql += " order by u.userid";
            IDBHelper db = DBUtil.GetInstance();
            DataTable table = new DataTable();
            db.Fill(table, sql);
            return table;
        }

        public static bool AddAccount(AccountChange ac)
        {
            IDBHelper db = DBUtil.GetInstance();
            // A new account starts with points and lastpoints both equal to the change amount; an
            // existing one adds the amount to both, so a negative Points lowers both.
            string strSql = " if not exists (select userid from account where userid=@userid)  ";
            strSql += " insert into account(userid,points,lastpoints) values(@userid,@points,@points)";
            strSql += " else update account set points=(points+@points),lastpoints=(lastpoints+@points) where userid=@userid ";

            string sqlac = " insert into accountchange(userid,eventdate,category,type,description,points,[money],saleuserid,cardid)";
            sqlac += " values (@userid,getdate(),@category,@type,@description,@points,@money,@saleuserid,@cardid)";
            // The card update is appended only for a non-empty card id, while the cardid parameter
            // is always sent.
            if (!string.IsNullOrEmpty(ac.Cardid))
            {
                sqlac += " update prepaycard set isSold=1, isused=1 where cardid=@cardid";
            }
            DbParameter[] dbps = new DbParameter[] {
             db.MakeInParam("userid",ac.Userid),
             db.MakeInParam("category",ac.Category),
             db.MakeInParam("type",ac.Type),
            db.MakeInParam("description",ac.Description),
            db.MakeInParam("points",ac.Points),
            db.MakeInParam("money",ac.Money),
            db.MakeInParam("saleuserid",ac.Saleuserid),
            db.MakeInParam("cardid",ac.Cardid)
            };

            // With xact_abort on, a runtime error in any statement rolls back the whole batch, so
            // balance, history and card state change together. True means ExecuteNonQuery reported
            // a positive affected-row count.
            if (db.ExecuteNonQuery(" set xact_abort on; begin tran; " + strSql + sqlac + " commit tran;", dbps) > 0)
            {
                return true;
            }
            else
                return false;
        }
    }
}
