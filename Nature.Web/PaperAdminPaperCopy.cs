/*
 * An HTTP handler that duplicates an exam paper for the logged-in user. It first inserts a new
 * non-template PAPERDESIGN copied from the source paper's design. It then inserts a PAPER that
 * points to that new design and copies the source paper's content. Last, it writes a user-log
 * entry. The body is a small success flag, and on any exception the handler logs it, adds an
 * "Error" header and writes the message as text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using Nature.Common;
using Nature.BLL;
using Nature.Model;

public class PaperAdminPaperCopy : IHttpHandler, IRequiresSessionState
{

    public void ProcessRequest(HttpContext context)
    {
        try
        {

            context.Response.ContentType = "text/plain";
            // When checkUserTimeOut returns false, nothing is written to the body.
            if (CheckUser.checkUserTimeOut())
            {
                string paperID = context.Request.Form["paperID"];
                CopyPaperByID(context, paperID);
            }
            
        }
        catch (Exception ex)
        {
            context.Response.AddHeader("Error", "exception");
            Logger.Log(Logger.LEVEL.ERROR, "PaperAdminPaperCopy.ashx", ex.Message + "\n" + ex.StackTrace);
            context.Response.Write("错误信息：" + ex.Message);
        }

    }

    private void CopyPaperByID(HttpContext context, string paperID)
    {
        // The session must hold a user ID. If it does not, this line throws and the catch in
        // ProcessRequest reports the error.
        string loginUserID = context.Session["LoginUserID"].ToString();
        // The same posted paperID selects the source design here and the source paper below, so a
        // non-numeric ID throws FormatException before anything is inserted.
        Nature.Model.PAPERDESIGN sourceDesign = PAPERDESIGNManager.GetpaperDesignBypaperID(Convert.ToInt32(paperID));
        Nature.Model.PAPERDESIGN newDesign = new Nature.Model.PAPERDESIGN();
        newDesign.Template = false;
        // The copy is always a non-template with SubjectID -1, whatever the source had.
        newDesign.SubjectID = -1;
        newDesign.PaperType = sourceDesign.PaperType;
        newDesign.ContentsUsed = sourceDesign.ContentsUsed;
        newDesign.RulesUsed = sourceDesign.RulesUsed;
        newDesign.Weight = sourceDesign.Weight;
        newDesign.Score = sourceDesign.Score;
        newDesign.TimeAllocated = sourceDesign.TimeAllocated;
        newDesign.PassingScore = sourceDesign.PassingScore;
        newDesign.Description = sourceDesign.Description;
        newDesign.DatePublish = sourceDesign.DatePublish;
        newDesign.Name = sourceDesign.Name;
        int newDesignID = PAPERDESIGNManager.AddPaperDesign(newDesign);
        // A negative design ID stops the copy before any paper is created.
        if (newDesignID < 0)
        {
            context.Response.Write("{success:false}");
            return;
        }

        #region 复制试卷共有

        Nature.Model.PAPER newPaper = new Nature.Model.PAPER();
        newPaper.PaperDesign = PAPERDESIGNManager.GetPaperDesign(newDesignID);
        Nature.Model.PAPER sourcePaper = PaperManager.GetPaper(Convert.ToInt32(paperID));
        newPaper.Problems = sourcePaper.Problems;
        newPaper.DateUsed = sourcePaper.DateUsed;
        newPaper.Description = sourcePaper.Description;
        newPaper.Pwd = sourcePaper.Pwd;
        newPaper.TotalScore = sourcePaper.TotalScore;
        newPaper.TimeAllocated = sourcePaper.TimeAllocated;
        newPaper.PassingScore = sourcePaper.PassingScore;
        // The copy's name gets the "[副本]" suffix. Its creator and branch group come from the
        // current user, not from the source paper.
        newPaper.Name = sourcePaper.Name + "[副本]";
        newPaper.CreateID = Convert.ToInt32(loginUserID);
        newPaper.BranchGroupID = CacheManager.GetCache_UserInfo(newPaper.CreateID).BranchGroupID;
        
        int newPaperID = PaperManager.AddPaper(newPaper);
        if (newPaperID < 0)
        {
            context.Response.Write("{success:false}");
        }
        // Success needs both IDs to be positive, so an ID of zero from either insert also counts
        // as failure here.
        if (newDesignID > 0 && newPaperID > 0)
        {
            context.Response.Write("{success:true}");
        }
        else
        {
            context.Response.Write("{success:false}");
        }
        #endregion
        ActionParams parms = new ActionParams(1);
        // The log entry names the copy by newPaper.PaperID and its suffixed name.
        parms.AddParam(new ActionParam(ParamType.Paper, newPaper.PaperID, newPaper.Name));
        USERLOGManager.InsertUserLog(Convert.ToInt32(loginUserID), DateTime.Now, context.Request.UserHostAddress, UserLogAction.Paper_Copy, parms);
    }


    /// <summary>
    /// Returning false makes ASP.NET create a new handler instance for each request.
    /// </summary>
    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
