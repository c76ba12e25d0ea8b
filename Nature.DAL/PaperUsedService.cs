/*
 * Stores and reads usage records of papers in the PaperUsed table. Each record is tied to a paper
 * serial number, a Guid kept as raw bytes, and optionally to a test arrangement. Records are
 * added, paged per serial number, listed as a display table with the serial number as text,
 * updated by UsedID, and deleted by UsedID or by arrangement. GetPaperDictionaryByPaperID uses
 * these records as the link from a paper id to its PaperDictionary entry. The class keeps no
 * fields, and each call gets its own helper from DBUtil.GetInstance.
 */
#pragma warning disable 1591
namespace Nature.DAL
{	
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Nature.DAL.Util;
    using Nature.Model;
    using System.Data.Common;

    [Obsolete]
	public class PaperUsedService
	{
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="pused"></param>
        /// <returns></returns>
        public static bool AddPaperUsed(PaperUsed pused)
        {
            // UsedID is not inserted, so its value is left to the database.
            string sql = "insert into PaperUsed([PaperSN],[TimeUsed],[ClassName],[StudyHour],[TestarrangeID])";
            sql += " values(@PaperSN,";
            sql += "@TimeUsed,";
            sql += "@ClassName,";
            sql += "@StudyHour,";
            sql += "@TestarrangeID)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[]{
                dbHelper.MakeInParam("papersn",pused.PaperSN),
                dbHelper.MakeInParam("TimeUsed",pused.Timeused),
                dbHelper.MakeInParam("ClassName",DBUtil.GetNull(pused.Classname)),
                dbHelper.MakeInParam("StudyHour",pused.Studyhour),
                dbHelper.MakeInParam("TestarrangeID",DBUtil.GetNull(pused.TestArrangeID))
            };
            // Any non-zero affected-row count becomes true, and zero becomes false.
            return Convert.ToBoolean(Convert.ToInt32(dbHelper.ExecuteNonQuery(sql, parms)));
        }

