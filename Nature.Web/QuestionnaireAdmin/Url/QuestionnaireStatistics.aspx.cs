/*
 * Handles form posts from the questionnaire admin screens, choosing the work by the "action" form
 * field and replying with a short JSON-style text. The main action, saveQuestionnaire, builds an
 * XML settings document and then either creates a questionnaire or updates one. To create, it
 * starts from default settings, copies a selected paper and its design, and adds settings, an
 * arrangement and possibly a marking teacher. To update, it edits the stored settings and
 * arrangement in place and clears the cached settings. Other actions delete papers with their
 * study-point records, or set one study-point value for many papers.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Xml;
using Nature.BLL;
using Nature.Model;

/// <summary>
/// Implementing IRequiresSessionState gives the page read access to Session, which
/// saveQuestionnaire needs for the logged-in user ID.
/// </summary>
public class QuestionnaireAdmin_Url_QuestionnaireStatistics : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Typed view of the request's profile; the cast throws if Context.Profile is not a
    /// DefaultProfile.
    /// </summary>
    protected DefaultProfile Profile
    {
        get
        {
            return ((DefaultProfile)(this.Context.Profile));
        }
    }
    /// <summary>
    /// Typed view of the running application object, cast the same way as Profile.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return ((ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
    /// <summary>
    /// Each request is routed only by Request.Form["action"]; a missing or unknown action writes
    /// nothing to the response.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        string action = Request.Form["action"];
        //判断操作类型
        if (action == "saveGroup")
        {
            Response.Write("{success:true}");
        }
        else if (action == "delGroup")
        {
            Response.Write("{success:true}");
        }
        else if (action == "saveQuestionnaire")//保存试卷
        {
            // Convert.ToInt32 turns a null session value into 0, so a request with no login
            // proceeds with user ID 0.
            int loginUserID = Convert.ToInt32(Session["LoginUserID"]);
            string PaperID = Request.Form["paperID"];
            string ArrangeName = Request.Form["arrangeName"];
            string QuestionnaireBeginTime = Request.Form["QuestionnaireBeginTime"];
            string QuestionnaireEndTime = Request.Form["QuestionnaireEndTime"];
            string LimitTimeType = Request.Form["limitTimeType"];
            string TimeAllocated = Request.Form["timeAllocated"];
            string SelPaperID = Request.Form["selPaperID"];
            string AnswerPublishType = Request.Form["answerPublishType"];
            string ScorePublishType = Request.Form["scorePublishType"];
            string PaperShowType = Request.Form["paperShowType"];
            string RandomPartition = Request.Form["randomPartition"];
            string RandomProblem = Request.Form["randomProblem"];
            string RandomOption = Request.Form["randomOption"];
            string RepeatCount = Request.Form["repeatCount"];
            string AnonymityDisplay = Request.Form["AnonymityDisplay"];
            // A limit type of "0" forces the allocated time to "0" whatever was posted, e.g.
            // limitTimeType "0" with timeAllocated "45" stores 0; the later
            // Convert.ToInt32(TimeAllocated) calls rely on this value being numeric.
            if (LimitTimeType == "0")
            {
                TimeAllocated = "0";
            }
            // A missing or empty paperID means a new questionnaire; any other value is treated as
            // the ID of one to update.
            if (string.IsNullOrEmpty(PaperID))//新增试卷
            {
                string settings = TestSettingManager.GetDefaultSettings();
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(settings);
                XmlNode xnTestSetting = xd.DocumentElement.SelectSingleNode("//TESTSETTING");
                XmlElement xeTestSetting = (XmlElement)xnTestSetting;

                // The default settings must contain DelayLimit and SubmitLimit, or the casts leave
                // null and SetAttribute throws; both limits are switched off with fixed texts 15
                // and 30 whatever the form holds.
                XmlNode xnDelayLimit = xd.DocumentElement.SelectSingleNode("//DelayLimit");
                XmlElement xeDelayLimit = (XmlElement)xnDelayLimit;
                xeDelayLimit.SetAttribute("Used", "false");
                xnDelayLimit.InnerText = "15";
                XmlNode xnSubmitLimit = xd.DocumentElement.SelectSingleNode("//SubmitLimit");
                XmlElement xeSubmitLimit = (XmlElement)xnSubmitLimit;
                xeSubmitLimit.SetAttribute("Used", "false");
                xnSubmitLimit.InnerText = "30";

                XmlNode xnProblemDisplay = xd.DocumentElement.SelectSingleNode("//ProblemDisplay");
                XmlElement xeProblemDisplay = (XmlElement)xnProblemDisplay;
                // These flags come from checkboxes, so presence decides: any posted value, even an
                // empty one, gives "true", and an absent field gives "false".
                xeProblemDisplay.SetAttribute("RandomPartition", RandomPartition != null ? RandomPartition = "true" : RandomPartition = "false");
                xeProblemDisplay.SetAttribute("RandomProblem", RandomProblem != null ? RandomProblem = "true" : RandomProblem = "false");
                xeProblemDisplay.SetAttribute("RandomOption", RandomOption != null ? RandomOption = "true" : RandomOption = "false");
                XmlNode xnQuestionnaireDisplay = xd.DocumentElement.SelectSingleNode("//QuestionnaireDisplay");
                XmlElement xeQuestionnaireDisplay = (XmlElement)xnQuestionnaireDisplay;
                xeQuestionnaireDisplay.SetAttribute("AnonymityDisplay", AnonymityDisplay != null ? AnonymityDisplay = "true" : AnonymityDisplay = "false");
                XmlNode xnPaperDisplay = xd.DocumentElement.SelectSingleNode("//PaperDisplay");
                XmlElement xePaperDisplay = (XmlElement)xnPaperDisplay;
                xePaperDisplay.SetAttribute("ShowType", PaperShowType);

                XmlNode xnAnswerPublish = xd.DocumentElement.SelectSingleNode("//AnswerPublish");
                XmlElement xeAnswerPublish = (XmlElement)xnAnswerPublish;
                xeAnswerPublish.SetAttribute("Type", AnswerPublishType);
                // The answer and score publish dates are set two hours ahead of the server clock,
                // e.g. 10:15:00 gives 12:15:00; the update branch uses the current time instead.
                xeAnswerPublish.SetAttribute("PublishDate", DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"));

                XmlNode xnScorePublish = xd.DocumentElement.SelectSingleNode("//ScorePublish");
                XmlElement xeScorePublish = (XmlElement)xnScorePublish;
                xeScorePublish.SetAttribute("Type", ScorePublishType);
                xeScorePublish.SetAttribute("PublishDate", DateTime.Now.AddHours(2).ToString("yyyy-MM-dd HH:mm:ss"));
                // FullScreen is always set to false and AllowLoginAgain to true, appending each
                // element under the root when the settings lack it.
                XmlElement fullScreenElement = (XmlElement)xd.DocumentElement.SelectSingleNode("//FullScreen");
                if (fullScreenElement != null)
                {
                    fullScreenElement.SetAttribute("value", "false");
                }
                else
                {
                    fullScreenElement = xd.CreateElement("FullScreen");
                    fullScreenElement.SetAttribute("value", "false");
                    xd.DocumentElement.AppendChild(fullScreenElement);
                }

                XmlElement xeAllowLoginAgain = (XmlElement)xd.DocumentElement.SelectSingleNode("//AllowLoginAgain");

                if (xeAllowLoginAgain != null)
                {
                    xeAllowLoginAgain.SetAttribute("value", "true");
                }
                else
                {
                    xeAllowLoginAgain = xd.CreateElement("AllowLoginAgain");
                    xeAllowLoginAgain.SetAttribute("value", "true");
                    xd.DocumentElement.AppendChild(xeAllowLoginAgain);
                }


              
                // Unlike the "//" searches above, this XPath only matches a RepeatCount that is a
                // direct child of the root, so a nested one is not found and a new element is
                // appended.
                XmlNode xnRepeatCount = xd.DocumentElement.SelectSingleNode("RepeatCount");
                // A missing or empty repeat count defaults to "1".
                if(string.IsNullOrEmpty(RepeatCount))
                {
                    RepeatCount = "1";
                }
                if (xnRepeatCount == null)
                {
                    xnRepeatCount = xd.DocumentElement.AppendChild(xd.CreateElement("RepeatCount"));
                    xnRepeatCount.InnerText = RepeatCount;
                }
                else
                {
                    xnRepeatCount.InnerText = RepeatCount;
                }


                //拷贝旧试卷
                PAPER paper = PaperManager.GetPaper(Convert.ToInt32(SelPaperID));
                // The selected paper is loaded and saved again as a new, hidden paper; its design
                // must be copied first so the copy does not share the source's design row.
                paper.HideFlag = 1;
                PAPERDESIGN pd = PAPERDESIGNManager.GetPaperDesign(paper.PaperDesign.PaperDesignID);
                // A time-only string parses to the current date at 09:00.
                pd.DatePublish = Convert.ToDateTime("09:00:00.000");
                // AddPaperDesign returns the ID of the copied design, which is written into the
                // paper before AddPaper so the new paper points to the copy.
                int PaperDesignID = PAPERDESIGNManager.AddPaperDesign(pd);
                paper.PaperDesign.PaperDesignID = PaperDesignID;
                //设置创建人和创建人的部门信息
                paper.CreateID = loginUserID;
                // The creator's branch group is taken from the cached user record, so the paper is
                // grouped with its creator's department.
                USERINFO user = CacheManager.GetCache_UserInfo(loginUserID);
                paper.BranchGroupID = user.BranchGroupID;

                int newPaperID = PaperManager.AddPaper(paper);
                // From here on PaperID holds the new paper's ID, which the settings, arrangement,
                // teacher and the final reply all use.
                PaperID = newPaperID.ToString();

                //插入试卷属性
                string settingStr = xd.OuterXml;
                // Settings can only be stored after AddPaper because they are keyed by the new
                // paper ID; the selected paper ID is passed along with them.
                TestSettingManager.InsertTestSetting(Convert.ToInt32(PaperID), 0, -2, settingStr, SelPaperID);

                // The first user holding right item 73 becomes the arrangement's administrator;
                // with no such user, user ID 1 is used.
                List<USERINFO> administrators = USERManager.GetUsersByRightItem(73);
                int administratorID = administrators.Count > 0 ? administrators[0].UserID : 1;

                //增加调查问卷安排
                TestArrangeManager.AddArrange(Convert.ToInt32(PaperID), ArrangeName,
                                              Convert.ToDateTime(QuestionnaireBeginTime),
                                              Convert.ToDateTime(QuestionnaireEndTime), 1,
                                              administratorID, Convert.ToInt32(TimeAllocated));
                string testArrangeID = TestArrangeManager.GetTestArrangeId(Convert.ToInt32(PaperID)).ToString();

                // The paper design's allocated time is set to the same value given to the
                // arrangement.
                PAPERDESIGNManager.ModifyTimeAllocated(Convert.ToInt32(PaperID),
                                                       Convert.ToInt32(TimeAllocated));

                //作业考试 试卷里面有 批阅老师，基于登录人的权限查看该试卷
                int userID = Convert.ToInt32(Session[SessionList.LoginUserID]);
                // Only a user with right item 74 is recorded as the marking teacher, and only when
                // the paper has no teacher yet, so repeated saves add no duplicates.
                if (Right.GetRightItem(userID,74 ))
                {
                    //保存阅卷老师
                    if (BatcVolumeSetManager.GetTeacher(int.Parse(PaperID)).Count == 0)
                    {
                        BatcVolumeSetManager.SaveTeacher(int.Parse(PaperID), userID);
                    }
                }
            }
            else//修改试卷
            {
                // The update starts from the paper's stored settings XML, so nodes not touched
                // below keep their saved values.
                TestSetting ts = TestSettingManager.GetTestSetting(Convert.ToInt32(PaperID));
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(ts.settings);
                XmlNode xnTestSetting = xd.DocumentElement.SelectSingleNode("//TESTSETTING");
                XmlElement xeTestSetting = (XmlElement)xnTestSetting;

                XmlNode xnDelayLimit = xd.DocumentElement.SelectSingleNode("//DelayLimit");
                XmlElement xeDelayLimit = (XmlElement)xnDelayLimit;
                xeDelayLimit.SetAttribute("Used", "false");
                xnDelayLimit.InnerText = "15";
                XmlNode xnSubmitLimit = xd.DocumentElement.SelectSingleNode("//SubmitLimit");
                XmlElement xeSubmitLimit = (XmlElement)xnSubmitLimit;
                xeSubmitLimit.SetAttribute("Used", "false");
                xnSubmitLimit.InnerText = "30";

                XmlNode xnProblemDisplay = xd.DocumentElement.SelectSingleNode("//ProblemDisplay");
                XmlElement xeProblemDisplay = (XmlElement)xnProblemDisplay;
                xeProblemDisplay.SetAttribute("RandomPartition", RandomPartition != null ? RandomPartition = "true" : RandomPartition = "false");
                xeProblemDisplay.SetAttribute("RandomProblem", RandomProblem != null ? RandomProblem = "true" : RandomProblem = "false");
                xeProblemDisplay.SetAttribute("RandomOption", RandomOption != null ? RandomOption = "true" : RandomOption = "false");
                XmlNode xnQuestionnaireDisplay = xd.DocumentElement.SelectSingleNode("//QuestionnaireDisplay");
                // QuestionnaireDisplay is created when missing, since settings saved without it
                // would otherwise make the cast and SetAttribute fail.
                if (xnQuestionnaireDisplay != null)
                {
                    XmlElement xeQuestionnaireDisplay = (XmlElement)xnQuestionnaireDisplay;
                    xeQuestionnaireDisplay.SetAttribute("AnonymityDisplay", AnonymityDisplay != null ? AnonymityDisplay = "true" : AnonymityDisplay = "false");
                }
                else
                { 
                    XmlElement xeQuestionnaireDisplay =xd.CreateElement("QuestionnaireDisplay");
                    xeQuestionnaireDisplay.SetAttribute("AnonymityDisplay", AnonymityDisplay != null ? AnonymityDisplay = "true" : AnonymityDisplay = "false");
                    xd.DocumentElement.AppendChild(xeQuestionnaireDisplay);
                }
                XmlNode xnPaperDisplay = xd.DocumentElement.SelectSingleNode("//PaperDisplay");
                XmlElement xePaperDisplay = (XmlElement)xnPaperDisplay;
                xePaperDisplay.SetAttribute("ShowType", PaperShowType);

                XmlNode xnAnswerPublish = xd.DocumentElement.SelectSingleNode("//AnswerPublish");
                XmlElement xeAnswerPublish = (XmlElement)xnAnswerPublish;
                xeAnswerPublish.SetAttribute("Type", AnswerPublishType);
                xeAnswerPublish.SetAttribute("PublishDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                XmlNode xnScorePublish = xd.DocumentElement.SelectSingleNode("//ScorePublish");
                XmlElement xeScorePublish = (XmlElement)xnScorePublish;
                xeScorePublish.SetAttribute("Type", ScorePublishType);
                xeScorePublish.SetAttribute("PublishDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                XmlElement fullScreenElement = (XmlElement)xd.DocumentElement.SelectSingleNode("//FullScreen");
                if (fullScreenElement != null)
                {
                    fullScreenElement.SetAttribute("value", "false");
                }
                else
                {
                    fullScreenElement = xd.CreateElement("FullScreen");
                    fullScreenElement.SetAttribute("value", "false");
                    xd.DocumentElement.AppendChild(fullScreenElement);
                }

                XmlElement xeAllowLoginAgain = (XmlElement)xd.DocumentElement.SelectSingleNode("//AllowLoginAgain");

                if (xeAllowLoginAgain != null)
                {
                    xeAllowLoginAgain.SetAttribute("value", "true");
                }
                else
                {
                    xeAllowLoginAgain = xd.CreateElement("AllowLoginAgain");
                    xeAllowLoginAgain.SetAttribute("value", "true");
                    xd.DocumentElement.AppendChild(xeAllowLoginAgain);
                }


               
                XmlNode xnRepeatCount = xd.DocumentElement.SelectSingleNode("RepeatCount");
                if (string.IsNullOrEmpty(RepeatCount))
                {
                    RepeatCount = "1";
                }

                if (xnRepeatCount == null)
                {
                    xnRepeatCount = xd.DocumentElement.AppendChild(xd.CreateElement("RepeatCount"));
                    xnRepeatCount.InnerText = RepeatCount;
                }
                else
                {
                    xnRepeatCount.InnerText = RepeatCount;
                }
                //修改作业属性
                string settingStr = xd.OuterXml;
                // The rewritten XML replaces the stored settings for this paper, together with the
                // newly selected paper ID.
                TestSettingManager.UpdateTestSetting(Convert.ToInt32(PaperID), 0, -2, settingStr, SelPaperID);

                List<USERINFO> administrators = USERManager.GetUsersByRightItem(73);
                int administratorID = administrators.Count > 0 ? administrators[0].UserID : 1;
                //拷贝旧试卷
                PAPER newPaper = PaperManager.GetPaper(Convert.ToInt32(SelPaperID));
                PAPER oldPaper = PaperManager.GetPaper(Convert.ToInt32(PaperID));
                PaperManager.ModifyPaper(newPaper);

                // The questionnaire's own design row keeps its ID but takes its content from the
                // selected paper's design, so choosing another paper changes the content without a
                // new paper record.
                PAPERDESIGNManager.UpdatePaperDesign(oldPaper.PaperDesign.PaperDesignID, newPaper.PaperDesign);

                //修改考试安排
                TestArrange testArrange = TestArrangeManager.GetArrangeNameList(Convert.ToInt32(PaperID))[0];
                // The first arrangement listed for the paper is updated in place with the posted
                // name, times and allocated time; an empty list makes the [0] index throw.
                TestArrangeManager.UpdateArrange(testArrange.TestArrangeID, ArrangeName,
                                                 Convert.ToDateTime(QuestionnaireBeginTime),
                                                 Convert.ToDateTime(QuestionnaireEndTime), 1, administratorID,
                                                 Convert.ToInt32(TimeAllocated), Convert.ToInt32(PaperID));

                //删除缓存
                System.Web.HttpRuntime.Cache.Remove("TestSetting_" + Convert.ToInt32(PaperID));
            }
            // Both branches reply with the paper ID, which after a create is the newly added
            // paper's ID.
            Response.Write("{success:true,paperID:" + Convert.ToInt32(PaperID) + "}");
        }
        else if (action == "delWork")//删除试卷
        {
            // The ids are comma-separated paper IDs; each paper is deleted along with its
            // questionnaire study-point settings and gain records. An empty or non-numeric entry,
            // as in "3,,5", makes int.Parse throw partway, leaving the papers already handled
            // deleted.
            string ids = Request.Form["ids"];
            string[] aryids = ids.Split(',');
            for (int i = 0; i < aryids.Length; i++)
            {
                PaperManager.DelPaper(int.Parse(aryids[i]), true);
                StudyPointSettingsManager.DelStudyPointSettings(StudyPointSettingsManager.Questionnaire, int.Parse(aryids[i]));
                StudyPointGainRecordManager.DelStudyPointGainRecord(StudyPointSettingsManager.Questionnaire, int.Parse(aryids[i]));
            }
            Response.Write("{success:true}");
        }
        else if (action == "QuestionnairePointSettings")
        {
            // Every listed paper gets one study-point record of the questionnaire type with the
            // same points, e.g. qPaperIDs "12,15" and QuestionnairePoint "5" save two records of 5
            // points each.
            string qPaperIDs = Request.Form["qPaperIDs"];
            string QuestionnairePoint = Request.Form["QuestionnairePoint"];
            string[] aryPaperIDs = qPaperIDs.Split(',');
            for (int i = 0; i < aryPaperIDs.Length; i++)
            {
                StudyPointSettings spModel = new StudyPointSettings();
                spModel.ID = Convert.ToInt32(aryPaperIDs[i]);
                spModel.StudyPointType = StudyPointSettingsManager.Questionnaire;
                // int.Parse throws on an empty or non-numeric points value, stopping the loop
                // before the remaining papers are saved.
                spModel.Points = int.Parse(QuestionnairePoint);
                StudyPointSettingsManager.SaveStudyPointSettings(spModel);
            }
            Response.Write("{success:true}");
        }
    }
}
