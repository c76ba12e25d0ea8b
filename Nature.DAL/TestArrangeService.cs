/*
 * Reads and writes exam arrangement rows in TESTARRANGE, together with the TestStudent,
 * ExamInvigilator, ExamLog, AnswerSheet and archive tables that hang off them. Every method is
 * static and gets its own IDBHelper from DBUtil.GetInstance(). Each one builds T-SQL text, binds
 * values through MakeInParam or MakeParameters, and maps the result onto TestArrange objects,
 * ints, id lists or raw DataTables. Readers either fill a DataTable and loop over its rows, or
 * take only the first row of an IDataReader. Writers report whether ExecuteNonQuery touched any
 * rows, or return the new identity from ExecuteScalar. Deletion copies answer sheets, then
 * students, then the arrangement into *_DELETE tables before removing each, in that order.
 */
namespace Nature.DAL
{
    #region using系统命名空间
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using System.Data.OleDb;
    using System.Web;

    using Nature.Model;
    using Nature.DAL.Util;
    using System.Data.Common;
    #endregion

    /// <summary>
    /// The class has no fields, so no call depends on an earlier one, and each method keeps its
    /// connection handling inside the helper it fetches.
    /// </summary>
    public class TestArrangeService
    {
        #region 获取考试安排
        //根据试卷ID查找该试卷的考试安排
        public static List<TestArrange> GetTestArranges(int paperid, string type, int userID)
        {
            // The StudentCount subquery counts TestStudent rows per arrangement, so it is never
            // NULL. AdminUserName is built as chinesename(name). Only chinesename is wrapped in
            // isnull here, so when the left join finds no user, name is NULL and SQL Server's
            // default NULL concatenation makes the whole column NULL. row[2].ToString() then turns
            // that NULL into an empty string.
            string sql = "SELECT [TestArrangeID], [PaperID], isnull(userinfo.chinesename,'')+ '(' + userinfo.name + ')' as AdminUserName,AdminUserID,[TestArrangeName], [TestBeginTime], [TestEndTime], [BeginTestFlag], [AlreadyTest], [IsFreeTimeStart],testarrange.TimeAllocated,AddTime,(select count(*) from teststudent where teststudent.TestArrangeid=testArrange.testarrangeid) as StudentCount,MaxStudentCount,[Place],SN FROM [TESTARRANGE]";
            // The left join keeps arrangements that have no admin user. When type is any non-empty
            // string, the list is also narrowed to rows that userID administers or invigilates.
            // The integer userID is written directly into that filter.
            sql += " left join userinfo on testarrange.adminuserid=userinfo.userid where PaperID=@PaperID";
            //考试安排中的“分配监考老师”功能： 监考老师只要能查看自己被分配监考的考试安排；试题管理员 根据分配时间（老师能看自己的，管理员能看所有的）功能(只针对老师权限)
            if (!string.IsNullOrEmpty(type))
                sql += " and (AdminUserID=@AdminUserID or " + userID + " in(select  userID from ExamInvigilator ei where ei.testarrangeID=TESTARRANGE.TestArrangeID) )";

            // TestArrangeID is the identity column (SyncTESTARRANGE has to switch identity_insert
            // on to write it), so descending order shows the most recently inserted arrangements
            // first.
            sql += " order by testarrangeid desc";

            List<TestArrange> list = new List<TestArrange>();
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            // AdminUserID is bound on both paths, including when type is empty and the SQL never
            // refers to it.
            dbHelper.Fill(dt, sql, new DbParameter[] { dbHelper.MakeInParam("PaperID", paperid), dbHelper.MakeInParam("AdminUserID", userID) });

            foreach (DataRow row in dt.Rows)
            {
                TestArrange ta = new TestArrange();
                // Columns 0 to 7 are read by position, so they must stay in the same order as the
                // SELECT list. Everything after AlreadyTest is read by column name.
                ta.TestArrangeID = Convert.ToInt32(row[0]);
                ta.PaperID = Convert.ToInt32(row[1]);
                ta.AdminUserName = row[2].ToString();
                // AdminUserID can be NULL because of the left join. 0 is passed to DB2Value as the
                // fallback for that case.
                ta.AdminUserID = Convert.ToInt32(DBUtil.DB2Value(row[3], 0));
                ta.TestArrangeName = row[4].ToString();
                // The begin time, end time and BeginTestFlag go straight into Convert without a
                // fallback. A NULL in any of these columns makes Convert.ToDateTime or
                // Convert.ToBoolean throw InvalidCastException for that row, which aborts the
                // whole list.
                ta.TestBeginTime = Convert.ToDateTime(row[5]);
                ta.TestEndTime = Convert.ToDateTime(row[6]);
                ta.BeginTestFlag = Convert.ToBoolean(row[7]);
                ta.AlreadyTest = Convert.ToBoolean(row["AlreadyTest"]);
                ta.IsFreeTimeStart = Convert.ToInt32(DBUtil.DB2Value(row["IsFreeTimeStart"], 0));
                // DB2Value is given 90 as the TimeAllocated fallback. The same 90 is used in
                // GetTestArrangeByID, GetTestArrange and GetTestArrangeByStudentID.
                ta.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(row["TimeAllocated"], 90));
                ta.AddTime = Convert.ToInt32(DBUtil.DB2Value(row["AddTime"], 0));
                ta.MaxStudentCount = Convert.ToInt32(DBUtil.DB2Value(row["MaxStudentCount"], 0));
                ta.Studentcount = Convert.ToInt32(row["StudentCount"]);
                ta.Place = DBUtil.DB2Value(row["Place"], "").ToString();
                ta.SN = DBUtil.DB2Value(row["SN"], "").ToString();
                list.Add(ta);
            }
            return list;
        }

