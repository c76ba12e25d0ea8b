/*
 * Reads and writes exam papers in the PAPER table and its link tables (PaperCourse,
 * PaperProblemUsed, PaperMediaUsed, PaperCompareRecord), and lists papers and exam arrangements
 * for teachers and students. Every method builds its own SQL text, gets an IDBHelper from
 * DBUtil.GetInstance(), and binds values through MakeInParam. List methods turn each row into a
 * PAPER with a nested PAPERDESIGN and SUBJECT, or return the DataTable unchanged. The paged
 * queries share one scheme: take the top limit rows whose PAPERID is not among the first start
 * rows of the same filtered, ordered set, then return a one-entry Dictionary whose key is the page
 * and whose value is a count. The Description column holds a comma-separated course ID list, which
 * AddPaper and SyncPAPER expand into PaperCourse rows.
 */
using Nature.Common;
using Nature.DAL.Util;
using Nature.Model;
using Nature.Common.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;


namespace Nature.DAL
{
	/// <summary>
	/// The class has no fields and every member is static, so calls share no state in memory. Each
	/// method that touches the database gets its helper by calling DBUtil.GetInstance() inside the
	/// method.
	/// </summary>
	public class PAPERService
	{
		/// <summary>
		/// 根据试卷ID获取试卷信息
		/// </summary>
		/// <param name="paperid"></param>
		/// <param name="loadProblems">指定是否装载题目</param>
		/// <returns></returns>
		public static Nature.Model.PAPER GetPaper(int paperid, bool loadProblems)
		{
            // The column list depends on loadProblems. PROBLEMS is selected only when the flag is
            // true, and it is read below under the same test. The two uses must stay in step, or
            // dr["PROBLEMS"] would name a column the reader does not have. With false the returned
            // PAPER keeps Problems null and the column is not fetched.
            string sql = "select PAPERID,PaperSN" + (loadProblems ? ",PROBLEMS" : "") + ", DATEUSED, NAME, DESCRIPTION, PWD, LASTUPDATED,PAPERDESIGNID,FixedTime,HideFlag,TotalScore,PassingScore,AutoChange,AuditState,Created,CreateID,BranchGroupID,TimeAllocated,ExtProperties from PAPER where PAPERID=@PAPERID";
			// pid carries the design ID out of the row so the design can be loaded after the
			// reader is closed. It stays 0 on the not-found path, which returns null without using
			// it.
			int pid = 0;
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // The query filters on one PAPERID, and only the first row returned is read.
            using (IDataReader dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("PAPERID", paperid)))
			{
			    if (dr.Read())
			    {
			        Nature.Model.PAPER paper = new Nature.Model.PAPER();
			        // PAPERID, LASTUPDATED and PAPERDESIGNID go through plain Convert calls, so
			        // they are expected to hold values. Every other column passes through
			        // DBUtil.DB2Value with a default as its second argument: an empty string for
			        // text, 0 for most numbers, and 100 and 60 for the two score columns.
			        paper.PaperID = Convert.ToInt32(dr["PAPERID"]);
			        if (loadProblems)
			        {
			            paper.Problems = DBUtil.DB2Value(dr["PROBLEMS"], "").ToString();
			        }
			        // DATEUSED and Created go through DBDateTime2Null because the model keeps them
			        // as nullable DateTime. LastUpdated, read a few lines down, is a plain
			        // DateTime in the model.
			        paper.DateUsed = DBUtil.DBDateTime2Null(dr["DATEUSED"]);
			        paper.Name = DBUtil.DB2Value(dr["NAME"], "").ToString();

			        paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
			        paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
			        // FixedTime and AutoChange are stored as numbers. Convert.ToBoolean gives
			        // false for 0 and true for any other number, so the default 0 reads as false.
			        paper.FixedTime = Convert.ToBoolean(DBUtil.DB2Value(dr["FixedTime"],0));
                    paper.Created = DBUtil.DBDateTime2Null(dr["Created"]);
			        paper.LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]);
			        paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
			        paper.BranchGroupID = Convert.ToInt32(DBUtil.DB2Value(dr["BranchGroupID"], 0));
			        paper.AutoChange = Convert.ToBoolean(DBUtil.DB2Value(dr["AutoChange"], 0));
			        paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));
			        // The design ID is only remembered here. The PAPERDESIGN object is fetched
			        // after the reader is closed.
			        pid = Convert.ToInt32(dr["PAPERDESIGNID"]);
			        paper.HideFlag = Convert.ToInt32(DBUtil.DB2Value(dr["HideFlag"], 0));
			        paper.SN = DBUtil.DB2Value(dr["PaperSN"], "").ToString();
			        // The score defaults here are 100 and 60, not 0. SearchPapers reads the same
			        // columns with a default of 0, so a paper with empty score columns shows
			        // different totals depending on which method loaded it.
			        paper.TotalScore = Convert.ToDecimal(DBUtil.DB2Value(dr["TotalScore"], 100));
			        paper.PassingScore = Convert.ToDecimal(DBUtil.DB2Value(dr["PassingScore"], 60));
			        paper.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(dr["TimeAllocated"], 0));
			        // A stored literal text "null" becomes an empty string, the same rule
			        // SavePaperProperties applies before writing. Callers therefore see "" both
			        // for SQL NULL and for the word null saved by a JSON serializer.
			        String ext = DBUtil.DB2Value(dr["ExtProperties"], String.Empty).ToString();
			        if ("null".Equals(ext))
			        {
			            ext = String.Empty;
			        }
			        paper.ExtProperties = ext;
			        // The reader is closed before GetPaperDesign runs. The design lookup issues
			        // its own query, and this way it does not start while this reader still holds
			        // its result set.
			        dr.Close();
			        dr.Dispose();
                    // The full design object is loaded by ID instead of from columns of this
                    // query. PAPER.PaperDesignID then reads through this object rather than
                    // through the private field.
                    paper.PaperDesign = PAPERDESIGNService.GetPaperDesign(pid);
			        return paper;
			    }
                else
                {
                    // No paper has this ID. The method returns null, so callers must check the
                    // result before dereferencing it.
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
			}

		}
        
        /// <summary>
        /// 获取最近一次的试卷检测结果
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static JsonObject GetCompareRecord(int paperID)
        {
            // top 1 with order by ID desc keeps only the comparison record with the highest ID for
            // the paper, which is the one AddPaperCompareRecord inserted last.
            string sql = "select top 1 PaperID,CompareDate,Results,TeacherUserID from PaperCompareRecord where PAPERID=@PAPERID order by ID desc";
            // This empty object is the return value when the paper has no record. Only
            // Compared=false is added to it.
            JsonObject json = new JsonObject();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            using (IDataReader dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("PAPERID", paperID)))
            {
                if (dr.Read())
                {
                    // The stored Results text is parsed as JSON, and that object itself becomes
                    // the return value, with Compared and CompareDate added next to its own
                    // attributes. Results must hold a JSON object, because the as-cast yields null
                    // for any other parsed value.
                    json = JsonTextParser.ParseText(dr["Results"].ToString()) as JsonObject;
                    json.setAttribute("Compared",true);
                    json.setAttribute("CompareDate", Convert.ToDateTime(dr["CompareDate"]));
                }else
                {
                    // A caller can test the Compared attribute alone to tell whether the other
                    // attributes exist.
                    json.setAttribute("Compared",false);
                }
                dr.Close();
                dr.Dispose();
            }
            return json;
        }

        /// <summary>
        /// Stores one comparison result for a paper. CompareDate comes from the server's getdate(),
        /// not from the caller. results is saved as text and parsed back by GetCompareRecord, so it
        /// must be a JSON object. Returns true when the insert reports at least one affected row.
        /// </summary>
        public static bool AddPaperCompareRecord(int paperID,int teacherUserID,string results)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();
            string sqlInsert = "INSERT INTO [dbo].[PaperCompareRecord] ([PaperID],[CompareDate],[Results],[TeacherUserID])" +
                "values(@paperID,getdate(),@results,@teacherUserID)";
            return SQLHelper.ExecuteNonQuery(sqlInsert, SQLHelper.MakeInParam("paperID", paperID), SQLHelper.MakeInParam("teacherUserID",teacherUserID),
                SQLHelper.MakeInParam("results",results)) > 0;
        }

        

        /// <summary>
        /// 取得试卷的规定成绩
        /// </summary>
        /// <param name="paperID"></param>
        /// <returns></returns>
        public static double GetPaperPassingScore(int paperID)
        {
            // Reads PAPER.passingScore as a single scalar and converts it to double. This is the
            // paper's own column, not the PAPERDESIGN copy that SavePaperProperties also writes.
            IDBHelper SQLHelper = DBUtil.GetInstance();
            return System.Convert.ToDouble(SQLHelper.ExecuteScalar("select passingScore from paper where paperid=@paperid", SQLHelper.MakeInParam("paperid", paperID)));
        }

		/// <summary>
		/// 根据试卷SN获取试卷
		/// </summary>
		/// <param name="sn"></param>
		/// <param name="loadProblems">指定是否装载题目</param>
		/// <returns></returns>
		public static Nature.Model.PAPER GetPaper(string sn, bool loadProblems)
		{
			
            // Same mapping as the ID overload, but with a shorter column list. TotalScore,
            // PassingScore, HideFlag, BranchGroupID, TimeAllocated and ExtProperties are not
            // selected, so the returned PAPER keeps 0 or null for them. Editing one overload's
            // mapping does not change the other.
            string sql = "select PAPERID,PaperSN " + (loadProblems ? ",PROBLEMS" : "") + ", DATEUSED, NAME, DESCRIPTION, PWD, LASTUPDATED,PAPERDESIGNID,FixedTime,AutoChange,AuditState,CreateID,Created from PAPER where papersn=@papersn";
			int pid = 0;
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // The lookup is by PaperSN. If several papers share a serial number, only the first
            // row the reader yields is mapped.
            using (IDataReader dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("papersn", sn)))
			{
			    if (dr.Read())
			    {
			        Nature.Model.PAPER paper = new Nature.Model.PAPER();
			        paper.PaperID = Convert.ToInt32(dr["PAPERID"]);
			        if (loadProblems)
			        {
			            paper.Problems = DBUtil.DB2Value(dr["PROBLEMS"], "").ToString();
			        }
			        paper.DateUsed = DBUtil.DBDateTime2Null(dr["DATEUSED"]);
			        paper.Name = DBUtil.DB2Value(dr["NAME"], "").ToString();

			        paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
			        paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
			        paper.FixedTime = Convert.ToBoolean(DBUtil.DB2Value(dr["FixedTime"], 0));
			        paper.CreateID =Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"],0));
                    // Created goes through Convert.ToDateTime here, while the ID overload uses
                    // DBDateTime2Null and allows an empty value.
                    paper.Created = Convert.ToDateTime(dr["Created"]);
			        paper.LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]);

			        paper.AutoChange = Convert.ToBoolean(DBUtil.DB2Value(dr["AutoChange"], 0));
			        paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));

			        paper.SN = DBUtil.DB2Value(dr["PaperSN"], "").ToString();
			        pid = Convert.ToInt32(dr["PAPERDESIGNID"]);

			        // The reader is closed before the nested design query, for the same reason as
			        // in the ID overload.
			        dr.Close();
			        dr.Dispose();

                    paper.PaperDesign = PAPERDESIGNService.GetPaperDesign(pid);
			        return paper;
			    }
                else
                {
                    // An unknown serial number gives null, as with the ID overload.
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
			}
		}

		/// <summary>
		/// 根据课程的编号获取用过的试卷
		/// </summary>
		/// <param name="courseCode">课程编号</param>
		/// <returns></returns>
		public static DataTable GetPaperByCourseCode(string courseCode)
		{
            // Returns a DataTable with PaperID, PaperName, Author, Created and LastUpdated for
            // papers with HideFlag=0 that are linked through PaperCourse to the course whose
            // coursecode matches. The left join to Userinfo keeps papers whose creator has no user
            // row, and Author is null for them.
            IDBHelper SQLHelper = DBUtil.GetInstance();
			DataTable dt = new DataTable();
			// The course is found by an equality subquery on coursecode, and PaperCourse supplies
			// every paper linked to that course ID.
			string sql = "select p.PaperID,p.Name as PaperName ,u.Name as Author ,p.Created,p.LastUpdated from Paper p \n left join Userinfo u on p.Createid=u.userid where p.HideFlag=0 \n and p.PaperID in (select paperid from PaperCourse where courseid=(select courseid from course where coursecode=@coursecode))";
			SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("coursecode", courseCode));
			return dt;
		}

		public static System.Data.DataTable GetPaperByUserID(int userID)
		{
            // Same columns and join as GetPaperByCourseCode, limited to papers the given user
            // created. HideFlag=0 is tested directly, so a paper whose HideFlag is NULL is not
            // listed here, while SearchPapers' isnull(...,0)=0 would list it.
            IDBHelper SQLHelper = DBUtil.GetInstance();
			DataTable dt = new DataTable();
			string sql = "select p.PaperID,p.Name as PaperName ,u.Name as Author ,p.Created,p.LastUpdated from Paper p \n left join Userinfo u on p.Createid=u.USERID where p.HideFlag=0 and p.CreateID=@userid ";
			SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("userid", userID));
			return dt;
		}

		public static string GetCourseIDs(int paperDesignID)
		{
			// Returns the Description text of the first paper built on the given design, or null
			// when none uses it. Description holds the comma-separated course IDs that AddPaper
			// feeds to PaperCourse, which is where the method's name comes from. Several papers
			// can share one design, and only the first row the reader yields counts.
			string sql = "select description from paper where paperdesignid = @paperdesignid";
            IDBHelper SQLHelper = DBUtil.GetInstance();
            using (IDataReader dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("paperdesignid", paperDesignID)))
			{
			    if (dr.Read())
			    {
			        // The PAPER object only carries the text to the return statement. Nothing else
			        // of it is used.
			        Nature.Model.PAPER paper = new Nature.Model.PAPER();
			
			        paper.Description = dr[0].ToString();
			        dr.Close();
			        dr.Dispose();
			        return paper.Description;
			    }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
			}
		}

        /// <summary>
        /// Reads the course links from PaperCourse, the table that AddPaper and SyncPAPER fill from
        /// Description. A paper with no links gives an empty list, not null.
        /// </summary>
        public static List<int> GetCourseIDsByPaperID(int paperID)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();

            string sql = "select CourseID from PaperCourse where paperID=@paperID";
            DataTable dt = new DataTable();
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("paperID", paperID));
            List<int> lstCourseID = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                lstCourseID.Add(Convert.ToInt32(dr["CourseID"]));
            }
            return lstCourseID;
        }

        

        #region 添加试卷
        /// <summary>
        /// 添加试卷
        /// </summary>
        /// <param name="paper">需要添加的试卷</param>
        /// <returns></returns>
        public static int AddPaper(Nature.Model.PAPER paper)
        {
            // Inserts the paper and returns its new ID. Created comes from getdate(), while
            // LASTUPDATED and AuditState are left out of this statement. Precondition:
            // paper.PaperDesign must be set, because PaperDesign.PaperDesignID is read directly
            // while the parameters are built, and a null design throws before any SQL runs.
            string insertSql = "insert into PAPER (PAPERDESIGNID,PROBLEMS,DATEUSED,NAME,DESCRIPTION,PWD,FixedTime,AutoChange,CreateID,Created,HideFlag,BranchGroupID,PaperSN,[ExtProperties]) values (@PAPERDESIGNID,@PROBLEMS,@DATEUSED,@NAME,@DESCRIPTION,@PWD,@FixedTime,@AutoChange,@CreateID,getdate(),@hideFlag,@BranchGroupID,@PaperSN,@ExtProperties)";
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // Optional values (dates, texts, CreateID) are wrapped by DBUtil.GetNull before
            // binding. PROBLEMS, the two flags, hideFlag and BranchGroupID are bound as they
            // stand.
            DbParameter[] insertParm = new DbParameter[] {
                SQLHelper.MakeInParam("PAPERDESIGNID", paper.PaperDesign.PaperDesignID),
                SQLHelper.MakeInParam("PROBLEMS", paper.Problems),
                SQLHelper.MakeInParam("DATEUSED", DBUtil.GetNull(paper.DateUsed)),
                SQLHelper.MakeInParam("NAME", DBUtil.GetNull(paper.Name)),
                SQLHelper.MakeInParam("DESCRIPTION", DBUtil.GetNull(paper.Description)),
                SQLHelper.MakeInParam("PWD", DBUtil.GetNull(paper.Pwd)),
                SQLHelper.MakeInParam("FixedTime", paper.FixedTime),
                SQLHelper.MakeInParam("AutoChange", paper.AutoChange),
                SQLHelper.MakeInParam("CreateID", DBUtil.GetNull(paper.CreateID)),
                SQLHelper.MakeInParam("hideFlag", paper.HideFlag),
                SQLHelper.MakeInParam("BranchGroupID", paper.BranchGroupID),
                SQLHelper.MakeInParam("PaperSN", DBUtil.GetNull(paper.SN)),
                SQLHelper.MakeInParam("ExtProperties", DBUtil.GetNull(paper.ExtProperties))
            };
            // SELECT @@IDENTITY is appended to the same batch. ExecuteScalar then returns the
            // identity value the insert produced, which becomes the new PaperID.
            insertSql += " SELECT @@IDENTITY";
            int paperID = Convert.ToInt32( SQLHelper.ExecuteScalar(insertSql, insertParm));
            // The ID is written back into the caller's object, so after the call that object
            // refers to the stored row.
            paper.PaperID = paperID;
            if (!string.IsNullOrEmpty(paper.Description))
            {
                // Course links come from a cross join of paper and course, filtered to this paper
                // and to the listed IDs. It inserts one PaperCourse row per listed ID that exists
                // in course. Example: Description "3,5,99" with no course 99 inserts (new ID, 3)
                // and (new ID, 5). paperID is an int read from the database, so only digits are
                // spliced in.
                insertSql = "insert into PaperCourse (PaperID,CourseID) select paperID, courseID from paper,course where paperid=" + paperID
                    + " and courseid in (" + DALUtil.CheckIntArray(paper.Description) + ") ";
                SQLHelper.ExecuteNonQuery(insertSql);
            }
            // Scores and time allocation are written in a second statement after the ID is known,
            // because the insert above leaves these three columns out.
            string updateSql = "update paper set TotalScore=@totalScore,PassingScore=@passingScore,TimeAllocated=@timeAllocated where paperid=@paperID";
            SQLHelper.ExecuteNonQuery(updateSql, SQLHelper.MakeInParam("paperID",paper.PaperID),SQLHelper.MakeInParam("totalScore",paper.TotalScore)
                ,SQLHelper.MakeInParam("passingScore",paper.PassingScore), SQLHelper.MakeInParam("timeAllocated",paper.TimeAllocated));
            return paperID;
        }
        #endregion
        #region 同步用-导入PAPER
        /// <summary>
        /// Imports a paper under the PAPERID it already has. identity_insert is switched on for the
        /// batch so the explicit ID can be inserted, and it is switched off at the end of the same
        /// text. If a row with that ID exists, it is updated in place instead, so running the sync
        /// twice leaves one row.
        /// </summary>
        public static bool SyncPAPER(Nature.Model.PAPER paper)
        {
            string insertSql =
                    @"set identity_insert PAPER on
if exists(select * from PAPER where PAPERID=@PAPERID)
    update PAPER set PAPERDESIGNID = @PAPERDESIGNID, PROBLEMS = @PROBLEMS, DATEUSED = @DATEUSED, NAME = @NAME, DESCRIPTION = @DESCRIPTION, PWD = @PWD, LASTUPDATED = @LASTUPDATED, FixedTime = @FixedTime,  AutoChange = @AutoChange, Created = @Created, CreateID = @CreateID, HideFlag = @HideFlag, AuditState = @AuditState, IsPrivate = @IsPrivate, BranchGroupID = @BranchGroupID, KeyWords = @KeyWords, DeleteFlag = @DeleteFlag, PaperSN = @PaperSN where PAPERID = @PAPERID
else
begin
    insert into PAPER(PAPERID,PAPERDESIGNID,PROBLEMS,DATEUSED,NAME,DESCRIPTION,PWD,LASTUPDATED,FixedTime,AutoChange,Created,CreateID,HideFlag,AuditState,IsPrivate,BranchGroupID,KeyWords,DeleteFlag,PaperSN) values
    (@PAPERID,@PAPERDESIGNID,@PROBLEMS,@DATEUSED,@NAME,@DESCRIPTION,@PWD,@LASTUPDATED,@FixedTime,@AutoChange,@Created,@CreateID,@HideFlag,@AuditState,@IsPrivate,@BranchGroupID,@KeyWords,@DeleteFlag,@PaperSN)
end
set identity_insert PAPER off";
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // PAPERDESIGNID comes from paper.PaperDesignID. That property returns
            // PaperDesign.PaperDesignID when a design object is attached and the stored field
            // otherwise, so a synced paper need not carry a full design. IsPrivate is always sent
            // as 0, and KeyWords always as GetNull of an empty string. TotalScore, PassingScore,
            // TimeAllocated and ExtProperties are not part of this statement.
            DbParameter[] insertParm = new DbParameter[] {
				SQLHelper.MakeInParam("PAPERID", paper.PaperID),
				SQLHelper.MakeInParam("PAPERDESIGNID",  paper.PaperDesignID),
				SQLHelper.MakeInParam("PROBLEMS", DBUtil.GetNull( paper.Problems)),
				SQLHelper.MakeInParam("DATEUSED", DBUtil.GetNull(paper.DateUsed)),
				SQLHelper.MakeInParam("NAME", paper.Name),
				SQLHelper.MakeInParam("DESCRIPTION", DBUtil.GetNull(paper.Description)),
				SQLHelper.MakeInParam("PWD", DBUtil.GetNull(paper.Pwd)),
				SQLHelper.MakeInParam("LASTUPDATED", paper.LastUpdated),
				SQLHelper.MakeInParam("FixedTime", paper.FixedTime),
				SQLHelper.MakeInParam("AutoChange", paper.AutoChange),
				SQLHelper.MakeInParam("Created", paper.Created),
				SQLHelper.MakeInParam("CreateID", DBUtil.GetNull(paper.CreateID)),
				SQLHelper.MakeInParam("HideFlag", paper.HideFlag),
				SQLHelper.MakeInParam("AuditState", paper.AuditState),
				SQLHelper.MakeInParam("IsPrivate",0),
				SQLHelper.MakeInParam("BranchGroupID", paper.BranchGroupID),
				SQLHelper.MakeInParam("KeyWords", DBUtil.GetNull(string.Empty)),
				SQLHelper.MakeInParam("DeleteFlag", paper.DeleteFlag),
				SQLHelper.MakeInParam("PaperSN", paper.SN)
			};
            // result is the affected-row count that ExecuteNonQuery reports for the whole batch.
            int result = SQLHelper.ExecuteNonQuery(insertSql, insertParm);
            if (!string.IsNullOrEmpty(paper.Description))
            {
                // Unlike in AddPaper, the extra not in (...) skips courses that are already
                // linked, so repeated syncs of the same paper add no duplicate PaperCourse rows.
                // Links whose IDs are no longer in Description are not removed here.
                insertSql = "insert into PaperCourse (PaperID,CourseID) select paperID, courseID from paper,course where paperid=" + paper.PaperID
                    + " and courseid in (" + DALUtil.CheckIntArray(paper.Description) + ") and courseid not in (select courseid from papercourse where paperid="+paper.PaperID+")";
                SQLHelper.ExecuteNonQuery(insertSql);
            }
            return result > 0;
        }
        #endregion

		/// <summary>
		/// 检索试卷
		/// </summary>
		/// <param name="searchParams">检索参数</param>
		/// <returns></returns>
		public static List<Nature.Model.PAPER> SearchPapers(Dictionary<string, string> searchParams)
		{
			// Turns the searchParams entries into SQL conditions appended to strWhere, binding
			// values as parameters where the branch does so. Keys that match no branch are
			// ignored. Name, PaperName, CourseCode, CourseIDs, the time keys, BranchGroupID,
			// CreateID and author compare case-insensitively. AdminUserID, AuditState, state,
			// PaperType, Template and PaperDesignID must match exactly.
			List<Nature.Model.PAPER> Papers = new List<Nature.Model.PAPER>();
			string sql = String.Empty;
			string strWhere = String.Empty;
			// limit 0 means the SELECT has no top clause. start is never changed in this method,
			// so the paging subquery becomes select top 0 and excludes nothing.
			int limit = 0;
            // The course-code filter as a constant. It keeps papers with a PaperCourse link to any
            // course carrying the bound code.
            const string searchPaperCourse = " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (select courseid from course where coursecode=@coursecode) ) ";
			int start = 0;
			DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
			

			List<DbParameter> insertParms = new List<DbParameter>();
			
			foreach (KeyValuePair<string, string> pair in searchParams)
			{
				if ("Name".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "PaperName".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
				{
					if (!String.IsNullOrEmpty(pair.Value))
					{
						strWhere += " AND P.NAME like @strPaperName ";
                        // The value is wrapped in % on both sides, so "math" matches any name that
                        // contains math. A % or _ inside the value also acts as a LIKE wildcard.
                        insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + pair.Value + "%"));
					}
				}
				else if ("CourseCode".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
				{
					// CourseCode is added even when its value is empty. The bound code is then
					// empty and matches only a course whose code is the empty string.
					strWhere += searchPaperCourse;
					insertParms.Add(SQLHelper.MakeInParam("coursecode", pair.Value));
				}
                else if ("CourseIDs".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    // An empty value or "0" means no course filter. Otherwise a paper qualifies
                    // when it is linked to any of the listed course IDs.
                    if (!String.IsNullOrEmpty(pair.Value)&&!"0".Equals(pair.Value))
                    {
                        string courseIDs = pair.Value;
                        strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(courseIDs) + ") ) ";
                    }
                }
                else if ("StartTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "fromTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "from".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " AND p.Created >=@fromtime ";
                        // String.Format("{0:G}", ...) on a string argument returns the string
                        // unchanged, because strings ignore format specifiers. The raw text is
                        // bound, and the server converts it when it compares with p.Created.
                        insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", pair.Value)));
                    }
                }
                else if ("EndTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                   || "toTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                   || "to".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " AND p.Created <=@totime ";
                        // The upper bound is inclusive. A date-only value such as "2020-5-1"
                        // converts to midnight, so papers created later that same day fall
                        // outside.
                        insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", pair.Value)));
                    }
                }
				else if ("BranchGroupID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
				{
					if (!string.IsNullOrEmpty(pair.Value))
					{
						strWhere += " and P.BranchGroupID = @BranchGroupID ";
						// The branch ID is bound as the string value and compared to the numeric
						// column on the server.
						insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", pair.Value));
					}
				}
				else if ("CreateID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
				{
					if (!string.IsNullOrEmpty(pair.Value))
					{
						strWhere += " and P.CreateID=@createID";
						insertParms.Add(SQLHelper.MakeInParam("createID", pair.Value));
					}
				}
                else if ("author".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        // The author value is compared with both the user's name and usercode. top
                        // 1 picks a single user when several match, so the papers of the others
                        // are not listed.
                        strWhere += " and P.CreateID=(select top 1 userid from userinfo where name=@author or usercode=@author)";
                        insertParms.Add(SQLHelper.MakeInParam("author", pair.Value));
                    }
                }
				else if ("AdminUserID".Equals(pair.Key))
				{
                    // Collects the courses the user administers, both directly through
                    // CoursesUsers with AdminFlag=1 and through a group via GroupUser and
                    // CoursesGroups with AdminFlag=1. A link row whose courseid is -1 satisfies
                    // the join for every course c, so such a row makes all courses qualify.
                    string searchAdminUserCourse = "Select c.COURSEID from Course c, CoursesUsers cu where (c.Courseid = cu.Courseid or cu.courseid = -1) and AdminFlag = 1  and cu.UserID = @adminUserID" +
"  union  " +
"Select c.COURSEID from Course c, GroupUser gu,CoursesGroups cg where  ((c.Courseid = cg.Courseid or cg.courseid = -1) and gu.Groupid = cg.Groupid and cg.AdminFlag = 1 and gu.Userid = @adminUserID )";
					// A paper qualifies when any of its PaperCourse links points to one of those
					// administered courses.
					strWhere += " and  exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in ( " + searchAdminUserCourse+" ) ) ";
					insertParms.Add(SQLHelper.MakeInParam("adminUserID", pair.Value));
				}
				else if ("AuditState".Equals(pair.Key) || "state".Equals(pair.Key))
				{
					// AuditState and state share one condition. The value is bound as a string and
					// compared by equality.
					strWhere += " and P.AuditState=@auditState";
					insertParms.Add(SQLHelper.MakeInParam("auditState", pair.Value));
				}
                else if ("PaperType".Equals(pair.Key))
                {
                    string paperType = pair.Value;
                    // For "RandomTestStyleModel", or any value that "template" ends with (such as
                    // "template" itself), this adds a design-rule filter. It keeps designs with a
                    // positive papertype other than 4 and a non-empty rulesused, or papertype 3.
                    // Other values add nothing.
                    if ("RandomTestStyleModel".Equals(paperType)
                        || "template".EndsWith(paperType))
                    {
                        strWhere += " and ((D.papertype>0 and D.papertype<>4 and datalength(D.rulesused)  > 0 ) or D.paperType=3) ";
                    }
                }
                else if ("Template".Equals(pair.Key))
                {
                    // The Template key adds Template=1 whatever its value. The same key also
                    // selects HideFlag=2 after the loop.
                    strWhere += " and Template=1";
                }
				else if ("PaperDesignID".Equals(pair.Key))
				{
					// The value is converted to int before it is spliced in, so non-numeric text
					// throws FormatException before any SQL runs.
					strWhere += " and P.PaperDesignID=" + Convert.ToInt32(pair.Value);
				}
			}
			// Hide-flag precedence: Template wins over HideFlag. Without either key, only papers
			// with HideFlag 0 or NULL are listed.
			if (searchParams.ContainsKey("Template"))
			{
				strWhere += " and P.HideFlag=2 ";
			}
			else if (searchParams.ContainsKey("HideFlag"))
			{
				strWhere += " and P.HideFlag=@hideFlag";
				insertParms.Add(SQLHelper.MakeInParam("hideFlag", searchParams["HideFlag"]));
			}
			else
			{
				strWhere += " and isnull(P.HideFlag,0)=0 ";
			}
			if (searchParams.ContainsKey("limit"))
			{
				// Example: limit "20" produces "SELECT  top 20 ...". A non-numeric value throws.
				limit = Convert.ToInt32(searchParams["limit"]);
			}
			// The inner join drops papers whose design row is missing. The left join keeps designs
			// without a subject, and their SubjectName maps to "".
			sql = "SELECT " +(limit > 0 ? " top "+limit : " ") + " P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD ,P.Created,P.LastUpdated ,P.TotalScore,P.PassingScore,S.Name as SubjectName ,P.AuditState FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  left join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
			// strWhere appears twice, once in the paging subquery and once in the outer WHERE, so
			// both apply the same filter. Each parameter is bound once and referenced in both
			// places by name.
			sql += " WHERE P.DeleteFlag=0 and  P.PAPERID not in (select top " + start + " PAPERID from PAPER P WHERE  1=1  and P.DeleteFlag=0 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
			sql += " order by  P.PAPERID desc ";
            SQLHelper.Fill(dt, sql, insertParms.ToArray());
			foreach (DataRow dr in dt.Rows)
			{
				Nature.Model.PAPER paper = new Nature.Model.PAPER();
				paper.PaperID = Convert.ToInt32(dr["PaperID"]);
				paper.Name = DBUtil.DB2Value(dr["Name"], "").ToString();
				paper.DateUsed = DBUtil.DBDateTime2Null(dr["DateUsed"]);
                paper.Created = DBUtil.DBDateTime2Null(dr["Created"]);
                paper.LastUpdated = Convert.ToDateTime(dr["LastUpdated"]);
				paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
				paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                // Both scores default to 0 here, unlike the 100 and 60 that GetPaper(int) uses.
                paper.TotalScore = Convert.ToDecimal(DBUtil.DB2Value(dr["TotalScore"],0).ToString()) ;
                paper.PassingScore = Convert.ToDecimal(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
				paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();

				PAPERDESIGN pd = new PAPERDESIGN();
				pd.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                // The design's Score and PassingScore take the paper's TotalScore and PASSINGSCORE
                // columns of this row, not the PAPERDESIGN columns, and are parsed from their text
                // form.
                pd.Score = float.Parse(DBUtil.DB2Value(dr["TotalScore"], 0).ToString());
                pd.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
				// The subject carries only its ID and name. A design with no subject gives ID 0
				// and an empty name.
				int pid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));
				SUBJECT su = new SUBJECT();
				su.SubjectID = pid;
				su.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
				pd.Subject = su;
				paper.PaperDesign = pd;
				paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));
				Papers.Add(paper);
			}
			return Papers;
		}

		
        /// <summary>
        /// Lists papers that have a TestSetting row and a matching arrangement, and that have
        /// students recorded in teststudent_filed, which can live in another database named by the
        /// DBName_Filed setting. Filters come from dicPara as in SearchPapers. The course-admin
        /// condition and the teacher condition are kept aside and merged after the loop. Papers
        /// whose filed student count is 0 are dropped after the fetch, so no paging or count
        /// applies here.
        /// </summary>
        public static List<Model.PAPER> QueryFiledPaper(Dictionary<string, string> dicPara)
        {
            string strWhere = "";
            string subTeacherCondition = string.Empty;
            string courseIDWhere = string.Empty;
            string strSql = string.Empty;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            List<DbParameter> insertParms = new List<DbParameter>();
            foreach (KeyValuePair<string, string> pair in dicPara)
            {
                if ("Name".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase) 
                    || "PaperName".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND P.NAME like @strPaperName ";
                            insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + pair.Value + "%"));
                        }
                }
                else if ("fromTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "StartTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND p.Created >=@fromtime ";
                            insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("toTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                   || "EndTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND p.Created <=@totime ";
                            insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("BranchGroupID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " and P.BranchGroupID = @BranchGroupID ";
                            insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", pair.Value));
                        }
                }
                else if ("CourseIDs".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "CourseID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value) && !"0".Equals(pair.Value))
                        {
                            string courseIDs = pair.Value;
                            strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(courseIDs) + ") ) ";
                        }
                }
                else if ("AdminUserID".Equals(pair.Key))
                {
                        // The AdminUserID condition goes into courseIDWhere rather than straight
                        // into strWhere, so it can later be OR-ed with the teacher condition. Its
                        // courses come from View_AdminCourseUser.
                        courseIDWhere = " exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in ( select courseid from View_AdminCourseUser where userid=@adminUserID ) ) ";
                        insertParms.Add(SQLHelper.MakeInParam("adminUserID", pair.Value));
                }
                else if ("TeacherUserID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value)&&!"0".Equals(pair.Value))
                        {
                            // Convert.ToInt32 makes sure only digits reach the SQL text. The
                            // number is quoted and compared with teacheruserid.
                            subTeacherCondition = "  p.paperid in (select paperid from paperteacher where teacheruserid='" + Convert.ToInt32(pair.Value) + "') ";
                        }
                }
                else if ("CreateID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                }
                else if ("TestMode".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    string testMode = pair.Value;
                    if (!string.IsNullOrEmpty(testMode))
                    {
                        // A value with a dash is a range. Example: "1-9" adds " and ts.TestMode
                        // between 1 and 9". Any other value is a list such as "0,2", which goes
                        // through CheckIntArray into an in (...) clause.
                        if (testMode.Contains("-"))
                        {
                            string[] arr = testMode.Split(new char[] {'-'});
                            strWhere += string.Format(" and ts.TestMode between {0} and {1}",Convert.ToInt32(arr[0]),Convert.ToInt32(arr[1]))+"\n";
                        }else
                        {
                            strWhere += " and ts.TestMode in (" + DALUtil.CheckIntArray(testMode) + ")";
                        }
                    }
                }
                else if ("Category".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    string category = pair.Value;
                    if (!string.IsNullOrEmpty(category))
                    {
                        // Category follows the same range-or-list rule as TestMode, for example
                        // "3-5" becomes between 3 and 5.
                        if (category.Contains("-"))
                        {
                            string[] arr = category.Split(new char[] { '-' });
                            strWhere += string.Format(" and ts.Category between {0} and {1}", Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1])) + "\n";
                        }
                        else
                        {
                            strWhere += " and ts.Category in (" + DALUtil.CheckIntArray(category) + ")";
                        }
                    }
                }

            }
            // How the two access conditions combine: with both, a paper passes when either holds.
            // With one, only that one applies. With neither, no access condition is added.
            if (!string.IsNullOrEmpty(courseIDWhere) && !string.IsNullOrEmpty(subTeacherCondition))
            {
                strWhere += "and ("+courseIDWhere+" OR "+subTeacherCondition+")";
            }
            else if (!string.IsNullOrEmpty(subTeacherCondition))
            {
                strWhere += " and " + subTeacherCondition;
            }
            else if (!string.IsNullOrEmpty(courseIDWhere))
            {
                strWhere += " and "+courseIDWhere;
            }
            // With no "mode" key, only papers whose TestMode is 0 or more are listed. With a mode
            // key present the filter is skipped, whatever its value.
            bool filterTestMode=false;
            if (dicPara.ContainsKey("mode"))
            {
                if ("offline".Equals(dicPara["mode"]))
                {
                    filterTestMode=false;
                }
            }
            else
            {
                filterTestMode = true;
            }
            if (filterTestMode==true)
            {
                strWhere += " AND  ts.TestMode >=0 ";
            }
            // The inner join keeps only papers that have an arrangement. The top 1 subquery yields
            // one TestArrangeID per paper, so each paper joins a single arrangement row and
            // appears once.
            string strTestArrange = " inner join TestArrange ta on ta.PaperID=p.PaperID and ta.testarrangeId=(select top 1 TestArrangeID from testarrange where paperid=p.paperid order by ta.TestBeginTime) ";

            strSql = "SELECT  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD,p.Lastupdated  ,D.Score,D.PassingScore,S.Name as SubjectName  \n";
            // {0} is filled in below with the configured database name plus a dot, or with
            // nothing. This gives "name.dbo.teststudent_filed" or just "dbo.teststudent_filed", so
            // the count can read a table in another database.
            strSql += " ,(select Count(*) from {0}dbo.teststudent_filed stu2 where stu2.paperid=p.PaperID ) as StudentCount";
            strSql += " FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  inner join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
            strSql += " inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange;
            strSql += " WHERE  P.DeleteFlag=0 " + strWhere;
            strSql += " order by  P.PAPERID desc ";

            // An empty or missing setting leaves dbNameFiled empty, so the count reads from the
            // current database.
            string dbNameFiled = ConfigService.GetConfig("DBName_Filed");
            if (!string.IsNullOrEmpty(dbNameFiled))
            {
                dbNameFiled += ".";
            }

            // string.Format runs over the whole SQL text, so the text must contain no other
            // braces. The condition strings built above contain none.
            strSql = string.Format(strSql,dbNameFiled);
            
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();

            foreach (DataRow dr in dt.Rows)
            {
                // Rows whose count of filed students is 0 are skipped here rather than in SQL.
                if (Convert.ToInt32(DBUtil.DB2Value(dr["StudentCount"], 0)) != 0)
                {
                    Nature.Model.PAPER paper = new Nature.Model.PAPER();
                    paper.PaperID = Convert.ToInt32(dr["PaperID"]);
                    paper.Name = DBUtil.DB2Value(dr["Name"], "").ToString();
                    paper.DateUsed = DBUtil.DBDateTime2Null(dr["DateUsed"]);
                    paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                    paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                    paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();

                    PAPERDESIGN pd = new PAPERDESIGN();
                    pd.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                    // Score and PassingScore here come from the PAPERDESIGN columns D.Score and
                    // D.PassingScore.
                    pd.Score = float.Parse(DBUtil.DB2Value(dr["SCORE"], 0).ToString());
                    pd.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
                    paper.LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                    int pid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));
                    SUBJECT su = new SUBJECT();
                    su.SubjectID = pid;
                    su.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
                    pd.Subject = su;
                    paper.PaperDesign = pd;
                    lstPaper.Add(paper);
                }
            }
            return lstPaper;
        }
        /// <summary>
        /// 获取试卷
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="searchParam"></param>
        /// <returns></returns>
        [Obsolete]
        public static Dictionary<List<Nature.Model.PAPER>, int> QueryPaper(int start, int limit, Dictionary<string, string> searchParam)
        {
            // Older paged search: filters from searchParam, a page of papers, and the total count
            // from a second query with the same filters. Example: start 20 and limit 10 exclude
            // the first 20 IDs in descending order and take the next 10, that is rows 21 to 30.
            string strWhere = "";
            int intCount = 0;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();

            List<DbParameter> insertParms = new List<DbParameter>();
            foreach (KeyValuePair<string, string> pair in searchParam)
            {
                if ("Name".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!String.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " AND P.NAME like @strPaperName ";
                        insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + pair.Value + "%"));
                    }
                }
                else if ("CourseIDs".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!String.IsNullOrEmpty(pair.Value) && !"0".Equals(pair.Value))
                    {
                        string courseIDs = pair.Value;
                        strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(courseIDs) + ") ) ";
                    }
                }
                else if ("StartTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "fromTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!String.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " AND p.Created >=@fromtime ";
                        insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", pair.Value)));
                    }
                }
                else if ("EndTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                   || "toTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!String.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " AND p.Created <=@totime ";
                        insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", pair.Value)));
                    }
                }
                else if ("BranchGroupID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " and P.BranchGroupID = @BranchGroupID ";
                        insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", pair.Value));
                    }
                }
                else if ("CreateID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " and P.CreateID=@createID";
                        insertParms.Add(SQLHelper.MakeInParam("createID", pair.Value));
                    }
                }
                else if ("AdminUserID".Equals(pair.Key))
                {
                    string searchAdminUserCourse = "Select c.COURSEID from Course c, CoursesUsers cu where (c.Courseid = cu.Courseid or cu.courseid = -1) and AdminFlag = 1  and cu.UserID = @adminUserID" +
   "  union  " +
   "Select c.COURSEID from Course c, GroupUser gu,CoursesGroups cg where  ((c.Courseid = cg.Courseid or cg.courseid = -1) and gu.Groupid = cg.Groupid and cg.AdminFlag = 1 and gu.Userid = @adminUserID )";
                    strWhere += " and  exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in ( " + searchAdminUserCourse + " ) ) ";
                    insertParms.Add(SQLHelper.MakeInParam("adminUserID", pair.Value));
                }
                else if ("AuditState".Equals(pair.Key))
                {
                    strWhere += " and P.AuditState=@auditState";
                    insertParms.Add(SQLHelper.MakeInParam("auditState", pair.Value));
                }
                else if ("PaperType".Equals(pair.Key))
                {
                    string paperType = pair.Value;
                    if ("RandomTestStyleModel".Equals(paperType))
                    {
                        // Unlike the same key in SearchPapers, there is no papertype>0 test here,
                        // so a design with papertype 0 and rules also qualifies.
                        strWhere += " and ((D.papertype<>4 and datalength(D.rulesused)  > 0 ) or D.paperType=3) ";
                    }
                }
            }
            // Hidden papers are always excluded in this method. No key can list them.
            strWhere += " and isnull(P.HideFlag,0)=0 ";
            string strSql = "SELECT " + (limit > 0 ? " top " + limit : " ") + " P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD ,P.Created,P.Lastupdated ,D.Score,D.PassingScore,S.Name as SubjectName ,P.AuditState FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  left join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
            strSql += " WHERE P.DeleteFlag=0 and  P.PAPERID not in (select top " + start + " PAPERID from PAPER P WHERE  1=1  and P.DeleteFlag=0 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
            strSql += " order by  P.PAPERID desc ";
            // The count query uses the same strWhere and parameters, so the total matches the
            // filter of the page.
            string strSqlRowCount = "SELECT count(*) FROM PAPER P,PAPERDESIGN D ";
            strSqlRowCount += " WHERE  P.DeleteFlag=0 and P.PAPERDESIGNID=D.PAPERDESIGNID  " + strWhere;
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            intCount = Convert.ToInt32(SQLHelper.ExecuteScalar(strSqlRowCount, insertParms.ToArray()));
            List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
            // Page and total are returned as the single entry of a Dictionary. Callers read the
            // list from the key and the total from the value.
            Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();
            foreach (DataRow dr in dt.Rows)
            {
                Nature.Model.PAPER paper = new Nature.Model.PAPER();
                paper.PaperID = Convert.ToInt32(dr["PaperID"]);
                paper.Name = DBUtil.DB2Value(dr["Name"], "").ToString();
                paper.DateUsed = DBUtil.DBDateTime2Null(dr["DateUsed"]);
                paper.Created = DBUtil.DBDateTime2Null(dr["Created"]);
                paper.LastUpdated = Convert.ToDateTime(dr["LastUpdated"]);
                paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();

                PAPERDESIGN pd = new PAPERDESIGN();
                pd.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                pd.Score = float.Parse(DBUtil.DB2Value(dr["SCORE"], 0).ToString());
                pd.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
                int pid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));
                SUBJECT su = new SUBJECT();
                su.SubjectID = pid;
                su.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
                pd.Subject = su;
                paper.PaperDesign = pd;
                paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));
                lstPaper.Add(paper);
            }
            dicRetrun.Add(lstPaper, intCount);
            return dicRetrun;
        }

        /// <summary>
        /// 保存试卷中使用的题目
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="problemAndGroupIDs"></param>
        /// <returns></returns>
        public static bool SavePaperProblemIDs(int paperID, List<int> problemAndGroupIDs)
        {
            // Replaces the problem list used by a paper: one batch deletes the old
            // PaperProblemUsed rows and inserts one row per ID. Example: paperID 12 with [7, 9]
            // appends "values(12,7)" and "values(12,9)". An empty list only deletes. The method
            // returns true whatever the database reports.
            IDBHelper SQLHelper = DBUtil.GetInstance();
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("delete from PaperProblemUsed where paperID=@paperID");
            foreach (int problemAndGroupID in problemAndGroupIDs)
            {
                sbSql.AppendLine("insert into PaperProblemUsed (PaperID,ProblemID) values(" + String.Format("{0},{1}", paperID, problemAndGroupID) + ")");
            }
            SQLHelper.ExecuteNonQuery(sbSql.ToString(), SQLHelper.MakeInParam("paperID", paperID));
            return true;
        }

        /// <summary>
        /// Same replace-all as the list overload, with each problem's mark. Example: {7: 2.5} for
        /// paper 12 appends "values(12,7,2.5)". The numbers are formatted by String.Format with the
        /// current culture.
        /// </summary>
        public static bool SavePaperProblemIDs(int paperID, Dictionary<int,double> problemMarks)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine("delete from PaperProblemUsed where paperID=@paperID");
            foreach (KeyValuePair<int, double> pair in problemMarks)
            {
                sbSql.AppendLine("insert into PaperProblemUsed (PaperID,ProblemID,Mark) values(" + String.Format("{0},{1},{2}", paperID, pair.Key, pair.Value) + ")");
            }
            SQLHelper.ExecuteNonQuery(sbSql.ToString(), SQLHelper.MakeInParam("paperID", paperID));
            return true;
        }

        public static bool SavePaperMediaUsed(int paperID, List<string> list_media)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();
            StringBuilder sbSql = new StringBuilder();
            List<DbParameter> parms = new List<DbParameter>();
            parms.Add(SQLHelper.MakeInParam("paperID", paperID));
            sbSql.AppendLine("delete from PaperMediaUsed where paperID=@paperID");
            int index = 0;
            foreach (string media in list_media )
            {
                sbSql.AppendLine("insert into PaperMediaUsed (PaperID,MediaHash) values(@paperID,@media" + index + ")");
                parms.Add(SQLHelper.MakeInParam("media" + index, media));
                index++;
            }
            SQLHelper.ExecuteNonQuery(sbSql.ToString(), parms.ToArray());
            return true;
        }
        /// <summary>
        /// 保存试卷的属性
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="totalscore"></param>
        /// <param name="passingscore"></param>
        /// <param name="publishdate"></param>
        /// <param name="timeAllocated"></param>
        /// <param name="keywords"></param>
        /// <param name="description"></param>
        /// <param name="extProperties"></param>
        /// <returns></returns>
        public static bool SavePaperProperties(int paperID,string name,string password,decimal totalscore,decimal passingscore,DateTime publishdate,int timeAllocated,string keywords,string description,string extProperties)
        {
            // Updates the editable properties of a paper and copies the score and time settings to
            // its design in the same batch.
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // The literal text "null" counts as no properties, matching the normalisation in
            // GetPaper.
            if ("null".Equals(extProperties))
            {
                extProperties = "";
            }
            string updateSql = "UPDATE [PAPER] set name=@name,[pwd]=@pwd,totalscore=@totalscore,passingscore=@passingscore,[DATEUSED]=@publishdate " +
                " ,[TimeAllocated] = @timeAllocated,[KeyWords] = @keywords, ExtProperties = @extProperties,lastupdated=getdate()  where paperid = @paperid";
            // With empty extProperties, the UPDATE leaves the ExtProperties column out, so the
            // stored value is kept rather than cleared. SaveExtProperties with "" is the way to
            // clear it. The extProperties parameter is still bound below but unused.
            if (string.IsNullOrEmpty(extProperties))
            {
                updateSql = "UPDATE [PAPER] set name=@name,[pwd]=@pwd,totalscore=@totalscore,passingscore=@passingscore,[DATEUSED]=@publishdate " +
                " ,[TimeAllocated] = @timeAllocated,[KeyWords] = @keywords,lastupdated=getdate()  where paperid = @paperid";
            }
            // The same scores and time go to the PAPERDESIGN row this paper uses, which keeps the
            // D.Score and D.PassingScore read by the list queries in step. Every paper that shares
            // that design sees the new values.
            updateSql += "\nUPDATE [PAPERDESIGN] set score=@totalscore,passingscore=@passingscore,[TimeAllocated] = @timeAllocated where Paperdesignid=(select paperdesignid from paper where paperid=@paperid)";
            List<DbParameter> listPara = new List<DbParameter>();
            listPara.Add(SQLHelper.MakeInParam("paperid", paperID));
            listPara.Add(SQLHelper.MakeInParam("name", name));
            listPara.Add(SQLHelper.MakeInParam("pwd", password));
            listPara.Add(SQLHelper.MakeInParam("totalscore", totalscore));
            listPara.Add(SQLHelper.MakeInParam("passingscore", passingscore));
            listPara.Add(SQLHelper.MakeInParam("publishdate", publishdate));
            listPara.Add(SQLHelper.MakeInParam("timeAllocated", timeAllocated));
            listPara.Add(SQLHelper.MakeInParam("keywords", keywords));
            listPara.Add(SQLHelper.MakeInParam("extProperties", extProperties));
            return SQLHelper.ExecuteNonQuery(updateSql, listPara.ToArray()) > 0;
        }

        /// <summary>
        /// Writes the properties text as given and stamps lastupdated. A literal "null" is not
        /// normalised here, but GetPaper(int) turns it into "" when reading.
        /// </summary>
        public static bool SaveExtProperties(int paperID,string extProperties)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();
            string updateSql = "UPDATE [PAPER] set ExtProperties = @extProperties,lastupdated=getdate()  where paperid = @paperid";
            List<DbParameter> listPara = new List<DbParameter>();
            listPara.Add(SQLHelper.MakeInParam("paperid", paperID));
            listPara.Add(SQLHelper.MakeInParam("extProperties", extProperties));
            return SQLHelper.ExecuteNonQuery(updateSql, listPara.ToArray()) > 0;
        }

        /// <summary>
        /// Returns "" when the column is NULL. Unlike GetPaper(int), a stored literal "null" comes
        /// back unchanged.
        /// </summary>
        public static string GetExtProperties(int paperID)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();
            object extProperties = SQLHelper.ExecuteScalar("select ExtProperties from paper where paperid=@paperid", SQLHelper.MakeInParam("paperid", paperID));
            return DBUtil.DB2Value(extProperties, "").ToString();
        }

        /// <summary>
        /// 根据条件获取记分试卷，用于教师评分
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="dicPara"></param>
        /// <returns></returns>
        public static Dictionary<List<Nature.Model.PAPER>, int> QueryMarkedPaper(int start, int limit, Dictionary<string, string> dicPara)
        {
            // Lists papers that are ready for teacher marking, paged, with a total count. A paper
            // qualifies when its TestSetting TestMode is 0 or more and at least one student has
            // either committed or run out of time on the paper's latest arrangement. Filters come
            // from dicPara as in the other searches.
            string strWhere = "";
            string subTeacherCondition = string.Empty;
            string courseIDWhere = string.Empty;
            string strTestArrange = "";  //是否关联arrange表;
            int intCount = 0;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();

            List<DbParameter> insertParms = new List<DbParameter>();
            foreach (KeyValuePair<string, string> pair in dicPara)
            {
                if ("Name".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "PaperName".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND P.NAME like @strPaperName ";
                            insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + pair.Value + "%"));
                        }
                }
                else if ("StartTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND p.Created >=@fromtime ";
                            insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("EndTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND p.Created <=@totime ";
                            insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("BranchGroupID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " and P.BranchGroupID = @BranchGroupID ";
                            insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", pair.Value));
                        }
                }
                else if ("CourseIDs".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value) && !"0".Equals(pair.Value))
                        {
                            string courseIDs = pair.Value;
                            strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(courseIDs) + ") ) ";
                        }
                }
                else if ("TeacherUserID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value)&&!"0".Equals(pair.Value))
                        {
                            subTeacherCondition = "  p.paperid in (select paperid from paperteacher where teacheruserid='" + Convert.ToInt32(pair.Value) + "') ";
                        }
                }
                else if ("TestMode".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    string testMode = pair.Value;
                    if (!string.IsNullOrEmpty(testMode))
                    {
                        if (testMode.Contains("-"))
                        {
                            string[] arr = testMode.Split(new char[] { '-' });
                            strWhere += string.Format(" and ts.TestMode between {0} and {1}", Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1])) + "\n";
                        }
                        else
                        {
                            strWhere += " and ts.TestMode in (" + DALUtil.CheckIntArray(testMode) + ")";
                        }
                    }
                }

            }
            
            if (!string.IsNullOrEmpty(courseIDWhere) && !string.IsNullOrEmpty(subTeacherCondition))
            {
                strWhere += "and (" + courseIDWhere + " OR " + subTeacherCondition + ")";
            }
            else if (!string.IsNullOrEmpty(subTeacherCondition))
            {
                strWhere += " and " + subTeacherCondition;
            }
            else if (!string.IsNullOrEmpty(courseIDWhere))
            {
                strWhere += " and " + courseIDWhere;
            }
            // The deadline is begintime plus timeallocated plus addtime minutes, taken from the
            // joined arrangement ta. Example: begintime 9:00, timeallocated 60, addtime 10 gives
            // 10:10, so that student counts after 10:10 even without committing. commitstatus>0
            // counts at once.
            strWhere+=" AND  ts.TestMode >=0 AND exists (select * from teststudent stu where stu.paperid=p.PaperID and( dateadd(MINUTE,ta.timeallocated+ISNULL(ta.addtime,0),stu.begintime)<getdate() or stu.commitstatus>0 ))";
            // max(testarrangeid) joins the newest arrangement per paper, and its times are used in
            // the deadline test above.
            strTestArrange = " inner join TestArrange ta on ta.PaperID=p.PaperID and ta.testarrangeId=(select max(testarrangeid) from testarrange where paperid=p.paperid)";
            string strSql = "SELECT " + (limit > 0 ? " top " + limit : " ") + " P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD,p.Lastupdated  ,D.Score,D.PassingScore,S.Name as SubjectName  ";
            strSql += " FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  left join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
            strSql += " inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange;
            // The paging subquery repeats the TestSetting and arrangement joins because strWhere
            // refers to the aliases ts and ta.
            strSql += " WHERE  P.DeleteFlag=0 and  P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange + "  WHERE  1=1 and P.DeleteFlag=0 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
            strSql += " order by  P.PAPERID desc ";
            // The count query uses the same joins and strWhere, so its total matches the unpaged
            // result.
            string strSqlRowCount = "SELECT count(*) FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  left join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
            strSqlRowCount += " inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange;
            strSqlRowCount += " where 1=1 and P.DeleteFlag=0 " + strWhere;
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            intCount = Convert.ToInt32(SQLHelper.ExecuteScalar(strSqlRowCount, insertParms.ToArray()));
            List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
            Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();

            foreach (DataRow dr in dt.Rows)
            {
                Nature.Model.PAPER paper = new Nature.Model.PAPER();
                paper.PaperID = Convert.ToInt32(dr["PaperID"]);
                paper.Name = DBUtil.DB2Value(dr["Name"], "").ToString();
                paper.DateUsed = DBUtil.DBDateTime2Null(dr["DateUsed"]);
                paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();

                PAPERDESIGN pd = new PAPERDESIGN();
                pd.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                pd.Score = float.Parse(DBUtil.DB2Value(dr["SCORE"], 0).ToString());
                pd.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
                paper.LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                int pid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));
                SUBJECT su = new SUBJECT();
                su.SubjectID = pid;
                su.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
                pd.Subject = su;
                paper.PaperDesign = pd;
                lstPaper.Add(paper);
            }
            dicRetrun.Add(lstPaper, intCount);
            return dicRetrun;
        }
        /// <summary>
        /// 根据Dictionary参数过虑试卷
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="dicPara"></param>
        /// <returns></returns>
        public static Dictionary<List<Nature.Model.PAPER>, int> QueryScoredPaper(int start, int limit, Dictionary<string, string> dicPara)
        {
            // Lists papers for score review, paged when limit is positive. Without a "mode" key it
            // requires TestMode 0 or more and at least one committed student. Filters, the
            // admin-course condition and the teacher condition work as in QueryFiledPaper. Each
            // paper joins one arrangement chosen by a top 1 subquery.
            string strWhere = "";
            string subTeacherCondition = string.Empty;
            string courseIDWhere = string.Empty;
            string strTestArrange = "";  //是否关联arrange表;
            int intCount = 0;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();

            List<DbParameter> insertParms = new List<DbParameter>();
            foreach (KeyValuePair<string, string> pair in dicPara)
            {
                if ("Name".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "PaperName".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND P.NAME like @strPaperName ";
                            insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + pair.Value + "%"));
                        }
                }
                else if ("fromTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "StartTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND p.Created >=@fromtime ";
                            insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("toTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                   || "EndTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND p.Created <=@totime ";
                            insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("BranchGroupID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " and P.BranchGroupID = @BranchGroupID ";
                            insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", pair.Value));
                        }
                }
                else if ("CourseIDs".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase) 
                    || "CourseID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value) && !"0".Equals(pair.Value))
                        {
                            string courseIDs = pair.Value;
                            strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(courseIDs) + ") ) ";
                        }
                }
                else if ("AdminUserID".Equals(pair.Key))
                {
                        courseIDWhere = " exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in ( select courseid from View_AdminCourseUser where userid=@adminUserID ) ) ";
                        insertParms.Add(SQLHelper.MakeInParam("adminUserID", pair.Value));
                }
                else if ("TeacherUserID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value)&&!"0".Equals(pair.Value))
                        {
                            subTeacherCondition = "  p.paperid in (select paperid from paperteacher where teacheruserid='" + Convert.ToInt32(pair.Value) + "') ";
                        }
                }
                else if ("CreateID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                }
                else if ("TestMode".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    string testMode = pair.Value;
                    if (!string.IsNullOrEmpty(testMode))
                    {
                        if (testMode.Contains("-"))
                        {
                            string[] arr = testMode.Split(new char[] { '-' });
                            strWhere += string.Format(" and ts.TestMode between {0} and {1}", Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1])) + "\n";
                        }
                        else
                        {
                            strWhere += " and ts.TestMode in (" + DALUtil.CheckIntArray(testMode) + ")";
                        }
                    }
                }
                else if ("Category".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    string category = pair.Value;
                    if (!string.IsNullOrEmpty(category))
                    {
                        if (category.Contains("-"))
                        {
                            string[] arr = category.Split(new char[] { '-' });
                            strWhere += string.Format(" and ts.Category between {0} and {1}", Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1])) + "\n";
                        }
                        else
                        {
                            strWhere += " and ts.Category in (" + DALUtil.CheckIntArray(category) + ")";
                        }
                    }
                }

            }
            if (!string.IsNullOrEmpty(courseIDWhere) && !string.IsNullOrEmpty(subTeacherCondition))
            {
                strWhere += "and (" + courseIDWhere + " OR " + subTeacherCondition + ")";
            }
            else if (!string.IsNullOrEmpty(subTeacherCondition))
            {
                strWhere += " and " + subTeacherCondition;
            }
            else if (!string.IsNullOrEmpty(courseIDWhere))
            {
                strWhere += " and " + courseIDWhere;
            }
            bool filterTestMode = false;
            // With no mode key the filter below applies. With a mode key present it is skipped,
            // whatever the value.
            if (dicPara.ContainsKey("mode"))
            {
                if ("offline".Equals(dicPara["mode"]))
                {
                    filterTestMode = false;
                }
            }
            else
            {
                filterTestMode = true;
            }
            if (filterTestMode == true)
            {
                // A paper qualifies only when some teststudent row for it has commitStatus above
                // 0.
                strWhere += " AND  ts.TestMode >=0  AND exists (select * from teststudent stu2 where stu2.paperid=p.PaperID and stu2.commitStatus>0 )";
            }
            strTestArrange = " inner join TestArrange ta on ta.PaperID=p.PaperID and ta.testarrangeId=(select top 1 TestArrangeID from testarrange where paperid=p.paperid order by ta.TestBeginTime) ";
            string strSql = "SELECT " + (limit > 0 ? " top " + limit : " ") + " P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD,p.Lastupdated  ,D.Score,D.PassingScore,S.Name as SubjectName  \n";
            strSql += " FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  inner join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
            strSql += " inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange;
            strSql += " WHERE  P.DeleteFlag=0 " + strWhere;
            // The paging exclusion is added only when limit is positive. With limit 0 or less, the
            // whole matching list is returned and start is ignored.
            if (limit > 0)
            {
                strSql += " and P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange + "  WHERE  1=1 and P.DeleteFlag=0 " + strWhere + " order by  P.PAPERID desc ) ";
            }
            strSql += " order by  P.PAPERID desc ";
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            if (limit > 0)
            {
                string strSqlRowCount = "SELECT count(*) FROM PAPER P inner join  PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID  left join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
                strSqlRowCount += " inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange;
                strSqlRowCount += " where 1=1 and P.DeleteFlag=0 " + strWhere;
                intCount = Convert.ToInt32(SQLHelper.ExecuteScalar(strSqlRowCount, insertParms.ToArray()));
            }
            else
            {
                // Without paging, the count is simply the number of rows fetched, so no second
                // query runs.
                intCount = dt.Rows.Count;

            }
            List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
            Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();

            foreach (DataRow dr in dt.Rows)
            {
                Nature.Model.PAPER paper = new Nature.Model.PAPER();
                paper.PaperID = Convert.ToInt32(dr["PaperID"]);
                paper.Name = DBUtil.DB2Value(dr["Name"], "").ToString();
                paper.DateUsed = DBUtil.DBDateTime2Null(dr["DateUsed"]);
                paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();

                PAPERDESIGN pd = new PAPERDESIGN();
                pd.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                pd.Score = float.Parse(DBUtil.DB2Value(dr["SCORE"], 0).ToString());
                pd.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
                paper.LastUpdated = Convert.ToDateTime(dr["LASTUPDATED"]);
                int pid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));
                SUBJECT su = new SUBJECT();
                su.SubjectID = pid;
                su.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
                pd.Subject = su;
                paper.PaperDesign = pd;
                lstPaper.Add(paper);
            }
            dicRetrun.Add(lstPaper, intCount);
            return dicRetrun;
        }

        /// <summary>
        /// 根据试卷ID获取试卷名称
        /// </summary>
        /// <returns></returns>
        public static string GetPaperName(int paperID)
        {
            
            // Reads one name scalar. The paper must exist, because ToString() is called on the
            // result directly.
            IDBHelper SQLHelper =DBUtil.GetInstance();
            object name = SQLHelper.ExecuteScalar("select name from paper where paperid=@paperid",SQLHelper.MakeInParam("paperid",paperID));
            return name.ToString();
        }
		/// <summary>
		/// 根据试卷ID删除试卷
		/// </summary>
		/// <returns></returns>
		public static bool DelPaper(int paperID,bool physicalDelete)
		{
            // Deletes a paper either fully or by flag. Any exception is logged with message and
            // stack trace and then thrown again, so callers still see the failure.
            try
            {
                if (physicalDelete)
                {
                    // A full delete is left to the stored procedure sp_drop_paper. The result is
                    // true when ExecuteProcedure returns a positive number.
                    string procName = "sp_drop_paper";
                    IDBHelper SQLHelper = DBUtil.GetInstance();
                    DbParameter paramPaperID = SQLHelper.MakeInParam("paperid", paperID);
                    return SQLHelper.ExecuteProcedure(procName,paramPaperID) > 0;
                }
                else
                {
                    // A soft delete keeps the row and only sets DeleteFlag=1. The queries here
                    // that test DeleteFlag=0 then skip the paper.
                    string sqlUpdate = " update PAPER set DeleteFlag=1 where PAPERID=@paperid ";
                    IDBHelper SQLHelper = DBUtil.GetInstance();
                    DbParameter paramPaperID = SQLHelper.MakeInParam("paperid", paperID);
                    return SQLHelper.ExecuteNonQuery(sqlUpdate, paramPaperID) > 0; 
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "PaperService_DelPaper", ex.Message + "\n" + ex.StackTrace);
                throw ex;
            }

		}

        public static bool DelPaper(int paperID)
        {
            // The single-argument form always does the soft delete.
            return DelPaper(paperID, false);
        }
		/// <summary>
		/// 修改试卷
		/// </summary>
		/// <param name="paper"></param>
		/// <returns></returns>
		public static bool ModifyPaper(Nature.Model.PAPER paper)
		{
			string sql = "";
				// Overwrites problems, dates, name, password, scores, time and description, and
				// stamps LASTUPDATED. Unlike SavePaperProperties it does not touch PAPERDESIGN, so
				// the design's Score and PassingScore keep their old values.
				sql = "update PAPER set PROBLEMS=@PROBLEMS,DATEUSED=@DATEUSED,NAME=@NAME,PWD=@PWD,TOTALSCORE=@totalScore,PASSINGSCORE=@passingScore,TimeAllocated=@timeAllocated,description=@description,LASTUPDATED=getdate() where PAPERID = @PAPERID";
            IDBHelper SQLHelper = DBUtil.GetInstance();
			// Description is written too, but PaperCourse is not rebuilt from it here.
			DbParameter[] parms = new DbParameter[] {
				SQLHelper.MakeInParam("PAPERID", paper.PaperID),
				SQLHelper.MakeInParam("PROBLEMS", DBUtil.GetNull(paper.Problems)),
				SQLHelper.MakeInParam("DATEUSED", DBUtil.GetNull(paper.DateUsed)),
				SQLHelper.MakeInParam("NAME", DBUtil.GetNull(paper.Name)),
				SQLHelper.MakeInParam("PWD", DBUtil.GetNull(paper.Pwd)),
				SQLHelper.MakeInParam("totalScore", paper.TotalScore),
				SQLHelper.MakeInParam("passingScore", paper.PassingScore),
				SQLHelper.MakeInParam("timeAllocated", paper.TimeAllocated),
                SQLHelper.MakeInParam("description", DBUtil.GetNull(paper.Description)),
			};
            if (SQLHelper.ExecuteNonQuery(sql, parms) > 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// 修改审核状态
		/// </summary>
		/// <param name="paperID"></param>
		/// <param name="auditstate"></param>
		/// <returns></returns>
		public static bool ModifyPaperAuditState(int paperID, int auditstate)
		{
			// Sets the audit state and stamps LASTUPDATED. Returns true when a row with that ID
			// was updated.
			string sql = "update paper set auditstate=@auditstate,LASTUPDATED=getdate()  where PAPERID = @PAPERID";
            IDBHelper SQLHelper = DBUtil.GetInstance();
			DbParameter[] parms = new DbParameter[] {
				SQLHelper.MakeInParam("PAPERID", paperID),
				SQLHelper.MakeInParam("auditstate", auditstate)
			};
            if (SQLHelper.ExecuteNonQuery(sql, parms) > 0)
				return true;
			else
				return false;
		}
        /// <summary>
        /// 获取试卷
        /// </summary>
        /// <param name="paperSubject"></param>
        /// <param name="paperCourse"></param>
        /// <param name="fromTime"></param>
        /// <param name="toTime"></param>
        /// <param name="paperName"></param>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
		public static Dictionary<List<Nature.Model.PAPER>, int> QueryPaper(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit)
		{
			// Older paged search by subject, courses, use date and name. The result's designs are
			// loaded in one call after the page is fetched.
			string strWhere = "";
			string strSql = "";
			string strSqlCount = "";
			int intCount = 0;
			DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
			IDBHelper SQLHelperCount = DBUtil.GetInstance();

			List<DbParameter> insertParms = new List<DbParameter>();

			if (!string.IsNullOrEmpty(paperName))
			{
				strWhere += " AND P.NAME like @strPaperName ";
				insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
			}
			// "0" or an empty value means any subject. A non-numeric value throws at
			// Convert.ToInt32.
			if (paperSubject != "0" && !string.IsNullOrEmpty(paperSubject))
			{
				strWhere += "  AND SUBJECTID=@subjectid ";
				insertParms.Add(SQLHelper.MakeInParam("subjectid", Convert.ToInt32(paperSubject)));
			}
			if (paperCourse != "0" && !string.IsNullOrEmpty(paperCourse))
			{
				// A debug log entry is written each time the course filter is used.
				Logger.Log(Logger.LEVEL.DEBUG, "代码调整标记QueryPaper", "调整PaperCourse过滤方式");
				strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(paperCourse) + ") ) ";
			}
			if (!string.IsNullOrEmpty(fromTime))
			{
				strWhere += " AND P.DATEUSED >=@fromtime ";
				insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", fromTime)));
			}
			if (!string.IsNullOrEmpty(toTime))
			{
				strWhere += " AND P.DATEUSED <=@totime ";
				insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", toTime)));
			}
			// Without filters the paging subquery needs no WHERE, so a separate, simpler pair of
			// statements is used.
			if (!string.IsNullOrEmpty(strWhere))
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD FROM PAPER P,PAPERDESIGN D";
				// start and limit are ints spliced into top. Example: start 40 and limit 20 give
				// rows 41 to 60 by descending PAPERID.
				strSql += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID  and P.PAPERID not in (select top " + start + " PAPERID from PAPER P WHERE  1=1 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
				strSql += " order by  P.PAPERID desc ";
				strSqlCount = "SELECT count(*) FROM PAPER P,PAPERDESIGN D ";
				strSqlCount += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID " + strWhere;
				SQLHelper.Fill(dt, strSql, insertParms.ToArray());
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount, insertParms.ToArray()));
			}
			else
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD FROM PAPER P,PAPERDESIGN D";
				strSql += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID  and P.PAPERID not in (select top " + start + " PAPERID from PAPER P order by  P.PAPERID desc ) ";
				strSql += " order by  P.PAPERID desc ";
				strSqlCount = "SELECT count(*) FROM PAPER P,PAPERDESIGN D ";
				strSqlCount += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID ";
				SQLHelper.Fill(dt, strSql);
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount));
			}
			List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
			Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();

			// The ID list starts with "0" so it is never empty. Rows with designs 4 and 9 give
			// "0,4,9".
			string paperDesignIDs = "0";
			foreach (DataRow dr in dt.Rows)
			{
				paperDesignIDs += "," + Convert.ToInt32(dr["PaperDesignID"]);
			}
			// All designs of the page are loaded in one call instead of one query per row.
			Dictionary<int, PAPERDESIGN> ht = PAPERDESIGNService.GetPaperDesignsByIDs(paperDesignIDs, false);

			foreach (DataRow dr in dt.Rows)
			{
				Nature.Model.PAPER paper = new Nature.Model.PAPER();
				paper.PaperID = Convert.ToInt32(dr[0]);
				paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
				paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
				paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
				paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
				// Every design ID on the page must come back from GetPaperDesignsByIDs, or the
				// dictionary lookup throws KeyNotFoundException.
				paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
				paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
				lstPaper.Add(paper);
			}
			dicRetrun.Add(lstPaper, intCount);
			return dicRetrun;
		}

        /// <summary>
        /// 根据考试相关参数获取试卷
        /// </summary>
        /// <param name="searchParam">查询参数，为了和其它的查询兼容，仅取用以下参数：<br/>PaperName，CourseIDs，Author,StartTime,EndTime，AdminUserID,CreateID，BranchGroupID</param>
        /// <returns></returns>
        public static Dictionary<List<Nature.Model.PAPER>, int> QueryExamPaper(int start, int limit, Dictionary<string, string> searchParam)
        {
            // Lists papers that have arrangements, ordered by the begin time of each paper's
            // newest arrangement. Per the summary, only some searchParam keys are used. The
            // category key chooses the kind of test by TestMode or Category. The count in the
            // result is the size of the returned page, not a total over all pages.
            string strWhere = "";
            string strSql = "";
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();

            List<DbParameter> insertParms = new List<DbParameter>();
            foreach (KeyValuePair<string, string> pair in searchParam)
            {
                if ("PaperName".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase) 
                    || "Name".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND P.NAME like @strPaperName ";
                            insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + pair.Value + "%"));
                        }
                }
                else if ("CourseID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase)
                    || "CourseIDs".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!String.IsNullOrEmpty(pair.Value) && !"0".Equals(pair.Value))
                        {
                            strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(pair.Value) + ") ) ";
                        }
                }
                else if ("StartTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            // The time filters work on the arrangement's begin and end times, not
                            // on the paper's Created date as in SearchPapers.
                            strWhere += " AND ta.TestBeginTime >=@fromtime ";
                            insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("EndTime".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " AND ta.TestEndTime <=@totime ";
                            insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", pair.Value)));
                        }
                }
                else if ("Author".Equals(pair.Key))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            // The author is matched by exact name. The subquery must yield one
                            // user, because it is compared with = to CreateID.
                            strWhere += " and P.CreateID=(select UserID from Userinfo where name=@authorUserName)";
                            insertParms.Add(SQLHelper.MakeInParam("authorUserName", pair.Value));
                        }
                }
                else if ("AdminUserID".Equals(pair.Key))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            // Unlike the admin subquery in SearchPapers, there is no courseid = -1
                            // alternative here, so only courses linked directly count.
                            string searchAdminUserCourse = "Select c.COURSEID from Course c, CoursesUsers cu where (c.Courseid = cu.Courseid ) and AdminFlag = 1  and cu.UserID = @adminUserID" +
                           "  union  " +
                           "Select c.COURSEID from Course c, GroupUser gu,CoursesGroups cg where  ((c.Courseid = cg.Courseid ) and gu.Groupid = cg.Groupid and cg.AdminFlag = 1 and gu.Userid = @adminUserID )";
                            strWhere += " and  exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in ( " + searchAdminUserCourse + " ) ) ";
                            insertParms.Add(SQLHelper.MakeInParam("adminUserID", pair.Value));
                        }
                }
                else if ("CreateID".Equals(pair.Key))
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                    {
                        strWhere += " and P.CreateID=@createID";
                        insertParms.Add(SQLHelper.MakeInParam("createID", pair.Value));
                    }
                }
                else if ("BranchGroupID".Equals(pair.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                        if (!string.IsNullOrEmpty(pair.Value))
                        {
                            strWhere += " and P.BranchGroupID = @BranchGroupID ";
                            insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", pair.Value));
                        }
                }
            }

            // A missing category counts as 0, which keeps TestMode from 0 to 9.
            // TestSetting.MODE_TASK selects TestMode -1, TestSetting.MODE_QUESTIONNAIRE selects
            // TestMode -2, and -100 selects Category -100. Any other value adds no mode condition.
            int category = 0;
            if (searchParam.ContainsKey("category"))
            {
                category = Convert.ToInt32(searchParam["category"]);
            }
            if (category == 0)
            {
                strWhere += " and (ts.TestMode>=0 and ts.TestMode<10)";
            }
            else if (category == TestSetting.MODE_TASK) {
                strWhere += " and (ts.TestMode=-1)";
            }
            else if (category == TestSetting.MODE_QUESTIONNAIRE) {
                strWhere += " and (ts.TestMode=-2)";
            }
            else if (category == -100)
            {
                strWhere += " and (ts.Category=-100)";
            }
            // max(testarrangeid) joins the newest arrangement per paper. Its TestBeginTime sets
            // the order of the list.
            string strTestArrange = " inner join TestArrange ta on ta.PaperID=p.PaperID and ta.testarrangeId=(select max(testarrangeid) from testarrange where paperid=p.paperid)";
            strSql = "SELECT " + (limit > 0 ? "top " + limit : "") + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD ,P.Created,P.LastUpdated ";
            strSql += " ,D.Score,D.PassingScore,S.Name as SubjectName ";
            strSql += " FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
            strSql += " left join  SUBJECT S on S.SUBJECTID=D.SUBJECTID ";
            strSql += " inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange;
            strSql += " WHERE  1=1  and P.DeleteFlag=0 ";
            // Paging is added only when start is positive. The subquery orders by TestBeginTime
            // desc, like the outer query, so the excluded rows are the preceding pages.
            if (start > 0)
            {
                strSql += " and P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P  inner join TestSetting ts on ts.PaperID=P.PaperID " + strTestArrange + " WHERE  1=1  and P.DeleteFlag=0 " + strWhere + " order by ta.TestBeginTime desc ) ";
            }
            strSql += strWhere;
            strSql += " order by  ta.TestBeginTime desc ";
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();

            Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();
            foreach (DataRow dr in dt.Rows)
            {
                Nature.Model.PAPER paper = new Nature.Model.PAPER();
                paper.PaperID = Convert.ToInt32(dr["PaperID"]);
                paper.Name = DBUtil.DB2Value(dr["Name"], "").ToString();
                paper.DateUsed = DBUtil.DBDateTime2Null(dr["DateUsed"]);
                paper.Created = DBUtil.DBDateTime2Null(dr["Created"]);
                paper.LastUpdated = Convert.ToDateTime(dr["LastUpdated"]);
                paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 0));
                paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();

                PAPERDESIGN pd = new PAPERDESIGN();
                pd.PaperDesignID = Convert.ToInt32(dr["PAPERDESIGNID"]);
                pd.Score = float.Parse(DBUtil.DB2Value(dr["SCORE"], 0).ToString());
                pd.PassingScore = float.Parse(DBUtil.DB2Value(dr["PASSINGSCORE"], 0).ToString());
                int pid = Convert.ToInt32(DBUtil.DB2Value(dr["SUBJECTID"], 0));
                SUBJECT su = new SUBJECT();
                su.SubjectID = pid;
                su.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
                pd.Subject = su;
                paper.PaperDesign = pd;

                lstPaper.Add(paper);
            }
            // The value is lstPaper.Count, the number of rows on this page, not the total over all
            // pages.
            dicRetrun.Add(lstPaper, lstPaper.Count);
            return dicRetrun;
        }

        /// <summary>
        /// 保存试卷批阅限制
        /// </summary>
        /// <param name="fixedProblemTime"></param>
        /// <param name="autoChangeProblem"></param>
        /// <param name="paperid"></param>
        /// <param name="limitTimes"></param>
        /// <returns></returns>
        public static bool SaveLimitSetting(int fixedProblemTime,int autoChangeProblem,int paperid,string limitTimes)
        {
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // Saves the per-problem time settings. The limitTimes text is written into the
            // problems column, replacing what it held, and fixedTime and autochange take the given
            // ints.
            string strSql = "update paper set problems=@problems, fixedTime=@fixedTime,autochange=@autochange where paperid=@paperid ";
            DbParameter[] parms = new DbParameter[] {
                SQLHelper.MakeInParam("problems", limitTimes),
                SQLHelper.MakeInParam("fixedTime", fixedProblemTime),
                SQLHelper.MakeInParam("autochange", autoChangeProblem),
                SQLHelper.MakeInParam("paperid", paperid)
            };
            if (SQLHelper.ExecuteNonQuery(strSql, parms) > 0)
                return true;
            else
                return false;
        }

