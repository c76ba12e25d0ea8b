/*
 * Builds JSON strings for subject and course pickers. Subject lists, course lists, a group's
 * courses, a user's courses and selectable courses come from the SUBJECT, COURSE, COURSEGROUP and
 * USERROLE managers. Most course methods funnel through GetCourseJsons, whose envelope is
 * {totlalCount, success, data}; the others then post-process its data array, adding per-course
 * permission flags or a disabled mark. LoadCourses is the one method that reads the logged-in user
 * from the HTTP session.
 */
using System;
using System.Collections.Generic;
using Nature.Model;
using Nature.DAL;
using Nature.Common;
using Nature.Common.Json;
using System.Web;

namespace Nature.BLL
{
    public class SubjectCourseManager
    {

        /// <summary>
        /// Prepends a pseudo subject with subID 0 (stored as a number, while real IDs are strings)
        /// for "view all courses". totalCount counts only real subjects: 3 subjects yield
        /// totalCount 3 but 4 data entries. Name and Description must be non-null, since ToString
        /// is called on each.
        /// </summary>
        public static string GetSubject()
        {
            List<SUBJECT> subjects = SUBJECTManager.GetAllSubjects();
            JsonObject jsonResult = new JsonObject();
            List<JsonObject> subs = new List<JsonObject>(); 
            
            JsonObject sub = new JsonObject();
            sub.setAttribute("subID", (double)0);
            sub.setAttribute("subName", "[查看全部课程]");
            sub.setAttribute("subDesc", "查看全部课程");
            
            subs.Add(sub);
            foreach (SUBJECT subject in subjects)
            {
                sub = new JsonObject();
                sub.setAttribute("subID", subject.SubjectID.ToString());
                sub.setAttribute("subName", subject.Name.ToString());
                sub.setAttribute("subDesc", subject.Description.ToString());
                subs.Add(sub);
            }

            jsonResult.setAttribute("totalCount", subjects.Count);
            jsonResult.setAttribute("success", true);
            jsonResult.setAttribute("error", "");
            jsonResult.setAttribute("data", subs.ToArray());
            return jsonResult.ToString();
        }

