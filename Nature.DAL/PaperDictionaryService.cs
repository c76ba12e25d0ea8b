/*
 * Reads and writes rows of the PaperDictionary table, which are keyed by a GUID SN. It also runs
 * paged queries that join papers to test arrangements, usage records and test settings. Each query
 * method gets its own IDBHelper from DBUtil.GetInstance and binds named parameters through
 * MakeInParam; no state is kept between calls. Problem text is stored compressed: AddPaper and the
 * ModifyPaper(Guid, string) overload pass it through DALUtil.Compress, and Get reverses it with
 * DALUtil.UnCompress, so the two must stay paired. Paging takes the top "limit" rows after
 * excluding the first "start" keys in the same order, and a separate count query reuses the same
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Nature.Model;
using Nature.DAL.Util;
using System.Data.Common;

namespace Nature.DAL
{
    public class PaperDictionaryService
    {
        /// <summary>
        /// 新建试卷
        /// </summary>
        /// <param name="paperDic"></param>
        /// <returns></returns>
        public static Guid AddPaper(PaperDictionary paperDic)
        {
            // The new SN is written back into the caller's object, so after the call paperDic.SN,
            // the inserted row and the return value all hold the same GUID.
            paperDic.SN = Guid.NewGuid();

            // MakeInParam names below are given without the @ that the placeholders here carry;
            // each name must match a placeholder for the insert to bind.
            string sql = "insert into PaperDictionary([SN],[Name],[OriginText],[PROBLEMS],[FileID],[Type],[CourseIDs],[TotalProblems],[SCORE],[PassingScore],[Class],"
           + "[Credit],[Status],[CreateUserID])";
            sql += " values(@sn,@name,@origintext,@problems,@fileid,@type,@courseids,@totalproblems,@score,@passingscore,@class,"
            + "@credit,@status,@createuserid)";
            IDBHelper helper = DBUtil.GetInstance();
            // When Problems is null or empty, a zero-length array is bound instead of a null
            // value. Get checks only for DBNull, so this empty array still goes through UnCompress
            // on read.
            byte[] compressProblems = new byte[0];
            if (!string.IsNullOrEmpty(paperDic.Problems))
            {
                compressProblems = DALUtil.Compress(paperDic.Problems);
            }
            // OriginText, FileID and CreateUserID are wrapped in DBUtil.GetNull, while the
            // remaining fields are bound as they are.
            DbParameter[] param ={helper.MakeInParam("sn", paperDic.SN), helper.MakeInParam("name", paperDic.Name), helper.MakeInParam("origintext", DBUtil.GetNull(paperDic.OriginText)),helper.MakeInParam("problems", compressProblems), helper.MakeInParam("fileid",DBUtil.GetNull(paperDic.FileID)),
                                         helper.MakeInParam("type",paperDic.Type),helper.MakeInParam("courseids", paperDic.CourseIDs),helper.MakeInParam("totalproblems", paperDic.Totalproblems),
                                          helper.MakeInParam("score", paperDic.Score),helper.MakeInParam("passingscore", paperDic.PassingScore),
                                         helper.MakeInParam("class", paperDic.Class),helper.MakeInParam("credit", paperDic.Credit),helper.MakeInParam("status", paperDic.Status),
                                         helper.MakeInParam("createuserid",DBUtil.GetNull( paperDic.CreateUserID))
                                     };
            helper.ExecuteNonQuery(sql, param);
            // Returns the GUID generated above; the affected-row count from ExecuteNonQuery is not
            // read.
            return paperDic.SN;
        }
        /// <summary>
        /// 修改试卷
        /// </summary>
        /// <param name="paperDic"></param>
        public static bool ModifyPaper(PaperDictionary paperDic)
        {
            // Only descriptive and scoring columns are set here. PROBLEMS and CreateUserID are
            // left untouched, and UpdateDate comes from the server clock via GETDATE(). Problem
            // text is changed through the ModifyPaper(Guid, string) overload.
            string sql = "UPDATE [PaperDictionary] SET [Name] = @name,[OriginText] = @originText,[FileID] = @fileid,[Type] =@type,[CourseIDs] = @courseids"
                 + "\n,[TotalProblems] = @totalproblems,[SCORE] = @score,[PassingScore] = @passingscore,[Class] = @class,[Credit] = @credit,[Status]" +
                  " =@status,[UpdateDate] = GETDATE()"
                 + "\n WHERE [SN] = @sn";

            IDBHelper helper = DBUtil.GetInstance();
            byte[] compressProblems = new byte[0];
            if (!string.IsNullOrEmpty(paperDic.Problems))
            {
                  DALUtil.Compress(paperDic.Problems);
            }
            DbParameter[] param ={helper.MakeInParam("sn", paperDic.SN), helper.MakeInParam("name", paperDic.Name),
            helper.MakeInParam("origintext", DBUtil.GetNull(paperDic.OriginText)),
            helper.MakeInParam("fileid",DBUtil.GetNull(paperDic.FileID)),
                                         helper.MakeInParam("type",paperDic.Type),helper.MakeInParam("courseids", paperDic.CourseIDs),helper.MakeInParam("totalproblems", paperDic.Totalproblems),
                                          helper.MakeInParam("score", paperDic.Score),helper.MakeInParam("passingscore", paperDic.PassingScore),
                                         helper.MakeInParam("class", paperDic.Class),helper.MakeInParam("credit", paperDic.Credit),helper.MakeInParam("status", paperDic.Status)
                                     };
            helper.ExecuteNonQuery(sql, param);
            // Returns true even when no row has this SN, because the affected count is not
            // examined.
            return true;
        }
        //无文件上传试卷原始格式下的试卷内容
        public static bool SaveOriginText(Guid sn, string strText)
        {
            // OriginText is stored as given, with no compression, unlike PROBLEMS.
            string sql = "Update PaperDictionary set OriginText=@origintext where SN=@sn";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] param ={helper.MakeInParam("sn",sn),
                                     helper.MakeInParam("origintext", strText)
                                 };
            helper.ExecuteNonQuery(sql, param);
            return true;
        }

        /// <summary>
        /// Replaces only the compressed problem text of one paper, leaving every other column as it
        /// is.
        /// </summary>
        public static bool ModifyPaper(Guid sn, string problems)
        {
            string sql = "Update PaperDictionary set PROBLEMS=@problems where SN=@sn";
            IDBHelper helper = DBUtil.GetInstance();
            // Unlike AddPaper, a null or empty problems string leaves this array null, and it is
            // then passed through DBUtil.GetNull before binding.
            byte[] compressProblems = null;
            if (!string.IsNullOrEmpty(problems))
            {
                compressProblems = DALUtil.Compress(problems);
            }
            DbParameter[] param ={helper.MakeInParam("sn",sn),
                                     helper.MakeInParam("problems", DBUtil.GetNull( compressProblems) )
                                 };
            helper.ExecuteNonQuery(sql, param);
            return true;
        }

        public static bool ModifyPaperStatus(Guid sn, int status)
        {
            // The status value is written unchanged; no range is checked here.
            string sql = "Update PaperDictionary set Status=@Status where SN=@sn";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] param ={helper.MakeInParam("sn",sn),
                                     helper.MakeInParam("Status", status)
                                 };
            helper.ExecuteNonQuery(sql, param);
            return true;
        }

        /// <summary>
        /// 删除试卷
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static bool DeletePaper(Guid sn)
        {
            // Both deletes run as one batch, and the PaperUsed rows that reference the paper are
            // removed before the PaperDictionary row itself.
            string sql = "delete [PaperUsed] where PaperSN=@SN delete [PaperDictionary] where SN=@SN";
            IDBHelper helper = DBUtil.GetInstance();
            int result = helper.ExecuteNonQuery(sql, helper.MakeInParam("SN", sn));
            // The result is true when the helper reports at least one affected row for the batch.
            if (result > 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 试卷字典分页
        /// </summary>
        /// <param name="limit">每页显示数量</param>
        /// <param name="start">起始数</param>
        /// <returns></returns>
        [Obsolete]
        public static List<PaperDictionary> GetPaperDicationary(int courseID, Dictionary<string,string> searchParams, int limit, int start, out int count)
        {
            IDBHelper helper = DBUtil.GetInstance();
            List<PaperDictionary> dicList = new List<PaperDictionary>();
            string whereSQL = string.Empty;
            // The four patterns match courseID as a whole element of the comma list in CourseIDs.
            // For example, 7 matches "7", "3,7,9", "7,9" and "3,7" but not "17" or "71". A LIKE
            // pattern without a wildcard is an exact comparison.
            if (courseID > 0)
            {
                whereSQL = " and ( CourseIDs LIKE '" + courseID + "'";
                whereSQL += " or CourseIDs LIKE '%," + courseID + ",%'";
                whereSQL += " or CourseIDs LIKE '" + courseID + ",%'";
                whereSQL += " or CourseIDs LIKE '%," + courseID + "'";
                whereSQL += " ) ";
            }
            List<DbParameter> paramList = new List<DbParameter>();
            // Only the keys "courseIDs" (exact match) and "Name" (substring match) add filters;
            // any other key is ignored.
            foreach (KeyValuePair<string, string> p in searchParams)
            {
                if (p.Key == "courseIDs")
                {
                    whereSQL += " and CourseIDs=@CourseIDs";
                    paramList.Add(helper.MakeInParam("CourseIDs", p.Value));
                }
                else if (p.Key == "Name")
                {
                    whereSQL += " and Name like @Name";
                    // The name is wrapped in % on both sides, so "math" matches any name
                    // containing it.
                    paramList.Add(helper.MakeInParam("Name", "%" + p.Value + "%"));
                }
            }
            // The page is the top "limit" rows by CreatedDate descending. With limit 20 and start
            // 40, the subquery removes the first 40 SNs in the same order and filter, which leaves
            // rows 41 to 60.
            string sql = " SELECT top " + limit + " [SN],[Name],[Type],[CourseIDs],[TotalProblems],[SCORE],[PassingScore],[Class],"
                + "[Credit],[Status],[CreateUserID],[CreatedDate],[UpdateDate] FROM [dbo].[PaperDictionary] where 1=1 " + whereSQL;
            // When start is 0, the exclusion subquery is omitted and the first page is returned
            // directly.
            if (start > 0)
            {
                // The subquery repeats whereSQL, so @CourseIDs and @Name appear twice in the text
                // but are bound once by name.
                sql += " and SN not in(SELECT top " + start + "  [SN] from PaperDictionary where 1=1 " + whereSQL + " order by  CreatedDate desc)";
            }
            sql += " order by CreatedDate desc";
            // The count applies the same filter with no paging, so it is the total across all
            // pages.
            string countSQL = @"SELECT count(*) from PaperDictionary  where 1=1 " + whereSQL;
            DataTable resultTable = new DataTable();
            helper.Fill(resultTable, sql, paramList.ToArray());
            count = System.Convert.ToInt32(helper.ExecuteScalar(countSQL, paramList.ToArray()));
            foreach (DataRow row in resultTable.Rows)
            {
                PaperDictionary dic = new PaperDictionary();
                // SN comes back as a byte array and is rebuilt into a Guid, which requires exactly
                // 16 bytes.
                dic.SN = new Guid((byte[])row["SN"]);
                dic.Name = row["Name"].ToString();
                dic.Type = System.Convert.ToInt32(row["Type"]);
                dic.CourseIDs = row["CourseIDs"].ToString();
                dic.Totalproblems = System.Convert.ToInt32(row["TotalProblems"]);
                dic.Score = System.Convert.ToDouble(row["Score"]);
                dic.PassingScore = System.Convert.ToDouble(row["PassingScore"]);
                // Class, Credit, Status and CreateUserID go through DBUtil.DB2Value with a
                // fallback of "" or 0; the other columns are converted directly.
                dic.Class = DBUtil.DB2Value(row["Class"], "").ToString();
                dic.Credit = System.Convert.ToDouble(DBUtil.DB2Value(row["Credit"],0));
                dic.Status = System.Convert.ToInt32(DBUtil.DB2Value(row["Status"], 0));
                dic.CreateUserID = System.Convert.ToInt32(DBUtil.DB2Value(row["CreateUserID"], 0));
                dic.CreateDate = System.Convert.ToDateTime(row["CreatedDate"]);
                dic.UpdateDate = System.Convert.ToDateTime(row["UpdateDate"]);
                dicList.Add(dic);
            }
            return dicList;
        }

        /// <summary>
        /// 查询脱机试卷
        /// </summary>
        /// <param name="testModel"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static DataTable QueryOffLinePaper(int testModel, int start, int limit, out int count)
        {
            string whereSQL = "";
            string sql = "";
            string countSQL = "";
            DataTable resultTable = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            // The count query runs on a second helper instance, separate from the one that fills
            // the page.
            IDBHelper countHelper = DBUtil.GetInstance();
            // TestSetting is left-joined, so a paper with no setting row has ts.TestMode NULL and
            // fails this comparison. Only papers whose setting matches appear.
            whereSQL += " AND ts.TestMode =@TestMode";
            sql = "SELECT top " + limit + "  P.PAPERID,Pd.[NAME],P.PAPERDESIGNID,pd.sn,pd.class,pd.credit,pd.score,pd.Status,pd.courseids,pd.CreatedDate,pd.TotalProblems,pd.Type,pd.PassingScore,pd.CreateUserID,ta.testbegintime,ta.testendtime,pu.studyhour,pu.testArrangeID,pu.TimeUsed FROM PAPER P"
              + " inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
            // This join text is reused in the page query, the exclusion subquery and the count, so
            // all three see the same joined rows.
            string rightJoin = " inner join TESTARRANGE ta on p.paperid=ta.paperid inner join paperused pu on ta.testarrangeid=pu.testarrangeid inner join PaperDictionary pd on pu.papersn=pd.sn";
            rightJoin += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
            sql += rightJoin;
            // Paging is by PAPERID descending. With start 0, "top 0" returns nothing and NOT IN
            // excludes no rows. Because the exclusion works by PAPERID, every joined row of an
            // excluded paper is dropped together.
            sql += " WHERE P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID " + rightJoin + " WHERE  1=1 " + whereSQL
            + " order by  P.PAPERID desc " + ") " + whereSQL;
            sql += " order by  P.PAPERID desc ";
            countSQL = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
            countSQL += rightJoin;
            countSQL += " WHERE  1=1 " + whereSQL;
            // TestMode is bound separately for the page query and the count, since each one runs
            // as its own command.
            helper.Fill(resultTable, sql, helper.MakeInParam("TestMode", testModel));
            count = System.Convert.ToInt32(countHelper.ExecuteScalar(countSQL, helper.MakeInParam("TestMode", testModel)));
            return resultTable;
        }

        /// <summary>
        /// 根据考试ID取得试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static int getPaperTotalProblems(int paperID)
        {
            // A paper can have several arrangements. Only the first row the reader yields is used,
            // and there is no ORDER BY to fix which one that is.
            string sql = " select PaperSN,pd.TotalProblems from TESTARRANGE ta  ";
            sql += " inner join PaperUsed pu on ta.testarrangeid=pu.testarrangeid ";
            sql += " inner join PaperDictionary pd on pd.SN=pu.PaperSN  where PaperID=@PaperID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(sql, helper.MakeInParam("PaperID", paperID)))
            {
                if (dr.Read())
                {
                    PAPER paper = new PAPER();
                    return System.Convert.ToInt32(dr["TotalProblems"]);
                }
                dr.Close();
                dr.Dispose();
                // Returns 0 when no arrangement links this paper ID to a dictionary row.
                return 0;
            }
        }


        /// <summary>
        /// 返回试卷
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static PaperDictionary Get(Guid sn)
        {
            // Looks the paper up directly by SN; the paper ID argument is ignored on this path.
            return Get(sn, 0, false);
        }
        public static PaperDictionary Get(int paperid)
        {
            // The empty Guid is never bound, because byPaperID true selects the join-by-paperid
            // query.
            return Get(default(Guid), paperid, true);
        }
        /// <summary>
        /// byPaperID chooses how the paper is found: true joins through PaperUsed and TESTARRANGE by
        /// paperid, false matches SN directly. Only the parameter for the chosen path is bound.
        /// Returns null when no row matches.
        /// </summary>
        public static PaperDictionary Get(System.Guid sn, int paperid, bool byPaperID)
        {
            IDBHelper helper = DBUtil.GetInstance();
            string sql = " SELECT pd.[SN],pd.[Name],pd.[Type],pd.[CourseIDs],pd.[TotalProblems],pd.Problems,pd.[SCORE],pd.[PassingScore],pd.[Class],"
                + "pd.[Credit],pd.[Status],pd.[CreateUserID],pd.[CreatedDate],pd.[UpdateDate],pd.OriginText FROM [dbo].[PaperDictionary] pd ";
            if (byPaperID)
            {
                sql += " inner join PaperUsed pu on pd.SN=pu.PaperSN ";
                sql += " inner join TESTARRANGE ta on ta.TestArrangeID=pu.TestArrangeID";
                sql += " where ta.PaperID=@paperID";
            }
            else
            {
                sql += " where SN=@sn";
            }
            // Only the parameter for the chosen WHERE clause is created, and its name matches that
            // clause's placeholder.
            DbParameter para = byPaperID ? helper.MakeInParam("paperID", paperid) : helper.MakeInParam("sn", sn);
            using (IDataReader dr = helper.ExecuteReader(sql, para))
            {
                if (dr.Read())
                {
                    // The column mapping is the same as in the list query, with OriginText added
                    // and Problems filled in after decompression.
                    PaperDictionary paper = new PaperDictionary()
                    {
                        SN = new Guid((byte[])dr["SN"]),
                        Name = dr["Name"].ToString(),
                        Type = System.Convert.ToInt32(dr["Type"]),
                        CourseIDs = dr["CourseIDs"].ToString(),
                        Totalproblems = System.Convert.ToInt32(dr["TotalProblems"]),
                        Score = System.Convert.ToDouble(dr["Score"]),
                        PassingScore = System.Convert.ToDouble(dr["PassingScore"]),
                        Class = DBUtil.DB2Value(dr["Class"], "").ToString(),
                        Credit = System.Convert.ToDouble(DBUtil.DB2Value(dr["Credit"],0)),
                        Status = System.Convert.ToInt32(DBUtil.DB2Value(dr["Status"], 0)),
                        CreateUserID = System.Convert.ToInt32(DBUtil.DB2Value(dr["CreateUserID"], 0)),
                        CreateDate = System.Convert.ToDateTime(dr["CreatedDate"]),
                        UpdateDate = System.Convert.ToDateTime(dr["UpdateDate"]),

                        OriginText = DBUtil.DB2Value(dr["OriginText"], "").ToString()
                        //最后压缩的试卷内容应该赋值

                    };
                    string problems = string.Empty;
                    // A NULL Problems column yields an empty string instead of calling UnCompress.
                    if (!System.DBNull.Value.Equals(dr["Problems"]))
                    {
                        problems = DALUtil.UnCompress((byte[])dr["Problems"]);
                    }
                    paper.Problems = problems;
                    return paper;
                }
                dr.Close();
                dr.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Builds the same joined, paged listing as the testModel-only overload, then narrows it by
        /// course and by the user's rights before paging. The same whereSQL feeds the page query,
        /// the exclusion subquery and the count.
        /// </summary>
        public static DataTable QueryOffLinePaper(int courseID, int userID, object testModel, int start, int limit, out int count)
        {
            string whereSQL = "";
            string sql = "";
            string countSQL = "";
            DataTable resultTable = new DataTable();
            IDBHelper helper = DBUtil.GetInstance();
            IDBHelper countHelper = DBUtil.GetInstance();
            whereSQL += " AND ts.TestMode =@TestMode";
            if (courseID > 0)
            {
                // Here the course must equal the whole description value, unlike the four-pattern
                // element match used below for a user's own courses.
                whereSQL += " and p.description like '" + courseID + "'";
            }
            else
            {
                // Admins with no course given get no course filter at all. Everyone else is
                // limited to the courses returned for them by View_CourseUser.
                if (!USERROLEService.GetRoles(userID).Contains((int)ROLEINFO.ROLE.Admin))
                {
                    // ids starts with "0", so the list is never empty. For courses 3 and 5 it
                    // becomes "0,3,5", and three groups are produced for 0, 3 and 5.
                    string ids = "0";
                    DataTable courseTable = new DataTable();
                    // sql is used here only for the course lookup and is reassigned below before
                    // the listing query is built.
                    sql += " select distinct courseid from View_CourseUser where userid=@userID";
                    helper.Fill(courseTable, sql, helper.MakeInParam("userID", userID));
                    foreach (DataRow r in courseTable.Rows)
                    {
                        ids += "," + r[0].ToString();
                    }
                    string[] coursearry = ids.Split(',');
                    // The leading "1=0" lets every course group be added with "or"; if no group
                    // matches, the whole condition stays false.
                    whereSQL += " and ( 1=0 ";
                    foreach (string c in coursearry)
                    {
                        whereSQL += " or (";
                        whereSQL += " P.DESCRIPTION LIKE '" + c + "'";
                        whereSQL += " or P.DESCRIPTION LIKE '%," + c + ",%'";
                        whereSQL += " or P.DESCRIPTION LIKE '" + c + ",%'";
                        whereSQL += " or P.DESCRIPTION LIKE '%," + c + "'";
                        whereSQL += " ) ";
                    }
                    whereSQL += " )";
                }
            }

            //管理员显示全部试卷,其他显示授权试卷
            if (!RightItemService.GetRightItem(userID, RightItem.试卷管理员))
            {
                // Appended to whereSQL, this restriction reaches the page query, the exclusion
                // subquery and the count alike.
                whereSQL += " and p.paperid in (select paperid from PaperTeacher where teacheruserID="+userID+")";
            }

            sql = "SELECT top " + limit + "  P.PAPERID,Pd.[NAME],P.PAPERDESIGNID,pd.sn,pd.class,pd.credit,pd.score,pd.Status,pd.courseids,pd.CreatedDate,pd.TotalProblems,pd.Type,pd.PassingScore,pd.CreateUserID,ta.testbegintime,ta.testendtime,pu.studyhour,pu.testArrangeID,pu.TimeUsed FROM PAPER P"
                          + " inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
            string rightJoin = " inner join TESTARRANGE ta on p.paperid=ta.paperid inner join paperused pu on ta.testarrangeid=pu.testarrangeid inner join PaperDictionary pd on pu.papersn=pd.sn";
            rightJoin += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
            sql += rightJoin;
            sql += " WHERE P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID " + rightJoin + " WHERE  1=1 " + whereSQL
            + " order by  P.PAPERID desc " + ") " + whereSQL;
            sql += " order by  P.PAPERID desc ";
            countSQL = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
            countSQL += rightJoin;
            countSQL += " WHERE  1=1 " + whereSQL;
            // testModel arrives as an object and is converted to a string before binding, so
            // TestMode is compared against a string parameter.
            helper.Fill(resultTable, sql, helper.MakeInParam("TestMode", System.Convert.ToString(testModel)));
            count = System.Convert.ToInt32(countHelper.ExecuteScalar(countSQL, helper.MakeInParam("TestMode", System.Convert.ToString(testModel))));
            return resultTable;
        }
    }
}
