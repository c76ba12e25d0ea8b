/*
 * HTTP handler whose only action, UnlockFullScreen, lets an administrator or a monitoring teacher
 * of an exam arrangement authorise ending a student's full-screen client. ProcessRequest copies
 * the context objects into fields that the other methods read, so it must run before
 * UnlockFullScreen. Credentials come from GetUserNamePassword and are checked through
 * LoginChecker. The reply is a JSON-like string with an errCode: 1 for bad credentials, 2 for a
 * locked account, 4 for no authority and 0 for success. A success also stores an ExamLog entry.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Nature.Common; 
using Nature.BLL;
using Nature.Model;
using Nature.DAL;

/// <summary>
/// MonitorHandler 的摘要说明
/// </summary>
public class MonitorHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{

    /// <summary>
    /// These per-request fields are filled by ProcessRequest. IsReusable returns false, so ASP.NET
    /// does not reuse one instance, and its fields, for later requests.
    /// </summary>
    private System.Web.SessionState.HttpSessionState Session = null;
    private System.Web.HttpApplicationState Application = null;
    private System.Web.HttpRequest Request = null;
    private System.Web.HttpResponse Response = null;
    private System.Web.HttpServerUtility Server = null;

    public void ProcessRequest(HttpContext context)
    {
        this.Session = context.Session;
        this.Application = context.Application;
        this.Request = context.Request;
        this.Response = context.Response;
        this.Server = context.Server;

        // A missing action, or any action other than UnlockFullScreen, writes nothing to the
        // response.
        string strAction = Request["action"];
        if ("UnlockFullScreen".Equals(strAction))
        {
            UnlockFullScreen();
        }
    }

    public void UnlockFullScreen()
    {
        // Convert.ToInt32 turns a missing value into 0 and throws on non-numeric text. Request
        // searches query, form, cookies and server variables.
        int studentUserID = Convert.ToInt32(Request["studentUserID"]);
        string user = string.Empty;
        string 密码 = string.Empty;
        string[] values = GetUserNamePassword();
        user = values[0];
        密码 = values[1];
        USERINFO userInfo = LoginChecker.GetInstance().CheckLogin(user, 密码);
        // Unlike studentUserID, arrangeID is read from the posted form only.
        int arrangeid = Convert.ToInt32(Request.Form["arrangeID"]);
        if (userInfo == null)
        {
            Response.Write("{success:false,errCode:1,msg:\"用户名或密码错误\"}");
        }
        else
        {
            if (userInfo.Locked)
            {
                Response.Write("{success:false,errCode:2,msg:\"账号已锁定\"}");
            }
            else
            {

                List<int> roles = USERROLEManager.GetRoles(userInfo.UserID);
                List<int> monitorTchers = TestArrangeManager.GetMonitorTeacherList(arrangeid);
                TestArrange ta = CacheManager.GetCache_TestArrange(arrangeid);
                // The arrangement's admin user is added to the monitor teacher list, so that user
                // may unlock as well. Administrators pass the check below for any arrangement.
                monitorTchers.Add(ta.AdminUserID);
                if (roles.Contains((int)FixedRole.Administrator) || monitorTchers.Contains(userInfo.UserID))
                 {
                    // The success reply is written before the log entry is built and stored.
                    Response.Write("{success:true, errCode:0,msg:\"合法用户\"}");
                    
                    ExamLog model = new ExamLog();
                    model.EventType = "UnlockFullScreen";
                    model.Position = Request.UserHostAddress;
                    model.StudentUserIDs = studentUserID.ToString();
                    model.TeacherUserID = userInfo.UserID;
                    model.TestArrangeID = arrangeid;
                    int paperID = TestArrangeManager.GetPaperIDByTestArrangeID(arrangeid);
                    model.PaperID = paperID;
                    // EventMessage holds the current time as text in the same layout the client
                    // sees elsewhere, while EventTime keeps it as a DateTime.
                    model.EventMessage = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    model.EventTime = DateTime.Now;
                    model.EventInfo="帮助学生退出全屏客户端。";
                    int result = ExamLogService.AddExamLog(model);
 
                }
                else
                {
                    Response.Write("{success:false,errCode:4,msg:\"非法用户\"}");
                }
            }
        }
    }

    private string[] GetUserNamePassword()
    {
        string user = string.Empty;
        string 密码 = string.Empty;
        // A non-empty encryptUser form field takes precedence. It is Base64 text decoded as UTF-8
        // into user:password and split at the first colon only, so "u1:p:q" gives user u1 and
        // password p:q. Text without a colon gives an empty password.
        string encryptUser = Request.Form["encryptUser"];
        if (!string.IsNullOrEmpty(encryptUser))
        {
            string decryptUser = Util.DecodeBase64("utf-8", encryptUser);
            string[] parts = decryptUser.Split(new char[] { ':' }, 2);
            user = parts[0];
            密码 = parts.Length > 1 ? parts[1] : string.Empty;
        }
        else
        {
            // Without encryptUser the U and P fields are used. If U is empty, userName and
            // passWord replace both values.
            user = Request.Form["U"];
            密码 = Request.Form["P"];
            if (string.IsNullOrEmpty(Request.Form["U"]))
            {
                user = Request.Form["userName"];
                密码 = Request.Form["passWord"];
            }
        }
        return new string[] { user, 密码 };
    }

    public bool IsReusable
    {
        get
        {
            return false;
        }
    }

}
