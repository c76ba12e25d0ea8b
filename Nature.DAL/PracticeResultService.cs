/*
 * Reads and writes practice answers and the statistics built on them, through the IDBHelper that
 * DBUtil.GetInstance() supplies for SQL Server. Each method builds its own SQL and parameters,
 * runs it with Fill, ExecuteNonQuery, ExecuteScalar or ExecuteReader, and maps the rows to
 * PracticeResult objects, dictionaries or a raw DataTable. Answers are first upserted into
 * PracticeResult_Now by SavePracticeResult, and are copied into PracticeResult only when
 * MergePracticeResults or MergePracticeResultsByUserID runs. Most readers query PracticeResult
 * alone, so they only see merged answers. The statistics methods run a total query and a
 * right-answer query and then copy the right counts into placeholder columns of the first table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Nature.Core;
using System.Data;
using Nature.Model;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Common;

namespace Nature.DAL
{
    /// <summary>
    /// Holds no instance state: every member is static, and each call gets its helper and runs its
    /// own commands. Call order matters only between saving into PracticeResult_Now and the merge
    /// methods that move those rows into PracticeResult.
    /// </summary>
    public class PracticeResultService
    {
        /// <summary>
        /// Column list used only by GetAllPracticeResults. Right is bracketed because RIGHT is a
        /// reserved word in T-SQL, and every query in this class that names that column brackets it
        /// the same way.
        /// </summary>
        private static string COLUMNS_ALL = "PracticeID,ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,LastUpdated";

        /// <summary>
        /// 获取所有练习记录结果
        /// </summary>
        /// <returns></returns>
        public static List<PracticeResult> GetAllPracticeResults()
        {
            // No WHERE and no ORDER BY: every row of PracticeResult is loaded into memory, so the
            // list grows with the whole table and comes back in whatever order the server returns.
            string query = "select "+COLUMNS_ALL +" from PracticeResult";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PracticeResult> list = new List<PracticeResult>();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query);
            foreach (DataRow dr in dt.Rows)
            {
                PracticeResult practiceResult = new PracticeResult();
                // Scored, Score, Right and TimeSpend go straight through Convert, which throws on
                // DBNull, so those columns must hold values for every row read. Result and
                // FullScore go through DB2Value instead, with fallbacks of an empty string and 1.
                // The same mapping is repeated in the other list readers below.
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                list.Add(practiceResult);
            }
            return list;
        }

        /// <summary>
        /// 根据内容ID获取所有本次学习的练习结果
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="contentID"></param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultsByContentID(int userID, int contentID)
        {
            // The join to problemscontents keeps only problems attached to the content. The join
            // to practice keeps only the given user's practices; that user test sits in the join
            // condition, which for an inner join filters the same way a WHERE test would.
            string query = "select pr.* from PracticeResult pr inner join  problemscontents pc on pr.ProblemID=pc.problemid";
            query = query + " inner join practice p on p.practiceid=pr.practiceid and p.userid=@userid\n";
            // Rows with a null Result are dropped. A problem answered in several practices appears
            // once per practice, and the order by problem then LastUpdated puts those attempts
            // next to each other, earliest first.
            query = query + "where pc.contentid=@contentid and pr.result is not null \n";
            query = query + " order by pr.problemid,pr.lastupdated ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param ={   dbHelper.MakeInParam("contentid",contentID),  dbHelper.MakeInParam("userID",userID)};
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query, param);
            List<PracticeResult> resultList = new List<PracticeResult>();
            foreach (DataRow dr in dt.Rows)
            {
                // Same row mapping as GetAllPracticeResults, with the same requirement that the
                // scoring columns hold values.
                PracticeResult practiceResult = new PracticeResult();
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                resultList.Add(practiceResult);
            }
            return resultList;
        }

        /// <summary>
        /// 保存练习结果，需要根据实际练习存档作一定的修改
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static int SavePracticeResult(PracticeResult result)
        {
            // Writes to PracticeResult_Now, not PracticeResult. The IF NOT EXISTS / ELSE pair
            // makes this an upsert keyed on PracticeID and ProblemID, with LastUpdated taken from
            // the server clock by getdate() in both branches.
            string query = "if not exists( select * from PracticeResult_Now  where PracticeID=@PracticeID and ProblemID=@ProblemID)\n";
            // Only the insert branch stores PartitionID and FullScore. The update branch leaves
            // them as first written, so a later save with a different FullScore still changes
            // Right below but not the stored FullScore.
            query += "    insert into PracticeResult_Now (PracticeID,ProblemID,Result,PartitionID,FullScore,Scored,Score,[Right],TimeSpend,lastupdated) values (@PracticeID,@ProblemID,@Result,@PartitionID,@FullScore,@Scored,@Score,@Right,@TimeSpend,getdate())\n";
            query += "else \n";
            query += "     update PracticeResult_Now set Result=@Result,Scored=@Scored,Score=@Score,[Right]=@Right,TimeSpend=@TimeSpend,lastupdated=getdate() where PracticeID=@PracticeID and ProblemID=@ProblemID";
            //题目成绩是满分，则整题是对的 
            if (result.Score == result.FullScore)
            { 
                // Exact double comparison that also changes the caller's object: Score 5 with
                // FullScore 5 sets Right to true, while Score 4.5 leaves whatever Right the caller
                // passed, which is then written as is. Right is never set to false here.
                result.Right = true;
            }
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = new DbParameter[]{
                dbHelper.MakeInParam("PracticeID",result.PracticeID),
                dbHelper.MakeInParam("ProblemID",result.ProblemID),      
                dbHelper.MakeInParam("Result",DBUtil.GetNull(result.Result)),       
                dbHelper.MakeInParam("Scored",result.Scored),       
                dbHelper.MakeInParam("Score",result.Score),    
                dbHelper.MakeInParam("Right",result.Right),        
                dbHelper.MakeInParam("TimeSpend",result.TimeSpend),
                dbHelper.MakeInParam("PartitionID",result.PartitionID),
                dbHelper.MakeInParam("FullScore",result.FullScore)
            };
            // Returns whatever ExecuteNonQuery reports for the batch; the value is not checked
            // here.
            return dbHelper.ExecuteNonQuery(query, param);
        }


        /// <summary>
        /// Pages one practice's results in the order shared with GetPracticeProblemIDs and the
        /// unpaged overload: feature-1 value, then problem group, then problem ID. A limit of 0 or
        /// less omits TOP and returns every row after the skipped ones. A problem with no feature-1
        /// row or no problem row is left out by the inner joins.
        /// </summary>
        public static List<PracticeResult> GetPracticeResultsByPracticeID(int practiceID, int start, int limit, out int count)
        {
            string query = "select "+(limit>0?(" top  " + limit):"")+" PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,pr.LastUpdated from PracticeResult pr" +
               " inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1"+
               " inner join problem p on p.problemid=pr.problemid"+
               " where PracticeID=@PracticeID ";
            // Paging without OFFSET: a nested TOP finds the first start problems in the same
            // order, and the outer query excludes them by ProblemID. With start 20 and limit 10,
            // the subquery picks the first 20 IDs and the outer TOP 10 returns positions 21 to 30.
            // This needs each ProblemID to appear once in the practice, and the two ORDER BY lists
            // to stay identical.
            if (start > 0)
            {
                query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr";
                query = query + " inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1";
                query = query + " inner join problem p on p.problemid=pr.problemid";
	            query = query + " where PracticeID=@PracticeID order by pf1.value,p.problemgroupid,p.problemid) ";
            }
	        query = query +" order by pf1.value,p.problemgroupid,p.problemid";
            // Uses the same joins and filter without paging, so count holds the total before
            // paging, for example 45 while the page holds 10.
            string querycount = " select count(*) from PracticeResult pr inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1 inner join problem p on p.problemid=pr.problemid" +
               " where PracticeID=@PracticeID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PracticeResult> list = new List<PracticeResult>();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID) };
            dbHelper.Fill(dt, query, param);
            // count(*) comes back from ExecuteScalar as a single value. The out parameter is set
            // after the page query and before any row is mapped.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(querycount, new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID) }));
            foreach (DataRow dr in dt.Rows)
            {
                // Same row mapping and non-null requirements as GetAllPracticeResults.
                PracticeResult practiceResult = new PracticeResult();
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                list.Add(practiceResult);
            }
            return list;
        }

        /// <summary>
        /// 根据所有content的题数和学生的练习情况得出各个content练习的百分比
        /// </summary>
        /// <param name="contentidList"></param>
        /// <param name="contentDoneDic"></param>
        /// <param name="userID"></param>
        public static Dictionary<int,double> GetPracticePercentage(List<int> contentidList,out Dictionary<int,bool> contentDoneDic,int userID)
        {
            // Builds a comma-separated ID list for the IN clause. When the joined text is null or
            // empty it becomes 0, so the SQL stays valid and matches only a content whose ID is 0.
            string contentids = Nature.Common.Util.Join(",", contentidList);
            if (string.IsNullOrEmpty(contentids))
            {
                contentids = "0";
            }
            Dictionary<int, double> dic = new Dictionary<int, double>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            contentDoneDic = new Dictionary<int, bool>();

            DataTable dt = new DataTable();
            // View_Content_Stat supplies ProblemCount per content. The ID text is concatenated
            // into the SQL after passing through DALUtil.CheckIntArray; in this method only userID
            // is bound as a parameter.
            string query = "select * from View_Content_Stat where contentid in ("+DALUtil.CheckIntArray(contentids)+")";
            dbHelper.Fill(dt, query);

            // Counts, per content, the distinct problems the user has answered (non-null Result)
            // across all of their practices, so answering one problem twice counts once. This
            // query covers every content the user touched; contents not in the requested list are
            // simply never looked up.
            string querycontent = @"select pc.contentid, count(distinct pr.problemid) as FinishedCount from PracticeResult pr inner join Practice p on pr.PracticeID = p.PracticeID
                        inner join PROBLEMSCONTENTS pc on pr.ProblemID = pc.PROBLEMID
                        where p.UserID = @userID and Result is not null
                        --and isnull(pr.LastUpdated, p.StartTime)>= isnull((select max(StartTime) from Practice p1 where p1.ContentID = pc.CONTENTID),'1999-1-1')
                        group by pc.CONTENTID";

            DataTable dtcontent=new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("userID", userID) };

            dbHelper.Fill(dtcontent, querycontent, param);
            
            // Each content returned by the view gets exactly one entry. A content with no answers
            // keeps a percentage of 0.
            foreach (DataRow dr in dt.Rows)
            {
                double empty = 0;
                int contentID=Convert.ToInt32(dr["contentID"]);
                int problemCount = Convert.ToInt32(DBUtil.DB2Value(dr["ProblemCount"], 0));//从知识点下建立的所有题目
                int finishedCount = 0;
                
                // DataTable.Select filters the in-memory counts. Column names in a filter are
                // matched case-insensitively by default, so contentID finds the contentid column.
                // Only the first match is read; grouping by content gives at most one.
                DataRow[] finishQuery = dtcontent.Select("contentID="+contentID.ToString());
                if (finishQuery.Length > 0)
                {
                    finishedCount = Convert.ToInt32(finishQuery[0]["FinishedCount"]);
                }

                // Percentage out of 100, not a fraction: 3 finished of 12 problems gives 3 * 100 /
                // 12 = 25.0. The 100d makes the division floating point. A ProblemCount of 0 skips
                // the division and leaves 0.
                if (problemCount > 0) empty = finishedCount * 100d / problemCount;

                // Dictionary.Add throws if the view returns the same contentID twice.
                dic.Add(contentID, empty);
            }
            return dic;
        }

        /// <summary>
        /// 获取练习中所有题号的列表
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetPracticeProblemIDs(int practiceID)
        {
            // Same joins and ordering as GetPracticeResultsByPracticeID, so the numbers built
            // below match the position each problem has in those lists.
            string query = "select pr.ProblemID from PracticeResult pr ";
            query = query + " inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1";
            query = query + " inner join problem p on p.problemid=pr.problemid";
            query = query + " where PracticeID=@PracticeID order by pf1.value,p.problemgroupid,p.problemid ";

            IDBHelper dbHelper = DBUtil.GetInstance();
            Dictionary<int, int> dic = new Dictionary<int,int>();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID)};
            dbHelper.Fill(dt, query, param);
            // Positions start at 1: problems ordered 40, 12, 57 give {40:1, 12:2, 57:3}. Add
            // throws if the joins return one problem twice.
            int count = 1;
            foreach (DataRow dr in dt.Rows)
            {
                int problemID = Convert.ToInt32(dr["ProblemID"]);
                dic.Add(problemID, count);
                count++;
            }
            return dic;
        }

        /// <summary>
        /// 获取练习中所有题号的列表,key为第几题, value为题目ID
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetNextOrPreProblemIDs(int practiceID)
        {
            // Same query as GetPracticeProblemIDs, with key and value swapped below.
            string query = "select pr.ProblemID from PracticeResult pr ";
            query = query + " inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1";
            query = query + " inner join problem p on p.problemid=pr.problemid";
            query = query + " where PracticeID=@PracticeID order by pf1.value,p.problemgroupid,p.problemid ";

            IDBHelper dbHelper = DBUtil.GetInstance();
            Dictionary<int, int> dic = new Dictionary<int, int>();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID)};
            dbHelper.Fill(dt, query, param);
            // The same order 40, 12, 57 gives {1:40, 2:12, 3:57}, so the problems before and after
            // position n are the keys n-1 and n+1. At the first and last position that
            // neighbouring key is absent.
            int count = 1;
            foreach (DataRow dr in dt.Rows)
            {
                int problemID = Convert.ToInt32(dr["ProblemID"]);
                dic.Add(count, problemID);
                count++;
            }
            return dic;
        }

        /// <summary>
        /// 合并某个学生全部练习的临时结果
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <returns></returns>
        public static bool MergePracticeResultsByUserID(int studentUserID)
        {
            // One batch of three statements over all of the student's practices. First it
            // overwrites the PracticeResult rows that have a matching row in practiceResult_now,
            // then it inserts the rows that have no match, then it deletes the copied rows from
            // practiceResult_now. The delete has to stay last: run earlier, it would drop pending
            // answers before they were copied.
            string sql = @" update practiceresult set result=prn.result,bigresult=prn.bigresult,partitionid=prn.partitionid,scored=prn.scored,score=prn.score,[right]=prn.[right],FullScore=prn.fullscore,lastupdated=prn.lastupdated
                        from practiceresult pr inner join practiceResult_now prn on pr.practiceid = prn.practiceid and pr.problemid = prn.problemid 
                        inner join practice p on p.practiceid=prn.practiceid
                        where p.userid=@studentUserID
                       INSERT INTO[dbo].[PracticeResult]([PracticeID],[ProblemID],[PartitionID],[Result],[BigResult],[Scored],[Score],[Right],[TimeSpend],[FullScore],[LastUpdated])
                       select[PracticeID],[ProblemID],[PartitionID],[Result],[BigResult],[Scored],[Score],[Right],[TimeSpend],[FullScore],[LastUpdated] from practiceResult_now prn
                       where practiceid in (select PracticeID from Practice where userid=@studentuserid) and  not exists(select 1 from[PracticeResult] where problemid= prn.problemid and practiceid = prn.practiceid)
                       
					   delete from practiceresult_now where PracticeID in (select PracticeID from Practice where userid=@studentuserid)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { dbHelper.MakeInParam("studentUserID", studentUserID) };
            // The affected-row count is ignored, and true is returned once ExecuteNonQuery
            // returns.
            dbHelper.ExecuteNonQuery(sql, param);
            return true;
        }
        /// <summary>
        /// 合并某个练习的历史结果和临时结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static bool MergePracticeResults(int practiceID)
        {
            // History rows only fill gaps. They are inserted where PracticeResult has no row for
            // that practice and problem and are never used to overwrite an existing row. The
            // practice's history rows are then deleted.
            string sql = @" INSERT INTO[dbo].[PracticeResult]([PracticeID],[ProblemID],[PartitionID],[Result],[BigResult],[Scored],[Score],[Right],[TimeSpend],[FullScore],[LastUpdated])
 select[PracticeID],[ProblemID],[PartitionID],[Result],[BigResult],[Scored],[Score],[Right],[TimeSpend],[FullScore],[LastUpdated] from practiceResult_History prn
 where practiceid=@practiceid and  not exists(select 1 from[PracticeResult] where problemid= prn.problemid and practiceid = prn.practiceid)
 delete from practiceresult_History where practiceid=@practiceid
";
            // This part runs after the history part, so pending answers take priority. If problem
            // 7 sits in both tables, the history copy is inserted first and then overwritten by
            // the update from practiceResult_now. Rows with no PracticeResult counterpart are
            // inserted, and the delete of the practice's practiceResult_now rows comes last.
            sql += @" update practiceresult set result=prn.result,bigresult=prn.bigresult,partitionid=prn.partitionid,scored=prn.scored,[right]=prn.[right],score=prn.score,FullScore=prn.fullscore,lastupdated=prn.lastupdated
                        from practiceresult pr inner join practiceResult_now prn on pr.practiceid = prn.practiceid and pr.problemid = prn.problemid where prn.practiceid=@practiceid
                       INSERT INTO[dbo].[PracticeResult]([PracticeID],[ProblemID],[PartitionID],[Result],[BigResult],[Scored],[Score],[Right],[TimeSpend],[FullScore],[LastUpdated])
                       select[PracticeID],[ProblemID],[PartitionID],[Result],[BigResult],[Scored],[Score],[Right],[TimeSpend],[FullScore],[LastUpdated] from practiceResult_now prn
                       where practiceid=@practiceid and  not exists(select 1 from[PracticeResult] where problemid= prn.problemid and practiceid = prn.practiceid)
                       delete from practiceresult_now where practiceid=@practiceid";            
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { dbHelper.MakeInParam("practiceid", practiceID) };
            // All statements of both parts go to the server in a single ExecuteNonQuery call, and
            // each one refers to the same practiceid parameter.
            dbHelper.ExecuteNonQuery(sql, param);
            return true;
        }

        /// <summary>
        /// 根据练习ID获取练习中的题目结果列表
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultsByPracticeID(int practiceID)
        {
            // Same columns, joins and order as the paged overload, without TOP or skipping. A
            // problem lacking a feature-1 row or a problem row is left out.
            string query = "select PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,pr.LastUpdated " +
                " from PracticeResult pr inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1" +
               " inner join problem p on p.problemid=pr.problemid" +
               " where PracticeID=@PracticeID order by pf1.value,p.problemgroupid,p.problemid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PracticeResult> list = new List<PracticeResult>();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID) };
            dbHelper.Fill(dt, query, param);
            
            foreach (DataRow dr in dt.Rows)
            {
                // Same row mapping and non-null requirements as GetAllPracticeResults.
                PracticeResult practiceResult = new PracticeResult();
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                list.Add(practiceResult);
            }
            return list;
        }
        /// <summary>
        /// 存储在线课程学习状况
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userID"></param>
        /// <param name="totalProblem"></param>
        /// <param name="finishProblem"></param>
        /// <returns></returns>
        public static bool saveCoursesUsersStat(int courseID, int userID, int totalProblem, int finishProblem)
        {
            // With finishProblem at 0 or less nothing is written and true is returned, so no
            // CoursesUsersStat row is created for a course with no finished problems.
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (finishProblem > 0)
            {
                DbParameter[] param ={
					dbHelper.MakeInParam("CourseID",courseID),
					dbHelper.MakeInParam("UserID",userID),
					dbHelper.MakeInParam("ProblemCount",totalProblem),
					dbHelper.MakeInParam("FinishedProblemCount",finishProblem),
					dbHelper.MakeInParam("SumDuring",0),
				};

                // Upsert keyed on CourseID and UserID. StudyStartDate is set by GETDATE() only on
                // insert, so it keeps the time of the first save. SumDuring is written as 0 in
                // both branches.
                string query = new StringBuilder()
                    .AppendLine("if not exists( select * from CoursesUsersStat  where CourseID=@CourseID and UserID=@UserID) ")
                    .AppendLine("insert into CoursesUsersStat(CourseID,UserID,ProblemCount,FinishedProblemCount,SumDuring,StudyStartDate) values(@CourseID,@UserID,@ProblemCount,@FinishedProblemCount,@SumDuring,GETDATE()) ")
                    .AppendLine("else update CoursesUsersStat set ProblemCount=@ProblemCount,FinishedProblemCount=@FinishedProblemCount,SumDuring=@SumDuring where CourseID=@CourseID and UserID=@UserID")
                    .ToString();

                // True only when the batch reports at least one affected row.
                if (dbHelper.ExecuteNonQuery(query, param) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 存储课程资源学习状况CoursesUsersStat
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userID"></param>
        /// <param name="totalResourceCount"></param>
        /// <param name="finishResourceCount"></param>
        /// <returns></returns>
        public static bool saveCoursesUsersStat_Resource(int courseID, int userID, int totalResourceCount, int finishResourceCount)
        {
            // Same pattern as saveCoursesUsersStat, but for the resource columns. Both methods
            // upsert the same row per course and user, and each update touches only its own counts
            // plus SumDuring, so calling both fills both halves of one row.
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (finishResourceCount > 0)
            {
                DbParameter[] param ={
					dbHelper.MakeInParam("CourseID",courseID),
					dbHelper.MakeInParam("UserID",userID),
					dbHelper.MakeInParam("ResourceCount",totalResourceCount),
					dbHelper.MakeInParam("FinishedRecourseCount",finishResourceCount),
					dbHelper.MakeInParam("SumDuring",0),
				};

                // As in saveCoursesUsersStat, StudyStartDate is set only when the row is first
                // inserted.
                string query = new StringBuilder().AppendLine("if not exists( select * from CoursesUsersStat  where CourseID=@CourseID and UserID=@UserID) ")
                    .AppendLine("insert into CoursesUsersStat(CourseID,UserID,ResourceCount,FinishedRecourseCount,SumDuring,StudyStartDate) values(@CourseID,@UserID,@ResourceCount,@FinishedRecourseCount,@SumDuring,GETDATE()) ")
                    .AppendLine("else update CoursesUsersStat set ResourceCount=@ResourceCount,FinishedRecourseCount=@FinishedRecourseCount,SumDuring=@SumDuring where CourseID=@CourseID and UserID=@UserID")
                    .ToString();

                if (dbHelper.ExecuteNonQuery(query, param) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }  
        /// <summary>
        /// 获取所有课程的完成情况
        /// </summary>
        /// <returns></returns>
        public static DataTable getAllCoursesFinish()
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Counts, for every user and course, the distinct problems with a result row. The
            // course is reached through content rows at LEVEL 0, so a problem linked only to
            // content at other levels is not counted.
            string query = "select u.userid, ct.courseid,count(distinct pr.problemid) as finishedcount from practice p inner join PracticeResult pr on p.PracticeID=pr.PracticeID and (pr.Result<>'NULL' or pr.Result<>null) inner join PROBLEMSCONTENTS pc on pc.PROBLEMID=pr.ProblemID inner join content ct on ct.CONTENTID=pc.ContentID and ct.LEVEL=0 inner join userinfo u on u.USERID=p.UserID  group by u.userid,ct.COURSEID";
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query);
            return dt;
        }
        /// <summary>
        /// 获取所有课程的情况
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable getAllCoursesUsersStat()
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Returns the stored counters exactly as written by the two save methods above, for
            // every course and user.
            string query="select CourseID,UserID,ProblemCount,FinishedProblemCount,ResourceCount,FinishedRecourseCount from CoursesUsersStat";
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query);
            return dt;
        }

        public static DataTable QueryCoursesUsersStat(int userID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string query = "select CourseID,UserID,ProblemCount,FinishedProblemCount,ResourceCount,FinishedRecourseCount from CoursesUsersStat";
            // A userID of 0 or less returns every user's rows. userID is an int greater than 0
            // here, so the appended text is only digits.
            if (userID > 0)
            {
                query = query + " where UserID="+userID;
            }
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query);
            return dt;
        }

        /// <summary>
        /// 获取某个课程下某个学生的练习完成个数
        /// </summary>
        /// <param name="courseID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static int getCoursesProblemsFinishCount(int courseID, int userID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // With both user and course fixed, grouping by them leaves at most one row. When
            // nothing is finished there is no row, and count stays 0.
            string query = "select top 1 count(distinct pr.problemid) as finishedcount from practice p inner join PracticeResult pr on p.PracticeID=pr.PracticeID and (pr.Result<>'NULL' or pr.Result<>null) inner join PROBLEMSCONTENTS pc on pc.PROBLEMID=pr.ProblemID inner join content ct on ct.CONTENTID=pc.ContentID and ct.LEVEL=0 and ct.COURSEID=@courseID inner join userinfo u on u.USERID=p.UserID where u.USERID=@USERID group by u.userid,ct.COURSEID";

            DbParameter[] param = { dbHelper.MakeInParam("USERID", userID), dbHelper.MakeInParam("courseID", courseID) };
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query, param);
            int count = 0;
            // The loop keeps the last row's value, which with at most one row is that row's count.
            foreach (DataRow dr in dt.Rows)
            {
                count = Convert.ToInt32(dr["finishedcount"]);
               
            }
            return count;
        }


        /// <summary>
        /// 通过日志ID返回题目难度文本名称
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<int, string> GetFeatureNameByPracticeID(int practiceID)
        {
            // The difficulty name comes from the feature-1 partition whose MAXIMUM equals the
            // problem's feature value. A problem whose value matches no partition maximum is
            // absent from the result, and Add throws if two partitions share that maximum, because
            // the problem then comes back twice.
            string query = "select pr.ProblemID,fp.NAME from PracticeResult pr inner join problemsfeatures pf1 on pr.problemid=pf1.problemid and pf1.featureid=1" +
                " inner join FEATUREPARTITION fp on fp.MAXIMUM=pf1.VALUE and fp.FEATUREID=1 where pr.PracticeID=@PracticeID ";
 
            IDBHelper dbHelper = DBUtil.GetInstance();
            Dictionary<int, string> dic = new Dictionary<int, string>();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID) };
            dbHelper.Fill(dt, query, param);

            foreach (DataRow dr in dt.Rows)
            {
                dic.Add(Convert.ToInt32(dr["ProblemID"]), Convert.ToString(dr["NAME"]));
            }
            return dic;
        }
        /// <summary>
        /// 通过日志ID获取题目的难度分区
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static DataTable GetPracticeFeaturePartitionByPracticeID(int practiceID)
        {
            // Counts a practice's problems per difficulty partition, matching each problem's
            // feature-1 value to the partition MINIMUM. Returns partition ID, name and a count
            // column named number.
            string query = "select f.FeaturepartitionID,name, count(f.FeaturepartitionID) number from PracticeResult p " +
                 " inner join problemsfeatures pfs on p.problemid=pfs.problemid and pfs.featureid=1" +
                 " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1" +
                 "   where PracticeID=@PracticeID group by f.FeaturepartitionID,name";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID) };
            dbHelper.Fill(dt, query, param);

            return dt;
        }
        /// <summary>
        /// 根据难度分区获取统计的练习结果列表
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="partitionID"></param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultsByPracticeID(int practiceID, int partitionID)
        {
            // Here the partition is matched on MINIMUM, as in
            // GetPracticeFeaturePartitionByPracticeID.
            string query = " select PracticeID,p.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,f.FeaturepartitionID,name,p.LastUpdated from PracticeResult p ";
            query = query + " inner join problemsfeatures pfs on p.problemid=pfs.problemid and pfs.featureid=1 ";
            query = query + " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1";
            query = query + " where PracticeID=@PracticeID ";
            // A partitionID of -1 means all partitions; any other value adds the partition filter.
            // The featurepartitionid parameter is supplied in both cases, and the SQL refers to it
            // only when filtering.
            if (partitionID != -1)
            {
                query = query + " and f.featurepartitionid=@featurepartitionid ";
            }
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PracticeResult> list = new List<PracticeResult>();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID), dbHelper.MakeInParam("featurepartitionid", partitionID) };
            DataTable dt = new DataTable();

            dbHelper.Fill(dt, query, param);

            foreach (DataRow dr in dt.Rows)
            {
                PracticeResult practiceResult = new PracticeResult();
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                // Unlike the other mappings, this one also fills FeaturetitionID and Name from the
                // joined partition row.
                practiceResult.FeaturetitionID = Convert.ToInt32(dr["FeaturepartitionID"]);
                practiceResult.Name = DBUtil.DB2Value(dr["name"], string.Empty).ToString();
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                list.Add(practiceResult);
            }
            return list;
        }
        /// <summary>
        /// 获取某个题目的历史记录
        /// </summary>
        /// <param name="problemid"></param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetHistoryAnswer(int problemid)
        {
            // Collects wrong answers ([Right]=0) to the problem from finished practices, highest
            // PracticeID first, each with its practice's start time.
            string sql = "select pr.result,p.startTime from practiceResult pr inner join practice p on p.practiceid = pr.practiceid";
            sql += " where p.Finished =1 and [Right] = 0 and pr.problemid = @problemID order by p.practiceID desc";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            DbParameter[] param = { dbHelper.MakeInParam("problemID", problemid) };
            dbHelper.Fill(dt, sql, param);
            foreach (DataRow dr in dt.Rows)
            {
                // Each row becomes a Data value built from the first two columns by position, so
                // the select list order (result, then startTime) must stay as is. A null startTime
                // makes Convert.ToDateTime throw; a null result becomes an empty string through
                // ToString.
                Data data = default(Data);
                data.result =dr[0].ToString();
                data.startTime =Convert.ToDateTime(dr[1]);
                list.Add(data);
            }
            return list;
        }

         

        /// <summary>
        /// 根据练习ID和题目ID获取练习结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="problemID"></param>
        /// <returns></returns>
        public static PracticeResult GetPracticeResultByID(int practiceID, int problemID)
        {
            // Reads PracticeResult only, so an answer that is still in PracticeResult_Now is not
            // seen until it has been merged.
            string query = "select Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,LastUpdated from PracticeResult where PracticeID=@practiceID and ProblemID=@problemID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { dbHelper.MakeInParam("practiceID", practiceID),dbHelper.MakeInParam("problemID",problemID) };

            using (IDataReader dr = (IDataReader)dbHelper.ExecuteReader(query, param))
            {
                // The loop body runs at most once: the first row is returned, and leaving the
                // using block disposes the reader. The Close and Dispose below run only when no
                // row matched, and null is then returned.
                while (dr.Read())
                {
                    // PracticeID and ProblemID are taken from the arguments, because the query
                    // does not select them.
                    return new PracticeResult()
                    {
                        PracticeID = practiceID,
                        ProblemID = problemID,
                        Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString(),
                        Scored = Convert.ToBoolean(dr["Scored"]),
                        Score = Convert.ToDouble(dr["Score"]),
                        Right = Convert.ToBoolean(dr["Right"]),
                        TimeSpend = Convert.ToInt32(dr["TimeSpend"]),
                        FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1)),
                        LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"])
                    };
                }
                //数据流关闭
                dr.Close();
                dr.Dispose();
            }
            return null;
        }



        /// <summary>
        /// Same single-row pattern as GetPracticeResultByID: the first matching Result, with an
        /// empty-string fallback through DB2Value, or string.Empty when no row exists.
        /// </summary>
        public static string GetAnswerByID(int practiceID, int problemID)
        {
            string query = "select Result from PracticeResult where PracticeID=@practiceID and ProblemID=@problemID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { dbHelper.MakeInParam("practiceID", practiceID), dbHelper.MakeInParam("problemID", problemID) };

            using (IDataReader dr = (IDataReader)dbHelper.ExecuteReader(query, param))
            {
                while (dr.Read())
                {
                    return Convert.ToString(DBUtil.DB2Value(dr["Result"], string.Empty));
                }
                //数据流关闭
                dr.Close();
                dr.Dispose();
            }
            return string.Empty;
        }

        /// <summary>
        /// 添加练习记录结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static int AddPracticeResult(PracticeResult result)
        {
            // Inserts straight into PracticeResult with seven columns. FullScore, PartitionID and
            // LastUpdated are not supplied. Unlike SavePracticeResult it does not adjust Right and
            // does not check for an existing row.
            string query = "insert into PracticeResult (PracticeID,ProblemID,Result,Scored,Score,[Right],TimeSpend) values (@PracticeID,@ProblemID,@Result,@Scored,@Score,@Right,@TimeSpend)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { 
                dbHelper.MakeInParam("PracticeID",result.PracticeID), 
                dbHelper.MakeInParam("ProblemID",result.ProblemID),     
                dbHelper.MakeInParam("Result",result.Result),     
                dbHelper.MakeInParam("Scored",result.Scored),      
                dbHelper.MakeInParam("Score",result.Score),    
                dbHelper.MakeInParam("Right",result.Right),         
                dbHelper.MakeInParam("TimeSpend",result.TimeSpend)};
            return dbHelper.ExecuteNonQuery(query, param);
        }

        /// <summary>
        /// Updates the scoring columns of an existing row directly in PracticeResult. LastUpdated
        /// is not touched, and nothing changes when no row matches.
        /// </summary>
        public static int UpdatePracticeResult(PracticeResult result)
        {
            string query = "update PracticeResult set Result=@Result,Scored=@Scored,Score=@Score,[Right]=@Right,TimeSpend=@TimeSpend where PracticeID=@PracticeID and ProblemID=@ProblemID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { 
                dbHelper.MakeInParam("PracticeID",result.PracticeID),
                dbHelper.MakeInParam("ProblemID",result.ProblemID),      
                dbHelper.MakeInParam("Result",result.Result),        
                dbHelper.MakeInParam("Scored",result.Scored),        
                dbHelper.MakeInParam("Score",result.Score),     
                dbHelper.MakeInParam("Right",result.Right),        
                dbHelper.MakeInParam("TimeSpend",result.TimeSpend)};
            return Convert.ToInt32(dbHelper.ExecuteNonQuery(query, param));
        }


        [Obsolete]
        public static int UpdatePracticeResult(int practiceID, int problemID, string result)
        {
            // Upsert of the answer text alone: an existing row keeps its scoring columns, while a
            // new row starts with Scored, Score, Right and TimeSpend at 0. LastUpdated is set by
            // getdate() in both branches.
            string query = "if exists( select * from PracticeResult where PracticeID=@PracticeID and ProblemID=@ProblemID)\n";
            query = query + "  update PracticeResult set Result=@Result,LastUpdated=getdate() where PracticeID=@PracticeID and ProblemID=@ProblemID";
            query = query + " else \n";
            query = query + "    insert into PracticeResult (PracticeID,ProblemID,Result,Scored,Score,[Right],TimeSpend,lastupdated) values (@PracticeID,@ProblemID,@Result,0,0,0,0,getdate())\n";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID), dbHelper.MakeInParam("ProblemID", problemID), dbHelper.MakeInParam("Result", DBUtil.GetNull(result)) };
            return Convert.ToInt32(dbHelper.ExecuteNonQuery(query, param));
        }

        /// <summary>
        ///  更新练习结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="problemID"></param>
        /// <param name="result"></param>
        /// <param name="scored"></param>
        /// <param name="score"></param>
        /// <param name="right"></param>
        /// <param name="timeSpend"></param>
        /// <returns></returns> 
        public static int UpdatePracticeResult(int practiceID, int problemID, string result, bool scored, double score, bool right, int timeSpend)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string query = string.Empty;
            DbParameter[] parm = null;
            // A null or empty result keeps the stored Result and updates only scoring, time and
            // LastUpdated. For example, an empty answer with score 3 keeps the earlier answer text
            // but records 3. A non-empty result overwrites the text as well.
            if (!string.IsNullOrEmpty(result))
            {
                query = "update PracticeResult set Result=@Result,Scored=@Scored,Score=@Score,[Right]=@Right,TimeSpend=@TimeSpend,LastUpdated=getdate() where PracticeID=@PracticeID and ProblemID=@ProblemID";
                parm = new DbParameter[]{
                  dbHelper.MakeInParam("PracticeID",practiceID),
                  dbHelper.MakeInParam("ProblemID",problemID),
                  dbHelper.MakeInParam("Result",DBUtil.GetNull(result)),
                  dbHelper.MakeInParam("Scored",scored), 
                  dbHelper.MakeInParam("Score",score), 
                  dbHelper.MakeInParam("Right",right),
                  dbHelper.MakeInParam("TimeSpend", timeSpend)};
            }
            else
            {
                query = "update PracticeResult set Scored=@Scored,Score=@Score,[Right]=@Right,TimeSpend=@TimeSpend,LastUpdated=getdate() where PracticeID=@PracticeID and ProblemID=@ProblemID";
                parm = new DbParameter[]{
                      dbHelper.MakeInParam("PracticeID",practiceID),
                      dbHelper.MakeInParam("ProblemID",problemID),  
                      dbHelper.MakeInParam("Scored",scored), 
                      dbHelper.MakeInParam("Score",score), 
                      dbHelper.MakeInParam("Right",right), 
                      dbHelper.MakeInParam("TimeSpend", timeSpend)};
            }
            // Returns the count reported by ExecuteNonQuery, converted to int.
            return Convert.ToInt32(dbHelper.ExecuteNonQuery(query, parm));
        }


        /// <summary>
        /// 获取做错的题号集合
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static List<int> GetErrorPracticeResults(int practiceID)
        {
            List<int> list = new List<int>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            // Selects every row with [Right]=0, whatever its Result, so problems left unanswered
            // are included too. The list is in server order.
            string query = "select problemID from PracticeResult where [Right]=0 and PracticeID=@PracticeID";
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("PracticeID", practiceID) };
            dbHelper.Fill(dt, query, param);
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(Convert.ToInt32(dr[0]));
            }
            return list;
        }



        /// <summary>
        /// 根据条件获取练习的结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="noAnswer"></param>
        /// <param name="markID">收藏ID</param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultByCondition(int practiceID, bool noAnswer, int markID, int start, int limit, out int count)
        {
            string query = string.Empty;
            string countQuery = string.Empty;
            DbParameter[] param;
             
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PracticeResult> list = new List<PracticeResult>();
            // Three filters, checked in this order. noAnswer picks unanswered rows and ignores
            // markID. Otherwise a markID of 0 keeps problems that also have a UserProblem row for
            // the practice's user, and a non-zero markID narrows those to that FavoriteID.
            if (noAnswer)
            {
                // Unanswered means Result is null or matches LIKE ''. In this branch TOP is
                // written whatever limit is, so a limit of 0 gives TOP 0 and an empty page; the
                // other two branches drop TOP when limit is 0 or less.
                query = "select top " + limit + " PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,pr.LastUpdated";
                query = query + " from PracticeResult pr inner join problemsfeatures pf on pr.problemid=pf.problemid and pf.featureid=1 where (Result like '' or result is null) and PracticeID=@PracticeID ";
                // Same skip-by-ProblemID paging as the paged GetPracticeResultsByPracticeID, here
                // ordered by feature value then ProblemID, with no problem-group step.
                if (start > 0)
                {
                    query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr inner join problemsfeatures pf on pr.problemid=pf.problemid and pf.featureid=1";
                    query = query + " where (Result like '' or result is null) and PracticeID=@PracticeID order by pf.value,pr.ProblemID) ";
                }
                query = query + " order by pf.value,pr.ProblemID ";

                param = new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID) };

                countQuery = "select count(*) from PracticeResult"+
                " where (Result like '' or result is null) and PracticeID=@PracticeID";

            }
            else
            {
                if (markID == 0)
                {
                    // The join through Practice to UserProblem links each result to the practice
                    // owner's UserProblem row for the same problem.
                    query = "select "+(limit>0?(" top  " + limit):"")+" pr.PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,pr.LastUpdated"+
                        " from PracticeResult pr " +
                        " inner join problemsfeatures pf on pr.problemid=pf.problemid and pf.featureid=1" +
                        " inner join Practice p on p.PracticeID=pr.PracticeID " +
                        " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID " +
                        " where pr.practiceID=@PracticeID ";
                    // The skip subquery repeats the branch's joins, filter and order, so start
                    // counts positions inside this filtered list.
                    if (start > 0)
                    {
                        query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr ";
                        query = query + " inner join problemsfeatures pf on pr.problemid=pf.problemid and pf.featureid=1";
                        query = query + " inner join Practice p on p.PracticeID=pr.PracticeID ";
                        query = query + " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID ";
                        query = query + " where pr.practiceID=@PracticeID order by pf.value,pr.ProblemID)";
                    }
                    query = query + "order by pf.value,pr.ProblemID";

                    param = new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID) };

                    countQuery = "select count(*) from PracticeResult pr" +
                        " inner join Practice p on p.PracticeID=pr.PracticeID " +
                        " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID " +
                        " where pr.practiceID=@PracticeID";
                }
                else
                {
                    query = "select "+(limit>0?(" top  " + limit):"")+" pr.PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,pr.LastUpdated"+
                            " from PracticeResult pr  inner join problemsfeatures pf on pr.problemid=pf.problemid and pf.featureid=1  inner join Practice p on p.PracticeID=pr.PracticeID"+
                            "  inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID"+
                            "  where pr.practiceID=@PracticeID and FavoriteID=@FavoriteID";
                    // Same skip subquery as above, with the FavoriteID condition repeated so the
                    // skipped positions come from the same favourites list.
                    if (start > 0)
                    {
                        query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr ";
                        query = query + " inner join problemsfeatures pf on pr.problemid=pf.problemid and pf.featureid=1";
                        query = query + " inner join Practice p on p.PracticeID=pr.PracticeID ";
                        query = query + " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID ";
                        query = query + " where pr.practiceID=@PracticeID and FavoriteID=@FavoriteID" +
                        " order by pf.value,pr.ProblemID)";
                    }
                    query = query + " order by pf.value,pr.ProblemID";
                    
                    countQuery = " select count(*) from PracticeResult pr"+
                        " inner join Practice p on p.PracticeID=pr.PracticeID " +
                        " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID "+
                        " where pr.practiceID=@PracticeID and FavoriteID=@FavoriteID ";

                    // Only this branch binds FavoriteID; the others bind PracticeID alone,
                    // matching the parameters their SQL refers to.
                    param = new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID), dbHelper.MakeInParam("FavoriteID", markID) };
                }
            }

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query, param);
            // count is the unpaged total from countQuery, run with the branch's parameter array.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(countQuery, param));
            foreach (DataRow dr in dt.Rows)
            {
                // Same row mapping and non-null requirements as GetAllPracticeResults.
                PracticeResult practiceResult = new PracticeResult();
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                list.Add(practiceResult);
            }
            return list;
        }


        /// <summary>
        /// 根据条件和难度分区获取练习的结果
        /// </summary>
        /// <param name="practiceID"></param>
        /// <param name="noAnswer"></param>
        /// <param name="markID">收藏ID</param>
        /// <param name="partitionID"></param>
        /// <returns></returns>
        public static List<PracticeResult> GetPracticeResultByCondition(int practiceID, bool noAnswer, int markID, int partitionID, int start, int limit, out int count)
        {
            string query = string.Empty;
            string countQuery = string.Empty;
            DbParameter[] param;
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<PracticeResult> list = new List<PracticeResult>();
            if (noAnswer)
            {
                // Same three branches as the overload without partitionID, each also limited to
                // one difficulty partition, with the feature-1 value equal to the partition
                // MINIMUM. Here every branch writes TOP limit, and partitionID has no
                // all-partitions value: -1 matches only a partition whose ID is -1.
                query = "select top " + limit + " pr.PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,f.FeaturepartitionID,name,pr.LastUpdated" +
                        " from PracticeResult  pr " +
                        " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1" +
                        " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 " + 
                        "  where (Result like '' or result is null) and pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid";
                // The skip subquery repeats the branch's joins, filter and pfs.value, ProblemID
                // order, so start counts positions within the chosen partition.
                if (start > 0)
                {
                    query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr ";
                    query = query + " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1";
                    query = query + " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 ";
                    query = query + " where (Result like '' or result is null) and pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid order by pfs.value,pr.ProblemID)";
                }
                query = query + " order by pfs.value,pr.ProblemID";

                countQuery = "select count(*) from PracticeResult pr "+
                    " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1"+
                    " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 "+ 
                    "  where (Result like '' or result is null) and pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid";
                
                param = new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID), dbHelper.MakeInParam("featurepartitionid", partitionID) };

            }
            else
            {
                if (markID == 0)
                {
                    query = "select top " + limit + " pr.PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,f.FeaturepartitionID,name,pr.LastUpdated" +
                        " from PracticeResult  pr " +
                        " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1" +
                        " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 "+ 
                        "  inner join Practice p on p.PracticeID=pr.PracticeID " +
                        "  inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID " +
                        "  where pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid";
                    // Skipping works the same way with the UserProblem joins added, so positions
                    // are counted within this branch's list.
                    if (start > 0)
                    {
                        query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr ";
                        query = query + " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1";
                        query = query + " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 ";
                        query = query + " inner join Practice p on p.PracticeID=pr.PracticeID";
                        query = query + " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID ";
                        query = query + " where pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid order by pfs.value,pr.ProblemID)";
                    }
                    query = query + " order by pfs.value,pr.ProblemID";

                    countQuery = "select count(*) from PracticeResult pr "+
                        " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1" +
                        " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 " +
                        "  inner join Practice p on p.PracticeID=pr.PracticeID " +
                        "  inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID " +
                        "  where pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid";
                    
                    param = new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID), dbHelper.MakeInParam("featurepartitionid", partitionID) };

                }
                else
                {
                    query = "select top " + limit + " pr.PracticeID,pr.ProblemID,Result,Scored,Score,[Right],TimeSpend,FullScore,PartitionID,f.FeaturepartitionID,name,pr.LastUpdated" +
                        " from PracticeResult  pr " +
                        " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1" +
                        " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 " + 
                        "  inner join Practice p on p.PracticeID=pr.PracticeID " +
                        "  inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID " +
                        "  where pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid and FavoriteID=@FavoriteID ";
                    // Adds the FavoriteID condition to the skip subquery so it skips within the
                    // same favourites list as the outer query.
                    if (start > 0)
                    {
                        query = query + " and pr.ProblemID not in(select top " + start + " pr.ProblemID from PracticeResult pr ";
                        query = query + " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1";
                        query = query + " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 ";
                        query = query + " inner join Practice p on p.PracticeID=pr.PracticeID";
                        query = query + " inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID ";
                        query = query + " where pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid and FavoriteID=@FavoriteID order by pfs.value,pr.ProblemID)";
                    }
                    query = query + " order by pfs.value,pr.ProblemID";
                    countQuery = "select count(*) from PracticeResult pr "+
                        " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1" +
                        " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1 "+ 
                        "  inner join Practice p on p.PracticeID=pr.PracticeID " +
                        "  inner join UserProblem up on up.UserID=p.UserID and pr.ProblemID=up.ProblemID " +
                        "  where pr.PracticeID=@PracticeID and f.featurepartitionid=@featurepartitionid and FavoriteID=@FavoriteID ";

                    // Three parameters, because this branch's page and count queries both refer to
                    // PracticeID, featurepartitionid and FavoriteID.
                    param = new DbParameter[] { dbHelper.MakeInParam("PracticeID", practiceID), dbHelper.MakeInParam("featurepartitionid", partitionID), dbHelper.MakeInParam("FavoriteID", markID) };
                }
            }

            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query, param);
            count = Convert.ToInt32(dbHelper.ExecuteScalar(countQuery, param));
            foreach (DataRow dr in dt.Rows)
            {
                // Same row mapping as GetAllPracticeResults; the partition columns selected above
                // are not copied onto the objects here.
                PracticeResult practiceResult = new PracticeResult();
                practiceResult.PracticeID = Convert.ToInt32(dr["PracticeID"]);
                practiceResult.ProblemID = Convert.ToInt32(dr["ProblemID"]);
                practiceResult.Result = DBUtil.DB2Value(dr["Result"], string.Empty).ToString();
                practiceResult.Scored = Convert.ToBoolean(dr["Scored"]);
                practiceResult.Score = Convert.ToDouble(dr["Score"]);
                practiceResult.Right = Convert.ToBoolean(dr["Right"]);
                practiceResult.TimeSpend = Convert.ToInt32(dr["TimeSpend"]);
                practiceResult.FullScore = Convert.ToDouble(DBUtil.DB2Value(dr["FullScore"], 1));
                practiceResult.LastUpdated = DBUtil.DBDateTime2Null(dr["LastUpdated"]);
                list.Add(practiceResult);
            }
            return list;
        }


        /// <summary>
        /// 获取练习中各题的答案
        /// </summary>
        /// <param name="practiceID"></param> 
        /// <returns></returns>
        public static Dictionary<int, string> GetAnswersByPracticeID(int practiceID)
        {
            // Maps ProblemID to answer text, with null answers going through DB2Value's
            // empty-string fallback. With no feature or problem join, every result row of the
            // practice is included, and Add throws if a problem repeats.
            string query = "select ProblemID,Result from PracticeResult where PracticeID=@practiceID ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable resultTable = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("practiceID", practiceID) };
            dbHelper.Fill(resultTable, query, param );
            Dictionary<int, string> dic = new Dictionary<int, string>();
            foreach (DataRow dr in resultTable.Rows)
            {
                dic.Add(Convert.ToInt32(dr["ProblemID"]), DBUtil.DB2Value(dr["Result"], string.Empty).ToString());
            }
            return dic; 
        }


        /// <summary>
        /// 判断题目是不是课程下面的题目
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        [Obsolete]
        public static Dictionary<int, int> GetProblemsCourseStatus(int practiceID)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            // For each problem in the practice, a correlated subquery takes the status of a
            // coursesusers row that links the practice's user to a course containing the problem.
            // TOP 1 without ORDER BY leaves the choice to the server when several courses match.
            // When no course matches the status is null, and the loop turns it into 0.
            string query = "select ProblemID,";
            query = query + " (select top 1 cu.status from problemscontents pc inner join content ct on pc.contentid=ct.contentid";
            query = query + " inner join coursesusers cu on ct.courseid=cu.courseid where pc.problemid=pr.problemid and cu.userid=pt.UserID) as status";
            query = query + " from PracticeResult pr inner join Practice pt on pr.PracticeID=pt.PracticeID where pr.PracticeID=@practiceID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("practiceID", practiceID) };
            dbHelper.Fill(dt, query, param);

            foreach (DataRow dr in dt.Rows)
            {
                dic.Add(Convert.ToInt32(dr["ProblemID"]), Convert.ToInt32(DBUtil.DB2Value(dr["status"], 0)) );
            }
            return dic;
        }

        /// <summary>
        /// 判断题目是否为课程下面的题目
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="problemID"></param>
        /// <returns></returns>
        [Obsolete]
        public static int GetProblemCourseStatus(int userid, int problemID)
        {
            // Only content at level 0 is considered when linking the problem to the user's
            // courses.
            string query = "select cu.status from problemscontents pc inner join content ct on pc.contentid=ct.contentid and ct.level=0 inner join coursesusers cu on ct.courseid=cu.courseid where cu.userid=@userid and pc.problemid=@problemid";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] param = { dbHelper.MakeInParam("problemid", problemID), dbHelper.MakeInParam("userid", userid) };

            object result= dbHelper.ExecuteScalar(query, param);
            // ExecuteScalar returns null when no row matches, and this is reported as -1. A
            // matching row with a null status gives DBNull, which DB2Value's fallback turns into
            // 0. So -1 means no matching course row, while 0 can also mean a null status.
            if (result == null) return -1;
            return Convert.ToInt32(DBUtil.DB2Value(result, 0));
        }

        /// <summary>
        /// 获取学生所学课程的状态
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetUserCourseStatus(int userid)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            // Only enrolments with StudyFlag=1 are returned, as courseid to status, with a null
            // status becoming 0. Add throws on a duplicate course for the user.
            string query = "select courseid,[status] from coursesusers where StudyFlag=1 and UserID=@userid";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("userid", userid) };
            dbHelper.Fill(dt, query, param);

            foreach (DataRow dr in dt.Rows)
            {
                // dr["CourseID"] finds the courseid column because DataRow column lookup falls
                // back to a case-insensitive match.
                dic.Add(Convert.ToInt32(dr["CourseID"]), Convert.ToInt32(DBUtil.DB2Value(dr["status"], 0)));
            }
            return dic;
        }

         
         

        /// <summary>
        /// 根据年获取每个月练习的题目数量
        /// </summary>
        /// <param name="years"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetPracticesMonthly(string years,int userID)
        {
            // Counts result rows per calendar month of the practice's endtime within one year. A
            // practice with a null endtime matches no year and is not counted.
            string query = @" select datepart(mm,p.endtime) yue,count(problemid) pronum from practice p ";
            query += " inner join practiceresult pc on p.practiceid=pc.practiceid ";
            query += " where userid=@userID and datepart(yyyy,p.endtime)=@endtime   group by datepart(mm,p.endtime) ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // years is passed as text and compared with the integer from datepart, so it has to
            // hold digits such as a four-digit year.
            DbParameter[] param = { dbHelper.MakeInParam("userID", userID), dbHelper.MakeInParam("endtime", years) };
            dbHelper.Fill(dt, query, param);
            return dt;
        }


        public static DataTable GetStatisticsByStudentUserID(int studentUserID)
        {
            // Builds a per-day activity table for one student from PracticeResult.LastUpdated. It
            // first counts result rows per day, then counts in a second query the rows whose Score
            // equals FullScore, and merges those into an added RightCount column.
            string query = @"SELECT datepart(YEAR, pr.LastUpdated) as [YEAR],datepart(MONTH, pr.LastUpdated) as [MONTH],datepart(dd, pr.LastUpdated) as [DAY],count(*) as [COUNT]
                from PracticeResult pr inner join Practice p on pr.PracticeID = p.PracticeID
                where p.UserID = @studentUserID
                group by  p.userid,datepart(YEAR, pr.LastUpdated),datepart(MONTH, pr.LastUpdated),datepart(dd, pr.LastUpdated)
                order by datepart(YEAR, pr.LastUpdated),datepart(MONTH, pr.LastUpdated),datepart(dd, pr.LastUpdated)";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("studentUserID", studentUserID) };
            dbHelper.Fill(dt, query, param);

            string rightCountQuery = @"SELECT datepart(YEAR, pr.LastUpdated) as [YEAR], datepart(MONTH, pr.LastUpdated) as [MONTH], datepart(dd, pr.LastUpdated) as [DAY]
                , count(*) as RightCount
                from PracticeResult pr inner
                join Practice p on pr.PracticeID = p.PracticeID
                where p.UserID = @studentUserID   and pr.Score = pr.FullScore
                group by  p.userid, datepart(YEAR, pr.LastUpdated), datepart(MONTH, pr.LastUpdated), datepart(dd, pr.LastUpdated)
                order by datepart(YEAR, pr.LastUpdated), datepart(MONTH, pr.LastUpdated), datepart(dd, pr.LastUpdated)";

            DataTable rightCounts = new DataTable();
            // The column is added before the merge and starts as DBNull on every row. Days with no
            // full-score result keep DBNull rather than 0.
            dt.Columns.Add("RightCount", typeof(int));
            dbHelper.Fill(rightCounts, rightCountQuery, new DbParameter[] { dbHelper.MakeInParam("studentUserID", studentUserID) });
            foreach (DataRow drTrue in rightCounts.Rows)
            {
                // Rows whose LastUpdated is null group under a null YEAR and are skipped, since
                // they cannot be matched to a day.
                if (DBNull.Value.Equals(drTrue["YEAR"])) continue;
                int year = Convert.ToInt32(drTrue["YEAR"]);
                int month = Convert.ToInt32(drTrue["MONTH"]);
                int day = Convert.ToInt32(drTrue["DAY"]);
                // Matches the day by value, with a filter of the form YEAR=y and month=m and
                // [day]=d. Both queries group by one fixed student, so one row per day is
                // expected; any other match count leaves the row untouched.
                DataRow[] drDestinations = dt.Select("YEAR=" + year + " and month=" + month + " and [day]=" + day);
                if (drDestinations.Length == 1)
                {
                    drDestinations[0]["RightCount"] = drTrue["RightCount"];
                }
            }

            return dt;
        }


        /// <summary>
        /// 根据年月获取某个月每天练习的题目数量
        /// </summary>
        /// <param name="years"></param>
        /// <param name="month"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        [Obsolete]
        public static DataTable GetPracticesMonthly(string years, string month, int userID)
        {
            string query = @" select datepart(dd,p.endtime) ri,count(problemid) pronum from practice p ";
            query += " inner join practiceresult pc on p.practiceid=pc.practiceid ";
            query += " where userid=@userID and datepart(yyyy,p.endtime)=@endtime and datepart(mm,p.endtime)=@month   group by datepart(dd,p.endtime) ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("userID", userID), dbHelper.MakeInParam("endtime", years), dbHelper.MakeInParam("month", month) };
            dbHelper.Fill(dt, query, param);
            return dt;
        }

        /// <summary>
        /// 根据年获取每个月做对的题目数量
        /// </summary>
        /// <param name="years"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataTable GetPracticesMonthlyTrueNum(string years, int userID)
        {
            string query = @" select datepart(mm,p.endtime) yue,count(problemid) pronum from practice p ";
            query += " inner join practiceresult pc on p.practiceid=pc.practiceid ";
            query += " where userid=@userID and datepart(yyyy,p.endtime)=@endtime and [right]=1  group by datepart(mm,p.endtime) ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("userID", userID), dbHelper.MakeInParam("endtime", years) };
            dbHelper.Fill(dt, query, param);
            return dt;
        }

        /// <summary>
        /// 根据年月获取某个月每天做对的题目数量
        /// </summary>
        /// <param name="years"></param>
        /// <param name="month"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static DataTable GetPracticesMonthlyTrueNum(string years, string month, int userID)
        {
            string query = @" select datepart(dd,p.endtime) ri,count(problemid) pronum from practice p ";
            query += " inner join practiceresult pc on p.practiceid=pc.practiceid ";
            query += " where userid=@userID and datepart(yyyy,p.endtime)=@endtime and datepart(mm,p.endtime)=@month and [right]=1  group by datepart(dd,p.endtime) ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("userID", userID), dbHelper.MakeInParam("endtime", years), dbHelper.MakeInParam("month", month) };
            dbHelper.Fill(dt, query, param);
            return dt;
        }

        /// <summary>
        /// 统计某个日志的
        /// to,ed,rt,tf,gt
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<string, object> StatCountsByPracticeID(int practiceID)
        {
            // Returns five scalar subqueries in one row: all rows, rows with a non-null Result,
            // rows with Right=1, the sum of FullScore and the sum of Score. SUM over no rows is
            // null, and DB2Value's 0 fallback turns it into 0, so a practice with no results
            // returns zeros.
            string query = "select (select count(1)  from practiceResult where practiceID=@practiceID),(select count(1)  from practiceResult where Result is not null and practiceID=@practiceID),(select count(1)  from practiceResult where [Right]=1 and practiceID=@practiceID),(select sum(FullScore)  from practiceResult where practiceID=@practiceID),(select sum(Score)  from practiceResult where practiceID=@practiceID)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("practiceID", practiceID) };
            dbHelper.Fill(dt, query, param);

            // Callers read these values by the key names below; the three counts are stored as int
            // and the two score sums as double.
            return new Dictionary<string, object>() {
                {"totalcount",Convert.ToInt32(DBUtil.DB2Value(dt.Rows[0][0],0))},
                {"finishedcount",Convert.ToInt32(DBUtil.DB2Value(dt.Rows[0][1],0))},
                {"rightcount",Convert.ToInt32(DBUtil.DB2Value(dt.Rows[0][2],0))},
                {"totalscore",Convert.ToDouble(DBUtil.DB2Value(dt.Rows[0][3],0))},
                {"getscore",Convert.ToDouble(DBUtil.DB2Value(dt.Rows[0][4],0))}
            };
        }


        /// <summary>
        /// 统计某个学生完成的课程数和完成的题目数
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static DataTable StatFinishedCount(int userid)
        {
            // Same per-course grouping as getAllCoursesFinish, limited to one user and with no
            // condition on Result, so any result row counts as finished.
            string query = @"select u.userid, ct.courseid,count(distinct pr.problemid) as finishedcount 
                        from practice p inner join PracticeResult pr on p.PracticeID=pr.PracticeID 
                        inner join PROBLEMSCONTENTS pc on pc.PROBLEMID=pr.ProblemID 
                        inner join content ct on ct.CONTENTID=pc.ContentID and ct.LEVEL=0 
                        inner join userinfo u on u.USERID=p.UserID 
                        where u.USERID=@USERID group by u.userid,ct.COURSEID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("USERID", userid) };
            dbHelper.Fill(dt, query, param);
            return dt;
        }


        /// <summary>
        /// 得到所有指定课程的练习总数
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static DataTable StatCourseTotal(int userid)
        {
            // Returns the totals from View_ProblemTotal for each course the user is enrolled in
            // through CoursesUsers.
            string query = @"select cu.UserID, vpt.courseid,vpt.totalcount from View_ProblemTotal vpt ";
            query += "inner join CoursesUsers cu on cu.CourseID = vpt.COURSEID  where cu.USERID = @USERID";


            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("USERID", userid)};
            dbHelper.Fill(dt, query, param);
            return dt;
        }

        /// <summary>
        /// 获取每个课程下的总题数
        /// </summary>
        /// <returns></returns>
        public static Dictionary<int,int> GetCourseProblemTotal()
        {
            // Maps courseID to totalCount for every row of the view; Add throws if the view
            // repeats a course.
            string query = @"select * from View_ProblemTotal";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, query);
            Dictionary<int, int> dic = new Dictionary<int, int>();
            foreach (DataRow dr in dt.Rows)
            {
                dic.Add(Convert.ToInt32(dr["courseID"]), Convert.ToInt32(dr["totalCount"]));
            }
            return dic;
        }

        /// <summary>
        /// 获取某个条件下的所有课程的统计信息
        /// </summary>
        /// <returns></returns>
        public static DataTable StatPracticeCourses( Dictionary<string, string> para)
        {
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dtRight = new DataTable();
            // Totals per course and user. totalpracticecount counts result rows, so a problem
            // linked to two contents of the course counts twice; totalproblemcount counts distinct
            // problems; the score columns are sums. The two right* columns start as literal 0 so
            // they exist to be filled after the second query.
            string query = "select ct.courseid,p.userID,count(1) as totalpracticecount,count(distinct pr.problemid) as totalproblemcount,sum(fullscore) as totalscore,sum(score) as getscore,0 as rightpracticecount,0 as rightproblemcount ";
            query += " from practiceresult pr inner join practice p on pr.practiceid=p.practiceid ";
            query += " inner join userinfo u on u.userid=p.userid ";
            query += " inner join problemscontents pc on pc.problemid=pr.problemid ";
            query += " inner join content ct on ct.contentid=pc.contentid ";
            
            //拼接条件
            string filterWhere = string.Empty;
            string join="";
            // GetSQLSearchUserWhere receives the whole para dictionary and returns a WHERE
            // fragment, plus a join fragment through join. Both are used only in the first query.
            string orgquery = USERService.GetSQLSearchUserWhere(para , out join);
            foreach (KeyValuePair<string, string> kv in para)
            {
                // Keys are compared in lower case, so UserID and userid give the same filter, and
                // unknown keys add nothing here. Values are concatenated into the SQL after
                // DALUtil.CheckIntArray rather than bound as parameters.
                if ("userid".Equals(kv.Key.ToLower()))
                {
                    filterWhere = filterWhere + " and u.userid= " + DALUtil.CheckIntArray(kv.Value);
                }
                else if ("userids".Equals(kv.Key.ToLower()))
                {
                    filterWhere = filterWhere + " and u.userid in(" + DALUtil.CheckIntArray(kv.Value)+")";
                } 
                else if ("subjectid".Equals(kv.Key.ToLower()))
                {
                    // Keeps courses linked to the given subject or to SubjectID -1.
                    filterWhere = filterWhere + " and ct.courseid in (Select CourseID From CoursesSubjects where SubjectID ="+DALUtil.CheckIntArray(kv.Value)+" or SubjectID=-1) ";
                }
                else if ("courseid".Equals(kv.Key.ToLower()))
                {
                    filterWhere = filterWhere + " and ct.courseid=" + DALUtil.CheckIntArray(kv.Value);
                }

            }

            // where 1=1 lets every filter fragment begin with and, whether or not any filters were
            // added.
            query = query + join + " where 1=1 "+filterWhere+orgquery;
            query += " group by ct.courseid,p.userid ";
            dbHelper.Fill(dt, query);

            query = "select ct.courseid,p.userID,count(1),count(distinct pr.problemid) from practiceresult pr inner join practice p on pr.practiceid=p.practiceid";
            query += " inner join userinfo u on u.userid=p.userid ";
            query += " inner join problemscontents pc on pc.problemid=pr.problemid ";
            query += " inner join content ct on ct.contentid=pc.contentid ";

            // The right-answer query repeats only filterWhere. A course and user it returns that
            // has no row in dt is ignored by the merge.
            query += " where 1=1 and [right]=1";
            query += filterWhere;
            query += " group by ct.courseid,p.userid ";
            dbHelper.Fill(dtRight, query);

            foreach (DataRow dr in dtRight.Rows)
            {
                // For example, if user 9 answered problem 5 correctly in three practices of course
                // 2, rightpracticecount becomes 3 and rightproblemcount becomes 1.
                DataRow[] dracores = dt.Select("CourseID =" + dr["CourseID"].ToString() + " and userID=" + dr["userID"].ToString());
                if(dracores.Length>0){
                    // Positions 2 and 3 are the unnamed count(1) and count(distinct) of the
                    // right-answer query, so its select list has to keep that order.
                    dracores[0]["rightpracticecount"] = Convert.ToInt32(dr[2]);
                    dracores[0]["rightproblemcount"] = Convert.ToInt32(dr[3]);
                }
                
            }
            return dt;
        }

        /// <summary>
        /// 统计各个课程下的练习结果
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static DataTable StatPracticeContents(int userID,int courseID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // Same totals and zero placeholders as StatPracticeCourses, grouped per content of one
            // course for one user.
            string query = "select ct.ContentID,count(1) as totalpracticecount ,count(distinct pr.problemid) as totalproblemcount,0 as rightproblemcount,0 as rightpracticecount ,sum(fullscore) as totalscore ,sum(score) as getscore ";
            query += " from PracticeResult pr inner join ProblemsContents pc on pr.problemid=pc.problemid ";
            query += " inner join Content ct on pc.contentid=ct.contentid inner join practice p on p.practiceid=pr.practiceid ";
            query += " where p.userid=@userid and ct.courseid=@courseid group by ct.contentid ";

            DbParameter[] param = { dbHelper.MakeInParam("userid", userID), dbHelper.MakeInParam("courseid", courseID) };
            dbHelper.Fill(dt, query, param);

            query = "select ct.contentid,count(1),count(distinct pr.problemid) from PracticeResult pr ";
            query += " inner join ProblemsContents pc on pr.problemid=pc.problemid ";
            query += " inner join Content ct on pc.contentid=ct.contentid inner join practice p on p.practiceid=pr.practiceid ";
            query += " where [right]=1 and p.userid=@userid and ct.courseid=@courseid group by ct.contentid";

            DataTable rightCounts=new DataTable();
            dbHelper.Fill(rightCounts, query, new DbParameter[] { dbHelper.MakeInParam("userid", userID), dbHelper.MakeInParam("courseid", courseID) });

            foreach (DataRow dr in rightCounts.Rows)
            {
                // Only the first matching content row is updated; grouping by content leaves at
                // most one.
                DataRow[] statRows = dt.Select("ContentID=" + dr["ContentID"].ToString());
                if (statRows.Length > 0)
                {
                    // Positions 1 and 2 are the unnamed counts of the right-answer query.
                    statRows[0]["rightpracticecount"] = Convert.ToInt32(dr[1]);
                    statRows[0]["rightproblemcount"] = Convert.ToInt32(dr[2]);
                }
            }

            return dt;

        }


        /// <summary>
        /// 统计某个课程下的各个难度练习的结果
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static DataTable StatPracticePartitions(int userID,int courseID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // Per difficulty partition for one user within one course, with partitions matched on
            // MINIMUM. This first query has no totalpracticecount column, unlike the other
            // statistics.
            string sql = "select f.FeaturepartitionID,f.name, count(distinct pr.problemid) as totalproblemcount, 0 as rightpracticecount,0 as rightproblemcount,sum(fullscore) as totalscore,sum(score) as getscore from PracticeResult pr ";
            sql += " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1  ";
            sql += " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1  ";
            sql += " inner join problemscontents pc on pr.problemid=pc.problemid";
            sql += " inner join content ct on ct.contentid=pc.contentid and ct.courseid=@courseid";
            sql += " inner join practice p on p.practiceid=pr.practiceid ";
            sql += " where p.userid=@userid group by  f.FeaturepartitionID,f.name ";

            DbParameter[] param = { dbHelper.MakeInParam("userid", userID), dbHelper.MakeInParam("courseid", courseID) };

            dbHelper.Fill(dt, sql, param);

            DataTable rightCounts = new DataTable();
            // Groups by partition ID and name, as the first query does, so each partition yields
            // at most one right-answer row.
            sql = "select f.FeaturepartitionID,count(1),count(distinct pr.problemid) from PracticeResult pr ";
            sql += " inner join problemsfeatures pfs on pr.problemid=pfs.problemid and pfs.featureid=1  ";
            sql += " inner join featurepartition f on f.minimum=pfs.value and f.featureid=1  ";
            sql += " inner join problemscontents pc on pr.problemid=pc.problemid";
            sql += " inner join content ct on ct.contentid=pc.contentid  and ct.courseid=@courseid";
            sql += " inner join practice p on p.practiceid=pr.practiceid ";
            sql += " where [right]=1 and p.userid=@userid group by  f.FeaturepartitionID,f.name ";
            dbHelper.Fill(rightCounts, sql, new DbParameter[] { dbHelper.MakeInParam("userid", userID), dbHelper.MakeInParam("courseid", courseID) });
 
            foreach (DataRow dr in rightCounts.Rows)
            {
                // Filter by partition only; DataTable.Select ignores the case difference between
                // FeaturePartitionID and FeaturepartitionID.
                DataRow[] statRows = dt.Select("FeaturePartitionID=" + dr["FeaturepartitionID"]);
                if (statRows.Length > 0)
                {
                    statRows[0]["rightpracticecount"] = Convert.ToInt32(dr[1]);
                    statRows[0]["rightproblemcount"] = Convert.ToInt32(dr[2]);
                }
            }

            return dt;

        }


        /// <summary>
        /// 统计课程的分区结果
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="courseID"></param>
        /// <returns></returns>
        public static DataTable StatPracticeContentsPartitions(int userID,int courseID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            // Groups by course, content and partition. The join to Feature with f.featureID=1
            // limits partitions to feature 1, and the match on MINIMUM sits in WHERE rather than
            // in the join.
            string query = "Select ct.CourseID,fp.FeaturePartitionID ,pc.CONTENTID,count(1) as totalpracticecount, COUNT(DISTINCT pf.PROBLEMID) as totalproblemcount,sum(FullScore) as totalscore,sum(Score) as getscore,0 as rightproblemcount,0 as rightpracticecount From PracticeResult pr  ";
            query += " inner join practice p on  pr.practiceid=p.practiceid ";
            query += " inner join PROBLEMSCONTENTS pc on pc.problemid= pr.problemid ";
            query += " inner join CONTENT ct on ct.contentid=pc.contentid ";
            query += " inner join PROBLEMSFEATURES pf on pf.problemid=pr.problemid ";
            query += " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID ";
            query += " inner join Feature f on f.FEATUREID= fp.FEATUREID ";
            query += " Where pf.Value = fp.MINIMUM and f.featureID=1 and ct.courseid =@courseid and p.userid=@userID   ";
            query += " GROUP BY ct.CourseID,pc.CONTENTID,fp.FEATUREPARTITIONID  order by fp.FEATUREPARTITIONID,ct.courseid   ";

            DbParameter[] param = { dbHelper.MakeInParam("userid", userID), dbHelper.MakeInParam("courseid", courseID) };
            dbHelper.Fill(dt, query, param);

            DataTable rightCounts = new DataTable();
            // The right-answer query repeats the full column list, including its own zero
            // placeholders, so the merge below reads its counts by name rather than by position.
            query = "Select ct.CourseID,fp.FeaturePartitionID ,pc.CONTENTID,count(1) as totalpracticecount, COUNT(DISTINCT pf.PROBLEMID) as totalproblemcount,sum(FullScore) as totalscore,sum(Score) as getscore,0 as rightproblemcount,0 as rightpracticecount From PracticeResult pr  ";
            query += " inner join practice p on  pr.practiceid=p.practiceid ";
            query += " inner join PROBLEMSCONTENTS pc on pc.problemid= pr.problemid ";
            query += " inner join CONTENT ct on ct.contentid=pc.contentid ";
            query += " inner join PROBLEMSFEATURES pf on pf.problemid=pr.problemid ";
            query += " inner join FEATUREPARTITION fp on pf.FEATUREID=fp.FEATUREID ";
            query += " inner join Feature f on f.FEATUREID= fp.FEATUREID ";
            query += " Where pf.Value = fp.MINIMUM and f.featureID=1 and ct.courseid =@courseid and p.userid=@userID  and [right]=1 ";
            query += " GROUP BY ct.CourseID,pc.CONTENTID,fp.FEATUREPARTITIONID  order by fp.FEATUREPARTITIONID,ct.courseid   ";
            dbHelper.Fill(rightCounts, query, new DbParameter[] { dbHelper.MakeInParam("userid", userID), dbHelper.MakeInParam("courseid", courseID) });

            foreach (DataRow dr in rightCounts.Rows)
            {
                // Matches on both partition and content, because dt has one row per course,
                // content and partition.
                DataRow[] statRows = dt.Select("FeaturePartitionID=" + dr["FeaturepartitionID"].ToString() + " and ContentID =" + dr["ContentID"].ToString());
                if (statRows.Length > 0)
                {
                    statRows[0]["rightpracticecount"] = Convert.ToInt32(dr["totalpracticecount"]);
                    statRows[0]["rightproblemcount"] = Convert.ToInt32(dr["totalproblemcount"]);
                }
            }
            return dt;
        }

        /// <summary>
        /// 获取日志练习所在的课程
        /// </summary>
        /// <param name="practiceID"></param>
        /// <returns></returns>
        public static Dictionary<int, int> GetProblemCourseIDs(int practiceID)
        {
            Dictionary<int, int> dic = new Dictionary<int, int>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            
            // Maps problemID to courseID through course-level (level 0) content. Add throws if a
            // problem sits in two level-0 contents, since it then comes back twice.
            string query = " select pr.problemid,ct.courseid from practiceresult pr " +
                " inner join problemscontents pc on pr.problemid=pc.problemid" +
                " inner join content ct on ct.contentid=pc.contentid and ct.level=0" +
                " where pr.practiceid=@practiceid";

            DataTable dt = new DataTable();
            DbParameter[] param = { dbHelper.MakeInParam("practiceid", practiceID) };
            dbHelper.Fill(dt, query, param);

            foreach (DataRow dr in dt.Rows)
            {
                dic.Add(Convert.ToInt32(dr["problemid"]), Convert.ToInt32(dr["courseid"]));
            }
            return dic;
        }
    }
}
