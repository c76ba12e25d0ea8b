/*
 * Answers a progress poll with one JSON object written straight to the response, built only from
 * Session values.
 */
using System;
using Nature.Common;
using Nature.Common.Json;

public partial class NatureTest_TestAdmin_MarkPapers_Url_MarkPaperSave
{
    /// <summary>
    /// 获取AI阅卷进度（阅卷线程把进度记在Session中：totalUserIndex、curUserIndex、当前考生、AI阅卷信息）
    /// </summary>
    private void GetAIMarkPaperProgreass()
    {
        JsonObject job = new JsonObject();
        job.setAttribute("success", true);
        // A missing Session entry converts to 0, so a poll made before marking starts reports 0 of
        // 0.
        job.setAttribute("total", Convert.ToInt32(Session["totalUserIndex"]));
        job.setAttribute("current", Convert.ToInt32(Session["curUserIndex"]));
        job.setAttribute("studentname", Util.GetString(Session["markpaper_current_studentname"]));
        job.setAttribute("messages", Util.GetString(Session["markpaper_messages"]));
        Response.Write(job.ToString());
    }
}
