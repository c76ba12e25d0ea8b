/*
 * Records and ranks the study points users earn, stored in StudyPointGainRecord rows keyed by
 * student, point type and ID. Writes are single statements that insert or update or delete by that
 * key. The paged readers build their optional filter text once and reuse it in the count query,
 * the page query, and the subquery or temp table that holds the rows to skip, so all three see the
 * same filtered set. The total, rank and subtotal queries add the ANSWERSHEET score to each record
 * before summing per user, and subtotal names come from the table USERService.GetUserTable
 * returns.
 */
namespace Nature.DAL
{
    using Nature.DAL.Util;
    using Nature.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;

    public class StudyPointGainRecordService
    {
        /// <summary>
        /// One batch inserts the record when no row has this student, type and ID, and otherwise
        /// overwrites its Points, so calling it twice with the same key leaves one row holding the
        /// latest points. Returns true when either branch affected a row.
        /// </summary>
        public static bool AddorUpdateStudyPointGainRecord(int studentID, string studyPointType, int id, int Points)
        {
            string cmdText = " if not exists ( select studentid from StudyPointGainRecord spgr where studentid=@studentid and studyPointType=@studyPointType and ID=@ID)";
            cmdText = cmdText + " insert into StudyPointGainRecord( [studentid],[studyPointType], [ID], [Points]) ";
            cmdText = cmdText + " values (@studentid,@studyPointType,@ID,@Points) ";
            cmdText = cmdText + " else update StudyPointGainRecord set Points=@Points where studentid=@studentid and studyPointType=@studyPointType and  ID=@ID";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] dbParameters = new DbParameter[] { instance.MakeInParam("studentid", studentID), instance.MakeInParam("studyPointType", studyPointType), instance.MakeInParam("ID", id), instance.MakeInParam("Points", Points) };
            if (instance.ExecuteNonQuery(cmdText, dbParameters) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filters on one student only; in the full overload 0 and empty strings mean no filter.
        /// </summary>
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(int studentid, int start, int limit, out int count)
        {
            return GetStudyPointGainRecordList(studentid, string.Empty, string.Empty, start, limit, out count);
        }

        /// <summary>
        /// Filters on point type only, across all students.
        /// </summary>
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(string StudyType, int start, int limit, out int count)
        {
            return GetStudyPointGainRecordList(0, StudyType, string.Empty, start, limit, out count);
        }

        /// <summary>
        /// Pages over every record without any filter.
        /// </summary>
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(int start, int limit, out int count)
        {
            return GetStudyPointGainRecordList(0, string.Empty, string.Empty, start, limit, out count);
        }

        /// <summary>
        /// Pages by skipping the first start records of the same filtered, newest-first order,
        /// then taking limit rows. Example: start 20, limit 10 gives rows 21 to 30.
        /// </summary>
        public static List<StudyPointGainRecord> GetStudyPointGainRecordList(int studentid, string StudyType, string searchName, int start, int limit, out int count)
        {
            List<StudyPointGainRecord> listPointGainRecord = new List<StudyPointGainRecord>();
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter>();
            // The page size goes straight into top, and where 1=1 lets each optional condition
            // below start with "and". Example: limit 10 reads at most 10 rows.
            string sqlStr = "select top " + limit + " studentid,u.name,u.chineseName,studypointtype,id, points,modifydatetime from StudyPointGainRecord spgr inner join userinfo u on spgr.studentid=u.userid where 1=1 ";
            // The count runs the same joins and filters without paging, giving the total number of
            // matching records rather than the page size.
            string sqlCount = "SELECT count(*) from StudyPointGainRecord spgr inner join userinfo u on spgr.studentid=u.userid where 1=1 ";
            string where = "";
            if (studentid > 0)
            {
                where += "and studentid=@studentid  ";
                parameters.Add(helper.MakeInParam("studentid", studentid));
            }
            if (!string.IsNullOrEmpty(StudyType))
            {
                where += "and studyPointType=@studyPointType  ";
                parameters.Add(helper.MakeInParam("studyPointType", StudyType));
            }
            // The search text is wrapped in % for substring matching and checked against both the
            // login name and the Chinese name, each through its own parameter.
            if (!string.IsNullOrEmpty(searchName))
            {
                where += "and (u.name like @name or u.chineseName like @chineseName)  ";
                parameters.Add(helper.MakeInParam("name", "%" + searchName + "%"));
                parameters.Add(helper.MakeInParam("chineseName", "%" + searchName + "%"));
            }
            // The not exists subquery compares on the full key of student, type and ID, so a
            // record is dropped only when that exact record falls in the skipped block; with start
            // 0 the subquery selects nothing. Because the subquery reuses the where text, it binds
            // the same parameter names as the outer query.
            sqlStr = sqlStr + " and not exists(select 1 from (select top " + start + " spgr.studentid, spgr.studyPointType, spgr.ID from StudyPointGainRecord spgr inner join userinfo u on spgr.studentid=u.userid where 1=1 " + where + " order by modifydatetime desc ) skipped where skipped.studentid=spgr.studentid and skipped.studyPointType=spgr.studyPointType and skipped.ID=spgr.ID) ";
            sqlStr += where;
            sqlStr += " order by modifydatetime desc ";
            sqlCount += where;
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, parameters.ToArray()));
            DataTable dt = new DataTable();
            helper.Fill(dt, sqlStr, parameters.ToArray());
            foreach (DataRow row in dt.Rows)
            {
                StudyPointGainRecord record = new StudyPointGainRecord();
                record.StudentId = Convert.ToInt32(row["studentid"]);
                record.Id = Convert.ToInt32(row["Id"]);
                record.StudyPointType = Convert.ToString(row["studypointtype"]);
                record.Points = Convert.ToInt32(row["Points"]);
                record.ModifyDatetime = Convert.ToDateTime(row["modifydatetime"]);
                record.Name = Convert.ToString(row["name"]);
                record.ChineseName = Convert.ToString(row["chineseName"]);
                listPointGainRecord.Add(record);
            }
            return listPointGainRecord;
        }

