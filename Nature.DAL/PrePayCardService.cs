/*
 * Reads and writes prepaid point cards in the PrePayCard table through the IDBHelper returned by
 * DBUtil.GetInstance, with each method fetching its own helper and running one or two statements.
 * The lookup by card number and password maps a single row into a PrePayCard. The list method
 * builds a filtered and optionally paged query from a dictionary of search keys. The two check
 * methods only test whether a matching row exists, and insert and batch delete report success as a
 * row count above zero. The class keeps no fields, so the methods can be called in any order.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Nature.DAL.Util;
using Nature.Model;
using System.Data.Common;

namespace Nature.DAL
{
    /// <summary>
    /// 点卡服务
    /// </summary>
    [Obsolete]
    public class PrePayCardService
    {
        /// <summary>
        /// 通过卡号和密码...
        /// </summary>
        public static PrePayCard GetPrePayCard(string CardID, string pwd)
        {
            // Both the card number and the password must match. The columns are named explicitly
            // so the mapping below can read them by name.
            string sql = "select cardid,cardpassword,createdate,createid,validdate,price,points,issold,isused  from prepaycard  ";
            sql += " where cardid=@cardid and cardpassword=@cardpassword ";

            IDBHelper impl = DBUtil.GetInstance();
            using (IDataReader idr = impl.ExecuteReader(sql, impl.MakeInParam("cardid", CardID), impl.MakeInParam("cardpassword", pwd)))
            {
                // Only the first matching row is read, and null is returned when none match. The
                // int, DateTime and decimal conversions read raw column values, so a NULL in any
                // of those columns makes Convert throw, while a NULL in a string column becomes an
                // empty string.
                if (idr.Read())
                {
                    PrePayCard model = new PrePayCard();
                    model.Cardid = Convert.ToString(idr["cardid"]);
                    model.Cardpassword = Convert.ToString(idr["cardpassword"]);
                    model.Createdate = Convert.ToDateTime(idr["createdate"]);
                    model.Createid = Convert.ToInt32(idr["createid"]);
                    model.Validdate = Convert.ToDateTime(idr["validdate"]);
                    model.Price = Convert.ToDecimal(idr["price"]);
                    model.Points = Convert.ToDecimal(idr["points"]);
                    model.Issold = Convert.ToInt32(idr["issold"]);
                    model.Isused = Convert.ToInt32(idr["isused"]);
                    idr.Close();
                    idr.Dispose();
                    return model;
                }
                else
                {
                    idr.Close();
                    idr.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// 添加一条点卡信息
        /// </summary>
        /// <param name="PPCard"></param>
        /// <returns></returns>
        public static bool InsertPrePayCard(PrePayCard PPCard)
        {
            IDBHelper impl = DBUtil.GetInstance();
            // All nine columns are written from the model as given, including createdate and the
            // sold and used flags, so the caller must fill every field before calling.
            string sqlstr = " insert into PrePayCard( cardid,cardpassword,createdate,createid,validdate,price,points,issold,isused ) ";
            sqlstr += " values (@cardid,@cardpassword,@createdate,@createid,@validdate,@price,@points,@issold,@isused) ";
            DbParameter[] dbParam = new DbParameter[]{impl.MakeInParam("cardid",PPCard.Cardid) , 
                impl.MakeInParam("cardpassword",PPCard.Cardpassword),
                impl.MakeInParam("createdate",PPCard.Createdate),
                impl.MakeInParam("createid",PPCard.Createid),
                impl.MakeInParam("validdate",PPCard.Validdate),
                impl.MakeInParam("price",PPCard.Price),
                impl.MakeInParam("points",PPCard.Points),
                impl.MakeInParam("issold",PPCard.Issold),
                impl.MakeInParam("isused",PPCard.Isused)};

            // True when the insert affected at least one row; database errors are not caught and
            // reach the caller.
            if (impl.ExecuteNonQuery(sqlstr, dbParam) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 获取点卡信息列表
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="searchParams"></param>
        /// <param name="noPaging"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<PrePayCard> GetPrePayCardList(int start, int limit, Dictionary<string, string> searchParams, bool noPaging, out int count)
        {
            // sql_where collects " and ..." fragments that are appended after "where 1=1", so an
            // empty dictionary leaves the query unfiltered.
            string sql_where = string.Empty;

            List<DbParameter> dbParams = new List<DbParameter>();
            IDBHelper impl = DBUtil.GetInstance();
            //循环搜索参数
            foreach (KeyValuePair<string, string> sp in searchParams)
            {
                // Each recognised key adds one condition and one parameter, and keys not listed
                // here are ignored. Dictionary keys are unique, so each filter is applied at most
                // once. CardQuantity filters card numbers by substring; for example, the value 123
                // becomes '%123%'.
                if (sp.Key == "CardQuantity")
                {
                    sql_where += " and p.cardid like @cardid";
                    dbParams.Add(impl.MakeInParam("cardid", "%" + sp.Value + "%"));
                }
                else if (sp.Key == "CreateID")
                {
                    // CreateID is also matched with LIKE, with wildcards on both sides of the
                    // value.
                    sql_where += " and p.CreateID like @CreateID";
                    dbParams.Add(impl.MakeInParam("CreateID", "%" + sp.Value + "%"));
                }
                else if (sp.Key == "Price")
                {
                    sql_where += " and p.Price = @Price";
                    dbParams.Add(impl.MakeInParam("Price", sp.Value));
                }
                else if (sp.Key == "Points")
                {
                    sql_where += " and p.Points = @Points";
                    dbParams.Add(impl.MakeInParam("Points", sp.Value));
                }
                else if (sp.Key == "formDateTime")
                {
                    sql_where += " and p.createdate >= @formDateTime";
                    // The G format does not change a string argument, so the date text is bound as
                    // a parameter exactly as it was supplied.
                    dbParams.Add(impl.MakeInParam("formDateTime", string.Format("{0:G}", sp.Value)));
                }
                else if (sp.Key == "toDateTime")
                {
                    sql_where += " and p.createdate <= @toDateTime";
                    dbParams.Add(impl.MakeInParam("toDateTime", string.Format("{0:G}", sp.Value)));
                }
                else if (sp.Key == "formDateTime2")
                {
                    sql_where += " and p.validdate >= @formDateTime2";
                    dbParams.Add(impl.MakeInParam("formDateTime2", string.Format("{0:G}", sp.Value)));
                }
                else if (sp.Key == "toDateTime2")
                {
                    sql_where += " and p.validdate <= @toDateTime2";
                    dbParams.Add(impl.MakeInParam("toDateTime2", string.Format("{0:G}", sp.Value)));
                }
                else if (sp.Key == "isSold")
                {
                    sql_where += " and p.isSold = @isSold";
                    // Convert.ToInt32 throws FormatException when the value is not an integer
                    // string; the same holds for isUsed below.
                    dbParams.Add(impl.MakeInParam("isSold", Convert.ToInt32(sp.Value)));
                }
                else if (sp.Key == "isUsed")
                {
                    sql_where += " and p.isUsed = @isUsed";
                    dbParams.Add(impl.MakeInParam("isUsed", Convert.ToInt32(sp.Value)));
                }
            }

            string sql = string.Empty;
            count = 0;
            // When noPaging is true, every matching row is returned with no paging and count stays 0.
            if (noPaging)
            {
                sql = "select cardid,cardpassword,createdate,createid,validdate,price,points,issold,isused from PrePayCard p where 1=1 " + sql_where + " order by createdate desc";
            }
            else
            {
                // Paging skips the first start rows by excluding the card numbers returned by a
                // "top start" subquery that uses the same filters and ordering, then takes the
                // next limit rows. For example, start 20 and limit 10 return rows 21 to 30 in
                // newest-first createdate order. sql_where appears twice but each parameter name
                // only once, so one parameter set serves both.
                sql = " select top " + limit + " cardid,cardpassword,createdate,createid,validdate,price,points,issold,isused ";
                sql += " from prepaycard p where p.cardid not in(select top " + start + " p.cardid from prepaycard p where 1=1 " + sql_where + " order by p.createdate desc ) " + sql_where + " order by p.createdate desc ";

                //获取总记录数
                string sSqlCount = " select count(*) from  prepaycard p where 1=1 " + sql_where;
                // count is the total number of matching rows regardless of paging, so callers can
                // work out page numbers. It uses the same parameter array as the page query.
                count = Convert.ToInt32(impl.ExecuteScalar(sSqlCount, dbParams.ToArray()));
            }

            List<PrePayCard> listPPCard = new List<PrePayCard>();

            DataTable dt = new DataTable();
            impl.Fill(dt, sql, dbParams.ToArray());

            foreach (DataRow dr in dt.Rows)
            {
                PrePayCard PPCard = new PrePayCard();
                PPCard.Cardid = Convert.ToString(dr["cardid"]);
                PPCard.Cardpassword = Convert.ToString(dr["cardpassword"]);
                PPCard.Createdate = Convert.ToDateTime(dr["createdate"]);
                PPCard.Createid = Convert.ToInt32(dr["createid"]);
                PPCard.Validdate = Convert.ToDateTime(dr["validdate"]);
                PPCard.Price = Convert.ToDecimal(dr["price"]);
                PPCard.Points = Convert.ToDecimal(dr["points"]);
                // The two flag columns go through DBUtil.DB2Value with 0 as the fallback argument,
                // whereas every other column here is converted directly.
                PPCard.Issold = Convert.ToInt32(DBUtil.DB2Value(dr["issold"], 0));
                PPCard.Isused = Convert.ToInt32(DBUtil.DB2Value(dr["isused"], 0));

                listPPCard.Add(PPCard);
            }
            return listPPCard;

        }


        /// <summary>
        /// 判断点卡是否存在并且有效
        /// param:卡号
        /// </summary>
        /// <returns></returns>
        public static bool CardIsVaild(string cardid)
        {
            // A card counts as valid only if its row exists, IsUsed is 0 and the database server's
            // current time is strictly before ValidDate. The password is not checked and IsSold
            // plays no part.
            string sql = "select cardid from PrePayCard where cardid=@cardid and IsUsed=0 and getdate()<ValidDate";

            IDBHelper impl = DBUtil.GetInstance();
            using (IDataReader idr = impl.ExecuteReader(sql, impl.MakeInParam("cardid", cardid)))
            {
                if (idr.Read())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 判断点卡卡号和密码是否存在，用于修改点卡前校验点卡卡号和密码是否存在
        /// param:卡号 =〉cardid、密码
        /// </summary>
        public static bool CheckPwdIsVaild(string cardid, string pwd)
        {
            // True when a row matches both the card number and the password, whatever its used,
            // sold or expiry state.
            string sql = "select cardid from PrePayCard where cardid=@cardid and cardpassword=@cardpassword";

            IDBHelper impl = DBUtil.GetInstance();
            using (IDataReader idr = impl.ExecuteReader(sql, impl.MakeInParam("cardid", cardid), impl.MakeInParam("cardpassword", pwd)))
            {
                if (idr.Read())
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// 用于批量删除预付点卡
        /// </summary>
        /// <param name="cardIds"></param>
        /// <returns></returns>
        public static bool DelPrePaidCard(string cardIds)
        {
            // The string returned by DALUtil.CheckIntArray is placed directly inside the IN list.
            // The result is true when at least one card row was deleted and false when none
            // matched.
            string sqlstr = "delete from PrePayCard where cardid in (" + DALUtil.CheckIntArray(cardIds) + ")";

            if (DBUtil.GetInstance().ExecuteNonQuery(sqlstr) > 0)
            {
                return true;
            }
            else
                return false;
        }
    }
}
