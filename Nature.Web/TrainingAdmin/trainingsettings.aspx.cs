/*
 * Answers JSON requests from a training administration page. Page_Load checks the login timeout,
 * reads the "action" parameter and sends the request to one handler, which writes a JSON reply.
 * Training years and instances are group records of type "training-year" and "training-instance":
 * a year's ParentGroupID is a branch group, and an instance's ParentGroupID is a year. These
 * records are read from CacheManager's group cache, written through GROUPINFOManager, and the
 * cache is dropped after each write so the next read reloads it. Per-object administrators live in
 * UserAdminObjects, keyed by user, object ID and category ("year", "instance" or "place"). The
 * list handlers narrow their output to the current user's rows from LoginChecker.GetAdminObjects.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Nature.Common;
using Nature.Model;
using Nature.BLL;
using System.Collections.Generic;
using Nature.Common.Json;

public partial class TrainingAdmin_trainingsettings : System.Web.UI.Page
{
    /// <summary>
    /// Does nothing unless CheckUser.checkUserTimeOut returns true. An unknown or missing action
    /// also writes no reply. Exceptions from any handler that are not caught inside it end up in
    /// the catch below.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            if (CheckUser.checkUserTimeOut())
            {
                string action = Request["action"];
                if ("GetInstance".Equals(action))
                {
                    // A year of 0 tells GetInstance to skip the parent-year filter, so instances
                    // of every year are considered.
                    int year = 0;
                    string yr = Request["year"];
                    if (!string.IsNullOrEmpty(yr))
                    {
                        // A non-numeric value makes Convert.ToInt32 throw FormatException, which
                        // is answered by the catch block with code 1.
                        year = Convert.ToInt32(yr);
                    }
                    GetInstance(year);
                }
                else if ("GetYear".Equals(action))
                {
                    int categoryid = 0;
                    string c = Request["category"];                    
                    if (!string.IsNullOrEmpty(c))
                    {
                        categoryid = Convert.ToInt32(c);
                    }
                    else
                    {
                        // With no category given, the login's branch group is used instead; a
                        // result of 0 makes GetYear list years of every category.
                        categoryid = LoginChecker.GetBranchGroupID();
                    }
                    GetYear(categoryid);
                }
                else if ("GetCategory".Equals(action))
                {
                    GetCategory();
                }
                else if ("GetPlace".Equals(action))
                {
                    GetPlace();
                }
                else if ("SaveYear".Equals(action))
                {
                    SaveYear();
                }
                else if ("SaveInstance".Equals(action))
                {
                    SaveInstance();
                }
                else if ("DeleteYear".Equals(action))
                {
                    DeleteYear();
                }
                else if ("DeleteInstance".Equals(action))
                {
                    DeleteInstance();
                }
                else if ("SavePlace".Equals(action))
                {
                    SavePlace();
                }
                else if ("DeletePlace".Equals(action))
                {
                    DeletePlace();
                }
                else if ("SaveAttendanceHour".Equals(action))
                {
                    SaveAttendanceHour();
                }
                else if ("GetAdminUsers".Equals(action))
                {
                    GetAdminUsers();
                }
                else if ("GetAddAdminUsers".Equals(action))
                {
                    GetAddAdminUsers();
                }
                else if ("AddAdminUser".Equals(action))
                {
                    AddAdminUser();
                }
                else if ("DelAdminUser".Equals(action))
                {
                    DelAdminUser();
                }
            }
        }
        catch (Exception ex)
        {
            // The generic failure reply: success false, code 1 and the exception text. The full
            // stack trace goes only to the log.
            JsonObject json = new JsonObject();
            json.setAttribute("success", false);
            json.setAttribute("code", 1);
            json.setAttribute("msg", ex.Message);
            Logger.Log(Logger.LEVEL.ERR, "traingingsettings.aspx", ex.Message + ex.StackTrace);
            Response.Write(json.ToString());
        }
    }
    /// <summary>
    /// Lists the users who could be added as administrators of one object, given by branchid and
    /// category. It passes right ID 84 to GetUSERSByRightID, which excludes users who already
    /// administer that object. A missing branchid gives Convert.ToInt32(null) = 0, so the exclusion
    /// is checked against object 0.
    /// </summary>
    private void GetAddAdminUsers()
    {        
        string objid = Request["branchid"];
        string category = Request["category"];
        Dictionary<string, string> searchParams = new Dictionary<string, string>();
        int branchGroupID = LoginChecker.GetBranchGroupID();
        // The search is limited to the caller's branch group only when that ID is positive; 0
        // means no branch restriction.
        if (branchGroupID > 0)
        {
            searchParams.Add("BranchGroupID", branchGroupID.ToString());
        }
        List<USERINFO> users = this.GetUSERSByRightID(84, Convert.ToInt32(objid), category, searchParams);
        List<JsonObject> jsArray = new List<JsonObject>();
        int pgroupid = 4;
        foreach (USERINFO user in users)
        {
            JsonObject js = new JsonObject();
            js["id"] = user.UserID;
            js["name"] = user.Name;
            js["chinesename"] = user.ChineseName;
            // Group names and details are looked up once per returned user, so the work grows with
            // the number of rows.
            js["group"] = GROUPUSERManager.GetGroupNames(user.UserID);
            Dictionary<int, string> details = Nature.BLL.UserDetailsManager.GetUserDetails(user.UserID);
            string place = string.Empty;
            // The "place" value comes from the detail entry with key 4. It stays an empty string
            // when the user has no such entry.
            if (details.ContainsKey(pgroupid))
            {
                place = details[pgroupid];
            }
            js["place"] = place;
            jsArray.Add(js);
        }
        JsonObject json = new JsonObject();
        json.setAttribute("success", true);
        json.setAttribute("code", 0);
        json.setAttribute("count", jsArray.Count);
        json.setAttribute("data", jsArray);
        Response.Write(json.ToString());
    }
    /// <summary>
    /// 根据权限ID读取具有该权限、且尚未成为指定对象管理员的用户信息
    /// </summary>
    public List<USERINFO> GetUSERSByRightID(int rightID, int objectID,string category,Dictionary<string,string> searchParams)
    {
        // The query is built from three parts: the base select, an optional fragment from the
        // search helper placed before WHERE, and the conditions appended after it.
        string sqlParam1 = string.Empty;
        string sqlparam2 = string.Empty;
        string sql = " select u.UserID,u.Name,u.ChineseName from userinfo u ";
        // A user qualifies when the right is reached either through a directly assigned role or
        // through a role of one of the user's groups. Users already listed in UserAdminObjects for
        // this category and object are removed. @rightid appears twice but is bound by a single
        // parameter.
        sqlParam1 = " and "
        +"( userid in (select userid from userrole ur inner join rolesrights rr1 on ur.RoleID = rr1.RoleID where rr1.rightid = @rightid)"
        +"   or userid in (select userid from groupuser gu inner join grouprole gr on gu.GroupID = gr.GroupID inner join RolesRights rr2 on gr.RoleID = rr2.RoleID where rr2.RightID = @rightid)"
        +" )"
        +"and userid not in (select userid from UserAdminObjects where category=@category and objectid=@objectid) ";

        // The helper returns extra conditions, appended here, and through the out parameter a
        // fragment that goes between the FROM table and WHERE.
        sqlParam1 += Nature.DAL.USERService.GetSQLSearchUserWhere(searchParams, out sqlparam2);

        // "where 1=1" lets every later condition start with "and". The result reads "select ...
        // from userinfo u <fragment> where 1=1 and (...) and userid not in (...) <search
        // conditions>".
        sql += sqlparam2 + " where 1=1 " + sqlParam1;
        Nature.DAL.Util.IDBHelper help = Nature.DAL.Util.DBUtil.GetInstance();
        System.Data.DataTable dtusers = new System.Data.DataTable();
        help.Fill(dtusers, sql,
            help.MakeInParam("rightid", rightID),
            help.MakeInParam("objectid", objectID),
            help.MakeInParam("category", category)
            );
        List<USERINFO> users = new List<USERINFO>();
        foreach (System.Data.DataRow dr in dtusers.Rows)
        {
            USERINFO user = new USERINFO();
            user.UserID = Convert.ToInt32(dr["UserID"]);
            user.Name = dr["Name"].ToString();
            user.ChineseName = dr["ChineseName"].ToString();
            users.Add(user);
        }
        return users;
    }
    /// <summary>
    /// Inserts or updates in one statement. If the user, object and category row already exists,
    /// only its settings are overwritten, so duplicates never create a second row. The method
    /// returns true whenever ExecuteNonQuery does not throw.
    /// </summary>
    public bool InserAdminUser(int adminUserID, int objectID,string category,string settings)
    {
        Nature.DAL.Util.IDBHelper help = Nature.DAL.Util.DBUtil.GetInstance();
        string sql = @"if not exists(select * from UserAdminObjects where userid=@userid and objectid=@objectid and category=@category)
 insert into UserAdminObjects(UserID,ObjectID,category,settings) values(@userid,@objectid,@category,@settings)
else
 update UserAdminObjects set settings=@settings where userid=@userid and objectid=@objectid and category=@category";
        help.ExecuteNonQuery(sql,
            help.MakeInParam("userid", adminUserID),
            help.MakeInParam("objectid", objectID),
            help.MakeInParam("category",category),
            help.MakeInParam("settings",settings)
            );
        return true;
    }
    /// <summary>
    /// Returns the userid, name and chinesename of every administrator of one object in one
    /// category. The list handlers join these names into their "admin" text.
    /// </summary>
    public System.Data.DataTable GetAdminUsers(int _objectid, string category)
    {
        Nature.DAL.Util.IDBHelper help = Nature.DAL.Util.DBUtil.GetInstance();
        System.Data.DataTable dtusers = new System.Data.DataTable();

        string sql = "select u.userid,u.name,u.chinesename from UserAdminObjects uao inner join userinfo u on uao.userid=u.userid where category=@category and objectid=@objectid";
        help.Fill(dtusers, sql,
            help.MakeInParam("objectid", _objectid),
             help.MakeInParam("category", category)
            );
        return dtusers;
    }
    /// <summary>
    /// Writes no reply at all when objectid is missing or empty. A non-numeric objectid throws and
    /// is answered by Page_Load's catch.
    /// </summary>
    private void GetAdminUsers()
    {
        string _objectid = Request["objectid"];
        string category = Request["category"];
        if (!string.IsNullOrEmpty(_objectid))
        {
            List<JsonObject> jsArray = new List<JsonObject>();

            DataTable dtusers = this.GetAdminUsers(Convert.ToInt32(_objectid), category);
            foreach (DataRow dr in dtusers.Rows)
            {
                JsonObject js = new JsonObject();
                js["id"] = Convert.ToInt32(dr["UserID"]);
                js["name"] = Convert.ToString(dr["name"]);
                js["chinesename"] = Convert.ToString(dr["chinesename"]);
                jsArray.Add(js);
            }
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("code", 0);
            json.setAttribute("count", jsArray.Count);
            json.setAttribute("data", jsArray);
            Response.Write(json.ToString());
        }

    }
    /// <summary>
    /// Takes a comma-separated list of user IDs and upserts each one with empty settings. Re-adding
    /// an existing administrator therefore clears its settings. An empty entry such as "3,,5"
    /// throws FormatException at the blank entry, after 3 has already been written.
    /// </summary>
    private void AddAdminUser()
    {
        int objectid = Convert.ToInt32(Request["objectid"]);
        string category = Request["category"];
        string userids = Request["userids"];
        string[] ids = userids.Split(',');
        foreach (string id in ids)
        {
            InserAdminUser(Convert.ToInt32(id), objectid, category, "");
        }
        Response.Write(JsonUtil.JSONTRUE);
    }
    /// <summary>
    /// Removes the listed administrators from one object and category. The ID list goes through
    /// DALUtil.CheckIntArray before it is placed in the IN clause. A missing or empty list skips
    /// the delete but still reports success.
    /// </summary>
    private void DelAdminUser()
    {
        int objectid = Convert.ToInt32(Request["objectid"]);
        string category = Request["category"];
        string userids = Request["userids"];

        Nature.DAL.Util.IDBHelper help = Nature.DAL.Util.DBUtil.GetInstance();
        if (!string.IsNullOrEmpty(userids))
        {
            string sql = "delete from UserAdminObjects where category=@category and objectid=@objectid and userid in (" + Nature.DAL.DALUtil.CheckIntArray(userids) + ")";
            help.ExecuteNonQuery(sql,
                help.MakeInParam("objectid", objectid),
                help.MakeInParam("category", category)
            );
        }
        Response.Write(JsonUtil.JSONTRUE);
    }
    /// <summary>
    /// Lists the attendance places. If the current user administers any places, only those are
    /// returned, marked checked true. Otherwise every place is returned, marked checked false.
    /// </summary>
    private void GetPlace()
    {
        DataTable dt = LoginChecker.GetAdminObjects();
        DataRow[] placeRows = dt.Select("category='place'");
        List<int> placeIDs = new List<int>();
        foreach (DataRow dr in placeRows)
        {
            placeIDs.Add(Convert.ToInt32(dr["objectid"]));
        }        
        List<AttendancePlace> apls = AttendancePlaceManager.GetAttendancePlaceList();

        List<JsonObject> jsArray = new List<JsonObject>();
        foreach (AttendancePlace apl in apls)
        {
            JsonObject js = new JsonObject();
            js["id"] = apl.PlaceID;
            js["name"] = apl.Name;
            // Runs one administrator query per place. The names are joined with a trailing comma,
            // as in "A,B,", and the result is an empty string when the place has no
            // administrators.
            DataTable dtadminusers = GetAdminUsers(Convert.ToInt32(apl.PlaceID), "place");
            string adminnames = string.Empty;
            foreach (DataRow dr in dtadminusers.Rows)
            {
                adminnames += dr["chinesename"].ToString() + ",";
            }
            js.setAttribute("admin", adminnames);
            // The position is sent as "latitude,longitude", latitude first, as one string.
            js.setAttribute("position", apl.Latitude.ToString() + "," + apl.Longitude.ToString());
            js.setAttribute("checked", false);
            // The check runs after the JSON object has been built. A place the user does not
            // administer is then skipped with continue and never added.
            if (placeIDs.Count > 0)
            {
                if (placeIDs.Contains(apl.PlaceID))
                {
                    js.setAttribute("checked", true);
                }
                else
                {
                    continue;
                }
            }
            jsArray.Add(js);
        }

        JsonObject json = new JsonObject();
        json["code"] = 0;
        json["data"] = jsArray;

        Response.Write(json.ToString());
    }
    /// <summary>
    /// Lists the groups of type "Branch". When the logged-in user has a positive BranchGroupID,
    /// only that branch is returned. Name checks add client flags: the first marker sets hasChild
    /// and selected, and otherwise the second marker sets hasSub.
    /// </summary>
    private void GetCategory()
    {
        List<GROUPINFO> groups = CacheManager.GetCache_Groups();        
        List<JsonObject> jsArray = new List<JsonObject>();
        int userid = LoginChecker.GetUserID();
        USERINFO user = CacheManager.GetCache_UserInfo(userid);
        int branchGroupID = user.BranchGroupID;
        foreach (GROUPINFO g in groups)
        {
            if ("Branch".Equals(g.Type))
            {
                if (branchGroupID > 0 && g.GroupID != branchGroupID)
                {
                    continue;
                }
                JsonObject js = new JsonObject();
                js.setAttribute("id", g.GroupID);
                js.setAttribute("name", g.Name);
                if (g.Name.Contains("西学中"))
                {
                    js["hasChild"] = true;
                    js["selected"] = true;
                }
                else if (g.Name.Contains("院内"))
                {
                    js["hasSub"] = true;
                }
                jsArray.Add(js);
            }
        }

        JsonObject json = new JsonObject();
        json.setAttribute("code", 0);
        json.setAttribute("data", jsArray);
        Response.Write(json.ToString());
    }
    /// <summary>
    /// Lists training years, filtered by category. A categoryid of 0 means any category. The
    /// visible years are the years the user administers plus the parent year of each instance the
    /// user administers. When that set is empty, every year in the category is shown.
    /// </summary>
    private void GetYear(int categoryid)
    {
        List<GROUPINFO> groups = CacheManager.GetCache_Groups();
        DataTable dt = LoginChecker.GetAdminObjects();
        DataRow[] yearRows = dt.Select("category='year'");
        DataRow[] instanceRows = dt.Select("category='instance'");
        List<int> yearIDs = new List<int>();
        foreach (DataRow dr in yearRows)
        {
            yearIDs.Add(Convert.ToInt32(dr["objectid"]));
        }
        foreach (DataRow dr in instanceRows)
        {
            int instanceid = Convert.ToInt32(dr["objectid"]);
            // An administered instance that is not found in the cached groups adds no parent year.
            GROUPINFO instance = groups.Find(g1 => g1.GroupID == instanceid);
            if (instance != null)
            {
                if (!yearIDs.Contains(instance.ParentGroupID))
                {
                    yearIDs.Add(instance.ParentGroupID);
                }
            }
        }

        List<JsonObject> jsArray = new List<JsonObject>();
        foreach (GROUPINFO g in groups)
        {
            if ("training-year".Equals(g.Type))
            {
                if (categoryid == 0 || g.ParentGroupID == categoryid)
                {
                    // An empty yearIDs list means the user has no year or instance rows, and then
                    // no visibility filter is applied.
                    if (yearIDs.Count > 0)
                    {
                        if (!yearIDs.Contains(g.GroupID))
                            continue;                        
                    }
                    JsonObject js = new JsonObject();
                    js.setAttribute("id", g.GroupID);
                    js.setAttribute("name", g.Name);
                    DataTable dtadminusers = GetAdminUsers(Convert.ToInt32(g.GroupID), "year");
                    string adminnames = string.Empty;
                    foreach (DataRow dr in dtadminusers.Rows)
                    {
                        adminnames += dr["chinesename"].ToString() + ",";
                    }
                    js.setAttribute("admin", adminnames);
                    jsArray.Add(js);
                }
            }
        }
        // Sorts by group ID, highest first. IDs 12, 15 and 9 come out as 15, 12, 9.
        jsArray.Sort((j1, j2) =>
        {
            return Convert.ToInt32(j2["id"]).CompareTo(Convert.ToInt32(j1["id"]));
        });

        JsonObject json = new JsonObject();
        json.setAttribute("code", 0);
        json.setAttribute("data", jsArray);
        // The daily attendance hour limit is sent along with the years. 8 is passed to
        // ConfigManager.GetNumber as the default. SaveAttendanceHour writes this value.
        double hour = Convert.ToDouble(ConfigManager.GetNumber("Attendance_MaxDutyHour", 8));
        json.setAttribute("attendance_hour", hour);
        Response.Write(json.ToString());
    }
    /// <summary>
    /// Deletes each comma-separated group ID, read only from the posted form. Its own try/catch
    /// answers failures with success false and a message, not with code 1. IDs deleted before a
    /// failing entry stay deleted. The user log entry is written after the reply.
    /// </summary>
    private void DeleteYear()
    {
        string yearids = Request.Form["yearIDs"];
        string[] ids = yearids.Split(',');
        try
        {
            foreach (string id in ids)
            {
                GROUPINFOManager.DelGroupByID(Convert.ToInt32(id));
            }
            //清空后刷新缓存
            CacheManager.Remove_Groups();
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("msg", "删除成功！");
            Response.Write(json.ToString());
            USERLOGManager.InsertUserLog(LoginChecker.GetUserID(), DateTime.Now, Request.UserHostAddress, UserLogAction.UserGroup_Delete, "删除学年!id:" + yearids, yearids);
        }
        catch (Exception ex)
        {
            JsonObject json = new JsonObject();
            json.setAttribute("success", false);
            json.setAttribute("msg", "删除失败！" + ex.Message);
            Response.Write(json.ToString());
            Logger.Log(Logger.LEVEL.ERR, "this", ex.Message + ex.StackTrace);
        }
    }
    private void SaveAttendanceHour()
    {
        double hour = Convert.ToDouble(Request["hour"]);
        ConfigManager.SaveConfig("Attendance_MaxDutyHour", hour.ToString());
        Response.Write(JsonUtil.JSONTRUE);
    }
    /// <summary>
    /// Lists training instances, optionally only those under one year; the year test runs before
    /// the type test. If the user has any year or instance rows, an instance is kept only when its
    /// parent year or the instance itself is administered. With year 10 and instance 21 (parent 11)
    /// administered, all instances of year 10 plus instance 21 are listed.
    /// </summary>
    private void GetInstance(int year)
    {
        List<GROUPINFO> groups = CacheManager.GetCache_Groups();
        DataTable dt = LoginChecker.GetAdminObjects();
        DataRow[] yearRows = dt.Select("category='year'");
        DataRow[] instanceRows = dt.Select("category='instance'");
        DataRow[] placeRows = dt.Select("category='place'");
        int category = -1;
        List<int> yearIDs = new List<int>();
        List<int> instanceIDs = new List<int>();
        foreach (DataRow dr in yearRows)
        {
            yearIDs.Add(Convert.ToInt32(dr["objectid"]));
        }
        foreach (DataRow dr in instanceRows)
        {
            instanceIDs.Add(Convert.ToInt32(dr["objectid"]));
        }

        List<JsonObject> jsArray = new List<JsonObject>();
        foreach (GROUPINFO g in groups)
        {
            if (year > 0 && g.ParentGroupID != year)
                continue;
            if ("training-instance".Equals(g.Type))
            {
                JsonObject js = new JsonObject();
                js.setAttribute("id", g.GroupID);
                js.setAttribute("name", g.Name);
                // The administrator names are queried before the visibility test, so the query
                // also runs for instances that are then skipped.
                DataTable dtadminusers = GetAdminUsers(Convert.ToInt32(g.GroupID), "instance");
                string adminnames = string.Empty;
                foreach (DataRow dr in dtadminusers.Rows)
                {
                    adminnames += dr["chinesename"].ToString() + ",";
                }
                js.setAttribute("admin", adminnames);
                if (yearIDs.Count + instanceIDs.Count > 0)
                {
                    if (!yearIDs.Contains(g.ParentGroupID) && !instanceIDs.Contains(g.GroupID))
                        continue;                    
                }
                jsArray.Add(js);
            }
        }
        // Same ordering as GetYear: instances with higher IDs come first.
        jsArray.Sort((j1, j2) =>
        {
            return Convert.ToInt32(j2["id"]).CompareTo(Convert.ToInt32(j1["id"]));
        });

        JsonObject json = new JsonObject();
        json.setAttribute("code", 0);
        json.setAttribute("data", jsArray);
        Response.Write(json.ToString());
    }

    /// <summary>
    /// Works the same way as DeleteYear but reads the form field instanceIDs. It also has its own
    /// success/failure reply and logs the IDs with a separate log text.
    /// </summary>
    private void DeleteInstance()
    {
        string instanceids = Request.Form["instanceIDs"];
        string[] ids = instanceids.Split(',');
        try
        {
            foreach (string id in ids)
            {
                GROUPINFOManager.DelGroupByID(Convert.ToInt32(id));
            }
            //清空后刷新缓存
            CacheManager.Remove_Groups();
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("msg", "删除成功！");
            Response.Write(json.ToString());
            USERLOGManager.InsertUserLog(LoginChecker.GetUserID(), DateTime.Now, Request.UserHostAddress, UserLogAction.UserGroup_Delete, "删除班次!id:" + instanceids, instanceids);
        }
        catch (Exception ex)
        {
            JsonObject json = new JsonObject();
            json.setAttribute("success", false);
            json.setAttribute("msg", "删除失败！" + ex.Message);
            Response.Write(json.ToString());
            Logger.Log(Logger.LEVEL.ERR, "this", ex.Message + ex.StackTrace);
        }
    }
    /// <summary>
    /// An empty id creates a new training year under categoryid, with the current user as creator.
    /// Otherwise it renames the cached group with that ID. An unknown ID makes Find return null,
    /// and the Name assignment throws into Page_Load's catch.
    /// </summary>
    private void SaveYear()
    {
        string name = Request["name"];
        string categoryid = Request["categoryid"];
        string _yearid = Request["id"];
        if (string.IsNullOrEmpty(_yearid))
        {
            GROUPINFO year = new GROUPINFO();
            year.ParentGroupID = Convert.ToInt32(categoryid);
            year.Name = name;
            year.Type = "training-year";
            year.CreateID = LoginChecker.GetUserID();
            GROUPINFOManager.AddGroup(year);
            //清空后刷新缓存
            CacheManager.Remove_Groups();        
            Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            int yearid = Convert.ToInt32(_yearid);
            GROUPINFO year = groups.Find(g => g.GroupID == yearid);
            // The cached object itself is changed before ModifyContent. Remove_Groups then makes
            // the next read load fresh data.
            year.Name = name;
            GROUPINFOManager.ModifyContent(year);
            CacheManager.Remove_Groups();
            Response.Write(JsonUtil.JSONTRUE);
        }
    }
    /// <summary>
    /// Like SaveYear but for instances under yearid. The startTime text is stored unchanged in
    /// Description, both on create and on edit.
    /// </summary>
    private void SaveInstance()
    {
        string name = Request["name"];
        string yearid = Request["yearid"];
        string starttime = Request["startTime"];
        string _instanceid = Request["id"];
        if (string.IsNullOrEmpty(_instanceid))
        {
            GROUPINFO instance = new GROUPINFO();
            instance.ParentGroupID = Convert.ToInt32(yearid);
            instance.Name = name;
            instance.Type = "training-instance";
            instance.Description = starttime;
            instance.CreateID = LoginChecker.GetUserID();
            GROUPINFOManager.AddGroup(instance);
            //清空后刷新缓存
            CacheManager.Remove_Groups();        
            Response.Write(JsonUtil.JSONTRUE);
        }
        else
        {
            List<GROUPINFO> groups = CacheManager.GetCache_Groups();
            int instanceid = Convert.ToInt32(_instanceid);
            GROUPINFO instance = groups.Find(g => g.GroupID == instanceid);
            instance.Name = name;
            instance.Description = starttime;
            GROUPINFOManager.ModifyContent(instance);
            CacheManager.Remove_Groups();
            Response.Write(JsonUtil.JSONTRUE);
        }
    }
    private void SavePlace()
    {
        int placeid = Convert.ToInt32(Request["placeid"]);
        string name = Request["name"];
        string longitude = Request["longitude"];
        string latitude = Request["latitude"];

        AttendancePlace place = new AttendancePlace();
        place.Name = name;
        place.Longitude = Convert.ToDouble(longitude);
        place.Latitude = Convert.ToDouble(latitude);
        if (placeid > 0)
        {
            place.PlaceID = placeid;
            AttendancePlaceManager.UpdateAttendancePlace(place);
        }
        else
        {
            place.CreateID = LoginChecker.GetUserID();           
            AttendancePlaceManager.AddAttendancePlace(place);
        }
        Response.Write(JsonUtil.JSONTRUE);

    }

    /// <summary>
    /// Deletes each comma-separated place ID from the posted form. There is no local try/catch, so
    /// a bad entry is answered by Page_Load with code 1, and the IDs before it are already deleted.
    /// </summary>
    private void DeletePlace()
    {
        string placeids = Request.Form["placeids"];
        string[] ids = placeids.Split(',');
            foreach (string id in ids)
            {
                AttendancePlaceManager.DelAttendancePlace(Convert.ToInt32(id));
            }
            JsonObject json = new JsonObject();
            json.setAttribute("success", true);
            json.setAttribute("msg", "删除成功！");
            Response.Write(json.ToString());
    }
}