/// <summary>
/// 试卷批阅
/// </summary>
/// <param name="start"></param>
/// <param name="limit"></param>
/// <param name="searchPara"></param>
/// <param name="teacherUserID">主管人Id</param>
/// <returns></returns>
        public static Dictionary<List<Nature.Model.PAPER>, int> SearchScorePaperCALMEVO(int start, int limit, Dictionary<string, string> searchPara,int teacherUserID)
        {
            // Lists papers for marking, paged by the newest arrangement's begin time, for the
            // teacher given by teacherUserID. Only papers that some student has logged in to
            // count. Users without the Admin role see only papers allowed by their rights items.
            // searchPara keys must match exactly: paperName, subjectID, fromTime, toTime,
            // courseIDs.
            var strWhere = string.Empty;
            var strSqlCount = string.Empty;
            var dt = new DataTable();
            var SQLHelper = DBUtil.GetInstance();
            var insertParms = new List<DbParameter>();
            // Base condition: at least one teststudent row for the paper with logintimes above 0.
            strWhere += " AND ( exists (select paperid from teststudent where paperid=p.paperid and logintimes>0)   )";
            var intCount = 0;
            // A missing key gives its default: "" for the name and the times, "0" for the subject.
            var paperName = searchPara.ContainsKey("paperName") ? searchPara["paperName"] : "";
            var subjectID = searchPara.ContainsKey("subjectID") ? searchPara["subjectID"] : "0";
            if (!string.IsNullOrEmpty(paperName))
            {
                strWhere += " AND   P.NAME like @strPaperName ";
                insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
            }
            
            if (subjectID != "0" && !string.IsNullOrEmpty(subjectID))
            {
                strWhere += " AND D.SUBJECTID=@subjectid ";
                insertParms.Add(SQLHelper.MakeInParam("subjectID", subjectID));
            }
            var fromTime = searchPara.ContainsKey("fromTime") ? searchPara["fromTime"] : "";
            var toTime = searchPara.ContainsKey("toTime") ? searchPara["toTime"] : "";
            if (!string.IsNullOrEmpty(fromTime))
            {
                strWhere += " AND ta.testbegintime >=@fromtime";
                insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", fromTime)));
            }
            if (!string.IsNullOrEmpty(toTime))
            {
                strWhere += " AND ta.testendtime <=@totime";
                insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", toTime)));
            }
            string strcourseIDWhere = string.Empty;
            var courseIDs = searchPara.ContainsKey("courseIDs") ? searchPara["courseIDs"] : "";
            if (!string.IsNullOrEmpty(courseIDs))
            {
                // A paper passes when it is linked to any of the listed courses.
                strWhere +=" and paperid in (select paperid from PaperCourse where courseID in (" +DALUtil.CheckIntArray(courseIDs) +"))";
            }
            /*教师过滤*/
            if (!USERROLEService.GetRoles(teacherUserID).Contains((int)ROLEINFO.ROLE.Admin))
            {
                //老师且不是超管，只能看出让他有批阅权限的班级考试的批阅或课程下的批阅或他创建的批阅
                List<int> rights = RightItemService.GetRights(teacherUserID);
                // Reached only for users without the Admin role. Admins see every paper that
                // matches the other filters.
                strcourseIDWhere = string.Empty;
                var strIsCreateIdWhere = string.Empty;
                var sqlTeacherWhere = string.Empty;
                // Right item 1 allows papers taken by a student who shares any group with the
                // teacher.
                if (rights.Contains(1))
                {
                    sqlTeacherWhere =
                        " p.paperid in (select PAPERID from TESTSTUDENT ts" +
Environment.NewLine +
"inner join GroupUser gu on ts.StudentUserID = gu.UserID" +
Environment.NewLine +
                          "and gu.GroupID in (select GroupID from GroupUser where UserID = " + teacherUserID + "))";
                }
                // courses come from the teacher's own course assignments. An empty list matches
                // no paper.
                if(rights.Contains(70))
                {
                    List<int> courses = CoursesUserService.GetCoursesByuserID(teacherUserID);
                    strcourseIDWhere = courses.Count > 0 ? " p.paperid in (select paperid from PaperCourse where courseID in (" + Nature.Common.Util.Join(courses) + "))" : " 1=0 ";
                    if (string.IsNullOrEmpty(sqlTeacherWhere))
                    {
                        sqlTeacherWhere += (strcourseIDWhere);
                    }
                    else
                    {
                        sqlTeacherWhere += " OR " + (strcourseIDWhere);
                    }
                }
                // Right item 74 allows papers assigned to this teacher in paperTeacher.
                // teacherUserID is an int, so only digits are spliced in.
                if (rights.Contains(74)){
                    strIsCreateIdWhere = "p.paperID in (select paperid from paperTeacher where TeacherUserID=" +
                                         teacherUserID + ")";

                    if (string.IsNullOrEmpty(sqlTeacherWhere))
                    {
                        sqlTeacherWhere += (strIsCreateIdWhere);
                    }
                    else
                    {
                        sqlTeacherWhere += " OR " + (strIsCreateIdWhere);
                    }
                }

                // The allowed sets are OR-ed inside one AND (...) clause. If the teacher holds
                // none of items 1, 70 and 74, nothing is appended.
                if (!string.IsNullOrEmpty(sqlTeacherWhere))
                {
                    sqlTeacherWhere = " AND (" + sqlTeacherWhere + ")";
                    strWhere = strWhere + sqlTeacherWhere;
                }
             }
            var strSql = string.Empty;
            var strTestArrange = string.Empty;
            var strOrderBy = string.Empty;
            // The newest arrangement per paper, by max(testarrangeid), supplies the begin and end
            // times for the filter, the order and the output.
            strTestArrange = " inner join TestArrange ta on ta.PaperID=p.PaperID and ta.testarrangeId=(select max(testarrangeid) from testarrange where paperid=p.paperid)";
            strOrderBy = " order by ta.testbegintime desc";
            // limit is used as is, so limit 0 produces top 0 and returns no rows.
            strSql = "SELECT top " + limit +
                     "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.AuditState,P.PWD,ta.testbegintime,ta.testendtime,d.PaperDesignID,d.subjectid,d.SCORE,s.Name as SubjectName FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID left join SUBJECT s on s.subjectid=d.subjectid";
              
            strSql += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
            strSql += strTestArrange;
            // The exclusion subquery repeats the joins and the ordering so it skips exactly the
            // rows of the earlier pages.
            strSql += " WHERE P.PAPERID not in (select top " + start +
                     " P.PAPERID from PAPER P left join TestSetting ts on P.PAPERID = ts.PAPERID " +
                     strTestArrange +
                     " WHERE  1=1 " + strWhere + " " +
                     strOrderBy +
                     " ) " + strWhere;
            strSql += strOrderBy;
            strSqlCount = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
            strSqlCount += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
            strSqlCount += strTestArrange;
            strSqlCount += " WHERE  1=1 " + strWhere;
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            intCount = Convert.ToInt32(SQLHelper.ExecuteScalar(strSqlCount, insertParms.ToArray()));
            var dicRetrun = new Dictionary<List<Model.PAPER>, int>();
            var lstPaper = new List<Model.PAPER>();
            foreach (DataRow dr in dt.Rows)
            {
                var paper = new Nature.Model.PAPER();
                paper.PaperID = Convert.ToInt32(dr[0]);
                paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
                paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
                paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
                paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
                paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
                PAPERDESIGN paperDesign = new PAPERDESIGN();
                // The design gets ID, score and subject from this row. Its PassingScore is not
                // selected here and keeps its default.
                paperDesign.PaperDesignID = Convert.ToInt32(DBUtil.DB2Value(dr["PaperDesignID"], 0));
                paperDesign.Score = float.Parse(DBUtil.DB2Value(dr["Score"], "0").ToString());
                paperDesign.Subject = new SUBJECT();
                paperDesign.Subject.SubjectID = Convert.ToInt32(DBUtil.DB2Value(dr["SubjectID"], 0));
                paperDesign.Subject.Name = DBUtil.DB2Value(dr["SubjectName"], "").ToString();
                paper.PaperDesign = paperDesign;
                paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));
                lstPaper.Add(paper);
            }
            dicRetrun.Add(lstPaper, intCount);
            return dicRetrun;
        }



		/// <summary>
		/// 获取试卷
		/// </summary>
		/// <param name="paperSubject">试卷科目</param>
		/// <param name="paperCourse">试卷课程</param>
		/// <param name="fromTime">日期从</param>
		/// <param name="toTime">日期到</param>
		/// <param name="paperName">试卷名称</param>
		/// <param name="start">开始行</param>
		/// <param name="limit">每页的行数</param>
		/// <param name="isRandomTest">是否是随机考试</param>
		/// <param name="paperType">试卷类型</param>
		/// <returns></returns>
		public static Dictionary<List<Nature.Model.PAPER>, int> QueryPaper(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string paperType, string AuditState, bool isLeapfrog, int lastAuditID,string state,int CreateID)
		{
			// Same query with no make-up exam type and no branch filter (0).
			return QueryPaper(paperSubject, paperCourse, fromTime, toTime, paperName, start, limit, isRandomTest, paperType, AuditState, isLeapfrog, lastAuditID, state, CreateID, "", 0);
		}
         /// <summary>
		/// 获取试卷
		/// </summary>
		/// <param name="paperSubject">试卷科目</param>
		/// <param name="paperCourse">试卷课程</param>
		/// <param name="fromTime">日期从</param>
		/// <param name="toTime">日期到</param>
		/// <param name="paperName">试卷名称</param>
		/// <param name="start">开始行</param>
		/// <param name="limit">每页的行数</param>
		/// <param name="isRandomTest">是否是随机考试</param>
		/// <param name="paperType">试卷类型</param>
		/// <param name="MakeupExamType">补考类型</param>
		/// <returns></returns>
		public static Dictionary<List<Nature.Model.PAPER>, int> QueryPaper(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string paperType, string AuditState, bool isLeapfrog, int lastAuditID,string state,int CreateID,string MakeupExamType,int branchGroupID)
		{

			// Main paged paper search, driven by paperType. With paperType "testPaper", every
			// condition built before the closing " ) " sits inside one parenthesised group. That
			// group is opened by whichever condition comes first: name, creator, subject, or the
			// testPaper mode test. The group is then followed by a condition on the latest-ending
			// arrangement. Other paper types add their own visibility and mode tests and are
			// ordered by paperID.
			string strWhere = "";
			string strSql = "";
			string strTestArrange = "";
			string strSqlCount = "";
			string strOrderby = "";
			int intCount = 0;
			DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
			IDBHelper SQLHelperCount = DBUtil.GetInstance();
			List<DbParameter> insertParms = new List<DbParameter>();

			if (!string.IsNullOrEmpty(paperName))
			{
                // The opening parenthesis is added only when nothing has been written yet and
                // paperType is "testPaper". The testPaper branch below always appends a condition,
                // so exactly one "(" is opened, matching the single " ) " added later.
                if (string.IsNullOrEmpty(strWhere) && paperType == "testPaper")
                {
                    strWhere += " AND (  P.NAME like @strPaperName ";
                }
                else
                {
				strWhere += " AND  P.NAME like @strPaperName ";
                }
				insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
			}
            // A CreateID of 0 or more filters on the creator, so callers pass -1 for no creator
            // filter. CreateID is an int, so only digits are spliced in.
            if (CreateID >= 0)
            {
                if (string.IsNullOrEmpty(strWhere) && paperType == "testPaper")
                {
                    strWhere += " AND ( P.CreateID= " + CreateID + "";
            }
            else
            {
                    strWhere += " AND P.CreateID= " + CreateID + "";
            }
            }
			if (paperSubject != "0" && !string.IsNullOrEmpty(paperSubject))
			{ 
                if (string.IsNullOrEmpty(strWhere) && paperType == "testPaper")
                {
                    strWhere += " AND ( SUBJECTID=@subjectid ";
                }
                else
                {
				strWhere += " AND SUBJECTID=@subjectid ";
                }
				insertParms.Add(SQLHelper.MakeInParam("subjectid", Convert.ToInt32(paperSubject)));
			}

			//根据PaperType来决定查询的条件
			if (paperType == "testPaper")
			{
				// Without a state, a test paper passes when its TestMode is 1 to 9 or when it is
				// not hidden (HideFlag below 1 or NULL). With a state, only the TestMode range
				// counts.
				if (string.IsNullOrEmpty(state))
				{
                    if (string.IsNullOrEmpty(strWhere) && paperType == "testPaper")
                    {
						strWhere += " AND ( ((ts.TestMode >0 and ts.TestMode <10) or (HideFlag<1 or HideFlag is null)) ";
                    }
                    else
                    {
                        strWhere += " AND ((ts.TestMode >0 and ts.TestMode <10) or (HideFlag<1 or HideFlag is null)) ";
                    }
				}
				else
				{
                    if (string.IsNullOrEmpty(strWhere) && paperType == "testPaper")
                    {
						strWhere += " AND ( (ts.TestMode >0 and ts.TestMode <10)";
                    }
                    else
                    {
                        strWhere += " AND (ts.TestMode >0 and ts.TestMode <10)";
                    }
				}
			}
			else if (isRandomTest)
			{
				// With isRandomTest and any other paperType, only the TestMode range 1 to 9
				// applies, and the paperType cases below are skipped.
				strWhere += " AND ts.TestMode >0 and ts.TestMode <10";
			}
			else
			{
				// Conditions per paperType. adminPaper: not hidden. RandomTestStyle or
				// FixPaperStyle: TestMode 0 or more (NULL counts as 0) and not hidden.
				// paperAnalyse: HideFlag below 2. offlineAnalyse: no arrangement at all.
				// scorePaper or onlineAnalyse: a student with a begin time. The "testPaper" name
				// in the second test never reaches it, since that value takes the first branch
				// above.
				if (paperType == "adminPaper")
				{
					strWhere += " AND (HideFlag<1 or HideFlag is null)";
				}
                else if (paperType == "testPaper" || paperType == "RandomTestStyle" || paperType == "FixPaperStyle")
				{
                    strWhere += " AND isnull(ts.TestMode,0)>=0  AND (HideFlag<1 or HideFlag is null)";
				}
				else if (paperType == "paperAnalyse")
				{
					strWhere += " AND  isnull(ts.TestMode,0)>= 0 AND (HideFlag<2 or HideFlag is null)";
				}
				else if (paperType == "offlineAnalyse")
				{
					strWhere += " AND p.PaperID not in (select PaperID from TestArrange)";
				}
				else if (paperType == "scorePaper" || paperType == "onlineAnalyse")
				{
					strWhere += " AND  ts.TestMode >=0 AND ( exists (select paperid from teststudent where paperid=p.paperid and begintime is not null)   )";
				}
                if (!string.IsNullOrEmpty(MakeupExamType) && MakeupExamType.Equals("newFixedPaperMakeupExam"))
                {
                    // The newFixedPaperMakeupExam type excludes papers that already have an
                    // arrangement. It is checked only on this non-test, non-random path.
                    strWhere += " AND p.PAPERID not in(select PaperID from TESTARRANGE where PaperID=P.PAPERID) ";
				}
			}
			if (branchGroupID > 0)
			{
				// branchGroupID 0 or less means every branch.
				strWhere += " and P.BranchGroupID = @BranchGroupID ";
				insertParms.Add(SQLHelper.MakeInParam("BranchGroupID", branchGroupID));
			}
            string courseIDWhere = string.Empty;
			if (paperCourse != "0" && !string.IsNullOrEmpty(paperCourse))
			{
                courseIDWhere = "  exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(paperCourse) + ") ) ";
			}
            string subTeacherCondition = string.Empty;
            // For scorePaper, CreateID also serves as the teacher ID for paperteacher, and the
            // course and teacher conditions are OR-ed as in QueryScoredPaper. Other types apply
            // the course condition alone.
            if (paperType == "scorePaper")
            {
                if (CreateID > 0)
                {
                    subTeacherCondition = "  p.paperid in (select paperid from paperteacher where teacheruserid='" + CreateID + "') ";
				}
                if (!string.IsNullOrEmpty(courseIDWhere) && !string.IsNullOrEmpty(subTeacherCondition))
                {
                    strWhere += "and (" + courseIDWhere + " OR " + subTeacherCondition + ")";
                }
                else if (!string.IsNullOrEmpty(subTeacherCondition))
                {
                    strWhere += " and " + subTeacherCondition;
                }
                else if (!string.IsNullOrEmpty(courseIDWhere))
                {
                    strWhere += " and " + courseIDWhere;
                }
            }
            else if (!string.IsNullOrEmpty(courseIDWhere))
            {
                strWhere += " and " + courseIDWhere;
            }

			if (!string.IsNullOrEmpty(fromTime))
			{
				// Test papers filter on the arrangement's begin and end times. Every other type
				// filters on the paper's DATEUSED.
				if (paperType == "testPaper")
				{
					strWhere += " AND ta.testbegintime >=@fromtime";
				}
				else
				{
					strWhere += " AND P.DATEUSED >=@fromtime";
				}
				insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", fromTime)));
			}
			if (!string.IsNullOrEmpty(toTime))
			{
				if (paperType == "testPaper")
				{
					strWhere += " AND ta.testendtime <=@totime";
				}
				else
				{
					strWhere += " AND P.DATEUSED <=@totime";
				}
				insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", toTime)));
			}
			if (AuditState == "isNeedCheck")
			{
				// SQL's AND binds tighter than OR, so this matches auditstate 0, or a NULL
				// auditstate together with testmode 0.
				strWhere += " and  (auditstate=0 or auditstate is null and ts.testmode=0 )";
			}

            if (!string.IsNullOrEmpty(state))
            {
                // state chooses an audit filter. lastAuditID marks the final audit level, and
                // "below lastAuditID" means the audit is still in progress.
                if (state.Trim() == "waitingCheck")
            {
                if (!string.IsNullOrEmpty(AuditState))
                {
                    // With isLeapfrog, only papers at the given AuditState level below the final
                    // one are listed. Otherwise the condition keeps state -1, or any level between
                    // 1 and lastAuditID minus 1.
                    if (isLeapfrog)
                    {
                        strWhere += " and auditstate in(" + Convert.ToInt32(AuditState) + ") and auditstate<" + lastAuditID + "";
                    }
                    else
                    strWhere += " and (auditstate =-1 or ( auditstate>0 and  auditstate<" + lastAuditID + ")) ";
                }
                }
                else if (state.StartsWith("WaitingCheck"))
                {
                    // The text after the 12-character prefix "WaitingCheck" is a level, and the
                    // filter uses that level minus 1, with 0 mapped to -1. Example:
                    // "WaitingCheck3" selects auditstate 2, and "WaitingCheck1" selects -1.
                    Logger.Log(Logger.LEVEL.DEBUG, "QueryPaper.DEBUG",state.Substring(12));
                    int auditState = Convert.ToInt32(state.Substring(12))-1;
                    if (auditState == 0)
                    {
                        auditState = -1;
                    }
                    strWhere += " and auditstate in(" + auditState + ") and auditstate<" + lastAuditID + "";
                }
                else if (state.Trim() == "Checking")
            {
                    // "Checking" keeps any level between 1 and lastAuditID minus 1.
                    strWhere += " and  auditstate>0 and  auditstate<" + lastAuditID + " ";
                }
                else if (state.Trim() == "Checked"
                    && !paperType.Equals("testPaper"))
                {
                    // "Checked" keeps papers at exactly lastAuditID. This state is not applied to
                    // test papers.
                    strWhere += " and  auditstate=" + lastAuditID + "";
            }
            }

			strTestArrange = "";
			if (paperType == "testPaper")
			{
				// Closes the parenthesis opened for test papers. Conditions appended after this
				// point sit outside the group.
				strWhere += " ) ";
				// Among a paper's joined arrangements, only the one with the latest testendtime
				// passes, so each test paper appears once, ordered by that arrangement's begin
				// time.
				strWhere += " and P.PaperID in (select  PaperID from TESTARRANGE where PaperID=P.PAPERID and ta.testendtime=(select max(testendtime) from testarrange where paperid=p.paperid))   ";
				strTestArrange = " inner join TESTARRANGE ta on ta.PaperID=P.PAPERID ";
				strOrderby = " order by  ta.TestBeginTime desc ";
			}
			else
			{
				strOrderby = " order by  p.paperID desc ";
			}
			// strWhere is empty only for a call with no name, subject or branch filter, CreateID
			// below 0, and a paperType that adds no condition. That case uses a plain paged list
			// of undeleted papers.
			if (!string.IsNullOrEmpty(strWhere))
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.AuditState,P.PWD,P.Created,P.LastUpdated FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSql += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
				strSql += strTestArrange;
				// The exclusion subquery repeats the joins, the filter and the order, so it skips
				// exactly the rows of the earlier pages.
				strSql += " WHERE P.DeleteFlag=0 and P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P left join TestSetting ts on P.PAPERID = ts.PAPERID " + strTestArrange + " WHERE  1=1 and P.DeleteFlag=0 " + strWhere + " " + strOrderby + " ) " + strWhere;
				strSql += strOrderby;
				strSqlCount = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSqlCount += strTestArrange;
				strSqlCount += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
                strSqlCount += " WHERE  1=1 and P.DeleteFlag=0  " + strWhere;
				SQLHelper.Fill(dt, strSql, insertParms.ToArray());
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount, insertParms.ToArray()));
			}
			else
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.AuditState,P.PWD ,P.Created,P.LastUpdated FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSql += " WHERE P.DeleteFlag=0 and P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P where P.DeleteFlag=0  order by  P.PAPERID desc ) ";
				strSql += " order by  P.PAPERID desc ";
				strSqlCount = "SELECT count(*) FROM PAPER P,PAPERDESIGN D ";
                strSqlCount += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID and P.DeleteFlag=0  ";
				SQLHelper.Fill(dt, strSql);
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount));
			}

			List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
			Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();

			string paperDesignIDs = "0";
			foreach (DataRow dr in dt.Rows)
			{
				paperDesignIDs += "," + Convert.ToInt32(dr["PaperDesignID"]);
			}
			// Designs are loaded in one call from the "0,..." ID list. Every design on the page
			// must be found, or the lookup below throws.
			Dictionary<int, PAPERDESIGN> ht = PAPERDESIGNService.GetPaperDesignsByIDs(paperDesignIDs, false);

			foreach (DataRow dr in dt.Rows)
			{
				Nature.Model.PAPER paper = new Nature.Model.PAPER();
				paper.PaperID = Convert.ToInt32(dr[0]);
				paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
				paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
                paper.Created = DBUtil.DBDateTime2Null(dr["Created"]);
                paper.LastUpdated = Convert.ToDateTime(dr["LastUpdated"]);
				paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
				paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
				paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
				paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
				paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));
				lstPaper.Add(paper);
			}
			dicRetrun.Add(lstPaper, intCount);
			return dicRetrun;
		}

		/// <summary>
		/// 获取判分的试卷
		/// </summary>
		/// <param name="paperName">试卷名称</param>
		/// <param name="markState">批阅状态</param>
		/// <param name="teacherID">教师ID</param>
		/// <returns></returns>
		public static List<Nature.Model.PAPER> getMarkPaper(string paperName, string markState,int teacherID)
		{
			// Lists the papers assigned to teacherID in paperteacher that have TestMode 0 or more,
			// optionally filtered by name and by marking state. No paging is applied. When
			// markState is given, GetStudentAnswerStatu runs once per row, one extra query each.
			string strWhere = "";
			string strSql = "";
			DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();

			List<DbParameter> insertParms = new List<DbParameter>();
			insertParms.Add(SQLHelper.MakeInParam("teacherID", teacherID));
			if (!string.IsNullOrEmpty(paperName))
			{
				strWhere += " AND P.NAME like @strPaperName ";
				insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
			}
			strSql = "SELECT  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
			strSql += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
			// The inner join drops papers with no paperteacher row for this teacher.
			strSql += " inner join   paperteacher pt on pt.paperid= p.paperid and pt.teacheruserid=@teacherID";
			strSql += " WHERE 1=1 " + strWhere;
			strSql += " and ts.testmode>=0 order by  P.PAPERID desc ";
			SQLHelper.Fill(dt, strSql, insertParms.ToArray());


			List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
			string paperDesignIDs = "0";
			foreach (DataRow dr in dt.Rows)
			{
				paperDesignIDs += "," + Convert.ToInt32(dr["PaperDesignID"]);
			}
			Dictionary<int, PAPERDESIGN> ht = PAPERDESIGNService.GetPaperDesignsByIDs(paperDesignIDs, false);

			foreach (DataRow dr in dt.Rows)
			{
				if (!string.IsNullOrEmpty(markState))
				{
					bool scored = GetStudentAnswerStatu(Convert.ToInt32(dr["PAPERID"])).Scored;
					// markState "1" keeps papers whose answer sheets are all scored, and "0" keeps
					// those with at least one unscored sheet, since Convert.ToInt32 turns true
					// into 1 and false into 0.
					if ((Convert.ToInt32(markState)) == Convert.ToInt32(scored))
					{
						Nature.Model.PAPER paper = new Nature.Model.PAPER();
						paper.PaperID = Convert.ToInt32(dr[0]);
						paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
						paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
						paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
						paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
						paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
						paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
						lstPaper.Add(paper);
					}
				}
				else
				{
					Nature.Model.PAPER paper = new Nature.Model.PAPER();
					paper.PaperID = Convert.ToInt32(dr[0]);
					paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
					paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
					paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
					paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
					paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
					paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
					lstPaper.Add(paper);
				}
			}
			return lstPaper;
		}



        /// <summary>
        /// 获取试卷
        /// </summary>
        /// <param name="paperSubject">试卷科目</param>
        /// <param name="paperCourse">试卷课程</param>
        /// <param name="fromTime">日期从</param>
        /// <param name="toTime">日期到</param>
        /// <param name="paperName">试卷名称</param>
        /// <param name="start">开始行</param>
        /// <param name="limit">每页的行数</param>
        /// <param name="isRandomTest">是否是随机考试</param>
        /// <returns></returns>
        public static Dictionary<List<Nature.Model.PAPER>, int> QueryPaper2(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest,string markState,int teacherID)
        {

            // Paged list of papers that have answer sheets, optionally limited to one teacher and
            // to a marking state. The marking state is checked per row in C#, after the page is
            // fetched. The count in the result is the SQL total minus the rows of this page that
            // the state check dropped.
            string strWhere = "";
            string strSql = "";
            string strSqlCount = "";
            int intCount = 0;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            IDBHelper SQLHelperCount = DBUtil.GetInstance();
            List<DbParameter> insertParms = new List<DbParameter>();
            // @teacherID is bound even when it is 0. The main query uses it only when teacherID is
            // positive, but the count query always does.
            insertParms.Add(SQLHelper.MakeInParam("teacherID", teacherID));
            if (!string.IsNullOrEmpty(paperName))
            {
                strWhere += " AND P.NAME like @strPaperName ";
                insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
            }
            if (paperSubject != "0" && !string.IsNullOrEmpty(paperSubject))
            {
                strWhere += " AND SUBJECTID=@subjectid ";
                insertParms.Add(SQLHelper.MakeInParam("subjectid", Convert.ToInt32(paperSubject)));
            }
            if (paperCourse != "0" && !string.IsNullOrEmpty(paperCourse))
            {
                Logger.Log(Logger.LEVEL.DEBUG, "代码调整标记QueryPaper2", "调整PaperCourse过滤方式");
                strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(paperCourse) + ") ) ";
            }
            if (!string.IsNullOrEmpty(fromTime))
            {
                strWhere += " AND P.DATEUSED >=@fromtime";
                insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", fromTime)));
            }
            if (!string.IsNullOrEmpty(toTime))
            {
                strWhere += " AND P.DATEUSED <=@totime";
                insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", toTime)));
            }
            strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
                strSql += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
            strSql += " inner join   paperteacher pt on pt.paperid= p.paperid ";
            // With teacherID 0 or less, the inner join still requires some paperteacher row, with
            // any teacher.
            if (teacherID > 0)
            {
                    strSql += "  and pt.teacheruserid=@teacherID";
            }
                strSql += " WHERE  P.DeleteFlag=0 and P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID left join TestSetting ts on P.PAPERID = ts.PAPERID WHERE  1=1  and P.DeleteFlag=0 and ts.testmode>=0 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
            // Only papers with at least one answersheet row are listed.
            strSql += " and p.PAPERID in (select PAPERID from answersheet) and ts.testmode>=0 order by  P.PAPERID desc ";
            strSqlCount = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
                strSqlCount += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
                strSqlCount += " inner join   paperteacher pt on pt.paperid= p.paperid and pt.teacheruserid=@teacherID";
                strSqlCount += " WHERE  1=1 and P.DeleteFlag=0 and ts.testmode>=0" + strWhere;
            SQLHelper.Fill(dt, strSql, insertParms.ToArray());
            intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount, insertParms.ToArray()));
            int noMarkRow = 0;
            List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
            Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();
            string paperDesignIDs = "0";
            foreach (DataRow dr in dt.Rows)
            {
                paperDesignIDs += "," + Convert.ToInt32(dr["PaperDesignID"]);
            }
            Dictionary<int, PAPERDESIGN> ht = PAPERDESIGNService.GetPaperDesignsByIDs(paperDesignIDs, false);
            foreach (DataRow dr in dt.Rows)
            {
                if (!string.IsNullOrEmpty(markState))
                {
                    // One extra query per row reads the paper's unscored answer-sheet count.
                    bool scored = GetStudentAnswerStatu(Convert.ToInt32(dr["PAPERID"])).Scored;
                    if ((Convert.ToInt32(markState)) == Convert.ToInt32(scored))
                    {
                        Nature.Model.PAPER paper = new Nature.Model.PAPER();
                        paper.PaperID = Convert.ToInt32(dr[0]);
                        paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
                        paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
                        paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
                        paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
                        paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
                        paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
                        lstPaper.Add(paper);
                    }
                    else
                    {
                        noMarkRow++;
                    }
                }
                else
                {
                    Nature.Model.PAPER paper = new Nature.Model.PAPER();
                    paper.PaperID = Convert.ToInt32(dr[0]);
                    paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
                    paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
                    paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
                    paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
                    paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
                    paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
                    lstPaper.Add(paper);
                }
            }
            // Example: intCount 25 and a page of 10 rows where 3 fail the state check return 7
            // papers with a count of 22.
            dicRetrun.Add(lstPaper, intCount - noMarkRow);
            return dicRetrun;
        }

		/// <summary>
		/// 获取试卷
		/// </summary>
		/// <param name="paperSubject">试卷科目</param>
		/// <param name="paperCourse">试卷课程</param>
		/// <param name="fromTime">日期从</param>
		/// <param name="toTime">日期到</param>
		/// <param name="paperName">试卷名称</param>
		/// <param name="start">开始行</param>
		/// <param name="limit">每页的行数</param>
		/// <param name="isRandomTest">是否是随机考试</param>
		/// <returns></returns>
		[Obsolete]
		public static Dictionary<List<Nature.Model.PAPER>, int> QueryPaper3(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest)
		{
			// Older paged search for papers whose design has rules (papertype other than 4 with a
			// non-empty rulesused) or papertype 3. It is optionally limited to random tests by
			// TestMode above 0, and otherwise to visible papers.
			string strWhere = "";
			string strSql = "";
			string strSqlCount = "";
			int intCount = 0;
			DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
			IDBHelper SQLHelperCount = DBUtil.GetInstance();

			List<DbParameter> insertParms = new List<DbParameter>();

			if (!string.IsNullOrEmpty(paperName))
			{
				strWhere += " AND P.NAME like @strPaperName ";
				insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
			}
			if (paperSubject != "0" && !string.IsNullOrEmpty(paperSubject))
			{
				strWhere += " AND SUBJECTID=@subjectid ";
				insertParms.Add(SQLHelper.MakeInParam("subjectid", Convert.ToInt32(paperSubject)));
			}
			if (isRandomTest)
			{
				strWhere += " AND ts.TestMode >0";
			}
			else
			{
				strWhere += " AND (HideFlag<1 or HideFlag is null)";
			}
			// The design-rule condition is added on every call, whatever isRandomTest is.
			strWhere += " and ((D.papertype<>4 and datalength(D.rulesused)  > 0 ) or D.paperType=3) ";
			if (paperCourse != "0" && !string.IsNullOrEmpty(paperCourse))
			{
				Logger.Log(Logger.LEVEL.DEBUG, "代码调整标记QueryPaper3", "调整PaperCourse过滤方式");
				strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(paperCourse) + ") ) ";
			}
			if (!string.IsNullOrEmpty(fromTime))
			{
				strWhere += " AND P.DATEUSED >=@fromtime";
				insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", fromTime)));
			}
			if (!string.IsNullOrEmpty(toTime))
			{
				strWhere += " AND P.DATEUSED <=@totime";
				insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", toTime)));
			}
			if (!string.IsNullOrEmpty(strWhere))
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSql += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
				strSql += " WHERE P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID left join TestSetting ts on P.PAPERID = ts.PAPERID WHERE  1=1 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
				strSql += " order by  P.PAPERID desc ";

				strSqlCount = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSqlCount += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
				strSqlCount += " WHERE  1=1 " + strWhere;
				SQLHelper.Fill(dt, strSql, insertParms.ToArray());
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount, insertParms.ToArray()));
			}
			else
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.PWD FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSql += " WHERE P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P order by  P.PAPERID desc ) ";
				strSql += " order by  P.PAPERID desc ";
				strSqlCount = "SELECT count(*) FROM PAPER P,PAPERDESIGN D ";
				strSqlCount += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID ";
				SQLHelper.Fill(dt, strSql);
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount));
			}
			List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
			Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();

			string paperDesignIDs = "0";
			foreach (DataRow dr in dt.Rows)
			{
				paperDesignIDs += "," + Convert.ToInt32(dr["PaperDesignID"]);
			}
			// As in the other overloads, every design on the page must come back from the bulk
			// load.
			Dictionary<int, PAPERDESIGN> ht = PAPERDESIGNService.GetPaperDesignsByIDs(paperDesignIDs, false);

			foreach (DataRow dr in dt.Rows)
			{
				Nature.Model.PAPER paper = new Nature.Model.PAPER();
				paper.PaperID = Convert.ToInt32(dr[0]);
				paper.Name = DBUtil.DB2Value(dr[1], "").ToString();
				paper.DateUsed = DBUtil.DBDateTime2Null(dr[2]);
				paper.Description = DBUtil.DB2Value(dr[4], "").ToString();
				paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr[6], 0));
				paper.Pwd = DBUtil.DB2Value(dr["PWD"], "").ToString();
				paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
				lstPaper.Add(paper);
			}
			dicRetrun.Add(lstPaper, intCount);
			return dicRetrun;
		}

		/// <summary>
		/// 获取任务
		/// </summary>
		/// <param name="paperSubject">试卷科目</param>
		/// <param name="paperCourse">试卷课程</param>
		/// <param name="fromTime">日期从</param>
		/// <param name="toTime">日期到</param>
		/// <param name="paperName">试卷名称</param>
		/// <param name="start">开始行</param>
		/// <param name="limit">每页的行数</param>
		/// <param name="isRandomTest">是否是随机考试</param>
		/// <param name="paperType">试卷类型</param>
		/// <returns></returns>
		public static Dictionary<List<Nature.Model.PAPER>, int> QueryTask(string paperSubject, string paperCourse, string fromTime, string toTime, string paperName, int start, int limit, bool isRandomTest, string paperType, string taskState,int teacherid,int CreateID)
		{

			// Paged list of arrangements of task-type papers: one row per arrangement, with its
			// name, begin and end times and the questionnaire points. The paperType value decides
			// whether tasks, questionnaires or papers with answer sheets are listed. taskState
			// "markWork" limits the list to papers with paperteacher rows, and to one teacher when
			// teacherid is positive.
			string strWhere = "";
			string strSql = "";
			string strSqlCount = "";
			int intCount = 0;
			DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
			IDBHelper SQLHelperCount = DBUtil.GetInstance();

			List<DbParameter> insertParms = new List<DbParameter>();

			if (!string.IsNullOrEmpty(paperName))
			{
				// The name filter matches the arrangement name, not the paper name.
				strWhere += " AND ta.testarrangename like @strPaperName ";
				insertParms.Add(SQLHelper.MakeInParam("strPaperName", "%" + paperName + "%"));
			}
			// Unlike QueryPaper, CreateID 0 adds no filter here, while -1 and positive values
			// filter on that creator.
			if (CreateID == -1 || CreateID > 0)
			{
				strWhere += " AND P.CreateID= " + CreateID + "";
			}
			if (paperSubject != "0" && !string.IsNullOrEmpty(paperSubject))
			{
				strWhere += " AND SUBJECTID=@subjectid ";
				insertParms.Add(SQLHelper.MakeInParam("subjectid", Convert.ToInt32(paperSubject)));
			}
			if (isRandomTest)
			{
				strWhere += " AND ts.TestMode >0";
			}
			else if (paperType == "testTask")
			{
				// testTask keeps hidden papers (HideFlag above 0) with TestMode -1.
				// QuestionnaireStatistics does the same with TestMode -2.
				strWhere += " AND HideFlag>0  AND ts.TestMode=-1";
			}
            else if (paperType == "QuestionnaireStatistics")
            {
                strWhere += " AND HideFlag>0  AND ts.TestMode=-2";
            }
			else if (paperType == "scorePaper")
			{
				// scorePaper keeps papers with rows in answersheet or in answersheet_cache.
				strWhere += " AND ( exists (select paperid from answersheet where paperid=P.PAPERID) or exists (select paperid from answersheet_cache where paperid=p.PaperID))";
			}
			if (paperCourse != "0" && !string.IsNullOrEmpty(paperCourse))
			{
				Logger.Log(Logger.LEVEL.DEBUG, "代码调整标记QueryTask", "调整PaperCourse过滤方式");
				strWhere += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + DALUtil.CheckIntArray(paperCourse) + ") ) ";
			}
			if (!string.IsNullOrEmpty(fromTime))
			{
				strWhere += " AND ta.testbegintime >=@fromtime";
				insertParms.Add(SQLHelper.MakeInParam("fromtime", String.Format("{0:G}", fromTime)));
			}
			if (!string.IsNullOrEmpty(toTime))
			{
				strWhere += " AND ta.testendtime <=@totime";
				insertParms.Add(SQLHelper.MakeInParam("totime", String.Format("{0:G}", toTime)));
			}

			if (!string.IsNullOrEmpty(strWhere))
			{
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],ta.testarrangename,ta.testbegintime,ta.testendtime,P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.Created,P.Lastupdated,P.AuditState,sps.points FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				// The inner join on testarrange gives one row per arrangement, so a paper with
				// three arrangements appears three times.
				strSql += " inner join testarrange ta on p.paperid=ta.paperid ";
				strSql += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
				// Points come from StudyPointSettings rows keyed by the paper ID with
				// studyPointType 'Questionnaire'. Without such a row, points is NULL and maps to 0
				// below.
				strSql += " left join StudyPointSettings sps on P.PAPERID=sps.ID and sps.studyPointType='Questionnaire'";
				// markWork adds an inner join to paperteacher. teacherid is an int, so only digits
				// are spliced in.
				if (taskState == "markWork")
				{
					strSql += " inner join   paperteacher pt on pt.paperid= p.paperid ";
					if (teacherid > 0)
					{
						strSql += " and pt.teacheruserid=" + teacherid;
					}
				}
				strSql += " WHERE P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P left join TestSetting ts on P.PAPERID = ts.PAPERID WHERE  1=1 " + strWhere + " order by  P.PAPERID desc ) " + strWhere;
				strSql += " order by  P.PAPERID desc ";

				strSqlCount = "SELECT count(*) FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSqlCount += " inner join testarrange ta on p.paperid=ta.paperid ";
				strSqlCount += " left join TestSetting ts on P.PAPERID = ts.PAPERID ";
				strSqlCount += " WHERE  1=1 " + strWhere;
				SQLHelper.Fill(dt, strSql, insertParms.ToArray());
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount, insertParms.ToArray()));
			}
			else
			{
				// Without any filter, the plain list selects no arrangement columns, so the
				// ArrangeName and ArrangeBeginTime mapping below is skipped for these rows.
				strSql = "SELECT top " + limit + "  P.PAPERID,P.[NAME],P.DATEUSED,D.SUBJECTID ,P.[DESCRIPTION],P.PAPERDESIGNID,P.CreateID,P.Created,P.Lastupdated,P.AuditState FROM PAPER P inner join PAPERDESIGN D on P.PAPERDESIGNID=D.PAPERDESIGNID ";
				strSql += " WHERE P.PAPERID not in (select top " + start + " P.PAPERID from PAPER P order by  P.PAPERID desc ) ";
				strSql += " order by  P.PAPERID desc ";
				strSqlCount = "SELECT count(*) FROM PAPER P,PAPERDESIGN D ";
				strSqlCount += " WHERE  P.PAPERDESIGNID=D.PAPERDESIGNID ";
				SQLHelper.Fill(dt, strSql);
				intCount = Convert.ToInt32(SQLHelperCount.ExecuteScalar(strSqlCount));
			}
			List<Nature.Model.PAPER> lstPaper = new List<Model.PAPER>();
			Dictionary<List<Model.PAPER>, int> dicRetrun = new Dictionary<List<Model.PAPER>, int>();

			string paperDesignIDs = "0";
			foreach (DataRow dr in dt.Rows)
			{
				paperDesignIDs += "," + Convert.ToInt32(dr["PaperDesignID"]);
			}
			Dictionary<int, PAPERDESIGN> ht = PAPERDESIGNService.GetPaperDesignsByIDs(paperDesignIDs, false);

			foreach (DataRow dr in dt.Rows)
			{
				Nature.Model.PAPER paper = new Nature.Model.PAPER();
				paper.PaperID = Convert.ToInt32(dr[0]);
                paper.Name = DBUtil.DB2Value(dr["NAME"], "").ToString();
                paper.DateUsed = DBUtil.DBDateTime2Null(dr["DATEUSED"]);
				paper.Description = DBUtil.DB2Value(dr["DESCRIPTION"], "").ToString();
                paper.Created = DBUtil.DBDateTime2Null(dr["Created"]);
			    paper.LastUpdated = Convert.ToDateTime(dr["LastUpdated"]);
				// A NULL CreateID maps to 1 here, while the other mappers use 0.
				paper.CreateID = Convert.ToInt32(DBUtil.DB2Value(dr["CreateID"], 1));
				paper.PaperDesign = ht[Convert.ToInt32(dr["PaperDesignID"])];
				paper.AuditState = Convert.ToInt32(DBUtil.DB2Value(dr["AuditState"], 0));

                // The arrangement columns exist only in the filtered query. The else branch does
                // not select them, so these reads are skipped there.
                if (dt.Columns.Contains("testarrangename"))
                {
                paper.ArrangeName = DBUtil.DB2Value(dr["testarrangename"], "").ToString();
                paper.ArrangeBeginTime = Convert.ToDateTime(dr["testbegintime"]);
                paper.ArrangeEndTime = Convert.ToDateTime(dr["testendtime"]);
                paper.Points = Convert.ToInt32(DBUtil.DB2Value(dr["points"], 0));
                }

				lstPaper.Add(paper);
			}
			dicRetrun.Add(lstPaper, intCount);
			return dicRetrun;
		}

		/// <summary>
		/// Reports the marking state of a paper from its answer sheets. NoPassed is the number of
		/// sheets with Scored=0, and Scored is true when there are none. Example: 3 unscored sheets
		/// give NoPassed 3 and Scored false. A paper with no answer sheets gives Scored true.
		/// Returns null when the paper does not exist.
		/// </summary>
		public static Answersheet GetStudentAnswerStatu(int PaperID)
		{
			// The correlated count runs inside the paper query, so one round trip yields both the
			// paper check and the count.
			string sql = "select paperid,[name],(select count(*) from Answersheet where Scored=0 and PAPERID=paper.paperid) as NotScored from paper  where paperid=@paperid";
            IDBHelper SQLHelper =DBUtil.GetInstance();
            using (IDataReader dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("paperid", PaperID)))
			{
			    if (dr.Read())
			    {
			        Answersheet answersheet = new Answersheet();
			
			        answersheet.PaperID = Convert.ToInt32(dr["paperid"]);
			        answersheet.NoPassed = Convert.ToInt32(dr["NotScored"]);
			
			
			        if (Convert.ToInt32(dr["NotScored"]) == 0)
			            answersheet.Scored = true;
			        else
			            answersheet.Scored = false;
			        return answersheet;
			    }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
			}
		}

		/// <summary>
		/// Returns the design's subject ID and the paper's Description joined by a comma. Example:
		/// subject 12 with Description "3,5" gives "12,3,5". Callers must take the first element as
		/// the subject and the rest as course IDs. Returns null when the paper is not found.
		/// </summary>
		public static string GetsubIDandCourseIDByPaperID(int paperID)
		{
			string sql = "select pd.subjectid,p.description from paperdesign pd ";
			sql += " inner join paper p on pd.paperdesignid=p.paperdesignid where p.paperid=@paperid";
            IDBHelper SQLHelper = DBUtil.GetInstance();
			IDataReader dr = null;
            using (dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("paperid", paperID)))
			{
			    if (dr.Read())
			    {
			        string subid = dr["subjectid"].ToString();
			        string courseID = dr["description"].ToString();
			        return subid + "," + courseID;
			    }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return null;
                }
				
			}
		}
        /// <summary>
        /// 取得可以参加的考试列表
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DataTable GetCurrentTestPaperList(int userID,string type)
        {
            // Lists the arrangements a student can sit now or soon: not committed, not past the
            // end time plus the student's extra minutes, and starting within beginTime minutes.
            // beginTime is 40 unless the Test_PrepareExamMinitues setting holds a number, and a
            // non-numeric setting throws.
            int beginTime = 40;
            string prepareExamMinitues = ConfigService.GetConfig(ConfigService.Test_PrepareExamMinitues);
            if(!string.IsNullOrEmpty(prepareExamMinitues))
            {
                beginTime = Convert.ToInt32(prepareExamMinitues);
            }
            string sql = " select p.paperid,p.name,ta.testarrangeid,ta.testarrangename,ta.testbegintime,ta.testendtime,pd.score,pd.passingscore,ta.TimeAllocated ,";
            sql += " tt.settings,tt.RegFee,ta.AddTime as TestAddTime,ts.AddTime,ts.RegStatus from teststudent ts  ";
			sql += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid and studentuserid=@studentuserid ";
			sql += " inner join paper p on p.paperid=ta.paperid ";
			sql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid ";
			sql += " inner join testsetting tt on tt.paperid=p.paperid "; 
            // type "task" keeps TestMode -1. Any other value keeps TestMode 0 or more, subject to
            // the registration rule below.
            if (type == "task")
            {
                sql += " and tt.testmode=-1 ";
            }
            else
			{
				// Free tests (regFee NULL or 0) need RegStatus 0 or more, while paid tests need
				// RegStatus above 0.
				sql += " and tt.testmode>=0 and ((isnull(tt.regFee,0)=0 and ts.RegStatus>=0) or (tt.regFee>0 and ts.RegStatus>0) )";
			}
            // The end limit is testendtime plus the student's addtime minutes, with NULL counting
            // as 0. Example: end 11:00 with addtime 15 keeps the row listed until 11:15.
            sql += " where (ts.commitstatus =0 or ts.commitstatus is null) and studentuserid=@studentuserid and DATEADD(mi,isnull(ts.addtime ,0),ta.testendtime)>getdate() ";
			// Example: at 9:00 with beginTime 40, arrangements that begin before 9:40 are listed,
			// including those already running.
			sql += " and ta.testbegintime< DATEADD(MINUTE," + beginTime + ", getdate())";
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID));
            return dt;
        }

        /// <summary>
        /// 得到所有正在考试的列表
        /// </summary>
        /// <returns></returns>
		public static DataTable GetAllCurrentExamList()
		{
			// Returns every column of the View_CurrentExamList view as it stands.
			DataTable dt = new DataTable();
			IDBHelper SQLHelper = DBUtil.GetInstance();
			string sql = "select * from [View_CurrentExamList]";
			SQLHelper.Fill(dt, sql);
			return dt;
		}

		public static DataTable GetAllCurrentExamStudentList()
		{
            // Returns every column of the View_CurrentStudentExamList view as it stands.
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
			string sql = "select * from [View_CurrentStudentExamList]";
			SQLHelper.Fill(dt, sql);
			return dt;
		}

        [Obsolete]
        public static DataTable GetUnTestPaperList(int userID,string type)
        {
            // Same as GetCurrentTestPaperList but with no start-time window and no registration
            // rule. Non-task types keep TestMode 0 to 9.
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            string sql = " select p.paperid,p.name,ta.testarrangeid,ta.testarrangename,ta.testbegintime,ta.testendtime,pd.score,pd.passingscore,ta.TimeAllocated ,";
            sql += " tt.settings,tt.RegFee,ta.AddTime as TestAddTime,ts.AddTime,ts.RegStatus from teststudent ts  ";
            sql += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid and studentuserid=@studentuserid ";
            sql += " inner join paper p on p.paperid=ta.paperid ";
            sql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid ";
            sql += " inner join testsetting tt on tt.paperid=p.paperid ";
            if (type == "task")
            {
                sql += " and tt.testmode=-1 ";
            }
            else
            {
                sql += " and tt.testmode>=0 and tt.testmode < 10 ";
            }
            sql += " where (ts.commitstatus =0 or ts.commitstatus is null) and studentuserid=@studentuserid and DATEADD(mi,isnull(ts.addtime ,0),ta.testendtime)>getdate() ";
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID));
            return dt;
        }
        #region 增加时间点
        /// <summary>
        /// 类别，要求可用于考试的试卷列表
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="type"></param>
        /// <param name="addtime"></param>
        /// <returns></returns>
        public static DataTable GetUnTestPaperList(int userID, string type, int addtime)
        {
            // Same as the two-argument overload, plus the start-time window from the
            // Test_PrepareExamMinitues setting with a default of 40 minutes.
            int beginTime = 40;
            string prepareExamMinitues = ConfigService.GetConfig(ConfigService.Test_PrepareExamMinitues);
            if (!string.IsNullOrEmpty(prepareExamMinitues))
            {
                beginTime = Convert.ToInt32(prepareExamMinitues);
            }
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            string sql = " select p.paperid,p.name,ta.testarrangeid,ta.testarrangename,ta.testbegintime,ta.testendtime,pd.score,pd.passingscore,ta.TimeAllocated ,";
            sql += " tt.settings,tt.RegFee,ta.AddTime as TestAddTime,ts.AddTime,ts.RegStatus from teststudent ts  ";
            sql += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid and studentuserid=@studentuserid ";
            sql += " inner join paper p on p.paperid=ta.paperid ";
            sql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid ";
            sql += " inner join testsetting tt on tt.paperid=p.paperid ";
            if (type == "task")
            {
                sql += " and tt.testmode=-1 ";
            }
            else
            {
                sql += " and tt.testmode>=0 and tt.testmode < 10 ";
            }
            sql += " where (ts.commitstatus =0 or ts.commitstatus is null) and studentuserid=@studentuserid and DATEADD(mi,isnull(ts.addtime ,0),ta.testendtime)>getdate() ";
            sql += " and ta.testbegintime< DATEADD(MINUTE," + beginTime + ", getdate())";
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID));
            return dt;
        }


        #endregion

        /// <summary>
        /// 得到当前可考科目
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="paperName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DataTable GetCurrentExamList(int userID,string paperName, string type)
        {
            // Lists the exams a student is on that have not ended (end time plus the student's
            // extra minutes), with arrangement, student progress, test settings, and best score
            // and attempt count from View_Answersheet_Score. An optional name filter matches the
            // arrangement name for tasks and questionnaires and the paper name otherwise.
            DataTable dt = new DataTable();
            string prepareExamMinitues = ConfigService.GetConfig(ConfigService.Test_PrepareExamMinitues);
            if (!string.IsNullOrEmpty(prepareExamMinitues))
            {
                int beginTime = Convert.ToInt32(prepareExamMinitues);
            }
            // View_Answersheet_Score is joined by the student's user name (u.name), not by user
            // ID. A student with no attempts gets maxScore 0 and examTimes 0 through isnull.
            string sql ="select p.PAPERID ,p.NAME ,ta.TestArrangeID ,ta.TestArrangeName,ta.TestBeginTime ,ta.TestEndTime ,ta.TimeAllocated  ,ta.IsFreeTimeStart \n ,ts.Position ,ts.AddTime ,ts.TimeSpell,ts.CommitStatus,ts.Status,st.settings ,st.TestMode ,pd.score,pd.passingscore,ts.TestPassword \n ,isnull(v.maxScore,0) as maxScore,isnull(v.examtimes ,0) as examTimes\n from TESTARRANGE  ta inner join PAPER p on ta.PaperID =p.PAPERID  \n inner join TESTSTUDENT ts on ts.TestArrangeID = ta.TestArrangeID  \n inner join PAPERDESIGN pd on p.PAPERDESIGNID =pd.PAPERDESIGNID  \n inner join Userinfo u on u.userid=ts.studentuserid\n left join View_Answersheet_Score v on v.paperid=p.paperid and v.studentid=u.name \n inner join TestSetting st on ts.PaperID =st.PaperID \n where p.DeleteFlag=0 and ts.StudentUserID =@studentuserid  and ((isnull(st.regFee,0)=0 and st.testMode<10 and ts.RegStatus>=0) or (st.regFee>0 and st.testMode!=30 and ts.RegStatus>0) )\n and DATEADD(mi,isnull(ts.addtime ,0),ta.testendtime)>getdate() "+Environment.NewLine;
            sql += " and ((isnull(st.regFee,0)=0 and ts.RegStatus>=0) or (st.regFee>0 and ts.RegStatus>0) )";
            if(!string.IsNullOrEmpty(paperName))
            {
                // "task" and "questionnaire" match the arrangement name. Any other type matches
                // the paper name.
                if (type == "task"||type=="questionnaire")
                {
                    sql += " and ta.TestArrangeName like @paperName ";
                }else
                {
                    sql += " and p.NAME like @paperName ";
                }
            }
            IDBHelper SQLHelper =DBUtil.GetInstance();
            // @paperName is always bound, wrapped in %, even when the name filter was not added,
            // and then the SQL does not use it.
            SQLHelper.Fill(dt, sql,SQLHelper.MakeInParam("studentuserid",userID), SQLHelper.MakeInParam("paperName", "%" + paperName + "%"));
            return dt;
        }

        /// <summary>
        /// 获得指定的试卷
        /// </summary>
        /// <param name="paperID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
		public static DataTable GetCoursePaper(int paperID, int userID)
		{
			// Returns the arrangement rows of one paper for one student, with settings and
			// best-score data as in GetCurrentExamList but without its time or registration
			// filters. paperID is an int spliced into several join conditions, so only digits
			// reach the SQL.
			string sql = "select p.PAPERID ,p.NAME ,ta.TestArrangeID ,ta.TestArrangeName,ta.TestBeginTime ,ta.TestEndTime ,ta.TimeAllocated  ,ta.IsFreeTimeStart \n"
				+ " ,ts.Position ,ts.AddTime ,ts.TimeSpell,ts.CommitStatus,ts.Status,st.settings ,st.TestMode,pd.score,pd.passingscore,ts.TestPassword \n"
				+ " ,isnull(v.maxScore,0) as maxScore,isnull(v.examtimes ,0) as examTimes\n"
				+ " from TESTARRANGE  ta inner join PAPER p on ta.PaperID =p.PAPERID  and p.paperID=" + paperID
				+ "\n inner join TESTSTUDENT ts on ts.TestArrangeID = ta.TestArrangeID  \n"
				+ " inner join PAPERDESIGN pd on p.PAPERDESIGNID =pd.PAPERDESIGNID   and p.paperID=" + paperID
				+ "\n inner join Userinfo u on u.userid=ts.studentuserid\n"
				+ " left join View_Answersheet_Score v on v.paperid=" + paperID + " and v.studentid=u.name \n"
				+ " inner join TestSetting st on ts.PaperID =st.PaperID  and ts.PaperID=" + paperID
				+ "\n where ts.StudentUserID =@studentuserid " + Environment.NewLine;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID));
            return dt;
		}

        /// <summary>
        /// 类别，要求可用于考试的试卷列表
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="type"></param>
        /// <param name="addtime"></param>
        /// <returns></returns>
        public static DataTable GetUnQuestionnaireList(int userID, string type, int addtime)
        {
            // Lists the questionnaires (TestMode -2) a student has not committed whose end time
            // plus extra minutes is still ahead, on papers that are not deleted.
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            string sql = " select p.paperid,p.name,ta.testarrangeid,ta.testarrangename,ta.testbegintime,ta.testendtime,pd.score,pd.passingscore,ta.TimeAllocated ,";
            sql += " tt.settings,tt.RegFee,ta.AddTime as TestAddTime,ts.AddTime,ts.RegStatus from teststudent ts  ";
            sql += " inner join testarrange ta on ta.testarrangeid=ts.testarrangeid and studentuserid=@studentuserid ";
            sql += " inner join paper p on p.paperid=ta.paperid ";
            sql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid ";
            sql += " inner join testsetting tt on tt.paperid=p.paperid ";

            sql += " and tt.testmode=-2 ";

            sql += " where p.DeleteFlag=0 and (ts.commitstatus =0 or ts.commitstatus is null) and studentuserid=@studentuserid and DATEADD(mi,isnull(ts.addtime ,0),ta.testendtime)>getdate() ";
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID));
            return dt;
        }

        /// <summary>
        /// 取得未答题的试卷记录数
        /// </summary>
        /// <param name="testarrangeid"></param>
        /// <returns></returns>
        public static int GetUnTestPaperListpersonNum(int testarrangeid)
        {
            // Counts every TESTSTUDENT row of the arrangement, with no status condition. Returns 0
            // when the reader yields no row.
            IDBHelper SQLHelper = DBUtil.GetInstance();
            string sql = " select count(*) person from teststudent ts where testarrangeid=@testarrangeid ";
            using (IDataReader dr = SQLHelper.ExecuteReader(sql, SQLHelper.MakeInParam("testarrangeid", testarrangeid)))
            {
                if (dr.Read())
                {
                    return Convert.ToInt32(dr["person"].ToString());
                }
                dr.Close();
                dr.Dispose();

                return 0;
            }

            
        }

        /// <summary>
        /// 得到历史考试列表
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="username"></param>
        /// <returns></returns>
        public static DataTable GetHistoryPaperList(int userID, string username,string type,string paperName)
        {
            // Lists a student's past tests: rows the student committed, or arrangements whose end
            // time has passed, newest first by begin time. type "task" keeps TestMode -1, and any
            // other value keeps 0 to 9.
            string sql = @" select p.paperid,ts.ExamTimes,ts.MaxScore
                            , ta.TestArrangeID,ta.testbegintime,ta.testendtime,ta.TimeAllocated,p.NAME ,ta.TestArrangeName,p.TotalScore,p.PASSINGSCORE
                            ,ts.BeginTime,ts.Timespell,ts.Committime,ts.status,tt.settings from TESTSTUDENT ts inner join PAPER p on ts.PaperID = p.PAPERID
                             inner join TESTARRANGE ta on ta.TestArrangeID = ts.TestArrangeID
                             inner join userinfo u on u.userid = ts.studentuserid
                             inner join testsetting tt on tt.PaperID = p.PAPERID
                             where 1=1 
                            ";
                
           string strWhere =  " and ts.studentuserid=@studentuserid and p.DeleteFlag=0  and (ts.commitstatus!=0 or ta.testendtime<getdate()) ";
            if (type == "task")
            {
                strWhere += " and tt.testmode=-1 ";
            }else
			{
				strWhere += " and tt.testmode between 0 and 9 ";
			}

            // For tasks the name filter matches the arrangement name. For other types it matches
            // the paper name.
            if (!string.IsNullOrEmpty(paperName))
            {
                if (type == "task")
                {
                    strWhere += " and ta.TestArrangeName like @paperName";
                }
                else
                {
                    strWhere += " and p.name like @paperName";
                }
            }

            string order = "order by ta.testbegintime desc";
            sql += strWhere;
            sql += order;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // @paperName is always bound, wrapped in %, and used only when the name filter was
            // added.
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID), SQLHelper.MakeInParam("paperName", "%" + paperName + "%"));
            return dt;
        }

		[Obsolete()]
        public static DataTable GetHistoryPaperList(int userID, string username,int start,int limit,string type,string paperName, out int count)
		
        {
            // Paged form of the history list. Total count through the out parameter, scores from
            // View_Answersheet_Score, and papers with TestMode above -1 for non-task types.
            string topCount = string.Empty;
            if (limit > 0)
                topCount = " top "+limit;
            string sql = string.Empty;
            string scount = string.Empty;
            string sqlHead = string.Empty;
            string sqlBody = string.Empty;
			sqlHead += "select " + topCount + " p.paperid,isnull(v.examtimes,0) as examtimes,v.FirstScore ,v.LastScore,v.MaxScore" + Environment.NewLine;
			sqlHead += ",ta.TestArrangeID,ta.testbegintime,ta.testendtime,ta.TimeAllocated,p.NAME ,ta.TestArrangeName,pd.SCORE,pd.PASSINGSCORE" + Environment.NewLine;
			sqlHead += ",ts.BeginTime,ts.Timespell,ts.Committime,ts.status,tt.settings" + Environment.NewLine;
            sqlBody = " from  PAPER p inner join teststudent ts on ts.PaperID = p.paperid " + Environment.NewLine;
            sqlBody += " inner join userinfo u on u.userid=ts.studentuserid" + Environment.NewLine;
            sqlBody += " left join View_Answersheet_Score v on v.paperid=p.paperid and v.studentid=u.name " + Environment.NewLine;
            sqlBody += " inner join TESTARRANGE ta on ta.TestArrangeID = ts.TestArrangeID" + Environment.NewLine;
            sqlBody += " inner join paperdesign pd on pd.PAPERDESIGNID = p.PAPERDESIGNID" + Environment.NewLine;
            sqlBody += " inner join testsetting tt on tt.PaperID = p.PAPERID" + Environment.NewLine;
            sqlBody += " where 1=1"+Environment.NewLine;
            String paperWhere = string.Empty;
           paperWhere += " and ts.studentuserid=@studentuserid and p.DeleteFlag=0 ";
           if (type == "task")
           {
               paperWhere += " and tt.testmode=-1 ";
           }else
           {
               paperWhere += " and tt.testmode>-1 ";
           }

            if (!string.IsNullOrEmpty(paperName))
            {
                if (type == "task")
                {
                    paperWhere += " and ta.TestArrangeName like @paperName";
                }
                else
                {
                    paperWhere += " and p.name like @paperName";
                }
            }
            paperWhere += " and (ts.commitstatus!=0 or ta.testendtime<getdate()) ";
            string order = "order by ta.testbegintime desc";
            string mainSql = sqlBody+paperWhere;
            sql = sqlHead+mainSql;
            // The exclusion subquery repeats the body, the filter and the order, so it skips the
            // rows of earlier pages. Example: start 10 with limit 10 returns rows 11 to 20.
            if (start > 0)
            {

                sql += " and p.paperid not in (select top " + start +" p.paperid"+ mainSql +" " + order + ")";
            }
            sql += order;
            
            scount = "select count(*) " + mainSql;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            // The count uses the same body and filter as the page, so it is the total over all
            // pages.
            count = Convert.ToInt32( SQLHelper.ExecuteScalar(scount, SQLHelper.MakeInParam("studentuserid", userID), SQLHelper.MakeInParam("paperName", "%" + paperName + "%")));
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID), SQLHelper.MakeInParam("paperName", "%" + paperName + "%"));
            return dt;
        }

		/// <summary>
		/// 得到历史问卷列表
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="username"></param>
		/// <returns></returns>
		[Obsolete]
        public static DataTable GetHistoryQuestionnaireList(int userID, string username, int start, int limit, string type, out int count)
		{
            // Paged list of a student's questionnaires (TestMode -2) that have an answer sheet,
            // with that sheet's score as ansscore, newest paper first. limit is spliced into top
            // directly, so limit 0 returns no rows. The total goes into count.
            string sql = " select top "+limit+" p.paperid,p.name,ta.testarrangeid,ta.testarrangename,ta.testbegintime, ";
            sql +=" pd.score,pd.passingscore,pd.timeallocated,ans.score as ansscore,tt.settings from teststudent ts  ";
			string sqlJoin = " inner join testarrange ta on ts.testarrangeid=ta.testarrangeid and ts.studentuserid=@studentuserid  ";
			sqlJoin += " inner join paper p on p.paperid=ts.paperid ";
			sqlJoin += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid  ";
            // Answer sheets are matched by studentid = the user name passed as username, not by
            // user ID.
            sqlJoin += " inner join answersheet ans on ans.paperid=p.paperid and ans.studentid=@studentid ";
            sqlJoin += " inner join testsetting tt on tt.paperid=p.paperid ";
			sqlJoin += " and tt.testmode=-2 ";

            sqlJoin += " where ts.studentuserid=@studentuserid ";
            sql += sqlJoin;
            if (start > 0)
            {
                // The exclusion repeats the same joins, so earlier pages are skipped by paperid in
                // the same order.
                sql += " and p.paperid not in(select top "+start+" p.paperid from teststudent ts "+sqlJoin+" order by p.paperid desc) ";
            }
            sql += " order by p.paperid desc ";
            string strCount = " select count(*) from teststudent ts   " + sqlJoin;
             DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            count = Convert.ToInt32(SQLHelper.ExecuteScalar(strCount, SQLHelper.MakeInParam("studentuserid", userID), SQLHelper.MakeInParam("studentid", username)));
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID), SQLHelper.MakeInParam("studentid", username));
            return dt;
		}

		public static DataTable GetHistoryPaperScore(int paperid, int userID, string username,string type)
		{
		    // Returns the score row of one paper for one student, with the best score from
		    // View_answersheet_score matched by the user name. type "task" keeps TestMode -1, and
		    // any other value keeps TestMode 0 or more.
		    string sql = " select  p.paperid,p.CreateID,p.name,ta.testarrangeid,ta.testarrangename,ta.testbegintime, pd.score,pd.passingscore,pd.timeallocated,ans.maxscore,tt.settings from teststudent ts  ";
            sql += " inner join testarrange ta on ts.testarrangeid=ta.testarrangeid and ts.studentuserid=@studentuserid  ";
            sql += " inner join paper p on p.paperid=ts.paperid ";
            sql += " inner join paperdesign pd on pd.paperdesignid=p.paperdesignid  ";
            sql += " inner join View_answersheet_score ans on ans.paperid=p.paperid and ans.studentid=@studentid ";
            sql += " inner join testsetting tt on tt.paperid=p.paperid ";
            if (type == "task")
            {
                sql += " and tt.testmode=-1 ";
            }else
            {
                sql += " and tt.testmode>=0 ";
            }
            sql += " where p.DeleteFlag=0 and ts.studentuserid=@studentuserid and p.paperid=@paperid";
            sql += " order by p.paperid desc ";
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", userID),SQLHelper.MakeInParam("paperid",paperid), SQLHelper.MakeInParam("studentid", username)) ;
            return dt;
		}

        /// <summary>
        /// 得到未报名的考试列表
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <param name="BranchID"></param>
        /// <param name="paperName"></param>
        /// <returns></returns>
        public static DataTable GetUnRegPaperList(int studentUserID, int BranchID,string paperName)
        {
            // Lists arrangements a student can still register for: registration is open now, the
            // arrangement has not ended, and the student has no TestStudent row for the paper yet.
            // RegCount shows how many students are registered. BranchID above 0 limits the list to
            // that branch.
            string strWhere = string.Empty;
            if (BranchID > 0)
            {
                strWhere = " and p.BranchGroupID=" + BranchID;
            }
            if (!string.IsNullOrEmpty(paperName))
            {
                strWhere += " and p.name like @paperName ";
            }
            string sql = " select p.PaperID,p.CreateID,p.name as PaperName,ta.TestArrangeID,ta.testarrangename,ta.testbegintime,ta.testendtime,ta.TimeAllocated,ta.MaxStudentCount ";
            // RegCount counts rows with RegStatus 0 or more for each arrangement, so entries with
            // a negative status are left out.
            sql += " ,(select Count(*) from TestStudent where TestArrangeID=ta.TestArrangeID and RegStatus>=0) as RegCount";
            sql += " from testarrange ta inner join paper p on p.paperid=ta.paperid ";
            sql += " inner join testsetting tt on tt.paperid=p.paperid ";

            // Registration must be switched on (OPENReg=1), and the current time must lie between
            // RegStartTime and RegEndTime, both inclusive with between.
            sql += " where p.DeleteFlag=0 and tt.OPENReg=1 and getdate() between tt.RegStartTime and tt.RegEndTime and ta.TestEndTime>GETDATE() ";
            // Any TestStudent row of the student for the paper, in any arrangement, excludes every
            // arrangement of that paper.
            sql += " and ta.paperID not in (select paperid from TestStudent where StudentUserID=@studentUserID)" + strWhere;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", studentUserID), SQLHelper.MakeInParam("paperName", "%" + paperName + "%"));
            return dt;
        }
        /// <summary>
        /// 得到遇报名的考试列表
        /// </summary>
        /// <param name="studentUserID"></param>
        /// <param name="BranchID"></param>
        /// <param name="paperName"></param>
        /// <returns></returns>
        public static DataTable GetRegPaperList(int studentUserID, int BranchID, string paperName)
        {
            // Lists a student's registrations while the paper's registration period has not ended,
            // with registration time and status. BranchID above 0 limits it to that branch, and
            // paperName filters by paper name.
            string strWhere = string.Empty;
            if (BranchID > 0)
            {
                strWhere = " and p.BranchGroupID=" + BranchID ;
            }
            if (!string.IsNullOrEmpty(paperName))
            {
                strWhere += " and p.name like @paperName ";
            }
            string sql = " select p.paperid,p.name as PaperName,ta.testarrangeid,ta.testarrangename,ta.testbegintime,ta.testendtime,ta.TimeAllocated,ta.MaxStudentCount,ts.RegTime,ts.RegStatus,tt.RegStartTime,tt.RegEndTime ";
            sql += " from testarrange ta inner join paper p on p.paperid=ta.paperid ";
            sql += " inner join TestStudent ts  on ta.TestArrangeID=ts.TestArrangeID ";
            sql += " inner join testsetting tt on tt.paperid=p.paperid ";

            // getdate() < RegEndTime drops registrations once the period closes, even when the
            // test itself is still ahead.
            sql += " where p.DeleteFlag=0 and tt.OPENReg=1 and getdate()< tt.RegEndTime and ts.StudentUserID=@studentUserID" + strWhere;
            DataTable dt = new DataTable();
            IDBHelper SQLHelper = DBUtil.GetInstance();
            SQLHelper.Fill(dt, sql, SQLHelper.MakeInParam("studentuserid", studentUserID), SQLHelper.MakeInParam("paperName", "%" + paperName + "%"));
            return dt;
        }
	}
}
