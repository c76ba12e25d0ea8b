/*
 * A session-aware page that copies data from external databases into the local system, driven by
 * the "action" request value. Teacher, course-plan and student syncs follow the same pattern: move
 * the current local staging rows into a history table, read the external rows, create or update
 * users, groups, subjects and courses, and bulk-copy the raw rows back into the staging table.
 * "start" runs these three syncs in order on a background thread while the client polls
 * "getcurrent"; progress accumulates in SB_Msg and is copied into Session["result_message"] after
 * each step. SyncExamBatch pulls semesters and exam batches over ODBC, and SyncCourseScores pushes
 * a paper's per-student and per-question results out to an external ODBC database.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using Nature.DAL.Util;
using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.Common.Json;
using Nature.Model.Test;

public class plugin_SyncBralelor : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Progress log shared by all sync methods on this page instance; each method appends to it and
    /// copies the whole text into the session, so messages from earlier syncs stay visible.
    /// </summary>
    private StringBuilder SB_Msg = new StringBuilder();
    /// <summary>
    /// Filled from the "Plugin" connection string at the start of each sync method; if that entry
    /// is missing, these stay empty and creating the external helper is left to fail.
    /// </summary>
    string ConnectionString = string.Empty;
    string ProviderName = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // "start", "getcurrent", "debug" and "SyncScores" must match exactly, while
            // "syncteachers", "synccourse" and "syncexambatch" are compared ignoring case; an
            // unknown action writes nothing.
            string action = Request["action"];
            if ("start".Equals(action))
            {
                // The flag is reset before the thread starts, so a poll that arrives before the
                // first sync step already reports finished=false.
                Session["Flag_Finished"] = false;
                // Teachers sync before course plans because SyncCoursePlan grants each course only
                // to teacher accounts that already exist; students sync last. The flag is set only
                // after all three return, and they return normally because each catches its own
                // exceptions.
                ThreadStart threadStart = () =>
                {
                    SyncTeachers();
                    SyncCoursePlan();
                    SyncUsers();
                    Session["Flag_Finished"] = true;
                };                
                Thread thread = new Thread(threadStart);
                thread.Start();
                // Answers at once with the JSON success constant; the work continues on the thread
                // and is followed through "getcurrent".
                Response.Write(JsonUtil.JSONTRUE);
            }else if ("syncteachers".Equals(action, StringComparison.CurrentCultureIgnoreCase))
            {
                SyncTeachers();
            }
            else if ("synccourse".Equals(action, StringComparison.CurrentCultureIgnoreCase))
            {
                SyncCoursePlan();
            }
            else if ("syncexambatch".Equals(action, StringComparison.CurrentCultureIgnoreCase))
            {
                SyncExamBatch();
                // Writes the accumulated session log only if some step has set it, such as a
                // bulk-copy failure in SyncExamBatch.
                if (Session["result_message"] != null)
                {
                    string result_message = Session["result_message"].ToString();
                    Response.Write(result_message);
                }
            }
            else if ("getcurrent".Equals(action))
            {
                ShowCurrent();
            }
            else if ("debug".Equals(action))
            {
                DEBUG();
            }
            else if ("SyncScores".Equals(action))
            {
                // A missing paperid gives 0, because Convert.ToInt32 returns 0 for a null string.
                int paperid = Convert.ToInt32(Request["paperid"]);
                SyncCourseScores(paperid);
            }
        }
        catch (Exception ex)
        {
            // Any exception that escapes an action is logged and its message and stack trace are
            // written HTML-encoded to the response.
            Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor.aspx", "出错：" + ex.Message + ex.StackTrace);
            Response.Write(HttpUtility.HtmlEncode(ex.Message + ex.StackTrace));
        }
    }
    /// <summary>
    /// Writes row counts for the external student, teacher and lesson tables. Any exception is
    /// caught and ignored, so the output stops at the last count that succeeded.
    /// </summary>
    private void DEBUG()
    {
        ConnectionStringSettings conset = System.Configuration.ConfigurationManager.ConnectionStrings["Plugin"];
        if (conset != null)
        {
            ConnectionString = conset.ConnectionString;
            ProviderName = conset.ProviderName;
        }
        try
        {
            IDBHelper db = DBUtil.CreateInstance(ProviderName, ConnectionString);
            string sqltext = @"select count(*) from eams_bralelor.nq_students";
            DataTable dt = new DataTable();
            db.Fill(dt, sqltext);
            Response.Write("学生人数：" + Convert.ToInt32(dt.Rows[0][0]));
            Response.Write("<br>");
            sqltext = @"select count(*)  from eams_bralelor.nq_teachers  ";
            dt = new DataTable();
            db.Fill(dt, sqltext);
            Response.Write("教师人数：" + Convert.ToInt32(dt.Rows[0][0]));
            Response.Write("<br>");
            sqltext = @"select count(*) from eams_bralelor.nq_lesson";
            dt = new DataTable();
            db.Fill(dt, sqltext);
            Response.Write("课程计划数：" + Convert.ToInt32(dt.Rows[0][0]));
            Response.Write("<br>");

        }
        catch (Exception ex)
        {
        }
    }
    //输出当前同步进度，供ajax调用
    public void ShowCurrent()
    {
        // Progress endpoint for polling. It returns success=true, the finished flag and the log
        // with newlines turned into <br>.
        string result_message;
        JsonObject json;
        try
        {
            // Before any sync has stored a message, the session entry is null and ToString throws;
            // the catch then reports finished=false with a waiting message.
            result_message = Session["result_message"].ToString();
            json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("finished", Convert.ToBoolean(Session["Flag_Finished"])); //判断操作是否完成
            json.setAttribute("msg", result_message.Replace("\n", "<br>"));
            Response.Write(json.ToString());
        }
        catch (Exception ex)
        {
            json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("finished", false); //判断操作是否完成
            json.setAttribute("msg", "请等待.....");
            Response.Write(json.ToString());
        }
    }
    //同步用户。根据ahmu_nq_students表数据。可以根据指定数据同步。
    public bool SyncUsers(params object[] args)
    {
        // Syncs students from the external nq_students table in pages of 1000 rows. Each row
        // creates or updates a user keyed by student code, places the user in a class group and
        // sets a grade detail. The args parameter is not read.
        ConnectionStringSettings conset = System.Configuration.ConfigurationManager.ConnectionStrings["Plugin"];
        if (conset != null)
        {
            ConnectionString = conset.ConnectionString;
            ProviderName = conset.ProviderName;
        }
        try
        {
            // One batch: history rows whose STD_CODE is in the current staging table are deleted,
            // the staging rows are copied into history, and staging is emptied. History therefore
            // keeps the latest snapshot for each code, and staging is refilled page by page below.
            string temptable = @"delete from bralelor_nq_students_history where STD_CODE in (select STD_CODE from bralelor_nq_students)
insert into bralelor_nq_students_history(GRADE,STD_CODE,STD_NAME,DEP_NAME,MAJ_NAME,ADMIN_NAME ) 
 select GRADE,STD_CODE,STD_NAME,DEP_NAME,MAJ_NAME,ADMIN_NAME  from bralelor_nq_students";
            temptable += "\ndelete from bralelor_nq_students";
            IDBHelper idb = DBUtil.GetInstance();
            idb.ExecuteNonQuery(temptable);
            IDBHelper crmDb = DBUtil.CreateInstance(ProviderName, ConnectionString);

            // countNew and countModify are never reset between pages, so each page's summary line
            // shows running totals.
            int times = 0;
            int countNew = 0;
            int countModify = 0;
            while (true)
            {
                times++;
                DataTable dtvirtrate = new DataTable();
                dtvirtrate.Columns.Add("GRADE", typeof(string));
                dtvirtrate.Columns.Add("STD_CODE", typeof(string));
                dtvirtrate.Columns.Add("STD_NAME", typeof(string));
                dtvirtrate.Columns.Add("DEP_NAME", typeof(string));
                dtvirtrate.Columns.Add("MAJ_NAME", typeof(string));
                dtvirtrate.Columns.Add("ADMIN_NAME", typeof(string));
                // The inner query numbers rows with ROWNUM up to 1000×times and the outer query
                // keeps rn above (times−1)×1000. For times=3, that gives rows 2001 to 3000.
                string sqltext_crm = "select ROWNUM rn,GRADE,STD_CODE,STD_NAME,DEP_NAME,MAJ_NAME,ADMIN_NAME from eams_bralelor.nq_students where ROWNUM <= " + (1000 * times) + "";
                sqltext_crm = @"select GRADE,STD_CODE,STD_NAME,DEP_NAME,MAJ_NAME,ADMIN_NAME from (" + sqltext_crm + ") where  rn>" + (times - 1) * 1000;
                DataTable dt = new DataTable();
                crmDb.Fill(dt, sqltext_crm);
                Session["result_message"] = SB_Msg.ToString();
                // An empty page ends the loop; this is the only way out apart from an exception
                // reaching the outer catch.
                if (dt.Rows.Count == 0)
                {
                    SB_Msg.AppendLine("完成用户数据同步！");
                    Session["result_message"] = SB_Msg.ToString();
                    break;
                }
                SB_Msg.AppendLine("获得学生，数据行数：" + dt.Rows.Count + ".");
                Session["result_message"] = SB_Msg.ToString();
                foreach (DataRow dr in dt.Rows)
                {
                    string GRADE = dr["GRADE"].ToString();
                    string STD_CODE = dr["STD_CODE"].ToString();
                    string STD_NAME = dr["STD_NAME"].ToString();
                    string DEP_NAME = dr["DEP_NAME"].ToString();
                    string MAJ_NAME = dr["MAJ_NAME"].ToString();
                    string ADMIN_NAME = dr["ADMIN_NAME"].ToString();
                    // The raw row goes into this page's table, which is bulk-copied into staging
                    // after the page is processed.
                    dtvirtrate.Rows.Add(GRADE, STD_CODE, STD_NAME, DEP_NAME, MAJ_NAME, ADMIN_NAME);
                    // The student code serves as both the login name and the user code.
                    USERINFO user = USERManager.GetUserByName(STD_CODE);
                    if (user == null)
                    {
                        user = new USERINFO();
                        user.Name = STD_CODE;
                        user.ChineseName = STD_NAME;
                        user.UserCode = STD_CODE;
                        // New accounts get the student code followed by the configured
                        // User_DefaultPasswordSuffix as their password.
                        user.Password = STD_CODE + ConfigManager.GetConfig("User_DefaultPasswordSuffix");
                        int newUserid = USERManager.AddUser(user);
                        user.UserID = newUserid;
                        Logger.Log(Logger.LEVEL.INFO, "SyncUsers.BRALELOR", "新建用户[" + user.Name + "]" + user.ChineseName);
                        countNew += 1;
                    }
                    else
                    {
                        user.ChineseName = STD_NAME;
                        user.UserCode = STD_CODE;
                        USERManager.ModifyUser(user);
                        countModify += 1;
                    }

                    //同步部门下的班级
                    string classPath = "学生\\" + DEP_NAME + "\\" + MAJ_NAME + "\\" + ADMIN_NAME;
                    // The group path has four levels: a fixed top level, then department, major
                    // and admin class. FindAndCreateGroup returns the ID for that path.
                    int groupid_new = GROUPINFOManager.FindAndCreateGroup(classPath);
                    // Called for this user just before AddGroupUser puts them into the class group
                    // found above.
                    GROUPUSERManager.DelGroupUser2(user.UserID.ToString());
                    GROUPUSERManager.AddGroupUser(groupid_new, user.UserID);
                    // Role −1 is added to every synced student.
                    USERROLEManager.AddUserRole(user.UserID, -1);

                    // The GRADE value is saved as a user detail under a fixed key.
                    UserDetailsManager.SaveUserDetail(user.UserID, "年级", GRADE);
                }

                SB_Msg.AppendLine("新建学生" + countNew + ",修改学生" + countModify);
                Session["result_message"] = SB_Msg.ToString();

                //批量写入数据库         
                IDBHelper dbInstance = Nature.DAL.Util.DBUtil.GetInstance();
                // The staging copy runs once per page. A failure is logged and recorded, and the
                // loop goes on to the next page, so the user updates above still stand.
                try
                {
                    dbInstance.Open();
                    //通过SqlBulkCopy插入到SQLSERVER数据库 
                    using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(dbInstance.GetDbConnection() as SqlConnection))
                    {
                        sqlbulkcopy.DestinationTableName = "bralelor_nq_students";
                        sqlbulkcopy.WriteToServer(dtvirtrate);
                    }
                }
                catch (Exception ex)
                {
                    SB_Msg.AppendLine("复制学生数据异常:" + ex.Message + "。");
                    Session["result_message"] = SB_Msg.ToString();
                    Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor", "复制用户数据失败。" + ex.Message + ex.StackTrace);
                }
            }
        }
        catch (Exception ex)
        {
            // Any other exception ends the whole student sync; the message is recorded and the
            // method still returns true.
            SB_Msg.AppendLine("发生错误:" + ex.Message + ex.StackTrace);
            Session["result_message"] = SB_Msg.ToString();
            Logger.Log(Logger.LEVEL.ERROR, "TORNELIOPlugin.SyncUsers", ex.Message + ex.StackTrace);
        }

        // This method always returns true, so callers cannot tell success from failure by the
        // return value.
        return true;
    }
    //数据同步教师
    public bool SyncTeachers(params object[] args)
    {
        // Syncs teachers from the external nq_teachers table in one query with no paging:
        // refreshes the staging table, then creates or updates a user for each row, places it in a
        // department group, adds role 1, and links new users whose department group has type
        // "Branch".
        ConnectionStringSettings conset = System.Configuration.ConfigurationManager.ConnectionStrings["Plugin"];
        if (conset != null)
        {
            ConnectionString = conset.ConnectionString;
            ProviderName = conset.ProviderName;
        }

        try
        {
            // Same history rotation as SyncUsers, keyed by TEA_CODE.
            string temptable = @"delete from bralelor_nq_teachers_history where TEA_CODE in (select TEA_CODE from bralelor_nq_teachers)
insert into bralelor_nq_teachers_history(TEA_CODE,TEA_NAME,DEP_CODE,DEP_NAME,SEC_CODE,SEC_NAME,MOBILE,MAIL) 
 select TEA_CODE,TEA_NAME,DEP_CODE,DEP_NAME,SEC_CODE,SEC_NAME,MOBILE,MAIL from bralelor_nq_teachers";
            temptable += "\ndelete from bralelor_nq_teachers";
            IDBHelper idb = DBUtil.GetInstance();
            idb.ExecuteNonQuery(temptable);

            IDBHelper crmDb = DBUtil.CreateInstance(ProviderName, ConnectionString);
            string sqltext_crm = @"select TEA_CODE,TEA_NAME,DEP_CODE,DEP_NAME,SEC_CODE,SEC_NAME,MOBILE,MAIL from eams_bralelor.nq_teachers where 1=1";
            DataTable dt = new DataTable();
            crmDb.Fill(dt, sqltext_crm);
            // These columns are untyped, so they default to string. Each source row is added
            // through ItemArray, which relies on the source query returning the columns in this
            // same order.
            DataTable dtResult = new DataTable();
            dtResult.Columns.Add("TEA_CODE");
            dtResult.Columns.Add("TEA_NAME");
            dtResult.Columns.Add("DEP_CODE");
            dtResult.Columns.Add("DEP_NAME");
            dtResult.Columns.Add("SEC_CODE");
            dtResult.Columns.Add("SEC_NAME");
            dtResult.Columns.Add("MOBILE");
            dtResult.Columns.Add("MAIL");
            foreach (DataRow dr in dt.Rows)
            {
                string tempTEA_CODE = Util.GetString(dr["TEA_CODE"]);
                // The code is quoted with single quotes doubled for the DataTable filter. A second
                // row with the same TEA_CODE is logged and left out of the staging copy.
                DataRow[] drExist = dtResult.Select("TEA_CODE='" + (tempTEA_CODE ?? "").Replace("'", "''") + "'");
                if (drExist.Length > 0)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "调试", "TEA_CODE=" + tempTEA_CODE + "已存在！");
                    continue;
                }
                dtResult.Rows.Add(dr.ItemArray);
            }
            //批量写入数据库
            IDBHelper dbInstance = Nature.DAL.Util.DBUtil.GetInstance();
            // Staging is bulk-copied before the user pass, so a failure here is logged and the
            // user updates still run.
            try
            {
                dbInstance.Open();
                //通过SqlBulkCopy插入到SQLSERVER数据库 
                using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(dbInstance.GetDbConnection() as SqlConnection))
                {
                    sqlbulkcopy.DestinationTableName = "bralelor_nq_teachers";
                    sqlbulkcopy.WriteToServer(dtResult);
                }
            }
            catch (Exception ex)
            {
                SB_Msg.AppendLine("复制教师数据失败。" + ex.Message);
                Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor", "复制教师数据失败。" + ex.Message);
            }

            string DEFAULT_SUFFIX = ConfigManager.GetConfig("User_DefaultPasswordSuffix"); //新建用户密码加个后缀
            SB_Msg.AppendLine("获得教师，数据行数：" + dt.Rows.Count + ".");
            Session["result_message"] = SB_Msg.ToString();
            int times_new = 0;
            int times_modify = 0;
            // This loop walks the full source table, duplicates included, so a repeated TEA_CODE
            // is processed again as an update of the same user.
            foreach (DataRow dr in dt.Rows)
            {
                string TEA_CODE = dr["TEA_CODE"].ToString();
                string TEA_NAME = dr["TEA_NAME"].ToString();
                // DB2Value turns database nulls into an empty string for the department and
                // section fields, which keeps the group path built below free of nulls.
                string DEP_CODE = DBUtil.DB2Value(dr["DEP_CODE"], "").ToString();
                string DEP_NAME = DBUtil.DB2Value(dr["DEP_NAME"], "").ToString();
                string SEC_CODE = DBUtil.DB2Value(dr["SEC_CODE"], "").ToString();
                string SEC_NAME = DBUtil.DB2Value(dr["SEC_NAME"], "").ToString();
                string MOBILE = dr["MOBILE"].ToString();
                string MAIL = dr["MAIL"].ToString();

                USERINFO user = USERManager.GetUserByName(TEA_CODE);
                bool flag_new = false;
                if (user == null)
                {
                    user = new USERINFO();
                    user.Name = TEA_CODE;
                    user.ChineseName = TEA_NAME;
                    user.UserCode = TEA_CODE;
                    user.Password = TEA_CODE + DEFAULT_SUFFIX;
                    int newUserid = USERManager.AddUser(user);
                    user.UserID = newUserid;
                    SB_Msg.AppendLine("新建用户[" + user.Name + "]" + user.ChineseName + ".");
                    Session["result_message"] = SB_Msg.ToString();
                    Logger.Log(Logger.LEVEL.INFO, "SyncBralelor.SyncTeachers", "新建教师用户[" + user.Name + "]" + user.ChineseName);
                    times_new += 1;
                    flag_new = true;
                }
                else
                {
                    user.ChineseName = TEA_NAME;
                    user.UserCode = TEA_CODE;
                    USERManager.ModifyUser(user);
                    Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor.SyncTeachers", "修改教师用户[" + user.Name + "]" + user.ChineseName + ",DEP_NAME:" + DEP_NAME);
                }

                //同步教师所在部门
                string groupPath = "安徽医科大学\\" + DEP_NAME;
                int groupid_dep = GROUPINFOManager.FindAndCreateGroup(groupPath);
                // When the user's Created time is later than today's midnight, DelGroupUser2 is
                // called before the department group is added; otherwise the department group is
                // only added.
                if (user.Created > DateTime.Now.Date)
                {
                    //新增用户
                    GROUPUSERManager.DelGroupUser2(user.UserID.ToString());
                    GROUPUSERManager.AddGroupUser(groupid_dep, user.UserID);

                    List<int> oldGroupids = GROUPUSERManager.GetGroupsByUserID(user.UserID);
                    Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor.SyncTeachers", "调试，修改教师的所在部门，原groupids:" + Util.Join(oldGroupids) + ",新groupids:" + groupid_dep + ",Path:" + groupPath);
                }
                else
                {
                    GROUPUSERManager.AddGroupUser(groupid_dep, user.UserID);
                }
                // Role 1 is added to every synced teacher, new or existing.
                USERROLEManager.AddUserRole(user.UserID, 1);


                // Only for users created in this run: when the department group in the cached
                // group list has type "Branch", it is set as the user's branch group.
                if (flag_new)
                {

                    //新建后的教师，如果是分校级管理员，则同步设置
                    List<Nature.Model.GROUPINFO> groupinfos = CacheManager.GetCache_Groups();
                    Nature.Model.GROUPINFO group = groupinfos.Find(delegate (Nature.Model.GROUPINFO g) { return g.GroupID == groupid_dep; });
                    if (group != null)
                    {
                        if ("Branch".Equals(group.Type))
                        {
                            USERManager.ModifySetBranchGroupID(groupid_dep, user.UserID);
                        }
                    }
                }
            }
            // Reports only the number of teachers created; updated teachers are not counted.
            SB_Msg.AppendLine("同步教师！新建" + times_new + "条教师数据.");
            Session["result_message"] = SB_Msg.ToString();
        }
        catch (Exception ex)
        {
            SB_Msg.AppendLine("发生错误:" + ex.Message + ex.StackTrace);
            Session["result_message"] = SB_Msg.ToString();
            Logger.Log(Logger.LEVEL.ERROR, "SyncTeachers", ex.Message + ex.StackTrace);
        }

        return true;
    }
    //数据同步教师的课程，lesson_code+课DM唯一
    public bool SyncCoursePlan(params object[] args)
    {
        // Syncs the teaching plan from the external nq_lesson table in pages of 500 rows. Each row
        // resolves or creates a subject named by KKJYS, resolves or creates a course matched on
        // KCDM plus that subject, and grants the course to the listed teachers.
        ConnectionStringSettings conset = System.Configuration.ConfigurationManager.ConnectionStrings["Plugin"];
        if (conset != null)
        {
            ConnectionString = conset.ConnectionString;
            ProviderName = conset.ProviderName;
        }
        try
        {
            int newCount = 0;
            var allGroup = CacheManager.GetCache_Groups();
            var allCourses = COURSEManager.GetAllCourses();
            var allSubject = SUBJECTManager.GetAllSubjects();
            // History rotation keyed by kcxh, the same pattern as for students and teachers.
            string temptable = @"delete from bralelor_nq_lesson_history where kcxh in (select kcxh from bralelor_nq_lesson)
insert into bralelor_nq_lesson_history(XQ,KCXH,KCDM,KCMC,KKXY,KKJYS,KHFS,JXBDM,JXBMC,JSGH,JSXM) 
 select XQ,KCXH,KCDM,KCMC,KKXY,KKJYS,KHFS,JXBDM,JXBMC,JSGH,JSXM from bralelor_nq_lesson";
            temptable += "\ndelete from bralelor_nq_lesson";
            IDBHelper idb = DBUtil.GetInstance();
            idb.ExecuteNonQuery(temptable);
            IDBHelper crmDb = DBUtil.CreateInstance(ProviderName, ConnectionString);
            int time = 0;
            while (true)
            {
                time++;
                // Page window of 500 rows: for time=2, the rows are numbered 501 to 1000.
                string sqltext_crm = @"select * from (select rownum rn,XQ,KCXH,KCDM,KCMC,KKXY,KKJYS,KHFS,JXBDM,JXBMC,JSGH,JSXM from eams_bralelor.nq_lesson where ROWNUM <= " + 500 * time + ") where  rn>" + (time - 1) * 500;
                DataTable dt = new DataTable();
                crmDb.Fill(dt, sqltext_crm);
                // An empty page ends the loop.
                if (dt.Rows.Count == 0)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "结束", "跳出循环");
                    break;
                }

                IDBHelper local = DBUtil.GetInstance();
                DataTable dtResult = new DataTable();
                dtResult.Columns.Add("XQ", typeof(string));
                dtResult.Columns.Add("KCXH", typeof(string));
                dtResult.Columns.Add("KCDM", typeof(string));
                dtResult.Columns.Add("KCMC", typeof(string));
                dtResult.Columns.Add("KKXY", typeof(string));
                dtResult.Columns.Add("KKJYS", typeof(string));
                dtResult.Columns.Add("KHFS", typeof(string));
                dtResult.Columns.Add("JXBDM", typeof(string));
                dtResult.Columns.Add("JXBMC", typeof(string));
                dtResult.Columns.Add("JSGH", typeof(string));
                dtResult.Columns.Add("JSXM", typeof(string));
                SB_Msg.AppendLine("获得教学计划，数据行数：" + dt.Rows.Count + "。");
                Session["result_message"] = SB_Msg.ToString();

                foreach (DataRow dr in dt.Rows)
                {

                    string XQ = Util.GetString(dr["XQ"]);
                    string KCXH = Util.GetString(dr["KCXH"]);
                    string KCDM = Util.GetString(dr["KCDM"]);
                    string KCMC = Util.GetString(dr["KCMC"]);
                    string KKXY = Util.GetString(dr["KKXY"]);
                    string KKJYS = Util.GetString(dr["KKJYS"]);
                    string KHFS = Util.GetString(dr["KHFS"]);
                    string JXBDM = Util.GetString(dr["JXBDM"]);
                    string JXBMC = Util.GetString(dr["JXBMC"]);
                    string JSGH = Util.GetString(dr["JSGH"]);
                    string JSXM = Util.GetString(dr["JSXM"]);
                    dtResult.Rows.Add(XQ, KCXH, KCDM, KCMC, KKXY, KKJYS, KHFS, JXBDM, JXBMC, JSGH, JSXM);

                    //新增或修改此课程的专业信息 
                    int keySubjectID = 0;
                    string subjectName = string.Empty;
                    // The subject is matched by exact name against the list loaded before the
                    // loop, using the KKJYS column.
                    subjectName = KKJYS;
                    Nature.Model.SUBJECT subject = allSubject.Find(delegate (Nature.Model.SUBJECT sub) { return sub.Name == subjectName; });
                    if (subject == null)
                    {
                        subject = new Nature.Model.SUBJECT();
                        subject.Name = subjectName;
                        // AddSubject's return value becomes the key subject ID for the course
                        // lookup below.
                        keySubjectID = SUBJECTManager.AddSubject(subject);
                        SB_Msg.AppendLine("新建专业" + subjectName + "。");
                        Session["result_message"] = SB_Msg.ToString();
                    }
                    else
                    {
                        keySubjectID = subject.SubjectID;
                    }

                    int courseid = 0;
                    // The course list is reloaded for every row, so a course added for an earlier
                    // row is found when a later row has the same code and subject.
                    allCourses = COURSEManager.GetAllCourses();
                    // A course matches only when both its CourseCode equals KCDM and its
                    // KeySubjectID equals the subject just resolved.
                    var courseFinded = allCourses.FindAll(delegate (COURSE c) { return KCDM.Equals(c.CourseCode) && c.KeySubjectID == keySubjectID; });
                    if (courseFinded.Count > 0)
                    {
                        courseid = courseFinded[0].CourseID;
                        Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor.aspx>SyncCoursePlan", "课程" + KCDM + "已经存在！");

                        // For an existing course with a positive subject ID, one batch sets its
                        // key subject and inserts the course–subject link only if that pair is not
                        // already present, so a rerun adds no duplicate link.
                        if (keySubjectID > 0)
                        {
                            //如果主系ID大于0，则加入
                            string SQL_UPDATE = @"update course set keysubjectid=@subjectid where courseid=@courseid
 if not exists(select * from COURSESSUBJECTS where courseid = @courseid and subjectid = @subjectid)
 insert into COURSESSUBJECTS(courseid, SUBJECTID) values(@courseid, @subjectid)";

                            courseFinded[0].KeySubjectID = keySubjectID;
                            local.ExecuteNonQuery(SQL_UPDATE,
                                local.MakeInParam("subjectid", keySubjectID),
                                local.MakeInParam("courseid", courseid));
                        }

                    }
                    else
                    {
                        //重复的课程
                        List<COURSE> courseFinded2 = allCourses.FindAll(delegate (COURSE c) { return KCDM.Equals(c.CourseCode); });
                        string dupCourseNames = KCDM;
                        COURSE course = new COURSE();
                        course.Name = KCMC;
                        course.CourseCode = KCDM;
                        course.KeySubjectID = keySubjectID;
                        // A new course gets KCMC as its name, KCDM as its code and the resolved
                        // subject, and is then linked to that subject.
                        courseid = COURSEManager.AddCourse(course);
                        newCount += 1;
                        Logger.Log(Logger.LEVEL.ERROR, "syncTALNOZA.aspx", "AddCourse成功！,code:" + course.CourseCode + ",keySubjectID:" + keySubjectID);
                        Cour_SubManager.AddCourseSubjects(courseid, keySubjectID);

                    }

                    //授权课程给授课教师
                    if (!string.IsNullOrEmpty(JSGH))
                    {
                        // JSGH may list several teacher login names separated by commas; each one
                        // that exists and is not locked is granted the course, and unknown names
                        // are skipped without a message.
                        string[] arr_username = JSGH.Split(',');
                        foreach (string username in arr_username)
                        {
                            USERINFO user = USERManager.GetUserByName(username);
                            if (user != null)
                            {
                                if (user.Locked) continue;
                                CoursesUserManager.AddCourseUser_Admin(user.UserID, courseid);
                                Logger.Log(Logger.LEVEL.INFO, "SyncBralelor.SyncCoursePlan", "授权课程" + KCMC + "给教师：" + username);
                            }
                        }
                    }
                }
                //批量写入数据库
                try
                {
                    // Each page's raw rows are bulk-copied into staging; a failure is only logged
                    // and the next page is still fetched.
                    IDBHelper dbInstance = Nature.DAL.Util.DBUtil.GetInstance();
                    dbInstance.Open();
                    //通过SqlBulkCopy插入到SQLSERVER数据库 
                    using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(dbInstance.GetDbConnection() as SqlConnection))
                    {
                        sqlbulkcopy.DestinationTableName = "bralelor_nq_lesson";
                        sqlbulkcopy.WriteToServer(dtResult);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor", "复制教学计划数据失败。" + ex.Message + ex.StackTrace);
                }
            }
        }
        catch (Exception ex)
        {
            // Records the error and ends the course-plan sync; the log source name is the same one
            // SyncUsers uses.
            SB_Msg.AppendLine("发生异常：" + ex.Message + ex.StackTrace);
            Session["result_message"] = SB_Msg.ToString();
            Logger.Log(Logger.LEVEL.ERROR, "TORNELIOPlugin.SyncUsers", ex.Message + ex.StackTrace);
        }
        return true;
    }
    //同步考试场次
    private void SyncExamBatch()
    {
        // Pulls semesters and exam-batch lessons from an ODBC source into local tables. The
        // connection is "BralelorDev" when the DevMode setting is true, otherwise
        // "BralelorExamBatch".
        StringBuilder sb = new StringBuilder();
        int times = 0;
        bool devmode = ConfigManager.GetBoolean("DevMode", false);
        string strcon = System.Configuration.ConfigurationManager.ConnectionStrings["BralelorExamBatch"].ConnectionString;
        if (devmode)
        {
            strcon = System.Configuration.ConfigurationManager.ConnectionStrings["BralelorDev"].ConnectionString;
        }
        // The provider name is fixed to ODBC, unlike the other syncs, which use the provider from
        // the "Plugin" entry.
        IDBHelper icrm = DBUtil.CreateInstance("System.Data.Odbc", strcon);
        //首先同步学期
        string sqltext = @"select `ID`,`CODE`,`BEGIN_ON` from C_SEMESTERS";
        DataTable dt_semester = new DataTable();
        icrm.Fill(dt_semester, sqltext);
        foreach (DataRow dr in dt_semester.Rows)
        {
            // Inserts a semester only when its SEMESTER_ID is not yet present, so existing
            // semesters are never updated; database nulls are passed through GetNull.
            string strExeSql = @"if not exists(select * from dbo.bralelor_nq_semester where SEMESTER_ID=@SEMESTER_ID)
INSERT INTO [dbo].[bralelor_nq_semester]([SEMESTER_ID],[SEMESTER_CODE],[BEGIN_ON])
values(@SEMESTER_ID,@SEMESTER_CODE,@BEGIN_ON)";
            IDBHelper DB2 = DBUtil.GetInstance();
            int tt = DB2.ExecuteNonQuery(strExeSql,
                DB2.MakeInParam("SEMESTER_ID", DBUtil.GetNull(dr["ID"])),
                DB2.MakeInParam("SEMESTER_CODE", DBUtil.GetNull(dr["CODE"])),
                DB2.MakeInParam("BEGIN_ON", DBUtil.GetNull(dr["BEGIN_ON"]))
                );
        }

        // Backtick identifiers follow the source database's syntax. Only rows with an EXAM_CODE
        // and a SEMESTER_ID above 200 are taken, and DISTINCT removes repeated joins.
        string query = @" select distinct t.ID,t.EXAM_CODE,l.SEMESTER_ID,l.COURSE_ID,c.`NAME`,c.`CODE` from T_EXAM_BATCH_LESSONS t  inner join T_LESSONS l on t.LESSON_ID=l.ID inner join T_COURSES c on l.COURSE_ID=c.ID  where EXAM_CODE is not NULL and SEMESTER_ID > 200";
        DataTable dt = new DataTable();
        DataTable dtnew = new DataTable();
        dtnew.Columns.Add("ID", typeof(string));
        dtnew.Columns.Add("EXAM_CODE", typeof(string));
        dtnew.Columns.Add("SEMESTER_ID", typeof(int));
        dtnew.Columns.Add("COURSE_ID", typeof(string));
        dtnew.Columns.Add("COURSE_NAME", typeof(string));
        dtnew.Columns.Add("COURSE_CODE", typeof(string));
        icrm.Fill(dt, query);
        // The history rotation and reload happen only when the source returned rows, so an empty
        // result leaves the current staging table untouched.
        if (dt.Rows.Count > 0)
        {
            string sqltemp = @"delete from bralelor_nq_exambatch_history where ID in (select ID from bralelor_nq_exambatch)
insert into bralelor_nq_exambatch_history(ID,EXAM_CODE,SEMESTER_ID,COURSE_ID,COURSE_NAME,COURSE_CODE) 
 select ID,EXAM_CODE,SEMESTER_ID,COURSE_ID,COURSE_NAME,COURSE_CODE from bralelor_nq_exambatch";
            sqltemp += "\ndelete from bralelor_nq_exambatch";
            IDBHelper local = DBUtil.GetInstance();
            local.ExecuteNonQuery(sqltemp);
            foreach (DataRow dr in dt.Rows)
            {
                // The source columns NAME and CODE are stored as COURSE_NAME and COURSE_CODE;
                // SEMESTER_ID must convert to int for the typed column.
                dtnew.Rows.Add(dr["ID"], dr["EXAM_CODE"], dr["SEMESTER_ID"], dr["COURSE_ID"], dr["NAME"], dr["CODE"]);
            }
            try
            {
                //批量写入数据库        
                local.Open();
                //通过SqlBulkCopy插入到SQLSERVER数据库 
                using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(local.GetDbConnection() as SqlConnection))
                {
                    sqlbulkcopy.DestinationTableName = "bralelor_nq_exambatch";
                    sqlbulkcopy.WriteToServer(dtnew);
                }

            }
            catch (Exception ex)
            {
                // Besides logging, the failure is written straight to the response and to the
                // session log, which Page_Load then also writes.
                Response.Write(ex.Message+ex.StackTrace);
                SB_Msg.AppendLine("复制ExamBatch异常:" + ex.Message + "。");
                Session["result_message"] = SB_Msg.ToString();
                Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor", "复制用户数据失败。" + ex.Message + ex.StackTrace);
            }
        }



    }
    /// <summary>
    /// Uploads one paper's results to the external database: first deletes that paper's rows in the
    /// three target tables, then inserts one paper row, one row per question for each student with
    /// an answer sheet, and one summary row per student. Errors are collected and reported, and the
    /// JSON reply always has success=true.
    /// </summary>
    private void SyncCourseScores(int paperID)
    {
        #region //提交考试成绩
        try
        {

            // The optional "data" value is base64 of UTF-8 JSON with the bralelor_semester,
            // bralelor_groupcode, bralelor_groupname and bralelor_classname fields; without it,
            // all four stay empty.
            string data = Request["data"];
            JsonObject obj_data = new JsonObject();
            if (!string.IsNullOrEmpty(data))
            {
                string s = Util.DecodeBase64("utf-8", data);
                obj_data = new JsonObject(s);
            }
            StringBuilder error = new StringBuilder();

            bool devmode = ConfigManager.GetBoolean("DevMode", false);
            string strcon = System.Configuration.ConfigurationManager.ConnectionStrings["BralelorScores"].ConnectionString;
            if (devmode)
            {
                strcon = System.Configuration.ConfigurationManager.ConnectionStrings["BralelorDev"].ConnectionString;
            }
            IDBHelper icrm = DBUtil.CreateInstance("System.Data.Odbc", strcon);
            //先删除，再插入
            string sqltext = @" DELETE FROM `data_nq`.`nq_paperinfo` WHERE  `PaperID`=@PaperID;";
            string sqltext2 = @" DELETE FROM `data_nq`.`nq_teststudent` WHERE  `PaperID`=@PaperID;";
            string sqltext3 = @" DELETE FROM `data_nq`.`nq_testresults` WHERE  `PaperID`=@PaperID;";

            // Deleting first makes a repeated upload for the same paper replace the earlier rows;
            // a failure only adds a note and the inserts still run.
            try
            {
                icrm.ExecuteNonQuery(sqltext, icrm.MakeInParam("PaperID", paperID));
                icrm.ExecuteNonQuery(sqltext2, icrm.MakeInParam("PaperID", paperID));
                icrm.ExecuteNonQuery(sqltext3, icrm.MakeInParam("PaperID", paperID));
            }
            catch (Exception ex)
            {
                error.AppendLine("删除异常。");
                Logger.Log(Logger.LEVEL.ERROR, "this", ex.Message + ex.StackTrace);
            }

            string sql_Insert = @"INSERT INTO `data_nq`.`nq_paperinfo`(`PaperID`,`GroupCode`,`GroupName`,`CourseCode`,`CourseName`,`TermName`,`PaperName`,`TestBeginTime`,`TestEndTime`,`ProblemCount`,`StudentCount`)VALUES(@PaperID,@GroupCode,@GroupName,@CourseCode,@CourseName,@TermName,@PaperName,@TestBeginTime,@TestEndTime,@ProblemCount,@StudentCount)";
            PAPER paper = CacheManager.GetCache_Paper(paperID);

            List<TestArrange> arranges = TestArrangeManager.GetTestArranges(paperID);
            Dictionary<int, Nature.Model.Test.ProblemCache> dic_problemCache = CacheManager.GetCache_PaperProblems(paperID);


            //学期
            string TermName = string.Empty;
            //班级代码
            string GroupCode = string.Empty;
            //班级名称
            string GroupName = string.Empty;
            //教学班
            string ClassCode = string.Empty;

            TermName = Util.GetString(obj_data["bralelor_semester"]);
            GroupCode = Util.GetString(obj_data["bralelor_groupcode"]);
            GroupName = Util.GetString(obj_data["bralelor_groupname"]);
            // An empty group code falls back to the group name.
            if (string.IsNullOrEmpty(GroupCode))
            {
                GroupCode = GroupName;
            }
            ClassCode = Util.GetString(obj_data["bralelor_classname"]);
            string CourseCode = paper.Description;
            List<COURSE> allCourses = COURSEManager.GetAllCourses();
            // The paper's Description is read as a comma-separated list of course IDs; an entry
            // that is not a number makes Convert.ToInt32 throw, which the outer catch reports.
            string[] arr_courseIDs = paper.Description.Split(',');
            string CourseName = string.Empty;
            string keySubject = string.Empty;
            COURSE course = null;
            Predicate<COURSE> match = null;
            for (int i = 0; i < arr_courseIDs.Length; i++)
            {
                course = allCourses.Find(delegate (COURSE c) { return c.CourseID == Convert.ToInt32(arr_courseIDs[i]); });
                if (course != null)
                {
                    // Names and codes of the courses found are joined with "|". For example, IDs
                    // "3,7" give "NameOf3|NameOf7" and "CodeOf3|CodeOf7", and unknown IDs are
                    // skipped.
                    CourseName += (string.IsNullOrEmpty(CourseName) ? "" : "|") + course.Name;
                    keySubject += (string.IsNullOrEmpty(keySubject) ? "" : "|") + course.CourseCode;
                }
            }

            IDBHelper db = DBUtil.GetInstance();
            Dictionary<int, string> dic_ProblemContent = new Dictionary<int, string>();

            List<TestStudent> ts = TestPaperStudents.GetTestStudentInfo(paperID);
            List<DbParameter> cmdParms = new List<DbParameter>();
            cmdParms.Add(icrm.MakeInParam("PaperID", paper.PaperID));
            cmdParms.Add(icrm.MakeInParam("GroupCode", GroupCode));
            cmdParms.Add(icrm.MakeInParam("GroupName", GroupName));
            // The joined course codes (keySubject) are sent as CourseCode, and the joined names as
            // CourseName.
            cmdParms.Add(icrm.MakeInParam("CourseCode", keySubject));
            cmdParms.Add(icrm.MakeInParam("CourseName", CourseName));
            cmdParms.Add(icrm.MakeInParam("TermName", TermName));
            cmdParms.Add(icrm.MakeInParam("PaperName", paper.Name));
            // Begin and end times come from the first test arrangement, so a paper with no
            // arrangement throws here and the outer catch handles it.
            cmdParms.Add(icrm.MakeInParam("TestBeginTime", arranges[0].TestBeginTime));
            cmdParms.Add(icrm.MakeInParam("TestEndTime", arranges[0].TestEndTime));
            cmdParms.Add(icrm.MakeInParam("ProblemCount", dic_problemCache.Count));
            cmdParms.Add(icrm.MakeInParam("StudentCount", ts.Count));

            try
            {
                icrm.ExecuteNonQuery(sql_Insert, cmdParms.ToArray());
            }
            catch (Exception ex)
            {
                error.AppendLine("上传试卷异常。");
                Logger.Log(Logger.LEVEL.ERROR, "this", ex.Message + ex.StackTrace);
            }

            string sql_student = @"INSERT INTO `data_nq`.`nq_teststudent`(`PaperID`,`UserCode`,`ChineseName`,`Status`,`CourseCode`,`CourseName`,`GroupCode`,`GroupName`,`MajorCode`,`MajorName`,`ClassCode`,`ClassName`,`StudyClassCode`,`StudyClassName`,`SubjectiveScore`,`ObjectiveScore`,`TotalScore`)VALUES(@PaperID, @UserCode, @ChineseName, @Status, @CourseCode, @CourseName, @GroupCode, @GroupName, @MajorCode, @MajorName, @ClassCode, @ClassName, @StudyClassCode, @StudyClassName, @SubjectiveScore, @ObjectiveScore, @TotalScore)";

            Dictionary<string, string> snapshotValues = new Dictionary<string, string>();

            DataTable dt = ScoreAdminMessage.QueryPaperStudentScoreTable(paperID, "", "", snapshotValues);
            List<int> lstStudentUserID = new List<int>();
            // Seeding the list with 0 keeps the IN clause below from being empty when the paper
            // has no student rows.
            lstStudentUserID.Add(0);
            foreach (DataRow dr in dt.Rows)
            {
                int studentUserId = Convert.ToInt32(dr["studentUserId"]);
                lstStudentUserID.Add(studentUserId);
            }
            // Major and admin class come from the staging students table, joined to local users by
            // student code equal to login name.
            string sqltext_bralelor = @"select u.userid,[STD_CODE],STD_NAME,MAJ_NAME,ADMIN_NAME from bralelor_nq_students st inner join userinfo u on st.std_code=u.name";
            sqltext_bralelor += " where u.userid in (" + Util.Join(lstStudentUserID) + ")";
            DataTable dt_bralelor = new DataTable();
            db.Fill(dt_bralelor, sqltext_bralelor);

            foreach (DataRow dr in dt.Rows)
            {
                //获得学生姓名、学号
                int studentUserID = Convert.ToInt32(dr["studentUserId"]);
                USERINFO ui = CacheManager.GetCache_UserInfo(studentUserID);
                TestStudent teststudent = ts.Find(delegate (TestStudent stu) { return stu.StudentUserID == studentUserID; });

                string studentAnswers = string.Empty;

                // Students with no answer sheet, or an empty one, are logged and skipped, so they
                // get neither question rows nor a summary row.
                Answersheet answersheet = AnswerSheetManager.GetAnswerSheet(paperID, ui.Name);
                if (answersheet == null)
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SyncCourseScores", "试卷" + paper.Name + "，学生" + ui.Name + "没有答案信息。");
                    continue;
                }
                studentAnswers = answersheet.Results;
                if (string.IsNullOrEmpty(studentAnswers))
                {
                    Logger.Log(Logger.LEVEL.ERROR, "SyncCourseScores", "试卷" + paper.Name + "，学生" + ui.Name + "没有答案信息。");
                    continue;
                }
                #region 计算成绩
                double realScore = 0;
                double lastScore = 0;
                string getstatus = "";
                // Only the status text at index 2 of GetScoreAndStatus's result is used here.
                object[] objs = GetScoreAndStatus(dr, Convert.ToDouble(paper.PassingScore));
                getstatus = objs[2].ToString();
                // A null score gives −1 as the total.
                Double maxscore = Convert.ToDouble(DBUtil.DB2Value(dr["score"], -1));
                string MajorName = "";
                string ClassName = "";
                // A student missing from the staging table is sent with empty major and class
                // names.
                DataRow[] eachrows = dt_bralelor.Select("UserID=" + studentUserID);
                if (eachrows.Length > 0)
                {
                    MajorName = DBUtil.DB2Value(eachrows[0]["MAJ_NAME"], "").ToString();
                    ClassName = DBUtil.DB2Value(eachrows[0]["ADMIN_NAME"], "").ToString();
                }
               
                // Questions are walked in the order this student saw them, using their own
                // per-student problem cache.
                List<int> ProblemOrder = CacheManager.GetCache_ProblemOrder(teststudent.TestArrangeID, teststudent.StudentUserID); //试题顺序
                Dictionary<int, ProblemCache> dic_ProblemCache = CacheManager.GetCache_StudentPaperProblems(paperID, teststudent.StudentUserID);
                XmlDocument resultDoc = new XmlDocument();
                // Clearing XmlResolver stops LoadXml from resolving external resources referenced
                // by the answer XML.
                resultDoc.XmlResolver = null;
                studentAnswers = PaperPreviewManager.ValidXmlString(studentAnswers);//校正xml数据有非法内容
                resultDoc.LoadXml(studentAnswers);
                string sql_result = @"insert into nq_testresults(PaperID,UserCode,ProblemID,ProblemIndex,TypeName,ContentName,Answer,FullScore,GetScore) values(@PaperID,@UserCode,@ProblemID,@ProblemIndex,@TypeName,@ContentName,@Answer,@FullScore,@GetScore)";
                for (int k = 0; k < ProblemOrder.Count; k++)
                {
                    int problemID = ProblemOrder[k];
                    Nature.Model.Test.ProblemCache problemCache = dic_ProblemCache[problemID];
                    // Each answer is a PR element whose PID attribute is the problem ID; without
                    // one, the question is sent with an empty answer.
                    XmlNode resultNode = resultDoc.DocumentElement.SelectSingleNode("PR[@PID=" + problemCache.ProblemID + "]");
                    Nature.Model.Test.AnswerCache answercache = null;
                    string studentAnswer = string.Empty;
                    double getscore = 0;
                    string comments = string.Empty;
                    if (resultNode != null)
                    {
                        answercache = PaperPreviewManager.GetAnswerCacheFromXmlNode(studentUserID, resultNode);
                        answercache.Type = problemCache.Type;
                        studentAnswer = answercache.Value;
                        getscore = answercache.Score;
                        comments = answercache.Comments;
                        // Only true/false, multiple-choice and multiple-correction questions add
                        // to realScore, the objective total; other types are sent with their score
                        // but left out of that sum.
                        if ((answercache.Type == (int)QuestionType.TrueOrFalse) ||
                            (answercache.Type == (int)QuestionType.MultipleChoice) ||
                            (answercache.Type == (int)QuestionType.MultipleCorrection)
                            )
                        {
                            //获得学生成绩
                            realScore += answercache.Score;
                            if (answercache.Type == (int)QuestionType.TrueOrFalse)//判断
                            {
                                // True/false answers are sent as check and cross marks: "1"
                                // becomes the check, "0" the cross, and anything else an empty
                                // string.
                                string rightstr = "√";
                                string falsestr = "×";
                                //对错式，翻译显示为√×
                                if (studentAnswer.Trim() == "0")
                                    studentAnswer = falsestr;
                                else if (studentAnswer.Trim() == "1")
                                    studentAnswer = rightstr;
                                else//未回答
                                    studentAnswer = "";
                            }
                            else if (answercache.Type == (int)QuestionType.MultipleChoice || answercache.Type == (int)QuestionType.MultipleCorrection)
                            {
                                try
                                {
                                    Logger.Log(Logger.LEVEL.ERROR, "SyncCourseScores", "当前答案：" + studentAnswer);
                                    string newAnswerx = string.Empty;
                                    // A JSON-array answer such as ["0","2"] loses its brackets and
                                    // quotes and becomes 0,2.
                                    if (studentAnswer.StartsWith("["))
                                    {
                                        studentAnswer = studentAnswer.Trim(new char[2] { '[', ']' });
                                        studentAnswer = studentAnswer.Replace("\"", "");
                                    }
                                    if (!string.IsNullOrEmpty(studentAnswer))
                                    {
                                        // Answers already beginning with a capital letter are kept
                                        // as they are; others are read as zero-based option
                                        // numbers.
                                        if (!System.Text.RegularExpressions.Regex.IsMatch(studentAnswer, "^[A-Z]"))
                                        {
                                            string[] tempAnswer = studentAnswer.Trim().Split(',');
                                            for (int ta = 0; ta < tempAnswer.Length; ta++)
                                            {
                                                if (!string.IsNullOrEmpty(tempAnswer[ta]))
                                                {
                                                    // Each number n becomes the letter with code 65+n,
                                                    // so 0,2 gives "AC" and 1 gives "B".
                                                    newAnswerx += Convert.ToString(Convert.ToChar(65 + int.Parse(tempAnswer[ta])));
                                                }
                                            }
                                            studentAnswer = newAnswerx;
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    // On a parse error the answer keeps whatever form it had
                                    // reached, and the error is logged.
                                    Logger.Log(Logger.LEVEL.ERROR, "调试SyncCourseSocres", "学生" + ui.Name + "试题：" + problemCache.ProblemID + "答案格式异常：" + studentAnswer + ",err:" + ex.Message + ex.StackTrace);
                                }
                            }
                        }
                    }
                    int testpaperid_new = paperID;
                    // An unanswered question gets an unmarked placeholder cache built from the
                    // problem's full mark and type.
                    if (answercache == null)
                    {
                        answercache = new AnswerCache();
                        answercache.PaperID = paperID;
                        answercache.StudentUserID = teststudent.StudentUserID;
                        answercache.StudentUserName = ui.Name;
                        answercache.ProblemID = problemID;
                        answercache.FullScore = Convert.ToDouble(problemCache.Mark);
                        answercache.Marked = 0; //未批改
                        answercache.Timespend = 0;
                        answercache.Type = problemCache.Type;
                    }
                    //获得试卷中的知识点
                    string contentName = string.Empty;
                    // The knowledge-point name is looked up once per problem and cached, empty
                    // results included, so later students reuse it.
                    if (dic_ProblemContent.ContainsKey(problemCache.ProblemID))
                    {
                        contentName = dic_ProblemContent[problemCache.ProblemID];
                    }
                    else
                    {
                        Nature.Model.CONTENT content = PaperAnalyseManager.GetContentName(problemCache.ProblemID);
                        if (content != null)
                        {
                            contentName = content.Name;
                        }
                        dic_ProblemContent[problemCache.ProblemID] = contentName;
                    }

                    List<DbParameter> cmdParms_studentExam = new List<DbParameter>();
                    cmdParms_studentExam.Add(icrm.MakeInParam("PaperID", paperID));
                    cmdParms_studentExam.Add(icrm.MakeInParam("UserCode", ui.Name));
                    cmdParms_studentExam.Add(icrm.MakeInParam("ProblemID", problemCache.ProblemID));
                    cmdParms_studentExam.Add(icrm.MakeInParam("ProblemIndex", problemCache.Index));
                    cmdParms_studentExam.Add(icrm.MakeInParam("TypeName", problemCache.PartitionName));
                    cmdParms_studentExam.Add(icrm.MakeInParam("ContentName", contentName));
                    cmdParms_studentExam.Add(icrm.MakeInParam("Answer", studentAnswer));
                    cmdParms_studentExam.Add(icrm.MakeInParam("BasiceType", answercache.Type));
                    cmdParms_studentExam.Add(icrm.MakeInParam("FullScore", problemCache.Mark));
                    cmdParms_studentExam.Add(icrm.MakeInParam("GetScore", answercache.Score));

                    try
                    {
                        // A failed question insert writes the stack trace to the response and is
                        // logged, and the loop continues; it is not added to the error summary.
                        icrm.ExecuteNonQuery(sql_result, cmdParms_studentExam.ToArray());
                    }
                    catch (Exception ex)
                    {
                        Response.Write(HttpUtility.HtmlEncode(ex.StackTrace));
                        Logger.Log(Logger.LEVEL.ERROR, "SyncCourseScores", ex.Message + ex.StackTrace);
                    }
                    Logger.Log(Logger.LEVEL.ERROR, "调试", "step8");

                }
                // The subjective part is the total minus the objective sum: a total of 80 with 55
                // objective points gives 25.
                lastScore = (maxscore - realScore);

                List<DbParameter> cmdParms_exam2 = new List<DbParameter>();
                cmdParms_exam2.Add(icrm.MakeInParam("PaperID", paperID));
                cmdParms_exam2.Add(icrm.MakeInParam("UserCode", ui.UserCode));
                cmdParms_exam2.Add(icrm.MakeInParam("ChineseName", ui.ChineseName));
                cmdParms_exam2.Add(icrm.MakeInParam("Status", getstatus));
                cmdParms_exam2.Add(icrm.MakeInParam("CourseCode", keySubject));
                cmdParms_exam2.Add(icrm.MakeInParam("CourseName", CourseName));
                cmdParms_exam2.Add(icrm.MakeInParam("GroupCode", GroupCode));
                cmdParms_exam2.Add(icrm.MakeInParam("GroupName", GroupName));
                // The major name fills both the major code and name columns, and the admin class
                // fills both class columns.
                cmdParms_exam2.Add(icrm.MakeInParam("MajorCode", MajorName));
                cmdParms_exam2.Add(icrm.MakeInParam("MajorName", MajorName));
                cmdParms_exam2.Add(icrm.MakeInParam("ClassCode", ClassName));
                cmdParms_exam2.Add(icrm.MakeInParam("ClassName", ClassName));
                // Both study-class columns take the class name from the request data.
                cmdParms_exam2.Add(icrm.MakeInParam("StudyClassCode", ClassCode));
                cmdParms_exam2.Add(icrm.MakeInParam("StudyClassName", ClassCode));
                cmdParms_exam2.Add(icrm.MakeInParam("SubjectiveScore", lastScore));
                cmdParms_exam2.Add(icrm.MakeInParam("ObjectiveScore", realScore));
                cmdParms_exam2.Add(icrm.MakeInParam("TotalScore", maxscore));

                try
                {
                    icrm.ExecuteNonQuery(sql_student, cmdParms_exam2.ToArray());
                }
                catch (Exception ex)
                {
                    error.AppendLine("上传考生" + ui.Name + "成绩异常。");
                    Logger.Log(Logger.LEVEL.ERROR, "this", ex.Message + ex.StackTrace);
                }
                #endregion
            }

            #region 上传考试的结果
            JsonObject resultObj = new JsonObject();
            resultObj.setAttribute("success", true);
            string str_error = error.ToString();
            // With no collected errors, the message is a plain success text; otherwise it is a
            // failure prefix followed by each collected error line.
            if (string.IsNullOrEmpty(str_error))
            {
                str_error = "上传成功！";
                Logger.Log(Logger.LEVEL.ERROR, "SyncCourseScores", "上传成功！msg:" + str_error);
            }
            else
            {
                str_error = "上传时异常！" + str_error;
            }
            resultObj.setAttribute("msg", str_error);
            Response.Write(resultObj.ToString());
            #endregion
        }
        catch (Exception ex)
        {
            // Exceptions outside the inner tries still reply with success=true, and the exception
            // message is in "msg".
            Logger.Log(Logger.LEVEL.ERROR, "SyncBralelor.aspx>SyncCourseScores", ex.Message + ex.StackTrace);
            JsonObject resultObj = new JsonObject();
            resultObj.setAttribute("success", true);
            string str_error = "上传时异常！" + ex.Message;
            resultObj.setAttribute("msg", str_error);
            Response.Write(resultObj.ToString());
        }

        #endregion
    }
    /// <summary>
    /// 提交信息给平台。根据状态获得成绩信息
    /// </summary>
    private object[] GetScoreAndStatus(DataRow dr, double passScore)
    {
        // Builds a four-element result: first score, second score, status text and a pass flag,
        // initially "", "", "" and false. An examtimes value below zero leaves these defaults,
        // apart from the cheating override at the end.
        List<object> objs = new List<object>();
        objs.Add("");//第一次成绩
        objs.Add("");//第二次成绩
        objs.Add("");//合格状态
        objs.Add(false);
        String PluginName = ConfigManager.GetConfig("PluginName");
        int examtimes = Convert.ToInt32(DBUtil.DB2Value(dr["examtimes"], 0));
        double firstScore = Convert.ToDouble(DBUtil.DB2Value(dr["firstScore"], 0));
        double lastScore = Convert.ToDouble(DBUtil.DB2Value(dr["lastScore"], 0));
        double maxScore = Convert.ToDouble(DBUtil.DB2Value(dr["maxScore"], 0));
        // The PluginName setting chooses between the XT3 rules and the general rules below.
        if ("Nature.Plugin.XT3Plugin".Equals(PluginName))
        {
            // XT3 rules with more than one attempt: the first score is the best score, the second
            // is the last score, and passing is judged on the last score.
            if (examtimes > 1)
            {
                objs[0] = Math.Round(maxScore, 2);
                objs[1] = Math.Round(lastScore, 2);
                objs[2] = "补考";
                objs[3] = lastScore >= passScore;
            }
            else if (examtimes == 1)
            {
                objs[0] = Math.Round(firstScore, 2);
                objs[3] = lastScore >= passScore;
                objs[2] = "正常";
            }
            else if (examtimes == 0)
            {
                // With no attempts, a positive Timespell marks the student as still taking the
                // exam; otherwise the student is marked absent.
                if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                {
                    objs[0] = "";
                    objs[2] = "考试中";
                }
                else
                {
                    objs[0] = "";
                    objs[2] = "缺考";
                }
            }
        }
        else
        {
            // ScoreAdmin_IsShowRepeatScore defaults to true when the setting is missing or
            // unreadable.
            bool bb_IsShowRepeatScore = ConfigManager.Convert2Boolean(ConfigManager.GetConfig("ScoreAdmin_IsShowRepeatScore"), true);
            //是否显示补考成绩
            if (bb_IsShowRepeatScore)
            {
                // With more than one attempt, both scores are shown and passing uses the best
                // score. For example, examtimes=2, firstScore=50, maxScore=72.456 and a pass mark
                // of 60 give [50, 72.46, retake status, true].
                if (examtimes > 1)
                {
                    objs[0] = Math.Round(firstScore, 2);
                    objs[1] = Math.Round(maxScore, 2);
                    objs[2] = "补考";
                    objs[3] = maxScore >= passScore;

                    // A Scored value of 0 replaces the status with the not-marked text; a value of
                    // 1 keeps the attempt status.
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        objs[2] = "补考";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        objs[2] = "未批改";
                    }
                }
                else if (examtimes == 1)
                {
                    objs[0] = Math.Round(firstScore, 2);
                    objs[2] = "正常";
                    objs[3] = maxScore >= passScore;
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        objs[2] = "正常";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        objs[2] = "未批改";
                    }
                }
                else if (examtimes == 0)
                {
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {
                        objs[0] = "";
                        objs[2] = "考试中";
                    }
                    else
                    {
                        objs[0] = "";
                        objs[2] = "缺考";
                    }
                }
            }
            else //设置为false
            {
                // With repeat scores hidden, only the best score is shown for several attempts;
                // passing still uses the best score.
                if (examtimes > 1)
                {
                    objs[0] = Math.Round(maxScore, 2);
                    objs[2] = "补考";
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        objs[2] = "补考";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        objs[2] = "未批改";
                    }
                    objs[3] = maxScore >= passScore;
                }
                else if (examtimes == 1)
                {
                    objs[0] = Math.Round(firstScore, 2);
                    objs[2] = "正常";
                    objs[3] = maxScore >= passScore;
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 1)
                    {
                        objs[2] = "正常";
                    }
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Scored"], 0)) == 0)
                    {
                        objs[2] = "未批改";
                    }
                }
                else if (examtimes == 0)
                {
                    if (Convert.ToInt32(DBUtil.DB2Value(dr["Timespell"], 0)) > 0)
                    {
                        objs[0] = "";
                        objs[2] = "考试中";
                    }
                    else
                    {
                        objs[0] = "";
                        objs[2] = "缺考";
                    }
                }
            }
        }

        // CommitStatus 2 overrides whatever status was chosen above with the cheating label,
        // followed by a colon and the ForceReason when one is present.
        if (Convert.ToInt32(DBUtil.DB2Value(dr["CommitStatus"], 0)) == 2)
        {
            string str = "作弊";
            if (!string.IsNullOrEmpty(dr["ForceReason"].ToString()))
            {
                str = str + "：" + dr["ForceReason"].ToString();
            }
            objs[2] = str;
        }
        return objs.ToArray();
    }
}
