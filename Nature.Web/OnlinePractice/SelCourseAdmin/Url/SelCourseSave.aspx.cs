/*
 * Grants the posted courses to the session's user when CheckUser.checkUserTimeOut returns true and
 * the form's action is "saveSelCourse", then clears the cached course-user table and writes a
 * success object.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Net.Mail;
using Nature.Common;
using Nature.BLL;

public partial class OnlinePractice_SelCourseAdmin_Url_SelCourseSave : System.Web.UI.Page {
    protected void Page_Load(object sender, EventArgs e) {
        try {
            if (CheckUser.checkUserTimeOut()) {
                string action = Request.Form["action"];
                if (action == "saveSelCourse") {
                    int userID = Convert.ToInt32(Session[SessionList.Practice_LoginUserID]);
                    string courseIDs = Request.Form["selCourseIDs"];
                    if (!string.IsNullOrEmpty(courseIDs)) {
                        // For "3,7" this authorizes course 3, then 7; a non-numeric entry throws a
                        // FormatException, which the catch below reports.
                        string[] idArray = courseIDs.Split(',');
                        
                        for (int i = 0; i < idArray.Length; i++) {
                            bool result = CoursesUserManager.AuthorizeCourseUser(userID, Convert.ToInt32(idArray[i]));
                        }
                        // Evicts the cached course-user table, but only when IDs were posted.
                        CacheManager.Remove("table_CoursesUsers");
                    }
                    // Written even when no course IDs were posted.
                    Response.Write("{success:true}");
                }
            }
        }
        catch (Exception ex)//异常处理
        {
            // Adds an Error header alongside the written message.
            Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "SelCourseSave.aspx", ex.Message + "\n" + ex.StackTrace);
            Response.Write("错误信息：" + ex.Message);
        }
    }
}
