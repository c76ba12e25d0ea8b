/*
 * Data-access helpers for the PROBLEMSCONTENTS table, which links problem IDs to content IDs, plus
 * counts and statistics joined against the content, course and problemsfeatures tables. Each
 * static method gets its own helper from DBUtil.GetInstance() and runs one query or batch. Lookups
 * return model objects, lists, dictionaries or DataTables. Comma-separated ID lists are passed
 * through DALUtil.CheckIntArray and inserted into the SQL text, while single IDs go through
 * MakeInParam parameters. Two methods open a transaction on the helper and use a session-scoped
 * temp table, so every statement in them must run on that same helper before it commits or rolls
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common;

namespace Nature.DAL
{
    /// <summary>
    /// Stateless static service; the MySort comparer declared below is used only by
    /// GetTotalproblemValues.
    /// </summary>
    public class Pro_ConService
    {
        public static List<PROBLEMSCONTENTS> GetAllProblemContents()
        {
            // Reads every link row with no filter, so the list is as large as the whole table.
            const string sql = @"select PROBLEMID, CONTENTID from PROBLEMSCONTENTS";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PROBLEMSCONTENTS> list = new List<PROBLEMSCONTENTS>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow row in dt.Rows)
            {
                PROBLEMSCONTENTS sc = new PROBLEMSCONTENTS();
                // Columns are read by position: 0 is PROBLEMID and 1 is CONTENTID, matching the
                // select list.
                sc.ProblemID = int.Parse(row[0].ToString());
                sc.ContentID = int.Parse(row[1].ToString());
                list.Add(sc);
            }
            return list;
        }

        public static PROBLEMSCONTENTS GetProblemContentsByProID(int proid)
        {
            // The join orders a problem's contents by level, highest first, so the single row read
            // below is the deepest-level content. For example, if problem 4 is linked to contents
            // at levels 0 and 2, the level-2 content is returned.
            string sql = "select PROBLEMID,pc.CONTENTID from PROBLEMSCONTENTS pc inner join CONTENT c on pc.CONTENTID=c.CONTENTID where pc.Problemid = @problemid order by c.level desc ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            PROBLEMSCONTENTS sc = new PROBLEMSCONTENTS();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("problemid", proid)))
            {
                // Only the first row is used; later rows from the ordered result are ignored.
                if (dr.Read()) //存在
                {
                    sc.ProblemID = int.Parse(dr[0].ToString());
                    sc.ContentID = int.Parse(dr[1].ToString());
                    dr.Close();
                    dr.Dispose();
                    return sc;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    // Null, not an empty object, tells the caller the problem has no linked
                    // content.
                    return null;
                }
            }
        }

        public static PROBLEMSCONTENTS GetProblemIDByProIDAndContID(string proids, int contid)
        {
            // Picks one random link for the content, because order by newid() shuffles the rows,
            // while skipping problems already listed in proids, for example "3,8". With select *
            // the two columns read below are taken by position, so this relies on the table
            // listing PROBLEMID first and CONTENTID second.
            string sql = "select top 1 * from problemscontents where contentid=@contentid and problemid not in(" + DALUtil.CheckIntArray(proids) + ") order by newid() ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            PROBLEMSCONTENTS sc = new PROBLEMSCONTENTS();
            using (IDataReader dr = dbHelper.ExecuteReader(sql, dbHelper.MakeInParam("contentid", contid)))
            {
                if (dr.Read()) //存在
                {
                    sc.ProblemID = int.Parse(dr[0].ToString());
                    sc.ContentID = int.Parse(dr[1].ToString());
                    dr.Close();
                    dr.Dispose();
                    return sc;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    // Null means every problem linked to this content is already in proids, or the
                    // content has no links at all.
                    return null;
                }
            }
        }

        public static int GetTotalproblemsByContentID(int contentid)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            const string strSql = "select count(1) from PROBLEMSCONTENTS where contentid = @contentid";
            try
            {
                // Any exception, including a failed connection, is turned into 0 below, so callers
                // cannot tell an empty content from a failed query.
                return Convert.ToInt32(dbHelper.ExecuteScalar(strSql, dbHelper.MakeInParam("contentid", contentid)));
            }
            catch
            {
                return 0;
            }
        }

        public static int GetTotalproblemsByCourseID(int courseid)
        {
            IDBHelper db = DBUtil.GetInstance();
            // Counts distinct problems, so a problem linked to several contents of the same course
            // is counted once.
            string strSql = @" select count(distinct problemid) from problemscontents where contentid in (select contentid from content where courseid = @courseid)";
            try
            {
                return Convert.ToInt32(db.ExecuteScalar(strSql, db.MakeInParam("courseid", courseid)));

            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Takes a comma-separated list such as "3,5" and counts distinct problems across all those
        /// courses. This path works only with the SQL Server provider; any other provider returns 0
        /// without querying.
        /// </summary>
        public static int GetTotalproblemsByCourseIDs(string courseIDs)
        {
            IDBHelper db = DBUtil.GetInstance();
            if (DBUtil.ProviderName.Equals("System.Data.SqlClient"))
            {
                // The transaction holds the helper's connection open, and the #CourseIDs temp
                // table exists only for that session, so creating, filling, querying and dropping
                // it must all happen inside it.
                IDbTransaction tran = db.BeginTransaction();
                SqlBulkCopy sbc = null;
                try
                {
                db.ExecuteNonQuery("create table #CourseIDs(CourseID int not null)");

                #region Copy IDs To Temp Table
                //*使用SqlBulkCopy插入临时表
                IDbConnection conn = db.GetDbConnection();
                string[] courseIDList = courseIDs.Split(',');
                DataTable dt = new DataTable();
                dt.Columns.Add("CourseID", typeof(int));
                foreach (string courseID in courseIDList)
                {
                    // Convert.ToInt32 throws on a blank or non-numeric entry, for example "3,,5".
                    // This happens before the try block around the count query.
                    dt.Rows.Add(new Object[] { Convert.ToInt32(courseID) });
                }
                // The bulk copy is bound to the same connection and transaction; otherwise it
                // could not see the session's temp table.
                sbc = new SqlBulkCopy(conn as SqlConnection, SqlBulkCopyOptions.Default, tran as SqlTransaction);
                sbc.DestinationTableName = "#CourseIDs";
                sbc.BatchSize = 100;
                SqlBulkCopyColumnMapping sbcm = new SqlBulkCopyColumnMapping("CourseID", "CourseID");
                sbc.ColumnMappings.Add(sbcm);
                sbc.WriteToServer(dt);
                #endregion
                }
                catch
                {
                    db.RollbackTransaction();
                    // After a rollback the exception is rethrown, so a bulk-load failure reaches
                    // the caller rather than returning 0.
                    throw;
                }
                finally
                {
                    if (sbc != null)
                    {
                        // Closing the bulk copy does not end the transaction, which stays open for
                        // the count query below.
                        sbc.Close();
                    }
                }

                string selectCourseSql = "select courseID from #courseIDs";
                // Uses the temp table as the course filter instead of putting the raw list into
                // the SQL text.
                string strSql = @" select count(distinct problemid) from problemscontents where contentid in (select contentid from content where courseid  in ( " + selectCourseSql + " ))";

                try
                {
                    int count = Convert.ToInt32(db.ExecuteScalar(strSql));
                    // The temp table is dropped before the commit, while the session still owns
                    // it.
                    db.ExecuteNonQuery("drop table #CourseIDs");
                    db.CommitTransaction();
                    return count;
                }
                catch
                {
                    db.RollbackTransaction();
                    // On a query failure the transaction is rolled back and 0 is returned, the
                    // same value as "no problems".
                    return 0;
                }
            }
                return 0;
        }
        /// <summary>
        /// 获得指定难题集合所关联的知识点的ID
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static DataTable GetContentsByProblemIDs(List<int> problemIDs)
        {
            // Returns one row per link (contentid, PROBLEMID) for the given problems. The list is
            // joined into the IN clause as text.
            string sql = "select contentid, PROBLEMID FROM problemscontents WHERE PROBLEMID IN (" + Nature.Common.Util.Join(problemIDs) + ")";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }
        /// <summary>
        /// 获得指定知识点的问题数
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        [Obsolete]
        public static Dictionary<int, int> GetTotalproblems(string problemIDs)
        {
            // Groups by content, so each CONTENTID appears once and the dictionary Add below
            // cannot meet a duplicate key.
            string sql = "Select DISTINCT count(a.ProblemID),b.CONTENTID from problemscontents a,CONTENT b";
            sql += " Where a.contentID = b.contentID and a.PROBLEMID IN (" + DALUtil.CheckIntArray(problemIDs) + ") Group By b.CONTENTID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            Dictionary<int,int> problemCounts = new Dictionary<int,int>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow row in dt.Rows)
            {
                // The key is the content ID (column 1) and the value is the problem count (column
                // 0), the reverse of the select order.
                problemCounts.Add(Convert.ToInt32(row[1].ToString()), Convert.ToInt32(row[0].ToString()));
            }
            return problemCounts;
        }
        [Obsolete]
        public static SortedList GetTotalproblemValues(string problemIDs)
        {
            // Keys are content IDs and values are problem IDs, so one content linked to many
            // problems gives repeated keys.
            string sql = "select contentid, PROBLEMID FROM problemscontents WHERE PROBLEMID IN (" + DALUtil.CheckIntArray(problemIDs) + ")";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // The MySort comparer never reports two keys as equal, which is what lets SortedList
            // accept those repeated content IDs.
            SortedList list = new SortedList(new MySort());
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow row in dt.Rows)
            {
                list.Add(Convert.ToInt32(row[0].ToString()), Convert.ToInt32(row[1].ToString()));
            }
            return list;
        }

        public static bool CourseContainsProblems(int courseid)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = @"select count(*) from problemscontents as pc inner join content as c ";
			sql += @"on pc.contentid = c.contentid and c.[level]=0 and c.courseid = @courseID";//只根据第一级来判断
            // True when at least one link points to a level-0 content of the course.
            if (Convert.ToInt32(dbHelper.ExecuteScalar(sql, dbHelper.MakeInParam("courseID", courseid))) > 0)
            {
                return true;
            }
            return false;
        }

        public static bool AddProblemContents(int problemid, int conid)
        {
            try
            {
                IDBHelper dbHelper = DBUtil.GetInstance();
                string proname = "sp_Update_ProblemsContents";
                DbParameter[] parameters = { 
                            dbHelper.MakeInParam("PROBLEMID", problemid),                            
                            dbHelper.MakeInParam("CONTENTID", conid)};

                // The stored procedure receives both IDs. Any exception is logged with its stack
                // trace and reported as false instead of being thrown.
                dbHelper.ExecuteProcedure(proname, parameters);
                return true;
            }
            catch( Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "Pro_ConService", ex.Message + ex.StackTrace);

                return false;
            }
        }

        public static bool DelProblemContents(int problemid, int conid)
        {
            string sql = "delete from PROBLEMSCONTENTS where PROBLEMID=@PROBLEMID and CONTENTID=@CONTENTID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Returns false when the pair was not linked, since no row is deleted in that case.
            if (dbHelper.ExecuteNonQuery(sql, dbHelper.MakeInParam("PROBLEMID", problemid), dbHelper.MakeInParam("CONTENTID", conid)) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 获得指定知识点的难题集合存在的
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        [Obsolete]
        public static List<int> GetExistedProblemsInContent(string strProblemIDs,int contentID)
        {
            // An empty list becomes "0" so the temp table gets one row and the IN subquery below
            // stays valid.
            if (string.IsNullOrEmpty(strProblemIDs))
            {
                strProblemIDs = "0";
            }
            // The table is created only if missing, so a #problemids table already open on this
            // session does not make the create fail.
            string sql = "if not exists(select * from tempdb..sysobjects where id=object_id('tempdb..#problemids'))\n";
            sql += "create table #problemids (problemid int not null)";

            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.BeginTransaction();
            dbHelper.ExecuteNonQuery(sql);

            foreach (string id in strProblemIDs.Split(','))
            {
                // One insert per ID inside the transaction. Each ID is passed as a string
                // parameter and converted by the server into the int column.
                dbHelper.ExecuteNonQuery("insert into #problemids values( @problemid )", dbHelper.MakeInParam("problemid", id));
            }

            sql = "select problemid from ProblemsContents where contentid=@contentid and problemID in ( select problemid from #problemids)";

            List<int> problemIDs = new List<int>();
            DataTable dt = new DataTable();
            // Keeps only those given problems that are linked to the content.
            dbHelper.Fill(dt, sql, dbHelper.MakeInParam("contentid",contentID));
            foreach (DataRow dr in dt.Rows)
            {
                problemIDs.Add(Convert.ToInt32(dr["problemid"]));
            }

            sql = "if exists(select * from tempdb..sysobjects where id=object_id('tempdb..#problemids'))\n";
            sql += " drop table #problemids";

            // The temp table is dropped before the commit, so a later call on the same session
            // starts empty.
            dbHelper.ExecuteNonQuery(sql);
            dbHelper.CommitTransaction();

            return problemIDs;
        }


        /// <summary>
        /// 获取还没有关联难题的课程ID
        /// </summary>
        /// <returns></returns>
        public static List<int> GetNoProblemCourseIDs()
        {
            List<int> courseIDs = new List<int>();

            // Returns courses none of whose contents have any problem link. A course with no
            // contents at all is also returned.
            string sql = @"select courseid from course where courseid not in
( select courseid from content where exists
(select contentid from problemscontents where problemscontents.contentid=content.contentid))";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            foreach (DataRow dr in dt.Rows)
            {
                courseIDs.Add(Convert.ToInt32(dr["courseid"]));
            }

            return courseIDs;
        }



        /// <summary>
        /// 获得指定知识点所含的难题集合数、题分之和
        /// </summary>
        /// <param name="problemIDs"></param>
        /// <returns></returns>
        public static DataTable GetTotalProblemsByContentIDs(string contentIDs, int contentLevel)
        {
            // Finds every problem linked to any of the given contents, then for each content those
            // problems link to counts the links and sums the problemsfeatures value where
            // featureid is 2. For example, contentIDs "5" with problem 1 linked to contents 5 and
            // 7 gives rows for both 5 and 7. A problem with no feature-2 row is dropped by the
            // inner join.
            string sql = "select pc.contentid,count(*) as TotalCount,sum(value) as TotalSum from problemscontents pc ";
            sql +=" inner join content ct on pc.contentid=ct.contentid ";
            sql +=" inner join problemsfeatures pf on pc.problemid=pf.problemid and featureid=2";
            sql +=" where 1=1 ";
            sql += " and pc.problemid in (select problemid from problemscontents where contentid in (" + DALUtil.CheckIntArray(contentIDs) + "))";
            sql += @" group by pc.contentid order by pc.contentid";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }



        /// <summary>
        /// 按年级统计难题及分值的总数
        /// </summary>
        /// <param name="courseIDs"></param>
        /// <returns></returns>
        public static DataTable StatProblemCountByCourseIDs(string courseIDs,string filter_ContentIDs)
        {
            // Per course, counts links to level-0 contents and sums the feature-2 values of those
            // problems. Count and TotalCount are computed identically. Courses with no matching
            // links are absent from the result instead of showing zero.
            string sql = @"select c.courseid,c.[name],count(pc.problemid) as Count,count(pc.problemid) as TotalCount,sum(pf2.value) as TotalMark from course c 
 inner join content ct on c.courseid=ct.courseid and ct.level=0
inner join problemscontents pc on pc.contentid=ct.contentid 
 inner join problemsfeatures pf2 on pc.problemid=pf2.problemid and pf2.featureid=2 where c.courseid in (" + DALUtil.CheckIntArray(courseIDs) + ")";
            if (!string.IsNullOrEmpty(filter_ContentIDs))
            {
                // When given, the filter keeps only problems that are also linked to at least one
                // of filter_ContentIDs.
                sql += " and pc.problemid in (select problemid from problemscontents where contentid in (" + DALUtil.CheckIntArray(filter_ContentIDs) + "))";
            }
            sql += " group by c.courseid,c.[name] order by c.courseid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }
		/// <summary>
		/// Makes every problem currently linked to contentid linked to exactly the contents in
		/// strNewIDs. For example, contentid 5, problem 9 linked to {5,6} and strNewIDs "5,7"
		/// inserts (9,7) and deletes (9,6). If contentid itself is not in strNewIDs, its own links
		/// are deleted too.
		/// </summary>
		public static bool UpdateProblemsContents(int contentid,string strNewIDs)
        {
            //先全部插入，再根据在插入列表中剔除（再删除）
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (string.IsNullOrEmpty(strNewIDs))
            {
                // An empty list returns false with no change; otherwise the method returns true
                // even if nothing changed.
                return false;//不让删除所有绑定关系
            }
            else
            {
                string sql = string.Empty;
                // The insert runs first, so the problem set is still found through its contentid
                // link, and the NOT IN check skips links that already exist.
                sql = @"insert into ProblemsContents(PROBLEMID ,CONTENTID)
select pc.problemid,c.CONTENTID from PROBLEMSCONTENTS pc,content c where pc.CONTENTID =@contentid and c.CONTENTID in ("
                      + DALUtil.CheckIntArray(strNewIDs) + @") 
 and c.CONTENTID not in (select CONTENTID from PROBLEMSCONTENTS where PROBLEMID=pc.PROBLEMID)"; 
                
                // The delete runs in the same batch, after the insert. It removes links for those
                // same problems to any content not in the new list.
                sql += @"
delete from PROBLEMSCONTENTS where PROBLEMID in(select PROBLEMID from PROBLEMSCONTENTS where CONTENTID =@contentid) and CONTENTID not in (" + DALUtil.CheckIntArray(strNewIDs) + ")";
                dbHelper.ExecuteNonQuery(sql,dbHelper.MakeInParam("contentid",contentid));
            }
            return true;
        }
    }

    /// <summary>
    /// A comparer that always returns -1 and never 0, so SortedList never treats two keys as equal.
    /// </summary>
    public class MySort : IComparer
    {
        public int Compare(object x, object y)
        {
            return -1;//不排序
        }
    }
}