        public static List<StudyPointGainRecord> GetSubtotal(string typeName, string searchName, int start, int limit, out int count)
        {
            return GetSubtotal(typeName, searchName, 0, start, limit, out count);
        }

        /// <summary>
        /// Returns one row per user with summed points, highest first, paged. A typeName of "ALL"
        /// disables the type filter and is reported as an empty StudyPointType, while a null
        /// typeName makes Equals throw. The users to skip and the page rows come from the same
        /// filtered query.
        /// </summary>
        public static List<StudyPointGainRecord> GetSubtotal(string typeName, string searchName, int BranchGroupID, int start, int limit, out int count)
        {
            List<StudyPointGainRecord> listSubTotal = new List<StudyPointGainRecord>();
            IDBHelper helper = DBUtil.GetInstance();
            List<DbParameter> parameters = new List<DbParameter>();
            string where = string.Empty;
            string whereRecord = string.Empty;
            string whereUser = string.Empty;
            if (typeName.Equals("ALL"))
            {
                typeName = string.Empty;
            }
            else
            {
                where = where + " and  studyPoint.studyPointType=@studyPointType";
                whereRecord += " and  spgr.studyPointType=@studyPointType";
                parameters.Add(helper.MakeInParam("studyPointType", typeName));
            }
            if (!string.IsNullOrEmpty(searchName))
            {
                whereUser += " and (u.name like @name or u.chineseName like @chineseName)  ";
                parameters.Add(helper.MakeInParam("name", "%" + searchName + "%"));
                parameters.Add(helper.MakeInParam("chineseName", "%" + searchName + "%"));
            }
            if (BranchGroupID > 0)
            {
                whereUser += " and u.BranchGroupID=@BranchGroupID";
                parameters.Add(helper.MakeInParam("BranchGroupID", BranchGroupID));
            }
            // Drops any leftover #tempPoints so that the select into below can create it again
            // when the batch reruns on the same connection.
            string sqlStr = " if exists (select * from  tempdb..sysobjects where id=object_id('tempdb..#tempPoints')) drop   table #tempPoints  ";
            // The temp table holds the top start users by total points, for example the first 20
            // users when start is 20.
            sqlStr = sqlStr + " select * into #tempPoints from( select top " + start + " USERID, SUM(Points) Points from ( ";
            // Each record's points get the ANSWERSHEET score, or 0 through isnull, where the
            // sheet's PAPERID equals the record's ID, its studentID equals the user's name, and
            // studyPointType is 'Paper'.
            sqlStr = sqlStr + " select u.USERID,u.NAME,spgr.studyPointType,spgr.ID, Points=Points+isnull((select score from ANSWERSHEET ans where PAPERID=spgr.ID and studentID=u.name and studyPointType='Paper'),0 ) " + " from StudyPointGainRecord spgr inner join USERINFO u on u.USERID=spgr.studentID  where 1=1 " + whereUser + " ) as studyPoint where 1=1" + where;
            sqlStr += " group by studyPoint.USERID order by Points desc ";
            sqlStr += "   ) as newStudyPoint ";
            string sql = sqlStr + " select top " + limit + " USERID,SUM(Points) Points from  ";
            sql = sql + "  (select u.USERID,u.NAME,spgr.studyPointType,spgr.ID, Points = Points + isnull((select score from ANSWERSHEET ans where PAPERID = spgr.ID and studentID = u.name and studyPointType = 'Paper'),0 ) " + " from StudyPointGainRecord spgr inner join USERINFO u on u.USERID=spgr.studentID where 1=1 " + whereUser + " ) as studyPoint ";
            sql = sql + " where 1=1  " + where;
            // Excluding the users in #tempPoints turns top limit into the next page: with start 20
            // and limit 10 this returns the users ranked 21 to 30.
            sql += " and userid not in(select USERID from #tempPoints)";
            sql += " group by studyPoint.USERID order by Points desc ";
            DataTable dt = new DataTable();
            helper.Fill(dt, sql, parameters.ToArray());
            DataTable dt_userInfo = USERService.GetUserTable();
            // The count sums raw points grouped by student under the same filters, so it counts
            // users that have matching records, not records.
            string sqlCount = "select COUNT(*) from (SELECT sum(Points) as counts  from StudyPointGainRecord spgr inner join userinfo u on spgr.studentid=u.userid where 1=1 " + whereRecord + whereUser + "  group by studentid) as Recordcount ";
            count = Convert.ToInt32(helper.ExecuteScalar(sqlCount, parameters.ToArray()));
            foreach (DataRow row in dt.Rows)
            {
                // Name and ChineseName come from the user table loaded once per call; rows[0]
                // requires that every returned user id is present there.
                DataRow[] rows = dt_userInfo.Select("UserID=" + Convert.ToInt32(row["userid"]));
                StudyPointGainRecord gainRecord = new StudyPointGainRecord();
                gainRecord.StudentId = Convert.ToInt32(row["userid"]);
                gainRecord.Points = Convert.ToInt32(row["Points"]);
                gainRecord.Name = Convert.ToString(rows[0]["Name"]);
                gainRecord.ChineseName = Convert.ToString(rows[0]["ChineseName"]);
                gainRecord.StudyPointType = typeName;
                listSubTotal.Add(gainRecord);
            }
            return listSubTotal;
        }