        /// <summary>
        /// 获取试卷实施记录
        /// </summary>
        /// <param name="papersn"></param>
        /// <param name="limit"></param>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<PaperUsed> GetPaperUsed(Guid papersn, int limit, int start, out int count)
        {
            List<PaperUsed> list = new List<PaperUsed>();
            // Uses the same top and not-in paging as the deleted-paper list, in UsedID descending
            // order. For example, start=10 and limit=5 yields the 11th to 15th newest usage
            // records of this paper.
            string sql = " select top "+limit+" UsedID,PaperSN,TimeUsed,ClassName,StudyHour,TestArrangeID from PaperUsed where PaperSN=@PaperSN";
            sql += " and UsedID not in(select top "+start+" usedid from PaperUsed where PaperSN=@PaperSN order by UsedID desc) order by UsedID desc";
            string sqlCount = "SELECT count(*) from PaperUsed where PaperSN=@PaperSN ";

            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable table = new DataTable();
            dbHelper.Fill(table, sql, new DbParameter[] { 
                            dbHelper.MakeInParam("papersn",papersn)});
            // The count covers every record of the paper, regardless of start and limit. Each
            // command gets its own parameter array.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(sqlCount, new DbParameter[] { 
                dbHelper.MakeInParam("papersn",papersn)}));
            foreach (DataRow row in table.Rows)
            {               
                PaperUsed paperUsed = new PaperUsed();           
                // PaperSN comes back as a byte array and is rebuilt with the Guid byte-array
                // constructor, which needs exactly 16 bytes. Any other length throws.
                paperUsed.PaperSN = new Guid((byte[])row["PaperSN"]);
                paperUsed.Usedid = Convert.ToInt32(row["Usedid"]);
                paperUsed.Timeused = Convert.ToDateTime(row["TimeUsed"]);
                paperUsed.Classname = row["ClassName"].ToString();
                // StudyHour has no NULL default, so a NULL there throws.
                paperUsed.Studyhour = Convert.ToInt32(row["StudyHour"]);
                // AddPaperUsed stores a TestArrangeID of 0 as NULL, which reads back as 0.
                paperUsed.TestArrangeID = Convert.ToInt32(DBUtil.DB2Value(row["TestArrangeID"], 0));
                list.Add(paperUsed);
            }
            return list;
        }

        /// <summary>
        /// 获取试卷实施记录表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetPaperUsedTable()
        {
            // Reads every usage record, with no filter and no paging.
            string sql = " select PaperSN,TimeUsed,ClassName,StudyHour from PaperUsed ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable table = new DataTable(); 
            dbHelper.Fill(table, sql);
            // The returned table holds the serial number as Guid text instead of raw bytes.
            // ClassName and StudyHour are added without a type, so they are string columns and
            // StudyHour is held as its text.
            DataTable table_Return = new DataTable();
            table_Return.Columns.Add("paperSN", typeof(string));
            table_Return.Columns.Add("TimeUsed", typeof(DateTime));
            table_Return.Columns.Add("ClassName");
            table_Return.Columns.Add("StudyHour");
            foreach (DataRow usedRow in table.Rows)
            {
                DataRow row = table_Return.NewRow();
                row["paperSN"] = new Guid((byte[])usedRow["PaperSN"]).ToString();
                row["TimeUsed"] = Convert.ToDateTime(usedRow["TimeUsed"]);
                row["ClassName"] = Convert.ToString(usedRow["ClassName"]);
                row["StudyHour"] = DBUtil.DB2Value(Convert.ToInt32(usedRow["StudyHour"]), 0);
                table_Return.Rows.Add(row);
            }
            return table_Return;
        }

        /// <summary>
        /// 删除试卷实施记录
        /// </summary>
        /// <param name="usedID"></param> 
        /// <returns></returns>
        public static bool DeletePaperUsed(int usedID)
        {
            string sql = "delete [PaperUsed] where UsedID=@UsedID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("UsedID",usedID)}) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除试卷实施记录
        /// </summary>
        /// <param name="testArrangeID">编排ID</param> 
        /// <returns></returns>
        public static bool DeletePaperUsedByArrangeID(int testArrangeID)
        {
            string sql = "delete [PaperUsed] where testArrangeID=@testArrangeID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { 
                    dbHelper.MakeInParam("testArrangeID",testArrangeID)}) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据PaperID来获得PaperDictionary
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static PaperDictionary GetPaperDictionaryByPaperID(int paperID)
        {
            // Follows PAPER, then testarrange, then PaperUsed, then PaperDictionary. Each step
            // uses "in" with a subquery, so a step may match more than one row and only the
            // first row read is returned.
            string sql = "select [SN],[Name],[Type],[CourseIDs],[TotalProblems],[Problems],[SCORE],[PassingScore],[Class],[Credit],[Status],[CreateUserID],[CreatedDate],[UpdateDate] FROM [dbo].[PaperDictionary] where sn in (select PaperSN from PaperUsed where TestarrangeID in (select TestArrangeID from testarrange where paperid=@paperID))";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (var reader = dbHelper.ExecuteReader(sql, new DbParameter[]{dbHelper.MakeInParam("paperID",paperID)}))
            {
                if (reader.Read())
                {
                    // Problems is stored compressed and expanded by DALUtil.UnCompress. Class,
                    // Credit, Status and CreateUserID have NULL defaults, while Type,
                    // TotalProblems, Score, PassingScore and both dates throw on NULL.
                    PaperDictionary info = new PaperDictionary();
                    info.SN = new Guid((byte[])reader["SN"]);
                    info.Name = reader["Name"].ToString();
                    info.Type = Convert.ToInt32(reader["Type"]);
                    info.CourseIDs = reader["CourseIDs"].ToString();
                    info.Totalproblems = Convert.ToInt32(reader["TotalProblems"]);
                    info.Problems = DALUtil.UnCompress((byte[])reader["Problems"]);
                    info.Score = Convert.ToDouble(reader["Score"]);
                    info.PassingScore = Convert.ToDouble(reader["PassingScore"]);
                    info.Class = DBUtil.DB2Value(reader["Class"], "").ToString();
                    info.Credit = Convert.ToInt32(DBUtil.DB2Value(reader["Credit"], 0));
                    info.Status = Convert.ToInt32(DBUtil.DB2Value(reader["Status"], 0));
                    info.CreateUserID = Convert.ToInt32(DBUtil.DB2Value(reader["CreateUserID"], 0));
                    info.CreateDate = Convert.ToDateTime(reader["CreatedDate"]);
                    info.UpdateDate = Convert.ToDateTime(reader["UpdateDate"]);
                    reader.Close();
                    return info;
                }
                else
                {
                    reader.Close();
                    // Null means no PaperDictionary can be reached from the paper through its
                    // arrangements and usage records.
                    return null;
                }
            }
        }

        /// <summary>
        /// Get
        /// </summary>
        /// <param name="papersn"></param>
        /// <returns></returns>
        public static PaperUsed GetPaperusedByPaperSn(Guid papersn)
        {
            // Only four columns are selected, so this method does not set UsedID or TestArrangeID
            // on the returned object. When several records share the serial number, only the first
            // one read is returned.
            string sql = "select PaperSN,TimeUsed,ClassName,StudyHour FROM PaperUsed where PaperSN=@papersn";
            IDBHelper dbHelper = DBUtil.GetInstance();

            using (IDataReader reader = dbHelper.ExecuteReader(sql, new DbParameter[]
                {dbHelper.MakeInParam("papersn",papersn)}))
            {
                if (reader.Read())
                {
                    PaperUsed info = new PaperUsed();
                    info.PaperSN = new Guid((byte[])reader["PaperSN"]);
                    info.Timeused = Convert.ToDateTime(reader["TimeUsed"]);
                    info.Classname = reader["ClassName"].ToString();
                    info.Studyhour = Convert.ToInt32(reader["StudyHour"]);
                    reader.Close();
                    return info;
                }
                else
                {
                    reader.Close();
                    // Null when the serial number has no usage record.
                    return null;
                }
            }
        }

        /// <summary>
        /// 修改PaperUsed
        /// </summary>
        /// <param name="pused"></param>
        /// <returns></returns>
        public static bool ModifyPaperused(PaperUsed pused)
        {
            // Matches on UsedID, so only this usage row of the paper gets the new TimeUsed and
            // StudyHour.
            string sql = "update PaperUsed set TimeUsed=@TimeUsed,StudyHour=@StudyHour " +
                " where UsedID=@UsedID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] parms = new DbParameter[]{
                dbHelper.MakeInParam("UsedID",pused.Usedid),
                dbHelper.MakeInParam("TimeUsed",pused.Timeused),
                dbHelper.MakeInParam("StudyHour",pused.Studyhour)
            };
            // False when no record has the given UsedID. The serial number, class name and
            // arrangement of the record are not touched.
            if (dbHelper.ExecuteNonQuery(sql, parms) > 0)
            {
                return true;
            }
            return false;
        }
	}
}
#pragma warning restore 1591
