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
        string admin = context.Session["LoginUserID"].ToString();
        Nature.Model.PAPERDESIGN new_pd1 = PAPERDESIGNManager.GetpaperDesignBypaperID(Convert.ToInt32(paperID));
        Nature.Model.PAPERDESIGN new_pd = new Nature.Model.PAPERDESIGN();
        new_pd.Template = false;
        new_pd.SubjectID = -1;
        new_pd.PaperType = new_pd1.PaperType;
        new_pd.ContentsUsed = new_pd1.ContentsUsed;
        new_pd.RulesUsed = new_pd1.RulesUsed;
        new_pd.Weight = new_pd1.Weight;
        new_pd.Score = new_pd1.Score;
        new_pd.TimeAllocated = new_pd1.TimeAllocated;
        new_pd.PassingScore = new_pd1.PassingScore;
        new_pd.Description = new_pd1.Description;
        new_pd.DatePublish = new_pd1.DatePublish;
        new_pd.Name = new_pd1.Name;
        int new_pdInt_s = PAPERDESIGNManager.AddPaperDesign(new_pd);
        if (new_pdInt_s < 0)
        {
            context.Response.Write("{success:false}");
            return;
        }

        #region 复制试卷共有

        Nature.Model.PAPER new_p = new Nature.Model.PAPER();
        new_p.PaperDesign = PAPERDESIGNManager.GetPaperDesign(new_pdInt_s);
        Nature.Model.PAPER old_p = PaperManager.GetPaper(Convert.ToInt32(paperID));
        new_p.Problems = old_p.Problems;
        new_p.DateUsed = old_p.DateUsed;
        new_p.Description = old_p.Description;
        new_p.Pwd = old_p.Pwd;
        new_p.TotalScore = old_p.TotalScore;
        new_p.TimeAllocated = old_p.TimeAllocated;
        new_p.PassingScore = old_p.PassingScore;
        new_p.Name = old_p.Name + "[副本]";
        new_p.CreateID = Convert.ToInt32(admin);
        new_p.BranchGroupID = CacheManager.GetCache_UserInfo(new_p.CreateID).BranchGroupID;
        
        int new_pInt_s = PaperManager.AddPaper(new_p);
        if (new_pInt_s < 0)
        {
            context.Response.Write("{success:false}");
        }
        if (new_pdInt_s > 0 && new_pInt_s > 0)
        {
            context.Response.Write("{success:true}");
        }
        else
        {
            context.Response.Write("{success:false}");
        }
        #endregion
        ActionParams parms = new ActionParams(1);
        parms.AddParam(new ActionParam(ParamType.Paper, new_p.PaperID, new_p.Name));
        USERLOGManager.InsertUserLog(Convert.ToInt32(admin), DateTime.Now, context.Request.UserHostAddress, UserLogAction.Paper_Copy, parms);
    }


    public bool IsReusable
    {
        get
        {
            return false;
        }
    }
}