        /// <summary>
        /// Returns one user's total across all point types, paper scores included, or null when the
        /// user has no records, because the inner join then yields no group.
        /// </summary>
        public static StudyPointGainRecord getMyCreditInfo(int studentID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string sql = " select USERID,SUM(Points) Points from  ";
            sql = sql + "  (select u.USERID,u.NAME,spgr.studyPointType,spgr.ID, Points = Points + isnull((select score from ANSWERSHEET ans where PAPERID = spgr.ID and studentID = u.name and studyPointType = 'Paper'),0 ) " + " from StudyPointGainRecord spgr inner join USERINFO u on u.USERID=spgr.studentID) as studyPoint ";
            sql = sql + "  where  studyPoint.USERID=@studentid ";
            sql += " group by studyPoint.USERID order by Points desc ";
            DataTable dt_userInfo = USERService.GetUserTable();
            using (IDataReader reader = helper.ExecuteReader(sql, new DbParameter[] { helper.MakeInParam("studentid", studentID) }))
            {
                if (reader.Read())
                {
                    Convert.ToInt32(Convert.ToDouble(DBUtil.DB2Value(reader["Points"].ToString(), 0)));
                    // The user is looked up in the full user table to fill both name fields.
                    DataRow[] rows = dt_userInfo.Select("UserID=" + Convert.ToInt32(reader["USERID"]));
                    StudyPointGainRecord gainRecord = new StudyPointGainRecord();
                    gainRecord.StudentId = Convert.ToInt32(reader["userid"]);
                    gainRecord.Points = Convert.ToInt32(reader["Points"]);
                    gainRecord.Name = Convert.ToString(rows[0]["Name"]);
                    gainRecord.ChineseName = Convert.ToString(rows[0]["ChineseName"]);
                    return gainRecord;
                }
                return null;
            }
        }

