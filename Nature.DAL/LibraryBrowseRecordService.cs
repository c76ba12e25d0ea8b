/*
 * Reads and updates per-user, per-library browsing statistics in LibraryBrowseRecord, where each
 * row belongs to one UserID and LibraryID pair and holds a browse count and an accumulated
 * duration. The list queries join USERINFO and Library and add an optional name filter bound as
 * LIKE parameters. They page with a TOP limit query that excludes the first start rows through a
 * composite string key. A separate count query reuses the same WHERE text and parameter values.
 * The group queries attach the score of each content's latest practice, and the two update methods
 * upsert a row in a single IF NOT EXISTS insert-else-update batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using Nature.DAL.Util;

namespace Nature.DAL
{
    public class LibraryBrowseRecordService
    {
        /// <summary>
        /// Name-only variant of the dictionary overload, with the same paging. limit and start are
        /// row counts, so limit=10 and start=20 returns the third page of ten.
        /// </summary>
        [Obsolete]
        public static DataTable GetLibraryBrowseRecordList(string searchname, int limit, int start, out int count)
        {
            IDBHelper hepler = DBUtil.GetInstance();
            List<DbParameter> parms = new List<DbParameter>();
            string strWhere = string.Empty;
            // A null or empty searchname adds no WHERE text and no parameters, so every joined
            // record is listed. The value is wrapped in % on both sides, so 'li' matches any NAME
            // or CHINESENAME containing it.
            if (!string.IsNullOrEmpty(searchname))
            {
                strWhere = "  and (u.NAME like @NAME or u.CHINESENAME like @CHINESENAME) ";
                parms.Add(hepler.MakeInParam("NAME", "%" + searchname + "%"));
                parms.Add(hepler.MakeInParam("CHINESENAME", "%" + searchname + "%"));
            }

            // limit is an int and is inlined into TOP. The aliases userName and libraryName keep
            // the user NAME and library NAME apart in the result table.
            string sql = " SELECT top " + limit + " lbr.*,u.NAME as userName,u.UserCode,u.CHINESENAME,l.NAME as libraryName,l.AUTHOR from LibraryBrowseRecord lbr ";
            string sqlFrom = " inner join USERINFO u on lbr.UserID=u.USERID ";
            sqlFrom += " inner join Library l on lbr.LibraryID=l.LibraryID ";
            sql += sqlFrom;
            sql += " where 1=1 " + strWhere;

            string sqlOrderBy = " order by lbr.UserID desc, l.LibraryID desc ";
            // Skips the first start rows. Each row gets a string key of UserID, '_' and LibraryID
            // (user 5, library 12 gives '5_12'), and rows whose key is among the first start keys
            // are excluded. The subquery repeats the joins, filter and ORDER BY so both sides rank
            // rows the same way. With start=0 no exclusion is added.
            if (start > 0)
            {
                sql += " and cast(lbr.UserID as varchar(11))+'_'+cast(l.LibraryID  as varchar(11)) not in( ";
                sql += " select top " + start + " cast(lbr.UserID as varchar(11))+'_'+cast(l.LibraryID  as varchar(11)) from LibraryBrowseRecord lbr ";
                sql += sqlFrom;
                sql += " where 1=1 " + strWhere;
                sql += sqlOrderBy;
                sql += " ) ";
            }
            // The ORDER BY must come after the exclusion clause, because the exclusion is still
            // part of the WHERE.
            sql += sqlOrderBy;

            // The total ignores paging so callers can work out page counts. It reuses strWhere and
            // the same parameter values, so it counts exactly the filtered set.
            string countSql = "SELECT count(*) from LibraryBrowseRecord lbr " + sqlFrom + " where 1=1 " + strWhere;
            DataTable table = new DataTable();
            hepler.Fill(table, sql, parms.ToArray());
            count = Convert.ToInt32(hepler.ExecuteScalar(countSql, parms.ToArray()));
            return table;
        }

        /// <summary>
        /// Filter-driven variant. para may hold searchname, userGroupID (a comma list of group IDs
        /// passed through DALUtil.CheckIntArray before it is inlined) and BranchGroupID. Absent
        /// keys add nothing, and paging and count work as in the string overload.
        /// </summary>
        public static DataTable GetLibraryBrowseRecordList(Dictionary<string, string> para, int limit, int start, out int count)
        {
            IDBHelper hepler = DBUtil.GetInstance();
            List<DbParameter> parms = new List<DbParameter>();
            string strWhere = string.Empty;
            // Only the key's presence is checked here. An empty searchname still adds the filter
            // with the pattern '%%', which matches every non-null name.
            if (para.ContainsKey("searchname"))
            {
                string searchname = para["searchname"];
                strWhere = "  and (u.NAME like @NAME or u.CHINESENAME like @CHINESENAME) ";
                parms.Add(hepler.MakeInParam("NAME", "%" + searchname + "%"));
                parms.Add(hepler.MakeInParam("CHINESENAME", "%" + searchname + "%"));
            }
            if (para.ContainsKey("userGroupID"))
            {
                string groupids = para["userGroupID"];
                // Restricts to users who belong to any of the listed groups, through a subquery on
                // GROUPUSER.
                strWhere += " and u.userID in (select userID from GROUPUSER where groupid in ("+DALUtil.CheckIntArray(groupids)+")) ";
            }
            if (para.ContainsKey("BranchGroupID"))
            {
                // Convert.ToInt32 turns the value into an integer before it is inlined. A
                // non-numeric value throws FormatException before any query runs.
                strWhere += " and u.BranchGroupID =" + Convert.ToInt32(para["BranchGroupID"]);
            }

            string sql = " SELECT top " + limit + " lbr.*,u.NAME as userName,u.UserCode,u.CHINESENAME,l.NAME as libraryName,l.AUTHOR from LibraryBrowseRecord lbr ";
            string sqlFrom = " inner join USERINFO u on lbr.UserID=u.USERID ";
            sqlFrom += " inner join Library l on lbr.LibraryID=l.LibraryID ";
            sql += sqlFrom;
            sql += " where 1=1 " + strWhere;

            string sqlOrderBy = " order by lbr.UserID desc, l.LibraryID desc ";
            if (start > 0)
            {
                sql += " and cast(lbr.UserID as varchar(11))+'_'+cast(l.LibraryID  as varchar(11)) not in( ";
                sql += " select top " + start + " cast(lbr.UserID as varchar(11))+'_'+cast(l.LibraryID  as varchar(11)) from LibraryBrowseRecord lbr ";
                sql += sqlFrom;
                sql += " where 1=1 " + strWhere;
                sql += sqlOrderBy;
                sql += " ) ";
            }
            sql += sqlOrderBy;

            string countSql = "SELECT count(*) from LibraryBrowseRecord lbr " + sqlFrom + " where 1=1 " + strWhere;
            DataTable table = new DataTable();
            hepler.Fill(table, sql, parms.ToArray());
            count = Convert.ToInt32(hepler.ExecuteScalar(countSql, parms.ToArray()));
            return table;
        }

        /// <summary>
        /// Unpaged list for the same name filter. It returns every match and no count.
        /// </summary>
        public static DataTable GetLibraryBrowseRecordList(string searchname)
        {
            IDBHelper hepler = DBUtil.GetInstance();
            List<DbParameter> parms = new List<DbParameter>();
            string strWhere = string.Empty;
            if (!string.IsNullOrEmpty(searchname))
            {
                strWhere = "  and (u.NAME like @NAME or u.CHINESENAME like @CHINESENAME) ";
                parms.Add(hepler.MakeInParam("NAME", "%" + searchname + "%"));
                parms.Add(hepler.MakeInParam("CHINESENAME", "%" + searchname + "%"));
            }

            string sql = " SELECT lbr.*,u.NAME as userName,u.UserCode,u.CHINESENAME,l.NAME as libraryName,l.AUTHOR from LibraryBrowseRecord lbr ";
            string sqlFrom = " inner join USERINFO u on lbr.UserID=u.USERID ";
            sqlFrom += " inner join Library l on lbr.LibraryID=l.LibraryID ";
            sql += sqlFrom;
            sql += " where 1=1 " + strWhere;
            string sqlOrderBy = " order by cast(lbr.UserID as varchar(4))+'_'+cast(l.LibraryID  as varchar(4)) desc ";
            sql += sqlOrderBy;
            DataTable table = new DataTable();
            hepler.Fill(table, sql, parms.ToArray());
            return table;
        }


        /// <summary>
        /// One row per group: average During, average Browses, the number of joined rows and the
        /// average score, with the group Name joined in from GroupInfo.
        /// </summary>
        public static DataTable GetLibraryBrowseRecordsGroup()
        {
            //查处所有组的学习情况
            string sql = "select study.*,g.Name from ( ";
            sql += "select AVG(lbr.During) avgDuring,AVG(Browses) avgBrowses,COUNT(lbr.UserID) usercount,GroupID,AVG(pr.score) score  from LibraryBrowseRecord lbr  ";
            sql += "inner join ContentLibrary cl on cl.LibraryID=lbr.LibraryID  ";
            // Only the highest PracticeID of each content counts, and pr supplies that practice's
            // total, summed over all its PracticeResult rows. The inner joins drop records whose
            // library has no linked content, no practice or no results.
            sql += "inner join Practice p on p.ContentID=cl.ContentID and p.PracticeID=(select MAX( PracticeID) from Practice where ContentID=cl.ContentID)  ";
            sql += "inner join (select PracticeID,SUM(Score) score from PracticeResult  group by PracticeID) pr on pr.PracticeID=p.PracticeID  ";
            // Matches every GroupUser row of the browsing user, so a user in two groups adds to
            // both groups' averages.
            sql += "inner join GroupUser gu on gu.UserID in (select UserID from GroupUser where UserID=lbr.UserID)  ";
            sql += "group by GroupID  ";
            sql += ") as study   ";
            sql += " inner join GroupInfo g on g.GroupID=study.GroupID ";
            DataTable table = new DataTable();
            DBUtil.GetInstance().Fill(table, sql);
            return table;
        }

        /// <summary>
        /// Per-user rows for one group, scored the same way as the group summary. The userName and
        /// trueName keys add LIKE filters, and gtscore and ltscore add bounds on the score. Empty
        /// values and any other keys are ignored.
        /// </summary>
        public static DataTable GetLibraryBrowseRecordDetail(int groupID, Dictionary<string, string> searchParams)
        {
            string whereString = " where 1=1 ";
            string sql = "select lbr.During, Browses ,lbr.UserID,pr.score,u.UserCode,u.NAME,u.CHINESENAME   from LibraryBrowseRecord lbr ";
            sql += "inner join ContentLibrary cl on cl.LibraryID=lbr.LibraryID  ";
            sql += "inner join Practice p on p.ContentID=cl.ContentID and p.PracticeID=(select MAX( PracticeID) from Practice where ContentID=cl.ContentID)  ";
            sql += "inner join (select PracticeID,SUM(Score) score from PracticeResult  group by PracticeID) pr on pr.PracticeID=p.PracticeID  ";
            sql += "inner join GroupUser gu on lbr.UserID=gu.UserID and gu.GroupID=@GroupID  ";
            sql += "inner join USERINFO u on u.USERID=lbr.UserID  ";
            IDBHelper hepler = DBUtil.GetInstance();
            List<DbParameter> parms = new List<DbParameter>();
            parms.Add(hepler.MakeInParam("GroupID", groupID));
            foreach (KeyValuePair<string, string> kv in searchParams)
            {
                if (kv.Key == "userName" && !string.IsNullOrEmpty(kv.Value))
                {
                    whereString += " and u.NAME like @Name ";
                    parms.Add(hepler.MakeInParam("Name", "%" + kv.Value + "%"));
                }
                else if (kv.Key == "trueName" && !string.IsNullOrEmpty(kv.Value))
                {
                    whereString += " and u.CHINESENAME like @trueName ";
                    parms.Add(hepler.MakeInParam("trueName", "%" + kv.Value + "%"));
                }
                else if (kv.Key == "gtscore" && !string.IsNullOrEmpty(kv.Value))
                {
                    // The bound is inclusive. For example, gtscore 60 with ltscore 80 keeps scores
                    // 60 through 80.
                    whereString += "  and pr.score >= @gtscore ";
                    parms.Add(hepler.MakeInParam("gtscore", kv.Value));
                }
                else if (kv.Key == "ltscore" && !string.IsNullOrEmpty(kv.Value))
                {
                    whereString += "  and pr.score <= @ltscore ";
                    parms.Add(hepler.MakeInParam("ltscore", kv.Value));
                }
            }
            sql += whereString;
            DataTable table = new DataTable();
            hepler.Fill(table, sql, parms.ToArray());
            return table;
        }

        /// <summary>
        /// Records one browse. The first call for a user and library pair inserts Browses=1, and
        /// later calls add 1 and set lastupdate to the server time. Returns true when the insert or
        /// update affected a row.
        /// </summary>
        public static bool updateLibraryBrowses(int userid, int libraryid)
        {
            string sql = " if not exists (select userid from LibraryBrowseRecord where userid=@userid and libraryid=@libraryid)  ";
            sql += " insert into LibraryBrowseRecord(UserID,libraryid,Browses) values(@userid,@libraryid,1)";
            sql += " else update LibraryBrowseRecord set Browses=Browses+1,lastupdate=getdate() where userid=@userid and libraryid=@libraryid";
            IDBHelper hepler = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { 
                hepler.MakeInParam("userid",userid), hepler.MakeInParam("libraryid",libraryid)
            };
            if ( hepler.ExecuteNonQuery(sql, parms)>0)
           
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds during to the pair's accumulated time, or inserts it as the first value when no row
        /// exists. For example, 30 and then 45 leaves 75.
        /// </summary>
        public static bool updateLibraryDuring(int userid, int libraryid, int during)
        {
            string sql = " if not exists (select userid from LibraryBrowseRecord where userid=@userid and libraryid=@libraryid)  ";
            sql += " insert into LibraryBrowseRecord(UserID,libraryid,during) values(@userid,@libraryid,@during) ";
            sql += " else update LibraryBrowseRecord set during=during+@during where userid=@userid and libraryid=@libraryid ";

            IDBHelper hepler = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[] { 
                hepler.MakeInParam("userid",userid), hepler.MakeInParam("libraryid",libraryid),hepler.MakeInParam("during",during)
            };
            if (hepler.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }

    }
}
