/*
 * Lists and records location-tagged sign-ins against sign projects, and manages those projects,
 * using the LearnSignRecord and SignProject tables. The three list methods share one shape. Each
 * builds a where clause from filters, adds top limit when limit is positive, and skips the first
 * start rows with a nested top start subquery under the same filter ordered by LastDatetime
 * descending. Each then fills a DataTable and runs a count with the same joins and filter for the
 * out count. Inserts stamp LastDatetime with the server's GETDATE(). DelProject removes a
 * project's sign records and then the project inside one TransactionScope.
 */
using System;
using System.Collections.Generic;
using Nature.DAL.Util;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using Nature.Common;
using System.Transactions;


namespace Nature.DAL
{
    public class LearnSignRecordService
    {
        /// <summary>
        /// 获取签到记录列表
        /// </summary>
        /// <param name="dicParam">查询条件</param>
        /// <param name="groupID"></param>
        /// <param name="projectid">签到项目ID</param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetSignRecordList(Dictionary<string, string> dicParam, string groupID, int projectid, int limit, int start,out int count)
        {
            List<DbParameter> paraList = new List<DbParameter>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            count = 0;
            // projectid is spliced in as an int, and where 1= 1 lets each later condition start
            // with "and".
            string strWhere = " where 1= 1 and lsr.ProjectID = " + projectid + " ";
            #region 查询条件
            // Names match as substrings through like '%…%', with single quotes doubled for the
            // literal. A % or _ inside the value still acts as a LIKE wildcard.
            if (dicParam.ContainsKey("userName"))
            {
                string userName = dicParam["userName"];
                userName = userName.Replace("'", "''");
                strWhere+= " and u.Name like '%" + userName + "%' ";
            }
            if (dicParam.ContainsKey("trueName"))
            {
                string trueName = dicParam["trueName"];
                trueName = trueName.Replace("'", "''");
                strWhere += " and u.ChineseName like '%" + trueName + "%' ";
            }
            //学习时间
            if (dicParam.ContainsKey("learnDateRange"))
            {
                // Each preset runs from midnight today, or midnight 7 or 30 days back, up to now.
                // CONVERT(varchar(10), …, 120) keeps only yyyy-mm-dd, which drops the time of day.
                // A value outside the three presets adds no filter.
                if (dicParam["learnDateRange"] == "今天")
                {
                    strWhere += " and lsr.LastDatetime between CONVERT(varchar(10),GETDATE(),120) and GETDATE() ";
                }
                else if (dicParam["learnDateRange"] == "一周内")
                {
                    strWhere += " and lsr.LastDatetime between CONVERT(varchar(10),GETDATE()-7,120) and GETDATE() ";
                }
                else if (dicParam["learnDateRange"] == "一个月内")
                {
                    strWhere += " and lsr.LastDatetime between CONVERT(varchar(10),GETDATE()-30,120) and GETDATE() ";
                }
            }

            //学习时间区间
            if (dicParam.ContainsKey("unfixBeginTime"))
            {
                // The free bounds are parsed with Convert.ToDateTime in the current culture and
                // rewritten as yyyy-MM-dd HH:mm:ss. An unparsable value throws FormatException.
                // These bounds can be combined with a preset, and all the conditions must then
                // hold.
                strWhere += " and lsr.LastDatetime >= '" + Convert.ToDateTime(dicParam["unfixBeginTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            //学习结束时间区间
            if (dicParam.ContainsKey("unfixEndTime"))
            {
                strWhere += " and lsr.LastDatetime <=  '" + Convert.ToDateTime(dicParam["unfixEndTime"]).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }

            if (dicParam.ContainsKey("BranchGroupID"))
            {
                // The branch ID must parse as an int or Convert.ToInt32 throws, and it filters on
                // the signing user's branch.
                strWhere += " and u.BranchGroupID = " + Convert.ToInt32(dicParam["BranchGroupID"]);
            }
            #endregion
            // An empty groupID or the value "root" means no group filter. Any other value must
            // parse as an int.
            if (!string.IsNullOrEmpty(groupID) && !groupID.Equals("root"))
            {
                strWhere += " and u.userid in (select userid from groupuser where groupid in(" + Convert.ToInt32(groupID) + ")) ";
            }
            string topSql = string.Empty;
            // A limit of 0 or less leaves out top and returns every remaining row.
            if (limit > 0)
                topSql = " top " + limit;
            string strSqlList = "select  " + topSql + " u.USERID, lsr.SignID,lsr.ProjectID,u.NAME,u.CHINESENAME,lsr.LastDatetime from LearnSignRecord lsr inner join userinfo u on u.userid=lsr.userid ";
            strSqlList += strWhere;
            if (start > 0)
            {
                // Skipping applies only when start is positive. For start 20 and limit 10 the page
                // holds the 21st to 30th records, newest first.
                strSqlList += " and SignID not in(select top " + start + " SignID from LearnSignRecord  lsr inner join userinfo u on u.userid=lsr.userid " + strWhere + " order by lsr.LastDatetime desc )";
            }
            strSqlList += " order by lsr.LastDatetime desc";
            string strSqlCount = " select count(1) from LearnSignRecord lsr inner join userinfo u on u.userid=lsr.userid " + strWhere;

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, strSqlList);
            // The count shares the joins and filter of the list but not its paging, so it gives
            // the total number of matching records.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(strSqlCount));

            return dt;
        }
        /// <summary>
        /// 获取用户签到记录
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="learnDateRange"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetSignRecordListByUser(int userID, string learnDateRange, int limit, int start, out int count)
        {
            List<DbParameter> paraList = new List<DbParameter>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            count = 0;
            string strWhere = " where 1= 1 ";
            #region 查询条件
            // Uses the same date presets as GetSignRecordList. Any other learnDateRange, including
            // null, adds no filter.
            if (learnDateRange == "今天")
            {
                strWhere += " and lsr.LastDatetime between CONVERT(varchar(10),GETDATE(),120) and GETDATE() ";
            }
            else if (learnDateRange == "一周内")
            {
                strWhere += " and lsr.LastDatetime between CONVERT(varchar(10),GETDATE()-7,120) and GETDATE() ";
            }
            else if (learnDateRange == "一个月内")
            {
                strWhere += " and lsr.LastDatetime between CONVERT(varchar(10),GETDATE()-30,120) and GETDATE() ";
            }

            // The user ID is the only parameter, so the fill and the count each pass their own
            // @userID.
            strWhere += " and lsr.userID= @userID ";

            #endregion
            string topSql = string.Empty;
            if (limit > 0)
                topSql = " top " + limit;
            // The inner join with SignProject supplies the project name alongside the stored
            // coordinates, and it drops records whose project row is gone.
            string strSqlList = "select  " + topSql + " lsr.USERID,sp.Name, lsr.SignID,lsr.ProjectID,lsr.LastDatetime,longitude,latitude from LearnSignRecord lsr inner join SignProject sp on sp.ProjectID=lsr.ProjectID ";
            strSqlList += strWhere;
            if (start > 0)
            {
                // The skip subquery reuses strWhere, including @userID, so it resolves against the
                // parameter passed to the fill.
                strSqlList += " and SignID not in(select top " + start + " SignID from LearnSignRecord  lsr inner join SignProject sp on sp.ProjectID=lsr.ProjectID  " + strWhere + " order by lsr.LastDatetime desc )";
            }
            strSqlList += " order by lsr.LastDatetime desc";
            string strSqlCount = " select count(1) from LearnSignRecord lsr  inner join SignProject sp on sp.ProjectID=lsr.ProjectID " + strWhere;

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, strSqlList, dbHelper.MakeInParam("userID", userID));
            count = Convert.ToInt32(dbHelper.ExecuteScalar(strSqlCount, dbHelper.MakeInParam("userID", userID)));

            return dt;
        }

        /// <summary>
        /// 获取签到项目列表
        /// </summary>
        /// <param name="dicParam"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable GetSignProjectList(Dictionary<string, string> dicParam, int limit, int start, out int count)
        {
            count = 0;
            string strWhere = " where 1= 1 ";
            #region 查询条件
            if (dicParam.ContainsKey("name"))
            {
                // Project names match as substrings, with single quotes doubled for the literal.
                string userName = dicParam["name"];
                userName = userName.Replace("'", "''");
                strWhere += " and sp.Name like '%" + userName + "%' ";
            }
            if (dicParam.ContainsKey("BranchGroupID"))
            {
                // This filters on the creator's branch through the join with userinfo, and the
                // value must parse as an int.
                strWhere += " and u.BranchGroupID = " + Convert.ToInt32(dicParam["BranchGroupID"]);
            }
            #endregion
            string topSql = string.Empty;
            if (limit > 0)
                topSql = " top " + limit;
            // The inner join on CreateID leaves out projects whose creator has no userinfo row,
            // both here and in the count.
            string strSqlList = "select  " + topSql + " sp.ProjectID,sp.Name,sp.Description,sp.CreateID,sp.LastDatetime from SignProject sp inner join userinfo u on u.userid=sp.CreateID  ";
            strSqlList += strWhere;
            if (start > 0)
            {
                // Skips the first start projects by LastDatetime descending. A limit of 0 or less
                // returns all rows after the skip.
                strSqlList += " and ProjectID not in(select top " + start + " ProjectID from SignProject sp inner join userinfo u on u.userid=sp.CreateID " + strWhere + " order by LastDatetime desc )";
            }
            strSqlList += " order by LastDatetime desc";
            string strSqlCount = " select count(1) from SignProject sp inner join userinfo u on u.userid=sp.CreateID" + strWhere;

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, strSqlList);
            count = Convert.ToInt32(dbHelper.ExecuteScalar(strSqlCount));

            return dt;
        }

