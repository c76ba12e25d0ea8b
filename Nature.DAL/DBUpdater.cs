/*
 * Brings the database schema and data up to the version held in CODE_DB_VERSION. CreateDatabase
 * runs the bundled SQL resources on a connection passed in. UpgradeDatabase reads the stored
 * version from ConfigService, runs the bundled update scripts, then runs each migration step whose
 * threshold ranks above the stored version, and finally records the new version. Bundled scripts
 * go through ExecutingSQL, which splits them at GO lines; most migration steps send their own SQL
 * through DBUtil.GetInstance(). The class also holds a legacy XML-to-JSON converter,
 * GetProblemJsonData, which saves embedded images as media and rewrites media tags through
 * ProcessImage.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Xml;

using Nature.Model;
using Nature.Core;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL.Util;

namespace Nature.DAL
{
    /// <summary>
    /// Every member is static and no instance is created, so nothing is carried between calls
    /// except what the database and ConfigService store. The DBVersion config entry is what tells
    /// each run which migration steps are still due.
    /// </summary>
    public class DBUpdater
    {

        /// <summary>
        /// 当前数据库版本号
        /// </summary>
        public static string CODE_DB_VERSION = "2.1.5";

        //版本号
        private const string CODE_DB_VERSION_1_0 = "1.0";
        /// <summary>
        /// Thresholds for the migration steps in UpgradeDatabase. Each goes through CompareVersion,
        /// which parses it with System.Version, so it must stay two to four dot-separated numbers.
        /// A step runs only when its threshold ranks strictly above the stored version, so a
        /// database already at a threshold skips that step. Parts compare as numbers, so 1.9.19
        /// ranks above 1.9.5.
        /// </summary>
        private const string CODE_DB_VERSION_1_0_4 = "1.0.4";
        private const string CODE_DB_VERSION_1_0_5 = "1.0.5";
        private const string CODE_DB_VERSION_1_0_7 = "1.0.7";
        private const string CODE_DB_VERSION_1_0_9 = "1.0.9";
        private const string CODE_DB_VERSION_1_1_15 = "1.1.15";
        private const string CODE_DB_VERSION_1_1_17 = "1.1.17";	//1.1.17新增功能，应用阅卷用户态增加考试范围管理功能及高级应用中试卷扩展功能页面
        private const string CODE_DB_VERSION_1_1_18 = "1.1.18";	//1.1.18新增功能,修改管理中心与学生中心的默认设置
        private const string CODE_DB_VERSION_1_1_19 = "1.1.19";	//1.1.19修改管理中心----添加考试安排----一场考试下场次考试时间总和，改为考试时间允许的范围
        private const string CODE_DB_VERSION_1_1_20 = "1.1.20";	//1.1.20　试题管理，增添不去重添加功能
        //版本号
        private const string CODE_DB_VERSION_1_2_21 = "1.2.21";	//固化题目迁移前的题目数据，列PROBLEMMODIFYHISTORY表添加一个列Datas
        private const string CODE_DB_VERSION_1_2_22 = "1.2.22";
        private const string CODE_DB_VERSION_1_2_23 = "1.2.23";	//修正所有缺失创建人的课程，修正折线图Bug
        private const string CODE_DB_VERSION_1_2_24 = "1.2.24";	//指标删除时处理课程类型值;PROBLEM表增加LINKEDCOURSE2列，题型管理增加组卷项的扩展属性设置
        private const string CODE_DB_VERSION_1_6_6 = "1.6.6";	//1.6.6增加步骤测试，组题课程类型的改变
        private const string CODE_DB_VERSION_1_6_10 = "1.6.10"; //1.6.10系统用户表及课程权限表增加标志
        private const string CODE_DB_VERSION_1_8_5 = "1.8.5"; //1.8.5增加客户编号
        private const string CODE_DB_VERSION_1_8_6 = "1.8.6"; //1.8.6优化检索功能：参数化分隔符，增加位置检索
        private const string CODE_DB_VERSION_1_9_5 = "1.9.5"; //1.9.5课程与题型关联－增加一个专业课程（专业课程将始终只有一个）
        private const string CODE_DB_VERSION_1_9_6 = "1.9.6"; //1.9.6将试题类型改为不能删除
        private const string CODE_DB_VERSION_1_9_8 = "1.9.8"; //1.9.8组卷的题型合并到题目管理题型的单选/串单选/多选/配伍题型中----将题目的试题类型改为指向题目管理题型的对应项目的ID，并将组卷类型以JSON形式存放在试卷的规则中
        private const string CODE_DB_VERSION_1_9_12 = "1.9.12"; //1.9.12修正课程对应专业章节课程的错误
        private const string CODE_DB_VERSION_1_9_13 = "1.9.13"; //1.9.13BranchGroupID能够筛选出自己分院的课程和试卷
        private const string CODE_DB_VERSION_1_9_18 = "1.9.18"; //1.9.18修正CoursesUsersStat数据不完善的BUG
        private const string CODE_DB_VERSION_1_9_19 = "1.9.19"; //1.9.19试卷表增加了SN列
        private const string CODE_DB_VERSION_1_9_21 = "1.9.21"; //1.9.21 完成PaperProperties的改进工作
        private const string CODE_DB_VERSION_1_9_25 = "1.9.25"; //1.9.25 解决导出导入SN不唯一的BUG
        private const string CODE_DB_VERSION_2_0_0 = "2.0.0";	//2012-8-16:2.0.0数据格式为ld1
        public const string CODE_DB_VERSION_2_0_3 = "2.0.3";

        public const string CODE_DB_VERSION_2_0_5 = "2.0.5";//2012-10-6 LapNet 2.0 发布版
        public const string CODE_DB_VERSION_2_0_13 = "2.0.13";	//修复题目数据与Hash数据NULL的升级
        public const string CODE_DB_VERSION_2_1_2 = "2.1.2";	//Hash问题与Review改为WebSocket

        /// <summary>
        /// 创建库结构
        /// </summary>
        public static bool CreateDatabase(IDBHelper db)
        {
            // The schema and first seed scripts run only when the UserRole table is not found.
            // N5Update and N5Data2 below run in both cases.
            bool bTableExisted = false;
            //常规 SQL Server 用户表的 SELECT 权限检查
            string strSQL = "select * from dbo.sysobjects where id = object_id(N'[dbo].[UserRole]') and OBJECTPROPERTY(id, N'IsUserTable') = 1";
            // Filled from sysobjects: a row comes back only when a user table named UserRole
            // exists in the dbo schema, and that is taken as the sign that the base schema is
            // already present.
            DataTable dt = new DataTable();
            db.Fill(dt, strSQL);
            if (dt.Rows.Count > 0)
            {
                bTableExisted = true;
            }

            if (!bTableExisted)
            {

                // N5SQL_small and N5Data are bundled script resources. ExecutingSQL splits each
                // one at GO lines and runs the pieces in order on the db passed in, not on
                // DBUtil.GetInstance().
                String tableSQL = DALResource.N5SQL_small;
                // ExecutingSQL logs and rethrows a failing batch, so this catch turns the failure
                // into a trace entry and carries on. Batches before the failing one stay applied,
                // and the rest of that script is not run.
                try
                {
                    ExecutingSQL(tableSQL, db);
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "1.创建库结构");
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "1.创建库结构时，数据库已存在！" + ex.Message);
                }
                try
                {
                    // The seed script runs here only when the schema was just created; an existing
                    // database gets N5Data from UpgradeDatabase instead, when the code version is
                    // newer than the stored one.
                    ExecutingSQL(DALResource.N5Data, db);
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "2.初始化数据1");
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "2.初始化数据1，异常：" + ex.Message + ex.StackTrace);
                }
            }
            try
            {
                // N5Update and N5Data2 run on every call, whether the schema was just created or
                // already existed, so they are applied again to databases that already hold their
                // changes.
                ExecutingSQL(DALResource.N5Update, db);
                Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "3.更新表结构");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "3.更新表结构，异常：" + ex.Message + ex.StackTrace);
            }
            try
            {
                ExecutingSQL(DALResource.N5Data2, db);
                Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.CreateDatabase", "4.初始化数据2");
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "DBUpdater.CreateDatabase", "初始化数据Data2时异常" + ex.Message + ex.StackTrace);
            }



            // The result is true whatever happened above. Script failures appear only in the log,
            // so a caller learns of a partial setup only from there.
            return true;
        }

        /// <summary>
        /// Normal entry point, the same as UpgradeDatabase(false), which returns at once when the
        /// stored version already equals CODE_DB_VERSION.
        /// </summary>
        public static bool UpgradeDatabase()
        {
            return UpgradeDatabase(false);
        }


        /// <summary>
        /// 升级数据库
        /// </summary>
        /// <returns></returns>
        public static bool UpgradeDatabase(bool bForce)
        {
            // Reads the stored version, runs the bundled scripts, then runs each migration step
            // whose threshold is above the stored version, in the order written below, and finally
            // saves CODE_DB_VERSION when it ranks above the stored one. An exception not caught
            // inside a step lands in the outer catch, which logs it and returns false without
            // saving. The next call then starts from the same stored version and repeats every due
            // step, including those that had finished. Example: stored 1.9.13 runs the 1.9.19,
            // 2.0.5, 1.9.25, 2.0.13 and 2.1.2 blocks.
            try
            {
                // ConfigService.DBVersion holds the last version saved by a completed run. It must
                // parse as a System.Version, since an unparsable value makes CompareVersion throw
                // and the outer catch return false.
                string dbVersion = ConfigService.GetConfig(ConfigService.DBVersion);
                if (string.IsNullOrEmpty(dbVersion))
                {
                    // An empty stored version is treated as "1.0.0", so every step whose threshold
                    // is above 1.0.0 runs. The CODE_DB_VERSION_1_0 ("1.0") step does not, because
                    // "1.0" ranks below "1.0.0".
                    dbVersion = "1.0.0";
                }
                //相同版本的，除非强行执行，否则不做更新
                if (!bForce && CODE_DB_VERSION.Equals(dbVersion))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "UpgradeDatebase", "相同版本，不执行更新！");
                    Console.WriteLine("已经是最新版本了！");
                    return true;
                }
                // The bundled scripts run when the code version is newer or when bForce is set. A
                // forced run at the same version therefore replays N5Update and N5Data, while the
                // threshold steps below still run only for thresholds above the stored version.
                if (DBUpdater.CompareVersion(CODE_DB_VERSION, dbVersion) | bForce)
                {
                    // ClearTestStudent runs only for stored versions strictly between 1.0.7 and
                    // 1.2.21, and before N5Update. For example 1.1.20 qualifies, while 1.0.7
                    // itself and 1.2.21 do not.
                    if (DBUpdater.CompareVersion(CODE_DB_VERSION_1_2_21, dbVersion) && DBUpdater.CompareVersion(dbVersion, CODE_DB_VERSION_1_0_7))
                    {
                        ClearTestStudent();
                    }
                    // These calls use the one-argument ExecutingSQL, which runs on
                    // DBUtil.GetInstance(). Unlike CreateDatabase there is no catch here, so a
                    // failing batch ends the whole upgrade through the outer catch.
                    DBUpdater.ExecutingSQL(DALResource.N5Update);
                    Logger.Log(Logger.LEVEL.ERROR, "UpgradeDatabase", "刷新数据库脚本N5Update");
                    DBUpdater.ExecutingSQL(DALResource.N5Data);
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "刷新数据库脚本N5Data");
                }

                // Because an empty stored version becomes 1.0.0, which ranks above 1.0, this block
                // runs only for a stored value below 1.0, such as 0.9. RefreshContents and
                // RefreshUsers catch their own errors and return false, which is ignored here;
                // RefreshFeaturepartition, RefreshCourseCode and RefreshFeatureCode have no catch,
                // so their errors end the upgrade.
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_0, dbVersion))
                {
                    //处理考试章节
                    DBUpdater.RefreshContents();

                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新章节结构");

                    //刷新指标值
                    DBUpdater.RefreshFeaturepartition();

                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新指标值");

                    //刷新Users里的内容
                    DBUpdater.RefreshUsers();

                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新用户信息");

                    //刷新课程与指标代码      
                    DBUpdater.RefreshCourseCode();
                    // RefreshCourseCode copies each course name into CourseCode, and
                    // RefreshFeatureCode gives each feature a fresh GUID code.
                    DBUpdater.RefreshFeatureCode();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新课程与指标信息");
                }

                // From here each block follows one pattern: a step runs when its threshold ranks
                // above the stored version, so a database several versions behind runs every step
                // it has missed. DeleteUserTextSetting, SetDefaultFeaturePartitionSort,
                // RefreshTestArrangeTimeAllocated, RefreshPrivatePaper and the stats rebuild catch
                // their own exceptions, so the upgrade continues after they fail; the other steps
                // stop it before the version is saved.
                if (DBUpdater.CompareVersion(CODE_DB_VERSION_1_0_7, dbVersion))
                {
                    DeleteUserTextSetting();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新文本转库设置信息");
                }

                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_0_9, dbVersion))
                {
                    // Sets each feature partition's Sort equal to its own ID, so rows without a
                    // sort value get one.
                    DBUpdater.SetDefaultFeaturePartitionSort();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新题型默认顺序");
                }

                #region version 1.1.18添加了默认设置给学生中新功能修改
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_1_18, dbVersion))
                {
                    // DefaultSystemConfig1 overwrites the listed student-center and practice
                    // settings unconditionally, so values that were changed before this step are
                    // replaced.
                    DBUpdater.DefaultSystemConfig1();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新学生中心默认设置！");
                }
                #endregion

                #region version 1.1.19  TestArrange表中列TimeAllocated重置数据
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_1_19, dbVersion))
                {
                    // Copies each test arrangement's time limit from the design of its paper.
                    DBUpdater.RefreshTestArrangeTimeAllocated();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新考试总时间设置！");
                }
                #endregion

                #region version 1.1.20 TestStudent表中列PrivatePaper格式转换
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_1_20, dbVersion))
                {
                    // Moves any text in PrivatePaperProblems into the compressed PrivatePaper
                    // column and clears the text column, so a later run finds nothing left to
                    // convert.
                    DBUpdater.RefreshPrivatePaper();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "更新学生随机试卷信息！");
                }
                #endregion

                #region version 1.6.6 现组卷功能中其它课程类板式改为专业课程类型
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_6_6, dbVersion))
                {
                    // Turns the comma-separated course IDs in each paper's Description into
                    // PaperCourse rows.
                    DBUpdater.Update_1_6_6_PaperCourse();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "处理PaperCourseIDs！");
                }
                #endregion

                #region version 1.6.10 系统用户 、课程章节权限表数据转换
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_6_10, dbVersion))
                {
                    // Sets the admin and study flags on CoursesUsers and CoursesGroups from the
                    // roles held directly and through groups.
                    DBUpdater.Update_1_6_10_CoursesUsers();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "处理CoursesUsers！");
                }
                #endregion

                #region version 1.8.5 添加客户编号
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_8_5, dbVersion))
                {
                    // Inserts a CustomerNumber setting only when none exists, so a rerun leaves an
                    // existing number alone.
                    DBUpdater.Update_1_8_5_CustomerNumber();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "处理CustomerNumber");
                }
                #endregion

                #region version 1.8.6 优化检索功能：参数化分隔符，增加位置检索
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_8_6, dbVersion))
                {
                    // Deletes the search index directory and its progress markers so that the
                    // index is built again from scratch.
                    DBUpdater.Update_1_8_6_RebuildIndexes();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "重建索引");
                }
                #endregion

                #region version 1.9.8 完成题型合并与互通
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_9_8, dbVersion))
                {
                    // Merges the retired feature partitions 6 to 12 into 1, 2, 3 and 5 across
                    // course links, problem features and paper design rules.
                    DBUpdater.Update_1_9_8_ProblemsTypes();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeDatabase", "处理题型信息合并！");
                }
                #endregion

                #region version 1.9.12 修正重复的课程与专业课程对应数据
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_9_12, dbVersion))
                {
                    // Adds missing links between courses and their key subjects.
                    DBUpdater.Update_1_9_12_FixCoursesSubjects();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater", "处理CoursesSubjects");
                    Console.WriteLine("处理CoursesSubjects！");
                }
                #endregion

                #region version 1.9.13 分院课程与试卷的BranchGroupID
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_9_13, dbVersion))
                {
                    // Gives courses and papers the BranchGroupID of the user who created them.
                    DBUpdater.Update_1_9_13_HandleBranchCoursesPapers();
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater", "处理Branch的Courses，Papers");
                    Console.WriteLine("处理CoursesSubjects！");
                }
                #endregion


                #region version 1.9.19 重新计算CoursesUsersStat里的考试题量
                // The threshold is 1.9.19 while the methods carry 1.9.18 in their names. The stats
                // rebuild catches its own errors, but ClearPracticeResult does not, so a failure
                // there ends the upgrade.
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_9_19, dbVersion))
                {
                    DBUpdater.Update_1_9_18_HandlerCoursesUsersStat();
                    Console.WriteLine("汇总CoursesUsersStat！");
                    DBUpdater.Update_1_9_18_ClearPracticeResult();
                    Console.WriteLine("清理空的PracticeResult！");
                }
                #endregion

                #region 2.0

                #region version 2.0.5 改进PaperProperties并升级课程
                // Paper properties are filled before the course upgrade. Upgrade_Course_V20 also
                // runs inside Update_2_0_13_HandleHASH when that block is due; courses given an SN
                // here are skipped there by its sn-is-null filter.
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_2_0_5, dbVersion))
                {
                    DBUpdater.Update_1_9_21_PaperProperties();
                    Console.WriteLine("改进PaperProperties！");
                    DBUpdater.Upgrade_Course_V20();
                }

                #endregion

                #region version 1.9.25 解决导出SN 导致的唯一性错误的BUG
                // This 1.9.25 block comes after the 2.0.5 block, so on a database due for both,
                // the paper properties and course upgrade run first and the duplicate PaperSN fix
                // second.
                if (DBUpdater.CompareVersion(DBUpdater.CODE_DB_VERSION_1_9_25, dbVersion))
                {
                    DBUpdater.Update_1_9_31_FixPaperSN();
                }
                #endregion

                #region version 2.0.13 2014-11-14处理Hash

                // Rehashes problems and problem groups; its running time grows with the number of
                // problems and groups lacking a hash.
                if (DBUpdater.CompareVersion(CODE_DB_VERSION_2_0_13, dbVersion))
                {
                    Update_2_0_13_HandleHASH();
                }

                #endregion

                #region version 2.1.2 2014-12-1 处理ExamInvigilator

                if (DBUpdater.CompareVersion(CODE_DB_VERSION_2_1_2, dbVersion))
                {
                    #region 处理Invigilator
                    // This inner try keeps a failure in the 2.1.2 steps from reaching the outer
                    // catch: it is logged, the remaining 2.1.2 steps are skipped, and the version
                    // is still saved below.
                    try
                    {
                        DBUpdater.Update_2_1_2_ExamInvigilator();
                        #region 将个人中心当前课程设为全部课程
                        // Resets the student center's current course to 0, the same value
                        // DefaultSystemConfig1 writes.
                        ConfigService.SaveConfig(ConfigService.IndividualCenter_CurrentCourse, "0");
                        Update_2_1_2_HandleAdminUsers();
                        // Run again here so that courses and papers created after the 1.9.13 step
                        // also take their creator's BranchGroupID.
                        DBUpdater.Update_1_9_13_HandleBranchCoursesPapers();
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "UpgradeDatabase", "异常" + ex.Message + ex.StackTrace);
                    }
                    #endregion
                }

                #endregion

                #endregion


                // Reached only when no uncaught exception occurred. A forced run at an unchanged
                // version takes the else branch and saves nothing.
                if (CompareVersion(CODE_DB_VERSION, dbVersion))
                {
                    #region 2.0.19 伪集群模式下，LapNet与Flash/打印连接出现错误
                    // Runs on every run that raises the stored version, not tied to a threshold;
                    // the statement rechecks the ServerMode setting each time.
                    Update_2_0_19_ServerName();
                    #endregion

                    // The only place the version is written, so it follows every step above; if
                    // the process stops before this line, the next start repeats all due steps.
                    ConfigService.SaveConfig(ConfigService.DBVersion, CODE_DB_VERSION);
                    Console.WriteLine("成功更新到" + CODE_DB_VERSION + "！");
                }
                else
                {
                    Console.WriteLine("当前版本" + dbVersion + ",不需要更新！");
                }

            }
            catch (Exception ex)
            {
                // Any exception from a step without its own catch ends the run here. The stored
                // version is unchanged and the caller sees false.
                Logger.Log(Logger.LEVEL.ERROR, "UpgradeDatabase", ex.Message + ex.StackTrace);
                Console.WriteLine("发生异常：" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 清理数据库日志。　注意：此操作将破坏数据库结构的完整性，请在清理日志后立即进行数据库维护
        /// </summary>
        public static void ClearDBLog()
        {
            // Chooses a log-truncation script by the SQL Server major version read from
            // serverproperty('productversion'): a value starting with 9. or 10. gets a script, and
            // any other version does nothing. Both scripts hold GO lines and are split into
            // batches by ExecutingSQL, whose errors reach the caller.
            IDBHelper db = DBUtil.GetInstance();
            object verObj = db.ExecuteScalar("select serverproperty('productversion')");
            if (verObj.ToString().StartsWith("9."))
            {
                StringBuilder sbSQL = new StringBuilder();
                sbSQL.AppendLine("Backup Log {0} with no_log");
                sbSQL.AppendLine("GO");
                sbSQL.AppendLine("dump transaction {0} with no_log");
                sbSQL.AppendLine("USE {0}");
                sbSQL.AppendLine("DBCC SHRINKFILE (2)");
                sbSQL.AppendLine("GO");
                // {0} is replaced by the connection's database name in every statement; with
                // no_log the log is discarded rather than backed up before DBCC SHRINKFILE shrinks
                // file 2 of that database.
                DBUpdater.ExecutingSQL(string.Format(sbSQL.ToString(), db.GetDbConnection().Database));
            }
            else if (verObj.ToString().StartsWith("10."))
            {
                string shrinkSQL = "sp_helpdb " + db.GetDbConnection().Database;
                DataSet ds = new DataSet();
                db.Fill(ds, shrinkSQL, "");
                // sp_helpdb with a database name returns two result sets, the second listing the
                // database's files. The first column of that set's second row is taken as the log
                // file name for the shrink below.
                string logFileName = ds.Tables[1].Rows[1][0].ToString();

                StringBuilder sbSQL = new StringBuilder();
                // Recovery is switched to SIMPLE so the log can be truncated, then set back to
                // FULL at the end. DBCC SHRINKFILE acts on the current database, hence the USE {0}
                // before it.
                sbSQL.AppendLine("USE [master]");
                sbSQL.AppendLine("ALTER DATABASE {0} SET RECOVERY SIMPLE WITH NO_WAIT");
                sbSQL.AppendLine("GO");
                sbSQL.AppendLine("ALTER DATABASE {0} SET RECOVERY SIMPLE");
                sbSQL.AppendLine("GO");
                sbSQL.AppendLine("USE {0}");
                sbSQL.AppendLine("DBCC SHRINKFILE (N'" + logFileName + "' , 11, TRUNCATEONLY)");
                sbSQL.AppendLine("USE [master]");
                sbSQL.AppendLine("ALTER DATABASE {0} SET RECOVERY FULL WITH NO_WAIT");
                sbSQL.AppendLine("GO");
                sbSQL.AppendLine("USE [master]");
                sbSQL.AppendLine("ALTER DATABASE {0} SET RECOVERY FULL ");
                sbSQL.AppendLine("GO");

                // The whole formatted script is written to the log at ERROR level before it runs.
                Logger.Log(Logger.LEVEL.ERROR, "调试", "执行数据库维护" + string.Format(sbSQL.ToString(), db.GetDbConnection().Database));
                DBUpdater.ExecutingSQL(string.Format(sbSQL.ToString(), db.GetDbConnection().Database));
            }
        }

        private static void Update_2_0_19_ServerName()
        {
            // When SystemConfig has ServerMode set to mirror, every TestStudent row gets
            // ServerName localhost; otherwise the statement changes nothing.
            string strSQL = " if exists( select * from SystemConfig where ItemName='ServerMode' and Value='mirror')"
                + "  update teststudent set servername='localhost'";
            DBUtil.GetInstance().ExecuteNonQuery(strSQL);
        }
        #region 2.1.2 2014-12-1 处理ExamInvigilator

        private static void Update_2_1_2_ExamInvigilator()
        {
            try
            {
                // Copies each arrangement's AdminUserID into ExamInvigilator. The not-exists
                // clause skips pairs already present, so running it again adds no duplicates.
                string strSQL = @"insert into ExamInvigilator(TestArrangeID,UserID)
            select ta.TestArrangeID,ta.AdminUserID from testarrange ta where AdminUserID is not null
            and not exists (select * from ExamInvigilator ei where ei.TestArrangeID=ta.TestArrangeID and ei.UserID=ta.AdminUserID)
            ";
                DBUtil.GetInstance().ExecuteNonQuery(strSQL);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "Update_2_1_2_ExamInvigilator", ex.Message + ex.StackTrace);
            }
        }

        #endregion

        #region 2.1.2 2014-12-1 处理默认的管理员账号

        private static void Update_2_1_2_HandleAdminUsers()
        {
            try
            {
                // Renames the account named nature and replaces its name, code, display name and
                // stored password value, then locks the accounts named admin and a. Both
                // statements go in one batch, and an error is logged rather than thrown.
                string strSQL = @"update USERINFO set NAME='vendoradmin',userCode='vendoradmin',CHINESENAME='厂商管理员',Password='<ADMIN_PASSWORD_HASH>'
                    where name='nature'
                    update USERINFO  set Locked='1'where NAME in('admin','a')
            ";
                DBUtil.GetInstance().ExecuteNonQuery(strSQL);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "Update_2_1_2_HandleAdminUsers", ex.Message + ex.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// 删除指定时间点前的学生考试重复记录
        /// </summary>
        private static void ClearTestStudent()
        {
            // Finds each paper and student pair with more than one TestStudent row and deletes
            // that pair's rows except those with the highest TestArrangeID. Example: rows for
            // arrangements 3 and 7 leave only the row for 7; two rows that share the highest ID
            // both stay.
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, "select paperid,studentuserid,COUNT (*) from TESTSTUDENT group by PaperID,StudentUserID having COUNT(*)>1");
            foreach (DataRow dr in dt.Rows)
            {
                int paperid = Convert.ToInt32(dr["paperid"]);
                int studentuserid = Convert.ToInt32(dr["studentUserid"]);
                db.ExecuteNonQuery(@"delete teststudent from teststudent where paperid =@paperid and StudentUserID =@studentuserid and TestArrangeID not in (select MAX(TestArrangeID) from TESTSTUDENT  where PaperID=@paperid and StudentUserID =@studentuserid )",
                new DbParameter[]{
                                 db.MakeInParam("paperid",paperid),
                                 db.MakeInParam("studentuserid",studentuserid)
                            });
            }
        }

        /// <summary>
        /// 适用于1.9.31
        /// 完成课程起始课程序列号，并保存XML
        /// 处理试题的LINKEDCOURSEID
        /// </summary>
        /// <returns></returns>
        public static bool Upgrade_Course_V20()
        {
            // Gives every course without an SN one. Its CONTENTHIERARCHY XML is first passed to
            // COURSEService.ModifyCourseXml and only then is a new GUID written, so a failure in
            // ModifyCourseXml stops the loop before that course is marked. Processed courses leave
            // the sn-is-null filter, so a rerun continues with the rest.
            IDBHelper db = DBUtil.GetInstance();
            string strSQL = "select courseid,CONTENTHIERARCHY,name,coursecode from course where sn is null";
            DataTable dtCourse = new DataTable();
            db.Fill(dtCourse, strSQL);
            foreach (DataRow dr in dtCourse.Rows)
            {
                int courseID = Convert.ToInt32(dr["CourseID"]);
                string strXml = dr["CONTENTHIERARCHY"].ToString();
                COURSEService.ModifyCourseXml(courseID, strXml);
                strSQL = "update course set sn=newid() where sn is null and courseid=" + courseID;
                db.ExecuteNonQuery(strSQL);
            }
            // Problems lacking a CourseID take the course of a top-level (LEVEL = 0) content they
            // are linked to through PROBLEMSCONTENTS; with several such links, top 1 picks one
            // without an order. A problem with no such link keeps a null CourseID.
            strSQL = @"update problem set courseid=(
                    select courseid from course where courseid =
                    (select top 1 ct.courseid from content ct
                    inner join PROBLEMSCONTENTS pc on ct.contentid = pc.CONTENTID and ct.LEVEL = 0
                    where pc.PROBLEMID = p.PROBLEMID
                    )
                    ) from problem p where p.courseid is null";
            db.ExecuteNonQuery(strSQL);

            // Runs after the problem update, so groups can take a course from problems filled in
            // just above. Each group takes the course of one of its problems and stays null when
            // none of them has one.
            strSQL = @"update PROBLEMGROUP set courseid=(select top 1 courseid from problem p where p.PROBLEMGROUPID=pg.problemgroupid)
                        from PROBLEMGROUP pg where pg.CourseID is null";
            db.ExecuteNonQuery(strSQL);
            return true;
        }
        /// <summary>
        /// 升级problemgrouphash
        /// </summary>
        /// <returns></returns>
        public static bool UpgradeProblemGroup_Hash_V20()
        {
            // Fills ProblemHash for groups that lack it, from their Preamble converted to JSON by
            // PROBLEMService.GetProblemJsonData and hashed by PROBLEMService.GetProblemHash,
            // stored as a hex string. The count taken first fixes the number of pages: 2500 groups
            // give pages at offsets 0, 1000 and 2000, each reading up to 1000 rows.
            IDBHelper db = DBUtil.GetInstance();
            object totalCounts_obj = db.ExecuteScalar("select count(*) FROM problemgroup where problemgroupid>0 and problemhash is null");
            int ee_per_page = 1000;
            int curProblemID = 0;
            int ee_offset = 0;
            while (ee_offset < Convert.ToInt32(totalCounts_obj))
            {
                // Only rows still missing a hash with an ID above curProblemID are read, so the
                // cursor decides where each page starts; ee_offset only counts pages against the
                // total taken before the loop.
                string strSQL = " select top " + ee_per_page + " pg.* from problemgroup pg where pg.problemhash is null and  problemgroupid> " + curProblemID;
                DataTable dtProblemGroup = new DataTable();
                db.Fill(dtProblemGroup, strSQL);

                for (int j = 0; j < dtProblemGroup.Rows.Count; j++)
                {
                    string strProblemHierarchy = dtProblemGroup.Rows[j]["Problemhierarchy"].ToString();
                    string strPreamble = dtProblemGroup.Rows[j]["Preamble"].ToString();
                    int problemGroupID = Convert.ToInt32(dtProblemGroup.Rows[j]["problemgroupID"]);
                    List<string> arrProblemMedia = new List<string>();
                    string groupData = string.Empty;
                    try
                    {
                        groupData = PROBLEMService.GetProblemJsonData(strPreamble, out arrProblemMedia);
                        byte[] problemHash = PROBLEMService.GetProblemHash(groupData);
                        db.ExecuteNonQuery("update problemgroup set ProblemHash=@ProblemHash where problemgroupid=@problemgroupid",
                   new DbParameter[]{
                       db.MakeInParam("problemgroupid", problemGroupID),db.MakeInParam("ProblemHash",Nature.Common.Util.Convert2Hexstring(problemHash))
                   });
                        curProblemID = problemGroupID;
                    }
                    catch (Exception)
                    {

                        // A failing group is logged and the cursor still moves past it, so it
                        // keeps its null hash and is not retried in this run.
                        curProblemID = problemGroupID;
                        Logger.Log(Logger.LEVEL.ERROR, "UpgradeProblemGroup_Hash_V20", "处理异常，problemgroupid:" + problemGroupID + ",preamble:" + strPreamble + ",groupData:" + groupData);
                    }

                }
                ee_offset += ee_per_page;
            }
            return true;
        }

        /// <summary>
        /// Computes Hash, as bytes, and ProblemHash, as hex text, for problems whose ProblemHash is
        /// null; a courseID above 0 limits the count and the pages to that course, and 0 or below
        /// means all courses. Pages of up to 1000 rows are read in ProblemID order after the last
        /// ID processed. The return value is false for every completed run.
        /// </summary>
        public static bool Update_ProblemHash_V20(int courseID)
        {
            IDBHelper db = DBUtil.GetInstance();
            string strSQL = "select count(*) from problem p \n";
            string strWhere = " where 1=1 and problemhash is null";
            if (courseID > 0)
                strWhere += " and p.COURSEID = " + courseID;

            strSQL += strWhere;

            object totalCounts_obj = db.ExecuteScalar(strSQL);
            int ee_per_page = 1000;
            int curProblemID = 0;
            int ee_offset = 0;
            while (ee_offset < Convert.ToInt32(totalCounts_obj))
            {
                //获取需要处理题目
                strSQL = @" select top " + ee_per_page + @" p.ProblemID,p.Details,p.data,p.sn,p.hash from problem p 
 where 1=1 and p.problemid>@curProblemID and problemhash is null" + (courseID > 0 ? " and p.courseID=" + courseID : " ") + @" order by p.problemid";
                DataTable dt = new DataTable();
                db.Fill(dt, strSQL,
                    new DbParameter[]{db.MakeInParam("curProblemID",curProblemID)});
                foreach (DataRow dr in dt.Rows)
                {
                    Int32 problemid = Convert.ToInt32(dr["problemid"]);
                    string strDetails = DBUtil.DB2Value(dr["details"], string.Empty).ToString();
                    string strData = string.Empty;
                    #region 处理2.0的题目data
                    // The source text depends on the row: binary Data is decoded with
                    // BanksGrantHandler.Decode, and only when Data is null is the legacy Details
                    // XML converted to JSON.
                    if (!DBNull.Value.Equals(dr["data"]))
                    {
                        Logger.Log(Logger.LEVEL.TRACE, "Update_ProblemHash_V20", "2.0小题格式处理:" + problemid);
                        //2012-8-18 2.0题目格式处理
                        strData = BanksGrantHandler.Decode((byte[])dr["data"]);

                    }
                    else if (!String.IsNullOrEmpty(strDetails))
                    {
                        //1.1版本题目格式处理
                        try
                        {
                            List<string> arrProblemMedia = new List<string>();
                            strData = PROBLEMService.GetProblemJsonData(strDetails, out arrProblemMedia);
                        }
                        catch (Exception ex)
                        {
                            // A conversion failure is logged and rethrown, ending the whole method
                            // and, when called through the upgrade, the upgrade too. Failures in
                            // the hashing block below are instead logged and skipped.
                            Logger.Log(Logger.LEVEL.ERROR, "Update_ProblemHash_V20", "异常：ProblemID：" + problemid + ",Details:" + strDetails + ",ex:" + ex.Message);
                            throw ex;
                        }
                    }
                    #endregion
                    #region 题目处理

                    try
                    {
                        byte[] newData = Nature.Common.Util.Compress(strData);
                        //获取题目Hash
                        byte[] strHash = PROBLEMService.GetProblemHash(strData);
                        StringBuilder sbHash = new StringBuilder();
                        foreach (byte b in strHash)
                        {
                            sbHash.Append(b.ToString("x2").ToLower());
                        }
                        string strstrHash = Nature.Common.Util.Convert2Hexstring(strHash);
                        //保存题目数据
                        strSQL = @"update PROBLEM set Hash=@Hash,problemhash=@strhash where PROBLEMID = @PROBLEMID";
                        DbParameter[] parmsProbuledDB = new DbParameter[]{ db.MakeInParam("PROBLEMID",problemid),
                                                                               db.MakeInParam("Hash",strHash),db.MakeInParam("strhash",strstrHash)};
                        db.ExecuteNonQuery(strSQL, parmsProbuledDB);

                        curProblemID = problemid;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "Update_ProblemHashV20", "题目处理异常，题目ID：" + problemid + ",/ndetails:" + strDetails + ",/ndata:" + strData + "/n" + ex.Message + ex.StackTrace);
                        // Advancing the cursor even on failure keeps the next page from reading
                        // the same failing row again.
                        curProblemID = problemid;
                    }
                    #endregion

                }


                ee_offset += ee_per_page;
            }

            return false;
        }
        /// <summary>
        /// 将已存在的题目的Details格式升级为Data格式
        /// HASH未设置
        /// </summary>
        /// <returns></returns>
        public static bool Update_ProblemData_V20()
        {
            // Converts problems whose Data is null from legacy Details XML into the binary Data
            // layout, also saving their media usage and a hash, and gives each converted problem a
            // fresh SN. Only links to leaf contents are joined, that is contents that are no other
            // content's parent, so each row carries the SN of the course owning that content.
            IDBHelper db = DBUtil.GetInstance();
            object totalCounts_obj = db.ExecuteScalar("select count(*) FROM problem where problemid>0 and data is null");
            int ee_per_page = 1000;
            int curProblemID = 0;
            int ee_offset = 0;
            while (ee_offset < Convert.ToInt32(totalCounts_obj))
            {
                //获取需要处理题目
                string strSQL = @" select top " + ee_per_page + @" p.ProblemID,p.PROBLEMGROUPID,p.Details , pc.CONTENTID ,ct.COURSEID,c.SN 
 from Problem p 
 inner join PROBLEMSCONTENTS pc on pc.PROBLEMID = p.PROBLEMID and pc.CONTENTID not in (select parentcontentID from CONTENT where PARENTCONTENTID > 0) 
 inner join CONTENT ct on ct.CONTENTID = pc.CONTENTID 
 inner join COURSE c on c.COURSEID = ct.COURSEID 
 where 1 = 1  and p.problemid >@curProblemID and data is null order by p.problemid";
                DataTable dt = new DataTable();
                db.Fill(dt, strSQL,
                    new DbParameter[]{db.MakeInParam("curProblemID",curProblemID)});
                foreach (DataRow dr in dt.Rows)
                {
                    Int32 problemid = Convert.ToInt32(dr["problemid"]);

                    try
                    {
                        //将Details转化为Json
                        List<string> arrProblemMedia = new List<string>();
                        string strData = PROBLEMService.GetProblemJsonData(dr["details"].ToString(), out arrProblemMedia);
                        Logger.Log(Logger.LEVEL.DEBUG, "UpdateProblemData_V20", "problemid:" + problemid + ",problemDetails:" + dr["details"].ToString());
                        //保存媒体池使用记录
                        try
                        {
                            PROBLEMService.SaveProblemsMedia(problemid, arrProblemMedia);
                        }
                        catch (Exception exs)
                        {
                            Logger.Log(Logger.LEVEL.ERROR, "升级题目时异常", exs.Message + exs.StackTrace);
                        }

                        // Data layout: byte 0 is a format marker (0 here, 2 in the V21 methods),
                        // byte 1 a random value from 0 to 126, bytes 2 to 17 the course SN GUID,
                        // and the compressed JSON from byte 18 on. Example: 500 bytes of
                        // compressed JSON give a 518-byte array.
                        byte[] prefix = new byte[2];
                        // The cast throws when the course SN is null, and the catch below rethrows
                        // it; Upgrade_Course_V20 is what fills missing course SNs.
                        Guid sn = (Guid)dr["SN"];
                        byte[] tom = sn.ToByteArray();
                        prefix[0] = 0;//保留，修改HASH检查算法时，此处使用
                        byte r = (byte)new Random().Next(127);
                        prefix[1] = r;
                        byte[] data = Nature.Common.Util.Compress(strData);
                        //             9              8      7      6    ///5       4        3        2         1   
                        //格式版本号                 HASH校验\保留位        编号                            扩展      删除  加锁
                        //加锁            0                    1           1              1        -1
                        byte[] hash = PROBLEMService.GetProblemHash(strData);

                        //将前导、课程序列号，数据叠加为数组
                        byte[] newData = new byte[prefix.Length + tom.Length + data.Length];
                        prefix.CopyTo(newData, 0);
                        tom.CopyTo(newData, prefix.Length);
                        data.CopyTo(newData, (prefix.Length + tom.Length));

                        //保存题目数据
                        strSQL = @"update PROBLEM set Data=@data,hash=@hash where PROBLEMID = @PROBLEMID";
                        DbParameter[] parmsProbule = new DbParameter[]{  db.MakeInParam("PROBLEMID",problemid),
                                                                          db.MakeInParam("data",newData),db.MakeInParam("hash",hash)};
                        db.ExecuteNonQuery(strSQL, parmsProbule);
                        // The problem's own SN is renewed after its Data is written; the course SN
                        // embedded in Data is a separate value and is not changed.
                        db.ExecuteNonQuery("update problem set sn=newid() where problemid=@problemid", new DbParameter[] { db.MakeInParam("problemid", problemid) });
                        curProblemID = problemid;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.ERROR, "Update_ProblemData_V20", "升级异常，problemID:" + problemid + "," + ex.Message + ex.StackTrace);
                        // Unlike a media-save failure, which is only logged, any other failure is
                        // rethrown and ends the conversion. Rows already converted keep their Data
                        // and drop out of the data-is-null filter on the next run.
                        throw ex;
                    }

                }


                ee_offset += ee_per_page;
            }

            return false;
        }

        /// <summary>
        /// 将已存在的题目的Details格式升级为Data格式
        /// </summary>
        /// <returns></returns>
        public static bool Update_ProblemData_V21(int courseid)
        {
            // Same conversion as Update_ProblemData_V20 with these differences: the JSON is stored
            // as UTF-8 without compression, the format byte is 2, and LASTUPDATED is set. There is
            // no catch, so a media-save or conversion error ends the method. A courseid above 0
            // limits both the count and the pages to that course.
            IDBHelper db = DBUtil.GetInstance();
            string strsql = "select count(*) FROM problem where problemid>0 and data is null";
            if (courseid > 0)
                strsql += " and courseid=" + courseid;
            object totalCounts_obj = db.ExecuteScalar(strsql);
            int ee_per_page = 1000;
            int curProblemID = 0;
            int ee_offset = 0;
            while (ee_offset < Convert.ToInt32(totalCounts_obj))
            {
                //获取需要处理题目
                strsql = @" select top " + ee_per_page + @" p.ProblemID,p.PROBLEMGROUPID,p.Details , pc.CONTENTID ,ct.COURSEID,c.SN 
 from Problem p 
 inner join PROBLEMSCONTENTS pc on pc.PROBLEMID = p.PROBLEMID and pc.CONTENTID not in (select parentcontentID from CONTENT where PARENTCONTENTID > 0) 
 inner join CONTENT ct on ct.CONTENTID = pc.CONTENTID 
 inner join COURSE c on c.COURSEID = ct.COURSEID 
 where 1 = 1  and p.problemid >@curProblemID and data is null";
                if (courseid > 0) strsql += " and c.courseid=" + courseid;
                strsql += " order by p.problemid";
                DataTable dt = new DataTable();
                db.Fill(dt, strsql,
                    new DbParameter[]{db.MakeInParam("curProblemID",curProblemID)});
                foreach (DataRow dr in dt.Rows)
                {
                    Int32 problemid = Convert.ToInt32(dr["problemid"]);

                    //将Details转化为Json
                    List<string> arrProblemMedia = new List<string>();
                    string strData = PROBLEMService.GetProblemJsonData(dr["details"].ToString(), out arrProblemMedia);
                    Logger.Log(Logger.LEVEL.DEBUG, "UpdateProblemData_V21", "problemid:" + problemid + ",problemDetails:" + dr["details"].ToString());
                    PROBLEMService.SaveProblemsMedia(problemid, arrProblemMedia);

                    byte[] prefix = new byte[2];
                    Guid sn = (Guid)dr["SN"];
                    byte[] partOfcouserSN = sn.ToByteArray();
                    prefix[0] = 2;//保留，修改HASH检查算法时，此处使用
                    byte r = (byte)new Random().Next(127);
                    prefix[1] = r;
                    // Plain UTF-8 bytes rather than the Compress call of the V20 method; rows
                    // written here carry 2 in byte 0.
                    byte[] data = System.Text.UTF8Encoding.UTF8.GetBytes(strData);
                    //             9              8      7      6    ///5       4        3        2         1   
                    //格式版本号                 HASH校验\保留位        编号                            扩展      删除  加锁
                    //加锁            0                    1           1              1        -1
                    byte[] hash = PROBLEMService.GetProblemHash(strData);

                    //将前导、课程序列号，数据叠加为数组
                    byte[] newData = new byte[prefix.Length + partOfcouserSN.Length + data.Length];
                    prefix.CopyTo(newData, 0);
                    partOfcouserSN.CopyTo(newData, prefix.Length);
                    data.CopyTo(newData, (prefix.Length + partOfcouserSN.Length));

                    //保存题目数据
                    strsql = @"update PROBLEM set Data=@data,hash=@hash,LASTUPDATED=getdate() where PROBLEMID = @PROBLEMID";
                    DbParameter[] parmsProbule = new DbParameter[]{   db.MakeInParam("PROBLEMID",problemid),
                                                                        db.MakeInParam("data",newData),db.MakeInParam("hash",hash)};
                    db.ExecuteNonQuery(strsql, parmsProbule);
                    db.ExecuteNonQuery("update problem set sn=newid() where problemid=@problemid", new DbParameter[] { db.MakeInParam("problemid", problemid) });
                    curProblemID = problemid;

                }


                ee_offset += ee_per_page;
            }

            return false;
        }

        /// <summary>
        /// 通过问题ID获取课程序列号
        /// </summary>
        /// <param name="problemGroupID"></param>
        /// <returns></returns>
        private static byte[] GetCourseSN_byGroupID(int problemGroupID)
        {
            IDBHelper db = DBUtil.GetInstance();
            string strSQL = " select sn from course where courseid =(select top 1 courseid from content ct inner join PROBLEMSCONTENTS pc on ct.contentid=pc.CONTENTID and ct.LEVEL=0inner join problem p on p.PROBLEMID = pc.PROBLEMID where p.PROBLEMGROUPID = @problemgroupid ) ";
            return ((Guid)db.ExecuteScalar(strSQL, new DbParameter[] { db.MakeInParam("problemgroupid", problemGroupID) })).ToByteArray();

        }
        /// <summary>
        /// 将已存在的题组的Preamble格式升级为Data格式
        /// </summary>
        /// <returns></returns>
        public static bool UpgradeProblemGroup_V21(int courseid)
        {
            // Converts groups whose Data is null from Preamble XML to the prefixed binary layout
            // with UTF-8 JSON, hashes it, renews the group SN, records media usage, and sets the
            // Sort of each child problem from the group's hierarchy XML. The course SN comes from
            // the group's own CourseID through the inner join, so groups without a course are not
            // read by the pages, though the count taken first includes them.
            IDBHelper db = DBUtil.GetInstance();
            string strsql = "select count(*) FROM problemgroup where problemgroupid>0 and data is null";
            if (courseid > 0)
                strsql += " and courseid=" + courseid;
            object totalCounts_obj = db.ExecuteScalar(strsql);
            int ee_per_page = 1000;
            int curProblemID = 0;
            int ee_offset = 0;
            while (ee_offset < Convert.ToInt32(totalCounts_obj))
            {
                // The course join supplies coursesn, the GUID embedded in bytes 2 to 17 of the
                // group's Data.
                strsql = @" select top " + ee_per_page + @" pg.*,c.sn as coursesn from PROBLEMGROUP pg inner join course c on pg.courseid=c.courseid  where pg.data is null ";
                if (courseid > 0)
                    strsql += " and pg.courseid=" + courseid;
                strsql += "and  problemgroupid> " + curProblemID;
                DataTable dtProblemGroup = new DataTable();
                db.Fill(dtProblemGroup, strsql);

                #region 处理数据迁移
                for (int j = 0; j < dtProblemGroup.Rows.Count; j++)
                {
                    string strProblemHierarchy = dtProblemGroup.Rows[j]["Problemhierarchy"].ToString();
                    string strPreamble = dtProblemGroup.Rows[j]["Preamble"].ToString();
                    int problemGroupID = Convert.ToInt32(dtProblemGroup.Rows[j]["problemgroupID"]);
                    List<string> arrProblemMedia = new List<string>();
                    //将Details转化为Json
                    string groupData = PROBLEMService.GetProblemJsonData(strPreamble, out arrProblemMedia);
                    // Empty JSON is treated as a failed conversion and ends the method with an
                    // exception; groups converted earlier in this run stay converted.
                    if (string.IsNullOrEmpty(groupData))
                    {
                        throw new Exception("生成题目JSON数据失败!");
                    }
                    byte[] groupDataByte = System.Text.UTF8Encoding.UTF8.GetBytes(groupData);
                    byte[] problemHash = PROBLEMService.GetProblemHash(groupData);
                    byte[] prefix = new byte[2];
                    strsql = "";
                    //取得课程顺序码;

                    Guid sn = (Guid)dtProblemGroup.Rows[j]["coursesn"];
                    byte[] partOfcouserSN = sn.ToByteArray();
                    //取得课程顺序码;

                    prefix[0] = 2;//保留，修改HASH检查算法时，此处使用
                    byte r = (byte)new Random().Next(127);
                    prefix[1] = r;
                    //将前导、课程序列号，数据叠加为数组
                    byte[] newData = new byte[prefix.Length + partOfcouserSN.Length + groupDataByte.Length];
                    prefix.CopyTo(newData, 0);
                    partOfcouserSN.CopyTo(newData, prefix.Length);
                    groupDataByte.CopyTo(newData, (prefix.Length + partOfcouserSN.Length));

                    //保存题目数据
                    strsql = @"update PROBLEMGROUP set Data=@data,hash=@hash,LASTUPDATED=getdate() where PROBLEMGROUPID = @problemgroupid";
                    DbParameter[] parmsProbulGroud = new DbParameter[]{  db.MakeInParam("problemgroupid",problemGroupID),
                                                                     db.MakeInParam("data",newData),db.MakeInParam("hash",problemHash)};
                    db.ExecuteNonQuery(strsql, parmsProbulGroud);
                    Logger.Log(Logger.LEVEL.DEBUG, "DBUpdater.UpgradeProblemGroup", "处理完成：problemGroupID:" + problemGroupID);
                    // The group SN is renewed after Data is saved. The media usage that follows is
                    // recorded under the negated group ID, so group 42 is recorded as -42, apart
                    // from problems saved under their positive IDs.
                    db.ExecuteNonQuery("update problemgroup set sn=newid() where problemgroupid=@problemgroupid", new DbParameter[] { db.MakeInParam("problemgroupid", problemGroupID) });
                    //保存媒体池使用记录
                    PROBLEMService.SaveProblemsMedia(-1 * Convert.ToInt32(dtProblemGroup.Rows[j]["problemgroupid"]), arrProblemMedia);
                    //获取子题ID并保存.
                    if (!string.IsNullOrEmpty(strProblemHierarchy))
                    {
                        // Each PROBLEM child of the hierarchy's root, in document order, gets Sort
                        // 0, 1, 2 and so on, keyed by its ID attribute; a child without ID makes
                        // Attributes["ID"] null and the access throws.
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(strProblemHierarchy);
                        XmlNodeList xmlNodes = xmlDoc.DocumentElement.SelectNodes("PROBLEM");

                        int sortCount = 0;
                        foreach (XmlNode problemNode in xmlNodes)
                        {
                            string subProblemID = problemNode.Attributes["ID"].Value;
                            strsql = "update PROBLEM set sort=@sort where problemid=@problemid";
                            db.ExecuteNonQuery(strsql, new DbParameter[]{ db.MakeInParam("sort",sortCount),
                                                                          db.MakeInParam("problemid",subProblemID)});
                            sortCount++;
                        }
                    }

                    curProblemID = problemGroupID;
                }
                #endregion

                ee_offset += ee_per_page;
            }
            return true;
        }

        #region 废弃

        /// <summary>
        /// Earlier form of UpgradeProblemGroup_V21: it covers all courses, compresses the JSON,
        /// writes format byte 0 and leaves LASTUPDATED alone; paging, media and sort handling are
        /// the same.
        /// </summary>
        public static bool UpgradeProblemGroup_V20()
        {
            IDBHelper db = DBUtil.GetInstance();
            object totalCounts_obj = db.ExecuteScalar("select count(*) FROM problemgroup where problemgroupid>0 and data is null");
            int ee_per_page = 1000;
            int curProblemID = 0;
            int ee_offset = 0;
            while (ee_offset < Convert.ToInt32(totalCounts_obj))
            {
                string strSQL = " select top " + ee_per_page + @" pg.*,c.sn as coursesn from PROBLEMGROUP pg inner join course c on pg.courseid=c.courseid  where pg.data is null and  problemgroupid> " + curProblemID;
                DataTable dtProblemGroup = new DataTable();
                db.Fill(dtProblemGroup, strSQL);

                for (int j = 0; j < dtProblemGroup.Rows.Count; j++)
                {
                    string strProblemHierarchy = dtProblemGroup.Rows[j]["Problemhierarchy"].ToString();
                    string strPreamble = dtProblemGroup.Rows[j]["Preamble"].ToString();
                    int problemGroupID = Convert.ToInt32(dtProblemGroup.Rows[j]["problemgroupID"]);
                    List<string> arrProblemMedia = new List<string>();
                    //将Details转化为Json
                    string groupData = PROBLEMService.GetProblemJsonData(strPreamble, out arrProblemMedia);
                    if (string.IsNullOrEmpty(groupData))
                    {
                        throw new Exception("生成题目JSON数据失败!");
                    }
                    byte[] groupDataByte = Nature.Common.Util.Compress(groupData);
                    byte[] problemHash = PROBLEMService.GetProblemHash(groupData);
                    byte[] prefix = new byte[2];
                    //取得课程顺序码;

                    Guid sn = (Guid)dtProblemGroup.Rows[j]["coursesn"];
                    byte[] partOfcouserSN = sn.ToByteArray();
                    //取得课程顺序码;

                    prefix[0] = 0;//保留，修改HASH检查算法时，此处使用
                    //             9              8      7      6    ///5       4        3        2         1   
                    //格式版本号                 HASH校验\保留位        编号                            扩展      删除  加锁
                    //加锁            0                    1           1              1        -1
                    byte r = (byte)new Random().Next(127);
                    prefix[1] = r;
                    //将前导、课程序列号，数据叠加为数组
                    byte[] newData = new byte[prefix.Length + partOfcouserSN.Length + groupDataByte.Length];
                    prefix.CopyTo(newData, 0);
                    partOfcouserSN.CopyTo(newData, prefix.Length);
                    groupDataByte.CopyTo(newData, (prefix.Length + partOfcouserSN.Length));

                    //保存题目数据
                    strSQL = @"update PROBLEMGROUP set Data=@data,hash=@hash where PROBLEMGROUPID = @problemgroupid";
                    DbParameter[] parmsProbulGroud = new DbParameter[]{  db.MakeInParam("problemgroupid",problemGroupID),
                                                                     db.MakeInParam("data",newData),db.MakeInParam("hash",problemHash)};
                    db.ExecuteNonQuery(strSQL, parmsProbulGroud);
                    Logger.Log(Logger.LEVEL.TRACE, "DBUpdater.UpgradeProblemGroup", "处理完成：problemGroupID:" + problemGroupID);
                    db.ExecuteNonQuery("update problemgroup set sn=newid() where problemgroupid=@problemgroupid", new DbParameter[] { db.MakeInParam("problemgroupid", problemGroupID) });
                    //保存媒体池使用记录
                    PROBLEMService.SaveProblemsMedia(-1 * Convert.ToInt32(dtProblemGroup.Rows[j]["problemgroupid"]), arrProblemMedia);
                    //获取子题ID并保存.
                    if (!string.IsNullOrEmpty(strProblemHierarchy))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(strProblemHierarchy);
                        XmlNodeList xmlNodes = xmlDoc.DocumentElement.SelectNodes("PROBLEM");

                        int sortCount = 0;
                        foreach (XmlNode problemNode in xmlNodes)
                        {
                            string subProblemID = problemNode.Attributes["ID"].Value;
                            strSQL = "update PROBLEM set sort=@sort where problemid=@problemid";
                            db.ExecuteNonQuery(strSQL, new DbParameter[]{ db.MakeInParam("sort",sortCount),
                                                                          db.MakeInParam("problemid",subProblemID)});
                            sortCount++;
                        }
                    }

                    curProblemID = problemGroupID;
                }
                ee_offset += ee_per_page;
            }
            return true;
        }

        /// <summary>
        /// 将旧的题目XML转换为Json，并保存题目中的图片到媒体池
        /// </summary>
        private static string GetProblemJsonData(int problemid, string details)
        {
            List<string> arrProblemMedia;
            string json = GetProblemJsonData(details, out arrProblemMedia);
            PROBLEMService.SaveProblemsMedia(problemid, arrProblemMedia);
            return json;
        }

        /// <summary>
        /// 将旧的题目XML转换为Json，题目中的图片存入媒体池，arrProblemMedia 返回其散列；无法转换时返回空串
        /// </summary>
        internal static string GetProblemJsonData(string details, out List<string> arrProblemMedia)
        {
            // Parses legacy problem XML and builds a JSON object with the keys type, main, subs,
            // key, blankkeys, desc and Points. Any exception, from malformed XML, a missing TYPE,
            // QUESTION/MAIN or KEY node, or a TYPE that is not an integer, is logged and makes the
            // result an empty string. Images saved to the media store before the failure stay
            // saved and listed in arrProblemMedia.
            arrProblemMedia = new List<string>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(details);
                // These paths start with //, so they search the whole document rather than just
                // under the root, and SelectSingleNode keeps the first match of each.
                XmlNode typeNode = xmlDoc.DocumentElement.SelectSingleNode("//PROBLEM/TYPE");
                XmlNode mainNode = xmlDoc.DocumentElement.SelectSingleNode("//PROBLEM/QUESTION/MAIN");
                XmlNode keyNode = xmlDoc.DocumentElement.SelectSingleNode("//PROBLEM/KEY");
                XmlNode descNode = xmlDoc.DocumentElement.SelectSingleNode("//PROBLEM/DESCRIPTION");
                XmlNode pointsNode = xmlDoc.DocumentElement.SelectSingleNode("//PROBLEM/QSCOREPOINTS");
                xmlDoc.DocumentElement.SelectSingleNode("//EQUS");
                Dictionary<string, string> replaceImages = new Dictionary<string, string>();
                // The first QIMGS and the first SUBS; a problem without them has no images or subs.
                XmlNodeList imageNodes = xmlDoc.DocumentElement.SelectNodes("(//QIMGS)[1]/QIMG");
                foreach (XmlNode imageNode in imageNodes)
                {
                    string imageName = imageNode.Attributes["NAME"].Value;
                    string fileType = imageNode.Attributes["FTYPE"].Value;
                    // Image content is base64 text inside QIMG; its MD5 hash becomes the media
                    // name used for MEDIAService.SaveMedia and in arrProblemMedia, so identical
                    // images map to one name.
                    byte[] content = Convert.FromBase64String(imageNode.InnerText);
                    string contentHash = Nature.Common.Util.GetMD5Hash(content);
                    // Images whose stored name is not their MD5 hash are renamed through
                    // replaceImages, so the tags in the text point to the saved media name. Of two
                    // images with the same old name, the first one's hash is used.
                    if (imageName != contentHash && !replaceImages.ContainsKey(imageName))
                    {
                        replaceImages.Add(imageName, contentHash);
                    }
                    MEDIAService.SaveMedia(contentHash, fileType, content);
                    arrProblemMedia.Add(contentHash);
                }
                // Only checks that TYPE is an integer: a non-numeric value throws here and the
                // catch returns an empty string. The JSON keeps the TYPE text itself.
                Convert.ToInt32(typeNode.InnerText);
                string strMain = mainNode.InnerText;
                string strKey = keyNode.InnerText;
                strMain = ProcessImage(strMain, mainNode.OuterXml, replaceImages);

                //小题
                JsonObject subs = new JsonObject();
                // Each SUB of the first SUBS block becomes sub1, sub2 and so on in a single
                // object; subs in the JSON is an array holding that object, or an empty array when
                // there are none.
                int index = 1;
                foreach (XmlNode subNode in xmlDoc.DocumentElement.SelectNodes("(//PROBLEM/QUESTION/SUBS)[1]/SUB"))
                {
                    string strSub = subNode.InnerText;
                    strSub = ProcessImage(strSub, subNode.OuterXml, replaceImages);
                    subs.setAttribute("sub" + index, strSub);
                    index++;
                }
                List<JsonObject> subList = new List<JsonObject>();
                if (subs.Count > 0)
                {
                    subList.Add(subs);
                }

                //填空答案
                index = 1;
                // FKEY children of KEY become blankKey1, blankKey2 and so on. When any exist, the
                // plain key is set to empty, so such a problem carries its answers only in
                // blankkeys.
                JsonObject blankKeys = new JsonObject();
                foreach (XmlNode blankKeyNode in keyNode.SelectNodes("FKEY"))
                {
                    string strBlankKey = blankKeyNode.InnerText;
                    strBlankKey = ProcessImage(strBlankKey, blankKeyNode.OuterXml, replaceImages);
                    blankKeys.setAttribute("blankKey" + index, strBlankKey);
                    index++;
                }
                List<JsonObject> blankKeyList = new List<JsonObject>();
                if (blankKeys.Count > 0)
                {
                    blankKeyList.Add(blankKeys);
                    strKey = "";
                }

                //得分点
                index = 1;
                JsonObject points = new JsonObject();
                string strPoints = "";
                if (pointsNode != null)
                {
                    strPoints = pointsNode.InnerText;
                    // Splits the QSCOREPOINTS text at each opening div tag, which the pattern
                    // matches while closing tags do not, and strips one trailing </div> from each
                    // piece. Example: "<div>A</div><div>B</div>" has opening tags at 0 and 12,
                    // giving point1 "" from before the first tag, point2 "A" from positions 5 to
                    // 11, and point3 "B" from the text after the second tag.
                    Regex divRegex = new Regex("<(div)[^<>]*>", RegexOptions.IgnoreCase);
                    MatchCollection divMatches = divRegex.Matches(strPoints);
                    if (divMatches.Count > 0)
                    {
                        int position = 0;
                        List<string> pointList = new List<string>();
                        foreach (Match divMatch in divMatches)
                        {
                            string strPoint = strPoints.Substring(position, divMatch.Index - position);
                            if (strPoint.EndsWith("</div>"))
                            {
                                // 6 is the length of "</div>".
                                strPoint = strPoint.Substring(0, strPoint.Length - 6);
                            }
                            pointList.Add(strPoint);
                            points.setAttribute("point" + index, strPoint);
                            position = divMatch.Index + divMatch.Length;
                            index++;
                        }
                        // The text after the last opening tag becomes the final point, so n
                        // opening tags give n + 1 points, counting the piece before the first tag.
                        if (divMatches.Count > 0)
                        {
                            Match lastMatch = divMatches[divMatches.Count - 1];
                            string strLast = strPoints.Substring(lastMatch.Index + lastMatch.Length);
                            if (strLast.EndsWith("</div>"))
                            {
                                strLast = strLast.Substring(0, strLast.Length - 6);
                            }
                            pointList.Add(strLast);
                            points.setAttribute("point" + index, strLast);
                        }
                    }
                }
                List<JsonObject> pointsList = new List<JsonObject>();
                if (points.Count > 0)
                {
                    pointsList.Add(points);
                }

                JsonObject json = new JsonObject();
                // type keeps the raw TYPE text; desc is empty when DESCRIPTION is absent, and a
                // missing QSCOREPOINTS gives an empty Points array.
                json.setAttribute("type", typeNode.InnerText);
                json.setAttribute("main", strMain);
                json.setAttribute("subs", subList.ToArray());
                json.setAttribute("key", strKey);
                json.setAttribute("blankkeys", blankKeyList.ToArray());
                json.setAttribute("desc", descNode == null ? "" : descNode.InnerText);
                json.setAttribute("Points", pointsList.ToArray());
                return json.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "DBUpdate.aspx", ex.Message + "\n" + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// 处理题目文本中的媒体标签：填空替换为下划线，公式保留，图片清空src
        /// </summary>
        internal static string ProcessImage(string strText, string Details, Dictionary<string, string> replace_images)
        {
            // Rewrites each img, embed, video, audio, bgsound or object tag in strText: a tag
            // whose id is FILLIN becomes ten underscores, one whose id is EQUATION is kept as it
            // is, and any other tag has its old name swapped through replace_images and its src
            // value emptied. Text between tags is copied unchanged. When no tag matches, strText
            // is returned untouched and Details is not parsed.
            Regex mediaRegex = new Regex("<(img|embed|video|audio|bgsound|object)[^<>]*>", RegexOptions.IgnoreCase);
            MatchCollection mediaMatches = mediaRegex.Matches(strText);
            if (mediaMatches.Count == 0)
            {
                return strText;
            }
            XmlDocument xmlDoc = new XmlDocument();
            // Once a tag is found, Details must be well-formed XML, since LoadXml throws otherwise
            // and the exception reaches the caller.
            xmlDoc.LoadXml(Details);
            xmlDoc.DocumentElement.SelectSingleNode("QIMGS");
            StringBuilder sbResult = new StringBuilder();
            int position = 0;
            foreach (Match mediaMatch in mediaMatches)
            {
                sbResult.Append(strText.Substring(position, mediaMatch.Index - position));
                position = mediaMatch.Index + mediaMatch.Length;
                string strTag = mediaMatch.Value;
                string strId = GetHtmlNodeAttributeValue(strTag, "id");
                string strName = GetHtmlNodeAttributeValue(strTag, "name");
                // The id tests ignore case, so fillin or Equation match as well.
                if ("FILLIN".Equals(strId, StringComparison.CurrentCultureIgnoreCase))
                {
                    sbResult.Append("__________");
                }
                else if ("EQUATION".Equals(strId, StringComparison.CurrentCultureIgnoreCase))
                {
                    sbResult.Append(strTag);
                }
                else
                {
                    int iStart = 0;
                    int iEnd = 0;
                    if (replace_images.ContainsKey(strName))
                    {
                        // Replace swaps every occurrence of the old name inside the tag, not just
                        // the one in the name attribute.
                        strTag = strTag.Replace(strName, replace_images[strName]);
                        Logger.Log(Logger.LEVEL.ERROR, "GetProblemJsonData>ProcessImage", "替换旧形式的图片从" + strName + ">" + replace_images[strName]);
                    }
                    // Example: "<img src='a.png'>" gives iStart 5 and iEnd 15, so the output is
                    // "<img " + "src='' " + ">". A tag without a src attribute leaves iStart at 0
                    // and is left out of the output.
                    GetHtmlNodeAttributeValue(strTag, "src", out iStart, out iEnd);
                    if (iStart > 0)
                    {
                        sbResult.Append(strTag.Substring(0, iStart));
                        sbResult.Append("src='' ");
                        sbResult.Append(strTag.Substring(iEnd + 1));
                    }
                }
            }
            if (mediaMatches.Count > 0)
            {
                Match lastMatch = mediaMatches[mediaMatches.Count - 1];
                // Appends whatever follows the last tag; mediaMatches is never empty here because
                // that case returned early.
                sbResult.Append(strText.Substring(lastMatch.Index + lastMatch.Length));
            }
            return sbResult.ToString();
        }
        #endregion

        #region 算法代码
        /// <summary>
        /// ld1加密算法
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Encrypt2(string s)
        {
            // Delegates to Nature.Common.Util.Encrypt; Decrypt below delegates to
            // Nature.Common.Util.Decrypt in the same way.
            return Nature.Common.Util.Encrypt(s);
        }

        /// <summary>
        /// ld1解密算法
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Decrypt(string s)
        {
            return Nature.Common.Util.Decrypt(s);
        }
        #endregion 算法代码



        /// <summary>
        /// 根据不同权限进行平台管理员及题库设置员的更新
        /// </summary>
        /// <returns></returns>
        private static void Update_1_6_10_CoursesUsers()
        {
            // Sets CoursesUsers.adminflag for users whose role, held directly in UserRole or
            // through a group in GroupRole, is 0 or above, and studyflag for users with role -1; a
            // user with both kinds gets both. Rows for course -1 get both flags, as do
            // CoursesGroups rows for course -1, and every CoursesGroups row gets studyflag.
            IDBHelper instance = DBUtil.GetInstance();
            //根据课程权限表，更新用户权限
            string strSQL = "update CoursesUsers set adminflag = 1 where " +
                            "userid in (select UserID from UserRole where RoleID >= 0)" +
                            "or UserID in (select UserID from GroupUser gu inner join GroupRole gr " +
                            "on gu.GroupID = gr.GroupID where gr.RoleID >= 0)";
            instance.ExecuteNonQuery(strSQL);

            strSQL = "update CoursesUsers set studyflag = 1 where " +
                            "userid in (select UserID from UserRole where RoleID = -1)" +
                            "or UserID in (select UserID from GroupUser gu inner join GroupRole gr " +
                            "on gu.GroupID = gr.GroupID where gr.RoleID =-1)";
            instance.ExecuteNonQuery(strSQL);


            strSQL = "update CoursesUsers set adminflag=1,studyflag=1 where courseid=-1";
            instance.ExecuteNonQuery(strSQL);


            strSQL = "update CoursesGroups set adminflag=1,studyflag=1 where courseid=-1";
            instance.ExecuteNonQuery(strSQL);

            strSQL = "update CoursesGroups set studyflag=1";
            instance.ExecuteNonQuery(strSQL);
        }
        #region 1.9.19及以后使用

        /// <summary>
        /// Does nothing when the IsUserEncrypted setting is '1' or 'true', and writes 'true' after
        /// every user has been handled. For each user in a branch, name and user code get the
        /// branch's UserPrefix from BranchConfig. The prefixed name is stored as it is, while user
        /// code, mobile and mail are encrypted. Answer sheets, their history and deleted users are
        /// then moved from the old name to the new one.
        /// </summary>
        public static void Update_1_9_19_EncryptUSERINFO()
        {
            IDBHelper instance = DBUtil.GetInstance();
            #region 加密用户名
            string userEncryptedSetting = ConfigService.GetConfig("IsUserEncrypted");
            if (!("1".Equals(userEncryptedSetting) || "true".Equals(userEncryptedSetting)))
            {
                DataTable dt = new DataTable();
                instance.Fill(dt, "select * from userinfo ");
                foreach (DataRow dr in dt.Rows)
                {
                    int userid = Convert.ToInt32(dr["userID"]);
                    string name = DBUtil.DB2Value(dr["Name"], "").ToString();
                    string oldname = name;
                    string usercode = DBUtil.DB2Value(dr["UserCode"], "").ToString();
                    string mobile = DBUtil.DB2Value(dr["Mobile"], "").ToString();
                    string mail = DBUtil.DB2Value(dr["Mail"], "").ToString();
                    int branchGroupID = Convert.ToInt32(DBUtil.DB2Value(dr["branchGroupID"], 0));
                    if (branchGroupID > 0)
                    {
                        string strsql = "select value from BranchConfig where ItemName='UserPrefix' and BranchGroupID=@branchGroupID";
                        string sCode = DBUtil.DB2Value(instance.ExecuteScalar(strsql, new DbParameter[]{instance.MakeInParam("branchGroupID",branchGroupID)}), "").ToString();
                        if (!string.IsNullOrEmpty(sCode))
                        {
                            name = USERService.AddBranchCodePrefix(sCode, name);
                            usercode = USERService.AddBranchCodePrefix(sCode, usercode);
                        }
                    }
                    // The encrypted value built from usercode goes to the usercode column; the
                    // name column keeps the readable, possibly prefixed, name.
                    string ename = Nature.Common.Util.Encrypt(usercode);
                    string emobile = Nature.Common.Util.Encrypt(mobile);
                    string email = Nature.Common.Util.Encrypt(mail);
                    string strSQL = "update userinfo set name=@name,usercode=@usercode,mobile=@mobile,mail=@mail where userid=@userid";
                    instance.ExecuteNonQuery(strSQL, new DbParameter[]{
                        instance.MakeInParam("name",name),
                        instance.MakeInParam("usercode",ename),
                        instance.MakeInParam("mobile",DBUtil.GetNull(emobile)),
                        instance.MakeInParam("mail",DBUtil.GetNull(email)),
                        instance.MakeInParam("userid",userid)
                    });
                    // Answer sheets, their history and deleted users are matched by oldname,
                    // captured before the prefix was added, so these updates must follow the
                    // rename of the same user.
                    strSQL = @"update answersheet set studentid=@name where studentid=@oldname
update answersheet_history set studentid=@name where studentid=@oldname
update user_delete set name=@name where name=@oldname";
                    instance.ExecuteNonQuery(strSQL, new DbParameter[]{
                        instance.MakeInParam("name",name),
                        instance.MakeInParam("oldname",oldname)});
                }
                // Saved only after the loop finishes; an exception inside the loop reaches the
                // caller without the flag being set.
                ConfigService.SaveConfig("IsUserEncrypted", "true");
            }
            #endregion
        }

        /// <summary>
        /// One batch: paper designs without a time limit get 90; every paper linked to a design
        /// copies its total score, passing score and time limit; null subject descriptions become
        /// empty; and papers or deleted papers whose SN is null get a new GUID.
        /// </summary>
        public static void Update_1_9_21_PaperProperties()
        {
            IDBHelper instance = DBUtil.GetInstance();
            string strsql = "update Paperdesign set TimeAllocated=90 where TimeAllocated is null\n";
            strsql += "update paper set totalscore=pd.score,PassingScore=pd.PASSINGSCORE,TimeAllocated=pd.TIMEALLOCATED\n";
            strsql += " from paper p inner join PAPERDESIGN pd on p.PAPERDESIGNID = pd.PAPERDESIGNID";
            strsql += "\n  update subject set description='' where description is null";
            strsql += "\n  update paper set sn=newid() where sn is null";
            strsql += "\n  update paper set sn=newid() where sn='00000000-0000-0000-0000-000000000000'";
            strsql += "\n  update paper_delete set sn=newid() where sn is null";
            instance.ExecuteNonQuery(strsql);
        }
        #endregion

        /// <summary>
        /// Within each group of papers sharing a PaperSN, the paper with the lowest PaperID keeps
        /// it and the others get new GUIDs. Example: papers 4, 9 and 12 sharing one value leave 4
        /// unchanged and renew 9 and 12.
        /// </summary>
        public static void Update_1_9_31_FixPaperSN()
        {
            string strsql = @"update paper set papersn=newid()
                            where paperid in (select  paperid from paper p1 where papersn in 
                            (
                            select papersn from paper group by papersn having count(*)>1
                            ) and paperid>(select min(paperid) from paper p2 where p2.papersn=p1.papersn)
                            )";
            DBUtil.GetInstance().ExecuteNonQuery(strsql);
        }
        #region 大于2.015
        public static void Update_2_0_13_HandleHASH()
        {
            // Order matters: hashes of problems listed in ProblemMediaUsed are cleared first so
            // the following passes recompute them. Courses then get SNs and problems get courses,
            // after which group and problem hashes are filled. Last, rows that still have a binary
            // Hash but no ProblemHash get the hex text through the database function
            // dbo.varbin2hexstr.
            IDBHelper instance = DBUtil.GetInstance();
            string strsql;
            strsql = "update problem set problemhash=null,Hash=null where problemid in (select problemid from ProblemMediaUsed)";
            instance.ExecuteNonQuery(strsql);
            Upgrade_Course_V20();
            UpgradeProblemGroup_Hash_V20();
            Update_ProblemHash_V20(0);
            strsql = @"update problem set problemhash=dbo.varbin2hexstr([hash])
                 where [hash] is not null and problemhash is null

                 update problemgroup set problemhash=dbo.varbin2hexstr([hash])
                 where [hash] is not null and problemhash is null";
            instance.ExecuteNonQuery(strsql);
        }
        #endregion


        private static void Update_1_6_6_PaperCourse()
        {
            // Splits each paper's trimmed Description at commas and inserts a PaperCourse row for
            // every piece not already linked. Example: "3,5" for paper 10 gives rows (10, 3) and
            // (10, 5). A blank Description adds nothing.
            IDBHelper instance = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            instance.Fill(dt, "select paperID,Description from Paper");
            foreach (DataRow dr in dt.Rows)
            {
                Int32 paperID = Convert.ToInt32(dr["PaperID"]);
                String description = DBUtil.DB2Value(dr["Description"], "").ToString();
                if (!String.IsNullOrEmpty(description.Trim()))
                {
                    string[] ids = description.Trim().Split(new char[] { ',' });
                    foreach (string courseID in ids)
                    {
                        String strSQL = @" if not exists (select * from PaperCourse where PaperID = @paperID and CourseID = @courseID )" + Environment.NewLine +
                                      @"insert into PaperCourse(PaperID,CourseID) values(@paperID,@courseID)";

                        instance.ExecuteNonQuery(strSQL,
                         new DbParameter[]{
                         instance.MakeInParam("paperID",paperID),
                         instance.MakeInParam("courseID",courseID)
                         });
                    }
                }
            }
        }
        /// <summary>
        /// 添加客户编号
        /// </summary> 
        private static void Update_1_8_5_CustomerNumber()
        {
            // Takes the first ten characters of CustomerID from one LICENSEINFO row. top 1 has no
            // order, so with several license rows any one may be used, and with none no setting is
            // inserted.
            IDBHelper instance = DBUtil.GetInstance();
            string strSQL = string.Empty;
            strSQL = @"if not exists (select * from SystemConfig where ItemName='CustomerNumber')" + Environment.NewLine;
            strSQL += " insert into SystemConfig(ItemName, Value) select top 1 'CustomerNumber', SUBSTRING(CustomerID, 1, 10) from LICENSEINFO";
            instance.ExecuteNonQuery(strSQL);
        }

        /// <summary>
        /// 用新的分隔符规则重建检索索引
        /// </summary>
        /// <returns></returns>
        private static void Update_1_8_6_RebuildIndexes()
        {
            // When IndexPath is set, the directory is deleted with its contents and created again
            // empty; a deletion error is only logged, and a directory that survives it is kept.
            // The finished-problem marker and the IndexPath setting are then deleted whether or
            // not a path was set.
            string strindexPath = ConfigService.GetConfig("IndexPath");
            if (!String.IsNullOrEmpty(strindexPath))
            {
                try
                {
                    //删除原来的索引目录
                    if (Directory.Exists(strindexPath))
                    {
                        Directory.Delete(strindexPath, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "删除原来的索引目录时出错！", ex.Message + ex.StackTrace);
                }
                if (!Directory.Exists(strindexPath))
                {
                    Directory.CreateDirectory(strindexPath);
                }
            }
            //清除已建索引进度
            ConfigService.Delete("Indexes_Finished_ProblemID");
            ConfigService.Delete("IndexPath");
        }

        /// <summary>
        /// 适用于1.9.31,对题目的专业课程对应作修正
        /// </summary>
        /// <returns></returns>
        private static void Update_1_9_5_CoursesSubjects()
        {
            string strSQL = @" delete from COURSESSUBJECTS where subjectid = -1 " + Environment.NewLine +
                            "insert into COURSESSUBJECTS(COURSEID, SUBJECTID)" + Environment.NewLine +
                            "select courseid, keysubjectid from course c where not exists(select * from COURSESSUBJECTS cs where cs.COURSEID = c.COURSEID and cs.SUBJECTID = c.KEYSUBJECTID)";
            DBUtil.GetInstance().ExecuteNonQuery(strSQL);
        }

        ///<summary>
        /// 题型互通重写
        ///</summary>
        ///<returns></returns>
        public static void Update_1_9_8_ProblemsTypes()
        {
            //step 1：将题库中的featurepartition拷贝一份
            string strsql = @"        set identity_insert featurepartition on" + Environment.NewLine +
                            @"if not exists (select * from featurepartition where featurepartitionid=1)" + Environment.NewLine +
                            @"insert into featurepartition([FEATUREPARTITIONID],FEATUREID,[FEATUREPARTITIONNUMBER],[MINIMUM],[MAXIMUM],[EXTPROPERTIES],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID],[FeaturePartitionCode],[Sort])" + Environment.NewLine +
                            @"values(1,1,1,1,1,'<EXT><GROUP TYPE=""BOOL""><![CDATA[false]]></GROUP><SERIAL TYPE=""BOOL""><![CDATA[false]]></SERIAL><RANDOM TYPE=""BOOL""><![CDATA[false]]></RANDOM><SHAREGROUP TYPE=""BOOL""><![CDATA[false]]></SHAREGROUP><SEL TYPE=""INTEGER""><![CDATA[0]]></SEL><BASICTYPE TYPE=""INTEGER""><![CDATA[4]]></BASICTYPE><NUMCHOICES TYPE=""INTEGER""><![CDATA[0]]></NUMCHOICES><NUMSEL TYPE=""INTEGER""><![CDATA[0]]></NUMSEL><DEFINECHOICES TYPE=""STRING""><![CDATA[]]></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER""><![CDATA[0]]></LOWDEDUCT><UPDEDUCT TYPE=""INTEGER""><![CDATA[0]]></UPDEDUCT><HELP TYPE=""STRING""><![CDATA[题下选项可能多个正确，只能选择其中最佳的一项]]></HELP></EXT>'," + Environment.NewLine +
                            @"'单选','', getdate(),getdate(),null,null,1)" + Environment.NewLine +
                            @"else" + Environment.NewLine +
                            @"update featurepartition set name = '单选', extproperties = '<EXT><GROUP TYPE=""BOOL""><![CDATA[false]]></GROUP><SERIAL TYPE=""BOOL""><![CDATA[false]]></SERIAL><RANDOM TYPE=""BOOL""><![CDATA[false]]></RANDOM><SHAREGROUP TYPE=""BOOL""><![CDATA[false]]></SHAREGROUP><SEL TYPE=""INTEGER""><![CDATA[0]]></SEL><BASICTYPE TYPE=""INTEGER""><![CDATA[4]]></BASICTYPE><NUMCHOICES TYPE=""INTEGER""><![CDATA[0]]></NUMCHOICES><NUMSEL TYPE=""INTEGER""><![CDATA[0]]></NUMSEL><DEFINECHOICES TYPE=""STRING""><![CDATA[]]></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER""><![CDATA[0]]></LOWDEDUCT><UPDEDUCT TYPE=""INTEGER""><![CDATA[0]]></UPDEDUCT><HELP TYPE=""STRING""><![CDATA[题下选项可能多个正确，只能选择其中最佳的一项]]></HELP></EXT>'" + Environment.NewLine +
                            @"where featurepartitionid = 1" + Environment.NewLine +


                            @"if not exists(select * from featurepartition where featurepartitionid = 2)" + Environment.NewLine +
                            @"insert into featurepartition([FEATUREPARTITIONID],FEATUREID,[FEATUREPARTITIONNUMBER],[MINIMUM],[MAXIMUM],[EXTPROPERTIES],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID],[FeaturePartitionCode],[Sort])" + Environment.NewLine +
                            @"values(2,1,2,2,2,'<EXT><GROUP TYPE=""BOOL"">true</GROUP><SERIAL TYPE=""BOOL"">true</SERIAL><RANDOM TYPE=""BOOL"">false</RANDOM><SHAREGROUP TYPE=""BOOL"">false</SHAREGROUP><SEL TYPE=""INTEGER"">0</SEL><BASICTYPE TYPE=""INTEGER"">4</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">每组&gt;2题共用题干,每题仅一个最佳答案</HELP></EXT>'" + Environment.NewLine +
                            @",'串单选','', getdate(),getdate(),null,null,2)" + Environment.NewLine +
                            @"else" + Environment.NewLine +
                            @" update featurepartition set name = '串单选', extproperties = '<EXT><GROUP TYPE=""BOOL"">true</GROUP><SERIAL TYPE=""BOOL"">true</SERIAL><RANDOM TYPE=""BOOL"">false</RANDOM><SHAREGROUP TYPE=""BOOL"">false</SHAREGROUP><SEL TYPE=""INTEGER"">0</SEL><BASICTYPE TYPE=""INTEGER"">4</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">每组&gt;2题共用题干,每题仅一个最佳答案</HELP></EXT>'" + Environment.NewLine +
                            @" where featurepartitionid = 2" + Environment.NewLine +

                            @" update featurepartition set name = '多选', extproperties = '<EXT><GROUP TYPE=""BOOL""><![CDATA[false]]></GROUP><SERIAL TYPE=""BOOL""><![CDATA[false]]></SERIAL><RANDOM TYPE=""BOOL""><![CDATA[false]]></RANDOM><SHAREGROUP TYPE=""BOOL""><![CDATA[false]]></SHAREGROUP><SEL TYPE=""INTEGER""><![CDATA[0]]></SEL><BASICTYPE TYPE=""INTEGER""><![CDATA[5]]></BASICTYPE><NUMCHOICES TYPE=""INTEGER""><![CDATA[0]]></NUMCHOICES><NUMSEL TYPE=""INTEGER""><![CDATA[0]]></NUMSEL><DEFINECHOICES TYPE=""STRING""><![CDATA[]]></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER""><![CDATA[100]]></LOWDEDUCT><UPDEDUCT TYPE=""INTEGER""><![CDATA[100]]></UPDEDUCT><HELP TYPE=""STRING""><![CDATA[每题可有一项或多项正确,多选或少选均不得分]]></HELP></EXT>'" + Environment.NewLine +
                            @" where featurepartitionid = 5" + Environment.NewLine +
                            @"if not exists(select * from featurepartition where featurepartitionid = 3)" + Environment.NewLine +
                            @"insert into featurepartition([FEATUREPARTITIONID],FEATUREID,[FEATUREPARTITIONNUMBER],[MINIMUM],[MAXIMUM],[EXTPROPERTIES],[NAME],[DESCRIPTION],[LASTUPDATED],[Created],[CreateID],[FeaturePartitionCode],[Sort])" + Environment.NewLine +
                            @"values(3,1,3,3,3,'<EXT><GROUP TYPE=""BOOL"">true</GROUP><SERIAL TYPE=""BOOL"">false</SERIAL><RANDOM TYPE=""BOOL"">true</RANDOM><SHAREGROUP TYPE=""BOOL"">true</SHAREGROUP><SEL TYPE=""INTEGER"">2</SEL><BASICTYPE TYPE=""INTEGER"">4</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">每组试题共用比较选择项,备选项可重复被选,但每题仅一个正确</HELP></EXT>'," + Environment.NewLine +
                            @"'配伍','', getdate(),getdate(),null,null,3)" + Environment.NewLine +

                            @" else " + Environment.NewLine +
                            @" update featurepartition set name = '配伍', extproperties = '<EXT><GROUP TYPE=""BOOL"">true</GROUP><SERIAL TYPE=""BOOL"">false</SERIAL><RANDOM TYPE=""BOOL"">true</RANDOM><SHAREGROUP TYPE=""BOOL"">true</SHAREGROUP><SEL TYPE=""INTEGER"">2</SEL><BASICTYPE TYPE=""INTEGER"">4</BASICTYPE><NUMCHOICES TYPE=""INTEGER"">0</NUMCHOICES><NUMSEL TYPE=""INTEGER"">0</NUMSEL><DEFINECHOICES TYPE=""STRING""></DEFINECHOICES><LOWDEDUCT TYPE=""INTEGER"">0</LOWDEDUCT><UPDEDUCT TYPE=""INTEGER"">0</UPDEDUCT><HELP TYPE=""STRING"">每组试题共用比较选择项,备选项可重复被选,但每题仅一个正确</HELP></EXT>'" + Environment.NewLine +
                            @" where featurepartitionid = 3" + Environment.NewLine +
                            @" set identity_insert featurepartition off" + Environment.NewLine;


            //step 2：迁移所有工厂的featurepartitionid 从不用的指标ID（6-12）---->（1-3，5）
            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 1  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 6" + Environment.NewLine +
            "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 1)" + Environment.NewLine;

            // The first batch upserts feature partitions 1, 2 and 3 with fixed IDs under
            // identity_insert and rewrites partition 5. These remaps then move course links to
            // replacements (6 and 10 to 1, 7 and 11 to 2, 8 and 12 to 3, 9 to 5) only where the
            // course lacks the target, so a course already linked to the target keeps its old row.
            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 2  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 7" + Environment.NewLine +
            "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 2)" + Environment.NewLine;

            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 3  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 8" + Environment.NewLine +
            "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 3)" + Environment.NewLine;

            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 5  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 9" + Environment.NewLine +
            "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 5)" + Environment.NewLine;

            // Problem feature values for feature 1 follow the same map, with no existence check.
            strsql += @"update PROBLEMSFEATURES set VALUE = 1 where FEATUREID = 1 and VALUE = 6";
            strsql += @"update PROBLEMSFEATURES set VALUE = 2 where FEATUREID = 1 and VALUE = 7";
            strsql += @"update PROBLEMSFEATURES set VALUE = 3 where FEATUREID = 1 and VALUE = 8";
            strsql += @"update PROBLEMSFEATURES set VALUE = 5 where FEATUREID = 1 and VALUE = 9";

            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 1  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 10" + Environment.NewLine +
                      "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 1)" + Environment.NewLine;


            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 2  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 11" + Environment.NewLine +
                     "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 2)" + Environment.NewLine;


            strsql += @"update COURSESFEATUREPARTITIONS  set FEATUREPARTITIONID = 3  from COURSESFEATUREPARTITIONS cfp where FEATUREPARTITIONID = 12" + Environment.NewLine +
                      "and not exists(select FEATUREPARTITIONID from COURSESFEATUREPARTITIONS cfp2 where cfp2.COURSEID = cfp.courseID and FEATUREPARTITIONID = 3)" + Environment.NewLine;

            strsql += @"update PROBLEMSFEATURES set VALUE = 1 where FEATUREID = 1 and VALUE = 10";
            strsql += @"update PROBLEMSFEATURES set VALUE = 2 where FEATUREID = 1 and VALUE = 11";
            strsql += @"update PROBLEMSFEATURES set VALUE = 3 where FEATUREID = 1 and VALUE = 12";

            // All the statements above go to the database as one batch in one call.
            DBUtil.GetInstance().ExecuteNonQuery(strsql);

            strsql = " select paperdesignid,PaperType,rulesused from PAPERDESIGN";
            DataTable paperDesigns = new DataTable();
            DBUtil.GetInstance().Fill(paperDesigns, strsql);
            foreach (DataRow dr in paperDesigns.Rows)
            {
                string strRules = DBUtil.DB2Value(dr["rulesused"], "").ToString();
                string PaperType = DBUtil.DB2Value(dr["PaperType"], "").ToString();
                string strpaperdesignid = DBUtil.DB2Value(dr["paperdesignid"], "").ToString();
                // Designs of type 5 or 6 whose rules start with '[', a JSON array, are rewritten
                // by plain text replacement of the fpid values 6, 7, 8 and 9; both branches apply
                // the same replacement and the same update.
                if (PaperType == "5" && strRules.StartsWith("["))
                {
                    string newstrRules = strRules.Replace("\"fpid\":\"6\"", "\"fpid\":\"1\"").Replace("\"fpid\":\"7\"", "\"fpid\":\"2\"").Replace("\"fpid\":\"8\"", "\"fpid\":\"3\"").Replace("\"fpid\":\"9\"", "\"fpid\":\"5\"");
                    string strUpdateSQL = @"update PAPERDESIGN set rulesused=@rulesused where paperdesignid=@paperdesignid";
                    DBUtil.GetInstance().ExecuteNonQuery(strUpdateSQL,
                        new DbParameter[]{
                            DBUtil.GetInstance().MakeInParam("rulesused",newstrRules),
                            DBUtil.GetInstance().MakeInParam("paperdesignid",strpaperdesignid)
                        });
                }
                if (PaperType == "6" && strRules.StartsWith("["))
                {
                    string newstrRules = strRules.Replace("\"fpid\":\"6\"", "\"fpid\":\"1\"").Replace("\"fpid\":\"7\"", "\"fpid\":\"2\"").Replace("\"fpid\":\"8\"", "\"fpid\":\"3\"").Replace("\"fpid\":\"9\"", "\"fpid\":\"5\"");
                    string strUpdateSQL = @"update PAPERDESIGN set rulesused=@rulesused where paperdesignid=@paperdesignid";
                    DBUtil.GetInstance().ExecuteNonQuery(strUpdateSQL,
                        new DbParameter[]{
                            DBUtil.GetInstance().MakeInParam("rulesused",newstrRules),
                            DBUtil.GetInstance().MakeInParam("paperdesignid",strpaperdesignid)
                        });
                }
            }
        }


        /// <summary>
        /// Rebuilds CoursesUsersStat for users who logged in within the last month. The course
        /// total comes from View_ProblemTotal, and the finished count is the number of distinct
        /// problems with a result, grouped by user and the course of the problem's top-level
        /// content. A row is written only when the course has a total and the count is above 0; an
        /// existing row is overwritten with SumDuring reset to 0. Errors, including a course listed
        /// twice in the view, are logged and end the step.
        /// </summary>
        public static void Update_1_9_18_HandlerCoursesUsersStat()
        {
            try
            {
                #region 处理单项目题量，多项目课程题量会出现问题
                string strSQL = "select * from View_ProblemTotal";
                IDBHelper db = DBUtil.GetInstance();
                DataTable dtCourseProblemTotal = new DataTable();
                db.Fill(dtCourseProblemTotal, strSQL);
                Dictionary<int, int> arrProblemCount = new Dictionary<int, int>();
                foreach (DataRow dr in dtCourseProblemTotal.Rows)
                {
                    arrProblemCount.Add(Convert.ToInt32(dr["courseID"]), Convert.ToInt32(dr["totalCount"]));
                }
                // count(distinct pr.problemid) counts each problem once per user and course
                // however often it was practised.
                strSQL = @"select u.userid, ct.courseid,count(distinct pr.problemid) as finishedcount from practice p inner join PracticeResult pr on p.PracticeID=pr.PracticeID and (pr.Result<>'NULL' or pr.Result<>null)
                inner join PROBLEMSCONTENTS pc on pc.PROBLEMID=pr.ProblemID inner join content ct on ct.CONTENTID=pc.ContentID and ct.LEVEL=0 inner join userinfo u on u.USERID=p.UserID 
                 group by u.userid,ct.COURSEID";
                DataTable dtCount = new DataTable();
                db.Fill(dtCount, strSQL);
                DataTable dtCourseUser = new DataTable();
                strSQL = " select v.COURSEID,v.UserID from View_StudyCourseUser v inner join userinfo u on v.userid=u.userid and u.lastcontacted>'";
                DateTime lastMonth = DateTime.Now;
                lastMonth = lastMonth.AddMonths(-1);
                // The cutoff is one month back, formatted yyyy-MM-dd; AddMonths clamps the day, so
                // a run on the 31st uses the last day of a shorter previous month.
                strSQL += lastMonth.ToString("yyyy-MM-dd") + "'";
                db.Fill(dtCourseUser, strSQL);
                foreach (DataRow dr in dtCourseUser.Rows)
                {
                    int courseID = Convert.ToInt32(dr["CourseID"]);
                    int userid = Convert.ToInt32(dr["UserID"]);
                    int finishedCount = 0;
                    DataRow[] countRows;
                    // The grouped query gives at most one row per user and course, so this loop
                    // takes that count or leaves 0.
                    countRows = dtCount.Select("userid=" + userid + " and courseid = " + courseID);
                    foreach (DataRow countRow in countRows)
                    {
                        finishedCount = Convert.ToInt32(countRow["finishedcount"].ToString());
                    }

                    if (arrProblemCount.ContainsKey(courseID))
                    {
                        int totalCount = arrProblemCount[courseID];
                        if (finishedCount > 0)
                        {
                            DbParameter[] parms = {db.MakeInParam("CourseID",courseID),
                                                 db.MakeInParam("UserID",userid),
                                                 db.MakeInParam("ProblemCount",totalCount),
                                                 db.MakeInParam("FinishedProblemCount", finishedCount),
                                                 db.MakeInParam("SumDuring",0)
                            };
                            StringBuilder sbStat = new StringBuilder();
                            sbStat.AppendLine("if not exists( select * from CoursesUsersStat  where CourseID=@CourseID and UserID=@UserID) ");
                            sbStat.AppendLine("insert into CoursesUsersStat(CourseID,UserID,ProblemCount,FinishedProblemCount,SumDuring,StudyStartDate) values(@CourseID,@UserID,@ProblemCount,@FinishedProblemCount,@SumDuring,GETDATE()) ");
                            sbStat.AppendLine("else update CoursesUsersStat set ProblemCount=@ProblemCount,FinishedProblemCount=@FinishedProblemCount,SumDuring=@SumDuring where CourseID=@CourseID and UserID=@UserID");
                            db.ExecuteNonQuery(sbStat.ToString(), parms);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "Update_1_9_18_HandlerCoursesUsersStat", ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Deletes results holding neither Result nor BigResult from practices of types 1, 3 and 6;
        /// practices of other types keep their empty results.
        /// </summary>
        public static void Update_1_9_18_ClearPracticeResult()
        {

            string strSQL = @"delete PracticeResult from PracticeResult pr inner join Practice p on pr.PracticeID=p.PracticeID where p.PracticeType in (1,3,6) and pr.Result is null and pr.BigResult is null";
            DBUtil.GetInstance().ExecuteNonQuery(strSQL);
        }

        /// <summary>
        /// 对于分院，BranchGroupID能够筛选出自己分院的课程和试卷
        /// </summary>
        public static void Update_1_9_13_HandleBranchCoursesPapers()
        {
            // Courses and papers take the BranchGroupID of the user in CreateID; items whose
            // creator has no branch keep their current value, so the step can run again without
            // clearing anything.
            IDBHelper instance = DBUtil.GetInstance();
            string strSQL = @" update Course set BranchGroupID = u.branchGroupID from Course c inner join userinfo u on c.createid = u.userid where u.BranchGroupID is not null
 update Paper set BranchGroupID = u.branchGroupID from Paper p inner join userinfo u on p.createid = u.userid where u.BranchGroupID is not null";
            instance.ExecuteNonQuery(strSQL);
        }

        /// <summary>
        /// 适用于1.9.12
        /// 对课程对应专业章节课程的错误作出修正
        /// </summary>
        private static void Update_1_9_12_FixCoursesSubjects()
        {
            // Adds the missing link between each course and its KEYSUBJECTID in COURSESSUBJECTS;
            // existing pairs are left alone, so a rerun inserts nothing new.
            string strSQL = @"insert into COURSESSUBJECTS(courseid, SUBJECTID)
select courseid, keysubjectid from course where not exists(select * from COURSESSUBJECTS where courseid = course.COURSEID and SUBJECTID = course.KEYSUBJECTID)";

            DBUtil.GetInstance().ExecuteNonQuery(strSQL);

        }

        private static string GetJsonRules_Type5(string rulesUsed)
        {
            JsonObject json = new JsonObject();

            return json.ToString();
        }

        private static string GetJsonRules_Type6(string rulesUsed)
        {
            JsonObject json = new JsonObject();

            return json.ToString();
        }

        private static void HandleProblemAndMedia()
        {
            IDBHelper db = DBUtil.GetInstance();
            DataTable dt = new DataTable();
            db.Fill(dt, "select * from problem");
            foreach (DataRow dr in dt.Rows)
            {
                string details = dr["Details"].ToString();
            }
        }

        private static Dictionary<string, byte[]> LoadImages(string details)
        {
            return null;

        }

        /// <summary>
        /// Returns the value of attrName in htmlTag, matched case-insensitively at a word boundary.
        /// iStart reports where the name begins and iEnd the index of the character that closes the
        /// value. Leading spaces are skipped; a leading quote starts a quoted value that runs to
        /// the next quote of either kind and may hold spaces, while an unquoted value ends at
        /// whitespace or '&gt;'. When the attribute is missing, the result is empty and iStart and
        /// iEnd stay 0.
        /// </summary>
        private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName, out int iStart, out int iEnd)
        {
            string strResult = string.Empty;
            iStart = 0;
            iEnd = 0;
            Match nameMatch = Regex.Match(htmlTag, "\\b" + attrName + "[\\s]*=", RegexOptions.IgnoreCase);
            if (nameMatch.Success)
            {

                iStart = nameMatch.Index;
                string rest = htmlTag.Substring(nameMatch.Index + nameMatch.Value.Length);
                bool bFirst = true;
                string sLimit = string.Empty;
                for (int i = 0; i < rest.Length; i++)
                {
                    if (Char.IsWhiteSpace(rest, i))
                    {
                        if (bFirst)
                        {
                            continue;
                        }
                        if (sLimit == "'" || sLimit == "\"")
                        {
                            strResult += rest[i].ToString();
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    else if (rest[i] == '\'')
                    {
                        if (bFirst)
                        {
                            sLimit = "'";
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    else if (rest[i] == '\"')
                    {
                        if (bFirst)
                        {
                            sLimit = "\"";
                        }
                        else
                        {
                            iEnd = i;
                            break;
                        }
                    }
                    else if (rest[i] == '>' && sLimit == string.Empty)
                    {
                        iEnd = i;
                        break;
                    }
                    else
                    {
                        strResult += rest[i].ToString();
                    }
                    // bFirst is cleared after the first non-space character, so a quote opens a
                    // value only when it comes first.
                    bFirst = false;
                }
                // The loop measured iEnd from the start of rest, and rest begins just after the
                // matched "name=" text. Adding iStart and nameMatch.Length turns it into an index into
                // htmlTag. For "<img src='a.png'>", nameMatch matches "src=" at 5 with length 4, and the
                // closing quote is at 6 in rest, so iEnd becomes 5+4+6=15, the quote's index in the
                // tag.
                iEnd = iStart + nameMatch.Length + iEnd;
            }
            return strResult;
        }

        /// <summary>
        /// Overload for callers that need only the value and not its position.
        /// </summary>
        private static string GetHtmlNodeAttributeValue(string htmlTag, string attrName)
        {
            int iStart = 0;
            int iEnd = 0;
            return GetHtmlNodeAttributeValue(htmlTag, attrName, out iStart, out iEnd);
        }

        private static void HandleProblemGroup()
        {
            IDBHelper db = DBUtil.GetInstance();
            string strSQL = "select count(*) from dbo.sysobjects where id = object_id(N'[dbo].[PROBLEMGROUP]') and OBJECTPROPERTY(id, N'IsUserTable') = 1";
            if (Convert.ToBoolean(db.ExecuteScalar(strSQL)))
            {
                strSQL = "ALTER TABLE dbo.PROBLEM ADD\t[OLDPROBLEMGROUPID] int NULL";
                db.ExecuteNonQuery(strSQL);
                strSQL = "ALTER TABLE dbo.PROBLEM SET (LOCK_ESCALATION = TABLE)";
                db.ExecuteNonQuery(strSQL);
                strSQL = @"IF  EXISTS (SELECT * FROM sys.foreign_keys WHERE object_id = OBJECT_ID(N'[dbo].[PROBLEMGROUP_PROBLEMS]') AND parent_object_id = OBJECT_ID(N'[dbo].[PROBLEM]'))
ALTER TABLE [dbo].[PROBLEM] DROP CONSTRAINT [PROBLEMGROUP_PROBLEMS]";
                db.ExecuteNonQuery(strSQL);
                strSQL = @"IF  EXISTS (SELECT * FROM sys.foreign_keys WHERE object_id = OBJECT_ID(N'[dbo].[FK_PROBLEMGROUP_PROBLEMS]') AND parent_object_id = OBJECT_ID(N'[dbo].[PROBLEM]'))
ALTER TABLE [dbo].[PROBLEM] DROP CONSTRAINT [FK_PROBLEMGROUP_PROBLEMS]";
                db.ExecuteNonQuery(strSQL);
                strSQL = @"insert into PROBLEM (DETAILS, LASTUPDATED, SCRIPTS, DIRECTIVE, PROBLEMHIERARCHY, OLDPROBLEMGROUPID) select PREAMBLE, LASTUPDATED, SCRIPTS, 1, PROBLEMHIERARCHY, PROBLEMGROUPID from PROBLEMGROUP " +
                    "update p set PROBLEMGROUPID = np.problemid from PROBLEM p inner join PROBLEM np on p.PROBLEMGROUPID = np.OLDPROBLEMGROUPID " +
                    "ALTER TABLE [dbo].[PROBLEM]  WITH CHECK ADD  CONSTRAINT [PROBLEMGROUP_PROBLEMS] FOREIGN KEY([PROBLEMGROUPID])REFERENCES [dbo].[PROBLEM] ([PROBLEMID]) " +
                    "DROP TABLE [dbo].[PROBLEMGROUP] " +
                    "ALTER TABLE [dbo].[PROBLEM] CHECK CONSTRAINT [PROBLEMGROUP_PROBLEMS]";
                db.ExecuteNonQuery(strSQL);
                strSQL = "ALTER TABLE dbo.PROBLEM\tDROP COLUMN OLDPROBLEMGROUPID";
                db.ExecuteNonQuery(strSQL);
                strSQL = "ALTER TABLE dbo.PROBLEM SET (LOCK_ESCALATION = TABLE)";
                db.ExecuteNonQuery(strSQL);
                strSQL = @"CREATE VIEW [dbo].[PROBLEMGROUP]
AS
SELECT PROBLEMID AS PROBLEMGROUPID, DETAILS AS PREAMBLE, PROBLEMHIERARCHY, SCRIPTS, LASTUPDATED FROM dbo.PROBLEM WHERE DIRECTIVE = 1";
                db.ExecuteNonQuery(strSQL);
            }
        }

        /// <summary>
        /// 登录后，将TestStudent表中的列PrivatePaper从String转为byte[]类型，并通过压缩处理
        /// </summary>
        private static bool RefreshPrivatePaper()
        {
            // Compresses each non-null PrivatePaperProblems text with DALUtil.Compress into
            // PrivatePaper and clears the text column. The update is keyed on paper and student
            // only, so every arrangement row for that pair ends with the value from the last such
            // row in the loop. The first error stops the loop, is logged and gives false; rows
            // done before it stay converted.
            try
            {
                IDBHelper instance = DBUtil.GetInstance();
                DataTable dt = new DataTable();
                instance.Fill(dt, "select TestArrangeID,PaperID,StudentUserID,privatePaperProblems from teststudent where privatePaperProblems is not null");
                foreach (DataRow dr in dt.Rows)
                {
                    byte[] arrPaper = DALUtil.Compress(Convert.ToString(dr["PrivatePaperProblems"]));

                    DbParameter[] parms = {
                                   instance.MakeInParam("PaperID", Convert.ToInt32(dr["PaperID"])),
                                   instance.MakeInParam("StudentUserID", Convert.ToInt32(dr["StudentUserID"])),
                                   instance.MakeInParam("arrPaper", arrPaper)
                               };
                    string strSQL = String.Format(@"update teststudent set PrivatePaper=@arrPaper,PrivatePaperProblems=null 
                                    where paperid=@PaperID and StudentUserID=@StudentUserID");

                    instance.ExecuteNonQuery(strSQL, parms);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.LEVEL.ERROR, "", ex.Message + "\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 登录后，用TimeAllocated列的值覆盖TestArrage表中的对应列
        /// </summary>
        private static bool RefreshTestArrangeTimeAllocated()
        {
            try
            {
                IDBHelper instance = DBUtil.GetInstance();
                // Every arrangement gets the TimeAllocated of its paper's design; an arrangement
                // whose paper or design is missing gets null. Any error returns false.
                string strSQL = @"update testarrange set timeallocated=(select timeallocated from paperdesign where paperdesignid =(select paperdesignid from paper where paperid=testarrange.paperid))";
                instance.ExecuteNonQuery(strSQL);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>   
        /// 比较两个版本号   
        /// </summary>   
        /// <param name="strVer1">比较者</param>   
        /// <param name="strVer2">被比较者</param>   
        /// <returns>StrV1>StrV2返回ture，否则返回false</returns>   
        public static bool CompareVersion(string strVer1, string strVer2)
        {

            // Parses both strings with System.Version, which compares its two to four parts
            // numerically in order; a missing part ranks below a present one, so 1.0 ranks below
            // 1.0.0. The result is true only when strVer1 ranks strictly above strVer2, so equal
            // versions give false. Null, empty or non-numeric input throws.
            Version v1 = new Version(strVer1);
            Version v2 = new Version(strVer2);
            return (v1.CompareTo(v2) > 0);
        }

        /// <summary>
        /// 修改管理系统基本配置表中的配置
        /// </summary>
        private static void DefaultSystemConfig1()
        {

            // Writes fixed values for each student-center and practice setting, overwriting
            // whatever was stored; Practice_TotalScore is set to 50.
            ConfigService.SaveConfig(ConfigService.IndividualCenter_CurrentCourse, "0");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_ExercisePractice, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_FavoritesQuestions, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_HistoryCourse, "0");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_HistoryPaper, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_ModifyInformation, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_ModifyPassword, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_NotTestPaper, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_PracticeRecord, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_RandomPractice, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_SimulationPractice, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_StatisticsAnalysis, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_StatisticsEvaluate, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_TopicsPractice, "1");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_UnselectCourse, "0");
            ConfigService.SaveConfig(ConfigService.IndividualCenter_WrongRedo, "1");
            ConfigService.SaveConfig(ConfigService.Practice_IsSelectCourse, "1");
            ConfigService.SaveConfig(ConfigService.Practice_IsShowAnswer, "1");
            ConfigService.SaveConfig(ConfigService.Practice_isShowCoursePrice, "0");
            ConfigService.SaveConfig(ConfigService.Practice_ShowAnswerForFree, "1");
            ConfigService.SaveConfig(ConfigService.Practice_showMyPractice, "1");
            ConfigService.SaveConfig(ConfigService.Practice_TotalScore, "50");
        }

        /// <summary>
        /// 登录后，根据专业课程表中的xml修改相应课程表中的内容
        /// </summary>
        private static bool RefreshContents()
        {
            try
            {
                // COURSEService.GetAllCourses(true) supplies the courses, and each non-empty
                // content hierarchy is applied through ModifyCourseXml. The first failure ends the
                // loop and returns false, leaving later courses unprocessed.
                foreach (Nature.Model.COURSE course in COURSEService.GetAllCourses(true))
                {
                    if (!string.IsNullOrEmpty(course.Contenthieyarchy))
                    {
                        COURSEService.ModifyCourseXml(course.CourseID, course.Contenthieyarchy);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// 清除文本转库设置
        /// </summary>
        private static bool DeleteUserTextSetting()
        {
            try
            {
                IDBHelper instance = DBUtil.GetInstance();
                // Deletes every row of UserTextSettings, for all users.
                string strSQL = @"delete from UserTextSettings";
                instance.ExecuteNonQuery(strSQL);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 升级时执行一条数据库更新脚本，使系统能处理老数据
        /// "UPDATE FeaturePartition set sort = FeaturePartitionID"
        /// </summary>
        /// <returns></returns>
        private static bool SetDefaultFeaturePartitionSort()
        {
            try
            {
                IDBHelper instance = DBUtil.GetInstance();
                string strSQL = @"update Featurepartition set Sort=FeaturepartitionID";
                instance.ExecuteNonQuery(strSQL);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 登录后，将userinfo表中的密码备份里的转换后的明文密码更新到新列password中
        /// 同时，将userinfo表中的role存放到userrole表中
        /// </summary>
        /// <returns></returns>
        private static bool RefreshUsers()
        {
            // For each user whose Password column is null, the hex-encoded PWD is decoded by
            // UnEncrypt and saved through USERService.ModifyPwd, and the user's Role is added to
            // UserRole. The usercode update has no WHERE clause, so it rewrites every user's code
            // on each pass. Afterwards CoursesUsers is filled from CoursePermission, skipping
            // course or user -1 and existing pairs, and users with Role 0 are reduced to one row
            // for course -1 with role 0.
            try
            {
                USERService.GetAllUsers();
                IDBHelper instance = DBUtil.GetInstance();

                DataTable dt = new DataTable();
                string strSQL = @"select UserID,PWD,Password from Userinfo";
                instance.Fill(dt, strSQL);
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    strSQL = "select PWD,Password from Userinfo where UserID =@userid";
                    int userId = Convert.ToInt32(dr["UserID"]);
                    string strPWD = Convert.ToString(dr["PWD"]);

                    if (Convert.IsDBNull(dr["Password"]))
                    {
                        USERService.ModifyPwd(userId, UnEncrypt(strPWD));

                        strSQL = @"update userinfo set usercode=name";
                        instance.ExecuteNonQuery(strSQL);

                        strSQL = "select Role from UserInfo where UserID=@userid";
                        object role = instance.ExecuteScalar(strSQL,
                        new DbParameter[] { instance.MakeInParam("userid", userId) });
                        USERROLEService.AddUserRole(userId, Convert.ToInt32(role));
                    }
                }

                /*以下新增的代码用于填充系统用户与课程权限表*/
                try
                {
                    // This block has its own catch: a failure here is printed to the console and
                    // RefreshUsers still returns true.
                    strSQL = "insert into CoursesUsers(Courseid,userid,role) " +
                             "select courseid,userid,role from CoursePermission where courseid<>-1 and userid<>-1 ";
                    strSQL += "and not exists (select * from coursesusers where courseid=CoursePermission.courseid and userid=CoursePermission.userid) ";
                    instance.ExecuteNonQuery(strSQL);


                    strSQL = " delete from CoursesUsers where userid in (select userid from userinfo where role=0)";
                    strSQL += " insert into CoursesUsers(Courseid,userid,role) select -1,userid,0 from userinfo where role=0";
                    instance.ExecuteNonQuery(strSQL);
                }
                catch (Exception e1)
                {
                    Console.WriteLine("RefreshUsers_CoursesUsers:" + e1.Message);
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("RefreshUsers:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the string as pairs of hex digits, each pair one character code: "6162" gives
        /// "ab". An odd length makes the last Substring run past the end and throw, which
        /// RefreshUsers catches and reports as false.
        /// </summary>
        private static string UnEncrypt(string password)
        {
            int i = 0;
            string strPWD = null;
            strPWD = "";
            for (i = 0; i < password.Length; i = i + 2)
            {
                int ascii = 0;
                ascii = System.Int32.Parse(password.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                strPWD = strPWD + System.Convert.ToChar(ascii).ToString();
            }

            return strPWD;
        }

        /// <summary>
        /// 字符加密转换(加密方式:将字符转换为十六进制数字)
        /// </summary>
        /// <param name="strPWD">要加密的字符串(明文字符串)</param>
        /// <returns>返回加密文字(加密后的字符串)</returns>
        private static string Encrypt(string strPWD)
        {
            int i = 0;
            string strEncrypt = null;
            for (i = 0; i < strPWD.Length; i++)
            {
                char chrFrom = strPWD[i];
                strEncrypt = strEncrypt + System.String.Format("{0:x2}", (int)chrFrom);
            }
            return strEncrypt;
        }

        /// <summary>
        /// 指标上下限重复解决
        /// </summary>
        private static bool RefreshFeaturepartition()
        {
            // The result is true when at least one partition was moved and false when none needed
            // it; database errors are not caught here.
            int ret = 1;
            string strResult = string.Empty;
            //--同一指标中的指标值上下限不得重复;      
            StringBuilder sbSQL = new StringBuilder();
            IDBHelper instance = DBUtil.GetInstance();
            // Each numeric feature value whose minimum lies inside or at the top of a range of the
            // same feature that starts lower gets that minimum moved to just past the largest such
            // maximum. For example, with ranges 0 to 10 and 5 to 20, the second minimum becomes
            // 10.000000000000001. The 1e-15 step keeps the bounds strictly apart.
            sbSQL.AppendLine("update featurepartition set minimum =fp2.maximum+0.000000000000001");
            sbSQL.AppendLine("from featurepartition fp1,");
            sbSQL.AppendLine("(select fp1.featurepartitionid,max(fp2.maximum) as maximum from featurepartition fp1,featurepartition fp2,feature f");
            sbSQL.AppendLine(" where fp1.featureid=fp2.featureid and fp1.featureid=f.featureid and f.type=1 and fp1.minimum<=fp2.maximum and fp2.minimum<fp1.minimum ");
            sbSQL.AppendLine("group by fp1.featureid,fp1.featurepartitionid) as FP2");
            sbSQL.AppendLine("where fp1.featurepartitionid=fp2.featurepartitionid");
            int r_rows = instance.ExecuteNonQuery(sbSQL.ToString());
            ret &= (r_rows > 0) ? 1 : 0;
            return ret != 0;
        }

        /// <summary>
        /// Copies each course's name into CourseCode one row at a time; the result is false if any
        /// update touched no row, such as a course deleted after GetAllCourses returned.
        /// </summary>
        private static bool RefreshCourseCode()
        {
            bool bResult = true;
            string strsql = string.Empty;
            IDBHelper instance = DBUtil.GetInstance();
            foreach (COURSE course in COURSEService.GetAllCourses())
            {
                strsql = "update course set CourseCode = [name] where courseid = " + course.CourseID;
                int rowCount = instance.ExecuteNonQuery(strsql);
                bResult &= (rowCount > 0);
            }
            return bResult;
        }

        private static bool RefreshProblemCode()
        {
            bool bResult = true;
            string strsql = string.Empty;
            IDBHelper instance = DBUtil.GetInstance();
            foreach (PROBLEM problem in PROBLEMService.GetAllProblems(false))
            {
                strsql = "update Problem set ProblemCode = @code " +
                         " where ProblemID = " + problem.Problemid;
                int rowCount = instance.ExecuteNonQuery(strsql, new DbParameter[]
                        { instance.MakeInParam("code",Guid.NewGuid().ToString())});
                bResult &= (rowCount > 0);
            }
            return bResult;
        }

        /// <summary>
        /// Each feature gets a new GUID string as FeatureCode, so the codes differ on every run;
        /// the result is false if any update matched no row.
        /// </summary>
        private static bool RefreshFeatureCode()
        {
            bool bResult = true;
            string strsql = string.Empty;
            IDBHelper instance = DBUtil.GetInstance();
            foreach (FEATURE feature in FEATUREService.GetAllFeatures())
            {
                strsql = "update Feature set FeatureCode = @code " +
                         " where FeatureID = " + feature.FeatureID;
                int rowCount = instance.ExecuteNonQuery(strsql, new DbParameter[]
                        { instance.MakeInParam("code",Guid.NewGuid().ToString())});
                bResult &= (rowCount > 0);
            }
            return bResult;
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        private static bool ExecutingSQL(string tableSQL)
        {
            // Runs the script on DBUtil.GetInstance(); batching and error handling are those of
            // the overload below.
            return ExecutingSQL(tableSQL, DBUtil.GetInstance());
        }

        /// <summary>
        /// 按GO分批执行SQL脚本
        /// </summary>
        /// <returns></returns>
        private static bool ExecutingSQL(string tableSQL, IDBHelper db)
        {
            // Splits the script at lines that read GO once trimmed, ignoring case, and sends each
            // batch with ExecuteNonQuery in order; empty batches are skipped. Example: a script of
            // the lines A, GO, B runs A and then B as separate batches. A line such as "GO 5" is
            // not a separator and stays in the batch as text. A completed run returns false; a
            // failure is logged with its batch and rethrown, leaving earlier batches applied.
            System.Text.StringBuilder batchSql = new System.Text.StringBuilder();
            try
            {
                bool hasError = false;
                StringReader reader = new StringReader(tableSQL);
                String line;
                int iLine = 0;
                while (true)
                {
                    line = reader.ReadLine();
                    iLine++;
                    if (line == null)
                    {
                        // A last batchSql with no GO after it still runs when the reader reaches the
                        // end of the script.
                        if (batchSql.Length > 0)
                        {
                            db.ExecuteNonQuery(batchSql.ToString());
                            //还原初始化状态
                            batchSql = new System.Text.StringBuilder();
                        }
                        break;
                    }
                    if (line.ToUpper().Trim().Equals("GO"))
                    {
                        //将缓存中内容发送至数据库
                        if (batchSql.Length > 0)
                        {
                            db.ExecuteNonQuery(batchSql.ToString());
                            //还原初始化状态
                            batchSql = new System.Text.StringBuilder();
                        }
                    }
                    else
                    {
                        batchSql.AppendLine(line);
                    }
                }
                return hasError;
            }
            catch (Exception ex)
            {
                // batchSql still holds the batch that was running when the error came, so the log
                // shows the failing SQL.
                Logger.Log(Logger.LEVEL.ERROR, "DBUpdater", batchSql.ToString());
                Logger.Log(Logger.LEVEL.ERROR, "DBUpdater", ex.Message + ex.StackTrace);
                throw ex;
            }
        }
    }
}