        //根据TestArrangeID查找考试安排
        public static TestArrange GetTestArrangeByID(int testArrangeID)
        {
            // The inner join to paper means an arrangement whose paper row is missing returns
            // null, even though the TESTARRANGE row exists. Both name parts go through isnull, so
            // an arrangement with no user yields "()" rather than an empty string. PaperID,
            // TimeAllocated and SN are qualified with ta. because the joined tables carry columns
            // of the same names.
            string sql = "SELECT [TestArrangeID], ta.[PaperID],[TestArrangeName], [TestBeginTime], [TestEndTime], [BeginTestFlag], [AlreadyTest], [IsFreeTimeStart],IPLimitType,IPRange,IPRangeDirection,ta.TimeAllocated,AddTime,MaxStudentCount,Place,ta.SN ,(select count(*) from teststudent where teststudent.TestArrangeid = ta.testarrangeid) as StudentCount , isnull(userinfo.chinesename, '') + '(' + isnull(userinfo.name, '') + ')' as AdminUserName,AdminUserID  FROM [TESTARRANGE] ta inner join paper p on ta.paperid=p.paperid";
            sql = sql + " left join userinfo on ta.adminuserid=userinfo.userid where TestArrangeID=@testArrangeID";

            IDBHelper dbHelper = DBUtil.GetInstance();
            // Unlike GetTestArranges, this method reads IPLimitType, IPRange and IPRangeDirection,
            // so callers that need the IP settings must use this lookup, GetTestArrange, or the IP
            // update methods.
            using (IDataReader rs = dbHelper.ExecuteReader(sql, dbHelper.MakeParameters("testArrangeID", testArrangeID)))
            {
                // Only the first row is mapped. Returning from inside the using block still
                // disposes the reader.
                if (rs.Read())
                {
                    return new TestArrange
                    {
                        TestArrangeID = Convert.ToInt32(rs["TestArrangeID"]),
                        PaperID = Convert.ToInt32(rs["PaperID"]),
                        AdminUserName = rs["AdminUserName"].ToString(),
                        AdminUserID = Convert.ToInt32(DBUtil.DB2Value(rs["AdminUserID"], 0)),
                        TestArrangeName = rs["TestArrangeName"].ToString(),
                        TestBeginTime = Convert.ToDateTime(rs["TestBeginTime"]),
                        TestEndTime = Convert.ToDateTime(rs["TestEndTime"]),
                        BeginTestFlag = Convert.ToBoolean(rs["BeginTestFlag"]),
                        AlreadyTest = Convert.ToBoolean(rs["AlreadyTest"]),
                        IsFreeTimeStart = Convert.ToInt32(DBUtil.DB2Value(rs["IsFreeTimeStart"], 0)),
                        IPLimitType = Convert.ToInt32(DBUtil.DB2Value(rs["IPLimitType"], 0)),
                        IPRange = DBUtil.DB2Value(rs["IPRange"], "").ToString(),
                        IPRangeDirection = Convert.ToInt32(DBUtil.DB2Value(rs["IPRangeDirection"], 0)),
                        TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(rs["TimeAllocated"], 90)),
                        AddTime = Convert.ToInt32(DBUtil.DB2Value(rs["AddTime"], 0)),
                        MaxStudentCount = Convert.ToInt32(DBUtil.DB2Value(rs["MaxStudentCount"], 0)),
                        Studentcount = Convert.ToInt32(rs["StudentCount"]),
                        Place = DBUtil.DB2Value(rs["Place"], "").ToString(),
                        SN = DBUtil.DB2Value(rs["SN"], "").ToString(),

                    };
                }
                // Reached only when no arrangement matched the ID (or its paper is missing), after
                // which the method returns null.
                rs.Close(); rs.Dispose();
            }
            return null;
        }
        #endregion

        #region 获取参加考试的监考教师
        //获取参加考试的监考教师
        public static List<int> GetMonitorTeacherList(int arrangeID)
        {
            // Returns the invigilators' user IDs in the order the server yields them. Duplicate
            // ExamInvigilator rows give duplicate IDs, and an arrangement without invigilators
            // gives an empty list, never null.
            string sql = "select TestArrangeID,UserID from ExamInvigilator where TestArrangeID=@TestArrangeID";
            List<int> list = new List<int>();
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.Fill(dt, sql, new DbParameter[] {
                dbHelper.MakeInParam("TestArrangeID",arrangeID)
            });

            foreach (DataRow row in dt.Rows)
            {
                list.Add(Convert.ToInt32(row["UserID"]));
            }
            return list;
        }
        #endregion

        #region 获取考试安排名称列表
        //获取考试安排名称列表
        public static List<TestArrange> GetArrangeNameList(int paperid)
        {
            // Only TestArrangeID and TestArrangeName are filled. Every other property of each
            // TestArrange keeps its default value, and there is no ORDER BY.
            string sql = "select testarrangeid,testarrangename from testarrange where paperid=@paperid";
            List<TestArrange> list = new List<TestArrange>();
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.Fill(dt, sql, new DbParameter[]{
                dbHelper.MakeInParam("paperid",paperid)
            });

                foreach (DataRow row in dt.Rows)
                {
                    TestArrange ta = new TestArrange();
                    ta.TestArrangeID = Convert.ToInt32(row[0]);
                    ta.TestArrangeName = row[1].ToString();
                    list.Add(ta);
                }
            return list;
        }
        #endregion

        #region 得到试卷的总时间
        //得到试卷的总时间
        [Obsolete]
        public static PAPERDESIGN GetPaperTotalTime(int paperid)
        {
            // paperdesign is matched to paper by name, not by PaperDesignID. If several designs
            // share the paper's name, only the first row the server returns is used.
            string sql = "select timeallocated,paper.dateused,paper.datestarted,paper.dateended from paperdesign pd inner join paper on pd.name = paper.name where paper.paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("PaperID", paperid) }))
            {
                if (rs.Read())
                {
                    PAPERDESIGN p = new PAPERDESIGN();
                    // TimeAllocated is parsed from its string form. A NULL becomes "" and
                    // int.Parse throws FormatException.
                    p.TimeAllocated = int.Parse(rs[0].ToString());
                    p.DateUsed = Convert.ToDateTime(rs[1]);//试用时间
                    // DateUsed has no fallback, while DateStarted and Dateended fall back to
                    // DateTime.Now. That fallback argument is evaluated on every call, even when
                    // the column holds a value.
                    p.DateStarted = Convert.ToDateTime(DBUtil.DB2Value(rs[2], DateTime.Now));//有效时间起
                    p.Dateended = Convert.ToDateTime(DBUtil.DB2Value(rs[3], DateTime.Now));//有效时间止
                    rs.Close(); rs.Dispose();
                    return p;
                }
                rs.Close(); rs.Dispose();
                return null;
            }
        }
        #endregion

        #region 根据考试安排ID和管理员ID查询出考试安排对象
        //根据考试安排ID和管理员ID查询出考试安排对象
        public static TestArrange GetArrangeByAdminUserID(int arrangeID, int UserID)
        {
            // Both the arrangement ID and adminUserID must match, so the method also serves as an
            // ownership check. It returns null when the arrangement exists but belongs to another
            // admin.
            string sql = "select testArrangeID,PaperID,adminUserID,TestArrangeName,TestBeginTime,TestEndTime,BeginTestFlag,AlreadyTest,IsFreeTimeStart,isinrandomgroup,iplimittype,iprange,iprangedirection,Place from testarrange where testarrangeid=@testarrangeid and adminUserID=@adminUserID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[]{
                dbHelper.MakeInParam("testarrangeid",arrangeID),
                dbHelper.MakeInParam("adminUserID",UserID)
            }))
            {
                if (rs.Read())
                {
                    TestArrange entity = new TestArrange();
                    // Each value goes through ToString and is parsed back. A bit column gives
                    // "True" or "False", which Convert.ToBoolean accepts. Dates round-trip through
                    // the current culture's format. A NULL adminUserID gives "" and int.Parse
                    // throws FormatException.
                    entity.TestArrangeID = int.Parse(rs["testArrangeID"].ToString());
                    entity.PaperID = int.Parse(rs["PaperID"].ToString());
                    entity.AdminUserID = int.Parse(rs["adminUserID"].ToString());
                    entity.TestArrangeName = rs["TestArrangeName"].ToString();
                    entity.TestBeginTime = Convert.ToDateTime(rs["TestBeginTime"].ToString());
                    entity.TestEndTime = Convert.ToDateTime(rs["TestEndTime"].ToString());
                    entity.BeginTestFlag = Convert.ToBoolean(rs["BeginTestFlag"].ToString());
                    entity.AlreadyTest = Convert.ToBoolean(rs["AlreadyTest"].ToString());

                    entity.Place = DBUtil.DB2Value(rs["Place"], "").ToString();
                    rs.Close(); rs.Dispose();
                    return entity;
                }
                rs.Close(); rs.Dispose();
                return null;
            }
        }
        #endregion
        #region 整理试卷安排

        /// <summary>
        /// 整理试卷安排
        /// </summary>
        /// <param name="arrange"></param>
        /// <returns></returns>
        public static bool SyncTESTARRANGE(TestArrange arrange)
        {
            IDBHelper dbHelper = DBUtil.GetInstance();
            // The paper must exist and have deleteflag 0. Otherwise the method returns false
            // before TESTARRANGE is touched.
            string sqlSelectPaper = "select count(*) from paper where paperid=@paperid and deleteflag=0";
            int paperCount = Convert.ToInt32(dbHelper.ExecuteScalar(sqlSelectPaper, new DbParameter[] {             
             dbHelper.MakeInParam("paperid",arrange.PaperID)           
            }));
            if (paperCount == 0)
                return false;
            // The batch below upserts on the caller's TestArrangeID. With identity_insert on, the
            // insert branch can store that explicit ID instead of a generated one. The update
            // branch overwrites every listed column, so the arrangement passed in must be fully
            // populated.
            StringBuilder sbSql = new StringBuilder();
            //如果ID存在，则更新，否则添加
            string sql = @"set identity_insert TESTARRANGE on
if exists(select * from TESTARRANGE where TestArrangeID=@TestArrangeID)
    update TESTARRANGE set PaperID = @PaperID, AdminUserID = @AdminUserID, TestArrangeName = @TestArrangeName, TestBeginTime = @TestBeginTime, TestEndTime = @TestEndTime, BeginTestFlag = @BeginTestFlag, AlreadyTest = @AlreadyTest, IsFreeTimeStart = @IsFreeTimeStart , IPLimitType = @IPLimitType, IPRange = @IPRange, IPRangeDirection = @IPRangeDirection, TimeAllocated = @TimeAllocated, AddTime = @AddTime, MaxStudentCount = @MaxStudentCount, Place = @Place, SN = @SN where TestArrangeID = @TestArrangeID
else
begin
    insert into TESTARRANGE(TestArrangeID,PaperID,AdminUserID,TestArrangeName,TestBeginTime,TestEndTime,BeginTestFlag,AlreadyTest,IsFreeTimeStart,IPLimitType,IPRange,IPRangeDirection,TimeAllocated,AddTime,MaxStudentCount,Place,SN) values
    (@TestArrangeID,@PaperID,@AdminUserID,@TestArrangeName,@TestBeginTime,@TestEndTime,@BeginTestFlag,@AlreadyTest,@IsFreeTimeStart,@IPLimitType,@IPRange,@IPRangeDirection,@TimeAllocated,@AddTime,@MaxStudentCount,@Place,@SN)
end
set identity_insert TESTARRANGE off";

            // Only IPRange, IPRangeDirection, Place and SN go through DBUtil.GetNull. All other
            // values are bound exactly as they sit on the object.
            DbParameter[] paras = new DbParameter[] {
                    dbHelper.MakeInParam("TestArrangeID", arrange.TestArrangeID),
                    dbHelper.MakeInParam("PaperID", arrange.PaperID),
                    dbHelper.MakeInParam("AdminUserID", arrange.AdminUserID),
                    dbHelper.MakeInParam("TestArrangeName", arrange.TestArrangeName),
                    dbHelper.MakeInParam("TestBeginTime", arrange.TestBeginTime),
                    dbHelper.MakeInParam("TestEndTime", arrange.TestEndTime),
                    dbHelper.MakeInParam("BeginTestFlag", arrange.BeginTestFlag),
                    dbHelper.MakeInParam("AlreadyTest", arrange.AlreadyTest),
                    dbHelper.MakeInParam("IsFreeTimeStart", arrange.IsFreeTimeStart),
                    dbHelper.MakeInParam("IPLimitType", arrange.IPLimitType),
                    dbHelper.MakeInParam("IPRange", DBUtil.GetNull(arrange.IPRange)),
                    dbHelper.MakeInParam("IPRangeDirection", DBUtil.GetNull(arrange.IPRangeDirection)),
                    dbHelper.MakeInParam("TimeAllocated", arrange.TimeAllocated),
                    dbHelper.MakeInParam("AddTime", arrange.AddTime),
                    dbHelper.MakeInParam("MaxStudentCount", arrange.MaxStudentCount),
                    dbHelper.MakeInParam("Place", DBUtil.GetNull(arrange.Place)),
                    dbHelper.MakeInParam("SN", DBUtil.GetNull(arrange.SN))
                    };
            // Either branch touches one row when it succeeds, so this returns true. The SET
            // statements add nothing to the affected-row count.
            return (dbHelper.ExecuteNonQuery(sql, paras) > 0);
        }

        #endregion
        #region 获取考试安排  根据SN
        /// <summary>
        /// 获取考试安排  根据SN
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static TestArrange GetTestArrange(string sn)
        {

            // The lookup key is SN, and only the first matching row is mapped. The column list
            // here differs from GetTestArrangeByID (no paper join, no SN column), so an
            // arrangement is found here even if its paper row is gone.
            string sql = "SELECT [TestArrangeID], [PaperID], isnull(userinfo.chinesename,'')+ '(' + isnull(userinfo.name,'') + ')' as AdminUserName,AdminUserID,[TestArrangeName], [TestBeginTime], [TestEndTime], [BeginTestFlag], [AlreadyTest], [IsFreeTimeStart],IPLimitType,IPRange,IPRangeDirection,(select count(*) from teststudent where teststudent.TestArrangeid=testArrange.testarrangeid) as StudentCount,TimeAllocated,AddTime,MaxStudentCount,Place FROM [TESTARRANGE]";
            sql += " left join userinfo on testarrange.adminuserid=userinfo.userid where sn=@sn";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // If GetNull turns a null or empty sn into a database NULL, the comparison sn=NULL
            // matches no row and the method returns null.
            using (IDataReader rs = dbHelper.ExecuteReader(sql, dbHelper.MakeParameters("sn", DBUtil.GetNull(sn))))
            {
                if (rs.Read())
                {
                    return new TestArrange
                    {
                        TestArrangeID = Convert.ToInt32(rs["TestArrangeID"]),
                        PaperID = Convert.ToInt32(rs["PaperID"]),
                        AdminUserName = rs["AdminUserName"].ToString(),
                        AdminUserID = Convert.ToInt32(DBUtil.DB2Value(rs["AdminUserID"], 0)),
                        TestArrangeName = rs["TestArrangeName"].ToString(),
                        TestBeginTime = Convert.ToDateTime(rs["TestBeginTime"]),
                        TestEndTime = Convert.ToDateTime(rs["TestEndTime"]),
                        BeginTestFlag = Convert.ToBoolean(rs["BeginTestFlag"]),
                        AlreadyTest = Convert.ToBoolean(rs["AlreadyTest"]),
                        IsFreeTimeStart = Convert.ToInt32(DBUtil.DB2Value(rs["IsFreeTimeStart"], 0)),
                        IPLimitType = Convert.ToInt32(DBUtil.DB2Value(rs["IPLimitType"], 0)),
                        IPRange = DBUtil.DB2Value(rs["IPRange"], "").ToString(),
                        IPRangeDirection = Convert.ToInt32(DBUtil.DB2Value(rs["IPRangeDirection"], 0)),
                        TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(rs["TimeAllocated"], 90)),
                        AddTime = Convert.ToInt32(DBUtil.DB2Value(rs["AddTime"], 0)),
                        MaxStudentCount = Convert.ToInt32(DBUtil.DB2Value(rs["MaxStudentCount"], 0)),
                        Studentcount = Convert.ToInt32(rs["StudentCount"]),
                        Place = DBUtil.DB2Value(rs["Place"], "").ToString(),
                    };
                }
                // Reached only when no row carries this SN.
                rs.Close(); rs.Dispose();
                return null;
            }
        }
        #endregion
        /// <summary>
        /// 更新考试安排中的考场
        /// </summary>
        /// <param name="testArrangeID"></param>
        /// <param name="examPlace"></param>
        /// <returns></returns>
        public static bool UpdateArrange_ExamPlace(int testArrangeID, string examPlace)
        {
            // The result is always true, even when no arrangement has that ID. Only an exception
            // from ExecuteNonQuery signals failure.
            string sql = "update TestArrange set Place=@examPlace where TestArrangeID=@testArrangeID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("testArrangeID",testArrangeID),
                dbHelper.MakeInParam("examPlace",DBUtil.GetNull(examPlace))
            };
            dbHelper.ExecuteNonQuery(sql, paras);
            return true;
        }
        /// <summary>
        /// Takes a paper ID and returns that paper's paperdesignid, or 0 when the paper does not
        /// exist. A NULL paperdesignid makes Convert.ToInt32 throw.
        /// </summary>
        public static int GetPaperBypaperdesignid(int paperid)
        {
            string sql = "select paperdesignid from paper where paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("PaperID", paperid) }))
            {
                if (rs.Read())
                {
                    int id = Convert.ToInt32(rs[0]);
                    rs.Close(); rs.Dispose();
                    return id;
                }
                rs.Close(); rs.Dispose();
                return 0;
            }
        }

        [Obsolete]
        public static int GetTimellocated(int paperid)
        {
            // The nested select turns the paper ID into its design ID, so the allocated time comes
            // from the design, not from any arrangement. The method returns 0 when either row is
            // missing.
            string sql = "select timeallocated from paperdesign where paperdesignid=(select paperdesignid from paper where paperid=@paperid)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("PaperID", paperid) }))
            {
                if (rs.Read())
                {
                    int id = Convert.ToInt32(rs[0]);
                    rs.Close(); rs.Dispose();
                    return id;
                }
                rs.Close(); rs.Dispose();
                return 0;
            }
        }
        //根据PaperID 获取对应的测验安排ID
        public static int GetTestArrangeId(int paperid)
        {
            // MAX always produces exactly one row. With no arrangements for the paper that row is
            // NULL, and the fallback of 0 passed to DB2Value applies. The highest identity is the
            // most recently inserted arrangement.
            string sql = "select max(testarrangeid) as testarrangeid from testarrange where paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("PaperID", paperid) }))
            {
                if (rs.Read())
                {
                    int id = Convert.ToInt32(DBUtil.DB2Value(rs[0], 0));
                    rs.Close(); rs.Dispose();
                    return id;
                }
                rs.Close(); rs.Dispose();
                return 0;
            }
        }
        [Obsolete]
        public static bool UpdatePaperBypaperdesignid(int paperdesignid, int timeallocated)
        {
            // The time is stored on the design, so every paper sharing that paperdesignid sees the
            // new value.
            string sql = "update paperdesign set timeallocated=@timeallocated where paperdesignid=@paperdesignid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[] {dbHelper.MakeInParam("paperdesignid",paperdesignid),
                                                    dbHelper.MakeInParam("timeallocated",timeallocated)};
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// 延长考试时间
        /// </summary>
        /// <param name="arrangeID">考试安排ID</param>
        /// <param name="AddTime">新的考试结束时间</param>
        /// <returns>是否成功</returns>
        [Obsolete]
        public static bool UpdateArrangeEndTime(int arrangeID, DateTime AddTime)
        {
            // AddTime here is the new absolute end time, not a number of minutes. The addtime
            // column is left unchanged, unlike in UpdateArrangeAddTime.
            string sql = "update testarrange set testendtime=@endTime where testarrangeid=@testarrangeid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{dbHelper.MakeInParam("endTime",AddTime),
                                                      dbHelper.MakeInParam("testarrangeid",arrangeID)       
                                                };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
                return true;
            else
                return false;
        }

        public static int AddArrange(int paperid, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminuserid)
        {
            // newid() gives every new arrangement a fresh GUID in sn, which GetTestArrange can
            // later look up. Columns not listed take whatever defaults the table defines.
            string sql = "insert into testarrange(paperid,testarrangename,isfreetimestart,testbegintime,testendtime,adminuserid,sn) values(@paperid,@testarrangename,@isfreetimestart,@testbegintime,@testendtime,@adminuserid,newid()) ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("paperid",paperid),
                dbHelper.MakeInParam("testarrangename",arrangenname),
                dbHelper.MakeInParam("isfreetimestart",IsFreeTimeStart),
                dbHelper.MakeInParam("testbegintime",startime),
                dbHelper.MakeInParam("testendtime",endtime),
                dbHelper.MakeInParam("adminuserid",adminuserid)
            };
            // Appending SELECT @@IDENTITY to the same batch lets ExecuteScalar return the new key.
            // @@IDENTITY reports the last identity produced on the connection in any scope. The
            // value arrives as a decimal and Convert.ToInt32 narrows it.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, paras));
        }

        /// <summary>
        /// This overload also stores TimeAllocated and passes adminuserid through GetNull. The
        /// six-argument overload binds adminuserid as is.
        /// </summary>
        public static int AddArrange(int paperid, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminuserid, int timeAllocated)
        {
            string sql = "insert into testarrange(paperid,testarrangename,isfreetimestart,testbegintime,testendtime,adminuserid,TimeAllocated,sn) values(@paperid,@testarrangename,@isfreetimestart,@testbegintime,@testendtime,@adminuserid,@timeAllocated,newid()) ";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("paperid",paperid),
                dbHelper.MakeInParam("testarrangename",arrangenname),
                dbHelper.MakeInParam("isfreetimestart",IsFreeTimeStart),
                dbHelper.MakeInParam("testbegintime",startime),
                dbHelper.MakeInParam("testendtime",endtime),
                dbHelper.MakeInParam("adminuserid",DBUtil.GetNull(adminuserid)),
                dbHelper.MakeInParam("timeAllocated",timeAllocated)
            };

            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, paras));
        }

        ///<summary>
        ///添加考试安排固定IP
        ///</summary>
        ///<param name="ta"></param>
        public static int AddArrange(TestArrange ta)
        {
            // SN comes from ta.SN rather than newid(), so callers must supply it. AddTime,
            // MaxStudentCount and Place are not inserted.
            string sql = "insert into testarrange(paperid,adminuserid,testarrangename,testbegintime,testendtime,begintestflag,AlreadyTest,IsFreeTimeStart,IPLimitType,IPRange,IPRangeDirection,TimeAllocated,SN) ";
            sql += " values(@paperid,@adminuserid,@testarrangename,@testbegintime,@testendtime,@begintestflag,@AlreadyTest,@IsFreeTimeStart,@IPLimitType,@IPRange,@IPRangeDirection,@TimeAllocated,@SN) ";
            IDBHelper dbHelper = DBUtil.GetInstance();

            // An empty IPRange is normalised to null on the caller's own object, so the caller
            // sees ta.IPRange changed after the call.
            if (string.IsNullOrEmpty(ta.IPRange))
                ta.IPRange = null;

            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("paperid",ta.PaperID),
                dbHelper.MakeInParam("adminuserid",DBUtil.GetNull(ta.AdminUserID)),
                dbHelper.MakeInParam("testarrangename",ta.TestArrangeName),
                dbHelper.MakeInParam("testbegintime",ta.TestBeginTime),
                dbHelper.MakeInParam("testendtime",ta.TestEndTime),
                dbHelper.MakeInParam("begintestflag",ta.BeginTestFlag),
                dbHelper.MakeInParam("AlreadyTest",ta.AlreadyTest),
                dbHelper.MakeInParam("IsFreeTimeStart",ta.IsFreeTimeStart),
                dbHelper.MakeInParam("IPLimitType",DBUtil.GetNull(ta.IPLimitType)),
                dbHelper.MakeInParam("IPRange",DBUtil.GetNull(ta.IPRange)),
                dbHelper.MakeInParam("IPRangeDirection",DBUtil.GetNull(ta.IPRangeDirection)),
                dbHelper.MakeInParam("TimeAllocated",ta.TimeAllocated),
                dbHelper.MakeInParam("SN",DBUtil.GetNull(ta.SN))
      
            };
            // Same identity retrieval as the other AddArrange overloads.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32(dbHelper.ExecuteScalar(sql, paras));
        }

        /// <summary>
        /// paperid is part of the WHERE clause, so an ID that belongs to another paper updates
        /// nothing and returns false. TimeAllocated is not changed by this overload.
        /// </summary>
        public static bool UpdateArrange(int testarrangeid, string arrangenname, DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminUserID, int paperid)
        {
            string sql = "update TestArrange set testArrangeName=@testArrangeName,testbegintime=@testbegintime,testendtime=@testendtime,isfreetimestart=@isfreetimestart,adminUserID=@adminUserID where testarrangeid=@testarrangeid and paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("testarrangeid",testarrangeid),
                dbHelper.MakeInParam("testarrangename",arrangenname),
                dbHelper.MakeInParam("isfreetimestart",IsFreeTimeStart),
                dbHelper.MakeInParam("testbegintime",startime),
                dbHelper.MakeInParam("testendtime",endtime),
                dbHelper.MakeInParam("adminUserID",DBUtil.GetNull(adminUserID)),
                dbHelper.MakeInParam("paperid",paperid)
            };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        #region 添加一个试卷安排的时候修改试卷安排列表
        public static bool UpdateArrange(int testarrangeid, string arrangenname,
            DateTime startime, DateTime endtime, int IsFreeTimeStart, int adminUserID, int timeAllocated, int paperid)
        {
            string sql = "update TestArrange set testArrangeName=@testArrangeName,testbegintime=@testbegintime,testendtime=@testendtime,isfreetimestart=@isfreetimestart,timeAllocated=@timeAllocated,adminUserID=@adminUserID where testarrangeid=@testarrangeid and paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();

            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("testarrangeid",testarrangeid),
                dbHelper.MakeInParam("testarrangename",arrangenname),
                dbHelper.MakeInParam("isfreetimestart",IsFreeTimeStart),
                dbHelper.MakeInParam("testbegintime",startime),
                dbHelper.MakeInParam("testendtime",endtime),
                dbHelper.MakeInParam("timeAllocated",timeAllocated),
                dbHelper.MakeInParam("adminUserID",DBUtil.GetNull(adminUserID)),
                dbHelper.MakeInParam("paperid",paperid)
            };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 管理员点击开始测试，更新alreadytest为1
        /// </summary>
        /// <param name="testarrangeid">测试安排id</param>
        /// <returns>成功或失败</returns>
        [Obsolete]
        public static bool UpdateArrangeAlreadytest(int testarrangeid)
        {
            // Sets only alreadytest. BeginTestFlag and the times are left as they are.
            string sql = "update TestArrange set alreadytest=1 where testarrangeid=@testarrangeid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("testarrangeid", testarrangeid) }) > 0)
            {
                return true;
            }
            return false;
        }

        //删除测试安排 根据arrangeID 物理删除测验安排
        public static bool DeleteArrange(int testArrangeID)
        {
            // Three separate batches run in this order. Answer sheets go first because their
            // filter reads testarrange and teststudent, which the later batches delete. No
            // transaction is opened here, so a failure in a later batch leaves the earlier archive
            // and delete in place.
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = "";
            sql += "   insert into ANSWERSHEET_DELETE ([STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode])\n";
            sql += "   select [STUDENTID],[PAPERID],[STUDENTNAME],[DATESUBMITTED],[RESULTS],[VALID],[SCORE],[SCORED],[PASSED],[NOTES],[LASTUPDATED],[OfflineMode] from [AnswerSheet] \n";
            // Answer sheets are matched on paper and student name, not on the arrangement. A
            // student enrolled in two arrangements of the same paper loses all their sheets for
            // that paper when either arrangement is deleted.
            sql += "   where paperid=(select paperid from testarrange where testarrangeid=@testarrangeid) and studentid in (select name from userinfo where userid in (select studentuserid from teststudent where testarrangeid=@testarrangeid) )\n";
            sql += "delete from AnswerSheet where PaperID =(select paperid from testarrange where testarrangeid=@testarrangeid) and studentid in  (select name from userinfo where userid in (select studentuserid from teststudent where testarrangeid=@testarrangeid) )\n";
            // The affected-row counts of the first two batches are ignored. Only the last batch
            // decides the result.
            dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("testarrangeid", testArrangeID) });

            // Every TestStudent column is copied, and getdate() fills DeleteTime.
            sql = @"INSERT INTO [dbo].[TESTSTUDENT_DELETE]([TestArrangeID],[StudentUserID],[PaperID],[Position],[CurPosition],[TotalProblems],[FinishedProblems],[LoginTime],[LoginTimes],[BeginTime],[CommitTime],[CommitStatus],[Status],[TimeSpell],[AddTime],[HasPrivatePaper],[PrivatePaper],[ProblemIDs],[PrivatePaperID],[ServerName],[RegStatus],[RegTime],[RegCheckTime],[TestPassword],[ForceReason],[Device],[CreateTime],[LastUpdated],[DeleteTime])
 SELECT[TestArrangeID],[StudentUserID],[PaperID],[Position],[CurPosition],[TotalProblems],[FinishedProblems],[LoginTime],[LoginTimes],[BeginTime],[CommitTime],[CommitStatus],[Status],[TimeSpell],[AddTime],[HasPrivatePaper],[PrivatePaper],[ProblemIDs],[PrivatePaperID],[ServerName],[RegStatus],[RegTime],[RegCheckTime],[TestPassword],[ForceReason],[Device],[CreateTime],[LastUpdated],getdate() from TESTSTUDENT
 where testarrangeid=@testarrangeid
 delete from teststudent where testarrangeid=@testarrangeid";
            dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("testarrangeid", testArrangeID) });
            // One column string feeds both the insert list and the select list, so the two always
            // line up.
            string columns = "[TestArrangeID],[PaperID],[AdminUserID],[TestArrangeName],[TestBeginTime],[TestEndTime],[BeginTestFlag],[AlreadyTest],[IsFreeTimeStart],[IsInRandomGroup],[IPLimitType],[IPRange],[IPRangeDirection],[TimeAllocated],[AddTime],[MaxStudentCount],[Place],[SN]";
            sql = "insert into TESTARRANGE_DELETE (" + columns + ") select " + columns + " from TESTARRANGE where testarrangeid=@testarrangeid" + Environment.NewLine;
            sql += "delete from testarrange where testarrangeid=@testarrangeid";
            // The count covers both the archive insert and the delete. An existing arrangement
            // yields 2, and an unknown ID yields 0, which returns false.
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("testarrangeid", testArrangeID) }) > 0)
                return true;
            return false;
        }

        //删除考试对应的考生
        public static bool DeleteStudentPerson(int testArrangeID)
        {
            // Removes the students without copying them to TESTSTUDENT_DELETE. It returns false
            // when the arrangement had no students.
            string sql = "delete from teststudent where testarrangeid=@testarrangeid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("testarrangeid", testArrangeID) }) > 0)
            {
                return true;
            }
            return false;
        }

        //获取某份试卷的考试总数或考生数
        public static int GetArrangeOrStudentsCount(int paperid, int Num)
        {
            // Num 1 counts arrangements for the paper. Any other value counts TestStudent rows for
            // the paper, and count(testarrangeid) skips rows whose TestArrangeID is NULL.
            string sql = string.Empty;
            if (Num == 1)
                sql = "select count(testarrangeid) as ArrangeCount from testarrange where paperid=@paperid";
            else
                sql = "select count(testarrangeid) as Studentcount from teststudent where paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            // An aggregate query always returns one row, so the result is the count, which is 0
            // when nothing matches.
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("PaperID", paperid) }))
            {
                if (rs.Read())
                {
                    int count = Convert.ToInt32(rs[0]);
                    rs.Close(); rs.Dispose();
                    return count;
                }
                rs.Close(); rs.Dispose();
                return 0;
            }
        }
        [Obsolete]
        public static List<TestArrange> GetTestArrangeByStudentID(int studentUserID)
        {
            // The default lead time is 40 minutes, overridden by the config setting when present.
            // A non-numeric setting makes Convert.ToInt32 throw.
            int preExamMinutes = 40;
            string settingPrepareExamMinitues = ConfigService.GetConfig(ConfigService.Test_PrepareExamMinitues);
            if (!string.IsNullOrEmpty(settingPrepareExamMinitues))
            {
                preExamMinutes = Convert.ToInt32(settingPrepareExamMinitues);
            }
            // The window opens preExamMinutes before the begin time and closes at the end time.
            // For example, a 09:00 start with 40 minutes appears from 08:20. Only enrolments whose
            // CommitStatus is 0 or NULL are returned, and the integer lead time is written
            // directly into DATEADD.
            string sql = "select p.Name as PaperName,ta.TestArrangeID,ta.PaperID,ta.TestArrangeName,ta.TestBeginTime,ta.TestEndTime "
                + ",ta.IsFreeTimeStart,ta.TimeAllocated "
                + " from TestArrange ta "
                + " inner join Paper p on p.PaperID=ta.PaperID "
                + " inner join TestStudent ts on ta.PaperID=ts.PaperID and ta.TestArrangeID=ts.TestArrangeID "  //由于join需要带入ts.TestArrangeID，所以把test_arrange表写在前面，不然在学生端“测试”看不到参加的考试
                + " where ts.StudentUserID=@userid and (ts.CommitStatus = 0 or ts.CommitStatus is null) "
                + " and getdate()>DATEADD(minute,-" + preExamMinutes + ",ta.TestBeginTime) "
                + " and getdate()<ta.TestEndTime order by ta.TestBeginTime desc";
            List<TestArrange> list = new List<TestArrange>();
            DataTable dt = new DataTable();
            IDBHelper dbHelper = DBUtil.GetInstance();
            dbHelper.Fill(dt, sql, new DbParameter[] { dbHelper.MakeInParam("userid", studentUserID) });
            foreach (DataRow row in dt.Rows)
            {
                TestArrange ta = new TestArrange();
                ta.TestArrangeID = Convert.ToInt32(row["TestArrangeID"]);
                // The display name is built as "PaperName--TestArrangeName". Callers that need the
                // bare arrangement name must not use this list.
                ta.TestArrangeName = row["PaperName"].ToString() + "--" + row["TestArrangeName"].ToString();
                ta.PaperID = Convert.ToInt32(row["PaperID"]);
                ta.TestBeginTime = Convert.ToDateTime(row["TestBeginTime"]);
                ta.TestEndTime = Convert.ToDateTime(row["TestEndTime"]);
                ta.IsFreeTimeStart = Convert.ToInt32(DBUtil.DB2Value(row["IsFreeTimeStart"], 0));
                ta.TimeAllocated = Convert.ToInt32(DBUtil.DB2Value(row["TimeAllocated"], 90));
                list.Add(ta);
            }
            return list;
        }

        //获取试卷安排列表及其相关的试卷信息
        public static DataTable GetTestArrangeInfoByAdminID(int adminUserID, int start, int limit, out int count, Dictionary<string, string> dicPara)
        {
            #region 条件
            // Dictionary keys are matched case-insensitively. Unknown keys and empty values add
            // nothing. Each recognised key appends one AND clause, and the same condition string
            // is reused in the page query, its skip subquery and the count query.
            string condition = "";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<DbParameter> paras = new List<DbParameter>();
            foreach (var keyValue in dicPara)
            {
                if ("Name".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase) || "PaperName".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " AND P.NAME like @strPaperName ";
                        // The value is wrapped in % so the paper name only has to contain it. LIKE
                        // wildcards inside the value still act as wildcards.
                        paras.Add(dbHelper.MakeInParam("strPaperName", "%" + keyValue.Value + "%"));
                    }
                }
                else if ("fromtime".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " and ta.TestBeginTime>=@fromtime";
                        // string.Format with {0:G} returns a string argument unchanged, so the raw
                        // text is bound and SQL Server converts it when comparing with
                        // TestBeginTime.
                        paras.Add(dbHelper.MakeInParam("fromtime", string.Format("{0:G}", keyValue.Value)));
                    }
                }
                else if ("totime".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " and ta.TestEndTime<=@totime";
                        paras.Add(dbHelper.MakeInParam("totime", string.Format("{0:G}", keyValue.Value)));
                    }
                }
                else if ("arrangeState".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        // Any non-empty value adds this filter. When the begin time is not after
                        // the end time, a future begin implies a future end, so the clause keeps
                        // every arrangement that has not yet ended.
                        condition += " AND (ta.TestBeginTime > GETDATE() or GETDATE() < ta.TestEndTime ) ";
                    }
                }
                else if ("BranchGroupID".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " and P.CreateID in (select UserID from USERINFO where BranchGroupID=@BranchGroupID )";
                        paras.Add(dbHelper.MakeInParam("BranchGroupID", keyValue.Value));
                    }
                }
                else if ("CourseID".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value) && keyValue.Value != "0")
                    {
                        // A value of "0" or an empty value skips the course filter. Otherwise the
                        // output of DALUtil.CheckIntArray is written directly inside IN (...).
                        string courseID = DALUtil.CheckIntArray(keyValue.Value);
                        condition += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + courseID + ") ) ";
                    }
                }
            }

            // A positive adminUserID limits the list to arrangements the user invigilates or
            // administers. 0 or a negative value lists everything, but the parameter is still
            // added below.
            if (adminUserID > 0)
                condition += " and ( ta.TestArrangeID in (select TestArrangeId from ExamInvigilator where userid=@AdminUserID) or ta.AdminUserID=@AdminUserID )";

            #endregion
            //获取记录SQL
            string sql = "";
            // view repeats the main query's joins so the skip subquery filters exactly the same
            // rows.
            string view = @"inner join Paper p on p.DeleteFlag=0 and ta.PaperID=p.Paperid 
 inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID";
            // Paging takes the top limit rows that are not among the top start rows under the same
            // filter and order. For example, start 20 and limit 10 gives rows 21 to 30. Both
            // numbers are written into the SQL text.
            sql = @"select top " + limit + @" ta.TestArrangeID,ta.PaperID,ta.TestArrangeName,ta.alreadyTest,ta.TestBeginTime,ta.TestEndTime,ta.Place
 ,ta.BeginTestFlag,ta.AlreadyTest,ta.IsFreeTimeStart,p.Pwd,p.Name as PaperName
 ,pd.PASSINGSCORE,pd.SCORE,ta.TIMEALLOCATED ";

            // StudentCount is computed per arrangement by a correlated count over teststudent.
            sql += @"
