/*
 * Builds JsonObject responses for the exam-taking side: the exams open to a student, the timing
 * and behaviour settings of one test arrangement, and a stored answer sheet. The settings response
 * merges three sources into one object: the arrangement record, the cached paper, and a per-paper
 * XML settings document. The arrangeID and paperID emitted by the list call are the keys the other
 * two methods take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nature.Common;
using Nature.Common.Json;
using Nature.DAL;
using Nature.Model;

namespace Nature.BLL.Service
{
    public class ExamJsonService
    {
        public static JsonObject GetExamListByStudentID(int userID)
        {
            JsonObject returnObject = new JsonObject();
            List<JsonObject> papers = new List<JsonObject>();
            
            foreach (System.Data.DataRow drPaper in PAPERService.GetCurrentTestPaperList(userID,"").Rows)
            {
                JsonObject paperObject = new JsonObject();
                paperObject=new JsonObject();
                string paperName = string.Empty;
                // The display name joins the paper and arrangement names; for example, "Algebra"
                // and "Midterm" give "Algebra--Midterm".
                paperName = drPaper["name"].ToString() + "--"+drPaper["testarrangename"].ToString();
                paperObject.setAttribute("paperName", paperName);
                paperObject.setAttribute("arrangeID", Convert.ToInt32(drPaper["TestArrangeID"]));
                paperObject.setAttribute("paperID", Convert.ToInt32(drPaper["PaperID"]));

                // Convert.ToString turns a DBNull time into an empty string, whereas the
                // Convert.ToInt32 calls on the ID columns above throw on DBNull.
                paperObject.setAttribute("testbegintime", Convert.ToString(drPaper["testbegintime"]));
                paperObject.setAttribute("testendtime", Convert.ToString(drPaper["testendtime"]));
                paperObject.setAttribute("testaddtime", Convert.ToString(drPaper["TestAddTime"]));
                paperObject.setAttribute("addtime", Convert.ToString(drPaper["AddTime"]));

                papers.Add(paperObject);
            }

            returnObject.setAttribute("data", papers.ToArray());
            returnObject.setAttribute("success", true);
            // The int count binds to the double overload of setAttribute, so it is sent as a
            // number.
            returnObject.setAttribute("totalCount", papers.Count);
            return returnObject;
        }

        public static JsonObject GetExamSettingsByArrangeID(int arrangeID)
        {
            
            JsonObject examSettings = new JsonObject();
            // arrangeID must match an arrangement; a null result would throw when PaperID is read
            // on the next line.
            TestArrange arrange = TestArrangeService.GetTestArrangeByID(arrangeID);
            int paperID = arrange.PaperID;
            
            // Times are sent as 24-hour "yyyy-MM-dd HH:mm:ss" text, and curTime uses the same
            // format with the server's local clock, giving the client a server-side reference
            // point.
            examSettings.setAttribute("beginTime", arrange.TestBeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
            examSettings.setAttribute("endTime", arrange.TestEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            examSettings.setAttribute("isFreeTimeStart", Convert.ToBoolean(arrange.IsFreeTimeStart));
            examSettings.setAttribute("bindingIPType", arrange.IPLimitType);
            examSettings.setAttribute("IPtype", arrange.IPRangeDirection);
            examSettings.setAttribute("position", arrange.IPRange);
            examSettings.setAttribute("usedTime", 0);
            examSettings.setAttribute("curTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            PAPERDESIGNManager.GetpaperDesignBypaperID(paperID);
            Nature.Model.PAPER paper = CacheManager.GetCache_Paper(paperID);
            examSettings.setAttribute("totalScore", paper.TotalScore);
            examSettings.setAttribute("timeAllocated", paper.TimeAllocated);
            examSettings.setAttribute("totalProblems", "0");
            TestSetting ts = TestSettingService.GetTestSetting(paperID);
            System.Xml.XmlDocument tsDOM = new System.Xml.XmlDocument();
            // The settings XML must hold DelayLimit, SubmitLimit, ProblemDisplay, AnswerPublish
            // and ScorePublish directly under its root; if one is missing, element is null and the
            // next GetAttribute throws.
            tsDOM.LoadXml(ts.settings);
            System.Xml.XmlElement element = (System.Xml.XmlElement)tsDOM.DocumentElement.SelectSingleNode("DelayLimit");
            // Convert.ToBoolean accepts only true or false text, in any case; an absent attribute
            // reads as an empty string and raises FormatException.
            examSettings.setAttribute("isDelayLimit", Convert.ToBoolean(element.GetAttribute("Used")));
            examSettings.setAttribute("delayLimit", element.InnerText);
            element=(System.Xml.XmlElement)tsDOM.DocumentElement.SelectSingleNode("SubmitLimit");
            examSettings.setAttribute("submitLimitUsed", Convert.ToBoolean(element.GetAttribute("Used")));
            examSettings.setAttribute("submitLimit", element.InnerText);
            element = (System.Xml.XmlElement)tsDOM.DocumentElement.SelectSingleNode("ProblemDisplay");
            examSettings.setAttribute("randomPartition", Convert.ToBoolean(element.GetAttribute("RandomPartition")));
            examSettings.setAttribute("randomProblem", Convert.ToBoolean(element.GetAttribute("RandomProblem")));
            examSettings.setAttribute("randomOption", Convert.ToBoolean(element.GetAttribute("RandomOption")));
            // The publish type and date are passed through as raw attribute text, which is empty
            // when the attribute is absent.
            element = (System.Xml.XmlElement)tsDOM.DocumentElement.SelectSingleNode("AnswerPublish");
            examSettings.setAttribute("answerPublishType", element.GetAttribute("Type"));
            examSettings.setAttribute("answerPublishDate", element.GetAttribute("PublishDate"));
            element = (System.Xml.XmlElement)tsDOM.DocumentElement.SelectSingleNode("ScorePublish");
            examSettings.setAttribute("scorePublishType", element.GetAttribute("Type"));
            examSettings.setAttribute("scorePublishDate", element.GetAttribute("PublishDate"));
            // FixedTime and AutoChange come from the cached paper rather than from the settings
            // XML.
            examSettings.setAttribute("fixedProblemTime", Convert.ToBoolean(paper.FixedTime));
            examSettings.setAttribute("autoChangeProblem", Convert.ToBoolean(paper.AutoChange));
            return examSettings;
            
        }

        public static JsonObject GetExamAnswersheet(int paperID, string studentid)
        {
            Answersheet answer = AnswerSheetManager.GetAnswerSheet(paperID, studentid);
            var result = new JsonObject();
            // A null sheet gives only success=false with no results key, so callers must check
            // success before reading results.
            if (answer != null)
            {
                result.setAttribute("success", true);
                result.setAttribute("results", answer.Results);
            }
            else
            {
                result.setAttribute("success", false);
            }
            return result;
        }
    }
}
