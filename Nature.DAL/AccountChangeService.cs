/*
 * Reads and writes the AccountChange ledger, the per-user Account balance and the CoursesUsers
 * consumption record, using the IDBHelper returned by DBUtil.GetInstance(). Category 1 rows carry
 * points activity and category 0 rows carry money activity. The list and table readers filter on
 * one category and optionally on a name substring, a date range or a type. They page with a TOP n
 * ... NOT IN (TOP start ...) pattern, while a separate COUNT query with the same filter fills the
 * out count, and the export methods run the same filters without paging. Each ledger write is sent
 * together with its Account balance update as one batch inside a helper transaction, after a
 * balance check that runs before the transaction starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common;
namespace Nature.DAL
{
    /// <summary>
    /// Static and field-free: every method obtains its own helper from DBUtil.GetInstance(), so
    /// nothing carries over between calls except what is stored in the database.
    /// </summary>
    public class AccountChangeService
    {
        public static AccountChange GetAccountChange(int userID)
        {
            // No ORDER BY, so when a user has several ledger rows the one mapped is whichever the
            // reader yields first.
            string sqlText = "select userid,eventdate,category,type,description,points,money,saleuserid,cardid,courseid,paperid,starttime,endtime,during from AccountChange ";
            sqlText += " where userid=@userid ";
            IDBHelper helper = DBUtil.GetInstance();
            // The user id is bound as a parameter; the reader is disposed by the using block on
            // both return paths.
            using (IDataReader rdr = helper.ExecuteReader(sqlText, new DbParameter[] { helper.MakeInParam("userid", userID) }))
            {
                // A single Read decides the result: one mapped row if any exist, otherwise null.
                if (rdr.Read())
                {
                    AccountChange ac = new AccountChange();
                    ac.Userid = Convert.ToInt32(rdr["userid"]);
                    ac.Eventdate = Convert.ToDateTime(rdr["eventdate"]);
                    ac.Category = Convert.ToInt32(rdr["category"]);
                    ac.Type = Convert.ToInt32(rdr["type"]);
                    ac.Description = Convert.ToString(rdr["description"]);
                    ac.Points = Convert.ToDecimal(rdr["points"]);
                    ac.Money = Convert.ToDecimal(rdr["money"]);
                    // Optional integer columns go through DB2Value with 0 as the fallback before
                    // Convert.ToInt32.
                    ac.Saleuserid = Convert.ToInt32(DBUtil.DB2Value(rdr["saleuserid"], 0));
                    ac.Cardid = Convert.ToString(rdr["cardid"]);
                    ac.Courseid = Convert.ToInt32(DBUtil.DB2Value(rdr["courseid"], 0));
                    ac.Paperid = Convert.ToInt32(DBUtil.DB2Value(rdr["paperid"], 0));
                    // The fallback here is null; if DB2Value hands it back,
                    // Convert.ToDateTime(null) yields DateTime.MinValue, so a missing time
                    // surfaces as MinValue rather than null.
                    ac.Starttime = Convert.ToDateTime(DBUtil.DB2Value(rdr["starttime"], null));
                    ac.Endtime = Convert.ToDateTime(DBUtil.DB2Value(rdr["endtime"], null));
                    ac.During = Convert.ToInt32(DBUtil.DB2Value(rdr["during"], 0));
                    // Closed explicitly before returning; the surrounding using would dispose it
                    // as well.
                    rdr.Close();
                     
                    return ac;
                }
                rdr.Close();
                 
                return null;
            }
        }

        #region  积分账户统计
          /// <summary>
        /// 获取账户变化记录（积分账户统计）
        /// </summary>
        /// <returns></returns>
        public static List<AccountChange> GetAccountChangeList(int start, int limit, string UserorTrueName, out int count)
        {
            // limit and start are ints spliced into the TOP clauses. For example, start=20 and
            // limit=10: the inner query picks the 20 newest event dates and the outer query
            // returns the next 10 newest, items 21 to 30. With start=0 the inner TOP 0 returns
            // nothing, NOT IN excludes nothing, and the first page comes back.
            string sql = "select top " + limit + " ac.userid,u.name,u.chinesename,ac.eventdate,ac.category,ac.type,ac.description,ac.points,ac.money,ac.saleuserid,ac.cardid,ac.courseid,ac.paperid,ac.starttime,ac.endtime,ac.during from AccountChange ac";
            sql += " inner join userinfo u on ac.userid=u.userid ";
            // The inner skip query repeats the name filter and category=1 with the same descending
            // order, so the skipped rows come from the same set the outer query pages through.
            sql += " where (u.[name] like @userName or u.chinesename like @chinesename) and ac.category=1 and ac.EventDate not in(select top " + start + " ac.EventDate from accountchange ac ";
            sql += " inner join userinfo u on ac.userid=u.userid where (u.[name] like @userName or u.chinesename like @chinesename) and ac.category=1 order by ac.eventdate desc ) order by ac.eventdate desc ";
            // Counts every matching row across all pages; callers use it for the total, not the
            // page size.
            string countSql = " select count(*) from  AccountChange ac inner join userinfo u on ac.userid=u.userid where (u.[name] like @userName or u.chinesename like @chinesename) and ac.category=1 ";

            IDBHelper helper = DBUtil.GetInstance();
            // Both LIKE parameters carry the same text wrapped in %; a null or empty argument
            // becomes "%%", which matches every non-null login or real name.
            DbParameter[] arr = new DbParameter[] {
                helper.MakeInParam("userName","%"+UserorTrueName+"%"),
                helper.MakeInParam("chinesename","%"+UserorTrueName+"%")
            };

            // The count runs first, then Fill reuses the same parameter array for the page query.
            count = Convert.ToInt32(helper.ExecuteScalar(countSql, arr));
            List<AccountChange> list = new List<AccountChange>();
            DataTable dt = new DataTable();
            // u.name and u.chinesename are loaded into the DataTable but not copied onto the
            // AccountChange objects below.
            helper.Fill(dt, sql,arr );
            foreach (DataRow dr in dt.Rows)
            {
                AccountChange ac = new AccountChange();
                ac.Userid = Convert.ToInt32(dr["userid"]);
                ac.Eventdate = Convert.ToDateTime(dr["eventdate"]);
                ac.Category = Convert.ToInt32(dr["category"]);
                ac.Type = Convert.ToInt32(dr["type"]);
                ac.Description = Convert.ToString(dr["description"]);
                ac.Points = Convert.ToDecimal(dr["points"]);
                ac.Money = Convert.ToDecimal(dr["money"]);
                ac.Saleuserid = Convert.ToInt32(DBUtil.DB2Value(dr["saleuserid"], 0));
                ac.Cardid = Convert.ToString(dr["cardid"]);
                ac.Courseid = Convert.ToInt32(DBUtil.DB2Value(dr["courseid"], 0));
                ac.Paperid = Convert.ToInt32(DBUtil.DB2Value(dr["paperid"], 0));
                // Same DateTime.MinValue outcome as in GetAccountChange when the start or end time
                // comes back as the null fallback.
                ac.Starttime = Convert.ToDateTime(DBUtil.DB2Value(dr["starttime"], null));
                ac.Endtime = Convert.ToDateTime(DBUtil.DB2Value(dr["endtime"], null));
                ac.During = Convert.ToInt32(DBUtil.DB2Value(dr["during"], 0));
                list.Add(ac);
            }
            return list;
        }

        /// <summary>
        /// 获取积分得失统计表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAccountChangeTable(int start, int limit, string UserorTrueName, out int count)
        {
            // Builds one row per user from category 1 ledger rows: the summed points as
            // CtotalPoints and the summed during as totalusedtime. The current points and
            // lastpoints come from the joined Account row, so users without an Account row do not
            // appear.
            string cmdText = "select top " + limit + " ac.userid,u.name,u.chinesename,ac.CtotalPoints,ac.totalusedtime,a.points,a.lastpoints from( ";          
            cmdText += " select userid,sum(ac.points) CtotalPoints,sum(ac.during) totalusedtime ";            
            cmdText += " from AccountChange ac where ac.category=1 group by userid) ac ";
            cmdText += " inner join account a on a.userid=ac.userid ";
            cmdText += " inner join userinfo u on ac.userid=u.userid ";
            // Pages by ascending userid. The skip list is built from the same grouped,
            // Account-joined, name-filtered set, so start=40 and limit=20 returns users 41 to 60
            // in userid order.
            cmdText += " where ac.userid not in(select top " + start + " ac.userid from (select userid from AccountChange ac where ac.category=1 group by userid) ac ";
            cmdText += " inner join account a on a.userid=ac.userid ";
            cmdText += " inner join userinfo u on ac.userid=u.userid and (u.[name] like @userName or u.chinesename like @chinesename) order by ac.userid ) and (u.[name] like @userName or u.chinesename like @chinesename) ";
            // The outer ORDER BY must match the inner one for the NOT IN skip to line up with the
            // returned page.
            cmdText += " order by ac.userid ";

            // Counts users, not ledger rows, because it counts the grouped subquery after the same
            // joins and name filter as the page query.
            string sql = "select count(*) from(select userid from AccountChange ac where ac.category=1 group by userid) ac";
            sql += " inner join account a on a.userid=ac.userid ";
            sql += " inner join userinfo u on ac.userid=u.userid ";
            sql += " where (u.[name] like @userName or u.chinesename like @chinesename) ";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] arr = new DbParameter[] {                
                helper.MakeInParam("userName","%"+UserorTrueName+"%"),
                helper.MakeInParam("chinesename","%"+UserorTrueName+"%")
            };

            count = Convert.ToInt32(helper.ExecuteScalar(sql,arr ));
            DataTable dt = new DataTable();
            // Returned as a raw DataTable whose column names come straight from the select list
            // above.
            helper.Fill(dt, cmdText,arr );                     
            return dt;
        }                
        #endregion

        /// <summary>
        /// 导出积分得失统计
        /// </summary>
        /// <returns></returns>
        public static DataTable ExportCreditsStatistics(string UserorTrueName)
        {
            // Same per-user points totals as GetAccountChangeTable but without TOP or NOT IN, so
            // every matching user is returned in userid order.
            string sql = "select  ac.userid,u.name,u.chinesename,ac.CtotalPoints,ac.totalusedtime,a.points,a.lastpoints from( ";
            sql += " select userid,sum(ac.points) CtotalPoints,sum(ac.during) totalusedtime ";
            sql += " from AccountChange ac where ac.category=1 group by userid) ac ";
            sql += " inner join account a on a.userid=ac.userid ";
            sql += " inner join userinfo u on ac.userid=u.userid ";
            sql += " where  (u.[name] like @userName or u.chinesename like @chinesename) ";
            sql += " order by ac.userid ";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] arr = new DbParameter[] {                
                helper.MakeInParam("userName","%"+UserorTrueName+"%"),
                helper.MakeInParam("chinesename","%"+UserorTrueName+"%")
            };
            DataTable dt = new DataTable();
            // The whole result is loaded into memory in one Fill.
            helper.Fill(dt, sql, arr);
            return dt;
        }

        #region  积分账户详情
        /// <summary>
        /// 获取账户消费记录
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<AccountChange> GetConsumptionTypeList(int start, int limit, int userID, out int count)
        {
            // Empty strings and a type of 0 switch off every optional filter in the full overload,
            // leaving all category 1 rows for the user.
            return GetConsumptionTypeList(start, limit, userID, out count, "", "", 0);
        }
        /// <summary>
        /// 获取账户消费记录
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="userID"></param>
        /// <param name="count"></param>
        /// <param name="startTime"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public static List<AccountChange> GetConsumptionTypeList(int start, int limit, int userID, out int count, string startTime, string EndTime, int type)
        {
            // sqlWhere collects optional AND clauses while listPar collects their parameters. The
            // same fragment is spliced into the skip subquery, the outer query and the count, so
            // all three see one filtered set.
            string sqlWhere=string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> listPar = new List<DbParameter>();
            if (!string.IsNullOrEmpty(startTime))
            {
                // Both bounds are passed as strings and compared against eventdate in the
                // database; each bound is inclusive.
                sqlWhere += " and eventdate >= @formDateTime ";
                listPar.Add(helper.MakeInParam("formDateTime", startTime.ToString()));
            }
            if (!string.IsNullOrEmpty(EndTime))
            {
                sqlWhere += " and eventdate <= @toDateTime ";
                listPar.Add(helper.MakeInParam("toDateTime", EndTime.ToString()));
            }
            // A type of 0 or below adds no clause, so every type is included.
            if (type > 0)
            {
                sqlWhere += " and type=@type ";
                listPar.Add(helper.MakeInParam("type",type));
            }
            // userID is always bound, because every query below filters on @userID.
            listPar.Add(helper.MakeInParam("userID", userID));

            // Only the points-related columns are selected, and the mapping loop reads only these;
            // Money, Saleuserid and the rest keep their defaults.
            string sqlText = " select top " + limit + " userid,eventdate,category,type,description,points from accountchange where category=1 and userid=@userID ";
            // Paging example: start=10 and limit=10 with a date filter skips the 10 newest
            // filtered event dates and returns the next 10, newest first.
            sqlText += " and eventdate not in(select top " + start + " eventdate from accountchange where category=1 and userid=@userID " + sqlWhere + " order by eventdate desc) ";
            sqlText += sqlWhere;
            sqlText += " order by eventdate desc";

            string sqlCount = "select count(*) from accountchange where category=1 and userid=@userID  " + sqlWhere;
            // Each command gets its own array from listPar.ToArray(), built from the same
            // parameter objects.
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, listPar.ToArray()));

            List<AccountChange> list = new List<AccountChange>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlText, listPar.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                AccountChange ac = new AccountChange();
                ac.Userid = Convert.ToInt32(dr["userid"]);
                ac.Eventdate = Convert.ToDateTime(dr["eventdate"]);
                ac.Category = Convert.ToInt32(dr["category"]);
                ac.Type = Convert.ToInt32(dr["type"]);
                ac.Description = Convert.ToString(dr["description"]);
                ac.Points = Convert.ToDecimal(dr["points"]);
                list.Add(ac);
            }
            return list;
        }


        /// <summary>
        /// 获取人民币账户统计(表格数据)
        /// </summary>
        /// <returns></returns>
        public static DataTable GetRCStatisticsTable(int start, int limit, string userTrueName, out int count)
        {
            // Money account view: per-user sums of money and points over category 0 rows, paged by
            // ascending userid and filtered on login or real name.
            string sqlText = "select top " + limit + " ac.userid,u.name,u.chinesename,ac.totalmoney,ac.points from  ";
            // sqlsource is reused both in the outer FROM and inside the skip subquery, so the
            // skipped ids come from the same grouped and joined set.
            string sqlsource = " (select userid,sum([money]) totalmoney,sum(points) points from accountchange where category=0 group by userid) ac ";
            sqlsource += " inner join userinfo u on ac.userid=u.userid ";
            sqlText += sqlsource;
            // Example: start=0 gives TOP 0 in the subquery, so the first limit users by userid are
            // returned.
            sqlText += " where ac.userid not in(select top " + start + " ac.userid from " + sqlsource + " where (u.[name] like @userName or u.chinesename like @chinesename) order by ac.userid) ";
            sqlText += " and (u.[name] like @userName or u.chinesename like @chinesename) order by ac.userid ";

            // This count also joins Account, so it counts only users who have an Account row as
            // well as matching category 0 rows.
            string sqlCount = "select count(*) totalcount from ( ";
            sqlCount += " select userid,sum([money]) totalmoney from accountchange where category=0 group by userid) ac ";
            sqlCount += " inner join account on ac.userid=account.userid ";
            sqlCount += " inner join userinfo u on ac.userid=u.userid where (u.[name] like @userName or u.chinesename like @chinesename)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] arr = new DbParameter[] {
                helper.MakeInParam("userName","%"+userTrueName+"%"),
                helper.MakeInParam("chinesename","%"+userTrueName+"%")
            };
            // The count query runs first, then the page query runs with the same two LIKE
            // parameters.
            count =Convert.ToInt32( helper.ExecuteScalar(sqlCount, arr));
            DataTable dt = new DataTable();            
            helper.Fill(dt, sqlText, arr);            
            return dt;
        }
        #endregion

        /// <summary>
        /// 获取人民币充值详情记录
        /// </summary>
        /// <returns></returns>
        public static List<AccountChange> getRCStatisticsDetails(int start, int limit, int userID, out int count)
        {
            // Defaults to no date bounds and all types, as in the full overload.
            return getRCStatisticsDetails(start, limit, userID, out count, "", "", 0);
        }
        /// <summary>
        /// 获取人民币充值详情记录
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="userID"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<AccountChange> getRCStatisticsDetails(int start, int limit, int userID, out int count, string startTime, string EndTime, int type)
        {
            // Same optional filter builder as GetConsumptionTypeList, applied here to category 0
            // rows.
            string sqlWhere = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> listPar = new List<DbParameter>();
            if (!string.IsNullOrEmpty(startTime))
            {
                sqlWhere += " and eventdate >= @formDateTime ";
                listPar.Add(helper.MakeInParam("formDateTime", startTime.ToString()));
            }
            if (!string.IsNullOrEmpty(EndTime))
            {
                sqlWhere += " and eventdate <= @toDateTime ";
                listPar.Add(helper.MakeInParam("toDateTime", EndTime.ToString()));
            }
            if (type > 0)
            {
                sqlWhere += " and type=@type ";
                listPar.Add(helper.MakeInParam("type",type));
            }
            listPar.Add(helper.MakeInParam("userID", userID));

            // The left join on saleuserid keeps rows without a matching sale user; u.name is then
            // null for those rows.
            string sqlText = " select top " + limit + " ac.userid,eventdate,category,type,[description],points,[money],saleuserid,u.name,cardid from accountchange ac  ";
            sqlText += " left join userinfo u on ac.saleuserid=u.userid where category=0 and ac.userid=@userID ";
            // The skip subquery reads accountchange without the join but with the same category,
            // user and sqlWhere filters, keeping it aligned with the outer query.
            sqlText += " and eventdate not in(select top " + start + " eventdate from accountchange where category=0 and userid=@userID " + sqlWhere + " order by eventdate desc) ";
            sqlText += sqlWhere;
            sqlText += " order by eventdate desc";

            string sqlCount = "select count(*) from accountchange where category=0 and userid=@userID " + sqlWhere;
            // The total uses the same filtered set as the page so that paging stays consistent.
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, listPar.ToArray()));

            List<AccountChange> list = new List<AccountChange>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlText, listPar.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                AccountChange ac = new AccountChange();
                ac.Userid = Convert.ToInt32(dr["userid"]);
                ac.Eventdate = Convert.ToDateTime(dr["eventdate"]);
                ac.Category = Convert.ToInt32(dr["category"]);
                ac.Type = Convert.ToInt32(dr["type"]);
                ac.Description = Convert.ToString(dr["description"]);
                ac.Points = Convert.ToDecimal(dr["points"]);
                ac.Money = Convert.ToDecimal(dr["money"]);
                ac.Saleuserid = Convert.ToInt32(DBUtil.DB2Value(dr["saleuserid"], 0));
                // Username falls back to an empty string when no sale user matched the join.
                ac.Username = DBUtil.DB2Value(dr["name"], string.Empty).ToString();
                ac.Cardid = Convert.ToString(dr["cardid"]);       
                list.Add(ac);
            }
            return list;
        }

        /// <summary>
        /// 导出人民币统计记录
        /// </summary>
        /// <returns></returns>
        public static DataTable ExportRCStatistics(string UserorTrueName)
        {
            // Exports all category 0 per-user totals for matching names, without paging. Unlike
            // the paged count, no Account join is applied.
            string sqlText = "select  ac.userid,u.name,u.chinesename,ac.totalmoney,ac.points from  ";
            string sqlsource = " (select userid,sum([money]) totalmoney,sum(points) points from accountchange where category=0 group by userid) ac ";
            sqlsource += " inner join userinfo u on ac.userid=u.userid where (u.[name] like @userName or u.chinesename like @chinesename)";
            sqlText += sqlsource;
            sqlText += "  order by ac.userid ";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] arr = new DbParameter[] {                
                helper.MakeInParam("userName","%"+UserorTrueName+"%"),
                helper.MakeInParam("chinesename","%"+UserorTrueName+"%")
            };
            DataTable dt = new DataTable();
            // The two LIKE parameters hold the same %text% value.
            helper.Fill(dt, sqlText, arr);
            return dt;
        }


        #region  人民币详情
        /// <summary>
        /// 导出人民币详情记录
        /// </summary>
        /// <returns></returns>
        public static List<AccountChange> ExportRCDetails(int userID)
        {
            // Empty bounds and type 0 export every category 0 row for the user.
            return ExportRCDetails(userID, "", "", 0);
        }
        /// <summary>
        /// 导出人民币详情记录
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="startTime"></param>
        /// <param name="EndTime"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<AccountChange> ExportRCDetails(int userID, string startTime, string EndTime, int type)
        {
            // Builds the same optional clauses as getRCStatisticsDetails; only the paging and the
            // count are absent.
            string sqlWhere = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> listPar = new List<DbParameter>();
            if (!string.IsNullOrEmpty(startTime))
            {
                sqlWhere += " and eventdate >= @formDateTime ";
                listPar.Add(helper.MakeInParam("formDateTime", startTime.ToString()));
            }
            if (!string.IsNullOrEmpty(EndTime))
            {
                sqlWhere += " and eventdate <= @toDateTime ";
                listPar.Add(helper.MakeInParam("toDateTime", EndTime.ToString()));
            }
            if (type > 0)
            {
                sqlWhere += " and type=@type ";
                listPar.Add(helper.MakeInParam("type",type));
            }
            listPar.Add(helper.MakeInParam("userID", userID));
            string sqlText = " select ac.userid,eventdate,category,type,[description],points,[money],saleuserid,u.name,cardid from accountchange ac  ";
            // Filters are appended directly after the user condition, and the order is newest
            // first.
            sqlText += " left join userinfo u on ac.saleuserid=u.userid where category=0 and ac.userid=@userID " + sqlWhere;
            sqlText += " order by eventdate desc";

            List<AccountChange> list = new List<AccountChange>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlText, listPar.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                AccountChange ac = new AccountChange();
                ac.Userid = Convert.ToInt32(dr["userid"]);
                ac.Eventdate = Convert.ToDateTime(dr["eventdate"]);
                ac.Category = Convert.ToInt32(dr["category"]);
                ac.Type = Convert.ToInt32(dr["type"]);
                ac.Description = Convert.ToString(dr["description"]);
                ac.Points = Convert.ToDecimal(dr["points"]);
                ac.Money = Convert.ToDecimal(dr["money"]);
                ac.Saleuserid = Convert.ToInt32(DBUtil.DB2Value(dr["saleuserid"], 0));
                // Converted through Convert.ToString on the DB2Value result, with an empty-string
                // fallback, so Username is never left null by this line.
                ac.Username = Convert.ToString(DBUtil.DB2Value(dr["name"], string.Empty));
                ac.Cardid = Convert.ToString(dr["cardid"]);           
                list.Add(ac);
            }
            return list;
        }
        /// <summary>
        /// 导出积分消费记录详情
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static List<AccountChange> ExportConsumptionDetails(int userID)
        {
            // Empty bounds and type 0 export all category 1 rows for the user.
            return ExportConsumptionDetails(userID, "", "", 0);
        }
        /// <summary>
        /// 导出积分消费记录详情
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="startTime"></param>
        /// <param name="EndTime"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static List<AccountChange> ExportConsumptionDetails(int userID, string startTime, string EndTime, int type)
        {
            // Same optional clause builder as the paged points list, but the rows are returned
            // unpaged.
            string sqlWhere = string.Empty;
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> listPar = new List<DbParameter>();
            if (!string.IsNullOrEmpty(startTime))
            {
                sqlWhere += " and eventdate >= @formDateTime ";
                listPar.Add(helper.MakeInParam("formDateTime", startTime.ToString()));
            }
            if (!string.IsNullOrEmpty(EndTime))
            {
                sqlWhere += " and eventdate <= @toDateTime ";
                listPar.Add(helper.MakeInParam("toDateTime", EndTime.ToString()));
            }
            if (type > 0)
            {
                sqlWhere += " and type=@type ";
                listPar.Add(helper.MakeInParam("type",type));
            }
            listPar.Add(helper.MakeInParam("userID", userID));
            // Selects only the points-related columns; the fields not read below keep their
            // defaults.
            string sqlText = " select userid,eventdate,category,type,description,points from accountchange where category=1 and userid=@userID " + sqlWhere + " order by eventdate desc";

            List<AccountChange> list = new List<AccountChange>();
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlText, listPar.ToArray());
            foreach (DataRow dr in dt.Rows)
            {
                AccountChange ac = new AccountChange();
                ac.Userid = Convert.ToInt32(dr["userid"]);
                ac.Eventdate = Convert.ToDateTime(dr["eventdate"]);
                ac.Category = Convert.ToInt32(dr["category"]);
                ac.Type = Convert.ToInt32(dr["type"]);
                ac.Description = Convert.ToString(dr["description"]);
                ac.Points = Convert.ToDecimal(dr["points"]);
                list.Add(ac);
            }
            return list;
        }
        #endregion


        /// <summary>
        /// 插入账户变化记录
        /// </summary>
        /// <param name="accChange"></param>
        /// <returns></returns>
        public static bool InsertAccountChange(AccountChange accChange)
        {
            // Writes one ledger row and moves the user's balance. The Account row is created if
            // missing, a spend is checked against the balance, and then the insert and the balance
            // update run as one batch in a transaction. It returns false when the balance is too
            // low or the batch throws.
            IDBHelper helper = DBUtil.GetInstance();

            // Ensures an Account row with two zeroed values exists, so the balance check finds a
            // row and the later update has one to change. This step runs outside the transaction
            // and stays even if the rest fails.
            string sql = "if not exists (select points from account where userid=@userid)\n";
            sql += " insert into Account values(@userid,0,0)";
            helper.ExecuteNonQuery(sql, new DbParameter[] { helper.MakeInParam("userid", accChange.Userid) });

            // Only category 1 is checked. Example: with a balance of 40 and Points of 50 or -50,
            // Math.Abs gives 50, which is above 40, so the method returns false before anything is
            // written to the ledger.
            if (accChange.Category == 1)//消费时检查账户是否结余足够
            {
                string sqlSearch = "select points from account where userid=@userid";
                object obj = helper.ExecuteScalar(sqlSearch, new DbParameter[] { helper.MakeInParam("userid", accChange.Userid) });
                // A null scalar means no Account row was found for the user.
                if (obj == null)
                {
                    return false;
                }
                else
                {
                    if (Convert.ToDecimal(obj) < Math.Abs(accChange.Points))
                    {
                        return false;
                    }
                }
            }

            // The transaction is begun on the helper from this second GetInstance call, and the
            // commit or rollback below uses the same object.
            helper = DBUtil.GetInstance();          
            helper.BeginTransaction();
            
            //增加账户变化信息
            var sql1 = " insert into AccountChange( userid,eventdate,category,type,description,points,money,saleuserid,cardid,courseid,paperid,starttime,endtime,during ) ";
            sql1 += " values (@userid,@eventdate,@category,@type,@description,@points,@money,@saleuserid,@cardid,@courseid,@paperid,@starttime,@endtime,@during) ";
            // changepoints is used only by the balance update. Category 1 always subtracts: Points
            // 50 or -50 gives -50. Category 0 adds Points as given: 30 gives +30. Any other
            // category subtracts Points as given: 30 gives -30. The optional fields go through
            // Null2DB or Zero2DB before binding.
            var para1 = new DbParameter[] {helper.MakeInParam("userid",accChange.Userid),
                                                                helper.MakeInParam("eventdate", accChange.Eventdate),
                                                                helper.MakeInParam("category", accChange.Category),
                                                                helper.MakeInParam("type", accChange.Type),
                                                                helper.MakeInParam("description", DBUtil.Null2DB(accChange.Description)),
                                                                helper.MakeInParam("points",DBUtil.Null2DB(accChange.Points) ),
                                                                helper.MakeInParam("money", DBUtil.Null2DB(accChange.Money)),
                                                                helper.MakeInParam("saleuserid", DBUtil.Zero2DB(accChange.Saleuserid)) ,
                                                                helper.MakeInParam("cardid", DBUtil.Null2DB(accChange.Cardid)),
                                                                helper.MakeInParam("courseid", DBUtil.Zero2DB(accChange.Courseid)) ,
                                                                helper.MakeInParam("paperid", DBUtil.Zero2DB(accChange.Paperid)) ,
                                                                helper.MakeInParam("starttime", DBUtil.Null2DB(accChange.Starttime)),
                                                                helper.MakeInParam("endtime", DBUtil.Null2DB( accChange.Endtime)),
                                                                helper.MakeInParam("during", DBUtil.Zero2DB(accChange.During)),
                                                                helper.MakeInParam("changepoints", accChange.Category == 1 ? -Math.Abs(accChange.Points) : (accChange.Category == 0 ? 1 : -1) * accChange.Points) };

            //修改积分账户余额
            var sql2 = " \n update Account set lastpoints=points,points=points+@changepoints" ;
            // SQL Server evaluates the right-hand sides with the pre-update values, so lastpoints
            // keeps the old balance. Example: points 100 and changepoints -30 give lastpoints 100
            // and points 70.
            sql2 += " where userid=@userid";

            // Joined into one batch so a single ExecuteNonQuery inserts the ledger row and moves
            // the balance within the open transaction.
            sql1 = sql1 + sql2;

            try
            {
                helper.ExecuteNonQuery(sql1, para1);
                helper.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure of the batch is logged with its message and stack trace, the
                // transaction is rolled back, and false is returned instead of rethrowing.
                Logger.Log(Logger.LEVEL.ERROR, "InsertAccountChange", ex.Message + "\n" + ex.StackTrace);
                helper.RollbackTransaction();
                return false;
            }
        }

        #region  课程和积分相关
        /// <summary>
        /// 获取某个课程的消费状态
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static CourseConsumeStatus GetCourseConsumeStatus(int courseID, int studentUserID)
        {
            // Reads the consumption record for one course and student; the key is the pair of
            // course id and user id.
            string sqlText = "SELECT [CourseID], [UserID],[StartDate],[EndDate], [LastConsumeTime], [During],[Status] FROM [CoursesUsers] where Courseid=@courseid and Userid=@userid";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader rdr = helper.ExecuteReader(sqlText, new DbParameter[] { 
                helper.MakeInParam("courseid",courseID),
                helper.MakeInParam("userid", studentUserID) }))
            {
                if (rdr.Read())
                {
                    CourseConsumeStatus status = new CourseConsumeStatus();
                    status.CourseID = Convert.ToInt32(rdr["CourseID"]);
                    status.StudentUserID =Convert.ToInt32(rdr["userID"]);
                    // The three date columns go through DBDateTime2Null before being stored on the
                    // status.
                    status.StartTime = DBUtil.DBDateTime2Null(rdr["StartDate"]);
                    status.EndTime = DBUtil.DBDateTime2Null(rdr["EndDate"]);
                    status.LastConsumeTime = DBUtil.DBDateTime2Null(rdr["LastConsumeTime"]);
                    // During and Status use DB2Value with a fallback of 0.
                    status.During = Convert.ToInt32(DBUtil.DB2Value(rdr["During"],0));
                    status.Status = Convert.ToInt32(DBUtil.DB2Value(rdr["Status"],0));
                    rdr.Close();
                    return status;
                }
                rdr.Close();
                // Never returns null. When no row exists, the caller gets a status with the given
                // ids, no last consume time and During 0; StartTime, EndTime and Status keep
                // whatever CourseConsumeStatus starts them at.
                return new CourseConsumeStatus
                 {
                     CourseID = courseID,
                     StudentUserID = studentUserID,
                     LastConsumeTime = null,
                     During = 0                     
                 };
            }
        }

        /// <summary>
        /// 保存课程消费状态
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public static bool SaveCourseConsumeStatus(CourseConsumeStatus status)
        {
            // Upsert in one batch keyed on course and user. Both branches write the dates and
            // During and force Status to 1, whatever Status the passed object holds.
            string sql = " if not exists (select courseid from CoursesUsers where courseid=@courseid and UserID=@userid)";
            sql+=" insert into CoursesUsers( [CourseID], [UserID], [StartDate],[EndDate],[LastConsumeTime], [During],Status ) ";
            sql += " values (@courseid,@userid,@starttime,@endtime,@lastconsumetime,@during,1) ";
            sql += " else update CoursesUsers set LastConsumeTime=@lastconsumetime,StartDate=@starttime,EndDate=@endtime,During=@during,Status=1 where courseid=@courseid and  UserID=@userid";
            IDBHelper helper = DBUtil.GetInstance();
            // Status is not bound, because the SQL writes the literal 1; the nullable dates go
            // through Null2DB.
            var para = new DbParameter[] { 
                helper.MakeInParam("courseid",status.CourseID),
                helper.MakeInParam("userid", status.StudentUserID),
                helper.MakeInParam("starttime", DBUtil.Null2DB(status.StartTime)),
                helper.MakeInParam("endtime", DBUtil.Null2DB(status.EndTime)),
                helper.MakeInParam("lastconsumetime", DBUtil.Null2DB(status.LastConsumeTime)),
                helper.MakeInParam("during", status.During)
            };
            // No transaction and no catch: an exception from ExecuteNonQuery reaches the caller.
            helper.ExecuteNonQuery(sql, para);
            // Returns true whenever the batch completes, whether it inserted or updated.
            return true;
        }
        #endregion


        /// <summary>
        /// 修改会员账户
        /// </summary>
        /// <param name="ac"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public static bool UpdateAccount(AccountChange ac,decimal points)
        {
            // Adjusts an existing ledger row and deducts points from the balance. The balance is
            // checked first, then the row update and the deduction run together in one transaction
            // on this same helper.
            IDBHelper helper = DBUtil.GetInstance();
            string sqlSearch = "select points from account where userid=@userid";
            // A null scalar means the user has no Account row, and the method returns false.
            object obj = helper.ExecuteScalar(sqlSearch, new DbParameter[] { helper.MakeInParam("userid", ac.Userid) });
            if (obj == null)
            {
                return false;
            }
            else
            {
                // Example: a balance of 20 with points of 30 or -30 fails, because Math.Abs gives
                // 30; a balance of 100 with points of 30 passes.
                if (Convert.ToDecimal(obj) < Math.Abs(points))
                {
                    return false;
                }
            }

            // The transaction starts only after the check passes, so a failed check leaves nothing
            // open.
            helper.BeginTransaction();

            //修改账户变化信息
            var sql1 = " Update AccountChange set points=@points,[description]=@description,Endtime=@endtime  where userid=@userid and datediff(second,eventdate,@eventdate)=0 and courseid=@courseid";
            // The ledger row is found by user, course and event time: datediff(second, ...) = 0
            // means both times fall in the same whole second. The points written to the row come
            // from ac.Points and are separate from the deductpoints amount taken off the balance.
            var para1 = new DbParameter[] {helper.MakeInParam("userid",ac.Userid),
                                                                helper.MakeInParam("eventdate", ac.Eventdate),
                                                                helper.MakeInParam("description", ac.Description),
                                                                helper.MakeInParam("points",ac.Points ),
                                                                helper.MakeInParam("courseid", ac.Courseid),
                                                                helper.MakeInParam("endtime", ac.Endtime),
                                                                helper.MakeInParam("deductpoints", points) };

            //修改积分账户余额
            var sql2 = " \n update Account set lastpoints=points,points=points-@deductpoints  where userid=@userid";                        

            // Concatenated so that the row update and the balance deduction run as one
            // ExecuteNonQuery. points is subtracted as given, and lastpoints keeps the old value;
            // for example, 100 minus 30 leaves lastpoints 100 and points 70.
            sql1 = sql1 + sql2;

            try
            {
                // If no ledger row matches, the update touches nothing, yet the deduction still
                // runs and true is returned.
                helper.ExecuteNonQuery(sql1, para1);
                helper.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged under the method name, the transaction is rolled back, and
                // false is returned.
                Logger.Log(Logger.LEVEL.ERROR, "UpdateAccount", ex.Message + "\n" + ex.StackTrace);
                helper.RollbackTransaction();
                return false;
            }
        }
    }
}