,(select count(*) from teststudent where TestArrangeid=ta.testarrangeid) as StudentCount
from TestArrange ta 
 inner join Paper p on p.DeleteFlag=0 and ta.PaperID=p.Paperid 
 inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID 
 where 1=1 " + condition
 + @"
 and ta.TestArrangeID not in ( select top " + start + " TestArrangeID from TestArrange ta " + view + " where 1=1 " + condition + " order by ta.TestBeginTime desc,ta.TestarrangeID) ";

            // This ordering must match the skip subquery's order, or rows would be skipped or
            // repeated between pages. TestArrangeID breaks ties between equal begin times.
            sql += @"
 order by ta.TestBeginTime desc,ta.TestArrangeID";

            //获取数量SQL
            string sqlCount = @"select count(*) number from TestArrange ta 
 inner join Paper p on p.DeleteFlag=0 and ta.PaperID=p.Paperid 
 inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID 
 where 1=1 ";
            // The count uses the same filters without paging, giving the total that the page
            // belongs to.
            sqlCount += condition;
            //设置参数
            paras.Add(dbHelper.MakeInParam("adminUserID", adminUserID));
            // The total count is run before the page query, and both receive arrays built from the
            // same parameter list.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(sqlCount, paras.ToArray()));

            //获取记录列表
            DataTable dt = new DataTable();
            // The caller receives the raw DataTable with the column names from the SELECT above.
            dbHelper.Fill(dt, sql, paras.ToArray());
            return dt;
        }

        /// <summary>
        /// 所有测验安排
        /// </summary>
        /// <param name="start"></param>
        /// <param name="limit"></param>
        /// <param name="count"></param>
        /// <param name="dicPara"></param>
        /// <returns></returns>
        public static DataTable GetTestArrangeInfoByAdminID(int start, int limit, out int count, Dictionary<string, string> dicPara)
        {
            #region 条件
            // This overload applies the same key handling as the one above. It then adds a
            // category filter and an invigilator filter, and it joins TestSetting and userinfo.
            string condition = "";
            IDBHelper dbHelper = DBUtil.GetInstance();
            List<DbParameter> paras = new List<DbParameter>();
            foreach (var keyValue in dicPara)
            {
                if ("Name".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase) || "PaperName".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " AND P.NAME like @strPaperName ";
                        paras.Add(dbHelper.MakeInParam("strPaperName", "%" + keyValue.Value + "%"));
                    }
                }
                else if ("fromtime".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " and ta.TestBeginTime>=@fromtime";
                        paras.Add(dbHelper.MakeInParam("fromtime", string.Format("{0:G}", keyValue.Value)));
                    }
                }
                else if ("totime".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " and ta.TestEndTime<=@totime";
                        paras.Add(dbHelper.MakeInParam("totime", string.Format("{0:G}", keyValue.Value)));
                    }
                }
                else if ("arrangeState".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " AND (ta.TestBeginTime > GETDATE() or GETDATE() < ta.TestEndTime ) ";
                    }
                }
                else if ("BranchGroupID".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value))
                    {
                        condition += " and P.CreateID in (select UserID from USERINFO where BranchGroupID=@BranchGroupID )";
                        paras.Add(dbHelper.MakeInParam("BranchGroupID", keyValue.Value));
                    }
                }
                else if ("CourseID".Equals(keyValue.Key, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(keyValue.Value) && keyValue.Value != "0")
                    {
                        string courseID = DALUtil.CheckIntArray(keyValue.Value);
                        condition += " and exists (select pc.PAPERID from PaperCourse pc where pc.PAPERID = p.paperid and CourseID in (" + courseID + ") ) ";
                    }
                }
            }


            // If the category key is present and non-empty, Category must equal it. If it is
            // present but empty, there is no category filter. If it is absent, Category>=0 is
            // required. So {} keeps categories of 0 and above, and {"category":""} keeps all of
            // them. A non-numeric category makes Convert.ToInt32 throw.
            if (dicPara.ContainsKey("category"))
            {
                if (!string.IsNullOrEmpty(dicPara["category"]))
                {
                    int cat = Convert.ToInt32(dicPara["category"]);
                    condition += " and ts.Category=" + cat;
                }
            }
            else
                condition += " and  ts.Category>=0";
            //加上教师分配的条件
            if (dicPara.ContainsKey("AdminUserID"))
            {
                // Here the AdminUserID key only matches ExamInvigilator assignments, not
                // ta.AdminUserID. A value of 0 or below adds nothing, and an empty string makes
                // Convert.ToInt32 throw.
                int teacher = Convert.ToInt32(dicPara["AdminUserID"]);
                if (teacher > 0)
                    condition += " and (ta.TestArrangeID in (select TestArrangeId from ExamInvigilator where userid=" + teacher + "))";
            }
            #endregion
            //获取记录SQL
            string sql = "";
            // The skip subquery's joins; TestSetting is joined separately in front of them so that
            // ts.Category in the condition resolves.
            string view = @"inner join Paper p on ta.PaperID=p.Paperid  and p.DeleteFlag=0 inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID";
            // u.name and u.chinesename come from a left join, so arrangements without a user keep
            // their row with NULLs.
            sql = @"select top " + limit + @" ta.TestArrangeID,ta.PaperID,ta.TestArrangeName,ta.alreadyTest,ta.TestBeginTime,ta.TestEndTime,u.name,u.chinesename,ta.Place
 ,ta.BeginTestFlag,ta.AlreadyTest,ta.IsFreeTimeStart,p.Pwd, p.Name as PaperName
 ,pd.PASSINGSCORE,pd.SCORE,ta.TIMEALLOCATED ";
            // A paper with more than one TestSetting row would appear once per setting in both the
            // page and the count, because ts is an inner join.
            sql += @"
