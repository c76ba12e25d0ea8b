/*
 * Static data-access methods read and write rows of the testsetting table, keyed by paper id, and
 * a few touch the paper and testarrange tables. Each call gets a helper from DBUtil.GetInstance(),
 * builds parameterized SQL with MakeInParam, and then does one of two things: it maps the first
 * row of a reader into a TestSetting, PAPER or string, or it turns the affected-row count into a
 * bool. The class holds no fields, so calls can come in any order. Reads return null or false when
 * no row matches. Writes return true only when at least one row changed. Several insert and update
 * overloads write different column subsets, and SaveTestSetting inserts or updates in a single
 * batch.
 */
using System;
using System.Collections.Generic;
using Nature.DAL.Util;
using Nature.Model;
using System.Data.Common;
using System.Data;

namespace Nature.DAL
{
    public class TestSettingService
    {
        /// <summary>
        /// 获取试考的参数
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <returns></returns>
        [Obsolete]
        public static string GetTestSettingInfo(int paperid)
        {
            // Returns the raw settings column of the first matching row. A row whose settings
            // column is database null yields an empty string, because DBNull.ToString() is empty.
            // No row at all yields null.
            String sql = "select * from testsetting where paperid=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            // The using block disposes the reader even if the read or a conversion throws. The
            // explicit Close and Dispose calls in each branch run before the early return.
            using (IDataReader dr = helper.ExecuteReader(sql,
                helper.MakeInParam("paperid", paperid)))
            {
                if (dr.Read())
                {
                    string info = dr["settings"].ToString();
                    dr.Close();
                    dr.Dispose();
                    return info;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return (null);
                }
            }
        }
        /// <summary>
        /// 保存试卷参数
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static bool UpdateTestSettingInfo(int paperid, string settings)
        {
            // Only an existing row is changed. If the paper has no testsetting row, the update
            // touches nothing, no row is inserted, and the method returns false.
            string sql = "update testsetting set settings=@settings where paperid=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbp = new DbParameter[]
            {
                helper.MakeInParam("paperid",paperid),
                helper.MakeInParam("settings",settings)
            };
            int result = helper.ExecuteNonQuery(sql, dbp);
            // The bool reflects rows affected: 1 or more gives true, and 0 gives false.
            if (result > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// 获取试卷全部信息
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <returns></returns>
        public static TestSetting GetTestSetting(int paperid)
        {
            // The inner join with paper means a testsetting row whose paper row is missing returns
            // null here, just as a missing testsetting row does. FixedTime and AutoChange come
            // from paper and the rest come from testsetting.
            string sql = "select ts.paperid,ts.status,ts.IsInRandomGroup,ts.Settings,ts.TestMode,ts.PaperIDs ,p.FixedTime,p.AutoChange ,ts.OpenReg,ts.IsRegCheck,ts.RegFee,ts.RegStartTime,ts.RegEndTime,ts.Category,ts.IsPasswordLogin from testsetting ts";
            sql += " inner join paper p on p.paperid=ts.paperid where ts.paperid=@paperid ";
            IDBHelper helper = DBUtil.GetInstance();
            TestSetting testset = new TestSetting();
            using (IDataReader dr = helper.ExecuteReader(sql,
                helper.MakeInParam("paperid", paperid)))
            {
                // Only the first row is read. Nullable columns go through DB2Value with a
                // per-column fallback, while paperid, status, Settings and TestMode are converted
                // directly.
                if (dr.Read())
                {
                    testset.PaperID = Convert.ToInt32(dr["paperid"]);
                    testset.Status = Convert.ToInt32(dr["status"]);
                    testset.settings = Convert.ToString(dr["Settings"]);
                    testset.TestMode = Convert.ToInt32(dr["TestMode"]);
                    testset.PaperIDs = Convert.ToString(DBUtil.DB2Value(dr["PaperIDs"], ""));
                    testset.FixedTime = Convert.ToBoolean(DBUtil.DB2Value(dr["FixedTime"], false));
                    testset.AutoChange = Convert.ToBoolean(DBUtil.DB2Value(dr["AutoChange"], false));
                    // OpenReg and IsRegCheck get the int fallback 0, which Convert.ToBoolean turns
                    // into false.
                    testset.OpenReg = Convert.ToBoolean(DBUtil.DB2Value(dr["OPENReg"], 0));
                    testset.IsRegCheck = Convert.ToBoolean(DBUtil.DB2Value(dr["IsRegCheck"], 0));
                    testset.RegFee = Convert.ToDecimal(DBUtil.DB2Value(dr["RegFee"], 0));
                    // The registration times get DateTime.Now as their fallback, so a null
                    // RegStartTime or RegEndTime shows up as the moment of the read, not as a
                    // fixed date.
                    testset.RegStartTime = Convert.ToDateTime(DBUtil.DB2Value(dr["RegStartTime"], DateTime.Now));
                    testset.RegEndTime = Convert.ToDateTime(DBUtil.DB2Value(dr["RegEndTime"], DateTime.Now));
                    testset.Category = Convert.ToInt32(DBUtil.DB2Value(dr["Category"], 0));
                    testset.IsPasswordLogin = Convert.ToBoolean(DBUtil.DB2Value(dr["IsPasswordLogin"], false));
                    dr.Close();
                    dr.Dispose();
                    return testset;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return (null);
                }
            }
        }
        /// <summary>
        /// 获取试卷的考试安排全部信息
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <returns></returns>
        public static TestSetting GetTaskSetting(int paperid)
        {
            // Testarrange is added to the joins of GetTestSetting. A paper with no arrangement row
            // returns null, and a paper with several arrangements yields one row per arrangement.
            // Only the first row the reader returns is used, and the SQL sets no order.
            string sql = "select ts.paperid,ts.status,ts.IsInRandomGroup,ts.Settings,ts.TestMode,ts.PaperIDs ,p.name paperName,p.FixedTime,p.AutoChange,  ts.OpenReg,ts.IsRegCheck,ts.RegFee,ts.RegStartTime,ts.RegEndTime , ta.testarrangename,ta.testbegintime,ta.testendtime,ta.timeallocated  from testsetting ts";
            sql += " inner join paper p on p.paperid=ts.paperid inner join testarrange ta on ta.paperid=p.paperid where ts.paperid=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            TestSetting testset = new TestSetting();
            using (IDataReader dr = helper.ExecuteReader(sql,
                helper.MakeInParam("paperid", paperid)))
            {
                if (dr.Read())
                {
                    testset.PaperID = Convert.ToInt32(dr["paperid"]);
                    testset.Status = Convert.ToInt32(dr["status"]);
                    // This method also fills IsInRandomGroup, converting the column directly
                    // without a fallback.
                    testset.IsInRandomGroup = Convert.ToBoolean(dr["IsInRandomGroup"]);
                    testset.settings = Convert.ToString(dr["Settings"]);
                    testset.TestMode = Convert.ToInt32(dr["TestMode"]);
                    testset.PaperIDs = Convert.ToString(DBUtil.DB2Value(dr["PaperIDs"], ""));
                    testset.FixedTime = Convert.ToBoolean(DBUtil.DB2Value(dr["FixedTime"], false));
                    testset.AutoChange = Convert.ToBoolean(DBUtil.DB2Value(dr["AutoChange"], false));
                    testset.OpenReg = Convert.ToBoolean(DBUtil.DB2Value(dr["OPENReg"], 0));
                    testset.IsRegCheck = Convert.ToBoolean(DBUtil.DB2Value(dr["IsRegCheck"], 0));
                    testset.RegFee = Convert.ToDecimal(DBUtil.DB2Value(dr["RegFee"], 0));
                    testset.RegStartTime = Convert.ToDateTime(DBUtil.DB2Value(dr["RegStartTime"], DateTime.Now));
                    testset.RegEndTime = Convert.ToDateTime(DBUtil.DB2Value(dr["RegEndTime"], DateTime.Now));
                    // PaperName reads the alias paperName, which is paper.name renamed in the
                    // select list, so the alias and the key must stay in step.
                    testset.PaperName = Convert.ToString(dr["paperName"]);
                    testset.ArrangeName = Convert.ToString(dr["testarrangename"]);
                    // A null timeallocated becomes -1, and the arrangement begin and end times
                    // fall back to DateTime.Now, as the registration times do.
                    testset.TimealLocated = Convert.ToInt32(DBUtil.DB2Value(dr["timeallocated"], -1));
                    testset.ArrangeBeginTime = Convert.ToDateTime(DBUtil.DB2Value(dr["testbegintime"], DateTime.Now));
                    testset.ArrangeEndTime = Convert.ToDateTime(DBUtil.DB2Value(dr["testendtime"], DateTime.Now));
                    dr.Close();
                    dr.Dispose();
                    return testset;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return (null);
                }
            }
        }

        /// <summary>
        /// 新加入一条试考设置数据
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static int AddTestSetting(TestSetting ts)
        {
            // Only six columns are written. Category and the registration columns are not named in
            // the insert, so they take whatever the table gives them.
            string sql = "insert into testsetting(paperID,Status,IsInRandomGroup,settings,testMode,PaperIDs) values(@paperID,@Status,@IsInRandomGroup,@settings,@testMode,@PaperIDs)";
            IDBHelper helper = DBUtil.GetInstance();
            DbParameter[] dbp = new DbParameter[]
            {
                helper.MakeInParam("paperID",ts.PaperID),
                helper.MakeInParam("Status",ts.Status),
                helper.MakeInParam("IsInRandomGroup",ts.IsInRandomGroup),
                helper.MakeInParam("settings",DBUtil.GetNull(ts.settings)),
                helper.MakeInParam("testMode",ts.TestMode),
                helper.MakeInParam("PaperIDs",DBUtil.GetNull(ts.PaperIDs))
            };
            // SELECT @@IDENTITY is appended to the same batch, so ExecuteScalar returns the
            // identity produced by this insert's session, converted to int.
            sql += " SELECT @@IDENTITY";
            return Convert.ToInt32( helper.ExecuteScalar(sql, dbp));
        }


        /// <summary>
        /// 添加一个新的试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷状态</param>
        /// <param name="isInRandomGroup">是否随机抽取试卷</param>
        /// <param name="settings">试卷设置信息</param>
        /// <returns></returns>
        [Obsolete]
        public static bool InsertTestSetting(int paperid, int status, bool isInRandomGroup, string settings)
        {
            // Category 0 is passed to the five-argument bool overload.
            return InsertTestSetting(paperid, status, isInRandomGroup, settings, 0);
        }

        /// <summary>
        /// 添加一个新的试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷状态</param>
        /// <param name="isInRandomGroup">是否随机抽取试卷</param>
        /// <param name="settings">试卷设置信息</param>
        /// <param name="category">抽取题类型</param>
        /// <returns></returns>
        [Obsolete]
        public static bool InsertTestSetting(int paperid, int status, bool isInRandomGroup, string settings, int category)
        {
            // This overload writes IsInRandomGroup and Category but leaves TestMode out of the
            // insert.
            string sql = "insert into testsetting(paperid,status,IsInRandomGroup,settings,Category) values( @paperid,@status,@isInRandomGroup,@settings,@Category)"; ;
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
				instance.MakeInParam("status",status),
				instance.MakeInParam("isInRandomGroup",isInRandomGroup),
				instance.MakeInParam("settings",settings),
                instance.MakeInParam("Category",category)
			};
            // The insert normally affects 1 row, so true is expected; a count of 0 gives false.
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 根据试卷id更新试卷 是否密码登录信息
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="isPasswordLogin">学员登陆方式是否为密码登录</param>
        /// <returns></returns>
        public static bool UpdateTestSetting_IsPasswordLogin(int paperid, bool isPasswordLogin)
        {
            // The SQL parameter is named hasPassword while the column is isPasswordLogin; the
            // MakeInParam name must match the @hasPassword placeholder.
            string sql = "update TestSetting Set isPasswordLogin=@hasPassword where PaperID=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
				instance.MakeInParam("hasPassword",isPasswordLogin),
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 添加一个新的试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷状态</param>
        /// <param name="testMode">是否整卷模式 （0为整卷考 1为 按类型抽取考 2 为固定类型一次全部抽完 3为组合是考</param>
        /// <param name="settings">试卷设置信息</param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, int testMode, string settings)
        {
            // Because testMode is an int and 0 is an int literal, this call binds to the
            // five-argument int testMode overload with category 0, not to the bool or string ones.
            return InsertTestSetting(paperid, status, testMode, settings, 0);
        }

        /// <summary>
        /// 添加一个新的试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷状态</param>
        /// <param name="testMode">是否整卷模式 （0为整卷考 1为 按类型抽取考 2 为固定类型一次全部抽完 3为组合是考</param>
        /// <param name="settings">试卷设置信息</param>
        /// <param name="category">抽取题类型</param>
        /// <returns></returns>
        public static bool InsertTestSetting(int paperid, int status, int testMode, string settings, int category)
        {
            // TestMode and Category are written, and IsInRandomGroup is left out.
            string sql = "insert into testsetting(paperid,status,testMode,settings,Category) values( @paperid,@status,@testMode,@settings,@Category)"; ;
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
				instance.MakeInParam("status",status),
				instance.MakeInParam("testMode",testMode),
				instance.MakeInParam("settings",settings),
                instance.MakeInParam("Category",category)
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 保存试卷参数
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>

        public static bool SaveTestSetting(TestSetting setting)
        {
            // The upsert runs as one T-SQL batch. IF EXISTS picks between UPDATE and INSERT on the
            // server, so no separate existence check is needed from C#.
            IDBHelper sgcDBHelper = DBUtil.GetInstance();
            string sql = " if exists(select 1 from TestSetting where  paperid=@paperid)\n";
            // Some columns are written as constants whatever the TestSetting holds:
            // IsInRandomGroup 0 and RegUserGroup null in the SQL, and ReviewDisabled 0,
            // RepeatCount 1 and IsExamClient 0 as bound parameters.
            sql += " UPDATE [dbo].[TestSetting]   SET [Status] = @status,[settings] = @settings,[TestMode] = @TestMode,[PaperIDs]=@PaperIDs,[IsInRandomGroup]=0\n,[OPENReg]=@OPENReg,[IsRegCheck]=@IsRegCheck,[RegStartTime] = @RegStartTime,[RegEndTime] = @RegEndTime,[RegFee] = @RegFee,[RegUserGroup] = null\n,[Category] = @Category,[FixedTime] = @FixedTime,[AutoChange] = @AutoChange,[ReviewDisabled] = @ReviewDisabled,[RepeatCount] = @RepeatCount,[IsPasswordLogin] =@IsPasswordLogin,[IsExamClient] = @IsExamClient WHERE PaperID=@paperid";
            sql += " else\n";
            // The insert branch lists the same columns as the update branch plus paperID, so both
            // branches leave a row with identical values.
            sql += " insert into testsetting(paperID, Status,  settings, testMode, PaperIDs,IsInRandomGroup,OPENReg,IsRegCheck,RegStartTime,RegEndTime,RegFee,RegUserGroup\n,Category,FixedTime,AutoChange,ReviewDisabled,RepeatCount,IsPasswordLogin,IsExamClient)\n values(@paperid, @status, @settings, @TestMode, @PaperIDs,0,@OPENReg,@IsRegCheck,@RegStartTime,@RegEndTime,@RegFee,null,\n@Category,@FixedTime,@AutoChange,@ReviewDisabled,@RepeatCount,@IsPasswordLogin,@IsExamClient)";
            DbParameter[] paramters = new DbParameter[]
			{   
                sgcDBHelper.MakeInParam("paperid", setting.PaperID),
                sgcDBHelper.MakeInParam("status",setting.Status),                
				sgcDBHelper.MakeInParam("settings",setting.settings),
				sgcDBHelper.MakeInParam("TestMode",setting.TestMode),
				sgcDBHelper.MakeInParam("PaperIDs",DBUtil.GetNull(setting.PaperIDs)),
                sgcDBHelper.MakeInParam("OPENReg",setting.OpenReg),
                sgcDBHelper.MakeInParam("IsRegCheck",setting.IsRegCheck),
                sgcDBHelper.MakeInParam("RegStartTime",DBUtil.GetNullDateTime(setting.RegStartTime)),
                sgcDBHelper.MakeInParam("RegEndTime",DBUtil.GetNullDateTime(setting.RegEndTime)),
                sgcDBHelper.MakeInParam("RegFee",setting.RegFee),
                sgcDBHelper.MakeInParam("Category",setting.Category),
                sgcDBHelper.MakeInParam("FixedTime",setting.FixedTime),
                sgcDBHelper.MakeInParam("AutoChange",setting.AutoChange),
                sgcDBHelper.MakeInParam("ReviewDisabled",0),
                sgcDBHelper.MakeInParam("RepeatCount",1),
                sgcDBHelper.MakeInParam("IsPasswordLogin",setting.IsPasswordLogin),
                sgcDBHelper.MakeInParam("IsExamClient",0)
			};
            // The affected-row count comes from whichever branch ran. The EXISTS probe changes no
            // rows, so a normal update or insert gives 1 and true.
            int result = sgcDBHelper.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Category is fixed to 0 in the SQL text. The string fifth parameter separates this
        /// overload from the int category one, so a string or a null literal in that position binds
        /// here.
        /// </summary>
        public static bool InsertTestSetting(int paperid, int status, int testMode, string settings, string paperIDs)
        {
            string sql = "insert into testsetting(paperid,status,testMode,category,settings,PaperIDs) values( @paperid,@status,@testMode,0,@settings,@PaperIDs)"; ;
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
            {
                instance.MakeInParam("paperid",paperid),
                instance.MakeInParam("status",status),
                instance.MakeInParam("testMode",testMode),
                instance.MakeInParam("settings",settings),
                instance.MakeInParam("PaperIDs",paperIDs)
            };
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Only the five registration columns of an existing row are overwritten. If the paper has
        /// no testsetting row, nothing is inserted and false is returned.
        /// </summary>
        public static bool SaveRegSetting(int paperID, bool openReg, bool isRegCheck,
            decimal regFee, DateTime startTime, DateTime endTime)
        {
            string sql = "update TestSetting set OPENReg=@openReg,IsRegCheck=@isRegCheck,RegFee=@regFee,RegStartTime=@startTime,RegEndTime=@endTime where paperID=@paperID";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperID",paperID),                
                instance.MakeInParam("openReg",openReg),
                instance.MakeInParam("isRegCheck",isRegCheck),
                instance.MakeInParam("regFee",regFee),
                instance.MakeInParam("startTime",startTime),
                instance.MakeInParam("endTime",endTime)
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Fills the caller's TestSetting in place instead of creating one. It sets PaperID and the
        /// registration fields and leaves every other property as it was.
        /// </summary>
        public static bool ReLoadRegSetting(int paperID, TestSetting ts)
        {
            string sql = "select paperid,OPENReg,IsRegCheck,RegStartTime,RegEndTime,RegFee from testsetting  where paperID=@paperID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(sql,
                helper.MakeInParam("paperID", paperID)))
            {
                // When no row matches, ts is left untouched and false tells the caller that
                // nothing was loaded.
                if (dr.Read())
                {
                    ts.PaperID = Convert.ToInt32(dr["paperid"]);
                    ts.OpenReg = Convert.ToBoolean(DBUtil.DB2Value(dr["OPENReg"], 0));
                    ts.IsRegCheck = Convert.ToBoolean(DBUtil.DB2Value(dr["IsRegCheck"], 0));
                    ts.RegFee = Convert.ToDecimal(DBUtil.DB2Value(dr["RegFee"], 0));
                    // As in GetTestSetting, null registration times become DateTime.Now.
                    ts.RegStartTime = Convert.ToDateTime(DBUtil.DB2Value(dr["RegStartTime"], DateTime.Now));
                    ts.RegEndTime = Convert.ToDateTime(DBUtil.DB2Value(dr["RegEndTime"], DateTime.Now));
                    dr.Close();
                    dr.Dispose();
                    return true;
                }
                else
                {
                    dr.Close();
                    dr.Dispose();
                    return false;
                }
            }
        }
        /// <summary>
        /// 更新试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷新状态</param>
        /// <param name="testMode">整卷考/抽题考 模式</param>
        /// <param name="settings">更新的设置信息</param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, int status, int testMode, string settings)
        {
            // A negative status leaves the status column unchanged. For example, status -1 gives
            // "update testsetting set  testMode=@testMode,settings=@settings where
            // paperid=@paperid".
            string sql = "update testsetting set ";
            if (status >= 0)
                sql += " status=@status,";
            sql += " testMode=@testMode,settings=@settings where paperid=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            // The status parameter is bound either way; only the SQL text decides whether @status
            // is referenced.
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
				instance.MakeInParam("status",status),
				instance.MakeInParam("testMode",testMode),
				instance.MakeInParam("settings",settings),
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 更新试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷新状态</param>
        /// <param name="testMode">整卷考/抽题考 模式</param>
        /// <param name="settings">试卷设置</param>
        /// <param name="paperids">PaperIDs</param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, int status, int testMode, string settings, string paperids)
        {
            // The parameter list grows in step with the SQL text, so @status and @settings are
            // bound only when their clauses are appended.
            IDBHelper instance = DBUtil.GetInstance();
            List<DbParameter> listParamters = new List<DbParameter>();
            string sql = "update testsetting set ";
            if (status >= 0)
            {
                sql += " status=@status,";
                listParamters.Add(instance.MakeInParam("status", status));
            }
            // A null or empty settings keeps the stored value, and PaperIDs is always overwritten.
            // For example, status -1 with settings "" gives "update testsetting set
            // testMode=@testMode,PaperIDs=@PaperIDs where paperid=@paperid".
            sql += " testMode=@testMode"
                + (!string.IsNullOrEmpty(settings) ? ",settings=@settings" : "")
                + ",PaperIDs=@PaperIDs where paperid=@paperid";
            listParamters.Add(instance.MakeInParam("paperid", paperid));
            listParamters.Add(instance.MakeInParam("testMode", testMode));
            if (!string.IsNullOrEmpty(settings))
            {
                listParamters.Add(instance.MakeInParam("settings", settings));
            }
            listParamters.Add(instance.MakeInParam("PaperIDs", paperids));
            int result = instance.ExecuteNonQuery(sql, listParamters.ToArray());
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 更新试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷状态</param>
        /// <param name="isInRandomGroup">是否随机抽取试卷</param>
        /// <param name="settings">试卷设置</param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, int status, bool isInRandomGroup, string settings)
        {
            // This overload differs from the int testMode one by writing IsInRandomGroup instead
            // of testMode. A negative status skips the status column in the same way.
            string sql = "update testsetting set ";
            if (status >= 0)
                sql += " status=@status,";
            sql += " IsInRandomGroup=@isInRandomGroup,settings=@settings where paperid=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
				instance.MakeInParam("status",status),
				instance.MakeInParam("isInRandomGroup",isInRandomGroup),
				instance.MakeInParam("settings",settings),
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 更新试卷设置
        /// </summary>
        /// <param name="paperid">试卷id</param>
        /// <param name="status">试卷状态</param>
        /// <param name="isInRandomGroup">是否随机抽取试卷</param>
        /// <param name="settings">试卷设置</param>
        /// <param name="category">抽取题类型</param>
        /// <returns></returns>
        public static bool UpdateTestSetting(int paperid, int status, bool isInRandomGroup, string settings, int category)
        {
            // This version also writes Category. As above, a negative status keeps the stored
            // status while @status is still bound.
            string sql = "update testsetting set ";
            if (status >= 0)
                sql += " status=@status,";
            sql += " IsInRandomGroup=@isInRandomGroup,settings=@settings,Category=@Category where paperid=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
				instance.MakeInParam("status",status),
				instance.MakeInParam("isInRandomGroup",isInRandomGroup),
				instance.MakeInParam("settings",settings),
                instance.MakeInParam("Category",category)
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 更新抽题方式
        /// </summary>
        /// <param name="paperid"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public static bool UpdateTestCategory(int paperid, int category)
        {
            // Only Category changes, and a paper without a testsetting row returns false.
            string sql = "update testsetting set Category=@Category  where paperid=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperid),
                instance.MakeInParam("Category",category)
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="PaperID"></param>
        /// <returns></returns>
        public static PAPER SelectIsExist(int PaperID)
        {
            // Despite the method name, this reads the paper table, not testsetting. It returns a
            // PAPER holding only the two flags, or null when the paper row does not exist.
            String sql = "select fixedTime,autochange from paper where paperid=@PaperID";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(sql,
                 helper.MakeInParam("PaperID", PaperID)))
            {
                if (dr.Read())
                {
                    PAPER pp = new PAPER();
                    // The columns are read by position, so the select-list order fixedTime,
                    // autochange must match these indexes.
                    pp.FixedTime = Convert.ToBoolean(dr[0]);
                    pp.AutoChange = Convert.ToBoolean(dr[1]);
                    dr.Close();
                    dr.Dispose();
                    return pp;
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
        /// 获取某试卷的试题信息
        /// </summary>
        /// <param name="PaperId">试卷ID</param>
        /// <returns></returns>
        [Obsolete]
        public static string GetProblemsInfo(int PaperId)
        {
            // Returns the problems column of the paper row as a string. A missing paper gives
            // null, while a database-null problems column gives an empty string.
            String sql = "select problems from paper where paperid=@paperid";
            IDBHelper helper = DBUtil.GetInstance();
            using (IDataReader dr = helper.ExecuteReader(sql,
                helper.MakeInParam("paperid", PaperId)))
            {
                if (dr.Read())
                {
                    string info = dr[0].ToString();
                    dr.Close();
                    dr.Dispose();
                    return info;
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
        /// 是否存在某试卷的考试设置
        /// </summary>
        /// <param name="paperid">试卷ID</param>
        /// <returns></returns>
        public static bool IsExistSetting(int paperid)
        {
            // Count never returns a null row, and Convert.ToBoolean maps any nonzero count to
            // true. For example, a count of 2 gives true and a count of 0 gives false.
            string sql = "select count(paperid) from TestSetting where paperid=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            return Convert.ToBoolean(instance.ExecuteScalar(sql,
                instance.MakeInParam("paperid", paperid)));
        }

        public static bool SetRandomTest_(int paperID, bool randomTest)
        {
            // This writes RandomTest on the paper table, not on testsetting. The result is false
            // if the paper id matches no row.
            string sql = "update PAPER set RandomTest=@randomTest where paperid=@paperid";
            IDBHelper instance = DBUtil.GetInstance();
            DbParameter[] paramters = new DbParameter[]
			{
				instance.MakeInParam("paperid",paperID),
				instance.MakeInParam("randomTest",randomTest),		
			};
            int result = instance.ExecuteNonQuery(sql, paramters);
            if (result > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static DataTable GetTestSettingTable()
        {
            // Loads PaperID, TestMode and Category for every testsetting row, with no filter, into
            // a new DataTable through the helper's Fill.
            string sql = " select PaperID,TestMode,Category from testsetting ";
            IDBHelper m_DBHelper = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            m_DBHelper.Fill(dt, sql);
            return dt;
        }
    }
}