        /// <summary>
        /// 获取用户有使用课程知识点
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static string GetSubjectByUserID(int userid)
        {
            List<SUBJECT> subjects = SUBJECTManager.GetAllSubjectsByUserID(userid);
            JsonObject jsonResult = new JsonObject();
            List<JsonObject> subs = new List<JsonObject>();

            JsonObject sub = new JsonObject();
            sub.setAttribute("subID", (double)0);
            sub.setAttribute("subName", "[查看全部课程]");
            sub.setAttribute("subDesc", "查看全部课程");

            subs.Add(sub);
            foreach (SUBJECT subject in subjects)
            {
                sub = new JsonObject();
                sub.setAttribute("subID", subject.SubjectID.ToString());
                sub.setAttribute("subName", subject.Name.ToString());
                sub.setAttribute("subDesc", subject.Description.ToString());
                subs.Add(sub);
            }

            jsonResult.setAttribute("totalCount", subjects.Count);
            jsonResult.setAttribute("success", true);
            jsonResult.setAttribute("error", "");
            jsonResult.setAttribute("data", subs.ToArray());
            return jsonResult.ToString();
        }
        /// <summary>
        /// Role ID that GetNonHasCourse checks for; a user holding role 0 has every course as the
        /// allowed set.
        /// </summary>
        private const int admin_roleID = 0;
        /// <summary>
        /// Same JSON shape and leading "all courses" entry as GetSubject, for subjects chosen by
        /// branch group and user.
        /// </summary>
        public static string GetSubjectByBranchGroupID(int branchGroupID, int userID)
        {            
            List<SUBJECT> subjects = SUBJECTManager.GetSubjectByBranchGroupID(branchGroupID, userID);
            JsonObject jsonResult = new JsonObject();
            List<JsonObject> subs = new List<JsonObject>();

            JsonObject sub = new JsonObject();
            sub.setAttribute("subID", (double)0);
            sub.setAttribute("subName", "[查看全部课程]");
            sub.setAttribute("subDesc", "查看全部课程");

            subs.Add(sub);
            foreach (SUBJECT subject in subjects)
            {
                sub = new JsonObject();
                sub.setAttribute("subID", subject.SubjectID.ToString());
                sub.setAttribute("subName", subject.Name.ToString());
                sub.setAttribute("subDesc", subject.Description.ToString());
                subs.Add(sub);
            }

            jsonResult.setAttribute("totalCount", subjects.Count);
            jsonResult.setAttribute("success", true);
            jsonResult.setAttribute("error", "");
            jsonResult.setAttribute("data", subs.ToArray());
            return jsonResult.ToString();
        }
        /// <summary>
        /// Marked Obsolete. Lists only ID, name and description, and its result has no error
        /// attribute.
        /// </summary>
        [System.Obsolete]
        public static string GetCoursesList(int userID, int subid)
        {

            List<COURSE> courses = COURSEManager.GetCoursesByUserID_Admin(userID, subid);
            JsonObject jsonResult = new JsonObject();
            List<JsonObject> jsonList = new List<JsonObject>();
            foreach (COURSE course in courses)
            {
                JsonObject jsonCourses = new JsonObject();
                jsonCourses.setAttribute("courseID", course.CourseID.ToString());
                jsonCourses.setAttribute("courseName", course.Name.ToString());
                jsonCourses.setAttribute("courseDesc", course.Description.ToString());
                jsonList.Add(jsonCourses);
            }
            jsonResult.setAttribute("totalCount", courses.Count);
            jsonResult.setAttribute("success", true);
            jsonResult.setAttribute("data", jsonList.ToArray());
            return jsonResult.ToString();
        }
        /// <summary>
        /// The user comes from the session key "LoginUserID"; Convert.ToInt32 turns a missing value
        /// into 0. Each course's flags are worked out from the user's rights and then attached
        /// under OptionsBehavior.
        /// </summary>
        public static string LoadCourses(int subid)
        {
            int userID = Convert.ToInt32(HttpContext.Current.Session["LoginUserID"]);
            bool isAllCourseEditDel = Right.GetRightItem(userID, (int)RIGHTGROUP.AllAdmin);
            bool isEditDel = Right.GetRightItem(userID, (int)RIGHTGROUP.CourseUserEditDelete);
            bool isAuthen = Right.GetRightItem(userID, (int)RIGHTGROUP.CourseUserAuthen);
            bool isAdminContent = Right.GetRightItem(userID, (int)RIGHTGROUP.AdminCourseContent);
            bool isAdminFeature = Right.GetRightItem(userID, (int)RIGHTGROUP.AdminCourseFeature);
            JsonObject jsonResult = GetCourseJsons(COURSEManager.GetCoursesByUserID(userID, subid, true));
            JsonObject[] ary = (JsonObject[])jsonResult.getAttribute("data");
            for (int j = 0; j < ary.Length; j++)
            {
                bool isEditAndDel_Loc = false;
                bool isAuthen_Loc = false;
                bool isAdminContent_Loc = false;
                bool isAdminFeature_Loc = false;
                // With the AllAdmin right all four flags are true for every course; without it,
                // edit/delete needs the CourseUserEditDelete right and is true only on courses the
                // user created.
                if (isAllCourseEditDel)
                {//如果有编辑他人课程权限，则全部可操作
                    isEditAndDel_Loc = true;
                    isAuthen_Loc = true;
                    isAdminContent_Loc = true;
                    isAdminFeature_Loc = true;
                }
                else
                {
                    if (isEditDel)
                    {
                        // createID is stored by GetCourseJsons as the raw CreateID, so it is
                        // converted back to int before comparing with the session user ID.
                        if (Convert.ToInt32(ary[j].getAttribute("createID")).Equals(userID)) { isEditAndDel_Loc = true; }
                    }
                }

                // These three flags do not depend on who created the course: each takes the
                // matching right, or is already true through AllAdmin.
                if (isAuthen){isAuthen_Loc = true;}
                if (isAdminContent) { isAdminContent_Loc = true; }
                if (isAdminFeature) { isAdminFeature_Loc = true; }
                JsonObject courseOptionsBehavior = new JsonObject();
                courseOptionsBehavior.setAttribute("isEditDel", isEditAndDel_Loc);
                courseOptionsBehavior.setAttribute("isAuthen", isAuthen_Loc);
                courseOptionsBehavior.setAttribute("isAdminContent", isAdminContent_Loc);
                courseOptionsBehavior.setAttribute("isAdminFeature", isAdminFeature_Loc);
                ary[j].setAttribute("OptionsBehavior", courseOptionsBehavior);
            }

            return jsonResult.ToString();
        }

