#pragma warning disable 1591
namespace Nature.DAL
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Nature.DAL.Util;
    using Nature.Model;
    using Nature.Common;
    using System.Data.Common;
    public class PAPER_DELETEService
    {

        /// <summary>
        /// 获取删除的试卷列表
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="createid"></param>
        /// <param name="paperCourse"></param>
        /// <param name="branchGroupID"></param>
        /// <param name="paperName"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<PAPER_DELETE> GetPAPER_DELETEList(int start, int limit, int createid,
            string paperCourse, int branchGroupID, string paperName, out int count)
        {

            // The filter fragments are built once and reused unchanged in the page query, the skip
            // subquery and the count query, so all three see the same rows. Each fragment begins
            // with "and" so it can be appended after a where clause.
            string conditions = string.Empty;
            if (createid > 0)
                conditions = " and CreateID=" + createid;
            if (!String.IsNullOrEmpty(paperCourse))
            {
                // paperCourse is a comma list of course ids that is passed through
                // DALUtil.CheckIntArray into an in list. A paper qualifies if PaperCourse links it
                // to at least one of those courses.
                conditions += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(paperCourse) + ") ) ";
            }
            if (!String.IsNullOrEmpty(paperName))
            {
                // Only the placeholder goes into the SQL. MakeNameParams supplies the value with a
                // percent sign on each side, so this is a substring match: paperName "math"
                // matches a paper named "Applied math 2".
                conditions += " and Name like @paperName ";
            }
            if (branchGroupID > 0)
                conditions += " and CreateID in (select UserID from USERINFO where BranchGroupID=" + branchGroupID + " )";
            // Paging works by top and not-in: the page takes limit rows in PAPERID descending
            // order after excluding the first start rows of that same order. With start=20 and
            // limit=10 it returns the 21st to 30th newest deleted papers. With start=0 the
            // subquery selects top 0, so nothing is excluded.
            string sql = "select top " + limit + " [PAPERID] ,[PAPERDESIGNID] ,[DATEUSED],[DATESTARTED] ,[DATEENDED],[NAME] ,[DESCRIPTION],[PWD] ,[LASTUPDATED],[Created],[CreateID] ,[HideFlag]";

            sql += " from PAPER P where HideFlag=0  and P.DeleteFlag=1 " + conditions;
            sql += " and paperid not in(select top " + start + " paperid from PAPER P where HideFlag=0  and P.DeleteFlag=1 " + conditions + " order by PAPERID desc)";
            sql += " order by PAPERID desc";

            List<PAPER_DELETE> list = new List<PAPER_DELETE>();
            IDBHelper dbHelper = DBUtil.GetInstance();
            string countSql = "select count(*) totalcount from PAPER P where P.HideFlag=0 and P.DeleteFlag=1" + conditions;

            // The count ignores start and limit and gives the total number of matching deleted
            // papers for a pager. MakeNameParams is called again for the fill, so the count
            // command and the list command never share parameter objects.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(countSql, MakeNameParams(dbHelper, paperName)));
            DataTable table = new DataTable();
            dbHelper.Fill(table, sql, MakeNameParams(dbHelper, paperName));
            foreach (DataRow row in table.Rows)
            {
                // Only these columns are mapped. CreateID and HideFlag fall back to 0 when NULL,
                // but a NULL LASTUPDATED makes Convert.ToDateTime throw.
                PAPER_DELETE varEntity = new PAPER_DELETE
                {
                    CreateID = Convert.ToInt32(DBUtil.DB2Value(row["CreateID"], 0)),
                    PaperID = Convert.ToInt32(row["PAPERID"]),
                    Name = Convert.ToString(row["NAME"]),
                    Description = Convert.ToString(row["DESCRIPTION"]),
                    HideFlag = Convert.ToInt32(DBUtil.DB2Value(row["HideFlag"], 0)),
                    LastUpdated = Convert.ToDateTime(row["LASTUPDATED"]),
                    Pwd = Convert.ToString(row["PWD"])
                };
                list.Add(varEntity);
            }
            return list;
        }

        private static DbParameter[] MakeNameParams(IDBHelper dbHelper, string paperName)
        {
            if (String.IsNullOrEmpty(paperName))
                return new DbParameter[0];
            return new DbParameter[] { dbHelper.MakeInParam("paperName", "%" + paperName + "%") };
        }

        /// <summary>
        /// 删除的试卷列表
        /// </summary>
        /// <returns></returns>
        public static List<PAPER_DELETE> GetPAPER_DELETEList(string paperIDs)
        {
            // Unlike the paged overload, this reads the archive table PAPER_DELETE rather than
            // PAPER. It also returns design fields such as score, weight, contents and rules. Rows
            // with HideFlag set are left out.
            string sql = "select [PAPERID] ,[PAPERDESIGNID] ,[PROBLEMS],[DATEUSED],[DATESTARTED] ,[DATEENDED],[NAME] ,[DESCRIPTION],[PWD] ,[LASTUPDATED],[Created],[CreateID] ,[HideFlag] ,[SUBJECTID],[PAPERTYPE] ";
            // paperIDs is a comma list checked by DALUtil.CheckIntArray and placed in an in list.
            // Rows come back in database order, not in the order the ids were given.
            sql += " ,[WEIGHT],[SCORE] ,[TIMEALLOCATED] ,[PASSINGSCORE] ,[LOCKPROBLEMSTODATE] ,[CONTENTSUSED] ,[RULESUSED] ,[DATEPUBLISH] ,[TEMPLATE] ,[TEMPLATEDESCRIPTION] from PAPER_DELETE where HideFlag=0 and PAPERID in(" + DALUtil.CheckIntArray(paperIDs) + ") ";

            List<PAPER_DELETE> list = new List<PAPER_DELETE>();
            IDBHelper dbHelper = DBUtil.GetInstance();

            DataTable table = new DataTable();
            dbHelper.Fill(table, sql);
            foreach (DataRow row in table.Rows)
            {
                // CreateID, SCORE, WEIGHT, PASSINGSCORE, TEMPLATE and LASTUPDATED are converted
                // with no NULL default, so a NULL in any of them throws. TIMEALLOCATED, HideFlag,
                // PAPERTYPE and SUBJECTID fall back to 0.
                PAPER_DELETE varEntity = new PAPER_DELETE
                {
                    CreateID = Convert.ToInt32(row["CreateID"]),
                    PaperID = Convert.ToInt32(row["PAPERID"]),
                    Problems = Convert.ToString(row["PROBLEMS"]),
                    Name = Convert.ToString(row["NAME"]),
                    Description = Convert.ToString(row["DESCRIPTION"]),
                    Score = Convert.ToSingle(row["SCORE"]),
                    Weight = Convert.ToSingle(row["WEIGHT"]),
                    TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(row["TIMEALLOCATED"], 0)),
                    PassingScore = Convert.ToSingle(row["PASSINGSCORE"]),
                    ContentsUsed = Convert.ToString(row["CONTENTSUSED"]),
                    RulesUsed = Convert.ToString(row["RULESUSED"]),
                    HideFlag = Convert.ToInt32(DBUtil.DB2Value(row["HideFlag"], 0)),
                    PaperType = Convert.ToInt32(DBUtil.DB2Value(row["PAPERTYPE"], 0)),
                    Template = Convert.ToBoolean(row["TEMPLATE"]),
                    LastUpdated = Convert.ToDateTime(row["LASTUPDATED"]),
                    SubjectID = Convert.ToInt32(DBUtil.DB2Value(row["SUBJECTID"], 0)),
                    Pwd = Convert.ToString(row["PWD"]),
                };
                list.Add(varEntity);
            }
            return list;
        }

        /// <summary>
        /// 彻底删除试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static bool DelPAPER_DELETE(int paperID)
        {
            try
            {
                // The whole removal is done by the sp_drop_paper procedure, which takes one
                // paperid input. What it deletes is decided on the database side.
                string sql = "sp_drop_paper";
                IDBHelper dbHelper = DBUtil.GetInstance();
                dbHelper.ExecuteProcedure(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("paperid",paperID)});
                // This method never returns false. Success returns true. Any failure is logged
                // under the PaperService_DelPaper tag with its message and stack trace, then
                // rethrown to the caller.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperService_DelPaper", ex.Message +"\n" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// 删除已删除的试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        [Obsolete]
        public static bool DelPAPER_DELETE2(int paperID)
        {
            // Removes only the archived copy in PAPER_DELETE. Returns true when at least one row
            // was deleted and false when no archived row had that id.
            string sql = "delete PAPER_DELETE where PAPERID=@PAPERID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("PAPERID",paperID)}) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 恢复已删除的试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static bool RecoverPaper(int paperID)
        {
            // Clearing DeleteFlag is the entire restore, done in place on the PAPER row. Once the
            // flag is 0, the row no longer meets the DeleteFlag=1 filter of GetPAPER_DELETEList.
            string sql = "update PAPER set DeleteFlag=0 where PAPERID=@PAPERID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("PAPERID",paperID)}) > 0)
            {
                // True when a PAPER row with that id was updated; false when no such row exists.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 恢复已删除的试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        [Obsolete]
        public static bool RecoverPaper2(int paperID)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "select [PAPERID] ,[PAPERDESIGNID] ,[PROBLEMS],[DATEUSED],[DATESTARTED] ,[DATEENDED],[NAME] ,[DESCRIPTION],[PWD] ,[LASTUPDATED],[Created],[CreateID] ,[HideFlag] ,[SUBJECTID],[PAPERTYPE] ";
            sql += " ,[WEIGHT],[SCORE] ,[TIMEALLOCATED] ,[PASSINGSCORE] ,[LOCKPROBLEMSTODATE] ,[CONTENTSUSED] ,[RULESUSED] ,[DATEPUBLISH] ,[TEMPLATE] ,[TEMPLATEDESCRIPTION] from PAPER_DELETE where HideFlag=0 and PAPERID =@paperID ";
            DataTable table = new DataTable();
            dbHelper.Fill(table, sql,new DbParameter[]{dbHelper.MakeInParam("paperID",paperID)});
            // The restore runs only when exactly one archived row is found. With no row, or with
            // more than one, nothing is written and false is returned.
            if (table.Rows.Count == 1)
            {
                DataRow row = table.Rows[0];
                // IDENTITY_INSERT is switched on so the design keeps its old PAPERDESIGNID. It is
                // switched off at the end of the same batch because SQL Server allows it on only
                // one table per session at a time.
                sql = "SET IDENTITY_INSERT PAPERDESIGN ON " + Environment.NewLine;
                sql = sql + "INSERT INTO [dbo].[PAPERDESIGN](PAPERDESIGNID,[SUBJECTID],[PAPERTYPE],[WEIGHT],[SCORE],[TIMEALLOCATED],[PASSINGSCORE],[LOCKPROBLEMSTODATE],[CONTENTSUSED],[RULESUSED],[NAME],[DESCRIPTION],[DATEPUBLISH],[TEMPLATE],[TEMPLATEDESCRIPTION],[LASTUPDATED]) " + Environment.NewLine + "  VALUES(@PAPERDESIGNID,@SUBJECTID,@PAPERTYPE,@WEIGHT,@SCORE,@TIMEALLOCATED,@PASSINGSCORE,@LOCKPROBLEMSTODATE,@CONTENTSUSED,@RULESUSED,@NAME,@DESCRIPTION,@DATEPUBLISH,@TEMPLATE,@TEMPLATEDESCRIPTION,@LASTUPDATED)" + Environment.NewLine;
                sql = sql + "SET IDENTITY_INSERT PAPERDESIGN OFF " + Environment.NewLine;
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] {
                    dbHelper.MakeInParam("PAPERDESIGNID", Convert.ToInt32(row["PAPERDESIGNID"])),
                    dbHelper.MakeInParam("SUBJECTID", Convert.ToInt32(row["SUBJECTID"])),
                    dbHelper.MakeInParam("PAPERTYPE", Convert.ToInt32(row["PAPERTYPE"])),
                    dbHelper.MakeInParam("WEIGHT", row["WEIGHT"]),
                    dbHelper.MakeInParam("SCORE", row["SCORE"]),
                    dbHelper.MakeInParam("TIMEALLOCATED", row["TIMEALLOCATED"]),
                    dbHelper.MakeInParam("PASSINGSCORE", row["PASSINGSCORE"]),
                    dbHelper.MakeInParam("LOCKPROBLEMSTODATE", row["LOCKPROBLEMSTODATE"]),
                    dbHelper.MakeInParam("CONTENTSUSED", row["CONTENTSUSED"]),
                    dbHelper.MakeInParam("RULESUSED", row["RULESUSED"]),
                    dbHelper.MakeInParam("NAME", row["NAME"]),
                    dbHelper.MakeInParam("DESCRIPTION", row["DESCRIPTION"]),
                    dbHelper.MakeInParam("DATEPUBLISH", row["DATEPUBLISH"]),
                    dbHelper.MakeInParam("TEMPLATE", row["TEMPLATE"]),
                    dbHelper.MakeInParam("TEMPLATEDESCRIPTION", row["TEMPLATEDESCRIPTION"]),
                    dbHelper.MakeInParam("LASTUPDATED", row["LASTUPDATED"])});
                // The PAPER row is written after PAPERDESIGN and reuses the archived PAPERID and
                // PAPERDESIGNID. FixedTime and AutoChange are not read from the archived row and
                // are set to 0.
                sql = "SET IDENTITY_INSERT PAPER ON" + Environment.NewLine;
                sql = sql + "INSERT INTO [dbo].[PAPER](PAPERID,[PAPERDESIGNID],[PROBLEMS],[DATEUSED],[DATESTARTED],[DATEENDED],[NAME],[DESCRIPTION],[PWD],[LASTUPDATED],[Created],[CreateID],[HideFlag],FixedTime,AutoChange)" + Environment.NewLine;
                sql = sql + "VALUES(@PAPERID,@PAPERDESIGNID,@PROBLEMS,@DATEUSED,@DATESTARTED,@DATEENDED,@NAME,@DESCRIPTION,@PWD,@LASTUPDATED,@Created,@CreateID,@HideFlag,0,0 ) " + Environment.NewLine;
                sql = sql + "SET IDENTITY_INSERT PAPER OFF" + Environment.NewLine;
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] {
                    dbHelper.MakeInParam("PAPERID", Convert.ToInt32(row["PAPERID"])),
                    dbHelper.MakeInParam("PAPERDESIGNID", Convert.ToInt32(row["PAPERDESIGNID"])),
                    dbHelper.MakeInParam("PROBLEMS", row["PROBLEMS"]),
                    dbHelper.MakeInParam("DATEUSED", row["DATEUSED"]),
                    dbHelper.MakeInParam("DATESTARTED", row["DATESTARTED"]),
                    dbHelper.MakeInParam("DATEENDED", row["DATEENDED"]),
                    dbHelper.MakeInParam("NAME", row["NAME"]),
                    dbHelper.MakeInParam("DESCRIPTION", row["DESCRIPTION"]),
                    dbHelper.MakeInParam("PWD", row["PWD"]),
                    dbHelper.MakeInParam("LASTUPDATED", row["LASTUPDATED"]),
                    dbHelper.MakeInParam("Created", row["Created"]),
                    dbHelper.MakeInParam("CreateID", row["CreateID"]),
                    dbHelper.MakeInParam("HideFlag", row["HideFlag"])});


                string courseids = DALUtil.CheckIntArray(row["DESCRIPTION"].ToString());
                //同步PaperCourse数据
                sql = "insert into PaperCourse(PaperID, CourseID)\n" +
                    " select @paperid,courseid from COURSE where COURSEID in (" + courseids + ")\n" +
                    " and not exists(select * from PaperCourse where PaperID = @paperid and CourseID in (" + courseids + "))";
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("paperid",paperID)});

                //恢复完成 删除历史记录
                sql = "delete from paper_delete where paperid=@paperid";
                // This delete runs last, so if any earlier insert throws, the archived row is
                // still kept.
                dbHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("paperid",paperID)});
                return true;
            }
            return false;
        }
    }
}
#pragma warning restore 1591