        /// <summary>
        /// 学员签到
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="projectID"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        /// <returns></returns>
        public static bool AddSignRecord(int userID, int projectID, float longitude, float latitude)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // LastDatetime comes from the database clock and not from the caller's.
            string strSql = " insert into LearnSignRecord(userID,ProjectID,longitude,latitude, LastDatetime) values(@userID,@projectID,@longitude,@latitude,GETDATE()) ";
            DbParameter[] dbParameters = new DbParameter[]{
                                            dbHelper.MakeInParam("userID", userID),
                                            dbHelper.MakeInParam("projectID", projectID),
                                            dbHelper.MakeInParam("longitude", longitude),
                                            dbHelper.MakeInParam("latitude", latitude)
            };
            if (dbHelper.ExecuteNonQuery(strSql, dbParameters) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 添加签到项目
        /// </summary>
        /// <returns></returns>
        public static bool AddSignProject(string Name, string desc, int createid)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // The creation time comes from GETDATE() on the server.
            string strSql = " insert into SignProject(Name,[Description],[CreateID], LastDatetime)  values(@Name,@Description,@CreateID,GETDATE()) ";
            DbParameter[] dbParameters = new DbParameter[]{
                                            dbHelper.MakeInParam("Name", Name),
                                            dbHelper.MakeInParam("Description", desc),
                                            dbHelper.MakeInParam("CreateID", createid)
            };
            if (dbHelper.ExecuteNonQuery(strSql, dbParameters) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 修改签到项目
        /// </summary>
        /// <param name="projectID"></param>
        /// <param name="name"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static bool UpdateSignProject(int projectID, string name, string desc)
        {
            // LastDatetime is left unchanged, and an unknown projectID returns false.
            string strSql = "update SignProject set Name=@Name,Description=@Description where ProjectID=@ProjectID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[]{
                                            dbHelper.MakeInParam("Name", name),
                                            dbHelper.MakeInParam("Description", desc),
                                            dbHelper.MakeInParam("ProjectID", projectID)
            };
            if (dbHelper.ExecuteNonQuery(strSql, dbParameters) > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 删除签到项目
        /// </summary>
        /// <param name="projectID"></param>
        /// <returns></returns>
        public static bool DelProject(int projectID)
        {
            // The sign records of the project are deleted before the project row.
            string strSqlSR = "Delete LearnSignRecord where ProjectID=@ProjectID  ";
            string strSqlSP = "Delete SignProject where ProjectID=@ProjectID";
            // ts.Complete is reached only after both deletes return. An exception from either one
            // leaves the scope uncompleted, and disposing it then rolls back work enlisted in the
            // ambient transaction.
            using (TransactionScope ts = new TransactionScope())
            {
                try
                {
                    IDBHelper dbHelper = DBUtil.GetInstance();
                    dbHelper.ExecuteNonQuery(strSqlSR, dbHelper.MakeInParam("ProjectID", projectID));
                    int affectedRows = dbHelper.ExecuteNonQuery(strSqlSP, dbHelper.MakeInParam("ProjectID", projectID));
                    ts.Complete();
                    // The result reflects only the project delete. A project with no sign records
                    // still returns true, and an unknown ID returns false even though the record
                    // delete also ran.
                    if (affectedRows > 0)
                        return true;
                    return false;
                }
                catch (TransactionAbortedException)
                {
                    throw;
                }
            }
        }
    }
}