,(select count(*) from teststudent where TestArrangeid=ta.testarrangeid) as StudentCount
from TestArrange ta 
 inner join Paper p on ta.PaperID=p.Paperid  and p.DeleteFlag=0
 inner join TestSetting ts on ts.PaperID=p.Paperid  and p.DeleteFlag=0 
 inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID  and p.DeleteFlag=0 
 left join userinfo u on ta.AdminUserID=u.userID 
 where 1=1 " + condition

 + @"
 and ta.TestArrangeID not in (select top " + start + " TestArrangeID from TestArrange ta " +
                      " inner join TestSetting ts on ts.PaperID = ta.Paperid " + view + " where 1=1 " + condition + " order by ta.TestBeginTime desc,ta.TestarrangeID) ";
            // This ordering must stay identical to the skip subquery's order for the page
            // boundaries to hold.
            sql += @"
 order by ta.TestBeginTime desc,ta.TestarrangeID";

            //获取数量SQL
            string sqlCount = @"select count(*) number from TestArrange ta 
 inner join Paper p on ta.PaperID=p.Paperid 
 inner join TestSetting ts on ts.PaperID=p.Paperid 
 inner join PaperDesign pd on p.PaperDesignID=pd.PaperDesignID 
 where p.DeleteFlag=0 ";

            // The count query checks DeleteFlag in its WHERE rather than in the join and omits
            // userinfo, but it filters the same rows.
            sqlCount += condition;
            //设置参数
            count = Convert.ToInt32(dbHelper.ExecuteScalar(sqlCount, paras.ToArray()));

            //获取记录列表
            DataTable dt = new DataTable();
            // The parameter list holds only the dictionary-driven parameters. No AdminUserID
            // parameter exists in this overload, because its teacher ID is written into the text.
            dbHelper.Fill(dt, sql, paras.ToArray());
            return dt;
        }
        /// <summary>
        /// 得到测试试卷安排的所有表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAlltestArrageTable()
        {
            // Returns every column of every arrangement with no filter or ordering.
            string sql = "select * from testarrange";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql);
            return dt;
        }

        /// <summary>
        /// 通过安排的ID 获得对应的paper的ID
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static int GetPaperIDByTestArrangeID(int arrangeID)
        {
            // Returns 0 for an unknown arrangement. RegTestArrange relies on this lookup to fill
            // TestStudent.PaperID.
            string sql = "select paperID from testarrange where TestArrangeID=@testArrangeID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("testArrangeID", arrangeID) }))
            {
                if (rs.Read())
                {
                    int i = Convert.ToInt32(rs[0]);
                    rs.Close(); rs.Dispose();
                    return i;
                }
                rs.Close(); rs.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// 获取考试所有加时分钟数的总和
        /// </summary>
        /// <param name="arrangeID"></param>
        /// <returns></returns>
        public static int GetAddTimeNumberSum(int arrangeID)
        {
            // EventMessage of each AddTime log row is cast to int and summed. A non-numeric
            // message makes the query fail. No matching rows gives NULL, which is returned as 0.
            string sql = "select sum(cast( EventMessage as int) ) as addtimeSum from ExamLog where testArrangeID=@testArrangeID and (EventType='AddTime')";
            IDBHelper dbHelper = DBUtil.GetInstance();
            using (IDataReader rs = dbHelper.ExecuteReader(sql, new DbParameter[] { dbHelper.MakeInParam("testArrangeID", arrangeID) }))
            {
                if (rs.Read())
                {
                    // The summed minutes, with 0 passed to DB2Value as the fallback for a NULL
                    // sum.
                    int isInRandomGroup = Convert.ToInt32(DBUtil.DB2Value(rs["addtimeSum"], 0));
                    rs.Close(); rs.Dispose();
                    return isInRandomGroup;
                }
                rs.Close(); rs.Dispose();
                return 0;
            }
        }

        //更新机位IP范围
        public static bool UpdateArrangeIPRange(int testArrangeID, string IPRange, int IPRangeDirection)
        {
            // Saving a range always switches IPLimitType to 1, whatever the previous limit type
            // was.
            string sql = "update TestArrange set IPRange=@IPRange,IPRangeDirection=@IPRangeDirection, IPLimitType=1 where TestArrangeID=@testArrangeID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("testArrangeID",testArrangeID),
                dbHelper.MakeInParam("IPRange",IPRange),
                dbHelper.MakeInParam("IPRangeDirection",IPRangeDirection)
            };
            dbHelper.ExecuteNonQuery(sql, paras);

            sql = "update TestStudent set Position=null where TestArrangeID=@testArrangeID "; //如果设置了从固定IP, 重设置了IP范围，需要把原来可能设置了的固定IP清掉
            // The result reflects only the Position reset. An arrangement with no students returns
            // false even though its IP range was saved.
            if (dbHelper.ExecuteNonQuery(sql, new DbParameter[] { dbHelper.MakeInParam("testArrangeID", testArrangeID) }) > 0)
            {
                return true;
            }
            return false;
        }

        //更新机位限制类型
        public static bool UpdateArrangeIPLimitType(int testArrangeID, int limitType)
        {
            // Returns false when no arrangement has this ID. Positions in TestStudent are not
            // touched here.
            string sql = "update TestArrange set IPLimitType=@limitType where TestArrangeID=@testArrangeID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("testArrangeID",testArrangeID),
                dbHelper.MakeInParam("limitType",limitType)
            };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 设置测验安排是否随机出题
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="bRandomGroup"></param>
        /// <returns></returns>
        [Obsolete]
        public static bool UpdateArrangeIsInRandomGroupByPaperID(int paperid, bool bRandomGroup)
        {
            // Changes every arrangement of the paper at once. It returns false when the paper has
            // none.
            string sql = "update TestArrange set IsInRandomGroup=@bRandomGroup where paperid=@paperid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("paperid",paperid),
                dbHelper.MakeInParam("bRandomGroup",bRandomGroup)
            };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        //设置考试人数上限
        public static bool UpdateArrangeMaxStudentCount(int arrangeID, int maxStudentCount)
        {
            // The value is stored as given. Nothing here compares it with the current
            // StudentCount.
            string sql = "update TestArrange set MaxStudentCount=@maxStudentCount where TestArrangeID=@arrangeID";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("arrangeID",arrangeID),
                dbHelper.MakeInParam("maxStudentCount",maxStudentCount)
            };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// 报名考试*学生
        /// </summary>
        /// <param name="testArrangeID">试卷安排ID</param>
        /// <param name="userID">学生ID</param>
        /// <returns></returns>
        public static bool RegTestArrange(int testArrangeID, int userID)
        {
            // Registers with TotalProblems 0.
            return RegTestArrange(testArrangeID, userID, 0);
        }

        public static bool RegTestArrange(int testArrangeID, int userID, int totalProblems)
        {
            // RegTime is set by the server's getdate(), not by the web server's clock.
            string sql = "insert into TestStudent(paperID,TestArrangeID,StudentUserID,RegTime,RegStatus,TotalProblems) Values(@paperID,@testArrangeID,@studentUserID,getdate(),@regStatus,@TotalProblems)";
            IDBHelper dbHelper = DBUtil.GetInstance();
            int regStatus = 0;
            // An unknown arrangement gives paperID 0, and the insert still runs with that value.
            int paperID = GetPaperIDByTestArrangeID(testArrangeID);//试卷ID
            string regCheckSql = "select IsRegCheck from TestSetting where paperid=@paperID";
            // If the paper's TestSetting has IsRegCheck set, the registration starts at -1,
            // otherwise at 0. With no TestSetting row, ExecuteScalar yields null, the fallback of
            // 0 passed to DB2Value applies, and the status is 0.
            regStatus = Convert.ToBoolean(DBUtil.DB2Value(dbHelper.ExecuteScalar(regCheckSql, new DbParameter[] { dbHelper.MakeInParam("paperID", paperID) }), 0)) ? -1 : 0;

            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("testArrangeID",testArrangeID),
                dbHelper.MakeInParam("paperID",paperID),
                dbHelper.MakeInParam("studentUserID",userID),
                dbHelper.MakeInParam("regStatus",regStatus),
                dbHelper.MakeInParam("TotalProblems",totalProblems)
            };
            // The method returns true regardless of the affected-row count. Nothing here checks
            // for an existing registration of the same student.
            dbHelper.ExecuteNonQuery(sql, paras);

            return true;
        }

        /// <summary>
        /// 报考名单
        /// </summary>
        /// <param name="testArrangeID">试卷安排ID</param>
        /// <param name="start">取前多少条</param>
        /// <param name="limit">取后多少条</param>
        /// <param name="count">总共多少条</param>
        /// <returns>返回取出的数据</returns>
        /// <param name="status">0：表示待审核；1: 审核通过；2：审核未通过 3:全部报考</param>
        /// <returns></returns>
        public static DataTable GetArrangeRegStudents(int testArrangeID, int start, int limit, int status, out int count)
        {
            // The status argument selects which registrations are listed and counted, as traced
            // below.
            IDBHelper dbHelper = DBUtil.GetInstance();
            string sql = " select top " + limit + " u.userid,u.[Name],ts.RegTime,ts.RegStatus,ts.PaperID  from TestStudent ts inner join UserInfo u on u.UserID=ts.StudentUserID where ts.TestArrangeID=@testArrangeID  ";
            string skipSql = "select top " + start + " studentUserID from TestStudent where TestArrangeID=@testArrangeID ";
            string sqlcount = " select count(*) as number from TestStudent where testarrangeid=@testArrangeID";
            List<DbParameter> paras = new List<DbParameter>();
            paras.Add(dbHelper.MakeInParam("testArrangeID", testArrangeID));
            // Status 0 matches RegStatus<=0, so the -1 set by RegTestArrange is included. Status 1
            // or 2, or any negative value, matches exactly, so -1 lists only -1 rows. Status 3 or
            // 999 lists everyone. Any other value, such as 5, is treated as 1.
            if (status == 0)
            {
                sql += " and RegStatus<=@status";
                skipSql += " and RegStatus<=@status";
                sqlcount += " and RegStatus<=@status";
                paras.Add(dbHelper.MakeInParam("status", status));
            }
            else if (status < 3)
            {
                sql += " and RegStatus=@status";
                skipSql += " and RegStatus=@status";
                sqlcount += " and RegStatus=@status";
                paras.Add(dbHelper.MakeInParam("status", status));
            }
            else if (status == 3 || status == 999) { 
                // 3 与 999 为所有学生，包括已通过 未通过 未审核

            } else {
                //不是传入0，1，2，3，标明传入的参数有问题，设置为 1 已通过
                status = 1;
                sql += " and RegStatus=@status";
                skipSql += " and RegStatus=@status";
                sqlcount += " and RegStatus=@status";
                paras.Add(dbHelper.MakeInParam("status", status));
            }

            // Paging skips the first `start` studentUserIDs from skipSql. Neither query has an ORDER
            // BY, so page boundaries depend on the order the server returns rows in.
            sql += " and u.userID not in (" + skipSql + ")";
            DataTable dt = new DataTable();
            dbHelper.Fill(dt, sql, paras.ToArray());

            // The count uses the same status filter without paging, so it is the total across all
            // pages.
            count = Convert.ToInt32(dbHelper.ExecuteScalar(sqlcount,paras.ToArray()));
            return dt;
        }

        //修改报名状态 候选用户对应的状态有 待审核0 已通过 1 未通过 2
        public static bool UpdateTestStudentRegStatus(int arrangeID, string userIDs, int regStatus)
        {
            // The ID list goes through DALUtil.CheckIntArray and is written directly into IN
            // (...). A null or empty userIDs replaces the query, so every student in the
            // arrangement gets the new status.
            string sql = "update TestStudent set RegStatus=@regStatus where TestArrangeID=@arrangeID and StudentUserID in (" + DALUtil.CheckIntArray(userIDs) + ")";
            if (string.IsNullOrEmpty(userIDs))
            {
                sql = "update TestStudent set RegStatus=@regStatus where TestArrangeID=@arrangeID";
            }
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{
                dbHelper.MakeInParam("arrangeID",arrangeID),
                dbHelper.MakeInParam("regStatus",regStatus)
            };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The caller supplies both the extra minutes and the already computed new end time. The
        /// method does not derive one from the other: it sets testendtime to time and adds the
        /// minutes to addtime, so addtime 10 with 15 minutes becomes 25.
        /// </summary>
        public static bool UpdateArrangeAddTime(int arrangeID, int addMinutes, DateTime time)
        {
            //更新考试结束时间。
            string sql = "update testarrange set testendtime=@endTime,addtime=addtime+@minutes where testarrangeid=@testarrangeid";
            IDBHelper dbHelper = DBUtil.GetInstance();
            DbParameter[] paras = new DbParameter[]{dbHelper.MakeInParam("minutes",addMinutes),
                                                      dbHelper.MakeInParam("endTime",time),
                                                      dbHelper.MakeInParam("testarrangeid",arrangeID)       
                                                };
            if (dbHelper.ExecuteNonQuery(sql, paras) > 0)
                return true;
            else
                return false;
        }
    }
}