        /// <summary>
        /// Maps each user id to a 1-based rank in descending total-points order, and equal totals
        /// still get consecutive distinct ranks in the order the server returns them. Example:
        /// totals 50, 40 and 40 give ranks 1, 2 and 3. "ALL" ranks on every type.
        /// </summary>
        public static Dictionary<int, int> getCreditRankDic(string typeName)
        {
            Dictionary<int, int> dic_rankInfo = new Dictionary<int, int>();
            IDBHelper helper = DBUtil.GetInstance();
            string sqlOPtate = string.Empty;
            if (!typeName.Equals("ALL"))
            {
                sqlOPtate += " and  studyPoint.studyPointType=@studyPointType";
            }
            string sql = " select USERID,SUM(Points) Points from  ";
            sql = sql + "  (select u.USERID,u.NAME,spgr.studyPointType,spgr.ID, Points = Points + isnull((select score from ANSWERSHEET ans where PAPERID = spgr.ID and studentID = u.name and studyPointType = 'Paper'),0 ) " + " from StudyPointGainRecord spgr inner join USERINFO u on u.USERID=spgr.studentID) as studyPoint ";
            sql = sql + " where 1=1  " + sqlOPtate;
            sql += " group by studyPoint.USERID order by Points desc ";
            DataTable dt = new DataTable();
            // The studyPointType parameter is supplied on every call, including "ALL", where the
            // SQL does not reference it.
            helper.Fill(dt, sql, new DbParameter[] { helper.MakeInParam("studyPointType", typeName) });
            int i = 1;
            foreach (DataRow row in dt.Rows)
            {
                int userID = Convert.ToInt32(row["USERID"]);
                // Add cannot meet a duplicate key here because the query groups by USERID.
                dic_rankInfo.Add(userID, i);
                i++;
            }
            return dic_rankInfo;
        }

        /// <summary>
        /// Computes rank as one plus the number of users whose total across all types is strictly
        /// greater, so ties share a rank. With totals 50, 40, 40 and 30, either user at 40 gets
        /// rank 2. For a user with no records the inner sum is null, no total compares as greater,
        /// and rank 1 is returned.
        /// </summary>
        public static int GetMyCreditRank(int userID)
        {
            var sql = new System.Text.StringBuilder();
            sql.AppendLine("select count(*) from");
            sql.AppendLine("(");
            sql.AppendLine("select USERID, SUM(Points) Points from");
            sql.AppendLine("(select u.USERID, u.NAME, spgr.studyPointType, spgr.ID, Points = Points + isnull((select score from ANSWERSHEET ans where PAPERID = spgr.ID and studentID = u.name and studyPointType = 'Paper'), 0)");
            sql.AppendLine("from StudyPointGainRecord spgr inner join USERINFO u on u.USERID = spgr.studentID) as studyPoint");
            sql.AppendLine("group by studyPoint.USERID");
            sql.AppendLine("having SUM(Points) > (");
            sql.AppendLine("select SUM(Points) Points from");
            sql.AppendLine("(select u.USERID, u.NAME, spgr.studyPointType, spgr.ID, Points = Points + isnull((select score from ANSWERSHEET ans where PAPERID = spgr.ID and studentID = u.name and studyPointType = 'Paper'), 0)");
            sql.AppendLine("from StudyPointGainRecord spgr inner join USERINFO u on u.USERID = spgr.studentID) as studyPoint");
            sql.AppendLine("where USERID = @userID");
            sql.AppendLine(")  ) as sumRank");
            var helper = DBUtil.GetInstance();
            var rank = helper.ExecuteScalar(sql.ToString(), new DbParameter[] { helper.MakeInParam("userID", userID) });
            if (DBNull.Value.Equals(rank)) return 0;
            return Convert.ToInt32(rank) + 1;
        }

        /// <summary>
        /// Removes the record for this type and ID from every student, not just one; returns true
        /// when at least one row was deleted.
        /// </summary>
        public static bool DelStudyPointGainRecord(string studyPointType, int id)
        {
            string sql = "delete StudyPointGainRecord where studypointtype=@studypointtype and id=@id ";
            IDBHelper helper = DBUtil.GetInstance();
            if (helper.ExecuteNonQuery(sql, new DbParameter[] { helper.MakeInParam("studypointtype", studyPointType), helper.MakeInParam("id", id) }) > 0)
            {
                return true;
            }
            return false;
        }
    }
}
