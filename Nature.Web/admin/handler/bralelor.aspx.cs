/*
 * Answers admin requests chosen by the "action" request value and writes the result to the
 * response as JSON text. Page_Load hands off to one of two routines. One returns a configured list
 * of answer sheet templates. The other gathers the default semester, course and class values for
 * one paper, plus the choices around them. It draws these from the paper cache, direct SQL queries
 * through DBUtil, and the course managers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nature.BLL;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL.Util;
using Nature.Model;

public class admin_handler_bralelor : System.Web.UI.Page
{
    /// <summary>
    /// Reads the paper named by the "paperid" request value and writes a single JSON object with
    /// default values and option lists.
    /// </summary>
    private void LoadOptionsByPaperID()
    {
        int paperid = Convert.ToInt32(Request["paperid"]);
        PAPER paper = CacheManager.GetCache_Paper(paperid);
        string extProperties = paper.ExtProperties;
        // An empty or missing ExtProperties becomes an empty object, so paperExt is never null
        // here.
        JsonObject paperExt = string.IsNullOrEmpty(extProperties) ? new JsonObject() : (JsonObject)JsonTextParser.ParseText(extProperties);
        string bralelor_papercode = string.Empty;
        if (!string.IsNullOrEmpty(extProperties))
        {
            bralelor_papercode = Util.GetString(paperExt.getAttribute("bralelor_papercode"));
        }
        IDBHelper idbhelper = DBUtil.GetInstance();
        string sqlSemester = "select [SEMESTER_ID],[SEMESTER_CODE],[BEGIN_ON] from bralelor_nq_semester order by SEMESTER_ID desc";
        DataTable Semesters = new DataTable();
        idbhelper.Fill(Semesters, sqlSemester);
        JsonArray jsonSemesters = new JsonArray();
        string bralelor_semester = string.Empty;
        foreach (DataRow row in Semesters.Rows)
        {
            JsonObject jsonSemester = new JsonObject();
            jsonSemester.setAttribute("id", row["SEMESTER_ID"].ToString());
            jsonSemester.setAttribute("code", row["SEMESTER_CODE"].ToString());
            jsonSemesters.Add(jsonSemester);
            DateTime? begin_on = DBUtil.DBDateTime2Null(row["BEGIN_ON"]);
            // Rows arrive in descending SEMESTER_ID order, so the default is the first such
            // semester that began before the paper was created. For example, with IDs 3, 2 and 1
            // where only 2 and 1 began before the creation date, the code of semester 2 is chosen.
            // A null BEGIN_ON makes the comparison false, so that row is skipped.
            if (string.IsNullOrEmpty(bralelor_semester) && paper.Created > begin_on)
            {
                bralelor_semester = row["SEMESTER_CODE"].ToString();
            }
        }
        List<int> courseids = PaperManager.GetCourseIDsByPaperID(paperid);
        List<COURSE> courseList = COURSEManager.GetAllCourses();
        string coursecode = "";
        string courseName = string.Empty;
        // Only the first of the paper's course IDs that exists in the full course list is used. If
        // none match, the code and name stay empty.
        foreach (int cid in courseids)
        {
            COURSE c_temp = courseList.Find(c => c.CourseID == cid);
            if (c_temp != null)
            {
                coursecode = c_temp.CourseCode;
                courseName = c_temp.Name;
                break;
            }
        }
        JsonArray jsonCourses = new JsonArray();
        if (!string.IsNullOrEmpty(courseName))
        {
            // Lists the codes of every course with the same name as the chosen one, so same-named
            // variants can be picked. If no course was found, the list is empty.
            List<COURSE> courseList_temp = courseList.FindAll(c => c.Name == courseName);
            foreach (COURSE c_temp in courseList_temp)
            {
                jsonCourses.Add(c_temp.CourseCode);
            }
        }
        string sqlGroupClass = @"select distinct dep_name,admin_name from teststudent ts inner join USERINFO u on ts.StudentUserID = u.USERID
                         inner join bralelor_nq_students s on s.STD_CODE = u.UserCode
                         where ts.PaperID = @paperid";
        DataTable tbGroupClass = new DataTable();
        idbhelper.Fill(tbGroupClass, sqlGroupClass, idbhelper.MakeInParam("paperid", paperid));
        string bralelor_groupname = string.Empty;
        string bralelor_classname = string.Empty;
        // The group name ends up as the last row's dep_name, while every admin_name is collected
        // into a comma-separated list.
        foreach (DataRow row in tbGroupClass.Rows)
        {
            bralelor_groupname = row["dep_name"].ToString();
            bralelor_classname += row["admin_name"] + ",";
        }
        // Strips the trailing comma, so "A,B," becomes "A,B". With no rows, the result is an empty
        // string.
        bralelor_classname = bralelor_classname.Trim(',');
        JsonObject json = new JsonObject();
        json.setAttribute("bralelor_semester", bralelor_semester);
        json.setAttribute("bralelor_coursecode", coursecode);
        json.setAttribute("list_semesters", jsonSemesters);
        json.setAttribute("list_courses", jsonCourses);
        json.setAttribute("bralelor_groupname", bralelor_groupname);
        json.setAttribute("bralelor_classname", bralelor_classname);
        Response.Write(json.ToString());
    }
    private JsonObject GetAnswersheetTemplateList()
    {
        JsonObject jo = new JsonObject();
        jo.setAttribute("success", true);
        string json = ConfigManager.GetConfig("BRALELOR_AnswerSheetTemplateList");
        if (!string.IsNullOrEmpty(json))
        {
            JsonArray data = JsonTextParser.ParseText(json) as JsonArray;
            jo.setAttribute("data", data);
            // A "total" value is only added when the config value is present. When it is absent,
            // the response carries an empty data array and no total.
            jo.setAttribute("total", (double)data.Count);
        }
        else
        {
            jo.setAttribute("data", new JsonArray());
        }
        return jo;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        string action = Request["action"];
        // An action that is missing or not recognised writes nothing to the response.
        if ("GetAnswersheetTemplateList".Equals(action))
        {
            JsonObject json = GetAnswersheetTemplateList();
            Response.Write(json.ToString());
        }
        else if ("LoadOptionsByPaperID".Equals(action))
        {
            LoadOptionsByPaperID();
        }
    }
}
