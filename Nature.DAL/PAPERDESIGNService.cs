/*
 * Reads and writes rows of the PAPERDESIGN table and maps them to and from PAPERDESIGN objects.
 * Every method is static and keeps no state: each call gets a helper from DBUtil.GetInstance(),
 * builds its SQL, then runs it. Reads either fill a DataTable or open a reader, and copy each
 * column into a new object, by position or by column name. The subject is attached either through
 * SUBJECTService.GetSubject or from a joined subject name. Writes return true when at least one
 * row was affected, and AddPaperDesign returns the new identity value.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Nature.DAL.Util;
using Nature.Common;

using Nature.Model;

namespace Nature.DAL
{
    /// <summary>
    /// Static data-access methods for PAPERDESIGN rows. Reads that map by position depend on the
    /// exact column order of their SELECT text.
    /// </summary>
    public class PAPERDESIGNService
    {
        /// <summary>
        /// 获取试卷设计信息列表
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static List<PAPERDESIGN> GetAllPaperDesigns()
        {
            // The row mapping below reads by position, so this column order is a contract: index 0
            // is PAPERDESIGNID, index 14 is LASTUPDATED and index 15 is SUBJECTID. Reordering or
            // inserting a column here shifts every read.
            string CommandText = "select PAPERDESIGNID, PAPERTYPE, WEIGHT, SCORE, TIMEALLOCATED, PASSINGSCORE, LOCKPROBLEMSTODATE, CONTENTSUSED, RULESUSED, NAME, DESCRIPTION ,DATEPUBLISH, TEMPLATE, TEMPLATEDESCRIPTION, LASTUPDATED, SUBJECTID from PAPERDESIGN";


            // Reused for each row; it holds only the current row's subject id between reading
            // index 15 and looking the subject up.
            int subjectid = 0;
            //通过调用DBUtil的工厂类得到一个实例供程序调用
            IDBHelper helper = DBUtil.GetInstance();
            List<PAPERDESIGN> papers = new List<PAPERDESIGN>();

            DataTable dt = new DataTable();
            // Fill loads every row into memory before mapping begins, so an empty table yields an
            // empty list rather than null.
            helper.Fill(dt, CommandText);

            foreach (DataRow dr in dt.Rows)
            {
                PAPERDESIGN paper = new PAPERDESIGN();
                paper.PaperDesignID = Convert.ToInt32(dr[0]);
                paper.PaperType = Convert.ToInt32(DBUtil.DB2Value(dr[1], 0));
                // Numeric columns are turned into text and then parsed as float, so the culture
                // used for ToString and for Parse is the same. For example, a stored 85.50 becomes
                // "85.50" and then 85.5f.
                paper.Weight = float.Parse(DBUtil.DB2Value(dr[2], 0).ToString());
                paper.Score = float.Parse(DBUtil.DB2Value(dr[3], 0).ToString());
                paper.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(dr[4], 0));
                paper.PassingScore = float.Parse(DBUtil.DB2Value(dr[5], 0).ToString());
                // Date columns that may be empty go through DBDateTime2Null and land in nullable
                // DateTime properties.
                paper.LockProblemstodate = DBUtil.DBDateTime2Null(dr[6]);
                paper.ContentsUsed = DBUtil.DB2Value(dr[7], "").ToString();
                paper.RulesUsed = DBUtil.DB2Value(dr[8], "").ToString();
                paper.Name = DBUtil.DB2Value(dr[9], "").ToString();
                paper.Description = DBUtil.DB2Value(dr[10], "").ToString();
                paper.DatePublish = DBUtil.DBDateTime2Null(dr[11]);
                paper.Template = Convert.ToBoolean(DBUtil.DB2Value(dr[12], false));
                paper.Templatedescription = DBUtil.DB2Value(dr[13], "").ToString();
                // LASTUPDATED is converted with no fallback, so this read expects the column to
                // hold a date on every row.
                paper.LastUpdated = Convert.ToDateTime(dr[14]);
                subjectid = Convert.ToInt32(DBUtil.DB2Value(dr[15], 0));
                // GetSubject is called once per row, so N designs cost N subject lookups after the
                // main query.
                paper.Subject = SUBJECTService.GetSubject(subjectid);
                papers.Add(paper);
            }
            return papers;
        }

        /// <summary>
        /// 获取试卷设计信息列表,模板需要
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static List<PAPERDESIGN> GetAllPaperDesignsTemplate(Dictionary<string, string> para)
        {
            string CommandText = "select PAPERDESIGNID, PAPERTYPE, WEIGHT, SCORE, TIMEALLOCATED, PASSINGSCORE, LOCKPROBLEMSTODATE, CONTENTSUSED, RULESUSED, NAME, DESCRIPTION ,DATEPUBLISH, TEMPLATE, TEMPLATEDESCRIPTION, LASTUPDATED, SUBJECTID from PAPERDESIGN";
            // The "1=1" condition lets each optional filter be appended with a leading " and "
            // without first checking whether a WHERE already exists. Only rows with TEMPLATE = 1
            // are returned.
            CommandText += " where 1=1 and [TEMPLATE]=1";
            string paraCommand = string.Empty;
            // Only the BranchGroupID key is looked at; any other key in the dictionary is ignored.
            foreach (KeyValuePair<string, string> paraItem in para)
            {
                // The key match ignores case, and because of && the value is converted only for a
                // matching key. A value of 0 or less adds no filter, and a value that is not a
                // number makes Convert.ToInt32 throw.
                if ("BranchGroupID".Equals(paraItem.Key, StringComparison.CurrentCultureIgnoreCase) && Convert.ToInt32(paraItem.Value) > 0)
                {
                    // The value is converted to int before it is appended, so the SQL gets only
                    // digits. For example, {"branchgroupid": "3"} appends " and BranchGroupID=3".
                    paraCommand += " and BranchGroupID=" + Convert.ToInt32(paraItem.Value);
                }
            }
            CommandText += paraCommand;

            int subjectid = 0;
            //通过调用DBUtil的工厂类得到一个实例供程序调用
            IDBHelper helper = DBUtil.GetInstance();
            List<PAPERDESIGN> papers = new List<PAPERDESIGN>();

            DataTable dt = new DataTable();
            helper.Fill(dt, CommandText);

            foreach (DataRow dr in dt.Rows)
            {
                PAPERDESIGN paper = new PAPERDESIGN();
                paper.PaperDesignID = Convert.ToInt32(dr[0]);
                paper.PaperType = Convert.ToInt32(DBUtil.DB2Value(dr[1], 0));
                paper.Weight = float.Parse(DBUtil.DB2Value(dr[2], 0).ToString());
                paper.Score = float.Parse(DBUtil.DB2Value(dr[3], 0).ToString());
                paper.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(dr[4], 0));
                paper.PassingScore = float.Parse(DBUtil.DB2Value(dr[5], 0).ToString());
                paper.LockProblemstodate = DBUtil.DBDateTime2Null(dr[6]);
                paper.ContentsUsed = DBUtil.DB2Value(dr[7], "").ToString();
                paper.RulesUsed = DBUtil.DB2Value(dr[8], "").ToString();
                paper.Name = DBUtil.DB2Value(dr[9], "").ToString();
                paper.Description = DBUtil.DB2Value(dr[10], "").ToString();
                paper.DatePublish = DBUtil.DBDateTime2Null(dr[11]);
                paper.Template = Convert.ToBoolean(DBUtil.DB2Value(dr[12], false));
                paper.Templatedescription = DBUtil.DB2Value(dr[13], "").ToString();
                paper.LastUpdated = Convert.ToDateTime(dr[14]);
                subjectid = Convert.ToInt32(DBUtil.DB2Value(dr[15], 0));
                paper.Subject = SUBJECTService.GetSubject(subjectid);
                papers.Add(paper);
            }
            return papers;
        }

        /// <summary>
        /// 获得试卷设计信息
        /// </summary>
        /// <returns></returns>
        public static PAPERDESIGN GetPaperDesign(int paperdesignId)
        {
            // The id is bound as a parameter, and the mapping below reads the same column
            // positions as the list methods.
            string CommandText = "select PAPERDESIGNID, PAPERTYPE, WEIGHT, SCORE, TIMEALLOCATED, PASSINGSCORE, LOCKPROBLEMSTODATE, CONTENTSUSED, RULESUSED, NAME, DESCRIPTION ,DATEPUBLISH, TEMPLATE, TEMPLATEDESCRIPTION, LASTUPDATED, SUBJECTID  from PAPERDESIGN where PAPERDESIGNID = @paperdesignid";

            int subjectid = 0;

            //通过调用DBUtil的工厂类得到一个实例供程序调用
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={
                                   helper.MakeInParam("paperdesignid",paperdesignId)};
            using (IDataReader reader = helper.ExecuteReader(CommandText, parameters))
            {
                // Only the first row is read; when no row matches, the method returns null rather
                // than an empty object.
                if (reader.Read())
                {

                    PAPERDESIGN paper = new PAPERDESIGN
                    {
                        PaperDesignID = Convert.ToInt32(reader[0]),
                        PaperType = Convert.ToInt32(DBUtil.DB2Value(reader[1], 0)),
                        Weight = float.Parse(DBUtil.DB2Value(reader[2], 0).ToString()),
                        Score = float.Parse(DBUtil.DB2Value(reader[3], 0).ToString()),
                        TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(reader[4], 0)),
                        PassingScore = float.Parse(DBUtil.DB2Value(reader[5], 0).ToString()),
                        LockProblemstodate = DBUtil.DBDateTime2Null(reader[6]),
                        ContentsUsed = DBUtil.DB2Value(reader[7], "").ToString(),
                        RulesUsed = DBUtil.DB2Value(reader[8], "").ToString(),
                        Name = DBUtil.DB2Value(reader[9], "").ToString(),
                        Description = DBUtil.DB2Value(reader[10], "").ToString(),
                        DatePublish = DBUtil.DBDateTime2Null(reader[11]),
                        Template = Convert.ToBoolean(DBUtil.DB2Value(reader[12], false)),
                        Templatedescription = DBUtil.DB2Value(reader[13], "").ToString(),
                        LastUpdated = Convert.ToDateTime(reader[14]),
                    };

                    // SUBJECTID is read before the reader is closed, because the subject lookup is
                    // made only after the reader is released.
                    subjectid = Convert.ToInt32(DBUtil.DB2Value(reader[15], 0));
                    // Closing here means SUBJECTService.GetSubject runs its own query with this
                    // reader no longer open.
                    reader.Close();
                    reader.Dispose();
                    paper.Subject = SUBJECTService.GetSubject(subjectid);

                    return paper;
                }
                else
                {
                    // No matching row: the reader is released and null is returned.
                    reader.Close();
                    reader.Dispose();
                    return null;
                }
            }
        }

        /// <summary>
        /// 获取试卷设计信息列表(TEMPLATE=1)
        /// </summary>
        /// <returns></returns>
        public static List<PAPERDESIGN> GetAllPaperDesignsTemplate()
        {
            string CommandText = "select PAPERDESIGNID, PAPERTYPE, WEIGHT,SCORE,TIMEALLOCATED,PASSINGSCORE, LOCKPROBLEMSTODATE, CONTENTSUSED,";
            CommandText += " RULESUSED, [NAME],[DESCRIPTION] ,DATEPUBLISH, TEMPLATE,TEMPLATEDESCRIPTION, LASTUPDATED, SUBJECTID";
            // The condition SUBJECTID <> -1 drops rows whose subject id is -1. Under SQL
            // comparison rules it also drops rows whose SUBJECTID is NULL.
            CommandText += " from PAPERDESIGN where TEMPLATE = 1 and SUBJECTID <> -1";

            int subjectid = 0;
            //通过调用DBUtil的工厂类得到一个实例供程序调用
            IDBHelper helper = DBUtil.GetInstance();
            List<PAPERDESIGN> papers = new List<PAPERDESIGN>();

            DataTable dt = new DataTable();
            // Fill runs outside the try block, so a SqlException from the main query reaches the
            // caller rather than being logged here.
            helper.Fill(dt, CommandText);

            // Only SqlException is caught, which here can come from SUBJECTService.GetSubject.
            // Designs mapped before the error stay in the returned list, so the caller may get a
            // partial list. Format or cast errors are not caught.
            try
            {
                foreach (DataRow dr in dt.Rows)
                {
                    PAPERDESIGN paper = new PAPERDESIGN();
                    paper.PaperDesignID = Convert.ToInt32(dr[0]);
                    paper.PaperType = Convert.ToInt32(DBUtil.DB2Value(dr[1], 0));
                    paper.Weight = float.Parse(DBUtil.DB2Value(dr[2], 0).ToString());
                    paper.Score = float.Parse(DBUtil.DB2Value(dr[3], 0).ToString());
                    paper.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(dr[4], 0));
                    paper.PassingScore = float.Parse(DBUtil.DB2Value(dr[5], 0).ToString());
                    paper.LockProblemstodate = DBUtil.DBDateTime2Null(dr[6]);
                    paper.ContentsUsed = DBUtil.DB2Value(dr[7], "").ToString();
                    paper.RulesUsed = DBUtil.DB2Value(dr[8], "").ToString();
                    paper.Name = DBUtil.DB2Value(dr[9], "").ToString();
                    paper.Description = DBUtil.DB2Value(dr[10], "").ToString();
                    paper.DatePublish = DBUtil.DBDateTime2Null(dr[11]);
                    paper.Template = Convert.ToBoolean(DBUtil.DB2Value(dr[12], false));
                    paper.Templatedescription = DBUtil.DB2Value(dr[13], "").ToString();
                    paper.LastUpdated = Convert.ToDateTime(dr[14]);
                    subjectid = Convert.ToInt32(DBUtil.DB2Value(dr[15], 0));
                    paper.Subject = SUBJECTService.GetSubject(subjectid);
                    papers.Add(paper);
                }
            }
            catch (SqlException ex)
            {
                // The message and stack trace are logged at ERROR level and the method still
                // returns normally.
                Logger.Log(Logger.LEVEL.ERROR, "GetAllPaperDesignsTemplate", ex.Message + ex.StackTrace);
            }
            return papers;
        }
        //更新设计信息
        public static bool SyncPAPERDESIGN(PAPERDESIGN paperdesign)

        {
            // This is an upsert keyed on PAPERDESIGNID. identity_insert is turned on so that the
            // insert branch can store the caller's id instead of a generated one. The batch then
            // updates the row if it exists and inserts it if not.
            string CommandText = @" 
set identity_insert PAPERDESIGN on
if exists(select * from PAPERDESIGN where PAPERDESIGNID=@PAPERDESIGNID)
begin
update PAPERDESIGN set SUBJECTID = @SUBJECTID, PAPERTYPE = @PAPERTYPE, WEIGHT = @WEIGHT ,SCORE = @SCORE, TIMEALLOCATED = @TIMEALLOCATED, PASSINGSCORE = @PASSINGSCORE, LOCKPROBLEMSTODATE = @LOCKPROBLEMSTODATE , CONTENTSUSED = @CONTENTSUSED, RULESUSED = @RULESUSED, NAME = @NAME, DESCRIPTION = @DESCRIPTION, DATEPUBLISH = @DATEPUBLISH, TEMPLATE = @TEMPLATE, TEMPLATEDESCRIPTION = @TEMPLATEDESCRIPTION, LASTUPDATED = @LASTUPDATED where PAPERDESIGNID = @PAPERDESIGNID
end
else
begin
insert into PAPERDESIGN(PAPERDESIGNID,SUBJECTID,PAPERTYPE,WEIGHT,SCORE,TIMEALLOCATED,PASSINGSCORE,LOCKPROBLEMSTODATE,CONTENTSUSED,RULESUSED,NAME,DESCRIPTION,DATEPUBLISH,TEMPLATE,TEMPLATEDESCRIPTION,LASTUPDATED) values
(@PAPERDESIGNID,@SUBJECTID,@PAPERTYPE,@WEIGHT,@SCORE,@TIMEALLOCATED,@PASSINGSCORE,@LOCKPROBLEMSTODATE,@CONTENTSUSED,@RULESUSED,@NAME,@DESCRIPTION,@DATEPUBLISH,@TEMPLATE,@TEMPLATEDESCRIPTION,@LASTUPDATED)
end
set identity_insert PAPERDESIGN off
";

            // The caller supplies every column, including LASTUPDATED, so the stored timestamp is
            // the object's value and not the server time.
            IDBHelper helper = DBUtil.GetInstance();

            // SUBJECTID comes from the SubjectID property, which returns Subject.SubjectID
            // whenever Subject is set. NAME, TEMPLATE and the numeric fields are passed as they
            // are, and the optional text and date fields go through DBUtil.GetNull.
            DbParameter[] parameters ={   
            helper.MakeInParam("PAPERDESIGNID",paperdesign.PaperDesignID),
            helper.MakeInParam("SUBJECTID",paperdesign.SubjectID),
            helper.MakeInParam("PAPERTYPE",paperdesign.PaperType),
            helper.MakeInParam("WEIGHT",paperdesign.Weight),
            helper.MakeInParam("SCORE",paperdesign.Score),
            helper.MakeInParam("TIMEALLOCATED",paperdesign.TimeAllocated),
            helper.MakeInParam("PASSINGSCORE",paperdesign.PassingScore),
            helper.MakeInParam("LOCKPROBLEMSTODATE",DBUtil.GetNull(paperdesign.LockProblemstodate)),
            helper.MakeInParam("CONTENTSUSED",DBUtil.GetNull(paperdesign.ContentsUsed)),
            helper.MakeInParam("RULESUSED",DBUtil.GetNull(paperdesign.RulesUsed)),
            helper.MakeInParam("NAME",paperdesign.Name),
            helper.MakeInParam("DESCRIPTION",DBUtil.GetNull(paperdesign.Description)),
            helper.MakeInParam("DATEPUBLISH",DBUtil.GetNull(paperdesign.DatePublish)),
            helper.MakeInParam("TEMPLATE",paperdesign.Template),
            helper.MakeInParam("TEMPLATEDESCRIPTION",DBUtil.GetNull(paperdesign.Templatedescription)),
            helper.MakeInParam("LASTUPDATED",paperdesign.LastUpdated),

            };
            // The result is true when the update or insert branch affected at least one row.
            return helper.ExecuteNonQuery(CommandText, parameters) > 0;
        }

        /// <summary>
        /// 添加 试卷设计信息
        /// </summary>
        /// <returns></returns>
        public static int AddPaperDesign(PAPERDESIGN design)
        {
            //插入
            string CommandText = "insert into PAPERDESIGN (SUBJECTID,PAPERTYPE,WEIGHT,SCORE,TIMEALLOCATED,PASSINGSCORE,LOCKPROBLEMSTODATE,CONTENTSUSED,RULESUSED,NAME,DATEPUBLISH,DESCRIPTION,TEMPLATE,TEMPLATEDESCRIPTION) values (@SUBJECTID,@PAPERTYPE,@WEIGHT,@SCORE,@TIMEALLOCATED,@PASSINGSCORE,@LOCKPROBLEMSTODATE,@CONTENTSUSED,@RULESUSED,@NAME,@DATEPUBLISH,@DESCRIPTION,@TEMPLATE,@TEMPLATEDESCRIPTION)";


            // PAPERDESIGNID is not in the column list, so the database assigns it. LASTUPDATED is
            // not listed either, so its value comes from the table definition.
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters ={   
                    
            helper.MakeInParam("SUBJECTID",design.SubjectID),
            helper.MakeInParam("PAPERTYPE",design.PaperType),
            helper.MakeInParam("WEIGHT",design.Weight),
            helper.MakeInParam("SCORE",design.Score),
            helper.MakeInParam("TIMEALLOCATED",design.TimeAllocated),
            helper.MakeInParam("PASSINGSCORE",design.PassingScore),
            helper.MakeInParam("LOCKPROBLEMSTODATE",DBUtil.GetNull(design.LockProblemstodate)),
            helper.MakeInParam("CONTENTSUSED",DBUtil.GetNull(design.ContentsUsed)),
            helper.MakeInParam("RULESUSED",DBUtil.GetNull(design.RulesUsed)),
            helper.MakeInParam("NAME",DBUtil.GetNull(design.Name)),
            helper.MakeInParam("DATEPUBLISH",DBUtil.GetNull(design.DatePublish)),
            helper.MakeInParam("DESCRIPTION",DBUtil.GetNull(design.Description)),
            helper.MakeInParam("TEMPLATE",design.Template),
            helper.MakeInParam("TEMPLATEDESCRIPTION",DBUtil.GetNull(design.Templatedescription))

            };
            // The identity query is appended to the same command text, so one ExecuteScalar runs
            // the insert and returns the new id.
            CommandText += " SELECT @@IDENTITY";
            // ExecuteScalar returns the identity value as an object, which is converted to int
            // before use.
            int id = Convert.ToInt32(helper.ExecuteScalar(CommandText, parameters));
            // The new id is written back onto the passed object, so the caller's instance can be
            // used at once in later updates.
            design.PaperDesignID = id;
            return id;

        }

        /// <summary>
        /// 删除试卷设计信息
        /// </summary>
        /// <param name="paperDesignId"></param>
        /// <returns></returns>
        public static bool DelPaperDesign(int paperDesignId)
        {
            // The id is bound as a parameter; deleting an id that has no row affects nothing and
            // returns false.
            string strSql = "delete from PAPERDESIGN where PAPERDESIGNID = @paperdesignid";

            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={
                                   helper.MakeInParam("paperdesignid",paperDesignId)};
            if (helper.ExecuteNonQuery(strSql, parameters) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a dictionary keyed by PAPERDESIGNID, built from a single joined query. When
        /// bContentUsed is false, the large text columns are skipped and ContentsUsed and RulesUsed
        /// stay null on each object.
        /// </summary>
        internal static Dictionary<int, PAPERDESIGN> GetPaperDesignsByIDs(string paperdesignIDs, bool bContentUsed)
        {
            Dictionary<int, PAPERDESIGN> paperdesigns = new Dictionary<int, PAPERDESIGN>();
            string CommandText = "select pd.PAPERDESIGNID, pd.PAPERTYPE, pd.WEIGHT, pd.SCORE, pd.TIMEALLOCATED, pd.PASSINGSCORE, pd.LOCKPROBLEMSTODATE";
            // CONTENTSUSED and RULESUSED are selected only when bContentUsed is true. Rows are
            // then read by column name, so the reads below must check the same flag. Otherwise
            // DataRow throws for a column that is not in the table.
            CommandText += bContentUsed ? ",pd.CONTENTSUSED,pd.RULESUSED" : "";
            CommandText += " ,pd.NAME, pd.DESCRIPTION ,pd.DATEPUBLISH, pd.TEMPLATE, pd.TEMPLATEDESCRIPTION, pd.LASTUPDATED, pd.SUBJECTID ";
            // The alias keeps the subject's name separate from pd.NAME, because this method reads
            // rows by column name.
            CommandText += " ,s.Name as SubjectName ";
            CommandText += " from PAPERDESIGN pd";
            // This is an inner join, so a design whose SUBJECTID has no row in subject is left out
            // of the result.
            CommandText += " inner join subject s on s.SUBJECTID=pd.SUBJECTID ";
            // The id list is passed through DALUtil.CheckIntArray and then placed directly inside
            // IN (...). For example, if it returns "3,7", the clause reads "in (3,7)".
            CommandText += " where PaperdesignID in (" + DALUtil.CheckIntArray(paperdesignIDs) + ")";

            int subjectid = 0;

            //通过调用DBUtil的工厂类得到一个实例供程序调用
            IDBHelper helper = DBUtil.GetInstance();

            DataTable dt = new DataTable();
            helper.Fill(dt, CommandText);

            foreach (DataRow dr in dt.Rows)
            {

                PAPERDESIGN paper = new PAPERDESIGN();
                paper.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                paper.PaperType = Convert.ToInt32(DBUtil.DB2Value(dr["PAPERTYPE"], 0));
                paper.Weight = float.Parse(DBUtil.DB2Value(dr["WEIGHT"], 0).ToString());
                paper.Score = float.Parse(DBUtil.DB2Value(dr["SCORE"], 0).ToString());
                paper.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(dr["TIMEALLOCATED"], 0));
                paper.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
                paper.LockProblemstodate = DBUtil.DBDateTime2Null(dr["LOCKPROBLEMSTODATE"]);
                if (bContentUsed)
                {
                    paper.ContentsUsed = DBUtil.DB2Value(dr["CONTENTSUSED"], "").ToString();
                    paper.RulesUsed = DBUtil.DB2Value(dr["RULESUSED"], "").ToString();
                }
                paper.Name = DBUtil.DB2Value(dr["NAME"], "").ToString();
                paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                paper.DatePublish = DBUtil.DBDateTime2Null(dr["DATEPUBLISH"]);
                paper.Template = Convert.ToBoolean(DBUtil.DB2Value(dr["TEMPLATE"], false));
                paper.Templatedescription = DBUtil.DB2Value(dr["TEMPLATEDESCRIPTION"], "").ToString();
                paper.LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]);



                subjectid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));


                // The subject is built from the joined columns, so no per-row GetSubject call is
                // made. Only its SubjectID and Name are filled.
                SUBJECT subjectTemp = new SUBJECT();
                subjectTemp.SubjectID = subjectid;
                subjectTemp.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();

                paper.Subject = subjectTemp;
                // Dictionary.Add throws ArgumentException if the same PAPERDESIGNID comes back in
                // two rows.
                paperdesigns.Add(paper.PaperDesignID, paper);
            }
            return paperdesigns;
        }


        public static bool ModifyPaperDesign(PAPERDESIGN design)
        {


            // Only TIMEALLOCATED is changed, and LASTUPDATED is set from the server clock by
            // getdate(), not from the object.
            string CommandText = "update PAPERDESIGN set TIMEALLOCATED = @TIMEALLOCATED,LASTUPDATED=getdate() where @PAPERDESIGNID=PAPERDESIGNID";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters ={   
                    
            helper.MakeInParam("PAPERDESIGNID",design.PaperDesignID),
            helper.MakeInParam("TIMEALLOCATED",design.TimeAllocated)
            };

            if (helper.ExecuteNonQuery(CommandText, parameters) > 0)
                return true;
            else
                return false;


        }

        public static bool ModifyPaperDesign2(PAPERDESIGN design)
        {


            // Only SCORE and PASSINGSCORE are changed, and LASTUPDATED is stamped with the server
            // time.
            string CommandText = "update PAPERDESIGN set SCORE = @SCORE,PASSINGSCORE = @PASSINGSCORE,LASTUPDATED=getdate() where @PAPERDESIGNID=PAPERDESIGNID";
            IDBHelper helper = DBUtil.GetInstance();

            DbParameter[] parameters ={   
                    
            helper.MakeInParam("PAPERDESIGNID",design.PaperDesignID),
            helper.MakeInParam("SCORE",design.Score),
            helper.MakeInParam("PASSINGSCORE",design.PassingScore)
            };

            if (helper.ExecuteNonQuery(CommandText, parameters) > 0)
                return true;
            else
                return false;


        }

        public static bool UpdatePaperDesign(int PaperDesignID, PAPERDESIGN design, bool useGivenID)
        {


            // TEMPLATEDESCRIPTION is not in the SET list, so this update leaves it unchanged, and
            // LASTUPDATED takes the server time.
            string CommandText = "update PAPERDESIGN set SUBJECTID=@SUBJECTID,PAPERTYPE=@PAPERTYPE,WEIGHT=@WEIGHT,SCORE=@SCORE,TIMEALLOCATED=@TIMEALLOCATED,PASSINGSCORE=@PASSINGSCORE,LOCKPROBLEMSTODATE=@LOCKPROBLEMSTODATE,CONTENTSUSED=@CONTENTSUSED,RULESUSED=@RULESUSED,NAME=@NAME,DATEPUBLISH=@DATEPUBLISH,DESCRIPTION=@DESCRIPTION,TEMPLATE=@TEMPLATE,   LASTUPDATED=getdate() where @PAPERDESIGNID=PAPERDESIGNID";
            IDBHelper helper = DBUtil.GetInstance();
            // When useGivenID is true, the row to update is the PaperDesignID argument. Otherwise it is
            // design.PaperDesignID. This lets a design's values be written onto a different row.
            int id = PaperDesignID;
            // For example, UpdatePaperDesign(12, d, true) with d.PaperDesignID = 5 updates row 12.
            // The same call with false updates row 5.
            if (!useGivenID)
            {
                id = design.PaperDesignID;
            }
            // Unlike AddPaperDesign, the numeric fields here are also wrapped in DBUtil.GetNull.
            // SUBJECTID and TEMPLATE are passed as they are.
            DbParameter[] parameters ={   
                    
            helper.MakeInParam("PAPERDESIGNID",id),
            helper.MakeInParam("SUBJECTID",design.SubjectID),
            helper.MakeInParam("PAPERTYPE",DBUtil.GetNull(design.PaperType)),
            helper.MakeInParam("WEIGHT",DBUtil.GetNull(design.Weight)),
            helper.MakeInParam("SCORE",DBUtil.GetNull(design.Score)),
            helper.MakeInParam("TIMEALLOCATED",DBUtil.GetNull(design.TimeAllocated)),
            helper.MakeInParam("PASSINGSCORE",DBUtil.GetNull(design.PassingScore)),
            helper.MakeInParam("LOCKPROBLEMSTODATE",DBUtil.GetNull(design.LockProblemstodate)),
            helper.MakeInParam("CONTENTSUSED",DBUtil.GetNull(design.ContentsUsed)),
            helper.MakeInParam("RULESUSED",DBUtil.GetNull(design.RulesUsed)),
            helper.MakeInParam("NAME",DBUtil.GetNull(design.Name)),
            helper.MakeInParam("DATEPUBLISH",DBUtil.GetNull(design.DatePublish)),
            helper.MakeInParam("DESCRIPTION",DBUtil.GetNull(design.Description)),
            
            helper.MakeInParam("TEMPLATE",design.Template)
            
            };

            // The result is false when no row has the chosen id.
            if (helper.ExecuteNonQuery(CommandText, parameters) > 0)
                return true;
            else
                return false;


        }



        public static bool ModifyTemplete(int paperdesignID)
        {
            // Clears the template flag on one design and touches no other column, so LASTUPDATED
            // is left as it was.
            string CommandText = "update Paperdesign set Template = 0 where PaperdesignID = @paperdesignID";
            IDBHelper helper = DBUtil.GetInstance();

            if (helper.ExecuteNonQuery(CommandText, new DbParameter[] { helper.MakeInParam("paperdesignID", paperdesignID) }) > 0)
                return true;
            else
                return false;
        }



        public static PAPERDESIGN GetpaperDesignBypaperID(int paperid)
        {
            string CommandText = "Select PAPERDESIGNID,SUBJECTID, PAPERTYPE, WEIGHT,SCORE,TIMEALLOCATED,PASSINGSCORE,CONTENTSUSED,";
            CommandText += " RULESUSED, [NAME],[DESCRIPTION] ,DATEPUBLISH,TEMPLATE ";
            // The subquery finds the design through the paper's PAPERDESIGNID. An unknown paper id
            // matches no design row, and the method then returns null.
            CommandText += "From PAPERDESIGN where PAPERDESIGNID =(SELECT PAPERDESIGNID FROM PAPER WHERE PAPERID=@paperID)";

            int subjectid = 0;

            //通过调用DBUtil的工厂类得到一个实例供程序调用
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] parameters ={
                                   helper.MakeInParam("paperID",paperid)};
            using (IDataReader reader = helper.ExecuteReader(CommandText, parameters))
            {
                if (reader.Read())
                {
                    // Only the selected columns are filled. LockProblemstodate stays null, and
                    // Templatedescription and LastUpdated keep their default values.
                    PAPERDESIGN paperDesignTemp = new PAPERDESIGN
                    {
                        PaperDesignID = Convert.ToInt32(reader["PAPERDESIGNID"]),
                        PaperType = Convert.ToInt32(DBUtil.DB2Value(reader["PAPERTYPE"], 0)),
                        Weight = Convert.ToSingle(DBUtil.DB2Value(reader["WEIGHT"], 100)),
                        Score = Convert.ToSingle(DBUtil.DB2Value(reader["SCORE"], 100)),
                        TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(reader["TIMEALLOCATED"], 0)),
                        PassingScore = Convert.ToSingle(DBUtil.DB2Value(reader["PASSINGSCORE"], 0)),
                        ContentsUsed = reader["CONTENTSUSED"].ToString(),
                        RulesUsed = reader["RULESUSED"].ToString(),
                        Name = reader["NAME"].ToString(),
                        Description = reader["DESCRIPTION"].ToString(),
                        DatePublish = DBUtil.DBDateTime2Null(reader["DATEPUBLISH"]),
                        Template = Convert.ToBoolean(reader["TEMPLATE"])
                    };
                    // A NULL SUBJECTID becomes 0 before the lookup; SUBJECTService.GetSubject is
                    // then called with 0.
                    if (reader["SUBJECTID"] == DBNull.Value)
                    {
                        subjectid = 0;
                    }
                    else
                    {
                        subjectid = Convert.ToInt32(reader["SUBJECTID"]);
                    }
                    // The reader is closed before the subject lookup, so that query does not run
                    // while this reader is open.
                    reader.Close();
                    reader.Dispose();
                    paperDesignTemp.Subject = SUBJECTService.GetSubject(subjectid);
                    return paperDesignTemp;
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
        /// 修改试卷设计考试用时--在线测评用
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="timeAllocated"></param>
        /// <returns></returns>
        public static bool ModifyTimeAllocated(int paperid, int timeAllocated)
        {
            // The design is found through the paper row. Every paper that points at the same
            // design row sees the new time, and LASTUPDATED is not changed here.
            string CommandText = "update Paperdesign set TimeAllocated = @timeAllocated where PaperdesignID = (select PaperDesignID from Paper where PaperID=@paperid)";
            IDBHelper helper = DBUtil.GetInstance();

            // The result is false when the paper id is unknown, because the subquery then matches
            // no design.
            if (helper.ExecuteNonQuery(CommandText, new DbParameter[] { helper.MakeInParam("paperid", paperid), helper.MakeInParam("timeAllocated", timeAllocated) }) > 0)
                return true;
            else
                return false;
        }
    }
}
