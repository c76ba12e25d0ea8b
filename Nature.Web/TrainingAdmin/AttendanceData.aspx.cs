/*
 * Serves a training-attendance admin page: Page_Load reads the `action` request value and
 * dispatches to handlers that either write JSON to the response or save an Excel workbook under
 * ~/Temp/Export. Before any handler runs, Page_Load turns the session branch and place settings
 * into the two filter fields, and handlers fall back on them when the request names no class or
 * place. Raw punch records (AttendanceRecords) are reduced to hours per user per day in two ways:
 * CalcStudentDutyStat writes the result into the AttendanceStat table, and StatDutyHour classifies
 * a single day on the fly. Several actions depend on earlier calls through session state:
 * GetAttendanceStat caches its month table under AttendanceStat_Month for later pages and for
 * ExportAttendanceStat, and GetAttendanceList stores its filter dictionary under
 * AttendanceQuery_DicWhere for ExportAttendanceRecord.
 */
using System;
using System.Collections.Generic;

using Nature.BLL;
using Nature.Model;
using Nature.Common;
using Nature.DAL.Util;

using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nature.Common.Json;

using Nature.Common.Export;
using System.IO;

/// <summary>
///
///解析考勤记录，统计出勤时长
///考勤月报数据表：[AttendanceStat]
/// </summary>
public partial class TrainingAdmin_AttendanceData : System.Web.UI.Page
{
    /// <summary>
    /// Comma-joined group IDs under the session branch group, filled by Page_Load. It stays empty
    /// when the session has no branch or a branch of zero, and handlers use it only when the
    /// request supplies neither an instance nor a year.
    /// </summary>
    private string Filter_AdminGroupIDs = string.Empty;
    /// <summary>
    /// Quoted, comma-separated place names built from the session place IDs. For example, IDs "3,5"
    /// whose places are named A and B give 'A','B'. The value is passed as the multifield_4 filter
    /// or placed inside an SQL IN list.
    /// </summary>
    private string Filter_Places = string.Empty;
    /// <summary>
    /// Five lookup actions (test, listcategory, listyears, listinstance, listplace) answer and
    /// return before the CheckUser.checkUserTimeOut gate. Every other action runs only when that
    /// gate returns true. Any exception from a handler is logged and swallowed, so the client then
    /// receives whatever was already written, or an empty body.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // Request's indexer searches the query string, form, cookies and server variables in
            // turn, so the action can arrive by GET or by POST.
            string action = Request["action"];
            int branch_groupid = 0;
            if (Session["Train_View_BranchID"] != null)
            {
                // Convert.ToInt32 on a session value that is not numeric throws, and the catch at
                // the end of Page_Load stops the request.
                branch_groupid = Convert.ToInt32(Session["Train_View_BranchID"]);
            }
            if (branch_groupid > 0)
            {
                // The branch's child group IDs become the default group filter for every handler.
                List<int> groupids = GROUPINFOManager.GetGroupIDsByParentID(branch_groupid);
                Filter_AdminGroupIDs = Util.Join(groupids);
            }
            string placeids = "";
            if (Session["Train_View_PlaceIDs"] != null)
            {
                placeids = Convert.ToString(Session["Train_View_PlaceIDs"]);
            }
            if (!string.IsNullOrEmpty(placeids))
            {
                // Each piece must be numeric. Convert.ToInt32 inside the Find predicate throws on
                // any other text and aborts the whole request.
                string[] arr_placeids = placeids.Split(',');
                string placeNames = "";
                List<AttendancePlace> places = CacheManager.GetCache_AttendancePlace();
                foreach (string placeID in arr_placeids)
                {
                    // Looks places up in the cached list, so a place missing from the cache is
                    // skipped silently and adds no name.
                    AttendancePlace place = places.Find(p => p.PlaceID == Convert.ToInt32(placeID));
                    if (place != null)
                    {
                        placeNames += "'" + place.Name + "',";
                    }
                }
                // The trailing comma left by the loop is removed. If no ID matched, the string
                // stays empty and no place filter is applied.
                placeNames = placeNames.TrimEnd(',');
                Filter_Places = placeNames;
            }
            // Calls both map helpers with fixed coordinates and returns without writing anything
            // to the response.
            if ("test".Equals(action))
            {
                double[] p1 = TranslatePosition(116.5709, 39.90277);
                decimal[] loc_mapArr = MapUtil.TransFromWGS84ToGCJ(39.90277m, 116.5709m);
                string json = GetLocationInfo(116.5709, 39.90277);
                return;
            }
            if ("listcategory".Equals(action))
            {
                // Returns a fixed list of three training categories with string IDs "1" to "3".
                // The list is not read from any store.
                JsonObject MyJsonObject = new JsonObject();
                MyJsonObject.setAttribute("success", true);
                MyJsonObject.setAttribute("code", 0);
                List<JsonObject> data = new List<JsonObject>();

                JsonObject item = new JsonObject();
                item.setAttribute("id", "1");
                item.setAttribute("name", "院内培训");
                data.Add(item);

                item = new JsonObject();
                item.setAttribute("id", "2");
                item.setAttribute("name", "西学中培训");
                data.Add(item);

                item = new JsonObject();
                item.setAttribute("id", "3");
                item.setAttribute("name", "其他培训");
                data.Add(item);

                MyJsonObject.setAttribute("data", data);
                Response.Write(MyJsonObject.ToString());
                return;
            }
            if ("listyears".Equals(action))
            {
                JsonObject MyJsonObject = new JsonObject();
                MyJsonObject.setAttribute("success", true);
                MyJsonObject.setAttribute("code", 0);
                List<JsonObject> data = new List<JsonObject>();
                // Years are cached groups whose Type is "training-year". Their GroupID is the
                // parent that listinstance filters on.
                foreach (GROUPINFO g in CacheManager.GetCache_Groups().FindAll(g1 => "training-year".Equals(g1.Type)))
                {
                    JsonObject item = new JsonObject();
                    item.setAttribute("id", g.GroupID);
                    item.setAttribute("name", g.Name);
                    data.Add(item);
                }
                // The comparator compares j2 to j1, so the order is descending by ID. For example,
                // IDs 5, 9 and 7 come out as 9, 7, 5.
                data.Sort((j1, j2) => Convert.ToInt32(j2["id"]).CompareTo(Convert.ToInt32(j1["id"])));
                MyJsonObject.setAttribute("data", data);
                Response.Write(MyJsonObject.ToString());
                return;
            }
            if ("listinstance".Equals(action))
            {
                JsonObject MyJsonObject = new JsonObject();
                MyJsonObject.setAttribute("success", true);
                MyJsonObject.setAttribute("code", 0);
                List<JsonObject> data = new List<JsonObject>();
                // A missing year gives Convert.ToInt32(null) = 0, which the predicate treats as
                // "all years", so every training instance is listed.
                int year = Convert.ToInt32(Request["year"]);
                foreach (GROUPINFO g in CacheManager.GetCache_Groups().FindAll(g1 => "training-instance".Equals(g1.Type) && (year == 0 || g1.ParentGroupID == year)))
                {
                    JsonObject item = new JsonObject();
                    item.setAttribute("id", g.GroupID);
                    item.setAttribute("name", g.Name);
                    // The instance's start text is taken from the group's Description field.
                    item.setAttribute("start", g.Description);
                    data.Add(item);
                }
                data.Sort((j1, j2) => Convert.ToInt32(j2["id"]).CompareTo(Convert.ToInt32(j1["id"])));
                MyJsonObject.setAttribute("data", data);
                Response.Write(MyJsonObject.ToString());
                return;
            }
            if ("listplace".Equals(action))
            {
                JsonObject MyJsonObject = new JsonObject();
                MyJsonObject.setAttribute("success", true);
                MyJsonObject.setAttribute("code", 0);
                List<JsonObject> data = new List<JsonObject>();
                // Places come from AttendancePlaceManager rather than the cache used for the
                // session filter, and they keep the manager's order.
                foreach (AttendancePlace place in AttendancePlaceManager.GetAttendancePlaceList())
                {
                    JsonObject item = new JsonObject();
                    item.setAttribute("id", place.PlaceID);
                    item.setAttribute("name", place.Name);
                    data.Add(item);
                }
                MyJsonObject.setAttribute("data", data);
                Response.Write(MyJsonObject.ToString());
                return;
            }
            // Only the actions below require a live login. Each one writes its own response or
            // file.
            if (CheckUser.checkUserTimeOut())
            {
                if ("GetAttendanceList".Equals(action))
                {
                    GetAttendanceList();
                }
                else if ("GetAttendanceToday".Equals(action))
                {
                    GetAttendanceToday();
                }
                else if ("ExportAttendanceToday".Equals(action))
                {
                    ExportAttendanceToday();
                }
                else if ("GetAttendanceStat".Equals(action))
                {
                    // "calc=true" recomputes the month's AttendanceStat rows before they are read.
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on
                    // other text.
                    string calc = Request["calc"];
                    if (!string.IsNullOrEmpty(calc))
                    {
                        bool boolCalc = Convert.ToBoolean(calc);
                        if (boolCalc)
                        {
                            CalcAttendanceStat();
                        }
                    }
                    // The month grid is read whether or not a recalculation ran, so it reflects
                    // whatever AttendanceStat holds at that moment.
                    GetAttendanceStat();
                }
                else if ("ExportAttendanceRecord".Equals(action))
                {
                    ExportAttendanceRecord();
                }
                else if ("ExportAttendanceStat".Equals(action))
                {
                    ExportAttendanceStat();
                }
                else if ("InsertAttendanceRecords".Equals(action))
                {
                    InsertAttendanceRecords();
                }
            }
        }
        catch (Exception ex)
        {
            // Message and stack trace are logged under a fixed source name, and the response
            // carries no error flag.
            Logger.Log(Logger.LEVEL.NORMAL, "Attendance.aspx", ex.Message + ex.StackTrace);
        }
    }
    /// <summary>
    /// 按日期区间为指定用户补录打卡记录，并重新计算出勤时长。
    /// </summary>
    private void InsertAttendanceRecords()
    {
        // userids is a comma-separated list of numeric IDs. date1 and date2 bound the inclusive
        // day range, time is a clock time such as "08:30", and type is "am" or "pm".
        string userids = Request["userids"];
        string date1 = Request["date1"];
        string date2 = Request["date2"];
        string type = Request["type"];
        string time = Request["time"];
        DateTime firstDate = Convert.ToDateTime(date1);
        DateTime lastDate = Convert.ToDateTime(date2);
        // The outer loop runs from the start of date1 through every midnight not later than date2.
        // If date2 is earlier than date1, nothing is inserted but the success reply is still
        // written.
        string[] arrUserids = userids.Split(',');
        //按天添加考勤记录
        for (DateTime day = firstDate.Date; day <=lastDate; day = day.AddDays(1))
        {
            foreach (string userid in arrUserids)
            {                
                // Joins the day with the requested time text. For example, time "08:30" gives a
                // punch at 08:30 on each day in the range.
                DateTime created = Convert.ToDateTime(day.ToString("yyyy-MM-dd") + " " + time);
                AttendanceRecords record = new AttendanceRecords();
                record.UserID = Convert.ToInt32(userid);
                // Flag 1 marks the punch as successful, and CalcStudentDutyStat only counts
                // punches with Flag 1.
                record.Flag = 1;
                record.Created = created;
                string info = "上班打卡成功！";
                string attendance_type = "上班";
                // Any type other than "am" or "pm" keeps the on-duty defaults set just above.
                if ("am".Equals(type))
                {
                    info = "上班打卡成功！";
                    attendance_type = "上班";
                }
                else if ("pm".Equals(type))
                {
                    info = "下班打卡成功！";
                    attendance_type = "下班";
                }
                record.Info = info;
                record.Type = attendance_type;
                // Records entered this way carry zero coordinates instead of a captured position.
                record.Latitude = 0;
                record.Longitude = 0;
                AttendanceRecordsManager.AddAttendanceRecord(record);
                // After each insert, the user's whole day is reloaded and recalculated, so the
                // AttendanceStat row includes this punch. If it is the only punch that day,
                // CalcStudentDutyStat writes nothing, because it needs at least two.
                int user_id = Convert.ToInt32(userid);
                string start_day = created.Date.ToString("yyyy-MM-dd");
                string end_day = start_day + " 23:59:59";
                //重新计算此用户当天的打卡结果
                List<AttendanceRecords> dayRecords = AttendanceRecordsManager.GetTodayAttendanceRecordList(user_id, start_day, end_day);
                //重新计算出勤小时数
                CalcStudentDutyStat(user_id, created.Date, dayRecords);
            }
        }
        // Success is reported unconditionally. Failures inside the loop surface as an exception
        // caught by Page_Load, and records inserted before the failure remain.
        JsonObject MyJsonObject = new JsonObject();
        MyJsonObject.setAttribute("success", true);
        MyJsonObject.setAttribute("msg", "添加成功！");
        Response.Write(MyJsonObject.ToString());
    }


    /// <summary>
    /// Adds an all-time summary sheet for every user who matches the form filters. It sums their
    /// AttendanceStat rows regardless of month. ExportAttendanceStat calls it before creating the
    /// month sheet, so this sheet comes first in the workbook.
    /// </summary>
    private void ExportAllAttendanceStat(ExcelBuilder EB)
    {
        Logger.Log(Logger.LEVEL.NORMAL, "Attendance.aspx>ExportAttendanceStat", "调试,Form:" + Request.Form.ToString());

        #region 不再使用配置的打卡时间，而规定每天达标时长为8小时

        double v_MaxDutyHour = Convert.ToDouble(
             ConfigManager.GetNumber(
                 "Attendance_MaxDutyHour",
                 8));

        #endregion

        EB.InsertSheet("考勤总计");
        int rIndex = 0;
        EB.CurSheet.Cells.InsertRow(rIndex);

        List<object> header = new List<object>();

        // The eight headers must match the eight values appended per user in the loop below, in
        // the same order.
        header.Add("登录名");
        header.Add("姓名");
        header.Add("部门");
        header.Add("教学点");
        header.Add("累计达标天数");
        header.Add("累计出勤小时数");
        header.Add("首次出勤时间");
        header.Add("最后出勤时间");

        EB.InsertRow(header);

        //搜索学生

        Dictionary<string, string> dicWhere = new Dictionary<string, string>();

        //Form里面是原本查询时的条件        
        string yearid = Request.Form["yearid"];
        string instanceid = Request.Form["instanceid"];
        string placeids = Request.Form["placeid"];

        // The branch comes from LoginChecker here, not from the session value that filled
        // Filter_AdminGroupIDs.
        int branch_groupid = LoginChecker.GetBranchGroupID();
        if (branch_groupid > 0)
        {
            dicWhere.Add("BranchGroupID", branch_groupid.ToString());
        }
        string adminGroupids = string.Empty;
        // Group filter precedence is instance, then year, then the session default. A supplied
        // instanceid of zero or less still blocks the fallback, so the export then has no group
        // filter even when yearid is set.
        if (!string.IsNullOrEmpty(instanceid))
        {
            if (Convert.ToInt32(instanceid) > 0)
            {
                adminGroupids = instanceid;
            }
        }
        else if (!string.IsNullOrEmpty(yearid))
        {
            if (Convert.ToInt32(yearid) > 0)
            {
                // A year expands to all of its child instance groups.
                List<int> groupids = GROUPINFOManager.GetGroupIDsByParentID(Convert.ToInt32(yearid));
                adminGroupids = Util.Join(groupids);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_AdminGroupIDs))
            {
                adminGroupids = Filter_AdminGroupIDs;
            }
        }
        if (!string.IsNullOrEmpty(adminGroupids))
        {
            dicWhere.Add("AdminGroupIDs", adminGroupids);
        }
        string placeNames = string.Empty;
        // Only a single place ID is accepted from the form. A value of zero means no place filter,
        // and the session default is not applied in that case.
        if (!string.IsNullOrEmpty(placeids))
        {
            if (Convert.ToInt32(placeids) > 0)
            {
                List<AttendancePlace> places = AttendancePlaceManager.GetAttendancePlaceList();
                AttendancePlace place = places.Find(p1 => p1.PlaceID == Convert.ToInt32(placeids));

                placeNames = "'" + place.Name + "'";
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_Places))
            {
                placeNames = Filter_Places;
            }
        }
        if (!string.IsNullOrEmpty(placeNames))
        {
            // The place filter is passed to SearchUserIDs as quoted names, in the same shape as
            // Filter_Places.
            dicWhere.Add("multifield_4", placeNames);
        }

        Logger.Log(Logger.LEVEL.NORMAL, "调试:", "AdminGroupIDs：" + adminGroupids + ",Filter_GroupIDs：" + Filter_AdminGroupIDs);
        Logger.Log(Logger.LEVEL.NORMAL, "调试:", "PlaceNames：" + placeNames + ",Filter_Places：" + Filter_Places);
        //查询【姓名或登录名】
        string name = Request.Form["name"];
        if (!string.IsNullOrEmpty(name))
        {
            dicWhere.Add("userNameOrTrueName", name);
        }
        //获取所有用户ID
        List<int> userids = USERManager.SearchUserIDs(dicWhere);
        int total_student_count = userids.Count;

        IDBHelper db = DBUtil.GetInstance();
        // Per user, this gives the earliest and latest stat date and the sum of DutyHour across
        // every stored day.
        string sql_users = " select userid,min(AttendanceDate) as startdate,max(AttendanceDate) as enddate,sum(DutyHour) as totalhour from AttendanceStat where userid in (" + Util.Join(userids) + ") group by userid";
        DataTable dt_userDutyHour = new DataTable();
        db.Fill(dt_userDutyHour, sql_users);

        // A day counts as finished when its stored DutyHour is at least 8.
        string sql_finish_users = "select userid, count(*) as finishdays from AttendanceStat where DutyHour >= 8 and  userid in (" + Util.Join(userids) + ") group by userid";
        DataTable dt_finishDays = new DataTable();
        db.Fill(dt_finishDays, sql_finish_users);

        // One table of display fields for all users, which the loop looks up by UserID.
        DataTable dt = USERManager.GetUserDisplayFieldsByUserIDs(userids);
        foreach (int userid in userids)
        {
            #region 输出总计
            List<object> recordVal = new List<object>();

            USERINFO user = CacheManager.GetCache_UserInfo(userid);
            recordVal.Add(user.Name);
            recordVal.Add(user.ChineseName);
            DataRow[] drArr = dt.Select("UserID=" + user.UserID);
            // groupIDs is turned into readable group names for the department column.
            string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
            string groupnames = GROUPUSERManager.GetGroupNames(groupids, true);
            recordVal.Add(groupnames);
            #region 获取教学地点
            int fieldID = 4;
            string placeName = string.Empty;
            // The field_4 column fills the 教学点 (place) column.
            placeName = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
            recordVal.Add(placeName);
            #endregion

            double finishdays = 0;
            double dutyhour = 0;
            DateTime? startdate = null;
            DateTime? enddate = null;

            // Users with no AttendanceStat rows keep 0 days, 0 hours and blank first and last
            // dates.
            DataRow[] dutyHourRows = dt_userDutyHour.Select("UserID=" + user.UserID);
            DataRow[] finishDayRows = dt_finishDays.Select("UserID=" + user.UserID);
            if (dutyHourRows.Length > 0)
            {
                dutyhour = Convert.ToDouble(dutyHourRows[0]["totalhour"]);
                // DataRow column lookup ignores letter case, so "startDate" and "EndDate" resolve
                // to the lowercase aliases in the query.
                startdate = DBUtil.DBDateTime2Null(dutyHourRows[0]["startDate"]);
                enddate = DBUtil.DBDateTime2Null(dutyHourRows[0]["EndDate"]);
            }
            if (finishDayRows.Length > 0)
            {
                finishdays = Convert.ToDouble(finishDayRows[0]["finishdays"]);
            }

            recordVal.Add(finishdays);
            recordVal.Add(dutyhour);
            // Dates are written as text, and a missing date is written as an empty string.
            recordVal.Add(!startdate.HasValue ? "" : startdate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            recordVal.Add(!enddate.HasValue ? "" : enddate.Value.ToString("yyyy-MM-dd HH:mm:ss"));
            EB.InsertRow(recordVal);
            #endregion
        }

    }

    /// <summary>
    /// Builds a two-sheet workbook: the all-time summary, then a grid for the requested month with
    /// one column per day. The grid reads the DataTable that GetAttendanceStat left in session, so
    /// the rows and filters are those of the user's last first-page month query.
    /// </summary>
    private void ExportAttendanceStat()
    {

        Logger.Log(Logger.LEVEL.NORMAL, "Attendance.aspx>ExportAttendanceStat", "调试,Form:" + Request.Form.ToString());

        #region 不再使用配置的打卡时间，而规定每天达标时长为8小时

        double v_MaxDutyHour = Convert.ToDouble(
             ConfigManager.GetNumber(
                 "Attendance_MaxDutyHour",
                 8));

        #endregion

        // A value containing a hyphen is split into year and month at the hyphen. A six-character
        // value is split after four characters. Any other value leaves both empty, and the date
        // conversion below then throws.
        string month = Request["month"];
        string v_year = string.Empty;
        string v_month = string.Empty;
        if (month.Contains("-"))
        {
            string[] datearr = month.Split('-');
            v_year = datearr[0];
            v_month = datearr[1];
        }
        else if (month.Length == 6)
        {
            v_year = month.Substring(0, 4);
            v_month = month.Substring(4);
        }
        #region 考勤详细
        IDBHelper db = DBUtil.GetInstance();

        // The month table cached by GetAttendanceStat is reused instead of querying again.
        DataTable dt = Session["AttendanceStat_Month"] as DataTable;

        List<int> userids = new List<int>();
        foreach (DataRow dr in dt.Rows)
        {
            int userid2 = Convert.ToInt32(dr["UserID"]);
            if (!userids.Contains(userid2))
            {
                userids.Add(userid2);
            }
        }
        // Ascending order matches the order in which GetAttendanceStat pages users, so the sheet
        // lists users in the same order as the screen.
        userids.Sort();
        ExcelBuilder EB = new ExcelBuilder();
        ExportAllAttendanceStat(EB);
        // The month is padded to two digits in the sheet and file names. For example, month "3"
        // becomes "03".
        EB.InsertSheet(v_year + v_month.PadLeft(2, '0') + "考勤统计");
        int rIndex = 0;
        EB.CurSheet.Cells.InsertRow(rIndex);

        List<object> header = new List<object>();

        header.Add("登录名");
        header.Add("姓名");
        header.Add("部门");
        header.Add("教学点");
        header.Add("达标天数");
        header.Add("出勤时长");
        // lastDay is one minute before the next month begins, so lastDay.Day is the month's
        // length. For example, a 30-day month gets headers 1日 through 30日.
        DateTime firstDay = Convert.ToDateTime(v_year + "-" + v_month + "-1 00:00:00");
        DateTime lastDay = firstDay.AddMonths(1).AddMinutes(-1);

        for (int i = 1; i <= lastDay.Day; i++)
        {
            header.Add(i.ToString() + "日");
        }

        EB.InsertRow(header);
        DataTable dt_user = USERManager.GetUserDisplayFieldsByUserIDs(userids);
        foreach (int userid in userids)
        {
            #region 输出总计
            // Each row is: login name, name, department, place, finished days, total hours, then
            // one cell per day of the month.
            List<object> recordVal = new List<object>();
            USERINFO user = CacheManager.GetCache_UserInfo(userid);
            // Users missing from the user cache are logged and left out of the sheet.
            if (user == null)
            {
                Logger.Log(Logger.LEVEL.NORMAL, "GetAttendanceStat", "找不到用户" + userid + "的数据。");
                continue;
            }
            recordVal.Add(user.Name);
            recordVal.Add(user.ChineseName);
            DataRow[] drArr = dt_user.Select("UserID=" + user.UserID);
            string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
            string groupnames = GROUPUSERManager.GetGroupNames(groupids, true);
            recordVal.Add(groupnames);
            #region 获取教学地点
            int fieldID = 4;
            string placeName = string.Empty;
            placeName = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
            recordVal.Add(placeName);
            #endregion

            int finishdays = 0;
            double totalduty = 0;
            // Placeholders for finished days and total hours are written first. They are
            // overwritten at indices 4 and 5 once the day loop has summed the values.
            recordVal.Add(0);
            recordVal.Add(0);

            // The loop visits each midnight from day 1 up to the last day. The last day's midnight
            // is still earlier than lastDay at 23:59, so every day of the month gets a cell.
            DateTime datenow = firstDay;
            int k = 0;
            for (; datenow < lastDay; datenow = datenow.AddDays(1))
            {
                k++;
                double dutyTime = 0;
                // The stat date is matched as a yyyy-MM-dd string literal in the DataTable filter
                // expression.
                DataRow[] statRows = dt.Select("UserID=" + userid + " and [AttendanceDate]='" + datenow.ToString("yyyy-MM-dd") + "'");
                if (statRows.Length > 0)
                {
                    dutyTime = Convert.ToDouble(statRows[0]["DutyHour"]);
                    totalduty += dutyTime;
                    // A day at or above the threshold counts as finished. For example, with the
                    // default 8, a stored 8.0 counts and 7.9 does not.
                    if (dutyTime >= v_MaxDutyHour)
                    {
                        finishdays++;
                    }

                    recordVal.Add(dutyTime);
                }
                else
                {
                    // A day with no stat row gets an empty cell rather than 0.
                    recordVal.Add("");
                }
            }
            recordVal[4] = finishdays;
            recordVal[5] = totalduty;
            EB.InsertRow(recordVal);
            #endregion
        }

        #endregion


        // The file is written under ~/Temp/Export on the server. The name is built from the padded
        // year and month.
        string exportPath = Server.MapPath("~/Temp");
        exportPath = Path.Combine(exportPath, "Export");
        string filename = "考勤统计表" + v_year + v_month.PadLeft(2, '0') + ".xlsx";
        EB.SaveAs(exportPath, filename, true);
        Logger.Log(Logger.LEVEL.NORMAL, "Attendacne.aspx", "导出完毕，exportPath:" + exportPath);


    }
    /// <summary>
    /// Builds a single month grid by querying AttendanceStat directly. It appends the SQL where
    /// fragment that GetAttendanceStatV1 stored in session under AttendanceStat_SQLWhere.
    /// </summary>
    private void ExportAttendanceStat_v0()
    {
        Logger.Log(Logger.LEVEL.NORMAL, "Attendance.aspx>ExportAttendanceStat", "调试,Form:" + Request.Form.ToString());
        string month = Request["month"];
        // Defaults to the current year and month when the value matches neither the hyphen form
        // nor the six-character form.
        string v_year = DateTime.Now.Year.ToString();
        string v_month = DateTime.Now.Month.ToString();

        if (month.Contains("-"))
        {
            string[] datearr = month.Split('-');
            v_year = datearr[0];
            v_month = datearr[1];
        }
        else if (month.Length == 6)
        {
            v_year = month.Substring(0, 4);
            v_month = month.Substring(4);
        }

        Dictionary<string, string> dicWhere = new Dictionary<string, string>();
        DateTime firstDay = Convert.ToDateTime(v_year + "-" + v_month + "-1 00:00:00");
        DateTime lastDay = firstDay.AddMonths(1).AddMinutes(-1);
        dicWhere.Add("begintime", firstDay.ToString("yyyy-MM-dd HH:mm:ss"));
        dicWhere.Add("endtime", lastDay.ToString("yyyy-MM-dd HH:mm:ss"));
        //FieldID=4是教学地点，将来如果有变化，此处也需要修改
        int fieldID = 4;
        // Joins userinfo, and userdetails for field 4, so that the stored where fragment can refer
        // to u.name, u.chinesename and ud.value.
        string sql = "select a.[UserID],[AttendanceDate],[AttendanceType],[StartTime],[EndTime],[DutyHour],[TotalLate],[TotalDeparture],a.[CreateID] from " +
            " AttendanceStat a inner join userinfo u on a.userid=u.userid left join userdetails ud on ud.userid=u.userid and ud.fieldid=" + fieldID + " where 1=1";

        // The stored fragment refers to @begintime and @endtime, which are supplied as parameters
        // in the Fill call below.
        if (Session["AttendanceStat_SQLWhere"] != null)
        {
            string sqlWhere = Session["AttendanceStat_SQLWhere"].ToString();
            sql += sqlWhere;
        }

        IDBHelper db = DBUtil.GetInstance();
        DataTable dt_userAttStat = new DataTable();
        db.Fill(dt_userAttStat, sql, db.MakeInParam("begintime", firstDay), db.MakeInParam("endtime", lastDay));


        List<int> userids = new List<int>();
        foreach (DataRow dr in dt_userAttStat.Rows)
        {
            int userid = Convert.ToInt32(dr["UserID"]);
            if (!userids.Contains(userid))
            {
                userids.Add(userid);
            }
        }
        ExcelBuilder EB = new ExcelBuilder();
        // The month is not padded here, so month 3 gives a sheet named with "3" rather than "03".
        EB.InsertSheet(v_year + v_month + "考勤统计");
        int rIndex = 0;
        EB.CurSheet.Cells.InsertRow(rIndex);

        List<object> header = new List<object>();

        header.Add("登录名");
        header.Add("姓名");
        header.Add("部门");
        header.Add("教学点");
        header.Add("出勤时长");
        header.Add("全勤天数");
        // One header per day, from 1 to the month length, derived from lastDay as in
        // ExportAttendanceStat.
        for (int i = 1; i <= lastDay.Day; i++)
        {
            header.Add(i.ToString() + "日");
        }

        EB.InsertRow(header);
        DataTable userdetails = USERManager.GetUserDisplayFieldsByUserIDs(userids);
        foreach (int userid in userids)
        {
            #region 输出总计
            List<object> recordVal = new List<object>();
            USERINFO user = CacheManager.GetCache_UserInfo(userid);
            if (user == null)
            {
                Logger.Log(Logger.LEVEL.NORMAL, "GetAttendanceStat", "找不到用户" + userid + "的数据。");
                continue;
            }
            recordVal.Add(user.Name);
            recordVal.Add(user.ChineseName);
            DataRow[] drArr = userdetails.Select("UserID=" + user.UserID);
            string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
            string groupnames = GROUPUSERManager.GetGroupNames(groupids, true);
            recordVal.Add(groupnames);
            string placeName = string.Empty;
            placeName = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
            recordVal.Add(placeName);

            DateTime datenow = firstDay;
            int k = 0;
            // Each day of the month gets a cell: the stored hours, or an empty cell when there is
            // no stat row.
            for (; datenow < lastDay; datenow = datenow.AddDays(1))
            {
                k++;
                double dutyTime = 0;
                DataRow[] statRows = dt_userAttStat.Select("UserID=" + userid + " and [AttendanceDate]='" + datenow.ToString("yyyy-MM-dd") + "'");
                if (statRows.Length > 0)
                {
                    dutyTime = Convert.ToDouble(statRows[0]["DutyHour"]);
                    recordVal.Add(dutyTime);
                }
                else
                {
                    recordVal.Add("");
                }
            }
            EB.InsertRow(recordVal);
            #endregion
        }


        string exportPath = Server.MapPath("~/Temp");
        exportPath = Path.Combine(exportPath, "Export");
        string filename = "考勤统计表" + v_year + v_month + ".xlsx";
        EB.SaveAs(exportPath, filename, true);
        Logger.Log(Logger.LEVEL.NORMAL, "Attendacne.aspx", "导出完毕，exportPath:" + exportPath);


    }

    /// <summary>
    /// Exports every punch record that matches the last GetAttendanceList query. That query's
    /// filter dictionary is read from session. When none is stored, only the session branch and
    /// place defaults are applied.
    /// </summary>
    private void ExportAttendanceRecord()
    {
        Dictionary<string, string> dicWhere = new Dictionary<string, string>();
        if (Session["AttendanceQuery_DicWhere"] != null)
        {
            dicWhere = Session["AttendanceQuery_DicWhere"] as Dictionary<string, string>;
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_AdminGroupIDs))
            {
                dicWhere.Add("AdminGroupIDs", Filter_AdminGroupIDs);
            }
            if (!string.IsNullOrEmpty(Filter_Places))
            {
                dicWhere.Add("multifield_4", Filter_Places);
            }
        }

        // The 0, 0 arguments are the same ones GetAttendanceList uses to fetch the full matching
        // set, so the export covers all pages.
        List<AttendanceRecords> attendacneRecordList = AttendanceRecordsManager.GetAttendanceRecordList(0, 0, dicWhere);

        ExcelBuilder EB = new ExcelBuilder();
        EB.InsertSheet("考勤记录");
        int rIndex = 0;
        EB.CurSheet.Cells.InsertRow(rIndex);

        List<object> header = new List<object>();

        header.Add("登录名");
        header.Add("姓名");
        header.Add("班次");
        header.Add("教学点");
        header.Add("打卡时间");
        header.Add("打卡类型");
        header.Add("打卡结果");
        header.Add("打卡信息");
        EB.InsertRow(header);
        // Distinct user IDs allow a single display-field lookup for all records.
        List<int> userids = new List<int>();
        foreach (AttendanceRecords record in attendacneRecordList)
        {
            if (!userids.Contains(record.UserID))
            {
                userids.Add(record.UserID);
            }
        }
        DataTable userdetail = USERManager.GetUserDisplayFieldsByUserIDs(userids);
        foreach (AttendanceRecords record in attendacneRecordList)
        {
            List<object> recordVal = new List<object>();
            USERINFO user = CacheManager.GetCache_UserInfo(record.UserID);

            string name = "";
            string chineseName = string.Empty;
            if (user != null)
            {
                name = user.Name;
                chineseName = user.ChineseName;
            }
            else
            {
                // A record whose user is not in the cache is labelled with the text 用户 followed by
                // its ID, and its name column is left blank.
                name = "用户" + record.UserID;
            }

            recordVal.Add(name);
            recordVal.Add(chineseName);
            DataRow[] drArr = userdetail.Select("UserID=" + record.UserID);
            string groupnames = string.Empty;
            string placeName = string.Empty;
            int fieldID = 4;
            // Users without a display-field row get blank group and place cells.
            if (drArr.Length > 0)
            {
                string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
                groupnames = GROUPUSERManager.GetGroupNames(groupids, true);
                placeName = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
            }
            recordVal.Add(groupnames);
            recordVal.Add(placeName);

            recordVal.Add(record.Created.ToString("yyyy-MM-dd HH:mm:ss"));
            recordVal.Add(record.Type);

            string result = string.Empty;
            // Flag 1 means the punch succeeded, -1 means it was voided (失效), and any other value,
            // including 0, means it was invalid.
            if (record.Flag == 1)
            {
                result = "<span style='color:green'>打卡成功</span>";
            }
            else if (record.Flag == -1)
            {
                result = "<span style='color:gray'>打卡失效</span>";
            }
            else
            {
                result = "<span style='color:red'>打卡无效</span>";
            }
            recordVal.Add(result);
            recordVal.Add(record.Info);

            EB.InsertRow(recordVal);
        }

        string exportPath = Server.MapPath("~/Temp");
        exportPath = Path.Combine(exportPath, "Export");
        string filename = "打卡记录表.xlsx";
        EB.SaveAs(exportPath, filename, true);
        Logger.Log(Logger.LEVEL.NORMAL, "Attendacne.aspx", "导出完毕，exportPath:" + exportPath);

    }
    /// <summary>
    /// 获取指定日期的出勤记录
    /// </summary>
    private void GetAttendanceToday()
    {
        List<JsonObject> list_json = new List<JsonObject>();
        JsonObject json = new JsonObject();

        // date is a day string. The handler forwards the start of that day to
        // GetAttendanceStatByDate, which writes the paged JSON reply.
        string date = Request["date"];
        DateTime start_day = Convert.ToDateTime(date + " 00:00:00");
        DateTime end_day = Convert.ToDateTime(date + " 23:59:59");
        GetAttendanceStatByDate(start_day);
    }

    /// <summary>
    /// 导出指定日期的出勤记录（GetAttendanceToday 的列表，不分页）
    /// </summary>
    private void ExportAttendanceToday()
    {
        string date = Request["date"];
        ExcelBuilder EB = new ExcelBuilder();
        EB.InsertSheet(date + "出勤记录");
        // These seven headers line up with the seven values GetAttendanceStatByDate inserts per
        // user when it is given a builder.
        EB.InsertRow("姓名", "班次", "教学点", "出勤时长", "出勤状态", "上班打卡时间", "下班打卡时间");
        // Passing the builder switches GetAttendanceStatByDate to a single page holding every
        // matching user, and to worksheet rows instead of JSON.
        GetAttendanceStatByDate(Convert.ToDateTime(date + " 00:00:00"), EB);

        string exportPath = Server.MapPath("~/Temp");
        exportPath = Path.Combine(exportPath, "Export");
        EB.SaveAs(exportPath, "出勤记录表" + date + ".xlsx", true);
    }

    /// <summary>
    /// Parses the month parameter the same way the other month handlers do, then recalculates
    /// AttendanceStat from the first day of that month to one minute before the next month.
    /// </summary>
    private void CalcAttendanceStat()
    {
        string month = Request["month"];
        string v_year = DateTime.Now.Year.ToString();
        string v_month = DateTime.Now.Month.ToString();

        if (month.Contains("-"))
        {
            string[] datearr = month.Split('-');
            v_year = datearr[0];
            v_month = datearr[1];
        }
        else if (month.Length == 6)
        {
            v_year = month.Substring(0, 4);
            v_month = month.Substring(4);
        }

        DateTime firstDay = Convert.ToDateTime(v_year + "-" + v_month + "-1 00:00:00");
        DateTime lastDay = firstDay.AddMonths(1).AddMinutes(-1);
        CalcAttendanceStat(firstDay, lastDay);
    }


    /// <summary>
    /// Recomputes AttendanceStat for every day in the range, but only for users who have at least
    /// one punch record in the range. The stored rows of other users are left as they are. The
    /// range's records are loaded once and filtered in memory for each user and day.
    /// </summary>
    private void CalcAttendanceStat(DateTime start, DateTime end)
    {
        #region 不再使用配置的打卡时间，而规定每天达标时长为8小时
        double v_MaxDutyHour = Convert.ToDouble(
              ConfigManager.GetNumber(
                  "Attendance_MaxDutyHour",
                  8));

        #endregion



        //搜索条件
        Dictionary<string, string> dicWhere = new Dictionary<string, string>();
        // The range is passed to the record query as formatted text under the begintime and
        // endtime keys.
        dicWhere.Add("begintime", start.ToString("yyyy-MM-dd HH:mm:ss"));
        dicWhere.Add("endtime", end.ToString("yyyy-MM-dd HH:mm:ss"));
        //取得时间段内的考勤记录，再统一遍历
        string placeNames = string.Empty;
        DateTime datestart = DateTime.Now;
        List<AttendanceRecords> list_att_records = AttendanceRecordsManager.GetAttendanceRecordList(0, 0, dicWhere);
        DateTime dateloaded = DateTime.Now;
        // Query time is logged in milliseconds to help judge the cost of the single bulk load.
        Logger.Log(Logger.LEVEL.NORMAL, "调试", "查询用时:" + (dateloaded - datestart).TotalMilliseconds + "毫秒");
        //获取所有用户ID
        List<int> userids = new List<int>();
        // Distinct user IDs in record order, each visited once.
        foreach (AttendanceRecords record in list_att_records)
        {
            if (!userids.Contains(record.UserID))
            {
                userids.Add(record.UserID);
            }
        }
        foreach (int userid in userids)
        {
            DateTime datestart2 = start;
            DateTime userdatestart = DateTime.Now;
            // Steps one day at a time while the cursor is before end. With end at 23:59 on the
            // last day, that last day's midnight is still processed.
            while (datestart2 < end)
            {
                CalcStudentDutyStat(userid, datestart2, list_att_records);
                datestart2 = datestart2.AddDays(1);
            }
            DateTime useredateend = DateTime.Now;
            Logger.Log(Logger.LEVEL.NORMAL, "调试", "统计学生" + userid + ",用时：" + (useredateend - userdatestart).TotalMilliseconds + "毫秒");
        }
    }
    /// <summary>
    /// Computes one user's hours for the day starting at duty_date from their successful punches,
    /// and upserts the result into AttendanceStat. It writes only when there are at least two such
    /// punches, and it returns the hours, or 0 when nothing was written. duty_date must be a
    /// midnight, because the window is [duty_date, duty_date + 1 day).
    /// </summary>
    private double CalcStudentDutyStat(int userID, DateTime duty_date, List<AttendanceRecords> records)
    {
        double dutyTime = 0.0;
        #region 不再使用配置的打卡时间，而规定每天达标时长为8小时
        double v_MaxDutyHour = Convert.ToDouble(
                           ConfigManager.GetNumber(
                               "Attendance_MaxDutyHour",
                               8));
        #endregion

        // Only Flag 1 punches inside the day count, so voided and invalid punches never affect
        // stored hours.
        List<AttendanceRecords> list_att_stu = records.FindAll(r => r.UserID == userID && r.Flag == 1 && r.Created >= duty_date && r.Created < duty_date.AddDays(1));
        if (list_att_stu.Count > 1)
        {
            DateTime? onDutyTime = null;
            DateTime? offDutyTime = null;
            // Finds the earliest and latest punch. For example, punches at 08:10, 12:00, 13:30 and
            // 17:40 give a span of 9.5 hours.
            foreach (AttendanceRecords record in list_att_stu)
            {
                if (onDutyTime == null)
                {
                    onDutyTime = record.Created;
                }
                if (offDutyTime == null)
                {
                    offDutyTime = record.Created;
                }

                if (record.Created < onDutyTime)
                {
                    onDutyTime = record.Created;
                }

                if (record.Created > offDutyTime)
                {
                    offDutyTime = record.Created;
                }
            }
            TimeSpan td = offDutyTime.Value - onDutyTime.Value;
            dutyTime = td.TotalHours;

            #region 扣除午间休息时长，判断半天出勤
            // Without the Attendance_AfterNoon_Begin setting, no lunch gap is removed and the
            // first-to-last span stands.
            string v_afternoon_begin = ConfigManager.GetConfig("Attendance_AfterNoon_Begin");
            string status = "正常";
            if (!string.IsNullOrEmpty(v_afternoon_begin))
            {
                // The setting is spliced into the format string. Digits pass through as literal
                // text, and ':' becomes the culture's time separator, so a value such as "13:00"
                // yields that time on duty_date. Letters like h or m would instead be read as
                // format specifiers.
                DateTime afternoon_begin = Convert.ToDateTime(duty_date.ToString("yyyy-MM-dd " + v_afternoon_begin));

                DateTime? afternoon_end = null;
                DateTime? noon_begin = null;
                double dutyTime_v = 0.0;

                // Four or more punches: afternoon_end ends up holding the last punch, in list
                // order, that comes before afternoon_begin (skipping the first punch). noon_begin
                // holds the earliest punch at or after afternoon_begin (skipping the last punch).
                // Example with afternoon_begin 13:00 and punches 08:10, 12:00, 13:30, 17:40:
                // afternoon_end is 12:00 and noon_begin is 13:30.
                if (list_att_stu.Count >= 4)
                {
                    for (int k = 0; k < list_att_stu.Count; k++)
                    {
                        AttendanceRecords record = list_att_stu[k];
                        if (k > 0)
                        {
                            if (afternoon_begin > record.Created)
                            {
                                afternoon_end = record.Created;
                            }
                        }
                        if (k < list_att_stu.Count - 1)
                        {
                            if (record.Created >= afternoon_begin && (noon_begin == null || record.Created < noon_begin))
                            {
                                noon_begin = record.Created;
                            }
                        }
                    }
                    // A boundary punch that equals the day's last or first punch is discarded, so
                    // an outer punch is never treated as part of the lunch gap.
                    if (noon_begin != null && noon_begin.Value == offDutyTime.Value)
                    {
                        noon_begin = null;
                    }
                    try
                    {
                        if (afternoon_end != null && afternoon_end.Value == onDutyTime.Value)
                        {
                            afternoon_end = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LEVEL.NORMAL, "CalcAttendanceStat", ex.Message + ex.StackTrace);
                    }

                    // If neither boundary was found, nothing is deducted. If both were found, the
                    // gap is deducted: in the example, 9.5 − (13:30 − 12:00) = 8.0 hours. If only
                    // one was found, nothing is deducted.
                    if (afternoon_end == null && noon_begin == null)
                    {
                        status = "半天";
                    }
                    else if (afternoon_end != null && noon_begin != null)
                    {
                        dutyTime_v = (noon_begin.Value - afternoon_end.Value).TotalHours;
                    }
                    else
                    {
                        status = "缺卡";
                    }
                    dutyTime = dutyTime - dutyTime_v;
                }
                else
                {

                    // With two or three punches, no lunch gap is deducted, so the full
                    // first-to-last span is used.
                    if (offDutyTime.Value < afternoon_begin)
                    {
                        status = "上午半天";
                    }
                    else
                    {
                        status = "缺卡";
                    }
                    if (onDutyTime.Value > afternoon_begin)
                    {
                        status = "下午半天";
                    }
                    else
                    {
                        status = "缺卡";
                    }
                }
            }


            #endregion


            // Hours are capped at the configured maximum (default 8) and then rounded to one
            // decimal. For example, 9.5 becomes 8, and 7.46 becomes 7.5.
            if (dutyTime > v_MaxDutyHour)
            {
                dutyTime = v_MaxDutyHour;
            }
            dutyTime = Math.Round(dutyTime, 1);
            // Upsert keyed on user and date, so a recalculation overwrites the day's DutyHour and
            // leaves one row per user per day.
            string sql_att = @"if not exists(select * from AttendanceStat where UserID=@userID and attendanceDate=@attendanceDate) 
insert into AttendanceStat(UserID,AttendanceDate,DutyHour) values(@userID,@attendanceDate,@dutyHour)
else
 update AttendanceStat set DutyHour=@dutyHour where UserID=@userID and attendanceDate=@attendanceDate";

            IDBHelper db = DBUtil.GetInstance();
            db.ExecuteNonQuery(sql_att, db.MakeInParam("userId", userID), db.MakeInParam("attendanceDate", duty_date), db.MakeInParam("dutyHour", dutyTime));
        }
        else
        {
            // With zero or one successful punch, only a log line is written. Any existing
            // AttendanceStat row for that day keeps its old value.
            Logger.Log(Logger.LEVEL.ERROR, "CalcAttendancceStat", "UserID:" + userID + ",date:" + duty_date.ToString("yyyy-MM-dd") + "打卡次数只有1次!缺卡。");
        }

        return dutyTime;

    }
    /// <summary>
    /// 月统计
    /// </summary>
    private void GetAttendanceStat()
    {
        // The month is read from the posted form only. A missing value makes month null, and the
        // Contains call then throws.
        string month = Request.Form["month"];
        string v_year = DateTime.Now.Year.ToString();
        string v_month = DateTime.Now.Month.ToString();

        if (month.Contains("-"))
        {
            string[] datearr = month.Split('-');
            v_year = datearr[0];
            v_month = datearr[1];
        }
        else if (month.Length == 6)
        {
            v_year = month.Substring(0, 4);
            v_month = month.Substring(4);
        }

        DateTime firstDay = Convert.ToDateTime(v_year + "-" + v_month + "-1 00:00:00");
        DateTime lastDay = firstDay.AddMonths(1).AddMinutes(-1);
        GetAttendanceStat(firstDay, lastDay);
    }
    /// <summary>
    /// Classifies each matching user's day into a status and hours using StatDutyHour, and tallies
    /// summary counts. With no builder it writes one page of JSON plus totals. With a builder it
    /// inserts all users as worksheet rows and returns without writing JSON.
    /// </summary>
    private void GetAttendanceStatByDate(DateTime date, ExcelBuilder EB = null)
    {
        // The counters cover every matching user, not just the current page, so the totals shown
        // do not change when the user pages.
        int total_student_count = 0;
        int finished_count = 0;
        int onduty_count = 0;
        int offduty_count = 0;
        int invalid_duty_count = 0;
        int noduty_count = 0;

        double v_MaxDutyHour = Convert.ToDouble(
               ConfigManager.GetNumber(
                   "Attendance_MaxDutyHour",
                   8));


        Dictionary<string, string> dicWhere = new Dictionary<string, string>();

        //Form里面是原本查询时的条件        
        string yearid = Request.Form["yearid"];
        string instanceid = Request.Form["instanceid"];
        string placeids = Request.Form["placeid"];

        // Same filter precedence as the monthly views: instance, then year, then the session group
        // default. A single place ID overrides the session place list.
        int branch_groupid = LoginChecker.GetBranchGroupID();
        if (branch_groupid > 0)
        {
            dicWhere.Add("BranchGroupID", branch_groupid.ToString());
        }
        string adminGroupids = string.Empty;
        if (!string.IsNullOrEmpty(instanceid))
        {
            if (Convert.ToInt32(instanceid) > 0)
            {
                adminGroupids = instanceid;
            }
        }
        else if (!string.IsNullOrEmpty(yearid))
        {
            if (Convert.ToInt32(yearid) > 0)
            {
                List<int> groupids = GROUPINFOManager.GetGroupIDsByParentID(Convert.ToInt32(yearid));
                adminGroupids = Util.Join(groupids);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_AdminGroupIDs))
            {
                adminGroupids = Filter_AdminGroupIDs;
            }
        }
        if (!string.IsNullOrEmpty(adminGroupids))
        {
            dicWhere.Add("AdminGroupIDs", adminGroupids);
        }
        string placeNames = string.Empty;
        if (!string.IsNullOrEmpty(placeids))
        {
            if (Convert.ToInt32(placeids) > 0)
            {
                List<AttendancePlace> places = AttendancePlaceManager.GetAttendancePlaceList();
                AttendancePlace place = places.Find(p1 => p1.PlaceID == Convert.ToInt32(placeids));

                placeNames = "'" + place.Name + "'";
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_Places))
            {
                placeNames = Filter_Places;
            }
        }
        if (!string.IsNullOrEmpty(placeNames))
        {
            dicWhere.Add("multifield_4", placeNames);
        }

        Logger.Log(Logger.LEVEL.NORMAL, "调试:", "AdminGroupIDs：" + adminGroupids + ",Filter_GroupIDs：" + Filter_AdminGroupIDs);
        Logger.Log(Logger.LEVEL.NORMAL, "调试:", "PlaceNames：" + placeNames + ",Filter_Places：" + Filter_Places);
        //查询【姓名或登录名】
        string name = Request.Form["name"];
        if (!string.IsNullOrEmpty(name))
        {
            dicWhere.Add("userNameOrTrueName", name);
        }

        //获取所有用户ID
        List<int> userids = USERManager.SearchUserIDs(dicWhere);
        userids.Sort();

        total_student_count = userids.Count;

        // For export, page 1 with a limit equal to the user count selects everyone. Otherwise page
        // 3 with limit 20, for example, gives start 40 and selects the users at indices 40 to 59.
        int page = EB != null ? 1 : Convert.ToInt32(Request["page"]);
        int limit = EB != null ? userids.Count : Convert.ToInt32(Request["limit"]);
        int start = (page - 1) * limit;

        #region 课记录中所有用户ID带分页

        List<int> Student_userids = new List<int>();
        int k = 0;
        foreach (int userid in userids)
        {
            if (k >= start && k < start + limit)
            {
                Student_userids.Add(userid);

            }

            k++;

        }

        #endregion

        // The day window is added to a copy of the filters, so the same user filters restrict the
        // record query. The window ends at 23:59:00.
        Dictionary<string, string> dicWhere2 = new Dictionary<string, string>();
        foreach (KeyValuePair<string, string> kv in dicWhere)
        {
            dicWhere2.Add(kv.Key, kv.Value);
        }
        dicWhere2.Add("start", date.Date.ToString("yyyy-MM-dd") + " 00:00:00");
        dicWhere2.Add("end", date.Date.ToString("yyyy-MM-dd") + " 23:59:00");
        //取当天时间段内的考勤记录，再统一遍历
        List<AttendanceRecords> list_att_records = AttendanceRecordsManager.GetAttendanceRecordList(0, 0, dicWhere2);

        DataTable dt_user = USERManager.GetUserDisplayFieldsByUserIDs(Student_userids);
        List<JsonObject> MyJsonObjectList = new List<JsonObject>();
        // Iterates over all matching users so that the counters include everyone. Only users on
        // the current page get name fields and are added to the output list.
        foreach (int userid in userids)
        {
            JsonObject item = new JsonObject();
            if (Student_userids.Contains(userid))
            {
                item.setAttribute("userid", userid);

                USERINFO user = CacheManager.GetCache_UserInfo(userid);
                DataRow[] drArr = dt_user.Select("UserID=" + userid);
                if (user == null)
                {
                    Logger.Log(Logger.LEVEL.NORMAL, "GetAttendanceStat", "找不到用户" + userid + "的数据。");
                    // A page user missing from the user cache is skipped before classification, so
                    // that user is left out of both the rows and the counters.
                    continue;
                }
                item.setAttribute("name", user.ChineseName + "（" + user.Name + "）");
                #region 获取分期、教学点名称
                string instance = string.Empty;
                string place = string.Empty;
                int fieldID = 4;
                if (drArr.Length > 0)
                {
                    string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
                    instance = GROUPUSERManager.GetGroupNames(groupids, true);
                    place = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
                }
                item.setAttribute("instance", instance);
                item.setAttribute("place", place);
                #endregion
            }


            string status = string.Empty;
            DateTime? begintime = null;
            DateTime? endtime = null;
            double dutyhour = 0;
            // Narrows the day's records to this user, again bounding them to the selected date.
            List<AttendanceRecords> list_user_records = list_att_records.FindAll(r => r.UserID == userid && r.Created >= date.Date && r.Created < date.Date.AddDays(1));
            dutyhour = StatDutyHour(list_user_records, out status, out begintime, out endtime);

            // Counter rules: invalid adds to invalid. On-duty-only adds to onduty. Missing the
            // on-duty punch adds to offduty and invalid. Reached target adds to onduty, offduty
            // and finished. Below target adds to onduty and offduty. No punch adds to noduty. An
            // empty status adds to no counter.
            if ("无效打卡".Equals(status))
            {
                invalid_duty_count++;
                status = "<span style='color:#ff5722;'>" + status + "</span>";
            }
            else if ("上班打卡".Equals(status))
            {
                onduty_count++;
                //已上班打卡，若该日期已过去，则视为缺下班卡
                if (DateTime.Now.Date > date.Date)
                {
                    status = "<span style='color:#ff5722;'>缺下班卡</span>";
                }
            }
            else if ("缺上班卡".Equals(status))
            {
                offduty_count++;
                invalid_duty_count++;
                status = "<span style='color:#ff5722;'>" + status + "</span>";
            }
            else if ("已达标".Equals(status))
            {
                status = "<span style='color:#1e9fff;'>" + status + "</span>";
                onduty_count++;
                offduty_count++;
                finished_count++;
            }
            else if ("未达标".Equals(status))
            {
                status = "<span style='color:#ffb800;'>" + status + "</span>";
                onduty_count++;
                offduty_count++;
            }
            else if ("未打卡".Equals(status))
            {
                status = "<span style='color:#c2c2c2;'>" + status + "</span>";
                noduty_count++;
            }
            // Status values carry inline HTML colour spans, which pass into the JSON and the
            // export cells as they are.
            item.setAttribute("duty_hour", dutyhour);
            item.setAttribute("status", status);
            if (begintime.HasValue)
            {
                item.setAttribute("begintime", begintime.Value.ToString("yyyy-MM-dd HH:mm"));
            }
            if (endtime.HasValue)
            {
                item.setAttribute("endtime", endtime.Value.ToString("yyyy-MM-dd HH:mm"));
            }
            if (Student_userids.Contains(userid))
            {
                MyJsonObjectList.Add(item);
            }
        }
        if (EB != null)
        {
            foreach (JsonObject item in MyJsonObjectList)
            {
                EB.InsertRow(item["name"], item["instance"], item["place"], item["duty_hour"], item["status"], item["begintime"], item["endtime"]);
            }
            return;
        }
        JsonObject MyJsonObject = new JsonObject();
        MyJsonObject.setAttribute("code", 0);
        // count is the number of matching users, which the pager uses, while data holds only the
        // current page.
        MyJsonObject.setAttribute("count", userids.Count);
        MyJsonObject.setAttribute("data", MyJsonObjectList);
        //显示汇总数据
        MyJsonObject.setAttribute("total_student_count", total_student_count);
        MyJsonObject.setAttribute("total_finished_count", finished_count);
        MyJsonObject.setAttribute("total_onduty_count", onduty_count);
        MyJsonObject.setAttribute("total_offduty_count", offduty_count);
        MyJsonObject.setAttribute("total_invalid_count", invalid_duty_count);
        MyJsonObject.setAttribute("total_noduty_count", noduty_count);

        Response.Write(MyJsonObject.ToString());
    }
    /// <summary>
    /// 根据用户某天的上下班时间，计算工作小时数
    /// </summary>
    /// <param name="list_user_records">用户某天的考勤记录</param>
    /// <param name="status">出勤状态【无效打卡|上班打卡|缺上班卡|已达标|未达标|未打卡】</param>
    /// <param name="onDutyTime">上班打卡时间</param>
    /// <param name="offDutyTime">下班打卡时间</param>
    /// <returns></returns>
    private double StatDutyHour(List<AttendanceRecords> list_user_records, out string status, out DateTime? onDutyTime, out DateTime? offDutyTime)
    {
        // The out values start empty or null, so an empty record list returns 0 hours with status
        // 未打卡.
        status = string.Empty;
        onDutyTime = null;
        offDutyTime = null;
        double dutyTime = 0.0;
        if (list_user_records.Count > 0)
        {
            DateTime? firstTime = null;
            DateTime? lastTime = null;
            //flag不正常
            bool onduty = false;
            bool offduty = false;
            bool invalid = false;


            foreach (AttendanceRecords record in list_user_records)
            {
                // Flag 0 records only set the invalid marker and are skipped. Records with any
                // other flag, including -1, are used for the times.
                if (record.Flag == 0)
                {
                    invalid = true;
                    continue;
                }
                #region 第一次与最后一次打卡
                if (firstTime == null)
                {
                    firstTime = record.Created;
                }
                else
                {
                    if (record.Created < firstTime)
                    {
                        firstTime = record.Created;
                    }
                }

                if (lastTime == null)
                {
                    lastTime = record.Created;
                }
                else
                {
                    if (record.Created > lastTime)
                    {
                        lastTime = record.Created;
                    }
                }
                #endregion
                #region 第一次上班打卡
                // The test asks whether the literal 上班 ends with record.Type, so it is true when
                // Type is 上班, when Type is just 班, and when Type is empty. A record with an empty
                // Type therefore counts as both on-duty and off-duty.
                if ("上班".EndsWith(record.Type))
                {
                    if (onDutyTime == null)
                    {
                        onDutyTime = record.Created;
                    }
                    else
                    {
                        if (record.Created < onDutyTime)
                        {
                            onDutyTime = record.Created;
                        }
                    }
                }
                #endregion
                #region 最后一次下班打卡
                // Same reversed suffix test against 下班. The latest matching punch becomes the
                // off-duty time.
                if ("下班".EndsWith(record.Type))
                {
                    if (offDutyTime == null)
                    {
                        offDutyTime = record.Created;
                    }
                    else
                    {
                        if (record.Created > offDutyTime)
                        {
                            offDutyTime = record.Created;
                        }
                    }
                }
                #endregion
            }
            if (onDutyTime != null)
            {
                onduty = true;
                if (offDutyTime != null)
                {
                    offduty = true;
                    // Hours are computed only when the off-duty punch is later than the on-duty
                    // punch. Otherwise the day is marked invalid and stays at 0 hours.
                    if (offDutyTime > onDutyTime)
                    {
                        TimeSpan ts = (offDutyTime.Value - onDutyTime.Value);
                        dutyTime = ts.TotalHours;
                    }
                    else
                    {
                        status = "无效打卡";
                        invalid = true;
                    }
                }
                else
                {
                    // 缺下班打卡  
                }
            }
            else
            {
                // 缺上班打卡    
            }

            #region 打卡失败优先设置为无效考勤
            // Flags are recomputed from the times. When only one side is present, the status names
            // the missing punch. When neither side is present, the status is 无效打卡 only if some
            // record had Flag 0, and is otherwise left empty.
            onduty = onDutyTime == null ? false : true;
            offduty = offDutyTime == null ? false : true;
            if (!onduty && !offduty)
            {
                if (invalid)
                {
                    status = "无效打卡";
                }
            }
            else if (!onduty && offduty)
            {
                status = "缺上班卡";
            }
            else if (onduty && !offduty)
            {
                status = "上班打卡";
            }
            #endregion
        }
        else
        {
            status = "未打卡";
        }
        double v_MaxDutyHour = Convert.ToDouble(
            ConfigManager.GetNumber(
                "Attendance_MaxDutyHour",
                8));
        // A positive span overrides the status. Spans strictly above the maximum are capped and
        // marked 已达标. For example, 08:00 to 16:30 is 8.5 hours, which becomes 8 and 已达标. Exactly
        // 8.0 or less becomes 未达标. The monthly views count a stored 8.0 as finished because they
        // compare with >=.
        if (dutyTime > v_MaxDutyHour)
        {
            dutyTime = v_MaxDutyHour;
            status = "已达标";
        }
        else if (dutyTime > 0)
        {
            status = "未达标";
        }
        // Rounding happens after the cap, so a capped value is exactly the maximum.
        dutyTime = Math.Round(dutyTime, 1);
        return dutyTime;
    }
    /// <summary>
    /// Month grid: on page 1 (and for page values below 1) the filtered AttendanceStat rows are
    /// loaded and cached in session. On later pages the cached table is reused, which ignores the
    /// filters built here. Each returned row has fields day1 to dayN, the finished days and the
    /// total hours.
    /// </summary>
    private void GetAttendanceStat(DateTime start, DateTime end)
    {
        #region 不再使用配置的打卡时间，而规定每天达标时长为8小时
        double v_MaxDutyHour = Convert.ToDouble(
               ConfigManager.GetNumber(
                   "Attendance_MaxDutyHour",
                   8));

        #endregion




        Dictionary<string, string> dicWhere = new Dictionary<string, string>();

        //Form里面是原本查询时的条件
        string yearid = Request.Form["yearid"];
        string instanceid = Request.Form["instanceid"];
        string placeids = Request.Form["placeid"];

        int branch_groupid = LoginChecker.GetBranchGroupID();
        if (branch_groupid > 0)
        {
            dicWhere.Add("BranchGroupID", branch_groupid.ToString());
        }
        string adminGroupids = string.Empty;
        if (!string.IsNullOrEmpty(instanceid))
        {
            if (Convert.ToInt32(instanceid) > 0)
            {
                adminGroupids = instanceid;
            }
        }
        else if (!string.IsNullOrEmpty(yearid))
        {
            if (Convert.ToInt32(yearid) > 0)
            {
                List<int> groupids = GROUPINFOManager.GetGroupIDsByParentID(Convert.ToInt32(yearid));
                adminGroupids = Util.Join(groupids);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_AdminGroupIDs))
            {
                adminGroupids = Filter_AdminGroupIDs;
            }
        }
        if (!string.IsNullOrEmpty(adminGroupids))
        {
            dicWhere.Add("AdminGroupIDs", adminGroupids);
        }
        string placeNames = string.Empty;
        if (!string.IsNullOrEmpty(placeids))
        {
            if (Convert.ToInt32(placeids) > 0)
            {
                List<AttendancePlace> places = AttendancePlaceManager.GetAttendancePlaceList();
                AttendancePlace place = places.Find(p1 => p1.PlaceID == Convert.ToInt32(placeids));

                placeNames = "'" + place.Name + "'";
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_Places))
            {
                placeNames = Filter_Places;
            }
        }
        if (!string.IsNullOrEmpty(placeNames))
        {
            dicWhere.Add("multifield_4", placeNames);
        }

        // The month range is added after the user filters. Only AttendanceStat rows within it
        // reach the grid.
        dicWhere.Add("begintime", start.ToString("yyyy-MM-dd HH:mm:ss"));
        dicWhere.Add("endtime", end.ToString("yyyy-MM-dd HH:mm:ss"));


        //查询【姓名或登录名】
        string name = Request.Form["name"];
        if (!string.IsNullOrEmpty(name))
        {
            dicWhere.Add("userNameOrTrueName", name);
        }

        int page = Convert.ToInt32(Request["page"]);
        int limit = Convert.ToInt32(Request["limit"]);
        int start2 = (page - 1) * limit;
        DataTable dt = new DataTable();
        if (page > 1)
        {
            dt = Session["AttendanceStat_Month"] as DataTable;
        }
        else
        {
            dt = AttendanceStatManager.GetAttendanceStat(dicWhere);
            // The cache is also the source for ExportAttendanceStat, so an export reflects the
            // last page-1 query.
            Session["AttendanceStat_Month"] = dt;
        }

        // Only users with at least one stat row in the month appear, sorted ascending by ID so
        // that paging is stable across requests.
        List<int> userids2 = new List<int>();

        foreach (DataRow item in dt.Rows)
        {
            int userid2 = Convert.ToInt32(item["UserID"]);
            if (!userids2.Contains(userid2))
            {
                userids2.Add(userid2);
            }
        }
        userids2.Sort();
        List<int> Student_userids = new List<int>();

        #region 课记录中所有用户ID带分页
        // Takes at most limit users starting at start2, and stops at the end of the list. For
        // example, with 45 users, page 3 and limit 20, users 40 to 44 are returned.
        for (int i = start2; i < start2 + limit; i++)
        {
            if (i < userids2.Count)
            {
                int userid = userids2[i];
                Student_userids.Add(userid);
            }
            else
            {
                break;
            }
        }

        #endregion



        //考勤详细
        List<JsonObject> MyJsonObjectList = new List<JsonObject>();
        DataTable dt_user = USERManager.GetUserDisplayFieldsByUserIDs(Student_userids);
        foreach (int userid in Student_userids)
        {
            JsonObject item = new JsonObject();
            item.setAttribute("userid", userid);

            USERINFO user = CacheManager.GetCache_UserInfo(userid);

            DataRow[] drArr = dt_user.Select("UserID=" + userid);
            if (user == null)
            {
                Logger.Log(Logger.LEVEL.NORMAL, "GetAttendanceStat", "找不到用户" + userid + "的数据。");
                continue;
            }
            item.setAttribute("name", user.ChineseName + "（" + user.Name + "）");
            string instance = string.Empty;
            string place = string.Empty;
            int fieldID = 4;
            if (drArr.Length > 0)
            {
                string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
                instance = GROUPUSERManager.GetGroupNames(groupids, true);
                place = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
            }
            item.setAttribute("instance", instance);
            item.setAttribute("place", place);


            // k counts from 1, so the key "day" + k matches the day of the month for a range that
            // starts on day 1.
            DateTime datenow = start;
            int k = 0;
            int finish_days = 0;
            double total = 0;
            for (; datenow < end; datenow = datenow.AddDays(1))
            {
                k++;
                double dutyTime = 0;
                DataRow[] statRows = dt.Select("UserID=" + userid + " and [AttendanceDate]='" + datenow.ToString("yyyy-MM-dd") + "'");
                if (statRows.Length > 0)
                {
                    dutyTime = Convert.ToDouble(statRows[0]["DutyHour"]);
                    // Same >= threshold as the monthly export, so the screen and the spreadsheet
                    // agree on finished days.
                    if (dutyTime >= v_MaxDutyHour)
                    {
                        finish_days++;
                    }
                    total += dutyTime;
                    item.setAttribute("day" + k, dutyTime);
                }
                else
                {
                    item.setAttribute("day" + k, "");
                }
            }
            item.setAttribute("finish_days", finish_days);
            item.setAttribute("total", total);
            MyJsonObjectList.Add(item);
        }
        JsonObject MyJsonObject = new JsonObject();
        MyJsonObject.setAttribute("code", 0);
        // count is the number of distinct users in the cached table, which the pager uses.
        MyJsonObject.setAttribute("count", userids2.Count);
        MyJsonObject.setAttribute("data", MyJsonObjectList);

        Response.Write(MyJsonObject.ToString());
    }
    /// <summary>
    /// Month grid built from a hand-assembled SQL query, with no paging. Its where fragment is
    /// stored in session under AttendanceStat_SQLWhere, where ExportAttendanceStat_v0 reads it.
    /// </summary>
    private void GetAttendanceStatV1(DateTime start, DateTime end)
    {
        //Form里面是原本查询时的条件
        string name = Request.Form["name"];
        Dictionary<string, string> dicWhere = new Dictionary<string, string>();
        dicWhere.Add("begintime", start.ToString("yyyy-MM-dd HH:mm:ss"));
        dicWhere.Add("endtime", end.ToString("yyyy-MM-dd HH:mm:ss"));
        //FieldID=4是教学地点，将来如果有变化，此处也需要修改
        int fieldID = 4;
        string sql = "select a.[UserID],[AttendanceDate],[AttendanceType],[StartTime],[EndTime],[DutyHour],[TotalLate],[TotalDeparture],a.[CreateID] from  AttendanceStat a inner join userinfo u on a.userid=u.userid " +
            "left join userdetails ud on ud.userid=u.userid and ud.fieldid=" + fieldID + " where 1=1";
        // The date bounds are bound as parameters. The clauses below are concatenated into the
        // text.
        string sqlWhere = " and [AttendanceDate] between @begintime and @endtime ";
        if (!string.IsNullOrEmpty(name))
        {
            // Single quotes in the search text are doubled before it is placed inside the LIKE
            // literals.
            string safeName = name.Replace("'", "''");
            sqlWhere = sqlWhere + " and (u.name like '%" + safeName + "%' or u.chinesename like '%" + safeName + "%')";
        }
        IDBHelper db = DBUtil.GetInstance();
        DataTable dt = new DataTable();
        List<DbParameter> list_param = new List<DbParameter>();
        list_param.Add(db.MakeInParam("begintime", start));
        list_param.Add(db.MakeInParam("endtime", end));
        string yearid = Request.Form["yearid"];
        string instanceid = Request.Form["instanceid"];
        string placeids = Request.Form["placeid"];


        if (!string.IsNullOrEmpty(instanceid))
        {
            if (Convert.ToInt32(instanceid) > 0)
            {
                // An instance filter becomes a groupuser membership subquery. A year expands to
                // its child groups, and the session default is used only when the request gives
                // neither.
                sqlWhere += " and u.userid in (select userid from groupuser where groupid =" + Convert.ToInt32(instanceid) + ")";
            }
        }
        else if (!string.IsNullOrEmpty(yearid))
        {
            if (Convert.ToInt32(yearid) > 0)
            {
                List<int> groupids = GROUPINFOManager.GetGroupIDsByParentID(Convert.ToInt32(yearid));
                sqlWhere += " and u.userid in (select userid from groupuser where groupid in (" + Util.Join(groupids) + "))";
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_AdminGroupIDs))
            {
                sqlWhere += " and u.userid in (select userid from groupuser where groupid in(" + Filter_AdminGroupIDs + ")) ";
            }
        }

        if (!string.IsNullOrEmpty(placeids))
        {
            if (Convert.ToInt32(placeids) > 0)
            {
                List<AttendancePlace> places = AttendancePlaceManager.GetAttendancePlaceList();
                AttendancePlace place = places.Find(p1 => p1.PlaceID == Convert.ToInt32(placeids));

                // A single place matches the userdetails value for field 4 exactly. The session
                // default uses an IN list of quoted names.
                sqlWhere += " and ud.value='" + place.Name + "'";
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_Places))
            {
                sqlWhere += " and ud.value in  (" + Filter_Places + ")";
            }
        }
        // The fragment is stored before the query runs, so an export reuses these exact clauses.
        Session["AttendanceStat_SQLWhere"] = sqlWhere;
        sql += sqlWhere;
        db.Fill(dt, sql, list_param.ToArray());

        List<int> userids = new List<int>();
        foreach (DataRow item in dt.Rows)
        {
            int userid = Convert.ToInt32(item["UserID"]);
            if (!userids.Contains(userid))
            {
                userids.Add(userid);
            }
        }

        List<JsonObject> MyJsonObjectList = new List<JsonObject>();
        DataTable dt_user = USERManager.GetUserDisplayFieldsByUserIDs(userids);
        foreach (int userid in userids)
        {
            JsonObject item = new JsonObject();
            item.setAttribute("userid", userid);

            USERINFO user = CacheManager.GetCache_UserInfo(userid);

            DataRow[] drArr = dt_user.Select("UserID=" + userid);
            if (user == null)
            {
                Logger.Log(Logger.LEVEL.NORMAL, "GetAttendanceStat", "找不到用户" + userid + "的数据。");
                continue;
            }
            item.setAttribute("name", user.ChineseName + "（" + user.Name + "）");
            string instance = string.Empty;
            string place = string.Empty;
            if (drArr.Length > 0)
            {
                string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
                instance = GROUPUSERManager.GetGroupNames(groupids, true);
                place = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
            }
            item.setAttribute("instance", instance);
            item.setAttribute("place", place);

            DateTime datenow = start;
            int k = 0;
            double total = 0;
            for (; datenow < end; datenow = datenow.AddDays(1))
            {
                k++;
                double dutyTime = 0;
                DataRow[] statRows = dt.Select("UserID=" + userid + " and [AttendanceDate]='" + datenow.ToString("yyyy-MM-dd") + "'");
                if (statRows.Length > 0)
                {
                    dutyTime = Convert.ToDouble(statRows[0]["DutyHour"]);
                    total += dutyTime;
                    item.setAttribute("day" + k, dutyTime);
                }
                else
                {
                    item.setAttribute("day" + k, "");
                }
            }
            item.setAttribute("total", total);
            MyJsonObjectList.Add(item);
        }
        JsonObject MyJsonObject = new JsonObject();
        MyJsonObject.setAttribute("code", 0);
        // count equals the rows in this response, because every matching user is returned at once.
        MyJsonObject.setAttribute("count", MyJsonObjectList.Count);
        MyJsonObject.setAttribute("data", MyJsonObjectList);

        Response.Write(MyJsonObject.ToString());
    }
    /// <summary>
    /// Writes a fixed payload of four rows. Days 1 to 31 hold 6.3, days 5 and 6 are blank, and the
    /// total is 163.6. The payload count is 0. The month parameter is read but does not change the
    /// output.
    /// </summary>
    private void GetAttendanceStat_DEMO()
    {
        string month = "202309";
        month = Request["month"];

        int count = 0;

        List<JsonObject> MyJsonObjectList = new List<JsonObject>();

        //demo

        JsonObject demoRow = new JsonObject();
        demoRow.setAttribute("name", "s0006[张三]");
        demoRow.setAttribute("total", 163.6);
        for (int i = 1; i <= 31; i++)
        {
            demoRow.setAttribute("day" + i, "6.3");
            if (i == 5 || i == 6)
            {
                demoRow.setAttribute("day" + i, "");
            }
        }
        MyJsonObjectList.Add(demoRow);

        demoRow = new JsonObject();
        demoRow.setAttribute("name", "s0007[张三]");
        demoRow.setAttribute("total", 163.6);
        for (int i = 1; i <= 31; i++)
        {
            demoRow.setAttribute("day" + i, "6.3");
            if (i == 5 || i == 6)
            {
                demoRow.setAttribute("day" + i, "");
            }
        }
        MyJsonObjectList.Add(demoRow);
        demoRow = new JsonObject();
        demoRow.setAttribute("name", "s0008[张三]");
        demoRow.setAttribute("total", 163.6);
        for (int i = 1; i <= 31; i++)
        {
            demoRow.setAttribute("day" + i, "6.3");
            if (i == 5 || i == 6)
            {
                demoRow.setAttribute("day" + i, "");
            }
        }
        MyJsonObjectList.Add(demoRow);

        demoRow = new JsonObject();
        demoRow.setAttribute("name", "s0009[张三]");
        demoRow.setAttribute("total", 163.6);
        for (int i = 1; i <= 31; i++)
        {
            demoRow.setAttribute("day" + i, "6.3");
            if (i == 5 || i == 6)
            {
                demoRow.setAttribute("day" + i, "");
            }
        }
        MyJsonObjectList.Add(demoRow);


        //demo
        JsonObject MyJsonObject = new JsonObject();
        MyJsonObject.setAttribute("success", true);
        MyJsonObject.setAttribute("code", 0);
        MyJsonObject.setAttribute("count", count);
        MyJsonObject.setAttribute("data", MyJsonObjectList);

        Response.Write(MyJsonObject.ToString());
    }
    private void GetAttendanceList()
    {
        IDBHelper db = DBUtil.GetInstance();
        DataTable dt = new DataTable();
        // When no page parameter is sent, the first 50 records are returned. Otherwise, for
        // example, page 2 with limit 30 gives begin 30.
        int rows = 50;
        int begin = 0;
        if (!string.IsNullOrEmpty(Request["page"]))
        {
            rows = Convert.ToInt32(Request["limit"]);
            begin = (Convert.ToInt32(Request["page"]) - 1) * rows;
        }

        Dictionary<string, string> dicWhere = new Dictionary<string, string>();
        //Form里面是原本查询时的条件
        string startdate = Request["startdate"];
        string enddate = Request["enddate"];
        string name = Request["name"];

        if (!string.IsNullOrEmpty(startdate))
        {
            DateTime dt_start = Convert.ToDateTime(startdate);
            dicWhere.Add("begin", dt_start.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        if (!string.IsNullOrEmpty(enddate))
        {
            // The end date is extended to 23:59:59 so that punches throughout the last day are
            // included.
            DateTime dt_end = Convert.ToDateTime(enddate + " 23:59:59");
            dicWhere.Add("end", dt_end.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        if (!string.IsNullOrEmpty(name))
        {
            dicWhere.Add("userNameOrTrueName", name);
        }

        string yearid = Request["yearid"];
        string instanceid = Request["instanceid"];
        string placeids = Request["placeid"];

        // Same instance, year, session-default precedence as the other list handlers. The chosen
        // group filter is stored under the AdminGroupIDs key.
        if (!string.IsNullOrEmpty(instanceid))
        {
            if (Convert.ToInt32(instanceid) > 0)
            {
                dicWhere.Add("AdminGroupIDs", instanceid);
            }
        }
        else if (!string.IsNullOrEmpty(yearid))
        {
            if (Convert.ToInt32(yearid) > 0)
            {
                List<int> groupids = GROUPINFOManager.GetGroupIDsByParentID(Convert.ToInt32(yearid));
                dicWhere.Add("AdminGroupIDs", Util.Join(groupids));
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_AdminGroupIDs))
            {
                dicWhere.Add("AdminGroupIDs", Filter_AdminGroupIDs);
            }
        }

        if (!string.IsNullOrEmpty(placeids))
        {
            if (Convert.ToInt32(placeids) > 0)
            {
                List<AttendancePlace> places = AttendancePlaceManager.GetAttendancePlaceList();
                AttendancePlace place = places.Find(p1 => p1.PlaceID == Convert.ToInt32(placeids));

                dicWhere.Add("multifield_4", "'" + place.Name + "'");
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(Filter_Places))
            {
                dicWhere.Add("multifield_4", Filter_Places);
            }
        }

        // The filters are stored in session so that ExportAttendanceRecord exports the same set.
        Session["AttendanceQuery_DicWhere"] = dicWhere;

        // All matching records are loaded, then paged in memory by position in the returned order.
        List<AttendanceRecords> list_att_records = AttendanceRecordsManager.GetAttendanceRecordList(0, 0, dicWhere);


        List<int> userids = new List<int>();
        foreach (AttendanceRecords record in list_att_records)
        {
            if (!userids.Contains(record.UserID))
            {
                userids.Add(record.UserID);
            }
        }

        DataTable dt_user = USERManager.GetUserDisplayFieldsByUserIDs(userids);
        List<JsonObject> MyJsonObjectList = new List<JsonObject>();
        #region 课记录中所有用户ID带分页

        int kk = 0;
        foreach (AttendanceRecords record in list_att_records)
        {
            #region 当前行属于每页显示的行数区间之内时，添加到结果中
            // Only records whose index falls in [begin, begin + rows) are converted to JSON, but
            // the loop walks the full list.
            if (kk >= begin && kk < begin + rows)
            {
                #region 添加相关信息得到JsonObject对象
                JsonObject MyJsonObject = new JsonObject();
                MyJsonObject.setAttribute("created", record.Created.ToString("yyyy-MM-dd HH:mm:ss"));
                USERINFO user = CacheManager.GetCache_UserInfo(record.UserID);


                string name2 = "";
                if (user != null)
                {
                    name2 = user.ChineseName + "（" + user.Name + "）";
                }
                else
                {
                    name2 = "用户" + record.UserID;
                }

                MyJsonObject.setAttribute("name", name2);
                DataRow[] drArr = dt_user.Select("UserID=" + record.UserID);
                string groupnames = string.Empty;
                string placeName = string.Empty;
                int fieldID = 4;
                if (drArr.Length > 0)
                {
                    string groupids = DBUtil.DB2Value(drArr[0]["groupIDs"], "").ToString();
                    groupnames = GROUPUSERManager.GetGroupNames(groupids, true);
                    placeName = DBUtil.DB2Value(drArr[0]["field_" + fieldID], "").ToString();
                }
                MyJsonObject.setAttribute("instance", groupnames);
                MyJsonObject.setAttribute("place", placeName);

                if (record.Flag == 1)
                {
                    MyJsonObject.setAttribute("result", "<span style='color:green'>打卡成功</span>");
                }
                else if (record.Flag == -1)
                {
                    MyJsonObject.setAttribute("result", "<span style='color:gray'>打卡失效</span>");
                }
                else
                {
                    MyJsonObject.setAttribute("result", "<span style='color:red'>打卡无效</span>");
                }
                MyJsonObject.setAttribute("description", record.Info);
                #endregion

                MyJsonObjectList.Add(MyJsonObject);
            }
            #endregion
            kk++;
        }


        #endregion
        int klastdays = 0;


        JsonObject MyJsonObject2 = new JsonObject();
        MyJsonObject2.setAttribute("success", true);
        MyJsonObject2.setAttribute("code", 0);
        // count is the total number of matching records, which the pager uses.
        MyJsonObject2.setAttribute("count", list_att_records.Count);

        // The population total applies only the group and place filters, ignoring the date and
        // name filters. total_count is everyone in scope, while attendance_count is the distinct
        // users who have matching records.
        Dictionary<string, string> dic_query = new Dictionary<string, string>();

        if (dicWhere.ContainsKey("AdminGroupIDs"))
        {
            dic_query.Add("AdminGroupIDs", dicWhere["AdminGroupIDs"]);
        }
        if (dicWhere.ContainsKey("multifield_4"))
        {
            dic_query.Add("multifield_4", dicWhere["multifield_4"]);
        }

        List<int> totalUserIDs = USERManager.SearchUserIDs(dic_query);
        int total_stu = totalUserIDs.Count;
        int attendance_stu = userids.Count;
        MyJsonObject2.setAttribute("total_count", total_stu);
        MyJsonObject2.setAttribute("attendance_count", attendance_stu);

        MyJsonObject2.setAttribute("data", MyJsonObjectList);

        Response.Write(MyJsonObject2.ToString());
    }
    /// <summary>
    /// Reverse-geocodes a point through the map web service and returns the raw JSON text. The
    /// longitude is first passed through TranslatePosition, and the request then sends the original
    /// latitude with the translated longitude, in latitude,longitude order.
    /// </summary>
    private string GetLocationInfo(double longitude, double latitude)
    {
        double[] xy = TranslatePosition(longitude, latitude);
        string hostName = "https://apis.map.qq.com";
        string uri = "/ws/geocoder/v1/?";
        string key = "YOUR_MAP_API_KEY";
        string SECRET_KEY = "YOUR_MAP_API_SECRET_KEY";
        string location = latitude + "," + xy[0];
        // The parameter order here must stay as it is, because the signature is an MD5 hash over
        // the path, this exact query text and the secret.
        string middle_param = "get_poi=0" + "&key=" + key + "&location=" + location;
        //计算签名
        string sig = Util.GetMD5Hash(uri + middle_param + SECRET_KEY);
        string URL = hostName + uri + middle_param + "&sig=" + sig;
        string json = HttpUtil.Get(URL);

        return json;
    }

    /// <summary>
    /// Asks the map service to convert one latitude,longitude pair and reads lng from the first
    /// element of the returned locations array. Only the longitude comes from the service;
    /// position[1] is the input latitude unchanged, and position[0] is the converted longitude.
    /// </summary>
    private double[] TranslatePosition(double longitude, double latitude)
    {
        string hostName = "https://apis.map.qq.com";
        string uri = "/ws/coord/v1/translate?";
        string key = "YOUR_MAP_API_KEY";
        string SECRET_KEY = "YOUR_MAP_API_SECRET_KEY";
        string location = latitude + "," + longitude;
        string middle_param = "key=" + key + "&locations=" + location + "&type=1";
        //计算签名
        string sig = Util.GetMD5Hash(uri + middle_param + SECRET_KEY);
        string URL = hostName + uri + middle_param + "&sig=" + sig;
        string json = HttpUtil.Get(URL);
        JsonObject jsonObj = JsonTextParser.ParseText(json) as JsonObject;
        JsonArray locations = jsonObj.getAttribute("locations") as JsonArray;
        // Only the first converted location is read, because a single pair is sent.
        JsonObject JSON_obj = locations.Items[0] as JsonObject;
        double[] position = new double[2];
        position[1] = latitude;
        position[0] = Convert.ToDouble(JSON_obj.getAttribute("lng"));
        return position;
    }

}