        [System.Obsolete]
        public static string LoadCourselist(int userID, int subid)
        {
            return LoadCourselist(userID, subid, false);
        }
        /// <summary>
        /// Marked Obsolete. searchType true picks the three-argument GetCoursesByUserID_Admin
        /// overload and false the two-argument one. hasProblem is always true, and the count goes
        /// under the key totlalCount, the same key GetCourseJsons uses.
        /// </summary>
        [System.Obsolete]
        public static string LoadCourselist(int userID, int subid, bool searchType)
        {
            JsonObject jsonResult = new JsonObject();
            List<JsonObject> jsonList = new List<JsonObject>();
            List<COURSE> courses = null;

            if (searchType)
            {
                courses = COURSEManager.GetCoursesByUserID_Admin(userID, subid, searchType);
            }
            else
            {
                courses = COURSEManager.GetCoursesByUserID_Admin(userID, subid);
            }

            foreach (COURSE course in courses)
            {
                JsonObject jsonCourses = new JsonObject();
                jsonCourses.setAttribute("courseID", course.CourseID.ToString());
                jsonCourses.setAttribute("courseName", course.Name.ToString());
                jsonCourses.setAttribute("courseDesc", course.Description.ToString());
                jsonCourses.setAttribute("courseCode", course.CourseCode);
                jsonCourses.setAttribute("hasProblem", true);
                jsonCourses.setAttribute("subjectName", course.KeySubjectName);
                jsonList.Add(jsonCourses);
            }
            jsonResult.setAttribute("totlalCount", courses.Count);
            jsonResult.setAttribute("success", true);
            jsonResult.setAttribute("data", jsonList.ToArray());
            return jsonResult.ToString();
        }

        /// <summary>
        /// 返回某个群组中已有的课程
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public static string GetHasCourse(int groupID)
        {
            List<COURSE> courses = COURSEGROUPManager.GetCourseByGroupID(groupID);
            return GetCourseJsons(courses).ToString();
        }
        /// <summary>
        /// 返回某个用户的课程
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public static string GetHasCourseByUserID(int userID)
        {
            // Courses already used by any group the user belongs to stay in the list but are
            // flagged disabled, so a picker can show them without allowing reselection.
            List<COURSE> courses = COURSEManager.GetCoursesByUserID_Admin(userID); //直接使用通过用Id得到课程所有课程，有删除，判断使用
            List<int> seledCourseIds = COURSEManager.GetGroupCoursesByUserID(userID); //指定用户所在群组使用了课程ID集合

            JsonObject json = GetCourseJsons(courses);

            JsonObject[] Jsons = (JsonObject[])json.getAttribute("data");

            foreach (JsonObject item in Jsons)
            {
                // courseID was written as a string, so it is parsed back to int to match against
                // the ID list.
                if (seledCourseIds.Contains(Convert.ToInt32(item.getAttribute("courseID"))))
                {
                    item.setAttribute("disabled", true);
                }
            }

            return json.ToString();
        }
        /// <summary>
        /// 返回某个群组中可选的课程
        /// </summary>
        /// <param name="subID"></param>
        /// <returns></returns>
        public static string GetNonHasCourse(int subID,string authorCourseIDs,int login_userID)
        {
            List<COURSE> courses=COURSEManager.GetCoursesBySubID(subID, authorCourseIDs);
            List<COURSE> del_courses = null;
            if (USERROLEManager.GetRoles(login_userID).Contains(admin_roleID))
            {
                del_courses = COURSEManager.GetAllCourses();
            }
            else
            {
                del_courses=COURSEManager.GetCoursesByUserID_Admin(login_userID);
            }

            // If the allowed set is null, no filtering happens and every course from the subject
            // query is returned.
            if (del_courses != null)
            {
                // Walks backwards so that removing an item does not shift the unvisited indices.
                // Example: candidates with IDs 1, 2, 3 and an allowed set holding only 2 leave
                // just course 2.
                for (int i = courses.Count - 1; i >= 0; i--)
                {
                    if (del_courses.Find(c_temp => { return c_temp.CourseID == courses[i].CourseID; }) == null)
                        courses.Remove(courses[i]);
                }
            }
            return GetCourseJsons(courses).ToString();
        }

        /// <summary>
        /// 返回多个课程的JsonObject;若返回 2,成功{success:true,data:[{courseID:2,courseName:'课2'}]}
        /// </summary>
        /// <param name="courses"></param>
        /// <returns></returns>
        public static JsonObject GetCourseJsons(List<COURSE> courses)
        {
            JsonObject jsonResult = new JsonObject();
            List<JsonObject> jsonList = new List<JsonObject>();
            foreach (COURSE course in courses)
            {
                JsonObject jsonCourses = new JsonObject();
                jsonCourses.setAttribute("courseID", course.CourseID.ToString());
                jsonCourses.setAttribute("courseName", course.Name.ToString());
                jsonCourses.setAttribute("courseDesc",course.Description.ToString());
                jsonCourses.setAttribute("keySubjectID",course.KeySubjectID.ToString());
                jsonCourses.setAttribute("createID", course.CreateID);
                jsonCourses.setAttribute("courseCode", course.CourseCode);
                jsonCourses.setAttribute("isSensitive", course.Subjectsensitive == 1);
                jsonCourses.setAttribute("subjectName", course.KeySubjectName);
                jsonList.Add(jsonCourses);
            }
            jsonResult.setAttribute("totlalCount", courses.Count);
            jsonResult.setAttribute("success", true);
            jsonResult.setAttribute("data", jsonList.ToArray());
            return jsonResult;
        }
    }
}
